using DralaRia.Progression.Sky;

namespace DralaRia.Game.Sky
{
    // What the world around the player looks like right now.
    public sealed class SkyState
    {
        public float Night { get; internal set; }
        public float Rain { get; internal set; }
        public Weather Weather { get; internal set; }
    }
}
