/*
 * Builds a grid puzzle where one hidden token is picked out by two sets of clues. One person's
 * clues are about the token's colour and shape, and the other's are about its column and row. Make
 * keeps generating random boards and clues until a board passes three checks, each done with
 * Matching. Each set of clues alone must leave at least two tokens. All clues together must leave
 * only the target. Every single clue must be needed. Once a board passes, it turns the clues into
 * captioned lines with Line and labels squares with Column and Square.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Questions.Makers;

/// <summary>
/// Two friends give clues about one token on a grid: one tells what it looks like, the other where it is.
/// Neither friend's clues are enough alone, but together they point to exactly one square.
/// </summary>
public sealed class DuoCluesMaker : QuestionMaker
{
	private readonly SkillGameContent _content;

	private const int ClearColors = 6;

	public DuoCluesMaker(SkillGameContent content) => _content = content ?? throw new ArgumentNullException(nameof(content));

	public override int Levels => 10;

	public override Question Make(int level, Random random)
	{
		int[] rows = [3, 3, 4, 4, 4, 5, 5, 5, 6, 6];
		int[] columns = [3, 3, 3, 4, 4, 4, 5, 5, 5, 6];
		int[] hidden = [3, 4, 5, 6, 7, 8, 9, 10, 12, 14];
		// The rows table feeds width and the columns table feeds height. For example, level 3
		// gives a 4-wide, 3-high grid with 5 tokens.
		int width = rows[level - 1], height = columns[level - 1], amount = hidden[level - 1];
		int colors = level <= 2 ? 2 : 3, shapes = level <= 2 ? 2 : 3;
		// From level 9 on, each side gives two clues, one of each kind it has.
		int clues = level >= 9 ? 2 : 1;

		// After 5000 failed boards, the method throws instead of returning.
		for (int restart = 0; restart < 5000; restart++)
		{
			// -2 marks an empty square; the chosen spots each get a shape in one of the chosen colours.
			var cells = new int[width * height];
			Array.Fill(cells, -2);
			var palette = Ask.Distinct(random, ClearColors, colors);
			var shapeSet = Ask.Distinct(random, ClearColors, shapes);
			var spots = Ask.Distinct(random, cells.Length, amount);
			foreach (int spot in spots)
				cells[spot] = Token.Make(Ask.Pick(shapeSet, random), Ask.Pick(palette, random), false);
			// The spots are distinct, so the first one serves as a random occupied target.
			int target = spots[0];

			var colorClues = new List<(Clue Kind, int Value)>();
			var placeClues = new List<(Clue Kind, int Value)>();
			int first = random.Next(2);
			for (int step = 0; step < clues; step++)
			{
				// With two clues, the colour side uses kind first and then the other kind, while
				// the place side starts from the opposite kind.
				int which = clues == 1 ? random.Next(2) : (first + step) % 2;
				colorClues.Add(FigureClue(cells[target], palette, shapeSet, level, which, random));
				placeClues.Add(PlaceClue(target, width, height, level, clues == 1 ? random.Next(2) : (first + step + 1) % 2, random));
			}
			// If either side's clues alone already narrow the board to one token, the other side
			// adds nothing, so the board is thrown away.
			if (Matching(cells, spots, width, colorClues).Count < 2 || Matching(cells, spots, width, placeClues).Count < 2)
				continue;

			var all = colorClues.Concat(placeClues).ToList();
			var found = Matching(cells, spots, width, all);
			if (found.Count != 1 || found[0] != target)
				continue;
			// This checks that removing any one clue leaves more than one match. The loop stops at
			// the first clue that turns out to be unnecessary.
			bool needed = true;
			for (int skip = 0; skip < all.Count && needed; skip++)
				needed = Matching(cells, spots, width, [.. all.Where((_, i) => i != skip)]).Count > 1;
			if (!needed)
				continue;

			var names = Ask.Distinct(random, _content.Names.Count, 2).ConvertAll(i => _content.Names[i]);
			var cards = new List<Picture>();
			foreach (var clue in colorClues)
				cards.Add(Line(names[0], clue));
			foreach (var clue in placeClues)
				cards.Add(Line(names[1], clue));

			Picture grid = Picture.GridOf(width, cells, GridMode.Tokens);
			grid.Labels = true;
			// Wrong answers list squares that fit one side's clues first, then any other token
			// square, leaving out the target.
			var others = Matching(cells, spots, width, colorClues).Concat(Matching(cells, spots, width, placeClues))
				.Concat(spots).Where(s => s != target).Distinct().Select(s => Square(s, width)).ToList();

			var question = new Question
			{
				PromptKey = "q.duo.ask",
				TimeLimit = level >= 7 ? Math.Max(12, 40 - 5 * (level - 7)) : 0
			};
			// From level 7 on, the clue cards are shown only while studying, and the grid is shown
			// afterwards. Lower levels show both side by side.
			if (level >= 7)
			{
				question.StudyKey = "q.duo.look";
				question.StudyPicture = Facts.Of(cards);
				question.StudySeconds = level <= 8 ? 8 : 7;
				question.Picture = grid;
			}
			else
				question.Picture = Picture.RowOf(Facts.Of(cards), grid);

			question.Because("q.why.duo_clues", Square(target, width), Ask.Key(Token.ShapeKey(Token.ShapeOf(cells[target]))),
				Ask.Key(Token.ColorKey(Token.ColorOf(cells[target]))), Column(target % width), target / width + 1, names[0], names[1]);
			Ask.WithTexts(question, Square(target, width), others, level == 1 ? 3 : 4, random);
			// This also accepts the answer written row first. Target 7 on a 3-wide grid is shown
			// as "B3" and also accepted as "3B".
			question.Accept.Add(target / width + 1 + Column(target % width));
			return question;
		}
		throw new InvalidOperationException("No map found.");
	}

	private static (Clue Kind, int Value) FigureClue(int token, IList<int> colors, IList<int> shapes, int level, int which, Random random)
	{
		// From level 4, one clue in three is negated. A negated clue names a value the target does
		// not have.
		bool flip = level >= 4 && random.Next(3) == 0;
		if (which == 0)
		{
			int color = Token.ColorOf(token);
			return flip
				? (Clue.NotColor, Ask.Pick(colors.Where(c => c != color).ToList(), random))
				: (Clue.Color, color);
		}
		int shape = Token.ShapeOf(token);
		return flip
			? (Clue.NotShape, Ask.Pick(shapes.Where(s => s != shape).ToList(), random))
			: (Clue.Shape, shape);
	}

	private static (Clue Kind, int Value) PlaceClue(int target, int width, int height, int level, int which, Random random)
	{
		bool flip = level >= 4 && random.Next(3) == 0;
		if (which == 0)
		{
			int column = target % width;
			// Adding 1 to width-1 and wrapping never lands back on the target's column. With width
			// 4 and column 3, this yields columns 0, 1 or 2.
			return flip ? (Clue.NotColumn, (column + 1 + random.Next(width - 1)) % width) : (Clue.Column, column);
		}
		int row = target / width;
		return flip ? (Clue.NotRow, (row + 1 + random.Next(height - 1)) % height) : (Clue.Row, row);
	}

	/// <summary>
	/// This returns the spots whose tokens meet every clue. An empty clue list matches all spots,
	/// and empty squares are never checked.
	/// </summary>
	private static List<int> Matching(int[] cells, List<int> spots, int width, List<(Clue Kind, int Value)> clues)
	{
		var matching = new List<int>();
		foreach (int spot in spots)
		{
			int symbol = cells[spot];
			bool fits = true;
			foreach (var (kind, value) in clues)
				fits &= kind switch
				{
					Clue.Color => Token.ColorOf(symbol) == value,
					Clue.NotColor => Token.ColorOf(symbol) != value,
					Clue.Shape => Token.ShapeOf(symbol) == value,
					Clue.NotShape => Token.ShapeOf(symbol) != value,
					Clue.Column => spot % width == value,
					Clue.NotColumn => spot % width != value,
					Clue.Row => spot / width == value,
					_ => spot / width != value,
				};
			if (fits)
				matching.Add(spot);
		}
		return matching;
	}

	private enum Clue { Color, NotColor, Shape, NotShape, Column, NotColumn, Row, NotRow }

	private static Picture Line(string name, (Clue Kind, int Value) clue) => clue.Kind switch
	{
		Clue.Color => Facts.Line("q.duo.color", name, Ask.Key(Token.ColorKey(clue.Value))),
		Clue.NotColor => Facts.Line("q.duo.not_color", name, Ask.Key(Token.ColorKey(clue.Value))),
		Clue.Shape => Facts.Line("q.duo.shape", name, Ask.Key(Token.ShapeKey(clue.Value))),
		Clue.NotShape => Facts.Line("q.duo.not_shape", name, Ask.Key(Token.ShapeKey(clue.Value))),
		Clue.Column => Facts.Line("q.duo.column", name, Column(clue.Value)),
		Clue.NotColumn => Facts.Line("q.duo.not_column", name, Column(clue.Value)),
		Clue.Row => Facts.Line("q.duo.row", name, (clue.Value + 1).ToString()),
		_ => Facts.Line("q.duo.not_row", name, (clue.Value + 1).ToString()),
	};

	private static string Column(int column) => ((char)('A' + column)).ToString();

	/// <summary>
	/// Spot 7 on a 3-wide grid is column 1 and row 2, which gives "B3".
	/// </summary>
	public static string Square(int spot, int width) => Column(spot % width) + (spot / width + 1);
}
