/*
 * Draws a flickering bolt as a chain of stretched segments between two points, lit by a point
 * light placed midway. Init builds every segment and the light once and must run before anything
 * shows. Update then calls Jag again every 0.04 to 0.09 seconds. Jag picks new random points, fits
 * each segment between neighbouring points and gives the light a new random intensity.
 */
using UnityEngine;

namespace DralaRia.Game.World;

/// <summary>Jagged electric bolts between two points during a storm.</summary>
public sealed class ElectricArc : MonoBehaviour
{
    Transform[] _segments;
    Vector3[] _points;
    Vector3 _from, _to;
    float _jitter;
    Light _light;
    float _next;

    public void Init(Vector3 from, Vector3 to, int segments, float jitter, Material material, Color lightColor)
    {
        _from = from; _to = to; _jitter = jitter;
        _segments = new Transform[segments];
        // Segment i runs from point i to point i+1, so n segments share n+1 points.
        _points = new Vector3[segments + 1];
        for (int i = 0; i < segments; i++)
        {
            var bolt = Shapes.Visual(PrimitiveType.Cylinder, "Bolt" + i, transform, Vector3.zero, Vector3.one, material);
            _segments[i] = bolt.transform;
        }
        _light = new GameObject("ArcLight").AddComponent<Light>();
        _light.transform.SetParent(transform, false);
        _light.transform.localPosition = (from + to) / 2f;
        _light.type = LightType.Point;
        _light.color = lightColor;
        _light.range = 14f;
        _light.shadows = LightShadows.None;
        Jag();
    }

    void Update()
    {
        // Segments stay null until Init has run.
        if (_segments == null || Time.time < _next) return;
        _next = Time.time + Random.Range(0.04f, 0.09f);
        Jag();
    }

    void Jag()
    {
        var along = (_to - _from);
        var across = Vector3.Cross(along.normalized, Vector3.up);
        // A vertical bolt gives a near-zero cross product with up, so the right axis serves as the
        // sideways direction.
        if (across.sqrMagnitude < 0.01f) across = Vector3.right;
        across.Normalize();
        var up = Vector3.Cross(across, along.normalized);
        int n = _segments.Length;
        for (int i = 0; i <= n; i++)
        {
            float t = (float)i / n;
            // The envelope is zero at both ends, which pins the first and last points to _from and
            // _to. With 4 segments, t=0.5 gives envelope 1: the midpoint bows up by 0.6 times the
            // jitter and is shaken by up to the full jitter.
            float envelope = Mathf.Sin(t * Mathf.PI);
            _points[i] = _from + along * t
                + up * (envelope * _jitter * 0.6f)
                + (across * Random.Range(-1f, 1f) + up * Random.Range(-1f, 1f)) * (envelope * _jitter);
        }
        for (int i = 0; i < n; i++)
        {
            var a = _points[i]; var b = _points[i + 1];
            var seg = _segments[i];
            seg.localPosition = (a + b) / 2f;
            seg.localRotation = Quaternion.LookRotation(b - a);
            float thickness = Random.Range(0.06f, 0.12f);
            // The extra 0.04 of length overlaps neighbouring segments so no gaps show at the
            // joints.
            seg.localScale = new Vector3(thickness, thickness, Vector3.Distance(a, b) + 0.04f);
        }
        _light.intensity = Random.Range(1.5f, 4f);
    }
}
