// Stand-in for the Unity engine: the player's side of input. The player (stubs/UnityPlayer)
// presses keys, moves the mouse, clicks, taps and moves pad sticks through this class; each
// change is queued as an input event (and, for the mouse and touch, as an IMGUI event) and
// takes effect at the start of the next frame.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;

namespace UnityStandIn
{
    public static class InputFeed
    {
        static readonly HashSet<Key> s_Held = new HashSet<Key>();
        static readonly Dictionary<Gamepad, GamepadState> s_Pads = new Dictionary<Gamepad, GamepadState>();
        static Vector2 s_Mouse;
        static int s_Buttons;

        static Keyboard Keys => Keyboard.current ?? InputSystem.First<Keyboard>() ?? InputSystem.AddDevice<Keyboard>("Keyboard");
        static Mouse Pointer => Mouse.current ?? InputSystem.First<Mouse>() ?? InputSystem.AddDevice<Mouse>("Mouse");

        /// <summary>Holds a key down (true) or lets it go (false).</summary>
        public static void SetKey(Key key, bool down)
        {
            if (down) s_Held.Add(key); else s_Held.Remove(key);
            InputSystem.QueueStateEvent(Keys, new KeyboardState(new List<Key>(s_Held).ToArray()));
        }

        /// <summary>Types text: each character reaches Keyboard.onTextInput.</summary>
        public static void Type(string text)
        {
            foreach (char c in text) InputSystem.QueueTextEvent(Keys, c);
        }

        /// <summary>The pad with this index, added when there is none yet.</summary>
        public static Gamepad Pad(int index)
        {
            while (Gamepad.all.Count <= index) InputSystem.AddDevice<Gamepad>("Gamepad" + (Gamepad.all.Count + 1));
            return Gamepad.all[index];
        }

        public static void SetPadButton(int pad, GamepadButton button, bool down) =>
            Change(Pad(pad), s => s.WithButton(button, down));

        public static void SetStick(int pad, bool left, Vector2 value) =>
            Change(Pad(pad), s => { if (left) s.leftStick = value; else s.rightStick = value; return s; });

        static void Change(Gamepad pad, System.Func<GamepadState, GamepadState> change)
        {
            s_Pads.TryGetValue(pad, out GamepadState state);
            state = change(state);
            s_Pads[pad] = state;
            InputSystem.QueueStateEvent(pad, state);
        }

        /// <summary>Moves the mouse to a screen point (pixels, origin top left as the GUI counts).</summary>
        public static void MoveMouse(float x, float y)
        {
            Vector2 before = s_Mouse;
            s_Mouse = new Vector2(x, y);
            QueueMouse(Vector2.zero);
            Gui.QueueEvent((s_Buttons & 1) != 0 ? EventType.MouseDrag : EventType.MouseMove, s_Mouse, 0, s_Mouse - before);
        }

        /// <summary>Presses (true) or lets go of a mouse button: 0 left, 1 right, 2 middle.</summary>
        public static void SetMouseButton(int button, bool down)
        {
            if (down) s_Buttons |= 1 << button; else s_Buttons &= ~(1 << button);
            QueueMouse(Vector2.zero);
            Gui.QueueEvent(down ? EventType.MouseDown : EventType.MouseUp, s_Mouse, button);
        }

        /// <summary>Turns the scroll wheel (120 a notch, up positive) for one frame.</summary>
        public static void Scroll(float amount)
        {
            QueueMouse(new Vector2(0f, amount));
            Gui.QueueEvent(EventType.ScrollWheel, s_Mouse, 0, new Vector2(0f, -amount / 40f));
        }

        static void QueueMouse(Vector2 scroll) =>
            InputSystem.QueueInput(Pointer, new MouseInput { Position = new Vector2(s_Mouse.x, Settings.ScreenHeight - s_Mouse.y), Buttons = s_Buttons, Scroll = scroll });

        /// <summary>Puts a finger down, moves it or lifts it (screen pixels, origin top left).</summary>
        public static void Touch(int finger, float x, float y, bool down)
        {
            Touchscreen screen = Touchscreen.current ?? InputSystem.AddDevice<Touchscreen>("Touchscreen");
            InputSystem.QueueInput(screen, new TouchInput { Slot = finger, Id = finger + 1, Position = new Vector2(x, Settings.ScreenHeight - y), Down = down });
            if (finger == 0) Gui.QueueEvent(down ? EventType.TouchDown : EventType.TouchUp, new Vector2(x, y));
        }
    }
}
