/*
 * Shows one row of an emoji suggestion list and passes pointer input to the owning
 * EmojiAutocomplete. Initialize builds a child TextMeshPro label holding the emoji sprite and its
 * :name:, and stores the index and name used by the pointer handlers. Initialize must run before
 * SetHighlighted or any pointer event, because those use the fields it assigns. Hovering selects
 * this row's index, leaving sets the selection to -1, and clicking applies the emoji name.
 */
using SolleVel.Utils.RichText;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace SolleVel.Component.Chat
{
    public class EmojiSuggestionItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler
    {
        /// <summary>
        /// Both fields are declared null! and only get real values in Initialize.
        /// </summary>
        private Image _background = null!;
        private EmojiAutocomplete _autocomplete = null!;
        private int _index;
        public string EmojiName { get; private set; }
        public int SpriteIndex { get; private set; }
        public void Initialize(EmojiAutocomplete autocomplete, int index, EmojiSheetLoader.EmojiSpriteDefinition emojiDefinition, EmojiSheetLoader.EmojiSpriteSheet emojiSpriteSheet, TMP_FontAsset font)
        {
            _autocomplete = autocomplete;
            _index = index;
            EmojiName = emojiDefinition.Name;
            SpriteIndex = emojiSpriteSheet.GetSpriteIndex(emojiDefinition);
            // The GameObject must already carry an Image; this code does not add one.
            _background = gameObject.GetComponent<Image>();
            _background.color = new Color(0, 0, 0, 0);
            var layoutElement = gameObject.AddComponent<LayoutElement>();
            layoutElement.preferredHeight = 36f;
            var textObject = new GameObject("Text", typeof(RectTransform));
            var textRect = textObject.GetComponent<RectTransform>();
            textRect.SetParent(transform, false);
            // The anchors and pivot are all at the left middle, so the size-fitted label grows
            // rightward from the row's left edge and stays vertically centred.
            textRect.anchorMin = new Vector2(0, .5f);
            textRect.anchorMax = new Vector2(0, .5f);
            textRect.pivot = new Vector2(0, .5f);
            textRect.anchoredPosition = Vector2.zero;
            var autoScale = textObject.AddComponent<ContentSizeFitter>();
            autoScale.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            autoScale.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            var text = textObject.AddComponent<TextMeshProUGUI>();
            text.fontSize = 18f;
            text.enableAutoSizing = false;
            text.color = Color.white;
            text.richText = true;
            text.spriteAsset = emojiSpriteSheet.Asset;
            text.alignment = TextAlignmentOptions.MidlineLeft;
            // With SpriteIndex 5 and name smile, this gives "<size=130%><sprite=5></size>
            // :smile:", so the sprite is drawn at 130% of 18, about 23.4.
            text.text = $"<size=130%><sprite={SpriteIndex}></size> :{EmojiName}:";
            text.font = font;
            text.margin = new Vector4(8, 0, 8, 0);
        }
        public void SetHighlighted(bool highlighted)
        {
            _background.color = highlighted ? new Color(.3f, .3f, .5f, .8f) : new Color(0, 0, 0, 0);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _autocomplete.SetSelectedIndex(_index);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Sends -1 whenever the pointer leaves, no matter which row is selected at that
            // moment.
            _autocomplete.SetSelectedIndex(-1);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            _autocomplete.ApplySuggestion(EmojiName);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            
        }
    }
}
