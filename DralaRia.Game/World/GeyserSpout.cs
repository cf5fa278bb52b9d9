/*
 * Runs a geyser on a repeating cycle of _quiet seconds of rest followed by _burst seconds of
 * jetting, with the offset shifting where in the cycle it starts. Init calls Update at once, so
 * the column and spray are set before the first frame.
 */
using UnityEngine;

namespace DralaRia.Game.World;

/// <summary>A geyser fountain: jets up for a few seconds, rests, jets again.</summary>
public sealed class GeyserSpout : MonoBehaviour
{
    Transform _column, _spray;
    float _height;
    float _quiet, _burst;
    float _offset;

    public void Init(Transform column, Transform spray, float height, float quiet, float burst, float offset)
    {
        _column = column; _spray = spray;
        _height = height; _quiet = quiet; _burst = burst; _offset = offset;
        Update();
    }

    void Update()
    {
        if (_column == null) return;
        // The phase is negative during rest and runs from 0 to _burst while jetting. With quiet 5,
        // burst 3 and time plus offset of 6.5, the cycle position is 6.5, so the phase is 1.5.
        float phase = Mathf.Repeat(Time.time + _offset, _quiet + _burst) - _quiet;
        float height = 0;
        if (phase > 0)
        {
            // Ramps up and back down across the burst.
            float up = Mathf.Clamp01(phase / 1.2f), down = Mathf.Clamp01((_burst - phase) / 1.5f);
            // The height rises over the first 1.2 seconds and falls over the last 1.5. A phase of
            // 1.5 in a 3-second burst gives full height, with a sine ripple of up to 8 percent.
            height = _height * Mathf.Min(up, down) * (0.92f + 0.08f * Mathf.Sin(Time.time * 9f));
        }
        bool jetting = height > 0.05f;
        _column.gameObject.SetActive(jetting);
        if (_spray != null) _spray.gameObject.SetActive(jetting);
        if (!jetting) return;
        var current = _column.localScale;
        // Scaling to half the height and centring at half the height grows the column upward from
        // its base, and the spray sits at the top.
        _column.localScale = new Vector3(current.x, height / 2f, current.z);
        _column.localPosition = new Vector3(0, height / 2f, 0);
        if (_spray != null) _spray.localPosition = new Vector3(0, height, 0);
    }
}
