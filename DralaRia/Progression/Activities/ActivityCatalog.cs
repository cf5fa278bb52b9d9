using System;
using System.Collections.Generic;

namespace DralaRia.Progression.Activities
{
    /// <summary>The answer to one poll.</summary>
    public enum GameVote
    {
        /// <summary>
        /// None is never stored: it is what Get returns when nothing is recorded, and Load drops
        /// it.
        /// </summary>
        None,
        /// <summary>
        /// A skip counts as an answer, so ShouldAsk turns false and the child is not asked again.
        /// </summary>
        Skipped,
        Liked,
        Disliked
    }

    /// <summary>
    /// What each child thinks of each game in the house.
    ///
    /// Keyed by seat and activity id.  It is the answer to "would you like
    /// to try this tomorrow?", and writing it down once means the day's
    /// plans are simply who said yes.
    /// </summary>
    public sealed class GameVotes
    {
        public const string LikedText = "liked";
        public const string DislikedText = "disliked";
        public const string SkippedText = "skipped";

        /// <summary>Raised when somebody's answer changes.</summary>
        public event Action Changed;

        /// <summary>What one child thinks of one game, if they've told us.</summary>
        public GameVote Get(int seat, string activityId)
        {
            // Dictionary lookups throw on a null key, so a null id reads as no answer.
            if (activityId == null) return GameVote.None;

            Dictionary<string, GameVote> forSeat;
            GameVote vote;
            return _votes.TryGetValue(seat, out forSeat)
                && forSeat.TryGetValue(activityId, out vote)
                ? vote
                : GameVote.None;
        }

        /// <summary>Do they say yes?</summary>
        public bool Likes(int seat, string activityId) =>
            Get(seat, activityId) == GameVote.Liked;

        /// <summary>
        /// Do we still owe them an answer?  The only time we ask is when
        /// they have nothing on this game at all — a skip or a vote are
        /// both answers.
        /// </summary>
        public bool ShouldAsk(int seat, string activityId) =>
            !string.IsNullOrEmpty(activityId) && Get(seat, activityId) == GameVote.None;

        /// <summary>Set an answer.  Does nothing if it's already the answer.</summary>
        public bool Vote(int seat, string activityId, bool liked) =>
            Set(seat, activityId, liked ? GameVote.Liked : GameVote.Disliked);

        /// <summary>
        /// Walk away from the question.  This is the rule that matters:
        /// being asked once and saying nothing is not a yes.
        ///
        /// Does nothing if they've already answered — a skip is for
        /// somebody who hasn't made their mind up, not for changing it.
        /// </summary>
        public bool Skip(int seat, string activityId) =>
            ShouldAsk(seat, activityId) && Set(seat, activityId, GameVote.Skipped);

        /// <summary>Flip between liking and disliking.</summary>
        public GameVote Toggle(int seat, string activityId)
        {
            if (string.IsNullOrEmpty(activityId)) return GameVote.None;

            // Anything but Liked becomes Liked, so a skipped or unanswered game turns into a yes
            // on the first toggle.
            var next = Likes(seat, activityId) ? GameVote.Disliked : GameVote.Liked;
            // Set returns false when the vote is already next, so Changed fires only on a real
            // change.
            Set(seat, activityId, next);
            return next;
        }

        /// <summary>Anybody here say yes?  That is what makes it tomorrow's plan.</summary>
        public bool AnyLikes(string activityId, IEnumerable<int> seats)
        {
            if (string.IsNullOrEmpty(activityId) || seats == null) return false;

            foreach (var seat in seats)
            {
                // Stops at the first yes; an empty seat list gives false.
                if (Likes(seat, activityId)) return true;
            }

            return false;
        }

        /// <summary>The games somebody's voted for.</summary>
        public List<string> LikedBy(int seat)
        {
            var liked = new List<string>();
            Dictionary<string, GameVote> forSeat;
            if (_votes.TryGetValue(seat, out forSeat))
            {
                foreach (var entry in forSeat)
                {
                    if (entry.Value == GameVote.Liked) liked.Add(entry.Key);
                }
            }
            // Ordinal sort keeps the order the same on every machine and culture.
            liked.Sort(StringComparer.Ordinal);
            return liked;
        }

        /// <summary>Every game anybody has answered about — so none are forgotten.</summary>
        public List<string> VotedGames()
        {
            var ids = new HashSet<string>(StringComparer.Ordinal);
            foreach (var forSeat in _votes.Values)
            {
                foreach (var id in forSeat.Keys) ids.Add(id);
            }

            var sorted = new List<string>(ids);
            sorted.Sort(StringComparer.Ordinal);
            return sorted;
        }

        /// <summary>How the house feels about one game.</summary>
        public VoteTally Tally(string activityId)
        {
            var liked = 0;
            var disliked = 0;
            var skipped = 0;

            // The counters are built before this check, but an empty id still returns an all-zero
            // tally.
            if (string.IsNullOrEmpty(activityId)) return default(VoteTally);

            foreach (var forSeat in _votes.Values)
            {
                GameVote vote;
                // Seats with no entry for this game add nothing to any count.
                if (!forSeat.TryGetValue(activityId, out vote)) continue;

                if (vote == GameVote.Liked) liked++;
                else if (vote == GameVote.Disliked) disliked++;
                else if (vote == GameVote.Skipped) skipped++;
            }

            return new VoteTally(liked, disliked, skipped);
        }

        /// <summary>For the save file.</summary>
        public Dictionary<string, Dictionary<string, string>> Export()
        {
            var result = new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal);

            foreach (var seat in _votes)
            {
                // Seats with no entries are left out, so the save file does not gain empty groups.
                if (seat.Value.Count == 0) continue;

                var games = new Dictionary<string, string>(StringComparer.Ordinal);
                foreach (var entry in seat.Value) games[entry.Key] = ToText(entry.Value);

                // Invariant culture writes the seat number the same way everywhere, matching the
                // parse in Load.
                result[seat.Key.ToString(System.Globalization.CultureInfo.InvariantCulture)] = games;
            }

            return result;
        }

        /// <summary>Put them back.</summary>
        public void Load(IDictionary<string, Dictionary<string, string>> saved)
        {
            // Clearing comes before the null check, so loading null leaves no votes at all.
            _votes.Clear();
            if (saved == null) return;

            foreach (var seat in saved)
            {
                int number;
                // Keys that are not whole numbers, or are negative, such as "-1", are dropped
                // whole with all their games.
                if (seat.Value == null
                    || !int.TryParse(seat.Key, System.Globalization.NumberStyles.Integer,
                        System.Globalization.CultureInfo.InvariantCulture, out number)
                    || number < 0)
                {
                    continue;
                }

                foreach (var entry in seat.Value)
                {
                    var vote = FromText(entry.Value);
                    // Unknown vote text maps to None and is dropped, so a bad entry cannot show up
                    // as an unanswered game.
                    if (vote == GameVote.None || string.IsNullOrEmpty(entry.Key)) continue;

                    // Store, not Set, so a load raises no Changed event for each entry.
                    Store(number, entry.Key, vote);
                }
            }
        }

        private bool Set(int seat, string activityId, GameVote vote)
        {
            // An empty id or the same vote as before changes nothing and reports false.
            if (string.IsNullOrEmpty(activityId) || Get(seat, activityId) == vote) return false;

            Store(seat, activityId, vote);
            // Changed is raised only after the vote is stored, so listeners read the new value.
            if (Changed != null) Changed();
            return true;
        }

        private void Store(int seat, string activityId, GameVote vote)
        {
            Dictionary<string, GameVote> forSeat;
            if (!_votes.TryGetValue(seat, out forSeat))
            {
                // Ordinal keys make ids case-sensitive: "Chess" and "chess" are two games.
                _votes[seat] = forSeat = new Dictionary<string, GameVote>(StringComparer.Ordinal);
            }

            forSeat[activityId] = vote;
        }

        private readonly Dictionary<int, Dictionary<string, GameVote>> _votes =
            new Dictionary<int, Dictionary<string, GameVote>>();

        private static string ToText(GameVote vote)
        {
            switch (vote)
            {
                case GameVote.Liked:
                    return LikedText;
                case GameVote.Disliked:
                    return DislikedText;
                // None also falls here, but Set and Load never store None, so only Skipped reaches
                // this branch.
                default:
                    return SkippedText;
            }
        }

        private static GameVote FromText(string text)
        {
            switch (text)
            {
                case LikedText:
                    return GameVote.Liked;
                case DislikedText:
                    return GameVote.Disliked;
                case SkippedText:
                    return GameVote.Skipped;
                // Matching is exact and case-sensitive: "Liked" is not read as a vote.
                default:
                    return GameVote.None;
            }
        }
    }
}
