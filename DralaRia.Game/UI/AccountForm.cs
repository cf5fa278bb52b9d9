using System;
using System.Text;
using DralaRia.Online;
using DralaRia.Online.Account;
using UnityEngine;

namespace DralaRia.Game.UI
{
    /// <summary>
    /// Asking for a parent's email in a way a child can actually answer: an age question first, and a
    /// typed address served from a picture of a keyboard picked with a single button, the way a gamepad
    /// is. Not a text box, because keyboard input is not guaranteed on every target.
    ///
    /// This class owns what is typed and which step the form is on, and nothing else. It does not draw
    /// and does not read input itself, and it does not send anything: Sending is where the caller hands
    /// the address on, and the caller reports back with ShowSent or ShowFailed.
    /// </summary>
    public sealed class AccountForm
    {
        /// <summary>What the form is asking next.</summary>
        public enum Step { Age, Email, Sending, Sent, Failed }

        /// <summary>Rows of the drawn keyboard, top to bottom, the last holding erase, send and back.</summary>
        public static readonly string[][] Keys =
        {
            new[] { "1","2","3","4","5","6","7","8","9","0" },
            new[] { "q","w","e","r","t","y","u","i","o","p" },
            new[] { "a","s","d","f","g","h","j","k","l" },
            new[] { "z","x","c","v","b","n","m",".","-","_" },
            new[] { "@","gmail.com","hotmail.com","outlook.es",".com",".es" },
            new[] { Erase, Send, Back },
        };

        /// <summary>
        /// Erase and Send are the same characters Apply treats as backspace and return, so drawn
        /// keys go through one path.
        /// </summary>
        public const string Erase = "\b";
        public const string Send = "\n";
        public const string Back = "\u001b";

        public const int AgeOver14 = 0;
        public const int AgeUnder14 = 1;
        public const int AgeLater = 2;

        public Step Current { get; private set; }
        public string Email { get; private set; } = string.Empty;

        /// <summary>Which answer the form will send if it is not changed: true at 14 and over, false under
        /// 14, where the law wants a parent rather than the child.</summary>
        public bool Over14 { get; private set; }

        /// <summary>The address a request has just been made for, for the confirmation screen.</summary>
        public string SentTo { get; private set; }

        /// <summary>Why the last request could not be made, as a message key.</summary>
        public string FailureKey { get; private set; }

        public int Row { get; private set; }
        public int Column { get; private set; }

        /// <summary>A message about the form itself rather than about sending - an address that cannot be
        /// right - shown where the form is, until <see cref="MessageUntil"/>.</summary>
        public string MessageKey { get; private set; }
        public float MessageUntil { get; private set; }

        /// <summary>True while the form is open.</summary>
        public bool IsOpen => _send != null;

        /// <summary>True while text is being typed, which is when an on-screen keyboard wants to be fed.</summary>
        public bool WantsText => IsOpen && Current == Step.Email;

        private Action<bool, string> _send;
        private Action _later;

        /// <summary>
        /// Shows the form, from the age question, for an address to be asked about and sent.
        /// </summary>
        /// <param name="send">Called with the answer - 14 and over or not - and the address, once it looks
        /// right.</param>
        /// <param name="later">Called instead, if the form is backed out of or put off, so the caller can
        /// ask again later.</param>
        public void Open(Action<bool, string> send, Action later)
        {
            // _send being set is what keeps the form open; Finish clears it.
            _send = send ?? throw new ArgumentNullException(nameof(send));
            _later = later;
            Current = Step.Age;
            Email = string.Empty;
            SentTo = null;
            FailureKey = null;
            MessageKey = null;
            Row = 0;
            Column = 0;
        }

        /// <summary>The request went; the form says an email is on its way.</summary>
        public void ShowSent(string sentTo)
        {
            if (IsOpen)
            {
                SentTo = sentTo;
                Current = Step.Sent;
            }
        }

        /// <summary>The request could not be made, as a message key.</summary>
        public void ShowFailed(string messageKey)
        {
            if (IsOpen)
            {
                FailureKey = messageKey;
                Current = Step.Failed;
            }
        }

        /// <summary>Shuts the form from outside, putting the question off unless a request has already
        /// been sent or is being sent.</summary>
        public void Close() => Finish(IsOpen && Current != Step.Sent && Current != Step.Sending);

        // ------------------------------------------------------------------
        // Driving
        // ------------------------------------------------------------------

        public void Handle(Controls.PlayerInputFrame frame, float now)
        {
            if (!IsOpen) return;
            switch (Current)
            {
                case Step.Age: HandleAge(frame); break;
                case Step.Email: HandleEmail(frame, now); break;
                case Step.Sending: break; // waiting for the caller's answer
                default:
                    // Sent or Failed: either way the way out is one button on it.
                    if (frame.UsePressed || frame.PressKey || frame.BackPressed) Finish(Current == Step.Failed);
                    break;
            }
        }

        /// <summary>Length of a row of <see cref="Keys"/>, for the caller that draws it.</summary>
        public static int RowLength(int row) => row < 0 || row >= Keys.Length ? 0 : Keys[row].Length;

        /// <summary>The email after typed input: a backspace removes the last character, a return asks to
        /// send, and other printable characters are added in lower case, up to 254 characters.</summary>
        public static string Apply(string email, string typed, out bool sendRequested)
        {
            sendRequested = false;
            var result = new StringBuilder(email ?? string.Empty);
            if (string.IsNullOrEmpty(typed)) return result.ToString();
            foreach (var character in typed)
            {
                if (character == '\b') { if (result.Length > 0) result.Length--; }
                else if (character == '\n' || character == '\r') sendRequested = true;
                else if (!char.IsControl(character) && !char.IsWhiteSpace(character) && result.Length < 254) result.Append(char.ToLowerInvariant(character));
            }
            return result.ToString();
        }

        // ------------------------------------------------------------------
        // The age question
        // ------------------------------------------------------------------

        private void HandleAge(Controls.PlayerInputFrame frame)
        {
            if (frame.BackPressed) { Finish(postponed: true); return; }
            // Horizontal steps win over vertical ones; both move across the three answers.
            int step = frame.MenuStepX != 0 ? frame.MenuStepX : frame.MenuStep;
            if (step != 0) Column = Wrap(Column + step, 3);
            if (frame.ChoiceNumber >= 1 && frame.ChoiceNumber <= 3) { Pick(frame.ChoiceNumber - 1); return; }
            if (frame.UsePressed || frame.PressKey) Pick(Column);
        }

        private void Pick(int answer)
        {
            if (answer == AgeLater) { Finish(postponed: true); return; }
            Over14 = answer == AgeOver14;
            Current = Step.Email;
            Row = 1; // the first row of letters
            Column = 0;
        }

        // ------------------------------------------------------------------
        // The email itself
        // ------------------------------------------------------------------

        private void HandleEmail(Controls.PlayerInputFrame frame, float now)
        {
            // Going back puts the cursor on the age answer that was picked before.
            if (frame.BackPressed) { Current = Step.Age; Column = Over14 ? AgeOver14 : AgeUnder14; return; }

            // Typed characters first, from a real keyboard; a return sends.
            if (!string.IsNullOrEmpty(frame.Text))
            {
                Email = Apply(Email, frame.Text, out bool typedSend);
                if (typedSend) { Submit(now); return; }
            }

            if (frame.MenuStep != 0)
            {
                Row = Wrap(Row + frame.MenuStep, Keys.Length);
                // Moving to a shorter row pulls the column onto its last key.
                Column = Mathf.Min(Column, RowLength(Row) - 1);
            }
            if (frame.MenuStepX != 0) Column = Wrap(Column + frame.MenuStepX, RowLength(Row));

            if (!frame.PressKey && !frame.UsePressed) return;
            // The column is clamped again in case it was left from a longer row.
            string key = Keys[Row][Mathf.Min(Column, RowLength(Row) - 1)];
            if (key == Send) { Submit(now); return; }
            if (key == Back) { Current = Step.Age; Column = Over14 ? AgeOver14 : AgeUnder14; return; }
            Email = Apply(Email, key, out _);
        }

        private void Submit(float now)
        {
            if (!EmailRules.LooksValid(Email))
            {
                MessageKey = "account.form.bad_email";
                MessageUntil = now + 3f;
                return;
            }
            Email = EmailRules.Tidy(Email);
            // The state changes before _send runs, so a ShowSent or ShowFailed made from inside
            // the callback is not overwritten.
            Current = Step.Sending;
            _send(Over14, Email);
        }

        // ------------------------------------------------------------------

        private void Finish(bool postponed)
        {
            // The callback is read before the fields are cleared, so it runs with the form already
            // closed and may open it again.
            var later = _later;
            _send = null;
            _later = null;
            if (postponed) later?.Invoke();
        }

        /// <summary>Positive modulo, for moving a cursor left off the first key and back onto the last.</summary>
        private static int Wrap(int value, int count) => count <= 0 ? 0 : ((value % count) + count) % count;
    }
}
