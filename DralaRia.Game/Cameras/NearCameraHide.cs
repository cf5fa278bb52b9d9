/*
 * Hides an object's child renderers while a camera is too close to them, or, for components with
 * ClearsView, while they block the line from the camera to a subject, and shows them again
 * afterwards. Each enabled component sits in a shared static list that UpdateAll walks with the
 * eye position and optional subject. A padded combined bounds, refreshed at most every two
 * seconds, rejects far objects cheaply before any per-renderer test. Hiding uses
 * forceRenderingOff, tracked in _hidden so only changes are written, and ShowAll or disabling
 * restores it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DralaRia.Game.Cameras
{
    /// <summary>
    /// Hides the renderers of an object that the camera comes too close to, or (when ClearsView
    /// is set) that stand between the camera and its subject, and shows them again once clear.
    /// </summary>
    public sealed class NearCameraHide : MonoBehaviour
    {
        /// <summary>
        /// Squared in Between, because Bounds.SqrDistance returns a squared distance.
        /// </summary>
        private const float ViewClearance = 0.9f;

        private static readonly List<NearCameraHide> All = new List<NearCameraHide>();

        private Renderer[] _renderers;
        private bool[] _hidden;
        private bool[] _wanted;
        private Bounds _area;
        private float _areaTime = -10f;

        /// <summary>How close the camera may come before a renderer hides.</summary>
        public float Reach { get; set; } = 1.5f;

        /// <summary>Also hide renderers that block the line from the camera to the subject.</summary>
        public bool ClearsView { get; set; }

        /// <summary>Also hide renderers that touch a hidden one.</summary>
        public bool Linked { get; set; }

        private void OnEnable() => All.Add(this);

        private void OnDisable()
        {
            All.Remove(this);
            // Restores rendering so a disabled component does not leave its renderers hidden.
            Show();
        }

        public static void UpdateAll(Vector3 eye, Vector3? subject = null)
        {
            for (int i = All.Count - 1; i >= 0; i--)
            {
                NearCameraHide hide = All[i];
                // Reach is squared here because every test compares squared distances; the subject
                // goes through only for ClearsView, so Between is false otherwise.
                hide.Check(eye, hide.Reach * hide.Reach, hide.ClearsView ? subject : null);
            }
        }

        public static void ShowAll()
        {
            for (int i = All.Count - 1; i >= 0; i--)
                All[i].Show();
        }

        private static Vector3 OnSegment(Vector3 point, Vector3 from, Vector3 to)
        {
            Vector3 segment = to - from;
            float length = segment.sqrMagnitude;
            if (length < 1e-6f) return from;
            // Clamped projection: from (0,0,0) to (10,0,0) with point (3,4,0) gives 30/100 = 0.3,
            // so (3,0,0); points beyond either end snap to that end.
            return from + segment * Mathf.Clamp01(Vector3.Dot(point - from, segment) / length);
        }

        /// <summary>
        /// Only the segment point nearest the box centre is tested, not the whole segment.
        /// </summary>
        private static bool Between(Bounds box, Vector3 eye, Vector3? subject) =>
            subject.HasValue
            && box.SqrDistance(OnSegment(box.center, eye, subject.Value)) < ViewClearance * ViewClearance;

        private void Check(Vector3 eye, float reach, Vector3? subject)
        {
            if (_renderers == null)
            {
                // Cached once and including inactive children; renderers destroyed later turn null
                // and are skipped.
                _renderers = GetComponentsInChildren<Renderer>(true);
                _hidden = new bool[_renderers.Length];
            }
            if (_renderers.Length == 0) return;

            // The combined bounds are refreshed every two seconds.
            if (Time.time - _areaTime > 2f)
            {
                _areaTime = Time.time;
                bool found = false;
                for (int i = 0; i < _renderers.Length; i++)
                {
                    if (_renderers[i] == null) continue;
                    if (found) _area.Encapsulate(_renderers[i].bounds);
                    else _area = _renderers[i].bounds;
                    found = true;
                }
                _area.Expand(0.5f);
            }

            // The eye is outside the padded area and the view line misses it, so everything is
            // shown and the per-renderer passes are skipped.
            if (_area.SqrDistance(eye) > reach && !Between(_area, eye, subject))
            {
                Show();
                return;
            }

            if (_wanted == null || _wanted.Length != _renderers.Length)
                _wanted = new bool[_renderers.Length];

            // Every _wanted entry is filled before any is applied, so TouchesHidden sees the whole
            // set.
            for (int i = 0; i < _renderers.Length; i++)
            {
                Renderer renderer = _renderers[i];
                if (renderer == null) continue;
                Bounds bounds = renderer.bounds;
                _wanted[i] = bounds.SqrDistance(eye) < reach || Between(bounds, eye, subject);
            }

            for (int i = 0; i < _renderers.Length; i++)
            {
                Renderer renderer = _renderers[i];
                if (renderer == null) continue;
                // Linking reads _wanted rather than _hidden, so it spreads only one step from a
                // directly hidden renderer.
                bool hide = _wanted[i] || (Linked && TouchesHidden(i));
                if (hide != _hidden[i])
                {
                    _hidden[i] = hide;
                    renderer.forceRenderingOff = hide;
                }
            }
        }

        private bool TouchesHidden(int index)
        {
            Bounds bounds = _renderers[index].bounds;
            // The 0.3 padding makes renderers that nearly touch count as touching.
            bounds.Expand(0.3f);
            for (int i = 0; i < _renderers.Length; i++)
            {
                if (i != index && _wanted[i] && _renderers[i] != null && bounds.Intersects(_renderers[i].bounds))
                    return true;
            }
            return false;
        }

        private void Show()
        {
            // Before the first Check nothing is cached and nothing has been hidden.
            if (_renderers == null) return;
            for (int i = 0; i < _renderers.Length; i++)
            {
                if (!_hidden[i]) continue;
                _hidden[i] = false;
                if (_renderers[i] != null)
                    _renderers[i].forceRenderingOff = false;
            }
        }
    }
}
