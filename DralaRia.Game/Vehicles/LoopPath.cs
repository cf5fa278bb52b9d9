/*
 * Builds a closed driving line by rounding each corner into a curve sampled at several points,
 * then records the running distance at each point so a position or heading can be looked up by
 * distance. PointAt and DirectionAt both go through Locate, which wraps the distance and searches
 * the running totals for the segment it falls in. The last point joins back to the first, so that
 * closing segment is part of Length.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DralaRia.Game.Vehicles
{
    /// A closed driving line through a set of corners, each corner rounded into a curve. Distance is the
    /// progress along the line and wraps with the line's length.
    public sealed class LoopPath
    {
        private readonly List<Vector3> _points = new List<Vector3>();
        private readonly List<float> _distances = new List<float>();

        /// <summary>
        /// Each corner adds arcSteps + 1 points, so 4 corners with 6 steps give 28 points. A curve
        /// starts cornerRadius back along the incoming edge and ends cornerRadius out along the
        /// outgoing edge.
        /// </summary>
        public LoopPath(IReadOnlyList<Vector3> corners, float cornerRadius, int arcSteps = 6)
        {
            int count = corners.Count;
            for (int i = 0; i < count; i++)
            {
                Vector3 previous = corners[(i + count - 1) % count];
                Vector3 corner = corners[i];
                Vector3 next = corners[(i + 1) % count];

                Vector3 towardPrevious = (corner - previous).normalized;
                Vector3 towardNext = (next - corner).normalized;
                Vector3 start = corner - towardPrevious * cornerRadius;
                Vector3 end = corner + towardNext * cornerRadius;

                for (int step = 0; step <= arcSteps; step++)
                {
                    float t = step / (float)arcSteps;
                    // Interpolating twice gives a quadratic curve with the corner as its control
                    // point: t = 0 is start, t = 1 is end, and t = 0.5 is 0.25·start + 0.5·corner
                    // + 0.25·end.
                    Vector3 a = Vector3.Lerp(start, corner, t);
                    Vector3 b = Vector3.Lerp(corner, end, t);
                    _points.Add(Vector3.Lerp(a, b, t));
                }
            }

            float total = 0f;
            for (int i = 0; i < _points.Count; i++)
            {
                _distances.Add(total);
                // The modulo pairs the last point with the first, which closes the loop.
                total += Vector3.Distance(_points[i], _points[(i + 1) % _points.Count]);
            }
            Length = total;
        }

        public float Length { get; }

        /// The point at a distance along the line, wrapping past the start line.
        public Vector3 PointAt(float distance)
        {
            Locate(distance, out int index, out float t);
            return Vector3.Lerp(_points[index], _points[(index + 1) % _points.Count], t);
        }

        public Vector3 DirectionAt(float distance)
        {
            Locate(distance, out int index, out _);
            return (_points[(index + 1) % _points.Count] - _points[index]).normalized;
        }

        private void Locate(float distance, out int index, out float t)
        {
            // Repeat wraps negative distances too: with Length 100, -10 becomes 90 and 250 becomes
            // 50.
            distance = Mathf.Repeat(distance, Length);
            int low = 0;
            int high = _distances.Count - 1;
            while (low < high)
            {
                // Rounding the midpoint up means low = middle always moves forward. The search
                // ends on the last point whose distance is at or below the target, so with totals
                // [0, 4, 9] and a target of 5 it lands on index 1.
                int middle = (low + high + 1) / 2;
                if (_distances[middle] <= distance) low = middle;
                else high = middle - 1;
            }
            index = low;
            // The last point has no next total, so its segment ends at Length.
            float span = (low + 1 < _distances.Count ? _distances[low + 1] : Length) - _distances[low];
            // A near-zero span, as with duplicate points, gives t = 0 instead of dividing by it.
            t = span > 1e-5f ? (distance - _distances[low]) / span : 0f;
        }
    }
}
