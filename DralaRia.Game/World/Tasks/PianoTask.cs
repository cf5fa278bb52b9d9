/*
 * Builds a step-on piano device and runs the tune-matching task on it. Build lays out the chassis,
 * eight keys, one trigger pad per key and a song board that shows the parsed tune as a row of
 * notes. Pads report trigger enters and exits, and each report triggers Recheck, which decides the
 * one key a player is geographically over and presses it when that changes. Press plays a
 * synthesized tone, advances progress through PianoRules.Step and relights the notes. Update
 * re-resolves players every frame, animates pressed keys and plays the demo tune that Build
 * schedules and PianoBoard restarts through Listen.
 */
using System.Collections.Generic;
using DralaRia.Core;
using DralaRia.Game.Interaction;
using DralaRia.Game.Player;
using UnityEngine;

namespace DralaRia.Game.World.Tasks
{
    /// <summary>
    /// Step-on piano: eight colour-coded keys spanning the board. Standing
    /// on a key sounds its note; playing the tune shown on the board in
    /// order completes the task.
    /// </summary>
    public sealed class PianoTask : WorldTaskDevice
    {
        /// <summary>
        /// KeyWidth sets both the key spacing and the divisor KeyUnder uses to map a local x to a
        /// key index, so changing it moves the layout and the lookup together.
        /// </summary>
        private const float KeyWidth = 0.55f;
        private const float KeyLength = 1.7f;
        /// <summary>
        /// Sample rate for generated tones; each clip is exactly Rate samples long, which is one
        /// second.
        /// </summary>
        private const int Rate = 44100;

        /// <summary>
        /// Static cache keyed by MIDI number and shared by every piano instance, so each pitch is
        /// synthesized once.
        /// </summary>
        private static readonly Dictionary<int, AudioClip> Tones =
            new Dictionary<int, AudioClip>();

        /// <summary>
        /// A black key is placed at (after - 3) * KeyWidth, which is the boundary between white
        /// keys after and after+1; for example, after = 0 gives -1.65, midway between key 0 at
        /// -1.925 and key 1 at -1.375.
        /// </summary>
        private static readonly int[] BlackAfter = { 0, 1, 3, 4, 5 };
        private static readonly Color[] KeyColors =
        {
            new Color(0.95f, 0.30f, 0.30f), new Color(1.0f, 0.60f, 0.20f),
            new Color(1.0f, 0.85f, 0.20f),  new Color(0.35f, 0.80f, 0.35f),
            new Color(0.30f, 0.75f, 0.90f), new Color(0.35f, 0.45f, 0.95f),
            new Color(0.65f, 0.40f, 0.90f), new Color(0.95f, 0.45f, 0.75f),
        };

        private readonly Transform[] _keys = new Transform[8];
        /// <summary>
        /// Per key, how many trigger enters each player has outstanding; a count rather than a flag
        /// because several colliders on one player can each enter and exit.
        /// </summary>
        private readonly Dictionary<PlayerMotor, int>[] _onKey =
            new Dictionary<PlayerMotor, int>[8];
        /// <summary>
        /// The single key each player currently counts as standing on; it drives both presses and
        /// key depression.
        /// </summary>
        private readonly Dictionary<PlayerMotor, int> _standing =
            new Dictionary<PlayerMotor, int>();
        /// <summary>
        /// Scratch list refilled each Update so the per-frame player set is not reallocated.
        /// </summary>
        private readonly List<PlayerMotor> _players = new List<PlayerMotor>();
        private readonly List<Renderer> _notes = new List<Renderer>();
        private readonly List<Material> _dim = new List<Material>();
        private readonly List<Material> _lit = new List<Material>();

        /// <summary>
        /// Key indices 0 to 7 of the tune; null means no notes are shown, there is no demo and
        /// presses never make progress.
        /// </summary>
        private int[] _tune;
        /// <summary>
        /// Number of tune notes matched so far; notes with a lower index are lit.
        /// </summary>
        private int _done;
        private AudioSource _source;
        /// <summary>
        /// Time of the next demo note; a negative value means the demo is idle.
        /// </summary>
        private float _playAt = -1f;
        private int _playIndex;

        protected override void Build()
        {
            // Parse may yield null, and every later use of _tune checks for that.
            _tune = Content.PianoRules.Parse(Task.Notes);
            _source = gameObject.AddComponent<AudioSource>();
            _source.playOnAwake = false;
            _source.spatialBlend = 0.6f;
            _source.volume = 0.6f;

            Material frame = Paint(new Color(0.08f, 0.08f, 0.10f));
            Material accent = Paint(new Color(0.95f, 0.75f, 0.30f));

            Shapes.Solid(PrimitiveType.Cube, "Base", transform,
                new Vector3(0f, 0.04f, 0f), new Vector3(4.7f, 0.08f, 2.0f),
                Paint(new Color(0.15f, 0.15f, 0.18f)));
            float boardWidth = 4.7f;
            // keyboard chassis
            for (int side = -1; side <= 1; side += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "Cheek", transform,
                    new Vector3(side * (boardWidth / 2f + 0.06f), 0.13f, 0f),
                    new Vector3(0.12f, 0.26f, 2.0f), frame);
            }
            Shapes.Visual(PrimitiveType.Cube, "Fallboard", transform,
                new Vector3(0f, 0.20f, 1.07f),
                new Vector3(boardWidth + 0.24f, 0.4f, 0.14f), frame);
            Shapes.Visual(PrimitiveType.Cube, "NameStrip", transform,
                new Vector3(0f, 0.30f, 0.995f),
                new Vector3(1.2f, 0.05f, 0.01f), accent);
            // black keys only
            foreach (int after in BlackAfter)
            {
                Shapes.Visual(PrimitiveType.Cube, "BlackKey", transform,
                    new Vector3((after - 3f) * KeyWidth, 0.23f, 0.475f),
                    new Vector3(0.275f, 0.06f, 0.75f), frame);
            }

            // Key i is centred at (i - 3.5) * 0.55, so key 0 sits at -1.925 and key 7 at 1.925,
            // symmetric about the device origin.
            for (int i = 0; i < 8; i++)
            {
                float x = (i - 3.5f) * KeyWidth;
                GameObject key = Shapes.Group("Key" + i, transform,
                    new Vector3(x, 0.08f, 0f));
                Transform t = key.transform;
                _keys[i] = t;
                _onKey[i] = new Dictionary<PlayerMotor, int>();

                // pale ivory key, faintly tinted toward its note colour
                Shapes.Visual(PrimitiveType.Cube, "Top", t,
                    new Vector3(0f, 0.05f, 0f),
                    new Vector3(0.5f, 0.1f, KeyLength),
                    Paint(Color.Lerp(KeyColors[i],
                        new Color(1f, 0.98f, 0.92f), 0.88f)));
                Shapes.Visual(PrimitiveType.Cube, "Lip", t,
                    new Vector3(0f, 0.04f, -0.86f),
                    new Vector3(0.5f, 0.08f, 0.02f),
                    Paint(new Color(0.9f, 0.88f, 0.82f)));
                // narrow colour band along the top — the guide colour
                Shapes.Visual(PrimitiveType.Cube, "Band", t,
                    new Vector3(0f, 0.105f, -0.6f),
                    new Vector3(0.5f, 0.01f, 0.4f),
                    Paint(KeyColors[i], glow: true));
                // The label is rotated 90 degrees about x so it lies flat on the key top.
                Shapes.Label(Context.Text.Get(Content.PianoRules.NameKeys[i]),
                    t, new Vector3(0f, 0.12f, -0.6f), 0.17f, Color.white,
                    font: Context.Fonts.Heavy).transform.localRotation =
                    Quaternion.Euler(90f, 0f, 0f);

                // full-length trigger pad over the key; a player inside it
                // arms the key.
                GameObject pad = Shapes.Group("Pad" + i, transform,
                    new Vector3(x, 0.35f, 0f));
                // The pad is parented to the device, not the key, so the trigger stays put while
                // Update lowers the key; its width of 0.47 leaves a 0.08 gap between neighbouring
                // pads.
                BoxCollider box = pad.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.size = new Vector3(KeyWidth - 0.08f, 0.5f, KeyLength);
                pad.AddComponent<PianoKeyPad>().Init(this, i);
            }

            // ---- the song board behind the keys ----
            Transform body = Shapes
                .Group("Board", transform, new Vector3(0f, 0f, 1.45f)).transform;
            Material wood = Paint(GreyboxPalette.Wood);
            Shapes.Solid(PrimitiveType.Cube, "LegL", body,
                new Vector3(-1.6f, 0.9f, 0f), new Vector3(0.1f, 1.8f, 0.1f), wood);
            Shapes.Solid(PrimitiveType.Cube, "LegR", body,
                new Vector3(1.6f, 0.9f, 0f), new Vector3(0.1f, 1.8f, 0.1f), wood);
            Shapes.Bevel("Panel", body, new Vector3(0f, 1.75f, 0f),
                new Vector3(3.4f, 1.10f, 0.08f), 0.03f,
                Paint(new Color(0.18f, 0.20f, 0.30f)), solid: true);
            Shapes.Visual(PrimitiveType.Cube, "Ledge", body,
                new Vector3(0f, 1.17f, -0.1f),
                new Vector3(3.5f, 0.06f, 0.20f), frame);
            Shapes.Visual(PrimitiveType.Cylinder, "Rail", body,
                new Vector3(0f, 2.33f, 0f), new Vector3(0.06f, 1.75f, 0.06f),
                accent, Quaternion.Euler(0f, 0f, 90f));
            for (int side = -1; side <= 1; side += 2)
            {
                Shapes.Visual(PrimitiveType.Sphere, "RailEnd", body,
                    new Vector3(side * 1.75f, 2.33f, 0f),
                    Vector3.one * 0.12f, accent);
                Shapes.Visual(PrimitiveType.Cube, "LegFoot", body,
                    new Vector3(side * 1.6f, 0.03f, 0f),
                    new Vector3(0.18f, 0.06f, 0.60f), frame);
            }
            Shapes.Label(Wrap(Context.Text.Get("task.piano.sign"), 34),
                body, new Vector3(0f, 2.1f, -0.06f),
                0.15f, Color.white, font: Context.Fonts.Heavy);

            // The collider spans the panel so the board has a physical surface where PianoBoard's
            // interaction lives.
            BoxCollider bc = body.gameObject.AddComponent<BoxCollider>();
            bc.center = new Vector3(0f, 1.75f, 0f);
            bc.size = new Vector3(3.4f, 1.10f, 0.2f);
            body.gameObject.AddComponent<PianoBoard>().Init(this);

            // Without a tune the board stays blank and no demo is scheduled.
            if (_tune == null) return;
            // Spacing shrinks for long tunes: with 5 notes gap = min(0.42, 0.6) = 0.42, with 10
            // notes it is 0.3, so the row stays about 3 units wide; offsetting by (Length - 1) / 2
            // centres the row.
            float gap = Mathf.Min(0.42f, 3.0f / _tune.Length);
            for (int i = 0; i < _tune.Length; i++)
            {
                int key = _tune[i];
                Vector3 pos = new Vector3((i - (_tune.Length - 1) / 2f) * gap,
                    1.62f, -0.06f);
                GameObject note = Shapes.Visual(PrimitiveType.Cylinder, "Note" + i,
                    body, pos, new Vector3(0.3f, 0.02f, 0.3f),
                    Paint(KeyColors[key]), Quaternion.Euler(90f, 0f, 0f));
                _notes.Add(note.GetComponent<Renderer>());
                _dim.Add(Paint(Color.Lerp(KeyColors[key],
                    new Color(0.2f, 0.2f, 0.25f), 0.35f)));
                _lit.Add(Paint(KeyColors[key], glow: true));
                // _notes, _dim and _lit are parallel lists indexed by tune position, and every
                // note starts dim.
                _notes[i].sharedMaterial = _dim[i];
                Shapes.Label(Context.Text.Get(Content.PianoRules.NameKeys[key]),
                    body, pos + new Vector3(0f, -0.28f, 0f), 0.11f, Color.white,
                    font: Context.Fonts.Heavy);
            }
            // The demo plays automatically one second after build.
            _playAt = Time.time + 1.0f;
            _playIndex = 0;
        }

        /// <summary>
        /// A player absent from the dictionary reads as count 0, so the first enter stores 1.
        /// </summary>
        public void Enter(int key, PlayerMotor player)
        {
            var dict = _onKey[key];
            dict.TryGetValue(player, out int count);
            dict[player] = count + 1;
            Recheck(player);
        }

        /// <summary>
        /// Exits for players with no recorded enter are ignored, and a count of 1 removes the entry
        /// rather than storing 0.
        /// </summary>
        public void Exit(int key, PlayerMotor player)
        {
            var dict = _onKey[key];
            if (!dict.TryGetValue(player, out int count))
                return;
            if (count <= 1)
                dict.Remove(player);
            else dict[player] = count - 1;
            Recheck(player);
        }

        /// <summary>Which key is this player actually standing on?
        /// Geographic, not trigger-stack — a stale enter/exit pair must
        /// never arm a key the player isn't over.</summary>
        private int KeyUnder(PlayerMotor player)
        {
            if (player == null)
                return -1;
            Vector3 local = transform.InverseTransformPoint(player.transform.position);
            // The index is floor(x / 0.55 + 4): x = 0 gives key 4, x = -1.925 gives floor(0.5) =
            // 0, and x = 2.2 gives 8, which is rejected; the player must also be inside that key's
            // own pad.
            int key = Mathf.FloorToInt(local.x / KeyWidth + 4f);
            if (key < 0 || key > 7)
                return -1;
            return _onKey[key].ContainsKey(player) ? key : -1;
        }

        /// <summary>Resolve which key a player should be standing on and
        /// sound it when that changes. _standing holds at most one key per
        /// player, so a key can't be sounded twice at once by stale
        /// enter/exit state, and walking off a key resets it.</summary>
        private void Recheck(PlayerMotor player)
        {
            int under = KeyUnder(player);
            // TryGetValue yields 0 when the player is absent, and 0 is a real key, so absence is
            // mapped to -1 explicitly.
            _standing.TryGetValue(player, out int was);
            if (!_standing.ContainsKey(player))
                was = -1;

            // An unchanged key does nothing, so standing still never retriggers a note; stepping
            // to a neighbour or off and back on sounds it again.
            if (under == was) return;
            if (under < 0) _standing.Remove(player);
            else _standing[player] = under;
            if (under >= 0)
                Press(under);
        }

        private void Press(int key)
        {
            Play(key);
            // The note always sounds, so the piano stays playable after completion or without a
            // tune; only progress is skipped.
            if (Done || _tune == null) return;
            // A real press cancels any demo in progress.
            _playAt = -1f;
            int before = _done;
            _done = Content.PianoRules.Step(_tune, _done, key);
            // The error sound plays only when earlier progress existed and Step did not advance
            // it, so a wrong first note is silent.
            if (_done <= before && before > 0)
                Context.Sound.Play("minigame.error", transform.position, 0.5f);
            for (int i = 0; i < _notes.Count; i++)
                _notes[i].sharedMaterial = i < _done ? _lit[i] : _dim[i];
            // The task completes when every tune note has been matched.
            if (_done >= _tune.Length) Complete();
        }

        private void Play(int key)
        {
            _source.PlayOneShot(Tone(Content.PianoRules.Midi[key]));
        }

        private void Update()
        {
            // Every frame, walk every armed player and re-resolve what
            // key (if any) they're actually over, so a trigger that stopped
            // delivering exits can't leave a key stuck down.
            _players.Clear();
            // Collects each distinct player that is still inside any pad.
            for (int i = 0; i < 8; i++)
            {
                foreach (PlayerMotor p in _onKey[i].Keys)
                    if (!_players.Contains(p)) _players.Add(p);
            }
            foreach (PlayerMotor p in _players)
                Recheck(p);
            // And drop any standing entry whose player dropped out of
            // every pad dictionary without an Exit.
            if (_standing.Count > _players.Count)
            {
                // The keys are copied first because removing from a dictionary while enumerating
                // it throws.
                foreach (PlayerMotor p in new List<PlayerMotor>(_standing.Keys))
                    if (!_players.Contains(p)) _standing.Remove(p);
            }

            for (int i = 0; i < 8; i++)
            {
                // A key sinks 0.06 while anyone stands on it; MoveTowards at one unit per second
                // covers that in about 0.06 s.
                float target = _standing.ContainsValue(i) ? -0.06f : 0f;
                Vector3 p = _keys[i].localPosition;
                p.y = Mathf.MoveTowards(p.y, 0.08f + target, Time.deltaTime);
                _keys[i].localPosition = p;
            }

            // Demo notes play 0.5 s apart, and after the last one _playAt returns to idle.
            if (_playAt < 0f || _tune == null || Time.time < _playAt) return;
            if (_playIndex >= _tune.Length)
            {
                _playAt = -1f;
                return;
            }
            Play(_tune[_playIndex]);
            _playIndex++;
            _playAt = Time.time + 0.5f;
        }

        /// <summary>
        /// Restarts the demo from the first note 0.2 s later; a key press during playback stops it
        /// again.
        /// </summary>
        public void Listen()
        {
            _playIndex = 0;
            _playAt = Time.time + 0.2f;
        }

        private static AudioClip Tone(int midi)
        {
            if (Tones.TryGetValue(midi, out AudioClip cached))
                return cached;
            // Equal temperament around A4: MIDI 69 gives 440 Hz, and 81 gives 880 Hz.
            float freq = 440f * Mathf.Pow(2f, (midi - 69) / 12f);
            int len = Rate;
            float[] s = new float[len];
            for (int i = 0; i < len; i++)
            {
                float t = i / (float)Rate;
                // A linear attack lasts 1/200 s, or 5 ms, followed by an exponential decay that
                // falls to about exp(-3.2), roughly 0.04, by the end of the one-second clip.
                float env = Mathf.Min(1f, t * 200f) * Mathf.Exp(-3.2f * t);
                // The fundamental plus second and third harmonics at weights 0.4 and 0.15.
                float tone = Mathf.Sin(2f * Mathf.PI * freq * t)
                           + 0.4f * Mathf.Sin(4f * Mathf.PI * freq * t)
                           + 0.15f * Mathf.Sin(6f * Mathf.PI * freq * t);
                // The peak is at most 0.35 * (1 + 0.4 + 0.15), about 0.54, which keeps samples
                // inside -1 to 1.
                s[i] = 0.35f * env * tone;
            }
            // A mono, non-streamed clip holding the whole buffer.
            AudioClip clip = AudioClip.Create("piano" + midi, len, 1, Rate, false);
            clip.SetData(s, 0);
            Tones[midi] = clip;
            return clip;
        }
    }

    /// <summary>
    /// Forwards trigger enters and exits from any collider with a PlayerMotor among its parents to
    /// the piano, tagged with this pad's key index.
    /// </summary>
    public sealed class PianoKeyPad : MonoBehaviour
    {
        private PianoTask _piano;
        private int _key;

        public void Init(PianoTask piano, int key)
        {
            _piano = piano;
            _key = key;
        }

        private void OnTriggerEnter(Collider other)
        {
            var p = other.GetComponentInParent<PlayerMotor>();
            if (p != null && _piano != null) _piano.Enter(_key, p);
        }

        private void OnTriggerExit(Collider other)
        {
            var p = other.GetComponentInParent<PlayerMotor>();
            if (p != null && _piano != null) _piano.Exit(_key, p);
        }
    }

    /// <summary>
    /// Interactable on the song board that replays the demo tune; it stops being available once the
    /// task is Done.
    /// </summary>
    public sealed class PianoBoard : MonoBehaviour, IInteractable
    {
        private PianoTask _piano;

        public void Init(PianoTask piano)
        {
            _piano = piano;
        }

        public string InteractableId => "task.piano.listen";
        public string Verb => "interact";
        /// <summary>
        /// 1.6 above the board's origin, close to the panel centre at 1.75.
        /// </summary>
        public Vector3 InteractionPoint => transform.position + Vector3.up * 1.6f;

        public bool CanInteract(Interactor interactor)
        {
            return _piano != null && !_piano.Done;
        }

        public InteractionPrompt GetPrompt(Interactor interactor)
        {
            return new InteractionPrompt("task.piano.listen", null, true, null);
        }

        public void Interact(Interactor interactor)
        {
            _piano.Listen();
        }
    }
}
