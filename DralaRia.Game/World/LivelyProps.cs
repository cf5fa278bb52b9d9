/*
 * Builds playground props under a given parent: a swing set, a merry-go-round, beach balls, a
 * slide and strings of bunting. Each method assembles its prop from shapes placed in local
 * coordinates. Materials come from the shared palette, either as fixed colours or by indexing the
 * Festive table. Moving parts get a Rigidbody, and swings and the merry-go-round get a HingeJoint.
 * Bunting pennants are handed to the shared wind sway. The instance holds no state of its own
 * beyond the palette and wind it is given.
 */
using DralaRia.Game.Cameras;
using DralaRia.Game.Interaction;
using DralaRia.Game.Vehicles;
using UnityEngine;

namespace DralaRia.Game.World
{
    public sealed class LivelyProps
    {
        /// <summary>
        /// Six colours. BeachBall and Bunting pick from them with a modulo, so any non-negative
        /// number maps onto a colour. The other props use fixed indices.
        /// </summary>
        private static readonly Color[] Festive =
        {
            new Color(1f, 0.32f, 0.32f), new Color(1f, 0.78f, 0.15f),
            new Color(0.25f, 0.75f, 1f), new Color(0.4f, 0.88f, 0.4f),
            new Color(0.85f, 0.45f, 1f), new Color(1f, 0.55f, 0.2f)
        };
        /// <summary>
        /// Every swing seat is initialised with this id, so both seats of a set and all swing sets
        /// share it.
        /// </summary>
        public const string SwingId = "object.swing";

        private readonly GreyboxPalette _palette;
        private readonly WindSway _wind;

        public LivelyProps(GreyboxPalette palette, WindSway wind)
        {
            _palette = palette;
            _wind = wind;
        }

        /// <summary>
        /// A frame with two swings, each a seat hung on a limited hinge
        /// that can be grabbed or sat on.
        /// </summary>
        public void SwingSet(Transform parent, Vector3 position, float yaw)
        {
            var set = Shapes.Group("SwingSet", parent, position,
                Quaternion.Euler(0f, yaw, 0f)).transform;
            var frame = _palette.Get(new Color(0.95f, 0.35f, 0.3f));
            // There are four legs: leg picks the end at x = ±2.4 and side picks z = ±0.42. Each
            // leg tilts 16° about X toward the centre. Its half-height of 1.55 moves the top by
            // about sin 16° × 1.55 ≈ 0.43, so the tops meet near z = 0 under the bar.
            for (var leg = -1; leg <= 1; leg += 2)
            for (var side = -1; side <= 1; side += 2)
                Shapes.Solid(PrimitiveType.Cylinder, "Leg", set,
                    new Vector3(leg * 2.4f, 1.5f, side * 0.42f),
                    new Vector3(0.18f, 1.55f, 0.18f), frame,
                    Quaternion.Euler(side * -16f, 0f, 0f));
            // The bar is turned 90° about Z so it lies along X. A unit cylinder is two units tall,
            // so a y scale of 2.5 gives a bar 5 long, spanning x −2.5..2.5 just past the legs.
            Shapes.Solid(PrimitiveType.Cylinder, "Bar", set, new Vector3(0f, 3f, 0f),
                new Vector3(0.2f, 2.5f, 0.2f), _palette.Get(new Color(1f, 0.8f, 0.2f)),
                Quaternion.Euler(0f, 0f, 90f));
            var rope = _palette.Get(new Color(0.35f, 0.3f, 0.28f));
            for (var i = -1; i <= 1; i += 2)
            {
                // The group origin at y = 2.9 is the hinge point (anchor zero), and everything
                // below it swings together. With i = −1 and i = 1 the two swings sit at x = ±1.1.
                var swing = Shapes.Group("Swing", set,
                    new Vector3(i * 1.1f, 2.9f, 0f)).transform;
                for (var side = -1; side <= 1; side += 2)
                {
                    // Each rope is 2.2 long (a y scale of 1.1) and centred 1.1 below the pivot, so
                    // it runs from the pivot down to the seat level.
                    Shapes.Visual(PrimitiveType.Cylinder, "Rope", swing,
                        new Vector3(side * 0.32f, -1.1f, 0f),
                        new Vector3(0.05f, 1.1f, 0.05f), rope);
                }
                // (i + 1) / 2 + 2 maps i = −1 to Festive[2] and i = 1 to Festive[3], so the two
                // seats differ in colour.
                Shapes.Bevel("Seat", swing, new Vector3(0f, -2.25f, 0f),
                    new Vector3(0.85f, 0.1f, 0.45f), 0.03f,
                    _palette.Get(Festive[(i + 1) / 2 + 2]));
                // The body goes on the swing group rather than the seat, so ropes, seat and sit
                // point all move as one rigid piece about the hinge.
                var seatBody = swing.gameObject.AddComponent<Rigidbody>();
                seatBody.mass = 6f;
                seatBody.interpolation = RigidbodyInterpolation.Interpolate;
                PhysicsTools.PhysicsCompat.SetDamping(seatBody, 0.02f, 0.15f);
                // With no connectedBody, Unity anchors the joint to the world. The swing rotates
                // about its local X axis, swinging fore and aft along the set's Z, and the limits
                // stop it at ±80°.
                var pivot = swing.gameObject.AddComponent<HingeJoint>();
                pivot.axis = Vector3.right;
                pivot.anchor = Vector3.zero;
                pivot.useLimits = true;
                pivot.limits = new JointLimits { min = -80f, max = 80f, bounciness = 0.2f };
                swing.gameObject.AddComponent<Grabbable>().Init("prop.swing");
                var sitPoint = Shapes.Group("SitPoint", swing,
                    new Vector3(0f, -2.5f, 0f)).transform;
                // The seat gets the same Rigidbody and hinge through SwingPump. Because SitPoint
                // is a child of the swing, the rider's point moves with the swinging body.
                swing.gameObject.AddComponent<Seat>().Init(SwingId, "prompt.swing", sitPoint,
                    new Vector3(0f, 0.5f, 0.25f), SeatPose.Sitting, seatBody,
                    new SwingPump(seatBody, pivot));
            }
        }

        /// <summary>
        /// A low deck that turns freely on a vertical hinge.
        /// </summary>
        public void MerryGoRound(Transform parent, Vector3 position)
        {
            // Only the Platform child is given a Rigidbody below. The Base stays static beneath
            // the turning deck.
            var disc = Shapes.Group("MerryGoRound", parent, position).transform;
            Shapes.Solid(PrimitiveType.Cylinder, "Base", disc, new Vector3(0f, 0.12f, 0f),
                new Vector3(1.2f, 0.12f, 1.2f), _palette.Get(GreyboxPalette.Dark));
            var platform = Shapes.Group("Platform", disc, new Vector3(0f, 0.32f, 0f)).transform;
            Shapes.Solid(PrimitiveType.Cylinder, "Deck", platform, Vector3.zero,
                new Vector3(4.2f, 0.08f, 4.2f), _palette.Get(new Color(0.25f, 0.7f, 1f)));
            Shapes.Visual(PrimitiveType.Cylinder, "Ring", platform,
                new Vector3(0f, 0.09f, 0f), new Vector3(2.4f, 0.02f, 2.4f),
                _palette.Get(new Color(1f, 0.85f, 0.2f)));
            // Four handles sit at 90° steps on a 1.55 radius. For example, i = 1 gives angle π/2,
            // placing it at (0, 0, 1.55). Handle and knob share Festive[i], so the colours are
            // Festive[0] to Festive[3].
            for (var i = 0; i < 4; i++)
            {
                var angle = i * Mathf.PI / 2f;
                var relative = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * 1.55f;
                Shapes.Solid(PrimitiveType.Cylinder, "Handle", platform,
                    relative + Vector3.up * 0.55f, new Vector3(0.12f, 0.5f, 0.12f),
                    _palette.Get(Festive[i]));
                Shapes.Solid(PrimitiveType.Sphere, "Knob", platform,
                    relative + Vector3.up * 1.1f, Vector3.one * 0.24f, _palette.Get(Festive[i]));
            }
            Shapes.Solid(PrimitiveType.Cylinder, "Mast", platform, new Vector3(0f, 0.75f, 0f),
                new Vector3(0.18f, 0.75f, 0.18f), _palette.Get(GreyboxPalette.White));
            Shapes.Visual(PrimitiveType.Sphere, "Top", platform,
                new Vector3(0f, 1.6f, 0f), Vector3.one * 0.4f,
                _palette.Get(new Color(1f, 0.35f, 0.35f)));
            var body = platform.gameObject.AddComponent<Rigidbody>();
            body.mass = 70f;
            body.interpolation = RigidbodyInterpolation.Interpolate;
            PhysicsTools.PhysicsCompat.SetDamping(body, 0.05f, 0.12f);
            // This caps the spin at 3.4 rad/s, about 0.54 turns per second.
            body.maxAngularVelocity = 3.4f;
            // The hinge axis is up and there is no connectedBody or limits, so the platform spins
            // without end about a world anchor at its own origin.
            var pivot = platform.gameObject.AddComponent<HingeJoint>();
            pivot.axis = Vector3.up;
            pivot.anchor = Vector3.zero;
        }

        public void BeachBall(Transform parent, Vector3 position, int colour)
        {
            // The colour index wraps around, so colour 7 gives Festive[1].
            var ball = Shapes.Solid(PrimitiveType.Sphere, "BeachBall", parent, position,
                Vector3.one * 1.1f, _palette.Get(Festive[colour % Festive.Length]));
            Shapes.Visual(PrimitiveType.Cylinder, "Band", ball.transform, Vector3.zero,
                new Vector3(1.02f, 0.12f, 1.02f), _palette.Get(GreyboxPalette.White));
            var body = ball.AddComponent<Rigidbody>();
            body.mass = 0.6f;
            body.interpolation = RigidbodyInterpolation.Interpolate;
            PhysicsTools.PhysicsCompat.SetDamping(body, 0.25f, 0.4f);
            PhysicsTools.PhysicsCompat.SetSurface(ball.GetComponent<Collider>(), 0.4f, 0.85f, false, true);
            ball.AddComponent<Grabbable>().Init("prop.beach_ball");
        }

        /// <summary>
        /// A slide: up the ramp and steps, across the platform at the top,
        /// down the frictionless chute.
        /// </summary>
        public void Slide(Transform parent, Vector3 position, Quaternion rotation)
        {
            // A rise of 2.4 at 32° gives run = 2.4 / tan 32° ≈ 3.84 and length = 2.4 / sin 32° ≈
            // 4.53. Chute, rails, ramp and steps are all placed from these two values.
            const float rise = 2.4f;
            const float angle = 32f * Mathf.Deg2Rad;
            var run = rise / Mathf.Tan(angle);
            var length = rise / Mathf.Sin(angle);
            var slide = Shapes.Group("Slide", parent, position, rotation).transform;
            var frame = _palette.Get(Festive[2]);
            var chuteMaterial = _palette.Get(Festive[1]);
            Shapes.Solid(PrimitiveType.Cube, "Platform", slide,
                new Vector3(0f, rise - 0.1f, 0f), new Vector3(1.6f, 0.2f, 1.2f), frame);
            foreach (var x in new[] { -0.7f, 0.7f })
            foreach (var z in new[] { -0.5f, 0.5f })
                Shapes.Visual(PrimitiveType.Cylinder, "Leg", slide,
                    new Vector3(x, (rise - 0.2f) / 2f, z),
                    new Vector3(0.14f, (rise - 0.2f) / 2f, 0.14f), frame);

            // The centre is at z = 0.6 + run / 2 ≈ 2.52, where 0.6 is half the platform depth, so
            // the chute starts at the platform's far edge. Tilting +32° about X lowers its +Z end,
            // so it descends away from the platform.
            var chute = Shapes.Solid(PrimitiveType.Cube, "Chute", slide,
                new Vector3(0f, rise / 2f - 0.05f, 0.6f + run / 2f),
                new Vector3(1.2f, 0.12f, length), chuteMaterial,
                Quaternion.Euler(32f, 0f, 0f));
            PhysicsTools.PhysicsCompat.SetSurface(chute.GetComponent<Collider>(), 0f, 0f, true, false);
            chute.AddComponent<SlideSurface>();
            // Rails so you ride it down rather than off the side.
            foreach (var x in new[] { -0.62f, 0.62f })
                Shapes.Visual(PrimitiveType.Cube, "Rail", slide,
                    new Vector3(x, rise / 2f + 0.12f, 0.6f + run / 2f),
                    new Vector3(0.08f, 0.26f, length),
                    frame, Quaternion.Euler(32f, 0f, 0f));

            // The ramp is ordinary ground so climbing it feels normal.
            Shapes.Solid(PrimitiveType.Cube, "Ramp", slide,
                new Vector3(0f, rise / 2f - 0.05f, -0.6f - run / 2f),
                new Vector3(1f, 0.12f, length), frame,
                Quaternion.Euler(-32f, 0f, 0f));

            // Steps run for i = 1..7 with t = i / 8, so no step sits at the foot or top. Each step
            // lies on the ramp line; for example, t = 0.5 gives y ≈ 1.22 and z ≈ −2.52.
            const int steps = 8;
            var stepMaterial = _palette.Get(GreyboxPalette.White);
            for (var i = 1; i < steps; i++)
            {
                var t = (float)i / steps;
                Shapes.Visual(PrimitiveType.Cube, "Step", slide,
                    new Vector3(0f, rise * t + 0.02f, -0.6f - run * (1f - t)),
                    new Vector3(1.02f, 0.04f, 0.12f), stepMaterial,
                    Quaternion.Euler(-32f, 0f, 0f));
            }
        }

        /// <summary>
        /// A rope of flags hung between two points, tossed by the wind and hidden
        /// when the camera gets close.
        /// </summary>
        public void Bunting(Transform parent, Vector3 from, Vector3 to, int seed)
        {
            var cluster = Shapes.Group("Bunting", parent, Vector3.zero).transform;
            var hide = cluster.gameObject.AddComponent<NearCameraHide>();
            hide.Reach = 3f;
            hide.ClearsView = true;
            hide.Linked = true;
            var white = _palette.Get(GreyboxPalette.White);
            var span = Vector3.Distance(from, to);
            // The sag is 12% of the span, capped at 1.2: a span of 6 gives 0.72, and a span of 20
            // gives 1.2.
            var dip = Mathf.Min(1.2f, span * 0.12f);

            // Eight cylinders join consecutive sag points. The y scale is half the segment length
            // because a unit cylinder is two units tall. FromToRotation turns its Y axis along the
            // segment.
            const int links = 8;
            for (var i = 0; i < links; i++)
            {
                var a = Sag(from, to, dip, i / (float)links);
                var b = Sag(from, to, dip, (i + 1) / (float)links);
                var mid = (a + b) / 2f;
                Shapes.Visual(PrimitiveType.Cylinder, "Rope", cluster, mid,
                    new Vector3(0.03f, Vector3.Distance(a, b) / 2f, 0.03f), white,
                    Quaternion.FromToRotation(Vector3.up, b - a));
            }

            // Pennants are placed for i = 1..flags−1, so none sit at the ends. A span of 6 gives
            // round(6.67) = 7, which is 6 pennants, and any short span still gets one.
            var flags = Mathf.Max(2, Mathf.RoundToInt(span / 0.9f));
            // Crossing the rope direction with up gives a horizontal normal. LookRotation turns
            // each flag's forward onto it, so the flags face across the rope.
            var face = Quaternion.LookRotation(Vector3.Cross(to - from, Vector3.up).normalized);
            for (var i = 1; i < flags; i++)
            {
                var hanging = Shapes.Group("Flag", cluster,
                    Sag(from, to, dip, i / (float)flags), face).transform;
                var pennant = new GameObject("Pennant");
                pennant.transform.SetParent(hanging, false);
                pennant.AddComponent<MeshFilter>().sharedMesh = LowPoly.Pennant();
                pennant.AddComponent<MeshRenderer>().sharedMaterial =
                    _palette.Get(Festive[(i + seed) % Festive.Length]);
                _wind.Add(pennant.transform, 14f, 3.2f);
            }
        }

        /// <summary>
        /// 4t(1 − t) is 0 at both ends and 1 at t = 0.5, so the ends stay on from and to and the
        /// midpoint drops by exactly sag. For example, t = 0.25 drops by 0.75 × sag.
        /// </summary>
        private static Vector3 Sag(Vector3 from, Vector3 to, float sag, float t)
        {
            return Vector3.Lerp(from, to, t) + Vector3.down * (sag * 4f * t * (1f - t));
        }
    }
}
