using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace DralaRia.Game.Characters
{
    // What the people around the hub wear: the kawaii models, on the same paper cut toon shader
    // as the player, so they read as the same world.
    //
    // The model is picked by hair style.
    public static class KawaiiNpcLook
    {
        private const int Cell = 64;
        private const int Cols = 8;

        // Which model each hair style goes with. Anything without one gets the short hair model.
        private static readonly Dictionary<string, string> ModelByStyle = new Dictionary<string, string>
        {
            { "short", "h01" }, { "side_part", "h23" }, { "curly_short", "h13" }, { "messy", "h16" },
            { "quiff", "h03" }, { "slick", "h17" }, { "fringe", "h05" },
            { "long", "d03" }, { "ponytail", "d05" }, { "buns", "d10" }, { "surfer", "h20" },
            { "afro", "h11" }, { "twists", "h15" }, { "braids", "d12" }, { "cowlick", "h16" },
            { "undercut", "h07" }, { "curly", "d24" },
        };

        // The mesh name Toon38 looks for, per hair style
        public static string ModelFor(string hairStyle)
        {
            // Any null or unlisted style gets the "h01" model.
            return "npc_" + (hairStyle != null && ModelByStyle.TryGetValue(hairStyle, out var h) ? h : "h01");
        }

        public static bool GirlFace(string model)
        {
            return model != null && model.StartsWith("npc_d");
        }

        // The same colours every time. Without this every different looking character put its
        // own set of colour pictures on the GPU.
        private static readonly Dictionary<string, (Texture2D, Texture2D)> Atlases =
            new Dictionary<string, (Texture2D, Texture2D)>();

        // The five colours this world's people are made of
        public static (Texture2D albedo, Texture2D shade) Atlas(Color skin, Color hair, Color sweater,
            Color trousers, Color shoes)
        {
            return Atlas(new Dictionary<string, Color>
            {
                { "skin", skin }, { "headskin", skin }, { "hair", hair },
                { "brow", Color.Lerp(hair, Color.black, 0.35f) },
                { "sweater", sweater }, { "pants", trousers }, { "shoe", shoes },
            });
        }

        // Every cell they leave alone keeps the fixed palette colour. Colours still go with their
        // matching shading, from one picture.
        public static (Texture2D albedo, Texture2D shade) Atlas(IDictionary<string, Color> own)
        {
            var key = new StringBuilder();
            // The key holds one slot for every palette entry in a fixed order, so the same chosen
            // colours always give the same key whatever order the dictionary is in.
            foreach (var e in Palette)
                key.Append(own.TryGetValue(e.name, out var c) ? ColorUtility.ToHtmlStringRGB(c) : "-");
            // A cached texture can be destroyed and then compare equal to null in Unity, so the
            // atlas is made again.
            if (Atlases.TryGetValue(key.ToString(), out var hit) && hit.Item1 != null)
            {
                return hit;
            }
            // Every palette entry takes two cells, one plain and one banded; 18 entries make 36
            // cells, which is 5 rows of 8, a 512 by 320 texture.
            int cols = 8, rows = ((Palette.Length * 2) + cols - 1) / cols, width = cols * Cell, height = rows * Cell;
            var a = new Color32[width * height];
            var s = new Color32[width * height];
            for (var c = 0; c < Palette.Length; c++)
            {
                var e = Palette[c];
                Color b, sh;
                if (own.TryGetValue(e.name, out var chosen))
                {
                    b = chosen;
                    sh = ShadeOf(chosen);
                }
                else
                {
                    b = Hex(e.b);
                    sh = Hex(e.s);
                }
                Fill(a, s, width, height, c, b, sh, false);
                // The banded copy of entry c sits at Palette.Length + c, so adding Palette.Length
                // to a cell index reaches its banded version.
                Fill(a, s, width, height, Palette.Length + c, b, sh, true);
            }
            var made = (Make(a, width, height, "toon_albedo_npc"), Make(s, width, height, "toon_shade_npc"));
            Atlases[key.ToString()] = made;
            return made;
        }

        private static void Fill(Color32[] albedo, Color32[] shade, int width, int height,
            int index, Color b, Color s, bool band)
        {
            var item = index % Cols;
            var row = index / Cols;
            var lower = (Color32)b;
            var lowerShade = (Color32)s;
            var ink = (Color32)new Color(s.r * 0.55f, s.g * 0.55f, s.b * 0.55f, 1f);
            var inkShade = (Color32)new Color(s.r * 0.45f, s.g * 0.45f, s.b * 0.45f, 1f);
            // With 64-pixel cells this leaves the band's own colour on rows 12 to 51 and ink above
            // and below.
            int from = 7 + Mathf.RoundToInt(5f), to = 7 + Mathf.RoundToInt(45f);
            for (var v = 0; v < Cell; v++)
            {
                // The band cells are ink outside their two lines
                bool dark = band && (v < from || v >= to);
                // Pixel rows run bottom to top, so the cell row is flipped here to put index 0 in
                // the top-left cell.
                int y = height - 1 - (row * Cell + v);
                for (var u = item * Cell; u < (item + 1) * Cell; u++)
                {
                    albedo[y * width + u] = dark ? ink : lower;
                    shade[y * width + u] = dark ? inkShade : lowerShade;
                }
            }
        }

        // What a flat colour looks like where the light does not reach: darker and deeper,
        // like the shipped wardrobe colours, so a colour someone makes themselves still sits in
        // the world.
        public static Color ShadeOf(Color c)
        {
            Color.RGBToHSV(c, out float h, out float s, out float v);
            // Near-greys have no hue worth turning, so they are only darkened and get a little
            // more blue.
            if (s < 0.08f)
            {
                return new Color(c.r * 0.76f, c.g * 0.75f, Mathf.Min(1f, c.b * 0.9f), 1f);
            }
            // Hues shift a little toward violet when they drop into shade
            float d = Mathf.Repeat(0.8f - h + 0.5f, 1f) - 0.5f;
            h = Mathf.Repeat(h + 0.06f * Mathf.Sign(d) * Mathf.Min(Mathf.Abs(d), 1f), 1f);
            s = Mathf.Clamp01(s * 1.18f + 0.04f);
            v *= 0.78f;
            var o = Color.HSVToRGB(h, s, v);
            o.a = 1f;
            return o;
        }

        private static Color Hex(string hex)
        {
            // A palette code that does not parse shows up as magenta.
            return ColorUtility.TryParseHtmlString("#" + hex, out var c) ? c : Color.magenta;
        }

        private static Texture2D Make(Color32[] pixels, int width, int height, string name)
        {
            var t = new Texture2D(width, height, TextureFormat.RGBA32, false) { name = name };
            t.filterMode = FilterMode.Point; // the cells are flat colour, a blur would grey them out
            t.wrapMode = TextureWrapMode.Clamp;
            t.SetPixels32(pixels);
            // Making the texture no longer readable frees the CPU copy, so these pixels cannot be
            // read back later.
            t.Apply(false, true);
            return t;
        }

        private static readonly (string name, string b, string s)[] Palette =
        {
            ("skin", "F4B898", "E68C78"), ("headskin", "F4B898", "E68C78"), ("hair", "4A2A1B", "2B1626"),
            ("brow", "2E1A12", "1C0F1C"), ("lash", "120C0A", "0C070F"), ("sweater", "E68AAC", "B35C93"),
            ("pants", "EDE3D3", "B5ADCF"), ("trim", "FFFFFF", "C2BEE6"), ("shoe", "242027", "15111F"),
            ("sole", "F7F4EF", "BFBBDB"), ("lace", "FFFFFF", "C2BEE6"), ("bow", "FF5C93", "D03C7F"),
            ("mouth", "7A1F2B", "541427"), ("tongue", "E0707A", "B4486C"), ("teeth", "FFFDF8", "CDC6E2"),
            ("cornea", "FFFFFF", "C2BEE6"), ("gold", "E9C46A", "BF8848"), ("eye", "3A2A40", "241A2C"),
        };
    }
}
