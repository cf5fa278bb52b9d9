/*
 * Builds recipe-reading questions for eight levels: amounts, ingredient count, total minutes, the
 * ready time, the order of shuffled steps, and amounts per serving. Make maps the level to a
 * question kind and picks a random recipe; each kind then builds its card through RecipeText.Card,
 * works out the answer and distractors, and hands them to an Ask helper. Only the per-serving kind
 * can reject a recipe, which sends the loop round to pick another. The private helpers support the
 * order kind: they detect an unshuffled order, write orders as hyphenated letters, and shorten a
 * step for the explanation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Questions.Makers
{
    /// <summary>Reading a recipe: its amounts, how many ingredients, how long it takes,
    /// when it is ready, amounts per serving and the order of the steps. Eight levels.</summary>
    public sealed class RecipeReadingMaker : QuestionMaker
    {
        /// <summary>
        /// Source of the recipes; the constructor rejects null.
        /// </summary>
        private readonly SkillGameContent _content;

        public RecipeReadingMaker(SkillGameContent content)
        {
            _content = content ?? throw new ArgumentNullException("content");
        }

        public override int Levels { get { return 8; } }

        /// <summary>
        /// The kind table maps levels 1 to 8 to: amount, count, per serving, minutes, step order of
        /// four, ready time, timed step order of five, and amount from memory.
        /// </summary>
        public override Question Make(int level, Random random)
        {
            // The kind of question each level asks.
            int kind = (new[] { 0, 1, 2, 7, 3, 5, 4, 6, 8 })[level];
            // Each pass picks a fresh recipe. Every kind returns on the first pass except per
            // serving, which continues when the recipe has no suitable ingredient.
            while (true)
            {
                Recipe recipe = Ask.Pick(_content.Recipes, random);
                switch (kind)
                {
                    // ── an amount, with its unit ──────────────────────────────
                    case 1:
                    case 8:
                    {
                        // Kind 8 only asks about ingredients with more than one of something; kind
                        // 1 can pick any line.
                        RecipeIngredient item = Ask.Pick(kind == 8
                            ? recipe.Ingredients.FindAll(i => i.Amount > 1)
                            : recipe.Ingredients, random);
                        List<Picture> card = RecipeText.Card(recipe, recipe.Servings, 1, 1, false, false);

                        // For grams and millilitres, distractors are the other measured amounts on
                        // the card plus double and +50; for counted or spoon units they are ±1, +2
                        // and double.
                        bool measured = item.Unit == "g" || item.Unit == "ml";
                        List<int> wrong = measured ? recipe.Ingredients.FindAll(i => i != item &&
                                (i.Unit == "g" || i.Unit == "ml")).ConvertAll(i => i.Amount)
                            : new List<int>();
                        wrong.AddRange(measured ? new[] { item.Amount * 2, item.Amount + 50 }
                            : new[] { item.Amount + 1, item.Amount + 2, item.Amount * 2, item.Amount - 1 });

                        Question question = new Question
                        {
                            PromptKey = RecipeText.AskKey(item, "recipe"),
                            PromptArgs = new[] { item.Many },
                        };
                        // On level 8 the card is a study picture shown for 8 seconds before the
                        // question, with a 20-second limit; on other levels the card stays in
                        // view.
                        if (level == 8)
                        {
                            question.StudyKey = "q.recipe.look";
                            question.StudyPicture = Facts.Of(card);
                            question.StudySeconds = 8;
                            question.TimeLimit = 20;
                        }
                        else question.Picture = Facts.Of(card);

                        // The explanation uses the singular name when the amount is exactly 1 and
                        // picks "said" or "says" wording by kind. Level 1 offers 3 choices, the
                        // others 4.
                        return Ask.WithNumbers(question.Because(RecipeText.WhyKey(item, item.Amount),
                                item.Amount, item.Amount == 1 ? item.One : item.Many,
                                Ask.Key(kind == 8 ? "q.why.recipe_reading.said" : "q.why.recipe_reading.says")),
                            item.Amount, wrong, level == 1 ? 3 : 4, random, false);
                    }

                    // ── how many things you make ──────────────────────────────
                    case 2:
                    {
                        // The answer is the number of ingredient lines. The explanation lists
                        // their plural names, comma-joined.
                        int answer = recipe.Ingredients.Count;

                        // The step count is a distractor, except when it equals the answer; in
                        // that case answer + 2 replaces it.
                        return Ask.WithNumbers(new Question
                        {
                            PromptKey = "q.recipe.ask.how_many",
                            Picture = Facts.Of(RecipeText.Card(recipe, recipe.Servings, 1, 1, false, false)),
                        }.Because("q.why.recipe_reading.how_many",
                            string.Join(", ", ((IEnumerable<RecipeIngredient>) recipe.Ingredients).Select(i => i.Many)),
                            answer),
                            answer, new[] { answer + 1, answer - 1,
                                recipe.Steps.Count == answer ? answer + 2 : recipe.Steps.Count },
                            4, random, false);
                    }

                    // ── how long it takes ─────────────────────────────────────
                    case 3:
                    case 4:
                    {
                        int minutes = 0;
                        foreach (RecipeStep step in recipe.Steps) minutes += step.Minutes;
                        // sum is the written addition for the explanation, such as "5 + 10 + 20".
                        string sum = string.Join(" + ", ((IEnumerable<RecipeStep>) recipe.Steps).Select(st => st.Minutes));
                        List<Picture> card = RecipeText.Card(recipe, recipe.Servings, 1, 1, true, true);
                        // Card puts the name at index 0 and one line per ingredient after it;
                        // removing those lines leaves the name and the timed steps.
                        card.RemoveRange(1, recipe.Ingredients.Count);

                        if (kind == 3)
                        {
                            // One distractor omits the last step's minutes, the total someone gets
                            // when they stop adding one step early.
                            return Ask.WithNumbers(new Question
                            {
                                PromptKey = "q.recipe.ask.minutes",
                                Picture = Facts.Of(card),
                            }.Because("q.why.recipe_reading.minutes", sum, minutes),
                                minutes, new[] { minutes + 5, minutes - 5, minutes + 10,
                                    minutes - recipe.Steps[recipe.Steps.Count - 1].Minutes },
                                4, random, false);
                        }

                        // The start time is on a quarter hour.
                        int start = Ask.Between(random, 40, 76) * 15;
                        // Multiples of 15 minutes past midnight; 40 gives 600, shown as 10:00.
                        card.Add(Facts.Line("q.recipe.line.start", RecipeText.Time(start)));
                        // Wrong times are the true ready time shifted by +5, −5, +10 and +60
                        // minutes.
                        List<string> times = new List<string>();
                        foreach (int delta in new[] { 5, -5, 10, 60 })
                        {
                            times.Add(RecipeText.Time(start + minutes + delta));
                        }
                        Question question = Ask.WithTexts(new Question
                        {
                            PromptKey = "q.recipe.ask.ready",
                            Picture = Facts.Of(card),
                        }.Because("q.why.recipe_reading.ready", sum, minutes, RecipeText.Time(start),
                            RecipeText.Time(start + minutes)),
                            RecipeText.Time(start + minutes), times, 4, random);
                        // Also accepts the ready time typed in the other forms that AcceptTime
                        // adds.
                        RecipeText.AcceptTime(question, start + minutes);
                        return question;
                    }

                    // ── the order things go in ────────────────────────────────
                    case 5:
                    case 6:
                    {
                        // Kind 5 shuffles the first four steps, kind 6 the first five, or fewer
                        // when the recipe is shorter; the do-while redraws until the order is not
                        // already the correct one.
                        int count = Math.Min(kind == 5 ? 4 : 5, recipe.Steps.Count);
                        List<int> order;
                        do { order = Ask.Distinct(random, count, count); } while (Sorted(order));

                        List<Picture> shown = new List<Picture>
                        {
                            Facts.Line("q.recipe.line.name", recipe.Name, recipe.Servings.ToString()),
                        };
                        for (int i = 0; i < count; i++)
                        {
                            // Letter A shows step order[0], letter B shows order[1], and so on.
                            shown.Add(Facts.Line("q.recipe.line.part", ((char) ('A' + i)).ToString(),
                                recipe.Steps[order[i]].Text));
                        }

                        // The positions of the pieces: position[step] is where the step goes.
                        int[] position = new int[count];
                        // Inverting order gives, for each step in its true order, the letter
                        // showing it. For example, order [2,0,1] gives position [1,2,0], so the
                        // answer is "B-C-A".
                        for (int i = 0; i < count; i++) position[order[i]] = i;
                        string answer = Order(position);

                        List<string> wrong = new List<string>();
                        // Builds up to six distinct wrong orders within 60 tries. Every third try
                        // swaps two neighbouring letters for a near miss; the others shuffle
                        // fully. The answer and repeats are dropped.
                        for (int attempt = 0; attempt < 60 && wrong.Count < 6; attempt++)
                        {
                            int[] mix = (int[]) position.Clone();
                            if (attempt % 3 == 0)
                            {
                                int at = random.Next(count - 1);
                                int swap = mix[at]; mix[at] = mix[at + 1]; mix[at + 1] = swap;
                            }
                            else
                            {
                                Ask.Shuffle(mix, random);
                            }
                            string option = Order(mix);
                            if (option != answer && !wrong.Contains(option)) wrong.Add(option);
                        }

                        // Kind 6 sets a 60-second limit. The explanation names the first and last
                        // letters with the opening words of the recipe's first step and of step
                        // count − 1.
                        Question question = Ask.WithTexts(new Question
                        {
                            PromptKey = "q.recipe.ask.order",
                            Picture = Facts.Of(shown),
                            TimeLimit = kind == 6 ? 60 : 0,
                        }.Because("q.why.recipe_reading.order", answer, answer[0],
                            Opening(recipe.Steps[0].Text), answer[answer.Length - 1],
                            Opening(recipe.Steps[count - 1].Text)),
                            answer, wrong, 4, random);
                        // Also accepts the letters with no separator, spaces, commas or
                        // comma-space, such as "BCA" or "B, C, A".
                        foreach (string separator in new[] { "", " ", ",", ", " })
                        {
                            question.Accept.Add(answer.Replace("-", separator));
                        }
                        return question;
                    }

                    // ── an amount that is per serving ─────────────────────────
                    default:
                    {
                        // Only ingredients that split evenly across servings, give more than one
                        // each, and are not in "cda" units qualify.
                        List<RecipeIngredient> shared = recipe.Ingredients.FindAll(i =>
                            i.Amount % recipe.Servings == 0 &&
                            i.Amount / recipe.Servings > 1 && i.Unit != "cda");
                        if (shared.Count == 0) continue;
                        RecipeIngredient item = Ask.Pick(shared, random);
                        // For example, 400 g for 4 servings gives 100.
                        int each = item.Amount / recipe.Servings;
                        Question question = new Question
                        {
                            PromptKey = RecipeText.AskKey(item, "per"),
                            PromptArgs = new[] { item.Many },
                            Picture = Facts.Of(RecipeText.Card(recipe, recipe.Servings, 1, 1, false, false)),
                        };
                        // Distractors are the whole amount, double the share, the amount minus the
                        // servings, and the share plus 1 for counted units or plus 10 otherwise.
                        return Ask.WithNumbers(question.Because("q.why.recipe_reading.per." + item.Unit,
                                recipe.Servings, item.Amount, each, item.Many),
                            each, new[] { item.Amount, each * 2, item.Amount - recipe.Servings,
                                each + (item.Unit == "u" ? 1 : 10) },
                            4, random, false);
                    }
                }
            }
        }

        /// <summary>The first three words of a step, with an ellipsis when there are more.</summary>
        private static string Opening(string text)
        {
            // For example, "Cut the onions finely." becomes "Cut the onions…"; trailing
            // punctuation is trimmed from the third word.
            string[] words = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return string.Join(" ", words.Take(3)).TrimEnd(',', '.', ';', ':')
                + (words.Length > 3 ? "…" : string.Empty);
        }

        /// <summary>
        /// True only when each entry equals its index, that is, when the steps are unshuffled.
        /// </summary>
        private static bool Sorted(List<int> order)
        {
            for (int i = 0; i < order.Count; i++) if (order[i] != i) return false;
            return true;
        }

        /// <summary>
        /// Writes indexes as hyphen-joined letters from A, so [1,2,0] becomes "B-C-A".
        /// </summary>
        private static string Order(int[] order)
        {
            List<string> letters = new List<string>();
            foreach (int step in order) letters.Add(((char) ('A' + step)).ToString());
            return string.Join("-", letters);
        }
    }
}
