/*
 * Builds yes-or-no sorting rounds from items with a text, a kind and a level. The prompt asks for
 * one kind: good fish are of that kind, and the rest are of the other. Items above a level-based
 * cap are left out, and items at the cap come first, so they are likelier to be shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DralaRia.MiniGames.Catch
{
	/// <summary>Things sorted by a yes-or-no rule: catch the ones of the kind the prompt asks for.</summary>
	public sealed class SortCatchMaker : CatchMaker
	{
		private static readonly int[] Counts = new int[] { 4, 5, 5, 6, 6, 6 };
		/// <summary>
		/// Highest item level a round may use, lowered to the highest level present.
		/// </summary>
		private static readonly int[] Hardest = new int[] { 1, 1, 2, 2, 3, 4 };

		private readonly List<(string text, bool yes, int level)> _items;
		/// <summary>The prompts' keys are this plus .yes or .no, and q.why.{key}.yes or q.why.{key}.no.</summary>
		private readonly string _key;
		private readonly int _itemLevels;

		public SortCatchMaker(IEnumerable<(string text, bool yes, int level)> items, string key)
		{
			_items = (items ?? throw new ArgumentNullException(nameof(items))).ToList();
			_key = key;
			if (_items.Count(i => i.yes) < 4 || _items.Count(i => !i.yes) < 4) throw new ArgumentException("Four things of each kind at least.", nameof(items));
			_itemLevels = _items.Max(i => i.level);
		}

		public override int Levels => Counts.Length;

		public override CatchRound Make(int level, Random random)
		{
			level = Math.Max(1, Math.Min(Levels, level));
			int count = Counts[level - 1];
			int hardest = Math.Min(_itemLevels, Hardest[level - 1]);
			// Level 1 always asks for yes, level 2 for no, and higher levels for either.
			bool yes = level == 1 || (level > 2 && random.Next(2) == 0);

			var pool = _items.Where(i => i.level <= hardest).ToList();
			pool.MixAny(random);
			// OrderByDescending keeps the shuffled order within each group, so hardest-level items
			// lead in random order.
			var ordered = pool.OrderByDescending(i => i.level == hardest ? 1 : 0).ToList();
			var keep = ordered.Where(i => i.yes == yes).ToList();
			var input = ordered.Where(i => i.yes != yes).ToList();
			int most = Math.Min(keep.Count, level == 1 ? 2 : random.Next(2, 4));
			// At level 4 there are six fish: two or three good and the rest wrong, fewer if the
			// pool runs short.
			int inputs = Math.Min(input.Count, count - most);

			var round = new CatchRound {
				PromptKey = _key + (yes ? ".yes" : ".no"),
				WhyKey = "q.why." + _key + (yes ? ".yes" : ".no"),
				Wide = true
			};
			var shown = new HashSet<string>(StringComparer.Ordinal);
			foreach ((string text, _, _) in keep) if (round.Fish.Count < most && shown.Add(text)) round.Fish.Add(new CatchFish { Label = text, Good = true });
			foreach ((string text, _, _) in input) if (round.Fish.Count < most + inputs && shown.Add(text)) round.Fish.Add(new CatchFish { Label = text, Good = false });
			round.Fish.Mix(random);
			round.WhyArgs = new string[] { string.Join("; ", round.Fish.Where(f => f.Good).Select(f => f.Label)) };
			return round;
		}
	}
}
