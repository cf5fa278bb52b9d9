/*
 * Starts the game in special ways and checks where each leaves the player. One fixture opens it
 * from a page address naming a place, an activity and a level; another opens a development build
 * at the test station. Each sets static Settings before GameRun.Start and resets them in Dispose,
 * because classes in the Engine collection share those statics. A scene test runs a named scene
 * through Player, and the gadget test earns the welcome prizes by talking to three people and then
 * uses the portal on F.
 */
using System;
using System.IO;
using System.Linq;
using DralaRia.Experiments;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Characters;
using DralaRia.Game.Interaction;
using DralaRia.Game.Player;
using DralaRia.Game.World;
using DralaRia.MiniGames.Nono;
using DralaRia.MiniGames.Runtime;
using DralaRia.Missions.Runtime;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityStandIn;
using Xunit;
using Object = UnityEngine.Object;

namespace DralaRia.Tests.Game
{
    /// <summary>The game opened from a link, as the web page passes its address: at a place, playing one activity at a level.</summary>
    public sealed class LinkedGame : IDisposable
    {
        public readonly PlayerRig Player;

        public LinkedGame()
        {
            // The address's query names the place, the activity and its level, which the test
            // below checks.
            Settings.AbsoluteUrl = "https://127.0.0.1/index.html?go=puzzle_workshop&act=nono_picture&lvl=3";
            GameRun.Start();
            // The fixture is ready only when the linked activity is open for the first player.
            GameRun.Until(() => Object.FindAnyObjectByType<LocalCoop>()?.FirstPlayer?.Local.Activity.IsOpen == true);
            Player = Object.FindAnyObjectByType<LocalCoop>().FirstPlayer;
        }

        public void Dispose()
        {
            GameRun.Stop();
            Settings.AbsoluteUrl = "";
            // RunPlan.TestLevel is zeroed with the address, so neither carries into later starts.
            RunPlan.TestLevel = 0;
        }
    }

    [Collection("Engine")]
    public sealed class WebStartTests : IClassFixture<LinkedGame>
    {
        readonly PlayerRig _player;

        public WebStartTests(LinkedGame game) { _player = game.Player; }

        [Fact]
        public void ALinkPutsThePlayerAtThePlaceAndOpensTheActivityAtItsLevel()
        {
            MapPlace place = _player.Interactor.Context.Maps.Places.First(p => p.Id.Contains("puzzle_workshop"));
            ActivitySession session = _player.Local.Activity.Session;

            // The player stands within 16 units of the named place.
            Assert.InRange(Vector3.Distance(_player.Root.transform.position, place.Position), 0f, 16f);
            Assert.Equal("activity.puzzle_workshop.nono_picture", session.Definition.Id);
            // The level from the address reaches the game: the nonogram opens at level 3.
            Assert.Equal(3, ((NonoGame)session.Game).Level);
        }
    }

    /// <summary>A development build opened at the test station (?go=test).</summary>
    public sealed class DevelopmentGame : IDisposable
    {
        public readonly PlayerRig Player;

        public DevelopmentGame()
        {
            // Both flags must be set before Start, so the development tools are present from the
            // first frame.
            Settings.IsDebugBuild = true;
            Settings.AbsoluteUrl = "https://127.0.0.1/?go=test";
            GameRun.Start();
            GameRun.Until(() => Object.FindAnyObjectByType<LocalCoop>()?.FirstPlayer?.Local.TestBench.IsOpen == true);
            Player = Object.FindAnyObjectByType<LocalCoop>().FirstPlayer;
        }

        public void Dispose()
        {
            GameRun.Stop();
            Settings.IsDebugBuild = false;
            Settings.AbsoluteUrl = "";
        }
    }

    [Collection("Engine")]
    public sealed class DevelopmentBuildTests : IClassFixture<DevelopmentGame>
    {
        readonly PlayerRig _player;

        public DevelopmentBuildTests(DevelopmentGame game) { _player = game.Player; }

        [Fact]
        public void TheTestLinkOpensTheTestBenchAtTheStation()
        {
            Assert.True(_player.Local.TestBench.IsOpen);
            // The link opens the bench within 4 units of the station.
            Assert.InRange(Vector3.Distance(_player.Root.transform.position, Object.FindAnyObjectByType<TestStation>().transform.position), 0f, 4f);
        }

        [Fact]
        public void TheFunctionKeysStepGraphicsFinishTheStepSkipHoursAndSendOutTheRides()
        {
            GameContext context = _player.Interactor.Context;
            MissionTracker missions = context.Story.Progress.Missions;
            // A mission is started first so the key that finishes a step has an active objective
            // to complete.
            string mission = missions.Definitions.First(d => missions.IsAvailable(d.Id)).Id;
            missions.Start(mission);
            var objective = missions.ActiveObjectives(mission).First();
            GraphicsLevel graphics = GraphicsQuality.Level;
            float hour = context.Story.Progress.Clock.Hour;

            GameRun.Tap(Key.F7);
            GameRun.Tap(Key.F8);
            GameRun.Tap(Key.F9);
            GameRun.Tap(Key.F10);
            GameRun.Frames(60);

            Assert.NotEqual(graphics, GraphicsQuality.Level);
            Assert.True(missions.IsObjectiveComplete(mission, objective.Id));
            // The hour must move forward by about three, with wrap-around: from 22.5 to 1.5 gives
            // (1.5 - 22.5 + 24) % 24 = 3.
            Assert.InRange((context.Story.Progress.Clock.Hour - hour + 24f) % 24f, 3f, 3.2f);
            Assert.True(context.TryAllRides);
        }

        [Fact]
        public void AScrollOverASearchThatFoundNothingLeavesTheBenchToOpenAgain()
        {
            var entries = _player.Local.TestBench.Entries;
            // A separate bench is built over the same entries, so the test's scroll and search do
            // not touch the player's open bench.
            var bench = new DralaRia.Game.UI.TestBench();
            bench.Open(entries, (entry, rounds) => false, kept => { });
            // Four q's match no entry, so nothing is shown, and the scroll runs over an empty
            // list.
            foreach (char key in "qqqq") bench.TypeKey(key);
            Assert.Empty(bench.Shown);
            bench.Scroll(3);
            bench.Close();

            bench.Open(entries, (entry, rounds) => false, kept => { });

            // Reopening must start again at the first entry, whatever the empty scroll did.
            Assert.Equal(0, bench.Selected);
        }
    }

    [Collection("Engine")]
    public sealed class TextScriptsSceneTests
    {
        [Fact]
        public void TheSceneDrawsTheSamplesOfEachScript()
        {
            try
            {
                // A fresh temporary data folder per run keeps saves from other tests out of this
                // scene.
                Player.Start(new[] { "--data", Path.Combine(Path.GetTempPath(), "dralaria-text-" + Guid.NewGuid().ToString("N")), "--scene", "text-scripts" });
                Player.Run(new StringReader("frames 3\n"));
                Assert.NotNull(Object.FindAnyObjectByType<TextScriptsTest>());
                string screen = GameRun.Screen();
                // Each sample line must appear whole on screen, in its own script.
                Assert.Contains("学习人生：一生都在学习。", screen);
                Assert.Contains("مرحبًا، ما اسمك؟ عام 2026", screen);
                Assert.Contains("नमस्ते, तुम्हारा नाम क्या है? 2026", screen);
            }
            finally { GameRun.Stop(); }
        }
    }

    /// <summary>The gadgets a player wins: the welcome mission's prizes are put on and work on F.</summary>
    [Collection("Engine")]
    public sealed class GadgetPrizeTests : IClassFixture<CityFixture>
    {
        readonly LocalPlayer _player;

        public GadgetPrizeTests(CityFixture city) { _player = city.Player; }

        /// <summary>
        /// Stands beside the person, on the first side where the prompt points at them (people wander,
        /// and things stand about the square), presses Use, picks the first answer and reads on to the end.
        /// </summary>
        void Talk(string npc)
        {
            // Reach stands the player beside the person, then E starts the talk and 1 picks the
            // first answer.
            GameRun.Reach(Object.FindObjectsByType<NpcCharacter>(FindObjectsSortMode.None).First(n => n.InteractableId == npc));
            GameRun.Tap(Key.E);
            GameRun.Tap(Key.Digit1);
            // Up to six more presses of E read the dialogue to its end, and stop early once it
            // closes.
            for (int i = 0; i < 6 && _player.Dialogue.IsOpen; i++) GameRun.Tap(Key.E);
        }

        [Fact]
        public void TheWelcomePrizesPortalBeltLaysAPortalOnFAndTakesYouBack()
        {
            // Talking to these three people finishes the welcome mission, whose prizes are worn at
            // once.
            foreach (string npc in new[] { "npc.leo", "npc.nora", "npc.tim" }) Talk(npc);
            var wardrobe = _player.GetComponent<Interactor>().Context.Story.Progress.Wardrobe;
            Assert.True(wardrobe.IsWorn(_player.Index, "cosmetic.portal_belt") && wardrobe.IsWorn(_player.Index, "cosmetic.rewind_watch"));

            // A known open spot facing back gives room to walk away from the portal.
            _player.GetComponent<PlayerMotor>().Teleport(new Vector3(0f, 0.2f, -60f), Quaternion.LookRotation(Vector3.back));
            GameRun.Frames(20);
            Vector3 start = _player.transform.position;
            // The first F lays a portal where the player stands, the walk moves away, and the
            // second F takes the player back there.
            GameRun.Tap(Key.F);
            GameRun.Hold(Key.W, 40);
            float walked = Vector3.Distance(start, _player.transform.position);
            GameRun.Tap(Key.F);
            GameRun.Frames(5);

            // The walk must cover more than 3 units, and the player must end within 1 unit of the
            // start.
            Assert.True(walked > 3f, "walked only " + walked);
            Assert.InRange(Vector3.Distance(start, _player.transform.position), 0f, 1f);
        }
    }
}
