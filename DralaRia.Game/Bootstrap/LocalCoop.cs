using System;
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Game.Cameras;
using DralaRia.Game.Characters;
using DralaRia.Game.Player;
using DralaRia.Game.UI;
using DralaRia.Game.World;
using UnityEngine;
using UnityEngine.InputSystem;

namespace DralaRia.Game.Bootstrap
{
    /// <summary>
    /// Two players in one game, on one keyboard and one screen (SPLIT SCREEN.md).
    /// The second one is not in the world until they ask: pressing Start on a second
    /// pad or holding Enter on the keyboard adds them, beside the first, with their own
    /// camera and their own HUD. Nobody assigns players, and the game's pages come out
    /// unchanged.
    ///
    /// With one player the screen is "unsplit". With two, the first player is given the
    /// top half of the screen and the joiner the bottom half.
    /// </summary>
    public sealed class LocalCoop : MonoBehaviour
    {
        public const int MaxPlayers = 2;
        private const float FallHeight = 32f;
        private const float KeyboardJoinPause = 0.75f;
        private const float KeyboardJoinHold = 0.7f;
        private const float ArrivalGrace = 5f;

        private sealed class Seat
        {
            public PlayerRig Rig;
            public Camera Camera;
            public GreyboxHud Hud;
        }

        private static readonly Rect FullView = new Rect(0, 0, 1, 1);
        private static readonly Rect TopView = new Rect(0f, 0.5f, 1f, 0.5f);
        private static readonly Rect BottomView = new Rect(0f, 0f, 1f, 0.5f);

        private GameContext _context;
        private LocalizationTable _text;
        private readonly List<Seat> _seats = new List<Seat>();
        private Vector3 _spawnPosition;
        private Quaternion _spawnRotation;
        [SerializeField] private float respawnBelowY = -15f;
        [SerializeField] private float joinSideOffset = 1.6f;
        private float _timeScaleWas = 1f;
        private DralaRia.Game.World.Sea _sea;
        private float _enterHeldSince = -1f;
        private float _keyboardJoinAfter;
        private bool _joining;
        private bool _paused;

        public int PlayerCount => _seats.Count;

        /// <summary>The first player's rig, or null before anyone is in the world.</summary>
        public PlayerRig FirstPlayer => _seats.Count > 0 ? _seats[0].Rig : null;

        /// <summary>The device that picked up the request to play together, with nobody chosen yet.</summary>
        public Gamepad JoiningPad { get; private set; }
        public bool JoiningWithKeyboard { get; private set; }

        /// <summary>
        /// How the joiner arrives: beside the first player on the ground, or dropped from
        /// the sky (Arrival.Falling). Arrival.None calls the join off. With none given, the
        /// joiner lands beside the first player.
        /// </summary>
        public Action<Action<Arrival>> ChooseJoiner { get; set; }

        public enum Arrival { None, Beside, Falling }

        public void Init(GameContext context, Vector3 spawnPosition, Quaternion spawnRotation, DralaRia.Game.World.Sea sea, float dropHeight = 0)
        {
            _context = context;
            _sea = sea;
            _text = context.Text;
            _spawnPosition = spawnPosition;
            _spawnRotation = spawnRotation;
            var first = AddPlayer(spawnPosition + Vector3.up * dropHeight, spawnRotation);
            // The keyboard cannot add a second player for the first five seconds after arrival.
            _keyboardJoinAfter = Time.unscaledTime + ArrivalGrace;
            if (dropHeight > 0)
                first.Rig.Root.AddComponent<DralaRia.Game.Intro.LandingPuff>().Init(first.Rig.Motor, context);
            Layout();
        }

        /// <summary>The part of the screen a joiner is given.</summary>
        public static Rect JoinerView => BottomView;

        /// <summary>Called with the joiner's rig once they are in the world.</summary>
        public Action<PlayerRig> JoinerArrived { get; set; }

        private void Update()
        {
            if (_seats.Count == 0) return;

            // The whole world with it: a player knocked off the platform, the sea included, must come back.
            foreach (var seat in _seats)
                if (seat.Rig.Root.transform.position.y < respawnBelowY)
                    seat.Rig.Motor.Teleport(_spawnPosition, _spawnRotation);

            HoldStillInMenu();

            if (_seats.Count < MaxPlayers && !_joining)
                WatchForJoin();
        }

        private void WatchForJoin()
        {
            var first = _seats[0].Rig.Input;
            var all = Gamepad.all;
            var first_ = all.Count > 0 ? all[0] : null;
            // Every frame the first player is given the keyboard and the first pad; any other pad
            // pressing Start or South becomes the joiner.
            first.AssignDevices(true, first_);

            for (var k = 0; k < all.Count; k++)
            {
                var pad = all[k];
                if (pad == first_) continue;
                if (pad.startButton.wasPressedThisFrame || pad.buttonSouth.wasPressedThisFrame)
                { Join(false, pad); return; }
            }

            var now = Time.unscaledTime;
            // A conversation or a menu is not the world: the keyboard join waits until
            // it has closed (the dialogue's Enter belongs to the dialogue).
            var rig = _seats[0].Rig.Local;
            if (rig != null && (rig.IsInMenu || rig.Dialogue.IsOpen)) _keyboardJoinAfter = now + KeyboardJoinPause;

            var keyboard = Keyboard.current;
            var holding = keyboard != null && (keyboard.enterKey.isPressed || keyboard.numpadEnterKey.isPressed);
            // Letting go, a menu or dialogue pause, or no pad resets the hold timer, so the hold
            // must start over.
            if (!holding || now < _keyboardJoinAfter || first_ == null) { _enterHeldSince = -1f; return; } // the keyboard joins only when the first player has a pad

            if (_enterHeldSince < 0) _enterHeldSince = now;
            if (now - _enterHeldSince < KeyboardJoinHold) return; // the press must be held
            _enterHeldSince = -1f;
            // The keyboard is taken from the first player before it is handed to the joiner, who
            // then uses keyboard and mouse.
            first.AssignDevices(false, first_);
            Join(true, null);
        }

        private void Join(bool keyboardMouse, Gamepad pad)
        {
            if (ChooseJoiner == null) { Arrive(keyboardMouse, pad, Arrival.Beside); return; }

            // While a choice is open, WatchForJoin is skipped, so a second device cannot start
            // another join.
            _joining = true;
            JoiningPad = pad;
            JoiningWithKeyboard = keyboardMouse;
            _seats[0].Hud.SetJoinHint(null);
            ChooseJoiner(choice =>
            {
                _joining = false;
                if (choice == Arrival.None)
                {
                    // A cancelled keyboard join gives the keyboard back to the first player, along
                    // with the first pad.
                    if (keyboardMouse) _seats[0].Rig.Input.AssignDevices(true, Gamepad.all.Count > 0 ? Gamepad.all[0] : null);
                    Layout();
                    return;
                }
                Arrive(keyboardMouse, pad, choice);
            });
        }

        private void Arrive(bool keyboardMouse, Gamepad pad, Arrival arrival)
        {
            var first = _seats[0].Rig.Root.transform;
            var descending = arrival == Arrival.Falling;
            // The joiner appears to the first player's right, 0.2 above the ground, or 32 up when
            // falling.
            var at = first.position + first.right * joinSideOffset + Vector3.up * (descending ? FallHeight : 0.2f);
            var seat = AddPlayer(at, first.rotation);

            if (descending)
                seat.Rig.Root.AddComponent<DralaRia.Game.Intro.LandingPuff>().Init(seat.Rig.Motor, _context);

            seat.Rig.Input.AssignDevices(keyboardMouse, pad);
            seat.Hud.ShowHelp(10f);

            _context.Players.ToastAll(_text.Format("hud.player_joined", _seats.Count.ToString()), "person");
            _context.Log.Info($"Player {_seats.Count} joined with {(keyboardMouse ? "keyboard + mouse" : pad?.displayName)}");
            Layout();

            JoinerArrived?.Invoke(seat.Rig);
        }

        /// <summary>
        /// Sets the first player's view while a screen is shared: the top half of the
        /// screen and the split lens while sharing, the whole screen when not.
        /// </summary>
        public void ShareScreenWithJoiner(bool sharing)
        {
            if (_seats.Count == 0) return;
            var view = sharing ? TopView : FullView;
            _seats[0].Camera.rect = view;
            _seats[0].Camera.fieldOfView = sharing ? 45f : 60f;
            _seats[0].Hud.SetViewport(view, sharing);
            _seats[0].Hud.SetJoinHint(null);
        }

        /// <summary>
        /// Freezes and thaws the world for everyone: every camera stops rendering, every
        /// HUD stops drawing and time stands still. Used by the clean-flow screens, where
        /// the players must not be looking at their game behind them.
        /// </summary>
        public void Pause(bool paused)
        {
            if (paused == _paused) return;
            // An open menu pause is ended first so that its scale, not zero, is what this pause
            // saves and restores.
            StopMenuPause();
            _paused = paused;
            // Whatever the time scale was must come back exactly after a pause.
            if (paused) _timeScaleWas = Time.timeScale;
            Time.timeScale = paused ? 0f : _timeScaleWas;
            foreach (var seat in _seats)
            {
                seat.Camera.enabled = !paused;
                var listener = seat.Camera.GetComponent<AudioListener>();
                if (listener != null) listener.enabled = !paused;
                seat.Hud.enabled = !paused;
            }
        }

        /// <summary>
        /// A player standing in their own menu stops time entirely for that
        /// player: readings, forms and wheels wait for as
        /// long as they are thought about. Two players stay in motion around the
        /// thinking partner, so this is the single-player case only.
        /// </summary>
        private bool _menuPaused;
        private float _menuScaleWas = 1f;

        private void HoldStillInMenu()
        {
            var peek = _seats[0].Rig.Local;
            // Not while they are picking up a friend, and not over a freeze.
            var peeking = !_paused && !_joining && _seats.Count == 1 && peek != null
                && peek.Menu.IsOpen;
            // Acts only on a change, so the saved time scale is read once when the menu opens.
            if (peeking == _menuPaused) return;
            if (peeking) { _menuPaused = true; _menuScaleWas = Time.timeScale; Time.timeScale = 0f; }
            else StopMenuPause();
        }

        private void StopMenuPause()
        {
            if (!_menuPaused) return;
            _menuPaused = false;
            // A saved zero would leave the world frozen, so it is replaced by 1.
            Time.timeScale = _menuScaleWas > 0f ? _menuScaleWas : 1f;
        }

        /// <summary>
        /// Time is given back if this object goes while a menu has it stopped.
        /// </summary>
        private void OnDestroy() => StopMenuPause();

        private Seat AddPlayer(Vector3 position, Quaternion rotation)
        {
            var n = _seats.Count;
            var rig = PlayerFactory.Create(_context, n, position, rotation);
            if (_sea != null) rig.Root.AddComponent<Swimmer>().Init(_sea, rig.Motor, rig.Local, rig.Hands, _text);

            var camera_ = new GameObject($"PlayerCamera{n + 1}");
            var camera = camera_.AddComponent<Camera>();
            // Only the first camera carries the main tag and the audio listener, so there is one
            // listener at most.
            if (n == 0) { camera_.tag = "MainCamera"; camera_.AddComponent<AudioListener>(); }
            camera.clearFlags = RenderSettings.skybox != null ? CameraClearFlags.Skybox : CameraClearFlags.SolidColor;
            camera.backgroundColor = GreyboxPalette.Sky;
            camera.fieldOfView = 60f;
            camera.nearClipPlane = 0.1f;
            camera.farClipPlane = 400f;
            RenderStyle.ConfigureCamera(camera);
            camera_.AddComponent<ThirdPersonCamera>().Init(rig.Root.transform, rig.Input);
            if (_sea != null) camera_.AddComponent<UnderwaterView>().Init(_sea);
            rig.Input.SetViewReference(camera.transform);
            rig.Snapper.UseView(camera);
            // The booth studio lives ON the camera (BOOTH_STUDIO.md): it needs this player's look axis.
            camera_.AddComponent<BoothStudio>().Init(_context, rig.Local, camera, rig.Root.GetComponent<KawaiiAvatar>());
            var home = new GameObject($"HUD{n + 1}").AddComponent<GreyboxHud>();
            home.Init(_text, _context.Fonts, rig.Local, rig.Interactor, rig.Hands, rig.Input, _context.Story.Progress.Missions);

            var seat = new Seat { Rig = rig, Camera = camera, Hud = home };
            _seats.Add(seat);
            return seat;
        }

        private void Layout()
        {
            var split = _seats.Count > 1;
            GraphicsQuality.SetSplit(split);
            for (var k = 0; k < _seats.Count; k++)
            {
                var view = split ? (k == 0 ? TopView : BottomView) : FullView;
                _seats[k].Camera.rect = view;
                // Half a screen has half the height: a wider lens keeps the same stride
                // from filling twice the fraction of what you can see.
                _seats[k].Camera.fieldOfView = split ? 45f : 60f;
                _seats[k].Hud.SetViewport(view, split);
                _seats[k].Hud.SetJoinHint(null);
            }
            // The join hint shows only while one player is on screen.
            if (!split) _seats[0].Hud.SetJoinHint(_text.Get("hud.join_hint"));
        }
    }
}
