using System;
using System.Collections.Generic;
using System.Text;
using DralaRia.Feedback;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Runtime;
using DralaRia.MiniGames.Questions;
using UnityEngine;

namespace DralaRia.Game.UI
{
    /// <summary>
    /// The on-screen test bench: pick a test from the catalogue, choose how many rounds,
    /// play it, then rate it and write notes about the run.
    /// </summary>
    public sealed class TestBench
    {
        public enum Stage
        {
            Closed,
            Pick,
            Playing,
            Notes
        }

        public Stage Current { get; private set; }
        /// <summary>
        /// Playing counts as neither open nor closed, so input goes to the activity while the bench
        /// waits.
        /// </summary>
        public bool IsOpen => Current == Stage.Pick || Current == Stage.Notes;
        public bool Waiting => Current == Stage.Playing;

        // Both the search while picking and the notes afterwards take typed text.
        public bool WantsText => IsOpen;

        IReadOnlyList<TestEntry> _entries = new List<TestEntry>();
        int _rowsShown = 9;

        public IReadOnlyList<TestEntry> Entries => _entries;
        public IReadOnlyList<int> Shown => _shown;

        /// <summary>
        /// How many rows the visible list holds - set by whoever draws it,
        /// which is the one that knows how much room the window really has.
        /// </summary>
        public int RowsShown
        {
            get => _rowsShown;
            set
            {
                // 3 to 20 rows, whatever the drawer asks for.
                var rows = Mathf.Clamp(value, 3, 20);
                if (rows == _rowsShown) return;
                _rowsShown = rows;
                // Keep the selection on screen after the list changes size.
                Select(Selected);
            }
        }
        public string Query { get; private set; } = string.Empty;
        /// <summary>
        /// Set by the caller; cleared when the bench closes or a test starts.
        /// </summary>
        public bool SearchKeys { get; set; }
        List<int> _shown = new List<int>();

        public int Selected { get; private set; }
        /// <summary>
        /// The first visible row - the view follows the selection.
        /// </summary>
        public int Top { get; private set; }

        /// <summary>
        /// An index into RunPlan.TestChoices rather than the count itself.
        /// </summary>
        public int CountIndex { get; private set; } = 1;
        public int Count => RunPlan.TestChoices[Mathf.Clamp(CountIndex, 0, RunPlan.TestChoices.Length - 1)];

        public TestEntry Playing { get; private set; }
        public int Answered { get; set; }
        public int Correct { get; set; }
        public bool Finished { get; set; }

        public string Text { get; private set; } = string.Empty;
        /// <summary>
        /// The run's mark, 0-10; 0 means unrated.
        /// </summary>
        public int Rating { get; private set; }

        public string MessageKey { get; private set; }
        public float MessageUntil { get; private set; }

        public string MessageArg { get; private set; }

        void Refilter(bool keepSelection)
        {
            // The selection follows the item, not the row under it: filtering must
            // not silently change which test a press of Confirm starts.
            var picked = keepSelection && Selected < _shown.Count ? _shown[Selected] : -1;
            _shown = TestSearch.Filter(_entries, Query);
            var at = picked >= 0 ? _shown.IndexOf(picked) : -1;
            Top = 0;
            Select(at >= 0 ? at : 0);
            // A kept item is centred in the view when it can be, and not left at the top.
            if (at >= 0) Top = Mathf.Clamp(at - _rowsShown / 2, 0, Mathf.Max(0, _shown.Count - RowsShown));
        }

        Func<TestEntry, int, bool> _play;
        Action<TestBench> _keep;

        public void Open(IReadOnlyList<TestEntry> entries,
            Func<TestEntry, int, bool> play, Action<TestBench> keep)
        {
            // A null catalogue is treated as empty, so Play then does nothing.
            _entries = entries ?? new List<TestEntry>();
            _play = play;
            _keep = keep;
            Current = Stage.Pick;
            Refilter(true);
        }

        public void Close()
        {
            Current = Stage.Closed;
            SearchKeys = false;
            Playing = null;
            Text = string.Empty;
        }

        public void Handle(PlayerInputFrame frame, float now, bool activityOpen)
        {
            switch (Current)
            {
                case Stage.Pick:
                    HandlePick(frame, now);
                    break;
                case Stage.Playing:
                    // The activity closes itself when its rounds are used up; the bench
                    // notices that closure here rather than poking into the child.
                    if (!activityOpen) StartNotes();
                    break;
                case Stage.Notes:
                    HandleNotes(frame, now);
                    break;
            }
        }

        void HandlePick(PlayerInputFrame frame, float now)
        {
            if (frame.BackPressed)
            {
                Close();
                return;
            }
            if (!string.IsNullOrEmpty(frame.Text))
            {
                // Typed characters go into the search; a newline starts the highlighted test.
                var sifted = FeedbackText.Apply(Query, frame.Text, out var confirmed);
                if (sifted != Query)
                {
                    // The search stops at 60 characters.
                    Query = sifted.Length > 60 ? sifted.Substring(0, 60) : sifted;
                    Refilter(false);
                }
                if (confirmed)
                {
                    Play(now);
                    return;
                }
            }
            // Up/down moves the selection, left/right picks the round count.
            if (frame.MenuStep != 0) Select(Selected + frame.MenuStep);
            if (frame.MenuStepX != 0) PickCount(CountIndex + frame.MenuStepX);
            if (Mathf.Abs(frame.Zoom) > 0.01f) Scroll(frame.Zoom > 0f ? -3 : 3);
            // A swipe scrolls by rows in proportion to its length, at least one row.
            if (Mathf.Abs(frame.SwipeY) > 1f)
            {
                // One row for each 6% of the screen height the swipe covers; swiping up scrolls
                // down the list.
                var step = Mathf.RoundToInt(-frame.SwipeY / Mathf.Max(1f, Screen.height * 0.06f));
                if (step == 0) step = frame.SwipeY < 0f ? 1 : -1;
                Scroll(step);
            }
            if (frame.UsePressed) Play(now);
        }

        void HandleNotes(PlayerInputFrame frame, float now)
        {
            if (frame.BackPressed)
            {
                Skip(now);
                return;
            }
            if (!string.IsNullOrEmpty(frame.Text))
            {
                Text = Write(Text, frame.Text, out var confirmed);
                if (confirmed)
                {
                    Keep(now);
                    return;
                }
            }
            // Left/right rates from 1 up, so it can never step back to 0 (unrated); Rate itself
            // allows 0.
            if (frame.MenuStepX != 0) Rate(Mathf.Clamp(Rating + frame.MenuStepX, 1, 10));
            if (frame.UsePressed) Keep(now);
        }

        static string Write(string text, string typed, out bool confirmed)
        {
            confirmed = false;
            var builder = new StringBuilder(text ?? string.Empty);
            foreach (var character in typed)
            {
                if (character == '\b')
                {
                    if (builder.Length > 0) builder.Length -= 1;
                }
                else if (character == '\n' || character == '\r')
                {
                    confirmed = true;
                }
                else if (!char.IsControl(character) && builder.Length < 2000)
                {
                    builder.Append(character);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// One pressed key from the on-screen keyboard: into the search while picking,
        /// into the notes while taking them. Backspace and enter mean what they mean
        /// on a device keyboard; space, letters and digits are characters.
        /// </summary>
        public void TypeKey(char key)
        {
            var now = Time.time;
            if (Current == Stage.Pick)
            {
                if (key == '\n')
                {
                    Play(now);
                    return;
                }
                // Search text goes in lower case so screen keys match as typed ones do.
                var typed = key == '\b' ? key.ToString() : char.ToLowerInvariant(key).ToString();
                var sifted = FeedbackText.Apply(Query, typed, out var _);
                if (sifted == Query) return;
                Query = sifted.Length > 60 ? sifted.Substring(0, 60) : sifted;
                Refilter(false);
            }
            else if (Current == Stage.Notes)
            {
                if (key == '\n')
                {
                    Keep(now);
                    return;
                }
                var typed = key == '\b' ? key.ToString() : FeedbackText.Letter(Text, key).ToString();
                Text = Write(Text, typed, out var _);
            }
        }

        public void Select(int row)
        {
            if (_shown.Count == 0) { Selected = Top = 0; return; }
            Selected = Mathf.Clamp(row, 0, _shown.Count - 1);
            if (Selected < Top) Top = Selected;
            // Scrolls only as far as needed to bring the selection into view.
            if (Selected >= Top + RowsShown) Top = Selected - RowsShown + 1;
            Top = Mathf.Clamp(Top, 0, Mathf.Max(0, _shown.Count - RowsShown));
        }

        public void Scroll(int rows)
        {
            if (_shown.Count == 0) { Selected = Top = 0; return; }
            Top = Mathf.Clamp(Top + rows, 0, Mathf.Max(0, _shown.Count - RowsShown));
            // Keep the selected item on screen rather than scrolling it away.
            Selected = Mathf.Clamp(Selected, Top, Mathf.Min(_shown.Count - 1, Top + RowsShown - 1));
        }

        public void PickCount(int index)
        {
            CountIndex = Mathf.Clamp(index, 0, RunPlan.TestChoices.Length - 1);
        }

        public void Rate(int rating) => Rating = Mathf.Clamp(rating, 0, 10);

        public void ClearQuery()
        {
            Query = string.Empty;
            Refilter(false);
        }

        public void Play(float now)
        {
            if (Current != Stage.Pick || _shown.Count == 0 || _play == null) return;
            var entry = _entries[_shown[Selected]];
            Playing = entry;
            Answered = 0;
            Correct = 0;
            Finished = false;
            // Set before the callback so an activity that opens at once finds the bench already
            // waiting.
            Current = Stage.Playing;
            SearchKeys = false;
            // A refused start goes back to picking and names the test in the message.
            if (!_play(entry, Count))
            {
                Current = Stage.Pick;
                Playing = null;
                Say("test.bench.not_opened", now, entry.Title);
            }
        }

        void StartNotes()
        {
            Current = Stage.Notes;
            Text = string.Empty;
            Rating = 0;
            MessageKey = null;
        }

        public void Keep(float now)
        {
            if (Current != Stage.Notes) return;
            // A rating alone, or text alone, is enough to keep.
            if (string.IsNullOrWhiteSpace(Text) && Rating == 0)
            {
                // Say so rather than taking nothing: an empty run saved silently
                // is indistinguishable from one that was never offered.
                Say("test.bench.write_something", now);
                return;
            }
            // Called before BackToList, so the callback still sees the run's text and rating.
            _keep?.Invoke(this);
            BackToList();
            Say("test.bench.kept", now);
        }

        public void Skip(float now)
        {
            if (Current != Stage.Notes) return;
            BackToList();
            Say("test.bench.skipped", now);
        }

        void BackToList()
        {
            Current = Stage.Pick;
            Text = string.Empty;
            Rating = 0;
        }

        void Say(string key, float now, string arg = null)
        {
            MessageKey = key;
            MessageArg = arg;
            // Messages show for three seconds from now.
            MessageUntil = now + 3f;
        }
    }
}
