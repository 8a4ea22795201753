// Stand-in for the game's menu pieces in the global and SPTESL namespaces: localization, the news widget,
// the match history entry and the match seeking window, each built as the game's prefab has it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pixelplacement;
using SPTESL;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LocalizationManager : Singleton<LocalizationManager>
{
    // The game's strings that the plug-in reads, per language code: the culture and a few keys.
    private static readonly Dictionary<string, (string culture, Dictionary<string, string> strings)> languages = new()
    {
        ["en"] = ("en-US", new()
        {
            ["months.January"] = "January", ["months.February"] = "February", ["months.March"] = "March",
            ["months.April"] = "April", ["months.May"] = "May", ["months.June"] = "June",
            ["months.July"] = "July", ["months.August"] = "August", ["months.September"] = "September",
            ["months.October"] = "October", ["months.November"] = "November", ["months.December"] = "December",
            ["enum.hydra.enums.AIDifficulties.Easy"] = "Easy", ["enum.hydra.enums.AIDifficulties.Medium"] = "Medium",
            ["enum.hydra.enums.AIDifficulties.Hard"] = "Hard",
            ["deck.import.hover.export"] = "Export deck", ["deck.export.confirmation.text"] = "The deck code was copied.",
            [LocalizationKeys.Common_Dialog_Ok] = "OK"
        }),
        ["pl"] = ("pl-PL", new()
        {
            ["months.January"] = "Styczeń", ["months.December"] = "Grudzień",
            [LocalizationKeys.Common_Dialog_Ok] = "OK"
        })
    };

    private Dictionary<string, string> _localizedData = new();
    private bool _loading;

    public string CurrentLanguageCode { get; private set; }
    public string CurrentCultureName { get; private set; } = "en-US";

    public bool IsLoading() => _loading;

    public string GetText(string key) => _localizedData.TryGetValue(key, out var text) ? text : key;

    public bool TryGetText(string key, out string text) => _localizedData.TryGetValue(key, out text);

    // Loads a language's strings; the load finishes on a later frame.
    public void SetLanguage(string languageCode)
    {
        CurrentLanguageCode = languageCode;
        _loading = true;
        StartCoroutine(Load(languages[languageCode]));
    }

    private IEnumerator Load((string culture, Dictionary<string, string> strings) language)
    {
        yield return null;
        _localizedData = new Dictionary<string, string>(language.strings);
        CurrentCultureName = language.culture;
        _loading = false;
    }

    public void UpdateObjects()
    {
        foreach (var text in Resources.FindObjectsOfTypeAll<LocalizeTextMeshProUGUI>()) text.Refresh();
    }
}

public class MenuNewsWidget : MonoBehaviour
{
    [Serializable]
    public class PrimaryNewsItem
    {
        public GameObject Root;
        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI DescriptionText;
        public TextMeshProUGUI MonthText;
        public TextMeshProUGUI DayText;
        public Button Button;
    }

    [Serializable]
    public class SecondaryNewsItem
    {
        public GameObject Root;
        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI MonthText;
        public TextMeshProUGUI DayText;
        public Button Button;
    }

    private GameObject _loadingUi;
    private GameObject _unavailableUi;
    private PrimaryNewsItem _primaryNewsItem;
    private SecondaryNewsItem[] _secondaryNewsItems;
    private string _lastShownShownLanguage;
    private bool _loadInProgress;

    private void OnEnable()
    {
        StartCoroutine(LoadNews(LocalizationManager.Instance.CurrentLanguageCode));
    }

    // The game's own news service is not rebuilt here: the original shows the unavailable UI.
    public IEnumerator LoadNews(string languageCode)
    {
        _lastShownShownLanguage = languageCode;
        _unavailableUi.SetActive(true);
        yield break;
    }

    public static MenuNewsWidget Open(int secondaryItems = 2)
    {
        var root = Prefab.Inactive(Prefab.Canvas, "MenuNewsWidget");
        var widget = root.AddComponent<MenuNewsWidget>();
        widget._loadingUi = Prefab.Node(root.transform, "LoadingUi");
        widget._unavailableUi = Prefab.Node(root.transform, "UnavailableUi");
        widget._unavailableUi.SetActive(false);
        var primary = Prefab.Node(root.transform, "PrimaryNewsItem").transform;
        widget._primaryNewsItem = new PrimaryNewsItem
        {
            Root = primary.gameObject,
            TitleText = Prefab.Add<TextMeshProUGUI>(primary, "Title"),
            DescriptionText = Prefab.Add<TextMeshProUGUI>(primary, "Description"),
            MonthText = Prefab.Add<TextMeshProUGUI>(primary, "Month"),
            DayText = Prefab.Add<TextMeshProUGUI>(primary, "Day"),
            Button = primary.gameObject.AddComponent<Button>()
        };
        widget._secondaryNewsItems = Enumerable.Range(0, secondaryItems).Select(i =>
        {
            var item = Prefab.Node(root.transform, "SecondaryNewsItem" + i).transform;
            return new SecondaryNewsItem
            {
                Root = item.gameObject,
                TitleText = Prefab.Add<TextMeshProUGUI>(item, "Title"),
                MonthText = Prefab.Add<TextMeshProUGUI>(item, "Month"),
                DayText = Prefab.Add<TextMeshProUGUI>(item, "Day"),
                Button = item.gameObject.AddComponent<Button>()
            };
        }).ToArray();
        root.SetActive(true);
        return widget;
    }
}

public class MatchEntry : MonoBehaviour
{
    private LocalizeTextMeshProUGUI _winLossText;
    private List<Image> _userDeckImages;
    private List<Image> _opponentDeckImages;

    public void UpdateUi(SparkleServices.Stats.MatchEntry match)
    {
        _winLossText.SetLocalizedText(match.result);
    }

    public static MatchEntry Create(Transform parent)
    {
        var root = Prefab.Inactive(parent, "MatchEntry");
        var entry = root.AddComponent<MatchEntry>();
        entry._winLossText = Prefab.Node(Prefab.Node(root.transform, "Info").transform, "WinLossText", typeof(TextMeshProUGUI), typeof(LocalizeTextMeshProUGUI))
            .GetComponent<LocalizeTextMeshProUGUI>();
        List<Image> Deck(string name)
        {
            var deck = Prefab.Node(root.transform, name, typeof(TooltipTrigger)).transform;
            return new List<Image> { Prefab.Add<Image>(Prefab.Node(deck, "Frame").transform, "Image") };
        }
        entry._userDeckImages = Deck("UserDeck");
        entry._opponentDeckImages = Deck("OpponentDeck");
        root.SetActive(true);
        return entry;
    }
}

namespace SPTESL
{
    public class MatchSeekingWin : MonoBehaviour
    {
        public void Show() => gameObject.SetActive(true);

        public void HandleOnCancelSearch() => gameObject.SetActive(false);

        private void OnDisable() { }

        /// <summary>The main menu as the game has it: the bottom-left buttons, the friends window, and the seeking window, hidden.</summary>
        public static MatchSeekingWin Open()
        {
            var menu = Prefab.Node(Prefab.Canvas, "MainMenu").transform;
            var buttons = Prefab.Node(Prefab.Node(menu, "MainMenuOverlay_Desktop").transform, "Layout_BottomLeftBtns").transform;
            Prefab.Add<Button>(buttons, "Core_Btn_Friends");
            Prefab.Add<Button>(buttons, "Core_Btn_Settings");
            var root = Prefab.Inactive(menu, "MatchSeekingWin");
            Prefab.Node(root.transform, "Overlay");
            Prefab.Node(menu, "MatchResultsWin");
            Prefab.Node(menu, "FriendsWinDesktop");
            return root.AddComponent<MatchSeekingWin>();
        }
    }
}
