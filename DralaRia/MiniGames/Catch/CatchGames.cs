using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Catch
{
    /// <summary>Names skill games can answer to, and the guess every ability already knows.</summary>
    public static class CatchGames
    {
        /// <summary>Name prefix that marks a definition as made of fish.</summary>
        public const string Prefix = "catch.";

        /// <summary>The makers every ability asks its skill content for, by the name a definition uses.</summary>
        public static Dictionary<string, Func<CatchMaker>> All() => new Dictionary<string, Func<CatchMaker>>(System.StringComparer.Ordinal)
        {
            ["sums"] = () => new SumsCatchMaker(),
            ["compare"] = () => new CompareCatchMaker(),
            ["kinds"] = () => new KindsCatchMaker(),
            ["fractions"] = () => new FractionsCatchMaker(),
            ["english"] = () => new EnglishCatchMaker(),
            ["colors"] = () => new ColorsCatchMaker(),
            ["warm_cool"] = () => new WarmCoolCatchMaker()
        };

        /// <summary>The sorts opposed two by two — sharing and needs, facts and opinions — which
        /// become a whack game too: one hit a fish, the other leaves it alone.</summary>
        public static readonly string[] Whacked = { "share", "needs", "facts", "plate", "recycle" };

        /// <summary>Registers a catch game for every ability whose content is there — a community
        /// without recycling sees no recycle game — and a whack game for each game for two.</summary>
        public static MiniGameFactory Register(MiniGameFactory factory, SkillGameContent skill = null, System.Collections.Generic.IReadOnlyList<string> words = null)
        {
            if (factory == null)
            {
                return null;
            }
            var makers = All();
            // Recycle needs only one item, while the sorting and plate games need at least eight
            // and the shopping list sixteen words.
            if (skill != null && skill.RecycleItems.Count > 0)
            {
                makers["recycle"] = () => new RecycleCatchMaker(skill);
            }
            if (skill != null && skill.ShareItems.Count >= 8)
            {
                // Each sort maker projects items to (text, yes/no, level) tuples; the string is
                // the key that names its round.
                makers["share"] = () => new SortCatchMaker(skill.ShareItems.Select(i => (i.Text, i.Yes, i.Level)), "catch.share");
            }
            if (skill != null && skill.NeedsWants.Count >= 8)
            {
                makers["needs"] = () => new SortCatchMaker(skill.NeedsWants.Select(i => (i.Text, i.Need, i.Level)), "catch.need");
            }
            if (words != null && words.Count >= 16)
            {
                makers["list"] = () => new ShoppingCatchMaker(words);
            }
            if (skill != null && skill.FactsOpinions.Count >= 8)
            {
                makers["facts"] = () => new SortCatchMaker(skill.FactsOpinions.Select(i => (i.Text, i.Fact, i.Level)), "catch.fact");
            }
            if (skill != null && skill.Foods.Count >= 8)
            {
                makers["plate"] = () => new PlateCatchMaker(skill.Foods);
            }
            if (skill != null && skill.PasswordWords.Count >= 12 && skill.Symbols.Length >= 4)
            {
                makers["passwords"] = () => new PasswordCatchMaker(skill);
            }
            // Makers added above register just like the built-in seven; an existing key would be
            // replaced before this point, never registered twice.
            foreach (var item in makers)
            {
                string kind = Prefix + item.Key;
                // Copied out of the loop variable so each lambda calls its own maker.
                Func<CatchMaker> make = item.Value;
                factory.Register(kind, () => new CatchGame(kind, make()));
                if (Array.IndexOf(Whacked, item.Key) >= 0)
                {
                    string whack = "whack." + item.Key;
                    // The whack game gets a fresh maker of its own, not the catch game's.
                    factory.Register(whack, () => new Whack.WhackGame(whack, make()));
                }
            }
            return factory;
        }
    }
}
