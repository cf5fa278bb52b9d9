using System;
using System.Collections.Generic;
using System.Globalization;

using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Games
{
    /// <summary>
    /// A maths mini game on the number code: the letters for each digit, the words
    /// for numbers and the pair words of long numbers. Each step asks one question
    /// with three or four options; a level search picks the next step's level, and
    /// the higher levels put the answer under a clock. A wrong answer comes with
    /// the reason the right one is right.
    /// </summary>
    public sealed class NumberCodeGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        public const string Kind = "number_code";

        /// <summary>
        /// The most step levels.
        /// </summary>
        public const int MaxLevel = 20;

        /// <summary>
        /// The first level with a clock of its own.
        /// </summary>
        public const int FirstTimedLevel = 11;
        private const double PressureClock = 20.0;

        /// <summary>
        /// The code hint shows up to this level.
        /// </summary>
        public const int HintUpToLevel = 4;
        private const double RightPause = 1.2;
        private const double WrongPause = 2.4;

        /// <summary>
        /// The kinds of question a step asks.
        /// </summary>
        public enum Question
        {
            DigitToLetters,
            LettersToDigit,
            NumberToWord,
            WordToNumber,
            NumberToPair,
            NumberToWords
        }

        /// <summary>
        /// Where the game is: asking, shown right or wrong, or done.
        /// </summary>
        public enum Step
        {
            Waiting,
            Asking,
            Right,
            Wrong,
            Done
        }
        private readonly NumberWords _words;
        private MiniGameSetup _setup = null;
        private Random _random = null;

        /// <summary>
        /// The level search: steps, right answers and pressure.
        /// </summary>
        private LimitFinder _finder = null;

        /// <summary>
        /// Steps right to pass.
        /// </summary>
        private int _passCorrect;

        /// <summary>
        /// The most step levels, from the setup.
        /// </summary>
        private int _maxLevel;
        private double _timer = 0;

        /// <summary>
        /// The reason key for a wrong step: why the answer is what it is.
        /// </summary>
        private string _whyKey = null;
        private readonly HashSet<string> _used = new HashSet<string>(StringComparer.Ordinal);
        private readonly List<string> _options = new List<string>();

        /// <summary>
        /// The reason's arguments.
        /// </summary>
        public string[] WhyArgs { get; private set; } = Array.Empty<string>();
        public MiniGameState State { get; private set; } = MiniGameState.Ready;
        public bool Passed { get; private set; }
        public Step Current { get; private set; } = Step.Waiting;

        /// <summary>
        /// While the answer stays on screen before the next step comes up.
        /// </summary>
        public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

        public void EndAnswerPause()
        {
            if (ShowingAnswer) {
                // A zero pause lets the next Tick move on at once.
                _timer = 0;
            }
        }
        public Question Asked { get; private set; }

        /// <summary>
        /// The reason key while a wrong answer is shown, otherwise nothing.
        /// </summary>
        public string WhyKey => Current == Step.Wrong ? _whyKey : null;
        public string Prompt { get; private set; }

        /// <summary>
        /// The number in question, whole, for the answer to be read by digit.
        /// </summary>
        public int PromptNumber { get; private set; }
        public IReadOnlyList<string> Options => _options;
        public int Answer { get; private set; }
        public int Selected { get; private set; }
        public bool ShowCodeHint { get; private set; }

        /// <summary>
        /// The step being asked, counted from one.
        /// </summary>
        public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);
        public int Steps => _finder.TotalSteps;
        public int StepsAnswered => _finder.Step;
        public int CorrectSteps => _finder.Correct;
        public int PassCorrect => _passCorrect;
        public int Level => _finder.Level;
        public int Pressure => _finder.Pressure;

        /// <summary>
        /// A digit's letters, read out beside it whenever it is on screen.
        /// </summary>
        public string Letters(int digit) => _words.Letters(digit);
        public string Word(int number) => _words.Word(number);

        /// <summary>
        /// Needs the whole number code.
        /// </summary>
        public NumberCodeGame(NumberWords words)
        {
            // Every digit, word and pair must be known, since any of them can become a prompt or
            // an option.
            if (words == null || !words.IsComplete) {
                throw new ArgumentException("Numbers with words needs the whole number code.", nameof(words));
            }
            _words = words;
        }

        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            // A fixed seed gives the same questions and option orders for the same answers.
            _random = new Random(setup.Seed);
            _maxLevel = setup.GetInt("maxLevel", MaxLevel, 1, MaxLevel);
            ResetGame();
        }

        public void ResetGame()
        {
            // ResetGame reads the setup, so Initialize must come first.
            if (_setup == null) {
                throw new InvalidOperationException("Initialize the game first.");
            }
            int steps = _setup.GetInt("steps", 10, 1, 100);
            // Capped at the number of steps, so a pass stays reachable. With steps 3 and
            // passCorrect 5, three right answers pass.
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
            _finder = LimitFinder.FromSetup(
                _setup, 1, _maxLevel,
                _setup.GetInt("startLevel", 1, 1, _maxLevel),
                steps, _setup.GetInt("searchSteps", 5, 0, 100),
                _setup.GetInt("pushEvery", 3, 2, 100), _setup.GetInt("searchStep", 1, 1, 10));
            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Waiting;
            _used.Clear();
            // The first question is built already, so Prompt and Options are filled while the game
            // is still Ready.
            NewQuestion();
        }

        /// <summary>
        /// How many options the step has, 3, then 4 from level 3.
        /// </summary>
        public static int OptionsFor(int level) => level < 3 ? 3 : 4;

        /// <summary>
        /// The question for a level: the letters for a digit, then the digit for the
        /// letters, then numbers to their words, then words to their numbers, then
        /// four digit numbers to their pairs' words, then longer numbers likewise.
        /// </summary>
        public static Question QuestionFor(int level)
        {
            if (level <= 1) {
                return Question.DigitToLetters;
            }
            if (level == 2) {
                return Question.LettersToDigit;
            }
            if (level <= 6) {
                return Question.NumberToWord;
            }
            if (level == 7) {
                return Question.WordToNumber;
            }
            return level == 8 ? Question.NumberToPair : Question.NumberToWords;
        }

        /// <summary>
        /// The smallest and the biggest number a level asks for.
        /// </summary>
        public static (int Min, int Max) RangeFor(int level)
        {
            if (level <= 2) {
                return (0, 9);
            }
            if (level == 3) {
                return (1, 12);
            }
            if (level == 4) {
                // Level 4 runs from 1 to 20, because MaxLevel is 20.
                return (1, MaxLevel);
            }
            if (level == 5) {
                return (1, 50);
            }
            if (level <= 7) {
                return (1, 100);
            }
            if (level == 8) {
                return (1000, 9999);
            }
            if (level == 9) {
                return (100000, 999999);
            }
            return (10000000, 99999999);
        }

        /// <summary>
        /// A level's own clock, ramped from the first timed level to the last.
        /// </summary>
        public static double ClockFor(int level)
        {
            // Levels above MaxLevel get the last level's clock. A result of zero or less is read
            // by StepTime as no clock.
            level = Math.Min(MaxLevel, level);
            return Squeeze.Ramp(level, FirstTimedLevel, MaxLevel);
        }

        public void StartGame()
        {
            if (State != MiniGameState.Ready) {
                return;
            }
            State = MiniGameState.Playing;
            Current = Step.Asking;
            // Set only once the game is playing. While Ready, Tick does not run the clock down.
            StepLeft = StepTime;
        }

        /// <summary>
        /// The clock the current step's answer comes under: the level's own, or the
        /// pressure clock where the level has none but there is pressure, squeezed
        /// by the pressure; nothing otherwise.
        /// </summary>
        public double StepTime
        {
            get
            {
                double own = ClockFor(_finder.Level);
                // A try's pressure still gets its own clock, where the levels have none.
                if (own <= 0 && _finder.Pressure > 0) {
                    own = PressureClock;
                }
                return own <= 0 ? 0 : Squeeze.Answer(own, _finder.Pressure);
            }
        }

        /// <summary>
        /// The clock left on the current step, nothing when there is none.
        /// </summary>
        public double StepLeft { get; private set; }

        public void PauseGame()
        {
            if (State == MiniGameState.Playing) {
                State = MiniGameState.Paused;
            }
        }

        public void ResumeGame()
        {
            if (State == MiniGameState.Paused) {
                State = MiniGameState.Playing;
            }
        }

        public void Abandon()
        {
            // Ends the run as not passed from any state but Finished, even before it starts.
            if (State != MiniGameState.Finished) {
                Finish(false);
            }
        }

        public void Tick(double seconds)
        {
            // The step's clock running out fails the step.
            if (State == MiniGameState.Playing && Current == Step.Asking && StepTime > 0) {
                StepLeft -= seconds;
                if (StepLeft <= 0) {
                    TimeUp();
                }
                return;
            }
            if (State != MiniGameState.Playing || (Current != Step.Right && Current != Step.Wrong)) {
                return;
            }
            _timer -= seconds;
            if (_timer <= 0) {
                // The run ends only after the last answer's pause has run out, so that answer is
                // still shown.
                if (_finder.IsDone) {
                    Finish(_finder.Correct >= _passCorrect);
                } else {
                    // The new question takes the level the finder moved to after the last Record.
                    // StepLeft is read afterwards, so it uses that level's clock.
                    NewQuestion();
                    Current = Step.Asking;
                    StepLeft = StepTime;
                }
            }
        }

        /// <summary>
        /// The clock ran out: no answer, counted as a wrong one.
        /// </summary>
        private void TimeUp()
        {
            // Counted in the finder as a wrong answer, the same as a wrong pick.
            Chosen = -1;
            _finder.Record(false);
            Current = Step.Wrong;
            _timer = WrongPause;
        }

        /// <summary>
        /// The option the child picked, -1 before an answer or when the clock ran out.
        /// </summary>
        public int Chosen { get; private set; } = -1;

        public void MoveSelection(int step)
        {
            if (State != MiniGameState.Playing || Current != Step.Asking || step == 0) {
                return;
            }
            int count = _options.Count;
            // Adding count before the last modulo keeps the place non-negative for backward moves
            // of any size. With count 4 and Selected 0, a step of -1 gives (0 + -1 + 4) % 4 = 3,
            // and a step of -9 gives -9 % 4 = -1, which also lands on 3.
            Selected = (Selected + step % count + count) % count;
        }

        public bool? ChooseSelected() => Choose(Selected);

        /// <summary>
        /// Picks an option by its place; nothing unless a step is being asked and
        /// the place is an offered one. Otherwise true/false with the question's
        /// right/wrong pause still to run on its own.
        /// </summary>
        public bool? Choose(int index)
        {
            // A place outside the offered options, or any pick outside an asked step, is ignored
            // and records nothing.
            if (State != MiniGameState.Playing || Current != Step.Asking || index < 0 || index >= _options.Count) {
                return null;
            }
            Selected = index;
            Chosen = index;
            // Compared by place, which is valid because Answer was found after the shuffle.
            bool right = index == Answer;
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            _timer = right ? RightPause : WrongPause;
            return right;
        }

        public MiniGameScore GetScore()
        {
            int answered = _finder.Step;
            return new MiniGameScore(
                answered == 0 ? 0 : (double)_finder.Correct / answered,
                answered - _finder.Correct,
                0,
                0,
                null,
                answered > 0 ? _finder.LimitShare : -1);
        }

        /// <summary>
        /// A step's question: a number in the level's range not asked before, its
        /// prompt and the right option, with near options added first and random
        /// ones after until there are enough, all shuffled.
        /// </summary>
        private void NewQuestion()
        {
            int level = _finder.Level;
            Asked = QuestionFor(level);
            // The hint shows only on the word levels 3 and 4, never on the digit-letter levels.
            ShowCodeHint = level <= HintUpToLevel
                && Asked != Question.DigitToLetters && Asked != Question.LettersToDigit;
            (int Min, int Max) range = RangeFor(level);
            int count = OptionsFor(level);
            int number = range.Min;
            // Tries up to 30 draws for a number this question kind has not asked yet. After that
            // the last draw stands even if it was asked before. This matters at levels 1 and 2,
            // where only the ten digits exist.
            for (int tries = 0; tries < 30; tries++) {
                number = _random.Next(range.Min, range.Max + 1);
                // The key joins the question kind and the number, so the same number asked as
                // another kind counts as new.
                if (_used.Add(Asked + ":" + number)) {
                    break;
                }
            }
            // A number that repeats after all 30 tries is already in the set, so this add changes
            // nothing then.
            _used.Add(Asked + ":" + number);
            PromptNumber = number;
            var others = new List<string>();
            string right;
            switch (Asked) {
                case Question.DigitToLetters:
                    Prompt = Text(number);
                    right = _words.Letters(number);
                    foreach (int near in NearDigits(number)) {
                        others.Add(_words.Letters(near));
                    }
                    break;
                case Question.LettersToDigit:
                    Prompt = _words.Letters(number);
                    right = Text(number);
                    foreach (int near in NearDigits(number)) {
                        others.Add(Text(near));
                    }
                    break;
                case Question.NumberToWord:
                    Prompt = Text(number);
                    right = _words.Word(number);
                    foreach (int near in NearNumbers(number, range.Min, range.Max)) {
                        others.Add(_words.Word(near));
                    }
                    break;
                case Question.WordToNumber:
                    Prompt = _words.Word(number);
                    right = Text(number);
                    foreach (int near in NearNumbers(number, range.Min, range.Max)) {
                        others.Add(Text(near));
                    }
                    break;
                default:
                    Prompt = Text(number);
                    right = PairLabel(Prompt);
                    foreach (string near in NearLongNumbers(Prompt)) {
                        others.Add(PairLabel(near));
                    }
                    break;
            }
            _options.Clear();
            _options.Add(right);
            foreach (string other in others) {
                if (_options.Count < count && other != null && !_options.Contains(other)) {
                    _options.Add(other);
                }
            }
            // The 200-try cap stops the loop when a narrow range cannot give enough distinct
            // fillers. In that case the step may offer fewer options than OptionsFor asks.
            for (int tries = 0; _options.Count < count && tries < 200; tries++) {
                string filler = Filler(range.Min, range.Max);
                if (filler != null && !_options.Contains(filler)) {
                    _options.Add(filler);
                }
            }
            Shuffle(_options);
            // Looked up by text after the shuffle. Options are kept distinct above, so this finds
            // the one right option.
            Answer = _options.IndexOf(right);
            Selected = 0;
            Chosen = -1;
            SetWhy(number);
        }

        /// <summary>
        /// The reason shown for a wrong step: why the right option is what it is.
        /// </summary>
        private void SetWhy(int number)
        {
            switch (Asked) {
                case Question.DigitToLetters:
                case Question.LettersToDigit:
                    _whyKey = "q.why.number_code.digit";
                    // The digit, its letters and the spelled word, in that order, are the reason's
                    // arguments.
                    WhyArgs = new[] { Text(number), _words.Letters(number), PhoneticCode.Spelling(_words.Word(number)) };
                    break;
                case Question.NumberToWord:
                case Question.WordToNumber:
                    _whyKey = "q.why.number_code.word";
                    WhyArgs = new[] { PhoneticCode.Spelling(_words.Word(number)) };
                    break;
                default:
                    var letters = new List<string>();
                    // Every long-number range holds only even digit counts: 4, 6 or 8 digits. The
                    // prompt therefore splits into whole pairs with no leftover digit.
                    for (int i = 0; i < Prompt.Length; i += 2) {
                        letters.Add(PhoneticCode.Spelling(_words.Pair(Prompt.Substring(i, 2))));
                    }
                    _whyKey = "q.why.number_code.pairs";
                    WhyArgs = new[] { string.Join(" · ", letters) };
                    break;
            }
        }

        /// <summary>
        /// A filler option when the near ones run short: a random number inside the
        /// level's range, in the question's form (letters, digit, word or pairs).
        /// </summary>
        private string Filler(int min, int max)
        {
            switch (Asked) {
                case Question.DigitToLetters:
                    return _words.Letters(_random.Next(10));
                case Question.LettersToDigit:
                    return Text(_random.Next(10));
                case Question.NumberToWord:
                    // Words only go up to a hundred, so the draw is clamped to 0..100 even when
                    // the range says otherwise.
                    return _words.Word(_random.Next(Math.Max(0, min), Math.Min(100, max) + 1));
                case Question.WordToNumber:
                    return Text(_random.Next(Math.Max(0, min), Math.Min(100, max) + 1));
                default:
                    // Long numbers draw from the level's full range. Text of such a number never
                    // starts with a zero, so it always splits into whole pairs.
                    return PairLabel(Text(_random.Next(min, max + 1)));
            }
        }

        /// <summary>
        /// The digits next to a digit first, then the rest, each group in a random
        /// order.
        /// </summary>
        private List<int> NearDigits(int digit)
        {
            var near = new List<int>();
            if (digit > 0) {
                near.Add(digit - 1);
            }
            if (digit < 9) {
                near.Add(digit + 1);
            }
            Shuffle(near);
            var rest = new List<int>();
            for (int value = 0; value <= 9; value++) {
                if (value != digit && !near.Contains(value)) {
                    rest.Add(value);
                }
            }
            Shuffle(rest);
            near.AddRange(rest);
            return near;
        }

        /// <summary>
        /// The numbers near a number, all from 0 to 100: a two digit number's digits
        /// in reverse, then one and ten up and down, then one digit changed, each
        /// group in a random order; those inside the range come first.
        /// </summary>
        private List<int> NearNumbers(int number, int min, int max)
        {
            var close = new List<int>();
            int add(int value)
            {
                if (value >= 0 && value <= 100 && value != number && !close.Contains(value)) {
                    close.Add(value);
                }
                return value;
            }
            int tens = number / 10, units = number % 10;
            if (number >= 10 && number < 100 && units != 0) {
                // Reversing is skipped when the units digit is zero, since 40 would turn into the
                // one-digit 4.
                add(units * 10 + tens);
            }
            var sequence = new List<int> { number + 1, number - 1 };
            if (number >= 10) {
                sequence.Add(number + 10);
                sequence.Add(number - 10);
            } else {
                sequence.Add(number + 10);
            }
            Shuffle(sequence);
            foreach (int value in sequence) {
                add(value);
            }
            var swaps = new List<int>();
            for (int digit = 0; digit <= 9; digit++) {
                if (number >= 10 && number < 100) {
                    swaps.Add(tens * 10 + digit);
                    if (digit > 0) {
                        swaps.Add(digit * 10 + units);
                    }
                } else if (number < 10) {
                    // For a one-digit number this gives the two-digit numbers ending in it. For 3
                    // that is 13, 23 ... 93. A digit of 9 wraps to 10 + number again, and add
                    // drops that repeat.
                    swaps.Add(10 + number + (digit % 9) * 10);
                }
            }
            Shuffle(swaps);
            foreach (int value in swaps) {
                add(value);
            }
            // Those inside the range first, then the ones outside of it, each in
            // the order they were found.
            var ordered = new List<int>();
            foreach (int value in close) {
                if (value >= min && value <= max) {
                    ordered.Add(value);
                }
            }
            foreach (int value in close) {
                if (value < min || value > max) {
                    ordered.Add(value);
                }
            }
            return ordered;
        }

        /// <summary>
        /// The numbers near a long number by its pairs: two neighbouring pairs
        /// swapped, a pair's two digits in reverse, a pair one up or down
        /// (04 57 73 for 04 56 73). None starts with a zero.
        /// </summary>
        private List<string> NearLongNumbers(string digits)
        {
            var pairs = new List<string>();
            for (int i = 0; i < digits.Length; i += 2) {
                pairs.Add(digits.Substring(i, 2));
            }
            string With(int index, string pair)
            {
                // Changes a copy, so every variant is built from the unchanged pairs.
                var changed = new List<string>(pairs) { [index] = pair };
                return string.Concat(changed);
            }

            var sequence = new List<string>();
            for (int i = 0; i + 1 < pairs.Count; i++) {
                var swapped = new List<string>(pairs);
                (swapped[i], swapped[i + 1]) = (pairs[i + 1], pairs[i]);
                sequence.Add(string.Concat(swapped));
            }
            for (int i = 0; i < pairs.Count; i++) {
                sequence.Add(With(i, Reverse(pairs[i])));
            }
            var shifted = new List<string>();
            for (int i = 0; i < pairs.Count; i++) {
                // Each pair goes up or down by its own coin toss.
                shifted.Add(With(i, Shift(pairs[i], _random.Next(2) == 0 ? 1 : -1)));
            }
            Shuffle(sequence);
            Shuffle(shifted);
            sequence.AddRange(shifted);
            var many = new List<string>();
            foreach (string value in sequence) {
                // A leading zero would make a number that Text never produces. Reversing the first
                // pair of 1045 gives 0145, so that one is dropped.
                if (value != digits && value[0] != '0' && !many.Contains(value)) {
                    many.Add(value);
                }
            }
            return many;
        }

        private static string Reverse(string pair) => new string(new[] { pair[1], pair[0] });

        private static string Shift(string pair, int by)
        {
            // Adding 100 before the modulo wraps both ends: "00" shifted by -1 gives 99, and "99"
            // shifted by +1 gives "00".
            int value = int.Parse(pair, CultureInfo.InvariantCulture) + by + 100;
            return ((value % 100).ToString("00", CultureInfo.InvariantCulture));
        }

        private string PairLabel(string digits)
        {
            var letters = new List<string>();
            for (int i = 0; i < digits.Length; i += 2) {
                letters.Add(_words.Pair(digits.Substring(i, 2)));
            }
            return string.Join(" + ", letters);
        }

        private static string Text(int number) => number.ToString(CultureInfo.InvariantCulture);

        private void Shuffle<T>(List<T> list)
        {
            // Swaps each place with a random earlier-or-same place, walking from the end, so every
            // order can come out.
            for (int i = list.Count - 1; i > 0; i--) {
                int j = _random.Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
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
