/*
 * Stores the music and effects volumes as percentages in PlayerPrefs and pushes them into a
 * SoundLibrary as bus volumes. Effects drives every bus except music. Apply remembers the last
 * library it was given, so SetMusic and SetEffects, which take no library, can reach it
 * afterwards.
 */
using DralaRia.Content;
using UnityEngine;

namespace DralaRia.Game.Sounds
{
    // The music and effects volumes, kept in PlayerPrefs and applied to the library
    // whenever they change.
    public static class SoundVolumes
    {
        private const string MusicKey = "zenvovan.volume.music.percent";
        private const string EffectsKey = "zenvovan.volume.effects.percent";
        private const string OldMusicKey = "zenvovan.volume.music";
        private const string OldEffectsKey = "zenvovan.volume.effects";
        /// <summary>
        /// Null until Apply runs with a library; saves made before then are stored but applied to
        /// nothing.
        /// </summary>
        private static SoundLibrary _library;

        public static int Music => Read(MusicKey, OldMusicKey);
        public static int Effects => Read(EffectsKey, OldEffectsKey);

        /// <summary>
        /// Steps are taken from the current saved level through VolumeLevels.Move, then saved and
        /// applied.
        /// </summary>
        public static void ChangeMusic(SoundLibrary sounds, int steps) => Save(sounds, MusicKey, VolumeLevels.Move(Music, steps));
        public static void ChangeEffects(SoundLibrary sounds, int steps) => Save(sounds, EffectsKey, VolumeLevels.Move(Effects, steps));
        /// <summary>
        /// The level is snapped before saving; Save snaps it again.
        /// </summary>
        public static void SetMusic(int level) => Save(_library, MusicKey, VolumeLevels.Snap(level));
        public static void SetEffects(int level) => Save(_library, EffectsKey, VolumeLevels.Snap(level));

        public static void Apply(SoundLibrary sounds)
        {
            if (sounds == null) return;
            _library = sounds;
            var effects = Effects / 100f;
            sounds.SetBusVolume(SoundBus.Music, Music / 100f);
            sounds.SetBusVolume(SoundBus.Sfx, effects);
            sounds.SetBusVolume(SoundBus.Voice, effects);
            sounds.SetBusVolume(SoundBus.Ui, effects);
            sounds.SetBusVolume(SoundBus.Ambience, effects);
        }

        private static int Read(string key, string oldKey)
        {
            if (PlayerPrefs.HasKey(key)) return VolumeLevels.Snap(PlayerPrefs.GetInt(key));
            // Falls back to the older key through FromTenths, else to 100 when neither key exists.
            // The older key is never written back.
            return PlayerPrefs.HasKey(oldKey) ? VolumeLevels.FromTenths(PlayerPrefs.GetInt(oldKey)) : 100;
        }

        private static void Save(SoundLibrary sounds, string key, int level)
        {
            PlayerPrefs.SetInt(key, VolumeLevels.Snap(level));
            PlayerPrefs.Save();
            // Passing null here falls back to the remembered library, and Apply then remembers
            // whichever one it used.
            Apply(sounds ?? _library);
        }
    }
}
