using System.Collections.Generic;
using DralaRia.Game.Vehicles;
using DralaRia.Game.Work;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Builds the world's rideable vehicles on the shared vehicle components:
    /// the mounts (<see cref="Chariot"/>, <see cref="Camel"/>), the launch-pad
    /// rocket and the Adventure Park's prize flyers.
    /// </summary>
    public sealed partial class VehicleBuilder
    {
        /// <summary>Seat ids.</summary>
        public const string ChariotId = "object.chariot";
        public const string CamelId = "object.camel";
        public const string RocketId = "object.rocket";
        public const string PrizeRideId = "object.prize_ride";
        private Sea _sea;
        public const string ScooterId = "object.scooter";
        public const string CarId = "object.car";
        public const string CarKeyPrefix = "item.car_key.";
        public const string HorseId = "object.horse";
        public const string HelicopterId = "object.helicopter";
        public const string BoatId = "object.boat";
        private const float CarMass = 1100f;

        private readonly GreyboxPalette _palette;
        private readonly ArtLibrary _art;
        private readonly Sounds.SoundLibrary _sounds;
        private readonly Bootstrap.GameContext _context;
        private Work.JobDirector _jobs;

        /// <summary>Two horses and a chariot, built on the car physics.</summary>
        public void Chariot(Transform parent, Vector3 localPosition, float yaw)
        {
            // The chariot starts 0.05 above the requested position.
            GameObject cart = Shapes.Group("Chariot", parent, localPosition + Vector3.up * 0.05f, Quaternion.Euler(0f, yaw, 0f));
            Transform root = cart.transform;

            // The running gear hangs off the cart's rear axle rather than the
            // model's origin.
            Transform truck = Shapes.Group("Cart", root, new Vector3(0f, 0f, -CarTuning.Chariot.RearAxle), null).transform;
            PlacedModel placed = ModelKit.Place("era_chariot", truck, _palette);
            // Without the model the whole chariot group is destroyed and nothing rideable is left.
            if (placed == null) { Object.Destroy(cart); return; }
            AddBox(cart, new Vector3(0f, 0.85f, -1.4f), new Vector3(1.5f, 1.1f, 1.1f));
            AddBox(cart, new Vector3(0f, 1.05f, 0.5f), new Vector3(1.9f, 2.05f, 2.3f));

            // low centre of mass, so the chariot does not tip over
            Rigidbody body = cart.AddComponent<Rigidbody>();
            body.mass = 1000f;
            // The centre of mass sits 0.6 above the root, well below the 1.05 centre of the main
            // collider box.
            body.centerOfMass = new Vector3(0f, 0.6f, 0f);
            CarPhysics car = cart.AddComponent<CarPhysics>();
            car.Configure(CarTuning.Chariot);
            Sounds.VehicleSounds.Add(cart, _sounds, Sounds.VehicleVoice.Horse);
            // The chariot has only two wheels, both given the same false flag, with 0.5 passed as
            // the last value.
            cart.AddComponent<VehicleWheels>().Init(car, new[] { placed.Part("WheelL"), placed.Part("WheelR") }, new[] { false, false }, 0.5f);
            // two horses, one gait rig apiece
            (Color coat, Color mane)[] coats =
            {
                (new Color(0.95f, 0.93f, 0.88f), new Color(0.75f, 0.72f, 0.66f)),   // near: cream
                (new Color(0.45f, 0.28f, 0.17f), new Color(0.15f, 0.10f, 0.08f))    // off: bay
            };
            for (int i = 0; i < 2; i++)
            {
                // The near horse is at x -0.5 and the off horse at x 0.5, both 0.43 forward of the
                // root, and each gets its own gait.
                var horse = HorseModel(root, new Vector3(i == 0 ? -0.5f : 0.5f, 0f, 0.43f), coats[i].coat, coats[i].mane, false);
                cart.AddComponent<HorseGait>().Init(car, horse.legs, horse.body, horse.neck, horse.tail, false);
            }
            Transform seat = Shapes.Group("Driver", root, new Vector3(0f, 0.65f, -1.45f), null).transform;
            Seat mount = cart.AddComponent<Seat>();
            mount.Init(ChariotId, "prompt.ride_chariot", seat, new Vector3(1.4f, -0.6f, 0f), SeatPose.Standing, body, car, null);
            mount.CameraDistance = 9f;
            mount.HintKey = "toast.chariot_hint";
        }

        /// <summary>A camel with four animated legs, head and tail, and a rider's
        /// seat on its back.</summary>
        public void Camel(Transform parent, Vector3 localPosition, float yaw)
        {
            GameObject mount = Shapes.Group("Camel", parent, localPosition + Vector3.up * 0.05f, Quaternion.Euler(0f, yaw, 0f));
            Transform root = mount.transform;

            // Geometry comes whole from the model; the legs, head and tail get hubs
            // so the gait can swing them.
            Transform truck = Shapes.Group("Model", root, Vector3.zero, null).transform;
            PlacedModel placed = ModelKit.Place("era_camel", truck, _palette);
            // Without the model the whole camel group is destroyed, colliders and all.
            if (placed == null) { Object.Destroy(mount); return; }
            Transform[] legs = { Hub(placed.Part("Leg_FL"), truck), Hub(placed.Part("Leg_FR"), truck), Hub(placed.Part("Leg_RL"), truck), Hub(placed.Part("Leg_RR"), truck) };
            Transform head = Hub(placed.Part("Head"), truck);
            Transform tail = Hub(placed.Part("Tail"), truck);
            AddBox(mount, new Vector3(0f, 1.25f, 0.25f), new Vector3(0.9f, 2.5f, 2.6f));

            Rigidbody body = mount.AddComponent<Rigidbody>();
            body.mass = 500f;
            body.centerOfMass = new Vector3(0f, 0.6f, 0f);
            CarPhysics car = mount.AddComponent<CarPhysics>();
            car.Configure(CarTuning.Camel);
            // The gait is added only if every leg, the head and the tail were found. Otherwise the
            // camel can still be ridden but does not animate.
            if (System.Array.TrueForAll(legs, leg => leg != null) && head != null && tail != null)
            {
                mount.AddComponent<HorseGait>().Init(car, legs, truck, head, tail, true);
            }

            Transform seat = Shapes.Group("Rider", root, new Vector3(0f, 2.2f, -0.05f), null).transform;
            Seat saddle = mount.AddComponent<Seat>();
            saddle.Init(CamelId, "prompt.ride_camel", seat, new Vector3(1.3f, -2.1f, 0f), SeatPose.Standing, body, car, null);
            saddle.CameraDistance = 8f;
            saddle.HintKey = "toast.camel_hint";
        }

        /// <summary>A launch pad with its striped tower and a boardable rocket
        /// that carries a parachute for the way down.</summary>
        public void Rocket(Transform parent, Vector3 position, float yaw)
        {
            Transform pad = Shapes.Group("RocketPad", parent, position, Quaternion.Euler(0f, yaw, 0f)).transform;
            Material stone = _palette.Get(GreyboxPalette.Stone);
            // The cylinder primitive is 2 units tall, so a Y scale of 0.275 gives a slab 0.55 high
            // whose top is at 0.55. The rings and the rocket are placed on that height.
            Shapes.Solid(PrimitiveType.Cylinder, "Pad", pad, new Vector3(0f, 0.275f, 0f), new Vector3(5.6f, 0.275f, 5.6f), stone);
            // The ring sits 1 cm above the pad top, and the mark 0.5 cm above the ring. The mark's
            // narrower diameter, 3.2 against 3.6, leaves a 0.2 wide yellow band showing.
            Shapes.Visual(PrimitiveType.Cylinder, "Ring", pad, new Vector3(0f, 0.56f, 0f), new Vector3(3.6f, 0.01f, 3.6f), _palette.Get(new Color(0.95f, 0.75f, 0.2f)));
            Shapes.Visual(PrimitiveType.Cylinder, "Mark", pad, new Vector3(0f, 0.565f, 0f), new Vector3(3.2f, 0.01f, 3.2f), stone);

            // the service tower, striped red and white
            for (int i = 0; i < 6; i++)
            {
                Color stripe = i % 2 == 0 ? new Color(0.91f, 0.26f, 0.29f) : GreyboxPalette.White;
                // Each stripe is 1.5 tall and stacked at 1.5 steps, so they touch without gaps.
                // Stripe 0 is centred at 1.3 and spans 0.55 to 2.05, starting on the pad's top.
                // Six stripes reach 9.55.
                Shapes.Solid(PrimitiveType.Cube, "Tower", pad, new Vector3(-2.9f, 1.3f + i * 1.5f, 0f), new Vector3(0.6f, 1.5f, 0.6f), _palette.Get(stripe));
            }

            GameObject rocket = Shapes.Group("Rocket", pad, new Vector3(0f, 0.55f, 0f), null);
            Transform root = rocket.transform;
            PlacedModel placed = ModelKit.Place("era_rocket", root, _palette);
            // Without the model no rocket is built, but the pad and tower stay in place.
            if (placed == null) { Object.Destroy(rocket); return; }
            Transform flame = Hub(placed.Part("Flame"), root);
            Transform chute = Parachute(root);
            AddBox(rocket, new Vector3(0f, 4.6f, 0f), new Vector3(1.9f, 8f, 1.9f));

            Rigidbody body = rocket.AddComponent<Rigidbody>();
            body.mass = 5000f;
            RocketFlight flight = rocket.AddComponent<RocketFlight>();
            Transform cabin = Shapes.Group("Cabin", root, new Vector3(0f, 4.6f, 0f), null).transform;
            Seat seat = rocket.AddComponent<Seat>();
            // The rider is hidden inside the cabin. The exit point is 4 below and 2.8 in front of
            // the cabin, which is about pad level.
            seat.Init(RocketId, "prompt.rocket", cabin, new Vector3(0f, -4f, 2.8f), SeatPose.Hidden, body, flight, null);
            seat.CameraDistance = 24f;
            seat.HintKey = "toast.rocket_hint";
            // This comes after the seat exists, because the flight is handed that seat.
            flight.Init(_context, seat, flame, chute, _sounds);
        }

        /// <summary>The rocket's parachute: a canopy with its top and six lines
        /// running down to the nose.</summary>
        private Transform Parachute(Transform rocket)
        {
            Transform root = Shapes.Group("Parachute", rocket, new Vector3(0f, 8.6f, 0f), null).transform;
            Material canopy = _palette.Get(new Color(1f, 0.55f, 0.15f));
            Material white = _palette.Get(GreyboxPalette.White);
            Shapes.Visual(PrimitiveType.Sphere, "Canopy", root, new Vector3(0f, 5f, 0f), new Vector3(7f, 2.4f, 7f), canopy, null, true);
            Shapes.Visual(PrimitiveType.Cylinder, "Top", root, new Vector3(0f, 6.15f, 0f), new Vector3(2.6f, 0.08f, 2.6f), white);
            Material dark = _palette.Get(GreyboxPalette.Dark);
            for (int i = 0; i < 6; i++)
            {
                // Six lines spaced 60 degrees apart, each anchored on a ring of radius 3.3 at 4.6
                // above the root.
                float angle = i * 60f * Mathf.Deg2Rad;
                Vector3 anchor = new Vector3(Mathf.Cos(angle) * 3.3f, 4.6f, Mathf.Sin(angle) * 3.3f);
                // The cylinder primitive is 2 units tall, so a Y scale of half the anchor's length
                // gives a line exactly that long. Centring it at anchor / 2 and turning up onto
                // the anchor makes it run from the parachute root out to the canopy rim. For
                // example, anchor (3.3, 4.6, 0) has length about 5.66, which gives a Y scale of
                // about 2.83.
                Shapes.Visual(PrimitiveType.Cylinder, "Line", root, anchor / 2f, new Vector3(0.03f, anchor.magnitude / 2f, 0.03f), dark, Quaternion.FromToRotation(Vector3.up, anchor));
            }
            return root;
        }

        // ---- prize rides: the Adventure Park's flyers ------------------------
        //
        // Every flyer shares the same hover flight; a prize ride differs only in
        // its spec (tuning, hull, seat) and its model, tinted with a "paint" and a
        // lighter "paint_light" material.

        /// <summary>Whether a ride stand-in is one of the Adventure Park's flyers.</summary>
        public static bool IsFlyerRide(string standIn)
        {
            // These names must match the cases in Spec; a name outside both has no spec.
            return standIn == "sky_saucer" || standIn == "cloud_car" || standIn == "sky_board" || standIn == "rocket_pack";
        }

        /// <summary>Whether a flyer is one of the big ones.</summary>
        public static bool IsBigFlyer(string standIn)
        {
            return standIn == "sky_saucer" || standIn == "cloud_car";
        }

        /// <summary>
        /// Tells the flyers how high the sky is: the lowest point of the region
        /// and the range above it that they may use.
        /// </summary>
        public void SetSky(float lowestY, float range)
        {
            _skyFloor = lowestY;
            _skyRange = range;
        }

        /// <summary>One flyer: the shared hover flight with its own tuning.
        /// <paramref name="localPosition"/> is relative to <paramref name="parent"/>.</summary>
        private Transform Flyer(Transform parent, Vector3 localPosition, float yaw, string kind, Color color)
        {
            // The kind must be one of the four that Spec knows, because for any other kind Spec
            // returns null.
            FlyerSpec spec = Spec(kind);
            GameObject flyer = Shapes.Group("PrizeFlyer_" + kind, parent, localPosition + Vector3.up * 0.05f, Quaternion.Euler(0f, yaw, 0f));
            Transform root = flyer.transform;
            Transform wings = Shapes.Group("Lean", root, Vector3.zero, null).transform;
            Dictionary<string, Material> paints = new Dictionary<string, Material>
            {
                { "paint", _palette.Get(color) },
                { "paint_light", _palette.Get(Color.Lerp(color, Color.white, 0.5f)) }
            };
            PlacedModel placed = ModelKit.Place(RideModelId(kind), wings, _palette, paints);
            if (placed == null)
            {
                // No imported model for this flyer: a plain box stands in.
                Shapes.Visual(PrimitiveType.Cube, "Block", wings, new Vector3(0f, spec.ColliderY, 0f), spec.Collider, _palette.Get(color));
            }

            // the hull collider and the flight controller
            AddBox(flyer, new Vector3(0f, spec.ColliderY, 0f), spec.Collider);
            Rigidbody body = flyer.AddComponent<Rigidbody>();
            body.mass = spec.Mass;
            // The centre of mass sits at the hull collider's centre height.
            body.centerOfMass = new Vector3(0f, spec.ColliderY, 0f);
            var controller = flyer.AddComponent<HelicopterPhysics>();
            controller.Tune(spec.Tuning);
            // The sky floor and range are read once at build time, so SetSky has to run before the
            // flyers are built.
            controller.Init(_sounds, wings, null, null, null, null, null, null, null, null, null, _skyFloor, _skyRange);

            Transform driver = Shapes.Group("Pilot", root, spec.Sit, null).transform;
            var mount = flyer.AddComponent<Seat>();
            mount.Init(PrizeRideId, "prompt.ride." + kind, driver, spec.Exit, spec.Pose, body, controller, null);
            mount.CameraDistance = spec.Camera;
            mount.HintKey = "toast.flyer_hint." + kind;
            // This prompt is shown while the player is seated, since the flyer is left by landing.
            mount.HeldPromptKey = "prompt.land_to_leave";
            // This is called after the seat's Init, so the controller gets a seat that is already
            // set up.
            controller.UseSeat(mount);
            // crash handling
            flyer.AddComponent<FlyerCrash>().Init(_context, controller, mount, wings, _palette);

            // the model's moving parts (wheels, ring, wings, glow, flame, beam)
            // are wired to the tricks component
            FlyerTricks tricks = flyer.AddComponent<FlyerTricks>();
            tricks.Init(kind, controller, _palette, wings);
            // Without an imported model, the tricks component gets no wheels or parts to drive.
            if (placed != null)
            {
                tricks.Wheels(new[] { Hub(placed.Part("Wheel_FL"), wings), Hub(placed.Part("Wheel_FR"), wings), Hub(placed.Part("Wheel_RL"), wings), Hub(placed.Part("Wheel_RR"), wings) });
                tricks.Parts(Hub(placed.Part("Ring"), wings), Hub(placed.Part("Wings"), wings),
                    placed.Part("Glow"), placed.Part("Flame"), placed.Part("Beam"));
            }

            return root;
        }

        /// <summary>The spec of each flyer kind; null for an unknown kind.</summary>
        private static FlyerSpec Spec(string kind)
        {
            switch (kind)
            {
                case "sky_saucer":
                    return new FlyerSpec { Collider = new Vector3(3.2f, 0.9f, 3.2f), ColliderY = 1.05f, Mass = 600f, Sit = new Vector3(0f, 0.9f, 0f), Pose = SeatPose.Hidden, Exit = new Vector3(2.3f, -0.85f, 0f), Camera = 11f,
                        Tuning = new FlightTuning { SpoolUpSeconds = 1.2f, ClimbSpeed = 7f, CruiseSpeed = 15f, FastSpeed = 26f, TurnSpeed = 110f, Acceleration = 10f, MaxHeight = 80f, LoopSound = null, StartSound = null } };
                case "cloud_car":
                    return new FlyerSpec { Collider = new Vector3(1.75f, 1.2f, 3.4f), ColliderY = 0.8f, Mass = 900f, Sit = new Vector3(0.3f, 0.6f, -0.1f), Pose = SeatPose.Hidden, Exit = new Vector3(1.6f, -0.5f, 0f), Camera = 9f,
                        Tuning = new FlightTuning { SpoolUpSeconds = 1.5f, ClimbSpeed = 5f, CruiseSpeed = 16f, FastSpeed = 28f, TurnSpeed = 75f, MaxHeight = 60f, LoopSound = null, StartSound = null } };
                case "sky_board":
                    return new FlyerSpec { Collider = new Vector3(0.6f, 0.15f, 1.5f), ColliderY = 0.35f, Mass = 40f, Sit = new Vector3(0f, 0.44f, 0f), Pose = SeatPose.Standing, Exit = new Vector3(0.9f, 0.05f, 0f), Camera = 7f,
                        Tuning = new FlightTuning { SpoolUpSeconds = 0.6f, SpoolDownSeconds = 2f, ClimbSpeed = 4f, DescendSpeed = 4f, CruiseSpeed = 13f, FastSpeed = 22f, TurnSpeed = 120f, Acceleration = 12f, MaxHeight = 4f, LoopSound = null, StartSound = null } };
                case "rocket_pack":
                    return new FlyerSpec { Collider = new Vector3(0.6f, 0.7f, 0.35f), ColliderY = 1.15f, Mass = 60f, Sit = new Vector3(0f, 0.12f, 0f), Pose = SeatPose.Standing, Exit = new Vector3(0.9f, 0f, 0f), Camera = 8f,
                        Tuning = new FlightTuning { SpoolUpSeconds = 0.8f, SpoolDownSeconds = 2f, ClimbSpeed = 8f, DescendSpeed = 5f, CruiseSpeed = 12f, FastSpeed = 20f, TurnSpeed = 110f, Acceleration = 11f, MaxHeight = 60f, LoopSound = null, StartSound = null } };
                default: return null;
            }
        }

        /// <summary>The id of the model that stands in for a ride's primitive
        /// bodywork.</summary>
        public static string RideModelId(string standIn)
        {
            // For example, "sky_board" maps to "ride_sky_board".
            return "ride_" + standIn;
        }

        /// <summary>
        /// Swaps a ride's primitive bodywork for its imported <paramref name="standIn"/>
        /// model, tinted to <paramref name="color"/>. The physics already built on
        /// the ride are untouched; only what is drawn changes.
        /// </summary>
        private void UseRideModel(Transform ride, string standIn, Color color)
        {
            string id = RideModelId(standIn);
            if (ride == null || !ModelKit.Has(id)) return;

            // Capture the primitive renderers before placing, so the model's own
            // renderers stay visible when these are switched off.
            Renderer[] all = ride.GetComponentsInChildren<Renderer>(true);
            Dictionary<string, Material> paints = new Dictionary<string, Material>
            {
                { "paint", _palette.Get(color) },
                { "paint_light", _palette.Get(Color.Lerp(color, Color.white, 0.5f)) }
            };
            if (ModelKit.Place(id, ride, _palette, paints) == null) return;      // keep the graybox
            // Only renderers captured before the placement are switched off; the colliders,
            // rigidbody and other components are not touched.
            foreach (Renderer r in all) r.enabled = false;
        }
    }
}
