using DralaRia.Game.Bootstrap;
using DralaRia.Game.World;
using UnityEngine;

namespace DralaRia.Game.Vehicles;

/// <summary>
/// The heli does not pass through the world. Going fast and hitting something solid ends the visit
/// with a real explosion and a dazed pilot.
/// </summary>
[RequireComponent(typeof(HelicopterPhysics))]
public sealed class FlyerCrash : MonoBehaviour
{
    /// <summary>
    /// Only the part of the closing speed along the contact normal is checked against this, so a
    /// fast graze along a wall does not count as a crash.
    /// </summary>
    private const float CrashSpeed = 9f;
    /// <summary>
    /// Moving bodies lighter than this never cause a crash. Kinematic bodies and bodies with no
    /// Rigidbody always count as solid.
    /// </summary>
    private const float SolidMass = 300f;
    private const float GraceSeconds = 1.5f;
    private const float KnockedOutSeconds = 3.5f;
    private const float BackAfter = 4f;
    private GameContext _context;
    private HelicopterPhysics _flight;
    private Seat _seat;
    private Transform _model;
    private Collider[] _colliders;
    private Spray _fire;
    private Spray _smoke;
    private Vector3 _home;
    private Quaternion _homeRotation;
    private bool _homeKnown;
    private bool _gone;

    public void Init(GameContext context, HelicopterPhysics flight, Seat seat, Transform model, GreyboxPalette palette)
    {
        _context = context;
        _flight = flight;
        _seat = seat;
        _model = model;
        _fire = Shapes.Group("CrashFire", transform).AddComponent<Spray>();
        _fire.Init(22, palette.Get(new Color(1f, 0.55f, 0.12f), true), 3f);
        _smoke = Shapes.Group("CrashSmoke", transform).AddComponent<Spray>();
        _smoke.Init(12, palette.Get(new Color(0.3f, 0.3f, 0.32f), false), -1.2f);
    }

    private void Start()
    {
        // The spawn pose becomes home. A crash before Start has run is ignored, because _homeKnown
        // is still false.
        _home = transform.position;
        _homeRotation = transform.rotation;
        _homeKnown = true;
        // What has to stop existing for it to be gone: every solid collider it has.
        var colliders = new System.Collections.Generic.List<Collider>();
        foreach (var candidate in GetComponentsInChildren<Collider>(true))
        {
            // Disabled colliders and triggers are left out, so that Show(true) does not switch on
            // colliders that were meant to stay off.
            if (candidate.enabled && !candidate.isTrigger)
            {
                colliders.Add(candidate);
            }
        }

        _colliders = colliders.ToArray();
    }

    // A pilot who has just taken the controls gets a short grace before a bump counts as a crash.
    private float _pilotSince;
    private bool _hadPilot;

    private void FixedUpdate()
    {
        // The grace timer restarts on each rising edge of HasPilot, so a rider who leaves and
        // climbs back in gets a new grace period.
        var inCommand = _flight != null && _flight.HasPilot;
        if (inCommand && !_hadPilot)
        {
            _pilotSince = Time.time;
        }

        _hadPilot = inCommand;
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Only a piloted craft at lifting rpm (0.85, the same as LiftAt in HelicopterPhysics) can
        // crash. _gone blocks a second explosion while it is waiting to respawn.
        if (_gone || !_homeKnown || _flight == null || !_flight.HasPilot || _flight.Rpm < 0.85f)
        {
            return;
        }

        if (Time.time - _pilotSince < GraceSeconds)
        {
            return;
        }

        // Light loose things do not crash it.
        var body = collision.rigidbody;
        if (body != null && !body.isKinematic && body.mass < SolidMass)
        {
            return;
        }

        if (collision.contactCount == 0)
        {
            return;
        }

        // Only the first contact point is used, for both its normal and the place of the
        // explosion.
        var contact = collision.GetContact(0);
        // Slow contacts do not count: only the speed along the contact's own direction.
        if (Mathf.Abs(Vector3.Dot(collision.relativeVelocity, contact.normal)) < CrashSpeed)
        {
            return;
        }

        Explode(contact.point, collision.relativeVelocity);
    }

    private void Explode(Vector3 at, Vector3 bounce)
    {
        _gone = true;
        _context.Sound?.Play("vehicle.explosion", at, 1f, 1f);
        _fire.Burst(at, 22, 6f, 6f, 0.7f, 0.9f);
        _smoke.Burst(at + Vector3.up * 0.5f, 12, 2f, 2.5f, 1.3f, 2.4f);
        var pilot = _seat.Rider;
        // The seat is let go before KnockOut so the rider can be flung clear.
        _seat.Held = false;
        if (pilot != null)
        {
            var away = new Vector3(bounce.x, 0f, bounce.z);
            // A nearly vertical impact has no usable sideways direction, so the rider is thrown
            // backwards instead.
            away = away.sqrMagnitude > 0.01f ? away.normalized : -transform.forward;
            pilot.KnockOut(KnockedOutSeconds, away * 6f + Vector3.up * 9f);
            pilot.GetComponent<DralaRia.Game.Characters.FaceAnimator>()?.Express("dazed", KnockedOutSeconds);
            var local = pilot.GetComponent<DralaRia.Game.Player.LocalPlayer>();
            if (local != null)
            {
                local.Toasts.Push(_context.Text.Get("toast.flyer_crashed"), "info");
            }
        }

        _seat.Closed = true;
        // Show(false) makes the body kinematic before Park, so Park skips clearing the velocity
        // this time.
        Show(false);
        _flight.Park(_home, _homeRotation);
        StartCoroutine(Back());
    }

    private System.Collections.IEnumerator Back()
    {
        yield return new WaitForSeconds(BackAfter);
        // The craft is shown before it is parked again, because Park only clears the velocity
        // while the body is non-kinematic and Show(true) is what turns physics back on.
        Show(true);
        _flight.Park(_home, _homeRotation);
        _seat.Closed = false;
        _gone = false;
        _context.Sound?.Play("world.sparkle", _home, 1f, 1f);
    }

    private void Show(bool shown)
    {
        if (_model != null)
        {
            _model.gameObject.SetActive(shown);
        }

        if (_colliders != null)
        {
            foreach (var collider in _colliders)
            {
                if (collider != null)
                {
                    collider.enabled = shown;
                }
            }
        }

        if (_flight.Body != null)
        {
            // A kinematic body stops the hidden craft from falling or being pushed while it waits
            // to respawn.
            _flight.Body.isKinematic = !shown;
        }
    }
}
