using System;
using System.Collections.Generic;
using DralaRia.Persistence;
using Newtonsoft.Json;

namespace DralaRia.Content
{
    /// <summary>
    /// One sound in the world: a finish line, a buzz, the sea. How loud, how high, how far away,
    /// whether it repeats. The catalog only asks what a minigame can afford to ask; the client keeps
    /// the rest.
    /// </summary>
    public sealed class SoundDefinition
    {
        /// <summary>"final.reveal" in a script, addressed that way by the minigames and the world.</summary>
        public string Id { get; set; }

        /// <summary>The clip's path, without the extension.</summary>
        public string Clip { get; set; }

        /// <summary>
        /// Volume is accepted from 0 to 2, so a sound may play louder than its clip.
        /// </summary>
        public float Volume { get; set; } = 1f;

        /// <summary>The lowest pitch, from 0 up to <see cref="PitchMax"/>.</summary>
        public float PitchMin { get; set; } = 1f;

        public float PitchMax { get; set; } = 1f;

        /// <summary>Bus to mix into.</summary>
        public SoundBus Bus { get; set; }

        /// <summary>How spatial the sound is, from 0 to 1.</summary>
        public float Spatial { get; set; } = 1f;

        public float MaxDistance { get; set; } = 30f;

        /// <summary>Whether the sound repeats until it is stopped.</summary>
        public bool Loop { get; set; }

        /// <summary>Seconds before a sound will play again; zero is none.</summary>
        public float Cooldown { get; set; }

        /// <summary>
        /// A set number of variants is sent as clip_1, clip_2, ... Zero, the default, is the plain clip.
        /// </summary>
        public int Variants { get; set; }

        /// <summary>The clip paths this sound sends, one per variant (or just the clip).</summary>
        public IReadOnlyList<string> ClipPaths()
        {
            // Zero or a negative count gives the plain clip only; three variants give clip_1,
            // clip_2, clip_3.
            if (Variants <= 0)
            {
                return new[] { Clip };
            }

            var names = new string[Variants];
            for (var i = 0; i < Variants; i++)
            {
                names[i] = Clip + "_" + (i + 1);
            }

            return names;
        }
    }

    public sealed class SoundCatalog
    {
        private readonly Dictionary<string, SoundDefinition> _sounds = new Dictionary<string, SoundDefinition>();

        public static SoundCatalog Empty
        {
            get { return new SoundCatalog(); }
        }

        public IReadOnlyCollection<SoundDefinition> Sounds
        {
            get { return _sounds.Values; }
        }

        public static SoundCatalog FromJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                throw new FormatException("The sound catalog is empty.");
            }

            var file = JsonConvert.DeserializeObject<SoundFile>(json, SaveSerializer.Settings);
            if (file == null)
            {
                throw new FormatException("The sound catalog could not be read.");
            }

            var catalog = new SoundCatalog();
            // Sounds are checked in file order, and the first failure stops the whole catalog.
            foreach (var sound in file.Sounds)
            {
                if (string.IsNullOrEmpty(sound.Id) || string.IsNullOrEmpty(sound.Clip))
                {
                    throw new FormatException("A sound has no id or clip.");
                }

                if (catalog._sounds.ContainsKey(sound.Id))
                {
                    throw new FormatException("Duplicate sound '" + sound.Id + "'.");
                }

                if (sound.Volume < 0f || sound.Volume > 2f)
                {
                    throw new FormatException("Sound '" + sound.Id + "' needs a volume between 0 and 2.");
                }

                // The pitch range must be above zero and may be a single value when min equals
                // max.
                if (sound.PitchMin <= 0f || sound.PitchMax < sound.PitchMin)
                {
                    throw new FormatException("Sound '" + sound.Id + "' needs 0 < pitchMin <= pitchMax.");
                }

                if (sound.Spatial < 0f || sound.Spatial > 1f)
                {
                    throw new FormatException("Sound '" + sound.Id + "' needs spatial between 0 and 1.");
                }

                // Up to 32 variants are allowed.
                if (sound.Variants < 0 || sound.Variants > 32)
                {
                    throw new FormatException("Sound '" + sound.Id + "' has a strange number of variants.");
                }

                catalog._sounds.Add(sound.Id, sound);
            }

            return catalog;
        }

        public bool TryGet(string id, out SoundDefinition sound)
        {
            // A null id is looked up as the empty string, because Dictionary throws on a null key.
            return _sounds.TryGetValue(id ?? string.Empty, out sound);
        }

        /// <summary>
        /// Which variant the next play picks: never the one last time, so the same sound does not
        /// come back-to-back. <paramref name="roll"/> is a number in [0, 1) from the caller's
        /// generator, which keeps this deterministic and the tests honest.
        /// </summary>
        public static int PickVariant(int count, int last, double roll)
        {
            // With one clip or none there is nothing to avoid.
            if (count <= 1)
            {
                return 0;
            }

            // With no valid last index, any variant may be picked; Min keeps a roll near 1 inside
            // the range.
            if (last < 0 || last >= count)
            {
                return Math.Min(count - 1, (int)(roll * count));
            }

            // An index among the count-1 others, shifted past the last one.
            var other = Math.Min(count - 2, (int)(roll * (count - 1)));
            return other < last ? other : other + 1;
        }

        private sealed class SoundFile
        {
            public List<SoundDefinition> Sounds { get; set; } = new List<SoundDefinition>();
        }
    }
}
