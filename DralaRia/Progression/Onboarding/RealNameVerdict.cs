namespace DralaRia.Progression.Onboarding
{
    /// <summary>How a real name can fail to read.</summary>
    public enum RealNameVerdict
    {
        /// <summary>Reads.</summary>
        Ok,
        /// <summary>No name.</summary>
        Empty,
        /// <summary>Too short.</summary>
        TooShort,
        /// <summary>Too long.</summary>
        TooLong,
        /// <summary>Contains digits.</summary>
        HasDigits,
        /// <summary>Contains signs that are not letters.</summary>
        HasSigns,
        /// <summary>Reads as a likely mistake.</summary>
        Unusual
    }
}
