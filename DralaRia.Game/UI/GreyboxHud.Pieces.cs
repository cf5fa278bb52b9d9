/*
 * Draws three mini-game screens for the HUD: an art piano keyboard with beat dots, a falling-piece
 * board in a plain and an art version, and the quiz backdrop and question panel. Each art drawer
 * first checks that its sprites and backdrop are available, and otherwise hands the whole screen
 * to a plain drawer. The game drawers share the status and progress header, then stop early when
 * there is no round or the game is in Listen or Done. Player input is registered as TapAction
 * options over key cells or button columns. The art piece drawer keeps the last step, its start
 * time, the piece's column and a shape key in fields, so sounds and landing, shake and turn
 * animations can follow changes across repaints.
 */
using System.Collections.Generic;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Pieces;
using DralaRia.MiniGames.Piano;
using DralaRia.MiniGames.Questions;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        // ---- Music: piano & beat -------------------------------------------------

        /// <summary>Art music keyboard + beat in the picture-book idiom (art/mockup-piano.png).</summary>
        private void DrawPiano(Rect body, PianoGame game, ActivityController activity)
        {
            // The backdrop is tried only when both key sprites exist; if any of the three checks
            // fails, the plain keyboard draws the whole screen instead.
            if (MiniArt.Get(PianoArt, "key_white") == null || MiniArt.Get(PianoArt, "key_black") == null ||
                !MiniBackdrop(body, PianoArt, "background"))
            {
                DrawPianoPlain(body, game, activity);
                return;
            }

            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            PianoRound round = game.Round;
            // Only the status and progress show before a round exists and during Listen or Done.
            if (round is null || game.Current == PianoGame.Step.Listen || game.Current == PianoGame.Step.Done)
            {
                return;
            }

            bool playing = game.Current == PianoGame.Step.Play;
            bool showing = game.Current == PianoGame.Step.Show;
            float y = body.y + 84f;
            if (game.TimeLimit > 0 && playing)
            {
                // frac is the fraction of time remaining, e.g. 2 of 10 seconds gives 0.2. The fill
                // keeps at least 12 px so a nearly empty bar stays visible. Below 0.3 it turns
                // Wrong, otherwise Sun.
                float frac = (float)(game.TimeLeft / game.TimeLimit);
                Rect track = new(body.x + 80f, y, body.width - 160f, 12f);
                Panel(new Rect(track.x - 3, track.y - 3, track.width + 6, track.height + 6), new Color(0.25f, 0.12f, 0.2f, 0.6f));
                if (frac > 0f)
                {
                    Panel(new Rect(track.x, track.y, Mathf.Max(12f, track.width * frac), track.height), frac < 0.3f ? Wrong : Sun);
                }
            }

            y += 24f;
            int count = round.Tune.Count;
            int sounding = game.Sounding;
            // The dots fill up to game.Progress only during Play or Pass; in Show every dot is
            // empty.
            int filled = playing || game.Current == PianoGame.Step.Pass ? game.Progress : 0;
            Texture2D dot = MiniArt.Get(PianoArt, "beat_dot");
            Texture2D dotFilled = MiniArt.Get(PianoArt, "beat_dot_filled");
            for (int i = 0; i < count; i++)
            {
                // Dots sit on a 50 px pitch centred on the body, and the +6 centres each 38 px dot
                // in its 50 px slot. For 4 dots, the first starts at centre − 100 + 6.
                Rect d = new(body.center.x - count * 50f / 2f + 6f + i * 50f, y, 38f, 38f);
                bool on = i < filled;
                Texture2D sprite = on ? dotFilled : dot;
                if (sprite != null)
                {
                    ArtSprite(d, sprite, on ? new Color(0.55f, 1f, 0.55f) : new Color(1f, 1f, 1f, 0.8f));
                }
            }

            y += 48f;
            float controls = MusicButtonsHeight;
            // The replay button appears only while playing, before the first note and before any
            // replay has been used.
            if (playing && game.Progress == 0 && game.Replays == 0)
            {
                MusicButtons(
                    PianoArt,
                    new Rect(body.x, y, body.width, controls),
                    new List<(string, string, int)> { ("button_listen", _text.Get("piano.again"), 200) });
            }

            y += controls + 6f;
            int whites = 0;
            foreach (int key in round.Keys)
            {
                if (!PianoMaker.IsBlack(key))
                {
                    whites++;
                }
            }

            // labelled is true whenever the round has at least one black key. In that case a white
            // key's tap area shrinks to its lower 40%, so it does not overlap the black keys drawn
            // over the top 58%.
            bool labelled = whites < round.Keys.Count;
            float keysHeight = Mathf.Max(200f, body.yMax - y - 8f);
            // Key width fits all white keys in the body less 40 px, capped at LineHeight when
            // upright or 130 otherwise. For example, 840 px with 8 white keys gives 100.
            float keyWidth = Mathf.Min((body.width - 40f) / whites, _upright ? LineHeight : 130f);
            float pianoHeight = Mathf.Min(keysHeight, keyWidth * (_upright ? 3.2f : 2.6f));
            // The keyboard is centred horizontally and centred vertically within the space left
            // below the controls.
            Rect keys = new(body.center.x - keyWidth * whites / 2f, y + (keysHeight - pianoHeight) / 2f, keyWidth * whites, pianoHeight);
            Panel(new Rect(keys.x - 16f, keys.y - 22f, keys.width + 32f, keys.height + 32f), new Color(0.32f, 0.16f, 0.1f), true);
            Bar(new Rect(keys.x - 8f, keys.y - 12f, keys.width + 16f, 6f), new Color(0.85f, 0.2f, 0.25f));

            // The cursor highlight is drawn only while playing and when TouchControls.Live is
            // false.
            bool touch = playing && !TouchControls.Live;
            // calm marks the round's first tune note with a hint dot until the player has made
            // progress. It is −1 in every other case, and −1 matches no key index. Tune, sounding,
            // Cursor, Mistake and Pressed are all compared against indices into round.Keys.
            int calm = !round.Lit && !showing && game.Progress == 0 ? round.Tune[0] : -1;
            int slot = 0;
            for (int i = 0; i < round.Keys.Count; i++)
            {
                if (PianoMaker.IsBlack(round.Keys[i]))
                {
                    continue;
                }

                Rect cell = new(keys.x + slot * keyWidth + 1f, keys.y, keyWidth - 2f, keys.height);
                if (touch && i == game.Cursor)
                {
                    Panel(new Rect(cell.x - 4, cell.y - 4, cell.width + 8, cell.height + 8), Sun);
                }

                // During Show the Mistake key uses the wrong-key art. While the tune is shown, the
                // sounding key uses the lit art. A missing variant falls back to the plain white
                // key.
                string whiteArt = showing && i == game.Mistake ? "key_white_wrong" : (game.ShowsTune && i == sounding ? "key_white_lit" : "key_white");
                // After at least one correct note, the last pressed key gets a pale blue overlay,
                // but only when it uses the plain art.
                Color tint = whiteArt == "key_white" && playing && i == game.Pressed && game.Progress > 0
                    ? new Color(0.7f, 0.85f, 1f)
                    : Color.white;
                Texture2D white = MiniArt.Get(PianoArt, whiteArt) ?? MiniArt.Get(PianoArt, "key_white");
                // The whole texture is the source. The last argument is cell width over texture
                // width, clamped to 0.4–1; a 60 px cell over a 120 px texture gives 0.5.
                ArtSliceSource(cell, white,
                    new Rect(0f, 0f, white.width, white.height), 16f, 16f, 16f, 20f,
                    Mathf.Clamp(cell.width / white.width, 0.4f, 1f));
                if (tint != Color.white)
                {
                    Panel(new Rect(cell.x + 4, cell.y + 4, cell.width - 8, cell.height - 12), new Color(tint.r, tint.g, tint.b, 0.45f));
                }

                Rect stripe = new(cell.x + 8f, cell.yMax - 22f, cell.width - 16f, 10f);
                // The double modulo keeps negative key numbers in 0–11 for the note colour table,
                // e.g. −1 → −1 + 12 = 11 → 11.
                Panel(stripe, PianoNote[((round.Keys[i] % 12) + 12) % 12]);
                if (i == calm)
                {
                    Dot(new Rect(cell.center.x - 16f, cell.yMax - 58f, 32f, 32f), Sun);
                }

                if (playing)
                {
                    // Tap options are 1-based key indices, so key index 0 reports Option 1.
                    Tap(labelled ? new Rect(cell.x, cell.y + cell.height * 0.6f, cell.width, cell.height * 0.4f) : cell,
                        new TapAction { Option = i + 1 });
                }

                slot++;
            }

            // With no black keys there is nothing to lay over the white keys.
            if (!labelled)
            {
                return;
            }

            // Black keys are drawn in a second pass so they cover the whites. slot counts the
            // white keys before each black one, and the block straddles that boundary: with a 100
            // px key after one white, it spans 70–130.
            slot = 0;
            for (int i = 0; i < round.Keys.Count; i++)
            {
                if (!PianoMaker.IsBlack(round.Keys[i]))
                {
                    slot++;
                    continue;
                }

                Rect block = new(keys.x + slot * keyWidth - keyWidth * 0.3f, keys.y, keyWidth * 0.6f, keys.height * 0.58f);
                if (touch && i == game.Cursor)
                {
                    Panel(new Rect(block.x - 4, block.y - 4, block.width + 8, block.height + 8), Sun);
                }

                // && binds tighter than ||, so a key lights either while the tune is shown and it
                // is sounding, or while playing and it was last pressed after some progress.
                bool lit = game.ShowsTune && i == sounding || playing && i == game.Pressed && game.Progress > 0;
                Texture2D black = MiniArt.Get(PianoArt, lit ? "key_black_lit" : "key_black") ?? MiniArt.Get(PianoArt, "key_black");
                // blackTint serves only as a flag; the overlay itself uses Wrong at 0.75 alpha.
                Color blackTint = showing && i == game.Mistake ? new Color(1f, 0.45f, 0.45f) : Color.white;
                ArtSliceSource(block, black,
                    new Rect(0f, 0f, black.width, black.height), 14f, 14f, 14f, 18f,
                    Mathf.Clamp(block.width / black.width, 0.4f, 1f));
                if (blackTint != Color.white)
                {
                    Panel(new Rect(block.x + 3, block.y + 3, block.width - 6, block.height - 8), new Color(Wrong.r, Wrong.g, Wrong.b, 0.75f));
                }

                if (i == calm)
                {
                    Dot(new Rect(block.center.x - 12f, block.yMax - 40f, 24f, 24f), Sun);
                }

                if (playing)
                {
                    Tap(block, new TapAction { Option = i + 1 });
                }
            }
        }

        // ---- Puzzle: pieces ------------------------------------------------------

        /// <summary>Plain piece board — used outside the art theme.</summary>
        private void DrawPiecesPlain(Rect body, PiecesGame game, ActivityController activity)
        {
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            PiecesRound round = game.Round;
            // As on the piano, nothing beyond the header is drawn without a round or during Listen
            // and Done.
            if (round is null || game.Current == PiecesGame.Step.Listen || game.Current == PiecesGame.Step.Done)
            {
                return;
            }

            bool playing = game.Current == PiecesGame.Step.Play;
            bool fail = game.Current == PiecesGame.Step.Fail;
            float y = body.y + 96f;
            // The board is at least 220 px tall and leaves 84 + 18 px below it for the control
            // row.
            Rect board = new(body.x + 16f, y, body.width - 32f, Mathf.Max(220f, body.yMax - y - 84f - 18f));
            int rows = game.Rows;
            // Cell size fits 9 columns (8 grid columns plus two half-cell walls) and rows + 0.5 (a
            // half-cell floor strip). For a 600×700 board with 10 rows this is min(65.3, 65.5) =
            // 65.3.
            float cell = Mathf.Min((board.width - 12f) / 9f, (board.height - 12f) / (rows + 0.5f));
            Rect grid = new(board.center.x - cell * 8f / 2f, board.y + 6f, cell * 8f, cell * rows);
            // The frame is faint while playing, Wrong on a fail, and Done otherwise.
            Panel(new Rect(grid.x - 6, grid.y - 6, grid.width + 12f, grid.height + 12f), playing ? new Color(1f, 1f, 1f, 0.22f) : fail ? Wrong : Done, true);
            Panel(grid, new Color(0.1f, 0.12f, 0.2f, 0.97f));

            // The floor the pieces land on (rows above the picture are sky).
            float topFloor = grid.y + 7f * cell;
            // Rows 0–6 are sky, and the floor region runs from row 7 to rows − 1, so its height is
            // (rows − 7) cells.
            float height = (rows - 7) * cell;
            Bar(new Rect(grid.x - cell * 0.5f, topFloor, cell * 0.5f, height + cell * 0.5f), PiecesFloorDark);
            Bar(new Rect(grid.xMax, topFloor, cell * 0.5f, height + cell * 0.5f), PiecesFloorDark);
            Bar(new Rect(grid.x, grid.yMax, grid.width, cell * 0.5f), PiecesFloorDark);
            // Hole and Decoy store coordinates relative to row 7, hence row − 7. On a fail the
            // hole cells are filled in Sun. Otherwise holes and decoys share the same faint fill,
            // so the two look alike.
            for (int row = 7; row < rows; row++)
            {
                for (int col = 0; col < 8; col++)
                {
                    Rect c = new(grid.x + col * cell, grid.y + row * cell, cell, cell);
                    if (game.Solid(col, row))
                    {
                        Bar(c, PiecesFloorDark);
                        Bar(new Rect(c.x + 2, c.y + 2, c.width - 4, c.height - 4), PiecesFloor);
                    }
                    else if (fail && round.Hole.Contains((col, row - 7)))
                    {
                        Bar(new Rect(c.x + 3, c.y + 3, c.width - 6, c.height - 6), Sun);
                    }
                    else if (round.Hole.Contains((col, row - 7)) || round.Decoy.Contains((col, row - 7)))
                    {
                        Bar(new Rect(c.x + 1, c.y + 1, c.width - 2, c.height - 2), new Color(1f, 1f, 1f, 0.32f));
                    }
                }
            }

            // Abs and modulo keep any colour number inside the palette, e.g. −7 with five inks
            // gives index 2.
            static Color Piece(int colour, bool fail, bool won) =>
                fail ? Wrong : won ? Done : PiecesInk[Mathf.Abs(colour) % PiecesInk.Length];

            Color ink = Piece(round.Colour, fail, game.Current == PiecesGame.Step.Pass);
            // While playing the piece is drawn at game.Y; after that it is drawn at game.Row.
            float row0 = playing ? game.Y : game.Row;
            void Brick(int col, int row)
            {
                Rect c = new(grid.x + (game.X + col) * cell, grid.y + (row0 + row) * cell, cell, cell);
                Bar(c, new Color(ink.r * 0.7f, ink.g * 0.7f, ink.b * 0.7f, fail ? 0.8f : 1f));
                Bar(new Rect(c.x + 3, c.y + 3, c.width - 6, c.height - 6), new Color(ink.r, ink.g, ink.b, fail ? 0.8f : 1f));
            }

            foreach ((int col, int row) in game.Shape)
            {
                Brick(col, row);
            }

            if (!playing)
            {
                return;
            }

            // The control row starts 16 px below the half-cell floor strip, and its height is
            // clamped to 64–120 px.
            float pad = grid.yMax + cell * 0.5f + 16f;
            float button = Mathf.Clamp(body.yMax - pad - 8f, 64f, 120f);
            // Five buttons with four 14 px gaps account for the 56 px. Each button is the smaller
            // of its cap and an equal share of the remaining width.
            float w = Mathf.Min(_upright ? LineHeight : 96f, (body.width - 32f - 56f) / 5f);
            float left = body.center.x - (w * 5f + 56f) / 2f;
            for (int col = 0; col < 5; col++)
            {
                Rect action = new(left + col * (w + 14f), pad, w, button);
                // Columns 0, 4 and 2 get a single arrow at 270°, 90° and 180°. Columns 1 and 3 get
                // a two-arrow turn mirrored by the sign of turn. Taps report Option 1–5.
                bool rot = col == 1 || col == 3;
                Panel(action, col == 2 ? Done : rot ? Sun : Ink);
                Color arrow = rot ? CellInk : Color.white;
                if (col == 0)
                {
                    DrawArrow(action.center, 40f, 270f, arrow);
                }
                else if (col == 4)
                {
                    DrawArrow(action.center, 40f, 90f, arrow);
                }
                else if (col == 2)
                {
                    DrawArrow(action.center, 40f, 180f, arrow);
                }
                else
                {
                    float turn = col == 1 ? -1f : 1f;
                    DrawArrow(new Vector2(action.center.x - turn * 10f, action.center.y - 12f), 26f, turn < 0f ? 270f : 90f, arrow);
                    DrawArrow(new Vector2(action.center.x + turn * 14f, action.center.y + 10f), 26f, 180f, arrow);
                }

                Tap(action, new TapAction { Option = col + 1 });
            }
        }

        /// <summary>Art bricks for the piece game (art/mockup-pieces.png).</summary>
        private void DrawPieces(Rect body, PiecesGame game, ActivityController activity)
        {
            // The art version needs the floor tile, the drop button and the backdrop; if any is
            // missing it falls back to the plain board.
            if (MiniArt.Get(PiecesArt, "floor_tile") == null || MiniArt.Get(PiecesArt, "btn_drop") == null ||
                !MiniBackdrop(body, PiecesArt, "background"))
            {
                DrawPiecesPlain(body, game, activity);
                return;
            }

            DrawStatusArt(body, activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            PiecesRound round = game.Round;
            if (round is null || game.Current == PiecesGame.Step.Listen || game.Current == PiecesGame.Step.Done)
            {
                return;
            }

            // Unscaled time keeps the animations running regardless of Time.timeScale.
            float now = Time.unscaledTime;
            // On a step change the start time is recorded and Pass or Fail plays a thunk. Entering
            // Play resets _piecesX to a sentinel, so the first Play repaint records the position
            // without playing a move sound.
            if (game.Current != _piecesStep)
            {
                _piecesStep = game.Current;
                _piecesStepAt = now;
                if (game.Current == PiecesGame.Step.Pass || game.Current == PiecesGame.Step.Fail)
                {
                    ArtSound.Play("fx.thunk", 0.7f, 1f, 0.06f);
                }

                if (game.Current == PiecesGame.Step.Play)
                {
                    _piecesX = int.MinValue;
                }
            }

            // The tracking runs only on Repaint, so the several IMGUI events in one frame do not
            // repeat the sounds. turnKey hashes the shape's cells and changes when the shape
            // turns; for cells (0,0) then (1,0) it is 0, then 7.
            if (Event.current.type == EventType.Repaint && game.Current == PiecesGame.Step.Play)
            {
                int turnKey = 0;
                foreach ((int c, int r) in game.Shape)
                {
                    turnKey = turnKey * 31 + c * 7 + r;
                }

                // A column change plays a tock. A shape change plays a swish and restarts the pop
                // animation through _piecesMovedAt.
                if (_piecesX != int.MinValue && game.X != _piecesX)
                {
                    ArtSound.Play("fx.tock", 0.4f, 1.3f, 0.06f);
                }

                if (_piecesX != int.MinValue && turnKey != _piecesTurn)
                {
                    ArtSound.Play("fx.swish", 0.45f, 1.2f, 0.06f);
                    _piecesMovedAt = now;
                }

                _piecesX = game.X;
                _piecesTurn = turnKey;
            }

            bool playing = game.Current == PiecesGame.Step.Play;
            bool fail = game.Current == PiecesGame.Step.Fail;
            bool done = game.Current == PiecesGame.Step.Pass;
            float y = body.y + 96f;
            // StatusBelowSign may push the board's top down from the 96 px default.
            y = StatusBelowSign(body, y);
            Rect board = new(body.x + 16f, y, body.width - 32f, Mathf.Max(220f, body.yMax - y - 84f - 18f));
            int rows = game.Rows;
            float cell = Mathf.Min((board.width - 12f) / 9f, (board.height - 12f) / (rows + 0.5f));
            Rect grid = new(board.center.x - cell * 8f / 2f, board.y + 6f, cell * 8f, cell * rows);
            Texture2D floor = MiniArt.Get(PiecesArt, "floor_tile");
            float top = grid.y + 7f * cell;
            float height = (rows - 7) * cell;
            if (!playing)
            {
                Panel(new Rect(grid.x - cell * 0.5f - 8, grid.y - 8, grid.width + cell + 16f, grid.height + cell * 0.5f + 16f), done ? Done : Wrong, true);
            }

            Panel(new Rect(grid.x - 4, grid.y - 4, grid.width + 8, grid.height + 8), new Color(0.08f, 0.1f, 0.2f, 0.85f));

            // The floor the pieces land on (above it, the sky shows).
            Color floorShade = new(0.62f, 0.66f, 0.75f);
            // The side walls are drawn from halves of the floor tile, with the left wall taking
            // the right half. The extra row == rows pass draws a half-height band for the bottom
            // corners.
            for (int row = 7; row <= rows; row++)
            {
                float band = row == rows ? cell * 0.5f : cell;
                ArtCropped(new Rect(grid.x - cell * 0.5f, grid.y + row * cell, cell * 0.5f, band), floor, new Rect(0.5f, 0f, 0.5f, 1f), floorShade);
                ArtCropped(new Rect(grid.xMax, grid.y + row * cell, cell * 0.5f, band), floor, new Rect(0f, 0f, 0.5f, 1f), floorShade);
            }

            for (int col = 0; col < 8; col++)
            {
                ArtCropped(new Rect(grid.x + col * cell, grid.yMax, cell, cell * 0.5f), floor, new Rect(0f, 0.5f, 1f, 0.5f), floorShade);
            }

            // flash pulses between 0.2 and 1.0 to blink the hole cells on a fail.
            float flash = 0.6f + 0.4f * Mathf.Sin(now * 6f);
            for (int row = 7; row < rows; row++)
            {
                for (int col = 0; col < 8; col++)
                {
                    Rect c = new(grid.x + col * cell, grid.y + row * cell, cell, cell);
                    (int, int) at = (col, row - 7);
                    if (game.Solid(col, row))
                    {
                        ArtSprite(c, floor, Color.white);
                    }
                    else if (fail && round.Hole.Contains(at))
                    {
                        Panel(new Rect(c.x + 3, c.y + 3, c.width - 6, c.height - 6), new Color(Sun.r, Sun.g, Sun.b, flash));
                    }
                    else if (round.Hole.Contains(at) || round.Decoy.Contains(at))
                    {
                        Panel(new Rect(c.x + 2, c.y + 2, c.width - 4, c.height - 4), new Color(0.6f, 0.85f, 1f, 0.28f));
                    }
                }
            }

            Color ink = fail ? Wrong : done ? Done : PiecesInk[Mathf.Abs(round.Colour) % PiecesInk.Length];
            // Bricks are the ink brightened by 25%, with each channel capped at 1.
            Color brick = new(Mathf.Min(1f, ink.r * 1.25f), Mathf.Min(1f, ink.g * 1.25f), Mathf.Min(1f, ink.b * 1.25f), fail ? 0.85f : 1f);
            float row0 = playing ? game.Y : game.Row;
            // On a fail the piece shakes sideways by up to 6% of a cell, fading linearly to zero
            // 0.8 s after the step began.
            float shake = fail ? Mathf.Sin(now * 40f) * cell * 0.06f * Mathf.Clamp01(1f - (now - _piecesStepAt) / 0.8f) : 0f;
            // land squashes the piece wider and flatter after it stops; moved briefly scales it up
            // after a turn while playing.
            float land = playing ? 0f : Wobble(now - _piecesStepAt, 5f, 6f) * 0.18f;
            float moved = playing ? 1f + Wobble(now - _piecesMovedAt, 6f, 9f) * 0.12f : 1f;
            float blockTop = float.MinValue;
            float blockX = 0f;
            foreach ((int col, int row) in game.Shape)
            {
                Rect c = new(grid.x + (game.X + col) * cell + shake, grid.y + (row0 + row) * cell, cell, cell);
                float w = c.width * (1f + land) * moved;
                float h = c.height * (1f - land) * moved;
                // Each brick keeps its bottom edge near the cell's bottom and grows around its
                // centre horizontally.
                ArtSprite(new Rect(c.center.x - w / 2f, c.yMax - h - (moved - 1f) * cell / 2f, w, h), floor, brick);
                // blockTop keeps the largest yMax among the bricks, and blockX sums their centres
                // for the average used as the burst origin.
                if (c.yMax > blockTop)
                {
                    blockTop = c.yMax;
                }

                blockX += c.center.x;
            }

            // The burst is gated by Once, keyed on the step's start time. A Pass emits 14 Sun
            // particles and a Fail emits 10 grey ones.
            if (!playing && game.Shape.Count > 0 && Once("pieces.land", _piecesStepAt))
            {
                Burst(done ? Bits.Sparkles : Bits.Sparkles, new Vector2(blockX / game.Shape.Count, blockTop),
                    done ? 14 : 10, cell * (done ? 0.25f : 0.4f),
                    done ? Sun : new Color(0.8f, 0.8f, 0.9f, 0.8f), 1f);
            }

            DrawBits();
            if (done)
            {
                StarBurst(new Vector2(grid.center.x, top + height * 0.3f), grid.width * 0.4f, now - _piecesStepAt, 1f, Sun);
            }

            // The owl — it sits the piece down, or looks round to tell you off.
            Texture2D owl = MiniArt.Get(PiecesArt, "owl");
            float since = now - _piecesStepAt;
            // Done shows frame 7 for the first 0.6 s and then frame 5, and Fail shows frame 6.
            // Otherwise frame 1 shows for 0.12 s of every 3.5 s. A missing frame falls back to the
            // base owl sprite.
            int frame = done ? since < 0.6f ? 7 : 5 : fail ? 6 : Mathf.Repeat(now, 3.5f) < 0.12f ? 1 : 0;
            if (ArtFrameCount(PiecesArt, "owl") > frame)
            {
                owl = MiniArt.Get(PiecesArt, $"anim/owl_{frame}") ?? owl;
            }

            if (owl != null)
            {
                float h = Mathf.Min(grid.height * 0.7f, 260f);
                float w = h * owl.width / owl.height;
                // The owl is drawn only when the space right of the wall is wider than the owl
                // plus 20 px.
                if (body.xMax - (grid.xMax + cell * 0.5f) > w + 20f)
                {
                    // She bounces when the piece lands and shakes on a miss.
                    float sinceStep = now - _piecesStepAt;
                    float lift = done ? Mathf.Abs(Mathf.Sin(sinceStep * 8f)) * h * 0.08f : Mathf.Sin(now * 2f) * 2f;
                    float nope = fail ? Mathf.Sin(now * 35f) * 5f * Mathf.Clamp01(1f - sinceStep / 0.8f) : 0f;
                    // She sits 30 px right of the wall but is pulled left if needed to stay 10 px
                    // inside the body.
                    ArtSprite(new Rect(Mathf.Min(grid.xMax + cell * 0.5f + 30f, body.xMax - w - 10f) + nope, grid.yMax + cell * 0.5f - h - lift, w, h), owl, Color.white);
                }
            }

            if (!playing)
            {
                return;
            }

            float padTop = grid.yMax + cell * 0.5f + 16f;
            float pad = Mathf.Clamp(body.yMax - padTop - 8f, 64f, 120f);
            // Button art is square, sized as the smallest of the cap, the fitting width and the
            // pad height. The tap area still covers the full column height.
            float wBtn = Mathf.Min(new[] { _upright ? LineHeight : 104f, (body.width - 32f - 56f) / 5f, pad });
            float pLeft = body.center.x - (wBtn * 5f + 56f) / 2f;
            for (int col = 0; col < 5; col++)
            {
                Rect action = new(pLeft + col * (wBtn + 14f), padTop, wBtn, pad);
                ArtSprite(new Rect(action.center.x - wBtn / 2f, action.center.y - wBtn / 2f, wBtn, wBtn),
                    MiniArt.Get(PiecesArt, PiecesButtons[col]), col == 2 ? new Color(0.75f, 1f, 0.75f) : Color.white);
                Tap(action, new TapAction { Option = col + 1 });
            }
        }

        // ---- Quiz ----------------------------------------------------------------

        /// <summary>
        /// Quiz look, if rendered: it changes the backdrop, the poster sign,
        /// the prompt, and the options (art/mockup-quiz-backdrop.png,
        /// /mockup-quiz.png). Just the word-and-answers format for now.
        /// </summary>
        private bool QuizBackdrop(Rect body, ChoiceGame game)
        {
            // Only the Card format with the answer sprite present gets the art look; the result is
            // whatever MiniBackdrop returns.
            if (game.QuestionFormat != ChoiceGame.Format.Card || MiniArt.Get(QuizArt, "answer_red") == null)
            {
                return false;
            }

            return MiniBackdrop(body, QuizArt, "background");
        }

        /// <summary>The picture-book panel behind the question.</summary>
        private bool QuizScreen(Rect prompt, string text)
        {
            Texture2D art = MiniArt.Get(QuizArt, "question_screen");
            if (art == null)
            {
                return false;
            }

            // Scale follows the prompt height, e.g. 70 px gives 0.5, clamped to 0.34–0.6.
            float s = Mathf.Clamp(prompt.height / 140f, 0.34f, 0.6f);
            Rect panel = new(prompt.x - 31f * s - 6f, prompt.y - 28f * s - 4f, prompt.width + 62f * s + 12f, prompt.height + 72f * s + 8f);
            // The panel body comes from the texture below its top 44 px. A 246×46 region from the
            // top row, scaled by s, is then centred just above the panel.
            ArtSliceSource(panel, art, new Rect(0f, 44f, art.width, art.height - 44f), 40f, 30f, 40f, 45f, s);
            ArtSliceSource(new Rect(panel.center.x - 246f * s / 2f, panel.y - 44f * s + 2f, 246f * s, 46f * s),
                art, new Rect(70f, 0f, 246f, 46f), 0f, 0f, 0f, 0f, 1f);
            // The style is created once and reused. Its font size and colour are set on every
            // call.
            if (_quizScreenText == null)
            {
                _quizScreenText = new GUIStyle(_body) { alignment = TextAnchor.MiddleCenter, wordWrap = true };
            }

            _quizScreenText.fontSize = Big(30, 1.2f);
            _quizScreenText.normal.textColor = Color.white;
            // The text goes through FitStyle with the prompt rect before being drawn.
            UiText.Label(prompt, text, FitStyle(_quizScreenText, text, prompt));
            return true;
        }
    }
}
