/*
 * Keeps at most one task device under a slot, matching the first added building mission whose task
 * objective is active. Init and Add come first. Update then polls the mission tracker every half
 * second, leaves a finished device up for a few seconds, and swaps devices when the active mission
 * changes. SetOut builds the device for the current mission from its task kind and adapts the task
 * to an ease level taken from the followers' game trends. It also shows a reset button, which
 * calls SetOut again to rebuild the device from scratch.
 */
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Interaction;
using DralaRia.Missions.Runtime;
using UnityEngine;

namespace DralaRia.Game.World.Tasks
{
    /// <summary>
    /// Sets out the device for whichever building mission has its hands-on objective active, and
    /// clears it away a little while after it is done. A reset button sets the device out afresh.
    /// </summary>
    public sealed class WorldTaskHall : MonoBehaviour
    {
        private const float CheckEvery = 0.5f;
        private const float StayAfterDone = 3f;
        private GameContext _context;
        /// <summary>
        /// Read on every use, so it follows whichever tracker the story progress holds at that
        /// moment.
        /// </summary>
        private MissionTracker Tracker => _context.Story.Progress.Missions;
        private Transform _slot;
        private Color _accent;
        private readonly List<BuildingMission> _missions = new();
        /// <summary>
        /// The mission whose device is out, or null when there is none.
        /// </summary>
        private BuildingMission _current;
        private WorldTaskDevice _device;
        private GameObject _reset;
        private float _nextCheck;
        /// <summary>
        /// Time of the first check that saw the device done; -1 until then.
        /// </summary>
        private float _doneAt = -1f;

        public void Init(GameContext context, Transform slot, Color accent)
        {
            _context = context;
            _slot = slot;
            _accent = accent;
        }

        public void Add(BuildingMission mission) => _missions.Add(mission);

        private void Update()
        {
            // Nothing runs before Init, and checks are limited to one every CheckEvery seconds.
            if (_context == null || Time.time < _nextCheck)
            {
                return;
            }
            _nextCheck = Time.time + CheckEvery;

            if (_device != null && _device.Done)
            {
                if (_doneAt < 0f)
                {
                    _doneAt = Time.time;
                }
                // Because checks run only every 0.5 s, a finished device can stay up to about half
                // a second longer than StayAfterDone after Complete.
                if (Time.time - _doneAt < StayAfterDone)
                {
                    return;
                }
            }

            BuildingMission active = null;
            // The order of Add decides which mission wins when several have their task objective
            // active.
            foreach (var mission in _missions)
            {
                if (Tracker.IsObjectiveActive(mission.Id, "task"))
                {
                    active = mission;
                    break;
                }
            }
            // If the mission is the same and its device is still going, or it has no device,
            // nothing changes. If the same mission is still active but its device is done, the
            // code falls through and builds a fresh device.
            if (ReferenceEquals(active, _current) && (_device == null || !_device.Done))
            {
                return;
            }
            // Clear runs on every change, including a switch to no mission, and that hides the
            // reset button.
            Clear();
            _current = active;
            if (active != null)
            {
                SetOut();
            }
        }

        public void SetOut()
        {
            if (_device != null)
            {
                // Removing the old device first means a reset starts the task over with new props
                // and Done false.
                Destroy(_device.gameObject);
            }
            _device = null;
            _doneAt = -1f;
            if (_current == null)
            {
                return;
            }
            // The host object is named from the mission key and placed under the slot.
            var host = Shapes.Group("Task_" + _current.Key, _slot);
            switch (_current.Task.Kind)
            {
                case "balance": _device = host.AddComponent<BalanceTask>(); break;
                case "piano": _device = host.AddComponent<PianoTask>(); break;
                case "truck": _device = host.AddComponent<TruckTask>(); break;
                case "letters": _device = host.AddComponent<LettersTask>(); break;
                case "pizza": _device = host.AddComponent<PizzaTask>(); break;
                case "target": _device = host.AddComponent<TargetTask>(); break;
                case "compass": _device = host.AddComponent<CompassTask>(); break;
                default:
                    // An unknown kind drops the empty host and leaves no device; the reset button
                    // keeps whatever visibility it had.
                    Destroy(host);
                    return;
            }
            // The same ease decides how TaskEase adapts the task step and is also handed to the
            // device.
            var ease = Ease(_current);
            _device.Setup(_context, WorldTaskKinds.TaskId(_current),
                TaskEase.Adapt(_current.Task, ease), _current.Chapter, _accent, ease: ease);
            // The button is made once and reused; Clear only hides it.
            if (_reset == null)
            {
                _reset = ResetButton();
            }
            _reset.SetActive(true);
        }

        /// <summary>
        /// How much easier the task should be, from the trend in the mission's games for the
        /// characters following it.
        /// </summary>
        private int Ease(BuildingMission mission)
        {
            var activities = _context.Activities;
            if (activities == null)
            {
                // Without activity data, the task is not eased.
                return 0;
            }
            // Characters following this mission; the first when none does.
            var followers = new List<int>();
            // Characters 0 to 3 are checked.
            for (var character = 0; character < 4; character++)
            {
                if (Tracker.FollowedMission(character) == mission.Id)
                {
                    followers.Add(character);
                }
            }
            if (followers.Count == 0)
            {
                followers.Add(0);
            }
            // The lowest ease across the followers wins.
            var ease = 1;
            foreach (var character in followers)
            {
                var trends = new List<int>();
                foreach (var game in mission.Games)
                {
                    trends.Add(activities.Trend(character, game));
                }
                // ease starts at 1 and can only go down, so the result is at most 1. For example,
                // with followers scoring 1 and 0, the result is 0.
                ease = Mathf.Min(ease, TaskEase.FromTrends(trends));
            }
            return ease;
        }

        private void Clear()
        {
            // Leaves _current alone; Update sets it right after.
            if (_device != null)
            {
                Destroy(_device.gameObject);
            }
            _device = null;
            _doneAt = -1f;
            if (_reset != null)
            {
                _reset.SetActive(false);
            }
        }

        private GameObject ResetButton()
        {
            // Placed to the left of the slot origin, beside the device.
            var button = Shapes.Group("TaskReset", _slot, new Vector3(-2.9f, 0f, 0.4f));
            var palette = _context.Palette;
            var metal = palette.Get(new Color(0.35f, 0.36f, 0.42f));
            var chrome = palette.Get(new Color(0.82f, 0.84f, 0.88f));
            var red = palette.Get(new Color(0.95f, 0.22f, 0.22f), true);

            // A post with a foot, striped bands, and a red dome button on top.
            Shapes.Solid(PrimitiveType.Cylinder, "Post", button.transform,
                new Vector3(0f, 0.5f, 0f), new Vector3(0.18f, 0.5f, 0.18f), metal);
            Shapes.Visual(PrimitiveType.Cylinder, "Foot", button.transform,
                new Vector3(0f, 0.04f, 0f), new Vector3(0.5f, 0.04f, 0.5f), metal);
            Shapes.Visual(PrimitiveType.Cylinder, "FootTop", button.transform,
                new Vector3(0f, 0.1f, 0f), new Vector3(0.34f, 0.03f, 0.34f), chrome);
            for (var i = 0; i < 4; i++)
            {
                Shapes.Visual(PrimitiveType.Cylinder, "Band" + i, button.transform,
                    new Vector3(0f, 0.55f + i * 0.07f, 0f), new Vector3(0.2f, 0.035f, 0.2f),
                    palette.Get(i % 2 == 0 ? new Color(1f, 0.82f, 0.15f) : new Color(0.15f, 0.15f, 0.18f)));
            }
            Shapes.Visual(PrimitiveType.Cylinder, "Collar", button.transform,
                new Vector3(0f, 0.99f, 0f), new Vector3(0.44f, 0.03f, 0.44f), chrome);
            Shapes.Visual(PrimitiveType.Cylinder, "Ring", button.transform,
                new Vector3(0f, 1.03f, 0f), new Vector3(0.4f, 0.015f, 0.4f), palette.Get(Color.white));
            Shapes.Visual(PrimitiveType.Cylinder, "Button", button.transform,
                new Vector3(0f, 1.06f, 0f), new Vector3(0.34f, 0.04f, 0.34f), red);
            Shapes.Visual(PrimitiveType.Sphere, "Dome", button.transform,
                new Vector3(0f, 1.1f, 0f), new Vector3(0.34f, 0.12f, 0.34f), red);

            // One box from the ground to 1.2 up covers the whole post and dome, giving the
            // interaction a single target.
            var art = button.AddComponent<BoxCollider>();
            art.center = new Vector3(0f, 0.6f, 0f);
            art.size = new Vector3(0.6f, 1.2f, 0.6f);
            // The reset component needs the hall reference before it can be used.
            button.AddComponent<WorldTaskReset>().Init(this);
            return button;
        }
    }

    /// <summary>
    /// Interactable on the reset post; using it rebuilds the hall's current device.
    /// </summary>
    public sealed class WorldTaskReset : MonoBehaviour, IInteractable
    {
        private WorldTaskHall _hall;
        public void Init(WorldTaskHall hall) => _hall = hall;

        public string InteractableId => "task.reset";
        public string Verb => "interact";
        /// <summary>
        /// The interaction point sits at the height of the red button on top.
        /// </summary>
        public Vector3 InteractionPoint => transform.position + Vector3.up * 1.05f;

        /// <summary>
        /// Usable only once Init has given it a hall.
        /// </summary>
        public bool CanInteract(Interactor interactor) => _hall != null;

        public InteractionPrompt GetPrompt(Interactor interactor) => new("task.reset");

        /// <summary>
        /// Rebuilds the device for the hall's current mission; with no current mission, SetOut only
        /// removes any device.
        /// </summary>
        public void Interact(Interactor interactor) => _hall.SetOut();
    }
}
