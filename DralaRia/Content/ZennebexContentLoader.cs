using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DralaRia.MiniGames.Definitions;
using DralaRia.Persistence;

namespace DralaRia.Content
{
    /// <summary>Reads the Zennebex content the child's games draw on: texts, words, reflections and question banks.</summary>
    public static class ZennebexContentLoader
    {
        /// <summary>Reads the reading texts.</summary>
        public static ReadingTextBank LoadReadingTexts(string json)
        {
            ReadingTextsFile file = Parse<ReadingTextsFile>(json, "reading texts");
            ReadingTextBank bank = new ReadingTextBank();
            foreach (ReadingText text in file.Texts)
            {
                bank.Add(text);
            }

            return bank;
        }

        /// <summary>Reads the words the images can be shown for.</summary>
        public static WordImageBank LoadWordImages(string json)
        {
            WordImagesFile file = Parse<WordImagesFile>(json, "word images");
            WordImageBank bank = new WordImageBank();
            foreach (WordImage word in file.Words)
            {
                bank.Add(word);
            }

            return bank;
        }

        /// <summary>Reads the reflections.</summary>
        public static ReflectionBank LoadReflections(string json)
        {
            ReflectionsFile file = Parse<ReflectionsFile>(json, "reflections");
            ReflectionBank bank = new ReflectionBank();
            foreach (ReflectionSet set in file.Sets)
            {
                bank.Add(set);
            }

            return bank;
        }

        /// <summary>Reads the question banks.</summary>
        public static QuestionBank LoadQuestionBanks(string json)
        {
            // Passing null means no translation is laid over the banks.
            return LoadQuestionBanks(json, null);
        }

        /// <summary>
        ///     Reads the question banks and - when a translation is given - lays that translation
        ///     over them as it reads.
        /// </summary>
        public static QuestionBank LoadQuestionBanks(string json, string? translation)
        {
            QuestionBanksFile file = Parse<QuestionBanksFile>(json, "question banks");
            // A blank translation is treated the same as none.
            if (!string.IsNullOrWhiteSpace(translation))
            {
                // The translation is applied to the parsed file before the bank is filled, so the
                // bank only ever sees translated content.
                Translate(file, translation);
            }

            QuestionBank bank = new QuestionBank();
            foreach (string word in file.Words)
            {
                bank.AddWord(word);
            }

            foreach (BankSet set in file.Sets)
            {
                bank.Add(set);
            }

            bank.SetSkillGames(file.SkillGames);
            return bank;
        }

        // Lays a translation over the bank parsed for English: the words when it has any, the sets
        // it names by id, and the skill games' content.
        private static void Translate(QuestionBanksFile file, string translation)
        {
            JObject json;
            try
            {
                json = JObject.Parse(translation);
            }
            catch (JsonException exc)
            {
                // A json error is turned into a FormatException, the same kind every other content
                // error throws.
                throw new FormatException("The translated question banks could not be read: " + exc.Message);
            }

            // Read as the rest of the content is, replacing what English had rather than adding to it.
            JsonSerializerSettings settings = SaveSerializer.Settings;
            settings.ObjectCreationHandling = ObjectCreationHandling.Replace;
            JsonSerializer serializer = JsonSerializer.Create(settings);
            // An empty or missing words array leaves the English words in place.
            if (Field(json, "words") is JArray words && words.Count > 0)
            {
                file.Words = words.ToObject<List<string>>(serializer)!;
            }

            if (Field(json, "sets") is JArray sets)
            {
                foreach (JToken token in sets)
                {
                    BankSet? set = token.ToObject<BankSet>(serializer);
                    // Only the first set with the same id is replaced. A translated set whose id
                    // matches no English set is dropped, not added.
                    int i = file.Sets.FindIndex(s => s != null && s.Id == set?.Id);
                    if (i >= 0)
                    {
                        file.Sets[i] = set!;
                    }
                }
            }

            // Populate writes into the existing SkillGames object, so fields the translation
            // leaves out keep their English values. Nothing happens when English had no skill
            // games.
            if (Field(json, "skillGames") is JObject skillGames && file.SkillGames != null)
            {
                using (JsonReader reader = skillGames.CreateReader())
                {
                    serializer.Populate(reader, file.SkillGames);
                }
            }
        }

        // Fields are read without caring about their case.
        private static JToken? Field(JObject json, string name)
        {
            // GetValue with OrdinalIgnoreCase matches "Words", "words" or "WORDS" alike.
            return json.GetValue(name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        ///     Reads the words the games are allowed to play with: each one how it is split into
        ///     sounds, and what kind of word it is.
        /// </summary>
        public static WordList LoadWordList(string json)
        {
            WordListFile file = Parse<WordListFile>(json, "word list");
            WordList list = new WordList();
            foreach (WordEntry entry in file.Words)
            {
                // A json null element gives a null entry. Its Split and Kind are then passed on as
                // null.
                list.Add(entry?.Split, entry?.Kind);
            }

            return list;
        }

        /// <summary>Reads the words the spelling game reaches for, and the sets of words that rhyme.</summary>
        public static WordGames LoadWordGames(string json)
        {
            WordGamesFile file = Parse<WordGamesFile>(json, "word games");
            WordGames bank = new WordGames();
            // A json null for the list replaces the default empty list, so it is read as empty
            // here.
            foreach (string word in file.Words ?? new List<string>())
            {
                bank.AddWord(word);
            }

            foreach (List<string> set in file.Rhymes ?? new List<List<string>>())
            {
                bank.AddRhymes(set);
            }

            return bank;
        }

        private static T Parse<T>(string json, string what) where T : class
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                throw new FormatException("The " + what + " content is empty.");
            }

            // As in the missions loader, a json "null" literal comes back null and is reported as
            // unreadable.
            return JsonConvert.DeserializeObject<T>(json, SaveSerializer.Settings) ?? throw new FormatException("The " + what + " content could not be read.");
        }

        /// <summary>The reading texts file.</summary>
        public sealed class ReadingTextsFile
        {
            /// <summary>The schema version.</summary>
            public int Version { get; set; }

            /// <summary>Every reading text.</summary>
            public List<ReadingText> Texts { get; set; } = new List<ReadingText>();
        }

        /// <summary>The words an image can be shown for.</summary>
        public sealed class WordImagesFile
        {
            /// <summary>The schema version.</summary>
            public int Version { get; set; }

            /// <summary>Every word with its image.</summary>
            public List<WordImage> Words { get; set; } = new List<WordImage>();
        }

        /// <summary>The reflections file.</summary>
        public sealed class ReflectionsFile
        {
            /// <summary>The schema version of the reflections file.</summary>
            public int Version { get; set; }

            /// <summary>The sets of reflections.</summary>
            public List<ReflectionSet> Sets { get; set; } = new List<ReflectionSet>();
        }

        /// <summary>The question banks, with their words, their sets and the skill games' content.</summary>
        public sealed class QuestionBanksFile
        {
            /// <summary>The schema version of the question banks file.</summary>
            public int Version { get; set; }

            /// <summary>The words a question can be about.</summary>
            public List<string> Words { get; set; } = new List<string>();

            /// <summary>The questions, grouped in sets with an id each.</summary>
            public List<BankSet> Sets { get; set; } = new List<BankSet>();

            /// <summary>What the skill games play on.</summary>
            public SkillGameContent SkillGames { get; set; } = null!;
        }

        /// <summary>The words the games play with.</summary>
        public sealed class WordListFile
        {
            /// <summary>The schema version.</summary>
            public int Version { get; set; }

            /// <summary>Each word with how to split it into sounds.</summary>
            public List<WordEntry> Words { get; set; } = new List<WordEntry>();
        }

        /// <summary>One word of the list: how it is split and what kind of word it is.</summary>
        public sealed class WordEntry
        {
            /// <summary>How the word is split into sounds.</summary>
            [JsonProperty("s")]
            public string? Split { get; set; }

            /// <summary>The kind of word.</summary>
            [JsonProperty("t")]
            public string? Kind { get; set; }
        }

        /// <summary>The words the spelling game reaches for, and the sets of words that rhyme.</summary>
        public sealed class WordGamesFile
        {
            /// <summary>The schema version.</summary>
            public int Version { get; set; }

            /// <summary>The words.</summary>
            public List<string> Words { get; set; } = new List<string>();

            /// <summary>The sets of words that rhyme.</summary>
            public List<List<string>> Rhymes { get; set; } = new List<List<string>>();
        }
    }
}
