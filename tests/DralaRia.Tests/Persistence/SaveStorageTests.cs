/*
 * Tests file-backed saving in a temp folder for each test, removed on Dispose. It covers a full
 * SaveGame round trip through SaveService, the profile roster, missing and unreadable slots, and
 * StorySaver flushing progress an autosave failed to write. Reads go through a new storage over
 * the same folder, so only what reached disk is seen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using DralaRia.Core.Events;
using DralaRia.Core.Logging;
using DralaRia.Core.Services;
using DralaRia.Game.Story;
using DralaRia.Learning.Profile;
using DralaRia.Missions.Definitions;
using DralaRia.Missions.Runtime;
using DralaRia.Persistence;
using DralaRia.Persistence.Model;
using DralaRia.Persistence.Storage;
using DralaRia.Progression.Cosmetics;
using Newtonsoft.Json;
using Xunit;

namespace DralaRia.Tests.Persistence
{
    public class SaveStorageTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), "dralaria-saves-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Recursive delete; a test that never wrote leaves no folder behind.
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        // As 008 StorySaver builds it.
        static SaveService Service(ISaveStorage storage) => new SaveService(storage, new SaveSerializer(null, 1), new SystemClock());

        [Fact]
        public async Task SaveWrittenToFilesReadsBackEqual()
        {
            // Every section is filled, including the per-seat dictionaries keyed by seat strings,
            // so the JSON comparison covers them all.
            var save = new SaveGame
            {
                Identity = { ProfileId = "p1", Nickname = "Luna" },
                Soul = new SoulSave { RealName = "Ana", Gender = "woman", Descended = true, TutorialDone = true },
                Wardrobe = new WardrobeSave
                {
                    Owned = new HashSet<string> { "hat" },
                    Worn = new Dictionary<string, Dictionary<string, string>> { ["0"] = new Dictionary<string, string> { ["head"] = "hat" } },
                    OwnedBySeat = new Dictionary<string, HashSet<string>> { ["1"] = new HashSet<string> { "scarf" } },
                    Looks = new Dictionary<string, Dictionary<string, string>> { ["0"] = new Dictionary<string, string> { ["hair"] = "red" } },
                },
                Missions = { new MissionState { MissionId = "m1", Status = MissionStatus.Active, ObjectiveProgress = { ["o1"] = 2 }, Seats = { 0, 1 } } },
                Learning = new LearnerProfile { Skills = { ["math.add"] = new SkillEstimate { EstimatedSkill = 0.5, AttemptCount = 3, RecentPerformance = { 1, 0 }, LastAssessmentUtc = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc) } } },
                LearningBySeat = new Dictionary<string, LearnerProfile> { ["1"] = new LearnerProfile() },
            };
            save.Progression.StoryFlags.Add("met_mayor");
            save.Progression.PassedActivities["0"] = new HashSet<string> { "quiz" };
            save.Progression.ActivityStandings["0"] = new Dictionary<string, int[]> { ["quiz"] = new[] { 3, 1 } };
            save.Progression.Coins = 12;
            save.Progression.PetName = "Kiko";
            save.Progression.DayHour = 17.5f;
            save.Progression.GardenGrown["bed1"] = 0.25f;

            var service = Service(new FileSaveStorage(_folder));
            // Written over an earlier save, as StorySaver does on every change.
            await service.SaveAsync("profile_0", new SaveGame());
            await service.SaveAsync("profile_0", save);
            var loaded = await Service(new FileSaveStorage(_folder)).LoadOrCreateAsync("profile_0");

            // Comparing JSON text checks deep equality without equality members on the save types.
            Assert.Equal(JsonConvert.SerializeObject(save), JsonConvert.SerializeObject(loaded));
            // A slot becomes one file named after it. The second save replaces the first rather
            // than adding another file.
            Assert.Equal(new[] { "profile_0.json" }, Array.ConvertAll(Directory.GetFiles(_folder), Path.GetFileName));
        }

        [Fact]
        public async Task RosterKeepsCharactersAndLastSlot()
        {
            var roster = new ProfileRoster();
            // NewSlot returns a slot name that differs from profile_0.
            var second = roster.NewSlot();
            roster.Put("profile_0", "Luna");
            roster.Put(second, "Sol");
            // Put on an existing slot renames it in place, keeping its position in Characters.
            roster.Put("profile_0", "Lunita");
            roster.LastSlot = second;
            await new RosterStore(new FileSaveStorage(_folder)).SaveAsync(roster);

            var loaded = await new RosterStore(new FileSaveStorage(_folder)).LoadAsync();

            Assert.NotEqual("profile_0", second);
            Assert.Equal(new[] { "profile_0:Lunita", second + ":Sol" }, loaded.Characters.ConvertAll(c => c.Slot + ":" + c.Name));
            Assert.Equal(second, loaded.LastSlot);
        }

        [Fact]
        public async Task MissingSlotsStartEmptyAndUnreadableOnesFail()
        {
            var storage = new FileSaveStorage(_folder);

            // Missing: a game not started (StoryProgress.Load needs the sets), no characters, no votes.
            var fresh = await Service(storage).LoadOrCreateAsync("profile_0");
            // A new game comes back with its sections present. The roster loads empty, and an
            // unwritten slot reads as null.
            Assert.NotNull(fresh.Identity);
            Assert.Empty(fresh.Progression.Unlocks);
            Assert.Empty((await new RosterStore(storage).LoadAsync()).Characters);
            Assert.Null(await storage.ReadAsync("game_votes"));

            // Unreadable: StorySaver and LoadRoster catch the failure and keep from writing over it.
            await storage.WriteAsync("profile_0", "{ broken");
            await storage.WriteAsync(RosterStore.Slot, "{ broken");
            // Bad JSON surfaces as a JsonException from both loaders instead of a fresh default.
            await Assert.ThrowsAnyAsync<JsonException>(() => Service(storage).LoadOrCreateAsync("profile_0"));
            await Assert.ThrowsAnyAsync<JsonException>(() => new RosterStore(storage).LoadAsync());
        }

        [Fact]
        public void ProgressFromAnAutosaveThatFailedIsWrittenByTheFlush()
        {
            var events = new EventBus(NullLog.Instance);
            // An empty mission list and catalog are enough for StoryProgress here.
            var progress = new StoryProgress(events, new MissionTracker(new List<MissionDefinition>(), events), new CosmeticCatalog());
            var saver = new StorySaver(new FileSaveStorage(_folder), progress, NullLog.Instance);
            saver.Load();
            // Descend changes progress, so there is something for the saver to write.
            progress.Soul.Descend("Ana", "Luna");
            // A file where the saves folder goes makes the autosave fail; it is gone before the flush.
            File.WriteAllText(_folder, "");
            // Any autosave attempted during these ticks fails while the file stands where the
            // folder goes.
            saver.Tick(0f);
            saver.Tick(2f);
            File.Delete(_folder);

            // Flush writes the pending change even though the earlier write failed.
            saver.Flush();

            Assert.Contains("Luna", File.ReadAllText(Path.Combine(_folder, "profile_0.json")));
        }
    }
}
