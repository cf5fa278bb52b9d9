/*
 * Keeps question sets by id, memory words and the skill games' content, refusing any entry that
 * breaks its rules with a FormatException. Add checks every question of a set before storing it,
 * so a set that fails anywhere is not kept at all. Its level-gap check runs only after every
 * question's level has been gathered. Colours go through TryParseColor, which callers can also use
 * to turn a checked colour into its int. SetSkillGames leaves the content's rules to its own
 * Validate and keeps the content only when that returns.
 */
using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Definitions
{
    /// <summary>One question with its right answer and the wrong ones.</summary>
    public sealed class BankItem
    {
        /// <summary>1 is the easiest; a set needs questions at every level up to its highest.</summary>
        public int Level { get; set; } = 1;
        public string Prompt { get; set; }
        /// <summary>
        /// Add needs at least two distinct, non-blank entries here, none equal to Answer under
        /// case-sensitive comparison.
        /// </summary>
        public List<string> Wrong { get; set; } = new List<string>();

        /// <summary>Colours written as #RRGGBB.</summary>
        public List<string> Colors { get; set; } = new List<string>();

        /// <summary>Other spellings accepted as the answer.</summary>
        public List<string> Accept { get; set; } = new List<string>();
        /// <summary>
        /// Required by Add, and compared against each wrong answer with exact, case-sensitive
        /// string equality.
        /// </summary>
        public string Answer { get; set; }

        public string Show { get; set; }

        public string Study { get; set; }

        public bool Tied { get; set; }

        public bool Fact { get; set; }

        public string Why { get; set; }

        public string Stripes { get; set; }

        public bool Choose { get; set; }
    }

    public sealed class BankSet
    {
        public string Id { get; set; }

        /// <summary>Whether an answer without the right accents counts as wrong.</summary>
        public bool StrictAccents { get; set; }
        public List<BankItem> Items { get; set; } = new List<BankItem>();

        /// <summary>The highest level among the set's questions, at least 1.</summary>
        public int Levels
        {
            get
            {
                // Starts at 1, so a set with no questions, or only level-1 ones, still reports one
                // level.
                int levels = 1;
                foreach (BankItem item in Items)
                {
                    levels = Math.Max(levels, item.Level);
                }
                return levels;
            }
        }
    }

    /// <summary>The question sets, keyed by their id and checked as they are added.</summary>
    public sealed class QuestionBank
    {
        /// <summary>
        /// Ordinal comparer: ids that differ only in case are separate sets.
        /// </summary>
        private readonly Dictionary<string, BankSet> _sets = new Dictionary<string, BankSet>(StringComparer.Ordinal);
        /// <summary>
        /// A list, so AddWord's duplicate check is an exact, case-sensitive scan of every word
        /// added so far.
        /// </summary>
        private readonly List<string> _words = new List<string>();

        public IReadOnlyCollection<BankSet> Sets => _sets.Values;

        /// <summary>The memory words, each listed once.</summary>
        public IReadOnlyList<string> Words => _words;

        public bool TryGet(string id, out BankSet set)
        {
            // A null id is looked up as the empty string, which Add never stores, so the call
            // returns false instead of throwing.
            return _sets.TryGetValue(id ?? string.Empty, out set);
        }

        public SkillGameContent SkillGames { get; private set; }

        /// <summary>Checks the skill games' content and keeps it; null leaves the current content.</summary>
        public void SetSkillGames(SkillGameContent content)
        {
            if (content == null)
            {
                return;
            }
            // Validate throws on the first unmet rule, leaving the earlier SkillGames in place.
            content.Validate();
            SkillGames = content;
        }

        public void AddWord(string word)
        {
            if (string.IsNullOrWhiteSpace(word))
            {
                throw new FormatException("A memory word is empty.");
            }
            if (_words.Contains(word))
            {
                throw new FormatException("Memory word '" + word + "' is listed twice.");
            }
            _words.Add(word);
        }

        public void Add(BankSet set)
        {
            if (set == null || string.IsNullOrWhiteSpace(set.Id))
            {
                throw new FormatException("A question set needs an id.");
            }
            if (_sets.ContainsKey(set.Id))
            {
                throw new FormatException("Question set '" + set.Id + "' is listed twice.");
            }
            if (set.Items == null || set.Items.Count == 0)
            {
                throw new FormatException("Question set '" + set.Id + "' has no questions.");
            }
            // Gathers every level seen, for the gap check after the loop.
            HashSet<int> levels = new HashSet<int>();
            foreach (BankItem item in set.Items)
            {
                if (item == null || string.IsNullOrWhiteSpace(item.Prompt) || string.IsNullOrWhiteSpace(item.Answer))
                {
                    throw new FormatException("Question set '" + set.Id + "' has a question without its text or answer.");
                }
                if (item.Level < 1)
                {
                    throw new FormatException("Question set '" + set.Id + "': '" + item.Prompt + "' needs a level of 1 or more.");
                }
                HashSet<string> options = new HashSet<string>();
                // A null list is read as empty, which then fails the two-wrong-answers rule below.
                foreach (string wrong in item.Wrong ?? new List<string>())
                {
                    // Blank entries and copies of the right answer are left out of the set here
                    // rather than refused on the spot.
                    if (!string.IsNullOrWhiteSpace(wrong) && wrong != item.Answer)
                    {
                        options.Add(wrong);
                    }
                }
                if (options.Count < 2)
                {
                    throw new FormatException(string.Format(
                        "Question set '{0}': '{1}' needs at least two wrong answers, all different from the right one.",
                        set.Id, item.Prompt));
                }
                // The set is smaller than the list when a wrong answer repeats, and also when a
                // blank one or one equal to the answer was left out above, so all of these end
                // here. For example, Wrong {"a", "a", "b"} gives options {"a", "b"}: 2 against 3.
                if (options.Count != item.Wrong.Count)
                {
                    throw new FormatException("Question set '" + set.Id + "': '" + item.Prompt + "' repeats an answer.");
                }
                foreach (string color in item.Colors ?? new List<string>())
                {
                    if (!TryParseColor(color, out int parsed))
                    {
                        throw new FormatException(string.Format(
                            "Question set '{0}': '{1}' is not a colour like #FF8800.", set.Id, color));
                    }
                }
                levels.Add(item.Level);
            }
            // Levels must run from 1 to the highest without a gap. Levels {1, 3} give Levels 3,
            // level 2 is missing, and the set is refused.
            for (int level = 1; level <= set.Levels; level++)
            {
                if (!levels.Contains(level))
                {
                    throw new FormatException(string.Format(
                        "Question set '{0}' has no questions at level {1}.", set.Id, level));
                }
            }
            // Reached only after every question passed, so a refused set leaves the bank
            // unchanged.
            _sets.Add(set.Id, set);
        }

        /// <summary>Reads a colour written as #RRGGBB into an int.</summary>
        public static bool TryParseColor(string text, out int color)
        {
            // Set first because the short-circuit may skip TryParse; on any failure the result is
            // 0.
            color = 0;
            // Exactly seven characters starting with '#', with the six after it read as hex:
            // "#FF8800" gives 0xFF8800, which is 16746496.
            return text != null && text.Length == 7 && text[0] == '#'
                && int.TryParse(text.Substring(1), System.Globalization.NumberStyles.HexNumber,
                    System.Globalization.CultureInfo.InvariantCulture, out color);
        }
    }
}
