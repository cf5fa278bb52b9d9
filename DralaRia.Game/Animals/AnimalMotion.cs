namespace DralaRia.Game.Animals
{
    /// <summary>How an animal moves about.</summary>
    public enum AnimalMotion
    {
        Wander = 0,
        Soar = 1,
        Flutter = 2,
        Swim = 3,
        Leap = 4
    }
}
