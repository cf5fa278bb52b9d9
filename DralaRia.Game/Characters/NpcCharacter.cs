using DralaRia.Game.Bootstrap;
using DralaRia.Game.Interaction;
using DralaRia.Game.UI;
using DralaRia.Game.World;
using DralaRia.Missions.Runtime;
using UnityEngine;

namespace DralaRia.Game.Characters
{
    // The people of the hub. Mostly decoration: they breathe, turn to face who they talk to,
    // and glance at the child when one comes close. Mission-givers are interactable too and show
    // the usual mission markers.
    public sealed class NpcCharacter : MonoBehaviour, IInteractable
    {
        [SerializeField] private string npcId = "npc";
        [SerializeField] private string nameKey = "npc.name";
        [SerializeField] private string dialogueId = "dlg.npc";
        [SerializeField] private Transform body;
        [SerializeField] private Transform newMissionMarker;
        [SerializeField] private Transform missionStepMarker;
        [SerializeField] private Transform pausedMissionMarker;
        [SerializeField] private float turnSpeed = 240f;
        private GameContext _context;
        private Transform _lookTarget;
        private DialogueController _talkingTo;
        private float _bobPhase;
        private bool _moving;
        private Player.PlayerWobble _wobble;
        private FaceAnimator _face;
        private float _waveReadyAt;
        private bool _playerNear;

        // Markers are checked a few times a second, not every frame: this saves every marker
        // reading the mission book every frame.
        private float _markerCheck = -1f;
        private float _markerHeight = -1f;
        private const float MarkerCheckSeconds = 0.25f;

        public string InteractableId => npcId;
        public string Verb => "talk";
        public Vector3 InteractionPoint => transform.position + Vector3.up;
        public NpcMarker Marker { get; private set; }

        public bool IsTalking
        {
            // Talking only counts while this NPC is the anchor of the dialogue that is open;
            // another dialogue on the same controller does not count.
            get { return _talkingTo != null && _talkingTo.IsOpen && _talkingTo.Anchor == transform; }
        }

        // The line last seen being said
        private string _line;

        // How far away a player can be and still be watched
        private const float NoticeDistance = 7f;

        // How near before they wave
        private const float WaveDistance = 4.5f;

        // At most one small hello every this many seconds per person, so nobody waves at every step
        private const float WaveEverySeconds = 25f;

        // Within this distance of a player, an NPC stops making laps and turns to meet them.
        public const float StopForPlayerDistance = 2.6f;

        public void SetMoving(bool moving) { _moving = moving; }

        // Whether a player stands within StopForPlayerDistance, measured on the ground
        public bool SomeoneClose()
        {
            if (_context == null)
            {
                return false;
            }
            foreach (var player in _context.Players.All)
            {
                if (player == null)
                {
                    continue;
                }
                var d = player.transform.position - transform.position;
                // Height is ignored, so a player on a step or a ledge still counts as close.
                d.y = 0f;
                if (d.sqrMagnitude < StopForPlayerDistance * StopForPlayerDistance)
                {
                    return true;
                }
            }
            return false;
        }

        public void Init(GameContext context, string id, string displayNameKey, string conversationId,
            Transform bodyRoot, Transform newMission, Transform missionStep,
            Player.PlayerWobble wobble = null, FaceAnimator face = null, Transform pausedMission = null)
        {
            _wobble = wobble;
            _face = face;
            _waveReadyAt = Time.time + Random.Range(2f, 6f);
            _context = context;
            npcId = id;
            nameKey = displayNameKey;
            dialogueId = conversationId;
            body = bodyRoot;
            newMissionMarker = newMission;
            missionStepMarker = missionStep;
            pausedMissionMarker = pausedMission;
            _bobPhase = Random.value * 10f;
        }

        public bool CanInteract(Interactor interactor)
        {
            return _context != null && _context.Story.HasDialogue(dialogueId);
        }

        public InteractionPrompt GetPrompt(Interactor interactor)
        {
            return new InteractionPrompt("prompt.talk", nameKey);
        }

        public void Interact(Interactor interactor)
        {
            // A null session means nothing opens and the look target stays as it was.
            var session = _context.Story.Begin(dialogueId, interactor.Player.Index);
            if (session == null)
            {
                return;
            }
            _lookTarget = interactor.Root;
            _talkingTo = interactor.Player.Dialogue;
            _talkingTo.Open(session, transform);
        }

        // Head and eyes: someone they are talking to outranks whoever walked past, and nobody is
        // watched once they have wandered off.
        private void UpdateAttention()
        {
            if (_wobble == null || _context == null)
            {
                return;
            }
            Transform watch = null;
            // Only players within NoticeDistance count: 7 squared is 49, and the nearest one
            // inside it is watched.
            var best = 49f; // 7 m squared, only the one they are watching
            foreach (var player in _context.Players.All)
            {
                if (player == null)
                {
                    continue;
                }
                var d = (player.transform.position - transform.position).sqrMagnitude;
                if (d < best)
                {
                    best = d;
                    watch = player.transform;
                }
            }
            // The partner in talk wins over the nearest player, but best keeps the nearest
            // player's distance, and that distance is what decides the wave.
            if (IsTalking && _lookTarget != null)
            {
                watch = _lookTarget;
            }
            _wobble.LookTarget = watch == null ? (Vector3?)null : watch.position + Vector3.up * 1.3f;
            // _playerNear holds the last frame's value, so the wave fires only on the frame a
            // player first comes near and not every frame after.
            bool near = watch != null && best < WaveDistance * WaveDistance;

            // A hello when somebody walks up to them, not once per step while they stand there
            if (near && !_playerNear && !IsTalking && Time.time >= _waveReadyAt)
            {
                // The next wave waits WaveEverySeconds, and the first one waits a random 2 to 6
                // seconds after Init.
                _waveReadyAt = Time.time + WaveEverySeconds;
                _wobble.PlayEmote(Player.Emote.Wave, 1.6f);
                _face?.Express("happy", 1.2f);
            }
            _playerNear = near;

            // Talking, face and mouth: the line that turned up now
            // WrittenLine is only set if someone typed a sentence just for this moment; otherwise
            // the key the writer named is the one to say.
            var line = IsTalking ? _talkingTo.WrittenLine ?? _talkingTo.CurrentLineKey : null;
            // The face reacts once when the line changes; the same line on later frames does
            // nothing.
            if (line == _line)
            {
                return;
            }
            _line = line;
            if (line == null || _face == null)
            {
                return;
            }
            // Their own lines, from the character's mouth; narrators are heard, not looked at
            var who = _talkingTo.SpeakerKey;
            // An empty speaker counts as this character's own line; a line from another named
            // speaker does not start the mouth.
            if (string.IsNullOrEmpty(who) || who == nameKey)
            {
                // The length comes from the typed text or the looked-up text, or 40 if neither is
                // there; at 0.03 s a character and clamped to 0.6 to 2.6 s, 40 characters talk for
                // 1.2 s.
                var said = _talkingTo.WrittenLine?.Length ?? _context.Text?.Get(line)?.Length ?? 40;
                _face.Talk(Mathf.Clamp(said * 0.03f, 0.6f, 2.6f));
            }
        }

        private static void Show(Transform marker, bool on)
        {
            if (marker != null && marker.gameObject.activeSelf != on)
            {
                marker.gameObject.SetActive(on);
            }
        }

        private void Bob(Transform marker, float dt)
        {
            if (marker == null || !marker.gameObject.activeSelf)
            {
                return;
            }
            // One base height is stored for all three markers, taken from the first that shows, so
            // they are expected to sit at the same height.
            if (_markerHeight < 0f)
            {
                _markerHeight = marker.localPosition.y;
            }
            marker.localPosition = new Vector3(0f, _markerHeight + Mathf.Sin(_bobPhase * 3f) * 0.12f, 0f);
            marker.Rotate(0f, 90f * dt, 0f, Space.World);
        }

        private void Update()
        {
            var dt = Time.deltaTime;
            _bobPhase += dt;

            // Breathing: slow squash and stretch.
            if (body != null)
            {
                var s = 1f + Mathf.Sin(_bobPhase * 2.2f) * 0.02f;
                // The width is scaled by 1/sqrt(s) against the height of s, so the volume stays
                // about the same as it breathes.
                body.localScale = new Vector3(1f / Mathf.Sqrt(s), s, 1f / Mathf.Sqrt(s));
                // Sway: still while moving and while talking. At a standstill they look around
                // a little, every so often.
                var sway = (_moving || IsTalking) ? 0f
                    : Mathf.Sin(_bobPhase * 0.6f) * 22f * Mathf.Max(0f, Mathf.Sin(_bobPhase * 0.23f));
                // 1 - exp(-6 dt) gives easing that does not depend on frame rate.
                body.localRotation = Quaternion.Slerp(body.localRotation, Quaternion.Euler(0f, sway, 0f),
                    1f - Mathf.Exp(-6f * dt));
            }

            if (_markerCheck < 0f)
            {
                // Each NPC starts at a random point in the interval so that the mission checks of
                // many NPCs do not all land on the same frame.
                _markerCheck = Random.Range(0f, MarkerCheckSeconds);
            }
            _markerCheck -= dt;
            if (_markerCheck <= 0f)
            {
                _markerCheck = MarkerCheckSeconds;
                var marker = _context != null ? _context.Story.Progress.Missions.MarkerFor(npcId) : NpcMarker.None;
                Marker = marker;
                Show(newMissionMarker, marker == NpcMarker.NewMission);
                Show(missionStepMarker, marker == NpcMarker.MissionStep);
                Show(pausedMissionMarker, marker == NpcMarker.PausedMission);
            }
            Bob(newMissionMarker, dt);
            Bob(missionStepMarker, dt);
            Bob(pausedMissionMarker, dt);

            UpdateAttention();

            // While talking, turn to face whoever they're talking to.
            if (_lookTarget != null && IsTalking)
            {
                var npcDir = _lookTarget.position - transform.position;
                npcDir.y = 0f;
                // Below 10 cm on the ground there is no clear direction, so the NPC does not turn.
                if (npcDir.sqrMagnitude > 0.01f)
                {
                    transform.rotation = Quaternion.RotateTowards(transform.rotation,
                        Quaternion.LookRotation(npcDir), turnSpeed * dt);
                }
            }
        }
    }

    // What a person looks like: their colour, their hat (if any) and the glasses or goggles that
    // go with it.
    public sealed class NpcAppearance
    {
        public Color Body = new Color(0.55f, 0.45f, 0.85f);
        public Color Skin = new Color(0.86f, 0.66f, 0.5f);
        public Color Hair = new Color(0.95f, 0.95f, 0.98f);
        public Color Trousers = new Color(0.3f, 0.3f, 0.42f);
        public Color Shoes = GreyboxPalette.Dark;
        public string Hat; // null for no hat
        public string Glasses; // null or "" for no glasses
        public string Neck;
        public bool Goggles = true;
        public string HairStyle;
        public float Height = 1.15f; // total height
    }
}
