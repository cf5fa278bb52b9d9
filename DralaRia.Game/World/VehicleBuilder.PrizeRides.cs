/*
 * Builds prize rides from a kind string and places them under a parent at a local position and
 * yaw. PrizeRide picks the builder. Car kinds get a fitted model with a rigidbody, CarPhysics,
 * engine sounds and a Seat. Small wheeled kinds are assembled from Kit primitives and given
 * scooter tuning adjusted per kind. Water and air kinds get a display hull on a trailer. Every
 * ride that can be driven follows the same order: collider or shell, then Rigidbody, then
 * CarPhysics configured, then sounds, then a Seat initialised with that rigidbody and physics.
 */
using DralaRia.Game.Sounds;
using DralaRia.Game.Vehicles;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// The prize rides: cars built from a fitted car model, small rides and
    /// boats on their trailers built from primitives and made colour through
    /// a <see cref="GreyboxPalette"/>.
    ///
    /// The rides themselves are the same <see cref="DralaRia.Game.Vehicles.Seat"/> the school bus uses.
    /// </summary>
    public sealed partial class VehicleBuilder
    {
        // ---- What counts as a car --------------------------------------

        /// <summary>
        /// Whether a prize ride is a car: then it is built from a fitted car
        /// model with car tuning and a car's engine voice.
        /// </summary>
        public static bool IsCarRide(string standIn)
            => standIn == "car_suv" || standIn == "car_taxi" || standIn == "car_van"
               || standIn == "car_sedan" || standIn == "car_sports" || standIn == "car_delivery";

        /// <summary>
        /// Kinds are matched by exact, case-sensitive string comparison; anything not in this list
        /// is decided by IsWaterRideChapter4.
        /// </summary>
        public static bool IsWaterRide(string standIn) => standIn == "boat" ||
            standIn == "kayak" || standIn == "canoe" || standIn == "steamboat" || standIn == "jet_ski" ||
            standIn == "felucca" || standIn == "caravel" || standIn == "pedal_boat" || standIn == "surfboard" ||
            standIn == "sailboat" || standIn == "submarine" || standIn == "bathyscaphe" ||
            IsWaterRideChapter4(standIn);
        /// <summary>
        /// Same pattern as the water list: three fixed kinds, then IsAirRideChapter4 for the rest.
        /// </summary>
        public static bool IsAirRide(string standIn) => standIn == "hang_glider" || standIn == "paraglider" ||
            standIn == "rocket" || IsAirRideChapter4(standIn);

        /// <summary>
        /// The discard arm makes "car_van" and any unmatched string both map to "cars.van", so this
        /// never returns null. For example "car_sports" gives "cars.hatchback-sports".
        /// </summary>
        private static string CarArt(string standIn) => standIn switch
        {
            "car_suv" => "cars.suv", "car_taxi" => "cars.taxi",
            "car_sedan" => "cars.sedan", "car_sports" => "cars.hatchback-sports",
            "car_delivery" => "cars.delivery", _ => "cars.van",
        };

        /// <summary>
        /// The tests run in a fixed order, and the first one that matches wins. Any kind that no
        /// test claims, including an unknown string, falls through to SmallRide. For example
        /// "submarine" is a water ride, so it goes to BoatOnTrailer and is then scaled by 1.4.
        /// </summary>
        public Transform PrizeRide(Transform parent, Vector3 localPosition, float yaw, string standIn, Color color)
        {
            // Cars, Triton rides and flyers return straight away, so they skip both DisplayScale
            // and UseRideModel below.
            if (IsCarRide(standIn))
                return PrizeCar(parent, localPosition, yaw, CarArt(standIn));
            if (IsTritonRide(standIn)) return Triton(parent, localPosition, yaw, standIn, color);
            if (IsFlyerRide(standIn)) return Flyer(parent, localPosition, yaw, standIn, color);
            var ride = standIn == "airship" ? Airship(parent, localPosition, yaw, color)
                : IsWaterRide(standIn) || IsAirRide(standIn) ? BoatOnTrailer(parent, localPosition, yaw, standIn, color)
                : IsShowRide(standIn) ? MachineOnPlinth(parent, localPosition, yaw, standIn, color)
                : SmallRide(parent, localPosition, yaw, standIn, color);
            // The scale is applied uniformly to the root after building. Every primitive and the
            // SmallRide BoxCollider under it grow together; "balloon", for example, becomes 1.35
            // times larger on each axis.
            if (ride != null) ride.localScale = Vector3.one * DisplayScale(standIn);
            // Runs after scaling and is handed the same kind and colour the builder used.
            UseRideModel(ride, standIn, color);
            return ride;
        }
        /// <summary>Some displayed machines read too small as plain pads.</summary>
        private static float DisplayScale(string standIn) => standIn switch
        {
            "helicopter" or "submarine" => 1.4f,
            "balloon" => 1.35f,
            "glider" or "light_plane" or "seaplane" or "biplane" => 1.2f,
            _ => 1f,
        };

        // ---- The car: real wheels, real road ---------------------------

        private Transform PrizeCar(Transform parent, Vector3 localPosition, float yaw, string artId)
        {
            // One fitted shell does mesh, body collider, wheels, suspension and
            // layout together. Dress() after the physics is on it, since the
            // suspension reads the rigidbody.
            var shell = SpawnCar(artId, parent, localPosition, yaw, "PrizeCar");
            // With no shell nothing else is added, and the caller receives null.
            if (shell == null) return null;
            var go = shell.Root.gameObject;

            var body = go.AddComponent<Rigidbody>();
            body.mass = CarMass;
            var physics = go.AddComponent<CarPhysics>();
            physics.Configure(CarTuning.Car(shell.WorldSize.z)); // the wheelbase measured off the model
            VehicleSounds.Add(go, _sounds, VehicleVoice.Car);
            Dress(shell, physics);

            // The driving seat sits just outside the driver's door on the
            // model's own cabin, not on some fixed offset, so it stays outside
            // whatever body it is dressed in.
            var local = shell.LocalSize; // before the seat parents anything
            // LocalSize is the model's unscaled size, so door offsets multiply by s to reach the
            // shell's scaled units.
            float s = shell.Scale;
            // The driver pad sits a quarter of the unscaled model height above the root.
            var driverPad = Shapes.Group("Driver", shell.Root, new Vector3(0f, local.y * 0.25f, 0f)).transform;
            var seat = go.AddComponent<Seat>();
            // x is half the scaled width plus 0.7 to the left (negative x). The y term takes back
            // the pad's raised height, scaled by s, then adds 0.1. Example: local.x 2, local.y
            // 1.6, s 1.5 gives x = -(1.5 + 0.7) = -2.2 and y = 0.1 - 0.6 = -0.5.
            var door = new Vector3(-(local.x * s / 2f + 0.7f), 0.1f - local.y * 0.25f * s, 0f);
            // The body and physics passed here must already exist, which is why the Seat is added
            // last.
            seat.Init(CarId, "prompt.drive", driverPad, door,
                SeatPose.Hidden, body, physics);
            return shell.Root;
        }

        // ---- Small rides: the same machinery as the bus ----------------

        private Transform SmallRide(Transform parent, Vector3 localPosition, float yaw, string kind, Color color)
        {
            // The group is lifted 0.05 and turned only about the vertical axis by yaw.
            var go = Shapes.Group($"PrizeRide_{kind}", parent, localPosition + Vector3.up * 0.05f,
                Quaternion.Euler(0f, yaw, 0f));
            var root = go.transform;
            // Every Cube, Cyl and Sphere call in the switch below goes through this Kit, which was
            // built from root and the palette.
            var k = new Kit(root, _palette);
            var dark = GreyboxPalette.Dark;

            // openFrame kinds later get HopSpeed 0 and a sitting pose; "carriage" is in the list
            // but "roman_cart" is not, so the Roman cart rider stands.
            bool openFrame = kind == "kart" || kind == "pedal_car" || kind == "hover" || kind == "carriage" || kind == "quad";
            // ownBehaviour kinds get a top speed of 12 and the car voice instead of the scooter
            // voice; "quad" and "hover" are in both lists.
            bool ownBehaviour = kind == "moto" || kind == "sidecar" || kind == "quad" || kind == "hover";

            // Per kind: the body, the rider pad (local position), its mass.
            Vector3 seat, body;
            float mass;
            // Every case assigns seat, body and mass before its break. C# requires this, because
            // all three are read after the switch.
            switch (kind)
            {
                case "bike":
                case "bike_basket":
                    // Two whole wheels.
                    for (int i = -1; i <= 1; i += 2) BikeWheel(k, 0f, i * 0.52f, 0.64f);
                    k.Cube(color, 0f, 0.55f, 0f, 0.05f, 0.05f, 0.9f, -12f);
                    k.Cube(color, 0f, 0.5f, -0.25f, 0.05f, 0.45f, 0.05f, 20f);
                    k.Cube(color, 0f, 0.62f, 0.45f, 0.05f, 0.6f, 0.05f, -15f);
                    k.Cube(dark, 0f, 0.95f, 0.52f, 0.56f, 0.04f, 0.04f, 0f);    // handlebar
                    k.Cube(dark, 0f, 0.8f, -0.32f, 0.16f, 0.05f, 0.24f, 0f);    // saddle
                    if (kind == "bike_basket")
                        k.Cube(new Color(0.8f, 0.6f, 0.32f), 0f, 0.82f, 0.72f, 0.36f, 0.24f, 0.26f);
                    // seat is the rider pad's local position and body is the BoxCollider size set
                    // after the switch; the bike's 0.5 by 0.7 by 1.7 gives a collider centred 0.35
                    // up.
                    seat = new Vector3(0f, 0.3f, 0.05f); body = new Vector3(0.5f, 0.7f, 1.7f);
                    mass = 16f;
                    break;
                case "tandem":
                    // Wheels sit at plus and minus 0.9 instead of the bike's 0.52, matching the
                    // longer 2.5 body; the wheelbase is raised to 1.8 after the switch.
                    for (int i = -1; i <= 1; i += 2) BikeWheel(k, 0f, i * 0.9f, 0.64f);
                    k.Cube(color, 0f, 0.55f, 0f, 0.05f, 0.05f, 1.7f, -4f);
                    for (int i = -1; i <= 1; i += 2)
                    {
                        // The loop runs twice: seat tubes land at z -0.45 and 0.25, saddles at
                        // -0.55 and 0.15, and bars at -0.1 and 0.6.
                        k.Cube(color, 0f, 0.55f, i * 0.35f - 0.1f, 0.05f, 0.45f, 0.05f, 15f);
                        k.Cube(dark, 0f, 0.8f, i * 0.35f - 0.2f, 0.16f, 0.05f, 0.24f);
                        k.Cube(dark, 0f, 0.95f, i * 0.35f + 0.25f, 0.46f, 0.04f, 0.04f);
                    }
                    k.Cube(color, 0f, 0.62f, 0.82f, 0.05f, 0.6f, 0.05f, -15f);
                    seat = new Vector3(0f, 0.3f, 0.35f); body = new Vector3(0.5f, 0.7f, 2.5f);
                    mass = 24f;
                    break;
                case "trike":
                    // One front wheel on the centreline, then a rear pair at x plus and minus
                    // 0.42, which is why this body is 1 wide.
                    BikeWheel(k, 0f, 0.62f, 0.56f, 0.06f);
                    for (int i = -1; i <= 1; i += 2) BikeWheel(k, i * 0.42f, -0.45f, 0.5f, 0.06f);
                    k.Cube(color, 0f, 0.5f, 0.15f, 0.06f, 0.06f, 0.9f, -8f);
                    k.Cube(color, 0f, 0.62f, 0.55f, 0.05f, 0.55f, 0.05f, -15f);
                    k.Cube(dark, 0f, 0.92f, 0.62f, 0.56f, 0.04f, 0.04f, 0f);
                    k.Cube(dark, 0f, 0.78f, -0.05f, 0.16f, 0.05f, 0.24f, 0f);
                    k.Cube(color, 0f, 0.62f, -0.5f, 0.8f, 0.42f, 0.55f, 0f);    // delivery box
                    k.Cube(GreyboxPalette.White, 0f, 0.62f, -0.776f, 0.4f, 0.2f, 0.01f, 0f);
                    seat = new Vector3(0f, 0.3f, 0.15f); body = new Vector3(1f, 0.85f, 1.7f);
                    mass = 26f;
                    break;
                case "e_scooter":
                    k.Cube(dark, 0f, 0.12f, 0f, 0.18f, 0.05f, 0.85f, 0f);       // deck
                    k.Cube(color, 0f, 0.15f, 0f, 0.16f, 0.02f, 0.8f, 0f);
                    for (int i = -1; i <= 1; i += 2) k.Cyl(dark, 0f, 0.1f, i * 0.45f, 0.2f, 0.03f, 0.2f, 0f, 0f, 90f);
                    k.Cube(color, 0f, 0.55f, 0.42f, 0.05f, 0.85f, 0.05f, -8f);
                    k.Cube(dark, 0f, 0.98f, 0.48f, 0.5f, 0.04f, 0.04f, 0f);      // T-bar
                    k.Cube(_palette.Get(new Color(0.4f, 1f, 0.6f), true), 0f, 0.8f, 0.47f,
                        0.08f, 0.08f, 0.02f);  // the battery gauge - the part you watch
                    seat = new Vector3(0f, 0.17f, 0f); body = new Vector3(0.36f, 0.4f, 1f);
                    mass = 12f;
                    break;
                case "balance_rider":
                    for (int i = -1; i <= 1; i += 2) k.Cyl(dark, i * 0.32f, 0.24f, 0f, 0.48f, 0.06f, 0.48f, 0f, 0f, 90f);
                    k.Cube(color, 0f, 0.2f, 0f, 0.56f, 0.06f, 0.36f, 0f);        // frame
                    k.Cube(color, 0f, 0.65f, 0.12f, 0.06f, 0.9f, 0.06f, -6f);    // steer post
                    k.Cube(dark, 0f, 1.1f, 0.16f, 0.5f, 0.05f, 0.05f, 0f);
                    seat = new Vector3(0f, 0.23f, 0f); body = new Vector3(0.8f, 0.5f, 0.5f);
                    mass = 18f;
                    break;
                // Hover is both openFrame and ownBehaviour, so it gets a sitting pose, no hop, top
                // speed 12 and the car voice.
                case "hover":
                    k.Cube(dark, 0f, 0.15f, 0f, 1.1f, 0.25f, 1.7f, 0f);          // skirt
                    k.Sphere(dark, 0f, 0.16f, 0.8f, 1.1f, 0.25f, 0.4f);
                    k.Cube(color, 0f, 0.36f, 0.05f, 0.95f, 0.2f, 1.5f, 0f);      // deck
                    k.Cube(GreyboxPalette.White, 0f, 0.48f, -0.25f, 0.5f, 0.06f, 0.5f, 0f);
                    k.Cyl(dark, 0f, 0.85f, -0.72f, 0.8f, 0.04f, 0.8f, 90f);      // fan ring
                    k.Cyl(GreyboxPalette.Stone, 0f, 0.85f, -0.7f, 0.12f, 0.06f, 0.12f, 90f);
                    for (int i = 0; i < 3; i++) k.Cube(GreyboxPalette.Stone, 0f, 0.85f, -0.69f,
                        0.7f, 0.08f, 0.01f, 0f, 0f, i * 60f);
                    seat = new Vector3(0f, 0.38f, -0.1f); body = new Vector3(1.15f, 0.6f, 1.9f);
                    mass = 45f;
                    break;
                case "quad":
                    // The outer loop variable is k2 because k already names the Kit; the four
                    // wheels land at x plus and minus 0.48 and z plus and minus 0.5.
                    for (int k2 = -1; k2 <= 1; k2 += 2)
                        for (int j = -1; j <= 1; j += 2)
                            k.Cyl(dark, j * 0.48f, 0.24f, k2 * 0.5f, 0.48f, 0.12f, 0.48f, 0f, 0f, 90f);
                    k.Cube(color, 0f, 0.48f, 0f, 0.7f, 0.22f, 1.35f, 0f);        // chassis
                    for (int j = -1; j <= 1; j += 2)
                        k.Cube(color, 0f, 0.55f, j * 0.55f, 1.2f, 0.06f, 0.4f, 0f); // sidepipes
                    k.Cube(dark, 0f, 0.65f, -0.15f, 0.4f, 0.12f, 0.6f, 0f);      // engine block
                    k.Cube(color, 0f, 0.75f, 0.42f, 0.06f, 0.4f, 0.06f, -20f);   // steering column
                    k.Cube(dark, 0f, 0.95f, 0.48f, 0.7f, 0.05f, 0.05f, 0f);      // steering wheel
                    seat = new Vector3(0f, 0.55f, -0.1f); body = new Vector3(1.3f, 0.8f, 1.6f);
                    mass = 60f;
                    break;
                // Moto and sidecar share the bike, and the sidecar adds its pod at x 0.7 and its
                // wheel at x 1.0. The collider grows from 0.55 to 1.6 wide and stays centred on x
                // 0; mass goes from 50 to 70.
                case "moto":
                case "sidecar":
                    for (int i = -1; i <= 1; i += 2) BikeWheel(k, 0f, i * 0.62f, 0.6f, 0.1f);
                    k.Cube(color, 0f, 0.6f, 0.05f, 0.24f, 0.26f, 0.9f, -6f);     // tank
                    k.Cube(dark, 0f, 0.82f, -0.25f, 0.24f, 0.08f, 0.5f, 0f);     // seat
                    k.Cube(GreyboxPalette.Stone, 0f, 0.4f, 0f, 0.2f, 0.22f, 0.3f, 0f); // engine
                    k.Cube(color, 0f, 0.82f, 0.6f, 0.06f, 0.5f, 0.06f, -20f);    // fork
                    k.Cube(dark, 0f, 1.04f, 0.65f, 0.62f, 0.05f, 0.05f, 0f);     // bars
                    k.Cyl(_palette.Get(new Color(1f, 0.95f, 0.7f), true), 0f, 0.85f, 0.72f, 0.14f, 0.03f, 0.14f, 90f);
                    if (kind == "sidecar")
                    {
                        k.Cube(color, 0.7f, 0.5f, 0.05f, 0.55f, 0.35f, 1.1f, 0f); // pod
                        k.Sphere(color, 0.7f, 0.5f, 0.55f, 0.55f, 0.35f, 0.4f);
                        k.Cube(dark, 0.7f, 0.62f, -0.15f, 0.4f, 0.12f, 0.4f, 0f);
                        k.Cyl(dark, 1f, 0.24f, 0.05f, 0.48f, 0.06f, 0.48f, 0f, 0f, 90f);  // sidecar wheel
                        k.Cube(GreyboxPalette.Stone, 0.4f, 0.3f, 0.05f, 0.5f, 0.05f, 0.05f, 0f); // support
                    }
                    seat = new Vector3(0f, 0.4f, -0.1f);
                    body = kind == "sidecar" ? new Vector3(1.6f, 0.9f, 1.9f) : new Vector3(0.55f, 0.9f, 1.9f);
                    mass = kind == "sidecar" ? 70f : 50f;
                    break;
                // t picks front or back at z plus and minus 0.36 and i picks left or right at x
                // plus and minus 0.11, giving four wheels.
                case "board":
                    k.Cube(color, 0f, 0.14f, 0f, 0.3f, 0.04f, 1f, 0f);
                    for (int t = -1; t <= 1; t += 2)
                        for (int i = -1; i <= 1; i += 2)
                            k.Cyl(new Color(1f, 0.85f, 0.3f), i * 0.11f, 0.06f, t * 0.36f, 0.1f, 0.03f, 0.1f, 0f, 0f, 90f);
                    seat = new Vector3(0f, 0.16f, 0f); body = new Vector3(0.36f, 0.22f, 1.05f);
                    mass = 6f;
                    break;
                case "skates":
                    for (int i = -1; i <= 1; i += 2)
                    {
                        k.Cube(color, i * 0.14f, 0.16f, 0f, 0.14f, 0.16f, 0.3f, 0f);
                        // Four wheels per boot, spaced 0.08 apart from z -0.12, so at -0.12,
                        // -0.04, 0.04 and 0.12.
                        for (int w = 0; w < 4; w++)
                            k.Cyl(dark, i * 0.14f, 0.04f, -0.12f + w * 0.08f, 0.07f, 0.02f, 0.07f, 0f, 0f, 90f);
                    }
                    seat = new Vector3(0f, 0.2f, 0f); body = new Vector3(0.5f, 0.3f, 0.4f);
                    mass = 5f;
                    break;
                // The default arm catches kart, pedal_car and any kind not named in another case.
                // It sits before the carriage cases, but switch matching does not depend on case
                // order.
                default: // kart, pedal_car and the rest
                    // For a pedal car the seat back is white instead of dark, and the checkerboard
                    // is left off.
                    bool pedal = kind == "pedal_car";
                    k.Cube(color, 0f, 0.3f, 0.05f, 0.8f, 0.24f, 1.5f, 0f);                    // body
                    k.Cube(pedal ? Color.white : dark, 0f, 0.48f, -0.35f, 0.6f, 0.36f, 0.12f, 0f); // seat back
                    k.Cube(color, 0f, 0.4f, 0.6f, 0.7f, 0.12f, 0.4f, -15f);                   // nose
                    k.Cyl(dark, 0f, 0.62f, 0.25f, 0.3f, 0.02f, 0.3f, -60f);                   // steering wheel
                    for (int i = -1; i <= 1; i += 2)
                        for (int j = -1; j <= 1; j += 2)
                            k.Cyl(dark, j * 0.46f, 0.18f, i * 0.52f, 0.34f, 0.08f, 0.34f, 0f, 0f, 90f);
                    if (!pedal)
                        for (int i = 0; i < 4; i++)
                            k.Cube(i % 2 == 0 ? Color.white : dark, -0.15f + i * 0.1f, 0.43f, 0.82f, 0.1f, 0.01f, 0.1f, 0f); // checkerboard
                    seat = new Vector3(0f, 0.3f, -0.15f); body = new Vector3(0.95f, 0.6f, 1.6f);
                    mass = 40f;
                    break;
                // Carriage and Roman cart share the wooden wheels, shafts, collider size, mass and
                // the 1.8 wheelbase; only the upper body and seat height, 0.6 against 0.55,
                // differ.
                case "carriage":
                case "roman_cart":
                    bool roman = kind == "roman_cart";
                    // Two wooden wheels with their hubs, and the shafts.
                    for (int i = -1; i <= 1; i += 2)
                    {
                        // Each wheel is at x plus and minus 0.55, and each hub at 0.57, slightly
                        // further out.
                        k.Cyl(GreyboxPalette.Wood, i * 0.55f, 0.45f, -0.1f, 0.9f, 0.04f, 0.9f, 0f, 0f, 90f);
                        k.Cyl(dark, i * 0.57f, 0.45f, -0.1f, 0.16f, 0.05f, 0.16f, 0f, 0f, 90f);
                        k.Cube(GreyboxPalette.Wood, i * 0.3f, 0.45f, 0.85f, 0.05f, 0.05f, 1.3f, 8f);
                    }
                    k.Cube(GreyboxPalette.Wood, 0f, 0.2f, 1.45f, 0.06f, 0.4f, 0.06f, 0f);
                    if (roman)
                    {
                        k.Cube(color, 0f, 0.55f, -0.05f, 0.8f, 0.1f, 0.7f, 0f);   // deck
                        k.Cube(color, 0f, 0.85f, 0.28f, 0.8f, 0.6f, 0.06f, 0f);   // back rail
                        for (int i = -1; i <= 1; i += 2)
                            k.Cube(color, i * 0.4f, 0.75f, 0.05f, 0.05f, 0.4f, 0.5f, 0f);
                        k.Cube(new Color(1f, 0.8f, 0.25f), 0f, 1.16f, 0.28f, 0.84f, 0.04f, 0.08f, 0f); // SPQR banner
                        seat = new Vector3(0f, 0.6f, -0.05f);
                    }
                    else
                    {
                        k.Cube(color, 0f, 0.7f, -0.1f, 0.9f, 0.35f, 0.8f, 0f);          // body
                        k.Cube(new Color(0.85f, 0.2f, 0.2f), 0f, 0.9f, -0.1f, 0.8f, 0.08f, 0.6f, 0f); // little red front bit
                        k.Cube(color, 0f, 1.2f, -0.45f, 0.9f, 0.7f, 0.08f, 0f);          // slanted roof
                        // The colour is blended 30 percent toward black, so the hat reads as a
                        // darker shade of the ride's colour.
                        k.Sphere(Color.Lerp(color, Color.black, 0.3f), 0f, 1.55f, -0.35f, 0.95f, 0.3f, 0.5f); // the HAT
                        seat = new Vector3(0f, 0.55f, -0.1f);
                    }
                    body = new Vector3(1.3f, 1f, 2.2f);
                    mass = 50f;
                    break;
            }

            // The collider goes on the root itself. Its centre is half the body height up, so its
            // bottom rests at the root's origin.
            var col = go.AddComponent<BoxCollider>();
            col.center = new Vector3(0f, body.y / 2f, 0f);
            col.size = body;

            var rb = go.AddComponent<Rigidbody>();
            rb.mass = mass;
            var physics = go.AddComponent<CarPhysics>();
            var tuning = CarTuning.Scooter;
            if (openFrame) tuning.HopSpeed = 0f;
            // Skates and the balance rider get a 50 degree steering limit, which overrides the
            // scooter tuning.
            if (kind == "skates" || kind == "balance_rider") tuning.MaxSteerDegrees = 50f;  // you steer with your whole body
            if (kind == "tandem" || kind == "carriage" || kind == "roman_cart") tuning.Wheelbase = 1.8f;
            if (ownBehaviour) tuning.TopSpeed = 12f;
            physics.Configure(tuning);

            // Only ownBehaviour kinds sound like a car; every other small ride uses the scooter
            // voice.
            VehicleSounds.Add(go, _sounds, ownBehaviour ? VehicleVoice.Car : VehicleVoice.Scooter);

            // The rider pad is placed at the per-kind seat position chosen in the switch.
            var rider = Shapes.Group("Rider", root, seat).transform;
            var ride = go.AddComponent<Seat>();
            // The prompt key is built from the kind, for example "prompt.ride.tandem". The exit
            // point is a fixed 0.9 to the right, not measured from the body as it is for cars.
            ride.Init(PrizeRideId, "prompt.ride." + kind, rider,
                new Vector3(0.9f, 0.1f, 0f), openFrame ? SeatPose.Sitting : SeatPose.Standing,
                rb, physics);
            return root;
        }

        /// <summary>
        /// A small wheel the way a bike has them: a dark disc and a smaller hub,
        /// stood on edge.
        /// </summary>
        private static void BikeWheel(Kit k, float x, float z, float diameter, float width = 0.06f)
        {
            // The disc centre is raised by half the diameter plus 0.01, so a 0.64 wheel sits at
            // 0.33 and its rim clears the ground by 0.01.
            k.Cyl(GreyboxPalette.Dark, x, diameter / 2f + 0.01f, z, diameter, width / 2f, diameter, 0f, 0f, 90f);
            // The hub is 20 percent of the diameter and slightly thicker than the disc, so it
            // shows on both faces.
            k.Cyl(GreyboxPalette.Stone, x, diameter / 2f + 0.01f, z, diameter * 0.2f, width / 2f + 0.005f, diameter * 0.2f, 0f, 0f, 90f);
        }

        // ---- The boat, and what it rides on ----------------------------

        private Transform BoatOnTrailer(Transform parent, Vector3 localPosition, float yaw, string kind, Color color)
        {
            // Unlike SmallRide there is no 0.05 lift, and this method adds no collider, rigidbody,
            // sounds or seat.
            var root = Shapes.Group($"PrizeBoat_{kind}", parent, localPosition, Quaternion.Euler(0f, yaw, 0f)).transform;
            var k = new Kit(root, _palette);
            var dark = GreyboxPalette.Dark;

            // The trailer, always: a frame, two wheels, and a tongue.
            k.Solid(PrimitiveType.Cube, dark, 0f, 0.35f, 0f, 0.9f, 0.1f, 3.2f);
            // A single pair of trailer wheels at x plus and minus 0.55, set back to z -0.3.
            for (int i = -1; i <= 1; i += 2) k.Cyl(dark, i * 0.55f, 0.25f, -0.3f, 0.5f, 0.08f, 0.5f, 0f, 0f, 90f);
            // The tongue sits forward at z 1.9, so the bow direction is positive z, as on the
            // kayak and the default hull.
            k.Cube(GreyboxPalette.Stone, 0f, 0.25f, 1.9f, 0.08f, 0.08f, 0.8f, 0f); // tongue

            // The hull, by kind.
            switch (kind)
            {
                case "jet_ski":
                    k.Solid(PrimitiveType.Cube, color, 0f, 0.62f, -0.1f, 0.85f, 0.42f, 2.1f);
                    k.Cube(color, 0f, 0.62f, 1.05f, 0.6f, 0.36f, 0.4f, 0f, 45f, 0f);
                    k.Cube(GreyboxPalette.Dark, 0f, 0.9f, -0.45f, 0.4f, 0.14f, 0.9f); // seat
                    k.Cube(GreyboxPalette.White, 0f, 0.88f, 0.4f, 0.6f, 0.12f, 0.5f, -15f); // handlebars
                    k.Cube(GreyboxPalette.Dark, 0f, 1.12f, 0.35f, 0.7f, 0.05f, 0.05f); // bar
                    break;
                // Air kinds such as "hang_glider" also arrive in this switch, because PrizeRide
                // sends both water and air rides here.
                case "submarine":
                    // A windowed hull with rounded ends, a conning tower and a tail.
                    k.Solid(PrimitiveType.Cylinder, color, 0f, 0.95f, 0f, 1.1f, 1.3f, 1.1f).transform.localRotation
                        = Quaternion.Euler(90f, 0f, 0f);
                    // The cylinder is turned 90 degrees about x so it lies along z; these two
                    // spheres cap it at z plus and minus 1.3.
                    for (int i = -1; i <= 1; i += 2)
                        k.Sphere(color, 0f, 0.95f, i * 1.3f, 1.1f, 1.1f, 0.9f);
                    k.Cube(color, 0f, 1.65f, 0.2f, 0.4f, 0.5f, 0.8f); // conning tower
                    k.Cyl(GreyboxPalette.Stone, 0f, 2.05f, 0.4f, 0.06f, 0.2f, 0.06f);
                    // Three positions along z (-0.6, 0 and 0.6) times two sides at x plus and
                    // minus 0.53 make six portholes.
                    for (int i = 0; i < 3; i++)     // the porthole ring
                        for (int s = -1; s <= 1; s += 2)
                            k.Cyl(_palette.Get(new Color(0.6f, 0.9f, 1f), true), s * 0.53f, 1f, -0.6f + i * 0.6f,
                                0.26f, 0.02f, 0.26f, 0f, 0f, 90f);
                    k.Cube(GreyboxPalette.Dark, 0f, 0.95f, -1.95f, 0.05f, 0.5f, 0.3f); // dive tail
                    break;
                case "kayak":
                    k.Solid(PrimitiveType.Cube, color, 0f, 0.58f, 0f, 0.6f, 0.3f, 2.6f);
                    // The two pointed ends are cubes turned 45 degrees, placed at z plus and minus
                    // 1.45, just past the 2.6 long hull.
                    for (int i = -1; i <= 1; i += 2)
                        k.Cube(color, 0f, 0.58f, i * 1.45f, 0.42f, 0.28f, 0.42f, 0f, 45f, 0f);
                    k.Cyl(GreyboxPalette.Dark, 0f, 0.74f, -0.1f, 0.4f, 0.02f, 0.6f); // cockpit
                    k.Cube(GreyboxPalette.Wood, 0f, 0.8f, -0.1f, 0.06f, 0.06f, 2f, 0f, 70f, 0f); // the paddle, crossed
                    break;
                // TrailerLoad is called with the same Kit, kind and colour; only when it returns
                // false is the plain hull built.
                default:
                    // Vessels without their own trailer load get a plain hull.
                    if (!TrailerLoad(k, kind, color))
                    {
                        k.Solid(PrimitiveType.Cube, color, 0f, 0.7f, 0f, 1f, 0.5f, 2.6f);
                        k.Cube(color, 0f, 0.75f, 1.45f, 0.7f, 0.42f, 0.5f, 0f, 45f, 0f);   // bow
                        k.Cube(Color.Lerp(color, Color.white, 0.5f), 0f, 0.96f, 0f,
                            0.84f, 0.04f, 2.4f);   // deck
                        k.Cube(GreyboxPalette.Wood, 0f, 1f, -0.3f, 0.9f, 0.06f, 0.25f); // seat
                    }
                    break;
            }

            // The root is returned unscaled; PrizeRide applies DisplayScale to it afterwards.
            return root;
        }
    }
}
