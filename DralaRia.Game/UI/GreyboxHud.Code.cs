/*
 * Draws three mini-game screens in IMGUI: Clock Stop and Coin Rain without art, and Code both
 * plain and with art. Each draw method reads the game object's state and lays out a sign, an
 * optional countdown bar and a play area from top to bottom, moving a running y cursor down the
 * body rectangle. Input goes back through Tap rectangles that carry a TapAction: Use for Clock
 * Stop, digits 1 to n plus 90 and 91 for Code's erase and try keys, and columns 1 to 10 for Coin
 * Rain. The art version of Code falls back to the plain one when its textures or backdrop are not
 * available. Styles are created lazily, and the _code* fields keep timestamps across repaints to
 * drive the flip and grow animations.
 */
using System;
using DralaRia.Game;
using DralaRia.Game.Controls;
using UnityEngine;

namespace DralaRia.Game.UI
{
    /// <summary>
    /// Mini-game HUD: one grey-box panel per mini-game, drawn with IMGUI, painting data the
    /// gameplay classes already own and routing fingers back as option indices.
    /// </summary>
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        // Clock Stop without art: the asked time on a sign, the countdown, the dial and a
        // button that stops it, with a ring behind the dial once the round is answered.
        private void DrawClockStopPlain(Rect body, MiniGames.ClockStop.ClockStopGame game)
        {
            // The shared ask style is built from _resultTitle the first time any of these screens
            // needs it, and reused after that; each method repeats the check so whichever one runs
            // first creates it.
            if (_catchAsk == null)
            {
                _catchAsk = new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            }

            // Only the Running step counts as asking. This method has no early return for other
            // steps, so every other step is drawn as answered: a ring and no taps.
            bool asking = game.Current == MiniGames.ClockStop.ClockStopGame.Step.Running;
            float y = body.y + 70f;
            // The target time goes through the game's static Text formatter and into the
            // "clockstop.ask" template.
            var ask = _text.Format("clockstop.ask", MiniGames.ClockStop.ClockStopGame.Text(game.Target));
            // The sign is 120 tall when _upright is set and 84 otherwise.
            var sign = new Rect(body.x + 30f, y, body.width - 60f, _upright ? 120f : 84f);

            // Backing first, then the sign, then the text.
            Panel(new Rect(sign.x - 5f, sign.y - 5f, sign.width + 10f, sign.height + 10f), Sun, true);
            Panel(sign, Ink);
            var askRect = new Rect(sign.x + 16f, sign.y + 4f, sign.width - 32f, sign.height - 8f);
            // FitStyle gets both the text and the rectangle, so the style it returns is chosen for
            // that exact text in that exact space.
            UiText.Label(askRect, ask, FitStyle(_catchAsk, ask, askRect));
            // From here on, y always points just below the last block drawn.
            y = sign.yMax + 12f;

            // The countdown bar, turning red in its last 30%.
            if (game.TimeLimit > 0d)
            {
                // The fraction of time left. For example, 6 of 20 seconds gives 0.3, which is not
                // below 0.3, so the bar is Sun; 5 of 20 gives 0.25, which turns it Wrong. The
                // TimeLimit > 0 guard keeps this from dividing by zero.
                float f = (float)(game.TimeLeft / game.TimeLimit);
                // The faint full-width track is always drawn, so the filled part reads as a share
                // of it.
                Panel(new Rect(body.x + 80f, y, body.width - 160f, 12f), new Color(1f, 1f, 1f, 0.12f));
                if (f > 0f)
                {
                    // The fill has at least 12 px of width, so an almost-empty bar still shows a
                    // stub. A fraction of zero or less skips the fill entirely. With body.width
                    // 1000 the track is 840 wide, and f = 0.5 fills 420.
                    Panel(new Rect(body.x + 80f, y, Mathf.Max(12f, (body.width - 160f) * f), 12f), f < 0.3f ? Wrong : Sun);
                }

                y += 20f;
            }

            // Room is kept at the bottom for the stop button, so the dial does not cover it.
            float footer = _upright ? 90f : 68f;
            // The dial gets the remaining height but never less than 180, even if that runs past
            // the body. For example, yMax 900, y 300 and footer 68 give 900 − 300 − 68 − 20 = 512.
            var face = new Rect(body.x + 20f, y, body.width - 40f, Mathf.Max(180f, body.yMax - y - footer - 20f));

            // Once answered, a ring behind the dial tells right from wrong.
            if (!asking)
            {
                // The ring's radius is 45% of the face's shorter side plus 22. A 600×400 face
                // gives 0.45 × 400 + 22 = 202, so the circle is 404 across and centred on the
                // face.
                float ring = Mathf.Min(face.width, face.height) * 0.45f + 22f;
                Dot(new Rect(face.center.x - ring, face.center.y - ring, 2f * ring, 2f * ring),
                    game.Current == MiniGames.ClockStop.ClockStopGame.Step.Right ? Done : Wrong);
            }

            // Now is treated as minutes and wrapped into [0, 720), a twelve-hour dial. The double
            // modulo also handles negative values: −30 % 720 is −30, adding 720 gives 690, and 690
            // % 720 is 690.
            float minutes = (float)((game.Now % 720d + 720d) % 720d);
            // The hour is the whole part of minutes / 60, from 0 to 11, and the minute keeps its
            // fraction. 690 gives hour 11 and minute 30.
            DrawClock(face, Mathf.FloorToInt(minutes / 60f), minutes % 60f);
            if (!asking)
            {
                // Answered screens end at the dial, with no button and no tap areas.
                return;
            }

            // While asking, both the dial and the button stop the clock.
            Tap(face, new TapAction { Use = true });

            string label = _text.Get("clockstop.button");
            // The button is min(440, 60% of the body) wide, and its left edge is half that width
            // left of centre. A 1000-wide body gives 440 wide, starting 220 left of centre.
            var button = new Rect(body.center.x - Mathf.Min(220f, body.width * 0.3f), face.yMax + 10f,
                Mathf.Min(440f, body.width * 0.6f), footer);
            // The outline panel goes down before the ink panel so that the ink covers its middle.
            Panel(new Rect(button.x - 4f, button.y - 4f, button.width + 8f, button.height + 8f), Sun, true);
            Panel(button, Ink);
            UiText.Label(button, label, FitStyle(_catchAsk, label, button));
            Tap(button, new TapAction { Use = true });
        }

        // Code without art: every answer reads as its colour AND its number, and the spent
        // tries stay on screen underneath.
        private void DrawCodePlain(Rect body, MiniGames.Code.CodeGame game, ActivityController activity)
        {
            // Status and progress are drawn in every step, including the ones that return right
            // after.
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            // A zero-length code returns here as well, so the row and secret loops below never run
            // with no cells.
            if (game.Current == MiniGames.Code.CodeGame.Step.Waiting || game.Current == MiniGames.Code.CodeGame.Step.Done || game.Length == 0)
            {
                return;
            }

            if (_catchAsk == null)
            {
                _catchAsk = new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            }

            // _minesNumber is the base style that every digit cell and key is fitted from.
            if (_minesNumber == null)
            {
                _minesNumber = new GUIStyle(_resultTitle) { fontSize = 40, alignment = TextAnchor.MiddleCenter };
            }

            // Only Guessing is live. Past the early return, any other step shows the secret
            // instead of the keypad.
            bool this_time = game.Current == MiniGames.Code.CodeGame.Step.Guessing;
            // A fresh clue style is built on each call, so FitStyle's result never changes a
            // shared style.
            var clueStyle = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 24, wordWrap = true };
            float y = body.y + 70f;
            // The ask joins the code length and the digit count, then adds the repeat or no-repeat
            // phrase chosen by game.Repeats.
            string ask = _text.Format("code.ask", game.Length.ToString(), game.Digits.ToString())
                + " " + _text.Get(game.Repeats ? "code.repeat" : "code.norepeat");
            var sign = new Rect(body.x + 30f, y, body.width - 60f, _upright ? 130f : 84f);

            // Backing first, then the sign, then the text.
            Panel(new Rect(sign.x - 5f, sign.y - 5f, sign.width + 10f, sign.height + 10f), Sun, true);
            Panel(sign, Ink);
            var askRect = new Rect(sign.x + 16f, sign.y + 4f, sign.width - 32f, sign.height - 8f);
            UiText.Label(askRect, ask, FitStyle(_catchAsk, ask, askRect));
            y = sign.yMax + 8f;

            // The legend comes first when place clues colour the digits: without it a gold
            // digit is just gold.
            string legend = game.PlaceClues ? _text.Get("code.legend") + " " : string.Empty;
            // The tries-left count always follows the legend, if there is one, on the same fitted
            // line.
            string line = legend + _text.Format("code.tries", game.TriesLeft.ToString());
            var chips = new Rect(body.x + 30f, y, body.width - 60f, _upright ? 64f : 36f);
            UiText.Label(chips, line, FitStyle(clueStyle, line, chips));
            y = chips.yMax + 6f;

            // This countdown bar works the same way as Clock Stop's, with the same 30% switch to
            // Wrong.
            if (game.TimeLimit > 0d)
            {
                float f = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new Rect(body.x + 80f, y, body.width - 160f, 12f), new Color(1f, 1f, 1f, 0.12f));
                if (f > 0f)
                {
                    Panel(new Rect(body.x + 80f, y, Mathf.Max(12f, (body.width - 160f) * f), 12f), f < 0.3f ? Wrong : Sun);
                }

                y += 20f;
            }

            // The keypad and the erase/try row, pinned to the bottom as one block, one key per digit.
            int nums = game.Digits;
            // Key size is the smaller of 84 and an even share of the width less an 8 px gap. A
            // 700-wide body with 9 digits gives 660 / 9 − 8 ≈ 65.3.
            float cell = Mathf.Min(84f, (body.width - 40f) / nums - 8f);
            float btn = _upright ? 68f : 54f;
            float featW = Mathf.Min(body.width - 40f, 560f);
            // The erase/try row sits 8 px above the body's bottom. The keypad row sits 10 px above
            // it, nums × (cell + 8) wide and centred, and each key is inset 4 px inside its slot.
            var featRow = new Rect(body.center.x - featW / 2f, body.yMax - btn - 8f, featW, btn);
            var padRow = new Rect(body.center.x - nums * (cell + 8f) / 2f, featRow.y - cell - 10f, nums * (cell + 8f), cell);

            // The tries grid shrinks its rows so the last one stays clear of the keypad.
            int target = game.MostTries + 1;
            // The space from y down to 10 px above the keypad is split across MostTries + 1 rows,
            // the extra one being the draft row, and clamped to 26–96. For example, 400 px and
            // MostTries 6 give 400 / 7 ≈ 57.1.
            float rowH = Mathf.Clamp((padRow.y - 10f - y) / target, 26f, 96f);
            // Row height is also capped so that Length cells fit across. A 700-wide body and
            // Length 5 allow 640 / 5 = 128, so 57.1 stands and cellW becomes 51.1.
            rowH = Mathf.Min(rowH, (body.width - 60f) / game.Length);
            float cellW = rowH - 6f;
            // With place clues there is no clue column. Without them, the tiles and the clue
            // column are centred together as one block.
            float rightCol = game.PlaceClues ? 0f : Mathf.Min(body.width - 60f - game.Length * (cellW + 6f), 520f);
            float left = body.center.x - (game.Length * (cellW + 6f) + rightCol) / 2f;
            // The loop goes one past the last scored try to draw the draft row, but never past
            // target rows.
            for (int r = 0; r <= game.Tries.Count && r < target; r++)
            {
                float rowY = y + r * rowH;
                // A null row is the draft being typed.
                var owned = r < game.Tries.Count ? game.Tries[r] : null;
                // The draft row only appears while guessing, so answered screens stop after the
                // last scored try.
                if (owned == null && !this_time)
                {
                    break;
                }

                for (int i = 0; i < game.Length; i++)
                {
                    var rect = new Rect(left + i * (cellW + 6f), rowY, cellW, cellW);
                    // A scored row shows its own digits. The draft row shows what has been typed
                    // so far, and 0 marks a cell not yet typed.
                    int cell_digit = owned != null ? owned.Digits[i] : i < game.Draft.Count ? game.Draft[i] : 0;
                    // Draft cells are CodePlain once filled and faint when empty. Scored cells are
                    // CodePlain without place clues. With place clues, mark 2 gives Done, 1 gives
                    // CodeElsewhere and anything else gives CodeAbsent.
                    Color colour = owned == null ? (cell_digit > 0 ? CodePlain : new Color(1f, 1f, 1f, 0.1f))
                        : !game.PlaceClues ? CodePlain
                        : owned.Marks[i] == 2 ? Done : owned.Marks[i] == 1 ? CodeElsewhere : CodeAbsent;
                    // The draft row is outlined in Sun. While guessing, the scored row whose index
                    // equals RepeatOf is outlined in Wrong; that same condition switches off the
                    // try key below.
                    if (owned == null)
                    {
                        Panel(new Rect(rect.x - 3, rect.y - 3, rect.width + 6, rect.height + 6), Sun);
                    }
                    else if (this_time && r == game.RepeatOf)
                    {
                        Panel(new Rect(rect.x - 3, rect.y - 3, rect.width + 6, rect.height + 6), Wrong);
                    }

                    Panel(rect, colour);

                    // The colour is the hint for a seeing child and the number is the same fact
                    // for the one who is starting to read.
                    if (cell_digit != 0)
                    {
                        // The size is fitted to the sample "8", so every digit in a cell of this
                        // size gets the same font size. Copying the style keeps the ink colour
                        // change off _minesNumber.
                        var style = new GUIStyle(FitStyle(_minesNumber, "8", new Rect(rect.x + 3, rect.y + 1, rect.width - 6, rect.height - 2)));
                        style.normal.textColor = CellInk;
                        UiText.Label(rect, cell_digit.ToString(), style);
                    }
                }

                // Without place clues, each scored row gets its counts beside it: digits in
                // place and digits elsewhere.
                if (owned != null && !game.PlaceClues)
                {
                    // InPlace and Elsewhere fill the clue template, drawn to the right of this
                    // row's tiles.
                    string result = _text.Format("code.clue", owned.InPlace.ToString(), owned.Elsewhere.ToString());
                    var clue = new Rect(left + game.Length * (cellW + 6f) + 8f, rowY, rightCol - 8f, cellW);
                    UiText.Label(clue, result, FitStyle(new GUIStyle(_small) { alignment = TextAnchor.MiddleLeft, fontSize = 22 }, result, clue));
                }
            }

            // Once answered, the secret takes the keypad's place, ringed right or wrong.
            if (!this_time)
            {
                // The secret row is centred vertically on the keypad row it replaces, since cellW
                // and cell usually differ.
                float sY = padRow.y + (cell - cellW) / 2f;
                float sX = body.center.x - game.Length * (cellW + 6f) / 2f;
                for (int i = 0; i < game.Length; i++)
                {
                    var rect = new Rect(sX + i * (cellW + 6f), sY, cellW, cellW);
                    // Every secret tile gets a Done outline when the step is Right and a Wrong
                    // outline otherwise.
                    Panel(new Rect(rect.x - 3, rect.y - 3, rect.width + 6, rect.height + 6), game.Current == MiniGames.Code.CodeGame.Step.Right ? Done : Wrong);
                    Panel(rect, CodePlain);
                    var style = new GUIStyle(FitStyle(_minesNumber, "8", new Rect(rect.x + 3, rect.y + 1, rect.width - 6, rect.height - 2)));
                    style.normal.textColor = CellInk;
                    UiText.Label(rect, game.Secret[i].ToString(), style);
                }

                // Returning here means no keypad and no erase/try keys are drawn or tappable once
                // the round is answered.
                return;
            }

            for (int i = 0; i < nums; i++)
            {
                var rect = new Rect(padRow.x + i * (cell + 8f) + 4f, padRow.y, cell, cell);
                // CanAdd decides whether a digit is enabled. Disabled keys are drawn faded and get
                // no tap area.
                bool taken = game.CanAdd(i + 1);
                Panel(rect, taken ? CodePlain : new Color(1f, 1f, 1f, 0.18f));
                var numStyle = new GUIStyle(FitStyle(_minesNumber, "8", new Rect(rect.x + 4, rect.y + 2, rect.width - 8, rect.height - 4)));
                numStyle.normal.textColor = CellInk;
                UiText.Label(rect, (i + 1).ToString(), numStyle);
                if (taken)
                {
                    // The option is the digit itself, from 1 to nums.
                    Tap(rect, new TapAction { Option = i + 1 });
                }
            }

            // featRow is split in half: side 0 is erase on the left and side 1 is try on the
            // right.
            for (int side = 0; side < 2; side++)
            {
                bool confirm = side == 1;
                var field = new Rect(featRow.x + side * (featRow.width / 2f) + 4f, featRow.y, featRow.width / 2f - 8f, featRow.height);
                // Try is on only when the draft is full and does not repeat an earlier row. Erase
                // is on as soon as the draft holds any digit.
                bool on = confirm ? game.Draft.Count == game.Length && game.RepeatOf < 0 : game.Draft.Count > 0;
                Panel(field, !on ? new Color(1f, 1f, 1f, 0.18f) : confirm ? Done : Wrong);
                // The try label becomes the "code.repeat" text only when the draft repeats a row
                // and that key exists in the text table.
                string word = _text.Get(!confirm ? "code.erase" : game.RepeatOf >= 0 && _text.Has("code.repeat") ? "code.repeat" : "code.try");
                var wordRect = new Rect(field.x + 8, field.y + 4, field.width - 16, field.height - 8);
                var style = new GUIStyle(FitStyle(new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 30, fontStyle = FontStyle.Bold }, word, wordRect));
                style.normal.textColor = CellInk;
                UiText.Label(wordRect, word, style);
                if (on)
                {
                    // Erase sends 90 and try sends 91. Switched-off keys send nothing.
                    Tap(field, new TapAction { Option = confirm ? 91 : 90 });
                }
            }
        }

        // Code with art: the plain layout's rows and keypad drawn as tiles, the newest try
        // flipping in tile by tile and the secret growing in once the round is answered.
        // Falls back to the plain screen when the art is missing.
        private void DrawCode(Rect body, MiniGames.Code.CodeGame game, ActivityController activity)
        {
            // The backdrop is checked and drawn only after both textures are found, because ||
            // stops early. If any of the three fails, the plain screen draws everything.
            if (MiniArt.Get(CodeArt, "tile_typed") == null || MiniArt.Get(CodeArt, "key") == null || !MiniBackdrop(body, CodeArt, "background"))
            {
                DrawCodePlain(body, game, activity);
                return;
            }

            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            if (game.Current == MiniGames.Code.CodeGame.Step.Waiting || game.Current == MiniGames.Code.CodeGame.Step.Done || game.Length == 0)
            {
                return;
            }

            // _hiddenLetter is made once and later used as the base for the erase key's label
            // style.
            if (_hiddenLetter == null)
            {
                _hiddenLetter = new GUIStyle(_resultTitle) { fontSize = 44, alignment = TextAnchor.MiddleCenter };
            }

            // Remember when the step changed and when the last try landed, for the animations.
            float now = Time.unscaledTime;
            // Recording when the step changed gives the secret's grow-in and the star burst their
            // start time.
            if (game.Current != _codeStep)
            {
                _codeStep = game.Current;
                _codeStepAt = now;
            }

            // When the try count drops, as it does when a new round clears the tries, the seen
            // count is lowered, so the next new try is still caught as an increase.
            if (game.Tries.Count < _codeTriesSeen)
            {
                _codeTriesSeen = game.Tries.Count;
            }

            // A new try restarts the flip timer for the newest row.
            if (game.Tries.Count > _codeTriesSeen)
            {
                _codeTryAt = now;
            }

            _codeTriesSeen = game.Tries.Count;

            bool asking = game.Current == MiniGames.Code.CodeGame.Step.Guessing;
            bool solved = game.Current == MiniGames.Code.CodeGame.Step.Right;
            float y = body.y + 70f;
            string ask = _text.Format("code.ask", game.Length.ToString(), game.Digits.ToString())
                + " " + _text.Get(game.Repeats ? "code.repeat" : "code.norepeat");
            // The sign is capped at 1100 wide and centred, and the chip strip and timer bar below
            // line up with it.
            float signW = Mathf.Min(1100f, body.width - 60f);
            var sign = new Rect(body.center.x - signW / 2f, y, signW, _upright ? 124f : 80f);
            WoodSign(sign, ask, 32);
            y = sign.yMax + 8f;

            string legend = game.PlaceClues ? _text.Get("code.legend") + " " : string.Empty;
            string line = legend + _text.Format("code.tries", game.TriesLeft.ToString());
            var chips = new Rect(body.center.x - signW / 2f + 20f, y, signW - 40f, _upright ? 64f : 34f);
            // The chip strip is a paper-coloured panel at 90% alpha, behind the legend and
            // tries-left line.
            Panel(chips, new Color(SignPaper.r, SignPaper.g, SignPaper.b, 0.9f));
            var chipStyle = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 22, wordWrap = true };
            chipStyle.normal.textColor = SignInk;
            var lineRect = new Rect(chips.x + 10f, chips.y + 2f, chips.width - 20f, chips.height - 4f);
            UiText.Label(lineRect, line, FitStyle(chipStyle, line, lineRect));
            y = chips.yMax + 8f;

            if (game.TimeLimit > 0d)
            {
                float f = (float)(game.TimeLeft / game.TimeLimit);
                var bar = new Rect(sign.x + 60f, y, sign.width - 120f, 12f);
                // The bar is inset 60 px from each side of the sign. A darker frame 3 px larger
                // sits behind the fill.
                Panel(new Rect(bar.x - 3f, bar.y - 3f, bar.width + 6f, bar.height + 6f), new Color(0.2f, 0.12f, 0.08f, 0.6f));
                if (f > 0f)
                {
                    Panel(new Rect(bar.x, bar.y, Mathf.Max(12f, bar.width * f), bar.height), f < 0.3f ? Wrong : Sun);
                }

                y += 20f;
            }

            int nums = game.Digits;
            float cell = Mathf.Min(84f, (body.width - 40f) / nums - 8f);
            float btn = _upright ? 72f : 58f;
            // The keypad row's top is worked out from the bottom: button height, an 8 px margin,
            // the key height and a 10 px gap.
            var padRow = new Rect(body.center.x - nums * (cell + 8f) / 2f, body.yMax - btn - 8f - cell - 10f, nums * (cell + 8f), cell);

            int target = game.MostTries + 1;
            float rowH = Mathf.Clamp((padRow.y - 10f - y) / target, 26f, 96f);
            rowH = Mathf.Min(rowH, (body.width - 60f) / game.Length);
            float cellW = rowH - 6f;
            float rightCol = game.PlaceClues ? 0f : Mathf.Min(body.width - 60f - game.Length * (cellW + 6f), 520f);
            float left = body.center.x - (game.Length * (cellW + 6f) + rightCol) / 2f;
            Texture2D empty = MiniArt.Get(CodeArt, "slot_empty");
            Texture2D typed = MiniArt.Get(CodeArt, "tile_typed");
            float sinceTry = now - _codeTryAt;
            for (int r = 0; r <= game.Tries.Count && r < target; r++)
            {
                float rowY = y + r * rowH;
                var owned = r < game.Tries.Count ? game.Tries[r] : null;
                if (owned == null && !asking)
                {
                    break;
                }

                // Only the last scored row animates, and the draft row never counts as newest.
                bool newest = owned != null && r == game.Tries.Count - 1;
                for (int i = 0; i < game.Length; i++)
                {
                    var rect = new Rect(left + i * (cellW + 6f), rowY, cellW, cellW);
                    int digit = owned != null ? owned.Digits[i] : i < game.Draft.Count ? game.Draft[i] : 0;
                    int mark = owned == null || !game.PlaceClues ? -1 : owned.Marks[i];

                    // The newest try flips its tiles one after another; a tile shows its mark
                    // only once it has turned.
                    if (newest && game.PlaceClues)
                    {
                        // Each tile starts its turn 0.12 s after the one before and takes 0.15 s.
                        // At sinceTry 0.3, tile 1 gives (0.3 − 0.12) / 0.15 = 1.2, clamped to 1
                        // (done), and tile 2 gives 0.4 (still turning).
                        float flip = Mathf.Clamp01((sinceTry - i * 0.12f) / 0.15f);
                        if (flip < 1f)
                        {
                            // The mark stays hidden until the turn is complete, so the colour
                            // appears only once the tile has turned.
                            mark = -1;
                        }

                        // The height follows |cos(flip·π)|: full at the start, zero halfway and
                        // full again at the end. At flip 0.4 the height is about 0.31 of full,
                        // shrunk around the tile's centre.
                        float squash = flip > 0f && flip < 1f ? Mathf.Abs(Mathf.Cos(flip * Mathf.PI)) : 1f;
                        rect = new Rect(rect.x, rect.center.y - rect.height * squash / 2f, rect.width, rect.height * squash);
                    }

                    if (owned != null && asking && r == game.RepeatOf)
                    {
                        Panel(new Rect(rect.x - 3f, rect.y - 3f, rect.width + 6f, rect.height + 6f), Wrong);
                    }

                    // Blank draft cells use the empty-slot art. Everything else uses the mark's
                    // tile, or falls back to the typed tile when that art is missing or there is
                    // no mark.
                    if (owned == null && digit == 0)
                    {
                        ArtSprite(rect, empty, Color.white);
                    }
                    else
                    {
                        ArtSprite(rect, mark >= 0 ? MiniArt.Get(CodeArt, HiddenTile(mark)) ?? typed : typed, Color.white);
                        // The digit is skipped while the tile is squashed below 30% of its full
                        // height.
                        if (rect.height > cellW * 0.3f)
                        {
                            HiddenLetter(rect, digit.ToString(), mark);
                        }
                    }
                }

                if (owned != null && !game.PlaceClues)
                {
                    string result = _text.Format("code.clue", owned.InPlace.ToString(), owned.Elsewhere.ToString());
                    OutlinedLabel(new Rect(left + game.Length * (cellW + 6f) + 10f, rowY, rightCol - 10f, cellW), result, 22, Color.white);
                }
            }

            // Once answered, the secret grows in where the keypad was; a solved code gets a burst.
            if (!asking)
            {
                float sY = padRow.y + (cell - cellW) / 2f;
                float sX = body.center.x - game.Length * (cellW + 6f) / 2f;
                // The grow fraction runs from 0 to 1 over 0.35 s after the step change and goes
                // through Ease. At 0.175 s the raw value is 0.5.
                float grow = Ease(Mathf.Clamp01((now - _codeStepAt) / 0.35f));
                for (int i = 0; i < game.Length; i++)
                {
                    var rect = new Rect(sX + i * (cellW + 6f), sY, cellW, cellW);
                    // Each tile is scaled around its own centre, so the row grows in place.
                    rect = new Rect(rect.center.x - rect.width * grow / 2f, rect.center.y - rect.height * grow / 2f, rect.width * grow, rect.height * grow);
                    if (!solved)
                    {
                        Panel(new Rect(rect.x - 4f, rect.y - 4f, rect.width + 8f, rect.height + 8f), Wrong);
                    }

                    // A solved secret uses the in-place tile art with mark 2. A missed one keeps
                    // the typed tile inside a Wrong outline.
                    ArtSprite(rect, solved ? MiniArt.Get(CodeArt, "tile_in_place") ?? typed : typed, Color.white);
                    HiddenLetter(rect, game.Secret[i].ToString(), solved ? 2 : -1);
                }

                if (solved)
                {
                    // The burst is centred on the secret row, its size is 60% of the row's width,
                    // and it is given the time since the step changed.
                    StarBurst(new Vector2(body.center.x, sY + cellW / 2f), game.Length * (cellW + 6f) * 0.6f, now - _codeStepAt, 1f, Sun);
                }

                return;
            }

            Texture2D keyArt = MiniArt.Get(CodeArt, "key");
            for (int i = 0; i < nums; i++)
            {
                var rect = new Rect(padRow.x + i * (cell + 8f) + 4f, padRow.y, cell, cell);
                bool taken = game.CanAdd(i + 1);
                // Disabled keys are tinted grey at half alpha instead of being left out, so the
                // keypad keeps its layout.
                ArtSprite(rect, keyArt, taken ? Color.white : new Color(0.75f, 0.75f, 0.75f, 0.5f));
                HiddenLetter(rect, (i + 1).ToString(), -1);
                if (taken)
                {
                    Tap(rect, new TapAction { Option = i + 1 });
                }
            }

            // Erase on the left of the middle, try on the right, each sized from its own art.
            for (int side = 0; side < 2; side++)
            {
                bool confirm = side == 1;
                Texture2D art = MiniArt.Get(CodeArt, confirm ? "key_try" : "key_erase");
                float keyH = btn;
                // A key's width comes from its art's aspect ratio, capped at half the body minus
                // 20 and at 300. Without art it is 260. For example, btn 58 and 400×200 art give
                // 116.
                float keyW = art != null ? Mathf.Min(body.width / 2f - 20f, keyH * art.width / art.height, 300f) : 260f;
                // The erase key ends 8 px left of centre and the try key starts 8 px right of it,
                // both sitting 8 px above the bottom.
                var field = new Rect(confirm ? body.center.x + 8f : body.center.x - keyW - 8f, body.yMax - btn - 8f, keyW, keyH);
                bool on = confirm ? game.Draft.Count == game.Length && game.RepeatOf < 0 : game.Draft.Count > 0;
                if (art != null)
                {
                    ArtSprite(field, art, on ? Color.white : new Color(0.75f, 0.75f, 0.75f, 0.6f));
                }

                string word = _text.Get(!confirm ? "code.erase" : game.RepeatOf >= 0 && _text.Has("code.repeat") ? "code.repeat" : "code.try");
                // The erase word sits in the left 52% of its key in sign ink. The try word goes in
                // the right 34%, and only when the key is wider than 150 px.
                if (!confirm)
                {
                    var wordRect = new Rect(field.x + field.width * 0.08f, field.y + field.height * 0.12f, field.width * 0.52f, field.height * 0.7f);
                    var style = new GUIStyle(FitStyle(_hiddenLetter, word, wordRect));
                    style.normal.textColor = SignInk;
                    UiText.Label(wordRect, word, style);
                }
                else if (field.width > 150f)
                {
                    OutlinedLabel(new Rect(field.x + field.width * 0.62f, field.y + field.height * 0.12f, field.width * 0.34f, field.height * 0.7f),
                        word, 22, on ? Color.white : new Color(1f, 1f, 1f, 0.6f));
                }

                // The tap options match the plain screen: 90 for erase and 91 for try.
                if (on)
                {
                    Tap(field, new TapAction { Option = confirm ? 91 : 90 });
                }
            }
        }

        // Coin Rain without art: coins fall through the sky and the bin at the bottom follows
        // the finger to catch them until they make the asked amount.
        private void DrawCoinRainPlain(Rect body, MiniGames.CoinRain.CoinRainGame game, ActivityController activity)
        {
            // The frame number is stamped on every call, even for Waiting and Done screens,
            // because it is set before the early return.
            Controls.TouchControls.FollowsFingerFrame = Time.frameCount;
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            if (game.Current == MiniGames.CoinRain.CoinRainGame.Step.Waiting || game.Current == MiniGames.CoinRain.CoinRainGame.Step.Done)
            {
                return;
            }

            if (_catchAsk == null)
            {
                _catchAsk = new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            }

            bool catching = game.Current == MiniGames.CoinRain.CoinRainGame.Step.Catching;
            float y = body.y + 70f;
            // Target and Sum are both formatted through Money. Any doubled full stop in the
            // finished sentence is then collapsed to one.
            string ask = _text.Format("coinrain.ask", Money(game.Target), Money(game.Sum)).Replace("..", ".");
            var sign = new Rect(body.x + 30f, y, body.width - 60f, _upright ? 120f : 84f);

            // Backing first, then the sign, then the text.
            Panel(new Rect(sign.x - 5f, sign.y - 5f, sign.width + 10f, sign.height + 10f), Sun, true);
            Panel(sign, Ink);
            var askRect = new Rect(sign.x + 16f, sign.y + 4f, sign.width - 32f, sign.height - 8f);
            UiText.Label(askRect, ask, FitStyle(_catchAsk, ask, askRect));
            y = sign.yMax + 12f;

            if (game.TimeLimit > 0d)
            {
                float f = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new Rect(body.x + 80f, y, body.width - 160f, 12f), new Color(1f, 1f, 1f, 0.12f));
                if (f > 0f)
                {
                    Panel(new Rect(body.x + 80f, y, Mathf.Max(12f, (body.width - 160f) * f), 12f), f < 0.3f ? Wrong : Sun);
                }

                y += 20f;
            }

            // The field takes the rest of the body down to 6 px from the bottom, but is never
            // shorter than 220.
            var field = new Rect(body.x + 20f, y, body.width - 40f, Mathf.Max(220f, body.yMax - y - 6f));
            // The backing colour shows the state: SkyHigh while catching, Done on Right and Wrong
            // on anything else.
            Panel(field, catching ? SkyHigh : game.Current == MiniGames.CoinRain.CoinRainGame.Step.Right ? Done : Wrong, true);

            // The sky, then the ground strip along the bottom 5% of the field.
            Bar(new Rect(field.x + 4, field.y + 4, field.width - 8, field.height - 8), SkyLow);
            // The ground strip covers the bottom 5% of the field, the same 0.95 line the bin
            // stands on.
            Bar(new Rect(field.x + 4, field.y + field.height * 0.95f, field.width - 8, field.height * 0.05f - 4), new Color(0.45f, 0.7f, 0.4f));
            if (catching)
            {
                // While catching, the pointer over the field steers the bin.
                if (Event.current.type == EventType.Repaint && field.Contains(Event.current.mousePosition))
                {
                    game.MoveTo((Event.current.mousePosition.x - field.x) / field.width);
                }

                // With touch controls live, ten full-height columns cover the field's width.
                if (Controls.TouchControls.Live)
                {
                    // The ten columns send options 1 to 10 from left to right, each a tenth of the
                    // field's width.
                    float columnWidth = field.width / 10f;
                    for (int i = 0; i < 10; i++)
                    {
                        Tap(new Rect(field.x + i * columnWidth, field.y, columnWidth, field.height), new TapAction { Option = i + 1 });
                    }
                }
            }

            // The group runs relative to the field box, which is what every x/y below already means.
            GUI.BeginGroup(field);

            // Coin size when _upright is set is 17% of the width clamped to 64–150; otherwise it
            // is 9.9% clamped to 56–96. A 900-wide landscape field gives 89.1.
            float size = _upright ? Mathf.Clamp(field.width * 0.17f, 64f, 150f) : Mathf.Clamp(field.width * 0.09f * 1.1f, 56f, 96f);
            foreach (var coin in game.Coins)
            {
                // Coin X and Y are fractions of the field, and each coin is centred on its point.
                DrawMoney(new Rect((float)coin.X * field.width - size / 2f, (float)coin.Y * field.height - size / 2f, size, size), coin.Cents);
            }

            // The bin, standing on the ground strip and centred on the game's position.
            float binW = field.width * 0.09f * 2f;
            float binH = Mathf.Min(binW * 0.7f, field.height * 0.14f);
            // The bin is centred on game.X, also a fraction of the width, with its bottom on the
            // ground line at 95% of the height.
            var bin = new Rect((float)game.X * field.width - binW / 2f, field.height * 0.95f - binH, binW, binH);
            Color ownColour = new Color(1f, 0.62f, 0.72f);
            Color strongColour = new Color(0.86f, 0.4f, 0.55f);
            // The bin's shapes are drawn back to front: two bottom bars, a raised left panel, the
            // main body, a dark bar, a right panel and a dot. Each shape covers the ones drawn
            // before it.
            Bar(new Rect(bin.x + bin.width * 0.18f, bin.yMax - 6f, bin.width * 0.12f, 6f), strongColour);
            Bar(new Rect(bin.x + bin.width * 0.7f, bin.yMax - 6f, bin.width * 0.12f, 6f), strongColour);
            Panel(new Rect(bin.x + bin.width * 0.1f, bin.y - bin.height * 0.12f, bin.width * 0.16f, bin.height * 0.3f), strongColour);
            Panel(new Rect(bin.x, bin.y, bin.width, bin.height - 6f), ownColour);
            Bar(new Rect(bin.center.x - bin.width * 0.2f, bin.y + 5f, bin.width * 0.4f, 5f), Ink);
            Panel(new Rect(bin.xMax - bin.width * 0.2f, bin.center.y - bin.height * 0.15f, bin.width * 0.2f, bin.height * 0.34f), strongColour);
            Dot(new Rect(bin.xMax - bin.width * 0.32f, bin.y + bin.height * 0.22f, 8, 8), Ink);
            // EndGroup closes the group opened at BeginGroup; IMGUI needs the two to be paired.
            GUI.EndGroup();
        }
    }
}
