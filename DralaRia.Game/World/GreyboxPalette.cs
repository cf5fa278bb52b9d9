using System.Collections.Generic;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Shared, cached greybox materials. Every primitive in the scene uses one of these few colours, so they are made once and reused.
    /// </summary>
    public sealed class GreyboxPalette
    {
        // World units one ground texture repeat covers.
        public const float GroundTile = 32f;
        /// <summary>
        /// Keyed by the byte colour plus a glow bit, so colours that round to the same bytes share
        /// one material.
        /// </summary>
        private readonly Dictionary<long, Material> _cache = new();
        private readonly Dictionary<Texture, Material> _textured = new();
        private readonly Dictionary<Color, Texture2D> _groundTextures = new();
        /// <summary>
        /// Keyed by colour and repeat count, so the same colour covering different sizes gets
        /// separate materials.
        /// </summary>
        private readonly Dictionary<(Color Colour, Vector2 Tile), Material> _ground = new();

        // Smoothness every shared material is given, keeping surfaces matte.
        private const float MatteSmoothness = 0.12f;

        /// <summary>
        /// The shared material every greybox material is cloned from. Without it, the material of a
        /// primitive cube is used instead.
        /// </summary>
        private const string BaseResource = "ZenvovanBuildKeep/Base";
        private Material _base;

        /// <summary>A shared accent material, glowing if asked. Glow reads as luminous in the dark.</summary>
        public Material Get(Color color, bool glow = false)
        {
            var key = Key(color, glow);
            if (_cache.TryGetValue(key, out var material))
            {
                return material;
            }

            // Cloned so changing one shared colour never alters the base material or another
            // colour.
            material = new Material(BaseMaterial()) { color = color, name = $"Greybox_{ColorUtility.ToHtmlStringRGB(color)}" };
            Matte(material);

            if (glow)
            {
                material.EnableKeyword("_EMISSION");
                // Emission above the base colour, at 1.6 times, is what makes it read as glowing
                // in the dark.
                material.SetColor("_EmissionColor", color * 1.6f);
            }

            _cache.Add(key, material);
            return material;
        }

        /// <summary>A shared material carrying a category texture, white so the photograph stays true.</summary>
        public Material GetTextured(Texture texture)
        {
            // A missing texture falls back to the plain white accent material rather than failing.
            if (texture == null)
            {
                return Get(Color.white);
            }

            if (_textured.TryGetValue(texture, out var material))
            {
                return material;
            }

            material = new Material(BaseMaterial()) { color = Color.white, mainTexture = texture, name = $"Greybox_{texture.name}" };
            Matte(material);
            _textured.Add(texture, material);
            return material;
        }

        /// <summary>
        /// A shared ground material, textured so the ground does not read as one flat colour. The
        /// covered size sets how many times the texture repeats, so one shape spans many tiles.
        /// </summary>
        public Material Ground(Color colour, Vector2? coveredSize = null)
        {
            // A 64 by 96 area gives a tile of 2 by 3 repeats; with no size, the texture is shown
            // once.
            var tile = coveredSize.HasValue ? coveredSize.Value / GroundTile : Vector2.one;
            if (_ground.TryGetValue((colour, tile), out var ground))
            {
                return ground;
            }

            // The modulus keeps the seed within 0 to 10006; the texture only uses seed mod 4.
            var seed = Mathf.Abs(colour.GetHashCode() % 10007);
            // A grassy colour gets its own generated texture with its shading baked in, where a man
            // made colour shares one grey texture and rides the tint.
            var grassy = GroundTexture.IsGrassy(colour);
            // A negative red channel never occurs in a real colour, so shading keys cannot collide
            // with grassy colour keys; the green channel carries the pattern variant 0 to 3.
            var textureKey = grassy ? colour : new Color(-1f, seed % 4, 0f);
            if (!_groundTextures.TryGetValue(textureKey, out var texture))
            {
                texture = grassy ? GroundTexture.Build(colour, seed) : GroundTexture.Shading(seed);
                _groundTextures.Add(textureKey, texture);
            }

            // Man made colours are lifted a little to make up for the grey shading texture.
            var tint = grassy ? Color.white : new Color(colour.r * 1.15f, colour.g * 1.15f, colour.b * 1.15f, 1f);

            ground = new Material(BaseMaterial()) { color = tint, mainTexture = texture, name = $"Ground_{ColorUtility.ToHtmlStringRGB(colour)}" };
            ground.mainTextureScale = tile;
            Matte(ground);
            _ground.Add((colour, tile), ground);
            return ground;
        }

        public static readonly Color Grass = new(0.42f, 0.64f, 0.30f);
        public static readonly Color Path = new(0.95f, 0.86f, 0.66f);
        public static readonly Color Plaza = new(0.99f, 0.86f, 0.6f);
        public static readonly Color Stone = new(0.72f, 0.74f, 0.84f);
        public static readonly Color Water = new(0.20f, 0.70f, 1.00f);
        public static readonly Color Wood = new(0.76f, 0.48f, 0.26f);
        public static readonly Color Leaves = new(0.24f, 0.70f, 0.28f);
        public static readonly Color Dark = new(0.18f, 0.19f, 0.24f);
        public static readonly Color White = new(0.97f, 0.97f, 0.95f);
        public static readonly Color Sky = new(0.62f, 0.83f, 0.98f);
        private static readonly Color GlassByDay = new(0.60f, 0.78f, 0.93f);
        private static readonly Color GlassByNight = new(1f, 0.86f, 0.52f);
        private static readonly Color LampByDay = new(0.95f, 0.93f, 0.86f);
        private static readonly Color LampByNight = new(1f, 0.90f, 0.62f);

        /// <summary>
        /// Two glow materials whose colour and emission follow the night level, so every window and
        /// lamp warms together. <see cref="SetNight"/> sets the level.
        /// </summary>
        public Material NightGlass => _nightGlass ??= NightMaterial("Greybox_NightGlass", GlassByDay, GlassByNight, 1.3f);
        public Material NightLamp => _nightLamp ??= NightMaterial("Greybox_NightLamp", LampByDay, LampByNight, 1.8f);
        private Material _nightGlass;
        private Material _nightLamp;
        private float _night;

        public void SetNight(float level)
        {
            level = Mathf.Clamp01(level);
            if (Mathf.Abs(level - _night) < 0.01f)
            {
                return;
            }
            _night = level;
            // Materials not yet created are skipped by Shade and take the current level when first
            // made.
            Shade(_nightGlass, GlassByDay, GlassByNight, 1.3f);
            Shade(_nightLamp, LampByDay, LampByNight, 1.8f);
        }

        private Material NightMaterial(string name, Color day, Color night, float glow)
        {
            var material = new Material(BaseMaterial()) { name = name };
            Matte(material);
            material.EnableKeyword("_EMISSION");
            Shade(material, day, night, glow);
            return material;
        }

        private void Shade(Material material, Color day, Color night, float glow)
        {
            if (material == null)
            {
                return;
            }
            // At full night the emission is the night colour times its glow factor; by day it is
            // black.
            material.color = Color.Lerp(day, night, _night);
            material.SetColor("_EmissionColor", night * (glow * _night));
        }

        /// <summary>
        /// Makes a material matte and hands it to the toon look.
        /// </summary>
        public static void Matte(Material material)
        {
            if (material.HasProperty("_Smoothness"))
            {
                material.SetFloat("_Smoothness", MatteSmoothness);
            }
            if (material.HasProperty("_Glossiness"))
            {
                material.SetFloat("_Glossiness", MatteSmoothness);
            }
            WorldToon.Adopt(material);
        }

        /// <summary>
        /// The material every shared greybox material is cloned from: the base resource if present,
        /// else the material of a temporary primitive.
        /// </summary>
        private Material BaseMaterial()
        {
            if (_base != null)
            {
                return _base;
            }
            _base = Resources.Load<Material>(BaseResource);
            if (_base != null)
            {
                return _base;
            }
            var primitive = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // The cube's shared material is kept after the cube is destroyed, since only the
            // object is removed.
            _base = primitive.GetComponent<Renderer>().sharedMaterial;
            Object.Destroy(primitive);
            return _base;
        }

        private static long Key(Color color, bool glow)
        {
            var c = (Color32)color;
            // The glow bit sits at bit 32, above the 32 bits of colour, so it never overlaps them.
            return ((long)c.r << 24 | (long)c.g << 16 | (long)c.b << 8 | c.a) | (glow ? 1L << 32 : 0);
        }
    }
}
