/*
 * Draws the Hunt and Jug mini-game boards with immediate-mode GUI calls, reading round state from
 * HuntGame and JugGame and reporting each tap as a TapAction whose Option is the tapped place plus
 * one. Each art drawer first checks that its baked textures and backdrop resolve; if they do not,
 * it hands the whole call to a plain greybox drawer (DrawHuntPlain, DrawJugPlain). Fields such as
 * _huntStep, _huntSeen, _huntFoundSeen, _jugStep, _jugLast and _jugShown keep values between
 * calls, so sounds, pops and eased water levels fire on changes rather than on every call. Both
 * art drawers finish by calling DrawBits after the board, so the particles started by Burst draw
 * over it.
 */
using System;
using DralaRia.Content;
using DralaRia.Game.Controls;
using DralaRia.MiniGames;
using DralaRia.MiniGames.Hunt;
using DralaRia.MiniGames.Jug;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>The Hunt board: find every cell that shows the target.</summary>
        private void DrawHunt(Rect body, HuntGame game, ActivityController activity)
        {
            // The plain greybox when the baked "cell" and "token" sprites or the
            // backdrop do not resolve.
            if (MiniArt.Get(HuntArt, "cell") == null || MiniArt.Get(HuntArt, "token") == null
                || !MiniBackdrop(body, HuntArt, "background"))
            {
                // Returning here also skips every transition field below, so they keep whatever
                // they last held while the plain board is shown.
                DrawHuntPlain(body, game, activity);
                return;
            }

            // Status and progress are drawn before the round check, so they still show while
            // waiting or after the game is done.
            DrawStatusArt(body, activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);

            HuntRound round = game.Round;
            // With no round, or while Waiting or Done, nothing past here runs and _huntStep keeps
            // its old value, so the next live step counts as a change.
            if (round == null || game.Current == HuntGame.Step.Waiting || game.Current == HuntGame.Step.Done)
            {
                return;
            }

            // Unscaled time keeps pulses, shakes and confetti moving even when Time.timeScale is
            // changed.
            float t = Time.unscaledTime;
            // _huntStep is the step drawn last call. A new step restamps _huntStepAt, the clock
            // that the wrong-pick shake and the finish confetti measure from, and plays the thud
            // only once on entering Wrong.
            if (game.Current != _huntStep)
            {
                _huntStep = game.Current;
                _huntStepAt = t;
                if (game.Current == HuntGame.Step.Wrong)
                {
                    ArtSound.Play("fx.thud", 0.6f);
                }
            }
            bool playing = game.Current == HuntGame.Step.Hunting;
            bool missing = game.Current == HuntGame.Step.Wrong;
            bool complete = game.Current == HuntGame.Step.Right;

            // A negative _huntSeen means unset, and Progress lower than last seen means a fresh
            // round. Either case only resets the baseline, so no find sound plays for it.
            if (_huntSeen < 0 || game.Progress < _huntSeen)
            {
                _huntSeen = game.Progress;
            }
            // Any rise counts as one find: the time is stamped and the collect sound plays,
            // pitched up 0.06 per find and capped at 1.5. For example, Progress 5 gives pitch 1.3,
            // and Progress 9 gives 1 + min(0.5, 0.54) = 1.5.
            if (game.Progress > _huntSeen)
            {
                _huntFoundAt = t;
                ArtSound.Play("fx.collect", 0.6f, 1f + Mathf.Min(0.5f, game.Progress * 0.06f));
            }
            _huntSeen = game.Progress;

            // The array is rebuilt all false when the cell count changes. On a new board, any cell
            // that is already found then reads as newly found.
            if (_huntFoundSeen.Length != round.Cells.Length)
            {
                _huntFoundSeen = new bool[round.Cells.Length];
            }
            // Compares each cell's Found with the last call to set _huntLastCell, the cell that
            // most recently turned found. If several turn found in one call, the highest index
            // wins.
            for (int index = 0; index < round.Cells.Length; index++)
            {
                if (game.Found(index) && !_huntFoundSeen[index])
                {
                    _huntLastCell = index;
                }
                _huntFoundSeen[index] = game.Found(index);
            }

            // StatusBelowSign may move the start point. Every row below stacks from y.
            float y = body.y + 84f;
            y = StatusBelowSign(body, y);
            // The time bar shows only while hunting under a limit. For example, 12 of 40 seconds
            // left gives 0.3, the point below which the fill turns from Sun to Wrong. The fill
            // never gets narrower than 12 so that a nearly spent bar stays visible.
            if (game.TimeLimit > 0d && playing)
            {
                float left = (float)(game.TimeLeft / game.TimeLimit);
                var bar = new Rect(body.x + 80f, y, body.width - BottomLeftBlock, 12f);
                Panel(new Rect(bar.x - 3f, bar.y - 3f, bar.width + 6f, bar.height + 6f), new Color(0.15f, 0.1f, 0.25f, 0.6f), false);
                if (left > 0f)
                {
                    Panel(new Rect(bar.x, bar.y, Mathf.Max(12f, bar.width * left), bar.height), left < 0.3f ? Wrong : Sun, false);
                }
            }
            // This step is added whether or not the bar was drawn, so the sign sits at the same
            // height with or without a limit.
            y += CardDot;

            // The target to find, on a paper sign that beats gently and jumps at
            // each find.
            Texture2D token = MiniArt.Get(HuntArt, "token");
            Texture2D cell = MiniArt.Get(HuntArt, "cell");
            float targetSize = _upright ? 100f : 84f;
            var target = new Rect(body.center.x - targetSize / 2f, y, targetSize, targetSize);
            Panel(new Rect(target.x - 7f, target.y - 7f, target.width + 14f, target.height + 14f), SignWood, true);
            Panel(target, new Color(SignPaper.r, SignPaper.g, SignPaper.b, 0.97f), false);
            // A slow 3% pulse at sin(3t), plus Wobble of the time since the last find scaled by
            // MergeSlideTime. The picture is inset 14 and scaled about the sign's centre.
            float targetBeat = 1f + Mathf.Sin(t * 3f) * 0.03f + MergeSlideTime * Wobble(t - _huntFoundAt, 5f, 6f);
            var targetPicture = new Rect(
                target.center.x - (target.width - 14f) * targetBeat / 2f,
                target.center.y - (target.height - 14f) * targetBeat / 2f,
                (target.width - 14f) * targetBeat,
                (target.height - 14f) * targetBeat);
            DrawToken(targetPicture, round.Target);

            // The running total as rows of token marks beside the sign, the newest
            // popping bigger for a moment.
            for (int match = 0; match < game.Progress; match++)
            {
                // Marks run 8 to a row, 25 apart; the mark at match 10, for example, sits in
                // column 2 of row 1. Only the newest mark grows to 1.3 for 0.3 s after a find.
                float pop = match == game.Progress - 1 && t - _huntFoundAt < 0.3f ? 1.3f : 1f;
                var found = new Rect(target.xMax + 18f + (match % 8) * 25f, target.center.y - 20f + (match / 8) * 25f, 20f, 20f);
                ArtSprite(new Rect(found.center.x - 20f * pop / 2f, found.center.y - 20f * pop / 2f, 20f * pop, 20f * pop), token, new Color(CardPopSeconds, 1f, CardPopSeconds));
            }

            y = target.yMax + 16f;
            // The board takes what is left of the body but is never under 200 tall, even if that
            // runs past the body's bottom.
            var boardRect = new Rect(body.x + 12f, y, body.width - CardPad, Mathf.Max(200f, body.yMax - y - 10f));
            // A portrait card turns a sheet wider than it is tall on its side.
            bool wide = _upright && round.Columns > round.Rows;
            // lines is the count of cells across the screen and across the count down it. In
            // portrait, 3 rows by 5 columns draw as 3 across and 5 down.
            int lines = wide ? round.Rows : round.Columns;
            int across = wide ? round.Columns : round.Rows;
            // Cells are square, fit both directions and are capped at 110. For example, a 600 by
            // 900 board with 3 across and 5 down gives min(200, 180, 110) = 110.
            float cell_size = Mathf.Min(boardRect.width / lines, boardRect.height / across, 110f);
            var grid = new Rect(boardRect.center.x - cell_size * lines / 2f, boardRect.y + 8f, cell_size * lines, cell_size * across);
            Panel(new Rect(grid.x - 10f, grid.y - 10f, grid.width + 20f, grid.height + 20f), SignWood, true);
            Panel(new Rect(grid.x - 5f, grid.y - 5f, grid.width + 10f, grid.height + 10f), new Color(0.3f, BubbleRise, 0.4f, RightPopTime), false);

            // The cursor ring shows only while hunting and when touch controls are not live.
            bool dual = playing && !TouchControls.Live;
            // beat swings between 0.5 and 1.0 and dims the blue of the hint tint, so missed target
            // cells flash.
            float beat = 0.75f + 0.25f * Mathf.Sin(t * 6f);
            for (int i = 0; i < round.Cells.Length; i++)
            {
                // Cells are stored row by row over round.Columns; when the sheet is turned, row
                // and column swap their screen axes.
                int col = i % round.Columns;
                int row = i / round.Columns;
                var cell_rect = new Rect(grid.x + (wide ? row : col) * cell_size, grid.y + (wide ? col : row) * cell_size, cell_size, cell_size);
                var art = new Rect(cell_rect.x + 2f, cell_rect.y + 2f, cell_rect.width - 4f, cell_rect.height - 4f);
                if (missing && i == game.Mistake)
                {
                    // A wrong pick shakes its own cell, so a child sees which one
                    // was wrong.
                    art.x += Shake(t - _huntStepAt, 6f, 0.45f);
                }
                // Sparkles start on the most recent find, gated by Once with the find's timestamp
                // as well as the cell check.
                if (i == _huntLastCell && Once("hunt.found", _huntFoundAt))
                {
                    Burst(Bits.Sparkles, art.center, 8, cell_size * MoleDizzy, Sun, LinkBurstLife);
                }
                // Controller / keyboard cursor: a warm ring round the cell a tap
                // would pick.
                if (dual && i == game.Cursor)
                {
                    Panel(new Rect(cell_rect.x - 2f, cell_rect.y - 2f, cell_rect.width + 4f, cell_rect.height + 4f), Sun, false);
                }
                bool done = game.Found(i);
                // Tint priority: found cells first, then the mistaken cell in red, then, after a
                // miss, every unfound cell showing the target in pulsing yellow, and white for the
                // rest.
                Color tint = done ? new Color(CardPopSeconds, 1f, CardPopSeconds)
                    : (missing && i == game.Mistake ? new Color(1f, 0.45f, 0.42f)
                    : (missing && round.Cells[i] == round.Target ? new Color(1f, 0.95f, 0.45f * beat) : Color.white));
                ArtSprite(art, cell, tint);
                float pad = cell_size * 0.14f;
                // The most recent find swells along half a sine over 0.3 s, peaking at 1.18 at
                // 0.15 s, then settles back to 1.
                float found_beat = done && t - _huntFoundAt < 0.3f && i == _huntLastCell
                    ? 1f + 0.18f * Mathf.Sin((t - _huntFoundAt) / 0.3f * Mathf.PI) : 1f;
                var token_rect = new Rect(
                    art.x + pad,
                    art.y + pad,
                    art.width - 2f * pad,
                    art.height - 2f * pad);
                DrawToken(new Rect(token_rect.center.x - token_rect.width * found_beat / 2f, token_rect.center.y - token_rect.height * found_beat / 2f, token_rect.width * found_beat, token_rect.height * found_beat), round.Cells[i]);
                if (playing)
                {
                    // Options count from one, so cell 0 reports 1 and the last cell reports the
                    // cell count.
                    Tap(cell_rect, new TapAction { Option = i + 1 });
                }
            }

            // The whole board answered: the art's confetti falls across it and
            // gold star-lines burst from its middle.
            if (complete)
            {
                Texture2D confetti = MiniArt.Get(HuntArt, "confetti");
                // For 1.6 s after entering Right, the confetti grows from 0.7 to 1.1 of the grid
                // width over the first 0.8 s, keeps the texture's aspect ratio, drifts down 30% of
                // the grid height and fades as 1 - fade², so it clears fastest at the end.
                float age = t - _huntStepAt;
                if (confetti != null && age < 1.6f)
                {
                    float fade = age / 1.6f;
                    float width = grid.width * (0.7f + 0.4f * Ease(Mathf.Clamp01(fade * 2f)));
                    float height = width * confetti.height / confetti.width;
                    ArtSprite(new Rect(grid.center.x - width / 2f, grid.y - height * 0.3f + fade * grid.height * 0.3f, width, height), confetti, new Color(1f, 1f, 1f, 1f - fade * fade));
                }
                // The star burst is driven by the same age, so it restarts whenever the step
                // changes into Right.
                StarBurst(grid.center, grid.width * 0.5f, age, TouchTextBoost, Sun);
            }

            // Called last so the bits started by Burst on this board draw over it.
            DrawBits();
        }

        /// <summary>The plain greybox for the Jug, drawn when its art does not resolve.</summary>
        private void DrawJugPlain(Rect body, JugGame game, ActivityController activity)
        {
            // The status strip takes the top 56 of the body.
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);

            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            // The early return comes before _catchAsk is built, so the style is first made on the
            // first live step.
            if (game.Current == JugGame.Step.Waiting || game.Current == JugGame.Step.Done || game.Puzzle == null)
            {
                return;
            }

            // Built once from _resultTitle and then reused on every call; later changes to
            // _resultTitle do not reach it.
            _catchAsk ??= new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            bool playing = game.Current == JugGame.Step.Pouring;
            JugPuzzle puzzle = game.Puzzle;
            float y = body.y + 70f;
            var ask = new Rect(body.x + 30f, y, body.width - 60f, _upright ? 120f : 84f);
            Panel(new Rect(ask.x - 5f, ask.y - 5f, ask.width + 10f, ask.height + 10f), Sun, true);
            Panel(ask, Ink, false);
            var askIn = new Rect(ask.x + 16f, ask.y + 4f, ask.width - 32f, ask.height - 8f);
            // The ask text is formatted once to fit the style to the box and once to draw it.
            UiText.Label(askIn, _text.Format("jug.ask", puzzle.Target.ToString()), FitStyle(_catchAsk, _text.Format("jug.ask", puzzle.Target.ToString()), askIn));
            y = ask.yMax + 8f;
            var movesRect = new Rect(body.x + 30f, y, body.width - 60f, _upright ? 44f : 38f);
            // The fitted style is copied into a new GUIStyle, so turning the text red below does
            // not recolour the style it was made from.
            var movesStyle = new GUIStyle(FitStyle(new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 28, fontStyle = FontStyle.Bold },
                _text.Format("jug.moves", game.MovesLeft.ToString()), movesRect));
            // The count turns red at two or fewer moves, and only while pouring.
            if (playing && game.MovesLeft <= 2)
            {
                movesStyle.normal.textColor = Wrong;
            }
            UiText.Label(movesRect, _text.Format("jug.moves", game.MovesLeft.ToString()), movesStyle);
            y = movesRect.yMax + 4f;
            // The plain bar shows in every live step, not only while pouring, and pushes the rows
            // below down 20 only when drawn.
            if (game.TimeLimit > 0d)
            {
                float left = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new Rect(body.x + 80f, y, body.width - BottomLeftBlock, 12f), new Color(1f, 1f, 1f, MergeSlideTime), false);
                if (left > 0f)
                {
                    Panel(new Rect(body.x + 80f, y, Mathf.Max(12f, (body.width - BottomLeftBlock) * left), 12f), left < 0.3f ? Wrong : Sun, false);
                }
                y += 20f;
            }
            // A negative Selected means nothing is picked yet, so the hint asks for a source;
            // otherwise it asks where to pour.
            string goHint = _text.Get(game.Selected < 0 ? "jug.go" : "jug.go.to");
            var hintRect = new Rect(body.x + 30f, y, body.width - 60f, _upright ? 56f : 32f);
            if (playing)
            {
                UiText.Label(hintRect, goHint, FitStyle(new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 24, wordWrap = true }, goHint, hintRect));
            }
            // y moves past the hint box even when no hint is drawn, so the shelf does not jump
            // between steps.
            y = hintRect.yMax + 8f;

            // One button for the tap, one per jar and one for the sink, side by side.
            int buttons = puzzle.Capacities.Length + 2;
            var boardRect = new Rect(body.x + 16f, y, body.width - 32f, Mathf.Max(200f, body.yMax - y - 8f));
            float gap = _upright ? 8f : 14f;
            // Buttons split the width left after the gaps. For example, 2 jars make 4 buttons on a
            // 600 board with gap 14: (600 - 42) / 4 = 139.5 each.
            float buttonWidth = (boardRect.width - gap * (buttons - 1)) / buttons;
            bool dual = playing && !TouchControls.Live;

            // The top of the scale is the biggest jar on the shelf.
            int tallest = 1;
            foreach (int capacity in puzzle.Capacities)
            {
                tallest = Mathf.Max(tallest, capacity);
            }

            for (int button = 0; button < buttons; button++)
            {
                var rect = new Rect(boardRect.x + button * (buttonWidth + gap), boardRect.y + 6f, buttonWidth, boardRect.height - 12f);
                bool the_tap = button == 0;
                bool the_sink = button == game.Sink;
                // jar is the index into Amounts and Capacities. It reads -1 on the tap, and the
                // tap and sink checks in right come first, so Amounts is never read there.
                int jar = button - 1;
                // A jar holding the target once the round is over is the answer.
                bool right = !the_tap && !the_sink && game.Amounts[jar] == puzzle.Target && !playing;
                // Frame priority: the controller cursor is white, the picked button Sun, a legal
                // pour target or the answer Done, and anything else faint.
                Color frame = dual && game.Cursor == button ? Color.white : game.Selected == button ? Sun
                    : (game.CanPourTo(button) || right ? Done : new Color(1f, 1f, 1f, 0.22f));
                Panel(new Rect(rect.x - 5f, rect.y - 5f, rect.width + 10f, rect.height + 10f), frame, true);
                Panel(rect, new Color(0.14f, MoleDizzy, 0.24f, 0.96f), false);

                // The label strip is at most 64 (portrait) or 52 tall and at most DuelFlip of the
                // button's height.
                float bottom = Mathf.Min(_upright ? 64f : 52f, rect.height * DuelFlip);
                var body_area = new Rect(rect.x + 8f, rect.y + 8f, rect.width - 16f, rect.height - bottom - 16f);
                string label;
                if (the_tap)
                {
                    label = _text.Get("jug.tap");
                    // A tap made of bars: the pipe, the handle and the spout, with two
                    // drops falling under it.
                    float pipe = Mathf.Min(body_area.width * 0.22f, 26f);
                    float pipeX = body_area.center.x - pipe / 2f;
                    Bar(new Rect(pipeX, body_area.y, pipe, body_area.height * 0.45f), JugMetal);
                    Bar(new Rect(pipeX - pipe * TouchTextBoost, body_area.y + body_area.height * 0.18f, pipe * 3.4f, pipe * 0.7f), JugMetal);
                    Bar(new Rect(pipeX - pipe * 0.3f, body_area.y + body_area.height * 0.45f, pipe * 1.6f, pipe * 0.6f), JugMetal);
                    Dot(new Rect(body_area.center.x - pipe * 0.45f, body_area.y + body_area.height * 0.62f, pipe * RightPopTime, pipe * RightPopTime), JugWater);
                    Dot(new Rect(body_area.center.x - pipe * 0.3f, body_area.y + body_area.height * LinkBurstLife, pipe * 0.6f, pipe * 0.6f), JugWater);
                }
                else if (the_sink)
                {
                    label = _text.Get("jug.sink");
                    // A basin with its drain in the middle.
                    float basinHeight = Mathf.Min(body_area.height * 0.4f, body_area.width * 0.7f);
                    var basin = new Rect(body_area.x + body_area.width * 0.08f, body_area.yMax - basinHeight, body_area.width * 0.84f, basinHeight);
                    Panel(basin, JugMetal, false);
                    Panel(new Rect(basin.x + 6f, basin.y + 6f, basin.width - 12f, basin.height - 12f), new Color(RightPopTime, 0.92f, 0.95f), false);
                    float drain = Mathf.Min(basin.width, basin.height) * DuelFlip;
                    Dot(new Rect(basin.center.x - drain / 2f, basin.center.y - drain / 2f, drain, drain), AreaStain);
                }
                else
                {
                    label = _text.Format("jug.holds", game.Amounts[jar].ToString(), puzzle.Capacities[jar].ToString());
                    // Each glass is as tall as its capacity against the biggest jar,
                    // filled to its amount with a tick for every unit.
                    float jug_height = body_area.height * (0.35f + 0.65f * puzzle.Capacities[jar] / tallest);
                    float jug_width = Mathf.Min(body_area.width * LinkBurstLife, LineHeight);
                    var glass = new Rect(body_area.center.x - jug_width / 2f, body_area.yMax - jug_height, jug_width, jug_height);
                    Panel(glass, JugGlass, false);
                    // The fill follows the real amount at once, and this plain board has no
                    // easing; a 2 in a capacity-4 glass fills half of the inner height.
                    float fill = (glass.height - 8f) * game.Amounts[jar] / puzzle.Capacities[jar];
                    if (fill > 0f)
                    {
                        Bar(new Rect(glass.x + 4f, glass.yMax - 4f - fill, glass.width - 8f, fill), right ? Done : JugWater);
                    }
                    // There is one tick between each pair of units, so capacity 5 draws 4 ticks.
                    for (int tick = 1; tick < puzzle.Capacities[jar]; tick++)
                    {
                        float line = glass.yMax - 4f - (glass.height - 8f) * tick / puzzle.Capacities[jar];
                        Bar(new Rect(glass.x + 4f, line - 1f, glass.width * 0.22f, 2f), new Color(0.1f, 0.11f, BubbleRise, CardPopSeconds));
                    }
                }
                var label_rect = new Rect(rect.x + 4f, rect.yMax - bottom - 4f, rect.width - 8f, bottom);
                UiText.Label(label_rect, label, FitStyle(new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 28, fontStyle = FontStyle.Bold }, label, label_rect));
                if (playing)
                {
                    // Every button takes a tap while playing, reported by its place
                    // on the shelf.
                    Tap(rect, new TapAction { Option = button + 1 });
                }
            }
        }
        /// <summary>The Jug board: the same puzzle, poured out by hand.</summary>
        private void DrawJug(Rect body, JugGame game, ActivityController activity)
        {
            // The textures are fetched once here and then used for both the fallback check and the
            // drawing.
            Texture2D plain = MiniArt.Get(JugArt, "jug_plain");
            Texture2D tap = MiniArt.Get(JugArt, "tap");
            Texture2D sink = MiniArt.Get(JugArt, "sink");
            // The plain greybox when the jar, the tap, the sink or the backdrop do
            // not resolve.
            if (plain == null || tap == null || sink == null || !MiniBackdrop(body, JugArt, "background"))
            {
                DrawJugPlain(body, game, activity);
                return;
            }

            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);

            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            if (game.Current == JugGame.Step.Waiting || game.Current == JugGame.Step.Done || game.Puzzle == null)
            {
                return;
            }

            float t = Time.unscaledTime;
            // On a step change, the collect or thud sound plays once, and _jugStepAt is stamped.
            // The answer's star burst ages from that stamp, and its confetti Once key is tied to
            // it.
            if (game.Current != _jugStep)
            {
                if (game.Current == JugGame.Step.Right)
                {
                    ArtSound.Play("fx.collect", 1f);
                }
                else if (game.Current == JugGame.Step.Wrong)
                {
                    ArtSound.Play("fx.thud", 1f);
                }
                _jugStep = game.Current;
                _jugStepAt = t;
            }
            bool playing = game.Current == JugGame.Step.Pouring;
            bool complete = game.Current == JugGame.Step.Right;

            JugPuzzle puzzle = game.Puzzle;
            float y = body.y + 70f;
            // The sign is capped at 1000 wide and centred.
            float status_width = Mathf.Min(1000f, body.width - 60f);
            var ask = new Rect(body.center.x - status_width / 2f, y, status_width, _upright ? 110f : 74f);
            WoodSign(ask, _text.Format("jug.ask", puzzle.Target.ToString()), 32);
            y = ask.yMax + 6f;
            var moves = new Rect(body.x + 30f, y, body.width - 60f, OptionChipSize);
            OutlinedLabel(moves, _text.Format("jug.moves", game.MovesLeft.ToString()), 26,
                playing && game.MovesLeft <= 2 ? new Color(1f, 0.6f, CardPopSeconds) : Color.white);
            // The moves row always advances y by a fixed 40, whatever OptionChipSize is.
            y += 40f;
            if (game.TimeLimit > 0d)
            {
                float left = (float)(game.TimeLeft / game.TimeLimit);
                var bar = new Rect(body.x + 80f, y, body.width - BottomLeftBlock, 12f);
                Panel(new Rect(bar.x - 3f, bar.y - 3f, bar.width + 6f, bar.height + 6f), new Color(0.15f, BubbleRise, 0.35f, 0.6f), false);
                if (left > 0f)
                {
                    Panel(new Rect(bar.x, bar.y, Mathf.Max(12f, bar.width * left), bar.height), left < 0.3f ? Wrong : Sun, false);
                }
                y += 20f;
            }
            if (playing)
            {
                OutlinedLabel(new Rect(body.x + 30f, y, body.width - 60f, _upright ? 56f : 32f), _text.Get(game.Selected < 0 ? "jug.go" : "jug.go.to"), 22, Color.white);
            }
            // y advances past the hint height even when no hint is drawn, so the shelf holds still
            // between steps.
            y += (_upright ? 56f : 32f) + 8f;

            // One button for the tap, one per jar and one for the sink, side by side.
            int buttons = puzzle.Capacities.Length + 2;
            int jars = puzzle.Capacities.Length;

            // The shown water levels ease toward the real amounts; they start at the
            // amounts whenever the number of jars changes.
            if (_jugShown == null || _jugShown.Length != jars)
            {
                _jugShown = new float[jars];
                for (int jug = 0; jug < jars; jug++)
                {
                    _jugShown[jug] = game.Amounts[jug];
                }
            }
            // Event.current is the IMGUI event being handled. Gating on Repaint keeps the pick
            // tick, the pour sounds and the _jugLast snapshot to the repaint pass, not every event
            // pass.
            bool willEase = Event.current.type == EventType.Repaint;
            // The tick plays when a button is newly picked; clearing the pick is silent.
            if (willEase && game.Selected != _jugPicked)
            {
                if (game.Selected >= 0)
                {
                    ArtSound.Play("ui.tick", 0.7f, 1.1f);
                }
                _jugPicked = game.Selected;
            }
            // moved is rebuilt each call and only set on Repaint. It marks the jars whose amount
            // rose, which get a drop burst below.
            var moved = new bool[jars];
            bool pouring = false;
            if (willEase)
            {
                // The snapshot is seeded from the current amounts when missing or resized, so the
                // first repaint after that sees no change.
                if (_jugLast == null || _jugLast.Length != jars)
                {
                    _jugLast = (int[])game.Amounts.Clone();
                }
                int largest = 0;
                for (int jug = 0; jug < jars; jug++)
                {
                    if (game.Amounts[jug] > _jugLast[jug])
                    {
                        moved[jug] = true;
                        pouring = true;
                        largest = Mathf.Max(largest, game.Amounts[jug]);
                    }
                    else if (game.Amounts[jug] < _jugLast[jug] && game.Amounts[jug] == 0 && playing)
                    {
                        // A jar emptied to nothing is a pour too: down the sink, with
                        // a splash.
                        pouring = true;
                    }
                }
                // While pouring, the pour time is stamped and every jar whose amount changed
                // either way goes into _jugMoved, so the giver and the receiver both squash.
                if (pouring && playing)
                {
                    _jugPourAt = t;
                    _jugMoved = new bool[jars];
                    for (int jug = 0; jug < jars; jug++)
                    {
                        _jugMoved[jug] = game.Amounts[jug] != _jugLast[jug];
                    }
                    // The pour pitch rises 0.05 per unit of the fullest receiving jar; largest 4
                    // adds 0.2. When nothing rose and a jar only emptied, the splash plays
                    // instead.
                    if (largest > 0)
                    {
                        ArtSound.Play("fx.pour", 0.7f, RightPopTime + 0.05f * largest);
                    }
                    else
                    {
                        ArtSound.Play("fx.splash", 0.6f);
                    }
                }
                // The snapshot follows the amounts on every repaint, even outside pouring, so the
                // next change is measured from what is shown now.
                for (int jug = 0; jug < jars; jug++)
                {
                    _jugLast[jug] = game.Amounts[jug];
                }
            }

            var boardRect = new Rect(body.x + 16f, y, body.width - 32f, Mathf.Max(200f, body.yMax - y - 8f));
            float gap = _upright ? 8f : 14f;
            float buttonWidth = (boardRect.width - gap * (buttons - 1)) / buttons;
            bool dual = playing && !TouchControls.Live;

            // The top of the scale is the biggest jar on the shelf.
            int tallest = 1;
            foreach (int jug in puzzle.Capacities)
            {
                tallest = Mathf.Max(tallest, jug);
            }
            var labelStyle = new GUIStyle(_small)
            {
                alignment = TextAnchor.MiddleCenter,
                fontSize = 28,
                fontStyle = FontStyle.Bold,
                normal = { textColor = SignInk }
            };

            for (int button = 0; button < buttons; button++)
            {
                var rect = new Rect(boardRect.x + button * (buttonWidth + gap), boardRect.y + 6f, buttonWidth, boardRect.height - 12f);
                bool the_tap = button == 0;
                bool the_sink = button == game.Sink;
                int jar = button - 1;
                // A jar holding the target once the round is over is the answer.
                bool right = !the_tap && !the_sink && game.Amounts[jar] == puzzle.Target && !playing;
                Color frame = dual && game.Cursor == button ? Color.white : game.Selected == button ? Sun
                    : (game.CanPourTo(button) || right ? Done : Cell);
                // Cell marks an idle button, which gets no glow. A Sun frame pulses its alpha at
                // sin(6t) scaled by BubbleRise, and the other colours hold at 0.75.
                if (frame != Cell)
                {
                    // A picked jar breathes while it waits.
                    float beat = frame == Sun ? 0.75f + BubbleRise * Mathf.Sin(t * 6f) : 0.75f;
                    Panel(new Rect(rect.x - 6f, rect.y - 6f, rect.width + 12f, rect.height + 12f), new Color(frame.r, frame.g, frame.b, beat), true);
                }
                Panel(rect, new Color(1f, 1f, 1f, 0.30f), false);

                float bottom = Mathf.Min(_upright ? 60f : 50f, rect.height * 0.24f);
                var body_area = new Rect(rect.x + 8f, rect.y + 8f, rect.width - 16f, rect.height - bottom - 20f);
                string label;
                if (the_tap)
                {
                    label = _text.Get("jug.tap");
                    // The baked tap, with a drop falling from its spout, faster while
                    // the tap is picked.
                    float side = Mathf.Min(body_area.width * 0.95f, body_area.height * 0.6f * tap.width / tap.height);
                    float hight = side * tap.height / tap.width;
                    var spout = new Rect(body_area.center.x - side / 2f, body_area.y + body_area.height * 0.15f, side, hight);
                    ArtSprite(spout, tap, Color.white);
                    // drip runs 0 to 1 and repeats, at 1.6 cycles a second while the tap is picked
                    // and 0.6 otherwise. The drop falls from 76% across and 92% down the sprite to
                    // the area's bottom, fading to 40% alpha.
                    float drip = Mathf.Repeat(t * (game.Selected == button ? 1.6f : 0.6f), 1f);
                    float nozzle = Mathf.Max(8f, side * 0.08f);
                    var opening = new Vector2(spout.x + side * 0.76f, spout.y + hight * 0.92f);
                    Dot(new Rect(opening.x - nozzle / 2f, opening.y + drip * (body_area.yMax - opening.y - nozzle), nozzle, nozzle * TouchTextBoost),
                        new Color(JugWater.r, JugWater.g, JugWater.b, 1f - drip * 0.6f));
                }
                else if (the_sink)
                {
                    label = _text.Get("jug.sink");
                    // The sink fits the width or the area height, keeps its aspect ratio and sits
                    // on the area's bottom.
                    float side = Mathf.Min(body_area.width * 0.98f, body_area.height * sink.width / sink.height);
                    float hight = side * sink.height / sink.width;
                    ArtSprite(new Rect(body_area.center.x - side / 2f, body_area.yMax - hight, side, hight), sink, Color.white);
                }
                else
                {
                    label = _text.Format("jug.holds", game.Amounts[jar].ToString(), puzzle.Capacities[jar].ToString());
                    // Each jar's height reads against the biggest one on the shelf,
                    // and its shown level eases toward the real amount.
                    int jar_size = puzzle.Capacities[jar];
                    // The shown level moves at max(3, 1.5 × capacity) units a second of unscaled
                    // time and is stored back. For capacity 8 that is 12 a second, so a full
                    // 8-unit pour shows in about 0.67 s.
                    float shown = _jugShown[jar] = Mathf.MoveTowards(_jugShown[jar], game.Amounts[jar], Time.unscaledDeltaTime * Mathf.Max(3f, jar_size * 1.5f));
                    // per scales texture pixels to screen and sizes the slice borders and water
                    // insets, so they grow with the jar.
                    float pottery = Mathf.Min(body_area.width * 0.98f, 200f);
                    float per = pottery / plain.width;
                    // A jar is never shorter than 70 texture pixels at this scale.
                    float jug_height = Mathf.Max(70f * per, body_area.height * (0.35f + 0.65f * jar_size / tallest));
                    var rim = new Rect(body_area.center.x - pottery / 2f, body_area.yMax - jug_height, pottery, jug_height);
                    // A jar that has just changed squashes down and springs back.
                    float lift = 0.05f * Wobble(t - _jugPourAt, 5f, 6f)
                        * (_jugMoved != null && jar < _jugMoved.Length && _jugMoved[jar] ? 1f : 0f);
                    rim = new Rect(rim.x - rim.width * lift / 2f, rim.y + rim.height * lift, rim.width * (1f + lift), rim.height * (1f - lift));
                    ArtSliceSource(rim, plain, new Rect(0f, 0f, plain.width, plain.height),
                        0f, 44f, 0f, 30f, per);
                    // The water sits 10% in from the jar's left, 56% of its width, 26 scaled
                    // texture pixels below the top and 12 above the bottom.
                    var water = new Rect(rim.x + pottery * 0.10f, rim.y + 26f * per, pottery * 0.56f, jug_height - 26f * per - 12f * per);
                    // The fill uses the eased level, not the real amount, and anything under half
                    // a pixel is not drawn.
                    float fill = water.height * shown / jar_size;
                    if (fill > 0.5f)
                    {
                        // The water visibly runs in or out instead of switching over;
                        // the lip rocks harder while it is still travelling to its level.
                        bool arriving = Mathf.Abs(shown - game.Amounts[jar]) > 0.01f;
                        float rock = playing ? Mathf.Sin(t * (arriving ? 12f : 3f) + jar) * (arriving ? 5f : 2f) : 0f;
                        var meniscus = new Rect(water.x, water.yMax - fill, water.width, fill);
                        Bar(meniscus, right ? new Color(Done.r, Done.g, Done.b, 0.75f) : new Color(JugWater.r, JugWater.g, JugWater.b, 0.72f));
                        Bar(new Rect(meniscus.x, meniscus.y + rock - 2f, meniscus.width, 4f), new Color(1f, 1f, 1f, CardPopSeconds));
                    }
                    // Tick marks up the glass, one per unit, so the water line reads
                    // in steps.
                    for (int tick = 1; tick < jar_size; tick++)
                    {
                        float line = water.yMax - water.height * tick / jar_size;
                        Bar(new Rect(water.xMax - water.width * 0.3f, line - 1.5f, water.width * 0.28f, 3f), new Color(0.1f, BubbleRise, 0.45f, 0.85f));
                    }
                    // Drops start at the surface of each jar that rose on this repaint.
                    if (moved[jar])
                    {
                        Burst(Bits.Drops, new Vector2(water.center.x, water.yMax - fill), 8, pottery * 0.06f, JugWater, 0.7f);
                    }
                    // The answer jar gets a star burst on every call while complete, and its
                    // confetti starts once per jar for each Right timestamp.
                    if (right && complete)
                    {
                        StarBurst(rim.center, pottery * 0.6f, t - _jugStepAt, 1f, Sun);
                    }
                    if (right && complete && Once("jug.right" + jar, _jugStepAt))
                    {
                        Burst(Bits.Confetti, new Vector2(rim.center.x, rim.y), 24, pottery * 0.06f, Sun, TouchTextBoost);
                    }
                }
                // A wooden tag with a paper face carries the label across the bottom strip.
                var tag = new Rect(rect.x + 6f, rect.yMax - bottom - 6f, rect.width - 12f, bottom);
                Panel(new Rect(tag.x - 3f, tag.y - 3f, tag.width + 6f, tag.height + 6f), SignWood, true);
                Panel(tag, new Color(SignPaper.r, SignPaper.g, SignPaper.b, 0.97f), false);
                var label_rect = new Rect(tag.x + 4f, tag.y + 2f, tag.width - 8f, tag.height - 4f);
                UiText.Label(label_rect, label, FitStyle(labelStyle, label, label_rect));
                // Taps are reported the same way as on the plain board, with the button index plus
                // one.
                if (playing)
                {
                    // Every button takes a tap while playing, reported by its place
                    // on the shelf.
                    Tap(rect, new TapAction { Option = button + 1 });
                }
            }
            // Called last so the drops and confetti from Burst draw over the shelf.
            DrawBits();
        }
    }
}
