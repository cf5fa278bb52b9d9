/*
 * Builds rideable and decorative vehicle objects. PrizePart adds add-on geometry to an existing
 * ride, chosen by a "standIn/part" key. Triton assembles a physics craft whose visuals, headlamp
 * and wheel hubs sit under a "Lean" child, with collider, Rigidbody and Seat on the root. Scooter
 * and Horse each place a model or primitive fallback, then add a collider, Rigidbody, CarPhysics,
 * sounds and a Seat. HorseModel returns the pivots HorseGait animates. Triton passes whatever _sea
 * holds when it runs, so SetSea has to come first for the craft to get a sea.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DralaRia.Content;
using DralaRia.Dialogue;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Interaction;
using DralaRia.Game.Sounds;
using DralaRia.Game.Vehicles;
using DralaRia.Progression;

namespace DralaRia.Game.World
{
    public sealed partial class VehicleBuilder
    {
        /// <summary>
        /// Creates a "Part_"+part group under ride and fills it with primitives picked by the
        /// "standIn/part" key. Keys not matched here fall through to PrizePartMore; if that returns
        /// false the group is destroyed and null is returned, so callers must handle null. The
        /// color argument tints only the pieces that use it; the rest use fixed colors.
        /// </summary>
        public GameObject PrizePart(Transform ride, string standIn, string part, Color color)
        {
            var g = Shapes.Group("Part_" + part, ride);
            var t = g.transform;
            // These stay 0 for rides that are not cars, so any case that scales by len, width or
            // height then collapses its pieces toward the group origin.
            var len = 0f;
            var width = 0f;
            var height = 0f;
            if (IsCarRide(standIn))
            {
                // For car rides the group is placed at the top-centre of the car's own bounds.
                var carBounds = LocalBounds(ride, ride);
                // The Max guard avoids dividing by zero on a zero-scaled ride. Only x is read, so
                // a non-uniformly scaled ride gets the x factor on every axis.
                var scale = Mathf.Max(0.0001f, ride.lossyScale.x);
                t.localPosition = new Vector3(carBounds.center.x, carBounds.max.y, carBounds.center.z);
                // Dividing by the ride's scale cancels it, so part coordinates are in world units.
                // Bounds are multiplied back up for the same reason: with lossyScale.x 2 and
                // bounds depth 2.5, localScale becomes 0.5 and len 5.
                t.localScale = Vector3.one / scale;
                len = carBounds.size.z * scale;
                width = carBounds.size.x * scale;
                height = carBounds.size.y * scale;
            }
            var k = new Kit(t, _palette);
            var dark = GreyboxPalette.Dark;
            // The combined key picks the case. The same string is forwarded to PrizePartMore in
            // the default case.
            switch (standIn + "/" + part)
            {
                case "bike/basket":
                    k.Cube(new Color(0.8f, 0.6f, 0.32f), 0, 0.82f, 0.72f, 0.36f, 0.24f, 0.26f);
                    k.Cube(new Color(0.6f, 0.42f, 0.2f), 0, 0.95f, 0.72f, 0.38f, 0.03f, 0.28f);
                    break;
                case "bike_basket/bell":
                    k.Sphere(new Color(1f, 0.8f, 0.25f), 0.2f, 1.0f, 0.52f, 0.08f, 0.06f, 0.08f);
                    break;
                case "board/stickers":
                case "pedal_car/stickers":
                case "kart/stickers":
                {
                    var level = standIn == "board" ? 0.165f : 0.43f;
                    var colors = new[] { new Color(1f, 0.85f, 0.2f), new Color(0.3f, 0.75f, 1f), new Color(1f, 0.45f, 0.6f), new Color(0.5f, 0.9f, 0.4f) };
                    if (standIn == "board")
                    {
                        // Four board stickers step 0.2 along z from -0.3 to 0.3 and alternate x
                        // between -0.05 and +0.05 (even i left, odd i right), each with an extra
                        // 45 angle argument.
                        for (var i = 0; i < 4; i++)
                            k.Cube(colors[i], (i % 2 == 0 ? -1 : 1) * 0.05f, level, -0.3f + i * 0.2f, 0.08f, 0.005f, 0.08f, 0, 45f);
                    }
                    else
                    {
                        // side takes -1 then 1, mirroring a roundel, stripe and three stickers
                        // onto both flanks at fixed heights. The kart gets a dark stripe; the
                        // pedal car gets the third sticker color.
                        for (var side = -1; side <= 1; side += 2)
                        {
                            k.Cyl(Color.white, side * 0.405f, 0.3f, 0.05f, 0.22f, 0.005f, 0.22f, 0, 0, 90f);
                            k.Cube(standIn == "kart" ? dark : colors[2], side * 0.41f, 0.3f, 0.05f, 0.005f, 0.1f, 0.04f);
                            for (var i = 0; i < 3; i++)
                                k.Cube(colors[i], side * 0.403f, 0.24f, -0.55f + i * 0.12f, 0.005f, 0.05f, 0.08f);
                        }
                    }
                    break;
                }
                case "board/wheels":
                    // pair picks front or back at z ±0.36, side picks x ±0.115, giving four wheels
                    // in the requested color.
                    for (var pair = -1; pair <= 1; pair += 2)
                        for (var side = -1; side <= 1; side += 2)
                            k.Cyl(color, side * 0.115f, 0.06f, pair * 0.36f, 0.12f, 0.035f, 0.12f, 0, 0, 90f);
                    break;
                case "skates/light_wheels":
                    // f picks each skate at x ±0.14; each gets four wheels at z -0.12, -0.04,
                    // 0.04, 0.12. They use the same true-flagged palette variant as the roof and
                    // string lights.
                    for (var f = -1; f <= 1; f += 2)
                        for (var i = 0; i < 4; i++)
                            k.Cyl(_palette.Get(color, true), f * 0.14f, 0.04f, -0.12f + i * 0.08f, 0.075f, 0.025f, 0.075f, 0, 0, 90f);
                    break;
                case "kart/spoiler":
                    // Two dark uprights at x ±0.3, then a single wing across them tilted by -8.
                    for (var side = -1; side <= 1; side += 2)
                        k.Cube(dark, side * 0.3f, 0.6f, -0.72f, 0.04f, 0.3f, 0.06f);
                    k.Cube(color, 0, 0.76f, -0.75f, 0.9f, 0.04f, 0.24f, -8f);
                    break;
                case "sidecar/horn":
                    k.Cyl(new Color(1f, 0.8f, 0.25f), -0.28f, 1.06f, 0.75f, 0.05f, 0.08f, 0.05f, 90f);
                    k.Cyl(new Color(1f, 0.8f, 0.25f), -0.28f, 1.06f, 0.86f, 0.12f, 0.02f, 0.12f, 90f);
                    k.Sphere(dark, -0.28f, 1.06f, 0.62f, 0.09f, 0.09f, 0.09f);
                    break;
                case "boat/flag":
                    k.Cyl(GreyboxPalette.Wood, 0, 1.6f, 0.6f, 0.06f, 0.65f, 0.06f);
                    k.Cube(color, 0.25f, 2.05f, 0.6f, 0.5f, 0.32f, 0.02f);
                    break;
                case "boat/motor":
                    k.Cube(dark, 0, 1.15f, -1.4f, 0.32f, 0.36f, 0.3f);
                    k.Cube(color, 0, 1.32f, -1.4f, 0.34f, 0.04f, 0.32f);
                    k.Cube(GreyboxPalette.Stone, 0, 0.6f, -1.45f, 0.08f, 0.7f, 0.1f);
                    break;
                case "boat/oars":
                    for (var side = -1; side <= 1; side += 2)
                    {
                        k.Cyl(color, side * 0.3f, 1.02f, 0.1f, 0.04f, 0.9f, 0.04f, 90f);
                        k.Cube(color, side * 0.3f, 1.02f, 1.0f, 0.16f, 0.02f, 0.36f);
                    }
                    break;
                case "car_suv/roof_lights":
                    // A dark bar 15% of the car length forward and 70% of its width. Four lamps
                    // then span -0.27w to +0.27w in steps of 0.18w; with width 2 they sit at
                    // -0.54, -0.18, 0.18, 0.54. The +0.06 z offset puts them just in front of the
                    // bar.
                    k.Cube(dark, 0, 0.05f, len * 0.15f, width * 0.7f, 0.08f, 0.14f);
                    for (var i = 0; i < 4; i++)
                        k.Cube(_palette.Get(new Color(1f, 0.95f, 0.7f), true), -width * 0.27f + i * width * 0.18f, 0.13f, len * 0.15f + 0.06f, 0.14f, 0.12f, 0.04f);
                    break;
                case "car_taxi/light_string":
                {
                    var colors = new[] { new Color(1f, 0.3f, 0.3f), new Color(1f, 0.85f, 0.2f), new Color(0.3f, 0.9f, 0.4f), new Color(0.3f, 0.6f, 1f) };
                    // Seven bulbs per side at x ±0.42w, stepping 0.066len from -0.2len. With len 4
                    // they run from -0.8 to 0.784. Colors cycle through i % 4, so the fifth bulb
                    // repeats the first color.
                    for (var side = -1; side <= 1; side += 2)
                        for (var i = 0; i < 7; i++)
                            k.Sphere(_palette.Get(colors[i % colors.Length], true), side * width * 0.42f, 0.03f, -len * 0.2f + i * len * 0.066f, 0.07f, 0.07f, 0.07f);
                    break;
                }
                case "car_taxi/flag_uk":
                    k.Cyl(GreyboxPalette.Stone, -width * 0.3f, 0.25f, -len * 0.15f, 0.03f, 0.25f, 0.03f);
                    // The flag gets its own subgroup beside the pole top, so its layers are
                    // positioned relative to that point. Each later layer sits 0.004 further along
                    // z so overlapping faces do not share a plane.
                    var flag = new Kit(Shapes.Group("Flag", t, new Vector3(-width * 0.3f + 0.22f, 0.4f, -len * 0.15f)).transform, _palette);
                    flag.Cube(new Color(0.1f, 0.2f, 0.55f), 0, 0, 0, 0.4f, 0.24f, 0.01f);
                    flag.Cube(Color.white, 0, 0, 0.004f, 0.4f, 0.07f, 0.01f);
                    flag.Cube(Color.white, 0, 0, 0.004f, 0.08f, 0.24f, 0.01f);
                    flag.Cube(new Color(0.8f, 0.1f, 0.15f), 0, 0, 0.008f, 0.4f, 0.035f, 0.01f);
                    flag.Cube(new Color(0.8f, 0.1f, 0.15f), 0, 0, 0.008f, 0.04f, 0.24f, 0.01f);
                    break;
                default:
                    // Falling through here lets PrizePartMore handle further keys with the same
                    // kit and car sizes.
                    if (!PrizePartMore(k, standIn + "/" + part, color, len, width, height))
                    {
                        Object.Destroy(g);
                        return null;
                    }
                    break;
            }
            return g;
        }

        /// <summary>
        /// Exact string match; only "triton_car" counts.
        /// </summary>
        public static bool IsTritonRide(string standIn) => standIn == "triton_car";

        public void SetSea(Sea sea) => _sea = sea;
        /// <summary>
        /// Visuals, headlamp and wheel hubs go under the "Lean" child, which is handed to
        /// TritonPhysics. Body physics, collider and Seat stay on the root, which is lifted 0.05
        /// and turned by yaw.
        /// </summary>
        Transform Triton(Transform parent, Vector3 localPosition, float yaw, string kind, Color color)
        {
            var root = Shapes.Group("PrizeTriton_" + kind, parent, localPosition + Vector3.up * 0.05f, Quaternion.Euler(0f, yaw, 0f));
            var t = root.transform;
            var go = Shapes.Group("Lean", t);
            var lean = go.transform;
            // The swatch maps the "paint" and "paint_light" keys to the ride color and a 50% blend
            // toward white; pure red (1,0,0) gives (1,0.5,0.5).
            var swatch = new Dictionary<string, Material>();
            swatch.Add("paint", _palette.Get(color));
            swatch.Add("paint_light", _palette.Get(Color.Lerp(color, Color.white, 0.5f)));
            var model = ModelKit.Place(RideModelId(kind), lean, _palette, swatch);
            // Without a model a single colored block stands in. The box collider is added either
            // way, 0.1 shorter than the block.
            if (model == null)
                Shapes.Visual(PrimitiveType.Cube, "Block", lean, new Vector3(0, 0.75f, 0), new Vector3(1.8f, 0.9f, 4.0f), _palette.Get(color));
            AddBox(root, new Vector3(0, 0.75f, 0), new Vector3(1.8f, 0.9f, 3.9f));
            var body = root.AddComponent<Rigidbody>();
            body.mass = 1000f;
            body.centerOfMass = new Vector3(0, 0.5f, 0);
            var craft = root.AddComponent<TritonPhysics>();
            craft.Init(_sea, _skyRange, _sounds, lean);
            // The spot headlamp is created disabled and handed to craft.Parts in both branches, so
            // the craft receives it even without a model.
            var lamp = new GameObject("Headlamps").AddComponent<Light>();
            lamp.transform.SetParent(lean, false);
            lamp.transform.localPosition = new Vector3(0, 0.75f, 2.0f);
            lamp.transform.localRotation = Quaternion.Euler(12f, 0f, 0f);
            lamp.type = LightType.Spot;
            lamp.range = 30f;
            lamp.spotAngle = 60f;
            lamp.intensity = 3f;
            lamp.color = new Color(1f, 0.96f, 0.82f);
            lamp.shadows = LightShadows.None;
            lamp.enabled = false;
            if (model != null)
            {
                // Wheels are passed in front-left, front-right, rear-left, rear-right order, each
                // part run through Hub against lean. Wings and Prop follow; Lights is passed
                // unwrapped.
                var wheels = new[] { Hub(model.Part("Wheel_FL"), lean), Hub(model.Part("Wheel_FR"), lean), Hub(model.Part("Wheel_RL"), lean), Hub(model.Part("Wheel_RR"), lean) };
                craft.Parts(wheels, Hub(model.Part("Wings"), lean), Hub(model.Part("Prop"), lean), model.Part("Lights"), lamp);
            }
            else
                craft.Parts(null, null, null, null, lamp);
            // The driver anchor is on the root, not under Lean.
            var driver = Shapes.Group("Driver", t, new Vector3(0.3f, 0.6f, 0)).transform;
            var seat = root.AddComponent<Seat>();
            seat.Init(PrizeRideId, "prompt.ride." + kind, driver,
                new Vector3(1.7f, -0.5f, 0), SeatPose.Hidden, body, craft);
            seat.CameraDistance = 9f;
            seat.HintKey = "toast.triton_hint";
            // UseSeat runs only after seat.Init, so the craft is linked to an initialised seat.
            craft.UseSeat(seat);
            return t;
        }
        /// <summary>
        /// The sky values start at the float extremes, and _skyRange is what Triton passes to
        /// TritonPhysics.
        /// </summary>
        float _skyFloor = float.MinValue;
        float _skyRange = float.MaxValue;
        readonly List<(Transform, string, string, int, CarLock)> _keysToHide = new List<(Transform, string, string, int, CarLock)>();
        /// <summary>
        /// Fixed buffers of 16, allocated once per builder and reused.
        /// </summary>
        readonly RaycastHit[] _hits = new RaycastHit[16];
        readonly Collider[] _overlaps = new Collider[16];
        readonly List<LoopPath> _lanes = new List<LoopPath>();
        /// <summary>
        /// Sounds and context are optional and default to null; _sounds is passed on to
        /// VehicleSounds.Add and TritonPhysics.
        /// </summary>
        public VehicleBuilder(GreyboxPalette palette, ArtLibrary art, DralaRia.Game.Sounds.SoundLibrary sounds = null, GameContext context = null)
        {
            _palette = palette;
            _art = art;
            _sounds = sounds;
            _context = context;
        }

        /// <summary>
        /// The model or fallback is built first, then the collider, a 14 kg Rigidbody, Grabbable
        /// and CarPhysics with the scooter tuning. The Seat is added last, with the body and drive
        /// it steers.
        /// </summary>
        public void Scooter(Transform parent, Vector3 localPosition, float yaw)
        {
            var root = Shapes.Group("Scooter", parent, localPosition + Vector3.up * 0.05f, Quaternion.Euler(0f, yaw, 0f));
            var t = root.transform;
            var deck = _palette.Get(new Color(0.2f, 0.85f, 0.75f));
            var dark = _palette.Get(GreyboxPalette.Dark);
            var model = ModelKit.Place("scooter", t, _palette);
            // The root is raised 0.05, so lowering the model by 0.05 leaves it at the requested
            // height.
            if (model != null)
                model.Root.localPosition = Vector3.down * 0.05f;
            else
                BuildToyScooter(t, deck, dark);
            var collider = root.AddComponent<BoxCollider>();
            collider.center = new Vector3(0f, 0.17f, 0f);
            collider.size = new Vector3(0.5f, 0.34f, 1.5f);
            var body = root.AddComponent<Rigidbody>();
            body.mass = 14f;
            root.AddComponent<Grabbable>().Init("prop.scooter");
            var drive = root.AddComponent<CarPhysics>();
            drive.Configure(CarTuning.Scooter);
            VehicleSounds.Add(root, _sounds, VehicleVoice.Scooter);
            if (model != null)
                root.AddComponent<VehicleWheels>().Init(drive, new[] { model.Part("WheelF"), model.Part("WheelB") }, new[] { true, false }, 0.13f);
            var seat = Shapes.Group("Rider", t, new Vector3(0, 0.25f, 0.15f)).transform;
            root.AddComponent<Seat>().Init(ScooterId, "prompt.scooter", seat,
                new Vector3(0.8f, 0.1f, 0), SeatPose.Standing, body, drive);
        }

        /// <summary>
        /// Primitive fallback scooter. Its wheels share the model part names but are never handed
        /// to VehicleWheels.
        /// </summary>
        void BuildToyScooter(Transform scooter, Material deck, Material dark)
        {
            Shapes.Visual(PrimitiveType.Cube, "Deck", scooter, new Vector3(0, 0.20f, 0), new Vector3(0.45f, 0.10f, 1.3f), deck);
            Shapes.Visual(PrimitiveType.Cylinder, "WheelF", scooter, new Vector3(0, 0.13f, 0.6f), new Vector3(0.26f, 0.06f, 0.26f), dark, Quaternion.Euler(0, 0, 90));
            Shapes.Visual(PrimitiveType.Cylinder, "WheelB", scooter, new Vector3(0, 0.13f, -0.6f), new Vector3(0.26f, 0.06f, 0.26f), dark, Quaternion.Euler(0, 0, 90));
            Shapes.Visual(PrimitiveType.Cylinder, "Stem", scooter, new Vector3(0, 0.6f, 0.58f), new Vector3(0.08f, 0.38f, 0.08f), _palette.Get(GreyboxPalette.Stone));
            Shapes.Visual(PrimitiveType.Cylinder, "Bar", scooter, new Vector3(0, 0.98f, 0.56f), new Vector3(0.07f, 0.44f, 0.07f), dark, Quaternion.Euler(0, 0, 90));
            // One grip on each end of the bar at x ±0.38.
            for (var side = -1; side <= 1; side += 2)
                Shapes.Visual(
                    PrimitiveType.Cylinder,
                    "Grip",
                    scooter,
                    new Vector3(side * 0.38f, 0.98f, 0.56f),
                    new Vector3(0.09f, 0.08f, 0.09f),
                    _palette.Get(new Color(1f, 0.45f, 0.3f)),
                    Quaternion.Euler(0, 0, 90));
        }

        /// <summary>
        /// Builds a saddled horse through HorseModel. The tuple order (body, neck pivot, tail
        /// pivot, legs) is what HorseGait.Init takes. The 450 kg body has its centre of mass
        /// lowered to 0.5, and the tall box collider covers the head height.
        /// </summary>
        public void Horse(Transform parent, Vector3 localPosition, float yaw,
            Color coat, Color mane)
        {
            var root = Shapes.Group("Horse", parent, localPosition + Vector3.up * 0.05f, Quaternion.Euler(0f, yaw, 0f));
            var t = root.transform;
            var (model, head, tailPivot, legs) = HorseModel(t,
                Vector3.zero, coat, mane, true);
            var collider = root.AddComponent<BoxCollider>();
            collider.center = new Vector3(0f, 1.05f, 0.1f);
            collider.size = new Vector3(0.9f, 2.05f, 2.3f);
            var body = root.AddComponent<Rigidbody>();
            body.mass = 450f;
            body.centerOfMass = new Vector3(0f, 0.5f, 0f);
            var drive = root.AddComponent<CarPhysics>();
            drive.Configure(CarTuning.Horse);
            VehicleSounds.Add(root, _sounds, VehicleVoice.Horse);
            root.AddComponent<HorseGait>().Init(drive, legs, model, head, tailPivot, false);
            var seat = Shapes.Group("Rider", t, new Vector3(0f, 1.45f, -0.08f)).transform;
            root.AddComponent<Seat>().Init(HorseId, "prompt.ride_horse", seat,
                new Vector3(1.3f, -1.4f, 0), SeatPose.Standing, body, drive);
        }

        (Transform body, Transform neck, Transform tail, Transform[] legs) HorseModel(Transform horse, Vector3 at,
            Color coat, Color mane, bool saddle)
        {
            // Builds the horse from primitives and returns the model root, the head pivot, the
            // tail pivot and four leg hips. Moving the returned pivots moves every child piece
            // with them. saddle chooses between riding tack and a collar with a strap.
            var hide = _palette.Get(coat);
            var mane2 = _palette.Get(mane);
            var dark = _palette.Get(GreyboxPalette.Dark);
            var body = Shapes.Group("Model", horse, at).transform;
            Shapes.Visual(PrimitiveType.Capsule, "Body", body, new Vector3(0, 1.25f, 0), new Vector3(0.85f, 1.0f, 0.85f), hide, Quaternion.Euler(90, 0, 0), true);
            // Everything from the neck up sits on a pivot here so the horse
            // can nuzzle, nod, and lift its head as one piece.
            var pivot = Shapes.Group("HeadPivot", body, new Vector3(0, 1.5f, 0.75f)).transform;
            Shapes.Visual(PrimitiveType.Capsule, "Neck", pivot, new Vector3(0, 0.32f, 0.2f), new Vector3(0.4f, 0.42f, 0.4f), hide, Quaternion.Euler(35, 0, 0), true);
            Shapes.Visual(PrimitiveType.Capsule, "Head", pivot, new Vector3(0, 0.62f, 0.55f), new Vector3(0.32f, 0.36f, 0.34f), hide, Quaternion.Euler(100, 0, 0), true);
            Shapes.Visual(PrimitiveType.Sphere, "Muzzle", pivot, new Vector3(0, 0.55f, 0.86f), new Vector3(0.30f, 0.26f, 0.26f), _palette.Get(Color.Lerp(coat, Color.black, 0.25f)), null, true);
            Shapes.Visual(PrimitiveType.Cube, "Mane", pivot, new Vector3(0, 0.48f, 0.06f), new Vector3(0.1f, 0.62f, 0.26f), mane2, Quaternion.Euler(35, 0, 0));
            for (var side = -1; side <= 1; side += 2)
            {
                Shapes.Visual(PrimitiveType.Sphere, "Eye", pivot, new Vector3(side * 0.15f, 0.72f, 0.58f), Vector3.one * 0.08f, dark);
                Shapes.Visual(PrimitiveType.Capsule, "Ear", pivot, new Vector3(side * 0.09f, 0.86f, 0.40f), new Vector3(0.08f, 0.1f, 0.08f), hide, Quaternion.Euler(-10, 0, side * 12), true);
            }
            var tailPivot = Shapes.Group("TailPivot", body, new Vector3(0, 1.45f, -1.0f)).transform;
            Shapes.Visual(PrimitiveType.Capsule, "Tail", tailPivot, new Vector3(0, -0.3f, -0.12f), new Vector3(0.16f, 0.36f, 0.16f), mane2, Quaternion.Euler(-20, 0, 0), true);
            var legs = new Transform[4];
            // Even i is left (x -0.22) and odd is right; i below 2 is front (z 0.6). The legs
            // array is therefore front-left, front-right, back-left, back-right.
            for (var i = 0; i < 4; i++)
            {
                var x = i % 2 == 0 ? -0.22f : 0.22f;
                var z = i < 2 ? 0.6f : -0.62f;
                var hip = Shapes.Group(i < 2 ? "FrontLeg" : "BackLeg", body, new Vector3(x, 0.95f, z)).transform;
                // A cylinder of y scale 0.43 is 0.86 tall, so centring it at -0.43 runs it from
                // the hip down to -0.86, where the hoof sits.
                Shapes.Visual(PrimitiveType.Cylinder, "Leg", hip, new Vector3(0, -0.43f, 0), new Vector3(0.17f, 0.43f, 0.17f), hide);
                Shapes.Visual(PrimitiveType.Cube, "Hoof", hip, new Vector3(0, -0.86f, 0.02f), new Vector3(0.2f, 0.12f, 0.24f), dark);
                legs[i] = hip;
            }
            if (saddle)
            {
                var leather = _palette.Get(new Color(0.62f, 0.30f, 0.16f));
                Shapes.Visual(PrimitiveType.Cube, "Blanket", body, new Vector3(0, 1.66f, -0.05f), new Vector3(0.9f, 0.06f, 0.75f), _palette.Get(new Color(0.85f, 0.25f, 0.2f)));
                Shapes.Bevel("Saddle", body, new Vector3(0, 1.74f, -0.05f), new Vector3(0.55f, 0.14f, 0.6f), 0.05f, leather);
                Shapes.Visual(PrimitiveType.Cylinder, "Horn", body, new Vector3(0, 1.86f, 0.20f), new Vector3(0.08f, 0.08f, 0.08f), leather);
                for (var side = -1; side <= 1; side += 2)
                    Shapes.Visual(PrimitiveType.Cube, "Stirrup", body, new Vector3(side * 0.44f, 1.3f, -0.05f), new Vector3(0.04f, 0.5f, 0.1f), leather);
                Shapes.Visual(PrimitiveType.Cube, "Reins", body, new Vector3(0, 1.95f, 0.55f), new Vector3(0.5f, 0.03f, 0.8f), leather, Quaternion.Euler(-15, 0, 0));
            }
            else
            {
                var collar = _palette.Get(new Color(0.62f, 0.30f, 0.16f));
                Shapes.Visual(PrimitiveType.Cylinder, "Collar", body, new Vector3(0, 1.62f, 0.72f), new Vector3(0.62f, 0.06f, 0.62f), collar, Quaternion.Euler(60, 0, 0));
                Shapes.Visual(PrimitiveType.Cube, "Strap", body, new Vector3(0, 1.3f, 0.2f), new Vector3(0.9f, 0.08f, 0.08f), collar);
            }
            return (body, pivot, tailPivot, legs);
        }

        /// <summary>
        /// Builds the parked car and ignores what Parked returns.
        /// </summary>
        public void ParkedCar(Transform parent, string modelId, Vector3 position, float yaw, int index)
        {
            Parked(parent, modelId, position, yaw, index);
        }

        public void Taxi(Transform parent, Vector3 position, float yaw, int index)
        {
            // A job board is added only when Parked's second item is non-null. The first, third
            // and fourth items are passed along with it.
            var built = Parked(parent, "cars.taxi", position, yaw, index);
            if (built.Item2 != null)
                JobBoardFor(built.Item1, "taxi", built.Item2, built.Item3, built.Item4);
        }
    }
}
