/*
 * Keeps a per-deck wins/losses list in step with the game's inventory calls. After a successful
 * inventory response it requests fetchDeckStats from the CarHerder endpoint and replaces the whole
 * list with the parsed items. Delete, save and create each get their callback wrapped. The wrapper
 * updates the list and StatsPatch match entries first, then runs the game's own callback with the
 * same arguments.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using HarmonyLib;
using Pixelplacement;
using SimpleJSON;
using SparkleServices;
using SparkleServices.HTTPUtils;
using static SparkleServices.Inventory;
using SolleVel.Patch.Stats;
using SolleVel.Utils;

namespace SolleVel.Patch.Inventory;

[HarmonyPatch(typeof(SparkleServices.Inventory))]
public class InventoryPatch
{
    // DeckId - wins/losses
    public static List<DeckStats> DeckStats = [];

    [HarmonyPrefix]
    [HarmonyPatch("OnResponse")]
    public static bool Prefix_OnResponse(InventoryListResponse response)
    {
        // Always returns true, so the original OnResponse runs; a failed response skips the fetch
        // and leaves the list as it was.
        if (response.resultCode != ResultCode.Success)
        {
            return true;
        }

        var deckStats = new List<DeckStats>();
        var serverDeckStatsUrl = ServicesManager.Instance
            .Endpoints
            .Get(Endpoints.EndpointType.CarHerder);
        var fetchDeckStats = serverDeckStatsUrl + "/fetchDeckStats";
        // Items are collected into a new list and assigned in one step at the end, so the shared
        // list is never seen half-filled; an items array of two entries gives two DeckStats in
        // server order.
        HTTPRequest.Get(fetchDeckStats, data =>
        {
            for (int i = 0; i < data["items"].Count; i++)
            {
                var item = data["items"][i];
                deckStats.Add(new DeckStats
                {
                    deckId = item["deckId"].AsInt,
                    wins = item["wins"].AsInt,
                    losses = item["losses"].AsInt
                });
            }

            DeckStats = deckStats;
        });

        return true;
    }

    [HarmonyPrefix]
    [HarmonyPatch("DeleteDeck")]
    public static void Prefix_DeleteDeck(Deck deck, ref Action<bool> callback)
    {
        // The wrapper keeps the deck and the original callback. Cleanup runs only when the
        // deletion succeeded and the services manager reports ready.
        var originalCallback = callback;
        callback = (success) =>
        {
            if (success &&
                ServicesManager.Instance.IsReady())
            {
                StatsPatch.RemoveDeckFromMatchEntryData(deck);
                RemoveDeckStats(deck.id);
            }

            // Continue with original callback
            originalCallback?.Invoke(success);
        };
    }

    [HarmonyPrefix]
    [HarmonyPatch("SaveDeck")]
    public static void Prefix_SaveDeck(Deck deck, ref Action<bool> callback)
    {
        var originalCallback = callback;
        callback = (success) =>
        {
            // A successful save moves the deck's entry to the front or adds one, then renames its
            // match entries to the deck's current display name.
            if (success)
            {
                AddDeckStats(deck.id);
                UpdateMatchEntryData(deck);
            }

            // Continue with original callback
            originalCallback?.Invoke(success);
        };
    }

    [HarmonyPrefix]
    [HarmonyPatch("CreateDeck")]
    public static void Prefix_CreateDeck(ref Action<bool, long> callback)
    {
        var originalCallback = callback;
        callback = (success, deckId) =>
        {
            if (success)
            {
                AddDeckStats(deckId);
            }

            // Continue with original callback
            originalCallback?.Invoke(success, deckId);
        };
    }

    // Sync MatchEntry Data
    public static void UpdateMatchEntryData(Deck deck)
    {
        foreach (var match in StatsPatch.MatchEntryData.FindAll(me => me.deckId == deck.id))
        {
            match.deckName = deck.DisplayName;
        }
    }

    public static void RemoveDeckStats(long deckId)
    {
        DeckStats.RemoveAll(x => x.deckId == deckId);
    }

    /// <summary>
    /// Keeps the deck at index 0. An existing entry is moved there with its counts intact;
    /// otherwise a zeroed entry is inserted, so this method never adds an id twice.
    /// </summary>
    public static void AddDeckStats(long deckId)
    {
        var deckStats = DeckStats.Find(ds => ds.deckId == deckId);
        if (deckStats == null)
        {
            DeckStats.Insert(0, new DeckStats
            {
                deckId = deckId,
                wins = 0,
                losses = 0
            });
            return;
        }

        DeckStats.Remove(deckStats);
        DeckStats.Insert(0, deckStats);
    }
}
