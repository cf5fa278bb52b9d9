/*
 * Looks up sounds by id in a catalogue parsed from a JSON resource. It lazily loads and caches
 * each sound's clips, plays one-shots through a shared pool of AudioSources, and attaches looping
 * sources to hosts as LoopingSound handles. Per-bus volumes live here; one-shots read them when
 * they start, and loops read them on every Set. Unknown ids and missing clips log once and make no
 * sound, and a missing or unparsable table yields a silent library.
 */
using System;
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Core.Logging;
using UnityEngine;

namespace DralaRia.Game.Sounds
{
    // Played by id from a JSON table. Clips load lazily from Resources/ZenvovanAudio — a missing
    // one logs once and stays silent, so no scene ever needs its audio in place first.
    public sealed class SoundLibrary
    {
        private const string ClipRoot = "ZenvovanAudio/";
        /// <summary>
        /// The number of one-shots that can sound at once; a 25th steals a playing source.
        /// </summary>
        private const int PoolSize = 24;

        private readonly SoundCatalog _catalog;
        private readonly ILog _log;
        /// <summary>
        /// Cached per sound id, including null slots for clips that failed to load, so Resources is
        /// asked only once per id.
        /// </summary>
        private readonly Dictionary<string, AudioClip[]> _clips = new();
        private readonly Dictionary<string, int> _lastVariant = new();
        private readonly Dictionary<string, float> _lastPlayed = new();
        private readonly HashSet<string> _warned = new();
        /// <summary>
        /// One slot per bus, indexed by the bus's numeric value, all starting at full.
        /// </summary>
        private readonly float[] _busVolume = { 1f, 1f, 1f, 1f, 1f };
        private readonly List<AudioSource> _pool = new();
        private readonly System.Random _random = new();
        private Transform _poolRoot;
        private int _next;

        public SoundLibrary(SoundCatalog catalog, ILog log)
        {
            // A null catalogue becomes the empty one, so every lookup just fails.
            _catalog = catalog ?? SoundCatalog.Empty;
            _log = log;
        }

        /// <summary>
        /// A new instance each time, with no log, so its warnings go nowhere.
        /// </summary>
        public static SoundLibrary Silent => new(SoundCatalog.Empty, null);

        public static SoundLibrary Load(ILog log, string resource)
        {
            // The resource name is given without extension, as Resources.Load expects.
            var asset = Resources.Load<TextAsset>(resource);
            if (asset == null)
            {
                log?.Error($"Missing Resources/{resource}.json; the game will be silent.");
                return Silent;
            }
            // A parse failure is logged with its message and falls back to a silent library
            // instead of throwing.
            try { return new SoundLibrary(SoundCatalog.FromJson(asset.text), log); }
            catch (Exception exception) { log?.Error($"Resources/{resource}.json: {exception.Message}"); return Silent; }
        }

        public bool Has(string id) => _catalog.TryGet(id, out _);

        /// <summary>
        /// Values are clamped to 0–1; a changed bus affects loops on their next Set and one-shots
        /// on their next start.
        /// </summary>
        public void SetBusVolume(SoundBus bus, float volume) => _busVolume[(int)bus] = Mathf.Clamp01(volume);
        public float BusVolume(SoundBus bus) => _busVolume[(int)bus];

        public void Play(string id, Vector3 position, float volume = 1f, float pitch = 1f)
        {
            if (!TryStart(id, out var sound, out var clip)) return;
            var source = NextPooled();
            source.transform.position = position;
            Configure(source, sound);
            source.pitch = RandomPitch(sound) * pitch;
            // The bus volume is applied once at start; later bus changes do not reach a one-shot
            // already playing.
            source.volume = sound.Volume * volume * _busVolume[(int)sound.Bus];
            source.clip = clip;
            source.loop = false;
            source.Play();
        }

        public void Play2D(string id, float volume = 1f, float pitch = 1f) => Play(id, Vector3.zero, volume, pitch);

        public LoopingSound Attach(string id, GameObject host)
        {
            if (!_catalog.TryGet(id, out var sound)) { Warn($"Unknown sound '{id}'."); return null; }
            var clip = Clip(sound, 0);
            if (clip == null) return null;
            // A new AudioSource is added to the host on every call, so attaching the same id twice
            // gives two sources.
            var source = host.AddComponent<AudioSource>();
            Configure(source, sound);
            source.clip = clip;
            source.loop = true;
            source.playOnAwake = false;
            source.volume = 0f;
            // The bus lambda captures the definition, so the LoopingSound reads the bus volume
            // live. Music loops start from the beginning; all other buses start at a random point.
            return new LoopingSound(source, sound.Volume, () => _busVolume[(int)sound.Bus], sound.Bus != SoundBus.Music);
        }

        private bool TryStart(string id, out SoundDefinition sound, out AudioClip clip)
        {
            clip = null;
            if (!_catalog.TryGet(id, out sound)) { Warn($"Unknown sound '{id}'."); return false; }
            var now = Time.unscaledTime;
            // A play inside the cooldown window is dropped, and the time is recorded before the
            // clip is fetched.
            if (sound.Cooldown > 0f && _lastPlayed.TryGetValue(id, out var last) && now - last < sound.Cooldown) return false;
            _lastPlayed[id] = now;
            var count = Mathf.Max(1, sound.Variants);
            // The previous variant, or -1 for a first play, goes to PickVariant along with the
            // count and a random draw.
            var last2 = _lastVariant.TryGetValue(id, out var previous) ? previous : -1;
            var index = SoundCatalog.PickVariant(count, last2, _random.NextDouble());
            _lastVariant[id] = index;
            clip = Clip(sound, index);
            return clip != null;
        }

        private AudioClip Clip(SoundDefinition sound, int index)
        {
            if (!_clips.TryGetValue(sound.Id, out var clips))
            {
                var paths = sound.ClipPaths();
                clips = new AudioClip[paths.Count];
                for (var i = 0; i < paths.Count; i++)
                {
                    // Paths are relative to ClipRoot under Resources.
                    clips[i] = Resources.Load<AudioClip>(ClipRoot + paths[i]);
                    if (clips[i] == null) Warn($"Missing clip Resources/{ClipRoot}{paths[i]} for sound '{sound.Id}'.");
                }
                _clips[sound.Id] = clips;
            }
            // Out-of-range indices clamp to the nearest clip; a sound with no paths returns null.
            return clips.Length == 0 ? null : clips[Mathf.Clamp(index, 0, clips.Length - 1)];
        }

        /// <summary>
        /// A uniform pick between PitchMin and PitchMax; equal bounds give a fixed pitch.
        /// </summary>
        private float RandomPitch(SoundDefinition sound) =>
            sound.PitchMin + (float)_random.NextDouble() * (sound.PitchMax - sound.PitchMin);

        private static void Configure(AudioSource source, SoundDefinition sound)
        {
            source.spatialBlend = sound.Spatial;
            source.rolloffMode = AudioRolloffMode.Linear;
            // For example, MaxDistance 10 gives minDistance 2, and MaxDistance 40 caps it at 3.
            source.minDistance = Mathf.Min(3f, sound.MaxDistance * 0.2f);
            source.maxDistance = sound.MaxDistance;
            // Doppler applies only when the sound is at least partly 3D.
            source.dopplerLevel = sound.Spatial > 0f ? 0.4f : 0f;
            source.playOnAwake = false;
        }

        private AudioSource NextPooled()
        {
            if (_poolRoot == null)
            {
                // The Clear makes this idempotent: a rebuilt pool must not add a second twenty-four.
                _pool.Clear();
                // The root is checked rather than a flag, so if the root object is destroyed, the
                // pool is rebuilt on the next play.
                _poolRoot = new GameObject("Sounds").transform;
                for (var i = 0; i < PoolSize; i++)
                    _pool.Add(new GameObject("Sound" + i).AddComponent<AudioSource>());
                foreach (var source in _pool) source.transform.SetParent(_poolRoot, false);
            }

            // Scans round-robin from _next for an idle source. For example, with _next 5, source 5
            // playing and 6 idle, it returns 6 and sets _next to 7.
            for (var attempt = 0; attempt < _pool.Count; attempt++)
            {
                var candidate = _pool[(_next + attempt) % _pool.Count];
                if (!candidate.isPlaying) { _next = (_next + attempt + 1) % _pool.Count; return candidate; }
            }
            // Every source is busy, so the one at _next is stopped and reused.
            var take = _pool[_next];
            _next = (_next + 1) % _pool.Count;
            take.Stop();
            return take;
        }

        /// <summary>
        /// Each distinct message is logged at most once for the library's lifetime.
        /// </summary>
        private void Warn(string message) { if (_warned.Add(message)) _log?.Warn(message); }
    }
}
