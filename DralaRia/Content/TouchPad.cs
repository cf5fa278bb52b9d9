/*
 * Turns finger positions into stick movement, look motion, button presses, taps and drags, one
 * frame at a time. Each frame the caller runs BeginFrame, then Touch for every finger still down,
 * then EndFrame, and only then reads the results. BeginFrame lays out the button spots and clears
 * last frame's outputs. Touch gives a new finger its job from where it lands and adds up look
 * motion. EndFrame treats any finger not touched this frame as lifted, and derives the stick from
 * a stick finger still down.
 */
using System;
using System.Collections.Generic;

namespace DralaRia.Content
{
    /// <summary>
    /// Touch controls. Each finger on the screen does one of three things: it works the <b>stick</b> (movement),
    /// it drags to look around, or it presses one of <b>the buttons</b> that are laid out each frame.
    /// A finger that lifts without moving counts as a tap; one that moved counts as a drag.
    /// </summary>
    public sealed class TouchPad
    {
        /// <summary>
        /// Stick deflection, in stick radii, at or past which Run is set; the move vector itself is
        /// capped at length 1.
        /// </summary>
        public const float RunBeyond = 1.25f;
        /// <summary>
        /// Fraction of Unit a finger may stray from where it landed and still count as a tap; with
        /// a Unit of 1000 that is 35.
        /// </summary>
        public const float TapSlop = 0.035f;

        enum Job { Stick, Look, Button }
        /// <summary>
        /// Start is where the finger landed and Last its position at the previous Touch; once Moved
        /// is set it stays set until the finger lifts, and Job never changes.
        /// </summary>
        sealed class Finger { public Job Job; public TouchButton Button; public float StartX, StartY, X, Y, LastX, LastY; public bool Seen, Moved; }

        readonly Dictionary<int, Finger> _fingers = new Dictionary<int, Finger>();
        readonly List<TouchButtonSpot> _spots = new List<TouchButtonSpot>();
        readonly HashSet<TouchButton> _pressed = new HashSet<TouchButton>();
        readonly List<int> _gone = new List<int>();
        readonly List<(float X, float Y)> _taps = new List<(float, float)>();
        readonly List<(float X0, float Y0, float X, float Y)> _drags = new List<(float, float, float, float)>();

        public float Width { get; private set; }
        public float Height { get; private set; }
        /// <summary>
        /// The shorter window side, so the layout scales with it: a 1920 by 1080 window gives 1080
        /// and a stick radius of 129.6.
        /// </summary>
        public float Unit => Math.Min(Width, Height);
        public float StickRadius => Unit * 0.12f;
        public (float X, float Y) StickHome => (Unit * 0.22f, Height - Unit * 0.24f);
        public bool StickHeld { get; private set; }
        public bool StickMoved { get; private set; }
        public bool InMenu { get; private set; }
        public IReadOnlyList<(float X, float Y)> Taps => _taps;
        public IReadOnlyList<(float X0, float Y0, float X, float Y)> Drags => _drags;
        public float StickX { get; private set; }
        public float StickY { get; private set; }
        public float KnobX { get; private set; }
        public float KnobY { get; private set; }

        public float MoveX { get; private set; }
        public float MoveY { get; private set; }
        public bool Run { get; private set; }
        public float LookX { get; private set; }
        public float LookY { get; private set; }
        public IReadOnlyList<TouchButtonSpot> Spots => _spots;

        /// <summary>Layout for this frame; the game must draw its HUD at the same window size.</summary>
        public void BeginFrame(float width, float height, bool mapOpen, bool inMenu = false)
        {
            Width = Math.Max(1f, width);
            Height = Math.Max(1f, height);
            // An open map wins over the menu, so Layout never sees both set.
            InMenu = inMenu && !mapOpen;
            Layout(mapOpen);
            _pressed.Clear();
            _taps.Clear();
            _drags.Clear();
            LookX = LookY = 0f;
            // Any finger that Touch does not report before EndFrame is taken as lifted.
            foreach (var f in _fingers.Values) f.Seen = false;
        }

        public void Touch(int id, float x, float y)
        {
            if (!_fingers.TryGetValue(id, out var f))
            {
                f = new Finger { StartX = x, StartY = y, X = x, Y = y, LastX = x, LastY = y };
                var spot = SpotAt(x, y);
                if (spot.HasValue)
                {
                    f.Job = Job.Button;
                    f.Button = spot.Value;
                    _pressed.Add(spot.Value);
                }
                else f.Job = InMenu || (x < Width * 0.45f && y > Height * 0.3f) ? Job.Stick : Job.Look;
                _fingers[id] = f;
            }
            // A new finger has Last equal to its landing point, so its first frame adds no look
            // motion.
            f.LastX = f.X;
            f.LastY = f.Y;
            f.X = x;
            f.Y = y;
            f.Seen = true;
            float slop = Unit * TapSlop;
            // Squared distances are compared, so no square root is needed.
            if ((x - f.StartX) * (x - f.StartX) + (y - f.StartY) * (y - f.StartY) > slop * slop) f.Moved = true;
            if (f.Job == Job.Look)
            {
                LookX += f.X - f.LastX;
                // Screen y grows downward, so the sign is flipped to make dragging up look up.
                LookY -= f.Y - f.LastY;
            }
        }

        public void EndFrame()
        {
            _gone.Clear();
            // Lifted ids are gathered first because removing from the dictionary while enumerating
            // it would throw.
            foreach (var kv in _fingers)
                if (!kv.Value.Seen) _gone.Add(kv.Key);
            foreach (var id in _gone)
            {
                var f = _fingers[id];
                // Button fingers never yield taps or drags.
                if (f.Job != Job.Button && !f.Moved) _taps.Add((f.StartX, f.StartY));
                else if (f.Job != Job.Button) _drags.Add((f.StartX, f.StartY, f.X, f.Y));
                _fingers.Remove(id);
            }
            StickHeld = StickMoved = false;
            MoveX = MoveY = 0f;
            Run = false;
            foreach (var f in _fingers.Values)
            {
                // Only the first stick finger enumerated drives movement; the break skips any
                // others.
                if (f.Job != Job.Stick) continue;
                StickHeld = true;
                StickMoved = f.Moved;
                StickX = f.StartX;
                StickY = f.StartY;
                var (sx, sy, run) = Stick(f.StartX, f.StartY, f.X, f.Y, StickRadius);
                MoveX = sx;
                MoveY = sy;
                Run = run;
                // The knob points the stick's way and never leaves the ring.
                float len = (float)Math.Sqrt(sx * sx + sy * sy);
                float clamped = Math.Min(1f, len);
                KnobX = StickX + (len > 0f ? sx / len * clamped : 0f) * StickRadius;
                // Minus because the stick's y is positive upward while screen y grows downward.
                KnobY = StickY - (len > 0f ? sy / len * clamped : 0f) * StickRadius;
                break;
            }
        }

        /// <summary>
        /// True only on the frame a finger first lands on the button, since _pressed is cleared in
        /// BeginFrame and filled only for new fingers.
        /// </summary>
        public bool Pressed(TouchButton button) => _pressed.Contains(button);
        public bool Held(TouchButton button)
        {
            // Follows the finger's job, so it stays true even if the finger slides off the button,
            // until it lifts.
            foreach (var f in _fingers.Values)
                if (f.Job == Job.Button && f.Button == button) return true;
            return false;
        }

        /// <summary>True when no finger is on the glass.</summary>
        public bool Idle => _fingers.Count == 0;

        public static (float X, float Y, bool Run) Stick(float startX, float startY, float x, float y, float radius)
        {
            if (radius <= 0f) return (0f, 0f, false);
            float sx = (x - startX) / radius;
            float sy = (startY - y) / radius;
            float len = (float)Math.Sqrt(sx * sx + sy * sy);
            // Dead zone: with radius 100, a 10 unit offset gives length 0.1 and no movement; a 150
            // unit offset to the right gives length 1.5, so Run is set and the vector becomes (1,
            // 0).
            if (len < 0.12f) return (0f, 0f, false);
            bool run = len >= RunBeyond;
            if (len > 1f)
            {
                sx /= len;
                sy /= len;
            }
            return (sx, sy, run);
        }

        TouchButton? SpotAt(float x, float y)
        {
            // The first spot in layout order that contains the point wins.
            foreach (var s in _spots)
                if (s.Hits(x, y)) return s.Button;
            return null;
        }

        void Layout(bool mapOpen)
        {
            _spots.Clear();
            float unit = Unit, w = Width, h = Height;
            // The menu shows only Back and Jump; Jump sits a little closer to the corner and
            // smaller than on the map.
            if (InMenu)
            {
                _spots.Add(new TouchButtonSpot(TouchButton.Back, w - unit * 0.08f, unit * 0.08f, unit * 0.05f));
                _spots.Add(new TouchButtonSpot(TouchButton.Jump, w - unit * 0.09f, h - unit * 0.09f, unit * 0.065f));
                return;
            }
            if (mapOpen)
            {
                _spots.Add(new TouchButtonSpot(TouchButton.Back, w - unit * 0.08f, unit * 0.08f, unit * 0.05f));
                _spots.Add(new TouchButtonSpot(TouchButton.Jump, w - unit * 0.11f, h - unit * 0.12f, unit * 0.075f));
                _spots.Add(new TouchButtonSpot(TouchButton.ZoomIn, w - unit * 0.1f, Height * 0.42f, unit * 0.06f));
                _spots.Add(new TouchButtonSpot(TouchButton.ZoomOut, w - unit * 0.1f, Height * 0.42f + unit * 0.16f, unit * 0.06f));
                return;
            }
            _spots.Add(new TouchButtonSpot(TouchButton.Jump, w - unit * 0.15f, h - unit * 0.16f, unit * 0.085f));
            _spots.Add(new TouchButtonSpot(TouchButton.Use, w - unit * 0.34f, h - unit * 0.11f, unit * 0.07f));
            _spots.Add(new TouchButtonSpot(TouchButton.Grab, w - unit * 0.14f, h - unit * 0.37f, unit * 0.07f));
            _spots.Add(new TouchButtonSpot(TouchButton.Gadget, w - unit * 0.32f, h - unit * 0.3f, unit * 0.055f));
            _spots.Add(new TouchButtonSpot(TouchButton.Crouch, w - unit * 0.5f, h - unit * 0.08f, unit * 0.055f));
            _spots.Add(new TouchButtonSpot(TouchButton.Menu, w - unit * 0.08f, unit * 0.08f, unit * 0.05f));
            _spots.Add(new TouchButtonSpot(TouchButton.Map, w - unit * 0.21f, unit * 0.08f, unit * 0.05f));
            _spots.Add(new TouchButtonSpot(TouchButton.Back, w - unit * 0.34f, unit * 0.08f, unit * 0.05f));
        }
    }
}
