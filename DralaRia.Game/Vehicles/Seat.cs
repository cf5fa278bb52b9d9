using System;
using UnityEngine;
using DralaRia.Game.Characters;
using DralaRia.Game.Controls;
using DralaRia.Game.Interaction;
using DralaRia.Game.Player;
using DralaRia.Game.World;

namespace DralaRia.Game.Vehicles
{
    /// <summary>
    /// A place to sit in a vehicle. Using it seats the avatar, and the ISeatControl behind it takes the
    /// input until the avatar stands up again.
    /// </summary>
    public sealed class Seat : MonoBehaviour, IInteractable
    {
        private string _id;
        private string _promptKey;
        private Transform _sitPoint;
        private Vector3 _exitOffset;
        private Rigidbody _body;
        private ISeatControl _control;
        private CarLock _lock;
        private PlayerMotor _rider;

        public string InteractableId => _id;
        public string Verb => "interact";
        public Vector3 InteractionPoint => _sitPoint.position;

        /// <summary>How the avatar sits in this seat.</summary>
        public SeatPose Pose { get; private set; }

        /// <summary>How far out the camera orbits when seated.</summary>
        public float CameraDistance { get; set; }

        /// <summary>Keep the camera inside the vehicle instead of orbiting outside it.</summary>
        public bool WindowView { get; set; }

        /// <summary>A line shown when you sit down.</summary>
        public string HintKey { get; set; }

        public bool IsTaken => _rider != null;

        public PlayerMotor Rider => _rider;

        /// <summary>A seat that can't be boarded.</summary>
        public bool Closed { get; set; }

        public ISeatControl Control => _control;

        /// <summary>The rider is kept in place by the control behind the seat and can't stand up. A held
        /// seat still reads as taken.</summary>
        public bool Held { get; set; }

        /// <summary>The prompt shown to a held rider.</summary>
        public string HeldPromptKey { get; set; }

        public bool Watertight { get; set; }

        /// <summary>Whether the vehicle can be boarded yet. A shut seat refuses with its prompt; a taken one
        /// still reads as taken, and standing up is never blocked.</summary>
        public Func<Interactor, bool> Gate { get; set; }

        /// <summary>The prize a shut seat is waiting for, named in its prompt.</summary>
        public string GateNameKey { get; set; }

        /// <summary>A line shown when a shut gate is met.</summary>
        public string GateToast { get; set; }

        public Vector3 RiderPosition => _sitPoint.position;
        public Quaternion RiderRotation => _sitPoint.rotation;

        public Vector3 ExitOffset
        {
            get => _exitOffset;
            set => _exitOffset = value;
        }

        public Vector3 ExitPosition =>
            _sitPoint.position + Quaternion.Euler(0f, _sitPoint.eulerAngles.y, 0f) * _exitOffset;

        /// <summary>The velocity of the body carrying the seat, at the sit point.</summary>
        public Vector3 Velocity =>
            _body != null && !_body.isKinematic ? _body.GetPointVelocity(_sitPoint.position) : Vector3.zero;

        public void Init(string id, string promptKey, Transform sitPoint, Vector3 exitOffset,
            SeatPose pose, Rigidbody body, ISeatControl control, CarLock carLock = null)
        {
            _id = id;
            _promptKey = promptKey;
            _sitPoint = sitPoint;
            _exitOffset = exitOffset;
            Pose = pose;
            _body = body;
            _control = control;
            _lock = carLock;
        }

        public bool CanInteract(Interactor interactor)
        {
            // A rider can only act on their own seat. When held, that is allowed only if a held
            // prompt exists to show.
            if (_rider != null) return _rider == Motor(interactor) && (!Held || HeldPromptKey != null);
            // Someone already seated elsewhere cannot board a second seat.
            return !Closed && Motor(interactor) != null && !Motor(interactor).IsSeated;
        }

        public InteractionPrompt GetPrompt(Interactor interactor)
        {
            if (_rider != null)
                return Held && HeldPromptKey != null
                    ? new InteractionPrompt(HeldPromptKey)
                    : new InteractionPrompt("prompt.seat_leave", null, actionable: true);
            // A shut vehicle says what it is waiting for - before the lock does.
            if (Shut(interactor))
                return new InteractionPrompt("prompt.needs_prize", GateNameKey);
            if (_lock != null && _lock.IsLocked)
                return _lock.HasKey(interactor)
                    ? new InteractionPrompt("prompt.car_unlock", null, actionable: true)
                    : new InteractionPrompt("prompt.car_locked", actionable: _lock.Beacon != null);
            return new InteractionPrompt(_promptKey, null, actionable: true);
        }

        public void Interact(Interactor interactor)
        {
            var motor = Motor(interactor);
            if (motor == null) return;

            if (_rider == motor)
            {
                // A held rider's interaction does nothing, so they cannot stand up during a locked
                // ride.
                if (Held) return;
                motor.Stand(false);
                return;
            }

            // Order matters from here: a taken seat refuses first, then the gate, then the lock. A
            // gate toast is therefore shown before any key hunt.
            if (_rider != null) return;
            if (Shut(interactor))
            {
                if (!string.IsNullOrEmpty(GateToast))
                    interactor.Player.Toasts.Push(GateToast, "info");
                return;
            }

            if (_lock != null && _lock.IsLocked)
            {
                // A failed unlock points toward the key instead of boarding. Boarding goes ahead
                // only after a successful unlock.
                if (!_lock.TryUnlock(interactor))
                {
                    PointToKey(interactor);
                    return;
                }
                interactor.Player.Toasts.Push(interactor.Context.Text.Get("toast.car_unlocked"), "key");
            }

            // The rider is recorded before Sit so that seat state already reads as taken while the
            // motor seats the avatar.
            _rider = motor;
            _control?.Enter();
            motor.Sit(this);
            if (!string.IsNullOrEmpty(HintKey))
                interactor.Player.Toasts.Push(interactor.Context.Text.Get(HintKey), "info");
        }

        private void PointToKey(Interactor interactor)
        {
            var beacon = _lock.Beacon;
            if (beacon == null) return;
            beacon.Show();
            var text = interactor.Context.Text;
            Vector3 from = interactor.transform.position;
            // The metres and the compass direction are taken from the interactor's current
            // position, so the hint goes stale if they move.
            int metres = CompassWords.RoundedMetres(from, beacon.KeyPosition);
            interactor.Player.Toasts.Push(text.Format("toast.key_where",
                text.Get(CompassWords.DirectionKey(from, beacon.KeyPosition)), metres.ToString()), "key");
        }

        public void Drive(PlayerInputFrame frame, float dt) => _control?.Drive(frame, dt);

        public bool Jump() => _control != null && _control.Jump();

        /// <summary>Forget the rider without consulting a motor - the vehicle taking its own due has already
        /// put them somewhere, and calling back would stand them up twice.</summary>
        public void Leave()
        {
            _rider = null;
            _control?.Exit();
        }

        private bool Shut(Interactor interactor) => Gate != null && !Gate(interactor);

        private static PlayerMotor Motor(Interactor interactor) =>
            interactor != null ? interactor.GetComponent<PlayerMotor>() : null;
    }
}
