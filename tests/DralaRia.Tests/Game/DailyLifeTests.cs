/*
 * Drives one shared city run through daily activities by simulated input alone, then reads the
 * progress books to see what changed. Each test finds its scene object with Find, stands the
 * player before it and presses Use, then checks the book that object writes to: coins, home,
 * album, garden, pet, clock or sports. All tests share the CityFixture's state, so a test first
 * resets what it depends on. NoMissionDone closes the mission-gated work, the wallet is emptied,
 * the clock is loaded to a known hour, or a mission completion is published. Into switches on a
 * far world before Use, and Grab and LetGo hold and release both mouse buttons around ball play.
 */
using System.Linq;
using DralaRia.Game.Animals;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Garden;
using DralaRia.Game.Home;
using DralaRia.Game.Interaction;
using DralaRia.Game.Pets;
using DralaRia.Game.Player;
using DralaRia.Game.Sky;
using DralaRia.Game.Sports;
using DralaRia.Game.Work;
using DralaRia.Game.World;
using DralaRia.Missions.Runtime;
using DralaRia.Progression.Sky;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityStandIn;
using Xunit;
using Object = UnityEngine.Object;

namespace DralaRia.Tests.Game
{
    /// <summary>Home, album, garden, pets, work, sky, sports and time travel, each used from the player's keys.</summary>
    [Collection("Engine")]
    public class DailyLifeTests : IClassFixture<CityFixture>
    {
        /// <summary>
        /// The fixture's single player, moved by every test; its position carries over from one
        /// test to the next.
        /// </summary>
        readonly LocalPlayer _player;
        readonly GameContext _context;

        public DailyLifeTests(CityFixture city)
        {
            _player = city.Player;
            // The context is taken from the player's Interactor, so events published on it and
            // changes to its books reach the same game objects the player uses.
            _context = _player.GetComponent<Interactor>().Context;
        }

        /// <summary>Stands the player in front of the thing, as AutoTour does, and presses Use on it.</summary>
        static void Use(LocalPlayer player, MonoBehaviour thing)
        {
            // Tries four spots 1.6 units from the interaction point: in front along the thing's
            // facing, behind it and on either side, and stands on the first one that has ground.
            Vector3 point = ((IInteractable)thing).InteractionPoint;
            // The facing is flattened so the four spots lie level around the point and are not
            // lifted or sunk by a tilted transform.
            Vector3 side = thing.transform.forward; side.y = 0f;
            foreach (Vector3 way in new[] { side, -side, Vector3.Cross(Vector3.up, side), -Vector3.Cross(Vector3.up, side) })
            {
                // Casts down from 2 units up over 8 units on every layer, ignoring triggers. A
                // spot with no solid ground below, such as over a gap or inside a trigger volume
                // only, is skipped.
                if (!Physics.Raycast(point + way.normalized * 1.6f + Vector3.up * 2f, Vector3.down, out RaycastHit hit, 8f, ~0, QueryTriggerInteraction.Ignore)) continue;
                // The player is put 0.1 above the hit so it does not start inside the floor.
                Vector3 at = hit.point + Vector3.up * 0.1f;
                // Faces back along the negative offset, so the player looks at the interaction
                // point.
                player.GetComponent<PlayerMotor>().Teleport(at, Quaternion.LookRotation(-way.normalized, Vector3.up));
                break;
            }
            // Six frames let the Interactor settle on its Current target. The assert fails if no
            // side had ground or something else is in focus, rather than pressing Use on the wrong
            // object.
            GameRun.Frames(6);
            Assert.Same(thing, player.GetComponent<Interactor>().Current);
            GameRun.Tap(Key.E);
        }

        /// <summary>
        /// Includes inactive objects, so things in a far world that is switched off are still
        /// found. First throws when nothing matches, and a null filter takes the first object of
        /// the type.
        /// </summary>
        static T Find<T>(System.Func<T, bool> which = null) where T : Object =>
            Object.FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.None).First(t => which == null || which(t));

        /// <summary>Goes into the far world where the thing stands, so that it switches on.</summary>
        void Into(MonoBehaviour thing)
        {
            // A thing that is already active needs no trip.
            if (thing.gameObject.activeInHierarchy) return;
            // Landing one unit above the thing's position and waiting ten frames gives its world
            // time to switch on before Use looks for it.
            _player.GetComponent<PlayerMotor>().Teleport(thing.transform.position + Vector3.up, Quaternion.identity);
            GameRun.Frames(10);
        }

        /// <summary>As a new save is: the work a finished mission allows is not there yet.</summary>
        void NoMissionDone()
        {
            var work = _context.Story.Progress.Work;
            // Coins are passed back unchanged, so only the mission-gated part of the work book is
            // reset.
            work.Load(work.Coins, false, work.SaveDone());
        }

        [Fact]
        public void FurnitureIsRefusedWithoutCoinsThenBoughtAndTheOwnedBedSleepsTheNightAway()
        {
            var work = _context.Story.Progress.Work;
            // Spending every coin makes the first Use a refusal, whatever earlier tests earned.
            work.Spend(work.Coins);
            FurnitureSpot bed = Find<FurnitureSpot>(f => f.InteractableId == "furniture.bed");
            Into(bed);

            Use(_player, bed);
            Assert.False(_context.Story.Progress.Home.Owns("furniture.bed"));

            // Five coins are exactly the bed's price here: after the purchase the balance is 0.
            work.Earn(5);
            Use(_player, bed);
            Assert.True(_context.Story.Progress.Home.Owns("furniture.bed"));
            Assert.Equal(0, work.Coins);

            var clock = _context.Story.Progress.Clock;
            // Loading 22:00 gives a night to sleep through. Using the owned bed hurries the clock,
            // and once the hurry ends the hour is about 7.5, so the night skips to the next
            // morning.
            clock.Load(22f);
            Use(_player, bed);
            Assert.True(GameRun.Until(() => !clock.Hurrying, 400));
            Assert.InRange(clock.Hour, 7.4f, 7.6f);
        }

        [Fact]
        public void APhotographedIslandAnimalGoesIntoTheAlbum()
        {
            IslandAnimal rabbit = Find<IslandAnimal>(a => a.InteractableId == "animal.rabbit");
            Use(_player, rabbit);
            // The photo is not filed at once, so the test waits up to 100 frames for the album
            // entry.
            Assert.True(GameRun.Until(() => _context.Story.Progress.Album.Has("animal.rabbit"), 100));
            // The home album has one child per animal, named "Frame_" plus the animal's id, with a
            // Photo child that turns on when the animal is photographed.
            Transform frame = Find<AnimalAlbum>().transform.Find("Frame_animal.rabbit");
            Assert.True(frame.Find("Photo").gameObject.activeSelf);   // on the wall at home
        }

        [Fact]
        public void ACropIsPlantedWateredGrownByTimeAndRainAndHarvested()
        {
            var book = _context.Story.Progress.Garden;
            var work = _context.Story.Progress.Work;
            GardenBed bed = Find<GardenBed>(b => b.InteractableId == "garden.0");
            NoMissionDone();
            Use(_player, bed);
            // Without a finished mission the bed refuses, so plot 0 stays empty; publishing the
            // welcome mission's completion then lets the next Use plant.
            Assert.True(book.IsEmpty(0));                       // no mission done yet: refused
            _context.Events.Publish(new MissionCompletedEvent("mission.welcome", null));
            Use(_player, bed);
            Assert.False(book.IsEmpty(0));

            var clock = _context.Story.Progress.Clock;
            // Hurrying five hours grows the crop by more than 4, so growth follows the clock's
            // hours.
            clock.HurryTo(clock.Hour + 5f);
            GameRun.Until(() => !clock.Hurrying, 300);
            Assert.True(book.Grown(0) > 4f);
            if (book.IsThirsty(0)) Use(_player, bed);           // unless a shower came first
            Assert.False(book.IsThirsty(0));

            int coins = work.Coins;
            // Hurrying a full crop cycle and waiting for stage 3 makes the crop ripe. Harvesting
            // then empties the plot and pays exactly Crop.Pay on top of the coins counted before
            // it.
            clock.HurryTo(clock.Hour + bed.Crop.Hours);
            GameRun.Until(() => book.Stage(0, bed.Crop.Hours) == 3, 600);
            Use(_player, bed);
            Assert.True(book.IsEmpty(0));
            Assert.Equal(coins + bed.Crop.Pay, work.Coins);
        }

        [Fact]
        public void APetIsAdoptedWithANameAndShowsATrickOnceLearnt()
        {
            var book = _context.Story.Progress.Pet;
            PetAdoption cat = Find<PetAdoption>(a => a.Kind.Id == "cat");
            Use(_player, cat);
            Assert.Equal("cat", book.Kind);
            // The pet's name is drawn from the adopted kind's list of names.
            Assert.Contains(book.Name, cat.Kind.Names);

            PetCompanion pet = Find<PetCompanion>();
            // Stepping 14 units along z and waiting 40 frames takes the player out of the pen; the
            // pet has to follow for the next Use to reach it.
            _player.GetComponent<PlayerMotor>().Teleport(_player.transform.position + new Vector3(0f, 0f, 14f), Quaternion.identity);
            GameRun.Frames(40);                                   // it follows out of the pen
            Use(_player, pet);                                    // nothing learnt yet
            // Passing an activity teaches a trick: TricksKnown goes from 0 to 1, and the next Use
            // makes the pet busy performing it.
            _context.Events.Publish(new DralaRia.Game.Activities.ActivityPassedEvent(0, "activity.memory_lab", null));
            Assert.Equal(1, book.TricksKnown);
            Use(_player, pet);
            Assert.True(pet.GetComponent<PetBody>().IsBusy);
        }

        [Theory]
        [InlineData("delivery", 6)]
        [InlineData("fire", 8)]
        [InlineData("taxi", 5)]
        public void AShiftIsTakenAtTheBoardDrivenToItsStopsAndPaid(string kind, int pay)
        {
            var work = _context.Story.Progress.Work;
            JobBoard board = Find<JobBoard>(b => b.Kind == kind);
            // Find returns the first object named JobStop, inactive ones included; its active flag
            // shows whether a shift is running.
            Transform stop = Find<Transform>(t => t.name == "JobStop");
            NoMissionDone();
            Use(_player, board);
            Assert.False(stop.gameObject.activeSelf);             // no mission done yet: refused

            _context.Events.Publish(new MissionCompletedEvent("mission.welcome", null));
            Use(_player, board);
            Assert.True(stop.gameObject.activeSelf);
            int coins = work.Coins;
            Vector3 yard = board.Vehicle.position;
            Use(_player, board.Seat);
            // Each pass moves the vehicle onto the stop and waits ten frames. Reaching a stop may
            // show the next one, so the loop runs until the stop is gone, for at most 60 passes.
            for (int i = 0; i < 60 && stop.gameObject.activeSelf; i++)
            {
                board.Vehicle.position = stop.position + Vector3.up;
                GameRun.Frames(10);
            }
            GameRun.Tap(Key.E);                                   // out of the vehicle
            // A completed shift pays exactly the kind's amount, for example 8 coins for fire.
            Assert.Equal(coins + pay, work.Coins);
            board.Vehicle.position = yard;                        // back to its yard: left by the pet pen, its seat comes before the pet
        }

        [Fact]
        public void AShiftIsQuitAtItsBoardUnpaid()
        {
            var work = _context.Story.Progress.Work;
            JobBoard board = Find<JobBoard>(b => b.Kind == "delivery");
            Transform stop = Find<Transform>(t => t.name == "JobStop");
            // The completion is published here instead of relying on earlier tests, so the board
            // accepts the shift whatever ran before.
            _context.Events.Publish(new MissionCompletedEvent("mission.welcome", null));
            int coins = work.Coins;
            Use(_player, board);
            Assert.True(stop.gameObject.activeSelf);
            // A second Use at the same board while the shift runs quits it: the stop turns off and
            // no coins are paid.
            Use(_player, board);
            Assert.False(stop.gameObject.activeSelf);
            Assert.Equal(coins, work.Coins);
        }

        [Fact]
        public void TheTelescopeHurriesTheDayToNightAndShowsTheSky()
        {
            var clock = _context.Story.Progress.Clock;
            // Loading 10:00 and hurrying one hour sets a known daytime start, so the telescope's
            // hurry to night covers a fixed span.
            clock.Load(10f);
            clock.HurryTo(11f);                                   // a shower left from before passes
            GameRun.Until(() => !clock.Hurrying, 100);
            Telescope telescope = Find<Telescope>();
            Use(_player, telescope);
            Assert.True(clock.Hurrying);
            var weathers = new System.Collections.Generic.HashSet<Weather>();
            // The weather is sampled each frame while the clock hurries, to show it changes on the
            // way to night.
            Assert.True(GameRun.Until(() => { weathers.Add(_context.Sky.Weather); return !clock.Hurrying; }, 400));
            Assert.True(clock.IsNight);
            Assert.True(weathers.Count > 1);                      // eleven hours never pass in one weather
            if (_context.Sky.Weather == Weather.Rain) return;     // the storm keeps the sky hidden
            Use(_player, telescope);
            Assert.True(_player.SkyView.IsShowing(Time.time));
        }

        [Fact]
        public void AStormKeepsTheTelescopeFromShowingTheSky()
        {
            var clock = _context.Story.Progress.Clock;
            bool storm = GameRun.Until(() =>
            {
                // Keeps hurrying twelve hours at a time until the weather is rain, for up to 1500
                // frames.
                if (!clock.Hurrying) clock.HurryTo(clock.Hour + 12f);
                return _context.Sky.Weather == Weather.Rain;
            }, 1500);
            clock.Load(clock.Hour);                               // the clock goes at its pace again
            Assert.True(storm);

            Use(_player, Find<Telescope>());
            // In rain the telescope neither shows the sky nor starts hurrying the clock.
            Assert.False(_player.SkyView.IsShowing(Time.time));
            Assert.False(clock.Hurrying);
        }

        [Fact]
        public void TheTimeMachineIsDialledToTheOldWestThenToRomeAndBackHome()
        {
            // Completing this mission opens the Old West on the city's machine.
            _context.Events.Publish(new MissionCompletedEvent("mission.first_game", null));  // it opens the Old West
            TimeMachine city = Find<TimeMachine>(m => m.InteractableId == "object.time_machine");
            // The key sequence is typed into the open dial and confirmed with E by Dial. The
            // arrival screen then names the trip reached.
            Dial(city, Key.LeftArrow, Key.LeftArrow, Key.Digit1, Key.Digit8, Key.Digit8, Key.Digit0);
            Assert.True(GameRun.Until(() => _player.Arrival.IsShowing(Time.time), 200));
            Assert.Equal("trip.old_west", _player.Arrival.Trip.Id);

            TimeMachine west = Find<TimeMachine>(m => m.InteractableId == "object.time_machine_west");
            Dial(west, Key.LeftArrow, Key.LeftArrow, Key.Digit0, Key.Digit0, Key.Digit4, Key.Digit4, Key.RightArrow, Key.UpArrow);
            Assert.True(GameRun.Until(() => _player.Arrival.Trip.Id == "trip.rome", 200));

            TimeMachine rome = Find<TimeMachine>(m => m.InteractableId == "time_machine.era.rome");
            Dial(rome, Key.LeftArrow, Key.LeftArrow, Key.Digit2, Key.Digit0, Key.Digit2, Key.Digit5, Key.RightArrow, Key.DownArrow);
            Assert.True(GameRun.Until(() => _player.Arrival.Trip.Id == "trip.present", 200));
            // The trip home lands the player within 40 units of the city's machine.
            Assert.True(Vector3.Distance(_player.transform.position, city.transform.position) < 40f);
        }

        void Dial(TimeMachine machine, params Key[] keys)
        {
            GameRun.Frames(50);                                   // the arrival's burst dies down
            Use(_player, machine);
            // Use on a machine must open the dial before the keys are typed.
            Assert.True(_player.TimeDial.IsOpen);
            foreach (Key key in keys) GameRun.Tap(key);
            GameRun.Tap(Key.E);

        }

        [Fact]
        public void ASprintFromLineToLineIsTimedAndRemembered()
        {
            var book = _context.Story.Progress.Sports;
            // The sprint lines are children of objects named Start and Finish, so the parents give
            // the ends of the track.
            Transform start = Find<SprintLine>(l => l.transform.parent.name == "Start").transform.parent;
            Transform finish = Find<SprintLine>(l => l.transform.parent.name == "Finish").transform.parent;
            Vector3 way = (finish.position - start.position).normalized;
            // The player starts 2 units behind the start line, facing the finish, so the run
            // crosses the start first.
            _player.GetComponent<PlayerMotor>().Teleport(start.position - way * 2f + Vector3.up * 0.1f, Quaternion.LookRotation(way));
            GameRun.Frames(10);

            InputFeed.SetKey(Key.W, true);
            InputFeed.SetKey(Key.LeftShift, true);
            bool ran = GameRun.Until(() => book.BestSprint > 0f, 300);
            InputFeed.SetKey(Key.W, false);
            InputFeed.SetKey(Key.LeftShift, false);
            // Keys are released before the assert so a failed run does not leave them held for
            // later tests.
            GameRun.Frames(20);                                   // slows to a stop, so no later teleport slides on with the run
            Assert.True(ran, "at " + _player.transform.position + " from " + start.position + " to " + finish.position);
        }

        [Fact]
        public void ABallCarriedIntoTheGoalAndOneThrownThroughTheHoopAreCounted()
        {
            var book = _context.Story.Progress.Sports;
            // The counts are read first because earlier runs may already have scored.
            int goals = book.Goals, baskets = book.Baskets;

            BallGoal goal = Find<BallGoal>();
            Grab("prop.football", goal.transform.position);
            InputFeed.SetKey(Key.W, true);                        // into the net with it
            GameRun.Until(() => book.Goals > goals, 100);
            InputFeed.SetKey(Key.W, false);
            LetGo();
            Assert.Equal(goals + 1, book.Goals);

            Hoop hoop = Find<Hoop>();
            Transform ball = Grab("prop.basketball", hoop.transform.position);
            Vector3 hands = ball.position - _player.transform.position;
            // Subtracting the ball's flat offset from the player puts the held ball straight above
            // the hoop. For example, hands 0.5 ahead in x put the player 0.5 short of the hoop in
            // x.
            _player.GetComponent<PlayerMotor>().Teleport(new Vector3(hoop.transform.position.x - hands.x, 0.1f, hoop.transform.position.z - hands.z), _player.transform.rotation);
            GameRun.Frames(10);
            InputFeed.SetKey(Key.Space, true);                    // jump, and let go in the air: straight up
            GameRun.Frames(4);
            InputFeed.SetKey(Key.Space, false);
            LetGo();
            Assert.True(GameRun.Until(() => book.Baskets > baskets, 100));
        }

        /// <summary>Stands beside the ball facing the way to go, and holds both hands on it.</summary>
        Transform Grab(string id, Vector3 towards)
        {
            Grabbable ball = Find<Grabbable>(g => g.InteractableId == id);
            // The flattened unit direction from the target to the ball. Standing 0.9 units along
            // it and facing back puts the ball between the player and the target.
            Vector3 back = ball.transform.position - towards;
            back.y = 0f;
            back.Normalize();
            _player.GetComponent<PlayerMotor>().Teleport(ball.transform.position + back * 0.9f + Vector3.up * 0.1f, Quaternion.LookRotation(-back));
            GameRun.Frames(10);
            // Both mouse buttons are held, one for each hand, and the hold lasts until LetGo.
            InputFeed.SetMouseButton(0, true);
            InputFeed.SetMouseButton(1, true);
            GameRun.Frames(20);
            Assert.True(ball.IsHeld);
            return ball.transform;
        }

        static void LetGo()
        {
            InputFeed.SetMouseButton(0, false);
            InputFeed.SetMouseButton(1, false);
            // Two frames let the release take effect before the caller checks the counts.
            GameRun.Frames(2);
        }
    }
}
