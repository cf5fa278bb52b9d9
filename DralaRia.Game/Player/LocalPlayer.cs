using System.Collections.Generic;
using UnityEngine;
using DralaRia.Missions.Runtime;
using DralaRia.Game.UI;

namespace DralaRia.Game.Player
{
    public sealed class LocalPlayer : MonoBehaviour
    {
        public int Index { get; private set; }
        public DialogueController Dialogue { get; } = new DialogueController();
        public WardrobeMenu WardrobeMenu { get; } = new WardrobeMenu();
        public ActivityController Activity { get; } = new ActivityController();
        public TimeDial TimeDial { get; } = new TimeDial();
        public FeedbackForm Feedback { get; } = new FeedbackForm();
        public TestBench TestBench { get; } = new TestBench();
        public AccountForm Account { get; } = new AccountForm();
        public NameForm Naming { get; } = new NameForm();
        public TimeArrivalCard Arrival { get; } = new TimeArrivalCard();
        public SkyView SkyView { get; } = new SkyView();
        public GameMenu Menu { get; } = new GameMenu();
        public MapScreen Map { get; } = new MapScreen();
        public ToastFeed Toasts { get; } = new ToastFeed();

        /// <summary>
        /// Arrival, SkyView and Toasts are not counted here, so they never make the player count as
        /// being in a menu.
        /// </summary>
        public bool IsInMenu => Dialogue.HasChoices || WardrobeMenu.IsOpen || Activity.IsOpen || TimeDial.IsOpen || Feedback.IsOpen || TestBench.IsOpen || Account.IsOpen || Naming.IsOpen || Menu.IsOpen || Map.IsOpen;

        /// <summary>Every location discovered so far — the map's checklist of places to go.</summary>
        public HashSet<string> DiscoveredLocations { get; } = new HashSet<string>();

        /// <summary>Which scene-place(s) the player is standing in — a stack, because places can
        /// overlap, and leaving one must hand back to the other instead of to nothing.</summary>
        private readonly List<string> _places = new List<string>();
        /// <summary>
        /// The newest place entered is at the end. It is null when the player stands in no place.
        /// </summary>
        public string CurrentPlace => _places.Count > 0 ? _places[_places.Count - 1] : null;
        public void EnterPlace(string place)
        {
            if (string.IsNullOrEmpty(place)) { return; }
            // Re-entering a place moves it to the top instead of adding a duplicate, so one
            // LeavePlace always removes it fully.
            _places.Remove(place);   // move to the newest place seen
            _places.Add(place);
        }

        /// <summary>
        /// Leaving a place that is not on top removes it from underneath without changing
        /// CurrentPlace.
        /// </summary>
        public void LeavePlace(string place) => _places.Remove(place);

        /// <summary>What the player physically carries.</summary>
        public Backpack Backpack { get; set; }

        /// <summary>The thing currently out and being held, if any — so it can be put away again
        /// and, more importantly, so using it does something in the world.</summary>
        public HeldTool Tool { get; set; }

        /// <summary>
        /// Starting at -10 puts the last flash well in the past at startup.
        /// </summary>
        public float FlashAt { get; set; } = -10f;

        public void Init(int index) { Index = index; }
    }
}
