using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Link
{
    /// <summary>
    /// One round: what to join, the terms on the left, their matches (and any extras) on the right, the
    /// reason for each left term, and an optional study time before joining opens.
    /// </summary>
    public sealed class LinkRound
    {
        public string PromptKey { get; set; }

        /// <summary>The terms to join, in the order the maker dealt them.</summary>
        public List<string> Left { get; } = new List<string>();
        /// <summary>The matches and the extras, mixed.</summary>
        public List<string> Right { get; } = new List<string>();
        /// <summary>For each left term, the index of its match on the right.</summary>
        public List<int> Partner { get; } = new List<int>();
        /// <summary>The reason for each left term, said when it is joined wrongly; may be shorter than Left.</summary>
        public List<(string, string[])> Why { get; } = new List<(string, string[])>();

        /// <summary>How long the pairs are shown before joining opens, in seconds. Zero is no study.</summary>
        public double StudySeconds { get; set; }
        public string StudyKey { get; set; }

        /// <summary>Deals a round: each pair's first term goes left, its match right, the extras join the
        /// matches, and the right side is mixed.</summary>
        public static LinkRound Of(string promptKey, IEnumerable<(string, string)> pairs, IEnumerable<string> extras,
            Random random, IEnumerable<(string, string[])> why = null)
        {
            var round = new LinkRound { PromptKey = promptKey };
            var matches = new List<string>();
            foreach (var (left, right) in pairs)
            {
                round.Left.Add(left);
                matches.Add(right);
            }
            var all = new List<string>(matches);
            if (extras != null) all.AddRange(extras);
            // The positions on the right are mixed; Partner follows each match to where it lands.
            var order = new List<int>();
            for (int i = 0; i < all.Count; i++) order.Add(i);
            Mix(order, random);
            foreach (int i in order) round.Right.Add(all[i]);
            for (int i = 0; i < matches.Count; i++) round.Partner.Add(order.IndexOf(i));
            if (why != null) round.Why.AddRange(why);
            return round;
        }

        public static void Mix<T>(List<T> list, Random random)
        {
            // This is a Fisher–Yates shuffle of the list in place.
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }
    }

    /// <summary>Makes the round for a level, drawing from the caller's random.</summary>
    public abstract class LinkMaker
    {
        public abstract int Levels { get; }
        public abstract LinkRound Make(int level, Random random);
    }
}
