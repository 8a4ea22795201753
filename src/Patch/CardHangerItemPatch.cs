/*
 * Hooks a Harmony postfix onto CardHangerItem.Show; the postfix receives the shown item and the
 * display data and mode Show was called with, and its body does nothing.
 */
using HarmonyLib;
using SPTESL;
using SolleVel.Utils;
using UnityEngine;
using TMPro;
using UnityEngine.UI; 
using UnityEngine.EventSystems;  
using Pixelplacement;

namespace SolleVel.Patch;

[HarmonyPatch(typeof(CardHangerItem), nameof(CardHangerItem.Show))]
public class CardHangerItemPatch
{
    public static void Postfix(CardHangerItem __instance, CardHangersController.HangerDisplayData displayData, CardHangers.DisplayMode displayMode)
    {
    }
}
