using System;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Questions.Makers
{
	/// <summary>
	/// Makes questions on the change a customer gets back: a basket of priced goods, the
	/// note the customer hands over, and the change the child works out.  The reason lists
	/// the prices, their total, the note and the change.
	/// </summary>
	public sealed class ChangeMaker : QuestionMaker
	{
		private readonly SkillGameContent _content;

		public ChangeMaker(SkillGameContent content)
		{
			_content = content ?? throw new ArgumentNullException(nameof(content));
		}

		public override int Levels => 10;

		/// <summary>
		/// Levels differ by how many goods are in the basket and the step their prices are
		/// drawn on; on levels 7, 8 and 10 a good may be bought several times over.  The
		/// customer hands over the note above the total, on level 2 sometimes the one above that.
		/// </summary>
		public override Question Make(int level, Random random)
		{
			// Both tables hold one entry per level, indexed by level − 1, so level must be 1 to
			// 10.
			int[] count = { 1, 1, 2, 1, 2, 3, 2, 3, 4, 4 };
			int[] step = { 100, 100, 100, 50, 10, 5, 10, 5, 5, 5 };
			bool atRandom = level == 7 || level == 8 || level == 10;

			var things = Money.Some(Money.Priceable(_content.Goods, step[level - 1]), count[level - 1], random);
			var lines = new System.Collections.Generic.List<Picture>();
			var parts = new System.Collections.Generic.List<string>();
			int total = 0;
			// when prices step below 100p a basket totalling whole pounds is priced again,
			// up to twenty times in all
			for (int attempt = 0; attempt < 20 && (attempt == 0 || (step[level - 1] < 100 && total % 100 == 0)); attempt++)
			{
				lines.Clear();
				parts.Clear();
				total = 0;
				foreach (var thing in things)
				{
					int price = Money.PriceOf(thing, step[level - 1], random);
					// Two times in three a good on levels 7, 8 and 10 is bought 2 to 5 times.
					int quantity = atRandom && random.Next(3) > 0 ? Ask.Between(random, 2, 5) : 1;
					total += price * quantity;
					parts.Add(Money.Times(quantity, price));
					lines.Add(quantity == 1
						? Facts.Line("q.money.line.price", thing.One, Money.Text(price))
						: Facts.Line("q.money.line.several", quantity.ToString(), thing.Many, Money.Text(price), thing.Each));
				}
			}
			int note = Money.NoteAbove(total);
			// on level 2 the customer sometimes hands over the next note up
			if (level == 2 && random.Next(2) == 0) note = Money.NoteAbove(note);
			lines.Add(Facts.Line("q.money.line.pays", Money.Text(note)));
			int change = note - total;

			var question = new Question
			{
				PromptKey = "q.change.ask",
				Picture = Facts.Of(lines),
				TimeLimit = Facts.Clock(level, 8, 45, 9)
			};
			// A single good bought once needs no sum, so the shorter reason is used.
			if (parts.Count == 1 && parts[0] == Money.Text(total))
				question.Because("q.why.customer_change.one", Money.Text(total), Money.Text(note), Money.Text(change));
			else
				question.Because("q.why.customer_change.sum", Money.Plus(parts), Money.Text(total), Money.Text(note), Money.Text(change));
			return Money.WithMoney(question, change,
				new[] { total, change + 100, change - 100, change + 10, change - 10, Money.NoteAbove(note) - total },
				level == 1 ? 3 : 4, random);
		}
	}
}
