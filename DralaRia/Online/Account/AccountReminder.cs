using System;
using System.IO;
using Newtonsoft.Json;

namespace DralaRia.Online.Account
{
    /// <summary>The small file that remembers where the ask is up to and whether it was done.</summary>
    public sealed class AccountState
    {
        /// <summary>Time spent with a character, summed across runs. Never reset.</summary>
        public double PlayedSeconds { get; set; }

        /// <summary>
        /// The threshold for the next ask, set ahead of time rather than derived from
        /// <see cref="PlayedSeconds"/>, and kept in this file so it carries over between runs.
        /// </summary>
        public double AskAtSeconds { get; set; }

        /// <summary>Address asked about or waiting for a link.</summary>
        public string SentTo { get; set; }

        /// <summary>True once a link has been opened and the device is an account.</summary>
        public bool Claimed { get; set; }
    }

    /// <summary>
    /// Decides when it is time to ask a child for an email, and holds off once they have said
    /// no.
    ///
    /// No sleeping, no UI and no timer — the game schedules calls to <see cref="Tick"/> and
    /// reads <see cref="Due"/>, and the tests drive it directly.
    /// </summary>
    public sealed class AccountReminder
    {
        /// <summary>The state file, next to the player's save.</summary>
        public const string FileName = "account.json";

        readonly OnlineSettings _settings;
        readonly string _path;

        /// <param name="folder">Where to keep the file. Null keeps everything in memory — used by tests.</param>
        public AccountReminder(OnlineSettings settings, string folder)
        {
            // A null settings object falls back to the defaults: 15 minutes to the first ask, 30
            // between asks.
            _settings = settings ?? new OnlineSettings();
            _path = folder != null ? Path.Combine(folder, FileName) : null;
            // A missing or damaged file gives a fresh state with zero play time.
            State = Read(_path);

            // A fresh or damaged state has no threshold yet, so the first ask is set from
            // settings: 15 minutes gives 900 seconds.
            if (State.AskAtSeconds <= 0) State.AskAtSeconds = _settings.AskEmailAfterMinutes * 60d;
        }

        public AccountState State { get; }

        /// <summary>Time played in this run only.</summary>
        public double RunSeconds { get; private set; }

        /// <summary>Whether the ask should be shown now.</summary>
        public bool Due
        {
            get
            {
                // Both the lifetime total and this run must pass the mark, so a returning player
                // is not asked the moment the game opens. With the defaults, the ask shows only
                // after 15 minutes in the current run, even when the total is already past.
                return !State.Claimed
                    && State.PlayedSeconds >= State.AskAtSeconds
                    && RunSeconds >= _settings.AskEmailAfterMinutes * 60d;
            }
        }

        /// <summary>Add play time the game has just watched go by.</summary>
        public void Tick(double seconds)
        {
            // Ignores zero, negative, infinite and NaN time, so one bad frame delta cannot push or
            // poison the totals.
            if (seconds <= 0 || double.IsInfinity(seconds) || double.IsNaN(seconds)) return;
            State.PlayedSeconds += seconds;
            RunSeconds += seconds;
        }

        /// <summary>
        /// "Not today": push the next ask out by <see cref="OnlineSettings.AskAgainAfterMinutes"/>
        /// of play, and save.
        /// </summary>
        public void Postpone()
        {
            // Counted from the play time so far, not from the old threshold: at 2000 s played with
            // 30 minutes, the next ask is at 3800 s.
            State.AskAtSeconds = State.PlayedSeconds + _settings.AskAgainAfterMinutes * 60d;
            Save();
        }

        /// <summary>We have asked about a real address.</summary>
        public void Sent(string sentTo)
        {
            State.SentTo = sentTo;
            // Postpone also saves, so the address is written down with the new threshold.
            Postpone(); // Until a link is opened, the ask may come back later.
        }

        /// <summary>A link has been opened: the device is now an account, and asking again would be odd.</summary>
        public void MarkClaimed()
        {
            // Already claimed means nothing changes, so no write is needed.
            if (State.Claimed) return;
            State.Claimed = true;
            Save();
        }

        /// <summary>Write the state down. No-op when there is no folder to write to.</summary>
        public void Save()
        {
            if (_path == null) return;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                // On an IOException the state is still held in memory, so nothing is lost this
                // run.
                File.WriteAllText(_path, JsonConvert.SerializeObject(State, Formatting.Indented));
            }
            catch (IOException) { /* try again on the next save */ }
        }

        static AccountState Read(string path)
        {
            try
            {
                if (path != null && File.Exists(path))
                {
                    // A file holding just "null" deserialises to null, which is treated like a
                    // missing file.
                    return JsonConvert.DeserializeObject<AccountState>(File.ReadAllText(path))
                           ?? new AccountState();
                }
            }
            catch (Exception e) when (e is IOException || e is JsonException)
            {
                // An unreadable or damaged file: start clean rather than not ask at all.
            }

            return new AccountState();
        }
    }
}
