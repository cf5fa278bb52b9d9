/*
 * Walks one reflection game from its question card through the breathing exercise, using an
 * in-memory history. It checks that the question key is recorded as offered, that only a valid
 * choice is taken, and that the finished game passes with full accuracy.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Games;
using DralaRia.MiniGames.Runtime;
using Xunit;

namespace DralaRia.Tests.MiniGames
{
    public class ReflectionGameTests
    {
        /// <summary>
        /// In-memory history backed by a set, so offering the same key twice leaves one entry.
        /// </summary>
        sealed class Book : IReflectionHistory
        {
            public readonly HashSet<string> Keys = new HashSet<string>();
            public bool WasOffered(string key) => Keys.Contains(key);
            public void Offered(string key) => Keys.Add(key);
            public void StartOver() => Keys.Clear();
        }

        [Fact]
        public void AnsweredWithAReplyThenBreathedThroughItPassesAndMarksTheQuestionOffered()
        {
            var game = Assert.IsType<ReflectionGame>(Minis.Factory().Create(ReflectionGame.KindFor("calm")));
            var book = new Book();
            // The history and seeded Random are attached before StartGame, which the next
            // assertion shows records "q1" as offered.
            game.UseHistory(book, new Random(1));
            game.Initialize(new MiniGameSetup(0.5, RunPlan.Overrides(10), 7));
            game.StartGame();
            Assert.Equal(ReflectionGame.Step.Card, game.Current);
            Assert.Contains("q1", book.Keys);
            // Choice 5 is rejected and choice 1 accepted, with its reply shown.
            Assert.False(game.Choose(5));
            Assert.True(game.Choose(1));
            Assert.Equal("Respira.", game.Reply);

            game.Continue();
            Assert.Equal(ReflectionGame.Step.Learning, game.Current);
            game.Continue();
            // Five seconds of breathing reach the hold with full lungs, and a further 6.1 seconds
            // end the game.
            game.Tick(5);
            Assert.Equal(ReflectionGame.BreathPhase.Hold, game.Phase);
            Assert.Equal(1.0, game.Fullness);
            game.Tick(6.1);
            Assert.Equal(MiniGameState.Finished, game.State);
            Assert.True(game.Passed);
            Assert.Equal(1.0, game.GetScore().Accuracy);
        }
    }
}
