namespace DralaRia.Game.Interaction
{
    /// <summary>
    /// Something that follows a player about, such as a pet. The interactor offers it last, so
    /// it never stands in the way of what the player came to use.
    /// </summary>
    public interface IFollower
    {
    }
}
