using System;
using System.Threading.Tasks;
using DralaRia.Core.Logging;
using DralaRia.Core.Services;
using DralaRia.Persistence;
using DralaRia.Persistence.Model;
using DralaRia.Persistence.Storage;

namespace DralaRia.Game.Story
{
    /// <summary>
    /// Writes the story's progress into the player's save slot so that leaving
    /// the game and coming back is no longer a fresh start.
    ///
    /// This one is driven by the game rather than owning the save file
    /// itself - the platform's <see cref="ISaveStorage"/> does the actual I/O.
    /// <para>
    /// A change is written after a short delay rather than as it happens, so a
    /// burst of them - a choice here, a reward there - makes one write. Waiting
    /// for each write before the next one begins keeps the file consistent
    /// without a lock.
    /// </para>
    /// </summary>
    public sealed class StorySaver
    {
        private const float Delay = 1.5f;

        private readonly SaveService _service;
        private readonly StoryProgress _progress;
        private readonly ILog _log;

        private SaveGame _save;
        private Task _writing;
        private bool _dirty;
        private bool _disabled;

        /// <summary>The save slot written to.</summary>
        public string Slot { get; }

        public StorySaver(ISaveStorage storage, StoryProgress progress, ILog log, string slot = "profile_0")
        {
            Slot = slot;
            // The saver builds its own service over the given storage, so it and SavePoint write
            // the same slots through the same storage.
            _service = new SaveService(storage, new SaveSerializer(null, 1), new SystemClock());
            _progress = progress;
            _log = log;
        }

        /// <summary>
        /// Reads the slot, fills the progress from it and starts watching for
        /// changes. When the slot cannot be read, the game goes on without
        /// saving this session.
        /// </summary>
        public void Load()
        {
            try
            {
                _save = _service.LoadOrCreateAsync(Slot).GetAwaiter().GetResult();
                _progress.Load(_save);
            }
            catch (Exception exception)
            {
                // The save is not the game's reason for existing. A child who
                // cannot play because a file could not be read would be the
                // worse outcome, so the game goes ahead without being able to
                // remember this session.
                _disabled = true;
                // An empty save keeps WriteTo callable, though nothing is written while disabled.
                _save = new SaveGame();
                _log.Error($"Could not read the save '{Slot}', progress will not be saved this session: {exception.Message}");
            }

            // Changes are watched only after the load, so filling the progress from the save does
            // not itself trigger a write.
            _progress.Changed += MarkDirty;
        }

        public void Tick(float now)
        {
            if (!_dirty || _disabled) return;

            // The delay counts from the first change seen by a tick; later changes in the burst do
            // not push it back.
            if (_dueAt < 0f) _dueAt = now + Delay;
            if (now < _dueAt) return;

            // A write still running holds this one back; the dirty flag and due time stay, so it
            // is retried next tick.
            if (_writing != null && !_writing.IsCompleted) return;

            // A failed earlier write is logged here and its changes are marked dirty again.
            ReportFailure();

            // Cleared before WriteTo, so a change raised during the write marks the save dirty for
            // the next one.
            _dirty = false;
            _dueAt = -1f;
            _progress.WriteTo(_save);
            _writing = _service.SaveAsync(Slot, _save);
        }

        /// <summary>Writes whatever has not been written yet, waiting for it to finish.</summary>
        public void Flush()
        {
            if (_disabled) return;
            try
            {
                // A failure of the write in flight is logged and its changes are written below.
                try { _writing?.GetAwaiter().GetResult(); } catch (Exception) { }
                ReportFailure();
                if (!_dirty) return;
                _dirty = false;
                _progress.WriteTo(_save);
                _service.SaveAsync(Slot, _save).GetAwaiter().GetResult();
            }
            catch (Exception exception)
            {
                // The changes it carried are left dirty, for the next write to carry.
                _dirty = true;
                _log.Error($"Could not save the game: {exception.Message}");
            }
        }

        /// <summary>
        /// Writes the game's progress now and waits for it - the slot is then the
        /// game as it is up to this moment, for a save point or anything else
        /// that takes a snapshot of it. False when it could not be written.
        /// </summary>
        public bool WriteNow()
        {
            if (_disabled) return false;
            try
            {
                // Writes even when nothing changed, so the slot is certainly current before a
                // snapshot is read.
                try { _writing?.GetAwaiter().GetResult(); } catch (Exception) { }
                ReportFailure();
                _dirty = false;
                _dueAt = -1f;
                _progress.WriteTo(_save);
                _service.SaveAsync(Slot, _save).GetAwaiter().GetResult();
                return true;
            }
            catch (Exception exception)
            {
                // The changes it carried are left dirty, for the next write to carry.
                _dirty = true;
                _log.Error($"Could not save the game: {exception.Message}");
                return false;
            }
        }

        /// <summary>
        /// Waits for any write in flight so the caller can read or replace the
        /// slot without racing it, and then stops writing.
        /// </summary>
        public void Stop()
        {
            try
            {
                _writing?.GetAwaiter().GetResult();
            }
            catch (Exception)
            {
                // A failed write is of no concern once writing stops.
            }

            // Once stopped the saver never writes again this session; Tick, Flush and WriteNow all
            // return early.
            _disabled = true;
        }

        private void MarkDirty() => _dirty = true;

        private float _dueAt = -1f;

        private void ReportFailure()
        {
            if (_writing == null || !_writing.IsFaulted) return;
            _log.Error($"Could not save the game: {_writing.Exception?.GetBaseException().Message}");
            _writing = null;
            _dirty = true;
        }
    }
}
