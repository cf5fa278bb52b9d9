// Stand-in for the Unity engine: the bits of UI Toolkit (UIElements) and TextCore that the
// experiments in part 009 use. Elements keep their children and styles; nothing is drawn.
// UnityEngine.TextCore.Text.TextGenerationSettings and UnityEngine.IMGUITextHandle are left out on
// purpose: ImguiFontAtlas looks for them by reflection and stands down when they are absent.
using System.Collections.Generic;

namespace UnityEngine.TextCore.Text
{
    public class FontAsset : ScriptableObject
    {
        internal Font m_Font;
        /// <summary>
        /// Only the font and its name are kept, and no atlas or glyph data is built. Unity's
        /// CreateFontAsset builds a dynamic atlas for the font.
        /// </summary>
        public static FontAsset CreateFontAsset(Font font) => font == null ? null : new FontAsset { m_Font = font, name = font.name };
    }
}

namespace UnityEngine.UIElements
{
    using UnityEngine.TextCore.Text;

    public enum Position { Relative = 0, Absolute = 1 }
    public enum TextGeneratorType { Standard = 0, Advanced = 1 }
    public enum LanguageDirection { Inherit = 0, LTR = 1, RTL = 2 }

    public struct Length
    {
        internal float m_Value;
        internal bool m_Percent;
        public static Length Percent(float value) => new Length { m_Value = value, m_Percent = true };
    }

    public struct StyleLength
    {
        internal Length m_Value;
        public static implicit operator StyleLength(float v) => new StyleLength { m_Value = new Length { m_Value = v } };
        public static implicit operator StyleLength(int v) => new StyleLength { m_Value = new Length { m_Value = v } };
        public static implicit operator StyleLength(Length v) => new StyleLength { m_Value = v };
    }

    public struct StyleColor
    {
        internal Color m_Value;
        public static implicit operator StyleColor(Color v) => new StyleColor { m_Value = v };
    }

    public struct StyleEnum<T> where T : struct
    {
        internal T m_Value;
        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T> { m_Value = v };
    }

    public struct StyleFont
    {
        internal Font m_Value;
        public static implicit operator StyleFont(Font v) => new StyleFont { m_Value = v };
    }

    public struct FontDefinition
    {
        internal FontAsset m_Asset;
        public static FontDefinition FromSDFFont(FontAsset f) => new FontDefinition { m_Asset = f };
    }

    public struct StyleFontDefinition
    {
        internal FontDefinition m_Value;
        public static implicit operator StyleFontDefinition(FontDefinition v) => new StyleFontDefinition { m_Value = v };
    }

    public interface IStyle
    {
        StyleEnum<Position> position { get; set; }
        StyleLength left { get; set; }
        StyleLength top { get; set; }
        StyleLength bottom { get; set; }
        StyleLength width { get; set; }
        StyleLength paddingLeft { get; set; }
        StyleLength paddingTop { get; set; }
        StyleLength marginBottom { get; set; }
        StyleLength marginRight { get; set; }
        StyleLength marginTop { get; set; }
        StyleLength fontSize { get; set; }
        StyleColor color { get; set; }
        StyleColor backgroundColor { get; set; }
        StyleFont unityFont { get; set; }
        StyleFontDefinition unityFontDefinition { get; set; }
        StyleEnum<TextGeneratorType> unityTextGenerator { get; set; }
        StyleEnum<TextAnchor> unityTextAlign { get; set; }
    }

    sealed class Style : IStyle
    {
        public StyleEnum<Position> position { get; set; }
        public StyleLength left { get; set; }
        public StyleLength top { get; set; }
        public StyleLength bottom { get; set; }
        public StyleLength width { get; set; }
        public StyleLength paddingLeft { get; set; }
        public StyleLength paddingTop { get; set; }
        public StyleLength marginBottom { get; set; }
        public StyleLength marginRight { get; set; }
        public StyleLength marginTop { get; set; }
        public StyleLength fontSize { get; set; }
        public StyleColor color { get; set; }
        public StyleColor backgroundColor { get; set; }
        public StyleFont unityFont { get; set; }
        public StyleFontDefinition unityFontDefinition { get; set; }
        public StyleEnum<TextGeneratorType> unityTextGenerator { get; set; }
        public StyleEnum<TextAnchor> unityTextAlign { get; set; }
    }

    public class VisualElement
    {
        readonly List<VisualElement> m_Children = new List<VisualElement>();

        public IStyle style { get; } = new Style();
        public LanguageDirection languageDirection { get; set; }

        /// <summary>
        /// The child is only appended, so adding the same element twice lists it twice and it stays
        /// in any earlier parent's list. Unity first removes the child from its previous hierarchy
        /// and makes this element its parent.
        /// </summary>
        public void Add(VisualElement child) => m_Children.Add(child);
        public void Clear() => m_Children.Clear();
    }

    public class TextElement : VisualElement
    {
        public string text { get; set; }
    }

    public class Label : TextElement
    {
        public Label(string text) { this.text = text; }
    }

    public sealed class UIDocument : MonoBehaviour
    {
        public VisualElement rootVisualElement { get; } = new VisualElement();
    }
}
