using System;
using DralaRia.Content;
using Xunit;

namespace DralaRia.Tests.Content
{
    public class TextTests
    {
        const char M = Contractions.Mark;

        [Fact]
        public void MissingKeysComposedPhrasesAndBadTemplates()
        {
            var spanish = LocalizationTable.FromJson("es", "{'go':'Vas a {0}.', 'hello':'Hola', 'place.park':'el parque', 'bad':'{0'}");
            var english = LocalizationTable.FromJson("en", "{'go':'You go to {0}.', 'go.place.park':'Off to the park!'}", spanish);

            Assert.Equal("#nothing", english.Get("nothing"));
            Assert.True(english.Has("hello"));
            Assert.Equal("Off to the park!", english.Compose("go", "place.park"));
            Assert.Equal("Vas al parque.", spanish.Compose("go", "place.park"));
            Assert.Equal("{0", spanish.Format("bad", 1));
            Assert.Equal(string.Empty, english.Get(null));
        }

        [Fact]
        public void EachLanguageJoinsItsOwnPrepositionsAndArticles()
        {
            Assert.Equal("Vengo del mar", Contractions.Apply("es", "Vengo de " + M + "el mar"));
            Assert.Equal("Vaig per al parc", Contractions.Apply("ca", "Vaig per a " + M + "el parc"));
            Assert.Equal("Ve d'Andorra", Contractions.Apply("ca", "Ve de " + M + "Andorra"));
            Assert.Equal("Je vais au parc", Contractions.Apply("fr", "Je vais à " + M + "le parc"));
            Assert.Equal("Estou na praia", Contractions.Apply("pt", "Estou em " + M + "a praia"));
            Assert.Equal("Vado nel bosco", Contractions.Apply("it", "Vado in " + M + "il bosco"));
            Assert.Equal("Di il bosco", Contractions.Apply("it", "Di " + M + "il bosco"));
            Assert.Equal("de el mar", Contractions.Apply("xx", "de " + M + "el mar"));
            Assert.Equal("de el mar", Contractions.Apply("es", "de el mar"));
        }

        [Fact]
        public void TheLanguageListPlaysOnlyReadyLanguagesAndAlwaysSpanish()
        {
            var languages = LanguageList.Load("{version:1, languages:[{code:'es', name:'Español', script:'latin'},"
                + " {code:'en', name:'English', script:'latin', ready:true}, {code:'ar', name:'العربية', script:'arabic', rtl:true}]}");

            Assert.Equal(("en", "es", "es"), (languages.Playable("EN"), languages.Playable("ar"), languages.Playable("zz")));
            Assert.True(languages.Find("es").Ready);
            Assert.False(languages.Find("ar").FontCanWrite);
            Assert.Throws<FormatException>(() => LanguageList.Load("{languages:[{code:'en', name:'English'}]}"));
            Assert.Throws<FormatException>(() => LanguageList.Load("{languages:[{code:'es', name:'Español'}, {code:'ES', name:'Otra'}]}"));
        }
    }
}
