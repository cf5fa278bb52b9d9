using DralaRia.Content;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Questions;
using DralaRia.Missions;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        private bool BeltParcel(Rect rect, string label, Color color)
        {
            // Returns false when the art is switched off or missing, so the caller can draw its
            // flat version instead.
            Texture2D parcel = _choiceDressed ? MiniArt.Get(ChoiceArt, "parcel") : null;
            if (parcel == null) return false;
            float h = 92f;
            // The width follows the texture's aspect ratio at a fixed height of 92, so a 200x100
            // parcel is drawn 184 wide.
            float w = h * parcel.width / parcel.height;
            float top = rect.y + 48f;
            float t = Time.unscaledTime - _choiceStepAt;
            float lean = 0f;
            // The right one hops and leans, dying away.
            if (color == Done && _choiceStep == ChoiceGame.Step.Right)
            {
                // The hop is an absolute sine (always upward), scaled by exp(-2.5t), so after
                // about one second it is under a tenth of its 22 pixel height.
                top -= Mathf.Abs(Mathf.Sin(t * 8f)) * 22f * Mathf.Exp(-t * 2.5f);
                lean = 0.12f * Wobble(t, 6f, 4f);
            }
            // Only a wrong answer shakes, and the label slot below moves by the same offset so the
            // parcel and its label stay together.
            float x = color == Wrong ? Shake(t, 6f, 0.4f) : 0f;
            Rect fancy = new Rect(rect.center.x - w / 2f + x, top - h, w, h);
            ArtStretch(fancy, parcel, new Vector2(fancy.center.x, fancy.yMax), lean, 0f, Color.white);
            // The belt is narrower than the cell so the parcel has somewhere to
            // point instead of filling the whole box.
            rect.x += x;
            // The slot sits SlotHeight above the parcel's base line and keeps 22 pixels clear on
            // each side of the cell.
            Rect slot = new Rect(rect.x + 22f, top - SlotHeight, rect.width - 44f, 38f);
            Panel(new Rect(slot.x - 4f, slot.y - 4f, slot.width + 8f, slot.height + 8f),
                color == Cell ? SignWood : color, true);
            Panel(slot, new Color(SignPaper.r, SignPaper.g, SignPaper.b, 0.98f), false);
            if (_choiceParcelText == null) _choiceParcelText = new GUIStyle(_resultTitle) {
                fontSize = 30,
                alignment = TextAnchor.MiddleCenter,
                wordWrap = true,
            };
            _choiceParcelText.normal.textColor = SignInk;
            Rect inner = new Rect(slot.x + 6f, slot.y + 1f, slot.width - 12f, slot.height - 2f);
            UiText.Label(inner, label, FitStyle(_choiceParcelText, label, inner));
            return true;
        }

        private Rect DrawCrate(Rect bin, Color highlight, int index)
        {
            // The bin art cycles through ChoiceBins by index, so a fifth option with four bins
            // reuses the first one.
            Texture2D crate = _choiceDressed ? MiniArt.Get(ChoiceArt, ChoiceBins[index % ChoiceBins.Length]) : null;
            if (crate == null) return DrawCratePlain(bin, highlight);

            // The highlighted bin bobs between 4 and 8 pixels up.
            float pop = highlight == Sun ? 6f + 2f * Mathf.Sin(Time.unscaledTime * 6f) : 0f;
            Rect r = new Rect(bin.x - 4f, bin.y - OptionChipSize - pop, bin.width + 8f, bin.height + 40f);
            // Same hesitation on the bin: a small squash, a little wobble that
            // dies away, and a wrong bin shakes once.
            if (highlight == Done || highlight == Wrong)
            {
                float t = Time.unscaledTime - _choiceStepAt;
                float k = 0.1f * Wobble(t, 5f, 5f);
                // Squash keeps the area about even: the width grows by k while the height shrinks
                // by k, and the rect stays centred and sits on its base.
                r = new Rect(r.x - r.width * k / 2f
                        + (highlight == Wrong ? Shake(t, 5f, 0.4f) : 0f),
                    r.y + r.height * k, r.width * (1f + k), r.height * (1f - k));
                // Once is keyed by the step's start time, so the sparkles fire once per reveal and
                // not on every repaint.
                if (highlight == Done && Once("choice.bin", _choiceStepAt))
                    Burst(Bits.Sparkles, new Vector2(r.center.x, r.y + 20f), 12, 18f, Sun, 1f);
            }
            // A halo behind the bin in the highlight colour.
            if (highlight != Cell)
            {
                Panel(new Rect(r.x - 6f, r.y + 4f, r.width + 12f, r.height + 2f),
                    new Color(highlight.r, highlight.g, highlight.b, 0.85f), true);
            }
            ArtSliceSource(r, crate, new Rect(0f, 0f, crate.width, crate.height),
                44f, 40f, 44f, OptionChipSize, r.height / crate.height);
            // The returned rect is the bin's inner face, where the caller places the option's
            // content, not the whole drawn bin.
            return new Rect(r.x + r.width * 0.12f, r.y + r.height * 0.4f,
                r.width * 0.76f, r.height * 0.45f);
        }
        private void FallingCard(Rect rect, Color rim)
        {
            Texture2D card = _choiceDressed ? MiniArt.Get(ChoiceArt, "card") : null;
            if (card == null) { FallingCardPlain(rect, rim); return; }
            Panel(new Rect(rect.x - 14f, rect.y - 12f, rect.width + 28f, rect.height + 24f),
                new Color(rim.r, rim.g, rim.b, 0.7f), true);
            CardPicture(new Rect(rect.x + 8f, rect.y + 6f, rect.width - 16f, rect.height - 12f), card, 0.4f);
            DrawBits();
        }
        private void DrawWoodTile(Rect tile, bool lit)
        {
            Texture2D panel = _choiceDressed ? MiniArt.Get(ChoiceArt, "tile") : null;
            if (panel == null) { DrawWoodTilePlain(tile, lit); return; }
            // Same bleed as the greybox wood panels, so the textured cells sit
            // in the same line as the flat ones on either side of them.
            Rect r = new Rect(tile.x - 3f, tile.y - 3f - (lit ? 4f : 0f),
                tile.width + 6f, tile.height + 6f);
            if (lit)
            {
                Panel(new Rect(r.x - 5f, r.y - 5f, r.width + 10f, r.height + 10f),
                    new Color(Sun.r, Sun.g, Sun.b, 0.9f), true);
            }
            ArtSprite(r, panel, lit ? new Color(1f, 0.96f, 0.75f) : Color.white);
        }
        private void DrawGates(Rect body, float top, ChoiceGame game, Question question, bool answered)
        {
            Texture2D gate = _choiceDressed ? MiniArt.Get(ChoiceArt, "gate") : null;
            Texture2D runner = _choiceDressed ? MiniArt.Get(ChoiceArt, "runner") : null;
            // These are declared before the local function Fits, which reads them. They are
            // assigned before Fits is first called.
            bool numbers;
            GUIStyle style;
            bool raised;
            // Both the gate and the runner art are needed. Without either one, the whole scene
            // falls back to the flat version.
            if (gate == null || runner == null) { DrawGatesPlain(body, top, game, question, answered); return; }
            if (_gateText == null) _gateText = new GUIStyle(_body)
                {
                    alignment = TextAnchor.MiddleCenter, wordWrap = true, fontStyle = FontStyle.Bold
                };
            int count = question.OptionCount;
            bool run = game.Current == ChoiceGame.Step.Asking;
            float now = Time.unscaledTime;
            // A sound for each new step, so the step reads as an event rather
            // than a still frame.
            if (game.Current != _gatesStep)
            {
                // Marks when the answer landed, which drives every reveal and result animation
                // below through "shown".
                if (answered) _gatesAnsweredAt = now;
                _gatesStep = game.Current;
                if (game.Current == ChoiceGame.Step.Right) ArtSound.Play("fx.burst", 0.6f, 1f, 0.06f);
                else if (game.Current == ChoiceGame.Step.Wrong)
                    ArtSound.Play("fx.thud", 0.7f, 1f, 0.06f);
            }
            if (question.Picture != null)
            {
                // The picture is the question, so it gets its own frame above
                // the road rather than sitting in a corner of it.
                float panelWidth = Mathf.Min(body.width - 40f, 900f);
                Rect panel = new Rect(body.center.x - panelWidth / 2f, top,
                    panelWidth, _upright ? 170f : 120f);
                Panel(new Rect(panel.x - 6f, panel.y - 6f, panel.width + 12f, panel.height + 12f),
                    SignWood, true);
                Panel(panel, new Color(SignPaper.r, SignPaper.g, SignPaper.b, 0.97f), false);
                DrawPicture(new Rect(panel.x + 10f, panel.y + 8f,
                    panel.width - 20f, panel.height - 16f), question.Picture);
                // Everything drawn after this starts under the picture frame.
                top = panel.yMax + 12f;
            }
            // Go out past the body's own edges: it is backdrop. One 16:9
            // rectangle is drawn and the lanes share it.
            Rect road = new Rect(body.x - 14f, body.y - 10f,
                body.width + 28f, body.height + 18f);
            // Cover fit: the larger scale wins, so the 16:9 art fills the road and overflows on
            // one axis. For a 1600x600 road, the scale is max(100, 66.7) = 100, giving a 1600x900
            // picture that overflows 150 above and below.
            float scale = Mathf.Max(road.width / 16f, road.height / 9f);
            Rect drawn = new Rect(road.center.x - 8f * scale, road.center.y - 4.5f * scale,
                16f * scale, 9f * scale);
            // Where the road leaves the road art is the same point for every lane.
            Vector2 vanish = new Vector2(drawn.x + drawn.width * 0.5f, drawn.y + drawn.height * 0.39f);
            // The lanes never start above the horizon, however little the picture above takes up.
            float roadTop = Mathf.Max(top, vanish.y + drawn.height * 0.04f);
            Rect area = new Rect(body.x + 10f, roadTop,
                body.width - 20f, Mathf.Max(160f, body.yMax - roadTop));
            float gridWidth = Mathf.Min(area.width, 1100f);
            // How much of the road's width the lane grid keeps, measured at the
            // runner's line.
            float share = Mathf.Min(1f, gridWidth / Mathf.Max(1f, RoadWidth(YAt(0.9f))));
            // The width grows linearly below the vanishing point and is zero at or above it. At
            // 0.39 of the art's height below it, the road is the full art width.
            float RoadWidth(float ayf) => Mathf.Max(0f, drawn.width * (ayf - vanish.y) / (drawn.height * 0.39f));
            float YAt(float depth) => area.y + depth * area.height;
            float WidthAt(float depth) => share * RoadWidth(YAt(depth));
            // The lanes are centred cells across the width. With 3 lanes the centres sit at -1/3,
            // 0 and +1/3 of the width from the vanishing point.
            float LaneX(int lane, float depth) => vanish.x + ((lane + 0.5f) / count - 0.5f) * WidthAt(depth);
            bool Fits(Vector2 size)
            {
                // Fits shrinks style.fontSize in place until every option fits, so all signs end
                // up with the smallest size any one of them needs. It never goes below 11, and any
                // result under 18 counts as not fitting.
                Rect check = new Rect(0f, 0f, size.x - 8f, size.y - 4f);
                if (numbers)
                    // The chip is drawn beside the sign, on top of the
                    // road, where it cannot bump the word.
                    check.width = Mathf.Max(10f, check.width - Mathf.Min(OptionChipSize, check.height - 4f) - 6f);
                for (int j = 0; j < count; j++)
                {
                    GUIContent content = new GUIContent(ResolveOption(question.Options[j]));
                    while (style.fontSize > 11 && (style.CalcHeight(content, check.width) > check.height
                               || LongestWord(style, content.text) > check.width)) style.fontSize -= 1;
                }
                return style.fontSize >= 18;
            }
            // The lane dashes stream toward the camera once the runner is
            // moving, so speed reads as the ground itself passing by - the
            // sprite alone animates while standing still.
            if (run)
                _gatesTravel += Time.unscaledDeltaTime * (game.Run < 1d ? 1.4f + 1.6f * (float)game.Run : 0.5f);
            // The road below the horizon is cut into 60 strips, and each strip is drawn or skipped
            // on its own.
            int dashes = 60;
            float gapTop = vanish.y + drawn.height * 0.02f;
            for (int i = 0; i < dashes; i++)
            {
                float taken = Mathf.Lerp(gapTop, body.yMax, i / (float)dashes);
                float gapTo = Mathf.Lerp(gapTop, body.yMax, (i + 1) / (float)dashes);
                float mid = (taken + gapTo) / 2f;
                // Depth is the inverse of the distance below the horizon, so the dash pattern
                // bunches up toward the horizon the way a real road does.
                float midDepth = drawn.height * 0.39f / Mathf.Max(1f, mid - vanish.y);
                float midRoad = share * RoadWidth(mid);
                float thickness = Mathf.Max(1.5f, midRoad * 0.008f);
                // Alternate bands of depth are lit. Adding the travel value scrolls the bands
                // toward the camera.
                bool host = Mathf.Repeat(midDepth * 3f + _gatesTravel, 1f) < 0.5f;
                for (int x = 0; x <= count; x++)
                {
                    bool outside = x == 0 || x == count;
                    // Once the grid spans nearly the whole road, the edge lines are left out.
                    if (outside && share > 0.97f) continue;  // the edge line is the one drawn
                    if (!outside && !host) continue;
                    Bar(new Rect(vanish.x + (x / (float)count - 0.5f) * midRoad - thickness / 2f,
                            taken, thickness, gapTo - taken + 1f),
                        new Color(1f, 1f, 1f, outside ? 0.5f : 0.85f));
                }
            }
            // The signs come down the road as the run goes on.
            float progress = run ? (float)game.Run : 1f;
            // Eased travel: progress 0 puts the signs at depth 0.4 and progress 1 at 0.7. At
            // progress 0.5 the blend is 0.1 + 0.3 = 0.4, which gives a depth of 0.52.
            float depth = Mathf.Lerp(0.4f, 0.7f, progress * progress * 0.4f + progress * 0.6f);
            float caption = YAt(depth);
            // Every sign is the same size, a little wider than its lane, and
            // is cut down to fit between the top and the caption.
            float option = WidthAt(depth) / count;
            // Each sign is a quarter wider than its lane, and its height follows the gate art's
            // aspect ratio.
            float slot = option / 0.8f;
            float slotHeight = slot * ((float)gate.height / gate.width);
            float room = caption - top - 6f;
            // When the sign is too tall for the space above the caption, the height is capped
            // (never below 20) and the width is recomputed to keep the aspect ratio.
            if (slotHeight * 0.97f > room)
            {
                slotHeight = Mathf.Max(20f, room / 0.97f);
                slot = slotHeight * gate.width / gate.height;
            }
            // How wide the road is at the signs, next to the grid's width.
            float roadScale = Mathf.Clamp01(WidthAt(depth) / gridWidth);
            // Number chips are shown only for keyboard and mouse play with no live touch controls.
            numbers = _input != null && _input.UsesKeyboardMouse && !TouchControls.Live;
            float shown = now - _gatesAnsweredAt;
            // Picture and word signs are the same size: the word is the
            // size the lane allows with room to breathe, not a smaller size
            // jammed into it. Too small for every lane becomes taller signs.
            Vector2 size = new Vector2(slot * 0.5f, slotHeight * 0.25f);
            style = new GUIStyle(_gateText)
            {
                fontSize = Big(Mathf.RoundToInt(Mathf.Lerp(24f, 32f, roadScale)), 1.2f)
            };
            raised = false;
            // Picture options never take the raised card; only words can outgrow the small card.
            if (question.OptionPictures == null && !Fits(size))
            {
                raised = true;
                size = new Vector2(slot * 0.72f, Mathf.Lerp(_upright ? 96f : 70f, _upright ? 130f : 96f, roadScale));
                // The font size is reset because the first Fits call already shrank it.
                style.fontSize = Big(Mathf.RoundToInt(Mathf.Lerp(24f, 32f, roadScale)), 1.2f);
                // The result is not checked here: the raised size is kept even if the text still
                // comes out small.
                Fits(size);
            }
            for (int i = 0; i < count; i++)
            {
                // Every sign is the same size and sits on its lane the whole
                // time - only the art's colour changes.
                float cx = LaneX(i, depth);
                bool selected = run && i == game.Selected;
                Color tint = OptionColor(i, game, question, selected, answered);
                Rect sign = new Rect(cx - slot / 2f, caption - slotHeight * 0.97f,
                    slot, slotHeight);
                Rect card = new Rect(sign.x + slot * 0.27f, sign.y + slotHeight * 0.16f,
                    slot * 0.5f, slotHeight * 0.25f);
                if (tint != Cell)
                {
                    float halo = tint == Sun ? 0.55f + 0.2f * Mathf.Sin(now * 6f) : 0.8f;
                    Panel(new Rect(card.x - 14f, card.y - 12f, card.width + 28f, card.height + 24f),
                        new Color(tint.r, tint.g, tint.b, halo), true);
                }
                ArtSprite(sign, gate, tint == Done ? new Color(0.8f, 1f, 0.8f)
                    : tint == Wrong ? new Color(1f, 0.75f, 0.72f) : Color.white);
                Rect label = new Rect(card.center.x - size.x / 2f + 4f, card.center.y - size.y / 2f + 2f,
                    size.x - 8f, size.y - 4f);
                if (raised)
                {
                    Rect grown = new Rect(card.center.x - size.x / 2f, card.center.y - size.y / 2f,
                        size.x, size.y);
                    Panel(new Rect(grown.x - 4f, grown.y - 4f, grown.width + 8f, grown.height + 8f),
                        tint == Cell ? SignWood : tint, true);
                    Panel(grown, new Color(SignPaper.r, SignPaper.g, SignPaper.b, 0.98f), false);
                }
                if (numbers) label = NumberBeside(label, i);
                if (question.OptionPictures != null) DrawPicture(label, question.OptionPictures[i]);
                else
                {
                    style.normal.textColor = SignInk;
                    UiText.Label(label, ResolveOption(question.Options[i]), style);
                }
                // Aimed in screen space, over the art, off the text.
                Tap(new Rect(vanish.x + (i / (float)count - 0.5f) * gridWidth, area.y,
                    gridWidth / count, area.height), new TapAction { Option = i + 1 });
                // The index is clamped, so if there are more options than stored rects, the later
                // signs overwrite the last slot.
                _gateSigns[Mathf.Min(i, _gateSigns.Length - 1)] = new Rect(
                    sign.x + slot * 0.1f, sign.y, slot * 0.8f, slotHeight);
                if (answered && i == question.Answer && game.Current == ChoiceGame.Step.Right
                    && shown < 0.9f)
                {
                    GateStars(new Vector2(cx, card.center.y), shown, Mathf.Max(0.5f, roadScale));
                }
                if (answered && i == question.Answer && game.Current == ChoiceGame.Step.Right
                    && Once("gates.confetti", _gatesAnsweredAt))
                {
                    Burst(Bits.Confetti, new Vector2(cx, sign.y + slotHeight * 0.2f),
                        34, 16f * Mathf.Max(0.6f, roadScale), Sun, 1.3f);
                }
            }
            // The signs sit on the road themselves, and a tap on a sign
            // means that sign.
            for (int i = 0; i < Mathf.Min(count, _gateSigns.Length); i++)
                Tap(_gateSigns[i], new TapAction { Option = i + 1 });
            // Taps are registered first on the lane columns and then on the sign rects.
            int lanes = count;
            // At the runner's line the runner is in the chosen lane, and it
            // follows that lane sideways on the way there.
            int chose = answered && game.Chosen >= 0 ? game.Chosen : game.Selected;
            float want = LaneX(Mathf.Clamp(chose, 0, lanes - 1), 0.9f);
            // The runner snaps into place on its first frame (NaN) and on arrival. Otherwise it
            // glides.
            if (float.IsNaN(_gatesRunnerX) || game.Current == ChoiceGame.Step.Asking)
                _gatesRunnerX = want;
            // Frame-rate independent smoothing: at 60 fps each frame closes about 23% of the gap
            // (1 - e^-0.267).
            _gatesRunnerX = Mathf.Lerp(_gatesRunnerX, want, 1f - Mathf.Exp(-16f * Time.unscaledDeltaTime));
            int lane = Mathf.Clamp(game.Selected, 0, lanes - 1);
            // Only on Repaint, because IMGUI runs this method for several events per frame and the
            // swish would otherwise play more than once. A lane of -1 means there has been no lane
            // yet, so the first pick is silent.
            if (run && Event.current.type == EventType.Repaint && lane != _gatesLane)
            {
                if (_gatesLane >= 0) ArtSound.Play("fx.swish", 0.45f, 1.2f, 0.06f);
                _gatesLane = lane;
                _gatesLaneAt = now;
            }
            // The result's shove: a quick sideways shudder, dying away.
            float shove = answered && game.Current == ChoiceGame.Step.Wrong && shown < 0.6f
                ? Mathf.Sin(shown * 40f) * 10f * (0.6f - shown) : 0f;
            // The figure scales down once the area is shorter than 420 pixels and never scales
            // above full size.
            float figure = Mathf.Min(1f, area.height / 420f);
            float runnerHeight = 165f * figure;
            // The sprite runs while the game is on, with a bounce for the step.
            Texture2D active = run ? ArtFrame(ChoiceArt, "runner_run", now, 12f, true) : null;
            Texture2D image = active != null ? active : runner;
            float runnerWidth = runnerHeight * image.width / image.height;
            Vector2 foot = new Vector2(_gatesRunnerX + shove, YAt(0.9f));
            // The animated run frames carry their own motion, so the extra bounce is smaller with
            // them (3 instead of 8).
            float hopping = run ? Mathf.Abs(Mathf.Sin(now * 12f)) * (active != null ? 3f : 8f) * figure : 0f;
            if (answered && game.Current == ChoiceGame.Step.Right)
                hopping = Mathf.Abs(Mathf.Sin(shown * 9f)) * 30f * figure * Mathf.Exp(-shown * 2f);
            if (answered && game.Current == ChoiceGame.Step.Wrong
                && Once("gates.bump", _gatesAnsweredAt))
                Burst(Bits.Dust, foot, 10, 26f * figure, new Color(0.85f, 0.75f, 0.6f, 0.8f), 1.2f);
            // The shadow sits at the feet.
            Dot(new Rect(foot.x - runnerWidth * 0.4f, foot.y - 8f * figure, runnerWidth * 0.8f, 16f * figure),
                new Color(0f, 0f, 0f, 0.25f));
            // Dust coming off the heels while it races, switching sides.
            Texture2D puff = MiniArt.Get(ChoiceArt, "dust");
            if (run && puff != null)
            {
                float w = runnerWidth * 0.9f;
                float ph = w * puff.height / puff.width;
                bool back = Mathf.Repeat(now * 4f, 2f) < 1f;
                Rect pr = new Rect(back ? foot.x - runnerWidth * 0.3f - w : foot.x + runnerWidth * 0.3f,
                    foot.y - ph * 0.9f, w, ph);
                // GUI.color is global IMGUI state, so it is put back right after the dust is
                // drawn.
                Color was = GUI.color;
                GUI.color = new Color(was.r, was.g, was.b,
                    was.a * (0.5f + 0.4f * Mathf.Abs(Mathf.Sin(now * 12f))));
                if (back) ArtSprite(pr, puff, Color.white); else ArtMirrored(pr, puff);
                GUI.color = was;
            }
            // Lean into a lane change, measured against where the runner
            // actually is.
            float sway = Mathf.Clamp((want - _gatesRunnerX) * 0.15f, -14f, 14f);
            float wobble = run
                ? (active != null ? 0f : Mathf.Sin(now * 12f) * 4f) + sway
                : shove * 0.8f;
            Rect pair = new Rect(foot.x - runnerWidth / 2f, foot.y - runnerHeight - hopping,
                runnerWidth, runnerHeight);
            // A lane change and an answer each give a dying wobble, turned the
            // other way on the result.
            float wanted = 0.1f * Wobble(now - _gatesLaneAt, 6f, 7f)
                + (answered ? 0.15f * Wobble(shown, 5f, 4f) : 0f);
            ArtStretch(pair, image, new Vector2(pair.center.x, pair.yMax),
                game.Current == ChoiceGame.Step.Wrong ? -wanted : wanted, wobble, Color.white);
            if (answered && game.Current == ChoiceGame.Step.Right)
            {
                StarBurst(new Vector2(foot.x, foot.y - runnerHeight * 0.6f),
                    runnerHeight * 0.8f, shown, 1f, Sun);
            }
            DrawBits();
            if (run)
            {
                string key = KeyText("input.use");
                float chipWidth = _chip.CalcSize(new GUIContent(key)).x + 24f;
                // The key chip moves to the runner's left when it would run past the body's right
                // edge less 6.
                float chipX = _gatesRunnerX + runnerWidth * 0.5f + 8f + chipWidth > body.xMax - 6f
                    ? _gatesRunnerX - runnerWidth * 0.5f - 8f - chipWidth
                    : _gatesRunnerX + runnerWidth * 0.5f + 8f;
                Rect chip = new Rect(chipX, foot.y - runnerHeight * 0.6f, chipWidth,
                    PictureNameHeight);
                Panel(chip, Chip, false);
                UiText.Label(chip, key, _chip);
            }
        }
    }
}
