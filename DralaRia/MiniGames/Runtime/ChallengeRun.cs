using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Runtime
{
    /// <summary>
    /// A place of the trail, played as a challenge: three activities, four steps each, and three
    /// quarters right overall wins the place's medal, with a coin prize on top.
    /// </summary>
    /// <remarks>
    /// The host runs the stages as ordinary rounds; this object only keeps the count.
    /// </remarks>
    public sealed class ChallengeRun
    {
        /// <summary>Activities picked for a challenge.</summary>
        public const int Stages = 3;
        /// <summary>Steps counted per stage.</summary>
        public const int StageSteps = 4;
        /// <summary>Coins for the whole place, not per stage.</summary>
        public const int Prize = 20;

        private readonly List<string> _activities;

        /// <summary>A challenge for a place of the trail, in the order its stages will be played.</summary>
        public ChallengeRun(string place, IEnumerable<string> activities)
        {
            Place = place;
            _activities = new List<string>(activities ?? throw new ArgumentNullException(nameof(activities)));
            if (_activities.Count == 0) throw new ArgumentException("A challenge needs a game.", nameof(activities));
        }

        /// <summary>The place this challenge belongs to.</summary>
        public string Place { get; }

        /// <summary>
        /// Identifier under which a place's challenge is recorded as passed.
        /// </summary>
        public static string PassId(string place) => "challenge." + place;

        /// <summary>Stages this challenge has, one per activity.</summary>
        public int StageCount => _activities.Count;

        /// <summary>Stages finished so far.</summary>
        public int StagesDone { get; private set; }

        /// <summary>Stage the child is on now, first being one.</summary>
        public int StageNumber => Math.Min(StagesDone + 1, StageCount);

        /// <summary>The activity to play now, null when none remains.</summary>
        public string Current => Done ? null : _activities[StagesDone];

        /// <summary>Correct answers across the stages so far.</summary>
        public int Correct { get; private set; }

        /// <summary>Answers recorded so far, four per stage played.</summary>
        public int Answered { get; private set; }

        /// <summary>Steps in the whole challenge: four a stage.</summary>
        public int Total => StageCount * StageSteps;

        /// <summary>Correct needed to win the place: three quarters, rounded up, taken over the whole
        /// rather than any single stage.</summary>
        public int Needed => (Total * 3 + 3) / 4;

        /// <summary>True when every stage has been played, whether the medal was earned or not.</summary>
        public bool Done => StagesDone >= StageCount;

        /// <summary>True when the challenge was played and the line was reached over all of its stages.</summary>
        public bool Won => Done && Correct >= Needed;

        /// <summary>
        /// Coins the challenge paid, written by the host.
        /// </summary>
        public int CoinsWon { get; set; }

        /// <summary>
        /// Records a stage's correct answers, clamped to the stage's steps, and moves on.
        /// </summary>
        public void StageFinished(int correct)
        {
            if (Done) return;
            // A stage always counts four answers, however many were reported, and its correct ones
            // are clamped to 0 to 4.
            Correct += Math.Max(0, Math.Min(StageSteps, correct));
            Answered += StageSteps;
            StagesDone += 1;
        }

        /// <summary>
        /// Picks three different activities from the candidates. Null when there are not that many.
        /// </summary>
        public static List<string> Pick(IReadOnlyList<string> candidates, Random random)
        {
            if (candidates == null || candidates.Count < Stages) return null;
            var pool = new List<string>(candidates);
            var picked = new List<string>();
            // Each pick is taken out of the pool, so the three activities are different as long as
            // the candidate entries are.
            while (picked.Count < Stages)
            {
                int i = random.Next(pool.Count);
                picked.Add(pool[i]);
                pool.RemoveAt(i);
            }
            return picked;
        }
    }
}
