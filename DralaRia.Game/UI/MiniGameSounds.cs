/*
 * Plays a mini-game's cues as sounds and gives the gamepad a short rumble on each answer. Init
 * adds two 2D audio sources, builds the shared synthesized clips once, and hooks Play and Buzz to
 * the activity's Cue and Answered events; OnDestroy unhooks them. Play tries the streak-raised
 * round sound first, then the sound library, then a cached or synthesized clip. Buzz starts the
 * motors and sets a deadline that Update checks in unscaled time to stop them.
 */
using System;
using System.Collections.Generic;
using DralaRia.Game.Controls;
using DralaRia.Game.Sounds;
using UnityEngine;

namespace DralaRia.Game.UI
{
    /// <summary>
    /// One mini-game's sounds: the activity's cues play library or synthesized clips,
    /// and each answer gives the gamepad a short rumble.
    /// </summary>
    public sealed class MiniGameSounds : MonoBehaviour
    {
        const int Rate = 44100;
        /// <summary>
        /// Static, so every instance shares one set of clips; it also grows as new "note:" cues
        /// arrive.
        /// </summary>
        static readonly Dictionary<string, AudioClip> Clips = new Dictionary<string, AudioClip>();

        AudioSource _source;
        /// <summary>
        /// Kept apart from _source so the streak pitch never changes the other cues.
        /// </summary>
        AudioSource _pitched;
        ActivityController _activity;
        SoundLibrary _library;
        LocalPlayerInput _input;
        /// <summary>
        /// A negative value means no rumble is pending.
        /// </summary>
        float _buzzUntil = -1f;

        public void Init(
            ActivityController activity,
            SoundLibrary library = null,
            LocalPlayerInput input = null)
        {
            _activity = activity;
            _library = library;
            // Only a given library replaces ArtSound's library; a null leaves it as it was.
            if (library != null) ArtSound.Library = library;
            _input = input;
            _source = gameObject.AddComponent<AudioSource>();
            _source.playOnAwake = false;
            _source.spatialBlend = 0f;
            _source.volume = 0.45f;
            _pitched = gameObject.AddComponent<AudioSource>();
            _pitched.playOnAwake = false;
            _pitched.spatialBlend = 0f;
            _pitched.volume = 0.45f;
            // Must run before any cue, because Play reads Clips["round"] and Clips["twinkle"]
            // directly.
            EnsureClips();
            _activity.Cue += Play;
            _activity.Answered += Buzz;
        }

        void Play(string cue)
        {
            if (_source == null) return;
            // With a streak of 4 the pitch is 2^(3·2/12) ≈ 1.41; from a streak of 7 on it is
            // capped at 2, an octave up.
            if (cue == "round" && _activity.Streak > 1)
            {
                // The round-over sound climbs a whole tone for every round taken in a row.
                _pitched.pitch = Mathf.Pow(2f, Mathf.Min(_activity.Streak - 1, 6) * 2f / 12f);
                _pitched.PlayOneShot(Clips["round"]);
                // From the third round in a row, a quieter twinkle plays on top.
                if (_activity.Streak >= 3) _pitched.PlayOneShot(Clips["twinkle"], 0.7f);
                return;
            }
            // A library sound named "minigame.<cue>" takes precedence over the built-in clips.
            if (_library != null && _library.Has("minigame." + cue))
            {
                _library.Play2D("minigame." + cue);
                return;
            }
            // A cue such as "note:60" gives MIDI note 60, 440·2^(-9/12) ≈ 261.6 Hz, made once and
            // cached; an unknown or unparseable cue leaves clip null and plays nothing.
            if (!Clips.TryGetValue(cue, out var clip) && cue.StartsWith("note:")
                && int.TryParse(cue.Substring(5), out int midi))
            {
                clip = Note(cue, 0.7f, 0.5f, 440f * Mathf.Pow(2f, (midi - 69) / 12f));
                Clips[cue] = clip;
            }
            if (clip != null) _source.PlayOneShot(clip);
        }

        void Buzz(bool right)
        {
            var pad = _input != null ? _input.Pad : null;
            if (pad == null) return;
            // A right answer rumbles the high motor harder with the streak, 0.25 at zero and
            // capped at 0.55 from a streak of 5; a wrong one leans on the low motor.
            if (right)
                pad.SetMotorSpeeds(0.08f, Mathf.Min(0.25f + 0.06f * _activity.Streak, 0.55f));
            else
                pad.SetMotorSpeeds(0.22f, 0.04f);
            // Unscaled time keeps the rumble length the same when the game's time scale changes.
            _buzzUntil = Time.unscaledTime + (right ? 0.09f : 0.16f);
        }

        void Update()
        {
            // A new Buzz before the deadline just moves it later.
            if (_buzzUntil < 0f || Time.unscaledTime < _buzzUntil) return;
            _buzzUntil = -1f;
            StopBuzz();
        }

        void StopBuzz()
        {
            var pad = _input != null ? _input.Pad : null;
            if (pad != null) pad.SetMotorSpeeds(0f, 0f);
        }

        void OnDisable()
        {
            // Update stops running while disabled, so the motors are stopped here.
            if (_buzzUntil >= 0f) StopBuzz();
            _buzzUntil = -1f;
        }

        void OnDestroy()
        {
            if (_activity == null) return;
            _activity.Cue -= Play;
            _activity.Answered -= Buzz;
        }

        static void EnsureClips()
        {
            // Runs once per process, because the dictionary is static.
            if (Clips.Count > 0) return;
            // A major-chord keypad, so the notes sound well together.
            float[] pad = { 523.25f, 659.25f, 783.99f, 1046.5f };
            for (int i = 0; i < pad.Length; i++)
                Clips["pad" + i] = Note("pad" + i, 0.32f, 0.5f, pad[i]);
            Clips["turn"] = Note("turn", 0.05f, 0.35f, 1400f);
            Clips["error"] = Note("error", 0.16f, 0.3f, 392f, 311.13f);
            Clips["twinkle"] = Note("twinkle", 0.06f, 0.25f, 1568f, 2093f, 2637.02f);
            Clips["round"] = Note("round", 0.09f, 0.35f, 784f, 1046.5f);
            Clips["won"] = Note("won", 0.13f, 0.45f, 523.25f, 659.25f, 783.99f, 1046.5f);
            Clips["lost"] = Note("lost", 0.2f, 0.4f, 392f, 330f);
            Clips["click"] = Note("click", 0.04f, 0.3f, 1800f);
            Clips["clickhi"] = Note("clickhi", 0.05f, 0.45f, 2600f);
            // Drums are noise-bodied clips rather than bare tones: a sine alone reads
            // as a buzzer and nothing like a drum.
            Clips["drum"] = Drum("drum", 0.28f, 0.7f, 110f, 0.35f);
            Clips["tap"] = Drum("tap", 0.16f, 0.55f, 220f, 0.6f);
        }

        static AudioClip Drum(string name, float seconds, float volume, float pitch, float noise)
        {
            // For example, 0.28 s at 44100 Hz gives 12348 samples.
            int length = Mathf.CeilToInt(seconds * Rate);
            var samples = new float[length];
            var random = new System.Random(name.GetHashCode());
            float phase = 0f;
            for (int i = 0; i < length; i++)
            {
                float t = i / (float)Rate;
                // The pitch drops as it stops - a head being struck, not a note played.
                float env = Mathf.Exp(-t * 18f);
                // The phase is added up per sample because the frequency falls: at t = 0 it is 2.5
                // times the pitch, so the 110 Hz drum starts near 275 Hz.
                phase += 2f * Mathf.PI * pitch * (1f + 1.5f * Mathf.Exp(-t * 40f)) / Rate;
                // More noise leaves less tone: noise 0.35 scales the sine by 0.825.
                float body = Mathf.Sin(phase) * (1f - noise * 0.5f);
                // The noise fades faster than the whole sound, so it marks only the strike.
                float hit = ((float)random.NextDouble() * 2f - 1f) * noise * Mathf.Exp(-t * 45f);
                samples[i] = (body + hit) * env * volume;
            }
            var clip = AudioClip.Create("ZenvovanDrum_" + name, length, 1, Rate, false);
            clip.SetData(samples, 0);
            return clip;
        }

        static AudioClip Note(string name, float noteSeconds, float volume, params float[] frequencies)
        {
            const float attack = 0.008f;
            const float release = 0.06f;
            int noteLength = Mathf.CeilToInt(noteSeconds * Rate);
            // The frequencies play one after another, so "won" lasts four times 0.13 s.
            var samples = new float[noteLength * frequencies.Length];
            for (int f = 0; f < frequencies.Length; f++)
                for (int i = 0; i < noteLength; i++)
                {
                    float t = i / (float)Rate;
                    // An 8 ms fade-in and a 60 ms fade-out avoid clicks at the edges; notes
                    // shorter than 60 ms never reach full volume.
                    float env = Mathf.Clamp01(i / (Rate * attack))
                        * Mathf.Clamp01((noteLength - i) / (Rate * release));
                    float phase = 2f * Mathf.PI * frequencies[f] * t;
                    // The tone is 80% the note and 20% the octave above it.
                    samples[f * noteLength + i] = (Mathf.Sin(phase) * 0.8f
                        + Mathf.Sin(phase * 2f) * 0.2f) * env * volume;
                }
            var clip = AudioClip.Create("ZenvovanTone_" + name, samples.Length, 1, Rate, false);
            clip.SetData(samples, 0);
            return clip;
        }
    }
}
