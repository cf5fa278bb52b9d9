using System.Threading;
using System.Threading.Tasks;
using DralaRia.Persistence.Storage;

namespace DralaRia.Game.Story
{
    /// <summary>Saves and resumes are the same on every platform: Wrap hands back the storage it
    /// is given, so where the bytes live stays the platform's business. An instance only forwards
    /// to the storage it holds.</summary>
    public sealed class BrowserSaveStorage : ISaveStorage
    {
        private readonly ISaveStorage _inner;

        /// <summary>
        /// Wrap never calls this constructor, so Wrap never creates an instance.
        /// </summary>
        private BrowserSaveStorage(ISaveStorage inner) { _inner = inner; }

        /// <summary>One place decides, so nothing downstream has to know any platform exists.</summary>
        public static ISaveStorage Wrap(ISaveStorage storage) => storage;

        public Task<bool> ExistsAsync(string slot, CancellationToken cancellationToken = default) =>
            _inner.ExistsAsync(slot, cancellationToken);

        public Task<string> ReadAsync(string slot, CancellationToken cancellationToken = default) =>
            _inner.ReadAsync(slot, cancellationToken);

        public async Task WriteAsync(string slot, string contents, CancellationToken cancellationToken = default)
        {
            await _inner.WriteAsync(slot, contents, cancellationToken);
            // Persist runs only after the inner write has completed. If the write throws, Persist
            // is not reached.
            Persist();
        }

        /// <summary>For a caller about to navigate away; there is nothing left to flush.</summary>
        public static void PersistNow() => Persist();

        /// <summary>
        /// This is empty, so PersistNow and the work after each write have no effect.
        /// </summary>
        private static void Persist()
        {
        }
    }
}
