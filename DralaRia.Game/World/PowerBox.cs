using DralaRia.Game.Bootstrap;
using DralaRia.Game.Interaction;
using DralaRia.Game.PhysicsTools;
using DralaRia.Game.Story;
using DralaRia.Missions.Runtime;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>One input to the generator: which item it takes, which
    /// objective that delivery counts toward, the models that show up one by
    /// one as deliveries come in, and the text shown when it is not needed.</summary>
    public sealed class PowerBoxInput
    {
        public string ItemId;
        public string ObjectiveId;
        public GameObject[] Models;
        public string NotNeededKey;
    }

    /// <summary>The words a generator speaks: each style can name its parts its
    /// own way.</summary>
    public sealed class PowerBoxTexts
    {
        public string Start = "prompt.generator_start";
        public string Waiting = "prompt.generator_waiting";
        public string Running = "prompt.generator_running";
        public string NotReady = "generator.not_ready";
    }

    /// <summary>The power plant made physical. Items delivered onto the tray
    /// count toward the mission's objectives and show up as models beside
    /// the generator, one per delivery. A lamp tells whether the plant runs,
    /// and the lever can be pulled once the mission accepts the start.</summary>
    public sealed class PowerBox : MonoBehaviour, IInteractable
    {
        const float RejectCooldown = 4f;

        GameContext _context;
        string _id;
        string _missionId;
        PowerBoxInput[] _inputs;
        Transform _lever;
        Renderer _lamp;
        Material _lampOff, _lampOn;
        float _pull;
        PowerBoxTexts _texts;

        public string InteractableId => _id;
        public string Verb => "interact";
        public Vector3 InteractionPoint => _lever != null ? _lever.position : transform.position;

        public void Init(GameContext context, string id, string missionId, PowerBoxInput[] inputs,
            Transform lever, Renderer lamp, DeliverySlot tray, PowerBoxTexts texts = null)
        {
            // A null texts argument falls back to the default prompt keys.
            _texts = texts ?? new PowerBoxTexts();
            _context = context;
            _id = id;
            _missionId = missionId;
            _inputs = inputs;
            _lever = lever;
            _lamp = lamp;
            // Lamp materials come from the palette once here, so Update only swaps shared
            // materials.
            _lampOff = context.Palette.Get(new Color(1.0f, 0.3f, 0.25f), true);
            _lampOn = context.Palette.Get(new Color(0.35f, 1.0f, 0.45f), true);

            // The tray asks Wants before taking a prop and calls OnDelivered when one lands.
            tray.Init(prop => Wants(prop.InteractableId), OnDelivered);
        }

        MissionTracker Missions => _context.Story.Progress.Missions;

        /// <summary>Only an item this generator takes, and only while a mission
        /// still accepts its delivery.</summary>
        bool Wants(string itemId)
        {
            // Seat -1 asks whether any player's mission accepts the delivery, not one seat in
            // particular.
            return Find(itemId) != null
                && Missions.Accepts(MissionBridge.SignalFor("deliver", itemId), -1);
        }

        /// <summary>
        /// The plant counts as running exactly when its mission is completed, so it never stops
        /// once started.
        /// </summary>
        bool Running => _context.Story.Progress.IsMissionCompleted(_missionId);

        public bool CanInteract(Interactor interactor) => true;

        public InteractionPrompt GetPrompt(Interactor interactor)
        {
            if (Running) return new InteractionPrompt(_texts.Running, null, false);
            if (!CanStart(interactor.Player.Index)) return new InteractionPrompt(_texts.Waiting, null, false);
            return new InteractionPrompt(_texts.Start);
        }

        public void Interact(Interactor interactor)
        {
            // Pulling only starts the lever animation; the start itself reaches the mission
            // elsewhere, not through this method.
            if (CanStart(interactor.Player.Index)) _pull = 1f;
            else if (!Running) interactor.Player.Toasts.Push(_context.Text.Get(_texts.NotReady), @"gear");
        }

        /// <summary>
        /// Asks for the seat of the player at the lever, unlike deliveries, which any seat may
        /// make.
        /// </summary>
        bool CanStart(int seat) => Missions.Accepts(MissionBridge.SignalFor("interact", _id), seat);

        PowerBoxInput Find(string itemId)
        {
            foreach (var input in _inputs)
                if (input.ItemId == itemId) return input;
            return null;
        }

        /// <summary>
        /// Starts well in the past so the very first rejection shows its message at once.
        /// </summary>
        float _rejectedAt = -10f;

        void OnDelivered(Grabbable prop)
        {
            var input = Find(prop.InteractableId);
            // An item no input takes is left on the tray untouched.
            if (input == null) return;
            // Checked again on arrival, since the mission may have stopped accepting between
            // pickup and landing.
            if (!Wants(input.ItemId))
            {
                // Not needed: it is thrown off the tray rather than sitting
                // there forever.
                prop.Body.SetVelocity(new Vector3(0, 4, 0) + transform.forward * 2f);
                // The message waits a while, so repeated rejections do not
                // flood the screen.
                if (Time.time - _rejectedAt > RejectCooldown)
                    _context.Players.ToastAll(_context.Text.Get(input.NotNeededKey), @"info");
                // Every rejection restarts the wait, so a steady stream of rejections shows only
                // the first message.
                _rejectedAt = Time.time;
                return;
            }
            // Deactivated first so the prop vanishes this frame, before Destroy takes effect at
            // frame end.
            prop.gameObject.SetActive(false);
            Object.Destroy(prop.gameObject);
            // The delivery reaches the mission only through this event; the models follow its
            // progress in Update.
            _context.Events.Publish(new InteractedEvent(input.ItemId, "deliver"));
        }

        void Update()
        {
            if (_context == null) return;

            var running = Running;
            foreach (var input in _inputs)
            {
                // Once the objective or the whole mission is done, every
                // model stays shown.
                var models = input.Models;
                // With 3 models and progress 2, the first two show and the third stays hidden.
                var have = running || Missions.IsObjectiveComplete(_missionId, input.ObjectiveId)
                    ? models.Length
                    : Missions.GetProgress(_missionId, input.ObjectiveId);

                for (var i = 0; i < models.Length; i++)
                {
                    if (models[i].activeSelf != i < have) models[i].SetActive(i < have);
                }
            }

            if (_lamp != null) _lamp.sharedMaterial = running ? _lampOn : _lampOff;

            // A pull swings the lever over and back; while the plant runs it
            // stays thrown.
            _pull = Mathf.Max(0f, _pull - Time.deltaTime * 1.5f);
            if (_lever != null)
            {
                // While running the lever holds at 45 degrees regardless of any pull.
                var rock = running ? 1f : Mathf.Sin(_pull * Mathf.PI);
                _lever.localRotation = Quaternion.Euler(Mathf.Lerp(-35f, 45f, rock), 0, 0);
            }
        }
    }
}
