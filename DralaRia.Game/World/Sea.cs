using System.Collections.Generic;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Interaction;
using DralaRia.Game.PhysicsTools;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// An island's shape, to the metre: its centre, where its coast is, and how far out its
    /// beach and its shelf run.
    /// </summary>
    /// <remarks>
    /// The outline is a superellipse of the given power, optionally bulged by a wobble so
    /// islands do not all share the same silhouette.
    /// </remarks>
    public sealed class IslandShape
    {
        readonly float[] _phases; // per-island bulge phase, so the silhouettes are not identical

        public IslandShape(Vector3 centre, float coast, float beachEnd, float shelfEnd,
                           float power = 6f, float wobble = 0f, int seed = 0)
        {
            Centre = centre;
            Coast = coast;
            BeachEnd = beachEnd;
            ShelfEnd = shelfEnd;
            Power = power;
            Wobble = wobble;
            var r = new System.Random(seed);
            // Three phases from one seed, each in about 0 to 2π; the same seed always gives the
            // same outline.
            _phases = new[] { (float)r.NextDouble() * 6.283f, (float)r.NextDouble() * 6.283f, (float)r.NextDouble() * 6.283f };
        }

        public Vector3 Centre { get; }
        public float Coast { get; }
        public float BeachEnd { get; }
        public float ShelfEnd { get; }
        public float Power { get; }
        public float Wobble { get; }

        /// <summary>
        /// The superellipse distance of a point from the centre. With a <see cref="Wobble"/> the
        /// distance is shrunk where the outline bulges out in that direction, so the same
        /// measure lies further out there.
        /// </summary>
        public float Measure(float x, float z)
        {
            float dx = Mathf.Abs(x - Centre.x), dz = Mathf.Abs(z - Centre.z);
            float radius = Mathf.Pow(Mathf.Pow(dx, Power) + Mathf.Pow(dz, Power), 1f / Power);
            // Near the centre the angle is undefined, so the plain radius is returned there.
            if (Wobble <= 0f || dx + dz < 0.001f) return radius;

            float angle = Mathf.Atan2(z - Centre.z, x - Centre.x);
            // Dividing by the bulge means a direction bulged by 1.2 reaches a given measure 1.2
            // times further out.
            return radius / Bulge(angle);
        }

        // Three sines of different frequency: 1 plus up to about the wobble either way.
        float Bulge(float angle)
        {
            float bulge = 0.55f * Mathf.Sin(3f * angle + _phases[0])
                        + 0.30f * Mathf.Sin(5f * angle + _phases[1])
                        + 0.15f * Mathf.Sin(8f * angle + _phases[2]);
            // The weights 0.55, 0.30 and 0.15 sum to 1, so the factor stays within 1 ± Wobble; a
            // Wobble of 1 or more could reach zero or below.
            return 1f + Wobble * bulge;
        }

        /// <summary>
        /// The point at measure <paramref name="size"/> in the direction of
        /// a point — for placing what a player stands on or looks at.
        /// </summary>
        public Vector3 PointAt(Vector3 towards, float size)
        {
            Vector3 direction = towards - Centre;
            direction.y = 0f;
            // A target on the centre has no direction, so it falls back to straight back.
            if (direction.sqrMagnitude < 1e-4f) direction = Vector3.back;

            // Measure is linear in distance along one direction, so scaling by size over the
            // measure of the unit step lands exactly at that measure.
            return Centre + direction * (size / Mathf.Max(0.001f, Measure(Centre.x + direction.x, Centre.z + direction.z)));
        }

        /// <summary>
        /// The point on the outline of the given measure at an angle round the island.
        /// </summary>
        public Vector3 PointAtAngle(float angle, float size)
        {
            float c = Mathf.Cos(angle), s = Mathf.Sin(angle);
            // The superellipse parametrisation: with power 2 this is a plain circle of radius
            // size.
            var direction = new Vector3(Mathf.Sign(c) * Mathf.Pow(Mathf.Abs(c), 2f / Power), 0f,
                                        Mathf.Sign(s) * Mathf.Pow(Mathf.Abs(s), 2f / Power))
                          * size;
            // The bulge is read at the actual direction's angle, which differs from the parameter
            // angle unless the power is 2.
            if (Wobble > 0f) direction *= Bulge(Mathf.Atan2(direction.z, direction.x));
            return Centre + direction;
        }
    }

    /// <summary>
    /// The sea around the islands at one surface height. It knows the islands and the dry
    /// pieces that do not count as sea, and where the nearest shore is from a point.
    /// </summary>
    /// <remarks>The first island's centre is the one the sea's reach is measured from.</remarks>
    public sealed class Sea
    {
        readonly List<IslandShape> _islands = new List<IslandShape>();
        // (world position, inverse rotation, half extents) of each dry piece.
        readonly List<(Vector3 p, Quaternion rotation, Vector3 half)> _dry
            = new List<(Vector3, Quaternion, Vector3)>();

        public Sea(IslandShape island, float surfaceY, float reach)
        {
            Island = island;
            SurfaceY = surfaceY;
            Reach = reach;
        }

        public IslandShape Island { get; }
        public float SurfaceY { get; }
        public System.Collections.Generic.IReadOnlyList<IslandShape> Islands => _islands;

        public void AddIsland(IslandShape island) => _islands.Add(island);
        public float Reach { get; }

        /// <summary>The template for the sea's surface pieces.</summary>
        public GameObject WaveTemplate { get; set; }

        /// <summary>
        /// Whether a point counts as sea: within the reach around the first island and outside
        /// every dry piece.
        /// </summary>
        public bool Contains(Vector3 position)
        {
            // A square reach around the first island's centre, not a circle; a point on its edge
            // already counts as outside.
            if (Mathf.Abs(position.x - Island.Centre.x) >= Reach
                || Mathf.Abs(position.z - Island.Centre.z) >= Reach)
                return false;

            foreach (var (p, rotation, half) in _dry)
            {
                // The stored rotation is already inverted, so this brings the point into the box's
                // own axes.
                Vector3 local = rotation * (position - p);
                if (Mathf.Abs(local.x) < half.x && Mathf.Abs(local.y) < half.y && Mathf.Abs(local.z) < half.z)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Adds a box, given by its centre, rotation and half extents, that does not count as sea.
        /// </summary>
        public void AddDry(Vector3 centre, Quaternion rotation, Vector3 half) =>
            _dry.Add((centre, Quaternion.Inverse(rotation), half));

        /// <summary>
        /// The nearest shore to a position, over the home island and every added island.
        /// </summary>
        public Pose ShoreFor(Vector3 position)
        {
            // The home island is always tried, whether or not it was also added to the list.
            Pose best = ShoreOf(Island, position);
            float bestDistance = Flat(best.position - position).sqrMagnitude;
            foreach (var island in _islands)
            {
                Pose pose = ShoreOf(island, position);
                float distance = Flat(pose.position - position).sqrMagnitude;
                if (distance < bestDistance) { best = pose; bestDistance = distance; }
            }

            return best;
        }

        /// <summary>
        /// A point on an island's shore in the direction of a position, just above the sea
        /// surface and facing the island's centre. The lower the sea, the further up the beach
        /// the point lies.
        /// </summary>
        public Pose ShoreOf(IslandShape island, Vector3 position)
        {
            float ly = SurfaceY + 0.1f;
            // Only a surface below −0.1 moves the shore up the beach; at a surface height of about
            // −2.1 or lower it reaches BeachEnd. At −1.1 the fraction is 0.5^(1/1.4), about 0.61.
            float tidal = ly >= 0f ? 0f : Mathf.Pow(Mathf.Clamp01(-ly / 2f), 1f / 1.4f);
            Vector3 point = island.PointAt(position, island.Coast + tidal * (island.BeachEnd - island.Coast));
            point.y = ly + 0.05f;

            Vector3 towards = island.Centre - point;
            towards.y = 0f;
            // Facing the centre so that Spit can push the prop inland along its forward.
            return new Pose(point, Quaternion.LookRotation(towards.normalized, Vector3.up));
        }

        static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);
    }

    /// <summary>
    /// Watches loose props that have fallen into the sea. A prop that stays sunk for a couple
    /// of seconds is put back on the nearest shore, a little inland. The player, held or
    /// kinematic props, and props whose home is itself under water are left alone.
    /// </summary>
    /// <remarks>
    /// The check runs twice a second rather than every frame.
    /// </remarks>
    public sealed class SeaReturn : MonoBehaviour
    {
        // Parameters tuned in the game: how soon a fallen prop is brought back.
        const float CheckSeconds = 0.5f;
        const float SinkDepth = 0.3f;
        const float SpitAfter = 2f;
        const float Inland = 2.5f; // how far up the beach it comes back

        Sea _sea;
        GameContext _context;
        float _nextCheck;

        public void Init(Sea sea, GameContext context)
        {
            _sea = sea;
            _context = context;
        }

        void Update()
        {
            // Time.time is scaled, so with the game paused the check and the sunk timers stand
            // still.
            if (_sea == null || Time.time < _nextCheck) return;
            _nextCheck = Time.time + CheckSeconds;

            foreach (var prop in Grabbable.All)
            {
                if (prop == null || prop.IsPlayer || prop.IsHeld || prop.Body == null || prop.Body.isKinematic)
                    continue;
                // A prop whose home is under water would be returned straight away, so it is left
                // alone and its timer cleared.
                if (!Sunk(prop.Body.position) || Sunk(prop.Home))
                {
                    _sunkSince.Remove(prop);
                    continue;
                }

                // The first sunk check only starts the timer; a prop is returned after at least
                // SpitAfter and at most one CheckSeconds more.
                if (!_sunkSince.TryGetValue(prop, out float since))
                    _sunkSince[prop] = Time.time;
                else if (Time.time - since >= SpitAfter)
                    _done.Add(prop);
            }

            // Collected first and handled after the loop, since Spit must not run while
            // Grabbable.All is being walked.
            foreach (var prop in _done)
            {
                _sunkSince.Remove(prop);
                Spit(prop);
            }
            _done.Clear();

            // A destroyed or disabled prop would stay in the collection for good, so those are
            // cleared out.
            if (_sunkSince.Count > 0)
            {
                var gone = new System.Collections.Generic.List<Grabbable>();
                foreach (var prop in _sunkSince.Keys)
                    if (prop == null || !prop.isActiveAndEnabled) gone.Add(prop);
                foreach (var prop in gone) _sunkSince.Remove(prop);
            }
        }

        // Sunk means over the sea (not on a dry piece) and more than SinkDepth below its surface.
        bool Sunk(Vector3 position)
        {
            if (!_sea.Contains(position)) return false;

            return _sea.SurfaceY - position.y > SinkDepth;
        }

        void Spit(Grabbable prop)
        {
            var pose = _sea.ShoreFor(prop.Body.position);
            // Inland along the facing towards the centre and a metre up, so the prop drops onto
            // the beach rather than into it.
            Vector3 p = pose.position + pose.rotation * Vector3.forward * Inland + Vector3.up * 1f;

            var rigidbody = prop.Body;
            rigidbody.position = p;
            rigidbody.rotation = pose.rotation;
            PhysicsCompat.SetVelocity(rigidbody, Vector3.zero);
            rigidbody.angularVelocity = Vector3.zero;
            // The transform is set too so it matches in the same frame, before physics syncs.
            prop.transform.SetPositionAndRotation(p, pose.rotation);

            _context?.Sound?.Play("player.splash", p, 0.8f, 1f);
        }

        readonly Dictionary<Grabbable, float> _sunkSince = new Dictionary<Grabbable, float>();
        readonly List<Grabbable> _done = new List<Grabbable>();
    }

    /// <summary>
    /// A piece of the sea's surface bobbing up and down about where it was placed, so the
    /// water does not sit dead flat.
    /// </summary>
    public sealed class SeaSwell : MonoBehaviour
    {
        Vector3 _rest;
        float _height;
        float _speed;
        float _phase;

        public void Init(float height, float speed, float phase)
        {
            // The rest position is taken at Init, so the piece must already be placed when Init is
            // called.
            _rest = transform.localPosition;
            _height = height;
            _speed = speed;
            _phase = phase;
        }

        void Update()
        {
            transform.localPosition = _rest + Vector3.up * (Mathf.Sin(Time.time * _speed + _phase) * _height);
        }
    }
}
