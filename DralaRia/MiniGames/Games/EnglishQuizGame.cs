using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Games
{
    using DralaRia.MiniGames.Definitions;
    using DralaRia.MiniGames.Runtime;

    /// <summary>
    /// A level-finder over a vocabulary: a <see cref="Prompt"/> in one
    /// language with <see cref="Options"/> in the other. Words are picked
    /// near the current level, each used once before any repeats. Past the
    /// words' top level the options grow and a clock
    /// (<see cref="ClockFor"/>) tightens with the finder's pressure.
    /// </summary>
    public sealed class EnglishQuizGame : IMiniGame, IStepRun, IStepClock, IAnswerPause, IExplainsMistake
    {
        public enum Step
        {
            Waiting,
            Asking,
            Right,
            Wrong,
            Done
        }

        public const string Kind = "english_quiz";

        /// <summary>How many levels the test runs past its own words.</summary>
        public const int LevelsPastWords = 12;

        /// <summary>The most options a question offers.</summary>
        public const int MostOptions = 8;

        /// <summary>How many levels past the words' top the ramped clock
        /// starts.</summary>
        private const int ClockAfterWords = 3;

        /// <summary>The clock below the ramp, once the pressure is on.</summary>
        private const double PressureStart = 20;

        /// <summary>Feedback pause after a correct answer.</summary>
        private const double RightPause = 1.0;

        /// <summary>Feedback pause after a wrong answer.</summary>
        private const double WrongPause = 2.2;

        private readonly IReadOnlyList<QuizWord> _words;
        private MiniGameSetup _setup;
        private Random _random;
        private LimitFinder _finder;
        private int _passCorrect, _maxLevel, _wordLevels = 1;
        private double _timer;

        private readonly HashSet<QuizWord> _used = new HashSet<QuizWord>();

        public EnglishQuizGame(IReadOnlyList<QuizWord> words)
        {
            // Four is the option count from level 3 up, so a smaller bank could never fill such a
            // question. Wording clashes skipped later can still leave fewer options.
            if (words == null || words.Count < 4)
                throw new ArgumentException("The English test needs at least four words.", nameof(words));
            _words = words;
        }

        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }
        public Step Current { get; private set; }
        public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;
        public void EndAnswerPause() { if (ShowingAnswer) _timer = 0; }

        /// <summary>The review key for a wrong answer; <c>null</c> while not
        /// showing the wrong answer.</summary>
        public string WhyKey => Current == Step.Wrong ? "q.why.english_quiz" : null;
        /// <summary>The format args of <see cref="WhyKey"/>: the word's
        /// English, then its Spanish.</summary>
        public string[] WhyArgs { get; private set; } = Array.Empty<string>();

        /// <summary>The question: English or Spanish, as
        /// <see cref="PromptIsEnglish"/> says.</summary>
        public string Prompt { get; private set; }

        /// <summary>Whether <see cref="Prompt"/> is English (else Spanish).</summary>
        public bool PromptIsEnglish { get; private set; }

        /// <summary>The answer options, in the language the prompt is not.</summary>
        public IReadOnlyList<string> Options => _options;
        private readonly List<string> _options = new List<string>();

        /// <summary><see cref="Options"/> index of the right one.</summary>
        public int Answer { get; private set; }

        /// <summary><see cref="Options"/> index under keyboard/stick focus.
        /// Choosing moves it.</summary>
        public int Selected { get; private set; }

        /// <summary><see cref="Options"/> index chosen in this step; -1 before
        /// a choice or when the clock ran out.</summary>
        public int Chosen { get; private set; } = -1;

        /// <summary>The step being asked, 1-based, capped at
        /// <see cref="Steps"/>.</summary>
        public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);

        public int Steps => _finder.TotalSteps;
        public int StepsAnswered => _finder.Step;
        public int CorrectSteps => _finder.Correct;
        public int PassCorrect => _passCorrect;
        public int Level => _finder.Level;

        /// <summary>The finder's pressure — the difficulty for whoever
        /// listens to the run.</summary>
        public int Pressure => _finder.Pressure;
        public int WordLevels => _wordLevels;
        public int MaxLevel => _wordLevels + LevelsPastWords;

        /// <summary>See <see cref="IStepClock"/>.</summary>
        public double StepClock { get; private set; }
        public double StepClockLeft { get; private set; }

        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            _random = new Random(setup.Seed);
            // The vocabulary's own top level.
            _wordLevels = 1;
            foreach (var word in _words) _wordLevels = Math.Max(_wordLevels, word.Level);
            // This must follow the scan above, because the default and the cap both read MaxLevel,
            // and MaxLevel depends on _wordLevels.
            _maxLevel = setup.GetInt("maxLevel", MaxLevel, 1, MaxLevel);
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
            int steps = _setup.GetInt("steps", 10, 1, 100);
            // Capped at the step count so a pass stays reachable. For example, steps 4 with
            // passCorrect 5 gives 4.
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
            // Cleared before NewQuestion so each run starts with the whole bank unused.
            _used.Clear();
            NewQuestion();
        }

        /// <summary>The options for one level: three below level 3, then four
        /// plus one per level past the words' top, at most
        /// <see cref="MostOptions"/>.</summary>
        public int OptionsFor(int level) => level >= 3 ? Math.Min(MostOptions, 4 + Math.Max(0, level - _wordLevels)) : 3;

        /// <summary>The clock at one level and pressure: ramped from
        /// <see cref="ClockAfterWords"/> levels past the words' top; below
        /// that, zero until the pressure is on.</summary>
        public double ClockFor(int level, int pressure)
        {
            int start = _wordLevels + ClockAfterWords;
            // With a top word level of 5, the ramp starts at level 8 and runs up to MaxLevel,
            // which is 17.
            if (level >= start) return Squeeze.Answer(Squeeze.Ramp(level, start, MaxLevel), pressure);

            return pressure <= 0 ? 0 : Squeeze.Answer(PressureStart, pressure);
        }

        public void StartGame()
        {
            if (State != MiniGameState.Ready) return;
            State = MiniGameState.Playing;
            Current = Step.Asking;
        }

        public void PauseGame()
        {
            if (State == MiniGameState.Playing) State = MiniGameState.Paused;
        }
        public void ResumeGame()
        {
            if (State == MiniGameState.Paused) State = MiniGameState.Playing;
        }
        public void Abandon()
        {
            if (State == MiniGameState.Finished) return;
            Finish(false);
        }

        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing) return;
            if (Current == Step.Asking)
            {
                // Untimed without a clock; counted down with one.
                if (StepClock <= 0) return;
                // Clamped so the clock never shows below zero.
                StepClockLeft = Math.Max(0, StepClockLeft - seconds);
                // -1 never equals Answer, so a timeout always counts as wrong.
                if (StepClockLeft <= 0) Record(-1);
                return;
            }
            if (Current != Step.Right && Current != Step.Wrong) return;
            _timer -= seconds;
            if (_timer > 0) return;
            // Only the pause after an answer gets here. The finder already holds that answer, so
            // IsDone covers the last step.
            if (_finder.IsDone) Finish(_finder.Correct >= _passCorrect);
            else { NewQuestion(); Current = Step.Asking; }
        }

        /// <summary>Option navigation (keyboard/stick).</summary>
        public void MoveSelection(int step)
        {
            if (State != MiniGameState.Playing || Current != Step.Asking || step == 0) return;
            int n = _options.Count;
            // The double modulo keeps negative steps in range. For example, Selected 0, step -1
            // with 4 options gives 3.
            Selected = ((Selected + step) % n + n) % n;
        }
        public bool? ChooseSelected() => Choose(Selected);

        /// <summary>Choose an option. true/false is right/wrong; null
        /// means nothing happened (out of phase).</summary>
        public bool? Choose(int index)
        {
            if (State != MiniGameState.Playing || Current != Step.Asking
                || index < 0 || index >= _options.Count) return null;
            Selected = index;
            return Record(index);
        }

        /// <summary>Shared by <see cref="Choose"/> and the clock running out
        /// (which records -1, never the answer).</summary>
        private bool Record(int index)
        {
            Chosen = index;
            bool right = index == Answer;
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            _timer = right ? RightPause : WrongPause;
            return right;
        }

        /// <summary>Precision is <see cref="CorrectSteps"/> over
        /// <see cref="StepsAnswered"/>.</summary>
        public MiniGameScore GetScore()
        {
            int steps = _finder.Step;
            // Scores 0 before any answer. The limit share is -1 then, since there is nothing to
            // report.
            return new MiniGameScore(steps == 0 ? 0 : (double)_finder.Correct / steps,
                                     steps - _finder.Correct, 0, 0, null,
                                     steps > 0 ? _finder.LimitShare : -1);
        }

        private void NewQuestion()
        {
            int level = _finder.Level;
            // Levels above the vocabulary's top reuse the hardest words. Difficulty there comes
            // from more options and the clock.
            int wordLevel = Math.Min(level, _wordLevels);
            QuizWord word = PickWord(wordLevel);
            _used.Add(word);

            // The prompt is English below level 4; past the words' top the
            // side is random, else it alternates by step.
            PromptIsEnglish = level < 4 || (level > _wordLevels ? _random.Next(2) == 0 : _finder.Step % 2 == 0);
            Prompt = PromptIsEnglish ? word.English : word.Spanish;
            WhyArgs = new[] { word.English, word.Spanish };

            // The distractors nearest in level to the asked word.
            var candidates = new List<QuizWord>();
            // Words sharing either spelling are left out, so no distractor can also be a right
            // answer.
            foreach (var other in _words) if (!SameMeaning(other, word)) candidates.Add(other);
            // Shuffled first so equal keys fall in random order.
            Shuffle(candidates);
            // List.Sort is not stable, and the shuffle above decides the order within equal
            // distances.
            candidates.Sort((a, b) => Math.Abs(a.Level - wordLevel).CompareTo(Math.Abs(b.Level - wordLevel)));

            _options.Clear();
            _options.Add(Text(word));
            foreach (var option in candidates)
            {
                if (_options.Count >= OptionsFor(level)) break;
                string text = Text(option);
                // Options differing only in case would look identical, so they are skipped. The
                // list can then end shorter than OptionsFor.
                if (_options.Exists(o => string.Equals(o, text, StringComparison.OrdinalIgnoreCase))) continue;
                _options.Add(text);
            }
            // Shuffling moves the right answer, so Answer is looked up only afterwards.
            Shuffle(_options);
            // The right text is always added first, so this is never -1.
            Answer = _options.IndexOf(Text(word));
            Selected = 0; Chosen = -1;

            // Computed after the previous answer was recorded, so the clock uses the pressure as
            // it is now.
            StepClock = ClockFor(level, _finder.Pressure);
            StepClockLeft = StepClock;
        }

        /// <summary>The option's side: the language the prompt is not.</summary>
        private string Text(QuizWord word) => PromptIsEnglish ? word.Spanish : word.English;

        private static bool SameMeaning(QuizWord a, QuizWord b) =>
            ReferenceEquals(a, b)
            || string.Equals(a.Spanish, b.Spanish, StringComparison.OrdinalIgnoreCase)
            || string.Equals(a.English, b.English, StringComparison.OrdinalIgnoreCase);

        /// <summary>An unused word nearest to this level; recycles the bank
        /// when everything is used.</summary>
        private QuizWord PickWord(int level)
        {
            for (int attempt = 0; attempt < 2; attempt++)
            {
                // A distance of _maxLevel reaches every word level the run can ask for.
                for (int distance = 0; distance <= _maxLevel; distance++)
                {
                    var free = new List<QuizWord>();
                    foreach (var word in _words)
                        if (!_used.Contains(word) && Math.Abs(word.Level - level) == distance) free.Add(word);
                    if (free.Count > 0) return free[_random.Next(free.Count)];
                }
                // Every word is used, so the bank is recycled and the search tried once more.
                _used.Clear();
            }
            // Reached only if no word matched in either pass.
            return _words[_random.Next(_words.Count)];
        }

        private void Shuffle<T>(List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = _random.Next(i + 1);
                T swap = list[i]; list[i] = list[j]; list[j] = swap;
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
