using System.Collections.Generic;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Spinner: turns (and optionally bobs) a scene piece a little each frame. A scene
    /// opts in by adding the component to its prop; nothing attaches it automatically.
    /// </summary>
    /// <remarks>
    /// Enabled spinners are turned together by the shared world tick, and a spinner far
    /// from every view point rests.
    /// </remarks>
    public sealed class Spinner : MonoBehaviour
    {
        // Past this the piece is not seen and does not move.
        const float RestBeyondSqr = 14400f; // 120 m

        /// <summary>
        /// Every enabled spinner, walked by TurnAll from the shared tick.
        /// </summary>
        static readonly List<Spinner> All = new List<Spinner>();

        /// <summary>Degrees per second about each local axis (yaw 30 by default).</summary>
        public Vector3 degreesPerSecond = new Vector3(0f, 30f, 0f);

        /// <summary>Metres of sine bob; 0 disables bobbing.</summary>
        public float bobAmplitude;

        /// <summary>Angular frequency of the bob (rad/s).</summary>
        public float bobSpeed = 1.5f;

        Vector3 _origin;
        float _phase;
        bool _started;

        void Start()
        {
            _origin = transform.localPosition;
            // Random phase in 0 to 6 radians, so bobbing spinners do not rise in step.
            _phase = Random.value * 6f; // de-sync multiple spinners
            _started = true;
        }

        // Spinners are driven by the shared world tick rather than their own Update.
        void OnEnable()
        {
            All.Add(this);
            // Makes sure the shared tick exists, since spinners have no Update of their own.
            WorldTicks.Ensure();
        }

        void OnDisable() => All.Remove(this);

        internal static void TurnAll(float deltaTime, float time)
        {
            // Walked backwards so destroyed entries can be removed in place.
            for (int i = All.Count - 1; i >= 0; i--)
            {
                var spinner = All[i];
                if (spinner == null) { All.RemoveAt(i); continue; }
                spinner.Turn(deltaTime, time);
            }
        }

        void Turn(float deltaTime, float time)
        {
            // A spinner enabled before its Start has no origin yet, so it waits.
            if (!_started) return;
            var t = transform;
            // Compared squared: 14400 is 120 metres squared, so no square root is needed per
            // spinner.
            if (ViewPoints.SqrDistance(t.position) > RestBeyondSqr) return;

            t.Rotate(degreesPerSecond * deltaTime, Space.Self);
            if (bobAmplitude > 0f)
                t.localPosition = _origin + Vector3.up * (Mathf.Sin(time * bobSpeed + _phase) * bobAmplitude);
        }
    }
}
