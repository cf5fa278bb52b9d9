/*
 * Runs the observatory interaction. Init adds a trigger sphere that marks the reach. Each use does
 * one of four things: it closes an open eyepiece view, refuses during rain, or by day hurries the
 * shared clock towards night. Otherwise it takes the book's next object, shows it on the
 * TelescopeStage and opens the player's sky view on the stage's texture. The SkyBook records each
 * sighting and reports whether it is new; new sightings are announced to every player, and repeats
 * only to the one looking. Update hides the stage once the view time runs out.
 */
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Interaction;
using DralaRia.Game.UI;
using DralaRia.Game.World;
using UnityEngine;

namespace DralaRia.Game.Sky
{
    /// <summary>The observatory station. Stepping up at night shows the next object from the
    /// book's rotation on the telescope stage and counts it once; by day the clock is hurried
    /// to nightfall, and a storm blocks the view.</summary>
    public sealed class Telescope : MonoBehaviour, IInteractable
    {
        public const string Id = "object.telescope";
        private const float NightFrom = 21.5f;
        private const float ViewSeconds = 11f;

        private GameContext _context;
        private SkyCatalog _catalog;
        private TelescopeStage _stage;
        private Progression.Sky.DayClock _clock;
        private Progression.Sky.SkyBook _book;
        /// <summary>
        /// This is the time at which the stage gets hidden; -1 means no hide is scheduled.
        /// </summary>
        private float _hideAt = -1f;

        public void Init(GameContext context, SkyCatalog catalog, TelescopeStage stage, float reach)
        {
            _context = context;
            _catalog = catalog;
            _stage = stage;
            _clock = context.Story.Progress.Clock;
            _book = context.Story.Progress.Sky;
            var trigger = gameObject.AddComponent<SphereCollider>();
            trigger.isTrigger = true;
            trigger.radius = reach;
            trigger.center = Vector3.up;
        }

        public string InteractableId => Id;
        public string Verb => "interact";
        public Vector3 InteractionPoint => transform.position + Vector3.up * 1.4f;
        /// <summary>
        /// Use is refused when the catalogue is empty, or while the clock is hurrying, so a second
        /// daytime use cannot restart the hurry.
        /// </summary>
        public bool CanInteract(Interactor interactor) => _catalog.Objects.Count > 0 && !_clock.Hurrying;

        public InteractionPrompt GetPrompt(Interactor interactor)
        {
            var text = interactor.Player.SkyView.IsShowing(Time.time) ? "prompt.telescope_stop"
                : _clock.IsNight ? "prompt.telescope" : "prompt.telescope_wait";
            return new InteractionPrompt(text);
        }

        public void Interact(Interactor interactor)
        {
            var text = _context.Text;
            var view = interactor.Player.SkyView;
            if (view.IsShowing(Time.time))
            {
                // Closing early only hides the view; the stage keeps rendering until Update
                // reaches _hideAt.
                view.Hide(Time.time);
                return;
            }
            // Rain is checked before daylight, so a storm by day gives the cloudy toast and leaves
            // the clock alone.
            if (_context.Sky.Weather == Progression.Sky.Weather.Rain)
            {
                interactor.Player.Toasts.Push(text.Get("toast.telescope_cloudy"), "cloud");
                return;
            }
            if (!_clock.IsNight)
            {
                _context.Players.ToastAll(text.Get("toast.telescope_day"), "sun");
                _clock.HurryTo(NightFrom);
                return;
            }
            // Next picks an id using the catalogue's order; if Find returns null for it, the use
            // ends silently.
            var object_ = _catalog.Find(_book.Next(_catalog.Order()));
            if (object_ == null) return;
            var first = _book.See(object_.Id);
            _stage.Show(object_);
            _hideAt = Time.time + ViewSeconds;
            var name = text.Get(object_.NameKey);
            view.Show(_stage.Texture, name, text.Get(object_.FactKey), first, Time.time, ViewSeconds, transform.position);
            _context.Sound?.Play2D(first ? "ui.discover" : "world.sparkle");
            var seen = _book.Total;
            var count = _catalog.Objects.Count;
            if (!first)
            {
                interactor.Player.Toasts.Push(text.Format("toast.sky_again", name, seen.ToString(), count.ToString()), "moon");
                return;
            }
            // Once seen reaches count, for example 12 of 12, everyone gets the all-seen toast with
            // the trophy icon instead of the tally.
            _context.Players.ToastAll(seen >= count ? text.Get("toast.sky_all") : text.Format("toast.sky_count", seen.ToString(), count.ToString()), seen >= count ? "trophy" : "moon");
        }

        private void Update()
        {
            // The sentinel -1 fails the first test, so the stage is hidden once per scheduled
            // view.
            if (_hideAt > 0f && Time.time > _hideAt)
            {
                _hideAt = -1f;
                _stage.Hide();
            }
        }
    }
}
