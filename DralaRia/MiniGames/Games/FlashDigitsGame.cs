using System;
using System.Collections.Generic;
using System.Text;

namespace DralaRia.MiniGames.Games
{
    using DralaRia.MiniGames.Runtime;

    /// <summary>
    /// A level-finder over a digit display: a row of decimal or
    /// <see cref="Binary"/> digits flashes, is covered, and is then to be
    /// written back. Each level sets the row's size and how long it stays
    /// visible; the finder's pressure squeezes that time further.
    /// </summary>
    public sealed class FlashDigitsGame : IMiniGame, IStepRun, IAnswerPause
    {
        public enum Step
        {
            /// <summary>No block shown yet.</summary>
            Waiting,
            /// <summary>The digits are showing.</summary>
            Flash,
            /// <summary>The digits are covered, for a short pause before the
            /// writing.</summary>
            Blank,
            /// <summary>The player writes the block back.</summary>
            Writing,
            /// <summary>Written right — the pause before the next block.</summary>
            Right,
            /// <summary>Written wrong — the correction shows until the pause
            /// ends.</summary>
            Wrong,
            Done
        }

        public const string Kind = "flash_digits";

        /// <summary>The pause after the digits are covered, before the
        /// writing opens.</summary>
        private const double BlankPause = 0.4;

        private MiniGameSetup _setup;
        private Random _random;
        private LimitFinder _finder;
        private int _passCorrect, _maxLevel;
        private double _flashScale;
        private double _timer;
        private int _wrongDigits, _sentEarly;

        private readonly List<int> _digits = new List<int>();
        private int[] _written = Array.Empty<int>();
        private string _lastBlock = string.Empty;

        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }
        public Step Current { get; private set; }
        public bool Binary { get; private set; }

        /// <summary>The number of levels of the current flavour.</summary>
        public int MaxLevel => Levels.Length;
        public int GroupSize => Binary ? 3 : 2;
        public int RowLength => Binary ? 12 : 10;

        public IReadOnlyList<int> Digits => _digits;
        public int Count => _digits.Count;
        /// <summary>The cell as the player has written it: -1 or a digit.</summary>
        public int Written(int index) => _written[index];
        public bool IsRight(int index) => _written[index] == _digits[index];

        /// <summary>How many cells were right in the last sent block.</summary>
        public int RightDigits { get; private set; }
        public int Cursor { get; private set; }

        /// <summary>How long the digits of the current block stay visible,
        /// in seconds.</summary>
        public double FlashTime { get; private set; }

        /// <summary>The seconds the digits remain visible; nonzero only
        /// during <see cref="Step.Flash"/>.</summary>
        public double FlashLeft => Current == Step.Flash ? Math.Max(0, _timer) : 0;

        /// <summary>True during the pause after a wrong block, while the
        /// client shows what was written against what was right
        /// (<see cref="Written"/> / <see cref="IsRight"/>).</summary>
        public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

        /// <summary>Ends the answer pause now, so the next block starts.
        /// No-op outside the pause.</summary>
        public void EndAnswerPause()
        {
            if (ShowingAnswer) _timer = 0;
        }

        /// <summary>Whether the writing is open at the moment.</summary>
        public bool WantsDigits => State == MiniGameState.Playing && Current == Step.Writing;

        /// <summary>
        /// During Right and Wrong the finder has already counted this block, so the shown number
        /// stays on it. The result is at least 1.
        /// </summary>
        public int StepNumber => Math.Max(1, Math.Min((Current == Step.Right || Current == Step.Wrong) ? _finder.Step : _finder.Step + 1, _finder.TotalSteps));
        public int Steps => _finder.TotalSteps;
        public int StepsAnswered => _finder.Step;
        public int CorrectSteps => _finder.Correct;
        public int PassCorrect => _passCorrect;
        public int Level => _finder.Level;

        /// <summary>The finder's pressure — the difficulty for whoever
        /// listens to the run.</summary>
        public int Pressure => _finder.Pressure;

        private (int Size, double Flash)[] Levels => Binary ? BinaryLevels : DecimalLevels;

        /// <summary>The block size and flash seconds of each level, for the
        /// decimal and the binary flavour.</summary>
        private static readonly (int Size, double Flash)[] DecimalLevels =
            BuildLevels(new[] { 3, 4, 5, 6, 7, 8, 10, 12, 14, 16, 18, 20, 22, 24, 26, 28, 30, 32 }, twoUpTo: 24, oneUpTo: 22, halfUpTo: 18);
        private static readonly (int Size, double Flash)[] BinaryLevels =
            BuildLevels(new[] { 6, 9, 12, 15, 18, 21, 24, 30, 36, 42, 48, 54, 60, 72, 84, 96, 108 }, twoUpTo: 72, oneUpTo: 54, halfUpTo: 36);

        /// <summary>Pairs row sizes with flash seconds: for each pace in turn
        /// (4s, 2s, 1s, 0.5s), the sizes up to its cap whose digits per
        /// second exceed the previous pace's best.</summary>
        private static (int Size, double Flash)[] BuildLevels(int[] sizes, int twoUpTo, int oneUpTo, int halfUpTo)
        {
            // Decimal example: at 4 s all 18 sizes fit, with a best of 32/4 = 8 digits per second.
            // At 2 s the sizes are 18–24, best 12. At 1 s they are 14–22, best 22. At 0.5 s they
            // are 12–18. That gives 31 levels.
            var out_ = new List<(int, double)>();
            double previous = 0;
            foreach (var step in new (double Flash, int UpTo)[] { (4.0, int.MaxValue), (2.0, twoUpTo), (1.0, oneUpTo), (0.5, halfUpTo) })
            {
                double flash = step.Flash;
                double end = previous;
                foreach (int size in sizes)
                {
                    // A size is kept only if it is faster than everything at the slower pace. This
                    // makes each pace harder than the last.
                    if (size > step.UpTo || size / flash <= previous) continue;
                    out_.Add((size, flash));
                    end = Math.Max(end, size / flash);
                }
                previous = end;
            }
            return out_.ToArray();
        }

        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            _random = new Random(setup.Seed);
            Binary = setup.GetInt("binary", 0, 0, 1) == 1;
            // Set after Binary, because MaxLevel reads the table of the chosen flavour.
            _maxLevel = setup.GetInt("maxLevel", MaxLevel, 1, MaxLevel);

            // A multiplier on the flash seconds, clamped to 0.2–5.
            _flashScale = Math.Max(0.2, Math.Min(5.0, setup.Get("flashScale", 1.0)));
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
            int steps = _setup.GetInt("steps", 10, 1, 100);
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
            _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel,
                                            _setup.GetInt("startLevel", 1, 1, _maxLevel),
                                            steps,
                                            _setup.GetInt("searchSteps", 5, 0, 100),
                                            _setup.GetInt("pushEvery", 3, 2, 100),
                                            _setup.GetInt("searchStep", 1, 1, 10));
            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Waiting;
            _wrongDigits = 0;
            _sentEarly = 0;
            NewBlock();
        }

        /// <summary>One level's block size and flash seconds.</summary>
        public static (int Size, double Flash) LevelFor(bool binary, int level)
        {
            var table = binary ? BinaryLevels : DecimalLevels;
            // Out-of-range levels are clamped to the first or last entry.
            return table[Math.Max(1, Math.Min(table.Length, level)) - 1];
        }

        /// <summary>The number of levels of a row flavour.</summary>
        public static int LevelCount(bool binary) => (binary ? BinaryLevels : DecimalLevels).Length;

        public void StartGame()
        {
            if (State != MiniGameState.Ready) return;
            State = MiniGameState.Playing;
            StartFlash();
        }

        public void PauseGame()
        {
            if (State != MiniGameState.Playing) return;
            State = MiniGameState.Paused;
        }

        public void ResumeGame()
        {
            if (State != MiniGameState.Paused) return;
            State = MiniGameState.Playing;
        }

        public void Abandon()
        {
            if (State == MiniGameState.Finished) return;
            Finish(false);
        }

        public void Tick(double seconds)
        {
            // Writing has no clock; only Send leaves it.
            if (State != MiniGameState.Playing || Current == Step.Writing || Current == Step.Waiting || Current == Step.Done) return;
            _timer -= seconds;
            if (_timer > 0) return;
            switch (Current)
            {
                case Step.Flash:
                    Current = Step.Blank;
                    // The covered pause keeps the digits from being copied straight off the
                    // screen.
                    _timer = BlankPause;
                    break;
                case Step.Blank:
                    Current = Step.Writing;
                    break;
                default:
                    // Reached after the Right or Wrong pause. The finder already holds the block
                    // just sent.
                    if (_finder.IsDone) Finish(_finder.Correct >= _passCorrect);
                    else { NewBlock(); StartFlash(); }
                    break;
            }
        }

        /// <summary>Writes a digit at the cursor and moves on. Returns false
        /// when the key did nothing.</summary>
        public bool Type(int digit)
        {
            if (!WantsDigits || digit < 0 || digit > (Binary ? 1 : 9)) return false;
            _written[Cursor] = digit;
            // On the last cell the cursor stays put, so further keys overwrite it.
            if (Cursor < _written.Length - 1) Cursor++;
            return true;
        }

        /// <summary>Clears the cell, stepping back first if it is empty.</summary>
        public void Erase()
        {
            if (!WantsDigits) return;
            // On an empty cell the key steps back first, so repeated erases clear leftward like a
            // backspace.
            if (_written[Cursor] < 0 && Cursor > 0) Cursor--;
            _written[Cursor] = -1;
        }

        public void MoveCursor(int step)
        {
            if (!WantsDigits || step == 0) return;
            Cursor = Math.Max(0, Math.Min(_written.Length - 1, Cursor + step));
        }

        /// <summary>The same column in the neighbouring row (swipe up/down).</summary>
        public void MoveRow(int step)
        {
            if (!WantsDigits || step == 0) return;
            int index = Cursor + step * RowLength;
            if (index >= 0 && index < _written.Length) Cursor = index;
        }

        /// <summary>Rolls the cell's digit by <paramref name="step"/>, wrapping
        /// around; an empty cell rolls up to zero.</summary>
        public void Roll(int step)
        {
            if (!WantsDigits || step == 0) return;
            int radix = Binary ? 2 : 10;
            // An empty cell starts at -1 going up and at 0 going down. Rolling +1 gives 0, and
            // rolling -1 gives 9 (1 in binary).
            int current = _written[Cursor] < 0 ? (step > 0 ? -1 : 0) : _written[Cursor];
            // The double modulo wraps negative results. For example, 0 - 1 in decimal gives 9.
            _written[Cursor] = ((current + step) % radix + radix) % radix;
        }

        /// <summary>Fills an empty cell with zero and moves on.</summary>
        public void Next()
        {
            if (!WantsDigits) return;
            // Only empty cells become zero; a written digit is kept.
            if (_written[Cursor] < 0) _written[Cursor] = 0;
            if (Cursor < _written.Length - 1) Cursor++;
        }

        public bool AllWritten
        {
            get
            {
                foreach (int digit in _written) if (digit < 0) return false;
                return true;
            }
        }

        /// <summary>Checks the written block, hands the result to the finder
        /// and starts the answer pause. True when the whole block matched;
        /// null if the writing was not open.</summary>
        public bool? Send()
        {
            if (!WantsDigits) return null;
            // Sends with empty cells are counted. Empty cells hold -1, which never matches a
            // digit.
            if (!AllWritten) _sentEarly++;
            RightDigits = 0;
            for (int i = 0; i < _digits.Count; i++) if (IsRight(i)) RightDigits++;
            bool right = RightDigits == _digits.Count;
            // Digit errors add up across the run, separately from the block results.
            _wrongDigits += _digits.Count - RightDigits;
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            // A right block moves on after 1.2 s; a wrong one shows the
            // correction for 3 s unless the pause is ended earlier.
            _timer = right ? 1.2 : 3.0;
            return right;
        }

        public MiniGameScore GetScore()
        {
            // Precision is CorrectSteps over StepsAnswered.
            int steps = _finder.Step;
            double ratio = steps == 0 ? 0 : (double)_finder.Correct / steps;
            var suspicions = new List<string>();
            // Three or more early sends in a run are flagged.
            if (_sentEarly >= 3) suspicions.Add("gave_up_early");
            return new MiniGameScore(ratio, steps - _finder.Correct, 0, 0, suspicions,
                                     steps > 0 ? _finder.LimitShare : -1);
        }

        /// <summary>Binary runs only: the 000–111 reading of three digits
        /// from <paramref name="start"/> (-1 outside the block).</summary>
        public static int BinaryGroupValue(IReadOnlyList<int> digits, int start)
        {
            if (start < 0 || start + 3 > digits.Count) return -1;
            // Example: digits 1, 0, 1 read as 5.
            return digits[start] * 4 + digits[start + 1] * 2 + digits[start + 2];
        }

        /// <summary>The block as text: groups separated by a space and rows
        /// by a newline.</summary>
        public string BlockText()
        {
            var text = new StringBuilder();
            for (int index = 0; index < _digits.Count; index++)
            {
                // A row break takes precedence over a group space. For decimal, index 10 gets a
                // newline rather than a space.
                if (index > 0 && index % RowLength == 0) text.Append('\n');
                else if (index > 0 && index % GroupSize == 0) text.Append(' ');
                text.Append((char)('0' + _digits[index]));
            }
            return text.ToString();
        }

        /// <summary>Shows the current level's digits for its flash time,
        /// squeezed by the pressure.</summary>
        private void StartFlash()
        {
            Current = Step.Flash;
            // The squeezed time cannot drop below 0.1 s.
            FlashTime = Squeeze.Seconds(LevelFor(Binary, _finder.Level).Flash * _flashScale, _finder.Pressure, 0.1);
            _timer = FlashTime;
        }

        private void NewBlock()
        {
            int size = LevelFor(Binary, _finder.Level).Size;
            for (int attempt = 0; attempt < 20; attempt++)
            {
                _digits.Clear();
                for (int index = 0; index < size; index++) _digits.Add(_random.Next(Binary ? 2 : 10));
                string text = BlockText();
                // The text is compared so that the same block is not shown twice in a row. After
                // 20 tries the last draw stays, even if it repeats.
                if (text == _lastBlock) continue;
                _lastBlock = text;
                break;
            }
            // A new array, all -1, replaces the old one, so nothing written carries over and
            // AllWritten starts false.
            _written = new int[size];
            for (int index = 0; index < size; index++) _written[index] = -1;
            Cursor = 0;
            RightDigits = 0;
        }

        private void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Step.Done;
        }
    }
}
