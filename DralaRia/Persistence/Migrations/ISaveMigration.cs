namespace DralaRia.Persistence.Migrations
{
    /// <summary>
    /// One step that brings a save written by an older version up to date. None is written yet:
    /// every save so far is version 1, and the game hands the serializer none.
    /// </summary>
    public interface ISaveMigration
    {
    }
}
