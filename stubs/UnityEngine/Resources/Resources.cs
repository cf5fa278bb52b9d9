// Stand-in for the Unity engine: Resources, read from the folder UnityStandIn.Settings.ResourcesRoot
// (DralaRia.Game/Resources). A TextAsset comes from .json/.txt/.bytes; a texture, font, audio
// clip, shader, material or prefab is a blank placeholder where such a file is there; anything
// else, and anything missing, is null, as in Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityStandIn;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> s_Loaded = new Dictionary<(string, Type), Object>();

        static readonly string[] TextExtensions = { ".json", ".txt", ".bytes", ".csv", ".xml", ".yaml", ".md", ".html" };
        static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".exr" };
        static readonly string[] FontExtensions = { ".ttf", ".otf", ".fontsettings" };
        static readonly string[] AudioExtensions = { ".wav", ".ogg", ".mp3", ".aif", ".aiff" };

        public static T Load<T>(string path) where T : Object
        {
            if (string.IsNullOrEmpty(path)) return null;
            var key = (path, typeof(T));
            lock (s_Loaded)
            {
                if (s_Loaded.TryGetValue(key, out Object cached) && cached != null) return (T)cached;
                string file = FindFile(path, ExtensionsFor(typeof(T)));
                T loaded = file == null ? null : (T)Make(typeof(T), file);
                if (loaded != null) s_Loaded[key] = loaded;
                return loaded;
            }
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var found = new List<T>();
            string folder = Path.Combine(Settings.ResourcesRoot, path.Replace('/', Path.DirectorySeparatorChar));
            string[] extensions = ExtensionsFor(typeof(T));
            if (Directory.Exists(folder) && extensions.Length > 0)
            {
                var files = new List<string>(Directory.GetFiles(folder));
                files.Sort(StringComparer.Ordinal);
                foreach (string file in files)
                {
                    if (Array.IndexOf(extensions, Path.GetExtension(file).ToLowerInvariant()) < 0) continue;
                    string relative = path.TrimEnd('/') + "/" + Path.GetFileNameWithoutExtension(file);
                    T asset = Load<T>(relative);
                    if (asset != null) found.Add(asset);
                }
            }
            return found.ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var found = new List<T>();
            lock (s_Loaded)
                foreach (var asset in s_Loaded.Values)
                    if (asset is T t && asset != null) found.Add(t);
            found.AddRange(Engine.FindObjects<T>(true));
            return found.ToArray();
        }

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            // Unity also returns its built-in assets of other types, such as meshes; this stub
            // gives a new named Font for a Font and null for anything else.
            if (typeof(T) == typeof(Font)) return (T)(Object)new Font(Path.GetFileNameWithoutExtension(path));
            return null;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            // Unity's UnloadAsset throws for a GameObject or component; here any object only
            // leaves the cache, so a later Load of the same path makes a new instance.
            lock (s_Loaded)
            {
                var keys = new List<(string, Type)>();
                foreach (var pair in s_Loaded)
                    if (ReferenceEquals(pair.Value, assetToUnload)) keys.Add(pair.Key);
                foreach (var key in keys) s_Loaded.Remove(key);
            }
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // The operation is complete on return and frees nothing, where Unity unloads
            // unreferenced assets asynchronously.
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        static string[] ExtensionsFor(Type type)
        {
            if (type == typeof(TextAsset)) return TextExtensions;
            if (typeof(Texture).IsAssignableFrom(type)) return ImageExtensions;
            if (type == typeof(Font)) return FontExtensions;
            if (type == typeof(AudioClip)) return AudioExtensions;
            if (type == typeof(Shader)) return new[] { ".shader", ".shadergraph" };
            if (type == typeof(Material)) return new[] { ".mat" };
            if (type == typeof(GameObject)) return new[] { ".prefab" };
            // Load<Object> in Unity returns an asset of any type at the path; here only text files
            // are found, so an image or prefab gives null.
            if (type == typeof(Object)) return TextExtensions;
            return new string[0];
        }

        static string FindFile(string path, string[] extensions)
        {
            string basePath = Path.Combine(Settings.ResourcesRoot, path.Replace('/', Path.DirectorySeparatorChar));
            foreach (string extension in extensions)
                if (File.Exists(basePath + extension)) return basePath + extension;
            return null;
        }

        static Object Make(Type type, string file)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            if (type == typeof(TextAsset) || type == typeof(Object))
                return new TextAsset(File.ReadAllBytes(file)) { name = name };
            if (typeof(Texture).IsAssignableFrom(type))
            {
                var (w, h) = ImageSize(file);
                return new Texture2D(w, h) { name = name };
            }
            if (type == typeof(Font)) return new Font(name);
            if (type == typeof(AudioClip)) return AudioClip.Create(name, 44100, 1, 44100, false);
            if (type == typeof(Shader)) return new Shader(name);
            if (type == typeof(Material)) return new Material(new Shader("Standard")) { name = name };
            if (type == typeof(GameObject))
            {
                // A prefab is an asset, not a thing in the scene: only its copies are.
                var prefab = new GameObject(name);
                Engine.Forget(prefab);
                return prefab;
            }
            return null;
        }

        /// <summary>The size a PNG or JPEG file says it has (a 4 x 4 placeholder when unknown).</summary>
        static (int, int) ImageSize(string file)
        {
            try
            {
                byte[] b = File.ReadAllBytes(file);
                if (b.Length > 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
                    return ((b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19], (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23]);
                if (b.Length > 4 && b[0] == 0xFF && b[1] == 0xD8)
                {
                    int i = 2;
                    while (i + 9 < b.Length)
                    {
                        if (b[i] != 0xFF) { i++; continue; }
                        byte marker = b[i + 1];
                        int length = (b[i + 2] << 8) | b[i + 3];
                        if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                            return ((b[i + 7] << 8) | b[i + 8], (b[i + 5] << 8) | b[i + 6]);
                        i += 2 + length;
                    }
                }
            }
            catch (IOException) { }
            return (4, 4);
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

        public string text
        {
            get
            {
                // A UTF-8 byte order mark is not part of the text.
                int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
            }
        }

        public byte[] bytes => m_Bytes;
        public override string ToString() => text;
    }
}
