/*
 * Registers a delegate under the fly key that builds a new MelodyGame with its own MelodyMaker on
 * each call.
 */
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Melody {
    public static class MelodyGames {
        public const string Fly = "melody.fly";
        public static MiniGameFactory Register(MiniGameFactory factory) {
            // A null factory is handed back as null, and nothing is registered.
            if (factory == null) return null;
            factory.Register(Fly, delegate { return new MelodyGame(Fly, new MelodyMaker()); });
            return factory;
        }
    }
}
