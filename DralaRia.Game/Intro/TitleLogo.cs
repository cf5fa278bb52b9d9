/*
 * Builds the title logo from a JSON layout and textures under Resources, and draws it with
 * immediate-mode GUI. Load sorts each layer into background, letters or prizes, which are drawn in
 * that order so prizes sit on top. Draw animates letters and prizes by rotating and scaling
 * GUI.matrix around each layer's pivot, restoring the saved matrix after each one; DrawStill draws
 * the same layers without motion. Layout coordinates are scaled by the area's width alone, so
 * callers need to size the area using Aspect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DralaRia.Game.Intro
{
    /// <summary>
    /// The title logo, assembled from layered textures and a layout read
    /// from Resources, each piece drawn at its own place.
    /// </summary>
    public sealed class TitleLogo
    {
        private const string Folder = "ZenvovanLogo/";
        private static readonly string[] Prizes = { "bombilla", "estrella", "corazon" };

        private readonly Vector2 _size;
        private readonly List<Layer> _back = new List<Layer>();
        private readonly List<Layer> _letters = new List<Layer>();
        private readonly List<Layer> _prizes = new List<Layer>();

        private TitleLogo(Vector2 size)
        {
            _size = size;
        }

        public float Aspect => _size.x / _size.y;

        public static TitleLogo Load()
        {
            var text = Resources.Load<TextAsset>(Folder + "layout");
            // Null means no logo. A missing texture, or a rect or pivot array that is too short,
            // also rejects the whole logo rather than drawing part of it.
            if (text == null) return null;
            Layout layout = JsonUtility.FromJson<Layout>(text.text);
            if (layout?.layers == null || layout.size == null || layout.size.Length < 2) return null;

            var logo = new TitleLogo(new Vector2(layout.size[0], layout.size[1]));
            foreach (LayoutLayer item in layout.layers)
            {
                var tex = Resources.Load<Texture2D>(Folder + item.name);
                if (tex == null || item.rect == null || item.rect.Length < 4 ||
                    item.pivot == null || item.pivot.Length < 2) return null;
                var layer = new Layer(tex,
                    new Rect(item.rect[0], item.rect[1], item.rect[2], item.rect[3]),
                    new Vector2(item.pivot[0], item.pivot[1]));
                // Any name other than these counts as a letter. Letters keep their layout order,
                // which sets each one's phase in Draw.
                if (item.name == "infinito") logo._back.Add(layer);
                else if (Array.IndexOf(Prizes, item.name) >= 0) logo._prizes.Add(layer);
                else logo._letters.Add(layer);
            }
            return logo;
        }

        /// <summary>
        /// The same image, holding still: the reduce-motion version.
        /// </summary>
        public void DrawStill(Rect area)
        {
            // Height plays no part in the scale: a layout 1000 units wide drawn 500 px wide uses
            // 0.5 on both axes.
            float scale = area.width / _size.x;
            foreach (Layer layer in _back) Place(layer, area, scale, 0f, 0f, 1f);
            foreach (Layer layer in _letters) Place(layer, area, scale, 0f, 0f, 1f);
            foreach (Layer layer in _prizes) Place(layer, area, scale, 0f, 0f, 1f);
        }

        /// <summary>
        /// Every piece of the title: the line, each letter held up by
        /// invisible hand, on its own swing, and the prizes popping in and
        /// back out where they're found.
        /// </summary>
        public void Draw(Rect area, float time)
        {
            float scale = area.width / _size.x;
            Matrix4x4 transform = GUI.matrix;
            foreach (Layer layer in _back) Place(layer, area, scale, 0f, 0f, 1f);
            for (int i = 0; i < _letters.Count; i++)
            {
                // Each letter runs 0.55 rad behind the one before it, so the swing travels across
                // the word as a wave with a period of about 2.9 s.
                float phase = time * 2.2f + i * 0.55f;
                Place(_letters[i], area, scale,
                      Mathf.Sin(phase) * 9f, Mathf.Sin(phase + 0.8f) * 4f, 1f);
                // RotateAroundPivot and ScaleAroundPivot change GUI.matrix cumulatively, so it is
                // restored before the next layer.
                GUI.matrix = transform;
            }
            for (int i = 0; i < _prizes.Count; i++)
            {
                float phase = time * 3f + i * 2.1f;
                // Positive only while both sines are, which is the first quarter of each 2π turn.
                // Each prize therefore pops for about 0.52 s out of every 2.09 s, and its size
                // grows by 0.12 times this product.
                float found = Mathf.Max(0f, Mathf.Sin(phase)) * Mathf.Max(0f, Mathf.Sin(phase * 2f));
                float tilt = Mathf.Sin(time * 1.7f + i) * 7f;
                // a slight dip below full size between pops
                float open = Mathf.Min(0f, Mathf.Sin(phase)) * 0.05f;
                Place(_prizes[i], area, scale, 0f, tilt, 1f + 0.12f * found + open);
                GUI.matrix = transform;
            }
            // Leaves GUI.matrix as it was on entry.
            GUI.matrix = transform;
        }

        private static void Place(Layer layer, Rect area, float scale, float lift, float tilt,
                                  float grow)
        {
            // Lift moves the pivot and the rect up together, so the tilt turns around the raised
            // piece; a lift of 9 units at scale 0.5 is 4.5 px.
            var pivot = new Vector2(area.x + layer.Pivot.x * scale, area.y + layer.Pivot.y * scale - lift * scale);
            // Near-zero tilt and near-unit growth skip the matrix calls, so DrawStill never
            // changes GUI.matrix.
            if (Mathf.Abs(tilt) > 0.01f) GUIUtility.RotateAroundPivot(tilt, pivot);
            if (Mathf.Abs(grow - 1f) > 0.001f) GUIUtility.ScaleAroundPivot(new Vector2(grow, grow), pivot);
            GUI.DrawTexture(new Rect(area.x + layer.Rect.x * scale,
                                     area.y + (layer.Rect.y - lift) * scale,
                                     layer.Rect.width * scale, layer.Rect.height * scale),
                            layer.Texture);
        }

        private readonly struct Layer
        {
            public Layer(Texture2D texture, Rect rect, Vector2 pivot)
            {
                Texture = texture;
                Rect = rect;
                Pivot = pivot;
            }

            public Texture2D Texture { get; }
            public Rect Rect { get; }
            public Vector2 Pivot { get; }
        }

        [Serializable]
        private sealed class Layout
        {
            /// <summary>
            /// Field names match the JSON keys, since JsonUtility maps fields by name. size is
            /// width then height, rect is x, y, width, height, and pivot is x, y, all in layout
            /// units.
            /// </summary>
            public float[] size;
            public LayoutLayer[] layers;
        }

        [Serializable]
        private sealed class LayoutLayer
        {
            public string name;
            public float[] rect;
            public float[] pivot;
        }
    }
}
