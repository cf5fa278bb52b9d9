using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DralaRia.Content
{
    /// <summary>One language the game is sold in.</summary>
    public sealed class GameLanguage
    {
        /// <summary>Gets the language code.</summary>
        public string Code { get; set; }

        /// <summary>Gets the language as it reads, in itself.</summary>
        public string Name { get; set; }

        /// <summary>Gets the same name in Spanish.</summary>
        public string Spanish { get; set; }

        /// <summary>Gets the script the language is written in.</summary>
        public string Script { get; set; }

        /// <summary>Gets whether it reads from the right.</summary>
        public bool Rtl { get; set; }

        /// <summary>Gets whether the language is ready to be played in.</summary>
        public bool Ready { get; set; }

        /// <summary>Gets whether the game's font can draw it: Latin or Cyrillic script.</summary>
        public bool FontCanWrite => Script == "latin" || Script == "cyrillic";
    }

    /// <summary>What the game's own content names as a language.</summary>
    public sealed class LanguageList
    {
        /// <summary>The language the game starts in, ships with, and falls back to.</summary>
        public const string Default = "es";

        /// <summary>
        /// Kept in file order, which All exposes as the listing order.
        /// </summary>
        private readonly List<GameLanguage> _all = new List<GameLanguage>();

        /// <summary>Gets every language the game knows of, ready or not, in the order they are listed.</summary>
        public IReadOnlyList<GameLanguage> All => _all;

        /// <summary>Adds one entry, after checking it.</summary>
        public void Add(GameLanguage language)
        {
            // Only code and name are required; Script, Spanish and the flags may be left out.
            if (language == null || string.IsNullOrWhiteSpace(language.Code) || string.IsNullOrWhiteSpace(language.Name))
                throw new FormatException("A language needs a code and a name.");
            // Uses the case-insensitive Find, so "ES" after "es" counts as a duplicate.
            if (Find(language.Code) != null) throw new FormatException("The language '" + language.Code + "' is listed twice.");
            _all.Add(language);
        }

        /// <summary>Gets the entry for a code, case-insensitively, or none.</summary>
        public GameLanguage Find(string code)
        {
            // A null or empty code finds nothing, rather than matching an entry.
            if (string.IsNullOrEmpty(code)) return null;
            foreach (GameLanguage language in _all)
                if (string.Equals(language.Code, code, StringComparison.OrdinalIgnoreCase)) return language;
            return null;
        }

        /// <summary>Gets the language a request of the player's plays in: its own if ready, else the default.</summary>
        public string Playable(string code)
        {
            GameLanguage language = Find(code);
            // Returns the listed code's own casing, so a request for "EN" yields "en". An unknown
            // or unready language falls back to "es".
            return language != null && language.Ready ? language.Code : Default;
        }

        /// <summary>Reads the languages content.</summary>
        public static LanguageList Load(string json)
        {
            LanguagesFile file = JsonConvert.DeserializeObject<LanguagesFile>(json)
                                 ?? throw new FormatException("The languages content is empty.");
            var list = new LanguageList();
            foreach (GameLanguage language in file.Languages ?? new List<GameLanguage>()) list.Add(language);
            // "es" must be listed, because Playable falls back to it.
            if (list.Find(Default) == null) throw new FormatException("The languages content has no 'es'.");
            // The default is always playable, whatever "ready" the file gave it.
            list.Find(Default).Ready = true;
            return list;
        }

        private sealed class LanguagesFile
        {
            public int Version { get; set; }
            public List<GameLanguage> Languages { get; set; }
        }
    }
}
