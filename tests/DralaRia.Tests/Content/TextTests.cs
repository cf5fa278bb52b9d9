/*
 * Checks the text layer: localization tables that fall back to another table, composing a phrase
 * from two keys, formatting that survives a broken template, joining a preposition with a
 * following article per language, the language list that decides which language is played, and
 * that every prompt key the whack and snake games can ask for exists in both shipped string
 * tables. Each test builds its own tables from inline or shipped JSON, so no state is shared
 * between tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.Content;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Runtime;
using DralaRia.MiniGames.Snake;
using DralaRia.MiniGames.Whack;
using Xunit;

namespace DralaRia.Tests.Content
{
    public class TextTests
    {
        /// <summary>
        /// Contractions.Apply joins a preposition with the next word only where this mark sits
        /// between them; unmarked text is left alone, as the last case of the contraction test
        /// shows.
        /// </summary>
        const char M = Contractions.Mark;

        [Fact]
        public void MissingKeysComposedPhrasesAndBadTemplates()
        {
            // The template under 'bad' has an unclosed placeholder; it is used below to show that
            // Format hands the raw template back instead of throwing.
            var spanish = LocalizationTable.FromJson("es", "{'go':'Vas a {0}.', 'hello':'Hola', 'place.park':'el parque', 'bad':'{0'}");
            // Spanish is passed as the fallback, so keys English lacks, such as 'hello', are
            // looked up there; 'go.place.park' is a whole-phrase entry for composing 'go' with
            // 'place.park'.
            var english = LocalizationTable.FromJson("en", "{'go':'You go to {0}.', 'go.place.park':'Off to the park!'}", spanish);

            // A key found in neither table comes back as itself with a '#' prefix, so a missing
            // string stays visible instead of blank.
            Assert.Equal("#nothing", english.Get("nothing"));
            Assert.True(english.Has("hello"));
            // Compose uses the combined key 'go.place.park' when it exists, so the hand-written
            // phrase wins over filling {0} with the place text.
            Assert.Equal("Off to the park!", english.Compose("go", "place.park"));
            // Spanish has no combined key, so 'el parque' fills {0}; the test expects 'a el' to be
            // joined into 'al', so Compose contracts across the placeholder.
            Assert.Equal("Vas al parque.", spanish.Compose("go", "place.park"));
            // Format returns the stored template unchanged when it cannot be filled, rather than
            // throwing.
            Assert.Equal("{0", spanish.Format("bad", 1));
            // A null key gives an empty string, not the '#' form used for unknown keys.
            Assert.Equal(string.Empty, english.Get(null));
        }

        [Fact]
        public void EachLanguageJoinsItsOwnPrepositionsAndArticles()
        {
            Assert.Equal("Vengo del mar", Contractions.Apply("es", "Vengo de " + M + "el mar"));
            Assert.Equal("Vaig per al parc", Contractions.Apply("ca", "Vaig per a " + M + "el parc"));
            // Catalan 'de' before a vowel is elided to "d'" with no space.
            Assert.Equal("Ve d'Andorra", Contractions.Apply("ca", "Ve de " + M + "Andorra"));
            Assert.Equal("Je vais au parc", Contractions.Apply("fr", "Je vais à " + M + "le parc"));
            Assert.Equal("Estou na praia", Contractions.Apply("pt", "Estou em " + M + "a praia"));
            Assert.Equal("Vado nel bosco", Contractions.Apply("it", "Vado in " + M + "il bosco"));
            // The expected output leaves this marked pair unjoined.
            Assert.Equal("Di il bosco", Contractions.Apply("it", "Di " + M + "il bosco"));
            // An unknown language code joins nothing and only drops the mark.
            Assert.Equal("de el mar", Contractions.Apply("xx", "de " + M + "el mar"));
            // Without the mark nothing is joined, even in a language with rules.
            Assert.Equal("de el mar", Contractions.Apply("es", "de el mar"));
        }

        [Fact]
        public void TheLanguageListPlaysOnlyReadyLanguagesAndAlwaysSpanish()
        {
            var languages = LanguageList.Load("{version:1, languages:[{code:'es', name:'Español', script:'latin'},"
                + " {code:'en', name:'English', script:'latin', ready:true}, {code:'ar', name:'العربية', script:'arabic', rtl:true}]}");

            // Playable matches codes ignoring case ('EN' gives 'en'); 'ar' is listed but not ready
            // and 'zz' is not listed, so both fall back to 'es'.
            Assert.Equal(("en", "es", "es"), (languages.Playable("EN"), languages.Playable("ar"), languages.Playable("zz")));
            // Spanish counts as ready even though its entry has no ready flag.
            Assert.True(languages.Find("es").Ready);
            Assert.False(languages.Find("ar").FontCanWrite);
            // A list without Spanish is refused, since Spanish is the fallback for every other
            // language.
            Assert.Throws<FormatException>(() => LanguageList.Load("{languages:[{code:'en', name:'English'}]}"));
            // Codes that differ only in case count as duplicates and are refused.
            Assert.Throws<FormatException>(() => LanguageList.Load("{languages:[{code:'es', name:'Español'}, {code:'ES', name:'Otra'}]}"));
        }

        [Fact]
        public void EveryPromptTheWhackAndSnakeGamesAskShowsAsTextInBothLanguages()
        {
            var spanish = LocalizationTable.FromJson("es", Shipped.Text("strings_es"));
            var english = LocalizationTable.FromJson("en", Shipped.Text("strings_en"), spanish);
            // The shipped question banks and Spanish word list are loaded into the built-in games
            // for language 'es', so prompts come from the real content.
            var games = QuestionGames.Register(MiniGameFactory.WithBuiltInGames(null), ZennebexContentLoader.LoadQuestionBanks(Shipped.Text("question_banks")),
                null, ZennebexContentLoader.LoadWordList(Shipped.Text("spanish_words")), "es", null);
            var asked = new HashSet<string>();
            // Every whack or snake activity kind is created 12 × 40 = 480 times, across levels 1
            // to 12 and seeds 0 to 39, so prompts that depend on level and seed are gathered too.
            foreach (string kind in ContentLoader.LoadActivities(Shipped.Text("activities")).All.Select(a => a.Game).Where(g => g.StartsWith("whack.") || g.StartsWith("snake.")))
                for (int level = 1; level <= 12; level++)
                    for (int seed = 0; seed < 40; seed++)
                    {
                        var game = games.Create(kind);
                        game.Initialize(new MiniGameSetup(0.5, new Dictionary<string, double> { ["startLevel"] = level }, seed));
                        // The snake's sign asks for "snake." and the puzzle's prompt, as the HUD does.
                        asked.Add(game is SnakeGame snake ? "snake." + snake.Puzzle.PromptKey : ((WhackGame)game).PromptKey);
                    }

            // Proves the sweep reached an English-colours whack prompt, so an empty or too small
            // set cannot let the next check pass.
            Assert.Contains("whack.en.colours", asked);
            // The key is also the failure message, so a missing string names itself.
            Assert.All(asked, key => Assert.True(spanish.Has(key) && english.Has(key), key));
        }
    }
}
