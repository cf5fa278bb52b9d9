using System;
using System.IO;

namespace DralaRia.Online.Account
{
    /// <summary>
    /// Keeps the session between runs in a small file of its own, written to a temporary file
    /// first so power lost mid-write cannot leave half a token behind.
    /// </summary>
    public sealed class FileDeviceTokenStore : IDeviceTokenStore
    {
        public const string FileName = "session.txt";

        readonly string _path;

        /// <summary>Keep the session inside this folder — the player's own data folder, in practice.</summary>
        public FileDeviceTokenStore(string folder) => _path = Path.Combine(folder, FileName);

        public string Load()
        {
            try
            {
                // Trimmed so a newline added by hand does not become part of the token.
                return File.Exists(_path) ? File.ReadAllText(_path).Trim() : null;
            }
            catch (IOException)
            {
                return null; // Unreadable is the same as absent: sign in again.
            }
        }

        public void Save(string refreshToken)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));

            string temp = _path + ".tmp";
            // A null token is written as an empty file, which Load reads back as an empty string,
            // not null.
            File.WriteAllText(temp, refreshToken ?? string.Empty);
            // File.Move throws when the target exists, so the old file is deleted first. For a
            // moment between the two steps only the temporary file holds the token.
            if (File.Exists(_path)) File.Delete(_path);
            File.Move(temp, _path);
        }

        public void Clear()
        {
            if (File.Exists(_path)) File.Delete(_path);
        }
    }
}
