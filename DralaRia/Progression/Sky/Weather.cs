namespace DralaRia.Progression.Sky
{
    /// <summary>What the sky is doing today.</summary>
    public enum Weather
    {
        /// <summary>
        /// Clear is the default value of this enum.
        /// </summary>
        Clear,
        Cloudy,
        Rain
    }
}
