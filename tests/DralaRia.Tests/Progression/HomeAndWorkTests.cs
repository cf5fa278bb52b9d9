/*
 * Tests the garden, home, work and pet books, with the work ledger acting as the shared gate and
 * purse. Planting and finishing jobs need a completed mission, harvests and shifts pay coins into
 * the ledger, and furniture is paid for out of it. Grow is called with the elapsed hours and a
 * function that gives each crop's growing time, and Stage and Harvest are read against a full time
 * that is passed in. The pet tests check that a pet is adopted only once and that tricks come at
 * widening training intervals.
 */
using System;
using System.Collections.Generic;
using DralaRia.Progression.Garden;
using DralaRia.Progression.Home;
using DralaRia.Progression.Pets;
using DralaRia.Progression.Work;
using Xunit;

namespace DralaRia.Tests.Progression
{
    public class HomeAndWorkTests
    {
        /// <summary>
        /// Gives every crop six hours to grow; it is passed to Grow as the growing-time function.
        /// </summary>
        static float SixHours(string crop) => 6f;

        [Fact]
        public void GardenBedsArePlantedWateredRainedGrownAndHarvested()
        {
            var work = new WorkLedger();
            var garden = new GardenBook();
            // Planting needs a completed mission and each planting uses it up, so bed 1 needs a
            // second completion.
            Assert.Equal(PlantResult.NeedMission, garden.Plant(0, "crop.carrot", work));
            work.MissionCompleted();
            Assert.Equal(PlantResult.Planted, garden.Plant(0, "crop.carrot", work));
            work.MissionCompleted();
            Assert.Equal(PlantResult.Planted, garden.Plant(1, "crop.bean", work));

            garden.Grow(5f, SixHours);
            // After 5 of the 6 hours, bed 0 reads stage 2.
            Assert.Equal(2, garden.Stage(0, 6f));
            Assert.True(garden.Water(0));
            // Rain fills every bed to MaxWater, including bed 1, which was never watered.
            garden.Rain();
            Assert.Equal(GardenBook.MaxWater, garden.WaterLeft(1));
            garden.Grow(1f, SixHours);

            // The sixth hour brings bed 1 to the full 6, so it reads Ripe.
            Assert.Equal(GardenBook.Ripe, garden.Stage(1, 6f));
            // Harvesting a ripe bed pays the given 12 coins into the ledger and empties the bed.
            Assert.Equal(12, garden.Harvest(0, 6f, 12, work));
            Assert.Equal(12, work.Coins);
            Assert.True(garden.IsEmpty(0));
        }

        [Fact]
        public void GardenRulesForBusyBedsDryBedsAndUnripeHarvests()
        {
            var work = new WorkLedger();
            var garden = new GardenBook();
            work.MissionCompleted();
            garden.Plant(0, "crop.pumpkin", work);
            work.MissionCompleted();

            // A planted bed refuses a new crop with Busy, and the refusal does not use up the
            // completed mission, so CanWork stays true.
            Assert.Equal(PlantResult.Busy, garden.Plant(0, "crop.bean", work));
            Assert.True(work.CanWork);
            Assert.False(garden.Water(0));
            garden.Grow(10f, _ => 20f);
            garden.Grow(5f, _ => 20f);
            // After 15 elapsed hours only 8 have counted as growth, so Grow does not add all the
            // elapsed time to this bed.
            Assert.Equal(8f, garden.Grown(0));
            // An unripe harvest pays nothing and leaves the crop in the bed.
            Assert.Equal(0, garden.Harvest(0, 20f, 30, work));
            Assert.Equal("crop.pumpkin", garden.CropIn(0));
            // An empty crop id throws instead of returning a result.
            Assert.Throws<ArgumentException>(() => garden.Plant(1, "", work));

            // The non-numeric bed key is dropped, growth of 9 against a full time of 6 reads Ripe,
            // and water of 50 is brought down to MaxWater.
            garden.Load(
                new Dictionary<string, string> { ["2"] = "crop.bean", ["x"] = "crop.pea" },
                new Dictionary<string, float> { ["2"] = 9f },
                new Dictionary<string, float> { ["2"] = 50f });
            Assert.Equal(GardenBook.Ripe, garden.Stage(2, 6f));
            Assert.Equal(GardenBook.MaxWater, garden.WaterLeft(2));
            Assert.Equal(new[] { "2" }, garden.SaveCrops().Keys);
        }

        [Fact]
        public void FurnitureIsBoughtOnlyWithEnoughCoins()
        {
            var work = new WorkLedger();
            work.Earn(30);
            var home = new HomeBook();
            var bought = new List<string>();
            home.Bought += bought.Add;

            // 20 of the 30 coins buy the bed, leaving 10, which is too few for the 15-coin lamp;
            // buying the bed again is refused before any coins are taken, and Bought fires only
            // for the real purchase.
            Assert.Equal(PurchaseResult.Bought, home.Buy("furniture.bed", 20, work));
            Assert.Equal(PurchaseResult.NotEnoughCoins, home.Buy("furniture.lamp", 15, work));
            Assert.Equal(PurchaseResult.AlreadyOwned, home.Buy("furniture.bed", 20, work));

            Assert.Equal(10, work.Coins);
            Assert.False(home.Owns("furniture.lamp"));
            Assert.Equal(new[] { "furniture.bed" }, bought);
        }

        [Fact]
        public void AJobShiftPaysOncePerMission()
        {
            var work = new WorkLedger();
            var shift = new JobShift("job.delivery", 3, 15);
            // A three-stop shift reports true only on the third arrival.
            Assert.False(shift.Arrive());
            Assert.False(shift.Arrive());
            Assert.True(shift.Arrive());

            // Finishing needs a completed mission; two completions still allow only one finish, so
            // completing twice does not bank two finishes.
            Assert.False(work.Finish(shift.JobId, shift.Pay));
            work.MissionCompleted();
            work.MissionCompleted();
            Assert.True(work.Finish(shift.JobId, shift.Pay));
            Assert.False(work.Finish(shift.JobId, shift.Pay));

            Assert.Equal(15, work.Coins);
            Assert.Equal(1, work.Done["job.delivery"]);
        }

        [Fact]
        public void CoinRulesForSpendingLoadingAndShifts()
        {
            var work = new WorkLedger();
            // A negative coin count loads as zero, a job done zero times is dropped from the save,
            // and the true flag allows the later finish.
            work.Load(-5, true, new Dictionary<string, int> { ["job.taxi"] = 2, ["job.fire"] = 0 });
            // The negative earning is ignored, so the 7 that follows leaves exactly 7 coins.
            work.Earn(-3);
            work.Earn(7);

            // A negative spend is refused, 8 is more than the 7 held, and spending all 7 leaves 0.
            Assert.False(work.Spend(-1));
            Assert.False(work.Spend(8));
            Assert.True(work.Spend(7));
            Assert.Equal(0, work.Coins);
            Assert.Equal(new[] { "job.taxi" }, work.SaveDone().Keys);
            // A negative pay still completes the job but adds no coins.
            Assert.True(work.Finish("job.taxi", -4));
            Assert.Equal(0, work.Coins);
            // A shift with zero stops is refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => new JobShift("job.taxi", 0, 5));
        }

        [Fact]
        public void APetIsAdoptedOnceAndLearnsTricksSlowerEachTime()
        {
            var pet = new PetBook();
            var learned = new List<int>();
            pet.Learned += learned.Add;

            // Training with no pet returns -1.
            Assert.Equal(-1, pet.Train());
            Assert.True(pet.Adopt("pet.dog", "Rex"));
            Assert.False(pet.Adopt("pet.cat", "Tom"));
            // Six training calls teach only tricks 0, 1 and 2, which take 1, 2 and 3 calls each.
            for (int i = 0; i < 6; i++) pet.Train();

            Assert.Equal(new[] { 0, 1, 2 }, learned);
            Assert.Equal(3, pet.TricksKnown);
            Assert.Equal("Rex", pet.Name);
        }

        [Fact]
        public void PetRulesForTheTrickLimitAndLoading()
        {
            var pet = new PetBook { TrickCount = 2 };
            pet.Load("pet.dog", "Rex", 3);
            // Three loaded training calls give 2 tricks, which already reaches the TrickCount cap,
            // so Train returns -1.
            Assert.Equal(-1, pet.Train());
            Assert.Equal(2, pet.TricksKnown);
            // Ten calls give 4 tricks, since 1 + 2 + 3 + 4 = 10.
            Assert.Equal(4, PetBook.TricksAfter(10));

            // An empty name clears the pet and its training.
            pet.Load("pet.dog", "", 9);
            Assert.False(pet.HasPet);
            Assert.Equal(0, pet.Training);
        }
    }
}
