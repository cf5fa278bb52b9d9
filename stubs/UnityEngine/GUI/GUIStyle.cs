// Stand-in for the Unity engine: GUIStyle, GUIStyleState, GUIContent and GUISkin. Text is
// measured the same way every time from the font size (an average glyph is about half the
// size wide; a line is 1.15 times the size), which is what the game lays out and hit-tests by.
using System;
using System.Text;
using UnityStandIn;

namespace UnityEngine
{
    /// <summary>
    /// Only text is kept here, while Unity's GUIContent also carries an image and a tooltip.
    /// </summary>
    public class GUIContent
    {
        public string text { get; set; } = "";

        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }

        public static GUIContent none => new GUIContent("");
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
    }

    public sealed class GUISkin : Object
    {
        internal static readonly GUISkin Default = new GUISkin();
        public GUIStyle label { get; } = new GUIStyle { wordWrap = true };
    }

    public class GUIStyle
    {
        const int DefaultFontSize = 13;

        public GUIStyle()
        {
            normal = new GUIStyleState();
            padding = new RectOffset();
            border = new RectOffset();
        }

        public GUIStyle(GUIStyle other)
        {
            other = other ?? new GUIStyle();
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            border = new RectOffset(other.border.left, other.border.right, other.border.top, other.border.bottom);
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            font = other.font;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            richText = other.richText;
            clipping = other.clipping;
        }

        public static GUIStyle none => new GUIStyle();

        /// <summary>
        /// Only the normal state exists here, while Unity's GUIStyle also has hover, active,
        /// focused and the matching on states.
        /// </summary>
        public GUIStyleState normal { get; }
        public RectOffset padding { get; set; }
        public RectOffset border { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public Font font { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public TextClipping clipping { get; set; }

        int Size => fontSize > 0 ? fontSize : DefaultFontSize;
        public float lineHeight => (float)Math.Round(Size * 1.15f);

        float CharWidth(char c)
        {
            float w = Size * 0.5f;
            if (c == ' ') w = Size * 0.28f;
            else if ("il.,:;'!|".IndexOf(c) >= 0) w = Size * 0.28f;
            else if ("mwMW".IndexOf(c) >= 0) w = Size * 0.8f;
            else if (char.IsUpper(c) || char.IsDigit(c)) w = Size * 0.6f;
            else if (c > 0x2E80) w = Size;
            if ((fontStyle & FontStyle.Bold) != 0) w *= 1.08f;
            return w;
        }

        float LineWidth(string line)
        {
            float w = 0f;
            foreach (char c in line) w += CharWidth(c);
            return w;
        }

        string Plain(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            if (!richText || text.IndexOf('<') < 0) return text;
            var sb = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '<')
                {
                    int end = text.IndexOf('>', i);
                    string tag = end > i ? text.Substring(i + 1, end - i - 1).TrimStart('/') : "";
                    if (end > i && (tag.StartsWith("b") || tag.StartsWith("i") || tag.StartsWith("color") || tag.StartsWith("size")))
                    {
                        i = end;
                        continue;
                    }
                }
                sb.Append(text[i]);
            }
            return sb.ToString();
        }

        /// <summary>The lines the text falls into at this width (no wrapping when width is infinite or wordWrap is off).</summary>
        int LineCount(string text, float width)
        {
            int lines = 0;
            foreach (string paragraph in Plain(text).Split('\n'))
            {
                lines++;
                if (!wordWrap || float.IsInfinity(width) || width <= 0f) continue;
                float at = 0f;
                foreach (string word in paragraph.Split(' '))
                {
                    float w = LineWidth(word);
                    float space = at > 0f ? CharWidth(' ') : 0f;
                    if (at > 0f && at + space + w > width) { lines++; at = w; }
                    else at += space + w;
                    while (at > width && w > width) { lines++; at -= width; w -= width; }
                }
            }
            return Math.Max(1, lines);
        }

        public Vector2 CalcSize(GUIContent content)
        {
            string text = Plain(content?.text);
            float width = 0f;
            int lines = 0;
            foreach (string line in text.Split('\n'))
            {
                width = Math.Max(width, LineWidth(line));
                lines++;
            }
            return new Vector2((float)Math.Ceiling(width) + padding.horizontal, lines * lineHeight + padding.vertical);
        }

        public float CalcHeight(GUIContent content, float width) =>
            LineCount(content?.text, width - padding.horizontal) * lineHeight + padding.vertical;

        /// <summary>
        /// Nothing is rendered here: Draw only records the content as a box or style entry and
        /// ignores the four state flags, while Unity paints the background and the text.
        /// </summary>
        public void Draw(Rect position, GUIContent content, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) =>
            Gui.Record(normal.background != null ? "box" : "style", position, content?.text, this);
    }
}
