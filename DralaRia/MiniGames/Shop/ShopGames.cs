using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Shop
{
    public static class ShopGames
    {
        public const string Serve = "shop.serve";

        /// <summary>Registers the shopkeeper under its key, if the content has enough to choose from.</summary>
        public static MiniGameFactory Register(MiniGameFactory factory, SkillGameContent skill)
        {
            if (factory == null) return null;

            // A game with too little to choose between is worse than no game — a shelf that never
            // changes is one match, and a wish that can always be met is not a wish.
            if (skill == null || skill.ShopKinds.Count < 6 || skill.Colors.Count < 5 || skill.Sizes.Count < 3)
            {
                // The factory is returned without this game, so callers can chain registrations
                // either way.
                return factory;
            }

            factory.Register(Serve, () => new ShopGame(Serve, skill));
            return factory;
        }
    }
}
