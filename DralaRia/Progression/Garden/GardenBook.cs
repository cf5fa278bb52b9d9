using System;
using System.Collections.Generic;
using System.Globalization;
using DralaRia.Progression.Work;

namespace DralaRia.Progression.Garden
{
    /// <summary>
    /// What is planted in the garden. The garden is a few numbered beds. Each bed holds a
    /// crop, the hours it has grown so far, and the water it has left.
    ///
    /// A crop grows only while it has water, by the hours it is given. Once it has grown for
    /// all the hours it needs, it is ripe and can be harvested.
    /// </summary>
    public sealed class GardenBook
    {
        public const float MaxWater = 8f;
        public const float ThirstyBelow = 4f;

        /// <summary>
        /// Stages run 0, 1 and 2 while growing, and Ripe, 3, means ready to harvest.
        /// </summary>
        public const int Ripe = 3;

        readonly Dictionary<int, Bed> _beds = new Dictionary<int, Bed>();

        public event Action Changed;

        public bool IsEmpty(int bed) => !_beds.ContainsKey(bed);

        public string CropIn(int bed)
        {
            return _beds.TryGetValue(bed, out var crop) ? crop.Crop : null;
        }

        public float Grown(int bed) => _beds.TryGetValue(bed, out var crop) ? crop.Grown : 0f;

        public float WaterLeft(int bed) => _beds.TryGetValue(bed, out var crop) ? crop.Water : 0f;

        /// <summary>
        /// An empty bed is never thirsty, so Water on it returns false.
        /// </summary>
        public bool IsThirsty(int bed) => _beds.TryGetValue(bed, out var crop) && crop.Water < ThirstyBelow;

        /// <summary>
        /// Gives -1 for an empty bed, so it can never equal Ripe.
        /// </summary>
        public int Stage(int bed, float hours) => _beds.TryGetValue(bed, out var crop) ? StageOf(crop.Grown, hours) : -1;

        public PlantResult Plant(int bed, string crop, WorkLedger work)
        {
            if (string.IsNullOrEmpty(crop)) throw new ArgumentException("A crop is needed.", nameof(crop));
            if (_beds.ContainsKey(bed)) return PlantResult.Busy;
            // Planting needs the Finish call on the ledger to succeed, and the bed stays empty
            // otherwise.
            if (!work.Finish(crop, 0)) return PlantResult.NeedMission;

            _beds[bed] = new Bed { Crop = crop, Water = MaxWater };
            Changed?.Invoke();
            return PlantResult.Planted;
        }

        public bool Water(int bed)
        {
            if (!IsThirsty(bed)) return false;
            _beds[bed].Water = MaxWater;
            Changed?.Invoke();
            return true;
        }

        /// <summary>Waters every bed at once, except those that are nearly full already.</summary>
        public void Rain()
        {
            var changed = false;
            foreach (var bed in _beds.Values)
                if (bed.Water < MaxWater - 0.5f) { bed.Water = MaxWater; changed = true; }
            if (changed) Changed?.Invoke();
        }

        /// <summary>
        /// Grows every bed by the given hours, but only as far as its water lasts. The bed then
        /// loses the same number of hours of water.
        ///
        /// Changed is raised when a bed reaches a new stage or runs dry.
        /// </summary>
        public void Grow(float hours, Func<string, float> hoursToGrow)
        {
            if (hours <= 0f) return;

            var changed = false;
            foreach (var bed in _beds.Values)
            {
                // The floor of 0.01 hours keeps StageOf from dividing by zero for a crop said to
                // need no time.
                var total = Math.Max(0.01f, hoursToGrow(bed.Crop));
                var before = StageOf(bed.Grown, total);
                // This holds whether the bed had water before, so running dry is reported once
                // only.
                var hadWater = bed.Water > 0f;
                // Growth is capped by the water left: 3 hours given with 2 of water grows 2 and
                // leaves 0.
                bed.Grown = Math.Min(total, bed.Grown + Math.Min(hours, bed.Water));
                bed.Water = Math.Max(0f, bed.Water - hours);

                if (StageOf(bed.Grown, total) != before || hadWater && bed.Water <= 0f) changed = true;
            }

            if (changed) Changed?.Invoke();
        }

        public int Harvest(int bed, float hoursToGrow, int pay, WorkLedger work)
        {
            // Only a ripe bed pays; anything else returns 0 and leaves the bed as it is.
            if (Stage(bed, hoursToGrow) != Ripe) return 0;

            // The bed is emptied before paying, so it cannot be harvested twice.
            _beds.Remove(bed);
            work.Earn(pay);
            Changed?.Invoke();
            return pay;
        }

        /// <summary>
        /// Puts the gardens back as they were. It reads three maps keyed by bed number: bed to
        /// crop, bed to how grown, and bed to water.
        ///
        /// A bed with no crop, or a key that is not a number, is skipped.
        /// </summary>
        public void Load(IDictionary<string, string> crops, IDictionary<string, float> grown, IDictionary<string, float> water)
        {
            _beds.Clear();
            if (crops == null) return;

            foreach (var entry in crops)
            {
                // Keys are parsed in the invariant culture, matching how they are written when
                // saved.
                if (string.IsNullOrEmpty(entry.Value) || !int.TryParse(entry.Key, NumberStyles.Integer, CultureInfo.InvariantCulture, out var bed)) continue;

                var crop = new Bed { Crop = entry.Value };
                // Growth is not capped here; StageOf treats anything at or past the total as ripe.
                if (grown != null && grown.TryGetValue(entry.Key, out var grownHours)) crop.Grown = Math.Max(0f, grownHours);
                // Water is clamped to 0 to MaxWater, so a bed with no saved water starts dry.
                if (water != null && water.TryGetValue(entry.Key, out var wet)) crop.Water = Math.Max(0f, Math.Min(MaxWater, wet));
                _beds[bed] = crop;
            }
        }

        public Dictionary<string, string> SaveCrops() => Save(b => b.Crop);
        public Dictionary<string, float> SaveGrown() => Save(b => b.Grown);
        public Dictionary<string, float> SaveWater() => Save(b => b.Water);

        Dictionary<string, T> Save<T>(Func<Bed, T> pick)
        {
            var data = new Dictionary<string, T>(StringComparer.Ordinal);
            foreach (var bed in _beds)
                data[bed.Key.ToString(CultureInfo.InvariantCulture)] = pick(bed.Value);
            return data;
        }

        /// <summary>
        /// The small margin makes nearly full growth ripe: grown 5.99995 of 6 gives Ripe, while
        /// grown 4 of 6 gives 2.
        /// </summary>
        static int StageOf(float grown, float hours) => grown < hours - 0.0001f ? Math.Min(Ripe - 1, (int)(grown / hours * Ripe)) : Ripe;

        sealed class Bed
        {
            public string Crop;
            public float Grown;
            public float Water;
        }
    }
}
