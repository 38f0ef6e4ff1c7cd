// Stand-in of TextMeshPro's text components and font asset: TMP_Text holds its text and styling, TextMeshProUGUI is the UI kind.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
        Left = 513, Center = 514, Right = 516, Justified = 520,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196,
    }

    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }

    /// <summary>Font asset (a named ScriptableObject).</summary>
    public partial class TMP_FontAsset : ScriptableObject
    {
    }

    /// <summary>Text with style settings.</summary>
    public partial class TMP_Text : MaskableGraphic
    {
        private string _text = "";

        /// <summary>
        /// Setting text here only stores it; unlike TextMeshPro, it schedules no mesh or layout
        /// rebuild.
        /// </summary>
        public virtual string text { get { return _text; } set { _text = value ?? ""; } }
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool richText { get; set; } = true;
        public bool enableWordWrapping { get; set; } = true;
        /// <summary>
        /// Margin and outline settings are only stored; unlike TextMeshPro, changing the outline
        /// does not update the font material.
        /// </summary>
        public TextOverflowModes overflowMode { get; set; }
        public Vector4 margin { get; set; }
        public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);
        public float outlineWidth { get; set; }

        public float alpha
        {
            get { return color.a; }
            set { Color c = color; c.a = value; color = c; }
        }

        /// <summary>The text without rich-text tags (what is shown).</summary>
        public string GetParsedText() => richText ? Regex.Replace(_text, "<[^>]*>", "") : _text;
    }

    public partial class TextMeshProUGUI : TMP_Text { }
}
