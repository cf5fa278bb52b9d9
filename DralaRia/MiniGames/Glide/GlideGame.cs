using System;
using DralaRia.MiniGames.Runtime;
using DralaRia.MiniGames.Spot;

namespace DralaRia.MiniGames.Glide
{
    /// <summary>
    /// Glide: one falling object and a row under it. The learner steers it
    /// sideways while it falls, against gusts of wind from a certain level on,
    /// to land it on the target column.
    /// </summary>
    public sealed class GlideGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        /// <summary>The kind this game registers under.</summary>
        public const string GameKind = "glide.line";

        // The pause after a right answer, in seconds.
        public const double RightPause = 1.2;

        // Columns per second the object slides toward its goal, and the height
        // below which the wind no longer blows.
        public const double Slide = 7;
        public const double Calm = 0.25;
        private readonly LineSpotMaker _maker = new LineSpotMaker();

        /// <summary>
        /// The object falls in this many seconds: long at the limit's opening,
        /// shortening a little with every step it gains.
        /// </summary>
        public static double FallSeconds(int level)
        {
            // 8.5 s at level 1, falling by 0.3 s a level down to a floor of 5.5 s, which is
            // reached at level 11.
            return Math.Max(5.5, 8.5 - (0.3 * (Math.Max(1, level) - 1)));
        }

        /// <summary>
        /// The wind's strength at a level, in columns per second: none below
        /// WindFrom, then growing a little with every level, up to 0.75.
        /// </summary>
        public static double WindSpeed(int level)
        {
            // 0.3 at WindFrom, plus 0.07 a level, capped at 0.75: 0.37 at level 5, with the cap
            // reached at level 11.
            return level < WindFrom ? 0 : Math.Min(0.75, 0.3 + (0.07 * (level - WindFrom)));
        }

        /// <summary>The level at which the wind steps in.</summary>
        public const int WindFrom = 4;

        private MiniGameSetup _setup;
        private Random _random;
        private LimitFinder _finder;
        private int _passCorrect;
        private int _maxLevel;
        private double _timer;
        private double _goal;
        private double _gust;
        public string Kind => GameKind;
        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }
        public Step Current { get; private set; }
        public SpotRound Round { get; private set; }
        public SpotTarget Target { get; private set; }
        /// <summary>The object's column, in the measure every other game of the
        /// family uses, so the field paints it with the same arithmetic.</summary>
        public double X { get; private set; }
        /// <summary>How high the object is: 1 at the top of its field, 0 at
        /// landing.</summary>
        public double Height { get; private set; } = 1;
        /// <summary>Whether the object is already falling.</summary>
        public bool Moving { get; private set; }
        /// <summary>The column the object landed in when it missed, or -1.</summary>
        public int Mistake { get; private set; } = -1;
        /// <summary>The wind right now, in columns per second, positive to the
        /// right: zero below the wind's first level and near the ground.</summary>
        public double Wind { get; private set; }

        /// <summary>The column the object is over right now.</summary>
        public int Under => Round == null ? 0 : Math.Max(0, Math.Min(Round.Columns - 1, (int)Math.Round(X)));

        /// <summary>
        /// Only a miss is held open for the host; a right landing times out by itself.
        /// </summary>
        public bool ShowingAnswer =>
            State == MiniGameState.Playing && Current == Step.Wrong;

        public void EndAnswerPause()
        {
            if (ShowingAnswer)
            {
                _timer = 0;
            }
        }

        public string WhyKey => Current == Step.Wrong ? Target?.WhyKey : null;
        public string[] WhyArgs => Current == Step.Wrong ? Target?.WhyArgs ?? Array.Empty<string>() : Array.Empty<string>();

        /// <summary>
        /// During the pause after an answer, the step already counted is shown rather than the next
        /// one.
        /// </summary>
        public int StepNumber => Math.Min(_finder.Step + (Current == Step.Right || Current == Step.Wrong ? 0 : 1), _finder.TotalSteps);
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
            _maxLevel = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
            int steps = _setup.GetInt("steps", 10, 1, 100);
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 5, 1, 100));
            _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel, Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel), steps, _setup.GetInt("searchSteps", 5, 0, 100), _setup.GetInt("pushEvery", 3, 2, 100), _setup.GetInt("searchStep", 1, 1, 10));
            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Waiting;
            NewRound();
        }

        public void StartGame()
        {
            if (State != MiniGameState.Ready) return;
            State = MiniGameState.Playing;
            // The object waits in place until Go or the first Push sets Moving.
            Current = Step.Falling;
        }

        public void PauseGame() { if (State == MiniGameState.Playing) State = MiniGameState.Paused; }
        public void ResumeGame() { if (State == MiniGameState.Paused) State = MiniGameState.Playing; }
        public void Abandon() { if (State != MiniGameState.Finished) Finish(false); }

        /// <summary>
        /// Let the round begin. Until this moment the object waits over its
        /// start column.
        /// </summary>
        public void Go()
        {
            if (State == MiniGameState.Playing && Current == Step.Falling)
            {
                Moving = true;
            }
        }

        public void Push(int side)
        {
            if (State != MiniGameState.Playing || Current != Step.Falling || side == 0) return;
            Moving = true;
            // A push moves the goal by a whole column, clamped to the row; X then slides toward it
            // at Slide columns per second.
            _goal = Math.Max(0, Math.Min(Round.Columns - 1, _goal + Math.Sign(side)));
        }

        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing) return;
            switch (Current)
            {
                case Step.Falling:
                    if (Moving)
                    {
                        // Below Calm height the wind drops, so the last stretch is steered only by
                        // the learner.
                        double wind = Height < Calm ? 0 : WindSpeed(_finder.Level);

                        if (wind <= 0)
                        {
                            Wind = 0;
                        }
                        else
                        {
                            _gust -= seconds;

                            if (_gust <= 0)
                            {
                                // A new gust comes every 1.2 to 2.2 seconds, with a random
                                // direction and 60–100% of the level's strength.
                                _gust = RightPause + _random.NextDouble();
                                Wind = ((_random.Next(2) == 0 ? -1 : 1) * wind) * (0.6 + (0.4 * _random.NextDouble()));
                            }

                            // The wind shifts the goal, not X, so the learner's pushes and the
                            // wind add up on the same target.
                            _goal = Math.Max(0, Math.Min(Round.Columns - 1, _goal + (Wind * seconds)));
                        }

                        double step = Slide * seconds;

                        // Snaps onto the goal when it is within one frame's slide, so the object
                        // does not overshoot and jitter.
                        X = Math.Abs(_goal - X) <= step ? _goal : X + (Math.Sign(_goal - X) * step);
                        Height = Math.Max(0, Height - (seconds / FallSeconds(_finder.Level)));

                        if (Height <= 0)
                        {
                            // Landing snaps to a whole column, and that column alone decides right
                            // or wrong.
                            X = Under;

                            if (Under != Target.Cell)
                            {
                                Mistake = Under;
                            }

                            Record(Under == Target.Cell);
                        }
                    }
                    break;

                case Step.Wrong:
                    // The host ends the answer pause.
                    if (_timer <= 0) Next();
                    break;
                case Step.Right:
                    _timer -= seconds;
                    if (_timer <= 0) Next();
                    break;
            }
        }

        public MiniGameScore GetScore()
        {
            int steps = _finder.Step;
            return new MiniGameScore(steps == 0 ? 0 : (double)_finder.Correct / steps, steps - _finder.Correct, 0, 0, null, steps > 0 ? _finder.LimitShare : -1);
        }

        private void Record(bool right)
        {
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            // The 1 only arms the wrong pause; it stays positive until EndAnswerPause sets it to
            // 0.
            _timer = right ? RightPause : 1;
        }

        private void Next()
        {
            if (_finder.IsDone)
            {
                Finish(_finder.Correct >= _passCorrect);
                return;
            }

            NewRound();
            Current = Step.Falling;
        }

        private void NewRound()
        {
            Round = _maker.Make(_finder.Level, _random);
            Target = Round.Targets[0];

            // The object starts a few columns to one side of the target: enough
            // to need steering, close enough to reach.
            int distance = 3 + _random.Next(4);
            int left = Target.Cell - distance;
            int right = Target.Cell + distance;
            int last = Round.Columns - 1;
            // When neither side fits, the start is the far edge, the one away from the target's
            // half. Otherwise a side that fits is used, picked at random when both do.
            int start = left < 0 && right > last ? Target.Cell > last / 2 ? 0 : last
                      : left < 0 ? right
                      : right > last ? left
                      : _random.Next(2) == 0 ? left : right;

            X = start;
            _goal = start;
            Height = 1;
            Moving = false;
            Wind = 0;
            // The first gust arrives 0.6 s after the fall begins, not at once.
            _gust = 0.6; // the first gust comes a little after the start
            Mistake = -1;
        }

        private void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Step.Done;
        }

        public enum Step { Waiting, Falling, Right, Wrong, Done }
    }

    public static class GlideGames
    {
        public static MiniGameFactory Register(MiniGameFactory factory)
        {
            // Unlike Hidden, Glide needs no word pool, so it is always registered when a factory
            // is given.
            factory?.Register(GlideGame.GameKind, () => new GlideGame());
            return factory;
        }
    }
}
