using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Questions.Makers
{
	/// <summary>
	/// Makes sudoku questions on 4×4 (levels 1-3), 6×6 (levels 4-6) and 9×9 (levels 7-9)
	/// grids.  One cell is asked for, and other cells are blanked only while the asked cell's
	/// row, column and box still settle its number.  Levels 7-9 run against a clock.
	/// </summary>
	public sealed class SudokuMaker : QuestionMaker
	{
		public override int Levels => 9;

		/// <summary>
		/// Cells blanked besides the asked one: half a side on levels 1 and 4, a side on 2 and 5,
		/// one and a half sides and two more on 3 and 6, and 20, 35 and 50 on levels 7-9.
		/// </summary>
		public override Question Make(int level, Random random)
		{
			int n = level <= 3 ? 4 : level <= 6 ? 6 : 9;
			// A 6×6 grid has boxes of 2 rows by 3 columns and a 4×4 one of 2 by 2.
			int boxRows = n == 9 ? 3 : 2, boxCols = n / boxRows;
			var solution = Solution(n, boxRows, boxCols, random);
			int hole = random.Next(n * n);

			var cells = (int[])solution.Clone();
			// Level 3 blanks 4 + 2 + 2 = 8 cells and level 6 blanks 6 + 3 + 2 = 11.
			int remove = level == 1 || level == 4 ? n / 2 :
				level == 2 || level == 5 ? n :
				level > 6 ? 20 + 15 * (level - 7) :
				n + n / 2 + 2;
			var order = Ask.Distinct(random, n * n, n * n);
			int removed = 0;
			foreach (int i in order)
			{
				if (removed >= remove) break;
				if (i == hole) continue;   // the asked cell is handled below
				int was = cells[i];
				cells[i] = 0;
				// keep the blank only if the asked cell's row, column and box still settle it
				if (Seen(cells, n, boxRows, boxCols, hole).Count == n - 1) removed++;
				else cells[i] = was;
			}

			int answer = solution[hole];
			cells[hole] = 0;
			// The reason is built while the asked cell is still 0, before it is marked -1, so only
			// numbers greater than 0 are read.
			var why = Lines(cells, n, boxRows, boxCols, hole);
			cells[hole] = -1;   // the asked cell is marked -1 in the picture
			var question = new Question
			{
				PromptKey = "q.sudoku.ask", PromptArgs = new[] { n.ToString() },
				Picture = Picture.GridOf(n, cells, GridMode.Numbers),
				TimeLimit = level <= 6 ? 0 : 40 - 10 * (level - 7)
			}.Because("q.why.sudoku", why[0], why[1], why[2], n, answer);
			return Ask.WithNumbers(question, answer,
				new[] { (answer) % n + 1, (answer + 1) % n + 1, (answer + 2) % n + 1 },   // three wrong but possible numbers
				4, random, false, 1);
		}

		/// <summary>
		/// The numbers given in a blank cell's row, column and box, each sorted and listed,
		/// or "—" when there are none.
		/// </summary>
		private static string[] Lines(int[] cells, int n, int boxRows, int boxCols, int cell)
		{
			string List(SortedSet<int> set) => set.Count == 0 ? "—" : string.Join(", ", set);
			var row = new SortedSet<int>();
			var column = new SortedSet<int>();
			var box = new SortedSet<int>();
			int load = cell / n, hold = cell % n;
			for (int i = 0; i < n; i++)
			{
				if (cells[load * n + i] > 0) row.Add(cells[load * n + i]);
				if (cells[i * n + hold] > 0) column.Add(cells[i * n + hold]);
			}
			int boxRow = load / boxRows * boxRows, boxColumn = hold / boxCols * boxCols;
			for (int r = boxRow; r < boxRow + boxRows; r++)
				for (int c = boxColumn; c < boxColumn + boxCols; c++)
					if (cells[r * n + c] > 0) box.Add(cells[r * n + c]);
			return new[] { List(row), List(column), List(box) };
		}

		/// <summary>
		/// The numbers visible in a blank cell's own row, column and box - the set a child
		/// works out what is left from.
		/// </summary>
		public static HashSet<int> Seen(int[] cells, int n, int boxRows, int boxCols, int cell)
		{
			var seen = new HashSet<int>();
			int row = cell / n, column = cell % n;
			for (int i = 0; i < n; i++)
			{
				if (cells[row * n + i] > 0) seen.Add(cells[row * n + i]);
				if (cells[i * n + column] > 0) seen.Add(cells[i * n + column]);
			}
			int r0 = row / boxRows * boxRows, c0 = column / boxCols * boxCols;
			for (int r = r0; r < r0 + boxRows; r++)
				for (int c = c0; c < c0 + boxCols; c++)
					if (cells[r * n + c] > 0 && r * n + c != cell) seen.Add(cells[r * n + c]);
			// Removes the cell's own value, which is 0 while it is blank, from the set.
			seen.Remove(cells[cell]);
			return seen;
		}

		/// <summary>
		/// A complete sudoku of the given number of cells in each row, column and box:
		/// the pattern (row × boxCols + row / boxRows + column) mod N over shuffled values,
		/// its rows and columns shuffled the legal ways - whole bands, and lines within them.
		/// </summary>
		private static int[] Solution(int n, int boxRows, int boxCols, Random random)
		{
			var values = Ask.Distinct(random, n, n);
			var rows = Shuffled(n, boxRows, random);
			var columns = Shuffled(n, boxCols, random);
			var cells = new int[n * n];
			for (int r = 0; r < n; r++)
				for (int c = 0; c < n; c++)
				{
					int row = rows[r], col = columns[c];
					// Each row shifts the values by boxCols, plus one more per band, so no number
					// repeats in a row, column or box; e.g. for 4×4 rows 0 to 3 start at offsets
					// 0, 2, 1 and 3.
					cells[r * n + c] = values[(row * boxCols + row / boxRows + col) % n] + 1;
				}
			return cells;
		}

		/// <summary>
		/// 0..count−1 shuffled as whole bands: its bands taken in a random order, each
		/// one's own lines taken in a random order too.
		/// </summary>
		private static int[] Shuffled(int count, int band, Random random)
		{
			var order = new List<int>();
			// Lines only move inside their band and bands only move whole, which keeps every box
			// intact.
			foreach (int b in Ask.Distinct(random, count / band, count / band))
				foreach (int line in Ask.Distinct(random, band, band))
					order.Add(b * band + line);
			return order.ToArray();
		}
	}
}
