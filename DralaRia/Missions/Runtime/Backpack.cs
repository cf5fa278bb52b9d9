using System;
using System.Collections.Generic;
using DralaRia.Missions.Definitions;

namespace DralaRia.Missions.Runtime
{
    /// <summary>
    /// Everything the player brought back from a mission, that is
    /// still in the world.
    ///
    /// Missions are written around two kinds of prize. One you keep
    /// (a gift, a tool, a lift) and one you are asked to give back
    /// to a named boy. That second time has to be remembered, or the
    /// ending asks the player to hand over something they already
    /// gave away.
    /// </summary>
    public sealed class Backpack
    {
        /// <summary>
        /// The tracker is asked afresh on every call, so a mission completed since the last read
        /// shows up here without being told.
        /// </summary>
        private readonly MissionTracker _missions;
        private readonly Func<string, bool> _isGiven;
        private readonly Action<string> _markGiven;

        public Backpack(
            MissionTracker missions,
            Func<string, bool> isGiven,
            Action<string> markGiven)
        {
            _missions = missions
                        ?? throw new ArgumentNullException(nameof(missions));
            // Without a store, nothing ever counts as handed over, so every gift stays in Gifts
            // and NextGift.
            _isGiven = isGiven ?? (id => false);
            // Without a store, GiveNext still raises Changed but remembers nothing, so the same
            // gift comes back next time.
            _markGiven = markGiven ?? (id => { });
        }

        /// <summary>Something was given away. Rebuild the scoreboard.</summary>
        public event Action Changed;

        /// <summary>
        /// The tools a completed mission put in the boy's hand. These
        /// are kept, whoever he tries to give them to, so they are not
        /// in CaughtSource and not in GiveNext.
        /// </summary>
        public IEnumerable<PrizeDefinition> Tools()
        {
            return OfKind(PrizeKinds.Tool, skipGiven: false);
        }

        /// <summary>
        /// The prizes the boy caught with a fishing net, one bug at a
        /// time. The game keeps that list, because DralaRia
        /// Missions cannot see the game.
        /// </summary>
        public Func<IEnumerable<PrizeDefinition>> CaughtSource { get; set; }

        /// <summary>The letter a sign or poster on this spot carries.</summary>
        public Func<string, string> NoteSource { get; set; }

        /// <summary>
        /// With no source set the net is empty, never null, so callers can loop over it directly.
        /// </summary>
        public IEnumerable<PrizeDefinition> Caught()
        {
            return CaughtSource?.Invoke() ?? Array.Empty<PrizeDefinition>();
        }

        /// <summary>
        /// Every prize the player is carrying, in order. This is what
        /// the inventory screen shows, so it has to match what the boy
        /// actually has in his hands.
        /// </summary>
        public IEnumerable<PrizeDefinition> Carried()
        {
            // Tools come before caught things, so the inventory lists mission prizes first in the
            // order the tracker won them.
            foreach (var tool in Tools()) yield return tool;
            foreach (var bug in Caught()) yield return bug;
        }

        /// <summary>
        /// Whether the boy is carrying the given prize.
        /// He has it if a completed mission gave it to him, or if it
        /// is in the net.
        /// </summary>
        public bool Has(string id)
        {
            // Any completed mission's prize counts here, whatever its kind, not only tools; given
            // gifts still count as had.
            if (HasTool(id)) return true;
            foreach (var bug in Caught())
                if (bug.Id == id) return true;
            return false;
        }

        /// <summary>
        /// What the label inside a prize says, or null.
        /// </summary>
        public string NoteOf(string id)
        {
            return NoteSource?.Invoke(id);
        }

        /// <summary>The unreturned prizes, in the order the missions won them.</summary>
        public IEnumerable<PrizeDefinition> Gifts()
        {
            return OfKind(PrizeKinds.Gift, skipGiven: true);
        }

        /// <summary>The next prize to hand over, or null when there are none left.</summary>
        public PrizeDefinition NextGift()
        {
            // Gifts is lazy, so this stops at the first unreturned gift without walking the rest.
            foreach (var gift in Gifts()) return gift;
            return null;
        }

        /// <summary>Whether this prize has been handed over.</summary>
        public bool IsGiven(string giftId)
        {
            return _isGiven(giftId);
        }

        /// <summary>
        /// Hands the next prize over and remembers it.
        ///
        /// <para>
        /// After this runs, the prize is gone from
        /// <see cref="Gifts"/> and from <see cref="NextGift"/>.
        /// </para>
        /// </summary>
        public PrizeDefinition GiveNext()
        {
            var gift = NextGift();
            if (gift == null) return null;

            // Marked before Changed fires, so a listener rebuilding from Gifts already sees the
            // gift gone.
            _markGiven(gift.Id);
            Changed?.Invoke();
            return gift;
        }

        private IEnumerable<PrizeDefinition> OfKind(string kind, bool skipGiven)
        {
            var seen = new HashSet<string>(StringComparer.Ordinal);
            // WonPrizes is the tracker's own cached list; this loop only reads it, and it is
            // rebuilt only when the tracker's version moves.
            foreach (var prize in _missions.WonPrizes())
            {
                if (prize.Kind != kind) continue;

                // The same prize is listed by every mission that
                // hands it out. The player holds it once.
                if (!seen.Add(prize.Id)) continue;
                // Skipping a given prize happens after seen.Add, so a duplicate of a given gift is
                // also skipped rather than returned by its second listing.
                if (skipGiven && _isGiven(prize.Id)) continue;

                yield return prize;
            }
        }

        /// <summary>
        /// Whether a completed mission gave the boy this prize.
        /// </summary>
        public bool HasTool(string id)
        {
            return _missions.HasPrize(id);
        }
    }
}
