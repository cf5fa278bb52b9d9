using UnityEngine;
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Interaction;
using DralaRia.Game.World;
using DralaRia.Progression.Pets;

namespace DralaRia.Game.Pets
{
    /// <summary>
    /// The pet itself — part of the living world, not a prop. It follows the first player, trots along,
    /// turns to face them when still, and does the tricks it knows: on its own now and then, and on
    /// purpose when a player asks. Which trick is which comes from the PetCatalog.
    /// </summary>
    public sealed class PetCompanion : MonoBehaviour, IFollower, IInteractable
    {
        /// <summary>
        /// The follow spot is 1.8 behind and 1.1 to the right, both relative to where the leader
        /// faces.
        /// </summary>
        const float Behind      = 1.8f;     //how far behind the leader it keeps
        const float Aside       = 1.1f;     //and to one side, so it does not stand right behind them
        const float CatchUp     = 6f;       //beyond this gap it runs rather than walks
        const float Walk        = 4.5f;
        const float Run         = 8f;
        const float LeftBehind  = 32f;      //further than this it is put straight back beside the player
        /// <summary>
        /// Ground below this height counts as sea, so the pet stops at the water's edge.
        /// </summary>
        const float WaterLine   = -0.35f;   //ground below this is under water

        GameContext _context;
        PetBook _book;
        PetCatalog _catalog;
        PetBody _body;
        string _voice;

        float _speed;
        float _bored;          //seconds it has stood idle
        int _nextTrick;        //which learned trick a person gets when they ask

        const float GroundUp   = 2f;
        const float GroundDown = -4f;    //how far below the point it still looks for ground

        public static PetCompanion Spawn(GameContext context, PetCatalog catalog, PetBook book, Transform parent, Vector3 at)
        {
            PetKind kind = catalog.Find(book.Kind);
            if (kind == null) return null;

            // The catalog's kind must exist and build a model, or nothing is spawned and null is
            // returned.
            GameObject root = Shapes.Group("Pet_" + book.Name, parent, Vector3.zero);
            root.transform.position = at;

            PetBody body = PetModels.Build(kind, root.transform, context.Palette);
            if (body == null)
            {
                Destroy(root);
                return null;
            }

            //a person's own capsule must never get between them and the pet they are here to see
            SphereCollider collider  = root.AddComponent<SphereCollider>();
            // A trigger, so it blocks no capsule, but interaction can still find it.
            collider.isTrigger       = true;
            collider.center          = new Vector3(0f, 0.35f, 0f);
            collider.radius          = 0.6f;

            PetCompanion companion = root.AddComponent<PetCompanion>();
            companion._context = context;
            companion._book    = book;
            companion._catalog = catalog;
            companion._body    = body;
            companion._voice = kind.Id == "cat" ? "pet.meow" : "pet.bark";

            // Unsubscribed in OnDestroy, so the book does not keep a dead pet.
            book.Learned += companion.OnLearned;
            return companion;
        }

        void OnDestroy()
        {
            if (_book != null) _book.Learned -= OnLearned;
        }

        void OnLearned(int trick)
        {
            // Trick indices from the book are checked against the catalog before use.
            if (trick < 0 || trick >= _catalog.Tricks.Count) return;
            DralaRia.Content.LocalizationTable text = _context.Text;
            _context.Players.ToastAll(text.Format("toast.pet_learned", _book.Name, text.Get(_catalog.Tricks[trick].NameKey)), "paw");
            _context.Sound?.Play(_voice, transform.position);
            // The trick just learned is the next one a person gets on asking.
            _nextTrick = trick;      //show it off first
        }

        /// <summary>
        /// Always the first player in the list. With no players the pet does nothing.
        /// </summary>
        Transform Leader
            => _context.Players.All.Count > 0 ? _context.Players.All[0].transform : null;

        void Update()
        {
            Transform leader = Leader;
            if (leader == null) return;

            float dt         = Time.deltaTime;
            Vector3 position = transform.position;

            //the point it is following is always the same distance behind and beside wherever the player
            //is facing
            Vector3 forward = leader.forward;
            forward.y = 0f;
            // When the leader looks almost straight up or down, world forward is used instead.
            if (forward.sqrMagnitude < 0.01f) forward = Vector3.forward;
            forward.Normalize();

            Vector3 wantedPoint = leader.position - forward * Behind + Vector3.Cross(Vector3.up, forward) * Aside;
            Vector3 toPoint     = wantedPoint - position;
            toPoint.y = 0f;
            float gap = toPoint.magnitude;

            //left too far behind, it is put straight back at its spot
            if ((leader.position - position).magnitude > LeftBehind)
            {
                // If there is no ground there, the pet stays put but its speed is still zeroed.
                if (Ground(wantedPoint, out float placedY))
                    transform.position = new Vector3(wantedPoint.x, placedY, wantedPoint.z);
                _speed = 0f;
                return;
            }

            // Speed is 1.6 × the gap, capped at walk speed, or run speed beyond 6. For example, a
            // gap of 2 gives 3.2.
            float wanted = _body.IsBusy || gap < 0.5f ? 0f : Mathf.Min(gap * 1.6f, gap > CatchUp ? Run : Walk);
            // Changes by at most 14 per second, so starting to walk or run is never instant.
            _speed = Mathf.MoveTowards(_speed, wanted, 14f * dt);
            _body.Speed = _speed;
            _body.Wag   = _speed > 0.2f ? 0.4f : 0.8f;

            if (_speed > 0.05f)
            {
                //one step towards the point, kept on the ground
                Vector3 step  = toPoint.normalized * Mathf.Min(_speed * dt, gap);
                // The step never goes past the follow spot.
                Vector3 wholeBody = position + step;
                if (Ground(wholeBody, out float placedY))
                {
                    // Height follows the ground at up to 6 per second, so steps and kerbs are
                    // smoothed.
                    transform.position = new Vector3(wholeBody.x, Mathf.MoveTowards(position.y, placedY, CatchUp * dt), wholeBody.z);
                    Face(step, dt);
                }
                else
                    _speed = 0f;
            }
            else if (!_body.IsBusy)
            {
                //stood still next to its person — it looks at them
                Vector3 towards = leader.position - position;
                towards.y = 0f;
                if (towards.sqrMagnitude > 0.2f) Face(towards, dt * 0.5f);
            }

            //something to do once in a while — a person watching is more company than a pet that never stirs
            _bored = _speed < 0.05f && !_body.IsBusy ? _bored + dt : 0f;
            if (_bored > 18f && _book.TricksKnown > 0)
            {
                // A negative value adds a random 0..14 s wait on top of the 18 s.
                _bored = -Random.Range(0f, 14f);       //not straight after finishing one
                DoTrick(Random.Range(0, _book.TricksKnown));
            }
        }

        void Face(Vector3 direction, float dt)
        {
            Quaternion to = Quaternion.LookRotation(new Vector3(direction.x, 0f, direction.z));
            // Exponential smoothing, so the turn speed does not depend on frame rate.
            transform.rotation = Quaternion.Slerp(transform.rotation, to, 1f - Mathf.Exp(-10f * dt));
        }

        readonly RaycastHit[] _hits = new RaycastHit[8];

        /// <summary>The ground under a point — the highest surface not much above the point itself.
        /// False when there is none within reach, or when it lies below the water line.</summary>
        bool Ground(Vector3 at, out float y)
        {
            y = at.y;

            // Casts from 2 above down to 4 below the point. Triggers are ignored, and only the
            // first 8 hits are seen.
            int count = Physics.RaycastNonAlloc(at + Vector3.up * GroundUp, Vector3.down, _hits, GroundUp - GroundDown,
                                                ~0, QueryTriggerInteraction.Ignore);

            float found = float.MinValue;
            for (int i = 0; i < count; i++)
            {
                RaycastHit hit = _hits[i];
                // Moving rigidbodies, such as the player or props, do not count as ground.
                if (hit.rigidbody != null && !hit.rigidbody.isKinematic) continue;

                //nothing much higher than the point itself — otherwise a roof beside it would count as ground
                if (hit.point.y > found && hit.point.y < at.y + 1.2f)
                    found = hit.point.y;
            }

            // No hit at all leaves y as the input height, and false is returned.
            if (found == float.MinValue || found < WaterLine)
                return false;

            y = found;
            return true;
        }

        void DoTrick(int index)
        {
            if (index < 0 || index >= _catalog.Tricks.Count) return;
            _body.Play(_catalog.Tricks[index].Id);
            _context.Sound?.Play(_voice, transform.position);
        }

        //IInteractable
        public string InteractableId => "pet." + _book.Kind;
        public string Verb => "interact";
        public Vector3 InteractionPoint => transform.position + Vector3.up * 0.4f;

        public bool CanInteract(Interactor interactor) => _book.HasPet && !_body.IsBusy;

        public InteractionPrompt GetPrompt(Interactor interactor)
            => new InteractionPrompt("prompt.pet_trick", actionable: true);

        public void Interact(Interactor interactor)
        {
            int known = _book.TricksKnown;
            if (known == 0)
            {
                _context.Sound?.Play(_voice, transform.position);
                interactor.Player.Toasts.Push(_context.Text.Format("toast.pet_no_tricks", _book.Name), "paw");
                return;
            }

            // The index is taken modulo the current count, in case fewer tricks are known than the
            // stored index assumes.
            DoTrick(_nextTrick % known);
            _nextTrick = (_nextTrick + 1) % known;

            //turn to meet whoever called it — otherwise it plays a bow to an empty bit of ground behind them
            Vector3 to = interactor.Root.position - transform.position;
            to.y = 0f;
            if (to.sqrMagnitude > 0.01f)
                transform.rotation = Quaternion.LookRotation(to);
        }
    }
}
