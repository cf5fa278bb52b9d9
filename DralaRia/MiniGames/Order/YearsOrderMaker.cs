using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DralaRia.MiniGames.Order
{
    /// <summary>
    /// Puts dated events, inventions or landmarks of Spain in the order they happened.
    ///
    /// Early rounds pick facts far apart in time, later ones ever closer together.
    /// </summary>
    public sealed class YearsOrderMaker : OrderMaker
    {
        /// <summary>
        /// Years before the common era are negative, so sorting by year puts them first; for
        /// example -44 sorts ahead of 79.
        /// </summary>
        public static readonly (string Text, int Year)[] Events =
        {
            ("giza", -2560), ("olympics", -776), ("rome", -753), ("alexander", -323), ("qin", -221),
            ("caesar", -44), ("pompeii", 79), ("rome_falls", 476), ("charlemagne", 800), ("magna_carta", 1215),
            ("marco_polo", 1271), ("tenochtitlan", 1325), ("black_death", 1347), ("constantinople", 1453),
            ("columbus", 1492), ("elcano", 1522), ("galileo", 1609), ("newton", 1687), ("usa", 1776),
            ("french_revolution", 1789), ("napoleon", 1804), ("railway", 1825), ("darwin", 1859), ("modern_olympics", 1896),
            ("titanic", 1912), ("ww1", 1914), ("tutankhamun", 1922), ("ww2_end", 1945), ("sputnik", 1957),
            ("gagarin", 1961), ("moon", 1969), ("berlin_wall", 1989), ("first_website", 1991), ("mandela", 1994),
            ("iss", 2000), ("euro", 2002)
        };

        public static readonly (string Text, int Year)[] Inventions =
        {
            ("paper", 105), ("gutenberg", 1455), ("telescope", 1608), ("steam", 1769), ("balloon", 1783),
            ("vaccine", 1796), ("battery", 1800), ("locomotive", 1804), ("bicycle", 1817), ("photo", 1826),
            ("telegraph", 1844), ("dynamite", 1867), ("telephone", 1876), ("bulb", 1879), ("car", 1886),
            ("cinema", 1895), ("plane", 1903), ("tv", 1926), ("penicillin", 1928), ("computer", 1946),
            ("transistor", 1947), ("email", 1971), ("mobile", 1973)
        };

        public static readonly (string Text, int Year)[] Spain =
        {
            ("ampurias", -218), ("numancia", -133), ("gibraltar", 711), ("covadonga", 722), ("cordoba", 785),
            ("navas", 1212), ("monarchs", 1469), ("granada", 1492), ("elcano_es", 1522), ("quijote", 1605),
            ("meninas", 1656), ("succession", 1701), ("independence", 1808), ("cadiz", 1812), ("prado", 1819),
            ("mataro", 1848), ("first_republic", 1873), ("sagrada", 1882), ("second_republic", 1931), ("civil_war", 1936),
            ("constitution", 1978), ("europe", 1986), ("barcelona92", 1992), ("world_cup", 2010)
        };

        private readonly (string Text, int Year)[] _facts;
        // The locale key for each fact's words, one prefix per list.
        private readonly string _keyPrefix;
        private readonly string _askKey;

        public static YearsOrderMaker History() => new YearsOrderMaker(Events, "order.event.", "order.timeline.ask");
        public static YearsOrderMaker OfSpain() => new YearsOrderMaker(Spain, "order.spain.", "order.spain.ask");
        public static YearsOrderMaker Inventing() => new YearsOrderMaker(Inventions, "order.invention.", "order.inventions.ask");

        public YearsOrderMaker((string Text, int Year)[] facts, string keyPrefix, string askKey)
        {
            // Eight facts is the floor, which leaves room for six picks even at small gaps.
            if (facts == null || facts.Length < 8)
                throw new ArgumentException("A timeline needs at least eight facts.", nameof(facts));
            _facts = facts;
            _keyPrefix = keyPrefix ?? throw new ArgumentNullException(nameof(keyPrefix));
            _askKey = askKey ?? throw new ArgumentNullException(nameof(askKey));
        }

        // Facts to put in order at each level.
        static readonly int[] Counts = { 3, 3, 4, 4, 5, 5, 6, 6, 6, 6 };

        // The fewest years between any two picked facts at each level.
        static readonly int[] Gaps = { 400, 200, 120, 80, 50, 30, 20, 12, 6, 1 };

        public override int Levels => Counts.Length;

        public override OrderPuzzle Make(int level, Random random)
        {
            // Out-of-range levels are clamped to 1 to 10.
            level = Math.Max(1, Math.Min(Levels, level));
            int count = Counts[level - 1];

            List<(string Text, int Year)> picked = null;
            int gap = Gaps[level - 1];

            // A random run can come out cramped, and after enough tries for that to be bad luck
            // rather than an accident of the run, the gap is halved instead of calling up a new
            // run every time.
            while (picked == null)
            {
                // Sixty tries at one gap, then the gap halves; for example 400 becomes 200, 100,
                // 50 and so on down to 1.
                for (int attempt = 0; attempt < 60 && picked == null; attempt++)
                    picked = Pick(random, count, gap);
                // The gap never drops below 1, so two facts from the same year never land in one
                // puzzle, and with eight facts of differing years a pick always comes out.
                gap = Math.Max(1, gap / 2);
            }

            picked.Sort((a, b) => a.Year.CompareTo(b.Year));

            var puzzle = new OrderPuzzle
            {
                PromptKey = _askKey,
                WhyKey = "q.why.order.timeline." + picked.Count,
                ValueKey = "order.year",
                Strip = true,
                Values = new List<string>(),

                // Levels 1 to 7 have no clock; from level 8 on it keeps getting shorter.
                TimeLimit = level >= 8 ? 40 - 5 * (level - 8) : 0
            };
            foreach (var p in picked)
            {
                // A prefix per list, because the names have to stay unique across them.
                puzzle.Items.Add(_keyPrefix + p.Text);
                // Years are written with the invariant culture so the minus sign and digits do not
                // change with the locale.
                puzzle.Values.Add(p.Year.ToString(CultureInfo.InvariantCulture));
            }
            // Each argument gets an @ in front so it is read as a key to look up, not as text.
            puzzle.WhyArgs = puzzle.Items.Select(i => "@" + i).ToArray();
            return puzzle;
        }

        // Facts chosen so no two sit closer than the gap.
        private List<(string Text, int Year)> Pick(Random random, int count, int gap)
        {
            var order = new List<int>();
            // Inserting each index at a random place makes a random order of every fact.
            for (int i = 0; i < _facts.Length; i++) order.Insert(random.Next(order.Count + 1), i);

            var picked = new List<(string Text, int Year)>();
            foreach (int i in order)
            {
                var fact = _facts[i];
                // Facts are taken greedily in that order; a run that gets stuck short returns
                // null, even if another choice would have fit.
                if (picked.TrueForAll(p => Math.Abs(p.Year - fact.Year) >= gap)) picked.Add(fact);
                if (picked.Count == count) return picked;
            }
            return null;
        }
    }
}
