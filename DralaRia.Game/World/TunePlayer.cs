using System;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>Plays a short tune synthesised from the given notes, with no asset files at all, each time its
    /// condition turns true, and stops it when the condition turns false.</summary>
    public sealed class TunePlayer : MonoBehaviour
    {
        const int Rate = 44100;
        Func<bool> _condition;
        AudioSource _audio;
        /// <summary>
        /// Null until the first Update, so a condition already true at start does not play.
        /// </summary>
        bool? _was;

        public void Init(Func<bool> condition, int[] notes, float beatSeconds, int times = 2)
        {
            _condition = condition;
            _audio = gameObject.AddComponent<AudioSource>();
            // A jingle played once sounds like a thing that happened by accident: repeat it a few times while it runs.
            var line = new int[notes.Length * Mathf.Max(1, times)];
            for (var i = 0; i < line.Length; i++) line[i] = notes[i % notes.Length];
            _audio.clip = Make(line, beatSeconds);
            _audio.loop = false;
            _audio.playOnAwake = false;
            _audio.spatialBlend = 1;
            _audio.rolloffMode = AudioRolloffMode.Linear;
            _audio.minDistance = 4;
            _audio.maxDistance = 30;
            _audio.volume = 0.5f;
        }

        void Update()
        {
            if (_audio == null || _condition is null) return;
            var playing = _condition();
            // Plays only when the condition changes from false to true, so it does not restart
            // every frame.
            if (_was == false && playing) _audio.Play();
            else if (!playing && _audio.isPlaying) _audio.Stop();
            _was = playing;
        }

        static AudioClip Make(int[] notes, float beatSeconds)
        {
            // Samples per note, rounded up: 0.25 s gives 11025.
            var spb = Mathf.CeilToInt(beatSeconds * Rate);
            var samples = new float[spb * notes.Length];
            for (var n = 0; n < notes.Length; n++)
            {
                // A note of zero or below is a rest and stays silent.
                if (notes[n] <= 0) continue;
                // MIDI note to frequency: note 69 is 440 Hz and each 12 notes double it, so 81 is
                // 880 Hz.
                var freq = 440 * Mathf.Pow(2, (notes[n] - 69) / 12f);
                for (var i = 0; i < spb; i++)
                {
                    var t = i / (float)Rate;
                    // A 10 ms attack (441 samples) avoids clicks, then an e^(−3t) decay that
                    // restarts with each note.
                    var env = Mathf.Clamp01(i / (Rate * 0.01f)) * Mathf.Exp(-t * 3);
                    var phase = 2 * Mathf.PI * freq * t;
                    // The three partials add up to at most 0.98, halved to stay under 0.5.
                    samples[n * spb + i] = (Mathf.Sin(phase) * 0.7f + Mathf.Sin(phase * 2) * 0.2f + Mathf.Sin(phase * 3) * 0.08f) * env * 0.5f;
                }
            }
            var clip = AudioClip.Create("Tune", samples.Length, 1, Rate, false);
            clip.SetData(samples, 0);
            return clip;
        }
    }
}
