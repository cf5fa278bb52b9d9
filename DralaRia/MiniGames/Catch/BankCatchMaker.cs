using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Catch
{
	/// <summary>A question from a bank, with its right answer and some of its wrong ones as fish.</summary>
	public sealed class BankCatchMaker : CatchMaker
	{
		/// <summary>The longest answer that fits in a fish.</summary>
		public const int MostLetters = 48;
		/// <summary>The longest answer that fits in a fish when the bank holds facts.</summary>
		public const int MostFactLetters = 24;

		private readonly bool _facts;
		private readonly List<BankItem> _items = new List<BankItem>();
		private readonly int _most = MostLetters;
		private readonly int _itemLevels;
		private readonly Queue<BankItem> _recent = new Queue<BankItem>();
		private string _last;

		/// <summary>Keeps the items with a plain prompt, an answer that fits, and two wrong answers that fit at least.</summary>
		public BankCatchMaker(BankSet set, bool facts = false)
		{
			if (set == null) throw new ArgumentNullException(nameof(set));
			_facts = facts;
			if (facts) _most = MostFactLetters;
			foreach (BankItem item in set.Items) {
				// Facts banks take every item; other banks only those marked Choose.
				if (item == null || !item.Choose && !facts) continue;
				// Items with something to show, study or colour can't be played as plain fish.
				if (!string.IsNullOrEmpty(item.Show) || !string.IsNullOrEmpty(item.Study) || item.Colors.Count > 0) continue;
				if (string.IsNullOrWhiteSpace(item.Prompt) || string.IsNullOrWhiteSpace(item.Answer) || item.Answer.Length > _most) continue;
				if (Wrongs(item).Count < 2) continue;
				_items.Add(item);
			}
			_itemLevels = _items.Count == 0 ? 1 : _items.Max(i => i.Level);
		}

		/// <summary>
		/// Twenty items, four of them at level 1, so early levels have enough to choose from.
		/// </summary>
		public bool Usable => _items.Count >= 20 && _items.Count(i => i.Level <= 1) >= 4;

		public override int Levels => 8;

		private List<string> Wrongs(BankItem item)
		{
			var wrongs = new List<string>();
			foreach (string wrong in item.Wrong) if (!string.IsNullOrWhiteSpace(wrong) && wrong.Length <= _most && wrong != item.Answer && !wrongs.Contains(wrong)) wrongs.Add(wrong);
			return wrongs;
		}

		public override CatchRound Make(int level, Random random)
		{
			level = Math.Max(1, Math.Min(Levels, level));
			// Rounds up level scaled to the bank, e.g. level 3 of 8 with levels up to 5: (15 + 7)
			// / 8 = 2.
			int hardest = Math.Max(1, ((level * _itemLevels) + Levels - 1) / Levels);
			// Recently used items and prompts are kept out first, then only the last prompt, then
			// the level limit is dropped too.
			var pool = _items.Where(i => i.Level <= hardest && !_recent.Any(r => r == i || r.Prompt == i.Prompt)).ToList();
			if (pool.Count == 0) pool = _items.Where(i => i.Level <= hardest && i.Prompt != _last).ToList();
			if (pool.Count == 0) pool = _items.Where(i => i.Prompt != _last).ToList();

			// The hardest level still in reach, three rounds in four.
			var toughest = pool.Where(i => i.Level == hardest).ToList();
			// Levels below the hardest stay in reach one round in four.
			if (toughest.Count > 0 && random.Next(4) > 0) pool = toughest;

			BankItem item = pool[random.Next(pool.Count)];
			_last = item.Prompt;
			_recent.Enqueue(item);
			while (_recent.Count > Math.Min(MostFactLetters, _items.Count / 2)) _recent.Dequeue();

			var round = new CatchRound { PromptKey = item.Prompt, Wide = true };
			int fish = Math.Min(6, 4);
			round.Fish.Add(new CatchFish { Label = item.Answer, Good = true });
			var others = Wrongs(item);
			others.MixAny(random);
			// One right answer and up to three wrong ones; the constructor ensured at least two
			// wrong.
			foreach (string wrong in others) if (round.Fish.Count < fish) round.Fish.Add(new CatchFish { Label = wrong, Good = false });
			round.Fish.Mix(random);
			// Facts get wide fish only when a label is long.
			if (_facts) round.Wide = round.Fish.Exists(f => f.Label.Length > 9);

			// With no explanation of its own, the general one is shown with the answer.
			if (string.IsNullOrWhiteSpace(item.Why)) {
				round.WhyKey = "q.why.catch.bank";
				round.WhyArgs = new string[] { item.Answer };
			} else round.WhyKey = item.Why;
			return round;
		}
	}
}
