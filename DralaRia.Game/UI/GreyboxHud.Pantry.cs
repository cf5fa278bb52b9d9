/*
 * Draws two mini-games inside Unity's immediate-mode GUI: the pantry stacking board, in a
 * flat-colour version and a textured version, and a flat-colour piano keyboard. DrawPantry uses
 * art when the jar and shelf textures and the backdrop are available, and otherwise hands the same
 * game over to DrawPantryPlain. Both pantry paths read the PantryGame each call and draw the
 * status, progress, the question, a timer bar, a four-by-five jar grid, a tap target per column,
 * the held jar and a preview of the next jar. The textured path also keeps per-HUD fields
 * (_pantryStep, _pantryHeights, _pantryLandAt, _pantryColumn, _pantryOver, _pantryTurn) between
 * calls, and changes them only during Repaint events to start sounds and animations.
 * DrawPianoPlain draws the tune's progress dots, then the white keys, then the black keys over
 * them.
 */
using System;
using DralaRia.Content;
using DralaRia.Core;
using DralaRia.Game.Controls;
using DralaRia.MiniGames;
using DralaRia.MiniGames.Flow;
using DralaRia.MiniGames.Pantry;
using DralaRia.MiniGames.Piano;
using DralaRia.MiniGames.Search;
using DralaRia.Online;
using DralaRia.Stats;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>
        /// Computes the well, slot, pitch and grid with the same formulas as DrawPantry, but draws
        /// flat panels with no sound, motion or stored state.
        /// </summary>
        private void DrawPantryPlain(Rect body, PantryGame game, ActivityController activity)
        {
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            // Status and progress still show before a question exists and in the waiting and done
            // steps, but the rest of the board does not.
            if (game.Asked == null || game.Current == PantryGame.Step.Waiting || game.Current == PantryGame.Step.Done) return;
            // The question style is built once and cached in _catchAsk, and DrawPantry reuses the
            // same cached style.
            if (_catchAsk == null) _catchAsk = new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            bool pouring = game.Current == PantryGame.Step.Right;
            bool jamming = game.Current == PantryGame.Step.Wrong;
            bool joining = game.Current == PantryGame.Step.Right;
            // top works as a cursor down the body, and each block below moves it further down.
            float top = body.y + 70f;
            string text = _text.Format("pantry.ask", PantryLabel(game.Goal));
            Rect band = new Rect(body.x + 30f, top, body.width - 60f, 72f);
            // A Sun-coloured frame, 5 px larger on every side, sits behind the ink band.
            Panel(new Rect(band.x - 5f, band.y - 5f, band.width + 10f, band.height + 10f), Sun, true);
            Panel(band, Ink, false);
            Rect label = new Rect(band.x + 16f, band.y + 4f, band.width - 32f, band.height - 8f);
            UiText.Label(label, text, FitStyle(_catchAsk, text, label));
            top = band.yMax + 10f;
            // The bar is drawn only when a limit is set, so the division below never uses a zero
            // TimeLimit.
            if (game.TimeLimit > 0d && pouring)
            {
                // Fraction of time left, for example 3 of 10 seconds gives 0.3, which still draws
                // in Sun. At 2.9 seconds it drops below 0.3 and switches to Wrong.
                float rest = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new Rect(body.x + 80f, top, body.width - BottomLeftBlock, 12f), new Color(1f, 1f, 1f, MergeSlideTime), false);
                // Mathf.Max keeps a 12 px stub while any time remains. Once rest reaches 0 the
                // fill is skipped entirely.
                if (rest > 0f) Panel(new Rect(body.x + 80f, top, Mathf.Max(12f, (body.width - BottomLeftBlock) * rest), 12f), rest < 0.3f ? Wrong : Sun, false);
                top += 20f;
            }
            // Four columns, each one a tap target while pouring
            GUIStyle chip = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = PaddlesTapColumns, fontStyle = FontStyle.Bold };
            chip.normal.textColor = CellInk;
            // The well takes the remaining body height but never less than 260 px, even if that
            // runs past the body.
            Rect well = new Rect(body.x + 16f, top, body.width - 32f, Mathf.Max(260f, body.yMax - top - 8f));
            // Width per column, capped at 190. A 1000 px well gives 250, which is capped to 190.
            float slot = Mathf.Min(well.width / 4f, 190f);
            // The well height is split into six rows: one above the grid for the held jar and five
            // for shelf levels. A 616 px well gives 100, capped to 96 when not upright.
            float pitch = Mathf.Min((well.height - 16f) / 6f, _upright ? LineHeight : 96f);
            // The grid is centred horizontally and starts one pitch plus 8 px below the well top,
            // so the held jar has its own row above it.
            Rect grid = new Rect(well.center.x - slot * 4f / 2f, well.y + pitch + 8f, slot * 4f, pitch * 5f);
            Panel(new Rect(grid.x - 8f, grid.y - 4f, grid.width + 16f, grid.height + 14f), PantryWood, true);
            Bar(grid, new Color(MoleDizzy, 0.13f, MergeSlideTime));
            // The column highlight only makes sense without touch controls, where game.Column acts
            // as a cursor.
            bool aiming = pouring && !TouchControls.Live;
            for (int column = 0; column < 4; column++)
            {
                Rect cell = new Rect(grid.x + column * slot, grid.y, slot, grid.height);
                if (column > 0) Bar(new Rect(cell.x - 2f, cell.y, 4f, cell.height), PantryWood); // shelf parting
                if (aiming && column == game.Column) Bar(new Rect(cell.x + 3f, cell.y, cell.width - 6f, cell.height), new Color(1f, 1f, 1f, 0.08f));
                for (int height = 0; height < 5; height++)
                {
                    // Levels are drawn bottom-up: height 0 sits on the grid's bottom edge.
                    PantryJar jar = game.At(column, height);
                    if (jar.Empty) continue;
                    // For example, height 0 gives y = grid.yMax - pitch and height 4 gives grid.y.
                    Rect square = new Rect(cell.x + 3f, grid.yMax - (height + 1) * pitch, slot - 6f, pitch);
                    // joined marks the jar from the last join. missed marks the top jar of the
                    // missed column for 2 seconds after the miss, or for as long as MissedOut
                    // holds.
                    bool joined = column == game.JoinedColumn && height == game.JoinedHeight;
                    bool missed = column == game.MissedColumn && height == game.Height(column) - 1
                               && (game.SinceMiss < 2.0 || game.MissedOut);
                    // Rim priority: a joined jar during the Right step gets Done, then a missed
                    // jar gets Wrong, then a join under 0.6 s old gets Sun, and otherwise there is
                    // no rim.
                    Color rim = joined && joining ? Done : missed ? Wrong
                              : joined && game.SinceJoin < 0.6 ? Sun : Color.clear;
                    DrawPantryJar(square, jar, rim, chip);
                }
                // The tap area covers the held-jar row and the column down to the grid bottom.
                // Columns 0 to 3 report options 1 to 4.
                if (pouring) Tap(new Rect(cell.x, well.y, cell.width, grid.yMax - well.y), new TapAction { Option = column + 1 });
            }
            if (jamming) Panel(new Rect(grid.x - 8f, grid.y - 4f, grid.width + 16f, 6f), Wrong, false);
            if (!pouring) return;
            // The format receives the miss count and the fixed number 3, and nothing is shown
            // until the first miss.
            string allowed = game.Misses > 0 ? _text.Format("pantry.misses", game.Misses.ToString(), 3.ToString()) : null;
            // The text sits at the grid's top-left, where the held jar hangs over columns 0 and 1.
            // So with a cursor it is shown only when Column is 2 or 3.
            if (allowed != null && (TouchControls.Live || game.Column > 1))
            {
                // Width is about half the grid less half a slot, at least 60 px. With slot 190 the
                // grid is 760, giving 277 px.
                Rect misses = new Rect(grid.x, well.y + 2f, Mathf.Max(60f, grid.width / 2f - slot / 2f - 8f), pitch * 0.5f);
                UiText.Label(misses, allowed, FitStyle(new GUIStyle(_small) { alignment = TextAnchor.MiddleLeft, fontSize = TowerDropTap, wordWrap = true }, allowed, misses));
            }
            // On touch the held jar stays centred over the grid. Otherwise it hangs above the
            // selected column.
            float heldX = TouchControls.Live ? grid.center.x - slot / 2f : grid.x + game.Column * slot;
            DrawPantryJar(new Rect(heldX + 3f, well.y, slot - 6f, pitch), game.Held, Sun, chip);
            GUIStyle wordy = new GUIStyle(_small) { alignment = TextAnchor.MiddleRight, fontSize = 26, wordWrap = true };
            float bubbled = slot * 0.62f;
            // The preview bubble is pushed left so it stays inside the grid and at least 20 px
            // from the body's right edge.
            Rect bubble = new Rect(Mathf.Min(grid.xMax - bubbled, body.xMax - bubbled - 20f), well.y + pitch * BubbleRise, bubbled, pitch * 0.72f);
            // The preview covers the rightmost column, so with a cursor it hides at column 3. Its
            // label reaches 170 px further left, so the label also hides at column 2.
            if (TouchControls.Live || game.Column < 3)
            {
                GUIStyle wee = new GUIStyle(chip) { fontSize = 22 };
                DrawPantryJar(bubble, game.Next, Color.clear, wee);
                string nextLabel = _text.Get("pantry.next");
                Rect called = new Rect(bubble.x - 170f, bubble.y, 164f, bubble.height);
                if (TouchControls.Live || game.Column < 2)
                    UiText.Label(called, nextLabel, FitStyle(wordy, nextLabel, called));
            }
        }

        /// <summary>
        /// Textured pantry view. MiniBackdrop is only called when both the jar and shelf textures
        /// exist, and a false result from it also falls back to the plain layout.
        /// </summary>
        private void DrawPantry(Rect body, PantryGame game, ActivityController activity)
        {
            if (MiniArt.Get(PantryArt, "jar") == null || MiniArt.Get(PantryArt, "shelf") == null
                || !MiniBackdrop(body, PantryArt, "background")) { DrawPantryPlain(body, game, activity); return; }
            // Unscaled time keeps the animations moving even if the game's time scale is slowed or
            // stopped.
            float t = Time.unscaledTime;
            DrawStatusArt(body, activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            if (game.Asked == null || game.Current == PantryGame.Step.Waiting || game.Current == PantryGame.Step.Done) return;
            if (_catchAsk == null) _catchAsk = new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            bool pouring = game.Current == PantryGame.Step.Right;
            bool jamming = game.Current == PantryGame.Step.Wrong;
            bool joining = game.Current == PantryGame.Step.Right;
            // OnGUI runs for layout and input events as well as Repaint, so sounds and stored
            // state change only on Repaint. Otherwise they would fire several times per frame.
            bool draw = Event.current.type == EventType.Repaint;
            // On a step change, one cue plays and _pantryStepAt records when the step began. The
            // shake, the mascot pose and the confetti are timed from that moment.
            if (draw && game.Current != _pantryStep)
            {
                if (joining) ArtSound.Play("fx.collect");
                else if (jamming) ArtSound.Play("fx.thud");
                else if (pouring && _pantryStep != PantryGame.Step.Right) ArtSound.Play("fx.whoosh", 0.5f);
                _pantryStep = game.Current; _pantryStepAt = t;
            }
            float top = body.y + 74f;
            string text = _text.Format("pantry.ask", PantryLabel(game.Goal));
            // The sign is at most 1100 px wide and is centred in the body.
            float width = Mathf.Min(1100f, body.width - 60f);
            Rect sign = new Rect(body.center.x - width / 2f, top, width, 72f);
            WoodSign(sign, text, 34);
            top = sign.yMax + 10f;
            // StatusBelowSign may move the cursor further down to leave room for the status.
            top = StatusBelowSign(body, top);
            if (game.TimeLimit > 0d && pouring)
            {
                float rest = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new Rect(body.x + 80f, top, body.width - BottomLeftBlock, 12f), new Color(1f, 1f, 1f, MergeSlideTime), false);
                if (rest > 0f) Panel(new Rect(body.x + 80f, top, Mathf.Max(12f, (body.width - BottomLeftBlock) * rest), 12f), rest < 0.3f ? Wrong : Sun, false);
                top += 20f;
            }
            GUIStyle chip = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = PaddlesTapColumns, fontStyle = FontStyle.Bold };
            chip.normal.textColor = SignInk;
            Rect well = new Rect(body.x + 16f, top, body.width - 32f, Mathf.Max(260f, body.yMax - top - 8f));
            float slot = Mathf.Min(well.width / 4f, 190f);
            float pitch = Mathf.Min((well.height - 16f) / 6f, _upright ? LineHeight : 96f);
            Rect grid = new Rect(well.center.x - slot * 4f / 2f, well.y + pitch + 8f, slot * 4f, pitch * 5f);
            Panel(new Rect(grid.x - 10f, grid.y - 6f, grid.width + 20f, grid.height + 16f), new Color(0.3f, 0.18f, 0.1f, CardPopSeconds), true);
            Texture2D balkWood = MiniArt.Get(PantryArt, "shelf");
            // The shelf board is scaled to about 30% of a level's height, clamped to 0.15 to 0.5.
            // With pitch 96 and a 64 px texture this gives 0.45.
            float balkScale = Mathf.Clamp(pitch * 0.30f / balkWood.height, 0.15f, 0.5f);
            for (int level = 0; level < 5; level++)
            {
                // One board per level boundary, each a pitch higher than the last. 35% of the
                // board rises above the line, so jars appear to stand on it.
                float balkTop = grid.yMax - level * pitch - balkWood.height * balkScale * 0.35f;
                ArtSliceSource(new Rect(grid.x - 14f, balkTop, grid.width + 28f, balkWood.height * balkScale), balkWood,
                    new Rect(0f, 0f, balkWood.width, balkWood.height), 70f, 0f, 70f, 0f, balkScale);
            }
            // The optional mascot is drawn only when its texture exists and the space left of the
            // grid is wide enough.
            Texture2D fetcher = MiniArt.Get(PantryArt, "hedgehog");
            if (fetcher != null)
            {
                // seatWide is used as the figure's height, and its width follows from the
                // texture's aspect ratio.
                float seatWide = Mathf.Min(grid.height * LinkBurstLife, 260f);
                float seatWidth = seatWide * fetcher.width / fetcher.height;
                if (grid.x - body.x > seatWidth + 30f)
                {
                    // The figure bounces while joining, or does a single half-sine hop during the
                    // first 0.35 s after a join.
                    float nod = joining ? Mathf.Abs(Mathf.Sin(t * 8.0f)) * seatWide * 0.08f
                              : game.SinceJoin < 0.35 ? Mathf.Sin((float)game.SinceJoin / 0.35f * Mathf.PI) * seatWide * 0.05f : 0f;
                    // The horizontal shake is timed from the step start while jamming, or from the
                    // miss for the first 0.4 s afterwards.
                    float recoil = jamming ? Shake(t - _pantryStepAt, 10f, 0.6f)
                                 : game.SinceMiss < 0.4 ? Shake((float)game.SinceMiss, 6f, 0.4f) : 0f;
                    float tilt = joining ? 0.08f * Mathf.Sin(t * 16f) : jamming ? -0.1f * Wobble(t - _pantryStepAt, 9f, 6f) : Mathf.Sin(t * 2.2f) * 0.02f;
                    // The figure leans toward the cursor column: column 0 gives -4.5 and column 3
                    // gives +4.5.
                    float lean = pouring && !TouchControls.Live ? (game.Column - 1.5f) * 3f : 0f;
                    // reach is the time since the last join for 0.6 s, otherwise the time spent in
                    // the joining step, otherwise -1 for the resting pose.
                    float reach = game.SinceJoin < 0.6 ? (float)game.SinceJoin : joining ? t - _pantryStepAt : -1f;
                    // Frames are used only if at least four exist. Reach -1 gives frame 0, reach 0
                    // gives 1, 0.125 gives 2, and 0.25 or later stays on 3.
                    Texture2D pose = ArtFrameCount(PantryArt, "mouse_chef") >= 4 ? MiniArt.Get(PantryArt, "anim/mouse_chef_" + (reach < 0f ? 0 : Mathf.Min(3, 1 + Mathf.FloorToInt(reach * 8f)))) : null;
                    if (pose != null) { fetcher = pose; seatWidth = seatWide * fetcher.width / fetcher.height; }
                    // The figure's feet sit on the grid bottom, and nod lifts it upward.
                    Rect seat = new Rect(grid.x - seatWidth - CardPad + recoil, grid.yMax - seatWide - nod, seatWidth, seatWide);
                    ArtStretch(seat, fetcher, new Vector2(seat.center.x, seat.yMax), tilt, lean, Color.white);
                }
            }
            bool aiming = pouring && !TouchControls.Live;
            // This pass only compares column heights with the values seen on the last Repaint.
            for (int column = 0; column < 4; column++)
            {
                int stacked = game.Height(column);
                // A height that rose while pouring stamps _pantryLandAt and plays plop for liquid
                // or thunk otherwise, at a random pitch. A height that fell only updates the
                // stored value.
                if (draw && stacked != _pantryHeights[column])
                {
                    if (stacked > _pantryHeights[column] && pouring) { _pantryLandAt[column] = t; ArtSound.Play(game.At(column, stacked - 1).Liquid ? "fx.plop" : "fx.thunk", LinkBurstLife, UnityEngine.Random.Range(RightPopTime, 1.1f)); }
                    _pantryHeights[column] = stacked;
                }
            }
            // Join effects are keyed on the join count and only start within 0.3 s of the join.
            // The ding rises with height, capped at 4, so height 2 plays at 1.1.
            if (game.JoinedColumn >= 0 && game.SinceJoin < 0.3 && Once("pantry.join", game.Joins))
            {
                ArtSound.Play("fx.pop"); ArtSound.Play("fx.ding", 0.6f, 1f + 0.05f * Mathf.Min(game.JoinedHeight, 4));
                // Uses the same bottom-up cell formula as the grid, so the burst lands on the
                // joined jar.
                Rect joinedCell = new Rect(grid.x + game.JoinedColumn * slot, grid.yMax - (game.JoinedHeight + 1) * pitch, slot, pitch);
                Burst(Bits.Dust, new Vector2(joinedCell.center.x, joinedCell.yMax), 8, slot * BubbleRise, new Color(1f, 0.97f, RightPopTime, 0.85f), 1.3f);
                Burst(Bits.Sparkles, joinedCell.center, 6, slot * MergeSlideTime, Sun, 1f);
            }
            if (game.Misses > 0 && game.SinceMiss < 0.3 && Once("pantry.miss", game.Misses)) { ArtSound.Play("fx.rattle"); ArtSound.Play("fx.thud", 0.5f); }
            // For 0.35 s after a miss, every jar in the grid is shifted by the same shake.
            float flinch = game.SinceMiss < 0.35 ? Shake((float)game.SinceMiss, 5f, ShakeTime) : 0f;
            for (int column2 = 0; column2 < 4; column2++)
            {
                Rect cell = new Rect(grid.x + column2 * slot, grid.y, slot, grid.height);
                if (column2 > 0) Bar(new Rect(cell.x - 1f, cell.y, 2f, cell.height), new Color(1f, 1f, 1f, 0.08f)); // parting between shelves
                if (aiming && column2 == game.Column) Bar(new Rect(cell.x + 3f, cell.y, cell.width - 6f, cell.height), new Color(1f, 1f, 1f, 0.08f));
                for (int height = 0; height < 5; height++)
                {
                    PantryJar jar = game.At(column2, height);
                    if (jar.Empty) continue;
                    Rect square = new Rect(cell.x + 3f + flinch, grid.yMax - (height + 1) * pitch, slot - 6f, pitch);
                    float age = t - _pantryLandAt[column2];
                    // A jar that just landed falls from the well top for 0.22 s with a quadratic
                    // ease. At age 0.11, up is 0.5, so 75% of the drop still remains.
                    if (height == game.Height(column2) - 1 && age < 0.45f)
                    {
                        float up = Mathf.Clamp01(age / 0.22f);
                        square.y -= (1f - up * up) * (square.y - well.y);
                        // After the fall the jar squashes, getting wider and shorter by the same
                        // wobble amount while its bottom edge stays in place.
                        if (up >= 1f) { float land = 0.18f * Wobble(age - 0.22f, 8f, 8f); square = new Rect(square.center.x - square.width * (1f + land) / 2f, square.yMax - square.height * (1f - land), square.width * (1f + land), square.height * (1f - land)); }
                    }
                    else if (column2 == game.JoinedColumn && height == game.JoinedHeight && game.SinceJoin < 0.5)
                    {
                        float swell = BubbleRise * Wobble((float)game.SinceJoin, 6f, 7f);
                        square = new Rect(square.center.x - square.width * (1 + swell) / 2f, square.yMax - square.height * (1 + swell), square.width * (1 + swell), square.height * (1 + swell));
                    }
                    bool joined = column2 == game.JoinedColumn && height == game.JoinedHeight;
                    bool missed = column2 == game.MissedColumn && height == game.Height(column2) - 1
                               && (game.SinceMiss < 2.0 || game.MissedOut);
                    Color rim = joined && joining ? Done : missed ? Wrong
                              : joined && game.SinceJoin < 0.6 ? Sun : Color.clear;
                    PantryJarArt(square, jar, rim, chip);
                    // The puff's progress runs from 0 to 1 over 0.6 s, measured from the join or
                    // the miss.
                    if ((joined && game.SinceJoin < 0.6) || (missed && game.SinceMiss < 0.6))
                        PantryPuff(square, (float)(joined ? game.SinceJoin : game.SinceMiss) / 0.6f);
                }
                if (pouring) Tap(new Rect(cell.x, well.y, cell.width, grid.yMax - well.y), new TapAction { Option = column2 + 1 });
            }
            if (jamming) Panel(new Rect(grid.x - 8f, grid.y - 4f, grid.width + 16f, 6f), Wrong, false);
            // Confetti is keyed on the step's start time, so it bursts once each time a joining
            // step begins.
            if (joining && Once("pantry.right", _pantryStepAt))
                Burst(Bits.Confetti, new Vector2(grid.center.x, grid.y), PaddlesTapColumns, slot * MergeSlideTime, new Color(1f, LinkBurstLife, 0.4f), 1.3f);
            // Both exits call DrawBits, so the particles started above are drawn whether or not
            // the player is pouring.
            if (!pouring) { DrawBits(); return; }
            string allowed = game.Misses > 0 ? _text.Format("pantry.misses", game.Misses.ToString(), 3.ToString()) : null;
            if (allowed != null && (TouchControls.Live || game.Column > 1))
            {
                Rect misses = new Rect(grid.x, well.y + 2f, Mathf.Max(60f, grid.width / 2f - slot / 2f - 8f), pitch * 0.5f);
                OutlinedLabel(misses, allowed, TowerDropTap, new Color(1f, 0.85f, LinkBurstLife));
            }
            float offered = TouchControls.Live ? grid.center.x - slot / 2f : grid.x + game.Column * slot;
            if (draw)
            {
                // A swish plays when the cursor column changes, but not on the first value, while
                // _pantryColumn is still negative, and not on touch.
                if (game.Column != _pantryColumn) { if (_pantryColumn >= 0 && !TouchControls.Live) ArtSound.Play("fx.swish", 0.35f, 1.1f, 0.04f); _pantryColumn = game.Column; }
                // The frame time is capped at 0.05 s so a hitch cannot make the jar jump. NaN
                // means there is no earlier position yet, so the jar starts at its target.
                float step = Mathf.Min(Time.unscaledDeltaTime, 0.05f), at = float.IsNaN(_pantryOver) ? offered : _pantryOver;
                // Exponential smoothing that behaves the same at any frame rate: each Repaint
                // closes a fraction 1 - exp(-dt * CardDot) of the remaining gap.
                _pantryOver = Mathf.Lerp(at, offered, 1f - Mathf.Exp(-step * CardDot));
                // The tilt eases toward an angle proportional to this frame's movement, clamped to
                // plus or minus 14 degrees, so the jar swings while sliding.
                _pantryTurn = Mathf.Lerp(_pantryTurn, Mathf.Clamp((_pantryOver - at) * RightPopTime, -14f, 14f), 1f - Mathf.Exp(-step * 12f));
            }
            // Non-Repaint events reuse the stored position, so tap and layout passes see the same
            // placement.
            float hovering = float.IsNaN(_pantryOver) ? offered : _pantryOver;
            float held = Mathf.Sin(t * 3f) * 2f;
            Rect heldJar = new Rect(hovering + 3f, well.y + held, slot - 6f, pitch);
            // Takes the latest landing time across all columns.
            float landed = 0f; for (int c = 0; c < 4; c++) landed = Mathf.Max(landed, _pantryLandAt[c]);
            // After any landing, the held jar regrows from zero over BubbleRise seconds with an
            // overshooting ease.
            float rise = Mathf.Clamp01((t - landed) / BubbleRise);
            if (rise < 1f) { float grow = EaseOutBack(rise); heldJar = new Rect(heldJar.center.x - heldJar.width * grow / 2f, heldJar.yMax - heldJar.height * grow, heldJar.width * grow, heldJar.height * grow); }
            // The GUI matrix is saved before rotating around the jar's top centre and restored
            // after drawing, so nothing else comes out rotated.
            Matrix4x4 pushed = GUI.matrix;
            if (Mathf.Abs(_pantryTurn) > 0.3f) GUIUtility.RotateAroundPivot(-_pantryTurn, new Vector2(heldJar.center.x, heldJar.y));
            PantryJarArt(heldJar, game.Held, Sun, chip);
            GUI.matrix = pushed;
            GUIStyle wordy = new GUIStyle(_small) { alignment = TextAnchor.MiddleRight, fontSize = 26, wordWrap = true };
            float bubbled = slot * 0.62f;
            Rect bubble = new Rect(Mathf.Min(grid.xMax - bubbled, body.xMax - bubbled - 20f), well.y + pitch * BubbleRise, bubbled, pitch * 0.72f);
            if (TouchControls.Live || game.Column < 3)
            {
                GUIStyle wee = new GUIStyle(chip) { fontSize = 22 };
                PantryJarArt(bubble, game.Next, Color.clear, wee);
                string nextLabel = _text.Get("pantry.next");
                // The label fills the gap between the held jar's right edge and the bubble, at
                // most 170 px wide, and is skipped when the gap is under 90 px.
                float called = offered + slot + 4f;
                Rect cardSpace = new Rect(Mathf.Max(called, bubble.x - 170f), bubble.y, bubble.x - 6f - Mathf.Max(called, bubble.x - 170f), bubble.height);
                if (cardSpace.width >= 90f && (TouchControls.Live || game.Column < 2)) OutlinedLabel(cardSpace, nextLabel, 22, Color.white);
            }
            DrawBits();
        }

        /// <summary>
        /// Draws the bottle art for liquid jars and the jar art otherwise, and falls back to the
        /// flat drawing when that texture is missing.
        /// </summary>
        private void PantryJarArt(Rect cell, PantryJar jar, Color rim, GUIStyle style)
        {
            Texture2D art = MiniArt.Get(PantryArt, jar.Liquid ? "bottle" : "jar");
            if (art == null) { DrawPantryJar(cell, jar, rim, style); return; }
            // Width follows the texture's aspect ratio widened by 1.25, capped at the cell width.
            // A 100 px cell with a 64x128 texture gives 62.5.
            float height = cell.height, wide = Mathf.Min(cell.width, height * art.width / (float)art.height * 1.25f);
            Rect square = new Rect(cell.center.x - wide / 2f, cell.y, wide, height);
            // Color.clear has zero alpha, so no rim is drawn for it. Any other rim is drawn at
            // 0.75 alpha.
            if (rim.a > 0f) Panel(new Rect(square.x - 4f, square.y + 2f, square.width + 8f, square.height - 2f), new Color(rim.r, rim.g, rim.b, 0.75f), true);
            ArtSprite(square, art, Color.white);
            string label = PantryLabel(jar);
            // Bottle and jar art each get their own label window, placed over the front of the
            // container.
            Rect text = jar.Liquid ? new Rect(square.x + square.width * 0.1f, square.y + square.height * 0.46f, square.width * LinkBurstLife, square.height * 0.27f)
                                   : new Rect(square.x + square.width * 0.15f, square.y + square.height * 0.49f, square.width * 0.7f, square.height * 0.28f);
            UiText.Label(text, label, FitStyle(style, label, text));
        }

        // A brief cloud off the freshly-set jar
        private void PantryPuff(Rect cell, float t)
        {
            Texture2D puff = MiniArt.Get(PantryArt, "flour_puff");
            if (puff == null) return;
            float at = Mathf.Clamp01(t);
            // The puff grows by half a cell width as it eases, and fades as 1 - t². At t 0.5 the
            // fade is 0.75.
            float size = cell.width * (RightPopTime + 0.5f * Ease(at)), fade = 1f - t * t;
            // The puff is centred on the jar and raised by 45% of its size above the jar's top,
            // with its height set by the texture's aspect ratio.
            ArtSprite(new Rect(cell.center.x - size / 2f, cell.y - size * 0.45f, size, size * puff.height / (float)puff.width),
                      puff, new Color(1f, 1f, 1f, fade));
        }
        private void DrawPianoPlain(Rect body, PianoGame game, ActivityController activity)
        {
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            PianoRound round = game.Round;
            // Only status and progress show without a round, or in the intro and done steps.
            if (round == null || game.Current == PianoGame.Step.Intro || game.Current == PianoGame.Step.Done) return;
            bool playing = game.Current == PianoGame.Step.Play;
            bool wrong = game.Current == PianoGame.Step.Wrong;
            float top = body.y + 84f;
            if (game.TimeLimit > 0d && playing)
            {
                float left = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new Rect(body.x + 80f, top, body.width - BottomLeftBlock, 12f), new Color(1f, 1f, 1f, MergeSlideTime), false);
                if (left > 0f) Panel(new Rect(body.x + 80f, top, Mathf.Max(12f, (body.width - BottomLeftBlock) * left), 12f), left < 0.3f ? Wrong : Sun, false);
            }
            // The tune's length, and how far this round reached
            top += CardPad;
            // One dot per note of the tune.
            int slots = round.Tune.Count;
            int sounding = game.Sounding;
            // Key colour priority: the mistaken key in the Wrong step, then the sounding note
            // while the tune is shown, then the last pressed key once progress is above 0, then
            // plain ivory or ebony.
            Color Face(int index, bool black)
            {
                if (wrong && index == game.Mistake) return Wrong;
                if (game.ShowsTune && index == sounding) return Sun;
                if (playing && index == game.Pressed && game.Progress > 0) return PianoDown;
                return black ? PianoEbony : PianoIvory;
            }
            // Dots light up to the current progress only while playing or rewarding, and none are
            // lit in other steps.
            int reached = playing || game.Current == PianoGame.Step.Reward ? game.Progress : 0;
            for (int s = 0; s < slots; s++)
            {
                // The dot row is centred, and each dot advances by SlotHeight.
                Rect dot = new Rect(body.center.x - slots * SlotHeight / 2f + 6f + s * SlotHeight, top, PictureNameHeight, PictureNameHeight);
                Dot(dot, s < reached ? Done : new Color(1f, 1f, 1f, 0.25f));
            }
            top += SlotHeight;
            // The replay pill appears only before the first correct note and before any replay.
            // Its option 200 lies outside the key options, which run 1 to n.
            if (playing && game.Progress == 0 && game.Replays == 0)
            {
                string again = _text.Get("piano.again");
                float pillWidth = PillSize(null, again, _choice, 52f, null);
                Rect pill = new Rect(body.center.x - pillWidth / 2f, top, pillWidth, 52f);
                Pill(pill, null, again, _choice, Ink, false, null);
                Tap(pill, new TapAction { Option = 200 });
            }
            top += 64f;
            // White keys set the board's width; black ones sit between them
            int whites = 0;
            foreach (int key in round.Keys) if (!DralaRia.MiniGames.Piano.PianoMaker.IsBlack(key)) whites++;
            // hinge is true when at least one black key exists, which changes the white keys' tap
            // areas and enables the second pass.
            bool hinge = whites < round.Keys.Count;
            float rows = Mathf.Max(200f, body.yMax - top - 8f);
            // The white keys share the body width less 40 px, capped per key.
            float white = Mathf.Min((body.width - 40f) / whites, _upright ? LineHeight : 130f);
            // Key height is 3.2 key widths when upright and 2.6 otherwise, limited by the rows. A
            // 100 px white key gives 260 in landscape.
            float height = Mathf.Min(rows, white * (_upright ? 3.2f : 2.6f));
            // The board is centred both across and within the available rows.
            Rect board = new Rect(body.center.x - white * whites / 2f, top + (rows - height) / 2f, white * whites, height);
            Panel(new Rect(board.x - 10f, board.y - 10f, board.width + 20f, board.height + 20f), PianoEbony, true);
            bool aiming = playing && !TouchControls.Live;
            // The first tune note is marked before any progress, unless the round is Lit or a
            // mistake is showing. -1 matches no key.
            int landmark = !round.Lit && !wrong && game.Progress == 0 ? round.Tune[0] : -1;
            // k counts the white keys placed so far, separate from i, which indexes round.Keys.
            int k = 0;
            int keyCount = round.Keys.Count;
            for (int i = 0; i < keyCount; i++)
            {
                if (DralaRia.MiniGames.Piano.PianoMaker.IsBlack(round.Keys[i])) continue;
                Rect key = new Rect(board.x + k * white + 2f, board.y, white - 4f, board.height);
                if (aiming && i == game.Cursor) Panel(new Rect(key.x - 4f, key.y - 4f, key.width + 8f, key.height + 8f), Sun, false);
                Panel(key, Face(i, false), false); // keytop
                // The double modulo keeps the index non-negative, so a key of -1 maps to
                // MagnetTapRows - 1 rather than -1.
                Panel(new Rect(key.x + 6f, key.yMax - 16f, key.width - 12f, 10f), PianoNote[((round.Keys[i] % MagnetTapRows) + MagnetTapRows) % MagnetTapRows], false);
                if (i == landmark) Dot(new Rect(key.center.x - 16f, key.yMax - 52f, 32f, 32f), Sun);
                // Black keys cover the top 58%, so with any black key present a white key's tap
                // area is only its lower 40%.
                if (playing) Tap(hinge ? new Rect(key.x, key.y + key.height * 0.6f, key.width, key.height * 0.4f) : key, new TapAction { Option = i + 1 });
                k++;
            }
            // With no black keys, the second pass has nothing to draw.
            if (!hinge) return;
            k = 0;
            keyCount = round.Keys.Count;
            for (int i = 0; i < keyCount; i++)
            {
                // k still advances on white keys, so each black key is centred on the boundary at
                // k times white, 0.6 of a white key wide.
                if (!DralaRia.MiniGames.Piano.PianoMaker.IsBlack(round.Keys[i])) { k++; continue; }
                Rect key = new Rect(board.x + k * white - white * 0.3f, board.y, white * 0.6f, board.height * 0.58f);
                if (aiming && i == game.Cursor) Panel(new Rect(key.x - 4f, key.y - 4f, key.width + 8f, key.height + 8f), Sun, false);
                // A translucent light panel, slightly larger than the black key, is drawn behind
                // it.
                Panel(new Rect(key.x - 2f, key.y, key.width + 4f, key.height + 2f), new Color(1f, 1f, 1f, 0.35f), false); // drop behind it
                Panel(key, Face(i, true), false);
                // The same first-note marker as on white keys, sized for the narrower black key.
                if (i == landmark) Dot(new Rect(key.center.x - 12f, key.yMax - OptionChipSize, CardPad, CardPad), Sun);
                if (playing) Tap(key, new TapAction { Option = i + 1 });
            }
        }
    }
}
