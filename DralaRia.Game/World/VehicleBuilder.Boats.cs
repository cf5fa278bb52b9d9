using System;
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Interaction;
using DralaRia.Game.Sounds;
using DralaRia.Game.Vehicles;
using DralaRia.Game.Work;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DralaRia.Game.World;

/// <summary>
/// Builds the vehicles of the world: boats that float on the surface (<see cref="BoatPhysics"/>) with a
/// <see cref="Seat"/> the player can board and steer, traffic on the road lanes, the hidden keys of
/// parked cars and the job boards beside work vehicles.
/// </summary>
public sealed partial class VehicleBuilder
{
    public enum CargoKind { Ambulance, Delivery }
    /// <summary>
    /// The boats in the world. Each has its own model, collider boxes, tuning and seat.
    /// </summary>
    public enum BoatKind { Motorboat, Kayak, Caravel, Dugout, Papyrus }

    /// <summary>
    /// Any kind without its own arm, Kayak included, falls to the last arm, so a new enum value
    /// silently becomes a kayak until it is given a spec.
    /// </summary>
    static BoatSpec SpecFor(BoatKind kind) => kind switch
    {
        BoatKind.Motorboat => new BoatSpec
        {
            Name = "Motorboat", Model = "boat_motorboat", Tuning = BoatTuning.Motorboat, Mass = 600f,
            Boxes = new[] { (new Vector3(0, 0.5f, 0), new Vector3(1.8f, 1.0f, 4.4f)),
                (new Vector3(0.3f, 1.25f, 0.25f), new Vector3(0.7f, 0.8f, 0.6f)) },
            Prop = "Prop", SitPoint = new Vector3(0.3f, 0.86f, -0.45f), Pose = SeatPose.Standing,
            Exit = new Vector3(-2.6f, 1f, 0), Camera = 10f, Hint = "toast.boat_hint"
        },
        BoatKind.Caravel => new BoatSpec
        {
            Name = "Caravel", Model = "era_caravel", Tuning = BoatTuning.Caravel, Mass = 20000f,
            Boxes = new[] { (new Vector3(0, 1.1f, 0), new Vector3(3.4f, 2.2f, 11.5f)),
                (new Vector3(0, 2.7f, -4.4f), new Vector3(3.1f, 1.3f, 3.1f)) },
            SitPoint = new Vector3(0, 3.32f, -4.4f), Pose = SeatPose.Standing,
            Exit = new Vector3(-7.2f, -1.3f, 5.4f), Camera = 24f, Hint = "toast.caravel_hint"
        },
        BoatKind.Dugout => new BoatSpec
        {
            Name = "Dugout", Model = "era_dugout", Tuning = BoatTuning.Dugout, Mass = 120f,
            Boxes = new[] { (new Vector3(0, 0.22f, 0), new Vector3(0.8f, 0.45f, 4.1f)) },
            Paddle = "Paddle", SitPoint = new Vector3(0, 0.20f, -0.5f), Pose = SeatPose.Sitting,
            Exit = new Vector3(1.4f, 1f, 0), Camera = 7f, Hint = "toast.dugout_hint"
        },
        BoatKind.Papyrus => new BoatSpec
        {
            Name = "PapyrusBoat", Model = "era_papyrus", Tuning = BoatTuning.Papyrus, Mass = 150f,
            Boxes = new[] { (new Vector3(0, 0.3f, 0), new Vector3(1.2f, 0.6f, 4.8f)) },
            Paddle = "Paddle", SitPoint = new Vector3(0, 0.45f, -1f), Pose = SeatPose.Sitting,
            Exit = new Vector3(1.6f, 1f, 0), Camera = 8f, Hint = "toast.papyrus_hint"
        },
        _ => new BoatSpec
        {
            Name = "Kayak", Model = "boat_kayak", Tuning = BoatTuning.Kayak, Mass = 30f,
            Boxes = new[] { (new Vector3(0, 0.2f, 0), new Vector3(0.7f, 0.4f, 3.3f)) },
            Paddle = "Paddle", SitPoint = new Vector3(0, -0.1f, -0.05f), Pose = SeatPose.Sitting,
            Exit = new Vector3(1.4f, 1f, 0), Camera = 7f, Hint = "toast.boat_hint"
        }
    };

    /// <summary>One boat: hull, paddles or prop, and where the player sits.</summary>
    sealed class BoatSpec
    {
        public string Name;
        public string Model;
        public BoatTuning Tuning;
        public float Mass;
        /// <summary>
        /// Each box is a centre and size in the boat root's local space; all are added to the root,
        /// so they share the one rigidbody.
        /// </summary>
        public (Vector3 centre, Vector3 size)[] Boxes;
        /// <summary>
        /// Null when the boat has no paddle; only a non-null name is looked up on the model and
        /// given a pivot.
        /// </summary>
        public string Paddle;
        /// <summary>
        /// Null when the boat has no prop; a non-null name is passed to the physics as the model
        /// part itself, without a pivot.
        /// </summary>
        public string Prop;
        public Vector3 SitPoint;
        public SeatPose Pose;
        public Vector3 Exit;
        public float Camera;
        public string Hint;
    }

    /// <summary>One boat at the surface, right here.</summary>
    public void Boat(Transform parent, BoatKind kind, Vector3 position, float yaw, float surface,
        Vector3? exit = null)
    {
        // The boat root is placed so the hull sits Draft below the surface; the Tilt child carries
        // model, helm and paddle hub, leaving the root free for the rigidbody and colliders.
        var spec = SpecFor(kind);
        var root = Shapes.Group(spec.Name, parent,
            new Vector3(position.x, surface - spec.Tuning.Draft, position.z),
            Quaternion.Euler(0f, yaw, 0f));
        var tilted = Shapes.Group("Tilt", root.transform).transform;

        // The whole boat is one model: hull, paddles or prop.
        var model = ModelKit.Place(spec.Model, tilted, _palette);
        // When the model cannot be placed, nothing of the boat is kept.
        if (model == null)
        {
            // No boat to show, so none to sit in either: leaving the bare collider would give the lake a
            // floater nobody can see or board.
            Object.Destroy(root);
            return;
        }
        foreach (var (centre, size) in spec.Boxes)
            AddBox(root, centre, size);

        var rigidbody = root.AddComponent<Rigidbody>();
        rigidbody.mass = spec.Mass;
        // A low centre of mass, 0.2 above the root, keeps the boat upright when it rolls.
        rigidbody.centerOfMass = new Vector3(0, 0.2f, 0);
        var physics = root.AddComponent<BoatPhysics>();
        physics.Init(spec.Tuning, surface, _sounds,
            spec.Paddle == null ? null : Hub(model.Part(spec.Paddle), tilted),
            spec.Prop == null ? null : model.Part(spec.Prop));
        var helm = Shapes.Group("Helm", tilted, spec.SitPoint).transform;
        var seat = root.AddComponent<Seat>();
        // A caller's exit point overrides the spec's, which lets a boat moored beside a jetty let
        // the player off onto it.
        seat.Init(BoatId, "prompt.boat_board", helm, exit ?? spec.Exit,
            spec.Pose, rigidbody, physics);
        seat.CameraDistance = spec.Camera;
        seat.HintKey = spec.Hint;
    }

    static void AddBox(GameObject root, Vector3 centre, Vector3 size)
    {
        var collider = root.AddComponent<BoxCollider>();
        collider.center = centre;
        collider.size = size;
    }

    /// <summary>
    /// Puts a part under a new pivot placed at the part's position, so it can be turned about that
    /// point. Returns the pivot, or null when there is no part.
    /// </summary>
    static Transform Hub(Transform part, Transform parent)
    {
        if (part == null) return null;
        // The pivot is parented first with worldPositionStays false, then moved to the part's
        // world position, so the part keeps its place when adopted.
        var hub = new GameObject(part.name + "Hub").transform;
        hub.SetParent(parent, false);
        hub.position = part.position;
        ModelKit.Adopt(part, hub);
        return hub;
    }

    static void Hull(GameObject shape, bool drawn)
    {
        // Only undrawn shapes lose their mesh; destroying immediately means the renderer and
        // filter are gone within the same call.
        if (drawn) return;
        // Only the look: the collider and rigidbody stay so the transport still works.
        Object.DestroyImmediate(shape.GetComponent<MeshRenderer>());
        Object.DestroyImmediate(shape.GetComponent<MeshFilter>());
    }

    /// <summary>A cardboard crate to carry.</summary>
    void Crate(Vector3 position, float yaw, Vector3 size, Color color, Color band, string id, float mass, Transform parent)
    {
        var root = Shapes.Group("Crate", parent);
        root.transform.SetPositionAndRotation(position, Quaternion.Euler(0, yaw, 0));
        Shapes.Bevel("Box", root.transform, Vector3.zero, size, 0.03f, _palette.Get(color));
        Shapes.Visual(PrimitiveType.Cube, "Band", root.transform, Vector3.zero,
            new Vector3(size.x + 0.01f, size.y * 0.3f, size.z + 0.01f), _palette.Get(band));

        var collider = root.AddComponent<BoxCollider>();
        collider.size = size;
        var rigidbody = root.AddComponent<Rigidbody>();
        rigidbody.mass = mass;
        // Interpolation smooths the crate between physics steps while it is carried.
        rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
        root.AddComponent<Grabbable>().Init(id, false);
    }

    // ---- Traffic --------------------------------------------------------

    sealed class CarShell
    {
        public Transform Root;       // posed on the lane, physics added by the caller
        public Vector3 LocalSize;    // bumper to bumper, as authored, for collider and wheel checks
        public Vector3 WorldSize;    // LocalSize after the model's scale, for lanes, parking and churn
        public PlacedModel Model;    // the asset, so a spawn can keep the car's paint and trim
        public string ModelId;       // the asset's id, so a spawn keeps the car's character
        public float Scale = 1f;     // the model's scale, to show another car at this one's size
    }

    /// <summary>
    /// Cars driving round a lane, spread evenly along it at slightly different speeds.
    /// </summary>
    public void Traffic(Transform parent, LoopPath lane, int cars, float speed, int seed)
    {
        _lanes.Add(lane);
        for (var i = 0; i < cars; i++)
        {
            // Seed plus index picks a different car model for each slot, and the same seed always
            // gives the same line-up.
            var shell = SpawnCar(_art.Pick("cars", seed + i), parent, Vector3.zero,
                0f, "TrafficCar" + i);
            // If a car cannot be spawned, the rest of this lane is skipped too, leaving fewer cars
            // than asked.
            if (shell == null) return;
            var car = shell.Root.gameObject;
            car.name = "TrafficCar" + i;
            car.AddComponent<Rigidbody>().mass = CarMass;
            var physics = car.AddComponent<CarPhysics>();
            physics.Configure(CarTuning.Car(shell.WorldSize.z));
            VehicleSounds.Add(car, _sounds, VehicleVoice.Car);
            Dress(shell, physics);
            var driver = car.AddComponent<TrafficDriver>();
            // Cars start evenly spaced along the lane: with a 300 long lane and 3 cars they start
            // at 0, 100 and 200. Speeds cycle through 0.9, 0.95 and 1.0 of the given speed, so
            // neighbours drift apart slowly.
            driver.Init(lane, lane.Length * i / cars, speed * (0.9f + 0.05f * (i % 3)), shell.WorldSize);
        }
    }

    /// <summary>
    /// Hide each parked car's key somewhere nearby, once everything in the scene is in place: a hidden
    /// key is no use on the bottom of a lake or inside the wall of a building. A spot must be on static
    /// ground, out of sight of the car and beside something standing; a beacon marks each key.
    /// </summary>
    public void HideKeys(Transform parent, Func<Vector3, bool> keepOff)
    {
        // Fresh collider bounds, since some cars were moved after they were placed.
        Physics.SyncTransforms();
        foreach (var (car, modelId, id, seed, carLock) in _keysToHide)
        {
            if (car == null) continue;
            // Seeded per car, so each key lands in the same spot every run: seed 2 gives 1000 + 2
            // * 7919 = 16838.
            var random = new System.Random(1000 + seed * 7919);
            // Fallback spot 6 behind the car, used when none of the 120 tries passes every check.
            var point = car.position - car.forward * 6f + Vector3.up * 0.1f;
            for (var attempt = 0; attempt < 120; attempt++)
            {
                var angle = (float)(random.NextDouble() * Mathf.PI * 2);
                // Tries fall in a ring 9 to 24 from the car, far enough to search for yet close
                // enough to link to it.
                var radius = 9f + (float)random.NextDouble() * 15f;
                var candidate = car.position + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * radius;
                // The caller's own exclusion is checked first, as it is cheaper than the raycasts
                // that follow.
                if (keepOff(candidate)) continue;
                Vector3 ground;
                if (!TryGround(candidate, out ground)) continue;
                if (!IsHidden(car, ground)) continue;
                if (!IsTucked(ground)) continue;
                point = ground + Vector3.up * 0.1f;
                break;
            }
            var key = CarKey(parent, point, id, modelId, seed);
            carLock.Beacon = KeyBeaconFor(parent, key);
        }
        // Each queued key is hidden only once; a later call sees an empty list.
        _keysToHide.Clear();
    }

    /// <summary>
    /// Finds low ground under a point that belongs to no moving body and has nothing already standing
    /// on it.
    /// </summary>
    bool TryGround(Vector3 point, out Vector3 ground)
    {
        ground = point;
        RaycastHit hit;
        // Cast from 40 up over a 45 length, so ground down to 5 below the candidate is still
        // found.
        if (!Physics.Raycast(point + Vector3.up * 40f, Vector3.down, out hit, 45f, -1,
            QueryTriggerInteraction.Ignore)) return false;
        // Ground higher than 0.35 is refused, which keeps keys off roofs, walls and tall props.
        if (hit.point.y > 0.35f) return false;
        if (hit.collider.attachedRigidbody != null) return false;
        ground = hit.point;
        // And something must not already be standing on that point.
        return Physics.OverlapSphereNonAlloc(
            ground + Vector3.up * 0.35f, 0.3f, _overlaps, -1, QueryTriggerInteraction.Ignore) == 0;
    }

    /// <summary>
    /// True when something fixed stands between the car, at eye height, and the key.
    /// </summary>
    bool IsHidden(Transform car, Vector3 key)
    {
        var eye = car.position + Vector3.up * 1.6f;
        var goal = key + Vector3.up * 0.15f;
        var direction = goal - eye;
        var count = Physics.RaycastNonAlloc(eye, direction.normalized, _hits, direction.magnitude, -1,
            QueryTriggerInteraction.Ignore);
        for (var i = 0; i < count; i++)
            if (_hits[i].collider.attachedRigidbody == null
                && _hits[i].point.y > 0.1f) return true;
        return false;
    }

    /// <summary>True when some standing scenery lies within reach of a placed key.</summary>
    bool IsTucked(Vector3 key)
    {
        var count = Physics.OverlapSphereNonAlloc(
            key + Vector3.up * 0.6f, 1.4f, _overlaps, -1, QueryTriggerInteraction.Ignore);
        for (var i = 0; i < count; i++)
            if (_overlaps[i].attachedRigidbody == null && _overlaps[i].bounds.max.y > 0.5f) return true;
        return false;
    }

    /// <summary>One car key on the ground, somewhere the player has to look for it.</summary>
    Transform CarKey(Transform parent, Vector3 position, string id, string modelId, int index)
    {
        // The 67 degree step per index turns neighbouring keys differently so they do not all lie
        // alike.
        var root = Shapes.Group("CarKey", parent, position, Quaternion.Euler(0, index * 67, 0));
        var key = root.transform;
        var blade = _palette.Get(new Color(0.75f, 0.76f, 0.8f));
        Shapes.Visual(PrimitiveType.Cube, "Blade", key, new Vector3(0, 0.03f, 0.2f), new Vector3(0.035f, 0.02f, 0.16f), blade);
        Shapes.Visual(PrimitiveType.Cylinder, "Ring", key, new Vector3(0, 0.02f, 0.09f), new Vector3(0.08f, 0.008f, 0.08f), blade);
        // The car's own model is shrunk to a tiny figure on the key; without it, a spawned art
        // piece is tried, and failing that a coloured fob box.
        var model = modelId != null && ModelKit.Has(modelId)
            ? ModelKit.Place(modelId, key, _palette) : null;
        if (model != null)
        {
            model.Root.localPosition = new Vector3(0, 0, -0.1f);
            model.Root.localScale = Vector3.one * 0.045f;
            // The key is far smaller in screen space than its short range promises, so the LOD
            // framing would switch it off and leave the empty shell; one copy of it is all it needs.
            var lod = key.GetComponent<LODGroup>();
            if (lod != null) Object.Destroy(lod);
            var full = model.Part("LOD1");
            // The LOD1 child is removed so only one copy of the model remains once the LOD group
            // is gone.
            if (full != null) Object.Destroy(full.gameObject);
        }
        else if (modelId == null || _art.Spawn(modelId, key, new Vector3(0, 0, -0.1f), 0f,
            ArtCollision.None, 0.07f) == null)
            Shapes.Visual(PrimitiveType.Cube, "Fob", key, new Vector3(0, 0.04f, -0.06f), new Vector3(0.12f, 0.08f, 0.2f),
                _palette.Get(Color.HSVToRGB(index * 0.13f % 1f, 0.7f, 0.85f)));

        var collider = root.AddComponent<BoxCollider>();
        collider.center = new Vector3(0, 0.06f, 0.02f);
        // The collider is larger than the visible key so the player can grab it easily.
        collider.size = new Vector3(0.2f, 0.12f, 0.5f);
        var rigidbody = root.AddComponent<Rigidbody>();
        rigidbody.mass = 0.2f;
        rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
        root.AddComponent<Grabbable>().Init(id, false);
        return key;
    }

    /// <summary>
    /// A golden sparkle hovering over a car key, with a tall column of light above it.
    /// </summary>
    KeyBeacon KeyBeaconFor(Transform parent, Transform key)
    {
        var gold = _palette.Get(new Color(1f, 0.88f, 0.35f), glow: true);
        var root = Shapes.Group("KeyBeacon", parent, key.position);
        var sparkle = Shapes.Visual(PrimitiveType.Sphere, "Sparkle", root.transform, new Vector3(0f, 0.55f, 0f),
            Vector3.one * 0.13f, gold).AddComponent<Spinner>();
        sparkle.bobAmplitude = 0.12f;
        sparkle.bobSpeed = 3f;
        var shaft = Shapes.Group("Column", root.transform);
        Shapes.Visual(PrimitiveType.Capsule, "Light", shaft.transform, new Vector3(0f, 8f, 0f),
            new Vector3(0.35f, 8f, 0.35f), gold);
        var crown = Shapes.Visual(PrimitiveType.Sphere, "Crown", shaft.transform, new Vector3(0f, 16.5f, 0f),
            Vector3.one * 1.1f, gold).AddComponent<Spinner>();
        crown.bobAmplitude = 0.3f;
        crown.bobSpeed = 2f;
        var beacon = root.gameObject.AddComponent<KeyBeacon>();
        beacon.Init(key, shaft);
        return beacon;
    }

    /// <summary>A real-job board at a vehicle, offering what the job asks of it.</summary>
    void JobBoardFor(Transform vehicle, string kind, Seat seat, CarLock carLock, Vector3 size,
        FireHose hose = null)
    {
        // Without a context there is no text to title the board, so no board is made.
        if (_context == null || vehicle == null) return;
        if (_jobs == null)
        {
            // The job director is made lazily on the first board and shared by every board after
            // it.
            _jobs = new GameObject("Jobs").AddComponent<JobDirector>();
            _jobs.Init(_context, _lanes);
        }

        // The job is looked up by kind; without a definition there is no board.
        var definition = _jobs.Job(kind);
        if (definition == null) return;
        // The board stands behind and to the left of the vehicle, 0.9 past its side and 1.2 past
        // its rear, at the vehicle's own height.
        var anchor = vehicle.TransformPoint(new Vector3(-(size.x / 2f + 0.9f), 0f, -(size.z / 2f + 1.2f)));
        anchor.y = vehicle.position.y;
        var root = Shapes.Group("JobBoard_" + kind, vehicle.parent, anchor,
            Quaternion.Euler(0f, vehicle.eulerAngles.y + 180f, 0f));
        var dark = _palette.Get(GreyboxPalette.Dark);
        var tint = kind == "taxi" ? new Color(1f, 0.78f, 0.1f)
            : kind == "fire" ? new Color(0.85f, 0.15f, 0.17f) : new Color(0.25f, 0.45f, 0.9f);
        Shapes.Visual(PrimitiveType.Cylinder, "Post", root.transform, new Vector3(0f, 1.1f, 0f),
            new Vector3(0.12f, 1.1f, 0.12f), dark);
        Shapes.Bevel("Board", root.transform, new Vector3(0f, 2.25f, 0f),
            new Vector3(1.5f, 0.75f, 0.12f), 0.05f, _palette.Get(tint), solid: true);
        var title = _context.Text.Get(definition.NameKey).ToUpperInvariant();
        // The title is drawn on both faces, 0.07 out from the centre, so it reads from either side
        // of the 0.12 thick board.
        foreach (var side in new[] { true, false })
            Shapes.Label(title, root.transform, new Vector3(0f, 2.25f, side ? 0.07f : -0.07f), 0.09f,
                GreyboxPalette.White, side, _context.Fonts?.Bold);
        var board = root.AddComponent<JobBoard>();
        board.Init(_jobs, kind, vehicle, seat, carLock, hose);
    }

    /// <summary>The tint of window glass.</summary>
    static readonly Color Glass = new Color(0.6f, 0.85f, 1f);

    // ---- Sailing --------------------------------------------------------

    /// <summary>A caravel's sail: lighter than the rigging it hangs from, and warm no matter the hour.</summary>
    static readonly Color Sailcloth = new Color(0.97f, 0.95f, 0.88f);

    // ---- Wings ----------------------------------------------------------

    /// <summary>What a flyer is made of besides the look, so the two sit the same.</summary>
    sealed class FlyerSpec
    {
        /// <summary>
        /// Only the body's box is used as a collider.
        /// </summary>
        public Vector3 Collider;    // the body's smallest box; wings and tail are lift, not weight
        public float ColliderY;     // where the belly sits, wheels up
        public float Mass;
        public Vector3 Sit;
        public SeatPose Pose;
        public Vector3 Exit;
        public float Camera;
        public FlightTuning Tuning;
    }
}

/// <summary>
/// Where the cameras drawing to the screen stand, gathered at most once a frame.
/// </summary>
public static class ViewPoints
{
    /// <summary>The squared distance from a position to the nearest such camera, or 0 when there is none.</summary>
    public static float SqrDistance(Vector3 position)
    {
        Refresh();
        // Zero means no camera; callers cannot tell it apart from standing right at a camera.
        if (Points.Count == 0) return 0f;
        var nearest = float.MaxValue;
        foreach (var point in Points)
        {
            var distance = (point - position).sqrMagnitude;
            if (distance < nearest) nearest = distance;
        }
        return nearest;
    }

    static void Refresh()
    {
        // The camera list is rebuilt at most once per frame, however many callers ask.
        if (_frame == Time.frameCount) return;
        _frame = Time.frameCount;
        Points.Clear();
        var count = Camera.allCamerasCount;
        // The buffer grows to twice the camera count, so a few more cameras later do not force
        // another allocation.
        if (count > _cameras.Length) _cameras = new Camera[count * 2];
        count = Camera.GetAllCameras(_cameras);
        for (var i = 0; i < count; i++)
        {
            var camera = _cameras[i];
            // A camera rendering into a texture is not one the player looks through.
            if (camera != null && camera.targetTexture == null) Points.Add(camera.transform.position);
            // Slots are cleared so the static buffer does not keep destroyed cameras alive.
            _cameras[i] = null;
        }
    }

    static Camera[] _cameras = new Camera[8];
    static readonly List<Vector3> Points = new List<Vector3>(4);
    static int _frame = -1;
}

/// <summary>
/// Things that swing in the wind, so a lake with boats on it is not hung with dead flags. Each object
/// to sway is registered with <see cref="Add"/>.
/// </summary>
/// <remarks>
/// The pattern of the sway is one slow swell crossing the lake from the direction of the wind, so
/// everything moves together toward it rather than each flag turning at its own rate.
/// </remarks>
public sealed class WindSway : MonoBehaviour
{
    /// <summary>
    /// Sways a transform by up to the given degrees at the given speed, starting from its current
    /// local pose.
    /// </summary>
    public void Add(Transform target, float degrees, float speed)
    {
        if (target == null) return;
        var at = target.position;
        _swayers.Add(new Swayer
        {
            Target = target, BasePosition = target.localPosition, BaseRotation = target.localRotation,
            Degrees = degrees, Speed = speed * UnityEngine.Random.Range(0.85f, 1.15f),
            Phase = at.x * 0.13f + at.z * 0.09f + UnityEngine.Random.value
        });
    }

    void Update()
    {
        var time = Time.time;
        // The axis the flags turn about, and always a horizontal one.
        var axis = new Vector3(direction.y, 0f, -direction.x).normalized;
        for (var i = 0; i < _swayers.Count; i++)
        {
            var given = _swayers[i];
            if (given.Target == null) continue;
            var at = given.Target.position;
            // The swell crosses the whole lake: derived from the position rather than counted, so every
            // flag is on the same crest at the same moment.
            var wave = Mathf.Max(0f,
                Mathf.Sin(time * 0.35f - (at.x * direction.x + at.z * direction.y) * 0.03f));
            // The base swing runs from -0.2 to 1.0 of Degrees, and a full swell crest adds 0.8
            // more, reaching 1.8 times Degrees.
            var degrees = (Mathf.Sin(time * given.Speed + given.Phase) * 0.6f + 0.4f + wave * wave * 0.8f)
                          * given.Degrees;
            // And a little across the wind too, so the flag does not swing like a gate.
            var cross = Mathf.Sin(time * given.Speed * 0.7f + given.Phase * 1.7f) * given.Degrees * 0.3f;
            var parent = given.Target.parent;
            // The axis is taken into the parent's space, since the turn is applied to local
            // position and rotation.
            var across = parent != null ? parent.InverseTransformDirection(axis) : axis;
            var turn = Quaternion.AngleAxis(degrees, across)
                       * Quaternion.AngleAxis(cross, Vector3.up);
            // The base pose is captured once at Add, so each frame turns from it without building
            // on the last frame's turn.
            given.Target.localPosition = turn * given.BasePosition;
            given.Target.localRotation = turn * given.BaseRotation;
        }
    }

    /// <summary>
    /// A struct in a list, so it is read as a copy; changing fields on that copy would not be kept.
    /// </summary>
    struct Swayer
    {
        public Transform Target;
        public Vector3 BasePosition;
        public Quaternion BaseRotation;
        public float Degrees;
        public float Speed;
        public float Phase;
    }

    readonly List<Swayer> _swayers = new List<Swayer>();

    /// <summary>The wind's direction on the ground plane, as x and z.</summary>
    [SerializeField]
    Vector2 direction = new Vector2(0.8f, 0.6f);
}
