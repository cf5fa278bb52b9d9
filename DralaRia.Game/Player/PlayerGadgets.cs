using System.Collections.Generic;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Characters;
using DralaRia.Game.Controls;
using DralaRia.Game.Interaction;
using DralaRia.Game.PhysicsTools;
using DralaRia.Game.World;
using DralaRia.Missions.Runtime;
using DralaRia.Progression.Cosmetics;
using UnityEngine;

namespace DralaRia.Game.Player
{
    /// <summary>
    /// What one player can <b>do</b> because of what they are wearing: the powers
    /// behind their cosmetics.
    /// </summary>
    /// <remarks>
    /// A skin changes how a body <b>looks</b>. This changes what it can
    /// <b>do</b>, and separating the two keeps both plain. <see cref="Wardrobe"/>
    /// decides what someone wears; this asks that wardrobe which powers the worn
    /// items carry and switches them on. Change the outfit and the powers are
    /// refreshed on the next frame.
    ///
    /// Frost walk moves the body, so it runs in <see cref="FixedUpdate"/>, because
    /// a player is a body in the physics world and that world only advances in
    /// fixed steps. The movement settings (<see cref="PlayerMotor.JumpBoost"/>,
    /// <see cref="PlayerMotor.FallGravityScale"/>, <see cref="PlayerMotor.AirJumps"/>,
    /// <see cref="PlayerMotor.GlideSpeed"/>) are plain numbers handed to the motor
    /// when the powers are refreshed. Everything else — the parachute, the
    /// helicopter, the clue <i>arrow</i>, the pressed gadgets — runs in
    /// <see cref="Update"/>.
    /// </remarks>
    public sealed class PlayerGadgets : MonoBehaviour
    {
        // ----------------------------------------------------------------- Frost walk
        //
        // A floor of ice laid under someone's feet wherever they stand on the
        // water. It melts, so it has to be remade as they move, and it is cheap
        // because only a limited number of slabs ever exist. Unlike the other
        // powers this one is not set once by `_dirty`: whether the ice is *laid*
        // depends on where the player is that very step, so it is rechecked
        // every step instead of once.
        private const float IceSize = 2.2f;
        private const float IceThickness = 0.3f;
        private const float IceReach = 0.9f;
        /// <summary>How long laid ice lasts, and how long it shrinks for at the end of that.</summary>
        private const float IceLasts = 8f;
        private const float IceMelts = 1.5f;
        private const int IceSlabs = 40;
        private readonly List<Transform> _ice = new List<Transform>();
        private readonly List<float> _iceSince = new List<float>();
        private Transform _iceHolder;

        private const float IceAbove = 1.2f;    // this far above it and you are not on it
        private const float IceBelow = 1.6f;    // enough to find the surface from a fall
        private void FixedUpdate()
        {
            // Frost walk is skipped without a motor or body, and while seated, since a seat moves
            // the player on its own terms. Every test below runs each physics step, never only on
            // an outfit change.
            if (!Has("frost_walk") || _motor == null || _motor.Body == null || _motor.IsSeated)
            {
                return;
            }
            // Ice is laid only where the player would otherwise come to rest on the
            // water: <i>beside</i> the sea it is just a puddle to wade.
            if (_swimmer == null || _swimmer.Sea == null || _rewindClock >= 0f)
            {
                return;
            }
            var sea = _swimmer.Sea;
            var body = _motor.Body;
            var position = body.position;
            if (!sea.Contains(position))
            {
                return;
            }
            // Height of the body above the water plane. With the surface at 0 and the body at 0.5,
            // the gap is 0.5, so ice is laid. At 1.5 the player is on something else, and at -2
            // they are well under.
            var gap = position.y - sea.SurfaceY;
            if (gap > IceAbove || gap < -IceBelow)
            {
                return;   // under the water, or up on something else: not standing on it
            }
            // Rising is a jump or a swim's stroke, and freezing it too would put the
            // player on a pillar of their own making.
            if (gap > 0.1f && PhysicsCompat.GetVelocity(body).y > 0.5f)
            {
                return;
            }
            // Anyone at or below the surface is set on the <i>top</i> of the ice,
            // at any speed, rather than only once they are moving. That is why they
            // stop at all.
            if (gap < 0.02f)
            {
                // Lifted 0.02 above the surface, which is just onto the top face of a slab centred
                // half its thickness below the water.
                var topped = new Vector3(position.x, sea.SurfaceY + 0.02f, position.z);
                body.position = topped;
                var still = PhysicsCompat.GetVelocity(body);
                // Only falling speed is cancelled, so a jump started from the ice still leaves the
                // ice.
                if (still.y < 0f)    // any upward speed is the jump or the stroke just given
                {
                    PhysicsCompat.SetVelocity(body, new Vector3(still.x, 0f, still.z));
                }
                // Mid-stroke they are still swimming. Put them back down on the ice;
                // the walk continues from there over solid ground.
                if (_motor.IsSwimming)
                {
                    _motor.StopSwimming();
                }
            }
            // The slab is placed at the surface point directly under the body, whatever height the
            // body itself is at.
            FreezeUnder(new Vector3(position.x, sea.SurfaceY, position.z));
        }

        private void FreezeUnder(Vector3 surface)
        {
            // Topped up rather than left to run out: while they stand there they are
            // walking on it. Only once they have moved off does this stop and it
            // melt like the rest.
            for (var i = 0; i < _ice.Count; i++)
            {
                var slab = _ice[i];
                if (slab == null || !slab.gameObject.activeSelf)
                {
                    continue;
                }
                // Only the horizontal distance counts. A slab within 0.9 (IceReach) sideways is
                // the one underfoot, and its clock is reset instead of laying another.
                var flat = slab.position - surface;
                flat.y = 0f;
                if (flat.sqrMagnitude <= IceReach * IceReach)
                {
                    // Resetting the laid time keeps its age at zero, so MeltIce never starts
                    // shrinking a slab that is still being stood on.
                    _iceSince[i] = Time.time;          // under them still: hold it
                    return;
                }
            }
            // No slab was close enough, so a new or reused one is laid here.
            var index = FreeSlab();
            var disk = _ice[index];
            // Centred half its thickness below the surface, so its top face sits exactly at the
            // water line.
            disk.position = surface - Vector3.up * (IceThickness * 0.5f);
            // The scale is set again because a reused slab may have been shrunk partway through
            // melting.
            disk.localScale = new Vector3(IceSize, IceThickness, IceSize);
            disk.gameObject.SetActive(true);
            _iceSince[index] = Time.time;
        }

        /// <summary>The first slab that is not holding any ice, or the oldest one when all are out.</summary>
        private int FreeSlab()
        {
            // An inactive slab has fully melted or was switched off, so it can be reused before
            // anything new is built.
            for (var i = 0; i < _ice.Count; i++)
            {
                if (_ice[i] != null && !_ice[i].gameObject.activeSelf)
                {
                    return i;
                }
            }
            // The pool grows one slab at a time up to IceSlabs (40). After that, nothing new is
            // built.
            if (_ice.Count < IceSlabs)
            {
                if (_iceHolder == null)
                {
                    // Seat numbers start at 0, so the first player's holder is named with 1.
                    _iceHolder = new GameObject("FrostIce_P" + (_seat + 1)).transform;
                }
                // The sea's own blue, lightened, so it reads as ice on it rather than
                // as a platform floating there.
                var ice = _context.Palette.Get(new Color(0.78f, 0.93f, 1f), false);
                var made = Shapes.Solid(PrimitiveType.Cube, "Ice", _iceHolder, Vector3.zero,
                    new Vector3(IceSize, IceThickness, IceSize), ice);
                _ice.Add(made.transform);
                // The caller overwrites this time straight away; it is set so the two lists always
                // stay the same length and share an index.
                _iceSince.Add(Time.time);
                return _ice.Count - 1;
            }
            // They have walked further than this many can be under their feet at
            // once, so the oldest of them goes to make room for the newest.
            var oldest = 0;
            // All 40 slabs are in use, so the one with the oldest laid time is taken over, even if
            // it is still visible.
            for (var i = 1; i < _ice.Count; i++)
            {
                if (_iceSince[i] < _iceSince[oldest])
                {
                    oldest = i;
                }
            }
            return oldest;
        }

        private void MeltIce()
        {
            // Read once for the loop. Without the power, every slab is switched off on the next
            // frame.
            var frost = Has("frost_walk");
            for (var i = 0; i < _ice.Count; i++)
            {
                var slab = _ice[i];
                if (slab == null || !slab.gameObject.activeSelf)
                {
                    continue;
                }
                // Age since last stood on. Up to 8 seconds it stands at full size, and from 8 to
                // 9.5 it shrinks, after which it is switched off.
                var age = Time.time - _iceSince[i];
                if (!frost || age > IceLasts + IceMelts)
                {
                    slab.gameObject.SetActive(false);     // off the gadget, or gone quite
                    continue;
                }
                if (age <= IceLasts)
                {
                    continue;                              // laid and standing: leave it be
                }
                // Not under anyone any more: shrink to a scrap and be gone, the way
                // a footprint in the snow does rather than the way a door blows off.
                var left = IceSize * (1f - (age - IceLasts) / IceMelts);
                // Kept to at least 0.05 so the scale never reaches zero or goes negative in the
                // last frame before it is switched off.
                slab.localScale = new Vector3(Mathf.Max(0.05f, left),
                    IceThickness, Mathf.Max(0.05f, left));
            }
        }


        // ----------------------------------------------------------------- The pocket
        //
        // Anything held can be put away and carried anywhere the player goes,
        // but only a few things at a time.
        //
        // The Grabbable itself stays the one it always was — it is switched
        // off, so nothing else in the game can reach it, and switched back on
        // when it is taken out.
        private const int PocketSize = 5;
        /// <summary>
        /// Put in last, taken out first. Items stay inactive in the scene, not destroyed.
        /// </summary>
        private readonly List<Grabbable> _pocket = new List<Grabbable>();

        /// <summary>
        /// Seconds a successful gadget blocks the next press, so one held button does not fire it
        /// every frame.
        /// </summary>
        private const float PressPause = 0.35f;
        private float _pressReady;

        private void UpdatePressed()
        {
            // The trail is recorded every frame before any early return, so the rewind has a path
            // even while the button is never pressed.
            RecordTrail();
            // While a rewind plays, every other gadget waits.
            if (_rewindClock >= 0f)
            {
                PlayRewind();
                return;
            }
            if (_input == null || _local == null || _motor == null || !_input.Current.GadgetPressed)
            {
                return;
            }
            if (Time.time < _pressReady || _local.IsInMenu || _local.Dialogue.IsOpen)
            {
                return;
            }
            if (_motor.IsSeated || _motor.IsHeldByOther)
            {
                return;   // not while steering, not while being carried along
            }

            // Tried in the order GadgetPowers.Pressed gives. A gadget that returns false lets the
            // next worn one have the press.
            foreach (var power in GadgetPowers.Pressed)
            {
                if (Has(power) && Use(power))
                {
                    _pressReady = Time.time + PressPause;
                    return;     // one gadget per press
                }
            }
        }

        /// <summary>
        /// Returning true means the press was spent, even when the result was only a message.
        /// </summary>
        private bool Use(string power)
        {
            switch (power)
            {
                case "pocket": return UsePocket();
                case "portal": return UsePortal();
                case "regroup": return UseWhistle();
                case "rewind": return StartRewind();
                default: return false;
            }
        }

        /// <summary>Take the last thing put away out, or put away the one in hand.</summary>
        private bool UsePocket()
        {
            if (_hands == null)
            {
                return false;
            }
            // What is in hand goes in first; otherwise the last thing put in comes out.
            var held = _hands.Held(HandSide.Right) ?? _hands.Held(HandSide.Left);
            if (held != null)
            {
                if (held.InteractableId.StartsWith("player."))
                {
                    return false;       // that is somebody, not something
                }
                if (_pocket.Count >= PocketSize)
                {
                    Say("gadget.pocket.full", "sparkle");
                    // A full pocket still counts as a used press, so the message is not repeated
                    // every frame while the button is held.
                    return true;
                }
                _hands.ReleaseAll();
                // If releasing did not leave it free, it is not hidden or added, so the pocket
                // never holds something another hand still has.
                if (held.IsHeld)
                {
                    return true;    // the server will have handed it out again already
                }
                held.gameObject.SetActive(false);
                _pocket.Add(held);
                return true;
            }
            // Entries whose objects were destroyed while put away are dropped before counting.
            // Otherwise one could be taken out as null.
            _pocket.RemoveAll(thing => thing == null);
            if (_pocket.Count == 0)
            {
                return false;
            }
            var last = _pocket[_pocket.Count - 1];
            _pocket.RemoveAt(_pocket.Count - 1);
            TakeOut(last);
            return true;
        }

        private void TakeOut(Grabbable thing)
        {
            // Under an inactive parent it would stay hidden even once active itself, so it is
            // moved to the scene root, keeping its world position.
            if (thing.transform.parent != null && !thing.transform.parent.gameObject.activeInHierarchy)
            {
                // Back to the world rather than into wherever it was first dropped.
                thing.transform.SetParent(null, true);
            }
            thing.gameObject.SetActive(true);
            // IceThickness (0.3) only serves as the smallest size assumed for anything taken out.
            var size = IceThickness;
            foreach (var col in thing.Colliders)
            {
                if (col != null)
                {
                    // The largest collider's half-diagonal stands for the item's size.
                    size = Mathf.Max(size, col.bounds.extents.magnitude);
                }
            }
            var forward = transform.forward;
            forward.y = 0f;
            // If they face straight up or down, the flattened facing is near zero, so world
            // forward is used.
            forward = forward.sqrMagnitude > 0.01f ? forward.normalized : Vector3.forward;
            // Out in front, lifted up so it can land rather than being dropped
            // through the floor when it is bigger than the place it lands in.
            var at = transform.position + forward * (0.7f + size)
                + Vector3.up * Mathf.Max(1f, size);
            thing.transform.position = at;
            if (thing.Body != null)
            {
                // The body is moved as well as the transform, and its speeds cleared, so it does
                // not carry the motion it had when it was put away.
                thing.Body.position = at;
                PhysicsCompat.SetVelocity(thing.Body, Vector3.zero);
                thing.Body.angularVelocity = Vector3.zero;
            }
        }

        private void EmptyPocket()
        {
            // Taken out newest first, one by one, so every item returns to the world.
            while (_pocket.Count > 0)
            {
                var last = _pocket[_pocket.Count - 1];
                _pocket.RemoveAt(_pocket.Count - 1);
                if (last != null)
                {
                    TakeOut(last);      // taking one thing out is taking everything out
                }
            }
        }

        // ----------------------------------------------------------------- The portal

        /// <summary>One per player, and only this player's.</summary>
        ///
        /// <remarks>
        /// Pressing with none out places one where they are standing; pressing
        /// while standing next to the one already there packs it away instead,
        /// which is the easiest way to pick it up again without a separate
        /// button. Standing anywhere else and pressing it moves the portal here
        /// and transfers them over to where it was.
        /// </remarks>
        private const float PortalNear = 3f;

        private Transform _portal;

        private bool UsePortal()
        {
            var here = transform.position;
            if (_portal == null || !_portal.gameObject.activeSelf)
            {
                PlacePortal(here);
                Say("gadget.portal.placed", "sparkle");
                return true;
            }
            var at = _portal.position;
            // Compared squared, so within 3 units means packing it away.
            if ((at - here).sqrMagnitude < PortalNear * PortalNear)
            {
                _portal.gameObject.SetActive(false);
                return true;
            }
            if (_hands != null)
            {
                _hands.ReleaseAll();    // otherwise the thing taken along is the one left behind
            }
            // The portal moves to where they stand before they go, so the two spots trade places
            // and pressing again brings them back.
            PlacePortal(here);
            // The 0.15 lift keeps them from arriving inside the ground under the ring.
            _motor.Teleport(at + Vector3.up * 0.15f, transform.rotation);
            _trail.Clear();             // the old trail goes through walls to reach here
            return true;
        }

        private void PlacePortal(Vector3 at)
        {
            if (_portal == null)
            {
                _portal = BuildPortal();
            }
            // A 0.03 lift keeps the flat discs from sitting inside the ground they are laid on.
            _portal.position = at + Vector3.up * 0.03f;
            if (!_portal.gameObject.activeSelf)
            {
                // Only switched on after it is where it belongs, so it is never seen
                // for a frame somewhere else first.
                _portal.gameObject.SetActive(true);
            }
        }

        private Transform BuildPortal()
        {
            var root = new GameObject("GadgetPortal_P" + (_seat + 1)).transform;
            var kit = new Kit(root, _context.Palette);
            var violet = _context.Palette.Get(new Color(0.62f, 0.38f, 0.95f), true);
            // A ring on the ground, a glowing disc inside it, and sparks above
            // that — visible from across the grass while the player is somewhere
            // else, which is the only time it is wanted.
            kit.Cyl(new Color(0.95f, 0.72f, 0.25f), 0f, 0f, 0f, 1.5f, 0.02f, 1.5f, 0f, 0f, 0f);
            kit.Cyl(violet, 0f, 0.02f, 0f, 1.3f, 0.02f, 1.3f, 0f, 0f, 0f);
            kit.Cyl(_context.Palette.Get(new Color(0.85f, 0.75f, 1f), true), 0f, 0.03f, 0f, 0.6f, 0.02f, 0.6f, 0f, 0f, 0f);
            var sparks = Shapes.Group("Sparks", root, Vector3.zero).transform;
            var spark = new Kit(sparks, _context.Palette);
            for (var i = 0; i < 6; i++)
            {
                // Six sparks, 60° apart, on a ring of radius 0.65. Alternate sparks sit at 0.3 and
                // 0.65 high.
                var angle = i * 60f * Mathf.Deg2Rad;
                spark.Sphere(violet, Mathf.Cos(angle) * 0.65f, 0.3f + (i % 2) * 0.35f,
                    Mathf.Sin(angle) * 0.65f, 0.1f, 0.1f, 0.1f);
            }
            return root;
        }

        private void UpdatePortal()
        {
            if (_portal == null || !_portal.gameObject.activeSelf || _portal.childCount == 0)
            {
                return;
            }
            // Found by the name given in BuildPortal. Renaming that group stops the sparks
            // turning.
            var sparks = _portal.Find("Sparks");
            if (sparks != null)
            {
                // 120° a second: one turn every three seconds, whatever the frame rate.
                sparks.Rotate(0f, 120f * Time.deltaTime, 0f, Space.Self);
            }
        }

        // ------------------------------------------------------------ The whistle

        /// <summary>
        /// Go to another player, rather than having to walk there.
        ///
        /// A teleport rather than a carry, and that is the point of the
        /// difference between the two powers: being carried shows it
        /// happening, where this is a shortcut and so they just arrive.
        /// </summary>
        private bool UseWhistle()
        {
            LocalPlayer near = null;
            if (_context != null)
            {
                // The first other active player in the list is taken, not the nearest one.
                foreach (var other in _context.Players.All)
                {
                    if (other != null && other != _local && other.isActiveAndEnabled)
                    {
                        near = other;
                        break;
                    }
                }
            }
            if (near == null)
            {
                Say("gadget.regroup.alone", "ring");
                // Counted as used, so the press pauses and the message is not repeated every
                // frame.
                return true;
            }
            var there = near.transform.position;
            var facing = near.transform.forward;
            facing.y = 0f;
            facing = facing.sqrMagnitude > 0.01f ? facing.normalized : Vector3.forward;
            if (_hands != null)
            {
                _hands.ReleaseAll();    // would otherwise come along holding theirs
            }
            // A couple of steps short rather than on top of them: arriving inside
            // their body would shove both of them apart.
            _motor.Teleport(there - facing * 1.4f + Vector3.up * 0.2f,
                Quaternion.LookRotation(facing, Vector3.up));
            _trail.Clear();             // a trail of a crossing would walk them back through it
            return true;
        }

        // ------------------------------------------------------------- The rewind

        private const float RewindSeconds = 8f;
        private const float TrailStep = 0.2f;
        private const float RewindPlaySeconds = 0.9f;
        private const float RewindPause = 2f;

        /// <summary>Where they have been lately, oldest first.</summary>
        private readonly List<Vector3> _trail = new List<Vector3>();
        /// <summary>The same path back, with where they are now first.</summary>
        private readonly List<Vector3> _rewindPath = new List<Vector3>();
        private float _seenTeleport = -100f;
        private float _rewindClock = -1f;

        private void RecordTrail()
        {
            if (_motor == null || !Has("rewind"))
            {
                _trail.Clear();
                return;
            }
            // A crossing is not a path anyone walked: two steps either side of a
            // portal are somewhere they never were on foot, and being taken the way
            // back would walk them through whatever lies between.
            if (!Mathf.Approximately(_motor.LastTeleportTime, _seenTeleport)
                || _motor.IsSeated)    // riding is not walking either
            {
                _seenTeleport = _motor.LastTeleportTime;
                _trail.Clear();
            }
            // A point is due only every TrailStep (0.2 s), so the list holds positions over time,
            // not one per frame.
            if (_rewindClock >= 0f || Time.time < _nextTrail)
            {
                return;          // not while rewinding itself: that is this, reversed
            }
            _nextTrail = Time.time + TrailStep;
            var here = transform.position;
            // Less than 0.05 moved since the last point adds nothing, so standing still does not
            // fill the trail with copies.
            if (_trail.Count > 0 && (_trail[_trail.Count - 1] - here).sqrMagnitude < 0.05f * 0.05f)
            {
                return;          // not walked: there is nothing there to go back over
            }
            _trail.Add(here);
            // 8 / 0.2 = 40 points at most. Older ones are dropped from the front.
            var most = Mathf.RoundToInt(RewindSeconds / TrailStep);
            if (_trail.Count > most)
            {
                _trail.RemoveRange(0, _trail.Count - most);
            }
        }

        private bool StartRewind()
        {
            // Fewer than 3 points and there is nothing to replay. With at least 3, the path below
            // has at least 4 entries, enough for the segment lookup in PlayRewind.
            if (_trail.Count < 3 || _motor.IsSwimming)
            {
                return false;        // nowhere to be wound back to
            }
            if (_hands != null)
            {
                _hands.ReleaseAll();
            }
            _rewindPath.Clear();
            // The current position goes first, so the replay starts where they stand, not with a
            // jump to the last recorded point.
            _rewindPath.Add(transform.position);
            for (var i = _trail.Count - 1; i >= 0; i--)
            {
                _rewindPath.Add(_trail[i]);
            }
            _trail.Clear();
            // Starting at 0 marks the rewind as playing. -1 means idle, which is what every `>= 0`
            // check tests.
            _rewindClock = 0f;
            // The rotor's fast spin is cleared, so the rewind does not start with the air-jump
            // spin.
            _spinFast = 0f;
            return true;
        }

        private void PlayRewind()
        {
            _rewindClock += Time.deltaTime;
            var t = Mathf.Clamp01(_rewindClock / RewindPlaySeconds);
            // The whole path is crossed in 0.9 s, however long it is. With 11 points at t = 0.5,
            // along = 5, halfway through the path.
            var along = t * (_rewindPath.Count - 1);
            // Capped at Count − 2 so that at t = 1 it uses the last segment with a fraction of 1,
            // never an index past the end.
            var i = Mathf.Min(Mathf.FloorToInt(along), _rewindPath.Count - 2);
            _motor.CarryTo(Vector3.Lerp(_rewindPath[i], _rewindPath[i + 1], along - i)
                + Vector3.up * 0.05f);
            if (t < 1f)
            {
                return;
            }
            // Only once the end is reached is the player handed back to normal movement.
            _motor.StopBeingCarried();
            _rewindClock = -1f;
            // Two seconds before another gadget, so a rewind cannot be chained into the next
            // straight away.
            _pressReady = Time.time + RewindPause;
        }


        /// <summary>When the next point of the trail is due.</summary>
        private float _nextTrail;


        // Every jump a player makes uses the settings on their own motor, so this
        // says how high a jump goes and how slowly a jumper falls, as plain numbers
        // the motor reads.
        private const float FeatherJumpBoost = 1.9f;
        private const float FeatherFall = 0.45f;

        // ---------------------------------------------------------------- The clues
        //
        // `pathfinder` points at somewhere to go next. `see_secrets` shows the
        // hidden places nearby that have not been found yet.
        private DralaRia.Game.Bootstrap.GameContext _context;
        private DralaRia.Progression.Cosmetics.Wardrobe _wardrobe;
        private int _seat;
        private LocalPlayer _local;
        private IPlayerInputSource _input;
        private PlayerMotor _motor;
        private PlayerHands _hands;
        private Swimmer _swimmer;
        private readonly HashSet<string> _powers = new HashSet<string>();
        private float _lookAgain;
        // ---------------------------------------------------------------- The jump
        //
        // Extra jumps in the air, so that jumping is what there is to do up there.
        private const int SpinJumps = 2;
        // ------------------------------------------------------------ The parachute
        //
        // Gliding is the motor's, because it is a change to how gravity and a
        // jump work and nothing else could do that. This is only the half of it
        // anyone looking at the player can see: the canopy opening above, and
        // the bundle on the back put away while it is out.
        private Transform _canopy;
        private Transform _furled;
        // ----------------------------------------------------------------- The helicopter
        //
        // It turns slowly on the ground, faster in the air, and fast just after
        // an air jump, which is the one moment watching it is the point of it.
        private const float GlideSinkSpeed = 1.6f;   // down a little, never to nothing
        private Transform _rotor;
        private float _spinFast;
        // ---------------------------------------------------------- Strength
        //
        // The hands read `Strength` when they need it, so setting it here is the
        // whole of what changing it has to say. `Swimmer.Stamina` is set the same
        // way for the dolphin.
        private const float TitanStrength = 3f;
        private const float DolphinStamina = 6f;

        // ------------------------------------------------------------------ The secrets
        private const float SecretSight = 90f;        // how far away a secret still shows
        private const int SecretColumns = 6;          // only this many secrets are shown at once

        // ----------------------------------------------------------------- Pathfinder
        //
        // Points at the nearest person with a mission to give or to hand in, or,
        // when there is nobody, at the nearest lit beacon.
        private Vector3? _clue;

        private const float ArrowHeight = 2.35f;     // above the head, not in it
        private const float ArrowNear = 4f;          // already there: nothing to point at
        private Transform _arrow;
        private Transform _columnHolder;
        private readonly List<GameObject> _columns = new List<GameObject>();


        private void OnAirJump()
        {
            // Seconds of fast rotor spin after each air jump, counted down in Update.
            _spinFast = 0.7f;
        }

        /// <summary>
        /// EmptyPocket runs here so put-away items come back into the world, not left inactive
        /// after this player is gone.
        /// </summary>
        private void OnDestroy()
        {
            if (_wardrobe != null)
            {
                _wardrobe.Changed -= MarkDirty;
            }
            if (_motor != null)
            {
                _motor.AirJumped -= OnAirJump;
            }
            if (_columnHolder != null)
            {
                Destroy(_columnHolder.gameObject);
            }
            EmptyPocket();
            if (_portal != null)
            {
                Destroy(_portal.gameObject);
            }
            if (_iceHolder != null)
            {
                Destroy(_iceHolder.gameObject);
            }
        }
        private bool _dirty = true;

        /// <summary>
        /// Each call subscribes again, so calling it twice would make every event fire twice here.
        /// </summary>
        public void Init(DralaRia.Game.Bootstrap.GameContext context,
            DralaRia.Progression.Cosmetics.Wardrobe wardrobe, int seat, LocalPlayer local,
            IPlayerInputSource input, PlayerMotor motor, PlayerHands hands)
        {
            _context = context;
            _local = local;
            _input = input;
            _wardrobe = wardrobe;
            _seat = seat;
            _motor = motor;
            _hands = hands;
            if (_wardrobe != null)
            {
                _wardrobe.Changed += MarkDirty;
            }
            if (_motor != null)
            {
                _motor.AirJumped += OnAirJump;
            }
        }

        private void MarkDirty()
        {
            // Refreshed next frame rather than here, because several changes of
            // mind at once are still one refresh rather than several.
            _dirty = true;
        }

        // ---------------------------------------------------------- The apply step

        private bool Has(string power)
        {
            return _powers.Contains(power);
        }

        private void Update()
        {
            if (_dirty)
            {
                Refresh();
            }
            if (Time.time >= _lookAgain)
            {
                // The lookups below run at most every 0.4 s, not every frame.
                _lookAgain = Time.time + 0.4f;
                // Fetched late because Swimmer is added to this same prefab, and a
                // reference taken in Awake could be to nothing at all.
                if (_swimmer == null)
                {
                    _swimmer = GetComponent<Swimmer>();
                }
                if (_swimmer != null)
                {
                    // The stamina is reset to 1 whenever the power is not worn, not left at the
                    // dolphin value.
                    _swimmer.Stamina = Has("dolphin") ? DolphinStamina : 1f;
                }
                // Looked up once rather than every frame: once found, they are kept
                // until the powers are refreshed.
                if (_canopy == null && Has("glide"))
                {
                    _canopy = FindPart("Canopy");
                }
                if (_furled == null && Has("glide"))
                {
                    _furled = FindPart("Furled");
                }
                if (_rotor == null && Has("air_spin"))
                {
                    _rotor = FindPart("Rotor");
                }
                // And only while the power is worn: most avatars never have it,
                // and searching for something that is never used is work thrown
                // away a few times a second for the whole session.
                if (Has("pathfinder"))
                {
                    _clue = NextClue();
                }
                if (Has("see_secrets"))
                {
                    ShowSecrets();
                }
            }

            // Up while the chute is out.
            var gliding = _motor != null && _motor.IsGliding;
            if (_canopy != null && _canopy.gameObject.activeSelf != gliding)
            {
                _canopy.gameObject.SetActive(gliding);
            }
            // The bundle is shown exactly when the canopy is hidden, and the other way round.
            if (_furled != null && _furled.gameObject.activeSelf == gliding)
            {
                // While the chute is out the bundle on the back goes; when it
                // is furled again the canopy goes.
                _furled.gameObject.SetActive(!gliding);
            }
            if (_rotor != null)
            {
                _spinFast = Mathf.Max(0f, _spinFast - Time.deltaTime);
                // 1600° a second just after an air jump, 520 in the air, 90 on the ground.
                var spin = _spinFast > 0f ? 1600f : (_motor != null && !_motor.IsGrounded ? 520f : 90f);
                // Degrees a second, each frame; so the speed reads as turns a second of the
                // blades rather than depending on how long went by.
                _rotor.Rotate(0f, spin * Time.deltaTime, 0f, Space.Self);
            }
            UpdateArrow();
            UpdatePressed();
            UpdatePortal();
            MeltIce();
        }

        private void Refresh()
        {
            // Cleared first, so a change raised during the refresh marks it for the following
            // frame, not lost.
            _dirty = false;

            // Rebuilt from scratch on every refresh, so a removed item takes its power with it.
            // Duplicate powers count once.
            _powers.Clear();
            if (_wardrobe != null)
            {
                foreach (var worn in _wardrobe.WornBy(_seat))
                {
                    if (!string.IsNullOrEmpty(worn.Power))
                    {
                        _powers.Add(worn.Power);
                    }
                }
            }

            if (_motor != null)
            {
                _motor.JumpBoost = Has("feather_jump") ? FeatherJumpBoost : 1f;
                _motor.FallGravityScale = Has("feather_jump") ? FeatherFall : 1f;
                _motor.AirJumps = Has("air_spin") ? SpinJumps : 0;
                // Null means no glide, not a glide speed of zero.
                _motor.GlideSpeed = Has("glide") ? GlideSinkSpeed : (float?)null;
            }
            if (_hands != null)
            {
                _hands.Strength = Has("titan") ? TitanStrength : 1f;
            }
            // With the references cleared and the clock at 0, the next Update looks for the parts
            // again straight away.
            _canopy = _furled = _rotor = null;   // the prefab may differ; look again
            _lookAgain = 0f;
            if (!Has("pathfinder"))
            {
                _clue = null;
            }
            if (!Has("see_secrets"))
            {
                // Passing 0 hides every column.
                HideColumns(0);
            }
            // Let it go if the power went: away with the costume, the pocket has
            // to come back out with it rather than the gadget disappearing first
            // and the insides after it.
            if (!Has("pocket"))
            {
                EmptyPocket();
            }
            // Packed away if the power went: left behind, a portal that nobody
            // can use any more.
            if (!Has("portal") && _portal != null)
            {
                _portal.gameObject.SetActive(false);
            }
        }

        private void Say(string key, string icon = "sparkle")
        {
            if (_local != null && _context != null)
            {
                _local.Toasts.Push(_context.Text.Get(key), icon);
            }
        }

        private Transform FindPart(string partName)
        {
            foreach (var t in GetComponentsInChildren<Transform>(true))
            {
                if (t.name == partName)
                {
                    return t;
                }
            }
            return null;
        }

        private Vector3? NextClue()
        {
            // Without a map, there is no clue and the arrow hides.
            var maps = _context?.Maps;
            if (maps == null)
            {
                return null;
            }
            var here = transform.position;
            Vector3? clue = null;
            var nearest = float.MaxValue;
            foreach (var person in maps.People)
            {
                if (person == null || !person.isActiveAndEnabled)
                {
                    continue;
                }
                // Having a mission to give or to take back is the reason to be sent
                // to them, so everybody else is left out.
                if (person.Marker != NpcMarker.NewMission && person.Marker != NpcMarker.MissionStep)
                {
                    continue;
                }
                var at = person.transform.position - here;
                // People and beacons share `nearest`, but beacons are only reached when no person
                // matched, so it is still MaxValue then.
                if (at.sqrMagnitude >= nearest)
                {
                    continue;
                }
                nearest = at.sqrMagnitude;
                clue = person.transform.position;
            }
            if (clue.HasValue)
            {
                return clue;
            }
            foreach (var beacon in maps.Beacons)
            {
                if (beacon == null || !beacon.IsLit)
                {
                    continue;
                }
                var at = beacon.transform.position - here;
                if (at.sqrMagnitude >= nearest)
                {
                    continue;
                }
                nearest = at.sqrMagnitude;
                clue = beacon.transform.position;
            }
            return clue;
        }

        private void UpdateArrow()
        {
            var has = _clue.HasValue && Has("pathfinder");
            var to = has ? (_clue.Value - transform.position) : Vector3.zero;
            to.y = 0f;
            // True only when the target is more than 4 units away on the ground. Closer than that,
            // or with no clue, the arrow hides.
            var near = has && to.sqrMagnitude > ArrowNear * ArrowNear;
            if (!near)
            {
                if (_arrow != null && _arrow.gameObject.activeSelf)
                {
                    _arrow.gameObject.SetActive(false);
                }
                return;
            }
            if (_arrow == null)
            {
                _arrow = BuildArrow();
            }
            if (!_arrow.gameObject.activeSelf)
            {
                _arrow.gameObject.SetActive(true);
            }
            _arrow.position = transform.position
                + Vector3.up * (ArrowHeight + Mathf.Sin(Time.time * 3f) * 0.08f);
            // Along the way rather than jumping to face it, so a player turning
            // round wondering where it went can watch it turn too.
            var want = Quaternion.LookRotation(to.normalized, Vector3.up);
            // Smoothing that does not depend on frame rate. At 60 fps each frame covers about 15%
            // of the remaining turn, and in 0.1 s about 63% of it.
            _arrow.rotation = Quaternion.Slerp(_arrow.rotation, want, 1f - Mathf.Exp(-10f * Time.deltaTime));
        }

        private Transform BuildArrow()
        {
            // A child of the player, so it follows them even between the position updates below.
            var root = Shapes.Group("ClueArrow", transform, Vector3.up * ArrowHeight).transform;
            var gold = _context.Palette.Get(new Color(1f, 0.82f, 0.25f), true);
            var kit = new Kit(root, _context.Palette);
            // A point with two shorter fins behind it, angled out so the whole
            // thing reads as one arrow seen from any side.
            kit.Cube(gold, 0f, 0f, -0.1f, 0.1f, 0.06f, 0.36f, 0f, 0f, 0f);
            kit.Cube(gold, 0.09f, 0f, 0.12f, 0.08f, 0.06f, 0.3f, 0f, -40f, 0f);
            kit.Cube(gold, -0.09f, 0f, 0.12f, 0.08f, 0.06f, 0.3f, 0f, 40f, 0f);
            return root;
        }

        private void ShowSecrets()
        {
            var maps = _context?.Maps;
            if (maps == null)
            {
                return;
            }
            var here = transform.position;
            // The ones already found are left out, which is most of them once
            // a region has been played through: showing a find the player
            // already has is the hint that makes the real ones sound gone.
            var shown = 0;
            foreach (var secret in maps.Secrets)
            {
                // Secrets after the first six that qualify are not shown, in the order the map
                // lists them.
                if (shown >= SecretColumns)
                {
                    break;
                }
                if (secret == null || !secret.gameObject.activeInHierarchy
                    || _context.DiscoveredLocations.Contains(secret.Id))
                {
                    continue;
                }
                var spot = secret.transform.position;
                if ((spot - here).sqrMagnitude > SecretSight * SecretSight)
                {
                    continue;
                }
                // Columns are reused by slot, so each secret shown may take a different column
                // from one check to the next.
                Column(shown).transform.position = spot;
                shown++;
            }
            // Columns past the number used this time are hidden, so those no longer in range or
            // found disappear.
            HideColumns(shown);
        }

        private GameObject Column(int index)
        {
            if (_columnHolder == null)
            {
                _columnHolder = new GameObject("SecretColumns_P" + (_seat + 1)).transform;
            }
            // Built only as needed, up to the highest slot ever asked for. None are destroyed
            // until the holder is.
            while (_columns.Count <= index)
            {
                var root = Shapes.Group("SecretColumn", _columnHolder, Vector3.zero).transform;
                var violet = _context.Palette.Get(new Color(0.7f, 0.45f, 1f), true);
                // A beam rather than a marker in the ground: a secret is rarely
                // at the level anyone is walking at, so what needs spotting is
                // the light over it.
                Shapes.Visual(PrimitiveType.Cylinder, "Light", root,
                    new Vector3(0f, 12f, 0f), new Vector3(0.35f, 12f, 0.35f), violet);
                // 24.4 puts the sphere just above the top of a 12-high cylinder scaled to 24 tall.
                Shapes.Visual(PrimitiveType.Sphere, "Top", root,
                    new Vector3(0f, 24.4f, 0f), new Vector3(1.1f, 1.1f, 1.1f), violet);
                _columns.Add(root.gameObject);
            }
            var used = _columns[index];
            if (!used.activeSelf)
            {
                used.SetActive(true);
            }
            return used;
        }

        private void HideColumns(int from)
        {
            for (var i = from; i < _columns.Count; i++)
            {
                if (_columns[i] != null && _columns[i].activeSelf)
                {
                    _columns[i].SetActive(false);
                }
            }
        }
    }
}
