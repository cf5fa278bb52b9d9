/*
 * Builds a colour-mixing round. It picks one entry from ColorMixingMaker.Mixes whose fourth item
 * suits the level, shows the entry's third colour as a swatch, and offers the first two colours as
 * the good fish. Others then supplies wrong colours from Base, using Primaries to leave out any
 * colour that is an ingredient or is made of the ingredients' parts. Hex turns every colour into
 * its label.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DralaRia.MiniGames.Questions.Makers;

namespace DralaRia.MiniGames.Catch
{
	/// <summary>Mix two colours, keep the mixture.</summary>
	public sealed class ColorsCatchMaker : CatchMaker
	{
		public override int Levels => 6;

		private static readonly int[] Base = new int[] { 15022389, 16635957, 1991638, 16777215, 2236962, 16485376, 4431943, 9315498 };

		public static string Hex(int color) => "#" + color.ToString("X6", CultureInfo.InvariantCulture);

		/// <summary>
		/// Breaks a colour into parts: itself when Paint.Primary accepts it, a fixed pair for three
		/// of the Base colours, and an empty array for anything else.
		/// </summary>
		public static int[] Primaries(int color)
		{
			if (Paint.Primary(color)) return new int[] { color };
			if (color == 16485376) return new int[] { 15022389, 16635957 };
			if (color == 4431943) return new int[] { 1991638, 16635957 };
			if (color == 9315498) return new int[] { 15022389, 1991638 };
			return Array.Empty<int>();
		}

		public static List<int> Others((int, int, int, int) mix)
		{
			var others = new List<int>();
			var seen = Primaries(mix.Item1).Concat(Primaries(mix.Item2)).ToList();
			foreach (int colour in Base) {
				if (colour == mix.Item1 || colour == mix.Item2) continue;
				bool grey = colour == 16777215 || colour == 2236962;
				// When the mixture is this one colour, only the two grey Base colours can be wrong
				// fish.
				if (mix.Item3 == 7951688 && !grey) continue;
				if (seen.Contains(colour)) continue;
				int[] parts = Primaries(colour);
				if (parts.Length == 2 && parts.All(seen.Contains)) continue;
				others.Add(colour);
			}
			return others;
		}

		public override CatchRound Make(int level, Random random)
		{
			level = Math.Max(1, Math.Min(Levels, level));
			var fromLevel = ColorMixingMaker.Mixes
				.Where(m => level == 1 ? m.Item4 == 1
					: level == 2 ? m.Item4 == 2
					: level == 3 ? m.Item4 <= 2
					: level == 4 ? m.Item4 == 4
					: level == 5 ? m.Item4 == 5
					: true).ToList();
			var mix = fromLevel[random.Next(fromLevel.Count)];
			var others = Others(mix);
			others.MixAny(random);
			// Level 1 shows two wrong fish, levels 2 and 3 show three, and higher levels show
			// four, but never more than Others found.
			int wrongs = Math.Min(others.Count, level == 1 ? 2 : level <= 3 ? 3 : 4);

			var round = new CatchRound {
				PromptKey = "catch.colors.ask",
				Swatch = Hex(mix.Item3),
				WhyKey = ColorMixingMaker.Why(mix.Item1, mix.Item2, mix.Item3),
				WhyArgs = new string[] { Paint.Name(mix.Item1), Paint.Name(mix.Item2), Paint.Name(mix.Item3) }
			};
			round.Fish.Add(new CatchFish { Label = Hex(mix.Item1), Good = true });
			round.Fish.Add(new CatchFish { Label = Hex(mix.Item2), Good = true });
			foreach (int colour in others.GetRange(0, wrongs)) round.Fish.Add(new CatchFish { Label = Hex(colour), Good = false });
			round.Fish.Mix(random);
			return round;
		}
	}
}
