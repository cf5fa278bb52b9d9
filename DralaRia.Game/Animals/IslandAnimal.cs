/*
 * Places a catalog animal's model under this object and moves it every frame in one of several
 * motion styles, turning its wings where the model has them. It also serves as an interactable
 * that photographs the animal. Init must run first: until a model is placed, Update does nothing
 * and CanInteract is false. Wander motion is handed to an AreaWanderer, and Update has no case for
 * it. Interact goes through the interactor's PhotoSnapper when one exists, and only the snapper's
 * completion callback records the animal in the book and sends the toasts.
 */
using System;
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Characters;
using DralaRia.Game.Interaction;
using DralaRia.Game.Player;
using DralaRia.Game.Story;
using DralaRia.Game.World;
using DralaRia.Progression.Animals;
using UnityEngine;

namespace DralaRia.Game.Animals
{
    /// <summary>
    /// An animal of the greybox world: a model placed by the Content module's catalog.
    /// It roams on the ground, soars, flutters, swims or leaps; and always the same
    /// work -- photograph it with the camera to put it in the Creature Book.
    /// </summary>
    public sealed class IslandAnimal : MonoBehaviour, IInteractable
    {
        private GameContext _context;
        private WildAnimal _data;
        private AnimalCatalog _catalog;
        private AnimalBook _book;
        private AnimalMotion _motion;
        private Transform _model, _wingL, _wingR;
        private Vector3 _centre;
        private float _radius, _speed;
        /// <summary>
        /// _leap is the progress of the current leap from 0 to 1; a value of 1 means the animal is
        /// resting in the water.
        /// </summary>
        private float _angle, _seed, _leap = 1f;
        private Vector3 _flutterTarget;
        private float _leapAt;
        private Vector3 _photoCentre;
        /// <summary>
        /// Stays at 1 when the model has no renderers to measure.
        /// </summary>
        private float _photoSize = 1f;

        /// <param name="centre">Where it stays, or the middle of its roaming.</param>
        public void Init(GameContext context, WildAnimal data, AnimalCatalog catalog, AnimalMotion motion,
            Vector3 centre, float radius, float speed, float photoReach)
        {
            _context = context;
            _data = data;
            _catalog = catalog;
            _book = context.Story.Progress.Album;
            _motion = motion;
            _centre = centre;
            _radius = radius;
            _speed = speed;
            // A random time offset and start angle keep several animals of the same kind from
            // moving in step.
            _seed = UnityEngine.Random.value * 100f;
            _angle = UnityEngine.Random.value * Mathf.PI * 2f;
            _flutterTarget = centre;

            var model = Shapes.Group("Model", transform, Vector3.zero).transform;
            var placed = ModelKit.Place(data.Model, model, context.Palette);
            // On failure _model stays null, and the trigger collider is never added.
            if (placed == null) return;

            model.localScale = Vector3.one * data.Scale;
            _model = model;
            // Hub returns null for a missing part, and Flap skips null wings.
            _wingL = Hub(placed.Part("WingL"), model);
            _wingR = Hub(placed.Part("WingR"), model);

            // The photograph frames the animal whole, not its belly or its tail.
            var renderers = model.GetComponentsInChildren<Renderer>();
            if (renderers.Length > 0)
            {
                // The bounds are measured in world space. The centre is stored local to this
                // transform so it follows the animal as it moves, and the size is the box's
                // diagonal length.
                var bounds = renderers[0].bounds;
                foreach (var r in renderers) bounds.Encapsulate(r.bounds);
                _photoCentre = transform.InverseTransformPoint(bounds.center);
                _photoSize = bounds.size.magnitude;
            }

            // A trigger sphere of radius photoReach marks how close the player must be. The
            // kinematic Rigidbody lets the trigger take part in contacts without physics moving
            // the animal.
            var photo = gameObject.AddComponent<SphereCollider>();
            photo.isTrigger = true;
            photo.radius = photoReach;
            if (!TryGetComponent<Rigidbody>(out var body)) body = gameObject.AddComponent<Rigidbody>();
            body.isKinematic = true;

            if (motion == AnimalMotion.Wander)
                gameObject.AddComponent<AreaWanderer>().Init(null, centre, new Vector2(radius, radius), 0f, speed, model, 0.08f);
            // The first leap comes 3 to 8 seconds after Init.
            _leapAt = Time.time + UnityEngine.Random.Range(3f, 8f);
        }

        /// <summary>
        /// Puts a hub between the part and its parent, at the part's position, so that
        /// turning the hub swings the part, such as a wing, about that point.
        /// </summary>
        private static Transform Hub(Transform part, Transform parent)
        {
            if (part == null) return null;
            var hub = new GameObject(part.name + "Hub").transform;
            hub.SetParent(parent, false);
            // The hub is moved to the part's world position before taking the part, so the hub's
            // pivot is where the part sits.
            hub.position = part.position;
            ModelKit.Adopt(part, hub);
            return hub;
        }

        private void Update()
        {
            if (_model == null || _context == null) return;
            var t = Time.time + _seed;

            switch (_motion)
            {
                case AnimalMotion.Soar:
                    Round(Time.deltaTime);
                    // Height bobs ±1.2 around the centre's height, with a period of about 15.7
                    // seconds.
                    transform.position = new Vector3(transform.position.x, _centre.y + Mathf.Sin(t * 0.4f) * 1.2f, transform.position.z);
                    _model.localRotation = Quaternion.Euler(0, 0, 18);
                    // In each 6-second cycle the wings beat ±40 degrees for the first 1.5 seconds,
                    // then hold a glide of 8 degrees.
                    Flap(Mathf.Repeat(t, 6f) < 1.5f ? Mathf.Sin(t * 9f) * 40f : 8f);
                    break;

                case AnimalMotion.Flutter:
                {
                    // Hops between points around the centre instead of drifting on a ring.
                    var to = _flutterTarget - transform.position;
                    // Within 0.3 of the target, a new one is picked inside a square of ±radius
                    // horizontally, and from 0.5 below to 0.8 above the centre.
                    if (to.magnitude < 0.3f)
                        _flutterTarget = _centre + new Vector3(UnityEngine.Random.Range(-_radius, _radius), UnityEngine.Random.Range(-0.5f, 0.8f), UnityEngine.Random.Range(-_radius, _radius));
                    // The step is capped at the remaining distance, so the animal never overshoots
                    // its target.
                    transform.position += to.normalized * Mathf.Min(to.magnitude, _speed * Time.deltaTime) + Vector3.up * Mathf.Sin(t * 7f) * 0.004f;
                    if (to.sqrMagnitude > 0.01f)
                        transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(new Vector3(to.x, 0, to.z).normalized + Vector3.forward * 0.001f), 4f * Time.deltaTime);
                    Flap(Mathf.Sin(t * 22f) * 60f);
                    break;
                }

                case AnimalMotion.Swim:
                    Round(Time.deltaTime);
                    transform.position = new Vector3(transform.position.x, _centre.y + Mathf.Sin(t * 1.1f) * 0.05f, transform.position.z);
                    _model.localRotation = Quaternion.Euler(Mathf.Sin(t * 1.3f) * 3f, 0, Mathf.Sin(t * 0.9f) * 4f);
                    break;

                case AnimalMotion.Leap:
                    Round(Time.deltaTime);
                    // A leap starts only when resting and once the scheduled time has passed.
                    if (_leap >= 1f && Time.time > _leapAt)
                    {
                        _leap = 0f;
                        _context.Sound?.Play("player.splash", transform.position, 0.7f, 1f);
                    }
                    var y = _centre.y - 0.25f + Mathf.Sin(t * 1.4f) * 0.08f;
                    var roll = 0f;
                    if (_leap < 1f)
                    {
                        // Each leap lasts 1.4 seconds.
                        _leap = Mathf.Min(1f, _leap + Time.deltaTime / 1.4f);
                        // The parabola 7.2·l·(1−l) peaks at 1.8 when l = 0.5. The +0.25 cancels
                        // the resting depth, so at mid-leap y is the centre's height + 1.8 plus
                        // the small bob.
                        y += 7.2f * _leap * (1f - _leap) + 0.25f;
                        roll = Mathf.Lerp(-35f, 35f, _leap);
                        // On landing, the next leap is scheduled 4 to 9 seconds later and a louder
                        // splash plays.
                        if (_leap >= 1f) { _leapAt = Time.time + UnityEngine.Random.Range(4f, 9f); _context.Sound?.Play("player.splash", transform.position, 0.9f, 1f); }
                    }
                    transform.position = new Vector3(transform.position.x, y, transform.position.z);
                    _model.localRotation = Quaternion.Euler(roll, 0, 0);
                    break;
            }
        }

        /// <summary>One step around the centre, keeping the height.</summary>
        private void Round(float dt)
        {
            // Angular speed is the linear speed divided by the radius, with the radius floored at
            // 0.5. Speed 2 on radius 4 gives 0.5 rad/s, and a tiny radius cannot spin faster than
            // speed / 0.5.
            _angle += _speed / Mathf.Max(0.5f, _radius) * dt;
            var offset = new Vector3(Mathf.Cos(_angle), 0, Mathf.Sin(_angle)) * _radius;
            // The tangent of the circle, so the animal faces its direction of travel as the angle
            // grows.
            var heading = new Vector3(-Mathf.Sin(_angle), 0, Mathf.Cos(_angle));
            transform.position = new Vector3(_centre.x + offset.x, transform.position.y, _centre.z + offset.z);
            transform.rotation = Quaternion.LookRotation(heading);
        }

        private void Flap(float degrees)
        {
            // Opposite signs make the two wings mirror each other.
            if (_wingL != null) _wingL.localRotation = Quaternion.Euler(0, 0, -degrees);
            if (_wingR != null) _wingR.localRotation = Quaternion.Euler(0, 0, degrees);
        }

        /// <summary>
        /// Null until Init has run.
        /// </summary>
        public string InteractableId => _data?.Id;
        public string Verb => "interact";
        public Vector3 InteractionPoint => transform.position;
        public bool CanInteract(Interactor interactor) => _model != null;

        public InteractionPrompt GetPrompt(Interactor interactor)
            => new("prompt.photo", _data.NameKey, true, null);

        public void Interact(Interactor interactor)
        {
            var snapper = interactor.GetComponent<PhotoSnapper>();
            // Without a snapper, the sound plays and the animal is recorded at once.
            if (snapper == null) { _context.Sound?.Play("world.camera", interactor.transform.position, 1f, 1f); Photographed(interactor); return; }
            // Presses are ignored while the snapper is still taking a photo.
            if (snapper.Busy) return;
            snapper.Snap(transform, _photoCentre, _photoSize, PhotoStore.AnimalKey(_data.Id), () => Photographed(interactor));
        }

        /// <summary>The photo is saved; only now does the Creature Book learn of it.</summary>
        private void Photographed(Interactor interactor)
        {
            // With no interactor, nothing is recorded.
            if (interactor == null) return;
            var text = _context.Text;
            var name = text.Get(_data.NameKey);
            // When fresh is false, only the photographer gets a "photographed again" toast with
            // the current count.
            var fresh = _book.Photograph(_data.Id);
            var have = 0;
            // The count is taken again over the catalog each time, so book entries for animals not
            // in the catalog are not counted.
            foreach (var a in _catalog.Animals) if (_book.Has(a.Id)) have++;
            var total = _catalog.Animals.Count;

            if (!fresh)
            {
                interactor.Player.Toasts.Push(text.Format("toast.photo_again", name, have.ToString(), total.ToString()), "camera");
                return;
            }

            _context.Sound?.Play2D("ui.discover", 1f, 1f);
            _context.Players.ToastAll(text.Format("toast.photo_new", name, text.Get(_data.FactKey)), "camera");
            // When every catalog animal is in the book, everyone gets the "all" toast with a
            // trophy icon instead of the count.
            _context.Players.ToastAll(have == total ? text.Get("toast.photo_all") : text.Format("toast.photo_count", have.ToString(), total.ToString()), have == total ? "trophy" : "camera");
        }
    }
}
