/*
 * Builds word-search rounds from a question set's answers, runs them as a game, and registers each
 * listed set either as a search or as a quiz. SearchMaker keeps only items whose answer cleans
 * into a 3 to 10 letter word and pools those letters as filler. For a level it picks an item,
 * sizes the square, picks decoys from the wrong answers, and retries until the answer and decoys
 * appear the expected number of times. SearchGame asks its LimitFinder for the level of each new
 * round and matches two picked end cells against the placed words. Tick moves each round from
 * Searching through a Right or Wrong pause to the next round or to Finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Search
{
    /// <summary>
    /// Word search: hides the answer and some wrong answers in a square of letters
    /// taken from the set's own words.
    /// </summary>
    public sealed class SearchMaker
    {
        public const int NarrowSize = 7;

        /// <summary>
        /// Static, so it is shared by every maker; when true the square is capped at NarrowSize,
        /// though a longer answer or a longer shortest wrong word still widens it.
        /// </summary>
        public static bool Narrow { get; set; }
        /// <summary>
        /// Only items whose Answer passes Word are kept, so every picked item has a hideable
        /// answer.
        /// </summary>
        private readonly List<BankItem> _items = new List<BankItem>();
        /// <summary>
        /// Items picked lately; Pick avoids them and trims the queue to a length set by the size of
        /// the pool.
        /// </summary>
        private readonly Queue<BankItem> _recent = new Queue<BankItem>();
        /// <summary>
        /// Passed to Upper; the value "tr" switches on the Turkish dotted and dotless i mapping.
        /// </summary>
        private readonly string _language;

        public SearchMaker(BankSet set, string language = null)
        {
            if (set == null) throw new ArgumentNullException(nameof(set));
            _language = language;
            // Letters are kept with repeats, so filler is drawn in proportion to how often each
            // letter occurs: from only "ALA" and "SOL", A is picked two times in six.
            var letters = new List<char>();
            foreach (var item in set.Items)
            {
                string word = Word(item.Answer);
                if (word != null)
                {
                    _items.Add(item);
                    letters.AddRange(word);
                }
            }
            _alphabet = letters.ToArray();
            // Highest item level in the set, or 0 when nothing is usable; Make scales its own
            // levels onto this range.
            _setLevels = _items.Count > 0 ? _items.Max(i => i.Level) : 0;
        }

        /// <summary>The number of levels of the search.</summary>
        public int Levels => Sizes.Length;

        /// <summary>Usable needs twenty words, eight different letters, and four items of level 1.</summary>
        public bool Usable
        {
            get
            {
                if (_items.Count < 20 || _alphabet.Distinct().Count() < 8) return false;
                return _items.Count(i => i.Level == 1) >= 4;
            }
        }

        /// <summary>Clean word, uppercase, ok to hide: three to ten letters, nothing else.</summary>
        public string Word(string answer)
        {
            if (string.IsNullOrWhiteSpace(answer)) return null;
            // FormC composes a base letter and a combining accent into one char, so the letter
            // test passes and each grid cell holds a single char.
            string word = Upper(answer.Trim().Normalize(NormalizationForm.FormC), _language);
            if (word.Length < 3 || word.Length > 10) return null;
            // Spaces, digits, hyphens and apostrophes are refused, and so are surrogate halves,
            // since a letter stored as two chars cannot fit in one cell.
            foreach (char c in word) if (!char.IsLetter(c) || char.IsSurrogate(c)) return null;
            return word;
        }

        /// <summary>ONE definition of uppercase; in Turkish "i" uppercases to dotted "İ" and dotless "ı" to "I".</summary>
        public static string Upper(string text, string language)
        {
            // The replacements run first because the invariant mapping alone turns 'i' into plain
            // 'I'.
            if (language == "tr") text = text.Replace('i', 'İ').Replace('ı', 'I');
            return text.ToUpperInvariant();
        }

        /// <summary>One round at the given level.</summary>
        public SearchRound Make(int level, Random random)
        {
            level = Math.Max(1, Math.Min(Levels, level));
            // Scales the game level onto item levels, rounding up: with 8 levels and _setLevels 3,
            // level 4 gives (12+7)/8 = 2 and level 8 gives 3. With _setLevels 0 the result is 0,
            // so Max lifts it to 1.
            var bank = Pick(Math.Max(1, (level * _setLevels + Levels - 1) / Levels), random);
            string answer = Word(bank.Answer);
            // At level 8 the size is 10, Narrow cuts it to 7, and a 9 letter answer raises it back
            // to 9, so the answer always fits in a straight row.
            int size = Math.Max(Math.Min(Sizes[level - 1], Narrow ? NarrowSize : int.MaxValue), answer.Length);
            // Only the first WaysAt entries of Ways are used: 1 allows left to right only, 4
            // allows every forward direction, and 8 adds the reversed ones.
            int ways = WaysAt[level - 1];
            var decoys = new List<string>();
            // The answer plus every cleaned Accept alternative; all of these count as right and
            // must not be used as decoys.
            var right = new HashSet<string>(StringComparer.Ordinal)
            {
                answer
            };
            foreach (string other in bank.Accept ?? new List<string>())
            {
                string word = Word(other);
                if (word != null) right.Add(word);
            }
            // The item's Wrong list is copied before Mix, so shuffling leaves the bank untouched.
            var wrong = new List<string>(bank.Wrong);
            Mix(wrong, random);
            // The square is at least as wide as the shortest usable wrong word.
            size = Math.Max(size, (from word in wrong.Select(Word) where word != null && !right.Any(r => r.Contains(word) || word.Contains(r) || Turned(r).Contains(word) || word.Contains(Turned(r))) select word.Length).DefaultIfEmpty(0).Min());
            // Each cleaned wrong word is kept only if it fits, is new, and is not inside a right
            // word or another decoy, or they inside it, in either reading direction. Such a word
            // would be found inside another word or would hide one. Once Decoys[level - 1] words
            // are kept, the rest are skipped.
            foreach (string bad in wrong)
            {
                string word = Word(bad);
                if (word == null || word.Length > size || decoys.Contains(word)) continue;
                if (right.Any(r => r.Contains(word) || word.Contains(r) || Turned(r).Contains(word) || word.Contains(Turned(r)))) continue;
                if (decoys.Any(o => o.Contains(word) || word.Contains(o) || Turned(o).Contains(word) || word.Contains(Turned(o)))) continue;
                if (decoys.Count < Decoys[level - 1]) decoys.Add(word);
            }
            // Each of up to 400 attempts starts on a fresh grid in which char 0 marks an empty
            // cell.
            for (int attempt = 0; attempt < 400; attempt++)
            {
                var round = new SearchRound
                {
                    Prompt = bank.Prompt, Show = bank.Show, Stripes = bank.Stripes,
                    Size = size, Letters = new char[size * size], Why = bank.Why
                };
                if (bank.Colors != null) round.Colors.AddRange(bank.Colors);
                // The answer is placed before the decoys, so decoys may only cross it on letters
                // they share.
                if (!Place(round, answer, true, ways, random)) continue;
                bool fits = true;
                foreach (string decoy in decoys) fits &= Place(round, decoy, false, ways, random);
                if (!fits) continue;
                // Rude words that the placed words already spell are allowed. The square is thrown
                // away only when random filler adds a new one.
                int before = Rude.Sum(r => round.Count(r));
                for (int i = 0; i < round.Letters.Length; i++) if (round.Letters[i] == 0) round.Letters[i] = _alphabet[random.Next(_alphabet.Length)];
                if (Rude.Sum(r => round.Count(r)) > before) continue;
                // The answer must occur exactly once, or twice when it reads the same reversed, so
                // it has one unique pair of ends.
                bool clean = round.Count(answer) == (answer == Turned(answer) ? 2 : 1);
                // An accepted alternative may show up only where it lies inside the answer or the
                // reversed answer, because there it cannot be avoided.
                foreach (string other in right) if (other != answer && !answer.Contains(other) && !Turned(answer).Contains(other) && round.Count(other) > 0) clean = false;
                foreach (string other in decoys) if (round.Count(other) != (other == Turned(other) ? 2 : 1)) clean = false;
                if (clean) return round;
            }
            // Reached only after all 400 squares failed, for example when decoys cannot share a
            // small square with the answer.
            throw new InvalidOperationException("No square of letters for «" + answer + "» at level " + level);
        }

        /// <summary>
        /// Square width per level; its length sets Levels, which is 8.
        /// </summary>
        private static readonly int[] Sizes = { 6, 6, 7, 7, 8, 8, 9, 10 };

        /// <summary>
        /// Largest number of decoys per level; fewer are used when the set has fewer suitable wrong
        /// words.
        /// </summary>
        private static readonly int[] Decoys = { 1, 1, 2, 2, 2, 3, 3, 3 };
        /// <summary>
        /// Public list of words that filler letters must not newly spell; entries are uppercase,
        /// matching the letters Word produces.
        /// </summary>
        public static readonly string[] Rude = { "PUTA", "PUTO", "CACA", "CULO", "MIERDA", "POLLA", "COÑO", "JODER", "TETA", "PEDO", "PIS", "PIPI", "MERDA", "CONY", "CUL", "PIXA", "FUCK", "SHIT", "ASS", "DICK", "COCK", "CUNT", "PISS", "SEX", "TIT", "CRAP", "DAMN", "POO", "BUM", "MERDE", "PUTE", "CON", "BITE", "ARSCH", "FICK", "KACK", "CAZZO", "FICA", "FODA", "ХУЙ", "БЛЯ", "ЖОПА", "СУКА", "SIK", "AMK", "BOK", "GÖT", "KONTOL", "MEMEK", "TITI", "PEKPEK", "TAE", "KUMA", "MAVI" };
        private readonly char[] _alphabet;
        private readonly int _setLevels;

        /// <summary>
        /// Pairs of row step and column step: the first four read forward (right, down, down-right,
        /// up-right), the last four are their reverses, so a shorter prefix gives easier
        /// directions.
        /// </summary>
        private static readonly (int, int)[] Ways =
        {
            (0, 1), (1, 0), (1, 1), (-1, 1),
            (0, -1), (-1, 0), (-1, -1), (1, -1)
        };
        private static readonly int[] WaysAt = { 1, 1, 2, 2, 4, 4, 8, 8 };

        /// <summary>
        /// Reverses char by char, which matches the grid because Word admits no surrogates.
        /// </summary>
        private static string Turned(string word)
        {
            char[] chars = word.ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }
        /// <summary>
        /// Tries up to 60 random starts and directions. A word may cross cells that already hold
        /// the same letter, and the grid is written only on success. Example: Size 6, a 4 letter
        /// word going right from column 3 ends at column 6 and is rejected.
        /// </summary>
        private static bool Place(SearchRound round, string word, bool good, int ways, Random random)
        {
            for (int attempt = 0; attempt < 60; attempt++)
            {
                var (dRow, dCol) = Ways[random.Next(ways)];
                int row = random.Next(round.Size);
                int col = random.Next(round.Size);
                int endRow = row + dRow * (word.Length - 1);
                int endCol = col + dCol * (word.Length - 1);
                if (endRow < 0 || endRow >= round.Size || endCol < 0 || endCol >= round.Size) continue;
                bool clear = true;
                for (int i = 0; clear && i < word.Length; i++)
                {
                    // Cells are stored row by row, so index = row * Size + column.
                    char there = round.Letters[(row + dRow * i) * round.Size + col + dCol * i];
                    clear = there == 0 || there == word[i];
                }
                if (!clear) continue;
                for (int i = 0; i < word.Length; i++) round.Letters[(row + dRow * i) * round.Size + col + dCol * i] = word[i];
                round.Words.Add(new SearchWord { Text = word, Row = row, Col = col, StepRow = dRow, StepCol = dCol, Good = good });
                return true;
            }
            return false;
        }

        private BankItem Pick(int level, Random random)
        {
            var pool = new List<BankItem>();
            // Steps down from the wanted level to the nearest one that has items: asking for level
            // 3 in a set with no level 3 items uses level 2.
            for (int l = Math.Min(level, _setLevels); l >= 1 && pool.Count == 0; l--) pool = _items.FindAll(i => i.Level == l);
            if (pool.Count == 0) pool = _items;
            // Items that were not picked lately are preferred; when every item in the pool is
            // recent, any of them may be picked.
            var unasked = pool.FindAll(i => !_recent.Contains(i));
            var from = unasked.Count > 0 ? unasked : pool;
            var next = from[random.Next(from.Count)];
            _recent.Enqueue(next);
            while (_recent.Count > Math.Max(1, Math.Min(8, pool.Count - 1))) _recent.Dequeue();
            return next;
        }
        /// <summary>
        /// In-place Fisher–Yates shuffle; each swap partner is drawn from the positions not yet
        /// fixed.
        /// </summary>
        private static void Mix<T>(List<T> list, Random random)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }
    }

    /// <summary>A word search: find the words, ignore the wrong ones.</summary>
    public sealed class SearchGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        public const double RightPause = 1.1;
        /// <summary>
        /// The longer pause after a wrong word leaves time to show the answer; EndAnswerPause can
        /// cut it short.
        /// </summary>
        public const double WrongPause = 2.6;
        /// <summary>A pick whose ends are not the ends of a hidden word is a miss: a short flash, and nothing else.</summary>
        public const double MissSeconds = 0.5;
        private readonly SearchMaker _maker;
        private MiniGameSetup _setup;
        private Random _random;
        private LimitFinder _finder;
        /// <summary>
        /// Correct steps needed to pass, kept no higher than the number of steps.
        /// </summary>
        private int _passCorrect;
        private int _maxLevel;
        /// <summary>
        /// Seconds left of the Right or Wrong pause; Tick counts it down.
        /// </summary>
        private double _timer;
        /// <summary>
        /// Base answer time handed to Squeeze.Answer when a level is clocked.
        /// </summary>
        private const double TopClock = 40;

        public SearchGame(string kind, SearchMaker maker)
        {
            Kind = kind ?? throw new ArgumentNullException(nameof(kind));
            _maker = maker ?? throw new ArgumentNullException(nameof(maker));
        }

        public string Kind { get; }
        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }
        public Step Current { get; private set; }
        public SearchRound Round { get; private set; }
        /// <summary>
        /// Cell index of the first picked end, or -1 when no end is held.
        /// </summary>
        public int First { get; private set; } = -1;
        public SearchWord Mistake { get; private set; }
        /// <summary>
        /// Seconds left of the miss flash; it counts down only while searching.
        /// </summary>
        public double Miss { get; private set; }
        public int CursorRow { get; private set; }
        public int CursorCol { get; private set; }

        public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;
        /// <summary>
        /// Setting the timer to zero makes the next Tick leave the pause at once.
        /// </summary>
        public void EndAnswerPause() { if (ShowingAnswer) _timer = 0; }

        /// <summary>After a wrong word was found: the key that explains the mistake.</summary>
        public string WhyKey => Current == Step.Wrong && !string.IsNullOrWhiteSpace(Round.Why) ? Round.Why : null;
        public string[] WhyArgs => System.Array.Empty<string>();
        public double TimeLimit { get; private set; }
        public double TimeLeft { get; private set; }

        /// <summary>
        /// Capped at TotalSteps so the counter does not pass the last step after the final answer.
        /// </summary>
        public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);
        public int Steps => _finder.TotalSteps;
        public int StepsAnswered => _finder.Step;
        public int CorrectSteps => _finder.Correct;
        public int PassCorrect => _passCorrect;
        public int Level => _finder.Level;
        public int Pressure => _finder.Pressure;

        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            _random = new Random(setup.Seed);
            // maxLevel is read as a value from 1 to the maker's level count.
            _maxLevel = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
            int steps = _setup.GetInt("steps", 10, 1, 100);
            // Capped at steps so passing stays possible: steps 3 and passCorrect 5 give 3.
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
            _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel,
                Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
                steps,
                _setup.GetInt("searchSteps", 5, 0, 100),
                _setup.GetInt("pushEvery", 3, 2, 100),
                _setup.GetInt("searchStep", 1, 1, 10));
            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Waiting;
            // The first square is made while Ready, but Begin runs only on StartGame, so the clock
            // starts when play does.
            NewRound();
        }

        public void StartGame() { if (State != MiniGameState.Ready) return; State = MiniGameState.Playing; Begin(); }
        public void PauseGame() { if (State == MiniGameState.Playing) State = MiniGameState.Paused; }
        public void ResumeGame() { if (State == MiniGameState.Paused) State = MiniGameState.Playing; }
        public void Abandon() { if (State != MiniGameState.Finished) Finish(false); }

        /// <summary>
        /// Nothing moves unless Playing. A timeout while searching is recorded as a wrong step, and
        /// after a pause the game finishes once the finder is done.
        /// </summary>
        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing) return;
            switch (Current)
            {
                case Step.Searching:
                    if (Miss > 0) Miss = System.Math.Max(0, Miss - seconds);
                    // A TimeLimit of 0 means the level has no clock.
                    if (TimeLimit <= 0) return;
                    TimeLeft = System.Math.Max(0, TimeLeft - seconds);
                    if (TimeLeft <= 0) Record(false);
                    return;
                case Step.Right:
                case Step.Wrong:
                    _timer -= seconds;
                    if (_timer > 0) return;
                    if (_finder.IsDone) { Finish(_finder.Correct >= _passCorrect); return; }
                    NewRound();
                    Begin();
                    return;
            }
        }

        /// <summary>The arrows move the cursor: this is how a TV finds it.</summary>
        public void Move(int dx, int dy)
        {
            if (State != MiniGameState.Playing || Current != Step.Searching) return;
            // Math.Sign makes any push move by exactly one cell, clamped to the square.
            CursorCol = Math.Max(0, Math.Min(Round.Size - 1, CursorCol + Math.Sign(dx)));
            CursorRow = Math.Max(0, Math.Min(Round.Size - 1, CursorRow + Math.Sign(dy)));
        }
        /// <summary>OK: first press picks up, second one puts down. On a TV that
        /// is all the search needs: no second finger.</summary>
        public bool? PickAtCursor() => Pick(CursorRow * Round.Size + CursorCol);

        /// <summary>One finger: catch a letter and drag to the other end, or tap both: both work. True when a word was found.</summary>
        public bool? Slide(int from, int to)
        {
            if (State != MiniGameState.Playing || Current != Step.Searching ||
                from == to) return null;
            if (from < 0 || from >= Round.Letters.Length || to < 0 || to >= Round.Letters.Length) return null;
            // Clears any half-finished pick so a drag always uses its own two cells.
            First = -1;
            Pick(from);
            return Pick(to);
        }

        public bool? Pick(int cell)
        {
            if (State != MiniGameState.Playing || Current != Step.Searching ||
                cell < 0 || cell >= Round.Letters.Length) return null;
            // The cursor follows every pick, so arrows and touch stay in step.
            CursorRow = cell / Round.Size;
            CursorCol = cell % Round.Size;
            if (First < 0) { First = cell; return null; }
            // Picking the same cell again cancels the held end.
            if (First == cell) { First = -1; return null; }
            int a = First, b = cell;
            First = -1;
            foreach (var word in Round.Words)
            {
                int start = word.Row * Round.Size + word.Col;
                int end = word.EndRow * Round.Size + word.EndCol;
                // Only the two end cells are compared, in either order, and the first placed word
                // with those ends decides the result.
                if ((a == start && b == end) || (a == end && b == start))
                {
                    // The decoy is kept so its explanation can be shown during the Wrong pause.
                    if (!word.Good) Mistake = word;
                    Record(word.Good);
                    return word.Good;
                }
            }
            // Ends that match no hidden word: a short miss flash, and nothing else.
            Miss = MissSeconds;
            return null;
        }

        public MiniGameScore GetScore()
        {
            int played = _finder.Step;
            double share = played == 0 ? 0 : (double)_finder.Correct / played;
            // The score is the share right, with mistakes as steps played minus correct; the last
            // value is -1 when nothing was played.
            return new MiniGameScore(share, played - _finder.Correct, 0, 0, null, played > 0 ? _finder.LimitShare : -1);
        }

        private void Record(bool right)
        {
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            _timer = right ? RightPause : WrongPause;
        }
        /// <summary>
        /// Clears all picking state and puts the cursor in the top left for the new square.
        /// </summary>
        private void NewRound() { Round = _maker.Make(_finder.Level, _random); First = -1; Mistake = null; Miss = 0; CursorRow = CursorCol = 0; }
        private void Begin()
        {
            Current = Step.Searching;
            // When Squeeze.Clocked says no, TimeLimit is 0 and Tick never counts down.
            TimeLimit = Squeeze.Clocked(_finder.Level, _maxLevel) ? Squeeze.Answer(TopClock, _finder.Pressure) : 0;
            TimeLeft = TimeLimit;
        }
        private void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Step.Done;
        }

        public enum Step { Waiting, Searching, Right, Wrong, Done }
    }

    public static class SearchGames
    {
        /// <summary>
        /// Game kinds are this prefix followed by the set id.
        /// </summary>
        public const string Prefix = "search.";
        /// <summary>Every set that says what is wrong along with the show.</summary>
        public static readonly string[] Sets =
        {
            "flags", "spelling", "accents", "describe_character",
        };

        // A set whose words cannot fill a search plays as a quiz.
        public static DralaRia.MiniGames.Runtime.MiniGameFactory Register(
            DralaRia.MiniGames.Runtime.MiniGameFactory factory,
            DralaRia.MiniGames.Definitions.QuestionBank bank, string language)
        {
            // With no factory or no bank, the factory is returned unchanged.
            if (factory == null || bank == null) return factory;
            foreach (string id in Sets)
            {
                Definitions.BankSet source = null;
                // When several sets share an id, the last one wins.
                foreach (var set in bank.Sets) if (set.Id == id) source = set;
                if (source == null) continue;
                // Sets listed as Spanish-only are not registered for other languages.
                if (!QuestionGames.IsSpanish(language) && QuestionGames.SpanishOnlySets.Contains(id)) continue;
                string kind = Prefix + id;
                var chosen = source;
                // A throwaway maker tests the set, and each game gets a fresh maker, so every game
                // has its own recent-pick memory.
                if (new SearchMaker(chosen, language).Usable)
                    factory.Register(kind, () => new SearchGame(kind, new SearchMaker(chosen, language)));
                else
                {
                    // Sets that cannot fill a square play as quizzes.
                    var history = new QuestionHistory(400);
                    factory.Register(kind, () => new ChoiceGame(kind, new Questions.Makers.BankMaker(chosen), history));
                }
            }
            return factory;
        }
    }
}
