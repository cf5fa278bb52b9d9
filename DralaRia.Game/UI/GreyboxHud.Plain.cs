/*
 * Draws the plain, immediate-mode screens for the slide pipe puzzle, the quiz and the order
 * puzzle, plus the shared status line, the round-progress track and the end-of-game result card.
 * The quiz, slide and order screens first call DrawStatus and DrawProgress, then size their own
 * grids from the body rectangle. Every tile or option that can be pressed is registered with Tap,
 * carrying a 1-based Choice or Option number. Cached GUIStyles (_cellText, _orderWord, _catchAsk)
 * are created on first use and then reused. DrawStatus briefly changes GUI.color and
 * _title.fontSize and puts both back before returning.
 */
using System.Collections.Generic;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Games;
using DralaRia.MiniGames.Order;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Runtime;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        #region Slide puzzle

        /// <summary>
        /// Lays out the pipe grid centred under a header, with the source tank to its left and the
        /// drum to its right. Each non-hole tile gets a background, and its connection bits are
        /// drawn as pipe arms.
        /// </summary>
        private void DrawSlidePlain(Rect body, SlideGame game, ActivityController activity)
        {
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);

            // Two moves or fewer switches the label to the larger mission-title style.
            string limit = _text.Format("minigame.moves_left", game.MovesLeft.ToString());
            UiText.Label(new Rect(body.x, body.y + 96f, body.width, OptionChipSize), limit, game.MovesLeft <= 2 ? _missionTitle : _small);

            // 260px of width is held back for the tank and drum on the sides, and 120px of height
            // for the header. Example: a 1200×700 body with a 5×4 grid gives min(940/5, 580/4) =
            // 145, which the 130 cap reduces to 130.
            float cell = Mathf.Min(Mathf.Min((body.width - 260f) / game.Width, (body.height - 120f) / game.Height), 130f);

            float fieldWidth = cell * game.Width;
            float fieldHeight = cell * game.Height;
            // Centres the field horizontally and vertically within the space below the 90px
            // header.
            Vector2 origin = new Vector2(body.center.x - fieldWidth / 2f, body.y + 90f + (body.height - 90f - fieldHeight) / 2f);
            // Pipe thickness is about a quarter of a cell, so the pipes scale with the grid.
            float thin = cell * 0.24f;

            // Панель под полем: вода слева, бак справа.
            Panel(new Rect(origin.x - 10f, origin.y - 10f, fieldWidth + 20f, fieldHeight + 20f), new Color(MergeSlideTime, 0.13f, BubbleRise), false);

            // Vertical centre of the source row, which the inflow pipe lines up with.
            float sourceY = origin.y + (game.SourceRow + 0.5f) * cell;
            Rect tank = new Rect(origin.x - cell * 1.1f, sourceY - cell * 0.35f, cell * 0.7f, cell * 0.7f);
            // The bar overlaps the tank and the field edge by 4px on each side, so no seam shows
            // between them.
            Bar(new Rect(tank.xMax - 4f, sourceY - thin / 2f, origin.x - tank.xMax + 8f, thin), Water);
            // The tank is drawn after the bar so that it covers the bar's left end.
            Panel(tank, new Color(0.25f, CardPopSeconds, 0.95f), true);

            float tankY = origin.y + (game.TankRow + 0.5f) * cell;
            bool filled = game.TankFilled;
            Rect drum = new Rect(origin.x + fieldWidth + cell * 0.4f, tankY - cell * 0.5f, cell * 0.7f, cell);
            // The outflow pipe turns to water colour only once the game reports the tank as
            // filled.
            Bar(new Rect(origin.x + fieldWidth - 4f, tankY - thin / 2f, cell * 0.4f + 8f, thin), filled ? Water : Pipe);
            Panel(drum, new Color(DartFlight, 0.34f, 0.44f), true);
            // A filled drum bobs between 0.80 and 0.90 of its height. It runs on unscaled time, so
            // the motion continues even when Time.timeScale is 0. An empty drum shows an 8%
            // sliver.
            float fill = filled ? 0.5f + Mathf.Sin(Time.unscaledTime * 3f) * 0.05f + 0.35f : 0.08f;
            // The water rectangle grows upward from the drum's bottom, inside a 6px inset.
            Panel(new Rect(drum.x + 6f, drum.yMax - 6f - (drum.height - 12f) * fill, drum.width - 12f, (drum.height - 12f) * fill), Water, false);

            for (int y = 0; y < game.Height; y++)
            {
                for (int x = 0; x < game.Width; x++)
                {
                    // Holes get no tile background at all, so the panel shows through them.
                    if (game.IsHole(x, y))
                    {
                        continue;
                    }

                    Rect cellRect = new Rect(origin.x + x * cell, origin.y + y * cell, cell, cell);
                    // Each tile is inset 4px, which leaves a visible groove between neighbours.
                    Panel(new Rect(cellRect.x + 4f, cellRect.y + 4f, cellRect.width - 8f, cellRect.height - 8f), SlideTile, true);
                    int mask = game.Tile(x, y);
                    // A mask of 0 is a blank tile: it gets a background but no pipe.
                    if (mask == 0)
                    {
                        continue;
                    }

                    // Tiles that the game marks wet are drawn in water colour, so the flow path
                    // can be read at a glance.
                    Color pipe = game.IsWet(x, y) ? Water : Pipe;
                    Vector2 center = cellRect.center;
                    float reach = cell / 2f;
                    // Bit 1 runs from the top edge to the centre, bit 4 from the centre to the
                    // bottom, bit 8 from the left edge to the centre, and bit 2 from the centre to
                    // the right. Each arm reaches thin/2 past the centre, so arms meeting there
                    // form a solid joint.
                    if ((mask & 1) != 0)
                    {
                        Bar(new Rect(center.x - thin / 2f, cellRect.y, thin, reach + thin / 2f), pipe);
                    }

                    if ((mask & 4) != 0)
                    {
                        Bar(new Rect(center.x - thin / 2f, center.y - thin / 2f, thin, reach + thin / 2f), pipe);
                    }

                    if ((mask & 8) != 0)
                    {
                        Bar(new Rect(cellRect.x, center.y - thin / 2f, reach + thin / 2f, thin), pipe);
                    }

                    if ((mask & 2) != 0)
                    {
                        Bar(new Rect(center.x - thin / 2f, center.y - thin / 2f, reach + thin / 2f, thin), pipe);
                    }
                }
            }
        }
        #endregion

        #region Quiz

        /// <summary>
        /// Shows the prompt card and one pill per option. After an answer, the correct option turns
        /// green and a wrongly chosen option turns red.
        /// </summary>
        private void DrawQuiz(Rect body, EnglishQuizGame game, ActivityController activity)
        {
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);

            Rect prompt = new Rect(body.center.x - 330f, body.y + 120f, 660f, 120f);
            // Prompt colour depends on PromptIsEnglish: blue when true, red otherwise.
            Panel(prompt, game.PromptIsEnglish ? new Color(0.25f, 0.45f, 0.85f) : new Color(0.85f, 0.35f, 0.3f), true);
            UiText.Label(prompt, game.Prompt, _resultTitle);

            // Цифры нужны только без экрана: на телефоне кнопка есть на каждом варианте.
            bool numbers = _input != null && _input.UsesKeyboardMouse && !TouchControls.Live;
            int count = game.Options.Count;
            // More than four options switch to two columns. rows is the ceiling of count/perRow,
            // so 5 options give 3 rows.
            int perRow = count > 4 ? 2 : 1;
            int rows = (count + perRow - 1) / perRow;
            float top = prompt.yMax + 40f;
            // Each row gets an equal share of the remaining height, minus a 14px gap, kept between
            // 44 and 70px.
            float rowHeight = Mathf.Clamp((body.yMax - top) / Mathf.Max(1, rows) - 14f, 44f, 70f);
            float rowWidth = perRow == 1 ? body.width : (body.width - 30f) / 2f;
            for (int i = 0; i < count; i++)
            {
                // In the Wrong and Right steps the answer is revealed, and the keyboard cursor
                // highlight is dropped.
                bool reveal = game.Current == EnglishQuizGame.Step.Wrong || game.Current == EnglishQuizGame.Step.Right;
                bool chosen = i == game.Selected && game.Current == EnglishQuizGame.Step.Asking && !TouchControls.Live;
                Color bg = chosen ? Sun : new Color(1f, 1f, 1f, 0.1f);
                // The correct answer is checked first, so if the child picked it, green wins over
                // red.
                if (reveal && i == game.Answer)
                {
                    bg = Done;
                }
                else if (reveal && i == game.Chosen)
                {
                    bg = new Color(0.95f, 0.35f, 0.35f);
                }

                GUIStyle sized = chosen || (reveal && (i == game.Answer || i == game.Chosen)) ? _choiceSelected : _choice;
                string number = numbers ? (i + 1).ToString() : null;
                // A pill is at least 520px wide in one column, or rowWidth−20 in two. It grows to
                // fit its measured text but never exceeds rowWidth.
                float pillWidth = Mathf.Min(rowWidth, Mathf.Max(perRow == 1 ? 520f : rowWidth - 20f, PillSize(number, game.Options[i], sized, rowHeight, null)));
                // Options fill column by column: i / rows picks the column and i % rows the row.
                // With 6 options in 3 rows, option 4 sits in column 1, row 1.
                float centerX = perRow == 1 ? body.center.x : body.x + rowWidth / 2f + (i / rows) * (rowWidth + 30f);
                Rect pill = new Rect(centerX - pillWidth / 2f, top + (i % rows) * (rowHeight + 14f), pillWidth, rowHeight);
                Pill(pill, number, game.Options[i], sized, bg, true, null);
                // Only the first nine options get a tap action, numbered 1 to 9.
                if (i < 9)
                {
                    Tap(pill, new TapAction { Choice = i + 1 });
                }
            }
        }
        /// <summary>
        /// Draws the "round X of Y" label and a track filled with green and red segments. A white
        /// tick marks the pass threshold.
        /// </summary>
        private void DrawProgress(Rect body, int step, int steps, int correct, int needed)
        {
            // While _answerShown is positive, the round number shown cannot run ahead of it.
            if (_answerShown > 0)
            {
                step = Mathf.Min(step, _answerShown);
            }

            // width holds the left x of the right-aligned score column, not a width.
            float width = body.xMax - ScoreWidth;
            UiText.Label(new Rect(width, body.y + 6f, ScoreWidth, OptionChipSize), _text.Format("minigame.round", step.ToString(), steps.ToString()), _small);
            Rect track = new Rect(width, body.y + 48f, ScoreWidth, 18f);
            Panel(track, new Color(1f, 1f, 1f, MergeSlideTime), false);

            // total is at least 1, so the division below can never be by zero.
            int total = Mathf.Max(1, steps);
            // shown is how many rounds are finished: the larger of correct and step−1, clamped to
            // the track. Example: step 4, 2 correct, 10 steps gives shown 3, right 2, and 1 red
            // segment.
            int shown = Mathf.Clamp(Mathf.Max(correct, step - 1), 0, total);
            int right = Mathf.Clamp(correct, 0, shown);
            Color wrong = new Color(0.95f, 0.35f, 0.35f);
            IReadOnlyList<bool> order = _player.Activity.AnswerOrder;
            int wrongKnown = 0;
            // Counts the true entries in AnswerOrder, which are then compared with the correct
            // count.
            for (int i = 0; i < order.Count; i++)
            {
                if (order[i])
                {
                    wrongKnown++;
                }
            }

            // Ошибка может встретиться раньше верного ответа: тогда маркер нельзя считать от конца.
            if (order.Count > 0 && order.Count <= total && order.Count >= shown && wrongKnown == correct)
            {
                float cell = ScoreWidth / total;
                for (int i = 0; i < order.Count; i++)
                {
                    int from = i;
                    int to = i;
                    // Merges each run of equal answers into one panel. Example: [T,T,F,T] with 5
                    // steps draws cells 0–1 green, cell 2 red and cell 3 green.
                    while (to + 1 < order.Count && order[to + 1] == order[i])
                    {
                        to++;
                    }

                    Panel(new Rect(track.x + cell * from, track.y, cell * (to - from + 1), track.height), order[i] ? Done : wrong, false);
                    // Jumps to the end of the run; the loop's increment then moves to the start of
                    // the next run.
                    i = to;
                }
            }
            else
            {
                float rightWidth = ScoreWidth * right / total;
                float wrongWidth = ScoreWidth * (shown - right) / total;
                if (rightWidth > 0f)
                {
                    Panel(new Rect(track.x, track.y, rightWidth, track.height), Done, false);
                }

                if (wrongWidth > 0f)
                {
                    Panel(new Rect(track.x + rightWidth, track.y, wrongWidth, track.height), wrong, false);
                }
            }

            // The tick is skipped when the threshold is 0 or the full track, where it would sit on
            // an edge.
            if (needed > 0 && needed < total)
            {
                Panel(new Rect(track.x + ScoreWidth * needed / total - 2f, track.y - 6f, 4f, track.height + 12f), Color.white, false);
            }
        }
        #endregion

        #region Результат

        /// <summary>
        /// Draws the localized status line. It fades and slides in, then either scales down or
        /// wraps to fit the width left beside the score column.
        /// </summary>
        private void DrawStatus(Rect rect, ActivityController activity)
        {
            // An empty key means there is no status to show, and nothing is drawn.
            if (string.IsNullOrEmpty(activity.StatusKey))
            {
                return;
            }

            // Новое слово не должно мигнуть сменой.
            float shown = Mathf.Clamp01((Time.time - activity.StatusAt) / 0.25f);
            // The original GUI.color is saved so that both exit paths can restore it.
            Color mask = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, shown);
            string status = _text.Get(activity.StatusKey);
            // На широком HUD-е телефонов под подсказку остаётся узкая колонка:
            // укоротить шрифт до нечитаемого не проще, чем перенести слова.
            float available = rect.width - ScoreWidth - 48f;
            float remaining = Time.time - _answerAt;
            // While the popup after a wrong answer is live, the column shrinks further. It never
            // drops below BottomLeftBlock.
            if (!_answerRight && remaining >= 0f && remaining <= KindPopTime)
            {
                available = Mathf.Max(BottomLeftBlock, available - Mathf.Max(200f, (rect.width - ScoreWidth - CardPad) * CardPopSeconds) - 8f);
            }

            int baseFont = _title.fontSize;
            float slide = (1f - shown) * 20f;
            float textWidth = _title.CalcSize(new GUIContent(status)).x;
            // Wrapping is chosen on touch text, or when proportional scaling would go below 26.
            // Example: base 40, available 500, text 900 gives 22.2, so the text wraps.
            if (textWidth > available && (_touchText || baseFont * available / textWidth < 26f))
            {
                // Уменьшать шрифт на планшете незачем: думающему ребёнку помогает второй
                // ряд, а не строка, которую надо читать с напряжением.
                GUIStyle wrapped = new GUIStyle(_title) { wordWrap = true, alignment = TextAnchor.MiddleLeft };
                Rect spot = new Rect(rect.x + slide, rect.y - 14f, available, rect.height + 20f);
                // Shrinks the font by 2 until the wrapped text fits the box height or the size
                // reaches 16.
                while (wrapped.fontSize > 16 && wrapped.CalcHeight(new GUIContent(status), available) > spot.height)
                {
                    wrapped.fontSize -= 2;
                }

                UiText.Label(spot, status, wrapped);
                GUI.color = mask;
                return;
            }

            if (textWidth > available)
            {
                // Scales the font in proportion to the overflow, with a floor of 16. Example: base
                // 40, available 800, text 900 gives 35.
                _title.fontSize = Mathf.Max(16, Mathf.FloorToInt(baseFont * available / textWidth));
            }

            UiText.Label(new Rect(rect.x + slide, rect.y, available, rect.height), status, _title);
            // The shared _title style gets its base size back, so later callers see the original.
            _title.fontSize = baseFont;
            GUI.color = mask;
        }
        /// <summary>
        /// Draws the end-of-game card: confetti, a coloured panel, stars, a headline, then either
        /// the yes/no vote or the retry/exit/like row.
        /// </summary>
        private void DrawResult(Rect card, ActivityController activity)
        {
            bool passed = activity.Session.Game.Passed;
            bool asks = activity.AsksVote;
            // The vote layout needs the tallest panel (310). Otherwise a portrait layout gets 280
            // and a landscape layout 240.
            float panelHeight = asks ? 310f : _upright ? 280f : 240f;
            Rect panel = new Rect(card.x + 60f, card.center.y - panelHeight / 2f, card.width - 120f, panelHeight);
            // Confetti is drawn before the panel, so the panel covers it.
            DrawConfetti(card, activity);
            Panel(panel, passed ? new Color(0.25f, 0.62f, 0.38f, 0.97f) : new Color(DartFlight, 0.3f, CardPopSeconds, 0.97f), true);

            // Games that do not implement IStepRun report 0 for all three counts.
            IStepRun runs = activity.Session.Game as IStepRun;
            int steps = runs != null ? runs.CorrectSteps : 0;
            int total = runs != null ? runs.Steps : 0;
            int needed = runs != null ? runs.PassCorrect : 0;
            if (!(activity.Session.Game is ReflectionGame))
            {
                DrawResultStars(panel, steps, total, needed, passed);
            }

            // До проходного балла осталось не больше пятой его части: ребёнку есть за что ухватиться.
            int missing = needed - steps;
            // "Almost" allows a shortfall of at most needed/5, with a minimum of 1. Example:
            // needed 10 allows 2, so 8 correct is almost and 7 is a loss. needed 4 allows 1.
            bool almost = !passed && steps > 0 && missing > 0 && missing <= Mathf.Max(1, needed / 5);
            string headline = passed ? _text.Format("minigame.won", steps.ToString(), total.ToString()) : almost ? _text.Format(missing == 1 ? "minigame.almost.one" : "minigame.almost.many", steps.ToString(), total.ToString(), missing.ToString()) : _text.Format("minigame.lost", steps.ToString(), total.ToString(), needed.ToString());
            // A reflection game replaces any score headline with a fixed done message.
            if (activity.Session.Game is ReflectionGame)
            {
                headline = _text.Get("minigame.reflection.done");
            }

            // Длинная строка не должна залезать на плашку-приз и под неё выпадать.
            GUIStyle headlineStyle = _resultTitle;
            // Shrinks a copy of the headline style by 2 until it fits the panel width minus 48,
            // stopping at 16.
            if (_resultTitle.CalcSize(new GUIContent(headline)).x > panel.width - 48f)
            {
                headlineStyle = new GUIStyle(_resultTitle);
                while (headlineStyle.fontSize > 16 && headlineStyle.CalcSize(new GUIContent(headline)).x > panel.width - 48f)
                {
                    headlineStyle.fontSize -= 2;
                }
            }

            UiText.Label(new Rect(panel.x + CardPad, panel.y + 26f, panel.width - 48f, 60f), headline, headlineStyle);

            // The vote branch returns early, so neither the note nor the retry row is drawn.
            if (asks)
            {
                UiText.Label(new Rect(panel.x, panel.y + 100f, panel.width, 56f), _text.Get("minigame.vote.question"), _resultTitle);
                // On touch the selected index is −1, so no keyboard highlight appears on the
                // pills.
                DrawPillRow(panel.center.x, panel.yMax - 110f, TouchControls.Live ? -1 : activity.VoteSelected, new[] { _text.Get("minigame.vote.yes"), _text.Get("minigame.vote.no") }, new[] { HudIcons.Get("heart"), HudIcons.Get("nope") }, card.width - 40f);
                return;
            }

            // The record, coins and easier-retry note appears only for step-based games that are
            // not reflection games. It wraps only in portrait.
            if (runs != null && !(activity.Session.Game is ReflectionGame))
            {
                UiText.Label(new Rect(panel.x + 20f, panel.y + 84f, panel.width - 40f, _upright ? 80f : 40f), ResultNote(activity.Session, passed, needed), new GUIStyle(_footer) { alignment = TextAnchor.MiddleCenter, wordWrap = _upright });
            }

            int shown = activity.ResultOptions;
            // The row order is retry, exit, like. The like label and its icon follow
            // activity.Liked.
            string[] labels = { _text.Get("minigame.retry"), _text.Get("minigame.exit"), _text.Get(activity.Liked ? "minigame.vote.liked" : "minigame.vote.like") };
            Texture[] resultIcons = { null, null, HudIcons.Get(activity.Liked ? "heart" : "heart_off") };
            if (activity.Challenge != null)
            {
                // Inside a challenge, the first button becomes "next" or "again" depending on
                // whether the challenge is done.
                labels[0] = _text.Get(activity.Challenge.Done ? "challenge.again" : "challenge.next");
            }

            // Both arrays are cut down to the first ResultOptions entries; for example, 2 drops
            // the like button.
            System.Array.Resize(ref labels, shown);
            System.Array.Resize(ref resultIcons, shown);
            DrawPillRow(panel.center.x, panel.yMax - 110f, TouchControls.Live ? -1 : activity.Selected, labels, resultIcons, panel.width - CardPad);
        }
        /// <summary>
        /// Joins up to three parts, separated by three spaces: a new-record or previous-record
        /// line, coins won, and an easier pass threshold for the retry.
        /// </summary>
        private string ResultNote(ActivitySession session, bool passed, int needed)
        {
            int streak = session.BestStreak;
            // A previous record is mentioned only when it reached at least 3. If it is not a new
            // record and the earlier record was lower, the record part is empty.
            string note = session.IsNewRecord ? _text.Format("minigame.record.new", streak.ToString()) : session.RecordBefore >= 3 ? _text.Format("minigame.record", streak.ToString(), session.RecordBefore.ToString()) : string.Empty;
            if (session.CoinsWon > 0)
                note = (note.Length > 0 ? note + "   " : string.Empty) + _text.Format("minigame.stars.coins", session.CoinsWon.ToString());
            int reduced = session.NextPassCorrect;
            // The easier-retry hint appears only after a loss, and only when the next threshold is
            // positive and strictly lower than the current one.
            if (!passed && reduced > 0 && reduced < needed)
            {
                note = (note.Length > 0 ? note + "   " : string.Empty) + _text.Format("minigame.retry.easier", reduced.ToString());
            }

            return note;
        }
        #endregion

        #region Помощь и общее

        /// <summary>
        /// Returns the localization key for the controls hint. Fixed formats map directly; the
        /// default case checks for typing, then listening, then picks the grid or list hint.
        /// </summary>
        private string ChoiceControls(ChoiceGame game)
        {
            switch (game.QuestionFormat)
            {
                case ChoiceGame.Format.Belt:
                    return "minigame.controls.belt";
                case ChoiceGame.Format.Bins:
                    return "minigame.controls.bins";
                case ChoiceGame.Format.Tiles:
                    return "minigame.controls.tiles";
                case ChoiceGame.Format.Gates:
                    return "minigame.controls.gates";
                case ChoiceGame.Format.Talk:
                    return "minigame.controls.talk";
                default:
                    if (game.Question != null && game.Question.Typed)
                    {
                        return "minigame.controls.typing";
                    }

                    if (game.HasNotes)
                    {
                        return "minigame.controls.choice_listen";
                    }

                    // The grid hint is used only in landscape with more than one option.
                    return !_upright && game.Question != null && game.Question.OptionCount > 1 ? "minigame.controls.choice_grid" : "minigame.controls.choice";
            }
        }
        #endregion

        #region Порядок
        /// <summary>
        /// Draws the order puzzle. Either it hands off to the strip layout, or it draws a row of
        /// answer slots at the bottom and a mosaic of remaining cards above it.
        /// </summary>
        private void DrawOrderPlain(Rect body, OrderGame game, ActivityController activity)
        {
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            OrderPuzzle puzzle = game.Puzzle;
            // With no puzzle, or in the Done or Waiting steps, only the status and progress are
            // drawn.
            if (puzzle == null || game.Current == OrderGame.Step.Done || game.Current == OrderGame.Step.Waiting)
            {
                return;
            }

            // Плитка ровняется по слову, а слово влезает по самому длинному.
            if (_cellText == null)
            {
                _cellText = new GUIStyle(_resultTitle) { fontSize = 34 };
            }

            if (puzzle.Strip)
            {
                DrawStrip(body, game, puzzle);
                return;
            }

            bool picking = game.Current == OrderGame.Step.Placing;
            bool explaining = game.Current == OrderGame.Step.Right || game.Current == OrderGame.Step.Wrong;

            // Слово исчезает на ответе, поэтому время горит отдельной полоской, а не в подписи.
            float countdownY = body.y + 100f;
            // A countdown bar appears only when there is a time limit. It turns red below 30% and
            // is never narrower than 12px while time remains.
            if (game.TimeLimit > 0d)
            {
                float shown = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new Rect(body.x + 80f, countdownY, body.width - BottomLeftBlock, 12f), new Color(1f, 1f, 1f, MergeSlideTime), false);
                if (shown > 0f)
                {
                    Panel(new Rect(body.x + 80f, countdownY, Mathf.Max(12f, (body.width - BottomLeftBlock) * shown), 12f), shown < 0.3f ? Wrong : Sun, false);
                }
            }

            int count = puzzle.Items.Count;
            // Card width is capped at 200 and otherwise an equal share with a 12px gap. Example: a
            // 1000px body with 6 items gives 960/6−12 = 148.
            float cardWidth = Mathf.Min(200f, (body.width - 40f) / count - 12f);
            // The deck moves up an extra 34px when the puzzle has values to show under the cards.
            float deckTop = body.yMax - 74f - (puzzle.Values != null ? 40f : 6f);
            // Left x that centres the whole row of cards, not counting the trailing gap.
            float deck = body.center.x - (count * (cardWidth + 12f) - 12f) / 2f;

            // Черновик: поставленные слоты и подписи к ним, а на ошибке — все, чтобы стало видно, чего не хватает.
            for (int slot = 0; slot < count; slot++)
            {
                Rect spot = new Rect(deck + slot * (cardWidth + 12f), deckTop, cardWidth, 74f);
                // Placed slots show their taken card. On Wrong, every slot is shown, and unplaced
                // ones show the item at the slot's own index.
                bool filled = slot < game.Taken.Count || game.Current == OrderGame.Step.Wrong;
                int card = slot < game.Taken.Count ? game.Taken[slot] : slot;
                // On Wrong, the first unplaced slot is red. In the Right and Wrong steps placed
                // cards are green; otherwise they are yellow.
                Color tone = !filled ? new Color(1f, 1f, 1f, 0.08f) : game.Current == OrderGame.Step.Wrong && slot == game.Taken.Count ? Wrong : explaining ? Done : Sun;
                Panel(spot, tone, filled);
                UiText.Label(new Rect(spot.x - 2f, spot.y - 26f, 30f, CardPad), (slot + 1).ToString(), _small);
                if (filled)
                {
                    string text = OrderLabel(puzzle.Items[card]);
                    GUIStyle sized = new GUIStyle(FitStyle(_cellText, text, new Rect(0f, 0f, spot.width - 14f, spot.height))) { normal = { textColor = CellInk } };
                    UiText.Label(spot, text, sized);
                }

                // Values appear under the slots only in the Right or Wrong step. Without a
                // ValueKey the raw value is shown; with one, it is formatted through that key.
                if (explaining && puzzle.Values != null)
                {
                    UiText.Label(new Rect(spot.x - 10f, spot.yMax + 4f, spot.width + 20f, 32f), string.IsNullOrEmpty(puzzle.ValueKey) ? puzzle.Values[card] : _text.Format(puzzle.ValueKey, puzzle.Values[card]), new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter });
                }
            }

            float cellTop = countdownY + 30f;
            Rect flower = new Rect(body.x + 30f, cellTop, body.width - 60f, deckTop - 40f - cellTop);
            // The mosaic is 15 cells: 3 columns by 5 rows in portrait, 5 by 3 in landscape.
            int columns = _upright ? 3 : 5;
            int rows = _upright ? 5 : 3;
            float slotWidth = flower.width / columns;
            float slotHeight = flower.height / rows;

            // Шрифт выбирается один раз для всей мозаики: пара коротких подписей не должна
            // остаться крупнее самой длинной, иначе соседние ячейки читаются по-разному.
            if (_orderWord == null)
            {
                _orderWord = new GUIStyle(_cellText) { wordWrap = false };
            }

            Rect tile = new Rect(0f, 0f, slotWidth - 38f, slotHeight - 16f);
            // Finds the smallest fitted size among all labels, so every tile uses one font. Labels
            // with a space use the wrapping style; single words use the non-wrapping one.
            int mosaicFont = _cellText.fontSize;
            for (int card = 0; card < count; card++)
            {
                string word = OrderLabel(puzzle.Items[card]);
                GUIStyle fitted = UiText.Fitted(tile, word, word.IndexOf(' ') >= 0 ? _cellText : _orderWord);
                if (fitted != null && fitted.fontSize > 0 && fitted.fontSize < mosaicFont)
                {
                    mosaicFont = fitted.fontSize;
                }
            }

            for (int card = 0; card < count; card++)
            {
                // On Wrong, only the mistaken card stays in the mosaic. Otherwise, cards already
                // taken are hidden.
                if (game.Current == OrderGame.Step.Wrong ? card != game.Mistake : game.IsTaken(card))
                {
                    continue;
                }

                int onFlower = game.Cells[card];
                // Portrait fills columns first and landscape fills rows first. Position 7 is
                // column 1, row 2 in portrait and column 2, row 1 in landscape.
                int column = _upright ? onFlower / rows : onFlower % columns;
                int rowOf = _upright ? onFlower % rows : onFlower / columns;
                Rect spot = new Rect(flower.x + column * slotWidth + 10f, flower.y + rowOf * slotHeight + 8f, slotWidth - 20f, slotHeight - 16f);
                bool chosen = picking && card == game.Selected;
                string text = OrderLabel(puzzle.Items[card]);
                Color tone = card == game.Mistake ? Wrong : chosen ? CursorCard : new Color(0.97f, 0.97f, 1f, 0.95f);
                Panel(new Rect(spot.x - 4f, spot.y - 4f, spot.width + 8f, spot.height + 8f), chosen ? Sun : new Color(1f, 1f, 1f, 0.15f), true);
                Panel(spot, tone, true);
                GUIStyle sized = new GUIStyle(text.IndexOf(' ') >= 0 ? _cellText : _orderWord) { fontSize = mosaicFont, normal = { textColor = CellInk } };
                UiText.Label(spot, text, sized);
                if (picking)
                {
                    // Mosaic cards respond to taps only during the Placing step, as Option card+1.
                    Tap(spot, new TapAction { Option = card + 1 });
                }
            }
        }

        /// <summary>
        /// Полосная раскладка: оставшиеся карточки и рядом выложенный по порядку ряд.
        /// </summary>
        private void DrawStrip(Rect body, OrderGame game, OrderPuzzle puzzle)
        {
            bool picking = game.Current == OrderGame.Step.Placing;
            // Unlike the mosaic, reveal means only Wrong and explaining only Right.
            bool reveal = game.Current == OrderGame.Step.Wrong;
            bool explaining = game.Current == OrderGame.Step.Right;
            int total = puzzle.Items.Count;

            float y = body.y + 100f;
            float countdownY = y;

            if (game.TimeLimit > 0d)
            {
                float shown = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new Rect(body.x + 80f, countdownY, body.width - BottomLeftBlock, 12f), new Color(1f, 1f, 1f, MergeSlideTime), false);
                if (shown > 0f)
                {
                    Panel(new Rect(body.x + 80f, countdownY, Mathf.Max(12f, (body.width - BottomLeftBlock) * shown), 12f), shown < 0.3f ? Wrong : Sun, false);
                }
            }

            // A question bar is drawn only when the first prompt argument is non-empty. The work
            // area then starts near the bar's bottom edge instead.
            if (puzzle.PromptArgs != null && puzzle.PromptArgs.Length > 0 && !string.IsNullOrEmpty(puzzle.PromptArgs[0]))
            {
                if (_catchAsk == null)
                {
                    _catchAsk = new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
                }

                Rect bar = new Rect(body.x + 60f, y + CardDot, body.width - 120f, _upright ? 84f : 56f);
                Panel(bar, Ink, true);
                Rect text = new Rect(bar.x + 16f, bar.y + 4f, bar.width - 32f, bar.height - 8f);
                UiText.Label(text, puzzle.PromptArgs[0], FitStyle(_catchAsk, puzzle.PromptArgs[0], text));
                y = bar.yMax - 18f;
            }

            Rect work = new Rect(body.x + CardPad, y + 28f, body.width - 48f, body.yMax - y - 40f);
            // In portrait the unplaced stack sits above the lineup, each taking half the height.
            // In landscape they sit side by side at 48% width each.
            Rect stack = _upright ? new Rect(work.x, work.y, work.width, work.height * 0.5f - 10f) : new Rect(work.x, work.y, work.width * 0.48f, work.height);
            Rect lineup = _upright ? new Rect(work.x, stack.yMax + 20f, work.width, work.height * 0.5f - 10f) : new Rect(stack.xMax + work.width * 0.04f, work.y, work.width * 0.48f, work.height);

            // Подпись может выйти длиннее полосы: шрифт подбирается так, чтобы вмещалась
            // самая длинная из всех, иначе соседние плашки порежутся разным шрифтом.
            GUIStyle wordStyle = new GUIStyle(_cellText) { fontSize = Big(26, TouchTextBoost), wordWrap = true, alignment = TextAnchor.MiddleLeft, normal = { textColor = CellInk } };
            float gap = 8f;
            // Row height is capped at 96 (120 in portrait); otherwise the column is split evenly.
            // Example: a 500px stack with 6 items gives (500−40)/6 ≈ 76.7.
            float findOwnHeight = Mathf.Min(_upright ? 120f : 96f, (stack.height - gap * (total - 1)) / total);
            float setRightHeight = Mathf.Min(_upright ? 120f : 96f, (lineup.height - gap * (total - 1)) / total);

            // Свой шрифт для каждой колонки: подпись и подпись со значением выходят
            // по-разному длинными, единого общего размера на них не хватает.
            Rect mine = new Rect(0f, 0f, stack.width - 28f, findOwnHeight - 8f);
            Rect done = new Rect(0f, 0f, lineup.width - 68f, setRightHeight - 8f);
            GUIStyle cellStyle = wordStyle;
            GUIStyle valueStyle = wordStyle;
            // Finds one smallest fitting size for the stack labels and another for the lineup
            // labels, which may carry values. Colour swatches are skipped.
            for (int card = 0; card < total; card++)
            {
                if (StripSwatch(puzzle.Items[card], out Color swatched))
                {
                    continue;
                }

                string label = StripLabel(puzzle.Items[card]);
                GUIStyle forThis = UiText.Fitted(mine, label, wordStyle);
                if (forThis.fontSize < cellStyle.fontSize)
                {
                    cellStyle = forThis;
                }

                if ((explaining || reveal) && puzzle.Values != null && card < puzzle.Values.Count)
                {
                    label = label + "  ·  " + StripValue(puzzle, puzzle.Values[card]);
                }

                forThis = UiText.Fitted(done, label, wordStyle);
                if (forThis.fontSize < valueStyle.fontSize)
                {
                    valueStyle = forThis;
                }
            }

            // Ещё не выложенные карточки.
            for (int slot = 0; slot < total; slot++)
            {
                // Taken cards leave the stack. On Wrong, only the mistaken card remains, and in
                // the Right step the stack is empty.
                if (game.IsTaken(slot) || (reveal && slot != game.Mistake))
                {
                    continue;
                }

                if (explaining)
                {
                    continue;
                }

                // The vertical position comes from Cells[slot], not from the card's index.
                Rect cell = new Rect(stack.x, stack.y + game.Cells[slot] * (findOwnHeight + gap), stack.width, findOwnHeight);
                bool chosen = picking && slot == game.Selected;
                if (chosen)
                {
                    Panel(new Rect(cell.x - 4f, cell.y - 4f, cell.width + 8f, cell.height + 8f), Sun, true);
                }

                Panel(cell, slot == game.Mistake ? Wrong : chosen ? CursorCard : new Color(0.97f, 0.97f, 1f, 0.95f), true);
                Rect label = new Rect(cell.x + 14f, cell.y + 4f, cell.width - 28f, cell.height - 8f);
                if (StripSwatch(puzzle.Items[slot], out Color chip))
                {
                    Panel(new Rect(cell.x + 8f, cell.y + 8f, cell.width - 16f, cell.height - 16f), chip, true);
                }
                else
                {
                    string text = StripLabel(puzzle.Items[slot]);
                    UiText.Label(label, text, cellStyle);
                }

                // Stack cards respond to taps only during Placing, as Option slot+1.
                if (picking)
                {
                    Tap(cell, new TapAction { Option = slot + 1 });
                }
            }

            // Уже найденное: подписи ряда, номер порядка слева и значение справа после разбора.
            float placed = (float)game.StripLight;

            for (int slot = 0; slot < total; slot++)
            {
                Rect cell = new Rect(lineup.x + 40f, lineup.y + slot * (setRightHeight + gap), lineup.width - 40f, setRightHeight);
                UiText.Label(new Rect(lineup.x, cell.y, PictureNameHeight, cell.height), (slot + 1).ToString(), new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter });
                // Slots not yet filled stay faint, unless the Wrong step reveals the whole row.
                if (!(slot < game.Taken.Count | reveal))
                {
                    Panel(cell, new Color(1f, 1f, 1f, 0.08f), false);
                    continue;
                }

                // In the Right step, slots light up green as StripLight grows. Example: 5 items at
                // 0.4 gives 2, so slots 0 to 2 are green.
                bool status = explaining && placed * total >= slot;
                // On Wrong, the first unplaced slot is red and later slots are a faded green.
                Color tone = reveal && slot == game.Taken.Count ? Wrong : reveal && slot > game.Taken.Count ? new Color(Done.r, Done.g, Done.b, 0.75f) : status ? Done : Sun;
                Panel(cell, tone, true);
                Rect label = new Rect(cell.x + 14f, cell.y + 4f, cell.width - 28f, cell.height - 8f);
                if (StripSwatch(puzzle.Items[slot], out Color chip))
                {
                    Panel(new Rect(cell.x + 8f, cell.y + 8f, cell.width - 16f, cell.height - 16f), chip, true);
                }
                else
                {
                    string text = StripLabel(puzzle.Items[slot]);
                    if ((explaining || reveal) && puzzle.Values != null && slot < puzzle.Values.Count)
                    {
                        text = text + "  ·  " + StripValue(puzzle, puzzle.Values[slot]);
                    }

                    UiText.Label(label, text, valueStyle);
                }
            }
        }

        /// <summary>
        /// Treats an item of exactly "#" plus six hex digits as a colour. For example, "#FF8000"
        /// gives red 1, green about 0.5 and blue 0.
        /// </summary>
        private static bool StripSwatch(string item, out Color color)
        {
            // White is the output on every failed parse, and the method returns false.
            color = Color.white;
            if (item == null || item.Length != 7 || item[0] != '#')
            {
                return false;
            }

            int rgb;
            if (!int.TryParse(item.Substring(1), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out rgb))
            {
                return false;
            }

            color = new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f, 1f);
            return true;
        }

        private string StripLabel(string item)
        {
            // Слово либо пришло ключом ("order.word.lemon"), либо уже готовым текстом.
            return item.StartsWith("order.", System.StringComparison.Ordinal) ? _text.Get(item) : item;
        }

        private string StripValue(OrderPuzzle puzzle, string value)
        {
            // Год хранится отрицательным, а показывается — явно как «до н. э.».
            if (puzzle.ValueKey == "order.year" && int.TryParse(value, out int year))
            {
                // Negative years go through the BC key with the sign dropped, so "-300" is
                // formatted with 300.
                return year >= 0 ? year.ToString() : _text.Format("order.year.bc", -year);
            }

            // Without a ValueKey the raw value is returned unchanged.
            return string.IsNullOrEmpty(puzzle.ValueKey) ? value : _text.Format(puzzle.ValueKey, value);
        }
        #endregion
    }
}
