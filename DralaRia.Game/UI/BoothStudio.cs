/*
 * Shows a live preview of the local player's character in a private studio while the wardrobe menu
 * is open, and renders still thumbnails of items on request. BoothStudio builds its studio far
 * below the world once, then swaps the world camera's culling mask to nothing and draws its own
 * camera on top, framing a spinning turntable inside the menu's model rectangle. Each frame it
 * re-layers renderers, reacts to spin input and outfit changes, and re-measures the model.
 * CollectionPictures queues picture requests and renders one per frame into a cached texture.
 */
using System.Collections.Generic;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Characters;
using DralaRia.Game.Player;
using DralaRia.Game.Vehicles;
using DralaRia.Game.World;
using UnityEngine;
using UnityEngine.Rendering;

namespace DralaRia.Game.UI
{
    /// <summary>
    /// Late execution order lets the preview read menu state and model changes after most other
    /// scripts have updated that frame.
    /// </summary>
    [DefaultExecutionOrder(1000)]
    public sealed class BoothStudio : MonoBehaviour
    {
        /// <summary>
        /// Only the studio camera and lights use this layer; every renderer under the root is
        /// forced onto it.
        /// </summary>
        public const int StudioLayer = 28;
        private static readonly Color Backdrop = new Color(0.55f, 0.76f, 0.97f);
        private static readonly Color Spotlight = new Color(1f, 0.95f, 0.78f);
        private const float FieldOfView = 30f;
        private const float TurnSpeed = 36f;

        private GameContext _context;
        private LocalPlayer _player;
        private Camera _world;
        private KawaiiAvatar _playerKawaii;
        private KawaiiAvatar _kawaii;
        private float _cheerUntil;
        private Light _key;
        private Light _fill;

        private Camera _camera;
        private Transform _root;
        private Transform _turntable;
        private Transform _model;
        private Transform _disc;
        private FaceAnimator _face;
        private int _savedMask;
        private bool _showing;

        private float _yaw;
        private float _handUntil;
        private float _frontUntil;
        /// <summary>
        /// Starts far in the past so no hop plays before the first Show.
        /// </summary>
        private float _hopAt = -10f;
        /// <summary>
        /// Last seen value of the menu's change counter; a difference means the outfit changed.
        /// </summary>
        private int _seenChanges;

        /// <summary>
        /// Set after each measurement triggered by Show or an outfit change, so the next Animate
        /// measures once more and picks up renderer changes made after the first pass.
        /// </summary>
        private bool _remeasure;
        private Vector3 _centre;
        private float _height;
        private float _radius;

        public void Init(GameContext context, LocalPlayer player, Camera world, KawaiiAvatar kawaii = null)
        {
            _context = context;
            _player = player;
            _world = world;
            _playerKawaii = kawaii;
        }

        private void LateUpdate()
        {
            var menu = _player != null ? _player.WardrobeMenu : null;
            // The preview only shows while the wardrobe is open and the world camera is active,
            // because it borrows that camera's rect and depth.
            bool want = menu != null && menu.IsOpen && _world != null && _world.enabled;
            if (want != _showing)
            {
                if (want) Show(); else Hide();
            }
            if (!_showing) return;

            Animate(menu);
            Frame(menu.ModelView);
        }

        private void Show()
        {
            if (_root == null) Build();
            if (_root == null) return;

            _showing = true;
            _root.gameObject.SetActive(true);
            _yaw = 0f;
            _handUntil = 0f;
            _frontUntil = 0f;
            // Syncs the counter so opening the menu is not treated as an outfit change.
            _seenChanges = _player.WardrobeMenu.Changes;

            Measure();
            _remeasure = true;

            _savedMask = _world.cullingMask;
            // The world camera draws nothing while the studio camera, placed above it by depth,
            // covers the same viewport; Hide restores the saved mask.
            _world.cullingMask = 0;

            _camera.enabled = true;

            if (_face != null) _face.Express("happy", 1.2f);
            _hopAt = Time.unscaledTime;
            Cheer(1.2f);
        }

        private void Hide()
        {
            _showing = false;
            if (_camera != null) _camera.enabled = false;
            if (_root != null) _root.gameObject.SetActive(false);
            if (_world != null) _world.cullingMask = _savedMask;
        }

        private void OnDisable()
        {
            if (_showing) Hide();
        }

        private void OnDestroy()
        {
            // Restores the world camera even when teardown skips OnDisable's Hide.
            if (_showing && _world != null) _world.cullingMask = _savedMask;
            // The root is created without a parent, so it is not destroyed with this component and
            // must be removed explicitly.
            if (_root != null) Object.Destroy(_root.gameObject);
        }

        private void Build()
        {
            // Without a context there is no palette or story progress, so nothing is built and
            // Show returns early on the null root.
            if (_context == null) return;

            GreyboxPalette palette = _context.Palette;
            int slot = _player.Index;

            _root = new GameObject("BoothStudio" + (slot + 1)).transform;
            // Each player slot gets its own studio 40 units apart on x, far below the level, so
            // split-screen previews never overlap.
            _root.position = new Vector3(slot * 40f, -2600f, 0f);

            _turntable = Shapes.Group("Turntable", _root).transform;
            Shapes.Visual(PrimitiveType.Cylinder, "Stand", _turntable,
                new Vector3(0f, -0.09f, 0f), new Vector3(1.25f, 0.09f, 1.25f),
                palette.Get(new Color(0.9f, 0.15f, 0.15f)));
            Shapes.Visual(PrimitiveType.Cylinder, "StandTop", _turntable,
                new Vector3(0f, -0.005f, 0f), new Vector3(1.05f, 0.01f, 1.05f),
                palette.Get(new Color(1f, 0.93f, 0.85f)));

            _model = Shapes.Group("Model", _turntable).transform;

            // Clamped so slots beyond the shirt table reuse its last colour.
            Color shirt = PlayerFactory.Shirts[Mathf.Clamp(slot, 0, PlayerFactory.Shirts.Length - 1)];
            var rig = CharacterBody.Build(_model, new CharacterColors
            {
                Shirt = shirt,
                Skin = PlayerFactory.Skin,
                Trousers = PlayerFactory.Trousers,
            }, palette);

            _model.gameObject.AddComponent<PlayerOutfit>().Init(
                _context.Story.Progress.Wardrobe, _context.Story.Progress.Looks, slot, palette, rig);

            _face = _model.gameObject.AddComponent<FaceAnimator>();
            _face.Init(rig.Face, rig.HeadRadius, palette);

            // The avatar is only added when the feature is on and the in-world player has one; the
            // lambda captures the local copy of that player for the boy check.
            if (KawaiiAvatar.Enabled && _playerKawaii != null)
            {
                _kawaii = _model.gameObject.AddComponent<KawaiiAvatar>();
                _kawaii.UnscaledTime = true;
                _kawaii.FollowLook(_context.Story.Progress.Looks, slot);
                var player = _playerKawaii;
                _kawaii.Init(rig, new StillMotion(), null, null, () => player != null && player.IsBoy);
                // If the avatar disabled itself during Init, the reference is dropped and the
                // plain face path is used.
                if (!_kawaii.enabled) _kawaii = null;
            }

            _disc = Shapes.Visual(PrimitiveType.Cylinder, "Spotlight", _root,
                new Vector3(0f, 1f, -3f), new Vector3(4.2f, 0.01f, 4.2f),
                palette.Get(Spotlight), Quaternion.Euler(90f, 0f, 0f)).transform;

            Light key = _key = new GameObject("Key").AddComponent<Light>();
            key.transform.SetParent(_root, false);
            key.type = LightType.Directional;
            key.transform.rotation = Quaternion.LookRotation(new Vector3(0.45f, -0.55f, -0.7f));
            key.intensity = 0.9f;
            key.shadows = LightShadows.None;
            key.cullingMask = 1 << StudioLayer;

            Light fill = _fill = new GameObject("Fill").AddComponent<Light>();
            fill.transform.SetParent(_root, false);
            fill.transform.localPosition = new Vector3(-1.8f, 1.4f, 2.4f);
            fill.type = LightType.Point;
            fill.range = 9f;
            fill.intensity = 3f;
            fill.shadows = LightShadows.None;
            fill.cullingMask = 1 << StudioLayer;

            var camObj = new GameObject("BoothCamera");
            camObj.transform.SetParent(_root, false);
            _camera = camObj.AddComponent<Camera>();
            _camera.enabled = false;
            _camera.clearFlags = CameraClearFlags.SolidColor;
            _camera.backgroundColor = Backdrop;
            _camera.cullingMask = 1 << StudioLayer;
            _camera.fieldOfView = FieldOfView;
            _camera.nearClipPlane = 0.1f;
            _camera.farClipPlane = 60f;
            RenderStyle.ConfigureCamera(_camera);

            Layer();
        }

        private void Layer()
        {
            // Includes inactive children so pieces that get enabled later are already on the
            // studio layer.
            foreach (Renderer r in _root.GetComponentsInChildren<Renderer>(true))
            {
                if (r.gameObject.layer != StudioLayer) r.gameObject.layer = StudioLayer;
                r.shadowCastingMode = ShadowCastingMode.Off;
                r.receiveShadows = false;
            }
        }

        /// <summary>
        /// Finds the model's vertical extent and horizontal reach relative to the root, which Frame
        /// uses to pick a camera distance.
        /// </summary>
        private void Measure()
        {
            Layer();

            // Bounds are taken with the turntable unrotated so the result does not depend on the
            // current spin.
            Quaternion held = _turntable.localRotation;
            _turntable.localRotation = Quaternion.identity;

            // Defaults: floor 0.18 below the root and a 1.6 tall model give a height of 1.7 plus
            // 0.1 margin when no renderer reaches higher.
            float floor = _root.position.y - 0.18f;
            float top = floor + 1.6f;
            float ring = 0.8f;
            if (_kawaii != null) top = _root.position.y + 1.7f;

            foreach (Renderer r in _model.GetComponentsInChildren<Renderer>())
            {
                if (!r.enabled) continue;
                // Skinned renderers are left out of the measurement.
                if (r is SkinnedMeshRenderer) continue;
                Bounds b = r.bounds;
                top = Mathf.Max(top, b.max.y);
                var outward = new Vector2(
                    Mathf.Max(Mathf.Abs(b.min.x - _root.position.x), Mathf.Abs(b.max.x - _root.position.x)),
                    Mathf.Max(Mathf.Abs(b.min.z - _root.position.z), Mathf.Abs(b.max.z - _root.position.z)));
                // Reach is the planar distance from the root to the farthest corner of the bounds,
                // so the model fits at any yaw.
                ring = Mathf.Max(ring, outward.magnitude);
            }

            _turntable.localRotation = held;

            _height = (top - floor) + 0.1f;
            // Reach is at least 0.8 and capped at 1.2, so wide accessories cannot push the camera
            // far back.
            _radius = Mathf.Min(ring, 1.2f);
            _centre = new Vector3(_root.position.x, (floor + top) / 2f, _root.position.z);
        }

        private void Animate(WardrobeMenu menu)
        {
            // Re-applied every frame because outfit pieces can be added under the model at any
            // time.
            Layer();
            // Studio lights are on only when no working avatar is present.
            bool realFace = _kawaii == null || !_kawaii.enabled;
            if (_key != null && _key.enabled != realFace) _key.enabled = realFace;
            if (_fill != null && _fill.enabled != realFace) _fill.enabled = realFace;

            float now = Time.unscaledTime;
            float dt = Time.unscaledDeltaTime;

            float spin = menu.TakeSpin();
            // Manual spin pauses auto-rotation for 2.5 seconds and cancels any turn to the front.
            if (Mathf.Abs(spin) > 0.01f)
            {
                _yaw += spin;
                _handUntil = now + 2.5f;
                _frontUntil = 0f;
            }

            // An outfit change makes the model hop, smile, cheer and turn to show the item for 1.8
            // seconds.
            if (menu.Changes != _seenChanges)
            {
                _seenChanges = menu.Changes;
                _hopAt = now;
                _frontUntil = now + 1.8f;
                if (_face != null) _face.Express("happy", 0.9f);
                Cheer(1.1f);

                Measure();
                _remeasure = true;
            }
            else if (_remeasure)
            {
                _remeasure = false;
                Measure();
            }

            if (now < _frontUntil)
            {
                float face = 0f;
                IReadOnlyList<WardrobeMenu.Row> rows = menu.Rows;
                // When the selected row is the backpack, the model turns to 180 degrees so its
                // back faces the camera; otherwise it faces 0.
                if (menu.Selected >= 0 && menu.Selected < rows.Count && rows[menu.Selected].Id == "backpack") face = 180f;
                _yaw = Mathf.MoveTowardsAngle(_yaw, face, 220f * dt);
            }
            else if (now >= _handUntil)
            {
                // Auto-rotation at 36 degrees per second, one full turn every 10 seconds.
                _yaw += TurnSpeed * dt;
            }

            // Clears the cheer gesture once the time set by Cheer has passed.
            if (_kawaii != null && _kawaii.Gesture != null && now >= _cheerUntil)
                _kawaii.Gesture = null;

            _yaw = Mathf.Repeat(_yaw, 360f);
            _turntable.localRotation = Quaternion.Euler(0f, _yaw, 0f);

            float t = now - _hopAt;
            // A half-sine arc: 0.35 seconds long, peaking at 0.12 units at 0.175 seconds.
            float hop = t < 0.35f ? Mathf.Sin(t / 0.35f * Mathf.PI) * 0.12f : 0f;
            float pulse = 1f + Mathf.Sin(now * 2.2f) * 0.012f;
            _model.localPosition = new Vector3(0f, hop, 0f);
            // Height oscillates by 1.2 percent while x and z shrink by the square root, keeping
            // the product of the three scales at 1 so volume appears constant.
            _model.localScale = new Vector3(1f / Mathf.Sqrt(pulse), pulse, 1f / Mathf.Sqrt(pulse));
        }

        private void Cheer(float seconds)
        {
            if (_kawaii == null) return;
            _kawaii.Gesture = "Cheer";
            _cheerUntil = Time.unscaledTime + seconds;
        }

        /// <summary>
        /// Reports a body standing still on the ground; its events accept and ignore subscribers.
        /// </summary>
        private sealed class StillMotion : IBodyMotion
        {
            public Vector3 Velocity => Vector3.zero;
            public bool IsGrounded => true;
            public bool IsCrouching => false;
            public bool IsPushing => false;
            public bool IsHanging => false;
            public bool IsSwimming => false;
            public bool IsKnockedOut => false;
            public SeatPose Pose => SeatPose.None;
            public event System.Action Jumped { add { } remove { } }
            public event System.Action<float> Landed { add { } remove { } }
        }

        /// <summary>
        /// Places the studio camera so the measured model fills the menu's model rectangle, given
        /// in viewport fractions with y counted from the top.
        /// </summary>
        private void Frame(Rect area)
        {
            _camera.rect = _world.rect;
            _camera.depth = _world.depth + 5f;

            // Guards against zero-sized areas that would divide by zero below.
            area.width = Mathf.Max(0.05f, area.width);
            area.height = Mathf.Max(0.05f, area.height);

            float half = FieldOfView * 0.5f * Mathf.Deg2Rad;
            float tan = Mathf.Tan(half);
            float aspect = Mathf.Max(0.1f, _camera.aspect);

            // Distance at which 1.2 times the height fills the area's share of the vertical view;
            // e.g. height 1.8, area height 0.6 and tan 15 degrees of about 0.268 give 2.16 / 0.32
            // = about 6.7.
            float needBack = _height * 1.2f / (2f * tan * area.height);
            // The same test across, using twice the reach and the camera aspect; the larger of the
            // two wins, clamped to 2.5 to 40.
            float needSide = _radius * 2f * 1.2f / (2f * tan * aspect * area.width);
            float distance = Mathf.Clamp(Mathf.Max(needBack, needSide), 2.5f, 40f);

            // Half the visible height and width of the view at the model's distance.
            float vert = distance * tan;
            float horiz = vert * aspect;

            float cx = area.x + area.width / 2f;
            // Flips the area centre to bottom-up viewport coordinates.
            float cy = 1f - (area.y + area.height / 2f);

            // The camera sits on the +z side looking back toward the model.
            Quaternion rot = Quaternion.LookRotation(Vector3.back, Vector3.up);
            // The camera is shifted opposite the area's offset from the viewport centre so the
            // model lands in the area's middle; e.g. cx 0.7 shifts by 0.4 times the half width.
            Vector3 centre = _centre + Vector3.forward * distance
                           - rot * Vector3.right * ((cx - 0.5f) * 2f * horiz)
                           - Vector3.up * ((cy - 0.5f) * 2f * vert);

            _camera.transform.SetPositionAndRotation(centre, rot);

            // The backdrop disc stays 3 units behind the model and grows with it, never below 3.2.
            _disc.position = _centre + new Vector3(0f, 0f, -3f);
            float disc = Mathf.Max(3.2f, _height * 1.6f);
            _disc.localScale = new Vector3(disc, 0.01f, disc);
        }
    }

    /// <summary>
    /// Renders item and look pictures to 256 square textures on demand, building each subject on a
    /// hidden stage at layer 29, photographing it and removing it.
    /// </summary>
    public sealed class CollectionPictures : MonoBehaviour
    {
        public const string LookPrefix = "look:";
        private const int Size = 256;
        private const int StudioLayer = 29;
        private static readonly Vector3 StudioAt = new Vector3(0f, -3000f, 0f);
        private static readonly Color Backdrop = new Color(0.86f, 0.92f, 0.98f);

        /// <summary>
        /// Finished pictures and keys that failed to build are kept for the component's lifetime,
        /// so each key is attempted once.
        /// </summary>
        private readonly Dictionary<string, Texture2D> _done = new Dictionary<string, Texture2D>();
        private readonly HashSet<string> _failed = new HashSet<string>();
        private readonly List<(string key, string picture, string tint)> _queue =
            new List<(string, string, string)>();

        private GreyboxPalette _palette;
        private Camera _camera;
        private Transform _stage;

        public void Init(GreyboxPalette palette)
        {
            _palette = palette;
            transform.position = StudioAt;

            _stage = new GameObject("Stage").transform;
            _stage.SetParent(transform, false);

            var cam = new GameObject("StudioCamera");
            cam.transform.SetParent(transform, false);
            _camera = cam.AddComponent<Camera>();
            _camera.enabled = false;
            _camera.clearFlags = CameraClearFlags.SolidColor;
            _camera.backgroundColor = Backdrop;
            _camera.cullingMask = 1 << StudioLayer;
            _camera.fieldOfView = 30f;
            _camera.nearClipPlane = 0.05f;
            _camera.farClipPlane = 100f;

            Lamp("Key", new Vector3(-3f, 4f, 4f), 2.2f);
            Lamp("Fill", new Vector3(4f, 1.5f, 3f), 1.1f);
        }

        private void Lamp(string name, Vector3 at, float intensity)
        {
            var l = new GameObject(name).AddComponent<Light>();
            l.transform.SetParent(transform, false);
            l.transform.localPosition = at;
            l.type = LightType.Point;
            l.range = 40f;
            l.intensity = intensity;
            l.shadows = LightShadows.None;
            l.cullingMask = 1 << StudioLayer;
        }

        /// <summary>
        /// Returns the cached texture or null; a null means the picture is queued, pending or
        /// failed, and callers ask again on later frames. The key combines picture and tint, so one
        /// model in two tints gives two textures.
        /// </summary>
        public Texture2D Get(string picture, string tint)
        {
            if (string.IsNullOrEmpty(picture) || _camera == null) return null;

            string key = picture + "|" + tint;
            if (_done.TryGetValue(key, out Texture2D texture)) return texture;
            if (_failed.Contains(key)) return null;

            // Requests already queued are not added twice.
            foreach ((string k, _, _) in _queue) if (k == key) return null;
            _queue.Add((key, picture, tint));
            return null;
        }

        /// <summary>
        /// Renders at most one queued picture per frame to spread the cost.
        /// </summary>
        private void LateUpdate()
        {
            if (_queue.Count == 0) return;

            (string key, string picture, string tint) = _queue[0];
            _queue.RemoveAt(0);

            Texture2D made = Make(picture, tint);
            if (made != null) _done[key] = made;
            else _failed.Add(key);
        }

        private Texture2D Make(string picture, string tint)
        {
            var holder = new GameObject("Subject").transform;
            holder.SetParent(_stage, false);

            try
            {
                // The holder is destroyed in the finally block on every path, including failures
                // and exceptions.
                if (!Build(picture, tint, holder)) return null;

                Renderer[] parts = holder.GetComponentsInChildren<Renderer>();
                if (parts.Length == 0) return null;

                Bounds all = parts[0].bounds;
                foreach (Renderer r in parts)
                {
                    r.gameObject.layer = StudioLayer;
                    r.shadowCastingMode = ShadowCastingMode.Off;
                    all.Encapsulate(r.bounds);
                }

                // Reach is the radius of a sphere around the combined bounds, at least 0.05.
                float reach = Mathf.Max(0.05f, all.extents.magnitude);
                // Distance at which that sphere fits the half field of view, plus 5 percent; reach
                // 1 at 30 degrees gives 1 / 0.259 * 1.05 = about 4.06.
                float distance = reach / Mathf.Sin(_camera.fieldOfView * 0.5f * Mathf.Deg2Rad) * 1.05f;

                // A fixed tilted direction so every picture shares the same three-quarter viewing
                // angle.
                Vector3 from = Quaternion.Euler(-18f, -35f, 0f) * Vector3.forward;
                _camera.transform.position = all.center + from * distance;
                _camera.transform.rotation = Quaternion.LookRotation(all.center - _camera.transform.position, Vector3.up);

                return Shoot();
            }
            finally
            {
                Destroy(holder.gameObject);
            }
        }

        private bool Build(string picture, string tint, Transform holder)
        {
            // Look ids build cosmetics and ignore the tint.
            if (picture.StartsWith(LookPrefix))
            {
                string id = picture.Substring(LookPrefix.Length);
                return CosmeticLooks.Build(id, holder, _palette);
            }

            Dictionary<string, Material> paint = null;
            // A tint that parses as an HTML colour overrides the "paint" slot and a "paint_light"
            // slot halfway to white; an unparseable tint leaves the model's own materials.
            if (!string.IsNullOrEmpty(tint) && ColorUtility.TryParseHtmlString(tint, out Color shade))
            {
                paint = new Dictionary<string, Material>
                {
                    { "paint", _palette.Get(shade) },
                    { "paint_light", _palette.Get(Color.Lerp(shade, Color.white, 0.5f)) },
                };
            }

            return ModelKit.Place(picture, holder, _palette, paint) != null;
        }

        private Texture2D Shoot()
        {
            // The temporary target has a 24-bit depth buffer so the subject renders with correct
            // depth ordering.
            RenderTexture target = RenderTexture.GetTemporary(Size, Size, 24);
            RenderTexture previous = RenderTexture.active;
            try
            {
                _camera.targetTexture = target;
                _camera.Render();

                // ReadPixels copies from the active render texture, so the target is made active
                // just before the copy.
                RenderTexture.active = target;
                var texture = new Texture2D(Size, Size, TextureFormat.RGB24, false)
                {
                    hideFlags = HideFlags.HideAndDontSave,
                };
                texture.ReadPixels(new Rect(0f, 0f, Size, Size), 0, 0, false);
                texture.Apply(false);
                return texture;
            }
            finally
            {
                _camera.targetTexture = null;
                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(target);
            }
        }
    }
}
