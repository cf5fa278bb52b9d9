/*
 * Builds a fixed SkillGameContent with a few entries of every kind, as test data. Text comes from
 * numbered words, and flags and levels are spread by simple modulo patterns. Many and Parts keep
 * every list a given length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.Tests.MiniGames
{
    /// <summary>Made-up skill games content, just enough of each kind for SkillGameContent.Validate.</summary>
    static class SkillContent
    {
        /// <summary>
        /// Calls make with 0 to count - 1 and keeps the results in order.
        /// </summary>
        static List<T> Many<T>(int count, Func<int, T> make) => Enumerable.Range(0, count).Select(make).ToList();
        static string W(int i) => Minis.Word(i);
        /// <summary>
        /// Each part names word i and word i + 1, so the sentences of one set follow a visible
        /// order.
        /// </summary>
        static List<string> Parts(int count, string what) => Many(count, i => $"{what} {W(i)} va después de {W(i + 1)}.");

        public static SkillGameContent Make()
        {
            // The bin names drive the recycle items below.
            string[] bins = SkillGameContent.Bins;
            return new SkillGameContent
            {
                Fillers = { "eh", "este", "pues", "bueno" },
                Talks = Many(8, t => Parts(6, "Charla " + t)),
                Speeches = Many(12, s => Parts(6, "Discurso " + s)),
                Stories = Many(12, s => Parts(6, "Cuento " + s)),
                Names = Many(12, i => "Nombre" + W(i)),
                Tasks = Many(10, i => "tarea " + W(i)),
                Goods = Many(8, i => new PricedThing { One = "bolso " + W(i), Many = "bolsos " + W(i), Each = "cada uno", Min = 50 + 10 * i, Max = 1200 + 100 * i }),
                Expenses = Many(8, i => new PricedThing { One = "gasto " + W(i), Min = 200, Max = 900 }),
                Goals = Many(8, i => new PricedThing { One = "meta " + W(i), Min = 1000, Max = 3000 + 100 * i }),
                Packs = Many(8, i => new PricedThing { One = "pack " + W(i), Many = "packs " + W(i), Min = 100, Max = 160 }),
                ShopKinds = Many(6, i => new ShopKind { Name = "cosas " + W(i), One = "cosa " + W(i), Feminine = i % 2 == 0, Min = 100, Max = 500 }),
                Colors = Many(5, i => new Gendered { M = "rojo" + W(i), F = "roja" + W(i) }),
                Sizes = Many(3, i => new Gendered { M = "grande" + W(i), F = "grande" + W(i) }),
                NeedsWants = Many(48, i => new NeedOrWant { Text = "necesidad " + W(i), Need = i % 2 == 0, Level = 1 + i % 3 }),
                Crafts = Many(6, c => new Craft { One = "pulsera " + W(c), Many = "pulseras " + W(c),
                    Materials = Many(3, m => new Material { Name = "hilo " + W(c * 3 + m), Min = 50, Max = 120 }) }),
                FixedCosts = { "alquiler", "luz", "agua" },
                Drinks = Many(3, d => new Drink { Name = "zumo " + W(d), Batch = "jarra", Batches = "jarras", Serving = "vaso", Servings = "vasos",
                    MinServings = 4, MaxServings = 8,
                    Ingredients = Many(2, i => new Ingredient { One = "fruta " + W(i), Many = "frutas " + W(i), MinPer = 1, MaxPer = 3, Min = 20, Max = 60 }) }),
                FactsOpinions = Many(48, i => new FactOrOpinion { Text = "frase " + W(i), Fact = i % 2 == 0, Level = 1 + i % 3 }),
                VoteTopics = Many(6, v => new VoteTopic { Question = "¿Qué " + W(v) + "?", Options = Many(4, o => W(v * 4 + o + 60)) }),
                ChessPieces = new[] { "king", "queen", "rook", "bishop", "knight" }
                    .Select(id => new ChessPiece { Id = id, Letter = id.Substring(0, 1).ToUpperInvariant(), Name = id }).ToList(),
                PasswordWords = Many(12, i => "clave" + (char)('a' + i)),
                WeakPasswords = Many(6, i => "1234" + i),
                Symbols = "#$%&",
                PetNames = Many(6, i => "Mascota" + (char)('a' + i)),
                ShareItems = Many(48, i => new SortItem { Text = "dato " + W(i), Yes = i % 2 == 0, Level = 1 + i % 3 })
                    .Concat(Many(16, i => new SortItem { Text = "parecido " + W(i), Yes = i % 2 == 0, Level = 4, Pair = "par" + i / 2 })).ToList(),
                Foods = Many(20, i => new Food { Name = "comida " + W(i), Group = SkillGameContent.FoodGroups[i % 4] }),
                Recipes = Many(8, r => new Recipe { Name = "receta " + W(r), Servings = 4,
                    Ingredients = Many(4, i => new RecipeIngredient { Amount = new[] { 1000, 150, 250, 3 }[i], Unit = new[] { "g", "g", "ml", "u" }[i],
                        One = "cosa " + W(i), Many = "cosas " + W(i), Packed = i == 0, Pack = i == 0 ? 500 : 0 }),
                    Steps = Many(5, s => new RecipeStep { Text = "paso " + W(s), Minutes = 5 + s }) }),
                Moves = Many(8, i => "salto " + W(i)),
                PlanTasks = Many(8, i => new PlanTask { Name = "deber " + W(i), Min = 10, Max = 30, School = i < 6 }),
                RecycleItems = bins.SelectMany((bin, b) => Many(6, i => new RecycleItem { Text = bin + " " + W(b * 6 + i), Bin = bin, Level = i < 4 ? 1 : 2 }))
                    .Concat(new[] { "yellow", "blue", "green", "grey" }.SelectMany((looks, l) => Many(2, i => new RecycleItem
                        { Text = "engaño " + W(l * 2 + i), Bin = looks == "grey" ? "yellow" : "grey", Level = 3, Looks = looks }))).ToList(),
                Crops = Many(10, i => new Crop { Name = "cultivo " + W(i), From = 1 + i, To = 3 + i, Months = 2, Days = 30 + i }),
                Months = Many(12, i => "mes" + W(i)),
                Seasons = Many(4, i => "estación" + W(i)),
                Comics = Many(12, c => new Comic { Group = "grupo" + c / 2, Panels = Many(4, p => "viñeta " + W(c * 4 + p)) }),
            };
        }
    }
}
