using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Slice
{
    /// <summary>One thing thrown up a column: what it is and whether it should be sliced.</summary>
    public sealed class SliceThing
    {
        public string? Label { get; set; }
        public bool Good { get; set; }
        public int Column { get; set; } = -1;
        /// <summary>Seconds in the air, -1 when not thrown yet (or fallen back).</summary>
        public double Time { get; set; } = -1.0;
        public bool Sliced { get; set; }
        /// <summary>Thrown and not sliced.</summary>
        public bool Flying => Time >= 0.0 && !Sliced;
    }

    /// <summary>Things of a catch round are thrown up five columns, at most three at a time, and the
    /// player slices them with a knife moved along the columns. Slicing every good thing answers the
    /// step right; slicing a bad one, or running out of time, answers it wrong. Right answers make the
    /// arcs quicker, wrong ones slower.</summary>
    public sealed class SliceGame : IMiniGame, IStepRun, IAnswerPause, IExplainsMistake
    {
        public const int Columns = 5;
        public const int MostInTheAir = 3;
        /// <summary>Seconds a right or a wrong answer shows before the next round.</summary>
        public const double RightPause = 1.0, WrongPause = 2.8;
        /// <summary>The seconds a clocked step is squeezed from.</summary>
        public const double TopClock = 60.0;
        /// <summary>The pace the arcs start at, and its bounds: every right answer makes them 10%
        /// shorter, every wrong one 20% longer.</summary>
        public const double FirstPace = 1.3, QuickestPace = 0.75, SlowestPace = 2.0;
        /// <summary>The lowest height (0 through 1) at which a thing can be sliced; also the seconds
        /// each level takes off an arc.</summary>
        public const double Reach = 0.12;
        private readonly CatchMaker _maker;
        private MiniGameSetup? _setup;
        private Random _random = null!;
        private LimitFinder _finder = null!;
        private int _passCorrect;
        private int _maxLevel;
        private double _timer;
        private double _untilNext;
        private int _next;

        public SliceGame(string kind, CatchMaker maker)
        {
            Kind = kind ?? throw new ArgumentNullException(nameof(kind));
            _maker = maker ?? throw new ArgumentNullException(nameof(maker));
        }

        // What the board is doing: waiting for the start, slicing, showing a right or a wrong answer,
        // or done.
        public enum Step { Waiting, Slicing, Right, Wrong, Done }

        public string Kind { get; }
        public MiniGameState State { get; private set; }
        public bool Passed { get; private set; }

        public Step Current { get; private set; }
        public CatchRound? Round { get; private set; }
        /// <summary>The things of the current round.</summary>
        public List<SliceThing> Things { get; } = new List<SliceThing>();
        /// <summary>Which column the cursor is over - what the knife will go through.</summary>
        public int Cursor { get; private set; } = 2;
        public int GoodCount { get; private set; }
        public int SlicedCount { get; private set; }
        /// <summary>The bad thing that got sliced, or -1.</summary>
        public int Mistake { get; private set; } = -1;
        /// <summary>Seconds the current step has in all, 0 when it has no timer.</summary>
        public double TimeLimit { get; private set; }
        /// <summary>Seconds the current step still has, 0 once it's over.</summary>
        public double TimeLeft { get; private set; }
        /// <summary>Whether a step ended because its time ran out - so the feedback can say so instead
        /// of just that it was wrong.</summary>
        public bool TimedOut { get; private set; }

        /// <summary>Multiplier on how long an arc lasts.</summary>
        public double Pace { get; private set; } = FirstPace;

        /// <summary>Seconds a thing's arc lasts at a level and a pace.</summary>
        public static double FlightTime(int level, double pace) =>
            Math.Max(2.2, 4.2 - Reach * (Math.Max(1, level) - 1)) * pace;

        /// <summary>How high a thing is right now, 0 through 1, or 0 when it isn't thrown.</summary>
        public double Height(SliceThing thing)
        {
            if (thing is null || thing.Time < 0.0) return 0.0;
            // Position is the share of the arc flown; the height 4p(1−p) peaks at 1 halfway
            // through.
            double position = Math.Min(1.0, thing.Time / FlightTime(Level, Pace));
            return 4.0 * position * (1.0 - position);
        }

        /// <summary>Whether the knife can reach a thing right now.</summary>
        public bool CanSlice(SliceThing thing) => thing is { } t && t.Flying && Height(t) >= Reach;
        /// <summary>Whether the board is showing a wrong answer right now.</summary>
        public bool ShowingAnswer => State == MiniGameState.Playing && Current == Step.Wrong;

        /// <summary>Ends the answer pause now.</summary>
        public void EndAnswerPause() { if (ShowingAnswer) _timer = 0.0; }

        // Only set while a wrong answer shows (IExplainsMistake).
        public string? WhyKey => Current == Step.Wrong ? Round?.WhyKey : null;
        public string[] WhyArgs => Round?.WhyArgs ?? Array.Empty<string>();

        // ---- IStepRun -------------------------------------------------------------------------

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
            _random = new Random(setup.Seed);
            _maxLevel = setup.GetInt("maxLevel", _maker.Levels, 1, _maker.Levels);
            ResetGame();
        }

        public void ResetGame()
        {
            if (_setup == null) throw new InvalidOperationException("Initialize the game first.");
            int steps = _setup.GetInt("steps", 6, 1, 100);
            _passCorrect = Math.Min(steps, _setup.GetInt("passCorrect", 3, 1, 100));
            _finder = LimitFinder.FromSetup(_setup, 1, _maxLevel,
                Math.Min(_setup.GetInt("startLevel", 1, 1, _maxLevel), _maxLevel), steps,
                _setup.GetInt("searchSteps", 3, 0, 100), _setup.GetInt("pushEvery", 2, 2, 100),
                _setup.GetInt("searchStep", 1, 1, 10));
            State = MiniGameState.Ready; Passed = false; Current = Step.Waiting; Pace = FirstPace;
            NewRound();
        }

        public void StartGame()
        {
            if (State != MiniGameState.Ready) return;
            State = MiniGameState.Playing; Current = Step.Slicing;
        }

        public void PauseGame() { if (State == MiniGameState.Playing) State = MiniGameState.Paused; }
        public void ResumeGame() { if (State == MiniGameState.Paused) State = MiniGameState.Playing; }
        public void Abandon() { if (State != MiniGameState.Finished) Finish(false); }

        /// <summary>Moves the cursor along the columns by the given amount, clamped to the five. Returns
        /// whether it actually moved (no sound for a press against the end).</summary>
        public bool MoveCursor(int columns)
        {
            if (State != MiniGameState.Playing || Current != Step.Slicing) return false;
            int to = Math.Max(0, Math.Min(Columns - 1, Cursor + columns));
            if (to == Cursor) return false;
            Cursor = to;
            return true;
        }

        /// <summary>Slices at the cursor's column, if something in it is flying and high enough to reach.
        /// Returns whether something was sliced (no sound for a swing through the air).</summary>
        public bool SliceColumn()
        {
            if (State != MiniGameState.Playing || Current != Step.Slicing) return false;
            for (int i = 0; i < Things.Count; i++)
                if (Things[i].Column == Cursor && CanSlice(Things[i])) return Slice(i);
            return false;
        }

        /// <summary>Slices the thing at an index, if it's flying and high enough to reach; the cursor
        /// snaps to its column. Returns whether something was sliced (no sound when nothing's there).</summary>
        public bool Slice(int index)
        {
            if (State != MiniGameState.Playing || Current != Step.Slicing) return false;
            if (index < 0 || index >= Things.Count) return false;
            var thing = Things[index];
            if (!CanSlice(thing)) return false;
            Cursor = thing.Column;
            thing.Sliced = true;
            if (!thing.Good) { Mistake = index; Record(false); return true; }
            SlicedCount++;
            // A round with no good things is only won by the clock not running out; a bad slice or
            // a time-out ends it wrong.
            if (SlicedCount >= GoodCount) Record(true);
            return true;
        }

        public void Tick(double seconds)
        {
            if (State != MiniGameState.Playing) return;
            switch (Current)
            {
                case Step.Slicing:
                    // Every flying thing climbs and falls back on its own; a new one is thrown into a
                    // free column whenever the wait is over and fewer than the most are in the air.
                    double reach = FlightTime(_finder.Level, Pace);
                    int flying = 0;
                    foreach (var thing in Things)
                    {
                        if (thing.Time < 0.0 || thing.Sliced) continue;
                        thing.Time += seconds;
                        // A thing that falls back unsliced loses its column and can be thrown
                        // again later.
                        if (thing.Time >= reach) { thing.Time = -1.0; thing.Column = -1; }   // fallen back
                        else flying++;
                    }
                    _untilNext -= seconds;
                    // Throws come at least a third of an arc apart; when the throw fails, the wait
                    // stays over and it tries again the next tick.
                    if (_untilNext <= 0.0 && flying < MostInTheAir && Throw()) _untilNext = reach / MostInTheAir;
                    // A clocked step whose time runs out is lost.
                    if (TimeLimit > 0.0)
                    {
                        TimeLeft = Math.Max(0.0, TimeLeft - seconds);
                        // Time runs out in the same tick as other play, so a slice recorded
                        // earlier is not overwritten: Record changes the step, and the next tick
                        // no longer counts down.
                        if (TimeLeft <= 0.0) { TimedOut = true; Record(false); }
                    }
                    return;

                case Step.Right:
                case Step.Wrong:
                    _timer -= seconds;
                    if (_timer <= 0.0)
                    {
                        if (_finder.IsDone) Finish(_finder.Correct >= _passCorrect);
                        else { NewRound(); Current = Step.Slicing; }
                    }
                    return;
            }
        }

        public MiniGameScore GetScore()
        {
            int steps = _finder.Step;
            return new MiniGameScore(steps == 0 ? 0.0 : (double)_finder.Correct / steps, steps - _finder.Correct, 0, 0,
                null, steps > 0 ? _finder.LimitShare : -1);
        }

        private bool Throw()
        {
            // Things are tried round-robin from _next, skipping those sliced or in the air.
            for (int attempt = 0; attempt < Things.Count; attempt++)
            {
                var thing = Things[_next];
                _next = (_next + 1) % Things.Count;
                if (thing.Sliced || thing.Time >= 0.0) continue;
                var free = new List<int>();
                for (int column = 0; column < Columns; column++)
                {
                    bool occupied = false;
                    foreach (var other in Things) if (other.Flying && other.Column == column) occupied = true;
                    if (!occupied) free.Add(column);
                }
                // Only one thing may fly per column.
                if (free.Count == 0) return false;
                thing.Column = free[_random.Next(free.Count)];
                thing.Time = 0.0;
                return true;
            }
            return false;
        }

        private void Record(bool right)
        {
            _finder.Record(right);
            Current = right ? Step.Right : Step.Wrong;
            _timer = right ? RightPause : WrongPause;
            Pace = right ? Math.Max(QuickestPace, Pace * 0.9) : Math.Min(SlowestPace, Pace * 1.2);
        }

        private void NewRound()
        {
            Round = _maker.Make(_finder.Level, _random);
            Things.Clear();
            foreach (var fish in Round.Fish) Things.Add(new SliceThing { Label = fish.Label, Good = fish.Good });
            GoodCount = Things.FindAll(t => t.Good).Count;
            SlicedCount = 0;
            Mistake = -1;
            TimedOut = false;
            // A zero wait lets the first thing be thrown on the first tick.
            _next = 0; _untilNext = 0.0;
            Cursor = Columns / 2;
            TimeLimit = Squeeze.Clocked(_finder.Level, _maxLevel) ? Squeeze.Answer(TopClock, _finder.Pressure) : 0.0;
            TimeLeft = TimeLimit;
        }

        private void Finish(bool passed)
        {
            Passed = passed;
            State = MiniGameState.Finished;
            Current = Step.Done;
        }
    }
}
