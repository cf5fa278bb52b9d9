using System.Collections.Generic;
using UnityEngine;

namespace DralaRia.Game.UI;

/// <summary>
/// Draws IMGUI labels shrunk, or wrapped, so that they fit their rect. The
/// size probe and the rendering use the same font settings.
/// </summary>
public static class UiText
{
    /// <summary>
    /// A family may have no glyph for arrow symbols, and the web build has
    /// no system fallback either - those glyphs render as a boxed question
    /// mark. Swap any missing glyph for a plain character the family does carry.
    /// </summary>
    private static readonly (char Wanted, string FontHas)[] StandIns =
    {
        ('⌫', "«"), ('←', "<"), ('→', ">"), ('↑', "^"), ('↓', "v"),
    };

    /// <summary>
    /// Shrinking never goes below half the starting size or MinSize, whichever is larger. Wrapping
    /// is only tried once the size is at or below three quarters of the start.
    /// </summary>
    private const float MinShare = 0.5f;
    private const float WrapShare = 0.75f;
    private const int MinSize = 12;

    // Labels repeat identically every frame. Keep the caller's GUIStyle when
    // it fits and cache a resized copy otherwise.
    private static readonly Dictionary<FitKey, Fit> Known = new Dictionary<FitKey, Fit>();
    private static readonly Dictionary<(GUIStyle Style, int Size, bool Wrap), GUIStyle> Sized =
        new Dictionary<(GUIStyle, int, bool), GUIStyle>();
    /// <summary>
    /// Each cache is cleared whole once it passes this many entries, which bounds memory when text
    /// or rects keep changing.
    /// </summary>
    private const int CacheLimit = 4000;
    private static readonly GUIContent Content = new GUIContent();
    // Measuring changes font settings. Keep the caller's style untouched and
    // use one shared probe.
    private static readonly GUIStyle Probe = new GUIStyle();

    public static void Label(Rect rect, string text, GUIStyle style)
    {
        text = Drawable(text, style);
        GUI.Label(rect, text, Fitted(rect, text, style));
    }

    public static void Label(Rect rect, GUIContent content, GUIStyle style)
    {
        GUI.Label(rect, content, Fitted(rect, content?.text, style));
    }

    public static string Drawable(string text, GUIStyle style)
    {
        Font font = style?.font;
        bool playerIsBrowser = Application.platform == RuntimePlatform.WebGLPlayer;
        // Off the web build a style with no font has nothing to ask, so the text passes through
        // unchanged. The web build swaps even without a font.
        if (string.IsNullOrEmpty(text) || (font == null && !playerIsBrowser))
        {
            return text;
        }

        foreach ((char wanted, string standIn) in StandIns)
        {
            if (text.IndexOf(wanted) < 0)
            {
                continue;
            }

            // The web build does not trust HasCharacter and always swaps.
            if (playerIsBrowser || !font.HasCharacter(wanted))
            {
                text = text.Replace(wanted.ToString(), standIn);
            }
        }

        return text;
    }

    /// <summary>
    /// The style itself when the text fits, else a copy at the largest size
    /// that fits, no smaller than MinSize or half the size. When even that
    /// cannot hold the text, wrapping is enabled if two lines fit the rect.
    /// </summary>
    public static GUIStyle Fitted(Rect rect, string text, GUIStyle style)
    {
        if (style == null || string.IsNullOrEmpty(text) || rect.width <= 1f || rect.height <= 1f)
        {
            return style;
        }

        int size = SizeOf(style);
        FitKey key = new FitKey(style, size, text, rect);
        if (!Known.TryGetValue(key, out Fit fit))
        {
            if (Known.Count > CacheLimit)
            {
                Known.Clear();
            }

            fit = Find(rect, text, style, size);
            Known[key] = fit;
        }

        // When the fit matches the caller's own size and wrap, the caller's style is returned, not
        // a copy.
        if (fit.Size == size && fit.Wrap == style.wordWrap)
        {
            return style;
        }

        (GUIStyle, int, bool) skey = (style, fit.Size, fit.Wrap);
        if (!Sized.TryGetValue(skey, out GUIStyle copy))
        {
            if (Sized.Count > CacheLimit)
            {
                Sized.Clear();
            }

            copy = new GUIStyle(style) { fontSize = fit.Size, wordWrap = fit.Wrap };
            Sized[skey] = copy;
        }

        // These are copied over on every call so a later change to the caller's colour or
        // alignment reaches the cached copy.
        copy.normal.textColor = style.normal.textColor;
        copy.alignment = style.alignment;
        return copy;
    }

    private static Fit Find(Rect rect, string text, GUIStyle style, int size)
    {
        // Content is shared and static, so Find and LineHeight must run on the main thread one at
        // a time. LineHeight overwrites the text, so it only runs after the last Fits.
        Content.text = text;

        if (Fits(rect, style, size, style.wordWrap))
        {
            return new Fit(size, style.wordWrap);
        }

        int floor = Mathf.Max(MinSize, Mathf.RoundToInt(size * MinShare));
        // The step grows with size: a 48 start steps by 2 down to a floor of 24, and a 20 start
        // steps by 1 down to 12.
        int step = Mathf.Max(1, size / 24);
        for (int s = size - step; s >= floor; s -= step)
        {
            if (Fits(rect, style, s, style.wordWrap))
            {
                return new Fit(s, style.wordWrap);
            }

            // This applies only when the style does not already wrap: each size is tried on one
            // line first, then wrapped.
            if (!style.wordWrap && s <= size * WrapShare && Fits(rect, style, s, true))
            {
                return new Fit(s, true);
            }
        }

        // At the floor size, wrap when the rect is tall enough for two lines.
        bool wrap = style.wordWrap || rect.height >= LineHeight(style, floor) * 1.9f;
        // The Min keeps a start already below the floor, for example 10 against 12, from being
        // enlarged.
        return new Fit(Mathf.Min(size, floor), wrap);
    }

    private static bool Fits(Rect rect, GUIStyle style, int size, bool wrap)
    {
        Probe.font = style.font;
        Probe.fontStyle = style.fontStyle;
        Probe.richText = style.richText;
        Probe.padding = style.padding;
        Probe.fontSize = size;
        Probe.wordWrap = wrap;

        if (wrap)
        {
            // The slack of 8% plus 4 pixels lets a wrapped block that overflows slightly still
            // count as fitting.
            return Probe.CalcHeight(Content, rect.width) <= rect.height * 1.08f + 4f;
        }

        Vector2 need = Probe.CalcSize(Content);
        return need.x <= rect.width + 2f;
    }

    private static float LineHeight(GUIStyle style, int size)
    {
        Probe.font = style.font;
        Probe.fontSize = size;
        Probe.wordWrap = false;
        Content.text = "Ag";
        return Probe.CalcSize(Content).y;
    }

    private static int SizeOf(GUIStyle style)
    {
        if (style.fontSize > 0)
        {
            return style.fontSize;
        }

        // Without a size on the style or font, 14 is assumed.
        return style.font != null && style.font.fontSize > 0 ? style.font.fontSize : 14;
    }

    private readonly struct Fit
    {
        public Fit(int size, bool wrap)
        {
            Size = size;
            Wrap = wrap;
        }

        public int Size { get; }
        public bool Wrap { get; }
    }

    private readonly struct FitKey : System.IEquatable<FitKey>
    {
        private readonly int _font;
        private readonly int _size;
        private readonly int _flags;
        private readonly int _padding;
        private readonly string _text;
        private readonly int _width;
        private readonly int _height;

        public FitKey(GUIStyle style, int size, string text, Rect rect)
        {
            // An instance ID is used so the key holds no Font reference. Zero stands for no font.
            _font = style.font != null ? style.font.GetInstanceID() : 0;
            _size = size;
            // Wrap and rich text take bits 16 and 32, above the FontStyle values.
            _flags = (int)style.fontStyle | (style.wordWrap ? 16 : 0) | (style.richText ? 32 : 0);
            // The packing keeps horizontal and vertical padding apart as long as vertical stays
            // under 1000.
            _padding = style.padding.horizontal * 1000 + style.padding.vertical;
            _text = text;
            _width = Mathf.RoundToInt(rect.width);
            _height = Mathf.RoundToInt(rect.height);
        }

        public bool Equals(FitKey other) =>
            _font == other._font && _size == other._size && _flags == other._flags && _padding == other._padding
            && _width == other._width && _height == other._height && string.Equals(_text, other._text);

        public override bool Equals(object obj) => obj is FitKey key && Equals(key);
        /// <summary>
        /// _text is never null here because Fitted returns before building a key for empty text.
        /// </summary>
        public override int GetHashCode() =>
            ((((((_text.GetHashCode() * 31) + _font) * 31 + _size) * 31 + _flags) * 31 + _padding) * 31 + _width) * 31 + _height;
    }
}
