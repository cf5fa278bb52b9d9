/*
 * Rings a bell when a player interacts with it. Init must run first: it adds an audio source and
 * builds the chime once for all bells. Interact restores full swing energy and plays the chime,
 * and Update swings the given transform until the energy decays to zero.
 */
using DralaRia.Game.Interaction;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// A town-square bell: swings and tolls when a player rings it.
    /// </summary>
    public sealed class Bell : MonoBehaviour, IInteractable
    {
        /// <summary>
        /// Static, so every bell shares one generated clip.
        /// </summary>
        private static AudioClip _ding;

        private string _id;
        private Transform _swing;
        private AudioSource _audio;
        private float _energy;
        private float _phase;

        public string InteractableId => _id;
        public string Verb => "interact";
        public Vector3 InteractionPoint => transform.position;

        public void Init(string id, Transform swing)
        {
            _id = id;
            _swing = swing;
            _audio = gameObject.AddComponent<AudioSource>();
            _audio.playOnAwake = false;
            _audio.spatialBlend = 0.6f;
            _audio.maxDistance = 120f;
            if (_ding == null)
                _ding = MakeDing();
        }

        public bool CanInteract(Interactor interactor) => true;
        public InteractionPrompt GetPrompt(Interactor interactor) =>
            new InteractionPrompt("prompt.ring_bell", null, true, null);

        public void Interact(Interactor interactor)
        {
            // Ringing again restores full amplitude mid-swing, while the phase carries on.
            _energy = 1f;
            _audio.PlayOneShot(_ding);
        }

        private void Update()
        {
            if (_energy <= 0f)
                return;
            _phase += Time.deltaTime * 7f;
            // Energy falls by 0.35 a second, so a full swing dies out in about 2.9 s. The phase
            // advances at 7 rad/s, about 1.1 swings a second, reaching at most 35° each way.
            _energy = Mathf.Max(0f, _energy - Time.deltaTime * 0.35f);
            _swing.localRotation = Quaternion.Euler(Mathf.Sin(_phase) * 35f * _energy, 0f, 0f);
        }

        private static AudioClip MakeDing()
        {
            const int rate = 44100;
            // Three seconds of mono samples at 44.1 kHz.
            const int n = 132300;
            var data = new float[n];
            // Inharmonic partials, the one that makes a bell read as a bell.
            var partials = new[]
            {
                (freq: 440f, amp: 0.50f, decay: 1.2f),
                (freq: 1047.2f, amp: 0.25f, decay: 2.0f),
                (freq: 1214.4f, amp: 0.18f, decay: 3.0f),
                (freq: 2376f, amp: 0.08f, decay: 5.0f)
            };
            for (int i = 0; i < n; i++)
            {
                float t = i / (float)rate;
                float v = 0f;
                foreach (var p in partials)
                    v += Mathf.Sin(2f * Mathf.PI * p.freq * t) * p.amp * Mathf.Exp(-t * p.decay);
                // The gain ramps from 0 to 1 over the first 2 ms (about 88 samples) so the tone
                // starts without a click. The 0.6 factor keeps the partials, whose amplitudes sum
                // to 1.01, below full scale.
                data[i] = v * 0.6f * Mathf.Clamp01(i / (rate * 0.002f));
            }
            var clip = AudioClip.Create("Bell", n, 1, rate, false);
            clip.SetData(data, 0);
            return clip;
        }
    }
}
