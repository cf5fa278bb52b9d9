/*
 * Loads the shipped language, string, name, activity, word and question-bank files and checks how
 * they behave once loaded. Covered are English falling back to Spanish strings, name lists
 * merging, number words converting both ways, the seasons question game, and translations laid
 * over the question banks. Blank, null or malformed content must throw FormatException.
 */
using System;
using System.Linq;
using DralaRia.Content;
using DralaRia.MiniGames.Questions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DralaRia.Tests.Content
{
    /// <summary>Each loader reads the file the game ships.</summary>
    public class ShippedContentTests
    {
        [Fact]
        public void LanguagesLoad()
        {
            var languages = LanguageList.Load(Shipped.Text("languages"));
            // A listed code is kept as it is, and an unknown code gives es.
            Assert.Equal(("en", "es"), (languages.Playable("en"), languages.Playable("xx")));
        }

        [Fact]
        public void StringsLoadOverSpanishAndJoinArticles()
        {
            var spanish = LocalizationTable.FromJson("es", Shipped.Text("strings_es"));
            // English is built over the Spanish table, so a key English lacks is answered from
            // Spanish. The order.alphabet.ask assert below relies on this.
            var english = LocalizationTable.FromJson("en", Shipped.Text("strings_en"), spanish);

            Assert.Equal("Llegando al menú del café", spanish.Format("ferry.arrive", spanish.Get("clue.menu.name")));
            Assert.Equal("New place: Zennebex!", english.Format("discovery.new_place", "Zennebex"));
            Assert.Equal(spanish.Get("order.alphabet.ask"), english.Get("order.alphabet.ask"));
        }

        [Fact]
        public void EnglishHasEveryLineButThoseOfTheGamesOnlySpanishGets()
        {
            // The number and image games, and the makers that need the Spanish word list or the number
            // words, are registered only in Spanish.
            string[] spanishOnly =
            {
                "minigame.controls.number_code", "minigame.number_code.", "q.why.number_code.",
                "minigame.controls.number_memory", "minigame.number_memory.", "q.why.number_memory.",
                "minigame.controls.word_images", "minigame.word_images_", "q.why.word_images",
                "order.alphabet.", "q.why.order.alphabet", "q.code_reverse.", "q.why.code_reverse.",
                "q.dates.code", "q.dates.study", "q.syllables.", "q.why.syllables.",
                "q.rhyme.ask.full", "q.why.rhymes.full", "q.why.rhymes.stressed"
            };
            var english = JObject.Parse(Shipped.Text("strings_en"));
            // Every Spanish key must exist in English unless it starts with one of the
            // Spanish-only prefixes. Because the StartsWith match is ordinal, it compares exact
            // characters.
            var missing = JObject.Parse(Shipped.Text("strings_es")).Properties().Select(p => p.Name)
                .Where(key => english.Property(key) == null && !spanishOnly.Any(family => key.StartsWith(family, StringComparison.Ordinal)));

            Assert.Empty(missing);
        }

        [Fact]
        public void FirstNamesLoadAndTheLanguagesNamesMergeIn()
        {
            var names = ContentLoader.LoadFirstNames(Shipped.Text("names_es"));
            var english = ContentLoader.LoadFirstNames(Shipped.Text("names_en"));
            // Merging keeps the Spanish names and adds the English ones. The suggestions
            // afterwards equal the English list.
            names.Merge(english);

            Assert.True(names.Contains("lucia") && names.Contains("Oliver"));
            Assert.Equal(english.Suggestions, names.Suggestions);
            // A file with no names is refused.
            Assert.Throws<FormatException>(() => ContentLoader.LoadFirstNames("{version:1, names:[], suggestions:[]}"));
        }

        [Fact]
        public void ActivitiesLoadOnePerSpot()
        {
            var activities = ContentLoader.LoadActivities(Shipped.Text("activities"));
            int listed = JObject.Parse(Shipped.Text("activities"))["activities"].Count();
            var first = activities.All[0];

            Assert.Equal(listed, activities.All.Count);
            // TryGetForSpot returns the very same activity instance for its spot.
            Assert.True(activities.TryGetForSpot(first.Spot, out var found) && found == first);
        }

        [Fact]
        public void EnglishWordsLoad() =>
            Assert.True(ContentLoader.LoadWords(Shipped.Text("english_words")).MaxLevel >= 1);

        [Fact]
        public void NumberWordsLoadForEveryNumber()
        {
            var words = NumberWordsLoader.Load(Shipped.Text("number_words"));
            // Every number from 0 to 100 must turn into a word and back into the same number.
            Assert.All(Enumerable.Range(0, 101), n => Assert.Equal(n, words.NumberOf(words.Word(n))));
            // A code with a leading zero, such as 07, has a pair.
            Assert.NotNull(words.Pair("07"));
            Assert.Throws<FormatException>(() => NumberWordsLoader.Load("{version:1, code:[], words:[], leadingZero:[]}"));
        }

        [Fact]
        public void ZennebexBanksLoad()
        {
            Assert.True(ZennebexContentLoader.LoadReadingTexts(Shipped.Text("reading_texts")).Count > 0);
            Assert.True(ZennebexContentLoader.LoadWordImages(Shipped.Text("word_images")).Count > 0);
            Assert.NotEmpty(ZennebexContentLoader.LoadReflections(Shipped.Text("reflections")).Sets);
            Assert.NotEmpty(ZennebexContentLoader.LoadWordList(Shipped.Text("spanish_words")).Nouns());
            Assert.NotEmpty(ZennebexContentLoader.LoadWordGames(Shipped.Text("word_games_en")).Words);
            Assert.NotEmpty(ZennebexContentLoader.LoadQuestionBanks(Shipped.Text("question_banks")).Sets);
        }

        [Fact]
        public void TheSeasonsGameAnswersEachMonthWithItsOwnSeason()
        {
            string[] seasons = { "invierno", "invierno", "primavera", "primavera", "primavera", "verano", "verano", "verano", "otoño", "otoño", "otoño", "invierno" };
            string[] months = { "enero", "febrero", "marzo", "abril", "mayo", "junio", "julio", "agosto", "septiembre", "octubre", "noviembre", "diciembre" };
            // The seasons_harvest entry is a factory, and invoking it gives the maker.
            var maker = QuestionGames.All(ZennebexContentLoader.LoadQuestionBanks(Shipped.Text("question_banks")), null)["seasons_harvest"]();
            for (int seed = 0; seed < 24; seed++)
            {
                var question = maker.Make(1, new Random(seed));
                // Each seed's month, read from the first prompt argument, is looked up in months.
                // Its season at the same index must be the option marked as the answer.
                Assert.Equal(seasons[Array.IndexOf(months, question.PromptArgs[0])], question.Options[question.Answer]);
            }
        }

        [Fact]
        public void ATranslationIsLaidOverTheQuestionBanks()
        {
            const string Set = "{id:'ID', items:[{level:1, prompt:'Capital of Spain?', answer:'Madrid', wrong:['Seville','Valencia']}]}";
            // The second argument is a translation laid over the shipped banks. It replaces the
            // word list and the items of sets the banks already have.
            var banks = ZennebexContentLoader.LoadQuestionBanks(Shipped.Text("question_banks"),
                "{words:['sun','moon'], sets:[" + Set.Replace("ID", "capitals") + "," + Set.Replace("ID", "nowhere") + "]}");

            Assert.Equal(new[] { "sun", "moon" }, banks.Words);
            Assert.True(banks.TryGet("capitals", out var capitals));
            Assert.Equal("Capital of Spain?", Assert.Single(capitals.Items).Prompt);
            // A translated set whose id the shipped banks lack is not added.
            Assert.False(banks.TryGet("nowhere", out _));
            // A truncated translation is refused.
            Assert.Throws<FormatException>(() => ZennebexContentLoader.LoadQuestionBanks(Shipped.Text("question_banks"), "{words:"));
        }

        [Fact]
        public void BlankOrNullContentIsRefused()
        {
            Assert.Throws<FormatException>(() => ContentLoader.LoadActivities(" "));
            Assert.Throws<FormatException>(() => ContentLoader.LoadCosmetics("null"));
            Assert.Throws<FormatException>(() => ZennebexContentLoader.LoadReflections(""));
        }
    }
}
