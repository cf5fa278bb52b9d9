/*
 * Runs the rope swing minigame as a state machine over Step. Initialize seeds the random source
 * and reads the level cap, ResetGame builds the LimitFinder and the first round, and StartGame
 * moves to Swinging. Tick then steps the physics at RopeMaker's fixed step: it swings the ball on
 * one rope and, after the last Cut, flies it until it enters the mouth or leaves the screen. Each
 * round ends in one Record call to the shared finder. The finder's level picks the next round, and
 * its counts feed the step, score and pass properties; up to two misses replay the same round
 * first.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Rope
{
    /// <summary>
    /// The rope swing minigame: the ball hangs from one or two ropes, and
    /// cutting the last one sends it flying with the swing's velocity. A
    /// round is right when the ball flies into the mouth; three misses make
    /// it wrong.
    /// </summary>
    public sealed class RopeGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        public const string Kind_ = "rope.swing";
        public const int MostMisses = 3;
        public const double RightPause = 1.4;
        public const double MissPause = 0.9;
        /// <summary>
        /// Countdown for the Missed and Right pauses; in Wrong it only gates Tick, which waits
        /// until EndAnswerPause zeroes it.
        /// </summary>
        double _timer;
        MiniGameSetup _setup;
        Random _random;
        LimitFinder _finder;
        int _passCorrect;
        int _maxLevel;

        double _left; // the clock's leftovers, stepped deterministically
        /// <summary>
        /// Rope angle in radians as set by Hang: the ball sits at the nail plus length times (sin,
        /// cos), and y grows downwards, so zero hangs straight down.
        /// </summary>
        double _angle;
        /// <summary>
        /// Angular speed in radians per second; zero whenever a rope is hung, so the ball starts
        /// each hang at rest.
        /// </summary>
        double _turn;
        double _length;
        double _vx;
        double _vy;
        /// <summary>
        /// Uncut flags for up to two ropes; entry 1 is false on one-rope rounds.
        /// </summary>
        readonly bool[] _whole = new bool[2];

        /// <summary>
        /// Seconds since the last rope was cut, or 10 before any cut in the current round; it grows
        /// on every playing Tick.
        /// </summary>
        public double SinceCut { get; private set; } = 10.0;

        public string Kind { get; }
        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }
        public Step Current { get; private set; }
        public RopeRound Round { get; private set; }
        public double X { get; private set; }
        public double Y { get; private set; }
        /// <summary>Whether a rope is still uncut.</summary>
        public bool Whole(int rope)
        {
            // The bounds check lets callers pass any index; a rope beyond the round's count reads
            // as cut.
            return Round != null && rope >= 0 && rope < Round.Ropes && _whole[rope];
        }
        public int Holding
        {
            get { return (Whole(0) ? 1 : 0) + (Whole(1) ? 1 : 0); }
        }
        /// <summary>The rope a cut applies to.</summary>
        public int Selected { get; private set; }
        public int Misses { get; private set; }

        public bool ShowingAnswer
        {
            // Tick never counts the timer down in Wrong, so a wrong round holds here until
            // EndAnswerPause.
            get { return State == MiniGameState.Playing && Current == Step.Wrong; }
        }
        public void EndAnswerPause()
        {
            if (ShowingAnswer)
            {
                _timer = 0.0;
            }
        }

        public string WhyKey
        {
            get
            {
                if (Current != Step.Wrong)
                {
                    return null;
                }

                // A one-rope round, or no round, gets the curve explanation; a two-rope round gets
                // the other.
                return Round == null || Round.Ropes <= 1 ? "q.why.rope.curve" : "q.why.rope.two";
            }
        }
        public string[] WhyArgs
        {
            get { return Array.Empty<string>(); }
        }

        public int StepNumber
        {
            get
            {
                // In Right or Wrong, Record has already passed the round to the finder, so it is
                // not added again; otherwise the round in play is one step ahead. With 3 recorded
                // and the ball swinging this gives 4, capped at the total.
                var ours = Current == Step.Right || Current == Step.Wrong ? 0 : 1;
                return Math.Min(_finder.Step + ours, _finder.TotalSteps);
            }
        }
        public int Steps
        {
            get { return _finder.TotalSteps; }
        }
        public int StepsAnswered
        {
            get { return _finder.Step; }
        }
        public int CorrectSteps
        {
            get { return _finder.Correct; }
        }
        public int PassCorrect
        {
            get { return _passCorrect; }
        }
        public int Level
        {
            get { return _finder.Level; }
        }
        public int Pressure
        {
            get { return _finder.Pressure; }
        }

        public RopeGame(string kind = Kind_)
        {
            Kind = kind ?? throw new ArgumentNullException(nameof(kind));
        }

        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException(nameof(setup));
            // Seeded from the setup, so the same seed with the same play gives the same rounds.
            _random = new Random(setup.Seed);
            // Kept between 1 and RopeMaker.Levels, and read once here, so ResetGame reuses it.
            _maxLevel = setup.GetInt("maxLevel", RopeMaker.Levels, 1, RopeMaker.Levels);
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null)
            {
                throw new InvalidOperationException("Initialize the game first.");
            }

            var steps = _setup.GetInt("steps", RunPlan.DefaultLength, 1, 100);
            // The pass mark never exceeds the run length: with 3 steps and the default 5, it is 3.
            _passCorrect = Math.Min(steps, _setup.GetInt(
                "passCorrect", 5, 1, 100));
            // A new finder on each reset, so the step, correct and level counts all start over.
            _finder = LimitFinder.FromSetup(
                _setup,
                1,
                _maxLevel,
                Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
                steps,
                _setup.GetInt("searchSteps", 5, 0, 100),
                _setup.GetInt("pushEvery", 3, 2, 100),
                _setup.GetInt("searchStep", 1, 1, 10)
            );

            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Waiting;
            NewRound();
        }

        public void StartGame()
        {
            if (State != MiniGameState.Ready)
            {
                return;
            }

            State = MiniGameState.Playing;
            Current = Step.Swinging;
        }

        public void PauseGame()
        {
            if (State == MiniGameState.Playing)
            {
                State = MiniGameState.Paused;
            }
        }

        public void ResumeGame()
        {
            if (State == MiniGameState.Paused)
            {
                State = MiniGameState.Playing;
            }
        }

        public void Abandon()
        {
            if (State != MiniGameState.Finished)
            {
                // Stopping early ends the run as not passed.
                Finish(false);
            }
        }

        /// <summary>
        /// With two ropes, selects the left (dx negative) or the right one,
        /// if it is still uncut.
        /// </summary>
        public void Move(int dx)
        {
            if (State != MiniGameState.Playing || Current != Step.Swinging || Round.Ropes < 2 || dx == 0)
            {
                return;
            }

            // Any negative dx means rope 0 and any positive dx rope 1; a cut rope is not selected,
            // so the selection stays.
            var rope = dx < 0 ? 0 : 1;
            if (Whole(rope))
            {
                Selected = rope;
            }
        }

        /// <summary>Cuts the selected rope.</summary>
        public bool CutSelected()
        {
            return Cut(Selected);
        }

        /// <summary>
        /// Cuts a rope. With another still uncut, the ball hangs from that one;
        /// cutting the last sends the ball flying with the swing's velocity.
        /// False when the ball is not swinging or the rope is already cut.
        /// </summary>
        public bool Cut(int rope)
        {
            if (State != MiniGameState.Playing || Current != Step.Swinging || !Whole(rope))
            {
                return false;
            }
            
            _whole[rope] = false;
            if (Holding > 0)
            {
                // With two ropes, Advance never swings the ball, so it is still at the start point
                // that Hang measures from; rehanging from the other nail keeps the position
                // continuous.
                var other = 1 - rope;
                Selected = other;
                RopeMaker.Hang(Round, other, out _length, out _angle);
                _turn = 0;
                return true;
            }
            
            // The release velocity is the swing's tangent: the derivative of (length·sin,
            // length·cos) times the angular speed.
            _vx = _length * _turn * Math.Cos(_angle);
            _vy = -_length * _turn * Math.Sin(_angle);
            SinceCut = 0;
            Current = Step.Flying;
            return true;
        }

        /// <summary>
        /// The points a cut made now would fly through, one every twentieth
        /// step, until the deep line or off screen. Empty unless the ball
        /// swings on a single rope.
        /// </summary>
        public System.Collections.Generic.List<System.ValueTuple<double, double>> Path(int points = 14)
        {
            var path = new System.Collections.Generic.List<System.ValueTuple<double, double>>();
            if (Round == null || Current != Step.Swinging || Holding != 1)
            {
                return path;
            }
            
            var x = X;
            var y = Y;
            // This is the release velocity Cut would use, computed on copies so the real state is
            // untouched.
            var vx = _length * _turn * Math.Cos(_angle);
            var vy = -_length * _turn * Math.Sin(_angle);
            // Each kept point is 20 steps apart, a twelfth of a second at 240 steps a second, so
            // the default 14 points cover at most 280 steps. The mouth is not tested, so the path
            // can pass through it.
            for (var i = 0; i < points * 20; i++)
            {
                if (!RopeMaker.Fly(ref x, ref y, ref vx, ref vy) || y > RopeMaker.Deep)
                {
                    break;
                }
                
                if (i % 20 == 19) // every twentieth step
                {
                    path.Add((x, y));
                }
            }
            return path;
        }

        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing)
            {
                return;
            }

            SinceCut += seconds;
            switch (Current)
            {
                case Step.Swinging:
                case Step.Flying:
                    // Fixed-step integration: a 1/60 second tick runs four steps, and any leftover
                    // carries to the next Tick.
                    _left += seconds;
                    while (_left >= RopeMaker.StepSeconds)
                    {
                        // Advance can end the flight with Right, Wrong or Missed; the rest of this
                        // tick's steps are then dropped.
                        if (Current != Step.Swinging && Current != Step.Flying)
                        {
                            break;
                        }

                        _left -= RopeMaker.StepSeconds;
                        Advance();
                    }

                    break;

                case Step.Missed:
                    _timer -= seconds;
                    if (_timer <= 0)
                    {
                        // The same round replays from its start with its ropes restored, and
                        // Misses carries over.
                        HangAgain();
                        Current = Step.Swinging;
                    }

                    break;

                case Step.Wrong:
                    if (_timer <= 0)
                    {
                        Next();
                    }

                    break;

                case Step.Right:
                    _timer -= seconds;
                    if (_timer <= 0)
                    {
                        Next();
                    }

                    break;
            }
        }

        public MiniGameScore GetScore()
        {
            // Returns the share of answered rounds that were right (0 when none were answered),
            // then the wrong count, then the finder's LimitShare (or -1 when none were answered).
            var answered = _finder.Step;
            return new MiniGameScore(
                answered == 0 ? 0.0 : (double)_finder.Correct / answered,
                answered - _finder.Correct,
                0,
                0,
                null,
                answered > 0 ? _finder.LimitShare : -1.0
            );
        }

        void Advance()
        {
            if (Current == Step.Swinging)
            {
                // While two ropes are held, the ball hangs still at its start.
                if (Holding != 1) // only a single rope swings the ball
                {
                    return;
                }

                var kept = Whole(0) ? 0 : 1;
                RopeMaker.Swing(ref _angle, ref _turn, _length);
                X = Round.NailX[kept] + _length * Math.Sin(_angle);
                Y = Round.NailY[kept] + _length * Math.Cos(_angle);
                return;
            }

            // The mouth is tested before each flight step, at the position the previous step left.
            if (RopeMaker.InMouth(Round, X, Y))
            {
                Record(true);
                return;
            }

            double x = X, y = Y;
            var alive = RopeMaker.Fly(ref x, ref y, ref _vx, ref _vy);
            X = x;
            Y = y;

            if (alive)
            {
                return;
            }

            // A miss is counted when Fly reports the ball below the floor or off the sides. The
            // third miss ends the round wrong; earlier misses pause for MissPause and then rehang.
            Misses++;
            if (Misses >= MostMisses)
            {
                Record(false);
                return;
            }

            Current = Step.Missed;
            _timer = MissPause;
        }

        void Record(bool right)
        {
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            // The Wrong timer only has to be above zero, so that Tick waits for EndAnswerPause.
            _timer = right ? RightPause : 1.0;
        }

        void Next()
        {
            // After the last step, the run passes when correct answers reach the pass mark;
            // otherwise a new round is built at the finder's current level.
            if (_finder.IsDone)
            {
                Finish(_finder.Correct >= _passCorrect);
                return;
            }

            NewRound();
            Current = Step.Swinging;
        }

        void NewRound()
        {
            Round = RopeMaker.Make(_finder.Level, _random);
            Misses = 0;
            SinceCut = 10;
            HangAgain();
        }

        void HangAgain()
        {
            _whole[0] = true;
            _whole[1] = Round.Ropes > 1;
            Selected = 0;

            X = Round.StartX;
            Y = Round.StartY;
            RopeMaker.Hang(Round, 0, out _length, out _angle);
            _turn = 0;
            // Clearing the leftover clock and the velocity keeps a replayed round from inheriting
            // the previous flight.
            _left = 0;
            _vx = _vy = 0;
        }

        void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Step.Done;
        }

        public enum Step
        {
            Waiting,
            Swinging,
            Flying,
            Missed,
            Right,
            Wrong,
            Done
        }
    }

    public static class RopeGames
    {
        /// <summary>
        /// A null factory comes back as null with nothing registered; otherwise the same factory is
        /// returned, so calls can chain.
        /// </summary>
        public static MiniGameFactory Register(MiniGameFactory factory)
        {
            if (factory == null)
            {
                return null;
            }

            // The creator builds a new RopeGame on every call.
            factory.Register(
                RopeGame.Kind_,
                new System.Func<IMiniGame>(() =>
                    new RopeGame(RopeGame.Kind_)
                )
            );
            return factory;
        }
    }
}
