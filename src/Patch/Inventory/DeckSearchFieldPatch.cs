/*
 * Adds a name filter to the deck picker: a search box is built above the picker, and as its text
 * changes, deck tiles whose name does not contain the text are hidden. After the picker's Awake
 * runs, the patch attaches a DeckSearchField to the picker's parent, reads the picker's private
 * grid and selection fields by reflection, and subscribes to the box's value changes.
 * DeckSearchField creates all of its UI in its own Awake, which Unity runs inside AddComponent on
 * an active object, so InputField is expected to be set when the patch subscribes. The field also
 * keeps its own listener that shows a reset button only while text is present.
 */
using System;
using System.Reflection;
using HarmonyLib;
using SolleVel.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SolleVel.Patch.Inventory;

[HarmonyPatch(typeof(DeckPickerWin))]
public class DeckPickerWinPatch {
    [HarmonyPostfix]
    [HarmonyPatch("Awake")]
    public static void Postfix_Awake(DeckPickerWin __instance) {
        var search = __instance.transform.parent.gameObject.AddComponent<DeckSearchField>();
        search.transform.SetParent(__instance.transform.parent.transform, false);
        
        // The grid object is read once here, but the listener walks its children on every change,
        // so tiles added to it later are filtered too.
        var gridField = typeof(DeckPickerWin).GetField("_grid", BindingFlags.NonPublic | BindingFlags.Instance);
        var grid = (GameObject)gridField.GetValue(__instance);

        var activeDeckIdField = typeof(DeckPickerWin).GetField("_activeDeckId", BindingFlags.NonPublic | BindingFlags.Instance);
        var activeDeckId = (long)activeDeckIdField.GetValue(__instance);
        
        var activeDeckTileField = typeof(DeckPickerWin).GetField("_activeDeckTile", BindingFlags.NonPublic | BindingFlags.Instance);
        var activeDeckTile = (DeckTile) activeDeckTileField.GetValue(__instance);
        
        search.InputField.onValueChanged.AddListener((string value) => {
            // Reset on every change so that, further down, the first tile in grid order that
            // passes the filter becomes the selected one.
            activeDeckId = 0L;
            activeDeckTile = null;
            // Walks only the grid's direct children, and any child without a DeckTile is skipped
            // untouched.
            foreach (Transform transform in grid.transform) {
                var deckTile = transform.GetComponent<DeckTile>();
                if (deckTile == null) {
                    continue;
                }
                
                Plugin.Logger.LogInfo("Checking DeckTile: " + deckTile.DeckNameText.text);
                
                // Empty text shows every tile. Otherwise a case-insensitive substring match is
                // used, so typing "dra" keeps a tile named "Red Dragon" because IndexOf returns 4.
                var showDeckTile = string.IsNullOrEmpty(value) || deckTile.DeckNameText.text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
                deckTile.gameObject.SetActive(showDeckTile);

                if (activeDeckId == 0L && showDeckTile) {
                    activeDeckId = deckTile.GetDeckId();
                    activeDeckTile = deckTile;
                }

                // Every visited tile's toggle is set, so the first shown tile ends up on and the
                // rest off: with hidden A (id 5), shown B (id 7) and shown C (id 9), A is compared
                // with 0 and goes off, B sets the id to 7 and goes on, and C goes off.
                deckTile.SetToggleIsOn(activeDeckId == deckTile.GetDeckId());
            }
        });
    }
}

/// <summary>
/// Self-building search box: a black backing bar, an InputField with text and placeholder, and a
/// reset icon button, all created as children of the object this component sits on.
/// </summary>
public class DeckSearchField : MonoBehaviour
{
    public InputField InputField;
    public Button SearchResetButton;

    public RectTransform RootRect { get; private set; }

    private void Awake()
    {
        var parentTransform = transform;
        // Without a parent Canvas nothing is built, and InputField and SearchResetButton stay
        // unset.
        var rootCanvas     = parentTransform.GetComponentInParent<Canvas>();
        if (rootCanvas == null) {
            Plugin.Logger.LogError("DeckSearchField: No Canvas found...");
            return;
        }
        
        // Create a background and RectTransform
        var backgroundGo = new GameObject("SolidBackground");
        backgroundGo.layer = rootCanvas.gameObject.layer;
        backgroundGo.transform.SetParent(parentTransform, false);
        
        // Created before the field, so as an earlier sibling it is drawn beneath it.
        var backgroundRect         = backgroundGo.AddComponent<RectTransform>();
        backgroundRect.sizeDelta   = new Vector2(245, 45 );
        backgroundRect.anchorMin = new Vector2(0.5f, 1f);
        backgroundRect.anchorMax = new Vector2(0.5f, 1f);
        backgroundRect.pivot = new Vector2(0.5f, 1f);
        // Top-centre anchor and pivot with a 23-unit upward offset put the 45-unit-high bar's top
        // edge 23 units above the parent's top edge and its bottom edge 22 below.
        backgroundRect.anchoredPosition = new Vector2(0, 23);
        // Add a solid‐color Image
        var background = backgroundGo.AddComponent<Image>();
        background.color = new Color(0f, 0f, 0f, 1f);
        
        var go = new GameObject("DeckSearchField");
        go.layer = rootCanvas.gameObject.layer;
        go.transform.SetParent(parentTransform, false);
        
        var rect         = go.AddComponent<RectTransform>();
        // Same anchor, pivot and offset as the backing but 5 units wider and taller, so the black
        // bar lies wholly inside the field's rectangle.
        rect.sizeDelta   = new Vector2(250, 50);
        rect.anchorMin = new Vector2(0.5f, 1f);
        rect.anchorMax = new Vector2(0.5f, 1f);
        rect.pivot = new Vector2(0.5f, 1f);
        rect.anchoredPosition = new Vector2(0, 23);

        var deckSearchFieldBg        = go.AddComponent<Image>();
        deckSearchFieldBg.preserveAspect = false;
        deckSearchFieldBg.fillCenter     = true;
        deckSearchFieldBg.fillAmount = 1f;
        // Draws the frame sprite in nine-slice fashion, and that sprite is assigned later by the
        // second LoadSprite coroutine.
        deckSearchFieldBg.type        = Image.Type.Sliced;
        deckSearchFieldBg.fillMethod  = Image.FillMethod.Radial360;
        
        InputField                     = go.AddComponent<InputField>();
        InputField.targetGraphic       = deckSearchFieldBg;
        
        // add text
        var textGo = new GameObject("Text");
        textGo.layer = rootCanvas.gameObject.layer;
        textGo.transform.SetParent(go.transform, false);
        
        var textRt       = textGo.AddComponent<RectTransform>();
        textRt.anchorMin = Vector2.zero;
        textRt.anchorMax = Vector2.one;
        // Text is inset 15 units from the left and 48 from the right, keeping typed text clear of
        // the 24-unit reset icon that sits 8 units in from the right edge.
        textRt.offsetMin = new Vector2(15, 0);
        textRt.offsetMax = new Vector2(-48, 0);
        
        var text                   = textGo.AddComponent<Text>();
        text.font                  = Resources.GetBuiltinResource<Font>("Arial.ttf");
        text.text                  = string.Empty;
        text.fontSize              = 20;
        text.resizeTextForBestFit = false;
        text.color                 = Color.white;
        text.alignment             = TextAnchor.MiddleLeft;
        // Rich text is off, so typed markup such as <b> is shown literally.
        text.supportRichText       = false;
        
        InputField.textComponent      = text;
        
        // The placeholder copies this text rect and font, so the hint and the typed text line up.
        InputField.placeholder = CreatePlaceholder(go, textRt, text.font);
        // Assigned before OnSearchValueChanged is registered below, so no value-change handler
        // runs during setup.
        InputField.text        = string.Empty;

        // Optional root‐rect properties:
        RootRect = rect;
        
        // Create reset icon on the right
        var searchResetIconGo = new GameObject("SearchResetIcon");
        searchResetIconGo.layer = rootCanvas.gameObject.layer;
        searchResetIconGo.transform.SetParent(go.transform, false);
        
        var searchResetIconRt = searchResetIconGo.AddComponent<RectTransform>();
        searchResetIconRt.sizeDelta = new Vector2(24, 24);
        searchResetIconRt.anchorMin = new Vector2(1f, 0.5f);
        searchResetIconRt.anchorMax = new Vector2(1f, 0.5f);
        searchResetIconRt.pivot = new Vector2(1f, 0.5f);
        // Anchored to the middle of the right edge with a right pivot, the icon sits 8 units
        // inside that edge and is vertically centred.
        searchResetIconRt.anchoredPosition = new Vector2(-8, 0);
        
        var searchResetIconImage = searchResetIconGo.AddComponent<Image>();
        searchResetIconImage.preserveAspect = true;
        SearchResetButton = searchResetIconGo.AddComponent<Button>();
        SearchResetButton.targetGraphic = searchResetIconImage;
        SearchResetButton.onClick.AddListener(OnSearchResetClicked);
        // Hidden at start, and OnSearchValueChanged shows it once the text is non-empty.
        searchResetIconGo.SetActive(false);

        // Add value changed listener
        InputField.onValueChanged.AddListener(OnSearchValueChanged);
        
        // Both sprites load asynchronously on this component's coroutines, so the icon and frame
        // are drawn without their sprites until each callback runs.
        StartCoroutine(ImageUtilities.LoadSprite("AppBase/UI/Sprites/Core/UtilityAssets/close-x-icon", (sprite) => {
            searchResetIconImage.sprite = sprite;
            return;
        }));

        StartCoroutine(ImageUtilities.LoadSprite("AppBase/UI/Sprites/Core/UtilityAssets/input-frame", (sprite) => {
            deckSearchFieldBg.sprite = sprite;
            return;
        }));
    }

    private void OnSearchValueChanged(string value) {
        SearchResetButton.gameObject.SetActive(!string.IsNullOrEmpty(value));
    }

    /// <summary>
    /// Setting the text to empty raises onValueChanged, which hides this button and makes the deck
    /// picker's listener show every tile again. Focus then returns to the field so typing can
    /// resume.
    /// </summary>
    void OnSearchResetClicked() {
        InputField.text = string.Empty;
        InputField.ActivateInputField();
    }

    /// <summary>
    /// Builds the semi-transparent white hint that the InputField displays while empty, reusing the
    /// caller's anchors and offsets.
    /// </summary>
    Graphic CreatePlaceholder(GameObject parent, RectTransform templateRT, Font font)
    {
        var go   = new GameObject("Placeholder");
        go.layer = parent.layer;
        go.transform.SetParent(parent.transform, false);

        var rt       = go.AddComponent<RectTransform>();
        rt.anchorMin = templateRT.anchorMin;
        rt.anchorMax = templateRT.anchorMax;
        rt.offsetMin = templateRT.offsetMin;
        rt.offsetMax = templateRT.offsetMax;

        var text             = go.AddComponent<Text>();
        text.font            = font;
        text.fontSize        = 20;
        text.resizeTextForBestFit = false;
        text.text            = "Search...";
        text.color           = new Color(1f, 1f, 1f, 0.7f);
        text.alignment       = TextAnchor.MiddleLeft;
        text.supportRichText = false;

        return text;
    }
}
