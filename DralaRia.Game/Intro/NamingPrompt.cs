using System;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Player;
using DralaRia.Progression.Onboarding;
using UnityEngine;

namespace DralaRia.Game.Intro
{
    /// <summary>
    /// The name, for a soul that arrived unnamed: the naming card opens on
    /// its own once the player stands on the ground with nothing else open,
    /// after the tutorial has had its turn.
    /// </summary>
    public sealed class NamingPrompt : MonoBehaviour
    {
        private const float Delay = 1.5f;

        /// <summary>
        /// True while an unnamed soul is waiting for its naming card.
        /// </summary>
        public static bool Waiting { get; private set; }

        private GameContext _context;
        private PlayerRig _rig;
        private Soul _soul;
        private Func<string, CharacterNameVerdict> _check;
        private Func<string> _suggest;
        private Action<string> _named;
        private float _readyAt = -1f;

        public void Init(GameContext context, PlayerRig rig, Soul soul,
                         Func<string, CharacterNameVerdict> check,
                         Func<string> suggest, Action<string> named)
        {
            _context = context;
            _rig = rig;
            _soul = soul;
            _check = check;
            _suggest = suggest;
            _named = named;
            // Static, so only one prompt at a time should be live; OnDestroy clears it.
            Waiting = soul != null && soul.Unnamed;
            if (!Waiting) Destroy(this); // nothing waiting on a card
        }

        private void Update()
        {
            // Named destroys this only at the end of the frame, so the card must not open again
            // in the frame the name was given.
            if (_soul == null || _rig == null || !_soul.Unnamed) return;
            LocalPlayer player = _rig.Local;
            // The open card keeps the countdown from restarting while it shows.
            if (player.Naming.IsOpen) return;

            // the tutorial gets first word, whenever it's still on
            if (!_soul.TutorialDone && _rig.Root.GetComponent<TutorialGuide>() != null ||
                !_rig.Motor.IsGrounded || player.IsInMenu ||
                player.Dialogue.IsOpen || player.Activity.IsOpen)
            {
                _readyAt = -1f;
                return;
            }

            if (_readyAt < 0f) _readyAt = Time.time + Delay;
            if (Time.time < _readyAt) return;

            // The last argument asks for a gender only when none is set.
            player.Naming.Open(_soul.CharacterName, _check, _suggest, Named, _soul.Gender == default(CharacterGender));
        }

        private void Named(string name, CharacterGender gender)
        {
            // Clothes are chosen before the name is stored, for this player's index.
            IntroDirector.DressFor(_context.Story.Progress.Looks, _rig.Local.Index, gender);
            _soul.Name(name, gender);
            _named?.Invoke(name);
            _rig.Local.Toasts.Push(_context.Text.Format("naming.done", name), "sparkle");
            Destroy(this); // named: nothing left to prompt
        }

        private void OnDestroy() => Waiting = false;
    }
}
