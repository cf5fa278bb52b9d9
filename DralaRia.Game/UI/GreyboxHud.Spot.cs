/*
 * Draws the boards of the matrix memory, spelling and spot mini-games for the HUD, reading each
 * game's state anew on every GUI pass and drawing in call order, so whatever is drawn later sits
 * on top. The spelling and spot boards first draw the status strip and progress, then return early
 * while there is no round or the game is waiting or done. The text styles they share are built
 * lazily from _resultTitle and kept in fields. Tappable pieces are passed to Tap with an option
 * one above their index. DrawSpot falls back to DrawSpotPlain when its art is missing, and
 * remembers the last step and find count between frames so that each sound plays once per change.
 */
using System;
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Game.Controls;
using DralaRia.Core.Events;
using DralaRia.Learning;
using DralaRia.MiniGames.Spell;
using DralaRia.MiniGames.Spot;
using DralaRia.MiniGames.Games;
using DralaRia.MiniGames.Maze;
using DralaRia.MiniGames.Paddles;
using DralaRia.MiniGames.Order;
using DralaRia.MiniGames.Catch;
using UnityEngine;
using UiText = DralaRia.Game.UI.UiText;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>
        /// Fits square cells into the area with a 90 cap, centres the grid both ways, and hands
        /// DrawCells either the game's cursor or -1, which matches no cell index, so no cell is
        /// highlighted.
        /// </summary>
        void DrawMatrix(Rect area, MatrixMemoryGame game, int grid, bool players, bool cursor)
        {
            // A dressed board leaves a margin round its cells for the tray, so the margin is
            // counted in when the cells are fitted to the area.
            float margin = _matrixDressed ? SplitTextBoost : 0f;
            // Example: an 800 by 600 area, 9 by 9 cells and no margin gives the least of 90, 88.9
            // and 66.7, so each cell is 66.7 wide and the height sets the size.
            float cellSize = Mathf.Min(90f, area.width / (game.Columns + margin), area.height / (game.Rows + margin));
            // The grid rect holds only the cells, so the x and y here centre it inside the area
            // whatever the margin is.
            Rect grid9x9 = new Rect(area.center.x - cellSize * game.Columns / 2f, area.y + (area.height - cellSize * game.Rows) / 2f,
                cellSize * game.Columns, cellSize * game.Rows);
            // The tray is drawn before the cells so that the cells paint over it.
            if (_matrixDressed) MatrixTray(grid9x9, cellSize * 0.45f);
            DrawCells(grid9x9, game, grid, players, cursor ? game.Cursor : -1);
        }

        /// <summary>
        /// Cells are row-major, so with 9 columns cell 20 sits in column 2, row 2; the cell size
        /// comes from the width alone, so the rect is taken to hold square cells, as DrawMatrix
        /// makes it.
        /// </summary>
        void DrawCells(Rect rect, MatrixMemoryGame game, int grid, bool players, int cursor)
        {
            float size = rect.width / game.Columns;
            // The gap round each piece is 6% of the cell but never under one pixel, so small cells
            // still stay apart.
            float gap = Mathf.Max(1f, size * 0.06f);
            for (int cell = 0; cell < game.Cells; cell++)
            {
                Rect place = new Rect(rect.x + (cell % game.Columns) * size, rect.y + (cell / game.Columns) * size, size, size);
                // The cursor cell first gets a full Sun bar; its piece is then shrunk by a further
                // two gaps on each side so that the Sun shows as a frame.
                if (cell == cursor) Bar(place, Sun);
                // With players set, the board shows the player's painting; otherwise it shows the
                // pattern to remember.
                bool painted = players ? game.PlayerPainted(grid, cell) : game.IsPainted(grid, cell);
                Rect piece = new Rect(place.x + gap, place.y + gap, place.width - gap * 2f, place.height - gap * 2f);
                if (cell == cursor) piece = new Rect(piece.x + gap * 2f, piece.y + gap * 2f, piece.width - gap * 4f, piece.height - gap * 4f);
                if (!_matrixDressed)
                {
                    Bar(piece, painted ? ZennebexBlue : ZennebexCell);
                    continue;
                }
                // A cell counts as wrong only on the player's board after answering, when the
                // player's paint differs from the pattern's.
                bool wrong = players && _matrixAnswered && painted != game.IsPainted(grid, cell);
                // A wrong cell takes precedence, then an unpainted one; a painted cell is coral on
                // the player's board and teal on the pattern.
                string art = wrong ? "cell_wrong" : !painted ? "cell_empty" : players ? "cell_coral" : "cell_teal";
                // A missing sprite falls back to the empty cell art.
                ArtSprite(piece, MiniArt.Get(MatrixArt, art) ?? MiniArt.Get(MatrixArt, "cell_empty"), Color.white);
            }
        }

        // The spelling board: the prompt, the time left and the lives, then the answer in
        // boxes that fill as its letters are found, and under it the tray of letters to tap.
        void DrawSpell(Rect body, SpellGame game, ActivityController activity)
        {
            // The status strip takes the top 56 units and is drawn before the early return, so it
            // still shows while the game is waiting or done.
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            var round = game.Round;
            if (round == null || game.Current == SpellGame.Step.Waiting || game.Current == SpellGame.Step.Done) return;
            // Both styles are copies of _resultTitle, made once and shared with the other boards
            // in this class.
            if (_catchAsk == null) _catchAsk = new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            if (_searchLetter == null) _searchLetter = new GUIStyle(_resultTitle) { fontSize = 40, wordWrap = false, alignment = TextAnchor.MiddleCenter };
            bool listening = game.Current == SpellGame.Step.Spelling;
            float top = body.y + 70f;
            var ask = new Rect(body.x + 30f, top, body.width - 60f, _upright ? 130f : 84f);
            Panel(new Rect(ask.x - 5f, ask.y - 5f, ask.width + 10f, ask.height + 10f), Sun, true);
            Panel(ask, Ink, false);
            // The prompt is used as a text key when the text table has it, and is shown as it is
            // otherwise.
            string prompt = _text.Has(round.Prompt) ? _text.Get(round.Prompt) : round.Prompt;
            var askLabel = new Rect(ask.x + 16f, ask.y + 4f, ask.width - 32f, ask.height - 8f);
            UiText.Label(askLabel, prompt, FitStyle(_catchAsk, prompt, askLabel));
            top = ask.yMax + 14f;
            if (game.TimeLimit > 0)
            {
                // The time left: a bar that turns to the warning colour near the end.
                float left = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new Rect(body.x + 80f, top, body.width - 160f, 12f), new Color(1f, 1f, 1f, MergeSlideTime), false);
                if (left > 0f) Panel(new Rect(body.x + 80f, top, Mathf.Max(12f, (body.width - 160f) * left), 12f), left < 0.3f ? Wrong : Sun, false);
                top += 20f;
            }
            // Each life takes a 40-wide slot in a row that starts Lives times 20 left of centre,
            // with a 28 box set 6 in; with 3 lives the boxes start at -54, -14 and 26 from centre,
            // and lives already lost are drawn faint.
            for (int life = 0; life < round.Lives; life++)
                Panel(new Rect(body.center.x - round.Lives * 20f + life * 40f + 6f, top, 28f, 28f),
                    life < game.LivesLeft ? Sun : new Color(1f, 1f, 1f, 0.18f), false);
            top += OptionChipSize;
            if (listening)
            {
                if (_whyText == null) _whyText = new GUIStyle(_body) { fontSize = 26, wordWrap = true, alignment = TextAnchor.MiddleCenter };
                var why = new GUIStyle(_whyText) { fontSize = 22, wordWrap = false };
                UiText.Label(new Rect(body.x + 30f, top, body.width - 60f, 30f), _text.Get(round.Ordered ? "mix.hint" : "spell.hint"), why);
            }
            top += 38f;
            // The answer, centred: the same boxes and the same letter size whichever step
            // it is, one row a line with a space where the words break.
            Rect built = new Rect(body.x + 20f, top, body.width - 40f, Mathf.Max(200f, body.yMax - top - 6f));
            // An upright screen wraps the answer at ten letters a line, a wide one at fifteen.
            int gridColumns = _upright ? 10 : MagnetTapColumns;
            // Each line lists indices into round.Answer, with -1 marking the space between two
            // words on the same line.
            var lines = new List<List<int>> { new List<int>() };
            // at is the index in Answer where the next word begins; adding one past each word
            // skips its space.
            int at = 0;
            foreach (string word in round.Answer.Split(' '))
            {
                var line = lines[lines.Count - 1];
                if (line.Count > 0 && line.Count + 1 + word.Length > gridColumns) { line = new List<int>(); lines.Add(line); }
                else if (line.Count > 0) line.Add(-1);
                for (int letter = 0; letter < word.Length; letter++) line.Add(at + letter);
                at += word.Length + 1;
            }
            // Letter boxes are at most 78 on an upright screen and 70 on a wide one, and smaller
            // when gridColumns boxes with 6-unit gaps would not fit the width.
            float cell = Mathf.Min(_upright ? 12f * 6.5f : 70f, (built.width - 6f * (gridColumns - 1)) / gridColumns);
            // The letter is 60% of its box, held between 16 and 48.
            var letterStyle = new GUIStyle(_searchLetter) { fontSize = Mathf.Clamp(Mathf.RoundToInt(cell * 0.6f), 16, 48) };
            letterStyle.normal.textColor = CellInk;
            float rowTop = built.y;
            foreach (var line in lines)
            {
                // Each line is centred on its own; a -1 gap uses a full box slot but draws
                // nothing.
                float lineWidth = line.Count * (cell + 6f) - 6f;
                float left = built.center.x - lineWidth / 2f;
                foreach (int index in line)
                {
                    if (index < 0) { left += cell + 6f; continue; }
                    var sign = new Rect(left, rowTop, cell, cell);
                    // Shown tells whether this answer letter is revealed yet; hidden boxes stay
                    // faint and empty, and revealed ones are tinted by step: Done, a red tint on
                    // Wrong, and near-white otherwise.
                    bool set = game.Shown(index);
                    Color paper = !set ? new Color(1f, 1f, 1f, 0.22f)
                        : game.Current == SpellGame.Step.Done ? Done
                        : game.Current == SpellGame.Step.Wrong ? new Color(1f, 0.82f, 0.82f, 0.97f) : new Color(0.96f, 0.97f, 1f, 0.97f);
                    Panel(sign, paper, false);
                    if (set) UiText.Label(sign, round.Answer[index].ToString(), letterStyle);
                    left += cell + 6f;
                }
                rowTop += cell + 6f;
            }
            rowTop += 18f;
            int count = round.Tray.Length;
            // The tray is 6 wide on an upright screen; otherwise it is MagnetTapRows wide, or as
            // wide as the tray when that is smaller.
            int columns = _upright ? 6 : Mathf.Min(count, MagnetTapRows);
            // This is ceiling division: 14 letters in 6 columns need 3 rows.
            int rows = (count + columns - 1) / columns;
            // A chip is the smallest of its cap (96 upright, 84 wide), what fits the width and
            // what fits the height left below the answer.
            float chip = Mathf.Min(new[] { _upright ? 16f * 6f : 84f, (built.width - 6f * (columns - 1)) / columns, (built.yMax - rowTop - 6f * (rows - 1)) / rows });
            // The OptionChipSize floor wins over the fit, so a crowded tray can run past built.
            chip = Mathf.Max(chip, OptionChipSize);
            var chipStyle = new GUIStyle(_searchLetter) { fontSize = Mathf.Clamp(Mathf.RoundToInt(chip * 0.6f), 16, 54) };
            chipStyle.normal.textColor = CellInk;
            // The keyboard cursor in the tray shows only without touch controls.
            bool cursorInTray = listening && !TouchControls.Live;
            for (int index = 0; index < count; index++)
            {
                int row = index / columns;
                // The last row may be short and is centred by its own count: 14 letters in 6
                // columns leave 2 chips on row 2.
                int onRow = Mathf.Min(columns, count - row * columns);
                float left = built.center.x - (onRow * (chip + 6f) - 6f) / 2f + (index % columns) * (chip + 6f);
                var tile = new Rect(left, rowTop + row * (chip + 6f), chip, chip);
                bool taken = game.Tried[index];
                // In an ordered round a used letter leaves only a faint empty slot, with no label
                // and no tap.
                if (taken && round.Ordered) { Panel(tile, new Color(1f, 1f, 1f, 0.08f), false); continue; }
                // In an unordered round a used letter turns Done when it occurs anywhere in the
                // answer and red when it does not; in an ordered round the last missed untaken
                // chip is tinted red while listening.
                Color paper = taken ? (round.Answer.IndexOf(round.Tray[index]) >= 0 ? Done : new Color(0.95f, 0.35f, 0.35f, CardPopSeconds))
                    : listening && round.Ordered && game.LastMiss == index ? new Color(1f, 0.82f, 0.82f, 0.97f) : new Color(1f, 0.93f, 0.7f, 0.97f);
                if (cursorInTray && game.Cursor == index) Panel(new Rect(tile.x - 4f, tile.y - 4f, tile.width + 8f, tile.height + 8f), Sun, true);
                Panel(tile, paper, !taken);
                UiText.Label(tile, round.Tray[index].ToString(), chipStyle);
                // Only untaken chips are tappable, and only while spelling, with Option set to the
                // chip index plus one.
                if (listening && !taken) Tap(tile, new TapAction { Option = index + 1 });
            }
        }

        // The spot game without its art: the prompt, the time left, a mark for each thing to
        // find, then the board or the line.
        void DrawSpotPlain(Rect body, SpotGame game, ActivityController activity)
        {
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            var round = game.Round;
            if (round == null || game.Current == SpotGame.Step.Waiting || game.Current == SpotGame.Step.Done) return;
            if (_catchAsk == null) _catchAsk = new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            if (_searchLetter == null) _searchLetter = new GUIStyle(_resultTitle) { fontSize = 40, wordWrap = false, alignment = TextAnchor.MiddleCenter };
            bool looking = game.Current == SpotGame.Step.Looking;
            float top = body.y + 70f;
            var ask = new Rect(body.x + 30f, top, body.width - 60f, _upright ? 110f : 72f);
            Panel(new Rect(ask.x - 5f, ask.y - 5f, ask.width + 10f, ask.height + 10f), Sun, true);
            Panel(ask, Ink, false);
            // Prompts with arguments go through Resolve; the others format the prompt key with the
            // asked item's name.
            string said = game.Asked.Args != null ? Resolve(round.PromptKey, game.Asked.Args) : _text.Format(round.PromptKey, game.Asked.Name);
            var askLabel = new Rect(ask.x + 16f, ask.y + 4f, ask.width - 32f, ask.height - 8f);
            UiText.Label(askLabel, said, FitStyle(_catchAsk, said, askLabel));
            top = ask.yMax + 14f;
            if (game.TimeLimit > 0)
            {
                float left = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new Rect(body.x + 80f, top, body.width - 160f, 12f), new Color(1f, 1f, 1f, MergeSlideTime), false);
                if (left > 0f) Panel(new Rect(body.x + 80f, top, Mathf.Max(12f, (body.width - 160f) * left), 12f), left < 0.3f ? Wrong : Sun, false);
                top += 20f;
            }
            int done = round.Targets.Count;
            // One mark per target, 32 apart and centred, drawn Done for as many targets as have
            // been found so far.
            for (int mark = 0; mark < done; mark++)
                Panel(new Rect(body.center.x - done * 16f + mark * 32f + 4f, top, CardPad, 12f),
                    mark < game.Found ? Done : new Color(1f, 1f, 1f, 0.25f), false);
            top += CardPad;
            // Whatever height is left goes to the board or the line, never less than 200.
            Rect shape = new Rect(body.x + 20f, top, body.width - 40f, Mathf.Max(200f, body.yMax - top - 6f));
            if (round.Line) DrawSpotLine(shape, game, looking);
            else DrawSpotMap(shape, game, looking);
        }

        // Whether a cell shows a find, the cell being surveyed, or the last mistake, and in
        // which colour.
        static bool SpotFace(SpotGame game, int cell, out Color face)
        {
            // The first Found entries of Targets are taken as the finds; a find wins over the
            // asked cell on a Right step, which in turn wins over the last mistake.
            face = default;
            for (int mark = 0; mark < game.Found; mark++) if (game.Round.Targets[mark].Cell == cell) { face = Done; return true; }
            if (game.Current == SpotGame.Step.Right && game.Asked.Cell == cell) { face = Done; return true; }
            if (game.Mistake == cell) { face = Wrong; return true; }
            return false;
        }

        // The board: checkered sand with the column and row labels, and the four directions
        // round it when the round has a start.
        void DrawSpotMap(Rect area, SpotGame game, bool looking)
        {
            var round = game.Round;
            int columns = round.Columns, rows = round.Rows;
            // A round with a start gets compass labels on all four sides; without one, only the
            // column and row labels on the top and left are drawn.
            bool pairing = round.Start >= 0;
            // The label borders are taken out of what the cells are fitted to.
            float border = pairing ? SplitTextBoost : 0.7f;
            // Each cell leaves a 4-unit gap, and the label border is counted in cell widths, so
            // cells fit both the width and the height.
            float width = Mathf.Min((area.width - 4f * columns) / (columns + border), (area.height - 4f * rows) / (rows + border));
            float bar = width * 0.7f;
            // The label band is counted once, for the top or left labels, or twice when the
            // compass also needs the bottom and right.
            float boardWidth = bar * (pairing ? 2f : 1f) + columns * (width + 4f);
            float boardHeight = bar * (pairing ? 2f : 1f) + rows * (width + 4f);
            // The first cell is offset by one band so the column labels sit above it and the row
            // labels to its left.
            float left = area.center.x - boardWidth / 2f + bar, top = area.y + (area.height - boardHeight) / 2f + bar;
            var letters = new GUIStyle(_searchLetter) { fontSize = Mathf.Clamp(Mathf.RoundToInt(width * 0.5f), 16, 44) };
            letters.normal.textColor = Color.white;
            // The labels stop at whichever runs out first, the grid or the label array.
            for (int column = 0; column < columns && column < round.ColumnLabels.Length; column++)
                UiText.Label(new Rect(left + column * (width + 4f), top - bar, width, bar), round.ColumnLabels[column], letters);
            for (int row = 0; row < rows && row < round.RowLabels.Length; row++)
                UiText.Label(new Rect(left - bar, top + row * (width + 4f), bar, width), round.RowLabels[row], letters);
            if (pairing)
            {
                float boardX = columns * (width + 4f) - 4f, boardY = rows * (width + 4f) - 4f;
                // The four direction texts go above, below, left of and right of the grid, each
                // spanning its side.
                UiText.Label(new Rect(left, top - bar, boardX, bar), _text.Get("q.dir.0"), letters);
                UiText.Label(new Rect(left, top + boardY + 4f, boardX, bar), _text.Get("q.dir.4"), letters);
                UiText.Label(new Rect(left - bar, top, bar, boardY), _text.Get("plaza.compass.6"), letters);
                UiText.Label(new Rect(left + boardX + 4f, top, bar, boardY), _text.Get("plaza.compass.2"), letters);
            }
            // The keyboard cursor: a frame round the square, shown only without touch controls.
            bool cursorInGrid = looking && !TouchControls.Live;
            for (int row = 0; row < rows; row++)
                for (int column = 0; column < columns; column++)
                {
                    // Cells are row-major, the same numbering that SpotFace, Cursor and Walker
                    // use.
                    int cell = row * columns + column;
                    var square = new Rect(left + column * (width + 4f), top + row * (width + 4f), width, width);
                    bool marked = SpotFace(game, cell, out var face);
                    if (cursorInGrid && game.Cursor == cell) Panel(new Rect(square.x - 4f, square.y - 4f, square.width + 8f, square.height + 8f), Sun, true);
                    Panel(square, marked ? face : (row + column) % 2 == 0 ? SpotSand : SpotSandDark, false);
                    // A find on a round with no start gets a sun dot in its middle.
                    if (marked && face == Done && round.Start < 0) Panel(new Rect(square.center.x - width * 0.22f, square.center.y - width * 0.22f, width * 0.44f, width * 0.44f), Sun, true);
                    // The walker is drawn over the square and its marks.
                    if (game.Walker == cell) Panel(new Rect(square.center.x - width * 0.3f, square.center.y - width * 0.3f, width * 0.6f, width * 0.6f), SpotWalker, true);
                    if (looking) Tap(square, new TapAction { Option = cell + 1 });
                }
        }

        // The line: one stop per cell, laid along the width, or up the height on an upright
        // screen, each with its label.
        void DrawSpotLine(Rect area, SpotGame game, bool looking)
        {
            var round = game.Round;
            int cells = round.Columns;
            bool cursorMoles = looking && !TouchControls.Live;
            var letters = new GUIStyle(_searchLetter) { fontSize = _upright ? 30 : 28 };
            letters.normal.textColor = Color.white;
            // Stops share the full height on an upright screen, or the width less 20 on each side
            // on a wide one.
            float pitch = (_upright ? area.height : area.width - 40f) / cells;
            for (int cell = 0; cell < cells; cell++)
            {
                bool named = cell < round.ColumnLabels.Length && !string.IsNullOrEmpty(round.ColumnLabels[cell]);
                bool caught = SpotFace(game, cell, out var face);
                Rect hit, stem, caption, moleHead;
                if (_upright)
                {
                    // On an upright screen cell 0 sits at the bottom: with a height of 600 and 5
                    // cells, the pitch is 120 and cell 0 spans the last 120 units.
                    float column = area.yMax - (cell + 1) * pitch;
                    hit = new Rect(area.x, column, area.width, pitch);
                    float stemWidth = named ? 70f : 44f;
                    // A labelled stop gets a longer tick across the line than an unlabelled one.
                    stem = new Rect(area.center.x - stemWidth, column + pitch / 2f - 3f, stemWidth * 2f, 6f);
                    caption = new Rect(area.center.x - 220f, column + pitch / 2f - 22f, 140f, 44f);
                    // The head is kept 4 under the pitch and at most 40 wide (44 on a wide
                    // screen), so neighbouring heads do not touch.
                    float head = Mathf.Min(pitch - 4f, 40f);
                    moleHead = new Rect(area.center.x + 90f, column + (pitch - head) / 2f, head, head);
                }
                else
                {
                    float column = area.x + 20f + cell * pitch;
                    float middle = area.center.y;
                    // The tap area is the full pitch wide and 220 tall, much larger than the head,
                    // so each stop is easy to hit.
                    hit = new Rect(column, middle - 110f, pitch, 220f);
                    float stemHeight = named ? 34f : 20f;
                    stem = new Rect(column + pitch / 2f - 3f, middle - stemHeight, 6f, stemHeight * 2f);
                    caption = new Rect(column + pitch / 2f - 60f, middle + 40f, 120f, 40f);
                    float head = Mathf.Min(pitch - 4f, 44f);
                    moleHead = new Rect(column + (pitch - head) / 2f, middle - 44f - head, head, head);
                }
                if (cursorMoles && game.Cursor == cell) Panel(new Rect(moleHead.x - 4f, moleHead.y - 4f, moleHead.width + 8f, moleHead.height + 8f), Sun, true);
                Panel(moleHead, caught ? face : new Color(1f, 1f, 1f, MoleDizzy), false);
                Panel(stem, Color.white, false);
                if (named) UiText.Label(caption, round.ColumnLabels[cell], letters);
                if (looking) Tap(hit, new TapAction { Option = cell + 1 });
            }
            // The spine runs from the centre of the first stop to the centre of the last, and is
            // drawn after the stops, so it lies over their ticks.
            if (_upright) Panel(new Rect(area.center.x - 3f, area.y + pitch / 2f, 6f, area.height - pitch), Color.white, false);
            else Panel(new Rect(area.x + 20f + pitch / 2f, area.center.y - 3f, pitch * (cells - 1), 6f), Color.white, false);
        }

        // The spot game with its art; without the art, the plain board is drawn instead.
        void DrawSpot(Rect body, SpotGame game, ActivityController activity)
        {
            // MiniBackdrop is reached only when both sprites exist; if either sprite is missing or
            // the backdrop returns false, the plain board is drawn instead.
            if (MiniArt.Get(SpotArt, "tile_sand") == null || MiniArt.Get(SpotArt, "stone") == null || !MiniBackdrop(body, SpotArt, "background"))
            {
                DrawSpotPlain(body, game, activity);
                return;
            }
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            var round = game.Round;
            if (round == null || game.Current == SpotGame.Step.Waiting || game.Current == SpotGame.Step.Done) return;
            if (_searchLetter == null) _searchLetter = new GUIStyle(_resultTitle) { fontSize = 40, wordWrap = false, alignment = TextAnchor.MiddleCenter };
            bool looking = game.Current == SpotGame.Step.Looking;
            float now = Time.unscaledTime;
            // A step change is handled once: the thud plays on entering Right, and ClearBits runs
            // when Looking starts with nothing found.
            if (game.Current != _spotStep)
            {
                _spotStep = game.Current; _spotStepAt = now;
                if (game.Current == SpotGame.Step.Right) ArtSound.Play("fx.thud", LinkBurstLife, 0.85f, 0.06f);
                if (game.Current == SpotGame.Step.Looking && game.Found == 0) ClearBits();
            }
            if (game.Found != _spotFoundSeen)
            {
                // Sounds play only when the count grows from a seen count of zero or more, so a
                // negative _spotFoundSeen skips them on the first sync; the collect sound's third
                // argument rises 0.05 per find, to 1.15 at the third.
                if (game.Found > _spotFoundSeen && _spotFoundSeen >= 0) { _spotFoundAt = now; ArtSound.Play("fx.crunch", 0.5f, LinkBurstLife, 0.06f); ArtSound.Play("fx.collect", 0.7f, 1f + 0.05f * game.Found, 0.06f); }
                _spotFoundSeen = game.Found;
            }
            float top = body.y + 74f;
            string said = game.Asked.Args != null ? Resolve(round.PromptKey, game.Asked.Args) : _text.Format(round.PromptKey, game.Asked.Name);
            float signWidth = Mathf.Min(1100f, body.width - 60f);
            var ask = new Rect(body.center.x - signWidth / 2f, top, signWidth, _upright ? 110f : 72f);
            // The sign is at most 1100 wide, centred on the body.
            WoodSign(ask, said, 34);
            top = ask.yMax + 12f;
            // The time left: a strip under the sign.
            if (game.TimeLimit > 0)
            {
                float left = (float)(game.TimeLeft / game.TimeLimit);
                var strip = new Rect(ask.x + 60f, top, ask.width - 120f, 12f);
                Panel(new Rect(strip.x - 3f, strip.y - 3f, strip.width + 6f, strip.height + 6f), new Color(0.25f, 0.15f, 0.05f, 0.6f), false);
                if (left > 0f) Panel(new Rect(strip.x, strip.y, Mathf.Max(12f, strip.width * left), strip.height), left < 0.3f ? Wrong : Sun, false);
                top += 20f;
            }
            int done = round.Targets.Count;
            var coin = MiniArt.Get(SpotArt, "coin");
            for (int mark = 0; mark < done; mark++)
            {
                // Only the newest coin pops, easing from zero to full size over 0.25 seconds after
                // _spotFoundAt; halfway, at 0.125 seconds, the ease is given 0.5. The other coins
                // keep a pop of 1, which makes them 30 wide.
                float pop = mark == game.Found - 1 ? EaseOutBack(Mathf.Clamp01((now - _spotFoundAt) / 0.25f)) : 1f;
                // Subtracting 15 times pop keeps the coin centred in its 34 slot as it grows;
                // found coins are drawn white and the rest greyed.
                ArtSprite(new Rect(body.center.x - done * 17f + mark * 34f + 17f - 15f * pop, top + 15f - 15f * pop, 30f * pop, 30f * pop),
                    coin, mark < game.Found ? Color.white : new Color(0.3f, 0.3f, 0.3f, CardPopSeconds));
            }
            top += OptionChipSize;
            Rect shape = new Rect(body.x + 20f, top, body.width - 40f, Mathf.Max(200f, body.yMax - top - 6f));
            // The art versions of the line and the board take the same area and the same looking
            // flag as the plain ones.
            if (round.Line) DrawSpotLineArt(shape, game, looking);
            else DrawSpotMapArt(shape, game, looking);
        }
    }
}
