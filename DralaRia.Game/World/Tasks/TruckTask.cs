/*
 * Builds a lorry with an open-backed bed and a ramp, stacks Task.Crates grabbable crates behind
 * it, and completes the task once every crate sits settled in the bed. Build runs once from Setup
 * and records each crate's body with its spawn point. FixedUpdate then does three things each
 * physics step: it counts the crates inside the bed, sends lost ones back to their spawn point,
 * and shows the count on a label over the cab. A rest timer grows only while all crates are
 * inside, none is held and none is moving, and Complete is called once the timer reaches
 * RestSeconds.
 */
using DralaRia.Game.Interaction;
using DralaRia.Game.PhysicsTools;
using UnityEngine;

namespace DralaRia.Game.World.Tasks
{
    /// <summary>A flatbed lorry — cab, glass, wheels with hub caps and mudguards, a striped
    /// bed with three sides and a ramp, tail lights, and crates stacked beside it to load.</summary>
    public sealed class TruckTask : WorldTaskDevice
    {
        /// <summary>
        /// Edge length of each crate cube; the crate body, gap lines, corner posts and collider are
        /// all sized from it.
        /// </summary>
        private const float Crate = 0.58f;
        // Bed floor in local space: the cargo check reads height above it.
        private const float BedFloor = 0.42f;
        // Interior half-extents of the bed.
        private const float BedX = 0.975f;
        private const float BedZ = 0.65f;
        /// <summary>
        /// The side and front walls are this tall and centred at y 0.67, so they span 0.42 to 0.92,
        /// starting flush with the floor top.
        /// </summary>
        private const float WallHeight = 0.5f;
        /// <summary>
        /// Seconds the full load must stay still before Complete is called; any disturbance sets
        /// the timer back to zero.
        /// </summary>
        private const float RestSeconds = 1.5f;

        private TextMesh _counter;
        /// <summary>
        /// One entry per crate, in build order: its body and the local spawn point that
        /// ReturnIfLost sends it back to.
        /// </summary>
        private readonly System.Collections.Generic.List<(Rigidbody body, Vector3 home)> _crates = new();
        /// <summary>
        /// Seconds for which the bed has held every crate at rest without a break.
        /// </summary>
        private float _restFor;
        /// <summary>
        /// Last count written to the label; starting at -1 makes the first FixedUpdate write the
        /// text even when the count is 0.
        /// </summary>
        private int _shown = -1;

        protected override void Build()
        {
            var red = Paint(Accent);
            var stripe = Paint(Color.Lerp(Accent, Color.white, 0.55f));
            var chrome = Paint(new Color(0.85f, 0.86f, 0.9f));
            var tyre = Paint(new Color(0.2f, 0.2f, 0.24f));
            var rubber = Paint(new Color(0.75f, 0.55f, 0.3f));

            var deck = Shapes.Group("Bed", transform).transform;
            // A floor centre of 0.36 plus half its 0.12 height puts the floor top at 0.42,
            // matching BedFloor, which InBed uses as its lower bound.
            Shapes.Solid(PrimitiveType.Cube, "Floor", deck, new Vector3(0f, 0.36f, 0f),
                new Vector3(2.15f, 0.12f, 1.5f), rubber);
            // Side walls centred at x ±1.025 set the side limit that InBed checks against.
            Shapes.Solid(PrimitiveType.Cube, "WallL", deck, new Vector3(-1.025f, 0.67f, 0f),
                new Vector3(0.1f, WallHeight, 1.5f), red);
            Shapes.Solid(PrimitiveType.Cube, "WallR", deck, new Vector3(1.025f, 0.67f, 0f),
                new Vector3(0.1f, WallHeight, 1.5f), red);
            // The front wall at z 0.7 sets InBed's z limit; the back has no wall, so crates can
            // come in over the ramp.
            Shapes.Solid(PrimitiveType.Cube, "WallFront", deck, new Vector3(0f, 0.67f, 0.7f),
                new Vector3(2.15f, WallHeight, 0.1f), red);

            // Tilts the ramp by atan(0.42 / 1.1), about 20.9 degrees, so over 1.1 units it falls
            // by the bed floor's height.
            var ramp = Quaternion.Euler(-Mathf.Atan2(BedFloor, 1.1f) * Mathf.Rad2Deg, 0f, 0f);
            Shapes.Solid(PrimitiveType.Cube, "Ramp", deck,
                new Vector3(0f, 0.18f, -1.2f), new Vector3(1.95f, 0.06f, 1.2f), tyre, ramp);

            // Cab, bevelled, with a glass back window.
            Shapes.Bevel("Cab", transform, new Vector3(0f, 0.95f, 1.4f),
                new Vector3(2.15f, 1.3f, 1.2f), 0.12f, red, true);
            Shapes.Visual(PrimitiveType.Cube, "Window", transform,
                new Vector3(0f, 1.25f, 0.79f), new Vector3(1.75f, 0.45f, 0.02f),
                Paint(new Color(0.7f, 0.88f, 1f), true));

            // Four wheels, each with a hub cap and a mudguard over it.
            foreach (int side in new[] { -1, 1 })
            {
                foreach (int end in new[] { 0, 1 })   // 0 rear, 1 front
                {
                    // The rear axle sits at z -0.35 under the bed and the front axle at z 1.45
                    // under the cab; side flips x so each pair mirrors.
                    var wheel = new Vector3(side * 1.115f, 0.3f, end == 0 ? -0.35f : 1.45f);
                    Shapes.Visual(PrimitiveType.Cylinder, "Wheel", transform, wheel,
                        new Vector3(0.62f, 0.12f, 0.62f), tyre, Quaternion.Euler(0f, 0f, 90f));
                    Shapes.Visual(PrimitiveType.Cylinder, "Hubcap", transform,
                        wheel + new Vector3(side * 0.12f, 0f, 0f), new Vector3(0.28f, 0.02f, 0.28f),
                        chrome, Quaternion.Euler(0f, 0f, 90f));
                    Shapes.Visual(PrimitiveType.Sphere, "Mudguard", transform,
                        wheel + new Vector3(side * -0.02f, 0.12f, 0f),
                        new Vector3(0.2f, BedFloor, 0.78f), red);
                }
            }

            // Roof, stripes, headlamps, mirrors, tail lights, grille and a chrome bumper.
            const float front = 2f;
            Shapes.Visual(PrimitiveType.Sphere, "Roof", transform,
                new Vector3(0f, 1.6f, 1.4f), new Vector3(2.05f, 0.3f, 1.15f), red);
            Shapes.Visual(PrimitiveType.Cube, "CabStripe", transform,
                new Vector3(0f, 0.75f, 1.4f), new Vector3(2.19f, 0.1f, 1.22f), stripe);
            foreach (int side in new[] { -1, 1 })
            {
                Shapes.Visual(PrimitiveType.Cube, "BedStripe", transform,
                    new Vector3(side * 1.08f, 0.72f, 0f), new Vector3(0.01f, 0.08f, 1.5f), stripe);
                Shapes.Visual(PrimitiveType.Sphere, "Lamp", transform,
                    new Vector3(side * 0.825f, 0.7f, front), new Vector3(0.22f, 0.22f, 0.1f),
                    Paint(new Color(1f, 0.95f, 0.7f), true));
                Shapes.Visual(PrimitiveType.Sphere, "Mirror", transform,
                    new Vector3(side * 1.195f, 1.3f, 0.95f), new Vector3(0.08f, 0.16f, 0.12f), chrome);
                Shapes.Visual(PrimitiveType.Sphere, "TailLight", transform,
                    new Vector3(side * 0.925f, 0.37f, -0.73f), new Vector3(0.12f, 0.08f, 0.04f),
                    Paint(new Color(1f, 0.25f, 0.2f), true));
            }
            Shapes.Visual(PrimitiveType.Cube, "Bumper", transform,
                new Vector3(0f, 0.4f, front + 0.04f), new Vector3(2.25f, 0.14f, 0.1f), chrome);
            Shapes.Visual(PrimitiveType.Cube, "Grille", transform,
                new Vector3(0f, 0.7f, front), new Vector3(0.6f, 0.25f, 0.02f), tyre);

            // Counter, crates to load, and a sign giving how many.
            _counter = Shapes.Label(string.Empty, transform, new Vector3(0f, 1.9f, 0.79f),
                0.35f, Color.white, font: Context.Fonts.Heavy);
            // The sign shows Task.Crates, the same number that sets how many crates Build makes
            // and how many must be loaded.
            Sign(new Vector3(-2.2f, 0f, 1.6f), 2.2f, Context.Text.Format("task.truck.sign", Task.Crates.ToString()), new Color(0.75f, 0.4f, 0.15f), 0.17f);

            var mats = new Material[]
            {
                Paint(new Color(0.85f, 0.65f, 0.35f)),
                Paint(new Color(0.55f, 0.38f, 0.2f)),
                Paint(new Color(0.3f, 0.2f, 0.12f))
            };
            // Four ground spots behind the lorry; the crates fill them in turn and then stack
            // upward.
            var stackHome = new[]
            {
                new Vector3(-2.3f, 0f, -2.9f), new Vector3(2.3f, 0f, -2.9f),
                new Vector3(-1.1f, 0f, -3.3f), new Vector3(1.1f, 0f, -3.3f)
            };
            for (var i = 0; i < Task.Crates; i++)
            {
                // The spot is i mod 4 and the layer is i / 4. Each layer sits 0.6 higher, starting
                // at 0.31, just over half of Crate, so crates start clear of the ground and of
                // each other. For i = 5: spot 1 at (2.3, 0, -2.9), layer 1, y = 0.91.
                var home = stackHome[i % stackHome.Length]
                    + Vector3.up * (0.31f + (i / stackHome.Length) * 0.6f);
                var box = Shapes.Group("Crate" + i, transform, home).transform;

                // Bevelled body with gap lines, corner posts and an arrow.
                Shapes.Bevel("Box", box, Vector3.zero, Vector3.one * Crate, 0.04f, mats[0]);
                foreach (int end in new[] { -1, 1 })
                {
                    Shapes.Visual(PrimitiveType.Cube, "Gap", box, new Vector3(0f, end * Crate / 6f, 0f),
                        new Vector3(Crate + 0.006f, 0.02f, Crate + 0.006f), mats[1]);
                }
                foreach (int x in new[] { -1, 1 })
                    foreach (int z in new[] { -1, 1 })
                        Shapes.Visual(PrimitiveType.Cube, "Corner", box, new Vector3(x * 0.26f, 0f, z * 0.26f),
                            new Vector3(0.08f, Crate + 0.01f, 0.08f), mats[1]);
                Shapes.Visual(PrimitiveType.Cube, "Arrow", box, new Vector3(0f, -0.04f, -Crate / 2f - 0.006f),
                    new Vector3(0.05f, 0.18f, 0.005f), mats[2]);
                Shapes.Visual(PrimitiveType.Cube, "ArrowHead", box, new Vector3(0f, 0.07f, -Crate / 2f - 0.006f),
                    new Vector3(0.12f, 0.12f, 0.005f), mats[2], Quaternion.Euler(0f, 0f, 45f));
                // MakeProp adds the collider, body and Grabbable to the crate group; the body is
                // stored with the crate's spawn point.
                _crates.Add((MakeProp(box.gameObject, Vector3.one * Crate, 2.5f, "task.crate"), home));
            }
        }

        private void FixedUpdate()
        {
            // The counter exists only after Build, so nothing is checked before Setup has run.
            if (_counter == null)
            {
                return;
            }
            var inside = 0;
            var resting = true;
            foreach (var item in _crates)
            {
                var body = item.body;
                var home = item.home;
                // A crate sent back this step counts neither as inside nor against rest.
                if (ReturnIfLost(body, home))
                {
                    continue;
                }
                // Held cargo is not at rest, and in flight does not count.
                if (Held(body))
                {
                    resting = false;
                    continue;
                }
                if (!InBed(body.position))
                {
                    continue;
                }
                inside++;
                // A squared speed above 0.04 means a speed over 0.2 units per second, so the crate
                // is still settling.
                if (PhysicsCompat.GetVelocity(body).sqrMagnitude > 0.04f)
                {
                    resting = false;
                }
            }
            // The label text is rebuilt only when the count changes.
            if (inside != _shown)
            {
                _shown = inside;
                _counter.text = Context.Text.Format("task.truck.count", inside.ToString(), Task.Crates.ToString());
            }
            // Loaded only counts once the crates have settled.
            _restFor = inside == Task.Crates && resting ? _restFor + Time.fixedDeltaTime : 0f;
            // At a 0.02 s fixed step this takes 75 straight steps with all crates in and still. If
            // Task.Crates is 0, the load condition holds at once and the task completes after
            // RestSeconds.
            if (_restFor >= RestSeconds)
            {
                // Complete ignores repeat calls, so staying loaded after this point has no further
                // effect.
                Complete();
            }
        }

        /// <summary>Inside the truck bed box, above the floor.</summary>
        private bool InBed(Vector3 position)
        {
            // Works in the lorry's local space, so the box follows the truck wherever it is placed
            // or turned.
            var local = transform.InverseTransformPoint(position);
            // The x and z limits are the wall centre lines, and y must be above the floor top; the
            // upper bound caps how high a crate may sit and still count.
            return Mathf.Abs(local.x) < 1.025f && Mathf.Abs(local.z) < 0.7f
                && local.y > BedFloor && local.y < 1.696f;
        }
    }
}
