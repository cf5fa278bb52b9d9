/*
 * Builds food-group rounds. The constructor keeps foods that have a name and a group, and only
 * groups of four or more foods. Make picks a group other than the one in _last and offers foods
 * from it among foods of other groups. Labels are compared ignoring case, so one name never shows
 * twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Questions;

namespace DralaRia.MiniGames.Catch
{
	/// <summary>One food group, and anything on the plate that belongs to it. Never the same group twice in a row.</summary>
	public sealed class PlateCatchMaker : CatchMaker
	{
		private static readonly int[] Counts = new int[] { 4, 5, 5, 6, 6, 6 };
		/// <summary>
		/// Upper bound for good fish: two at levels 1 to 3, two or three later, and never more than
		/// the group holds.
		/// </summary>
		private static readonly int[] Most = new int[] { 2, 2, 2, 3, 3, 3 };

		private readonly List<Food> _foods;
		private readonly List<string> _groups;
		private string _last;

		public PlateCatchMaker(IEnumerable<Food> foods)
		{
			_foods = (foods ?? throw new ArgumentNullException(nameof(foods)))
				.Where(f => !string.IsNullOrWhiteSpace(f?.Name) && !string.IsNullOrWhiteSpace(f.Group)).ToList();
			_groups = _foods.Select(f => f.Group).Distinct().Where(g => _foods.Count(f => f.Group == g) >= 4).ToList();
			if (_groups.Count < 2) throw new ArgumentException("Two groups of four foods at least.", nameof(foods));
		}

		public override int Levels => Counts.Length;

		public override CatchRound Make(int level, Random random)
		{
			level = Math.Max(1, Math.Min(Levels, level));
			string group;
			// Ends because the constructor demands at least two groups.
			do {
				group = _groups[random.Next(_groups.Count)];
			} while (group == _last);
			_last = group;
			var goods = _foods.Where(f => f.Group == group).ToList();
			var others = _foods.Where(f => f.Group != group).ToList();
			goods.MixAny(random);
			others.MixAny(random);
			int most = Math.Min(goods.Count, random.Next(2, Most[level - 1] + 1));

			var round = new CatchRound {
				PromptKey = "catch.plate.ask",
				PromptArgs = new string[] { Ask.Key("q.plate.group." + group) },
				WhyKey = "q.why.catch.plate",
				Wide = true
			};
			var shown = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			// shown.Add runs first here, so every name in the group is recorded, and a food
			// elsewhere with the same name never appears as a wrong fish.
			foreach (Food food in goods) if (shown.Add(food.Name) && round.Fish.Count < most) round.Fish.Add(new CatchFish { Label = food.Name, Good = true });
			foreach (Food food in others) if (round.Fish.Count < Counts[level - 1] && shown.Add(food.Name)) round.Fish.Add(new CatchFish { Label = food.Name, Good = false });
			round.Fish.Mix(random);
			round.WhyArgs = new string[] { Ask.Key("q.plate.group." + group), string.Join(", ", round.Fish.Where(f => f.Good).Select(f => f.Label)) };
			return round;
		}
	}
}
