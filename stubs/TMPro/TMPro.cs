// Stand-in for TextMeshPro: text components that hold their values, link info read from the text's
// <link="…"> tags, the link under the pointer as the host sets it, sprite assets and the TMP input field.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Center, MidlineLeft }

    public class TMP_FontAsset : ScriptableObject { }

    public class TMP_Sprite
    {
        public int id;
        public string name;
        public int unicode;
        public float x, y, width, height, xOffset, yOffset, xAdvance, scale;
    }

    public class TMP_SpriteAsset : ScriptableObject
    {
        public Texture spriteSheet;
        public Material material;
        public List<TMP_Sprite> spriteInfoList;
    }

    public struct TMP_LinkInfo
    {
        internal string linkId;

        public string GetLinkID() => linkId;
    }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo;
        public int linkCount;
    }

    public abstract class TMP_Text : Graphic
    {
        private static readonly Regex links = new("<link=\"([^\"]*)\">(.*?)</link>", RegexOptions.Singleline);

        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public bool richText { get; set; } = true;
        public TextAlignmentOptions alignment { get; set; }
        public TMP_SpriteAsset spriteAsset { get; set; }
        public Vector4 margin { get; set; }

        public TMP_TextInfo textInfo
        {
            get
            {
                var found = links.Matches(text ?? "").Select(m => new TMP_LinkInfo { linkId = m.Groups[1].Value }).ToArray();
                return new TMP_TextInfo { linkInfo = found, linkCount = found.Length };
            }
        }

        /// <summary>
        /// This is empty in this stub because textInfo is rebuilt from text on every read. In
        /// TextMeshPro this call regenerates the mesh and textInfo.
        /// </summary>
        public void ForceMeshUpdate() { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public static class TMP_TextUtilities
    {
        private static TMP_Text _hoveredText;
        private static int _hoveredLink = -1;

        /// <summary>Host side: which link of which text is under the pointer (-1 for none).</summary>
        public static void SetLinkUnderPointer(TMP_Text text, int linkIndex)
        {
            _hoveredText = text;
            _hoveredLink = linkIndex;
        }

        /// <summary>
        /// This stub ignores position and camera and gives the index the host last set for this
        /// text, or -1. TextMeshPro instead hit-tests the pointer against the link's character
        /// geometry.
        /// </summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) => text == _hoveredText ? _hoveredLink : -1;
    }

    public class TMP_InputField : Selectable
    {
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

        public class OnChangeEvent : UnityEvent<string> { }

        private string _text = "";

        public TMP_Text textComponent { get; set; }
        public LineType lineType { get; set; }
        public OnChangeEvent onValueChanged { get; } = new();
        public bool isFocused { get; private set; }

        public string text
        {
            get => _text;
            set
            {
                value ??= "";
                if (_text == value) return;
                _text = value;
                onValueChanged.Invoke(value);
            }
        }

        public void ActivateInputField() => isFocused = true;
    }
}
