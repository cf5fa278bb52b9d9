/*
 * Draws the touch-aware parts of the minigame HUD. It writes control hints in the footer, putting
 * the use key in place of its words, and it sorts games into those that name their own touch
 * buttons and those whose answers are tapped. It keeps a card clear of the on-screen touch spots
 * and draws the step timer and the intro page, which can hold a digit-to-letter code table and a
 * tappable row of question counts. It also draws plain views of the sequence, circuit and pairs
 * games. State shared across frames is the lazily built `_numberPictures` and the
 * `_seenPressSerial`/`_padFlashAt` pair, which keeps a pressed pad flashing for a moment. Each
 * tappable rectangle is registered through `Tap` with a one-based `Choice`.
 */
using System.Linq;
using DralaRia.Content;
using DralaRia.Core;
using DralaRia.Game.Controls;
using DralaRia.Game.World;
using DralaRia.MiniGames.Archery;
using DralaRia.MiniGames.Area;
using DralaRia.MiniGames.Bells;
using DralaRia.MiniGames.BigFish;
using DralaRia.MiniGames.Bricks;
using DralaRia.MiniGames.Bubbles;
using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.Cave;
using DralaRia.MiniGames.ClockStop;
using DralaRia.MiniGames.Code;
using DralaRia.MiniGames.CoinRain;
using DralaRia.MiniGames.Cross;
using DralaRia.MiniGames.Darts;
using DralaRia.MiniGames.Defend;
using DralaRia.MiniGames.Drum;
using DralaRia.MiniGames.Fall;
using DralaRia.MiniGames.Flap;
using DralaRia.MiniGames.Flow;
using DralaRia.MiniGames.FoodChain;
using DralaRia.MiniGames.Frog;
using DralaRia.MiniGames.Games;
using DralaRia.MiniGames.Glide;
using DralaRia.MiniGames.Hidden;
using DralaRia.MiniGames.Hop;
using DralaRia.MiniGames.Hunt;
using DralaRia.MiniGames.Jug;
using DralaRia.MiniGames.Land;
using DralaRia.MiniGames.Link;
using DralaRia.MiniGames.Magnet;
using DralaRia.MiniGames.Maze;
using DralaRia.MiniGames.MemDuel;
using DralaRia.MiniGames.Melody;
using DralaRia.MiniGames.Merge;
using DralaRia.MiniGames.Mines;
using DralaRia.MiniGames.Nono;
using DralaRia.MiniGames.Orbit;
using DralaRia.MiniGames.Order;
using DralaRia.MiniGames.Paddles;
using DralaRia.MiniGames.Painting;
using DralaRia.MiniGames.Pantry;
using DralaRia.MiniGames.Piano;
using DralaRia.MiniGames.Pieces;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Raft;
using DralaRia.MiniGames.Robot;
using DralaRia.MiniGames.Rope;
using DralaRia.MiniGames.Runtime;
using DralaRia.MiniGames.Safe;
using DralaRia.MiniGames.Search;
using DralaRia.MiniGames.Shop;
using DralaRia.MiniGames.Slice;
using DralaRia.MiniGames.Snake;
using DralaRia.MiniGames.Spell;
using DralaRia.MiniGames.Spot;
using DralaRia.MiniGames.Stand;
using DralaRia.MiniGames.Till;
using DralaRia.MiniGames.Tower;
using DralaRia.MiniGames.Trios;
using DralaRia.MiniGames.Whack;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>The key a button names, or the words when there is no key.</summary>
        private string WithUseKey(string controls)
        {
            // With live touch controls there is no key to name, and without a `minigame.use_word`
            // entry there is nothing to look for, so the words come back unchanged.
            if (TouchControls.Live || !_text.Has("minigame.use_word"))
            {
                return controls;
            }

            var key = KeyText("input.use");
            // An empty key text would wipe the words out, so the words are kept as they are.
            if (string.IsNullOrEmpty(key))
            {
                return controls;
            }

            // The entry can list several spellings separated by '|', and each non-empty one is
            // replaced with the key text: "tap|press" with key "E" turns "press to jump" into "E
            // to jump". Empty pieces are skipped because `string.Replace` throws ArgumentException
            // for an empty old value.
            foreach (var word in _text.Get("minigame.use_word").Split('|'))
            {
                if (word.Length > 0)
                {
                    controls = controls.Replace(word, key);
                }
            }

            return controls;
        }

        /// <summary>
        /// The button names are always there to be read, even with no result
        /// (or a long one) on the other side of the same line.
        /// </summary>
        private void FooterLine(Rect rect, string text, string tail)
        {
            // Without a tail this falls through to the single-line overload, so no separator is
            // left dangling.
            if (string.IsNullOrEmpty(tail))
            {
                FooterLine(rect, text);
                return;
            }

            // Fit on one line beside the words, or the words' line when not.
            var beside = text + "   ·   " + tail;
            // The joined text is measured in the footer style. If it is wider than the rect, the
            // tail goes on a second line, and the newline sends the other overload into its
            // two-line branch.
            FooterLine(rect, _footer.CalcSize(new GUIContent(beside)).x <= rect.width ? beside : text + "\n" + tail);
        }

        private void FooterLine(Rect rect, string text)
        {
            // Two lines instead of one that clips.
            if (text.IndexOf('\n') < 0 && _footer.CalcSize(new GUIContent(text)).x <= rect.width)
            {
                // Only text with no newline that fits the width at the normal size is drawn as a
                // plain label.
                UiText.Label(rect, text, _footer);
                return;
            }

            // The two-line box is anchored to the bottom of the rect: it starts 70 above `yMax`
            // and is 66 tall, so it ends 4 above the bottom edge whatever the rect's own height.
            var twoLines = new Rect(rect.x, rect.yMax - 70, rect.width, 66);
            // The style is a copy, so wrapping, centring and shrinking never change the shared
            // `_footer` style.
            var style = new GUIStyle(_footer)
            {
                wordWrap = true,
                alignment = TextAnchor.MiddleCenter
            };
            // The font shrinks one point at a time until the wrapped height fits the 66-pixel box.
            // It stops at 17 and draws at that size even if the text still overflows.
            while (style.fontSize > 17 && style.CalcHeight(new GUIContent(text), twoLines.width) > twoLines.height)
            {
                style.fontSize -= 1;
            }

            UiText.Label(twoLines, text, style);
        }

        /// <summary>
        /// Games that name their own buttons. Everywhere else on a phone
        /// keeps the small Yes and No (or the choice number).
        /// </summary>
        private static bool OwnTouchButtons(object game)
        {
            // These are runtime type checks, so a subclass of any listed game matches as well. A
            // game that is not listed here keeps the generic Yes/No or number buttons on a phone.
            return game is ClockStopGame
                || game is FlapGame
                || game is FallGame
                || game is BricksGame
                || game is MergeGame
                || game is DefendGame
                || game is MinesGame
                || game is CodeGame
                || game is NonoGame
                || game is FlowGame
                || game is HiddenWordGame
                || game is HopGame
                || game is SliceGame
                || game is StandGame
                || game is AreaGame
                || game is JugGame
                || game is ShopGame
                || game is MelodyGame
                || game is DrumGame
                || game is SafeGame
                || game is HuntGame
                || game is BellsGame
                || game is FrogGame
                || game is PiecesGame
                || game is TriosGame
                || game is PaddlesGame
                || game is PantryGame
                || game is TowerGame
                || game is RopeGame
                || game is LandGame
                || game is CaveGame
                || game is RaftGame
                || game is OrbitGame
                || game is MagnetGame
                || game is BubblesGame
                || game is GlideGame;
        }

        /// <summary>
        /// Games whose answers are what the buttons are already for,
        /// so they get them on any device.
        /// </summary>
        private static bool TapsAnswers(object game)
        {
            // Several games above (ClockStopGame, FallGame, FlapGame and others) appear in both
            // lists, so both tests can be true for the same game.
            return game is ChoiceGame
                || game is EnglishQuizGame
                || game is CoinsGame
                || game is StaffNotesGame
                || game is NumberCodeGame
                || game is NumberMemoryGame
                || game is WordFlashGame
                || game is SpeedReadGame
                || game is WordImageGame
                || game is ReflectionGame
                || game is SequenceGame
                || game is OrderGame
                || game is CatchGame
                || game is CrossGame
                || game is WhackGame
                || game is SnakeGame
                || game is BigFishGame
                || game is CoinRainGame
                || game is DartsGame
                || game is MemDuelGame
                || game is FoodChainGame
                || game is ArcheryGame
                || game is ClockStopGame
                || game is FallGame
                || game is FlapGame
                || game is BricksGame
                || game is MergeGame
                || game is DefendGame
                || game is MinesGame
                || game is CodeGame
                || game is NonoGame
                || game is FlowGame
                || game is HiddenWordGame
                || game is HopGame
                || game is SliceGame
                || game is StandGame
                || game is AreaGame
                || game is JugGame
                || game is ShopGame
                || game is LinkGame
                || game is SearchGame
                || game is SpotGame
                || game is SpellGame
                || game is TillGame
                || game is PianoGame
                || game is RobotGame
                || game is MazeGame
                || game is PaintGame;
        }

        /// <summary>
        /// A note that has to stay on the screen (what the training shows beside
        /// it) goes under the card this still leaves free for the buttons.
        /// </summary>
        private Rect ClearOfTouchButtons(Rect card, float above)
        {
            // Without live touch controls there are no spots to avoid, and the card comes back
            // untouched.
            if (!TouchControls.Live)
            {
                return card;
            }

            // The spots are in pixels; the screen is drawn scaled to the screen
            // size, which the page is not.
            var toSpan = GUI.matrix.inverse;

            foreach (var spot in TouchControls.Instance.Spots)
            {
                // The spot centre is mapped, and its radius is scaled by the inverse matrix's x
                // scale plus a 10-unit margin. A 60-pixel radius with an inverse scale of 0.5
                // gives a reach of 30 + 10 = 40.
                var at = toSpan.MultiplyPoint3x4(new Vector3(spot.X, spot.Y, 0f));
                var reach = spot.Radius * toSpan.m00 + 10f;

                // A spot that lies entirely left or right of the card cannot overlap it and is
                // ignored.
                if (at.x + reach < card.xMin || at.x - reach > card.xMax)
                {
                    continue;
                }

                // A spot below the card's centre pulls the bottom up to just above it. A spot
                // above the centre pushes the top down below it, leaving an extra `above` for the
                // note. Each spot only tightens the card, so the order of the spots does not
                // matter.
                if (at.y > card.center.y)
                {
                    card.yMax = Mathf.Min(card.yMax, at.y - reach);
                }
                else
                {
                    card.yMin = Mathf.Max(card.yMin, at.y + reach + above);
                }
            }

            return card;
        }

        private void DrawStepClock(Rect body, IStepClock clock)
        {
            // A missing clock, or one with no positive length, draws no bar. This also keeps the
            // division below away from zero.
            if (clock == null || clock.StepClock <= 0)
            {
                return;
            }

            // The fraction of time left is clamped to 0..1. With 3 of 10 left the value is exactly
            // 0.3, which stays `Sun`; anything under 0.3 turns the bar `Wrong`.
            var left = Mathf.Clamp01((float)(clock.StepClockLeft / clock.StepClock));
            // The bar starts 80 in from the body's left and is shortened by `BottomLeftBlock`, so
            // it stays off whatever is drawn at that corner.
            var rect = new Rect(body.x + 80, body.y + 4, body.width - BottomLeftBlock, 10);
            TimeBar(rect, left, left < 0.3f ? Wrong : Sun);
        }

        private void DrawIntro(Rect body, string howToKey, object game, ActivityController activity)
        {
            // Only the number code and number memory games supply letter and word lookups. When
            // both stay null the intro is plain how-to text; otherwise it shows the code table.
            System.Func<int, string> letters = null;
            System.Func<int, string> words = null;

            if (game is NumberCodeGame code)
            {
                letters = code.Letters;
                words = code.Word;
            }
            else if (game is NumberMemoryGame memory)
            {
                letters = memory.Letters;
                words = memory.Word;
            }

            // The absolute sine gives a 0..6 pixel bounce that repeats about once a second. It
            // uses unscaled time, so it keeps moving while the game is paused.
            var bob = Mathf.Abs(Mathf.Sin(Time.unscaledTime * 3f)) * 6f;
            var use = _text.Get("minigame.press_start");
            // The pill width is measured once and used by both layouts, so the prompt is the same
            // size either way.
            var width = PillSize(KeyText("input.use"), use, _choiceSelected, 76f);
            // `answers` is zero when no question choice is shown. Both layouts subtract it to make
            // room for the choice row.
            var answers = activity.ShowsQuestionChoice
                ? QuestionChoiceHeight(body.width, activity.Choices.Length)
                : 0f;

            if (letters == null)
            {
                UiText.Label(
                    new Rect(body.x + 20, body.y + 40, body.width - 40, body.height * 0.5f),
                    _text.Get(howToKey),
                    _body);

                if (answers > 0)
                {
                    // In the plain layout the choice row ends 184 above the bottom, above the
                    // bouncing Use pill.
                    DrawQuestionChoice(new Rect(body.x, body.yMax - 184f - answers, body.width, answers), activity);
                }

                // The pill sits one `LineHeight` above the bottom and moves up by the bounce.
                Pill(new Rect(body.center.x - width / 2f, body.yMax - LineHeight - bob, width, 76),
                    KeyText("input.use"), use, _choiceSelected, Sun, true);
                return;
            }

            // The code layout uses a fixed 26-point wrapped copy of the body style, so the how-to
            // text fits the 190-pixel block above the table.
            var how = new GUIStyle(_body)
            {
                fontSize = 26,
                wordWrap = true
            };

            // At most three lines (German is the long one). Shorter, the table
            // started right under them; longer together they pushed the button
            // prompt off the screen.
            UiText.Label(
                new Rect(body.x + 10, body.y, body.width - 20, 190),
                _text.Get(howToKey),
                how);

            // The code table stops short of the choice row and the Use line
            // below it, so neither comes down onto it.
            DrawCodeTable(new Rect(body.x, body.y + 196, body.width,
                body.height - 196 - 96f - answers), letters, words);

            if (answers > 0)
            {
                // Here the choice row sits 92 above the bottom, closer than in the plain layout,
                // because the table takes the space above it.
                DrawQuestionChoice(
                    new Rect(body.x, body.yMax - 92f - answers, body.width, answers),
                    activity);
            }

            // The pill sits at a fixed 84 above the bottom, which is inside the 96 pixels the
            // table left free.
            Pill(new Rect(body.center.x - width / 2f, body.yMax - 84 - bob, width, 76),
                KeyText("input.use"), use, _choiceSelected, Sun, true);
        }

        /// <summary>Every answer in one row, or each of them on its own under the line.</summary>
        private bool QuestionChoiceInOneRow(float width, int count)
        {
            // A single row needs the label width plus 20, plus each chip's width and a 10-pixel
            // gap. A 150-wide label and five touch chips need 170 + 5 × 140 = 870.
            return _choice.CalcSize(new GUIContent(_text.Get("minigame.questions"))).x + 20f
                + count * (QuestionChipWidth + 10f) <= width;
        }

        private float QuestionChoiceHeight(float width, int count)
        {
            // The height is `CardDot` for one row, or 82 when the label sits above the chips, plus
            // the chip height. It has to agree with what `DrawQuestionChoice` lays out.
            return (QuestionChoiceInOneRow(width, count) ? CardDot : 82f) + QuestionChipHeight;
        }

        /// <summary>
        /// Touch text gets larger chips, which makes the one-row test fail sooner on narrow
        /// screens.
        /// </summary>
        private float QuestionChipWidth => _touchText ? 130f : 86f;

        private float QuestionChipHeight => _touchText ? 84f : 54f;

        private void DrawQuestionChoice(Rect row, ActivityController activity)
        {
            var text = _text.Get("minigame.questions");
            var label = _choice.CalcSize(new GUIContent(text)).x + 20;
            var values = activity.Choices;
            var count = values.Length;
            var chip = QuestionChipWidth;
            var chipHeight = QuestionChipHeight;
            var y = row.y + 8;
            float x;

            if (QuestionChoiceInOneRow(row.width, count))
            {
                // The label and the chips are centred together as one strip. The trailing 10-pixel
                // gap counts in the width, so the strip sits 5 pixels left of true centre.
                x = row.center.x - (label + count * (chip + 10f)) / 2f;
                UiText.Label(new Rect(x, y, label, chipHeight), text, _choice);
                x += label;
            }
            else
            {
                // "How true is X...?" is one long line; it goes centred above
                // the numbers instead of cutting into them on the left.
                var style = new GUIStyle(_choice)
                {
                    alignment = TextAnchor.MiddleCenter
                };

                // The centred label shrinks two points at a time until it fits the row width, down
                // to a floor of 16.
                while (style.fontSize > 16 && style.CalcSize(new GUIContent(text)).x > row.width)
                {
                    style.fontSize -= 2;
                }

                UiText.Label(new Rect(row.x, y, row.width, 54), text, style);
                // The chips start 60 below the label's top, leaving the 54-pixel label and a small
                // gap above them.
                y += 60;

                // Chips narrow so that `count` of them with 10-pixel gaps fit the row. With a
                // 500-wide row and five chips, (500 - 40) / 5 = 92 replaces the touch width of
                // 130.
                chip = Mathf.Min(chip, (row.width - (count - 1) * 10f) / count);
                // This centring leaves out the trailing gap, so stacked chips are exactly centred.
                x = row.center.x - (count * (chip + 10f) - 10f) / 2f;
            }

            for (var i = 0; i < count; i++)
            {
                // `QuestionChoice` is compared as a zero-based index, while the tap below reports
                // it one-based.
                var selected = i == activity.QuestionChoice;
                var rect = new Rect(x + i * (chip + 10), y, chip, chipHeight);
                Panel(rect, selected ? Sun : new Color(1, 1, 1, 0.1f));
                UiText.Label(rect, values[i].ToString(), new GUIStyle(selected ? _choiceSelected : _choice)
                {
                    alignment = TextAnchor.MiddleCenter
                });

                // Tapping chip i sends `Choice` i + 1, the same number a number key would give for
                // that answer.
                Tap(rect, new TapAction { Choice = i + 1 });
            }

            // The last score appears under the chips only after a run that asked at least one
            // question.
            if (activity.LastQuestions > 0)
            {
                UiText.Label(new Rect(row.x, y + chipHeight + 4f, row.width, 30),
                    _text.Format("minigame.last_score",
                        activity.LastCorrect.ToString(), activity.LastQuestions.ToString()),
                    new GUIStyle(_footer) { alignment = TextAnchor.MiddleCenter });
            }
        }

        private void DrawCodeTable(Rect area, System.Func<int, string> letters, System.Func<int, string> words)
        {
            // The number pictures are built on first use and then kept in the field for later
            // frames.
            if (_numberPictures == null)
            {
                _numberPictures = new NumberPictures();
            }

            var digit = new GUIStyle(_tag)
            {
                alignment = TextAnchor.MiddleLeft,
                normal = { textColor = Color.white }
            };

            var letter = new GUIStyle(_tag)
            {
                alignment = TextAnchor.MiddleRight,
                normal = { textColor = Sun }
            };

            var name = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter };

            // The ten digits form 5 columns by 2 rows. The width subtracts 40 for four 10-pixel
            // gaps and the height subtracts 10 for the single row gap.
            var columns = 5;

            var cellWidth = (area.width - 40) / columns;
            var cellHeight = (area.height - 10) / 2;

            for (var number = 0; number <= 9; number++)
            {
                // Digits go left to right, then down: 7 lands in column 2 of row 1.
                var cell = new Rect(
                    area.x + (number % columns) * (cellWidth + 10),
                    area.y + (number / columns) * (cellHeight + 10),
                    cellWidth,
                    cellHeight);

                Panel(cell, new Color(1f, 1f, 1f, 0.08f));

                var label = new Rect(cell.x + 14, cell.y + 4, cell.width - 28, 40);
                UiText.Label(label, number.ToString(), digit);

                // The letter text is right-aligned after a `PictureNameHeight` offset. Its font is
                // reset to the tag size for every cell, because the style is shared and would
                // otherwise keep the previous cell's shrinking.
                var symbol = "= " + letters(number);
                var symbolRect = new Rect(label.x + PictureNameHeight, label.y, label.width - PictureNameHeight, label.height);
                letter.fontSize = _tag.fontSize;
                while (letter.fontSize > 14 && letter.CalcSize(new GUIContent(symbol)).x > symbolRect.width)
                {
                    letter.fontSize -= 2;
                }

                UiText.Label(symbolRect, symbol, letter);

                // The picture area runs from under the digit line to 84 short of the cell height,
                // which leaves room for the name strip at the bottom.
                var hintRect = new Rect(cell.x + 8, label.yMax + 2, cell.width - 16, cell.height - 84);

                var texture = _numberPictures.Get(number);
                // A missing picture only skips the image; the digit, letter and name are still
                // drawn.
                if (texture != null)
                {
                    // Fit the widest 16:10 rectangle that fits.
                    var width = Mathf.Min(hintRect.width, hintRect.height * 1.6f);
                    // With a 200×100 area the width is min(200, 160) = 160 and the height 100, so
                    // the picture fills the height and is centred across.
                    var height = width / 1.6f;
                    GUI.DrawTexture(
                        new Rect(hintRect.center.x - width / 2f, hintRect.center.y - height / 2f, width, height),
                        texture,
                        ScaleMode.StretchToFill);
                }

                // The name strip is anchored 38 above the cell bottom and centred under the
                // picture.
                UiText.Label(new Rect(cell.x, cell.yMax - 38, cell.width, PictureNameHeight), words(number), name);
            }
        }

        private void DrawSequencePlain(Rect body, SequenceGame game, ActivityController activity)
        {
            // A new press serial means a pad was just pressed. Storing the time here, before
            // `flashing` is worked out, lets that pad glow for 0.22 s even after `LitPad` moves
            // on.
            if (game.PressSerial != _seenPressSerial)
            {
                _seenPressSerial = game.PressSerial;
                _padFlashAt = Time.unscaledTime;
            }

            DrawStatus(new Rect(body.x, body.y, body.width, 56), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);

            // The best-sequence line appears only once a best score above zero exists.
            if (game.Best > 0)
            {
                UiText.Label(
                    new Rect(body.x, body.y + 96, body.width, OptionChipSize),
                    _text.Format("minigame.best_sequence", game.Best.ToString()),
                    _footer);
            }

            // Pads are 24% of the body height, capped at 170, so they stay square on tall screens.
            var pad = Mathf.Min(body.height * 0.24f, 170);
            var center = new Vector2(body.center.x, body.y + 110 + (body.height - LineHeight) / 2f);
            // The offsets run up, right, down, left. Pad i uses `PadColors[i]`, shows number i + 1
            // and answers `Choice` i + 1.
            var offsets = new[]
            {
                new Vector2(0, -1), new Vector2(1, 0), new Vector2(0, 1), new Vector2(-1, 0),
            };

            // Pad numbers appear only for keyboard and mouse play without live touch, where number
            // keys press the pads.
            var keyboard = _input != null && _input.UsesKeyboardMouse && !TouchControls.Live;
            // -1 matches no pad, so nothing flashes once 0.22 s have passed.
            var flashing = Time.unscaledTime - _padFlashAt < 0.22f ? game.LastPressedPad : -1;

            for (var i = 0; i < 4; i++)
            {
                var lit = game.LitPad == i || flashing == i;
                // A lit pad grows by 12% and gets a translucent halo 14 pixels wider on each side.
                // Centres are 1.08 pads apart, so unlit pads keep a gap between them.
                var size = lit ? pad * 1.12f : pad;
                var at = center + offsets[i] * (pad * 1.08f);
                var rect = new Rect(at.x - size / 2f, at.y - size / 2f, size, size);
                var color = PadColors[i];

                if (lit)
                {
                    Panel(
                        new Rect(rect.x - 14, rect.y - 14, rect.width + 28, rect.height + 28),
                        new Color(color.r, color.g, color.b, 0.35f));
                }

                Panel(
                    rect,
                    lit ? Color.Lerp(color, Color.white, 0.35f) : new Color(color.r * CardPopSeconds, color.g * CardPopSeconds, color.b * 0.6f, 0.95f),
                    !lit);

                // The number the key under it presses, where a key does press.
                if (keyboard)
                {
                    UiText.Label(rect, (i + 1).ToString(), _tag);
                }

                Tap(rect, new TapAction { Choice = i + 1 });
            }

            // One dot per step of the round, filled for the steps already repeated.
            if (game.Current == SequenceGame.Step.Showing
                || game.Current == SequenceGame.Step.Input
                || game.Current == SequenceGame.Step.Waiting)
            {
                // Each dot gets at most 28 pixels, or less when the round is long. `Mathf.Max(1,
                // …)` guards the division when the round length is zero.
                var dots = game.RoundLength;
                var dot = Mathf.Min(28f, body.width / Mathf.Max(1, dots));
                var mark = dot * 0.64f;
                var startX = body.center.x - dots * dot / 2f;

                for (var i = 0; i < dots; i++)
                {
                    // Dots before `Repeated` are filled with `Done`; the rest stay faint.
                    Panel(
                        new Rect(startX + i * dot, body.yMax - 40, mark, mark),
                        i < game.Repeated ? Done : new Color(1, 1, 1, 0.2f));
                }
            }
        }

        private void DrawCircuitPlain(Rect body, CircuitGame game, ActivityController activity)
        {
            DrawStatus(new Rect(body.x, body.y, body.width, 56), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);

            var turns = _text.Format("minigame.turns_left", game.TurnsLeft.ToString());
            UiText.Label(
                new Rect(body.x, body.y + 96, body.width, OptionChipSize),
                turns,
                game.TurnsLeft <= 2 ? _missionTitle : _small);

            // The cell size leaves 260 pixels of width for the battery and lamp, 110 of height for
            // the header, and is capped at 130. A 5×4 board in a 1000×700 body gives min(148,
            // 147.5, 130) = 130.
            var cell = Mathf.Min(
                (body.width - 260f) / game.Width,
                (body.height - 110) / game.Height,
                130);

            // The board is centred across the body and placed in the space below an 80-pixel
            // header.
            var board = new Vector2(
                body.center.x - cell * game.Width / 2f,
                body.y + 80 + (body.height - 80 - cell * game.Height) / 2f);

            // Wire thickness is a fifth of a cell, for the side wires and the tile arms alike.
            var wire = cell * 0.2f;

            // The battery and the lamp go beside the board, each centred on the
            // line at the side of its own row, so it is plain which end of
            // which wire is which before anything has been turned.
            {
                // The battery is centred on the source row's midline, left of the board. A short
                // always-live bar joins it to the board's left edge, overlapping each end by 4
                // pixels.
                var batteryY = board.y + (game.SourceRow + 0.5f) * cell;
                var battery = new Rect(board.x - cell * 1.1f, batteryY - cell * 0.35f, cell * 0.7f, cell * 0.7f);

                Bar(new Rect(battery.xMax - 4, batteryY - wire / 2f, board.x - battery.xMax + 8, wire), Current);

                Panel(battery, new Color(0.3f, 0.8f, 0.42f), true);
                UiText.Label(battery, "+", _tag);

                // The lamp sits past the board's right edge on the lamp row. Its stub wire shows
                // `Current` only while the lamp is lit.
                var lampY = board.y + (game.LampRow + 0.5f) * cell;
                var lit = game.LampLit;
                var lamp = new Rect(board.x + (game.Width) * cell + cell * 0.4f, lampY - cell * 0.35f, cell * 0.7f, cell * 0.7f);

                Bar(new Rect(board.x + (game.Width) * cell - 4, lampY - wire / 2f, cell * 0.4f + 8, wire), lit ? Current : Wire);

                if (lit)
                {
                    // The glow pulses by ±8% of its radius, about once a second.
                    var pulse = 1f + Mathf.Sin(Time.unscaledTime * 6f) * 0.08f;
                    var glow = cell * 0.7f * pulse;
                    Panel(
                        new Rect(lamp.center.x - glow, lamp.center.y - glow, glow * 2, glow * 2),
                        new Color(1f, RightPopTime, 0.4f, 0.3f));
                }

                Panel(
                    lamp,
                    lit ? new Color(1f, 0.92f, 0.45f) : new Color(0.32f, 0.34f, 0.44f),
                    true);
            }

            for (var y = 0; y < game.Height; y++)
            {
                for (var x = 0; x < game.Width; x++)
                {
                    var rect = new Rect(board.x + x * cell, board.y + y * cell, cell, cell);
                    // The cursor frame shows only while the game is in its Solving step.
                    var selected = x == game.CursorX && y == game.CursorY && game.Current == CircuitGame.Step.Solving;

                    if (selected)
                    {
                        Panel(
                            new Rect(rect.x - 2, rect.y - 2, rect.width + 4, rect.height + 4),
                            Sun);
                    }

                    Panel(new Rect(rect.x + 5, rect.y + 5, rect.width - 10, rect.height - 10), Tile);

                    // The tile is a bit mask of arms, read from the bars below: 1 up, 2 right, 4
                    // down, 8 left. So 5 is a straight vertical wire and 0 is an empty tile.
                    var shape = game.Tile(x, y);
                    if (shape == 0)
                    {
                        continue;
                    }

                    // Every arm of a tile takes one colour, depending on whether that tile is
                    // powered.
                    var live = game.IsPowered(x, y) ? Current : Wire;
                    var center = rect.center;
                    var half = cell / 2f;

                    if ((shape & 1) != 0)
                    {
                        Bar(new Rect(center.x - wire / 2f, rect.y, wire, half + wire / 2f), live);
                    }

                    if ((shape & 4) != 0)
                    {
                        Bar(new Rect(center.x - wire / 2f, center.y - wire / 2f, wire, half + wire / 2f), live);
                    }

                    if ((shape & 8) != 0)
                    {
                        Bar(new Rect(rect.x, center.y - wire / 2f, half + wire / 2f, wire), live);
                    }

                    if ((shape & 2) != 0)
                    {
                        Bar(new Rect(center.x - wire / 2f, center.y - wire / 2f, half + wire / 2f, wire), live);
                    }

                    // A square hub 1.6 wires wide covers the centre, so the arms meet without
                    // gaps.
                    Bar(new Rect(center.x - wire * 0.8f, center.y - wire * 0.8f, wire * 1.6f, wire * 1.6f), live);
                }
            }
        }

        private void DrawPairsPlain(Rect body, PairsGame game, ActivityController activity)
        {
            DrawStatus(new Rect(body.x, body.y, body.width, 56), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);

            // The tries run down in the reading table's row. Between rounds no
            // table is laid out yet, so there is nothing to count there.
            if (game.Current != PairsGame.Step.Waiting && game.Current != PairsGame.Step.Done)
            {
                var tries = _text.Format("minigame.tries_left", game.TriesLeft.ToString());
                UiText.Label(
                    new Rect(body.x, body.y + 96, body.width, OptionChipSize),
                    tries,
                    game.TriesLeft <= 2 ? _missionTitle : _small);
            }

            // With no cards laid out there is no grid to size, and returning here avoids dividing
            // by zero rows.
            if (game.CardCount == 0)
            {
                return;
            }

            // The grid starts 140 down, below the status, the progress and the tries row.
            var top = body.y + 140;
            // Cards stay square: the smaller of the per-column width and the per-row height,
            // capped at 170.
            var cell = Mathf.Min(
                body.width / game.Width,
                (body.yMax - top) / game.Height,
                170);

            var origin = new Vector2(
                body.center.x - cell * game.Width / 2f,
                top + (body.yMax - top - cell * game.Height) / 2f);

            for (var i = 0; i < game.CardCount; i++)
            {
                // Cards are placed row by row: with a width of 4, card 7 goes to column 3 of row
                // 1.
                var rect = new Rect(
                    origin.x + (i % game.Width) * cell,
                    origin.y + (i / game.Width) * cell,
                    cell,
                    cell);

                // An 8% inset on each side leaves the gap between neighbouring cards.
                var card = new Rect(
                    rect.x + cell * 0.08f,
                    rect.y + cell * 0.08f,
                    cell * 0.84f,
                    cell * 0.84f);

                // The cursor frame shows while choosing and during a mismatch, so the player can
                // still see the selected card while a wrong pair is shown.
                if (i == game.Cursor && (game.Current == PairsGame.Step.Choosing || game.Current == PairsGame.Step.Mismatch))
                {
                    Panel(
                        new Rect(card.x - 6, card.y - 6, card.width + 12, card.height + 12),
                        Sun);
                }

                // A face-down card shows only the back and a "?", so its symbol is never drawn.
                if (!game.IsFaceUp(i))
                {
                    Panel(card, CardBack, true);
                    UiText.Label(card, "?", _resultTitle);
                    continue;
                }

                // `GUI.color` is saved, so the dimming of matched cards does not spread to the
                // next card.
                var saved = GUI.color;

                // Matched cards are dimmed to 45% alpha only while choosing, so a fresh match
                // shows at full strength first.
                if (game.IsMatched(i) && game.Current == PairsGame.Step.Choosing)
                {
                    GUI.color = new Color(1, 1, 1, 0.45f);
                }

                Panel(card, GreyboxPalette.White, true);
                CardFace(card, game.Symbol(i));

                GUI.color = saved;
            }
        }

        private void CardFace(Rect card, int symbol)
        {
            // The colour comes from `symbol` modulo the palette length.
            var color = CardColors[symbol % CardColors.Length];
            var center = card.center;
            var blob = card.width * 0.3f;

            // Thirty-six distinct faces: six colours by six shapes, cycling shape
            // first so neighbouring indices still differ in colour.
            var shape = (symbol % 6 + symbol / CardColors.Length) % 6;

            // With six colours, symbol 7 gets colour 1 and shape (1 + 1) % 6 = 2, while symbol 1
            // gets colour 1 and shape 1, so the two differ in shape.
            switch (shape)
            {
                case 0:
                    // Shape 0 is a full circle.
                    Dot(new Rect(center.x - blob, center.y - blob, blob * 2, blob * 2), color);
                    break;

                case 1:
                    // Shape 1 is a square a little smaller than the circle.
                    Bar(new Rect(center.x - blob * 0.85f, center.y - blob * 0.85f, blob * 1.7f, blob * 1.7f), color);
                    break;

                case 2:
                    // Shape 2 is a circle with a white centre, which reads as a ring.
                    Dot(new Rect(center.x - blob, center.y - blob, blob * 2, blob * 2), color);
                    Dot(new Rect(center.x - blob * 0.5f, center.y - blob * 0.5f, blob, blob), GreyboxPalette.White);
                    break;

                case 3:
                    // Shape 3 is a plus sign made of two crossing bars.
                    Bar(new Rect(center.x - blob, center.y - blob * 0.28f, blob * 2, blob * 0.56f), color);
                    Bar(new Rect(center.x - blob * 0.28f, center.y - blob, blob * 0.56f, blob * 2), color);
                    break;

                case 4:
                    // Shape 4 is four small circles placed around the centre.
                    Dot(new Rect(center.x - blob, center.y - blob * 0.5f, blob, blob), color);
                    Dot(new Rect(center.x, center.y - blob * 0.5f, blob, blob), color);
                    Dot(new Rect(center.x - blob * 0.5f, center.y - blob * TouchTextBoost, blob, blob), color);
                    Dot(new Rect(center.x - blob * 0.5f, center.y + blob * 0.2f, blob, blob), color);
                    break;

                default:
                    // Any other value draws three horizontal stripes, 0.7 blob apart.
                    for (var bar = -1; bar <= 1; bar++)
                    {
                        Bar(new Rect(center.x - blob, center.y + bar * blob * 0.7f - blob * 0.2f,
                            blob * 2, blob * 0.4f), color);
                    }
                    break;
            }
        }

        /// <summary>A circle fits a card pair better than any square shape.</summary>
        private void Dot(Rect rect, Color color)
        {
            // Drawing happens only on Repaint events and only when the circle texture exists;
            // layout and input passes return at once.
            if (Event.current.type != EventType.Repaint || _circleTexture == null)
            {
                return;
            }

            var saved = GUI.color;
            // The given alpha is multiplied by the current GUI alpha, so dimmed matched cards keep
            // their circles dimmed. The saved colour is restored afterwards.
            GUI.color = new Color(color.r, color.g, color.b, color.a * saved.a);
            GUI.DrawTexture(rect, _circleTexture);
            GUI.color = saved;
        }
    }
}
