/*
 * Each public Load method sends its JSON to Parse with a short label for error messages, then
 * hands every entry of the resulting envelope, in file order, to the Add method of a fresh
 * catalogue and returns that catalogue. LoadMissions builds no catalogue: it runs its own checks
 * over the parsed list and returns that same list. LoadFirstNames adds one check of its own before
 * filling its list. The methods share no state, so they can be called in any order and each call
 * reads its input afresh.
 */
using System;
using System.Collections.Generic;
using DralaRia.Dialogue.Definitions;
using DralaRia.Dialogue.Runtime;
using DralaRia.Learning.Skills;
using DralaRia.MiniGames.Definitions;
using DralaRia.Missions.Definitions;
using DralaRia.Persistence;
using DralaRia.Progression.Appearance;
using DralaRia.Progression.Cosmetics;
using DralaRia.Progression.Onboarding;
using Newtonsoft.Json;

namespace DralaRia.Content
{
    /// <summary>
    /// Reads data/content/*.json into the run-time catalogues.
    ///
    /// Every content file is a small envelope - { "version": n, "missions": [ ... ] }.
    /// An empty or unreadable file raises a FormatException.
    ///
    /// Missions are checked at load time: each needs an id, no id may be reused, and
    /// each needs at least one objective.
    /// </summary>
    public static class ContentLoader
    {
        /// <summary>The shape of data/content/missions.json.</summary>
        public sealed class MissionsFile
        {
            public int Version { get; set; }
            /// <summary>
            /// Starting as an empty list means a file with no missions key yields zero missions and
            /// passes every check in LoadMissions.
            /// </summary>
            public List<MissionDefinition> Missions { get; set; } = new List<MissionDefinition>();
        }

        /// <summary>The shape of data/content/skills.json.</summary>
        public sealed class SkillsFile
        {
            public int Version { get; set; }
            public List<DisciplineDefinition> Disciplines { get; set; } = new List<DisciplineDefinition>();
        }

        /// <summary>The shape of data/content/dialogues.json.</summary>
        public sealed class DialoguesFile
        {
            public int Version { get; set; }
            public List<DialogueDefinition> Dialogues { get; set; } = new List<DialogueDefinition>();
        }

        /// <summary>The shape of data/content/activities.json.</summary>
        public sealed class ActivitiesFile
        {
            public int Version { get; set; }
            public List<ActivityDefinition> Activities { get; set; } = new List<ActivityDefinition>();
        }

        /// <summary>The shape of data/content/words.json.</summary>
        public sealed class WordsFile
        {
            public int Version { get; set; }
            public List<QuizWord> Words { get; set; } = new List<QuizWord>();
        }

        /// <summary>
        /// The envelope LoadCosmetics reads; like the others, the list starts empty, so an omitted
        /// key gives an empty catalogue.
        /// </summary>
        public sealed class CosmeticsFile
        {
            public int Version { get; set; }
            public List<CosmeticDefinition> Cosmetics { get; set; } = new List<CosmeticDefinition>();
        }

        /// <summary>
        /// The envelope LoadAppearance reads, holding its categories.
        /// </summary>
        public sealed class AppearanceFile
        {
            public int Version { get; set; }
            public List<AppearanceCategory> Categories { get; set; } = new List<AppearanceCategory>();
        }

        /// <summary>
        /// The envelope LoadFirstNames reads; names and suggestions are two separate lists, and
        /// either may be empty on its own.
        /// </summary>
        public sealed class NamesFile
        {
            public int Version { get; set; }
            public List<string> Names { get; set; } = new List<string>();
            public List<string> Suggestions { get; set; } = new List<string>();
        }

        /// <summary>The first names and the suggestions on the naming screen.</summary>
        public static FirstNameList LoadFirstNames(string json)
        {
            var file = Parse<NamesFile>(json, "names");
            // Only both lists empty is rejected: names [] with suggestions ["Ana"] passes, as does
            // the reverse.
            if (file.Names.Count == 0 && file.Suggestions.Count == 0)
            {
                throw new FormatException("The names content has no names.");
            }

            var list = new FirstNameList();
            // Names go in before suggestions, each list in file order.
            foreach (var name in file.Names) { list.Add(name); }
            foreach (var suggestion in file.Suggestions) { list.AddSuggestion(suggestion); }

            return list;
        }

        public static AppearanceCatalog LoadAppearance(string json)
        {
            var file = Parse<AppearanceFile>(json, "appearance");
            var catalog = new AppearanceCatalog();
            foreach (var category in file.Categories)
            {
                catalog.Add(category);
            }

            return catalog;
        }

        public static CosmeticCatalog LoadCosmetics(string json)
        {
            var file = Parse<CosmeticsFile>(json, "cosmetics");
            var catalog = new CosmeticCatalog();
            foreach (var cosmetic in file.Cosmetics)
            {
                catalog.Add(cosmetic);
            }

            return catalog;
        }

        public static DialogueCatalog LoadDialogues(string json)
        {
            var file = Parse<DialoguesFile>(json, "dialogues");
            var catalog = new DialogueCatalog();
            foreach (var dialogue in file.Dialogues)
            {
                catalog.Add(dialogue);
            }

            return catalog;
        }

        public static ActivityCatalog LoadActivities(string json)
        {
            var file = Parse<ActivitiesFile>(json, "activities");
            var catalog = new ActivityCatalog();
            foreach (var activity in file.Activities)
            {
                catalog.Add(activity);
            }

            return catalog;
        }

        public static WordBank LoadWords(string json)
        {
            var file = Parse<WordsFile>(json, "words");
            var bank = new WordBank();
            foreach (var word in file.Words)
            {
                bank.Add(word);
            }

            return bank;
        }

        public static List<MissionDefinition> LoadMissions(string json)
        {
            // Missions are checked in file order and the first broken rule throws, so nothing is
            // returned for a file with any bad mission.
            var file = Parse<MissionsFile>(json, "missions");

            // The default string comparer is ordinal and case-sensitive, so ids "m1" and "M1"
            // count as different.
            var seen = new HashSet<string>();
            foreach (var mission in file.Missions)
            {
                // The id check comes before the duplicate check, so an empty id is reported as
                // missing rather than added to seen.
                if (string.IsNullOrEmpty(mission.Id))
                {
                    throw new FormatException("A mission has no id.");
                }

                // HashSet.Add returns false when the id is already present: with ids a, b, a the
                // third mission throws.
                if (!seen.Add(mission.Id))
                {
                    throw new FormatException("Duplicate mission id '" + mission.Id + "'.");
                }

                if (mission.Objectives.Count == 0)
                {
                    throw new FormatException("Mission '" + mission.Id + "' has no objectives.");
                }
            }

            // The list returned is the one built by the deserializer, not a copy.
            return file.Missions;
        }

        public static SkillCatalog LoadSkillCatalog(string json)
        {
            var file = Parse<SkillsFile>(json, "skills");
            var catalog = new SkillCatalog();
            foreach (var discipline in file.Disciplines)
            {
                catalog.AddDiscipline(discipline);
            }

            return catalog;
        }

        /// <summary>
        /// Shared by every Load method here; what names the content in both error messages, so
        /// Parse(json, "words") on blank input fails with "The words content is empty."
        /// </summary>
        private static T Parse<T>(string json, string what) where T : class
        {
            // Null, empty and all-whitespace input are refused before the deserializer sees them.
            if (string.IsNullOrWhiteSpace(json))
            {
                throw new FormatException("The " + what + " content is empty.");
            }

            var file = JsonConvert.DeserializeObject<T>(json, SaveSerializer.Settings);
            // Input that deserializes to nothing, such as the JSON literal null, still gets a
            // FormatException rather than reaching the callers as null.
            if (file == null)
            {
                throw new FormatException("The " + what + " content could not be read.");
            }

            return file;
        }
    }
}
