/*
 * Hooks a Harmony postfix onto the CardHangers.UpdatePositionAndShow overload selected by its four
 * parameter types; the postfix's body does nothing.
 */
using HarmonyLib;
using SPTESL;
using SolleVel.Utils;
using UnityEngine;
using TMPro;
using UnityEngine.UI; 
using Pixelplacement;
using UnityEngine.Rendering;

namespace SolleVel.Patch;

[HarmonyPatch(typeof(CardHangers), nameof(CardHangers.UpdatePositionAndShow), typeof(RectTransform), typeof(CanvasScaler), typeof(Camera), typeof(float))]
public class CardHangersPatch
{
    public static void Postfix(CardHangers __instance)
    {
    }
}
