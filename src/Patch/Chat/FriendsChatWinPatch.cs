/*
 * Restyles the friends chat window when it wakes and adds live font-size control. Postfix_Awake
 * rebuilds the window's hierarchy once per instance into nested layout groups, moves the
 * background behind everything, adds a resize corner, multiline input and emoji autocomplete, and
 * restores any unsent draft. On every wake it also stores the window's private message layout in a
 * static field. Postfix_Update watches Ctrl with plus, minus or the scroll wheel and sends the new
 * size to ChangeFontSize. ChangeFontSize clamps the size, saves it in Settings, sets message
 * spacing and passes it to ChatMessageEntryPatch. Postfix_Awake must have run before any size
 * change, since ChangeFontSize uses that static layout.
 */
using BepInEx.Logging;
using HarmonyLib;
using SparkleServices.Chat;
using SolleVel.Component;
using SolleVel.Component.Chat;
using SolleVel.Mono;
using SolleVel.Utils;
using SolleVel.Utils.RichText;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SolleVel.Patch.Chat;

[HarmonyPatch(typeof(FriendsChatWin))]
[HarmonyPatch("Awake")]
public class FriendsChatWinPatch
{
    private const string LinkColor = "#33333344";
    private const float SnapThreshold = 35;
    private const float MessageSpacing = 20;
    private const int MinFontSize = 18;
    private const int MaxFontSize = 28;

    /// <summary>
    /// Draft text kept in a static so it outlives a destroyed window; Postfix_Awake copies it into
    /// the next window's input once and then clears it.
    /// </summary>
    private static string _lastInputMessage;

    private static RichTextFormatter _richTextFormatter;
    /// <summary>
    /// Created on first read and reused afterwards; building it reads EmojiSpriteSheet, so the
    /// first read here also triggers the sheet load.
    /// </summary>
    public static RichTextFormatter RichTextFormatter
    {
        get
        {
            if (_richTextFormatter == null)
            {
                _richTextFormatter = new RichTextFormatter(EmojiSpriteSheet, LinkColor);
            }

            return _richTextFormatter;
        }
    }

    private static VerticalLayoutGroup _messageLayout;
    
    private static EmojiSheetLoader.EmojiSpriteSheet _emojiSpriteSheet;

    /// <summary>
    /// Loads the "people" sheet on first access and caches it, so the formatter and the emoji
    /// autocomplete of every window share one instance.
    /// </summary>
    public static EmojiSheetLoader.EmojiSpriteSheet EmojiSpriteSheet
    {
        get {
            if (_emojiSpriteSheet == null)
            {
                _emojiSpriteSheet = new EmojiSheetLoader().LoadSingle("people");
            }
            return _emojiSpriteSheet;
        }
    }

    /// <summary>
    /// Backed by Settings.ChatWindowFontSize, with 22 passed to GetInt as the fallback; writes go
    /// straight to the setting.
    /// </summary>
    public static int FontSize
    {
        get => Settings.ChatWindowFontSize.GetInt(22);
        set => Settings.ChatWindowFontSize.SetInt(value);
    }

    [HarmonyPostfix]
    [HarmonyPatch("Awake")]
    public static void Postfix_Awake(FriendsChatWin __instance)
    {
        // WindowBehavior is added further down this block, so its presence marks a window that was
        // already restructured, and the layout components are not added a second time.
        if (__instance.GetComponent<WindowBehavior>() == null)
        {
            // Each Find below depends on the prefab's exact child paths; a path that does not
            // match returns null, and the chained GetComponent call then throws.
            RectTransform backgroundPanel = __instance
                .transform.Find("Window/Section_TopBigChat/Bkd")
                .GetComponent<RectTransform>();

            RectTransform topBigChatPanel = __instance
                .transform.Find("Window/Section_TopBigChat")
                .GetComponent<RectTransform>();

            var windowRect = __instance
                .transform.Find("Window")
                .GetComponent<RectTransform>();
            
            RectTransform messagesPanel = __instance
                .transform.Find("Window/Section_TopBigChat/Section_Messages")
                .GetComponent<RectTransform>();

            RectTransform smallChatPanel = __instance
                .transform.Find("Window/Section_BottomSmallChat")
                .GetComponent<RectTransform>();

            RectTransform playerPanel = __instance
                .transform.Find("Window/Section_TopBigChat/Section_PlayerInfo")
                .GetComponent<RectTransform>();
            
            RectTransform closeButton = __instance
                .transform.Find("Window/Section_TopBigChat/Core_Btn_Modal_Close")
                .GetComponent<RectTransform>();
            
            // Create container for padding inside Bkd
            var bkdBgPanel = new GameObject("PaddingContainer", typeof(RectTransform))
                .GetComponent<RectTransform>();

            var inputField = __instance
                .transform.Find("Window/Section_BottomSmallChat/Input_Message")
                .gameObject;
            
            var friendDropDown = __instance
                .transform.Find("Window/Section_BottomSmallChat/Dropdown_FriendSelect")
                .gameObject;
            
            var openChatToggle = __instance
                .transform.Find("Window/Section_BottomSmallChat/Tgl_OpenChat")
                .gameObject;

            var friendDropDownLayout = friendDropDown.AddComponent<LayoutElement>();
            var inputFieldLayout = inputField.AddComponent<LayoutElement>();
            var openChatToggleLayout = openChatToggle.AddComponent<LayoutElement>();

            var viewport = __instance
                .transform.Find("Window/Section_TopBigChat/Section_Messages/Panel_Messages/Bkd")
                .GetComponent<Image>();

            var bottomPanelLayout = smallChatPanel.gameObject.AddComponent<HorizontalLayoutGroup>();
            
            // This works on the Scroll_Messages viewport, while the tint below halves the alpha of
            // the separate Panel_Messages background image.
            OptimizeViewport(__instance);
            Color color = viewport.color;
            color.a = 0.5f;
            viewport.color = color;

            // Set x2 padding for Game Object
            var panelLayout = windowRect.gameObject.AddComponent<VerticalLayoutGroup>();
            // The window becomes a vertical stack with 45-pixel padding on each side; children
            // fill the width but keep their preferred heights, and leftover height goes by
            // flexibleHeight.
            panelLayout.padding = new RectOffset(45, 45, 45, 45);
            panelLayout.spacing = 10;
            panelLayout.childControlHeight = true;
            panelLayout.childControlWidth = true;
            panelLayout.childForceExpandHeight = false;
            panelLayout.childForceExpandWidth = true;

            var windowLayoutElement = topBigChatPanel.gameObject.AddComponent<LayoutElement>();
            windowLayoutElement.flexibleHeight = 10;

            var topBigChatPanelLayout = topBigChatPanel.gameObject.AddComponent<VerticalLayoutGroup>();
            topBigChatPanelLayout.spacing = 10;
            topBigChatPanelLayout.childControlHeight = true;
            topBigChatPanelLayout.childControlWidth = true;
            topBigChatPanelLayout.childForceExpandHeight = false;
            topBigChatPanelLayout.childForceExpandWidth = true;

            var playerPanelLayout = playerPanel.gameObject.AddComponent<LayoutElement>();
            // Player info is fixed at 60 pixels tall, while the messages panel, weighted 10, takes
            // the leftover height of the top section.
            playerPanelLayout.preferredHeight = 60f;
            playerPanelLayout.flexibleHeight = 0;

            var layoutElement = messagesPanel.gameObject.AddComponent<LayoutElement>();
            layoutElement.flexibleHeight = 10;

            var bgLayout = backgroundPanel.gameObject.AddComponent<LayoutElement>();
            // Excluded from layout, then moved to Window as its first child, so it draws behind
            // the other children and is stretched over the whole window instead of one section.
            bgLayout.ignoreLayout = true;
            
            backgroundPanel.transform.SetParent(windowRect, false);
            backgroundPanel.transform.SetAsFirstSibling();
            
            backgroundPanel.StretchToParent();
            
            var multilineInput = inputField.AddComponent<MultilineInputField>();
            var emojiAutocomplete = inputField.AddComponent<EmojiAutocomplete>();
            emojiAutocomplete.Initialize(EmojiSpriteSheet);

            var closeButtonLayout = closeButton.gameObject.AddComponent<LayoutElement>();
            // Ignoring layout keeps the close button at its manual position, which is moved 30
            // pixels right and up by MessageSpacing (20).
            closeButtonLayout.ignoreLayout = true;
            closeButton.anchoredPosition =
                new Vector2(closeButton.anchoredPosition.x + 30, closeButton.anchoredPosition.y + MessageSpacing);

            // Resizable Menu
            var cornerRect = new GameObject("CornerRect", typeof(RectTransform), typeof(Image));
            var rect = cornerRect.GetComponent<RectTransform>();
            var rectImg = cornerRect.GetComponent<Image>();
            rectImg.color = new Color(0, 0, 0, 0);

            rect.SetParent(backgroundPanel, false);
            rect.anchorMin = new Vector2(1, 0);
            rect.anchorMax = new Vector2(1, 0);
            rect.pivot = new Vector2(1, 0);
            rect.sizeDelta = new Vector2(SnapThreshold, SnapThreshold);
            rect.anchoredPosition = Vector2.zero;

            var windowBehavior = __instance.gameObject.AddComponent<WindowBehavior>();
            windowBehavior.snapRect = rect;
            windowBehavior.rectTransform = windowRect;
            windowBehavior.storageSetting = Settings.ChatWindowSettings;

            // The bottom row lays out left to right. The dropdown and the input split leftover
            // width 2 to 10, so the input gets five times the dropdown's extra width. The toggle
            // is fixed at 60 and then hidden.
            bottomPanelLayout.spacing = 10;
            bottomPanelLayout.childForceExpandHeight = false;
            bottomPanelLayout.childForceExpandWidth = false;
            bottomPanelLayout.childControlHeight = true;
            bottomPanelLayout.childControlWidth = true;
            bottomPanelLayout.childAlignment = TextAnchor.MiddleLeft;
            
            friendDropDownLayout.minWidth = 150f;
            friendDropDownLayout.minHeight = 80;
            friendDropDownLayout.flexibleHeight = 0f;
            friendDropDownLayout.flexibleWidth = 2f;

            inputFieldLayout.flexibleWidth = 10f;
            inputFieldLayout.minHeight = 80;

            openChatToggleLayout.minHeight = 60;
            openChatToggleLayout.preferredWidth = 60;
            openChatToggleLayout.flexibleWidth = 0;
            openChatToggleLayout.flexibleHeight = 0;

            openChatToggle.SetActive(false);
            TMP_InputField input = inputField.GetComponent<TMP_InputField>();

            // The draft is restored before the listener is attached, so this assignment does not
            // rewrite the draft itself; after that, every edit overwrites it.
            if (_lastInputMessage != null)
            {
                input.text = _lastInputMessage;
                _lastInputMessage = null;
            }

            input.onValueChanged.AddListener((string value) => { _lastInputMessage = value; });
        }

        // Update message layout
        var fieldInfo = typeof(FriendsChatWin)
            .GetField("_messageLayout", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        // Runs on every wake, even for a window already restructured, so the static reference
        // follows the most recently woken window. Spacing equals the font size in pixels, e.g. 22.
        _messageLayout = (VerticalLayoutGroup)fieldInfo!.GetValue(__instance);
        _messageLayout.spacing = FontSize;
    }

    [HarmonyPostfix]
    [HarmonyPatch("Update")]
    public static void Postfix_Update(FriendsChatWin __instance)
    {
        if (Input.GetKey(KeyCode.LeftControl))
        {
            // Checked on key release, so holding left Ctrl and pressing plus or minus changes the
            // size by exactly one per press.
            if (Input.GetKeyUp(KeyCode.Equals) || Input.GetKeyUp(KeyCode.KeypadPlus))
            {
                ChangeFontSize(FontSize + 1, __instance);
            }

            if (Input.GetKeyUp(KeyCode.Minus) || Input.GetKeyUp(KeyCode.KeypadMinus))
            {
                ChangeFontSize(FontSize - 1, __instance);
            }

            // The axis value times 10 is truncated to int. A wheel value of 0.1 becomes one step,
            // while any magnitude below 0.1 truncates to 0 and ChangeFontSize finds no change.
            float scrollDelta = Input.GetAxis("Mouse ScrollWheel") * 10;
            if (scrollDelta != 0)
            {
                ChangeFontSize(Settings.ChatWindowFontSize.GetInt(22) + (int)scrollDelta, __instance);
            }
        }
    }

    [HarmonyPostfix]
    [HarmonyPatch("Show")]
    public static void Postfix_Show()
    {
    }

    private static void ChangeFontSize(int newFontSize, FriendsChatWin __instance)
    {
        // Clamps into 18 to 28 before comparing, so 28 plus one stays 28 and returns early without
        // writing the setting or touching the layouts.
        if (newFontSize < MinFontSize)
        {
            newFontSize = MinFontSize;
        }
        else if (newFontSize > MaxFontSize)
        {
            newFontSize = MaxFontSize;
        }

        if (FontSize == newFontSize)
        {
            //No change
            return;
        }

        // The setting is saved first, then the static layout captured in Postfix_Awake is updated,
        // then every message is updated through ChatMessageEntryPatch.
        FontSize = newFontSize;
        
        // Update message spacing
        _messageLayout.spacing = newFontSize;

        // Update all messages
        ChatMessageEntryPatch.ChangeFontSize(newFontSize);
    }

    /// <summary>
    /// Swaps the viewport's Mask for a RectMask2D and disables the viewport's Image. If the
    /// viewport is missing, nothing is done. Object.Destroy only removes the Mask at the end of the
    /// frame.
    /// </summary>
    private static void OptimizeViewport(FriendsChatWin __instance)
    {
        var viewport = __instance
            .transform.Find("Window/Section_TopBigChat/Section_Messages/Panel_Messages/Scroll_Messages/Viewport");

        if (viewport != null)
        {
            var mask = viewport.GetComponent<UnityEngine.UI.Mask>();
            if (mask != null)
            {
                UnityEngine.Object.Destroy(mask);
            }
            
            var img = viewport.GetComponent<UnityEngine.UI.Image>();
            if (img != null)
            {
                img.enabled = false;
            }
            
            if (viewport.GetComponent<RectMask2D>() == null)
            {
                viewport.gameObject.AddComponent<RectMask2D>();
            }
        }
    }
}
