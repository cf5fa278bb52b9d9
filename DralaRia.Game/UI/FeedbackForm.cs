using System;
using DralaRia.Feedback;
using DralaRia.Game.Controls;
using UnityEngine;

namespace DralaRia.Game.UI
{
    /// The feedback form: a small on-screen keyboard you drive with the
    /// same keys as the rest of the game - walk to a letter, press to
    /// type, send when the message is worth reading. The letters typed
    /// come from `FeedbackText`.
    public sealed class FeedbackForm
    {
        private Action<FeedbackForm> _send;

        /// The keyboard's letters, as rows. In the last row `'\b'` is the
        /// backspace and `'\n'` sends the note.
        public static readonly string[] Keys =
        {
            "ABCDEFGHIJ",
            "KLMNÑOPQRS",
            "TUVWXYZ'-",
            "ÁÉÍÓÚÜ.,¿?¡!",
            "1234567890",
            " \b\n",
        };

        /// Across the top, a small choice of what the note is *for*, so
        /// the record's `kind` tells a bug from an idea without reading it.
        public static readonly FeedbackKind[] Kinds =
        {
            FeedbackKind.Bug,
            FeedbackKind.Suggestion,
            FeedbackKind.Complaint,
        };

        /// <summary>
        /// Starts on Comment, the neutral kind, found by value so reordering Kinds keeps that
        /// default.
        /// </summary>
        private int _kind = Array.IndexOf(Kinds, FeedbackKind.Complaint);

        /// The kind in hand.
        public FeedbackKind Kind => Kinds[_kind];

        /// The draft.
        public string Text { get; private set; } = string.Empty;

        /// <summary>
        /// The send callback doubles as the open flag: Close clears it, so a form that has sent or
        /// been dismissed ignores input until Open is called again.
        /// </summary>
        public bool IsOpen => _send != null;

        /// Whether this form hides the HUD.
        public bool HidesHud { get; private set; }

        public void PauseHud(bool paused)
        {
            HidesHud = paused;
        }

        /// Whether the form takes typed text: while it is open.
        public bool WantsText => IsOpen;

        /// The moment the note is about, and the picture sent with it.
        public DateTimeOffset When { get; private set; }
        public Texture2D Screenshot { get; private set; }

        // --- The cursor: a row and the key at it. ---

        /// Row `0` is the kinds, then come the rows of letters, then the
        /// buttons.
        public int Row { get; private set; }

        public int Column { get; private set; }

        /// The row after the letters: send or leave.
        public int ButtonsRow => Keys.Length + 1;

        /// How many keys each row holds.
        public static int RowLength(int row)
        {
            if (row == 0)
            {
                return Kinds.Length;
            }

            // Rows past the letters are the buttons row, two keys: send at column 0, leave at
            // column 1. With six key rows, row 7 is the buttons row.
            return row > Keys.Length ? 2 : Keys[row - 1].Length;
        }

        /// What the form says beside itself, fading: the one refusal a
        /// sent note needs when it is too short to read.
        public string MessageKey { get; private set; }
        public float MessageUntil { get; private set; }

        /// Open with this moment; `send` hands over what is on the form
        /// when it said send, and the game builds the report from it.
        public void Open(DateTimeOffset when, Texture2D screenshot, Action<FeedbackForm> send)
        {
            // Closing first destroys any screenshot still held from a previous open, so reopening
            // does not leak the old texture.
            Close();
            // The form owns the screenshot from here on: Close destroys it, so the send callback
            // must copy or use it before returning.
            _send = send ?? throw new ArgumentNullException("send");
            When = when;
            Screenshot = screenshot;
            Text = string.Empty;
            Row = 0;
            Column = 0;
            MessageKey = null;
        }

        public void Close()
        {
            _send = null;
            if (Screenshot != null)
            {
                // Textures are native resources that the garbage collector does not free; only an
                // explicit Destroy releases them.
                UnityEngine.Object.Destroy(Screenshot);
            }

            Screenshot = null;
            Text = string.Empty;
        }

        /// Takes one frame of input.
        public void Handle(PlayerInputFrame frame, float now)
        {
            if (!IsOpen)
            {
                return;
            }

            if (frame.BackPressed)
            {
                Close();
                return;
            }

            // Typed text goes through the same FeedbackText rules as on-screen presses, and it may
            // carry a send stroke that ends the frame here.
            if (!string.IsNullOrEmpty(frame.Text))
            {
                bool sendIt;
                Text = FeedbackText.Apply(Text, frame.Text, out sendIt);
                if (sendIt)
                {
                    Submit(now);
                    return;
                }
            }

            if (frame.MenuStep != 0)
            {
                MoveRow(frame.MenuStep);
            }

            if (frame.MenuStepX != 0)
            {
                if (Row == 0)
                {
                    ChangeKind(frame.MenuStepX);
                }
                else
                {
                    // Rows differ in length, so the column wraps within this row's own count.
                    Column = Wrap(Column + frame.MenuStepX, RowLength(Row));
                }
            }

            if (frame.PressKey || frame.UsePressed)
            {
                Press(now);
            }
        }

        public void ChangeKind(int step)
        {
            _kind = Wrap(_kind + step, Kinds.Length);
        }

        public void SetKind(FeedbackKind kind)
        {
            int index = Array.IndexOf(Kinds, kind);
            if (index >= 0)
            {
                _kind = index;
            }
        }

        /// Send what is on the form, if it is worth sending.
        public void SendNow(float now)
        {
            if (IsOpen)
            {
                Submit(now);
            }
        }

        private void MoveRow(int step)
        {
            // Rows run from 0 to ButtonsRow inclusive, so the count is ButtonsRow + 1 and stepping
            // down past the buttons returns to the kinds row.
            Row = Wrap(Row + step, ButtonsRow + 1);
            // Clamp rather than keep the column so that moving from a long row onto a shorter one,
            // such as the two buttons, never leaves the cursor past the end.
            Column = Mathf.Min(Column, RowLength(Row) - 1);
        }

        private void Press(float now)
        {
            if (Row == 0)
            {
                ChangeKind(1);
                return;
            }

            if (Row == ButtonsRow)
            {
                if (Column == 0)
                {
                    Submit(now);
                    return;
                }

                Close();
                return;
            }

            // Clamped again in case Column was set on a longer row and not yet corrected.
            char letter = Keys[Row - 1][Mathf.Min(Column, Keys[Row - 1].Length - 1)];
            if (letter == '\n')
            {
                Submit(now);
                return;
            }

            // Backspace goes through as the control stroke; any other key goes through
            // FeedbackText.Letter, which sees the draft so far.
            string stroke = letter == '\b' ? "\b" : FeedbackText.Letter(Text, letter).ToString();
            bool done;
            Text = FeedbackText.Apply(Text, stroke, out done);
        }

        private void Submit(float now)
        {
            // A refusal keeps the form open with the draft intact and shows the message for three
            // seconds from now.
            if (!FeedbackRules.IsLongEnough(Text))
            {
                MessageKey = "feedback.form.too_short";
                MessageUntil = now + 3f;
                return;
            }

            // Called before Close so the callback still sees Text, Kind, When and Screenshot;
            // Close then clears the draft and destroys the picture.
            _send(this);
            Close();
        }

        private static int Wrap(int value, int count)
        {
            // Adding count after %, which can be negative in C#, gives a true modulo: Wrap(-1, 3)
            // is 2. An empty count gives 0.
            return count <= 0 ? 0 : ((value % count) + count) % count;
        }
    }
}
