using System.Threading;
using System.Threading.Tasks;
using DralaRia.Core.Services;
using DralaRia.Persistence.Model;
using DralaRia.Persistence.Storage;

namespace DralaRia.Persistence
{
    /// <summary>Reads and writes whole saves in the storage's slots.</summary>
    public sealed class SaveService
    {
        private readonly ISaveStorage _storage;
        private readonly SaveSerializer _serializer;
        private readonly IClock _clock;

        public SaveService(ISaveStorage storage, SaveSerializer serializer, IClock clock)
        {
            _storage = storage;
            _serializer = serializer;
            _clock = clock;
        }

        /// <summary>
        /// The slot's save, or a new one when the slot was never written. A slot that cannot be
        /// read fails rather than coming back new, so the caller can keep from writing over it.
        /// </summary>
        public async Task<SaveGame> LoadOrCreateAsync(string slot, CancellationToken ct = default)
        {
            var text = await _storage.ReadAsync(slot, ct).ConfigureAwait(false);
            return text == null ? new SaveGame() : _serializer.Deserialize(text);
        }

        /// <summary>
        /// The save is turned into text before this returns, so changes made to it while the write
        /// is under way are not part of it. A failure comes back in the task.
        /// </summary>
        public async Task SaveAsync(string slot, SaveGame save, CancellationToken ct = default)
        {
            var text = _serializer.Serialize(save, _clock.UtcNow);
            await _storage.WriteAsync(slot, text, ct).ConfigureAwait(false);
        }
    }
}
