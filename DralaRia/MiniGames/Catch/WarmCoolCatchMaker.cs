/*
 * Builds warm-or-cool rounds of generated colours. The first fish made are good and come from the
 * asked side, and the rest come from the other side. Edge hues appear from level 3 and paler
 * colours from level 4.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.MiniGames.Questions.Makers;

namespace DralaRia.MiniGames.Catch
{
	/// <summary>Catch the warm colours, or the cool ones.</summary>
	public sealed class WarmCoolCatchMaker : CatchMaker
	{
		private static readonly int[] Counts = new int[] { 5, 6, 7, 8, 9, 9 };
		/// <summary>
		/// Every WarmEdge hue passes Warm, and no CoolEdge hue does.
		/// </summary>
		private static readonly double[] WarmEdge = new double[] { 340, 350, 50, 55 };
		private static readonly double[] CoolEdge = new double[] { 160, 170, 250, 260 };

		public override int Levels => Counts.Length;

		public static bool Warm(double hue) => hue >= 340 || hue <= 55;

		public override CatchRound Make(int level, Random random)
		{
			level = Math.Max(1, Math.Min(Levels, level));
			int count = Counts[level - 1];
			bool warm = level == 1 || (level > 2 && random.Next(2) == 0);
			// At level 2, with six fish, this gives two to four good ones.
			int most = level == 1 ? 2 : random.Next(2, Math.Min(4, count - 2) + 1);

			var round = new CatchRound {
				PromptKey = warm ? "catch.warm.ask" : "catch.cool.ask",
				WhyKey = warm ? "q.why.catch.warm" : "q.why.catch.cool"
			};
			var shown = new HashSet<string>(StringComparer.Ordinal);

			// A repeated hex label is skipped and retried; after 400 tries the round may hold
			// fewer fish.
			for (int i = 0; i < 400 && round.Fish.Count < count; i++) {
				bool good = round.Fish.Count < most;
				bool side = good ? warm : !warm;
				bool edge = level >= 3 && random.Next(2) == 0;
				// Plain hues are 0 to 45 for warm and 185 to 235 for cool.
				double hue = side
					? edge ? WarmEdge[random.Next(WarmEdge.Length)] : random.Next(0, 46)
					: edge ? CoolEdge[random.Next(CoolEdge.Length)] : random.Next(185, 236);
				bool pale = level >= 4 && random.Next(2) == 0;
				int color = Paint.FromHsv(hue, pale ? 0.6 : 0.85, pale && random.Next(2) == 0 ? 0.75 : 0.92);
				string text = ColorsCatchMaker.Hex(color);
				if (!shown.Add(text)) continue;
				round.Fish.Add(new CatchFish { Label = text, Good = good });
			}
			round.Fish.Mix(random);
			return round;
		}
	}
}
