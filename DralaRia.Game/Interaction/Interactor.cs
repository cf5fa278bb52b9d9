using System.Collections.Generic;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Controls;
using DralaRia.Game.Player;
using DralaRia.Game.Sounds;
using DralaRia.Game.UI;
using DralaRia.Game.World;
using UnityEngine;

namespace DralaRia.Game.Interaction
{
    /// <summary>
    /// The player's will in this world. Sends input to whichever screen is open, and otherwise finds
    /// the best thing in reach to use.
    /// </summary>
    public sealed class Interactor : MonoBehaviour
    {
        [SerializeField] private float reach = 2.2f;
        [SerializeField] private float dialogueRange = 4.5f;

        private const float EyeHeight = 1.45f;
        private const float RestingPitch = 12f;
        private const float InteriorsWestOf = -1300f;

        private readonly Collider[] _overlaps = new Collider[256];
        private Transform _view;
        private GameContext _context;
        private IPlayerInputSource _input;
        private LocalPlayer _player;
        private PlayerMotor _motor;

        public IInteractable Current { get; private set; }
        public GameContext Context => _context;
        public Transform Root => transform;
        public Transform View => _view;
        public LocalPlayer Player => _player;

        public void Init(GameContext context, IPlayerInputSource input, LocalPlayer player)
        {
            _context = context;
            _input = input;
            _player = player;
            _motor = GetComponent<PlayerMotor>();
        }

        public void UseView(Transform view) => _view = view;

        private void Update()
        {
            if (_input == null) return;
            PlayerInputFrame frame = _input.Current;
            DialogueController dialogue = _player.Dialogue;
            WardrobeMenu wardrobe = _player.WardrobeMenu;

            // Arrival is checked every frame before any screen takes input, so the toast appears
            // even while a menu is open.
            if (_context != null && _player.Map.Arrive(transform.position))
                _player.Toasts.Push(_context.Text.Get("toast.map.arrived"), "pin");

            if (_player.Map.IsOpen || _player.Menu.IsOpen)
            {
                Current = null;
                HandleMenu(frame);
                return;
            }

            if (_player.Activity.IsOpen)
            {
                Current = null;
                _player.Activity.Handle(frame, Time.time, Time.deltaTime);
                return;
            }

            TestBench bench = _player.TestBench;
            if (bench.IsOpen || bench.Waiting)
            {
                Current = null;
                bench.Handle(frame, Time.time, _player.Activity.IsOpen);
                // When the bench closes and nothing opens in its place, input falls through to the
                // screens below in this same frame.
                if (bench.IsOpen || _player.Activity.IsOpen) return;
            }

            // The form owns the screen while it is up; so does the naming screen.
            FeedbackForm form = _player.Feedback;
            if (form.IsOpen || form.HidesHud)
            {
                Current = null;
                form.Handle(frame, Time.time);
                return;
            }
            if (_player.Naming.IsOpen)
            {
                Current = null;
                _player.Naming.Handle(frame);
                return;
            }

            // The account has its own screen: there is nothing else to reach for while it is up.
            if (_player.Account.IsOpen)
            {
                Current = null;
                _player.Account.Handle(frame, Time.time);
                return;
            }

            TimeDial dial = _player.TimeDial;
            if (dial.IsOpen)
            {
                Current = null;
                if (frame.BackPressed) { dial.Close(); return; }
                if (frame.HasDigit) { dial.Type(frame.TypedDigit); return; }
                if (frame.MenuStep != 0) { dial.Turn(-frame.MenuStep); return; }
                if (frame.MenuStepX != 0) { dial.MoveSelection(frame.MenuStepX); return; }
                if (frame.UsePressed) { dial.Confirm(); return; }
                // A dial should not follow the avatar around, so it closes once we walk away from it.
                if (dial.Anchor == null || Vector3.Distance(dial.Anchor.position, transform.position) > dialogueRange) dial.Close();
                return;
            }

            WardrobeMenu wm = wardrobe;
            if (wm.IsOpen)
            {
                Current = null;
                // The look stick spins the wardrobe on every frame, alongside whichever key is
                // also pressed.
                if (Mathf.Abs(frame.Look.x) > 0.001f) wm.Spin(frame.Look.x * 4f);
                if (frame.BackPressed) { wm.Close(); return; }
                if (frame.ChoiceNumber > 0) { wm.Select(frame.ChoiceNumber - 1); return; }
                if (frame.MenuStep != 0) { wm.MoveSelection(frame.MenuStep); return; }
                if (frame.MenuStepX != 0) { wm.Change(frame.MenuStepX); return; }
                if (frame.UsePressed) { wm.Activate(); return; }
                if (wm.Anchor == null || Vector3.Distance(wm.Anchor.position, transform.position) > dialogueRange) wm.Close();
                return;
            }

            if (dialogue.IsOpen)
            {
                Current = null;
                if (frame.BackPressed) { dialogue.Close(); return; }
                if (frame.ChoiceNumber > 0 && dialogue.HasChoices) { dialogue.Choose(frame.ChoiceNumber - 1); return; }
                if (frame.MenuStep != 0 && dialogue.HasChoices) { dialogue.MoveSelection(frame.MenuStep); return; }
                if (frame.UsePressed) { dialogue.Advance(); return; }
                if (dialogue.Anchor == null || Vector3.Distance(dialogue.Anchor.position, transform.position) > dialogueRange) dialogue.Close();
                return;
            }

            // The sky keeps until we walk off or press back; it is not in the way of anything else.
            SkyView sky = _player.SkyView;
            if (sky.IsShowing(Time.time))
            {
                // The sky does not consume input; only a press of back ends the frame here, while
                // walking away lets the rest of the frame go on.
                if (frame.BackPressed || Vector3.Distance(sky.At, transform.position) > dialogueRange)
                {
                    sky.Hide(Time.time);
                    if (frame.BackPressed) return;
                }
            }

            // The star menu and the map, either of which may be opened from anywhere.
            if (frame.MenuPressed || frame.PausePressed || frame.MapPressed)
            {
                Current = null;
                if (frame.MenuPressed || frame.PausePressed) _player.Menu.Open();
                else OpenMap();
                return;
            }

            // He is lying down: no looking for things to touch.
            if (_motor != null && _motor.IsKnockedOut)
            {
                Current = null;
                return;
            }

            // West of the line lie the interiors: back takes you out.
            if (frame.BackPressed && (_motor == null || !_motor.IsSeated) && transform.position.x < InteriorsWestOf)
                if (LeaveBuilding()) return;

            // Seated, the seat is what we use; otherwise the best thing in reach.
            Current = _motor != null && _motor.IsSeated ? (IInteractable)_motor.Seat : FindBest();
            // With nothing around, the same button uses what he is carrying.
            if (frame.UsePressed && Current == null && _player.Tool != null && _player.Tool.Held != null) _player.Tool.Use();

            if (frame.UsePressed && Current != null)
            {
                // Using anything but a telescope hides the sky.
                if (sky.IsShowing(Time.time) && !(Current is DralaRia.Game.Sky.Telescope)) sky.Hide(Time.time);
                Current.Interact(this);
                // The event is published after Interact, with the candidate found this frame.
                _context.Events.Publish(new InteractedEvent(Current.InteractableId, Current.Verb, _player.Index));
            }
        }

        /// <summary>Out the nearest exit door that can be used.</summary>
        private bool LeaveBuilding()
        {
            Doorway exit = null;
            // Only exits within 60 m are considered, compared as squared distances to avoid a
            // square root.
            float best = 60f * 60f;
            foreach (Doorway d in FindObjectsByType<Doorway>(FindObjectsSortMode.None))
            {
                // Only doorways whose id ends in ".exit" lead out; a door that refuses this
                // interactor is passed over.
                if (d == null || !d.InteractableId.EndsWith(".exit") || !d.CanInteract(this)) continue;
                float dist = (d.transform.position - transform.position).sqrMagnitude;
                if (dist >= best) continue;
                best = dist;
                exit = d;
            }
            if (exit == null) return false;
            Current = null;
            exit.Interact(this);
            _context?.Events.Publish(new InteractedEvent(exit.InteractableId, exit.Verb, _player.Index));
            return true;
        }

        /// <summary>
        /// Zoom must not run away with itself, so a mouse wheel makes one careful order instead of a
        /// torrent of them: one per notch, not per frame, which is what the scroll arrives as.
        /// </summary>
        private float _lastMapWheel = -10f;
        private float MapWheel(float wheel)
        {
            // Values of at least 1 come from a stick and pass through unchanged; a fraction is
            // treated as a wheel notch and turned into a single step of plus or minus 1.
            if (wheel == 0f || Mathf.Abs(wheel) >= 1f) return wheel;        // a stick is a pacing, not a notch
            // Further fractions within 0.08 s of the last notch count as zero. Unscaled time keeps
            // this working while the game is paused.
            if (Time.unscaledTime - _lastMapWheel < 0.08f) return 0f;
            _lastMapWheel = Time.unscaledTime;
            return Mathf.Sign(wheel);
        }

        private void HandleMenu(PlayerInputFrame frame)
        {
            MapScreen map = _player.Map;
            if (map.IsOpen)
            {
                // Back, the map button and the star key all close it.
                if (frame.BackPressed || frame.MapPressed || frame.MenuPressed) { map.Close(); return; }
                // No sheet yet: take the one where we stand.
                if (map.Sheet == null)
                {
                    map.Attach(_context?.Maps?.SheetAt(transform.position));
                    return;
                }
                if (frame.MapTap.HasValue) map.PointAtScreen(frame.MapTap.Value);
                map.Handle(frame.Pan, MapWheel(frame.Zoom) + frame.ZoomStep, frame.GrabRight, frame.GrabLeft, Time.unscaledDeltaTime);
                if (frame.AltPressed || frame.UsePressed) map.ToggleWaypoint();
                return;
            }

            GameMenu menu = _player.Menu;
            // The backpack is its own page.
            if (menu.ShowingBackpack)
            {
                HandleBackpack(frame, menu);
                return;
            }
            // The collections are their own page too.
            if (menu.ShowingCollections)
            {
                // The shelf count is read fresh every frame so picking and moving stay within what
                // is carried now.
                int carried = _context?.Collections != null ? _context.Collections.For(_player.Index).Count : 0;
                if (frame.MenuPressed) { menu.Close(); return; }
                if (frame.BackPressed) { menu.CloseCollections(); return; }
                if (frame.ChoiceNumber > 0) { menu.PickShelf(frame.ChoiceNumber - 1, carried); return; }
                if (frame.MenuStep != 0) { menu.MoveShelf(frame.MenuStep, carried); return; }
                if (frame.MenuStepX != 0) menu.TurnPage(frame.MenuStepX);
                return;
            }
            menu.CanLoad = _context?.Saves != null && _context.Saves.HasCopy;
            IReadOnlyList<GameMenu.Row> rows = menu.Rows;
            // A click came in from the page: that row is the one it meant.
            if (menu.Clicked >= 0)
            {
                int clicked = menu.Clicked;
                // The click is cleared before it is acted on, so it fires once even if the row
                // index is out of range.
                menu.Clicked = -1;
                // A click past the last row is dropped, and keys are not read this frame.
                if (clicked < rows.Count) { menu.Select(clicked); Activate(menu, 0); return; }
            }
            else
            {
                if (frame.MenuPressed) { menu.Close(); return; }                    // the star toggles the menu
                if (frame.BackPressed) { menu.Back(); return; }
                if (frame.MapPressed) { menu.Close(); OpenMap(); return; }          // and reaches the map
                if (frame.ChoiceNumber > 0 && frame.ChoiceNumber <= rows.Count) { menu.Select(frame.ChoiceNumber - 1); Activate(menu, 0); return; }
                if (frame.MenuStep != 0) { menu.MoveSelection(frame.MenuStep); return; }
                // A volume row moves with a sideways key or a turn of the wheel.
                if (menu.OnVolume && (frame.MenuStepX != 0 || frame.WheelStep != 0))
                {
                    int step = frame.MenuStepX != 0 ? frame.MenuStepX : frame.WheelStep;
                    if (menu.Current == GameMenu.Row.Music) SoundVolumes.ChangeMusic(_context?.Sound, step);
                    else SoundVolumes.ChangeEffects(_context?.Sound, step);
                    return;
                }
                // A row whose value changes both ways is changed by a sideways key, not by moving past it.
                if (frame.MenuStepX != 0 && menu.Showing != GameMenu.MenuPage.Main) { Activate(menu, frame.MenuStepX); return; }
                if (frame.UsePressed || frame.AltPressed) Activate(menu, 0);
            }
        }

        private void Activate(GameMenu menu, int side)
        {
            // A row whose value changes both ways takes the side the keys say it was pressed from.
            if (side != 0 && !ChangesSideways(menu.Current)) return;
            switch (menu.Current)
            {
                case GameMenu.Row.Continue:
                    menu.Close();
                    return;
                case GameMenu.Row.Map:
                    menu.Close();
                    OpenMap();
                    return;
                case GameMenu.Row.Collections:
                    if (_context?.Collections == null) return;
                    menu.OpenCollections();
                    return;
                case GameMenu.Row.Backpack:
                    menu.OpenBackpack();
                    return;
                case GameMenu.Row.Save:
                {
                    bool saved = _context?.Saves != null && _context.Saves.Save();
                    menu.Close();
                    _player.Toasts.Push(_context?.Text.Get(saved ? "toast.game_saved" : "toast.game_save_failed"), saved ? "star" : null);
                    return;
                }
                case GameMenu.Row.Load:
                    if (_context?.Saves == null || !_context.Saves.HasCopy) return;
                    // Loading over the game is not small: it asks twice.
                    if (!menu.LoadArmed) { menu.LoadArmed = true; return; }
                    // On success the menu is left as it is; only a failure closes it and shows a
                    // toast.
                    if (!_context.Saves.Load()) { menu.Close(); _player.Toasts.Push(_context.Text.Get("toast.game_load_failed"), null); }
                    return;
                case GameMenu.Row.Options:
                    menu.OpenOptions();
                    return;
                case GameMenu.Row.Title:
                case GameMenu.Row.Quit:
                    menu.Ask(menu.Current);        // putting the game down is not small: it asks twice
                    return;
                case GameMenu.Row.Minimap:
                    MinimapSetting.Set(_player.Index, !MinimapSetting.IsOn(_player.Index));
                    return;
                case GameMenu.Row.Graphics:
                    // Graphics has three levels: a step right adds 1 and a step left adds 2, both
                    // modulo 3, so from level 0 left goes to 2 and right to 1.
                    GraphicsQuality.Choose((GraphicsLevel)(((int)GraphicsQuality.Level + (side < 0 ? 2 : 1)) % 3));
                    return;
                case GameMenu.Row.Toon:
                    WorldToon.Set(!WorldToon.On);
                    return;
                case GameMenu.Row.FullScreen:
                    Screen.fullScreen = !Screen.fullScreen;
                    return;
                case GameMenu.Row.Language:
                    ChangeLanguage(menu, side);
                    return;
                case GameMenu.Row.Help:
                    menu.Close();
                    menu.HelpAsked = true;
                    return;
                case GameMenu.Row.Back:
                    menu.Back();
                    return;
                case GameMenu.Row.No:
                    // A sideways key moves between Yes and No; only a press in place answers No.
                    if (side == 0) menu.Back(); else menu.MoveSelection(side);
                    return;
                case GameMenu.Row.Yes:
                    if (side != 0) { menu.MoveSelection(side); return; }
                    // Quit leaves the game; the other question goes back to the title.
                    GameMenu.Row asked = menu.Asking;
                    menu.Close();
                    if (asked == GameMenu.Row.Quit) GameSession.Quit(); else _context?.Session?.ToTitle();
                    return;
                case GameMenu.Row.Music:
                case GameMenu.Row.Effects:
                    return;
                default:
                    menu.Close();
                    return;
            }
        }

        /// <summary>Rows whose value changes move with a sideways key; the rest are acted on in place.</summary>
        private static bool ChangesSideways(GameMenu.Row row) =>
            row == GameMenu.Row.Minimap || row == GameMenu.Row.Graphics || row == GameMenu.Row.Toon ||
            row == GameMenu.Row.FullScreen || row == GameMenu.Row.Language || row == GameMenu.Row.Yes || row == GameMenu.Row.No;

        /// <summary>Through the menu's own pick, so a step onto a language that is not ready passes it by.</summary>
        private void ChangeLanguage(GameMenu menu, int side)
        {
            System.Collections.Generic.IReadOnlyList<DralaRia.Content.GameLanguage> langs = _context?.Session?.Languages?.All;
            if (langs == null || langs.Count == 0) return;
            int at = menu.LanguagePick >= 0 ? menu.LanguagePick : CurrentLanguage(langs);
            if (side != 0)
            {
                // At most one full lap is tried; if no language is ready, the pick lands back
                // where it started.
                for (int tried = 0; tried < langs.Count; tried++)
                {
                    // Adding the count before the modulo keeps the index non-negative when side is
                    // -1: from 0 in a list of 4 this gives 3.
                    at = (at + side + langs.Count) % langs.Count;
                    if (langs[at].Ready) break;
                }
                menu.LanguagePick = at;
                return;
            }
            // Confirming the current or an unready language steps right to the next ready one
            // instead of applying it.
            if (at == CurrentLanguage(langs) || !langs[at].Ready) { ChangeLanguage(menu, 1); return; }
            menu.Close();
            _context.Session.ChangeLanguage(langs[at].Code);
        }

        private int CurrentLanguage(System.Collections.Generic.IReadOnlyList<DralaRia.Content.GameLanguage> languages)
        {
            // When no code matches the text language, the first entry counts as current.
            for (int i = 0; i < languages.Count; i++) if (languages[i].Code == _context.Text.Language) return i;
            return 0;
        }

        private void HandleBackpack(PlayerInputFrame frame, GameMenu menu)
        {
            // A copy of the carried items, so the pocket index is checked against the same list it
            // reads from.
            System.Collections.Generic.List<DralaRia.Missions.Definitions.PrizeDefinition> held =
                _player.Backpack != null ? new System.Collections.Generic.List<DralaRia.Missions.Definitions.PrizeDefinition>(_player.Backpack.Carried())
                                        : new System.Collections.Generic.List<DralaRia.Missions.Definitions.PrizeDefinition>();
            // The pocket index is brought within the count before it is used, keeping
            // held[menu.Pocket] in range when the list shrinks.
            menu.KeepPocketWithin(held.Count);
            if (frame.MenuPressed) { menu.Close(); return; }
            if (frame.BackPressed) { menu.CloseBackpack(); return; }
            if (frame.MenuStep != 0) { menu.MovePocket(frame.MenuStep, held.Count); return; }
            if ((frame.UsePressed || frame.AltPressed) && held.Count > 0 && _player.Tool != null)
            {
                DralaRia.Missions.Definitions.PrizeDefinition item = held[menu.Pocket];
                // Using the item already in hand puts it away; any other item is taken out in its
                // place.
                if (_player.Tool.Held != null && _player.Tool.Held.Id == item.Id) _player.Tool.PutAway(true);
                else _player.Tool.TakeOut(item);
                menu.Close();
            }
        }

        private void OpenMap() => _player.Map.Open(_context?.Maps?.SheetAt(transform.position), transform.position);

        private IInteractable FindBest()
        {
            // The sphere is centred about waist high and 0.4 of reach ahead, so it covers more in
            // front than behind; triggers are included and every layer is tested.
            int n = Physics.OverlapSphereNonAlloc(transform.position + Vector3.up * 0.9f + transform.forward * (reach * 0.4f),
                                                  reach, _overlaps, ~0, QueryTriggerInteraction.Collide);
            IInteractable best = null;
            float bestScore = float.MaxValue;
            for (int i = 0; i < n; i++)
            {
                // Several colliders can belong to one interactable, so the same candidate may be
                // scored more than once; only a strictly lower score replaces the best.
                IInteractable candidate = _overlaps[i].GetComponentInParent<IInteractable>();
                if (candidate == null || !candidate.CanInteract(this)) continue;

                Vector3 point = candidate.InteractionPoint;
                Vector3 toItem = point - transform.position;
                toItem.y = 0f;
                float distance = toItem.magnitude;
                // At under 1 cm the direction is meaningless, so an item at the player's own
                // position counts as straight ahead.
                float facing = distance > 0.01f ? Vector3.Dot(transform.forward, toItem / distance) : 1f;
                // A spot we are standing on is our own even though we are facing away.
                bool standingOn = candidate is ActivitySpot spot && spot.StandsAt(transform.position);
                // Within 2.2 m an item up to about 107 degrees off forward (cosine -0.3) still
                // counts; further out it must lie within about 75 degrees (cosine 0.25).
                float minFacing = distance < 2.2f ? -0.3f : 0.25f;
                if (facing < minFacing && !standingOn) continue;

                // Score by angle from where the eyes point, not by where the body faces.
                float score = distance + Mathf.Acos(Mathf.Min(1f, facing)) * Mathf.Rad2Deg / RestingPitch;
                if (_view != null)
                {
                    // The pitch needed to look from eye height at the point, with the flat
                    // distance floored at 0.3 m so an item almost underfoot does not swing towards
                    // plus or minus 90 degrees.
                    float wanted = Mathf.Atan2(point.y - (transform.position.y + EyeHeight), Mathf.Max(distance, 0.3f)) * Mathf.Rad2Deg;
                    // The view's pitch from its forward vector, plus RestingPitch so a camera
                    // tilted down by that much counts as looking straight ahead.
                    float seen = Mathf.Asin(Mathf.Clamp(_view.forward.y, -1f, 1f)) * Mathf.Rad2Deg + RestingPitch;
                    // The gap is capped at 35 degrees, which adds at most 35/8 = 4.375 to the
                    // score, so a high or low item stays reachable rather than being ruled out.
                    score += Mathf.Min(Mathf.Abs(wanted - seen), 35f) / 8f;
                }
                // Followers come last.
                if (candidate is IFollower) score += 1000f;
                // Subtracting 100 puts a spot being stood on ahead of any ordinary item, whose
                // score stays well below that; a follower stood on still trails, since +1000
                // outweighs it.
                if (standingOn) score -= 100f;
                if (score < bestScore) { bestScore = score; best = candidate; }
            }
            return best;
        }
    }
}
