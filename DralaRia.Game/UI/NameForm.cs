using System;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Questions;
using DralaRia.Progression.Onboarding;
using UnityEngine;

namespace DralaRia.Game.UI
{
    /// <summary>
    /// The character builder's two answers: the name, typed on a device or on-screen
    /// keyboard, and whether you are a boy or a girl. The name is tidied and checked
    /// when it is submitted.
    /// </summary>
    public sealed class NameForm
    {
        /// <summary>
        /// What the form is asking right now: type a name, then pick who you are.
        /// </summary>
        public enum Step
        {
            Name,
            Gender
        }

        Func<string, CharacterNameVerdict> _check;
        Func<string> _suggest;
        Action<string, CharacterGender> _done;
        /// <summary>
        /// The name the form opened with; back and Keep return it unchanged.
        /// </summary>
        string _kept;
        bool _askGender = true;

        public bool IsOpen => _done != null;

        public string Typed { get; private set; } = string.Empty;

        /// <summary>
        /// What the form is asking now (name, then gender).
        /// </summary>
        public Step Current { get; private set; }

        public bool WantsText => IsOpen && Current == Step.Name;

        /// <summary>
        /// The on-screen keyboard's cursor.
        /// </summary>
        public int Row { get; private set; }

        public int Column { get; private set; }

        /// <summary>
        /// The localization key of the last problem found, cleared once the name changes.
        /// </summary>
        public string ProblemKey { get; private set; }

        public void Open(
            string name,
            Func<string, CharacterNameVerdict> check,
            Func<string> suggest,
            Action<string, CharacterGender> done,
            bool askGender = true)
        {
            _askGender = askGender;
            // done doubles as the open flag, so it may not be null.
            _done = done ?? throw new ArgumentNullException(nameof(done));
            _check = check;
            _suggest = suggest;
            _kept = name ?? string.Empty;
            Typed = _kept;
            Current = Step.Name;
            ProblemKey = null;
            // The keyboard cursor starts on the last key of the last row.
            Row = Typing.Rows.Length - 1;
            Column = Typing.Rows[Row].Length - 1;
        }

        /// <summary>
        /// The back button: keep the name the form was opened with.
        /// </summary>
        public void Keep()
        {
            if (IsOpen) Finish(_kept, CharacterGender.Unset);
        }

        public void Close()
        {
            _done = null;
            _check = null;
            _suggest = null;
        }

        /// <summary>
        /// Text input arrives as characters (\b deletes, \n submits). The screen
        /// keyboard goes through the same path, so one place checks a character is allowed.
        /// </summary>
        public void Handle(PlayerInputFrame frame)
        {
            if (!IsOpen) return;
            if (Current == Step.Gender)
            {
                HandleGender(frame);
                return;
            }
            if (frame.BackPressed)
            {
                Finish(_kept, CharacterGender.Unset);
                return;
            }
            if (frame.HintPressed && _suggest != null)
            {
                // A null suggestion leaves the typed name as it is.
                Typed = _suggest() ?? Typed;
                ProblemKey = null;
            }
            if (!string.IsNullOrEmpty(frame.Text)) Type(frame.Text, false);
            if (frame.MenuStep != 0)
            {
                Row = Wrap(Row + frame.MenuStep, Typing.Rows.Length);
                // Rows can differ in length, so the column is pulled back onto the new row.
                Column = Mathf.Min(Column, Typing.Rows[Row].Length - 1);
            }
            if (frame.MenuStepX != 0) Column = Wrap(Column + frame.MenuStepX, Typing.Rows[Row].Length);
            if (frame.PressKey) Type(Typing.KeyAt(Row, Column).ToString(), true);
        }

        void Type(string text, bool fromScreen)
        {
            foreach (var character in text)
            {
                // Checked for each character, since a submit in the middle of the text can finish
                // the form or move it to the gender step.
                if (!IsOpen || Current != Step.Name) return;
                if (character == '\b')
                {
                    if (Typed.Length > 0) Typed = Typed.Substring(0, Typed.Length - 1);
                    ProblemKey = null;
                    continue;
                }
                if (character == '\n' || character == '\r')
                {
                    Submit();
                    continue;
                }
                // Names stop at 16 characters; extra characters are dropped without a problem
                // being shown.
                if (Typed.Length >= 16 || char.IsControl(character)) continue;
                // On the screen keyboard, a letter after the first one is a lower-case
                // letter: a name is a capital and then small letters.
                var next = fromScreen && Typed.Length > 0 ? char.ToLowerInvariant(character) : character;
                Typed += next;
                ProblemKey = null;
            }
        }

        void Submit()
        {
            var tidied = NameRules.TidyCharacterName(Typed);
            // Submitting the opened name again, after tidying, is accepted without the check, so a
            // name the player already owns is not reported as taken.
            var verdict = NameRules.Key(tidied) == NameRules.Key(_kept) && _kept.Length > 0
                ? CharacterNameVerdict.Ok
                : (_check != null ? _check(tidied) : NameRules.CheckCharacterName(tidied, null));
            ProblemKey = Problem(verdict);
            if (verdict != CharacterNameVerdict.Ok) return;

            Typed = tidied;
            // With askGender off, the name finishes the form and the gender stays Unstated.
            if (!_askGender)
            {
                Finish(tidied, CharacterGender.Unset);
                return;
            }

            Current = Step.Gender;
            Row = 0;
            Column = 0;
        }

        void HandleGender(PlayerInputFrame frame)
        {
            if (frame.BackPressed)
            {
                Current = Step.Name;
                Row = Typing.Rows.Length - 1;
                Column = Typing.Rows[Row].Length - 1;
                return;
            }
            // Either axis moves between the two choices; column 0 is Boy and 1 is Girl.
            var step = frame.MenuStep != 0 ? frame.MenuStep : frame.MenuStepX;
            if (step != 0) Column = Wrap(Column + step, 2);
            // A digit key picks and confirms at once.
            if (frame.ChoiceNumber == 1 || frame.ChoiceNumber == 2) Column = frame.ChoiceNumber - 1;
            if (frame.UsePressed || frame.PressKey || frame.AltPressed || frame.ChoiceNumber == 1
                || frame.ChoiceNumber == 2)
                Finish(Typed, Column == 0 ? CharacterGender.Man : CharacterGender.Woman);
        }

        void Finish(string name, CharacterGender gender)
        {
            // Closed before calling done, so the callback can open the form again without being
            // wiped.
            var done = _done;
            Close();
            done?.Invoke(name, gender);
        }

        static string Problem(CharacterNameVerdict verdict)
        {
            switch (verdict)
            {
                case CharacterNameVerdict.Empty: return "intro.char.empty";
                case CharacterNameVerdict.TooShort: return "intro.char.short";
                case CharacterNameVerdict.TooLong: return "intro.char.long";
                case CharacterNameVerdict.HasSpaces: return "intro.char.spaces";
                case CharacterNameVerdict.HasSigns: return "intro.char.signs";
                case CharacterNameVerdict.NoDigit: return "intro.char.digit";
                case CharacterNameVerdict.TooFewLetters: return "intro.char.letters";
                case CharacterNameVerdict.Taken: return "intro.char.taken";
                default: return null;
            }
        }

        static int Wrap(int value, int count)
        {
            // Wraps negatives as well: Wrap(-1, 4) is 3; a count of zero gives 0.
            return count > 0 ? ((value % count) + count) % count : 0;
        }
    }
}
