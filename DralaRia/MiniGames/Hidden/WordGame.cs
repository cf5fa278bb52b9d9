using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Runtime;
using DralaRia.MiniGames.Spot;

namespace DralaRia.MiniGames.Hidden
{
    // Hidden word. A secret word is drawn from the learner's own words. There
    // are six tries to guess it, and every try is marked letter by letter the
    // way Wordle marks them.

    /// <summary>
    /// Hidden: see the word behind the colours, as in Wordle, every level by
    /// level.
    /// </summary>
    public sealed class HiddenWordGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        /// <summary>The kind this game registers under.</summary>
        public const string Kind = "word.hidden";

        /// <summary>The number of levels: two each for four-, five- and
        /// six-letter words.</summary>
        public const int Levels = 6;

        /// <summary>The number of tries around a word, as in Wordle.</summary>
        public const int Tries = 6;

        /// <summary>The number of keys in a keyboard row.</summary>
        public const int KeysPerRow = 10;

        /// <summary>The pause after a word is read.</summary>
        public const double RightPause = 1.8;

        /// <summary>The pause after the word is read when a level is lost, the
        /// game ending with it.</summary>
        public const double WrongPause = 3.5;

        /// <summary>The answer time the clock starts from, in seconds.</summary>
        private const double TopClock = 180;

        // A Russian keyboard always shows the whole alphabet.
        private const string Russian = "АБВГДЕЁЖЗИЙКЛМНОПРСТУФХЦЧШЩЪЫЬЭЮЯ";

        // Two levels for each length; the first of each pair gives the first
        // letter away.
        private static readonly int[] Lengths = { 4, 4, 5, 5, 6, 6 };
        /// <summary>
        /// Indexed by level minus one, in step with Lengths: odd levels give the first letter, even
        /// levels do not.
        /// </summary>
        private static readonly bool[] FirstGiven = { true, false, true, false, true, false };

        /// <summary>
        /// Cleaned and capitalized once in the constructor; every secret is drawn from this list.
        /// </summary>
        private readonly List<string> _words;
        /// <summary>
        /// Secrets already drawn in this pass, so a word does not come back until its pool runs
        /// dry; cleared on each reset.
        /// </summary>
        private readonly List<string> _used = new List<string>();

        private MiniGameSetup _setup;
        private Random _random;
        private LimitFinder _finder;
        private int _passCorrect;
        private int _maxLevel;
        private double _timer;

        /// <summary>Create the game over the learner's own words.</summary>
        public HiddenWordGame(IEnumerable<string> words, string language)
        {
            // Words are capitalized through Upper before the keyboard is built, so the keys and
            // the secrets use the same case.
            _words = Clean(words, language);

            // The keyboard is built once, from every letter the learner's words
            // use.
            SortedSet<char> letters = new SortedSet<char>(Comparer<char>.Create(delegate (char a, char b)
            {
                return a.CompareTo(b);
            }));

            foreach (string word in _words)
            {
                foreach (char letter in word)
                {
                    letters.Add(letter);
                }
            }

            List<char> chars = new List<char>(letters);

            if (language == "ru")
            {
                foreach (char letter in Russian)
                {
                    if (!chars.Contains(letter))
                    {
                        chars.Add(letter);
                    }
                }

                // Unicode order puts Ё apart from the other letters; sort by the
                // alphabet instead, with any other letters after it.
                chars.Sort(delegate (char x, char y)
                {
                    // Letters outside the Russian alphabet get 1000 plus their code, which keeps
                    // them after all 33 letters and in code order among themselves.
                    int a = Russian.IndexOf(x);
                    int b = Russian.IndexOf(y);

                    if (a < 0)
                    {
                        a = 1000 + x;
                    }

                    if (b < 0)
                    {
                        b = 1000 + y;
                    }

                    return a.CompareTo(b);
                });
            }

            // The order fixed here decides the cursor indices, and EraseKey and TryKey come right
            // after the last letter.
            Alphabet = chars.ToArray();
        }

        /// <summary>The moment the game is in.</summary>
        public MiniGameState State { get; private set; }

        /// <summary>Whether the finish was a pass.</summary>
        public bool Passed { get; private set; }

        /// <summary>The phase of the current word.</summary>
        public Step Current { get; private set; }

        /// <summary>The secret word.</summary>
        public string Secret { get; private set; } = "";

        /// <summary>The tries so far, oldest first.</summary>
        public List<HiddenTry> Rows { get; } = new List<HiddenTry>();

        /// <summary>The word being written, starting with its given letters.</summary>
        public string Draft { get; private set; } = "";

        /// <summary>The letters the keyboard draws from, in the learner's
        /// alphabet order.</summary>
        public char[] Alphabet { get; }

        /// <summary>The length of the word.</summary>
        public int Length
        {
            get { return Secret.Length; }
        }

        /// <summary>The letters the word opens with.</summary>
        public int Given { get; private set; }

        /// <summary>The key the cursor is on: a letter's index in Alphabet,
        /// EraseKey or TryKey.</summary>
        public int Cursor { get; private set; }

        /// <summary>The cursor's index for the erase key.</summary>
        public int EraseKey
        {
            get { return Alphabet.Length; }
        }

        /// <summary>The cursor's index for the try key.</summary>
        public int TryKey
        {
            get { return Alphabet.Length + 1; }
        }

        /// <summary>Whether the level ran out of time, recorded as a mistake.</summary>
        public bool TimedOut { get; private set; }

        /// <summary>Whether the opening beat of a lost level is on: the secret
        /// word is shown before the next level. The host times the beat and
        /// calls EndAnswerPause.</summary>
        public bool ShowingAnswer
        {
            get { return State == MiniGameState.Playing && Current == Step.Wrong; }
        }

        /// <summary>Ends the opening beat early; the host calls this when the
        /// learner asks the game onward.</summary>
        public void EndAnswerPause()
        {
            if (ShowingAnswer)
            {
                // Zeroing the timer lets the next Tick move to the next word or finish, just as if
                // the pause had run out.
                _timer = 0;
            }
        }

        /// <summary>The localization key for the why line, shown after a lost
        /// word.</summary>
        public string WhyKey
        {
            get { return Current == Step.Wrong ? "q.why.hidden" : null; }
        }

        /// <summary>The secret word, the one thing the sentence needs.</summary>
        public string[] WhyArgs
        {
            get { return new string[] { Secret }; }
        }

        /// <summary>The time allowed for the current word, or 0 for none.</summary>
        public double TimeLimit { get; private set; }

        /// <summary>The time left for the current word.</summary>
        public double TimeLeft { get; private set; }

        /// <summary>The number of the step being played.</summary>
        public int StepNumber
        {
            // Capped so the last step does not read one past the total once every step has been
            // answered.
            get { return Math.Min(_finder.Step + 1, _finder.TotalSteps); }
        }

        /// <summary>The number of steps in the pass.</summary>
        public int Steps
        {
            get { return _finder.TotalSteps; }
        }

        /// <summary>The number of steps answered so far.</summary>
        public int StepsAnswered
        {
            get { return _finder.Step; }
        }

        /// <summary>The number of steps answered correctly.</summary>
        public int CorrectSteps
        {
            get { return _finder.Correct; }
        }

        /// <summary>The correct steps a pass needs.</summary>
        public int PassCorrect
        {
            get { return _passCorrect; }
        }

        /// <summary>The current level.</summary>
        public int Level
        {
            get { return _finder.Level; }
        }

        /// <summary>The current time pressure.</summary>
        public int Pressure
        {
            get { return _finder.Pressure; }
        }

        /// <summary>The number of letters a level works over.</summary>
        public static int LengthOf(int level)
        {
            // Levels outside 1 to Levels are clamped, so level 0 reads as level 1 and level 9 as
            // level 6.
            int index = Math.Max(1, Math.Min(Levels, level)) - 1;
            return Lengths[index];
        }

        /// <summary>Whether a level opens with its first letter already placed,
        /// so the tries run only over the rest.</summary>
        public static bool GivesFirst(int level)
        {
            int index = Math.Max(1, Math.Min(Levels, level)) - 1;
            return FirstGiven[index];
        }

        /// <summary>Cap one character the way the learner's capitalization rules say.</summary>
        public static char Upper(char letter, string language)
        {
            if (language == "tr")
            {
                if (letter == 'i')
                {
                    // In Turkish, dotted i capitalizes to dotted İ and dotless ı to plain I, which
                    // invariant casing would get wrong.
                    return 'İ';
                }

                if (letter == '\u0131')
                {
                    return 'I';
                }
            }

            return char.ToUpperInvariant(letter);
        }

        /// <summary>The learner's words made guessable: only the ones made of
        /// letters, three to seven letters long.</summary>
        public static List<string> Clean(IEnumerable<string> words, string language)
        {
            List<string> result = new List<string>();

            if (words == null)
            {
                return result;
            }

            foreach (string word in words)
            {
                // Only words of three to seven characters are kept; a guessable level uses four to
                // six, and NewWord may reach out to the nearby lengths.
                if (string.IsNullOrEmpty(word) || word.Length < 3 || word.Length > 7)
                {
                    continue;
                }

                char[] chars = new char[word.Length];
                bool all = true;

                // The loop stops at the first non-letter, so a word such as "it's" is dropped as a
                // whole.
                for (int i = 0; i < word.Length && all; i++)
                {
                    all = char.IsLetter(word[i]);
                    chars[i] = Upper(word[i], language);
                }

                string upper = new string(chars);

                // Duplicates are compared after capitalization, so "Cat" and "cat" count as one
                // word.
                if (all && !result.Contains(upper))
                {
                    result.Add(upper);
                }
            }

            return result;
        }

        /// <summary>Whether the learner's pool can run the game at all: at least
        /// thirty words, and enough of one length from four to six letters.</summary>
        public static bool Usable(List<string> clean)
        {
            if (clean == null || clean.Count < 30)
            {
                return false;
            }

            // Runs over lengths 4 through 6; one length with at least eight words (Tries + 2) is
            // enough.
            for (int length = Lengths[0]; length <= Lengths[Levels - 1]; length++)
            {
                if (clean.FindAll(delegate (string w) { return w.Length == length; }).Count >= Tries + 2)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Wordle's marking of one try: a letter in its place (2), a letter
        /// somewhere else among the rest (1), or neither (0), each letter counted
        /// only so often as it is in the word.
        /// </summary>
        public static int[] Judge(string secret, string tried)
        {
            int[] marks = new int[secret.Length];
            List<char> left = new List<char>();

            // Exact matches are marked first, so a repeated letter cannot take a yellow that
            // belongs to a green further on.
            for (int i = 0; i < secret.Length; i++)
            {
                if (tried[i] == secret[i])
                {
                    marks[i] = 2;
                }
                else
                {
                    left.Add(secret[i]);
                }
            }

            for (int i = 0; i < secret.Length; i++)
            {
                // Each removal uses up one unmatched copy of the letter. With secret "ABBA" and
                // try "BBBB", places 1 and 2 are green, and no B is left over for places 0 and 3.
                if (marks[i] != 2 && left.Remove(tried[i]))
                {
                    marks[i] = 1;
                }
            }

            return marks;
        }

        /// <summary>A key's colour: the best it has earned in any try so far, or
        /// -1 while it has never been in one.</summary>
        public int KeyMark(char letter)
        {
            int best = -1;

            foreach (HiddenTry row in Rows)
            {
                for (int i = 0; i < row.Letters.Length; i++)
                {
                    if (row.Letters[i] == letter)
                    {
                        // Green beats yellow beats grey, so a key keeps its best colour even if a
                        // later try marks the same letter lower.
                        best = Math.Max(best, row.Marks[i]);
                    }
                }
            }

            return best;
        }

        /// <summary>Configure the game from its setup.</summary>
        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            _random = new Random(setup.Seed);
            _maxLevel = setup.GetInt("maxLevel", Levels, 1, Levels);
            ResetGame();
        }

        /// <summary>Build a fresh pass over the first level the params allow.</summary>
        public void ResetGame()
        {
            if (_setup == null)
            {
                throw new InvalidOperationException("Initialize the game first.");
            }

            int steps = _setup.GetInt("steps", 4, 1, 100);
            // A pass can never ask for more correct steps than there are steps.
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 2, 1, 100));

            _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel,
                Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
                steps,
                _setup.GetInt("searchSteps", 2, 0, 100),
                _setup.GetInt("pushEvery", 2, 2, 100),
                _setup.GetInt("searchStep", 1, 1, KeysPerRow));

            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Waiting;
            _used.Clear();
            // The first word is drawn at reset, so the board can show its length and any given
            // letter before StartGame.
            NewWord();
        }

        /// <summary>Start the pass, once.</summary>
        public void StartGame()
        {
            if (State != MiniGameState.Ready)
            {
                return;
            }

            State = MiniGameState.Playing;
            Begin();
        }

        /// <summary>Freeze the clocks.</summary>
        public void PauseGame()
        {
            if (State == MiniGameState.Playing)
            {
                State = MiniGameState.Paused;
            }
        }

        /// <summary>Un-freeze them.</summary>
        public void ResumeGame()
        {
            if (State == MiniGameState.Paused)
            {
                State = MiniGameState.Playing;
            }
        }

        /// <summary>Lose where the learner stands.</summary>
        public void Abandon()
        {
            if (State != MiniGameState.Finished)
            {
                Finish(false);
            }
        }

        private bool Solving
        {
            get { return State == MiniGameState.Playing && Current == Step.Solving; }
        }

        /// <summary>Put a letter in the next empty place of this try; false once
        /// the try is full or the letter is not on the keyboard.</summary>
        public bool Add(char letter)
        {
            // Letters not on the keyboard are refused, which also keeps out characters no word
            // could contain.
            if (!Solving || Draft.Length >= Length || Array.IndexOf(Alphabet, letter) < 0)
            {
                return false;
            }

            Draft += letter;
            return true;
        }

        /// <summary>Put the last letter back; the given letters are not part of
        /// what the learner types and do not erase.</summary>
        public bool Back()
        {
            if (!Solving || Draft.Length <= Given)
            {
                return false;
            }

            Draft = Draft.Substring(0, Draft.Length - 1);
            return true;
        }

        /// <summary>Send the try for judging; false until it is full.</summary>
        public bool Submit()
        {
            if (!Solving || Draft.Length != Length)
            {
                return false;
            }

            int[] marks = Judge(Secret, Draft);

            Rows.Add(new HiddenTry { Letters = Draft, Marks = marks });

            bool right = Draft == Secret;

            // The next try opens again with the given letters already in place.
            Draft = Secret.Substring(0, Given);

            if (right)
            {
                Record(true);
            }
            else if (Rows.Count >= Tries)
            {
                Record(false);
            }

            return true;
        }

        /// <summary>Press a key: a letter's index in Alphabet, EraseKey or
        /// TryKey. The cursor moves onto it.</summary>
        public bool Press(int key)
        {
            if (!Solving || key < 0 || key > TryKey)
            {
                return false;
            }

            Cursor = key;

            if (key == EraseKey)
            {
                return Back();
            }

            return key == TryKey ? Submit() : Add(Alphabet[key]);
        }

        /// <summary>Press the key the cursor is on.</summary>
        public bool PressCursor()
        {
            return Press(Cursor);
        }

        /// <summary>Move the cursor over the keyboard's rows and the two wide
        /// keys below them: horizontally inside a row, around it, and vertically
        /// between rows.</summary>
        public void MoveCursor(int dx, int dy)
        {
            if (!Solving)
            {
                return;
            }

            int letters = Alphabet.Length;
            // Rounds up, so a short last row still counts: 33 letters make 4 rows, the last
            // holding 3.
            int rows = (letters + KeysPerRow - 1) / KeysPerRow;

            // On one of the two wide keys.
            if (Cursor >= letters)
            {
                if (dx != 0)
                {
                    Cursor = Cursor == EraseKey ? TryKey : EraseKey;
                }
                else if (dy < 0)
                {
                    // Going up from a wide key lands over its own half of the last row, at column
                    // 2 for erase and 7 for try. The target is clamped to the last letter when
                    // that row is short.
                    Cursor = Math.Min(letters - 1, ((rows - 1) * KeysPerRow) + (Cursor == EraseKey ? 2 : 7));
                }

                return;
            }

            int row = Cursor / KeysPerRow;
            int column = Cursor % KeysPerRow;

            if (dx != 0)
            {
                // A short last row wraps over its own width only. With 33 letters, row 3 wraps
                // over 3 columns.
                int end = Math.Min(KeysPerRow, letters - (row * KeysPerRow));

                // The added end keeps the modulo non-negative when moving left from column 0.
                column = ((column + Math.Sign(dx)) % end + end) % end;
                Cursor = (row * KeysPerRow) + column;
            }
            else if (dy < 0 && row > 0)
            {
                Cursor -= KeysPerRow;
            }
            else if (dy > 0)
            {
                if (row + 1 < rows)
                {
                    // Clamped for when the row below is shorter than this column.
                    Cursor = Math.Min(letters - 1, Cursor + KeysPerRow);
                }
                else
                {
                    // The left half of the bottom row leads to erase, the right half to try.
                    Cursor = column < KeysPerRow / 2 ? EraseKey : TryKey;
                }
            }
        }

        /// <summary>Advance the clock.</summary>
        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing)
            {
                return;
            }

            switch (Current)
            {
                case Step.Solving:
                    // With no limit the clock does not run, and a word can take as long as it
                    // needs.
                    if (TimeLimit <= 0)
                    {
                        break;
                    }

                    TimeLeft = Math.Max(0, TimeLeft - seconds);

                    if (TimeLeft <= 0)
                    {
                        TimedOut = true;
                        Record(false);
                    }

                    break;

                case Step.Right:
                case Step.Wrong:
                    _timer -= seconds;

                    // After the pause, the pass either ends or moves straight on to a fresh word;
                    // there is no waiting step between words.
                    if (_timer <= 0)
                    {
                        if (_finder.IsDone)
                        {
                            Finish(_finder.Correct >= _passCorrect);
                        }
                        else
                        {
                            NewWord();
                            Begin();
                        }
                    }

                    break;
            }
        }

        /// <summary>Words read correctly, as a share, with how many were lost and
        /// how high the game got.</summary>
        public MiniGameScore GetScore()
        {
            int steps = _finder.Step;

            return new MiniGameScore(
                steps == 0 ? 0 : (double)_finder.Correct / steps,
                steps - _finder.Correct,
                0,
                0, null,
                steps > 0 ? _finder.LimitShare : -1);
        }

        private void Record(bool right)
        {
            _finder.Record(right);

            Current = right ? Step.Right : Step.Wrong;
            _timer = right ? RightPause : WrongPause;
        }

        private void NewWord()
        {
            int length = LengthOf(_finder.Level);
            List<string> pool = null;

            // The length is as far as possible the level's own, then the nearest
            // ones around it.
            int[] tries = { 0, 1, -1, 2, -2, 3, -3 };

            foreach (int shift in tries)
            {
                int want = length + shift;

                pool = _words.FindAll(delegate (string w) { return w.Length == want; });

                // Eight words are enough for this length. Otherwise the search moves outward (+1,
                // -1, +2, …), and the last pool tried stays in place even if it is smaller.
                if (pool.Count >= Tries + 2)
                {
                    break;
                }
            }

            // Only an empty pool falls back to all words, so the secret may then be longer or
            // shorter than the level's length.
            if (pool == null || pool.Count == 0)
            {
                // No word of a nearby length: draw from all of them.
                pool = new List<string>(_words);
            }

            List<string> fresh = pool.FindAll(delegate (string w) { return !_used.Contains(w); });

            // Once every word in the pool has been used, words may repeat.
            if (fresh.Count == 0)
            {
                fresh = pool;
            }

            Secret = fresh[_random.Next(fresh.Count)];
            _used.Add(Secret);

            Given = GivesFirst(_finder.Level) ? 1 : 0;
            Draft = Secret.Substring(0, Given);
            Rows.Clear();
            Cursor = 0;
            TimedOut = false;
        }

        private void Begin()
        {
            Current = Step.Solving;

            // Below a certain level there is no limit at all: the learner reads
            // each word as long as it takes, which is how the game opens.
            TimeLimit = Squeeze.Clocked(_finder.Level, _maxLevel) ? Squeeze.Answer(TopClock, _finder.Pressure) : 0;
            TimeLeft = TimeLimit;
        }

        private void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Step.Done;
        }

        /// <summary>The word's phases.</summary>
        public enum Step
        {
            /// <summary>Before the pass starts.</summary>
            Waiting,

            /// <summary>A word is being spelled.</summary>
            Solving,

            /// <summary>The word was guessed, within the pass or ending it.</summary>
            Right,

            /// <summary>The level was lost, within the pass or ending it.</summary>
            Wrong,

            /// <summary>Nothing left to do.</summary>
            Done
        }
    }

    /// <summary>Where the Hidden game is registered.</summary>
    public static class HiddenWordGames
    {
        /// <summary>
        /// Register Hidden so its kind builds from the learner's words, cleaned
        /// to three- to seven-letter words, and only when the pool can run the
        /// game.
        /// </summary>
        public static MiniGameFactory Register(MiniGameFactory factory, IEnumerable<string> words, string language)
        {
            if (factory == null || words == null)
            {
                return factory;
            }

            List<string> pool = new List<string>(words);
            List<string> clean = HiddenWordGame.Clean(pool, language);

            if (!HiddenWordGame.Usable(clean))
            {
                return factory;
            }

            factory.Register(HiddenWordGame.Kind, delegate
            {
                return new HiddenWordGame(pool, language);
            });

            return factory;
        }
    }
}
