/*
 * Ties props to a condition. Init stores the condition and lists, adds shown and hidden objects to
 * the shared Managed set, and applies the current value at once; after that WorldTicks calls Check
 * while the component is enabled. Apply sets shown objects and listed behaviours to the value and
 * hidden objects to its opposite, but only when it differs from the last value applied.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Shows (and enables) props only while a condition holds — a claimed stake,
    /// a won crate, a rebuilt hut — re-checked on the world's slow tick.
    /// </summary>
    public sealed class ConditionalShow : MonoBehaviour, ISlowCheck
    {
        /// <summary>Everything the placements may show or hide.</summary>
        public static readonly HashSet<GameObject> Managed = new HashSet<GameObject>();
        private Func<bool> _condition;
        private GameObject[] _shown;
        private Behaviour[] _enabled;
        private GameObject[] _hidden;
        /// <summary>
        /// Null until the first Apply, so the first call always applies.
        /// </summary>
        private bool? _last;

        public void Init(Func<bool> condition, GameObject[] shown, Behaviour[] enabled = null, GameObject[] hidden = null)
        {
            _condition = condition;
            // Missing lists become empty, so the loops never meet null arrays.
            _shown = shown ?? Array.Empty<GameObject>();
            _enabled = enabled ?? Array.Empty<Behaviour>();
            _hidden = hidden ?? Array.Empty<GameObject>();
            foreach (var go in _shown)
                if (go != null) Managed.Add(go);
            foreach (var go in _hidden)
                if (go != null) Managed.Add(go);
            Apply(_condition());
        }

        private void OnEnable() => WorldTicks.Add(this);
        private void OnDisable() => WorldTicks.Remove(this);

        public void Check()
        {
            // Skips ticks that arrive before Init has set a condition.
            if (_condition != null) Apply(_condition());
        }

        private void Apply(bool on)
        {
            if (_last == on) return;
            _last = on;
            foreach (var go in _shown)
                if (go != null) go.SetActive(on);
            foreach (var b in _enabled)
                if (b != null) b.enabled = on;
            foreach (var go in _hidden)
                if (go != null) go.SetActive(!on);
        }
    }
}
