/*
 * Holds per-deck win and loss counts and gives the win share as a rounded percentage: 2 wins and 1
 * loss give 67, and no matches give 0.
 */
using System;
using HarmonyLib;
using SPTESL;
using UnityEngine;

namespace SolleVel.Patch.Inventory;

public class DeckStats {
    public long deckId = -1;
    public int wins;
    public int losses;

    public int GetWinRate() {
        var totalMatches = wins + losses;
        if (totalMatches == 0) {
            return 0;
        }

        return (int)Math.Round(wins * 100f / totalMatches);
    }
}
