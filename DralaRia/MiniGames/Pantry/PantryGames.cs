using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Pantry;
public static class PantryGames
{
    /// <summary>
    /// Registers the pantry game with the factory; a null factory stays null.
    /// </summary>
    public static MiniGameFactory Register(MiniGameFactory factory)
    {
        if (factory == null) return null;
        // Registered under Kind_, so any kind passed to the constructor is not used here.
        factory.Register(PantryGame.Kind_, () => new PantryGame());

        return factory;
    }
    
}
