using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace DralaRia.Feedback
{
    /// <summary>
    /// One test note, as written to the notebook.
    /// </summary>
    public sealed class TestNote
    {
        [JsonProperty("when")] public DateTimeOffset When { get; set; }
        [JsonProperty("version")] public string Version { get; set; }
        [JsonProperty("language")] public string Language { get; set; }

        /// <summary>The activity's id in the catalog.</summary>
        [JsonProperty("activity")] public string ActivityId { get; set; }

        /// <summary>The engine of the game (<c>completing</c>, ...).</summary>
        [JsonProperty("game")] public string Game { get; set; }

        /// <summary>The activity's title, for the people who read the note.</summary>
        [JsonProperty("title")] public string Title { get; set; }

        /// <summary>Where it was played from.</summary>
        [JsonProperty("place")] public string Place { get; set; }

        [JsonProperty("iterations")] public int Iterations { get; set; }

        /// <summary>The ones where the student's answer was checked.</summary>
        [JsonProperty("answered")] public int Answered { get; set; }

        [JsonProperty("correct")] public int Correct { get; set; }

        /// <summary>Whether the activity reached its end or was left before.</summary>
        [JsonProperty("finished")] public bool Finished { get; set; }

        /// <summary>A grade out of ten. 0 = not rated.</summary>
        [JsonProperty("rating")] public int Rating { get; set; }

        /// <summary>What they have to tell.</summary>
        [JsonProperty("text")] public string Text { get; set; }
    }

    /// <summary>
    /// The test notebook: a JSON-lines file, one line per note, plus a
    /// readable Markdown copy. What is written is not touched afterwards,
    /// and a line left halfway through is skipped when reading back.
    /// </summary>
    public static class TestNotesFile
    {
        /// <summary>The machine-readable notebook.</summary>
        public const string JsonFile = "proves.jsonl";

        /// <summary>The readable notebook.</summary>
        public const string TextFile = "proves.md";

        /// <summary>The longest text one note may hold.</summary>
        public const int MaxTextLength = 2000;

        /// <summary>A note as a line of the machine-readable file.</summary>
        public static string ToJsonLine(TestNote note)
        {
            // A single line with no indentation, so each note is exactly one line of the file.
            return JsonConvert.SerializeObject(note, Formatting.None);
        }

        /// <summary>The note read back from a line.</summary>
        public static TestNote FromJsonLine(string line)
        {
            return JsonConvert.DeserializeObject<TestNote>(line);
        }

        /// <summary>
        /// The note as a Markdown section, with Catalan labels.
        /// </summary>
        public static string ToText(TestNote note)
        {
            var text = new System.Text.StringBuilder();
            // When is formatted in its own offset, and the offset is not printed.
            text.Append("## ").Append(note.When.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture))
                .Append(" · ").Append(note.Title).Append(" (`").Append(note.ActivityId).Append("`)\n");
            text.Append("- Versió ").Append(note.Version).Append(", idioma ").Append(note.Language)
                .Append(", motor `").Append(note.Game).Append("`, ").Append(note.Place).Append('\n');
            text.Append("- ").Append(note.Iterations.ToString(CultureInfo.InvariantCulture)).Append(" iteracions: ")
                .Append(note.Correct.ToString(CultureInfo.InvariantCulture)).Append(" bé de ")
                .Append(note.Answered.ToString(CultureInfo.InvariantCulture))
                .Append(note.Finished ? ", acabat" : ", sortit abans d'acabar").Append('\n');
            // A rating of 0 or below is printed as "cap"; nothing caps it at ten.
            text.Append("- Nota: ")
                .Append(note.Rating > 0 ? note.Rating.ToString(CultureInfo.InvariantCulture) + "/10" : "cap")
                .Append('\n');
            text.Append('\n').Append(string.IsNullOrWhiteSpace(note.Text) ? "(sense text)" : note.Text.Trim()).Append("\n\n");
            return text.ToString();
        }

        /// <summary>Appends a note to the notebook, in both documents (machine + readable).</summary>
        public static void Append(string folder, TestNote note)
        {
            Directory.CreateDirectory(folder);
            // No BOM, so appending to an existing file never puts a marker in the middle of it.
            var utf8 = new System.Text.UTF8Encoding(false);
            // The JSON is written first; a crash between the two appends leaves the Markdown copy
            // one note behind.
            File.AppendAllText(Path.Combine(folder, JsonFile), ToJsonLine(note) + "\n", utf8);
            File.AppendAllText(Path.Combine(folder, TextFile), ToText(note), utf8);
        }

        /// <summary>
        /// Reads the notebook back. A line cut in half is left out and does
        /// not break the rest; blank ones are skipped.
        /// </summary>
        public static List<TestNote> Read(string folder)
        {
            var notes = new List<TestNote>();
            var jsonPath = Path.Combine(folder, JsonFile);
            if (!File.Exists(jsonPath))
            {
                return notes;
            }
            // ReadAllLines also splits on "\r\n", so lines edited on Windows still parse.
            foreach (var line in File.ReadAllLines(jsonPath, System.Text.Encoding.UTF8))
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }
                try
                {
                    var note = FromJsonLine(line);
                    if (note != null)
                    {
                        notes.Add(note);
                    }
                }
                catch (JsonException)
                {
                    // A line left halfway through when the game stopped unexpectedly.
                }
            }
            return notes;
        }

        /// <summary>
        /// The Unity project closest above <paramref name="start"/> (what has
        /// <c>Assets/</c> and <c>ProjectSettings/</c>), looking up to eight
        /// levels, or nothing if there is none.
        /// </summary>
        public static string FindProjectFolder(string start)
        {
            try
            {
                var dir = string.IsNullOrEmpty(start) ? null : new DirectoryInfo(start);
                // Depth 0 is start itself, so at most start and its seven parents are checked.
                for (var depth = 0; dir != null && depth < 8; depth++, dir = dir.Parent)
                {
                    if (Directory.Exists(Path.Combine(dir.FullName, "Assets"))
                        && Directory.Exists(Path.Combine(dir.FullName, "ProjectSettings")))
                    {
                        return dir.FullName;
                    }
                }
            }
            catch (Exception exception)
                when (exception is IOException || exception is UnauthorizedAccessException
                    || exception is ArgumentException || exception is System.Security.SecurityException)
            {
                // The folder is not reachable.
            }
            return null;
        }

    }
}
