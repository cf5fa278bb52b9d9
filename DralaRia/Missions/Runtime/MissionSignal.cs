namespace DralaRia.Missions.Runtime
{
    /// <summary>
    /// What the game asks the tracker to consider.
    /// <para>
    /// NPC talks, item pickups and building entries all become plain
    /// signals. The tracker knows nothing about Map or MissionManager
    /// — only Type and Target.
    /// </para>
    /// </summary>
    public readonly struct MissionSignal
    {
        public readonly string Type;
        public readonly string Target;
        public readonly int Amount;

        /// <summary>
        /// An amount of zero or less still counts as one step when a signal is applied.
        /// </summary>
        public MissionSignal(string type, string target, int amount = 1)
        {
            Type = type;
            Target = target;
            Amount = amount;
        }
    }
}
