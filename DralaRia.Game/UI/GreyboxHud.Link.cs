/*
 * Draws two minigame screens: a one-button lights round (ChoiceGame) and a match-the-pairs Link
 * round, each with an art-dressed layout and a plain fallback used when its art is unavailable.
 * Both dressed paths compare the live game step with cached fields (_lightStep/_lightRule, or
 * _linkSeen and friends in TrackLink) so that sounds fire once per transition and the recorded
 * timestamps drive pop, shake and wobble animations. DrawLink must call TrackLink before laying
 * out cards, because ropes, tilts and join bursts read _linkJoinedAt and _linkSeenAt. Particles
 * spawned by Burst are painted last by DrawBits so they sit on top.
 */
using System.Collections.Generic;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Questions;
using UnityEngine;
using Link = DralaRia.MiniGames.Link;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>
        /// Lays out top to bottom: a rule bar under the prompt, an arcade cabinet filling the
        /// middle, a lamp inside it showing the question's first picture value, a turtle reacting
        /// beside it, and the single button at the bottom. The elapsed time since the last step
        /// change (age) drives every pop, recoil and press animation.
        /// </summary>
        private void DrawLights(Rect body, Rect prompt, ChoiceGame game, Question question, bool answered)
        {
            Texture2D arcade = MiniArt.Get(LightsArt, "light_box");
            // Without the dressed flag or the cabinet texture, the whole round goes to
            // DrawLightsPlain and none of the tracking fields below are updated.
            if (!_lightsDressed || arcade == null)
            {
                DrawLightsPlain(body, prompt, game, question, answered);
                return;
            }

            float now = Time.unscaledTime;
            // A whoosh plays only when a previous rule existed, so the first rule seen is silent.
            // _lightRuleAt then restarts the rule bar glow below.
            if (question.PromptKey != _lightRule)
            {
                if (_lightRule != null)
                {
                    _lightRuleAt = now;
                    ArtSound.Play("fx.whoosh", 0.5f, 1f, 0.06f);
                }

                _lightRule = question.PromptKey;
            }

            // Runs once per step change. _lightStepAt resets here, so age restarts from zero for
            // Study, Done and Wrong alike.
            if (game.Current != _lightStep)
            {
                _lightStep = game.Current;
                _lightStepAt = now;
                if (game.Current == ChoiceGame.Step.Study)
                {
                    ArtSound.Play("fx.tock", 0.5f, SplitTextBoost, 0.06f);
                }
                else if (game.Current == ChoiceGame.Step.Done || game.Current == ChoiceGame.Step.Wrong)
                {
                    // Chosen being 0 is the same test that shows the pressed button sprite further
                    // down, so the thunk accompanies that press. Done then adds a hop sound on
                    // top.
                    if (game.Chosen == 0)
                    {
                        ArtSound.Play("fx.thunk", 0.7f, 1f, 0.06f);
                    }

                    if (game.Current == ChoiceGame.Step.Done)
                    {
                        ArtSound.Play("fx.hop", 0.5f, 1.1f, 0.06f);
                    }
                }
            }

            bool watching = game.Current == ChoiceGame.Step.Study;
            bool right = game.Current == ChoiceGame.Step.Done;
            float age = now - _lightStepAt;

            Texture2D rules = MiniArt.Get(LightsArt, "rule_bar");
            // lit falls linearly from 1 to 0 over RightPopTime seconds after a rule change. At
            // half that time lit is 0.5 and the bar alpha factor is 0.35 + 0.65 * 0.5 = 0.675, so
            // the bar never fades below 35%.
            float lit = Mathf.Clamp01(1f - (now - _lightRuleAt) / RightPopTime);
            float bar = CardDot;
            // The bar is centred under the prompt, 60% of its width, 10 px below it, and CardDot
            // tall.
            Rect cardBar = new Rect(prompt.center.x - prompt.width * 0.3f, prompt.yMax + 10f, prompt.width * 0.6f, bar);
            if (rules != null)
            {
                Color saved = GUI.color;
                GUI.color = new Color(saved.r, saved.g, saved.b, saved.a * (0.35f + 0.65f * lit));
                // Nine-slice draw keeping 70 px end caps on the left and right, scaled by bar
                // height over texture height so the caps shrink with the bar.
                ArtSliceSource(cardBar, rules, new Rect(0f, 0f, rules.width, rules.height), 70f, 0f, 70f, 0f, bar / rules.height);
                GUI.color = saved;
                // The glow panel extends 6 px beyond the bar horizontally and 4 px vertically, and
                // is drawn only while lit is above zero.
                if (lit > 0f)
                {
                    Panel(
                        new Rect(cardBar.x - 6f, cardBar.y - 4f, cardBar.width + 12f, cardBar.height + 8f),
                        new Color(Sun.r, Sun.g, Sun.b, 0.35f * lit),
                        false);
                }
            }

            Texture2D bare = MiniArt.Get(LightsArt, "button");
            Texture2D sunk = MiniArt.Get(LightsArt, "button_pressed");
            // Button height is LineHeight in upright layout, otherwise 120. Width keeps a 224:193
            // ratio, so 120 tall gives about 139 wide. The button sits 10 px above the body
            // bottom.
            float touchBar = _upright ? LineHeight : 120f;
            float padWide = touchBar * 224f / 193f;
            Rect buttons = new Rect(
                body.center.x - padWide / 2f,
                body.yMax - touchBar - 10f,
                padWide,
                touchBar);

            // The cabinet fills the gap between the rule bar and the button with 14 px margins,
            // clamped to 120–520 tall and centred in that gap. If the gap is under 120, (room -
            // height) / 2 is negative and the cabinet shifts up past the bar. Width follows the
            // texture's aspect.
            float top = cardBar.yMax + 14f;
            float room = (buttons.y - 14f) - top;
            float height = Mathf.Clamp(room, 120f, 520f);
            float width = height * arcade.width / arcade.height;
            Rect stage = new Rect(body.center.x - width / 2f, top + (room - height) / 2f, width, height);
            ArtSprite(stage, arcade, Color.white);

            // The lamp is a square 66% of cabinet width, centred horizontally with its centre 40%
            // down the cabinet.
            float size = width * 0.66f;
            Rect lamp = new Rect(
                stage.x + width * 0.5f - size / 2f,
                stage.y + height * 0.4f - size / 2f,
                size, size);

            // A flash over the lamp during the first 0.25 s of Study, with alpha dropping from 0.5
            // to 0.
            if (watching && age < 0.25f)
            {
                Dot(
                    new Rect(lamp.x - size * 0.15f, lamp.y - size * 0.15f, size * 1.3f, size * 1.3f),
                    new Color(1f, 1f, RightPopTime, 0.5f * (1f - age / 0.25f)));
            }

            // The ring behind the lamp swells and settles over 0.25 s via sin(pop * π). Its extra
            // margin peaks at 8% of the lamp size at 0.125 s and returns to zero. It is coloured
            // Done for right and Wrong otherwise.
            if (answered)
            {
                float pop = Mathf.Clamp01(age / 0.25f);
                float nod = size * 0.08f * Mathf.Sin(pop * Mathf.PI);
                Dot(
                    new Rect(lamp.x - size * 0.04f - nod, lamp.y - size * 0.04f - nod, size * 1.08f + nod * 2f, size * 1.08f + nod * 2f),
                    right ? Done : Wrong);
            }

            // The lamp picture shows while studying and again after a wrong answer, but not after
            // a right one. While studying, alpha blends from full to 40% as LightGone goes from 0
            // to 1. After a wrong answer it is full.
            if (watching || (answered && !right))
            {
                float shown = watching ? (float)game.LightGone : 0f;
                Color saved = GUI.color;
                GUI.color = new Color(saved.r, saved.g, saved.b, saved.a * Mathf.Lerp(1f, 0.4f, shown));
                Picture picture = question.Picture;
                // Only the first picture value is drawn. A missing or empty Values array leaves
                // the lamp blank.
                if (picture != null && picture.Values != null && picture.Values.Length > 0)
                {
                    int colour = picture.Values[0];
                    // LampPicture returns a bulb sprite only for certain tokens. Any other token
                    // is drawn generically with DrawToken inside the lamp rect.
                    Texture2D bulb = LampPicture(colour);
                    if (bulb != null)
                    {
                        ArtSprite(new Rect(lamp.x - size * 0.04f, lamp.y - size * 0.04f, size * 1.08f, size * 1.08f), bulb, Color.white);
                    }
                    else
                    {
                        DrawToken(lamp, colour);
                    }
                }

                GUI.color = saved;
            }

            if (watching)
            {
                // During Study the whole cabinet is a tap target carrying the same Option 1 action
                // as the button.
                Tap(stage, new TapAction { Option = 1 });
            }

            Texture2D turtle = MiniArt.Get(LightsArt, "turtle");
            // Turtle frame 3 for right, 1 for answered-but-wrong, 0 otherwise. The animated frame
            // is used only when turtle_guard has more frames than that index; otherwise the static
            // turtle texture stays.
            int sprite = right ? 3 : answered ? 1 : 0;
            Texture2D guard = ArtFrameCount(LightsArt, "turtle_guard") > sprite
                ? MiniArt.Get(LightsArt, "anim/turtle_guard_" + sprite)
                : null;
            if (guard != null)
            {
                turtle = guard;
            }

            if (turtle != null)
            {
                // Turtle height is cabinet height times CardPopSeconds, capped at 220 px, and its
                // width follows the texture aspect.
                float wide = Mathf.Min(height * CardPopSeconds, 220f);
                float shown = wide * turtle.width / turtle.height;
                // On a right answer the turtle hops. Abs(sin) keeps every hop upward, and the
                // Clamp01 factor damps the height to zero once age reaches TouchTextBoost.
                float surge = right
                    ? Mathf.Abs(Mathf.Sin(age * 9f)) * wide * MergeSlideTime * Mathf.Clamp01(TouchTextBoost - age)
                    : 0f;
                // After a wrong answer the turtle shakes ±6 px horizontally for 0.6 s.
                float recoil = answered && !right && age < 0.6f
                    ? Mathf.Sin(age * 40f) * 6f
                    : 0f;
                // The turtle stands on the cabinet's bottom edge to its right. If that would come
                // within 10 px of the body's right edge, it moves to the mirrored spot on the
                // left.
                Vector2 at = new Vector2(stage.xMax + shown * 0.6f, stage.yMax);
                if (at.x + shown / 2f > body.xMax - 10f)
                {
                    at.x = stage.x - shown * 0.6f;
                }

                Rect shell = new Rect(at.x - shown / 2f + recoil, at.y - wide - surge, shown, wide);
                float tilt = 0.08f * Wobble(age, 6f, 6f) + (watching ? 0.015f * Mathf.Sin(now * 3f) : 0f);
                ArtStretch(shell, turtle, new Vector2(shell.center.x, shell.yMax), tilt, answered && !right ? 0f : Mathf.Sin(now * 2f) * 2f, Color.white);
                // Once is keyed on _lightStepAt, so the sparkle burst fires a single time per Done
                // step rather than every frame.
                if (right && Once("lights.confetti", _lightStepAt))
                {
                    Burst(
                        Bits.Sparkles,
                        new Vector2(shell.center.x, shell.y + wide * 0.3f),
                        10, 18f, Sun, 1f);
                }
            }

            // The star burst around the lamp is driven by age, so it restarts each time a Done
            // step begins.
            if (right)
            {
                StarBurst(lamp.center, size * RightPopTime, age, RightPopTime, Sun);
            }

            DrawBits();

            // The pressed sprite is used for 0.5 s after an answer with Chosen 0, and only if that
            // texture exists. It is padWide * 164 / 224 tall and bottom-aligned with the normal
            // button, so the press looks like the top sinking.
            bool left = answered && game.Chosen == 0 && age < 0.5f;
            Texture2D icon = left && sunk != null ? sunk : bare;
            float padWhere = left && sunk != null
                ? padWide * 164f / 224f
                : touchBar;
            Rect pad = left && sunk != null
                ? new Rect(buttons.x, buttons.yMax - padWhere, padWide, padWhere)
                : buttons;
            // A pulsing glow behind the button during Study, with alpha oscillating around 0.35 by
            // BubbleRise at 5 rad/s.
            if (watching)
            {
                float throb = 0.35f + BubbleRise * Mathf.Sin(now * 5f);
                Dot(
                    new Rect(buttons.x - 12f, buttons.y + touchBar * 0.1f, buttons.width + CardPad, buttons.height * RightPopTime),
                    new Color(Sun.r, Sun.g, Sun.b, throb));
            }

            // The button is drawn at full alpha while studying or pressed, and at 60% otherwise.
            Color how = watching || left ? Color.white : new Color(1f, 1f, 1f, 0.6f);
            if (icon != null)
            {
                ArtSprite(pad, icon, how);
            }

            // The label shows the text of option 0, placed in the upper 45% of the pad with 15%
            // side insets, so it moves with the pressed sprite.
            string render = ResolveOption(question.Options[0]);
            Rect column = new Rect(pad.x + pad.width * 0.15f, pad.y + pad.height * 0.1f, pad.width * 0.7f, pad.height * 0.45f);
            OutlinedLabel(column, render, Big(36, TouchTextBoost), Color.white);
            // The key hint chip appears only for keyboard/mouse input with no live touch controls,
            // during Study. It sits 10 px right of the button and is sized to the cue text plus
            // CardPad.
            if (_input != null && _input.UsesKeyboardMouse && !TouchControls.Live && watching)
            {
                string cue = KeyText("input.use");
                float chipWide = _chip.CalcSize(new GUIContent(cue)).x + CardPad;
                Rect key = new Rect(buttons.xMax + 10f, buttons.center.y - 17f, chipWide, PictureNameHeight);
                Panel(key, Chip, false);
                UiText.Label(key, cue, _chip);
            }

            if (watching)
            {
                Tap(buttons, new TapAction { Option = 1 });
            }
        }

        /// <summary>
        /// Returns a bulb sprite for real, non-small tokens with shape 0 whose colour is 0, 2 or 3
        /// (lamp_red, lamp_green, lamp_yellow). Every other token gives null, and DrawLights then
        /// falls back to DrawToken.
        /// </summary>
        private static Texture2D LampPicture(int token)
        {
            if (!Token.IsReal(token) || Token.IsSmall(token) || Token.ShapeOf(token) != 0)
            {
                return null;
            }

            string name = Token.ColorOf(token) == 0
                ? "lamp_red"
                : Token.ColorOf(token) == 2
                    ? "lamp_green"
                    : Token.ColorOf(token) == 3
                        ? "lamp_yellow"
                        : null;
            return name == null ? null : MiniArt.Get(LightsArt, name);
        }

        /// <summary>
        /// Shows each left item beside its partner right item, linked by a Sun bar across a 60 px
        /// gutter. Row height is the smaller of the layout cap (110 upright, 84 otherwise) and an
        /// even share of the area. For example, 4 rows in 400 px give (400 - 36) / 4 = 91, capped
        /// to 84. Rows are centred vertically.
        /// </summary>
        private void DrawLinkStudy(Rect area, Link.LinkRound round)
        {
            int rows = round.Left.Count;
            float gap = 12f;
            float height = Mathf.Min(_upright ? 110f : 84f, (area.height - gap * (rows - 1)) / rows);
            float width = Mathf.Min(460f, (area.width - 60f) / 2f);
            float total = rows * height + (rows - 1) * gap;
            float top = area.y + (area.height - total) / 2f;
            for (int i = 0; i < rows; i++)
            {
                Rect left = new Rect(area.center.x - 30f - width, top + i * (height + gap), width, height);
                Rect right = new Rect(area.center.x + 30f, left.y, width, height);
                Panel(new Rect(left.xMax, left.center.y - 4f, 60f, 8f), Sun, false);
                for (int side = 0; side < 2; side++)
                {
                    Rect rect = side == 0 ? left : right;
                    // The right column is looked up through Partner[i], so each row shows a
                    // correct pair side by side.
                    string text = side == 0 ? round.Left[i] : round.Right[round.Partner[i]];
                    Panel(new Rect(rect.x - 4f, rect.y - 4f, rect.width + 8f, rect.height + 8f), new Color(0f, 0f, 0f, 0.3f), true);
                    Panel(rect, new Color(0.96f, 0.97f, 1f, 0.97f), false);
                    if (side == 0)
                    {
                        Bar(new Rect(rect.x, rect.y, 10f, rect.height), _formatAccent);
                    }
                    Rect inner = new Rect(rect.x + 18f, rect.y + 4f, rect.width - OptionChipSize, rect.height - 8f);
                    // A fresh copy of _linkText is made per cell, so shrinking the font never
                    // changes the shared style.
                    GUIStyle style = new GUIStyle(_linkText);
                    // The font shrinks 2 points at a time until the wrapped text fits the inner
                    // rect, stopping at 18 even if it still overflows.
                    while (style.fontSize > 18 && style.CalcHeight(new GUIContent(text), inner.width) > inner.height)
                    {
                        style.fontSize -= 2;
                    }
                    style.normal.textColor = CellInk;
                    UiText.Label(inner, text, style);
                }
            }
        }

        /// <summary>
        /// The fallback Link layout built from panels only. Status and progress always draw. The
        /// board needs a round that is neither Waiting nor Done. _catchAsk and _linkText are built
        /// lazily from _resultTitle on first use.
        /// </summary>
        private void DrawLinkPlain(Rect body, Link.LinkGame game, ActivityController activity)
        {
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            Link.LinkRound round = game.Round;
            // Waiting and Done draw only the status and progress, with no board.
            if (round == null || game.Current == Link.LinkGame.Step.Waiting || game.Current == Link.LinkGame.Step.Done)
            {
                return;
            }
            if (_catchAsk == null)
            {
                _catchAsk = new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            }
            if (_linkText == null)
            {
                _linkText = new GUIStyle(_resultTitle) { fontSize = 32, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            }

            bool find = game.Current == Link.LinkGame.Step.Joining;
            bool study = game.Current == Link.LinkGame.Step.Studying;
            float pos = body.y + 70f;
            Rect card = new Rect(body.x + 30f, pos, body.width - 60f, _upright ? 96f : 64f);
            Panel(new Rect(card.x - 5f, card.y - 5f, card.width + 10f, card.height + 10f), Sun, true);
            Panel(card, Ink, false);
            // While studying, StudyKey is shown when it is set, otherwise PromptKey.
            string text = _text.Get(study && !string.IsNullOrEmpty(round.StudyKey) ? round.StudyKey : round.PromptKey);
            Rect line = new Rect(card.x + 16f, card.y + 4f, card.width - 32f, card.height - 8f);
            UiText.Label(line, text, FitStyle(_catchAsk, text, line));

            pos = card.yMax + 14f;
            // The round timer bar appears only when TimeLimit is positive. Its fill is TimeLeft /
            // TimeLimit, at least 12 px wide while above zero, and it turns Wrong below 30%. For
            // example, 9 s left of 30 is exactly 0.3 and stays Sun.
            if (game.TimeLimit > 0d)
            {
                float left = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new Rect(body.x + 80f, pos, body.width - BottomLeftBlock, 12f), new Color(1f, 1f, 1f, MergeSlideTime), false);
                if (left > 0f)
                {
                    Panel(new Rect(body.x + 80f, pos, Mathf.Max(12f, (body.width - BottomLeftBlock) * left), 12f), left < 0.3f ? Wrong : Sun, false);
                }

                pos += 20f;
            }

            // The study countdown bar uses the same layout, stacked 20 px lower when the round
            // timer is also shown.
            if (study && round.StudySeconds > 0d)
            {
                float left = (float)(game.StudyLeft / round.StudySeconds);
                Panel(new Rect(body.x + 80f, pos, body.width - BottomLeftBlock, 12f), new Color(1f, 1f, 1f, MergeSlideTime), false);
                if (left > 0f)
                {
                    Panel(new Rect(body.x + 80f, pos, Mathf.Max(12f, (body.width - BottomLeftBlock) * left), 12f), Done, false);
                }

                pos += 20f;
            }

            // The board area is kept at least 200 px tall even when that runs past the body
            // bottom.
            Rect area = new Rect(body.x + 20f, pos, body.width - 40f, Mathf.Max(200f, body.yMax - pos - 6f));
            if (study)
            {
                DrawLinkStudy(area, round);
                // While studying, a tap anywhere on the area sends Use instead of picking a cell.
                Tap(area, new TapAction { Use = true });
                return;
            }

            // All rows share one height sized for the longer column. Each column is then centred
            // vertically on its own count, so uneven columns stay balanced.
            int rows = Mathf.Max(round.Left.Count, round.Right.Count);
            float gap = 12f;
            float height = Mathf.Min(_upright ? 110f : 84f, (area.height - gap * (rows - 1)) / rows);
            float width = Mathf.Min(460f, (area.width - 60f) / 2f);
            bool cursorCue = find && !TouchControls.Live;
            for (int side = 0; side < 2; side++)
            {
                List<string> cells = side == 0 ? round.Left : round.Right;
                float left = side == 0 ? area.center.x - 30f - width : area.center.x + 30f;
                float total = cells.Count * height + (cells.Count - 1) * gap;
                float top = area.y + (area.height - total) / 2f;
                for (int i = 0; i < cells.Count; i++)
                {
                    Rect rect = new Rect(left, top + i * (height + gap), width, height);
                    bool joined = side == 0 ? game.LeftDone[i] : game.RightDone[i];
                    bool picked = find && (side == 0 ? game.PickedLeft : game.PickedRight) == i;
                    // Outside Joining, wrong marks the mistaken cell on each side. missed marks
                    // the right cell that was the true partner of the mistaken left cell, which
                    // requires MistakeLeft to be non-negative.
                    bool wrong = !find && (side == 0 ? game.MistakeLeft : game.MistakeRight) == i;
                    bool missed = !find && side == 1 && game.MistakeLeft >= 0 && round.Partner[game.MistakeLeft] == i;
                    // Fill priority is wrong, then missed, then picked, then joined, then the
                    // default pale fill.
                    Color fill = wrong
                        ? Wrong
                        : missed
                            ? Done
                            : picked
                                ? Sun
                                : joined
                                    ? new Color(0.62f, 0.86f, 0.66f, CardPopSeconds)
                                    : new Color(0.96f, 0.97f, 1f, 0.97f);
                    // The keyboard cursor outline shows only while joining without live touch
                    // controls, and replaces the dark shadow frame.
                    Color cue = cursorCue && game.CursorSide == side && game.CursorRow == i ? Sun : new Color(0f, 0f, 0f, 0.3f);
                    Panel(new Rect(rect.x - 4f, rect.y - 4f, rect.width + 8f, rect.height + 8f), cue, true);
                    Panel(rect, fill, false);
                    Color ink;
                    // A cell beginning with "#" that parses as an HTML colour is drawn as a colour
                    // swatch, faded to 45% once joined. Any other cell is drawn as text.
                    if (cells[i].StartsWith("#") && ColorUtility.TryParseHtmlString(cells[i], out ink))
                    {
                        Rect disc = new Rect(rect.x + 10f, rect.y + 8f, rect.width - 20f, rect.height - 16f);
                        Panel(disc, joined && find ? new Color(ink.r, ink.g, ink.b, 0.45f) : ink, false);
                        if (find && !joined)
                        {
                            // The tap code is side * 10 + row + 1. For example, left row 2 sends 3
                            // and right row 2 sends 13.
                            Tap(rect, new TapAction { Option = side * 10 + i + 1 });
                        }
                    }
                    else
                    {
                        if (side == 0)
                        {
                            Bar(new Rect(rect.x, rect.y, 10f, rect.height), _formatAccent);
                        }
                        Rect inner = new Rect(rect.x + 18f, rect.y + 4f, rect.width - OptionChipSize, rect.height - 8f);
                        GUIStyle cellStyle = new GUIStyle(_linkText);
                        while (cellStyle.fontSize > 18 && cellStyle.CalcHeight(new GUIContent(cells[i]), inner.width) > inner.height)
                        {
                            cellStyle.fontSize -= 2;
                        }
                        // Joined cells get ink faded to CardPopSeconds alpha while joining
                        // continues.
                        cellStyle.normal.textColor = joined && find ? new Color(CellInk.r, CellInk.g, CellInk.b, CardPopSeconds) : CellInk;
                        UiText.Label(inner, cells[i], cellStyle);
                        if (find && !joined)
                        {
                            Tap(rect, new TapAction { Option = side * 10 + i + 1 });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The dressed Link layout. It needs the plaque texture and a successful MiniBackdrop draw,
        /// otherwise the plain version handles the frame. Prompt text goes on a chalk sign, timers
        /// become LinkTimeBar, and cards, ropes, an owl and particles fill the board.
        /// </summary>
        private void DrawLink(Rect body, Link.LinkGame game, ActivityController activity)
        {
            if (MiniArt.Get(LinkArt, "plaque") == null || !MiniBackdrop(body, LinkArt, "background"))
            {
                DrawLinkPlain(body, game, activity);
                return;
            }
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            Link.LinkRound round = game.Round;
            if (round == null || game.Current == Link.LinkGame.Step.Waiting || game.Current == Link.LinkGame.Step.Done)
            {
                return;
            }
            if (_linkText == null)
            {
                _linkText = new GUIStyle(_resultTitle) { fontSize = 32, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            }
            if (_linkWood == null)
            {
                _linkWood = new GUIStyle(_linkText);
            }
            if (_linkChalk == null)
            {
                _linkChalk = new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            }
            // Chalk ink is reapplied every frame, so the cached style always uses ChalkInk.
            _linkChalk.normal.textColor = ChalkInk;
            float now = Time.unscaledTime;
            // TrackLink must run first. It rebuilds _linkJoinedAt for a new round and stamps the
            // step, pick and join times that the animations below read.
            TrackLink(game, round, now);
            bool find = game.Current == Link.LinkGame.Step.Joining;
            bool study = game.Current == Link.LinkGame.Step.Studying;
            bool right = game.Current == Link.LinkGame.Step.Right;
            bool miss = game.Current == Link.LinkGame.Step.Wrong;

            float pos = body.y + 92f;
            float topWide = Mathf.Min(1000f, body.width - 60f);
            Rect prompt = new Rect(body.center.x - topWide / 2f, pos, topWide, _upright ? 136f : 100f);
            string text = _text.Get(study && !string.IsNullOrEmpty(round.StudyKey) ? round.StudyKey : round.PromptKey);
            ChalkSign(prompt, text);
            pos = prompt.yMax + 12f;
            if (game.TimeLimit > 0d)
            {
                // Each timer bar adds CardDot to the vertical position, so the card area starts
                // below whichever bars are shown.
                LinkTimeBar(new Rect(prompt.x + 60f, pos, prompt.width - 120f, 14f), (float)(game.TimeLeft / game.TimeLimit), Sun);
                pos += CardDot;
            }

            if (study && round.StudySeconds > 0d)
            {
                LinkTimeBar(new Rect(prompt.x + 60f, pos, prompt.width - 120f, 14f), (float)(game.StudyLeft / round.StudySeconds), Done);
                pos += CardDot;
            }

            Rect area = new Rect(body.x + 20f, pos, body.width - 40f, Mathf.Max(200f, body.yMax - pos - 6f));
            float width = Mathf.Min(460f, (area.width - 100f) / 2f);
            // While studying, only the left count decides row height, because each left row
            // carries its own partner beside it.
            int rows = study ? round.Left.Count : Mathf.Max(round.Left.Count, round.Right.Count);
            float height = Mathf.Min(_upright ? 110f : 84f, (area.height - 14f * (rows - 1)) / rows);
            // Card returns the slot for a row in a column of count cards, 14 px apart, centred
            // vertically, with a 100 px gutter. For example, 3 cards of 84 px span 3 * 84 + 2 * 14
            // = 280 px.
            Rect Card(int side, int index, int count)
            {
                float total = count * height + (count - 1) * 14f;
                return new Rect(side == 0 ? area.center.x - 50f - width : area.center.x + 50f, area.y + (area.height - total) / 2f + index * (height + 14f), width, height);
            }

            // south is the free width on each side of the two columns. The owl is drawn in the
            // right-hand strip only when that strip is at least LineHeight wide.
            float south = (area.width - 2f * width - 100f) / 2f;
            if (south >= LineHeight)
            {
                DrawLinkOwl(new Rect(area.xMax - south + 10f, area.y, south - 10f, area.height), miss, right, now);
            }

            if (study)
            {
                for (int i = 0; i < round.Left.Count; i++)
                {
                    Rect left = Card(0, i, round.Left.Count);
                    // During study the partner card is placed straight across from its left card,
                    // not at its own slot, so pairs read as rows.
                    Rect rightCard = new Rect(left.x + width + 100f, left.y, width, height);
                    LinkRope(left, rightCard, Color.white, 1f);
                    LinkCard(left, round.Left[i], 0, false);
                    LinkCard(rightCard, round.Right[round.Partner[i]], 0, false);
                }
                Tap(area, new TapAction { Use = true });
                return;
            }

            // A white rope is drawn for each joined left row to its partner's slot. It extends
            // over 0.22 s from _linkJoinedAt with easing. Entries of -1 (joined before tracking
            // saw the round) or 0 draw at full length.
            for (int i = 0; i < round.Left.Count && i < game.LeftDone.Count; i++)
            {
                if (game.LeftDone[i])
                {
                    LinkRope(
                        Card(0, i, round.Left.Count),
                        Card(1, round.Partner[i], round.Right.Count),
                        Color.white,
                        i < _linkJoinedAt.Length && _linkJoinedAt[i] > 0f ? Ease(Mathf.Clamp01((now - _linkJoinedAt[i]) / 0.22f)) : 1f);
                }
            }

            // During Wrong, the mistaken pair gets its own tinted rope, drawn only when both
            // mistake indices are set.
            if (miss && game.MistakeLeft >= 0 && game.MistakeRight >= 0)
            {
                LinkRope(Card(0, game.MistakeLeft, round.Left.Count), Card(1, game.MistakeRight, round.Right.Count), new Color(1f, CardPopSeconds, 0.5f), 1f);
            }
            bool cursorCue = find && !TouchControls.Live;
            for (int side = 0; side < 2; side++)
            {
                List<string> cells = side == 0 ? round.Left : round.Right;
                for (int i = 0; i < cells.Count; i++)
                {
                    Rect rect = Card(side, i, cells.Count);
                    bool joined = side == 0 ? game.LeftDone[i] : game.RightDone[i];
                    bool picked = find && (side == 0 ? game.PickedLeft : game.PickedRight) == i;
                    bool wrong = miss && (side == 0 ? game.MistakeLeft : game.MistakeRight) == i;
                    bool missed = miss && side == 1 && game.MistakeLeft >= 0 && round.Partner[game.MistakeLeft] == i;
                    // State codes for LinkCard: 3 wrong, 1 picked, 2 joined or missed, 0 plain.
                    // Wrong overrides the rest.
                    int state = wrong ? 3 : picked ? 1 : joined || missed ? 2 : 0;
                    if (missed)
                    {
                        // The missed partner card pulses, growing by 1–7 px per side at 7 rad/s,
                        // so the correct answer is highlighted.
                        float x = 4f + 3f * Mathf.Sin(now * 7f);
                        rect = new Rect(rect.x - x, rect.y - x * 0.4f, rect.width + 2f * x, rect.height + LinkBurstLife * x);
                    }

                    if (wrong)
                    {
                        // The wrong card shakes ±4 px, decaying to still within 0.5 s of entering
                        // the Wrong step.
                        rect.x += Mathf.Sin(now * 40f) * 4f * Mathf.Clamp01(1f - (now - _linkSeenAt) / 0.5f);
                    }
                    // A picked card wobbles from its pick time. A joined card's wobble, delayed by
                    // BubbleRise after the join, overrides it. The right side finds its join time
                    // by scanning for the left row whose Partner points to it.
                    float tilt = picked ? 0.06f * Wobble(now - _linkPickedAt, 3f, 6f) + 0.02f : 0f;
                    if (side == 0 && joined && i < _linkJoinedAt.Length && _linkJoinedAt[i] > 0f)
                    {
                        tilt = 0.08f * Wobble(now - _linkJoinedAt[i] - BubbleRise, 3f, 6f);
                    }
                    if (side == 1 && joined)
                    {
                        for (int left = 0; left < round.Left.Count && left < _linkJoinedAt.Length; left++)
                        {
                            if (round.Partner[left] == i && _linkJoinedAt[left] > 0f)
                            {
                                tilt = 0.08f * Wobble(now - _linkJoinedAt[left] - BubbleRise, 3f, 6f);
                            }
                        }
                    }

                    if (tilt != 0f)
                    {
                        // Tilt is applied as a scale about the card's centre. For example, 0.05
                        // enlarges the card by 5% in both dimensions.
                        rect = new Rect(rect.x - rect.width * tilt / 2f, rect.y - rect.height * tilt / 2f, rect.width * (1f + tilt), rect.height * (1f + tilt));
                    }

                    // The cursor halo is skipped on a picked card, since the pick already
                    // highlights it.
                    if (cursorCue && game.CursorSide == side && game.CursorRow == i && !picked)
                    {
                        Panel(new Rect(rect.x - 7f, rect.y - 7f, rect.width + 14f, rect.height + 14f), Sun, true);
                    }

                    LinkCard(rect, cells[i], state, joined && find);
                    if (find && !joined)
                    {
                        Tap(rect, new TapAction { Option = side * 10 + i + 1 });
                    }
                }
            }

            // For each left row joined within the last LinkBurstLife seconds, a join burst sprite
            // is drawn at the midpoint between the paired cards. It grows with eased progress and
            // its alpha is 1 - amp², so it fades out faster near the end.
            Texture2D wardAir = MiniArt.Get(LinkArt, "join_burst");
            for (int i = 0; i < _linkJoinedAt.Length && i < round.Left.Count; i++)
            {
                float age = now - _linkJoinedAt[i];
                // Zero means not joined and -1 means already joined when the round was first seen.
                // Neither gets a burst.
                if (_linkJoinedAt[i] <= 0f || age > LinkBurstLife)
                {
                    continue;
                }

                Rect left = Card(0, i, round.Left.Count);
                Rect rightCard = Card(1, round.Partner[i], round.Right.Count);
                Vector2 mark = (new Vector2(left.xMax, left.center.y) + new Vector2(rightCard.x, rightCard.center.y)) / 2f;
                float amp = age / LinkBurstLife;
                float ward = height * (RightPopTime + RightPopTime * Ease(amp));
                ArtSprite(new Rect(mark.x - ward * FruitBodyY, mark.y - ward / 2f, ward * 1.14f, ward), wardAir, new Color(1f, 1f, 1f, 1f - amp * amp));
                // Sparkles and the stamp sound fire once per join, after BubbleRise seconds, keyed
                // by row and join time so a later re-join fires again.
                if (age > BubbleRise && Once("link.join." + i, _linkJoinedAt[i]))
                {
                    Burst(
                        Bits.Sparkles,
                        mark,
                        7, Mathf.Max(10f, height * 0.18f), Sun, height / 90f);
                    ArtSound.Play("fx.stamp", 0.5f, TouchTextBoost, 0.06f);
                }
            }
            // Confetti fires once per entry into the Right step, keyed on _linkSeenAt.
            if (right && Once("link.right", _linkSeenAt))
            {
                Burst(
                    Bits.Confetti,
                    new Vector2(area.center.x, area.y + area.height * BubbleRise),
                    40, 16f, Done, KindPopTime);
            }

            DrawBits();
        }

        /// <summary>
        /// Compares the game with cached values each frame and records transition times and sounds.
        /// Step changes stamp _linkSeenAt. New picks stamp _linkPickedAt. Newly joined left rows
        /// stamp _linkJoinedAt.
        /// </summary>
        private void TrackLink(Link.LinkGame game, Link.LinkRound round, float now)
        {
            if (game.Current != _linkSeen)
            {
                _linkSeen = game.Current;
                _linkSeenAt = now;
                if (game.Current == Link.LinkGame.Step.Wrong)
                {
                    ArtSound.Play("fx.crack", LinkBurstLife, 1f, 0.06f);
                }

                if (game.Current == Link.LinkGame.Step.Joining)
                {
                    // Entering Joining clears leftover particles from the previous step before new
                    // bursts are spawned.
                    ClearBits();
                }
            }

            // The tock plays only when a new non-negative pick appears on either side. A pick
            // returning to -1 updates the cache silently.
            if (game.PickedLeft != _linkPickedLeft || game.PickedRight != _linkPickedRight)
            {
                if ((game.PickedLeft >= 0 && game.PickedLeft != _linkPickedLeft)
                    || (game.PickedRight >= 0 && game.PickedRight != _linkPickedRight))
                {
                    _linkPickedAt = now;
                    ArtSound.Play("fx.tock", 0.4f, 1.1f, 0.06f);
                }

                _linkPickedLeft = game.PickedLeft;
                _linkPickedRight = game.PickedRight;
            }

            // A new round object or a changed row count rebuilds the join table. Rows already
            // joined get -1, so they neither animate nor chime. Returning here skips join
            // detection on the rebuild frame.
            if (!ReferenceEquals(round, _linkSeenRound) || _linkJoinedAt.Length != game.LeftDone.Count)
            {
                _linkSeenRound = round;
                _linkJoinedAt = new float[game.LeftDone.Count];
                for (int i = 0; i < _linkJoinedAt.Length; i++)
                {
                    _linkJoinedAt[i] = game.LeftDone[i] ? -1f : 0f;
                }

                return;
            }

            for (int i = 0; i < _linkJoinedAt.Length; i++)
            {
                // A row joined since last frame gets the current time. The ding's pitch rises with
                // the number of joined rows: RightPopTime + 0.06 per pair, so the third pair adds
                // 0.18.
                if (game.LeftDone[i] && _linkJoinedAt[i] == 0f)
                {
                    _linkJoinedAt[i] = now;
                    int pair = 0;
                    foreach (bool joined in game.LeftDone)
                    {
                        if (joined)
                        {
                            pair++;
                        }
                    }
                    ArtSound.Play("fx.swish", 0.6f, 1.1f, 0.06f);
                    ArtSound.Play("fx.ding", 0.6f, RightPopTime + 0.06f * pair, 0.06f);
                }
                else if (!game.LeftDone[i])
                {
                    // A row that is no longer joined resets to 0, so joining it again replays the
                    // rope, burst and sounds.
                    _linkJoinedAt[i] = 0f;
                }
            }
        }
    }
}
