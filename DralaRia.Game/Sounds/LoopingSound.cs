/*
 * Wraps one looping AudioSource so callers drive it with a single Set call per frame. The level is
 * scaled by a fixed base volume and by a bus volume read fresh on each call, and the source starts
 * or stops as the level crosses a small threshold.
 */
using System;
using UnityEngine;

namespace DralaRia.Game.Sounds
{
    // An ambience held by handle, so it can be faded from outside.
    public sealed class LoopingSound
    {
        private readonly float _baseVolume;
        private readonly Func<float> _bus;
        private readonly bool _randomStart;

        public LoopingSound(AudioSource source, float baseVolume, Func<float> bus, bool randomStart = true)
        {
            Source = source;
            _baseVolume = baseVolume;
            _bus = bus;
            _randomStart = randomStart;
        }

        public AudioSource Source { get; }
        public bool IsPlaying => Source != null && Source.isPlaying;

        public void Set(float volume, float pitch = 1f)
        {
            if (Source == null) return;
            // The start and stop checks below test the raw level, not this scaled volume, so a bus
            // at zero leaves the source playing silently.
            Source.volume = Mathf.Clamp01(volume) * _baseVolume * _bus();
            Source.pitch = pitch;
            if (volume > 0.001f && !Source.isPlaying)
            {
                Source.Play();
                if (_randomStart && Source.clip != null)
                {
                    // Starting somewhere in the first 95% of the clip keeps copies of the same
                    // loop from beginning in step.
                    Source.time = UnityEngine.Random.value * Source.clip.length * 0.95f;
                }
            }
            else if (volume <= 0.001f && Source.isPlaying)
            {
                Source.Stop();
            }
        }
    }
}
