/*
 * Draws the game HUD's answer feedback and the plain archery screen with immediate-mode GUI, so
 * every method runs each GUI pass and works from elapsed time instead of stored animation state.
 * DrawAnswerPop notices a new answer by its serial number, then records its time, result and
 * streak in fields. CardShake reads those same fields, so it only reacts to answers DrawAnswerPop
 * has already seen. DrawComboBadge keeps its own timer that restarts whenever the streak changes.
 * Styles are built on first use and reused, and any font size or GUI.color changed for one draw is
 * put back afterwards.
 */
using DralaRia.Content;
using DralaRia.Feedback;
using DralaRia.MiniGames.Archery;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        void DrawAccountButtons(
            Rect rect, float y, string[] keys, int lit)
        {
            // The buttons share one card row, centred whatever their width.
            float total = keys.Length * 340f + (keys.Length - 1) * CardPad;
            float x = rect.center.x - total / 2f;
            for (int i = 0; i < keys.Length; i++)
            {
                Rect button = new Rect(x + i * 364f, y, 340f, 64f);
                bool on = i == lit;
                Panel(button, on ? Sun : new Color(1f, 1f, 1f, 0.1f), on);
                FormLabel(button, _text.Get(keys[i]), on ? _formButtonLit : _formButton);
                // Choices are numbered from 1, so the first button sends Choice 1.
                Tap(button, new Controls.TapAction { Choice = i + 1 });
            }
        }

        /// <summary>
        /// Maps the control characters backspace, newline and escape to a key glyph or a localised
        /// label. Any other key is shown as it is.
        /// </summary>
        string AccountKeyLabel(string key)
        {
            if (key == "\b") { return "⌫"; }
            if (key == "\n") { return _text.Get("account.form.send"); }
            if (key == "\x1B") { return _text.Get("account.form.back"); }
            return key;
        }

        void DrawAnswerPop(Rect body, ActivityController activity)
        {
            // A changed serial means a new answer, so the pop restarts from now with that answer's
            // result and streak.
            if (activity.AnswerSerial != _seenAnswerSerial)
            {
                _seenAnswerSerial = activity.AnswerSerial;
                _answerAt = Time.time;
                _answerRight = activity.LastRight;
                _answerStreak = activity.Streak;
                // After a wrong answer the kind line moves 1 to 3 places forward and wraps at
                // KindLines.
                if (!_answerRight) { _kindLine = (_kindLine + 1 + Random.Range(0, 3)) % KindLines; }
            }
            float age = Time.time - _answerAt;
            // Nothing is drawn once the pop's time is over, or if the clock reads earlier than the
            // stored answer time.
            if (age < 0f || age > (_answerRight ? RightPopTime : KindPopTime)) { return; }

            if (_popRight == null)
            {
                _popRight = new GUIStyle(_resultTitle) { fontSize = 56 };
                _popRight.normal.textColor = Sun;
                _popKind = new GUIStyle(_resultTitle) { fontSize = 34 };
            }
            Color was = GUI.color;
            if (_answerRight)
            {
                // The word rises over the card, punches in and grows with the streak.
                float t = age / RightPopTime;
                // The word eases up 90 px over the first 1/2.2 of its life and then keeps drifting
                // 20 px × t. At t = 0.5 the ease is complete, so lift = 90 + 10 = 100.
                float lift = Mathf.Sin(Mathf.Min(1f, t * 2.2f) * Mathf.PI * 0.5f) * 90f + t * 20f;
                // Each streak step past the first adds 12%, up to five steps. Streak 3 gives 1.24,
                // and streak 6 or more gives 1.6.
                float scale = 1f + Mathf.Min(_answerStreak - 1, 5) * 0.12f;
                // Overshoots from 0.4 to 1.15 across MergeSlideTime, then settles back to 1 over
                // the next 0.15 s.
                float punch = age < MergeSlideTime
                    ? Mathf.Lerp(0.4f, 1.15f, age / MergeSlideTime)
                    : Mathf.Lerp(1.15f, 1f, Mathf.Clamp01((age - MergeSlideTime) / 0.15f));
                // The shared style's size is changed only for this draw and restored at the end,
                // so the scaling does not build up from frame to frame.
                int size = _popRight.fontSize;
                _popRight.fontSize = Mathf.RoundToInt(size * scale * punch);
                string shown = _answerStreak > 1
                    ? _text.Format("minigame.pop.streak", _answerStreak.ToString()) : _text.Get("minigame.pop.right");
                Rect r = new Rect(body.x, body.yMax - 110f - lift, body.width, 100f);
                // Fully opaque until t = 0.7, then fades to nothing at t = 1. At t = 0.85 alpha is
                // 0.5.
                float alpha = 1f - Mathf.Clamp01((t - 0.7f) / 0.3f);
                // Two dark copies, offset down-right and up-left, go behind the word as a shadow
                // and outline.
                GUI.color = new Color(0f, 0f, 0f, 0.75f * alpha);
                UiText.Label(new Rect(r.x + 3f, r.y + 4f, r.width, r.height), shown, _popRight);
                UiText.Label(new Rect(r.x - 2f, r.y - 2f, r.width, r.height), shown, _popRight);
                GUI.color = new Color(1f, 1f, 1f, alpha);
                UiText.Label(r, shown, _popRight);
                _popRight.fontSize = size;
            }
            else
            {
                // A kind line in a badge beside the score, shrunk until it fits.
                float rise = Mathf.Clamp01(age / BubbleRise);
                // The badge fades in over BubbleRise and fades out over its last 0.4 s. The dimmer
                // of the two values wins.
                float fade = Mathf.Clamp01((KindPopTime - age) / 0.4f);
                float alpha = Mathf.Min(rise, fade);
                string line = _text.Get("minigame.kind." + _kindLine);
                float allowed = Mathf.Max(200f, (body.width - ScoreWidth - CardPad) * CardPopSeconds);
                GUIStyle style = new GUIStyle(_popKind);
                // Steps the font down by 2 until the text plus 40 px of padding fits. It stops
                // once the size reaches 18 or less, even if the text still overflows.
                while (style.fontSize > 18
                    && style.CalcSize(new GUIContent(line)).x + 40f > allowed) { style.fontSize -= 2; }
                float width = Mathf.Min(allowed, style.CalcSize(new GUIContent(line)).x + 40f);
                // Placed to the left of the score area. It slides 12 px down into place as rise
                // goes from 0 to 1.
                Rect badge = new Rect(body.xMax - ScoreWidth - 18f - width, body.y - 2f - (1f - rise) * 12f,
                    width, 56f);
                GUI.color = new Color(1f, 1f, 1f, alpha);
                Panel(badge, new Color(0.42f, 0.36f, 0.72f, 0.96f), true);
                UiText.Label(badge, line, style);
            }
            // Restores the tint the caller had, because both branches change GUI.color.
            GUI.color = was;
        }

        // A wrong answer gets a small shake.
        float CardShake()
        {
            // Uses the answer time and result stored by DrawAnswerPop.
            float age = Time.time - _answerAt;
            if (_answerRight || age < 0f || age > 0.35f) { return 0f; }
            // An oscillation whose size falls linearly from 14 to 0 over 0.35 s. At 0.175 s the
            // amplitude is 7.
            return Mathf.Sin(age * 70f) * 14f * (1f - age / 0.35f);
        }

        // The streak badge pops up on the right of the card for a run of right answers and restarts its
        // pop every link.
        void DrawComboBadge(Rect card, ActivityController activity)
        {
            // On the meal screen the badge is a row of stars instead.
            if (activity.Current == ActivityController.Screen.Result)
            {
                // On the result screen the number of lit stars comes from StarsBefore. Nothing is
                // drawn at zero or below.
                int earned = activity.Session.StarsBefore;
                if (earned <= 0) { return; }
                Rect holder = new Rect(card.xMax - OptionChipSize - 138f - 20f, card.y - 28f, PictureSlotHeight, 56f);
                Panel(holder, new Color(0.1f, 0.11f, BubbleRise, 0.96f), false);
                Color earnedStar = GUI.color;
                for (int star = 0; star < 3; star++)
                {
                    // Earned stars are gold and the rest faint. Both take the caller's alpha, so
                    // the row fades together with its surroundings.
                    GUI.color = star < earned
                        ? new Color(1f, 0.84f, 0.25f, earnedStar.a)
                        : new Color(1f, 1f, 1f, 0.22f * earnedStar.a);
                    // Textures are drawn only in the Repaint pass, since other event passes draw
                    // nothing.
                    if (Event.current.type == EventType.Repaint)
                    {
                        GUI.DrawTexture(new Rect(holder.x + 13f + star * SlotHeight, holder.y + 8f, 40f, 40f),
                            StarTexture());
                    }
                }
                GUI.color = earnedStar;
                return;
            }
            if (activity.Current != ActivityController.Screen.Playing) { return; }
            int streak = activity.Streak;

            // Any change in the streak restarts the pop, including a drop to 0 or 1. The next run
            // of two therefore starts fresh.
            if (streak != _comboShown)
            {
                _comboShown = streak;
                _comboAt = Time.time;
            }
            if (streak < 2) { return; }
            if (_comboText == null)
            {
                _comboText = new GUIStyle(_resultTitle) { fontSize = 36, alignment = TextAnchor.MiddleCenter };
            }

            // Colour runs from the light fill at streak 2 to red at streak 8. Streak 5 sits
            // halfway, at heat 0.5.
            float heat = Mathf.Clamp01((streak - 2) / 6f);
            Color fill = Color.Lerp(new Color(1f, 0.8f, BubbleRise), new Color(1f, 0.32f, 0.22f), heat);
            const float life = 0.25f;
            float age = Mathf.Clamp01((Time.time - _comboAt) / life);
            // Starts 35% larger and shrinks to normal over 0.25 s. A steady wobble of ±0.02 ×
            // streak is added, capped at ±0.16 from streak 8.
            float pulse = 1f + (1f - age) * 0.35f + Mathf.Sin(Time.unscaledTime * 6f) * 0.02f * Mathf.Min(streak, 8);
            float marginRight = OptionChipSize + 60f;
            float width = 120f * pulse;
            float height = 56f * pulse;
            // Centred on a point marginRight in from the card's right edge, straddling the card's
            // top edge.
            Rect badge = new Rect(card.xMax - marginRight - width / 2f, card.y - height / 2f, width, height);
            // A dark frame reaching CardPad/6 past the badge on each side.
            Panel(new Rect(badge.x - CardPad / 6f, badge.y - CardPad / 6f,
                badge.width + CardPad / 3f, badge.height + CardPad / 3f), new Color(0.1f, 0.11f, BubbleRise, 0.96f), false);
            Panel(badge, fill, false);
            int size = _comboText.fontSize;
            _comboText.fontSize = Mathf.RoundToInt(size * pulse);
            _comboText.normal.textColor = new Color(0.12f, 0.1f, MoleDizzy);
            UiText.Label(badge, "x" + streak, _comboText);
            _comboText.fontSize = size;
        }

        // The next button at the foot of the card, gently pulsing.
        void DrawNextPill(Rect card)
        {
            string label = _text.Get("minigame.next");
            string use = KeyText("input.use");
            // Width is measured once, then scaled by a ±3% pulse and recentred on the card.
            float width = PillSize(use, label, _choiceSelected, 64f, null);
            float grow = 1f + Mathf.Sin(Time.unscaledTime * 4f) * 0.03f;
            Rect button = new Rect(card.center.x - width * grow / 2f, card.yMax - 98f, width * grow, 64f);
            Pill(button, use, label, _choiceSelected, Sun, true, null);
        }

        void DrawArcheryPlain(Rect body, ArcheryGame game, ActivityController activity)
        {
            // Status and progress are drawn on every step. The rest needs a question and a step
            // other than Waiting or Done.
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            if (game.Current == ArcheryGame.Step.Waiting || game.Current == ArcheryGame.Step.Done
                || game.Question == null) { return; }

            if (_catchAsk == null)
            {
                _catchAsk = new GUIStyle(_resultTitle)
                { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            }
            // True only in the Aiming step. The fire controls and the nocked arrow depend on it.
            bool flying = game.Current == ArcheryGame.Step.Aiming;
            bool resolving = game.Current == ArcheryGame.Step.Right || game.Current == ArcheryGame.Step.Wrong;
            float top = body.y + 70f;

            // The prompt, with the picture's words after it, on a framed plate that grows to fit.
            string shown = Resolve(game.Question.PromptKey, game.Question.PromptArgs);
            if (game.Question.Picture != null && !string.IsNullOrEmpty(game.Question.Picture.Text))
            {
                shown += "   " + Resolve(game.Question.Picture.Text, game.Question.Picture.TextArgs);
            }
            Rect ask = new Rect(body.x + 30f, top, body.width - 60f, _upright ? 130f : 84f);
            GUIStyle measure = new GUIStyle(_catchAsk) { fontSize = 28 };
            // The plate keeps at least its base height and grows to the measured text height plus
            // 20. It is capped at 240 in upright layout, otherwise at LineHeight.
            ask.height = Mathf.Max(ask.height, Mathf.Min(
                measure.CalcHeight(new GUIContent(shown ?? string.Empty), ask.width - 32f) + 20f,
                _upright ? 240f : LineHeight));
            Panel(new Rect(ask.x - 5f, ask.y - 5f, ask.width + 10f, ask.height + 10f), Sun, true);
            Panel(ask, Ink, false);
            Rect askText = new Rect(ask.x + 16f, ask.y + 4f, ask.width - 32f, ask.height - 8f);
            UiText.Label(askText, shown, FitStyle(_catchAsk, shown, askText));
            top = ask.yMax + 10f;

            string feedback;
            // The miss text is added only while aiming with MissLeft above zero.
            if (flying && game.MissLeft > 0d)
            {
                feedback = _text.Get("archery.miss") + "  " + _text.Format("archery.arrows",
                    game.Arrows.ToString());
            }
            else
            {
                feedback = _text.Format("archery.arrows", game.Arrows.ToString());
            }
            Rect line = new Rect(body.x + 30f, top, body.width - 60f, PictureNameHeight);
            UiText.Label(line, feedback, FitStyle(new GUIStyle(_small)
            { alignment = TextAnchor.MiddleCenter, fontSize = 24 }, feedback, line));
            top = line.yMax + 6f;

            // The time bar turns red when less than a third is left.
            if (game.TimeLimit > 0d)
            {
                // Fraction of time left. The filled part stays at least 12 px wide while any time
                // remains.
                float left = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new Rect(body.x + 80f, top, body.width - BottomLeftBlock, 12f), new Color(1f, 1f, 1f, 0.12f), false);
                if (left > 0f)
                {
                    Panel(new Rect(body.x + 80f, top, Mathf.Max(12f, (body.width - BottomLeftBlock) * left), 12f),
                        left < 0.3f ? Wrong : Sun, false);
                }
                top += 20f;
            }

            float buttonHeight = _upright ? 84f : 64f;
            Rect field = new Rect(body.x + 20f, top, body.width - 40f,
                Mathf.Max(200f, body.yMax - top - buttonHeight - 18f));
            Panel(field, new Color(0.2f, 0.42f, 0.25f), true);
            Bar(new Rect(field.x + 4f, field.y + 4f, field.width - 8f, field.height - 8f), ArcheryGrass);

            // The answers hang as targets down the right of the field.
            float half = (float)ArcheryGame.HitHalf(game.Targets.Count) * field.height;
            float targetWidth = Mathf.Clamp(field.width * 0.36f, LineHeight, 420f);
            float targetX = field.xMax - targetWidth - 14f;
            for (int i = 0; i < game.Targets.Count; i++)
            {
                Target target = game.Targets[i];
                Rect slot = new Rect(targetX, field.y + (float)target.Y * field.height - half + 3f,
                    targetWidth, half * 2f - 6f);
                // The right target is tested first, so hitting it shows Done rather than Wrong.
                Color tint = resolving && target.Right ? Done
                    : resolving && i == game.Hit ? Wrong
                    : new Color(1f, 1f, 1f, 0.5f);
                DrawFloat(slot, tint, ResolveOption(target.Text));
                // Three nested dots on the slot's left edge form a bullseye.
                Dot(new Rect(slot.x - CardDot, slot.center.y - 16f, 32f, 32f), Wrong);
                Dot(new Rect(slot.x - 15f, slot.center.y - 9f, 18f, 18f), Color.white);
                Dot(new Rect(slot.x - 10f, slot.center.y - 4f, 8f, 8f), Wrong);
            }

            // The bow sits on the left; the arrow runs from it towards the aimed height.
            Vector2 hub = new Vector2(field.x + 70f, field.center.y);
            float reach = targetX - 26f - hub.x;
            // From Flying onwards the stored shot height is used, so the arrow stops following the
            // live aim.
            float aimY = field.y + (float)(game.Current == ArcheryGame.Step.Flying || resolving
                ? game.ShotY : game.AimY) * field.height;
            Vector2 way = new Vector2(reach, aimY - hub.y);
            // Arrow reads `way` when it is called, after `way` has become a unit vector. `from`
            // and `to` are therefore pixel distances from the bow: dots every 4 px, with a head at
            // `to`.
            void Arrow(float from, float to)
            {
                for (float along = from; along < to; along += 4f)
                {
                    Dot(new Rect(hub.x + way.x * along - 3.5f, hub.y + way.y * along - 3.5f, 7f, 7f), CellInk);
                }
                Dot(new Rect(hub.x + way.x * to - 9f, hub.y + way.y * to - 9f, 18f, 18f), Wrong);
            }
            float length = way.magnitude;
            // Dividing by at least 1 avoids a division by zero when the aim point lies on the hub.
            way = way / Mathf.Max(1f, length);
            Bar(new Rect(hub.x - 14f, hub.y - 62f, 10f, 124f), ArcheryWood);
            Bar(new Rect(hub.x - CardDot, hub.y - 62f, 12f, 8f), ArcheryWood);
            Bar(new Rect(hub.x - CardDot, hub.y + 54f, 12f, 8f), ArcheryWood);
            Bar(new Rect(hub.x - CardPad, hub.y - 58f, 2f, 116f), new Color(1f, 1f, 1f, 0.8f));
            // While aiming with arrows left, a short arrow rests on the bow.
            if (flying && game.Arrows > 0)
            {
                Arrow(-22f, 76f);
            }
            else if (game.Current == ArcheryGame.Step.Flying || resolving && game.Hit >= 0)
            {
                // In flight the head is at the Flown fraction of the distance. Once resolved it
                // sits on the target, trailed by a 90 px shaft.
                float at = (resolving ? 1f : (float)game.Flown) * length;
                Arrow(at - 90f, at);
            }
            if (!flying) { return; }

            // Tapping the field or the button sends the same Use action as the fire key.
            Tap(field, new Controls.TapAction { Use = true });
            string fire = _text.Get("archery.button");
            Rect button = new Rect(body.center.x - Mathf.Min(220f, body.width * 0.3f), field.yMax + 10f,
                Mathf.Min(CardTextWidth, body.width * 0.6f), buttonHeight);
            Panel(new Rect(button.x - 4f, button.y - 4f, button.width + 8f, button.height + 8f), Sun, true);
            Panel(button, Ink, false);
            UiText.Label(button, fire, FitStyle(_catchAsk, fire, button));
            Tap(button, new Controls.TapAction { Use = true });
        }
    }
}
