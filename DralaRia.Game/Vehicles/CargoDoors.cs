using DralaRia.Game.Interaction;
using DralaRia.Game.World;
using UnityEngine;

namespace DralaRia.Game.Vehicles
{
    /// <summary>The van's two rear leaves on their hinges, and the ramp slung
    /// beneath that only stands once they are back all the way.</summary>
    public sealed class CargoDoors : MonoBehaviour, IInteractable
    {
        const float OpenAngle = 105f;

        string _id;
        Transform _left;
        Transform _right;
        GameObject _ramp;
        CarPhysics _car;
        bool _open;
        float _amount;

        public string InteractableId => _id;
        public string Verb => "interact";
        public Vector3 InteractionPoint => transform.TransformPoint(new Vector3(0f, 0.6f, -0.5f));
        public bool IsOpen => _open;

        public void Init(string id, Transform left, Transform right, GameObject ramp, CarPhysics car)
        {
            _id = id;
            _left = left;
            _right = right;
            _ramp = ramp;
            _car = car;
            Apply();
        }

        public bool CanInteract(Interactor interactor) => true;

        public InteractionPrompt GetPrompt(Interactor interactor) =>
            new InteractionPrompt(_open ? "prompt.cargo_close" : "prompt.cargo_open");

        public void Interact(Interactor interactor) => _open = !_open;

        void Update()
        {
            float target = _open ? 1f : 0f;
            // Idles only once the doors have settled and the ramp already matches its wanted
            // state, since the ramp also depends on car speed.
            if (Mathf.Approximately(_amount, target)
                && _ramp != null && _ramp.activeSelf == RampWanted())
            {
                return;
            }
            // A full swing takes about 0.6 s.
            _amount = Mathf.MoveTowards(_amount, target, Time.deltaTime * 1.6f);
            Apply();
        }

        /// <summary>
        /// The ramp needs the doors more than 95% open and the van under 0.8 m/s; a van without a
        /// car linked checks only the doors.
        /// </summary>
        bool RampWanted() => _amount > 0.95f && (_car == null || Mathf.Abs(_car.ForwardSpeed) < 0.8f);

        void Apply()
        {
            float eased = Mathf.SmoothStep(0f, OpenAngle, _amount);
            if (_left != null)
            {
                // The leaves turn in opposite directions so both swing outward.
                _left.localRotation = Quaternion.Euler(0f, eased, 0f);
            }
            if (_right != null)
            {
                _right.localRotation = Quaternion.Euler(0f, -eased, 0f);
            }
            // It holds the ramp back while driving even though the leaves are
            // open — a slope under a rolling van is not a platform.
            if (_ramp != null && _ramp.activeSelf != RampWanted())
            {
                _ramp.SetActive(RampWanted());
            }
        }
    }
}
