/*
 * Draws two mini-games in the immediate-mode GUI: the hop game with art, a plain-shape version of
 * it, and a plain grid for the hunt game. DrawHop hands the whole frame to DrawHopPlain when its
 * art is not available. Both hop paths draw the same things in the same order: status, progress, a
 * sign with the series so far, a hint line, an optional clock, one tap lane per option, and then a
 * field group with the option row and the hopping figure placed from game state. DrawHop keeps the
 * last seen step, hop count, miss count, air state and landing time in its own fields. It compares
 * them each frame, so sounds and effects start once per change. DrawHuntPlain draws the target
 * picture, one dot per find and a grid that turns on upright screens.
 */
using DralaRia.Content;
using DralaRia.Game.Controls;
using DralaRia.MiniGames;
using DralaRia.MiniGames.Hop;
using DralaRia.MiniGames.Hunt;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        private void DrawHop(Rect body, HopGame game, ActivityController activity)
        {
            // Falls back when either sprite is missing or MiniBackdrop returns false; because of
            // short-circuiting, MiniBackdrop is only called once both textures were found.
            if (MiniArt.Get(HopArt, "cloud") == null || MiniArt.Get(HopArt, "kangaroo") == null
                || !MiniBackdrop(body, HopArt, "background"))
            {
                DrawHopPlain(body, game, activity);
                return;
            }

            // Status and progress are drawn before the step check, so they stay visible while the
            // game is Waiting or Done.
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            if (game.Current == HopGame.Step.Done || game.Current == HopGame.Step.Waiting
                || game.Series is null)
            {
                return;
            }
            // Built once and cached, then reused on later frames; DrawHopPlain creates the same
            // cached style with the same settings, so whichever runs first fills it.
            _hopSeries ??= new GUIStyle(_resultTitle)
            { fontSize = 54, wordWrap = false, alignment = TextAnchor.MiddleCenter };

            // Unity's unscaled time is not affected by Time.timeScale, so every bob, burst and
            // wobble below keeps moving whatever the time scale is.
            var now = Time.unscaledTime;
            // A step change is seen by comparing against the stored step. The sound plays only on
            // that frame, and _hopStepAt marks the start that the break, bounce and star
            // animations measure from.
            if (game.Current != _hopStep)
            {
                if (game.Current == HopGame.Step.Right) ArtSound.Play("fx.collect");
                else if (game.Current == HopGame.Step.Wrong)
                {
                    ArtSound.Play("fx.crack");
                    ArtSound.Play("fx.fall", 0.6f);
                }

                _hopStep = game.Current;
                _hopStepAt = now;
            }

            var catching = game.Current == HopGame.Step.Right;
            var duel = game.Current == HopGame.Step.Hopping;
            var landing = game.Current == HopGame.Step.Wrong;

            // The sign: one quiet question, then the numbers themselves.
            var y = body.y + 70f;
            // The sign is at most 1100 wide and keeps at least 30 clear on each side of the body.
            var signWidth = Mathf.Min(1100f, body.width - 60f);
            var signBox = new Rect(body.center.x - signWidth / 2f, y, signWidth, _upright ? 170f : 124f);
            // The sign is drawn with an empty title; the question and series are laid over it as
            // separate labels.
            WoodSign(signBox, string.Empty, 28);
            var question = _text.Get("hop.ask");
            // The question takes the top 34% of the sign, inset 40 on each side; the series row
            // fills the rest.
            var qRect = new Rect(signBox.x + 40f, signBox.y + 10f,
                signBox.width - 80f, signBox.height * 0.34f);
            var qStyle = new GUIStyle(_resultTitle)
            { fontSize = 28, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            qStyle.normal.textColor = SignInk;
            UiText.Label(qRect, question, FitStyle(qStyle, question, qRect));

            // Never more than six on the sign at once: older ones scroll off to the left.
            var terms = game.Series.Terms;
            // Shows only the terms revealed so far and clamps Index to the array. For 10 terms and
            // Index 8: shown 8, from 2, so the row is "…", terms 2 to 7 (six of them), then "?".
            // Once Index reaches the length, the "?" is dropped.
            var shown = Mathf.Min(game.Index, terms.Length);
            var parts = new System.Collections.Generic.List<string>();
            var from = Mathf.Max(0, shown - 6);
            if (from > 0) parts.Add("…");
            for (var t = from; t < shown; t++) parts.Add(terms[t].ToString());
            if (shown < terms.Length) parts.Add("?");
            var line = string.Join(",  ", parts);
            var rRect = new Rect(signBox.x + 40f, qRect.yMax, signBox.width - 80f,
                signBox.yMax - qRect.yMax - 12f);
            // Copied, so setting the ink colour leaves the style that FitStyle returned untouched.
            var rStyle = new GUIStyle(FitStyle(_hopSeries, line, rRect))
            { normal = { textColor = SignInk } };
            UiText.Label(rRect, line, rStyle);
            y = signBox.yMax + 8f;

            var sways = HopGame.Sway(game.Level) > 0;
            // Before any hop or miss, and while not in the air, the bar shows the start hint, with
            // the touch wording when touch controls are live. On swaying levels, after a miss
            // during Hopping, it shows the miss hint. In every other case it shows hops made out
            // of hops needed.
            var bar = duel && game.Hops == 0 && game.Misses == 0 && !game.Jumping
                ? (TouchControls.Live ? _text.Get("hop.go.touch") : WithUseKey(_text.Get("hop.go")))
                : duel && sways && game.Misses > 0
                    ? _text.Get("hop.miss")
                    : _text.Format("hop.count", game.Hops, game.HopsNeeded);
            OutlinedLabel(new Rect(body.x + 30f, y, body.width - 60f, 34f), bar, 24, Color.white);
            y += 40f;

            // The clock, only where the step has a time limit.
            if (game.TimeLimit > 0)
            {
                // TimeLimit is checked to be positive, so the division is safe. The bar keeps a
                // 12-pixel minimum width while any time is left and turns to the Wrong colour
                // below 30%. At zero only the frame is drawn.
                var fraction = (float)(game.TimeLeft / game.TimeLimit);
                var clock = new Rect(signBox.x + 60f, y, signBox.width - 120f, 12f);
                Panel(new Rect(clock.x - 3f, clock.y - 3f, clock.width + 6f, clock.height + 6f),
                    new Color(0.15f, 0.2f, 0.35f, 0.6f));
                if (fraction > 0f)
                    Panel(new Rect(clock.x, clock.y, Mathf.Max(12f, clock.width * fraction), clock.height),
                        fraction < 0.3f ? Wrong : Sun);
                y += 20f;
            }

            // The field is never shorter than 220, even if that runs past the bottom of the body.
            var field = new Rect(body.x + 20f, y, body.width - 40f,
                Mathf.Max(220f, body.yMax - y - 6f));
            var count = game.Options.Length;
            // Taps are offered only in the Hopping step and never mid-jump. Options are numbered
            // from 1: with a field 900 wide and 3 options, each lane is 300 wide, and a tap at x =
            // 450 sends Option 2.
            if (duel && !game.Jumping)
            {
                // The whole width is split into one tap target per option.
                var each = field.width / count;
                for (var lane = 0; lane < count; lane++)
                    Tap(new Rect(field.x + lane * each, field.y, each, field.height),
                        new TapAction { Option = lane + 1 });
            }

            // The start-of-method check means this texture is present here.
            var cloud = MiniArt.Get(HopArt, "cloud");
            // Everything inside the group is placed relative to the field's top-left corner,
            // including the bursts drawn by DrawBits before the group ends.
            GUI.BeginGroup(field);
            var pad = field.width * 0.04f;
            var innerW = field.width - 2f * pad;
            // HalfWidth is used as a fraction of the inner width, so a cloud is twice that
            // fraction wide. For example, 0.1 across an inner width of 800 gives clouds 160 wide.
            var perHalf = (float)HopGame.HalfWidth(count);
            var step = 2f * perHalf * innerW;
            var cloudH = Mathf.Clamp(field.height * 0.17f, 48f, 96f);
            // Option clouds sit at 26% of the field height and the start cloud at 84%; these two
            // rows are the ends of every jump.
            var goalY = field.height * 0.26f;
            var hopY = field.height * 0.84f;
            // Offset is also a fraction of the inner width; it shifts the whole option row
            // sideways.
            var offset = (float)game.Offset * innerW;
            for (var i = 0; i < count; i++)
            {
                var cx = pad + (float)game.LaneX(i) * innerW + offset;
                // Each cloud bobs by up to 3 pixels, and the phase is offset by its index so
                // neighbouring clouds do not move in step.
                var rest = new Rect(cx - step / 2f, goalY - cloudH / 2f + Mathf.Sin(now * 1.5f + i) * 3f,
                    step, cloudH);
                var right = i == game.GoodAt;
                if (landing && i == game.LandedAt)
                {
                    // The cloud he landed on breaks in two and its halves sink away, tinted red.
                    OutlinedLabel(rest, game.Options[i].ToString(), 26, new Color(1, 0.8f, 0.8f, 0.7f));
                    // Goes from 0 to 1 over 0.8 seconds after the step turned Wrong, driving the
                    // split, the sink and the fade together.
                    var burst = Mathf.Clamp01((now - _hopStepAt) / 0.8f);
                    var rise = cloudH * (RightPopTime + burst * 0.6f);
                    var half = step / 2f;
                    // Each half moves outward by up to 8% of the cloud width and drops by the same
                    // growing amount. The texture is cut down its middle through the source rects
                    // below.
                    var left = new Rect(rest.x - step * 0.08f * burst, rest.y + rise, half, cloudH);
                    var rightPart = new Rect(rest.center.x + step * 0.08f * burst, rest.y + rise, half, cloudH);
                    var glow = new Color(1, 0.6f, 0.58f, 1f - burst * 0.4f);
                    var before = GUI.color;
                    // The tint is multiplied into the current GUI colour rather than replacing it,
                    // and the previous colour is put back right after the two halves.
                    GUI.color = new Color(before.r * glow.r, before.g * glow.g, before.b * glow.b, before.a * glow.a);
                    ArtSliceSource(left, cloud, new Rect(0, 0, cloud.width / 2f, cloud.height));
                    ArtSliceSource(rightPart, cloud, new Rect(cloud.width / 2f, 0, cloud.width / 2f, cloud.height));
                    GUI.color = before;
                }
                else
                {
                    // During Right and Wrong the correct cloud gets a green halo whose alpha
                    // pulses between 0.35 and 0.75.
                    if ((catching || landing) && right)
                        Dot(new Rect(rest.x - 8, rest.y - 8, rest.width + 16, rest.height + 16),
                            new Color(Done.r, Done.g, Done.b, 0.55f + 0.2f * Mathf.Sin(now * 6f)));
                    HopCloud(rest, cloud, game.Options[i].ToString(), Color.white);
                }
            }

            // No offset here: the start cloud on the lower row does not sway with the option row.
            var laneX = pad + (float)game.LaneX(game.Lane) * innerW;
            // While catching, the figure stands on the option row, so the start cloud is hidden.
            if (!catching)
            {
                var target = new Rect(laneX - step / 2f, hopY - cloudH / 2f, step, cloudH);
                Dot(new Rect(target.x - 6, target.y - 6, target.width + 12, target.height + 12),
                    new Color(Sun.r, Sun.g, Sun.b, 0.5f));
                // Labels the start cloud with the last revealed term. Index 0 is clamped to term
                // 0, so the lookup never goes below the array.
                HopCloud(target, cloud, terms[Mathf.Clamp(game.Index - 1, 0, terms.Length - 1)].ToString(),
                    Color.white);
            }

            var roo = MiniArt.Get(HopArt, "kangaroo");
            var rooH = Mathf.Clamp(field.height * 0.17f, 50f, 120f);
            // Feet positions: 30% of a cloud height above each row's centre, so the figure looks
            // to stand on the cloud.
            var restY = hopY - cloudH * 0.3f;
            var landY = goalY - cloudH * 0.3f;
            float rooX = laneX;
            var tilt = 0f;
            float lift;
            if (catching)
            {
                // Bounces on the caught cloud with |sin| at 8 radians per second, up to 15% of its
                // height. It follows the row offset because it now stands on that row.
                lift = landY - Mathf.Abs(Mathf.Sin((now - _hopStepAt) * 8f)) * rooH * 0.15f;
                rooX += offset;
            }
            else if (landing && game.LandedAt >= 0)
            {
                // Sinks 75% of the way from the option row toward the start row over 0.6 seconds
                // and leans by 20 degrees.
                lift = Mathf.Lerp(landY, restY, Mathf.Clamp01((now - _hopStepAt) / 0.6f) * 0.75f);
                rooX += offset;
                tilt = 20f;
            }
            else if (game.Jumping)
            {
                var t = (float)game.Air;
                var arc = t <= 1f ? t : 2f - t; // ∩ by session time: up, then down
                // Air runs 0 to 2 and folds into a 0 to 1 to 0 arc. The 1 - (1 - arc)² ease gives
                // a fast rise and a slow top: at Air 0.5 the lift is 75% of the way. The peak is
                // 30% of the figure's height above the landing line.
                lift = Mathf.Lerp(restY, landY - rooH * 0.3f, 1f - (1f - arc) * (1f - arc));
                tilt = t <= 1f ? -15f : 10f;
            }
            else
            {
                lift = restY - Mathf.Abs(Mathf.Sin(now * 5f)) * rooH * 0.12f;
            }

            // OnGUI runs several times per frame, once per event. Comparing and updating the
            // stored counts only on Repaint means each sound or burst fires once per change.
            if (Event.current.type == EventType.Repaint)
            {
                if (game.Jumping && !_hopAir)
                    ArtSound.Play("fx.boing", 0.6f, Random.Range(0.95f, 1.1f));
                _hopAir = game.Jumping;
                // A larger hop count marks a landing: it restarts the settle wobble, plays the
                // ding and puffs smoke at the feet. The third argument grows by 0.08 per hop, so
                // the third hop passes 1.24.
                if (game.Hops > _hopHops)
                {
                    _hopLandAt = now;
                    ArtSound.Play("fx.ding", 0.7f, 1f + 0.08f * game.Hops); // a little higher each time
                    Burst(Bits.Smoke, new Vector2(rooX, lift), 6, rooH * 0.25f, new Color(1, 1, 1, 0.8f), 0.8f);
                }

                _hopHops = game.Hops;
                if (game.Misses > _hopMisses) ArtSound.Play("fx.fall", 0.6f, 1.2f);
                _hopMisses = game.Misses;
            }

            // A little motion for the bunny too: the settle of a landing.
            var settle = -0.18f * Wobble(now - _hopLandAt, 6f, 7f);

            // Pose frames, when the art holds at least four of them: 0 rests, 1 goes up,
            // 2 is in the air, 3 lands.
            var frame = roo;
            if (ArtFrameCount(HopArt, "bunny_hop") >= 4)
            {
                int pose;
                // In a jump the pose goes 1 before Air 0.15, 2 until 1.7, then 3. Catching flips
                // between 2 and 3 in step with its bounce. When idle, pose 3 holds for 0.15
                // seconds after a landing; after that the pose is 0 near the low point of the bob
                // and 1 elsewhere.
                if (game.Jumping)
                    pose = game.Air < 0.15 ? 1 : game.Air < 1.7 ? 2 : 3;
                else if (catching)
                    pose = Mathf.Sin((now - _hopStepAt) * 8f) > 0f ? 2 : 3;
                else if (landing)
                    pose = 3;
                else
                    pose = now - _hopLandAt < 0.15f ? 3 : Mathf.Abs(Mathf.Sin(now * 5f)) < 0.35f ? 0 : 1;
                // A missing pose image falls back to the single kangaroo sprite.
                frame = MiniArt.Get(HopArt, "anim/bunny_hop_" + pose) ?? roo;
                // The lean is cut to 40% when a pose frame is used, since the frames carry some of
                // the pose themselves.
                if (frame != roo)
                    tilt *= 0.4f;
            }

            // The width follows the frame's own aspect ratio. The bottom edge sits on the lift
            // line, and the stretch pivots at the bottom centre.
            var frameW = rooH * frame.width / frame.height;
            var rect = new Rect(rooX - frameW / 2f, lift - rooH, frameW, rooH);
            ArtStretch(rect, frame,
                new Vector2(rect.center.x, rect.yMax), settle, tilt, Color.white);

            // A right answer is a burst of stars where they were caught.
            if (catching)
                StarBurst(new Vector2(rooX, lift - rooH / 2f), rooH, now - _hopStepAt, 1f, Sun);

            // One burst of confetti per right answer.
            if (catching && Once("hop.right", _hopStepAt))
                Burst(Bits.Confetti, new Vector2(rooX, lift - rooH), 26, rooH * 0.12f, Sun, 1.2f);

            // Drawn inside the group so the smoke and confetti, which were emitted in field
            // coordinates, land in the same place.
            DrawBits();
            GUI.EndGroup();
        }

        /// <summary>One cloud with its number on it.</summary>
        private void HopCloud(Rect at, Texture2D cloud, string number, Color tint)
        {
            // The number sits in the middle 60% of the width, from 28% down the cloud. A fresh
            // fitted style is made per call, starting from font size 44.
            ArtSprite(at, cloud, tint);
            var textRect = new Rect(at.x + at.width * 0.2f, at.y + at.height * 0.28f,
                at.width * 0.6f, at.height * 0.55f);
            var textStyle = new GUIStyle(FitStyle(new GUIStyle(_resultTitle){
                fontSize = 44, alignment = TextAnchor.MiddleCenter }, number, textRect))
            { normal = { textColor = SignInk } };

            UiText.Label(textRect, number, textStyle);
        }

        private void HiddenLetter(Rect at, string letter, int mark)
        {
            var area = new Rect(at.x + at.width * 0.12f, at.y + at.height * 0.08f,
                at.width * 0.76f, at.height * 0.75f);
            // Fitted to "W" rather than to the letter itself, so every letter in the same area
            // gets the same font size.
            var style = new GUIStyle(FitStyle(_hiddenLetter, "W", area));
            // Marks 0 and 2 get a white letter over a dark outline; any other mark gets plain sign
            // ink.
            if (mark == 2 || mark == 0)
            {
                // A dark outline under a white letter.
                style.normal.textColor = new Color(0.1f, 0.2f, 0.05f, 0.85f);
                // Four copies shifted 2 pixels left, right, up and down make the outline before
                // the white letter is drawn on top.
                foreach (var nudge in new[]
                         { new Vector2(-2f, 0f), new Vector2(2f, 0f), new Vector2(0f, -2f), new Vector2(0f, 2f) })
                    UiText.Label(new Rect(area.x + nudge.x, area.y + nudge.y, area.width, area.height), letter, style);
                style.normal.textColor = Color.white;
            }
            else
            {
                style.normal.textColor = SignInk;
            }

            UiText.Label(area, letter, style);
        }

        /// <summary>Fallback without the art: the same mini-game in plain shapes.</summary>
        private void DrawHopPlain(Rect body, HopGame game, ActivityController activity)
        {
            // Checks the same state as DrawHop, with the same early return, so both versions show
            // the same status and progress between steps.
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            if (game.Current == HopGame.Step.Done || game.Current == HopGame.Step.Waiting
                || game.Series is null)
            {
                return;
            }

            // A prompt that does not shout and a big number row.
            _catchAsk ??= new GUIStyle(_resultTitle)
            { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            // Shared cache with DrawHop; the same settings, whichever of the two creates it.
            _hopSeries ??= new GUIStyle(_resultTitle)
            { fontSize = 54, wordWrap = false, alignment = TextAnchor.MiddleCenter };

            var catching = game.Current == HopGame.Step.Right;
            var duel = game.Current == HopGame.Step.Hopping;
            var landing = game.Current == HopGame.Step.Wrong;

            // The sign: the question, then the numbers so far.
            var y = body.y + 70f;
            // The question box has the same height rule as the art sign, with a 5-pixel
            // Sun-coloured frame around it.
            var question = new Rect(body.x + 30f, y, body.width - 60f, _upright ? 170f : 124f);
            Panel(new Rect(question.x - 5f, question.y - 5f, question.width + 10f, question.height + 10f), Sun, true);
            Panel(question, Ink);
            var prompt = _text.Get("hop.ask");
            var promptRect = new Rect(question.x + 16f, question.y + 4f,
                question.width - 32f, question.height * 0.38f);
            // A copy at font size 28, so the cached _catchAsk keeps its size of 38.
            UiText.Label(promptRect, prompt, FitStyle(new GUIStyle(_catchAsk) { fontSize = 28 }, prompt, promptRect));
            // Never more than six on the sign at once: older ones scroll off to the left.
            var terms = game.Series.Terms;
            // Windowed the same way as in DrawHop: at most six terms, with "…" when older ones are
            // hidden and "?" while terms remain.
            var shown = Mathf.Min(game.Index, terms.Length);
            var parts = new System.Collections.Generic.List<string>();
            var from = Mathf.Max(0, shown - 6);
            if (from > 0) parts.Add("…");
            for (var t = from; t < shown; t++) parts.Add(terms[t].ToString());
            if (shown < terms.Length) parts.Add("?");
            var line = string.Join(",  ", parts);
            var seriesRect = new Rect(question.x + 16f, promptRect.yMax, question.width - 32f,
                question.yMax - promptRect.yMax - 6f);
            UiText.Label(seriesRect, line, FitStyle(_hopSeries, line, seriesRect));
            y = question.yMax + 8f;

            var sways = HopGame.Sway(game.Level) > 0;
            var bar = duel && game.Hops == 0 && game.Misses == 0 && !game.Jumping
                ? (TouchControls.Live ? _text.Get("hop.go.touch") : WithUseKey(_text.Get("hop.go")))
                : duel && sways && game.Misses > 0
                    ? _text.Get("hop.miss")
                    : _text.Format("hop.count", game.Hops, game.HopsNeeded);
            var progress = new Rect(body.x + 30f, y, body.width - 60f, 34f);
            UiText.Label(progress, bar, FitStyle(new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 24 },
                bar, progress));
            y += 40f;

            // The clock, only where the step has a time limit.
            if (game.TimeLimit > 0)
            {
                var fraction = (float)(game.TimeLeft / game.TimeLimit);
                // This clock is inset 80 from the body edges; the art version insets it from the
                // sign instead.
                var clock = new Rect(body.x + 80f, y, body.width - 160f, 12f);
                Panel(clock, new Color(1, 1, 1, 0.12f));
                if (fraction > 0f)
                    Panel(new Rect(clock.x, clock.y, Mathf.Max(12f, clock.width * fraction), clock.height),
                        fraction < 0.3f ? Wrong : Sun);
                y += 20f;
            }

            // The field holds the lanes.
            var field = new Rect(body.x + 20f, y, body.width - 40f,
                Mathf.Max(220f, body.yMax - y - 6f));
            Panel(field, Ink, true);
            // A sky bar inset 4 pixels inside the ink panel forms the play area.
            Bar(new Rect(field.x + 4f, field.y + 4f, field.width - 8f, field.height - 8f), HopSky);
            var count = game.Options.Length;
            // The tap lanes work as in DrawHop: equal widths, with options numbered from 1.
            if (duel && !game.Jumping)
            {
                var each = field.width / count;
                for (var lane = 0; lane < count; lane++)
                    Tap(new Rect(field.x + lane * each, field.y, each, field.height),
                        new TapAction { Option = lane + 1 });
            }

            GUI.BeginGroup(field);
            var pad = field.width * 0.04f;
            var innerW = field.width - 2f * pad;
            var perHalf = (float)HopGame.HalfWidth(count);
            var step = 2f * perHalf * innerW;
            // The option box height is 15% of the field, kept between 44 and 86.
            var size = Mathf.Clamp(field.height * 0.15f, 44f, 86f);
            var goalY = field.height * 0.24f;
            var hopY = field.height * 0.84f;
            var offset = (float)game.Offset * innerW;
            for (var i = 0; i < count; i++)
            {
                var cx = pad + (float)game.LaneX(i) * innerW + offset;
                var right = i == game.GoodAt;
                // During Right and Wrong the correct option turns green; every other option is
                // translucent white.
                var color = (catching || landing) && right ? Done
                    : landing && i == game.LandedAt ? Wrong
                    : new Color(1f, 1f, 1f, 0.7f);
                var cell = new Rect(cx - step / 2f, goalY - size / 2f, step, size);
                if (landing && i == game.LandedAt)
                {
                    // The option he landed on breaks: its number fades and two pieces fall below it.
                    var faded = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 26 };
                    faded.normal.textColor = new Color(0.5f, 0.1f, 0.1f, 0.8f);
                    UiText.Label(cell, game.Options[i].ToString(), faded);
                    // The first piece hangs 90% of a box height below the option and starts 12% of
                    // a cloud width to its left. The second moves to the right side and 35% of a
                    // box height lower. Both have a 4-pixel red edge.
                    var shard = new Rect(cell.x - step * 0.12f, cell.y + size * 0.9f, step * 0.46f, size * 0.6f);
                    Panel(new Rect(shard.x - 4f, shard.y - 4f, shard.width + 8f, shard.height + 8f), Wrong);
                    Panel(shard, new Color(0.97f, 0.95f, 0.86f, 0.98f));
                    shard.x = cell.xMax - step * 0.34f;
                    shard.y += size * 0.35f;
                    Panel(new Rect(shard.x - 4f, shard.y - 4f, shard.width + 8f, shard.height + 8f), Wrong);
                    Panel(shard, new Color(0.97f, 0.95f, 0.86f, 0.98f));
                }
                else
                {
                    DrawFloat(cell, color, game.Options[i].ToString());
                }
            }

            // The cloud he stands on, with the last number shown.
            var laneX = pad + (float)game.LaneX(game.Lane) * innerW;
            if (!catching)
            {
                var target = new Rect(laneX - step / 2f, hopY - size / 2f, step, size);
                DrawFloat(target, Sun,
                    terms[Mathf.Clamp(game.Index - 1, 0, terms.Length - 1)].ToString());
            }

            // The figure's radius: 5% of the field height, kept between 16 and 30.
            var height = Mathf.Clamp(field.height * 0.05f, 16f, 30f);
            // The figure's centre rests its radius plus 4 pixels above the top of a box on either
            // row.
            var goalTop = goalY - size / 2f - height - 4f;
            var hopTop = hopY - size / 2f - height - 4f;
            float rooX = laneX;
            float rooY;
            if (catching)
            {
                rooY = goalTop;
                rooX += offset;
            }
            else if (landing && game.LandedAt >= 0)
            {
                // A fixed 75% drop toward the start row, with no animation over time in this
                // version.
                rooY = Mathf.Lerp(goalTop, hopTop, 0.75f);
                rooX += offset;
            }
            else if (game.Jumping)
            {
                // One up-and-down on session time, so a frame hitch is not a bounce.
                var t = (float)game.Air;
                var arc = t <= 1f ? t : 2f - t; // 0 at the start, 1 at the top, 0 again at the end
                // Same fold and ease as DrawHop, peaking 0.6 radius above the option row.
                rooY = Mathf.Lerp(hopTop, goalTop - height * 0.6f, 1f - (1f - arc) * (1f - arc));
            }
            else
            {
                rooY = hopTop - Mathf.Abs(Mathf.Sin(Time.unscaledTime * 5f)) * height * 0.5f;
            }

            // Two feet under the body, then a round body of diameter 2 × radius, then two eyes.
            Bar(new Rect(rooX - height * 0.7f, rooY + height * 0.8f, height * 0.45f, height * 0.35f), CellInk);
            Bar(new Rect(rooX + height * 0.25f, rooY + height * 0.8f, height * 0.45f, height * 0.35f), CellInk);
            Dot(new Rect(rooX - height, rooY - height, 2f * height, 2f * height), HopBody);
            Dot(new Rect(rooX - height * 0.5f, rooY - height * 0.45f, height * 0.36f, height * 0.36f), CellInk);
            Dot(new Rect(rooX + height * 0.14f, rooY - height * 0.45f, height * 0.36f, height * 0.36f), CellInk);
            GUI.EndGroup();
        }

        private void DrawHuntPlain(Rect body, HuntGame game, ActivityController activity)
        {
            // Status and progress are always drawn; the rest waits for a round and for a step
            // other than Waiting or Done.
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            var round = game.Round;
            if (round is null || game.Current == HuntGame.Step.Done || game.Current == HuntGame.Step.Waiting)
            {
                return;
            }

            var looking = game.Current == HuntGame.Step.Hunting;
            var right = game.Current == HuntGame.Step.Right;
            var y = body.y + 84f;
            // The clock shows only while hunting, with the same 30% colour switch and 12-pixel
            // minimum as the hop clocks.
            if (game.TimeLimit > 0 && looking)
            {
                var fraction = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new Rect(body.x + 80f, y, body.width - 160f, 12f), new Color(1, 1, 1, 0.12f));
                if (fraction > 0f)
                    Panel(new Rect(body.x + 80f, y, Mathf.Max(12f, (body.width - 160f) * fraction), 12f),
                        fraction < 0.3f ? Wrong : Sun);
            }

            // What to look for, as a picture, with a dot beside it for each one found.
            y += 22f;
            // The box showing what to find is 96 wide on upright screens and 78 otherwise.
            var side = _upright ? 96f : 78f;
            var ask = new Rect(body.center.x - side / 2f, y, side, side);
            Panel(new Rect(ask.x - 5f, ask.y - 5f, ask.width + 10f, ask.height + 10f), Sun, true);
            Panel(ask, new Color(0.14f, 0.16f, 0.24f, 0.96f));
            DrawToken(new Rect(ask.x + 8f, ask.y + 8f, ask.width - 16f, ask.height - 16f), round.Target);
            // Eight dots per row, 21 apart, then a new row. For Progress 10: one row of 8 dots and
            // a second row of 2.
            for (var i = 0; i < game.Progress; i++)
                Dot(new Rect(ask.xMax + 18f + (i % 8) * 21f, ask.center.y - 16f + (i / 8) * 21f, 16f, 16f), Done);
            y = ask.yMax + 14f;

            // The grid, turned on an upright screen when it is wider than tall.
            var field = new Rect(body.x + 12f, y, body.width - 24f, Mathf.Max(200f, body.yMax - y - 10f));
            // Turns the grid on upright screens when it has more columns than rows. For example, 6
            // columns by 4 rows is drawn 4 across and 6 down.
            var turned = _upright && round.Columns > round.Rows;
            var across = turned ? round.Rows : round.Columns;
            var down = turned ? round.Columns : round.Rows;
            // The largest square cell that fits both ways, capped at 110. The block is centred
            // across and sits at the top of the field.
            var cell = Mathf.Min(field.width / across, field.height / down, 110f);
            var block = new Rect(field.center.x - cell * across / 2f, field.y + 8f, cell * across, cell * down);
            Panel(new Rect(block.x - 6f, block.y - 6f, block.width + 12f, block.height + 12f),
                new Color(0.14f, 0.16f, 0.24f, 0.96f), true);

            // The keyboard cursor frame appears only while hunting and when touch controls are not
            // live.
            var live = looking && !TouchControls.Live;
            for (var i = 0; i < round.Cells.Length; i++)
            {
                // Indices stay the logic's own — cells still count row after row.
                var column = i % round.Columns;
                var row = i / round.Columns;
                var at = new Rect(block.x + (turned ? row : column) * cell,
                    block.y + (turned ? column : row) * cell, cell, cell);
                var inner = new Rect(at.x + 3f, at.y + 3f, at.width - 6f, at.height - 6f);
                if (live && i == game.Cursor)
                    Panel(new Rect(at.x - 1f, at.y - 1f, at.width + 2f, at.height + 2f), Color.white);
                // Found cells are green first. During Right, the mistaken cell is red and any
                // target cell not yet found shows in Sun. Everything else is a faint wash.
                var color = game.Found(i) ? Done
                    : right && i == game.Mistake ? Wrong
                    : right && round.Cells[i] == round.Target ? Sun
                    : new Color(1f, 1f, 1f, 0.08f);
                Panel(inner, color);
                var pad = cell * 0.14f;
                DrawToken(new Rect(inner.x + pad, inner.y + pad, inner.width - 2f * pad, inner.height - 2f * pad),
                    round.Cells[i]);
                // Tap options are the cell index plus one, so cell 0 sends Option 1.
                if (looking) Tap(at, new TapAction { Option = i + 1 });
            }
        }
    }
}
