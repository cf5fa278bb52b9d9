using System;
using DralaRia.Content;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Games;
using DralaRia.MiniGames.Order;
using DralaRia.MiniGames.Snake;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        // The slide puzzle in its art: the pipe board centred in the body, the tap tile on the left,
        // the tank on the right and the brain bot beside it. Without the art it falls back to the plain greybox.
        private void DrawSlide(Rect body, SlideGame game, ActivityController activity)
        {
            Texture2D plain = MiniArt.Get(SlideArt, "tile_plain");
            Texture2D straight = MiniArt.Get(SlideArt, "pipe_straight");
            if (plain == null || straight == null || !MiniBackdrop(body, SlideArt, "background"))
            {
                DrawSlidePlain(body, game, activity);
                return;
            }
            float now = Time.unscaledTime;
            DrawStatusArt(body, activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            // Sit just below the puzzle-start sign's box, not on top of it.
            float y = StatusBelowSign(body, body.y + 84f);

            // The moves left, tinted once only two remain.
            string moves = _text.Format("minigame.moves_left", game.MovesLeft.ToString());
            OutlinedLabel(new Rect(body.x + 30f, y, body.width - 60f, 36f), moves, 28,
                game.MovesLeft <= 2 ? new Color(1f, 0.8f, 0.5f) : Color.white);
            y += 42f;

            // The design area: the board plus a tile each side for the tap and the tank,
            // scaled to fit the body, with cells no larger than 150.
            int cols = game.Width;
            int rows = game.Height;
            Rect area = new Rect(body.x + 16f, y, body.width - 32f, Mathf.Max(200f, body.yMax - y - 10f));
            float extraWidth = _upright ? 0f : 1.8f; // landscape reserves the brain bot's column
            float designWidth = cols + 2.2f + extraWidth;
            // Upright leaves the bottom quarter of the area to the brain bot.
            float cell = Mathf.Min(new[] { area.width / designWidth, (area.height - (_upright ? area.height * 0.24f : 0f)) / rows, 150f });
            float boardW = cell * cols;
            float boardH = cell * rows;
            float designW = cell * designWidth;
            // The board starts 1.1 cells in from the left of the design width, which leaves room
            // for the tap tile at -1.05 cells. Vertically it is centred in the whole area, or in
            // the top 76% when upright.
            Vector2 origin = new Vector2(area.center.x - designW / 2f + cell * 1.1f, area.y + ((_upright ? area.height * 0.76f : area.height) - boardH) / 2f);

            // Sound memory: a slide when a tile moved, a pour when more pipes got wet, a splash
            // when the tank fills — each compared with the last state seen.
            int area_cells = cols * rows;
            // Each state check compares with what the last frame saw. A shorter move count means
            // the board was reset, so resync without playing any sound.
            if (_slideSeen.Length != area_cells || game.Board.Moves < _slideMovesSeen)
            {
                // A new board (its size changed or the move count went back): take its state as seen.
                _slideSeen = new int[area_cells];
                for (int i = 0; i < area_cells; i++)
                {
                    // A hole is stored as -1 so the move check below can tell a cell that emptied
                    // from one that filled; tile masks are never negative.
                    _slideSeen[i] = game.IsHole(i % cols, i / cols) ? -1 : game.Tile(i % cols, i / cols);
                }
                _slideMovesSeen = game.Board.Moves;
                // Zeroing the wet count makes the next frame's count set a baseline without a pour
                // sound, because a pour needs a previous count above zero.
                _slideWetSeen = 0;
                _slideFullSeen = game.TankFilled;
            }
            if (game.Board.Moves != _slideMovesSeen)
            {
                int from = -1, to = -1;
                for (int i = 0; i < area_cells; i++)
                {
                    bool hole = game.IsHole(i % cols, i / cols);
                    // The cell that just became a hole is where the tile came from, and the cell
                    // that stopped being one is where it went. With exactly one hole, one move
                    // gives exactly one of each.
                    if (hole && _slideSeen[i] >= 0) from = i;
                    if (!hole && _slideSeen[i] < 0) to = i;
                }
                // If the move count changed but no single tile moved (for example, several moves
                // between frames), the state is only resynced and no glide or sound plays.
                if (from >= 0 && to >= 0)
                {
                    _slideFrom = from;
                    _slideTo = to;
                    _slideAt = now;
                    ArtSound.Play("fx.slide", 0.6f, UnityEngine.Random.Range(0.95f, 1.1f), 0.06f);
                }
                for (int i = 0; i < area_cells; i++)
                {
                    _slideSeen[i] = game.IsHole(i % cols, i / cols) ? -1 : game.Tile(i % cols, i / cols);
                }
                _slideMovesSeen = game.Board.Moves;
            }
            int wet = 0;
            for (int i = 0; i < area_cells; i++) if (!game.IsHole(i % cols, i / cols) && game.IsWet(i % cols, i / cols)) wet++;
            // The sound plays only when the count rises from a nonzero baseline, so the first wet
            // pipes after a reset are silent.
            if (wet > _slideWetSeen && _slideWetSeen > 0) ArtSound.Play("fx.pour", 0.5f, 1.1f, 0.15f);
            _slideWetSeen = wet;
            if (game.TankFilled && !_slideFullSeen)
            {
                _slideFullAt = now;
                ArtSound.Play("fx.splash", 0.9f, 1f, 0.06f);
            }
            _slideFullSeen = game.TankFilled;

            // Board mount, the empty tile under every cell, then pipes over it.
            Panel(new Rect(origin.x - 8f, origin.y - 8f, boardW + 16f, boardH + 16f), new Color(0.30f, 0.18f, 0.10f, 0.9f), shadow: true);
            Texture2D empty = MiniArt.Get(SlideArt, "tile_empty");
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    ArtSprite(new Rect(origin.x + c * cell, origin.y + r * cell, cell, cell), empty ?? plain, empty != null ? Color.white : new Color(0.30f, 0.2f, 0.15f));
                }
            }
            // The moved tile glides from its old cell to its new one over 0.14 seconds.
            float slideT = Mathf.Clamp01((now - _slideAt) / 0.14f);
            for (int row = 0; row < rows; row++)
            {
                for (int col = 0; col < cols; col++)
                {
                    if (game.IsHole(col, row)) continue;
                    Rect cellRect = new Rect(origin.x + col * cell, origin.y + row * cell, cell, cell);
                    // Only the tile that moved last is drawn part way along, and only until the
                    // 0.14 s glide ends. A start of -1 means no glide has been recorded yet.
                    if (row * cols + col == _slideTo && slideT < 1f && _slideFrom >= 0)
                    {
                        Rect from = new Rect(origin.x + (_slideFrom % cols) * cell, origin.y + (_slideFrom / cols) * cell, cell, cell);
                        float k = Ease(slideT);
                        cellRect = new Rect(Mathf.Lerp(from.x, cellRect.x, k), Mathf.Lerp(from.y, cellRect.y, k), cell, cell);
                    }
                    DrawSlideTile(cellRect, game.Tile(col, row), game.IsWet(col, row), plain);
                }
            }

            // The tap tile left of the source row, the tank right of the tank row.
            Texture2D popup = MiniArt.Get(SlideArt, "tap_tile");
            Rect source = new Rect(origin.x - cell * 1.05f, origin.y + game.SourceRow * cell, cell, cell);
            if (popup != null)
            {
                ArtSprite(source, popup, Color.white);
            }
            Rect tank = new Rect(origin.x + boardW + cell * 0.05f, origin.y + game.TankRow * cell, cell, cell);
            // Seconds since the tank filled. It drives the squash wobble, the splash fade and the
            // bot's hop, so it only means something while the tank is full.
            float fill = now - _slideFullAt;
            if (game.TankFilled)
            {
                ArtSprite(tank, plain, Color.white); // the plain tile under the full tank
                Texture2D tankImage = MiniArt.Get(SlideArt, "tank_full");
                float bump = 0.1f * Wobble(fill, 3f, 7f);
                if (tankImage != null)
                {
                    ArtSquash(tank, tankImage, new Vector2(tank.center.x, tank.yMax), 1f + bump, 1f - bump, 0f, Color.white);
                }
                Texture2D splash = MiniArt.Get(SlideArt, "splash");
                if (splash != null && fill < 0.6f)
                {
                    float splashSize = cell * (1f + fill);
                    // The splash grows from one cell to 1.6 cells over 0.6 s. Its alpha stays full
                    // until 0.3 s, then fades to zero at 0.6 s.
                    ArtSprite(new Rect(tank.center.x - splashSize / 2f, tank.y - splashSize * 0.55f, splashSize, splashSize * splash.height / splash.width), splash, new Color(1, 1, 1, Mathf.Clamp01((0.6f - fill) / 0.3f)));
                }
                // Once keyed on the fill time, so the drop burst fires a single time per filling
                // rather than every frame.
                if (Once("slide.full", _slideFullAt)) Burst(Bits.Drops, tank.center, 14, Mathf.Max(8f, cell * 0.08f), new Color(0.45f, 0.75f, 1f), Mathf.Max(1f, cell / 110f));
            }
            else
            {
                Texture2D empty_tank = MiniArt.Get(SlideArt, "tank_tile_empty");
                if (empty_tank != null)
                {
                    ArtSprite(tank, empty_tank, Color.white);
                }
            }

            // The brain bot — beside the tank in landscape, in the open space below the board
            // in upright. Hopping once the tank is full, bobbing the rest of the time.
            Texture2D bot = MiniArt.Get(SlideArt, game.TankFilled ? "brain_bot_cheer" : "brain_bot") ?? MiniArt.Get(SlideArt, "brain_bot");
            if (bot != null)
            {
                float size = _upright ? Mathf.Min(area.height * 0.22f, area.width * 0.4f) : Mathf.Min(cell * 1.7f, area.height * 0.35f);
                Vector2 feet = _upright ? new Vector2(area.center.x, area.yMax - size * 0.55f) : new Vector2(tank.xMax + size * 0.62f, origin.y + boardH - size * 0.55f);
                float bob = game.TankFilled ? -Mathf.Abs(Mathf.Sin(fill * 8f)) * size * 0.1f : Mathf.Sin(now * 2f) * 3f;
                ArtSprite(new Rect(feet.x - size / 2f, feet.y - size / 2f + bob, size, size * bot.height / bot.width), bot, Color.white);
            }
            DrawBits();
        }

        // One slide tile, from its mask of open sides. The art of whichever design pipe matches
        // the mask in some quarter turn, drawn turned by that much; otherwise drawn bars.
        private void DrawSlideTile(Rect rect, int mask, bool wet, Texture2D plain)
        {
            if (mask == 0) { ArtSprite(rect, plain, Color.white); return; }
            for (int p = 0; p < SlidePipes.Length; p++)
            {
                // Each design pipe's mask is turned up to three quarter turns; the turn count at
                // the first match is how far its art is rotated.
                int rot = SlidePipes[p].rot;
                for (int k = 0; k < 4; k++)
                {
                    if (rot == mask)
                    {
                        Texture2D art = MiniArt.Get(SlideArt, SlidePipes[p].variant + (wet ? "_wet" : string.Empty)) ?? MiniArt.Get(SlideArt, SlidePipes[p].variant);
                        // A matching mask with no art stops this pipe's search and falls through
                        // to the bar drawing, unless a later pipe matches with art.
                        if (art == null) break;
                        if (k == 0) { ArtSprite(rect, art, Color.white); return; }
                        ArtSpriteTurned(rect, art, rect.center, k * 90f, Color.white);
                        return;
                    }
                    rot = SlideTurn(rot);
                }
            }
            // No matching art: the plain tile with a bar for each open side.
            ArtSprite(rect, plain, Color.white);
            Color tone = wet ? Water : Pipe;
            Vector2 c = rect.center;
            float thick = rect.width * 0.22f;
            float half = rect.width / 2f;
            // Bit 1 is top, 4 bottom, 8 left and 2 right. Each bar runs from the centre to its
            // edge and overlaps half the bar thickness so the joints close.
            if ((mask & 1) != 0) Bar(new Rect(c.x - thick / 2f, rect.y, thick, half + thick / 2f), tone);
            if ((mask & 4) != 0) Bar(new Rect(c.x - thick / 2f, c.y - thick / 2f, thick, half + thick / 2f), tone);
            if ((mask & 8) != 0) Bar(new Rect(rect.x, c.y - thick / 2f, half + thick / 2f, thick), tone);
            if ((mask & 2) != 0) Bar(new Rect(c.x - thick / 2f, c.y - thick / 2f, half + thick / 2f, thick), tone);
        }

        // A quarter turn clockwise: top (1) to right (2) to bottom (4) to left (8) to top.
        private static int SlideTurn(int mask)
        {
            int turned = 0;
            if ((mask & 1) != 0) turned |= 2;
            if ((mask & 2) != 0) turned |= 4;
            if ((mask & 4) != 0) turned |= 8;
            if ((mask & 8) != 0) turned |= 1;
            return turned;
        }

        // The snake game in plain greybox: prompt card, the order eaten so far, the timer bar,
        // the grass board, the snake and the food.
        private void DrawSnakePlain(Rect body, SnakeGame game)
        {
            OrderPuzzle puzzle = game.Puzzle;
            if (_catchAsk == null)
            {
                _catchAsk = new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            }

            bool eating = game.Current == SnakeGame.Step.Right;
            // The game is told the board orientation, so that its direction mapping matches the
            // way the squares are laid across when upright.
            game.Sideways = _upright;

            // The prompt card, taller when upright.
            float top = body.y + 70f;
            string item = _text.Get("snake." + puzzle.PromptKey);
            Rect ask = new Rect(body.x + 30f, top, body.width - 60f, _upright ? 110f : 76f);
            Panel(new Rect(ask.x - 5f, ask.y - 5f, ask.width + 10f, ask.height + 10f), Sun, shadow: true);
            Panel(ask, Ink);
            Rect askText = new Rect(ask.x + 16f, ask.y + 4f, ask.width - 32f, ask.height - 8f);
            UiText.Label(askText, item, FitStyle(_catchAsk, item, askText));
            top = ask.yMax + 10f;

            // Eaten so far, in the order to eat them. Before the first bite, while the snake
            // waits for a move, the line reads as the start call instead.
            string eaten = game.Eaten == 0 && !game.Moving && eating
                ? _text.Get("snake.go")
                : string.Join("  <  ", puzzle.Items.GetRange(0, game.Eaten))
                  + (game.Eaten < puzzle.Items.Count && game.Eaten > 0 ? "  <  …" : string.Empty);
            UiText.Label(new Rect(body.x + 30f, top, body.width - 60f, 30f), eaten, new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter });

            top += 34f;
            if (game.TimeLimit > 0d)
            {
                float left = (float)(game.TimeLeft / game.TimeLimit);
                Rect bar = new Rect(body.x + 80f, top, body.width - 160f, 12f);
                Panel(bar, new Color(1, 1, 1, 0.12f));
                if (left > 0f)
                {
                    // The bar keeps at least 12 px of width while any time remains, and turns the
                    // wrong tint below 30%.
                    Panel(new Rect(bar.x, bar.y, Mathf.Max(12f, bar.width * left), bar.height), left < 0.3f ? Wrong : Sun);
                }

                top += 20f;
            }

            // The grass cell must stay SQUARE or the checkerboard pattern flattens into stripes; the
            // board is allowed to be a different SHAPE (portrait) by laying out its squares across.
            int cols = _upright ? 7 : 9;
            int rows = _upright ? 9 : 7;
            Rect grassArea = new Rect(body.x + 16f, top, body.width - 32f, Mathf.Max(200f, body.yMax - top - 6f));
            float cell = Mathf.Min(grassArea.width / cols, grassArea.height / rows);
            Rect board = new Rect(grassArea.center.x - cell * cols / 2f, grassArea.y + (grassArea.height - cell * rows) / 2f, cell * cols, cell * rows);

            // The grass board as a checkerboard; while eating, every square is a tap target.
            Panel(new Rect(board.x - 6f, board.y - 6f, board.width + 12f, board.height + 12f), new Color(0.2f, 0.42f, 0.25f), shadow: true);
            // 63 is the full 9x7 grid that SnakeCell indexes. Tap options are 1-based, so square 0
            // sends option 1.
            for (int square = 0; square < 63; square++)
            {
                Rect cellRect = SnakeCell(board, cell, square);
                // The parity is taken from the 9-wide logical row, so the checker pattern holds in
                // either orientation.
                Bar(cellRect, (square % 9 + square / 9) % 2 == 0 ? SnakeGrass : SnakeGrassLight);
                if (eating)
                {
                    Tap(cellRect, new TapAction { Option = square + 1 });
                }
            }

            // The body — head first; every part between two squares sits between their
            // centres, so there's no gap to show while the tail is still catching up.
            float glide = (float)game.Glide;
            // The head is drawn last, so it sits on top of the body.
            for (int part = game.Body.Count - 1; part >= 0; part--)
            {
                Vector2 here = SnakeCell(board, cell, game.Body[part]).center;
                if (part + 1 < game.Body.Count)
                {
                    // Each part is drawn between the next part's square and its own, with glide
                    // going from 0 to 1. Example: glide 0.5 puts it halfway between the two
                    // centres.
                    here = Vector2.Lerp(SnakeCell(board, cell, game.Body[part + 1]).center, here, glide);
                }

                float size = cell * (part == 0 ? 0.47f : 0.40f);
                Dot(new Rect(here.x - size, here.y - size, 2f * size, 2f * size), part == 0 ? SnakeHead : SnakeSkin);
                if (part == 0)
                {
                    Dot(new Rect(here.x - size * 0.55f, here.y - size * 0.45f, size * 0.42f, size * 0.42f), Ink);
                    Dot(new Rect(here.x + size * 0.13f, here.y - size * 0.45f, size * 0.42f, size * 0.42f), Ink);
                }
            }

            // The food, each with its item's word; the wrong pick tinted.
            for (int i = 0; i < game.Food.Count; i++)
            {
                // A negative food square is skipped; index i also picks the item's word, so the
                // Food and Items lists line up by position.
                if (game.Food[i] < 0) continue;
                Rect cellRect = SnakeCell(board, cell, game.Food[i]);
                Rect item_ = new Rect(cellRect.x + cell * 0.07f, cellRect.y + cell * 0.15f, cell * 0.86f, cell * 0.7f);
                DrawFloat(item_, i == game.Mistake ? Wrong : new Color(1, 1, 1, 0.5f), puzzle.Items[i]);
            }
        }

        // A square's rect on the drawn board: nine squares to a line, the lines laid across when upright.
        private Rect SnakeCell(Rect board, float size, int square)
        {
            int step = square % 9;
            int line = square / 9;
            // Upright swaps the axes: a line of nine becomes a column, which turns 9x7 into 7x9.
            return _upright
                ? new Rect(board.x + line * size, board.y + step * size, size, size)
                : new Rect(board.x + step * size, board.y + line * size, size, size);
        }
    }
}
