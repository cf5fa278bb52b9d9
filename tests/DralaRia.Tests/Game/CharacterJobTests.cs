/*
 * Plays the city end to end through key taps, mouse clicks, teleports and frame steps, as a player
 * would: talking to NPCs and picking answers, taking, pausing and finishing missions, playing
 * minigames, carrying items onto trays, scales and baskets, using the wardrobe, and typing and
 * sending a report. ServedCityFixture starts a backend on loopback port 5080 when that port is
 * free, then builds the city; both are shared by every test in the class, so progress carries from
 * one test to the next and tests check state before relying on it. Talk, Pick, EndTalk,
 * FillAndStart, CarryOntoTray and Reach turn each step into input.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using DralaRia.Feedback;
using DralaRia.Game.Activities;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Characters;
using DralaRia.Game.Interaction;
using DralaRia.Game.Player;
using DralaRia.Game.UI;
using DralaRia.Game.World;
using DralaRia.Game.World.Tasks;
using DralaRia.MiniGames.Games;
using DralaRia.MiniGames.Till;
using DralaRia.Missions.Runtime;
using DralaRia.Online.Contracts;
using DralaRia.Tests.Online;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityStandIn;
using Xunit;
using Object = UnityEngine.Object;

namespace DralaRia.Tests.Game
{
    /// <summary>
    /// The city with the server stand-in listening where online.json points (127.0.0.1:5080), when
    /// that port is free; otherwise the game runs offline and the test of sending is left out.
    /// </summary>
    public sealed class ServedCityFixture : IDisposable
    {
        /// <summary>
        /// Null when port 5080 was taken; the report test then stops once the saved report has been
        /// checked.
        /// </summary>
        public readonly BackendServer Server;
        public readonly CityFixture City;

        public ServedCityFixture()
        {
            try
            {
                // Starting a listener and disposing it at once probes the port; if it is busy,
                // Start throws SocketException.
                using (var probe = new TcpListener(IPAddress.Loopback, 5080)) probe.Start();
                Server = new BackendServer(urls: "http://127.0.0.1:5080");
            }
            catch (SocketException) { Server = null; }
            // The city is built after the server, so when the server is up it is already listening
            // as the game starts.
            City = new CityFixture();
        }

        public void Dispose()
        {
            // Disposed in reverse order of creation: the city before the server it may be talking
            // to.
            City.Dispose();
            Server?.Dispose();
        }
    }

    /// <summary>Talking, missions, the wardrobe and reports: each reached as a player reaches it, by keys.</summary>
    [Collection("Engine")]
    public sealed class CharacterJobTests : IClassFixture<ServedCityFixture>
    {
        readonly ServedCityFixture _game;
        LocalPlayer Player => _game.City.Player;
        /// <summary>
        /// Read from the first local player's interactor; text, story progress and missions all
        /// hang off this context.
        /// </summary>
        static GameContext Context => Object.FindAnyObjectByType<LocalCoop>().FirstPlayer.Interactor.Context;
        static MissionTracker Missions => Context.Story.Progress.Missions;

        public CharacterJobTests(ServedCityFixture game) { _game = game; }

        /// <summary>
        /// Only active NPCs are found, and First throws when none has the id.
        /// </summary>
        static NpcCharacter Npc(string id) => Object.FindObjectsByType<NpcCharacter>(FindObjectsSortMode.None).First(n => n.InteractableId == id);

        /// <summary>
        /// Walks to the NPC, presses E to interact, and requires the dialogue to open.
        /// </summary>
        void Talk(string npc) { GameRun.Reach(Npc(npc)); GameRun.Tap(Key.E); Assert.True(Player.Dialogue.IsOpen); }

        /// <summary>Picks the answer written with this key by its number, when it is offered.</summary>
        void Pick(string textKey)
        {
            // Answers are numbered from 1 on the keyboard, so the answer at index 0 is picked with
            // Digit1.
            int index = Player.Dialogue.Choices.ToList().FindIndex(c => c.TextKey == textKey);
            // An answer that is not offered is skipped without failing, so tests can pick answers
            // that only some states show, such as the prompt to switch missions.
            if (index >= 0) GameRun.Tap(Key.Digit1 + index);
        }

        /// <summary>
        /// Presses E at most six times to step through what is left of the talk, then requires the
        /// dialogue to be closed.
        /// </summary>
        void EndTalk() { for (int i = 0; i < 6 && Player.Dialogue.IsOpen; i++) GameRun.Tap(Key.E); Assert.False(Player.Dialogue.IsOpen); }

        [Fact]
        public void TalkingShowsTheLineAndTheArrowsAndUsePickAnAnswerThatEndsIt()
        {
            Talk("npc.inventor");
            // The expected text is looked up in the game's own table, so the check holds in
            // whichever language is loaded.
            Assert.Contains(Gui.LastFrame, d => d.ToString().Contains(Context.Text.Get("dlg.inventor.hello")));
            Assert.Contains(Gui.LastFrame, d => d.ToString().Contains(Context.Text.Get("dlg.choice.bye")));

            // The down arrow moves the selection to the second answer, and E picks it.
            GameRun.Tap(Key.DownArrow);
            Assert.Equal(1, Player.Dialogue.Selected);
            GameRun.Tap(Key.E);

            Assert.False(Player.Dialogue.IsOpen);
            // The goodbye answer ends the talk without opening the report form.
            Assert.False(Player.Feedback.IsOpen);
        }

        [Fact]
        public void AMissionGivenInTalkIsShownFollowedPausedResumedAndPaysItsPrize()
        {
            Talk("npc.leo");
            // Leo's first answer takes the welcome mission.
            GameRun.Tap(Key.Digit1);
            EndTalk();
            Assert.Equal(MissionStatus.Active, Missions.GetStatus("mission.welcome"));
            // A few frames let the HUD draw the new objective.
            GameRun.Frames(10);
            Assert.Contains(Gui.LastFrame, d => d.ToString().Contains(Context.Text.Get("mission.welcome.obj.nora")));

            Talk("npc.nora");
            EndTalk();
            // Meeting Nora moves the welcome mission on to meet_tim.
            Assert.True(Missions.IsObjectiveActive("mission.welcome", "meet_tim"));

            // Taking the café's mission puts this one aside; its clue board is read and the
            // answer given to the café's giver.
            Talk("npc.bm.cafe");
            Pick("bm.choice.tell_me");
            Pick("bm.choice.accept");
            Pick("mission.choice.switch_yes");
            EndTalk();
            Assert.Equal(MissionStatus.Paused, Missions.GetStatus("mission.welcome"));
            ClueBoard clue = null;
            // The clue board only shows up after the café mission starts, so it is polled for up
            // to 40 frames.
            Assert.True(GameRun.Until(() => (clue = Object.FindObjectsByType<ClueBoard>(FindObjectsSortMode.None).FirstOrDefault(c => c.InteractableId == "clue.bm.cafe.01")) != null, 40));
            GameRun.Reach(clue);
            GameRun.Tap(Key.E);
            Assert.Contains(Gui.LastFrame, d => d.ToString().Contains(Context.Text.Get("bm.cafe.01.clue")));
            EndTalk();
            Talk("npc.bm.cafe");
            // Giving the first answer to the café's giver completes its mission.
            Pick("bm.cafe.01.answer.0");
            EndTalk();
            Assert.Equal(MissionStatus.Completed, Missions.GetStatus("mission.bm.cafe.01"));

            Talk("npc.leo");
            // Leo offers to resume while welcome is paused.
            Pick("dlg.leo.resume");
            EndTalk();
            Assert.Equal(MissionStatus.Active, Missions.GetStatus("mission.welcome"));

            Talk("npc.tim");
            EndTalk();
            Assert.Equal(MissionStatus.Completed, Missions.GetStatus("mission.welcome"));
            // Completing welcome gives this player the star cap.
            Assert.True(Context.Story.Progress.Wardrobe.Owns(Player.Index, "cosmetic.star_cap"));
        }

        [Fact]
        public void ASkillBuildingsGiverGivesItsTwoGamesItsHallTaskAndADeliveryToItsBasket()
        {
            const string mission = "mission.bm.market.01";
            Talk("npc.market_keeper");
            Pick("bm.choice.tell_me");
            Pick("bm.choice.accept");
            Pick("mission.choice.switch_yes");
            EndTalk();
            Assert.Equal(MissionStatus.Active, Missions.GetStatus(mission));
            GameRun.Frames(10);
            Assert.Contains(Gui.LastFrame, d => d.ToString().Contains(Context.Text.Get("bm.play.activity.market.till_pay")));

            // Its two games open at their rings in the market; each is played a round, as the test
            // station runs it, paid with the fewest pieces (the cursor moved along the drawer, each
            // piece put in with Use), and its hall then sets out the balance.
            foreach (string game in new[] { "activity.market.till_pay", "activity.market.till_change" })
            {
                // The spot is searched among inactive objects too, and Single requires exactly
                // one.
                ActivitySpot spot = Object.FindObjectsByType<ActivitySpot>(FindObjectsInactive.Include, FindObjectsSortMode.None).Single(a => a.InteractableId == game);
                // The player is put just above the spot, facing as it faces, before walking onto
                // it.
                Object.FindAnyObjectByType<LocalCoop>().FirstPlayer.Motor.Teleport(spot.transform.position + Vector3.up * 0.2f, spot.transform.rotation);
                GameRun.Frames(10);
                GameRun.Reach(spot);
                GameRun.Tap(Key.E);
                Assert.True(Player.Activity.IsOpen);
                Player.Activity.EnableTesting(1);
                GameRun.Tap(Key.E);
                var till = (TillGame)Player.Activity.Session.Game;
                // TillMaker.Fewest gives the pieces that pay the target with the fewest coins; the
                // cursor moves right while its piece is smaller and left while larger, so it
                // reaches the piece only when the drawer is in ascending order.
                foreach (int piece in TillMaker.Fewest(till.Round.Target, till.Round.Drawer))
                {
                    while (till.Round.Drawer[till.Cursor] != piece) GameRun.Tap(till.Round.Drawer[till.Cursor] < piece ? Key.RightArrow : Key.LeftArrow);
                    GameRun.Tap(Key.E);
                }
                // Up to 200 frames are allowed for the result screen.
                Assert.True(GameRun.Until(() => Player.Activity.Current == ActivityController.Screen.Result, 200));
                Assert.True(till.Passed);
                GameRun.Tap(Key.Escape);
                Assert.False(Player.Activity.IsOpen);
            }
            // With both games played, the mission's hall task becomes the active objective.
            Assert.True(Missions.IsObjectiveActive(mission, "task"));
            var hall = Object.FindObjectsByType<WorldTaskHall>(FindObjectsInactive.Include, FindObjectsSortMode.None).Single();
            // Places the player 4.2 units behind the hall's origin on its local z axis, facing the
            // way the hall faces.
            Object.FindAnyObjectByType<LocalCoop>().FirstPlayer.Motor.Teleport(hall.transform.TransformPoint(new Vector3(0f, 0.1f, -4.2f)), hall.transform.rotation);
            BalanceTask balance = null;
            // The balance task is spawned in the hall a little later, so it is polled.
            Assert.True(GameRun.Until(() => (balance = hall.GetComponentInChildren<BalanceTask>()) != null, 100));
            // Only weights that have a body, ordered left to right, so weights[0] and weights[1]
            // are the two leftmost.
            var weights = balance.GetComponentsInChildren<Grabbable>().Where(g => g.Body != null).OrderBy(g => g.transform.localPosition.x).ToList();
            // Both weights go onto the right pan, 0.22 either side of its centre and 0.45 above
            // it.
            WorldTaskHallTests.Put(weights[0], balance.transform.Find("PanRight").TransformPoint(new Vector3(-0.22f, 0.45f, 0f)));
            WorldTaskHallTests.Put(weights[1], balance.transform.Find("PanRight").TransformPoint(new Vector3(0.22f, 0.45f, 0f)));
            // A levelled balance moves the mission on to its fetch objective.
            Assert.True(GameRun.Until(() => Missions.IsObjectiveActive(mission, "fetch"), 120));

            // The weight lost on the square is carried in both hands to the giver's basket.
            Grabbable item = null;
            // The item is polled until an active one with this id exists.
            Assert.True(GameRun.Until(() => (item = Grabbable.All.FirstOrDefault(g => g.InteractableId == "item.bm.market.01" && g.isActiveAndEnabled)) != null, 40));
            Reach(item.transform, 0.9f);
            // The button is pressed, released and pressed again, then held down; this is the same
            // grab CarryOntoTray uses.
            InputFeed.SetMouseButton(0, true);
            GameRun.Frames(2);
            InputFeed.SetMouseButton(0, false);
            GameRun.Frames(2);
            InputFeed.SetMouseButton(0, true);
            Assert.True(GameRun.Until(() => item.IsHeld, 40));
            // The giver's basket is picked out by its name containing the giver's id.
            Reach(Object.FindObjectsByType<GiverBasket>(FindObjectsSortMode.None).Single(b => b.name.Contains("market_keeper")).transform, 1.0f);
            GameRun.Frames(10);
            // Letting go over the basket delivers the item.
            InputFeed.SetMouseButton(0, false);
            Assert.True(GameRun.Until(() => Missions.GetStatus(mission) == MissionStatus.Completed, 100));
            // Completion opens the giver's dialogue, which is closed before the reward is checked.
            Assert.True(Player.Dialogue.IsOpen);
            EndTalk();
            Assert.True(Context.Story.Progress.Wardrobe.Owns(Player.Index, "cosmetic.scarf_blue"));
        }

        [Fact]
        public void TheStorekeeperGivesTheGoldRushAfterTheSheriffsErrandAndTheMinesNuggetsAreWeighedIn()
        {
            const string mission = "mission.gold_rush";
            // The sheriff is searched among inactive objects too, and the player is moved beside
            // him so Talk can reach him.
            NpcCharacter sheriff = Object.FindObjectsByType<NpcCharacter>(FindObjectsInactive.Include, FindObjectsSortMode.None).First(n => n.InteractableId == "npc.sheriff");
            Object.FindAnyObjectByType<LocalCoop>().FirstPlayer.Motor.Teleport(sheriff.transform.position + Vector3.up, Quaternion.identity);
            GameRun.Frames(10);
            Talk("npc.sheriff");
            Pick("dlg.sheriff.yes");
            Pick("mission.choice.switch_yes");
            EndTalk();
            Talk("npc.storekeeper");
            Assert.Contains(Gui.LastFrame, d => d.ToString().Contains(Context.Text.Get("dlg.storekeeper.hello")));  // no gold yet
            EndTalk();
            Talk("npc.sheriff");
            EndTalk();
            // Talking to the storekeeper was the errand, and going back to the sheriff completes
            // it.
            Assert.Equal(MissionStatus.Completed, Missions.GetStatus("mission.west_store"));

            Talk("npc.storekeeper");
            Pick("dlg.storekeeper.yes");
            Pick("mission.choice.switch_yes");
            EndTalk();
            Assert.Equal(MissionStatus.Active, Missions.GetStatus(mission));

            // Each nugget by the mine is held and carried onto the scale beside the bank.
            Transform scale = Object.FindObjectsByType<DeliverySlot>(FindObjectsSortMode.None).Single(s => s.name == "ScaleSlot").transform;
            // The nuggets are fetched one at a time: the next active one is grabbed, held, carried
            // to the scale and let go.
            for (int i = 1; i <= 3; i++)
            {
                Grabbable nugget = null;
                Assert.True(GameRun.Until(() => (nugget = Grabbable.All.FirstOrDefault(g => g.InteractableId == "item.gold_nugget" && g.isActiveAndEnabled)) != null, 40));
                Reach(nugget.transform, 0.9f);
                InputFeed.SetMouseButton(0, true);
                Assert.True(GameRun.Until(() => nugget.IsHeld, 40));
                Reach(scale, 1.0f);
                // Waits until find_gold has counted this nugget, or until the mission has already
                // completed on the last one.
                Assert.True(GameRun.Until(() => Missions.GetProgress(mission, "find_gold") == i || Missions.GetStatus(mission) == MissionStatus.Completed, 40));
                // The button is released and a few frames pass before the next nugget is looked
                // for.
                InputFeed.SetMouseButton(0, false);
                GameRun.Frames(4);
            }
            Assert.Equal(MissionStatus.Completed, Missions.GetStatus(mission));
        }

        [Fact]
        public void TheProfessorsMachineTakesTwoChipsAndTheBlueGearAndItsLeverStartsIt()
        {
            const string mission = "mission.brain_machine";
            // Her first game comes first; it is passed as a finished round reports it.
            if (Missions.GetStatus("mission.first_game") != MissionStatus.Completed)
            {
                // Runs only when first_game is not yet completed; the city is shared, so an
                // earlier test may have finished it.
                Talk("npc.professor_brain");
                Pick("dlg.professor_brain.yes");
                Pick("mission.choice.switch_yes");
                EndTalk();
                // Played a round at its spot, the right sum picked with the arrows and Use.
                ActivitySpot spot = Object.FindObjectsByType<ActivitySpot>(FindObjectsInactive.Include, FindObjectsSortMode.None).Single(a => a.InteractableId == "activity.academy_coins");
                Object.FindAnyObjectByType<LocalCoop>().FirstPlayer.Motor.Teleport(spot.transform.position + Vector3.up * 0.2f, spot.transform.rotation);
                GameRun.Frames(10);
                GameRun.Reach(spot);
                GameRun.Tap(Key.E);
                Player.Activity.EnableTesting(1);
                GameRun.Tap(Key.E);
                var coins = (CoinsGame)Player.Activity.Session.Game;
                while (coins.Selected != coins.Answer) GameRun.Tap(Key.DownArrow);
                GameRun.Tap(Key.E);
                Assert.True(GameRun.Until(() => Player.Activity.Current == ActivityController.Screen.Result, 200));
                GameRun.Tap(Key.Escape);
                Assert.Equal(MissionStatus.Completed, Missions.GetStatus("mission.first_game"));
            }
            // The chips beside the two buildings, then the gear from the café, are carried onto the tray.
            PowerBox machine = FillAndStart("npc.professor_brain", "dlg.professor_brain.yes", mission, "object.brain_machine",
                new[] { "item.brain_chip", "item.brain_chip", "item.blue_gear" }, box => () => Reach(box.transform.Find("TraySlot"), 1.0f));
            // Within 10 frames of completion the machine's thinking part is switched on.
            Assert.True(GameRun.Until(() => machine.transform.Find("Brain/Thinking").gameObject.activeSelf, 10));
        }

        [Fact]
        public void TheElectriciansMissionFillsThePowerBoxItsLeverStartsItAndThePowerDistrictsGateOpens()
        {
            // The gate is searched among active doors only and must start locked.
            LockedDoor gate = Object.FindObjectsByType<LockedDoor>(FindObjectsSortMode.None).Single(d => d.InteractableId == "door.power_district");
            Assert.True(gate.IsLocked);

            // Three batteries from around town, then the part from the café, each carried to the tray.
            PlayerRig rig = Object.FindAnyObjectByType<LocalCoop>().FirstPlayer;
            // The generator's tray is reached by standing 1.9 units out along the box's local z,
            // turned to face back toward the box.
            FillAndStart("npc.electrician", "dlg.electrician.yes", "mission.power_outage", "object.generator",
                new[] { "item.battery", "item.battery", "item.battery", "item.generator_part" },
                box => () => rig.Motor.Teleport(box.transform.TransformPoint(new Vector3(0f, 0.2f, 1.9f)), Quaternion.LookRotation(-box.transform.forward, Vector3.up)));
            Assert.True(GameRun.Until(() => !gate.IsLocked, 20));

            // The gate sinks into the ground, and the district is walked into.
            Transform district = gate.transform.parent;
            // 120 frames give the gate time to finish sinking before the walk.
            GameRun.Frames(120);
            // Starts 14 units into the district along its local z, facing back toward the gate.
            rig.Motor.Teleport(district.TransformPoint(new Vector3(0f, 0.2f, 14f)), Quaternion.LookRotation(-district.forward, Vector3.up));
            GameRun.Hold(Key.W, 90);
            // Ending between −5 and 11 on that axis means the player walked at least 3 units from
            // 14 without being stopped.
            Assert.InRange(district.InverseTransformPoint(rig.Motor.transform.position).z, -5f, 11f);
        }

        [Fact]
        public void TheMusicTeachersThreeInstrumentsGoOnTheStageAndItsLeverStartsTheConcert()
        {
            PowerBox stage = FillAndStart("npc.music_teacher", "dlg.music_teacher.yes", "mission.music_house", "object.music_stage",
                new[] { "item.instrument", "item.instrument", "item.instrument" }, box => () => Reach(box.transform.Find("StageSlot"), 1.0f));
            // Within 20 frames the stage's floating notes are switched on.
            Assert.True(GameRun.Until(() => stage.transform.Find("FloatingNotes").gameObject.activeSelf, 20));
        }

        /// <summary>
        /// Takes the mission from its giver, carries each item onto the power box's tray and pulls
        /// its lever; the mission is then done.
        /// </summary>
        PowerBox FillAndStart(string giver, string yes, string mission, string boxId, string[] items, Func<PowerBox, Action> toTray)
        {
            Talk(giver);
            Pick(yes);
            Pick("mission.choice.switch_yes");
            EndTalk();
            Assert.Equal(MissionStatus.Active, Missions.GetStatus(mission));

            // The box is looked up by its id after the mission starts.
            PowerBox box = Object.FindObjectsByType<PowerBox>(FindObjectsSortMode.None).Single(b => b.InteractableId == boxId);
            // toTray(box) is called once per item, giving a new action that moves the player to
            // the tray each time.
            foreach (string itemId in items) CarryOntoTray(itemId, toTray(box));
            // With every item on the tray, the start objective is active.
            Assert.True(Missions.IsObjectiveActive(mission, "start"));

            // E at the box pulls its lever.
            GameRun.Reach(box);
            GameRun.Tap(Key.E);
            Assert.True(GameRun.Until(() => Missions.GetStatus(mission) == MissionStatus.Completed, 40));
            return box;
        }

        /// <summary>
        /// Takes hold of the next such item that shows up, as a player clicks it, is brought before
        /// a tray holding it, and lets go once the tray has taken it.
        /// </summary>
        static void CarryOntoTray(string itemId, Action toTray)
        {
            Grabbable item = null;
            // Items may only show up one after another, so up to 120 frames are allowed for the
            // next active one.
            Assert.True(GameRun.Until(() => (item = Grabbable.All.FirstOrDefault(g => g.InteractableId == itemId && g.isActiveAndEnabled)) != null, 120));
            Reach(item.transform, 0.9f);
            InputFeed.SetMouseButton(0, true);
            GameRun.Frames(2);
            InputFeed.SetMouseButton(0, false);
            GameRun.Frames(2);
            InputFeed.SetMouseButton(0, true);
            Assert.True(GameRun.Until(() => item.IsHeld, 40));
            toTray();
            // The tray takes the item by destroying it or switching it off; Unity's overloaded ==
            // makes a destroyed object compare equal to null.
            Assert.True(GameRun.Until(() => item == null || !item.gameObject.activeSelf, 60));
            // The button is let go only after the tray has taken the item.
            InputFeed.SetMouseButton(0, false);
            GameRun.Frames(4);
        }

        /// <summary>Stands the player this far in front of a thing, facing it.</summary>
        static void Reach(Transform thing, float distance)
        {
            PlayerRig rig = Object.FindAnyObjectByType<LocalCoop>().FirstPlayer;
            // The point lies the given distance from the thing along world −z; the identity
            // rotation faces +z, toward the thing, and y is set 0.1 above the thing.
            Vector3 at = thing.position - Vector3.forward * distance;
            rig.Motor.Teleport(new Vector3(at.x, thing.position.y + 0.1f, at.z), Quaternion.identity);
            // Six frames let the teleport settle before any input is given.
            GameRun.Frames(6);
        }

        [Fact]
        public void TheWardrobePutsOnAndTakesOffAndChangesTheLookAndItIsSaved()
        {
            var progress = Context.Story.Progress;
            // The cap is granted first, so it is listed in the gear tab whatever earlier tests
            // did.
            progress.Wardrobe.Grant(Player.Index, "cosmetic.star_cap");
            GameRun.Reach(Object.FindAnyObjectByType<PhoneBooth>());
            GameRun.Tap(Key.E);
            Assert.True(Player.WardrobeMenu.IsOpen);

            // Row 1 holds a look category, and the right arrow changes the look chosen for it.
            string category = Player.WardrobeMenu.Rows[1].Id;
            string look = progress.Looks.Get(Player.Index, category)?.Id;
            GameRun.Tap(Key.RightArrow);
            Assert.NotEqual(look, progress.Looks.Get(Player.Index, category)?.Id);

            // Digit1 and then E switch the menu to the gear tab.
            GameRun.Tap(Key.Digit1);
            GameRun.Tap(Key.E);
            Assert.Equal(WardrobeMenu.Tab.Gear, Player.WardrobeMenu.Current);
            while (Player.WardrobeMenu.Rows[Player.WardrobeMenu.Selected].Id != "cosmetic.star_cap") GameRun.Tap(Key.DownArrow);
            // Whether the cap is already worn is recorded, since an earlier test may have put it
            // on.
            bool worn = progress.Wardrobe.IsWorn(Player.Index, "cosmetic.star_cap");
            // Each E toggles wearing the cap, so two taps bring it back to where it started.
            GameRun.Tap(Key.E);
            Assert.NotEqual(worn, progress.Wardrobe.IsWorn(Player.Index, "cosmetic.star_cap"));
            GameRun.Tap(Key.E);
            Assert.Equal(worn, progress.Wardrobe.IsWorn(Player.Index, "cosmetic.star_cap"));
            // If the cap started off, it is put on again, so the cap ends up worn either way.
            if (!worn) GameRun.Tap(Key.E);
            // Q closes the wardrobe.
            GameRun.Tap(Key.Q);
            Assert.False(Player.WardrobeMenu.IsOpen);

            // Sixty frames give the game time to write its saves.
            GameRun.Frames(60);
            // Every file under saves is read and joined, so the check does not depend on how saves
            // are split into files.
            string saves = string.Concat(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "saves"), "*", SearchOption.AllDirectories).Select(File.ReadAllText));
            Assert.Contains("cosmetic.star_cap", saves);
            Assert.Contains(progress.Looks.Get(Player.Index, category).Id, saves);
        }

        [Fact]
        public void AReportAtTheInventorIsTypedKeptSentReadBackAndRewarded()
        {
            Talk("npc.inventor");
            // The inventor's first answer opens the report form.
            GameRun.Tap(Key.Digit1);
            GameRun.Frames(4);
            Assert.True(Player.Feedback.IsOpen);

            // Enter on an empty form is refused; typed words are sent with Enter.
            GameRun.Tap(Key.Enter);
            // An empty form is not sent; it stays open with the too-short message.
            Assert.True(Player.Feedback.IsOpen);
            Assert.Equal("feedback.form.too_short", Player.Feedback.MessageKey);
            // The letters are clicked on the form's own keyboard.
            foreach (string letter in new[] { "A", "B", "C" })
            {
                // The last label drawn with this letter is the key on the form's keyboard; its
                // rect has y growing downwards, so y is flipped against Screen.height for the
                // mouse.
                Rect key = Gui.LastFrame.Last(d => d.Kind == "label" && d.Text == letter).ScreenRect;
                InputFeed.MoveMouse(key.center.x, Screen.height - key.center.y);
                InputFeed.SetMouseButton(0, true);
                GameRun.Frames(1);
                InputFeed.SetMouseButton(0, false);
                GameRun.Frames(1);
            }
            Assert.Equal("ABC", Player.Feedback.Text);
            GameRun.Tap(Key.Enter);
            Assert.False(Player.Feedback.IsOpen);

            // Reads the same feedback folder the game writes, straight from disk.
            var outbox = new FeedbackOutbox(Path.Combine(Application.persistentDataPath, "feedback"));
            Assert.True(outbox.Load());
            FeedbackReport report = Assert.Single(outbox.Reports);
            Assert.Equal("ABC", report.Text);
            // Without a server the test stops here, after the report was found kept on disk.
            if (_game.Server == null) return;

            // Polls the file until the game's own sync has marked the report Received.
            Assert.True(GameRun.Until(() => outbox.Load() && outbox.Reports[0].Status == FeedbackStatus.Received, 200));
            // The report is marked resolved through the staff endpoint, which must answer OK.
            using (var staff = new HttpClient { BaseAddress = _game.Server.Uri })
                Assert.Equal(HttpStatusCode.OK, staff.PutAsJsonAsync("v1/staff/feedback/" + report.Id, new { status = FeedbackStatuses.Resolved }).GetAwaiter().GetResult().StatusCode);
            // The desk asks again five minutes after its last look.
            Assert.True(GameRun.Until(() => Engine.RunFrame(301f) && outbox.Load() && outbox.Reports[0].RewardGranted, 200));
            // The reward item named in the saved report is owned by the player.
            Assert.True(Context.Story.Progress.Wardrobe.Owns(Player.Index, outbox.Reports[0].RewardItem));
        }
    }
}
