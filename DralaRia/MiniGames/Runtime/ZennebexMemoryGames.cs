using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Games;

namespace DralaRia.MiniGames.Runtime
{
    /// <summary>Registers the Schulte, flash, colored-shape and matrix games.</summary>
    public static class ZennebexMemoryGames
    {
        /// <summary>Adds the memory games to the factory.</summary>
        /// <remarks>The number games need a complete number word set; without it only the visual games exist.</remarks>
        public static MiniGameFactory Register(MiniGameFactory factory, NumberWords numbers)
        {
            if (factory == null) return null;
            factory.Register("schulte", () => new SchulteGame());
            factory.Register("flash_digits", () => new FlashDigitsGame());
            factory.Register("color_shapes", () => new ColorShapesGame());
            factory.Register("matrix_memory", () => new MatrixMemoryGame());
            // Without a complete number word set the number games are left out while the visual
            // ones remain.
            if (numbers != null && numbers.IsComplete)
            {
                factory.Register("number_code", () => new NumberCodeGame(numbers));
                factory.Register("number_memory", () => new NumberMemoryGame(numbers));
            }
            return factory;
        }
    }
}
