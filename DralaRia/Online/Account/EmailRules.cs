namespace DralaRia.Online.Account
{
    /// <summary>
    /// The client's quick check of an email address, to catch an obvious mistake before it is
    /// sent.
    /// </summary>
    public static class EmailRules
    {
        public const int MaxLength = 254;

        /// <summary>
        /// Null becomes empty, so every check below works on a non-null, trimmed, lower-case
        /// string.
        /// </summary>
        public static string Tidy(string email) => (email ?? string.Empty).Trim().ToLowerInvariant();

        /// <summary>One @, a dot on the right side of it, no spaces, not too long.</summary>
        public static bool LooksValid(string email)
        {
            email = Tidy(email);
            if (email.Length == 0 || email.Length > MaxLength || email.Contains(" ")) return false;

            int at = email.IndexOf('@');
            // Needs text before a single @, and at least three characters after it.
            if (at <= 0 || at != email.LastIndexOf('@') || at >= email.Length - 3) return false;

            // Looks for the first dot at or after the @, so dots in the local part are skipped.
            int dot = email.IndexOf('.', at);
            // The dot needs a character between it and the @, and the address must not end in a
            // dot.
            return dot > at + 1 && dot < email.Length - 1 && !email.EndsWith(".");
        }
    }
}
