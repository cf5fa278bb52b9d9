using System.Collections.Generic;
using UnityEngine;

namespace DralaRia.Game.Controls
{
    /// <summary>
    /// Buttons *on the screen around the player*, drawn where the thing IS - the
    /// mascot's balloon speech, the prompt floating over a tool or a door. A touch
    /// player looks *at the button*, so the buttons live where the eye is going.
    /// <para>
    /// Nothing is always there: a target exists only for the frames it was drawn in.
    /// </para>
    /// </summary>
    public static class TapTargets
    {
        /// <summary>
        /// Two lists traded back and forth: one is filled by this frame's repaints while the other
        /// holds the last finished layout that `Find` reads.
        /// </summary>
        static List<(Rect rect, TapAction action)> _building = new List<(Rect, TapAction)>();
        static List<(Rect rect, TapAction action)> _ready = new List<(Rect, TapAction)>();
        /// <summary>
        /// Starts well before frame zero, so the first `Add` always swaps, and `Find` sees nothing
        /// until something has been drawn.
        /// </summary>
        static int _buildingFrame = -10;
        static int _readyFrame = -10;

        /// <summary>
        /// Lets the scene's targets be registered and hit with a mouse, without a touch
        /// screen - so a test can point at the UI in the normal build.
        /// </summary>
        public static bool MouseMode { get; set; }

        /// <summary>
        /// Whether targets should be registered at all this frame. `Find` stays safe for
        /// anyone to call either way.
        /// </summary>
        public static bool Accepting => TouchControls.Live || MouseMode;

        public static void Add(Rect rect, TapAction action)
        {
            // Only `Repaint` events register, because OnGUI runs once per event and layout or
            // input passes would add every target again.
            if (!Accepting || Event.current == null || Event.current.type != EventType.Repaint) return;
            if (!TouchControls.Live) LightUnderPointer(rect, action);
            var frame = Time.frameCount;
            if (frame != _buildingFrame)
            {
                // Two things can repaint in one frame - the world UI under a panel, a
                // shortcut strip on top - so the set is only swapped once per frame.
                (_building, _ready) = (_ready, _building);
                _readyFrame = _buildingFrame;
                _building.Clear();
                _buildingFrame = frame;
            }
            // Rects are stored in screen space: both corners go through the current GUI matrix, so
            // a scaled or offset panel still hits where it was drawn.
            var from = GUI.matrix.MultiplyPoint3x4(new Vector3(rect.xMin, rect.yMin, 0));
            var until = GUI.matrix.MultiplyPoint3x4(new Vector3(rect.xMax, rect.yMax, 0));
            _building.Add((Rect.MinMaxRect(from.x, from.y, until.x, until.y), action));
        }

        // Every arrival is a `Repaint` - so the light is drawn with the target. Nothing here stays
        // lit between frames.
        static Texture2D _glow;

        static void LightUnderPointer(Rect rect, TapAction action)
        {
            // Only the targets you aim for: a map point or a whole-screen catch has no "under it".
            if (action.MapPoint || !rect.Contains(Event.current.mousePosition)) return;
            var size = GUI.matrix.MultiplyVector(new Vector3(rect.width, rect.height, 0f));
            // A target covering more than a fifth of the screen counts as a backdrop and gets no
            // glow. On 1920x1080 that is above about 414,720 square pixels.
            if (Mathf.Abs(size.x * size.y) > Screen.width * Screen.height * 0.2f) return;
            if (_glow == null)
            {
                _glow = new Texture2D(1, 1) { hideFlags = HideFlags.HideAndDontSave };
                _glow.SetPixel(0, 0, Color.white);
                _glow.Apply();
            }
            var area = GUI.color;
            // A faint white wash at 16% alpha; the caller's tint is put back afterwards so later
            // GUI draws keep their colour.
            GUI.color = new Color(1, 1, 1, 0.16f);
            GUI.DrawTexture(rect, _glow);
            GUI.color = area;
        }

        /// <summary>
        /// The action, from the READY set: the layout that was just repainted. Targets
        /// stay reachable for two frames after they were registered, never longer.
        /// </summary>
        public static bool Find(float x, float y, out TapAction action)
        {
            var frame = Time.frameCount;
            // If a repaint already ran this frame, `_building` is still being filled - use the
            // previous set.
            var targets = _buildingFrame == frame ? _ready : _building;
            // The frame the chosen set was built on. Anything older than two frames counts as
            // stale, so a layout that stopped drawing can't keep catching taps.
            var builtOn = _buildingFrame == frame ? _readyFrame : _buildingFrame;
            action = default;
            if (builtOn < frame - 2) return false;
            // Searched from the end, so the last-drawn target (the one on top) wins where targets
            // overlap.
            for (var i = targets.Count - 1; i >= 0; i--)
                if (targets[i].rect.Contains(new Vector2(x, y)))
                {
                    action = targets[i].action;
                    return true;
                }
            return false;
        }
    }
}
