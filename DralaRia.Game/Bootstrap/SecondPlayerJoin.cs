/*
 * Brings a second local player into the game in seat 1. Begin runs an intro flow on a shared
 * screen that takes input only from the joining device. Finish either loads an existing
 * character's save and its look, or makes a new save and roster entry, then reports the arrival
 * kind to the callback. Arrived is called later with her rig: it applies her gender to the avatar
 * and, if she is still unnamed, adds a naming prompt whose result reaches Named, which saves the
 * save and the roster. Every save and load blocks on its async call.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DralaRia.Core.Services;
using DralaRia.Game.Characters;
using DralaRia.Game.Intro;
using DralaRia.Game.Player;
using DralaRia.Game.Story;
using DralaRia.Persistence;
using DralaRia.Persistence.Migrations;
using DralaRia.Persistence.Model;
using DralaRia.Persistence.Storage;
using DralaRia.Progression.Onboarding;
using UnityEngine;

namespace DralaRia.Game.Bootstrap
{
    /// <summary>
    /// Brings the second player in: has her choose, or make, her <b>own</b>
    /// character, and runs her first meeting on the shared screen.
    ///
    /// Her run is the same first meeting, minus the server questions the hosting
    /// player was already asked. Her saves stay hers.
    /// </summary>
    public sealed class SecondPlayerJoin
    {
        // The seat the co-op layer reserves for the arriving player.
        private const int Seat = 1;

        private readonly GameContext _context;
        private readonly LocalCoop _coop;
        private readonly RosterStore _rosters;
        private readonly ProfileRoster _roster;
        private readonly SaveService _saves;
        private readonly FirstNameList _names;
        private readonly string _playerOneSlot;
        private readonly Core.Logging.ILog _log;

        private string _guestSlot;
        private SaveGame _guestSave;
        private Soul _guestSoul;

        public SecondPlayerJoin(GameContext context, LocalCoop coop, ISaveStorage storage,
            RosterStore rosters, ProfileRoster roster, FirstNameList names, string playerOneSlot)
        {
            _context = context;
            _coop = coop;
            _rosters = rosters;
            _roster = roster;
            // The cast selects the SaveSerializer overload that takes a migration sequence; none
            // are supplied.
            _saves = new SaveService(storage, new SaveSerializer((System.Collections.Generic.IEnumerable<ISaveMigration>)null, 1), new SystemClock());
            _names = names;
            _playerOneSlot = playerOneSlot;
            _log = context.Log;
        }

        public void Begin(Action<LocalCoop.Arrival> done)
        {
            // Choose the joiner's own character, or make a new one. She is shown
            // only the characters other than the one player one is playing.
            var others = _roster.Characters.FindAll(c => c.Slot != _playerOneSlot);

            // Every roster name, plus player one's current name, is marked taken so a new
            // character cannot reuse it.
            var taken = new TakenNames();
            foreach (var c in _roster.Characters) taken.Add(c.Name);
            if (_context.Story.Progress.Soul.CharacterName != null) taken.Add(_context.Story.Progress.Soul.CharacterName);

            _guestSoul = new Soul();
            var flow = new IntroFlow(_names, taken, _guestSoul,
                characters: others.ConvertAll(c => c.Name), current: -1);
            flow.Join();

            // She walks in as herself: her own looks, not the day's choices.
            _context.Story.Progress.Looks.Replace(Seat, null);

            // Finish turns the shared screen off again on every path.
            _coop.ShareScreenWithJoiner(true);

            var director = new GameObject("PlayerTwoIntro").AddComponent<IntroDirector>();
            director.ShareScreen(LocalCoop.JoinerView, _coop.JoiningWithKeyboard);
            // Only the joining pad, or the keyboard, drives this intro.
            director.OnlyFrom(_coop.JoiningPad, _coop.JoiningWithKeyboard);
            director.Init(_context, flow, _names, languages: null,
                finished: f => Finish(f, others, done),
                seat: Seat);
        }

        private void Finish(IntroFlow flow, List<RosterEntry> others, Action<LocalCoop.Arrival> done)
        {
            _coop.ShareScreenWithJoiner(false);
            // When cancelled, she does not arrive and nothing is saved.
            if (flow.Cancelled)
            {
                done(LocalCoop.Arrival.None);
                return;
            }

            if (flow.Picked >= 0)
            {
                // Picked indexes the filtered others list, in the same order as the names given to
                // the flow, not the full roster.
                var slot = others[flow.Picked].Slot;
                try
                {
                    // If the read fails, the error is logged and she still joins Beside, with the
                    // look cleared earlier.
                    _guestSave = _saves.LoadOrCreateAsync(slot, CancellationToken.None).GetAwaiter().GetResult();
                    _guestSlot = slot;
                    Dictionary<string, string> look = null;
                    // Looks are stored under key "0", the same key SaveGuest writes.
                    _guestSave.Wardrobe?.Looks?.TryGetValue("0", out look);
                    _context.Story.Progress.Looks.Replace(Seat, look);
                }
                catch (Exception e) { _log.Error($"Could not read player 2's save '{slot}': {e.Message}"); }
                _log.Info($"Player 2 is {others[flow.Picked].Name}.");
                done(LocalCoop.Arrival.Beside);
                return;
            }

            // A new character gets a fresh slot and a profile id made of 32 hex digits (a GUID in
            // "N" format).
            _guestSlot = _roster.NewSlot();
            _guestSave = new SaveGame
            {
                Identity = { ProfileId = Guid.NewGuid().ToString("N"), Nickname = flow.CharacterName },
                Soul = new SoulSave
                {
                    RealName = flow.RealName,
                    Descended = true,
                    Gender = StoryProgress.GenderName(flow.Gender),
                    Unnamed = _guestSoul.Unnamed,
                },
            };
            // The roster entry is added before both saves. If the roster save fails, it is logged
            // and she still arrives Falling.
            _roster.Put(_guestSlot, flow.CharacterName);
            SaveGuest();
            try { _rosters.SaveAsync(_roster, CancellationToken.None).GetAwaiter().GetResult(); }
            catch (Exception e) { _log.Error($"Could not save the list of characters: {e.Message}"); }
            _log.Info($"Player 2 made {flow.CharacterName}.");
            done(LocalCoop.Arrival.Falling);
        }

        /// <summary>
        /// Her own gender, and the naming prompt for a name she has not kept yet.
        /// </summary>
        public void Arrived(PlayerRig rig)
        {
            if (rig == null) return;

            // Gender comes from the loaded save first, and from the intro's soul only when the
            // save gives none.
            var gender = _guestSave?.Soul != null ? StoryProgress.GenderFrom(_guestSave.Soul.Gender) : CharacterGender.Unset;
            if (gender == CharacterGender.Unset && _guestSoul != null) gender = _guestSoul.Gender;
            var avatar = rig.Root.GetComponent<KawaiiAvatar>();
            if (avatar != null && gender != CharacterGender.Unset)
                avatar.FollowGender(() => (_guestSoul != null && _guestSoul.Gender != CharacterGender.Unset ? _guestSoul.Gender : gender) != CharacterGender.Woman);

            if (_guestSoul == null || !_guestSoul.Unnamed) return;

            var taken = new TakenNames();
            // Her own slot is left out, so her current name does not count as taken against her.
            foreach (var c in _roster.Characters) if (c.Slot != _guestSlot) taken.Add(c.Name);
            if (_context.Story.Progress.Soul.CharacterName != null) taken.Add(_context.Story.Progress.Soul.CharacterName);
            var rng = new System.Random(Environment.TickCount);
            rig.Root.AddComponent<NamingPrompt>().Init(_context, rig, _guestSoul,
                candidate => NameRules.CheckCharacterName(candidate, taken),
                () => NameRules.Suggest(_names.Suggestions, rng, taken),
                Named);
        }

        private void Named(string name)
        {
            // The roster is updated even if no save was loaded.
            _roster.Put(_guestSlot, name);
            if (_guestSave != null)
            {
                _guestSave.Identity.Nickname = name;
                // Naming also clears Unnamed and writes back the soul's current gender.
                if (_guestSave.Soul != null) { _guestSave.Soul.Unnamed = false; _guestSave.Soul.Gender = StoryProgress.GenderName(_guestSoul.Gender); }
            }
            SaveGuest();
            try { _rosters.SaveAsync(_roster, CancellationToken.None).GetAwaiter().GetResult(); }
            catch (Exception e) { _log.Error($"Could not save the list of characters: {e.Message}"); }
            _log.Info($"Player 2's character is now called {name}.");
        }

        public void SaveGuest()
        {
            // Nothing is written until Finish has loaded or made a save.
            if (_guestSave == null) return;
            try
            {
                // A missing wardrobe or looks dictionary is created before seat 1's current
                // choices are stored under "0".
                var wardrobe = _guestSave.Wardrobe ?? (_guestSave.Wardrobe = new WardrobeSave());
                wardrobe.Looks ??= new Dictionary<string, Dictionary<string, string>>();
                wardrobe.Looks["0"] = _context.Story.Progress.Looks.Choices(Seat);
                _saves.SaveAsync(_guestSlot, _guestSave, CancellationToken.None).GetAwaiter().GetResult();
            }
            catch (Exception e) { _log.Error($"Could not save player 2's character: {e.Message}"); }
        }
    }
}
