namespace DralaRia.Game.Sounds
{
    /// <summary>What ground is underfoot.</summary>
    public enum SurfaceKind
    {
        Grass = 0,
        Stone = 1,
        Wood = 2,
        Water = 3
    }
}
