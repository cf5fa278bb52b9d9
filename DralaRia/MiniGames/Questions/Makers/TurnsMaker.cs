/*
 * Makes turn-taking questions in two forms. Levels 1, 3, 5 and 8 ask who is reached after counting
 * a number of places around a circle of names, wrapping from the last name to the first. The other
 * levels replay a random run of hand raises, hands lowered and people speaking, then ask who is
 * now at the front of the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Questions.Makers;

/// <summary>
/// Taking turns and queuing: who comes next in a round, and who is next in the hand-up queue.
/// </summary>
public sealed class TurnsMaker : QuestionMaker
{
	private readonly SkillGameContent _content;

	public TurnsMaker(SkillGameContent content) => _content = content ?? throw new ArgumentNullException(nameof(content));

	public override int Levels => 10;

	public override Question Make(int level, Random random) => level switch
	{
		1 or 3 or 5 or 8 => Round(level, random),
		_ => Hands(level, random)
	};

	// A round of names: who follows on, or who goes a set number of places along.
	private Question Round(int level, Random random)
	{
		int size = level switch { 1 => Ask.Between(random, 3, 4), 3 => 5, 5 => 6, _ => 7 };
		List<string> who = Ask.Distinct(random, _content.Names.Count, size).ConvertAll(i => _content.Names[i]);
		int now = random.Next(size);
		int hops = level switch { 1 => Ask.Between(random, 1, 2), 3 => Ask.Between(random, 2, 4), 5 => Ask.Between(random, 5, 9), _ => Ask.Between(random, 8, 15) };
		// For example, with 5 names, now at index 3 and 4 hops, the answer is index 2 after
		// wrapping.
		string answer = who[(now + hops) % size];

		List<Picture> cards =
		[
			Facts.Line("q.turns.line.order", string.Join(", ", who)),
			Facts.Line("q.turns.line.wrap", who[size - 1], who[0]),
			Facts.Line("q.turns.line.now", who[now])
		];
		// The wrong answers begin with the name one past the answer, the name one before it, and
		// the current speaker. They are followed by everyone else, and the answer is removed from
		// the list.
		var order = new List<string> { who[(now + hops + 1) % size], who[(now + hops + size - 1) % size], who[now] };
		order.AddRange(who);
		order.RemoveAll(n => n == answer);

		var question = new Question
		{
			PromptKey = hops == 1 ? "q.turns.ask.next" : "q.turns.ask.after",
			PromptArgs = hops == 1 ? [] : [hops.ToString()],
			Picture = Facts.Of(cards),
			TimeLimit = level == 8 ? 25 : 0
		};
		// A single hop uses the "next" wording, which takes the current name in place of the hop
		// count.
		if (hops == 1)
			question.PromptArgs = [who[now]];
		// The explanation walks only the steps left after full laps. With 5 names and 7 hops, that
		// is one lap plus 2 steps, naming three people.
		int task = hops % size;
		var passing = new List<string>();
		for (int step = 0; step <= task; step++)
			passing.Add(who[(now + step) % size]);
		if (hops < size)
			question.Because("q.why.turn_taking.walk", who[now], hops, string.Join(" → ", passing));
		else if (task == 0)
			question.Because("q.why.turn_taking.lap_back", size, hops / size, hops, who[now]);
		else
			question.Because("q.why.turn_taking.lap", size, hops / size, task, hops, who[now], string.Join(" → ", passing));
		return Ask.WithTexts(question, answer, order, Math.Min(4, size), random);
	}

	// The hand-up queue: who asks and who gets to answer, shown as a small timeline.
	private Question Hands(int level, Random random)
	{
		int talks = level switch { 9 => Ask.Between(random, 9, 10), 7 => 8, 6 => Ask.Between(random, 6, 7), 4 => Ask.Between(random, 5, 6), 2 => Ask.Between(random, 3, 4), _ => Ask.Between(random, 11, 12) };
		int pool = Math.Min(_content.Names.Count, level <= 4 ? 4 : 6);
		List<string> who = Ask.Distinct(random, _content.Names.Count, pool).ConvertAll(i => _content.Names[i]);

		for (int attempt = 0; ; attempt++)
		{
			string answer;
			var queue = new List<string>();
			var cards = new List<Picture>();
			bool lower = level >= 4;
			for (int step = 0; step < talks; step++)
			{
				// The list of free people is taken before the event, so anyone who raises a hand
				// is one not already queued.
				List<string> free = [.. who.Where(n => !queue.Contains(n))];
				int roll = random.Next(10);
				// With at least two people queued, there is a 30% chance the front speaker talks.
				// From level 4, a further 10% chance makes someone behind the front lower their
				// hand.
				if (queue.Count > 1 && roll < 3)
				{
					cards.Add(Facts.Line("q.turns.speaks", queue[0]));
					queue.RemoveAt(0);
				}
				else if (lower && queue.Count > 1 && roll == 3)
				{
					string down = queue[1 + random.Next(queue.Count - 1)];
					cards.Add(Facts.Line("q.turns.lower", down));
					queue.Remove(down);
				}
				else if (free.Count > 0)
				{
					string up = Ask.Pick(free, random);
					cards.Add(Facts.Line("q.turns.hand", up));
					queue.Add(up);
				}
				else
				{
					cards.Add(Facts.Line("q.turns.speaks", queue[0]));
					queue.RemoveAt(0);
				}
			}
			// An empty queue leaves no answer, so the run is retried. A run made only of hand
			// raises is also retried, but only for the first 50 attempts.
			if (queue.Count == 0 || (cards.Count > 2 && cards.All(l => l.Text == "q.turns.hand") && attempt < 50))
				continue;
			answer = queue[0];
			var order = new List<string>(queue.Skip(1));
			// Each card's first argument is a name, so anyone who appeared in the events becomes a
			// likely wrong answer.
			foreach (Picture card in cards)
				if (card.TextArgs[0] != answer && !order.Contains(card.TextArgs[0]))
					order.Add(card.TextArgs[0]);
			order.AddRange(who.Where(n => n != answer));

			var question = new Question
			{
				PromptKey = "q.turns.ask.queue",
				TimeLimit = level >= 9 ? level == 9 ? 15 : 12 : 0
			}.Because("q.why.turn_taking.queue", string.Join(", ", queue), answer);
			// From level 6, the events are shown only during the study time, and the question
			// itself has no picture.
			if (level >= 6)
			{
				question.StudyKey = "q.turns.look";
				question.StudyPicture = Facts.Of(cards);
				question.StudySeconds = level switch { 9 => 9, 7 => 10, 6 => 10, _ => 8 };
			}
			else
				question.Picture = Facts.Of(cards);
			return Ask.WithTexts(question, answer, order, 4, random);
		}
	}
}
