// Stand-in for TextMesh Pro (TMPro): text components, font assets and an input field's focus.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { Top, Center, Bottom, MidlineLeft }
    public enum TextWrappingModes { Normal, NoWrap }
    public enum TextOverflowModes { Overflow, Ellipsis }

    public class TMP_FontAsset : Object { }

    public class TMP_Text : Graphic
    {
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public float fontSize { get; set; } = 36f;
        public string text { get; set; } = "";
        public TextAlignmentOptions alignment { get; set; }
        public bool richText { get; set; } = true;
        public TextWrappingModes textWrappingMode { get; set; }
        public TextOverflowModes overflowMode { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Behaviour
    {
        public bool isFocused { get; private set; }

        /// <summary>
        /// Focus is set at once here, whereas TMPro's input field takes focus on its next update.
        /// </summary>
        public void ActivateInputField() => isFocused = true;
    }
}
