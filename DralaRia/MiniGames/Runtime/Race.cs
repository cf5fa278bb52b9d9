using System;

namespace DralaRia.MiniGames.Runtime
{
    /// <summary>
    /// One race between two seats. Each runner reports how far she has come
    /// (<see cref="Runner.Update"/>) and, once done, finishes once
    /// (<see cref="Runner.Finish"/>); <see cref="Outcome"/> tells a seat how
    /// its race stands.
    /// </summary>
    public sealed class Race
    {
        /// <summary>
        /// Two runs with the same correct count whose times differ by at most this many seconds
        /// tie; exactly 1.0 apart is still a tie.
        /// </summary>
        public const double TieSeconds = 1.0;
        /// <summary>The seat a race's ghost sits in.</summary>
        public const int GhostSeat = 99;
        
        public Race(int seatA, int seatB)
        {
            A = new Runner(seatA);
            B = new Runner(seatB);
        }
        
        public Runner A { get; }
        public Runner B { get; }
        
        /// <summary>The runner at a seat, or null when the seat is not in this race.</summary>
        public Runner Me(int seat)
        {
            if (A.Seat == seat)
            {
                return A;
            }
            
            // If both runners share a seat, A is returned.
            return B.Seat == seat ? B : null;
        }
        
        /// <summary>The runner a seat is racing, or null when the seat is not in this race.</summary>
        public Runner Rival(int seat)
        {
            if (A.Seat == seat)
            {
                return B;
            }
            
            return B.Seat == seat ? A : null;
        }
        
        /// <summary>Both have finished or left: this race has nothing left to do.</summary>
        public bool Over
        {
            // A runner who left counts as finished here, so a race with one leaver ends when the
            // other is done.
            get { return (A.Done || A.Left) && (B.Done || B.Left); }
        }
        
        /// <summary>
        /// Whether a seat can still join: its runner has neither started nor
        /// left, and the rival is still in the race.
        /// </summary>
        public bool Joinable(int seat)
        {
            var mine = Me(seat);
            var rival = Rival(seat);
            
            // A rival who has already finished makes the race unjoinable, as the joiner could
            // never be compared live.
            return mine != null && !mine.Started && !mine.Left
                && rival != null && !rival.Left && !rival.Done;
        }
        
        /// <summary>What a seat is told about its own race.</summary>
        public RaceOutcome Outcome(int seat)
        {
            var mine = Me(seat);
            var rival = Rival(seat);
            // A seat outside this race is answered as if its rival had left.
            if (mine == null || rival == null)
            {
                return RaceOutcome.RivalLeft;
            }
            
            if (!mine.Done)
            {
                return RaceOutcome.Racing;
            }
            
            // A rival who never started is treated like one who left, even once this runner is
            // done.
            if (rival.Left || !rival.Started)
            {
                return RaceOutcome.RivalLeft;
            }
            
            if (!rival.Done)
            {
                return RaceOutcome.Waiting;
            }
            
            return Compare(
                mine.Correct, mine.Seconds,
                rival.Correct, rival.Seconds);
        }
        
        /// <summary>
        /// Who won: more correct, then quicker - and within
        /// <see cref="TieSeconds"/>, a tie.
        /// </summary>
        public static RaceOutcome Compare(int correct, double seconds,
                                          int rivalCorrect, double rivalSeconds)
        {
            if (correct != rivalCorrect)
            {
                return correct > rivalCorrect ? RaceOutcome.Won : RaceOutcome.Lost;
            }
            
            // Example: 7 correct in 30.4 s against 7 in 31.2 s is a tie; against 31.5 s it is a
            // win.
            if (Math.Abs(seconds - rivalSeconds) <= TieSeconds)
            {
                return RaceOutcome.Tie;
            }
            
            return seconds < rivalSeconds ? RaceOutcome.Won : RaceOutcome.Lost;
        }
        
        /// <summary>One runner's reported state.</summary>
        public sealed class Runner
        {
            public Runner(int seat)
            {
                Seat = seat;
            }
            
            public int Seat { get; }
            /// <summary>The key of the runner's shown name.</summary>
            public string NameKey { get; set; }
            
            public bool Started { get; private set; }
            public int Correct { get; private set; }
            public int Answered { get; private set; }
            public int Steps { get; private set; }
            public bool Done { get; private set; }
            public bool Left { get; private set; }
            public double StartedAt { get; private set; }
            public double FinishedAt { get; private set; }
            
            /// <summary>
            /// The run's seconds from start to finish; zero until she is done.
            /// </summary>
            public double Seconds
            {
                // Seconds reads zero until Finish, so Compare must only see it once both runners
                // are done.
                get { return Done ? FinishedAt - StartedAt : 0.0; }
            }
            
            /// <summary>
            /// Start does not clear Correct, Answered, Done or Left; a runner is meant to start
            /// once.
            /// </summary>
            public void Start(double now, int steps)
            {
                Started = true;
                StartedAt = now;
                Steps = steps;
            }
            
            public void Update(int correct, int answered, int steps)
            {
                // After finishing or leaving, reports are ignored, so late updates cannot change a
                // result.
                if (Done || Left)
                {
                    return;
                }
                
                Correct = correct;
                Answered = answered;
                Steps = steps;
            }
            
            public void Finish(double now, int correct, int answered, int steps)
            {
                if (Done || Left)
                {
                    return;
                }
                
                Update(correct, answered, steps);
                Done = true;
                FinishedAt = now;
            }
            
            public void Leave()
            {
                // Leaving after finishing does nothing: a finished result stands.
                if (!Done)
                {
                    Left = true;
                }
            }
        }
    }
}
