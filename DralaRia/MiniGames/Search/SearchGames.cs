using System.Collections.Generic;
using System.Linq;

namespace DralaRia.MiniGames.Search
{
    /// <summary>One round of a word search: a square of letters and the words hidden in it.</summary>
    public sealed class SearchRound
    {
        public List<string> Colors { get; set; } = new List<string>();
        public List<SearchWord> Words { get; } = new List<SearchWord>();
        public string Prompt { get; set; }
        public string Show { get; set; }
        public string Stripes { get; set; }
        public int Size { get; set; }
        public char[] Letters { get; set; }

        public string Why { get; set; }

        /// <summary>
        /// Throws if no word is marked Good, so every round must hold exactly one word the round
        /// asks for.
        /// </summary>
        public SearchWord Answer => Words.First(w => w.Good);

        public char At(int row, int col)
        {
            // Letters are stored row by row, so a square of size 5 needs 25 letters and row 2,
            // column 3 sits at index 13.
            return Letters[row * Size + col];
        }

        /// <summary>How often the word can be found at all, in any of the eight directions.</summary>
        public int Count(string word)
        {
            var found = 0;

            for (var row = 0; row < Size; row++)
            {
                for (var col = 0; col < Size; col++)
                {
                    for (var stepRow = -1; stepRow <= 1; stepRow++)
                    {
                        for (var stepCol = -1; stepCol <= 1; stepCol++)
                        {
                            if (stepRow == 0 && stepCol == 0) continue;

                            // The end cell is checked first, so the letter loop never reads
                            // outside the square.
                            var er = row + stepRow * (word.Length - 1);
                            var ec = col + stepCol * (word.Length - 1);
                            if (er < 0 || er >= Size || ec < 0 || ec >= Size) continue;

                            var fits = true;
                            for (var i = 0; fits && i < word.Length; i++)
                                fits = At(row + stepRow * i, col + stepCol * i) == word[i];
                            // A palindrome is counted twice, once in each direction, and a
                            // one-letter word once for each of its eight directions.
                            if (fits) found++;
                        }
                    }
                }
            }

            return found;
        }
    }

    /// <summary>
    /// A word planted in the square of letters — where it starts, which way it reads,
    /// and whether it is the one the round asks for.
    /// </summary>
    public sealed class SearchWord
    {
        public string Text { get; set; }
        public int Row { get; set; }
        public int Col { get; set; }
        public int StepRow { get; set; }
        public int StepCol { get; set; }

        /// <summary>True for the word the round asks for, false for one of the decoys.</summary>
        public bool Good { get; set; }

        /// <summary>
        /// The last letter's cell; a word of length 4 read with step (1, -1) from (0, 5) ends at
        /// (3, 2).
        /// </summary>
        public int EndRow => Row + StepRow * (Text.Length - 1);
        public int EndCol => Col + StepCol * (Text.Length - 1);
    }
}
