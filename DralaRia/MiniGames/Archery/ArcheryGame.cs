/*
 * Runs a target-shooting quiz: each step shows a question from the maker as up to four word
 * targets, a pointer slides between the ends of the range, and Shoot fires at the pointer's
 * height. Initialize must come before ResetGame, which builds a LimitFinder and the first
 * question; StartGame then calls Begin, and Tick moves through Aiming, Flying and a Right or Wrong
 * pause before NewQuestion and Begin set up the next step. Each answer goes to the LimitFinder,
 * whose Level and Pressure set target count, speeds and clock. Record also changes Pace, which
 * divides every speed, so mistakes slow the game.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Runtime;
using DralaRia.MiniGames.Questions.Makers;

namespace DralaRia.MiniGames.Archery
{
    /// <summary>
    /// Range practice: pick the answer by hitting the right target, then shoot again.
    /// </summary>
    public sealed class ArcheryGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        /// <summary>
        /// Waiting holds until StartGame, Aiming while the pointer moves, Flying for FlightSeconds
        /// after a shot, Right or Wrong for their pause, and Done after Finish.
        /// </summary>
        public enum Step { Waiting, Aiming, Flying, Right, Wrong, Done }

        public const int LevelCount = 6;
        public const int ArrowsEach = 3;
        public const double FlightSeconds = 0.35;
        public const double RightPause = 1;
        public const double WrongPause = 2.8;
        public const double MissSeconds = 0.9;
        /// <summary>
        /// Pace divides aim and sway speeds, so a larger value slows things; Record keeps it
        /// between QuickestPace and SlowestPace.
        /// </summary>
        public const double FirstPace = 1.4;
        public const double QuickestPace = 0.8;
        public const double SlowestPace = 2;
        /// <summary>
        /// HeightOf(1) = 0.5 - 0.44 = 0.06 and HeightOf(-1) = 0.94, the same 0.06..0.94 span that
        /// NewQuestion splits into target bands.
        /// </summary>
        public const double Reach = 0.44;

        /// <summary>
        /// Base seconds handed to Squeeze.Answer when Begin clocks a step.
        /// </summary>
        const double TopClock = 40;
        const int Remembered = 8;    // how many recent questions are not repeated.

        readonly QuestionMaker _maker;
        MiniGameSetup _setup;
        Random _random;
        LimitFinder _finder;
        int _passCorrect;
        int _maxLevel;
        int _contentLevels;
        /// <summary>
        /// Counts down the current Flying, Right or Wrong phase; Tick moves on once it reaches
        /// zero.
        /// </summary>
        double _timer;
        readonly List<string> _asked = new List<string>();
        /// <summary>
        /// Pointer direction, +1 or -1; Tick flips it at either end of the gauge.
        /// </summary>
        int _swing = 1;

        /// <param name="kind">Unique name of this game kind, e.g. "archery.capitals".</param>
        /// <param name="maker">A fresh question maker.</param>
        public ArcheryGame(string kind, QuestionMaker maker)
        {
            Kind = kind ?? throw new ArgumentNullException(nameof(kind));
            _maker = maker ?? throw new ArgumentNullException(nameof(maker));
        }

        /// <summary>Unique name of this game kind.</summary>
        public string Kind { get; }
        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }
        public Step Current { get; private set; }

        /// <summary>The question being asked this shoot.</summary>
        public Question Question { get; private set; }

        /// <summary>The pointer, -1 (lowest) .. 1 (highest).</summary>
        public double Aim { get; private set; }

        /// <summary>The pointer's height on the range, 0 (top) .. 1 (bottom).</summary>
        public double AimY => HeightOf(Aim);

        /// <summary>How far the arrow has flown, 0 .. 1.</summary>
        public double Flown => Current == Step.Flying ? 1 - Math.Max(0, _timer) / FlightSeconds : 0;

        /// <summary>The height the arrow was shot at, 0 (top) .. 1 (bottom).</summary>
        public double ShotY { get; private set; }

        /// <summary>Seconds left to show that the last shoot missed.</summary>
        public double MissLeft { get; private set; }

        /// <summary>True while the game is showing the right answer after a wrong shoot.</summary>
        public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

        /// <summary>Move on from the wrong shoot before its pause ends.</summary>
        public void EndAnswerPause()
        {
            // Tick leaves a Wrong pause once _timer is not above zero, so this ends the pause on
            // the next Tick.
            if (ShowingAnswer) _timer = 0;
        }

        /// <summary>The why note to show while the answer is on screen, or null.</summary>
        public string WhyKey => Current == Step.Wrong ? Question?.WhyKey : null;

        /// <summary>What the why note needs filling in with.</summary>
        public string[] WhyArgs => Question?.WhyArgs ?? Array.Empty<string>();

        public List<Target> Targets { get; } = new List<Target>();
        public int Arrows { get; private set; } = ArrowsEach;
        public bool OutOfArrows { get; private set; }
        /// <summary>
        /// Index of the target the flying arrow will strike, or -1 for a miss.
        /// </summary>
        public int Hit { get; private set; } = -1;
        /// <summary>
        /// Zero means the step has no clock and Tick skips the countdown.
        /// </summary>
        public double TimeLimit { get; private set; }
        public double TimeLeft { get; private set; }
        public double Pace { get; private set; } = FirstPace;

        /// <summary>The target's height on the range, 0 (top) .. 1 (bottom).</summary>
        public static double HeightOf(double aim) => 0.5 - aim * Reach;

        /// <summary>How many targets to stand at this level; the range is only so big.</summary>
        public static int MostTargets(int level) => level <= 1 ? 2 : level <= 3 ? 3 : 4;

        /// <summary>How far, either side of its middle, the arrow must fly to hit a target.</summary>
        public static double HitHalf(int targets) => Math.Min(0.36 / (targets <= 0 ? 1 : targets), 0.12);

        /// <summary>How quickly the pointer slides, on a 0..2 scale across the gauge.</summary>
        public static double AimSpeed(int level, double pace)
        {
            // Level 4 at pace 1.4 gives (0.6 + 0.3) / 1.4 ≈ 0.64 a second, so one sweep from -1 to
            // 1 takes about 3.1 seconds.
            return (0.6 + 0.1 * ((level < 1 ? 1 : level) - 1)) / pace;
        }

        /// <summary>How fast the targets sway, in range heights a second; they stand still below level 3.</summary>
        public static double SwaySpeed(int level, double pace)
        {
            // Levels 2 and below give zero or less, which is clamped to 0; level 6 at pace 1 gives
            // 0.08.
            var speed = 0.02 * (level - 2);
            return (speed < 0 ? 0 : speed) / pace;
        }
        /// <summary>
        /// One-based, and capped at TotalSteps so it stays in range after the last step is
        /// recorded.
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
            // Question choice, target order and so on all draw from this one Random, so a given
            // seed gives the same draws.
            _random = new Random(setup.Seed);
            _maxLevel = setup.GetInt("maxLevel", LevelCount, 1, LevelCount);
            // Caps question difficulty apart from game level; NewQuestion asks the maker for the
            // smaller of the two.
            _contentLevels = setup.GetInt("contentLevels", _maker.Levels, 1, _maker.Levels);
            ResetGame();
        }

        public void ResetGame()
        {
            // ResetGame reads _setup, so Initialize has to run first.
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");

            var steps = _setup.GetInt("steps", 8, 1, 100);
            // Capped at the step count so a pass is still reachable.
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 4, 1, 100));
            _finder = LimitFinder.FromSetup(
                _setup, 1, _maxLevel,
                Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
                steps,
                _setup.GetInt("searchSteps", 4, 0, 100),
                _setup.GetInt("pushEvery", 2, 2, 100),
                _setup.GetInt("searchStep", 1, 1, 10));
            // A replay starts with no recent-question history, so early questions may repeat those
            // of the last run.
            _maker.Reset();
            _asked.Clear();
            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Waiting;
            Pace = FirstPace;
            // The first question and its targets exist while Ready; the clock is only set when
            // Begin runs.
            NewQuestion();
        }

        public void StartGame()
        {
            // Only acts from Ready, so a finished game needs ResetGame before it can start again.
            if (State != MiniGameState.Ready) return;
            State = MiniGameState.Playing;
            Begin();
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
            if (State != MiniGameState.Finished) Finish(false);
        }

        /// <summary>Shoot, if there is an arrow left to shoot with.</summary>
        public bool Shoot()
        {
            // Only one arrow flies at a time; presses during Flying or a pause are refused.
            if (State != MiniGameState.Playing || Current != Step.Aiming || Arrows <= 0) return false;

            Arrows -= 1;
            ShotY = AimY;
            Hit = -1;
            var half = HitHalf(Targets.Count);
            for (var i = 0; i < Targets.Count; i++)
            {
                // NewQuestion bounds each target between Low and High so its window stays inside
                // its own band, so only one target can match.
                if (Math.Abs(Targets[i].Y - ShotY) <= half) Hit = i;
            }
            MissLeft = 0;
            Current = Step.Flying;
            // Flown reads this countdown to draw the arrow's progress.
            _timer = FlightSeconds;
            return true;
        }

        public void Tick(double seconds)
        {
            // Paused and finished games ignore time, so every timer freezes.
            if (State != MiniGameState.Playing) return;

            switch (Current)
            {
                case Step.Aiming:
                    MissLeft = Math.Max(0, MissLeft - seconds);
                    Aim += _swing * AimSpeed(_finder.Level, Pace) * seconds;
                    // Overshoot is clamped to the end rather than reflected, then the direction
                    // flips.
                    if (Aim >= 1 || Aim <= -1)
                    {
                        Aim = Math.Max(-1, Math.Min(1, Aim));
                        _swing = -_swing;
                    }
                    var sway = SwaySpeed(_finder.Level, Pace) * seconds;
                    if (sway > 0)
                    {
                        foreach (var target in Targets)
                        {
                            // Targets bounce between Low and High the same way the pointer bounces
                            // at its ends.
                            target.Y += target.Direction * sway;
                            if (target.Y > target.High || target.Y < target.Low)
                            {
                                target.Y = Math.Max(target.Low, Math.Min(target.High, target.Y));
                                target.Direction = -target.Direction;
                            }
                        }
                    }
                    // Unclocked steps never time out.
                    if (TimeLimit <= 0) break;
                    TimeLeft = Math.Max(0, TimeLeft - seconds);
                    if (TimeLeft > 0) break;
                    OutOfArrows = true;     // time out counts exactly like arrows run out.
                    // Record moves the step to Wrong, so this timeout is counted once.
                    Record(false);
                    break;

                case Step.Flying:
                    _timer -= seconds;
                    if (_timer > 0) break;
                    // A miss with arrows left returns to Aiming with the same targets, and
                    // TimeLeft keeps running because Begin is not called.
                    if (Hit >= 0) Record(Targets[Hit].Right);
                    else if (Arrows <= 0)
                    {       // the last arrow hit nothing; there are none left.
                        OutOfArrows = true;
                        Record(false);
                    }
                    else
                    {
                        MissLeft = MissSeconds;
                        Current = Step.Aiming;
                    }
                    break;

                case Step.Right:
                case Step.Wrong:
                    _timer -= seconds;
                    if (_timer > 0) break;
                    // Passing needs at least PassCorrect right steps out of the whole run.
                    if (_finder.IsDone) Finish(_finder.Correct >= _passCorrect);
                    else
                    {
                        NewQuestion();
                        Begin();
                    }
                    break;
            }
        }

        public MiniGameScore GetScore()
        {
            // Example: 5 right of 8 answered gives 0.625 and 3 wrong; LimitShare is -1 until a
            // step has been answered.
            var answered = _finder.Step;
            return new MiniGameScore(
                answered == 0 ? 0 : _finder.Correct / (double)answered,
                answered - _finder.Correct,
                0,
                0,
                null,
                answered > 0 ? _finder.LimitShare : -1);
        }

        void Record(bool right)
        {
            // The finder records first so the next Level and Pressure already reflect this answer.
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            _timer = right ? RightPause : WrongPause;
            // From pace 1.4, a right answer gives 1.232 and a wrong one 1.68.
            Pace = right ? Math.Max(QuickestPace, Pace * 0.88) : Math.Min(SlowestPace, Pace * 1.20);
        }

        /// <summary>Can this question be asked on the range?</summary>
        public static bool Fits(Question question)
        {
            // Targets carry only words, so text options are required and timed, noted, or picture
            // questions other than non-empty text are turned away.
            return question != null
                && question.Options != null && question.OptionPictures == null
                && question.Options.Count >= 2
                && question.Answer >= 0 && question.Answer < question.Options.Count
                && !question.WaitIsRight
                && question.StudySeconds <= 0 && question.LightSeconds <= 0 && question.Notes.Length == 0
                && (question.Picture == null
                    || (question.Picture.Kind == PictureKind.Text && !string.IsNullOrEmpty(question.Picture.Text)));
        }

        void NewQuestion()
        {
            // Above _contentLevels the questions stop getting harder while speeds, target count
            // and clock still follow the level.
            var content = Math.Min(_finder.Level, _contentLevels);
            Question question = null;
            // A fitting but recently asked question is kept as a fallback while the loop looks for
            // an unasked one; the throw comes only if none of the 40 tries fit.
            for (var tries = 0; tries < 40; tries++)
            {
                var candidate = _maker.Make(content, _random);
                if (!Fits(candidate)) continue;
                question = candidate;
                if (!_asked.Contains(candidate.Signature())) break;
            }
            Question = question ?? throw new InvalidOperationException("No question of '" + Kind + "' fits the archery range.");
            _asked.Add(Question.Signature());
            // Only the last Remembered signatures are kept, oldest dropped first.
            if (_asked.Count > Remembered) _asked.RemoveAt(0);

            // The right answer goes first, then distinct wrong options in order until the level's
            // target count; a wrong option matching the right text is skipped.
            var words = new List<string> { Question.Options[Question.Answer] };
            for (var i = 0; i < Question.Options.Count && words.Count < MostTargets(_finder.Level); i++)
            {
                if (i != Question.Answer && !words.Contains(Question.Options[i])) words.Add(Question.Options[i]);
            }
            // Saved before the shuffle; since the words are distinct, the text match marks exactly
            // one target as right.
            var right = words[0];
            for (var i = words.Count - 1; i > 0; i--)
            {
                var j = _random.Next(i + 1);
                (words[i], words[j]) = (words[j], words[i]);
            }

            Targets.Clear();
            // Example with 3 targets: band ≈ 0.293 and half 0.12, so target 0 starts at 0.207 and
            // sways between 0.19 and about 0.223.
            var band = 0.88 / words.Count;
            var half = HitHalf(words.Count);
            for (var i = 0; i < words.Count; i++)
            {
                var edge1 = 0.06 + band * i + half + 0.01;
                var edge2 = 0.06 + band * (i + 1) - half - 0.01;
                Targets.Add(new Target
                {
                    Text = words[i],
                    Right = words[i] == right,
                    Low = Math.Min(edge1, edge2),
                    High = Math.Max(edge1, edge2),
                    Y = 0.06 + band * (i + 0.5),
                    Direction = i % 2 == 0 ? 1 : -1,
                });
            }

            Arrows = ArrowsEach;
            Hit = -1;
            OutOfArrows = false;
            MissLeft = 0;
            // Even steps start at the bottom moving up, odd steps at the top moving down.
            _swing = _finder.Step % 2 == 0 ? 1 : -1;
            Aim = -_swing;
        }

        void Begin()
        {
            Current = Step.Aiming;
            // When Squeeze.Clocked says no, TimeLimit is 0 and Tick skips the countdown.
            TimeLimit = Squeeze.Clocked(_finder.Level, _maxLevel) ? Squeeze.Answer(TopClock, _finder.Pressure) : 0;
            TimeLeft = TimeLimit;
        }

        void Finish(bool passed)
        {
            // Tick returns at once when the state is Finished, so Done needs no case of its own.
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Step.Done;
        }
    }
}
