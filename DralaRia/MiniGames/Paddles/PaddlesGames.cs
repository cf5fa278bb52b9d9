using System;
using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Questions.Makers;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Paddles;

/// <summary>
/// Registers a paddles game for each of the question sets in Sets. A set
/// that cannot be played with paddles is registered as a choice game
/// instead.
/// </summary>
public static class PaddlesGames
{
    public const string Prefix = "paddles.";

    /// <summary>The question sets this game asks with.</summary>
    public static readonly string[] Sets = { "en_grammar", "landscapes", "plants", "middle_ages", "plant_cycle", "sayings" };

    public static MiniGameFactory Register(MiniGameFactory factory, QuestionBank bank)
    {
        // With no bank, the factory is passed back with nothing registered.
        if (factory == null || bank == null) return factory;

        foreach (BankSet set in bank.Sets)
        {
            if (Array.IndexOf(Sets, set.Id) < 0) continue;
            string kind = Prefix + set.Id;

            BankSet chosen = set;
            // A throwaway maker checks the set first; each game made later gets its own maker.
            if (new BankCatchMaker(chosen, facts: true).Usable)
                factory.Register(kind, () => new PaddlesGame(kind,
                    new BankCatchMaker(chosen, facts: true)));
            else
            {
                // Not playable with paddles: keep the choices, with one
                // history per kind.
                QuestionHistory history = new QuestionHistory(400);
                factory.Register(kind, () => new ChoiceGame(kind,
                    new BankMaker(chosen), history));
            }
        }

        return factory;
    }
}
