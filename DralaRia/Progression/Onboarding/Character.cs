namespace DralaRia.Progression.Onboarding
{
    /// <summary>A character's gender, if one has been chosen.</summary>
    public enum CharacterGender
    {
        /// <summary>
        /// The default value, so a new or unset field reads as no choice made yet.
        /// </summary>
        Unset,
        Man,
        Woman
    }

    /// <summary>How a name can fail to read.</summary>
    public enum CharacterNameVerdict
    {
        /// <summary>It reads.</summary>
        Ok,
        /// <summary>Nothing at all.</summary>
        Empty,
        /// <summary>Too few letters.</summary>
        TooShort,
        /// <summary>Too many letters.</summary>
        TooLong,
        /// <summary>Leading or trailing spaces.</summary>
        HasSpaces,
        /// <summary>Punctuation.</summary>
        HasSigns,
        /// <summary>A standalone digit.</summary>
        NoDigit,
        /// <summary>Too few distinct letters — "aaaa" is no name.</summary>
        TooFewLetters,
        /// <summary>Another seat already bears it.</summary>
        Taken
    }

    /// <summary>Whether a name is already another seat's.</summary>
    public interface ICharacterNames
    {
        /// <summary>True when another seat bears this normalized key.</summary>
        bool IsTaken(string key);
    }
}
