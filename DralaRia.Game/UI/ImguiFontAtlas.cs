/*
 * Install drives the work once per font: it starts the watcher, finds the IMGUI text settings and
 * the font asset they cache for the font, and either keeps that asset when it is already wide
 * enough or builds a larger one and writes it into the settings' lookups. Both paths record the
 * font and its asset in Installed, which the watcher's Recheck compares with the engine's cache
 * every two seconds. Every step goes through reflection helpers that throw on a missing required
 * member, and Install turns any such failure into one warning. Notes gathers timestamped lines
 * that WriteNotes puts into the report file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using DralaRia.Core.Logging;
using UnityEngine;

namespace DralaRia.Game.UI;

/// <summary>
/// Gives the font asset IMGUI draws a font with a bigger dynamic atlas: a 2048 x 2048 asset sampled
/// at 90 points with 9 px of padding, created from the same font, keeping the engine asset's render
/// mode and fallback table, and seeded with the common Latin letters. Everything is reached by
/// reflection, because the text settings and their font cache are internal to the engine.
///
/// A watcher puts the asset back whenever the engine swaps it out of its cache, and writes what it
/// found to <c>imgui_fonts.txt</c> at start, after a minute and after three minutes, and whenever it
/// had to put the asset back.
/// </summary>
internal static class ImguiFontAtlas
{
    private const int AtlasSize = 2048;
    private const int SamplingPointSize = 90;
    private const int Padding = 9;
    /// <summary>
    /// Covers instance and static, public and non-public members, so internal engine members are
    /// found too.
    /// </summary>
    private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
    /// <summary>
    /// AddLetters seeds these into the new asset so they are in its atlas from the start.
    /// </summary>
    private const string Letters = "ÀÁÂÃÄÇÈÉÊËÌÍÎÏÑÒÓÔÕÖÙÚÛÜŞĞİàáâãäçèéêëìíîïñòóôõöùúûüşğı¡¿«»·’‘“”–—…€ ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789.,;:!?'\"-+*/=()[]{}<>%&#@_|~^$";

    /// <summary>
    /// Kept so WriteNotes can warn when called from the watcher; stays null until the first
    /// Install.
    /// </summary>
    private static ILog _log;

    /// <summary>
    /// Watcher.Begin comes before the try block, so the watcher and its timed report writes start
    /// even when the install fails.
    /// </summary>
    public static void Install(Font font, ILog log)
    {
        if (font == null) { return; }
        _log = log;
        Watcher.Begin();
        try
        {
            // When the handle type is absent, Install returns quietly, with no note and no
            // warning.
            var handleType = typeof(GUIStyle).Assembly.GetType("UnityEngine.IMGUITextHandle");
            if (handleType == null) { return; }
            var settings = TextSettings(handleType) ?? throw new MissingMemberException("IMGUI text settings");
            var engineAsset = CachedFontAsset(settings, font) ?? throw new MissingMemberException("IMGUI font asset");
            var assetType = engineAsset.GetType();
            Note(font.name + " engine asset: " + Describe(engineAsset));
            // An engine asset that is already at least AtlasSize wide is recorded as it is, so the
            // watcher still guards it and no new asset is made.
            if ((int)Get(engineAsset, "atlasWidth") >= AtlasSize)
            {
                Installed[font] = engineAsset;
                return;
            }

            // The overload is chosen by its exact parameter list: font, sampling size, padding,
            // render mode, width, height, population mode and a final bool. Passing false there
            // keeps the new asset to one atlas texture.
            var create = assetType.GetMethod("CreateFontAsset", BindingFlags.Static | BindingFlags.Public, null,
                new[]
                {
                    typeof(Font), typeof(int), typeof(int), assetType.GetProperty("atlasRenderMode").PropertyType,
                    typeof(int), typeof(int), PopulationModeType(assetType), typeof(bool),
                }, null) ?? throw new MissingMethodException("FontAsset.CreateFontAsset(Font, …)");
            // The population mode is parsed by name from the asset's own enum type, since that
            // type is only reachable through reflection.
            var dynamicMode = Enum.Parse(PopulationModeType(assetType), "Dynamic");
            var asset = create.Invoke(null, new[]
            {
                font, SamplingPointSize, Padding, Get(engineAsset, "atlasRenderMode"), AtlasSize, AtlasSize, dynamicMode, (object)false,
            }) ?? throw new InvalidOperationException("the font asset was not created");

            // The new asset, its first atlas texture and its material get the engine asset's hide
            // flags, so all of them carry the same flags as the asset they replace.
            var hideFlags = ((UnityEngine.Object)engineAsset).hideFlags;
            ((UnityEngine.Object)asset).hideFlags = hideFlags;
            if (Get(asset, "atlasTextures") is Texture2D[] textures && textures.Length != 0) { textures[0].hideFlags = hideFlags; }
            if (Get(asset, "material") is Material material) { material.hideFlags = hideFlags; }
            SetField(asset, "IsEditorFont", true);
            // The engine asset's fallback table is handed over, so characters missing from the
            // font resolve as they did before.
            Set(asset, "fallbackFontAssetTable", Get(engineAsset, "fallbackFontAssetTable"));
            AddLetters(asset);
            Replace(settings, font, asset);
            Installed[font] = asset;
            Note(font.name + " installed: " + Describe(asset));
            // The cache is emptied last, after the lookup already points at the new asset.
            EmptyCache(handleType);
        }
        catch (Exception exception)
        {
            // Reflection calls wrap errors in an invocation exception, so the inner one gives the
            // real cause.
            var cause = exception.InnerException ?? exception;
            var message = "Could not give the font " + font.name + " a single big text atlas (" + cause.GetType().Name + ": " + cause.Message + "); rare letters may show wrong.";
            Note(message);
            log.Warn(message);
        }
    }

    /// <summary>Puts every installed asset back where the engine has swapped it; true when one was.</summary>
    private static bool Recheck()
    {
        var handleType = typeof(GUIStyle).Assembly.GetType("UnityEngine.IMGUITextHandle");
        var settings = handleType != null ? TextSettings(handleType) : null;
        if (settings == null) { return false; }
        var replaced = false;
        foreach (var pair in Installed)
        {
            // Unity's overloaded == treats a destroyed font as null, so destroyed fonts are
            // skipped.
            if (pair.Key == null) { continue; }
            var current = CachedFontAsset(settings, pair.Key);
            // Both sides are typed object, so this compares references, not Unity object equality.
            if (current == pair.Value) { continue; }
            Note(pair.Key.name + ": the engine swapped our atlas for " + (current == null ? "nothing" : Describe(current)) + "; putting ours back");
            Replace(settings, pair.Key, pair.Value);
            replaced = true;
        }
        // The cache is emptied once, after all swapped assets have been put back.
        if (replaced) { EmptyCache(handleType); }
        return replaced;
    }

    /// <summary>
    /// Walks the settings type and its bases for the first GetCachedFontAsset whose first parameter
    /// is Font and calls it. When none exists, it notes every method whose name contains FontAsset
    /// before throwing.
    /// </summary>
    private static object CachedFontAsset(object settings, Font font)
    {
        for (var type = settings.GetType(); type != null; type = type.BaseType)
        {
            foreach (var method in type.GetMethods(Any | BindingFlags.DeclaredOnly))
            {
                var parameters = method.GetParameters();
                if (method.Name != "GetCachedFontAsset" || parameters.Length == 0 || parameters[0].ParameterType != typeof(Font)) { continue; }
                var arguments = new object[parameters.Length];
                arguments[0] = font;
                for (var i = 1; i < parameters.Length; i++)
                {
                    // Each parameter after the font gets true if it is a bool, else its declared
                    // default, else a zeroed value type, else null. For example, (Font, bool) is
                    // called with (font, true).
                    arguments[i] = parameters[i].ParameterType == typeof(bool) ? (object)true
                        : parameters[i].HasDefaultValue ? parameters[i].DefaultValue
                        : parameters[i].ParameterType.IsValueType ? Activator.CreateInstance(parameters[i].ParameterType)
                        : null;
                }
                return method.Invoke(settings, arguments);
            }
        }

        var found = new StringBuilder();
        for (var type = settings.GetType(); type != null; type = type.BaseType)
        {
            foreach (var method in type.GetMethods(Any | BindingFlags.DeclaredOnly))
            {
                if (method.Name.IndexOf("FontAsset", StringComparison.Ordinal) < 0) { continue; }
                found.Append(' ').Append(type.Name).Append('.').Append(method.Name).Append('(')
                    .Append(string.Join(", ", Array.ConvertAll(method.GetParameters(), parameter => parameter.ParameterType.Name)))
                    .Append(')');
            }
        }
        Note(settings.GetType().Name + " has no GetCachedFontAsset(Font, …); font asset methods:" + found);
        throw new MissingMethodException(settings.GetType().Name + ".GetCachedFontAsset");
    }

    /// <summary>
    /// Only the first parameterless EmptyCache is called, as a static method; if there is none,
    /// nothing happens.
    /// </summary>
    private static void EmptyCache(Type handleType)
    {
        foreach (var method in handleType.GetMethods(Any))
        {
            if (method.Name == "EmptyCache" && method.GetParameters().Length == 0)
            {
                method.Invoke(null, null);
                return;
            }
        }
    }

    /// <summary>
    /// Only a public TryAddCharacters(string, …) with two parameters is used, called with false as
    /// the second argument, and its result is ignored.
    /// </summary>
    private static void AddLetters(object asset)
    {
        foreach (var method in asset.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
        {
            var parameters = method.GetParameters();
            if (method.Name == "TryAddCharacters" && parameters.Length == 2 && parameters[0].ParameterType == typeof(string))
            {
                method.Invoke(asset, new object[] { Letters, false });
                return;
            }
        }
    }

    /// <summary>
    /// Notes is only ever appended to, so each report carries every line noted since start.
    /// </summary>
    private static void Note(string line)
    {
        Notes.Append(DateTime.Now.ToString("HH:mm:ss")).Append(' ').AppendLine(line);
    }

    private static string Describe(object asset)
    {
        var text = new StringBuilder();
        // The cast requires the asset to be a Unity object; the instance id tells apart assets
        // that look alike.
        text.Append('#').Append(((UnityEngine.Object)asset).GetInstanceID());
        foreach (var name in new[] { "atlasWidth", "atlasHeight", "atlasRenderMode", "atlasPopulationMode", "isMultiAtlasTexturesEnabled", "atlasTextureCount" })
        {
            var property = asset.GetType().GetProperty(name, Any);
            if (property != null) { text.Append(' ').Append(name).Append('=').Append(property.GetValue(asset)); }
        }
        if (Get(asset, "atlasTextures") is Texture2D[] textures) { text.Append(" textures=").Append(textures.Length); }
        text.Append(" IsEditorFont=").Append(asset.GetType().GetField("IsEditorFont", Any)?.GetValue(asset));
        if (asset.GetType().GetProperty("characterLookupTable", Any)?.GetValue(asset) is IDictionary lookup)
        {
            text.Append(" letters=").Append(lookup.Count);
            foreach (var letter in "ÀÍÒÉÇAa")
            {
                // The lookup is keyed by uint code point, so each sample letter is widened to
                // uint; letters not in the table are skipped.
                if (!lookup.Contains((uint)letter)) { continue; }
                var character = lookup[(uint)letter];
                var glyph = character?.GetType().GetProperty("glyph")?.GetValue(character);
                var atlasIndex = glyph?.GetType().GetProperty("atlasIndex")?.GetValue(glyph);
                text.Append(' ').Append(letter).Append("@atlas").Append(atlasIndex);
            }
        }
        return text.ToString();
    }

    private static string EngineModes()
    {
        // The header names the engine version, editor or player, and then the values of whichever
        // internal text switches exist.
        var text = new StringBuilder("Unity " + Application.unityVersion + (Application.isEditor ? " editor" : " player"));
        var handleType = typeof(GUIStyle).Assembly.GetType("UnityEngine.IMGUITextHandle");
        var generationSettings = handleType?.BaseType?.Assembly.GetType("UnityEngine.TextCore.Text.TextGenerationSettings");
        foreach (var name in new[] { "IsEditorTextRenderingModeBitmap", "IsEditorTextRenderingModeRaster" })
        {
            var method = generationSettings?.GetMethod(name, Any, null, Type.EmptyTypes, null);
            if (method != null) { text.Append(' ').Append(name).Append('=').Append(method.Invoke(null, null)); }
        }
        text.Append(" useAdvancedText=").Append(typeof(GUIStyle).GetField("useAdvancedText", Any)?.GetValue(null) ?? "null");
        if (handleType?.GetField("GetEditorTextGeneratorType", Any)?.GetValue(null) is Delegate generator)
        {
            text.Append(" generator=").Append(generator.DynamicInvoke());
        }
        return text.ToString();
    }

    private static void WriteNotes()
    {
        try
        {
            // In the editor the report goes to the Logs folder beside the project's Assets folder;
            // in a player it goes to the persistent data folder.
            var folder = Application.isEditor ? Path.Combine(Application.dataPath, "..", "Logs") : Application.persistentDataPath;
            Directory.CreateDirectory(folder);
            var text = new StringBuilder(EngineModes()).AppendLine();
            foreach (var pair in Installed)
            {
                if (pair.Key != null) { text.Append("now ").Append(pair.Key.name).Append(": ").AppendLine(Describe(pair.Value)); }
            }
            // The file is overwritten on each write: header, the current state of each installed
            // asset, then all notes. A failure becomes a warning and is not thrown.
            File.WriteAllText(Path.Combine(folder, "imgui_fonts.txt"), text.Append(Notes).ToString());
        }
        catch (Exception exception)
        {
            _log?.Warn("Could not write imgui_fonts.txt: " + exception.Message);
        }
    }

    private static object TextSettings(Type handleType)
    {
        // The cached static field is preferred. Failing that, the delegate getter is invoked and
        // its result is stored back into the field for later calls.
        var field = handleType.GetField("s_EditorTextSettings", Any);
        var settings = field?.GetValue(null);
        if (settings != null) { return settings; }
        if (handleType.GetField("GetEditorTextSettings", Any)?.GetValue(null) is Delegate getter)
        {
            settings = getter.DynamicInvoke();
            if (settings != null) { field?.SetValue(null, settings); }
        }
        return settings;
    }

    private static void Replace(object settings, Font font, object asset)
    {
        if (!(FindField(settings.GetType(), "m_FontLookup").GetValue(settings) is IDictionary lookup))
        {
            throw new MissingMemberException("TextSettings.m_FontLookup");
        }
        // The font lookup is keyed by the font's hash code and must exist; the reference list
        // after it is optional.
        lookup[font.GetHashCode()] = asset;
        if (!(FindField(settings.GetType(), "m_FontReferences").GetValue(settings) is IList references)) { return; }
        for (var i = 0; i < references.Count; i++)
        {
            var reference = references[i];
            var fontField = reference.GetType().GetField("font");
            if (fontField == null || !ReferenceEquals(fontField.GetValue(reference), font)) { continue; }
            reference.GetType().GetField("fontAsset")?.SetValue(reference, asset);
            // Each element is written back because a struct element is a boxed copy, and the
            // change made through the field would otherwise not reach the list.
            references[i] = reference;
        }
    }

    private static Type PopulationModeType(Type assetType)
    {
        return assetType.GetProperty("atlasPopulationMode")?.PropertyType
            ?? throw new MissingMemberException("FontAsset.atlasPopulationMode");
    }

    /// <summary>
    /// Searches each base type separately, with DeclaredOnly, because GetField on a derived type
    /// does not return private fields declared in its bases.
    /// </summary>
    private static FieldInfo FindField(Type type, string name)
    {
        for (var current = type; current != null; current = current.BaseType)
        {
            var field = current.GetField(name, Any | BindingFlags.DeclaredOnly);
            if (field != null) { return field; }
        }
        throw new MissingFieldException(type.Name + "." + name);
    }

    /// <summary>
    /// Get throws when the property is missing, while Set and SetField below silently do nothing.
    /// </summary>
    private static object Get(object target, string property)
    {
        return (target.GetType().GetProperty(property, Any)
            ?? throw new MissingMemberException(target.GetType().Name + "." + property)).GetValue(target);
    }

    private static void Set(object target, string property, object value)
    {
        target.GetType().GetProperty(property, Any)?.SetValue(target, value);
    }

    private static void SetField(object target, string field, object value)
    {
        target.GetType().GetField(field, Any)?.SetValue(target, value);
    }

    /// <summary>
    /// Maps each handled font to the asset it should keep, whether it was created here or was the
    /// engine's own wide enough asset.
    /// </summary>
    private static readonly Dictionary<Font, object> Installed = new();
    private static readonly StringBuilder Notes = new();

    private sealed class Watcher : MonoBehaviour
    {
        /// <summary>
        /// Seconds after Begin at which a report is written even when nothing was put back.
        /// </summary>
        private static readonly float[] WriteAt = { 0f, 60f, 180f };

        private static Watcher _instance;
        private float _startedAt;
        private float _nextCheck;
        private int _writes;

        /// <summary>
        /// Runs once: a single host hidden from the hierarchy, never saved, and kept across scene
        /// loads.
        /// </summary>
        public static void Begin()
        {
            if (_instance != null) { return; }
            var host = new GameObject("ImguiFontAtlas") { hideFlags = HideFlags.HideAndDontSave };
            DontDestroyOnLoad(host);
            _instance = host.AddComponent<Watcher>();
            _instance._startedAt = Time.unscaledTime;
        }

        private void Update()
        {
            // Checks run at most every two seconds of unscaled time, so they also run while the
            // game is paused. The first Update checks at once, because _nextCheck starts at zero.
            if (Time.unscaledTime < _nextCheck) { return; }
            _nextCheck = Time.unscaledTime + 2f;
            try
            {
                // At the first check the elapsed time is at least 0, so the first report is due.
                // The next report is due once 60 seconds have passed and the last after 180; after
                // three writes, only a put-back asset causes a write.
                var due = _writes < WriteAt.Length && Time.unscaledTime - _startedAt >= WriteAt[_writes];
                if (due) { _writes++; }
                // The non-short-circuit | makes Recheck run even when a write is already due.
                if (Recheck() | due) { WriteNotes(); }
            }
            catch (Exception exception)
            {
                Note("watcher: " + exception.Message);
                // After any failure the watcher notes the error, writes once more and stops
                // checking for good.
                enabled = false;
                WriteNotes();
            }
        }
    }
}
