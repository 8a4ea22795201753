/*
 * Drives the chat window and its messages through simulated keys, pointer events and engine steps,
 * and checks what the plug-in adds. The first test covers the layout, the Ctrl+Equals font size,
 * Shift switching the input to newline mode, corner-drag resizing, emoji suggestions, and that the
 * draft and the size survive a reopen. The second covers message text with name, time, links and
 * emoji sprites, what clicks on the links do, and font size. Each test starts with Host.NewScene
 * and ends expecting no exceptions recorded by Engine.
 */
using System;
using System.Globalization;
using System.Linq;
using SolleVel.Component;
using SolleVel.Component.Chat;
using SolleVel.Mono;
using SparkleServices.Chat;
using SPTESL;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace SolleVel.Tests;

public class ChatTests
{
    /// <summary>
    /// Presses and releases the key, then steps the engine once so the tap is handled before the
    /// caller asserts.
    /// </summary>
    private static void Tap(KeyCode key)
    {
        Input.PressKey(key);
        Input.ReleaseKey(key);
        Engine.Step();
    }

    /// <summary>
    /// All three drag events share one PointerEventData that carries the whole delta.
    /// ExecuteHierarchy hands each event to the nearest object, from the target upward, that
    /// handles it, so a handler on a parent also gets a drag begun on a child.
    /// </summary>
    private static void Drag(GameObject from, Vector2 delta)
    {
        var data = new PointerEventData { pointerEnter = from, delta = delta };
        ExecuteEvents.ExecuteHierarchy(from, data, ExecuteEvents.beginDragHandler);
        ExecuteEvents.ExecuteHierarchy(from, data, ExecuteEvents.dragHandler);
        ExecuteEvents.ExecuteHierarchy(from, data, ExecuteEvents.endDragHandler);
    }

    [Fact]
    public void ChatWindowIsLaidOutResizableAndSuggestsEmojis()
    {
        Host.NewScene();
        var win = FriendsChatWin.Open();

        var window = (RectTransform)win.transform.Find("Window");
        // The patched layout has a left padding of 45 and the open-chat toggle hidden. The
        // viewport uses a RectMask2D in place of a Mask, and the input carries the multiline and
        // emoji components.
        Assert.Equal(45, window.GetComponent<VerticalLayoutGroup>().padding.left);
        Assert.False(win.transform.Find("Window/Section_BottomSmallChat/Tgl_OpenChat").gameObject.activeSelf);
        var viewport = win.transform.Find("Window/Section_TopBigChat/Section_Messages/Panel_Messages/Scroll_Messages/Viewport");
        Assert.Null(viewport.GetComponent<Mask>());
        Assert.NotNull(viewport.GetComponent<RectMask2D>());
        var input = win.transform.Find("Window/Section_BottomSmallChat/Input_Message").GetComponent<TMP_InputField>();
        Assert.NotNull(input.GetComponent<MultilineInputField>());
        Assert.NotNull(input.GetComponent<EmojiAutocomplete>());

        // With LeftControl held, each Equals tap raises the saved size by one. The first tap reads
        // 23, and ten more stop at 28 rather than 33, so the size is capped.
        Input.PressKey(KeyCode.LeftControl);
        Tap(KeyCode.Equals);
        Assert.Equal(23, PlayerPrefs.GetInt("ChatWindowFontSize"));
        for (var i = 0; i < 10; i++) Tap(KeyCode.Equals);
        Assert.Equal(28, PlayerPrefs.GetInt("ChatWindowFontSize"));
        Input.ReleaseKey(KeyCode.LeftControl);

        // With the input focused, holding Shift gives MultiLineNewline and releasing it gives
        // MultiLineSubmit again, each after one engine step.
        input.ActivateInputField();
        Input.PressKey(KeyCode.LeftShift);
        Engine.Step();
        Assert.Equal(TMP_InputField.LineType.MultiLineNewline, input.lineType);
        Input.ReleaseKey(KeyCode.LeftShift);
        Engine.Step();
        Assert.Equal(TMP_InputField.LineType.MultiLineSubmit, input.lineType);

        // Only a drag that starts on the corner resizes; it grows the window down and right.
        var size = window.sizeDelta;
        Drag(window.gameObject, new Vector2(40, -30));
        Assert.Equal(size, window.sizeDelta);
        Drag(window.Find("Bkd/CornerRect").gameObject, new Vector2(40, -30));
        // The y of the delta is negated: a downward drag of -30 adds 30 to the height, while the
        // 40 is added to the width.
        Assert.Equal(size + new Vector2(40, 30), window.sizeDelta);

        // Typing :smi opens the suggestion list, here smile then smiley. Clicking the first
        // replaces the typed part with :smile: and a trailing space, and closes the list.
        input.text = ":smi";
        var suggestions = input.transform.Find("EmojiSuggestions");
        Assert.True(suggestions.gameObject.activeSelf);
        var items = suggestions.Cast<Transform>().Select(t => t.GetComponent<EmojiSuggestionItem>()).ToList();
        Assert.Equal(new[] { "smile", "smiley" }, items.Select(i => i.EmojiName));
        ExecuteEvents.Execute(items[0].gameObject, new PointerEventData(), ExecuteEvents.pointerClickHandler);
        Assert.Equal(":smile: ", input.text);
        Assert.False(suggestions.gameObject.activeSelf);

        // After one step, the reopened window has the draft text and the resized size of the
        // destroyed one.
        UnityEngine.Object.Destroy(win.gameObject);
        var reopened = FriendsChatWin.Open();
        Engine.Step();
        Assert.Equal(":smile: ", reopened.transform.Find("Window/Section_BottomSmallChat/Input_Message").GetComponent<TMP_InputField>().text);
        Assert.Equal(size + new Vector2(40, 30), ((RectTransform)reopened.transform.Find("Window")).sizeDelta);
        // The draft is emptied at the end, since it was just shown to outlive the window.
        reopened.transform.Find("Window/Section_BottomSmallChat/Input_Message").GetComponent<TMP_InputField>().text = "";
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ChatMessagesShowNameTimeLinksAndEmojis()
    {
        Host.NewScene();
        var win = FriendsChatWin.Open();
        // This code is 28 letters and digits, so it matches the deck-code pattern of 24 or more
        // base64 characters.
        const string deckCode = "AAECAZICBEBWigHXrgIN6QX5BsEH";
        var message = new Message { Id = 1701, Type = MessageType.Chat, Username = "ann", Text = $"hi :) see https://example.org and {deckCode}" };

        // Times are taken before and after the add because the minute may turn over between them.
        // The shown time must equal one of the two in en-US short form.
        var before = DateTime.Now;
        var first = win.AddMessage(message).GetComponentInChildren<TextMeshProUGUI>();
        var times = new[] { before, DateTime.Now }.Select(t => t.ToString("t", new CultureInfo("en-US")));
        var shown = first.text;
        // The name comes first, in bold and inside noparse, so any tags in a name stay plain text.
        Assert.StartsWith("<b><noparse>ann</noparse></b>", shown);
        Assert.Contains(times, shown.Contains);
        Assert.Contains("<sprite=0>", shown); // smile, the first sprite of the shipped sheet
        // Link IDs are read from the text's link info: a URL is its own ID, and a deck code is
        // prefixed with deck:.
        var links = first.textInfo.linkInfo.Select(l => l.GetLinkID()).ToList();
        Assert.Contains("https://example.org", links);
        Assert.Contains("deck:" + deckCode, links);

        // Marks the link with this ID as the one under the pointer, then sends a click up the
        // hierarchy from the text.
        void Click(string linkId)
        {
            TMP_TextUtilities.SetLinkUnderPointer(first, links.IndexOf(linkId));
            ExecuteEvents.ExecuteHierarchy(first.gameObject, new PointerEventData(), ExecuteEvents.pointerClickHandler);
        }
        Click("https://example.org");
        // A URL click opens the URL, while a deck-code click copies the bare code and shows the
        // popup.
        Assert.Equal("https://example.org", Application.OpenedURLs.Last());
        Click("deck:" + deckCode);
        Assert.Equal(deckCode, UniClipboard.GetText());
        Assert.True(WinManager.Instance.Popup.IsShown);

        LocalizationManager.Instance.SetLanguage("pl");
        Engine.Step();
        // The same message set again is not formatted anew (in Polish its time would read differently).
        first.transform.GetComponentInParent<ChatMessageEntry>().SetData(message);
        Assert.Equal(shown, first.text);

        before = DateTime.Now;
        // This message, with Type left at its default and added after the switch to Polish, shows
        // its time as 24-hour HH:mm between a closing and an opening tag. Either of the two times
        // may match.
        var second = win.AddMessage(new Message { Id = 1702, Username = "bob", Text = "hello" }).GetComponentInChildren<TextMeshProUGUI>();
        Assert.Contains(new[] { before, DateTime.Now }.Select(t => $">{t:HH:mm}<"), second.text.Contains);

        // One Ctrl+Equals tap sets both messages to 23, and the second message's text gains a size
        // tag of 19, which is 4 below.
        Input.PressKey(KeyCode.LeftControl);
        Tap(KeyCode.Equals);
        Assert.Equal(new[] { 23f, 23f }, new[] { first.fontSize, second.fontSize });
        Assert.Contains("<size=19>", second.text);
        Assert.Empty(Engine.Exceptions);
    }
}
