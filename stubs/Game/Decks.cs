// Stand-in for the game's deck picker: the window with its grid of deck tiles, in the panel it sits in.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static SparkleServices.Inventory;

public class DeckPickerWin : MonoBehaviour
{
    private GameObject _grid;
    private long _activeDeckId;
    private DeckTile _activeDeckTile;

    private void Awake() { }

    public List<DeckTile> Tiles => _grid.transform.Cast<Transform>().Select(t => t.GetComponent<DeckTile>()).ToList();

    /// <summary>Opens the picker with a tile for each deck, the first one selected, as the game does.</summary>
    public static DeckPickerWin Open(IEnumerable<Deck> decks)
    {
        var panel = Prefab.Node(Prefab.Canvas, "DeckPickerPanel");
        var root = Prefab.Inactive(panel.transform, "DeckPickerWin");
        var win = root.AddComponent<DeckPickerWin>();
        win._grid = Prefab.Node(root.transform, "Grid");
        root.SetActive(true);
        foreach (var deck in decks)
        {
            var tile = DeckTile.Create(win._grid.transform);
            tile.SetData(deck, false);
            if (win._activeDeckTile == null)
            {
                win._activeDeckTile = tile;
                win._activeDeckId = deck.id;
            }
            tile.SetToggleIsOn(tile == win._activeDeckTile);
        }
        return win;
    }
}

public class DeckTile : MonoBehaviour
{
    public Text DeckNameText;
    public GameObject InvalidIcon;
    private Toggle _toggle;
    private Deck _deck;

    public void Awake()
    {
        _toggle = GetComponent<Toggle>();
    }

    public void SetData(Deck deck, bool disableInvalid)
    {
        _deck = deck;
        DeckNameText.text = deck.DisplayName;
    }

    public long GetDeckId() => _deck.id;

    public void SetToggleIsOn(bool isOn) => _toggle.isOn = isOn;

    public bool IsToggleOn => _toggle.isOn;

    internal static DeckTile Create(Transform parent)
    {
        var root = Prefab.Inactive(parent, "DeckTile");
        root.AddComponent<Toggle>();
        var content = Prefab.Node(root.transform, "Content").transform;
        var tile = root.AddComponent<DeckTile>();
        tile.DeckNameText = Prefab.Add<Text>(content, "DeckNameText");
        tile.InvalidIcon = Prefab.Node(content, "InvalidIcon", typeof(Image));
        root.SetActive(true);
        return tile;
    }
}
