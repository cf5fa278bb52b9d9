using System;
using DralaRia.Content;
using DralaRia.Game.Controls;
using DralaRia.MiniGames;
using DralaRia.MiniGames.Games;
using DralaRia.MiniGames.Painting;
using DralaRia.MiniGames.Pantry;
using UnityEngine;

namespace DralaRia.Game.UI
{
    /// <summary>The mini-game screens: the painting easel, the pairs board and the pantry jars.
    /// They share the finished-round card and the per-round progress tally.</summary>
    public sealed partial class GreyboxHud
    {
        void DrawPaint(Rect body, DralaRia.MiniGames.Painting.PaintGame game, ActivityController activity)
        {
            // The painting round gets its stage rather than a coloured box with buttons on
            // it. Without the art it falls back to the plain view.
            if (MiniArt.Get(PaintArt, "easel") == null || MiniArt.Get(PaintArt, "pot_red") == null
                || !MiniBackdrop(body, PaintArt, "background"))
            {
                DrawPaintPlain(body, game, activity);
                return;
            }

            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);

            // Nothing below is drawn without a round and an order, or during the intro and the
            // result; the status and progress tally above are still drawn.
            PaintRound round = game.Round;
            PaintOrder order = game.Order;
            if (round == null || order == null
                || game.Current == DralaRia.MiniGames.Painting.PaintGame.Step.Waiting
                || game.Current == DralaRia.MiniGames.Painting.PaintGame.Step.Done)
            {
                return;
            }

            float now = Time.unscaledTime;
            // A step change is seen only once, so its sound plays once and _paintStepAt marks when
            // the new step began for the star burst and otter timing.
            if (game.Current != _paintStep)
            {
                if (game.Current == DralaRia.MiniGames.Painting.PaintGame.Step.Right) ArtSound.Play("fx.collect", 1f, 1f);
                else if (game.Current == DralaRia.MiniGames.Painting.PaintGame.Step.Wrong) ArtSound.Play("fx.thud");
                _paintStep = game.Current;
                _paintStepAt = now;
            }
            bool painting = game.Current == DralaRia.MiniGames.Painting.PaintGame.Step.Brushing;
            bool failed = game.Current == DralaRia.MiniGames.Painting.PaintGame.Step.Wrong;
            bool celebrate = game.Current == DralaRia.MiniGames.Painting.PaintGame.Step.Right;

            // A part only counts as painted when the next one arrives — but the player has to
            // SEE that it has taken, or nothing they did would have happened. Stepping back
            // resets the count, so it is not mistaken for a new part.
            int painted = game.Painted.Count;
            // A negative _paintSeen means nothing has been seen yet; a drop in the count means a
            // step back, so the baseline is reset instead of firing a splash.
            if (_paintSeen < 0 || painted < _paintSeen) _paintSeen = painted;
            // Only a rise over the last seen count starts a splash, so a part that was already
            // painted never splashes again on a later frame.
            if (painted > _paintSeen)
            {
                _paintSplashAt = now;
                ArtSound.Play("fx.plop", 0.8f, UnityEngine.Random.Range(0.95f, 1.1f));
                ArtSound.Play("fx.swish", 0.5f, 0.9f);
            }
            // Kept in step every frame, so the next rise is measured from this count.
            _paintSeen = painted;

            // ---- The order, up top ---------------------------------------------
            // The words say what the game is asking: warm paints, cool paints, two paints
            // mixed, or the opposite of a paint. A mix shows its two pots beside the sign,
            // an opposite its one; a finished or failed round shows none.
            int kind = failed || celebrate
                ? 0
                : order.Kind == PaintOrder.Sort.Mix ? 2
                : order.Kind == PaintOrder.Sort.Opposite ? 1
                : 0;
            float swatch = _upright ? 130f : 84f;
            float potW = Mathf.Min(70f, swatch - 10f);
            // Room beside the sign for the pots: one slot per pot (pot width plus an 8 gap), 30
            // more for the plus sign when two are shown, and 16 of padding. With swatch 84, potW
            // is 70, so a mix needs 2 * 78 + 30 + 16 = 202.
            float pairW = kind == 0 ? 0f : kind * (potW + 8f) + (kind == 2 ? 30f : 0f) + 16f;
            // The sign takes what is left after the pot box and a 60 margin, capped at 1100; sign
            // and pot box are centred together on the next line.
            float orderW = Mathf.Min(1100f, body.width - 60f - pairW);
            Rect orderRect = new Rect(body.center.x - (orderW + pairW) / 2f, body.y + 70f, orderW, swatch);
            string orderWords;
            // A negative Mistake means no wrong pot was picked, so a failed round with no mistake
            // ran out of time.
            if (failed) orderWords = game.Mistake < 0 ? _text.Get("minigame.time_up") : Resolve(order.WhyKey, order.WhyArgs);
            else if (celebrate) orderWords = _text.Get("paint.done");
            else orderWords = _text.Get(order.Kind == PaintOrder.Sort.Warm
                ? "paint.order.warm" : order.Kind == PaintOrder.Sort.Cool
                ? "paint.order.cool" : order.Kind == PaintOrder.Sort.Mix
                ? "paint.order.mix" : "paint.order.opposite");
            WoodSign(orderRect, orderWords, 30);
            if (kind > 0)
            {
                Rect pair = new Rect(orderRect.xMax + 8f, orderRect.y, pairW - 8f, orderRect.height);
                Panel(pair, new Color(SignPaper.r, SignPaper.g, SignPaper.b, 0.92f), true);
                float px = pair.x + 8f, py = pair.center.y - potW / 2f;
                // The pot sprites have a 139:160 width-to-height ratio, so the width follows from
                // the height.
                PaintPot(new Rect(px, py, potW * 139f / 160f, potW), order.A, Color.white);
                if (kind == 2)
                {
                    OutlinedLabel(new Rect(px + potW, py, 30f, potW), "+", 34, Color.white);
                    PaintPot(new Rect(px + potW + 30f, py, potW * 139f / 160f, potW), order.B, Color.white);
                }
            }

            float top = orderRect.yMax + 12f;

            // ---- How much time is left, if there is a clock ----------------------
            if (game.TimeLimit > 0)
            {
                // TimeLeft over TimeLimit gives the fraction left, 0 to 1; the bar turns red below
                // 0.3 and never draws narrower than 12 so a last moment stays visible.
                float left = (float)(game.TimeLeft / game.TimeLimit);
                Rect clock = new Rect(orderRect.x + 60f, top, orderRect.width - 120f, 12f);
                Panel(new Rect(clock.x - 3f, clock.y - 3f, clock.width + 6f, clock.height + 6f),
                    new Color(0.2f, 0.12f, 0.08f, 0.6f), false);
                if (left > 0f) Panel(new Rect(clock.x, clock.y, Mathf.Max(12f, clock.width * left), clock.height),
                    left < 0.3f ? Wrong : Sun, false);
                top += 20f;
            }

            // ---- The pots ---------------------------------------------------------
            // On a phone standing upright a long row of pots gets too narrow, so the row
            // goes to two ranks. Landscape keeps the single row: there the pots fit, and
            // two ranks would only shorten the canvas.
            int potCount = round.Palette.Length;
            // Upright with more than four pots splits them in two rows, rounding up, so 7 pots
            // make rows of 4 and 3.
            int perRow = _upright && potCount > 4 ? (potCount + 1) / 2 : potCount;
            // Ceiling division; with perRow equal to potCount this is always 1.
            int rows = (potCount + perRow - 1) / perRow;
            // Each pot gets its share of the width less a 14 gap, capped at 110.
            float potSize = Mathf.Min(110f, (body.width - 40f) / perRow - 14f);
            float potRows = rows * (potSize + 16f) + 8f;

            Rect canvasBox = new Rect(body.x + 20f, top, body.width - 40f,
                Mathf.Max(160f, body.yMax - top - potRows - 6f));
            // One unit is the scale of the 160 by 100 scene space; the box is kept 130 units high
            // so 30 units stay above the canvas for the easel top and marker.
            float unit = Mathf.Min(canvasBox.width * 0.8f / 160f, canvasBox.height / 130f);
            Rect canvas = new Rect(canvasBox.center.x - unit * 80f, canvasBox.y + unit * 30f,
                unit * 160f, unit * 100f);

            // ---- The scene: an easel with a canvas on it ------------------------
            Texture2D board = MiniArt.Get(PaintArt, "easel");
            // The canvas sits 7% in from the easel sprite's left and 14% down from its top, and
            // fills 87% of its width and 47% of its height; these divisions grow the canvas back
            // out to the whole easel.
            Rect easel = new Rect(canvas.x - canvas.width * 0.07f / 0.87f,
                canvas.y - canvas.height * 0.14f / 0.47f, canvas.width / 0.87f, canvas.height / 0.47f);
            // The sprite is drawn inside a group at body, so its rect is shifted to body-relative
            // coordinates.
            GUI.BeginGroup(body);
            ArtSprite(new Rect(easel.x - body.x, easel.y - body.y, easel.width, easel.height), board, Color.white);
            GUI.EndGroup();

            // A ring around the canvas: red when the round failed, green when it came out.
            Panel(new Rect(canvas.x - 4f, canvas.y - 4f, canvas.width + 8f, canvas.height + 8f),
                failed ? Wrong : celebrate ? Done : new Color(0.55f, 0.38f, 0.22f), false);
            Bar(canvas, PaintPaper);

            GUI.BeginGroup(canvas);

            // The scene index is clamped, so an out-of-range scene draws the first or last picture
            // instead of throwing.
            float[][][] scene = PaintScenes[Mathf.Clamp(round.Scene, 0, PaintScenes.Length - 1)];

            // The centre of a part's first shape, in screen coordinates — where the sparkle,
            // the marker, the splash and the brush all go.
            Vector2 PartCentre(int part)
            {
                // A shape is {?, x, y, w, h} in scene units, judging by how indices 1 to 4 are
                // used; the centre is x plus half w, y plus half h.
                float[] first = scene[Mathf.Clamp(part, 0, scene.Length - 1)][0];
                return new Vector2(canvas.x + (first[1] + first[3] / 2f) * unit,
                    canvas.y + (first[2] + first[4] / 2f) * unit);
            }

            // The soft sine the next-to-paint part glows with — shared by the fill that
            // breathes and the outline around it.
            float glow = 0.5f + 0.5f * Mathf.Sin(now * 6f);

            // Each part is drawn as its outline and then its fill; the part up next glows and
            // wears a thicker orange outline.
            for (int part = 0; part < scene.Length; part++)
            {
                // Parts past round.Parts are not part of this round; they stay grey and only take
                // their finished colour in the celebration.
                bool shown = part < round.Parts;
                bool filled = shown && part < painted;
                bool current = shown && part == painted && painting;
                Color colour = Color.Lerp(PaintPaper,
                    new Color(0.8f, 0.8f, 0.78f), 0.25f + 0.12f * part);
                if (filled)
                {
                    Color p = PaintColor(round.Palette[game.Painted[part]]);
                    // The newest painted part fades in by BrushProgress, so its colour arrives
                    // with the brush rather than at once.
                    colour = part == painted - 1 ? Color.Lerp(colour, p, (float)game.BrushProgress) : p;
                }
                else if (current) colour = Color.Lerp(new Color(1f, 0.93f, 0.55f), new Color(1f, 0.62f, 0.12f), glow);
                else if (celebrate && !shown) colour = PaintColor(PaintFinish[Mathf.Clamp(round.Scene, 0, PaintFinish.Length - 1)][part]);
                else if (failed && shown && part == painted) colour = new Color(1f, 0.85f, 0.85f);

                Color outline = current ? new Color(0.95f, 0.42f, 0.08f)
                    : failed && shown && part == painted ? Wrong : new Color(0.25f, 0.27f, 0.36f);
                // The outline is the same shapes drawn again, grown by this amount before the fill
                // covers them; the current part's outline pulses between 3.4 and 5.4 units.
                float wobble = (current ? 3.4f + 2f * glow : 0.9f) * unit;
                foreach (float[] shape in scene[part])
                    PaintShape(shape, unit, wobble, outline);
                foreach (float[] shape in scene[part])
                    PaintShape(shape, unit, 0f, colour);
            }
            GUI.EndGroup();

            // Sparkles and a marker over what is to be painted next.
            if (painting && painted < round.Parts)
            {
                Vector2 hot = PartCentre(painted);
                float[] anchor = scene[Mathf.Clamp(painted, 0, scene.Length - 1)][0];
                float near = Mathf.Max(anchor[3], anchor[4]) * unit * 0.5f;

                // A ring closing in on the part, so a child who pauses has a reason to look at it.
                float orbit = Mathf.Repeat(now * 1.2f, 1f);
                // The closing ring is skipped for parts already wider than 30% of the canvas,
                // where it would cover most of the picture.
                if (near < Mathf.Min(canvas.width, canvas.height) * 0.3f)
                {
                    float inner = Mathf.Lerp(near * 1.8f, near * 0.95f, orbit);
                    float s = Mathf.Max(3f, unit * 2f);
                    float age = 0.85f * (1f - orbit * 0.6f);
                    Color sparkle = new Color(1f, 0.55f, 0.1f, age);
                    // The ring is clipped to the canvas on every side, so a part at the edge never
                    // draws sparkle outside it.
                    Rect ring = new Rect(Mathf.Max(canvas.x, hot.x - inner), Mathf.Max(canvas.y, hot.y - inner), 0, 0);
                    ring.xMax = Mathf.Min(canvas.xMax, hot.x + inner);
                    ring.yMax = Mathf.Min(canvas.yMax, hot.y + inner);
                    Bar(new Rect(ring.x, ring.y, ring.width, s), sparkle);
                    Bar(new Rect(ring.x, ring.yMax - s, ring.width, s), sparkle);
                    Bar(new Rect(ring.x, ring.y, s, ring.height), sparkle);
                    Bar(new Rect(ring.xMax - s, ring.y, s, ring.height), sparkle);
                }

                // And a marker bobbing over it, because a marker that stands still reads as a sticker.
                float bubble = Mathf.Max(CardDot, unit * 9f);
                float rise = Mathf.Abs(Mathf.Sin(now * 5f)) * bubble * 0.5f;
                // The marker sits above the part but never higher than the canvas top, then bobs
                // upward by up to half its size.
                float topEdge = Mathf.Max(canvas.y + 4f + bubble * 0.5f, hot.y - near - bubble * 1.6f) - rise;
                Dot(new Rect(hot.x - bubble / 2f, topEdge, bubble, bubble), new Color(1f, 0.55f, 0.1f));
                Dot(new Rect(hot.x - bubble * 0.3f, topEdge + bubble * 0.2f, bubble * 0.6f, bubble * 0.6f),
                    Color.white);
            }

            // ---- The splash a part makes when it lands, and the part standing in it ----
            float splash = now - _paintSplashAt;
            // Once keys the burst to this splash's time, so it fires a single time per splash even
            // though the method runs every frame.
            if (painted > 0 && game.BrushProgress >= 0.95 && splash < 2f && Once("paint.splat", _paintSplashAt))
            {
                Color just = PaintColor(round.Palette[game.Painted[painted - 1]]);
                ArtSound.Play("fx.splash", 0.45f, 1.2f);
                Burst(Bits.Drops, PartCentre(painted - 1), 10, canvas.height * 0.05f, just, 0.8f);
            }

            // The splash sprite shows for 0.6 seconds, growing from 25% to 45% of the canvas
            // height and fading as one minus t squared.
            if (painted > 0 && splash < 0.6f)
            {
                Texture2D art = MiniArt.Get(PaintArt, "splash");
                Vector2 at = PartCentre(painted - 1);
                float t = splash / 0.6f;
                float size = canvas.height * (0.25f + 0.2f * Ease(t));
                // 214/256 is the splash sprite's height-to-width ratio.
                ArtSprite(new Rect(at.x - size / 2f, at.y - size * 0.42f, size, size * 214f / 256f), art,
                    new Color(1, 1, 1, 1f - t * t));
            }

            // The brush itself, leaning over its one job — a brush standing still next to a
            // picture being painted is not what painting looks like.
            Texture2D brush = MiniArt.Get(PaintArt, "brush");
            if (brush != null && (painting || game.BrushProgress < 1d) && !celebrate && !failed)
            {
                // After a part lands but before its brush stroke ends, the brush stays on that
                // part and sweeps; otherwise it hovers at the next part's top right corner.
                bool standing = painted > 0 && game.BrushProgress < 1d && !painting;
                Vector2 where = PartCentre(standing ? painted - 1 : painted);
                if (!standing)
                {
                    float[] first = scene[Mathf.Clamp(painted, 0, scene.Length - 1)][0];
                    where = new Vector2(canvas.x + (first[1] + first[3]) * unit, canvas.y + first[2] * unit);
                }
                float size = Mathf.Clamp(canvas.height * 0.45f, 50f, 170f);
                float width = size * brush.width / brush.height;
                // Four half-turns of sine over the stroke give two back-and-forth sweeps of 5% of
                // the canvas width.
                float sweep = standing ? Mathf.Sin((float)game.BrushProgress * Mathf.PI * 4f) * canvas.width * 0.05f : 0f;
                float life = standing ? 0f : Mathf.Sin(now * 4f) * size * 0.05f;
                float lean = standing ? Mathf.Cos((float)game.BrushProgress * Mathf.PI * 4f) * 14f : Mathf.Sin(now * 2f) * 4f;
                Rect rect = new Rect(where.x + sweep - width * 0.08f, where.y + life - size * 0.92f, width, size);
                Vector2 pivot = new Vector2(rect.x + width * 0.08f, rect.yMax - size * 0.08f);
                ArtSquash(rect, brush, pivot, 1f,
                    standing ? 0.94f + 0.06f * Mathf.Abs(Mathf.Cos((float)game.BrushProgress * Mathf.PI * 4f)) : 1f,
                    lean, Color.white);
            }

            // A burst of stars when the picture is done.
            if (celebrate) StarBurst(canvas.center, canvas.width * 0.45f, now - _paintStepAt, 1.2f, Sun);

            // ---- An otter standing beside the easel, reacting ---------------------
            // In the retelling that is Pip, and what he does carries the telling while the
            // reader cannot yet: he jumps for joy at a finished picture, flinches at a failed
            // one, and sways as the parts go on. Drawn only where there is room beside the easel.
            Texture2D otter = MiniArt.Get(PaintArt, "otter");
            if (otter != null)
            {
                float otterH = Mathf.Min(canvas.height * 1.05f, 260f);
                float otterW = otterH * otter.width / otter.height;
                float room = canvasBox.xMax - easel.xMax;
                // The otter is drawn only if at least 80% of its width fits between the easel and
                // the box edge; the Min below may then push it slightly onto the easel.
                if (room > otterW * 0.8f)
                {
                    float start = now - _paintStepAt;
                    float breathe = celebrate ? Mathf.Abs(Mathf.Sin(start * 8f)) * otterH * 0.08f
                        : Mathf.Sin(now * 2f) * 2f;
                    // The flinch shakes fast and dies away over the first 0.8 seconds of a failed
                    // step.
                    float hurt = failed ? Mathf.Sin(now * 35f) * 5f * Mathf.Clamp01(1f - start / 0.8f) : 0f;
                    float lean2 = celebrate ? 0.1f * Mathf.Sin(start * 16f)
                        : failed ? -0.14f * Wobble(start, 6f, 5f)
                        : 0.07f * Wobble(now - _paintSplashAt, 5f, 6f) + Mathf.Sin(now * 2.3f) * 0.015f;
                    Rect pose = new Rect(Mathf.Min(easel.xMax + 6f, canvasBox.xMax - otterW) + hurt,
                        canvasBox.yMax - otterH - breathe, otterW, otterH);
                    ArtStretch(pose, otter, new Vector2(pose.center.x, pose.yMax), lean2, 0f, Color.white);
                }
            }

            // The cursor highlight only shows for non-touch input; with live touch controls the
            // player taps the pots directly.
            bool touchCursor = painting && !Controls.TouchControls.Live;

            // ---- The colours ---------------------------------------------------
            float labelSize = potSize * 139f / 160f;
            for (int i = 0; i < potCount; i++)
            {
                int row = i / perRow;
                // The last row may be short and is centred on its own count.
                int inRow = row == rows - 1 ? potCount - row * perRow : perRow;
                float start = body.center.x - inRow * (potSize + 14f) / 2f + 7f;
                Rect cell = new Rect(start + (i - row * perRow) * (potSize + 14f),
                    body.yMax - potRows + 6f + row * (potSize + 16f), potSize, potSize);

                // A tray the pot sits in rather than floats on — once the round has failed it
                // shows the right colours in green and the wrong pick in red; otherwise it
                // marks the cursor.
                bool chosen = order.Right.Contains(i);
                Rect tray = new Rect(cell.x - 6f, cell.y + cell.height * 0.6f, cell.width + 12f, cell.height * 0.5f);
                if (failed && chosen) Dot(tray, Done);
                else if (failed && i == game.Mistake) Dot(tray, Wrong);
                else if (touchCursor && i == game.Cursor) Dot(tray, Sun);
                else Dot(new Rect(cell.x + 4f, cell.y + cell.height * 0.82f, cell.width - 8f, cell.height * 0.22f),
                    new Color(0f, 0f, 0f, 0.25f));

                // The pot under the cursor bobs, and the one just dipped into hops.
                float hop = touchCursor && i == game.Cursor
                    ? -6f - Mathf.Abs(Mathf.Sin(now * 5f)) * 4f : 0f;
                // 9 stands for long ago, past every animation window below, for pots not just
                // dipped.
                float dipped = painted > 0 && game.Painted[painted - 1] == i ? now - _paintSplashAt : 9f;
                // The dipped pot jumps once over 0.35 seconds, by up to a quarter of its size.
                if (dipped < 0.35f) hop -= Mathf.Sin(dipped / 0.35f * Mathf.PI) * potSize * 0.25f;
                // And a wobble as it lands again.
                float wobble = dipped < 0.9f ? 0.15f * Wobble(dipped - 0.35f, 7f, 7f) : 0f;
                // The squash keeps the pot's bottom edge fixed, widening as it shortens.
                Rect at = new Rect(cell.center.x - labelSize / 2f, cell.y + hop, labelSize, potSize);
                if (wobble != 0f)
                    at = new Rect(at.center.x - labelSize * (1f + wobble) / 2f, at.yMax - potSize * (1f - wobble),
                        labelSize * (1f + wobble), potSize * (1f - wobble));
                PaintPot(at, round.Palette[i], failed && !chosen && i != game.Mistake ? new Color(1, 1, 1, 0.6f) : Color.white);

                // Options are 1-based here, so pot i is sent as i + 1.
                if (painting) Tap(cell, new TapAction { Option = i + 1 });
            }

            if (celebrate && Once("paint.right", _paintStepAt))
                Burst(Bits.Confetti, new Vector2(canvas.center.x, canvas.y), 34, canvas.height * 0.05f,
                    new Color(1f, 0.5f, 0.7f), 1.4f);
            DrawBits();
        }

        void PaintPot(Rect at, int color, Color tint)
        {
            Color paint = PaintColor(color);

            // The pot sprite is the one whose colour is nearest to the paint.
            int pot = 0;
            float nearest = float.MaxValue;
            for (int i = 0; i < PaintPotColors.Length; i++)
            {
                Color c = PaintColor(PaintPotColors[i]);
                float d = (c.r - paint.r) * (c.r - paint.r) + (c.g - paint.g) * (c.g - paint.g)
                    + (c.b - paint.b) * (c.b - paint.b);
                if (d < nearest) { nearest = d; pot = i; }
            }

            // A missing sprite for the nearest colour falls back to the red pot, which DrawPaint
            // checked for before calling this.
            ArtSprite(at, MiniArt.Get(PaintArt, PaintPots[pot]) ?? MiniArt.Get(PaintArt, "pot_red"), tint);

            // A hand-mixed colour is nobody else's red — so it is painted on top, in its
            // own hue, rather than replaced by the nearest standard one.
            if (nearest > 0.02f)
            {
                Rect spot = new Rect(at.x + at.width * 0.16f, at.y + at.height * 0.4f, at.width * 0.68f, at.height * 0.44f);
                Panel(spot, new Color(paint.r, paint.g, paint.b, 0.9f * tint.a), false);
                Panel(new Rect(spot.x + spot.width * 0.1f, spot.y + spot.height * 0.12f,
                        spot.width * 0.18f, spot.height * 0.6f), new Color(1, 1, 1, 0.35f * tint.a), false);
            }
        }

        void DrawPairs(Rect body, DralaRia.MiniGames.Games.PairsGame game, ActivityController activity)
        {
            Texture2D back = MiniArt.Get(PairsArt, "card_back");
            Texture2D front = MiniArt.Get(PairsArt, "card_front");
            if (back == null || front == null || !MiniBackdrop(body, PairsArt, "background"))
            {
                DrawPairsPlain(body, game, activity);
                return;
            }

            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);

            // How many tries are left, turning orange when only a couple remain.
            if (game.Current != DralaRia.MiniGames.Games.PairsGame.Step.Choosing
                && game.Current != DralaRia.MiniGames.Games.PairsGame.Step.Done)
            {
                string mistakes = _text.Format("minigame.tries_left", game.TriesLeft.ToString());
                OutlinedLabel(new Rect(body.x, body.y + 94f, body.width, 36f), mistakes, 26,
                    game.TriesLeft <= 2 ? new Color(1f, 0.6f, 0.55f) : Color.white);
            }

            int cards = game.CardCount;
            // With no cards there is no grid to lay out, and Width and Height would divide below.
            if (cards == 0) return;

            float now = Time.unscaledTime;
            // The per-card memory is rebuilt whenever the card count changes; times start at -10
            // so no card begins mid-animation.
            if (_pairsUpSeen == null || _pairsUpSeen.Length != cards)
            {
                _pairsUpSeen = new bool[cards];
                _pairsMatchSeen = new bool[cards];
                _pairsFlippedAt = new float[cards];
                _pairsMatchedAt = new float[cards];
                for (int i = 0; i < cards; i++) _pairsFlippedAt[i] = _pairsMatchedAt[i] = -10f;
            }
            if (game.Current != _pairsStep)
            {
                _pairsStep = game.Current;
                _pairsStepAt = now;
                if (game.Current == DralaRia.MiniGames.Games.PairsGame.Step.Mismatch) ArtSound.Play("fx.boing", 0.5f, 0.8f);
            }

            // Below the progress tally, which is the chrome's and is always drawn.
            float topBand = body.y + 140f;
            // A cell fits both the width and the height left below the band, capped at 180.
            float cell = Mathf.Min(body.width / game.Width, (body.yMax - topBand) / game.Height, 180f);
            Vector2 origin = new Vector2(body.center.x - cell * game.Width / 2f,
                topBand + (body.yMax - topBand - cell * game.Height) / 2f);

            Texture2D sparkle = MiniArt.Get(PairsArt, "sparkle");
            for (int i = 0; i < cards; i++)
            {
                bool up = game.IsFaceUp(i);
                if (up != _pairsUpSeen[i])
                {
                    _pairsFlippedAt[i] = now;
                    // IMGUI runs this several times per frame for different events; the sound
                    // plays only on Repaint so one flip makes one sound.
                    if (Event.current.type == EventType.Repaint) ArtSound.Play("fx.swish", 0.4f, up ? 1.25f : 1f);
                }
                _pairsUpSeen[i] = up;
                bool matched = game.IsMatched(i);
                if (matched && !_pairsMatchSeen[i])
                {
                    _pairsMatchedAt[i] = now;
                    ArtSound.Play("fx.ding", 0.7f, 1.1f);
                }
                _pairsMatchSeen[i] = matched;

                // Cards are laid out row by row, Width to a row.
                Rect slot = new Rect(origin.x + i % game.Width * cell, origin.y + i / game.Width * cell, cell, cell);

                // A matched card hops up a little, then settles.
                float arrival = now - _pairsMatchedAt[i];
                float height = cell * 0.9f;
                float width = height * back.width / back.height;
                Rect outer = new Rect(slot.center.x - width / 2f, slot.center.y - height / 2f, width, height);
                float rise = matched && arrival < 0.8f
                    ? Mathf.Abs(Mathf.Sin(arrival * 8f)) * height * 0.1f * (1f - arrival / 0.8f) : 0f;
                float shaking = game.Current == DralaRia.MiniGames.Games.PairsGame.Step.Mismatch && up && !matched
                    ? Shake(now - _pairsStepAt, 7f, 0.45f) : 0f;
                // A turn takes 0.3 seconds; pop peaks at 10% larger halfway through.
                float lifted = Mathf.Clamp01((now - _pairsFlippedAt[i]) / 0.3f);
                // The little pop a card gives as it turns — a quick scale up and back down.
                float pop = 1f + 0.1f * Mathf.Sin(lifted * Mathf.PI);
                outer = new Rect(outer.center.x - width * pop / 2f + shaking, outer.center.y - height * pop / 2f - rise,
                    width * pop, height * pop);

                if (matched && Once("pairs.match." + i, _pairsMatchedAt[i]))
                    Burst(Bits.Sparkles, outer.center, 8, cell * 0.14f, Sun, 0.9f);

                // The cursor is a gold panel behind the card.
                if (i == game.Cursor && (game.Current == DralaRia.MiniGames.Games.PairsGame.Step.Choosing
                    || game.Current == DralaRia.MiniGames.Games.PairsGame.Step.Mismatch))
                    Panel(new Rect(outer.x - 7f, outer.y - 7f, outer.width + 14f, outer.height + 14f), Sun, true);

                // The flip: the card narrows to its edge and widens again, swapping faces halfway.
                float half = Mathf.Clamp01((now - _pairsFlippedAt[i]) / 0.3f);
                // Before the halfway point the old face still shows; cos reaches zero there, so
                // the swap happens while the card is edge-on.
                bool showFace = half < 0.5f ? !up : up;
                float scale = Mathf.Abs(Mathf.Cos(half * Mathf.PI));

                Rect drawn = new Rect(outer.center.x - outer.width * scale / 2f, outer.y, outer.width * scale, outer.height);

                if (!showFace) ArtSprite(drawn, back, Color.white);
                else
                {
                    Color tint = GUI.color;
                    // During the find step, pairs already matched are dimmed so the remaining
                    // cards stand out; GUI.color is restored after.
                    if (matched && game.Current == DralaRia.MiniGames.Games.PairsGame.Step.Choosing)
                        GUI.color = new Color(tint.r, tint.g, tint.b, tint.a * 0.6f);
                    ArtSprite(drawn, front, Color.white);
                    Rect icon = new Rect(drawn.x + drawn.width * 0.12f, drawn.y + drawn.height * 0.18f,
                        drawn.width * 0.76f, drawn.width * 0.76f);

                    // A card thin enough to be its edge draws no symbol.
                    if (drawn.width > 8f) CardFace(icon, game.Symbol(i));
                    GUI.color = tint;

                    float since = now - _pairsMatchedAt[i];
                    if (sparkle != null && matched && since < 0.9f)
                    {
                        float grow = 0.6f + since;
                        float s = outer.width * grow;
                        float sh = s * sparkle.height / sparkle.width;
                        Color sc = GUI.color;
                        // The sparkle grows from 0.6 of the card width and fades out over 0.9
                        // seconds.
                        GUI.color = new Color(sc.r, sc.g, sc.b, sc.a * (1f - since / 0.9f));
                        ArtSprite(new Rect(outer.center.x - s / 2, outer.center.y - sh / 2, s, sh), sparkle, Color.white);
                        GUI.color = sc;
                    }
                }
            }
            DrawBits();
        }

        // ---- Pantry of Weights and Liquids ----------------------------------

        /// <summary>"250 g" / "275 ml" off the jar as the engine laid it out.</summary>
        string PantryLabel(DralaRia.MiniGames.Pantry.PantryJar jar)
        {
            return jar.Number + " " + _text.Get("pantry.unit." + jar.Unit);
        }

        /// <summary>One jar: a body coloured for weight or liquid, a cap or a lid on top,
        /// and its label fitted inside the body.</summary>
        void DrawPantryJar(Rect cell, DralaRia.MiniGames.Pantry.PantryJar jar, Color rim, GUIStyle style)
        {
            Rect body = new Rect(cell.x + cell.width * 0.08f, cell.y + cell.height * 0.2f,
                cell.width * 0.84f, cell.height * 0.76f);
            // A rim with zero alpha means no rim.
            if (rim.a > 0f) Panel(new Rect(body.x - 4f, body.y - 4f, body.width + 8f, body.height + 8f), rim, false);
            Panel(body, jar.Liquid ? PantryLiquid : PantryWeight, false);
            Bar(jar.Liquid
                ? new Rect(cell.center.x - cell.width * 0.14f, cell.y + cell.height * 0.04f, cell.width * 0.28f, cell.height * 0.2f)
                : new Rect(cell.x + cell.width * 0.16f, cell.y + cell.height * 0.08f, cell.width * 0.68f, cell.height * 0.14f),
                jar.Liquid ? new Color(0.3f, 0.5f, 0.8f) : new Color(0.8f, 0.3f, 0.3f));
            string label = PantryLabel(jar);
            Rect at = new Rect(body.x + 4f, body.y + 2f, body.width - 8f, body.height - 4f);
            // FitStyle sizes the text so the label fits within the body's inset rect.
            UiText.Label(at, label, FitStyle(style, label, at));
        }
    }
}
