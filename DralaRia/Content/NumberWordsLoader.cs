using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Definitions;
using DralaRia.Persistence;
using Newtonsoft.Json;

namespace DralaRia.Content
{
    /// <summary>Reads the number words the mini-games spell numbers with.</summary>
    public static class NumberWordsLoader
    {
        /// <summary>The shape of the content file.</summary>
        public sealed class NumberWordsFile
        {
            /// <summary>Gets the version of the file.</summary>
            public int Version { get; set; }

            /// <summary>Gets the code numbers spell with.</summary>
            public List<CodeDigit> Code { get; set; } = new List<CodeDigit>();

            /// <summary>Gets one word per number.</summary>
            public List<NumberWord> Words { get; set; } = new List<NumberWord>();

            /// <summary>Gets the words for the leading-zero pairs.</summary>
            public List<PairWord> LeadingZero { get; set; } = new List<PairWord>();
        }

        /// <summary>Reads the number words content, and refuses one that is not whole.</summary>
        public static NumberWords Load(string json)
        {
            // A blank string is refused before parsing.
            if (string.IsNullOrWhiteSpace(json)) throw new FormatException("The number words content is empty.");
            // Uses the save serializer's settings. JSON text "null" is refused.
            NumberWordsFile file = JsonConvert.DeserializeObject<NumberWordsFile>(json, SaveSerializer.Settings)
                                   ?? throw new FormatException("The number words content could not be read.");
            var words = new NumberWords();
            // The code digits are added before the words and the pairs.
            foreach (CodeDigit digit in file.Code) words.AddCode(digit);
            foreach (NumberWord entry in file.Words) words.Add(entry);
            foreach (PairWord pair in file.LeadingZero) words.Add(pair);
            // Completeness is judged only after everything is added, so the entries may appear in
            // any order within their lists.
            if (!words.IsComplete)
                throw new FormatException("The number words need the whole code, a word for each number 0-100 and for each pair 00-09.");
            return words;
        }
    }
}
