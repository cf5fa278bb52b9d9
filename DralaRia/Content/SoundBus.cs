namespace DralaRia.Content
{
    /// <summary>
    /// Named mixer channels.
    /// </summary>
    public enum SoundBus
    {
        /// <summary>
        /// Each channel has its own volume, set in steps of VolumeLevels.
        /// </summary>
        Sfx,
        Ui,
        Music,
        Ambience,
        Voice
    }
}
