/*
 * Checks the player's own movement in the city: walking, running, sneaking and jumping from keys
 * and the pad, a fall ending in a landing, swimming with the underwater view, grabbing and
 * throwing props with either hand, hanging from a ledge, and the pocket and rewind gadgets. Every
 * test puts the player somewhere with the motor's teleport, feeds input through InputFeed for a
 * counted number of frames, and measures the move in world units. Distances are taken flat on the
 * ground so that a jump or a slope does not count as walking. All tests share one player from
 * CityFixture, so a test that leaves the player in the sea or holding something puts them back on
 * land at the same start spot.
 */
using System.Linq;
using DralaRia.Game.Cameras;
using DralaRia.Game.Interaction;
using DralaRia.Game.Player;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityStandIn;
using Xunit;
using Object = UnityEngine.Object;

namespace DralaRia.Tests.Game
{
    /// <summary>The player's own body in the city: feet, water and hands, from typed keys and a pad.</summary>
    [Collection("Engine")]
    public class MovingTests : IClassFixture<CityFixture>
    {
        /// <summary>
        /// The fixture's one player, so every test moves the same body.
        /// </summary>
        readonly LocalPlayer _player;
        /// <summary>
        /// Its motor gives the teleport and reports the grounded, crouching, swimming and hanging
        /// states the asserts read.
        /// </summary>
        readonly PlayerMotor _motor;

        public MovingTests(CityFixture city)
        {
            _player = city.Player;
            _motor = _player.GetComponent<PlayerMotor>();
        }

        /// <summary>Puts the player at a spot facing a way, as the game's own tour does, and lets them settle.</summary>
        void Put(Vector3 at, Vector3 facing)
        {
            // Teleport sets place and facing together; the 20 frames after it let the body land
            // and the camera catch up before anything is measured.
            _motor.Teleport(at, Quaternion.LookRotation(facing, Vector3.up));
            GameRun.Frames(20);
        }

        /// <summary>
        /// Distance with height dropped: from (0, 5, 0) to (3, 0, 4) it is 5, the rise of 5 being
        /// ignored.
        /// </summary>
        static float Flat(Vector3 a, Vector3 b) => Vector3.Distance(new Vector3(a.x, 0f, a.z), new Vector3(b.x, 0f, b.z));

        /// <summary>
        /// Runs the given input and returns how far the player moved on the ground while it ran.
        /// </summary>
        float Walked(System.Action hold)
        {
            Vector3 from = _player.transform.position;
            hold();
            return Flat(from, _player.transform.position);
        }

        [Fact]
        public void WalkRunSneakAndJumpWithKeysAndPad()
        {
            // A fixed open spot at z -60, the same one the other tests return the player to.
            Put(new Vector3(0f, 0.2f, -60f), Vector3.back);

            float walked = Walked(() => GameRun.Hold(Key.W, 20));
            InputFeed.SetKey(Key.LeftShift, true);
            float ran = Walked(() => GameRun.Hold(Key.W, 20));
            InputFeed.SetKey(Key.LeftShift, false);
            // Shift is released and the player given 20 frames to slow down before sneaking
            // starts, so the run's speed does not carry into the sneak.
            GameRun.Frames(20);
            InputFeed.SetKey(Key.C, true);
            bool crouched = false;
            // Crouching is sampled on every one of the 20 frames and any true sticks, so one frame
            // of crouch is enough to pass.
            float sneaked = Walked(() => { InputFeed.SetKey(Key.W, true); for (int i = 0; i < 20; i++) { GameRun.Frames(1); crouched |= _motor.IsCrouching; } InputFeed.SetKey(Key.W, false); GameRun.Frames(1); });
            InputFeed.SetKey(Key.C, false);
            // The stick flagged true is the one that walks the player, pushed straight ahead; the
            // frame after it lets the input register before the distance starts.
            InputFeed.SetStick(0, true, Vector2.up);
            GameRun.Frames(1);
            float padWalked = Walked(() => GameRun.Frames(20));
            InputFeed.SetStick(0, true, Vector2.zero);
            GameRun.Frames(10);

            Assert.True(walked > 1.5f, "walked " + walked);
            // Running must beat walking by more than a fifth: with 2.0 walked, the run has to
            // exceed 2.4.
            Assert.True(ran > walked * 1.2f, "ran " + ran + " walked " + walked);
            Assert.True(crouched && sneaked < walked, "crouched " + crouched + " sneaked " + sneaked + " walked " + walked);
            Assert.True(padWalked > 1.5f, "pad walked " + padWalked);
            Assert.True(Rise(() => InputFeed.SetKey(Key.Space, true), () => InputFeed.SetKey(Key.Space, false)) > 0.5f);
            Assert.True(Rise(() => InputFeed.SetPadButton(0, GamepadButton.South, true), () => InputFeed.SetPadButton(0, GamepadButton.South, false)) > 0.5f);
        }

        /// <summary>
        /// Returns the highest rise over the start height within 16 frames of the press; the 10
        /// frames before settle the player, and the 20 after bring them back down for the next
        /// jump.
        /// </summary>
        float Rise(System.Action press, System.Action release)
        {
            GameRun.Frames(10);
            float ground = _player.transform.position.y, top = ground;
            press();
            for (int i = 0; i < 16; i++) { GameRun.Frames(1); top = Mathf.Max(top, _player.transform.position.y); }
            release();
            GameRun.Frames(20);
            return top - ground;
        }

        [Fact]
        public void AFallEndsInALanding()
        {
            float landed = 0f;
            // Stores the landing speed the motor reports; it is removed again after the fall so
            // later tests don't keep writing to it.
            System.Action<float> heard = speed => landed = speed;
            _motor.Landed += heard;
            // Dropped from 12 units up at the usual spot; 40 frames cover the fall and the
            // landing.
            Put(new Vector3(0f, 12f, -60f), Vector3.back);
            GameRun.Frames(40);
            _motor.Landed -= heard;

            Assert.True(landed > 5f, "landed at " + landed);
            Assert.True(_motor.IsGrounded);
        }

        [Fact]
        public void SwimmingInTheSeaGivesTheUnderwaterView()
        {
            var sea = _player.GetComponent<Swimmer>().Sea;
            // Set at the sea's own surface height, far out at z -260, so the motor is swimming
            // from the first frame.
            Put(new Vector3(0f, sea.SurfaceY, -260f), Vector3.back);
            bool swam = _motor.IsSwimming;
            float swum = Walked(() => GameRun.Hold(Key.W, 20));
            // The camera looks up from below the player's shoulders.
            var view = Object.FindObjectsByType<UnderwaterView>(FindObjectsSortMode.None).First();
            for (int i = 0; i < 6; i++) GameRun.Tap(Key.Minus);
            InputFeed.SetStick(0, false, Vector2.up);
            bool under = false;
            // Up to 40 frames for the camera to go under, then 20 more to check it stays there.
            for (int i = 0; i < 40 && !under; i++) { GameRun.Frames(1); under = view.IsUnderwater; }
            GameRun.Frames(20);
            under &= view.IsUnderwater;                      // and stays there while looking up
            InputFeed.SetStick(0, false, Vector2.zero);
            // Back on land, so the next test does not start in the sea.
            Put(new Vector3(0f, 0.2f, -60f), Vector3.back);

            Assert.True(swam, "not swimming at " + _player.transform.position);
            Assert.True(swum > 1f, "swam " + swum);
            Assert.True(under, "camera at " + view.transform.position + " player at " + _player.transform.position);
        }

        [Fact]
        public void EitherHandGrabsCarriesAndThrowsAProp()
        {
            foreach (bool left in new[] { true, false })
            {
                var crate = Object.FindObjectsByType<Grabbable>(FindObjectsSortMode.None)
                    .First(g => g.InteractableId == "prop.crate" && g.Body != null && !g.Body.isKinematic && g.transform.position.y < 1f);
                // The player stands 0.9 units behind the crate, on the ground, facing it.
                Vector3 at = crate.transform.position + Vector3.back * 0.9f;
                Put(new Vector3(at.x, 0.2f, at.z), Vector3.forward);
                GamepadButton trigger = left ? GamepadButton.LeftTrigger : GamepadButton.RightTrigger;
                InputFeed.SetPadButton(0, trigger, true);
                GameRun.Frames(20);
                Grabbable held = _player.GetComponent<PlayerHands>().Held(left ? HandSide.Left : HandSide.Right);
                Assert.True(held != null, (left ? "left" : "right") + " hand did not grab");
                // From here on the test follows the object the hand really holds, which may not be
                // the crate found above.
                crate = held;
                Vector3 from = crate.transform.position;
                GameRun.Hold(Key.S, 20);
                float carried = Flat(from, crate.transform.position);
                // South is pressed while the trigger is still held, and both are released after
                // four frames: a throw, not a plain drop.
                InputFeed.SetPadButton(0, GamepadButton.South, true);
                GameRun.Frames(4);
                InputFeed.SetPadButton(0, trigger, false);
                InputFeed.SetPadButton(0, GamepadButton.South, false);
                Vector3 thrownFrom = crate.transform.position;
                GameRun.Frames(30);

                Assert.True(carried > 1f, "carried " + carried);
                Assert.False(crate.IsHeld);
                Assert.True(Vector3.Distance(thrownFrom, crate.transform.position) > 0.5f);
            }
        }

        [Fact]
        public void AJumpWithAHandOutHangsFromALedgeAndClimbsOff()
        {
            // Finds the wall 4 units to the right of the Academy door: a ray cast back from 3
            // units in front of it hits the wall face, and the player is put 0.6 out from it and
            // 0.8 down, facing it.
            var door = Object.FindObjectsByType<DralaRia.Game.World.Doorway>(FindObjectsSortMode.None).First(d => d.InteractableId == "door.Academy");
            Vector3 wall = door.transform.position + door.transform.right * 4f;
            Physics.Raycast(wall + door.transform.forward * 3f + Vector3.up, -door.transform.forward, out RaycastHit hit, 10f);
            Put(hit.point + hit.normal * 0.6f + Vector3.down * 0.8f, -hit.normal);
            // The left hand is kept out through the whole jump, so the motor can catch the ledge
            // on the way up.
            InputFeed.SetPadButton(0, GamepadButton.LeftTrigger, true);
            Rise(() => InputFeed.SetPadButton(0, GamepadButton.South, true), () => InputFeed.SetPadButton(0, GamepadButton.South, false));
            bool hanging = _motor.IsHanging;
            float hungAt = _player.transform.position.y, top = hungAt;
            // Letting go and jumping straight away climbs on up.
            InputFeed.SetPadButton(0, GamepadButton.LeftTrigger, false);
            GameRun.Frames(1);
            GameRun.Tap(Key.Space);
            for (int i = 0; i < 10; i++) { GameRun.Frames(1); top = Mathf.Max(top, _player.transform.position.y); }
            GameRun.Frames(20);

            Assert.True(hanging);
            Assert.False(_motor.IsHanging);
            Assert.True(top > hungAt + 0.3f, "hung at " + hungAt + ", climbed to " + top);
        }

        [Fact]
        public void WornGadgetsPocketAPropAndRewindTheWalkOnF()
        {
            // Both gadgets are granted and worn first, since F does nothing for them otherwise.
            var wardrobe = _player.GetComponent<Interactor>().Context.Story.Progress.Wardrobe;
            foreach (string id in new[] { "cosmetic.pocket_pack", "cosmetic.rewind_watch" })
            {
                wardrobe.Grant(_player.Index, id);
                wardrobe.PutOn(_player.Index, id);
            }
            var crate = Object.FindObjectsByType<Grabbable>(FindObjectsSortMode.None)
                .First(g => g.InteractableId == "prop.cup" && g.Body != null && !g.Body.isKinematic);
            // Stands 0.7 units behind and 0.8 below the cup, facing it, so the right hand can
            // reach it.
            Put(crate.transform.position + Vector3.back * 0.7f + Vector3.down * 0.8f, Vector3.forward);
            InputFeed.SetPadButton(0, GamepadButton.RightTrigger, true);
            GameRun.Frames(20);
            Grabbable held = _player.GetComponent<PlayerHands>().Held(HandSide.Right);
            GameRun.Tap(Key.F);
            InputFeed.SetPadButton(0, GamepadButton.RightTrigger, false);
            // A pocketed prop stays in the scene but is switched off.
            bool pocketed = held != null && !held.gameObject.activeSelf;

            Put(new Vector3(0f, 0.2f, -60f), Vector3.back);
            Vector3 start = _player.transform.position;
            GameRun.Hold(Key.W, 40);
            Vector3 walked = _player.transform.position;
            // The second F brings the prop back out, within 3 units of where the walk ended; the
            // third F rewinds the walk.
            GameRun.Tap(Key.F);
            GameRun.Frames(10);
            bool outAgain = held != null && held.gameObject.activeSelf && Vector3.Distance(held.transform.position, walked) < 3f;
            GameRun.Tap(Key.F);
            GameRun.Frames(80);

            Assert.True(held != null, "nothing in hand to pocket");
            Assert.True(pocketed, "F did not pocket it");
            Assert.True(outAgain, "F did not take it out again");
            // Rewound means back more than halfway: after 6 units walked, the player must end
            // within 3 units of the start.
            Assert.True(Flat(_player.transform.position, start) < Flat(walked, start) / 2f, "no rewind: from " + walked + " to " + _player.transform.position + ", started " + start);
        }
    }
}
