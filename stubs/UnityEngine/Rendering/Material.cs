// Stand-in for the Unity engine: Material and Shader, holding the values that are set.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        internal readonly HashSet<string> m_Properties;

        internal Shader(string name)
        {
            this.name = name;
            // Only the Standard shader knows any property names here, and only these seven.
            // Unity's Standard shader also has others, such as _OcclusionMap and _ParallaxMap, and
            // HasProperty reports false for those until a value is set under that name.
            if (name == "Standard")
                m_Properties = new HashSet<string> { "_Color", "_MainTex", "_Glossiness", "_Metallic", "_EmissionColor", "_BumpMap", "_Cutoff" };
        }

        /// <summary>No shader is part of a stand-in build, so this finds none (as Unity for a shader left out of the build).</summary>
        public static Shader Find(string name) => null;

        internal static readonly Shader Standard = new Shader("Standard");
    }

    public class Material : Object
    {
        Shader m_Shader;
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
        readonly Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();
        readonly HashSet<string> m_Keywords = new HashSet<string>();
        readonly Dictionary<string, bool> m_Passes = new Dictionary<string, bool>();

        public Material(Shader shader)
        {
            m_Shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            name = source.name;
            m_Floats = new Dictionary<string, float>(source.m_Floats);
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
            m_Offsets = new Dictionary<string, Vector2>(source.m_Offsets);
            m_Scales = new Dictionary<string, Vector2>(source.m_Scales);
            m_Keywords = new HashSet<string>(source.m_Keywords);
            m_Passes = new Dictionary<string, bool>(source.m_Passes);
        }

        public Shader shader { get => m_Shader; set => m_Shader = value; }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

        /// <summary>A property the shader names, or one that was set on this material.</summary>
        public bool HasProperty(string nameID) =>
            (m_Shader?.m_Properties != null && m_Shader.m_Properties.Contains(nameID))
            || m_Floats.ContainsKey(nameID) || m_Colors.ContainsKey(nameID) || m_Textures.ContainsKey(nameID);

        public void SetFloat(string name, float value) => m_Floats[name] = value;
        public float GetFloat(string name) => m_Floats.TryGetValue(name, out float v) ? v : 0f;
        public void SetColor(string name, Color value) => m_Colors[name] = value;
        public Color GetColor(string name) => m_Colors.TryGetValue(name, out Color c) ? c : name == "_Color" ? Color.white : new Color(0f, 0f, 0f, 0f);
        public void SetTexture(string name, Texture value) => m_Textures[name] = value;
        public Texture GetTexture(string name) => m_Textures.TryGetValue(name, out Texture t) ? t : null;
        public void SetTextureOffset(string name, Vector2 value) => m_Offsets[name] = value;
        public Vector2 GetTextureOffset(string name) => m_Offsets.TryGetValue(name, out Vector2 v) ? v : Vector2.zero;
        public void SetTextureScale(string name, Vector2 value) => m_Scales[name] = value;
        public Vector2 GetTextureScale(string name) => m_Scales.TryGetValue(name, out Vector2 v) ? v : Vector2.one;
        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);
        public void SetShaderPassEnabled(string passName, bool enabled) => m_Passes[passName] = enabled;

        /// <summary>The material every primitive gets, as Unity's Default-Material.</summary>
        internal static readonly Material Default = new Material(Shader.Standard) { name = "Default-Material" };
    }
}
