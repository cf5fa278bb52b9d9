/*
 * Draws the robot-programming mini-game screen from the state of a RobotGame, using immediate-mode
 * GUI calls made on every GUI event. DrawRobot is the richer path: it uses sprites when the robot
 * art loads, and otherwise it hands the whole screen to DrawRobotPlain, which draws with flat
 * panels and the vector arrows built by DrawRobotBlock and RobotArrow. Both paths lay out the same
 * parts: a prompt, an optional timer bar, the board, and a work area. The work area holds the
 * program row, a solution row shown only after a wrong run, the block palette and the run and undo
 * buttons, each registered as a tap region with an option number. DrawRobot also keeps the last
 * seen step, program length, running block and event times in fields, so that each change plays
 * its sound or starts its pop animation once.
 */
using DralaRia.Content;
using DralaRia.Game.Activities;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Robot;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud
    {
        /// <summary>
        /// Block ids double as palette indices: the palette loops draw block `index` and register a
        /// tap of index + 1, so a tap on ForwardBlock sends option 1 and one on JumpBlock sends
        /// option 4.
        /// </summary>
        private const int ForwardBlock = 0;
        private const int LeftBlock = 1;
        private const int RightBlock = 2;
        private const int JumpBlock = 3;

        /// <summary>
        /// Facing codes read by RobotArrow and by the board's Look helper, which turns each code
        /// into a screen direction with y growing downward.
        /// </summary>
        private const int FacingUp = 0;
        private const int FacingRight = 1;
        private const int FacingDown = 2;
        private const int FacingLeft = 3;

        /// <summary>
        /// Flat-colour version of the robot screen, used by DrawRobot when the sprites or backdrop
        /// are not available; it draws the same layout with panels and drawn arrows instead of art.
        /// </summary>
        private void DrawRobotPlain (Rect body, RobotGame game, ActivityController activity)
        {
            DrawStatus (new Rect (body.x, body.y, body.width, MagnetTapRows * 4f + 8f), activity);
            DrawProgress (body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            var round = game.Round;
            // Status and progress are drawn first, so a missing round or the Waiting and Done
            // steps show only those two and nothing of the puzzle.
            if (round is null || game.Current == RobotGame.Step.Waiting || game.Current == RobotGame.Step.Done)
            {
                return;
            }
            // The styles are built once with ??= and kept in fields, so later GUI passes reuse
            // them instead of allocating a new GUIStyle on every event.
            _catchAsk ??= new GUIStyle (_resultTitle)
                { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };

            _tillInfo ??= new GUIStyle (_resultTitle)
                { fontSize = PaddlesTapColumns, wordWrap = false, alignment = TextAnchor.MiddleCenter };

            // `building` gates every tap region except the run and undo buttons, and `stuck` adds
            // the solution row and turns the program rim to the Wrong colour.
            var building = game.Current == RobotGame.Step.Writing;
            var stuck = game.Current == RobotGame.Step.Wrong;
            var top = body.y + 70f;
            var asked = new Rect (body.x + 30f, top, body.width - 60f, _upright ? 110f : 72f);
            // A Sun panel 5 px larger on every side, drawn under the Ink panel, leaves a 5 px
            // coloured frame around the prompt.
            Panel (new Rect (asked.x - 5f, asked.y - 5f, asked.width + 10f, asked.height + 10f), Sun, true);
            Panel (asked, Ink, false);
            var ask = _text.Get ("robot.ask");
            UiText.Label (new Rect (asked.x + 16f, asked.y + 4f, asked.width - 32f, asked.height - 8f), ask, FitStyle (_catchAsk, ask, new Rect (asked.x + 16f, asked.y + 4f, asked.width - 32f, asked.height - 8f)));

            top = asked.yMax + 12f;
            // The bar shrinks with the time left. For example, 6 of 30 left gives a fraction of
            // 0.2: the fill is 20% of the track and, being under 0.3, is drawn in the Wrong
            // colour. The fill keeps at least 12 px width until the fraction reaches zero, when no
            // fill is drawn at all.
            if (game.TimeLimit > 0)
            {
                var fraction = (float)(game.TimeLeft / game.TimeLimit);
                Panel (new Rect (body.x + 80f, top, body.width - 160f, 12f), new Color (1f, 1f, 1f, 0.12f), false);
                if (fraction > 0f)
                {
                    Panel (new Rect (body.x + 80f, top, Mathf.Max (12f, (body.width - 160f) * fraction), 12f), fraction < 0.3f ? Wrong : Sun, false);
                }
                top += 20f;
            }
            // The content height never drops below 260 px, even when that runs past the bottom of
            // the body.
            var content = new Rect (body.x + 20f, top, body.width - 40f, Mathf.Max (260f, body.yMax - top - 6f));
            Rect World, Work;
            // Upright screens stack the board (54%) over the work area (46% less a 12 px gap), and
            // wide screens put them side by side, each half the width, with a 20 px gap taken from
            // the work half.
            if (_upright)
            {
                World = new Rect (content.x, content.y, content.width, content.height * 0.54f);
                Work = new Rect (content.x, World.yMax + 12f, content.width, content.height * 0.46f - 12f);
            }
            else
            {
                World = new Rect (content.x, content.y, content.width * 0.5f, content.height);
                Work = new Rect (World.xMax + 20f, content.y, content.width * 0.5f - 20f, content.height);
            }
            DrawRobotBoard (World, game);

            // There are three rows (program, palette, buttons), plus the solution row when the run
            // went wrong. With a 400 px tall work area and three rows, (400 − 24) / 3 ≈ 125 px is
            // cut to the 84 px cap on a wide screen.
            var rows = stuck ? 4 : 3;
            var slot = Mathf.Min (_upright ? 96f : 84f, (Work.height - 12f * (rows - 1)) / rows);
            var places = round.Places;
            // Program boxes are squares that must fit `places` boxes with 6 px gaps in the width:
            // 8 places in 300 px give (300 − 42) / 8 ≈ 32 px, smaller than the slot.
            var size = Mathf.Min (slot, (Work.width - 6f * (places - 1)) / places);
            var y = Work.y;
            // Passing −1 when not running means no index matches, so no block is lit. The rim is
            // Wrong after a failed run, Done after a correct one and Sun otherwise.
            DrawRobotProgram (new Rect (Work.x, y, Work.width, slot), game.Program, places, size, game.Current == RobotGame.Step.Running ? game.RunningBlock : -1, stuck ? Wrong : game.Current == RobotGame.Step.Right ? Done : Sun);

            if (building && game.Program.Count > 0)
            {
                // Repeats the centring arithmetic of DrawRobotProgram to find the x of the last
                // filled box, then makes that box send option 301, the same option as the undo
                // button.
                var first = new Rect (Work.center.x - (places * (size + 6f) - 6f) / 2f + (game.Program.Count - 1) * (size + 6f), y, size, size);
                Tap (first, new TapAction { Option = 301 });
            }

            y += slot + 12f;
            if (stuck)
            {
                var label = _text.Get ("robot.solution");
                var labelWidth = Mathf.Min (Work.width * 0.34f, _tillInfo.CalcSize (new GUIContent (label)).x + 16f);
                var labelBox = new Rect (Work.x, y, labelWidth, slot);
                UiText.Label (labelBox, label, FitStyle (_tillInfo, label, labelBox));
                // Each solution block shrinks to share the width left beside the label. Mathf.Max
                // keeps the divisor at least 1, so an empty solution does not divide by zero.
                var each = Mathf.Min (size, (Work.width - labelWidth - 6f * round.Solution.Count) / Mathf.Max (1, round.Solution.Count));
                for (var c = 0; c < round.Solution.Count; c++)
                {
                    DrawRobotBlock (new Rect (Work.x + labelWidth + 6f + c * (each + 6f), y + (slot - each) / 2f, each, each), round.Solution[c], Done, Color.white);
                }
                y += slot + 12f;
            }

            var table = game.Blocks;
            // Palette blocks may grow to 1.15 times the slot but must fit `table` of them with 10
            // px gaps, and their height is capped at the slot.
            var blockSize = Mathf.Min (slot * 1.15f, (Work.width - 10f * (table - 1)) / table);
            // The cursor highlight is drawn only while building and without live touch controls.
            // Cursor values 0 to table − 1 frame a palette block, and any value at or past `table`
            // frames the run button.
            var pallet = building && !TouchControls.Live;
            var left = Work.center.x - (table * (blockSize + 10f) - 10f) / 2f;
            for (var index = 0; index < table; index++)
            {
                var box = new Rect (left + index * (blockSize + 10f), y, blockSize, Mathf.Min (blockSize, slot));
                if (pallet && game.Cursor == index)
                {
                    Panel (new Rect (box.x - 5f, box.y - 5f, box.width + 10f, box.height + 10f), Sun, true);
                }
                // Outside the building step the palette is drawn at 45% alpha and registers no
                // taps.
                DrawRobotBlock (box, index, building ? new Color (0.97f, 0.97f, 1f) : new Color (0.97f, 0.97f, 1f, 0.45f), RobotBlock);
                if (building)
                {
                    Tap (box, new TapAction { Option = index + 1 });
                }
            }
            y += slot + 12f;

            // The run button takes 58% of the width and undo takes the rest less a 10 px gap. Both
            // are limited to the height left in the work area, and below 30 px neither is drawn.
            var play = new Rect (Work.x, y, Work.width * 0.58f, Mathf.Min (slot, Work.yMax - y));
            var clear = new Rect (play.xMax + 10f, y, Work.width - Work.width * 0.58f - 10f, play.height);
            if (play.height < 30f)
            {
                return;
            }
            // Run and undo are live only while building with at least one block placed; otherwise
            // they are drawn faded and get no tap regions.
            var go = building && game.Program.Count > 0;
            if (pallet && game.Cursor >= table)
            {
                Panel (new Rect (play.x - 5f, play.y - 5f, play.width + 10f, play.height + 10f), Color.white, true);
            }
            Panel (play, go ? Done : new Color (Done.r, Done.g, Done.b, 0.35f), true);
            var runLabel = _text.Get ("robot.run");
            UiText.Label (new Rect (play.x + 10f, play.y, play.width - 20f, play.height), runLabel, FitStyle (_tillInfo, runLabel, new Rect (0, 0, play.width - 20f, play.height)));
            Panel (clear, go ? Ink : new Color (Ink.r, Ink.g, Ink.b, 0.4f), true);
            var undoLabel = _text.Get ("robot.undo");
            UiText.Label (new Rect (clear.x + 8f, clear.y, clear.width - 16f, clear.height), undoLabel, FitStyle (_tillInfo, undoLabel, new Rect (0, 0, clear.width - 16f, clear.height)));
            if (go)
            {
                Tap (play, new TapAction { Option = 300 });
                Tap (clear, new TapAction { Option = 301 });
            }
        }

        /// <summary>
        /// Draws `places` square boxes centred in the row. Boxes past the end of the program are
        /// faint empty panels. The box at `running` gets a white frame and a white face, and the
        /// others use `rim` as their face.
        /// </summary>
        private void DrawRobotProgram (Rect row, System.Collections.Generic.List<int> program, int places, float slot, int running, Color rim)
        {
            var left = row.center.x - (places * (slot + 6f) - 6f) / 2f;
            for (var index = 0; index < places; index++)
            {
                var box = new Rect (left + index * (slot + 6f), row.y + (row.height - slot) / 2f, slot, slot);
                if (index >= program.Count)
                {
                    Panel (box, new Color (1f, 1f, 1f, 0.12f), false);
                    continue;
                }
                var lit = index == running;
                if (lit)
                {
                    Panel (new Rect (box.x - 5f, box.y - 5f, box.width + 10f, box.height + 10f), Color.white, true);
                }
                DrawRobotBlock (box, program[index], lit ? Color.white : rim, RobotBlock);
            }
        }

        /// <summary>
        /// Draws a block as a face panel with a symbol inside an inner pad. Forward is one up
        /// arrow, jump is three narrow up arrows, and every other id falls to the default branch,
        /// which draws a turn.
        /// </summary>
        private void DrawRobotBlock (Rect at, int block, Color face, Color ink)
        {
            Panel (at, face, true);
            var pad = new Rect (at.x + at.width * BubbleRise, at.y + at.height * MoleDizzy, at.width * 0.6f, at.height * 0.68f);
            switch (block)
            {
                case ForwardBlock:
                    RobotArrow (new Rect (pad.center.x - pad.width * 0.3f, pad.y, pad.width * 0.6f, pad.height), FacingUp, ink);
                    break;

                case JumpBlock:
                    // Each copy takes a third of the pad width less 2 px, so the three arrows sit
                    // side by side with small gaps.
                    for (var copy = 0; copy < 3; copy++)
                    {
                        RobotArrow (new Rect (pad.x + copy * pad.width / 3f, pad.y + pad.height * 0.1f, pad.width / 3f - 2f, pad.height * LinkBurstLife), FacingUp, ink);
                    }
                    break;

                default:
                    // Only LeftBlock counts as turning left, so RightBlock and any other id
                    // reaching this branch draw the right turn. The stroke is at least 4 px thick.
                    var turningLeft = block == LeftBlock;
                    var stroke = Mathf.Max (4f, pad.width * MoleDizzy);
                    // The turn is a vertical bar plus a sideways arrow at its top. For a left turn
                    // the bar sits at the pad's right edge and the arrow runs from the pad's left
                    // edge to the bar's far side; for a right turn the bar sits at the left and
                    // the arrow runs from it to the pad's right edge.
                    var armX = turningLeft ? pad.xMax - stroke * 1.5f : pad.x + stroke * 0.5f;
                    Bar (new Rect (armX, pad.y + pad.height * 0.3f, stroke, pad.height * 0.7f), ink);
                    var across = pad.y + pad.height * 0.3f - stroke / 2f;
                    RobotArrow (new Rect (turningLeft ? pad.x : armX, across - pad.height * 0.14f, turningLeft ? armX + stroke - pad.x : pad.xMax - armX, pad.height * 0.28f + stroke), turningLeft ? FacingLeft : FacingRight, ink);
                    break;
            }
        }

        /// <summary>
        /// Draws an arrow filling `at` as a shaft bar plus a head built from five stacked bars.
        /// `length` runs along the pointing direction and `thick` across it, and the head is never
        /// longer than half the arrow.
        /// </summary>
        private static void RobotArrow (Rect at, int towards, Color ink)
        {
            var poke = towards == FacingUp || towards == FacingDown;
            var length = poke ? at.height : at.width;
            var thick = poke ? at.width : at.height;
            var head = Mathf.Min (length * 0.5f, thick * RightPopTime);
            // The shaft is 30% of the arrow's thickness but never thinner than 3 px.
            var stroke = Mathf.Max (3f, thick * 0.3f);
            switch (towards)
            {
                // The shaft always leaves `head` of length for the arrowhead at the pointing end:
                // an up shaft starts `head` below the top, and a down shaft stops `head` above the
                // bottom.
                case FacingUp:
                    Bar (new Rect (at.center.x - stroke / 2f, at.y + head, stroke, length - head), ink);
                    break;

                case FacingDown:
                    Bar (new Rect (at.center.x - stroke / 2f, at.y, stroke, length - head), ink);
                    break;

                case FacingRight:
                    Bar (new Rect (at.x, at.center.y - stroke / 2f, length - head, stroke), ink);
                    break;

                // Every code other than up, down and right, FacingLeft included, is drawn pointing
                // left.
                default:
                    Bar (new Rect (at.x + head, at.center.y - stroke / 2f, length - head, stroke), ink);
                    break;
            }
            const int rungs = 5;
            // Rung 0 sits at the tip and each later rung is wider, so the head widens to the full
            // thickness: for a 20 px thick arrow the rungs are 4, 8, 12, 16 and 20 px wide. Each
            // rung is 1 px longer than its step so neighbouring rungs overlap with no gap.
            for (var rung = 0; rung < rungs; rung++)
            {
                var width = thick * (rung + 1f) / rungs;
                var drop = head / rungs;
                switch (towards)
                {
                    case FacingUp:
                        Bar (new Rect (at.center.x - width / 2f, at.y + rung * drop, width, drop + 1f), ink);
                        break;

                    case FacingDown:
                        Bar (new Rect (at.center.x - width / 2f, at.yMax - (rung + 1) * drop, width, drop + 1f), ink);
                        break;

                    case FacingRight:
                        Bar (new Rect (at.xMax - (rung + 1) * drop, at.center.y - width / 2f, drop + 1f, width), ink);
                        break;

                    default:
                        Bar (new Rect (at.x + rung * drop, at.center.y - width / 2f, drop + 1f, width), ink);
                        break;
                }
            }
        }

        /// <summary>
        /// Draws the grid, the star and the robot for the flat path. Cells are the largest squares
        /// that fit both dimensions with 4 px gaps: 5 × 5 cells in a 300 × 260 area give min(56.8,
        /// 48.8) = 48.8 px, and the grid is then centred in the area.
        /// </summary>
        private void DrawRobotBoard (Rect area, RobotGame game)
        {
            var round = game.Round;
            var cell = Mathf.Min ((area.width - 4f * (round.Columns - 1)) / round.Columns, (area.height - 4f * (round.Rows - 1)) / round.Rows);
            var width = round.Columns * (cell + 4f) - 4f;
            var height = round.Rows * (cell + 4f) - 4f;
            var x0 = area.center.x - width / 2f;
            var y0 = area.center.y - height / 2f;
            // Cell indices are row-major: with 5 columns, index 7 sits in column 2 of row 1.
            Rect At (int index) => new Rect (x0 + index % round.Columns * (cell + 4f), y0 + index / round.Columns * (cell + 4f), cell, cell);
            Panel (new Rect (x0 - 10f, y0 - 10f, width + 20f, height + 20f), new Color (0.16f, 0.18f, 0.3f, RightPopTime), true);

            for (var index = 0; index < round.Cells; index++)
            {
                var box = At (index);
                // Wall cells get two dark horizontal stripes at one and two thirds of their
                // height.
                if (round.Walls.Contains (index))
                {
                    Panel (box, RobotWall, false);
                    Bar (new Rect (box.x + 4f, box.y + box.height * 0.33f, box.width - 8f, 3f), new Color (0, 0, 0, 0.25f));
                    Bar (new Rect (box.x + 4f, box.y + box.height * 0.66f, box.width - 8f, 3f), new Color (0, 0, 0, 0.25f));
                }
                else
                {
                    Panel (box, RobotFloor, false);
                }
            }

            var celebrating = game.Current == RobotGame.Step.Right;
            // The star is hidden while the robot celebrates, and it is drawn only on Repaint
            // events. Its size swings between 0.57 and 0.67 of a cell. GUI.color is saved and
            // restored so that the gold tint does not carry over into later drawing.
            if (!celebrating && Event.current.type == EventType.Repaint)
            {
                var goal = At (round.Star);
                var swell = 0.62f + Mathf.Sin (Time.unscaledTime * 4f) * 0.05f;
                var was = GUI.color;
                GUI.color = new Color (1f, 0.78f, 0.15f, was.a);
                GUI.DrawTexture (new Rect (goal.center.x - goal.width * swell / 2f, goal.center.y - goal.height * swell / 2f, goal.width * swell, goal.height * swell), StarTexture ());
                GUI.color = was;
            }

            // While running, the robot slides from FromCell to Cell with a SmoothStep ease of
            // BlockProgress, and it turns from FromFacing to Facing halfway through the move. In
            // every other step it sits still on Cell.
            var hop = (float)game.BlockProgress;
            var hopping = game.Current == RobotGame.Step.Running;
            var start = At (hopping ? game.FromCell : game.Cell);
            var end = At (game.Cell);
            var moved = Mathf.SmoothStep (0f, 1f, hop);
            var mark = hopping ? Vector2.Lerp (start.center, end.center, moved) : end.center;
            var faced = hopping && hop < 0.5f ? game.FromFacing : game.Facing;
            // A bump pushes the robot along its facing by sin(hop·π) × 0.18 cell: zero at the
            // start and end of the move and 0.18 cell at hop 0.5.
            if (hopping && game.Bumped)
            {
                mark += Look (game.Facing) * Mathf.Sin (hop * Mathf.PI) * cell * 0.18f;
            }

            // While celebrating, the robot bounces up by up to 0.12 cell with |sin(9t)|.
            var spin = celebrating ? Mathf.Abs (Mathf.Sin (Time.unscaledTime * 9f)) * cell * 0.12f : 0f;
            mark.y -= spin;
            var bodySize = cell * GlideGrassTop;
            var body = new Rect (mark.x - bodySize / 2f, mark.y - bodySize / 2f, bodySize, bodySize);
            // The shadow is the same square shifted 3 px right and 5 px down.
            Panel (new Rect (body.x + 3f, body.y + 5f, body.width, body.height), new Color (0f, 0f, 0f, 0.25f), false);
            Panel (body, game.Current == RobotGame.Step.Wrong ? new Color (0.6f, 0.62f, 0.7f) : RobotBody, false);
            // The visor sits 0.22 of the body ahead of the robot. It is 0.66 of the body wide
            // across the facing and 0.3 along it: facing right, forward is (1, 0) and across is
            // (0, 1), giving a 0.3 × 0.66 visor. The two eyes sit on either side of the visor
            // along `across`.
            var forward = Look (faced);
            var across = new Vector2 (-forward.y, forward.x);
            var visor = mark + forward * bodySize * 0.22f;
            var visorSize = new Vector2 (Mathf.Abs (across.x) * bodySize * 0.66f + Mathf.Abs (forward.x) * bodySize * 0.3f,
                Mathf.Abs (across.y) * bodySize * 0.66f + Mathf.Abs (forward.y) * bodySize * 0.3f);
            Panel (new Rect (visor.x - visorSize.x / 2f, visor.y - visorSize.y / 2f, visorSize.x, visorSize.y), new Color (0.9f, 0.97f, 1f), false);
            var dot = bodySize * 0.14f;
            Dot (new Rect (visor.x + across.x * bodySize * MoleDizzy - dot / 2f, visor.y + across.y * bodySize * MoleDizzy - dot / 2f, dot, dot), Ink);
            Dot (new Rect (visor.x - across.x * bodySize * MoleDizzy - dot / 2f, visor.y - across.y * bodySize * MoleDizzy - dot / 2f, dot, dot), Ink);
            // Screen y grows downward, so up is (0, −1). Any code other than down, right and up
            // maps to left.
            Vector2 Look (int z) => z switch
            {
                FacingDown => new Vector2 (0f, 1f),
                FacingRight => new Vector2 (1f, 0f),
                FacingUp => new Vector2 (0f, -1f),
                _ => new Vector2 (-1f, 0f),
            };
        }

        /// <summary>
        /// Entry point for the robot screen. It uses the plain path when either sprite is missing
        /// or MiniBackdrop returns false. Because || stops at the first true test, MiniBackdrop is
        /// called only once both sprites have been found.
        /// </summary>
        private void DrawRobot (Rect body, RobotGame game, ActivityController activity)
        {
            if (MiniArt.Get (RobotArt, "robot") == null || MiniArt.Get (RobotArt, "cmd_forward") == null || !MiniBackdrop (body, RobotArt, "background"))
            {
                DrawRobotPlain (body, game, activity);
                return;
            }
            DrawStatus (new Rect (body.x, body.y, body.width, 56f), activity);
            DrawProgress (body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            var round = game.Round;
            if (round is null || game.Current == RobotGame.Step.Waiting || game.Current == RobotGame.Step.Done)
            {
                return;
            }
            var now = Time.unscaledTime; var draw = Event.current.type == EventType.Repaint;
            // The step is compared with the one stored from the last call, so each step change
            // plays its sound once and records its time in _robotStepAt.
            if (game.Current != _robotStep)
            {
                if (game.Current == RobotGame.Step.Running) ArtSound.Play ("fx.whoosh", 0.6f, 1f, 0.06f);
                else if (game.Current == RobotGame.Step.Right) { ArtSound.Play ("fx.collect", 1f, 1f, 0.06f); ArtSound.Play ("fx.ring", 0.5f, 1.3f, 0.06f); }
                else if (game.Current == RobotGame.Step.Wrong) ArtSound.Play ("fx.zap", LinkBurstLife, 1f, 0.06f);
                _robotStep = game.Current;
                _robotStepAt = now;
            }
            // Program length and the running block are tracked only on Repaint. A longer program
            // stamps _robotBlockAt for the pop animation and plays a pop whose pitch rises by 0.04
            // per block. A shorter one while writing plays a swish.
            if (draw)
            {
                if (game.Program.Count > _robotBlocks)
                {
                    _robotBlockAt = now;
                    ArtSound.Play ("fx.pop", 0.7f, 1f + 0.04f * game.Program.Count, 0.06f);
                }
                else if (game.Program.Count < _robotBlocks && game.Current == RobotGame.Step.Writing)
                {
                    ArtSound.Play ("fx.swish", 0.5f, 1f, 0.06f);
                }
                _robotBlocks = game.Program.Count;
                var playing = game.Current == RobotGame.Step.Running ? game.RunningBlock : -1;
                // Each newly lit block ticks with a pitch that rises by 0.06 per index, and a bump
                // on that block records its time in _robotBumpAt.
                if (playing != _robotRunning && playing >= 0)
                {
                    ArtSound.Play ("ui.tick", 0.7f, 1f + 0.06f * playing, 0.06f);
                    if (game.Bumped)
                    {
                        _robotBumpAt = now;
                    }
                }
                _robotRunning = playing;
            }
            var top = body.y + 70f;
            // The prompt sign is centred and never wider than 1000 px.
            var sign = Mathf.Min (1000f, body.width - 60f);
            var asked = new Rect (body.center.x - sign / 2f, top, sign, _upright ? 110f : 72f);
            WoodSign (asked, _text.Get ("robot.ask"), 34);
            top = asked.yMax + 12f;
            if (game.TimeLimit > 0)
            {
                var fraction = (float)(game.TimeLeft / game.TimeLimit);
                var track = new Rect (asked.x + 60f, top, asked.width - 120f, 12f);
                Panel (new Rect (track.x - 3f, track.y - 3f, track.width + 6f, track.height + 6f), new Color (0.1f, 0.15f, 0.3f, 0.6f), false);
                if (fraction > 0f)
                {
                    Panel (new Rect (track.x, track.y, Mathf.Max (12f, track.width * fraction), track.height), fraction < 0.3f ? Wrong : Sun, false);
                }
                top += 20f;
            }
            var content = new Rect (body.x + 20f, top, body.width - 40f, Mathf.Max (260f, body.yMax - top - 6f));
            Rect World;
            Rect Desk;
            if (_upright)
            {
                World = new Rect (content.x, content.y, content.width, content.height * 0.54f);
                Desk = new Rect (content.x, World.yMax + 12f, content.width, content.height * 0.46f - 12f);
            }
            else
            {
                World = new Rect (content.x, content.y, content.width * 0.5f, content.height);
                Desk = new Rect (World.xMax + 20f, content.y, content.width * 0.5f - 20f, content.height);
            }
            DrawRobotBoardArt (World, game, now);
            // A dark translucent backing 8 px larger than the desk on every side sets the work
            // area apart from the backdrop.
            Panel (new Rect (Desk.x - 8f, Desk.y - 8f, Desk.width + 16f, Desk.height + 16f), new Color (0.08f, 0.12f, 0.25f, 0.45f), false);
            var rows = game.Current == RobotGame.Step.Wrong ? 4 : 3;
            var slot = Mathf.Min (_upright ? 96f : 88f, (Desk.height - 12f * (rows - 1)) / rows);
            var places = round.Places;
            var size = Mathf.Min (slot, (Desk.width - 6f * (places - 1)) / places);
            var y = Desk.y;
            var running = game.Current == RobotGame.Step.Running ? game.RunningBlock : -1;
            var left = Desk.center.x - (places * (size + 6f) - 6f) / 2f;
            for (var index = 0; index < places; index++)
            {
                var box = new Rect (left + index * (size + 6f), y + (slot - size) / 2f, size, size);
                if (index >= game.Program.Count)
                {
                    Panel (box, new Color (1f, 1f, 1f, 0.18f), true);
                    continue;
                }
                var lit = index == running;
                if (lit)
                {
                    Panel (new Rect (box.x - 5f, box.y - 5f, box.width + 10f, box.height + 10f), Color.white, true);
                }
                else if (game.Current == RobotGame.Step.Wrong || game.Current == RobotGame.Step.Right)
                {
                    // After a run ends, each filled box that is not lit is framed in Wrong or Done
                    // to show the result.
                    Panel (new Rect (box.x - 3f, box.y - 3f, box.width + 6f, box.height + 6f), game.Current == RobotGame.Step.Wrong ? Wrong : Done, true);
                }
                // The lit block is raised by 6% of its size and bobs up by a further 4% at most
                // with |sin(10t)|.
                var shake = lit ? -size * 0.06f - Mathf.Abs (Mathf.Sin (now * 10f)) * size * 0.04f : 0f;
                var at = new Rect (box.x, box.y + shake, box.width, box.height);
                // The newest block pops in over 0.3 s after _robotBlockAt. LerpUnclamped lets
                // EaseOutBack overshoot past full size before settling at 1; at 0.15 s the ease
                // input is 0.5.
                if (index == game.Program.Count - 1 && now - _robotBlockAt < 0.3f)
                {
                    var pop = Mathf.LerpUnclamped (0.4f, 1f, EaseOutBack (Mathf.Clamp01 ((now - _robotBlockAt) / 0.3f)));
                    at = new Rect (at.center.x - at.width * pop / 2f, at.center.y - at.height * pop / 2f, at.width * pop, at.height * pop);
                }
                RobotBlockArt (at, game.Program[index], Color.white);
            }
            if (game.Current == RobotGame.Step.Writing && game.Program.Count > 0)
            {
                // The tap box uses the same `left` as the program row, so it lines up with the
                // last filled block and sends the undo option 301.
                Tap (new Rect (left + (game.Program.Count - 1) * (size + 6f), y, size, size), new TapAction { Option = 301 });
            }
            y += slot + 12f;
            if (game.Current == RobotGame.Step.Wrong)
            {
                // This path builds _tillInfo itself when it is still null, because CalcSize needs
                // the style to measure the label width.
                _tillInfo ??= new GUIStyle (_resultTitle) { fontSize = PaddlesTapColumns, wordWrap = false, alignment = TextAnchor.MiddleCenter };
                var label = _text.Get ("robot.solution");
                var labelWidth = Mathf.Min (Desk.width * 0.34f, _tillInfo.CalcSize (new GUIContent (label)).x + 16f);
                OutlinedLabel (new Rect (Desk.x, y, labelWidth, slot), label, 26, new Color (0.8f, 1f, 0.8f));
                var each = Mathf.Min (size, (Desk.width - labelWidth - 6f * round.Solution.Count) / Mathf.Max (1, round.Solution.Count));
                for (var index = 0; index < round.Solution.Count; index++)
                {
                    var box = new Rect (Desk.x + labelWidth + 6f + index * (each + 6f), y + (slot - each) / 2f, each, each);
                    Panel (new Rect (box.x - 3f, box.y - 3f, box.width + 6f, box.height + 6f), Done, true);
                    RobotBlockArt (box, round.Solution[index], Color.white);
                }
                y += slot + 12f;
            }

            var table = game.Blocks;
            // Each palette column is up to 1.1 slots wide with 14 px gaps, and the block inside it
            // is a square no taller than the slot, centred in its column.
            var choice = Mathf.Min (slot * 1.1f, (Desk.width - 14f * (table - 1)) / table);
            var pallet = game.Current == RobotGame.Step.Writing && !TouchControls.Live;
            var at0 = Desk.center.x - (table * (choice + 14f) - 14f) / 2f;
            for (var index = 0; index < table; index++)
            {
                var wide = Mathf.Min (choice, slot);
                var box = new Rect (at0 + index * (choice + 14f) + (choice - wide) / 2f, y, wide, wide);
                if (pallet && game.Cursor == index)
                {
                    Panel (new Rect (box.x - 5f, box.y - 5f, box.width + 10f, box.height + 10f), Sun, true);
                }
                RobotBlockArt (box, index, game.Current == RobotGame.Step.Writing ? Color.white : new Color (1f, 1f, 1f, 0.45f));
                if (game.Current == RobotGame.Step.Writing)
                {
                    Tap (box, new TapAction { Option = index + 1 });
                }
            }
            y += slot + 12f;

            var run = new Rect (Desk.x, y, Desk.width * 0.58f, Mathf.Min (slot, Desk.yMax - y));
            var undo = new Rect (run.xMax + 10f, y, Desk.width - Desk.width * 0.58f - 10f, run.height);
            if (run.height < 30f)
            {
                return;
            }
            var ready = game.Current == RobotGame.Step.Writing && game.Program.Count > 0;
            if (pallet && game.Cursor >= table)
            {
                Panel (new Rect (run.x - 5f, run.y - 5f, run.width + 10f, run.height + 10f), Color.white, true);
            }
            // The run button gets the current time so its icon pulses, while −1 turns the pulse
            // off for undo.
            RobotButton (run, "button_play", _text.Get ("robot.run"), ready, now);
            RobotButton (undo, "button_undo", _text.Get ("robot.undo"), ready, -1f);
            if (ready)
            {
                Tap (run, new TapAction { Option = 300 });
                Tap (undo, new TapAction { Option = 301 });
            }
        }

        /// <summary>
        /// Draws a button as a dark panel, with a square icon the height of the button at its left
        /// and the label to the right of it. When ready and `now` is not negative, the icon size
        /// swings by ±4% with sin(4t). Not-ready buttons fade the icon to 45% alpha and dim the
        /// label.
        /// </summary>
        private void RobotButton (Rect at, string picture, string label, bool ready, float now)
        {
            var tint = ready ? Color.white : new Color (1f, 1f, 1f, 0.45f);
            Panel (at, new Color (0.06f, 0.1f, 0.22f, ready ? CardPopSeconds : 0.3f), true);
            var size = at.height * (ready && now >= 0f ? 1f + Mathf.Sin (now * 4f) * 0.04f : 1f);
            ArtSprite (new Rect (at.x + at.height / 2f - size / 2f, at.center.y - size / 2f, size, size), MiniArt.Get (RobotArt, picture), tint);
            OutlinedLabel (new Rect (at.x + at.height + 4f, at.y, at.width - at.height - 10f, at.height), label, 28, ready ? Color.white : new Color (1f, 1f, 1f, CardPopSeconds));
        }

        /// <summary>
        /// Draws a block with its sprite. Any id other than jump, right and left uses the forward
        /// picture, and when the sprite is missing it falls back to the drawn block, using the tint
        /// as the face colour.
        /// </summary>
        private void RobotBlockArt (Rect at, int block, Color tint)
        {
            var file = block switch
            {
                JumpBlock => "cmd_jump",
                RightBlock => "cmd_right",
                LeftBlock => "cmd_left",
                _ => "cmd_forward",
            };
            var picture = MiniArt.Get (RobotArt, file);
            if (picture == null)
            {
                DrawRobotBlock (at, block, tint, RobotBlock);
                return;
            }
            ArtSprite (at, picture, tint);
            // The jump sprite is marked "×3" in its lower right. Its font size is 30% of the block
            // height, clamped to the MagnetTapRows to PaddlesTapColumns range, and its alpha
            // follows the tint.
            if (block == JumpBlock)
            {
                OutlinedLabel (new Rect (at.x + at.width * 0.45f, at.y + at.height * 0.6f, at.width * 0.6f, at.height * 0.45f), "×3", Mathf.Clamp (Mathf.RoundToInt (at.height * 0.3f), MagnetTapRows, PaddlesTapColumns), new Color (1f, 1f, 1f, tint.a));
            }
        }
    }
}
