/*
 * Draws four minigame screens with Unity's immediate-mode GUI: a grid search map, a one-line slot
 * variant of the same search, a note-reading staff quiz, and a plain selling-stand screen. Each
 * method rebuilds its whole layout from the given Rect on every call. It draws panels, sprites and
 * labels in back-to-front order and registers tap zones through Tap with an Option code: cell or
 * column plus one, 1 for the stand's jug, and 10 plus the index for offer cards. Animation state
 * persists between calls in shared fields: the walker position and facing, the find and step
 * timestamps, and the last staff step. Lazily built styles are cached in fields too. Particle
 * bursts are queued through Burst, gated by Once, and drawn when DrawBits runs.
 */
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Games;
using DralaRia.MiniGames.Spot;
using DralaRia.MiniGames.Stand;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>
        /// Lays out a Columns by Rows board of square tiles centred in area, with row and column
        /// labels in a margin strip. When the round has a start, it also adds four side labels and
        /// an optional compass. Each tile gets a texture chosen through SpotFace and a coin where a
        /// target was found. A walker sprite eases toward the game's Walker cell.
        /// </summary>
        private void DrawSpotMapArt(
            Rect area,
            SpotGame game,
            bool looking)
        {
            SpotRound spot = game.Round;

            int columns = spot.Columns;
            int rows = spot.Rows;

            // A non-negative Start switches to the signed layout. That layout widens the label
            // band, draws the side labels and compass, and suppresses the coin drawing further
            // down, which requires Start below zero.
            bool signed = spot.Start >= 0;
            float band = signed ? SplitTextBoost : 0.7f;
            // Each cell takes its size plus a 3px gap, and band reserves extra cell-widths for the
            // label strips; the smaller fit of the two axes wins. Example with band 0.7: an
            // 800x600 area with 8 columns and 6 rows gives (800-24)/8.7 ≈ 89.2 and (600-16-18)/6.7
            // ≈ 84.5, so cells are about 84.5px.
            float cellAvailable = Mathf.Min(
                (area.width - 3f * columns) / (columns + band),
                (area.height - 16f - 3f * rows) / (rows + band));

            // The label strip is 70% of a cell thick. The signed layout counts it on both sides of
            // the board, the plain layout on one side only.
            float chip = cellAvailable * 0.7f;
            float boardWidth = chip * (signed ? 2f : 1f)
                + columns * (cellAvailable + 3f);
            float boardHeight = chip * (signed ? 2f : 1f)
                + rows * (cellAvailable + 3f);
            // Centres the whole board, then shifts right by one strip, so the row labels fit in
            // the chip-wide space left of the grid.
            float originX = area.center.x - boardWidth / 2f + chip;
            float originY = area.y + (area.height - boardHeight) / 2f + chip;
            // The grid spans every cell plus the gaps between cells, but not the trailing gap
            // after the last one.
            float gridWidth = columns * (cellAvailable + 3f) - 3f;
            float gridHeight = rows * (cellAvailable + 3f) - 3f;

            // Two nested frames around the grid: a 12px outer border, then a darker 5px inner
            // backing.
            Panel(
                new Rect(originX - 12f, originY - 12f, gridWidth + 24, gridHeight + 24),
                new Color(0.36f, 0.2f, 0.08f, 0.95f),
                true);
            Panel(
                new Rect(originX - 5f, originY - 5f, gridWidth + 10, gridHeight + 10),
                new Color(0.20f, 0.11f, 0.04f, RightPopTime),
                false);

            // Label font is half a cell, clamped to 16..44; the 84.5px cell above rounds to 42.
            int chipText = Mathf.Clamp(
                Mathf.RoundToInt(cellAvailable * 0.5f),
                16,
                44);
            // Bounded by both the column count and the label array, so a round with fewer labels
            // than columns leaves the remaining columns unlabelled instead of reading past the
            // array.
            for (int column = 0;
                 column < columns && column < spot.ColumnLabels.Length;
                 column++)
            {
                // Column labels sit in the strip above the grid, aligned with their cell and
                // offset 12px further up.
                OutlinedLabel(
                    new Rect(originX
                        + column * (cellAvailable + 3f), originY - chip - 12,
                        cellAvailable, chip),
                    spot.ColumnLabels[column],
                    chipText,
                    Color.white);
            }

            for (int row = 0;
                 row < rows && row < spot.RowLabels.Length;
                 row++)
            {
                // Row labels sit in the strip left of the grid, each one cell tall and aligned
                // with its row.
                OutlinedLabel(
                    new Rect(originX - chip - 12,
                        originY + row * (cellAvailable + 3f), chip,
                        cellAvailable),
                    spot.RowLabels[row],
                    chipText,
                    Color.white);
            }

            // Each of the four side labels spans the full length of one grid side, placed chip
            // plus 12px outside the grid, the same offset the row and column labels use.
            if (signed)
            {
                OutlinedLabel(
                    new Rect(originX, originY - chip - 12, gridWidth, chip),
                    _text.Get("q.dir.0"),
                    chipText,
                    Color.white);
                OutlinedLabel(
                    new Rect(originX, originY + gridHeight + 12, gridWidth, chip),
                    _text.Get("q.dir.4"),
                    chipText,
                    Color.white);
                OutlinedLabel(
                    new Rect(originX - chip - 12, originY, chip, gridHeight),
                    _text.Get("plaza.compass.6"),
                    chipText,
                    Color.white);
                OutlinedLabel(
                    new Rect(originX + gridWidth + 12, originY, chip, gridHeight),
                    _text.Get("plaza.compass.2"),
                    chipText,
                    Color.white);

                // The compass is only drawn when its texture loads and the space right of the
                // right-hand label beats its width by more than 10px. Its height is half the grid,
                // capped at 220, and its width keeps the texture's aspect. A 500px-tall grid with
                // a 256x512 texture gives 220 by 110.
                Texture2D compass = MiniArt.Get(SpotArt, "compass");
                float compassHeight = Mathf.Min(gridHeight * 0.5f, 220f);
                float compassWidth = compass != null
                    ? compassHeight
                        * compass.width
                        / compass.height
                    : 0f;
                // Free width from the right edge of the right side label to the area's right edge.
                float sideRoom = area.xMax
                    - (originX + gridWidth + 12 + chip);
                if (compass != null && sideRoom > compassWidth + 10)
                {
                    // Centred within that free side room horizontally and on the grid vertically.
                    ArtSprite(
                        new Rect(
                            originX + gridWidth
                                + 12 + chip
                                + (sideRoom - compassWidth) / 2f,
                            originY + (gridHeight - compassHeight) / 2f,
                            compassWidth,
                            compassHeight),
                        compass,
                        Color.white);
                }
            }

            // Each state texture falls back to the plain sand tile, so a missing variant draws as
            // ordinary sand.
            Texture2D sand = MiniArt.Get(SpotArt, "tile_sand");
            Texture2D darkSand = MiniArt.Get(SpotArt, "tile_sand_dark")
                ?? sand;
            Texture2D found = MiniArt.Get(SpotArt, "tile_found")
                ?? sand;
            Texture2D wrong = MiniArt.Get(SpotArt, "tile_wrong")
                ?? sand;
            Texture2D coin = MiniArt.Get(SpotArt, "coin");
            // The keyboard cursor highlight only appears while the player can act and touch
            // controls are not in use.
            bool cursorVisible = looking && !TouchControls.Live;

            // Stays zero-sized unless some cell matches game.Walker; the width check before the
            // walker is drawn relies on this.
            Rect walker = new Rect();
            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    // Row-major index, the same numbering used for Cursor, Walker, target cells
                    // and tap options; with 8 columns, row 2 column 3 is cell 19.
                    int cell = row * columns + column;
                    Rect tile = new Rect(originX
                            + column * (cellAvailable + 3f), originY
                            + row * (cellAvailable + 3f), cellAvailable,
                        cellAvailable);
                    // A revealed cell gets the found texture when its face colour equals Done and
                    // the wrong texture otherwise.
                    bool showsFace = SpotFace(
                        game, cell, out Color expectedFace);
                    // Drawn before the tile and 4px larger on each side, so it shows only as a
                    // border around the cursor cell.
                    if (cursorVisible && game.Cursor == cell)
                    {
                        Panel(
                            new Rect(tile.x - 4, tile.y - 4,
                                tile.width + 8, tile.height + 8),
                            Sun,
                            true);
                    }

                    // Unrevealed cells alternate between the two sand textures in a checkerboard
                    // by the parity of row plus column.
                    ArtSprite(
                        tile,
                        showsFace
                            ? expectedFace == Done ? found : wrong
                            : (row + column) % 2 == 0 ? sand : darkSand,
                        Color.white);

                    // Coins mark correctly found cells, only in the unsigned layout and only when
                    // the coin texture exists.
                    if (showsFace
                        && expectedFace == Done
                        && spot.Start < 0
                        && coin != null)
                    {
                        // Only the most recent find, the target at index Found minus one, counts
                        // as arriving; earlier finds show a resting coin.
                        bool arrived = game.Found > 0
                            && spot.Targets[game.Found - 1].Cell == cell;
                        float seconds
                            = Time.unscaledTime - _spotFoundAt;
                        // The arriving coin lifts by up to 35% of a cell following Wobble over
                        // time since the find. Negative Wobble values are clamped to zero, so the
                        // coin never sinks below its resting spot.
                        float rise = arrived
                            ? cellAvailable * 0.35f
                                * Mathf.Max(
                                    0f,
                                    Wobble(seconds, 1.5f, 4f))
                            : 0f;
                        // Coin is 48% of a cell square, centred horizontally and sitting slightly
                        // above the tile centre.
                        ArtSprite(
                            new Rect(
                                tile.center.x
                                    - cellAvailable * 0.24f,
                                tile.center.y
                                    - cellAvailable * 0.3f
                                    - rise,
                                cellAvailable * 0.48f,
                                cellAvailable * 0.48f),
                            coin,
                            Color.white);
                        // Dust and sparkles fire only for the arriving coin, within BubbleRise
                        // seconds of the find, and Once keyed on the find time lets them trigger a
                        // single time per find instead of every GUI pass.
                        if (arrived
                            && seconds < BubbleRise
                            && Once("spot.dig", _spotFoundAt))
                        {
                            // Particle spread and scale follow the cell size, so the bursts keep
                            // the same proportion on small and large boards.
                            Burst(
                                Bits.Dust,
                                tile.center,
                                8,
                                cellAvailable * 0.3f,
                                new Color(0.9f, 0.78f, 0.5f),
                                cellAvailable / 90f);
                            Burst(
                                Bits.Sparkles,
                                tile.center,
                                5,
                                Mathf.Max(
                                    8f,
                                    cellAvailable * BubbleRise),
                                Sun,
                                cellAvailable / 120f);
                        }
                    }

                    // While the game is in its Wrong step, a revealed non-Done cell can trigger a
                    // reddish dust puff, gated by Once on the step's start time.
                    if (showsFace
                        && expectedFace != Done
                        && game.Current == SpotGame.Step.Wrong
                        && Once("spot.wrong", _spotStepAt))
                    {
                        Burst(
                            Bits.Dust, tile.center, 6,
                            cellAvailable * 0.3f,
                            new Color(0.85f, 0.6f, 0.5f),
                            cellAvailable / 110f);
                    }
                    if (game.Walker == cell)
                    {
                        walker = tile;
                    }

                    // Tap options are one-based, cell plus one, so cell 0 reports option 1.
                    if (looking)
                    {
                        Tap(
                            tile,
                            new TapAction
                            {
                                Option = cell + 1
                            });
                    }
                }
            }

            Texture2D picTexture = MiniArt.Get(SpotArt, "meerkat");
            if (walker.width > 0 && picTexture != null)
            {
                float time = Time.unscaledTime;
                // The walker stands on the bottom centre of its tile, lifted 5% of a cell.
                Vector2 standing = new Vector2(
                    walker.center.x,
                    walker.yMax
                        - cellAvailable * 0.05f);
                // The stored position starts as NaN. On the first draw, or after a jump of more
                // than six cells (about 500px with 84px cells), it snaps to the target instead of
                // walking there.
                if (float.IsNaN(_spotWalker.x)
                    || (standing - _spotWalker).magnitude
                    > cellAvailable * 6f)
                {
                    _spotWalker = standing;
                }

                // Facing only flips when the horizontal gap exceeds 1px, so purely vertical moves
                // keep the previous facing.
                if (Mathf.Abs(standing.x - _spotWalker.x) > 1f)
                {
                    _spotLeft
                        = standing.x < _spotWalker.x;
                }

                // Counts as hopping while more than 1.5px from its target, which drives both the
                // frame choice and the disabled bob below.
                bool hopping = (standing
                        - _spotWalker).magnitude > 1.5f;
                // Position only advances on Repaint, because the GUI runs this code for several
                // events per frame and moving on each would multiply the speed. Speed is 3 cells
                // per second with the frame time capped at 0.05s; for 84px cells that is 252px/s,
                // and at most 12.6px per step.
                if (Event.current.type == EventType.Repaint)
                {
                    _spotWalker = Vector2.MoveTowards(
                        _spotWalker,
                        standing,
                        cellAvailable * 3f * Mathf.Min(
                            Time.unscaledDeltaTime,
                            0.05f));
                }

                float since = time - _spotFoundAt;
                // The reaction frames are only used when at least four meerkat frames exist,
                // matching indices 0 to 3 below.
                bool bird = ArtFrameCount(
                        SpotArt,
                        "meerkat") >= 4;
                // While hopping, frames 0 and 1 alternate every eighth of a second. Otherwise
                // frame 2 shows for 0.5s after a find and frame 3 until 1.3s, and -1 selects the
                // static picture.
                int reaction = hopping
                    ? Mathf.FloorToInt(time * 8f) % 2
                    : since < 0.5f
                        ? 2
                        : since < 1.3f ? 3 : -1;
                // A missing individual frame falls back to the static picture.
                Texture2D avatar = bird && reaction >= 0
                    ? MiniArt.Get(
                        SpotArt,
                        "anim/meerkat_" + reaction) ?? picTexture
                    : picTexture;
                float avatarHeight
                    = cellAvailable * 0.85f;
                float avatarWidth
                    = avatarHeight * avatar.width
                    / avatar.height;
                // The gentle idle bob applies only to the static picture while standing still, at
                // up to 3% of a cell.
                float bob = hopping || avatar != picTexture
                    ? 0f
                    : Mathf.Abs(
                            Mathf.Sin(time * 4f))
                        * cellAvailable * 0.03f;
                // The sprite's bottom centre sits on the eased walker position, raised by the bob.
                Rect avatarRect = new Rect(
                    _spotWalker.x - avatarWidth / 2f,
                    _spotWalker.y
                        - avatarHeight - bob,
                    avatarWidth,
                    avatarHeight);
                // Only animation frames are mirrored for left facing; the static picture always
                // draws unflipped.
                if (_spotLeft && avatar != picTexture)
                {
                    ArtMirrored(avatarRect, avatar);
                }
                else
                {
                    ArtSprite(
                        avatarRect,
                        avatar,
                        Color.white);
                }
            }

            // Renders the particles queued by the Burst calls above, so they appear over the board
            // and walker.
            DrawBits();
        }

        /// <summary>
        /// One-row variant of the search: each column is a slot along a track. Slots are stacked
        /// bottom to top when _upright and run left to right otherwise. Each slot has a stone that
        /// is tinted once revealed, a tick, an optional label, and a tap zone.
        /// </summary>
        private void DrawSpotLineArt(
            Rect area,
            SpotGame game,
            bool looking)
        {
            SpotRound spot = game.Round;

            int columns = spot.Columns;
            bool cursorVisible = looking && !TouchControls.Live;
            Texture2D stone = MiniArt.Get(SpotArt, "stone");

            // Slot size divides the track length by the column count; the landscape track loses
            // 20px at each end. Example: 840px wide with 8 columns gives 100px slots.
            float lineHeight = (_upright
                        ? area.height
                        : area.width - 40f) / columns;
            // The track bar runs between the centres of the first and last slots, so its length is
            // one slot short of the full span.
            if (_upright)
            {
                Panel(
                    new Rect(area.center.x - 4f,
                        area.y + lineHeight / 2f, 8,
                        area.height - lineHeight),
                    new Color(1, 1, 1, RightPopTime),
                    false);
            }
            else
            {
                Panel(
                    new Rect(area.x + 20f + lineHeight / 2f,
                        area.center.y - 4f,
                        lineHeight * (columns - 1), 8),
                    new Color(1, 1, 1, RightPopTime),
                    false);
            }

            for (int column = 0; column < columns; column++)
            {
                // A column counts as labelled only when a non-empty label exists at its index, and
                // that switches on a longer tick and the label text.
                bool signed = column < spot.ColumnLabels.Length
                    && !string.IsNullOrEmpty(spot.ColumnLabels[column]);
                Color markColour;
                // The column index is passed as the cell number, so the line uses the same reveal
                // and cursor numbering as a one-row grid.
                bool showsMark = SpotFace(
                    game,
                    column,
                    out markColour);
                Rect line, socket, marker, drawing;
                Color icon;
                if (_upright)
                {
                    // Column 0 occupies the bottom slot; each further column sits one slot higher.
                    float floorY = area.yMax
                        - (column + 1) * lineHeight;
                    line = new Rect(
                        area.x,
                        floorY,
                        area.width,
                        lineHeight);
                    // Horizontal tick across the vertical track, 140px wide when labelled and 88px
                    // otherwise.
                    float socketHalf
                        = signed ? 70f : 44f;
                    socket = new Rect(
                        area.center.x - socketHalf,
                        floorY + lineHeight / 2
                            - 3,
                        socketHalf * 2,
                        6);
                    // Label box placed left of the track, with CardDot as the vertical offset from
                    // the slot's middle.
                    marker = new Rect(
                        area.center.x - 220,
                        floorY
                            + lineHeight / 2f
                            - CardDot,
                        140,
                        44);
                    // Stone art is capped at 50px and at slot height minus 4, drawn at a 0.6
                    // aspect to the right of the track.
                    float artSize = Mathf.Min(
                        lineHeight - 4,
                        50f);
                    drawing = new Rect(
                        area.center.x + 90f,
                        floorY
                            + (lineHeight
                               - artSize * 0.6f)
                            / 2f,
                        artSize,
                        artSize * 0.6f);
                }
                else
                {
                    // Left edge of this column's slot, after the 20px lead margin.
                    float left = area.x + 20f
                        + column * lineHeight;
                    float middle = area.center.y;
                    // The 220px-tall band centred on the track doubles as this slot's tap zone.
                    line = new Rect(
                        left,
                        middle - 110f,
                        lineHeight,
                        220f);
                    // Vertical tick across the horizontal track, with half-height
                    // PictureNameHeight when labelled and 20 otherwise.
                    float socketHalf
                        = signed ? PictureNameHeight : 20f;
                    socket = new Rect(
                        left + lineHeight / 2f - 3,
                        middle
                            - socketHalf,
                        6,
                        socketHalf * 2);
                    // Label box 120px wide, centred on the slot just below the track.
                    marker = new Rect(
                        left + lineHeight / 2 - 60,
                        middle + 40f,
                        120,
                        40);
                    // Stone art is capped at 60px and at slot width minus 2, placed above the
                    // track.
                    float artSize = Mathf.Min(
                        lineHeight - 2,
                        60f);
                    drawing = new Rect(
                        left + (lineHeight - artSize) / 2f,
                        middle - 44f - artSize * 0.6f,
                        artSize,
                        artSize * 0.6f);
                }

                // The cursor highlight frames the stone, not the whole slot.
                if (cursorVisible
                    && game.Cursor == column)
                {
                    Panel(
                        new Rect(drawing.x - 4, drawing.y - 4,
                            drawing.width + 8,
                            drawing.height + 8),
                        Sun,
                        true);
                }

                // Revealed stones tint green when their face matches Done and red otherwise;
                // hidden stones keep the texture's own colours.
                icon = showsMark
                    ? markColour == Done
                        ? new Color(0.55f, 1, 0.5f)
                        : new Color(1, 0.5f, 0.45f)
                    : Color.white;
                ArtSprite(drawing, stone, icon);
                Panel(
                    socket,
                    Color.white,
                    false);

                if (signed)
                {
                    OutlinedLabel(
                        marker,
                        spot.ColumnLabels[column],
                        _upright ? 30 : 28,
                        Color.white);
                }

                if (looking)
                {
                    // As on the map, options are one-based: column plus one.
                    Tap(
                        line,
                        new TapAction()
                        {
                            Option = column + 1
                        });
                }
            }
        }

        /// <summary>
        /// Draws the note-reading quiz on a paper staff: clef, five lines, ledger lines, an
        /// animated note with answer feedback, an optional hopping mascot, and the answer choices
        /// below.
        /// </summary>
        private void DrawNotes(
            Rect body,
            StaffNotesGame game,
            ActivityController activity)
        {
            Texture2D paper = MiniArt.Get(StaffArt, "paper_blank");
            Texture2D note = MiniArt.Get(StaffArt, "note_quarter");
            Texture2D treble = MiniArt.Get(StaffArt, "treble_clef");
            // Any missing texture, or a false result from MiniBackdrop, sends drawing to
            // DrawNotesPlain. Because of short-circuiting, MiniBackdrop only runs once all three
            // textures have loaded.
            if (paper == null
                || note == null
                || treble == null
                || !MiniBackdrop(
                    body,
                    StaffArt,
                    "background"))
            {
                DrawNotesPlain(
                    body,
                    game,
                    activity);
                return;
            }

            DrawStatus(
                new Rect(
                    body.x,
                    body.y,
                    body.width,
                    56),
                activity);
            DrawProgress(
                body,
                game.StepNumber,
                game.Steps,
                game.CorrectSteps,
                game.PassCorrect);
            // Staff positions count half-steps, so each position is half a row. The top position
            // is raised to at least MagnetTapRows.
            var range = StaffNotesGame.RangeFor(game.Level);
            int bottom = range.Item1;
            int top = Mathf.Max(
                range.Item2,
                MagnetTapRows);

            // highestLine is at most -4. rowHeight divides 220px across the span from it to the
            // top position, capped by CardPad. Example: top 12 and highestLine -4 give
            // 220/(16/2+1) ≈ 24.4px.
            int highestLine = Mathf.Min(
                bottom,
                -4);
            float rowHeight = Mathf.Min(
                CardPad,
                220f / ((top - highestLine) / 2f + 1f));
            float staffWidth = Mathf.Min(
                body.width - 40f,
                720f);
            // The staff view is at most 720px wide, centred, and 270px tall, starting 94px below
            // the body top.
            Rect view = new Rect(
                body.center.x
                    - staffWidth / 2f,
                body.y + 94f,
                staffWidth,
                270f);
            // Nine-slice paper background extending 10px beyond the view on every side, with fixed
            // 48/40 source borders.
            ArtSliceSource(
                new Rect(view.x - 10, view.y - 10,
                    view.width + 20, view.height + 20),
                paper,
                new Rect(
                    0,
                    0,
                    paper.width,
                    paper.height),
                48,
                40,
                48,
                40,
                0.7f);
            float topLine = view.y
                + PictureNameHeight
                + (top / 2f + 0.5f) * rowHeight;
            Color reference
                = new Color(0.22f, 0.14f, 0.1f);
            for (int line = 0; line < 5; line++)
            {
                Bar(
                    new Rect(
                        view.x + OptionChipSize,
                        topLine
                            - line * rowHeight
                            - 1.5f,
                        view.width - 72f, 3.5f),
                    reference);
            }

            // Bass uses the DrawClef routine; treble is a sprite 6.2 rows tall whose width keeps
            // the texture's aspect ratio.
            if (game.Bass)
            {
                DrawClef(
                    view.x + 50f,
                    topLine,
                    rowHeight,
                    true);
            }
            else
            {
                float clefHeight = rowHeight
                    * 6.2f;
                float clefWidth = clefHeight
                    * treble.width
                    / treble.height;
                ArtSprite(
                    new Rect(
                        view.x + 40f,
                        topLine
                            - rowHeight
                            - clefHeight * 0.64f,
                        clefWidth,
                        clefHeight),
                    treble,
                    Color.white);
            }

            // The style is built once and cached, but its text colour is reassigned on every call
            // below.
            if (_staffInk == null)
            {
                _staffInk = new GUIStyle(_small)
                {
                    fontStyle = FontStyle.Bold,
                    alignment = TextAnchor.MiddleLeft
                };
            }

            _staffInk.normal.textColor = SignInk;
            // From level 11 on, the clef's name is shown in the staff's top-right corner.
            if (game.Level >= 11)
            {
                UiText.Label(
                    new Rect(
                        view.xMax - 290f,
                        view.y + 6f,
                        260f,
                        30f),
                    _text.Get(game.ClefKey),
                    new GUIStyle(_staffInk)
                    {
                        alignment
                            = TextAnchor.MiddleRight
                    });
            }

            bool answering
                = game.Current == StaffNotesGame
                        .Step.Right
                    || game.Current == StaffNotesGame
                        .Step.Wrong;
            float time = Time.unscaledTime;
            // Detects step changes so the timestamp resets only once per change, despite several
            // GUI passes per frame. The plop sound plays once when a new question starts asking.
            if (game.Current != _staffStep)
            {
                _staffStep = game.Current;
                _staffStepAt = time;
                if (game.Current == StaffNotesGame
                        .Step.Asking)
                {
                    ArtSound.Play(
                        "fx.plop",
                        0.45f,
                        1.2f,
                        0.06f);
                }
            }

            float since = time - _staffStepAt;
            // The note is hidden during Waiting and Done.
            if (game.Current != StaffNotesGame.Step.Waiting
                && game.Current
                != StaffNotesGame.Step.Done)
            {
                int position = game.StaffPosition;
                float y = topLine - position * rowHeight / 2f;
                float centerX = view.center.x + 50f;
                int ledgerLines = game.LedgerLines;
                for (int step = 1;
                     step <= Mathf.Abs(ledgerLines);
                     step++)
                {
                    float lineY = ledgerLines < 0
                        ? topLine + step * rowHeight
                        : topLine - (4 + step) * rowHeight;
                    Bar(
                        new Rect(
                            centerX - rowHeight * 1.6f,
                            lineY - 1.5f, rowHeight * 3.2f, 3.5f),
                        reference);
                }

                // During feedback a translucent disc 1.5 rows in radius, coloured Done or Wrong,
                // glows behind the note head.
                if (answering)
                {
                    Color colour = game.Current
                        == StaffNotesGame
                            .Step.Right
                        ? Done
                        : Wrong;
                    float glow = rowHeight * 1.5f;
                    Dot(
                        new Rect(
                            centerX - glow,
                            y - glow,
                            glow * 2,
                            glow * 2),
                        new Color(
                            colour.r,
                            colour.g,
                            colour.b,
                            0.55f));
                }

                // The note sprite is 2.9 rows tall, its width keeping the texture's aspect ratio.
                float noteHeight = rowHeight * 2.9f;
                float noteWidth = noteHeight
                    * note.width
                    / note.height;
                // While asking, the note is lifted by (1 - EaseOutBounce(since/0.45)) times four
                // rows, so the drop plays over a 0.45-second timeline.
                float slide = game.Current
                        == StaffNotesGame.Step.Asking
                    ? (1f - EaseOutBounce(since / 0.45f))
                        * rowHeight * 4f
                    : 0f;
                float shake = game.Current
                        == StaffNotesGame.Step.Wrong
                    ? Shake(since, 6f, 0.45f)
                    : 0f;
                // The correct-answer hop is a bouncing sine of up to 0.6 rows that decays as
                // exp(-2.5t); after one second the height is scaled by about 0.08.
                float hop = game.Current
                        == StaffNotesGame.Step.Right
                    ? Mathf.Abs(
                            Mathf.Sin(since * 9f))
                        * rowHeight
                        * 0.6f
                        * Mathf.Exp(-since * 2.5f)
                    : 0f;
                // The rotation pivot is the note head, and notes at position 4 (the middle line)
                // and above turn 180 degrees, flipping the stem.
                ArtSpriteTurned(
                    new Rect(
                        centerX - noteWidth * 0.42f + shake,
                        y
                            - noteHeight * 0.85f
                            - slide
                            - hop,
                        noteWidth,
                        noteHeight),
                    note,
                    new Vector2(centerX + shake, y - slide - hop),
                    position < 4 ? 0f : 180f,
                    Color.white);
                // Once keyed on the step start limits the sparkle burst to one per correct answer.
                if (game.Current
                        == StaffNotesGame.Step.Right
                    && Once("staff.right", _staffStepAt))
                {
                    Burst(
                        Bits.Sparkles,
                        new Vector2(centerX, y),
                        10,
                        rowHeight * 0.9f,
                        Sun,
                        0.9f);
                }

                // The note's name appears to its right only while feedback is showing.
                if (answering)
                {
                    string noteName = _text.Get(
                        game.NoteKey);
                    UiText.Label(
                        new Rect(
                            centerX + rowHeight * 2,
                            y - 26f,
                            200, 52),
                        noteName,
                        new GUIStyle(_staffInk)
                        {
                            fontSize = 34
                        });
                }
            }

            Texture2D bunny = MiniArt.Get(
                StaffArt,
                "anim/note_hop_0");
            // The mascot is drawn only if its first frame exists and more than 150px remain right
            // of the staff.
            if (bunny != null
                && body.xMax - view.xMax > 150f)
            {
                float bunnyHeight = Mathf.Min(
                    170f,
                    view.height * 0.6f);
                float bunnyWidth = bunnyHeight
                    * bunny.width
                    / bunny.height;
                // Animation frames at 10 per second play during a correct answer while the clip is
                // still running; otherwise the first frame stands still.
                Texture2D frame
                    = game.Current
                            == StaffNotesGame
                                .Step.Right
                        && ArtFramePlaying(
                            StaffArt,
                            "note_hop",
                            since,
                            10f)
                    ? ArtFrame(
                        StaffArt,
                        "note_hop",
                        since,
                        10f,
                        false)
                    : bunny;
                // Anchored at the staff's bottom edge, just right of it, and passed a value
                // swinging between -0.03 and 0.03 over time.
                Vector2 bunnyAt = new Vector2(
                    view.xMax + 20f
                        + bunnyWidth / 2f,
                    view.yMax);
                Rect bunnyRect = new Rect(
                    bunnyAt.x
                        - bunnyWidth / 2f,
                    bunnyAt.y - bunnyHeight,
                    bunnyWidth,
                    bunnyHeight);
                ArtStretch(
                    bunnyRect,
                    frame,
                    bunnyAt,
                    0.03f * Mathf.Sin(time * 3f),
                    0f,
                    Color.white);
            }

            // Particles are drawn before the choices, so the answer buttons paint over them.
            DrawBits();
            // Option keys are resolved to display text in their original order, keeping indices
            // aligned with Selected, Answer and Chosen.
            List<string> keys = new List<string>();
            foreach (string option in game.Options)
            {
                keys.Add(_text.Get(option));
            }

            DrawChoices(
                view.yMax + 30,
                body,
                keys,
                game.Selected,
                game.Answer,
                game.Chosen,
                game.Current
                    == StaffNotesGame.Step.Asking,
                answering,
                true);
        }

        /// <summary>
        /// Draws the selling-stand round without art, in a top-to-bottom column: the goal sign, the
        /// money status, a goal meter, an optional timer bar and a start hint. Below that is a
        /// scene split between a jug button and a list of offer cards. Unlike the other screens it
        /// queues no particles and does not call DrawBits.
        /// </summary>
        private void DrawStandPlain(
            Rect body,
            StandGame game,
            ActivityController activity)
        {
            DrawStatus(
                new Rect(
                    body.x,
                    body.y,
                    body.width,
                    56),
                activity);
            DrawProgress(
                body,
                game.StepNumber,
                game.Steps,
                game.CorrectSteps,
                game.PassCorrect);
            // Outside an active day only the status strip and progress are shown.
            if (game.Current == StandGame.Step.Waiting
                || game.Current == StandGame.Step.Done
                || game.Day == null)
            {
                return;
            }

            if (_catchAsk == null)
            {
                _catchAsk = new GUIStyle(_resultTitle)
                {
                    fontSize = 38,
                    wordWrap = true,
                    alignment
                        = TextAnchor.MiddleCenter
                };
            }

            bool working = game.Current
                == StandGame.Step.Selling;
            StandDay day = game.Day;
            // y acts as a running cursor; each block below starts just under the previous one.
            float y = body.y + 70;
            string ask = _text.Format(
                "stand.ask",
                day.Goal.ToString());
            Rect askSign = new Rect(
                body.x + 30,
                y,
                body.width - 60,
                _upright ? 120 : 84);
            // A slightly larger panel drawn first forms the sign's border.
            Panel(
                new Rect(askSign.x - 5, askSign.y - 5,
                    askSign.width + 10,
                    askSign.height + 10),
                Sun,
                true);
            Panel(
                askSign,
                Ink,
                false);
            Rect askText = new Rect(
                askSign.x + 16,
                askSign.y + 4,
                askSign.width - 32,
                askSign.height - 8);
            UiText.Label(
                askText,
                ask,
                FitStyle(_catchAsk, ask, askText));
            y = askSign.yMax + 8;

            string status = _text.Format(
                "stand.status",
                game.Money.ToString(),
                day.Goal.ToString(),
                game.SalesLeft.ToString());
            Rect statusAt = new Rect(
                body.x + 30,
                y,
                body.width - 60,
                _upright ? 44 : 38);
            UiText.Label(
                statusAt,
                status,
                FitStyle(
                    new GUIStyle(_small)
                    {
                        alignment
                            = TextAnchor.MiddleCenter,
                        fontSize = 28,
                        fontStyle
                            = FontStyle.Bold
                    },
                    status,
                    statusAt));

            y = statusAt.yMax + 4;
            Rect meterTrack = new Rect(
                body.x + 60,
                y,
                body.width - 120,
                18);
            Panel(
                meterTrack,
                new Color(1, 1, 1, 0.14f),
                false);
            // The fill is the money-to-goal ratio clamped to 0..1, with a non-positive goal giving
            // 0 instead of dividing by zero. Example: 30 of 120 fills a quarter.
            float share = Mathf.Clamp01(
                day.Goal > 0
                    ? (float)game.Money / day.Goal
                    : 0f);
            // A non-zero share draws at least 12px so early progress stays visible; the fill turns
            // to the Wrong colour during the Wrong step.
            if (share > 0f)
            {
                Panel(
                    new Rect(
                        meterTrack.x,
                        meterTrack.y,
                        Mathf.Max(
                            12f,
                            meterTrack.width * share),
                        meterTrack.height),
                    game.Current
                            == StandGame.Step.Wrong
                        ? Wrong
                        : Done,
                    false);
            }

            y = meterTrack.yMax + 8;
            // The timer bar only appears when a limit is set. It turns to the Wrong colour below
            // 30% remaining, strictly, so a share of 0.25 is red while 0.3 is not.
            if (game.TimeLimit > 0)
            {
                float timeShare = (float)(game.TimeLeft / game.TimeLimit);
                Panel(
                    new Rect(
                        body.x + 80,
                        y,
                        body.width
                            - BottomLeftBlock,
                        12),
                    new Color(
                        1,
                        1,
                        1,
                        0.12f),
                    false);
                if (timeShare > 0)
                {
                    Panel(
                        new Rect(
                            body.x + 80,
                            y,
                            Mathf.Max(
                                12,
                                (body.width
                                    - BottomLeftBlock)
                                    * timeShare),
                            12),
                        timeShare < 0.3f
                            ? Wrong
                            : Sun,
                        false);
                }

                y += 20;
            }

            string hint = TouchControls.Live
                ? _text.Get("stand.go.touch")
                : WithUseKey(_text.Get(
                    "stand.go"));
            Rect hintAt = new Rect(
                body.x + 30,
                y,
                body.width - 60,
                30);
            // The start hint shows only while selling and before the first sale, that is while
            // SalesLeft still equals the day's Sales count.
            if (working
                && game.SalesLeft
                == day.Sales)
            {
                UiText.Label(
                    hintAt,
                    hint,
                    FitStyle(
                        new GUIStyle(_small)
                        {
                            alignment
                                = TextAnchor
                                    .MiddleCenter,
                            fontSize = 22
                        },
                        hint,
                        hintAt));
            }

            y = hintAt.yMax + 4;
            // The scene fills the rest of the body but is never shorter than 220px.
            Rect scene = new Rect(
                body.x + 20,
                y,
                body.width - 40,
                Mathf.Max(
                    220,
                    body.yMax - y - 6));
            // Upright layouts stack the jug desk (36% of height) above the offers; landscape puts
            // the desk in the left 40% beside them.
            Rect deskRect = _upright
                ? new Rect(
                    scene.x,
                    scene.y,
                    scene.width,
                    scene.height * 0.36f)
                : new Rect(
                    scene.x,
                    scene.y,
                    scene.width * 0.4f,
                    scene.height);
            Rect offerList = _upright
                ? new Rect(
                    scene.x,
                    deskRect.yMax + 10,
                    scene.width,
                    scene.height - deskRect.height - 10)
                : new Rect(
                    deskRect.xMax + 14,
                    scene.y,
                    scene.width - deskRect.width - 14,
                    scene.height);
            // The keyboard cursor is shown only while selling without touch; a negative Cursor
            // selects the jug, and Cursor i selects offer i.
            bool onDesk = working
                && !TouchControls.Live;
            Rect jugRect = new Rect(
                deskRect.x + 6,
                deskRect.y + 6,
                deskRect.width - 12,
                deskRect.height - 12);
            Panel(
                new Rect(
                    jugRect.x - 6,
                    jugRect.y - 6,
                    jugRect.width + 12,
                    jugRect.height + 12),
                (onDesk
                    && game.Cursor < 0)
                ? Color.white
                : Ink,
                true);
            // The jug area is filled with StandJug while selling and fades to a faint white
            // otherwise.
            Panel(
                jugRect,
                working
                    ? StandJug
                    : new Color(
                        1,
                        1,
                        1,
                        0.3f),
                false);

            // The jug picture is built from panels and dots scaled by 30% of the jug area's
            // shorter side, around a point 40% down.
            float artSize = Mathf.Min(
                jugRect.width,
                jugRect.height)
                * 0.3f;
            float centerX = jugRect.center.x;
            float artTop = jugRect.y
                + jugRect.height * 0.4f;
            Panel(
                new Rect(
                    centerX
                        - artSize * 0.6f,
                    artTop - artSize * 0.8f,
                    artSize * 1.2f,
                    artSize * 1.6f),
                new Color(
                    0.82f,
                    0.93f,
                    0.98f,
                    0.95f),
                false);
            Panel(
                new Rect(
                    centerX - artSize * 0.5f,
                    artTop - artSize * 0.55f,
                    artSize,
                    artSize * 1.25f),
                new Color(1f, 0.95f, 0.55f),
                false);
            // Sparkle offsets are in artSize units from the picture centre; each is a gold dot
            // with a paler inner dot.
            foreach (Vector2 sparkle
                in new[]
                {
                    new Vector2(-0.2f, -0.2f),
                    new Vector2(0.18f, 0.25f),
                    new Vector2(-0.45f, -0.95f)
                })
            {
                float starSize = artSize * 0.42f;
                Rect star = new Rect(
                    centerX + sparkle.x * artSize - starSize / 2f,
                    artTop + sparkle.y * artSize - starSize / 2f,
                    starSize,
                    starSize);
                Dot(
                    star,
                    new Color(
                        0.98f,
                        0.8f,
                        0.1f));
                Dot(
                    new Rect(
                        star.x
                            + star.width * 0.18f,
                        star.y
                            + star.height * 0.18f,
                        star.width * 0.64f,
                        star.height
                            * 0.64f),
                    new Color(
                        1,
                        0.97f,
                        0.7f));
            }

            // Three white bars form a bracket-shaped handle on the picture's right: top arm,
            // upright and bottom arm.
            Bar(
                new Rect(
                    centerX + artSize * 0.6f,
                    artTop - artSize * 0.4f,
                    artSize * 0.3f,
                    artSize * 0.14f),
                new Color(
                    1,
                    1,
                    1,
                    0.9f));
            Bar(
                new Rect(
                    centerX
                        + artSize * 0.8f,
                    artTop - artSize * 0.4f,
                    artSize * 0.14f,
                    artSize * 0.9f),
                new Color(
                    1,
                    1,
                    1,
                    0.9f));
            Bar(
                new Rect(
                    centerX + artSize * 0.6f,
                    artTop + artSize * 0.4f,
                    artSize * 0.3f,
                    artSize * 0.14f),
                new Color(
                    1,
                    1,
                    1,
                    0.9f));
            string pitch = _text.Format(
                "stand.sell",
                game.PerSale.ToString());
            Rect jugLabel = new Rect(
                jugRect.x + 8,
                jugRect.y + jugRect.height
                    * 0.7f,
                jugRect.width - 16,
                jugRect.height * 0.28f);
            // The fitted style is copied before its text colour is set, so CellInk applies to this
            // label's style only.
            GUIStyle pitchStyle
                = new GUIStyle(
                    FitStyle(
                        new GUIStyle(_resultTitle)
                        {
                            fontSize = 40,
                            alignment
                                = TextAnchor.MiddleCenter
                        },
                        pitch,
                        jugLabel))
                {
                    normal =
                    {
                        textColor = CellInk
                    }
                };
            UiText.Label(
                jugLabel,
                pitch,
                pitchStyle);
            // The jug reports option 1 and is tappable only while selling.
            if (working)
            {
                Tap(
                    jugRect,
                    new TapAction()
                    {
                        Option = 1
                    });
            }

            // Cards split the list height minus the 10px gaps, capped at 120px upright or 110px
            // landscape. Example: 500px across 4 offers gives 117.5px, capped to 110 in landscape;
            // with no offers the loop draws nothing.
            int offers = day.Offers.Count;
            float cardGap = 10f;
            float cardHeight = Mathf.Min(
                _upright ? 120 : 110,
                (offerList.height
                    - cardGap * (offers - 1))
                / offers);
            for (int i = 0;
                 i < offers;
                 i++)
            {
                StandOffer offer = day.Offers[i];
                Rect card = new Rect(
                    offerList.x + 6,
                    offerList.y + 6
                        + i * (cardHeight + cardGap),
                    offerList.width - 12,
                    cardHeight - 6);
                bool affordable
                    = game.CanBuy(i);
                // After a wrong move, the first offer of the day's best plan is highlighted as a
                // hint.
                bool hinted
                    = game.Current
                            == StandGame.Step
                                .Wrong
                        && day.BestPlan
                            .Length
                            > 0
                        && day.BestPlan[0]
                        == i;
                // Ring colour priority: the cursor's white, then bought, then the hint, then
                // affordable in Sun, and a faint ring otherwise.
                Color ring = onDesk
                        && game.Cursor == i
                    ? Color.white
                    : offer.Bought
                    ? Done
                    : hinted
                    ? Done
                    : affordable
                    ? Sun
                    : new Color(
                        1,
                        1,
                        1,
                        0.25f);
                Panel(
                    new Rect(
                        card.x - 5,
                        card.y - 5,
                        card.width + 10,
                        card.height + 10),
                    ring,
                    true);
                // Bought cards turn pale green, and unaffordable cards grey out only while
                // selling.
                Panel(
                    card,
                    offer.Bought
                        ? new Color(
                            0.8f,
                            0.93f,
                            0.8f)
                        : affordable
                            || !working
                        ? StandCard
                        : new Color(
                            0.8f,
                            0.8f,
                            0.78f),
                    false);

                string name = _text.Get(
                    "stand.offer."
                    + offer.Kind);
                Rect nameAt = new Rect(
                    card.x + 12,
                    card.y + 2,
                    card.width - CardPad,
                    card.height * 0.5f);
                GUIStyle nameStyle
                    = new GUIStyle(
                        FitStyle(
                            new GUIStyle(
                                _resultTitle)
                            {
                                fontSize = 34,
                                alignment
                                    = TextAnchor
                                        .MiddleLeft
                            },
                            name,
                            nameAt))
                    {
                        normal =
                        {
                            textColor
                                = CellInk
                        }
                    };
                UiText.Label(
                    nameAt,
                    name,
                    nameStyle);
                // Bought offers show the bought text plus their gain; others show cost and gain
                // through the offer format.
                string detail = offer.Bought
                    ? _text.Get("stand.bought")
                      + " · +"
                      + offer.Gain
                    : _text.Format(
                        "stand.offer",
                        offer.Cost.ToString(),
                        offer.Gain.ToString());
                Rect detailAt = new Rect(
                    card.x + 12,
                    card.y
                        + card.height * 0.5f,
                    card.width - CardPad,
                    card.height * 0.46f);
                GUIStyle detailStyle
                    = new GUIStyle(
                        FitStyle(
                            new GUIStyle(
                                _small)
                            {
                                fontSize = 28,
                                alignment
                                    = TextAnchor
                                        .MiddleLeft,
                                fontStyle
                                    = FontStyle
                                        .Bold
                            },
                            detail,
                            detailAt))
                    {
                        normal =
                        {
                            textColor
                                = CellInk
                        }
                    };
                UiText.Label(
                    detailAt,
                    detail,
                    detailStyle);
                // Only affordable offers are tappable, reporting 10 plus the index, so offer 2
                // reports 12 and never collides with the jug's 1.
                if (affordable)
                {
                    Tap(
                        card,
                        new TapAction()
                        {
                            Option = 10 + i
                        });
                }
            }
        }
    }
}
