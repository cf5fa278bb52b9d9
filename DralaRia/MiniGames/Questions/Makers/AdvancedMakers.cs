/*
 * Builds quiz questions for six topics: Spanish syllables, Roman numerals, centuries, compass
 * directions, grid coordinates and distances on a map. Each maker overrides Levels and Make(level,
 * random), picks its data from the given Random, fills a Question with a prompt key, a picture and
 * a Because explanation key with its arguments, and then hands it to an Ask helper that adds the
 * answer options. Several makers answer their top levels by calling Make again with a lower level
 * and adding a time limit. CenturiesMaker writes centuries with RomanNumeralsMaker.Roman, and
 * CoordinatesMaker takes its tokens from SpotDifferenceMaker.DistinctTokens.
 */
namespace DralaRia.MiniGames.Questions.Makers {

    using System;
    using System.Collections.Generic;
    using DralaRia.MiniGames.Definitions;

    /// <summary>The syllables of a word: counting them, finding the stressed one and splitting the word.</summary>
    public sealed class SyllablesMaker : QuestionMaker {
        /// <summary>
        /// The word list's Words, kept from construction and filtered by Pick on every question.
        /// </summary>
        private readonly IReadOnlyList<ListedWord> _words;

        /// <summary>
        /// A null list throws ArgumentNullException at once, so Pick never meets a missing list.
        /// </summary>
        public SyllablesMaker(WordList words) {
            _words = (words ?? throw new ArgumentNullException("words")).Words;
        }

        public override int Levels => 8;

        public override Question Make(int level, Random random) {
            // Levels above 5 ask a random level from 2 to 5 and only add a time limit: level 7
            // gets 5, level 6 gets 8, and level 8 or any higher level gets 3.
            if (level > 5) { var round = Make(2 + random.Next(4), random); round.TimeLimit = level == 7 ? 5 : level == 6 ? 8 : 3; return round; }
            switch (level) {
                case 1: return Count(Pick(random, w => w.Syllables.Count <= 3 && !Tricky(w)));
                case 2: return Count(Pick(random, w => w.Syllables.Count >= 2 && w.Syllables.Count <= 4));
                case 3: return Count(Pick(random, w => Tricky(w) && w.Syllables.Count >= 2));
                case 4: return Stress(Pick(random, w => w.Syllables.Count >= 2 && Distinct(w)), random);
            }
            // Level 5, and any level the switch does not match, picks a stress question or a split
            // question with even odds.
            return random.Next(2) != 0
                ? Stress(Pick(random, w => w.Syllables.Count >= 3 && Distinct(w)), random)
                : SplitQuestion(Pick(random, w => w.Syllables.Count >= 3), random);
        }

        private static Question Count(ListedWord word) {
            var correct = word.Syllables.Count;
            var question = new Question { PromptKey = "q.syllables.count", Picture = Picture.TextOf(word.Text) };
            var options = new List<string>();
            // Four consecutive counts starting two below the answer but never below 1, so the
            // answer is always among them; for example, 3 syllables gives 1, 2, 3 and 4.
            for (var n = Math.Max(1, correct - 2); options.Count < 4; n++) options.Add(n.ToString());
            if (!options.Contains(correct.ToString())) options[0] = correct.ToString();
            // Sorted by numeric value rather than as text, so that "10" would come after "9"; the
            // answer's index is looked up after the sort.
            options.Sort((a, b) => int.Parse(a).CompareTo(int.Parse(b)));
            // Tricky words get an explanation key that points at the vowels.
            question.Because(Tricky(word) ? "q.why.syllables.count_vowels" : "q.why.syllables.count", word.Split, correct);
            return Ask.WithFixedTexts(question, options.IndexOf(correct.ToString()), options.ToArray());
        }

        private Question Stress(ListedWord word, Random random) {
            var stressed = SpanishSyllables.Stressed(word.Syllables);
            var indexes = new List<int>();
            // Collects every syllable position except the stressed one as a wrong option.
            for (var i = 0; i < word.Syllables.Count; i++) if (i != stressed) indexes.Add(i);
            Ask.Shuffle(indexes, random);
            // Keeps at most three wrong positions, then adds the stressed one and sorts them, so
            // the options appear in word order; for example, 5 syllables stressed at 3 might give
            // positions 0, 3 and 4 plus one more.
            indexes = indexes.GetRange(0, Math.Min(3, indexes.Count));
            indexes.Add(stressed);
            indexes.Sort();
            var options = new string[indexes.Count];
            for (var i = 0; i < options.Length; i++) options[i] = word.Syllables[indexes[i]];
            var question = new Question {
                PromptKey = "q.syllables.stressed", Picture = Picture.TextOf(word.Split), StrictAccents = true
            };
            return Ask.WithFixedTexts(question.Because(StressRule(word, stressed), Loud(word, stressed), word.Syllables[stressed]),
                indexes.IndexOf(stressed), options);
        }

        private Question SplitQuestion(ListedWord word, Random random) {
            var wrong = new List<string>();
            var syllables = word.Syllables;
            // Each wrong split moves one letter across one syllable boundary, either way; for
            // "ca-mi-no" the first boundary gives "c-ami-no" and "cam-i-no".
            for (var i = 0; i + 1 < syllables.Count; i++) {
                var left = syllables[i];
                var right = syllables[i + 1];
                // One-letter syllables are not split further, so no syllable becomes empty.
                if (left.Length > 1) wrong.Add(Replace(syllables, i, left.Substring(0, left.Length - 1), left[left.Length - 1] + right));
                if (right.Length > 1) wrong.Add(Replace(syllables, i, left + right[0], right.Substring(1)));
            }
            // Drops any wrong split that is the same as the right one, so the answer is not
            // repeated among the options.
            wrong.RemoveAll(w => w == word.Split);
            Ask.Shuffle(wrong, random);
            return Ask.WithTexts(new Question { PromptKey = "q.syllables.split", Picture = Picture.TextOf(word.Text) }
                .Because("q.why.syllables.split", word.Split), word.Split, wrong, 4, random);
        }

        /// <summary>
        /// Writes the word with its stressed syllable in capitals, as in "ca-MI-no".
        /// </summary>
        private static string Loud(ListedWord word, int stressed) {
            var syllables = ToArray(word.Syllables);
            syllables[stressed] = syllables[stressed].ToUpperInvariant();
            return string.Join("-", syllables);
        }

        private static string StressRule(ListedWord word, int stressed) {
            var syllable = word.Syllables[stressed];
            // A written accent in the stressed syllable outweighs its position and picks the
            // accent explanation.
            foreach (var c in syllable) if ("áéíóú".IndexOf(char.ToLowerInvariant(c)) >= 0) return "q.why.syllables.stressed.accent";
            // Without an accent, a stress on the last syllable gets the "last" key, and a stress
            // anywhere else gets the "second_last" key.
            return stressed == word.Syllables.Count - 1 ? "q.why.syllables.stressed.last" : "q.why.syllables.stressed.second_last";
        }

        /// <summary>
        /// Works on a copy, so the word's own syllables are left unchanged, and it overwrites the
        /// two syllables at positions at and at + 1.
        /// </summary>
        private static string Replace(IReadOnlyList<string> syllables, int at, string left, string right) {
            var copy = ToArray(syllables);
            copy[at] = left;
            copy[at + 1] = right;
            return string.Join("-", copy);
        }

        private ListedWord Pick(Random random, Predicate<ListedWord> fits) {
            var chosen = new List<ListedWord>();
            foreach (var word in _words) if (fits(word)) chosen.Add(word);
            // When no word fits, it falls back to the whole list, so every level still gets a
            // word.
            return Ask.Pick(chosen.Count > 0 ? chosen : new List<ListedWord>(_words), random);
        }

        /// <summary>Words like &quot;caos&quot; or &quot;historia&quot; that are easy to split wrong.</summary>
        public static bool Tricky(ListedWord word) {
            var text = word.Split.ToLowerInvariant();
            for (var i = 0; i + 1 < text.Length; i++) {
                var first = text[i];
                // When the next character is a hyphen, it looks one past it, so vowels on both
                // sides of a syllable break also count.
                var second = text[i + 1] == '-' && i + 2 < text.Length ? text[i + 2] : text[i + 1];
                // A u after q or g and before e or i (with or without an accent) is skipped, so
                // "que" and "gui" do not count as vowel pairs.
                if (first == 'u' && i > 0 && (text[i - 1] == 'q' || text[i - 1] == 'g') && "eiéí".IndexOf(second) >= 0) continue;
                if (IsVowel(first) && IsVowel(second)) return true;
            }
            return false;
        }

        private static bool IsVowel(char c) { return "aeiouáéíóúü".IndexOf(c) >= 0; }

        /// <summary>
        /// True when no syllable text repeats, which keeps the stress options distinct from one
        /// another.
        /// </summary>
        private static bool Distinct(ListedWord word) {
            var set = new HashSet<string>(word.Syllables);
            return set.Count == word.Syllables.Count;
        }

        /// <summary>
        /// A fresh array copy, so callers can change it without touching the word's list.
        /// </summary>
        private static string[] ToArray(IReadOnlyList<string> list) {
            var copy = new string[list.Count];
            for (var i = 0; i < copy.Length; i++) copy[i] = list[i];
            return copy;
        }
    }

    /// <summary>Roman numerals: writing a number in them and reading them back, up to 3999.</summary>
    public sealed class RomanNumeralsMaker : QuestionMaker {
        /// <summary>
        /// The largest number the letter table writes under the usual rules, MMMCMXCIX.
        /// </summary>
        public const int Biggest = 3999;

        public override int Levels => 8;

        public override Question Make(int level, Random random) {
            // The highest number for each level, indexed by level - 1; level 5 instead draws a
            // year-like number from 1000 to 2030.
            var ceiling = new[] { 10, 20, 50, 100, 2100, Biggest, Biggest, Biggest }[level - 1];
            var number = level == 5 ? Ask.Between(random, 1000, 2030) : Ask.Between(random, 1, ceiling);
            var toRoman = random.Next(2) == 0;
            // Wrong answers are near neighbours; levels above 5 add ones that are a hundred or a
            // thousand away, and anything above Biggest is removed.
            var numbers = new List<int> { number + 1, number - 1, number + 10, number - 10, number + 5, number - 5 };
            if (level > 5) numbers.AddRange(new[] { number + 100, number - 100, number + 1000, number - 1000 });
            numbers.RemoveAll(value => value > Biggest);
            // Level 7 gets 9, level 6 gets 15, level 8 gets 6 and lower levels get 0.
            var limit = level > 5 ? level == 7 ? 9 : level == 6 ? 15 : 6 : 0;
            // For numbers ending in 4 or 9, it puts number - 2 first, so 14 (XIV) is offered
            // beside 12 (XII).
            if (number % 10 == 4 || number % 10 == 9) numbers.Insert(0, number - 2);
            if (toRoman) {
                var letters = new List<string>();
                // Only positive values are written as letters, because Roman returns an empty
                // string for zero or less.
                foreach (var value in numbers) if (value > 0) letters.Add(Roman(value));
                return Ask.WithTexts(Explain(new Question { PromptKey = "q.roman.to_roman", Picture = Picture.TextOf(number.ToString()), TimeLimit = limit }, number),
                    Roman(number), letters, 4, random);
            }
            return Ask.WithNumbers(Explain(new Question { PromptKey = "q.roman.to_number", Picture = Picture.TextOf(Roman(number)), TimeLimit = limit }, number),
                number, numbers, 4, random);
        }

        /// <summary>
        /// Gives the explanation key and its arguments for a number without building a real
        /// question.
        /// </summary>
        public static (string Key, string[] Args) WhyOf(int number) {
            var explained = Explain(new Question(), number);
            return (explained.WhyKey, explained.WhyArgs);
        }

        private static Question Explain(Question question, int number) {
            var letters = new List<string>();
            var numbers = new List<int>();
            // Splits the number into place parts; 1994 becomes 1000, 900, 90 and 4, written M, CM,
            // XC and IV.
            for (var place = 1000; place >= 1; place /= 10) {
                var part = (number / place % 10) * place;
                if (part != 0) { letters.Add(Roman(part)); numbers.Add(part); }
            }
            if (numbers.Count > 1) {
                // The first part whose leading digit is 4 or 9 is explained as subtraction; in
                // 1994 that is 900, with scale 100 and five 1000, passed with "CM".
                var less = numbers.FindIndex(v => Lead(v) == 4 || Lead(v) == 9);
                var word = string.Join(" + ", letters);
                var multiplied = string.Join(" + ", numbers);
                if (less < 0) return question.Because("q.why.roman.parts", Roman(number), word, multiplied, number);
                var scale = numbers[less] / Lead(numbers[less]);
                var five = Lead(numbers[less]) == 4 ? 5 * scale : 10 * scale;
                return question.Because("q.why.roman.parts_less", Roman(number), word, multiplied, number, letters[less], five, scale, numbers[less]);
            }
            // For a single part, lead is its leading digit and base10 its place; 40 gives lead 4
            // and base10 10, so it is explained as 50 less 10.
            var lead = Lead(number);
            var base10 = number / lead;
            if (lead == 4 || lead == 9) return question.Because("q.why.roman.less", Roman(number), (lead == 4 ? 5 : 10) * base10, base10, number);
            // Parts whose leading digit is 1 or 5 are one letter each, except 5000, which has no
            // letter.
            if (lead == 1 || (lead == 5 && base10 < 1000)) return question.Because("q.why.roman.letter", Roman(number), number);
            var addedLetters = new List<string>();
            var addedValues = new List<int>();
            var left = lead;
            if (left >= 5) { addedLetters.Add(Roman(5 * base10)); addedValues.Add(5 * base10); left -= 5; }
            for (var i = 0; i < left; i++) { addedLetters.Add(Roman(base10)); addedValues.Add(base10); }
            return question.Because("q.why.roman.add", Roman(number), string.Join(" + ", addedLetters), string.Join(" + ", addedValues), number);
        }

        private static int Lead(int part) {
            while (part >= 10) part /= 10;
            return part;
        }

        public static string Roman(int number) {
            int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
            string[] letters = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
            var output = new System.Text.StringBuilder();
            // Greedy: the table includes the subtractive pairs, so taking the biggest value that
            // fits each time gives the standard form; 1994 gives M, CM, XC and IV.
            for (var i = 0; i < values.Length; i++) while (number >= values[i]) { output.Append(letters[i]); number -= values[i]; }
            return output.ToString();
        }
    }

    /// <summary>Which century a year falls in, and which years a century spans.</summary>
    public sealed class CenturiesMaker : QuestionMaker {
        public override int Levels => 7;

        public override Question Make(int level, Random random) {
            // Levels above 4 ask a random level from 2 to 4 with a time limit: 4 at level 6, 6 at
            // level 5, and 2.5 at level 7 or any higher level.
            if (level > 4) { var round = Make(2 + random.Next(3), random); round.TimeLimit = level == 6 ? 4 : level == 5 ? 6 : 2.5; return round; }
            int year;
            switch (level) {
                case 1: year = Ask.Between(random, 1901, 2025); break;
                case 2: year = Ask.Between(random, 1001, 1999); break;
                // A third of level 3 years are whole hundreds from 1000 to 2000, where the century
                // is easy to get wrong.
                case 3: year = random.Next(3) == 0 ? Ask.Between(random, 10, 20) * 100 : Ask.Between(random, 101, 2025); break;
                default:
                    // Level 4, and any level not matched above, asks for the span of a century;
                    // century 19 gives 1801 - 1900.
                    var century = Ask.Between(random, 5, 21);
                    var first = (century - 1) * 100 + 1;
                    // Wrong spans for century 19 are 1800 - 1899, 1900 - 1999 and 1700 - 1799.
                    var wrong = new[] { Span(first - 1, first + 98), Span(first + 99, first + 198), Span(first - 101, first - 2) };
                    return Ask.WithTexts(new Question { PromptKey = "q.centuries.span", PromptArgs = new[] { RomanNumeralsMaker.Roman(century) } }
                        .Because("q.why.centuries.span", RomanNumeralsMaker.Roman(century), first, first + 99, century - 1), Span(first, first + 99), wrong, 4, random);
            }
            // Rounds up: 1900 gives 19 and 1901 gives 20.
            var right = (year + 99) / 100;
            var options = new List<string>();
            // Candidates are the common truncating guess and the neighbours of the answer; some
            // may equal the answer or each other, and any of zero or below are dropped.
            foreach (var candidate in new[] { year / 100, right + 1, right - 1, year / 100 + 1 })
                if (candidate > 0) options.Add(Century(candidate));
            var question = new Question { PromptKey = "q.centuries.ask", PromptArgs = new[] { year.ToString() } };
            // Whole hundreds get their own explanation, which names the first year of the century,
            // as 1801 for 1900.
            if (year % 100 == 0) question.Because("q.why.centuries.round", year, Century(right), year - 99);
            else question.Because("q.why.centuries.ask", year, year / 100, right, Century(right));
            // Level 1 shows three options and the other levels four.
            Ask.WithTexts(question, Century(right), options, level == 1 ? 3 : 4, random);
            // Also accepts the century written in digits, as "20" beside XX.
            question.Accept.Add(right.ToString());
            return question;
        }

        /// <summary>Centuries are written in Roman numerals in Spain.</summary>
        private static string Century(int century) { return RomanNumeralsMaker.Roman(century); }

        /// <summary>
        /// Writes a year range as "from - to".
        /// </summary>
        private static string Span(int from, int to) { return from + " - " + to; }
    }

    /// <summary>Compass directions: which way the goal lies from the start on a map.</summary>
    public sealed class CompassMaker : QuestionMaker {
        public override int Levels => 8;

        /// <summary>
        /// Column and row steps for each direction index from 0 to 7, starting straight up on the
        /// grid and going clockwise; rows grow downward.
        /// </summary>
        private static readonly ValueTuple<int, int>[] Steps = {
            (0, -1), (1, -1), (1, 0), (1, 1), (0, 1), (-1, 1), (-1, 0), (-1, -1)
        };

        public override Question Make(int level, Random random) {
            // The side is 5 for levels 1 to 3 and 7 for levels 4 and 5, then 9, 11 and 13 for
            // levels 6 to 8.
            var side = level <= 3 ? 5 : level <= 5 ? 7 : 2 * level - 3;
            var middle = side / 2;
            // Level 1 uses only up and down, level 2 the four straight directions, and higher
            // levels all eight.
            var pool = level == 1 ? new[] { 0, 4 } : level == 2 ? new[] { 0, 2, 4, 6 } : new[] { 0, 1, 2, 3, 4, 5, 6, 7 };
            var direction = Ask.Pick(pool, random);
            // The reach is bounded by middle, the distance from the centre to the edge, so the
            // goal stays on the grid.
            var reach = Ask.Between(random, 1, middle);
            var cells = new int[side * side];
            // -2 marks an empty square.
            for (var i = 0; i < cells.Length; i++) cells[i] = -2;
            if (level >= 4)
                foreach (var at in Ask.Distinct(random, cells.Length, level <= 5 ? side : side * (level - 4)))
                    cells[at] = Token.Make(random.Next(2) == 0 ? 2 : 1, random.Next(2) == 0 ? 2 : 5);
            var start = middle * side + middle;
            // Row and column are offset by the direction's step times the reach, then joined into
            // a row-major index.
            var goal = (middle + Steps[direction].Item2 * reach) * side + middle + Steps[direction].Item1 * reach;
            cells[start] = Token.Make(0, 1);
            cells[goal] = Token.Make(4, 3);
            var wrong = new List<string>();
            // Wrong answers are the opposite, the two quarter turns and the two neighbours, but
            // only those the level's pool allows.
            foreach (var d in new[] { (direction + 4) % 8, (direction + 2) % 8, (direction + 6) % 8, (direction + 1) % 8, (direction + 7) % 8 })
                if (Array.IndexOf(pool, d) >= 0) wrong.Add("q.dir." + d);
            var question = new Question { PromptKey = "q.compass.ask", Picture = Picture.GridOf(side, cells, GridMode.Tokens),
                TimeLimit = level > 5 ? level == 7 ? 4 : level == 6 ? 6 : 2.5 : 0 };
            // Level 1 has only two directions, so it shows two options.
            return Ask.WithTexts(question.Because("q.why.compass." + direction), "q.dir." + direction, wrong, Math.Min(4, pool.Length), random);
        }
    }

    /// <summary>Coordinates: a letter and a number name one square, both ways round and written either way.</summary>
    public sealed class CoordinatesMaker : QuestionMaker {
        public override int Levels => 7;

        public override Question Make(int level, Random random) {
            // The side is 4 for levels 1 and 2 and 6 for levels 3 and 4, then 8, 10 and 12 for
            // levels 5 to 7.
            var side = level <= 2 ? 4 : level <= 4 ? 6 : 2 * level - 2;
            // Two plus two tokens per level, but never more than the grid has squares.
            var tokens = Math.Min(side * side, 2 + level * 2);
            var cells = Ask.Distinct(random, side * side, tokens);
            var pieces = SpotDifferenceMaker.DistinctTokens(random, tokens, false);
            var grid = new int[side * side];
            for (var i = 0; i < grid.Length; i++) grid[i] = -2;
            for (var i = 0; i < tokens; i++) grid[cells[i]] = pieces[i];
            var picture = Picture.GridOf(side, grid, GridMode.Tokens);
            picture.Labels = true;
            var limit = level > 4 ? level == 6 ? 7 : level == 5 ? 10 : 5 : 0;
            // Level 4 always asks which token stands on a named square; levels 3 and 5 and up do
            // so half the time; levels 1 and 2 always ask where a token is.
            if (level == 4 || ((level == 3 || level > 4) && random.Next(2) == 0)) {
                var rest = new List<Picture>();
                // The other tokens on the grid serve as the wrong picture options.
                for (var i = 1; i < tokens; i++) rest.Add(Picture.TokensOf(pieces[i]));
                return Ask.WithPictures(new Question {
                    PromptKey = "q.coordinates.what", PromptArgs = new[] { Name(cells[0], side) }, Picture = picture, TimeLimit = limit
                }.Because("q.why.coordinates.what", Name(cells[0], side), (char)('A' + cells[0] % side), cells[0] / side + 1),
                    Picture.TokensOf(pieces[0]), rest, 4, random);
            }
            var cell = cells[0];
            var row = cell / side;
            var column = cell % side;
            // The wrong squares wrap around the edges through the modulo, so they stay on the
            // grid.
            var options = new List<string> {
                Name(column * side + row, side),                      // the letters and the numbers swapped
                Name(row * side + (column + 1) % side, side),          // one square across
                Name((row + 1) % side * side + column, side),          // one square down
                Name((row + side - 1) % side * side + column, side)    // one square up
            };
            var questionWhere = new Question {
                PromptKey = "q.coordinates.where", Picture = Picture.RowOf(Picture.TokensOf(pieces[0]), picture), TimeLimit = limit
            };
            // Either order of the two would be the answer, but the sheet gives the letter first, so it has it first.
            var answer = Ask.WithTexts(questionWhere.Because("q.why.coordinates.where", (char)('A' + column), row + 1, Name(cell, side)),
                Name(cell, side), options, 4, random);
            // Also accepts the number-first form, as "3B" for B3.
            answer.Accept.Add((cell / side + 1) + "" + (char)('A' + cell % side));
            return answer;
        }

        /// <summary>
        /// The column becomes a letter and the row a number from 1; cell 9 on a side of 4 is "B3".
        /// </summary>
        public static string Name(int cell, int side) { return "" + (char)('A' + cell % side) + (cell / side + 1); }
    }

    /// <summary>The distance between two squares on a map, walking along the streets, times the scale.</summary>
    public sealed class MapDistanceMaker : QuestionMaker {
        public override int Levels => 7;

        public override Question Make(int level, Random random) {
            // The side is 6 for levels 1 to 4 and grows by 3 per level after that: 9, 12 and 15.
            var side = level <= 4 ? 6 : 3 * level - 6;
            var scale = new[] { 1, 10, 5, 50, 25, 75, 125 }[level - 1];
            var cells = new int[side * side];
            for (var i = 0; i < cells.Length; i++) cells[i] = -2;
            int from;
            int to;
            // Draws until the two squares differ; at levels 1 and 2 they must also share a row or
            // a column, so the walk is straight.
            do { from = random.Next(cells.Length); to = random.Next(cells.Length); }
            while (from == to || (level <= 2 && from / side != to / side && from % side != to % side));
            cells[from] = Token.Make(0, 1);
            cells[to] = Token.Make(4, 3);
            // Squares walked along the streets: the difference in rows plus the difference in
            // columns; from square 0 to square 14 on a side of 6, that is 2 + 2 = 4, or 40 at
            // scale 10.
            var squares = Math.Abs(from / side - to / side) + Math.Abs(from % side - to % side);
            var answer = squares * scale;
            var rows = Math.Abs(from % side - to % side);
            var columns = Math.Abs(from / side - to / side);
            var question = new Question {
                PromptKey = level <= 2 ? "q.map_distance.straight" : "q.map_distance.streets", PromptArgs = new[] { scale.ToString() },
                Picture = Picture.GridOf(side, cells, GridMode.Tokens),
                TimeLimit = level > 4 ? level == 6 ? 9 : level == 5 ? 12 : 6 : 0
            };
            // Distractors are the count without the scale, one scale step more or less, and one
            // extra square.
            var numbers = Ask.WithNumbers(question, answer, new[] { squares, answer + scale, answer - scale, (squares + 1) * scale }, 4, random);
            // When either difference is zero the two squares are in line, and the shorter straight
            // explanation is used.
            return rows == 0 || columns == 0
                ? numbers.Because("q.why.map_distance.straight", squares, scale, answer)
                : numbers.Because("q.why.map_distance.streets", rows, columns, squares, scale, answer);
        }
    }
}
