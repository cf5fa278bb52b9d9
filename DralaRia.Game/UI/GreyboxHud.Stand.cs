/*
 * Draws two minigame screens for an IMGUI HUD: a selling-stand round and a conversation-style
 * question round. DrawStand compares the game's step, remaining sales and bought offers against
 * values remembered from the previous call. Each change plays sounds and is timestamped once, and
 * those timestamps drive the short animations. It then lays out the goal sign, money line, goal
 * bar, timer, stand, jug and offer shelf, and registers taps as option numbers. DrawStatusArt and
 * StatusBelowSign share _statusBelow, so the first must run before the second in the same pass.
 * DrawTalk places a pupil and a speech bubble above stacked answer cards, and sizes the bubble
 * with measuring helpers that repeat the same shrink-to-fit loops used for drawing.
 */
using System;
using DralaRia.Content;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Stand;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        private void DrawStand(Rect body, StandGame game, ActivityController activity)
        {
            // Falls back to the plain layout when the stand or jug sprite is missing or the
            // backdrop can't be drawn; later steps read both sprites' width and height with no
            // null check.
            if (MiniArt.Get(StandArt, "stand") == null || MiniArt.Get(StandArt, "jug") == null || !MiniBackdrop(body, StandArt, "background"))
            {
                DrawStandPlain(body, game, activity);
                return;
            }

            DrawStatusArt(body, activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            // Outside active play, or before a day exists, only the status chip and progress strip
            // are shown.
            if (game.Current == StandGame.Step.Waiting || game.Current == StandGame.Step.Done || game.Day == null)
            {
                return;
            }

            float t = Time.unscaledTime;
            // _standStep holds the step seen on the previous call, so the right/wrong sounds play
            // once per transition rather than on every GUI event; _standStepAt timestamps it for
            // the stand sway, star burst and confetti.
            if (game.Current != _standStep)
            {
                if (game.Current == StandGame.Step.Right)
                {
                    ArtSound.Play("fx.collect", 1f, 1f, 0.06f);
                    ArtSound.Play("fx.ring", 0.5f, 1f, 0.06f);
                }
                else if (game.Current == StandGame.Step.Wrong)
                {
                    ArtSound.Play("fx.thud", 1f, 1f, 0.06f);
                }

                _standStep = game.Current;
                _standStepAt = t;
            }

            bool pour = game.Current == StandGame.Step.Selling;
            bool count = game.Current == StandGame.Step.Right;
            bool buy = game.Current == StandGame.Step.Wrong;
            var day = game.Day;
            // A negative remembered count, or SalesLeft rising above it, just adopts the current
            // count silently, so only a drop in SalesLeft is treated as a sale.
            if (_standSalesSeen < 0 || game.SalesLeft > _standSalesSeen)
            {
                _standSalesSeen = game.SalesLeft;
            }

            if (game.SalesLeft < _standSalesSeen)
            {
                _standSoldAt = t;
                ArtSound.Play("fx.pour", 0.5f, UnityEngine.Random.Range(1f, 1.15f), 0.06f);
                // Coin pitch climbs 0.03 per sale made, capped at ten: with Sales 12 and SalesLeft
                // 5, seven are sold and the pitch is 1.21; from ten sold on it stays at 1.3.
                ArtSound.Play("ui.coin", 0.8f, 1f + 0.03f * Mathf.Min(10, day.Sales - game.SalesLeft), 0.06f);
            }

            // Counts bought offers; once the running count passes last call's total,
            // _standBoughtCard is set to each later bought index, ending on the last bought offer
            // in list order.
            int bought = 0;
            for (int scan = 0; scan < game.Day.Offers.Count; scan++)
            {
                if (game.Day.Offers[scan].Bought)
                {
                    bought++;
                    if (bought > _standBought)
                    {
                        _standBoughtCard = scan;
                    }
                }
            }

            if (bought > _standBought)
            {
                _standBoughtAt = t;
                ArtSound.Play("fx.stamp", 1f, 1f, 0.06f);
                ArtSound.Play("ui.coin", 0.6f, 0.8f, 0.06f);
            }

            // Both remembered values are refreshed on every call after the comparisons, so each
            // change is detected exactly once.
            _standBought = bought;
            _standSalesSeen = game.SalesLeft;

            float y = body.y + 70f;
            float boardWidth = Mathf.Min(1000f, body.width - 60f);
            // The goal sign is taller in the upright layout, where its text wraps onto more lines.
            var goalSign = new Rect(body.center.x - boardWidth / 2f, y, boardWidth, _upright ? 110f : 72f);
            WoodSign(goalSign, _text.Format("stand.ask", day.Goal.ToString()), 34);
            y = goalSign.yMax + 8f;
            y = StatusBelowSign(body, y);
            string line = _text.Format("stand.status", game.Money.ToString(), day.Goal.ToString(), game.SalesLeft.ToString());
            float tall = _upright ? 44f : 38f;
            var coins = MiniArt.Get(StandArt, "coins");
            // Keeps the coin sprite at a 160:129 aspect ratio; with tall 38 the coins are about 47
            // wide.
            float coinWidth = tall * 160f / 129f;
            // For 0.3 s after a sale the coin icon swells along a half sine, peaking at 1.2× at
            // 0.15 s and returning to 1.
            float bump = t - _standSoldAt < 0.3f ? 1f + 0.2f * Mathf.Sin((t - _standSoldAt) / 0.3f * Mathf.PI) : 1f;
            if (Once("stand.sold", _standSoldAt) && t - _standSoldAt < 0.2f)
            {
                Burst(Bits.Sparkles, new Vector2(body.x + 40f + coinWidth / 2f, y + tall / 2f), 5, tall * 0.35f, Sun, 0.7f);
            }

            // The scaled rectangle is offset by half the growth so the coins stay centred on their
            // unscaled box.
            ArtSprite(new Rect(body.x + 40f + coinWidth * (1f - bump) / 2f, y + tall * (1f - bump) / 2f, coinWidth * bump, tall * bump), coins, Color.white);
            OutlinedLabel(new Rect(body.x + 50f + coinWidth, y, body.width - 100f - coinWidth * 2f, tall), line, 28, Color.white);
            y += tall + 4f;

            var bar = new Rect(body.x + 60f, y, body.width - 120f, 20f);
            Panel(new Rect(bar.x - 3f, bar.y - 3f, bar.width + 6f, bar.height + 6f), SignWood);
            Panel(bar, new Color(0.85f, 0.95f, 1f, 0.9f));
            // Fill fraction of the goal, clamped to 0–1; a goal of zero or less gives 0 instead of
            // dividing. Money 30 of Goal 40 gives 0.75.
            float target = Mathf.Clamp01(day.Goal > 0 ? (float)game.Money / day.Goal : 0f);
            // Eased only on Repaint, so layout events don't advance it. Drops apply at once, and
            // rises ease at rate 8/s with the frame time capped at 0.05 s: a 0.016 s frame closes
            // about 12% of the gap.
            if (Event.current.type == EventType.Repaint)
            {
                _standBar = target < _standBar
                    ? target
                    : Mathf.Lerp(_standBar, target, 1f - Mathf.Exp(-Mathf.Min(Time.unscaledDeltaTime, 0.05f) * 8f));
            }

            float goalFill = _standBar;
            if (goalFill > 0f)
            {
                // A 14-pixel minimum keeps a visible sliver once any money is held; the bar turns
                // the wrong colour during the Wrong step.
                Panel(new Rect(bar.x, bar.y, Mathf.Max(14f, bar.width * goalFill), bar.height), buy ? Wrong : new Color(1f, 0.88f, 0.25f));
            }

            y = bar.yMax + 8f;
            if (game.TimeLimit > 0d)
            {
                // The fraction of time left; under 0.3 the timer bar switches from Sun to the
                // wrong colour.
                float timeFill = (float)(game.TimeLeft / game.TimeLimit);
                var timer = new Rect(body.x + 80f, y, body.width - 160f, 12f);
                Panel(new Rect(timer.x - 3f, timer.y - 3f, timer.width + 6f, timer.height + 6f), new Color(0.15f, 0.2f, 0.35f, 0.6f));
                if (timeFill > 0f)
                {
                    Panel(new Rect(timer.x, timer.y, Mathf.Max(12f, timer.width * timeFill), timer.height), timeFill < 0.3f ? Wrong : Sun);
                }

                y += 20f;
            }

            string go = TouchControls.Live ? _text.Get("stand.go.touch") : WithUseKey(_text.Get("stand.go"));
            // The "go" hint shows only while selling and before the first sale of the day.
            if (pour && game.SalesLeft == day.Sales)
            {
                OutlinedLabel(new Rect(body.x + 30f, y, body.width - 60f, 30f), go, 22, Color.white);
            }

            y += PictureNameHeight;
            // The play area is at least 220 tall, even if that runs past the bottom of the body.
            var split = new Rect(body.x + 20f, y, body.width - 40f, Mathf.Max(220f, body.yMax - y - 6f));
            // Upright screens give the stand the top 40% and the shelf the rest below; wide
            // screens give the stand the left 42% and the shelf the right.
            var drawZone = _upright
                ? new Rect(split.x, split.y, split.width, split.height * 0.4f)
                : new Rect(split.x, split.y, split.width * 0.42f, split.height);
            var shelf = _upright
                ? new Rect(split.x, drawZone.yMax + 10f, split.width, split.height - drawZone.height - 10f)
                : new Rect(drawZone.xMax + 14f, split.y, split.width - drawZone.width - 14f, split.height);
            // The highlight mode used without touch; a negative Cursor means the stand itself is
            // selected and gets the white frame.
            bool idle = pour && !TouchControls.Live;

            var stand = MiniArt.Get(StandArt, "stand");
            // Fits the stand into the draw zone by its aspect ratio, limited by whichever of
            // height or width runs out first, bottom-aligned and horizontally centred.
            float standHeight = Mathf.Min(drawZone.height, drawZone.width * stand.height / stand.width);
            float standWidth = standHeight * stand.width / stand.height;
            var standRect = new Rect(drawZone.center.x - standWidth / 2f, drawZone.yMax - standHeight, standWidth, standHeight);
            if (idle && game.Cursor < 0)
            {
                Panel(new Rect(standRect.x - 6f, standRect.y - 6f, standRect.width + 12f, standRect.height + 12f),
                    new Color(1f, 1f, 1f, 0.5f), true);
            }

            // A wobble after each sale, plus after a right answer a sway of 0.04 at 14 rad/s that
            // dies off as e^(-2t).
            float tilt = 0.03f * Wobble(t - _standSoldAt, 6f, 8f) + (count ? 0.04f * Mathf.Sin((t - _standStepAt) * 14f) * Mathf.Exp(-(t - _standStepAt) * 2f) : 0f);
            ArtStretch(standRect, stand, new Vector2(standRect.center.x, standRect.yMax), tilt, 0f, pour || count ? Color.white : new Color(0.85f, 0.85f, 0.85f));

            var jug = MiniArt.Get(StandArt, "jug");
            float pourAge = t - _standSoldAt;
            // While selling, the jug breathes by ±2% of its height.
            float jugHeight = standRect.height * 0.5f * (pour ? 1f + Mathf.Sin(t * 3f) * 0.02f : 1f);
            float jugWidth = jugHeight * jug.width / jug.height;
            var jugRect = new Rect(standRect.x + standRect.width * 0.02f, standRect.yMax - jugHeight * 0.95f, jugWidth, jugHeight);
            // After each sale the jug tips from 0 up to 18 degrees and back over 0.35 s.
            float pourTilt = pourAge < 0.35f ? Mathf.Sin(pourAge / 0.35f * Mathf.PI) * 18f : 0f;
            ArtSpriteTurned(jugRect, jug, new Vector2(jugRect.center.x, jugRect.yMax), pourTilt, Color.white);
            // Drops burst once per sale, somewhere between 0.1 and 0.3 s after it.
            if (pourAge < 0.3f && pourAge > 0.1f && Once("stand.pour", _standSoldAt))
            {
                Burst(Bits.Drops, new Vector2(jugRect.xMax - jugWidth * 0.1f, jugRect.y + jugHeight * 0.2f), 5, jugHeight * 0.06f, new Color(1f, 0.92f, 0.35f), 0.5f);
            }

            // The price label starts right of the jug's spout or 30% across the stand, whichever
            // is further right.
            float counterLeft = Mathf.Max(standRect.x + standRect.width * 0.3f, jugRect.x + jugWidth * 0.85f);
            var cups = new Rect(counterLeft, standRect.y + standRect.height * 0.715f,
                standRect.x + standRect.width * 0.77f - counterLeft, standRect.height * 0.14f);
            string perLabel = _text.Format("stand.sell", game.PerSale.ToString());
            var cupsStyle = new GUIStyle(FitStyle(new GUIStyle(_resultTitle) { fontSize = 40, wordWrap = false, alignment = TextAnchor.MiddleCenter }, perLabel, cups));
            // FitStyle's result is shrunk further, by 2 points down to 12, until the single-line
            // label fits the counter width.
            while (cupsStyle.fontSize > 12 && cupsStyle.CalcSize(new GUIContent(perLabel)).x > cups.width)
            {
                cupsStyle.fontSize -= 2;
            }

            cupsStyle.normal.textColor = SignInk;
            UiText.Label(cups, perLabel, cupsStyle);

            const float fillFrameSeconds = 0.25f;
            // The frame-by-frame fill plays only when at least four frames exist; otherwise the
            // glass goes straight to its 0.7 s flight.
            bool realAnim = ArtFrameCount(StandArt, "lemonade_fill") >= 4;
            if (pourAge < 0.7f + (realAnim ? fillFrameSeconds : 0f))
            {
                var glass = MiniArt.Get(StandArt, "glass");
                float glassHeight = jugHeight * 0.55f;
                if (pourAge < (realAnim ? fillFrameSeconds : 0f))
                {
                    // Frame index is pourAge over 0.25 s times four, floored and capped at 3: at
                    // 0.1 s that is 1.6, so frame 1. A missing frame falls back to the plain
                    // glass.
                    var glassFrame = MiniArt.Get(StandArt, "anim/lemonade_fill_" + Mathf.Min(3, Mathf.FloorToInt(pourAge / fillFrameSeconds * 4f))) ?? glass;
                    float cupWidth = glassHeight * glassFrame.width / glassFrame.height;
                    ArtSprite(new Rect(jugRect.xMax - cupWidth * 0.2f, jugRect.yMax - glassHeight, cupWidth, glassHeight), glassFrame, Color.white);
                }
                else
                {
                    // Flight runs 0 to 1 over 0.7 s. The glass moves from the spout past the
                    // stand's right edge, rises in the first third plus a sine hop, turns up to 40
                    // degrees, and fades with alpha 1 − flight².
                    float flight = (pourAge - (realAnim ? fillFrameSeconds : 0f)) / 0.7f;
                    // The flying glass uses a fixed 114:192 aspect ratio rather than the sprite's
                    // own size.
                    float cupWidth = glassHeight * 114f / 192f;
                    float cupX = Mathf.Lerp(jugRect.xMax, standRect.xMax + cupWidth, flight);
                    float cupY = Mathf.Lerp(jugRect.yMax - glassHeight, jugRect.y, Mathf.Clamp01(flight * 3f))
                        - Mathf.Sin(flight * Mathf.PI) * standRect.height * 0.3f;
                    ArtSpriteTurned(new Rect(cupX - cupWidth / 2f, cupY, cupWidth, glassHeight), glass,
                        new Vector2(cupX, cupY + glassHeight / 2f), flight * 40f, new Color(1f, 1f, 1f, 1f - flight * flight));
                }
            }

            if (count)
            {
                StarBurst(new Vector2(standRect.center.x, standRect.y + standRect.height * 0.4f), standRect.width * 0.5f, t - _standStepAt, 1.2f, Sun);
            }

            if (pour)
            {
                // Option 1 is the sell action, tappable anywhere in the stand zone while selling.
                Tap(drawZone, new TapAction { Option = 1 });
            }

            var piece = MiniArt.Get(StandArt, "lemon");
            int offers = day.Offers.Count;
            // Rows split the shelf height after the 10-pixel gaps, capped at 120 upright or 110
            // wide.
            float rowHeight = Mathf.Min(_upright ? 120f : 110f, (shelf.height - 10f * (offers - 1)) / offers);
            for (int scan = 0; scan < offers; scan++)
            {
                var offer = day.Offers[scan];
                var row = new Rect(shelf.x + 6f, shelf.y + 6f + scan * (rowHeight + 10f), shelf.width - 12f, rowHeight - 6f);
                // The newly marked bought row pulses, scaled about its centre, for 0.6 s.
                if (scan == _standBoughtCard && t - _standBoughtAt < 0.6f)
                {
                    float burst = 1f - 0.06f * Wobble(t - _standBoughtAt, 6f, 7f);
                    row = new Rect(row.center.x - row.width * burst / 2f, row.center.y - row.height * burst / 2f, row.width * burst, row.height * burst);
                }

                bool affordable = game.CanBuy(scan);
                // After a wrong step, the first offer of the day's best plan is highlighted as the
                // advised buy.
                bool recommended = buy && day.BestPlan.Length > 0 && day.BestPlan[0] == scan;
                // Border priority is: cursor row, then bought or advised rows, then affordable
                // rows, then plain wood.
                var tint = idle && game.Cursor == scan ? Color.white : offer.Bought || recommended ? Done : affordable ? Sun : SignWood;
                Panel(new Rect(row.x - 5f, row.y - 5f, row.width + 10f, row.height + 10f), tint, true);
                Panel(row, offer.Bought ? new Color(0.82f, 0.95f, 0.8f) : affordable || !pour ? new Color(SignPaper.r, SignPaper.g, SignPaper.b, 0.98f) : new Color(0.82f, 0.8f, 0.76f));
                float art = row.height * 0.7f;
                ArtSprite(new Rect(row.x + 8f, row.center.y - art / 2f, art, art), piece, affordable || offer.Bought || !pour ? Color.white : new Color(1f, 1f, 1f, 0.5f));
                float ask = row.x + art + 16f;
                string what = _text.Get("stand.offer." + offer.Kind);
                var name = new Rect(ask, row.y + 2f, row.xMax - ask - 10f, row.height * 0.5f);
                var nameStyle = new GUIStyle(FitStyle(new GUIStyle(_resultTitle) { fontSize = 34, alignment = TextAnchor.MiddleLeft }, what, name));
                nameStyle.normal.textColor = SignInk;
                UiText.Label(name, what, nameStyle);
                // Unbought offers show cost and gain; bought ones show the bought label and the
                // gain.
                string detail = !offer.Bought ? _text.Format("stand.offer", offer.Cost.ToString(), offer.Gain.ToString()) : _text.Get("stand.bought") + " · +" + offer.Gain;
                var money = new Rect(ask, row.y + row.height * 0.5f, row.xMax - ask - 10f, row.height * 0.46f);
                var detailStyle = new GUIStyle(FitStyle(new GUIStyle(_small) { fontSize = 28, alignment = TextAnchor.MiddleLeft, fontStyle = FontStyle.Bold }, detail, money));
                detailStyle.normal.textColor = SignInk;
                UiText.Label(money, detail, detailStyle);
                if (affordable)
                {
                    // Offer taps are numbered 10 plus the row index, so they stay apart from sell
                    // option 1 and can only be made on affordable rows.
                    Tap(row, new TapAction { Option = 10 + scan });
                }
            }

            // Confetti fires once per Right step, keyed on its timestamp.
            if (count && Once("stand.right", _standStepAt))
            {
                Burst(Bits.Confetti, new Vector2(standRect.center.x, standRect.y), 30, standRect.height * 0.04f, new Color(1f, 0.88f, 0.25f), 1.3f);
            }

            DrawBits();
        }

        /// <summary>
        /// Stand's status chip only when it fits under the score with room for the sign; a longer
        /// line goes under the board instead, where StatusBelowSign picks it up.
        /// </summary>
        private void DrawStatusArt(Rect body, ActivityController activity)
        {
            // Cleared on every call so a status line from an earlier call isn't repeated under the
            // sign.
            _statusBelow = null;
            string status = string.IsNullOrEmpty(activity.StatusKey) ? null : _text.Get(activity.StatusKey);
            // Only upright screens move the status; it moves when its single-line width is over
            // 1.2× the room left beside the score.
            if (_upright && status != null && _title.CalcSize(new GUIContent(status)).x > (body.width - ScoreWidth - 48f) * 1.2f)
            {
                _statusBelow = status;
                return;
            }

            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
        }

        /// <summary>
        /// Returns the new top edge: unchanged when no status was moved, else 86 below (an 80-tall
        /// box plus 6 spacing).
        /// </summary>
        private float StatusBelowSign(Rect body, float top)
        {
            if (_statusBelow == null)
            {
                return top;
            }

            WrappedOutlined(new Rect(body.x + CardPad, top, body.width - 48f, 80f), _statusBelow, 34);
            return top + 86f;
        }

        private void DrawTalk(Rect body, float top, ChoiceGame game, Question question, bool answered)
        {
            // Built on first use from the body style, left-aligned and wrapping.
            if (_talkText == null)
            {
                _talkText = new GUIStyle(_body) { alignment = TextAnchor.MiddleLeft, wordWrap = true };
            }

            bool asking = game.Current == ChoiceGame.Step.Asking;
            // The answer time is stamped only when the step changes into an answered state, so the
            // pupil's reaction age starts from that moment.
            if (game.Current != _talkStep)
            {
                if (answered)
                {
                    _talkAnsweredAt = Time.unscaledTime;
                }

                _talkStep = game.Current;
            }

            top += DrawWhy(body, top, game, question);
            int optionCount = question.OptionCount;
            float optionHeight = _upright ? 92f : _touchText ? 80f : 70f;
            float gap = 10f;
            // The card stack is anchored to the bottom of the body, and the prompt area fills what
            // is left above it.
            float stackHeight = optionCount * (optionHeight + gap);
            float stackTop = body.yMax - stackHeight;
            // The class prompt and the pupil sit in the lower-left; the reply then goes in the
            // speech bubble to the pupil's right, above the stacked answer cards, so the line is
            // read as being said rather than pasted across them.
            var prompt = new Rect(body.x + 10f, top, body.width - 20f, Mathf.Max(150f, stackTop - top - 14f));
            // The prompt key's hash seeds the pupil's look and the reaction variant (seed / 7
            // modulo TalkReactions), so a given prompt keeps the same pupil and reply.
            int seed = Mathf.Abs((question.PromptKey ?? string.Empty).GetHashCode());
            float pupilWidth = Mathf.Min(prompt.height, _upright ? 230f : 260f);
            var pupil = new Rect(prompt.x, prompt.yMax - pupilWidth, pupilWidth * 0.8f, pupilWidth);
            // She steps in at the start of a new prompt and the bubble rises once she settles.
            float stepIn = asking ? Mathf.Clamp01((float)game.Asked / 0.3f) : 1f;
            // The offset is (1 − stepIn)², an ease-out: halfway through, the pupil is still a
            // quarter of (width + 30) off to the left.
            pupil.x -= (1f - stepIn * (2f - stepIn)) * (pupil.width + 30f);
            // The bubble fades in while Asked goes from 0.2 to 0.4, after the pupil has mostly
            // arrived.
            float bubbleRise = asking ? Mathf.Clamp01(((float)game.Asked - 0.2f) / 0.2f) : 1f;
            int mood = !answered ? 0 : game.Current == ChoiceGame.Step.Right ? 1 : -1;
            float answeredAge = Time.unscaledTime - _talkAnsweredAt;
            // A right answer picks a good variant, no choice (Chosen below zero) picks the "none"
            // line, and any other wrong choice picks a bad variant.
            var reaction = answered
                ? Resolve(game.Current == ChoiceGame.Step.Right
                    ? "q.talk.react.good." + seed / 7 % TalkReactions
                    : game.Chosen < 0 ? "q.talk.react.none" : "q.talk.react.bad." + seed / 7 % TalkReactions, null)
                : null;
            DrawTalkPerson(pupil, seed, mood, answeredAge, asking, false);
            var bubble = new Rect(pupil.xMax + 18f, prompt.y, prompt.xMax - pupil.xMax - 18f, prompt.height);
            // The bubble is measured with the same fitting used for drawing, plus 20 padding.
            float bubbleHeight = (reaction != null
                ? TalkLineHeight(reaction, bubble.width - 36f, bubble.height - 20f)
                : TalkBubbleHeight(question, bubble.width - 36f, bubble.height - 20f)) + 20f;
            // A shorter bubble shrinks to its text, but no lower than 140 unless the room itself
            // is smaller, and is centred on the pupil's mouth height, clamped inside the prompt
            // area.
            if (bubbleHeight < bubble.height)
            {
                float mouth = pupil.y + pupil.height * 0.3f;
                bubble.height = Mathf.Max(bubbleHeight, Mathf.Min(bubble.height, 140f));
                bubble.y = Mathf.Clamp(mouth - bubble.height * 0.5f, prompt.y, prompt.yMax - bubble.height);
            }

            var previousColor = GUI.color;
            // Everything in the bubble is faded by bubbleRise; the previous GUI colour is restored
            // after the text is drawn.
            GUI.color = new Color(previousColor.r, previousColor.g, previousColor.b, previousColor.a * bubbleRise);
            Panel(new Rect(bubble.x - 4f, bubble.y - 4f, bubble.width + 8f, bubble.height + 8f), _formatAccent, true);
            Panel(bubble, new Color(0.98f, 0.98f, 1f, 0.98f));
            // A stepped tail reaching from the bubble toward the pupil.
            float tailY = Mathf.Min(bubble.yMax - 30f, pupil.y + pupil.height * 0.3f);
            for (int blob = 0; blob < 4; blob++)
            {
                Bar(new Rect(bubble.x - 6f - blob * 6f, tailY + blob * 3f, 8f + blob * 2f, 16f - blob * 3f), new Color(0.98f, 0.98f, 1f, 0.98f));
            }

            var lineArea = new Rect(bubble.x + 18f, bubble.y + 10f, bubble.width - 36f, bubble.height - 20f);
            string askLine = Resolve(question.PromptKey, question.PromptArgs);
            var picture = question.Picture;
            if (reaction != null)
            {
                var linePeek = TalkLineStyle(reaction, lineArea.width, lineArea.height);
                UiText.Label(lineArea, reaction, linePeek);
            }
            else if (picture != null && picture.Kind == PictureKind.Text)
            {
                string bubbleText = Resolve(picture.Text, picture.TextArgs);
                var bodyStyle = new GUIStyle(_talkText) { fontSize = Big(28, 1.2f), alignment = TextAnchor.UpperLeft };
                var askStyle = new GUIStyle(_talkText) { fontSize = Big(28, 1.2f), fontStyle = FontStyle.Bold, alignment = TextAnchor.UpperLeft };
                // Story text and question shrink together by 1 point, down to 16, until both plus
                // the 10-pixel gap fit the bubble.
                while (bodyStyle.fontSize > 16 && bodyStyle.CalcHeight(new GUIContent(bubbleText), lineArea.width)
                    + 10f
                    + askStyle.CalcHeight(new GUIContent(askLine), lineArea.width) > lineArea.height)
                {
                    bodyStyle.fontSize -= 1;
                    askStyle.fontSize -= 1;
                }

                bodyStyle.normal.textColor = BubbleInk;
                askStyle.normal.textColor = BubbleInk;
                float bodyHeight = bodyStyle.CalcHeight(new GUIContent(bubbleText), lineArea.width);
                float askHeight = askStyle.CalcHeight(new GUIContent(askLine), lineArea.width);
                // The text pair is centred vertically, or top-aligned when it still overflows at
                // the minimum size.
                float topY = lineArea.y + Mathf.Max(0f, (lineArea.height - bodyHeight - 10f - askHeight) / 2f);
                UiText.Label(new Rect(lineArea.x, topY, lineArea.width, bodyHeight), bubbleText, bodyStyle);
                UiText.Label(new Rect(lineArea.x, topY + bodyHeight + 10f, lineArea.width, askHeight), askLine, askStyle);
            }
            else
            {
                // With a picture, the question takes at most 70 or 35% of the bubble and the
                // picture fills the rest below it.
                float labelHeight = picture != null ? Mathf.Min(70f, lineArea.height * 0.35f) : lineArea.height;
                var promptStyle = new GUIStyle(_talkText) { fontStyle = FontStyle.Bold, fontSize = Big(30, 1.2f), alignment = picture != null ? TextAnchor.UpperCenter : TextAnchor.MiddleLeft };
                var labelArea = new Rect(lineArea.x, lineArea.y, lineArea.width, labelHeight);
                while (promptStyle.fontSize > 16 && promptStyle.CalcHeight(new GUIContent(askLine), labelArea.width) > labelArea.height)
                {
                    promptStyle.fontSize -= 1;
                }

                promptStyle.normal.textColor = BubbleInk;
                UiText.Label(labelArea, askLine, promptStyle);
                if (picture != null)
                {
                    DrawPicture(new Rect(lineArea.x, labelArea.yMax + 4f, lineArea.width, lineArea.height - labelHeight - 4f), picture);
                }
            }

            GUI.color = previousColor;

            // The badge sits at the lower right, and the cards stop 40 short of it.
            float badgeSize = _upright ? 150f : 116f;
            var head = new Rect(body.xMax - badgeSize - 6f, body.yMax - badgeSize * 1.3f, badgeSize, badgeSize * 1.3f);
            // Number chips show only for keyboard and mouse without live touch; the card text is
            // indented to make room for them.
            bool seated = _input != null && _input.UsesKeyboardMouse && !TouchControls.Live;
            float width = head.x - body.x - 40f;
            for (int option = 0; option < optionCount; option++)
            {
                // Cards step in one after another so the stack reads as a slow cascade.
                float lift = asking ? Mathf.Clamp01(((float)game.Asked - 0.35f - option * 0.1f) / 0.18f) : 1f;
                if (lift <= 0.01f)
                {
                    continue;
                }

                var row = new Rect(body.x + 20f + (1f - lift) * 40f, stackTop + option * (optionHeight + gap), width, optionHeight);
                GUI.color = new Color(previousColor.r, previousColor.g, previousColor.b, previousColor.a * lift);
                bool idle = asking && option == game.Selected && !TouchControls.Live;
                var color = OptionColor(option, game, question, idle, answered);
                var cardColor = color == Cell ? new Color(0.94f, 0.95f, 1f, 0.96f) : color;
                Panel(new Rect(row.x - 3f, row.y - 3f, row.width + 6f, row.height + 6f), idle ? Sun : new Color(0f, 0f, 0f, 0.25f), idle);
                Panel(row, cardColor);
                Bar(new Rect(row.xMax - 2f, row.center.y - 6f, 14f, 12f), cardColor);
                string text = ResolveOption(question.Options[option]);
                var inside = new Rect(row.x + (seated ? 56f : 20f), row.y + 4f, row.width - (seated ? 76f : 40f), row.height - 8f);
                var style = new GUIStyle(_talkText) { fontSize = Big(26, 1.2f) };
                while (style.fontSize > 15 && style.CalcHeight(new GUIContent(text), inside.width) > inside.height)
                {
                    style.fontSize -= 1;
                }

                style.normal.textColor = BubbleInk;
                UiText.Label(inside, text, style);
                if (seated)
                {
                    var chip = new Rect(row.x + 10f, row.center.y - 18f, OptionChipSize, OptionChipSize);
                    Panel(chip, Chip);
                    UiText.Label(chip, (option + 1).ToString(), _chip);
                }

                // Cards become tappable once over 60% lifted; their option numbers start at 1.
                if (lift > 0.6f)
                {
                    Tap(row, new TapAction { Option = option + 1 });
                }
            }

            GUI.color = previousColor;
            // The badge is drawn with a fixed seed of 7, neutral mood and no animation.
            DrawTalkPerson(head, 7, 0, 0f, false, true);
        }

        /// <summary>
        /// Shrinks the bold reply by 1 point, down to 16, until its wrapped height fits; DrawTalk
        /// uses it to draw replies and TalkLineHeight uses it to measure them.
        /// </summary>
        private GUIStyle TalkLineStyle(string line, float width, float room)
        {
            var style = new GUIStyle(_talkText) { fontStyle = FontStyle.Bold, fontSize = Big(32, 1.2f), alignment = TextAnchor.MiddleLeft };
            while (style.fontSize > 16 && style.CalcHeight(new GUIContent(line), width) > room)
            {
                style.fontSize -= 1;
            }

            style.normal.textColor = BubbleInk;
            return style;
        }

        private float TalkLineHeight(string line, float width, float room)
        {
            // The fitted height plus 16 padding, never more than the room.
            return Mathf.Min(room, TalkLineStyle(line, width, room).CalcHeight(new GUIContent(line), width) + 16f);
        }

        /// <summary>
        /// Repeats DrawTalk's three bubble branches so the measured height matches what is drawn; a
        /// non-text picture always takes the full room.
        /// </summary>
        private float TalkBubbleHeight(Question question, float width, float room)
        {
            string ask = Resolve(question.PromptKey, question.PromptArgs);
            var art = question.Picture;
            if (art != null && art.Kind != PictureKind.Text)
            {
                return room;
            }

            if (art != null)
            {
                string line = Resolve(art.Text, art.TextArgs);
                var lineStyle = new GUIStyle(_talkText) { fontSize = Big(28, 1.2f), alignment = TextAnchor.UpperLeft };
                var askStyle = new GUIStyle(_talkText) { fontSize = Big(28, 1.2f), fontStyle = FontStyle.Bold, alignment = TextAnchor.UpperLeft };
                while (lineStyle.fontSize > 16 && lineStyle.CalcHeight(new GUIContent(line), width) + 10f + askStyle.CalcHeight(new GUIContent(ask), width) > room)
                {
                    lineStyle.fontSize -= 1;
                    askStyle.fontSize -= 1;
                }

                return Mathf.Min(room, lineStyle.CalcHeight(new GUIContent(line), width) + 10f + askStyle.CalcHeight(new GUIContent(ask), width) + 16f);
            }

            var promptStyle = new GUIStyle(_talkText) { fontStyle = FontStyle.Bold, fontSize = Big(30, 1.2f) };
            while (promptStyle.fontSize > 16 && promptStyle.CalcHeight(new GUIContent(ask), width) > room)
            {
                promptStyle.fontSize -= 1;
            }

            return Mathf.Min(room, promptStyle.CalcHeight(new GUIContent(ask), width) + 16f);
        }
    }
}
