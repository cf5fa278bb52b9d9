using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Order
{
    /// <summary>
    /// Puts the parts of one whole in the order they come in.
    ///
    /// A speech and a short story run the same way, a beginning and then events that lead on from
    /// one another, so one game serves both. Only the line that opens the game and the rule that
    /// explains a wrong answer depend on the kind of thing it is, which the two callers pass in
    /// along with the list of wholes to draw on.
    /// </summary>
    public sealed class PartsOrderMaker : OrderMaker
    {
        // How many parts are put in order at each level.
        private static readonly int[] Parts = { 3, 3, 4, 5, 6, 6, 6, 6, 6 };

        // Seconds on the clock at each level; none at the first five.
        private static readonly int[] Clocks = { 0, 0, 0, 0, 0, 60, 45, 35, 25 };

        private readonly IReadOnlyList<List<string>> _wholes;
        private readonly string _askKey;
        private readonly string _whyKey;
        // Which whole a puzzle is drawn from and what it is called when it says why, one per whole.
        private readonly IReadOnlyList<string> _names;

        // The whole last drawn, so the next round uses another.
        private int _last = -1;

        public PartsOrderMaker(IReadOnlyList<List<string>> wholes, string askKey, string whyKey,
                               IReadOnlyList<string> names = null)
        {
            // Names, when given, must pair one to one with the wholes, since a puzzle's name is
            // looked up by the whole's index.
            if (names != null && names.Count != (wholes?.Count ?? 0))
                throw new ArgumentException("A name for each whole.", nameof(names));
            _names = names;

            // At least four wholes, so the pick that skips the last whole drawn always has others
            // to go to.
            if (wholes == null || wholes.Count < 4)
                throw new ArgumentException("Ordering needs at least four speeches or stories.", nameof(wholes));
            _wholes = wholes;
            _askKey = askKey ?? throw new ArgumentNullException(nameof(askKey));
            _whyKey = whyKey ?? throw new ArgumentNullException(nameof(whyKey));
        }

        public override int Levels => Parts.Length;

        public override OrderPuzzle Make(int level, Random random)
        {
            // Out-of-range levels are clamped to 1 to 9 rather than rejected.
            level = Math.Max(1, Math.Min(Levels, level));

            int pick = random.Next(_wholes.Count);
            // Shifting by one plus a random amount below the count lands on any whole but the
            // repeated one, evenly.
            if (pick == _last) pick = (pick + 1 + random.Next(_wholes.Count - 1)) % _wholes.Count;
            _last = pick;
            List<string> whole = _wholes[pick];

            var puzzle = new OrderPuzzle
            {
                PromptKey = _askKey,
                WhyKey = _whyKey,
                TimeLimit = Clocks[level - 1],
                Strip = true
            };
            if (_names != null) puzzle.PromptArgs = new[] { _names[pick] };

            // Parts are always the whole's first ones in their written order; a whole shorter than
            // the level asks for gives all of its parts.
            int count = Math.Min(Math.Min(Parts[level - 1], whole.Count), 8);
            for (int i = 0; i < count; i++) puzzle.Items.Add(whole[i]);
            return puzzle;
        }
    }
}
