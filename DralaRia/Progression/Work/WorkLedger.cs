using System;
using System.Collections.Generic;

namespace DralaRia.Progression.Work
{
    /// <summary>
    /// What the player has earned by working, and whether they may work again.
    /// <para>
    /// Work is paid once per mission: a job can only be finished after a mission has been
    /// completed since the last one.
    /// </para>
    /// </summary>
    public sealed class WorkLedger
    {
        /// <summary>How many times each job has been finished.</summary>
        private readonly Dictionary<string, int> _done =
            new Dictionary<string, int>(StringComparer.Ordinal);

        public int Coins { get; private set; }

        /// <summary>True once a mission has been completed since the last job.</summary>
        public bool CanWork { get; private set; }

        public IReadOnlyDictionary<string, int> Done => _done;

        public event Action Changed;

        /// <summary>
        /// Restores saved state without raising Changed. Negative coins load as 0, and entries with
        /// an empty key or a count below 1 are dropped.
        /// </summary>
        public void Load(int coins, bool canWork, IDictionary<string, int> done)
        {
            Coins = Math.Max(0, coins);
            CanWork = canWork;
            _done.Clear();

            if (done == null) return;
            foreach (KeyValuePair<string, int> entry in done)
            {
                if (!string.IsNullOrEmpty(entry.Key) && entry.Value > 0)
                    _done[entry.Key] = entry.Value;
            }
        }

        public Dictionary<string, int> SaveDone()
        {
            // A copy, so the caller can change or keep it without touching the ledger.
            return new Dictionary<string, int>(_done, StringComparer.Ordinal);
        }

        public void MissionCompleted()
        {
            // Several missions before a job do not stack; only one job's pay is ever waiting.
            if (CanWork) return;
            CanWork = true;
            Changed?.Invoke();
        }

        /// <summary>Pay out for finishing a job; false if a mission needs doing first.</summary>
        public bool Finish(string workId, int pay)
        {
            if (!CanWork || string.IsNullOrEmpty(workId)) return false;

            // Finishing uses up the allowance, so another Finish returns false until
            // MissionCompleted runs again.
            CanWork = false;
            Coins += Math.Max(0, pay);
            _done.TryGetValue(workId, out int times);
            _done[workId] = times + 1;
            Changed?.Invoke();
            return true;
        }

        /// <summary>Earn coins outside the daily job.</summary>
        public void Earn(int coins)
        {
            if (coins <= 0) return;
            Coins += coins;
            Changed?.Invoke();
        }

        public bool Spend(int coins)
        {
            // A negative amount is refused rather than treated as income. Spending exactly all the
            // coins is allowed and leaves 0.
            if (coins < 0 || coins > Coins) return false;
            Coins -= coins;
            Changed?.Invoke();
            return true;
        }
    }
}
