/*
 * Turns each registered pair of hands to the hour returned by the function given to Init, reading
 * it at most every half second; until Init is called, Update does nothing.
 */
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Turns pairs of clock hands to the hour it is given, read twice a second.
    /// </summary>
    public sealed class TowerClock : MonoBehaviour
    {
        readonly System.Collections.Generic.List<(Transform Hour, Transform Minute)> _hands
            = new System.Collections.Generic.List<(Transform, Transform)>();

        System.Func<float> _hour;
        float _next;

        public void Add(Transform hour, Transform minute) => _hands.Add((hour, minute));

        public void Init(System.Func<float> hour) => _hour = hour;

        void Update()
        {
            if (_hour is null || Time.time < _next)
            {
                return;
            }
            _next = Time.time + 0.5f;

            var hour = _hour();
            // The hour wraps at 12 for the hour hand, at 30 degrees per hour, and its fraction
            // gives the minute angle: 14.5 gives 75 and 180 degrees about z.
            var hours = Quaternion.Euler(0, 0, hour % 12f * 30f);
            var minutes = Quaternion.Euler(0, 0, hour % 1f * 360f);
            foreach (var (hand, minute) in _hands)
            {
                // Either hand of a pair may be null or destroyed, and is then skipped.
                if (hand != null)
                {
                    hand.localRotation = hours;
                }
                if (minute != null)
                {
                    minute.localRotation = minutes;
                }
            }
        }
    }
}
