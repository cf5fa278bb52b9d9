using UnityEngine;

namespace DralaRia.Game.Vehicles;

/// <summary>
/// A horse that goes. Legs, body and head moving with how fast it is going; nothing else, and
/// nothing the horse already does is touched.
/// </summary>
public sealed class HorseGait : MonoBehaviour
{
    private CarPhysics _physics;
    private Transform[] _legs;
    // Pacing: the legs on one side step together instead of in diagonal pairs.
    private bool _pacing;
    private Transform _body;
    private Transform _head;
    private Transform _tail;
    private Vector3 _bodyOrigin;
    private Quaternion _headOrigin;
    private Quaternion _tailOrigin;
    private float _phase;
    private float _idle;

    public void Init(CarPhysics physics, Transform[] legs, Transform body, Transform head, Transform tail,
        bool pacing = false)
    {
        _pacing = pacing;
        _physics = physics;
        _legs = legs;
        _body = body;
        _head = head;
        _tail = tail;
        _bodyOrigin = body.localPosition;
        _headOrigin = head.localRotation;
        _tailOrigin = tail.localRotation;
        // A random start time keeps several horses from lowering their heads in step.
        _idle = Random.value * 10f;
    }

    private void Update()
    {
        if (_physics == null)
        {
            return;
        }

        var dt = Time.deltaTime;
        var speed = _physics.ForwardSpeed;
        var moving01 = Mathf.Clamp01(Mathf.Abs(speed) / 9f);

        // The stride quickens with speed and stops when it stands.
        _phase += dt * (2.5f + Mathf.Abs(speed) * 1.1f) * Mathf.Sign(speed == 0f ? 1f : speed) * (Mathf.Abs(speed) > 0.2f ? 1f : 0f);
        var swing = Mathf.Lerp(0f, 38f, Mathf.Clamp01(Mathf.Abs(speed) / 3f)) * (0.7f + 0.3f * moving01);
        for (var i = 0; i < _legs.Length; i++)
        {
            var a = i % 2 == 0;
            // Pacing puts same-side legs together; otherwise diagonal pairs swing together.
            var phase = (_pacing ? a : i == 0 || i == 3) ? 0f : Mathf.PI;
            // The front pair runs slightly ahead at speed.
            var pair = i < 2 ? moving01 * 0.6f : 0f;
            _legs[i].localRotation = Quaternion.Euler(Mathf.Sin(_phase + phase + pair) * swing, 0f, 0f);
        }

        // The body rides slightly up and down with the stride.
        var bob = Mathf.Abs(Mathf.Sin(_phase)) * 0.08f * Mathf.Clamp01(Mathf.Abs(speed) / 2f);
        _body.localPosition = _bodyOrigin + Vector3.up * bob;

        _idle += dt;
        // Standing, it now and then lowers its head.
        var lowered = Mathf.Abs(speed) < 0.2f ? Mathf.Max(0f, Mathf.Sin(_idle * 0.25f) - 0.6f) * 2.5f : 0f;
        // A slow pendulum while it goes: the nose drops on the down swing and rises on the up.
        var pendulum = Mathf.Sin(_phase * 2f) * 6f * Mathf.Clamp01(Mathf.Abs(speed) / 2f);
        _head.localRotation = _headOrigin * Quaternion.Euler(pendulum + lowered * 40f, 0f, 0f);
        _tail.localRotation = _tailOrigin * Quaternion.Euler(Mathf.Sin(_idle * 2.1f) * 6f + moving01 * -30f, 0f, Mathf.Sin(_idle * 1.3f) * 14f);
    }
}
