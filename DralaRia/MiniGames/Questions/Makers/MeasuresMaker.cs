/*
 * Builds one measuring question per call from a recipe card, and the level picks the question type
 * through a lookup table. Make loops: each pass picks a recipe, then either returns a finished
 * question or continues with another recipe when the drawn numbers break that type's rules.
 * Scaling types show the card plus a people line, and they pass the answer and near misses to
 * Ask.WithNumbers, taking the misses from Slips or from their own lists. The unit and spoon types
 * ignore the recipe they draw. Pack types round up to whole packs, and at level 10 they first take
 * off an amount already at home.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Questions.Makers;

/// <summary>
/// Reads measures off a recipe card. The card keeps its own amounts next to a line with the
/// number of people it is made for. The questions scale one ingredient to another number of
/// people: doubled, halved, three to five times, any number, or rounded up for whole items.
/// Others turn plain kilos and litres into grams and millilitres, or count spoons. Some ask
/// how many kilos or litres a card scaled to N people calls for, or how many packs to buy.
/// </summary>
public sealed class MeasuresMaker : QuestionMaker
{
    /// <summary>
    /// Question types. Only equality matters, plus the order tested by kind &gt;= Any in the
    /// scaling branch.
    /// </summary>
    private const int Ratio = 1, Half = 2, Times = 3, Kilos = 4, Any = 5, Round = 6, Slip = 7, Scaled = 8, Packs = 9;

    private readonly SkillGameContent _content;

    public MeasuresMaker(SkillGameContent content) =>
        _content = content ?? throw new ArgumentNullException(nameof(content));

    public override int Levels => 10;

    public override Question Make(int level, Random random)
    {
        // The index is the level: 1 converts units, 2 doubles, 3 halves, 4 counts spoons, 5
        // multiplies, 6 scales to any count, 7 rounds up, 8 asks in kilos or litres, and 9 and 10
        // count packs. Index 0 holds 0, which matches no case and so reaches the pack branch. A
        // level above 10 throws from the indexer.
        var kind = new[] { 0, Kilos, Ratio, Half, Slip, Times, Any, Round, Scaled, Packs, Packs }[level];

        double limit = Facts.Clock(level, 9, 50, 10);

        // Each continue below drops the draw and starts over with a new recipe, so the method
        // returns only once a draw passes every check.
        while (true)
        {
            var recipe = Ask.Pick(_content.Recipes, random);

            switch (kind)
            {
                case Ratio or Half or Times or Any or Round:
                {
                    // The people this card is scaled to: its own number doubled, halved, ×3-5 or any 2-12.
                    var people = kind == Ratio ? recipe.Servings * 2
                        : kind == Half ? recipe.Servings / 2
                        : kind == Times ? recipe.Servings * Ask.Between(random, 3, 5)
                        : Ask.Pick(new[] { 2, 3, 4, 5, 6, 8, 9, 10, 12 }, random);

                    // Halving a card for 3 gives 1 by integer division, which is rejected here, as
                    // is a count equal to the card's own.
                    if (people < 2 || people == recipe.Servings) continue;
                    // Only Any and Round reach this test. Example: a card for 4 scaled to 8 or to
                    // 2 is dropped, but scaled to 6 it is kept, since neither 6 % 4 nor 4 % 6 is
                    // zero.
                    if (kind >= Any && (people % recipe.Servings == 0 || recipe.Servings % people == 0))
                        continue; // Never a whole ratio either way.

                    // Round keeps whole items (unit "u") whose scaled amount is a fraction, so the
                    // answer has to be rounded up. The other types keep measured items whose
                    // scaled amount divides out exactly.
                    var items = recipe.Ingredients.FindAll(i => i.Amount != recipe.Servings &&
                        (kind == Round ? i.Unit == "u" && i.Amount * people % recipe.Servings != 0
                            : i.Unit != "u" && i.Amount * people % recipe.Servings == 0));

                    if (items.Count == 0) continue;

                    var ingredient = Ask.Pick(items, random);
                    // Ceiling division gives the exact quotient when the amount divides out and
                    // rounds up otherwise. Example: 3 eggs for 4 people, scaled to 6, gives (18 +
                    // 3) / 4 = 5.
                    int answer = (ingredient.Amount * people + recipe.Servings - 1) / recipe.Servings;

                    // A result equal to the card amount is dropped, so the answer always differs
                    // from what the card shows.
                    if (answer < 1 || answer == ingredient.Amount) continue;
                    // Round also needs at least 2 items on the card and at least 3 in the answer.
                    if (kind == Round && (answer < 3 || ingredient.Amount < 2)) continue;

                    var lines = RecipeText.Card(recipe, recipe.Servings, 1, 1, false, false);
                    lines.Add(Facts.Line("q.measure.line.people", people.ToString()));

                    if (kind == Round) lines.Add(Facts.Line("q.measure.line.round_up"));

                    var q = new Question
                    {
                        PromptKey = RecipeText.AskKey(ingredient, "measure"), PromptArgs = new[] { ingredient.Many },
                        Picture = Facts.Of(lines), TimeLimit = limit,
                    };

                    // raw is the unrounded product. The Round explanation shows raw / servings
                    // truncated next to the rounded answer, e.g. 18, 4 and 5.
                    int raw = ingredient.Amount * people;

                    if (kind == Round)
                        q.Because("q.why.measures.round", recipe.Servings, people, ingredient.Amount, raw,
                            raw / recipe.Servings, answer, ingredient.Many);
                    else if (kind == Ratio)
                        q.Because("q.why.measures.double", recipe.Servings, people, ingredient.Amount, answer);
                    else if (kind == Half)
                        q.Because("q.why.measures.half", recipe.Servings, people, ingredient.Amount, answer);
                    else if (kind == Times)
                        q.Because("q.why.measures.times", recipe.Servings, people, ingredient.Amount, answer, people / recipe.Servings);
                    else
                        q.Because("q.why.measures.any", recipe.Servings, people, ingredient.Amount, answer);

                    // The last argument tells Slips the ingredient is counted in whole items, so
                    // it picks truncation mistakes instead of doubling and halving.
                    return Ask.WithNumbers(q, answer, Slips(ingredient.Amount, recipe.Servings, people, answer, ingredient.Unit == "u"), 4, random);
                }

                case Kilos:
                {
                    // Each tin adds 500 to the gram or millilitre answer. The misses are tins * 50
                    // and tins * 5000, a factor of ten off either way, and tins * 5, the shown
                    // figure left unconverted.
                    int tins = Ask.Between(random, 1, 6);
                    bool grams = random.Next(2) == 0;
                    var line = Facts.Line(grams ? "q.measure.line.kilos" : "q.measure.line.litres", Ask.Number(tins * 5, 10));

                    // Unlike the recipe types, this question sets no TimeLimit.
                    return Ask.WithNumbers(new Question { PromptKey = grams ? "q.measure.ask.grams" : "q.measure.ask.ml_all", Picture = Facts.Of(new List<Picture> { line }) }
                        .Because(grams ? "q.why.measures.kilos_grams" : "q.why.measures.litres_ml", Ask.Number(tins * 5, 10), tins * 500),
                        tins * 500, new[] { tins * 50, tins * 5000, tins * 5 }, 4, random);
                }

                case Slip:
                {
                    var lines = new List<Picture> { Facts.Line("q.measure.line.spoons") };

                    // A coin flip chooses between adding up mixed spoons in millilitres and
                    // counting soup spoons for a given volume.
                    if (random.Next(2) == 0)
                    {
                        // A soup spoon is 15 ml and a coffee spoon is 5 ml.
                        int big = Ask.Between(random, 2, 5), small = Ask.Between(random, 2, 5);
                        lines.Add(Facts.Line("q.measure.line.both", big.ToString(), small.ToString()));
                        // Example: 3 soup and 2 coffee spoons give 45 + 10 = 55. The misses swap
                        // the sizes (15 + 30 = 45), count all as soup spoons (75), or are 5 off.
                        int total = 15 * big + 5 * small;

                        return Ask.WithNumbers(new Question { PromptKey = "q.measure.ask.spoon_ml", Picture = Facts.Of(lines) }
                            .Because("q.why.measures.spoon_ml", big, 15 * big, small, 5 * small, total),
                            total, new[] { 5 * big + 15 * small, 15 * (big + small), total + 5, total - 5 }, 4, random);
                    }

                    // The volume is always a whole number of soup spoons. With portion 4 the card
                    // asks for 60 ml, and the misses are 12 coffee spoons, 5, 3, and 60 / 10 = 6.
                    int portion = Ask.Between(random, 2, 6);
                    lines.Add(Facts.Line("q.measure.line.need_ml", (15 * portion).ToString()));

                    return Ask.WithNumbers(new Question { PromptKey = "q.measure.ask.spoons", Picture = Facts.Of(lines) }
                        .Because("q.why.measures.spoons", 15 * portion, portion),
                        portion, new[] { 3 * portion, portion + 1, portion - 1, 15 * portion / 10 }, 4, random);
                }

                case Scaled:
                {
                    // A card scaled to more people, asked in kilos or litres.
                    int people = Ask.Between(random, recipe.Servings + 1, recipe.Servings * 6);
                    // Keeps grams and millilitres whose scaled amount, truncated by integer
                    // division, is a whole hundred and at least 1000. That leaves at most one
                    // nonzero decimal digit in kilos or litres.
                    var items = recipe.Ingredients.FindAll(i => (i.Unit == "g" || i.Unit == "ml") &&
                        i.Amount * people / recipe.Servings % 100 == 0 && i.Amount * people / recipe.Servings >= 1000);

                    if (items.Count == 0) continue;

                    var ingredient = Ask.Pick(items, random);
                    // The answer passed on is total / 10, read with the divisor 100 passed
                    // alongside it, so 1500 g becomes 150.
                    int total = ingredient.Amount * people / recipe.Servings;

                    var lines = RecipeText.Card(recipe, recipe.Servings, 1, 1, false, false);
                    lines.Add(Facts.Line("q.measure.line.people", people.ToString()));

                    // The misses are the scaled grams or millilitres left unconverted, the same
                    // divided by 100 (ten times too small), and the card's own amount divided by
                    // 10 when that is whole.
                    var wrong = new List<int> { total, total / 100 };

                    if (ingredient.Amount % 10 == 0) wrong.Add(ingredient.Amount / 10);

                    var q = Ask.WithNumbers(new Question
                        {
                            PromptKey = ingredient.Unit == "g" ? "q.measure.ask.kilos" : "q.measure.ask.litres",
                            PromptArgs = new[] { ingredient.Many }, Picture = Facts.Of(lines), TimeLimit = limit,
                        }.Because(ingredient.Unit == "g" ? "q.why.measures.kilos" : "q.why.measures.litres",
                            recipe.Servings, people, ingredient.Amount, total, Ask.Number(total / 10, 100)),
                        total / 10, wrong, 4, random, false, 100);

                    // A point is taken as well as a comma, and a whole number also with ",0".
                    q.Accept.Add(Ask.Number(total / 10, 100).Replace(',', '.'));

                    // Example: 2000 g also accepts "2,0".
                    if (total % 1000 == 0) q.Accept.Add((total / 1000).ToString() + ",0");

                    return q;
                }

                default:
                {
                    // Level 10 adds an amount already at home and draws larger crowds. Other
                    // levels take a count from the list.
                    bool scaled = level == 10;
                    int people = scaled ? Ask.Between(random, 10, 30) : Ask.Pick(new[] { 3, 5, 6, 7, 9, 10, 12, 14, 15, 18 }, random);

                    // Whole multiples of the card are skipped, as are crowds smaller than the
                    // card.
                    if (people % recipe.Servings == 0 || people < recipe.Servings) continue;

                    // Only ingredients that have a pack size and scale to an exact amount qualify.
                    var items = recipe.Ingredients.FindAll(i => i.Pack > 0 && i.Amount * people % recipe.Servings == 0);

                    if (items.Count == 0) continue;

                    var ingredient = Ask.Pick(items, random);
                    int raw = ingredient.Amount * people / recipe.Servings;
                    int pack = ingredient.Pack;
                    // The home amount is a multiple of 250 for packs of 500 or more, and a
                    // multiple of 50 otherwise.
                    int home = scaled ? Ask.Between(random, 1, 6) * (pack >= 500 ? 250 : 50) : 0;
                    int left = raw - home;

                    // A remainder that fills whole packs needs no rounding, so it is redrawn.
                    if (left <= 0 || left % pack == 0) continue;

                    // Example at level 10: a card for 4 with 600 g, scaled to 14, needs 2100 g.
                    // With 500 g at home, 1600 g remain, giving (1600 + 499) / 500 = 4 packs of
                    // 500 g.
                    int answer = (left + pack - 1) / pack;

                    // Answers must be 2 to 6 packs, or 3 to 6 at level 10. Below level 10, an
                    // answer of 2 is kept on only half the draws.
                    if (answer < (scaled ? 3 : 2) || answer > 6 || (!scaled && answer == 2 && random.Next(2) == 0)) continue;
                    // In the example above, 2100 g without the home amount needs 5 packs, so that
                    // draw is kept.
                    if (home > 0 && (raw + pack - 1) / pack == answer) continue; // As many as with only the pack.

                    var lines = RecipeText.Card(recipe, recipe.Servings, 1, 1, false, false);
                    lines.Add(Facts.Line("q.measure.line.people", people.ToString()));

                    if (home > 0)
                        lines.Add(Facts.Line(ingredient.Unit == "g" ? "q.measure.line.home_kg" : "q.measure.line.home_l", Ask.Number(home / 10, 100), ingredient.Many));

                    // A 1000 pack is named as a kilo or litre pack with no number, while other
                    // sizes show their size.
                    lines.Add(pack == 1000
                        ? Facts.Line(ingredient.Unit == "g" ? "q.measure.line.pack_kg" : "q.measure.line.pack_l", ingredient.Many)
                        : Facts.Line(ingredient.Unit == "g" ? "q.measure.line.pack_g" : "q.measure.line.pack_ml", ingredient.Many, pack.ToString()));

                    // The explanation key ends in the unit. It gets one fewer pack and its total
                    // next to the answer and its total, showing why the smaller count falls short.
                    // The misses are the packs needed without the home amount, the truncated
                    // count, and one either side.
                    return Ask.WithNumbers(new Question
                        {
                            PromptKey = ingredient.Unit == "g" ? "q.measure.ask.packs_g" : "q.measure.ask.packs_ml",
                            Picture = Facts.Of(lines), TimeLimit = limit,
                        }.Because($"q.why.measures.packs{(home > 0 ? "_home." : ".")}" + ingredient.Unit,
                            recipe.Servings, people, ingredient.Amount, raw, home, left, pack,
                            answer - 1, (answer - 1) * pack, answer, answer * pack,
                            Ask.Number(home / 10, 100)),
                        answer, new[] { (raw + pack - 1) / pack, left / pack, answer + 1, answer - 1 }, 4, random);
                }
            }
        }
    }

    // Wrong, but the amount someone reading the card too fast would type instead.
    public static IEnumerable<int> Slips(int amount, int servings, int people, int answer, bool whole)
    {
        // Starts with the card amount unchanged, the mistake of not scaling at all.
        var seen = new List<int> { amount };

        // When scaling down, adds the ratio read upside down, but only if it divides out.
        if (people < servings && amount * servings % people == 0) seen.Add(amount * servings / people);

        // Adding the difference in people instead of multiplying.
        seen.Add(amount + people - servings);

        // Whole items get the truncated quotient and one past the answer, while measured ones get
        // the answer doubled and, when even, halved. Example: 200 g for 4 scaled to 2 (answer 100)
        // yields 200, 400, 198, 200 and 50.
        if (whole) { seen.Add(amount * people / servings); seen.Add(answer + 1); }
        else { seen.Add(answer * 2); if (answer % 2 == 0) seen.Add(answer / 2); }

        // Zero and negative values, such as amount + people - servings for a small amount, are
        // dropped. Duplicates are left in.
        return seen.FindAll(v => v > 0);
    }
}
