/*
 * Each frame, reads where the first held player stands and whether any player has a minigame open
 * or is listening. From that it picks one music track and target levels for the day, night, rain,
 * sea, interior and fountain loops. Every level moves toward its target at a fixed rate using
 * unscaled time, so fades keep running while the game is paused. Init must run before Update does
 * anything. It attaches the loops and subscribes to game events for one-shot jingles, and
 * OnDestroy disposes those subscriptions.
 */
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Core.Events;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Player;
using DralaRia.Game.Sky;
using DralaRia.Game.World;
using UnityEngine;
using DralaRia.Missions.Runtime;

namespace DralaRia.Game.Sounds
{
    // Watches the held players and the sky, and sets the music and ambience from them.
    public sealed class SoundDirector : MonoBehaviour
    {
        // Past this line lie the interiors.
        private const float InteriorsWestOf = -1300f;

        private const float IslandRadius = 150f;
        /// <summary>
        /// Between these two horizontal distances from the origin, the coast blend rises from 0 to
        /// 1.
        /// </summary>
        private const float CoastStart = 95f;
        private const float CoastFull = 135f;
        /// <summary>
        /// Seconds for music to fade fully in or out; QuietFade is used while a player listens.
        /// </summary>
        private const float MusicFade = 1.6f;
        private const float QuietFade = 0.4f;

        // Events published while the game starts up stay silent.
        private const float QuietStart = 2f;

        private SoundLibrary _sounds;
        private LocalPlayerRegistry _players;
        private LoopingSound _plaza, _night, _rain;
        private SkyState _sky;
        private float _nightLevel, _rainLevel;
        private LoopingSound _sea, _interior, _fountain;
        /// <summary>
        /// Only _fountainLevel starts at 1, matching the fountain being started at full in Init;
        /// the other levels start at 0.
        /// </summary>
        private float _plazaLevel, _seaLevel, _interiorLevel, _fountainLevel = 1f;
        /// <summary>
        /// Music tracks stay here once fetched, keyed by id, and are paused rather than dropped
        /// when unwanted, so returning to a track resumes it.
        /// </summary>
        private readonly Dictionary<string, Track> _music = new();
        private readonly List<System.IDisposable> _subscriptions = new();
        private string _override;
        private float _startedAt;

        // Asking the catalogue what music.<place> registers every frame is wasted.
        // The answer only changes when the held place does.
        private string _placeAsked, _placeMusic, _gameAsked, _gameMusic;

        /// <summary>
        /// The id of the track currently faded toward, or null while listening. It is set even if
        /// the id could not be attached.
        /// </summary>
        public string CurrentMusic { get; private set; }

        /// <summary>
        /// Each Attach may return null for an unknown id or clip; every later use checks for that,
        /// so a missing loop just stays silent.
        /// </summary>
        public void Init(SoundLibrary sounds, LocalPlayerRegistry players, IEventBus events, SkyState sky = null)
        {
            _sky = sky;
            _sounds = sounds;
            _players = players;
            _startedAt = Time.unscaledTime;
            _plaza = sounds.Attach("ambience.plaza_day", gameObject);
            _night = sounds.Attach("ambience.plaza_night", gameObject);
            _rain = sounds.Attach("ambience.rain", gameObject);
            _sea = sounds.Attach("ambience.sea", gameObject);
            _interior = sounds.Attach("ambience.interior", gameObject);

            // The fountain sound sits at the plaza's centre.
            var waterHost = new GameObject("FountainSound");
            waterHost.transform.SetParent(transform, false);
            // The local transform is discarded and this world position is set afterwards, so the
            // sound sits at the world origin whatever the director's own position.
            waterHost.transform.position = new Vector3(0f, 1.2f, 0f);
            _fountain = sounds.Attach("ambience.fountain", waterHost);
            // Started at full straight away, so the fountain is audible before the first Update.
            _fountain?.Set(1f, 1f);

            // Each handler only plays a 2D one-shot; the returned handles are kept for OnDestroy.
            _subscriptions.Add(events.Subscribe<MissionStartedEvent>(_ => Jingle("ui.mission_start")));
            _subscriptions.Add(events.Subscribe<MissionCompletedEvent>(_ => Jingle("ui.mission_complete")));
            _subscriptions.Add(events.Subscribe<ObjectiveProgressedEvent>(e => Jingle(e.IsComplete ? "ui.correct" : "ui.coin")));
            _subscriptions.Add(events.Subscribe<LocationDiscoveredEvent>(_ => Jingle("ui.discover")));
            _subscriptions.Add(events.Subscribe<UnlockGrantedEvent>(_ => Jingle("ui.unlock")));
            _subscriptions.Add(events.Subscribe<GuideRequestedEvent>(_ => Jingle("world.sparkle")));
        }

        /// <summary>
        /// An override holds until ClearOverride, but a listening player still silences it.
        /// </summary>
        public void Override(string musicId) => _override = musicId;
        public void ClearOverride() => _override = null;

        private void Jingle(string id)
        {
            // Measured from Init in unscaled time, so events fired during the first two seconds
            // make no sound even if the game is paused.
            if (Time.unscaledTime - _startedAt < QuietStart) return;
            _sounds.Play2D(id);
        }

        private void Update()
        {
            if (_sounds == null) return;
            // With no held player, the focus is the origin, which counts as the island centre with
            // no coast blend.
            var focus = Focus(out var inMinigame, out var listening, out var activity);

            var indoors = focus.x < InteriorsWestOf;
            // The radius here is 225, not IslandRadius.
            var onIsland = !indoors && new Vector2(focus.x, focus.z).magnitude < 225f;

            // While a player listens the music stops; otherwise an override wins over the game's or place's own.
            var wanted = listening
                ? null
                : _override ?? (inMinigame ? GameMusic(activity) ?? "music.minigame" : PlaceMusic() ?? "music.town");
            // Fallbacks in order: override, then the open game's own music or music.minigame, then
            // the place's music or music.town.
            UpdateMusic(wanted, listening ? QuietFade : MusicFade);

            // For example, at 115 units from the origin this gives InverseLerp(95, 135, 115) =
            // 0.5.
            var atSea = onIsland ? Mathf.InverseLerp(CoastStart, CoastFull, new Vector2(focus.x, focus.z).magnitude) : 0f;
            // A minigame lowers every ambience to 35%; listening mutes all of them.
            var duck = listening ? 0f : inMinigame ? 0.35f : 1f;
            // Levels move 0.5 per second, so a full swing takes 2 s; while listening, 2.5 per
            // second takes 0.4 s.
            var rate = listening ? 2.5f : 0.5f;
            var night = _sky != null ? _sky.Night : 0f;

            // With atSea 0.5 and no duck, daytime is 1 - 0.3 = 0.7, split between the plaza day
            // and night loops by the sky's night value.
            var daytime = onIsland ? (1f - atSea * 0.6f) * duck : 0f;
            Fade(_plaza, ref _plazaLevel, daytime * (1f - night), rate);
            Fade(_night, ref _nightLevel, daytime * night, rate);
            Fade(_rain, ref _rainLevel, !indoors && _sky != null ? _sky.Rain * duck : 0f, rate);
            // The sea never drops below 0.15 on the island; at atSea 0.5 it reaches 0.15 + 0.425 =
            // 0.575.
            Fade(_sea, ref _seaLevel, onIsland ? (0.15f + atSea * 0.85f) * duck : 0f, rate);
            Fade(_interior, ref _interiorLevel, indoors ? duck : 0f, rate);
            Fade(_fountain, ref _fountainLevel, listening ? 0f : 1f, rate);
        }

        private string PlaceMusic()
        {
            // Only the first non-null player is consulted; the loop returns on it.
            foreach (var player in _players.All)
            {
                if (player == null) continue;
                var place = player.CurrentPlace;
                // An empty place returns null without touching the cache.
                if (string.IsNullOrEmpty(place)) return null;
                if (place != _placeAsked)
                {
                    // A name that nothing names is asked once; the silence then answers every frame.
                    _placeAsked = place;
                    _placeMusic = _sounds.Has("music." + place) ? "music." + place : null;
                }
                // The Has lookup runs once per change of place, so a place with no music costs
                // only a string compare each frame.
                return _placeMusic;
            }
            return null;
        }

        private string GameMusic(string activity)
        {
            if (string.IsNullOrEmpty(activity)) return null;
            if (activity != _gameAsked)
            {
                _gameAsked = activity;
                _gameMusic = _sounds.Has("music." + activity) ? "music." + activity : null;
            }
            return _gameMusic;
        }

        private Vector3 Focus(out bool inMinigame, out bool listening, out string activity)
        {
            activity = null;
            inMinigame = false;
            listening = false;

            // The first held player is where the sound is heard from.
            var position = Vector3.zero;
            // Position comes from the first non-null player, but the open-game and listening flags
            // come from any player.
            var first = false;
            foreach (var held in _players.All)
            {
                if (held == null) continue;
                if (!first)
                {
                    position = held.transform.position;
                    first = true;
                }

                if (held.Activity.IsOpen)
                {
                    inMinigame = true;

                    // The first open game decides the music.
                    if (activity == null) activity = held.Activity.Session?.Definition?.Id;
                }
                if (held.Activity.Listening) listening = true;
            }
            return position;
        }

        private void UpdateMusic(string wanted, float fade)
        {
            // Only the track that is wanted is fetched.
            if (wanted != null && wanted != CurrentMusic && !_music.ContainsKey(wanted))
            {
                // Only the wanted track is fetched. Tracks already fetched keep fading even when
                // the wanted id fails to attach.
                var sound = _sounds.Attach(wanted, gameObject);
                if (sound != null) _music[wanted] = new Track { Sound = sound };
            }
            CurrentMusic = wanted;

            foreach (var pair in _music)
            {
                var track = pair.Value;
                var target = pair.Key == wanted ? 1f : 0f;
                // The step is dt / fade, so a full swing takes fade seconds: 1.6 normally, 0.4
                // while listening.
                track.Level = Mathf.MoveTowards(track.Level, target, Time.unscaledDeltaTime / fade);

                var source = track.Sound.Source;
                if (source == null) continue;
                if (track.Level <= 0.001f)
                {
                    // Pause rather than Stop, so the track keeps its place for later.
                    if (source.isPlaying) source.Pause();
                }
                else
                {
                    if (!source.isPlaying) source.UnPause();

                    // Squaring the level gives a softer start: halfway through a fade, the volume
                    // is 0.25.
                    track.Sound.Set(track.Level * track.Level);
                }
            }
        }

        private static void Fade(LoopingSound sound, ref float level, float target, float rate)
        {
            if (sound == null) return;
            // Rate is in level units per second of unscaled time.
            level = Mathf.MoveTowards(level, target, Time.unscaledDeltaTime * rate);
            sound.Set(level);
        }

        private void OnDestroy()
        {
            // Disposing detaches the jingle handlers so they cannot call into a destroyed
            // director.
            foreach (var subscription in _subscriptions) subscription.Dispose();
            _subscriptions.Clear();
        }

        private sealed class Track
        {
            public LoopingSound Sound;
            public float Level;
        }
    }
}
