using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Darts
{
    /// <summary>
    /// Zero. Your number and the fox's start at the same size. A pointer runs
    /// along the numbers one to nine set out in front of you; throw a dart at the
    /// one it is over and your number goes down by that much. Then the fox throws
    /// at its own number. Whoever reaches zero first wins. Throwing a number
    /// bigger than what is left is a bust: the number stays as it is and the turn
    /// passes.
    /// </summary>
    public sealed class DartsGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        public const int LevelCount = 8;
        /// <summary>The numbers set out in front of you, nine of them.</summary>
        public const int Numbers = 9;

        public const double RightPause = 1.2;
        public const double WrongPause = 2.6;

        /// <summary>How long the fox waits before it throws its own dart.</summary>
        public const double FoxWait = 1.4;

        public const double FirstPace = 1.4;
        public const double QuickestPace = 0.8;
        public const double SlowestPace = 2.0;

        /// <summary>The starting number at each level.</summary>
        private static readonly int[] Starts = { 15, 20, 25, 30, 40, 50, 60, 75 };

        public enum Step
        {
            Waiting,
            Aiming,
            Fox,
            Right,
            Wrong,
            Done
        }

        private MiniGameSetup _setup;
        private Random _random;
        private LimitFinder _finder;
        private int _passCorrect;
        private int _maxLevel;
        private double _timer;

        /// <summary>The numbers set out in front of you, one to nine, shuffled
        /// each round.</summary>
        public List<int> Strip { get; } = new();

        /// <summary>How far along the strip the pointer is, from nought to one over
        /// the nine numbers.</summary>
        public double Pointer { get; private set; }
        private int _direction = 1;

        public double Pace { get; private set; } = FirstPace;

        public DartsGame(string kind)
        {
            Kind = kind ?? throw new ArgumentNullException(nameof(kind));
        }

        public string Kind { get; }

        public MiniGameState State { get; private set; }

        public bool Passed { get; private set; }

        public Step Current { get; private set; }

        /// <summary>My number.</summary>
        public int Mine { get; private set; }
        /// <summary>The fox's number.</summary>
        public int Foxs { get; private set; }

        // What has just been thrown, shown for a moment, so that whoever watches
        // sees how big the dart was and what it did.
        public bool LastMine { get; private set; }
        public int LastFrom { get; private set; }
        public int Thrown { get; private set; }
        public bool Bust { get; private set; }
        public int Throws { get; private set; }

        public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

        public void EndAnswerPause()
        {
            if (ShowingAnswer) _timer = 0;
        }

        public string WhyKey
        {
            get
            {
                if (Current != Step.Wrong) return null;
                return "q.why.darts.zero";
            }
        }

        public string[] WhyArgs => Array.Empty<string>();

        public double TimeLimit => 0;
        public double TimeLeft => 0;

        public int StepNumber => Math.Min(_finder.Step + 1, _finder.TotalSteps);
        public int Steps => _finder.TotalSteps;
        public int StepsAnswered => _finder.Step;
        public int CorrectSteps => _finder.Correct;
        public int PassCorrect => _passCorrect;
        public int Level => _finder.Level;
        public int Pressure => _finder.Pressure;

        /// <summary>Which number the pointer is over, from nought to eight.</summary>
        public int Under => Math.Max(0, Math.Min(Numbers - 1, (int)(Pointer * Numbers)));

        /// <summary>How fast the pointer runs along the strip and back, over that
        /// whole way in one direction.</summary>
        public static double PointerSpeed(int level, double pace)
        {
            // At level 1 and pace 1.4 the pointer covers the strip in about 4.1 seconds.
            return (0.34 + 0.05 * (Math.Max(1, level) - 1)) / pace;
        }

        /// <summary>How likely the fox is to throw exactly its own number when it
        /// is within reach, higher at higher levels.</summary>
        public static double FoxAim(int level) => Math.Min(QuickestPace, 0.25 + 0.07 * Math.Max(1, level));

        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            _random = new Random(setup.Seed);
            _maxLevel = setup.GetInt("maxLevel", LevelCount, 1, LevelCount);
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
            var steps = _setup.GetInt("steps", 5, 1, 100);
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 3, 1, 100));

            _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel,
                Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
                steps, _setup.GetInt("searchSteps", 2, 0, 100),
                _setup.GetInt("pushEvery", 2, 2, 100), _setup.GetInt("searchStep", 1, 1, 10));

            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Waiting;
            Pace = FirstPace;
            NewRound();
        }

        public void StartGame()
        {
            if (State != MiniGameState.Ready) return;
            State = MiniGameState.Playing;
            Current = Step.Aiming;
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

        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing) return;

            switch (Current)
            {
                case Step.Aiming:
                    Pointer += _direction * PointerSpeed(_finder.Level, Pace) * seconds;
                    if (Pointer >= 1)
                    {
                        // A step past either end is reflected back: 1.1 becomes 0.9.
                        Pointer = 2 - Pointer;
                        _direction = -1;
                    }
                    else if (Pointer <= 0)
                    {
                        Pointer = -Pointer;
                        _direction = 1;
                    }
                    // Kept just below 1 so Under never reaches 9.
                    Pointer = Math.Max(0, Math.Min(1 - 1e-6, Pointer));
                    break;

                case Step.Fox:
                    _timer -= seconds;
                    if (_timer <= 0)
                    {
                        // When its number is within reach the fox sometimes throws
                        // exactly that; otherwise it throws a number at random.
                        int number = Foxs <= Numbers && _random.NextDouble() < FoxAim(_finder.Level)
                            ? Foxs : 1 + _random.Next(Numbers);
                        Land(false, number);
                    }
                    break;

                case Step.Right:
                case Step.Wrong:
                    _timer -= seconds;
                    if (_timer <= 0)
                    {
                        if (_finder.IsDone) Finish(_finder.Correct >= _passCorrect);
                        else
                        {
                            NewRound();
                            Current = Step.Aiming;
                        }
                    }
                    break;
            }
        }

        /// <summary>Throw at the number the pointer is over. A dart bigger than
        /// what is left is a bust: nothing is taken off and the fox throws next.</summary>
        public int Throw()
        {
            if (State != MiniGameState.Playing || Current != Step.Aiming) return 0;
            int number = Strip[Under];
            Throws++;
            Land(true, number);
            return number;
        }

        public MiniGameScore GetScore()
        {
            var seen = _finder.Step;
            return new MiniGameScore(seen == 0 ? 0 : (double)_finder.Correct / seen, seen - _finder.Correct,
                0, 0, null, seen > 0 ? _finder.LimitShare : -1);
        }

        private void Land(bool mine, int number)
        {
            LastMine = mine;
            LastFrom = mine ? Mine : Foxs;
            Thrown = number;
            Bust = number > LastFrom;
            if (!Bust)
            {
                if (mine) Mine -= number;
                else Foxs -= number;
            }

            // Only one thrower moves at a time, so one zero decides the round: reaching zero
            // yourself is right, the fox reaching it is wrong.
            if (Mine == 0 || Foxs == 0)
            {
                bool won = Mine == 0;
                _finder.Record(won);
                Current = won ? Step.Right : Step.Wrong;
                _timer = won ? RightPause : WrongPause;
                Pace = won
                    ? Math.Max(QuickestPace, Pace * 0.88)
                    : Math.Min(SlowestPace, Pace * RightPause);
                return;
            }

            // After a throw of mine the fox throws next; after the fox's throw the turn comes back
            // to me.
            Current = mine ? Step.Fox : Step.Aiming;
            _timer = FoxWait;
        }

        private void NewRound()
        {
            // The level is clamped to 1 to 8 before it picks the starting number, so level 3
            // starts both at 25.
            Mine = Foxs = Starts[Math.Max(1, Math.Min(LevelCount, _finder.Level)) - 1];
            Strip.Clear();
            // The nine numbers are shuffled each round.
            for (int n = 1; n <= Numbers; n++) Strip.Insert(_random.Next(Strip.Count + 1), n);
            Pointer = 0;
            _direction = 1;
            Thrown = 0;
            Bust = false;
            Throws = 0;
        }

        private void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Step.Done;
        }
    }
}
