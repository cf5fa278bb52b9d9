/*
 * Plays each of the market hall's seven tasks to its end. For one mission number the test builds a
 * mission state with every objective before the hands-on step already complete, and loads it into
 * the tracker so the hall sets out that mission's device. It then solves the device by teleporting
 * the player and its props, and checks that the device reports done and the step objective is no
 * longer active. The city comes from the shared CityFixture, and Rig reads its first player.
 */
using System.Collections.Generic;
using System.Linq;
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Interaction;
using DralaRia.Game.Player;
using DralaRia.Game.World.Tasks;
using DralaRia.Missions.Definitions;
using DralaRia.Missions.Runtime;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace DralaRia.Tests.Game
{
    /// <summary>
    /// The market's hall sets out the task of whichever of its missions is on its hands-on step;
    /// each is done as its sign asks (the props put where a player carries them, the keys and the
    /// route walked) and the mission moves on.
    /// </summary>
    [Collection("Engine")]
    public sealed class WorldTaskHallTests : IClassFixture<CityFixture>
    {
        /// <summary>
        /// Takes the fixture only so xUnit builds the shared city for the class.
        /// </summary>
        public WorldTaskHallTests(CityFixture city) { }

        static PlayerRig Rig => Object.FindAnyObjectByType<LocalCoop>().FirstPlayer;

        /// <summary>
        /// Only the horizontal part of the facing's forward is used, so the player stands upright
        /// while facing the same way.
        /// </summary>
        static void Stand(Vector3 at, Transform facing) =>
            Rig.Motor.Teleport(at, Quaternion.LookRotation(new Vector3(facing.forward.x, 0f, facing.forward.z), Vector3.up));

        /// <summary>Puts a prop where a player carrying it would set it down.</summary>
        internal static void Put(Component prop, Vector3 at)
        {
            // Uses the prop's own Rigidbody or the nearest one above it. Matching the parent's
            // rotation and zeroing both velocities lets the prop rest where it is put. The prop
            // needs a parent transform.
            Rigidbody body = prop.GetComponent<Rigidbody>() ?? prop.GetComponentInParent<Rigidbody>();
            body.position = at;
            body.rotation = prop.transform.parent.rotation;
            body.linearVelocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;
            // Six frames let the device notice the prop.
            GameRun.Frames(6);
        }

        /// <summary>
        /// Only grabbables with a Body, ordered by local x, so index 0 is the leftmost.
        /// </summary>
        static List<Grabbable> Props(WorldTaskDevice device) =>
            device.GetComponentsInChildren<Grabbable>().Where(g => g.Body != null).OrderBy(g => g.transform.localPosition.x).ToList();

        [Theory]
        [InlineData(1, "balance"), InlineData(2, "piano"), InlineData(3, "truck"), InlineData(4, "letters")]
        [InlineData(5, "target"), InlineData(6, "pizza"), InlineData(7, "compass")]
        public void EachHallTaskIsPlayedToItsEndAndItsMissionMovesOn(int number, string kind)
        {
            MissionTracker tracker = Rig.Interactor.Context.Story.Progress.Missions;
            string id = BuildingMission.IdFor("market", number);
            Assert.True(tracker.TryGetDefinition(id, out MissionDefinition definition));
            var state = new MissionState { MissionId = id, Status = MissionStatus.Active };
            // TakeWhile stops at the first objective whose Id is StepId. Every objective before it
            // is filled to its RequiredCount and the step itself is left untouched, which makes
            // the step the current one.
            foreach (ObjectiveDefinition objective in definition.Objectives.TakeWhile(o => o.Id != WorldTaskKinds.StepId))
                state.ObjectiveProgress[objective.Id] = objective.RequiredCount;
            WorldTaskHall hall = Object.FindObjectsByType<WorldTaskHall>(FindObjectsInactive.Include, FindObjectsSortMode.None).Single();
            // Stands 4.2 units in front of the hall's origin along its negative local z, facing
            // the hall's forward, before the state is loaded.
            Stand(hall.transform.TransformPoint(new Vector3(0f, 0.1f, -4.2f)), hall.transform);
            tracker.Load(new[] { state });

            WorldTaskDevice device = null;
            // Waits up to 100 frames for an unfinished device whose name ends with the number in
            // two digits. For example, 3 gives ".03". The assignment inside the lambda keeps the
            // device found.
            Assert.True(GameRun.Until(() => (device = hall.GetComponentsInChildren<WorldTaskDevice>().FirstOrDefault(d => d.name.EndsWith("." + number.ToString("00")) && !d.Done)) != null, 100));
            Transform t = device.transform;
            switch (device)
            {
                case BalanceTask _:
                    // 5 kg on the left: 2 and 3 on the right.
                    List<Grabbable> weights = Props(device);
                    // The two leftmost weights go on the right pan, 0.22 either side of its
                    // centre.
                    Put(weights[0], t.Find("PanRight").TransformPoint(new Vector3(-0.22f, 0.45f, 0f)));
                    Put(weights[1], t.Find("PanRight").TransformPoint(new Vector3(0.22f, 0.45f, 0f)));
                    break;
                case PianoTask _:
                    // Keys are spaced 0.55 apart around the device's centre: (key - 3.5) * 0.55
                    // puts key 0 at -1.925 and key 7 at 1.925. The player stands on a key for 9
                    // frames, then steps back to -1.9 for 7 frames before the next one.
                    foreach (int key in PianoRules.Parse("CEGc"))
                    {
                        Stand(t.TransformPoint(new Vector3((key - 3.5f) * 0.55f, 0.25f, -0.2f)), t);
                        GameRun.Frames(9);
                        Stand(t.TransformPoint(new Vector3((key - 3.5f) * 0.55f, 0.1f, -1.9f)), t);
                        GameRun.Frames(7);
                    }
                    break;
                case TruckTask _:
                    List<Grabbable> crates = Props(device);
                    // Four crates go 0.4 apart from x -0.6 to 0.6, 0.8 up.
                    for (int i = 0; i < 4; i++) Put(crates[i], t.TransformPoint(new Vector3(-0.6f + 0.4f * i, 0.8f, 0f)));
                    break;
                case LettersTask _:
                    // The word comes from the loaded text table, so its letters follow the current
                    // language. Letter i is put 0.35 above pad i.
                    string word = Rig.Interactor.Context.Text.Get("task.word.sun");
                    for (int i = 0; i < word.Length; i++)
                        Put(t.Find("Letter" + word[i]), t.Find("Pad" + i).position + Vector3.up * 0.35f);
                    break;
                case TargetTask _:
                    // 7 points: the 5 panel, then the 2.
                    foreach (int panel in new[] { 1, 0 })
                    {
                        Transform ball = t.Find("Ball" + panel), face = t.Find("Wall/Panel" + panel);
                        Put(ball, face.position - t.forward * 1.2f);
                        ball.GetComponent<Rigidbody>().linearVelocity = t.forward * 6f;
                        GameRun.Frames(20);
                    }
                    break;
                case PizzaTask pizza:
                    List<Grabbable> slices = Props(device);
                    // Only Needed slices are placed, each on its plate spot in the device's local
                    // space; the spot's rotation is not used.
                    for (int i = 0; i < pizza.Needed; i++)
                    {
                        (Vector3 spot, Quaternion _) = pizza.PlateSpot(i);
                        Put(slices[i], t.TransformPoint(spot));
                    }
                    break;
                case CompassTask compass:
                    // Stands at the start for 20 frames, then at EndSpot raised by 0.3.
                    Stand(t.TransformPoint(new Vector3(0f, 0.3f, -0.7f)), t);
                    GameRun.Frames(20);
                    Stand(t.TransformPoint(compass.EndSpot + Vector3.up * 0.3f), t);
                    break;
            }

            // Up to 120 frames; the failure message names the task.
            Assert.True(GameRun.Until(() => device.Done, 120), kind + " was not done");
            // The step objective being inactive shows the mission moved past it.
            Assert.False(tracker.IsObjectiveActive(id, WorldTaskKinds.StepId));
        }
    }
}
