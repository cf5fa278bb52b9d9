/*
 * Builds one balanced-plate question per call, for an eight-level game. Make turns the level into
 * a question kind. Each branch then draws foods from SkillGameContent.Foods, lays out a Picture of
 * text lines, attaches an explanation through Because, and passes the right answer and its
 * distractors to an Ask helper, which assembles the choices. The kinds rest on one rule, which the
 * answers bear out: veg fills half the plate, and protein and grain fill a quarter each.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.MiniGames.Questions.Makers
{
    public sealed class PlateMaker : QuestionMaker
    {
        /// <summary>
        /// Holds the food list read by Some and by the group and completion questions; the
        /// constructor rejects null, so every later read can assume it is set.
        /// </summary>
        private readonly SkillGameContent _content;

        public PlateMaker(SkillGameContent content)
        {
            _content = content ?? throw new ArgumentNullException("content");
        }

        public override int Levels { get { return 8; } }

        /// <summary>The text key of a food group.</summary>
        private static string GroupKey(string group) { return "q.plate.group." + group; }

        /// <summary>
        /// Returns one random food of the given group by filtering the whole food list on each
        /// call, so repeated calls for the same group may return the same food.
        /// </summary>
        private Food Some(string group, Random random)
        {
            return Ask.Pick(_content.Foods.FindAll(f => f.Group == group), random);
        }

        /// <summary>
        /// Level 8 reuses kind 5 or kind 7, chosen at random. Levels 7 and 8 switch to finer gram
        /// steps through scales and clock.
        /// </summary>
        public override Question Make(int level, Random random)
        {
            // The last level repeats the hard ones.
            int order = level == 8 ? Ask.Pick(new int[] { 5, 7 }, random) : level;
            bool scales = level >= 7;
            bool clock = level == 8;

            // span becomes the TimeLimit of the completion, protein and veg questions; the first
            // four kinds leave it unused.
            double span = Facts.Clock(level, 7, 40.0, 10.0);
            const string MainCourse = "q.plate.rule";
            // The order veg, protein, grain is fixed: kinds 2 and 4 use an index into this array
            // both as the missing group and as the answer position.
            string[] main = { "veg", "protein", "grain" };

            switch (order)
            {
                // ── which group a food belongs to ─────────────────────────
                case 1:
                {
                    // The answer index is the food's group position in FoodGroups, and the options
                    // are that same array turned into text keys. This keeps the choices and the
                    // answer aligned.
                    Food food = Ask.Pick(_content.Foods, random);
                    string[] groups = SkillGameContent.FoodGroups;
                    return Ask.WithFixedTexts(new Question
                    {
                        PromptKey = "q.plate.ask.group",
                        PromptArgs = new[] { food.Name },
                    }.Because("q.why.balanced_plate.group." + food.Group, food.Name),
                        Array.IndexOf(groups, food.Group),
                        Array.ConvertAll(groups, GroupKey));
                }

                // ── the three that are always there ──────────────────────
                case 2:
                {
                    // missing is 0, 1 or 2; the loop below shows a food for the other two groups.
                    int missing = random.Next(3);
                    List<Picture> lines = new List<Picture>
                    {
                        Facts.Line(MainCourse),
                        Facts.Line("q.plate.line.plate"),
                    };
                    // Explanation arguments go in pairs, food name then group key, for the two
                    // shown foods, followed by the key of the missing group.
                    List<object> because = new List<object>();
                    for (int i = 0; i < 3; i++)
                    {
                        if (i == missing) continue;
                        string name = Some(main[i], random).Name;
                        lines.Add(Facts.Line("q.plate.line.food", name));
                        because.Add(name);
                        because.Add(Ask.Key("q.why.balanced_plate.g." + main[i]));
                    }
                    because.Add(Ask.Key("q.why.balanced_plate.g." + main[missing]));

                    // Option 0 reads as the half-plate group, since veg is index 0 of main;
                    // options 1 and 2 are protein and grain, so missing is the answer position.
                    return Ask.WithFixedTexts(new Question
                    {
                        PromptKey = "q.plate.ask.missing",
                        Picture = Facts.Of(lines),
                    }.Because("q.why.balanced_plate.missing", because.ToArray()),
                        missing,
                        "q.plate.group.half", GroupKey("protein"), GroupKey("grain"));
                }

                // ── how much of the total one part gets ───────────────────
                case 3:
                {
                    // Totals are multiples of 40, so a half and a quarter are always whole grams;
                    // for example, 200 gives 100 for veg and 50 for protein or grain.
                    int total = Ask.Between(random, 5, 12) * 40;
                    bool half = random.Next(2) == 0;
                    List<Picture> lines = new List<Picture>
                    {
                        Facts.Line(MainCourse),
                        Facts.Line("q.plate.line.total", total.ToString()),
                    };
                    // Only the veg prompt asks for the half. Protein and grain, picked at random,
                    // ask for the quarter.
                    int answer = half ? total / 2 : total / 4;
                    string prompt = half
                        ? "q.plate.ask.grams_veg"
                        : Ask.Pick(new[] { "q.plate.ask.grams_protein", "q.plate.ask.grams_grain" }, random);
                    // Distractors are the other fraction, a truncated third, and the answer plus
                    // and minus 20; with total 200 and the half, they are 50, 66, 120 and 80.
                    return Ask.WithNumbers(new Question
                    {
                        PromptKey = prompt,
                        Picture = Facts.Of(lines),
                    }.Because(half ? "q.why.balanced_plate.half" : "q.why.balanced_plate.quarter",
                        Ask.Key(half ? "q.why.balanced_plate.g.veg"
                              : prompt == "q.plate.ask.grams_protein" ? "q.why.balanced_plate.g.protein"
                              : "q.why.balanced_plate.g.grain"),
                        total, answer),
                        answer, new[] { half ? total / 4 : total / 2, total / 3, answer + 20, answer - 20 },
                        4, random, false);
                }

                // ── complete the plate with a food of the missing group ───
                case 4:
                {
                    int missing = random.Next(3);
                    List<Picture> lines = new List<Picture>
                    {
                        Facts.Line(MainCourse),
                        Facts.Line("q.plate.line.plate"),
                    };
                    List<string> shown = new List<string>();
                    for (int i = 0; i < 3; i++)
                    {
                        if (i == missing) continue;
                        Food food = Some(main[i], random);
                        shown.Add(food.Name);
                        lines.Add(Facts.Line("q.plate.line.food", food.Name));
                    }

                    string answer = Some(main[missing], random).Name;
                    string anGroup = Ask.Key("q.why.balanced_plate.g." + main[missing]);
                    // Wrong choices come from any group except the missing one and fruit, and skip
                    // the two foods already on the plate, so no distractor also completes it.
                    List<string> wrong = _content.Foods.FindAll(f =>
                        f.Group != main[missing] && f.Group != "fruit" && !shown.Contains(f.Name))
                        .ConvertAll(f => f.Name);
                    Ask.Shuffle(wrong, random);

                    return Ask.WithTexts(new Question
                    {
                        PromptKey = "q.plate.ask.complete",
                        Picture = Facts.Of(lines),
                        ChooseOnly = true,
                        TimeLimit = span,
                    }.Because("q.why.balanced_plate.complete", anGroup, answer),
                        answer, wrong, 4, random);
                }

                // ── how much protein goes with the veg and fruit ──────────
                case 5:
                {
                    // At this point protein holds the veg plus fruit sum; the answer asked for is
                    // half of that sum, total / 2.
                    int veg, fruit, protein;
                    do
                    {
                        // Gram ranges tighten with the level. Below 7 they move in 25 g steps, at
                        // level 7 in 10 g steps, and at level 8 in 5 g steps.
                        veg = clock ? Ask.Between(random, 10, 40) * 5
                            : scales ? Ask.Between(random, 5, 20) * 10
                            : Ask.Between(random, 2, 8) * 25;
                        fruit = clock ? Ask.Between(random, 6, 20) * 5
                            : scales ? Ask.Between(random, 3, 10) * 10
                            : Ask.Between(random, 2, 4) * 25;
                        protein = veg + fruit;

                        // The loop retries until veg outweighs fruit and the sum is a multiple of
                        // the step, so the half is a multiple of half a step. For example, veg 125
                        // and fruit 75 give 200, which passes at step 50, so the answer is 100.
                        int step = clock ? 10 : scales ? 20 : 50;
                        if (protein % step == 0 && veg > fruit) break;
                    } while (true);

                    List<Picture> lines = new List<Picture>
                    {
                        Facts.Line(MainCourse),
                        Facts.Line("q.plate.line.grams", Some("veg", random).Name, veg.ToString()),
                        Facts.Line("q.plate.line.grams", Some("fruit", random).Name, fruit.ToString()),
                    };

                    int total = veg + fruit;
                    return Ask.WithNumbers(new Question
                    {
                        PromptKey = "q.plate.ask.protein_for",
                        Picture = Facts.Of(lines),
                        TimeLimit = span,
                    }.Because("q.why.balanced_plate.protein_for", veg, fruit, total, total / 2),
                        total / 2,
                        new[] { veg / 2, total, total / 4, total / 2 + 25 },
                        4, random, false);
                }

                // ── grain and protein together, find the veg ──────────────
                default:
                {
                    // Kind 6 works in 25 g units; kind 7 uses 10 g, or 5 g on level 8.
                    int unit = order == 6 ? 25 : clock ? 5 : 10;
                    int protein = order == 6 ? Ask.Between(random, 2, 5) * 25
                        : clock ? Ask.Between(random, 10, 25) * 5
                        : Ask.Between(random, 5, 12) * 10;
                    // The veg already shown is at least 40 g, rounded up to the unit, and at most
                    // twice the protein minus one unit, so the answer is at least one unit. For
                    // example, kind 6 with protein 100 gives a range of 2 to 7 units of 25.
                    int grains = Ask.Between(random, (40 + unit - 1) / unit, protein * 2 / unit - 1) * unit;

                    // Protein and grain both show the protein amount as equal quarters; the third
                    // line shows the veg already on the plate, taken from grains.
                    List<Picture> lines = new List<Picture>
                    {
                        Facts.Line(MainCourse),
                        Facts.Line("q.plate.line.quarters"),
                        Facts.Line("q.plate.line.grams", Some("protein", random).Name, protein.ToString()),
                        Facts.Line("q.plate.line.grams", Some("grain", random).Name, protein.ToString()),
                        Facts.Line("q.plate.line.grams", Some("veg", random).Name, grains.ToString()),
                    };

                    // Veg should equal protein plus grain, that is 2 × protein, so the answer is
                    // the part still missing; protein 100 with 100 g shown gives 100.
                    int answer = 2 * protein - grains;
                    return Ask.WithNumbers(new Question
                    {
                        PromptKey = "q.plate.ask.veg_missing",
                        Picture = Facts.Of(lines),
                        TimeLimit = span,
                    }.Because("q.why.balanced_plate.veg_missing", protein, 2 * protein, grains, answer),
                        answer,
                        new[] { 2 * protein, protein - grains, answer + unit, 4 * protein - grains },
                        4, random, false);
                }
            }
        }
    }
}
