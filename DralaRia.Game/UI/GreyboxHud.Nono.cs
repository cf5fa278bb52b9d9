/*
 * Draws three pieces of the HUD with Unity's immediate-mode GUI, so every method here runs again
 * on each GUI event. These are an on-screen keyboard for typing a name, a nonogram puzzle view,
 * and a question panel with lettered answer choices. The nonogram has a sprite-based view that
 * falls back to a flat-colour view when its art is missing. Both views read the same game state
 * and register the same tap targets. Shared fields carry state between frames: styles built lazily
 * on first use, step and paint timestamps that drive animations, and "heard" counters that make
 * each sound play once per change. Taps are recorded through Tap with a TapAction, carrying Text
 * for keyboard keys, index + 1 for grid cells, and 100 for the paint/note switch.
 */
using System;
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Game.Controls;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>
        /// Lays out the ask line, a text bubble with the typed name, and one centred row of keys
        /// per entry in Typing.Rows, stacked keyRow pixels apart. The keys under
        /// form.Row/form.Column are highlighted.
        /// </summary>
        private void DrawNameField(Rect rect, Rect body, NameForm form, float keyRow,
            float askHeight)
        {
            FormLabel(new Rect(body.x, body.y, body.width, askHeight),
                _text.Get("naming.ask"), _formText);
            // The bubble is 60% of the body width, centred, starting 12 px under the ask line.
            Rect bubble = new Rect(body.x + body.width * 0.2f, body.y + askHeight + 12f,
                body.width * 0.6f, 62f);
            Panel(bubble, new Color(1f, 1f, 1f, 0.08f), false);
            // The caret blinks on unscaled time, so it keeps blinking when the time scale is zero.
            // It shows "|" for the first 0.55 s of every second and a space for the rest.
            FormLabel(new Rect(bubble.x + 18f, bubble.y + 8f, bubble.width - 36f,
                bubble.height - 16f),
                form.Typed + (Mathf.Repeat(Time.unscaledTime, 1f) < 0.55f ? "|" : " "),
                _formText);
            float keysTop = bubble.yMax + 20f;
            // Keys start at 96 px in portrait and 54 px in landscape. In portrait they are shrunk
            // below so the widest row fits the screen.
            float key = _upright ? 96f : 54f;
            if (_upright)
                foreach (string keyRowText in MiniGames.Questions.Typing.Rows)
                {
                    // A row's width is counted in key units: a space is 4, backspace and enter are
                    // 2.2, and any other key is 1. Each key also takes a 6 px gap, and 40 px of
                    // margin is kept. For example, 9 letters plus one backspace in a 1080 px rect
                    // gives (1080 - 40 - 60) / 11.2 = 87.5, so key becomes 87.5 px.
                    float units = 0f;
                    foreach (char keyText in keyRowText)
                        units += keyText == ' ' ? 4f
                            : keyText == '\b' || keyText == '\n' ? 2.2f
                            : 1f;
                    key = Mathf.Min(key, (rect.width - 40f - 6f * keyRowText.Length) / units);
                }
            // Sets the font size on both the normal and the highlighted key style.
            _formKey.fontSize = _formKeyLit.fontSize = _upright ? 32 : 24;
            for (int row = 0; row < MiniGames.Questions.Typing.Rows.Length; row++)
            {
                string keyRowText = MiniGames.Questions.Typing.Rows[row];
                float[] widths = new float[keyRowText.Length];
                string[] labels = new string[keyRowText.Length];
                float rowWidth = 0f;
                for (int column = 0; column < keyRowText.Length; column++)
                {
                    // Backspace and enter are at least 2.2 keys wide, or their measured label
                    // width plus 30 px if that is larger. This lets a long translated label widen
                    // the key beyond the units counted above.
                    labels[column] = NameKeyLabel(keyRowText[column]);
                    widths[column] = keyRowText[column] == ' ' ? key * 4f
                        : keyRowText[column] == '\b' || keyRowText[column] == '\n'
                            ? Mathf.Max(key * 2.2f,
                                _formKey.CalcSize(new GUIContent(labels[column])).x + 30f)
                            : key;
                    // rowWidth adds a 6 px gap after every key, the last one included.
                    rowWidth += widths[column] + 6f;
                }
                float left = rect.center.x - rowWidth / 2f;
                for (int column = 0; column < keyRowText.Length; column++)
                {
                    Rect chip = new Rect(left, keysTop + row * keyRow, widths[column],
                        keyRow - 6f);
                    bool cursor = form.Row == row && form.Column == column;
                    // The enter key gets a Done-coloured fill. The key under the cursor is drawn
                    // in Sun with a border, whatever its kind.
                    Color fill = keyRowText[column] == '\n' ? new Color(Done.r, Done.g, Done.b, 0.35f)
                        : new Color(1f, 1f, 1f, 0.12f);
                    Panel(chip, cursor ? Sun : fill, cursor);
                    FormLabel(chip, labels[column], cursor ? _formKeyLit : _formKey);
                    // The tap sends the raw character, so backspace and enter arrive as '\b' and
                    // '\n' rather than as their labels.
                    Tap(chip, new TapAction { Text = keyRowText[column].ToString() });
                    left += widths[column] + 6f;
                }
            }
        }

        /// <summary>
        /// Gives space and enter translated labels, shows backspace as an erase glyph, and shows
        /// every other key as its own character.
        /// </summary>
        private string NameKeyLabel(char key)
        {
            if (key == ' ') return _text.Get("q.typed.space");
            if (key == '\b') return "⌫";
            if (key == '\n') return _text.Get("q.typed.send");
            return key.ToString();
        }

        /// <summary>
        /// Flat-colour nonogram view used when the art set is incomplete. It draws, in order:
        /// status and progress, the ask panel, the mistake count, the optional timer bar, clue
        /// numbers, the cell grid, and, while solving, the paint/note switch.
        /// </summary>
        private void DrawNonoPlain(Rect body, MiniGames.Nono.NonoGame game, ActivityController activity)
        {
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps,
                game.PassCorrect);
            // The Waiting and Done steps, and a puzzle with no size, draw no grid, which also
            // avoids dividing by size further down.
            if (game.Current == MiniGames.Nono.NonoGame.Step.Waiting
                || game.Current == MiniGames.Nono.NonoGame.Step.Done
                || game.Size == 0)
                return;
            // _catchAsk is shared with DrawAskAndLetters and _nonoNumber with DrawNono. Whichever
            // method runs first builds the style from _resultTitle.
            if (_catchAsk == null)
                _catchAsk = new GUIStyle(_resultTitle)
                    { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            if (_nonoNumber == null)
                _nonoNumber = new GUIStyle(_resultTitle)
                    { fontSize = 40, alignment = TextAnchor.MiddleCenter };
            bool paint = game.Current == MiniGames.Nono.NonoGame.Step.Solving;
            float y = body.y + 70f;
            string ask = _text.Get("nono.ask");
            Rect askRect = new Rect(body.x + 30f, y, body.width - 60f, _upright ? 110f : 76f);
            Panel(new Rect(askRect.x - 5f, askRect.y - 5f, askRect.width + 10f,
                askRect.height + 10f), Sun, true);
            Panel(askRect, Ink, false);
            Rect askText = new Rect(askRect.x + 16f, askRect.y + 4f, askRect.width - 32f,
                askRect.height - 8f);
            // FitStyle is given the text and its rect, so the ask gets a style sized to that rect.
            UiText.Label(askText, ask, FitStyle(_catchAsk, ask, askText));
            y = askRect.yMax + 8f;
            string strikes = _text.Format("nono.count", game.Mistakes.ToString(),
                game.MistakeLimit.ToString());
            Rect strikesRect = new Rect(body.x + 30f, y, body.width - 60f, PictureNameHeight);
            UiText.Label(strikesRect, strikes, FitStyle(
                new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 24 },
                strikes, strikesRect));
            y = strikesRect.yMax + 6f;
            // The timer bar is only drawn when a limit is set, which also keeps TimeLimit out of
            // the divisor when it is zero. The fill is never narrower than 12 px while time
            // remains, and it turns Wrong below 30%. For example, 9 s left of 30 gives 0.3 and
            // stays Sun, while 8 s gives 0.27 and turns red.
            if (game.TimeLimit > 0d)
            {
                float left = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new Rect(body.x + 80f, y, body.width - BottomLeftBlock, 12f),
                    new Color(1f, 1f, 1f, 0.12f), false);
                if (left > 0f)
                    Panel(new Rect(body.x + 80f, y,
                        Mathf.Max(12f, (body.width - BottomLeftBlock) * left), 12f),
                        left < 0.3f ? Wrong : Sun, false);
                y += 20f;
            }
            int size = game.Size;
            // Finds the longest clue list over all 2 * size lines, where the first size indices
            // pass false to Clues and the rest pass true. The value starts at 1, so a lineless
            // picture still reserves room for one number.
            int maxClues = 1;
            for (int index = 0; index < 2 * size; index++)
                maxClues = Mathf.Max(maxClues,
                    MiniGames.Nono.NonoGame.Clues(size, game.Picture, index % size, index >= size).Count);
            // Depth of the clue strip in grid units: 0.62 per number plus 0.1, never below 1.3.
            // Three numbers give 3 * 0.62 + 0.1 = 1.96.
            float clueWindow = Mathf.Max(1.3f, maxClues * 0.62f + 0.1f);
            float bottomBlock = _upright ? 104f : 64f;
            // gridSpace is the side of the square holding clues plus grid. It is limited by the
            // width and by the height left above the bottom block, but never drops below 220 px.
            float gridSpace = Mathf.Max(220f,
                Mathf.Min(body.width - 40f, body.yMax - y - bottomBlock - 20f));
            // Splits gridSpace into size cells plus the clue window. For example, gridSpace 600,
            // size 10 and clueWindow 1.96 give unit ≈ 50.2, a grid about 502 px wide, and a clue
            // strip about 98 px deep.
            float unit = gridSpace / (size + clueWindow);
            // The grid is pushed right and down by the clue window, so clues sit above and to its
            // left and the whole block stays centred.
            Rect grid = new Rect(body.center.x - gridSpace / 2f + clueWindow * unit,
                y + clueWindow * unit, size * unit, size * unit);
            Panel(new Rect(grid.x - 6f, grid.y - 6f, grid.width + 12f, grid.height + 12f),
                paint ? Ink : game.Current == MiniGames.Nono.NonoGame.Step.Right ? Done : Wrong, true);
            float clueUnit = unit * 0.62f;
            for (int index = 0; index < 2 * size; index++)
            {
                // Lines with row true stack their numbers above the grid at column x = line. Lines
                // with row false stack theirs to the left at row y = line.
                bool row = index >= size;
                int line = index % size;
                List<int> runs = MiniGames.Nono.NonoGame.Clues(size, game.Picture, line, row);
                bool solved = game.LineDone(line, row);
                for (int number = 0; number < runs.Count; number++)
                {
                    // Slots count outward from the grid, so the last run sits next to the grid.
                    // Runs [3, 1] put 1 in slot 0 beside the grid and 3 in slot 1 further out.
                    int slot = runs.Count - 1 - number;
                    Rect clue = row
                        ? new Rect(grid.x + line * unit, grid.y - 8f - (slot + 1) * clueUnit,
                            unit, clueUnit)
                        : new Rect(grid.x - 8f - (slot + 1) * clueUnit, grid.y + line * unit,
                            clueUnit, unit);
                    // Every clue is sized by fitting "8" in one clue cell, so all numbers share
                    // one font size. Overflow clipping keeps two-digit clues from being cut.
                    GUIStyle style = new GUIStyle(FitStyle(_nonoNumber, "8",
                        new Rect(0f, 0f, clueUnit - 2f, unit - 2f)))
                        { clipping = TextClipping.Overflow };
                    // Numbers of lines that LineDone reports as finished are dimmed to 35% alpha.
                    style.normal.textColor = solved ? new Color(1f, 1f, 1f, 0.35f) : Color.white;
                    UiText.Label(clue, runs[number].ToString(), style);
                }
            }
            // Cells are stored row-major: column = index % size, row = index / size.
            for (int index = 0; index < game.Picture.Length; index++)
            {
                Rect cell = new Rect(grid.x + (index % size) * unit + 2f,
                    grid.y + (index / size) * unit + 2f, unit - 4f, unit - 4f);
                bool missed = index == game.LastMistake;
                // Painted cells win. After solving ends, unpainted picture cells are shown at 45%
                // to reveal the answer. Otherwise the cell is blank, empty-marked or noted.
                if (game.Painted[index])
                    Panel(cell, NonoPaint, false);
                else if (!paint && game.Picture[index])
                    Panel(cell, new Color(NonoPaint.r, NonoPaint.g, NonoPaint.b, 0.45f), false);
                else
                {
                    // The last mistaken cell is filled with Wrong and its cross turns white.
                    Panel(cell, missed ? Wrong
                        : game.Empty[index] ? new Color(0.78f, 0.76f, 0.7f) : NonoPaper, false);
                    // Empty and Note cells both show "×": red for a note and grey for an empty
                    // mark, with Note colour taking precedence when both flags are set.
                    if (game.Empty[index] || game.Note[index])
                    {
                        GUIStyle pin = new GUIStyle(FitStyle(_nonoNumber, "8",
                            new Rect(cell.x + 4f, cell.y + 2f, cell.width - 8f, cell.height - 4f)));
                        pin.normal.textColor = missed ? Color.white
                            : game.Note[index] ? new Color(0.75f, 0.2f, 0.2f)
                            : new Color(0.45f, 0.45f, 0.45f);
                        UiText.Label(cell, "×", pin);
                    }
                    // Only unmarked, unpainted cells accept taps, and only while solving. The
                    // option sent is the cell index + 1.
                    if (paint && !game.Empty[index])
                        Tap(cell, new TapAction { Option = index + 1 });
                }
                // The keyboard cursor outline is four 4 px bars around the cell. It is hidden
                // whenever touch controls are live.
                if (paint && !TouchControls.Live && index == game.Cursor)
                {
                    Bar(new Rect(cell.x - 2f, cell.y - 2f, cell.width + 4f, 4f), Sun);
                    Bar(new Rect(cell.x - 2f, cell.yMax - 2f, cell.width + 4f, 4f), Sun);
                    Bar(new Rect(cell.x - 2f, cell.y - 2f, 4f, cell.height + 4f), Sun);
                    Bar(new Rect(cell.xMax - 2f, cell.y - 2f, 4f, cell.height + 4f), Sun);
                }
            }
            // The paint/note switch exists only while solving.
            if (!paint)
                return;
            // The switch takes the full grid width in portrait and at most 440 px in landscape,
            // sitting 14 px under the grid.
            Rect mode = new Rect(body.center.x - (_upright ? gridSpace : Mathf.Min(gridSpace, 440f)) / 2f,
                grid.yMax + 14f, _upright ? gridSpace : Mathf.Min(gridSpace, 440f), bottomBlock - 8f);
            Panel(new Rect(mode.x - 4f, mode.y - 4f, mode.width + 8f, mode.height + 8f),
                game.NoteMode ? Wrong : NonoPaint, true);
            Panel(mode, Ink, false);
            string words = _text.Get(game.NoteMode ? "nono.mode.note" : "nono.mode.paint");
            Rect wordsRect = new Rect(mode.x + 10f, mode.y + 2f, mode.width - 20f, mode.height - 4f);
            UiText.Label(wordsRect, words, FitStyle(
                new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter,
                    fontSize = _upright ? 32 : 26, wordWrap = _upright },
                words, wordsRect));
            Tap(mode, new TapAction { Option = 100 });
        }
        /// <summary>
        /// Sprite version of the nonogram view, with animations and sounds. It follows the same
        /// layout maths as DrawNonoPlain, and its shared fields keep timestamps and counters
        /// between frames.
        /// </summary>
        private void DrawNono(Rect body, MiniGames.Nono.NonoGame game, ActivityController activity)
        {
            // MiniBackdrop runs only if both cell sprites exist. If either sprite is missing or
            // the backdrop call returns false, the flat view draws instead.
            if (MiniArt.Get(NonoArt, "cell_empty") == null
                || MiniArt.Get(NonoArt, "cell_filled") == null
                || !MiniBackdrop(body, NonoArt, "background"))
            {
                DrawNonoPlain(body, game, activity);
                return;
            }
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps,
                game.PassCorrect);
            if (game.Current == MiniGames.Nono.NonoGame.Step.Waiting
                || game.Current == MiniGames.Nono.NonoGame.Step.Done
                || game.Size == 0)
                return;
            if (_nonoNumber == null)
                _nonoNumber = new GUIStyle(_resultTitle)
                    { fontSize = 40, alignment = TextAnchor.MiddleCenter };
            // _nonoStepAt records when the step last changed. The check wobble, star burst and
            // confetti time themselves from it.
            float now = Time.unscaledTime;
            if (game.Current != _nonoStep)
            {
                _nonoStep = game.Current;
                _nonoStepAt = now;
            }
            bool paint = game.Current == MiniGames.Nono.NonoGame.Step.Solving;
            bool check = game.Current == MiniGames.Nono.NonoGame.Step.Right;
            // A rise in the painted count marks a new stamp, and the cursor position is taken as
            // the painted cell. A negative baseline or a falling count only resets the baseline,
            // with no animation.
            int marksDone = 0;
            for (int i = 0; i < game.Painted.Length; i++)
                if (game.Painted[i]) marksDone++;
            if (_nonoPaintedSeen < 0 || marksDone < _nonoPaintedSeen)
                _nonoPaintedSeen = marksDone;
            if (marksDone > _nonoPaintedSeen)
            {
                _nonoPaintedAt = now;
                _nonoLastPainted = game.Cursor;
            }
            _nonoPaintedSeen = marksDone;
            // IMGUI calls this method for several event types per frame, so sounds are limited to
            // Repaint to play at most once per frame.
            if (Event.current.type == EventType.Repaint)
            {
                int marks = 0;
                for (int i = 0; i < game.Picture.Length; i++)
                    if (game.Empty[i] || game.Note[i])
                        marks++;
                int linesDone = 0;
                for (int line = 0; line < game.Size; line++)
                {
                    if (game.LineDone(line, false))
                        linesDone++;
                    if (game.LineDone(line, true))
                        linesDone++;
                }
                // A negative _nonoMarksHeard means nothing has been heard yet, so the first frame
                // only records the counts and stays silent. The counters are still updated outside
                // Solving, so leaving and returning doesn't replay sounds.
                if (game.Current == MiniGames.Nono.NonoGame.Step.Solving && _nonoMarksHeard >= 0)
                {
                    // A new paint plays the stamp with a random third argument from 0.95 to 1.10.
                    // A new mark only swishes when nothing was painted in the same frame.
                    if (marksDone > _nonoPaintHeard)
                        ArtSound.Play("fx.stamp", 0.5f, 0.95f + UnityEngine.Random.value * 0.15f, 0.06f);
                    else if (marks > _nonoMarksHeard)
                        ArtSound.Play("fx.swish", 0.35f, 1.4f, 0.06f);
                    if (game.Mistakes > _nonoMistakesHeard)
                    {
                        // _nonoMistakeAt starts the shake of the mistaken cell below.
                        _nonoMistakeAt = now;
                        ArtSound.Play("fx.thud", 0.6f, 1f, 0.06f);
                    }
                    if (linesDone > _nonoLinesHeard)
                        ArtSound.Play("fx.ding", 0.45f, 1.2f, 0.06f);
                    if (game.NoteMode != _nonoModeHeard)
                        ArtSound.Play("fx.pop", 0.5f, 1f, 0.06f);
                }
                _nonoMarksHeard = marks;
                _nonoPaintHeard = marksDone;
                _nonoMistakesHeard = game.Mistakes;
                _nonoLinesHeard = linesDone;
                _nonoModeHeard = game.NoteMode;
            }
            float y = body.y + 70f;
            // The ask sign is capped at 1000 px wide and centred.
            float panelWidth = Mathf.Min(1000f, body.width - 60f);
            Rect ask = new Rect(body.center.x - panelWidth / 2f, y, panelWidth,
                _upright ? 110f : 72f);
            WoodSign(ask, _text.Get("nono.ask"), 34);
            y = ask.yMax + 8f;
            string strikes = _text.Format("nono.count", game.Mistakes.ToString(),
                game.MistakeLimit.ToString());
            // The mistake count turns pink once any mistake has been made.
            OutlinedLabel(new Rect(body.x + 30f, y, body.width - 60f, PictureNameHeight), strikes,
                24, game.Mistakes > 0 ? new Color(1f, 0.82f, 0.78f) : Color.white);
            y += 40f;
            if (game.TimeLimit > 0d)
            {
                float left = (float)(game.TimeLeft / game.TimeLimit);
                Rect track = new Rect(ask.x + 60f, y, ask.width - 120f, 12f);
                Panel(new Rect(track.x - 3f, track.y - 3f, track.width + 6f, track.height + 6f),
                    new Color(0.2f, 0.12f, 0.08f, 0.6f), false);
                if (left > 0f)
                    Panel(new Rect(track.x, track.y, Mathf.Max(12f, track.width * left),
                        track.height), left < 0.3f ? Wrong : Sun, false);
                y += 20f;
            }
            int size = game.Size;
            int maxClues = 1;
            for (int index = 0; index < 2 * size; index++)
                maxClues = Mathf.Max(maxClues,
                    MiniGames.Nono.NonoGame.Clues(size, game.Picture, index % size, index >= size).Count);
            float clueWindow = Mathf.Max(1.3f, maxClues * 0.62f + 0.1f);
            float bottomBlock = _upright ? 110f : 76f;
            float gridSpace = Mathf.Max(220f,
                Mathf.Min(body.width - 40f, body.yMax - y - bottomBlock - 20f));
            float unit = gridSpace / (size + clueWindow);
            Rect grid = new Rect(body.center.x - gridSpace / 2f + clueWindow * unit,
                y + clueWindow * unit, size * unit, size * unit);
            // Dark strips behind the column clues (above the grid) and the row clues (left of it),
            // each one clue window deep.
            Rect stripCols = new Rect(grid.x - 4f, grid.y - clueWindow * unit + 2f,
                grid.width + 8f, clueWindow * unit - 6f);
            Rect stripRows = new Rect(grid.x - clueWindow * unit + 2f, grid.y - 4f,
                clueWindow * unit - 6f, grid.height + 8f);
            Panel(stripCols, new Color(0.15f, 0.1f, 0.2f, 0.72f), true);
            Panel(stripRows, new Color(0.15f, 0.1f, 0.2f, 0.72f), true);
            Rect frame = new Rect(grid.x - 9f, grid.y - 9f, grid.width + 18f, grid.height + 18f);
            // The outer halo appears only after solving: Done for Right, Wrong otherwise.
            if (!paint)
                Panel(new Rect(frame.x - 5f, frame.y - 5f, frame.width + 10f, frame.height + 10f),
                    check ? Done : Wrong, true);
            Panel(frame, SignWood, true);
            Panel(new Rect(frame.x + 4f, frame.y + 4f, frame.width - 8f, frame.height - 8f),
                new Color(0.35f, 0.22f, 0.12f), false);
            float clueUnit = unit * 0.62f;
            for (int index = 0; index < 2 * size; index++)
            {
                bool row = index >= size;
                int line = index % size;
                List<int> runs = MiniGames.Nono.NonoGame.Clues(size, game.Picture, line, row);
                bool solved = game.LineDone(line, row);
                for (int number = 0; number < runs.Count; number++)
                {
                    int slot = runs.Count - 1 - number;
                    Rect clue = row
                        ? new Rect(grid.x + line * unit, grid.y - 8f - (slot + 1) * clueUnit,
                            unit, clueUnit)
                        : new Rect(grid.x - 8f - (slot + 1) * clueUnit, grid.y + line * unit,
                            clueUnit, unit);
                    GUIStyle style = new GUIStyle(FitStyle(_nonoNumber, "8",
                        new Rect(0f, 0f, clueUnit - 2f, unit - 2f)))
                        { clipping = TextClipping.Overflow };
                    // Finished lines are tinted a faint green instead of dimmed.
                    style.normal.textColor = solved ? new Color(0.7f, 1f, 0.7f, 0.45f) : Color.white;
                    UiText.Label(clue, runs[number].ToString(), style);
                }
            }
            Texture2D parchment = MiniArt.Get(NonoArt, "cell_empty");
            Texture2D filled = MiniArt.Get(NonoArt, "cell_filled");
            // Marked cells use the cross sprite if it exists, or otherwise the plain parchment.
            Texture2D mark = MiniArt.Get(NonoArt, "cell_cross") ?? parchment;
            float sinceStamp = now - _nonoPaintedAt;
            for (int index = 0; index < game.Picture.Length; index++)
            {
                Rect cell = new Rect(grid.x + (index % size) * unit + 1f,
                    grid.y + (index / size) * unit + 1f, unit - 2f, unit - 2f);
                bool missed = index == game.LastMistake;
                // The last mistaken cell is shifted sideways by Shake, driven by the time since
                // the mistake.
                if (missed)
                    cell.x += Shake(now - _nonoMistakeAt, 5f, 0.4f);
                // On Right, painted cells pulse up to 15% larger. Each cell's start is delayed
                // 0.04 s per step of column + row, so the wave runs from the top-left. Cell (3, 2)
                // starts 0.2 s after cell (0, 0).
                if (check && game.Painted[index])
                {
                    float scale = 1f + 0.15f * Wobble(
                        now - _nonoStepAt - ((index % size) + (index / size)) * 0.04f,
                        5f, 7f);
                    cell = new Rect(cell.center.x - cell.width * scale / 2f,
                        cell.center.y - cell.height * scale / 2f,
                        cell.width * scale, cell.height * scale);
                }
                if (game.Painted[index])
                {
                    // The newly stamped cell grows and shrinks on a half sine over 0.25 s, peaking
                    // at 1.15× at 0.125 s.
                    float stamp = index == _nonoLastPainted && sinceStamp < 0.25f
                        ? 1f + 0.15f * Mathf.Sin(sinceStamp / 0.25f * Mathf.PI) : 1f;
                    ArtSprite(new Rect(cell.center.x - cell.width * stamp / 2f,
                        cell.center.y - cell.height * stamp / 2f,
                        cell.width * stamp, cell.height * stamp), filled,
                        check ? new Color(0.85f, 1f, 1f) : Color.white);
                }
                else if (!paint && game.Picture[index])
                {
                    ArtSprite(cell, parchment, Color.white);
                    ArtSprite(cell, filled, new Color(1f, 1f, 1f, 0.45f));
                }
                else
                {
                    // Tint order: mistake red, then empty grey, then note pink, then white.
                    Color card = missed ? new Color(1f, 0.55f, 0.5f)
                        : game.Empty[index] ? new Color(0.82f, 0.8f, 0.76f)
                        : game.Note[index] ? new Color(1f, 0.85f, 0.85f) : Color.white;
                    ArtSprite(cell, game.Empty[index] || game.Note[index] ? mark : parchment, card);
                    if (paint && !game.Empty[index])
                        Tap(cell, new TapAction { Option = index + 1 });
                }
                if (paint && !TouchControls.Live && index == game.Cursor)
                {
                    Bar(new Rect(cell.x - 2f, cell.y - 2f, cell.width + 4f, 4f), Sun);
                    Bar(new Rect(cell.x - 2f, cell.yMax - 2f, cell.width + 4f, 4f), Sun);
                    Bar(new Rect(cell.x - 2f, cell.y - 2f, 4f, cell.height + 4f), Sun);
                    Bar(new Rect(cell.xMax - 2f, cell.y - 2f, 4f, cell.height + 4f), Sun);
                }
            }
            // Guide lines are drawn every fifth cell. Size 15 gets lines after cells 5 and 10, and
            // grids of 5 or fewer get none.
            if (size > 5)
                for (int cut = 5; cut < size; cut += 5)
                {
                    Bar(new Rect(grid.x + cut * unit - 1f, grid.y, 2f, grid.height),
                        new Color(0.35f, 0.22f, 0.12f, 0.8f));
                    Bar(new Rect(grid.x, grid.y + cut * unit - 1f, grid.width, 2f),
                        new Color(0.35f, 0.22f, 0.12f, 0.8f));
                }
            if (check)
                StarBurst(grid.center, grid.width * 0.6f, now - _nonoStepAt, 1.2f, Sun);
            // Confetti is gated by Once on this key and the step's start time.
            if (check && Once("nono.confetti", _nonoStepAt))
                Burst(Bits.Confetti, new Vector2(grid.center.x, grid.y), 28, 12f, Sun, 1.1f);
            // Particles are drawn before the early return, so they keep animating in every step
            // that reaches this point.
            DrawBits();
            if (!paint)
                return;
            // The switch strip is full grid width in portrait and capped at 460 px in landscape.
            float strip = _upright ? gridSpace : Mathf.Min(gridSpace, 460f);
            Rect mode = new Rect(body.center.x - strip / 2f, grid.yMax + 16f,
                strip, bottomBlock - 10f);
            Panel(mode, new Color(0.15f, 0.1f, 0.2f, 0.7f), true);
            Texture2D badge = MiniArt.Get(NonoArt, game.NoteMode ? "button_cross" : "button_paint");
            // The badge is slightly taller than the strip and pulses ±3% at three radians per
            // second.
            float touch = mode.height * (1.05f + Mathf.Sin(now * 3f) * 0.03f);
            ArtSprite(new Rect(mode.x + 6f, mode.center.y - touch / 2f, touch, touch),
                badge, Color.white);
            string words = _text.Get(game.NoteMode ? "nono.mode.note" : "nono.mode.paint");
            OutlinedLabel(new Rect(mode.x + touch + 14f, mode.y,
                    mode.width - touch - 22f, mode.height),
                words, _upright ? 30 : 24, Color.white);
            Tap(mode, new TapAction { Option = 100 });
        }
        /// <summary>
        /// Draws the question panel and up to CaveGem.Length lettered choice chips, coloured by the
        /// answer result. It returns the y just below the last chip row, for the caller to continue
        /// layout.
        /// </summary>
        private float DrawAskAndLetters(Rect body, MiniGames.Catch.CatchRound round,
            string[] labels, int good, int mistake, bool right, bool wrong)
        {
            if (_catchAsk == null)
                _catchAsk = new GUIStyle(_resultTitle)
                    { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            float y = body.y + 70f;
            string ask = Resolve(round.PromptKey, round.PromptArgs);
            Rect askRect = new Rect(body.x + 30f, y, body.width - 60f, _upright ? 110f : 70f);
            GUIStyle askStyle = new GUIStyle(_catchAsk) { fontSize = 28 };
            // The panel grows to fit the prompt measured at font size 28, never below its base
            // height and capped at 200 px in portrait or 110 px in landscape. A prompt measuring
            // 60 px in landscape gives max(70, min(80, 110)) = 80.
            askRect.height = Mathf.Max(askRect.height, Mathf.Min(
                askStyle.CalcHeight(new GUIContent(ask ?? string.Empty), askRect.width - 32f) + 20f,
                _upright ? 200f : 110f));
            Panel(new Rect(askRect.x - 5f, askRect.y - 5f, askRect.width + 10f, askRect.height + 10f),
                Sun, true);
            Panel(askRect, Ink, false);
            Rect askText = new Rect(askRect.x + 16f, askRect.y + 4f, askRect.width - 32f,
                askRect.height - 8f);
            UiText.Label(askText, ask, FitStyle(_catchAsk, ask, askText));
            y = askRect.yMax + 10f;
            // The choice count is capped by the CaveGem length, so CaveGem[index] below stays in
            // range.
            int count = Mathf.Min(labels.Length, CaveGem.Length);
            // Portrait stacks one choice per row; landscape puts every choice in a single row.
            int perRow = _upright ? 1 : count;
            float height = _upright ? 58f : 56f;
            float width = (body.width - 40f - (perRow - 1) * 10f) / Mathf.Max(1, perRow);
            GUIStyle letters = new GUIStyle(_small)
            {
                alignment = TextAnchor.MiddleLeft,
                fontSize = 26,
                fontStyle = FontStyle.Bold,
                wordWrap = true
            };
            letters.normal.textColor = CellInk;
            GUIStyle letterStyle = new GUIStyle(_small)
            {
                alignment = TextAnchor.MiddleCenter,
                fontSize = 28,
                fontStyle = FontStyle.Bold
            };
            letterStyle.normal.textColor = CellInk;
            for (int index = 0; index < count; index++)
            {
                Rect chip = new Rect(body.x + 20f + (index % perRow) * (width + 10f),
                    y + (index / perRow) * (height + 8f), width, height);
                // After a right answer the chosen chip edge is Done. After a wrong one, the picked
                // chip is Wrong and the correct chip is Sun. All other chips keep their gem
                // colour.
                Color edge = right && index == good ? Done
                    : wrong && index == mistake ? Wrong
                    : wrong && index == good ? Sun : CaveGem[index];
                Panel(new Rect(chip.x - 3f, chip.y - 3f, chip.width + 6f, chip.height + 6f),
                    edge, false);
                Panel(chip, new Color(0.95f, 0.96f, 0.98f), false);
                Rect dot = new Rect(chip.x + 6f, chip.y + 6f, chip.height - 12f, chip.height - 12f);
                Dot(dot, CaveGem[index]);
                UiText.Label(dot, CaveLetter[index], letterStyle);
                string choice = labels[index] ?? string.Empty;
                Rect text = new Rect(dot.xMax + 8f, chip.y + 4f, chip.width - dot.width - 22f,
                    chip.height - 8f);
                UiText.Label(text, choice, FitStyle(letters, choice, text));
            }
            // Rows = ceil(count / perRow), each 64 px with its gap. Four choices take four rows in
            // portrait (y + 258) and one row in landscape (y + 66).
            return y + Mathf.CeilToInt((float)count / perRow) * (height + 8f) + 2f;
        }
    }
}
