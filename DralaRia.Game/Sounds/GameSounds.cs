/*
 * Plays the local player's body and interface sounds. PlayerSounds subscribes in Init to footstep,
 * jump, land, grab and let-go events, and in Update polls the motor for swimming, the dialogue
 * controller for open, close and line changes, and the toast list for new toasts. Footsteps and
 * landings pick a surface clip by first checking for shallow sea water and otherwise raycasting
 * down and caching each collider's surface marker. On water they also burst the optional spray at
 * sea level. ImpactSounds is attached once per prop and plays a bump clip chosen from the prop's
 * density, with volume scaled by collision speed.
 */
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Game.Interaction;
using DralaRia.Game.Player;
using DralaRia.Game.UI;
using DralaRia.Game.World;
using UnityEngine;

namespace DralaRia.Game.Sounds
{
    /// <summary>
    /// Everything the player's own body makes: the footsteps under the wobble, the jump, the
    /// splash, the landing, and what the panels and toasts say about it.
    /// </summary>
    /// <remarks>
    /// Swimming is polled off <see cref="PlayerMotor"/> in <c>Update</c>.
    /// </remarks>
    public sealed class PlayerSounds : MonoBehaviour
    {
        /// <summary>
        /// Fall speeds at or above this play the hard landing. Between SoftLandingSpeed and this,
        /// the normal landing plays, louder the closer it gets to this value. Below
        /// SoftLandingSpeed only a footstep plays.
        /// </summary>
        private const float HardLandingSpeed = 9f;
        private const float SoftLandingSpeed = 2.5f;
        /// <summary>
        /// Seconds of accumulated stroke time between swim sounds. Floating idle accumulates at
        /// 0.35 of the rate, so strokes come about every 2.1 s.
        /// </summary>
        private const float StrokeEvery = 0.75f;
        private const float StepGap = 0.16f;
        /// <summary>
        /// OnFootstep maps speeds between these two paces to a run factor from 0 to 1, which raises
        /// both volume and pitch.
        /// </summary>
        private const float WalkPace = 4.6f;
        private const float RunPace = 7.4f;
        /// <summary>
        /// Steps count as wading only when the sea surface is more than this far above the player's
        /// position.
        /// </summary>
        private const float WadeDepth = 0.06f;

        /// <summary>
        /// Maps each collider instance ID to its surface name, filled by Surface, so each
        /// collider's marker is looked up only once for this component's lifetime.
        /// </summary>
        private readonly Dictionary<int, string> _surfaceCache = new Dictionary<int, string>();

        private SoundLibrary _sounds;
        private LocalizationTable _text;
        private PlayerMotor _motor;
        private LocalPlayer _local;
        private bool _wasSwimming;
        /// <summary>
        /// Starts negative so the very first footstep is not swallowed by the step gap.
        /// </summary>
        private float _lastStep = -1f;
        private float _stroke;

        private bool _dialogueOpen;
        private string _line;
        private float _toastAt;

        /// <summary>
        /// Holds the running babble coroutine, or null, so that a line change or a closed dialogue
        /// can stop it.
        /// </summary>
        private Coroutine _babble;
        private Swimmer _swimmer;
        public void Init(SoundLibrary sounds, LocalizationTable text, PlayerMotor motor, PlayerWobble wobble, PlayerHands hands, LocalPlayer local)
        {
            _sounds = sounds;
            _text = text;
            _motor = motor;
            _local = local;
            wobble.Footstep += OnFootstep;
            motor.Jumped += OnJumped;
            motor.Landed += OnLanded;
            hands.Grabbed += () => _sounds.Play("player.grab", transform.position);
            hands.LetGo += (thrown) => _sounds.Play(thrown ? "player.throw" : "player.release", transform.position);
            // A toast already on screen is not one that just arrived.
            _toastAt = local.Toasts.ShownAt;
        }

        private DralaRia.Game.World.Spray _spray;
        /// <summary>
        /// This is optional: without a spray, water steps and landings still play their sound but
        /// make no splash.
        /// </summary>
        public void UseSpray(DralaRia.Game.World.Spray spray) { _spray = spray; }

        private void OnFootstep(float speed)
        {
            if (_motor.IsSwimming || _motor.IsSeated) return;
            // Steps closer together than the gap are one step.
            if (Time.time - _lastStep < StepGap) return;
            _lastStep = Time.time;
            float run = Mathf.InverseLerp(WalkPace, RunPace, speed);
            // Example: speed 6 gives run 0.5, volume Lerp 0.8 times Clamp01(1.3) = 0.8 (0.4 when
            // crouched), and pitch 0.99. Speeds at or below 4.6 count as a walk and at or above
            // 7.4 as a full run.
            float volume = Mathf.Lerp(0.6f, 1f, run) * Mathf.Clamp01(0.4f + speed * 0.15f) * (_motor.IsCrouching ? 0.5f : 1f);
            float pitch = Mathf.Lerp(0.92f, 1.06f, run);
            string surface = Surface();
            // The clip name is built from the surface, so the library is asked for a separate step
            // clip per surface name, such as player.step.water or player.step.grass.
            _sounds.Play("player.step." + surface, transform.position, volume, pitch);
            if (surface == "water") Splash(0.6f + run * 0.6f);
        }

        private void Splash(float strength)
        {
            if (_spray == null) return;
            // At the level of the water, not at the feet.
            Vector3 level = new Vector3(transform.position.x, WaterTop(), transform.position.z);
            // Every Burst argument grows with strength. A step at half run gives strength 0.9,
            // which rounds the integer argument to 8.
            _spray.Burst(level, Mathf.RoundToInt(4f + strength * 4f), 1.6f + strength * 1.6f, 0.9f + strength * 0.6f, 0.07f, 0.5f);
        }

        private void OnJumped()
        {
            if (_motor.IsSeated) return;
            _sounds.Play("player.jump", transform.position);
        }

        // Split on the fall speed: a hard landing, a soft one, or just a step.
        private void OnLanded(float fallSpeed)
        {
            // Example: a fall at 5 plays player.land at Clamp01(5/9 + 0.3), about 0.86 volume.
            if (fallSpeed >= HardLandingSpeed)
                _sounds.Play("player.land_hard", transform.position);
            else if (fallSpeed >= SoftLandingSpeed)
                _sounds.Play("player.land", transform.position, Mathf.Clamp01(fallSpeed / HardLandingSpeed + 0.3f));
            else
                _sounds.Play("player.step." + Surface(), transform.position, 0.6f);
            // Only falls loud enough for a landing sound splash; a gentle step down into water
            // gets the water step clip alone.
            if (fallSpeed >= SoftLandingSpeed && Surface() == "water") Splash(1.4f);
        }

        private void Update()
        {
            if (_sounds == null) return;
            UpdateSwimming();
            UpdateDialogue();
            // Only a toast shown after the last one heard chimes. An empty toast is ignored
            // without moving the mark, which Init seeds so a toast already on screen stays silent.
            if (_local.Toasts.ShownAt > _toastAt && !string.IsNullOrEmpty(_local.Toasts.Current))
            {
                _toastAt = _local.Toasts.ShownAt;
                _sounds.Play2D("ui.toast");
            }
        }

        private void UpdateSwimming()
        {
            bool swimming = _motor.IsSwimming;
            // The entry splash plays only on the frame swimming begins, not on every frame spent
            // in the water.
            if (swimming && !_wasSwimming) _sounds.Play("player.splash", transform.position);
            _wasSwimming = swimming;
            if (!swimming) return;
            // Horizontal speed above about 0.71 (0.5 squared) counts as swimming forward; vertical
            // movement is ignored.
            bool moving = new Vector2(_motor.Velocity.x, _motor.Velocity.z).sqrMagnitude > 0.5f;
            _stroke += Time.deltaTime * (moving ? 1f : 0.35f);
            if (_stroke < StrokeEvery) return;
            _stroke = 0f;
            _sounds.Play("player.swim", transform.position, moving ? 1f : 0.5f);
        }

        private void UpdateDialogue()
        {
            DialogueController dialogue = _local.Dialogue;
            bool open = dialogue.IsOpen;
            if (open != _dialogueOpen)
            {
                _sounds.Play2D(open ? "ui.open" : "ui.close");
                _dialogueOpen = open;
                if (!open) StopBabble();
            }
            // A written line wins over the line key, so a change in either counts as a new line.
            // While the dialogue is closed, the tracked line is null.
            string line = open ? dialogue.WrittenLine ?? dialogue.CurrentLineKey : null;
            if (line == _line) return;
            // The first line after opening follows a null, so it gets only the open sound and not
            // ui.next.
            if (open && _line != null) _sounds.Play2D("ui.next");
            _line = line;
            // The talking is of the line you are reading now, and of no other.
            StopBabble();
            if (!open || string.IsNullOrEmpty(dialogue.SpeakerKey)) return;
            // Babble length follows the text actually shown: the written line, else the localized
            // key, else the raw key.
            string text = dialogue.WrittenLine ?? _text?.Get(dialogue.CurrentLineKey) ?? line;
            _babble = StartCoroutine(Babble(dialogue.SpeakerKey, text.Length));
        }

        // One voice per speaker, and the same line babbled the same way every time.
        private System.Collections.IEnumerator Babble(string speaker, int length)
        {
            // Plain hash, stable across runs and platforms, which string.GetHashCode is not.
            int hash = 17;
            foreach (char c in speaker) hash = hash * 31 + c;
            // voice ranges from 0.8 to about 1.55 as the hash's remainder by 1000 runs from 0 to
            // 999 in absolute value.
            float voice = 0.8f + (Mathf.Abs(hash % 1000) / 1000f) * 0.75f;
            // One syllable per nine characters, kept between 3 and 12; a 50-character line gives
            // 5.
            int syllables = Mathf.Clamp(length / 9, 3, 12);
            // Seeding on speaker and length makes the per-syllable pitch wobble and the gaps
            // repeat exactly for that pair.
            System.Random random = new System.Random(hash ^ length);
            for (int i = 0; i < syllables; i++)
            {
                float own = 1f + (float)(random.NextDouble() - 0.5) * 0.22f;
                _sounds.Play2D("ui.talk", 1f, voice * own);
                // Real-time waits of 75 to 125 ms keep the babble running at the same pace when
                // the game's time scale changes.
                yield return new WaitForSecondsRealtime(0.075f + (float)random.NextDouble() * 0.05f);
            }
            _babble = null;
        }

        private void StopBabble()
        {
            if (_babble == null) return;
            StopCoroutine(_babble);
            _babble = null;
        }
        private string Surface()
        {
            if (Wading()) return "water";
            // Casts from 0.3 above the position downward for 2 units across all layers, ignoring
            // triggers. A miss reports grass.
            if (!Physics.Raycast(transform.position + Vector3.up * 0.3f, Vector3.down, out RaycastHit hit, 2f, ~0, QueryTriggerInteraction.Ignore)) return "grass";
            int id = hit.collider.GetInstanceID();
            if (_surfaceCache.TryGetValue(id, out string cached)) return cached;
            string surface = SurfaceMarker.Of(hit.collider);
            _surfaceCache[id] = surface;
            return surface;
        }

        /// <summary>
        /// Caches the Swimmer component once found. While there is none, the lookup repeats on
        /// every call and the sea is null.
        /// </summary>
        private Sea Sea => _swimmer != null ? _swimmer.Sea : null == (_swimmer = GetComponent<Swimmer>()) ? null : _swimmer.Sea;

        private bool Wading()
        {
            Sea sea = Sea;
            // Requires the position to be inside the sea and more than WadeDepth below its
            // surface.
            return sea != null && sea.Contains(transform.position) && sea.SurfaceY - transform.position.y > WadeDepth;
        }

        private float WaterTop()
        {
            Sea sea = Sea;
            // Away from water, the splash is placed 0.3 above the position.
            return Wading() ? sea.SurfaceY : transform.position.y + 0.3f;
        }
    }

    /// <summary>
    /// A prop knocking into the world, louder the harder it hits.
    /// </summary>
    public sealed class ImpactSounds : MonoBehaviour
    {
        private const float MinSpeed = 1.2f;
        private const float FullSpeed = 8f;

        private SoundLibrary _sounds;
        private string _id;

        public static void Ensure(GameObject prop, SoundLibrary sounds)
        {
            // Adds the component at most once per prop, and not at all without a library.
            if (sounds == null || prop.GetComponent<ImpactSounds>() != null) return;
            prop.AddComponent<ImpactSounds>().Init(sounds);
        }

        public void Init(SoundLibrary sounds)
        {
            _sounds = sounds;
            // The bump clip is fixed once here, from the Rigidbody and the first collider found on
            // the object or its children.
            _id = Material(GetComponent<Rigidbody>(), GetComponentInChildren<Collider>());
        }

        // By density rather than by name: light props sound like plastic, heavy ones like metal.
        private static string Material(Rigidbody body, Collider collider)
        {
            if (body == null || collider == null) return "world.bump.wood";
            Vector3 size = collider.bounds.size;
            // Volume uses the collider's world bounding box, floored at 0.001 so the division
            // stays finite. A 1 kg prop with 0.5 m bounds has density 8 and sounds like plastic.
            float volume = Mathf.Max(0.001f, size.x * size.y * size.z);
            float density = body.mass / volume;
            if (density < 60f) return "world.bump.plastic";
            if (density > 900f) return "world.bump.metal";
            return "world.bump.wood";
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (_sounds == null) return;
            float speed = collision.relativeVelocity.magnitude;
            // Contacts slower than MinSpeed stay silent.
            if (speed < MinSpeed) return;
            Vector3 at = collision.contactCount > 0 ? collision.GetContact(0).point : transform.position;
            // Volume runs from 0.1 up to 1.0 at FullSpeed or faster; a hit at 4 plays at 0.55.
            _sounds.Play(_id, at, Mathf.Clamp01(speed / FullSpeed) * 0.9f + 0.1f);
        }
    }
}
