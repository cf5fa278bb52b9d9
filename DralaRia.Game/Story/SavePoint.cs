using System.Threading;
using DralaRia.Core.Logging;
using DralaRia.Persistence.Storage;

namespace DralaRia.Game.Story
{
    /// <summary>
    /// Lets a child keep the game as it is now and fall back to it later.
    ///
    /// Saving takes the game's save slot and keeps a copy of it aside. Loading
    /// throws away whatever happened since that copy was taken, puts the copy
    /// back in place of the slot and restarts play from it. There is no undo
    /// while the game is going - the game only reads its slot at the start.
    /// </summary>
    public sealed class SavePoint
    {
        private const string Suffix = "_guardada";

        private readonly StorySaver _saver;
        private readonly ISaveStorage _storage;
        private readonly ILog _log;
        private readonly System.Action _restart;

        public SavePoint(StorySaver saver, ISaveStorage storage, ILog log, System.Action restart)
        {
            _saver = saver;
            _storage = storage;
            _log = log;
            _restart = restart;
            try
            {
                // The constructor blocks on the storage; a failure leaves HasCopy false, so Load
                // refuses until a Save succeeds.
                HasCopy = storage.ExistsAsync(CopySlot, CancellationToken.None).GetAwaiter().GetResult();
            }
            catch (System.Exception exception)
            {
                // A copy is a small extra - say so, and go without it.
                _log.Error($"Could not look for the saved copy: {exception.Message}");
            }
        }

        /// <summary>The save it keeps its copy in - its own, beside the game's.</summary>
        private string CopySlot => _saver.Slot + Suffix;

        /// <summary>Whether there is a copy to go back to.</summary>
        public bool HasCopy { get; private set; }

        /// <summary>Keeps the game as it is now. False when it could not be kept - no state, or the storage failed - and the copy is left as it was.</summary>
        public bool Save()
        {
            try
            {
                // The slot is written first, so the copy is the game as it is
                // up to this moment.
                if (!_saver.WriteNow()) return false;
                // The copy is taken from the slot as just written, not built from the live
                // progress, so it matches what a restart would read.
                var snapshot = _storage.ReadAsync(_saver.Slot, CancellationToken.None).GetAwaiter().GetResult();
                _storage.WriteAsync(CopySlot, snapshot, CancellationToken.None).GetAwaiter().GetResult();
                // HasCopy turns true only after the copy write returns; a failure before that
                // keeps the earlier copy and its flag.
                HasCopy = true;
                return true;
            }
            catch (System.Exception exception)
            {
                _log.Error($"Could not keep a copy of the game: {exception.Message}");
                return false;
            }
        }

        /// <summary>Puts the copy back and restarts from it. False when there is none, or it cannot be read back.</summary>
        public bool Load()
        {
            if (!HasCopy) return false;
            try
            {
                // The copy is read before the saver stops, so a copy that cannot be read leaves
                // the saver running and the game untouched.
                var snapshot = _storage.ReadAsync(CopySlot, CancellationToken.None).GetAwaiter().GetResult();
                // Stopping waits out any write in flight, which would otherwise land after and
                // overwrite the restored slot.
                _saver.Stop();
                // A failure here leaves the saver stopped, so nothing more is written this session
                // even though no restart follows.
                _storage.WriteAsync(_saver.Slot, snapshot, CancellationToken.None).GetAwaiter().GetResult();
            }
            catch (System.Exception exception)
            {
                _log.Error($"Could not load the saved copy: {exception.Message}");
                return false;
            }
            // The restart runs outside the try, so an exception it throws reaches the caller
            // rather than being logged as a failed load.
            _restart();
            return true;
        }
    }
}
