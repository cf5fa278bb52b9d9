/*
 * Plays the shared city the way a player would: the player is moved into reach, keys and the mouse
 * are pressed through the input feed, and frames are advanced before the world is checked. All
 * tests in the class get the same fixture instance, so they act on the same player, motor and game
 * context. Put moves the player into place. Ride, Talk and Use build on Put to press Use and
 * choose answers. Shows waits for text to appear on the screen. The island-link class starts and
 * stops its own game run around a URL setting instead of using the fixture.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Interaction;
using DralaRia.Game.Player;
using DralaRia.Game.Vehicles;
using DralaRia.Game.Work;
using DralaRia.Game.World;
using DralaRia.Missions.Definitions;
using DralaRia.Missions.Runtime;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityStandIn;
using Xunit;
using Object = UnityEngine.Object;

namespace DralaRia.Tests.Game
{
    /// <summary>Getting about the city: seats, doors, the island boat, the map and the places found on the way.</summary>
    [Collection("Engine")]
    public class CityTripTests : IClassFixture<CityFixture>
    {
        readonly LocalPlayer _player;
        readonly PlayerMotor _motor;
        readonly GameContext _context;

        /// <summary>
        /// Takes the player from the fixture and looks up the motor and the interactor's context
        /// once, so every test and helper reads them through these fields.
        /// </summary>
        public CityTripTests(CityFixture city)
        {
            _player = city.Player;
            _motor = _player.GetComponent<PlayerMotor>();
            _context = _player.GetComponent<Interactor>().Context;
        }

        /// <summary>Puts the player at a spot facing a point, as the game's own tour does, and lets them settle.</summary>
        void Put(Vector3 at, Vector3 towards)
        {
            // Drops the height difference so the player only turns about the vertical axis. For
            // example, standing at (0, 0.2, -60) facing the origin gives (0, 0, 60), which looks
            // along +z.
            Vector3 facing = towards - at;
            facing.y = 0f;
            // When the target is nearly straight above or below, or at the same spot (squared
            // length at most 0.01), the look direction would be almost zero, so it falls back to
            // world forward.
            _motor.Teleport(at, Quaternion.LookRotation(facing.sqrMagnitude > 0.01f ? facing : Vector3.forward, Vector3.up));
            // Ten frames let the motor land and the interactor pick whatever is now in reach
            // before anyone presses a key.
            GameRun.Frames(10);
        }

        /// <summary>
        /// Inactive objects are included so seats that are switched off can still be found. Results
        /// are not sorted, so a First over them returns whichever match the engine lists first.
        /// </summary>
        static T[] All<T>() where T : Object => Object.FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.None);

        /// <summary>Sits on the seat with Use, holds forward, and gets off with Use; gives how far the seat went.</summary>
        float Ride(Seat seat)
        {
            // From the exit position, facing the interaction point puts this seat in front of the
            // interactor for the Use tap.
            Put(seat.ExitPosition, seat.InteractionPoint);
            GameRun.Tap(Key.E);
            // The failure message names whatever the interactor is aiming at, which shows what was
            // in reach instead of the seat.
            Assert.True(_motor.Seat == seat, seat.InteractableId + " not seated; near " + _player.GetComponent<Interactor>().Current?.InteractableId);
            // The starting point is copied now, because the seat's interaction point moves with
            // the vehicle.
            Vector3 from = seat.InteractionPoint;
            float far = 0f;
            UnityStandIn.InputFeed.SetKey(Key.W, true);
            // Keeps the greatest distance reached over 40 frames, not the final one, so a swing
            // that goes 0.3 out and comes back still scores 0.3.
            for (int i = 0; i < 40; i++) { GameRun.Frames(1); far = Mathf.Max(far, Vector3.Distance(from, seat.InteractionPoint)); }
            UnityStandIn.InputFeed.SetKey(Key.W, false);
            // Twenty frames with forward released let the vehicle slow down before Use is pressed
            // to get off.
            GameRun.Frames(20);
            GameRun.Tap(Key.E);
            Assert.False(_motor.IsSeated, seat.InteractableId + ": still seated");
            return far;
        }

        /// <summary>Runs frames until the screen shows the text (toasts wait their turn).</summary>
        static bool Shows(string text) => GameRun.Until(() => GameRun.Screen().Contains(text), 2000);

        [Fact]
        public void DriveACarAndRideTheSwingAndTheHorse()
        {
            // The activeInHierarchy filter skips the copies of a car or scooter that All also
            // returns while they are switched off.
            Seat car = All<Seat>().First(s => s.InteractableId == "object.car" && s.gameObject.activeInHierarchy);
            Seat scooter = All<Seat>().First(s => s.InteractableId == "object.scooter" && s.gameObject.activeInHierarchy);
            Seat swing = All<Seat>().First(s => s.Control is SwingPump);
            Seat horse = All<Seat>().First(s => s.GetComponent<HorseGait>() != null);

            // A parked car is locked: Use lights the way to its key. The scooter drives as a car does.
            Put(car.ExitPosition, car.InteractionPoint);
            GameRun.Tap(Key.E);
            Assert.False(_motor.IsSeated);
            // A beacon counts as lit when any child transform other than its own root is active.
            Assert.Contains(All<KeyBeacon>(), b => b.GetComponentsInChildren<Transform>().Any(t => t != b.transform && t.gameObject.activeSelf));
            // Each ride must move the seat more than the given distance. The swing only needs 0.2
            // because it pumps back and forth rather than travelling.
            Assert.True(Ride(scooter) > 2f, "scooter");
            Assert.True(Ride(swing) > 0.2f, "swing");
            Assert.True(Ride(horse) > 2f, "horse");
        }

        [Fact]
        public void TheTaxiDrivesWithItsKeyAndABoatSails()
        {
            // The taxi's key is picked up where it lies hidden; Use at the taxi unlocks it and gets in.
            Seat taxi = All<JobBoard>().First(b => b.Kind == "taxi").Seat;
            // The taxi's key is found by the car key prefix followed by 4. The player stands 0.8
            // behind it, facing it.
            Grabbable key = All<Grabbable>().First(g => g.InteractableId == VehicleBuilder.CarKeyPrefix + 4);
            Put(key.transform.position + Vector3.back * 0.8f, key.transform.position);
            // The left button stays down through the whole ride, so the key is still held when Use
            // is pressed at the taxi. It is released only afterwards.
            UnityStandIn.InputFeed.SetMouseButton(0, true);
            GameRun.Frames(20);
            Assert.True(key.IsHeld, "the taxi's key was not picked up");
            float driven = Ride(taxi);
            UnityStandIn.InputFeed.SetMouseButton(0, false);
            // The boat is looked up after the taxi ride and checked only at the end, together with
            // the taxi's distance.
            Seat boat = All<Seat>().First(s => s.Control is BoatPhysics && s.gameObject.activeInHierarchy);

            Assert.True(driven > 2f, "taxi " + driven);
            Assert.True(Ride(boat) > 2f, "boat");
        }

        [Fact]
        public void TheHelicopterLiftsOffFliesAndLandsToLetThePilotOut()
        {
            // The helicopter seat is found whether or not it is active, by its builder id.
            Seat helicopter = All<Seat>().First(s => s.InteractableId == VehicleBuilder.HelicopterId);
            Put(helicopter.ExitPosition, helicopter.InteractionPoint);
            GameRun.Tap(Key.E);
            Assert.True(_motor.Seat == helicopter, "not in the pilot's seat");
            Vector3 pad = helicopter.transform.position;
            // Jump held for 80 frames climbs from the pad. The height gained is measured before
            // moving forward.
            GameRun.Hold(Key.Space, 80);
            float lifted = helicopter.transform.position.y - pad.y;
            GameRun.Hold(Key.W, 40);
            float flown = Vector3.Distance(helicopter.transform.position, pad);
            // Use pressed while still in the air must leave the pilot seated. This is recorded
            // here and asserted at the end.
            GameRun.Tap(Key.E);
            bool heldIn = _motor.IsSeated;                        // no getting out up there
            // Left Ctrl held for 200 frames brings it down, so the next Use can let the pilot out.
            GameRun.Hold(Key.LeftCtrl, 200);
            GameRun.Tap(Key.E);

            Assert.True(lifted > 3f, "lifted " + lifted);
            Assert.True(flown > 6f, "flown " + flown);
            Assert.True(heldIn);
            Assert.False(_motor.IsSeated, "still seated at " + helicopter.transform.position);
        }

        [Fact]
        public void AHelicopterThatCrashedComesBackAtRestOnItsPad()
        {
            // Flown at cruise speed into a wall standing aslant, it crashes and keeps sliding along it.
            Seat helicopter = All<Seat>().First(s => s.InteractableId == VehicleBuilder.HelicopterId);
            // The rigidbody sits on a parent of the seat, so its position is that of the whole
            // aircraft.
            Rigidbody body = helicopter.GetComponentInParent<Rigidbody>();
            Put(helicopter.ExitPosition, helicopter.InteractionPoint);
            GameRun.Tap(Key.E);
            GameRun.Hold(Key.Space, 60);
            UnityStandIn.InputFeed.SetKey(Key.W, true);
            GameRun.Frames(40);
            GameObject wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // The wall is set 6 ahead and turned 40 degrees from the heading, so the hit is
            // glancing and the craft slides along the wall rather than stopping head-on.
            wall.transform.SetPositionAndRotation(body.position + body.transform.forward * 6f, body.rotation * Quaternion.Euler(0f, 40f, 0f));
            wall.transform.localScale = new Vector3(20f, 20f, 1f);
            // Waits up to 40 frames for the seat to close, which this test reads as the crash.
            GameRun.Until(() => helicopter.Closed, 40);
            UnityStandIn.InputFeed.SetKey(Key.W, false);
            Object.Destroy(wall);
            bool crashed = helicopter.Closed;
            // Up to 200 frames for the seat to reopen. The position at that moment is then
            // compared after 20 more frames: it must move less than 0.1, which means it is at
            // rest.
            GameRun.Until(() => !helicopter.Closed, 200);
            Vector3 back = body.position;
            GameRun.Frames(20);

            Assert.True(crashed, "no crash");
            Assert.False(helicopter.Closed, "not back");
            Assert.True(Vector3.Distance(back, body.position) < 0.1f, "drifted from " + back + " to " + body.position);
        }

        [Fact]
        public void TheTritonClimbsAtHerClimbSpeedWhenJumpIsHeld()
        {
            // A Triton of her own above the helicopter pad, its driver holding jump: she goes up at about 6 m/s.
            Seat helicopter = All<Seat>().First(s => s.InteractableId == VehicleBuilder.HelicopterId);
            // A new body is built 8 above the pad so this test does not touch the helicopter.
            var go = new GameObject("TestTriton");
            go.transform.position = helicopter.transform.position + Vector3.up * 8f;
            go.AddComponent<Rigidbody>();
            TritonPhysics triton = go.AddComponent<TritonPhysics>();
            triton.Init(null, float.MaxValue, null, go.transform);
            triton.Enter();
            // Drive is given one input frame with jump held. Forty frames later the height gained
            // must be more than 5, and the mode must be Air.
            triton.Drive(new DralaRia.Game.Controls.PlayerInputFrame { JumpHeld = true }, GameRun.Frame);
            float from = go.transform.position.y;
            GameRun.Frames(40);
            float climbed = go.transform.position.y - from;
            Object.Destroy(go);

            Assert.Equal(TritonPhysics.Mode.Air, triton.Current);
            Assert.True(climbed > 5f, "climbed " + climbed);
        }

        [Fact]
        public void TheCafesSecondMissionWinsTheBikeWhichIsThenRidden()
        {
            // Found by name among inactive objects too. It must start switched off, meaning not
            // yet won.
            Seat bike = All<Seat>().First(s => s.name == "PrizeRide_bike");
            Assert.False(bike.gameObject.activeInHierarchy);      // out in the garage once won
            foreach (string mission in new[] { "bm.cafe.01", "bm.cafe.02" })
            {
                // Picks that are not on offer are skipped by Use, so the same list works for both
                // cafe missions.
                Talk("npc.bm.cafe", 0, "bm.choice.tell_me", "bm.choice.accept", "mission.choice.switch_yes");
                ClueBoard clue = null;
                // The lambda stores the found board in clue. It waits up to 40 frames for the
                // board whose id is "clue." followed by the mission id.
                Assert.True(GameRun.Until(() => (clue = Object.FindObjectsByType<ClueBoard>(FindObjectsSortMode.None).FirstOrDefault(c => c.InteractableId == "clue." + mission)) != null, 40), "no clue for " + mission);
                Use(clue);
                // Returning to the giver with answer 0 of the mission finishes it.
                Talk("npc.bm.cafe", 0, mission + ".answer.0");
            }

            Assert.True(_context.Story.Progress.Missions.HasPrize("ride.cafe.bike"));
            Assert.True(GameRun.Until(() => bike.gameObject.activeInHierarchy, 20));
            Assert.True(Ride(bike) > 1f, "bike");
        }

        [Fact]
        public void TheExplorersThirtiethMissionWinsTheSailboatTheFerryGateWaitsFor()
        {
            // A save with the first 29 of the explorers' missions done, loaded as the tour loads one;
            // the giver offers the 30th, and its games and fetch report as the game reports them.
            MissionTracker tracker = _context.Story.Progress.Missions;
            // The chain keeps the order of the definitions, so Last is taken as the thirtieth. The
            // id check below confirms that.
            List<MissionDefinition> chain = tracker.Definitions.Where(d => d.Giver == "npc.bm.explorers_house").ToList();
            MissionDefinition thirtieth = chain.Last();
            // Existing states are kept and 29 completed states are added after them, so only the
            // thirtieth is left to be offered.
            tracker.Load(tracker.States.Concat(chain.Take(29).Select(m => new MissionState { MissionId = m.Id, Status = MissionStatus.Completed })).ToList());
            bool wonBefore = tracker.HasPrize("ride.explorers.sailboat");
            Talk("npc.bm.explorers_house", 0, "bm.choice.tell_me", "bm.choice.accept", "mission.choice.switch_yes");
            Assert.Equal(MissionStatus.Active, tracker.GetStatus(thirtieth.Id));
            // Sends one signal per objective with that objective's own type and target, as the
            // game does when each one is done.
            foreach (var step in thirtieth.Objectives) tracker.Signal(new MissionSignal(step.Type, step.Target));
            GameObject bay = All<Transform>().First(t => t.name == "Bay_ride.explorers.sailboat").Find("Shown").gameObject;

            // Comparing a tuple checks the mission id and that the prize was not already won in a
            // single assertion.
            Assert.Equal(("mission.bm.explorers_house.30", false), (thirtieth.Id, wonBefore));
            Assert.True(tracker.HasPrize("ride.explorers.sailboat"));
            Assert.True(Shows(_context.Text.Format("toast.prize.ride", _context.Text.Get("ride.explorers.sailboat"))), "no prize toast");
            Assert.True(GameRun.Until(() => bay.activeInHierarchy, 20), "the sailboat is not in the garage");
        }

        [Fact]
        public void TheCityTrainLetsNoOneOnInTheCityWithoutTheSteamTrain()
        {
            // The line from the city's station out to its island, waited for at the city's end.
            Transform line = All<Transform>().First(t => t.name == "CityTrain");
            TrainRun train = line.GetComponentInChildren<TrainRun>();
            Seat seat = line.GetComponentsInChildren<Seat>().First();
            // Up to 3000 frames until the train has stopped with its seat less than 300 from the
            // origin horizontally, which is taken as the city end of the line.
            Assert.True(GameRun.Until(() => !train.Moving && new Vector2(seat.transform.position.x, seat.transform.position.z).magnitude < 300f, 3000), "the train never stops at the city");
            Put(seat.ExitPosition, seat.InteractionPoint);
            GameRun.Tap(Key.E);

            Assert.False(_motor.IsSeated);
            // The toast names the steam train prize, the museum and the count 40, in the format of
            // the needs-prize text.
            Assert.True(Shows(_context.Text.Format("toast.needs_prize", _context.Text.Get("ride.history.steam_train.name"), _context.Text.Get("place.history_museum"), "40")), "no gate toast");
        }

        [Fact]
        public void ADoorLeadsIntoABuildingAndBackOut()
        {
            Doorway door = All<Doorway>().First(d => d.InteractableId == "door.MemoryLab");
            // The player stands 1.5 in front of the door, facing it. Use enters, and Q is pressed
            // inside to come back out.
            Put(door.transform.position + door.transform.forward * 1.5f, door.transform.position);
            GameRun.Tap(Key.E);
            GameRun.Frames(10);
            float inside = _player.transform.position.x;
            GameRun.Tap(Key.Q);
            GameRun.Frames(10);

            // Being inside is read from the x position being below -1300. Being out means within
            // 15 of the door again.
            Assert.True(inside < -1300f, "inside at x " + inside);
            Assert.True(Vector3.Distance(_player.transform.position, door.transform.position) < 15f, "out at " + _player.transform.position);
        }

        [Fact]
        public void ALockedDoorOpensAfterItsUnlock()
        {
            LockedDoor gate = All<LockedDoor>().First();
            // The player stands 1.5 out along the gate's forward with a little lift, looking at
            // its interaction point. The next line checks that the gate is what is in reach.
            Put(gate.InteractionPoint + (gate.transform.forward + Vector3.up * 0.1f) * 1.5f, gate.InteractionPoint);
            Assert.True(_player.GetComponent<Interactor>().Current as Object == gate, "not at the gate: " + _player.GetComponent<Interactor>().Current?.InteractableId);
            GameRun.Tap(Key.E);
            Assert.True(gate.IsLocked);
            Assert.True(Shows(_context.Text.Get("door.locked.power")), "no locked toast");

            // Publishing the unlock for the power district directly stands in for earning it.
            // Forty frames let the gate react and open.
            _context.Events.Publish(new UnlockGrantedEvent("zone.power_district"));
            GameRun.Frames(40);

            Assert.False(gate.IsLocked);
            Assert.True(Shows(_context.Text.Get("door.opened")), "no opened toast");
        }

        [Fact]
        public void RingingTheDockBellSailsTheBoatHome()
        {
            DockBell bell = All<DockBell>().First();
            Put(bell.transform.position + Vector3.right * 1.2f, bell.transform.position);
            GameRun.Tap(Key.E);

            Assert.True(Shows(_context.Text.Get("island.boat_home")), "no home toast");
            // Being carried home is read as ending up more than 30 from the bell.
            Assert.True(Vector3.Distance(_player.transform.position, bell.transform.position) > 30f, "still at " + _player.transform.position);
        }

        [Fact]
        public void TheMapMovesItsCursorZoomsAndSetsAWaypointTheWayfindingShows()
        {
            // The player stands 60 south of the origin facing it, a known spot for the map's
            // starting cursor.
            Put(new Vector3(0f, 0.2f, -60f), Vector3.zero);
            // The minimap is switched on in the menu's options, where the waypoint shows.
            GameRun.Tap(Key.Tab);
            // In the menu opened by Tab, 7 and then 3 switch on the minimap, per the comment
            // above. Tab then closes the menu.
            GameRun.Tap(Key.Digit7);
            GameRun.Tap(Key.Digit3);
            GameRun.Tap(Key.Tab);
            GameRun.Tap(Key.M);
            Assert.True(_player.Map.IsOpen);
            Vector2 cursor = _player.Map.Cursor;
            float span = _player.Map.Span;
            // D pans the cursor toward +x, Equals zooms in so the span shrinks, E sets the
            // waypoint at the cursor, and M closes the map.
            GameRun.Hold(Key.D, 10);
            GameRun.Tap(Key.Equals);
            GameRun.Tap(Key.E);
            GameRun.Tap(Key.M);
            GameRun.Frames(5);

            Assert.True(_player.Map.Cursor.x > cursor.x);
            Assert.True(_player.Map.Span < span);
            Assert.Equal(_player.Map.Cursor, _player.Map.Waypoint);
            Assert.False(_player.Map.IsOpen);
            // Looks for a screen line ending in "] " followed by a number and " m", the distance
            // to the waypoint. On failure the label lines are listed.
            Assert.True(GameRun.Until(() => Regex.IsMatch(GameRun.Screen(), @"\] \d+ m$", RegexOptions.Multiline), 20), string.Join("\n", GameRun.Screen().Split('\n').Where(l => l.StartsWith("label"))));
        }

        [Fact]
        public void EnteringAPlaceTheFirstTimeAndFindingAHiddenGem()
        {
            DiscoveryZone zone = All<DiscoveryZone>().First(z => z.LocationId == "location.puzzle_workshop");
            // The first Put starts from outside the zone, so the second counts as arriving there.
            Put(new Vector3(0f, 0.2f, -60f), Vector3.zero);
            Put(zone.transform.position + Vector3.up * 0.2f, Vector3.zero);
            GameRun.Frames(5);
            // The zone's place lands in the player's discovered list, while a gem lands in the
            // context's list, checked below.
            Assert.Contains(zone.LocationId, _player.DiscoveredLocations);
            Assert.True(Shows(_context.Text.Format("discovery.new_place", _context.Text.Get(zone.NameKey))), "no new place toast");

            HiddenSecret gem = All<HiddenSecret>().First();
            Put(gem.transform.position, Vector3.zero);
            GameRun.Frames(5);
            Assert.Contains(gem.Id, _context.DiscoveredLocations);
        }

        [Fact]
        public void AWorldOfThePastHidesThreeGemsOnItsLand()
        {
            Transform era = All<Transform>().First(t => t.name.StartsWith("Era_"));
            // The player stands 72 behind the era's origin in its local space, facing it.
            Put(era.TransformPoint(new Vector3(0f, 0.1f, -72f)), era.position);
            // Waits up to 300 frames until the era holds exactly three gems.
            Assert.True(GameRun.Until(() => era.GetComponentsInChildren<HiddenSecret>().Length == 3, 300), "no gems in " + era.name);

            HiddenSecret gem = era.GetComponentsInChildren<HiddenSecret>()[0];
            // The player starts 3 behind and 0.9 below the gem, then walks forward for 30 frames
            // to reach it.
            Put(gem.transform.position + new Vector3(0f, -0.9f, -3f), gem.transform.position);
            GameRun.Hold(Key.W, 30);
            Assert.Contains(gem.Id, _context.DiscoveredLocations);
        }

        [Fact]
        public void AskingTheWayLightsAGuideBeaconThatGoesOutOnArrival()
        {
            GuideBeacon beacon = All<GuideBeacon>().First(b => b.name == "Beacon_location.library");
            Talk("npc.nora", 1);
            // The lit state is read right after the talk, before arriving at the beacon puts it
            // out.
            bool lit = beacon.IsLit;
            // The lit beacon's pin shows on the map: 48 units square, drawn at 32 pixels on the 1280 x 720
            // screen (the places' pins are smaller).
            GameRun.Tap(Key.M);
            // The pin is a texture line ending in a 32 by 32 size and the word pin. The smaller
            // pins of places do not match.
            bool pinned = GameRun.Screen().Split('\n').Any(l => l.StartsWith("texture") && l.EndsWith(" 32x32] pin"));
            GameRun.Tap(Key.M);
            Put(beacon.transform.position + Vector3.up * 0.2f, Vector3.zero);
            GameRun.Frames(5);

            Assert.True(lit);
            Assert.True(pinned, "no pin on the map");
            Assert.False(beacon.IsLit);
        }

        /// <summary>Walks up to someone and talks: Use, then the choice picked, then Use until the talk is over.</summary>
        void Talk(string npc, int choice = 0, params string[] picks)
        {
            Use(All<DralaRia.Game.Characters.NpcCharacter>().First(n => n.InteractableId == npc), choice, picks);
        }

        /// <summary>
        /// Stands on any free side of the thing and presses Use; picks the choice by its number, or
        /// those written with these text keys when they are offered; then Use until the talk is over.
        /// </summary>
        void Use(MonoBehaviour thing, int choice = 0, params string[] picks)
        {
            // Tries up to eight spots 45 degrees apart, 1.3 from the thing's centre, and stops at
            // the first where the interactor aims at it. If none works, Use is still pressed from
            // the last spot.
            for (int side = 0; side < 8 && _player.GetComponent<Interactor>().Current as Object != thing; side++)
                Put(thing.transform.position + Quaternion.Euler(0f, side * 45f, 0f) * thing.transform.forward * 1.3f, thing.transform.position);
            GameRun.Tap(Key.E);
            // Key values are consecutive, so choice 1 gives Digit1. A choice of 0 presses no
            // number.
            if (choice > 0) GameRun.Tap(Key.Digit0 + choice);
            foreach (string pick in picks)
            {
                // Choices are read again for every pick, so each text key is looked up in the list
                // shown at that moment.
                int index = _player.Dialogue.Choices.ToList().FindIndex(c => c.TextKey == pick);
                // A pick at index 0 is pressed as Digit1, since choices are numbered from one.
                if (index >= 0) GameRun.Tap(Key.Digit1 + index);
            }
            // At most six Use presses close the talk. A longer talk is left open.
            for (int i = 0; i < 6 && _player.Dialogue.IsOpen; i++) GameRun.Tap(Key.E);
        }

        [Fact]
        public void TheWelcomeToolsTakeAPhotoAndFindABuriedFind()
        {
            // The welcome mission's tools: Leo gives it, Nora and Tim are met.
            Talk("npc.leo", 1);
            Talk("npc.nora");
            Talk("npc.tim");
            Assert.True(_player.Backpack.HasTool("tools.camera"), "the welcome mission gave no camera");

            // On an island with a buried find, the camera from the backpack is raised and clicked.
            BuriedFind find = All<BuriedFind>().First(f => !f.Found);
            Put(find.transform.position + Vector3.up * 0.5f, find.transform.position + Vector3.forward);
            GameRun.Tap(Key.Tab);
            GameRun.Tap(Key.Digit4);
            GameRun.Tap(Key.E);
            Assert.Equal(HeldTool.Family.Camera, _player.Tool.Kind);
            // FlashAt is saved before the click, so a later value shows the camera fired.
            float flash = _player.FlashAt;
            GameRun.Tap(Key.E);
            GameRun.Frames(20);
            Assert.True(_player.FlashAt > flash, "the camera did not click");

            // The detector, taken out in its place, finds the buried find it is held over, and Use digs it up.
            GameRun.Tap(Key.Tab);
            GameRun.Tap(Key.Digit4);
            // The same menu path with S pressed before E brings out the detector instead, which
            // the Kind check confirms.
            GameRun.Tap(Key.S);
            GameRun.Tap(Key.E);
            Assert.Equal(HeldTool.Family.Detector, _player.Tool.Kind);
            GameRun.Frames(20);
            GameRun.Tap(Key.E);
            Assert.True(find.Found);

            // The island's postcard, taken on arrival, is kept under the player's data.
            string photos = System.IO.Path.Combine(Application.persistentDataPath, "photos");
            // Waits up to 100 frames for at least one file in the photos folder under the
            // persistent data path.
            Assert.True(GameRun.Until(() => System.IO.Directory.Exists(photos) && System.IO.Directory.GetFiles(photos).Length > 0, 100), "no photo kept");
        }
    }

    /// <summary>The game opened from a link to an island, as the web page passes its address.</summary>
    [Collection("Engine")]
    public sealed class IslandLinkTests
    {
        [Fact]
        public void ALinkToAnIslandStandsThePlayerOnItsLandNotInTheSea()
        {
            try
            {
                // The URL is set before Start so the run reads the go parameter at startup. The
                // finally block clears it again.
                Settings.AbsoluteUrl = "https://127.0.0.1/?go=location.island.fishing";
                GameRun.Start();
                PlayerRig rig = null;
                // FirstPlayer stays null until the co-op rig exists, so the wait covers both
                // spawning and discovering the island.
                Assert.True(GameRun.Until(() => (rig = Object.FindAnyObjectByType<LocalCoop>()?.FirstPlayer) != null
                    && rig.Local.DiscoveredLocations.Contains("location.island.fishing")), "never reached the island");
                // 120 frames let the player fall and settle before swimming and standing are
                // checked.
                GameRun.Frames(120);

                // The island's land is 6 above the sea.
                Assert.False(rig.Motor.IsSwimming, "in the sea at " + rig.Root.transform.position);
                // With the land 6 above the sea, a grounded player higher than 5 must be standing
                // on it.
                Assert.True(rig.Motor.IsGrounded && rig.Root.transform.position.y > 5f, "not on the island at " + rig.Root.transform.position);
            }
            finally
            {
                GameRun.Stop();
                Settings.AbsoluteUrl = "";
            }
        }
    }
}
