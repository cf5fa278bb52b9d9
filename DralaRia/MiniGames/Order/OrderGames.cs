/*
 * Collects the order games as a map from a short name to a function that builds a fresh maker.
 * Register then adds each one under the "order." prefix, with a factory that wraps a new maker in
 * an OrderGame. Seven number, planet, year, food and shade games are always present. Story,
 * speech, comic, recipe and procedure games appear only when the content holds at least four
 * entries, and the alphabet game only for a Spanish word list of at least forty words.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.MiniGames.Order;

/// <summary>The sequencing games, registered under <c>order.*</c>: numbers smallest first, planets by distance or size.</summary>
public static class OrderGames
{
    public const string Prefix = "order.";

    public static Dictionary<string, Func<OrderMaker>> All(WordList? wordList = null, string? language = null, SkillGameContent? skill = null)
    {
        // Ordinal comparison keeps names exact and case-sensitive, so a procedure game named
        // "Food" does not clash with "food".
        Dictionary<string, Func<OrderMaker>> makers = new Dictionary<string, Func<OrderMaker>>(StringComparer.Ordinal)
        {
            ["numbers"] = () => new NumbersOrderMaker(),
            ["planets"] = () => new PlanetsOrderMaker(),
            ["timeline"] = () => YearsOrderMaker.History(),
            ["inventions"] = () => YearsOrderMaker.Inventing(),
            ["spain"] = () => YearsOrderMaker.OfSpain(),
            ["food"] = () => new FoodChainOrderMaker(),
            ["shades"] = () => new ShadesOrderMaker()
        };
        if (skill != null && skill.Stories.Count >= 4)
        {
            makers["story"] = () => new PartsOrderMaker(skill.Stories, "order.story.ask", "q.why.order.story");
        }
        if (skill != null && skill.Speeches.Count >= 4)
        {
            makers["speech"] = () => new PartsOrderMaker(skill.Speeches, "order.speech.ask", "q.why.order.speech");
        }

        // Every comic must have at least three panels, or the whole comic game is left out.
        if (skill != null && skill.Comics.Count >= 4 && skill.Comics.TrueForAll(c => c.Panels.Count >= 3))
        {
            makers["comic"] = () => new PartsOrderMaker(skill.Comics.ConvertAll(c => c.Panels), "order.comic.ask", "q.why.order.comic");
        }

        if (skill != null && skill.Recipes.Count >= 4 && skill.Recipes.TrueForAll(r => r.Steps.Count >= 3))
        {
            makers["recipe"] = () => new PartsOrderMaker(skill.Recipes.ConvertAll(r => r.Steps.ConvertAll(s => s.Text)), "order.recipe.ask", "q.why.order.recipe", skill.Recipes.ConvertAll(r => r.Name));
        }

        // Procedures grouped by the game they name; a game needs four of them and
        // keeps a name the games above already hold.
        if (skill != null)
        {
            Dictionary<string, List<Procedure>> byGame = new Dictionary<string, List<Procedure>>(StringComparer.Ordinal);
            foreach (Procedure procedure in skill.Procedures)
            {
                // Procedures without a game or title, or with fewer than three steps, are dropped
                // before counting, so they do not help a game reach the four it needs.
                if (procedure == null || string.IsNullOrEmpty(procedure.Game) || string.IsNullOrEmpty(procedure.Title) || procedure.Steps.Count < 3)
                {
                    continue;
                }

                if (!byGame.TryGetValue(procedure.Game, out var list))
                {
                    byGame[procedure.Game] = list = new List<Procedure>();
                }

                list.Add(procedure);
            }

            foreach (KeyValuePair<string, List<Procedure>> entry in byGame)
            {
                // A name already in the map keeps its maker, e.g. procedures whose game is
                // "planets" are ignored.
                if (entry.Value.Count < 4 || makers.ContainsKey(entry.Key))
                {
                    continue;
                }

                // The step and title lists are built once here and shared by every maker the
                // closure creates.
                List<List<string>> procedures = entry.Value.ConvertAll(p => p.Steps);
                List<string> titles = entry.Value.ConvertAll(p => p.Title);
                makers[entry.Key] = () => new PartsOrderMaker(procedures, "order.steps.ask", OrderGame.StepsWhy, titles);
            }
        }

        if (wordList != null && wordList.Words.Count >= 40 && QuestionGames.IsSpanish(language))
        {
            List<string> words = new List<string>();
            foreach (ListedWord listed in wordList.Words)
            {
                words.Add(listed.Text);
            }

            makers["alphabet"] = () => new AlphabetOrderMaker(words);
        }

        return makers;
    }

    public static MiniGameFactory? Register(MiniGameFactory? factory, WordList? wordList = null, string? language = null, SkillGameContent? skill = null)
    {
        if (factory == null)
        {
            return null;
        }

        foreach (KeyValuePair<string, Func<OrderMaker>> entry in All(wordList, language, skill))
        {
            string kind = Prefix + entry.Key;
            Func<OrderMaker> make = entry.Value;
            // Each call of the registered factory runs make again, so every game gets its own
            // maker.
            factory.Register(kind, () => new OrderGame(kind, make()));
        }

        return factory;
    }
}
