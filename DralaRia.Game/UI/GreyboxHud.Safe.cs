/*
 * Draws the Safe and Word Search mini-game screens as immediate-mode GUI calls made again on every
 * frame. DrawSafe checks the game's current step, keyed digits and shown count against the _safe*
 * fields remembered from the last frame. That comparison fires each sound once per change and
 * timestamps the change, and those timestamps drive the shakes, swells and bursts that follow.
 * Both screens draw the status and progress bars first, then stop if there is no round or the game
 * is waiting or done. Keypad keys and grid cells register Tap actions whose Option is the key or
 * cell index plus one. Cells and SearchPicture are static helpers for the search screen.
 */
using System;
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Safe;
using DralaRia.MiniGames.Search;
using DralaRia.MiniGames.Questions;
using UnityEngine;

namespace DralaRia.Game.UI
{
    /// <summary>Presentation for the mini-game matches: Safe and Word Search.</summary>
    public sealed partial class GreyboxHud
    {
        /// <summary>
        /// Builds the whole Safe screen from the door art, the key art and the backdrop, laying out
        /// the door, code screen, lights and keypad around the _upright flag.
        /// </summary>
        private void DrawSafe(Rect body, SafeGame game, ActivityController activity)
        {
            var door = MiniArt.Get(SafeArt, "safe_door");
            var key = MiniArt.Get(SafeArt, "key");
            // The sprite checks come first, so the backdrop is only tried once both sprites exist;
            // any one of the three failing sends the frame to the plain layout instead.
            if (door == null || key == null || !MiniBackdrop(body, SafeArt, "background"))
            {
                DrawSafePlain(body, game, activity);
                return;
            }

            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);

            var round = game.Round;
            // Returning here skips the change tracking below, so the remembered step and counts
            // keep their old values until a live step shows again.
            if (round == null || game.Current == SafeGame.Step.Waiting || game.Current == SafeGame.Step.Done)
            {
                return;
            }
            // The digit style is built once from _resultTitle and then copied with new font sizes
            // wherever a size differs.
            if (_safeDigit == null)
            {
                _safeDigit = new GUIStyle(_resultTitle) { fontSize = 64, alignment = TextAnchor.MiddleCenter };
            }

            var now = Time.unscaledTime;

            // A step change is seen only once, because _safeStep is updated at once; _safeStepAt
            // marks when the step began for the shake, pulse and burst timings.
            if (game.Current != _safeStep)
            {
                if (game.Current == SafeGame.Step.Right)
                {
                    ArtSound.Play("fx.slide", 0.7f, 1f, 0.06f);
                    ArtSound.Play("fx.collect", 1f, 1f, 0.06f);
                    ArtSound.Play("fx.ring", 0.5f, 1f, 0.06f);
                }
                else if (game.Current == SafeGame.Step.Wrong)
                {
                    ArtSound.Play("fx.zap", 0.8f, 1f, 0.06f);
                    ArtSound.Play("fx.thud", 0.7f, 1f, 0.06f);
                }
                _safeStep = game.Current;
                _safeStepAt = now;
            }
            // Only growth in the keyed list ticks; the pitch rises with the digit pressed, so 0
            // plays at 0.9 and 5 at 0.9 + 0.2 = 1.1.
            if (game.Keyed.Count > _safeKeyedSeen)
            {
                _safeKeyedAt = now;
                ArtSound.Play("ui.tick", 0.8f, 0.9f + 0.04f * game.Keyed[game.Keyed.Count - 1], 0.06f);
            }
            // One little sound for each digit as it is shown, rising in pitch.
            if (game.Current == SafeGame.Step.Watching && game.Shown != _safeShown)
            {
                // A falling Shown count only resyncs without a sound; the third digit shown plays
                // at pitch 1 + 0.05 × 3 = 1.15.
                if (game.Shown > _safeShown)
                {
                    _safeShownAt = now;
                    ArtSound.Play("fx.ding", 0.45f, 1f + 0.05f * game.Shown, 0.06f);
                }
                _safeShown = game.Shown;
            }
            else if (game.Current != SafeGame.Step.Watching)
            {
                // Resetting outside the Watching step makes the next showing start counting from zero
                // again.
                _safeShown = 0;
            }
            // Updated every frame after the check, so a keyed list that shrinks or restarts is
            // absorbed silently, and the next press ticks again.
            _safeKeyedSeen = game.Keyed.Count;

            var taking = game.Current == SafeGame.Step.Keying;
            var wrong = game.Current == SafeGame.Step.Wrong;
            var opening = game.Current == SafeGame.Step.Right;

            // the session bar under the status bar, emptying toward a timed mistake
            var barTop = body.y + 74f;
            // The bar is drawn only while keying with a positive limit; with 3 of 10 seconds left
            // f is 0.3 and the bar is still Sun, and below that it turns Wrong. The 12-pixel
            // minimum keeps a sliver visible until f reaches zero.
            if (game.TimeLimit > 0 && taking)
            {
                var f = (float)(game.TimeLeft / game.TimeLimit);
                var bar = new Rect(body.x + 80f, barTop, body.width - 160f, 12f);
                Panel(new Rect(bar.x - 3f, bar.y - 3f, bar.width + 6f, bar.height + 6f), new Color(0.15f, 0.2f, 0.35f, 0.6f));
                if (f > 0f)
                {
                    Panel(new Rect(bar.x, bar.y, Mathf.Max(12f, bar.width * f), bar.height), f < 0.3f ? Wrong : Sun);
                }
            }
            // barTop moves down whether or not the bar was drawn, so the door does not jump when
            // the bar appears or goes.
            barTop += 22f;

            // The stage is at least 300 tall even when the body is shorter, so it may run past the
            // body's bottom.
            var stage = new Rect(body.x + 20f, barTop, body.width - 40f,
                Mathf.Max(300f, body.yMax - barTop - 8f));
            float doorSize;
            Rect doorRect;
            Rect beltRect;
            if (_upright)
            {
                // Upright, the door is a square of at most half the stage height with the keypad
                // belt below; for a 600 × 800 stage, doorSize = min(580, 400) = 400.
                doorSize = Mathf.Min(stage.width - 20f, stage.height * 0.5f);
                doorRect = new Rect(stage.center.x - doorSize / 2f, stage.y, doorSize, doorSize);
                beltRect = new Rect(stage.x + 20f, doorRect.yMax + 14f, stage.width - 40f,
                    stage.yMax - doorRect.yMax - 14f);
            }
            else
            {
                // Wide, for a 1200 × 500 stage: doorSize = min(500, 600) = 500, beltWidth =
                // min(670, 425) = 425, and pairLeft sits (500 + 30 + 425) / 2 = 477.5 left of
                // centre.
                doorSize = Mathf.Min(stage.height, stage.width * 0.5f);
                var beltWidth = Mathf.Min(stage.width - doorSize - 30f, doorSize * 0.85f);
                // The door and belt are balanced around the stage's own centre.
                var pairLeft = stage.center.x - (doorSize + 30f + beltWidth) / 2f;
                doorRect = new Rect(pairLeft, stage.center.y - doorSize / 2f, doorSize, doorSize);
                beltRect = new Rect(doorRect.xMax + 30f, stage.y + 10f, beltWidth, stage.height - 20f);
            }

            // The door answers the player: it shakes to say "no" at a wrong code, and
            // dips at each key press.
            var doorX = wrong && now - _safeStepAt < 0.6f ? Mathf.Sin(now * 45f) * 6f * (1f - (now - _safeStepAt) / 0.6f) : 0f;
            // The shake above starts at 6 pixels and fades linearly to nothing over 0.6 s, about 3
            // pixels at 0.3 s; this bounce is a flat 2-pixel drop for 0.15 s after a press.
            var doorBounce = now - _safeKeyedAt < 0.15f ? 2f : 0f;
            doorRect.x += doorX;
            doorRect.y += doorBounce;
            // a pulse to say "unlocked"
            var doorPulse = opening ? 0.08f * Wobble(now - _safeStepAt, 4f, 4f) : 0f;
            // The squash pivots on the door's bottom centre, so the unlock pulse grows up and out
            // from its base.
            ArtSquash(doorRect, door, new Vector2(doorRect.center.x, doorRect.yMax),
                1f + doorPulse, 1f + doorPulse, 0f, Color.white);
            // Once is keyed on the effect name and the step's start time, so each entry into Right
            // or Wrong bursts a single time.
            if (opening && Once("safe.open", _safeStepAt))
            {
                Burst(Bits.Sparkles, new Vector2(doorRect.center.x, doorRect.y + doorSize * 0.56f), 16, doorSize * 0.06f, Sun, 1.3f);
                Burst(Bits.Confetti, new Vector2(doorRect.center.x, doorRect.y + doorSize * 0.3f), 30, doorSize * 0.035f, new Color(1f, 0.85f, 0.3f), 1.4f);
            }
            if (wrong && Once("safe.wrong", _safeStepAt))
            {
                Burst(Bits.Smoke, new Vector2(doorRect.center.x, doorRect.y + doorSize * 0.2f), 6, doorSize * 0.08f, new Color(0.5f, 0.5f, 0.55f, 0.6f), 0.6f);
            }

            // -- the screen on the door: the digit being shown, or the code as it is keyed
            var n = round.Digits.Count;
            // The screen's place and size scale with the door as fixed fractions, so it stays on
            // the door art at any size.
            var row = new Rect(doorRect.x + doorSize * 0.14f, doorRect.y + doorSize * 0.13f,
                doorSize * 0.74f, doorSize * 0.22f);
            Panel(new Rect(row.x - 5f, row.y - 5f, row.width + 10f, row.height + 10f), opening ? Done : wrong ? Wrong : SafeSteelDark, true);
            Panel(row, SafeScreen);
            var cell = Mathf.Clamp(doorSize * 0.06f, 14f, 30f);
            var strip = new Rect(row.x, row.yMax + 10f, row.width, cell);
            var hole = MiniArt.Get(SafeArt, "light_green");
            var lost = MiniArt.Get(SafeArt, "light_red");
            if (game.Current == SafeGame.Step.Watching)
            {
                // One big number, shown digit by digit.
                var shown = game.Showing;
                // A negative Showing value leaves the screen empty.
                if (shown >= 0)
                {
                    // The big digit is at most 110 points and 0.75 of the screen height; Overflow
                    // keeps it from clipping inside the row.
                    var big = new GUIStyle(_safeDigit) { fontSize = Mathf.RoundToInt(Mathf.Min(row.height * 0.75f, 110f)), clipping = TextClipping.Overflow };
                    big.normal.textColor = SafeGlow;
                    UiText.Label(row, shown.ToString(), big);
                }
            }
            else
            {
                // The row is split into n slots with 6-pixel gaps; a 296-wide, 66-high row with 4
                // digits gives min(280 / 4 − 6, 50) = 50.
                var digitSize = Mathf.Min((row.width - 16f) / n - 6f, row.height - 16f);
                var digitStyle = new GUIStyle(_safeDigit) { fontSize = Mathf.RoundToInt(digitSize * 0.75f) };
                var keyed = game.Keyed;
                for (var i = 0; i < n; i++)
                {
                    // The slots are centred on the row; the 3 is half a gap, which centres each
                    // cell inside its slot.
                    var x = row.center.x - n * (digitSize + 6f) / 2f + 3f + i * (digitSize + 6f);
                    var rect = new Rect(x, row.center.y - digitSize / 2f, digitSize, digitSize);
                    // col is the keying order of display position i, so a backwards code fills
                    // from the right: with n = 4 and one key pressed, only i = 3 (col 0) is on.
                    var col = round.Backwards ? n - 1 - i : i;
                    var on = col < keyed.Count;
                    Panel(rect, new Color(SafeGlow.r, SafeGlow.g, SafeGlow.b, on || wrong ? 0.14f : 0.06f));
                    // A wrong step shows the whole code: keyed digits glow, the digit at col ==
                    // keyed.Count is picked out in Sun, and the rest are dim white.
                    if (on || wrong)
                    {
                        digitStyle.normal.textColor = on ? SafeGlow : wrong && col == keyed.Count ? Sun : new Color(1f, 1f, 1f, 0.75f);
                        UiText.Label(rect, round.Digits[i].ToString(), digitStyle);
                    }
                }
            }

            // -- the lights under the screen: grey to start with, and lit as digits are shown or keyed
            var touch = Mathf.Min(cell * 0.4f, (strip.width - n * cell) / Mathf.Max(1, n));
            // The spacing is the smaller of 0.4 cell and the leftover width per light; a 296-wide
            // strip with four 24-pixel lights leaves 50 each, capped at 9.6, for a total width of
            // 96 + 28.8 = 124.8.
            var totalWidth = n * cell + (n - 1) * touch;
            var beltLeft = strip.center.x - totalWidth / 2f;
            for (var i = 0; i < n; i++)
            {
                var col = round.Backwards ? n - 1 - i : i;
                // While watching, lights follow the display order i; otherwise they follow keying
                // order col, and all of them light while the door opens.
                var on = game.Current == SafeGame.Step.Watching ? i < game.Shown : col < game.Keyed.Count || opening;
                // The light where the wrong key landed takes the red texture and stays fully lit.
                var loss = wrong && col == game.Keyed.Count;
                var rect = new Rect(beltLeft + i * (cell + touch), strip.y, cell, cell);
                var tex = loss ? lost : hole;
                // a light that is shown or keyed swells once and settles
                var since = game.Current == SafeGame.Step.Watching && i == game.Shown - 1 ? now - _safeShownAt
                    : col == game.Keyed.Count - 1 && taking ? now - _safeKeyedAt : 9f;
                // 9 is beyond the 0.4-second window, so only the newest shown or keyed light
                // swells.
                if (since < 0.4f)
                {
                    var s = 1f + 0.4f * Wobble(since, 5f, 8f);
                    rect = new Rect(rect.center.x - rect.width * s / 2f, rect.center.y - rect.height * s / 2f,
                        rect.width * s, rect.height * s);
                }
                // A missing light texture skips that light without failing the frame.
                if (tex != null)
                {
                    ArtSprite(rect, tex, on || loss ? Color.white : new Color(0.35f, 0.35f, 0.35f, 0.9f));
                }
            }
            if (round.Backwards)
            {
                // arrows to say the code runs backwards
                for (var i = 0; i < 3; i++)
                {
                    // Three arrows 34 pixels apart sit under the lights, centred on the screen, at
                    // angle 270.
                    DrawArrow(new Vector2(row.center.x + (i - 1) * 34f, strip.yMax + 18f), 26f, 270f, Sun);
                }
            }

            if (opening)
            {
                StarBurst(new Vector2(doorRect.center.x, doorRect.y + doorSize * 0.56f), doorSize * 0.45f, now - _safeStepAt, 1.1f, Sun);
            }

            // -- the keypad
            const float keySize = 36f;
            var gap = 12f;
            // Key size is the tighter of the height budget for four rows plus a keySize strip, the
            // width budget for three columns and two 12-pixel gaps, and 130; a 425 × 480 belt
            // gives min(101, 120.3, 130) = 101.
            var size = Mathf.Min(new[] { (beltRect.height - 40f - keySize) / 4f, (beltRect.width - 40f - 24f) / 3f, 130f });
            var boardW = 3f * size + 24f + 40f;
            var boardH = 4f * size + keySize + 40f;
            var board = new Rect(beltRect.center.x - boardW / 2f, beltRect.center.y - boardH / 2f, boardW, boardH);
            Panel(new Rect(board.x - 6f, board.y - 6f, board.width + 12f, board.height + 12f), SafeSteelDark, true);
            Panel(board, SafeSteel);

            var numStyle = new GUIStyle(_safeDigit) { fontSize = Mathf.RoundToInt(size * 0.5f) };
            numStyle.normal.textColor = CellInk;
            // The cursor is only wanted for keying without live touch controls.
            var touchUi = taking && !TouchControls.Live;
            for (var k = 0; k <= 9; k++)
            {
                // Keys 1 to 9 fill a 3 × 3 grid in reading order, and 0 sits alone in the middle
                // of a fourth row.
                var row2 = k == 0 ? 3 : (k - 1) / 3;
                var col = k == 0 ? 1 : (k - 1) % 3;
                var rect = new Rect(board.x + 20f + col * (size + gap), board.y + 20f + row2 * (size + gap), size, size);
                // a key sags in just after it is pressed
                if (taking && game.Keyed.Count > 0 && now - _safeKeyedAt < 0.15f
                    && game.Keyed[game.Keyed.Count - 1] == k)
                {
                    rect = new Rect(rect.x + 3f, rect.y + 3f, rect.width - 6f, rect.height - 6f);
                }
                // The cursor ring only shows while keying, on the key whose number equals
                // game.Cursor.
                if (touchUi && k == game.Cursor)
                {
                    // the cursor is drawn only where it's used — keypads that tap directly
                    // have no notion of it to show
                    Dot(new Rect(rect.x - 6f, rect.y - 6f, rect.width + 12f, rect.height + 12f), Sun);
                }
                // The mistaken key is tinted red on a wrong step, and keys fade when no input is
                // taken.
                var tint = wrong && k == game.Mistake ? new Color(1f, 0.55f, 0.5f) : taking ? Color.white : new Color(1f, 1f, 1f, 0.55f);
                ArtSprite(rect, key, tint);
                UiText.Label(rect, k.ToString(), numStyle);
                if (taking)
                {
                    // Taps are offered only while keying, and each carries its digit plus one, so
                    // key 0 sends Option 1.
                    Tap(rect, new TapAction { Option = k + 1 });
                }
            }

            DrawBits();
        }

        // the same flow when art is missing, kept plain rather than gone
        private void DrawSearchPlain(Rect body, SearchGame game, ActivityController activity)
        {
            // Shares the Safe screen's header and early return for rounds that are missing,
            // waiting or done.
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);

            var round = game.Round;
            if (round == null || game.Current == SearchGame.Step.Waiting || game.Current == SearchGame.Step.Done)
            {
                return;
            }

            // Both styles are built lazily once and then kept for later frames.
            _catchAsk ??= new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            _searchLetter ??= new GUIStyle(_resultTitle) { fontSize = 40, wordWrap = false, alignment = TextAnchor.MiddleCenter };

            // The question, big and centred, with the hint under it.
            var y = body.y + 70f;
            var askBand = new Rect(body.x + 30f, y, body.width - 60f, _upright ? 110f : 72f);
            Panel(new Rect(askBand.x - 5f, askBand.y - 5f, askBand.width + 10f, askBand.height + 10f), Sun, true);
            Panel(askBand, Ink);
            // The band is the question's own budget: a longer question drops a size
            // to fit.
            var watched = game.Current == SearchGame.Step.Searching;
            // The prompt is looked up as a text key when one exists and is otherwise shown as it
            // is.
            var panelText = _text.Has(round.Prompt) ? _text.Get(round.Prompt) : round.Prompt;
            var askText = new Rect(askBand.x + 16f, askBand.y + 4f, askBand.width - 32f, askBand.height - 8f);
            UiText.Label(askText, panelText, FitStyle(_catchAsk, panelText, askText));
            y = askBand.yMax + 14f;
            // the time left, as a bar
            if (game.TimeLimit > 0)
            {
                // The same timer bar as the safe, with the same 0.3 colour switch, but drawn in
                // any step whenever a limit is set.
                var f = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new Rect(body.x + 80f, y, body.width - 160f, 12f), new Color(1f, 1f, 1f, 0.12f));
                if (f > 0f)
                {
                    Panel(new Rect(body.x + 80f, y, Mathf.Max(12f, (body.width - 160f) * f), 12f), f < 0.3f ? Wrong : Sun);
                }
                y += 20f;
            }
            // The gesture hint only shows while searching without live touch controls.
            if (watched && !TouchControls.Live)
            {
                _whyText ??= new GUIStyle(_body) { fontSize = 26, wordWrap = true, alignment = TextAnchor.MiddleCenter };
                var gesture = new GUIStyle(_whyText) { fontSize = 22, wordWrap = false };
                UiText.Label(new Rect(body.x + 30f, y, body.width - 60f, 30f), _text.Get("search.hint"), gesture);
            }
            // The 34-pixel hint row is reserved either way, so the grid does not jump when the
            // hint hides.
            y += 34f;

            var area = new Rect(body.x + 20f, y, body.width - 40f, Mathf.Max(200f, body.yMax - y - 6f));

            // A picture, when the round has one, stands above or beside the grid.
            var clue = SearchPicture(round);
            if (clue != null)
            {
                Rect panel;
                // A text picture longer than 16 characters takes a full-width band above the grid;
                // otherwise upright puts a 300 × 120 panel above, and wide gives a side column up
                // to 320 pixels or 26 % of the width.
                if (clue.Kind == PictureKind.Text && round.Show != null && round.Show.Length > 16)
                {
                    // A long fact wraps as a line across the band.
                    panel = new Rect(area.x + 10f, area.y, area.width - 20f, _upright ? 110f : 76f);
                    area = new Rect(area.x, panel.yMax + 10f, area.width, area.height - panel.height - 10f);
                }
                else if (_upright)
                {
                    panel = new Rect(area.center.x - 150f, area.y, 300f, 120f);
                    area = new Rect(area.x, area.y + 132f, area.width, area.height - 132f);
                }
                else
                {
                    var pw = Mathf.Min(320f, area.width * 0.26f);
                    panel = new Rect(area.x + 10f, area.center.y - 100f, pw, 200f);
                    area = new Rect(area.x + pw + 30f, area.y, area.width - pw - 30f, area.height);
                }
                DrawPicture(panel, clue);
            }

            // The grid stands in the space that is left.
            SearchMaker.Narrow = _upright;
            // Upright, the grid area widens to nearly the full body width, dropping the 20-pixel
            // side margins.
            if (_upright)
            {
                area = new Rect(body.x + 4f, area.y, body.width - 8f, area.height);
            }
            // The board is the largest square that fits; at 500 pixels with size 8 and gap 4, cell
            // = (500 − 28) / 8 = 59.
            var board = Mathf.Min(area.width, area.height);
            var size = round.Size;
            var gap = _upright ? 3f : 4f;
            var cell = (board - gap * (size - 1)) / size;
            var origin = new Vector2(area.center.x - board / 2f, area.y + (area.height - board) / 2f);

            // Once the pick is over, the answer's cells are marked, and a wrong pick's
            // cells apart from them.
            var reveal = new HashSet<int>();
            var slip = new HashSet<int>();
            // Cells are only revealed once searching is over.
            if (!watched)
            {
                foreach (var i in Cells(round, round.Answer))
                {
                    reveal.Add(i);
                }
                // Mistake cells that overlap the answer stay in the answer's Done colour, and only
                // the rest are marked Wrong.
                if (game.Mistake != null)
                {
                    foreach (var i in Cells(round, game.Mistake))
                    {
                        if (!reveal.Contains(i))
                        {
                            slip.Add(i);
                        }
                    }
                }
            }

            var touch = watched && !TouchControls.Live;
            // Any miss so far tints every unmarked cell pink while searching.
            var flashing = watched && game.Miss > 0;
            // Letters scale with the cell at 0.6 of its size, clamped to 16 through 56 points.
            var letterStyle = new GUIStyle(_searchLetter) { fontSize = Mathf.Clamp(Mathf.RoundToInt(cell * 0.6f), 16, 56) };
            letterStyle.normal.textColor = CellInk;

            for (var row = 0; row < size; row++)
            {
                for (var col = 0; col < size; col++)
                {
                    var index = row * size + col;
                    var rect = new Rect(origin.x + col * (cell + gap), origin.y + row * (cell + gap), cell, cell);
                    // Fill priority is answer, then mistake, then the first picked cell, then the
                    // miss tint, then plain.
                    var fill = reveal.Contains(index) ? Done
                        : slip.Contains(index) ? Wrong
                        : game.First == index ? Sun
                        : flashing ? new Color(1f, 0.9f, 0.9f, 0.97f)
                        : new Color(0.96f, 0.97f, 1f, 0.97f);
                    // The cursor ring is drawn before the cell, so it shows as a border around it.
                    if (touch && game.CursorRow == row && game.CursorCol == col)
                    {
                        Panel(new Rect(rect.x - 4f, rect.y - 4f, rect.width + 8f, rect.height + 8f), Sun, true);
                    }
                    Panel(rect, fill);
                    UiText.Label(rect, round.At(row, col).ToString(), letterStyle);
                    if (watched)
                    {
                        // Options are row-major indices plus one; on an 8-wide grid, row 2, col 3
                        // is index 19 and sends 20, and Slide marks the tap as part of a drag.
                        Tap(rect, new TapAction { Option = index + 1, Slide = true });
                    }
                }
            }
        }

        // the cells a word occupies, for showing or flashing an answer
        private static IEnumerable<int> Cells(SearchRound round, SearchWord word)
        {
            // Cells are yielded lazily along the word's step direction; a 3-letter word at row 1,
            // col 2 stepping (1, 1) on an 8-wide grid gives 10, 19 and 28.
            for (var i = 0; i < word.Text.Length; i++)
            {
                yield return (word.Row + word.StepRow * i) * round.Size + word.Col + word.StepCol * i;
            }
        }

        // What a search round displays: its colours when it has them, else its text.
        private static Picture SearchPicture(SearchRound round)
        {
            // Each colour name is parsed into order; TryParseColor's result is ignored, so
            // order[i] keeps whatever the out value holds.
            if (round.Colors != null && round.Colors.Count > 0)
            {
                var order = new int[round.Colors.Count];
                for (var i = 0; i < order.Length; i++)
                {
                    QuestionBank.TryParseColor(round.Colors[i], out order[i]);
                }
                // With stripe text the colours become a flag, carrying that text along.
                if (!string.IsNullOrEmpty(round.Stripes))
                {
                    // The order is itself a clue here.
                    return new Picture { Kind = PictureKind.Flag, Values = order, Text = round.Stripes };
                }
                return Picture.Of(PictureKind.Row, order);
            }
            // Without colours, the round's Show text is the picture, and null means no picture
            // panel is drawn.
            if (!string.IsNullOrEmpty(round.Show))
            {
                return Picture.TextOf(round.Show);
            }
            return null;
        }
    }
}
