/*
 * Draws the Circuit and Clock Stop mini-game panels with immediate-mode GUI calls, building each
 * from its art set and dropping to a plain drawing when the backdrop or key sprites are missing.
 * The draw methods run on every GUI event, so they keep their own state in partial-class fields,
 * such as the last seen tile masks and turn times, the lit state, the last clock step and when it
 * changed, and the last tick second. That state lets sounds, swings and one-shot bursts start on a
 * change rather than on every frame. Timings use Time.unscaledTime, so the animations keep going
 * while game time is scaled. Smaller helpers draw single pieces, and both full draws finish with
 * DrawBits so that burst particles land on top.
 */
using DralaRia.Content;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.ClockStop;
using DralaRia.MiniGames.Games;
using DralaRia.MiniGames.Questions;
using UnityEngine;

namespace DralaRia.Game.UI
{
    /// <summary>
    /// The player's screen: HUD over the world and the mini‑game panels, drawn in each game's own art.
    /// </summary>
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>
        /// The Circuit board: one tile per cell holding its wiring, the battery on the source row and
        /// the bulb, off and on, on the lamp row. Every turn tweens in, the power pulses along the live
        /// wires, and the battery wobbles and the bulb sparks once when the circuit closes.
        /// </summary>
        private void DrawCircuit(Rect body, CircuitGame game, ActivityController activity)
        {
            // Checking these sprites before anything is drawn lets the rest of the method use the
            // empty tile and battery without null checks. MiniBackdrop is reached only when all
            // three sprites exist, because || stops at the first true test.
            var empty = MiniArt.Get(CircuitArt, "tile_empty");
            var battery = MiniArt.Get(CircuitArt, "battery");
            if (empty == null || battery == null || MiniArt.Get(CircuitArt, "bulb_on") == null ||
                !MiniBackdrop(body, CircuitArt, "background")) { DrawCircuitPlain(body, game, activity); return; }
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            float now = Time.unscaledTime;
            string left = _text.Format("minigame.turns_left", game.TurnsLeft.ToString());
            // The turns-left count turns reddish once two or fewer turns remain.
            OutlinedLabel(new Rect(body.x, body.y + 94f, body.width, 36f), left, 26,
                game.TurnsLeft <= 2 ? new Color(1f, 0.6f, 0.55f) : Color.white);
            // Tile size is the smaller of the width per column, after reserving ScoreWidth, and
            // the height per row, after a 130 px header, capped at 130. For example, with 150 px
            // per column and (700 - 130) / 5 = 114 px per row, tiles are 114 px.
            float tile = Mathf.Min(Mathf.Min((body.width - ScoreWidth) / game.Width,
                (body.height - 130f) / game.Height), 130f);
            float w = tile * game.Width, h = tile * game.Height;
            // The board is centred horizontally and, vertically, in the space below the first 100
            // px. For example, a body 700 tall with a 570 px board gives y + 100 + 15.
            var at = new Vector2(body.center.x - w / 2f, body.y + 100f + (body.height - 100f - h) / 2f);
            float wire = tile * 0.12f;
            int tiles = game.Width * game.Height;
            bool solved = game.Current == CircuitGame.Step.Solved;
            // fresh is true only on the first frame the game reads Solved; _circuitSolving
            // remembers the previous frame's value.
            bool fresh = solved && !_circuitSolving;
            _circuitSolving = solved;
            // The seen-mask record is rebuilt on the first call, when the board size changes, and
            // when a solve first shows. Afterwards every mask is taken as first sight, with no
            // tock sound and no swing.
            if (_circuitSeen == null || _circuitSeen.Length != tiles || fresh)
            {
                _circuitSeen = new int[tiles];
                _circuitTurnedAt = new float[tiles];
                // -1 marks a tile never seen, so the loop below stores its first mask without
                // treating it as a turn. The turn times stay 0, so the time since a turn is large
                // and no pop or swing shows.
                for (int i = 0; i < tiles; i++) _circuitSeen[i] = -1;
            }
            Panel(new Rect(at.x - 10f, at.y - 10f, w + 20f, h + 20f), new Color(0.10f, 0.25f, 0.14f, 0.9f), true);
            // The battery stands left of the source row, wired into the board.
            float row = at.y + (game.SourceRow + 0.5f) * tile;
            // The battery is 1.1 tiles tall, with its width taken from the sprite's aspect, and it
            // stands 0.4 tiles left of the board.
            float bCell = tile * 1.1f, bw = bCell * battery.width / battery.height;
            var bat = new Rect(at.x - tile * 0.4f - bw, row - bCell / 2f, bw, bCell);
            // The lead from the battery to the board overlaps each end by 4 px and is always drawn
            // in the Current colour.
            Bar(new Rect(bat.xMax - 4f, row - wire / 2f, at.x - bat.xMax + 8f, wire), Current);
            bool lit = game.LampLit;
            // The lit state is compared only on Repaint, so the zap and ding play once per change
            // rather than once for each Layout and Repaint event.
            if (Event.current.type == EventType.Repaint && lit != _circuitLit)
            {
                _circuitLit = lit;
                if (lit) { _circuitLitAt = now; ArtSound.Play("fx.zap", 0.6f, 1f, 0.06f); ArtSound.Play("fx.ding", 0.6f, 1.2f, 0.06f); }
            }
            // When the bulb lights, the battery hops and wobbles, settling as the hops die away.
            float since = now - _circuitLitAt;
            // The abs(sin) term gives repeated hops and exp(-2t) damps them. At since = 0.17 s,
            // sin(1.53) ≈ 1 and exp(-0.34) ≈ 0.71, so the battery rises about 0.107 of its height.
            float jig = lit ? Mathf.Abs(Mathf.Sin(since * 9f)) * bCell * 0.15f * Mathf.Exp(-since * 2f) : 0f;
            ArtStretch(new Rect(bat.x, bat.y - jig, bw, bCell), battery,
                new Vector2(bat.center.x, bat.yMax - jig), lit ? 0.10f * Wobble(since, 5f, 4f) : 0f, 0f, Color.white);
            float lampRow = at.y + (game.LampRow + 0.5f) * tile;
            var bulb = MiniArt.Get(CircuitArt, lit ? "bulb_on" : "bulb_off");
            // The lit bulb is drawn at 1.15 tiles and breathes by ±4 % at 6 rad/s; the unlit bulb
            // stays at 1.1 tiles.
            float bt = tile * (lit ? 1.15f : 1.1f) * (lit ? 1f + Mathf.Sin(now * 6f) * 0.04f : 1f);
            float bc = bt * bulb.width / bulb.height;
            // The bulb sits 0.4 tiles right of the board, and the lit frame is nudged left by 12 %
            // of its width.
            var socket = new Rect(at.x + w + tile * 0.4f + (lit ? -bc * 0.12f : 0f), lampRow - bt / 2f, bc, bt);
            Bar(new Rect(at.x + w - 4f, lampRow - wire / 2f, tile * 0.4f + 8f, wire), lit ? Current : Wire);
            // A faint yellow disc 1.6 times the bulb's height glows behind the lit bulb.
            if (lit) Dot(new Rect(socket.center.x - bt * 0.8f, socket.center.y - bt * 0.8f, bt * 1.6f, bt * 1.6f), new Color(1f, 0.92f, 0.4f, 0.25f));
            ArtSprite(socket, bulb, Color.white);
            // Passing the lighting time as the key ties the spark burst to this particular
            // lighting.
            if (lit && Once("circuit.lit", _circuitLitAt))
                Burst(Bits.Sparkles, socket.center, 16, tile * 0.2f, new Color(1f, 0.92f, 0.4f), 1.1f);
            for (int y = 0; y < game.Height; y++)
                for (int x = 0; x < game.Width; x++)
                {
                    // Tiles are indexed row by row, matching the Width × Height arrays built
                    // above.
                    int index = y * game.Width + x;
                    var rect = new Rect(at.x + x * tile, at.y + y * tile, tile, tile);
                    int mask = game.Tile(x, y);
                    // A mask that differs from last frame's mask means the tile was turned, so the
                    // turn time is stamped and a tock plays at a slightly random pitch. Tiles seen
                    // for the first time (-1) are skipped.
                    if (_circuitSeen[index] >= 0 && _circuitSeen[index] != mask)
                    { _circuitTurnedAt[index] = now; ArtSound.Play("fx.tock", 0.6f, Random.Range(0.95f, 1.15f), 0.06f); }
                    _circuitSeen[index] = mask;
                    if (x == game.CursorX && y == game.CursorY && game.Current == CircuitGame.Step.Solved)
                        Panel(new Rect(rect.x - 3f, rect.y - 3f, rect.width + 6f, rect.height + 6f), Sun, false);
                    float mound = now - _circuitTurnedAt[index];
                    // A turned tile shrinks by up to 8 % and returns over 0.2 s. At 0.1 s,
                    // sin(π/2) = 1, so pop = 0.92.
                    float pop = mound < 0.2f ? 1f - 0.08f * Mathf.Sin(mound / 0.2f * Mathf.PI) : 1f;
                    var inner = new Rect(rect.center.x - (tile - 4f) * pop / 2f,
                        rect.center.y - (tile - 4f) * pop / 2f, (tile - 4f) * pop, (tile - 4f) * pop);
                    // Only a tile that has wiring and that the game reports as powered is drawn
                    // live.
                    bool live = mask != 0 && game.IsPowered(x, y);
                    // a turned tile swings in from a quarter turn back
                    float swing = -90f * (1f - Ease(Mathf.Clamp01(mound / 0.16f)));
                    // When no art piece exists for the mask, an empty tile is drawn and the wiring
                    // is drawn as bars.
                    if (!CircuitTile(inner, mask, swing))
                    {
                        ArtSprite(inner, empty, Color.white);
                        CircuitWire(inner, mask, wire, live ? Current : Wire);
                    }
                    else if (live && Mathf.Abs(swing) < 1f)
                        // live wires pulse, the pulse running diagonally across the board
                        CircuitWire(inner, mask, wire * 0.55f, new Color(Current.r, Current.g, Current.b,
                            0.6f + 0.35f * Mathf.Sin(now * 8f - (x + y) * 1.2f)));
                }
            // Particles are drawn after the board so they appear above the tiles.
            DrawBits();
        }

        /// <summary>
        /// One tile of the Circuit board drawn from its art — empty, straight, corner, T and crossing
        /// pieces turned to match the wiring (bits: 1 up, 2 right, 4 down, 8 left). False when the
        /// wiring has no piece or the art is missing.
        /// </summary>
        private bool CircuitTile(Rect at, int mask, float swing = 0f)
        {
            string piece; float turn;
            // Masks add up the wired sides. 10 (right and left) is the straight piece unturned,
            // and 5 (up and down) is the straight piece at 90°. The corner's base is 12 (down and
            // left), and the T's base is 14 (right, down and left). For example, 9 (up and left)
            // is the corner at 90°.
            switch (mask)
            {
                // Mask 0 still counts as drawn, since the empty tile art stands in for it.
                case 0: piece = "tile_empty"; turn = 0f; break;
                case 10: piece = "tile_straight"; turn = 0f; break;
                case 5: piece = "tile_straight"; turn = 90f; break;
                case 12: piece = "tile_corner"; turn = 0f; break;
                case 9: piece = "tile_corner"; turn = 90f; break;
                case 3: piece = "tile_corner"; turn = 180f; break;
                case 6: piece = "tile_corner"; turn = 270f; break;
                case 14: piece = "tile_t"; turn = 0f; break;
                case 13: piece = "tile_t"; turn = 90f; break;
                case 11: piece = "tile_t"; turn = 180f; break;
                case 7: piece = "tile_t"; turn = 270f; break;
                case 15: piece = "tile_cross"; turn = 0f; break;
                // Single-arm masks (1, 2, 4, 8) and any value above 15 have no piece, so the
                // caller draws them as bars.
                default: return false;
            }
            var art = MiniArt.Get(CircuitArt, piece);
            if (art == null) return false;
            // The swing angle is added on top of the piece's fixed turn, so a turning piece eases
            // towards its final angle.
            ArtSpriteTurned(at, art, at.center, turn + swing, Color.white);
            return true;
        }

        /// <summary>
        /// The wiring drawn as bars — one arm from the centre out to each wired side
        /// (1 up, 2 right, 4 down, 8 left).
        /// </summary>
        private void CircuitWire(Rect rect, int mask, float thick, Color color)
        {
            var at = rect.center;
            // Each arm is half the tile wide and runs thick / 2 past the centre, so the arms
            // overlap in a square at the middle.
            float arm = rect.width / 2f;
            // The up arm starts at the top edge and runs down to just past the centre; the down,
            // left and right arms are built the same way from the opposite ends.
            if ((mask & 1) != 0) Bar(new Rect(at.x - thick / 2f, rect.y, thick, arm + thick / 2f), color);
            if ((mask & 4) != 0) Bar(new Rect(at.x - thick / 2f, at.y - thick / 2f, thick, arm + thick / 2f), color);
            if ((mask & 8) != 0) Bar(new Rect(rect.x, at.y - thick / 2f, arm + thick / 2f, thick), color);
            if ((mask & 2) != 0) Bar(new Rect(at.x - thick / 2f, at.y - thick / 2f, arm + thick / 2f, thick), color);
        }

        /// <summary>
        /// Draws a white icon in a square of up to 180 px: a small block, two bars slanted ±45°, an
        /// upright bar, and three animated bars to its right.
        /// </summary>
        private void DrawSpeaker(Rect area)
        {
            float d = Mathf.Min(new float[] { area.width, area.height, 180f });
            Vector2 at = area.center;
            Bar(new Rect(at.x - d * 0.42f, at.y - d * 0.14f, d * 0.2f, d * 0.28f), Color.white);
            RotatedBar(new Vector2(at.x - d * MoleDizzy, at.y - d * MoleDizzy), d * 0.36f, d * 0.08f, -45f, Color.white);
            RotatedBar(new Vector2(at.x - d * MoleDizzy, at.y + d * MoleDizzy), d * 0.36f, d * 0.08f, 45f, Color.white);
            Bar(new Rect(at.x - d * 0.06f, at.y - d * 0.3f, d * 0.07f, d * 0.6f), Color.white);
            // g runs from 0 to 1 every 2/3 s of unscaled time.
            float g = Mathf.Repeat(Time.unscaledTime * 1.5f, 1f);
            for (int i = 0; i < 3; i++)
            {
                // f peaks at 1 when g × 3 equals the bar's index, so the brightness sweeps across
                // the three bars in turn. At g = 0.5, bars 1 and 2 get 0.5 and bar 0 gets 0; alpha
                // then ranges from 0.3 to 1.
                float f = Mathf.Clamp01(1f - Mathf.Abs(g * 3f - i));
                Bar(new Rect(at.x + d * (0.1f + i * MergeSlideTime), at.y - d * (MergeSlideTime + i * 0.08f), d * 0.05f, d * (0.24f + i * MoleDizzy)), new Color(1f, 1f, 1f, 0.3f + 0.7f * f));
            }
        }

        /// <summary>
        /// A row of pictures side by side: a single number gets a narrow framed box, every other
        /// picture a wider share of the row.
        /// </summary>
        private void DrawRow(Rect area, Picture picture)
        {
            // An item that is text with exactly one value weighs 1, and every other item weighs
            // 3.5. For example, [number, picture, number] totals 5.5, so each number gets 1/5.5 of
            // the width and the picture gets 3.5/5.5.
            var weights = new float[picture.Items.Count];
            float total = 0f;
            for (int i = 0; i < weights.Length; i++)
            {
                var item = picture.Items[i];
                weights[i] = item.Kind == PictureKind.Text && item.Values.Length == 1 ? 1f : 3.5f;
                total += weights[i];
            }
            float x = area.x;
            for (int i = 0; i < weights.Length; i++)
            {
                float width = area.width * weights[i] / total;
                var cell = new Rect(x, area.y, width, area.height);
                // A weight below 2 picks out the narrow single-value items.
                if (weights[i] < 2f)
                {
                    // The box is square, limited by the cell width less 20 px and by LineHeight,
                    // and drawn as a Sun frame with an Ink inset of 6 px and content inset by 8
                    // px.
                    float side = Mathf.Min(cell.width - 20f, LineHeight);
                    var box = new Rect(cell.center.x - side / 2f, cell.center.y - side / 2f, side, side);
                    Panel(box, Sun, true);
                    Panel(new Rect(box.x + 6f, box.y + 6f, box.width - 12f, box.height - 12f), Ink, false);
                    DrawPicture(new Rect(box.x + 8f, box.y + 8f, box.width - 16f, box.height - 16f), picture.Items[i]);
                }
                else
                {
                    DrawPicture(cell, picture.Items[i]);
                }
                x += width;
            }
        }

        /// <summary>A bar turned about its own centre; drawn on repaint only.</summary>
        private static void RotatedBar(Vector2 centre, float length, float thickness, float degrees, Color color)
        {
            // Outside Repaint nothing is drawn, so the matrix is changed only while painting.
            if (Event.current.type != EventType.Repaint) return;
            var saved = GUI.matrix;
            var pivot = new Vector3(centre.x, centre.y, 0f);
            // Translating to the pivot, rotating, then translating back turns the bar about its
            // own centre. Multiplying onto the saved matrix keeps any scaling already set on
            // GUI.matrix.
            GUI.matrix = saved * Matrix4x4.Translate(pivot) * Matrix4x4.Rotate(Quaternion.Euler(0f, 0f, degrees)) * Matrix4x4.Translate(-pivot);
            Bar(new Rect(centre.x - length / 2f, centre.y - thickness / 2f, length, thickness), color);
            // The saved matrix is restored so later drawing is not rotated.
            GUI.matrix = saved;
        }

        private void DestroyShapeTextures()
        {
            // Each cached texture is destroyed, skipping null entries, and the dictionary is then
            // cleared so no destroyed texture stays in it.
            foreach (var texture in _shapeTextures.Values)
                if (texture != null) Destroy(texture);
            _shapeTextures.Clear();
        }

        /// <summary>
        /// The Clock Stop game: an alarm clock ticking towards the target time, stopped with the big
        /// button. A right stop rings and hops the clock with a gold ring and confetti; a wrong one
        /// shakes it and shows the target time in green.
        /// </summary>
        private void DrawClockStop(Rect body, ClockStopGame game, ActivityController activity)
        {
            // The backdrop result is kept so the plain fallback can be chosen after the step
            // tracking below has run.
            bool backdrop = MiniBackdrop(body, ClockArt, "background");
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            // A step change is noted once: stopping from Running into Right or Wrong plays its
            // sounds, and _clockSeenAt marks the moment. That moment feeds every age-based
            // animation and the keys for the one-shot bursts.
            if (game.Current != _clockSeen)
            {
                if (_clockSeen == ClockStopGame.Step.Running && game.Current == ClockStopGame.Step.Right)
                { ArtSound.Play("fx.stamp", 0.8f, 1f, 0.06f); ArtSound.Play("fx.ring", 0.7f, 1f, 0.06f); }
                if (_clockSeen == ClockStopGame.Step.Running && game.Current == ClockStopGame.Step.Wrong)
                { ArtSound.Play("fx.stamp", 0.8f, 1f, 0.06f); ArtSound.Play("fx.boing", 0.5f, 0.7f, 0.06f); }
                _clockSeen = game.Current; _clockSeenAt = Time.unscaledTime;
            }
            // While Waiting or Done, only the status line and progress are shown.
            if (game.Current == ClockStopGame.Step.Waiting || game.Current == ClockStopGame.Step.Done) return;
            var clock = MiniArt.Get(ClockArt, "alarm_clock");
            // The fallback comes after the step tracking, so sounds still play when the art is
            // missing.
            if (!backdrop || clock == null) { DrawClockStopPlain(body, game); return; }
            bool running = game.Current == ClockStopGame.Step.Running;
            float age = Time.unscaledTime - _clockSeenAt;
            // left holds a running y position that moves down the panel as each part is placed.
            float left = body.y + 74f;
            string ask = _text.Format("clockstop.ask", ClockStopGame.Text(game.Target));
            // The question on a wooden sign, taller in the upright layout.
            float cardW = Mathf.Min(1120f, body.width - 60f);
            // The sign is at most 1120 px wide and keeps 30 px margins on narrow screens.
            var card = new Rect(body.center.x - cardW / 2f, left, cardW, _upright ? 116f : 80f);
            WoodSign(card, ask, 38);
            left = card.yMax + 16f;
            // The timer bar is drawn only when TimeLimit is positive, so the division below never
            // uses zero.
            if (game.TimeLimit > 0d)
            {
                float f = (float)(game.TimeLeft / game.TimeLimit);
                var bar = new Rect(card.x + 60f, left, card.width - 120f, 16f);
                Panel(new Rect(bar.x - 3f, bar.y - 3f, bar.width + 6f, bar.height + 6f), new Color(0.2f, 0.12f, 0.08f, 0.75f), false);
                // The fill is at least 16 px wide while any time remains, and it turns to the
                // Wrong colour below 30 %. For example, 2.9 s left of 10 gives f = 0.29, which is
                // red.
                if (f > 0f) Panel(new Rect(bar.x, bar.y, Mathf.Max(16f, bar.width * f), bar.height), f < 0.3f ? Wrong : Sun, false);
                left += 26f;
            }
            // The stage is at least 200 px tall, even if it then runs past the body.
            var stage = new Rect(body.x, left, body.width, Mathf.Max(200f, body.yMax - left));
            // The stop button claims a side panel when the stage is wide, and the bottom strip when
            // it is tall.
            Rect face, rest;
            // For example, a 1200 × 600 stage passes the test (1200 > 870), so the button gets a
            // min(320, 360) = 320 px column starting a quarter of the way down.
            if (stage.width > stage.height * 1.45f)
            {
                float wrist = Mathf.Min(320f, stage.width * 0.30f);
                face = new Rect(stage.x, stage.y, stage.width - wrist, stage.height);
                rest = new Rect(stage.xMax - wrist, stage.y + stage.height * 0.25f, wrist, stage.height * 0.7f);
            }
            else
            {
                float band = Mathf.Min(200f, stage.height * 0.30f);
                face = new Rect(stage.x, stage.y, stage.width, stage.height - band);
                rest = new Rect(stage.x, stage.yMax - band, stage.width, band);
            }
            // The clock is fitted inside the face area while keeping the sprite's aspect ratio.
            float tall = Mathf.Min(face.height, face.width * clock.height / clock.width);
            float wide = tall * clock.width / clock.height;
            var frame = new Rect(face.center.x - wide / 2f, face.center.y - tall / 2f, wide, tall);
            float tilt = 0f, squash = 0f;
            // a right stop rattles and hops the clock, dying away
            if (game.Current == ClockStopGame.Step.Right && age < 0.9f)
            {
                // The clock tilts up to 7° at 55 rad/s and hops up to 6 % of its height, both
                // fading linearly to nothing at 0.9 s.
                tilt = Mathf.Sin(age * 55f) * 7f * (1f - age / 0.9f);
                float hop = Mathf.Abs(Mathf.Sin(age * 14f)) * (1f - age / 0.9f);
                frame.y -= hop * tall * 0.06f;
                squash = 0.08f * hop;
            }
            // a wrong stop shakes it sideways
            if (game.Current == ClockStopGame.Step.Wrong && age < 0.5f)
            {
                frame.x += Shake(age, 14f, 0.5f);
                squash = -0.1f * Wobble(age, 4f, 5f);
            }
            // while running, the clock ticks every second with a little squash
            if (running)
            {
                // A tick plays once per whole second of unscaled time, with the pitch alternating
                // between 1 and 0.8 on even and odd seconds.
                int second = Mathf.FloorToInt(Time.unscaledTime);
                if (second != _clockTickSecond)
                {
                    _clockTickSecond = second;
                    _clockTickAt = Time.unscaledTime;
                    ArtSound.Play("ui.tick", 0.35f, second % 2 == 0 ? 1f : 0.8f, 0.5f);
                }
                // Running excludes Right and Wrong, so this squash never competes with the stop
                // effects.
                squash = -0.035f * Wobble(Time.unscaledTime - _clockTickAt, 3f, 9f);
            }
            if (squash != 0f)
            {
                // The height is scaled by 1 + squash and the width by its inverse, keeping the
                // area and the bottom edge. For example, squash 0.08 gives ×1.08 tall and ×0.926
                // wide.
                float up = 1f + squash;
                float across = 1f / up;
                frame = new Rect(frame.center.x - frame.width * across / 2f, frame.yMax - frame.height * up, frame.width * across, frame.height * up);
            }
            var foot = new Vector2(frame.center.x, frame.yMax);
            var saved = GUI.matrix;
            // The tilt pivots on the clock's foot and is applied only on Repaint. Everything from
            // the shadow to the hands turns with it until the matrix is restored after the hands.
            if (tilt != 0f && Event.current.type == EventType.Repaint)
            {
                var pivot = new Vector3(foot.x, foot.y, 0f);
                GUI.matrix = saved * Matrix4x4.Translate(pivot) * Matrix4x4.Rotate(Quaternion.Euler(0f, 0f, tilt)) * Matrix4x4.Translate(-pivot);
            }
            Dot(new Rect(foot.x - wide * 0.42f, foot.y - tall * 0.05f, wide * 0.84f, tall * 0.08f), new Color(0.2f, 0.1f, 0.05f, 0.3f));
            // The face centre and radius are fractions of the clock frame given by the ClockFace
            // constants.
            var at = new Vector2(frame.x + frame.width * ClockFaceX, frame.y + frame.height * ClockFaceY);
            float d = frame.width * ClockFaceRadius;
            // For the first 1.2 s of a right stop, the ring animation frames take the place of the
            // clock sprite.
            var ring = game.Current == ClockStopGame.Step.Right && age < 1.2f ? ArtFrame(ClockArt, "clock_ring", age, 12f, true) : null;
            if (ring != null)
            {
                // The ring is sized so that the face radius is 33 % of its width, and its centre
                // is set slightly above the face centre.
                float ringW = d / 0.33f;
                float ringH = ringW * ring.height / ring.width;
                ArtSprite(new Rect(at.x - ringW * 0.5f, at.y - ringH * 0.55f, ringW, ringH), ring, Color.white);
            }
            else
            {
                ArtSprite(frame, clock, Color.white);
            }
            DrawClockFace(at, d);
            // Now is wrapped into 0–720 minutes (12 hours), and the double modulo also maps
            // negative values. For example, -30 becomes 690.
            float now = (float)((game.Now % 720d + 720d) % 720d);
            var hour = MiniArt.Get(ClockArt, "hour_hand");
            var minute = MiniArt.Get(ClockArt, "minute_hand");
            if (game.Current == ClockStopGame.Step.Wrong)
            {
                if (age < 0.6f) Dot(new Rect(at.x - d, at.y - d, 2f * d, 2f * d), new Color(Wrong.r, Wrong.g, Wrong.b, 0.45f * (1f - age / 0.6f)));
                // the target time fades in as green hands
                int target = ((game.Target % 720) + 720) % 720;
                // The green target hands fade in from 0.3 s to 0.7 s after the stop.
                Color good = new(0.3f, 0.85f, 0.4f, CardPopSeconds * Mathf.Clamp01((age - 0.3f) / 0.4f));
                // The minute hand turns 6° per minute and the hour hand 30° per hour. For example,
                // target 195 (3:15) gives 90° and 97.5°.
                ArtHand(at, minute, d * 0.88f, target % 60 * 6f, good);
                ArtHand(at, hour, d * 0.58f, target / 60f * 30f, good);
            }
            // Once stopped, the hands recoil by a wobble, with the hour hand moving half as far.
            float tip = running ? 0f : 9f * Wobble(age, 5f, 7f);
            ArtHand(at, minute, d * 0.88f, now % 60 * 6f + tip, Color.white);
            ArtHand(at, hour, d * 0.58f, now / 60f * 30f + tip * 0.5f, Color.white);
            GUI.matrix = saved;
            // The dust burst is keyed on the step-change time, so it fires once for each wrong
            // stop.
            if (game.Current == ClockStopGame.Step.Wrong && Once("clock.wrong", _clockSeenAt))
                Burst(Bits.Dust, foot, 10, tall * 0.08f, new Color(0.75f, 0.65f, 0.55f, 0.8f), 1f);
            if (game.Current == ClockStopGame.Step.Right)
            {
                // The gold ring fades out over 1.1 s.
                float f = Mathf.Clamp01(1f - age / 1.1f);
                DrawRing(at, d * 1.02f, 8f, new Color(Done.r, Done.g, Done.b, 0.85f * f));
                StarBurst(at, d * 1.15f, age, 0.9f, Sun);
                if (Once("clock.right", _clockSeenAt))
                    Burst(Bits.Confetti, at, 26, d * MoleDizzy, Sun, 1.4f);
            }
            // The button is drawn after the matrix is restored, so it never tilts with the clock.
            DrawClockStopButton(rest, running, age);
            DrawBits();
            // While running, tapping the clock itself registers the same Use tap as the button.
            if (running) Tap(frame, new TapAction { Use = true });
        }

        /// <summary>
        /// The clock's face drawn over the art: a tick at every fifth minute, a dot at every other
        /// minute, and the hour numerals 1 to 12.
        /// </summary>
        private void DrawClockFace(Vector2 centre, float radius)
        {
            // The style is built once from _resultTitle. Its size and colour are then set on every
            // call because the radius can change between frames.
            if (_clockNumberStyle == null)
                _clockNumberStyle = new GUIStyle(_resultTitle) { alignment = TextAnchor.MiddleCenter, wordWrap = false };
            _clockNumberStyle.fontSize = Mathf.Max(14, Mathf.RoundToInt(radius * 0.2f));
            _clockNumberStyle.normal.textColor = ClockNumbers;
            for (int m = 0; m < 60; m++)
            {
                // Angles start at 12 o'clock, and -cos(k) gives screen y growing downward, so the
                // minutes run clockwise.
                float k = m * 6f * Mathf.Deg2Rad;
                var dir = new Vector2(Mathf.Sin(k), -Mathf.Cos(k));
                if (m % 5 == 0)
                {
                    float length = radius * 0.1f;
                    // Each tick's centre sits so its outer end reaches 0.9 of the radius. The +90°
                    // turns the horizontal bar to point along the radius.
                    RotatedBar(centre + dir * (radius * 0.9f - length / 2f), length,
                        Mathf.Max(3f, radius * 0.03f), m * 6f + 90f, ClockNumbers);
                }
                else
                {
                    float dotSize = Mathf.Max(2f, radius * 0.022f);
                    var at = centre + dir * radius * 0.88f;
                    Dot(new Rect(at.x - dotSize / 2f, at.y - dotSize / 2f, dotSize, dotSize),
                        new Color(ClockNumbers.r, ClockNumbers.g, ClockNumbers.b, 0.55f));
                }
            }
            float side = radius * 0.32f;
            for (int hour = 1; hour <= 12; hour++)
            {
                float k = hour * 30f * Mathf.Deg2Rad;
                // Numerals sit at 0.66 of the radius, each in a box twice as wide as it is tall,
                // centred on its point.
                var at = centre + new Vector2(Mathf.Sin(k), -Mathf.Cos(k)) * radius * 0.66f;
                UiText.Label(new Rect(at.x - side, at.y - side / 2f, 2f * side, side), hour.ToString(), _clockNumberStyle);
            }
        }

        /// <summary>A ring of dots in one colour; nothing is drawn when it is almost transparent.</summary>
        private void DrawRing(Vector2 centre, float radius, float thickness, Color color)
        {
            // Nearly transparent rings are skipped, which also ends the fade-out in DrawClockStop.
            if (color.a <= 0.01f) return;
            // 72 dots are drawn, one every 5°.
            for (int i = 0; i < 72; i++)
            {
                float a = i * Mathf.PI * 2f / 72f;
                var at = centre + new Vector2(Mathf.Sin(a), -Mathf.Cos(a)) * radius;
                Dot(new Rect(at.x - thickness / 2f, at.y - thickness / 2f, thickness, thickness), color);
            }
        }

        /// <summary>
        /// The stop button — the standing frame while the clock runs, the pressed frame once it has
        /// stopped, squashing as it settles with a puff of dust.
        /// </summary>
        private void DrawClockStopButton(Rect area, bool running, float age)
        {
            var rest = MiniArt.Get(ClockArt, "stop_button");
            var pressed = MiniArt.Get(ClockArt, "stop_button_pressed");
            // Without the standing sprite nothing is drawn; the pressed sprite is optional.
            if (rest == null) return;
            // The button centred in its area, breathing while the clock runs.
            float scale = Mathf.Min(area.height, area.width * rest.height / rest.width);
            float wide = scale * rest.width / rest.height;
            // While running, the button breathes by ±3 % around its fitted size.
            float lift = running ? 1f + 0.03f * Mathf.Sin(Time.unscaledTime * 5f) : 1f;
            wide *= lift; scale *= lift;
            var button = new Rect(area.center.x - wide / 2f, area.center.y - scale / 2f, wide, scale);
            bool depress = !running && pressed != null;
            var art = depress ? pressed : rest;
            // The pressed frame keeps the same width, takes its height from its own aspect, and
            // shares the bottom edge.
            float drawH = depress ? wide * pressed.height / pressed.width : scale;
            // the pressed frame squashes and wobbles as it settles
            var face = new Rect(button.x, button.yMax - drawH, wide, drawH);
            // The pressed frame squashes by up to 18 % and widens by the inverse, staying on its
            // bottom edge.
            if (depress) { float press = 1f - 0.18f * Wobble(age, 4f, 8f); float wob = 1f / press; face = new Rect(face.center.x - face.width * wob / 2f, face.yMax - face.height * press, face.width * wob, face.height * press); }
            if (depress && Once("clock.button", _clockSeenAt))
                Burst(Bits.Dust, new Vector2(face.center.x, face.yMax), 8, scale * 0.12f, new Color(0.8f, 0.7f, 0.6f, 0.8f), 1f);
            Dot(new Rect(button.x + wide * 0.08f, button.yMax - scale * 0.10f, wide * 0.84f, scale * 0.12f), new Color(0.2f, 0.1f, 0.05f, 0.3f));
            ArtSprite(face, art, Color.white);
            // The button's label, set a little lower on the pressed frame.
            string text = _text.Get("clockstop.button");
            var label = depress
                ? new Rect(face.x + face.width * 0.15f, face.y + face.height * 0.14f, face.width * 0.7f, face.height * 0.34f)
                : new Rect(face.x + face.width * 0.15f, face.y + face.height * 0.08f, face.width * 0.7f, face.height * 0.4f);
            // The label size is 20 % of the button's height, clamped between 24 and 52.
            OutlinedLabel(label, text, Mathf.RoundToInt(Mathf.Clamp(scale * 0.2f, 24f, 52f)), Color.white);
            // The button takes taps only while the clock runs.
            if (running) Tap(button, new TapAction { Use = true });
        }
    }
}
