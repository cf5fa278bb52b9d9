/*
 * Lets the player take a backpack item into the right hand, sorts it into a behaviour family by
 * its id, builds a small primitive prop for it under the rig's right arm, and gives the use key a
 * different effect for each family. Init must run first, because TakeOut and PutAway use the
 * context and player without null checks. Each frame, Update drops the item if it has left the
 * backpack or the body can no longer hold it, runs the detector scan, and sets the raised-hand
 * flag. LateUpdate runs only while the item is switched on; it aims the lantern beam and moves the
 * lens camera. That camera and its render texture are made on first use and freed in OnDestroy.
 */
using UnityEngine;
using DralaRia.Content;
using DralaRia.Missions.Definitions;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Characters;
using DralaRia.Game.Interaction;
using DralaRia.Game.World;
using DralaRia.Game.Fishing;
using DralaRia.Game.UI;

namespace DralaRia.Game.Player
{
    /// <summary>Tools and trophies become something the child can HOLD and USE, the same idea as
    /// wearing clothes. Anything in the backpack carries: a fish shows off a build of itself; a
    /// camera takes photos; the detector beeps faster as it closes in and needs no reading; a
    /// magnifier reveals hidden detail by being looked *through* (its own second camera shows the
    /// scene close-up).</summary>
    public sealed class HeldTool : MonoBehaviour
    {
        /// <summary>
        /// Fields of view in degrees for the lens camera; the far-seer's narrower angle shows a
        /// tighter, more enlarged view.
        /// </summary>
        private const float MagnifierFieldOfView = 14f;
        private const float FarFieldOfView = 7f;
        /// <summary>
        /// Width and height of the square render texture behind LensView.
        /// </summary>
        private const int LensSize = 512;
        private const float ShowSeconds = 1.6f;        // a fish or trophy raised high
        /// <summary>
        /// Search radius passed to BuriedFind.Nearest, and also the distance at which the signal
        /// ramp reaches zero.
        /// </summary>
        private const float DetectorRange = 22f;       // must sweep close to register
        /// <summary>
        /// Measured on the horizontal plane only, so a find buried deep still counts as in reach
        /// when the player stands above it.
        /// </summary>
        private const float DigReach = 1.7f;           // within this, the find can be dug up

        private GameContext _context;
        private LocalPlayer _local;
        private CharacterRig _rig;
        private PlayerMotor _motor;
        private PlayerHands _hands;
        private PhotoSnapper _snapper;
        private Interactor _interactor;

        private GameObject _prop;                      // the visible thing, parented under the right hand
        private Light _beam;                           // the lantern's spot, when it is one
        private Camera _lens;                          // the magnifier's second camera
        private RenderTexture _lensTexture;
        /// <summary>
        /// Time.time until which the hand stays raised after a show-off or detector use.
        /// </summary>
        private float _showUntil;
        /// <summary>
        /// The next times for the backpack check, the detector scan and the detector tick, each
        /// throttled on its own.
        /// </summary>
        private float _checkAt;
        private float _scanAt;
        private float _beepAt;
        /// <summary>
        /// The nearest find from the last scan; CanDig and Use both read it, so it is cleared
        /// whenever the item changes or is dug.
        /// </summary>
        private BuriedFind _found;

        public PrizeDefinition Held { get; private set; }
        public Family Kind { get; private set; }
        public bool InUse { get; private set; }        // is the thing switched on / out
        /// <summary>
        /// It is 0 with nothing in range, at most 0.95 outside DigReach, and exactly 1 within it.
        /// </summary>
        public float Signal { get; private set; }      // detector strength, for the HUD

        /// <summary>True when the detector is right on top of something and it can be dug up.</summary>
        public bool CanDig => Kind == Family.Detector && _found != null && Signal >= 1f;

        /// <summary>What the magnifier camera sees while it is genuinely being looked through
        /// (null otherwise) — this is the on-screen lens the player watches, not a darken-the-
        /// room effect.</summary>
        public Texture LensView => InUse && (Kind == Family.Magnifier || Kind == Family.Far)
                                          && _lens != null ? _lensTexture : null;

        /// <summary>Why this one behaves the way it does.</summary>
        public enum Family { Plain, Magnifier, Far, Light, Camera, Detector, Fish }

        /// <summary>
        /// Stores the shared services; any of them may be null except the context and local player,
        /// which later calls use without checks.
        /// </summary>
        public void Init(GameContext context, LocalPlayer local, CharacterRig rig,
            PlayerMotor motor, PlayerHands hands, PhotoSnapper snapper, Interactor interactor)
        {
            _context = context;
            _local = local;
            _rig = rig;
            _motor = motor;
            _hands = hands;
            _snapper = snapper;
            _interactor = interactor;
        }

        /// <summary>Classifies a backpack item by its id.</summary>
        public static Family FamilyOf(string id)
        {
            if (string.IsNullOrEmpty(id)) return Family.Plain;
            // The fish prefix is tested before the suffix rules, so a fish id never reaches the
            // tool checks.
            if (id.StartsWith("fish.", System.StringComparison.Ordinal)) return Family.Fish;
            // With no dot, LastIndexOf gives -1, so the whole id is used; "tools.magnifier" gives
            // "magnifier" and "magnifier" stays "magnifier".
            var name = id.Substring(id.LastIndexOf('.') + 1);   // "tools.magnifier" -> "magnifier"
            // The rules run in order and the first match wins, so a name with both "camera" and
            // "lamp" counts as a Camera.
            if (name.Contains("magnifier") || name == "glass_lens") return Family.Magnifier;
            if (name.Contains("binoculars") || name.Contains("spyglass")
                || name.Contains("telescope") || name == "opera_glasses") return Family.Far;
            // A name holding "obscura" skips Camera and drops through to the later rules, landing
            // on Plain unless a light word matches.
            if (name.Contains("camera") && !name.Contains("obscura")) return Family.Camera;
            if (name.Contains("metal_detector")) return Family.Detector;
            if (name.Contains("lantern") || name.Contains("torch") || name.Contains("lamp")
                || name == "flashlight" || name == "spotlight" || name == "bike_lights") return Family.Light;
            return Family.Plain;
        }

        /// <summary>Take it out and put it in a hand. Swapping replaces what was held.</summary>
        public void TakeOut(PrizeDefinition tool)
        {
            if (tool == null) { return; }
            // The old item is put away quietly, so a swap shows only the "out" toast for the new
            // one.
            if (Held != null) { PutAway(false); }
            Held = tool;
            // Kind must be set before BuildProp, which picks its shape by Kind.
            Kind = FamilyOf(tool.Id);
            BuildProp();
            // Tells the hands component a tool is in the right hand; PutAway clears this flag
            // again.
            if (_hands != null) { _hands.ToolInRightHand = true; }
            _context.Sound?.Play("ui.click", transform.position);
            _local.Toasts.Push(_context.Text.Format("toast.tool.out", _context.Text.Get(tool.NameKey)), "hand");
        }

        public void PutAway(bool tell = true)
        {
            if (Held == null) { return; }
            // The name is read while Held is still set, because the toast at the end needs it
            // after Held is cleared.
            var name = _context.Text.Get(Held.NameKey);
            // Switches off the lens and the beam; the lens camera itself is kept and reused the
            // next time something is held.
            StopUsing();
            Held = null;
            _found = null;
            Signal = 0f;
            // Destroying the prop also destroys the beam light parented under it, which is why
            // only the reference is cleared below.
            if (_prop != null) { Destroy(_prop); }
            _prop = null;
            _beam = null;
            if (_hands != null)
            {
                _hands.ToolInRightHand = false;
                _hands.ToolRaised = false;
            }
            if (tell) { _local.Toasts.Push(_context.Text.Format("toast.tool.away", name), "gift"); }
        }

        /// <summary>What Space does to a held thing — a different answer for each kind.</summary>
        public void Use()
        {
            // Use does nothing when nothing is held or when the body state forbids holding, such
            // as while seated or swimming.
            if (Held == null || !CanHold()) { return; }
            switch (Kind)
            {
                case Family.Camera:
                    // A new photo is refused while the snapper is still busy with one.
                    if (_snapper == null || _snapper.Busy) { return; }
                    _snapper.Snap(null, Vector3.zero, 0f, null, null);
                    break;
                case Family.Plain:          // a trophy: wave it
                    // Update keeps the hand raised until this time; at Time.time 10 the item stays
                    // up until 11.6.
                    _showUntil = Time.time + ShowSeconds;
                    break;
                case Family.Fish:           // a fish is shown off with a line about it
                    _showUntil = Time.time + ShowSeconds;
                    var species = FishingDirector.Species(Held.Id);
                    // A fish whose species lookup fails is still raised, just without its fact
                    // toast.
                    if (species != null) { _local.Toasts.Push(_context.Text.Format("toast.fish_show", _context.Text.Get(species.FactKey)), "fish"); }
                    break;
                case Family.Detector:       // raise it; dig when right on top of the find
                    _showUntil = Time.time + ShowSeconds;
                    // Every detector use raises the pole, but a dig happens only when the last
                    // scan put the find within DigReach.
                    if (!CanDig) { break; }
                    _found.Dig();
                    // Clearing the find and signal right away stops a second press from digging
                    // again before the next scan.
                    _found = null;
                    Signal = 0f;
                    break;
                default:                    // magnifier, far-seer, lantern
                    // Toggles the item; for a lantern, LateUpdate turns the beam on while InUse,
                    // and StopUsing turns it off.
                    if (InUse) { StopUsing(); } else { InUse = true; }
                    _context.Sound?.Play("ui.click", transform.position);
                    break;
            }
        }

        private void StopUsing()
        {
            InUse = false;
            if (_lens != null) { _lens.enabled = false; }
            if (_beam != null) { _beam.enabled = false; }
        }

        private bool CanHold()
        {
            // With no motor there is nothing to block holding, so this returns true.
            return _motor == null
                || (!_motor.IsSeated && !_motor.IsSwimming && !_motor.IsHanging && !_motor.IsKnockedOut);
        }

        private void Update()
        {
            if (Held == null) { return; }
            if (Time.time >= _checkAt)
            {
                // The backpack is checked only twice a second, and not at all when there is no
                // backpack, so losing the item is noticed up to half a second late.
                _checkAt = Time.time + 0.5f;
                if (_local.Backpack != null && !_local.Backpack.Has(Held.Id)) { PutAway(false); return; }
            }
            // Unlike a missing backpack item, a blocked body state puts the item away with a
            // toast.
            if (!CanHold()) { PutAway(); return; }
            if (Kind == Family.Detector) { Detect(); }
            // The prop is hidden for as long as the snapper is busy and shown again afterwards.
            if (_prop != null) { _prop.SetActive(_snapper == null || !_snapper.Busy); }
            // Raise it when it is being used or just shown off.
            if (_hands != null) { _hands.ToolRaised = InUse || Time.time < _showUntil; }
        }

        private void LateUpdate()
        {
            // Nothing is aimed while the item is off; the beam was already turned off by
            // StopUsing.
            if (Held == null || !InUse) { return; }
            var view = _interactor != null ? _interactor.View : null;
            // With no interactor view, the player's own facing is used for the beam and the lens.
            var forward = view != null ? view.forward : transform.forward;

            // Only a Light item has a beam, since BuildProp creates one only for that family.
            if (_beam != null)
            {
                _beam.enabled = true;
                // Level-ish and following where the player is looking, so it never silhouettes
                // itself against the arm rotating past.
                _beam.transform.rotation = Quaternion.LookRotation(
                    (Vector3.Lerp(forward, transform.forward, 0.3f).normalized) + Vector3.down * 0.15f);
            }
            // The lens camera is moved after every Update has run, so it follows this frame's
            // view.
            if (Kind == Family.Magnifier || Kind == Family.Far) { Look(view, forward); }
        }

        private void Look(Transform view, Vector3 forward)
        {
            var eye = view != null ? view.GetComponent<Camera>() : null;
            // The camera and texture are made once; settings are copied from the player's camera
            // only at that moment, so if no camera was found then, Unity defaults remain.
            if (_lens == null)
            {
                // The 24 is a 24-bit depth buffer, so the lens view sorts near and far surfaces
                // correctly.
                _lensTexture = new RenderTexture(LensSize, LensSize, 24) { name = "LensView" };
                _lens = new GameObject("LensCamera").AddComponent<Camera>();
                _lens.targetTexture = _lensTexture;
                _lens.nearClipPlane = 0.3f;
                if (eye != null)
                {
                    _lens.cullingMask = eye.cullingMask;
                    _lens.farClipPlane = eye.farClipPlane;
                    _lens.clearFlags = eye.clearFlags;
                    _lens.backgroundColor = eye.backgroundColor;
                }
            }
            _lens.enabled = true;
            // The same camera serves both families; its field of view is reset every frame, so
            // switching items changes the zoom.
            _lens.fieldOfView = Kind == Family.Far ? FarFieldOfView : MagnifierFieldOfView;  // far sees farther
            // Without a head bone, the eye point is taken 1.4 units above the player's origin.
            var head = _rig != null && _rig.HeadCentre != null ? _rig.HeadCentre.position : transform.position + Vector3.up * 1.4f;
            // The lens sits half a unit ahead of the head along the view, pointing the same way.
            _lens.transform.SetPositionAndRotation(head + forward * 0.5f, Quaternion.LookRotation(forward, Vector3.up));
        }

        private void Detect()
        {
            if (Time.time >= _scanAt)
            {
                // The nearest find is searched for again every 0.15 seconds instead of every
                // frame.
                _scanAt = Time.time + 0.15f;
                var here = transform.position;
                _found = BuriedFind.Nearest(here, DetectorRange);
                Signal = 0f;
                if (_found != null)
                {
                    var flat = _found.transform.position - here; flat.y = 0f;   // horizontal gap only
                    var gap = flat.magnitude;
                    // Outside reach the signal falls linearly to 0 at DetectorRange and is scaled
                    // by 0.95 so it never reaches 1; at a gap of 12 it is (1 − 10.3/20.3) × 0.95 ≈
                    // 0.47.
                    Signal = gap <= DigReach ? 1f : Mathf.Clamp01(1f - (gap - DigReach) / (DetectorRange - DigReach)) * 0.95f;
                }
            }
            // No tick with no signal; otherwise the gap between ticks runs from 1.1 s at signal 0
            // to 0.12 s at 1, so a signal of 0.47 ticks about every 0.64 s.
            if (Signal <= 0f || Time.time < _beepAt) { return; }
            // Beeping gets faster as you close in — a genuine answer, no reading needed.
            _beepAt = Time.time + Mathf.Lerp(1.1f, 0.12f, Signal);
            _context.Sound?.Play("ui.tick", transform.position);
        }

        private void OnDestroy()
        {
            // Frees only the lens camera and its texture; the prop is a child of the arm, not of
            // this object.
            if (_lens != null) { Destroy(_lens.gameObject); }
            if (_lensTexture != null) { _lensTexture.Release(); Destroy(_lensTexture); }
        }

        private void BuildProp()
        {
            // BuildProp can be called while a prop is still out, so the old prop is removed and
            // the beam reference cleared before a new one is made.
            if (_prop != null) { Destroy(_prop); }
            _beam = null;
            // Without a right arm no prop is built; Use and Update still work, but nothing is
            // visible.
            if (_rig == null || _rig.RightArm == null) { return; }
            var palette = _context.Palette;
            // The group hangs just below the arm's pivot, so every child offset below is measured
            // from the hand.
            _prop = Shapes.Group("HeldTool", _rig.RightArm, new Vector3(0f, -0.47f, 0.02f), null);
            var root = _prop.transform;
            var dark = palette.Get(GreyboxPalette.Dark, false);
            var wood = palette.Get(GreyboxPalette.Wood, false);

            switch (Kind)
            {
                case Family.Magnifier:
                {
                    Shapes.Visual(PrimitiveType.Cylinder, "Handle", root, new Vector3(0f, -0.04f, 0f),
                        new Vector3(0.05f, 0.08f, 0.05f), wood);
                    var lensPiece = Shapes.Group("Lens", root, new Vector3(0f, -0.2f, 0f),
                        Quaternion.Euler(90f, 0f, 0f)).transform;
                    Shapes.Visual(PrimitiveType.Cylinder, "Rim", lensPiece, Vector3.zero,
                        new Vector3(0.2f, 0.02f, 0.2f), palette.Get(new Color(0.85f, 0.65f, 0.2f), false));
                    Shapes.Visual(PrimitiveType.Cylinder, "Glass", lensPiece, Vector3.zero,
                        new Vector3(0.17f, 0.024f, 0.17f), palette.Get(new Color(0.75f, 0.92f, 1f), true));
                    break;
                }
                case Family.Far:
                {
                    // A telescope/binoculars: two tubes, each with its own lens — looked *through*.
                    foreach (var side in new float[] { -0.055f, 0.055f })
                    {
                        Shapes.Visual(PrimitiveType.Cylinder, "Tube", root, new Vector3(side, -0.02f, 0.06f),
                            new Vector3(0.08f, 0.09f, 0.08f), dark, Quaternion.Euler(90f, 0f, 0f));
                        Shapes.Visual(PrimitiveType.Cylinder, "Glass", root, new Vector3(side, -0.02f, 0.15f),
                            new Vector3(0.06f, 0.005f, 0.06f),
                            palette.Get(new Color(0.45f, 0.65f, 0.95f), true), Quaternion.Euler(90f, 0f, 0f));
                    }
                    break;
                }
                case Family.Light:
                {
                    Shapes.Visual(PrimitiveType.Cylinder, "Body", root, new Vector3(0f, -0.02f, 0.06f),
                        new Vector3(0.07f, 0.1f, 0.07f), palette.Get(new Color(0.85f, 0.3f, 0.2f), false),
                        Quaternion.Euler(90f, 0f, 0f));
                    Shapes.Visual(PrimitiveType.Cylinder, "Bulb", root, new Vector3(0f, -0.02f, 0.17f),
                        new Vector3(0.09f, 0.015f, 0.09f), palette.Get(new Color(1f, 0.93f, 0.6f), true),
                        Quaternion.Euler(90f, 0f, 0f));
                    // The spot light is parented under the prop just in front of the bulb, so it
                    // moves with the hand and goes away with the prop.
                    _beam = new GameObject("Beam").AddComponent<Light>();
                    _beam.transform.SetParent(root, false);
                    _beam.transform.localPosition = new Vector3(0f, -0.02f, 0.2f);
                    _beam.type = LightType.Spot;
                    _beam.spotAngle = 55f;
                    _beam.range = 16f;
                    _beam.intensity = 3f;
                    _beam.color = new Color(1f, 0.95f, 0.8f);
                    _beam.shadows = LightShadows.None;
                    // It starts switched off; only a use press turns it on, through InUse.
                    _beam.enabled = false;
                    break;
                }
                case Family.Camera:
                {
                    Shapes.Visual(PrimitiveType.Cube, "Body", root, new Vector3(0f, -0.03f, 0.04f),
                        new Vector3(0.18f, 0.11f, 0.07f), palette.Get(new Color(0.2f, 0.21f, 0.25f), false));
                    Shapes.Visual(PrimitiveType.Cylinder, "Lens", root, new Vector3(0f, -0.03f, 0.09f),
                        new Vector3(0.07f, 0.03f, 0.07f), palette.Get(new Color(0.08f, 0.08f, 0.1f), false),
                        Quaternion.Euler(90f, 0f, 0f));
                    break;
                }
                case Family.Fish:
                {
                    var species = FishingDirector.Species(Held.Id);
                    if (species != null)
                    {
                        // The species model is built at scale 0.6 inside the prop; if the species
                        // lookup fails, the prop stays an empty group.
                        var model = FishingDirector.BuildModel(palette, species, root, 0.6f);
                        model.localPosition = new Vector3(0f, -0.1f, 0.12f);
                        model.localRotation = Quaternion.Euler(0f, 0f, 90f); // carried like a fish, nose out
                    }
                    break;
                }
                case Family.Detector:
                {
                    // A long pole with a round head hanging off the end.
                    Shapes.Visual(PrimitiveType.Cylinder, "Pole", root, new Vector3(0f, -0.3f, 0.32f),
                        new Vector3(0.035f, 0.42f, 0.035f), dark, Quaternion.Euler(55f, 0f, 0f));
                    Shapes.Visual(PrimitiveType.Cube, "Box", root, new Vector3(0f, -0.02f, 0.08f),
                        new Vector3(0.09f, 0.08f, 0.14f), palette.Get(new Color(1f, 0.75f, 0.2f), false));
                    Shapes.Visual(PrimitiveType.Cylinder, "Coil", root, new Vector3(0f, -0.55f, 0.66f),
                        new Vector3(0.3f, 0.015f, 0.3f), palette.Get(new Color(0.2f, 0.55f, 0.95f), false),
                        Quaternion.Euler(-35f, 0f, 0f));
                    break;
                }
                default:
                {
                    // A trophy or gift: held up so it can be looked at.
                    Shapes.Visual(PrimitiveType.Cube, "Thing", root, new Vector3(0f, -0.06f, 0.03f),
                        new Vector3(0.14f, 0.16f, 0.1f), palette.Get(new Color(0.3f, 0.78f, 0.62f), false));
                    Shapes.Visual(PrimitiveType.Cube, "Band", root, new Vector3(0f, -0.06f, 0.03f),
                        new Vector3(0.15f, 0.03f, 0.11f), palette.Get(new Color(1f, 0.82f, 0.25f), false));
                    break;
                }
            }
            // Every part of the prop, fish models included, is set not to cast shadows.
            foreach (var rend in _prop.GetComponentsInChildren<Renderer>()) { rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; }
            // Matches the new beam to the current on or off state.
            if (_beam != null) { _beam.enabled = InUse; }
        }
    }
}
