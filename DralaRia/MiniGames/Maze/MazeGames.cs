/*
 * Registers a delegate under the compare key that builds a new MazeGame with its own MazeMaker on
 * each call.
 */
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Maze {
    public static class MazeGames {
        public const string Compare = "maze.compare";
        public static MiniGameFactory Register(MiniGameFactory factory) {
            // A null factory is handed back as null, and nothing is registered.
            if (factory == null) return null;
            factory.Register(Compare, delegate { return new MazeGame(Compare, new MazeMaker()); });
            return factory;
        }
    }
}
