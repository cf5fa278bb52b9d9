using System;

namespace DralaRia.Progression.Work
{
    /// <summary>
    /// One run through a job: the locations to reach, in order.
    /// </summary>
    public sealed class JobShift
    {
        /// <summary>
        /// pay is not checked here; WorkLedger.Finish turns a negative pay into nothing earned.
        /// </summary>
        public JobShift(string jobId, int stops, int pay)
        {
            if (string.IsNullOrEmpty(jobId))
                throw new ArgumentException("A shift needs its job.", nameof(jobId));
            if (stops < 1)
                throw new ArgumentOutOfRangeException(nameof(stops));

            JobId = jobId;
            Stops = stops;
            Pay = pay;
        }

        public string JobId { get; }
        public int Stops { get; }
        public int Pay { get; }

        /// <summary>How many stops are done.</summary>
        public int Reached { get; private set; }

        public bool IsDone => Reached >= Stops;

        /// <summary>Mark the next stop done; true once the whole run is.</summary>
        public bool Arrive()
        {
            // Arriving again after the last stop leaves Reached at Stops, so it never counts past
            // the end of the run.
            if (IsDone) return true;
            Reached++;
            return IsDone;
        }
    }
}
