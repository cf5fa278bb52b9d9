/*
 * Runs a memory round in which a number of even length is shown for a timed study, then hidden and
 * asked back among up to four reads, the others wrong. Initialize seeds the random source and
 * reads limits from the setup, ResetGame builds the level search and the first number, and
 * StartGame begins its study. Tick carries each round from Study to Asking and, after the answer's
 * pause, either ends the game or draws a new number. Choose records each answer with the level
 * search, which sets the length and time of the next number. Pairs, options and the chosen index
 * stay until the next number, so a wrong answer can be explained during its pause.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Games
{
    public sealed class NumberMemoryGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        public const string Kind = "number_memory";
        public const int MaxLevel = 24;
        /// <summary>
        /// Up to this level a number grows by one pair per level; past it, by two pairs per level.
        /// </summary>
        private const int ShortLevels = 9;
        public const int OptionCount = 4;
        /// <summary>
        /// Seconds an answer stays before the next number; Tick counts them down, and
        /// EndAnswerPause can cut the wrong one short.
        /// </summary>
        private const double RightPause = 0.8;
        private const double WrongPause = 2.6;

        /// <summary>
        /// Study, Right and Wrong run on the timer; Asking waits for a choice; Waiting comes before
        /// StartGame and Done after Finish.
        /// </summary>
        public enum Step { Waiting, Study, Asking, Right, Wrong, Done }

        // How long a number gets, by level.
        public static int DigitsFor(int level)
        {
            // Levels outside 1..MaxLevel are clamped first. Lengths are always even, so the number
            // splits into whole pairs: level 1 gives 4 digits, level 9 gives 20, level 10 gives 24
            // and level 24 gives 80.
            level = Math.Max(1, Math.Min(MaxLevel, level));
            if (level <= ShortLevels)
                return 2 + 2 * level;
            return 20 + 4 * (level - ShortLevels);
        }

        public static double SecondsPerPairFor(int level)
        {
            level = Math.Max(1, Math.Min(MaxLevel, level));
            // Time per pair falls 0.15 s a level, from 3.0 at level 1 to 1.8 at level 9, then
            // evenly to 0.4 at level 24; level 10 gives about 1.71.
            if (level <= ShortLevels)
                return 3.0 - 0.15 * (level - 1);
            return 1.8 - 1.4 * (level - ShortLevels) / 15.0;
        }

        /// <summary>
        /// Pairs times seconds per pair: level 1 gives 2 × 3.0 = 6 s, level 9 gives 10 × 1.8 = 18 s
        /// and level 24 gives 40 × 0.4 = 16 s, before StartStudy scales and squeezes it.
        /// </summary>
        public static double StudySecondsFor(int level) =>
            DigitsFor(level) / 2.0 * SecondsPerPairFor(level);


        /// <summary>
        /// Turns digits and pairs into words; the constructor refuses one that is not complete.
        /// </summary>
        private readonly NumberWords _words;

        private MiniGameSetup _setup;
        private Random _random;
        private LimitFinder _finder;
        /// <summary>
        /// Right answers needed to pass, never more than the number of steps.
        /// </summary>
        private int _passCorrect;
        private int _maxLevel;
        /// <summary>
        /// Multiplies every study time; kept between 0.2 and 5.
        /// </summary>
        private double _studyScale;

        /// <summary>
        /// Counts down the current timed step: study time in Study, the answer pause in Right and
        /// Wrong.
        /// </summary>
        private double _timer;
        /// <summary>
        /// Times the person ended a study early; GetScore reads it for the hurried flag.
        /// </summary>
        private int _skippedStudies;

        // Up to this many pairs, the explanation of a wrong answer spells out
        // each pair with its word.
        private const int PairsSpelledOut = 5;

        /// <summary>
        /// The number cut into two-digit pieces, in order; rebuilt with each number.
        /// </summary>
        private readonly List<string> _pairs = new List<string>();
        /// <summary>
        /// The right number and the wrong reads, shuffled; Answer holds the index of the right one.
        /// </summary>
        private readonly List<string> _options = new List<string>();

        public string Number { get; private set; } = string.Empty;
        /// <summary>
        /// Index of the option chosen for this number, or -1 until a choice is made.
        /// </summary>
        public int Chosen { get; private set; } = -1;

        // The explanation of a wrong answer: the pairs with their words when the
        // number is short, and the first pair read back wrong where there is one.
        public string? WhyKey
        {
            get
            {
                if (Current != Step.Wrong) return null;
                int slip = FirstSlip();
                // Five pairs means ten digits or fewer, which DigitsFor gives only at levels 1 to
                // 4.
                if (_pairs.Count <= PairsSpelledOut) return slip < 0 ? "q.why.number_memory.pairs" : "q.why.number_memory.pairs_slip";
                return slip < 0 ? "q.why.number_memory.number" : "q.why.number_memory.slip";
            }
        }
        public string[] WhyArgs
        {
            get
            {
                // Six values in a fixed order: the spelled-out pairs (empty past five pairs), the
                // slip's one-based place (0 when there is none), the asked pair, its word, the
                // pair as read, and the whole number in groups. Asked 4718 and chosen 7418 give
                // the two pairs with words, "1", "47", its word, "74" and "47 18".
                var pairs = new List<string>();
                if (_pairs.Count <= PairsSpelledOut)
                    for (int i = 0; i < _pairs.Count; i++)
                        pairs.Add(_pairs[i] + " = " + PairWord(i));
                int slip = FirstSlip();
                // Without a valid choice the asked number is used as the read, and FirstSlip finds
                // no slip.
                string read = Chosen >= 0 && Chosen < _options.Count ? _options[Chosen] : Number;
                return new[] { string.Join(" · ", pairs), (slip + 1).ToString(System.Globalization.CultureInfo.InvariantCulture),
                    slip >= 0 ? _pairs[slip] : string.Empty, slip >= 0 ? PairWord(slip) : string.Empty,
                    slip >= 0 && read.Length >= slip * 2 + 2 ? read.Substring(slip * 2, 2) : string.Empty, Grouped(Number) };
            }
        }
        // The first pair read back differently from what was asked, where there is
        // one to point to.
        private int FirstSlip()
        {
            if (Chosen < 0 || Chosen >= _options.Count) return -1;
            string read = _options[Chosen];
            for (int i = 0; i < _pairs.Count; i++)
                if (read.Length < i * 2 + 2 || read.Substring(i * 2, 2) != _pairs[i]) return i;
            return -1;
        }

        // The pairs as the game shows them, and the words the number code gives them.
        public IReadOnlyList<string> Pairs => _pairs;
        public string PairWord(int index) => _words.Pair(_pairs[index]);
        public string Letters(int digit) => _words.Letters(digit);
        public string Word(int number) => _words.Word(number);
        public IReadOnlyList<string> Options => _options;
        public int Answer { get; private set; }
        public int Selected { get; private set; }

        public double StudyTime { get; private set; }
        /// <summary>
        /// Zero outside Study, and never negative when a tick overshoots the timer.
        /// </summary>
        public double StudyLeft => Current == Step.Study ? Math.Max(0, _timer) : 0;

        /// <summary>
        /// One-based step for display, held at the last step once all are answered.
        /// </summary>
        public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);
        public int Steps => _finder.TotalSteps;
        public int StepsAnswered => _finder.Step;
        public int CorrectSteps => _finder.Correct;
        public int PassCorrect => _passCorrect;
        public int Level => _finder.Level;
        public int Pressure => _finder.Pressure;

        public NumberMemoryGame(NumberWords words)
        {
            if (words == null || !words.IsComplete)
                throw new ArgumentException("Remember the number needs the whole number code.", nameof(words));
            _words = words;
        }

        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }
        public Step Current { get; private set; }

        // A wrong answer stays on screen for its pause, which a click can cut short;
        // a right one does not wait.
        public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;
        /// <summary>
        /// A zero timer makes the next Tick, even of zero seconds, move on as if the pause had run
        /// out.
        /// </summary>
        public void EndAnswerPause() { if (ShowingAnswer) _timer = 0; }

        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            // The same seed gives the same numbers, options and order for the same play.
            _random = new Random(setup.Seed);
            _maxLevel = setup.GetInt("maxLevel", MaxLevel, 1, MaxLevel);
            _studyScale = Math.Max(0.2, Math.Min(5.0, setup.Get("studyScale", 1.0)));
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
            int steps = _setup.GetInt("steps", 10, 1, 100);
            // Capped at the step count so passing stays reachable.
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
            _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel, _setup.GetInt("startLevel", 1, 1, _maxLevel),
                steps, _setup.GetInt("searchSteps", 5, 0, 100),
                _setup.GetInt("pushEvery", 3, 2, 100), _setup.GetInt("searchStep", 1, 1, 10));
            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Waiting;
            _skippedStudies = 0;
            // The first number is drawn here, so it exists before StartGame begins its study.
            NewNumber();
        }

        public void StartGame()
        {
            if (State != MiniGameState.Ready) return;
            State = MiniGameState.Playing;
            StartStudy();
        }

        public void PauseGame() { if (State == MiniGameState.Playing) State = MiniGameState.Paused; }
        public void ResumeGame() { if (State == MiniGameState.Paused) State = MiniGameState.Playing; }

        public void Abandon()
        {
            if (State == MiniGameState.Finished) return;
            Finish(false);
        }

        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing) return;
            // Only Study and the two answer pauses run on time; Waiting, Asking and Done ignore
            // ticks.
            if (Current != Step.Study && Current != Step.Right && Current != Step.Wrong) return;
            _timer -= seconds;
            if (_timer > 0) return;

            if (Current == Step.Study)
            {
                Current = Step.Asking;
                return;
            }
            // The answer was recorded in Choose before its pause, so the search already knows
            // whether the run is over; passing needs at least _passCorrect right.
            if (_finder.IsDone)
            {
                Finish(_finder.Correct >= _passCorrect);
                return;
            }
            NewNumber();
            StartStudy();
        }

        // The person chose to answer before the study time ran out. The skips are
        // counted.
        public bool ReadyToAnswer()
        {
            if (State != MiniGameState.Playing || Current != Step.Study) return false;
            _skippedStudies++;
            _timer = 0;
            Current = Step.Asking;
            return true;
        }

        public void MoveSelection(int step)
        {
            if (State != MiniGameState.Playing || Current != Step.Asking || step == 0) return;
            int n = _options.Count;
            // Wraps both ways; the added n keeps negative steps in range: from 0 with step -1 and
            // four options, (-1 % 4 + 4) % 4 = 3.
            Selected = ((Selected + step) % n + n) % n;
        }

        public bool? ChooseSelected() => Choose(Selected);

        public bool? Choose(int index)
        {
            // Null when the choice is not taken, otherwise whether it was right.
            if (State != MiniGameState.Playing || Current != Step.Asking || index < 0 || index >= _options.Count) return null;
            Selected = index;
            Chosen = index;
            bool right = index == Answer;
            // Recorded before the pause, so this answer already sets the level of the next number.
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            _timer = right ? RightPause : WrongPause;
            return right;
        }

        public MiniGameScore GetScore()
        {
            int done = _finder.Step;
            double value = done == 0 ? 0 : (double)_finder.Correct / done;
            // Example: 10 answered, 4 right and 3 skips give 0.4 and the hurried flag. The last
            // argument is the search's limit share, or -1 before any answer.
            bool hurried = _skippedStudies >= 3 && value < 0.5;
            return new MiniGameScore(value, done - _finder.Correct, 0, 0,
                hurried ? new[] { "hurried" } : null, done > 0 ? _finder.LimitShare : -1);
        }

        // Digits in groups of two.
        public static string Grouped(string digits)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < digits.Length; i += 2)
            {
                if (i > 0) sb.Append(' ');
                // An odd length leaves one digit alone at the end: "12345" gives "12 34 5".
                sb.Append(digits, i, Math.Min(2, digits.Length - i));
            }
            return sb.ToString();
        }

        private void StartStudy()
        {
            Current = Step.Study;
            StudyTime = StudySecondsFor(_finder.Level) * _studyScale;
            // The level's base time, scaled by the setup, is passed to Squeeze with the search's
            // current pressure.
            StudyTime = Squeeze.Seconds(StudyTime, _finder.Pressure, 0.25);
            _timer = StudyTime;
        }

        // A new number, and three wrong reads of it beside the right one: the two
        // digits of a pair turned around, a digit changed, or two pairs taken the
        // wrong way round.
        private void NewNumber()
        {
            int length = DigitsFor(_finder.Level);
            var sb = new StringBuilder(length);
            // First digit 1 to 9, so the number never starts with zero; the rest 0 to 9.
            sb.Append((char)('1' + _random.Next(9)));
            for (int i = 1; i < length; i++) sb.Append((char)('0' + _random.Next(10)));
            Number = sb.ToString();
            _pairs.Clear();
            // DigitsFor always gives an even length, so each Substring stays inside the number.
            for (int i = 0; i < length; i += 2) _pairs.Add(Number.Substring(i, 2));

            _options.Clear();
            _options.Add(Number);
            var attempts = new List<Func<string?>> { SwapInsidePair, ChangeDigit, SwapPairs };
            // Only the order of the three kinds is shuffled; a read already present is dropped.
            Shuffle(attempts);
            foreach (var attempt in attempts)
            {
                string? read = attempt();
                if (read != null && !_options.Contains(read)) _options.Add(read);
            }
            // A way of reading wrong may give nothing, or a read already there: both
            // digits of every pair the same, or the first pair ending in a zero. Then
            // another kind of wrong is asked.
            for (int tried = 0; _options.Count < OptionCount && tried < 100; tried++)
            {
                // Alternates changing and swapping; ChangeDigit always differs from the number, so
                // it can fill when swaps give nothing. Stops after 100 tries, which may leave
                // fewer than OptionCount options.
                string? read = tried % 2 == 0 ? ChangeDigit() : SwapInsidePair();
                if (read != null && !_options.Contains(read)) _options.Add(read);
            }

            Shuffle(_options);
            // Shuffled last, so the right read's index is looked up afterwards.
            Answer = _options.IndexOf(Number);
            Selected = 0;
            // Back to -1 so WhyKey and WhyArgs find no choice for the new number.
            Chosen = -1;
        }

        // One pair read the other way round, never so that the number would begin
        // with a zero.
        private string? SwapInsidePair()
        {
            var candidates = new List<int>();
            for (int i = 0; i < _pairs.Count; i++)
                if (_pairs[i][0] != _pairs[i][1] && (i != 0 || _pairs[i][1] != '0')) candidates.Add(i);
            if (candidates.Count == 0) return null;
            int at = candidates[_random.Next(candidates.Count)];
            var letters = Number.ToCharArray();
            char tmp = letters[at * 2];
            letters[at * 2] = letters[at * 2 + 1];
            letters[at * 2 + 1] = tmp;
            return new string(letters);
        }

        // One digit changed by one, never so that the number would begin with a zero.
        private string? ChangeDigit()
        {
            var letters = Number.ToCharArray();
            int digit = _random.Next(letters.Length);
            int value = letters[digit] - '0';
            int changed = _random.Next(2) == 0 ? value + 1 : value - 1;
            // Past either end the digit turns the other way: 0 becomes 1 and 9 becomes 8, so the
            // digit always changes.
            if (changed < 0 || changed > 9) changed = value == 0 ? 1 : 8;
            // Only a leading 1 can come down to 0; it becomes 2 instead.
            if (digit == 0 && changed == 0) changed = 2;
            letters[digit] = (char)('0' + changed);
            return new string(letters);
        }

        // Two neighbouring pairs taken the wrong way round.
        private string? SwapPairs()
        {
            var candidates = new List<int>();
            for (int i = 0; i + 1 < _pairs.Count; i++)
                if (_pairs[i] != _pairs[i + 1] && (i != 0 || _pairs[i + 1][0] != '0')) candidates.Add(i);
            if (candidates.Count == 0) return null;
            int at = candidates[_random.Next(candidates.Count)];
            // Both places of the copy are filled from the unchanged _pairs, so the swap needs no
            // temporary.
            var swapped = new List<string>(_pairs) { [at] = _pairs[at + 1], [at + 1] = _pairs[at] };
            return string.Concat(swapped);
        }

        private void Shuffle<T>(List<T> list)
        {
            // Fisher–Yates shuffle on the seeded random source, so each call also moves the game's
            // random sequence on.
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = _random.Next(i + 1);
                T t = list[i];
                list[i] = list[j];
                list[j] = t;
            }
        }

        private void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Step.Done;
        }
    }
}
