/*
 * Registers the password defend game with the factory, but only when the skill content has at
 * least twelve password words and four symbols. A null factory registers nothing and returns null.
 */
using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Defend
{
    /// <summary>
    /// Where the defend games are registered.
    /// </summary>
    public static class DefendGames
    {
        public const string Prefix = "defend.";

        /// <summary>Register the defend games.</summary>
        public static MiniGameFactory Register(MiniGameFactory factory, SkillGameContent skill)
        {
            if (factory == null) return null;
            // If skill is null or has too few words or symbols, the factory is returned unchanged.
            if (skill != null && skill.PasswordWords.Count >= 12 && skill.Symbols.Length >= 4)
                factory.Register("defend.passwords",
                    () => new DefendGame("defend.passwords", new PasswordCatchMaker(skill)));
            return factory;
        }
    }
}
