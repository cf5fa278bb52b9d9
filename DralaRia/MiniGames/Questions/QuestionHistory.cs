using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Questions
{
    /// <summary>
    /// What the game has recently asked, so that a session does not meet the same
    /// question twice. Only the most recent questions are remembered.
    /// </summary>
    public sealed class QuestionHistory
    {
        /// <summary>
        /// Never below 8, whatever the constructor is given.
        /// </summary>
        private readonly int _capacity;
        /// <summary>
        /// Counts every question remembered, so a larger value always means asked later, and no two
        /// remembered questions share a time.
        /// </summary>
        private long _clock;

        /// <summary>When each remembered question was asked, in play-through order.</summary>
        private readonly Dictionary<string, long> _askedAt = new();

        public QuestionHistory(int capacity = 400)
        {
            _capacity = capacity < 8 ? 8 : capacity;
        }

        public int Count => _askedAt.Count;

        /// <summary>
        /// When a question was last asked, in the order the questions were played in.
        /// A question never asked, or long since forgotten, gives -1.
        /// </summary>
        public long LastAsked(string signature)
        {
            // A null signature gives -1, as a question never asked does.
            return signature != null && _askedAt.TryGetValue(signature, out var at) ? at : -1;
        }

        /// <summary>Records a question asked now, forgetting those asked longest ago first.</summary>
        public void Remember(string signature)
        {
            if (signature == null)
            {
                return;
            }

            // Remembering a question again moves it to now, so a repeated question is forgotten
            // later.
            _askedAt[signature] = ++_clock;

            if (_askedAt.Count <= _capacity)
            {
                return;
            }

            /// Forgetting the oldest quarter rather than one question at a time, so that
            /// a new minimum is not sought for every question remembered.
            var times = new List<long>(_askedAt.Values);
            times.Sort();
            // Times are distinct, so everything up to and including the quarter mark goes: with
            // capacity 400, the 401st question forgets the 101 oldest and leaves 300.
            var cutoff = times[times.Count / 4];
            var forgotten = new List<string>();
            foreach (var pair in _askedAt)
            {
                if (pair.Value <= cutoff)
                {
                    forgotten.Add(pair.Key);
                }
            }

            foreach (var old in forgotten)
            {
                _askedAt.Remove(old);
            }
        }
    }
}
