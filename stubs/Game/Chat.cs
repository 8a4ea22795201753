// Stand-in for the game's friends chat: the chat window with its sections, the message entries it shows
// (a legacy InputField holding the text), and the chat message.
using System.Collections.Generic;
using SparkleServices.Chat;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SparkleServices.Chat
{
    public enum MessageType { Chat, System }

    public class Message
    {
        public int Id;
        public MessageType Type;
        public string Username;
        public string Text;
    }
}

public class FriendsChatWin : MonoBehaviour
{
    private VerticalLayoutGroup _messageLayout;
    private readonly List<ChatMessageEntry> _entries = new();

    private void Awake() { }

    private void Update() { }

    public void Show() => gameObject.SetActive(true);

    /// <summary>Shows a message as the game does: a new entry in the message list, set with the message.</summary>
    public ChatMessageEntry AddMessage(Message message)
    {
        var entry = ChatMessageEntry.Create(_messageLayout.transform);
        entry.SetData(message);
        _entries.Add(entry);
        return entry;
    }

    public static FriendsChatWin Open()
    {
        var root = Prefab.Inactive(Prefab.Canvas, "FriendsChatWin");
        var window = Prefab.Add<Image>(root.transform, "Window").transform;
        var top = Prefab.Node(window, "Section_TopBigChat").transform;
        Prefab.Add<Image>(top, "Bkd");
        Prefab.Node(top, "Section_PlayerInfo");
        var panel = Prefab.Node(Prefab.Node(top, "Section_Messages").transform, "Panel_Messages").transform;
        Prefab.Add<Image>(panel, "Bkd");
        var viewport = Prefab.Node(Prefab.Node(panel, "Scroll_Messages").transform, "Viewport", typeof(Mask), typeof(Image)).transform;
        Prefab.Add<Button>(top, "Core_Btn_Modal_Close");
        var bottom = Prefab.Node(window, "Section_BottomSmallChat").transform;
        var input = Prefab.Add<TMP_InputField>(bottom, "Input_Message");
        input.textComponent = Prefab.Add<TextMeshProUGUI>(input.transform, "Text");
        Prefab.Node(bottom, "Dropdown_FriendSelect");
        Prefab.Add<Toggle>(bottom, "Tgl_OpenChat");

        var win = root.AddComponent<FriendsChatWin>();
        win._messageLayout = Prefab.Add<VerticalLayoutGroup>(viewport, "Content");
        root.SetActive(true);
        return win;
    }
}

public class ChatMessageEntry : MonoBehaviour
{
    private InputField _input;

    public void SetData(Message message)
    {
        _input.text = message.Text;
    }

    internal static ChatMessageEntry Create(Transform parent)
    {
        var root = Prefab.Inactive(parent, "ChatMessageEntry");
        var content = Prefab.Node(root.transform, "Content").transform;
        var entry = root.AddComponent<ChatMessageEntry>();
        entry._input = Prefab.Add<InputField>(content, "Input");
        entry._input.textComponent = Prefab.Add<Text>(content, "Text");
        root.SetActive(true);
        return entry;
    }
}
