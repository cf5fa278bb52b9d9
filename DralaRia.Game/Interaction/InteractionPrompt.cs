namespace DralaRia.Game.Interaction
{
    /// <summary>
    /// Text for an interaction hint; Key and ArgKey are text keys rather than shown strings.
    /// </summary>
    public readonly struct InteractionPrompt
    {
        public readonly string Key;
        public readonly string ArgKey;
        /// <summary>False when the action cannot be taken right now — shown, but dimmed.</summary>
        public readonly bool Actionable;
        /// <summary>An Icons key — the subject the prompt points at, as a picture.</summary>
        public readonly string Icon;
        public InteractionPrompt(string key, string argKey = null, bool actionable = true, string icon = null)
        {
            Key = key;
            ArgKey = argKey;
            Actionable = actionable;
            Icon = icon;
        }
    }
}
