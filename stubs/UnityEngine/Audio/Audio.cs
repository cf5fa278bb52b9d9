// Stand-in for the Unity engine: audio, as data. Clips keep their samples; a source keeps its
// settings and plays in time (isPlaying is true until the clip's length has passed), silently.
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public sealed class AudioClip : Object
    {
        float[] m_Data;
        int m_Channels, m_Frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                m_Data = new float[Math.Max(0, lengthSamples) * Math.Max(1, channels)],
                m_Channels = Math.Max(1, channels),
                m_Frequency = Math.Max(1, frequency),
            };
        }

        public float length => m_Data.Length / (float)m_Channels / m_Frequency;

        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * m_Channels;
            int n = Math.Min(data.Length, m_Data.Length - start);
            if (n <= 0) return false;
            Array.Copy(data, 0, m_Data, start, n);
            return true;
        }
    }

    public sealed class AudioListener : Behaviour { }

    public sealed class AudioSource : Behaviour
    {
        double m_StartedAt = double.NegativeInfinity;
        float m_PausedAt = -1f;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        /// <summary>
        /// spatialBlend, dopplerLevel, minDistance, maxDistance and rolloffMode are only stored
        /// here and nothing reads them, while Unity uses them to pan the sound and fade it with
        /// distance.
        /// </summary>
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }

        public float time
        {
            get => isPlaying ? (float)((Time.unscaledTime - m_StartedAt) * Math.Abs(pitch)) : 0f;
            set => m_StartedAt = Time.unscaledTime - value / Math.Max(0.01f, Math.Abs(pitch));
        }

        public bool isPlaying
        {
            get
            {
                if (clip == null || m_PausedAt >= 0f || double.IsNegativeInfinity(m_StartedAt) || !isActiveAndEnabled) return false;
                if (loop) return true;
                return (Time.unscaledTime - m_StartedAt) * Math.Abs(pitch) < clip.length;
            }
        }

        public void Play() { m_PausedAt = -1f; m_StartedAt = Time.unscaledTime; }
        public void Stop() { m_PausedAt = -1f; m_StartedAt = double.NegativeInfinity; }

        public void Pause()
        {
            if (isPlaying) m_PausedAt = time;
        }

        public void UnPause()
        {
            if (m_PausedAt < 0f) return;
            float at = m_PausedAt;
            m_PausedAt = -1f;
            time = at;
        }

        /// <summary>A one-shot plays beside the clip and does not change isPlaying.</summary>
        public void PlayOneShot(AudioClip clip) { }
        /// <summary>
        /// Neither overload does anything here: the clip and volumeScale are ignored, while Unity
        /// plays the clip once alongside whatever the source is already playing.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }
}
