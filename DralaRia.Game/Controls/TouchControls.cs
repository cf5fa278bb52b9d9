using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Game.UI;
using UnityEngine;
using Touch = UnityEngine.InputSystem.Touchscreen;

namespace DralaRia.Game.Controls
{
    /// <summary>
    /// The on-screen stick and buttons on a touch screen. The *controls* are the shared
    /// pad (<see cref="TouchPad"/>) - this is the rendering and the fingertips. Touches
    /// are read in `Update`, before any UI gets to see them.
    /// </summary>
    public sealed class TouchControls : MonoBehaviour
    {
        static TouchControls _instance;

        /// <summary>
        /// The stick is not drawn on this frame or the next.
        /// </summary>
        public static int FollowsFingerFrame { get; set; } = -10;

        readonly TouchPad _pad = new TouchPad();
        int _frame = -1;
        bool _touched;
        Texture2D _disc;
        Texture2D _ring;
        Texture2D _down;
        GUIStyle _label;

        /// <summary>The one instance, created on first use and kept across scenes.</summary>
        public static TouchControls Instance
        {
            get
            {
                // Unity's overloaded null check also treats a destroyed instance as missing, so a
                // new one is made after a scene tears the old one down.
                if (_instance != null) return _instance;
                var go = new GameObject("TouchControls");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<TouchControls>();
                return _instance;
            }
        }

        /// <summary>
        /// Drawn and read - on a mobile platform, and on a desktop once a finger has
        /// landed, until a key is pressed.
        /// </summary>
        public bool Active => Application.isMobilePlatform || _touched;

        /// <summary>Set before `Read` each frame: the pad changes layout on these.</summary>
        public bool MapOpen { get; set; }
        public bool MenuOpen { get; set; }

        /// <summary>
        /// Whether the touch controls exist and are active.
        /// </summary>
        public static bool Live => _instance != null && _instance.Active;

        /// <summary>On a touch screen: the real device, or live touch controls.</summary>
        public static bool OnTouchScreen => Application.isMobilePlatform || Live;

        /// <summary>The *.touch twins: "press" shows "touch", "click" shows "tap" - only on a touch screen.</summary>
        public static string Pick(LocalizationTable text, string key)
            => OnTouchScreen && text.Has($"{key}.touch") ? text.Get($"{key}.touch") : text.Get(key);

        public (float x, float y) StickHome => _pad.StickHome;
        public float StickRadius => _pad.StickRadius;

        /// <summary>Whether the stick shows at rest: not while a menu is open.</summary>
        public bool ShowsResting => !_pad.InMenu;

        public IReadOnlyList<TouchButtonSpot> Spots => _pad.Spots;

        /// <summary>
        /// The pad, after reading the screen's touches - once per frame, callable from
        /// anywhere. Called from `Update` and from the UI in case Update ran late this frame.
        /// </summary>
        public TouchPad Read()
        {
            // Guards against reading twice in one frame: the pad's frame begin and end would run
            // again and press edges would be lost.
            if (_frame == Time.frameCount) return _pad;
            _frame = Time.frameCount;
            _pad.BeginFrame(Screen.width, Screen.height, MapOpen, MenuOpen);
            if (Touch.current is { } touch)
                foreach (var at in touch.touches)
                    // Only touches that are down now or just went down.
                    if (at.press.isPressed || at.press.wasPressedThisFrame)
                    {
                        var position = at.position.ReadValue();
                        // The Input System measures y upward from the bottom, while IMGUI measures
                        // it downward from the top, so y is flipped into GUI space here.
                        _pad.Touch(at.touchId.ReadValue(), position.x, Screen.height - position.y);
                        // Any real touch turns the controls on, even on a desktop, and keeps them
                        // on until a key is pressed.
                        _touched = true;
                    }
            // On a desktop, any key press hands control back from touch.
            if (!Application.isMobilePlatform && UnityEngine.InputSystem.Keyboard.current is { } keys
                && keys.anyKey.wasPressedThisFrame) _touched = false;
            // Closes the pad's frame after every touch for this frame has been fed in.
            _pad.EndFrame();
            return _pad;
        }

        void Update() => Read();

        void OnGUI()
        {
            // Drawn only on `Repaint`; other IMGUI events would draw nothing and cost a pass.
            if (!Active || Event.current.type != EventType.Repaint) return;
            // In front of the other OnGUI layers.
            GUI.depth = -100;
            if (_disc == null) _disc = Circle(128, false);
            if (_ring == null) _ring = Circle(128, true);
            if (_down == null) _down = Chevron(64);
            var area = GUI.matrix;
            // The buttons are laid out in raw screen pixels, so any scaling matrix left by other
            // UI is cleared here and restored at the end.
            GUI.matrix = Matrix4x4.identity;
            var color = GUI.color;
            var r = _pad.StickRadius;
            // In a menu the stick only shows once it has moved.
            if ((!_pad.InMenu || _pad.StickMoved) && Time.frameCount - FollowsFingerFrame > 1)
                DrawStick(r);
            foreach (var spot in _pad.Spots)
            {
                var held = _pad.Held(spot.Button);
                Draw(_disc, spot.X, spot.Y, spot.Radius, Colour(spot.Button, held));
                Draw(_ring, spot.X, spot.Y, spot.Radius, new Color(1f, 1f, 1f, held ? 1f : 0.75f));
                // The HUD's icons on the ring; buttons without one get a text label.
                var icon = spot.Button == TouchButton.Crouch ? _down : Icon(spot.Button);
                if (icon != null)
                {
                    // Centred on the button, a little larger than its radius.
                    var size = spot.Radius * 1.1f;
                    GUI.color = Color.white;
                    GUI.DrawTexture(new Rect(spot.X - size / 2, spot.Y - size / 2, size, size),
                        icon, ScaleMode.ScaleToFit, true);
                }
                else Label(spot);
            }
            GUI.color = color;
            GUI.matrix = area;
        }

        /// <summary>
        /// The stick: at its home while released, under the thumb while held, with the knob
        /// at the thumb's position.
        /// </summary>
        void DrawStick(float r)
        {
            var (cx, cy) = _pad.StickHome;
            var x = _pad.StickHeld ? _pad.StickX : cx;
            var y = _pad.StickHeld ? _pad.StickY : cy;
            // The base sits almost black and darkens while held, so the white ring and knob stand
            // out on bright scenes.
            Draw(_disc, x, y, r, new Color(0f, 0f, 0.05f, _pad.StickHeld ? 0.35f : 0.22f));
            Draw(_ring, x, y, r, new Color(1f, 1f, 1f, _pad.StickHeld ? 0.85f : 0.5f));
            // The knob is 45% of the stick radius and turns amber while running.
            Draw(_disc, _pad.StickHeld ? _pad.KnobX : x, _pad.StickHeld ? _pad.KnobY : y, r * 0.45f,
                _pad.Run ? new Color(1f, 0.78f, 0.2f, 0.95f) : new Color(1f, 1f, 1f, _pad.StickHeld ? 0.9f : 0.55f));
        }

        void Label(TouchButtonSpot spot)
        {
            if (_label == null)
                _label = new GUIStyle { alignment = TextAnchor.MiddleCenter, fontStyle = FontStyle.Bold };
            // The letter's size follows the button: a radius of 40 gives a 44 px font.
            _label.fontSize = Mathf.RoundToInt(spot.Radius * 1.1f);
            _label.normal.textColor = Color.white;
            var text = spot.Button == TouchButton.Jump ? "A"
                : spot.Button == TouchButton.Menu ? "+"
                : spot.Button == TouchButton.ZoomOut ? "-"
                : "";
            // Reset the tint left by the last drawn ring.
            GUI.color = Color.white;
            GUI.Label(new Rect(spot.X - spot.Radius, spot.Y - spot.Radius, spot.Radius * 2,
                spot.Radius * 2), text, _label);
        }

        /// <summary>The HUD's own icons, for the buttons that have one.</summary>
        static Texture2D Icon(TouchButton button) => button switch
        {
            TouchButton.Gadget => HudIcons.Get("sparkle"),
            TouchButton.Grab => HudIcons.Get("hand"),
            TouchButton.Use => HudIcons.Get("lightbulb"),
            TouchButton.Map => HudIcons.Get("compass"),
            TouchButton.Back => HudIcons.Get("exit"),
            TouchButton.Menu => HudIcons.Get("gear"),
            _ => null,
        };

        /// <summary>Most buttons get their own hue - a jade A, an amber, a blue, a purple, a red,
        /// a teal; the rest share a dark navy.</summary>
        static Color Colour(TouchButton button, bool held)
        {
            var shown = held ? 0.85f : 0.5f;
            return button switch
            {
                TouchButton.Jump => new Color(0.20f, 0.70f, 0.30f, shown),
                TouchButton.Gadget => new Color(0.95f, 0.65f, 0.10f, shown),
                TouchButton.Grab => new Color(0.25f, 0.50f, 0.95f, shown),
                TouchButton.Use => new Color(0.70f, 0.35f, 0.90f, shown),
                TouchButton.Back => new Color(0.85f, 0.25f, 0.25f, shown),
                TouchButton.Crouch => new Color(0.20f, 0.60f, 0.65f, shown),
                _ => new Color(0.05f, 0.08f, 0.2f, shown),
            };
        }

        static void Draw(Texture2D texture, float x, float y, float radius, Color colour)
        {
            GUI.color = colour;
            GUI.DrawTexture(new Rect(x - radius, y - radius, radius * 2, radius * 2), texture);
        }

        /// <summary>A chevron icon for the Down button.</summary>
        static Texture2D Chevron(int size)
        {
            // Not saved and hidden, so the textures are never written into a scene; `OnDestroy`
            // frees them.
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false)
            { hideFlags = HideFlags.HideAndDontSave, wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            var pixels = new Color32[size * size];
            // The stroke is 13% of the size: about 8.3 px at 64.
            var stroke = size * 0.13f;
            for (var y = 0; y < size; y++)
                for (var x = 0; x < size; x++)
                {
                    var u = (x + 0.5f) / size - 0.5f;
                    var v = (y + 0.5f) / size;
                    // A V-shaped centre line: 0.32 at the middle column, rising by 0.9 for each
                    // unit of |u|. With v increasing down the rows, the rows at the texture's top
                    // end hold the point.
                    var line = 0.32f + Mathf.Abs(u) * 0.9f;
                    var d = Mathf.Abs(v - line) * size;
                    // Alpha fades over the last pixel of the stroke's half-width, and columns past
                    // |u| = 0.36 are cut off so the arms end square.
                    var f = Mathf.Abs(u) < 0.36f ? Mathf.Clamp01(stroke - d) : 0f;
                    pixels[y * size + x] = new Color32(255, 255, 255, (byte)(f * 255));
                }
            texture.SetPixels32(pixels);
            texture.Apply(false);
            return texture;
        }

        static Texture2D Circle(int size, bool ring)
        {
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false)
            { hideFlags = HideFlags.HideAndDontSave, wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            var pixels = new Color32[size * size];
            var centre = size / 2f;
            for (var y = 0; y < size; y++)
                for (var x = 0; x < size; x++)
                {
                    // Distance from the centre in radius units: 0 at the middle, 1 at the edge.
                    var d = Mathf.Sqrt((x + 0.5f - centre) * (x + 0.5f - centre) + (y + 0.5f - centre) * (y + 0.5f - centre)) / centre;
                    // A soft edge about 1.5 px wide: at size 128 (centre 64) alpha falls from 1 to
                    // 0 between d ≈ 0.977 and d = 1.
                    var f = Mathf.Clamp01((1f - d) * centre / 1.5f);
                    // The ring keeps only the outer band past 86% of the radius, faded in over the
                    // same 1.5 px.
                    if (ring) f *= Mathf.Clamp01((d - 0.86f) * centre / 1.5f);
                    pixels[y * size + x] = new Color32(255, 255, 255, (byte)(f * 255));
                }
            texture.SetPixels32(pixels);
            texture.Apply(false);
            return texture;
        }

        void OnDestroy()
        {
            if (_disc != null) Destroy(_disc);
            if (_ring != null) Destroy(_ring);
            if (_down != null) Destroy(_down);
            // Clears the static only when it points at this object, so destroying a stray copy
            // leaves the live one in place.
            if (_instance == this) _instance = null;
        }
    }
}
