using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using SparkleServices;
using SparkleServices.Chat;
using UnityEngine.EventSystems;
using System;
using System.Globalization;
using SPTESL;
using Pixelplacement;
using SolleVel.Utils.RichText;

namespace SolleVel.Mono;

// Displays a chat message with a TextMeshPro text overlaid in place of the legacy InputField,
// which is hidden. This enables clickable hyperlinks within the chat messages and
// shortened clickable deck chat links instead of 300+ character links.
public class ChatMessageTextField : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Semi-transparent highlight colors used as the mark tag behind link text.
    /// </summary>
    private const string linkHoverColor = "#55555544";
    private const string linkNormalColor = "#33333344";
    /// <summary>
    /// Link IDs longer than this are swapped for a short counter-based ID before they go into a
    /// link tag.
    /// </summary>
    private const int maxLinkIdLength = 100;
    /// <summary>
    /// Static so that short IDs stay unique across every message instance.
    /// </summary>
    private static int _linkIdCounter;

    private InputField _legacyInput;
    private TextMeshProUGUI _richText;
    private Camera _uiCamera;
    private GameObject _textObj;
    private DateTime _timestamp;
    private string _message;
    private string _username;
    private string _formattedText;
    /// <summary>
    /// -1 means no link is under the pointer, which is the same value FindIntersectingLink returns
    /// for no hit.
    /// </summary>
    private int _lastLinkIndex = -1;
    /// <summary>
    /// Shared by all instances, so a short ID resolves no matter which message created it.
    /// </summary>
    private static readonly Dictionary<string, string> _linkIdLookup = new Dictionary<string, string>();
    private bool _isHovering;
    private RichTextFormatter _formatter;

    public void Initialize(InputField legacyInput, int fontSize, MessageType messageType, RichTextFormatter formatter)
    {
        // Initialize runs once; later calls are ignored once the overlay text exists.
        if (_richText != null)
        {
            return;
        }
        if (legacyInput == null)
        {
            Plugin.Logger.LogWarning("ChatMessageEntryTmpBridge.Initialize: legacyInput is null.");
            return;
        }
        _legacyInput = legacyInput;
        _formatter = formatter;
        // Null when the canvas has no world camera; it is passed as-is to the link hit tests.
        _uiCamera = legacyInput.GetComponentInParent<Canvas>()?.worldCamera;
        // Use the parent of the legacy text component, falling back to the canvas.
        Transform containerParent = null;
        if (legacyInput.textComponent != null && legacyInput.textComponent.transform != null)
        {
            containerParent = legacyInput.textComponent.transform.parent;
        }
        if (containerParent == null)
        {
            var canvas = legacyInput.GetComponentInParent<Canvas>();
            if (canvas != null)
            {
                containerParent = canvas.transform;
            }
        }
        if (containerParent == null)
        {
            Plugin.Logger.LogWarning("ChatMessageEntryTmpBridge.Initialize: no valid parent transform found.");
            return;
        }

        // Try to find existing TMP text to copy font from
        var existingTmp = FindObjectOfType<TextMeshProUGUI>();
        TMP_FontAsset tmpFont = null;
        if (existingTmp != null)
        {
            Plugin.Logger.LogInfo($"Copying font from existing TextMeshProUGUI instance: {existingTmp.name}");
            tmpFont = existingTmp.font;
        }

        _textObj = new GameObject("RuntimeTMPText", typeof(RectTransform));
        RectTransform rt = (RectTransform)_textObj.transform;
        // Local placement is kept (worldPositionStays false) so the anchors below are relative to
        // the container.
        rt.SetParent(containerParent, false);
        // Anchor to fill
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;

        _richText = _textObj.AddComponent<TextMeshProUGUI>();
        _richText.richText = true;
        _richText.alignment = TextAlignmentOptions.TopLeft;
        _richText.raycastTarget = true; // Enable raycasting for pointer events
        // Apply default style from legacy InputField
        _richText.color = legacyInput.textComponent.color;
        _richText.enableWordWrapping = true;
        _richText.fontSize = fontSize;
        // Emoji sprites come from the formatter; with no sheet this is null and sprite tags have
        // no asset.
        _richText.spriteAsset = formatter.EmojiSpriteSheet?.Asset;

        // Apply copied TMP font if available
        if (tmpFont != null)
        {
            _richText.font = tmpFont;
        }
        else
        {
            Plugin.Logger.LogWarning("No existing TextMeshProUGUI found to copy font from. Using default TMP font.");
        }

        // Hide the legacy InputField
        legacyInput.gameObject.SetActive(false);
        Plugin.Logger.LogInfo("Initialized ChatMessageEntryTmpBridge with TextMeshProUGUI component.");
    }

    public void SetText(string username, string message, DateTime timestamp)
    {
        if (_richText == null)
        {
            return;
        }

        // The timestamp is not compared, so a new timestamp alone does not re-render the text.
        if ((_message == message) && (_username == username))
        {
            // Still force layout and mesh update to ensure text visibility
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)_richText.transform.parent);
            _richText.ForceMeshUpdate();
            Plugin.Logger.LogInfo("SetText called with same content, layout rebuilt without updating text.");
            return;
        }

        _username = username;
        _message = message;
        _timestamp = timestamp;
        FormatText();
    }

    public void SetFontSize(int fontSize)
    {
        if (_richText == null)
        {
            return;
        }

        _richText.fontSize = fontSize;
        // Before the first SetText there is nothing to re-render; the new size applies on the next
        // format.
        if (_message != null)
        {
            FormatText();
        }
    }

    private void FormatText()
    {
        // Example: font size 20 gives a timestamp size of 16; any fractional font size is
        // truncated first.
        int smallerSize = (int)_richText.fontSize - 4; // Adjust as needed for timestamp size
        // The CultureInfo constructor throws if the current culture name is not recognized.
        CultureInfo culture = new CultureInfo(LocalizationManager.Instance.CurrentCultureName);
        string formattedTimestamp;
        if (LocalizationManager.Instance.CurrentCultureName == "pl-PL")
        {
            // Polish uses a fixed 24-hour format without seconds.
            formattedTimestamp = _timestamp.ToString("HH:mm");
        }
        else
        {
            // "t" is the culture's short time pattern, for example "3:07 PM" in en-US.
            formattedTimestamp = _timestamp.ToString("t", culture);
        }

        // Layout is a bold username, a grey smaller timestamp, a line break, then the formatted
        // message body.
        _formattedText =
            $"<b>{EscapeRichText(_username)}</b> " +
            $"<color=#888888><size={smallerSize}>{formattedTimestamp}</size></color>\n" +
            $"{_formatter.Format(_message)}";

        _richText.text = _formattedText;
    }

    // Short IDs are used to avoid exceeding TMP's link ID limit for long deck codes.
    private static string ShortenLinkId(string linkId)
    {
        // IDs of 100 characters or fewer go into the tag unchanged.
        if (linkId.Length <= maxLinkIdLength)
        {
            return linkId;
        }

        // Each long ID gets a fresh entry, so shortening the same ID twice gives "name-ref:0" and
        // then "name-ref:1".
        string shortId = "name-ref:" + (_linkIdCounter++);
        _linkIdLookup[shortId] = linkId;
        return shortId;
    }

    private static string ResolveLinkId(string linkId)
    {
        // Unknown IDs pass through unchanged, so IDs that were never shortened resolve to
        // themselves.
        if (_linkIdLookup.TryGetValue(linkId, out string fullLinkId))
        {
            return fullLinkId;
        }
        return linkId;
    }

    // Utility to prevent rich text injection and linkify URLs
    private static string EscapeRichText(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        // Only plain spaces separate words. Repeated spaces give empty words, which Join puts
        // back, so spacing is kept.
        string[] words = value.Split(' ');

        for (int i = 0; i < words.Length; i++)
        {
            string word = words[i];
            // The deck check runs before the URL check, so a word matching both becomes a deck
            // link.
            if (Singleton<ServicesManager>.Instance.Inventory.CheckForDeckInString(word))
            {
                // The "deck:" prefix is what OnPointerClick uses to tell deck links from web
                // links.
                string shortLinkId = ShortenLinkId("deck:" + word);
                words[i] = $"<link=\"{shortLinkId}\"><mark={linkNormalColor}>{NoParse(word)}</mark></link>";
                continue;
            }
            // The '#' encoding applies only to this test; the link ID and the shown text keep the
            // raw word.
            if (Uri.IsWellFormedUriString(word.Replace("#", "%23"), UriKind.Absolute))
            {
                string shortLinkId = ShortenLinkId(word);
                words[i] = $"<link=\"{shortLinkId}\"><mark={linkNormalColor}><u>{NoParse(word)}</u></mark></link>";
                Plugin.Logger.LogInfo($"Detected URL in chat message: {word}");
                continue;
            }
            words[i] = NoParse(word);
        }

        return string.Join(" ", words);
    }

    // Wraps text so TMP shows it literally instead of interpreting tags.
    private static string NoParse(string text)
    {
        // A zero-width space breaks any literal closing noparse tag inside the text, so it cannot
        // end the wrapper early.
        return $"<noparse>{text.Replace("</noparse>", "<\u200B/noparse>")}</noparse>";
    }

    // Only plain web addresses are handed to the system browser.
    private static bool IsWebUrl(string value)
    {
        // Rejects anything that is not http or https, even when it starts with "http".
        return Uri.TryCreate(value, UriKind.Absolute, out Uri uri)
            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    // Required so that the actual input area can be clicked on when a message exists
    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        // This text is a raycast target and would otherwise take the press away from the input
        // area behind it.
        ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.pointerDownHandler);
    }

    // Required so that the actual input area can be clicked on when a message exists
    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.pointerUpHandler);
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(_richText, eventData.position, _uiCamera);
        if (linkIndex != -1)
        {
            TMP_LinkInfo linkInfo = _richText.textInfo.linkInfo[linkIndex];
            // The formatter's short IDs and this class's short IDs both resolve back to the full
            // link text.
            string linkId = ResolveLinkId(_formatter.ResolveLinkId(linkInfo.GetLinkID()));
            if (linkId.StartsWith("http"))
            {
                if (IsWebUrl(linkId))
                {
                    Application.OpenURL(linkId);
                }
            }
            else if (linkId.StartsWith("deck:"))
            {
                // Only the code after the "deck:" prefix goes to the clipboard.
                string deckCode = linkId.Substring("deck:".Length);
                UniClipboard.SetText(deckCode);
                Singleton<WinManager>.Instance.Popup.Show(LocalizationManager.Instance.GetText("deck.import.hover.export"), null, LocalizationManager.Instance.GetText("deck.export.confirmation.text"), null, LocalizationManager.Instance.GetText(LocalizationKeys.Common_Dialog_Ok), null);
            }
        }
    }


    // Hover effect on links
    private void Update()
    {
        if (!_isHovering || _richText == null || string.IsNullOrEmpty(_formattedText))
        {
            return;
        }
        
        // Polled every frame while hovering, because entering a link inside the text raises no
        // pointer event.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(_richText, Input.mousePosition, _uiCamera);
        if (linkIndex != -1 && linkIndex != _lastLinkIndex)
        {
            // linkInfo can hold stale entries beyond linkCount, so out-of-range indexes are not
            // read.
            if (linkIndex < _richText.textInfo.linkCount)
            {
                var link = _richText.textInfo.linkInfo[linkIndex];
                // The short ID is what appears in _formattedText, so it can match the opening tag
                // in ApplyHover.
                string linkId = link.GetLinkID(); // already shortened
                ApplyHover(linkId);
            }
            // Recorded even when out of range, so the same index is not checked again each frame.
            _lastLinkIndex = linkIndex;
        }
        else if (linkIndex == -1 && _lastLinkIndex != -1)
        {
            ResetLinks();
            _lastLinkIndex = -1;
        }
    }

    private void ApplyHover(string linkId)
    {
        // This is a plain string match, so it must be the exact opening tag text that the
        // formatter produced.
        string linkOpenTag = $"<link=\"{linkId}\"><mark={_formatter.LinkColor}"; // Exactly match the formatting used in RichTextFormatter

        // Built from _formattedText rather than the current text, so a previously hovered link
        // goes back to normal.
        string updatedText = _formattedText.Replace(linkOpenTag, $"<link=\"{linkId}\"><mark={linkHoverColor}");
        _richText.text = updatedText;
    }

    private void ResetLinks()
    {
        _richText.text = _formattedText;
    }

    // Enables the link hover effect in Update.
    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        _isHovering = true;
    }

    // Disables the link hover effect and restores the normal link colors.
    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        _isHovering = false;
        ResetLinks();
        _lastLinkIndex = -1;
    }

    // When the object is enabled again with existing text, the layout may not be rebuilt yet,
    // so force a layout rebuild and mesh update to keep the text visible.
    // https://docs.unity3d.com/6000.6/Documentation/ScriptReference/UI.LayoutRebuilder.ForceRebuildLayoutImmediate.html
    private void OnEnable()
    {
        if (_richText != null && !string.IsNullOrEmpty(_formattedText))
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)_richText.transform);
            _richText.ForceMeshUpdate();
            Plugin.Logger.LogInfo("ChatMessageEntryTmpBridge enabled, layout rebuilt.");
        }
    }
}
