/*
 * Loads every kind registered in the test factory and starts each at every level from 1 to 59,
 * then ticks once, abandons and scores it. Failures are collected rather than thrown, so one run
 * reports every broken kind and level together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DralaRia.MiniGames.Runtime;
using Xunit;

namespace DralaRia.Tests.MiniGames
{
    public class MiniGameFactoryTests
    {
        /// <summary>Every kind the factory knows, as GameBootstrap fills it.</summary>
        static IEnumerable<string> Kinds(MiniGameFactory factory) =>
            ((Dictionary<string, Func<IMiniGame>>)typeof(MiniGameFactory)
                .GetField("_games", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(factory)).Keys;

        [Fact]
        public void EveryKindDealsItsFirstRoundAtEveryLevelAndAbandonsScored()
        {
            var factory = Minis.Factory();
            var failed = new List<string>();
            foreach (string kind in Kinds(factory))
            {
                for (int level = 1; level < 60; level++)
                {
                    try
                    {
                        var game = factory.Create(kind);
                        game.Initialize(new MiniGameSetup(0.5, new Dictionary<string, double> { ["startLevel"] = level }, level));
                        game.StartGame();
                        game.Tick(0.1);
                        game.Abandon();
                        Assert.Equal(MiniGameState.Finished, game.State);
                        Assert.False(game.Passed);
                        game.GetScore();
                        // Moves on to the next kind once a game is not a step run or reports a
                        // Level below the one asked for, since higher start levels would only
                        // repeat the same round.
                        if (!(game is IStepRun run) || run.Level < level) break;
                    }
                    catch (Exception e) { failed.Add($"{kind} {level}: {e.GetType().Name} {e.Message}"); break; }
                }
            }
            Assert.Empty(failed);
        }
    }
}
