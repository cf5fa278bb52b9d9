// Stand-in for the Unity engine: the Input System's devices and controls. A device's state
// changes only when the player (UnityStandIn.InputFeed) or the game's own AutoTour queues an
// event; queued events are applied at the start of the next frame, which is when
// wasPressedThisFrame / wasReleasedThisFrame are true.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem
{
    public enum Key { None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0, LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock, NumLock, PrintScreen, ScrollLock, Pause, NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals, Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12 }

    public abstract class InputControl
    {
        internal InputDevice m_Device;
        internal string m_Name;

        public string name => m_Name;
        /// <summary>
        /// The display name is the same string as name here, whereas Unity gives a readable label
        /// such as "Left Shift" for the control named "leftShift".
        /// </summary>
        public string displayName => m_Name;
        public InputDevice device => m_Device;

        internal void Init(InputDevice device, string controlName)
        {
            m_Device = device;
            m_Name = controlName;
        }
    }

    public abstract class InputControl<TValue> : InputControl
    {
        public abstract TValue ReadValue();
    }

    public abstract class InputDevice : InputControl
    {
        static int s_NextId = 1;

        internal bool m_Added;
        public int deviceId { get; } = s_NextId++;
        public bool added => m_Added;

        public void MakeCurrent() => OnMakeCurrent();
        internal abstract void OnMakeCurrent();
        internal abstract void Apply(object state);
    }

    public readonly struct ReadOnlyArray<TValue> : IEnumerable<TValue>
    {
        readonly TValue[] m_Array;

        internal ReadOnlyArray(TValue[] array) { m_Array = array; }

        public int Count => m_Array?.Length ?? 0;
        public TValue this[int index] => m_Array[index];

        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(m_Array ?? new TValue[0])).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Keyboard : InputDevice
    {
        readonly Dictionary<Key, ButtonControl> m_Keys = new Dictionary<Key, ButtonControl>();
        readonly ButtonControl m_AnyKey = new ButtonControl();

        public Keyboard()
        {
            m_AnyKey.Init(this, "anyKey");
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                if (key == UnityEngine.InputSystem.Key.None) continue;
                var control = new ButtonControl();
                // Keys take their enum name, so Key.A is named "A" and Key.LeftShift "LeftShift";
                // Unity names keyboard controls in camel case, as "a" and "leftShift".
                control.Init(this, key.ToString());
                m_Keys[key] = control;
            }
        }

        static Keyboard s_Current;
        public static Keyboard current { get { InputSystem.Start(); return s_Current; } private set => s_Current = value; }

        public event Action<char> onTextInput;

        internal ButtonControl KeyOf(Key key) => m_Keys[key];

        public ButtonControl anyKey => m_AnyKey;
        public ButtonControl aKey => KeyOf(Key.A);
        public ButtonControl backspaceKey => KeyOf(Key.Backspace);
        public ButtonControl cKey => KeyOf(Key.C);
        public ButtonControl dKey => KeyOf(Key.D);
        public ButtonControl digit0Key => KeyOf(Key.Digit0);
        public ButtonControl digit1Key => KeyOf(Key.Digit1);
        public ButtonControl digit2Key => KeyOf(Key.Digit2);
        public ButtonControl digit3Key => KeyOf(Key.Digit3);
        public ButtonControl digit4Key => KeyOf(Key.Digit4);
        public ButtonControl digit5Key => KeyOf(Key.Digit5);
        public ButtonControl digit6Key => KeyOf(Key.Digit6);
        public ButtonControl digit7Key => KeyOf(Key.Digit7);
        public ButtonControl digit8Key => KeyOf(Key.Digit8);
        public ButtonControl digit9Key => KeyOf(Key.Digit9);
        public ButtonControl downArrowKey => KeyOf(Key.DownArrow);
        public ButtonControl eKey => KeyOf(Key.E);
        public ButtonControl enterKey => KeyOf(Key.Enter);
        public ButtonControl equalsKey => KeyOf(Key.Equals);
        public ButtonControl escapeKey => KeyOf(Key.Escape);
        public ButtonControl f10Key => KeyOf(Key.F10);
        public ButtonControl f1Key => KeyOf(Key.F1);
        public ButtonControl f7Key => KeyOf(Key.F7);
        public ButtonControl f8Key => KeyOf(Key.F8);
        public ButtonControl f9Key => KeyOf(Key.F9);
        public ButtonControl fKey => KeyOf(Key.F);
        public ButtonControl hKey => KeyOf(Key.H);
        public ButtonControl leftArrowKey => KeyOf(Key.LeftArrow);
        public ButtonControl leftCtrlKey => KeyOf(Key.LeftCtrl);
        public ButtonControl leftShiftKey => KeyOf(Key.LeftShift);
        public ButtonControl mKey => KeyOf(Key.M);
        public ButtonControl minusKey => KeyOf(Key.Minus);
        public ButtonControl numpad0Key => KeyOf(Key.Numpad0);
        public ButtonControl numpad1Key => KeyOf(Key.Numpad1);
        public ButtonControl numpad2Key => KeyOf(Key.Numpad2);
        public ButtonControl numpad3Key => KeyOf(Key.Numpad3);
        public ButtonControl numpad4Key => KeyOf(Key.Numpad4);
        public ButtonControl numpad5Key => KeyOf(Key.Numpad5);
        public ButtonControl numpad6Key => KeyOf(Key.Numpad6);
        public ButtonControl numpad7Key => KeyOf(Key.Numpad7);
        public ButtonControl numpad8Key => KeyOf(Key.Numpad8);
        public ButtonControl numpad9Key => KeyOf(Key.Numpad9);
        public ButtonControl numpadEnterKey => KeyOf(Key.NumpadEnter);
        public ButtonControl numpadMinusKey => KeyOf(Key.NumpadMinus);
        public ButtonControl numpadPlusKey => KeyOf(Key.NumpadPlus);
        public ButtonControl qKey => KeyOf(Key.Q);
        public ButtonControl rightArrowKey => KeyOf(Key.RightArrow);
        public ButtonControl sKey => KeyOf(Key.S);
        public ButtonControl spaceKey => KeyOf(Key.Space);
        public ButtonControl tabKey => KeyOf(Key.Tab);
        public ButtonControl upArrowKey => KeyOf(Key.UpArrow);
        public ButtonControl wKey => KeyOf(Key.W);

        internal override void OnMakeCurrent() => current = this;

        internal override void Apply(object state)
        {
            switch (state)
            {
                case KeyboardState keys:
                    bool any = false;
                    foreach (var pair in m_Keys)
                    {
                        bool down = keys.IsKeyDown(pair.Key);
                        pair.Value.Set(down ? 1f : 0f);
                        any |= down;
                    }
                    m_AnyKey.Set(any ? 1f : 0f);
                    break;
                case char c:
                    onTextInput?.Invoke(c);
                    break;
            }
        }

        /// <summary>A removed current keyboard hands over to one still there (as pads do), so typing on it reaches Keyboard.current again.</summary>
        internal static void Forget(Keyboard k)
        {
            // Unity sets Keyboard.current to null when the current keyboard is removed; this stub
            // passes it to the first keyboard still added, or null when none is left.
            if (current == k) current = InputSystem.First<Keyboard>();
        }
    }

    public abstract class Pointer : InputDevice
    {
        readonly Vector2Control m_Position = new Vector2Control();
        readonly Vector2Control m_Delta = new Vector2Control();

        protected Pointer()
        {
            m_Position.Init(this, "position");
            m_Delta.Init(this, "delta");
        }

        /// <summary>Screen pixels, origin bottom left.</summary>
        public Vector2Control position => m_Position;
        public Vector2Control delta => m_Delta;
    }

    public class Mouse : Pointer
    {
        readonly ButtonControl m_Left = new ButtonControl(), m_Right = new ButtonControl(), m_Middle = new ButtonControl();
        readonly Vector2Control m_Scroll = new Vector2Control();

        public Mouse()
        {
            m_Left.Init(this, "leftButton");
            m_Right.Init(this, "rightButton");
            m_Middle.Init(this, "middleButton");
            m_Scroll.Init(this, "scroll");
        }

        static Mouse s_Current;
        public static Mouse current { get { InputSystem.Start(); return s_Current; } private set => s_Current = value; }

        public ButtonControl leftButton => m_Left;
        public ButtonControl rightButton => m_Right;
        public Vector2Control scroll => m_Scroll;

        internal override void OnMakeCurrent() => current = this;

        internal override void Apply(object state)
        {
            if (!(state is MouseInput m)) return;
            delta.Set(m.Position - position.ReadValue());
            position.Set(m.Position);
            m_Left.Set((m.Buttons & 1) != 0 ? 1f : 0f);
            m_Right.Set((m.Buttons & 2) != 0 ? 1f : 0f);
            m_Middle.Set((m.Buttons & 4) != 0 ? 1f : 0f);
            m_Scroll.Set(m.Scroll);
        }

        internal static void Forget(Mouse m)
        {
            if (current == m) current = null;
        }
    }

    /// <summary>The state the stand-in queues for a mouse: position, buttons (bit 0 left, 1 right, 2 middle) and this frame's scroll.</summary>
    internal struct MouseInput
    {
        public Vector2 Position;
        public int Buttons;
        public Vector2 Scroll;
    }

    public class Touchscreen : Pointer
    {
        readonly TouchControl[] m_Touches = new TouchControl[10];

        public Touchscreen()
        {
            for (int i = 0; i < m_Touches.Length; i++)
            {
                m_Touches[i] = new TouchControl();
                m_Touches[i].Setup(this, i);
            }
        }

        static Touchscreen s_Current;
        public static Touchscreen current { get { InputSystem.Start(); return s_Current; } private set => s_Current = value; }

        public ReadOnlyArray<TouchControl> touches => new ReadOnlyArray<TouchControl>(m_Touches);

        internal override void OnMakeCurrent() => current = this;

        internal override void Apply(object state)
        {
            if (!(state is TouchInput t) || t.Slot < 0 || t.Slot >= m_Touches.Length) return;
            m_Touches[t.Slot].Set(t.Id, t.Position, t.Down);
            if (t.Slot == 0) position.Set(t.Position);
        }

        internal static void Forget(Touchscreen t)
        {
            if (current == t) current = null;
        }
    }

    internal struct TouchInput
    {
        public int Slot;
        public int Id;
        public Vector2 Position;
        public bool Down;
    }

    public class Gamepad : InputDevice
    {
        static readonly List<Gamepad> s_All = new List<Gamepad>();

        readonly Dictionary<GamepadButton, ButtonControl> m_Buttons = new Dictionary<GamepadButton, ButtonControl>();
        readonly StickControl m_LeftStick = new StickControl(), m_RightStick = new StickControl();
        readonly DpadControl m_Dpad = new DpadControl();

        public Gamepad()
        {
            m_LeftStick.Init(this, "leftStick");
            m_RightStick.Init(this, "rightStick");
            m_Dpad.Setup(this);
            foreach (GamepadButton b in Enum.GetValues(typeof(GamepadButton)))
            {
                if (m_Buttons.ContainsKey(b)) continue;
                ButtonControl control;
                switch (b)
                {
                    case GamepadButton.DpadUp: control = m_Dpad.up; break;
                    case GamepadButton.DpadDown: control = m_Dpad.down; break;
                    case GamepadButton.DpadLeft: control = m_Dpad.left; break;
                    case GamepadButton.DpadRight: control = m_Dpad.right; break;
                    // Buttons outside the dpad take their GamepadButton name, such as "South" or
                    // "LeftShoulder", where Unity names them "buttonSouth" and "leftShoulder".
                    default: control = new ButtonControl(); control.Init(this, b.ToString()); break;
                }
                m_Buttons[b] = control;
            }
        }

        static Gamepad s_Current;
        public static Gamepad current { get { InputSystem.Start(); return s_Current; } private set => s_Current = value; }
        public static ReadOnlyArray<Gamepad> all { get { InputSystem.Start(); return new ReadOnlyArray<Gamepad>(s_All.ToArray()); } }

        public ButtonControl this[GamepadButton button] => m_Buttons[button];

        public ButtonControl buttonSouth => m_Buttons[GamepadButton.South];
        public ButtonControl buttonEast => m_Buttons[GamepadButton.East];
        public ButtonControl buttonNorth => m_Buttons[GamepadButton.North];
        public ButtonControl buttonWest => m_Buttons[GamepadButton.West];
        public ButtonControl startButton => m_Buttons[GamepadButton.Start];
        public ButtonControl selectButton => m_Buttons[GamepadButton.Select];
        public ButtonControl leftShoulder => m_Buttons[GamepadButton.LeftShoulder];
        public ButtonControl rightShoulder => m_Buttons[GamepadButton.RightShoulder];
        public ButtonControl leftTrigger => m_Buttons[GamepadButton.LeftTrigger];
        public ButtonControl rightTrigger => m_Buttons[GamepadButton.RightTrigger];
        public StickControl leftStick => m_LeftStick;
        public StickControl rightStick => m_RightStick;
        public DpadControl dpad => m_Dpad;

        /// <summary>There is no motor to turn; the speeds are kept.</summary>
        public void SetMotorSpeeds(float lowFrequency, float highFrequency)
        {
            m_Motors = new Vector2(lowFrequency, highFrequency);
        }
        Vector2 m_Motors;

        internal override void OnMakeCurrent() => current = this;

        internal override void Apply(object state)
        {
            if (!(state is GamepadState s)) return;
            foreach (var pair in m_Buttons)
            {
                if (pair.Key == GamepadButton.LeftTrigger) pair.Value.Set(s.leftTrigger);
                else if (pair.Key == GamepadButton.RightTrigger) pair.Value.Set(s.rightTrigger);
                else pair.Value.Set((s.buttons & (1u << (int)pair.Key)) != 0 ? 1f : 0f);
            }
            m_LeftStick.Set(s.leftStick);
            m_RightStick.Set(s.rightStick);
            m_Dpad.Refresh();
        }

        internal static void Track(Gamepad pad, bool added)
        {
            if (added) { if (!s_All.Contains(pad)) s_All.Add(pad); }
            else
            {
                s_All.Remove(pad);
                // On removing the current pad, Unity sets Gamepad.current to null; this stub falls
                // back to the first pad still tracked, or to null when the list is empty.
                if (current == pad) current = s_All.Count > 0 ? s_All[0] : null;
            }
        }
    }

    public class InputSettings
    {
        public enum BackgroundBehavior { ResetAndDisableNonBackgroundDevices = 0, ResetAndDisableAllDevices = 1, IgnoreFocus = 2 }
        public enum EditorInputBehaviorInPlayMode { PointersAndKeyboardsRespectGameViewFocus = 0, AllDevicesRespectGameViewFocus = 1, AllDeviceInputAlwaysGoesToGameView = 2 }

        /// <summary>
        /// Both settings are only stored, and nothing in this stub reads them, while in Unity
        /// backgroundBehavior decides which devices are reset or disabled when the application
        /// loses focus.
        /// </summary>
        public BackgroundBehavior backgroundBehavior { get; set; }
        public EditorInputBehaviorInPlayMode editorInputBehaviorInPlayMode { get; set; }
    }

    public static class InputSystem
    {
        static readonly List<InputDevice> s_Devices = new List<InputDevice>();
        static readonly List<(InputDevice device, object state)> s_Queue = new List<(InputDevice, object)>();
        static int s_Frame;

        public static InputSettings settings { get; } = new InputSettings();

        internal static int Frame => s_Frame;

        public static TDevice AddDevice<TDevice>(string name = null) where TDevice : InputDevice
        {
            var device = (TDevice)Activator.CreateInstance(typeof(TDevice));
            device.Init(device, name ?? typeof(TDevice).Name);
            Add(device);
            return device;
        }

        internal static void Add(InputDevice device)
        {
            device.m_Added = true;
            s_Devices.Add(device);
            if (device is Gamepad pad) Gamepad.Track(pad, true);
            bool hasCurrent = device is Keyboard ? Keyboard.current != null : device is Mouse ? Mouse.current != null
                : device is Touchscreen ? Touchscreen.current != null : Gamepad.current != null;
            // A device is made current here only when its kind has no current device yet, and the
            // input later applied by BeginFrame never changes which device is current; Unity makes
            // a device current both when it is added and whenever input arrives on it.
            if (!hasCurrent) device.MakeCurrent();
        }

        public static void RemoveDevice(InputDevice device)
        {
            if (device == null || !device.m_Added) return;
            device.m_Added = false;
            s_Devices.Remove(device);
            switch (device)
            {
                case Gamepad pad: Gamepad.Track(pad, false); break;
                case Keyboard k: Keyboard.Forget(k); break;
                case Mouse m: Mouse.Forget(m); break;
                case Touchscreen t: Touchscreen.Forget(t); break;
            }
        }

        /// <summary>Queues the whole state of the device; it takes effect at the start of the next frame.</summary>
        public static void QueueStateEvent<TState>(InputDevice device, TState state, double time = -1) where TState : struct
        {
            // The time argument is dropped and every event is applied in queue order, while Unity
            // stamps the event with that time and takes a negative value to mean the current time.
            lock (s_Queue) s_Queue.Add((device, state));
        }

        /// <summary>Queues a typed character; Keyboard.onTextInput raises it at the start of the next frame.</summary>
        public static void QueueTextEvent(InputDevice device, char character, double time = -1)
        {
            lock (s_Queue) s_Queue.Add((device, character));
        }

        internal static void QueueInput(InputDevice device, object state)
        {
            lock (s_Queue) s_Queue.Add((device, state));
        }

        /// <summary>Applies the queued events; presses and releases in them count for this frame.</summary>
        internal static void BeginFrame()
        {
            s_Frame++;
            List<(InputDevice device, object state)> events;
            lock (s_Queue)
            {
                events = new List<(InputDevice, object)>(s_Queue);
                s_Queue.Clear();
            }
            foreach (var device in s_Devices)
                if (device is Pointer pointer) pointer.delta.Set(Vector2.zero);
            foreach (var device in s_Devices)
                if (device is Mouse mouse) mouse.scroll.Set(Vector2.zero);
            foreach (var (device, state) in events)
                if (device != null && device.m_Added) device.Apply(state);
        }

        internal static void EndFrame() { }

        /// <summary>A desktop has a keyboard and a mouse from the start.</summary>
        static InputSystem()
        {
            AddDevice<Keyboard>("Keyboard");
            AddDevice<Mouse>("Mouse");
        }

        /// <summary>Makes sure the desktop's keyboard and mouse are there (the static constructor adds them).</summary>
        internal static void Start() { }

        internal static T First<T>() where T : InputDevice
        {
            foreach (var d in s_Devices) if (d is T t) return t;
            return null;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal float m_Value;
        public override float ReadValue() => m_Value;
    }

    public class ButtonControl : AxisControl
    {
        const float PressPoint = 0.5f;
        int m_PressedFrame = -1, m_ReleasedFrame = -1;

        public bool isPressed => m_Value >= PressPoint;
        public bool wasPressedThisFrame => m_PressedFrame == InputSystem.Frame;
        public bool wasReleasedThisFrame => m_ReleasedFrame == InputSystem.Frame;

        internal void Set(float value)
        {
            bool was = isPressed;
            m_Value = value;
            if (!was && isPressed) m_PressedFrame = InputSystem.Frame;
            if (was && !isPressed) m_ReleasedFrame = InputSystem.Frame;
        }
    }

    public class IntegerControl : InputControl<int>
    {
        internal int m_Value;
        public override int ReadValue() => m_Value;
    }

    public class Vector2Control : InputControl<Vector2>
    {
        Vector2 m_Value;
        public override Vector2 ReadValue() => m_Value;
        internal void Set(Vector2 value) => m_Value = value;
    }

    public class StickControl : Vector2Control { }

    public class DpadControl : Vector2Control
    {
        readonly ButtonControl m_Up = new ButtonControl(), m_Down = new ButtonControl(), m_Left = new ButtonControl(), m_Right = new ButtonControl();

        public ButtonControl up => m_Up;
        public ButtonControl down => m_Down;
        public ButtonControl left => m_Left;
        public ButtonControl right => m_Right;

        internal void Setup(InputDevice device)
        {
            Init(device, "dpad");
            m_Up.Init(device, "up");
            m_Down.Init(device, "down");
            m_Left.Init(device, "left");
            m_Right.Init(device, "right");
        }

        internal void Refresh() =>
            Set(new Vector2((m_Right.isPressed ? 1f : 0f) - (m_Left.isPressed ? 1f : 0f), (m_Up.isPressed ? 1f : 0f) - (m_Down.isPressed ? 1f : 0f)));
    }

    public class TouchControl : InputControl<Vector2>
    {
        readonly ButtonControl m_Press = new ButtonControl();
        readonly Vector2Control m_Position = new Vector2Control();
        readonly IntegerControl m_TouchId = new IntegerControl();

        public ButtonControl press => m_Press;
        public Vector2Control position => m_Position;
        public IntegerControl touchId => m_TouchId;

        public override Vector2 ReadValue() => m_Position.ReadValue();

        internal void Setup(InputDevice device, int slot)
        {
            Init(device, "touch" + slot);
            m_Press.Init(device, "press");
            m_Position.Init(device, "position");
            m_TouchId.Init(device, "touchId");
        }

        internal void Set(int id, Vector2 position, bool down)
        {
            m_TouchId.m_Value = id;
            m_Position.Set(position);
            m_Press.Set(down ? 1f : 0f);
        }
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public enum GamepadButton
    {
        DpadUp = 0, DpadDown = 1, DpadLeft = 2, DpadRight = 3, North = 4, East = 5, South = 6, West = 7,
        LeftStick = 8, RightStick = 9, LeftShoulder = 10, RightShoulder = 11, Start = 12, Select = 13,
        LeftTrigger = 32, RightTrigger = 33,
    }

    public struct GamepadState
    {
        public uint buttons;
        public Vector2 leftStick;
        public Vector2 rightStick;
        public float leftTrigger;
        public float rightTrigger;

        public GamepadState WithButton(GamepadButton button, bool value = true)
        {
            if (button == GamepadButton.LeftTrigger) leftTrigger = value ? 1f : 0f;
            else if (button == GamepadButton.RightTrigger) rightTrigger = value ? 1f : 0f;
            else if (value) buttons |= 1u << (int)button;
            else buttons &= ~(1u << (int)button);
            return this;
        }
    }

    public struct KeyboardState
    {
        readonly ulong m_Low, m_High;

        public KeyboardState(params Key[] pressedKeys)
        {
            m_Low = 0; m_High = 0;
            if (pressedKeys == null) return;
            foreach (var key in pressedKeys)
            {
                int k = (int)key;
                if (k < 64) m_Low |= 1ul << k;
                else m_High |= 1ul << (k - 64);
            }
        }

        internal bool IsKeyDown(Key key)
        {
            int k = (int)key;
            return k < 64 ? (m_Low & (1ul << k)) != 0 : (m_High & (1ul << (k - 64))) != 0;
        }
    }
}

namespace UnityEngine.InputSystem.UI
{
    /// <summary>Named by a using in the game; the game builds no UI input module.</summary>
    public class InputSystemUIInputModule { }
}
