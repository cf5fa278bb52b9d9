using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Generates the drawing a base colour becomes on the ground. Grass tones vary in value the way
    /// grass does at distance, in broad patches and in short tufts, all laid in the same hue.
    /// Man made colours do not take this path: they keep their flat tone and let a shared grey
    /// texture carry the shading.
    /// </summary>
    public static class GroundTexture
    {
        public const int Size = 512;

        /// <summary>
        /// Brightest shade the shared shading texture holds; shades are divided by it to fit the texture.
        /// </summary>
        public const float ShadeRange = 1.15f;
        // Number of distinct patterns, cached and reused.
        private const int Patterns = 4;

        /// <summary>
        /// Whether a colour is a green that gets grass shading generated into its own texture.
        /// </summary>
        public static bool IsGrassy(Color colour)
        {
            Color.RGBToHSV(colour, out var hue, out var saturation, out _);
            // Hue between about 0.17 and 0.45 covers yellow-green to green; low saturation
            // excludes greys that happen to have a green hue.
            return hue > 0.17f && hue < 0.45f && saturation > 0.25f;
        }

        /// <summary>The grass texture around one base colour.</summary>
        public static Texture2D Build(Color baseColour, int seed)
        {
            var pixels = Colours(baseColour, seed, Size);
            return Texture($"Ground_{ColorUtility.ToHtmlStringRGB(baseColour)}", pixels);
        }

        /// <summary>
        /// The shared grey shading texture for man made grounds, built from the same seed's pattern.
        /// </summary>
        public static Texture2D Shading(int seed)
        {
            var pattern = PatternFor(seed, Size);
            var pixels = new Color32[Size * Size];
            for (var i = 0; i < pixels.Length; i++)
            {
                // Shades can reach about 1.15, so dividing by ShadeRange keeps them from clipping
                // at white; the tint lift of 1.15 in the palette restores the brightness.
                var grey = (byte)Mathf.RoundToInt(Mathf.Clamp01(Shade(pattern, i) / ShadeRange) * 255f);
                pixels[i] = new Color32(grey, grey, grey, 255);
            }
            // The name matches the pattern variant, folded into 0 to 3 even for a negative seed.
            return Texture($"GroundShading_{((seed % Patterns) + Patterns) % Patterns}", pixels);
        }

        /// <summary>The brightness a pattern gives one texel.</summary>
        private static float Shade(Pattern pattern, int i)
            => 0.97f + ((pattern.Broad[i] - 0.5f) * 0.14f) + ((pattern.Tufts[i] - 0.5f) * 0.1f) + (pattern.Grain[i] * 0.1f);

        private static Texture2D Texture(string name, Color32[] pixels)
        {
            var texture = new Texture2D(Size, Size, TextureFormat.RGB24, true) { name = name };
            texture.wrapMode = TextureWrapMode.Repeat;
            texture.filterMode = FilterMode.Trilinear;
            texture.anisoLevel = 4;
            // Generated textures are not saved with the scene and are not unloaded by scene
            // changes; the palette keeps them cached.
            texture.hideFlags = HideFlags.HideAndDontSave;
            texture.SetPixels32(pixels);
            // Mip maps are generated and the pixel copy is released, so the pixels cannot be read
            // back afterwards.
            texture.Apply(true, true);
            return texture;
        }

        public static Color32[] Colours(Color baseColour, int seed, int size)
        {
            Color.RGBToHSV(baseColour, out var hue, out var saturation, out var value);
            // Grass variation is three greens of one hue, shifted a hair to yellow and blue. Every other ground keeps its own flat tone.
            var grassy = IsGrassy(baseColour);
            var middle = grassy ? Color.HSVToRGB(hue, saturation * 0.88f, value * 0.88f) : baseColour;
            // Dry is shifted 0.07 toward yellow, less saturated and 10% brighter; deep is shifted
            // 0.02 toward blue, more saturated and 26% darker.
            var dry = Color.HSVToRGB(Mathf.Repeat(hue - 0.07f, 1f), saturation * 0.88f * 0.8f, Mathf.Min(1f, value * 0.88f * 1.1f));
            var deep = Color.HSVToRGB(Mathf.Repeat(hue + 0.02f, 1f), Mathf.Min(1f, saturation * 0.88f * 1.08f), value * 0.88f * 0.74f);

            var pixels = new Color32[size * size];
            var pattern = PatternFor(seed, size);

            // Rows are independent, so they are built in parallel.
            Parallel.For(0, size, row =>
            {
                for (var i = row * size; i < (row + 1) * size; i++)
                {
                    var broad = pattern.Broad[i];
                    var tufts = pattern.Tufts[i];
                    var grain = pattern.Grain[i];

                    Color colour;
                    float shade;
                    if (grassy)
                    {
                        // Broad patches blend toward the dry and the deep green; tufts and grain vary the shade.
                        colour = Color.Lerp(middle, dry, Mathf.SmoothStep(0f, 1f, (broad - 0.46f) * 2.6f) * 0.85f);
                        colour = Color.Lerp(colour, deep, Mathf.SmoothStep(0f, 1f, (0.5f - broad) * 2.6f) * 0.6f);
                        shade = 0.9f + ((tufts - 0.5f) * 0.32f) + (grain * 0.16f);
                    }
                    else
                    {
                        colour = middle;
                        shade = Shade(pattern, i);
                    }

                    pixels[i] = (Color32)new Color(
                        Mathf.Clamp01(colour.r * shade),
                        Mathf.Clamp01(colour.g * shade),
                        Mathf.Clamp01(colour.b * shade));
                }
            });

            return pixels;
        }

        /// <summary>
        /// Patterns are cached per variant and size, so each is generated once.
        /// </summary>
        private static readonly Dictionary<(int Variant, int Size), Pattern> PatternCache = new();

        private static Pattern PatternFor(int seed, int size)
        {
            // A double modulus keeps the variant within 0 to 3 even for a negative seed.
            var key = ((seed % Patterns) + Patterns) % Patterns;
            var cacheKey = (key, size);
            if (PatternCache.TryGetValue(cacheKey, out var cached))
            {
                return cached;
            }

            // Each variant gets a fixed seed, so the same variant always produces the same
            // pattern.
            var variant = 1009 + (key * 7919);
            var pattern = new Pattern { Broad = new float[size * size], Tufts = new float[size * size], Grain = new float[size * size] };
            var random = new System.Random(variant);

            for (var y = 0; y < size; y++)
            {
                for (var x = 0; x < size; x++)
                {
                    var u = (float)x / size;
                    var v = (float)y / size;
                    var i = (y * size) + x;
                    pattern.Broad[i] = Fbm(u, v, 4, variant);
                    pattern.Tufts[i] = Fbm(u, v, 24, variant + 7);
                    // Grain is drawn in row order from one generator, so this loop must stay
                    // sequential to stay reproducible.
                    pattern.Grain[i] = (float)random.NextDouble() - 0.5f;
                }
            }

            PatternCache.Add(cacheKey, pattern);
            return pattern;
        }

        private sealed class Pattern
        {
            public float[] Broad;
            public float[] Tufts;
            public float[] Grain;
        }

        /// <summary>
        /// Three octaves at double frequency and half weight; dividing by 1.75 (1 + 0.5 + 0.25)
        /// keeps the result within 0 to 1.
        /// </summary>
        private static float Fbm(float u, float v, int period, int seed)
            => (Noise(u, v, period, seed) + (Noise(u, v, period * 2, seed + 31) * 0.5f) + (Noise(u, v, period * 4, seed + 62) * 0.25f)) / 1.75f;

        /// <summary>Seamless value noise: the lattice wraps at the texture edge.</summary>
        private static float Noise(float u, float v, int period, int seed)
        {
            var x = u * period;
            var y = v * period;
            var x0 = Mathf.FloorToInt(x);
            var y0 = Mathf.FloorToInt(y);
            var fx = Fade(x - x0);
            var fy = Fade(y - y0);

            var a = Lattice(x0, y0, period, seed);
            var b = Lattice(x0 + 1, y0, period, seed);
            var c = Lattice(x0, y0 + 1, period, seed);
            var d = Lattice(x0 + 1, y0 + 1, period, seed);
            return Mathf.Lerp(Mathf.Lerp(a, b, fx), Mathf.Lerp(c, d, fx), fy);
        }

        private static float Fade(float t) => t * t * (3f - (2f * t));

        /// <summary>
        /// Coordinates wrap by the period, so a lattice point past the edge equals the one at zero
        /// and the texture tiles without seams.
        /// </summary>
        private static float Lattice(int x, int y, int period, int seed)
        {
            x = ((x % period) + period) % period;
            y = ((y % period) + period) % period;
            unchecked
            {
                var hash = (x * 668265261) ^ (y * 374761393) ^ (seed * unchecked((int)0x9E3779B9));
                hash = (hash ^ (int)((uint)hash >> 15)) * 0x2c1b3c6d;
                hash = (hash ^ (int)((uint)hash >> 12)) * 0x297a2d39;
                // The low 24 bits are divided by their maximum to give a value from 0 to 1.
                return ((uint)((hash ^ (int)((uint)hash >> 15)) & 0xFFFFFF) / 16777215f);
            }
        }
    }
}
