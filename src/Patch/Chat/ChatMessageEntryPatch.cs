/*
 * A Harmony postfix on ChatMessageEntry.SetData gives each entry object one ChatMessageTextField.
 * The field is created on the first call from the entry's private _input InputField and is stored
 * in a static map by message id. ChangeFontSize walks that map to resize every stored field, and
 * GetMessageTextField looks one up.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using HarmonyLib;
using SparkleServices.Chat;
using SolleVel.Component.Chat;
using SolleVel.Mono;
using SolleVel.Utils;
using UnityEngine.UI;

namespace SolleVel.Patch.Chat;

[HarmonyPatch(typeof(ChatMessageEntry))]
public class ChatMessageEntryPatch
{
    private static Dictionary<int, ChatMessageTextField> _textFieldMapping = [];

    [HarmonyPostfix]
    [HarmonyPatch("SetData")]
    public static void Postfix_SetData(ChatMessageEntry __instance, Message message)
    {
        // The timestamp passed to SetText is the local time at which SetData runs.
        var time = DateTime.Now;
        
        var chatMessageTextField = __instance.GetComponent<ChatMessageTextField>();
        if (chatMessageTextField == null)
        {
            var fieldInfo = typeof(ChatMessageEntry).GetField("_input",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var input = (InputField)fieldInfo!.GetValue(__instance);

            chatMessageTextField = __instance.gameObject.AddComponent<ChatMessageTextField>();
            chatMessageTextField.Initialize(
                input,
                Settings.ChatWindowFontSize.GetInt(22),
                message.Type,
                FriendsChatWinPatch.RichTextFormatter
            );

            // Only the id of the message that first creates the component is stored. Later SetData
            // calls on the same entry update its text but leave the map unchanged.
            _textFieldMapping[message.Id] = chatMessageTextField;
        }

        chatMessageTextField.SetText(message.Username, message.Text, time);
    }

    public static void ChangeFontSize(int newSize)
    {
        foreach (var messageTextField in _textFieldMapping.Values)
        {
            messageTextField.SetFontSize(newSize);
        }
    }

    public static ChatMessageTextField GetMessageTextField(int id)
    {
        if (_textFieldMapping.TryGetValue(id, out var messageTextField))
        {
            return messageTextField;
        }

        // Ids that were never stored, such as later ids shown by a reused entry, give null.
        return null;
    }
}
