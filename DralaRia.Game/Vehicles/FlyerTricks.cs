/*
 * Adds per-kind gadgets to an aircraft driven by HelicopterPhysics. Init subscribes OnGadget to
 * the flight's Gadget event, and OnDestroy unsubscribes it. Wheels and Parts supply optional
 * transforms, and any left null is skipped. The gadget press toggles the beam, hops the board or
 * starts a burst, depending on the kind string. Each frame, Update reads Rpm and Altitude to spin,
 * fold, light and scale the parts, and it sets SpeedBoost. FixedUpdate pulls loose items up under
 * the craft while the beam is on.
 */
using DralaRia.Game.Interaction;
using DralaRia.Game.PhysicsTools;
using DralaRia.Game.World;
using UnityEngine;

namespace DralaRia.Game.Vehicles;

/// <summary>
/// The flyerable things' gadgets, as small presentation and power on top of HelicopterPhysics:
/// the UFO's spinning ring and picking-up beam, the extending wings and folding wheels, the glow,
/// the board's hop and the backpack's flame and burst.
/// </summary>
public sealed class FlyerTricks : MonoBehaviour
{
    private const float BeamRadius = 2.6f;
    private const float BeamReach = 16f;
    private const float BeamPull = 7f;
    private const float HopSpeed = 7.5f;
    private const float BurstSeconds = 1.6f;
    private string _kind;
    private HelicopterPhysics _flight;
    private GreyboxPalette _palette;
    private Transform _lean;
    private Transform[] _wheels;
    private Transform _ring;
    private Transform _wings;
    private Transform _glow;
    private Transform _flame;
    private Transform _emitter;
    private Transform _beam;
    private bool _beamOn;
    private float _burst;
    /// <summary>
    /// Runs from 0 when parked to 1 when flying, at 1.5 per second, so a full fold takes about 0.67
    /// seconds; it drives the wheels and wings together.
    /// </summary>
    private float _fold;

    public void Init(string kind, HelicopterPhysics flight, GreyboxPalette palette, Transform lean)
    {
        _kind = kind;
        _flight = flight;
        _palette = palette;
        _lean = lean;
        flight.Gadget += OnGadget;
    }

    public void Wheels(params Transform[] wheels)
    {
        _wheels = wheels;
    }

    public void Parts(Transform ring, Transform wings, Transform glow, Transform flame, Transform emitter)
    {
        _ring = ring;
        _wings = wings;
        _glow = glow;
        _flame = flame;
        _emitter = emitter;
        if (_wings != null)
        {
            // Wings start at 5% width, matching a _fold of 0.
            _wings.localScale = new Vector3(0.05f, 1f, 1f);
        }
    }

    private void OnDestroy()
    {
        if (_flight != null)
        {
            _flight.Gadget -= OnGadget;
        }
    }

    private void OnGadget()
    {
        switch (_kind)
        {
            case "sky_saucer":
                // Only a toggle: the beam is shown and pulls only while Rpm is above 0.85.
                _beamOn = !_beamOn;
                break;
            case "sky_board":
                if (_flight.Body != null && _flight.Rpm > 0.85f)
                {
                    // VelocityChange adds 7.5 upward to the velocity whatever the body's mass.
                    _flight.Body.AddForce(Vector3.up * HopSpeed, ForceMode.VelocityChange);
                }

                break;
            case "rocket_pack":
                // Counted down in Update, which doubles SpeedBoost while it is positive.
                _burst = BurstSeconds;
                break;
        }
    }

    private void Update()
    {
        var dt = Time.deltaTime;
        var flying = _flight.Rpm > 0.85f && _flight.Altitude > 0.5f;
        if (_ring != null)
        {
            // 40 degrees per second at rest, rising to 240 at full Rpm.
            _ring.Rotate(0f, (40f + 200f * _flight.Rpm) * dt, 0f, Space.Self);
        }

        _fold = Mathf.MoveTowards(_fold, flying ? 1f : 0f, dt * 1.5f);
        if (_wheels != null)
        {
            for (var i = 0; i < _wheels.Length; i++)
            {
                if (_wheels[i] != null)
                {
                    // Even-indexed wheels turn towards -90 degrees and odd ones towards +90, so
                    // the two sides fold opposite ways.
                    _wheels[i].localRotation = Quaternion.Euler(0f, 0f, (i % 2 == 0 ? -90f : 90f) * _fold);
                }
            }
        }

        if (_wings != null)
        {
            _wings.localScale = new Vector3(Mathf.Lerp(0.05f, 1f, _fold), 1f, 1f);
        }

        // Compared first so that SetActive is only called when the state changes; the glow is on
        // above 0.3 Rpm.
        if (_glow != null && _glow.gameObject.activeSelf != (_flight.Rpm > 0.3f))
        {
            _glow.gameObject.SetActive(_flight.Rpm > 0.3f);
        }

        _burst = Mathf.Max(0f, _burst - dt);
        // Written every frame, so a value set elsewhere lasts at most one frame; during a burst a
        // FastSpeed of 24 becomes 48.
        _flight.SpeedBoost = _burst > 0f ? 2f : 1f;
        if (_flame != null)
        {
            // Barely running is a tiny flame, a burst the biggest, working hard a flickering one.
            var grown = _flight.Rpm < 0.3f ? 0.05f : _burst > 0f ? 1.8f : _flight.Working ? 1.1f + Mathf.Sin(Time.time * 40f) * 0.1f : 0.5f;
            // Closes a fixed share of the gap each frame whatever the frame rate: 1 - exp(-0.2),
            // about 18%, at 60 frames per second.
            _flame.localScale = Vector3.Lerp(_flame.localScale, new Vector3(1f, grown, 1f), 1f - Mathf.Exp(-12f * dt));
        }

        if (_kind == "sky_saucer")
        {
            UpdateBeam(flying);
        }
    }

    private void UpdateBeam(bool flying)
    {
        var shown = _beamOn && _flight.Rpm > 0.85f;
        if (_emitter != null && _emitter.gameObject.activeSelf != shown)
        {
            _emitter.gameObject.SetActive(shown);
        }

        if (!shown)
        {
            if (_beam != null && _beam.gameObject.activeSelf)
            {
                _beam.gameObject.SetActive(false);
            }

            return;
        }

        // The beam reaches down to where you are, however high.
        var length = Mathf.Clamp(_flight.Altitude + 0.6f, 0.5f, BeamReach);
        if (_beam == null)
        {
            _beam = BuildBeam();
        }

        if (!_beam.gameObject.activeSelf)
        {
            _beam.gameObject.SetActive(true);
        }

        // A primitive cylinder is 2 units tall, so a y scale of length/2 gives the full length,
        // and the top sits at 0.75. For a length of 5.6 the centre is -2.05 and the bottom -4.85.
        _beam.localPosition = new Vector3(0f, 0.75f - length / 2f, 0f);
        _beam.localScale = new Vector3(5.2f, length / 2f, 5.2f);
    }

    private Transform BuildBeam()
    {
        // Built on first use under _lean, so it tilts with the body.
        return Shapes.Visual(PrimitiveType.Cylinder, "Beam", _lean, Vector3.zero, Vector3.one, _palette.Get(new Color(0.55f, 0.95f, 1f), true)).transform;
    }

    /// <summary>
    /// Holds at most 32 overlaps per step; any beyond that are not returned.
    /// </summary>
    private readonly Collider[] _caught = new Collider[32];

    private void FixedUpdate()
    {
        if (!_beamOn || _flight.Rpm < 0.85f || _flight.Body == null)
        {
            return;
        }

        var top = _flight.Body.position + Vector3.up * 0.4f;
        var bottom = top - Vector3.up * BeamReach;
        // A capsule from 0.4 above the body down to 16 below, radius 2.6, ignoring triggers.
        var count = Physics.OverlapCapsuleNonAlloc(top, bottom, BeamRadius, _caught, ~0, QueryTriggerInteraction.Ignore);
        var centre = _flight.Body.position - Vector3.up * 1.1f;
        for (var i = 0; i < count; i++)
        {
            var body = _caught[i].attachedRigidbody;
            if (body == null || body == _flight.Body || body.isKinematic)
            {
                continue;
            }

            var grabbable = body.GetComponent<Grabbable>();
            if (grabbable == null || grabbable.IsHeld || grabbable.InteractableId.StartsWith("player.") || body.mass > 120f)
            {
                continue;
            }

            // Pulled up to just under it, and carried along with its own motion.
            var want = Vector3.ClampMagnitude((centre - body.position) * 2.5f, BeamPull) + _flight.Body.GetVelocity();
            // Each step moves 20% of the way to the wanted velocity, and spin loses 10%.
            body.SetVelocity(Vector3.Lerp(body.GetVelocity(), want, 0.2f));
            body.angularVelocity *= 0.9f;
        }
    }
}
