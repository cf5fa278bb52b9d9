/*
 * Collects every question game into one table that maps a kind name to a maker factory. It joins a
 * fixed set of built-in generators with games that exist only when content supports them: local or
 * bank word lists, a Spanish word list, skill-game content, question-bank sets and number words.
 * The language decides which word source feeds the word games, and Spanish-only bank sets drop out
 * on other languages. Register prefixes each table key with "q." to make a factory kind, and each
 * creation wraps a fresh maker in a ChoiceGame that shares one answer history per kind. It then
 * hands the factory and the same content to every other game family's registration. Name clashes
 * raise FormatException while the table is built, before Register adds anything to the factory.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Archery;
using DralaRia.MiniGames.Area;
using DralaRia.MiniGames.Bells;
using DralaRia.MiniGames.BigFish;
using DralaRia.MiniGames.Bricks;
using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.ClockStop;
using DralaRia.MiniGames.CoinRain;
using DralaRia.MiniGames.Code;
using DralaRia.MiniGames.Cave;
using DralaRia.MiniGames.Cross;
using DralaRia.MiniGames.Darts;
using DralaRia.MiniGames.Defend;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Drum;
using DralaRia.MiniGames.Fall;
using DralaRia.MiniGames.Flap;
using DralaRia.MiniGames.FoodChain;
using DralaRia.MiniGames.Frog;
using DralaRia.MiniGames.Glide;
using DralaRia.MiniGames.Hidden;
using DralaRia.MiniGames.Hop;
using DralaRia.MiniGames.Hunt;
using DralaRia.MiniGames.Jug;
using DralaRia.MiniGames.Link;
using DralaRia.MiniGames.Magnet;
using DralaRia.MiniGames.Maze;
using DralaRia.MiniGames.Melody;
using DralaRia.MiniGames.MemDuel;
using DralaRia.MiniGames.Merge;
using DralaRia.MiniGames.Mines;
using DralaRia.MiniGames.Nono;
using DralaRia.MiniGames.Orbit;
using DralaRia.MiniGames.Order;
using DralaRia.MiniGames.Paddles;
using DralaRia.MiniGames.Painting;
using DralaRia.MiniGames.Pantry;
using DralaRia.MiniGames.Piano;
using DralaRia.MiniGames.Pieces;
using DralaRia.MiniGames.Raft;
using DralaRia.MiniGames.Robot;
using DralaRia.MiniGames.Rope;
using DralaRia.MiniGames.Runtime;
using DralaRia.MiniGames.Safe;
using DralaRia.MiniGames.Search;
using DralaRia.MiniGames.Shop;
using DralaRia.MiniGames.Slice;
using DralaRia.MiniGames.Snake;
using DralaRia.MiniGames.Spell;
using DralaRia.MiniGames.Spot;
using DralaRia.MiniGames.Stand;
using DralaRia.MiniGames.Till;
using DralaRia.MiniGames.Tower;
using DralaRia.MiniGames.Trios;
using DralaRia.MiniGames.Whack;
using DralaRia.MiniGames.Bubbles;
using DralaRia.MiniGames.Land;
using DralaRia.MiniGames.Questions.Makers;
using DralaRia.MiniGames.Flow;

namespace DralaRia.MiniGames.Questions
{
    /// <summary>
    /// The built-in question games, as data: the user-facing kind ("q.ids"), the generator, and the
    /// answer history each kind keeps so the just-answered question does not come right back.
    /// </summary>
    public static class QuestionGames
    {
        /// <summary>The prefix every question game's wire kind shares, so anyone can tell them apart.</summary>
        public const string Prefix = "q.";

        /// <summary>
        /// The question-bank set the dates game draws from; without number words it plays as a
        /// plain bank set.
        /// </summary>
        public const string DatesSet = "dates";

        /// <summary>
        /// Question cards written in Spanish: the spelling and accents games compute on Spanish
        /// words, so the language switch leaves them out.
        /// </summary>
        public static readonly HashSet<string> SpanishOnlySets = new HashSet<string>(StringComparer.Ordinal) { "spelling", "accents" };

        /// <summary>The built-in question games, keyed by their user-facing kind name.</summary>
        public static IReadOnlyDictionary<string, Func<QuestionMaker>> Makers { get; } =
            new Dictionary<string, Func<QuestionMaker>>(StringComparer.Ordinal)
            {
                ["number_line"] = () => new NumberLineMaker(),
                ["times_tables"] = () => new TimesTablesMaker(),
                ["word_problems"] = () => new WordProblemsMaker(),
                ["fractions"] = () => new FractionsMaker(),
                ["quick_math"] = () => new QuickMathMaker(),
                ["compare"] = () => new CompareMaker(),
                ["division"] = () => new DivisionMaker(),
                ["estimate"] = () => new EstimateMaker(),
                ["clock"] = () => new ClockMaker(),
                ["what_next"] = () => new WhatNextMaker(),
                ["detective"] = () => new DetectiveMaker(),
                ["robot"] = () => new Makers.RobotMaker(),
                ["matrix"] = () => new MatrixMaker(),
                ["odd_one"] = () => new OddOneMaker(),
                ["scales"] = () => new ScalesMaker(),
                ["sudoku"] = () => new SudokuMaker(),
                ["true_false"] = () => new TrueFalseMaker(),
                ["go_no_go"] = () => new GoNoGoMaker(),
                ["switch_rule"] = () => new SwitchRuleMaker(),
                ["spot_difference"] = () => new SpotDifferenceMaker(),
                ["stroop"] = () => new StroopMaker(),
                ["flanker"] = () => new FlankerMaker(),
                ["count_targets"] = () => new CountTargetsMaker(),
                ["visual_search"] = () => new VisualSearchMaker(),
                ["mental_rotation"] = () => new MentalRotationMaker(),
                ["simon_says"] = () => new SimonSaysMaker(),
                ["speed_match"] = () => new SpeedMatchMaker(),
                ["memory_matrix"] = () => new MemoryMatrixMaker(),
                ["n_back"] = () => new NBackMaker(),
                ["digit_span"] = () => new DigitSpanMaker(),
                ["what_changed"] = () => new WhatChangedMaker(),
                ["whats_missing"] = () => new WhatsMissingMaker(),
                ["order_memory"] = () => new OrderMemoryMaker(),
                ["color_mixing"] = () => new ColorMixingMaker(),
                ["symmetry"] = () => new SymmetryMaker(),
                ["count_squares"] = () => new CountSquaresMaker(),
                ["warm_cool"] = () => new WarmCoolMaker(),
                ["shades"] = () => new ShadesMaker(),
                ["pixel_memory"] = () => new PixelMemoryMaker(),
                ["pattern_tiles"] = () => new PatternTilesMaker(),
                ["complementary"] = () => new ComplementaryMaker(),
                ["pitch"] = () => new PitchHighLowMaker(),
                ["same_melody"] = () => new SameMelodyMaker(),
                ["count_notes"] = () => new CountNotesMaker(),
                ["melody_direction"] = () => new MelodyDirectionMaker(),
                ["echo"] = () => new EchoMaker(),
                ["intervals"] = () => new IntervalsMaker(),
                ["major_minor"] = () => new MajorMinorMaker(),
                ["note_name"] = () => new NoteNameMaker(),
                ["number_flash"] = () => new NumberFlashMaker(),
                ["roman_numerals"] = () => new RomanNumeralsMaker(),
                ["centuries"] = () => new CenturiesMaker(),
                ["compass"] = () => new CompassMaker(),
                ["coordinates"] = () => new CoordinatesMaker(),
                ["map_distance"] = () => new MapDistanceMaker(),
                ["simple_interest"] = () => new InterestMaker(),
            };

        /// <summary>
        /// The games built from content - word lists, skill content and question-bank sets - keyed
        /// by their id.
        /// </summary>
        public static Dictionary<string, Func<QuestionMaker>> ContentMakers(QuestionBank bank, NumberWords numberWords, WordList wordList = null, string language = null, WordGames localWords = null)
        {
            // Ordinal keys make lookups case-sensitive, so "Clock" and "clock" would be different
            // games; the built-in table and All use the same comparer.
            Dictionary<string, Func<QuestionMaker>> makers = new Dictionary<string, Func<QuestionMaker>>(StringComparer.Ordinal);

            // Off Spanish the Spanish word list is discarded by nulling the parameter, so every
            // later wordList branch (list-based scrambled, syllables and list rhymes) can only
            // fire on Spanish. A null or empty language counts as Spanish here.
            if (!IsSpanish(language))
            {
                wordList = null;
                // Sixteen is the minimum pool for every list-driven game in this method. Local
                // words that reach it win over the bank's words, and only they also give
                // scrambled, because the bank fallback adds just the three pair-style games.
                if (localWords != null && localWords.Words.Count >= 16)
                {
                    // Read into a local once, so each lambda captures this list, and every call
                    // builds a new maker over that same list.
                    IReadOnlyList<string> local = localWords.Words;
                    makers["shopping_list"] = () => new ShoppingListMaker(local);
                    makers["word_pairs"] = () => new WordPairsMaker(local);
                    makers["chain"] = () => new ChainStoryMaker(local);
                    makers["scrambled"] = () => new ScrambledMaker(local);
                }
                else if (bank != null && bank.Words.Count >= 16)
                {
                    IReadOnlyList<string> english = bank.Words;
                    makers["shopping_list"] = () => new ShoppingListMaker(english);
                    makers["word_pairs"] = () => new WordPairsMaker(english);
                    makers["chain"] = () => new ChainStoryMaker(english);
                }
                // Rhyme groups need only four rhyme entries, a threshold separate from the 16-word
                // rule and independent of which word pool won above.
                if (localWords != null && localWords.Rhymes.Count >= 4)
                {
                    makers["rhymes"] = () => new RhymeGroupsMaker(localWords);
                }
            }

            // Prefers the Spanish list's nouns and falls back to the bank's words. Off Spanish
            // wordList is already null, so this can only be bank words or null, and the result is
            // used only under the Spanish checks below. Nouns() is called twice when it wins.
            IReadOnlyList<string> nouns = wordList != null && wordList.Nouns().Count >= 16
                ? wordList.Nouns()
                : (bank != null && bank.Words.Count >= 16 ? bank.Words : null);
            // On Spanish the pair-style games take the noun pool, so local words never reach them
            // there.
            if (nouns != null && IsSpanish(language))
            {
                makers["shopping_list"] = () => new ShoppingListMaker(nouns);
                makers["word_pairs"] = () => new WordPairsMaker(nouns);
                makers["chain"] = () => new ChainStoryMaker(nouns);
            }
            // The list-based scrambled game uses every listed word, not only nouns. Syllables
            // takes the list itself rather than plain strings.
            if (wordList != null && wordList.Words.Count >= 16)
            {
                // Word texts are copied once, when the table is built, into one list that every
                // maker of this kind shares.
                List<string> all = new List<string>();
                foreach (ListedWord word in wordList.Words)
                {
                    all.Add(word.Text);
                }
                makers["scrambled"] = () => new ScrambledMaker(all);
                makers["syllables"] = () => new SyllablesMaker(wordList);
            }
            else if (nouns != null && IsSpanish(language))
            {
                // Without a big enough list, Spanish scrambled falls back to the noun pool; if
                // that is null too, no scrambled game exists on Spanish.
                makers["scrambled"] = () => new ScrambledMaker(nouns);
            }
            // A null bank or a bank without skill content skips every game in the block below at
            // once.
            SkillGameContent skill = bank?.SkillGames;
            if (skill != null)
            {
                makers["fillers"] = () => new FillersMaker(skill);
                makers["customer_change"] = () => new ChangeMaker(skill);
                makers["customer_needs"] = () => new CustomerNeedsMaker(skill);
                makers["fair_deal"] = () => new FairDealMaker(skill);
                makers["split_tasks"] = () => new SplitTasksMaker(skill);
                makers["turn_taking"] = () => new TurnsMaker(skill);
                makers["duo_clues"] = () => new DuoCluesMaker(skill);
                makers["weekly_budget"] = () => new BudgetMaker(skill);
                makers["saving_goal"] = () => new SavingGoalMaker(skill);
                makers["compare_prices"] = () => new ComparePricesMaker(skill);
                makers["need_or_want"] = () => new NeedOrWantMaker(skill);
                makers["cost_price"] = () => new CostPriceMaker(skill);
                makers["lemonade_stand"] = () => new Makers.StandMaker(skill);
                makers["code_blocks"] = () => new CodeBlocksMaker(skill);
                makers["loops"] = () => new LoopsMaker(skill);
                makers["find_bug"] = () => new FindBugMaker(skill);
                makers["guide_robot"] = () => new GuideRobotMaker(skill);
                makers["chess_problems"] = () => new ChessMaker(skill);
                // Some entries here take no content, yet they still appear only when skill content
                // exists, because they sit inside this check.
                makers["checkers"] = () => new CheckersMaker();
                makers["think_ahead"] = () => new ThinkAheadMaker();
                makers["class_vote"] = () => new ClassVoteMaker(skill);
                makers["fact_opinion"] = () => new FactOpinionMaker(skill);
                makers["passwords"] = () => new PasswordMaker(skill);
                // SortMaker is fed only the share items and six fixed string keys, unlike the
                // skill makers around it that take the whole content object.
                makers["share_or_not"] = () => new SortMaker(skill.ShareItems, "q.share.ask", "q.share.yes", "q.share.no", "q.share.which_yes", "q.share.which_no", "q.why.share_or_not");
                makers["bike_safety"] = () => new BikeMaker();
                makers["balanced_plate"] = () => new PlateMaker(skill);
                makers["recipe_reading"] = () => new RecipeReadingMaker(skill);
                makers["measures"] = () => new MeasuresMaker(skill);
                makers["sleep_habits"] = () => new SleepMaker();
                makers["sports_rules"] = () => new SportsRulesMaker();
                makers["move_rhythm"] = () => new RhythmMovesMaker(skill);
                makers["plan_afternoon"] = () => new PlanMaker(skill);
                makers["focus_blocks"] = () => new FocusMaker();
                makers["recycling"] = () => new RecycleMaker(skill);
                makers["save_water_light"] = () => new SaveMaker();
                makers["seasons_harvest"] = () => new SeasonsMaker(skill);
                makers["moon_phases"] = () => new MoonMaker(skill);
                makers["space_distances"] = () => new SpaceMaker();
                makers["comic_panels"] = () => new ComicMaker(skill);
                makers["light_shadow"] = () => new ShadowMaker();
            }
            // This needs a list, so like list-based scrambled it only applies on Spanish. Off
            // Spanish the rhymes key can only come from the local rhyme groups, so the two sources
            // never both write it.
            if (wordList != null && wordList.Words.Count >= 16)
            {
                makers["rhymes"] = () => new RhymesMaker(wordList);
            }
            if (bank != null)
            {
                // Bank sets come after the word and skill games, so the clash check below already
                // sees those keys. code_reverse is added later and is not checked.
                foreach (BankSet set in bank.Sets)
                {
                    // Per-iteration copy, so each lambda keeps the set from its own pass.
                    BankSet chosen = set;
                    // Spanish-only sets are skipped before the clash check, so off Spanish they
                    // can never cause one.
                    if (!IsSpanish(language) && SpanishOnlySets.Contains(set.Id))
                    {
                        continue;
                    }
                    // Any set whose id equals a game key already added throws. A second set with
                    // the same id as an earlier one also throws, because the first set's entry is
                    // already in the table.
                    if (makers.ContainsKey(set.Id))
                    {
                        throw new FormatException("Question set '" + set.Id + "' has the name of a word game.");
                    }
                    // The continue skips the plain BankMaker line, so the dates key gets exactly
                    // one maker.
                    if (set.Id == DatesSet && numberWords != null)
                    {
                        makers[set.Id] = () => new DatesMemoryMaker(chosen, numberWords);
                        continue;
                    }
                    makers[set.Id] = () => new BankMaker(chosen);
                }
            }
            // The dates game above only needs numberWords to be non-null, while this game also
            // requires IsComplete.
            if (numberWords != null && numberWords.IsComplete)
            {
                makers["code_reverse"] = () => new CodeReverseMaker(numberWords);
            }
            return makers;
        }

        /// <summary>The word pool the pair games draw from: on Spanish the list's nouns, else the bank's words; otherwise the local words, else the bank's words.</summary>
        public static IReadOnlyList<string> PairWords(QuestionBank bank, WordList wordList, string language, WordGames localWords)
        {
            // Mirrors the pool choice in ContentMakers: off Spanish the local words win over the
            // bank's and the Spanish list is ignored. Null means no pool reached 16 words.
            if (!IsSpanish(language))
            {
                return localWords != null && localWords.Words.Count >= 16
                    ? localWords.Words
                    : (bank != null && bank.Words.Count >= 16 ? bank.Words : null);
            }
            // On Spanish the list's nouns win, else the bank's words; callers must handle a null
            // result.
            return wordList != null && wordList.Nouns().Count >= 16
                ? wordList.Nouns()
                : (bank != null && bank.Words.Count >= 16 ? bank.Words : null);
        }

        public static bool IsSpanish(string language)
        {
            // Exact ordinal match: null, empty and "es" count as Spanish, while a value such as
            // "ES" or "es-ES" is treated as another language.
            return string.IsNullOrEmpty(language) || language == "es";
        }

        /// <summary>Every question game by itemType key - built-ins plus whatever content supports.</summary>
        public static Dictionary<string, Func<QuestionMaker>> All(QuestionBank bank, NumberWords numberWords, WordList wordList = null, string language = null, WordGames localWords = null)
        {
            // Built-ins are copied first, so a content key equal to one of them is caught by the
            // check below rather than overwriting the built-in.
            Dictionary<string, Func<QuestionMaker>> all = new Dictionary<string, Func<QuestionMaker>>(StringComparer.Ordinal);
            foreach (KeyValuePair<string, Func<QuestionMaker>> built in Makers)
            {
                all[built.Key] = built.Value;
            }
            // ContentMakers may itself throw on a bank-set clash before this loop starts.
            foreach (KeyValuePair<string, Func<QuestionMaker>> content in ContentMakers(bank, numberWords, wordList, language, localWords))
            {
                if (all.ContainsKey(content.Key))
                {
                    throw new FormatException("Question set '" + content.Key + "' has the name of a built-in game.");
                }
                all[content.Key] = content.Value;
            }
            return all;
        }

        /// <summary>The wire kind a game's <c>itemType</c> maps to.</summary>
        public static string KindFor(string id)
        {
            // For example, id "clock" gives the kind "q.clock"; the id is not checked.
            return Prefix + id;
        }

        /// <summary>The visible words the hidden-word game may bury: the active list on Spanish, the local words otherwise.</summary>
        private static IEnumerable<string> HiddenWords(WordList wordList, string language, WordGames localWords)
        {
            // Off Spanish this returns null when there are no local words, and the 16-word
            // threshold used elsewhere is not applied.
            if (!IsSpanish(language))
            {
                return localWords?.Words;
            }
            if (wordList == null)
            {
                return null;
            }
            // Builds a new list of texts on each call; on Spanish an empty word list yields an
            // empty list, not null.
            List<string> words = new List<string>();
            foreach (ListedWord word in wordList.Words)
            {
                words.Add(word.Text);
            }
            return words;
        }

        /// <summary>Registers every question game, and the other game families, with the factory.</summary>
        public static MiniGameFactory Register(MiniGameFactory factory, QuestionBank bank = null, NumberWords numberWords = null, WordList wordList = null, string language = null, WordGames localWords = null)
        {
            // A null factory returns null without reading any content, so callers that chain on
            // the result must check it.
            if (factory == null)
            {
                return null;
            }
            // A null language falls back to Typing.Language here, unlike a direct ContentMakers
            // call, where null means Spanish. All builds the whole table first, so a
            // FormatException leaves the factory untouched.
            foreach (KeyValuePair<string, Func<QuestionMaker>> entry in All(bank, numberWords, wordList, language ?? Typing.Language, localWords))
            {
                // kind and make are taken per entry, so each factory lambda keeps the values of
                // its own entry.
                string kind = KindFor(entry.Key);
                Func<QuestionMaker> make = entry.Value;
                // One history of size 400 per kind, made once at registration and shared by every
                // ChoiceGame of that kind, so repeats are tracked across games. Each game still
                // gets a fresh maker from make().
                QuestionHistory history = new QuestionHistory(400);
                factory.Register(kind, () => new ChoiceGame(kind, make(), history));
            }
            // The other families are registered after the question games and receive the same
            // content, with a null language resolved the same way.
            OrderGames.Register(factory, wordList, language ?? Typing.Language, skill: bank?.SkillGames);
            // CatchGames and the word-pair link games below share the pool from PairWords, so
            // changing its rules changes both.
            CatchGames.Register(factory, bank?.SkillGames, PairWords(bank, wordList, language ?? Typing.Language, localWords));
            CrossGames.Register(factory);
            WhackGames.Register(factory);
            SnakeGames.Register(factory);
            BigFishGames.Register(factory);
            CoinRainGames.Register(factory);
            DartsGames.Register(factory);
            MemDuelGames.Register(factory);
            FoodChainGames.Register(factory);
            ArcheryGames.Register(factory, bank);
            ClockStopGames.Register(factory);
            FallGames.Register(factory);
            FlapGames.Register(factory);
            BricksGames.Register(factory);
            MergeGames.Register(factory);
            DefendGames.Register(factory, skill: bank?.SkillGames);
            MinesGames.Register(factory);
            CodeGames.Register(factory);
            NonoGames.Register(factory);
            FlowGames.Register(factory);
            // The hidden-word game gets plain strings from HiddenWords, which may be null.
            HiddenWordGames.Register(factory, HiddenWords(wordList, language ?? Typing.Language, localWords), language ?? Typing.Language);
            HopGames.Register(factory);
            SliceGames.Register(factory);
            StandGames.Register(factory);
            AreaGames.Register(factory);
            JugGames.Register(factory);
            ShopGames.Register(factory, skill: bank?.SkillGames);
            MelodyGames.Register(factory);
            DrumGames.Register(factory);
            SafeGames.Register(factory);
            HuntGames.Register(factory);
            BellsGames.Register(factory);
            FrogGames.Register(factory);
            PiecesGames.Register(factory);
            TriosGames.Register(factory, bank);
            PaddlesGames.Register(factory, bank);
            PantryGames.Register(factory);
            TowerGames.Register(factory);
            RopeGames.Register(factory);
            LandGames.Register(factory);
            CaveGames.Register(factory, bank);
            RaftGames.Register(factory, bank);
            OrbitGames.Register(factory, bank);
            MagnetGames.Register(factory, bank);
            BubblesGames.Register(factory, bank?.SkillGames);
            GlideGames.Register(factory);
            LinkGames.RegisterBank(factory, bank);
            LinkGames.RegisterWordPairs(factory, PairWords(bank, wordList, language ?? Typing.Language, localWords));
            SearchGames.Register(factory, bank, language ?? Typing.Language);
            BankCatchGames.Register(factory, bank);
            // All is built a second time here, so BankCatchGames gets its own set of maker
            // factories, separate from the ones registered as q. kinds above.
            BankCatchGames.RegisterProblems(factory, All(bank, numberWords, wordList, language ?? Typing.Language, localWords));
            SpotGames.Register(factory);
            TillGames.Register(factory);
            RobotGames.Register(factory);
            MazeGames.Register(factory);
            PaintGames.Register(factory);
            PianoGames.Register(factory);
            SpellGames.Register(factory, bank, language ?? Typing.Language);
            // The same factory instance is returned so calls can be chained.
            return factory;
        }
    }
}
