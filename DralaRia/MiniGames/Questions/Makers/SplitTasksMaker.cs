using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Questions.Makers;

/// <summary>
/// Splitting chores between family members.
/// Levels 1 and 5 share equal chores evenly, levels 2 and 7 add up different chores into an even split,
/// and the other levels ask who does which chores so everyone works the same minutes.
/// </summary>
public sealed class SplitTasksMaker : QuestionMaker
{
	private readonly SkillGameContent _content;

	/// <summary>
	/// Every maker here needs the shared content, so a null one fails at construction instead of
	/// when the first question is built.
	/// </summary>
	public SplitTasksMaker(SkillGameContent content) => _content = content ?? throw new ArgumentNullException(nameof(content));

	public override int Levels => 10;

	public override Question Make(int level, Random random) => level switch
	{
		1 or 5 => EvenJobs(level, random),
		2 or 7 => EvenTasks(level, random),
		_ => WhoDoesWhat(level, random)
	};

	// Equal chores of equal length shared out: the minutes each person works.
	private Question EvenJobs(int level, Random random)
	{
		// Level 1 uses small groups and few chores; level 5 uses four to six people.
		int people = level == 1 ? Ask.Between(random, 2, 3) : Ask.Between(random, 4, 6);
		int each = level == 1 ? Ask.Between(random, 1, 3) : Ask.Between(random, 3, 5);
		int total = (level == 1 ? Ask.Between(random, 1, 3) : Ask.Between(random, 1, 6)) * 5;
		// Total is always a multiple of 5, so for example each = 2 and total = 15 gives 30.
		int answer = each * total;

		List<Picture> rows =
		[
			Facts.Line("q.split.line.same", (people * each).ToString(), total.ToString()),
			Facts.Line("q.split.line.people", people.ToString())
		];
		var question = new Question
		{
			PromptKey = "q.split.ask.minutes",
			Picture = Facts.Of(rows)
		}.Because("q.why.split_tasks.same", people * each, people, each, total, answer);
		// Level 1 offers three choices and level 5 offers four.
		return Ask.WithNumbers(question, answer, [people * each * total, each, total, answer + 5, answer - 5], level == 1 ? 3 : 4, random);
	}

	// Different chores shared between people, the same total minutes for each.
	private Question EvenTasks(int level, Random random)
	{
		int people = level == 2 ? 2 : 3;
		TaskPlan plan = Plan(people, level == 2 ? 4 : 6, random);
		int each = plan.PerPerson;
		// Each person's minutes times the number of people, so for example 3 people at 40 gives
		// 120.
		int total = each * people;

		var question = new Question
		{
			PromptKey = "q.split.ask.even",
			PromptArgs = [people.ToString()],
			Picture = TaskList(plan)
		};
		question.Because("q.why.split_tasks.even", string.Join(" + ", plan.Minutes), total, people, each);
		// The longest single chore is among the wrong choices.
		return Ask.WithNumbers(question, each, [total, total / 2, each + 5, each - 5, plan.Minutes.Max()], 4, random);
	}

	// Chores cut so that every person's chores add up to the same minutes, then shuffled.
	private TaskPlan Plan(int people, int tasks, Random random)
	{
		// Every person carries at least one chore, the rest fall where they land.
		var counts = new int[people];
		// Everyone starts with one chore, so no person is ever left with an empty share.
		Array.Fill(counts, 1);
		for (int i = people; i < tasks; i++)
			counts[random.Next(people)]++;

		int most = counts.Max();
		// PerPerson is at least 5 × (most + 1) and at most 90, so every person can be cut into
		// multiples of 5 with each piece at least 5. With most = 3, it falls between 20 and 90.
		int perPerson = 5 * Ask.Between(random, Math.Max(4, most + 1), 18);

		var pieces = new List<(int Minutes, int Person)>();
		for (int person = 0; person < people; person++)
		{
			var cuts = new SortedSet<int>();
			// Needs counts − 1 distinct cut points between 5 and PerPerson − 5. The 81 bound
			// guarantees there are enough values, so the loop ends.
			while (cuts.Count < counts[person] - 1)
				cuts.Add(5 * Ask.Between(random, 1, perPerson / 5 - 1));
			int previous = 0;
			// Appending PerPerson closes the last piece, so each person's pieces sum to exactly
			// PerPerson.
			foreach (int cut in cuts.Concat([perPerson]))
			{
				pieces.Add((cut - previous, person));
				previous = cut;
			}
		}
		// The shuffle stops a letter's position from showing whose chore it is.
		Ask.Shuffle(pieces, random);

		var plan = new TaskPlan { PerPerson = perPerson };
		var names = Ask.Distinct(random, _content.Tasks.Count, pieces.Count);
		for (int person = 0; person < people; person++)
			plan.Groups.Add([]);
		for (int i = 0; i < pieces.Count; i++)
		{
			plan.Names.Add(_content.Tasks[names[i]]);
			plan.Minutes.Add(pieces[i].Minutes);
			// Groups holds indexes into Names and Minutes after shuffling, not the pieces
			// themselves.
			plan.Groups[pieces[i].Person].Add(i);
		}
		return plan;
	}

	private sealed class TaskPlan
	{
		public int PerPerson;
		public List<string> Names = [];
		public List<int> Minutes = [];
		public List<List<int>> Groups = [];
	}

	// The lettered chores: how long each takes, on its own line.
	private static Picture TaskList(TaskPlan plan)
	{
		List<Picture> rows = [];
		for (int i = 0; i < plan.Names.Count; i++)
			rows.Add(Facts.Line("q.split.line.task", Letter(i), plan.Names[i], plan.Minutes[i].ToString()));
		return Facts.Of(rows);
	}

	/// <summary>
	/// Index 0 gives A, and eight chores run to H.
	/// </summary>
	private static string Letter(int index) => ((char)('A' + index)).ToString();

	// Which share of the lettered chores gives everyone the same minutes.
	private Question WhoDoesWhat(int level, Random random)
	{
		int people = level <= 6 ? 2 : 3;
		// Two people up to level 6 and three above, with four to eight chores.
		int tasks = level switch { 3 => 4, 4 => 5, 6 or 8 => 6, 9 => 7, _ => 8 };
		TaskPlan plan = Plan(people, tasks, random);
		List<string> who = Ask.Distinct(random, _content.Names.Count, people).ConvertAll(i => _content.Names[i]);
		string answer = ShareText(plan.Groups, who);

		List<string> wrong = [];
		// Wrong shares give every person at least one chore. The 300 tries cap means fewer than
		// six may be found.
		for (int i = 0; i < 300 && wrong.Count < 6; i++)
		{
			var other = new List<List<int>>();
			for (int p = 0; p < people; p++)
				other.Add([]);
			var order = Ask.Distinct(random, tasks, tasks);
			for (int p = 0; p < people; p++)
				other[p].Add(order[p]);
			for (int n = people; n < tasks; n++)
				other[random.Next(people)].Add(order[n]);
			// A random split whose totals all match would also be a right answer, so it is never
			// offered.
			if (other.ConvertAll(g => g.Sum(t => plan.Minutes[t])).Distinct().Count() == 1)
				continue;
			string text = ShareText(other, who);
			if (text != answer && !wrong.Contains(text))
				wrong.Add(text);
		}

		// Levels below 6 get 0. Levels 7 and 10 get 32.
		int limit = level >= 6 ? level switch { 9 => 40, 8 => 50, 6 => 45, _ => 32 } : 0;

		var totals = new List<string>();
		for (int p = 0; p < people; p++)
		{
			var chores = plan.Groups[p].OrderBy(t => t).ToList();
			// The "= total" appears only when someone has more than one chore.
			totals.Add(who[p] + ": " + string.Join(" + ", chores.Select(t => plan.Minutes[t])) + (chores.Count > 1 ? " = " + plan.PerPerson : string.Empty));
		}
		var question = new Question
		{
			PromptKey = "q.split.ask.who",
			Picture = TaskList(plan),
			ChooseOnly = true,
			TimeLimit = limit
		};
		question.Because("q.why.split_tasks.who", plan.PerPerson * people, people, plan.PerPerson, string.Join(" · ", totals));
		// Level 3 offers three choices and the others offer four.
		return Ask.WithTexts(question, answer, wrong, level == 3 ? 3 : 4, random);
	}

	// One name per person, followed by the letters of their chores in order.
	private static string ShareText(List<List<int>> groups, List<string> who)
	{
		var pairs = new List<string>();
		for (int p = 0; p < groups.Count; p++)
			pairs.Add(who[p] + ": " + string.Join(", ", groups[p].OrderBy(t => t).Select(Letter)));
		return string.Join(" · ", pairs);
	}
}
