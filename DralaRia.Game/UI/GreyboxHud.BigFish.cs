/*
 * Draws two mini-games inside the HUD body rectangle: Big Fish with its sprite art, and Bricks
 * with flat panels. DrawBigFish falls back to a plain drawing when key art is missing. Otherwise
 * it reads the game's step, position, fish and eaten count each GUI event, feeds pointer and tap
 * input back through SwimTo and Tap, and draws the scene through BigFishSprite. The _bigFish
 * fields keep the last seen step, eaten count, facing and trail point between GUI calls. They are
 * updated only on Repaint, so each sound and burst fires once per change. DrawBricksPlain follows
 * the same status, prompt, timer and board order with MoveTo and ten tap columns.
 */
using System;
using DralaRia.Content;
using DralaRia.Learning;
using DralaRia.Missions;
using DralaRia.Online;
using DralaRia.Persistence;
using DralaRia.Stats;
using UnityEngine;


namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>
        /// Draws the Big Fish board in order: status, progress, prompt sign, timer bar, then the
        /// aquarium and its layers. Later layers draw over earlier ones, so the hero fish and the
        /// effects end up on top.
        /// </summary>
        private void DrawBigFish(Rect body, DralaRia.MiniGames.BigFish.BigFishGame game, ActivityController activity)
        {
            // Drawn picture: the sea scene, the Little Fish, fish to
            // eat with words on them, and the wrong one as a big shark.
            if (MiniArt.Get(BigFishArt, "player_fish") == null
                || MiniArt.Get(BigFishArt, "fish_orange") == null
                || !MiniBackdrop(body, BigFishArt, "background"))
            {
                // If the player fish art or the orange fish art is missing, or MiniBackdrop
                // reports false, the whole game is drawn by the plain version instead.
                DrawBigFishPlain(body, game, activity);
                return;
            }
            DralaRia.Game.Controls.TouchControls.FollowsFingerFrame = Time.frameCount;
            DrawStatus(new Rect(body.x, body.y, body.width, 56), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            if (game.Current == DralaRia.MiniGames.BigFish.BigFishGame.Step.Done
                || game.Current == DralaRia.MiniGames.BigFish.BigFishGame.Step.Waiting)
            {
                return; // the teaching slide and the result replace the play area
            }
            if (_cellText == null)
            {
                _cellText = new GUIStyle(_resultTitle) { fontSize = 34 };
            }
            bool swimming = game.Current == DralaRia.MiniGames.BigFish.BigFishGame.Step.Swimming;
            float now = Time.unscaledTime;
            bool layout = Event.current.type == EventType.Repaint;
            // OnGUI runs several times per frame, once for each event type. Acting only on Repaint
            // makes the right or wrong sound play once per step change, not once per event.
            if (layout && game.Current != _bigFishStep)
            {
                if (game.Current == DralaRia.MiniGames.BigFish.BigFishGame.Step.Right)
                {
                    ArtSound.Play("fx.collect", 1f, 1f, 0.06f);
                }
                else if (game.Current == DralaRia.MiniGames.BigFish.BigFishGame.Step.Wrong)
                {
                    // A wrong step with a positive Mistake plays a crunch, because that fish is
                    // drawn as the shark below. Otherwise a thud plays.
                    ArtSound.Play(game.Mistake > 0 ? "fx.crunch" : "fx.thud", 1f, 1f, 0.06f);
                }
                _bigFishStep = game.Current;
                // The time the step changed drives the wrong-step shake and keys the one-time
                // confetti.
                _bigFishStepAt = now;
            }
            float y = body.y + 74f;
            string prompt = Resolve(game.PromptKey, game.PromptArgs);
            float signWidth = Mathf.Min(1100f, body.width - 60f);
            // Upright layouts get a taller sign, 120 instead of 84, which leaves room for wrapped
            // prompt text.
            var signRect = new Rect(body.center.x - signWidth / 2f, y, signWidth, _upright ? 120f : 84f);
            WoodSign(signRect, prompt, 34);
            y = signRect.yMax + 12f;
            if (game.TimeLimit > 0)
            {
                // Remaining time as a fraction, for example 2.5 of 10 seconds gives 0.25. Below
                // 0.3 the fill turns to the Wrong colour, and its width never drops under 12
                // pixels while time remains.
                float t = (float)(game.TimeLeft / game.TimeLimit);
                var bar = new Rect(signRect.x + 60f, y, signRect.width - 120f, 12);
                Panel(new Rect(bar.x - 3f, bar.y - 3f, bar.width + 6f, bar.height + 6f), new Color(0.05f, 0.2f, 0.35f, 0.6f));
                if (t > 0f)
                {
                    Panel(new Rect(bar.x, bar.y, Mathf.Max(12f, bar.width * t), bar.height),
                        t < 0.3f ? Wrong : Sun);
                }
                y += 20f;
            }
            var aquarium = new Rect(body.x + 20f, y, body.width - 40f,
                Mathf.Max(200f, body.yMax - y - 6f));
            Panel(new Rect(aquarium.x - 5f, aquarium.y - 5f, aquarium.width + 10f, aquarium.height + 10f),
                new Color(0.1f, 0.35f, 0.55f, 0.8f), true);
            // The scene picture's fish and bubbles are static pixel art,
            // so swimming, eating and the shark are drawn over it.
            ArtCropped(aquarium, MiniArt.Get(BigFishArt, "background"),
                new Rect(0.12f, 0.08f, 0.76f, 0.7f), Color.white);
            if (swimming)
            {
                // The pointer is passed as a 0 to 1 fraction of the aquarium, and only while it is
                // inside. For example, x 500 in an aquarium starting at 100 and 800 wide gives
                // 0.5.
                if (Event.current.type == EventType.Repaint && aquarium.Contains(Event.current.mousePosition))
                {
                    game.SwimTo((Event.current.mousePosition.x - aquarium.x) / aquarium.width,
                        (Event.current.mousePosition.y - aquarium.y) / aquarium.height);
                }
                if (DralaRia.Game.Controls.TouchControls.Live)
                {
                    // A finger swims to any square of an eight by six grid.
                    float w = aquarium.width / 8f, h = aquarium.height / 6f;
                    // Cell i sits at column i % 8 and row i / 8, and it sends Option i + 1. So
                    // cell 13 is column 5, row 1, and sends Option 14, which makes the options run
                    // from 1 to 48.
                    for (int i = 0; i < 48; i++)
                    {
                        Tap(new Rect(aquarium.x + i % 8 * w, aquarium.y + i / 8 * h, w, h),
                            new DralaRia.Game.Controls.TapAction { Option = i + 1 });
                    }
                }
            }
            // Inside the group, coordinates are relative to the aquarium. That is why fish
            // positions below are the game's fractions times the aquarium size, with no x or y
            // offset.
            GUI.BeginGroup(aquarium);
            var weed = MiniArt.Get(BigFishArt, "seaweed");
            if (weed != null)
            {
                float weedHeight = Mathf.Min(aquarium.height * 0.3f, 180);
                float weedWidth = weedHeight * weed.width / weed.height;
                for (int i = 0; i < 5; i++)
                {
                    // The five stalks sit at 6, 28, 50, 72 and 94 percent of the width, and every
                    // odd stalk is shifted 30 pixels right so the row looks uneven.
                    float x = aquarium.width * (0.06f + 0.22f * i) + i % 2 * 30;
                    var at = new Rect(x - weedWidth / 2f, aquarium.height - weedHeight + 6, weedWidth, weedHeight);
                    // Each stalk turns about its bottom centre by a sine of up to 5 either way,
                    // with a phase offset per stalk so they sway out of step.
                    ArtSpriteTurned(at, weed, new Vector2(at.center.x, at.yMax),
                        Mathf.Sin(now * 1.2f + i) * 5f, new Color(1f, 1f, 1f, 0.9f));
                }
            }
            var bubbles = MiniArt.Get(BigFishArt, "bubbles");
            if (bubbles != null)
            {
                for (int i = 0; i < 4; i++)
                {
                    float s = PictureNameHeight + 10 * (i % 2);
                    // Mathf.Repeat makes each bubble rise from the bottom at its own speed. After
                    // travelling the aquarium height plus its own size, it wraps back to the
                    // bottom.
                    float by = aquarium.height - Mathf.Repeat(now * (30 + 8 * i) + i * 140f, aquarium.height + s);
                    ArtSprite(new Rect(aquarium.width * (0.15f + 0.23f * i) + Mathf.Sin(now * 2f + i) * 8f, by,
                        s, s * bubbles.height / bubbles.width), bubbles, new Color(1f, 1f, 1f, 0.7f));
                }
            }
            // Each fish box is at least 96 pixels wide. Its height is held between 54 and 92, or
            // between 70 and 92 when upright.
            float bigWidth = Mathf.Max(96, aquarium.width * 0.075f * 1.9f);
            float bigHeight = Mathf.Clamp(aquarium.height * 0.095f * 1.5f, _upright ? 70 : 54, 92);
            foreach (var fish in game.Fish)
            {
                var at = new Rect((float)fish.X * aquarium.width - bigWidth / 2f,
                    (float)fish.Y * aquarium.height - bigHeight / 2f, bigWidth, bigHeight);
                // Outside the swimming step, the fish whose Tenths equals a positive Mistake
                // becomes the shark: drawn with the big fish art, tinted red and scaled 1.35
                // times.
                bool isShark = !swimming && fish.Tenths == game.Mistake && game.Mistake > 0;
                // Other fish take a colour by Tenths modulo the colour list, so the same value
                // always gets the same colour.
                string name = isShark ? "fish_big" : BigFishColours[fish.Tenths % BigFishColours.Length];
                BigFishSprite(at, name, fish.Direction < 0,
                    isShark ? new Color(1f, 0.7f, 0.7f) : Color.white,
                    game.Show(fish.Tenths), isShark ? 1.35f : 1f, now + fish.Tenths);
            }
            // The hero grows 5 percent per fish eaten, capped at 30 percent. Four eaten gives 1.12
            // + 0.2 = 1.32, and six or more gives 1.42.
            float heroScale = 1.12f + Mathf.Min(0.3f, game.Eaten * 0.05f);
            float mouthX = (float)game.X * aquarium.width;
            if (Event.current.type == EventType.Repaint)
            {
                // Facing flips only when the mouth moves more than 1.5 pixels, which keeps the
                // fish from flickering on small jitter. The NaN check skips the first frame, when
                // there is no previous x yet.
                if (!float.IsNaN(_bigFishLastX) && Mathf.Abs(mouthX - _bigFishLastX) > 1.5f)
                {
                    _bigFishLeft = mouthX < _bigFishLastX;
                }
                _bigFishLastX = mouthX;
            }
            float mouthY = (float)game.Y * aquarium.height;
            if (layout)
            {
                // A rise in Eaten since the last Repaint counts as a bite. It plays the sounds,
                // with pitch climbing up to eight bites, and bursts smoke and sparkles at the
                // mouth side of the hero.
                if (game.Eaten > _bigFishEaten)
                {
                    _bigFishBiteAt = now;
                    ArtSound.Play("fx.plop", LinkBurstLife, 1f + 0.04f * Mathf.Min(game.Eaten, 8), 0.06f);
                    ArtSound.Play("fx.crunch", 0.35f, 1.3f, 0.06f);
                    var mouth = new Vector2(mouthX + (_bigFishLeft ? -1f : 1f) * bigWidth * heroScale * 0.4f, mouthY);
                    Burst(Bits.Smoke, mouth, 7, 14f, new Color(0.85f, 0.95f, 1f, 0.7f), 1.5f);
                    Burst(Bits.Sparkles, mouth, 4, 16f, Sun, LinkBurstLife);
                }
                _bigFishEaten = game.Eaten;
                // The trail point starts at the hero's first position, so the first frame does not
                // leave a puff.
                if (float.IsNaN(_bigFishTrailX))
                {
                    _bigFishTrailX = mouthX;
                    _bigFishTrailY = mouthY;
                }
                var gap = new Vector2(mouthX - _bigFishTrailX, mouthY - _bigFishTrailY);
                // A puff is left at the tail only after the hero has moved more than 0.35 of a
                // fish width from the last puff. It comes with a one-in-four chance of a quiet
                // swish.
                if (swimming && gap.magnitude > bigWidth * 0.35f)
                {
                    var tail = new Vector2(mouthX + (_bigFishLeft ? 1f : -1f) * bigWidth * heroScale * 0.45f, mouthY);
                    Burst(Bits.Smoke, tail, 1, UnityEngine.Random.Range(7f, 12f),
                        new Color(0.9f, 0.97f, 1f, 0.6f), 0.4f);
                    if (UnityEngine.Random.value < 0.25f)
                    {
                        ArtSound.Play("fx.swish", 0.15f, UnityEngine.Random.Range(1.2f, 1.4f), 0.4f);
                    }
                    _bigFishTrailX = mouthX;
                    _bigFishTrailY = mouthY;
                }
            }
            // The wobble since the last bite stretches the hero, widening it by the full lurch and
            // heightening it by 0.6 of that. While swimming, idleBob adds a small squash and
            // stretch of plus or minus 3 percent.
            float lurch = 0.22f * Wobble(now - _bigFishBiteAt, 7f, 6f);
            float idleBob = swimming ? Mathf.Sin(now * 9f) * 0.03f : 0f;
            float shake = game.Current == DralaRia.MiniGames.BigFish.BigFishGame.Step.Wrong
                ? Shake(now - _bigFishStepAt, 9f, 0.6f) : 0f;
            float heroWidth = bigWidth * heroScale * (1f + lurch + idleBob);
            float heroHeight = bigHeight * heroScale * (1f + lurch * 0.6f - idleBob);
            if (game.Current == DralaRia.MiniGames.BigFish.BigFishGame.Step.Right)
            {
                heroHeight *= 1f + 0.06f * Mathf.Sin(now * 14f);
            }
            var heroAt = new Rect(mouthX - heroWidth / 2f + shake, mouthY - heroHeight / 2f, heroWidth, heroHeight);
            // A bright glow behind the Little Fish: visible against the blue.
            Panel(new Rect(heroAt.center.x - heroAt.width * 0.42f, heroAt.center.y - heroAt.height * 0.5f,
                heroAt.width * 0.84f, heroAt.height), new Color(Sun.r, Sun.g, Sun.b, 0.25f), true);
            float sinceBite = now - _bigFishBiteAt;
            // With at least four eat frames, frames 1 to 3 play during the first 0.25 seconds
            // after a bite. For example, 0.1 seconds gives 1 + floor(1.2) = frame 2. At other
            // times frame 0 shows. Without those frames the still player fish is used.
            string heroName = ArtFrameCount(BigFishArt, "fish_eat") >= 4
                ? "anim/fish_eat_" + (sinceBite >= 0f && sinceBite < 0.25f
                    ? 1 + Mathf.FloorToInt(sinceBite * 12f) : 0)
                : "player_fish";
            // The hero is drawn unmirrored when it is not facing left, and mirrored otherwise. It
            // carries its own value from game.Show(game.Me).
            BigFishSprite(heroAt, heroName, !_bigFishLeft,
                game.Current == DralaRia.MiniGames.BigFish.BigFishGame.Step.Wrong
                    ? new Color(1f, 0.8f, 0.8f) : Color.white, game.Show(game.Me), 1f, now);
            if (game.Current == DralaRia.MiniGames.BigFish.BigFishGame.Step.Right)
            {
                StarBurst(heroAt.center, heroAt.width, Mathf.Repeat(now, 1f), 1f, Sun);
            }
            // Once is keyed on the step's start time, so the confetti fires a single time for each
            // Right step, while the star burst repeats every second.
            if (game.Current == DralaRia.MiniGames.BigFish.BigFishGame.Step.Right
                && Once("bigfish.right", _bigFishStepAt))
            {
                Burst(Bits.Confetti, heroAt.center, 24, 12f, new Color(1f, 0.75f, 0.3f), 1.2f);
            }
            // Effects are drawn inside the group, so burst positions given in aquarium coordinates
            // land in the right place.
            DrawBits();
            GUI.EndGroup();
        }

        /// <summary>
        /// Draws one fish sprite centred in the given box, keeping the art's aspect ratio, with a
        /// slow vertical bob and an optional label on its body.
        /// </summary>
        private void BigFishSprite(Rect at, string name, bool asDrawn, Color tint, string label, float scale, float phase)
        {
            var art = MiniArt.Get(BigFishArt, name);
            if (art == null)
            {
                return;
            }
            // Height is the smaller of 1.4 times the box height and the height that fits the box
            // width, then scaled. For example, art 200 by 100 in a 140 by 80 box gives min(112,
            // 70) = 70 pixels tall and 140 wide.
            float height = Mathf.Min(at.height * 1.4f, at.width / ((float)art.width / art.height)) * scale;
            float width = height * art.width / art.height;
            float bob = Mathf.Sin(phase * 6f) * 2f;
            var fish = new Rect(at.center.x - width / 2f, at.center.y - height / 2f + bob, width, height);
            // The art is drawn as it is or mirrored sideways.
            if (asDrawn)
            {
                ArtSprite(fish, art, tint);
            }
            else if (Event.current.type == EventType.Repaint)
            {
                var c = GUI.color;
                GUI.color = new Color(c.r * tint.r, c.g * tint.g, c.b * tint.b, c.a * tint.a);
                // A texture rectangle with x 1 and width -1 samples the image right to left,
                // mirroring it. The tint is multiplied into GUI.color, and the old colour is
                // restored afterwards so later drawing is unaffected.
                GUI.DrawTextureWithTexCoords(fish, art, new Rect(1f, 0f, -1f, 1f));
                GUI.color = c;
            }
            if (string.IsNullOrEmpty(label))
            {
                return;
            }
            // The label box covers 60 percent of the fish's width and 62 percent of its height,
            // offset into the body. Its font is about 85 percent of the box height, capped at 52.
            var inBody = new Rect(fish.x + fish.width * BubbleRise, fish.y + fish.height * BubbleRise,
                fish.width * 0.6f, fish.height * 0.62f);
            OutlinedLabel(inBody, label,
                Mathf.Clamp(Mathf.RoundToInt(inBody.height * 0.85f), _upright ? PaddlesTapColumns : 22, 52), Color.white);
        }

        /// <summary>
        /// Draws the Bricks game without art: the prompt sign, a status line, the timer, then the
        /// board with bricks, tray, falling labels, ball and any mistake label. It stops early when
        /// there is no round.
        /// </summary>
        private void DrawBricksPlain(Rect body, DralaRia.MiniGames.Bricks.BricksGame game, ActivityController activity)
        {
            DralaRia.Game.Controls.TouchControls.FollowsFingerFrame = Time.frameCount;
            DrawStatus(new Rect(body.x, body.y, body.width, 56), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            if (game.Current == DralaRia.MiniGames.Bricks.BricksGame.Step.Done
                || game.Current == DralaRia.MiniGames.Bricks.BricksGame.Step.Waiting
                || game.Round == null)
            {
                return;
            }
            if (_catchAsk == null)
            {
                _catchAsk = new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            }
            bool moving = game.Current == DralaRia.MiniGames.Bricks.BricksGame.Step.Playing;
            float y = body.y + 70f;
            // Catch prompts use their own bricks wording where the table has one.
            string signKey = game.Round.PromptKey ?? string.Empty;
            // A catch prompt key such as catch.pick is tried as bricks.pick first, by dropping the
            // six characters of "catch.". It keeps the catch key when the text table has no bricks
            // entry. A null key becomes empty.
            string signary = signKey.StartsWith("catch.") ? "bricks." + signKey.Substring(6) : signKey;
            string prompt = Resolve(_text.Has(signary) ? signary : signKey, game.Round.PromptArgs);
            var signRect = new Rect(body.x + 30f, y, body.width - 60f, _upright ? 120f : 84f);
            Panel(new Rect(signRect.x - 5f, signRect.y - 5f, signRect.width + 10f, signRect.height + 10f), Sun, true);
            Panel(signRect, Ink);
            var label = new Rect(signRect.x + 16f, signRect.y + 4f, signRect.width - 32f, signRect.height - 8f);
            UiText.Label(label, prompt, FitStyle(_catchAsk, prompt, label));
            y = signRect.yMax + 8f;
            // While playing but before the ball moves, the status shows the start hint, with touch
            // wording when touch is live. Otherwise it shows the caught count out of 4.
            string status = moving && !game.Moving
                ? _text.Get(DralaRia.Game.Controls.TouchControls.Live ? "bricks.go.touch" : "bricks.go")
                : _text.Format("bricks.count", game.Caught.ToString(), "4");
            var statusRect = new Rect(body.x + 30f, y, body.width - 60f, 34);
            UiText.Label(statusRect, status, FitStyle(new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 24 }, status, statusRect));
            y = statusRect.yMax + 6f;
            if (game.TimeLimit > 0)
            {
                // Same timer fraction as the Big Fish bar: the fill turns to the Wrong colour
                // below 0.3 and keeps a 12-pixel minimum width.
                float t = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new Rect(body.x + 80f, y, body.width - BottomLeftBlock, 12), new Color(1, 1, 1, 0.12f));
                if (t > 0f)
                {
                    Panel(new Rect(body.x + 80f, y, Mathf.Max(12f, (body.width - BottomLeftBlock) * t), 12), t < 0.3f ? Wrong : Sun);
                }
                y += 20f;
            }
            var board = new Rect(body.x + 20f, y, body.width - 40f,
                Mathf.Max(220f, body.yMax - y - 6f));
            // The board edge shows the state: Ink while playing, Done on a right step, and Wrong
            // in any other step.
            Panel(board, moving ? Ink : game.Current == DralaRia.MiniGames.Bricks.BricksGame.Step.Right ? Done : Wrong, true);
            Bar(new Rect(board.x + 4f, board.y + 4f, board.width - 8f, board.height - 8f), new Color(0.13f, 0.16f, 0.27f));
            if (moving)
            {
                if (Event.current.type == EventType.Repaint && board.Contains(Event.current.mousePosition))
                {
                    // Only the pointer's horizontal fraction across the board moves the tray.
                    game.MoveTo((Event.current.mousePosition.x - board.x) / board.width);
                }
                if (DralaRia.Game.Controls.TouchControls.Live)
                {
                    // Touch splits the board into ten full-height columns that send Options 1 to
                    // 10, from left to right.
                    float w = board.width / 10;
                    for (int i = 0; i < 10; i++)
                    {
                        Tap(new Rect(board.x + i * w, board.y, w, board.height),
                            new DralaRia.Game.Controls.TapAction { Option = i + 1 });
                    }
                }
            }
            GUI.BeginGroup(board);
            float brickWidth = board.width * 0.075f * 2f;
            float brickHeight = board.height * 0.04f * 2f;
            // Bricks are stored six to a row, and a false entry is a brick already gone. For
            // example, index 8 is column 2, row 1, coloured by (2 + 3) modulo the colour count.
            for (int i = 0; i < game.Bricks.Length; i++)
            {
                if (!game.Bricks[i])
                {
                    continue;
                }
                int column = i % 6;
                int row = i / 6;
                var at = new Rect((float)DralaRia.MiniGames.Bricks.BricksGame.BrickX(column) * board.width - brickWidth / 2f,
                    (float)DralaRia.MiniGames.Bricks.BricksGame.BrickY(row) * board.height - brickHeight / 2f, brickWidth, brickHeight);
                Panel(at, BrickColors[(column + row * 3) % BrickColors.Length]);
                string text = game.BrickLabels[i];
                if (!string.IsNullOrEmpty(text))
                {
                    // The label style is built once, on the first brick that has text, and reused
                    // after that.
                    if (_bricksLabel == null)
                    {
                        _bricksLabel = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 26,
                            fontStyle = FontStyle.Bold, normal = { textColor = CellInk } };
                    }
                    var inner = new Rect(at.x + 3, at.y + 1, at.width - 6, at.height - 2);
                    UiText.Label(inner, text, FitStyle(_bricksLabel, text, inner));
                }
            }
            float trayWidth = board.width * 0.11f * 2f;
            float trayHeight = Mathf.Clamp(board.height * 0.035f, 12, 24);
            // The tray sits at 90 percent of the board height, with 8-pixel posts at both ends
            // that stand 0.6 of its height above it.
            var tray = new Rect((float)game.TrayX * board.width - trayWidth / 2f, board.height * 0.9f, trayWidth, trayHeight);
            Panel(tray, Sun);
            Bar(new Rect(tray.x, tray.y - trayHeight * 0.6f, 8, trayHeight * 0.6f), Sun);
            Bar(new Rect(tray.xMax - 8, tray.y - trayHeight * 0.6f, 8, trayHeight * 0.6f), Sun);
            float dropWidth = Mathf.Clamp(board.width * 0.17f, 84f, 190f);
            float dropHeight = Mathf.Clamp(board.height * 0.1f, 40f, 72f);
            foreach (var drop in game.Drops)
            {
                DrawFloat(new Rect((float)drop.X * board.width - dropWidth / 2f, (float)drop.Y * board.height - dropHeight / 2f,
                    dropWidth, dropHeight), new Color(1f, 1f, 1f, 0.6f), drop.Label);
            }
            float diameter = Mathf.Clamp(board.width * 0.022f, 13f, CardDot);
            // The dot spans twice the clamped diameter value and is centred on the ball's
            // position.
            Dot(new Rect((float)game.BallX * board.width - diameter, (float)game.BallY * board.height - diameter, diameter * 2f, diameter * 2f), Color.white);
            if (game.Current == DralaRia.MiniGames.Bricks.BricksGame.Step.Wrong && game.Mistake != null)
            {
                // The wrong label floats just above the tray, clamped so it stays fully inside the
                // board's width.
                DrawFloat(new Rect(Mathf.Clamp(tray.center.x - dropWidth / 2f, 0f, board.width - dropWidth),
                    tray.y - dropHeight - 6, dropWidth, dropHeight), Wrong, game.Mistake);
            }
            GUI.EndGroup();
        }
    }
}
