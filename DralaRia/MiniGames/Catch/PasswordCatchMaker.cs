/*
 * Builds a round of passwords from PasswordMaker. Good ones are asked to meet all four conditions,
 * and weak ones only some, chosen at random per level from Kept. The do loop rebuilds the whole
 * round, fish and good count included, until every password comes back non-null and distinct. The
 * good labels then go into WhyArgs in their shuffled order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Questions.Makers;

namespace DralaRia.MiniGames.Catch
{
	/// <summary>Passwords, kept or put back. How hard depends on what has to be in them.</summary>
	public sealed class PasswordCatchMaker : CatchMaker
	{
		/// <summary>
		/// Fish per round by level; the array's length is also Levels.
		/// </summary>
		private static readonly int[] Counts = new int[] { 4, 5, 5, 6, 6, 6 };
		/// <summary>How many of the four conditions a weak password keeps, by level.</summary>
		private static readonly int[][] Kept = new int[][] {
			new int[] { 0, 0 },
			new int[] { 0, 1 }, new int[] { 1, 2 }, new int[] { 2, 3 }, new int[] { 2, 3 }, new int[] { 3, 3 }
		};

		private readonly SkillGameContent _content;
		private readonly PasswordMaker _passwords;

		public PasswordCatchMaker(SkillGameContent content)
		{
			_content = content ?? throw new ArgumentNullException(nameof(content));
			_passwords = new PasswordMaker(content);
		}

		public override int Levels => Counts.Length;

		public override CatchRound Make(int level, Random random)
		{
			level = Math.Max(1, Math.Min(Levels, level));
			CatchRound round;
			HashSet<string> seen;
			int good;
			bool wholeLot;
			do {
				round = new CatchRound { PromptKey = "catch.pass.ask", WhyKey = "q.why.catch.pass", Wide = true };
				seen = new HashSet<string>(StringComparer.Ordinal);
				// Level 1 has exactly two good passwords; other levels have two or three.
				good = level == 1 ? 2 : random.Next(2, 4);
				wholeLot = true;
				for (int i = 0; i < Counts[level - 1] && wholeLot; i++) {
					string password;
					if (i < good) password = _passwords.MakePassword(new bool[] { true, true, true, true }, random);
					else if (level == 1 && i == good && _content.WeakPasswords.Count > 0) password = _content.WeakPasswords[random.Next(_content.WeakPasswords.Count)];
					else {
						// The bounds are inclusive: at level 3, for example, a weak password keeps
						// one or two conditions, and at level 1 it keeps none.
						int keep = random.Next(Kept[level - 1][0], Kept[level - 1][1] + 1);
						var which = new List<int> { 0, 1, 2, 3 };
						// Shuffling the indices makes the first keep of them a random choice of
						// conditions.
						which.MixAny(random);
						var want = new bool[4];
						for (int j = 0; j < keep; j++) want[which[j]] = true;
						password = _passwords.MakePassword(want, random);
					}
					// A missing or repeated password starts the round over.
					wholeLot = password != null && seen.Add(password);
					if (wholeLot) round.Fish.Add(new CatchFish { Label = password, Good = i < good });
				}
			} while (!wholeLot);
			round.Fish.Mix(random);
			round.WhyArgs = new string[] { string.Join("   ", round.Fish.Where(f => f.Good).Select(f => f.Label)) };
			return round;
		}
	}
}
