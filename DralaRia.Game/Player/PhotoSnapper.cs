using System;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Characters;
using DralaRia.Game.Controls;
using DralaRia.Game.World;
using UnityEngine;

namespace DralaRia.Game.Player
{
    /// <summary>
    /// The photographer's kit. <see cref="Snap"/> raises the camera, clicks, and keeps a little picture of
    /// whatever the camera was pointed at, rendered close-up through the player's view camera.
    /// <see cref="Postcard"/> keeps the player's own view the same way.
    /// </summary>
    public sealed class PhotoSnapper : MonoBehaviour
    {
        /// <summary>
        /// The three timings run from the moment Snap starts: the click comes at 0.55 s, the flash
        /// light stays on for 0.08 s after it (until 0.63 s), and the prop is put away at 1.3 s,
        /// which is also how long Busy stays true.
        /// </summary>
        private const float RaiseSeconds = 0.55f;
        private const float GestureSeconds = 1.3f;
        private const float FlashSeconds = 0.08f;
        // From above.
        private const float AerialPitch = 50f;

        /// <summary>
        /// Aerial shots use a 50 degree lens; AerialPostcard backs the camera off using half of
        /// this angle (25 degrees).
        /// </summary>
        private const float AerialFieldOfView = 50f;
        private const int PhotoWidth = 320;
        private const int PhotoHeight = 240;

        private GameContext _context;
        private PlayerWobble _wobble;
        private CharacterRig _rig;
        private LocalPlayer _local;
        private Camera _view;
        private GameObject _prop;
        private Light _flash;
        private Transform _subject;
        private Vector3 _subjectCentre;
        private float _subjectSize;
        private string _key;
        private Action _shutter;
        /// <summary>
        /// Starting ten seconds in the past makes Busy false at the start of play and keeps Update
        /// from clicking before any Snap.
        /// </summary>
        private float _startedAt = -10f;
        /// <summary>
        /// Starting as already clicked means Update never fires a click until Snap clears this
        /// flag.
        /// </summary>
        private bool _clicked = true;

        /// <summary>True while a photograph is being taken.</summary>
        public bool Busy => Time.time - _startedAt < GestureSeconds;

        public void Init(GameContext context, PlayerWobble wobble, CharacterRig rig, LocalPlayer local)
        {
            _context = context;
            _wobble = wobble;
            _rig = rig;
            _local = local;
            BuildProp();
        }

        /// <summary>The camera the player actually sees the picture through, for kept postcards.</summary>
        public void UseView(Camera view) => _view = view;

        /// <summary>
        /// Takes the photograph: raises the camera, clicks, flashes, and keeps close-up as
        /// <paramref name="key"/> - <paramref name="centre"/> and <paramref name="size"/> mark what is being
        /// photographed, in its own space. <paramref name="shutter"/> runs once the click is made.
        /// </summary>
        public void Snap(Transform subject, Vector3 centre, float size, string key, Action shutter)
        {
            // A second Snap during the gesture is dropped entirely, and its shutter callback never
            // runs.
            if (Busy)
            {
                return;
            }

            _startedAt = Time.time;
            _clicked = false;
            _subject = subject;
            _subjectCentre = centre;
            // Sizes below 0.2 are raised to 0.2, so a zero or negative size still gives a finite,
            // positive lens angle in Click.
            _subjectSize = Mathf.Max(0.2f, size);
            _key = key;
            _shutter = shutter;
            _wobble.PlayEmote(Emote.Photo, GestureSeconds);
            if (_prop != null)
            {
                _prop.SetActive(true);
            }
        }

        /// <summary>
        /// Keeps the picture the player currently sees through the view camera under <paramref name="key"/>.
        /// </summary>
        public void Postcard(string key)
        {
            if (_view == null || string.IsNullOrEmpty(key))
            {
                return;
            }

            Texture2D photo = Capture(_view.transform.position, _view.transform.rotation, _view.fieldOfView);
            if (photo != null)
            {
                _context.Photos.Keep(key, photo);
            }
        }

        /// <summary>
        /// Keeps a postcard taken from above, facing the way the view camera faces.
        /// <paramref name="centre"/> and <paramref name="radius"/> frame the circle to be seen.
        /// </summary>
        public void AerialPostcard(string key, Vector3 centre, float radius)
        {
            if (_view == null || string.IsNullOrEmpty(key))
            {
                return;
            }

            // Only the view's heading is kept; pitch and roll are replaced, so the aerial shot
            // always looks down at 50 degrees whatever the player's view is doing.
            float heading = _view.transform.eulerAngles.y;
            Quaternion rotation = Quaternion.Euler(AerialPitch, heading, 0f);
            // Half of the 50 degree lens is 25 degrees, so this distance puts the circle's edge on
            // the lens's half-angle: radius 10 gives about 10 / 0.423 = 23.7 units from the
            // centre.
            float distance = radius / Mathf.Sin(Mathf.Deg2Rad * 25f);
            var from = centre - rotation * Vector3.forward * distance;
            // The far plane reaches past the whole circle (23.7 + 20 = 43.7 for radius 10);
            // Capture only ever pushes it farther, never nearer.
            Texture2D photo = Capture(from, rotation, AerialFieldOfView, distance + radius * 2f);
            if (photo != null)
            {
                _context.Photos.Keep(key, photo);
            }
        }

        private void Update()
        {
            float time = Time.time - _startedAt;
            // The click happens once per Snap, on the first frame at or after the raise time, so
            // the exact moment depends on frame timing.
            if (!_clicked && time >= RaiseSeconds)
            {
                _clicked = true;
                Click();
            }

            if (_flash != null)
            {
                // The flash follows the clock rather than the click itself, so it lights for 0.08
                // s after the raise time even when a frame lands late.
                _flash.enabled = _clicked && time >= RaiseSeconds && time < RaiseSeconds + FlashSeconds;
            }

            if (_prop != null && _prop.activeSelf && time >= GestureSeconds)
            {
                _prop.SetActive(false);
            }
        }

        private void Click()
        {
            // The sound and FlashAt are set even when no picture is kept, so the click is always
            // heard and flagged.
            _context.Sound?.Play("world.camera", transform.position, 1f, 1f);
            _local.FlashAt = Time.time;

            if (_subject != null && !string.IsNullOrEmpty(_key))
            {
                var subject = _subject.TransformPoint(_subjectCentre);
                var eyes = _rig.HeadCentre != null ? _rig.HeadCentre.position : transform.position + Vector3.up
                    * GestureSeconds;
                var direction = subject - eyes;
                // A subject closer than 0.1 units to the eyes has no usable direction, so the
                // photo is skipped but the shutter still runs.
                if (direction.sqrMagnitude > 0.01f)
                {
                    // The shot is taken from just outside the head (head radius plus 0.25) so the
                    // player's own head does not block the lens.
                    var from = eyes + direction.normalized * (_rig.HeadRadius + 0.25f);
                    float distance = Vector3.Distance(from, subject);
                    // The lens angle is the full angle of a box 1.6 times the subject size at that
                    // distance, held between 12 and 60 degrees: size 1 at distance 2 gives about
                    // 43.6 degrees.
                    float dialled = Mathf.Clamp(2f * Mathf.Atan(_subjectSize * 0.8f / distance)
                        * Mathf.Rad2Deg, 12f, 60f);
                    var photo = Capture(from, Quaternion.LookRotation(subject - from), dialled);
                    if (photo != null)
                    {
                        _context.Photos.Keep(_key, photo);
                    }
                }
            }

            // The callback is cleared before it is invoked, so it runs exactly once even if it
            // starts another Snap.
            var shutter = _shutter;
            _shutter = null;
            shutter?.Invoke();
        }

        // A one-off render of the scene through the view camera from the given place and lens. The camera
        // prop is hidden for the shot and shown again afterwards, and the camera's own settings are
        // restored. <paramref name="farClip"/> pushes the far plane back when it is farther than the
        // camera's own.
        private Texture2D Capture(Vector3 from, Quaternion rotation, float fieldOfView, float farClip = 0f)
        {
            if (_view == null)
            {
                return null;
            }

            var view = _view.transform;
            var heldFrom = view.position;
            var heldRotation = view.rotation;
            float heldFieldOfView = _view.fieldOfView;
            float heldFarClip = _view.farClipPlane;
            var heldRect = _view.rect;
            var heldTarget = _view.targetTexture;
            // The temporary texture is released in the finally block whatever happens; it must not
            // outlive this call.
            var render = RenderTexture.GetTemporary(PhotoWidth, PhotoHeight, 24);
            var heldActive = RenderTexture.active;
            // The prop is only hidden and shown again if it was showing to begin with, so a
            // Postcard taken while idle leaves it hidden.
            bool prop = _prop != null && _prop.activeSelf;
            try
            {
                if (prop)
                {
                    _prop.SetActive(false);
                }

                view.SetPositionAndRotation(from, rotation);
                _view.fieldOfView = fieldOfView;
                if (farClip > heldFarClip)
                {
                    _view.farClipPlane = farClip;
                }

                // A full-viewport rect is forced so that a split-screen view still fills the whole
                // photo.
                _view.rect = new Rect(0f, 0f, 1f, 1f);
                _view.targetTexture = render;
                _view.Render();
                RenderTexture.active = render;
                // ReadPixels copies from whichever render texture is active, so that must be set
                // to render first; Apply then uploads the pixels without building mipmaps.
                var photo = new Texture2D(PhotoWidth, PhotoHeight, TextureFormat.RGB24, false);
                photo.ReadPixels(new Rect(0f, 0f, PhotoWidth, PhotoHeight), 0, 0, false);
                photo.Apply(false);
                return photo;
            }
            catch (Exception problem)
            {
                _context.Log.Warn("Photo not taken: " + problem.Message);
                return null;
            }
            finally
            {
                // Every setting is put back even if the render failed, so the live view is never
                // left aimed elsewhere or drawing into the photo texture.
                _view.targetTexture = heldTarget;
                _view.rect = heldRect;
                _view.fieldOfView = heldFieldOfView;
                _view.farClipPlane = heldFarClip;
                view.SetPositionAndRotation(heldFrom, heldRotation);
                RenderTexture.active = heldActive;
                RenderTexture.ReleaseTemporary(render);
                if (prop)
                {
                    _prop.SetActive(true);
                }
            }
        }

        // A small camera held in front of the player's face, parented to the rig's head so it follows the
        // wobble. Hidden until <see cref="Snap"/> raises it.
        private void BuildProp()
        {
            // Without a head there is no prop and no flash light; Snap and Update then check for
            // null and skip them.
            if (_rig == null || _rig.HeadCentre == null)
            {
                return;
            }

            var palette = _context.Palette;
            float headRadius = _rig.HeadRadius;
            Vector3 hold = new Vector3(0f, -0.03f, headRadius + 0.07f);
            _prop = Shapes.Group("PhotoCamera", _rig.HeadCentre, hold);
            var root = _prop.transform;
            Shapes.Visual(PrimitiveType.Cube, "Body", root, Vector3.zero, new Vector3(0.22f, 0.13f, 0.08f),
                palette.Get(new Color(0.20f, 0.21f, 0.25f)));
            Shapes.Visual(PrimitiveType.Cylinder, "Lens", root, new Vector3(0f, 0f, 0.06f),
                new Vector3(0.09f, 0.03f, 0.09f), palette.Get(new Color(0.08f, 0.08f, 0.1f)),
                Quaternion.Euler(90f, 0f, 0f));
            Shapes.Visual(PrimitiveType.Cylinder, "Glass", root, new Vector3(0f, 0f, 0.092f),
                new Vector3(0.06f, 0.004f, 0.06f), palette.Get(new Color(0.45f, 0.65f, 0.95f), true),
                Quaternion.Euler(90f, 0f, 0f));
            Shapes.Visual(PrimitiveType.Cube, "Flash", root, new Vector3(-0.07f, 0.075f, 0.01f),
                new Vector3(0.06f, 0.03f, 0.05f), palette.Get(new Color(0.95f, 0.95f, 0.9f), true));
            Shapes.Visual(PrimitiveType.Cube, "Button", root, new Vector3(0.07f, 0.075f, 0f),
                new Vector3(0.03f, 0.02f, 0.03f), palette.Get(new Color(0.9f, 0.25f, 0.2f)));
            // Shadows are turned off on the prop's parts so the camera held at the face does not
            // cast them.
            foreach (var meadow in _prop.GetComponentsInChildren<Renderer>())
            {
                meadow.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }

            // A short point light for the flash; it casts no shadows.
            _flash = new GameObject("Flash").AddComponent<Light>();
            _flash.transform.SetParent(root, false);
            _flash.transform.localPosition = new Vector3(-0.07f, 0.075f, 0.10f);
            _flash.type = LightType.Point;
            _flash.range = 8f;
            _flash.intensity = 4f;
            _flash.color = new Color(1f, 0.98f, 0.92f);
            _flash.shadows = LightShadows.None;
            _flash.enabled = false;
            // The prop starts hidden; Snap shows it and Update hides it once the gesture time has
            // passed.
            _prop.SetActive(false);
        }
    }
}
