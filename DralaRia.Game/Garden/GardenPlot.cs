using System.Collections.Generic;
using UnityEngine;
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Progression.Garden;
using DralaRia.Progression.Sky;

namespace DralaRia.Game.Garden
{
    /// <summary>Keeps the story's garden book growing: the in-game hours that pass advance the beds, rain
    /// waters them all at once, and a bed that runs dry is announced once. The look comes from the beds
    /// themselves — this only moves the clock and the weather underneath them.</summary>
    public sealed class GardenPlot : MonoBehaviour
    {
        /// <summary>
        /// Must match GardenBed's ripe stage; ripe beds are not announced as thirsty.
        /// </summary>
        private const int RipeStage = 3;

        private readonly List<GardenBed> _beds = new List<GardenBed>();
        // Beds already announced as thirsty, so each dry spell is told once rather than every frame.
        private readonly HashSet<int> _toldThirsty = new HashSet<int>();

        private GameContext _context;
        private GardenCatalog _catalog;
        private GardenBook _book;
        private DayClock _clock;
        private float _lastHour;
        private bool _toldRain;

        public void Init(GameContext context, GardenCatalog catalog)
        {
            _context = context;
            _catalog = catalog;
            _book = context.Story.Progress.Garden;
            _clock = context.Story.Progress.Clock;
            // Starting from the current hour means time that passed before Init grows nothing.
            _lastHour = _clock.Hour;
        }

        public void Add(GardenBed bed)
        {
            _beds.Add(bed);
        }

        private void Update()
        {
            if (_book == null) return;

            // Only the hours that actually pass count, so a frozen clock grows nothing.
            float elapsed = _clock.Hour - _lastHour;
            // The clock wraps at 24, so going from 23 to 1 counts as 2 hours, not -22.
            if (elapsed < 0f) elapsed += 24f;
            _lastHour = _clock.Hour;
            if (elapsed > 0f) _book.Grow(elapsed, _catalog.HoursOf);

            DralaRia.Game.Sky.SkyState sky = _context.Sky;
            if (sky.Weather == Weather.Rain && sky.Rain > 0.5f)
            {
                bool anyPlanted = false;
                // Bed index i is assumed to be the book's index i, so beds must be added in the
                // order their indices were given.
                for (int i = 0; i < _beds.Count; i++) anyPlanted |= !_book.IsEmpty(i);
                _book.Rain();
                // Rain is announced once per rainy spell and only if something is planted.
                if (anyPlanted && !_toldRain)
                    _context.Players.ToastAll(_context.Text.Get("toast.garden_rain"), "rain");
                _toldRain = true;
                // Rain refills every bed, so any bed may be announced again when it next dries
                // out.
                _toldThirsty.Clear();
            }
            else if (sky.Weather != Weather.Rain)
            {
                _toldRain = false;
            }

            // A bed that is empty, watered, or ripe may be announced again when it next runs dry; one still
            // thirsty is announced only once.
            for (int i = 0; i < _beds.Count; i++)
            {
                if (_book.IsEmpty(i) || _book.WaterLeft(i) > 0f || _book.Stage(i, _beds[i].Crop.Hours) == RipeStage)
                {
                    _toldThirsty.Remove(i);
                    continue;
                }
                // Add returns false for a bed already told, keeping one notice per dry spell.
                if (!_toldThirsty.Add(i)) continue;
                _context.Players.ToastAll(
                    _context.Text.Format("toast.garden_thirsty", _context.Text.Get(_beds[i].Crop.NameKey)),
                    "rain");
            }
        }
    }
}
