/*
 * Draws two mini-games, a Flow line-joining grid and a Food Chain pond, inside a HUD body
 * rectangle using Unity's immediate-mode GUI, plus a few drawing helpers. Each game has an art
 * version and a plain fallback; the art version hands over to the fallback when a texture it needs
 * is missing or MiniBackdrop returns false. Each draw first renders status and progress, stops
 * during Waiting or Done, and otherwise paints the board, registers tap targets and, for Food
 * Chain, sends the pointer position to MoveTo. Fields such as _flowStep, _flowLength,
 * _flowJoinedAt, _foodStep, _foodStepAt and _foodAteAt carry values between frames, so animations
 * are timed from a step change and sounds play once per change.
 */
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Core;
using DralaRia.Feedback;
using DralaRia.Game.Controls;
using DralaRia.Learning;
using DralaRia.MiniGames.Maze;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>
        /// Draws the Flow grid: square cells, each player or solution line in three layered passes,
        /// numbered end dots that bounce when joined, a solve burst, a halo on the selected line's
        /// end and a cursor frame when touch controls are off.
        /// </summary>
        private void DrawFlow(Rect body, MiniGames.Flow.FlowGame game, ActivityController activity)
        {
            // The art path needs both the "dot_red" and "cell" textures and a true result from
            // MiniBackdrop; otherwise the plain Flow drawing takes over for this frame.
            if (MiniArt.Get(FlowArt, "dot_red") == null || MiniArt.Get(FlowArt, "cell") == null
                || !MiniBackdrop(body, FlowArt, "background"))
            {
                DrawFlowPlain(body, game, activity);
                return;
            }
            DrawStatus(new(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            // A zero Size also has to stop here, because the integer % and / by size in the cell
            // layout below would throw.
            if (game.Current == MiniGames.Flow.FlowGame.Step.Waiting
                || game.Current == MiniGames.Flow.FlowGame.Step.Done || game.Size == 0)
            {
                return;
            }
            // Built from _resultTitle the first time it is null and kept for later frames.
            _flowNumber ??= new(_resultTitle) { fontSize = 40, alignment = TextAnchor.MiddleCenter };
            float now = Time.unscaledTime;
            // A step change restarts the clock used by StarBurst and the confetti. Entering
            // Solving sets _flowLength to -1, so the first Repaint only records a baseline length
            // and plays no sound for lines that were already there.
            if (game.Current != _flowStep)
            {
                _flowStep = game.Current;
                _flowStepAt = now;
                if (game.Current == MiniGames.Flow.FlowGame.Step.Solving)
                {
                    _flowLength = -1;
                    _flowJoined = 0;
                }
            }
            // Sounds are driven only on Repaint, because IMGUI calls this several times per frame
            // for layout and input. The total cell count of all paths is compared with last
            // frame's total: growth plays "fx.tock" with pitch 1 + 0.05 per cell of the selected
            // line, capped at +0.6 (8 cells gives 1.4, 12 or more give 1.6), and a shrink plays
            // "fx.swish".
            if (Event.current.type == EventType.Repaint && game.Current == MiniGames.Flow.FlowGame.Step.Solving)
            {
                int length = 0;
                foreach (List<int> line in game.Paths) length += line.Count;
                if (_flowLength >= 0 && length > _flowLength && game.Selected >= 0)
                    ArtSound.Play("fx.tock", 0.35f, 1f + Mathf.Min(0.6f, game.Paths[game.Selected].Count * 0.05f), 0.03f);
                else if (_flowLength >= 0 && length < _flowLength)
                    ArtSound.Play("fx.swish", 0.4f, TouchTextBoost, 0.06f);
                _flowLength = length;
                // The ding plays when more pairs are joined than last frame, and its pitch rises
                // 0.1 per joined pair, so the third pair plays at 1.3.
                if (game.JoinedCount > _flowJoined) ArtSound.Play("fx.ding", 0.6f, 1f + 0.1f * game.JoinedCount, 0.06f);
                _flowJoined = game.JoinedCount;
            }
            bool drawing = game.Current == MiniGames.Flow.FlowGame.Step.Solving;
            bool solved = game.Current == MiniGames.Flow.FlowGame.Step.Right;
            bool reveal = game.Current == MiniGames.Flow.FlowGame.Step.Wrong;
            // Layout runs downward from 70 px below the body top: the sign, the counter line, the
            // optional timer bar, then the board, with top moved past each one.
            float top = body.y + 70f;
            float ribbon = Mathf.Min(1000f, body.width - 60f);
            Rect sign = new(body.center.x - ribbon / 2f, top, ribbon, _upright ? 110f : 72f);
            WoodSign(sign, _text.Get("flow.ask"), 34);
            top = sign.yMax + 8f;
            // The counter is filled with the joined count, the number of pairs and RubsLeft, in
            // that order.
            string counter = _text.Format("flow.count", game.JoinedCount.ToString(), game.Pairs.ToString(),
                game.RubsLeft.ToString());
            OutlinedLabel(new Rect(body.x + 30f, top, body.width - 60f, PictureNameHeight), counter, 24, Color.white);
            top += 40f;
            // A timer bar is shown only when TimeLimit is positive. Its fill is TimeLeft /
            // TimeLimit, never narrower than 12 px, and it turns Wrong-coloured below 30%: 6 of 20
            // left is 0.3 and stays Sun, while 5 of 20 is 0.25 and shows Wrong.
            if (game.TimeLimit > 0)
            {
                float left = (float)(game.TimeLeft / game.TimeLimit);
                Rect clock = new(sign.x + 60f, top, sign.width - 120f, 12f);
                Panel(new(clock.x - 3f, clock.y - 3f, clock.width + 6f, clock.height + 6f),
                    new(0.1f, BubbleRise, 0.1f, 0.6f));
                if (left > 0f) Panel(new(clock.x, clock.y, Mathf.Max(12f, clock.width * left), clock.height),
                    left < 0.3f ? Wrong : Sun);
                top += 20f;
            }
            int size = game.Size;
            // The board is square: as wide as the body less 40 and as tall as the space left under
            // top less CardDot, whichever is smaller, but never under 200 even if that runs past
            // the body's bottom.
            float side = Mathf.Max(200f, Mathf.Min(body.width - 40f, body.yMax - top - CardDot));
            Rect board = new(body.center.x - side / 2f, top + 6f, side, side);
            // Outside Solving an extra outer frame shows the outcome: Done-coloured in the Right
            // step, Wrong-coloured otherwise.
            if (!drawing) Panel(new(board.x - 15f, board.y - 15f, board.width + 30f, board.height + 30f),
                solved ? Done : Wrong, true);
            Panel(new(board.x - 10f, board.y - 10f, board.width + 20f, board.height + 20f), SignWood, true);
            Panel(new(board.x - 4f, board.y - 4f, board.width + 8f, board.height + 8f), new(0.3f, BubbleRise, 0.4f, RightPopTime));
            // Cells are indexed row-major: column index % size, row index / size. With size 5,
            // index 7 is column 2, row 1, and Centre gives (board.x + 2.5 cell, board.y + 1.5
            // cell).
            float cell = side / size;
            Vector2 Centre(int index) => new(board.x + (index % size + 0.5f) * cell, board.y + (index / size + 0.5f) * cell);
            Texture2D plinth = MiniArt.Get(FlowArt, "cell");
            for (int index = 0; index < size * size; index++)
            {
                Rect square = new(board.x + index % size * cell + 1f, board.y + index / size * cell + 1f,
                    cell - 2f, cell - 2f);
                ArtSprite(square, plinth, Color.white);
                // Tap options are the cell index plus one, so cell 0 sends option 1. They are
                // registered only while the player is drawing.
                if (drawing) Tap(square, new TapAction { Option = index + 1 });
            }
            // In the Wrong step the stored solution is drawn in place of the player's paths,
            // showing the answer.
            List<int>[] shown = reveal ? game.Solution : game.Paths;
            float radius = cell * 0.34f;
            // Pass 0 draws a dark outline (ink at 45%, radius + 6 wide), pass 1 the ink at the
            // full radius, and pass 2 a thin translucent white highlight at 30% of the radius.
            // Each pass covers every line before the next starts, so all outlines lie under all
            // fills.
            for (int pass = 0; pass < 3; pass++)
            {
                float thick = pass == 0 ? radius + 6f : pass == 1 ? radius : radius * 0.3f;
                for (int index = 0; index < shown.Length; index++)
                {
                    Color ink = FlowInk[index % FlowInk.Length];
                    Color tone = pass == 0 ? new(ink.r * 0.45f, ink.g * 0.45f, ink.b * 0.45f)
                        : pass == 1 ? ink : new(1f, 1f, 1f, 0.35f);
                    List<int> line = shown[index];
                    for (int step = 0; step < line.Count; step++)
                    {
                        Vector2 at = Centre(line[step]);
                        Dot(new(at.x - thick / 2f, at.y - thick / 2f, thick, thick), tone);
                        if (step == 0) continue;
                        Vector2 before = Centre(line[step - 1]);
                        // Each link between consecutive cells is drawn as an axis-aligned bar from
                        // the smaller to the larger centre, thick on the fixed axis. For centres
                        // (100,50) and (140,50), y matches, so the bar is at x 100, y 50 −
                        // thick/2, width 40, height thick.
                        Vector2 low = Vector2.Min(before, at), high = Vector2.Max(before, at);
                        Bar(new(low.x - (low.x == high.x ? thick / 2f : 0f), low.y - (low.y == high.y ? thick / 2f : 0f),
                            low.x == high.x ? thick : high.x - low.x, low.y == high.y ? thick : high.y - low.y), tone);
                    }
                }
            }
            for (int index = 0; index < game.Dots.Length; index++)
            {
                Color ink = FlowInk[index % FlowInk.Length];
                string face = FlowDots[index % FlowDots.Length];
                Texture2D art = face == null ? null : MiniArt.Get(FlowArt, face);
                // A pair counts as wired when the puzzle is solved, or when its path has more than
                // one cell and contains both the first and the last dot of that pair. The length
                // checks keep a Paths array shorter than Dots, or an empty dot list, from being
                // indexed.
                bool wired = solved || (index < game.Paths.Length && game.Paths[index].Count > 1
                    && game.Dots[index].Length > 0 && game.Paths[index].Contains(game.Dots[index][0])
                    && game.Paths[index].Contains(game.Dots[index][^1]));
                float raise;
                // _flowJoinedAt keeps the time each pair became wired, with 0 meaning not wired;
                // pairs beyond its length simply never bounce. It changes only on Repaint. The
                // first wired frame stores the time and, while drawing, sparkles at each of the
                // pair's dots. Unwiring clears it, so joining again replays the effect.
                if (index < _flowJoinedAt.Length)
                {
                    if (Event.current.type == EventType.Repaint)
                    {
                        if (wired && _flowJoinedAt[index] <= 0f)
                        {
                            _flowJoinedAt[index] = now;
                            if (drawing) foreach (int point in game.Dots[index])
                                    Burst(Bits.Sparkles, Centre(point), 6, cell * 0.18f, Color.Lerp(ink, Color.white, 0.4f), 0.7f);
                        }
                        else if (!wired) _flowJoinedAt[index] = 0f;
                    }
                    raise = _flowJoinedAt[index] > 0f ? 1f + BubbleRise * Wobble(now - _flowJoinedAt[index], 5f, 6f) : 1f;
                }
                else raise = 1f;
                foreach (int point in game.Dots[index])
                {
                    Vector2 at = Centre(point);
                    // A dot's half-size is 0.4 of a cell times the bounce scale. Wired dots also
                    // breathe by ±3%, with the pair index as a phase offset so they don't pulse in
                    // step.
                    float out_ = cell * 0.4f * raise * (wired ? 1f + Mathf.Sin(now * 3f + index) * 0.03f : 1f);
                    Rect gem = new(at.x - out_, at.y - out_, 2f * out_, 2f * out_);
                    // With a face texture the sprite is drawn as is; otherwise a gem is built from
                    // three dots: a darkened rim, the ink body and an offset white highlight.
                    if (art != null) ArtSprite(gem, art, Color.white);
                    else
                    {
                        Dot(new(gem.x - 2f, gem.y - 2f, gem.width + 4f, gem.height + 4f),
                            new(ink.r * 0.45f, ink.g * 0.45f, ink.b * 0.45f));
                        Dot(gem, ink);
                        Dot(new(gem.x + out_ * 0.4f, gem.y + out_ * 0.25f, out_ * 0.6f, out_ * 0.4f),
                            new(1f, 1f, 1f, 0.45f));
                    }
                    // The pair number's font size follows the dot size (0.95 × out_), clamped
                    // between MagnetTapRows and 44.
                    OutlinedLabel(new(gem.x, gem.y + out_ * 0.05f, gem.width, gem.height),
                        (index + 1).ToString(), Mathf.Clamp(Mathf.RoundToInt(out_ * 0.95f), MagnetTapRows, 44), Color.white);
                }
            }
            // The star burst is timed from the moment the Right step began. The confetti goes
            // through Once with its key and that same start time.
            if (solved) StarBurst(board.center, board.width * 0.5f, now - _flowStepAt, TouchTextBoost, Sun);
            if (solved && Once("flow.confetti", _flowStepAt))
                Burst(Bits.Confetti, new(board.center.x, board.y), 28, 12f, Sun, 1.1f);
            // Particles are drawn after the board, and the selection halo and cursor frame go on
            // top of them.
            DrawBits();
            if (!drawing) return;
            // A soft pulsing halo on the square where the selected line ends.
            if (game.Selected >= 0 && game.Paths[game.Selected].Count > 0)
            {
                Vector2 at = Centre(game.Paths[game.Selected][^1]);
                float rim = cell * 0.48f;
                // The halo's alpha factor swings 0.35 either side of CardPopSeconds at 6 rad/s.
                float pulse = CardPopSeconds + 0.35f * Mathf.Sin(now * 6f);
                Dot(new(at.x - rim, at.y - rim, 2f * rim, 2f * rim), new(1f, 1f, 1f, 0.4f * pulse));
            }
            // Without touch controls, the cursor square carries its bright frame.
            if (TouchControls.Live) return;
            // The keyboard or pad cursor uses the same row-major mapping, inset 2 px, and is
            // outlined with four 4 px Sun bars.
            Rect focused = new(board.x + game.Cursor % size * cell + 2f, board.y + game.Cursor / size * cell + 2f,
                cell - 4f, cell - 4f);
            Bar(new(focused.x - 2f, focused.y - 2f, focused.width + 4f, 4f), Sun);
            Bar(new(focused.x - 2f, focused.yMax - 2f, focused.width + 4f, 4f), Sun);
            Bar(new(focused.x - 2f, focused.y - 2f, 4f, focused.height + 4f), Sun);
            Bar(new(focused.xMax - 2f, focused.y - 2f, 4f, focused.height + 4f), Sun);
        }

        /// <summary>
        /// Fallback Food Chain drawing without art: a flat grass pond with tufts, creatures and the
        /// player shown as labelled floats, with the same pointer and tap input as the art version.
        /// </summary>
        private void DrawFoodChainPlain(Rect body, MiniGames.FoodChain.FoodChainGame game, ActivityController activity)
        {
            // Stamped with the current frame number on every draw, before any early return; the
            // art version does the same.
            TouchControls.FollowsFingerFrame = Time.frameCount;
            DrawStatus(new(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            if (game.Current == MiniGames.FoodChain.FoodChainGame.Step.Waiting
                || game.Current == MiniGames.FoodChain.FoodChainGame.Step.Done)
            {
                return;
            }
            _catchAsk ??= new(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            bool playing = game.Current == MiniGames.FoodChain.FoodChainGame.Step.Roaming;
            float top = body.y + 70f;
            // The question gets the player's creature name, the eaten count and a fixed goal of 5,
            // the same five that the art version shows as leaves.
            string ask = _text.Format("foodchain.ask", _text.Get(game.MeKey), game.Eaten.ToString(),
                5.ToString());
            Rect signboard = new(body.x + 30f, top, body.width - 60f, _upright ? 130f : 84f);
            Panel(new(signboard.x - 5f, signboard.y - 5f, signboard.width + 10f, signboard.height + 10f), Sun, true);
            Panel(signboard, Ink);
            Rect border = new(signboard.x + 16f, signboard.y + 4f, signboard.width - 32f, signboard.height - 8f);
            // FitStyle is given the text and the inset rectangle to pick the style for the wrapped
            // question.
            UiText.Label(border, ask, FitStyle(_catchAsk, ask, border));
            top = signboard.yMax + 12f;
            if (game.TimeLimit > 0)
            {
                float left = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new(body.x + 80f, top, body.width - BottomLeftBlock, 12f), new(1f, 1f, 1f, MergeSlideTime));
                if (left > 0f) Panel(new(body.x + 80f, top, Mathf.Max(12f, (body.width - BottomLeftBlock) * left), 12f), left < 0.3f ? Wrong : Sun);
                top += 20f;
            }
            // The pond fills the height left under top, less 6 px, but never less than 200.
            Rect pond = new(body.x + 20f, top, body.width - 40f, Mathf.Max(200f, body.yMax - top - 6f));
            Panel(pond, new(BubbleRise, 0.42f, 0.25f), true);
            Bar(new(pond.x + 4f, pond.y + 4f, pond.width - 8f, pond.height - 8f), SnakeGrass);
            // Tufts step across the width in (width − 60) / 12 px steps. Their height comes from
            // tuft × 37 % 100, which scatters them: tuft 3 gives 111 % 100 = 11, so 0.11 of the
            // usable height.
            for (int tuft = 0; tuft < MagnetTapRows; tuft++)
                Bar(new(pond.x + 20f + tuft * (pond.width - 60f) / 12f,
                    pond.y + 16f + tuft * 37 % 100 / 100f * (pond.height - 40f), 26f, 5f), SnakeGrassLight);
            if (playing)
            {
                // On Repaint only, and only when the mouse is inside the pond, its position
                // becomes 0–1 fractions for MoveTo. A mouse a quarter of the way across at
                // mid-height gives MoveTo(0.25, 0.5).
                if (Event.current.type == EventType.Repaint && pond.Contains(Event.current.mousePosition))
                    game.MoveTo((Event.current.mousePosition.x - pond.x) / pond.width,
                        (Event.current.mousePosition.y - pond.y) / pond.height);
                // With touch controls the pond becomes an 8 × 6 grid of 48 tap targets, options 1
                // to 48, column spot % 8 and row spot / 8. Spot 19 is column 3, row 2.
                if (TouchControls.Live)
                {
                    float cellW = pond.width / 8f, cellH = pond.height / 6f;
                    for (int spot = 0; spot < 48; spot++)
                    {
                        Rect square = new(pond.x + spot % 8 * cellW, pond.y + spot / 8 * cellH, cellW, cellH);
                        Tap(square, new TapAction { Option = spot + 1 });
                    }
                }
            }
            // Float width is 15% of the pond width with a 120 px floor (a 1000 px pond gives 150),
            // and height is clamped to 50–84 px.
            float half = Mathf.Max(120f, pond.width * 0.075f * 2f);
            float lift = Mathf.Clamp(pond.height * 0.095f * SplitTextBoost, 50f, 84f);
            // Inside the group, coordinates are pond-local, so creature X and Y fractions multiply
            // by the pond size with no offset. EndGroup must follow before returning.
            GUI.BeginGroup(pond);
            foreach (MiniGames.FoodChain.Creature creature in game.Creatures)
            {
                Rect at = new((float)creature.X * pond.width - half / 2f, (float)creature.Y * pond.height - lift / 2f, half, lift);
                // Hunters turn Wrong-coloured once the player is caught outside Roaming; every
                // other float stays translucent white.
                DrawFloat(at, playing || !creature.Hunter || !game.Caught ? new(1f, 1f, 1f, 0.45f) : Wrong, _text.Get(creature.NameKey));
            }
            // The player's float is 1.12 times the creature size, and the 0.56 offsets (half of
            // 1.12) keep it centred on X and Y.
            Rect fish = new((float)game.X * pond.width - half * 0.56f, (float)game.Y * pond.height - lift * 0.56f, half * 1.12f, lift * 1.12f);
            DrawFloat(fish, Sun, _text.Get(game.MeKey));
            GUI.EndGroup();
        }

        // ───────────────────────── food chain ─────────────────────────
        private void DrawFoodChain(Rect body, MiniGames.FoodChain.FoodChainGame game, ActivityController activity)
        {
            // The art path needs the "name_plate" texture and a true result from MiniBackdrop.
            // FoodPlate reads that texture's size unchecked, so this check must stay ahead of it.
            if (MiniArt.Get(FoodChainArt, "name_plate") == null || !MiniBackdrop(body, FoodChainArt, "background"))
            {
                DrawFoodChainPlain(body, game, activity);
                return;
            }
            TouchControls.FollowsFingerFrame = Time.frameCount;
            DrawStatus(new(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            if (game.Current == MiniGames.FoodChain.FoodChainGame.Step.Waiting
                || game.Current == MiniGames.FoodChain.FoodChainGame.Step.Done)
            {
                return;
            }
            float now = Time.unscaledTime;
            // A step change restarts the step clock, used for the fish's shake and its star burst.
            // A rise in Eaten stamps _foodAteAt, which starts the newest leaf's pop.
            if (game.Current != _foodStep) { _foodStep = game.Current; _foodStepAt = now; }
            if (game.Eaten > _foodEatenSeen) _foodAteAt = now;
            _foodEatenSeen = game.Eaten;
            bool playing = game.Current == MiniGames.FoodChain.FoodChainGame.Step.Roaming;
            bool glad = game.Current == MiniGames.FoodChain.FoodChainGame.Step.Right;
            bool sad = game.Current == MiniGames.FoodChain.FoodChainGame.Step.Wrong;
            float top = body.y + 70f;
            string ask = _text.Format("foodchain.ask", _text.Get(game.MeKey), game.Eaten.ToString(),
                5.ToString());
            float ribbon = Mathf.Min(1100f, body.width - 60f);
            Rect sign = new(body.center.x - ribbon / 2f, top, ribbon, _upright ? 120f : 78f);
            WoodSign(sign, ask, 32);
            top = sign.yMax + 8f;
            Texture2D leaf = MiniArt.Get(FoodChainArt, "leaf");
            if (leaf != null)
            {
                // Five leaf slots, 42 px apart, start 105 px left of centre. Eaten leaves are
                // drawn white and the rest dimmed and translucent.
                float leftmost = body.center.x - 105f;
                for (int step = 0; step < 5; step++)
                {
                    bool eaten = step < game.Eaten;
                    // The newest eaten leaf pops for 0.35 s with scale 1 + 0.35·sin(t / 0.35 · π).
                    // It peaks at 1.35 at 0.175 s and is back to 1 at 0.35 s; the position offsets
                    // keep it centred while it grows.
                    float pop = eaten && step == game.Eaten - 1 && now - _foodAteAt < 0.35f
                        ? 1f + 0.35f * Mathf.Sin((now - _foodAteAt) / 0.35f * Mathf.PI) : 1f;
                    ArtSprite(new(leftmost + step * 42f + PictureNameHeight * (1f - pop) / 2f, top + PictureNameHeight * (1f - pop) / 2f,
                            PictureNameHeight * pop, PictureNameHeight * pop),
                        leaf, eaten ? Color.white : new(BubbleRise, BubbleRise, BubbleRise, 0.45f));
                }
                top += 40f;
            }
            if (game.TimeLimit > 0)
            {
                float left = (float)(game.TimeLeft / game.TimeLimit);
                Rect clock = new(body.x + 80f, top, body.width - BottomLeftBlock, 12f);
                Panel(new(clock.x - 3f, clock.y - 3f, clock.width + 6f, clock.height + 6f),
                    new(0.15f, BubbleRise, 0.35f, 0.6f));
                if (left > 0f) Panel(new(clock.x, clock.y, Mathf.Max(12f, clock.width * left), clock.height),
                    left < 0.3f ? Wrong : Sun);
                top += 20f;
            }
            Rect lake = new(body.x + 20f, top, body.width - 40f, Mathf.Max(200f, body.yMax - top - 6f));
            // In the Right or Wrong step a frame around the lake shows the outcome colour.
            if (glad || sad)
                Panel(new(lake.x - 5f, lake.y - 5f, lake.width + 10f, lake.height + 10f), glad ? Done : Wrong, true);
            Panel(lake, new(1f, 1f, 1f, MergeSlideTime));
            // Pointer and touch input match the plain version: mouse fractions go to MoveTo on
            // Repaint, and touch gets an 8 × 6 grid of 48 taps.
            if (playing)
            {
                if (Event.current.type == EventType.Repaint && lake.Contains(Event.current.mousePosition))
                    game.MoveTo((Event.current.mousePosition.x - lake.x) / lake.width,
                        (Event.current.mousePosition.y - lake.y) / lake.height);
                if (TouchControls.Live)
                {
                    float cellW = lake.width / 8f, cellH = lake.height / 6f;
                    for (int spot = 0; spot < 48; spot++)
                    {
                        Rect square = new(lake.x + spot % 8 * cellW, lake.y + spot / 8 * cellH, cellW, cellH);
                        Tap(square, new TapAction { Option = spot + 1 });
                    }
                }
            }
            float half = Mathf.Max(120f, lake.width * 0.075f * 2f);
            float lift = Mathf.Clamp(lake.height * 0.095f * SplitTextBoost, 50f, 84f);
            GUI.BeginGroup(lake);
            // item counts creatures and drives both the size cycle and the bob phase. It is
            // advanced inside the bob line, before a possible skip, so skipped plates still use up
            // their index.
            int item = 0;
            foreach (MiniGames.FoodChain.Creature creature in game.Creatures)
            {
                Rect plate = new((float)creature.X * lake.width - half / 2f, (float)creature.Y * lake.height - lift / 2f, half, lift);
                // Plates are scaled around their centre by 0.88, 0.96, 1.04 or 1.12 in a repeating
                // cycle of four, then bob ±2 px with a per-item phase.
                float size = 0.88f + 0.08f * (item % 4);
                plate = new(plate.center.x - plate.width * size / 2f, plate.center.y - plate.height * size / 2f,
                    plate.width * size, plate.height * size);
                plate.y += Mathf.Sin(now * 3f + item++) * 2f;
                bool wrong = !playing && creature.Hunter && game.Caught;
                // overLeft is how far a plate pokes out: on the left, past a margin of 0.4 × the
                // float width; on the right, past the lake edge. The plate fades to nothing over
                // half the float width of overrun and is skipped below 0.02. With a float width of
                // 150, x = 30 gives 0.6, and x = −15 gives 0 and is skipped.
                float overLeft = Mathf.Max(-plate.x + half * 0.4f, plate.xMax - lake.width);
                float flee = overLeft > 0f ? Mathf.Clamp01(1f - overLeft / (half * 0.5f)) : 1f;
                if (flee <= 0.02f) continue;
                // GUI.color alpha is multiplied by the fade for this plate only and restored
                // after, so later plates and the fish are not faded.
                Color was = GUI.color;
                GUI.color = new(was.r, was.g, was.b, was.a * flee);
                if (wrong)
                    Dot(new(plate.center.x - plate.width * CardPopSeconds, plate.center.y + plate.height * 0.1f,
                        plate.width * 1.1f, plate.height * 0.7f), new(Wrong.r, Wrong.g, Wrong.b, 0.6f + 0.3f * Mathf.Sin(now * 10f)));
                FoodPlate(plate, creature.NameKey, wrong ? new(1f, 0.6f, CardPopSeconds) : Color.white);
                GUI.color = was;
            }
            // In the Wrong step the fish shakes ±5 px sideways at 40 rad/s for the first 0.6 s
            // after the step began.
            float wag = sad && now - _foodStepAt < 0.6f ? Mathf.Sin(now * 40f) * 5f : 0f;
            Rect fish = new((float)game.X * lake.width - half * 0.56f + wag, (float)game.Y * lake.height - lift * 0.56f,
                half * 1.12f, lift * 1.12f);
            // A pulsing Sun-coloured glow is drawn under the player's plate, its alpha swinging
            // between 0.35 × 0.75 and 0.85 × 0.75.
            float glow = 0.6f + 0.25f * Mathf.Sin(now * 5f);
            Dot(new(fish.center.x - fish.width * CardPopSeconds, fish.center.y + fish.height * 0.1f,
                fish.width * 1.1f, fish.height * 0.7f), new(Sun.r, Sun.g, Sun.b, glow * 0.75f));
            FoodPlate(fish, game.MeKey, Color.white);
            if (glad) StarBurst(fish.center, fish.width * 0.7f, now - _foodStepAt, 1f, Sun);
            GUI.EndGroup();
        }

        // Creatures with a drawing get the picture over a small nameboard; the rest get their name on a plate.
        private void FoodPlate(Rect at, string nameKey, Color tint)
        {
            // Draws a creature either as a picture over a nine-sliced nameboard, or as a name on a
            // plate widened to fit its text. The name_plate texture is used without a null check,
            // so callers must make sure it exists.
            Texture2D badge = MiniArt.Get(FoodChainArt, "name_plate");
            // Picture keys come from removing the "order.food." prefix. "sparrow" uses the "bird"
            // texture, and any other key gets an empty face and no picture.
            string face = nameKey != null && nameKey.StartsWith("order.food.")
                ? nameKey.Substring("order.food.".Length) : string.Empty;
            Texture2D art = face == "sparrow" ? MiniArt.Get(FoodChainArt, "bird")
                : face.Length > 0 ? MiniArt.Get(FoodChainArt, face) : null;
            // The style is shared across calls, and callers create copies from it, so wrap and
            // text colour are set again on every call.
            _foodPlateText ??= new GUIStyle(_resultTitle) { fontSize = PaddlesTapColumns, wordWrap = false, alignment = TextAnchor.MiddleCenter };
            _foodPlateText.wordWrap = false;
            _foodPlateText.normal.textColor = SignInk;
            string words = _text.Get(nameKey);
            if (art != null)
            {
                // The drawing stands over the plate's spot with its own nameboard under it.
                float pictureH = at.height * 2.1f;
                float pictureW = pictureH * art.width / (float)art.height;
                if (pictureW > at.width * 1.25f) { pictureW = at.width * 1.25f; pictureH = pictureW * art.height / (float)art.width; }
                Rect note = new(at.center.x - pictureW / 2f, at.center.y + at.height * 0.35f - pictureH, pictureW, pictureH);
                // The tag font follows the plate height (0.36 ×) and is clamped between 26 (or
                // TowerDropTap when not upright) and 28.
                var tagStyle = new GUIStyle(_foodPlateText)
                {
                    fontSize = Mathf.Clamp(Mathf.RoundToInt(at.height * 0.36f), _upright ? 26 : TowerDropTap, 28),
                };
                // The tag is the text width plus 28 px and 1.45 times the font size tall, and it
                // overlaps the picture's bottom by 30% of its height.
                float tagW = tagStyle.CalcSize(new(words)).x + 28f;
                float tagH = tagStyle.fontSize * 1.45f;
                Rect tag = new(at.center.x - tagW / 2f, note.yMax - tagH * 0.3f, tagW, tagH);
                // A soft shadow under the picture.
                Dot(new(at.center.x - pictureW * 0.38f, note.yMax - pictureH * 0.08f,
                    pictureW * 0.76f, pictureH * 0.14f), new(0f, 0.15f, 0f, 0.22f * tint.a));
                ArtSprite(note, art, tint);
                // The nameboard is nine-sliced from the whole name_plate texture with borders of
                // 50 and CardPad, scaled so the texture height matches the tag height.
                ArtSliceSource(tag, badge, new(0f, 0f, badge.width, badge.height), 50f, CardPad, 50f, CardPad, tag.height / badge.height);
                UiText.Label(new(tag.x + 8f, tag.y, tag.width - 16f, tag.height), words, tagStyle);
                return;
            }
            var style = new GUIStyle(_foodPlateText)
            {
                fontSize = Mathf.Clamp(Mathf.RoundToInt(at.height * 0.5f), 24, 34),
            };
            // A plain plate grows around its centre when the text, plus 24% of the plate width and
            // 8 px, is wider than the plate.
            float full = style.CalcSize(new(words)).x + at.width * 0.24f + 8f;
            if (full > at.width)
                at = new(at.center.x - full / 2f, at.y, full, at.height);
            float scale = at.height / badge.height;
            ArtSliceSource(at, badge, new(0f, 0f, badge.width, badge.height), 50f, CardPad, 50f, CardPad, scale);
            Rect wordsRect = new(at.x + at.width * MergeSlideTime, at.y + at.height * MoleDizzy, at.width * 0.76f, at.height * 0.68f);
            // The font drops 2 points at a time until the text fits or the size is 18 or less, so
            // an odd starting size can end at 17.
            while (style.fontSize > 18 && style.CalcSize(new(words)).x > wordsRect.width)
                style.fontSize -= 2;
            UiText.Label(wordsRect, words, style);
        }

        /// <summary>
        /// Draws a conveyor belt with top and bottom rails and a row of rollers under it, every 64
        /// px from 32 px in. Each roller's cross turns by travel × 0.06 radians: travel 100 gives 6
        /// rad, about 344°.
        /// </summary>
        private void DrawBeltBodyPlain(Rect belt, float travel)
        {
            Panel(new(belt.x - 6f, belt.y - 6f, belt.width + 12f, belt.height + 12f), RailDark, true);
            Panel(belt, Rubber);
            // The rails for real, so the rollers read as a track under moving things.
            Bar(new(belt.x - 6f, belt.y - 6f, belt.width + 12f, 7f), Rail);
            Bar(new(belt.x - 6f, belt.yMax - 1f, belt.width + 12f, 7f), Rail);
            // Rollers are drawn only on Repaint and only when _circleTexture exists; the rails
            // above are drawn in every case.
            if (Event.current.type != EventType.Repaint || _circleTexture == null) return;
            Color was = GUI.color;
            float turn = travel * 0.06f;
            for (float x = belt.x + 32f; x < belt.xMax; x += 64f)
            {
                Vector2 roller = new(x, belt.yMax + 4f);
                GUI.color = RailDark;
                GUI.DrawTexture(new(roller.x - 13f, roller.y - 13f, 26f, 26f), _circleTexture);
                GUI.color = Rail;
                GUI.DrawTexture(new(roller.x - 10f, roller.y - 10f, 20f, 20f), _circleTexture);
                // The matrix is saved and restored around each roller, so one roller's rotation
                // doesn't add onto the next.
                Matrix4x4 saved = GUI.matrix;
                GUIUtility.RotateAroundPivot(turn * Mathf.Rad2Deg, roller);
                GUI.color = RailDark;
                GUI.DrawTexture(new(roller.x - 8f, roller.y - 1.5f, 16f, 3f), Texture2D.whiteTexture);
                GUI.DrawTexture(new(roller.x - 1.5f, roller.y - 8f, 3f, 16f), Texture2D.whiteTexture);
                GUI.matrix = saved;
            }
            // The tint is restored so drawing after the belt is not left in the rail colour.
            GUI.color = was;
        }

        // Two striped posts, so the window reads as a window instead of a hole in the sky.
        private void DrawWindowPosts(Rect frame)
        {
            // The posts are 12 px wide, one 14 px left of the frame and one 2 px right of it, and
            // reach 8 px past it at top and bottom. Sun stripes 8 px tall repeat every 16 px and
            // stop at least 6 px short of the post's bottom.
            for (int side = 0; side < 2; side++)
            {
                Rect post = new(side == 0 ? frame.x - 14f : frame.xMax + 2f, frame.y - 8f, 12f, frame.height + 16f);
                Bar(post, Ink);
                for (float y = post.y; y < post.yMax - 6f; y += 16f)
                    Bar(new(post.x + 1f, y, post.width - 2f, 8f), Sun);
            }
        }
    }
}
