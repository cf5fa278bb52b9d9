namespace DralaRia.Missions.Definitions
{
    /// <summary>
    /// The kinds of prize a player wins. The kinds decide
    /// where it shows: a gift lands in the player's hand, a tool is
    /// worn or ridden, a Town is a mode the whole world changes to,
    /// and only gifts hand over to someone else.
    /// </summary>
    public static class PrizeKinds
    {
        public const string Wear = "wear";
        public const string Ride = "ride";
        public const string Tool = "tool";
        public const string Town = "town";
        public const string Gift = "gift";

        /// <summary>
        /// A stage of something the player builds rather than a whole
        /// one he is handed: the engine he bolts in, the gas he works up
        /// next.
        /// </summary>
        public const string Part = "part";

        /// <summary>
        /// Something caught rather than handed over: bugs the player
        /// catches with his net.
        /// </summary>
        public const string Fish = "fish";

        /// <summary>
        /// Fish is not among the known kinds here.
        /// </summary>
        public static bool IsKnown(string kind)
        {
            return kind == Wear || kind == Ride || kind == Tool ||
                   kind == Town || kind == Gift || kind == Part;
        }
    }

    /// <summary>Something the player wins, and what it is.</summary>
    public sealed class PrizeDefinition
    {
        /// <summary>One of <see cref="PrizeKinds"/>.</summary>
        public string Kind { get; set; }

        public string Id { get; set; }

        /// <summary>Localization key of the prize's name.</summary>
        public string NameKey { get; set; }
    }
}
