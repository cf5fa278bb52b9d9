// Stand-in for the Unity engine: Font and TextMesh (data only; text measuring is in GUIStyle).
using System;

namespace UnityEngine
{
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
    public enum TextAlignment { Left = 0, Center = 1, Right = 2 }
    public enum TextClipping { Overflow = 0, Clip = 1 }

    public sealed class Font : Object
    {
        public static event Action<Font> textureRebuilt;

        Material m_Material;

        public Font() : this("Font") { }
        public Font(string name) { this.name = name; }

        public Material material => m_Material ?? (m_Material = new Material(Shader.Standard) { name = "Font Material" });

        /// <summary>A dynamic font: 0, as Unity reports for fonts that render at any size.</summary>
        public int fontSize => 0;

        /// <summary>The stand-in's fonts cover every character outside the control range.</summary>
        public bool HasCharacter(char c) => !char.IsControl(c);
    }

    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public TextAlignment alignment { get; set; }
        public TextAnchor anchor { get; set; }
        public float characterSize { get; set; } = 1f;
        public Font font { get; set; }
        public int fontSize { get; set; }
    }
}
