/*
 * Checks every question maker that QuestionGames.All returns for the "es" content. For three seeds
 * at each of its levels, a maker must give a question whose Answer indexes one of its options.
 * Each question game must also take a right answer, reject a wrong one, and finish with its own
 * kind. Failures are gathered into a list instead of stopping at the first, so a single run names
 * every broken maker.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Questions;
using Xunit;

namespace DralaRia.Tests.MiniGames
{
    public class QuestionGamesTests
    {
        [Fact]
        public void EveryMakerGivesAnAnswerableQuestionAtEveryLevel()
        {
            var failed = new List<string>();
            foreach (var (id, make) in QuestionGames.All(Minis.Bank(), null, Minis.List(), "es"))
            {
                var maker = make();
                for (int level = 1; level <= maker.Levels; level++)
                    for (int seed = 0; seed < 3; seed++)
                    {
                        try
                        {
                            // A fixed seed makes each checked question repeatable.
                            var q = maker.Make(level, new Random(seed));
                            // Flags a question with no options or with an answer outside 0 to
                            // OptionCount - 1.
                            if (q.OptionCount < 1 || q.Answer < 0 || q.Answer >= q.OptionCount)
                                failed.Add($"{id} {level}: {q.Answer} of {q.OptionCount}");
                        }
                        catch (Exception e) { failed.Add($"{id} {level}: {e.GetType().Name} {e.Message}"); }
                    }
            }
            Assert.Empty(failed);
        }

        [Fact]
        public void EveryQuestionGameTakesARightAndAWrongAnswerToAScoredFinish()
        {
            var factory = Minis.Factory();
            var failed = new List<string>();
            foreach (var id in QuestionGames.All(Minis.Bank(), null, Minis.List(), "es").Keys)
            {
                try
                {
                    var game = Minis.Start<ChoiceGame>(factory, QuestionGames.KindFor(id));
                    Assert.True(Answer(game, true));
                    Assert.False(Answer(game, false));
                    Minis.Finished(game, 1, 1);
                    // The finished game must still carry the kind it was started from.
                    Assert.Equal(QuestionGames.KindFor(id), game.Kind);
                }
                catch (Exception e) { failed.Add(id + ": " + e.Message); }
            }
            Assert.Empty(failed);
        }

        /// <summary>Answers the asked question right or wrong as the player would: picking, typing, or waiting.</summary>
        internal static bool? Answer(ChoiceGame game, bool right)
        {
            // Answers in whatever way the question needs. Typed questions send the typed answer or
            // another string. Questions where waiting is right are just ticked until the asking
            // ends. Others choose the answer or the next option, wrapping around: with an answer
            // of 3 out of 4 options, the wrong pick is 0.
            Minis.TickUntil(game, () => game.Current == ChoiceGame.Step.Asking);
            var q = game.Question;
            if (q.Typed)
            {
                game.Type(right ? q.TypedAnswer : "xq");
                return game.SendTyped();
            }
            if (q.WaitIsRight && right)
            {
                Minis.TickUntil(game, () => game.Current != ChoiceGame.Step.Asking);
                return game.Current == ChoiceGame.Step.Right;
            }
            return game.Choose(right ? q.Answer : (q.Answer + 1) % q.OptionCount);
        }
    }
}
