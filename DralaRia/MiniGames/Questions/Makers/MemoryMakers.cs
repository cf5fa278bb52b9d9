/*
 * Builds the memory mini-game questions. Each maker picks random content for a level and sets up a
 * study phase that shows pictures or words before the prompt. It then passes the question, the
 * right answer and a pool of wrong ones to an Ask helper that builds the options. The level drives
 * how much is shown and the timings, mostly through two linear pieces clamped with Math.Max and
 * joined at a middle level. Token makers draw from SpotDifferenceMaker.DistinctTokens, and word
 * makers keep the constructor's list, which must hold at least 16 words.
 */
namespace DralaRia.MiniGames.Questions.Makers
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Whether the last thing shown is the same as the one some steps before it. "Yes" is the answer some days, and "No"
    /// on others.
    /// </summary>
    public sealed class NBackMaker : QuestionMaker
    {
        public override int Levels => 18;

        /// <summary>
        /// Builds a run of tokens and makes the last one either match or differ from the token back
        /// steps before it; yes is option 0 and no is option 1.
        /// </summary>
        public override Question Make(int level, Random random)
        {
            // How far back — plain back at first, the before-last from level 3, then further and further back.
            int back = level <= 2 ? 1 : level <= 4 ? 2 : level <= 6 ? 3 : level <= 9 ? 4 : 4 + (level - 8) / 2;
            // Odd levels show back + 3 tokens and even levels two more: level 4 has back 2 and
            // shows 7, so the compared token is at index 4 and the last at index 6.
            int shown = back + 3 + (level % 2 == 0 ? 2 : 0);
            // Level 1 draws from 3 tokens and level 18 from 12, so the Find below has tokens other
            // than the target to choose from.
            List<int> choice = SpotDifferenceMaker.DistinctTokens(random, 3 + level / 2, sizes: false);
            var tokens = new List<int>();
            for (int i = 0; i < shown; i++)
            {
                tokens.Add(Ask.Pick(choice, random));
            }
            bool same = random.Next(2) == 0;
            int target = tokens[shown - 1 - back];
            if (same)
            {
                tokens[shown - 1] = target;
            }
            else if (tokens[shown - 1] == target)
            {
                tokens[shown - 1] = choice.Find(t => t != target);
            }
            var pictures = new List<Picture>();
            foreach (int token in tokens)
            {
                pictures.Add(Picture.TokensOf(token));
            }
            int last = tokens[shown - 1];
            // The explanation names the last token and the distance; a "no" also names the token
            // it was compared with.
            object[] why = same ? new object[] { TokenWhy.Shape(last), TokenWhy.Color(last), back }
                                : new object[] { TokenWhy.Shape(last), TokenWhy.Color(last), back, TokenWhy.Shape(target), TokenWhy.Color(target) };
            // TimeLimit is 0 up to level 4. Levels 5 to 9 use 8 - 0.5 × level with a floor of 3
            // (5.5 at level 5). From level 10 it starts at 3.2 and drops 0.3 per level down to 1.
            var question = new Question
            {
                // The one shape right after the other is the easy case, so it gets its own words.
                PromptKey = back == 1 ? "q.n_back.ask1" : "q.n_back.ask",
                PromptArgs = new[] { back.ToString() },
                TimeLimit = level > 9 ? Math.Max(1, 3.5 - 0.3 * (level - 9)) : (level >= 5 ? Math.Max(3, 8 - 0.5 * level) : 0),
            };
            // Each token shows for 1.5 - 0.1 × level seconds, at least 0.9, up to level 9. After
            // that it is 0.9 - 0.06 per level past 9, at least 0.35 (0.36 at level 18).
            return Ask.WithFixedTexts(question.Because("q.why.n_back." + (same ? "same" : "diff") + (back == 1 ? "1" : ""), why)
                                              .StudyOneByOne("q.n_back.look", pictures,
                                                             level <= 9 ? Math.Max(0.9, 1.5 - 0.1 * level) : Math.Max(0.35, 0.9 - 0.06 * (level - 9))),
                                      same ? 0 : 1, new[] { "q.yes", "q.no" });
        }
    }

    /// <summary>
    /// A row of digits, seen one at a time and then asked for back. Reading them out backwards is the harder game.
    /// </summary>
    public sealed class DigitSpanMaker : QuestionMaker
    {
        public override int Levels => 24;

        public override Question Make(int level, Random random)
        {
            // Levels 1 to 6 ask for 3 to 8 digits forwards. From level 7 the task turns backwards
            // and drops to 4 digits, then grows to 21 at level 24.
            bool backwards = level >= 7;
            int length = backwards ? level - 3 : level + 2;

            var digits = new List<int>();
            for (int i = 0; i < length; i++)
            {
                int digit = random.Next(10);
                // Neighbouring digits never match, so swapping two neighbours below always yields
                // a different row.
                while (i > 0 && digit == digits[i - 1])
                {
                    digit = random.Next(10);
                }
                digits.Add(digit);
            }

            var pictures = new List<Picture>();
            foreach (int digit in digits)
            {
                pictures.Add(Picture.TextOf(digit.ToString()));
            }

            // What to answer: the digits themselves, or the same digits said the other way round.
            var wanted = new List<int>(digits);
            if (backwards)
            {
                wanted.Reverse();
            }
            // Row joins with single spaces, so digits 3 8 1 asked backwards give the answer "1 8
            // 3".
            string answer = Row(wanted);

            var variants = new List<string>();
            // Ten candidate wrong rows cycle through three kinds and are handed to Ask.WithTexts
            // with the answer, for four options.
            for (int variant = 0; variant < 10; variant++)
            {
                var shown = new List<int>(wanted);
                switch (variant % 3)
                {
                    case 0:
                        // at ranges from 0 to length - 2, so at + 1 stays inside the row.
                        int at = random.Next(length - 1);       // two digits swapped
                        int swap = shown[at];
                        shown[at] = shown[at + 1]; shown[at + 1] = swap;
                        break;
                    case 1:
                        shown[random.Next(length)] = random.Next(10); // one digit changed
                        break;
                    default:
                        // This kind is the row read in the direction not asked for: the plain
                        // order on backward levels, the reversed order on forward ones.
                        shown = new List<int>(digits);          // the same digits, said the other way
                        if (!backwards)
                        {
                            shown.Reverse();
                        }
                        break;
                }
                variants.Add(Row(shown));
            }

            var question = new Question
            {
                PromptKey = backwards ? "q.digit_span.back" : "q.digit_span.ask",
            }.Because(backwards ? "q.why.digit_span.back" : "q.why.digit_span.ask", Row(digits), Row(wanted));

            // Each digit shows for 1.2 - 0.05 × level seconds, at least 0.8 (reached at level 8).
            // Past level 12 it is 0.8 - 0.04 per level, at least 0.35.
            return Ask.WithTexts(question.StudyOneByOne("q.digit_span.look", pictures,
                                                        level <= 12 ? Math.Max(0.8, 1.2 - 0.05 * level) : Math.Max(0.35, 0.8 - 0.04 * (level - 12))),
                                 answer, variants, count: 4, random);
        }

        private static string Row(List<int> digits) => string.Join(" ", digits);
    }

    /// <summary>
    /// One thing in the picture has been swapped for another that was not there before, and the new thing is the answer.
    /// </summary>
    public sealed class WhatChangedMaker : QuestionMaker
    {
        public override int Levels => 20;

        public override Question Make(int level, Random random)
        {
            // There are 3 things at level 1, capped at 10 for levels 8 to 10, then 2 + level (13
            // at level 11, 22 at level 20).
            int shown = level <= 10 ? Math.Min(10, 2 + level) : 2 + level;
            List<int> tokens = SpotDifferenceMaker.DistinctTokens(random, shown + 1, sizes: false);   // one left over, and it is the thing that changes
            // The extra token drawn is kept aside as the replacement and removed, leaving exactly
            // shown tokens for the before picture.
            int replacement = tokens[shown];
            tokens.RemoveAt(shown);
            // One row holds up to 4 things, two rows up to 12, then three rows: 7 things give 4
            // columns and 13 give 5. Both pictures share the column count, so positions line up.
            int columns = shown <= 4 ? shown : shown <= 12 ? (shown + 1) / 2 : (shown + 2) / 3;

            var before = Picture.TokensOf(tokens.ToArray());
            before.Columns = columns;

            var after = new List<int>(tokens);
            int changed = random.Next(shown);
            after[changed] = replacement;
            var picture = Picture.TokensOf(after.ToArray());
            picture.Columns = columns;

            var variants = new List<Picture>();
            // The wrong options are the other tokens of the after picture, in random order, each
            // drawn on its own.
            foreach (int index in Ask.Distinct(random, shown, shown))
            {
                if (index != changed)
                {
                    variants.Add(Picture.TokensOf(after[index]));
                }
            }

            // Up to level 10, study time is 1.5 + 0.5 × shown - 0.3 × level, at least 2 (2.7 at
            // level 1, 3.5 at level 10). After that it falls 0.29 per level, from 3.5 to 0.6 at
            // level 20.
            return Ask.WithPictures(new Question
            {
                PromptKey = "q.what_changed.ask",
                StudyKey = "q.what_changed.look",
                StudySeconds = level <= 10 ? Math.Max(2.0, 1.5 + 0.5 * shown - 0.3 * level) : Math.Max(0.6, 3.5 - 0.29 * (level - 10)),
                StudyPicture = before,
                Picture = picture,
            }.Because("q.why.what_changed", TokenWhy.Shape(tokens[changed]), TokenWhy.Color(tokens[changed]), TokenWhy.Shape(replacement), TokenWhy.Color(replacement)),
                                 Picture.TokensOf(replacement), variants, count: 4, random);
        }
    }

    /// <summary>
    /// One thing has left the picture — what is missing? From level 4 the same shape in another colour is among the
    /// choices too.
    /// </summary>
    public sealed class WhatsMissingMaker : QuestionMaker
    {
        public override int Levels => 20;

        public override Question Make(int level, Random random)
        {
            // There are 4 things at level 1, capped at 11 for levels 8 to 10, then 3 + level.
            int shown = level <= 10 ? Math.Min(11, 3 + level) : 3 + level;
            List<int> tokens = SpotDifferenceMaker.DistinctTokens(random, shown, sizes: false);
            int missing = random.Next(shown);

            var remaining = new List<int>(tokens);
            remaining.RemoveAt(missing);
            // Shuffling what is left keeps the position of the gap from giving away which token
            // went.
            Ask.Shuffle(remaining, random);
            // One row holds up to 5 things, two rows up to 12, then three rows.
            int columns = shown <= 5 ? shown : shown <= 12 ? (shown + 1) / 2 : (shown + 2) / 3;

            var study = Picture.TokensOf(tokens.ToArray());
            study.Columns = columns;
            var picture = Picture.TokensOf(remaining.ToArray());
            picture.Columns = columns;
            var variants = new List<Picture>();
            // Every remaining token is a wrong option, since each one is still in the picture.
            foreach (int t in remaining)
            {
                variants.Add(Picture.TokensOf(t));
            }
            // The decoy keeps the missing shape and moves its colour index one along, wrapping 7
            // round to 0. It goes in at the front of the wrong options.
            if (level >= 4)
            {
                // The missing shape in the next colour, so the shape alone is not enough.
                variants.Insert(0, Picture.TokensOf(Token.Make(Token.ShapeOf(tokens[missing]), (Token.ColorOf(tokens[missing]) + 1) % 8, false)));
            }

            // Up to level 10, study time is 1.2 + 0.5 × shown - 0.3 × level, at least 2 (2.9 at
            // level 1, 3.7 at level 10). After that it drops 0.31 per level to 0.6 at level 20.
            return Ask.WithPictures(new Question
            {
                PromptKey = "q.whats_missing.ask",
                StudyKey = "q.whats_missing.look",
                StudySeconds = level <= 10 ? Math.Max(2.0, 1.2 + 0.5 * shown - 0.3 * level) : Math.Max(0.6, 3.7 - 0.31 * (level - 10)),
                StudyPicture = study,
                Picture = picture,
            }.Because(level >= 4 ? "q.why.whats_missing.both" : "q.why.whats_missing", TokenWhy.Shape(tokens[missing]), TokenWhy.Color(tokens[missing])),
                                 Picture.TokensOf(tokens[missing]), variants, count: 4, random);
        }
    }

    /// <summary>
    /// A list read out, and each level one word longer.
    /// </summary>
    public sealed class ShoppingListMaker : QuestionMaker
    {
        private readonly IReadOnlyList<string> _words;

        /// <param name="words">The words to choose from; at least 16.</param>
        public ShoppingListMaker(IReadOnlyList<string> words)
        {
            // A null list, or one with fewer than 16 words, is refused at construction rather than
            // inside Make.
            if (words is null || words.Count < 16)
            {
                throw new ArgumentException("The shopping list needs at least 16 words.", nameof(words));
            }
            _words = words;
        }

        public override int Levels => 20;

        public override Question Make(int level, Random random)
        {
            // The list has 2 + level words but always leaves 4 words over for the distractors:
            // with exactly 16 words it stops at 12.
            int listLength = Math.Min(2 + level, _words.Count - 4);
            List<int> chosen = Ask.Distinct(random, _words.Count, listLength + 4);
            // One draw of distinct indexes is split into the list and the four unseen words, so
            // the two never share an index.
            var list = chosen.GetRange(0, listLength).ConvertAll(i => _words[i]);
            var wrong = chosen.GetRange(listLength, 4).ConvertAll(i => _words[i]);

            var pictures = list.ConvertAll(w => Picture.TextOf(w));
            // Each word shows for 1.8 - 0.1 × level seconds, at least 1.0. After level 10 it is
            // 1.0 - 0.06 per level, at least 0.4.
            var ask = new Question().StudyOneByOne("q.shopping_list.look", pictures,
                                                   level <= 10 ? Math.Max(1.0, 1.8 - 0.1 * level) : Math.Max(0.4, 1.0 - 0.06 * (level - 10)));

            // Up to level 3 the player names a word that was on the list. Every list word goes
            // into Accept, one is picked as the keyed answer, and the four unseen words are the
            // distractors.
            if (level <= 3)
            {
                ask.PromptKey = "q.shopping_list.was";
                ask.Accept.AddRange(list);
                string was = Ask.Pick(list, random);
                return Ask.WithTexts(ask.Because("q.why.shopping_list.was", string.Join(", ", list), was), was, wrong, 4, random);
            }

            // From level 4 the question flips: the keyed answer is the first unseen word, the seen
            // words become the distractors, and ChooseOnly is set.
            ask.PromptKey = "q.shopping_list.was_not";
            ask.ChooseOnly = true;
            // Shuffled so the seen words are not offered in the order they were shown.
            Ask.Shuffle(list, random);
            return Ask.WithTexts(ask.Because("q.why.shopping_list.was_not", wrong[0]), wrong[0], list, 4, random);
        }
    }

    /// <summary>
    /// Things shown one at a time, and the one at a given place in the order asked for.
    /// </summary>
    public sealed class OrderMemoryMaker : QuestionMaker
    {
        /// <summary>
        /// Caps how many things are shown, which keeps ask + 1 within the keys q.ordinal.1 to
        /// q.ordinal.12.
        /// </summary>
        public const int Ordinals = 12;

        public override int Levels => 10;

        public override Question Make(int level, Random random)
        {
            // Distinct pictures, so "the third one" is never the same thing as "the other one".
            int count = Math.Min(Ordinals, 2 + level);
            List<int> tokens = SpotDifferenceMaker.DistinctTokens(random, count, sizes: false);
            // There are 3 things at level 1 and 12 at level 10. ask is a zero-based place, so 2
            // selects the key q.ordinal.3.
            int ask = random.Next(count);

            var order = tokens.ConvertAll(t => Picture.TokensOf(t));
            var wrong = new List<Picture>();
            // Every other token becomes a wrong option, in random order.
            foreach (int index in Ask.Distinct(random, count, count))
            {
                if (index != ask)
                {
                    wrong.Add(Picture.TokensOf(tokens[index]));
                }
            }
            var question = new Question
            {
                PromptKey = "q.order_memory.ask",
                PromptArgs = new[] { Ask.Key("q.ordinal." + (ask + 1)) },
            };
            // Each thing shows for 1.5 - 0.1 × level seconds, at least 0.9, up to level 6, then
            // 0.12 less per level, at least 0.4 (0.42 at level 10). Options are limited to count,
            // which is 3 at level 1.
            return Ask.WithPictures(question.Because("q.why.order_memory", Ask.Key("q.ordinal." + (ask + 1)), TokenWhy.Shape(tokens[ask]), TokenWhy.Color(tokens[ask]))
                                            .StudyOneByOne("q.order_memory.look", order,
                                                           level <= 6 ? Math.Max(0.9, 1.5 - 0.1 * level) : Math.Max(0.4, 0.9 - 0.12 * (level - 6))),
                                    Picture.TokensOf(tokens[ask]), wrong, Math.Min(4, count), random);
        }
    }

    /// <summary>
    /// Pairs of words shown together, and the partner of one first word asked for.
    /// </summary>
    public sealed class WordPairsMaker : QuestionMaker
    {
        private readonly IReadOnlyList<string> _words;

        public const int MostPairs = 12;

        public WordPairsMaker(IReadOnlyList<string> words)
        {
            if (words is null || words.Count < 16)
            {
                throw new ArgumentException("Word pairs need at least 16 words.", nameof(words));
            }
            _words = words;
        }

        public override int Levels => 16;

        public override Question Make(int level, Random random)
        {
            // The count is level + 1 pairs, capped at 12 and at half the word pool: 16 words allow
            // at most 8 pairs.
            int pairs = Math.Min(Math.Min(MostPairs, level + 1), _words.Count / 2);
            // Even positions of the draw are first words and odd positions are their partners, so
            // pair i is chosen[2i] with chosen[2i + 1].
            List<int> chosen = Ask.Distinct(random, _words.Count, pairs * 2);

            var lines = new List<Picture>();
            for (int i = 0; i < pairs; i++)
            {
                lines.Add(Picture.TextOf(_words[chosen[2 * i]] + " — " + _words[chosen[2 * i + 1]]));
            }

            int asked = random.Next(pairs);
            string first = _words[chosen[2 * asked]];
            string partner = _words[chosen[2 * asked + 1]];

            // The other partners first, then the other first words.
            var wrong = new List<string>();
            // Partners of the other pairs come first, in random order, and the other first words
            // follow in the order shown. The asked first word itself is never offered.
            foreach (int index in Ask.Distinct(random, pairs, pairs))
            {
                if (index != asked)
                {
                    wrong.Add(_words[chosen[2 * index + 1]]);
                }
            }
            for (int i = 0; i < pairs; i++)
            {
                if (i != asked)
                {
                    wrong.Add(_words[chosen[2 * i]]);
                }
            }

            // Study time is counted per pair: 2.2 seconds up to level 8, then 0.2 less per level,
            // at least 0.6, times the number of pairs. Level 8 with 9 pairs gives 19.8 seconds;
            // level 16 with 12 pairs gives 7.2.
            return Ask.WithTexts(new Question
            {
                PromptKey = "q.word_pairs.ask",
                PromptArgs = new[] { first },
                StudyKey = "q.word_pairs.look",
                StudySeconds = (level <= 8 ? 2.2 : Math.Max(0.6, 2.2 - 0.2 * (level - 8))) * pairs,
                StudyPicture = Picture.LinesOf(lines.ToArray()),
            }.Because("q.why.word_pairs", first, partner), partner, wrong, Math.Min(4, 2 * pairs), random);
        }
    }

    /// <summary>
    /// Words shown one after another, and the word that came after a given one asked for.
    /// </summary>
    public sealed class ChainStoryMaker : QuestionMaker
    {
        private readonly IReadOnlyList<string> _words;

        public ChainStoryMaker(IReadOnlyList<string> words)
        {
            if (words is null || words.Count < 16)
            {
                throw new ArgumentException("The chain needs at least 16 words.", nameof(words));
            }
            _words = words;
        }

        public override int Levels => 20;

        public override Question Make(int level, Random random)
        {
            // The chain has 3 + level words, capped at the pool size.
            int length = Math.Min(3 + level, _words.Count);
            List<string> chain = Ask.Distinct(random, _words.Count, length).ConvertAll(i => _words[i]);
            int gap = random.Next(length - 1);           // never the last one — there is nothing after it to have happened

            // Every other word some distractor, so none of them is an accidental answer.
            var others = new List<string>(chain);
            // The answer is removed by position and the prompt word by value, so neither can be
            // offered as a wrong option.
            others.RemoveAt(gap + 1);
            others.Remove(chain[gap]);
            Ask.Shuffle(others, random);

            var question = new Question
            {
                PromptKey = "q.chain.ask",
                PromptArgs = new[] { chain[gap] },
            };
            // Each word shows for 3.0 - 0.2 × level seconds, at least 1.6 (reached at level 7).
            // Past level 10 it drops 0.11 per level, at least 0.5.
            return Ask.WithTexts(question.Because("q.why.chain", chain[gap], chain[gap + 1])
                                         .StudyOneByOne("q.chain.look", chain.ConvertAll(w => Picture.TextOf(w)),
                                                        level <= 10 ? Math.Max(1.6, 3.0 - 0.2 * level) : Math.Max(0.5, 1.6 - 0.11 * (level - 10))),
                                 chain[gap + 1], others, 4, random);
        }
    }
}
