/*
 * Draws two mini-game screens with Unity's immediate-mode GUI: the paddles game, in a picture
 * version with a colored-panel fallback, and a plain version of the painting game. Each draw
 * method reads the game object's state on every GUI event and lays out, top to bottom, a status
 * strip, progress, a question box, a help line and a play area. While the game is in its play or
 * choosing step, these methods also send taps or pointer positions back to it. The picture version
 * of paddles keeps _pad* fields between calls to spot step changes and bounces, time its
 * animations and play each sound once. Game positions are fractions of the play area and are
 * multiplied by its size inside a GUI group.
 */
using System;
using DralaRia.Content;
using DralaRia.Game.Controls;
using DralaRia.Game.Interaction;
using DralaRia.Missions;
using DralaRia.MiniGames;
using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.Maze;
using DralaRia.MiniGames.Order;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>The paddles mini-game in colored panels for the signs, the wall, the paddles and the puck -
        /// the fallback when the picture set is missing.</summary>
        private void DrawPaddlesPlain(Rect body, DralaRia.MiniGames.Paddles.PaddlesGame game,
            ActivityController activity)
        {
            // Stamps the current frame count into TouchControls.FollowsFingerFrame each time this
            // screen is drawn.
            DralaRia.Game.Controls.TouchControls.FollowsFingerFrame = Time.frameCount;
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            CatchRound round = game.Round;
            // Only the status strip and progress are drawn when there is no round or the game has
            // reached Done.
            if (round == null || game.Current == DralaRia.MiniGames.Paddles.PaddlesGame.Step.Done ||
                game.Current == DralaRia.MiniGames.Paddles.PaddlesGame.Step.Done)
            {
                return;
            }

            // The shared question style is built from _resultTitle on first use, and any later
            // screen that uses it reuses it.
            if (_catchAsk == null)
            {
                _catchAsk = new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            }

            bool moving = game.Current == DralaRia.MiniGames.Paddles.PaddlesGame.Step.Playing;
            bool scoring = game.Current == DralaRia.MiniGames.Paddles.PaddlesGame.Step.Right;
            bool missed = game.Current == DralaRia.MiniGames.Paddles.PaddlesGame.Step.Wrong;
            float top = body.y + 70f;
            string question = Resolve(round.PromptKey, round.PromptArgs);
            Rect ask = new Rect(body.x + 30f, top, body.width - 60f, _upright ? 120f : 84f);
            // This 28-point copy is used only to measure the text; the label is drawn with the
            // style FitStyle returns.
            GUIStyle askStyle = new GUIStyle(_catchAsk) { fontSize = 28 };
            // The box grows to fit the text but is capped, and it never shrinks below its base
            // height. Upright, with a base of 120: measured text of 180 gives 180+20=200; measured
            // text of 300 is capped at 220.
            ask.height = Mathf.Max(ask.height, Mathf.Min(
                askStyle.CalcHeight(new GUIContent(question ?? string.Empty), ask.width - 32f) + 20f,
                _upright ? 220f : 130f));
            Panel(new Rect(ask.x - 5f, ask.y - 5f, ask.width + 10f, ask.height + 10f), Sun, true);
            Panel(ask, Ink, false);
            Rect askText = new Rect(ask.x + 16f, ask.y + 4f, ask.width - 32f, ask.height - 8f);
            UiText.Label(askText, question, FitStyle(_catchAsk, question, askText));
            top = ask.yMax + 8f;
            // In the play step, before the puck starts, this shows the start prompt, using the
            // touch variant when touch is live. Once the puck moves and there is at least one
            // miss, it shows the miss count out of 3. Otherwise, including the Right and Wrong
            // steps, it shows the turn text.
            string help = moving && !game.Moving
                ? _text.Get(DralaRia.Game.Controls.TouchControls.Live ? "paddles.go.touch" : "paddles.go")
                : game.Misses > 0 && moving
                    ? _text.Format("paddles.misses", game.Misses.ToString(), 3.ToString())
                    : _text.Get("paddles.turn");
            Rect helpRect = new Rect(body.x + 30f, top, body.width - 60f, PictureNameHeight);
            UiText.Label(helpRect, help, FitStyle(new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 24 }, help, helpRect));
            top = helpRect.yMax + 6f;
            // The wall takes the rest of the body but is at least 260 pixels tall, so on a short
            // body it reaches past body.yMax.
            Rect wall = new Rect(body.x + 20f, top, body.width - 40f, Mathf.Max(260f, body.yMax - top - 6f));
            // The frame colour shows the step: Ink while playing, Done after a score, Wrong
            // otherwise.
            Panel(wall, moving ? Ink : scoring ? Done : Wrong, true);
            Bar(new Rect(wall.x + 4f, wall.y + 4f, wall.width - 8f, wall.height - 8f), new Color(0.1f, 0.2f, 0.18f));
            if (moving)
            {
                // With touch, the wall is cut into PaddlesTapColumns equal vertical strips, and
                // each strip is a tap with a 1-based option. With 5 columns on a 1000-pixel wall,
                // each strip is 200 pixels wide and the third strip sends option 3.
                if (DralaRia.Game.Controls.TouchControls.Live)
                {
                    float cell = wall.width / PaddlesTapColumns;
                    for (int column = 0; column < PaddlesTapColumns; column++)
                    {
                        Tap(new Rect(wall.x + column * cell, wall.y, cell, wall.height),
                            new DralaRia.Game.Controls.TapAction { Option = column + 1 });
                    }
                }
                else if (Event.current.type == EventType.Repaint && wall.Contains(Event.current.mousePosition))
                {
                    // On Repaint only, so once per frame, the pointer's x becomes a fraction of
                    // the wall width. A pointer 250 pixels into a 1000-pixel wall sends 0.25.
                    game.Follow((Event.current.mousePosition.x - wall.x) / wall.width);
                }
            }

            // Everything up to EndGroup is placed relative to the wall's top-left corner and
            // clipped to the wall.
            GUI.BeginGroup(wall);
            float lane = wall.width / 3f;
            float signHeight = Mathf.Clamp(wall.height * 0.15f, 56f, 110f);
            GUIStyle signStyle = new GUIStyle(_small)
            {
                alignment = TextAnchor.MiddleCenter, fontSize = 28, fontStyle = FontStyle.Bold, wordWrap = true
            };
            signStyle.normal.textColor = CellInk;
            // Rim priority: Done on the good goal after a score, Wrong on the mistaken goal after
            // a miss, Sun on the good goal after a miss, and otherwise the goal's own PaddlesInk
            // colour.
            for (int g = 0; g < 3; g++)
            {
                Rect sign = new Rect(g * lane + 5f, 6f, lane - 10f, signHeight);
                bool celebrate = missed && g == game.GoodGoal;
                Color rim = scoring && g == game.GoodGoal ? Done : missed && g == game.Mistake ? Wrong
                    : celebrate ? Sun : PaddlesInk[g];
                Panel(new Rect(sign.x - 3f, sign.y - 3f, sign.width + 6f, sign.height + 6f), rim, false);
                Panel(new Rect(sign.x + 3f, sign.y + 3f, sign.width - 6f, sign.height - 6f), new Color(0.95f, 0.96f,
                    0.98f), false);
                // A null label is drawn as empty text.
                string label = game.Labels[g] ?? string.Empty;
                Rect labelRect = new Rect(sign.x + 8f, sign.y + 5f, sign.width - 16f, sign.height - 10f);
                UiText.Label(labelRect, label, FitStyle(signStyle, label, labelRect));
            }

            // A faint horizontal line is drawn 56% of the way down the wall.
            Bar(new Rect(8f, wall.height * 0.56f, wall.width - 16f, 3f), new Color(1f, 1f, 1f, 0.14f));
            float paddleHeight = Mathf.Clamp(wall.height * 0.03f, 12f, 22f);
            float paddleWidth = wall.width * 0.2f;
            // The server paddle ends 4 pixels above the line at 24% of the wall height. For a wall
            // 500 high: height is clamp(15, 12, 22)=15 and top is 120-15-4=101.
            float paddleTop = 0.24f * wall.height - paddleHeight - 4f;
            // ServerX is a fraction of the wall width; the paddle is centred on it and is 20% of
            // the wall wide.
            Panel(new Rect((float)game.ServerX * wall.width - paddleWidth / 2f, paddleTop,
                paddleWidth, paddleHeight), new Color(0.85f, 0.88f, 0.94f), false);
            // The paddle, split in the goals' colors.
            float half = (float)game.Half * wall.width;
            // PaddleX and Half are fractions of the width, so the paddle spans PaddleX±Half. Its
            // top is RightPopTime times the wall height, so RightPopTime is used here as a
            // vertical fraction.
            Rect paddle = new Rect((float)game.PaddleX * wall.width - half, RightPopTime * wall.height, 2f * half,
                paddleHeight);
            // The paddle is cut into three equal pieces; each piece except the last is 2 pixels
            // narrower, which leaves a gap between colours.
            float cut = paddle.width / 3f;
            for (int g = 0; g < 3; g++)
            {
                Panel(new Rect(paddle.x + g * cut, paddle.y, cut - (g < 2 ? 2f : 0f), paddle.height), PaddlesInk[g], false);
            }

            float puck = Mathf.Clamp(wall.width * 0.022f, 12f, 22f);
            // The puck takes the target goal's colour when Target is non-negative, and white
            // otherwise. It turns Done after a score, and Wrong after a miss where game.Missed is
            // false.
            Color wanted = game.Target >= 0 ? PaddlesInk[game.Target] : Color.white;
            Dot(new Rect((float)game.BallX * wall.width - puck, (float)game.BallY * wall.height - puck,
                2f * puck, 2f * puck), scoring ? Done : missed && !game.Missed ? Wrong : wanted);
            GUI.EndGroup();
        }

        private void DrawPaddles(Rect body, DralaRia.MiniGames.Paddles.PaddlesGame game,
            ActivityController activity)
        {
            // The picture version is used only when the goal_blue and puck pictures load.
            // MiniBackdrop is called only after both exist, and if it returns false the plain
            // version is drawn instead.
            if (MiniArt.Get(PaddlesArt, "goal_blue") == null || MiniArt.Get(PaddlesArt, "puck") == null ||
                !MiniBackdrop(body, PaddlesArt, "background"))
            {
                DrawPaddlesPlain(body, game, activity);
                return;
            }

            DralaRia.Game.Controls.TouchControls.FollowsFingerFrame = Time.frameCount;
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            CatchRound round = game.Round;
            if (round == null || game.Current == DralaRia.MiniGames.Paddles.PaddlesGame.Step.Done ||
                game.Current == DralaRia.MiniGames.Paddles.PaddlesGame.Step.Done)
            {
                return;
            }

            if (_catchAsk == null)
            {
                _catchAsk = new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            }

            // Unscaled time keeps the pulses and wobbles running whatever Time.timeScale is.
            float now = Time.unscaledTime;
            // Records a step change and its time; every pulse below measures from this time. The
            // sound plays once per change: a burst on a score, and on a miss a fall when
            // game.Missed is true or a thud otherwise.
            if (game.Current != _padStep)
            {
                _padStep = game.Current;
                _padStepAt = now;
                if (game.Current == DralaRia.MiniGames.Paddles.PaddlesGame.Step.Right)
                {
                    ArtSound.Play("fx.burst", 0.6f, 1f, 0.06f);
                }
                else if (game.Current == DralaRia.MiniGames.Paddles.PaddlesGame.Step.Wrong)
                {
                    ArtSound.Play(game.Missed ? "fx.fall" : "fx.thud", 0.6f, 1f, 0.06f);
                }
            }

            // Moving is compared only on Repaint, so a start of movement is heard once and not
            // once per GUI event. The whoosh plays only when the puck starts moving during the
            // play step.
            if (Event.current.type == EventType.Repaint && game.Moving != _padMoving)
            {
                _padMoving = game.Moving;
                if (game.Moving && game.Current == DralaRia.MiniGames.Paddles.PaddlesGame.Step.Playing)
                {
                    ArtSound.Play("fx.whoosh", 0.45f, 1.2f, 0.06f);
                }
            }

            // Seconds since the last step change; this drives the rim pulses, the frame blink and
            // the score-burst fade.
            float since = now - _padStepAt;
            bool moving = game.Current == DralaRia.MiniGames.Paddles.PaddlesGame.Step.Playing;
            bool missed = game.Current == DralaRia.MiniGames.Paddles.PaddlesGame.Step.Wrong;
            bool scoring = game.Current == DralaRia.MiniGames.Paddles.PaddlesGame.Step.Right;
            float top = body.y + 74f;
            string question = Resolve(round.PromptKey, round.PromptArgs);
            // The question box is at most 1200 pixels wide and is centred in the body.
            float askWidth = Mathf.Min(1200f, body.width - 60f);
            Rect ask = new Rect(body.center.x - askWidth / 2f, top, askWidth, _upright ? 120f : 84f);
            GUIStyle askStyle = new GUIStyle(_catchAsk) { fontSize = 28 };
            ask.height = Mathf.Max(ask.height, Mathf.Min(
                askStyle.CalcHeight(new GUIContent(question ?? string.Empty), ask.width - 32f) + 20f,
                _upright ? 220f : 130f));
            WoodSign(ask, question, 32);
            top = ask.yMax + 10f;
            string help = moving && !game.Moving
                ? _text.Get(DralaRia.Game.Controls.TouchControls.Live
                    ? "paddles.go.touch"
                    : "paddles.go")
                : game.Misses > 0 && moving
                    ? _text.Format("paddles.misses", game.Misses.ToString(), 3.ToString())
                    : _text.Get("paddles.turn");
            // The help line turns pink once a miss has been counted during play.
            OutlinedLabel(new Rect(body.x + 30f, top, body.width - 60f, 40f), help, 30,
                game.Misses > 0 && moving ? new Color(1f, 0.8f, 0.75f) : Color.white);
            // The next row starts SlotHeight lower, not 40 pixels lower as the label's height
            // would suggest.
            top += SlotHeight;
            Rect wall = new Rect(body.x + 20f, top, body.width - 40f, Mathf.Max(260f, body.yMax - top - 10f));
            // The frame is near-white while playing and Done after a score. Otherwise it is Wrong
            // with an alpha of 0.7+0.3·sin(since·10), which blinks between 0.4 and 1.0.
            Color goldenFrame = moving ? new Color(0.95f, 0.97f, 1f, 0.95f)
                : scoring ? Done : new Color(Wrong.r, Wrong.g, Wrong.b, 0.7f + 0.3f * Mathf.Sin(since * 10f));
            Panel(new Rect(wall.x - 6f, wall.y - 6f, wall.width + 12f, wall.height + 12f),
                new Color(0.35f, 0.45f, 0.85f, 0.9f), true);
            Panel(new Rect(wall.x - 2f, wall.y - 2f, wall.width + 4f, wall.height + 4f), goldenFrame, false);
            ArtCropped(wall, MiniArt.Get(PaddlesArt, "background"), new Rect(0.17f, 0.24f,
                0.27f, 0.5f), Color.white);
            // Input works as in the plain version: taps on touch strips, or the pointer fraction
            // sent to Follow on Repaint.
            if (moving)
            {
                if (DralaRia.Game.Controls.TouchControls.Live)
                {
                    float cell = wall.width / PaddlesTapColumns;
                    for (int column = 0; column < PaddlesTapColumns; column++)
                    {
                        Tap(new Rect(wall.x + column * cell, wall.y, cell, wall.height),
                            new DralaRia.Game.Controls.TapAction { Option = column + 1 });
                    }
                }
                else if (Event.current.type == EventType.Repaint && wall.Contains(Event.current.mousePosition))
                {
                    game.Follow((Event.current.mousePosition.x - wall.x) / wall.width);
                }
            }

            GUI.BeginGroup(wall);
            float lane = wall.width / 3f;
            // Signs here are 17% of the wall height, clamped to 64–130 pixels.
            float signHeight = Mathf.Clamp(wall.height * 0.17f, 64f, 130f);
            GUIStyle signStyle = new GUIStyle(_small)
            {
                alignment = TextAnchor.MiddleCenter, fontSize = 28, fontStyle = FontStyle.Bold,
                wordWrap = true
            };
            signStyle.normal.textColor = SignInk;
            for (int g = 0; g < 3; g++)
            {
                Rect sign = new Rect(g * lane + 6f, 4f, lane - 12f, signHeight);
                Texture2D goal = MiniArt.Get(PaddlesArt, PaddlesGoals[g]);
                // s scales the goal picture so its full height fills the sign. A 256-pixel-high
                // texture on a 128-pixel sign gives s=0.5.
                float s = signHeight / goal.height;
                bool celebrate = missed && g == game.GoodGoal;
                Color rim = scoring && g == game.GoodGoal ? Done : missed && g == game.Mistake ? Wrong
                    : celebrate ? Sun : new Color(0f, 0f, 0f, 0f);
                // A clear rim means no highlight. A highlighted rim pulses outward by 2 to 8
                // pixels at sin(since·8).
                if (rim.a > 0f)
                {
                    float grow = 5f + 3f * Mathf.Sin(since * 8f);
                    Panel(new Rect(sign.x - grow, sign.y - grow, sign.width + 2f * grow, sign.height + 2f * grow),
                        rim, true);
                }

                // The border widths 52, 64, 52 and 32 are in source pixels and scaled by s. The
                // label rectangle stays inside them: 52s on each side, 64s at the top, and 96s
                // (64+32) off the height. With s=0.5, the label starts 30 pixels in from the left
                // and 32 pixels down.
                ArtSliceSource(sign, goal, new Rect(0f, 0f, goal.width, goal.height), 52f, 64f, 52f, 32f, s);
                string label = game.Labels[g] ?? string.Empty;
                Rect labelRect = new Rect(sign.x + 52f * s + 4f, sign.y + 64f * s, sign.width - 104f * s - 8f,
                    sign.height - 96f * s);
                UiText.Label(labelRect, label, FitStyle(signStyle, label, labelRect));
            }

            Bar(new Rect(8f, wall.height * 0.56f, wall.width - 16f, 3f), new Color(0.4f, 0.6f, 0.95f, 0.45f));
            Texture2D serverPaddle = MiniArt.Get(PaddlesArt, "server_paddle");
            float paddleHeight = Mathf.Clamp(wall.height * 0.04f, 16f, 28f);
            float paddleWidth = wall.width * 0.2f;
            float paddleTop = 0.24f * wall.height - paddleHeight - 4f;
            // The server paddle picture is drawn in three source slices: the left cap (x 0–120),
            // the middle (120–264, 144 wide) and the right cap (264–384). The middle keeps its
            // scaled width but is never more than 60% of the paddle width. Each cap fills half of
            // what remains, plus one pixel to overlap the seam.
            if (serverPaddle != null)
            {
                // The drawn picture is 2.5 times the paddle height (paddleHeight/0.4); southScale
                // maps the texture's height to that.
                float srcScale = paddleHeight / 0.4f;
                float southScale = srcScale / serverPaddle.height;
                float pivot = (float)game.ServerX * wall.width;
                float middle = Mathf.Min(144f * southScale, paddleWidth * 0.6f);
                // The picture is raised by 0.45 of its drawn height above paddleTop. With a paddle
                // 20 high, srcScale is 50 and midTop is paddleTop-22.5.
                float midTop = (paddleTop - 0.45f * srcScale);
                ArtSliceSource(new Rect(pivot - paddleWidth / 2f, midTop,
                        (paddleWidth - middle) / 2f + 1f, srcScale), serverPaddle,
                    new Rect(0f, 0f, 120f, serverPaddle.height), 30f, 0f, 0f, 0f, southScale);
                ArtSliceSource(new Rect(pivot + middle / 2f - 1f, midTop,
                        (paddleWidth - middle) / 2f + 1f, srcScale), serverPaddle,
                    new Rect(264f, 0f, 120f, serverPaddle.height), 0f, 0f, 30f, 0f, southScale);
                ArtSliceSource(new Rect(pivot - middle / 2f, midTop, middle, srcScale), serverPaddle,
                    new Rect(120f, 0f, 144f, serverPaddle.height), 0f, 0f, 0f, 0f, southScale);
            }

            float half = (float)game.Half * wall.width;
            Rect paddleRect = new Rect((float)game.PaddleX * wall.width - half, RightPopTime * wall.height, 2f * half,
                paddleHeight);
            Texture2D myPaddle = MiniArt.Get(PaddlesArt, "player_paddle");
            if (myPaddle != null)
            {
                // The player paddle keeps the texture's aspect ratio for the rectangle's width,
                // with its height clamped to 1.4–2.4 times the paddle height, and is centred on
                // the paddle rectangle. Tilt comes from Wobble, measured from the last paddle hit.
                float drawHeight = Mathf.Clamp(paddleRect.width * myPaddle.height / myPaddle.width,
                    paddleHeight * 1.4f, paddleHeight * 2.4f);
                float tilt = 6f * Wobble(now - _padPaddleAt, 6f, 7f);
                ArtSprite(new Rect(paddleRect.x, paddleRect.center.y - drawHeight / 2f + tilt,
                    paddleRect.width, drawHeight), myPaddle, Color.white);
            }

            float puck = Mathf.Clamp(wall.width * 0.022f * 1.3f, 18f, 32f);
            Vector2 spot = new Vector2((float)game.BallX * wall.width, (float)game.BallY * wall.height);
            // Bounces are detected on Repaint only. A NaN x in _padLast means there is no earlier
            // position, so the comparison is skipped.
            if (Event.current.type == EventType.Repaint)
            {
                if (!float.IsNaN(_padLast.x))
                {
                    // Moves shorter than about 0.7 pixels (squared length 0.5) are ignored, so the
                    // stored direction stays stable.
                    if ((spot - _padLast).sqrMagnitude > 0.5f)
                    {
                        Vector2 way = (spot - _padLast).normalized;
                        // A dot product below 0.5 between unit directions means a turn of more
                        // than 60°, which is counted as a bounce and starts the squash. A bounce
                        // within 8% of the wall height of the paddle line counts as a paddle hit:
                        // it tilts the paddle and plays the tock louder at normal pitch. Other
                        // bounces play it quieter and higher.
                        if (moving && game.Moving && Vector2.Dot(way, _padWay) < 0.5f)
                        {
                            _padHitAt = now;
                            bool hit = Mathf.Abs(spot.y - RightPopTime * wall.height) < wall.height * 0.08f;
                            if (hit)
                            {
                                _padPaddleAt = now;
                            }

                            ArtSound.Play("fx.tock", hit ? 0.8f : 0.4f, hit ? 1f : 1.4f, 0.06f);
                        }

                        // Spin builds up at twice the distance travelled and is used as the puck's
                        // rotation while it moves.
                        _padSpin += (spot - _padLast).magnitude * 2f;
                        _padWay = way;
                    }
                }

                // The last position is updated on every Repaint, including the first, so the next
                // frame has a position to compare with.
                _padLast = spot;
            }

            Texture2D trail = MiniArt.Get(PaddlesArt, "puck_trail");
            if (game.Moving && moving && trail != null)
            {
                // The trail is five puck radii long, centred behind the puck along the last
                // direction and turned to that direction's angle.
                float length = puck * 5f;
                Vector2 back = spot - _padWay * (length / 2f - puck * 0.6f);
                ArtSpriteTurned(new Rect(back.x - length / 2f, back.y - puck * 1.2f, length, puck * 2.4f),
                    trail, back, Mathf.Atan2(_padWay.y, _padWay.x) * Mathf.Rad2Deg,
                    new Color(1f, 1f, 1f, 0.8f));
            }

            Color wantedColor = game.Target >= 0 ? PaddlesInk[game.Target] : Color.white;
            // The puck is white after a score and pink after a miss where game.Missed is false.
            // Otherwise its tint is 55% of the way from white to the target's colour.
            Color tint = scoring ? Color.white
                : missed && !game.Missed ? new Color(1f, 0.6f, 0.6f) : Color.Lerp(Color.white, wantedColor, 0.55f);
            // The score picture is used during the Right step; if it is missing, the normal puck
            // picture is used.
            Texture2D ball = MiniArt.Get(PaddlesArt, scoring ? "puck_right" : "puck")
                             ?? MiniArt.Get(PaddlesArt, "puck");
            float grownPuck = scoring ? puck * 1.25f : puck;
            // Squash is measured from the last bounce; it widens the puck by the amount it
            // flattens it.
            float squash = 0.25f * Wobble(now - _padHitAt, 8f, 10f);
            ArtSquash(new Rect(spot.x - grownPuck, spot.y - grownPuck, 2f * grownPuck, 2f * grownPuck), ball, spot,
                1f + squash, 1f - squash, game.Moving && moving ? _padSpin : 0f, tint);
            // Once is keyed by _padStepAt, which changes with each step change, so each score or
            // miss gives one particle burst.
            if ((scoring || missed && !game.Missed) && Once("paddles.goal", _padStepAt))
            {
                Burst(scoring ? Bits.Sparkles : Bits.Dust, spot, scoring ? 24 : 10, scoring ? 12f : 20f,
                    scoring ? Sun : new Color(0.9f, 0.9f, 1f, 0.8f), 1f);
            }

            DrawBits();
            Texture2D pad = MiniArt.Get(PaddlesArt, "score_burst");
            // The score sprite grows and fades over 0.7 seconds. At since=0.35, app is 0.5 and
            // alpha is 1-0.25=0.75.
            if ((scoring || missed && !game.Missed) && pad != null && since < 0.7f)
            {
                float app = since / 0.7f;
                float arc = signHeight * (0.8f + 0.7f * Ease(app));
                ArtSprite(new Rect(spot.x - arc / 2f, spot.y - arc / 2f, arc,
                    arc * pad.height / pad.width), pad, new Color(1f, 1f, 1f, 1f - app * app));
            }

            if (scoring)
            {
                StarBurst(spot, signHeight, since, RightPopTime, Sun);
            }
            GUI.EndGroup();
        }

        // ------------------------------------------------------------------ Painting

        private static Color PaintColor(int color)
        {
            // Unpacks 0xRRGGBB with full alpha: bits 16–23 are red, 8–15 green and 0–7 blue. For
            // example, 0xFF8000 gives (1, 0.502, 0).
            return new Color(((color >> 16) & 255) / 255f, ((color >> 8) & 255) / 255f, (color & 255) / 255f);
        }

        private void DrawPaintPlain(Rect body, DralaRia.MiniGames.Painting.PaintGame game,
            ActivityController activity)
        {
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            DralaRia.MiniGames.Painting.PaintRound round = game.Round;
            DralaRia.MiniGames.Painting.PaintOrder order = game.Order;
            // Nothing beyond the status strip and progress is drawn without a round and order, or
            // in the Waiting and Done steps.
            if (round == null || order == null || game.Current == DralaRia.MiniGames.Painting.PaintGame.Step.Waiting ||
                game.Current == DralaRia.MiniGames.Painting.PaintGame.Step.Done)
            {
                return;
            }

            if (_catchAsk == null)
            {
                _catchAsk = new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            }

            bool selecting = game.Current == DralaRia.MiniGames.Painting.PaintGame.Step.Choosing;
            bool failed = game.Current == DralaRia.MiniGames.Painting.PaintGame.Step.Wrong;
            bool done = game.Current == DralaRia.MiniGames.Painting.PaintGame.Step.Done;
            float top = body.y + 70f;
            Rect ask = new Rect(body.x + 30f, top, body.width - 60f, _upright ? 130f : 84f);
            Panel(new Rect(ask.x - 5f, ask.y - 5f, ask.width + 10f, ask.height + 10f), failed ? Wrong : Sun, true);
            Panel(ask, Ink, false);
            // The mix and opposite orders also show their colours.
            int dot = failed || done ? 0
                : order.Kind == DralaRia.MiniGames.Painting.PaintOrder.Sort.Mix ? 2
                : order.Kind == DralaRia.MiniGames.Painting.PaintOrder.Sort.Opposite ? 1 : 0;
            // The swatch area is one swatch plus a 10-pixel gap per dot, 26 more for the "+" when
            // there are two dots, and a 14-pixel margin. With swatch 64 and two dots:
            // 2·74+26+14=188 pixels, which is taken from the text width.
            float swatch = Mathf.Min(64f, ask.height - 20f);
            float swatchWidth = dot == 0 ? 0f : dot * (swatch + 10f) + (dot == 2 ? 26f : 0f) + 14f;
            // On Wrong, the text is the time-up message when Mistake is negative, and the order's
            // explanation otherwise. Any order kind other than Warm, Cool or Mix gets the opposite
            // prompt.
            string question = failed
                ? (game.Mistake < 0 ? _text.Get("minigame.time_up") : Resolve(order.WhyKey, order.WhyArgs))
                : done ? _text.Get("paint.done")
                : _text.Get(order.Kind == DralaRia.MiniGames.Painting.PaintOrder.Sort.Warm ? "paint.order.warm"
                    : order.Kind == DralaRia.MiniGames.Painting.PaintOrder.Sort.Cool ? "paint.order.cool"
                    : order.Kind == DralaRia.MiniGames.Painting.PaintOrder.Sort.Mix ? "paint.order.mix"
                    : "paint.order.opposite");
            Rect askText = new Rect(ask.x + 16f, ask.y + 4f, ask.width - 32f - swatchWidth, ask.height - 8f);
            UiText.Label(askText, question, FitStyle(_catchAsk, question, askText));
            if (dot > 0)
            {
                // Swatches sit at the right end of the box; a second swatch comes after the "+",
                // swatch+36 further right.
                float spot = ask.xMax - swatchWidth;
                float middle = ask.center.y - swatch / 2f;
                Dot(new Rect(spot - 3f, middle - 3f, swatch + 6f, swatch + 6f), Color.white);
                Dot(new Rect(spot, middle, swatch, swatch), PaintColor(order.A));
                if (dot == 2)
                {
                    UiText.Label(new Rect(spot + swatch + 5f, middle, 26f, swatch), "+", MazeCell(Color.white));
                    spot += swatch + 36f;
                    Dot(new Rect(spot - 3f, middle - 3f, swatch + 6f, swatch + 6f), Color.white);
                    Dot(new Rect(spot, middle, swatch, swatch), PaintColor(order.B));
                }
            }

            top = ask.yMax + 12f;
            // The timer bar appears only with a positive limit. It is at least 12 pixels wide and
            // turns Wrong below 30%: 3 seconds left of 10 stays Sun, and 2.9 seconds turns Wrong.
            if (game.TimeLimit > 0f)
            {
                float fraction = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new Rect(body.x + 80f, top, body.width - 160f, 12f), new Color(1f, 1f, 1f, 0.12f), false);
                if (fraction > 0f)
                {
                    Panel(new Rect(body.x + 80f, top, Mathf.Max(12f, (body.width - 160f) * fraction), 12f),
                        fraction < 0.3f ? Wrong : Sun, false);
                }

                top += 20f;
            }

            int tins = round.Palette.Length;
            // Upright with more than four tins, the tins go in two rows with the larger half
            // first: 7 tins give 4 per row and 2 rows, so 4+3. Otherwise all tins share one row.
            int perRow = _upright && tins > 4 ? (tins + 1) / 2 : tins;
            int rows = (tins + perRow - 1) / perRow;
            // Each tin is at most 104 pixels and shrinks so a row fits the body width with
            // 14-pixel gaps.
            float tin = Mathf.Min(104f, (body.width - 40f) / perRow - 14f);
            float tinRow = rows * (tin + 16f) + 8f;
            // The easel fills the space between the timer and the tin rows, and is never less than
            // 160 pixels tall.
            Rect easel = new Rect(body.x + 20f, top, body.width - 40f,
                Mathf.Max(160f, body.yMax - top - tinRow - 6f));
            // The paper is a 160×100-unit canvas, scaled uniformly to fit the easel and centred;
            // scene shapes are given in these units.
            float scale = Mathf.Min(easel.width / 160f, easel.height / 100f);
            Rect paper = new Rect(easel.center.x - scale * 80f, easel.y + (easel.height - scale * 100f) / 2f,
                scale * 160f, scale * 100f);
            Panel(new Rect(paper.x - 8f, paper.y - 8f, paper.width + 16f, paper.height + 16f),
                new Color(0.45f, 0.3f, 0.18f), true);
            Bar(paper, PaintPaper);
            GUI.BeginGroup(paper);
            // The scene index is clamped into range. A scene holds parts, each part holds shapes,
            // and each shape reads as kind, x, y, width and height.
            float[][][] scene = PaintScenes[Mathf.Clamp(round.Scene, 0, PaintScenes.Length - 1)];
            int painted = game.Painted.Count;
            float pulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 6f);
            // Parts past round.Parts are unknown, parts before the painted count are filled, and
            // the next part is offered while choosing. The unpainted grey gets darker with each
            // part index (0.25+0.12·part).
            for (int part = 0; part < scene.Length; part++)
            {
                bool known = part < round.Parts;
                bool filled = known && part < painted;
                bool offering = known && part == painted && selecting;
                Color color = Color.Lerp(PaintPaper, new Color(0.8f, 0.8f, 0.78f),
                    0.25f + 0.12f * part);
                if (filled)
                {
                    Color paint = PaintColor(round.Palette[game.Painted[part]]);
                    // Only the most recently painted part blends toward its paint by
                    // BrushProgress; earlier parts show their full colour.
                    color = part == painted - 1 ? Color.Lerp(color, paint, (float)game.BrushProgress) : paint;
                }
                else if (offering)
                {
                    color = Color.Lerp(Color.white, new Color(1f, 0.82f, 0.25f), pulse);
                }
                else if (done && !known)
                {
                    color = PaintColor(PaintFinish[Mathf.Clamp(round.Scene, 0, PaintFinish.Length - 1)][part]);
                }
                else if (failed && known && part == painted)
                {
                    color = new Color(1f, 0.85f, 0.85f);
                }

                Color outline = offering ? new Color(0.95f, 0.42f, 0.08f)
                    : failed && known && part == painted ? Wrong : new Color(0.25f, 0.27f, 0.36f);
                // The offered part's outline grows by 2.4 to 3.8 units as it pulses; other parts'
                // outlines grow by 0.9 units, all scaled by scale.
                float raise = (offering ? 2.4f + 1.4f * pulse : 0.9f) * scale;
                foreach (float[] shape in scene[part])
                {
                    PaintShape(shape, scale, raise, outline);
                }

                // The fill is drawn after the outline at its true size, so only the grown border
                // of the outline stays visible.
                foreach (float[] shape in scene[part])
                {
                    PaintShape(shape, scale, 0f, color);
                }
            }

            GUI.EndGroup();
            // The cursor ring is shown only while choosing without touch.
            bool cursorShown = selecting && !DralaRia.Game.Controls.TouchControls.Live;
            for (int index = 0; index < tins; index++)
            {
                int row = index / perRow;
                // The last row may hold fewer tins and is centred on its own; with 7 tins at 4 per
                // row, row 1 holds 3.
                int inRow = row == rows - 1 ? tins - row * perRow : perRow;
                float margin = body.center.x - inRow * (tin + 14f) / 2f + 7f;
                Rect tinRect = new Rect(margin + (index - row * perRow) * (tin + 14f),
                    body.yMax - tinRow + 6f + row * (tin + 16f), tin, tin);
                // On a miss, the right tins are ringed Done and the mistaken tin Wrong. While
                // choosing, the cursor tin is ringed Sun.
                bool wanted = order.Right.Contains(index);
                if (failed && wanted)
                {
                    Dot(new Rect(tinRect.x - 8f, tinRect.y - 8f, tinRect.width + 16f, tinRect.height + 16f), Done);
                }
                else if (failed && index == game.Mistake)
                {
                    Dot(new Rect(tinRect.x - 8f, tinRect.y - 8f, tinRect.width + 16f, tinRect.height + 16f), Wrong);
                }
                else if (cursorShown && index == game.Cursor)
                {
                    Dot(new Rect(tinRect.x - 8f, tinRect.y - 8f, tinRect.width + 16f, tinRect.height + 16f), Sun);
                }

                Dot(new Rect(tinRect.x - 3f, tinRect.y - 3f, tinRect.width + 6f, tinRect.height + 6f), Ink);
                Dot(tinRect, PaintColor(round.Palette[index]));
                Dot(new Rect(tinRect.x + tinRect.width * 0.2f, tinRect.y + tinRect.height * 0.16f,
                    tinRect.width * 0.22f, tinRect.height * 0.16f), new Color(1f, 1f, 1f, 0.45f));
                // Tins accept taps only while choosing, with 1-based options.
                if (selecting)
                {
                    Tap(tinRect, new DralaRia.Game.Controls.TapAction { Option = index + 1 });
                }
            }
        }

        private void PaintShape(float[] shape, float unit, float grow, Color color)
        {
            // Shape values 1 to 4 are scaled by unit and grown by grow on every side. A kind above
            // 0.5 draws a Dot; anything else draws a Bar.
            Rect rect = new Rect(shape[1] * unit - grow, shape[2] * unit - grow,
                shape[3] * unit + grow * 2f, shape[4] * unit + grow * 2f);
            if (shape[0] > 0.5f)
            {
                Dot(rect, color);
            }
            else
            {
                Bar(rect, color);
            }
        }
    }
}
