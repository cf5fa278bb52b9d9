/*
 * Holds the word lists and tables the skill mini-games draw on, and checks them all in Validate.
 * Validate runs its own checks, then ValidateMore, then ValidateRingThree, which ends by calling
 * ValidateRingFour. Every rule goes through Need, so the first unmet one throws a FormatException
 * naming what is missing, and nothing after it is checked. The data classes after it only carry
 * values; their rules live in these validators. ContainsWord is public and matches a word only
 * where it stands alone between non-letters, ignoring case.
 */
using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Definitions
{
    /// <summary>
    /// The words the games are made of.
    /// </summary>
    public sealed class SkillGameContent
    {
        /// <summary>
        /// At least four, and none may appear as a whole word inside any talk sentence.
        /// </summary>
        public List<string> Fillers { get; set; } = new List<string>();
        /// <summary>
        /// At least eight talks, each of six or more non-blank sentences.
        /// </summary>
        public List<List<string>> Talks { get; set; } = new List<List<string>>();
        /// <summary>
        /// Speeches and Stories each need twelve or more pieces of exactly six parts.
        /// </summary>
        public List<List<string>> Speeches { get; set; } = new List<List<string>>();
        public List<List<string>> Stories { get; set; } = new List<List<string>>();

        /// <summary>
        /// Twelve or more, all different under case-sensitive comparison.
        /// </summary>
        public List<string> Names { get; set; } = new List<string>();
        /// <summary>
        /// Twelve or more distinct words, each 4 to 7 characters drawn only from a to z.
        /// </summary>
        public List<string> PasswordWords { get; set; } = new List<string>();
        /// <summary>
        /// Six or more distinct names, each of three or more characters, starting with a capital
        /// followed only by a to z, and not a password word once lower-cased.
        /// </summary>
        public List<string> PetNames { get; set; } = new List<string>();
        /// <summary>
        /// Six or more weak passwords are required, and Symbols must hold at least four characters.
        /// </summary>
        public List<string> WeakPasswords { get; set; } = new List<string>();
        public string Symbols { get; set; } = "";

        /// <summary>What may and may not be shared.</summary>
        public List<SortItem> ShareItems { get; set; } = new List<SortItem>();

        /// <summary>
        /// Each food's Group must be one of FoodGroups, and every group needs five or more foods.
        /// </summary>
        public List<Food> Foods { get; set; } = new List<Food>();
        /// <summary>
        /// Eight or more recipes, each with at least 2 servings, 4 ingredients and 5 steps.
        /// </summary>
        public List<Recipe> Recipes { get; set; } = new List<Recipe>();

        /// <summary>
        /// Eight or more moves, all different.
        /// </summary>
        public List<string> Moves { get; set; } = new List<string>();

        /// <summary>
        /// Six or more school tasks and two or more others, with distinct names.
        /// </summary>
        public List<PlanTask> PlanTasks { get; set; } = new List<PlanTask>();

        /// <summary>What to throw and where.</summary>
        public List<RecycleItem> RecycleItems { get; set; } = new List<RecycleItem>();

        /// <summary>Crops, when they are sown and how long they take.</summary>
        public List<Crop> Crops { get; set; } = new List<Crop>();

        /// <summary>
        /// Exactly twelve distinct months and, below, exactly four distinct seasons.
        /// </summary>
        public List<string> Months { get; set; } = new List<string>();

        public List<string> Seasons { get; set; } = new List<string>();

        /// <summary>"{0} de {1}": day, month.</summary>
        public string DateFormat { get; set; } = "{0} de {1}";

        /// <summary>
        /// Either empty or exactly twelve entries.
        /// </summary>
        public List<string> DateMonths { get; set; } = new List<string>();

        /// <summary>Four panels make a comic.</summary>
        public List<Comic> Comics { get; set; } = new List<Comic>();

        public List<Procedure> Procedures { get; set; } = new List<Procedure>();

        public List<string> Tasks { get; set; } = new List<string>();
        /// <summary>
        /// Goods, Expenses, Goals and Packs each need eight or more entries with a name and Min
        /// above 0 and Max at or above Min. Goods also need Many and Each; Packs need Many.
        /// </summary>
        public List<PricedThing> Goods { get; set; } = new List<PricedThing>();
        public List<PricedThing> Expenses { get; set; } = new List<PricedThing>();
        public List<PricedThing> Goals { get; set; } = new List<PricedThing>();
        public List<PricedThing> Packs { get; set; } = new List<PricedThing>();

        /// <summary>
        /// Six or more kinds, five or more colours and three or more sizes, the last two in both
        /// forms.
        /// </summary>
        public List<ShopKind> ShopKinds { get; set; } = new List<ShopKind>();
        public List<Gendered> Colors { get; set; } = new List<Gendered>();
        public List<Gendered> Sizes { get; set; } = new List<Gendered>();

        public string ShelfFormat { get; set; } = "{0} {1} {2} · {3} €";

        public string PackFormat { get; set; } = "Pack de {0} {1}: {2} €";

        /// <summary>
        /// Every item must be at level 1, 2 or 3, and each level needs eight needs and eight wants.
        /// </summary>
        public List<NeedOrWant> NeedsWants { get; set; } = new List<NeedOrWant>();

        /// <summary>
        /// Six or more crafts and three or more fixed costs.
        /// </summary>
        public List<Craft> Crafts { get; set; } = new List<Craft>();
        public List<string> FixedCosts { get; set; } = new List<string>();

        public List<Drink> Drinks { get; set; } = new List<Drink>();
        /// <summary>
        /// Each level from 1 to 3 needs eight facts and eight opinions.
        /// </summary>
        public List<FactOrOpinion> FactsOpinions { get; set; } = new List<FactOrOpinion>();
        public List<VoteTopic> VoteTopics { get; set; } = new List<VoteTopic>();

        public List<ChessPiece> ChessPieces { get; set; } = new List<ChessPiece>();

        /// <summary>What the commands say. {0} is a number, {1} is another command.</summary>
        public CodeWords CodeWords { get; set; } = new CodeWords();

        /// <summary>
        /// Array.IndexOf matches against these exactly, so recipe units, food groups and bins must
        /// be spelled and cased as listed.
        /// </summary>
        public static readonly string[] RecipeUnits = { "g", "ml", "u", "cda" };
        public static readonly string[] FoodGroups = { "veg", "fruit", "protein", "grain" };
        public static readonly string[] Bins = { "yellow", "blue", "green", "brown", "grey", "clean", "pharmacy" };

        public void Validate()
        {
            Need(Fillers.Count >= 4, "at least four filler words");
            Need(Talks.Count >= 8, "at least eight talks");
            foreach (var talk in Talks)
            {
                // The property pattern also refuses a null talk.
                Need(talk is { Count: >= 6 }, "talks of six sentences or more");
                foreach (var sentence in talk)
                {
                    Need(!string.IsNullOrWhiteSpace(sentence), "no empty sentence");
                    // Each filler is searched for with ContainsWord. The filler "pues" fails the
                    // talk sentence "Pues sí", but not "después", where a letter comes before the
                    // match.
                    foreach (var filler in Fillers)
                        Need(!ContainsWord(sentence, filler), $"no filler '{filler}' inside a talk: \"{sentence}\"");
                }
            }

            // The same rules for both lists; a failure names both.
            foreach (var pieces in new[] { Speeches, Stories })
            {
                Need(pieces.Count >= 12, "at least twelve speeches and stories");
                foreach (var piece in pieces)
                    Need(piece is { Count: 6 }, "speeches and stories in six parts");
            }

            // Distinct uses default string equality, so "Ana" and "ana" count as two names.
            Need(Names.Count >= 12 && Distinct(Names), "twelve different names or more");
            Need(Tasks.Count >= 10 && Distinct(Tasks), "ten different tasks or more");
            foreach (var list in new[] { Goods, Expenses, Goals, Packs })
            {
                Need(list.Count >= 8, "eight goods, expenses, goals and packs or more");
                foreach (var t in list)
                    Need(t != null && !string.IsNullOrWhiteSpace(t.One) && t.Min > 0 && t.Max >= t.Min,
                        $"a name and a price range: {t?.One}");
            }
            foreach (var good in Goods)
                Need(!string.IsNullOrWhiteSpace(good.Many) && !string.IsNullOrWhiteSpace(good.Each),
                    $"goods say how several are called and what a price is for: {good.One}");
            // Prices are whole cents, so a pack priced 150 to 170 passes and 150 to 160 fails.
            foreach (var pack in Packs)
                Need(!string.IsNullOrWhiteSpace(pack.Many) && pack.Max - pack.Min >= 20,
                    $"packs say how several are called and have a price range of 20 cents or more: {pack.One}");
            // A goal's Min and Max must be multiples of 100 cents: 1500 passes, 1550 does not.
            foreach (var goal in Goals)
                Need(goal.Min % 100 == 0 && goal.Max % 100 == 0, $"goals cost whole euros: {goal.One}");

            Need(ShopKinds.Count >= 6 && Colors.Count >= 5 && Sizes.Count >= 3,
                "six kinds of thing, five colours and three sizes");
            foreach (var kind in ShopKinds)
                Need(!string.IsNullOrWhiteSpace(kind.Name) && !string.IsNullOrWhiteSpace(kind.One)
                     && kind.Min > 0 && kind.Max >= kind.Min + 10, $"a name and a price range: {kind.Name}");
            foreach (var color in Colors)
                Need(!string.IsNullOrWhiteSpace(color.M) && !string.IsNullOrWhiteSpace(color.F), "colours in both forms");
            foreach (var size in Sizes)
                Need(!string.IsNullOrWhiteSpace(size.M) && !string.IsNullOrWhiteSpace(size.F), "sizes in both forms");

            var levels = new HashSet<int>();
            foreach (var item in NeedsWants)
            {
                Need(item != null && !string.IsNullOrWhiteSpace(item.Text) && item.Level is >= 1 and <= 3,
                    "needs and whims with a text and a level from 1 to 3");
                // Gathers the levels used, so the next line can demand that all three appear.
                levels.Add(item.Level);
            }
            Need(levels.Count == 3, "needs and whims at levels 1, 2 and 3");
            for (var level = 1; level <= 3; level++)
            {
                // FindAll walks the whole list for each level and kind, counting needs and wants
                // separately.
                var needs = NeedsWants.FindAll(item => item.Level == level && item.Need).Count;
                var wants = NeedsWants.FindAll(item => item.Level == level && !item.Need).Count;
                Need(needs >= 8 && wants >= 8, $"eight needs and eight whims at level {level}");
            }
            // These run only after everything above passed, so the message names the first unmet
            // rule in this order.
            ValidateMore();
            ValidateRingThree();
        }

        void ValidateMore()
        {
            Need(Crafts.Count >= 6 && FixedCosts.Count >= 3, "six crafts and three fixed costs");
            foreach (var craft in Crafts)
            {
                Need(!string.IsNullOrWhiteSpace(craft.One) && !string.IsNullOrWhiteSpace(craft.Many) && craft.Materials.Count >= 3,
                    $"a craft with three materials: {craft.One}");
                foreach (var material in craft.Materials)
                    Need(!string.IsNullOrWhiteSpace(material.Name) && material.Min > 0 && material.Max >= material.Min + 20,
                        $"a material with a price range: {material.Name}");
            }
            Need(Drinks.Count >= 3, "three drinks");
            foreach (var drink in Drinks)
            {
                Need(!string.IsNullOrWhiteSpace(drink.Name) && !string.IsNullOrWhiteSpace(drink.Batch)
                     && !string.IsNullOrWhiteSpace(drink.Batches) && !string.IsNullOrWhiteSpace(drink.Serving)
                     && !string.IsNullOrWhiteSpace(drink.Servings), $"a drink with its words: {drink.Name}");
                // MinServings must be at least 3 and MaxServings at least three above it, so 4
                // needs 7 or more. Each drink needs two or more ingredients.
                Need(drink.MinServings >= 3 && drink.MaxServings >= drink.MinServings + 3 && drink.Ingredients.Count >= 2,
                    $"a drink with servings and two ingredients: {drink.Name}");
                foreach (var ingredient in drink.Ingredients)
                    Need(!string.IsNullOrWhiteSpace(ingredient.One) && !string.IsNullOrWhiteSpace(ingredient.Many)
                         && ingredient.MinPer >= 1 && ingredient.MaxPer >= ingredient.MinPer + 2
                         && ingredient.Min > 0 && ingredient.Max >= ingredient.Min + 10,
                        $"an ingredient with amounts and prices: {ingredient.One}");
            }
            for (var level = 1; level <= 3; level++)
            {
                // Items at levels outside 1 to 3 are neither refused nor counted.
                var facts = FactsOpinions.FindAll(item => item.Level == level && item.Fact).Count;
                var opinions = FactsOpinions.FindAll(item => item.Level == level && !item.Fact).Count;
                Need(facts >= 8 && opinions >= 8, $"eight facts and eight opinions at level {level}");
            }
            Need(VoteTopics.Count >= 6, "six things to vote on");
            foreach (var topic in VoteTopics)
                Need(!string.IsNullOrWhiteSpace(topic.Question) && topic.Options.Count >= 4 && Distinct(topic.Options),
                    $"a vote with four different choices: {topic.Question}");
            // Each of these five ids needs some piece with a one-character Letter and a name.
            // Pieces with other ids are not checked.
            foreach (var id in new[] { "king", "queen", "rook", "bishop", "knight" })
                Need(ChessPieces.Exists(p => p.Id == id && !string.IsNullOrWhiteSpace(p.Letter) && p.Letter.Length == 1
                    && !string.IsNullOrWhiteSpace(p.Name)), $"the chess piece {id}");
            // Only Forward and Repeat are checked for their placeholders; the other command texts
            // are taken as they are.
            Need(CodeWords != null && CodeWords.Forward.Contains("{0}") && CodeWords.Repeat.Contains("{1}"),
                "the words of a program");
        }

        void ValidateRingThree()
        {
            Need(PasswordWords.Count >= 12 && Distinct(PasswordWords), "twelve different password words");
            foreach (var word in PasswordWords)
                Need(word.Length is >= 4 and <= 7 && IsPlainLetters(word), $"a password word of 4 to 7 plain letters: {word}");
            Need(WeakPasswords.Count >= 6 && Symbols.Length >= 4, "six weak passwords and four symbols");
            Need(PetNames.Count >= 6 && Distinct(PetNames), "six pet names");
            foreach (var pet in PetNames)
                Need(pet.Length >= 3 && IsPlainLetters(pet.Substring(1)) && char.IsUpper(pet[0])
                     && !PasswordWords.Contains(pet.ToLowerInvariant()), $"a pet name of plain letters, not a password word: {pet}");

            for (var level = 1; level <= 3; level++)
            {
                // Each level from 1 to 3 needs eight items to share and eight not to.
                var shareable = ShareItems.FindAll(i => i.Level == level && i.Yes).Count;
                var notShareable = ShareItems.FindAll(i => i.Level == level && !i.Yes).Count;
                Need(shareable >= 8 && notShareable >= 8, $"eight things to share and eight not to at level {level}");
            }
            foreach (var group in FoodGroups)
                Need(Foods.FindAll(f => f.Group == group).Count >= 5, $"five foods of the group {group}");
            // TrueForAll also refuses any food whose group is outside FoodGroups or whose name is
            // blank.
            Need(Foods.TrueForAll(f => Array.IndexOf(FoodGroups, f.Group) >= 0 && !string.IsNullOrWhiteSpace(f.Name)),
                "foods in the plate's groups");

            Need(Recipes.Count >= 8, "eight recipes");
            foreach (var recipe in Recipes)
            {
                Need(recipe.Servings >= 2 && recipe.Ingredients.Count >= 4 && recipe.Steps.Count >= 5,
                    $"a recipe with servings, four ingredients and five steps: {recipe.Name}");
                foreach (var i in recipe.Ingredients)
                    Need(Array.IndexOf(RecipeUnits, i.Unit) >= 0 && i.Amount > 0 && !string.IsNullOrWhiteSpace(i.One) && !string.IsNullOrWhiteSpace(i.Many),
                        $"an ingredient with its amount and unit: {i.One}");
                foreach (var i in recipe.Ingredients)
                    Need(i.Packed == (i.Pack > 0) && (i.Pack == 0 || i.Unit == "g" || i.Unit == "ml"),
                        $"a packet size for what is sold in packets: {i.One}");
                foreach (var s in recipe.Steps)
                    Need(!string.IsNullOrWhiteSpace(s.Text) && s.Minutes > 0, $"a step with its minutes: {s.Text}");
            }

            Need(Moves.Count >= 8 && Distinct(Moves), "eight different moves");

            // Level-4 share items grouped by their Pair text; items at other levels are not
            // grouped.
            var pairs = new Dictionary<string, List<SortItem>>();
            foreach (var item in ShareItems.FindAll(i => i.Level == 4))
            {
                Need(!string.IsNullOrWhiteSpace(item.Pair), $"a pair for each of the trickiest things to share: {item.Text}");
                // Reached only after the blank check above, so every key here is a real pair name.
                if (!pairs.ContainsKey(item.Pair)) pairs[item.Pair] = new List<SortItem>();
                pairs[item.Pair].Add(item);
            }
            // Eight or more distinct pair names are needed.
            Need(pairs.Count >= 8, "eight look-alike pairs of things to share or not");
            foreach (var pair in pairs.Values)
                Need(pair.Count == 2 && pair[0].Yes != pair[1].Yes,
                    $"a look-alike pair with one to share and one not: {pair[0].Text}");

            // Runs last, after every check of this method has passed.
            ValidateRingFour();
        }

        void ValidateRingFour()
        {
            // Six or more school tasks and two or more other tasks.
            Need(PlanTasks.FindAll(t => t.School).Count >= 6 && PlanTasks.FindAll(t => !t.School).Count >= 2,
                "six school tasks and two others for the afternoon");
            foreach (var task in PlanTasks)
                Need(!string.IsNullOrWhiteSpace(task.Name) && task.Min >= 10 && task.Max >= task.Min + 10 && task.Max <= 60,
                    $"an afternoon task of 10 to 60 minutes: {task.Name}");
            Need(Distinct(PlanTasks.ConvertAll(t => t.Name)), "different afternoon tasks");

            foreach (var item in RecycleItems)
            {
                // Each item needs text, a Bin from Bins and a level from 1 to 3.
                Need(!string.IsNullOrWhiteSpace(item.Text) && Array.IndexOf(Bins, item.Bin) >= 0 && item.Level is >= 1 and <= 3,
                    $"something to throw away with its container: {item.Text}");
                // Looks may be empty; otherwise it must name another bin from Bins.
                Need(string.IsNullOrEmpty(item.Looks) || (Array.IndexOf(Bins, item.Looks) >= 0 && item.Looks != item.Bin),
                    $"a look-alike container that is not its own: {item.Text}");
            }
            Need(Distinct(RecycleItems.ConvertAll(i => i.Text)), "different things to throw away");
            // Yellow, blue and green each need four level-1 items.
            foreach (var bin in new[] { "yellow", "blue", "green" })
                Need(RecycleItems.FindAll(i => i.Bin == bin && i.Level == 1).Count >= 4,
                    $"four clear things for the container {bin}");
            // Every bin needs two items at level 1 or 2.
            foreach (var bin in Bins)
                Need(RecycleItems.FindAll(i => i.Bin == bin && i.Level <= 2).Count >= 2,
                    $"two clear things for {bin}");
            // These four bins each need two items whose Looks names them.
            foreach (var bin in new[] { "yellow", "blue", "green", "grey" })
                Need(RecycleItems.FindAll(i => i.Looks == bin).Count >= 2, $"two tricky things that look like they go in {bin}");

            Need(Crops.Count >= 10 && Distinct(Crops.ConvertAll(c => c.Name)), "ten different crops");
            foreach (var crop in Crops)
                Need(!string.IsNullOrWhiteSpace(crop.Name) && crop.From is >= 1 and <= 12 && crop.To is >= 1 and <= 12
                     && crop.Months >= 1 && crop.Months <= 8, $"a crop with its months: {crop.Name}");
            // Days are only required on three or more crops, and only values from 20 to 90 count.
            Need(Crops.FindAll(c => c.Days >= 20 && c.Days <= 90).Count >= 3, "three quick crops with their days");
            Need(Months.Count == 12 && Distinct(Months) && Seasons.Count == 4 && Distinct(Seasons),
                "the twelve months and the four seasons");
            // DateFormat must still hold both placeholders, day and month.
            Need(DateFormat.Contains("{0}") && DateFormat.Contains("{1}"), "how a date is written");
            Need(DateMonths.Count == 0 || DateMonths.Count == 12, "the twelve months as written in a date");
            Need(Comics.Count >= 12, "twelve comics");
            foreach (var comic in Comics)
            {
                Need(!string.IsNullOrWhiteSpace(comic.Group) && comic.Panels.Count == 4 && Distinct(comic.Panels),
                    "a comic of four different panels in a group");
                // Every group must hold exactly two comics, so twelve or more comics make six or
                // more groups.
                Need(Comics.FindAll(c => c.Group == comic.Group).Count == 2, $"comics in pairs: {comic.Group}");
            }
        }

        static bool IsPlainLetters(string word)
        {
            // Only a to z pass: capitals, accented letters, ñ and digits fail, and an empty string
            // passes.
            foreach (var c in word) if (c is < 'a' or > 'z') return false;
            return true;
        }

        public static bool ContainsWord(string text, string word)
        {
            // Strips Spanish question and exclamation marks, commas and full stops from the word's
            // own ends, then lower-cases the word and the text.
            var keyword = word.Trim('¿', '?', '¡', '!', ',', '.').ToLowerInvariant();
            var sentence = text.ToLowerInvariant();
            var at = sentence.IndexOf(keyword, StringComparison.Ordinal);
            while (at >= 0)
            {
                // The match counts only when non-letters, or the text's edges, sit on both sides
                // of it.
                var before = at == 0 || !char.IsLetter(sentence[at - 1]);
                var end = at + keyword.Length;
                var after = end >= sentence.Length || !char.IsLetter(sentence[end]);
                if (before && after) return true;
                // Searching again from one past the match finds later and overlapping ones: for
                // "ana" in "banana ana", the hits at 1 and 3 are inside a word, and the one at 7
                // is returned.
                at = sentence.IndexOf(keyword, at + 1, StringComparison.Ordinal);
            }
            return false;
        }

        /// <summary>
        /// Default string equality, so duplicates differing only in case are not caught.
        /// </summary>
        static bool Distinct(List<string> list) => new HashSet<string>(list).Count == list.Count;

        /// <summary>
        /// Every rule in this class ends here, and the message is built from "what" alone.
        /// </summary>
        static void Need(bool ok, string what)
        {
            if (!ok) throw new FormatException($"Skill games content needs {what}.");
        }
    }

    /// <summary>
    /// Min and Max are a price range; ValidateMore needs Max at least 20 above a Min above 0.
    /// </summary>
    public sealed class Material
    {
        public string Name { get; set; }
        public int Min { get; set; }
        public int Max { get; set; }
    }

    public sealed class Craft
    {
        public string One { get; set; }
        public string Many { get; set; }
        public List<Material> Materials { get; set; } = new List<Material>();
    }

    /// <summary>
    /// MinPer and MaxPer bound an amount and Min and Max a price, per ValidateMore's message, which
    /// checks both ranges.
    /// </summary>
    public sealed class Ingredient
    {
        public string One { get; set; }
        public string Many { get; set; }
        public bool Feminine { get; set; }
        public int MinPer { get; set; }
        public int MaxPer { get; set; }
        public int Min { get; set; }
        public int Max { get; set; }
    }

    public sealed class Drink
    {
        public string Name { get; set; }
        public string Batch { get; set; }
        public string Batches { get; set; }
        public bool BatchFeminine { get; set; }
        public string Serving { get; set; }
        public string Servings { get; set; }
        public bool ServingFeminine { get; set; }
        public int MinServings { get; set; }
        public int MaxServings { get; set; }
        public List<Ingredient> Ingredients { get; set; } = new List<Ingredient>();
    }

    /// <summary>
    /// Only levels 1 to 3 are counted by ValidateMore.
    /// </summary>
    public sealed class FactOrOpinion
    {
        public string Text { get; set; }
        public bool Fact { get; set; }
        public int Level { get; set; } = 1;
    }

    public sealed class VoteTopic
    {
        public string Question { get; set; }
        public List<string> Options { get; set; } = new List<string>();
    }

    /// <summary>
    /// For the five required ids, Letter must be exactly one character.
    /// </summary>
    public sealed class ChessPiece
    {
        public string Id { get; set; }
        public string Letter { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// What the commands say. A command is several of these joined: "Avanza 3, Gira a la derecha,
    /// Avanza 2". {0} is the number, {1} is the command being repeated.
    /// </summary>
    public sealed class CodeWords
    {
        /// <summary>
        /// Validate needs "{0}" to stay in this text.
        /// </summary>
        public string Forward { get; set; } = "Avanza {0}";
        public string Right { get; set; } = "Gira a la derecha";
        public string Left { get; set; } = "Gira a la izquierda";
        /// <summary>
        /// Validate needs "{1}" to stay in this text.
        /// </summary>
        public string Repeat { get; set; } = "Repite {0} veces: [{1}]";
        public string Add { get; set; } = "suma {0}";
        public string Subtract { get; set; } = "resta {0}";
        /// <summary>What a program of several commands is joined with.</summary>
        public string Join { get; set; } = ", ";
        public string Blank { get; set; } = "?";
    }

    /// <summary>
    /// Yes marks what may be shared; ValidateRingThree counts both kinds per level.
    /// </summary>
    public sealed class SortItem
    {
        public string Text { get; set; }
        public bool Yes { get; set; }
        public int Level { get; set; } = 1;
        /// <summary>Level 4 things that look alike go in pairs: one may be shared, the other not.</summary>
        public string Pair { get; set; } = "";
    }

    public sealed class Food
    {
        public string Name { get; set; }
        public string Group { get; set; }
    }

    /// <summary>
    /// Packed must be true exactly when Pack is above 0, and a Pack size is only allowed with g or
    /// ml.
    /// </summary>
    public sealed class RecipeIngredient
    {
        public int Amount { get; set; }
        public string Unit { get; set; }
        public string One { get; set; }
        public string Many { get; set; }
        public bool Feminine { get; set; }
        public bool Packed { get; set; }
        public int Pack { get; set; }
    }

    public sealed class RecipeStep
    {
        public string Text { get; set; }
        public int Minutes { get; set; }
    }

    public sealed class Recipe
    {
        public string Name { get; set; }
        public int Servings { get; set; }
        public List<RecipeIngredient> Ingredients { get; set; } = new List<RecipeIngredient>();
        public List<RecipeStep> Steps { get; set; } = new List<RecipeStep>();
    }

    public sealed class PlanTask
    {
        public string Name { get; set; }
        public int Min { get; set; }
        public int Max { get; set; }
        public bool School { get; set; }
    }

    /// <summary>
    /// Bin and a non-empty Looks must both be one of the Bins entries, spelled exactly.
    /// </summary>
    public sealed class RecycleItem
    {
        public string Text { get; set; }
        public string Bin { get; set; }
        public int Level { get; set; } = 1;
        /// <summary>A look-alike container that is not its own.</summary>
        public string Looks { get; set; } = "";
    }

    /// <summary>
    /// From and To are months 1 to 12; Days only matter when they fall from 20 to 90.
    /// </summary>
    public sealed class Crop
    {
        public string Name { get; set; }
        public int From { get; set; }
        public int To { get; set; }
        public int Months { get; set; }
        public int Days { get; set; }
    }

    /// <summary>
    /// Exactly four different panels, and exactly one other comic in the same Group.
    /// </summary>
    public sealed class Comic
    {
        public string Group { get; set; }
        public List<string> Panels { get; set; } = new List<string>();
    }

    public sealed class Procedure
    {
        public string Game { get; set; }
        public string Title { get; set; }
        public List<string> Steps { get; set; } = new List<string>();
    }
}
