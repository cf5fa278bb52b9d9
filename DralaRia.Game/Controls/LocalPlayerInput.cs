using System.Text;
using DralaRia.Content;
using DralaRia.Game.Cameras;
using DralaRia.Game.Player;
using UnityEngine;
using UnityEngine.InputSystem;

namespace DralaRia.Game.Controls
{
    /// <summary>Keyboard and gamepad are read together rather than as separate devices.
    /// Touch is a third reading (TouchControls), added onto the same frame.</summary>
    public sealed class LocalPlayerInput : MonoBehaviour, IPlayerInputSource
    {
        [SerializeField] private float mouseSensitivity = 1f;
        [SerializeField] private float gamepadLookSpeed = 140f;          // degrees per second at full stick deflection
        [SerializeField] private Transform viewReference;                // the camera (direction only); shared via SetViewReference

        private readonly StringBuilder _keyboardText = new StringBuilder();
        private bool _usesKeyboardMouse = true;
        /// <summary>
        /// Each source has its own StickSteps, because one shared instance would see the sources'
        /// readings as direction changes and reset its hold every frame.
        /// </summary>
        private readonly StickSteps _stickSteps = new StickSteps();
        private readonly StickSteps _keyVolumeSteps = new StickSteps();
        private readonly StickSteps _padVolumeSteps = new StickSteps();
        private readonly StickSteps _touchSteps = new StickSteps();

        private Gamepad _pad;
        private PlayerInputFrame _frame;
        private bool _pointerLent;
        private ThirdPersonCamera _viewCamera;
        private int _slideFrom;
        public Gamepad Pad => _pad;

        /// <summary>Sets which devices this player reads: keyboard and mouse, and an
        /// optional gamepad.</summary>
        public void AssignDevices(bool keyboardMouse, Gamepad pad)
        {
            _usesKeyboardMouse = keyboardMouse;
            _pad = pad;
        }

        /// <summary>The frame built in the last Update from this player's assigned
        /// devices.</summary>
        public PlayerInputFrame Current => _frame;

        /// <summary>F1 on the keyboard or Select on the gamepad, this frame.</summary>
        public bool HelpTogglePressed { get; private set; }

        public bool CursorLocked => Cursor.lockState == CursorLockMode.Locked;
        public bool UsesKeyboardMouse => _usesKeyboardMouse;

        private LocalPlayer _owner;
        public void SetOwner(LocalPlayer owner) { _owner = owner; }

        public Transform ViewReference => viewReference;

        /// <summary>The player's camera. ToWorld reads this reference by direction only.</summary>
        public void SetViewReference(Transform reference) => viewReference = reference;

        /// <summary>
        /// Without this, the last frame built would stay readable after the component is disabled.
        /// </summary>
        private void OnDisable()
        {
            // Update no longer runs, so the frame it last built would otherwise keep
            // being read as the next input.
            _frame = default;
        }

        /// <summary>A player's keys stop being read while THEY are typing — their own
        /// naming, feedback or test-bench box open.</summary>
        private bool Typing => _owner != null &&
            (_owner.Activity.WantsText || _owner.Feedback.WantsText || _owner.TestBench.WantsText ||
             _owner.Account.WantsText || _owner.Naming.WantsText);

        private Keyboard _listening;

        /// <summary>
        /// Only one keyboard holds the handler at a time. Passing null, as a player without
        /// keyboard and mouse does, unhooks it, so that player gathers no typed text.
        /// </summary>
        private void Listen(Keyboard keyboard)
        {
            if (_listening == keyboard) return;
            if (_listening != null) _listening.onTextInput -= OnTextInput;
            _listening = keyboard;
            if (_listening != null) _listening.onTextInput += OnTextInput;
        }

        /// <summary>
        /// Control characters are dropped here. Backspace and Enter are added from the key checks
        /// in Update instead, so each counts once.
        /// </summary>
        private void OnTextInput(char c) { if (!char.IsControl(c)) _keyboardText.Append(c); }

        private void Update()
        {
            var move = Vector2.zero;
            var look = Vector2.zero;
            var frame = default(PlayerInputFrame);
            var claimMouse = false;
            var wasLocked = false;
            var typing = Typing;

            var keyboard = _usesKeyboardMouse ? Keyboard.current : null;
            var mouse = _usesKeyboardMouse ? Mouse.current : null;
            var pad = _pad != null && _pad.added ? _pad : null;

            HelpTogglePressed = false;

            Listen(keyboard);
            if (keyboard != null && typing)
            {
                // A text box is open: type into it. Movement, jump and F1 stay off
                // while typing; Enter goes in as a newline.
                if (keyboard.backspaceKey.wasPressedThisFrame) _keyboardText.Append('\b');
                if (keyboard.enterKey.wasPressedThisFrame || keyboard.numpadEnterKey.wasPressedThisFrame) _keyboardText.Append('\n');
                if (keyboard.upArrowKey.wasPressedThisFrame) frame.MenuStep = -1;
                if (keyboard.downArrowKey.wasPressedThisFrame) frame.MenuStep = 1;
                if (keyboard.leftArrowKey.wasPressedThisFrame) frame.MenuStepX = -1;
                if (keyboard.rightArrowKey.wasPressedThisFrame) frame.MenuStepX = 1;

                frame.BackPressed |= keyboard.escapeKey.wasPressedThisFrame;

                // In a name box Tab asks for a hint.
                if (_owner != null && _owner.Naming.WantsText) frame.HintPressed |= keyboard.tabKey.wasPressedThisFrame;

                // Backspace goes into the text as '\b' and Enter as '\n', so the reader of Text
                // must treat those as edits, not as characters.
                if (_keyboardText.Length > 0) frame.Text = _keyboardText.ToString();
            }
            else if (keyboard != null)
            {
                if (keyboard.wKey.isPressed || keyboard.upArrowKey.isPressed) move.y += 1f;
                if (keyboard.sKey.isPressed || keyboard.downArrowKey.isPressed) move.y -= 1f;
                if (keyboard.dKey.isPressed || keyboard.rightArrowKey.isPressed) move.x += 1f;
                if (keyboard.aKey.isPressed || keyboard.leftArrowKey.isPressed) move.x -= 1f;

                frame.JumpPressed |= keyboard.spaceKey.wasPressedThisFrame;
                frame.JumpHeld |= keyboard.spaceKey.isPressed;
                frame.Sprint |= keyboard.leftShiftKey.isPressed;
                frame.Crouch |= keyboard.leftCtrlKey.isPressed || keyboard.cKey.isPressed;
                frame.UsePressed |= keyboard.eKey.wasPressedThisFrame;
                // While a menu is open, Enter confirms as Use does.
                if (_owner != null && _owner.IsInMenu)
                    frame.UsePressed |= keyboard.enterKey.wasPressedThisFrame || keyboard.numpadEnterKey.wasPressedThisFrame;
                frame.HintPressed |= keyboard.hKey.wasPressedThisFrame;
                frame.GadgetPressed |= keyboard.fKey.wasPressedThisFrame;
                // WSAD and the arrows also step menus.
                if (keyboard.wKey.wasPressedThisFrame || keyboard.upArrowKey.wasPressedThisFrame) frame.MenuStep = -1;
                if (keyboard.sKey.wasPressedThisFrame || keyboard.downArrowKey.wasPressedThisFrame) frame.MenuStep = 1;
                if (keyboard.aKey.wasPressedThisFrame || keyboard.leftArrowKey.wasPressedThisFrame) frame.MenuStepX = -1;
                if (keyboard.dKey.wasPressedThisFrame || keyboard.rightArrowKey.wasPressedThisFrame) frame.MenuStepX = 1;

                // The volume fader answers held left and right, repeating like a held key.
                if (_owner != null && _owner.Menu.OnVolume)
                {
                    var sideways = (keyboard.dKey.isPressed || keyboard.rightArrowKey.isPressed ? 1f : 0f) -
                                   (keyboard.aKey.isPressed || keyboard.leftArrowKey.isPressed ? 1f : 0f);
                    var steps = _keyVolumeSteps.Read(new Vector2(sideways, 0f), Time.unscaledTime);
                    if (steps.x != 0) frame.MenuStepX = steps.x;
                }

                // Q, Backspace and Esc step back.
                frame.BackPressed |= keyboard.qKey.wasPressedThisFrame || keyboard.backspaceKey.wasPressedThisFrame ||
                    keyboard.escapeKey.wasPressedThisFrame;

                // A dialogue choice: 1-9 on the digit row or the numpad picks that option.
                var digits = new[] { keyboard.digit0Key, keyboard.digit1Key, keyboard.digit2Key, keyboard.digit3Key, keyboard.digit4Key,
                    keyboard.digit5Key, keyboard.digit6Key, keyboard.digit7Key, keyboard.digit8Key, keyboard.digit9Key };
                var numpad = new[] { keyboard.numpad0Key, keyboard.numpad1Key, keyboard.numpad2Key, keyboard.numpad3Key, keyboard.numpad4Key,
                    keyboard.numpad5Key, keyboard.numpad6Key, keyboard.numpad7Key, keyboard.numpad8Key, keyboard.numpad9Key };
                // This starts at 1, so 0 never picks a choice. When several digits are pressed in
                // one frame, the highest wins.
                for (var i = 1; i < digits.Length; i++)
                    if (digits[i].wasPressedThisFrame || numpad[i].wasPressedThisFrame) frame.ChoiceNumber = i;

                // The typed digit, read apart from the choice: 0-9 on the digit row only.
                for (var i = 0; i < digits.Length; i++)
                    if (digits[i].wasPressedThisFrame) { frame.TypedDigit = i; frame.HasDigit = true; }

                HelpTogglePressed |= keyboard.f1Key.wasPressedThisFrame;
                frame.MenuPressed |= keyboard.tabKey.wasPressedThisFrame;
                // Esc also pauses the game.
                frame.PausePressed |= keyboard.escapeKey.wasPressedThisFrame;
                frame.MapPressed |= keyboard.mKey.wasPressedThisFrame;
                if (keyboard.equalsKey.wasPressedThisFrame || keyboard.numpadPlusKey.wasPressedThisFrame) frame.ZoomStep = 1;
                if (keyboard.minusKey.wasPressedThisFrame || keyboard.numpadMinusKey.wasPressedThisFrame) frame.ZoomStep = -1;

                // Cursor release: Esc frees the cursor.
                wasLocked = keyboard.escapeKey.wasPressedThisFrame;
            }

            // Typed characters are read once.
            _keyboardText.Clear();

            // The on-screen pad; while it is active the mouse is left out.
            var touch = _usesKeyboardMouse && TouchControls.Instance.Active ? TouchControls.Instance : null;
            if (touch != null)
            {
                // The full map owns taps while it is open; a map sheet without a texture
                // is only an overlay and counts as a menu.
                var mapOpen = _owner != null && _owner.Map.IsOpen;
                // A map with no sheet or no texture counts as a menu, so taps go to tappable rows
                // instead of map points.
                var mapOverlay = mapOpen && (_owner.Map.Sheet == null || _owner.Map.Sheet.Texture == null);
                touch.MapOpen = mapOpen && !mapOverlay;
                touch.MenuOpen = (_owner != null && (_owner.IsInMenu || _owner.Dialogue.IsOpen)) || mapOverlay;
            }

            // Tappable rows take the mouse only while a menu or dialogue is open and the
            // cursor is free.
            var staticMenu = _owner != null && (_owner.IsInMenu || _owner.Dialogue.IsOpen);
            if (_usesKeyboardMouse)
                TapTargets.MouseMode = mouse != null && touch == null && !CursorLocked && staticMenu;

            // A click on a drawn target acts as a tap on it; a slide target may start a drag.
            if (_usesKeyboardMouse && TapTargets.MouseMode && mouse != null && mouse.leftButton.wasPressedThisFrame)
            {
                var at = mouse.position.ReadValue();
                // The slide start is cleared on every press, so a release only makes a slide when
                // it follows a press that began on a slide target.
                _slideFrom = 0;
                // Screen y is flipped because the mouse origin is bottom-left while tap targets
                // use top-left, as touch taps do. Map points are skipped here, so a mouse click
                // never sets MapTap.
                if (TapTargets.Find(at.x, Screen.height - at.y, out var hit) && !hit.MapPoint)
                {
                    ApplyTap(hit, ref frame, at.x, Screen.height - at.y);
                    if (hit.Slide) _slideFrom = hit.Option;                                 // the drag may begin here
                }
            }
            else if (_usesKeyboardMouse && _slideFrom > 0 && mouse != null && mouse.leftButton.wasReleasedThisFrame)
            {
                var at = mouse.position.ReadValue();
                // Releasing on the tile the drag began on does not count as a slide. The press
                // already acted as a tap there.
                if (TapTargets.MouseMode && TapTargets.Find(at.x, Screen.height - at.y, out var hit) && hit.Slide && hit.Option > 0 && hit.Option != _slideFrom)
                {
                    frame.SlideFrom = _slideFrom;
                    frame.SlideTo = hit.Option;
                }
                _slideFrom = 0;
            }

            if (mouse != null && touch == null)
            {
                if (CursorLocked)
                {
                    // Locked: relative delta, and the buttons grab.
                    look += mouse.delta.ReadValue() * 0.1f * mouseSensitivity;
                    frame.GrabLeft |= mouse.leftButton.isPressed;
                    frame.GrabRight |= mouse.rightButton.isPressed;
                }
                else
                {
                    // Free: a click claims the cursor instead of grabbing.
                    claimMouse = mouse.leftButton.wasPressedThisFrame && !(_owner != null && _owner.Menu.IsOpen);
                }

                // One wheel notch of 120 gives a Zoom of 1.
                frame.Zoom = mouse.scroll.ReadValue().y / 120f;
            }

            if (pad != null && typing)
            {
                // A presses the named button, B deletes, Y adds a newline and Start backs
                // out; the rest of the pad stays off while typing.
                frame.PressKey |= pad.buttonSouth.wasPressedThisFrame;
                if (pad.buttonEast.wasPressedThisFrame)
                {
                    // In an empty box B closes it instead.
                    if (_owner != null && _owner.Activity.WantsTextAndEmpty) frame.BackPressed = true;
                    else frame.Text += '\b';
                }
                if (pad.buttonNorth.wasPressedThisFrame) frame.Text += '\n';
                frame.BackPressed |= pad.startButton.wasPressedThisFrame;

                // The hint on X, as Tab in a name box.
                if (_owner != null && _owner.Naming.WantsText) frame.HintPressed |= pad.buttonWest.wasPressedThisFrame;
                if (pad.dpad.up.wasPressedThisFrame) frame.MenuStep = -1;
                if (pad.dpad.down.wasPressedThisFrame) frame.MenuStep = 1;
                if (pad.dpad.left.wasPressedThisFrame) frame.MenuStepX = -1;
                if (pad.dpad.right.wasPressedThisFrame) frame.MenuStepX = 1;
            }

            if (pad != null)
            {
                move += pad.leftStick.ReadValue();
                // Stick look is scaled by frame time, so a full right stick at 140 and 60 fps
                // gives about 2.33 per frame.
                look += pad.rightStick.ReadValue() * gamepadLookSpeed * Time.deltaTime;

                // A jumps while not typing; the stick decides direction.
                if (!typing) frame.JumpPressed |= pad.buttonSouth.wasPressedThisFrame;
                if (!typing) frame.JumpHeld |= pad.buttonSouth.isPressed;
                frame.Sprint |= pad.rightShoulder.isPressed;
                // Crouch and Sprint are read even while typing. Only the pressed actions below are
                // held back by !typing.
                frame.Crouch |= pad.buttonEast.isPressed;
                if (!typing) frame.UsePressed |= pad.buttonNorth.wasPressedThisFrame;
                if (!typing) frame.HintPressed |= pad.buttonWest.wasPressedThisFrame;
                if (!typing) frame.GadgetPressed |= pad.leftShoulder.wasPressedThisFrame;
                // The d-pad steps were already set in the typing block above. Setting them again
                // gives the same values, so nothing doubles.
                if (pad.dpad.up.wasPressedThisFrame) frame.MenuStep = -1;
                if (pad.dpad.down.wasPressedThisFrame) frame.MenuStep = 1;
                if (pad.dpad.left.wasPressedThisFrame) frame.MenuStepX = -1;
                if (pad.dpad.right.wasPressedThisFrame) frame.MenuStepX = 1;
                if (!typing) frame.BackPressed |= pad.buttonEast.wasPressedThisFrame;
                // The left stick also steps menus, repeating while held.
                var steps = _stickSteps.Read(pad.leftStick.ReadValue(), Time.unscaledTime);
                if (steps.y != 0) frame.MenuStep = steps.y;
                if (steps.x != 0) frame.MenuStepX = steps.x;

                // The volume fader also steps with the held d-pad.
                if (_owner != null && _owner.Menu.OnVolume)
                {
                    var sideways = (pad.dpad.right.isPressed ? 1f : 0f) - (pad.dpad.left.isPressed ? 1f : 0f);
                    var steps2 = _padVolumeSteps.Read(new Vector2(sideways, 0f), Time.unscaledTime);
                    if (steps2.x != 0) frame.MenuStepX = steps2.x;
                }

                // The triggers grab, as the mouse buttons do.
                frame.GrabLeft |= pad.leftTrigger.isPressed;
                frame.GrabRight |= pad.rightTrigger.isPressed;

                HelpTogglePressed |= pad.selectButton.wasPressedThisFrame;
                if (!typing) frame.MenuPressed |= pad.startButton.wasPressedThisFrame;
            }

            // Touch is read last, onto the same frame.
            if (touch != null)
            {
                ReadTouch(touch.Read(), ref frame, ref move, ref look, typing);
            }

            // Desktop: an open menu or dialogue frees a locked cursor and lends it; once
            // it closes, the cursor is taken back unless Esc freed it this frame.
            if (_usesKeyboardMouse)
            {
                var menuPointer = _owner != null && (_owner.IsInMenu || _owner.Dialogue.IsOpen);
                if (menuPointer)
                {
                    // One press, one job: this click belongs to the menu, not the world.
                    claimMouse = false;
                    // Taking the cursor for a menu also sets wasLocked, so the unlock below runs.
                    // _pointerLent records that the lock should come back later.
                    if (CursorLocked) { wasLocked = true; _pointerLent = true; }
                }
                else if (_pointerLent)
                {
                    _pointerLent = false;
                    // The cursor is taken back only when Esc did not free it this frame, and never
                    // on a touch screen, where there is no cursor to lock.
                    if (!wasLocked && !TouchControls.OnTouchScreen) claimMouse = true;
                }
            }

            // Freeing wins over claiming when both are set in the same frame.
            if (wasLocked)
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
            else if (claimMouse)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }

            frame.Look = look;
            // Keys, stick and touch stick are summed first, so the clamp caps the combined input
            // at length 1. For example, W and D give (1,1), which becomes about (0.707, 0.707).
            frame.MoveRaw = Vector2.ClampMagnitude(move, 1f);
            frame.Pan = frame.MoveRaw;
            frame.MoveWorld = ToWorld(frame.MoveRaw);

            // On the volume fader the wheel steps the level instead of zooming.
            if (_owner != null && _owner.Menu.OnVolume)
            {
                // The wheel's Zoom value is turned into volume steps, then Zoom is set to 0 so the
                // camera does not also zoom.
                frame.WheelStep = VolumeLevels.StepsFrom(frame.Zoom);
                frame.Zoom = 0f;
            }

            if (_owner != null && _owner.IsInMenu)
            {
                // Jump answers the open menu as its alternate action.
                frame.AltPressed = frame.JumpPressed;

                // The player stays still while a menu is open.
                frame.MoveWorld = Vector3.zero;
                frame.MoveRaw = Vector2.zero;
                frame.JumpPressed = false;
                frame.JumpHeld = false;
            }

            _frame = frame;
        }

        /// <summary>Touch in. The stick moves and steps menus, the swipe looks, and the
        /// buttons read as the keyboard's presses; taps and drags go through the same
        /// targets as mouse clicks.</summary>
        private void ReadTouch(TouchPad pad, ref PlayerInputFrame frame, ref Vector2 move, ref Vector2 look, bool typing)
        {
            var stick = new Vector2(pad.MoveX, pad.MoveY);
            move += stick;
            // The swipe look is scaled by 0.25 instead of the mouse's 0.1.
            look += new Vector2(pad.LookX, pad.LookY) * 0.25f * mouseSensitivity;
            frame.Sprint |= pad.Run;

            if (typing)
            {
                // A text box is open: A presses the named button, Confirm adds a newline
                // and Cancel deletes.
                frame.PressKey |= pad.Pressed(TouchButton.Jump);
                if (pad.Pressed(TouchButton.Use)) frame.Text += '\n';
                if (pad.Pressed(TouchButton.Back))
                {
                    // In an empty box Cancel closes it instead.
                    if (_owner != null && _owner.Activity.WantsTextAndEmpty) frame.BackPressed = true;
                    else frame.Text += '\b';
                }
            }
            else if (pad.InMenu)
            {
                // While a menu is open A confirms and Cancel steps back.
                frame.UsePressed |= pad.Pressed(TouchButton.Jump);
                frame.BackPressed |= pad.Pressed(TouchButton.Back);
            }
            else
            {
                // On foot A jumps, pressed and held.
                frame.JumpPressed |= pad.Pressed(TouchButton.Jump);
                frame.JumpHeld |= pad.Held(TouchButton.Jump);
                frame.UsePressed |= pad.Pressed(TouchButton.Use);
                frame.GadgetPressed |= pad.Pressed(TouchButton.Gadget);
                frame.BackPressed |= pad.Pressed(TouchButton.Back);
                frame.MenuPressed |= pad.Pressed(TouchButton.Menu);
                frame.MapPressed |= pad.Pressed(TouchButton.Map);
            }

            // Crouch, the hands and zoom are read in every state.
            frame.Crouch |= pad.Held(TouchButton.Crouch);
            var hands = pad.Held(TouchButton.Grab);          // both hands, like the grab pair
            frame.GrabLeft |= hands;
            // One Hand button holds both grabs at once.
            frame.GrabRight |= hands;

            if (pad.Pressed(TouchButton.ZoomIn)) frame.ZoomStep = 1;
            if (pad.Pressed(TouchButton.ZoomOut)) frame.ZoomStep = -1;

            // Steps: the stick is touch's arrows, read through the same stepping as the
            // gamepad's stick.
            var steps = _touchSteps.Read(stick, Time.unscaledTime);
            if (steps.y != 0) frame.MenuStep = steps.y;
            if (steps.x != 0) frame.MenuStepX = steps.x;

            // A finished tap goes through the same targets as a mouse click.
            foreach (var (x, y) in pad.Taps)
                if (TapTargets.Find(x, y, out var tap)) ApplyTap(tap, ref frame, x, y);

            // A mostly vertical drag swipes; a drag between slide targets moves an
            // option, or taps it when it ends on the one it began on.
            foreach (var (sx, sy, ex, ey) in pad.Drags)
            {
                // Only mostly vertical drags add to SwipeY, and every such drag in the frame adds
                // its distance.
                if (Mathf.Abs(ey - sy) > Mathf.Abs(ex - sx)) frame.SwipeY += ey - sy;
                if (TapTargets.Find(sx, sy, out var fromTile) && fromTile.Slide && fromTile.Option > 0
                    && TapTargets.Find(ex, ey, out var toTile) && toTile.Slide && toTile.Option > 0)
                {
                    // A drag that ends on the tile where it began acts as a tap on that option.
                    if (toTile.Option == fromTile.Option) frame.TapOption = fromTile.Option;
                    else
                    {
                        frame.SlideFrom = fromTile.Option;
                        frame.SlideTo = toTile.Option;
                    }
                }
            }
        }

        /// <summary>A drawn target's press: the choice, the option, Use and Hint, the
        /// map point at the tap itself, and text through the ordinary Text seam.</summary>
        private static void ApplyTap(TapAction tap, ref PlayerInputFrame frame, float x, float y)
        {
            if (tap.Choice > 0) frame.ChoiceNumber = tap.Choice;
            if (tap.Option > 0) frame.TapOption = tap.Option;
            frame.UsePressed |= tap.Use;
            frame.HintPressed |= tap.Hint;
            if (tap.MapPoint) frame.MapTap = new Vector2(x, y);
            if (!string.IsNullOrEmpty(tap.Text)) frame.Text += tap.Text;
            // Run is invoked at the moment the tap is read, inside Update, before the frame is
            // stored.
            tap.Run?.Invoke();
        }

        /// <summary>Y+ means away from the camera. A ThirdPersonCamera's control yaw is
        /// used when it gives one; otherwise the view's ground-projected forward.</summary>
        private Vector3 ToWorld(Vector2 move)
        {
            // With no view reference set, the stick maps straight onto world X and Z.
            if (viewReference == null) return new Vector3(move.x, 0, move.y);

            // The component is looked up again only when the reference changes, which saves a
            // GetComponent call every frame.
            if (_viewCamera == null || _viewCamera.transform != viewReference)
                _viewCamera = viewReference.GetComponent<ThirdPersonCamera>();

            if (_viewCamera != null && _viewCamera.ControlYaw is float yaw)
                return Quaternion.Euler(0f, yaw, 0f) * new Vector3(move.x, 0, move.y);

            var forward = viewReference.forward;
            forward.y = 0;
            // When the camera looks straight up or down, its flattened forward is near zero, so
            // the up axis, flattened, gives the heading instead.
            if (forward.sqrMagnitude < 0.0001f) forward = viewReference.up;
            forward.y = 0;
            forward.Normalize();

            // This turns forward 90 degrees clockwise about Y, so forward (0,0,1) gives right
            // (1,0,0).
            var right = new Vector3(forward.z, 0, -forward.x);
            return (forward * move.y + right * move.x);
        }
    }

    /// <summary>A stick read as steps: crossing the press line gives one step, and
    /// holding it repeats like a held key.</summary>
    public sealed class StickSteps
    {
        private const float Press = 0.6f;
        private const float Release = 0.3f;

        private const float RepeatDelay = 0.5f;                          // first repeat, as a key's own hold
        private const float RepeatEvery = 0.16f;

        private Vector2Int _held;
        private float _repeatAt;

        /// <summary>
        /// now must come from a single clock that never goes backwards. Callers pass
        /// Time.unscaledTime, so repeats keep running while the game is paused.
        /// </summary>
        public Vector2Int Read(Vector2 stick, float now)
        {
            var direction = Direction(stick);
            // Any change of direction, release included, answers at once and restarts the repeat
            // clock. Going from (1,0) to zero returns zero and still resets the hold.
            if (direction != _held)
            {
                _held = direction;
                _repeatAt = now + RepeatDelay;
                return direction;
            }
            // While the same direction is held, steps come only when _repeatAt is reached. Pressed
            // at t=0, the first step comes at once, then at 0.5, 0.66, 0.82 and so on.
            if (direction == Vector2Int.zero || now < _repeatAt) return Vector2Int.zero;

            _repeatAt = now + RepeatEvery;
            return direction;
        }

        /// <summary>The larger axis decides the step; between the release and press
        /// lines the last direction holds.</summary>
        private Vector2Int Direction(Vector2 stick)
        {
            var x = Mathf.Abs(stick.x);
            var y = Mathf.Abs(stick.y);
            if (Mathf.Max(x, y) < Release) return Vector2Int.zero;

            // Between Release (0.3) and Press (0.6) the last direction is kept, so a stick resting
            // near 0.5 neither drops a hold nor starts a new one. With no direction held, that
            // band gives no step at all.
            if (Mathf.Max(x, y) < Press) return _held;               // the dead zone between the two lines holds what was held
            // When both axes are equal, x wins, so an exact diagonal steps sideways.
            if (x >= y) return new Vector2Int(stick.x > 0 ? 1 : -1, 0);
            // Stick up reads as a positive y but yields a step of -1, so stick up and the up arrow
            // both give MenuStep -1 and move a menu toward its top.
            return new Vector2Int(0, stick.y > 0 ? -1 : 1);          // up is a step back, as with the arrow keys
        }
    }
}
