/*
 * Draws the body of a multiple-choice mini-game in immediate-mode GUI, redrawn on every GUI pass
 * from the state of a ChoiceGame. DrawChoiceGame lays down the backdrop, status and progress, then
 * branches on the game's step and question format. Study shows a timed picture. The answering
 * steps show a prompt, a clock, and one option layout: lights, bins, talk, gates, belt, letter
 * tiles, typing, picture tiles or text pills. Most option drawers return the height their options
 * take at the bottom of the body, and the space left between the prompt and the options gets the
 * revealed answer, the question picture or the quiz host. OptionColor is the single colouring rule
 * the drawers share; _binX is the one value carried between frames, so the bins card can glide.
 */
using System;
using DralaRia.Content;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Runtime;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        private void DrawChoiceGame(Rect body, ChoiceGame game, ActivityController activity)
        {
            // These styles are built only on the first call and reused after that, so the font
            // sizes here take effect only when the field is still null.
            _bigText ??= new GUIStyle(_resultTitle) { fontSize = 60, wordWrap = true };
            _cellText ??= new GUIStyle(_resultTitle) { fontSize = 34 };
            _lineText ??= new GUIStyle(_body) { fontSize = 28, alignment = TextAnchor.MiddleLeft };
            // The two backdrop calls return whether the quiz look or the dressed choice look is
            // active; those flags decide which themed prompt and pill drawers are tried before the
            // plain fallbacks.
            bool quiz = QuizBackdrop(body, game);
            bool kit = ChoiceBackdrop(body, game, quiz);
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            TrackStreak(game);
            var q = game.Question;
            // While waiting, once done, or with no question, only the backdrop, status and
            // progress are drawn.
            if (q == null || game.Current == ChoiceGame.Step.Waiting || game.Current == ChoiceGame.Step.Done) return;
            if (game.Current == ChoiceGame.Step.Study)
            {
                // The bar shows the fraction of study time left, for example 3 of 6 seconds gives
                // 0.5; the 0.01 floor keeps a zero StudySeconds from dividing by zero.
                float studyAmount = (float)(game.StudyLeft / Mathf.Max(0.01f, (float)q.StudySeconds));
                TimeBar(new Rect(body.x + 80f, body.y + 110f, body.width - 160f, 14f), studyAmount, Soft);
                var picture = new Rect(body.x, body.y + 140f, body.width, body.height - 160f);
                if (q.StudyItems == null)
                {
                    DrawPicture(picture, q.StudyPicture);
                }
                else
                {
                    // A negative StudyItem draws only the empty framed tile.
                    int item = game.StudyItem;
                    float zone = Mathf.Min(picture.height, 300f);
                    // The tile is 1.6 times as wide as it is tall and is centred on the picture
                    // area; a zone of 300 gives a 480 by 300 tile.
                    var tile = new Rect(picture.center.x - zone * 0.8f, picture.center.y - zone / 2f, zone * 1.6f, zone);
                    Panel(tile, new Color(1f, 1f, 1f, 0.08f), true);
                    if (item >= 0) DrawPicture(new Rect(tile.x + 20f, tile.y + 20f, tile.width - 40f, tile.height - 40f), q.StudyItems[item]);
                }
                return;
            }
            var prompt = new Rect(body.x + 20f, body.y + 96f, body.width - 40f, _upright ? 120f : 76f);
            // Bins without a picture put the prompt text on the falling card, and the Talk format
            // places its own content, so the ordinary prompt is skipped for both.
            bool slidePicture = game.QuestionFormat == ChoiceGame.Format.Bins && q.Picture == null;
            bool writePicture = game.QuestionFormat == ChoiceGame.Format.Talk;
            if (!slidePicture && !writePicture)
            {
                string promptText = Resolve(q.PromptKey, q.PromptArgs);
                // Each themed drawer is tried in turn, and the next one runs only when it returns
                // false; the plain centred label, shrunk to fit, is the last fallback.
                if (!quiz || !QuizScreen(prompt, promptText))
                    if (!kit || !ChoiceCard(prompt, promptText))
                        UiText.Label(prompt, promptText, FitStyle(new GUIStyle(_body) { alignment = TextAnchor.MiddleCenter, fontSize = Big(30, TouchTextBoost), wordWrap = true }, promptText, prompt));
            }
            if (game.ShowsClock)
            {
                // Below 0.3 of the time left, the bar turns to the Wrong colour; 2.4 of 10 seconds
                // gives 0.24, so it does. For Talk the bar sits on the prompt's top edge;
                // otherwise it sits just below the prompt.
                float left = (float)(game.TimeLeft / game.TimeLimit);
                TimeBar(new Rect(body.x + 80f, writePicture ? prompt.y + 2f : prompt.yMax + 4f, body.width - 160f, 12f), left, left < 0.3f ? Wrong : Sun);
            }
            // Right and Wrong are the two steps after an answer, so this flag tells every
            // drawer to show right and wrong colours.
            bool youAsk = game.Current == ChoiceGame.Step.Right || game.Current == ChoiceGame.Step.Wrong;
            // Only the Asking step lets an option show as picked; the answered steps show results
            // instead.
            bool answerable = game.Current == ChoiceGame.Step.Asking;
            int count = q.OptionCount;
            // A lit Simon has nothing to read here: the buttons hold the whole answer.
            if (game.Reacts && q.LightSeconds > 0 && q.OptionPictures == null && count == 1)
            {
                DrawLights(body, prompt, game, q, youAsk);
                return;
            }
            // Bins, Talk and Gates lay out the whole body themselves and return early, so none of
            // them reaches the drama area below.
            if (game.QuestionFormat == ChoiceGame.Format.Bins)
            {
                DrawBins(body, prompt, game, q, youAsk, slidePicture);
                DrawWhy(body, prompt.yMax + 26f, game, q);
                return;
            }
            if (writePicture)
            {
                DrawTalk(body, prompt.y + CardDot, game, q, youAsk);
                return;
            }
            if (game.QuestionFormat == ChoiceGame.Format.Gates)
            {
                DrawGates(body, prompt.yMax + CardDot, game, q, youAsk);
                DrawWhy(body, prompt.yMax + 26f, game, q);
                return;
            }
            // optionsHeight is the strip that the options take at the bottom of body; the drama
            // area is sized from it.
            float optionsHeight;
            if (game.QuestionFormat == ChoiceGame.Format.Belt)
                optionsHeight = DrawBelt(body, game, q, youAsk);
            else if (game.QuestionFormat == ChoiceGame.Format.Tiles)
                optionsHeight = DrawTiles(body, game, q, youAsk);
            else if (q.Typed)
                optionsHeight = DrawTyping(body, game, q, youAsk);
            else if (q.OptionPictures != null)
            {
                // The picture side is capped at 170, at an even share of the width after 20-pixel
                // gaps, and at 30% of the height; four options in an 800 by 500 body give min(170,
                // 185, 150) = 150.
                float side = Mathf.Min(170f, Mathf.Min((body.width - 20f * (count - 1)) / count, body.height * 0.3f));
                float numberRow = OptionNumbers ? SlotHeight : 0f;
                optionsHeight = side + 10f + numberRow;
                // This offset centres the whole row of tiles and gaps on the body.
                float rowLeft = body.center.x - (count * side + (count - 1) * 20f) / 2f;
                float rowTop = body.yMax - side - 10f;
                for (int i = 0; i < count; i++)
                {
                    // Undealt options are skipped, and partly dealt ones are faded and dropped up
                    // to 26 pixels lower, so they rise into place as dealt reaches 1.
                    float dealt = Dealt(game, i);
                    if (dealt <= 0.01f) continue;
                    var previous = GUI.color;
                    GUI.color = new Color(previous.r, previous.g, previous.b, previous.a * dealt);
                    // Row colour
                    OptionTile(new Rect(rowLeft + i * (side + 20f), rowTop + (1f - dealt) * 26f, side, side), i, q.OptionPictures[i], game, q, answerable, youAsk);
                    GUI.color = previous;
                }
            }
            else
            {
                // A single option, or the upright layout, uses one column; otherwise two. The row
                // count rounds up, so three options in two columns make two rows.
                int perRow = count == 1 || _upright ? 1 : 2;
                int rows = (count + perRow - 1) / perRow;
                // Touch rides a touch taller so its labels, set two steps up, sit
                // fully inside the furniture.
                float pillHeight = _upright ? 84f : _touchText ? 76f : 64f;
                optionsHeight = rows * (pillHeight + 14f);
                float rowsTop = body.yMax - optionsHeight;
                // Number prefixes appear only with keyboard and mouse, when touch controls are not
                // live and NumberAnswers does not hold for this game.
                bool names = _input != null && _input.UsesKeyboardMouse && !TouchControls.Live && !ActivityController.NumberAnswers(game);
                float width = Mathf.Min(_upright ? 720f : 460f, (body.width - 30f * (perRow - 1)) / perRow);
                for (int i = 0; i < count; i++)
                {
                    int column = i % perRow;
                    // column picks the left or right slot of a centred pair, and i / perRow in the
                    // pill rect below picks the row.
                    float left = body.center.x - (perRow * width + (perRow - 1) * 30f) / 2f + column * (width + 30f);
                    float dealt = Dealt(game, i);
                    if (dealt <= 0.01f) continue;
                    // The pill rect reuses the deal fade-in: it starts 26 pixels low and slides up
                    // as dealt reaches 1.
                    var pill = new Rect(left, rowsTop + i / perRow * (pillHeight + 14f) + (1f - dealt) * 26f, width, pillHeight);
                    var previous = GUI.color;
                    GUI.color = new Color(previous.r, previous.g, previous.b, previous.a * dealt);
                    // The picked highlight is suppressed under live touch controls, where there is
                    // no keyboard cursor to show.
                    bool chosen = i == game.Selected && answerable && !TouchControls.Live;
                    var tint = OptionColor(i, game, q, chosen, youAsk);
                    var style = chosen || tint == Done || tint == Wrong ? _choiceSelected : _choice;
                    string number = names ? (i + 1).ToString() : null;
                    string label = ResolveOption(q.Options[i]);
                    // The text room leaves out one pill-height of the width, plus the number
                    // chip's width and 34 pixels when a number is shown.
                    float room = pill.width - pill.height - (number != null ? _chip.CalcSize(new GUIContent(number)).x + 34f : 0f);
                    if (style.CalcSize(new GUIContent(label)).x > room)
                    {
                        // The style is copied before shrinking, so the shared choice styles keep
                        // their size; the font drops by 2 per step and stops at 16 even if the
                        // label still overflows.
                        style = new GUIStyle(style);
                        while (style.fontSize > 16 && style.CalcSize(new GUIContent(label)).x > room) style.fontSize -= 2;
                    }
                    if (!quiz || !QuizPill(pill, i, number, label, tint, chosen, youAsk))
                        Pill(pill, number, label, style, tint, true, null);
                    GUI.color = previous;
                    // Taps report the option one-based, matching the number shown on the pill.
                    Tap(pill, new TapAction { Option = i + 1 });
                }
            }
            // The drama area starts 26 pixels under the prompt, pushed further down by any why
            // card, which takes room only in the Wrong step.
            float topClear = prompt.yMax + 26f;
            topClear += DrawWhy(body, topClear, game, q);
            var drama = new Rect(body.x, topClear, body.width, body.yMax - optionsHeight - 20f - topClear);
            // After a wrong answer, the correct option's text takes the drama area in the Done
            // colour.
            string result = game.Current == ChoiceGame.Step.Wrong && q.Options != null ? ResolveOption(q.Options[q.Answer]) : null;
            if (result != null)
            {
                var solved = new GUIStyle(FitStyle(_bigText, result, drama)) { normal = { textColor = Done } };
                UiText.Label(drama, result, solved);
            }
            else if (q.Picture != null && game.Flash && game.Current == ChoiceGame.Step.Asking)
            {
                Color previous = GUI.color;
                // The picture fades as LightGone grows; at a LightGone of 1, it is drawn at 35% of
                // the current alpha.
                GUI.color = new Color(previous.r, previous.g, previous.b, previous.a * (1f - 0.65f * (float)game.LightGone));
                DrawPicture(drama, q.Picture);
                GUI.color = previous;
            }
            else if (q.Picture != null)
            {
                DrawPicture(drama, q.Picture);
            }
            else if (!q.Typed && (!quiz || !QuizHostArt(drama, game))) DrawQuizHost(drama, game);
        }

        /// <summary>
        /// During Asking, without Flash, each option fades in 0.07 later than the one before it,
        /// spread over MoleDizzy; the extra 0.02 starts option 0 just above the skip threshold that
        /// callers use. Every other case counts as fully dealt.
        /// </summary>
        private static float Dealt(ChoiceGame game, int i)
        {
            if (game.Current == ChoiceGame.Step.Asking && !game.Flash)
                return Mathf.Clamp01(((float)game.Asked - i * 0.07f) / MoleDizzy + 0.02f);
            return 1;
        }
        /// <summary>
        /// Builds the answer line: characters that Typing.IsBox rejects are shown as fixed, and
        /// they consume a typed character only when it matches them; box characters take the next
        /// typed character, or a blank. If IsBox is false for '-', answer "A-B" with typed "AX"
        /// gives boxed A, fixed -, boxed X.
        /// </summary>
        private float DrawTyping(Rect body, ChoiceGame game, Question question, bool answered)
        {
            _keyText ??= new GUIStyle(_cellText) { fontSize = 26 };
            // Both strings are upper-cased, so matching fixed characters ignores case.
            string answer = question.TypedAnswer.ToUpperInvariant();
            string typed = game.Typed.ToUpperInvariant();
            var line = new System.Collections.Generic.List<(char key, bool box)>();
            int typedAt = 0;
            foreach (char key in answer)
            {
                if (!Typing.IsBox(key))
                {
                    if (typedAt < typed.Length && typed[typedAt] == key) typedAt++;
                    line.Add((key, false));
                }
                else line.Add((typedAt < typed.Length ? typed[typedAt++] : ' ', true));
            }
            // Typed characters beyond the answer are still shown, so an overlong entry is visible.
            for (; typedAt < typed.Length; typedAt++) line.Add((typed[typedAt], Typing.IsBox(typed[typedAt])));
            // Everything below draws in proportion, and shrinks once it asks for
            // more than its card has, so nothing clips away.
            string[] keys = game.Keys;
            float scale = Typing.TypingScale(body.height, keys.Length, answered, question.Picture != null);
            float lineHeight = Typing.TypingHeight(keys.Length, answered) * scale;
            float lineTop = body.yMax - lineHeight;
            float cell = 64f * scale;
            // Boxes are at most 56 scaled pixels wide, or an even share of the width minus a
            // 6-pixel gap; ten boxes across 440 pixels give (400 / 10) - 6 = 34.
            float boxSize = Mathf.Min(56f * scale, (body.width - 40f) / Mathf.Max(1, line.Count) - 6f);
            float startX = body.center.x - line.Count * (boxSize + 6f) / 2f;
            bool writeUp = game.Current == ChoiceGame.Step.Right;
            // Boxes tint Sun while typing, and Done or Wrong once answered, depending on whether
            // the step is Right.
            var tint = answered ? writeUp ? Done : Wrong : Sun;
            var glyph = Scaled(_cellText, scale);
            var boxGlyph = Scaled(_bigText, scale);
            for (int i = 0; i < line.Count; i++)
            {
                var box = new Rect(startX + i * (boxSize + 6f), lineTop, boxSize, cell);
                if (line[i].box) Panel(box, new Color(tint.r, tint.g, tint.b, 0.9f), true);
                UiText.Label(box, line[i].key.ToString(), line[i].box ? glyph : boxGlyph);
            }
            // Both answered outcomes advance 52 scaled pixels, but only Wrong prints the correct
            // word in that space, so the keyboard sits at the same height either way.
            float below = lineTop + 74f * scale;
            if (answered && !writeUp)
            {
                UiText.Label(new Rect(body.x, below, body.width, SlotHeight * scale),
                    _text.Format("q.typed.was", question.TypedAnswer),
                    new GUIStyle(_body) { alignment = TextAnchor.MiddleCenter, fontSize = Mathf.RoundToInt(30 * scale) });
                below += 52f * scale;
            }
            else if (answered) below += 52f * scale;
            below += 16f * scale;
            float keySize = 52f * scale;
            var keynames = Scaled(_keyText, scale);
            for (int row = 0; row < keys.Length; row++)
            {
                string slots = keys[row];
                float[] widths = new float[slots.Length];
                float rowWidth = 0f;
                for (int i = 0; i < slots.Length; i++)
                {
                    // A space key is four keys wide, and backspace and newline are two; each key
                    // also adds a 6-pixel gap, so "ASD" plus backspace at 52 pixels spans 3*52 +
                    // 104 + 4*6 = 284.
                    widths[i] = slots[i] == ' ' ? keySize * 4 : slots[i] == '\b' || slots[i] == '\n' ? keySize * 2 : keySize;
                    rowWidth += widths[i] + 6f;
                }
                float left = body.center.x - rowWidth / 2f;
                for (int i = 0; i < slots.Length; i++)
                {
                    var cell1 = new Rect(left, below + row * SlotHeight * scale, widths[i], 40f * scale);
                    // The cursor row and column are clamped to the last key, so an out-of-range
                    // cursor still lights a real key; nothing is lit once answered.
                    bool stood = !answered && row == Mathf.Min(game.KeyRow, keys.Length - 1) && i == Mathf.Min(game.KeyColumn, slots.Length - 1);
                    Panel(cell1, stood ? Sun : Cell, stood);
                    UiText.Label(cell1, KeyLabel(slots[i]), keynames);
                    // A tap sends the key's character as text, including the space, backspace and
                    // newline characters.
                    Tap(cell1, new TapAction { Text = slots[i].ToString() });
                    left += widths[i] + 6f;
                }
            }
            // Only the answer line's height is returned as optionsHeight, although the keyboard is
            // drawn below it.
            return lineHeight;
        }

        // A phone's typing card shrinks every glyph with it.
        private static GUIStyle Scaled(GUIStyle style, float scale) => scale >= 1 ? style : new GUIStyle(style) { fontSize = Mathf.Max(14, Mathf.RoundToInt(style.fontSize * scale)) };

        // What the key's painted with.
        private string KeyLabel(char key) => key == ' ' ? _text.Get("q.typed.space") : key == '\b' ? "⌫" : key == '\n' ? _text.Get("q.typed.send") : key.ToString();


        /// <summary>
        /// BeltPosition counts slots, and each slot is 256 pixels; options repeat around the belt
        /// by slot modulo count, so with three options slot 4 shows option 1.
        /// </summary>
        private float DrawBelt(Rect body, ChoiceGame game, Question question, bool answered)
        {
            var belt = new Rect(body.x + 10f, body.yMax - 110f, body.width - 20f, 110f);
            int count = question.OptionCount;
            float position = (float)game.BeltPosition;
            float cell = 256f;
            DrawBeltBody(belt, position * cell);
            int selectedIndex = Mathf.RoundToInt(position);   // positions snap to whole slots
            float cardWidth = belt.width / 2f;
            // The window is 250 pixels wide, centred on the middle of the belt, where the front
            // card sits.
            var window = new Rect(belt.x + cardWidth - 115f - 10, belt.y + 4f, 115f + 10f + 10f + 115f, 96f);
            if (_choiceDressed) window = new Rect(window.x, belt.y - 38f, window.width, 134f);   // The shared card rises above Its shelf.
            DrawWindowPosts(window);
            var windowTint = answered ? game.Current == ChoiceGame.Step.Right ? Done : Wrong : Sun;
            Bar(new Rect(window.x, window.y, 5f, window.height), windowTint);
            Bar(new Rect(window.xMax - 5f, window.y, 5f, window.height), windowTint);
            // Inside the group, coordinates are relative to the belt and drawing is clipped to it;
            // the EndGroup must pair with this call, and the belt tap below is placed after it in
            // outer coordinates.
            GUI.BeginGroup(belt);
            float dashStep = 64f;
            // C#'s remainder keeps the dividend's sign, so for a positive position the first dash
            // starts at or left of zero; position 1.1 gives -281.6 % 64 = -25.6.
            float dash = -(position * cell) % dashStep;
            while (dash < belt.width && !_choiceDressed)
            {
                Bar(new Rect(dash, 100f, 4f, 8f), new Color(1, 1, 1, 0.18f));
                dash += dashStep;
            }
            // Only the four slots on each side of the current one are drawn, and negative slots
            // are skipped, so the belt is empty to the left of slot 0.
            for (int slot = Mathf.FloorToInt(position) - 4; slot <= Mathf.FloorToInt(position) + 4; slot++)
            {
                if (slot < 0) continue;
                int option = slot % count;
                float cardLeft = cardWidth + (slot - position) * cell - 115f;   // front slot under The window's middle
                var card = new Rect(cardLeft, 14f, 230f, 76f);
                bool chosen = slot == selectedIndex && game.Current == ChoiceGame.Step.Asking;
                // Once answered, only the card under the window and any card showing the right
                // answer get result colours; the rest stay neutral.
                var tint = OptionColor(option, game, question, chosen, answered && (slot == selectedIndex || option == question.Answer));
                if (question.OptionPictures != null)
                {
                    Panel(new Rect(card.x - 4f, card.y - 4f, card.width + 8f, card.height + 8f), tint, true);
                    Panel(card, Ink, false);
                    DrawPicture(new Rect(card.x + 8f, card.y + 4f, card.width - 16f, card.height - 8f), question.OptionPictures[option]);
                }
                else
                {
                    string label = ResolveOption(question.Options[option]);
                    var style = chosen || tint == Done || tint == Wrong ? _choiceSelected : _choice;
                    if (!BeltParcel(card, label, tint))
                        Pill(card, null, label, FitStyle(style, label, new Rect(0, 0, card.width - 30f, card.height)), tint, true, null);
                }
            }
            GUI.EndGroup();
            Tap(belt, new TapAction { Use = true });   // Tap the belt, fire it.
            // The top and bottom window bars are drawn after the cards, so they frame the cards
            // rather than sit beneath them.
            Bar(new Rect(window.x, window.y, window.width, 5f), windowTint);
            Bar(new Rect(window.x, window.yMax - 5f, window.width, 5f), windowTint);
            if (!answered)
            {
                string hint = KeyText("input.use");
                float width = _chip.CalcSize(new GUIContent(hint)).x + 24f;
                var plaque = new Rect(window.center.x - width / 2f, window.y - 40f, width, 34f);
                Panel(plaque, Chip, false);
                UiText.Label(plaque, hint, _chip);
            }
            // The belt reports 110 pixels plus room for the rising card when dressed, or for the
            // hint plaque otherwise.
            return 110f + (_choiceDressed ? 88f : SlotHeight);
        }

        private void DrawBins(Rect body, Rect prompt, ChoiceGame game, Question question, bool answered, bool falls)
        {
            int count = question.OptionCount;
            // Crates are at most 280 wide, or an even share of the width less a 24-pixel gap, and
            // are centred as a row 120 pixels above the bottom.
            float crateWidth = Mathf.Min(280f, (body.width - 40f) / count - 24f);
            float left = body.center.x - (count * crateWidth + (count - 1) * 24f) / 2f;
            float top = body.yMax - 120f;
            bool said = _input != null && _input.UsesKeyboardMouse && !TouchControls.Live;
            for (int i = 0; i < count; i++)
            {
                var crate = new Rect(left + i * (crateWidth + 24f), top, crateWidth, 120f);
                // The picked crate is highlighted only before answering; afterwards OptionColor
                // shows the results.
                var tint = OptionColor(i, game, question, i == game.Selected && !answered, answered);
                var inner = DrawCrate(crate, tint, i);
                Tap(crate, new TapAction { Option = i + 1 });
                if (said) inner = NumberBeside(inner, i);
                if (question.OptionPictures != null)
                {
                    DrawPicture(new Rect(inner.x + 4f, inner.y + 4f, inner.width - 8f, inner.height - 8f), question.OptionPictures[i]);
                }
                else
                {
                    string label = ResolveOption(question.Options[i]);
                    var style = new GUIStyle(FitStyle(_cellText, label, new Rect(0, 0, inner.width - 8f, inner.height))) { normal = { textColor = CellInk } };
                    if (_choiceDressed) OutlinedLabel(new Rect(inner.x + 4f, inner.y, inner.width - 8f, inner.height), label, style.fontSize, Color.white);
                    else UiText.Label(new Rect(inner.x + 4f, inner.y, inner.width - 8f, inner.height), label, style);
                }
            }
            // The card drifts to follow the pick: centred while nothing is picked,
            // over the picked crate after one.
            var entrance = new Vector2(Mathf.Min(420f, body.width * 0.5f), falls ? 150f : 190f);
            // With nothing picked, the card aims at the centre; otherwise it aims at the middle of
            // the picked crate.
            float targetX = game.Selected < 0 ? body.center.x : left + game.Selected * (crateWidth + 24f) + crateWidth / 2f;
            // _binX snaps to the target on its first use (NaN) and whenever the game is neither
            // asking nor answered, so a new question does not glide in from the last pick.
            if (float.IsNaN(_binX) || game.Current != ChoiceGame.Step.Asking && !answered) _binX = targetX;
            // Frame-rate independent easing on unscaled time: each frame closes 1 - e^(-14 dt) of
            // the gap, about 21% at 60 frames per second, and it keeps moving when the time scale
            // is changed.
            _binX = Mathf.Lerp(_binX, targetX, 1f - Mathf.Exp(-14f * Time.unscaledDeltaTime));
            float floatY = prompt.yMax + 30f;
            float fallY = top - entrance.y * CardPopSeconds;
            // Fall runs the card from just under the prompt down toward the crates; once answered,
            // the card is pinned at the lower end.
            float y = answered ? fallY : Mathf.Lerp(floatY, fallY, (float)game.Fall);
            var card = new Rect(_binX - entrance.x / 2f, y, entrance.x, entrance.y);
            FallingCard(card, answered ? game.Current == ChoiceGame.Step.Right ? Done : Wrong : Sun);
            var paper = new Rect(card.x + 14f, card.y + 10f, card.width - 28f, card.height - 20f);
            if (falls)
            {
                string label = Resolve(question.PromptKey, question.PromptArgs);
                var style = new GUIStyle(FitStyle(new GUIStyle(_body) { fontSize = 30, wordWrap = true, alignment = TextAnchor.MiddleCenter }, label, paper)) { normal = { textColor = CellInk } };
                UiText.Label(paper, label, style);
            }
            else DrawPicture(paper, question.Picture);
        }


        /// <summary>
        /// The answer line is built as in DrawTyping, but extra typed characters are not appended,
        /// and no scaling is applied.
        /// </summary>
        private float DrawTiles(Rect body, ChoiceGame game, Question question, bool answered)
        {
            string answer = question.TypedAnswer.ToUpperInvariant();
            string typed = game.Typed.ToUpperInvariant();
            var line = new System.Collections.Generic.List<(char key, bool box)>();
            int typedAt = 0;
            foreach (char key in answer)
            {
                if (!Typing.IsBox(key))
                {
                    if (typedAt < typed.Length && typed[typedAt] == key) typedAt++;
                    line.Add((key, false));
                }
                else line.Add((typedAt < typed.Length ? typed[typedAt++] : ' ', true));
            }
            // The fixed budget is the line, the result text when answered, a gap and the tile row;
            // that is 180 pixels unanswered and 232 answered.
            float lineHeight = 74f + (answered ? 52f : 0f) + 24f + 70f + 12f;
            float lineTop = body.yMax - lineHeight;
            float boxSize = Mathf.Min(56f, (body.width - 40f) / Mathf.Max(1, line.Count) - 6f);
            float startX = body.center.x - line.Count * (boxSize + 6f) / 2f;
            var tint = answered ? game.Current == ChoiceGame.Step.Right ? Done : Wrong : Sun;
            for (int i = 0; i < line.Count; i++)
            {
                var box = new Rect(startX + i * (boxSize + 6f), lineTop, boxSize, 64f);
                if (line[i].box) Panel(box, new Color(tint.r, tint.g, tint.b, 0.9f), true);
                UiText.Label(box, line[i].key.ToString(), line[i].box ? _cellText : _bigText);
            }
            float below = lineTop + 74f;
            if (answered)
            {
                if (game.Current != ChoiceGame.Step.Right) UiText.Label(new Rect(body.x, below, body.width, SlotHeight), _text.Format("q.typed.was", question.TypedAnswer),
                    new GUIStyle(_body) { alignment = TextAnchor.MiddleCenter, fontSize = 30 });
                below += 52f;
            }
            below += 24f;
            var tiles = game.Tiles;
            // Tiles are evenly pitched across the track; the size is capped at 70, or an even
            // share of the width less 10.
            float tileSize = Mathf.Min(70f, (body.width - 40f) / Mathf.Max(1, tiles.Count) - 10f);
            var track = new Rect(body.x + 20f, below, body.width - 40f, tileSize);
            float tilePitch = track.width / Mathf.Max(1, tiles.Count);
            float tileScroll = (float)(game.TileTravel % 1.0) * track.width;   // wrapped to one lap, so a swipe never runs out of word
            Bar(new Rect(track.x, track.yMax + 6f, track.width, 4f), RailDark);
            for (int dash = 0; dash * 36f < track.width; dash++)
                Bar(new Rect(track.x + Mathf.Repeat(dash * 36f - tileScroll, track.width - 6f), track.yMax + 4f, 6f, 8f), Rail);
            // Every tile goes around and comes back in again: what the track cuts off this lap waits off the other edge until the loop brings it back.
            var prior = GUI.color;
            for (int i = 0; i < tiles.Count; i++)
            {
                // Each tile's place wraps around the track; five tiles on 500 pixels put tile 0 at
                // 50, and a scroll of 80 moves it to Repeat(-30, 500) = 470.
                float atScreen = Mathf.Repeat((i + 0.5f) * tilePitch - tileScroll, track.width);
                float reach = Mathf.Clamp01(Mathf.Min(atScreen, track.width - atScreen) / (tileSize * 0.5f));   // fades out near both edges equally.
                // reach is distance to the nearer edge over half a tile; at 470 with 70-pixel
                // tiles it is 30 / 35, about 0.86. Near-invisible tiles are skipped.
                if (reach <= 0.02f) continue;
                var tile = new Rect(track.x + atScreen - tileSize / 2f, below, tileSize, tileSize);
                // Used tiles leave a faint empty slot in place of the wood tile and get no letter
                // or tap.
                bool used = game.TileUsed[i], highlit = !answered && i == game.TileSelected;
                GUI.color = new Color(prior.r, prior.g, prior.b, prior.a * reach);
                if (used) Panel(tile, new Color(1, 1, 1, 0.06f), false);
                else DrawWoodTile(tile, highlit);
                // Tiles are tappable only when more than half visible, with a hit area padded by 5
                // pixels at the sides and 6 at the top and bottom.
                if (!used && reach > 0.5f) Tap(new Rect(tile.x - 5f, tile.y - 6f, tile.width + 10f, tile.height + 12f), new TapAction { Option = i + 1 });
                if (!used)
                {
                    var ink = new GUIStyle(_cellText);
                    ink.normal.textColor = CellInk;
                    UiText.Label(tile, tiles[i].ToUpperInvariant(), ink);
                }
            }
            // GUI.color is restored once after the loop, because each tile overwrote it with its
            // own fade.
            GUI.color = prior;
            return lineHeight;
        }

        private Color OptionColor(int i, ChoiceGame game, Question question, bool selected, bool answered)
        {
            // When answered, the right option shows Done unless WaitIsRight holds; the chosen
            // option shows Done only under the same condition and Wrong otherwise. With
            // WaitIsRight, no option shows Done. Unanswered options are Sun when selected and Cell
            // otherwise.
            if (answered && i == question.Answer && !question.WaitIsRight) return Done;
            if (answered && i == game.Chosen) return i == question.Answer && !question.WaitIsRight ? Done : Wrong;
            return selected ? Sun : Cell;
        }

        private void OptionTile(Rect tile, int i, Picture picture, ChoiceGame game, Question question, bool asking, bool answered)
        {
            bool chosen = i == game.Selected && asking && !TouchControls.Live;
            Color tint = OptionColor(i, game, question, chosen, answered);
            // The tint draws as a 6-pixel frame around an Ink panel holding the picture.
            Panel(new Rect(tile.x - 6f, tile.y - 6f, tile.width + 12f, tile.height + 12f), tint, true);
            Panel(tile, Ink, false);
            DrawPicture(new Rect(tile.x + 10f, tile.y + 10f, tile.width - 20f, tile.height - 20f), picture);
            Tap(tile, new TapAction { Option = i + 1 });   // declares the option it covers
            if (OptionNumbers)
            {
                // The number chip sits above the tile, clear of the 6-pixel frame by another 6
                // pixels.
                var chip = new Rect(tile.center.x - OptionChipSize / 2f, tile.y - 6f - 6f - OptionChipSize, OptionChipSize, OptionChipSize);
                Panel(chip, Chip, false);
                UiText.Label(chip, (i + 1).ToString(), _chip);
            }
        }

        // These tiles answer to a number on the keyboard; a touch screen's people point instead.
        private bool OptionNumbers => _input != null && _input.UsesKeyboardMouse && !TouchControls.Live;

        // An option's own box, given over to its number: number on the left, words on the right.
        private Rect NumberBeside(Rect box, int i)
        {
            // The chip is square, at most OptionChipSize and 4 pixels shorter than the box; the
            // returned rect is what is left to its right, kept at least 10 wide.
            float side = Mathf.Min(OptionChipSize, box.height - 4f);
            var chip = new Rect(box.x, box.center.y - side / 2f, side, side);
            Panel(chip, Chip, false);
            UiText.Label(chip, (i + 1).ToString(), _chip);
            float gap = side + 6f;
            return new Rect(box.x + gap, box.y, Mathf.Max(10f, box.width - gap), box.height);
        }

        // A write-up's other "why": the grammar behind whatever rule this item drilled.
        private float DrawWhy(Rect body, float top, ChoiceGame game, Question question)
        {
            // The explanation shows only during the Wrong step; otherwise it takes no room.
            if (game.Current != ChoiceGame.Step.Wrong) return 0f;
            // The returned height lets the caller push the drama area down by the card's room.
            return WhyCard(body, top, question.WhyKey, question.WhyArgs, false, true);
        }

        // The room a mini-game's mistake explanation takes inside its card.
        private float MistakeWhyRoom(Rect card, IExplainsMistake game)
        {
            // Returns zero for a null game or an empty key; otherwise it sizes the same card that
            // DrawMistakeWhy draws, passing false where DrawMistakeWhy passes true.
            if (game == null || string.IsNullOrEmpty(game.WhyKey)) return 0f;
            var bubble = new Rect(card.x + 40f, card.y + 60f, card.width - 80f, card.height - 160f);   // the prompt's own card, not the whole screen
            return WhyCard(bubble, card.yMax - 96f, game.WhyKey, game.WhyArgs, true, false);
        }

        private void DrawMistakeWhy(Rect card, IExplainsMistake game)
        {
            // With no key, nothing is drawn.
            if (string.IsNullOrEmpty(game.WhyKey)) return;
            var bubble = new Rect(card.x + 40f, card.y + 60f, card.width - 80f, card.height - 160f);   // the prompt's own card, not the whole screen
            WhyCard(bubble, card.yMax - 96f, game.WhyKey, game.WhyArgs, true, true);
        }
    }
}
