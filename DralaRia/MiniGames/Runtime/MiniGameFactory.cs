/*
 * Maps minigame kind names to creator functions, so Create returns a game for a known name.
 * WithBuiltInGames fills a factory with the built-in set, adds the English quiz only when the word
 * bank has at least four words, and also passes the factory to the link games. Registering a name
 * again replaces its creator.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Runtime
{
    public sealed class MiniGameFactory
    {
        /// <summary>
        /// Ordinal keys: names must match exactly, case included.
        /// </summary>
        private readonly Dictionary<string, Func<IMiniGame>> _games
            = new Dictionary<string, Func<IMiniGame>>(StringComparer.Ordinal);
        
        public static MiniGameFactory WithBuiltInGames(WordBank words = null)
        {
            var factory = new MiniGameFactory();
            
            factory.Register("sequence", () => new Games.SequenceGame());
            factory.Register("circuit", () => new Games.CircuitGame());
            factory.Register("pairs", () => new Games.PairsGame());
            factory.Register("slide", () => new Games.SlideGame());
            factory.Register("coins", () => new Games.CoinsGame());
            factory.Register("staff_notes", () => new Games.StaffNotesGame());
            factory.Register("rhythm", () => new Games.RhythmGame());
            
            // With no word bank, or fewer than four words, the quiz is not registered.
            if (words != null && words.Count >= 4)
            {
                factory.Register(
                    "english_quiz",
                    () => new Games.EnglishQuizGame(words.Words));
            }
            
            Link.LinkGames.Register(factory, words);
            
            return factory;
        }
        
        public void Register(string kind, Func<IMiniGame> create)
        {
            if (string.IsNullOrEmpty(kind))
            {
                throw new ArgumentException("A minigame needs a name.", nameof(kind));
            }
            
            // A later registration under the same name replaces the earlier one.
            _games[kind] = create ?? throw new ArgumentNullException(nameof(create));
        }
        
        public bool Knows(string kind)
        {
            return kind != null && _games.ContainsKey(kind);
        }
        
        public IMiniGame Create(string kind)
        {
            if (!Knows(kind))
            {
                throw new ArgumentException(
                    $"Unknown minigame '{kind}'.", nameof(kind));
            }
            
            // The creator is run on each call.
            return _games[kind]();
        }
    }
}
