/*
 * Builds a shop puzzle: a random shelf of items, each with a colour, a size and a price, and a
 * list of customer wishes taken from the first item. Make keeps drawing shelves until PickWishes,
 * Fits and EachNeeded agree that only that item meets every wish and that each wish is needed to
 * rule some other item out. WishLine and WhyPart then turn the wishes into picture lines and
 * explanation parts, and ShelfText turns the items into option texts. The level sets the shelf
 * size, the number of wishes, how often negated wishes appear and how much time is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Questions.Makers
{
    // Покупатель называет свои пожелания, а на полке нужно найти единственный
    // товар, который подходит ко всем сразу.
    public sealed class CustomerNeedsMaker : QuestionMaker
    {
        /// <summary>
        /// Color and Size ask for an exact index, NotColor and NotSize exclude one, and Budget
        /// accepts any price at or below its value.
        /// </summary>
        private enum Wish { Color, NotColor, Size, NotSize, Budget }

        private readonly SkillGameContent _content;

        public CustomerNeedsMaker(SkillGameContent content) =>
            _content = content ?? throw new ArgumentNullException(nameof(content));

        public override int Levels => 10;

        public override Question Make(int level, Random random)
        {
            // Both tables are read at level − 1, so level must be 1 to 10; level 6, for example,
            // gives a shelf of 6 items and 3 wishes.
            int[] itemsInShop = { 3, 4, 4, 5, 5, 6, 6, 6, 6, 6 };
            int[] wishes = { 1, 2, 2, 3, 3, 3, 3, 3, 4, 4 };
            int items = itemsInShop[level - 1];
            int wanted = wishes[level - 1];

            // A draw is thrown away and tried again when the shelf has twins, when the wishes do
            // not single out the first item, or when one wish adds nothing.
            for (int attempt = 0; attempt < 5_000; attempt++)
            {
                ShopKind kind = Ask.Pick(_content.ShopKinds, random);
                List<Item> shelf = new();
                for (int i = 0; i < items; i++)
                {
                    // Levels 1 and 2 take colours only from the first four indices, later levels
                    // from the first six, and never more than the content list holds.
                    shelf.Add(new Item
                    {
                        Color = random.Next(Math.Min(_content.Colors.Count, level <= 2 ? 4 : 6)),
                        Size = random.Next(_content.Sizes.Count),
                        Price = Ask.Between(random, kind.Min, kind.Max)
                    });
                }

                // Два товара одного цвета и размера на полке не допускаются.
                HashSet<int> bought = new();
                bool twins = false;
                foreach (Item item in shelf)
                    twins |= !bought.Add(item.Color * 100 + item.Size);
                if (twins) continue;

                // Wishes are read off the first item, and the other items become the wrong offers.
                Item target = shelf[0];
                List<(Wish Wish, int Value)> conditions = PickWishes(level, wanted, target, shelf, random);

                // Fits reports the index of the only item that meets all wishes, and that index
                // has to be 0, the item the wishes came from.
                if (!Fits(shelf, conditions, out int only) || only != 0) continue;
                // Rejects a draw in which dropping some wish would still leave a single match,
                // because that wish would then be redundant.
                if (!EachNeeded(shelf, conditions)) continue;

                List<Picture> conditionLines = new() { Facts.Line("q.needs.want", kind.One) };
                foreach ((Wish wish, int value) in conditions)
                    conditionLines.Add(WishLine(wish, value, kind.Feminine));

                List<string> offers = new();
                for (int i = 1; i < shelf.Count; i++)
                    offers.Add(ShelfText(kind, shelf[i]));

                // The time limit is 0 below level 5; from level 5 it starts at 34 and drops by 3
                // per level, so level 10 gets 19, and the floor of 10 is not reached within these
                // levels.
                Question question = new()
                {
                    PromptKey = "q.needs.ask",
                    ChooseOnly = true,
                    TimeLimit = level < 5 ? 0 : Math.Max(10, 34 - 3 * (level - 5))
                };

                if (level >= 8)
                {
                    question.StudyKey = "q.needs.look";
                    question.StudyPicture = Facts.Of(conditionLines);
                    // From level 8 the wishes are shown only for study, for 8 seconds at level 8,
                    // 7 at level 9 and 6 at level 10.
                    question.StudySeconds = 8 - (level - 8);
                }
                else
                    question.Picture = Facts.Of(conditionLines);

                List<object> why = new() { ShelfText(kind, target) };
                foreach ((Wish wish, int value) in conditions)
                    why.AddRange(WhyPart(wish, value, target, kind.Feminine));

                // The explanation key ends in the number of wishes, and its arguments are the
                // target's text followed by the parts for each wish.
                question.Because("q.why.customer_needs." + conditions.Count, why.ToArray());
                // The number of options equals the shelf size, so every item on the shelf is
                // offered.
                return Ask.WithTexts(question, ShelfText(kind, target), offers, items, random);
            }

            throw new InvalidOperationException("No shelf found.");
        }

        /// <summary>
        /// The first wish is always about colour. A second and third add size and budget, in either
        /// order below level 3 and size first from level 3, and a fourth excludes one more colour.
        /// </summary>
        private static List<(Wish Wish, int Value)> PickWishes(int level, int wanted, Item target, List<Item> items, Random random)
        {
            List<(Wish, int)> result = new();

            // Level 9 and up always uses a negated colour; levels 3 to 8 do so one time in three,
            // and levels 1 and 2 never do.
            bool negative = level >= 9 || (level >= 3 && random.Next(3) == 0);
            result.Add(negative
                ? (Wish.NotColor, Other(target.Color, items, i => i.Color, random))
                : (Wish.Color, target.Color));

            (Wish, int) size = (level >= 3 && random.Next(3) == 0)
                ? (Wish.NotSize, Other(target.Size, items, i => i.Size, random))
                : (Wish.Size, target.Size);

            (Wish, int) budget = (Wish.Budget, target.Price + random.Next(3));

            // With wanted 2, this choice decides whether the single extra wish is size or budget.
            bool sizeFirst = level >= 3 || random.Next(2) == 0;

            if (wanted >= 2) result.Add(sizeFirst ? size : budget);
            if (wanted >= 3) result.Add(sizeFirst ? budget : size);

            if (wanted >= 4)
                result.Add((Wish.NotColor, Other(target.Color, items, i => i.Color, random)));

            return result;
        }

        /// <summary>
        /// Picks a value held by some other item, so items sharing a value weigh more in the draw;
        /// when every item holds notThis, the value is (notThis + 1) % 3, so 2 gives 0.
        /// </summary>
        private static int Other(int notThis, List<Item> items, Func<Item, int> of, Random random)
        {
            List<int> others = new();
            foreach (Item item in items)
                if (of(item) != notThis) others.Add(of(item));
            return others.Count > 0 ? Ask.Pick(others, random) : (notThis + 1) % 3;
        }

        private static bool Matches(Item item, (Wish Wish, int Value) wish) => wish.Wish switch
        {
            Wish.Color => item.Color == wish.Value,
            Wish.NotColor => item.Color != wish.Value,
            Wish.Size => item.Size == wish.Value,
            Wish.NotSize => item.Size != wish.Value,
            _ => item.Price <= wish.Value
        };

        /// <summary>
        /// Leaves only at the index of the last matching item, or at −1 when none matches, and
        /// returns true only when exactly one item matches.
        /// </summary>
        private static bool Fits(List<Item> items, List<(Wish Wish, int Value)> wishes, out int only)
        {
            only = -1;
            int count = 0;
            for (int i = 0; i < items.Count; i++)
            {
                bool all = true;
                foreach ((Wish wish, int value) in wishes)
                    all &= Matches(items[i], (wish, value));
                if (!all) continue;
                count++;
                only = i;
            }
            return count == 1;
        }

        /// <summary>
        /// Dropping a wish can only widen the set of matches, and the target keeps matching, so a
        /// single match after the drop means that wish excluded nothing by itself.
        /// </summary>
        private static bool EachNeeded(List<Item> items, List<(Wish Wish, int Value)> wishes)
        {
            for (int left = 0; left < wishes.Count; left++)
            {
                List<(Wish, int)> rest = new(wishes);
                rest.RemoveAt(left);
                if (Fits(items, rest, out _)) return false;
            }
            return true;
        }

        private Picture WishLine(Wish wish, int value, bool feminine) => wish switch
        {
            Wish.Color => Facts.Line("q.needs.color", _content.Colors[value].For(feminine)),
            Wish.NotColor => Facts.Line("q.needs.not_color", _content.Colors[value].For(feminine)),
            Wish.Size => Facts.Line("q.needs.size", _content.Sizes[value].For(feminine)),
            Wish.NotSize => Facts.Line("q.needs.not_size", _content.Sizes[value].For(feminine)),
            _ => Facts.Line("q.needs.budget", value.ToString())
        };

        /// <summary>
        /// The budget part states the target's real price, not the budget limit, which can be up to
        /// 2 higher.
        /// </summary>
        private object[] WhyPart(Wish wish, int value, Item target, bool feminine) => wish switch
        {
            Wish.Color => new object[] { Ask.Key("q.why.customer_needs.is"), _content.Colors[value].For(feminine) },
            Wish.NotColor => new object[] { Ask.Key("q.why.customer_needs.is_not"), _content.Colors[value].For(feminine) },
            Wish.Size => new object[] { Ask.Key("q.why.customer_needs.is"), _content.Sizes[value].For(feminine) },
            Wish.NotSize => new object[] { Ask.Key("q.why.customer_needs.is_not"), _content.Sizes[value].For(feminine) },
            _ => new object[] { Ask.Key("q.why.customer_needs.costs"), target.Price + " €" }
        };

        /// <summary>
        /// Colour and size words are put in the form given by the shop kind's Feminine flag before
        /// being placed into the content's shelf format.
        /// </summary>
        private string ShelfText(ShopKind kind, Item item) => string.Format(
            _content.ShelfFormat, kind.Name, _content.Colors[item.Color].For(kind.Feminine),
            _content.Sizes[item.Size].For(kind.Feminine), item.Price);

        private struct Item
        {
            public int Color;
            public int Size;
            public int Price;
        }
    }
}
