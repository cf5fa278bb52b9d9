/*
 * Loads the minigame counters from a storage slot once, then writes them back each time the
 * recorder raises CountersChanged. Load must run before any saving happens, because it is what
 * subscribes Save.
 */
using System;
using DralaRia.Core.Logging;
using DralaRia.Persistence.Storage;
using DralaRia.Stats;

namespace DralaRia.Game.Story
{
    /// The minigame stats carried across sessions, read once and saved whenever
    /// the counters change.
    public sealed class MinigameStatsFile
    {
        public const string Slot = "minigame_stats";

        private readonly ISaveStorage _storage;
        private readonly MinigameStatsRecorder _stats;
        private readonly ILog _log;
        private bool _disabled;

        public MinigameStatsFile(ISaveStorage storage, MinigameStatsRecorder stats, ILog log)
        {
            _storage = storage;
            _stats = stats ?? throw new ArgumentNullException(nameof(stats));
            _log = log ?? NullLog.Instance;
        }

        public void Load()
        {
            try
            {
                // This blocks until the read finishes. With no storage, ImportJson receives null.
                _stats.ImportJson(_storage?.ReadAsync(Slot).GetAwaiter().GetResult());
            }
            catch (Exception e)
            {
                // After a failed read, Save does nothing for the rest of this object's life, so
                // the stored slot is left as it was.
                _disabled = true;
                _log.Warn($"Could not read the minigame stats, they will not be saved this session: {e.Message}");
            }
            // Subscribed even after a failure; Save then returns early.
            _stats.CountersChanged += Save;
        }

        private void Save()
        {
            if (_disabled || _storage is null) return;
            // A failed write is only logged, and later changes try again.
            try { _storage.WriteAsync(Slot, _stats.ExportJson()).GetAwaiter().GetResult(); }
            catch (Exception e) { _log.Warn($"Could not save the minigame stats: {e.Message}"); }
        }
    }
}
