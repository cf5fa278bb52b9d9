/*
 * Loads job definitions from a JSON resource and runs at most one shift at a time. StartShift
 * checks that the job exists, that no shift is running and that the ledger allows work, then
 * creates a JobShift and picks the first stop. While a driver sits in the vehicle, Update watches
 * for arrival at the target, or hands fire jobs to Firefighting. Each completed stop either pays
 * out and ends the shift or picks the next stop. EndShift clears all shift state, the passenger,
 * the fire and the beacon.
 */
using System;
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Characters;
using DralaRia.Game.Vehicles;
using DralaRia.Game.World;
using DralaRia.Progression.Work;
using UnityEngine;

namespace DralaRia.Game.Work
{
    /// <summary>
    /// Runs the street jobs: a desk with a vehicle and some keys for each, a shift that
    /// hands out pickups and destinations and a wages packet at the end, and — for the
    /// taxi — a passenger standing where they are told to.
    /// </summary>
    public sealed class JobDirector : MonoBehaviour
    {
        private const string JobsResource = "ZenvovanContent/jobs";
        /// <summary>
        /// Compared as a squared distance on the ground plane only, so height never blocks an
        /// arrival.
        /// </summary>
        private const float ArriveWithin = 7f;
        /// <summary>
        /// The band of horizontal distance a new stop must fall in.
        /// </summary>
        private const float NearestStop = 60f;
        private const float FarthestStop = 170f;
        // How far off the road the fire sits.
        private const float FireFromLane = 5f;
        // How close the truck must be for the hose to reach the fire.
        private const float FireReach = 16f;
        /// <summary>
        /// Douse takes deltaTime / 4 off the fire's remaining share of 1, so about four seconds of
        /// spray in reach puts it out.
        /// </summary>
        private const float SprayToPutOut = 4f;
        /// <summary>
        /// Number of fire tips, read through the keys job.fire.tip.1 to job.fire.tip.8.
        /// </summary>
        private const int FireTips = 8;

        private readonly System.Random _random = new System.Random();
        private GameContext _context;
        private WorkLedger _work;
        private IReadOnlyList<LoopPath> _lanes;
        private JobCatalog _jobs = JobCatalog.Empty;
        private JobBoard _board;
        private JobDefinition _job;
        private JobShift _shift;
        private Vector3 _target;
        /// <summary>
        /// A taxi stop has two halves: reaching the pickup sets this and moves the target, and
        /// reaching the drop-off counts the stop.
        /// </summary>
        private bool _passengerAboard;
        private Transform _beacon;
        private GameObject _passenger;
        private FireSite _fire;
        private bool _toldToSpray;
        /// <summary>
        /// Seeded at random in Init and advanced before each use, so the first tip shown varies
        /// between sessions.
        /// </summary>
        private int _tip;

        private static readonly Color[] PassengerShirts =
        {
            new Color(0.95f, 0.45f, 0.4f), new Color(0.35f, 0.7f, 0.95f), new Color(0.55f, 0.8f, 0.4f),
            new Color(0.95f, 0.75f, 0.3f), new Color(0.7f, 0.5f, 0.9f)
        };

        private static readonly Color[] Skins =
        {
            new Color(1f, 0.84f, 0.7f), new Color(0.91f, 0.72f, 0.54f), new Color(0.97f, 0.8f, 0.66f),
            new Color(0.94f, 0.76f, 0.6f)
        };
        private static readonly string[] PassengerHair =
        {
            "short", "ponytail", "curly_short", "long", "buns", "messy", "afro", "side_part"
        };

        public void Init(GameContext context, IReadOnlyList<LoopPath> lanes)
        {
            _context = context;
            _work = context.Story.Progress.Work;
            _lanes = lanes;
            TextAsset text = Resources.Load<TextAsset>(JobsResource);
            // If the resource is missing or fails to parse, _jobs keeps JobCatalog.Empty and the
            // format error is logged.
            try
            {
                if (text != null) _jobs = JobsLoader.Load(text.text);
            }
            catch (FormatException e) { context.Log.Error("jobs.json: " + e.Message); }
            // Built after _context is set, because BuildBeacon reads its palette.
            _beacon = BuildBeacon();
            _tip = _random.Next(FireTips);
        }

        public JobDefinition Job(string kind) => _jobs.OfKind(kind);

        public bool IsWorking(JobBoard board) => _shift != null && _board == board;

        public void StartShift(JobBoard board)
        {
            JobDefinition job = Job(board.Kind);
            if (job == null) return;
            LocalizationTable t = _context.Text;
            // A shift already running blocks a new one, and the toast names the running job rather
            // than the requested one.
            if (_shift != null)
            {
                Toast(t.Format("toast.job_busy", t.Get(_job.NameKey)), "info");
                return;
            }
            if (!_work.CanWork)
            {
                Toast(t.Get("toast.job_need_mission"), "lightbulb");
                return;
            }
            // These fields are set before NextStop, which reads _board and _shift.
            _board = board;
            _job = job;
            _shift = new JobShift(job.Id, job.Stops, job.Pay);
            _passengerAboard = false;
            board.Lock?.Open();
            _context.Sound?.Play2D("ui.mission_start");
            Toast(t.Format("toast.job_started", t.Get(job.NameKey)),
                board.Kind == "taxi" ? "car" : board.Kind == "fire" ? "fire" : "gift");
            NextStop();
        }

        public void Quit()
        {
            if (_shift == null) return;
            Toast(_context.Text.Get("toast.job_quit"), "info");
            EndShift();
        }

        private void Update()
        {
            if (_shift == null) return;
            if (_board == null || _board.Vehicle == null) { EndShift(); return; }
            // With nobody in the seat the hose stops and nothing advances, so a stop only counts
            // with a driver aboard.
            if (!_board.Seat.IsTaken)
            {
                _board.Hose?.Spray(null);
                return;
            }
            Vector3 at = _board.Vehicle.position;
            if (_board.Kind == "fire") { Firefighting(at); return; }
            // For example, a 5 m by 5 m offset gives 50, above 49 (7 squared), so that is not yet
            // an arrival.
            if (new Vector2(at.x - _target.x, at.z - _target.z).sqrMagnitude > ArriveWithin * ArriveWithin) return;
            Arrived();
        }

        private void Arrived()
        {
            LocalizationTable t = _context.Text;
            // The pickup itself is not counted on the shift: the passenger is removed as if
            // boarding, and the target moves to a new drop-off.
            if (_board.Kind == "taxi" && !_passengerAboard)
            {
                _passengerAboard = true;
                if (_passenger != null) Destroy(_passenger);
                _context.Sound?.Play2D("ui.click");
                _target = PickStop(_board.Vehicle.position);
                ShowBeacon();
                Vector3 from = _board.Vehicle.position;
                Toast(t.Format("toast.job_taxi_drop", t.Get(CompassWords.DirectionKey(from, _target)),
                    CompassWords.RoundedMetres(from, _target).ToString()), "car");
                return;
            }
            _context.Sound?.Play2D("ui.coin");
            if (_board.Kind == "taxi")
            {
                _passengerAboard = false;
                // At the drop-off a new passenger is spawned beside the stop and destroyed after
                // five seconds.
                Destroy(Passenger(_target + Vector3.right * 2.5f), 5f);
                Toast(t.Get("toast.job_taxi_dropped"), "person");
            }
            else Toast(t.Get("toast.job_delivered"), "gift");

            // When Arrive reports true the shift is paid and ended; otherwise a new stop is
            // chosen.
            if (_shift.Arrive()) Paid();
            else NextStop();
        }

        private void Firefighting(Vector3 at)
        {
            // Reach requires a live fire; once one is put out, _fire is null and spraying stops.
            bool near = _fire != null
                && new Vector2(at.x - _target.x, at.z - _target.z).sqrMagnitude <= FireReach * FireReach;
            // The nozzle aims a little above the ground at the fire.
            _board.Hose?.Spray(near ? _target + Vector3.up * 1.6f : (Vector3?)null);
            if (!near) return;
            if (!_toldToSpray)
            {
                _toldToSpray = true;
                Toast(_context.Text.Get("toast.job_fire_spray"), "fire");
            }
            // Douse returns true only on the frame the fire goes out, or on later calls once it is
            // already out.
            if (!_fire.Douse(Time.deltaTime, SprayToPutOut)) return;

            _board.Hose?.Spray(null);
            // Cleared so the next frames do not douse a fire that is already destroying itself.
            _fire = null;
            _context.Sound?.Play2D("ui.coin");
            // Advanced before use, so with _tip at 7 it wraps to 0 and shows tip key 1.
            _tip = (_tip + 1) % FireTips;
            Toast(_context.Text.Format("toast.job_fire_out", _context.Text.Get("job.fire.tip." + (_tip + 1))),
                "lightbulb");
            if (_shift.Arrive()) Paid();
            else NextStop();
        }

        private void NextStop()
        {
            Vector3 from = _board.Vehicle.position;
            // along is the lane's direction at the stop, used to place and turn the fire.
            _target = PickStop(from, out Vector3 along);
            if (_board.Kind == "fire")
            {
                // The fire sits beside the road rather than on it.
                _target += Vector3.Cross(Vector3.up, along).normalized * FireFromLane;
                // Cross(up, along) is a level right-hand normal; for along = forward it is +x, so
                // the fire sits 5 m to the right of the lane and is turned to face along it.
                _fire = Shapes.Group("Fire", transform, _target,
                    Quaternion.Euler(0f, Mathf.Atan2(along.x, along.z) * Mathf.Rad2Deg, 0f)).AddComponent<FireSite>();
                _fire.Init(_context.Palette, _context.Sound);
                _toldToSpray = false;
            }
            ShowBeacon();
            LocalizationTable t = _context.Text;
            string way = t.Get(CompassWords.DirectionKey(from, _target));
            string metres = CompassWords.RoundedMetres(from, _target).ToString();
            // Reached counts finished stops, so adding 1 gives the one-based number of the stop
            // now starting.
            string stop = (_shift.Reached + 1).ToString();
            string of = _shift.Stops.ToString();

            if (_board.Kind == "taxi")
            {
                // Any passenger left waiting at the old pickup is removed before a new one is
                // placed 2.5 m to the side.
                if (_passenger != null) Destroy(_passenger);
                _passenger = Passenger(_target + Vector3.right * 2.5f);
                Toast(t.Format("toast.job_taxi_pickup", stop, of, way, metres), "person");
            }
            else if (_board.Kind == "fire")
            {
                Toast(t.Format("toast.job_fire_stop", stop, of, way, metres), "fire");
            }
            else Toast(t.Format("toast.job_delivery_stop", stop, of, way, metres), "gift");
        }

        private void Paid()
        {
            JobDefinition job = _job;
            // The pay toast only shows when Finish returns true, but the shift ends either way.
            if (_work.Finish(job.Id, job.Pay))
            {
                _context.Sound?.Play2D("ui.reward");
                Toast(_context.Text.Format("toast.job_paid", job.Pay.ToString(), _work.Coins.ToString()), "coin");
            }
            EndShift();
        }

        private void EndShift()
        {
            // Runs before _board is cleared, since the hose is reached through the board.
            _board?.Hose?.Spray(null);
            if (_fire != null) Destroy(_fire.gameObject);
            _fire = null;
            _shift = null;
            _board = null;
            _job = null;
            _passengerAboard = false;
            if (_passenger != null) Destroy(_passenger);
            _passenger = null;
            // The beacon is only hidden, so the same one is reused for later shifts.
            if (_beacon != null) _beacon.gameObject.SetActive(false);
        }

        private Vector3 PickStop(Vector3 from) => PickStop(from, out _);

        // A point on a random lane between the nearest and farthest stop distance, or the
        // closest miss after forty tries.
        private Vector3 PickStop(Vector3 from, out Vector3 along)
        {
            along = Vector3.forward;
            // With no lanes the stop is simply 60 m along world +z, with along left as forward.
            if (_lanes == null || _lanes.Count == 0)
                return from + Vector3.forward * NearestStop;
            // Kept only as a fallback when no lane is far enough — the closest one found.
            Vector3 nearest = Vector3.zero;
            Vector3 nearestAlong = along;
            float closest = float.MaxValue;
            for (int attempt = 0; attempt < 40; attempt++)
            {
                LoopPath lane = _lanes[_random.Next(_lanes.Count)];
                float at = (float)_random.NextDouble() * lane.Length;
                Vector3 point = lane.PointAt(at);
                Vector3 travel = lane.DirectionAt(at);
                float far = Vector2.Distance(new Vector2(point.x, point.z), new Vector2(from.x, from.z));
                if (far >= NearestStop && far <= FarthestStop)
                {
                    along = travel;
                    return point;
                }
                // How far outside the band the point falls: 40 m away gives 20, and 200 m gives
                // 30.
                float off = far < NearestStop ? NearestStop - far : far - FarthestStop;
                // closest starts at MaxValue, so the first attempt always fills nearest and the
                // fallback is never the zero vector while lanes exist.
                if (off < closest)
                {
                    closest = off;
                    nearest = point;
                    nearestAlong = travel;
                }
            }
            along = nearestAlong;
            return nearest;
        }

        private void ShowBeacon()
        {
            _beacon.position = _target;
            // The ring is 14 units across, a radius of 7; scaling by 16/7 widens that radius to 16
            // m, so for fires the ring shows the hose's reach.
            float spread = _board != null && _board.Kind == "fire" ? FireReach / 7f : 1f;
            _beacon.localScale = new Vector3(spread, 1f, spread);
            _beacon.gameObject.SetActive(true);
        }

        // A ring with a glowing column and a bobbing crown, hidden until a stop is shown.
        private Transform BuildBeacon()
        {
            GreyboxPalette palette = _context.Palette;
            Material glow = palette.Get(new Color(0.35f, 0.95f, 0.6f), glow: true);
            // Parented to the director, with one beacon shared by every stop.
            Transform group = Shapes.Group("JobStop", transform).transform;
            Shapes.Visual(PrimitiveType.Cylinder, "Ring", group, new Vector3(0f, 0.05f, 0f),
                new Vector3(14f, 0.03f, 14f), palette.Get(new Color(0.3f, 0.85f, 0.55f)));
            Shapes.Visual(PrimitiveType.Cylinder, "Inner", group, new Vector3(0f, 0.07f, 0f),
                new Vector3(11.900001f, 0.03f, 11.900001f), palette.Get(new Color(0.22f, 0.24f, 0.28f)));
            Shapes.Visual(PrimitiveType.Cylinder, "Column", group, new Vector3(0f, 10f, 0f),
                new Vector3(0.5f, 10f, 0.5f), glow);
            Spinner crown = Shapes.Visual(PrimitiveType.Sphere, "Crown", group, new Vector3(0f, 20.5f, 0f),
                Vector3.one * 1.4f, glow).AddComponent<Spinner>();
            crown.bobAmplitude = 0.4f;
            crown.bobSpeed = 2f;
            group.gameObject.SetActive(false);
            return group;
        }

        private GameObject Passenger(Vector3 at)
        {
            GreyboxPalette palette = _context.Palette;
            GameObject body = Shapes.Group("Passenger", transform, at,
                Quaternion.Euler(0f, _random.Next(360), 0f));
            var colours = new CharacterColors
            {
                Shirt = PassengerShirts[_random.Next(PassengerShirts.Length)],
                Skin = Skins[_random.Next(Skins.Length)],
                Trousers = new Color(0.25f, 0.3f, 0.45f)
            };
            // Only the red channel varies, from 0.25 to 0.65, giving hair from dark to auburn
            // browns; the brows are derived from the same colour.
            var hair = new Color(0.25f + (float)_random.NextDouble() * 0.4f, 0.17f, 0.1f);
            CharacterRig rig = CharacterBody.Build(body.transform, colours, palette,
                new FaceStyle { Skin = colours.Skin, Brows = CartoonHead.BrowColour(hair), Nose = "button" });
            Transform hairRoot = Shapes.Group("Hair", rig.HeadCentre).transform;
            DralaRia.Game.Player.AppearanceLooks.Hair(
                PassengerHair[_random.Next(PassengerHair.Length)], hairRoot, palette.Get(hair), false, palette);
            // One hand up, hailing a ride.
            rig.RightArm.localRotation = Quaternion.Euler(0f, 0f, 150f);
            return body;
        }

        /// <summary>
        /// Every toast goes to all players, not only the driver.
        /// </summary>
        private void Toast(string text, string icon) => _context.Players.ToastAll(text, icon);
    }
}
