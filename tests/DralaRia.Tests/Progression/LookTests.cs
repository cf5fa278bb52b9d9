/*
 * Covers appearance choices per seat and the cosmetic wardrobe. A LookBook reads categories from
 * an AppearanceCatalog, gives each seat its own default until a choice is set, and cycles through
 * options with wraparound. A Wardrobe reads a CosmeticCatalog, gives starter items to every seat,
 * and grants and wears items per seat, one item per slot. On load it drops items that are unknown,
 * not owned or in the wrong slot, and powers come from the items a seat is wearing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DralaRia.Progression.Appearance;
using DralaRia.Progression.Cosmetics;
using Xunit;

namespace DralaRia.Tests.Progression
{
    public class LookTests
    {
        /// <summary>
        /// Three options, with different defaults for seat 0 and seat 1, so default lookups can
        /// tell the seats apart.
        /// </summary>
        static AppearanceCategory Hair() => new AppearanceCategory
        {
            Id = "hair",
            Options = { new AppearanceOption { Id = "brown" }, new AppearanceOption { Id = "red" }, new AppearanceOption { Id = "blond" } },
            SeatDefaults = { "brown", "red" },
        };

        static CosmeticCatalog Cosmetics()
        {
            var catalog = new CosmeticCatalog();
            // Only the red hat is a starter; the two items with powers have to be granted.
            catalog.Add(new CosmeticDefinition { Id = "hat.red", Slot = "head", Starter = true });
            catalog.Add(new CosmeticDefinition { Id = "hat.wings", Slot = "head", Power = GadgetPowers.Glide });
            catalog.Add(new CosmeticDefinition { Id = "boots.spring", Slot = "feet", Power = GadgetPowers.FeatherJump });
            return catalog;
        }

        [Fact]
        public void EachSeatWearsItsDefaultUntilItChoosesAndTheSaveKeepsTheChoice()
        {
            var catalog = new AppearanceCatalog();
            catalog.Add(Hair());
            var looks = new LookBook(catalog);

            Assert.Equal("brown", looks.Get(0, "hair").Id);
            Assert.Equal("red", looks.Get(1, "hair").Id);
            Assert.True(looks.Set(0, "hair", "blond"));
            // Cycling forward from blond, the last option, wraps to brown; seat 1 steps back two
            // from red, its default, and wraps to blond.
            Assert.Equal("brown", looks.Cycle(0, "hair", 1).Id);
            Assert.Equal("blond", looks.Cycle(1, "hair", -2).Id);

            var copy = new LookBook(catalog);
            copy.Load(looks.Save());
            Assert.Equal("brown", copy.Get(0, "hair").Id);
            Assert.Equal("blond", copy.Get(1, "hair").Id);
        }

        [Fact]
        public void LookRulesForUnknownAndStaleChoices()
        {
            var catalog = new AppearanceCatalog();
            catalog.Add(Hair());
            var looks = new LookBook(catalog);
            looks.Load(new Dictionary<string, Dictionary<string, string>> { ["1"] = new Dictionary<string, string> { ["hair"] = "green" } });

            // A saved option that is no longer in the category falls back to the seat default, and
            // cycling starts from that default.
            Assert.Equal("red", looks.Get(1, "hair").Id);
            Assert.Equal("blond", looks.Cycle(1, "hair", 1).Id);
            Assert.False(looks.Set(0, "hair", "green"));
            Assert.False(looks.Set(0, "eyes", "brown"));
            Assert.Null(looks.Get(0, "eyes"));
            // A category whose id is already used, or one with no options, is refused and not
            // added.
            Assert.Throws<FormatException>(() => catalog.Add(Hair()));
            Assert.Throws<FormatException>(() => catalog.Add(new AppearanceCategory { Id = "eyes" }));
            Assert.Single(catalog.Categories);
        }

        [Fact]
        public void WardrobeGrantsPerSeatAndWornGadgetsGivePowers()
        {
            var wardrobe = new Wardrobe(Cosmetics());

            Assert.True(wardrobe.Owns(0, "hat.red"));
            Assert.True(wardrobe.Grant(1, "hat.wings"));
            // Seat 0 was never granted the wings, so it cannot wear them; grants are per seat.
            Assert.False(wardrobe.PutOn(0, "hat.wings"));
            Assert.True(wardrobe.PutOn(1, "hat.wings"));
            Assert.True(wardrobe.Grant(1, "boots.spring"));
            Assert.True(wardrobe.Toggle(1, "boots.spring"));
            // The red hat takes the head slot from the wings, which leaves the spring boots as the
            // only worn item with a power.
            Assert.True(wardrobe.PutOn(1, "hat.red"));

            var copy = new Wardrobe(Cosmetics());
            copy.Load(wardrobe.SaveOwned(), wardrobe.SaveWorn(), wardrobe.SaveOwnedBySeat());
            // IsKnown filters the powers, so items without one drop out.
            var powers = copy.WornBy(1).Select(c => c.Power).Where(GadgetPowers.IsKnown).ToList();

            Assert.Equal("hat.red", copy.WornIn(1, "head"));
            Assert.Equal(new[] { GadgetPowers.FeatherJump }, powers);
            Assert.True(copy.Owns(1, "hat.wings"));
            Assert.False(copy.Owns(0, "hat.wings"));
            // Toggle on the worn boots takes them off and returns true.
            Assert.True(copy.Toggle(1, "boots.spring"));
            Assert.Null(copy.WornIn(1, "feet"));
        }

        [Fact]
        public void WardrobeLoadKeepsStartersAndDropsWhatCannotBeWorn()
        {
            var wardrobe = new Wardrobe(Cosmetics());
            // The unknown item is dropped from the owned list; seat 0 loses the wings it does not
            // own and the starter hat saved in the wrong slot, while seat 1 keeps wearing the
            // starter hat.
            wardrobe.Load(
                new[] { "hat.gone" },
                new Dictionary<string, Dictionary<string, string>>
                {
                    ["0"] = new Dictionary<string, string> { ["head"] = "hat.wings", ["feet"] = "hat.red" },
                    ["1"] = new Dictionary<string, string> { ["head"] = "hat.red" },
                });

            Assert.Equal(new[] { "hat.red" }, wardrobe.Owned(0).Select(c => c.Id));
            Assert.Empty(wardrobe.WornBy(0));
            Assert.True(wardrobe.IsWorn(1, "hat.red"));
            Assert.False(wardrobe.Grant(0, "hat.gone"));
            // A cosmetic with no slot is refused.
            Assert.Throws<FormatException>(() => new CosmeticCatalog().Add(new CosmeticDefinition { Id = "x" }));
        }
    }
}
