using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace DralaRia.Persistence.Storage
{
    /// <summary>
    /// Keeps each slot as a file of its own, <c>&lt;slot&gt;.json</c>, inside one folder - the
    /// player's own data folder, in practice. Writes go to a temporary file first, so power lost
    /// mid-write never leaves half a save behind.
    /// </summary>
    public sealed class FileSaveStorage : ISaveStorage
    {
        private readonly string _folder;

        /// <summary>The folder is made on the first write.</summary>
        public FileSaveStorage(string folder) => _folder = folder;

        public Task<bool> ExistsAsync(string slot, CancellationToken cancellationToken = default) =>
            Task.FromResult(File.Exists(PathOf(slot)));

        public async Task<string> ReadAsync(string slot, CancellationToken cancellationToken = default)
        {
            var path = PathOf(slot);
            // A slot never written reads as null; the caller decides what a missing slot means.
            if (!File.Exists(path)) return null;
            return await File.ReadAllTextAsync(path, cancellationToken).ConfigureAwait(false);
        }

        public async Task WriteAsync(string slot, string contents, CancellationToken cancellationToken = default)
        {
            Directory.CreateDirectory(_folder);
            var path = PathOf(slot);
            var temp = path + ".tmp";
            // A crash here leaves only the .tmp file; the previous slot is untouched.
            await File.WriteAllTextAsync(temp, contents ?? string.Empty, cancellationToken).ConfigureAwait(false);
            if (!File.Exists(path))
            {
                File.Move(temp, path);
                return;
            }
            try
            {
                // The third argument is null, so no backup copy is kept.
                File.Replace(temp, path, null);
            }
            catch (Exception exception) when (exception is PlatformNotSupportedException
                || exception is NotSupportedException
                || exception is IOException)
            {
                // This fallback has a brief gap with no slot; a crash in between leaves only the
                // .tmp file.
                File.Delete(path);
                File.Move(temp, path);
            }
        }

        private string PathOf(string slot) => Path.Combine(_folder, slot + ".json");
    }
}
