/*
 * Reworks deck tiles. On Awake it pins the invalid-equipment icon to the tile's top-right and
 * widens the deck name. Before each SetData it shows a wins/losses label built from
 * InventoryPatch.DeckStats. The first SetData on a tile creates a container with a dark background
 * and a label cloned from the deck name text; later calls find that label by path and only update
 * or hide it. UpdateWinLossLabelSize sizes the container to the label text plus padding.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using static SparkleServices.Inventory;
using UnityEngine;
using UnityEngine.UI;

namespace SolleVel.Patch.Inventory;

[HarmonyPatch(typeof(DeckTile))]
public class DeckTileAwakePatch
{
    [HarmonyPostfix]
    [HarmonyPatch("Awake")]
    public static void Awake_Postfix(DeckTile __instance)
    {
        // Get 'DeckNameText' field value for referencing
        var deckNameTextField = typeof(DeckTile).GetField("DeckNameText", BindingFlags.Public | BindingFlags.Instance);
        var deckNameText = (Text)deckNameTextField.GetValue(__instance);

        // Get 'InvalidIcon' field value - it is the equipment overlay icon that displayed when equipment is invalid
        var invalidIconField = typeof(DeckTile).GetField("InvalidIcon", BindingFlags.Public | BindingFlags.Instance);
        var invalidIcon = (GameObject)invalidIconField.GetValue(__instance);
        // Moved under the tile root without keeping world position, then anchored and pivoted at
        // (1, 1), so the icon is 25x25 and sits 10 pixels in from the top-right corner.
        invalidIcon.transform.SetParent(__instance.transform, false);
        var invalidIconRect = invalidIcon.GetComponent<RectTransform>();
        invalidIconRect.anchorMin = new Vector2(1, 1);
        invalidIconRect.anchorMax = new Vector2(1, 1);
        invalidIconRect.pivot = new Vector2(1, 1);
        invalidIconRect.anchoredPosition = new Vector2(-10, -10);
        invalidIconRect.sizeDelta = new Vector2(25f, 25);

        // Increase 'DeckNameText' max length
        var rightPadding = 60;
        var rect = deckNameText.GetComponent<RectTransform>();
        var anchorMin = rect.anchorMin;
        var anchorMax = rect.anchorMax;
        // Anchors span the full width while keeping their vertical values, and the right edge is
        // inset 60 pixels from the tile's right side.
        rect.anchorMin = new Vector2(0, anchorMin.y);
        rect.anchorMax = new Vector2(1, anchorMax.y);
        rect.offsetMin = new Vector2(rect.offsetMin.x, rect.offsetMin.y);
        rect.offsetMax = new Vector2(-rightPadding, rect.offsetMax.y);
    }

    [HarmonyPrefix]
    [HarmonyPatch("SetData", new[] { typeof(Deck), typeof(bool) })]
    public static void SetData_Prefix(Deck deck, bool disableInvalid, DeckTile __instance)
    {
        var deckNameTextField = typeof(DeckTile).GetField("DeckNameText", BindingFlags.Public | BindingFlags.Instance);
        var deckNameText = (Text)deckNameTextField.GetValue(__instance);
        if (deckNameText == null) return;

        // List.Find gives null when the deck has no entry, e.g. before the stats fetch has filled
        // the list; a null result hides the label.
        var deckStats = InventoryPatch.DeckStats.Find(deckStats => deckStats.deckId == deck.id);

        // transform.Find also matches inactive children, so a label hidden earlier is found here
        // and reused instead of being created again.
        var childTransform = __instance.gameObject.transform.Find("WinLossRatioContainer/WinLossRatioLabel");
        var winLossRatioLabel = childTransform?.GetComponent<Text>();
        if (winLossRatioLabel != null)
        {
            if (deckStats == null)
            {
                winLossRatioLabel.gameObject.SetActive(false);
                return;
            }

            winLossRatioLabel.gameObject.SetActive(true);
            // For 7 wins and 3 losses the text reads "7/3 (", then GetWinRate's value, then "%)".
            winLossRatioLabel.text = $"{deckStats.wins}/{deckStats.losses} ({deckStats.GetWinRate()}%)";
            UpdateWinLossLabelSize(winLossRatioLabel);
        }
        else
        {
            // Create container for win/loss ratio label
            var containerWinLossRatio = new GameObject("WinLossRatioContainer");
            containerWinLossRatio.transform.SetParent(__instance.transform, false);

            // Set size and position
            var containerWinLossRatioRect = containerWinLossRatio.AddComponent<RectTransform>();
            containerWinLossRatioRect.anchorMin = new Vector2(1, 0);
            containerWinLossRatioRect.anchorMax = new Vector2(1, 0);
            containerWinLossRatioRect.pivot = new Vector2(1, 0);
            containerWinLossRatioRect.anchoredPosition = new Vector2(-3, 2);

            var container = new GameObject("Background");
            container.transform.SetParent(containerWinLossRatio.transform, false);
            var containerRect = container.AddComponent<RectTransform>();
            containerRect.anchorMin = Vector2.zero;
            containerRect.anchorMax = Vector2.one;
            containerRect.sizeDelta = Vector2.zero;
            containerRect.anchoredPosition = Vector2.zero;
            // The background fills the container and ignores raycasts, so clicks still reach the
            // tile.
            var containerImg = container.AddComponent<Image>();
            containerImg.color = new Color(0f, 0f, 0f, 0.7f);
            containerImg.raycastTarget = false;

            // Create "win/loss ratio" label by copying the deck name text
            var newTextObj = Object.Instantiate(deckNameText.gameObject, containerWinLossRatio.transform);
            var newText = newTextObj.GetComponent<Text>();

            newText.name = "WinLossRatioLabel";
            newText.alignment = TextAnchor.MiddleRight;
            newText.horizontalOverflow = HorizontalWrapMode.Overflow;
            newText.verticalOverflow = VerticalWrapMode.Overflow;
            newText.fontSize = 16;
            newText.resizeTextForBestFit = false;
            newText.lineSpacing = 1;
            newText.raycastTarget = false;
            if (deckStats != null)
            {
                newText.text = $"{deckStats.wins}/{deckStats.losses} ({deckStats.GetWinRate()}%)";
            }
            else
            {
                // Without stats the label is still created but inactive, so later calls find it
                // and take the update branch above.
                newTextObj.SetActive(false);
            }

            var cg = newTextObj.GetComponent<CanvasGroup>();
            if (cg != null)
            {
                cg.blocksRaycasts = false;
            }

            UpdateWinLossLabelSize(newText);
        }
    }

    private static Dictionary<long, Text> _winLossLabels = new();

    /// <summary>
    /// Insets the label 5 pixels horizontally and 2.5 vertically inside its container and forces a
    /// rebuild so preferred sizes are current. The container is then set to preferred size plus
    /// padding: a label preferring 60 by 18 gives a 70 by 23 container.
    /// </summary>
    private static void UpdateWinLossLabelSize(Text winLossRatioLabel)
    {
        var winLossRatioContainer = winLossRatioLabel.transform.parent.GetComponent<RectTransform>();
        var containerRect = winLossRatioLabel.GetComponent<RectTransform>();

        float paddingY = 2.5f;
        float paddingX = 5f;

        containerRect.anchorMin = Vector2.zero;
        containerRect.anchorMax = Vector2.one;
        containerRect.anchoredPosition = Vector2.zero;
        containerRect.pivot = new Vector2(0.5f, 0.5f);
        containerRect.sizeDelta = Vector2.zero;
        containerRect.offsetMin = new Vector2(paddingX, paddingY);
        containerRect.offsetMax = new Vector2(-paddingX, -paddingY);

        LayoutRebuilder.ForceRebuildLayoutImmediate(containerRect);

        // Calculate background size
        float totalPaddingX = paddingX * 2f;
        float totalPaddingY = paddingY * 2f;
        
        float newWidth = winLossRatioLabel.preferredWidth + totalPaddingX;
        float newHeight = winLossRatioLabel.preferredHeight + totalPaddingY;
        
        // Apply and update background size
        winLossRatioContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newWidth);
        winLossRatioContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);
    }

    /// <summary>
    /// Returns the tile's sibling index, minus one when the parent has a CreateDeckBtn child: index
    /// 3 with the button present gives 2.
    /// </summary>
    private static int GetEntryIndex(DeckTile __instance)
    {
        var siblingIndex = __instance.transform.GetSiblingIndex();
        // Find create deck button, if it exist index have to be -1
        var createDeckBtn = __instance.transform.parent.Find("CreateDeckBtn");
        if (createDeckBtn != null)
        {
            return siblingIndex - 1;
        }

        return siblingIndex;
    }
}
