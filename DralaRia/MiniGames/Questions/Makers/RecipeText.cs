/*
 * Writes the parts of a recipe that more than one recipe game shows. It builds ingredient lines
 * and whole recipe cards, picks the question and explanation keys for an ingredient's unit, and
 * formats and accepts clock times. Card is built from Ingredient; AcceptTime adds alternative
 * spellings to a question built around Time.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Questions.Makers
{
    /// <summary>How a recipe's amounts, cards and times are written, shared by the recipe games.</summary>
    public static class RecipeText
    {
        /// <summary>How much of one line there is — the unit, as it is written down.</summary>
        public static Picture Ingredient(RecipeIngredient item, int amount)
        {
            switch (item.Unit)
            {
                case "g": return Facts.Line("q.recipe.ing.g", amount.ToString(), item.Many);
                case "ml": return Facts.Line("q.recipe.ing.ml", amount.ToString(), item.Many);
                // A single spoonful uses its own key, and counted items switch between their
                // singular and plural names.
                case "cda": return amount == 1
                    ? Facts.Line("q.recipe.ing.cda_one", amount.ToString(), item.Many)
                    : Facts.Line("q.recipe.ing.cda", amount.ToString(), item.Many);
                default: return Facts.Line("q.recipe.ing.u", amount.ToString(),
                    amount == 1 ? item.One : item.Many);
            }
        }

        /// <summary>The key of the sentence that explains how an amount with its unit is read.</summary>
        public static string WhyKey(RecipeIngredient item, int amount)
        {
            return "q.why.recipe_reading.read."
                + (item.Unit == "cda" && amount == 1 ? "cda_one" : item.Unit);
        }

        /// <summary>The question key for one line: counted units by gender, the others by
        /// their unit.</summary>
        public static string AskKey(RecipeIngredient item, string what)
        {
            return item.Unit == "u"
                ? "q." + what + ".ask.u." + (item.Feminine ? "f" : "m")
                : "q." + what + ".ask." + item.Unit;
        }

        /// <summary>
        /// Returns a list with the name and servings at index 0, then one line per ingredient, then
        /// the steps if asked. Callers rely on this layout when they remove the ingredient lines.
        /// </summary>
        public static List<Picture> Card(Recipe recipe, int servings, int scale, int per,
                                         bool steps, bool minutes)
        {
            List<Picture> card = new List<Picture> { Facts.Line("q.recipe.line.name", recipe.Name, servings.ToString()) };

            foreach (RecipeIngredient item in recipe.Ingredients)
            {
                // Multiplies before dividing, so scaled amounts are exact wherever they can be;
                // for example, 250 × 3 / 2 gives 375.
                card.Add(Ingredient(item, item.Amount * scale / per));
            }

            if (steps)
            {
                for (int i = 0; i < recipe.Steps.Count; i++)
                {
                    RecipeStep step = recipe.Steps[i];
                    // minutes chooses step lines that also show each step's minutes; steps are
                    // numbered from 1.
                    card.Add(minutes
                        ? Facts.Line("q.recipe.line.step_time", (i + 1).ToString(), step.Text, step.Minutes.ToString())
                        : Facts.Line("q.code.step", (i + 1).ToString(), step.Text));
                }
            }

            return card;
        }

        /// <summary>24-hour clock: hours, then ':' and two digits.</summary>
        public static string Time(int minutes)
        {
            // Wraps any value, negative ones included, into one day: −30 becomes 1410 ("23:30"),
            // and 1500 becomes "1:00".
            minutes = (minutes % (24 * 60) + 24 * 60) % (24 * 60);
            return (minutes / 60) + ":" + (minutes % 60).ToString("00");
        }

        /// <summary>
        /// Adds the forms 19.00, 19 00 and 19h00, plus 7:00 from the 12-hour clock when it differs.
        /// On whole hours it also adds the bare hours 19 and 7 (shown for 1140 minutes).
        /// </summary>
        public static void AcceptTime(Question question, int minutes)
        {
            string s = Time(minutes);
            question.Accept.Add(s.Replace(':', '.'));
            question.Accept.Add(s.Replace(':', ' '));
            question.Accept.Add(s.Replace(":", "h"));
            if (Time12(minutes) != s) question.Accept.Add(Time12(minutes));

            if (minutes % 60 == 0)
            {
                question.Accept.Add((minutes / 60 % 24).ToString());
                question.Accept.Add(Time12(minutes).Split(':')[0]);
            }
        }

        public static string Time12(int minutes)
        {
            minutes = (minutes % (24 * 60) + 24 * 60) % (24 * 60);
            // Hour 0 and hour 12 both show as 12, so midnight is "12:00" and 780 minutes is
            // "1:00".
            int h = minutes / 60 % 12;
            return (h == 0 ? 12 : h) + ":" + (minutes % 60).ToString("00");
        }
    }
}
