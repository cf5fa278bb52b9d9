using UnityEngine;

namespace DralaRia.Game.World;

/// <summary>
/// Keeps a giver hovering: its body and markers bob and tilt, a ground
/// shadow scales with the height and its jet flames flicker.
/// </summary>
public sealed class GiverHover : MonoBehaviour
{
    const float Height = 0.6f;
    const float Rise = 0.22f;
    const float Speed = 1.5f;

    Transform _lift, _shadow;
    Transform[] _markers;
    Transform[] _flames;
    Vector3 _liftRest;
    Vector3[] _markerRest;
    Vector3 _shadowRest;
    float _phase;

    public void Init(Transform lift, Transform[] markers, Transform[] flames, Transform shadow = null)
    {
        _shadow = shadow;
        if (shadow != null) _shadowRest = shadow.localScale;
        // The lift and markers are required and must not be null, but the shadow may be left out.
        _lift = lift; _liftRest = lift.localPosition;
        _markers = markers;
        _markerRest = new Vector3[markers.Length];
        for (int i = 0; i < markers.Length; i++) _markerRest[i] = markers[i].localPosition;
        _flames = flames;
        // The random phase keeps several givers from bobbing in step.
        _phase = Random.Range(0f, 6f);
    }

    void Update()
    {
        if (_lift == null) return;
        float t = Time.time * Speed + _phase;
        // The lift's height stays between 0.38 and 0.82 above its rest position.
        float rise = Height + Mathf.Sin(t) * Rise;
        _lift.localPosition = _liftRest + new Vector3(0, rise, 0);
        // Different frequencies on the two tilt axes keep the wobble from repeating in an obvious
        // loop.
        _lift.localRotation = Quaternion.Euler(Mathf.Sin(t * 0.7f) * 3f, 0, Mathf.Sin(t * 0.9f) * 4f);
        for (int i = 0; i < _markers.Length; i++)
            if (_markers[i] != null) _markers[i].localPosition = _markerRest[i] + new Vector3(0, rise, 0);
        // The ground shadow shrinks as the lift rises and grows as it sinks.
        if (_shadow != null)
        {
            // Height is mapped onto 0 to 1 across the bob, so the shadow is 1.1 times its size at
            // the lowest point and 0.75 at the highest.
            float scale = Mathf.Lerp(1.1f, 0.75f, Mathf.InverseLerp(Height - Rise, Height + Rise, rise));
            _shadow.localScale = new Vector3(_shadowRest.x * scale, _shadowRest.y, _shadowRest.z * scale);
        }
        for (int i = 0; i < _flames.Length; i++)
        {
            if (_flames[i] == null) continue;
            // Each flame flickers in height and width with its own noise.
            float height = 1.3f + Mathf.Cos(t) * 0.3f + Mathf.PerlinNoise(Time.time * 9f, i * 3.7f) * Height;
            float width = 1.15f + Mathf.PerlinNoise(i * 5.1f, Time.time * 11f) * 0.3f;
            _flames[i].localScale = new Vector3(width, height, width);
        }
    }
}
