/*
 * A desk the player uses to start or quit a street job's shift. Init stores the director plus the
 * job's kind, vehicle, seat, lock and optional hose, and the director reads these back while the
 * shift runs. Both the prompt and the action ask the director whether this board's shift is the
 * running one, so one use starts a shift and the next quits it.
 */
using DralaRia.Game.Interaction;
using DralaRia.Game.Vehicles;
using UnityEngine;

namespace DralaRia.Game.Work
{
    /// <summary>
    /// A street job's desk. Using it starts a shift with its vehicle, or quits the one
    /// under way.
    /// </summary>
    public sealed class JobBoard : MonoBehaviour, IInteractable
    {
        private JobDirector _director;

        public string Kind { get; private set; }
        public Transform Vehicle { get; private set; }
        public Seat Seat { get; private set; }
        public CarLock Lock { get; private set; }
        public FireHose Hose { get; private set; }

        public void Init(JobDirector director, string kind, Transform vehicle, Seat seat, CarLock carLock, FireHose hose = null)
        {
            Hose = hose;
            _director = director;
            Kind = kind;
            Vehicle = vehicle;
            Seat = seat;
            Lock = carLock;
        }

        public string InteractableId => "job." + Kind;
        public string Verb => "interact";
        public Vector3 InteractionPoint => transform.position + Vector3.up;

        /// <summary>
        /// Offered only while a job of this kind exists in the catalog, which GetPrompt relies on
        /// when it reads the job's name key.
        /// </summary>
        public bool CanInteract(Interactor interactor) =>
            _director != null && _director.Job(Kind) != null;

        public InteractionPrompt GetPrompt(Interactor interactor)
        {
            if (!_director.IsWorking(this))
                return new InteractionPrompt("prompt.job_start", _director.Job(Kind).NameKey);
            return new InteractionPrompt("prompt.job_quit");
        }

        public void Interact(Interactor interactor)
        {
            // IsWorking compares against the running shift's board, so using another desk
            // mid-shift goes to StartShift, which refuses with a busy toast.
            if (_director.IsWorking(this)) _director.Quit();
            else _director.StartShift(this);
        }
    }
}
