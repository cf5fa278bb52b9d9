using System.Collections.Generic;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>Telling the player that the plant is running, without a
    /// word: glowing parts switch material, lights come on, spinners turn at
    /// full speed and details shown only while running appear. When the
    /// mission completes everything flickers a moment before it settles.
    ///
    /// Every copy of the plant shows it, since the mission's completion is
    /// what decides; this only listens to that flag.</summary>
    public sealed class PowerPlantShow : MonoBehaviour
    {
        // How long the lights flicker when the plant starts.
        const float FlickerSeconds = 1.3f;

        readonly List<Glow> _glows = new List<Glow>();
        readonly List<Light> _lights = new List<Light>();
        readonly List<Turn> _turns = new List<Turn>();
        readonly List<GameObject> _onlyWhenRunning = new List<GameObject>();

        Bootstrap.GameContext _context;
        string _missionId;
        bool _started;
        bool _wasRunning;
        bool _shown;
        float _flickerUntil;
        float _nextFlicker;

        public void Init(Bootstrap.GameContext context, string missionId)
        {
            _context = context;
            _missionId = missionId;
        }

        /// <summary>Renderer-only light: switches between its two materials.</summary>
        public void Add(Glow glow) => _glows.Add(glow);

        /// <summary>A real Light component, toggled on and off.</summary>
        public void Add(Light light) => _lights.Add(light);

        /// <summary>A Spinner turning at its idle speed, and at its running speed
        /// while the plant runs.</summary>
        public void Add(Turn turn) => _turns.Add(turn);

        /// <summary>Details that are only there while the plant runs.</summary>
        public void AddRunningOnly(GameObject thing) => _onlyWhenRunning.Add(thing);

        /// <summary>
        /// Without Init this reads as not running.
        /// </summary>
        bool Running => _context != null && _context.Story.Progress.IsMissionCompleted(_missionId);

        void Update()
        {
            var running = Running;
            // The first frame takes the current state as it is, so a plant already running on load
            // does not flicker.
            if (!_started)
            {
                _started = true;
                _wasRunning = running;
                Apply(running);
                return;
            }

            // Only the change from stopped to running starts a flicker; stopping switches straight
            // off.
            if (running && !_wasRunning) _flickerUntil = Time.time + FlickerSeconds;
            _wasRunning = running;

            if (Time.time < _flickerUntil)
            {
                // Between flicker steps the shown state is held, so the steps land 0.05 to 0.12
                // seconds apart.
                if (Time.time < _nextFlicker) return;

                // Goes from 0 to 1 across the flicker, so the chance of being lit climbs from 35%
                // to 85%.
                var progress = 1f - (_flickerUntil - Time.time) / FlickerSeconds;
                _nextFlicker = Time.time + Random.Range(0.05f, 0.12f);
                Apply(Random.value < 0.35f + progress * 0.5f);
                return;
            }

            // After the flicker, this settles on the true state, and applies nothing while the
            // shown state already matches.
            if (_shown != running) Apply(running);
        }

        void Apply(bool on)
        {
            // Remembered so Update can tell whether a flicker left the parts in the wrong state.
            _shown = on;

            foreach (var glow in _glows)
            {
                // Destroyed parts are skipped rather than removed from the lists.
                if (glow.Renderer != null) glow.Renderer.sharedMaterial = on ? glow.On : glow.Off;
            }
            foreach (var lit in _lights)
            {
                if (lit != null) lit.enabled = on;
            }
            foreach (var turn in _turns)
            {
                if (turn.Spinner != null) turn.Spinner.degreesPerSecond = on ? turn.Running : turn.Idle;
            }
            foreach (var thing in _onlyWhenRunning)
            {
                if (thing != null && thing.activeSelf != on) thing.SetActive(on);
            }
        }

        public readonly struct Glow
        {
            public readonly Renderer Renderer;
            public readonly Material On, Off;

            public Glow(Renderer renderer, Material on, Material off)
            {
                Renderer = renderer;
                On = on;
                Off = off;
            }
        }

        public readonly struct Turn
        {
            public readonly Spinner Spinner;
            public readonly Vector3 Running, Idle;

            public Turn(Spinner spinner, Vector3 running, Vector3 idle)
            {
                Spinner = spinner;
                Running = running;
                Idle = idle;
            }
        }
    }
}
