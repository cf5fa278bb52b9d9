using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Questions.Makers
{
	/// <summary>
	/// Makes true-false questions: a few statements about kinds of things and what they can
	/// do, then whether a named character can do it or is of that kind.  Levels 1-2 are
	/// answered yes or no; from level 3 "unknown" is offered too, and levels 7-9 run against
	/// a clock.
	/// </summary>
	public sealed class TrueFalseMaker : QuestionMaker
	{
		/// <summary>How many kinds of thing the statements draw from.</summary>
		public const int Things = 6;

		/// <summary>How many abilities the statements draw from.</summary>
		public const int Abilities = 6;

		public override int Levels => 9;

		/// <summary>
		/// Levels 1-2: two statements, answered yes or no;  3-6: set scenarios with "unknown"
		/// offered;  7-9: any scenario from the third on, timed.
		/// </summary>
		public override Question Make(int level, Random random)
		{
			var parts = Ask.Distinct(random, Things, 2);
			string thingA = "q.tf.thing." + parts[0];
			string thingB = "q.tf.thing." + parts[1];
			string ability = "q.tf.can." + random.Next(Abilities);
			string name = Ask.Key("q.name." + random.Next(12));

			var lines = new List<Picture>();
			bool unknown = false;   // the question asked is whether the character is of the kind
			int answer;   // 0 yes, 1 no, 2 unknown
			// Level 1 is always scenario 0 and level 2 scenario 0 or 1, both answered yes or no;
			// level 6 is always scenario 7.
			int scenario = level <= 2 ? random.Next(level == 1 ? 1 : 2) :
				level == 3 ? 2 + random.Next(2) :
				level == 4 ? 4 :
				level == 6 ? 7 :
				level == 5 ? 5 + random.Next(2) :
				2 + random.Next(6);
			switch (scenario)
			{
				case 0:   // all A can do it; the character is an A → yes
					lines.Add(Picture.TextOf("q.tf.all", Ask.Key(thingA + ".many"), Ask.Key(ability + ".many")));
					lines.Add(Picture.TextOf("q.tf.is", name, Ask.Key(thingA + ".one")));
					answer = 0;
					break;
				case 1:   // no A can do it; the character is an A → no
					lines.Add(Picture.TextOf("q.tf.none", Ask.Key(thingA + ".one"), Ask.Key(ability + ".one")));
					lines.Add(Picture.TextOf("q.tf.is", name, Ask.Key(thingA + ".one")));
					answer = 1;
					break;
				case 2:   // all A can do it; the character can do it; is it an A? → unknown
					lines.Add(Picture.TextOf("q.tf.all", Ask.Key(thingA + ".many"), Ask.Key(ability + ".many")));
					lines.Add(Picture.TextOf("q.tf.can", name, Ask.Key(ability + ".one")));
					// In scenarios 2 and 6 the character's ability is stated and its kind is
					// asked, so the prompt changes to ask whether it is an A.
					unknown = true;
					answer = 2;
					break;
				case 3:   // all A can do it; the character is not an A → unknown
					lines.Add(Picture.TextOf("q.tf.all", Ask.Key(thingA + ".many"), Ask.Key(ability + ".many")));
					lines.Add(Picture.TextOf("q.tf.isnot", name, Ask.Key(thingA + ".one")));
					answer = 2;
					break;
				case 4:   // all A are B, all B can do it; the character is an A → yes
					lines.Add(Picture.TextOf("q.tf.all_are", Ask.Key(thingA + ".many"), Ask.Key(thingB + ".many")));
					lines.Add(Picture.TextOf("q.tf.all", Ask.Key(thingB + ".many"), Ask.Key(ability + ".many")));
					lines.Add(Picture.TextOf("q.tf.is", name, Ask.Key(thingA + ".one")));
					answer = 0;
					break;
				case 5:   // some A can do it; the character is an A → unknown
					lines.Add(Picture.TextOf("q.tf.some", Ask.Key(thingA + ".many"), Ask.Key(ability + ".many")));
					lines.Add(Picture.TextOf("q.tf.is", name, Ask.Key(thingA + ".one")));
					answer = 2;
					break;
				case 6:   // all A can do it; the character cannot; is it an A? → no
					lines.Add(Picture.TextOf("q.tf.all", Ask.Key(thingA + ".many"), Ask.Key(ability + ".many")));
					lines.Add(Picture.TextOf("q.tf.cannot", name, Ask.Key(ability + ".one")));
					unknown = true;
					answer = 1;
					break;
				// Reached by scenario 7 only, since scenarios run from 0 to 7.
				default:   // all A are B, no B can do it; the character is an A → no
					lines.Add(Picture.TextOf("q.tf.all_are", Ask.Key(thingA + ".many"), Ask.Key(thingB + ".many")));
					lines.Add(Picture.TextOf("q.tf.none", Ask.Key(thingB + ".one"), Ask.Key(ability + ".one")));
					lines.Add(Picture.TextOf("q.tf.is", name, Ask.Key(thingA + ".one")));
					answer = 1;
					break;
			}
			string many = Ask.Key(thingA + ".many"), one = Ask.Key(thingA + ".one");
			string manyB = Ask.Key(thingB + ".many"), oneB = Ask.Key(thingB + ".one");
			string manyC = Ask.Key(ability + ".many"), oneC = Ask.Key(ability + ".one");
			// Scenarios 4 and 7 go through the second kind, so their reason names both kinds.
			object[] why = scenario switch
			{
				4 or 7             => new object[] { many, manyB, manyC, name, one, oneB, oneC },
				_                  => new object[] { many, manyC, name, one, oneC },
			};
			// Shuffling only the statements does not change the answer, which rests on their
			// content alone.
			if (level > 1) Ask.Shuffle(lines, random);   // from level 2 the statements come in a random order
			var question = new Question
			{
				PromptKey = unknown ? "q.tf.ask_is" : "q.tf.ask",
				PromptArgs = unknown ? new[] { name, Ask.Key(thingA + ".one") } : new[] { name, Ask.Key(ability + ".one") },
				Picture = Picture.LinesOf(lines.ToArray()),
				TimeLimit = level <= 6 ? 0 :
					level == 7 ? 12 : level == 8 ? 8 : 5
			}.Because("q.why.tf." + scenario, why);
			// Level 1 and 2 scenarios 0 and 1 always answer yes or no, so index 2 is never the
			// answer there.
			return level > 2	// "unknown" is offered from level 3
				? Ask.WithFixedTexts(question, answer, new[] { "q.yes", "q.no", "q.unknown" })
				: Ask.WithFixedTexts(question, answer, new[] { "q.yes", "q.no" });
		}
	}
}
