/*
 * Wraps a dialogue session for the UI, reporting the current speaker, line and choices while the
 * session is open, and keeping a wrapping choice cursor. Opening replaces and ends any prior
 * session; each step resets the cursor and closes the wrapper once the session finishes.
 */
using System.Collections.Generic;
using DralaRia.Dialogue.Definitions;
using DralaRia.Dialogue.Runtime;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed class DialogueController
    {
        private static readonly IReadOnlyList<DialogueChoice> NoChoices = new DialogueChoice[0];

        private DialogueSession _session;

        public bool IsOpen => _session != null && !_session.IsFinished;
        public string SpeakerKey => IsOpen ? _session.SpeakerKey : null;
        public string CurrentLineKey => IsOpen ? _session.LineKey : null;
        public string WrittenLine => IsOpen ? _session.WrittenLine : null;
        public bool IsLastLine => IsOpen && _session.IsLastLine;
        public bool HasChoices => IsOpen && _session.HasChoices;
        public IReadOnlyList<DialogueChoice> Choices => IsOpen ? _session.Choices : NoChoices;
        public int Selected { get; private set; }

        public Transform Anchor { get; private set; }

        public void Open(DialogueSession session, Transform anchor)
        {
            // Null or already finished sessions are ignored and leave any current session open.
            if (session == null || session.IsFinished) return;

            Close();
            _session = session;
            Anchor = anchor;
            Selected = 0;
        }

        public void Advance()
        {
            if (!IsOpen) return;

            // On a choice line, advancing confirms the highlighted choice instead of moving on.
            if (_session.HasChoices)
            {
                Choose(Selected);
                return;
            }

            _session.Advance();
            AfterStep();
        }

        public void Choose(int index)
        {
            // A choice the session rejects leaves the selection and session as they were.
            if (!IsOpen || !_session.Choose(index)) return;
            AfterStep();
        }

        public void MoveSelection(int step)
        {
            int count = Choices.Count;
            if (count == 0 || step == 0) return;
            // Wraps both ways: with 3 choices, 0 stepping by -1 gives (-1 % 3 + 3) % 3 = 2.
            Selected = ((Selected + step) % count + count) % count;
        }

        public void Close()
        {
            // Ends a session only if it has not finished itself.
            if (_session != null && !_session.IsFinished) _session.End();
            _session = null;
            Anchor = null;
        }

        private void AfterStep()
        {
            Selected = 0;
            if (_session == null || _session.IsFinished) Close();
        }
    }
}
