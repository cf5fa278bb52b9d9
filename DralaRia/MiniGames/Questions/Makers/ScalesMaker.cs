using System;
using System.Collections.Generic;
using System.Linq;

namespace DralaRia.MiniGames.Questions.Makers
{
	/// <summary>
	/// Makes scales questions.  Tokens hang in pairs on a beam, each pair with a count on
	/// either side, and the child works out how many of one token balance a given number of
	/// another by multiplying along the chain of pairs.
	/// </summary>
	/// <remarks>
	/// The shape and the answer travel to the picture as data, in quadruples:
	///
	/// <code>
	///   left token, left count,  right token, right count,  ...,  left token, left count,  right token, -1
	/// </code>
	///
	/// The last quadruple's -1 is the count asked for.
	/// </remarks>
	public sealed class ScalesMaker : QuestionMaker
	{
		/// <summary>Five levels from <see cref="Make"/> and four from <see cref="Chains"/>.</summary>
		public override int Levels => 9;

		/// <summary>
		/// 1-2 two tokens, one pair;  3-4 three tokens, two pairs, the asked pair stepped by
		/// 1 (level 3) or 2 (level 4);  5 two tokens with an even count against an odd step;
		/// 6-9 see <see cref="Chains"/>.
		/// </summary>
		public override Question Make(int level, Random random)
		{
			if (level > 5) return Chains(level, random);

			// Three distinct tokens and three distinct shapes are drawn even on levels with two,
			// so the same draw serves every level.
			var tokens = Ask.Distinct(random, 8, 3);
			var shapes = Ask.Distinct(random, 6, 3);
			int first = Token.Make(shapes[0], tokens[0], false);
			int second = Token.Make(shapes[1], tokens[1], false);
			int third = Token.Make(shapes[2], tokens[2], false);

			var hanging = new List<int>();
			int times;
			object[] why;
			if (level == 1 || level == 2)
			{
				int down = Ask.Between(random, 2, level == 1 ? 3 : 4);
				int count = level == 1 ? 2 : Ask.Between(random, 2, 4);
				hanging.AddRange(new[] { first, 1, second, down, first, count, second, -1 });
				// Level 1 gives down 2 or 3 times count 2, so 4 or 6; level 2 gives at most 4 × 4
				// = 16.
				times = down * count;
				why = Weights(new[] { shapes[0], shapes[1] }, new[] { 1 }, new[] { down }, count, times);
			}
			else if (level == 3 || level == 4)
			{
				int firstStep = Ask.Between(random, 2, 3);
				int secondStep = Ask.Between(random, 2, 3);
				int down = level == 3 ? 1 : 2;
				// The asked pair weighs the first token against the third, so the answer
				// multiplies both steps by the asked count, e.g. 2 × 3 × 2 = 12 on level 4.
				hanging.AddRange(new[] { first, 1, second, firstStep, second, 1, third, secondStep, first, down, third, -1 });
				times = firstStep * secondStep * down;
				why = Weights(new[] { shapes[0], shapes[1], shapes[2] }, new[] { 1, 1 }, new[] { firstStep, secondStep }, down, times);
			}
			else
			{
				// an even count on the left of the first pair, an odd count asked about
				int big = Ask.Between(random, 1, 3);
				// An odd count of 5, 7 or 9, so halving the even pair 2 against big × 2 is needed
				// before multiplying, e.g. 2 against 4 with 7 asked gives 14.
				int odd = Ask.Between(random, 2, 4) * 2 + 1;
				hanging.AddRange(new[] { first, 2, second, big * 2, first, odd, second, -1 });
				times = big * odd;
				why = Weights(new[] { shapes[0], shapes[1] }, new[] { 2 }, new[] { big * 2 }, odd, times);
			}

			var question = new Question
			{
				PromptKey = "q.scales.ask",
				Picture = Picture.Of(PictureKind.Scales, hanging.ToArray())
			}.Because(WhyKey(why), why);
			// The wrong answers sit one or two off the right one or double it, so a child who adds
			// instead of multiplying or is off by one finds their number among them.
			return Ask.WithNumbers(question, times, new[] { times + 1, times - 1, times * 2, times + 2 },
				level == 1 ? 3 : 4, random, false, 1);
		}

		/// <summary>
		/// Levels 6-9: a chain of tokens joined pair by pair, then the first token weighed
		/// against the last.  Levels 6 and 9 are three pairs long, 7 and 8 two.  Level 6 keeps
		/// every left count at 1, level 7 starts with 2 against 3 and keeps the rest at 1, and
		/// levels 8-9 take differing counts on both sides.  The clock shortens with the level.
		/// </summary>
		private static Question Chains(int level, Random random)
		{
			int len = level == 6 || level == 9 ? 3 : 2;   // pairs in the chain
			var shapes = Ask.Distinct(random, 8, len + 1);
			var barrels = Ask.Distinct(random, 6, len + 1);
			var hanging = new List<int>();
			// The left counts multiply up because the asked count must be a whole multiple of
			// every left count for the answer to come out whole.
			int hang = 1;   // the product of the left counts
			int fall = 1;   // the product of the right counts
			var ps = new int[len];
			var qs = new int[len];
			for (int i = 0; i < len; i++)
			{
				int p, q;
				if (level == 6)   // every left count is 1
				{
					int right = Ask.Between(random, 2, 3);
					p = 1;
					q = right;
				}
				else if (level == 7)   // 2 against 3 first, then left counts of 1
				{
					if (i == 0) { p = 2; q = 3; }
					else { p = 1; q = Ask.Between(random, 2, 4); }
				}
				else
				{
					p = Ask.Between(random, 2, 3);
					// Redrawn until it differs from p; with p at most 3 and q from 2 to 5 this
					// always ends.
					do { q = Ask.Between(random, 2, 5); } while (q == p);   // the two sides of a pair differ
				}
				hanging.AddRange(new[] { Token.Make(barrels[i], shapes[i], false), p,
					Token.Make(barrels[i + 1], shapes[i + 1], false), q });
				hang *= p;
				fall *= q;
				ps[i] = p;
				qs[i] = q;
			}
			// Levels 6, 8 and 9 take a factor of 1 or 2, level 7 one of 1 to 3.
			int factor = level == 7 ? Ask.Between(random, 1, 3) : level == 6 ? Ask.Between(random, 1, 2) : Ask.Between(random, 1, 2);
			// Asking for hang × factor of the first token makes the answer fall × factor, e.g.
			// pairs 2:3 and 3:4 with factor 2 ask 12 and answer 24.
			int step = hang * factor;
			int times = fall * factor;
			// the asked pair: the first token against the last
			hanging.AddRange(new[] { Token.Make(barrels[0], shapes[0], false), step,
				Token.Make(barrels[len], shapes[len], false), -1 });
			var why = Weights(barrels.GetRange(0, len + 1).ToArray(), ps, qs, step, times);

			return Ask.WithNumbers(new Question
			{
				PromptKey = "q.scales.ask",
				Picture = Picture.Of(PictureKind.Scales, hanging.ToArray()),
				TimeLimit = 25 - (level - 6) * 13.0 / 3
			}.Because(WhyKey(why), why), times, new[] { times + 1, times - 1, times * 2, times + factor, step },
				level == 6 ? 4 : 4, random, false, 1);
		}

		/// <summary>
		/// The arguments of a scales reason: every token from the last to the first with its
		/// weight, the weights divided by their greatest common divisor, then the asked count,
		/// the first token's weight and their product, and the answer when the last token's
		/// weight is not 1.
		/// </summary>
		private static object[] Weights(int[] chain, int[] ps, int[] qs, int k, int answer)
		{
			int len = ps.Length;
			// the weight of every token: the left counts before it times the right counts after it
			var weights = new long[len + 1];
			// A token's weight is the left counts before it times the right counts after it, so
			// every pair balances; for pairs 2:3 and 3:4 the weights are 12, 8 and 6, divided by 2
			// to 6, 4 and 3.
			for (int split = 0; split <= len; split++)
			{
				weights[split] = 1;
				for (int j = 0; j < split; j++) weights[split] *= ps[j];
				for (int j = split; j < len; j++) weights[split] *= qs[j];
			}
			long d = weights[0];
			foreach (long w in weights) d = Gcd(d, w);
			for (int split = 0; split <= len; split++) weights[split] /= d;
			var args = new List<object>();
			for (int i = len; i >= 0; i--)
			{
				args.Add(Ask.Key("q.why.scales.shape." + chain[i]));
				args.Add(weights[i]);
			}
			args.Add(k);
			args.Add(weights[0]);
			args.Add(k * weights[0]);
			// The answer is listed only when the last token's weight is not 1, which adds one
			// argument and makes WhyKey choose the "_div" key.
			if (weights[len] != 1) args.Add(answer);
			// Checks that the asked side and the answer side weigh the same; a chain built wrong
			// throws rather than asking an unbalanced question.
			if (k * weights[0] != answer * weights[len])
				throw new InvalidOperationException("The scales do not balance.");
			return args.ToArray();
		}

		private static long Gcd(long a, long b) => b == 0 ? a : Gcd(b, a % b);

		/// <summary>The reason key by the number of pairs, with "_div" when the answer is divided out.</summary>
		private static string WhyKey(object[] args)
		{
			// The arguments are two per token plus three, with one more when divided, so an odd
			// remainder marks "_div" and the count is pairs, one fewer than the tokens.
			int shapes = (args.Length - 3) / 2 - 1;
			return "q.why.scales." + shapes + (((args.Length - 3) % 2) == 1 ? "_div" : "");
		}
	}
}
