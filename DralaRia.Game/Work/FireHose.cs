/*
 * Turns a vehicle-mounted cannon toward a world point and draws a looping arc of water drops from
 * its nozzle to that point. Init must run first: it records the cannon's rest rotation relative to
 * the vehicle, builds the hidden jet with its drops, and attaches the sound. Spray sets or clears
 * the target and shows or hides the jet and its sound to match. Each LateUpdate eases the cannon's
 * yaw toward the target, or back to zero when there is none, and only repositions the drops while
 * a target is set.
 */
using DralaRia.Game.Sounds;
using DralaRia.Game.World;
using UnityEngine;

namespace DralaRia.Game.Work
{
    /// <summary>
    /// The pump's water jet: a little arc of beads from the cannon's nozzle that hits
    /// wherever the firefighter is pointing, and the swivel that aims it.
    /// </summary>
    public sealed class FireHose : MonoBehaviour
    {
        private const int Drops = 18;
        private const float TurnSpeed = 120f;
        private static readonly Vector3 Nozzle = new Vector3(0f, 0.2f, 0.62f);

        private readonly Transform[] _drops = new Transform[Drops];
        private Transform _vehicle;
        private Transform _cannon;
        private Quaternion _rest;
        private float _yaw;
        private Transform _jet;
        private LoopingSound _sound;
        private Vector3? _target;

        public void Init(Transform vehicle, Transform cannon, GreyboxPalette palette, SoundLibrary sounds)
        {
            _vehicle = vehicle;
            _cannon = cannon;
            // The cannon's rotation in the vehicle's frame, so later rotations can be rebuilt as
            // vehicle rotation times swivel yaw times this offset without the cannon drifting off
            // its mounting.
            _rest = Quaternion.Inverse(vehicle.rotation) * cannon.rotation;
            _jet = Shapes.Group("WaterJet", transform).transform;
            Material water = palette.Get(new Color(0.7f, 0.88f, 1f), glow: true);
            for (int i = 0; i < Drops; i++)
            {
                _drops[i] = Shapes.Visual(PrimitiveType.Sphere, "Drop", _jet, Vector3.zero,
                    Vector3.one * 0.3f, water, null, true).transform;
            }
            _sound = sounds?.Attach("ambience.fountain", _jet.gameObject);
            _jet.gameObject.SetActive(false);
        }

        /// <summary>Spray from the nozzle at a world point, or stop when there is none.</summary>
        public void Spray(Vector3? target)
        {
            _target = target;
            _jet.gameObject.SetActive(target.HasValue);
            _sound?.Set(target.HasValue ? 1f : 0f, 1.3f);
        }

        private void LateUpdate()
        {
            if (_cannon == null) return;
            float wanted = 0f;
            if (_target.HasValue)
            {
                // Direction to the target in the vehicle's own frame; Atan2(x, z) then gives the
                // yaw from the vehicle's forward. A target straight to the right (x 1, z 0) gives
                // 90 degrees.
                Vector3 local = _vehicle.InverseTransformDirection(_target.Value - _cannon.position);
                wanted = Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg;
            }
            // Slews rather than snapping, yet settles where it is told to.
            _yaw = Mathf.MoveTowardsAngle(_yaw, wanted, TurnSpeed * Time.deltaTime);
            Quaternion world = _vehicle.rotation * Quaternion.Euler(0f, _yaw, 0f);
            _cannon.rotation = world * _rest;

            if (!_target.HasValue) return;
            // The nozzle offset is turned with the yawed rotation, so the jet starts at the tip
            // wherever the cannon points.
            Vector3 origin = _cannon.position + world * Nozzle;
            Vector3 impact = _target.Value;
            // The crest rises 1 metre plus 0.18 per metre of throw above the midpoint, so a 10 m
            // throw peaks 2.8 m above it.
            Vector3 crest = (origin + impact) / 2f + Vector3.up * (1f + Vector3.Distance(origin, impact) * 0.18f);
            float phase = Time.time * 1.6f;
            for (int i = 0; i < Drops; i++)
            {
                // Each drop is offset by i/18 of a cycle, and the phase advances 1.6 cycles a
                // second, so a drop crosses the arc in 0.625 s and wraps back to the nozzle.
                float along = Mathf.Repeat(phase + i / (float)Drops, 1f);
                Vector3 a = Vector3.Lerp(origin, crest, along);
                Vector3 b = Vector3.Lerp(crest, impact, along);
                // Lerping between two lerps traces a quadratic Bezier curve through the crest, and
                // the drops grow from 0.22 to 0.55 as they near the impact.
                _drops[i].position = Vector3.Lerp(a, b, along);
                _drops[i].localScale = Vector3.one * Mathf.Lerp(0.22f, 0.55f, along);
            }
        }
    }
}
