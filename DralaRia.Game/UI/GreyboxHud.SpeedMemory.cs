/*
 * Draws three memory mini-games on the immediate-mode HUD on every GUI pass: flashed digits to
 * recall, a sequence of coloured shapes to rebuild, and a line of small grids to repaint. Each
 * draw method first decides whether the scene is "dressed", meaning its art set and backdrop are
 * present, and otherwise falls back to flat panels. It then draws status and progress and returns
 * early while the game waits. Layout is recomputed from the body rectangle and the game's counts,
 * and the game's Current step picks the teaching, answering or scored view. DrawPicker and
 * DrawGameShape read _shapesDressed, which DrawColorShapes sets first in the same pass. The matrix
 * view keeps timestamps in fields so its brush figure can animate across frames.
 */
using System;
using System.Linq;
using DralaRia.Dialogue;
using DralaRia.Content;
using DralaRia.Core;
using DralaRia.Learning;
using DralaRia.MiniGames;
using DralaRia.Missions;
using DralaRia.Feedback;
using DralaRia.Persistence;
using DralaRia.Progression;
using DralaRia.Stats;
using DralaRia.MiniGames.Games;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Moves through the game's steps: Waiting shows only status and progress, Flash shows the
        /// digits, Blank shows the host and no digits, the answer step shows typed digits with a
        /// cursor, and Right or Wrong add a score and the true digit under each miss.
        /// </summary>
        private void DrawFlashDigits(UnityEngine.Rect body, FlashDigitsGame game, ActivityController activity)
        {
            // MiniBackdrop is only called when both sprites are found, because && stops at the
            // first false operand.
            var dressed = MiniArt.Get(FlashDigArt, "box") != null && MiniArt.Get(FlashDigArt, "flash_panel") != null && MiniBackdrop(body, FlashDigArt, "background");
            if (dressed)
            {
                // a board under the status so its icons do not stand on the game
                Panel(new UnityEngine.Rect(body.x - 8f, body.y + 60f, body.width + 16f, body.height - 56f), new UnityEngine.Color(0.06f, 0.07f, MoleDizzy, 0.45f), false);
            }
            DrawStatus(new UnityEngine.Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            // Status and progress are already drawn, so a waiting or empty game still shows its
            // header.
            if (game.Count == 0 || game.Current == FlashDigitsGame.Step.Waiting) return;

            var seconds = SecondsText(game.FlashTime);
            UiText.Label(new UnityEngine.Rect(body.x, body.y + 92f, body.width * 0.6f, OptionChipSize), _text.Format("minigame.flash.info", game.Count.ToString(), seconds), _small);
            var scored = game.Current == FlashDigitsGame.Step.Right || game.Current == FlashDigitsGame.Step.Wrong;
            // Only the Right step uses the title style; Wrong keeps the small style.
            if (scored) UiText.Label(new UnityEngine.Rect(body.x + body.width * 0.4f, body.y + 92f, body.width * 0.6f - ScoreWidth, OptionChipSize), _text.Format("minigame.flash.score", game.RightDigits.ToString(), game.Count.ToString()), scored && game.Current == FlashDigitsGame.Step.Right ? _missionTitle : _small);
            // Binary games reserve a strip under the grid for the code table, except while the
            // digits are being flashed.
            var barHeight = game.Binary && game.Current != FlashDigitsGame.Step.Flash ? SlotHeight : 0f;
            var grid = new UnityEngine.Rect(body.x, body.y + 136f, body.width, body.height - 136f - 50f - barHeight);
            // Ceiling division gives the line count, and visible is the width of the widest line.
            // For example, 14 digits with RowLength 8 give 2 lines and 8 visible, and GroupSize 4
            // gives 2 groups.
            var lines = (game.Count + game.RowLength - 1) / game.RowLength;
            var visible = UnityEngine.Mathf.Min(game.Count, game.RowLength);
            var groups = (visible + game.GroupSize - 1) / game.GroupSize;
            const float gap = 6f;
            var dot = CardDot;
            // The cell size is the smallest of 78, the width that fits the visible cells, gaps and
            // group dots, and the height that fits all lines. Scored lines are 2.1 sizes tall to
            // make room for the fix box, so a 300-high grid with 2 scored lines allows
            // (300-24)/4.2, about 65.7.
            var size = UnityEngine.Mathf.Min(78f, (grid.width - 40f - dot * (groups - 1) - gap * visible) / visible, (grid.height - 12f * lines) / (lines * (scored ? 2.1f : 1.1f)));
            // This is the vertical pitch of one line, including its 12 px spacing.
            var cell = size * (scored ? 2.1f : 1.1f) + 12f;
            var shown = visible * (size + gap) + (groups - 1) * dot;
            // The origin centres the block in the grid. Max(0) pins it to the top when the lines
            // are taller than the grid.
            var origin = new UnityEngine.Vector2(grid.center.x - shown / 2f, grid.y + UnityEngine.Mathf.Max(0f, (grid.height - lines * cell) / 2f));
            // The styles are built once, but their font sizes are reset every frame because the
            // size depends on the digit count and the screen. The font never goes below 14.
            _flashDigit ??= new UnityEngine.GUIStyle(_resultTitle);
            _flashSmall ??= new UnityEngine.GUIStyle(_small) { alignment = UnityEngine.TextAnchor.MiddleCenter };
            _flashDigit.fontSize = UnityEngine.Mathf.Max(14, UnityEngine.Mathf.RoundToInt(size * 0.62f));
            _flashSmall.fontSize = UnityEngine.Mathf.Max(MagnetTapRows, UnityEngine.Mathf.RoundToInt(size * 0.36f));
            _flashFix ??= new UnityEngine.GUIStyle(_resultTitle);
            _flashFix.fontSize = UnityEngine.Mathf.Max(14, UnityEngine.Mathf.RoundToInt(size * CardPopSeconds));
            var teaching = game.Current == FlashDigitsGame.Step.Flash;
            if (dressed) DrawFlashHost(body, grid, teaching, game.Current == FlashDigitsGame.Step.Right);
            // During Blank the host still shows, but the digits are hidden.
            if (game.Current == FlashDigitsGame.Step.Blank) return;
            if (dressed && teaching)
            {
                // the panel the flashed digits stand on
                var panelHeight = lines * cell - 12f + size * 0.1f;
                // The frame pads the digits by half a size on each side, so it stays centred on
                // them.
                var frame = new UnityEngine.Rect(origin.x - size * 0.5f, origin.y - size * 0.35f, shown + size, panelHeight + size * LinkBurstLife);
                var panel = MiniArt.Get(FlashDigArt, "flash_panel");
                // The nine-slice border is 8% of the art width. The scale follows size/120 clamped
                // to 0.25–0.6, so size 60 gives 0.5 and size 20 is raised to 0.25.
                var edge = panel.width * 0.08f;
                var scale = UnityEngine.Mathf.Clamp(size / 120f, 0.25f, 0.6f);
                ArtSliceSource(new UnityEngine.Rect(frame.x, frame.y, frame.width, frame.height + edge * scale * TouchTextBoost), panel, new UnityEngine.Rect(0f, 0f, panel.width, panel.height), edge, panel.height * 0.1f, edge, panel.height * BubbleRise, scale);
            }
            for (var index = 0; index < game.Count; index++)
            {
                // The integer division inLine / GroupSize adds one dot of space after each full
                // group. With GroupSize 3, index 4 sits one dot further right than plain spacing
                // would put it.
                var line = index / game.RowLength;
                var inLine = index % game.RowLength;
                var x = origin.x + inLine * (size + gap) + inLine / game.GroupSize * dot;
                var rect = new UnityEngine.Rect(x, origin.y + line * cell, size, size * 1.1f);
                // The content colour is saved and restored around each tinted label, so the tint
                // does not leak into later GUI calls in the frame.
                var before = UnityEngine.GUI.contentColor;
                if (teaching && dressed)
                {
                    UnityEngine.GUI.contentColor = new UnityEngine.Color(0.97f, 0.98f, 0.95f);
                    UiText.Label(rect, game.Digits[index].ToString(), _flashDigit);
                    UnityEngine.GUI.contentColor = before;
                }
                else if (teaching)
                {
                    Panel(rect, ZennebexCell, false);
                    UnityEngine.GUI.contentColor = ZennebexInk;
                    UiText.Label(rect, game.Digits[index].ToString(), _flashDigit);
                    UnityEngine.GUI.contentColor = before;
                }
                else
                {
                    // A negative written value counts as empty: no digit is labelled, and the box
                    // is drawn faded.
                    var written = game.Written(index);
                    if (dressed)
                    {
                        // Scored boxes show right or wrong, the cursor box shows selected, and the
                        // rest are plain. A missing state sprite falls back to the plain box.
                        var state = scored ? game.IsRight(index) ? "box_right" : "box_wrong" : index == game.Cursor ? "box_selected" : "box";
                        var art = MiniArt.Get(FlashDigArt, state) ?? MiniArt.Get(FlashDigArt, "box");
                        // The sprite is 1.15 cell heights tall at its own aspect ratio. Offsetting
                        // by 0.575 of the height, half of 1.15, centres it on the cell.
                        var width = rect.height * 1.15f * art.width / art.height;
                        ArtSprite(new UnityEngine.Rect(rect.center.x - width / 2f, rect.center.y - rect.height * 0.575f, width, rect.height * 1.15f), art, written >= 0 | scored ? UnityEngine.Color.white : new UnityEngine.Color(1f, 1f, 1f, LinkBurstLife));
                    }
                    else
                    {
                        // In flat mode the cursor is a Sun-coloured panel 4 px larger on each
                        // side, drawn behind the box.
                        if (!scored && index == game.Cursor) Panel(new UnityEngine.Rect(rect.x - 4f, rect.y - 4f, rect.width + 8f, rect.height + 8f), Sun, false);
                        Panel(rect, scored ? game.IsRight(index) ? BoxRight : BoxWrong : new UnityEngine.Color(1f, 1f, 1f, written >= 0 ? 0.85f : 0.25f), false);
                    }
                    UnityEngine.GUI.contentColor = ZennebexInk;
                    if (written >= 0) UiText.Label(rect, written.ToString(), _flashDigit);
                    UnityEngine.GUI.contentColor = before;
                    // Each wrong digit gets a box below it showing the digit that was flashed.
                    if (scored && !game.IsRight(index))
                    {
                        var fix = new UnityEngine.Rect(rect.x, rect.yMax + 4f, rect.width, size * 0.95f);
                        // The right-box art is used only in a dressed scene; otherwise the fix is
                        // a flat BoxRight panel.
                        var correct = dressed ? MiniArt.Get(FlashDigArt, "box_right") : null;
                        if (correct != null)
                        {
                            var width = fix.height * 1.1f * correct.width / correct.height;
                            ArtSprite(new UnityEngine.Rect(fix.center.x - width / 2f, fix.center.y - fix.height * CardPopSeconds, width, fix.height * 1.1f), correct, UnityEngine.Color.white);
                        }
                        else Panel(fix, BoxRight, false);
                        UnityEngine.GUI.contentColor = ZennebexInk;
                        UiText.Label(fix, game.Digits[index].ToString(), _flashFix);
                        UnityEngine.GUI.contentColor = before;
                    }
                }
            }

            if (barHeight > 0f)
            {
                // This shows the three-bit codes for 0 to 7 in the strip reserved by barHeight.
                var table = "000=0   001=1   010=2   011=3   100=4   101=5   110=6   111=7";
                UiText.Label(new UnityEngine.Rect(body.x, grid.yMax + 4f, body.width, OptionChipSize), table, CenteredSmall());
            }
            // A record line appears only when the flash time matches a known record.
            var record = FlashRecord(game.Binary, game.FlashTime);
            if (record != null) UiText.Label(new UnityEngine.Rect(body.x, body.yMax - 44f, body.width, OptionChipSize), record, CenteredSmall());
        }

        // the seconds as the learner reads them, with the decimal sign of their language
        private string SecondsText(double seconds)
        {
            // The format "0.#" keeps at most one decimal, so 2.0 becomes "2" and 1.5 becomes
            // "1.5". The invariant culture always writes a dot here, and the next line turns it
            // into a comma for most languages.
            var number = seconds.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);
            // Without _text the language is "es", so the comma form is used.
            var language = _text != null ? _text.Language : "es";
            return language == "en" || language == "tl" || language == "sw" ? number : number.Replace('.', ',');
        }

        /// <summary>
        /// Returns the record text for the first entry whose Seconds matches the given time, or
        /// null when none does.
        /// </summary>
        private string FlashRecord(bool binary, double seconds)
        {
            foreach (var record in FlashRecords)
            {
                // The doubles are compared within 0.001, so a time such as 0.3 still matches
                // despite rounding.
                if (System.Math.Abs(record.Seconds - seconds) > 0.001) continue;
                var text = SecondsText(record.Seconds);
                // Binary games fill the text from Habitants, and the others from Nombres.
                return binary ? _text.Format("minigame.flash.record", text, record.Habitants) : _text.Format("minigame.flash.record", text, record.Nombres);
            }
            return null;
        }

        /// <summary>
        /// Showing draws one large box holding the item being shown, or nothing between items.
        /// Later steps draw the rebuilt line in rows. Unscored steps add two pickers, and scored
        /// steps add the correct item under each miss.
        /// </summary>
        private void DrawColorShapes(UnityEngine.Rect body, ColorShapesGame game, ActivityController activity)
        {
            // This field is also read by DrawPicker and DrawGameShape, so it must be set before
            // either runs in this pass.
            _shapesDressed = MiniArt.Get(ColorShapesArt, "shape_circle") != null && MiniArt.Get(ColorShapesArt, "box") != null && MiniBackdrop(body, ColorShapesArt, "background");
            if (_shapesDressed) Panel(new UnityEngine.Rect(body.x - 8f, body.y + 60f, body.width + 16f, body.height - 56f), new UnityEngine.Color(0.06f, 0.07f, MoleDizzy, 0.45f), false);
            DrawStatus(new UnityEngine.Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            if (game.Count == 0 || game.Current == ColorShapesGame.Step.Waiting) return;
            UiText.Label(new UnityEngine.Rect(body.x, body.y + 92f, body.width * 0.6f, OptionChipSize), _text.Format("minigame.color_shapes.info", game.Count.ToString()), _small);
            if (game.Current == ColorShapesGame.Step.Showing)
            {
                // The showcase box is at most 360 square and shrinks to leave 220 px of the body
                // free.
                var size = UnityEngine.Mathf.Min(360f, body.height - 220f);
                var box = new UnityEngine.Rect(body.center.x - size / 2f, body.y + LineHeight, size, size);
                if (_shapesDressed) ShapesBox(box, "box");
                else Panel(box, ZennebexCell, true);
                if (game.Showing >= 0)
                {
                    // Line holds (shape, colour) pairs, and the colour is an index into
                    // ShapeColors.
                    var (showShape, showColor) = game.Line[game.Showing];
                    DrawGameShape(new UnityEngine.Rect(box.x + size * 0.14f, box.y + size * 0.14f, size * 0.72f, size * 0.72f), showShape, ShapeColors[showColor]);
                }
                return;
            }
            var scored = game.Current == ColorShapesGame.Step.Right || game.Current == ColorShapesGame.Step.Wrong;
            if (scored) UiText.Label(new UnityEngine.Rect(body.x + body.width * 0.4f, body.y + 92f, body.width * 0.6f - ScoreWidth, OptionChipSize), _text.Format("minigame.color_shapes.score", game.RightPlaces.ToString(), game.Count.ToString()), game.Current == ColorShapesGame.Step.Right ? _missionTitle : _small);

            // the line of cells, wrapped in rows
            var perRow = UnityEngine.Mathf.Min(10, game.Count);
            // With 13 items, perRow is 10 and rows is 2.
            var rows = (game.Count + perRow - 1) / perRow;
            // Each cell is at most 96, and 10 px of each slot is gap.
            var cell = UnityEngine.Mathf.Min(96f, (body.width - 40f) / perRow - 10f);
            // Scored rows are 1.75 cells tall so the fix box, 0.6 of a cell placed 8 px below,
            // fits under a wrong cell.
            var rowHeight = cell * (scored ? 1.75f : 1f) + 14f;
            var origin = body.y + 140f;
            for (var index = 0; index < game.Count; index++)
            {
                var row = index / perRow;
                // inRow counts only the cells on this row, so a short last row is centred on its
                // own. In the 13-item case, the second row centres 3 cells.
                var inRow = UnityEngine.Mathf.Min(perRow, game.Count - row * perRow);
                var x = body.center.x - inRow * (cell + 10f) / 2f + index % perRow * (cell + 10f) + 5f;
                var rect = new UnityEngine.Rect(x, origin + row * rowHeight, cell, cell);
                if (_shapesDressed) ShapesBox(rect, scored ? game.IsRight(index) ? "box_right" : "box_wrong" : index == game.Place ? "box_selected" : "box");
                else
                {
                    if (!scored && index == game.Place) Panel(new UnityEngine.Rect(rect.x - 4f, rect.y - 4f, rect.width + 8f, rect.height + 8f), Sun, false);
                    Panel(rect, scored ? game.IsRight(index) ? BoxRight : BoxWrong : ZennebexCell, false);
                }
                var inner = new UnityEngine.Rect(rect.x + cell * 0.14f, rect.y + cell * 0.14f, cell * 0.72f, cell * 0.72f);
                // Built returns (shape, colour) with -1 for a part not yet chosen. A shape without
                // a colour is drawn grey, a colour without a shape is drawn as a dot, and an unset
                // cell stays empty.
                var (built, tint) = game.Built(index);
                if (built >= 0) DrawGameShape(inner, built, tint >= 0 ? ShapeColors[tint] : new UnityEngine.Color(0.7f, 0.72f, 0.78f));
                else if (tint >= 0) Dot(new UnityEngine.Rect(inner.center.x - cell * MoleDizzy, inner.center.y - cell * MoleDizzy, cell * DartFlight, cell * DartFlight), ShapeColors[tint]);
                if (scored && !game.IsRight(index))
                {
                    // This is the expected item for a wrong cell, drawn smaller below it.
                    var line = game.Line[index];
                    var fix = new UnityEngine.Rect(rect.x + cell * BubbleRise, rect.yMax + 8f, cell * 0.6f, cell * 0.6f);
                    if (_shapesDressed) ShapesBox(fix, "box_right");
                    else Panel(fix, ZennebexCell, false);
                    DrawGameShape(new UnityEngine.Rect(fix.x + fix.width * 0.1f, fix.y + fix.height * 0.1f, fix.width * LinkBurstLife, fix.height * LinkBurstLife), line.Item1, ShapeColors[line.Item2]);
                }
            }
            // Once scored, no picker is drawn and the cells are final.
            if (scored) return;

            // the two pickers, each pre-set to the current cell's choice
            var pickerTop = origin + rows * rowHeight + CardPad;
            // The picker size is the smallest of 84, half the height left for two rows, and a
            // tenth of the width beside the 220 px label area.
            var pickerSize = UnityEngine.Mathf.Min(84f, (body.yMax - 40f - pickerTop - 70f) / 2f, (body.width - 220f) / 10f - 10f);
            // Place may point at an unfinished cell, so either part of current can be -1.
            var current = game.Built(game.Place);
            // the shape picker is drawn in the chosen color, so the sketch shows before the learner checks
            var shapeTint = current.Item2 >= 0 ? ShapeColors[current.Item2] : ZennebexInk;
            // The active picker highlights the game's Choice. The inactive one highlights what the
            // cell already holds, and nothing when that is -1.
            DrawPicker(new UnityEngine.Rect(body.x, pickerTop, body.width, pickerSize + 30f), _text.Get("minigame.color_shapes.shape"), game.ShapesInPlay, pickerSize, game.Active == ColorShapesGame.Picker.Shape, game.Active == ColorShapesGame.Picker.Shape ? game.Choice : current.Item1, (rect, i) => DrawGameShape(rect, i, shapeTint));
            // Every colour choice is drawn as shape 0 tinted that colour.
            DrawPicker(new UnityEngine.Rect(body.x, pickerTop + pickerSize + 40f, body.width, pickerSize + 30f), _text.Get("minigame.color_shapes.color"), game.ColorsInPlay, pickerSize, game.Active == ColorShapesGame.Picker.Color, game.Active == ColorShapesGame.Picker.Color ? game.Choice : current.Item2, (rect, i) => DrawGameShape(rect, 0, ShapeColors[i]));
        }

        /// <summary>
        /// Draws a labelled row of count choice boxes with the caller's drawing inside each. The
        /// whole row is faded when it is not active.
        /// </summary>
        private void DrawPicker(UnityEngine.Rect row, string label, int count, float size, bool active, int highlighted, System.Action<UnityEngine.Rect, int> draw)
        {
            var tint = UnityEngine.GUI.color;
            // Lowering GUI.color alpha dims everything drawn in the row, including Polygon, which
            // multiplies its alpha by GUI.color.
            if (!active) UnityEngine.GUI.color = new UnityEngine.Color(tint.r, tint.g, tint.b, tint.a * 0.45f);
            UiText.Label(new UnityEngine.Rect(row.x, row.y, BottomLeftBlock, size), label, _choice);
            var left = row.x + BottomLeftBlock + 10f;
            // The style is made here as well, because this row can be drawn before DrawFlashDigits
            // ever created it.
            _flashSmall ??= new UnityEngine.GUIStyle(_small) { alignment = UnityEngine.TextAnchor.MiddleCenter };
            for (var i = 0; i < count; i++)
            {
                var rect = new UnityEngine.Rect(left + i * (size + 10f), row.y, size, size);
                // Dressed boxes mark only the highlighted choice of the active picker. The flat
                // branch below marks it in both pickers, with a faint white when inactive.
                if (_shapesDressed) ShapesBox(rect, i == highlighted && active ? "box_selected" : "box");
                else
                {
                    if (i == highlighted) Panel(new UnityEngine.Rect(rect.x - 4f, rect.y - 4f, rect.width + 8f, rect.height + 8f), active ? Sun : new UnityEngine.Color(1f, 1f, 1f, 0.5f), false);
                    Panel(rect, ZennebexCell, false);
                }
                draw(new UnityEngine.Rect(rect.x + size * MoleDizzy, rect.y + size * MoleDizzy, size * 0.68f, size * 0.68f), i);
                // The labels run 1 to 9, and the tenth choice reads 0.
                UiText.Label(new UnityEngine.Rect(rect.x, rect.yMax + 6f, rect.width, 26f), ((i + 1) % 10).ToString(), _flashSmall);
            }
            UnityEngine.GUI.color = tint;
        }

        // one shape: the world's picture tinted to the color (the flat one when the scene is not dressed)
        private void DrawGameShape(UnityEngine.Rect rect, int shape, UnityEngine.Color color)
        {
            var side = UnityEngine.Mathf.Min(rect.width, rect.height);
            var square = new UnityEngine.Rect(rect.center.x - side / 2f, rect.center.y - side / 2f, side, side);
            // Art is used only in a dressed scene for a shape index inside ShapePictures;
            // otherwise it falls to the flat switch.
            var art = _shapesDressed && shape >= 0 && shape < ShapePictures.Length ? MiniArt.Get(ColorShapesArt, ShapePictures[shape]) : null;
            if (art != null)
            {
                // Very dark colours, with r+g+b under 0.4, are swapped for a fixed ink with the
                // same alpha, since a near-black tint would hide the sprite.
                var ink = color.r + color.g + color.b < 0.4f ? new UnityEngine.Color(0.22f, 0.22f, DuelFlip, color.a) : color;
                var height = side;
                var width = height * art.width / art.height;
                // The width is capped at 1.25 sides and the height follows it. Art of 200×100 in
                // an 80 side would be 160 wide, so it becomes 100 by 50.
                if (width > side * 1.25f) { width = side * 1.25f; height = width * art.height / art.width; }
                ArtSprite(new UnityEngine.Rect(rect.center.x - width / 2f, rect.center.y - height / 2f, width, height), art, ink);
                return;
            }
            // Shape ids 0–6 have their own drawing, and any other value, negative included, draws
            // the six-cornered polygon.
            switch (shape)
            {
                case 0: Dot(square, color); break;
                case 1: Bar(new UnityEngine.Rect(square.x + side * 0.08f, square.y + side * 0.08f, side * 0.84f, side * 0.84f), color); break;
                case 2: Shape(square, 2, color); break;
                case 3: Shape(square, 4, color); break;
                case 4: Bar(new UnityEngine.Rect(square.x, square.y + side * 0.24f, side, side * 0.52f), color); break;
                case 5: Shape(square, 3, color); break;
                case 6: Polygon(square, 5, color); break;
                default: Polygon(square, 6, color); break;
            }
        }

        // five and six corners, from a texture made once per side count
        private void Polygon(UnityEngine.Rect rect, int sides, UnityEngine.Color color)
        {
            // Nothing is drawn outside Repaint, because IMGUI also calls the GUI code for layout
            // and input events.
            if (UnityEngine.Event.current.type != UnityEngine.EventType.Repaint) return;
            // Textures are cached under 100 plus the side count, so the pentagon is 105 and the
            // hexagon is 106.
            var key = 100 + sides;
            if (!_shapeTextures.TryGetValue(key, out var texture))
            {
                texture = PolygonTexture(sides, 96);
                _shapeTextures[key] = texture;
            }
            var tint = UnityEngine.GUI.color;
            // The colour's alpha is multiplied by the current GUI alpha, so a dimmed picker row
            // dims the polygon too.
            UnityEngine.GUI.color = new UnityEngine.Color(color.r, color.g, color.b, color.a * tint.a);
            UnityEngine.GUI.DrawTexture(rect, texture);
            UnityEngine.GUI.color = tint;
        }

        /// <summary>
        /// Builds a white square texture whose alpha is the anti-aliased coverage of a regular
        /// polygon.
        /// </summary>
        private static UnityEngine.Texture2D PolygonTexture(int sides, int size)
        {
            // HideAndDontSave keeps the texture out of saved scenes and scene unloading, leaving
            // the cache to hold it.
            var texture = new UnityEngine.Texture2D(size, size, UnityEngine.TextureFormat.RGBA32, false) { hideFlags = UnityEngine.HideFlags.HideAndDontSave, wrapMode = UnityEngine.TextureWrapMode.Clamp, filterMode = UnityEngine.FilterMode.Bilinear };
            var corners = new UnityEngine.Vector2[sides];
            for (var i = 0; i < sides; i++)
            {
                // The corners sit at increasing angles starting at π/2, so the first corner points
                // straight up and the order is counter-clockwise. The radius is 0.96 so the tips
                // stay inside the texture.
                var angle = 0.5f * UnityEngine.Mathf.PI + i * 2f * UnityEngine.Mathf.PI / sides;
                corners[i] = new UnityEngine.Vector2(UnityEngine.Mathf.Cos(angle), UnityEngine.Mathf.Sin(angle)) * 0.96f;
            }
            var pixels = new UnityEngine.Color32[size * size];
            for (var y = 0; y < size; y++)
                for (var x = 0; x < size; x++)
                {
                    var inside = 0;
                    // sixteen samples per pixel so the edges melt into the drawing
                    for (var sy = 0; sy < 4; sy++)
                        for (var sx = 0; sx < 4; sx++)
                        {
                            // The centre of each 4×4 subsample is mapped from pixel space to the
                            // -1..1 square that the corners use.
                            var p = new UnityEngine.Vector2((x + (sx + 0.5f) / 4f) / size * 2f - 1f, (y + (sy + 0.5f) / 4f) / size * 2f - 1f);
                            var hit = true;
                            for (var i = 0; i < sides && hit; i++)
                            {
                                var a = corners[i];
                                var b = corners[(i + 1) % sides];
                                // The cross product is non-negative when p is left of edge a→b.
                                // For counter-clockwise corners, a point is inside only if this
                                // holds for every edge, and the loop stops at the first miss.
                                hit = (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x) >= 0f;
                            }
                            if (hit) inside++;
                        }
                    // Coverage becomes alpha, so 8 of 16 samples gives 127.
                    pixels[y * size + x] = new UnityEngine.Color32(255, 255, 255, (byte)(inside * 255 / 16));
                }
            texture.SetPixels32(pixels);
            texture.Apply();
            return texture;
        }

        /// <summary>
        /// Showing draws one grid at a time. Later steps draw all recalled grids in rows, the
        /// expected grid under each wrong one when scored, and the full editable grid for the
        /// current index while painting.
        /// </summary>
        private void DrawMatrices(UnityEngine.Rect body, MatrixMemoryGame game, ActivityController activity)
        {
            _matrixDressed = MiniArt.Get(MatrixArt, "cell_empty") != null && MiniArt.Get(MatrixArt, "tray") != null && MiniBackdrop(body, MatrixArt, "background");
            var now = UnityEngine.Time.unscaledTime;
            // The step start time is refreshed only when the step changes, and the brush times its
            // cheer and shake from it.
            if (game.Current != _matrixStep) { _matrixStep = game.Current; _matrixStepAt = now; }
            if (_matrixDressed) DrawStatusArt(body, activity);
            else DrawStatus(new UnityEngine.Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            if (game.Count == 0 || game.Current == MatrixMemoryGame.Step.Waiting) return;
            var top = _matrixDressed ? StatusBelowSign(body, body.y + 84f) : body.y + 92f;
            var scored = game.Current == MatrixMemoryGame.Step.Right || game.Current == MatrixMemoryGame.Step.Wrong;
            _matrixAnswered = scored;
            // The brush takes a column on each side only in a dressed scene. At zero the grids use
            // the full width.
            var brushSize = _matrixDressed ? UnityEngine.Mathf.Min(body.height * DuelFlip, body.width * (_upright ? MoleDizzy : 0.18f)) : 0f;
            if (_matrixDressed) DrawMatrixBrush(body, game, brushSize, now);
            if (game.Current == MatrixMemoryGame.Step.Showing)
            {
                // Before the first grid appears, Showing is below zero, so the label reads 1 of
                // the count.
                var index = UnityEngine.Mathf.Max(0, game.Showing);
                MatrixLabel(new UnityEngine.Rect(body.x, top, body.width, OptionChipSize), _text.Format("minigame.matrix.which", (index + 1).ToString(), game.Count.ToString()), false);
                if (game.Showing >= 0) DrawMatrix(new UnityEngine.Rect(body.x + brushSize, top + 48f, body.width - brushSize * 2f, body.yMax - top - 68f), game, game.Showing, false, false);
                return;
            }

            // the recalled and checked grids in a wrapping line
            MatrixLabel(new UnityEngine.Rect(body.x, top, body.width, OptionChipSize), scored ? _text.Format("minigame.matrix.score", game.RightGrids.ToString(), game.Count.ToString()) : _text.Format("minigame.matrix.which", (game.Grid + 1).ToString(), game.Count.ToString()), scored && game.Current == MatrixMemoryGame.Step.Right);
            var perRow = UnityEngine.Mathf.Min(game.Count, 6);
            var rows = (game.Count + perRow - 1) / perRow;
            // A cell is capped at 20 dressed or 18 flat, and shrinks so that perRow grids fit with
            // 1.5 cells of spacing each. At width 840, 6 per row and 4 columns this gives
            // 800/6/5.5, about 24, so the cap wins.
            var cell = UnityEngine.Mathf.Min(_matrixDressed ? 20f : 18f, (body.width - 40f) / perRow / (game.Columns + 1.5f));
            var gridWidth = cell * game.Columns;
            var gridHeight = cell * game.Rows;
            // Scored rows are twice as tall plus 18 px, to hold the expected grid drawn under a
            // wrong one.
            var step = (scored ? gridHeight * 2f + 18f : gridHeight) + 16f;
            var origin = top + 44f;
            for (var index = 0; index < game.Count; index++)
            {
                var row = index / perRow;
                var inRow = UnityEngine.Mathf.Min(perRow, game.Count - row * perRow);
                var width = gridWidth + cell * 1.5f;
                var x = body.center.x - inRow * width / 2f + index % perRow * width;
                var grid = new UnityEngine.Rect(x, origin + row * step, gridWidth, gridHeight);
                var mark = scored ? game.GridRight(index) ? BoxRight : BoxWrong : index == game.Grid ? Sun : new UnityEngine.Color(1f, 1f, 1f, 0.15f);
                if (_matrixDressed)
                {
                    // Dressed scenes outline only the scored grids and the current one. The flat
                    // branch gives every grid a backing, faint white for the others.
                    if (scored || index == game.Grid) Panel(new UnityEngine.Rect(grid.x - 9f, grid.y - 9f, grid.width + 18f, grid.height + 18f), mark, false);
                    MatrixTray(grid, UnityEngine.Mathf.Max(5f, cell * DartFlight));
                }
                else Panel(new UnityEngine.Rect(grid.x - 5f, grid.y - 5f, grid.width + 10f, grid.height + 10f), mark, false);
                DrawCells(grid, game, index, true, -1);
                if (scored && !game.GridRight(index))
                {
                    var fix = new UnityEngine.Rect(grid.x, grid.yMax + 18f, grid.width, grid.height);
                    if (_matrixDressed) MatrixTray(fix, UnityEngine.Mathf.Max(5f, cell * DartFlight));
                    // The same grid index is drawn again, with the flag false, beneath each wrong
                    // grid.
                    DrawCells(fix, game, index, false, -1);
                }
            }
            if (scored) return;

            // below the recalled grids: the checked one being filled in
            var panelTop = origin + rows * step + 10f;
            // The current grid is drawn large below the rows, between the brush columns.
            DrawMatrix(new UnityEngine.Rect(body.x + brushSize, panelTop, body.width - brushSize * 2f, body.yMax - panelTop - 10f), game, game.Grid, true, true);
        }

        private void MatrixLabel(UnityEngine.Rect rect, string text, bool right)
        {
            if (_matrixDressed) { OutlinedLabel(rect, text, 28, right ? Sun : UnityEngine.Color.white); return; }
            UiText.Label(new UnityEngine.Rect(rect.x, rect.y, rect.width * 0.6f, rect.height), text, right ? _missionTitle : _small);
        }

        // the tray under a grid
        private void MatrixTray(UnityEngine.Rect grid, float border)
        {
            var art = MiniArt.Get(MatrixArt, "tray");
            var pad = border * 0.25f;
            var back = new UnityEngine.Rect(grid.x - pad, grid.y - pad, grid.width + pad * 2f, grid.height + pad * 2f);
            Panel(back, new UnityEngine.Color(0.22f, 0.13f, 0.08f, 0.92f), false);
            // The tray art is nine-sliced with SlotHeight borders, and its scale is border divided
            // by 44.
            ArtSliceSource(new UnityEngine.Rect(back.x - border, back.y - border, back.width + border * 2f, back.height + border * 2f), art, new UnityEngine.Rect(0, 0, art.width, art.height), SlotHeight, SlotHeight, SlotHeight, SlotHeight, border / 44f);
        }

        // the painter's hand beside the checked grid: a beat when it writes and when the layout is right
        private void DrawMatrixBrush(UnityEngine.Rect body, MatrixMemoryGame game, float size, float now)
        {
            // every paint painted in the checked grid restarts the write beat, whoever drew it
            if (game.Current == MatrixMemoryGame.Step.Painting && _matrixDressed)
            {
                // The fingerprint is the grid index times 1000 plus the sum of index+1 over the
                // painted cells. Any change in it between frames restarts the write beat.
                var painted = game.Grid * 1000;
                for (var index = 0; index < game.Cells; index++) if (game.PlayerPainted(game.Grid, index)) painted += index + 1;
                // A value of -1 marks the first painting frame, so entering the step does not fire
                // a beat.
                if (_matrixPaintSeen >= 0 && painted != _matrixPaintSeen) _matrixPaintAt = now;
                _matrixPaintSeen = painted;
            }
            else _matrixPaintSeen = -1;
            var cheer = game.Current == MatrixMemoryGame.Step.Right;
            // The write pose and squash last 0.35 s after the last detected change.
            var writing = now - _matrixPaintAt < 0.35f;
            var state = cheer ? "brush_cheer" : writing ? "brush_paint" : "brush";
            var art = MiniArt.Get(MatrixArt, state) ?? MiniArt.Get(MatrixArt, "brush");
            if (art == null) return;
            var height = size * 1.3f;
            var width = height * art.width / art.height;
            // This is the time since the step began, not a score. It drives the cheer hop and the
            // wrong shake.
            var scored = now - _matrixStepAt;
            // On Right the brush hops upward using |sin| at 9 rad/s, up to a tenth of its height.
            // Otherwise it idles with a ±3 px bob.
            var bob = cheer ? -UnityEngine.Mathf.Abs(UnityEngine.Mathf.Sin(scored * 9f)) * height * 0.1f : UnityEngine.Mathf.Sin(now * 2.2f) * 3f;
            var sway = game.Current == MatrixMemoryGame.Step.Wrong ? Shake(scored, height * 0.03f, 0.5f) : 0f;
            var beat = writing ? 0.08f * Wobble(now - _matrixPaintAt, 2.5f, 9f) : 0f;
            var rect = new UnityEngine.Rect(body.xMax - size / 2f - width / 2f - 8f + sway, body.yMax - height - 10f + bob, width, height);
            Dot(new UnityEngine.Rect(rect.center.x - width * 0.3f, body.yMax - 10f - height * 0.04f, width * 0.6f, height * 0.08f), new UnityEngine.Color(0f, 0f, 0f, 0.22f));
            // The squash pivots at the bottom centre, widening and shortening by the same beat. On
            // Wrong the sprite is tinted.
            ArtSquash(rect, art, new UnityEngine.Vector2(rect.center.x, rect.yMax), 1f + beat, 1f - beat, 0f, game.Current == MatrixMemoryGame.Step.Wrong ? new UnityEngine.Color(0.85f, LinkBurstLife, 0.85f) : UnityEngine.Color.white);
            // Once is given the key and the step's start time, which limits the confetti to that
            // Right step rather than every frame.
            if (cheer && Once("matrix.right", _matrixStepAt)) Burst(Bits.Confetti, new UnityEngine.Vector2(body.center.x, body.y + body.height * 0.4f), PaddlesTapColumns, 14f, Sun, 1.5f);
            if (writing && Once("matrix.paint", _matrixPaintAt)) Burst(Bits.Drops, new UnityEngine.Vector2(rect.x + width * 0.3f, rect.y + height * BubbleRise), 5, UnityEngine.Mathf.Max(6f, height * 0.04f), new UnityEngine.Color(0.1f, LinkBurstLife, 0.7f), UnityEngine.Mathf.Max(1f, height / 200f));
            // The particles are drawn after the brush each frame, so bursts show above it.
            DrawBits();
        }
    }
}
