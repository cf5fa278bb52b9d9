/*
 * Draws two mini-game screens inside a HUD body rect: an art-based brick-breaking catch round
 * (falling back to DrawBricksPlain when its art is absent) and a plain bubble-popping round drawn
 * from flat shapes. Both read the game object's state on every IMGUI event and register tap
 * targets through Tap with TapAction options. DrawBricks keeps its own memory between calls (last
 * step, bricks seen, tray position and lean, catch count, ball direction) and updates it only on
 * Repaint. That way each sound, burst or dust puff fires once per change in game state rather than
 * once per GUI event.
 */
using UnityEngine;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Bricks;
using DralaRia.MiniGames.Bubbles;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>
        /// Lays out the status bar, progress, a wooden prompt sign, an optional timer bar and a
        /// framed room. Inside the room it draws bricks, tray, drops and ball using room-local
        /// coordinates, with game positions given as fractions of the room.
        /// </summary>
        private void DrawBricks(Rect body, BricksGame game, ActivityController activity)
        {
            // The art path needs the red brick and tray pictures and a successful MiniBackdrop;
            // the tray texture is used later without a null check, relying on this test.
            if (MiniArt.Get(BricksArt, "brick_red") == null || MiniArt.Get(BricksArt, "tray") == null || !MiniBackdrop(body, BricksArt, "background")) { DrawBricksPlain(body, game, activity); return; }
            // Stamped before any early return, so it is set on every frame this art screen runs,
            // including waiting and done steps.
            TouchControls.FollowsFingerFrame = Time.frameCount;
            DrawStatus(new Rect(body.x, body.y, body.width, 56), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            // Status and progress stay visible while waiting, when done or before a round exists;
            // nothing else is drawn then.
            if (game.Current == BricksGame.Step.Waiting || game.Current == BricksGame.Step.Done || game.Round == null) { return; }
            bool catching = game.Current == BricksGame.Step.Playing;
            float now = Time.unscaledTime;
            bool painting = Event.current.type == EventType.Repaint;
            // Step-change sounds run only on Repaint so Layout and input events in the same frame
            // don't replay them. _bricksStepAt later lets Once fire the confetti a single time per
            // Right step.
            if (painting && game.Current != _bricksStep)
            {
                if (game.Current == BricksGame.Step.Right) ArtSound.Play("fx.collect");
                else if (game.Current == BricksGame.Step.Wrong) ArtSound.Play("fx.thud");
                _bricksStep = game.Current; _bricksStepAt = now;
            }

            float headerY = body.y + 74;
            string prompt = game.Round.PromptKey ?? string.Empty;
            // A prompt such as "catch.colour" becomes "bricks.colour" (Substring(6) drops
            // "catch."); that key is used only if the text table has it, otherwise the prompt key
            // itself.
            string catchKey = prompt.StartsWith("catch.") ? "bricks." + prompt.Substring(6) : prompt;
            string promptText = Resolve(_text.Has(catchKey) ? catchKey : prompt, game.Round.PromptArgs);
            // The sign is at most 1200 wide with a 30-unit margin each side, and taller in upright
            // layout (120 against 84).
            float signW = Mathf.Min(1200, body.width - 60);
            Rect sign = new Rect(body.center.x - signW / 2f, headerY, signW, _upright ? 120 : 84);
            WoodSign(sign, promptText, 32);
            headerY = sign.yMax + 10;
            // While playing and before the ball moves, it shows the go prompt (touch wording if
            // touch is live); otherwise it shows caught items out of a fixed 4.
            string line = (catching && !game.Moving) ? _text.Get(TouchControls.Live ? "bricks.go.touch" : "bricks.go") : _text.Format("bricks.count", game.Caught.ToString(), 4.ToString());
            OutlinedLabel(new Rect(body.x + 30, headerY, body.width - 60, 40), line, PaddlesTapColumns, Color.white);
            headerY += 40;
            if (game.TimeLimit > 0)
            {
                // Fraction of time remaining, e.g. 3 of 10 seconds gives 0.3. Below 0.3 the fill
                // switches to the Wrong colour, and it keeps at least 12 wide so a sliver stays
                // visible until it reaches zero.
                float left = (float)(game.TimeLeft / game.TimeLimit);
                Rect bar = new Rect(sign.x + 60, headerY, sign.width - 120, 12);
                Panel(new Rect(bar.x - 3, bar.y - 3, bar.width + 6, bar.height + 6), new Color(0.15f, 0.1f, 0.25f, 0.6f));
                if (left > 0) Panel(new Rect(bar.x, bar.y, Mathf.Max(12, bar.width * left), bar.height), left < 0.3f ? Wrong : Sun);
                headerY += 20;
            }

            // The room takes the remaining height but never less than 220, even if that runs past
            // the body.
            Rect room = new Rect(body.x + 20, headerY, body.width - 40, Mathf.Max(220, body.yMax - headerY - 6));
            // Purple frame while playing, green on a Right step, red on any other step.
            Color doorwayFrame = catching ? new Color(0.45f, 0.3f, 0.6f, 0.9f) : (game.Current == BricksGame.Step.Right ? new Color(0.45f, 0.85f, 0.55f) : new Color(1f, 0.4f, 0.42f));
            Panel(new Rect(room.x - 5, room.y - 5, room.width + 10, room.height + 10), doorwayFrame, true);
            Panel(room, new Color(0.12f, 0.08f, 0.22f, 0.55f));
            if (catching)
            {
                // The pointer moves the tray only on Repaint and only over the room, as a fraction
                // of its width: a pointer a quarter of the way across gives 0.25.
                if (Event.current.type == EventType.Repaint && room.Contains(Event.current.mousePosition))
                    game.MoveTo((Event.current.mousePosition.x - room.x) / room.width);
                // On touch the room is split into ten equal columns sending options 1 to 10.
                if (TouchControls.Live)
                { float cols = room.width / 10f; for (int i = 0; i < 10; i++) Tap(new Rect(room.x + i * cols, room.y, cols, room.height), new TapAction { Option = i + 1 }); }
            }
            // Everything up to EndGroup is drawn relative to the room's top-left, which is why
            // BrickRect and later rects add no room.x or room.y.
            GUI.BeginGroup(room);
            // For a 1000 by 500 room each brick is 150 by 40.
            float brickWidth = room.width * 0.075f * 2f, brickHeight = room.height * 0.04f * 2f; // twice the size
            // Bricks are stored row by row, six to a row, at the game's fractions of the room.
            Rect BrickRect(int i) => new Rect((float)BricksGame.BrickX(i % 6) * room.width - brickWidth / 2f,
                (float)BricksGame.BrickY(i / 6) * room.height - brickHeight / 2f, brickWidth, brickHeight);
            if (painting)
            {
                // A brick that was present at the last repaint but is gone now gets dust, a crack
                // sound with random pitch and a crumb burst. The comparison is skipped when the
                // brick count changed, so a new layout doesn't read as breaks.
                if (_bricksSeen != null && _bricksSeen.Length == game.Bricks.Length)
                    for (int i = 0; i < game.Bricks.Length; i++)
                        if (_bricksSeen[i] && !game.Bricks[i])
                        {
                            // Same colour formula as drawing, so debris matches the brick: index 7
                            // is column 1, row 1, giving (1 + 3) mod the picture count.
                            int colour = ((i % 6) + (i / 6) * 3) % BrickPictures.Length;
                            _bricksDust.Add((BrickRect(i).center, now, colour));
                            ArtSound.Play("fx.crack", 0.8f, Random.Range(0.9f, 1.15f));
                            Burst(Bits.Crumbs, BrickRect(i).center, 10, brickHeight * 0.3f, BrickColours[colour], 0.9f);
                        }
                // A copy is kept so later changes inside the game's array can be compared against
                // it.
                _bricksSeen = (bool[])game.Bricks.Clone();
                // Each dust entry lives 0.6 seconds, matching the age scale used when drawing it.
                _bricksDust.RemoveAll(d => now - d.Born > 0.6f);
            }
            // Built once and reused; it depends on _small already existing.
            if (_bricksLabel == null) _bricksLabel = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 26, fontStyle = FontStyle.Bold, normal = { textColor = CellInk } };
            for (int i = 0; i < game.Bricks.Length; i++) if (game.Bricks[i])
                {
                    int col = i % 6, row = i / 6;
                    Rect r = BrickRect(i);
                    // The sprite reaches a quarter of a brick's height above its slot and one unit
                    // past each side.
                    ArtSprite(new Rect(r.x - 1, r.y - r.height * 0.25f, r.width + 2, r.height * 1.25f), MiniArt.Get(BricksArt, BrickPictures[(col + row * 3) % BrickPictures.Length]), Color.white);
                    string label = game.BrickLabels[i];
                    // Label font follows brick height, clamped between 22 and 36.
                    if (!string.IsNullOrEmpty(label)) { Rect face = new Rect(r.x + r.width * 0.04f, r.y - r.height * 0.05f, r.width * 0.92f, r.height * 1.1f); OutlinedLabel(face, label, Mathf.Clamp(Mathf.RoundToInt(r.height * 0.95f), 22, 36), Color.white); }
                }
            Texture2D dust = MiniArt.Get(BricksArt, "dust");
            foreach (var d in _bricksDust)
            {
                // Age runs from 0 at the break to 1 at 0.6 seconds.
                float age = (now - d.Born) / 0.6f;
                // Only colour indices 0 and 1 get break frames; index 1 is tinted warm, and frames
                // show only while ArtFramePlaying reports the animation is still running.
                Texture2D breaking = d.Colour <= 1 ? ArtFrame(BricksArt, "brick_break", now - d.Born, 14f, false) : null;
                if (breaking != null && ArtFramePlaying(BricksArt, "brick_break", now - d.Born, 14f))
                {
                    float s = brickWidth * 1.15f, sy = s * breaking.height / breaking.width;
                    ArtSprite(new Rect(d.At.x - s / 2f, d.At.y - sy / 2f, s, sy), breaking, d.Colour == 1 ? new Color(1f, 0.85f, 0.65f) : Color.white);
                }
                if (dust == null) continue;
                // Dust grows from 0.8 to 1.3 brick widths as age eases, and alpha falls as 1 −
                // age², e.g. 0.75 at half its life.
                float dustSize = brickWidth * (0.8f + 0.5f * Ease(age));
                ArtSprite(new Rect(d.At.x - dustSize / 2f, d.At.y - dustSize * 0.37f, dustSize, dustSize * dust.height / dust.width), dust, new Color(1f, 1f, 1f, 1f - age * age));
            }
            // The tray is 22% of room width and 12 to 24 high, sitting at 90% of the room's depth.
            float trayW = room.width * 0.11f * 2; // twice the size
            float trayH = Mathf.Clamp(room.height * 0.035f, 12, 24);
            Rect traySpot = new Rect((float)game.TrayX * room.width - trayW / 2f, 0.9f * room.height, trayW, trayH);
            if (painting)
            {
                // Delta capped at 0.05 s so a stalled frame doesn't snap the lean.
                float dt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
                // On the first frame _bricksTray is NaN, so movement is zero and no lean starts.
                float last = float.IsNaN(_bricksTray) ? traySpot.center.x : _bricksTray;
                _bricksTray = traySpot.center.x;
                // The lean target is 0.6 per unit of horizontal movement, clamped to ±10,
                // approached with factor 1 − e^(−14·dt), about 0.21 at 60 frames per second.
                _bricksLean = Mathf.Lerp(_bricksLean, Mathf.Clamp((traySpot.center.x - last) * 0.6f, -10f, 10f), 1f - Mathf.Exp(-dt * 14f));
                // Each new catch plays a coin whose pitch rises with the count (third catch: 1.24)
                // and restarts the tray bounce timer.
                if (game.Caught > _bricksCaught) { _bricksCatchAt = now; ArtSound.Play("ui.coin", 0.8f, 1f + 0.08f * game.Caught); Burst(Bits.Sparkles, new Vector2(traySpot.center.x, traySpot.y - 6), 8, 18f, Sun, 1f); }
                _bricksCaught = game.Caught;
            }
            float trayBounce = 6f * Wobble(now - _bricksCatchAt, 6f, 7f);
            Texture2D tray = MiniArt.Get(BricksArt, "tray");
            // Art height follows the tray's aspect but is held between 2.2 and 3.5 times the tray
            // slot height.
            float trayArt = Mathf.Max(trayH * 2.2f, Mathf.Min(trayW * tray.height / tray.width, trayH * 3.5f));
            Rect trayRect = new Rect(traySpot.x - 4, traySpot.y - trayArt * 0.35f + trayBounce, traySpot.width + 8, trayArt); // 8px wider
            // Very small leans are drawn unrotated.
            if (Mathf.Abs(_bricksLean) > 0.2f) ArtSpriteTurned(trayRect, tray, trayRect.center, _bricksLean, Color.white);
            else ArtSprite(trayRect, tray, Color.white);
            // Drop labels are sized from the room but clamped to 84–190 wide and 40–72 high.
            float dropW = Mathf.Clamp(room.width * 0.17f, 84, 190), dropH = Mathf.Clamp(room.height * 0.1f, 40, 72);
            Texture2D prize = MiniArt.Get(BricksArt, "gift_star");
            foreach (var drop in game.Drops)
            {
                Rect dr = new Rect((float)drop.X * room.width - dropW / 2, (float)drop.Y * room.height - dropH / 2, dropW, dropH);
                // The star sits left of the drop and swings ±12 around its left edge; the phase
                // uses the drop's X so neighbouring drops don't swing in step.
                if (prize != null) { float ps = dropH * 0.9f; ArtSpriteTurned(new Rect(dr.x - ps * 0.55f, dr.center.y - ps / 2, ps, ps * prize.height / prize.width), prize, new Vector2(dr.x, dr.center.y), Mathf.Sin(now * 4 + (float)drop.X * 10) * 12f, Color.white); }
                DrawFloat(dr, new Color(1f, 0.9f, 0.4f, 0.8f), drop.Label);
            }
            Texture2D ball = MiniArt.Get(BricksArt, "ball");
            float ballR = Mathf.Clamp(room.width * 0.022f, 13, 22);
            Vector2 ballPos = new Vector2((float)game.BallX * room.width, (float)game.BallY * room.height);
            if (painting)  // the bounce: wide and short for a moment whenever the ball changes its way
            {
                // A bounce is a sign flip of either movement component against the stored
                // direction, ignoring moves under 0.1 units and flips within 0.08 s of the last. A
                // vertical flip low in the room (BallY above 0.82) boings; otherwise a flip below
                // the second brick row plus 0.1 tocks; higher flips are silent.
                if (!float.IsNaN(_bricksBall.x) && catching) { Vector2 way = ballPos - _bricksBall; if (way.sqrMagnitude > 0.01f) { bool goneX = _bricksBallWay.x * way.x < 0, goneY = _bricksBallWay.y * way.y < 0; if ((goneX || goneY) && now - _bricksBounceAt > 0.08f) { _bricksBounceAt = now; if (goneY && game.BallY > 0.8200000000000001) ArtSound.Play("fx.boing", 0.6f, Random.Range(1f, 1.15f)); else if (game.BallY > BricksGame.BrickY(1) + 0.1) ArtSound.Play("fx.tock", 0.4f, 1f); } _bricksBallWay = way; } }
                _bricksBall = ballPos;
            }
            // Squash of up to 30%: the ball widens and flattens by the same factor.
            float bounce = 0.3f * Wobble(now - _bricksBounceAt, 8f, 10f);
            // The ball spins a full turn per second of unscaled time.
            if (ball != null) ArtSpriteTurned(new Rect(ballPos.x - ballR * (1 + bounce), ballPos.y - ballR * (1 - bounce), 2 * ballR * (1 + bounce), 2 * ballR * (1 - bounce)), ball, ballPos, now * 360f, Color.white);
            // The mistake label floats above the tray, clamped to stay inside the room.
            if (game.Current == BricksGame.Step.Wrong && game.Mistake != null) DrawFloat(new Rect(Mathf.Clamp(traySpot.center.x - dropW / 2, 0, room.width - dropW), traySpot.y - dropH - 6, dropW, dropH), new Color(1f, 0.4f, 0.42f), game.Mistake);
            if (game.Current == BricksGame.Step.Right) StarBurst(traySpot.center, trayW * 0.6f, Mathf.Repeat(now, 1f), 1f, Sun);
            if (game.Current == BricksGame.Step.Right && Once("bricks.right", _bricksStepAt)) Burst(Bits.Confetti, new Vector2(traySpot.center.x, traySpot.y - 20), 28, 12, new Color(0.6f, 0.8f, 1f), 1.3f);
            // Called before EndGroup so particles spawned in room-local positions line up with the
            // bricks and tray.
            DrawBits();
            GUI.EndGroup();
        }

        /// <summary>
        /// Flat fallback for the bubble game: status text, a caption bar of words spoken so far,
        /// and a staged room of three lanes. Bubbles rise through the lanes, each one a tap target
        /// while the round is talking.
        /// </summary>
        private void DrawBubblesPlain(Rect body, BubblesGame game, ActivityController activity)
        {
            DrawStatus(new Rect(body.x, body.y, body.width, 56), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            if (game.Current == BubblesGame.Step.Waiting || game.Current == BubblesGame.Step.Done) return;
            bool reading = game.Current == BubblesGame.Step.Talking, right = game.Current == BubblesGame.Step.Right;
            float y = body.y + 70f;
            int blunder = game.Missed + game.WrongPops;
            // Precedence: the go prompt before motion; during talking, a slip in the last 2.5 s
            // shows wrong_pop only when there were wrong pops and no misses, otherwise missed;
            // else the popped-filler count.
            string status = reading && !game.Moving ? _text.Get(TouchControls.Live ? "bubbles.go.touch" : "bubbles.go") : (reading && blunder > 0 && game.SinceSlip < 2.5 ? _text.Get(game.WrongPops > 0 && game.SinceSlip < 2.5 && game.Missed == 0 ? "bubbles.wrong_pop" : "bubbles.missed") : _text.Format("bubbles.count", game.PoppedFillers.ToString(), game.Fillers.ToString()));
            Rect hintRect = new Rect(body.x + 30, y, body.width - 60, _upright ? 64 : 40);
            UiText.Label(hintRect, status, FitStyle(new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 28, wordWrap = true }, status, hintRect));
            y = hintRect.yMax + 6;

            string centered = string.Empty;
            // Joins, space-separated, the text of every bubble already born, but only while
            // moving.
            foreach (var b in game.Bubbles) if (game.Moving && game.Elapsed >= b.Born) centered = centered.Length == 0 ? b.Text : centered + " " + b.Text;
            Rect bar = new Rect(body.x + 20, y, body.width - 40, SlotHeight);
            Panel(bar, new Color(0.1f, 0.08f, 0.18f), true);
            GUIStyle spoken = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 26, fontStyle = FontStyle.Italic };
            spoken.normal.textColor = Color.white;
            string bubbleName = centered;
            // Drops leading words until the caption fits within 28 units of the bar: "one two
            // three" becomes "… two three", then "… three". The search starts past an existing "…
            // " prefix, and it stops when no space is left.
            if (bubbleName.Length > 0) while (spoken.CalcSize(new GUIContent(bubbleName)).x > bar.width - 28) { int cut = bubbleName.IndexOf(' ', bubbleName.StartsWith("… ") ? 2 : 0); if (cut < 0) break; bubbleName = "… " + bubbleName.Substring(cut + 1); }
            UiText.Label(bar, bubbleName, spoken);
            y = bar.yMax + 6;

            Rect room = new Rect(body.x + 20, y, body.width - 40, Mathf.Max(260, body.yMax - y - 6));
            // Border is Ink while talking, Done on Right, Wrong otherwise.
            Panel(room, reading ? Ink : (right ? Done : Wrong), true);
            Rect inset = new Rect(room.x + 4, room.y + 4, room.width - 8, room.height - 8);
            Bar(inset, BubbleStage);

            // Side curtains take the smaller of PictureNameHeight and 5% of the inset width.
            float curtain = Mathf.Min(PictureNameHeight, inset.width * 0.05f);
            Bar(new Rect(inset.x, inset.y, curtain, inset.height), BubbleCurtain);
            Bar(new Rect(inset.xMax - curtain, inset.y, curtain, inset.height), BubbleCurtain);
            // The bottom ledge height comes from MoleDizzy as a fraction of the inset, clamped to
            // 56–110.
            float crossH = Mathf.Clamp(inset.height * MoleDizzy, 56, 110);
            Bar(new Rect(inset.x, inset.yMax - crossH, inset.width, crossH), new Color(0.45f, 0.3f, 0.18f));
            // The playfield excludes both curtains and the ledge and is split into three lanes.
            Rect playfield = new Rect(inset.x + curtain, inset.y, inset.width - 2 * curtain, inset.height - crossH);
            float laneW = playfield.width / 3f, slotH = Mathf.Clamp(playfield.height * 0.15f, 50, 84);
            // The dots that follow build a face on the ledge: body, head, two eyes and a mouth.
            float trayH = crossH * 0.62f; Vector2 hand = new Vector2(inset.center.x, inset.yMax - crossH * 0.55f);
            Dot(new Rect(hand.x - trayH * 0.7f, hand.y + trayH * 0.2f, trayH * 1.4f, trayH * 1.2f), new Color(0.26f, 0.5f, 0.78f));
            Dot(new Rect(hand.x - trayH / 2, hand.y - trayH / 2, trayH, trayH), new Color(0.98f, 0.82f, 0.66f));
            Dot(new Rect(hand.x - trayH * 0.24f, hand.y - trayH * 0.14f, trayH * 0.12f, trayH * 0.12f), CellInk);
            Dot(new Rect(hand.x + trayH * 0.12f, hand.y - trayH * 0.14f, trayH * 0.12f, trayH * 0.12f), CellInk);
            // The mouth opens and closes between 0 and 1 while talking and moving, resting at 0.15
            // otherwise.
            float beak = reading && game.Moving ? Mathf.Abs(Mathf.Sin(Time.time * 9f)) : 0.15f;
            Dot(new Rect(hand.x - trayH * 0.13f, hand.y + trayH * 0.12f, trayH * 0.26f, trayH * (0.06f + 0.2f * beak)), new Color(0.6f, 0.16f, 0.18f));
            if (reading && !TouchControls.Live) Bar(new Rect(playfield.x + game.Lane * laneW + 3, playfield.y, laneW - 6, playfield.height), new Color(1f, 1f, 1f, 0.07f));
            // Lane taps (options 1 to 3) exist only before motion starts.
            if (reading && !game.Moving) for (int i = 0; i < 3; i++) Tap(new Rect(playfield.x + i * laneW, playfield.y, laneW, playfield.height), new TapAction { Option = i + 1 });
            GUIStyle inStyle = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = PaddlesTapColumns, fontStyle = FontStyle.Bold };
            inStyle.normal.textColor = CellInk;
            // Index of the bubble aimed at by the current lane for non-touch play while moving; −1
            // means none.
            int pointed = reading && !TouchControls.Live && game.Moving ? game.Target(game.Lane) : -1;
            for (int i = 0; i < game.Bubbles.Count; i++)
            {
                SpeechBubble b = game.Bubbles[i];
                float h = (float)game.Height(b);
                // While talking, game.Flying decides visibility; afterwards unpopped, unfinished
                // bubbles with height in [0, 1) stay on screen.
                if (reading ? game.Flying(b) : (!b.Popped && !b.Gone && h >= 0 && h < 1))
                {
                    // Each bubble sways sideways by 4% of a lane, phased by index, and rises from
                    // the bottom slot (h = 0) to the top slot (h = 1).
                    Vector2 c = new Vector2(playfield.x + (b.Lane + 0.5f) * laneW + Mathf.Sin((float)game.Elapsed * 1.7f + i) * laneW * 0.04f, Mathf.Lerp(playfield.yMax - slotH * 0.5f, playfield.y + slotH * 0.5f, h));
                    inStyle.fontSize = PaddlesTapColumns;
                    // Width fits the text plus 64, at least 1.5 slot heights and at most the lane
                    // minus 10; the font then shrinks in steps of 2, down to 16, until the text
                    // fits 44 inside.
                    float width = Mathf.Min(laneW - 10, Mathf.Max(slotH * 1.5f, inStyle.CalcSize(new GUIContent(b.Text)).x + 64));
                    while (inStyle.fontSize > 16 && inStyle.CalcSize(new GUIContent(b.Text)).x > width - 44) inStyle.fontSize -= 2;
                    Rect box = new Rect(c.x - width / 2, c.y - slotH / 2, width, slotH);
                    // After talking, fillers get a thick Sun outline; while talking only the
                    // aimed-at bubble does.
                    Color stroke = !reading && b.Filler ? Sun : (i == pointed ? Sun : new Color(0.55f, 0.75f, 0.98f));
                    float w = i == pointed || !reading && b.Filler ? 8f : 3f;
                    // The aimed-at bubble also gets a soft halo pulsing between 12 and 18 units.
                    if (i == pointed) { float r = 12f + 6 * Mathf.Abs(Mathf.Sin(Time.time * 5f)); Dot(new Rect(box.x - r, box.y - r, box.width + 2 * r, box.height + 2 * r), new Color(Sun.r, Sun.g, Sun.b, 0.4f)); }
                    Dot(new Rect(box.x - w, box.y - w, box.width + 2 * w, box.height + 2 * w), stroke);
                    Dot(box, BubbleSkin);
                    Dot(new Rect(box.x + box.width * 0.2f, box.y + box.height * 0.14f, box.width * 0.16f, box.height * 0.14f), Color.white);
                    UiText.Label(new Rect(box.x + 8, box.y, box.width - 16, box.height), b.Text, inStyle);
                    // Bubble taps use 100 + index so they never collide with lane options 1 to 3.
                    if (reading) Tap(new Rect(box.x - 8, box.y - 8, box.width + 16, box.height + 16), new TapAction { Option = 100 + i });
                }
            }
            // A faint line marks the playfield's top edge.
            Bar(new Rect(playfield.x, playfield.y, playfield.width, 4), new Color(1f, 1f, 1f, 0.35f));
        }
    }
}
