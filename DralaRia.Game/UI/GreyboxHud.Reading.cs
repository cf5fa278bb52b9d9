/*
 * Draws the IMGUI screens for several memory and reading mini-games: number memory, a Schulte
 * number grid, word flash, speed reading, word images, and the study list of the catch game. Most
 * of the draw methods follow one sequence: backdrop, status strip, progress, an early return when
 * the game has nothing to show or is in a phase with no visuals, and then a layout chosen by the
 * game's current step or phase. Game state is read from the game objects passed in. The HUD keeps
 * a few fields of its own: lazily built GUIStyles, the number picture cache, and the Schulte
 * mistake-flash timing. Where shared style font sizes or GUI.contentColor are changed for one
 * draw, they are put back afterwards so later drawing in the same frame sees the original values.
 */
using System;
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Core;
using DralaRia.Dialogue;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Games;
using Newtonsoft.Json;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>
        /// Renders one number memory step, working out every rect in the 96 px below the status
        /// strip from body.
        /// </summary>
        private void DrawNumberMemory(Rect body, NumberMemoryGame game, ActivityController activity)
        {
            SpeedMemBackdrop(body);
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            // With no pairs, or once the game is done, only the backdrop, status and progress are
            // drawn.
            if (game.Pairs.Count == 0 || game.Current == NumberMemoryGame.Step.Done)
            {
                return;
            }
            // The Wrong step reuses the study layout, so the pairs are shown again with the gauge
            // and the ready pill.
            if (game.Current == NumberMemoryGame.Step.Study || game.Current == NumberMemoryGame.Step.Wrong)
            {
                UiText.Label(new Rect(body.x, body.y + 96f, body.width, 36f),
                    _text.Format("minigame.number_memory.digits", game.Number.Length.ToString()), _small);
                DrawNumberPairs(new Rect(body.x, body.y + 136f, body.width, body.height - 290f), game);
                var gauge = new Rect(body.center.x - 300f, body.yMax - 140f, 600f, 16f);
                Panel(gauge, new Color(1f, 1f, 1f, 0.12f));
                // The gauge is the share of study time left, for example 3 of 12 seconds gives
                // 0.25. A zero StudyTime gives an empty gauge instead of a division by zero.
                float fraction = game.StudyTime > 0 ? Mathf.Clamp01((float)(game.StudyLeft / game.StudyTime)) : 0f;
                if (fraction > 0f)
                {
                    // The 16 px minimum keeps a visible sliver until the time is fully gone. The
                    // colour turns to the miss colour below a quarter, so at 0.25 it is still Sun.
                    Panel(new Rect(gauge.x, gauge.y, Mathf.Max(16f, gauge.width * fraction), gauge.height),
                        fraction < 0.25f ? ZennebexMiss : Sun);
                }
                string ready = _text.Get("minigame.number_memory.ready");
                string key = KeyText("input.use");
                // The pill is measured first so it can be centred under the gauge.
                float readyWidth = PillSize(key, ready, _choiceSelected, 64f);
                Pill(new Rect(body.center.x - readyWidth / 2f, gauge.yMax + 24f, readyWidth, 64f), key, ready,
                    _choiceSelected, Sun, true);
                return;
            }
            // While asking, the pair words are printed above the choices, and the same flag is
            // passed on to DrawChoices.
            bool phoneFirst = game.Current == NumberMemoryGame.Step.Asking;
            // Question layout: the prompt goes at 96 px, and each following row is stacked by
            // advancing top.
            float top = body.y + 96f;
            UiText.Label(new Rect(body.x, top, body.width, 50f), _text.Get("minigame.number_memory.which"), _body);
            top += 60f;
            if (phoneFirst)
            {
                var shown = new List<string>();
                for (int i = 0; i < game.Pairs.Count; i++)
                {
                    shown.Add(game.PairWord(i));
                }
                UiText.Label(new Rect(body.x, top, body.width, 40f), string.Join(" · ", shown), CenteredSmall());
            }
            // Probe first so the font that fits every option in the window size is what is actually drawn.
            var groups = new List<string>();
            // Each option is converted to its grouped display form before it is measured, so the
            // measurement matches the drawn text.
            foreach (string option in game.Options)
            {
                groups.Add(NumberMemoryGame.Grouped(option));
            }
            int normalSize = _choice.fontSize;
            int selectedSize = _choiceSelected.fontSize;
            float widest = 0f;
            foreach (string group in groups)
            {
                // The 160 px added to each measured width leaves room for the pill's key and
                // padding. The selected style is used because it is the one drawn for the
                // highlighted option.
                widest = Mathf.Max(widest, _choiceSelected.CalcSize(new GUIContent(group)).x + 160f);
            }
            // The scale shrinks only when the widest option overflows. For example, with a body
            // 1200 wide and a widest option of 1400, the scale is 1140/1400, about 0.814, so a 40
            // pt font becomes 32.
            float scale = widest > body.width - 60f ? (body.width - 60f) / widest : 1f;
            // Fonts never drop below 12 pt, however many digits an option has.
            _choice.fontSize = Mathf.Max(12, Mathf.FloorToInt(normalSize * scale));
            _choiceSelected.fontSize = Mathf.Max(12, Mathf.FloorToInt(selectedSize * scale));
            DrawChoices(top + 50f, body, groups, game.Selected, game.Answer,
                game.Chosen, game.Current == NumberMemoryGame.Step.Asking, phoneFirst, false);
            // The shared choice styles are restored so other screens keep their normal sizes.
            _choice.fontSize = normalSize;
            _choiceSelected.fontSize = selectedSize;
        }

        /// <summary>
        /// Lays the pairs out as centred cards: the digits on top, a divider, the pair's word
        /// below, and an optional picture under each card.
        /// </summary>
        private void DrawNumberPairs(Rect area, NumberMemoryGame game)
        {
            if (_numberPictures == null)
            {
                // The picture cache is created on first use. PairPicture relies on it being set
                // here.
                _numberPictures = new NumberPictures();
            }
            int count = game.Pairs.Count;
            // Up to five pairs fit in one row. Beyond that there are at least two rows and one
            // more for each ten pairs: 6 pairs give 2 rows, and 23 give 3.
            int rows = count <= 5 ? 1 : Mathf.Max(2, Mathf.CeilToInt(count / 10f));
            // Ceiling division spreads the pairs over the rows: 6 pairs in 2 rows give 3 columns,
            // and 23 in 3 give 8.
            int columns = (count + rows - 1) / rows;
            // Pictures are only drawn for one or two rows, because with three or more the cards
            // are too short for them.
            bool withPictures = rows <= 2;
            float strip = withPictures ? CardPad / 4f : 0f;
            // Cards are at most 190 px wide, with a 14 px gap per column and 20 px reserved across
            // the area.
            float cardWidth = Mathf.Min(190f, (area.width - 20f) / columns - 14f);
            float cardHeight = (area.height - 18f * (rows - 1)) / rows;
            // Pictures keep a 1.6:1 aspect and take at most half of a card's height.
            float pictureHeight = withPictures ? Mathf.Min(cardWidth / 1.6f, cardHeight * 0.5f) : 0f;
            // The text card is capped at 130 px, and what is left of the row goes to the strip and
            // the picture.
            float cardLine = Mathf.Min(130f, cardHeight - pictureHeight - strip);
            float lineHeight = cardLine + strip + pictureHeight;
            // The total block height, including the 18 px gaps between rows, is used to centre the
            // rows vertically.
            float block = rows * lineHeight + (rows - 1) * 18f;
            for (int i = 0; i < count; i++)
            {
                int row = i / columns;
                int col = i % columns;
                // A short last row is centred on its own: with 23 pairs in 8 columns, row 2 holds
                // 7 cards.
                int inRow = Mathf.Min(columns, count - row * columns);
                float left = area.center.x - inRow * (cardWidth + 14f) / 2f + col * (cardWidth + 14f) + 7f;
                float top = area.center.y - block / 2f + row * (lineHeight + 18f);
                var card = new Rect(left, top, cardWidth, cardLine);
                // The content colour is saved so the ink and blue tints for this card do not leak
                // into later cards.
                Color previousContent = GUI.contentColor;
                Panel(card, ZennebexCell, true);
                var digitsRect = new Rect(card.x, card.y + CardPad / 6f, card.width, card.height * 0.58f);
                GUI.contentColor = ZennebexInk;
                UiText.Label(digitsRect, game.Pairs[i], _resultTitle);
                GUI.contentColor = previousContent;
                Bar(new Rect(card.x + CardPad / 2f, card.y + card.height * 0.62f, card.width - CardPad, 2f),
                    new Color(0f, 0f, 0f, 0.15f));
                GUI.contentColor = ZennebexBlue;
                var synonymRect = new Rect(card.x, card.y + card.height * 0.64f, card.width,
                    card.height * 0.34f);
                UiText.Label(synonymRect, game.PairWord(i), CenteredSmall());
                GUI.contentColor = previousContent;
                // The picture sits below the card, after the strip, and is scaled to the same 1.6
                // ratio.
                Texture2D picture = withPictures ? PairPicture(game.Pairs[i]) : null;
                if (picture != null)
                {
                    float side = Mathf.Min(cardWidth, pictureHeight * 1.6f);
                    GUI.DrawTexture(new Rect(card.center.x - side / 2f, card.yMax + strip, side, side / 1.6f),
                        picture, ScaleMode.StretchToFill);
                }
            }
        }

        /// <summary>
        /// Maps a pair string to its picture. Only one- or two-character strings without a leading
        /// zero are looked up, so "07" returns null while "7" looks up 7.
        /// </summary>
        private Texture2D PairPicture(string pair)
        {
            if (string.IsNullOrEmpty(pair) || pair.Length > 2 || (pair.Length == 2 && pair[0] == '0'))
            {
                return null;
            }
            if (!int.TryParse(pair, out int value))
            {
                return null;
            }
            return _numberPictures.Get(value);
        }


        /// <summary>
        /// Renders the Schulte grid: the mistake counter, the next target, an optional countdown
        /// bar, and the numbered cells. A wrong cell briefly flashes.
        /// </summary>
        private void DrawSchulte(Rect body, SchulteGame game, ActivityController activity)
        {
            // WrongSerial changing means a new wrong pick. Its time is recorded so the flash below
            // lasts 0.35 s of unscaled time, whatever the pause or time scale.
            if (game.WrongSerial != _seenSchulteWrong)
            {
                _seenSchulteWrong = game.WrongSerial;
                _schulteWrongAt = Time.unscaledTime;
            }
            SpeedMemBackdrop(body);
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            if (game.CellCount == 0 || game.Current == SchulteGame.Step.Done)
            {
                return;
            }
            int size = game.Size;
            bool capturing = game.Current == SchulteGame.Step.Searching;
            string counter = _text.Format("minigame.schulte.mistakes", game.Mistakes.ToString(), game.AllowedMistakes.ToString());
            // The counter switches to the emphasised style once the mistakes reach the allowance.
            // The Mistakes > 0 check keeps a 0 of 0 allowance plain.
            GUIStyle counterStyle = game.Mistakes >= game.AllowedMistakes && game.Mistakes > 0 ? _missionTitle : _small;
            var jarRect = new Rect(body.x, body.y + 96f, body.width * 0.5f, 36f);
            UiText.Label(jarRect, counter, counterStyle);
            // Next past CellCount means every number has been found, so no target is shown.
            if (capturing && game.Next <= game.CellCount)
            {
                UiText.Label(new Rect(body.center.x - 150f, body.y + 92f, body.width * 0.5f, 40f),
                    _text.Format("minigame.schulte.next", game.Next.ToString()), _missionTitle);
            }
            var timer = new Rect(body.center.x - ScoreWidth, body.y + 140f, 600f, 16f);
            if (game.TimeLimit > 0)
            {
                Panel(timer, new Color(1f, 1f, 1f, 0.12f));
                // This is the share of the time limit left, drawn the same way as the study gauge,
                // with a 16 px minimum.
                float fraction = Mathf.Clamp01((float)(game.TimeLeft / game.TimeLimit));
                if (fraction > 0f)
                {
                    Panel(new Rect(timer.x, timer.y, Mathf.Max(16f, timer.width * fraction), timer.height),
                        fraction < 0.25f ? ZennebexMiss : Done);
                }
                UiText.Label(new Rect(timer.xMax + 16f, timer.y - 12f, 160f, 40f),
                    _text.Format("minigame.schulte.seconds", Mathf.CeilToInt((float)game.TimeLeft).ToString()), _small);
            }
            float gridTop = timer.yMax + 24f;
            // The cell size is the smallest of the height fit, the width fit and 120. For a 5×5
            // grid with 500 px of height and 1000 of width, that gives 100.
            float cell = Mathf.Min((body.yMax - gridTop - 10f) / size, (body.width - 40f) / size, 120f);
            // The grid is centred horizontally and in the space left below the timer.
            Vector2 origin = new Vector2(body.center.x - cell * size / 2f, gridTop + (body.yMax - gridTop - cell * size) / 2f);
            // The index of the flashing cell, or -1 when no flash is active.
            int flash = Time.unscaledTime - _schulteWrongAt < 0.35f ? game.LastWrongCell : -1;
            int savedCellFontSize = _resultTitle.fontSize;
            // Digits take 42% of the cell, clamped between 12 and the style's own size: a 100 px
            // cell gives 42 pt.
            _resultTitle.fontSize = Mathf.Max(12, Mathf.Min(savedCellFontSize, Mathf.RoundToInt(cell * 0.42f)));
            for (int i = 0; i < game.CellCount; i++)
            {
                int number = game.Cell(i);
                // Cells are in row-major order: in a 5-wide grid, index 7 is column 2, row 1.
                var rect = new Rect(origin.x + (i % size) * cell, origin.y + (i / size) * cell, cell, cell);
                var cellRect = new Rect(rect.x + 4f, rect.y + 4f, rect.width - 8f, rect.height - 8f);
                if (i == game.Cursor && capturing)
                {
                    // The cursor highlight is drawn first and 5 px larger, so it shows as a border
                    // around the cell.
                    Panel(new Rect(cellRect.x - 5f, cellRect.y - 5f, cellRect.width + 10f, cellRect.height + 10f), Sun);
                }
                bool claimed = game.IsFound(i);
                // The wrong-pick flash takes precedence over the found colour.
                Color fill = i == flash ? ZennebexMiss : claimed ? new Color(0.55f, 0.82f, 0.6f, 0.55f) : ZennebexCell;
                Panel(cellRect, fill);
                Color previous = GUI.contentColor;
                // Found numbers are dimmed to 35% alpha so the remaining targets stand out.
                GUI.contentColor = claimed ? new Color(ZennebexInk.r, ZennebexInk.g, ZennebexInk.b, 0.35f) : ZennebexInk;
                UiText.Label(cellRect, number.ToString(), _resultTitle);
                GUI.contentColor = previous;
            }
            _resultTitle.fontSize = savedCellFontSize;
            Vector2 gridCenter = new Vector2(origin.x + cell * size / 2f, origin.y + cell * size / 2f);
            // An even-sized grid has no centre cell, so a dot marks the point where the four
            // middle cells meet.
            if (size % 2 == 0)
            {
                Dot(new Rect(gridCenter.x - 7f, gridCenter.y - 7f, 14f, 14f), ZennebexMiss);
            }
        }
        /// <summary>
        /// The centred copy of _small is built once and reused, so later changes to _small do not
        /// reach it.
        /// </summary>
        private GUIStyle CenteredSmall()
        {
            if (_zennebexCentered == null)
            {
                _zennebexCentered = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter };
            }
            return _zennebexCentered;
        }

        /// <summary>
        /// Builds the reading styles from _resultTitle and _body on the first call after
        /// _resultTitle exists. Each reading draw method calls it before drawing.
        /// </summary>
        private void EnsureReadingStyles()
        {
            // If the styles are already built, or the base styles are not ready yet, nothing is
            // built, and the next frame tries again.
            if (_readingInk != null || _resultTitle == null)
            {
                return;
            }
            _readingInk = new GUIStyle(_resultTitle) { fontSize = 54, wordWrap = true };
            _readingInk.normal.textColor = StaffInk;
            _readingInkSmall = new GUIStyle(_readingInk) { fontSize = 30 };
            _readingCentre = new GUIStyle(_body) { alignment = TextAnchor.MiddleCenter, wordWrap = true };
            _readingScene = new GUIStyle(_body) { alignment = TextAnchor.MiddleCenter, wordWrap = true, fontSize = 30 };
            _readingScene.normal.textColor = StaffInk;
            Readable(_readingInkSmall, 30, TouchTextBoost);
            Readable(_readingCentre, 32, TouchTextBoost);
            Readable(_readingScene, 30, TouchTextBoost);
        }

        /// <summary>
        /// Renders a word flash step: a paper card that shows the word group during the flash, a
        /// question mark while the answer is pending, and the group again when the answer is
        /// graded, with the choices below.
        /// </summary>
        private void DrawWordFlash(Rect body, WordFlashGame game, ActivityController activity)
        {
            EnsureReadingStyles();
            SpeedMemBackdrop(body);
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            if (game.Current == WordFlashGame.Phase.Ready || game.Current == WordFlashGame.Phase.Done)
            {
                return;
            }
            string info = _text.Format("minigame.word_flash_info", game.GroupSize.ToString(),
                Mathf.RoundToInt((float)game.FlashSeconds * 1000f).ToString());
            UiText.Label(new Rect(body.x, body.y + 96f, body.width, 36f), info, _small);
            float width = 800f;
            var flash = new Rect(body.center.x - width / 2f, body.y + LineHeight, width, 170f);
            PaperCard(flash);
            switch (game.Current)
            {
                case WordFlashGame.Phase.Ready:
                    float dot = CardDot + Mathf.Sin(Time.unscaledTime * 10f) * 4f;
                    Dot(new Rect(flash.center.x - dot / 2f, flash.center.y - dot / 2f, dot, dot), Wrong);
                    break;
                case WordFlashGame.Phase.Flash:
                    // Groups of more than five words use the smaller ink so they fit the 800 px
                    // card.
                    bool grouped = game.GroupSize > 5;
                    UiText.Label(new Rect(flash.x + 20f, flash.y, flash.width - 40f, flash.height),
                        game.Group, grouped ? _readingInkSmall : _readingInk);
                    // The time it is on for, draining away: this is the timing being trained.
                    float draining = 1f - Mathf.Clamp01((float)(game.PhaseTime / Math.Max(0.001, game.FlashSeconds)));
                    Bar(new Rect(flash.x, flash.yMax + 8f, width * draining, 6f), Sun);
                    break;
                case WordFlashGame.Phase.Answer:
                    UiText.Label(flash, "?", _readingInk);
                    break;
                default:
                    // The words stay visible while they are graded, so a miss teaches by eye.
                    UiText.Label(new Rect(flash.x + 20f, flash.y, flash.width - 40f, flash.height),
                        game.Group, _readingInkSmall);
                    break;
            }
            // The choices appear in every phase after the flash, and are active only while the
            // answer is pending.
            if (game.Current != WordFlashGame.Phase.Flash && game.Current != WordFlashGame.Phase.Ready)
            {
                bool revealed = game.Current == WordFlashGame.Phase.Answer || game.Current == WordFlashGame.Phase.Right;
                DrawChoices(flash.yMax + 30f, body, game.Options, game.Selected, game.Answer, game.Chosen,
                    game.Current == WordFlashGame.Phase.Answer, revealed, false);
            }
        }

        /// <summary>
        /// Renders speed reading: paced chunks on a paper card with a progress bar, and then the
        /// comprehension questions with their choices.
        /// </summary>
        private void DrawSpeedRead(Rect body, SpeedReadGame game, ActivityController activity)
        {
            EnsureReadingStyles();

            SpeedMemBackdrop(body);
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            // A missing text is treated like the idle phases, so nothing beyond the header is
            // drawn.
            if (game.Text == null || game.Current == SpeedReadGame.Phase.Ready || game.Current == SpeedReadGame.Phase.Done)
            {
                return;
            }
            string info = _text.Format("minigame.speed_reading_pace", game.WordsPerMinute.ToString());
            UiText.Label(new Rect(body.x, body.y + 96f, body.width, 36f), game.Text.Title + "  ·  " + info, _small);
            var panel = new Rect(body.center.x - 430f, body.y + LineHeight, 860f, 190f);
            switch (game.Current)
            {
                case SpeedReadGame.Phase.Ready:
                    PaperCard(panel);
                    UiText.Label(new Rect(panel.x + 30f, panel.y, panel.width - 60f, panel.height), game.Text.Title, _readingInk);
                    break;
                case SpeedReadGame.Phase.Reading:
                    PaperCard(panel);
                    // A null chunk draws as empty text instead of failing the length check.
                    string chunk = game.CurrentChunk ?? "";
                    UiText.Label(new Rect(panel.x + 30f, panel.y, panel.width - 60f, panel.height), chunk,
                        chunk.Length > 32 ? _readingInkSmall : _readingInk);
                    var bar = new Rect(panel.x, panel.yMax + 16f, panel.width, 14f);
                    Panel(bar, ReadingFaint);
                    float reading = Mathf.Clamp01((float)game.ReadingProgress);
                    if (reading > 0f)
                    {
                        // The 14 px minimum keeps the progress bar visible as soon as reading
                        // starts.
                        Panel(new Rect(bar.x, bar.y, Mathf.Max(14f, bar.width * reading), bar.height), Sun);
                    }
                    break;
                // Every other phase is a question, with its number, the question card and the
                // choices.
                default:
                    string qinfo = _text.Format("minigame.speed_reading_question_n", game.QuestionNumber.ToString(), game.QuestionCount.ToString());
                    UiText.Label(new Rect(body.x, body.y + 140f, body.width, 36f), qinfo, _footer);
                    var card = new Rect(body.x + 40f, body.y + PictureSlotWidth, body.width - 80f, 110f);
                    Panel(card, ReadingFaint);
                    UiText.Label(new Rect(card.x + CardPad, card.y, card.width - 48f, card.height),
                        game.Question ?? "", _readingCentre);
                    // The answer is revealed once it is checked, right or wrong, and the choices
                    // accept input only in Asking.
                    bool revealed = game.Current == SpeedReadGame.Phase.Checked || game.Current == SpeedReadGame.Phase.Right || game.Current == SpeedReadGame.Phase.Wrong;
                    DrawChoices(card.yMax + 26f, body, game.Options, game.Selected, game.Answer, game.Chosen,
                        game.Current == SpeedReadGame.Phase.Asking, revealed, false);
                    break;
            }
        }

        /// <summary>
        /// Renders the word image game: study and recap cards with a draining timer, and then
        /// questions with a note that reminds the player of the missed card's scene after a wrong
        /// answer.
        /// </summary>
        private void DrawWordImages(Rect body, WordImageGame game, ActivityController activity)
        {
            EnsureReadingStyles();

            SpeedMemBackdrop(body);
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            if (game.Current == WordImageGame.Phase.Waiting || game.Current == WordImageGame.Phase.Done)
            {
                return;
            }
            if (game.Current == WordImageGame.Phase.Study || game.Current == WordImageGame.Phase.Recap)
            {
                // With no current card, the study area stays empty.
                WordImage shown = game.Card;
                if (shown == null)
                {
                    return;
                }
                // The card counter appears only while studying with more than one card.
                if (game.Current == WordImageGame.Phase.Study && game.Cards.Count > 1)
                {
                    UiText.Label(new Rect(body.x, body.y + 96f, body.width, 36f),
                        _text.Format("minigame.word_images_card", (game.CardIndex + 1).ToString(), game.Cards.Count.ToString()), _small);
                }
                float width = Mathf.Min(880f, body.width);
                // The card height depends on the _upright layout flag.
                float side = _upright ? 460f : PlacedSlotWidth;
                var rect = new Rect(body.center.x - width / 2f, body.y + 140f, width, side);
                ReadingCard(rect, shown);
                // Recap uses a fixed 2.5 s budget. For example, 1.25 s left draws half the bar.
                double budget = game.Current == WordImageGame.Phase.Study ? game.StudySeconds : 2.5;
                float draining = Mathf.Clamp01((float)(game.TimeLeft / Math.Max(0.001, budget)));
                var drain = new Rect(body.center.x - width / 2f, body.y + 156f + side, width, 10f);
                Panel(drain, ReadingFaint);
                if (draining > 0f)
                {
                    Panel(new Rect(drain.x, drain.y, Mathf.Max(10f, drain.width * draining), drain.height), Sun);
                }
                // The continue pill appears only when the game allows the player to skip ahead.
                if (game.CanContinue)
                {
                    string go = _text.Get("minigame.word_images_go");
                    float goWidth = PillSize(KeyText("input.use"), go, _choiceSelected, 64f);
                    Pill(new Rect(body.center.x - goWidth / 2f, drain.yMax + 22f, goWidth, 64f), KeyText("input.use"), go,
                        _choiceSelected, Sun, true);
                }
                return;
            }
            if (game.QuestionCount > 1)
            {
                UiText.Label(new Rect(body.x, body.y + 96f, body.width, 36f),
                    _text.Format("minigame.speed_reading_question_n", game.QuestionNumber.ToString(), game.QuestionCount.ToString()), _small);
            }
            float prompt = Mathf.Min(660f, body.width);
            var panel = new Rect(body.center.x - prompt / 2f, body.y + 140f, prompt, 110f);
            // The prompt panel's colour shows which language the prompt is in.
            Panel(panel, game.PromptIsEnglish ? ReadingEnglish : ReadingSpanish, true);
            UiText.Label(panel, game.Prompt ?? "", _resultTitle);
            bool shown2 = game.Current == WordImageGame.Phase.Checked || game.Current == WordImageGame.Phase.Right || game.Current == WordImageGame.Phase.Wrong;
            // A review note is shown only after a wrong answer and when the asked card is known.
            bool reviewing = shown2 && !game.LastAnswerRight && game.Asked != null;
            // While reviewing, the choices get a body shortened by 110 px so they stay clear of
            // the note at the bottom.
            Rect content = reviewing ? new Rect(body.x, body.y, body.width, body.height - 110f) : body;
            DrawChoices(panel.yMax + 30f, content, game.Options, game.Selected, game.Answer, game.Chosen,
                game.Current == WordImageGame.Phase.Asking, shown2, false);
            if (reviewing)
            {
                var note = new Rect(body.x + 40f, body.yMax - 96f, body.width - 80f, 90f);
                PaperCard(note);
                string remember = _text.Format("minigame.word_images_remember", game.Asked.English, game.Asked.Keyword, game.Asked.Scene);
                UiText.Label(new Rect(note.x + 20f, note.y, note.width - 40f, note.height), remember, _readingScene);
            }
        }

        /// <summary>
        /// Lays out one study card: an English band, a sound line, a meaning line, and a tinted
        /// scene box filling the rest.
        /// </summary>
        private void ReadingCard(Rect rect, WordImage card)
        {
            PaperCard(rect);
            var band = new Rect(rect.x, rect.y, rect.width, 100f);
            Panel(band, ReadingEnglish);
            UiText.Label(band, card.English, _resultTitle);
            // With a sound, the line reads as the sound, an arrow, then the keyword, for example
            // "X  →  Y". An empty sound leaves the keyword alone.
            string sound = string.IsNullOrEmpty(card.Sound) ? card.Keyword : card.Sound + "  →  " + card.Keyword;
            UiText.Label(new Rect(rect.x + 30f, band.yMax + 10f, rect.width - 60f, 56f),
                _text.Format("minigame.word_images_sounds", sound), _readingInkSmall);
            UiText.Label(new Rect(rect.x + 30f, band.yMax + 66f, rect.width - 60f, 56f),
                _text.Format("minigame.word_images_means", card.Spanish), _readingInkSmall);
            // The scene box starts below the two text lines and takes the card's remaining height.
            var scene = new Rect(rect.x + 30f, band.yMax + LineHeight - 20f, rect.width - 60f, rect.height - band.height - LineHeight + 10f);
            Panel(scene, new Color(1f, 0.93f, 0.7f));
            UiText.Label(new Rect(scene.x + 20f, scene.y, scene.width - 40f, scene.height), card.Scene, _readingScene);
        }

        /// <summary>
        /// Draws the catch round's study list under a draining bar, in a centred panel with one
        /// bullet line for each study line.
        /// </summary>
        private void DrawCatchStudy(Rect area, CatchGame game)
        {
            CatchRound round = game.Round;
            // The bar shows the share of study time left, for example 6 of 10 s gives 0.6. A zero
            // study time gives an empty bar.
            float remaining = round.StudySeconds > 0 ? (float)(game.StudyLeft / round.StudySeconds) : 0f;
            Panel(new Rect(area.x + 60f, area.y, area.width - 120f, 12f), new Color(1f, 1f, 1f, 0.12f));
            if (remaining > 0f)
            {
                Panel(new Rect(area.x + 60f, area.y, Mathf.Max(12f, (area.width - 120f) * remaining), 12f), Done);
            }
            var lines = round.StudyLines;
            // The x offset is half the width in both cases of the Min, so the panel stays centred:
            // at most 720 px, or 80% of the area.
            var panel = new Rect(area.center.x - Mathf.Min(360f, area.width * 0.4f), area.y + 26f,
                Mathf.Min(720f, area.width * 0.8f), area.height - 34f);
            Panel(new Rect(panel.x - 5f, panel.y - 5f, panel.width + 10f, panel.height + 10f), new Color(0f, 0f, 0f, 0.3f), true);
            Panel(panel, new Color(1f, 0.98f, 0.9f, 0.98f));
            // Line height is capped at 70. Five lines in a 400 px panel give 376/5, about 75, so
            // 70 is used. Max(1, …) avoids dividing by zero for an empty list.
            float lineHeight = Mathf.Min(70f, (panel.height - 24f) / Mathf.Max(1, lines.Count));
            // The lines are centred vertically as one block.
            float top = panel.y + (panel.height - lineHeight * lines.Count) / 2f;
            if (_cellText == null)
            {
                _cellText = new GUIStyle(_resultTitle) { fontSize = 34 };
            }
            // A new style is built on every call so its font can follow the line height: 60 px
            // gives 33 pt, clamped between 18 and 40.
            var line = new GUIStyle(_cellText)
            {
                fontSize = Mathf.Clamp(Mathf.RoundToInt(lineHeight * 0.55f), 18, 40),
                alignment = TextAnchor.MiddleCenter,
                wordWrap = false
            };
            line.normal.textColor = CellInk;
            for (int i = 0; i < lines.Count; i++)
            {
                UiText.Label(new Rect(panel.x + 16f, top + i * lineHeight, panel.width - 32f, lineHeight), "• " + lines[i], line);
            }
            // A tap action with Use set is registered over the whole study area.
            Tap(area, new TapAction { Use = true });
        }
    }
}
