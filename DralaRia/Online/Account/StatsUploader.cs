using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DralaRia.Online.Contracts;

namespace DralaRia.Online.Account
{
    /// <summary>
    /// Sends the minigame snapshot and the play-time ping up, keeping the install token they
    /// need.
    ///
    /// Kept apart from <see cref="ZenvovanBackendClient"/> so it is testable on its own.
    /// </summary>
    public sealed class StatsUploader
    {
        public const string FileName = "stats.txt";

        readonly ZenvovanBackendClient _client;
        readonly string _path;
        string _token;
        /// <summary>
        /// Kept only in memory, so after a restart the same snapshot is sent once more.
        /// </summary>
        string _lastSent;

        /// <param name="folder">Where to keep the install token. Null keeps it in memory — used by tests.</param>
        public StatsUploader(ZenvovanBackendClient client, string folder)
        {
            _client = client ?? throw new System.ArgumentNullException(nameof(client));
            _path = folder != null ? Path.Combine(folder, FileName) : null;
            _token = Read(_path);
        }

        /// <summary>True when there is nothing left to send, including when the server refused the snapshot for good.</summary>
        public async Task<bool> UploadAsync(string snapshotJson, CancellationToken ct = default)
        {
            // An empty snapshot, or one identical to the last accepted or refused one, counts as
            // already sent.
            if (string.IsNullOrEmpty(snapshotJson) || snapshotJson == _lastSent) return true;

            // At most one new install per call: a 401 drops the token, and the second pass fetches
            // a fresh one.
            for (int attempt = 0; attempt < 2; attempt++) // Once more if our install token has been given back.
            {
                if (string.IsNullOrEmpty(_token))
                {
                    OnlineResult<StatsInstallResponse> install = await _client.NewStatsInstallAsync(ct).ConfigureAwait(false);
                    // Without a token nothing can be sent; false lets the caller try again later.
                    if (!install.Ok || string.IsNullOrEmpty(install.Value?.InstallToken)) return false;
                    _token = install.Value.InstallToken;
                    // Stored before it is used, so the same install continues even if this upload
                    // fails.
                    Write(_path, _token);
                }

                OnlineResult<object> result = await _client.UploadMinigameStatsAsync(_token, snapshotJson, ct).ConfigureAwait(false);
                if (result.Ok)
                {
                    _lastSent = snapshotJson;
                    return true;
                }

                // 400 and 413 mean the server will not take this content, so resending the same
                // snapshot is pointless.
                if (result.Status == 400 || result.Status == 413)
                {
                    // The server will never take this snapshot, so it is not sent again.
                    _lastSent = snapshotJson;
                    return true;
                }

                // Other failures keep the token and report false, for a later retry.
                if (result.Status != 401) return false;

                // A 401 means the token was refused; clearing it makes the next pass fetch a new
                // one.
                _token = null;
            }

            return false;
        }

        public async Task<bool> PingAsync(string platform, string gameVersion, int minutes, CancellationToken ct = default)
        {
            // Same token handling as UploadAsync: a single retry with a new install after a 401.
            // There is no duplicate check here.
            for (int attempt = 0; attempt < 2; attempt++)
            {
                if (string.IsNullOrEmpty(_token))
                {
                    OnlineResult<StatsInstallResponse> install = await _client.NewStatsInstallAsync(ct).ConfigureAwait(false);
                    if (!install.Ok || string.IsNullOrEmpty(install.Value?.InstallToken)) return false;
                    _token = install.Value.InstallToken;
                    Write(_path, _token);
                }

                OnlineResult<object> result = await _client.PingStatsAsync(_token, platform, gameVersion, minutes, ct).ConfigureAwait(false);
                if (result.Ok) return true;
                if (result.Status != 401) return false;

                _token = null;
            }

            return false;
        }

        static string Read(string path)
        {
            // A token that cannot be read counts as none, and a new install is fetched when one is
            // needed.
            try { return path != null && File.Exists(path) ? File.ReadAllText(path).Trim() : null; }
            catch (IOException) { return null; }
        }

        static void Write(string path, string token)
        {
            if (path == null) return;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, token);
            }
            catch (IOException) { /* A new token is fetched next run; nothing else is affected. */ }
        }
    }
}
