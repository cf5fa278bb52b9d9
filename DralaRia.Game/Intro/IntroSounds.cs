/*
 * Plays the title screen's audio by one of two paths: a looping music asset from the sound library
 * when it has one, or else a generated chord pad on its own looping source. Begin must run first,
 * since it picks the path and adds the one-shot source that Chime, Whoosh, Pop and Rise play
 * through. Each synthesised clip is 22050 Hz mono, built on first use, reused afterward and
 * destroyed in OnDestroy. Update fades the music or the pad toward a shared target, which starts
 * at full and drops to zero after FadeOut.
 */
using System;
using UnityEngine;
using DralaRia.Game.Sounds;

namespace DralaRia.Game.Intro
{
    /// <summary>
    /// The title screen's sound: a soft chord pad under everything, the chimes
    /// the dots gather to, the whoosh as the camera flies into the scene, the
    /// pop when the title decodes, and the rise that presses play.
    /// </summary>
    public sealed class IntroSounds : MonoBehaviour
    {
        /// <summary>
        /// Looping title music (an asset, catalog-driven) in place of the
        /// chord pad when the library has it.
        /// </summary>
        public const string MusicId = "music.intro";

        /// <summary>
        /// Sample rate of every generated clip; frame counts are seconds times this rate, so 1.4 s
        /// gives 30870 frames.
        /// </summary>
        private const int Rate = 22050;
        private const float ChordSeconds = 6f;
        /// <summary>
        /// Peak pad volume. Update fades at half this value per second, so the pad rises from
        /// silence to 0.32 in 2 s.
        /// </summary>
        private const float PadVolume = 0.32f;

        private static readonly float[][] Chords =
        {
            new float[] { 220f, 261.63f, 329.63f },
            new float[] { 174.61f, 220f, 261.63f },
            new float[] { 130.81f, 196f, 261.63f, 329.63f },
            new float[] { 196f, 246.94f, 293.66f },
        };

        // E5, G5, A5, C6 - the level chimes climb toward the spotlight
        private static readonly float[] ChimeNotes = { 659.25f, 783.99f, 880f, 1046.5f };

        private readonly AudioClip[] _chimes = new AudioClip[ChimeNotes.Length];
        private AudioSource _pad;
        private AudioSource _shots;
        private AudioClip _padClip;
        private AudioClip _whoosh;
        private AudioClip _pop;
        private AudioClip _rise;
        private LoopingSound _music;
        private float _musicVolume;
        /// <summary>
        /// Fade goal as a fraction of full volume: 1 while playing, 0 after FadeOut.
        /// </summary>
        private float _target = 1f;

        public void Begin(SoundLibrary library)
        {
            _shots = gameObject.AddComponent<AudioSource>();
            _shots.spatialBlend = 0f;
            _target = 1f;

            if (library != null && library.Has(MusicId)) _music = library.Attach(MusicId, gameObject);
            // With music attached the pad is never built, so _pad stays null and Update drives
            // only the music.
            if (_music != null) return;

            // Fallback: the procedural chord pad when the track is missing.
            _padClip = Pad();
            _pad = gameObject.AddComponent<AudioSource>();
            _pad.clip = _padClip;
            _pad.loop = true;
            _pad.spatialBlend = 0f;
            // The pad starts silent and Update brings it in over 2 s.
            _pad.volume = 0f;
            _pad.Play();
        }

        public void Chime(int level)
        {
            // Levels outside 0..3 are ignored.
            if (level < 0 || level >= _chimes.Length) return;
            // Each level's clip is built on its first call and reused afterward.
            if (_chimes[level] == null)
                _chimes[level] = Bell("Chime" + level, ChimeNotes[level], 2.2f);
            Play(_chimes[level], 0.5f);
        }

        public void Whoosh() => Play(_whoosh ??= Noise("Whoosh", 1.4f), 0.45f);

        public void Pop() => Play(_pop ??= Bell("Pop", 523.25f, 0.9f, 1.5f), 0.5f);

        public void Rise() => Play(_rise ??= Sweep("Rise", 2.2f), 0.5f);

        /// <summary>
        /// Fades every voice out: called when the story starts or slips away.
        /// </summary>
        public void FadeOut()
        {
            _target = 0f;
        }

        private void OnDisable()
        {
            // Nobody controls a disabled source's fades: without this the
            // last music level sat frozen until the next Update ran.
            _music?.Set(0f, 1f);
        }

        private void Update()
        {
            if (_music != null)
            {
                // Stepping by half the frame's delta takes the music from 0 to 1, or back down, in
                // 2 s.
                _musicVolume = Mathf.MoveTowards(_musicVolume, _target, Time.unscaledDeltaTime / 2f);
                _music.Set(_musicVolume, 1f);
            }
            if (_pad == null) return;
            _pad.volume = Mathf.MoveTowards(
                _pad.volume, _target * PadVolume, Time.unscaledDeltaTime * PadVolume / 2f);
            // Once the pad is silent after FadeOut, the looping source is stopped rather than left
            // playing at zero volume.
            if (_target <= 0f && _pad.volume <= 0f && _pad.isPlaying) _pad.Stop();
        }

        private void Play(AudioClip clip, float volume)
        {
            // Does nothing before Begin has added the one-shot source.
            if (_shots != null && clip != null) _shots.PlayOneShot(clip, volume);
        }

        private void OnDestroy()
        {
            Destroy(_padClip);
            Destroy(_whoosh);
            Destroy(_pop);
            Destroy(_rise);
            foreach (AudioClip chime in _chimes) Destroy(chime);
        }

        private static AudioClip Pad()
        {
            // Four chords of six seconds each give a 24 s loop of 529200 frames.
            float seconds = ChordSeconds * Chords.Length;
            int frames = (int)(seconds * Rate);
            var data = new float[frames];
            // A fixed seed makes the detune and the picked notes come out the same on every run.
            System.Random random = new System.Random(11);
            for (int c = 0; c < Chords.Length; c++)
            {
                // Each chord's notes start 1.5 s early and last 9 s, overlapping the neighbouring
                // chords by 1.5 s on each side; the first chord starts at -1.5 s.
                float start = c * ChordSeconds - 1.5f;
                float length = ChordSeconds + 3f;
                foreach (float freq in Chords[c])
                {
                    // two slightly detuned voices, an octave plus an overtone
                    // up, soft and breathy like the sky behind it
                    float detune = 1f + ((float)random.NextDouble() - 0.5f) * 0.004f;
                    for (int i = 0; i < (int)(length * Rate); i++)
                    {
                        int at = (int)(start * Rate) + i;
                        // Wraps negative and past-the-end positions into the buffer. The first
                        // chord's lead-in at -1.5 s lands in the last 1.5 s, so the end of the
                        // loop blends into its start.
                        int wrapped = ((at % frames) + frames) % frames;
                        float t = i / (float)Rate;
                        // A squared half sine across the 9 s window: silent at both ends and full
                        // at the middle, 4.5 s in.
                        float env = Mathf.Sin(Mathf.PI * t / length);
                        env *= env;
                        float phase = 2f * Mathf.PI * freq * (at / (float)Rate);
                        data[wrapped] += env * 0.12f *
                                         (Mathf.Sin(phase * detune) +
                                          0.35f * Mathf.Sin(phase * 2.001f) +
                                          0.12f * Mathf.Sin(phase * 3f));
                    }
                }
            }
            // a sparse fingerpick of the chord's own notes over each stretch,
            // so the sustained pad isn't the only voice in it
            for (float at = 0f; at < seconds - 1f; at += 0.75f)
            {
                // About 45% of the 0.75 s slots stay empty.
                if (random.NextDouble() < 0.45) continue;
                float[] chord = Chords[(int)(at / ChordSeconds) % Chords.Length];
                // A note of the current chord, raised two octaves.
                float freq = chord[random.Next(chord.Length)] * 4f;
                int start = (int)(at * Rate);
                // One second of decaying tone, cut off at the buffer's end rather than wrapped.
                for (int i = 0; i < Rate && start + i < frames; i++)
                {
                    float t = i / (float)Rate;
                    data[start + i] += Mathf.Sin(2f * Mathf.PI * freq * t) *
                                       Mathf.Exp(-t * 5f) * 0.05f;
                }
            }
            var clip = AudioClip.Create("IntroPad", frames, 1, Rate, false);
            clip.SetData(data, 0);
            return clip;
        }

        private static AudioClip Bell(string name, float frequency, float seconds, float decay = 2.2f)
        {
            int frames = (int)(seconds * Rate);
            var data = new float[frames];
            for (int i = 0; i < frames; i++)
            {
                float t = i / (float)Rate;
                float phase = 2f * Mathf.PI * frequency * t;
                // A linear rise over the first 10 ms avoids a click at the onset.
                float attack = Mathf.Clamp01(t / 0.01f);
                // The 2.76 and 5.4 partials are not whole multiples of the base frequency, which
                // gives the tone a bell-like, inharmonic ring.
                data[i] = attack * Mathf.Exp(-t * decay) * 0.5f *
                          (Mathf.Sin(phase) +
                           0.4f * Mathf.Sin(phase * 2.76f) +
                           0.2f * Mathf.Sin(phase * 5.4f));
            }
            var clip = AudioClip.Create("Intro" + name, frames, 1, Rate, false);
            clip.SetData(data, 0);
            return clip;
        }

        private static AudioClip Noise(string name, float seconds)
        {
            int frames = (int)(seconds * Rate);
            var data = new float[frames];
            System.Random random = new System.Random(5);
            float smooth = 0f;
            for (int i = 0; i < frames; i++)
            {
                float t = i / (float)Rate;
                float envelope = Mathf.Sin(Mathf.PI * t / seconds);
                // a slow low-pass and an opening filter: the air parting
                smooth += (((float)random.NextDouble() * 2f - 1f) - smooth) * (0.02f + 0.25f * envelope);
                data[i] = smooth * envelope * 0.9f;
            }
            var clip = AudioClip.Create("Intro" + name, frames, 1, Rate, false);
            clip.SetData(data, 0);
            return clip;
        }

        private static AudioClip Sweep(string name, float seconds)
        {
            int frames = (int)(seconds * Rate);
            var data = new float[frames];
            float phase = 0f;
            for (int i = 0; i < frames; i++)
            {
                float t = i / (float)Rate;
                float progress = t / seconds;
                // Frequency climbs from 220 to 1760 Hz with the square of progress: about 316 Hz a
                // quarter of the way in, 605 Hz halfway.
                float frequency = Mathf.Lerp(220f, 1760f, progress * progress);
                // Phase is accumulated sample by sample, so the changing frequency never makes the
                // waveform jump.
                phase += 2f * Mathf.PI * frequency / Rate;
                // Progress is scaled by 1.15, so the envelope returns to zero at about 87% of the
                // clip and the last 0.29 s is silent.
                float envelope = Mathf.Sin(Mathf.PI * Mathf.Min(1f, progress * 1.15f)) * 0.4f;
                data[i] = envelope * (Mathf.Sin(phase) + 0.3f * Mathf.Sin(phase * 1.5f));
            }
            var clip = AudioClip.Create("Intro" + name, frames, 1, Rate, false);
            clip.SetData(data, 0);
            return clip;
        }
    }
}
