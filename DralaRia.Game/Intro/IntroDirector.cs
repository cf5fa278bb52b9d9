/*
 * Runs the opening interview screen over a 3D cosmos stage. Init must run first: it builds a
 * camera, the CosmosStage and IntroSounds, and until it does, Update and OnGUI return at once.
 * Each Update reads IntroInput and routes it by the IntroFlow's current step to picking, typing or
 * modelling handlers that call the flow. It then ticks the flow, calls Enter when the step
 * changes, and moves the camera, while OnGUI draws that step's panel in reference units. When the
 * flow is over, Finish tears down the stage and camera and hands the flow to the callback;
 * shared-screen mode leaves global fog, glow and the camera tag alone.
 */
using System;
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Controls;
using DralaRia.Game.UI;
using DralaRia.Game.World;
using DralaRia.MiniGames.Questions;
using DralaRia.Progression.Appearance;
using DralaRia.Progression.Onboarding;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace DralaRia.Game.Intro
{
    /// <summary>
    /// The opening interview, drawn over the cosmos stage. What happens next is decided by
    /// <see cref="IntroFlow"/>.
    /// </summary>
    public sealed class IntroDirector : MonoBehaviour
    {
        /// <summary>
        /// Entries of the title menu. Enter rebuilds _titleOptions from these for each visit to the
        /// title, ChooseTitle maps each one to a flow call, and TitleKey maps each one to its text
        /// key.
        /// </summary>
        private enum TitleOption { Begin, Continue, NewCharacter, Replay, Language, Graphics, Quit }
        /// <summary>
        /// Characters per second for Reveal's typewriter effect; for example, half a second after a
        /// prompt appears, floor(0.5 × 45) = 22 characters are shown.
        /// </summary>
        private const float RevealPerSecond = 45f;

        /// <summary>
        /// Owned by this component: it is made with HideAndDontSave in RoundedTexture, so
        /// DestroyTextures has to destroy it explicitly.
        /// </summary>
        private Texture2D _roundTexture;
        /// <summary>
        /// Loaded lazily on the first title draw; while it is null, DrawTitle falls back to the
        /// bobbing lettered title from DrawTextTitle.
        /// </summary>
        private TitleLogo _titleLogo;
        /// <summary>
        /// All of these are built together in EnsureStyles on the first OnGUI call, and a non-null
        /// _round marks them ready. Several of them (_tagline, _logo, _key, _rowLabel, _rowValue,
        /// _hint) have their text colour changed by drawing code, so each of those callers sets the
        /// colour before use or restores it afterwards.
        /// </summary>
        private GUIStyle _round, _logo, _logoShadow, _tagline, _voice, _option, _optionLit, _optionGlass,
                         _hint, _field, _problem, _key, _name, _line, _rowLabel, _rowValue, _bigName;
        /// <summary>
        /// Shared palette for panels and text. The alpha values of Ink and Night make dark panels
        /// slightly see-through over the 3D stage.
        /// </summary>
        private static readonly Color Ink = new Color(0.10f, 0.11f, 0.20f, 0.92f),
                                      Night = new Color(0.06f, 0.07f, 0.16f, 0.82f),
                                      Sun = new Color(1f, 0.78f, 0.28f),
                                      Soft = new Color(0.86f, 0.89f, 1f),
                                      Coral = new Color(1f, 0.52f, 0.45f),
                                      Glass = new Color(1f, 1f, 1f, 0.12f);

        /// <summary>
        /// Per-letter colours for the lettered title. DrawTextTitle advances through them only on
        /// non-space letters and wraps around with modulo, so a title longer than seven letters
        /// repeats the sequence.
        /// </summary>
        private static readonly Color[] TitleColors =
        {
            new Color(1f, 0.55f, 0.20f), new Color(1f, 0.80f, 0.20f), new Color(0.45f, 0.85f, 0.30f),
            new Color(0.25f, 0.80f, 0.95f), new Color(0.35f, 0.50f, 1f), new Color(0.70f, 0.45f, 1f),
            new Color(1f, 0.45f, 0.70f)
        };

        /// <summary>
        /// Pairs of a style and its base font size, recorded once in EnsureStyles. SetUpright
        /// always scales from the stored base, so switching orientation back and forth never
        /// compounds the 1.3 factor.
        /// </summary>
        private readonly List<ValueTuple<GUIStyle, int>> _readStyles = new List<ValueTuple<GUIStyle, int>>();
        /// <summary>
        /// Polled once per Update. Finish and OnDestroy call Release on it.
        /// </summary>
        private readonly IntroInput _input = new IntroInput();
        /// <summary>
        /// A 40-unit measure in reference units, reused as the screen-edge margin, as the height of
        /// hint and problem lines, and as the landscape key height.
        /// </summary>
        private const float BottomMargin = 40f;
        /// <summary>
        /// Height of one option row. Options spaces rows 84 units apart, which leaves a 14-unit gap
        /// between them.
        /// </summary>
        private const float OptionRow = 70f;
        /// <summary>
        /// Whether the view is an upright (portrait) touch screen. Caching it lets SetUpright
        /// rescale fonts only on a change, not every frame.
        /// </summary>
        private bool _upright;
        /// <summary>
        /// Length of the white fade after Finish; Update also waits this long before destroying the
        /// component.
        /// </summary>
        private const float WhiteOutSeconds = 1.8f;
        private GameContext _context;
        private IntroFlow _flow;
        private FirstNameList _names;
        private LanguageList _languages;
        /// <summary>
        /// Orbit radius and height of the title camera around the world's vertical axis.
        /// </summary>
        private const float TitleRadius = 150f, TitleHeight = 72f;
        private LookBook _looks;
        /// <summary>
        /// Called exactly once: Finish clears this field before invoking it.
        /// </summary>
        private Action<IntroFlow> _finished;
        private Camera _camera;
        private CosmosStage _stage;
        private IntroSounds _sounds;
        /// <summary>
        /// Seeded from the tick count, so name suggestions and test names differ between runs.
        /// </summary>
        private System.Random _random;
        /// <summary>
        /// The step that Enter last set up. Update compares it with the flow's current step and
        /// calls Enter on any change, so per-step state is reset exactly once per change.
        /// </summary>
        private IntroFlow.Step _shown = (IntroFlow.Step)(-1);
        /// <summary>
        /// Highlighted row; its meaning depends on the step (title option, language cell, character
        /// row, appearance category, or yes/no). Enter resets it to 0 on each step change.
        /// </summary>
        private int _selected;
        /// <summary>
        /// Set once the player moves the highlight with buttons. On touch screens, keyboard keys
        /// and some option lists stay unhighlighted until this is true.
        /// </summary>
        private bool _stepped;
        /// <summary>
        /// Cursor of the screen keyboard. The column can exceed the length of a shorter row, so
        /// every reader clamps it to row.Length - 1.
        /// </summary>
        private int _keyRow, _keyColumn;
        /// <summary>
        /// _problemKey holds the text key of the last rejected name and is shown under the field;
        /// any edit or suggestion clears it.
        /// </summary>
        private string _suggestion, _problemKey;
        /// <summary>
        /// Unscaled time at which Enter ran; prompts are revealed by typewriter from this moment.
        /// </summary>
        private float _stepShownAt;
        /// <summary>
        /// Fog state captured in Init. ShowCosmos only turns fog back on when it was on here, and
        /// Finish restores it.
        /// </summary>
        private bool _fogWas;
        /// <summary>
        /// Player slot, passed to LookBook and the stage. The join question shows it 1-based.
        /// </summary>
        private int _seat;
        /// <summary>
        /// Width of the language grid. It drives both the layout and the vertical step in
        /// PickLanguage, which moves by three entries.
        /// </summary>
        private const int LanguageColumns = 3;
        /// <summary>
        /// Current field contents. Enter seeds it from the flow's stored name, so going back shows
        /// what was entered before.
        /// </summary>
        private string _typed = string.Empty;
        /// <summary>
        /// Stays at -1 until Finish runs. Once it is set, Update only waits to destroy the
        /// component and OnGUI only draws the fade.
        /// </summary>
        private float _finishedAt = -1f;
        /// <summary>
        /// Orbit angle in degrees, advanced at 4 degrees per second while the title, language or
        /// character steps are shown.
        /// </summary>
        private float _titleAngle = 200f;
        private readonly List<TitleOption> _titleOptions = new List<TitleOption>();
        /// <summary>
        /// Set by ShareScreen. Init reads it to decide the camera setup, so ShareScreen has to be
        /// called before Init.
        /// </summary>
        private bool _sharing;
        /// <summary>
        /// Normalised screen rectangle (origin bottom-left, 0..1); the default covers the whole
        /// screen.
        /// </summary>
        private UnityEngine.Rect _viewport = new UnityEngine.Rect(0, 0, 1, 1);
        /// <summary>
        /// When this is false, Init leaves the cursor state as it finds it.
        /// </summary>
        private bool _ownsCursor = true;

        /// <summary>
        /// Appearance categories filtered by WardrobeMenu.Shown, computed once by ShownCategories.
        /// </summary>
        private List<AppearanceCategory> _shownCategories;

        /// <summary>
        /// Every control here is drawn at an explicit rectangle, so Unity's GUILayout pass is
        /// switched off.
        /// </summary>
        private void Awake() { useGUILayout = false; }

        /// <summary>Draws inside the player's own part of the screen, and only frees the cursor
        /// when told it belongs to this player.</summary>
        public void ShareScreen(Rect viewport, bool ownsCursor)
        { _viewport = viewport; _sharing = true; _ownsCursor = ownsCursor; }

        /// <summary>Restricts this screen to one device's buttons.</summary>
        public void OnlyFrom(Gamepad pad, bool keyboard) => _input.Only(pad, keyboard);

        /// <summary>
        /// Must be called once before anything happens. It dereferences context (its
        /// Story.Progress.Looks, Palette, Sound), while null name or language lists are replaced
        /// with empty ones.
        /// </summary>
        public void Init(GameContext context, IntroFlow flow, FirstNameList names, LanguageList languages,
                         Action<IntroFlow> finished, int seat = 0)
        {
            _seat = seat;
            _languages = languages ?? new LanguageList();
            _context = context;
            _flow = flow;
            _names = names ?? new FirstNameList();
            _looks = context.Story.Progress.Looks;
            _finished = finished;
            _random = new System.Random(Environment.TickCount);
            _fogWas = RenderSettings.fog;

            // The cursor is freed only for the player who owns it, so in a shared screen a second
            // director does not change global cursor state.
            if (_ownsCursor) { Cursor.lockState = CursorLockMode.None; Cursor.visible = true; }

            // In shared mode the camera renders only into the viewport, at depth 10, which puts it
            // after cameras with lower depth. Otherwise it becomes the main camera and carries the
            // audio listener that Finish removes.
            var go = new GameObject("IntroCamera");
            _camera = go.AddComponent<Camera>();
            if (_sharing)
            { _camera.rect = _viewport; _camera.depth = 10f; }
            else
            { _camera.tag = "MainCamera"; go.AddComponent<AudioListener>(); }
            _camera.fieldOfView = 55f;
            _camera.nearClipPlane = 0.1f;
            RenderStyle.ConfigureCamera(_camera);
            // Intro glow is a global graphics switch, so only a full-screen director touches it.
            if (!_sharing) GraphicsQuality.SetIntroGlow(true);

            // The stage's events are routed to sounds: each level appearing chimes at that level,
            // loosened buds and seeds whoosh, and the soul chimes at level 0.
            _stage = CosmosStage.Build(context.Palette, context.Story.Progress.Wardrobe, _looks, seat);
            _sounds = gameObject.AddComponent<IntroSounds>();
            _sounds.Begin(context.Sound);
            _stage.LevelAppeared += level => _sounds.Chime(level);
            _stage.BudLoosened += () => _sounds.Whoosh();
            _stage.SeedLoosened += () => _sounds.Whoosh();
            _stage.SoulAppeared += () => _sounds.Chime(0);

            // Starts from the non-cosmos look, then lets Enter switch it for the current step. The
            // camera is snapped so the first frame does not glide in from the origin.
            ShowCosmos(false);
            Enter(_flow.Current);
            PlaceCamera(snap: true);
        }

        /// <summary>
        /// True on the two name-entry steps; passed to IntroInput.Read so typed characters are
        /// collected there.
        /// </summary>
        private bool Writing => _flow.Current == IntroFlow.Step.RealName || _flow.Current == IntroFlow.Step.CharacterName;

        // ----- drawing -----

        private void OnGUI()
        {
            // OnGUI can run before Init, and nothing can be drawn without the flow.
            if (_flow == null) return;

            // Styles must exist before SetUpright below, which rescales the recorded styles.
            EnsureStyles();
            GUI.depth = -100;

            // Converts the bottom-left-origin viewport into top-left GUI pixels by flipping with 1
            // - yMax. For example, viewport (0, 0.5, 1, 0.5) on a 1080-pixel screen gives GUI y =
            // 0 and height 540, the top half.
            var screen = new Rect(_viewport.x * Screen.width, (1f - _viewport.yMax) * Screen.height,
                                  _viewport.width * Screen.width, _viewport.height * Screen.height);
            float scale = UiScale.Of(screen.width, screen.height, 760f, 1080f);
            // From here on all drawing uses reference units: the matrix moves the origin to the
            // viewport corner and applies the scale, and width and height are the viewport size in
            // those units.
            GUI.matrix = Matrix4x4.TRS(new Vector3(screen.x, screen.y, 0f), Quaternion.identity, new Vector3(scale, scale, 1f));
            float width = screen.width / scale;
            float height = screen.height / scale;
            // Upright means a touch screen whose viewport is more than 1.15 times taller than it
            // is wide.
            SetUpright(TouchControls.OnTouchScreen && screen.height > screen.width * 1.15f);

            // After Finish, only the white fade is drawn, and only when the flow went down. Its
            // alpha falls linearly from 1 to 0 over WhiteOutSeconds; 0.9 s after Finish it is 0.5.
            if (_finishedAt >= 0f)
            {
                if (_flow.WentDown)
                    Fill(width, height, new Color(1f, 1f, 1f, 1f - Mathf.Clamp01((Time.unscaledTime - _finishedAt) / WhiteOutSeconds)));
                return;
            }

            float shownFor = Time.unscaledTime - _stepShownAt;
            switch (_flow.Current)
            {
                case IntroFlow.Step.Language: DrawLanguages(width, height); break;
                case IntroFlow.Step.Title: DrawTitle(width, height); break;
                case IntroFlow.Step.Characters: DrawCharacters(width, height); break;

                case IntroFlow.Step.Birth:
                    // Starts fully dark and clears over 1.5 s of step time. After 2 s a skip hint
                    // appears, and on touch screens an invisible full-screen button skips the
                    // step.
                    Fill(width, height, new Color(0f, 0f, 0.02f, 1f - Mathf.Clamp01(_flow.StepTime / 1.5f)));
                    if (_flow.StepTime > 2f)
                    {
                        Hint(width, height, TouchControls.Pick(_context.Text, "intro.skip"));
                        if (TouchControls.OnTouchScreen && GUI.Button(new Rect(0f, 0f, width, height), GUIContent.none, GUIStyle.none))
                            _flow.Skip();
                    }
                    break;

                case IntroFlow.Step.RealName:
                    // The 30 here only sets when the limit counter appears; Type enforces the same
                    // 30-character limit.
                    DrawWriting(width, height, shownFor, _context.Text.Get("intro.real.ask"), _context.Text.Get("intro.real.private"), 30);
                    break;

                case IntroFlow.Step.CharacterName:
                    // Fixed fallback shown in the rule text when no suggestion could be made.
                    string suggestion = _suggestion ?? "Cometa27";
                    DrawWriting(width, height, shownFor, _context.Text.Format("intro.char.ask", _flow.RealName),
                                _context.Text.Format("intro.char.rule", suggestion), 16);
                    break;

                case IntroFlow.Step.RealNameDoubt:
                    DrawQuestion(width, height, shownFor, _context.Text.Format("intro.real.doubt", _flow.Doubted),
                                 _context.Text.Get("intro.real.doubt_more"), _context.Text.Get("intro.real.doubt_yes"),
                                 _context.Text.Get("intro.real.doubt_no"), AnswerDoubt);
                    break;

                case IntroFlow.Step.Gender:
                    // When names come later, the wording speaks to the player directly instead of
                    // naming the character.
                    DrawQuestion(width, height, shownFor,
                                 _flow.NamesLater ? _context.Text.Get("intro.gender.ask_you") : _context.Text.Format("intro.gender.ask", _flow.CharacterName),
                                 _context.Text.Get(_flow.NamesLater ? "intro.gender.more_you" : "intro.gender.more"),
                                 _context.Text.Get("intro.gender.man"), _context.Text.Get("intro.gender.woman"), ChooseGender);
                    break;

                case IntroFlow.Step.Look:
                    DrawQuestion(width, height, shownFor, _context.Text.Format("intro.look.ask", _flow.CharacterName),
                                 _context.Text.Get("intro.look.more"), _context.Text.Get("intro.look.model"),
                                 _context.Text.Get("intro.look.skip"), choice => _flow.ChooseLook(choice == 0));
                    break;

                case IntroFlow.Step.Modeling: DrawModeling(width, height); break;

                case IntroFlow.Step.Confirm:
                    // Both branches map the first option to confirming the descent and the second
                    // to declining it.
                    if (_flow.NamesLater)
                        DrawQuestion(width, height, shownFor, _context.Text.Get("intro.confirm.later.ask"),
                                     _context.Text.Get("intro.confirm.later.more"), _context.Text.Get("intro.confirm.later.yes"),
                                     _context.Text.Get("intro.confirm.no"), choice => _flow.ConfirmDescent(choice == 0));
                    else
                        DrawQuestion(width, height, shownFor, _context.Text.Format("intro.confirm.ask", _flow.CharacterName),
                                     _context.Text.Format("intro.confirm.more", _flow.CharacterName),
                                     _context.Text.Format("intro.confirm.yes", _flow.CharacterName),
                                     _context.Text.Get("intro.confirm.no"), choice => _flow.ConfirmDescent(choice == 0));
                    break;

                case IntroFlow.Step.Farewell:
                    // Builds keys such as "intro.farewell.2" or "intro.farewell.later.1".
                    // FarewellLine is 0-based and the key number is 1-based.
                    string later = _flow.NamesLater ? "later." : string.Empty;
                    string farewell = _context.Text.Format("intro.farewell." + later + (_flow.FarewellLine + 1),
                                                           _flow.RealName, _flow.CharacterName);
                    // With names deferred there is no character name yet, so a generic speaker
                    // label is used.
                    DrawSpeech(width, height, _flow.NamesLater ? _context.Text.Get("intro.someone") : _flow.CharacterName,
                               Reveal(farewell, _flow.StepTime), TouchControls.Pick(_context.Text, "intro.continue"));
                    break;

                case IntroFlow.Step.Forgetting: DrawForgetting(width, height); break;

                case IntroFlow.Step.Descent:
                    DrawForgetting(width, height);
                    // The forgetting view stays beneath a white fill that reaches full opacity
                    // after about 0.96 s of step time.
                    Fill(width, height, new Color(1f, 1f, 1f, Mathf.Clamp01(_flow.StepTime / 0.96000004f)));
                    break;
            }

            // Helpers such as DrawForgetting change GUI.color, so it is reset for whatever draws
            // after this component.
            GUI.color = Color.white;
        }

        /// <summary>
        /// Draws the logo (or the lettered title), a shadowed tagline, and the title options
        /// positioned so that all of them fit above the bottom hint.
        /// </summary>
        private void DrawTitle(float width, float height)
        {
            float now = Time.unscaledTime;
            if (_titleLogo == null) _titleLogo = TitleLogo.Load();

            var lines = new List<string>();
            foreach (var option in _titleOptions)
                lines.Add(option == TitleOption.Graphics ? GraphicsLabel() : _context.Text.Get(TitleKey(option)));

            // Takes the higher of two positions: 56% down the screen, or high enough for every
            // 84-unit row plus margins. At height 1080 with 5 options, min(604.8, 1080 - 40 - 36 -
            // 420 = 584) gives 584.
            float optionsTop = Mathf.Min(height * 0.56f, height - BottomMargin - 36f - lines.Count * 84f);
            float bottom;

            if (_titleLogo != null)
            {
                float logoWidth = Mathf.Min(width * 0.62f, 780f);
                // Height is limited both by the logo's aspect and by the space above the options,
                // minus a 96-unit gap, but is never below 120. The width is then recomputed from
                // the height so the aspect is kept.
                float logoHeight = Mathf.Min(logoWidth / _titleLogo.Aspect,
                                             Mathf.Max(120f, optionsTop - 96f - height * 0.045f));
                logoWidth = logoHeight * _titleLogo.Aspect;

                var logoRect = new Rect((width - logoWidth) / 2f, height * 0.045f, logoWidth, logoHeight);
                _titleLogo.Draw(logoRect, now);
                bottom = logoRect.yMax + 26f;
            }
            else
            {
                DrawTextTitle(width, height, now);
                bottom = height * 0.17f + 205f;
            }

            string tagline = _context.Text.Get("title.tagline");
            // The tagline is drawn twice: first in a dark colour offset by (2, 3) as a shadow,
            // then in its own colour on top. The style colour is restored in between.
            Color taglineColor = _tagline.normal.textColor;
            _tagline.normal.textColor = new Color(0.05f, 0.06f, 0.15f, 0.75f);
            UiText.Label(new Rect(2f, bottom + 3f, width, 50f), tagline, _tagline);
            _tagline.normal.textColor = taglineColor;
            UiText.Label(new Rect(0f, bottom, width, 50f), tagline, _tagline);

            Options(new Rect(width / 2f - 230f, optionsTop, 460f, 0f), lines, ChooseTitle);
            Hint(width, height, TouchControls.Pick(_context.Text, "intro.menu_hint"));
        }

        /// <summary>
        /// Lays out the title name letter by letter, centred from measured widths. Each letter bobs
        /// on its own sine phase and is drawn five times in a dark shadow style before its coloured
        /// face.
        /// </summary>
        private void DrawTextTitle(float width, float height, float now)
        {
            string name = _context.Text.Get("title.name");
            var widths = new float[name.Length];
            float total = 0;
            for (int i = 0; i < name.Length; i++)
            {
                // Glyphs are packed tighter than their measured size (92%, spaces 70%) to close up
                // the letter spacing.
                widths[i] = _logo.CalcSize(new GUIContent(name[i].ToString())).x * (name[i] == ' ' ? 0.7f : 0.92f);
                total += widths[i];
            }

            float x = (width - total) / 2f;
            float y = height * 0.17f;
            int color = 0;
            for (int i = 0; i < name.Length; i++)
            {
                string letter = name[i].ToString();
                // Amplitude 10 units; each letter lags the previous one by 0.55 radians, so a wave
                // runs along the word.
                float bob = Mathf.Sin(now * 2.2f + i * 0.55f) * 10f;
                // The rect is 20 units wider on each side than the advance, so centred glyphs are
                // not clipped; x still advances by the packed width only.
                var rect = new Rect(x - 20f, y + bob, widths[i] + 40f, 200f);
                x += widths[i];
                // Spaces take up room but draw nothing and do not use up a colour.
                if (name[i] == ' ') continue;

                UiText.Label(new Rect(rect.x, rect.y + 10f, rect.width, rect.height), letter, _logoShadow);
                // The four 4-unit offsets around the letter, plus the copy 10 units lower, make an
                // outline and a drop shadow.
                foreach (var offset in new[] { new Vector2(-4f, 0), new Vector2(4f, 0), new Vector2(0, -4f), new Vector2(0, 4f) })
                    UiText.Label(new Rect(rect.x + offset.x, rect.y + offset.y, rect.width, rect.height), letter, _logoShadow);

                _logo.normal.textColor = TitleColors[color++ % TitleColors.Length];
                UiText.Label(rect, letter, _logo);
            }
        }

        /// <summary>
        /// Draws the languages as a centred three-column grid panel. For example, 7 languages give
        /// ceil(7/3) = 3 rows and a panel 3 × 66 + 150 = 348 units tall, never closer than 20 units
        /// to the top.
        /// </summary>
        private void DrawLanguages(float width, float height)
        {
            var all = _languages.All;
            int rows = Mathf.CeilToInt(all.Count / (float)LanguageColumns);
            // Cells are at most 360 wide and otherwise share the width left after 120 units of
            // margins.
            float cellWidth = Mathf.Min(360f, (width - 100f - 20f) / LanguageColumns);
            float area = LanguageColumns * cellWidth + 20f;
            const float rowHeight = 66f;

            var panel = new Rect(width / 2f - area / 2f - 30f, Mathf.Max(20f, height / 2f - (rows * rowHeight + 150f) / 2f),
                                 area + 60f, rows * rowHeight + 150f);
            Panel(panel, Night);
            UiText.Label(new Rect(panel.x + 20f, panel.y + 18f, panel.width - 40f, 56f), _context.Text.Get("language.ask"), _voice);

            for (int i = 0; i < all.Count; i++)
            {
                var language = all[i];
                // Entry i goes to column i % 3 and row i / 3.
                float x = panel.x + 30f + (i % LanguageColumns) * (cellWidth + 10f);
                var cell = new Rect(x, panel.y + 90f + (i / LanguageColumns) * rowHeight, cellWidth, 56f);
                bool picked = i == _selected;
                // Languages that are not ready are drawn as glass and labelled with the "soon"
                // text; ChooseLanguage ignores them.
                Panel(cell, picked ? Sun : (language.Ready ? new Color(1f, 1f, 1f, 0.9f) : Glass));

                // The native name is shown only when the font can draw it; otherwise the Spanish
                // name is used.
                string label = language.FontCanWrite ? language.Name : language.Spanish;
                if (!language.Ready) label += "  · " + _context.Text.Get("language.soon");

                UiText.Label(new Rect(cell.x + 12f, cell.y, cell.width - 24f, cell.height),
                             label, (picked || language.Ready) ? _optionLit : _optionGlass);

                // A tap both selects and chooses; Unity GUI buttons report the click only once, on
                // release.
                if (GUI.Button(cell, GUIContent.none, GUIStyle.none)) { _selected = i; ChooseLanguage(i); }
            }

            Hint(width, height, TouchControls.Pick(_context.Text, "language.hint"));
        }

        /// <summary>
        /// Any level other than Medium or Low, including High, gets the high label.
        /// </summary>
        private string GraphicsLabel()
        {
            string level;
            switch (GraphicsQuality.Level)
            {
                case GraphicsLevel.Medium: level = "graphics.medium"; break;
                case GraphicsLevel.Low: level = "graphics.low"; break;
                default: level = "graphics.high"; break;
            }
            return _context.Text.Format("title.graphics", _context.Text.Get(level));
        }

        private static string TitleKey(TitleOption option)
        {
            switch (option)
            {
                case TitleOption.Begin: return "title.begin";
                case TitleOption.Continue: return "title.continue";
                case TitleOption.NewCharacter: return "title.new_character";
                case TitleOption.Replay: return "title.replay";
                case TitleOption.Language: return "title.language";
                case TitleOption.Graphics: return "title.graphics";
                // Quit is the only remaining option, so it is the default.
                default: return "title.quit";
            }
        }

        /// <summary>
        /// Lists saved characters plus a final "new" row in a scrolling window of at most 7 rows.
        /// </summary>
        private void DrawCharacters(float width, float height)
        {
            int extra = _flow.Characters.Count + 1;       // known people, then "add one"
            int visible = Mathf.Min(extra, 7);
            float panelWidth = Mathf.Min(720f, width - BottomMargin);
            var panel = new Rect(width / 2f - panelWidth / 2f, Mathf.Max(30f, height / 2f - (visible * 76f + 170f) / 2f),
                                 panelWidth, visible * 76f + 170f);
            Panel(panel, Night);

            // Shown to a player joining an existing game, with their 1-based seat number.
            string question = _flow.Joining ? _context.Text.Format("intro.who.join", (_seat + 1).ToString()) : _context.Text.Get("intro.who.ask");
            UiText.Label(new Rect(panel.x + 24f, panel.y + 20f, panel.width - 48f, 60f), question, _voice);

            // Keeps the selection about the fourth visible row where possible. With 10 characters
            // (11 rows) and row 9 selected, clamp(6, 0, 4) = 4, so rows 4 to 10 are visible.
            int top = Mathf.Clamp(_selected - 3, 0, Mathf.Max(0, extra - 7));
            for (int i = top; i < top + visible; i++)
            {
                var row = new Rect(panel.x + 60f, panel.y + 100f + (i - top) * 76f, panel.width - 120f, 64f);
                bool picked = i == _selected;
                Panel(row, picked ? Sun : new Color(1f, 1f, 1f, 0.9f));
                // The index equal to the character count is the "new" row.
                string label = i < _flow.Characters.Count ? _flow.Characters[i]
                                                          : "+ " + _context.Text.Get("intro.who.new");
                UiText.Label(row, label, picked ? _optionLit : _option);
                if (GUI.Button(row, GUIContent.none, GUIStyle.none)) { _selected = i; _flow.ChooseCharacter(i); }
            }

            Hint(width, height, TouchControls.Pick(_context.Text, _flow.Joining ? "intro.who.join_hint" : "intro.menu_hint"));
        }

        /// <summary>
        /// Draws the name entry panel: the prompt, an explanatory line, the field with a blinking
        /// caret, a problem or tip line, the screen keyboard, and the hint. The panel is anchored
        /// to the bottom and grows upward with the measured text heights.
        /// </summary>
        private void DrawWriting(float width, float height, float shownFor, string ask, string more, int max)
        {
            float panelWidth = PanelWidth(width);
            float inner = panelWidth - 80f;
            string hint = TouchControls.Pick(_context.Text,
                _flow.Current == IntroFlow.Step.CharacterName ? "intro.char.hint" : "intro.real.hint");
            float hintHeight = _voice.CalcHeight(new GUIContent(ask), inner), moreHeight = _hint.CalcHeight(new GUIContent(more), inner);
            // The hint gets at least 40 units even when it measures shorter, so the panel height
            // stays stable.
            float hintDrawn = Mathf.Max(BottomMargin, _hint.CalcHeight(new GUIContent(hint), panelWidth - BottomMargin));
            // The sum follows the drawing order below: 84 units for the field row and 46 for the
            // problem line, with the remaining numbers being gaps.
            float panelHeight = 26f + hintHeight + 6f + moreHeight + 14f + 84f + 46f + KeyboardHeight() + 16f + hintDrawn + 14f;

            var panel = new Rect(width / 2f - panelWidth / 2f, Mathf.Max(20f, height - BottomMargin - panelHeight), panelWidth, panelHeight);
            Panel(panel, Night);

            float y = panel.y + 26f;
            // VoiceLine returns the drawn height, so y moves down exactly past the wrapped text.
            y += VoiceLine(new Rect(panel.x + BottomMargin, y, inner, 0), Reveal(ask, shownFor), _voice) + 6f;
            y += VoiceLine(new Rect(panel.x + BottomMargin, y, inner, 0), more, _hint) + 14f;

            var field = new Rect(panel.x + panel.width * 0.18f, y, panel.width * 0.64f, 74f);
            Panel(field, new Color(1f, 1f, 1f, 0.92f));
            // The caret is visible for the first 0.55 s of every second.
            string caret = Mathf.Repeat(Time.unscaledTime, 1f) < 0.55f ? "|" : " ";
            UiText.Label(field, _typed + caret, _field);
            y += 84f;

            // A rejection message takes priority over the character-name tip, in the same slot.
            if (_problemKey != null)
                UiText.Label(new Rect(panel.x + 20f, y, panel.width - BottomMargin, BottomMargin), _context.Text.Get(_problemKey), _problem);
            else if (_flow.Current == IntroFlow.Step.CharacterName)
                UiText.Label(new Rect(panel.x + 20f, y, panel.width - BottomMargin, BottomMargin),
                             _context.Text.Get("intro.char.tip"), _hint);
            y += 46f;

            DrawKeyboard(new Rect(panel.x, y, panel.width, KeyboardHeight()));

            UiText.Label(new Rect(panel.x + 20f, panel.yMax - 14f - hintDrawn, panel.width - BottomMargin, hintDrawn), hint, _hint);

            // Once the length reaches the limit, the number is shown beside the field as the
            // reason further keys do nothing.
            if (_typed.Length >= max)
                UiText.Label(new Rect(field.xMax + 10f, field.y, 180f, field.height), max.ToString(), _hint);
        }

        private static float PanelWidth(float width)
        {
            // The panel is at most 1120 units wide, and otherwise the view width less the 40-unit
            // margin.
            return Mathf.Min(1120f, width - BottomMargin);
        }

        /// <summary>
        /// Portrait touch screens get taller keys.
        /// </summary>
        private float KeyHeight => _upright ? 66f : BottomMargin;

        /// <summary>
        /// Row count times key height plus 6-unit gaps, without the last gap; four landscape rows
        /// would give 4 × 46 − 6 = 178.
        /// </summary>
        private float KeyboardHeight() => Typing.Rows.Length * (KeyHeight + 6f) - 6f;

        private static float KeyUnits(char key)
        {
            // The space bar is four keys wide, and backspace and enter are 2.2 keys wide each,
            // which also sets how they share the row width.
            if (key == ' ') return 4f;
            if (key == '\b' || key == '\n') return 2.2f;
            return 1f;
        }

        /// <summary>
        /// The screen keyboard, with its keys scaled to fit the width it is given.
        /// </summary>
        private void DrawKeyboard(Rect area)
        {
            // The key unit starts at 96 (upright) or 54 and is shrunk to the largest value that
            // fits every row. A row of 10 plain keys in a 1000-wide area allows (1000 − 30 − 60) /
            // 10 = 91, so landscape keeps 54.
            var rows = Typing.Rows;

            float unit = _upright ? 96f : 54f;
            foreach (string row in rows)
            {
                float rowUnits = 0f;
                foreach (char key in row) rowUnits += KeyUnits(key);
                unit = Mathf.Min(unit, (area.width - 30f - 6f * row.Length) / rowUnits);
            }

            // On touch screens the keyboard cursor is hidden until the player has stepped with
            // buttons.
            bool lit = _stepped || !TouchControls.OnTouchScreen;
            float keyHeight = KeyHeight;
            for (int r = 0; r < rows.Length; r++)
            {
                string row = rows[r];
                var widths = new float[row.Length];
                float rowWidth = 0;
                for (int i = 0; i < row.Length; i++)
                {
                    widths[i] = unit * KeyUnits(row[i]);
                    rowWidth += widths[i] + 6f;
                }

                // Rows are centred; rowWidth includes a trailing 6-unit gap, so each row sits 3
                // units left of the exact centre.
                float x = area.center.x - rowWidth / 2f;
                for (int i = 0; i < row.Length; i++)
                {
                    var key = new Rect(x, area.y + r * (keyHeight + 6f), widths[i], keyHeight);
                    // Same clamp as MoveKey, so a column left over from a longer row highlights
                    // the last key of this one.
                    bool picked = lit && r == _keyRow && i == Mathf.Min(_keyColumn, row.Length - 1);
                    Panel(key, picked ? Sun : Glass);
                    _key.normal.textColor = picked ? Ink : Color.white;
                    UiText.Label(key, KeyLabel(row[i]), _key);
                    if (GUI.Button(key, GUIContent.none, GUIStyle.none))
                    { _keyRow = r; _keyColumn = i; Type(row[i].ToString(), fromScreen: true); }
                    x += widths[i] + 6f;
                }
            }
        }

        private string KeyLabel(char key)
        {
            // The space, backspace and enter keys get readable labels; every other key shows its
            // character.
            if (key == ' ') return _context.Text.Get("q.typed.space");
            if (key == '\b') return "⌫";
            if (key == '\n') return _context.Text.Get("q.typed.send");
            return key.ToString();
        }

        /// <summary>
        /// Draws a two-answer panel anchored at the bottom. The first answer is index 0 (yes) and
        /// the second is 1 (no); chosen receives the index.
        /// </summary>
        private void DrawQuestion(float width, float height, float shownFor, string ask, string more,
                                  string yes, string no, Action<int> chosen)
        {
            float panelWidth = PanelWidth(width);
            float inner = panelWidth - 80f;
            float askHeight = _voice.CalcHeight(new GUIContent(ask), inner), moreHeight = _hint.CalcHeight(new GUIContent(more), inner);
            // 30 and 8 are top and inner gaps, 26 separates the text from the options, and 34 is
            // the bottom gap; OptionsHeight(2) = 162.
            float panelHeight = 30f + askHeight + 8f + moreHeight + 26f + OptionsHeight(2) + 34f;

            var panel = new Rect(width / 2f - panelWidth / 2f, Mathf.Max(20f, height - BottomMargin - panelHeight), panelWidth, panelHeight);
            Panel(panel, Night);

            float y = panel.y + 30f;
            y += VoiceLine(new Rect(panel.x + BottomMargin, y, inner, 0), Reveal(ask, shownFor), _voice) + 8f;
            VoiceLine(new Rect(panel.x + BottomMargin, y, inner, 0), more, _hint);

            float optionWidth = Mathf.Min(660f, panel.width - 80f);
            var area = new Rect(panel.center.x - optionWidth / 2f, panel.yMax - 34f - OptionsHeight(2), optionWidth, 0);
            // On touch screens, questions start with neither answer highlighted until the player
            // steps, so a tap is not mistaken for confirming the first answer.
            Options(area, new List<string> { yes, no }, chosen, litOnTouch: false);
        }

        /// <summary>
        /// Draws the appearance editor on the left: one row per shown category with its current
        /// item, and a final row that ends modelling. The list scrolls around the selection.
        /// </summary>
        private void DrawModeling(float width, float height)
        {
            var categories = ShownCategories();
            var rect = new Rect(60f, OptionRow, Mathf.Min(640f, width * 0.42f), Mathf.Min(height - 140f, 120f + (categories.Count + 1) * 56f));
            Panel(rect, Night);
            UiText.Label(new Rect(rect.x, rect.y + 14f, rect.width, 50f),
                         _context.Text.Format("intro.model.title", _flow.CharacterName), _voice);

            // Visible rows fill the panel at 56 units each, but at least 3. With 8 categories at
            // height 1080 the panel is min(940, 624) = 624 tall, giving floor(494 / 56) = 8 rows
            // out of 9.
            int rows = Mathf.Max(3, Mathf.FloorToInt((rect.height - 130f) / 56f));
            // Centres the selection in the window, clamped so the window never runs past the last
            // row.
            int top = Mathf.Clamp(_selected - rows / 2, 0, Mathf.Max(0, categories.Count + 1 - rows));
            float y = rect.y + 74f;

            for (int i = top; i < Mathf.Min(categories.Count + 1, top + rows); i++)
            {
                var row = new Rect(rect.x + 24f, y, rect.width - 48f, 50f);
                bool picked = i == _selected;
                Panel(row, picked ? Sun : Glass);

                if (i < categories.Count)
                {
                    var category = categories[i];
                    // An item may be unset for a category, which shows as "-".
                    var current = _looks.Get(_seat, category.Id);
                    _rowLabel.normal.textColor = picked ? Ink : Color.white;
                    _rowValue.normal.textColor = picked ? Ink : Soft;
                    UiText.Label(new Rect(row.x + 18f, row.y, row.width * 0.45f, row.height), _context.Text.Get(category.NameKey), _rowLabel);
                    UiText.Label(new Rect(row.x + row.width * 0.45f, row.y, row.width * 0.55f - 18f, row.height),
                                 "‹  " + (current != null ? _context.Text.Get(current.NameKey) : "-") + "  ›", _rowValue);

                    // The left fifth of the value area steps backwards. The right fifth, or the
                    // category label, steps forwards; the left check comes first so one tap cycles
                    // only once.
                    var left = new Rect(row.x + row.width * 0.45f, row.y, row.width * 0.2f, row.height);
                    var right = new Rect(row.xMax - row.width * 0.2f, row.y, row.width * 0.2f, row.height);
                    if (GUI.Button(left, GUIContent.none, GUIStyle.none)) { _selected = i; _looks.Cycle(_seat, category.Id, -1); }
                    else if (GUI.Button(right, GUIContent.none, GUIStyle.none) ||
                             GUI.Button(new Rect(row.x, row.y, row.width * 0.45f, row.height), GUIContent.none, GUIStyle.none))
                    { _selected = i; _looks.Cycle(_seat, category.Id, 1); }
                }
                else
                {
                    UiText.Label(row, _context.Text.Get("intro.model.done"), picked ? _optionLit : _optionGlass);
                    // Index equal to the category count is the finish row.
                    if (GUI.Button(row, GUIContent.none, GUIStyle.none)) _flow.FinishModeling();
                }
                y += 56f;
            }

            UiText.Label(new Rect(rect.x, rect.yMax - 50f, rect.width, BottomMargin), TouchControls.Pick(_context.Text, "intro.model.hint"), _hint);
        }

        /// <summary>
        /// Draws a white speech box near the bottom with a coloured name tag overlapping its top
        /// edge by 30 units. The whole box is a skip button.
        /// </summary>
        private void DrawSpeech(float width, float height, string speaker, string line, string hint)
        {
            float panelWidth = Mathf.Min(1040f, width - BottomMargin);
            var panel = new Rect(width / 2f - panelWidth / 2f, height - 280f, panelWidth, 220f);
            Panel(panel, new Color(1f, 1f, 1f, 0.95f));

            // The tag is the name width plus 50, but at least 200.
            var tag = new Rect(panel.x + 30f, panel.y - 30f, Mathf.Max(200f, _name.CalcSize(new GUIContent(speaker)).x + 50f), 60f);
            Panel(tag, Sun);
            UiText.Label(tag, speaker, _name);

            UiText.Label(new Rect(panel.x + BottomMargin, panel.y + BottomMargin, panel.width - 80f, panel.height - 90f), line, _line);

            // The hint style's base colour is too light for a white box, so it is darkened here
            // and reset to Soft, its EnsureStyles colour.
            _hint.normal.textColor = new Color(0.3f, 0.32f, 0.45f);
            UiText.Label(new Rect(panel.x, panel.yMax - 50f, panel.width, BottomMargin), hint, _hint);
            _hint.normal.textColor = Soft;

            if (GUI.Button(panel, GUIContent.none, GUIStyle.none)) _flow.Skip();
        }

        /// <summary>
        /// Fades the real name letter by letter in a scrambled order and fills a progress bar with
        /// the flow's Forgotten fraction. A null real name draws no letters.
        /// </summary>
        private void DrawForgetting(float width, float height)
        {
            float forgotten = _flow.Forgotten;
            string name = _flow.RealName ?? string.Empty;
            int letters = name.Length;

            var full = _bigName.CalcSize(new GUIContent(name));
            float x = width / 2f - full.x / 2f;
            for (int i = 0; i < letters; i++)
            {
                string letter = name[i].ToString();
                float w = _bigName.CalcSize(new GUIContent(letter)).x;
                // Each letter gets a start slot (i × 7 + 3) mod n. For 5 letters the slots are 3,
                // 0, 2, 4, 1, so letters vanish out of reading order.
                int fall = (i * 7 + 3) % Mathf.Max(1, letters);
                // Each letter fades over its own unit of forgotten × 1.15 × n past its slot, so
                // the last slot (n − 1) is fully gone once forgotten reaches 1 / 1.15, about 0.87.
                float gone = Mathf.Clamp01(forgotten * 1.15f * letters - fall);
                GUI.color = new Color(1f, 1f, 1f, 1f - gone);
                // Fading letters also rise by up to 40 units.
                UiText.Label(new Rect(x, height * 0.2f - gone * 40f, w + 10f, 140f), letter, _bigName);
                x += w;
            }
            GUI.color = Color.white;

            float barWidth = Mathf.Min(840f, width - 80f);
            var bar = new Rect(width / 2f - barWidth / 2f, height - 200f, barWidth, BottomMargin);
            Panel(new Rect(bar.x - 8f, bar.y - 8f, bar.width + 16f, bar.height + 16f), Night);
            Panel(bar, Glass);
            // The fill is drawn only past 1%, and never narrower than the bar is tall, so the
            // rounded texture is not squeezed.
            if (forgotten > 0.01f)
                Panel(new Rect(bar.x, bar.y, Mathf.Max(bar.height, bar.width * forgotten), bar.height), Soft);

            // Floored, so the label shows 100 only when forgotten reaches 1.
            int percent = Mathf.FloorToInt(forgotten * 100f);
            UiText.Label(new Rect(0f, bar.y - 70f, width, 50f),
                         _flow.NamesLater ? _context.Text.Format("intro.forgetting.later", percent.ToString())
                                          : _context.Text.Format("intro.forgetting", _flow.CharacterName, percent.ToString()), _voice);
        }

        // ----- drawing helpers -----

        private static float OptionsHeight(int count) => count * 84f - 14f + 6f;

        /// <summary>
        /// Options on screen. Unless told otherwise the chosen one is always highlighted; otherwise
        /// a touch screen only highlights it once the player has stepped through them.
        /// </summary>
        private void Options(Rect area, IList<string> labels, Action<int> chosen, bool litOnTouch = true)
        {
            // Every option list except questions is highlighted even on touch screens; questions
            // (litOnTouch false) wait for a button step.
            bool lit = litOnTouch || _stepped || !TouchControls.OnTouchScreen;
            for (int i = 0; i < labels.Count; i++)
            {
                var row = new Rect(area.x, area.y + i * 84f, area.width, OptionRow);
                bool picked = i == _selected && lit;
                // A dark copy 6 units lower acts as each row's shadow; OptionsHeight adds these 6
                // units.
                Panel(new Rect(row.x, row.y + 6f, row.width, row.height), new Color(0, 0, 0.05f, 0.25f));
                Panel(row, picked ? Sun : new Color(1f, 1f, 1f, 0.9f));
                UiText.Label(row, labels[i], picked ? _optionLit : _option);
                if (GUI.Button(row, GUIContent.none, GUIStyle.none)) { _selected = i; chosen(i); }
            }
        }

        /// <summary>
        /// Measures the wrapped height at the given width, draws the text at exactly that height,
        /// and returns it so callers can stack lines.
        /// </summary>
        private static float VoiceLine(Rect area, string text, GUIStyle style)
        {
            var content = new GUIContent(text);
            float height = style.CalcHeight(content, area.width);
            UiText.Label(new Rect(area.x, area.y, area.width, height), content, style);
            return height;
        }

        private void Hint(float width, float height, string text)
        {
            // Bottom hint strip, 56 units above the lower edge, right margin 40.
            UiText.Label(new Rect(0, height - 56f, width - BottomMargin, BottomMargin), text, _hint);
        }

        private static string Reveal(string text, float seconds)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            // The count is clamped so negative or long times never index outside the text; null or
            // empty text gives an empty string.
            int shown = Mathf.Clamp(Mathf.FloorToInt(seconds * RevealPerSecond), 0, text.Length);
            return text.Substring(0, shown);
        }

        private void Fill(float width, float height, Color color)
        {
            // Draws only on the Repaint event and skips a fully transparent fill, so the other GUI
            // events do no drawing work.
            if (color.a <= 0 || Event.current.type != EventType.Repaint) return;

            GUI.color = color;
            GUI.DrawTexture(new Rect(0, 0, width, height), Texture2D.whiteTexture);
            GUI.color = Color.white;
        }

        private void Panel(Rect rect, Color color)
        {
            // Panels draw only during Repaint, since they are pure visuals.
            if (Event.current.type != EventType.Repaint) return;

            var previous = GUI.color;
            // Multiplies the panel alpha by the current GUI.color alpha, so an outer fade also
            // fades panels. The previous colour is restored afterwards.
            GUI.color = new Color(color.r, color.g, color.b, color.a * previous.a);
            _round.Draw(rect, GUIContent.none, false, false, false, false);
            GUI.color = previous;
        }

        private void EnsureStyles()
        {
            if (_round != null) return;

            // A 64-pixel rounded square with a 20-pixel border is drawn as nine slices, so the
            // corners keep their shape at any panel size.
            _roundTexture = RoundedTexture(64, 18);
            _round = new GUIStyle { normal = { background = _roundTexture }, border = new RectOffset(20, 20, 20, 20) };

            var heavy = _context.Fonts.Heavy;
            var bold = _context.Fonts.Bold;
            _logo = new GUIStyle { font = heavy, fontSize = 170, alignment = TextAnchor.UpperCenter };
            _logoShadow = new GUIStyle(_logo) { normal = { textColor = new Color(0.1f, 0.11f, 0.25f, 0.95f) } };
            _tagline = new GUIStyle { font = bold, fontSize = 36, alignment = TextAnchor.MiddleCenter, normal = { textColor = Color.white } };
            _voice = new GUIStyle { font = bold, fontSize = 38, alignment = TextAnchor.UpperCenter, wordWrap = true, normal = { textColor = Color.white } };
            _hint = new GUIStyle { font = bold, fontSize = 26, alignment = TextAnchor.MiddleCenter, wordWrap = true, normal = { textColor = Soft } };
            _option = new GUIStyle { font = heavy, fontSize = 34, alignment = TextAnchor.MiddleCenter, normal = { textColor = Ink } };
            _optionLit = new GUIStyle(_option) { normal = { textColor = Ink } };
            _optionGlass = new GUIStyle(_option) { normal = { textColor = Color.white } };
            _field = new GUIStyle { font = heavy, fontSize = 46, alignment = TextAnchor.MiddleCenter, normal = { textColor = Ink } };
            _problem = new GUIStyle { font = bold, fontSize = 30, alignment = TextAnchor.MiddleCenter, wordWrap = true, normal = { textColor = Coral } };
            _key = new GUIStyle { font = heavy, fontSize = 24, alignment = TextAnchor.MiddleCenter, normal = { textColor = Color.white } };
            _name = new GUIStyle { font = heavy, fontSize = 32, alignment = TextAnchor.MiddleCenter, normal = { textColor = Ink } };
            _line = new GUIStyle { font = bold, fontSize = 40, alignment = TextAnchor.UpperLeft, wordWrap = true, normal = { textColor = Ink } };
            _rowLabel = new GUIStyle { font = heavy, fontSize = 28, alignment = TextAnchor.MiddleLeft, normal = { textColor = Color.white } };
            _rowValue = new GUIStyle { font = bold, fontSize = 28, alignment = TextAnchor.MiddleCenter, normal = { textColor = Soft } };
            _bigName = new GUIStyle { font = heavy, fontSize = 110, alignment = TextAnchor.UpperLeft, normal = { textColor = new Color(1f, 0.95f, 0.8f) } };
            // Only the small-print styles are registered; SetUpright enlarges just these.
            foreach (var style in new[] { _hint, _key, _rowLabel, _rowValue, _problem })
                _readStyles.Add(new ValueTuple<GUIStyle, int>(style, style.fontSize));
        }

        /// <summary>Bigger small print on an upright touch screen, the normal sizes elsewhere.</summary>
        private void SetUpright(bool upright)
        {
            // Called every OnGUI, so the early return keeps font sizes untouched until orientation
            // changes. An upright screen turns the 26-point hint into round(33.8) = 34.
            if (upright == _upright) return;
            _upright = upright;
            foreach (var pair in _readStyles)
            {
                var style = pair.Item1;
                int normal = pair.Item2;
                style.fontSize = upright ? Mathf.RoundToInt(normal * 1.3f) : normal;
            }
        }

        /// <summary>
        /// Builds a white texture whose alpha is a rounded square, from a signed distance to a box
        /// with corners of the given radius.
        /// </summary>
        private static Texture2D RoundedTexture(int size, float radius)
        {
            // HideAndDontSave keeps the texture out of scenes and from being unloaded
            // automatically, which is why DestroyTextures frees it.
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Bilinear;

            float half = size / 2f;
            var pixels = new Color32[size * size];
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float dx = Mathf.Abs(x + 0.5f - half) - (half - radius);
                    float dy = Mathf.Abs(y + 0.5f - half) - (half - radius);
                    // Negative inside, positive outside. For size 64 and radius 18, the corner
                    // pixel (0, 0) has dx = dy = 17.5, so the distance is 17.5√2 − 18 ≈ 6.7 and it
                    // is transparent.
                    float distance = new Vector2(Mathf.Max(dx, 0), Mathf.Max(dy, 0)).magnitude + Mathf.Min(Mathf.Max(dx, dy), 0) - radius;
                    // Alpha ramps across one pixel around the edge (distance −0.5 to 0.5), which
                    // gives the edge its anti-aliasing.
                    float corner = Mathf.Clamp01(0.5f - distance);
                    pixels[y * size + x] = new Color32(255, 255, 255, (byte)(corner * 255));
                }
            texture.SetPixels32(pixels);
            texture.Apply();
            return texture;
        }

        private void DestroyTextures()
        {
            // Destroy waits until the end of the frame.
            if (_roundTexture != null) Destroy(_roundTexture);
        }

        // ----- walkthrough hooks -----

        /// <summary>Where the screen is in its story - what the walkthrough asks about.</summary>
        internal IntroFlow.Step TourStep => _flow == null ? IntroFlow.Step.Done : _flow.Current;

        /// <summary>Which option is highlighted.</summary>
        internal int TourSelected => _selected;

        /// <summary>What has been typed so far.</summary>
        internal string TourTyped => _typed;

        /// <summary>True once the screen is done and the world is about to be handed over.</summary>
        internal bool TourOver => this == null || _flow == null || _flow.IsOver || _finishedAt >= 0f;

        /// <summary>Gets past the interview with nobody pressing anything.</summary>
        internal void SkipForTour() => FinishForTesting();

        // ----- controls and flow -----

        private void Update()
        {
            // Update can run before Init.
            if (_flow == null) return;

            if (_finishedAt >= 0f)
            {
                // After Finish, the component only lingers for the fade, then removes itself,
                // which triggers OnDestroy.
                if (Time.unscaledTime - _finishedAt > WhiteOutSeconds) Destroy(this);
                return;
            }

            // Must come before handling, so every handler sees this frame's input.
            _input.Read(Writing);

            // The shortcut is honoured only in debug builds; otherwise input goes through the
            // per-step handlers.
            if (_input.DevSkip && Debug.isDebugBuild) FinishForTesting();
            else HandleInput();
            // Ticking after input lets a choice made this frame take effect before the step check
            // below.
            _flow.Tick(Time.unscaledDeltaTime);

            if (_flow.Current != _shown) Enter(_flow.Current);
            // Finish destroys the stage and camera, so returning here keeps Animate and
            // PlaceCamera from touching them.
            if (_flow.IsOver) { Finish(); return; }

            _stage.Animate(_flow, Time.unscaledTime);
            PlaceCamera(snap: false);
        }

        private void HandleInput()
        {
            // Steps without a case here, such as Forgetting and Descent, take no input and advance
            // by ticking alone.
            switch (_flow.Current)
            {
                case IntroFlow.Step.Language: PickLanguage(); break;
                case IntroFlow.Step.Title: Pick(_titleOptions.Count, ChooseTitle); break;

                case IntroFlow.Step.Characters:
                    Pick(_flow.Characters.Count + 1, _flow.ChooseCharacter);
                    if (_input.Back) { _flow.Back(); }
                    break;

                case IntroFlow.Step.Gender:
                    Pick(2, ChooseGender);
                    if (_input.Back) { _flow.Back(); }
                    break;

                case IntroFlow.Step.Birth:
                    if (_input.Skip) _flow.Skip();
                    break;

                case IntroFlow.Step.RealName:
                case IntroFlow.Step.CharacterName:
                    Write();
                    break;

                case IntroFlow.Step.RealNameDoubt:
                    Pick(2, AnswerDoubt);
                    if (_input.Back) _flow.Back();
                    break;

                case IntroFlow.Step.Look:
                    Pick(2, choice => _flow.ChooseLook(choice == 0));
                    if (_input.Back) _flow.Back();
                    break;

                case IntroFlow.Step.Modeling: Model(); break;

                case IntroFlow.Step.Confirm:
                    Pick(2, choice => _flow.ConfirmDescent(choice == 0));
                    if (_input.Back) _flow.Back();
                    break;

                case IntroFlow.Step.Farewell:
                    if (_input.Confirm || _input.Skip) _flow.Skip();
                    break;
            }
        }

        /// <summary>
        /// Wraps the highlight through count options and confirms it. A vertical step takes
        /// precedence over a horizontal one.
        /// </summary>
        private void Pick(int count, Action<int> chosen)
        {
            // A zero count would make the modulo divide by zero.
            if (count <= 0) return;

            int step = _input.StepY != 0 ? _input.StepY : _input.StepX;
            if (step != 0)
            {
                // Double modulo wraps negative steps: with 3 options, 0 − 1 gives ((−1 % 3) + 3) %
                // 3 = 2.
                _selected = ((_selected + step) % count + count) % count;
                _stepped = true;
            }
            // Confirm is checked after moving, so a step and a confirm in the same frame choose
            // the new row.
            if (_input.Confirm) chosen(_selected);
        }

        private void ChooseTitle(int index)
        {
            // Guards against taps on a list that is being rebuilt.
            if (index < 0 || index >= _titleOptions.Count) return;

            switch (_titleOptions[index])
            {
                case TitleOption.Begin: _flow.ChooseTitle(IntroFlow.TitleChoice.Begin); break;
                case TitleOption.Continue: _flow.ChooseTitle(IntroFlow.TitleChoice.Continue); break;
                case TitleOption.NewCharacter: _flow.ChooseTitle(IntroFlow.TitleChoice.NewCharacter); break;
                case TitleOption.Replay: _flow.ChooseTitle(IntroFlow.TitleChoice.Replay); break;
                case TitleOption.Language: _flow.AskLanguage(); break;
                // Cycles the quality level and stays on the title; the label reflects the new
                // level on the next draw.
                case TitleOption.Graphics: GraphicsQuality.Choose(GraphicsQuality.Next()); break;
                // Application.Quit has no effect in the editor or on WebGL; Enter leaves this
                // option out on WebGL.
                case TitleOption.Quit: Application.Quit(); break;
            }
        }

        /// <summary>
        /// Moves through the language grid and chooses. An empty list skips the step straight away.
        /// </summary>
        private void PickLanguage()
        {
            int count = _languages.All.Count;
            if (count == 0) { _flow.LanguageChosen(); return; }

            if (_input.StepX != 0) _selected = ((_selected + _input.StepX) % count + count) % count;
            // Vertical steps jump three entries and wrap over the total count rather than within a
            // column. With 7 languages, moving down from 5 gives (5 + 3) % 7 = 1.
            if (_input.StepY != 0) _selected = ((_selected + _input.StepY * LanguageColumns) % count + count) % count;
            if (_input.Confirm) ChooseLanguage(_selected);
            // Back leaves only when a language has already been chosen at some earlier time.
            if (_input.Back && LanguageSetting.Chosen) _flow.LanguageChosen();
        }

        private void ChooseLanguage(int index)
        {
            if (index < 0 || index >= _languages.All.Count) return;
            var chosen = _languages.All[index];
            // Languages that are not ready cannot be chosen, by tap or by button.
            if (!chosen.Ready) return;

            LanguageSetting.Choose(chosen.Code);
            // Re-choosing the language already in use continues the flow; any other choice stores
            // the setting and reloads the active scene instead.
            if (chosen.Code == _context.Text.Language) { _flow.LanguageChosen(); return; }

            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }

        private void ChooseGender(int choice)
        {
            // Option 0 is man and 1 is woman, matching the answer order in the Gender question.
            var gender = choice == 0 ? CharacterGender.Man : CharacterGender.Woman;
            // Dresses the character before the flow moves on, so the stage shows matching looks on
            // the next step.
            DressFor(_looks, _seat, gender);
            _flow.ChooseGender(gender);
        }

        /// <summary>
        /// Dresses a character for the gender they were given: short hair and bare cheeks for a man,
        /// long hair and rosy cheeks for a woman.
        /// </summary>
        public static void DressFor(LookBook looks, int seat, CharacterGender gender)
        {
            // Nothing to dress without a look book or a chosen gender.
            if (looks == null || gender == CharacterGender.Unset) return;

            looks.Set(seat, HairCategory, gender == CharacterGender.Woman ? WomanHair : ManHair);
            looks.Set(seat, CheeksCategory, gender == CharacterGender.Woman ? WomanCheeks : ManCheeks);
        }

        /// <summary>
        /// Category and item identifiers passed to LookBook.Set.
        /// </summary>
        private const string HairCategory = "hair", ManHair = "hair.short", WomanHair = "hair.long";
        private const string CheeksCategory = "cheeks", ManCheeks = "cheeks.none", WomanCheeks = "cheeks.rosy";
        /// <summary>
        /// The first answer (yes) confirms the name; the second rejects it.
        /// </summary>
        private void AnswerDoubt(int choice) => _flow.AnswerDoubt(choice == 0);

        // ----- typing -----

        private void Write()
        {
            // Order of handling: move the key cursor, press the highlighted key, apply text typed
            // on a device, take a suggestion, then go back.
            if (_input.StepX != 0 || _input.StepY != 0) MoveKey(_input.StepX, _input.StepY);
            if (_input.PressKey) Type(Typing.KeyAt(_keyRow, _keyColumn).ToString(), fromScreen: true);
            if (!string.IsNullOrEmpty(_input.Text)) Type(_input.Text, fromScreen: false);
            if (_input.Suggest && _flow.Current == IntroFlow.Step.CharacterName) UseSuggestion();
            if (_input.Back) _flow.Back();
        }

        /// <summary>
        /// Moves the keyboard cursor with wrap-around in both directions. A column too wide for the
        /// new row is clamped before the horizontal step: column 9 moving into a 7-key row becomes
        /// column 6, then moves by x.
        /// </summary>
        private void MoveKey(int x, int y)
        {
            _stepped = true;
            _keyRow = ((_keyRow + y) % Typing.Rows.Length + Typing.Rows.Length) % Typing.Rows.Length;
            string row = Typing.Rows[_keyRow];
            _keyColumn = ((Mathf.Min(_keyColumn, row.Length - 1) + x) % row.Length + row.Length) % row.Length;
        }

        private void Type(string text, bool fromScreen)
        {
            // Real names allow 30 characters and character names 16, the same numbers DrawWriting
            // shows.
            int limit = _flow.Current == IntroFlow.Step.RealName ? 30 : 16;

            foreach (char key in text)
            {
                // Backspace on an empty field does nothing but still clears the problem text.
                if (key == '\b') { if (_typed.Length > 0) _typed = _typed.Substring(0, _typed.Length - 1); _problemKey = null; continue; }
                // Enter submits at once, and any characters after it in the same text are dropped.
                if (key == '\n') { Submit(); return; }

                // Characters past the limit and control characters are skipped one by one, so a
                // pasted string is cut off rather than rejected.
                if (_typed.Length >= limit || char.IsControl(key)) continue;

                // Screen keys after the first character are lower-cased; tapping capital keys A,
                // N, A would give "Ana". Device typing keeps its case.
                char letter = fromScreen && _typed.Length > 0 ? char.ToLowerInvariant(key) : key;
                _typed += letter;
                _problemKey = null;
            }
        }

        private void Submit()
        {
            // The flow judges the name, and the verdict becomes the problem key; an accepted
            // verdict maps to null, so no message is shown.
            if (_flow.Current == IntroFlow.Step.RealName)
            {
                var verdict = _flow.SubmitRealName(_typed);
                _problemKey = RealProblem(verdict);
            }
            else if (_flow.Current == IntroFlow.Step.CharacterName)
            {
                var verdict = _flow.SubmitCharacterName(_typed);
                _problemKey = CharacterProblem(verdict);
            }
        }

        private void UseSuggestion()
        {
            // Keeps the previous suggestion when a new one cannot be made; with neither, the field
            // is left alone.
            _suggestion = NameRules.Suggest(_names.Suggestions, _random, null) ?? _suggestion;
            if (_suggestion == null) return;
            _typed = _suggestion;
            _problemKey = null;
        }

        private static string RealProblem(RealNameVerdict verdict)
        {
            switch (verdict)
            {
                case RealNameVerdict.Empty: return "intro.real.empty";
                case RealNameVerdict.TooShort: return "intro.real.short";
                case RealNameVerdict.TooLong: return "intro.real.long";
                case RealNameVerdict.HasDigits: return "intro.real.digits";
                case RealNameVerdict.HasSigns: return "intro.real.signs";
                // Every verdict not listed, including acceptance, has no message.
                default: return null;
            }
        }

        private static string CharacterProblem(CharacterNameVerdict verdict)
        {
            switch (verdict)
            {
                case CharacterNameVerdict.Empty: return "intro.char.empty";
                case CharacterNameVerdict.TooShort: return "intro.char.short";
                case CharacterNameVerdict.TooLong: return "intro.char.long";
                case CharacterNameVerdict.HasSpaces: return "intro.char.spaces";
                case CharacterNameVerdict.HasSigns: return "intro.char.signs";
                case CharacterNameVerdict.NoDigit: return "intro.char.digit";
                case CharacterNameVerdict.TooFewLetters: return "intro.char.letters";
                case CharacterNameVerdict.Taken: return "intro.char.taken";
                // Every verdict not listed, including acceptance, has no message.
                default: return null;
            }
        }

        // ----- modelling -----

        private List<AppearanceCategory> ShownCategories()
        {
            // The filter runs once; the cached list is reused for the component's lifetime.
            if (_shownCategories != null) return _shownCategories;
            _shownCategories = new List<AppearanceCategory>();
            foreach (var category in _looks.Catalog.Categories)
                if (WardrobeMenu.Shown(category.Id)) _shownCategories.Add(category);
            return _shownCategories;
        }

        /// <summary>
        /// Steps through the categories plus the finish row. Left and right cycle the selected
        /// category's item, Confirm cycles forward or finishes, and Back always finishes.
        /// </summary>
        private void Model()
        {
            var categories = ShownCategories();
            int rows = categories.Count + 1;        // one row for the door
            // Vertical steps wrap over the categories plus the finish row.
            if (_input.StepY != 0) _selected = ((_selected + _input.StepY) % rows + rows) % rows;

            bool onDoor = _selected >= categories.Count;
            if (_input.StepX != 0 && !onDoor) _looks.Cycle(_seat, categories[_selected].Id, _input.StepX);
            if (_input.Confirm)
            {
                if (onDoor) _flow.FinishModeling();
                else _looks.Cycle(_seat, categories[_selected].Id, 1);
            }
            if (_input.Back) _flow.FinishModeling();
        }

        /// <summary>
        /// Fills in names and ends the interview at once.
        /// </summary>
        private void FinishForTesting()
        {
            // A joining player gets a fixed test name plus the seat and two random digits;
            // Next(10, 99) gives 10 to 98.
            if (_flow.Joining)
            { _flow.FinishNow("Prueba", "Prueba" + (_seat + 1) + _random.Next(10, 99)); return; }

            var soul = _context.Story.Progress.Soul;
            // Otherwise the saved names are reused, or fixed test names when none are stored.
            _flow.FinishNow(soul.RealName ?? "Prueba", soul.CharacterName ?? "Prueba1");
        }

        // ----- stage -----

        private void Enter(IntroFlow.Step step)
        {
            // Resets selection, the stepped flag and the reveal clock for every step, then does
            // step-specific setup.
            var previous = _shown;
            _shown = step;
            _selected = 0;
            _stepped = false;
            _stepShownAt = Time.unscaledTime;

            switch (step)
            {
                case IntroFlow.Step.Title:
                    _titleOptions.Clear();
                    // A saved game offers Continue and New character (and Replay in debug builds);
                    // otherwise only Begin. Language appears only with more than one choice, and
                    // Graphics and Quit appear everywhere except WebGL.
                    if (_flow.CanContinue)
                    {
                        _titleOptions.Add(TitleOption.Continue);
                        _titleOptions.Add(TitleOption.NewCharacter);
                        if (Debug.isDebugBuild) _titleOptions.Add(TitleOption.Replay);
                    }
                    else _titleOptions.Add(TitleOption.Begin);
                    if (_languages.All.Count > 1) _titleOptions.Add(TitleOption.Language);
                    if (Application.platform != RuntimePlatform.WebGLPlayer) _titleOptions.Add(TitleOption.Graphics);
                    if (Application.platform != RuntimePlatform.WebGLPlayer) _titleOptions.Add(TitleOption.Quit);
                    ShowCosmos(false);
                    break;
                case IntroFlow.Step.Characters: ShowCosmos(_flow.Joining); break;
                case IntroFlow.Step.Language:
                    // Preselects the language currently in use; the last matching entry wins.
                    for (int i = 0; i < _languages.All.Count; i++)
                        if (_languages.All[i].Code == _context.Text.Language) _selected = i;
                    ShowCosmos(false);
                    break;
                case IntroFlow.Step.Birth: ShowCosmos(true); break;
                case IntroFlow.Step.RealName:
                    ShowCosmos(true);
                    _typed = _flow.RealName ?? string.Empty;
                    _problemKey = null;
                    break;
                case IntroFlow.Step.CharacterName:
                    // The character name step keeps the fog and backdrop set by the earlier steps.
                    _typed = _flow.CharacterName ?? string.Empty;
                    _suggestion = NameRules.Suggest(_names.Suggestions, _random, null);
                    _problemKey = null;
                    break;
                case IntroFlow.Step.Gender:
                    // The pop plays only when Gender follows a name step, not when it is reached
                    // by going back.
                    if (previous == IntroFlow.Step.CharacterName || previous == IntroFlow.Step.RealName || previous == IntroFlow.Step.RealNameDoubt) _sounds.Pop();
                    // Preselects the answer matching the gender chosen earlier.
                    if (_flow.Gender == CharacterGender.Woman) _selected = 1;
                    break;
                case IntroFlow.Step.Modeling: _selected = 0; break;
                case IntroFlow.Step.Descent:
                    _sounds.Rise();
                    break;
            }
        }

        private void ShowCosmos(bool cosmos)
        {
            // Cosmos steps turn fog off. Other steps turn it back on only when it was on at Init,
            // and shared screens never touch it.
            if (!_sharing) RenderSettings.fog = !cosmos && _fogWas;
            // Cosmos steps clear to a near-black colour; other steps show the skybox when one is
            // set.
            _camera.clearFlags = cosmos || RenderSettings.skybox == null ? CameraClearFlags.SolidColor : CameraClearFlags.Skybox;
            _camera.backgroundColor = cosmos ? new Color(0.015f, 0.015f, 0.05f) : GreyboxPalette.Sky;
            // The near plane is set in Init; the far plane is 260 in space and 700 in the world.
            _camera.farClipPlane = cosmos ? 260f : 700f;
        }

        /// <summary>The camera's own moves: a slow circle over the title, a glide into the space,
        /// then close looks at whoever is on screen. Snaps when told to.</summary>
        private void PlaceCamera(bool snap)
        {
            var step = _flow.Current;
            float inStep = _flow.StepTime;
            var subject = _stage.BeingPosition;
            var centre = _stage.BodyCentre;

            Vector3 at, look;
            switch (step)
            {
                // A joining player gets a fixed snapped shot of the stage origin, overriding the
                // orbit used by the other character list.
                case IntroFlow.Step.Characters when _flow.Joining:
                    at = CosmosStage.Origin + new Vector3(-1f, 1.5f, -24f); look = CosmosStage.Origin; snap = true; break;

                case IntroFlow.Step.Characters:
                case IntroFlow.Step.Title:
                case IntroFlow.Step.Language:
                    // Orbits the origin at radius 150 and height 72 while looking at (0, 6, 0).
                    // These steps always snap, because the angle itself animates.
                    _titleAngle += Time.unscaledDeltaTime * 4.0f;
                    float a = _titleAngle * Mathf.Deg2Rad;
                    at = new Vector3(Mathf.Sin(a) * TitleRadius, TitleHeight, Mathf.Cos(a) * TitleRadius);
                    look = new Vector3(0, 6, 0);
                    snap = true;
                    break;

                case IntroFlow.Step.Birth:
                    var booth = CosmosStage.Origin;
                    // Between 7 and 10.5 s of step time the shot turns from the booth to the
                    // being; between 12 and 23 s it closes in. At 8.75 s, up = SmoothStep(0.5) =
                    // 0.5.
                    float up = Mathf.SmoothStep(0, 1, Mathf.InverseLerp(7f, 10.5f, inStep));
                    float out_ = Mathf.SmoothStep(0, 1, Mathf.InverseLerp(12f, 23f, inStep));
                    look = Vector3.Lerp(booth, subject, up);
                    at = Vector3.Lerp(booth + new Vector3(-1f, 1.5f, -21f), subject + new Vector3(-3f, 1f, -13f), up);
                    at = Vector3.Lerp(at, subject + new Vector3(0f, -0.4f, -8.5f), out_);
                    look = Vector3.Lerp(look, subject + new Vector3(0, -2.6f, 0f), out_);
                    // The shot snaps only in the first tenth of a second of Birth, then eases.
                    snap = inStep < 0.1f;
                    break;

                case IntroFlow.Step.RealName:
                case IntroFlow.Step.RealNameDoubt:
                case IntroFlow.Step.CharacterName:
                    // Wide screens pull back to 10 units and look lower, fitting the being above
                    // the name panel.
                    bool wide = _camera.aspect > 1.2f;
                    at = subject + new Vector3(0f, -0.4f, wide ? -10f : -8.5f);
                    look = subject + new Vector3(0f, wide ? -3.6f : -2.6f, 0);
                    break;

                case IntroFlow.Step.Modeling:
                    at = centre + new Vector3(-1.1f, 0.30f, -4.3f); look = centre + new Vector3(-1.1f, 0.1f, 0f); break;

                case IntroFlow.Step.Farewell:
                    at = centre + new Vector3(0f, 0.55f, -3.6f); look = centre + new Vector3(0f, 0.15f, 0f); break;

                case IntroFlow.Step.Forgetting:
                    // While forgetting, the camera drifts up 0.1 and back 0.5 per second.
                    at = centre + new Vector3(0f, 0.55f + inStep * 0.1f, -3.6f - inStep * 0.5f);
                    look = centre + new Vector3(0, 0.1f, 0f); break;

                case IntroFlow.Step.Descent:
                    at = centre + new Vector3(0, 0.6f, -4.5f);
                    // The look point sinks 6 units per second, tilting the camera down during the
                    // descent.
                    look = centre + new Vector3(0, -2.0f - inStep * 6f, 0f); break;

                // Remaining steps share a mid-distance shot of the body centre.
                default:
                    at = centre + new Vector3(0, 0.4f, -5.4f); look = centre + new Vector3(0, -1.0f, 0f); break;
            }

            var rotation = Quaternion.LookRotation(look - at, Vector3.up);
            var transform = _camera.transform;
            if (snap) { transform.SetPositionAndRotation(at, rotation); return; }

            // Frame-rate-independent easing: each frame moves 1 − e^(−2.5 dt) of the way, about 4%
            // at 60 fps, and about 92% of the gap closes per second at any frame rate.
            float blend = 1f - Mathf.Exp(-2.5f * Time.unscaledDeltaTime);
            transform.SetPositionAndRotation(Vector3.Lerp(transform.position, at, blend), Quaternion.Slerp(transform.rotation, rotation, blend));
        }

        private void Finish()
        {
            // Marks the component finished first; from here on, Update and OnGUI only run the
            // fade.
            _finishedAt = Time.unscaledTime;
            _input.Release();
            _sounds.FadeOut();
            // The sounds get 4 seconds to fade out before their component is destroyed.
            Destroy(_sounds, 4f);
            if (!_sharing) RenderSettings.fog = _fogWas;
            if (!_sharing) GraphicsQuality.SetIntroGlow(false);

            Destroy(_stage.gameObject);
            var audioListener = _camera.GetComponent<AudioListener>();
            // Destroy is deferred to the end of the frame, so the listener is removed immediately
            // and is already gone when the callback runs.
            if (audioListener != null) DestroyImmediate(audioListener);
            Destroy(_camera.gameObject);

            var done = _finished;
            // Cleared before the call so a second Finish cannot invoke it again.
            _finished = null;
            done?.Invoke(_flow);
        }

        /// <summary>
        /// Also runs when the component is destroyed without Finish, so glow and input are released
        /// there as well, and the rounded texture is freed.
        /// </summary>
        private void OnDestroy() { if (!_sharing) GraphicsQuality.SetIntroGlow(false); _input.Release(); DestroyTextures(); }
    }
}
