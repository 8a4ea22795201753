/*
 * Checks the inventory and stats patches end to end against a local server. The first test fetches
 * the inventory and checks that deck stats arrive with it from the CarHerder host with the bearer
 * token. Those stats show on deck tiles as wins, losses and a percent, and they follow deck
 * create, save and delete into the stats and match lists. The second test checks that the deck
 * search field filters tiles, selects the first one shown and resets.
 */
using System.Linq;
using SolleVel.Patch.Inventory;
using SolleVel.Patch.Stats;
using SparkleServices;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SparkleServices.Inventory;

namespace SolleVel.Tests;

public class DeckTests
{
    // The win/loss label's text as shown: nothing when the label is hidden.
    private static string Label(DeckTile tile)
    {
        var label = tile.transform.Find("WinLossRatioContainer/WinLossRatioLabel");
        return label.gameObject.activeInHierarchy ? label.GetComponent<Text>().text : "";
    }

    [Fact]
    public void DeckStatsLoadWithInventoryShowOnTilesAndFollowCreateSaveDelete()
    {
        Host.NewScene();
        // The patches keep static lists, so each test sets them first. The match data here has
        // deck 1 once and deck 2 twice.
        InventoryPatch.DeckStats = [];
        StatsPatch.MatchEntryData = [new MatchEntryExtended { deckId = 1, deckName = "Fire" }, new MatchEntryExtended { deckId = 2, deckName = "Ice" }, new MatchEntryExtended { deckId = 2, deckName = "Ice" }];
        // The server answers config, inventory and deck stats from these bodies. The config points
        // API and CarHerder at the hosts checked in the request below.
        using var server = Host.Serve(
            ("config.json", """{"API":"https://api.example","CarHerder":"https://herder.example"}"""),
            ("fetchInventory", """{"resultCode":"Success","decks":[{"id":1,"DisplayName":"Fire"},{"id":2,"DisplayName":"Ice"},{"id":3,"DisplayName":"Storm"}]}"""),
            ("fetchDeckStats", """{"items":[{"deckId":1,"wins":3,"losses":1},{"deckId":2,"wins":0,"losses":2}]}"""));
        var services = ServicesManager.Instance;
        // One step lets ServicesManager's Start fetch the config, so the endpoints exist before
        // any fetch. The token is set after this step and must still reach the stats request.
        Engine.Step();
        services.AuthData.token = "secret";

        services.Inventory.FetchInventory();

        // Fetching the inventory alone also fills the deck stats for decks 1 and 2. Deck 3 is
        // absent because the server has no stats for it.
        Assert.Equal(new[] { (1L, 3, 1), (2L, 0, 2) }, InventoryPatch.DeckStats.Select(s => (s.deckId, s.wins, s.losses)));
        var request = server.Requests.Single(r => r.Path == "/fetchDeckStats");
        // The stats request goes to the CarHerder host, herder.example, rather than the API host,
        // and carries the bearer token.
        Assert.Equal(("herder.example", "Bearer secret"), (request.Host, request.Headers["Authorization"]));

        var tiles = DeckPickerWin.Open(services.Inventory.Decks).Tiles;
        // Deck 1 has 3 wins and 1 loss, and 3 of 4 games gives 75%. Deck 3 has no stats, so its
        // label is hidden.
        Assert.Equal("3/1 (75%)", Label(tiles[0]));
        Assert.Equal("", Label(tiles[2]));
        tiles[0].SetData(services.Inventory.Decks[2], false); // a tile reused for a deck without stats
        Assert.Equal("", Label(tiles[0]));
        Patch.Inventory.DeckTileAwakePatch.SetData_Prefix(services.Inventory.Decks[0], false, tiles[0]); // either twin alone shows the stats again
        Assert.Equal("3/1 (75%)", Label(tiles[0]));
        // The invalid icon sits on the tile itself, anchored and pivoted at the top-right corner
        // and set 10 units in on each axis.
        var icon = (RectTransform)tiles[1].InvalidIcon.transform;
        Assert.Same(tiles[1].transform, icon.parent);
        Assert.Equal((new Vector2(1, 1), new Vector2(1, 1), new Vector2(-10, -10)), (icon.anchorMin, icon.pivot, icon.anchoredPosition));

        // A new deck gets a 0/0 stats entry at the front of the list, with the id the create
        // callback reports.
        long created = 0;
        services.Inventory.CreateDeck("Sand", (ok, id) => created = id);
        Assert.Equal((created, 0, 0), (InventoryPatch.DeckStats[0].deckId, InventoryPatch.DeckStats[0].wins, InventoryPatch.DeckStats[0].losses));

        // Renaming deck 2 and saving it renames both of its match entries.
        var ice = services.Inventory.Decks[1];
        ice.DisplayName = "Frost";
        var saved = false;
        services.Inventory.SaveDeck(ice, ok => saved = ok);
        Assert.True(saved);
        Assert.Equal(new[] { "Frost", "Frost" }, StatsPatch.MatchEntryData.Where(m => m.deckId == 2).Select(m => m.deckName));

        // Deleting deck 1 drops its stats and sets its match entry's deck id to -1, leaving deck
        // 2's two entries as they were.
        var deleted = false;
        services.Inventory.DeleteDeck(services.Inventory.Decks[0], ok => deleted = ok);
        Assert.True(deleted);
        Assert.DoesNotContain(InventoryPatch.DeckStats, s => s.deckId == 1);
        Assert.Equal(new[] { -1, 2, 2 }, StatsPatch.MatchEntryData.Select(m => m.deckId));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void DeckSearchFiltersTilesSelectsFirstShownAndResets()
    {
        Host.NewScene();
        // Only DeckStats is reset here, and the picker is opened with three decks directly, with
        // no server.
        InventoryPatch.DeckStats = [];
        var win = DeckPickerWin.Open(new[]
        {
            new Deck { id = 1, DisplayName = "Fire Dragons" },
            new Deck { id = 2, DisplayName = "Ice Wall" },
            new Deck { id = 3, DisplayName = "Dragon Ice" }
        });
        // The search field sits on the picker window's parent, and the checks below follow one
        // engine step.
        var search = win.transform.parent.GetComponent<DeckSearchField>();
        Engine.Step();
        var reset = search.SearchResetButton;
        // The sprites are checked by their resource paths.
        Assert.Equal("AppBase/UI/Sprites/Core/UtilityAssets/close-x-icon", reset.GetComponent<Image>().sprite.name);
        Assert.Equal("AppBase/UI/Sprites/Core/UtilityAssets/input-frame", search.InputField.GetComponent<Image>().sprite.name);
        Assert.False(reset.gameObject.activeSelf);

        // The filter ignores case. iCE shows Ice Wall and Dragon Ice, hides Fire Dragons, toggles
        // on the first shown tile (deck 2) and shows the reset button.
        search.InputField.text = "iCE";

        Assert.Equal(new long[] { 2, 3 }, win.Tiles.Where(t => t.gameObject.activeSelf).Select(t => t.GetDeckId()));
        Assert.Equal(new long[] { 2 }, win.Tiles.Where(t => t.IsToggleOn).Select(t => t.GetDeckId()));
        Assert.True(reset.gameObject.activeSelf);

        // Reset empties the text, shows every tile, selects the first tile (deck 1) and hides the
        // button.
        reset.onClick.Invoke();

        Assert.Equal("", search.InputField.text);
        Assert.All(win.Tiles, t => Assert.True(t.gameObject.activeSelf));
        Assert.Equal(new long[] { 1 }, win.Tiles.Where(t => t.IsToggleOn).Select(t => t.GetDeckId()));
        Assert.False(reset.gameObject.activeSelf);

        // Clearing the text by hand also hides the reset button.
        search.InputField.text = "dragon";
        search.InputField.text = "";
        Assert.False(reset.gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }
}
