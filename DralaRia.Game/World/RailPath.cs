/*
 * Stores the points with a running total of distance, so a distance along the path maps to a
 * position by binary search and linear interpolation. A closed path repeats its first point at the
 * end, and distances beyond either end wrap around it, while an open path clamps them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>A line of points, open or closed, measured by arc length so
    /// that anything moving along it is where it should be while the path
    /// turns.</summary>
    public sealed class RailPath
    {
        readonly Vector3[] _points;
        readonly float[] _along;

        public RailPath(IList<Vector3> points, bool loop)
        {
            Loop = loop;
            // Three points in a loop give n = 4, with the fourth equal to the first, closing the
            // last segment.
            var n = points.Count + (loop ? 1 : 0);
            _points = new Vector3[n];
            _along = new float[n];
            for (var i = 0; i < n; i++)
            {
                _points[i] = points[i % points.Count];
                if (i > 0) _along[i] = _along[i - 1] + Vector3.Distance(_points[i - 1], _points[i]);
            }
            Length = _along[n - 1];
        }

        public bool Loop { get; }
        public float Length { get; }

        public IReadOnlyList<Vector3> Points => _points;

        public float AlongAt(int index) => _along[index];

        public Vector3 At(float along)
        {
            var (i, t) = Find(along);
            return Vector3.Lerp(_points[i], _points[i + 1], t);
        }

        /// <summary>Which way the line goes there, looking a little behind and
        /// ahead.</summary>
        public Vector3 Direction(float along)
        {
            const float Reach = 2f;
            var a = At(along - Reach);
            var d = At(along + Reach) - a;
            // When the two samples land nearly together (under 0.1 apart), the whole path's
            // start-to-end direction is used instead.
            if (!Loop && d.sqrMagnitude < 0.01f) d = _points[_points.Length - 1] - _points[0];
            return d.normalized;
        }

        (int Segment, float T) Find(float along)
        {
            if (Loop) along = Mathf.Repeat(along, Length);
            else along = Mathf.Clamp(along, 0f, Length);

            var lo = 0;
            var hi = _along.Length - 1;
            // The search keeps _along[lo] <= along; for cumulative distances {0, 3, 7} and along 5
            // it ends at segment 1 with t 0.5.
            while (hi - lo > 1)
            {
                var mid = (lo + hi) / 2;
                if (_along[mid] <= along) lo = mid;
                else hi = mid;
            }

            var span = _along[hi] - _along[lo];
            // A segment of zero length, from a repeated point, yields t 0 rather than a division
            // by zero.
            return (lo, span > 1e-4f ? (along - _along[lo]) / span : 0f);
        }
    }
}
