using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DralaRia.Progression.Onboarding
{
    /// <summary>
    /// The rules for a child's two names: the real name, and the character name that others see.
    ///
    /// Both are checked here and nowhere else, so the rule is the same wherever a name is
    /// entered. A character name may hold only letters, digits, underscores and hyphens. It
    /// needs at least one digit and two letters, and it must not be taken already.
    /// </summary>
    public static class NameRules
    {
        /// <summary>
        /// A real name counts letters against RealMin but its whole length, signs included, against
        /// RealMax.
        /// </summary>
        public const int RealMin = 2;
        public const int RealMax = 30;

        public const int CharacterMin = 3;
        public const int CharacterMax = 16;

        /// <summary>
        /// Space, hyphen and apostrophe all end a word in TidyRealName and are the only signs a
        /// real name may hold.
        /// </summary>
        const string RealSigns = " -'";
        const string CharacterSigns = "_-";

        /// <summary>
        /// Writes a real name the way a child would mean it, not the way their keyboard typed
        /// it. Each word starts with a capital, after a space, a hyphen or an apostrophe alike.
        ///
        /// Letters with accents stay. A typographic apostrophe becomes a plain one, and a run of
        /// spaces becomes a single space.
        /// </summary>
        public static string TidyRealName(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return string.Empty;

            var result = new StringBuilder();
            var newWord = true;
            // The typographic apostrophe is swapped before the loop, so it also starts a new word,
            // as "o’brien" gives "O'Brien".
            var tidied = text.Trim().Replace('\u2019', '\'');

            for (var i = 0; i < tidied.Length; i++)
            {
                var c = tidied[i];
                // Only the second and later spaces of a run are dropped, so "ann   lee" gives "Ann
                // Lee".
                if (c == ' ' && result.Length > 0 && result[result.Length - 1] == ' ') continue;
                result.Append(newWord ? char.ToUpper(c, CultureInfo.InvariantCulture) : char.ToLower(c, CultureInfo.InvariantCulture));
                // The flag is set from this character, so the next one is capitalised: "mary-jo"
                // gives "Mary-Jo".
                newWord = RealSigns.IndexOf(c) >= 0;
            }
            return result.ToString();
        }

        /// <summary>
        /// Checks whether this could be a real name. A real name is made of letters, with
        /// spaces, hyphens or apostrophes only between them. It has at least two letters and
        /// at most thirty characters, and no letter appears three times in a row.
        ///
        /// If the first word is not on the list of first names, or there is no list to check
        /// against, the name is called unusual rather than ok.
        /// </summary>
        public static RealNameVerdict CheckRealName(string text, FirstNameList names)
        {
            var tidy = TidyRealName(text);
            if (tidy.Length == 0) return RealNameVerdict.Empty;

            var letters = 0;
            foreach (var c in tidy)
            {
                // A digit is tested before letters, so "Ann2" gives HasDigits rather than
                // HasSigns.
                if (char.IsDigit(c)) return RealNameVerdict.HasDigits;
                if (char.IsLetter(c)) { letters++; continue; }
                if (RealSigns.IndexOf(c) < 0) return RealNameVerdict.HasSigns;
            }

            // Trim has taken spaces off the ends, so this catches only a leading or trailing
            // hyphen or apostrophe.
            if (RealSigns.IndexOf(tidy[0]) >= 0 || RealSigns.IndexOf(tidy[tidy.Length - 1]) >= 0) return RealNameVerdict.HasSigns;
            if (letters < RealMin) return RealNameVerdict.TooShort;
            if (tidy.Length > RealMax) return RealNameVerdict.TooLong;
            // The triple check is case-blind, so "Annna" and "AnNNa" are both called unusual.
            if (HasTripleLetter(tidy)) return RealNameVerdict.Unusual;

            // The first word ends at a space or a hyphen but not at an apostrophe, so "O'Brien" is
            // looked up whole.
            var first = tidy.Split(' ', '-')[0];
            return names != null && names.Contains(first) ? RealNameVerdict.Ok : RealNameVerdict.Unusual;
        }

        /// <summary>
        /// A name entered by hand, with the spaces trimmed from its ends and nothing else. Under
        /// this rule a space inside the name is a reason not to accept it, so spaces in the
        /// middle are not removed.
        /// </summary>
        public static string TidyCharacterName(string text) => text?.Trim() ?? string.Empty;

        public static CharacterNameVerdict CheckCharacterName(string text, ICharacterNames taken)
        {
            var tidy = TidyCharacterName(text);
            if (tidy.Length == 0) return CharacterNameVerdict.Empty;

            var letters = 0;
            var digits = 0;
            foreach (var c in tidy)
            {
                // Spaces are refused before the length check, so "a b" gives HasSpaces rather than
                // TooShort.
                if (char.IsWhiteSpace(c)) return CharacterNameVerdict.HasSpaces;
                if (char.IsLetter(c)) letters++;
                else if (char.IsDigit(c)) digits++;
                else if (CharacterSigns.IndexOf(c) < 0) return CharacterNameVerdict.HasSigns;
            }

            // Length is checked only after every character passes, so a bad sign is reported even
            // in a name that is too long.
            if (tidy.Length < CharacterMin) return CharacterNameVerdict.TooShort;
            if (tidy.Length > CharacterMax) return CharacterNameVerdict.TooLong;
            if (digits == 0) return CharacterNameVerdict.NoDigit;
            if (letters < 2) return CharacterNameVerdict.TooFewLetters;
            // Names are compared by their key, so "Leo_7" and "leo7" count as the same name.
            if (taken != null && taken.IsTaken(Key(tidy))) return CharacterNameVerdict.Taken;
            return CharacterNameVerdict.Ok;
        }

        /// <summary>
        /// Folds a name into the key it is looked up by. The key is in lower case and holds
        /// letters and digits only, with accents taken off. The exception is 'ñ', which counts
        /// as a letter of its own.
        /// </summary>
        public static string Key(string name)
        {
            if (string.IsNullOrEmpty(name)) return string.Empty;

            var result = new StringBuilder();
            // The name is lowered before the check for 'ñ', so 'Ñ' is kept as 'ñ' too.
            var source = name.Trim().ToLowerInvariant();
            for (var i = 0; i < source.Length; i++)
            {
                var c = source[i];
                if (c == '\u00f1') { result.Append(c); continue; }
                // Underscores and hyphens are dropped here, which is why they never make two names
                // differ.
                if (!char.IsLetterOrDigit(c)) continue;

                // FormD splits an accented letter into its base and a combining mark, and only the
                // mark is dropped, so "é" gives "e".
                foreach (var folded in c.ToString().Normalize(NormalizationForm.FormD))
                    if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(folded) != System.Globalization.UnicodeCategory.NonSpacingMark)
                        result.Append(folded);
            }

            return result.ToString();
        }

        /// <summary>
        /// Suggests a name a child can be handed: a word from the list followed by a number
        /// from 2 to 99. It tries up to twenty times for one that passes the character name
        /// rule, and returns null if none does.
        /// </summary>
        public static string Suggest(IReadOnlyList<string> words, System.Random random, ICharacterNames taken = null)
        {
            if (words == null || words.Count == 0 || random == null) return null;

            for (var attempt = 0; attempt < 20; attempt++)
            {
                // Random.Next(2, 100) excludes its upper bound, so the number runs from 2 to 99.
                var candidate = words[random.Next(words.Count)] + random.Next(2, 100).ToString(CultureInfo.InvariantCulture);
                // A word that can never pass, such as one with a space, uses all twenty tries and
                // gives null.
                if (CheckCharacterName(candidate, taken) == CharacterNameVerdict.Ok)
                    return candidate;
            }
            return null;
        }

        static bool HasTripleLetter(string name)
        {
            // Starting at index 2 means a name shorter than three characters never counts as a
            // triple.
            for (var i = 2; i < name.Length; i++)
                if (char.IsLetter(name[i]) && char.ToLowerInvariant(name[i]) == char.ToLowerInvariant(name[i - 1]) && char.ToLowerInvariant(name[i]) == char.ToLowerInvariant(name[i - 2]))
                    return true;
            return false;
        }
    }
}
