// Stand-in for the Unity engine (not the engine): TextMeshPro types (they hold values; nothing is drawn).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft = 257, Center = 514 }

    public partial class TMP_FontAsset : ScriptableObject { }

    // faceColor/outlineColor are Color32 in TMP; Color here, since the stand-in has no Color32.
    public abstract partial class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public TMP_FontAsset font { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public float outlineWidth { get; set; }
        public Color outlineColor { get; set; } = Color.black;
        public Color faceColor { get; set; } = Color.white;
    }

    public partial class TextMeshProUGUI : TMP_Text { }

    public partial class TMP_Dropdown : Selectable
    {
        public partial class OptionData
        {
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }
        public partial class DropdownEvent : UnityEvent<int> { }

        int v;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public TMP_Text captionText { get; set; }
        public Graphic placeholder { get; set; }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        // -1 means nothing chosen; only allowed with a placeholder.
        public int value
        {
            get => v;
            set
            {
                if (value == v || options.Count == 0) return;
                v = System.Math.Clamp(value, placeholder != null ? -1 : 0, options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(v);
            }
        }

        public void AddOptions(List<string> options) { foreach (var o in options) this.options.Add(new OptionData(o)); RefreshShownValue(); }

        /// <summary>
        /// Only the caption text and the placeholder are updated in this stub; TMP's dropdown also
        /// sets the caption image from the chosen option.
        /// </summary>
        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = v >= 0 && v < options.Count ? options[v].text ?? "" : "";
            if (placeholder != null) placeholder.enabled = options.Count == 0 || v == -1;
        }
    }
}
