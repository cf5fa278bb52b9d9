/*
 * Builds the minigame factory with small made-up content and offers helpers that start, tick, play
 * and check the runs. Factory sets the typing language, then fills the word, reading, image,
 * reflection and question banks and chains the registrations, each taking the factory the previous
 * one returned. Start sets up a short run, TickUntil drives time while skipping answer pauses,
 * Step and Play play scripted steps, and Finished checks the ending and the score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Runtime;
using Xunit;

namespace DralaRia.Tests.MiniGames
{
    /// <summary>The minigame factory as 008 GameBootstrap builds it (Spanish), on small made-up content.</summary>
    static class Minis
    {
        /// <summary>
        /// Twelve syllables make two base-12 digits, so Word gives 144 different words.
        /// </summary>
        static readonly string[] Syllables = { "ba", "ce", "di", "fo", "gu", "la", "me", "ni", "po", "ru", "sa", "te" };

        /// <summary>A made-up word of letters only, different for each number below 144.</summary>
        public static string Word(int i) => Syllables[i % 12] + Syllables[i / 12 % 12] + "n";

        /// <summary>A bank set of 24 questions on three levels: which word goes with «a quoted word».</summary>
        public static BankSet Set(string id, Func<int, string> answer = null) => new BankSet
        {
            Id = id,
            Items = Enumerable.Range(0, 24).Select(i => new BankItem
            {
                Level = 1 + i / 8,
                Prompt = "¿Qué va con «" + Word(i + 50) + "»?",
                Answer = answer?.Invoke(i) ?? Word(i),
                Wrong = { Word(i + 100), Word(i + 120) },
            }).ToList(),
        };

        public static readonly string[] BankSets =
        {
            "rivers_mountains", "prehistory", "planets", "landscapes", "flags", "capitals", "antonyms",
            "fair_play", "voice", "en_dialogue", "rome", "egypt", "continents", "animals", "materials",
        };

        public static QuestionBank Bank()
        {
            var bank = new QuestionBank();
            foreach (var id in BankSets) bank.Add(Set(id));
            // This set replaces each answer with one of three word classes, in turn by index.
            bank.Add(Set("word_types", i => new[] { "nombre", "verbo", "adjetivo" }[i % 3]));
            bank.SetSkillGames(SkillContent.Make());
            return bank;
        }

        public static WordList List()
        {
            var list = new WordList();
            foreach (var split in new[] { "ca-sa", "pe-rro", "ga-to", "me-sa", "si-lla", "lu-na", "sol", "flor", "ár-bol", "pla-ya",
                                          "ca-mi-no", "man-za-na", "pe-lo-ta", "li-bro", "ven-ta-na", "puer-ta", "co-che", "ra-tón",
                                          "pa-to", "pla-to", "pe-sa", "ma-sa", "ma-no", "pe-lo", "bo-ca", "nu-be", "la-go", "río",
                                          "mar", "tren", "bar-co", "cie-lo", "cam-po", "fue-go" })
                list.Add(split, "n");
            return list;
        }

        public static MiniGameFactory Factory()
        {
            // The typing language is set before anything else is built, and again on every call.
            Typing.UseLanguage("es");
            var words = new WordBank();
            // Ten quiz words, five on level 1 and five on level 2.
            for (int i = 0; i < 10; i++) words.Add(new QuizWord { English = "en" + Word(i), Spanish = Word(i), Level = 1 + i / 5 });
            var texts = new ReadingTextBank();
            // Two reading texts, each with two questions whose answer is the first of its three
            // options.
            for (int t = 0; t < 2; t++)
                texts.Add(new ReadingText
                {
                    Id = "t" + t, Title = "T", Text = "Había una vez un " + Word(t) + " que vivía en el bosque.",
                    Questions = Enumerable.Range(0, 2).Select(q => new ReadingQuestion
                        { Question = "¿Quién? " + q, Answer = Word(t), Options = { Word(t), Word(t + 1), Word(t + 2) } }).ToList(),
                });
            var images = new WordImageBank();
            for (int i = 0; i < 8; i++) images.Add(new WordImage { English = "en" + Word(i), Spanish = Word(i), Keyword = Word(i), Scene = "s" });
            var reflections = new ReflectionBank();
            reflections.Add(new ReflectionSet
            {
                Id = "calm",
                Cards =
                {
                    new ReflectionCard { Id = "q1", Prompt = "¿Cómo estás?", Options = { new ReflectionOption { Text = "Bien", Reply = "¡Qué bien!" }, new ReflectionOption { Text = "Mal", Reply = "Respira." } } },
                    new ReflectionCard { Kind = ReflectionCard.Breathe, Prompt = "Respira", Cycles = 1 },
                },
            });
            // Registration is chained: each call takes the factory returned by the previous one,
            // and the question games come last on the same factory.
            var factory = ZennebexMemoryGames.Register(ZennebexGames.Register(
                MiniGameFactory.WithBuiltInGames(words), texts, images), null);
            HawkinsGames.Register(factory, reflections);
            return QuestionGames.Register(factory, Bank(), null, List(), "es", null);
        }

        /// <summary>A game from the factory, set up for a short run of the given steps and pass mark, and started.</summary>
        public static T Start<T>(MiniGameFactory factory, string kind, int steps = 2, int pass = 1, int seed = 7) where T : class, IMiniGame
        {
            // Fails the test if the kind creates a game of another type.
            var game = Assert.IsAssignableFrom<T>(factory.Create(kind));
            // The seed is also passed to the setup, so the same kind and seed deal the same
            // rounds.
            game.Initialize(new MiniGameSetup(0.5, new Dictionary<string, double> { ["steps"] = steps, ["passCorrect"] = pass }, seed));
            game.StartGame();
            Assert.Equal(MiniGameState.Playing, game.State);
            return game;
        }

        /// <summary>Ticks the game until the condition holds (or it finishes), in tenths of a second.</summary>
        public static void TickUntil(IMiniGame game, Func<bool> done, double most = 600)
        {
            // The clock advances 0.1 s a step up to most seconds (600 by default, that is 6000
            // steps). An answer pause is ended early so the loop does not wait it out.
            for (double t = 0; t < most && !done() && game.State != MiniGameState.Finished; t += 0.1)
            {
                if (game is IAnswerPause pause && pause.ShowingAnswer) pause.EndAnswerPause();
                game.Tick(0.1);
            }
        }

        /// <summary>Plays one step: the move for each tick, until the step is settled (or ten minutes went by); then checks how.</summary>
        public static void Step<T>(T game, Func<T, bool> playing, Action<T, bool> move, bool right, double tick = 0.02) where T : IMiniGame
        {
            var run = (IStepRun)game;
            int answered = run.StepsAnswered, correct = run.CorrectSteps;
            TickUntil(game, () => playing(game));
            // Ticks only while the step is unsettled, so the game is not advanced past the frame
            // that settled it.
            for (double t = 0; t < 600 && run.StepsAnswered == answered; t += tick)
            {
                move(game, right);
                if (run.StepsAnswered == answered) game.Tick(tick);
            }
            Assert.Equal(correct + (right ? 1 : 0), run.CorrectSteps);
        }

        /// <summary>A short run of two steps, the first played right and the second wrong, to its end.</summary>
        public static void Play<T>(string kind, Func<T, bool> playing, Action<T, bool> move, double tick = 0.02) where T : class, IMiniGame
        {
            var game = Start<T>(Factory(), kind);
            Step(game, playing, move, true, tick);
            Step(game, playing, move, false, tick);
            Finished(game, 1, 1);
        }

        /// <summary>Ticks past the last answer's pause and checks the run ended with the steps it had, scored.</summary>
        public static void Finished(IMiniGame game, int right, int wrong)
        {
            // A condition that never holds makes TickUntil run until the game finishes or 600 s
            // pass.
            TickUntil(game, () => false);
            Assert.Equal(MiniGameState.Finished, game.State);
            var run = (IStepRun)game;
            Assert.Equal(right + wrong, run.StepsAnswered);
            Assert.Equal(right, run.CorrectSteps);
            // With one right answer and a pass mark of one, the run must pass.
            Assert.Equal(right >= run.PassCorrect, game.Passed);
            var score = game.GetScore();
            // One right out of two gives an accuracy of 0.5, checked to three decimals.
            Assert.Equal((double)right / (right + wrong), score.Accuracy, 3);
            Assert.Equal(wrong, score.Errors);
        }
    }
}
