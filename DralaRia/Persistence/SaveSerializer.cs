using System;
using System.Collections.Generic;
using DralaRia.Persistence.Migrations;
using DralaRia.Persistence.Model;
using Newtonsoft.Json;

namespace DralaRia.Persistence
{
    /// <summary>
    /// Turns a save into text and back. The text carries the version it was written as and when.
    /// </summary>
    public sealed class SaveSerializer
    {
        private readonly int _version;

        /// <summary>
        /// The JSON settings saves are written and read with; the content loaders read with them
        /// too. A new instance on every call, so a loader that changes what it gets changes it
        /// for itself alone.
        /// </summary>
        public static JsonSerializerSettings Settings => new JsonSerializerSettings
        {
            // A value not written keeps the default the model starts with.
            NullValueHandling = NullValueHandling.Ignore,
            Formatting = Formatting.Indented,
        };

        /// <param name="migrations">The steps up to <paramref name="version"/> for older saves; null when there are none, as there are none yet.</param>
        /// <param name="version">The version every save is written as.</param>
        public SaveSerializer(IEnumerable<ISaveMigration> migrations, int version)
        {
            _version = version;
        }

        public string Serialize(SaveGame save, DateTime savedAtUtc) =>
            JsonConvert.SerializeObject(new SaveFile { Version = _version, SavedAtUtc = savedAtUtc, Game = save }, Settings);

        /// <summary>Text that is not a save throws, a FormatException when it holds no game at all.</summary>
        public SaveGame Deserialize(string text)
        {
            var file = JsonConvert.DeserializeObject<SaveFile>(text, Settings);
            return file?.Game ?? throw new FormatException("The save holds no game.");
        }

        private sealed class SaveFile
        {
            public int Version { get; set; }
            public DateTime SavedAtUtc { get; set; }
            public SaveGame Game { get; set; }
        }
    }
}
