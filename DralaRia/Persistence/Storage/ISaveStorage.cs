using System.Threading;
using System.Threading.Tasks;

namespace DralaRia.Persistence.Storage
{
    /// <summary>
    /// Where the saves live, one text per slot. The platform decides what a slot is on disk;
    /// the game only names them.
    /// </summary>
    public interface ISaveStorage
    {
        Task<bool> ExistsAsync(string slot, CancellationToken cancellationToken = default);

        /// <summary>The slot's text, or null when there is no such slot.</summary>
        Task<string> ReadAsync(string slot, CancellationToken cancellationToken = default);

        /// <summary>Replaces the whole slot; a slot that does not exist yet is made.</summary>
        Task WriteAsync(string slot, string contents, CancellationToken cancellationToken = default);
    }
}
