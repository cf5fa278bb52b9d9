using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Questions.Makers
{
	/// <summary>
	/// Makes fair-deal questions on priced goods.  On odd levels some of a few goods are
	/// given and the child works out how many of another good are worth the same; on even
	/// levels a number of one good is wanted and the child picks which mix of other goods
	/// is worth exactly that.
	/// </summary>
	public sealed class FairDealMaker : QuestionMaker
	{
		private readonly SkillGameContent _content;

		public FairDealMaker(SkillGameContent content)
		{
			_content = content ?? throw new ArgumentNullException(nameof(content));
		}

		public override int Levels => 10;

		public override Question Make(int level, Random random)
		{
			double clock = Facts.Clock(level, 7, 40, 5);
			switch (level)
			{
				case 1:
				case 3:
				case 5:
				case 7:
				case 9:
					return HowMany(level, clock, random);
				default:
					return WhichOffer(level, clock, random);
			}
		}

		/// <summary>
		/// How many of the last good are worth the others given: prices on 100p up to level 3,
		/// 50p on level 5 and 10p after; two goods, three on level 9.  The answer stays
		/// between 2 and 12 on level 1 and 20 after; a deal that will not come out whole after
		/// 400 tries has its first count made a multiple that divides out.
		/// </summary>
		private Question HowMany(int level, double clock, Random random)
		{
			int step = level <= 3 ? 100 : level == 5 ? 50 : 10;
			int most = level == 1 ? 12 : 20;
			for (int attempt = 0; ; attempt++)
			{
				var things = Money.Some(Money.Priceable(_content.Goods, step), level == 9 ? 3 : 2, random);
				var prices = new List<int>();
				foreach (var thing in things) prices.Add(Money.PriceOf(thing, step, random));
				var wanted = things[things.Count - 1];
				int price = prices[prices.Count - 1];
				// Equal prices would make the answer just the given count, so such draws are
				// skipped.
				if (prices[0] == price || (level == 9 && prices[1] == price)) continue;

				var given = new List<int>();
				int total = 0;
				for (int i = 0; i < things.Count - 1; i++)
				{
					given.Add(Ask.Between(random, 2, level == 9 ? 6 : 10));
					total += given[i] * prices[i];
				}
				int answer = total / price;
				// The answer must be whole and between 2 and most; until 400 tries have passed the
				// deal is redrawn.
				if (total % price != 0 || answer < 2 || answer > most)
				{
					if (attempt < 400) continue;
					// Making the first count a multiple of price divided by the gcd makes its
					// worth divisible by price; on level 9 the second good can still break that,
					// so the loop tries again.
					given[0] = price / Ask.Gcd(prices[0], price) * Ask.Between(random, 2, 3);
					total = given[0] * prices[0] + (level == 9 ? given[1] * prices[1] : 0);
					if (total % price != 0 || total / price < 2) continue;
					answer = total / price;
				}

				var lines = new List<Picture>();
				for (int i = 0; i < given.Count; i++)
					lines.Add(Facts.Line("q.money.line.give", given[i].ToString(), things[i].Many, Money.Text(prices[i]), things[i].Each));
				lines.Add(Facts.Line("q.money.line.get", wanted.Many, Money.Text(price), wanted.Each));
				var parts = new List<string>();
				for (int i = 0; i < given.Count; i++)
					parts.Add(given[i] + " × " + Money.Text(prices[i]));

				var question = new Question
				{
					PromptKey = wanted.Feminine ? "q.fair.ask.f" : "q.fair.ask.m",
					Picture = Facts.Of(lines),
					TimeLimit = clock
				}.Because("q.why.fair_deal.how_many", Money.Plus(parts), Money.Text(total), Money.Text(price), wanted.Each, answer, wanted.Many);
				// Dividing the total by 100 offers the pounds as a wrong answer.
				return Ask.WithNumbers(question, answer, new[] { given[0], answer + 1, answer - 1, answer * 2, total / 100 },
					level == 1 ? 3 : 4, random, false, 1);
			}
		}

		/// <summary>
		/// Which mix of goods is worth a number of the first good: prices on 100p up to
		/// level 4, 50p on level 6 and 10p after; two to five goods on offer, two of them
		/// mixed, three on level 10.  Wrong offers are the right mix with a count moved,
		/// sometimes with a good added, and never worth the same.
		/// </summary>
		private Question WhichOffer(int level, double clock, Random random)
		{
			int step = level <= 4 ? 100 : level == 6 ? 50 : 10;
			int offered = level == 2 ? 2 : level == 4 ? 3 : level > 8 ? 5 : 4;
			int mixed = level <= 8 ? 2 : 3;
			for (int attempt = 0; attempt < 2000; attempt++)
			{
				var things = Money.Some(Money.Priceable(_content.Goods, step), offered + 1, random);
				var prices = new List<int>();
				foreach (var thing in things) prices.Add(Money.PriceOf(thing, step, random));
				// Distinct prices keep two goods from being swapped for one another at the same
				// worth.
				if (new HashSet<int>(prices).Count != prices.Count) continue;

				var mix = new int[offered];
				var chosen = Ask.Distinct(random, offered, Math.Min(mixed, offered));
				int total = 0;
				foreach (int i in chosen)
				{
					mix[i] = Ask.Between(random, 1, 4);
					total += mix[i] * prices[i + 1];
				}
				int price = prices[0];
				// The wanted count must be whole and between 2 and 10.
				if (total % price != 0 || total / price < 2 || total / price > 10) continue;
				int count = total / price;

				var wrong = new List<string>();
				for (int tries = 0; tries < 40 && wrong.Count < 6; tries++)
				{
					var other = (int[])mix.Clone();
					int moved = Ask.Pick(chosen, random);
					// A count moved below zero is held at 0.
					other[moved] = Math.Max(0, other[moved] + (random.Next(2) == 0 ? 1 : -1) * Ask.Between(random, 1, 2));
					if (random.Next(3) == 0) other[random.Next(offered)]++;
					int worth = 0;
					bool any = false;
					for (int i = 0; i < offered; i++)
					{
						worth += other[i] * prices[i + 1];
						any |= other[i] > 0;
					}
					string text = MixText(other, things);
					// Kept only if not empty, worth a different amount from the right mix, and not
					// already listed, so no wrong offer is also fair.
					if (any && worth != total && !wrong.Contains(text)) wrong.Add(text);
				}
				// Fewer than three wrong offers cannot fill the choices, so the deal is redrawn.
				if (wrong.Count < 3) continue;

				var lines = new List<Picture>
				{
					Facts.Line("q.money.line.give", count.ToString(), things[0].Many, Money.Text(price), things[0].Each)
				};
				for (int i = 0; i < offered; i++)
					lines.Add(Facts.Line("q.money.line.price", things[i + 1].One, Money.Text(prices[i + 1])));
				var parts = new List<string>();
				for (int i = 0; i < offered; i++)
					if (mix[i] > 0) parts.Add(Money.Times(mix[i], prices[i + 1]));

				var question = new Question
				{
					PromptKey = "q.fair.ask.offer",
					Picture = Facts.Of(lines),
					ChooseOnly = true,
					TimeLimit = clock
				}.Because("q.why.fair_deal.offer", count, Money.Text(price), Money.Text(total), MixText(mix, things), Money.Plus(parts));
				return Ask.WithTexts(question, MixText(mix, things), wrong, level == 2 ? 3 : 4, random);
			}
			throw new InvalidOperationException("No fair deal found.");
		}

		/// <summary>A mix of the offered goods as text, e.g. "a banana + 3 oranges".</summary>
		private static string MixText(int[] mix, List<PricedThing> things)
		{
			var parts = new List<string>();
			for (int i = 0; i < mix.Length; i++)
				if (mix[i] > 0) parts.Add(mix[i] == 1 ? things[i + 1].One : mix[i] + " " + things[i + 1].Many);
			return string.Join(" + ", parts);
		}
	}
}
