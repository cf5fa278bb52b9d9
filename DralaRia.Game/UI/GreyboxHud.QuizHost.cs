/*
 * Draws the quiz and race parts of the greybox HUD with Unity's immediate-mode GUI: answer pills,
 * the host's reaction to a verdict, a streak badge, a race status chip and the raft lane game.
 * QuizPill, DrawQuizHost and QuizHostArt share _hostStep and _hostStepAt. Whichever host drawer
 * first sees a step change stamps the moment that the shake, pop, sparkle and confetti animations
 * all age from. TrackStreak feeds DrawStreak through _hostStreak and _hostChangedAt. Every drawer
 * reads Time.unscaledTime, so the animations run on real time and ignore the game's time scale.
 */
using DralaRia.Content;
using DralaRia.Feedback;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Raft;
using DralaRia.MiniGames.Runtime;
using DralaRia.Progression;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>
        /// Draws one answer option as an art pill and returns whether the art was found; on false
        /// nothing was drawn. The colour argument doubles as the verdict: Done marks the right
        /// answer and Wrong the wrong one. Any other colour draws a plain pill picked from
        /// QuizPills by index, wrapping with the modulo, so index 5 with 4 pills uses pill 1.
        /// </summary>
        private bool QuizPill(Rect rect, int index, string chip, string label, Color color, bool selected, bool answered)
        {
            bool right = color == Done;
            bool wrong = color == Wrong;
            // The wrong pill jiggles sideways, timed from _hostStepAt, the moment the game's step
            // last changed.
            if (wrong) rect.x += Shake(Time.unscaledTime - _hostStepAt, 7f, 0.45f);
            string pair = right ? "answer_right" : wrong ? "answer_wrong" : QuizPills[index % QuizPills.Length];
            var pill = MiniArt.Get(QuizArt, pair);
            if (pill == null) return false;
            float t = Time.unscaledTime;
            // Once an answer is given, options that are neither right nor wrong fade to half
            // alpha; dim.a then scales the pill art, the label outline and the label fill.
            Color dim = answered && !right && !wrong ? new Color(1f, 1f, 1f, 0.5f) : Color.white;

            // the picked answer glows: a soft sun halo, pulsing while the child decides.
            if (selected)
            {
                // The halo padding swings between 2 and 6 pixels at sin(6t), so the glow breathes
                // about once a second.
                float pad = 4f + 2f * Mathf.Sin(t * 6f);
                Panel(new Rect(rect.x - pad - 4f, rect.y - pad,
                    rect.width + 2f * pad + 8f, rect.height + 2f * pad), new Color(Sun.r, Sun.g, Sun.b, 0.85f), false);
            }

            // a revealed verdict is drawn as a bubble around the button; a right one pops once.
            if (right || wrong)
            {
                // scale maps art pixels to screen pixels, so the bubble's margins (50 art pixels
                // each side, 10% of the art height above) grow with the button.
                float scale = rect.height / (pill.height * LinkBurstLife);
                // The pop rises from 1 to 1.06 and back over 0.35 s after the step change; the
                // half sine ends exactly at 1, and the clamp holds it there afterwards.
                float pop = right ? 1f + 0.06f * Mathf.Sin(Mathf.Clamp01((t - _hostStepAt) / 0.35f) * Mathf.PI) : 1f;
                Rect bubble = new Rect(rect.x - 50f * scale, rect.y - pill.height * 0.10f * scale,
                    rect.width + 100f * scale, rect.height + pill.height * BubbleRise * scale);
                // Re-centring keeps the bubble's middle fixed while pop scales its width and
                // height.
                bubble = new Rect(bubble.center.x - bubble.width * pop / 2f, bubble.center.y - bubble.height * pop / 2f,
                    bubble.width * pop, bubble.height * pop);

                ArtSliceSource(bubble, pill,
                    new Rect(0, 0, pill.width, pill.height),
                    150, 0, 92, 0, scale);
            }
            else
            {
                // GUI.color is global state, so it is saved, multiplied by the dim alpha for the
                // pill draw, and restored so that later draws are not faded.
                Color kept = GUI.color;
                GUI.color = new Color(kept.r, kept.g, kept.b, kept.a * dim.a);
                ArtSliceSource(rect, pill,
                    new Rect(0, 0, pill.width, pill.height),
                    130, 0, 50, 0, rect.height / pill.height);
                GUI.color = kept;
                if (chip != null)  // the letter sits on the badge's front plate
                {
                    // s converts art pixels to screen pixels, so the badge box, 21 art pixels in
                    // and 80 art pixels square, follows the pill's height.
                    float s = rect.height / pill.height;
                    Rect chop = new Rect(rect.x + 21f * s, rect.y + rect.height * 0.47f - 40f * s,
                        80f * s, 80f * s);
                    // The styles are built once from _resultTitle and cached. Size and colour are
                    // set again on each call because every pill shares the cached style.
                    _quizBadgeText ??= new GUIStyle(_resultTitle) { alignment = TextAnchor.MiddleCenter, wordWrap = false };
                    // Font size is 62% of the badge box height, held between 14 and 40; an
                    // 80-pixel badge gives 50, which is clamped to 40.
                    _quizBadgeText.fontSize = Mathf.Clamp(Mathf.RoundToInt(chop.height * 0.62f), 14, 40);
                    _quizBadgeText.normal.textColor = SignInk;
                    // badge letters fit their own box.
                    UiText.Label(chop, chip, FitStyle(_quizBadgeText, chip, chop));
                }
            }

            // The label starts just right of the badge, 0.98 heights in, and is 1.25 heights
            // narrower than the pill, which leaves a gap on the right; MergeSlideTime sets its top
            // offset as a fraction of the height.
            Rect labelArea = new Rect(rect.x + rect.height * 0.98f, rect.y + rect.height * MergeSlideTime,
                rect.width - rect.height * 1.25f, rect.height * 0.76f);
            _quizPillText ??= new GUIStyle(_resultTitle) { alignment = TextAnchor.MiddleCenter, wordWrap = true };
            _quizPillText.fontSize = Big(30, 1.2f);
            GUIStyle shown = FitStyle(_quizPillText, label, labelArea);  // fits THIS option's pill
            // The fitted style's own ink is kept here and restored at the end, because its text
            // colour is changed twice below, once for the outline and once for the fill.
            Color inkFill = shown.normal.textColor;
            Color carve = new Color(0.12f, 0.06f, 0.18f, 0.85f * dim.a);
            shown.normal.textColor = carve;
            // Four copies in the dark carve colour, offset two pixels left, right, up and down,
            // form an outline behind the white label.
            foreach (Vector2 off in new[]
                     { new Vector2(-2, 0), new Vector2(2, 0), new Vector2(0, -2), new Vector2(0, 2) })
                UiText.Label(new Rect(labelArea.x + off.x, labelArea.y + off.y, labelArea.width, labelArea.height), label, shown);
            shown.normal.textColor = new Color(1f, 1f, 1f, dim.a);
            UiText.Label(labelArea, label, shown);
            shown.normal.textColor = inkFill;

            return true;
        }

        /// <summary>
        /// Draws a large star for a right verdict or a cross for a wrong one, centred in the area;
        /// other steps draw nothing. The icon is at most 200 pixels, and nothing is drawn when the
        /// smallest side is under 60.
        /// </summary>
        private void DrawQuizHost(Rect area, ChoiceGame game)
        {
            float size = Mathf.Min(new[] { area.height, area.width, 200f });
            if (size < 60f) return;
            float t = Time.unscaledTime;
            // The time of each step change is stamped so that age measures how long the current
            // verdict has been showing.
            if (game.Current != _hostStep) { _hostStep = game.Current; _hostStepAt = t; }
            float age = t - _hostStepAt;

            Vector2 center = area.center;
            string icon; float growth = 1f; float shake = 0f;
            switch (game.Current)
            {
                // The star swells to 1.35 times its size and back over 0.5 s; the sine peaks at
                // age 0.25, which gives growth 1.35.
                case ChoiceGame.Step.Right:  icon = "star"; growth = 1f + Mathf.Sin(Mathf.Clamp01(age / 0.5f) * Mathf.PI) * 0.35f; break;
                // The cross shakes at 40 rad/s, and its amplitude falls linearly from 18 pixels to
                // 0 at 0.6 s; at age 0.3 the shake is at most 9 pixels.
                case ChoiceGame.Step.Wrong:  icon = "nope"; shake = Mathf.Sin(age * 40f) * Mathf.Max(0f, 1f - age / 0.6f) * 18f; break;
                default: return;
            }

            Texture2D image = HudIcons.Get(icon);
            if (image == null) return;
            float box = size * growth;
            DrawIcon(new Rect(center.x - box / 2f + shake, center.y - box / 2f, box, box), image);

            if (game.Current != ChoiceGame.Step.Right) return;
            Texture2D sparkle = HudIcons.Get("sparkle");
            if (sparkle == null) return;
            // Six sparkles sit 60 degrees apart, turned by 0.4 rad. Over 0.7 s they drift outward
            // from 0.45 to 0.95 of the icon size while fading to transparent. After that they are
            // still drawn, but fully clear.
            float drift = Mathf.Clamp01(age / 0.7f);
            Color kept = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, kept.a * (1f - drift));
            for (int i = 0; i < 6; i++)
            {
                float angle = i * Mathf.PI / 3f + 0.4f;
                float radius = size * (0.45f + drift * 0.5f);
                float puff = size * 0.22f;
                DrawIcon(new Rect(center.x + Mathf.Cos(angle) * radius - puff / 2f, center.y + Mathf.Sin(angle) * radius - puff / 2f, puff, puff), sparkle);
            }
            GUI.color = kept;
        }
        /// <summary>The host's art mood for this step while the answer burst is playing; false = no card host.</summary>
        private bool QuizHostArt(Rect area, ChoiceGame game)
        {
            // Without host_cheering art the method draws nothing at all, not even the bits.
            if (MiniArt.Get(QuizArt, "host_cheering") == null) return false;
            float t2 = Time.unscaledTime;
            // Besides stamping the step time, a change into Right plays the burst sound. It plays
            // once per step, because later frames find _hostStep already equal.
            if (game.Current != _hostStep) { _hostStep = game.Current; _hostStepAt = t2; if (game.Current == ChoiceGame.Step.Right) ArtSound.Play("fx.burst", 0.7f, 1f, 0.06f); }
            float age = t2 - _hostStepAt;
            bool right = game.Current == ChoiceGame.Step.Right, wrong = game.Current == ChoiceGame.Step.Wrong;
            if (!right && !wrong) { DrawBits(); return true; }  // no verdict yet — no host pose
            // The host's height is capped at 260 pixels. Below 70 no pose is drawn, but true is
            // still returned.
            float h = Mathf.Min(area.height, 260f);
            if (h < 70f) return true;
            Texture2D frame = MiniArt.Get(QuizArt, right ? "host_cheering" : "host_oops");
            // With at least four host frames in the set, the cheering pose swaps with anim/host_2
            // every 0.2 s, on even values of floor(age*5). The oops pose switches to anim/host_3
            // after 0.35 s. A missing frame falls back to the base pose through ??.
            bool animated = ArtFrameCount(QuizArt, "host") >= 4;
            if (animated && right && Mathf.FloorToInt(age * 5f) % 2 == 0) frame = MiniArt.Get(QuizArt, "anim/host_2") ?? frame;
            if (animated && wrong && age > 0.35f) frame = MiniArt.Get(QuizArt, "anim/host_3") ?? frame;
            // The width keeps the frame's aspect ratio at height h.
            float w = h * frame.width / frame.height;
            // A right verdict makes the host hop: |sin(8·age)| lifts it by up to 6% of h, about
            // 2.5 times a second. A wrong verdict shakes it like the cross icon, but with 12
            // pixels of amplitude.
            float jump = right ? Mathf.Abs(Mathf.Sin(age * 8f)) * h * 0.06f : 0f;
            float shake = wrong ? Mathf.Sin(age * 40f) * Mathf.Max(0f, 1f - age / 0.6f) * 12f : 0f;
            Rect host = new Rect(area.center.x - w / 2f + shake, area.yMax - h - jump, w, h);
            if (right)  // joy: a sparkle star beside each arm
            {
                Texture2D star = MiniArt.Get(QuizArt, "star_big");
                // The stars start at half of h, swell to 0.75 h at 0.25 s and settle back to 0.5 h
                // by 0.5 s.
                float pop = Mathf.Clamp01(age / 0.5f), star_h = h * (0.50f + 0.25f * Mathf.Sin(pop * Mathf.PI));
                if (star != null)
                {
                    ArtSprite(new Rect(host.x - star_h * 0.95f, host.y + h * 0.10f, star_h * 1.15f, star_h), star, Color.white);
                    ArtSprite(new Rect(host.xMax - star_h * BubbleRise, host.y + h * 0.10f, star_h * 1.15f, star_h), star, Color.white);
                }
            }
            // pop_t eases through EaseOutBack over the first 0.3 s and is passed for both axes,
            // with the pivot at the host's bottom centre.
            float pop_t = EaseOutBack(Mathf.Clamp01(age / 0.3f));
            ArtSquash(host, frame, new Vector2(host.center.x, host.yMax), pop_t, pop_t, 0f, Color.white);
            // Once is keyed with this step's start time, so each new right answer brings a fresh
            // key for the two confetti bursts.
            if (right && Once("quiz.right", _hostStepAt))
            {
                Burst(Bits.Confetti, new Vector2(host.x, host.y), 24, 15f, Sun, 1.6f);
                Burst(Bits.Confetti, new Vector2(host.xMax, host.y), 24, 15f, new Color(1f, 0.45f, 0.7f), 1.6f);
            }
            // The bits are drawn after the bursts are queued and before the confetti sprite, so
            // the particles sit under the sprite.
            DrawBits();
            if (right)  // the burst asset: short and merry, over the host
            {
                Texture2D burst = MiniArt.Get(QuizArt, "confetti");
                // p runs from 0 to 1 over RightPopTime; the sprite grows and sinks with it while
                // its alpha falls as 1 - p², for example 0.75 halfway through.
                float p = Mathf.Clamp01(age / RightPopTime);
                float sz = h * (LinkBurstLife + 0.7f * Ease(p));
                ArtSprite(new Rect(host.center.x - sz * 0.52f, host.y - sz * 0.35f + p * h * BubbleRise, sz * 1.03f, sz),
                    burst, new Color(1, 1, 1, 1 - p * p));
            }
            return true;
        }

        /// <summary>Streak = consecutive correct answers as the game counts them (abort/round reset it).</summary>
        private void TrackStreak(ChoiceGame game)
        {
            // A different game object, or an answer count below the last one seen (the counters
            // were reset), sets a new baseline and clears the streak without counting anything.
            if (game != _hostGame || game.StepsAnswered < _hostAnswered)
            {
                _hostGame = game; _hostAnswered = game.StepsAnswered; _hostCorrect = game.CorrectSteps; _hostStreak = 0; return;
            }
            // When no new answer has arrived, nothing changes, so the pop timestamp stays where it
            // was.
            if (game.StepsAnswered == _hostAnswered) return;
            // Any change that raises CorrectSteps extends the streak by one, even if several
            // answers arrived at once; otherwise the streak resets to 0.
            _hostStreak = game.CorrectSteps > _hostCorrect ? _hostStreak + 1 : 0;
            _hostAnswered = game.StepsAnswered; _hostCorrect = game.CorrectSteps;
            // _hostChangedAt restarts the badge pop in DrawStreak.
            _hostChangedAt = Time.unscaledTime;
        }

        private void DrawStreak(Rect body)
        {
            // The fire badge appears only from two correct answers in a row.
            if (_hostStreak < 2) return;
            Texture2D fire = HudIcons.Get("fire");
            float pop = Mathf.Clamp01((Time.unscaledTime - _hostChangedAt) / 0.4f);
            // The icon swells from 34 to about 46 pixels and back over 0.4 s after the streak
            // changes; the offset keeps it centred in its 34-pixel slot.
            float size = 34f * (1f + Mathf.Sin(pop * Mathf.PI) * 0.35f);
            float right = body.xMax - 92f;
            if (fire != null)
                DrawIcon(new Rect(right + (34f - size) / 2f, body.y + 6f + (34f - size) / 2f, size, size), fire);
            // The count label is drawn even when the fire icon is missing.
            UiText.Label(new Rect(right + 38f, body.y + 4f, 56f, 38f), "×" + _hostStreak,
                new GUIStyle(_small) { normal = { textColor = Sun } });
        }

        /// <summary>
        /// Shows one status line about the rival in a race. On the result screen it gives the
        /// outcome; otherwise it shows a challenge line, a not-started line or the rival's live
        /// progress.
        /// </summary>
        private void DrawRace(Rect card, ActivityController activity)
        {
            Race race = activity.Race;
            Race.Runner rival = activity.Rival;
            if (race == null || rival == null) return;
            // A rival without a name key is labelled by seat, shown one-based, so seat 0 reads as
            // player 1.
            string name = rival.NameKey == null ? _text.Format("hud.player_tag", (rival.Seat + 1).ToString()) : _text.Get(rival.NameKey);
            string line;
            if (activity.Current == ActivityController.Screen.Result)
            {
                Race.Runner mine = race.Me(activity.Seat);
                switch (race.Outcome(activity.Seat))
                {
                    case RaceOutcome.Waiting: line = _text.Format("race.waiting", name, rival.Correct.ToString(), rival.Steps.ToString()); break;
                    // The _time text variants are chosen for a win or a loss when both runners
                    // have the same correct count.
                    case RaceOutcome.Won: line = _text.Format(mine.Correct == rival.Correct ? "race.won_time" : "race.won", name, mine.Correct.ToString(), rival.Correct.ToString()); break;
                    case RaceOutcome.Lost: line = _text.Format(mine.Correct == rival.Correct ? "race.lost_time" : "race.lost", name, mine.Correct.ToString(), rival.Correct.ToString()); break;
                    case RaceOutcome.Tie: line = _text.Format("race.tie", name, mine.Correct.ToString(), rival.Correct.ToString()); break;
                    default: return;
                }
            }
            else if (activity.RaceWaitsForMe) line = _text.Format("race.challenge", name);
            else if (!rival.Started) line = _text.Format("race.not_started", name);
            else
            {
                // A rival who has left gets no line during play.
                if (rival.Left) return;
                line = rival.Done
                    ? _text.Format("race.rival_done", name, rival.Correct.ToString(), rival.Steps.ToString())
                    : _text.Format("race.rival", name, rival.Correct.ToString(), Mathf.Min(rival.Answered + 1, rival.Steps).ToString(), rival.Steps.ToString());
            }
            GUIStyle style = TagStyle(RaceColor);
            // The chip fits its text plus 56 pixels of padding, but is held to 60% of the card
            // width, or to 92% when the title runs past the card's centre.
            float width = Mathf.Min(style.CalcSize(new GUIContent(line)).x + 56f, card.width * (_titleEnd > card.center.x ? 0.92f : 0.6f));
            // centred near the top of the result card; at the card's bottom edge when the
            // title reaches the corner; over the corner otherwise.
            Rect chip = activity.Current == ActivityController.Screen.Result ? new Rect(card.center.x - width / 2f, card.y + 40f, width, 56f)
                : _titleEnd > card.xMax - OptionChipSize - width - 8f ? new Rect(card.center.x - width / 2f, card.yMax - 28f, width, 56f)
                : new Rect(card.xMax - OptionChipSize - width, card.y - 28f, width, 56f);
            Panel(chip, RaceColor, true);
            UiText.Label(chip, line, style);
        }

        /// <summary>
        /// Draws the raft lane game as flat shapes: a prompt, a status line, and a river where logs
        /// in three lanes slide toward the raft, with three answer cards along the top.
        /// </summary>
        private void DrawRaftPlain(Rect body, RaftGame game, ActivityController activity)
        {
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            CatchRound round = game.Round;
            // Progress is drawn on every step, but the river only while a round exists and the
            // game is neither waiting nor done.
            if (round == null || game.Current == RaftGame.Step.Waiting || game.Current == RaftGame.Step.Done) return;
            _catchAsk ??= new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            bool attempting = game.Current == RaftGame.Step.Sailing;
            bool cheering = game.Current == RaftGame.Step.Right;     // the right lane in green
            bool ignored = game.Current == RaftGame.Step.Wrong;      // the right lane marked, the mistake in red
            float y = body.y + 70f;
            string spoken = Resolve(round.PromptKey, round.PromptArgs);
            Rect ask = new Rect(body.x + 30f, y, body.width - 60f, _upright ? 120f : 84f);
            GUIStyle askStyle = new GUIStyle(_catchAsk) { fontSize = 28 };
            // The prompt box grows to the text's measured height plus 20. Growth is capped at 220
            // pixels when upright or 130 otherwise, and the box never drops below its starting 120
            // or 84.
            ask.height = Mathf.Max(ask.height, Mathf.Min(askStyle.CalcHeight(new GUIContent(spoken ?? string.Empty), ask.width - 32f) + 20f, _upright ? 220f : 130f));
            Panel(new Rect(ask.x - 5f, ask.y - 5f, ask.width + 10f, ask.height + 10f), Sun, true); // marker border
            Panel(ask, Ink, false);
            Rect inner = new Rect(ask.x + 16f, ask.y + 4f, ask.width - 32f, ask.height - 8f);
            UiText.Label(inner, spoken, FitStyle(_catchAsk, spoken, inner));
            y = ask.yMax + 8f;
            // Before the raft moves, the status asks the player to go, with touch wording when
            // touch controls are live. After a bump it counts bumps out of 3; in every other case
            // it shows raft.turn.
            string status = attempting && !game.Moving ? _text.Get(TouchControls.Live ? "raft.go.touch" : "raft.go")
                : attempting && game.Bumps > 0 ? _text.Format("raft.bumps", game.Bumps.ToString(), 3.ToString())
                : _text.Get("raft.turn");
            Rect statusRect = new Rect(body.x + 30f, y, body.width - 60f, PictureNameHeight);
            UiText.Label(statusRect, status, FitStyle(new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 24 }, status, statusRect));
            y = statusRect.yMax + 6f;

            Rect world = new Rect(body.x + 20f, y, body.width - 40f, Mathf.Max(260f, body.yMax - y - 6f));
            // The river's frame colour reports the step: Ink while sailing, Done on a right
            // answer, Wrong otherwise.
            Panel(world, attempting ? Ink : cheering ? Done : Wrong, true);
            Rect inset = new Rect(world.x + 4f, world.y + 4f, world.width - 8f, world.height - 8f);
            Bar(inset, RaftWater);
            float columnWidth = inset.width / 3f;
            if (attempting)  // each lane is a tap target
            {
                // Lane taps report options 1 to 3, one-based, for the left, middle and right
                // thirds.
                for (int lane = 0; lane < 3; lane++)
                    Tap(new Rect(inset.x + lane * columnWidth, inset.y, columnWidth, inset.height), new TapAction { Option = lane + 1 });
            }
            // Inside the group, coordinates are relative to inset, which is why the drawing below
            // starts at x 0.
            GUI.BeginGroup(inset);
            // The sky strip at the top holds the answer cards. raftY puts the raft line at 86% of
            // the height, and row is the pixel height of one unit of river distance, with RaftView
            // units between the sky and the raft.
            float sky = Mathf.Clamp(inset.height * 0.16f, 60f, 120f);
            float raftY = inset.height * 0.86f;
            float row = (raftY - sky) / (RaftView);
            // Down maps a river distance to a y. A distance equal to Progress lands on the raft
            // line, and each unit ahead sits one row higher, so logs slide down as Progress grows.
            float Down(double distance) => raftY - (float)(distance - game.Progress) * row;
            // Foam rows start at the whole distance under the raft and reach RaftView + 1 units
            // ahead; rows outside the river strip are skipped.
            for (int distance = Mathf.FloorToInt((float)game.Progress); distance < game.Progress + RaftView + 1.0; distance++)
            {
                float wave_y = Down(distance + 0.5);
                if (wave_y < sky || wave_y > inset.height) continue;
                for (int lane = 0; lane < 3; lane++)  // wave foam: three short ticks per row, zig-zagged per row
                    Bar(new Rect(lane * columnWidth + columnWidth * (distance % 2 == 0 ? 0.2f : 0.55f), wave_y, columnWidth * 0.25f, 4f), RaftWaterLight);
            }
            for (int lane = 1; lane < 3; lane++)
                Bar(new Rect(lane * columnWidth - 2f, sky, 4f, inset.height - sky), new Color(1f, 1f, 1f, 0.16f));
            foreach (RaftLog log in game.Logs)
            {
                float log_y = Down(log.Distance);
                if (log.Hit || log_y < sky + 8f || log_y > inset.height + 20f) continue;  // struck logs are gone
                // A log is about three quarters of a lane wide, centred on its distance and at
                // least 18 pixels tall.
                Rect drawn = new Rect(log.Lane * columnWidth + columnWidth * 0.12f, log_y - row * 0.22f,
                    columnWidth * 0.76f, Mathf.Max(18f, row * 0.44f));
                Panel(drawn, RaftWoodDark, false);
                Bar(new Rect(drawn.x + 4f, drawn.y + 4f, drawn.width - 8f, drawn.height - 8f), RaftWood);
                Dot(new Rect(drawn.x + 8f, drawn.center.y - 6f, 12f, 12f), RaftWoodDark);
            }
            // The finish line is drawn once it comes below the sky strip.
            float finish = Down(game.Length);
            if (finish > sky)
                Bar(new Rect(0f, finish - 3f, inset.width, 6f), new Color(1f, 1f, 1f, 0.5f));
            GUIStyle cell = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 28, fontStyle = FontStyle.Bold, wordWrap = true };
            cell.normal.textColor = CellInk;
            for (int lane = 0; lane < 3; lane++)
            {
                Rect card = new Rect(lane * columnWidth + 5f, 6f, columnWidth - 10f, sky - 8f);
                // After a wrong answer, the mistaken lane's card is framed in Wrong and the good
                // lane's in Sun. A right answer frames the good lane in Done, and all other cards
                // keep a dark wood frame.
                bool fixed_card = ignored && lane == game.GoodLane;
                Color fill = cheering && lane == game.GoodLane ? Done : ignored && lane == game.Mistake ? Wrong
                    : fixed_card ? Sun : RaftWoodDark;
                Panel(new Rect(card.x - 3f, card.y - 3f, card.width + 6f, card.height + 6f), fill, false);
                Panel(new Rect(card.x + 3f, card.y + 3f, card.width - 6f, card.height - 6f), new Color(0.95f, 0.96f, 0.98f), false);
                string label = game.Labels[lane] ?? string.Empty;
                Rect cardText = new Rect(card.x + 8f, card.y + 5f, card.width - 16f, card.height - 10f);
                UiText.Label(cardText, label, FitStyle(cell, label, cardText));
            }
            // the boat — gone once it has sunk.
            bool attemptView = ignored || cheering;
            // The raft is hidden only when the verdict is wrong and the raft has sunk.
            if (!ignored || !game.Sunk)
            {
                float size = Mathf.Min(columnWidth * 0.5f, 120f);
                // During a verdict the raft is drawn just under the sky strip by the cards;
                // otherwise it sits on the raft line in its current lane.
                Rect boat = new Rect(game.Lane * columnWidth + columnWidth / 2f - size / 2f, (attemptView ? sky + 10f : raftY) - size * 0.1f, size, size * 0.7f);
                bool bumping = game.SinceBump < 0.6 && attempting;  // a knock NOW, not for the rest of the lane run
                Panel(boat, bumping ? Wrong : RaftWoodDark, false);
                for (int plank = 0; plank < 4; plank++)
                    Bar(new Rect(boat.x + 4f + plank * ((boat.width - 8f) / 4f), boat.y + 4f, (boat.width - 8f) / 4f - 3f, boat.height - 8f), bumping ? Wrong : cheering ? Done : new Color(0.86f, 0.68f, 0.42f));
                Bar(new Rect(boat.center.x - 2f, boat.y - boat.height * 0.5f, 4f, boat.height * 0.9f), CellInk);
                Bar(new Rect(boat.center.x + 2f, boat.y - boat.height * 0.5f, boat.width * 0.28f, boat.height * 0.30f), Sun);
            }
            // EndGroup pairs with the BeginGroup above, and every early return in this method
            // comes before the group opens.
            GUI.EndGroup();
        }
    }
}
