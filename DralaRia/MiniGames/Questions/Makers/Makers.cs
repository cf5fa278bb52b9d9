/*
 * Builds quiz questions for three kinds of mini-game: a timed same-or-different comparison of
 * token drawings, multiple-choice cards drawn from a question bank, and chess move geometry.
 * SpeedMatchMaker copies a random token list and, half the time, alters one token before passing a
 * yes/no question to Ask. BankMaker picks an item from the highest populated level not above the
 * requested one, avoiding recent items and answers, then fills in the picture, study screen and
 * choices; DatesMemoryMaker only replaces the study screen. Chess works on a square board whose
 * places are numbered y*size+x, and Attacked and KnightJumps reuse the same step tables as
 * Targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Questions.Makers
{
	/// <summary>Speed match: are the two drawings the same?</summary>
	public sealed class SpeedMatchMaker : QuestionMaker
	{
		public override int Levels => 18;

		public override Question Make(int level, Random random)
		{
			// Token count grows with level: 1 for levels 1-4, 2 for 5-7, 3 for 8-10, then
			// 3+(level-9)/2, so level 11 gives 4 and level 18 gives 7.
			int count = level <= 10 ? (level >= 8 ? 3 : level >= 5 ? 2 : 1) : 3 + (level - 9) / 2;
			var first = SpotDifferenceMaker.DistinctTokens(random, count, level >= 4);
			var second = new List<int>(first);
			// Each question is "same" with probability one half.
			bool same = random.Next(2) == 0;
			var why = Array.Empty<object>();
			string whyKey = "q.why.speed_match.same";
			if (!same)
			{
				int spot = random.Next(count);
				int old = first[spot];
				// Level 1 always changes shape and colour together, levels 2-3 change only colour,
				// and from level 4 one of the three modes is drawn at random.
				int mode = level == 1 ? 0 : level <= 3 ? 1 : random.Next(3);
				// Adding 1..5 modulo 6, or 1..7 modulo 8, cannot land back on a shape in 0..5 or a
				// colour in 0..7; for example shape 4 with an offset of 5 becomes 3.
				if (mode == 0)
				    second[spot] = Token.Make((Token.ShapeOf(old) + 1 + random.Next(5)) % 6,
					    (Token.ColorOf(old) + 1 + random.Next(7)) % 8, false);
				else if (mode == 1)
					second[spot] = Token.Make(Token.ShapeOf(old),
						(Token.ColorOf(old) + 1 + random.Next(7)) % 8, Token.IsSmall(old));
				else
				    second[spot] = Token.Make((Token.ShapeOf(old) + 1 + random.Next(5)) % 6,
					    Token.ColorOf(old), Token.IsSmall(old));
				int changed = second[spot];
				// The explanation key is found by comparing the old and new tokens, so mode 0
				// yields "both", mode 1 "color" and mode 2 "shape".
				whyKey = Token.ShapeOf(old) == Token.ShapeOf(changed) ? "q.why.speed_match.color"
				    : Token.ColorOf(old) == Token.ColorOf(changed) ? "q.why.speed_match.shape"
				    : "q.why.speed_match.both";
				why = new object[] { TokenWhy.Shape(old), TokenWhy.Color(old), TokenWhy.Shape(changed),
					TokenWhy.Color(changed) };
			}
			// Study time falls from 1.83 s at level 1 to the 0.5 s floor by level 10, then from
			// 0.455 s at level 11 to the 0.15 s floor at level 18 (0.14 before clamping).
			var question = new Question
			{
				PromptKey = "q.speed_match.ask",
				StudyKey = "q.speed_match.look",
				StudySeconds = level <= 10
					? System.Math.Max(0.5, 2.0 - 0.17 * level)
					: System.Math.Max(0.15, 0.5 - 0.045 * (level - 10)),
				StudyPicture = Picture.TokensOf(first.ToArray()),
				Picture = Picture.TokensOf(second.ToArray()),
				// The second drawing is on for a moment — the faster, the harder.
				LightSeconds = LightAt(level),
			}.Because(whyKey, why);
			// The correct choice is index 0 ("yes") when the drawings match and index 1 otherwise.
			return Ask.WithFixedTexts(question, same ? 0 : 1, "q.yes", "q.no");
		}

		/// <summary>How long the second drawing stays on screen, in seconds, at a level — about
		/// four at level 1, down to one and a half.</summary>
		public static double LightAt(int level) => System.Math.Max(1.5, 4.0 - 0.15 * (System.Math.Max(1, level) - 1));
	}

	// --------------------------------------------------------------------
	// Text games built on question banks.

	/// <summary>One card, several answers to choose between.</summary>
	public class BankMaker : QuestionMaker
	{
		readonly BankSet set;
		/// <summary>
		/// Holds the most recently asked items so Pick can avoid repeats; Reset empties it.
		/// </summary>
		readonly Queue<BankItem> recent = new Queue<BankItem>();

		public BankMaker(BankSet set) { this.set = set ?? throw new ArgumentNullException("set"); }

		public override int Levels => set.Levels;

		public override void Reset() { recent.Clear(); }

		public override Question Make(int level, Random random)
		{
			var item = Pick(level, random);
			var question = new Question
			{
				PromptKey = item.Prompt,
				StrictAccents = set.StrictAccents,
				ChooseOnly = item.Choose,
				Fact = item.Fact,
			};
			if (item.Accept != null) question.Accept.AddRange(item.Accept);
			// Parsed colours keep their listed order; with stripe text they become a flag,
			// otherwise plain swatches.
			if (item.Colors != null && item.Colors.Count > 0)
			{
				var colors = new int[item.Colors.Count];
				for (int i = 0; i < colors.Length; i++) QuestionBank.TryParseColor(item.Colors[i], out colors[i]);
				question.Picture = !string.IsNullOrEmpty(item.Stripes)
					? new Picture { Kind = PictureKind.Flag, Values = colors, Text = item.Stripes }
					: Picture.Of(PictureKind.Swatches, colors);
			}
			else if (!string.IsNullOrEmpty(item.Show))
				question.Picture = Picture.TextOf(item.Show);
			if (!string.IsNullOrEmpty(item.Study)) Study(question, item);
			// With no explicit explanation, the study text serves as the explanation, but only
			// when it is not simply the answer itself.
			question.WhyKey = !string.IsNullOrWhiteSpace(item.Why) ? item.Why
				: !string.IsNullOrWhiteSpace(item.Study) && item.Study != item.Answer ? item.Study : null;
			var wrong = new List<string>(item.Wrong);
			Ask.Shuffle(wrong, random);
			return Ask.WithTexts(question, item.Answer, wrong, 4, random);
		}

		protected virtual void Study(Question question, BankItem item)
		{
			question.StudyKey = "q.bank.study";
			question.StudySeconds = 4.0;
			question.StudyPicture = Picture.TextOf(item.Study);
		}

		BankItem Pick(int level, Random random)
		{
			var pool = new List<BankItem>();
			// Walks down from the requested level, capped at Levels, and stops at the first level
			// that has items; a level-5 request with nothing at 5 falls back to level 4, and so
			// on.
			for (int at = Math.Min(level, Levels); at >= 1 && pool.Count == 0; at--)
				foreach (var item in set.Items) if (item.Level == at) pool.Add(item);
			// First drops items still in the recent queue, then drops those whose answer matches
			// any of the last three picks; each filter is abandoned if it would leave nothing.
			var fresh = pool.FindAll(item => !recent.Contains(item));
			var last = recent.ToArray();
			var varied = fresh.FindAll(item =>
			{
				for (int at = Math.Max(0, last.Length - 3); at < last.Length; at++)
					if (last[at].Answer == item.Answer) return false;
				return true;
			});
			if (varied.Count > 0) fresh = varied;
			var picked = Ask.Pick(fresh.Count > 0 ? fresh : pool, random);
			// The queue keeps at most pool size minus one, between 1 and 6: a pool of 4 remembers
			// 3 items, and a pool of 1 remembers 1, so that item is always picked again from the
			// full pool.
			recent.Enqueue(picked);
			while (recent.Count > Math.Max(1, Math.Min(6, pool.Count - 1))) recent.Dequeue();
			return picked;
		}
	}

	/// <summary>A dates game also shows the year as two pairs.</summary>
	public sealed class DatesMemoryMaker : BankMaker
	{
		readonly NumberWords numberWords;

		public DatesMemoryMaker(BankSet set, NumberWords numberWords) : base(set)
		{
			this.numberWords = numberWords ?? throw new ArgumentNullException("numberWords");
		}

		protected override void Study(Question question, BankItem item)
		{
			question.StudyKey = "q.dates.study";
			question.StudySeconds = 7.0;
			var lines = new List<Picture> { Picture.TextOf(item.Study) };
			int year;
			// Only a four-digit numeric answer is split; "1492" becomes "14" and "92", and the
			// code line is added only when both pairs have words.
			if (item.Answer.Length == 4 && int.TryParse(item.Answer, out year))
			{
				string first = item.Answer.Substring(0, 2);
				string second = item.Answer.Substring(2);
				string firstWord = numberWords.Pair(first), secondWord = numberWords.Pair(second);
				if (firstWord != null && secondWord != null)
					lines.Add(Picture.TextOf("q.dates.code", first, firstWord, second, secondWord));
			}
			question.StudyPicture = Picture.LinesOf(lines.ToArray());
		}
	}

	/// <summary>Piece movements for chess and the games built on it.</summary>
	public static class Chess
	{
		public const string King = "king", Queen = "queen", Rook = "rook", Bishop = "bishop", Knight = "knight";

		static readonly int[][] Straight = { new[] { 1, 0 }, new[] { -1, 0 }, new[] { 0, 1 }, new[] { 0, -1 } };
		static readonly int[][] Diagonal = { new[] { 1, 1 }, new[] { 1, -1 }, new[] { -1, 1 }, new[] { -1, -1 } };
		static readonly int[][] Jumps = { new[] { 1, 2 }, new[] { 2, 1 }, new[] { -1, 2 }, new[] { -2, 1 },
			new[] { 1, -2 }, new[] { 2, -1 }, new[] { -1, -2 }, new[] { -2, -1 } };

		/// <summary>The spaces a piece standing at a place can move to or capture. Rook, queen, and
		/// bishop slide until they meet another piece (the same color stops them, the other one is
		/// captured); the knight jumps two and one.</summary>
		public static List<int> Targets(IReadOnlyList<Piece> pieces, int size, Piece piece)
		{
			// Maps each place to its piece; when two pieces share a place, the later one in the
			// list wins.
			var occupied = new Dictionary<int, Piece>();
			foreach (var p in pieces) occupied[p.Spot] = p;
			var spots = new List<int>();
			// On a size-8 board, place 19 is column 3, row 2.
			int x = piece.Spot % size, y = piece.Spot / size;
			// King and knight take a single step in each direction, while the sliding pieces
			// repeat their steps until they leave the board or meet a piece.
			bool sliding = piece.Id == Rook || piece.Id == Queen || piece.Id == Bishop;
			var steps = new List<int[]>();
			if (piece.Id == Rook || piece.Id == Queen || piece.Id == King) steps.AddRange(Straight);
			if (piece.Id == Bishop || piece.Id == Queen || piece.Id == King) steps.AddRange(Diagonal);
			if (piece.Id == Knight) steps.AddRange(Jumps);
			foreach (var step in steps)
			{
				int cx = x, cy = y;
				while (true)
				{
					cx += step[0]; cy += step[1];
					if (cx < 0 || cy < 0 || cx >= size || cy >= size) break;
					int spot = cy * size + cx;
					Piece other;
					if (occupied.TryGetValue(spot, out other))
					{
						// An opposing piece's place counts as a capture target; either colour
						// stops the slide.
						if (other.Blue != piece.Blue) spots.Add(spot);
						break;
					}
					spots.Add(spot);
					if (!sliding) break;
				}
			}
			return spots;
		}

		/// <summary>Whether any piece of the given color threatens a place.</summary>
		public static bool Attacked(IReadOnlyList<Piece> pieces, int size, int spot, bool byBlue)
		{
			var board = new List<Piece>();
			// Any pieces on the place are replaced by a rook of the defending colour, so every
			// attacker can capture there and sliding stops on it. That rook never counts as an
			// attacker itself.
			foreach (var piece in pieces) if (piece.Spot != spot) board.Add(piece);
			// A piece standing on the square cannot shield it — treat it as being just captured.
			board.Add(new Piece { Id = Rook, Blue = !byBlue, Spot = spot });
			foreach (var piece in board)
				if (piece.Blue == byBlue && Targets(board, size, piece).Contains(spot)) return true;
			return false;
		}

		/// <summary>How many jumps a lone knight needs to get from one place to the other, by
		/// counting outward along the knight's own legal steps.</summary>
		public static int KnightJumps(int size, int from, int to)
		{
			// Breadth-first search from the starting place; places never reached keep -1, so the
			// result is -1 when no path exists, such as to or from the centre of a 3x3 board.
			var distance = new int[size * size];
			for (int at = 0; at < distance.Length; at++) distance[at] = -1;
			distance[from] = 0;
			var queue = new Queue<int>();
			queue.Enqueue(from);
			while (queue.Count > 0)
			{
				int spot = queue.Dequeue();
				foreach (var jump in Jumps)
				{
					int x = spot % size + jump[0], y = spot / size + jump[1];
					if (x < 0 || y < 0 || x >= size || y >= size) continue;
					int next = y * size + x;
					if (distance[next] < 0) { distance[next] = distance[spot] + 1; queue.Enqueue(next); }
				}
			}
			return distance[to];
		}

		/// <summary>
		/// A board piece: Id is one of the name constants, Blue selects the side, and Spot is the
		/// place index y*size+x.
		/// </summary>
		public sealed class Piece
		{
			public string Id;
			public bool Blue;
			public int Spot;
		}
	}
}
