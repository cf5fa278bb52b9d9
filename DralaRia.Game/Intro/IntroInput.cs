/*
 * Folds the keyboard and the connected gamepads into one set of per-frame results, which callers
 * read after calling Read once each frame. Read clears every result, then polls the keyboard and
 * each answering pad in turn: a later source can overwrite an earlier step direction, while the
 * bool results are OR-ed together. Typed characters arrive through the keyboard's text event
 * between calls and are gathered with the delete and enter marks that Read adds; in writing mode
 * they are handed out as Text. Only narrows which devices answer, and Release detaches the text
 * event when input is no longer wanted.
 */
using DralaRia.Game.Controls;
using UnityEngine;
using UnityEngine.InputSystem;

namespace DralaRia.Game.Intro
{
    /// <summary>
    /// Keyboard and every gamepad on equal terms: sticks and d-pad step through
    /// choices (with repeat while held), action buttons confirm, and another
    /// pad's close travels onward as Back (menus, for instance).
    /// </summary>
    public sealed class IntroInput
    {
        /// <summary>
        /// -1 for up, 1 for down, and 0 when nothing stepped this frame; StepX likewise uses -1 for
        /// left and 1 for right.
        /// </summary>
        public int StepY { get; private set; }
        public int StepX { get; private set; }
        public bool Confirm { get; private set; }
        public bool Back { get; private set; }
        public bool Skip { get; private set; }
        public bool Suggest { get; private set; }
        public bool PressKey { get; private set; }
        public string Text { get; private set; }

        /// <summary>
        /// The F8 key pressed this frame on the keyboard that answers.
        /// </summary>
        public bool DevSkip { get; private set; }

        /// <summary>
        /// Characters gathered since the last Read: printable text from the text event, plus '\b'
        /// for a delete and '\n' for an enter. It is emptied at the end of every Read, whether
        /// writing or not.
        /// </summary>
        private readonly System.Text.StringBuilder _typed = new System.Text.StringBuilder();
        /// <summary>
        /// One StickSteps per pad, keyed by deviceId, so each pad keeps its own stick state from
        /// frame to frame.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, StickSteps> _sticks =
            new System.Collections.Generic.Dictionary<int, StickSteps>();

        /// <summary>
        /// The keyboard whose text event is subscribed, kept so the handler can be moved when
        /// Keyboard.current changes.
        /// </summary>
        private Keyboard _listening;
        private Gamepad _onlyPad;
        private bool _hasOnly;
        private bool _keyboardAnswers = true;

        /// <summary>
        /// Claims a device for a human: other pads don't answer while this one
        /// does, and the keyboard answers only when <paramref name="keyboard"/>
        /// is set.
        /// </summary>
        public void Only(Gamepad pad, bool keyboard)
        {
            // Nothing here clears the claim once it is set. A null pad means no gamepad passes the
            // filter in Read, since every listed pad differs from null.
            _hasOnly = true;
            _onlyPad = pad;
            _keyboardAnswers = keyboard;
        }

        public void Read(bool writing)
        {
            StepY = 0;
            StepX = 0;
            Confirm = Back = Skip = Suggest = PressKey = DevSkip = false;
            Text = null;

            // When a claim excludes the keyboard, passing null to Listen also unsubscribes the
            // text event, so typing stops feeding Text.
            Keyboard keyboard = _hasOnly && !_keyboardAnswers ? null : Keyboard.current;
            Listen(keyboard);
            if (keyboard != null)
            {
                if (keyboard.upArrowKey.wasPressedThisFrame) StepY = -1;
                // Down is checked after up, so pressing both in one frame leaves 1; the same holds
                // for right over left, and for WASD and pads over arrows.
                if (keyboard.downArrowKey.wasPressedThisFrame) StepY = 1;
                if (keyboard.leftArrowKey.wasPressedThisFrame) StepX = -1;
                if (keyboard.rightArrowKey.wasPressedThisFrame) StepX = 1;
                Skip |= keyboard.escapeKey.wasPressedThisFrame;
                Suggest |= keyboard.tabKey.wasPressedThisFrame;
                DevSkip |= keyboard.f8Key.wasPressedThisFrame;
                bool enter = keyboard.enterKey.wasPressedThisFrame || keyboard.numpadEnterKey.wasPressedThisFrame;
                if (writing)
                {
                    // The mark is appended after any text already gathered from this frame's
                    // events, so "ab" then Backspace reads "ab\b" and the caller applies the edits
                    // in order.
                    if (keyboard.backspaceKey.wasPressedThisFrame) _typed.Append('\b');
                    if (enter) _typed.Append('\n');
                    // In writing mode Escape sets both Skip and Back. Backspace and Q count as
                    // Back only outside writing.
                    Back |= keyboard.escapeKey.wasPressedThisFrame;
                }
                else
                {
                    if (keyboard.wKey.wasPressedThisFrame) StepY = -1;
                    if (keyboard.sKey.wasPressedThisFrame) StepY = 1;
                    if (keyboard.aKey.wasPressedThisFrame) StepX = -1;
                    if (keyboard.dKey.wasPressedThisFrame) StepX = 1;
                    Confirm |= enter || keyboard.spaceKey.wasPressedThisFrame || keyboard.eKey.wasPressedThisFrame;
                    Back |= keyboard.escapeKey.wasPressedThisFrame
                        || keyboard.backspaceKey.wasPressedThisFrame
                        || keyboard.qKey.wasPressedThisFrame;
                }
            }

            foreach (Gamepad pad in Gamepad.all)
            {
                if (_hasOnly && pad != _onlyPad) continue;
                if (pad.dpad.up.wasPressedThisFrame) StepY = -1;
                if (pad.dpad.down.wasPressedThisFrame) StepY = 1;
                if (pad.dpad.left.wasPressedThisFrame) StepX = -1;
                if (pad.dpad.right.wasPressedThisFrame) StepX = 1;
                // A nonzero stick step replaces the d-pad's value on the same axis.
                ReadStick(pad);
                Skip |= pad.buttonEast.wasPressedThisFrame || pad.startButton.wasPressedThisFrame;
                Suggest |= pad.buttonWest.wasPressedThisFrame;
                if (writing)
                {
                    // While writing, the south button only reports PressKey and appends nothing to
                    // the typed text.
                    PressKey |= pad.buttonSouth.wasPressedThisFrame;
                    if (pad.buttonEast.wasPressedThisFrame) _typed.Append('\b');
                    if (pad.buttonNorth.wasPressedThisFrame || pad.startButton.wasPressedThisFrame) _typed.Append('\n');
                    Back |= pad.selectButton.wasPressedThisFrame;
                }
                else
                {
                    Confirm |= pad.buttonSouth.wasPressedThisFrame || pad.startButton.wasPressedThisFrame;
                    Back |= pad.buttonEast.wasPressedThisFrame;
                }
            }

            // Text stays null when nothing was gathered, so null means nothing was typed this
            // frame.
            if (writing && _typed.Length > 0) Text = _typed.ToString();
            _typed.Clear();
        }

        /// <summary>
        /// Until this is called, the text handler stays attached to the keyboard last listened to.
        /// </summary>
        public void Release() => Listen(null);

        private void Listen(Keyboard keyboard)
        {
            if (_listening == keyboard) return;
            if (_listening != null) _listening.onTextInput -= OnTextInput;
            _listening = keyboard;
            if (_listening != null) _listening.onTextInput += OnTextInput;
        }

        private void OnTextInput(char c)
        {
            // Control characters are dropped here because Backspace and Enter are recorded by the
            // explicit marks that Read appends.
            if (!char.IsControl(c)) _typed.Append(c);
        }

        private void ReadStick(Gamepad pad)
        {
            // Created the first time a pad is seen and never removed.
            if (!_sticks.TryGetValue(pad.deviceId, out StickSteps step))
                _sticks[pad.deviceId] = step = new StickSteps();
            Vector2Int move = step.Read(pad.leftStick.ReadValue(), Time.unscaledTime);
            if (move.y != 0) StepY = move.y;
            if (move.x != 0) StepX = move.x;
        }
    }
}
