using DralaRia.MiniGames.Runtime;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Trios;

/// <summary>Registers Trios games for the bank sets they suit, under trios.*.</summary>
public static class TriosGames
{
    public const string Prefix = "trios.";

    /// <summary>The bank sets played as Trios.</summary>
    public static readonly string[] Sets = new[] { "word_types" };

    public static MiniGameFactory? Register(MiniGameFactory? factory, QuestionBank? bank)
    {
        if (factory == null || bank == null) return factory;

        foreach (var id in Sets)
        {
            BankSet? set = null;
            // The last set with a matching id wins; a set missing from the bank is simply not
            // registered.
            foreach (var candidate in bank.Sets) if (candidate.Id == id) set = candidate;
            if (set == null) continue;

            var kind = Prefix + id;
            // A local copy per pass, so each registered lambda keeps its own set.
            var chosen = set;
            if (new BankTriosMaker(chosen).Usable)
                factory.Register(kind, () => new TriosGame(kind, new BankTriosMaker(chosen)));
            else
            {
                // A set the board cannot use is played as a choice instead.
                var history = new DralaRia.MiniGames.Questions.QuestionHistory(400);
                factory.Register(kind, () => new DralaRia.MiniGames.Questions.ChoiceGame(kind,
                    new DralaRia.MiniGames.Questions.Makers.BankMaker(chosen), history));
            }
        }

        return factory;
    }
}
