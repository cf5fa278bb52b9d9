/*
 * Runs the first-day lessons by feeding what the player does into a TutorialFlow and drawing one
 * card for the current step. Init wires the motor's Jumped event and an InteractedEvent
 * subscription. Each Update waits for the player to land plus a short delay, then reports walking
 * distance, sprint and crouch time and slides, handles the two-press skip, brings the beach ball
 * back during the grab step, and ticks the flow. When the flow ends it pays or toasts and destroys
 * itself, and OnDestroy undoes the hooks. The static CardShown and CardBottom expose the card's
 * visibility and lower edge.
 */
using System;
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Controls;
using DralaRia.Game.Interaction;
using DralaRia.Game.PhysicsTools;
using DralaRia.Game.Player;
using DralaRia.Game.UI;
using DralaRia.Game.World;
using DralaRia.Progression.Onboarding;
using UnityEngine;

namespace DralaRia.Game.Intro
{
    /// <summary>
    /// The first day. One card, one thing to try at a time — move, jump,
    /// run, sneak, then pick something up, throw it, ride the slide, and
    /// talk to someone. Finishing pays a few coins; skipping pays nothing.
    /// </summary>
    public sealed class TutorialGuide : MonoBehaviour
    {
        private static readonly Color Ink = new Color(0.10f, 0.11f, 0.20f);
        private static readonly Color Card = new Color(1f, 1f, 1f, 0.95f);
        private static readonly Color Sun = new Color(1f, 0.78f, 0.28f);
        private static readonly Color Done = new Color(0.45f, 0.88f, 0.50f);
        /// <summary>
        /// Recomputed at the top of every Update and cleared in OnDestroy, so it is false whenever
        /// the card is not on screen.
        /// </summary>
        public static bool CardShown { get; private set; }
        private const float StartDelay = 1.5f;
        private const int FirstMissionCoins = 20;

        GameContext _context;
        PlayerRig _rig;
        TutorialFlow _flow;
        /// <summary>
        /// Below zero means the player has not landed yet; Started reads this.
        /// </summary>
        float _groundedAt = -1f;
        IDisposable _subscription;
        Vector3 _lastPosition;

        /// <summary>How long the player has to repeat the command before the card actually lets go.</summary>
        private const float SkipConfirmSeconds = 3f;
        /// <summary>
        /// Both start at -10, so Asking is false at first and the first ball check is never
        /// throttled.
        /// </summary>
        float _skipAsked = -10f;
        float _ballCheckedAt = -10f;

        /// <summary>
        /// Until this runs, _flow is null and Update and OnGUI do nothing beyond clearing
        /// CardShown. If the flow built from the soul already reports IsOver, the component
        /// destroys itself at once, and OnDestroy unhooks what was wired here.
        /// </summary>
        public void Init(GameContext context, PlayerRig rig, Soul soul)
        {
            _context = context;
            _rig = rig;
            _flow = new TutorialFlow(soul);
            _lastPosition = rig.Root.transform.position;
            _rig.Motor.Jumped += OnJumped;
            _subscription = context.Events.Subscribe<InteractedEvent>(OnInteracted);
            if (_flow.IsOver) Destroy(this);
        }

        /// <summary>
        /// True for three seconds after the first hint press; a second press in that window skips.
        /// </summary>
        bool Asking => Time.time - _skipAsked < SkipConfirmSeconds;

        /// <summary>
        /// Only hides the card. Update keeps tracking lessons while a menu is open or the player is
        /// indoors.
        /// </summary>
        bool Covered
        {
            get
            {
                LocalPlayer local = _rig.Local;
                return local.Activity.IsOpen || local.WardrobeMenu.IsOpen || local.Menu.IsOpen || local.Map.IsOpen
                       || local.Feedback.IsOpen || local.TestBench.IsOpen || local.Account.IsOpen
                       || local.Naming.IsOpen || local.TimeDial.IsOpen || Indoors;
            }
        }

        const float InteriorsWestOf = -1300f;
        bool Indoors => _rig.Root.transform.position.x < InteriorsWestOf;

        /// <summary>
        /// Example: landing at t=10 means lessons start counting at t=11.5.
        /// </summary>
        bool Started => _groundedAt >= 0f && Time.time - _groundedAt >= StartDelay;

        private float _seeThrough;

        private void Update()
        {
            // Set before any early return, so the flag stays current even before Init or landing.
            CardShown = _flow != null && !_flow.IsOver && Started && !Covered;
            // The card fades while a doorway is in front of the player.
            bool atTheDoor = _rig?.Interactor != null && _rig.Interactor.Current is Doorway;
            // Uses unscaled time, so the fade still runs when the time scale is zero. At 4 per
            // second a full fade takes a quarter second.
            _seeThrough = Mathf.MoveTowards(_seeThrough, atTheDoor ? 1f : 0f, Time.unscaledDeltaTime * 4f);
            if (_flow == null) return;

            if (_groundedAt < 0f)
            {
                // Wait for the player to actually land before the lessons start.
                if (_rig.Motor.IsGrounded) _groundedAt = Time.time;
                // Kept current while falling, so the first grounded frame does not count the whole
                // drop as a step.
                _lastPosition = _rig.Root.transform.position;
                return;
            }

            if (!Started) return;

            Vector3 position = _rig.Root.transform.position;
            if (_rig.Motor.IsGrounded)
            {
                // Only horizontal distance counts. A frame that moves 0.1 m reports 0.1; a jump of
                // 2 m or more is dropped, but _lastPosition still advances.
                float stepped = new Vector2(position.x - _lastPosition.x, position.z - _lastPosition.z).magnitude;
                // A teleport or a fall is not the player walking; a real step is short.
                if (stepped < 2f) _flow.Report(TutorialFlow.Step.Walk, stepped);
            }
            _lastPosition = position;
            // Sprint and crouch report seconds held; a slide reports 1 for every frame spent
            // sliding.
            if (_rig.Motor.IsSprinting) _flow.Report(TutorialFlow.Step.Sprint, Time.deltaTime);
            if (_rig.Motor.IsCrouching) _flow.Report(TutorialFlow.Step.Crouch, Time.deltaTime);
            if (_rig.Motor.IsSliding) _flow.Report(TutorialFlow.Step.Slide, 1f);

            // Skip with the hint command — once to ask, again to let go.
            if (_rig.Input.Current.HintPressed && !_rig.Local.Activity.IsOpen)
            {
                // The first press only records the time. A press within SkipConfirmSeconds of it
                // ends the flow.
                if (Asking) _flow.Skip();
                else _skipAsked = Time.time;
            }

            // If the ball rolled away, bring it back.
            if (_flow.Current == TutorialFlow.Step.Grab && !_flow.Praising) BringBall(position);

            // Runs after this frame's reports, so a step finished now is seen by the IsOver check
            // below.
            _flow.Tick(Time.deltaTime);

            if (_flow.IsOver)
            {
                if (_flow.Skipped) _context.Players.ToastAll(TouchControls.Pick(_context.Text, "tutorial.skipped"), null);
                else
                {
                    // Only a finished flow pays; a skipped one just shows a toast.
                    _context.Story.Progress.Work.Earn(FirstMissionCoins);
                    _context.Players.ToastAll(_context.Text.Format("tutorial.done", FirstMissionCoins.ToString()), "trophy");
                }
                Destroy(this);
            }
        }

        /// <summary>
        /// Puts the nearest free lesson ball back beside the player when it has
        /// ended up too far away. Checked at most once per start delay.
        /// </summary>
        private void BringBall(Vector3 position)
        {
            // Throttled to one search every StartDelay seconds, because it scans every prop.
            if (Time.time - _ballCheckedAt < StartDelay) return;
            _ballCheckedAt = Time.time;

            Grabbable ball = null;
            float nearest = float.MaxValue;
            foreach (Grabbable grabbable in Grabbable.All)
            {
                // Only a free beach ball qualifies. A ball someone holds is never moved.
                if (grabbable == null || grabbable.IsPlayer || grabbable.IsHeld || grabbable.InteractableId != "prop.beach_ball") continue;
                float away = (grabbable.transform.position - position).sqrMagnitude;
                if (away < nearest) { nearest = away; ball = grabbable; }
            }
            // Squared distances are compared, so the limit is BallReach squared (25, i.e. 5 m).
            if (ball == null || nearest <= BallReach * BallReach) return;

            Vector3 ahead = _rig.Root.transform.forward;
            ahead.y = 0f;
            // The flattened forward vector can shrink to nothing if the root points almost
            // straight up or down; world forward is used then.
            if (ahead.sqrMagnitude < 0.01f) ahead = Vector3.forward;
            Vector3 direction = Quaternion.Euler(0f, 20f, 0f) * ahead.normalized;
            // Turns the flat facing 20 degrees about the vertical, then goes 1.15 m that way and
            // 0.6 m up, so the ball drops in view beside the player.
            Vector3 spot = position + direction * 1.15f + Vector3.up * 0.6f;

            Rigidbody body = ball.Body;
            if (body != null)
            {
                // Motion is cleared and both the body and the transform are moved, so the ball
                // neither keeps rolling nor snaps back to its old physics position.
                PhysicsCompat.SetVelocity(body, Vector3.zero);
                body.angularVelocity = Vector3.zero;
                body.position = spot;
            }
            ball.transform.position = spot;
        }

        /// <summary>How far the ball may be from the player before it is brought back.</summary>
        const float BallReach = 5f;

        void OnJumped()
        {
            if (Started) _flow.Report(TutorialFlow.Step.Jump, 1);
        }

        void OnInteracted(InteractedEvent e)
        {
            if (!Started) return;
            // Any grab or throw counts; talking counts only with npc.inventor.
            if (e.Verb == "grab") _flow.Report(TutorialFlow.Step.Grab, 1);
            else if (e.Verb == "throw") _flow.Report(TutorialFlow.Step.Throw, 1);
            else if (e.Verb == "talk" && e.InteractableId == "npc.inventor") _flow.Report(TutorialFlow.Step.Talk, 1);
        }

        void Awake()
        {
            // OnGUI places everything by absolute rects, so Unity's layout pass is turned off.
            useGUILayout = false;
        }

        /// <summary>Where the card's panel ends, in design points.</summary>
        public static float CardBottom { get; private set; } = 220f;

        /// <summary>Width kept free on the right for the mission cards.</summary>
        private const float MissionCardSpace = 580f;

        private void OnGUI()
        {
            if (_flow == null || _flow.IsOver || !Started || Covered) return;
            EnsureStyles();

            // Laid out at 820 design points.
            float k = UiScale.Of(Screen.width, Screen.height, 820f, 1080f);
            GUI.matrix = Matrix4x4.Scale(new Vector3(k, k, 1f));
            float width = Screen.width / k;

            // Example: Step.Walk gives "tutorial.walk", with ".touch" or ".keys" added for the
            // instruction.
            string baseKey = "tutorial." + _flow.Current.ToString().ToLowerInvariant();
            bool touch = TouchControls.Live;
            string instruction = _context.Text.Get(baseKey + (touch ? ".touch" : ".keys"));
            string skipHint = _context.Text.Get((Asking ? "tutorial.skipping" : "tutorial.skip") + (touch ? ".touch" : ""));
            string headline = _flow.Praising ? _context.Text.Get("tutorial.great") : _context.Text.Get(baseKey);

            // Centred — but across the part of the screen the mission cards leave free.
            float right = width - MissionCardSpace - 30f;
            float panelWidth, panelX;
            // Example: width 1920 gives right 1310, panel 760 wide, centred at x 580, which the
            // clamp allows. At width 1000, right is 390, so the panel is 760 wide and centred on
            // the whole screen at x 120.
            if (right >= 520f)
            {
                panelWidth = Mathf.Min(760f, right);
                panelX = Mathf.Clamp(width / 2f - panelWidth / 2f, 30f, 30f + right - panelWidth);
            }
            else
            {
                panelWidth = Mathf.Min(760f, width - 24f);
                panelX = width / 2f - panelWidth / 2f;
            }
            float panelY = 24f;
            if (touch)
            {
                // Below any touch controls in the top half of the screen.
                foreach (TouchButtonSpot spot in TouchControls.Instance.Spots)
                {
                    // Touch spots are in screen pixels; dividing by k turns them into design
                    // points before the 12-point gap.
                    if (spot.Y < Screen.height / 2f) panelY = Mathf.Max(panelY, (spot.Y + spot.Radius) / k + 12f);
                }
            }

            float innerWidth = panelWidth - 40f;
            GUIStyle titleStyle = Fit(_title, headline, innerWidth, 2);
            GUIStyle keyStyle = Fit(_keys, instruction, innerWidth, 3);
            GUIStyle hintStyle = Fit(_small, skipHint, innerWidth, 2);
            float titleHeight = Mathf.Max(50f, titleStyle.CalcHeight(new GUIContent(headline), innerWidth));
            float keyHeight = Mathf.Max(40f, keyStyle.CalcHeight(new GUIContent(instruction), innerWidth));
            float hintHeight = Mathf.Max(28f, hintStyle.CalcHeight(new GUIContent(skipHint), innerWidth));
            // 42 leaves room for the step label, 16 is the progress bar, and the rest are the gaps
            // used when y advances below.
            float panelHeight = 42f + titleHeight + 2f + keyHeight + 8f + 16f + 6f + hintHeight + 4f;

            Rect panel = new Rect(panelX, panelY, panelWidth, panelHeight);
            CardBottom = panel.yMax;

            // Seen through while the player stands at a doorway.
            GUI.color = new Color(1f, 1f, 1f, Mathf.Lerp(1f, 0.2f, _seeThrough));
            Panel(panel, Card);
            // The step total shown is fixed at 8.
            DralaRia.Game.UI.UiText.Label(new Rect(panel.x, panel.y + 14f, panel.width, 30f), _context.Text.Format("tutorial.step", _flow.Number.ToString(), 8.ToString()), _step);
            float y = panel.y + 42f;
            DralaRia.Game.UI.UiText.Label(new Rect(panel.x + 20f, y, innerWidth, titleHeight), headline, titleStyle);
            y += titleHeight + 2f;
            DralaRia.Game.UI.UiText.Label(new Rect(panel.x + 20f, y, innerWidth, keyHeight), instruction, keyStyle);
            y += keyHeight + 8f;

            Rect bar = new Rect(panel.x + 40f, y, panel.width - 80f, 16f);
            Panel(bar, new Color(Ink.r, Ink.g, Ink.b, 0.12f));
            if (_flow.Progress > 0.01f)
                Panel(new Rect(bar.x, bar.y, Mathf.Max(bar.height, bar.width * _flow.Progress), bar.height), _flow.Praising ? Done : Sun);
            // The bar's 16 points plus a 6-point gap.
            y += 22f;
            DralaRia.Game.UI.UiText.Label(new Rect(panel.x + 20f, y, innerWidth, hintHeight), skipHint, hintStyle);
            // The whole card is a tap target carrying the hint action, so touch players can ask to
            // skip by tapping it.
            TapTargets.Add(panel, new TapAction { Hint = true });

            // Reset so later OnGUI drawing elsewhere is not tinted or scaled.
            GUI.color = Color.white;
            GUI.matrix = Matrix4x4.identity;
        }

        /// <summary>
        /// Shrinks a style until the text fits the given number of lines.
        /// </summary>
        private static GUIStyle Fit(GUIStyle style, string text, float width, int lines)
        {
            // Text that fits on one line at full size keeps the shared style unchanged. Otherwise
            // a wrapping clone shrinks 2 points at a time, not below 16, until it fits the allowed
            // lines. The shared style is never altered.
            if (style.CalcSize(new GUIContent(text)).x <= width) return style;
            GUIStyle clone = new GUIStyle(style) { wordWrap = true };
            while (clone.fontSize > 16 && clone.CalcHeight(new GUIContent(text), width) > clone.CalcHeight(new GUIContent("Ag"), width) * lines + 4f) clone.fontSize -= 2;
            return clone;
        }

        private void Panel(Rect rect, Color color)
        {
            // OnGUI runs for several events a frame; drawing only on Repaint avoids doing it more
            // than once.
            if (Event.current.type != EventType.Repaint) return;
            Color previous = GUI.color;
            // Multiplying keeps the see-through alpha set by the caller.
            GUI.color = previous * color;
            _panel.Draw(rect, GUIContent.none, false, false, false, false);
            GUI.color = previous;
        }

        private GUIStyle _panel, _step, _title, _keys, _small;
        private Texture2D _round;

        private void EnsureStyles()
        {
            // Built once, on the first OnGUI, because it needs the fonts from _context.
            if (_panel != null) return;
            _round = new Texture2D(32, 32, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave, wrapMode = TextureWrapMode.Clamp };
            Color32[] pixels = new Color32[32 * 32];
            for (int y = 0; y < 32; y++) for (int x = 0; x < 32; x++)
            {
                // Alpha is full within 15 px of the centre and fades over the last pixel, giving a
                // soft disc. The 15-pixel border stretches it into a rounded rectangle.
                float r = new Vector2(x + 0.5f - 16f, y + 0.5f - 16f).magnitude;
                pixels[y * 32 + x] = new Color32(255, 255, 255, (byte)(Mathf.Clamp01(16f - r) * 255f));
            }
            _round.SetPixels32(pixels);
            _round.Apply();
            _panel = new GUIStyle { normal = { background = _round }, border = new RectOffset(15, 15, 15, 15) };
            UiFonts fonts = _context.Fonts;
            _step = new GUIStyle { font = fonts.Bold, fontSize = 22, alignment = TextAnchor.MiddleCenter, normal = { textColor = new Color(0.45f, 0.47f, 0.60f) } };
            _title = new GUIStyle { font = fonts.Heavy, fontSize = 38, alignment = TextAnchor.MiddleCenter, normal = { textColor = Ink } };
            _keys = new GUIStyle { font = fonts.Bold, fontSize = 28, alignment = TextAnchor.MiddleCenter, normal = { textColor = new Color(0.25f, 0.30f, 0.55f) } };
            _small = new GUIStyle { font = fonts.Bold, fontSize = 20, alignment = TextAnchor.MiddleCenter, normal = { textColor = new Color(0.5f, 0.52f, 0.62f) } };
        }

        void OnDestroy()
        {
            CardShown = false;
            if (_rig != null && _rig.Motor != null) _rig.Motor.Jumped -= OnJumped;
            _subscription?.Dispose();
            // The texture is HideAndDontSave, so it is destroyed here explicitly.
            if (_round != null) Destroy(_round);
        }
    }
}
