// Stand-in for the Unity engine: Color, Color32 and ColorUtility.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Holds float and byte RGBA colours and converts between them. Color32 rounds each clamped
    /// channel times 255, and the way back divides each byte by 255. ColorUtility reads hex
    /// strings: three or four digits are doubled to six or eight, and six digits get full alpha.
    /// Any other string is looked up case-insensitively in a fixed name table. ToHtmlStringRGB goes
    /// through Color32.
    /// </summary>
    public struct Color : IEquatable<Color>
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f, 1f);
        public static Color clear => new Color(0f, 0f, 0f, 0f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1f);
        public static Color grey => new Color(0.5f, 0.5f, 0.5f, 1f);
        public static Color magenta => new Color(1f, 0f, 1f, 1f);

        public float grayscale => 0.299f * r + 0.587f * g + 0.114f * b;
        public Color gamma => new Color(ToGamma(r), ToGamma(g), ToGamma(b), a);

        static float ToGamma(float c) =>
            c <= 0.0031308f ? 12.92f * c : 1.055f * (float)Math.Pow(c, 1.0 / 2.4) - 0.055f;

        public static Color Lerp(Color x, Color y, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }

        public static Color HSVToRGB(float h, float s, float v)
        {
            if (s == 0f) return new Color(v, v, v, 1f);
            h = (h - (float)Math.Floor(h)) * 6f;
            int i = (int)Math.Floor(h);
            float f = h - i;
            float p = v * (1f - s), q = v * (1f - s * f), t = v * (1f - s * (1f - f));
            switch (i % 6)
            {
                case 0: return new Color(v, t, p, 1f);
                case 1: return new Color(q, v, p, 1f);
                case 2: return new Color(p, v, t, 1f);
                case 3: return new Color(p, q, v, 1f);
                case 4: return new Color(t, p, v, 1f);
                default: return new Color(v, p, q, 1f);
            }
        }

        public static void RGBToHSV(Color c, out float h, out float s, out float v)
        {
            float max = Math.Max(c.r, Math.Max(c.g, c.b));
            float min = Math.Min(c.r, Math.Min(c.g, c.b));
            float d = max - min;
            v = max;
            s = max > 0f ? d / max : 0f;
            if (d <= 0f) { h = 0f; return; }
            if (max == c.r) h = (c.g - c.b) / d;
            else if (max == c.g) h = 2f + (c.b - c.r) / d;
            else h = 4f + (c.r - c.g) / d;
            h /= 6f;
            if (h < 0f) h += 1f;
        }

        public static Color operator +(Color x, Color y) => new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);
        public static Color operator -(Color x, Color y) => new Color(x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a);
        public static Color operator *(Color x, Color y) => new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);
        public static Color operator *(Color x, float d) => new Color(x.r * d, x.g * d, x.b * d, x.a * d);
        public static Color operator *(float d, Color x) => new Color(x.r * d, x.g * d, x.b * d, x.a * d);
        public static Color operator /(Color x, float d) => new Color(x.r / d, x.g / d, x.b / d, x.a / d);
        public static bool operator ==(Color x, Color y)
        {
            float dr = x.r - y.r, dg = x.g - y.g, db = x.b - y.b, da = x.a - y.a;
            return dr * dr + dg * dg + db * db + da * da < 1e-10f;
        }
        public static bool operator !=(Color x, Color y) => !(x == y);

        public bool Equals(Color o) => r == o.r && g == o.g && b == o.b && a == o.a;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1);
        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    /// <summary>
    /// Color32 has no ToString override in this stub, so it prints only its type name, unlike
    /// Unity, whose Color32 prints RGBA(r, g, b, a) with the byte values.
    /// </summary>
    public struct Color32 : IEquatable<Color32>
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        static byte ToByte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);

        public static implicit operator Color32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);

        public bool Equals(Color32 o) => r == o.r && g == o.g && b == o.b && a == o.a;
        public override bool Equals(object obj) => obj is Color32 c && Equals(c);
        public override int GetHashCode() => r | (g << 8) | (b << 16) | (a << 24);
    }

    public static class ColorUtility
    {
        static readonly (string, Color)[] Named =
        {
            ("red", new Color(1f, 0f, 0f)), ("cyan", new Color(0f, 1f, 1f)), ("blue", new Color(0f, 0f, 1f)),
            ("darkblue", new Color(0f, 0f, 160f / 255f)), ("lightblue", new Color(173f / 255f, 216f / 255f, 230f / 255f)),
            ("purple", new Color(128f / 255f, 0f, 128f / 255f)), ("yellow", new Color(1f, 1f, 0f)), ("lime", new Color(0f, 1f, 0f)),
            ("fuchsia", new Color(1f, 0f, 1f)), ("magenta", new Color(1f, 0f, 1f)), ("white", new Color(1f, 1f, 1f)),
            ("silver", new Color(192f / 255f, 192f / 255f, 192f / 255f)), ("grey", new Color(128f / 255f, 128f / 255f, 128f / 255f)),
            ("gray", new Color(128f / 255f, 128f / 255f, 128f / 255f)), ("black", new Color(0f, 0f, 0f)),
            ("orange", new Color(1f, 165f / 255f, 0f)), ("brown", new Color(165f / 255f, 42f / 255f, 42f / 255f)),
            ("maroon", new Color(128f / 255f, 0f, 0f)), ("green", new Color(0f, 128f / 255f, 0f)), ("olive", new Color(128f / 255f, 128f / 255f, 0f)),
            ("navy", new Color(0f, 0f, 128f / 255f)), ("teal", new Color(0f, 128f / 255f, 128f / 255f)), ("aqua", new Color(0f, 1f, 1f)),
        };

        /// <summary>Reads #RGB, #RGBA, #RRGGBB, #RRGGBBAA or a colour name.</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 1f);
            if (string.IsNullOrEmpty(htmlString)) return false;
            string s = htmlString.Trim();
            if (s[0] != '#')
            {
                foreach (var (name, c) in Named)
                    if (string.Equals(name, s, StringComparison.OrdinalIgnoreCase)) { color = c; return true; }
                return false;
            }
            s = s.Substring(1);
            if (s.Length == 3 || s.Length == 4)
            {
                var wide = new char[s.Length * 2];
                for (int i = 0; i < s.Length; i++) { wide[i * 2] = s[i]; wide[i * 2 + 1] = s[i]; }
                s = new string(wide);
            }
            if (s.Length != 6 && s.Length != 8) return false;
            if (!uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v)) return false;
            if (s.Length == 6) v = (v << 8) | 0xFF;
            color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            return true;
        }

        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
        }
    }
}
