/*
 * Checks that a stats fetch also pulls extended match data and that MatchEntry rows use it. The
 * served config sets the API to api.sparkle.test/v1, so fetchStats and fetchExtendedData are read
 * under that path. FetchStats holds four match results but FetchExtendedData only three entries.
 * Rows are paired with extended entries by index, so the test covers three decorated rows and an
 * out-of-range fourth.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SolleVel.Patch.Stats;
using SparkleServices;
using SPTESL;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SolleVel.Tests;

public class MatchHistoryTests
{
    private const string FetchStats = """
        {"resultCode":"Success","matchHistory":[
          {"matchMode":"Ranked","aiDifficulty":"None","result":"Victory"},
          {"matchMode":"Casual","aiDifficulty":"None","result":"Defeat"},
          {"matchMode":"AI","aiDifficulty":"Adept","result":"Victory"},
          {"matchMode":"Casual","aiDifficulty":"None","result":"Defeat"}]}
        """;

    /// <summary>
    /// The three entries are a live deck with stats (deckId 42), a removed deck (deckId -1,
    /// deckStats null) and a match with no opponent deck stats. They line up with the first three
    /// FetchStats matches.
    /// </summary>
    private const string FetchExtendedData = """
        {"entries":[
          {"playedAt":"2025-03-14T17:30:00","deckId":42,"deckName":"Fire Storm","deckStats":{"wins":7,"losses":3},
           "opponentDeckName":"Tidal Wall","opponentDeckStats":{"wins":1,"losses":2}},
          {"playedAt":"2025-03-13T09:05:00","deckId":-1,"deckName":"Old Deck","deckStats":null,
           "opponentDeckName":"Rival","opponentDeckStats":{"wins":0,"losses":0}},
          {"playedAt":"2025-03-12T20:00:00","deckId":43,"deckName":"Practice","deckStats":{"wins":2,"losses":2},
           "opponentDeckName":"Adept Bot","opponentDeckStats":null}]}
        """;

    private static List<string> Tooltip(MatchEntry entry, string deck) => entry.transform.Find(deck).GetComponent<TooltipTrigger>().Messages;

    /// <summary>
    /// Returns the UserDeck Button, or null where none was added; rows that cannot open the deck
    /// editor have none.
    /// </summary>
    private static Button Click(MatchEntry entry) => entry.transform.Find("UserDeck").GetComponent<Button>();

    private static RectTransform WinLoss(MatchEntry entry) => (RectTransform)entry.transform.Find("Info/WinLossText");

    /// <summary>
    /// The played-at text is on a copy of WinLossText placed next to it under Info.
    /// </summary>
    private static string PlayedAt(MatchEntry entry) => entry.transform.Find("Info/WinLossText(Clone)").GetComponent<TextMeshProUGUI>().text;

    [Fact]
    public void StatsResponseBringsExtendedDataThatMatchEntriesShow()
    {
        Host.NewScene();
        using var server = Host.Serve(
            ("config.json", """{"API":"https://api.sparkle.test/v1","CarHerder":"https://herder.sparkle.test"}"""),
            ("v1/fetchStats", FetchStats),
            ("v1/fetchExtendedData", FetchExtendedData));
        var services = ServicesManager.Instance;
        LocalizationManager.Instance.SetLanguage("en");
        Engine.Step();

        var completed = false;
        // The callback has already run when FetchStats returns, so no Engine.Step is needed before
        // the checks.
        services.Stats.FetchStats(() => completed = true);

        Assert.True(completed);
        Assert.Equal(new[] { "/config.json", "/v1/fetchStats", "/v1/fetchExtendedData" }, server.Requests.Select(r => r.Path));
        Assert.Equal("api.sparkle.test", server.Requests.Last().Host);
        Assert.Equal(new[] { "Fire Storm", "Old Deck", "Practice" }, StatsPatch.MatchEntryData.Select(e => e.deckName));

        var history = services.Stats.MatchHistory;
        var canvas = new GameObject("Canvas", typeof(RectTransform)).transform;
        MatchEntry Show(int index)
        {
            var entry = MatchEntry.Create(canvas);
            entry.UpdateUi(history[index]);
            return entry;
        }

        // History index 3 has no extended entry, so UpdateUi logs an error and leaves the row
        // undecorated. It gets no played-at copy under Info, empty tooltips, no button and no
        // frame Image.
        var outside = MatchEntry.Create(canvas);
        var log = Host.Capture(() => outside.UpdateUi(history[3]));
        Assert.Contains($"[Error: {PluginInfo.PLUGIN_NAME}] MatchEntryPatch: Invalid entry index 3 for MatchEntryData count 3.", log);
        Assert.Equal(1, outside.transform.Find("Info").childCount);
        Assert.Empty(Tooltip(outside, "UserDeck"));
        Assert.Empty(Tooltip(outside, "OpponentDeck"));
        Assert.Null(Click(outside));
        Assert.Null(outside.transform.Find("UserDeck/Frame").GetComponent<Image>());

        var ranked = Show(0);
        // The date uses the English "g" pattern. The original WinLossText sits 350 further right
        // on both offsets than on the undecorated row.
        Assert.Equal(new DateTime(2025, 3, 14, 17, 30, 0).ToString("g", new CultureInfo("en-US")), PlayedAt(ranked));
        Assert.Equal(WinLoss(outside).offsetMin.x + 350f, WinLoss(ranked).offsetMin.x);
        Assert.Equal(WinLoss(outside).offsetMax.x + 350f, WinLoss(ranked).offsetMax.x);
        // 7 wins and 3 losses give 7/(7+3) = 70%. The opponent's 1 win and 2 losses give 1/3,
        // shown as the whole number 33%.
        Assert.Equal(new[] { "<b>Fire Storm</b>\n<size=16>7/3 (70%)</size>" }, Tooltip(ranked, "UserDeck"));
        Assert.Equal(new[] { "<b>Tidal Wall</b>\n<size=16>1/2 (33%)</size>" }, Tooltip(ranked, "OpponentDeck"));
        // Clicking stores deckId 42 for the deck editor and switches the menu state machine to
        // DeckEditorState.
        Click(ranked).onClick.Invoke();
        Assert.Equal(42, DeckEditorState.PendingEditDeckId);
        Assert.Equal("DeckEditorState", MenuOnboardingProgress.Instance.MenuStateMachine.currentState.name);

        var deleted = Show(1);
        // A null deckStats with deckId -1 shows the deck name and a red <deleted> line in place of
        // a win/loss line.
        Assert.Equal(new[] { "<b>Old Deck</b>\n<color=red><deleted></color>" }, Tooltip(deleted, "UserDeck"));

        var ai = Show(2);
        // With no opponent deck stats in an AI match, the opponent tooltip names the difficulty,
        // and Adept shows as "Medium". This row gets no button.
        Assert.Equal(new[] { "Medium" }, Tooltip(ai, "OpponentDeck"));
        Assert.Null(Click(ai));

        // In Polish the date is day-month-year with a 24-hour clock: "14-03-2025 17:30".
        LocalizationManager.Instance.SetLanguage("pl");
        Engine.Step();
        Assert.Equal("14-03-2025 17:30", PlayedAt(Show(0)));
        Assert.Equal("AppBase/UI/Sprites/Core/Buttons/static-circle-btn", ranked.transform.Find("UserDeck/Frame").GetComponent<Image>().sprite.name);
        Assert.Empty(Engine.Exceptions);
    }
}
