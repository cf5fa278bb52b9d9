using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Raft
{
    /// <summary>One log drifting down the river, ahead of the distance the raft has sailed.</summary>
    public sealed class RaftLog
    {
        public double Distance { get; set; }
        public int Lane { get; set; }

        /// <summary>Already hit, so that it counts once.</summary>
        public bool Hit { get; set; }
    }

    /// <summary>
    /// The raft sails down a river of three lanes, each marked with an answer. The child
    /// steers it into the lane of the right answer and keeps clear of the logs on the way;
    /// three logs sink it.
    /// </summary>
    public sealed class RaftGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        public enum Step { Waiting, Sailing, Right, Wrong, Done }

        public const string Prefix = "raft.";
        public const int Lanes = 3;

        /// <summary>The logs the raft takes before it sinks.</summary>
        public const int MostBumps = 3;

        /// <summary>The distance before the first log, and the least gap between logs.</summary>
        public const double Apart = 3;

        /// <summary>The river running past the last log.</summary>
        public const double LastStretch = 4;

        /// <summary>How long the right raft is heard and seen before the next river.</summary>
        public const double RightPause = 1.2;

        /// <summary>The explanation key shown when the raft sinks.</summary>
        public const string SunkWhy = "q.why.raft.sunk";

        private readonly CatchMaker _maker;
        private MiniGameSetup _setup;
        private Random _random;
        private LimitFinder _finder;
        private int _passCorrect;
        private int _maxLevel;
        private double _timer;

        public RaftGame(string kind, CatchMaker maker)
        {
            Kind = kind ?? throw new ArgumentNullException("kind");
            _maker = maker ?? throw new ArgumentNullException("maker");
        }

        public string Kind { get; }

        /// <summary>How fast the river carries the logs against the raft, world units a second.</summary>
        public static double Speed(int level)
        {
            // Speed rises by 0.16 each level from 1.5 at level 1 and stops at 2.6, reached between
            // levels 7 and 8.
            return Math.Min(2.6, 1.5 + 0.16 * (Math.Max(1, level) - 1));
        }

        /// <summary>How many logs the river brings upon you at a level, between 3 and 9.</summary>
        public static int LogCount(int level)
        {
            // Level 1 gives 3 logs, and every level from 7 up gives 9.
            return Math.Min(9, 2 + Math.Max(1, level));
        }

        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }
        public Step Current { get; private set; }
        public CatchRound Round { get; private set; }
        public string[] Labels { get; } = new string[Lanes];
        public int GoodLane { get; private set; }

        /// <summary>The river, and how far down it the raft has sailed.</summary>
        public double Length { get; private set; }
        public double Progress { get; private set; }

        /// <summary>The raft sailing. False while the child is still pointing the raft.</summary>
        public bool Moving { get; private set; }

        public List<RaftLog> Logs { get; } = new List<RaftLog>();
        public int Lane { get; private set; } = 1;

        /// <summary>The logs the raft has hit on this river, and whether they sank it.</summary>
        public int Bumps { get; private set; }
        public bool Sunk { get; private set; }

        /// <summary>Seconds since the raft last hit a log.</summary>
        public double SinceBump { get; private set; } = 10;

        /// <summary>The wrong lane the raft finished in, or -1.</summary>
        public int Mistake { get; private set; } = -1;

        public bool ShowingAnswer { get { return State == MiniGameState.Playing && Current == Step.Wrong; } }

        public void EndAnswerPause()
        {
            if (ShowingAnswer) _timer = 0;
        }

        public string WhyKey
        {
            get { return Current != Step.Wrong ? null : (Sunk ? SunkWhy : Round?.WhyKey); }
        }

        public string[] WhyArgs
        {
            // When the raft sank, the explanation names the right answer instead of the question's
            // own reason.
            get { return Current != Step.Wrong ? Array.Empty<string>() : (Sunk ? new[] { Labels[GoodLane] } : Round?.WhyArgs ?? Array.Empty<string>()); }
        }

        /// <summary>
        /// While the result shows, the step just answered is already counted, so nothing is added
        /// to it.
        /// </summary>
        public int StepNumber { get { return Math.Min(_finder.Step + (Current == Step.Right || Current == Step.Wrong ? 0 : 1), _finder.TotalSteps); } }
        public int Steps { get { return _finder.TotalSteps; } }

        /// <summary>Answers the child has given in total.</summary>
        public int StepsAnswered { get { return _finder.Step; } }
        public int CorrectSteps { get { return _finder.Correct; } }
        public int PassCorrect { get { return _passCorrect; } }
        public int Level { get { return _finder.Level; } }
        public int Pressure { get { return _finder.Pressure; } }

        public void Initialize(MiniGameSetup setup)
        {
            _setup = setup ?? throw new ArgumentNullException("setup");
            _random = new Random(setup.Seed);
            _maxLevel = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
            int rounds = _setup.GetInt("steps", 10, 1, 100);

            _passCorrect = Math.Min(rounds, _setup.GetInt("passCorrect", 5, 1, 100));
            _finder = LimitFinder.FromSetup(
                _setup, 1, _maxLevel,
                Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel),
                rounds,
                _setup.GetInt("searchSteps", 5, 0, 100),
                _setup.GetInt("pushEvery", 3, 2, 100),
                _setup.GetInt("searchStep", 1, 1, 10));
            State = MiniGameState.Ready;
            Passed = false;
            Current = Step.Waiting;
            NewRound();
        }

        public void StartGame()
        {
            if (State != MiniGameState.Ready) return;
            State = MiniGameState.Playing;
            Current = Step.Sailing;
        }

        public void PauseGame() { if (State == MiniGameState.Playing) State = MiniGameState.Paused; }
        public void ResumeGame() { if (State == MiniGameState.Paused) State = MiniGameState.Playing; }
        public void Abandon() { if (State != MiniGameState.Finished) Finish(false); }

        /// <summary>Sets the raft rowing along the river.</summary>
        public void Go()
        {
            if (State == MiniGameState.Playing && Current == Step.Sailing) Moving = true;
        }

        public void Move(int side)
        {
            // Any size of side moves the raft one lane only, and a move also sets it sailing.
            MoveTo(Lane + Math.Sign(side));
        }

        public void MoveTo(int lane)
        {
            if (State != MiniGameState.Playing || Current != Step.Sailing) return;
            Lane = Math.Max(0, Math.Min(Lanes - 1, lane));
            Moving = true;
        }

        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing) return;
            // Counted in every step, so a bump's feedback can keep fading while the result shows.
            SinceBump += seconds;

            switch (Current)
            {
                case Step.Sailing:
                    if (Moving)
                    {
                        double behind = Progress;
                        // The window from behind to Progress is what this tick sailed, so a long
                        // tick cannot skip over a log.
                        Progress = Math.Min(Length, Progress + Speed(_finder.Level) * seconds);

                        foreach (var log in Logs)
                        {
                            // A log is hit only inside that window and only in the raft's lane
                            // now. Changing lanes just before a log avoids it.
                            if (log.Hit || log.Lane != Lane || log.Distance <= behind || log.Distance > Progress) continue;
                            log.Hit = true;
                            Bumps++;
                            SinceBump = 0;
                            // Sinking ends the river at once, before the lane is checked.
                            if (Bumps >= MostBumps) { Sunk = true; Record(false); return; }
                        }

                        if (Progress >= Length)
                        {
                            if (Lane != GoodLane) Mistake = Lane;
                            Record(Lane == GoodLane);
                        }
                    }
                    break;
                case Step.Wrong:
                    // A wrong river waits here with no countdown, unlike a right one, so it ends
                    // only once EndAnswerPause sets the timer to 0.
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
            int tried = _finder.Step;
            return new MiniGameScore(tried == 0 ? 0 : (double) _finder.Correct / tried, tried - _finder.Correct, 0, 0, null,
                tried > 0 ? _finder.LimitShare : -1);
        }

        private void Record(bool right)
        {
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            // The 1 for a wrong answer is not counted down in Tick, only checked against 0.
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
            Current = Step.Sailing;
        }

        /// <summary>
        /// Draws a round with exactly one right answer and at least two wrong ones of another
        /// wording, puts the right one in a random lane and the wrong ones in the others, and
        /// lays out the logs.
        /// </summary>
        private void NewRound()
        {
            CatchFish good = null;
            List<CatchFish> wrong = new List<CatchFish>();
            for (int a = 0; a < 40; a++)
            {
                Round = _maker.Make(_finder.Level, _random);
                good = Round.Fish.Find(f => f.Good);
                // Wrong answers worded the same as the right one are left out, so that no two
                // lanes look alike.
                wrong = Round.Fish.FindAll(f => !f.Good && (good == null || f.Label != good.Label));
                // There must be exactly one right fish and at least two wrong ones, because all
                // three lanes are filled.
                if (good != null && Round.Fish.FindAll(f => f.Good).Count == 1 && wrong.Count >= 2) break;
                good = null;
            }
            if (good == null) throw new InvalidOperationException("A question for the raft needs one right answer and two wrong ones.");

            GoodLane = _random.Next(Lanes);
            int use = 0;
            for (int i = 0; i < Lanes; i++)
                Labels[i] = i == GoodLane ? good.Label : wrong[use++].Label;

            Logs.Clear();
            int count = LogCount(_finder.Level);
            double from = Apart, previous = -1;
            for (int i = 0; i < count; i++)
            {
                // Logs are at least Apart plus 3 from the river's start and 3 to 4.5 apart. With 3
                // logs the last is at 12 to 16.5, and the river is 4 longer.
                from += Apart + _random.NextDouble() * 1.5;
                int lane = _random.Next(Lanes);
                // No two logs in a row in the same lane.
                if (lane == previous) lane = (lane + 1 + _random.Next(Lanes - 1)) % Lanes;
                previous = lane;
                Logs.Add(new RaftLog { Distance = from, Lane = lane });
            }
            Length = from + LastStretch;
            Progress = 0;
            // Each river starts in the middle lane and waiting to be set sailing.
            Lane = 1;
            Moving = false;
            Bumps = 0;
            SinceBump = 10;
            Mistake = -1;
            Sunk = false;
        }

        private void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Step.Done;
        }
    }

    /// <summary>
    /// Registers one Raft game for each question bank that can feed it.
    /// </summary>
    public static class RaftGames
    {
        /// <summary>The banks the raft can be asked from.</summary>
        public static readonly string[] Sets = { "prehistory", "spain_geo", "predict" };

        public static MiniGameFactory Register(MiniGameFactory factory, QuestionBank bank)
        {
            if (factory == null || bank == null) return factory;
            foreach (string name in Sets)
            {
                if (!bank.TryGet(name, out var chosen)) continue;
                string kind = RaftGame.Prefix + name;
                // Only banks whose maker reports itself usable are registered, so a game is never
                // built for a bank that cannot feed it.
                if (!new BankCatchMaker(chosen, true).Usable) continue;
                // The lambda captures this copy, so each game kind keeps its own bank.
                var set = chosen;
                factory.Register(kind, () => new RaftGame(kind, new BankCatchMaker(set, true)));
            }
            return factory;
        }
    }
}
