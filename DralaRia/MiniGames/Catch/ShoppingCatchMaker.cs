/*
 * Builds a memory round. It draws distinct trimmed words, shows the first listed of them for
 * study, and makes every drawn word a fish, good only if it was listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DralaRia.MiniGames.Catch
{
	/// <summary>Memorise a shopping list, then catch the things that were on it.</summary>
	public sealed class ShoppingCatchMaker : CatchMaker
	{
		private static readonly int[] Listed = new int[] { 2, 3, 3, 4, 4, 5, 5, 6, 6, 7 };
		private static readonly int[] Others = new int[] { 2, 2, 3, 3, 3, 3, 3, 3, 3, 2 };
		/// <summary>
		/// Seconds of study per listed word; at level 1, two listed words give 2.5 × 2 = 5 seconds.
		/// </summary>
		private static readonly double[] Look = new double[] { 2.5, 2.5, 2.2, 2.2, 2, 2, 1.8, 1.6, 1.4, 1.2 };

		private readonly IReadOnlyList<string> _words;

		public ShoppingCatchMaker(IReadOnlyList<string> words)
		{
			if (words == null || words.Count < 16) throw new ArgumentException("The shopping list needs at least 16 words.", nameof(words));
			_words = words;
		}

		public override int Levels => Listed.Length;

		public override CatchRound Make(int level, Random random)
		{
			level = Math.Max(1, Math.Min(Levels, level));
			var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			var everything = new List<string>();
			int many = Listed[level - 1] + Others[level - 1];
			// Makes at most 2000 draws, so a list with few distinct words can leave everything
			// short. Listed then shrinks to keep two unlisted words; with only three words found,
			// listed is 1.
			for (int tries = 0; tries < 2000 && everything.Count < many; tries++) {
				string word = _words[random.Next(_words.Count)]?.Trim();
				if (!string.IsNullOrEmpty(word) && seen.Add(word)) everything.Add(word);
			}
			// Two invented words at least, or knowing what the list said would be beside the point.
			int listed = Math.Min(Listed[level - 1], everything.Count - 2);

			var round = new CatchRound {
				PromptKey = "catch.list.ask",
				WhyKey = "q.why.catch.list",
				StudyKey = "q.shopping_list.look",
				StudySeconds = Look[level - 1] * listed
			};
			for (int i = 0; i < everything.Count; i++) round.Fish.Add(new CatchFish { Label = everything[i], Good = i < listed });
			// StudyLines and WhyArgs take the draw order, since the fish are mixed only
			// afterwards.
			round.StudyLines.AddRange(everything.GetRange(0, listed));
			round.WhyArgs = new string[] { string.Join(", ", round.StudyLines) };
			round.Fish.Mix(random);
			return round;
		}
	}
}
