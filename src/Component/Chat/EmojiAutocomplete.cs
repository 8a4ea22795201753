/*
 * Suggests emoji while the input's text ends in a colon-prefixed word, listing up to eight matches
 * from the sprite sheet in a panel above the field. Initialize must run first: it builds the
 * hidden panel and hooks OnValueChanged, which rebuilds the rows on every text change. Each row
 * gets this component and its index. SetSelectedIndex highlights one row, and ApplySuggestion
 * swaps the typed fragment for a full code and empties the panel.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SolleVel.Utils.RichText;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace SolleVel.Component.Chat
{
    /// <summary>
    /// Suggests emojis while a ":name" is typed in the chat input, and puts the chosen one in its place.
    /// </summary>
    public class EmojiAutocomplete : MonoBehaviour
    {
        private const int MaxSuggestions = 8;
        /// <summary>
        /// Matches only at the end of the text, with the colon at the start or after whitespace and
        /// at least one lowercase letter, digit or underscore: "hi :smi" gives group 2 "smi", but
        /// "a:smi", "hi :" and "hi :Smi" do not match.
        /// </summary>
        private static readonly Regex TypedEmoji = new Regex(@"(^|\s):([a-z0-9_]+)$");

        private TMP_InputField _inputField = null!;
        private EmojiSheetLoader.EmojiSpriteSheet _emojiSpriteSheet = null!;
        private GameObject _suggestionList = null!;
        private readonly List<EmojiSuggestionItem> _items = new();

        public void Initialize(EmojiSheetLoader.EmojiSpriteSheet emojiSpriteSheet)
        {
            _emojiSpriteSheet = emojiSpriteSheet;
            _inputField = GetComponent<TMP_InputField>();

            _suggestionList = new GameObject("EmojiSuggestions", typeof(RectTransform), typeof(Image), typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
            _suggestionList.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            var listRect = _suggestionList.GetComponent<RectTransform>();
            listRect.SetParent(transform, false);
            // Top-left anchors and a bottom-left pivot put the panel on the input's top edge, so
            // it grows upward as rows are added.
            listRect.anchorMin = new Vector2(0, 1);
            listRect.anchorMax = new Vector2(0, 1);
            listRect.pivot = new Vector2(0, 0);
            listRect.sizeDelta = new Vector2(260, 0);
            _suggestionList.GetComponent<Image>().color = new Color(0, 0, 0, .85f);
            _suggestionList.SetActive(false);

            _inputField.onValueChanged.AddListener(OnValueChanged);
        }

        private void OnValueChanged(string value)
        {
            var typed = TypedEmoji.Match(value);
            // A null sheet or no match gives an empty list, which hides the panel.
            ShowSuggestions(typed.Success && _emojiSpriteSheet != null
                ? _emojiSpriteSheet.FindSpriteDefinitionsByName(typed.Groups[2].Value)
                : new List<EmojiSheetLoader.EmojiSpriteDefinition>());
        }

        private void ShowSuggestions(List<EmojiSheetLoader.EmojiSpriteDefinition> suggestions)
        {
            foreach (var item in _items)
            {
                Destroy(item.gameObject);
            }
            _items.Clear();

            // With 12 matches, only indices 0 to 7 get rows.
            for (var i = 0; i < suggestions.Count && i < MaxSuggestions; i++)
            {
                var row = new GameObject("EmojiSuggestion", typeof(RectTransform), typeof(Image));
                row.transform.SetParent(_suggestionList.transform, false);
                var item = row.AddComponent<EmojiSuggestionItem>();
                item.Initialize(this, i, suggestions[i], _emojiSpriteSheet, _inputField.textComponent.font);
                _items.Add(item);
            }

            _suggestionList.SetActive(_items.Count > 0);
        }

        public void SetSelectedIndex(int index)
        {
            // An index out of range, such as -1, clears every highlight.
            for (var i = 0; i < _items.Count; i++)
            {
                _items[i].SetHighlighted(i == index);
            }
        }

        public void ApplySuggestion(string emojiName)
        {
            var typed = TypedEmoji.Match(_inputField.text);
            // Group 2 starts just after the colon, so for "hi :smi" Index - 1 is 3, which keeps
            // "hi " and gives "hi :smile: ". The trailing space stops the regex from matching
            // again. With no match, the text stays as it is.
            if (typed.Success)
            {
                // Replace the typed ":name" with the whole emoji code
                _inputField.text = _inputField.text.Substring(0, typed.Groups[2].Index - 1) + $":{emojiName}: ";
            }

            ShowSuggestions(new List<EmojiSheetLoader.EmojiSpriteDefinition>());
        }
    }
}
