namespace DralaRia.Progression.Appearance
{
    /// <summary>One choice a child can make about how their character looks.</summary>
    public sealed class AppearanceOption
    {
        public string Id { get; set; }
        public string NameKey { get; set; }
        public string Color { get; set; }
        public string Style { get; set; }
    }
}
