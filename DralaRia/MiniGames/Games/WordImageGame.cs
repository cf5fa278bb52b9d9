/*
 * Runs a memory game in steps. Each step shows a few word-image cards one at a time, each for a
 * timed study phase, then asks for the translation of every card as a multiple-choice question. A
 * LimitFinder picks the level for each step and records once per step whether every answer in it
 * was right. The phases move forward through Tick as time passes, through Continue when the player
 * skips ahead, or through Choose when an answer is given. Initialize must run before ResetGame,
 * and StartGame then moves the game from Ready to Playing.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Games
{
    /// <summary>Study word-image cards, then pick each card's translation.</summary>
    public sealed class WordImageGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        public const string Kind = "word_images";
        public const int MaxLevel = 14;
        /// <summary>
        /// Levels from here up draw from the hardest word level in WordLevelFor and get a random
        /// prompt direction in NewStep.
        /// </summary>
        public const int HardestWordsFrom = 6;
        /// <summary>
        /// The constructor rejects any list with fewer words than this.
        /// </summary>
        public const int MinWords = 8;
        public const int OptionCount = 4;
        /// <summary>
        /// From this level up, some prompts show Spanish and ask for the English word.
        /// </summary>
        public const int ReverseFrom = 3;
        /// <summary>
        /// CanContinue lets the player skip a study card only after it has been shown this long.
        /// </summary>
        public const double MinStudySeconds = 1;
        public const double RecapSeconds = 2.5;
        /// <summary>
        /// These lengths are returned by LengthOf for the Checked, Right and Wrong phases.
        /// </summary>
        const double CheckedRightPause = 0.6;
        const double CheckedWrongPause = 2.0;
        const double RightPause = 0.8;
        const double WrongPause = 2.4;

        /// <summary>
        /// Each array has 14 entries, one per level from 1 to MaxLevel, read at level - 1; level 1
        /// shows one card and level 14 shows sixteen.
        /// </summary>
        static readonly int[] CardsByLevel = { 1, 2, 2, 3, 3, 4, 5, 6, 7, 8, 10, 12, 14, 16 };
        /// <summary>
        /// A recap appears only at levels 2 and 3, and NextQuestion also needs more than one card
        /// for it.
        /// </summary>
        static readonly bool[] RecapByLevel = { false, true, true, false, false, false, false, false, false, false, false, false, false, false };
        /// <summary>
        /// Base study seconds per card, before the study scale and the finder's pressure are
        /// applied.
        /// </summary>
        static readonly double[] StudyByLevel = { 15, 13, 12, 11, 10, 9, 8, 7, 6, 5, 4, 3, 2.5, 2 };

        public enum Phase
        {
            Waiting,
            Study,
            Recap,
            Asking,
            Checked,
            Right,
            Wrong,
            Done
        }

        readonly IReadOnlyList<WordImage> _words;
        /// <summary>
        /// Words shown in earlier steps, which PickWord avoids until every candidate is used up.
        /// </summary>
        readonly HashSet<WordImage> _used = new HashSet<WordImage>();

        readonly List<WordImage> _cards = new List<WordImage>();
        /// <summary>
        /// Holds the same words as _cards, shuffled into question order.
        /// </summary>
        readonly List<WordImage> _questions = new List<WordImage>();

        /// <summary>
        /// Parallel to _questions; true means the prompt is Spanish and the options are English.
        /// </summary>
        readonly List<bool> _reversed = new List<bool>();
        readonly List<string> _options = new List<string>();

        MiniGameSetup _setup;
        Random _random;
        LimitFinder _finder;
        int _passCorrect;
        int _maxLevel;
        int _maxWordLevel;
        /// <summary>
        /// Clamped to the range 0.5 to 3 in Initialize.
        /// </summary>
        double _studyScale = 1.0;
        /// <summary>
        /// Starts true for each step and turns false at the first wrong answer, so one miss makes
        /// the whole step wrong.
        /// </summary>
        bool _stepRight;

        public WordImageGame(IReadOnlyList<WordImage> words)
        {
            if (words == null || words.Count < MinWords)
                throw new ArgumentException("The word-image game needs at least eight cards.", "words");
            _words = words;
            // Words with a level below 1 count as level 1.
            foreach (var word in words)
                _maxWordLevel = Math.Max(_maxWordLevel, Math.Max(1, word.Level));
        }

        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }
        public int Chosen { get; private set; } = -1;
        public string[] WhyArgs { get; private set; } = Array.Empty<string>();

        public Phase Current { get; private set; }
        /// <summary>
        /// Includes Checked after a right answer too, not only after wrong ones.
        /// </summary>
        public bool ShowingAnswer
        {
            get
            {
                return State == MiniGameState.Playing
                    && (Current == Phase.Wrong || Current == Phase.Checked);
            }
        }

        /// <summary>
        /// Does not advance by itself; it raises PhaseTime to the phase length so the next Tick
        /// with positive seconds moves on.
        /// </summary>
        public void EndAnswerPause()
        {
            if (ShowingAnswer)
                PhaseTime = Math.Max(PhaseTime, LengthOf(Current));
        }
        public IReadOnlyList<WordImage> Cards { get { return _cards; } }
        /// <summary>
        /// During Study this is the current study card, during Recap it is the word about to be
        /// asked, and otherwise it is null.
        /// </summary>
        public WordImage Card
        {
            get
            {
                if (Current == Phase.Study)
                    return _cards[CardIndex];
                return Current == Phase.Recap ? Asked : null;
            }
        }
        public int CardIndex { get; private set; }
        public double PhaseTime { get; private set; }
        public double StudySeconds { get; private set; }

        public double TimeLeft
        {
            get
            {
                if (Current == Phase.Study)
                    return Math.Max(0, StudySeconds - PhaseTime);
                return Current == Phase.Recap
                    ? Math.Max(0, RecapSeconds - PhaseTime)
                    : 0;
            }
        }
        public bool CanContinue
        {
            get
            {
                return State == MiniGameState.Playing
                    && ((Current == Phase.Study && PhaseTime >= MinStudySeconds)
                        || Current == Phase.Recap);
            }
        }

        /// <summary>
        /// Counts from 1; it stays 0 until the first question is built.
        /// </summary>
        public int QuestionNumber { get; private set; }
        public int QuestionCount { get { return _questions.Count; } }
        public WordImage Asked
        {
            get
            {
                if (QuestionNumber < 1 || QuestionNumber > _questions.Count)
                    return null;
                return _questions[QuestionNumber - 1];
            }
        }
        /// <summary>
        /// Defaults to true whenever QuestionNumber is outside the list.
        /// </summary>
        public bool PromptIsEnglish
        {
            get
            {
                return QuestionNumber < 1 || QuestionNumber > _reversed.Count
                    || !_reversed[QuestionNumber - 1];
            }
        }
        public string Prompt
        {
            get { return Asked == null ? null : (PromptIsEnglish ? Asked.English : Asked.Spanish); }
        }
        public IReadOnlyList<string> Options { get { return _options; } }
        public int Answer { get; private set; }
        public int Selected { get; private set; }
        public bool LastAnswerRight { get; private set; }
        public string WhyKey
        {
            get { return (Current == Phase.Checked || Current == Phase.Wrong) && !LastAnswerRight
                    ? "q.why.word_images" : null; }
        }

        /// <summary>
        /// Counts from 1 and is capped at TotalSteps, so it stays in range after the last step is
        /// recorded.
        /// </summary>
        public int StepNumber
        {
            get { return Math.Min(_finder.Step + 1, _finder.TotalSteps); }
        }
        public int Steps { get { return _finder.TotalSteps; } }
        public int StepsAnswered { get { return _finder.Step; } }
        public int CorrectSteps { get { return _finder.Correct; } }
        public int PassCorrect { get { return _passCorrect; } }
        public int Level { get { return _finder.Level; } }
        public int Pressure { get { return _finder.Pressure; } }

        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException("setup");
            // Seeding from the setup makes card picks, shuffles and reversals repeat for the same
            // seed.
            _random = new Random(setup.Seed);
            _maxLevel = _setup.GetInt("maxLevel", MaxLevel, 1, MaxLevel);
            _studyScale = Math.Max(0.5, Math.Min(3.0,
                _setup.Get("studyScale", 1.0)));
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null)
                throw new InvalidOperationException("Initialize the game first.");
            int steps = _setup.GetInt("steps", 10, 1, 100);
            // Capped at steps so a pass stays reachable; for example 3 steps with passCorrect 5
            // gives 3.
            _passCorrect = Math.Min(steps,
                _setup.GetInt("passCorrect", 5, 1, 100));
            _finder = LimitFinder.FromSetup(_setup,
                1, _maxLevel, _setup.GetInt("startLevel", 1, 1, _maxLevel),
                steps, _setup.GetInt("searchSteps", 5, 0, 100),
                _setup.GetInt("pushEvery", 3, 2, 100),
                _setup.GetInt("searchStep", 1, 1, 10));
            State = MiniGameState.Ready;
            Passed = false;
            Current = Phase.Waiting;
            PhaseTime = 0;
            _used.Clear();
            // Prepares the first step's cards while the game is still Ready, so StartGame only has
            // to enter Study.
            NewStep();
        }

        /// <summary>
        /// Clamps the level into 1 to MaxLevel; CardsFor(20) reads index 13 and returns 16.
        /// </summary>
        public static int CardsFor(int level)
        {
            return CardsByLevel[Math.Max(1, Math.Min(MaxLevel, level)) - 1];
        }
        public static bool RecapFor(int level)
        {
            return RecapByLevel[Math.Max(1, Math.Min(MaxLevel, level)) - 1];
        }
        public static double StudySecondsFor(int level)
        {
            return StudyByLevel[Math.Max(1, Math.Min(MaxLevel, level)) - 1];
        }
        public static double StudySecondsAt(int level, int pressure, double scale = 1.0)
        {
            return Squeeze.Seconds(StudySecondsFor(level) * scale, pressure, 0.25);
        }
        /// <summary>
        /// Scales the level, capped at 6, to a ceiling share of the highest word level; with
        /// maxWordLevel 4, level 1 gives (4+5)/6 = 1, level 3 gives 17/6 = 2 and level 6 gives 29/6
        /// = 4.
        /// </summary>
        public static int WordLevelFor(int level, int maxWordLevel)
        {
            level = Math.Max(1, Math.Min(HardestWordsFrom, level));
            maxWordLevel = Math.Max(1, maxWordLevel);
            return Math.Max(1, Math.Min(maxWordLevel,
                (level * maxWordLevel + HardestWordsFrom - 1) / HardestWordsFrom));
        }

        public void StartGame()
        {
            if (State != MiniGameState.Ready)
                return;
            State = MiniGameState.Playing;
            Enter(Phase.Study);
        }

        public void PauseGame()
        {
            if (State == MiniGameState.Playing)
                State = MiniGameState.Paused;
        }

        public void ResumeGame()
        {
            if (State == MiniGameState.Paused)
                State = MiniGameState.Playing;
        }

        /// <summary>
        /// Ends the game as failed unless it has already finished.
        /// </summary>
        public void Abandon()
        {
            if (State != MiniGameState.Finished)
                Finish(false);
        }

        public bool Continue()
        {
            if (!CanContinue)
                return false;
            Advance();
            return true;
        }

        /// <summary>
        /// Adds the time, then moves through every phase whose length has passed, carrying the
        /// leftover time into the next phase; the 64-pass cap bounds one large delta.
        /// </summary>
        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing || seconds <= 0)
                return;
            PhaseTime += seconds;
            for (int i = 0; i < 64 && State == MiniGameState.Playing; i++)
            {
                double length = LengthOf(Current);
                if (length <= 0 || PhaseTime < length)
                    return;
                double carry = PhaseTime - length;
                Phase entered = Current;
                Advance();
                // Stops on reaching Asking, which waits for a choice; the leftover time is dropped
                // and PhaseTime stays 0.
                if (Current == Phase.Asking || (Current == entered && Current != Phase.Study))
                    return;
                PhaseTime = carry;
            }
        }

        public void MoveSelection(int step)
        {
            if (State != MiniGameState.Playing || Current != Phase.Asking || step == 0)
                return;
            int count = _options.Count;
            // Wraps in both directions; with 4 options, Selected 0 and step -1, the result is ((-1
            // % 4) + 4) % 4 = 3.
            Selected = ((Selected + step) % count + count) % count;
        }

        public bool? ChooseSelected()
        {
            return Choose(Selected);
        }

        /// <summary>
        /// Returns null when the choice is not taken, and otherwise whether this single answer was
        /// right.
        /// </summary>
        public bool? Choose(int index)
        {
            if (State != MiniGameState.Playing || Current != Phase.Asking
                || index < 0 || index >= _options.Count)
                return null;
            Selected = index;
            Chosen = index;
            bool right = index == Answer;
            LastAnswerRight = right;
            _stepRight &= right;
            if (!right)
                WhyArgs = new[] { Asked.English, Asked.Keyword, Asked.Scene, Asked.Spanish };
            // Questions before the last go to Checked; the last one records the whole step and
            // shows Right or Wrong for the step, not for this answer.
            if (QuestionNumber < QuestionCount)
            {
                Enter(Phase.Checked);
                return right;
            }
            _finder.Record(_stepRight);
            Enter(_stepRight ? Phase.Right : Phase.Wrong);
            return right;
        }

        /// <summary>
        /// Gives the share of correct steps, the count of wrong steps and the finder's LimitShare,
        /// or -1 for the share before any step is recorded.
        /// </summary>
        public MiniGameScore GetScore()
        {
            int answered = _finder.Step;
            return new MiniGameScore(
                answered == 0 ? 0 : (double)_finder.Correct / answered,
                answered - _finder.Correct, 0, 0, null,
                answered > 0 ? _finder.LimitShare : -1);
        }

        /// <summary>
        /// Waiting, Asking and Done have length 0, so Tick never moves past them.
        /// </summary>
        double LengthOf(Phase phase)
        {
            switch (phase)
            {
                case Phase.Study: return StudySeconds;
                case Phase.Recap: return RecapSeconds;
                case Phase.Checked: return LastAnswerRight
                    ? CheckedRightPause : CheckedWrongPause;
                case Phase.Right: return RightPause;
                case Phase.Wrong: return WrongPause;
                default: return 0;
            }
        }
        void Advance()
        {
            switch (Current)
            {
                case Phase.Study:
                    // Each card gets its own Study phase, and the first question follows the last
                    // card.
                    if (CardIndex + 1 < _cards.Count)
                    {
                        CardIndex++;
                        Enter(Phase.Study);
                    }
                    else
                        NextQuestion(1);
                    break;

                case Phase.Recap:
                    Enter(Phase.Asking);
                    break;

                case Phase.Checked:
                    NextQuestion(QuestionNumber + 1);
                    break;

                case Phase.Right:
                case Phase.Wrong:
                    // Passing needs at least _passCorrect correct steps once the finder has no
                    // steps left.
                    if (_finder.IsDone)
                        Finish(_finder.Correct >= _passCorrect);
                    else
                    {
                        NewStep();
                        Enter(Phase.Study);
                    }
                    break;
            }
        }

        void Enter(Phase phase)
        {
            Current = phase;
            PhaseTime = 0;
        }

        void NewStep()
        {
            int level = _finder.Level;
            // The card count cannot exceed the number of words; each picked word goes into _cards
            // at once so PickWord skips it for the rest of the step.
            int count = Math.Min(CardsFor(level), _words.Count);
            int wordLevel = WordLevelFor(level, _maxWordLevel);
            _cards.Clear();
            for (int i = 0; i < count; i++)
            {
                var word = PickWord(wordLevel);
                _used.Add(word);
                _cards.Add(word);
            }
            _questions.Clear();
            _questions.AddRange(_cards);
            // Try to avoid asking first the card that was studied first.
            for (int tries = 0; tries < 5; tries++)
            {
                Shuffle(_questions);
                if (_questions.Count < 2 || _questions[0] != _cards[0])
                    break;
            }
            _reversed.Clear();
            for (int i = 0; i < _questions.Count; i++)
            {
                // Below ReverseFrom no prompt is reversed. From 3 to 5 the direction alternates by
                // step and question, so at step 0 the second and fourth questions are reversed.
                // From HardestWordsFrom each question gets a coin flip.
                bool reversed = level >= ReverseFrom
                    && (level >= HardestWordsFrom
                        ? _random.Next(2) == 0
                        : (_finder.Step + i) % 2 == 1);
                _reversed.Add(reversed);
            }
            StudySeconds = StudySecondsAt(level, _finder.Pressure, _studyScale);
            CardIndex = 0;
            QuestionNumber = 0;
            _options.Clear();
            _stepRight = true;
            LastAnswerRight = false;
            Selected = 0;
            Chosen = -1;
        }

        void NextQuestion(int number)
        {
            QuestionNumber = number;
            var word = _questions[number - 1];
            bool english = PromptIsEnglish;
            // An English prompt means the options are Spanish labels, and the other way round.
            Func<WordImage, string> label = w => english ? w.Spanish : w.English;
            var choices = new List<WordImage>();
            foreach (var image in _words)
            {
                // Leaves out the asked word itself and any word sharing its English or Spanish
                // text; for an English prompt it also leaves out words whose Spanish matches the
                // asked word's keyword.
                if (SameWord(image, word))
                    continue;
                if (english && Same(image.Spanish, word.Keyword))
                    continue;
                choices.Add(image);
            }
            // Shuffling before the sort puts words with equal sort keys into a random order.
            Shuffle(choices);
            // Studied cards first, then the words nearest in level.
            int level = word.Level;
            choices.Sort((a, b) =>
            {
                int aShown = _cards.Contains(a) ? 0 : 1;
                int bShown = _cards.Contains(b) ? 0 : 1;
                return aShown != bShown
                    ? aShown.CompareTo(bShown)
                    : Math.Abs(a.Level - level).CompareTo(Math.Abs(b.Level - level));
            });
            _options.Clear();
            // The right label goes in first, followed by distinct labels up to OptionCount; there
            // can be fewer if not enough distinct labels exist.
            _options.Add(label(word));
            foreach (var image in choices)
            {
                if (_options.Count >= OptionCount)
                    break;
                string text = label(image);
                if (!_options.Exists(o => Same(o, text)))
                    _options.Add(text);
            }
            Shuffle(_options);
            // The answer index is found again after the final shuffle.
            Answer = _options.IndexOf(label(word));
            Selected = 0;
            Chosen = -1;
            Enter(RecapFor(_finder.Level) && _cards.Count > 1 ? Phase.Recap : Phase.Asking);
        }
        static bool Same(string a, string b)
        {
            // Trims both strings and ignores case, so two null values count as equal.
            return string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
        }
        static bool SameWord(WordImage a, WordImage b)
        {
            return a == b || Same(a.English, b.English) || Same(a.Spanish, b.Spanish);
        }
        /// <summary>
        /// Searches outward from the wanted level, one distance at a time up to _maxWordLevel,
        /// among words that are neither used nor already on the cards. If nothing is found it
        /// clears _used and tries once more, then falls back to any word not on the cards, and last
        /// of all to the first word.
        /// </summary>
        WordImage PickWord(int level)
        {
            for (int attempt = 0; attempt < 2; attempt++)
            {
                for (int distance = 0; distance <= _maxWordLevel; distance++)
                {
                    var choices = new List<WordImage>();
                    foreach (var image in _words)
                        if (!_used.Contains(image) && !_cards.Contains(image)
                            && Math.Abs(Math.Max(1, image.Level) - level) == distance)
                            choices.Add(image);
                    if (choices.Count > 0)
                        return choices[_random.Next(choices.Count)];
                }
                _used.Clear();
            }
            foreach (var image in _words)
                if (!_cards.Contains(image))
                    return image;
            return _words[0];
        }
        /// <summary>
        /// A Fisher-Yates shuffle driven by the game's seeded random, so the order depends on the
        /// seed and on the order of calls.
        /// </summary>
        void Shuffle<T>(List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = _random.Next(i + 1);
                T swap = list[i];
                list[i] = list[j];
                list[j] = swap;
            }
        }
        void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Phase.Done;
        }

    }
}
