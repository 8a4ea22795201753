/*
 * Harmony patches that restyle deck tiles. The Awake postfix reads the public DeckNameText and
 * InvalidIcon fields by reflection, pins the icon to the tile's top-right corner and pulls the
 * name's right edge in to leave room for it. The SetData prefix finds the deck's entry in
 * InventoryPatch.DeckStats by id and shows its wins, losses and win rate in a bottom-right label.
 * That label is built once per tile, under a child named WinLossRatioContainer; later calls find
 * it by path and only update or hide it.
 */
using HarmonyLib;
using SPTESL;
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static SparkleServices.Inventory;
using SolleVel.Patch.Inventory;

namespace SolleVel.Patch
{
    [HarmonyPatch(typeof(DeckTile))]
    public class DeckTileAwakePatch
    {
        [HarmonyPostfix]
        [HarmonyPatch(nameof(DeckTile.Awake))]
        public static void Awake_Postfix(DeckTile __instance)
        {
            // Move the invalid icon to the top right corner
            var deckNameText = (Text)typeof(DeckTile).GetField("DeckNameText", BindingFlags.Public | BindingFlags.Instance).GetValue(__instance)!;
            var invalidIcon = (GameObject)typeof(DeckTile).GetField("InvalidIcon", BindingFlags.Public | BindingFlags.Instance).GetValue(__instance)!;
            // With worldPositionStays false the icon keeps its local values, so the anchors set
            // next are relative to the tile itself.
            invalidIcon.transform.SetParent(__instance.transform, false);
            RectTransform iconRectTransform = invalidIcon.GetComponent<RectTransform>();
            // Anchor and pivot at (1,1) put the icon's top-right corner on the tile's top-right
            // corner, and (-10,-10) moves it 10 units left and down.
            iconRectTransform.anchorMin = new Vector2(1, 1);
            iconRectTransform.anchorMax = new Vector2(1, 1);
            iconRectTransform.pivot = new Vector2(1, 1);
            iconRectTransform.anchoredPosition = new Vector2(-10, -10);
            iconRectTransform.sizeDelta = new Vector2(25, 25);

            // Stretching the name across the tile with a right offset of -60 ends it 60 units
            // short of the right edge, clear of the icon that reaches 10 + 25 = 35 units in;
            // vertical anchors and offsets are kept.
            float desiredRightOffset = 60f;
            RectTransform deckRect = deckNameText.GetComponent<RectTransform>();
            Vector2 originalMin = deckRect.anchorMin;
            Vector2 originalMax = deckRect.anchorMax;
            deckRect.anchorMin = new Vector2(0f, originalMin.y);
            deckRect.anchorMax = new Vector2(1f, originalMax.y);
            deckRect.offsetMin = new Vector2(deckRect.offsetMin.x, deckRect.offsetMin.y);
            deckRect.offsetMax = new Vector2(-desiredRightOffset, deckRect.offsetMax.y);
        }

        /// <summary>
        /// Patch to set the win/loss record in the deck tile.
        /// Programatically adds the win/loss ratio text to the deck tile.
        /// </summary>
        private static Dictionary<long, Text> _winLossLabels = new Dictionary<long, Text>();
        [HarmonyPrefix]
        [HarmonyPatch(nameof(DeckTile.SetData), new Type[] { typeof(Deck), typeof(bool) })]
        public static void SetData_Prefix(Deck deck, bool disableInvalid, DeckTile __instance)
        {
            var deckNameText = (Text)typeof(DeckTile).GetField("DeckNameText", BindingFlags.Public | BindingFlags.Instance).GetValue(__instance)!;
            // If the field holds null, this tile gets no win/loss label.
            if (deckNameText == null)
            {
                return;
            }

            // Find returns null when no stats exist for this deck id, which hides the label below.
            var ourDeck = InventoryPatch.DeckStats.Find((DeckStats deckStats) =>
            {
                return deckStats.deckId == deck.id;
            });

            // The path lookup finds a label built by an earlier call on this tile, so repeated
            // SetData calls reuse one label instead of stacking new ones.
            Text? winLossRatioLabel = __instance.gameObject.transform.Find("WinLossRatioContainer/WinLossRatioLabel")?.GetComponent<Text>();

            if (winLossRatioLabel == null)
            {
                var winLossRatioContainer = new GameObject("WinLossRatioContainer");
                winLossRatioContainer.transform.SetParent(__instance.transform, false);
                var containerRect = winLossRatioContainer.AddComponent<RectTransform>();
                // Anchor and pivot at (1,0) pin the container to the tile's bottom-right corner, 3
                // units in and 2 up; its size is set later from the text.
                containerRect.anchorMin = new Vector2(1f, 0f);
                containerRect.anchorMax = new Vector2(1f, 0f);
                containerRect.pivot = new Vector2(1f, 0f);
                containerRect.anchoredPosition = new Vector2(-3f, 2f);

                var bgObj = new GameObject("Background");
                bgObj.transform.SetParent(winLossRatioContainer.transform, false);
                var bgRect = bgObj.AddComponent<RectTransform>();
                // The background stretches over the container, so it follows whatever size the
                // container is given.
                bgRect.anchorMin = Vector2.zero;
                bgRect.anchorMax = Vector2.one;
                bgRect.sizeDelta = Vector2.zero;
                bgRect.anchoredPosition = Vector2.zero;
                var bgImage = bgObj.AddComponent<UnityEngine.UI.Image>();
                bgImage.color = new Color(0f, 0f, 0f, 0.7f);
                bgImage.raycastTarget = false;

                // Cloning the name text carries over its font and color, while the settings below
                // override alignment, overflow, size and raycasting.
                GameObject winLossRatioObj = GameObject.Instantiate(deckNameText.gameObject, winLossRatioContainer.transform);

                Text winLossRatioText = winLossRatioObj.GetComponent<Text>();
                winLossRatioText.name = "WinLossRatioLabel";
                winLossRatioText.alignment = TextAnchor.MiddleRight;
                winLossRatioText.horizontalOverflow = HorizontalWrapMode.Overflow;
                winLossRatioText.verticalOverflow = VerticalWrapMode.Overflow;
                winLossRatioText.fontSize = 16;
                winLossRatioText.resizeTextForBestFit = false;
                winLossRatioText.lineSpacing = 1f;
                winLossRatioText.raycastTarget = false;
                if (ourDeck != null)
                {
                    winLossRatioText.text = $"{ourDeck.wins}/{ourDeck.losses} ({ourDeck.GetWinRate()}%)";
                }
                else
                {
                    // The hidden clone is still found by path next time and can be shown again.
                    winLossRatioObj.SetActive(false);
                }

                var canvasGroup = winLossRatioObj.GetComponent<CanvasGroup>();
                if (canvasGroup != null)
                {
                    canvasGroup.blocksRaycasts = false;
                }

                UpdateWinLossLabelSize(winLossRatioText);
            }
            else
            {
                if (ourDeck == null)
                {
                    winLossRatioLabel.gameObject.SetActive(false);
                    return;
                }
                winLossRatioLabel.gameObject.SetActive(true);
                winLossRatioLabel.text = $"{ourDeck.wins}/{ourDeck.losses} ({ourDeck.GetWinRate()}%)";
                UpdateWinLossLabelSize(winLossRatioLabel);
            }

        }

        /// <summary>
        /// Sizes the container to fit the text plus padding; the label stretches inside it, inset 5
        /// units left and right and 2.5 top and bottom.
        /// </summary>
        private static void UpdateWinLossLabelSize(Text winLossRatioLabel)
        {
            RectTransform containerRect = winLossRatioLabel.transform.parent.GetComponent<RectTransform>();
            RectTransform labelRect = winLossRatioLabel.GetComponent<RectTransform>();

            // The label is anchored to the container, and after the desired size of the container is
            // determined the label will match that automatically
            float verticalPadding = 2.5f;
            float horizontalPadding = 5f;
            labelRect.anchorMin = Vector2.zero;
            labelRect.anchorMax = Vector2.one;
            labelRect.anchoredPosition = Vector2.zero;
            labelRect.pivot = new Vector2(0.5f, 0.5f);
            labelRect.sizeDelta = Vector2.zero;
            labelRect.offsetMin = new Vector2(horizontalPadding, verticalPadding);
            labelRect.offsetMax = new Vector2(-horizontalPadding, -verticalPadding);

            LayoutRebuilder.ForceRebuildLayoutImmediate(labelRect);

            // Example: text preferring 80 by 20 gives a container of 90 by 25, which leaves the
            // inset label exactly 80 by 20.
            float paddedWidth = horizontalPadding * 2;
            float paddedHeight = verticalPadding * 2;
            float width = winLossRatioLabel.preferredWidth + paddedWidth;
            float height = winLossRatioLabel.preferredHeight + paddedHeight;

            containerRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            containerRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }

        /// <summary>
        /// Sibling index minus one when the parent has a child named CreateDeckBtn; index 3 with
        /// the button present gives 2.
        /// </summary>
        private static int GetEntryIndex(DeckTile __instance)
        {
            int entryIndex = __instance.transform.GetSiblingIndex();
            if (__instance.transform.parent.Find("CreateDeckBtn") != null)
            {
                entryIndex -= 1; // Adjust for create deck button
            }
            return entryIndex;
        }
    }
}
