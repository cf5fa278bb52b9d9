using System;
using System.Collections.Generic;
using DralaRia.Core.Logging;
using DralaRia.Persistence.Storage;
using DralaRia.Progression.Activities;
using Newtonsoft.Json;
using UnityEngine.Scripting;

namespace DralaRia.Game.Story
{
    /// <summary>The minigame votes on disk, in a slot of their own, written again on every change.
    /// Missing, the votes simply are not there; unreadable, they are not saved this session, and
    /// a corrupt slot never stops the game from starting.</summary>
    public sealed class GameVotesFile
    {
        public const string Slot = "game_votes";
        private const int FileVersion = 1;

        private readonly ISaveStorage _storage;
        private readonly GameVotes _votes;
        private readonly ILog _log;
        private bool _disabled;

        public GameVotesFile(ISaveStorage storage, GameVotes votes, ILog log)
        {
            _storage = storage;
            _votes = votes ?? throw new ArgumentNullException(nameof(votes));
            _log = log ?? NullLog.Instance;
        }

        public void Load()
        {
            try
            {
                // The slot is read synchronously.
                string text = _storage?.ReadAsync(Slot).GetAwaiter().GetResult();
                if (!string.IsNullOrEmpty(text))
                    _votes.Load(JsonConvert.DeserializeObject<VotesData>(text)?.Seats);
            }
            catch (Exception ex)
            {
                // After a failed read, this session never writes, so a corrupt slot is not
                // overwritten with empty votes.
                _disabled = true;
                _log.Warn("Could not read the minigame votes, they will not be saved this session: " + ex.Message);
            }
            // Saving is hooked up only after loading, so loading does not trigger a write of what
            // it just read.
            _votes.Changed += Save;
        }

        private void Save()
        {
            if (_disabled || _storage == null) return;
            try
            {
                var data = new VotesData { Version = FileVersion, Seats = _votes.Export() };
                // Every change writes the whole file synchronously, blocking the caller until the
                // write is done.
                _storage.WriteAsync(Slot, JsonConvert.SerializeObject(data, Formatting.Indented)).GetAwaiter().GetResult();
            }
            catch (Exception ex) { _log.Warn("Could not save the minigame votes: " + ex.Message); }
        }

        /// <summary>
        /// Preserve keeps the type and its constructor from being stripped, since Json.NET reaches
        /// them only by reflection.
        /// </summary>
        [Preserve]
        private sealed class VotesData
        {
            [JsonProperty("version")] public int Version;
            [JsonProperty("seats")] public Dictionary<string, Dictionary<string, string>> Seats;

            [Preserve]
            public VotesData() { }
        }
    }
}
