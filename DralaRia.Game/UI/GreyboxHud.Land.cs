/*
 * Draws several mini-game screens for an immediate-mode HUD that is re-run on every GUI event. The
 * land game is drawn with sprites when its art loads, and with flat panels through DrawLandPlain
 * when it does not. Both read the game's question, step, fence and positions each call and
 * register one tap per yard cell. The sprite path keeps its own animation state across calls in
 * _land* fields, such as step start time, post count, walker position and facing, and uses them to
 * fire sounds and effects once per change. DrawZenvovan draws a reacting mascot from circles, and
 * DrawLightsPlain draws a single-lamp question with a tappable answer pill.
 */
using System;
using DralaRia.Content;
using DralaRia.MiniGames.Questions;
using UnityEngine;
using UiText = UnityEngine.GUI;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>
        /// Flat-colour land screen, used when the sprite art is unavailable; it follows the same
        /// layout as DrawLand but keeps no animation state between calls.
        /// </summary>
        private void DrawLandPlain(Rect body, MiniGames.Land.LandGame game, ActivityController activity)
        {
            DrawStatus(
                new Rect(body.x, body.y, body.width, 56),
                activity);

            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);

            var ask = game.Ask;
            // Waiting and Done leave only the status and progress drawn; the yard is not shown.
            if (ask == null || game.Current == MiniGames.Land.LandGame.Step.Waiting
                || game.Current == MiniGames.Land.LandGame.Step.Done)
            {
                return;
            }

            // Asks spanning more than one year use a format with three arguments; a single year
            // leaves the year count out.
            var whole = ask.Years > 1
                ? _text.Format("land.ask.years",
                    ask.Rate.ToString(), ask.Capital.ToString(), ask.Years.ToString())
                : _text.Format("land.ask.one", ask.Rate.ToString(), ask.Capital.ToString());
            // The extra told sentence is added only on the first step (StepNumber 0 or 1), so
            // later steps show just the question.
            if (ask.Told && game.StepNumber <= 1)
            {
                whole += " " + _text.Format("land.told",
                    ask.Rate.ToString(), ask.Coins.ToString());
            }

            // The wrapped, centred style is built once from _resultTitle and cached in _catchAsk
            // for later frames.
            if (_catchAsk == null)
            {
                _catchAsk = new GUIStyle(_resultTitle)
                {
                    fontSize = 38,
                    wordWrap = true,
                    alignment = TextAnchor.MiddleCenter,
                };
            }

            bool fencing = game.Current == MiniGames.Land.LandGame.Step.Wrong;
            bool caught = game.Current == MiniGames.Land.LandGame.Step.Wrong;
            bool won = game.Current == MiniGames.Land.LandGame.Step.Right;

            float y = body.y + 70;
            // Upright layouts get a taller sign (112 against 84) because the narrower width wraps
            // the question onto more lines.
            var asked = new Rect(body.x + 30, y, body.width - 60, _upright ? 112 : 84);
            Panel(new Rect(asked.x - 5, asked.y - 5, asked.width + 10, asked.height + 10), Sun, true);
            Panel(asked, Ink, false);
            var inside = new Rect(asked.x + 16, asked.y + 4, asked.width - 32, asked.height - 8);
            UiText.Label(inside, whole, FitStyle(_catchAsk, whole, inside));
            y = asked.yMax + 10;

            var statusStyle = new GUIStyle(_small)
            {
                alignment = TextAnchor.MiddleCenter,
                fontSize = 24,
            };
            // The won figure is plots times coin value, for example 7 claimed plots at 5 coins
            // each shows 35.
            var worth = _text.Format("land.coin", ask.Coin.ToString()) + "   ·   "
                + _text.Format("land.won", (game.Won * ask.Coin).ToString());
            // The lost part appears only after the first loss and is formatted as that count
            // against 3.
            if (game.Lost > 0)
            {
                worth += "   ·   " + _text.Format("land.lost", game.Lost.ToString(), 3.ToString());
            }
            var caption = new Rect(body.x + 20, y, body.width - 40, 32);
            UiText.Label(caption, worth, FitStyle(statusStyle, worth, caption));
            y += 38;

            var block = new Rect(body.x + 16, y, body.width - 32,
                Mathf.Max(240, body.yMax - y - 8));
            // The yard is 12 by 12 cells; cell is floored so the grid lands on whole pixels, for
            // example a 600 by 500 block gives 500 / 12 = 41.67, floored to 41, and a 492-pixel
            // square centred horizontally.
            int size = 12;
            float cell = Mathf.Floor(Mathf.Min(block.width, block.height) / size);
            var yard = new Rect(block.center.x - cell * size / 2, block.y, cell * size, cell * size);

            // The border turns Wrong or Done on a judged step and stays faint white otherwise.
            Panel(new Rect(yard.x - 5, yard.y - 5, yard.width + 10, yard.height + 10),
                caught ? Wrong : (won ? Done : new Color(1, 1, 1, 0.22f)), true);
            // The whole yard is painted in the path colour, then a 10 by 10 grass square inset by
            // one cell covers the middle, leaving a one-cell ring of path colour.
            Bar(yard, LandPath);
            Bar(new Rect(yard.x + cell, yard.y + cell, cell * 10, cell * 10), LandGrass);

            for (int ayf = 0; ayf < 12; ayf++)
            {
                for (int aye = 0; aye < 12; aye++)
                {
                    var area = new Rect(yard.x + aye * cell, yard.y + ayf * cell, cell, cell);
                    // Only cells that OnPath rejects carry plot fill and a coin dot; path cells
                    // just get a tap target.
                    if (!MiniGames.Land.LandGame.OnPath(aye, ayf))
                    {
                        bool claimed = game.IsWon(aye, ayf);
                        bool fenced = game.InFence(aye, ayf);
                        if (claimed)
                        {
                            // Claimed plots show Done when the step is Right, Wrong when the step
                            // is Wrong and game.Caught is false, Sun for the first half second
                            // after a claim, and LandWon otherwise.
                            Bar(new Rect(area.x + 1, area.y + 1, cell - 2, cell - 2),
                                won ? Done : (caught && !game.Caught
                                    ? Wrong
                                    : (game.SinceWon < 0.5f ? Sun : LandWon)));
                        }
                        else if (fenced)
                        {
                            Bar(new Rect(area.x + 1, area.y + 1, cell - 2, cell - 2), Sun);
                        }

                        // The dot is inset by 20% of a cell on each side, so it spans 60% of the
                        // cell.
                        float pad = cell * 0.2f;
                        Dot(new Rect(area.x + pad, area.y + pad, cell - pad * 2, cell - pad * 2),
                            claimed || fenced
                                ? LandGold
                                : new Color(LandGold.r, LandGold.g, LandGold.b, 0.55f));
                    }

                    if (fencing)
                    {
                        // Tap options are one-based cell indices, aye + ayf * 12 + 1; cell (3, 2)
                        // maps to 28, and the full range is 1 to 144.
                        Tap(area, new Controls.TapAction { Option = aye + ayf * 12 + 1 });
                    }
                }
            }

            // Guard and player dots are inset by 8% of a cell on each side, and each gets a
            // smaller inner dot.
            float gap = cell * 0.08f;
            var gr = new Rect(
                yard.x + game.GuardX * cell + gap, yard.y + game.GuardY * cell + gap,
                cell - gap * 2, cell - gap * 2);
            Dot(gr, Wrong);
            Dot(new Rect(gr.x + gr.width * 0.3f, gr.y + gr.height * 0.3f,
                gr.width * 0.4f, gr.height * 0.4f), new Color(0.3f, 0.05f, 0.05f));

            var pr = new Rect(
                yard.x + game.X * cell + gap, yard.y + game.Y * cell + gap,
                cell - gap * 2, cell - gap * 2);
            // The player dot stays red for 0.8 seconds after a loss.
            Dot(pr, game.SinceLost < 0.8 ? Wrong : Color.white);
            Dot(new Rect(pr.x + pr.width * 0.25f, pr.y + pr.height * 0.25f,
                pr.width * 0.5f, pr.height * 0.5f), CellInk);
        }

        /// <summary>
        /// Sprite version of the land screen; it also plays sounds and spawns effects, which rely
        /// on the _land* fields to notice changes between calls.
        /// </summary>
        private void DrawLand(Rect body, MiniGames.Land.LandGame game, ActivityController activity)
        {
            // The condition short-circuits, so the backdrop is not attempted when the grass tile
            // is missing, and any failure falls back to the flat version.
            if (MiniArt.Get(LandArt, "tile_grass") == null || !MiniBackdrop(body, LandArt, "background"))
            {
                DrawLandPlain(body, game, activity);
                return;
            }

            // When the status text is too wide to share the top row with the score,
            // it is drawn as a big title further down and the row is omitted.
            string status = string.IsNullOrEmpty(activity.StatusKey) ? null : _text.Get(activity.StatusKey);
            // A separate title is needed only in the upright layout, and only when the status text
            // is wider than the top row minus the score and both card pads, after scaling by
            // TouchTextBoost.
            bool titleNeeds = _upright && status != null
                && _title.CalcSize(new GUIContent(status)).x > (body.width - ScoreWidth - CardPad * 2)
                    * TouchTextBoost;
            if (!titleNeeds)
            {
                DrawStatus(new Rect(body.x, body.y, body.width, 56), activity);
            }

            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);

            var ask = game.Ask;
            // Waiting and Done stop after status and progress, as in the flat version.
            if (ask == null || game.Current == MiniGames.Land.LandGame.Step.Waiting
                || game.Current == MiniGames.Land.LandGame.Step.Done)
            {
                return;
            }

            float t = Time.unscaledTime;
            // The step start time is recorded on change; the Wrong border pulse, the win hop and
            // the win star burst are all timed from _landStepAt.
            if (game.Current != _landStep)
            {
                _landStep = game.Current;
                _landStepAt = t;
                if (game.Current == MiniGames.Land.LandGame.Step.Right)
                {
                    // The collect sound plays once, on entering Right.
                    ArtSound.Play("fx.collect", RightPopTime, 1f, 0.06f);
                }
                if (game.Current == MiniGames.Land.LandGame.Step.Wrong)
                {
                    // Entering Wrong clears existing effect bits.
                    ClearBits();
                }
            }
            bool fencing = game.Current == MiniGames.Land.LandGame.Step.Wrong;
            bool caught = game.Current == MiniGames.Land.LandGame.Step.Wrong;
            bool won = game.Current == MiniGames.Land.LandGame.Step.Right;

            float y = body.y + 74;
            var whole = ask.Years > 1
                ? _text.Format("land.ask.years",
                    ask.Rate.ToString(), ask.Capital.ToString(), ask.Years.ToString())
                : _text.Format("land.ask.one", ask.Rate.ToString(), ask.Capital.ToString());
            if (ask.Told && game.StepNumber <= 1)
            {
                whole += " " + _text.Format("land.told", ask.Rate.ToString(), ask.Coins.ToString());
            }
            // The sign is capped at 1100 pixels wide and keeps a 30-pixel margin on each side on
            // narrower bodies.
            float askW = Mathf.Min(1100f, body.width - 60);
            var asked = new Rect(body.center.x - askW / 2, y, askW, _upright ? 112 : 78);
            WoodSign(asked, whole, 32);
            y = asked.yMax + 12;

            if (titleNeeds)
            {
                // The oversize status goes below the sign, and the 86 pixels it takes push the
                // rest of the layout down.
                WrappedOutlined(new Rect(body.x + CardPad, y, body.width - CardPad * 2, 80),
                    status, 32);
                y += 86;
            }

            string worth = _text.Format("land.coin", ask.Coin.ToString()) + "   ·   "
                + _text.Format("land.won", (game.Won * ask.Coin).ToString());
            if (game.Lost > 0)
            {
                worth += "   ·   " + _text.Format("land.lost", game.Lost.ToString(), 3.ToString());
            }
            // Outlined, not boxed: the picture reads straight through the figures.
            OutlinedLabel(new Rect(body.x + 20, y, body.width - 40, 32), worth, 24, Color.white);
            y += 38;

            var block = new Rect(body.x + 16, y, body.width - 32, Mathf.Max(240, body.yMax - y - 8));
            int size = 12;
            float cell = Mathf.Floor(Mathf.Min(block.width, block.height) / size);
            var yard = new Rect(block.center.x - cell * size / 2, block.y, cell * size, cell * size);

            // Screen centre of a yard cell.
            Vector2 Centre(int aye, int ayf) => new Vector2(
                yard.x + (aye + 0.5f) * cell, yard.y + (ayf + 0.5f) * cell);

            // The picture stays the whole frame; the bars are the verdict.
            Panel(new Rect(yard.x - 6, yard.y - 4, yard.width + 12, yard.height + 12),
                new Color(0, 0, 0, 0.25f), false);
            if (caught || won)
            {
                // The Wrong border alpha pulses as 0.7 + 0.3 * sin, so it swings between 0.4 and
                // 1.0.
                Panel(new Rect(yard.x - 7, yard.y - 7, yard.width + 14, yard.height + 14),
                    won ? Done : new Color(Wrong.r, Wrong.g, Wrong.b, 0.7f + 0.3f * Mathf.Sin((t - _landStepAt) * 10)),
                    false);
            }

            var tilePath = MiniArt.Get(LandArt, "tile_path");
            var tileGrass = MiniArt.Get(LandArt, "tile_grass");
            var tileClaimed = MiniArt.Get(LandArt, "tile_claimed");
            var coin = MiniArt.Get(LandArt, "coin");
            // Hot covers the half second after a claim; it tints claimed tiles and drives the
            // sparkles further down.
            bool hot = game.SinceWon < 0.5f;
            var landTint = won ? new Color(0.75f, 1f, 0.75f)
                : (caught && !game.Caught ? new Color(1f, 0.6f, 0.55f) : (hot ? new Color(1f, 1f, 0.8f) : Color.white));
            for (int ayf = 0; ayf <= 11; ayf++)
            {
                for (int aye = 0; aye <= 11; aye++)
                {
                    // Each tile is drawn half a pixel larger than a cell, so it overlaps its right
                    // and lower neighbours.
                    var area = new Rect(yard.x + aye * cell, yard.y + ayf * cell, cell + 0.5f, cell + 0.5f);
                    if (MiniGames.Land.LandGame.OnPath(aye, ayf))
                    {
                        ArtSprite(area, tilePath, Color.white);
                    }
                    else
                    {
                        bool claimed = game.IsWon(aye, ayf);
                        bool fenced = game.InFence(aye, ayf);
                        // Only claimed tiles are tinted with landTint; grass and path tiles stay
                        // untinted.
                        ArtSprite(area, claimed ? tileClaimed : tileGrass, claimed ? landTint : Color.white);
                        if (fenced)
                        {
                            Panel(new Rect(area.x + 2, area.y + 2, cell - 4, cell - 4),
                                new Color(Sun.r, Sun.g, Sun.b, 0.35f), false);
                        }

                        // A coin on every plot, faded until it is fenced or claimed.
                        float flower = cell * 0.6f;
                        ArtSprite(new Rect(area.x + (cell - flower) / 2, area.y + (cell - flower) / 2,
                                flower, flower), coin,
                            claimed || fenced ? Color.white : new Color(1f, 1f, 1f, 0.6f));
                    }

                    if (fencing)
                    {
                        Tap(area, new Controls.TapAction { Option = aye + ayf * 12 + 1 });
                    }
                }
            }

            // The fence posts pop in as they are planted; the last one lands with an overshoot.
            var fencePath = MiniArt.Get(LandArt, "fence");
            var post = MiniArt.Get(LandArt, "fence_post");
            // Only a rise in the post count resets the pop timer and plays the thunk, so a
            // shrinking or cleared fence updates the count silently.
            if (game.Fence.Count != _landPosts)
            {
                if (game.Fence.Count > _landPosts)
                {
                    _landPostAt = t;
                    ArtSound.Play("fx.thunk", 0.45f, UnityEngine.Random.Range(1.1f, 1.3f), 0.05f);
                }
                _landPosts = game.Fence.Count;
            }
            // Each post is joined to the next, and the last post is joined to the player's current
            // cell, so the fence trails the walker.
            for (int i = 0; i < game.Fence.Count; i++)
            {
                var a = Centre(game.Fence[i].Item1, game.Fence[i].Item2);
                var b = i + 1 < game.Fence.Count
                    ? Centre(game.Fence[i + 1].Item1, game.Fence[i + 1].Item2)
                    : Centre(game.X, game.Y);
                var seg = b - a;
                // Segments under one pixel long are skipped, for example when the player stands on
                // the last post; this avoids a zero-length sprite with an undefined angle.
                if (seg.sqrMagnitude < 1)
                {
                    continue;
                }

                float len = seg.magnitude;
                float thick = cell * 0.42f;
                var mid = (a + b) / 2;
                // The strip is centred on the segment midpoint and rotated by the segment's angle
                // in degrees.
                ArtSpriteTurned(new Rect(mid.x - len / 2, mid.y - thick / 2, len, thick),
                    fencePath, mid, Mathf.Atan2(seg.y, seg.x) * Mathf.Rad2Deg, Color.white);
            }
            for (int i = 0; i < game.Fence.Count; i++)
            {
                var postAt = Centre(game.Fence[i].Item1, game.Fence[i].Item2);
                // Only the newest post animates its growth, using EaseOutBack over BubbleRise
                // seconds from _landPostAt; all earlier posts are drawn at full size.
                float grow = cell * 0.6f * (i == game.Fence.Count - 1
                    ? EaseOutBack(Mathf.Clamp01((t - _landPostAt) / BubbleRise))
                    : 1f);
                float postWidth = grow * 67f / 96f;
                ArtSprite(new Rect(postAt.x - postWidth / 2, postAt.y - grow * 0.75f, postWidth, grow),
                    post, Color.white);
            }

            // The sparkle sound fires only on the frame where hot turns on, not for the whole half
            // second.
            if (hot && !_landWasFresh)
            {
                ArtSound.Play("world.sparkle", LinkBurstLife, 1f, 0.06f);
            }
            _landWasFresh = hot;
            if (hot)
            {
                var twinkle = MiniArt.Get(LandArt, "claim_sparkle");
                // Age runs from 0 to 1 across the half second; sparkles grow from 0.7 to 1.2 cells
                // wide, drift up by up to 0.3 cells and fade out.
                float age = (float)game.SinceWon / 0.5f;
                for (int ayf = 1; ayf < 11; ayf++)
                {
                    for (int aye = 1; aye < 11; aye++)
                    {
                        // Only the inner 10 by 10 cells are checked, and only where aye + ayf is
                        // even, so claimed plots sparkle in a checkerboard: (1, 1) and (1, 3) do,
                        // (1, 2) does not.
                        if (!game.IsWon(aye, ayf) || (aye + ayf) % 2 != 0)
                        {
                            continue;
                        }

                        var sparkAt = Centre(aye, ayf);
                        float s = cell * (0.7f + 0.5f * age);
                        ArtSprite(new Rect(sparkAt.x - s / 2, sparkAt.y - s / 2 - age * cell * 0.3f, s, s * 187f / 192f),
                            twinkle, new Color(1, 1, 1, 1 - age));
                    }
                }
            }

            float pawSize = cell * 1.25f;
            var guardAt = Centre(game.GuardX, game.GuardY);
            var crow = MiniArt.Get(LandArt, "crow_guard");
            float guardBob = Mathf.Sin(t * 10) * cell * 0.05f;
            // The guard is drawn only if its sprite loads; it bobs and squashes out of phase,
            // stretching wide as it shrinks tall.
            if (crow != null)
            {
                float gpulse = 0.05f * Mathf.Sin(t * 10);
                var rest = new Rect(guardAt.x - pawSize / 2, guardAt.y - pawSize * 0.55f + guardBob,
                    pawSize, pawSize * crow.height / crow.width);
                ArtSquash(rest, crow, rest.center, 1 + gpulse, 1 - gpulse, 0, Color.white);
            }

            var at = Centre(game.X, game.Y);
            int cellNow = game.X + game.Y * 12;
            // The drawn position snaps instead of gliding when it has not been set yet or lags
            // more than three cells; with 40-pixel cells, that is a gap over 120 pixels.
            if (float.IsNaN(_landPos.x) || (at - _landPos).magnitude > cell * 3)
            {
                _landPos = at; // a fresh level starts in place, not gliding in
            }
            // Cell changes are detected by index, X + Y * 12, and not by pixel position.
            if (cellNow != _landCell)
            {
                // A negative _landCell skips the hop and dust, so no sound plays for a first
                // placement or while not fencing.
                if (_landCell >= 0 && fencing)
                {
                    // Every step of the walk: a hop sound and a puff of dust.
                    ArtSound.Play("fx.hop", 0.25f, UnityEngine.Random.Range(1.1f, 1.35f), 0.05f);
                    Burst(Bits.Dust, new Vector2(_landPos.x, _landPos.y + cell * 0.3f),
                        3, cell * 0.25f, new Color(0.85f, 0.78f, 0.6f), 0.5f);
                }
                // Facing updates only when the horizontal gap exceeds a pixel, so vertical moves
                // keep the last facing.
                if (Mathf.Abs(at.x - _landPos.x) > 1)
                {
                    _landLeft = at.x < _landPos.x;
                }

                _landCell = cellNow;
                _landMovedAt = t;
            }
            // The glide advances only on Repaint, so extra layout and input passes in a frame do
            // not speed it up; speed is 9 cells per second, and the clamp to 0.05 seconds limits
            // one frame to 0.45 cells.
            if (Event.current.type == EventType.Repaint)
            {
                _landPos = Vector2.MoveTowards(_landPos, at, cell * 9 * Mathf.Min(Time.unscaledDeltaTime, 0.05f));
            }
            var pawAt = _landPos;
            bool hurt = game.SinceLost < 0.8;
            // The hurt sounds and sparkle burst fire only on the frame that hurt turns on.
            if (hurt && !_landWasHurt)
            {
                ArtSound.Play("fx.flap", LinkBurstLife, 1f, 0.06f);
                ArtSound.Play("fx.squeak", 0.7f, LinkBurstLife, 0.06f);
                Burst(Bits.Sparkles, pawAt, 6, cell * 0.3f, Wrong, cell / 80);
            }
            _landWasHurt = hurt;
            // The hurt sprite is used only if it exists; otherwise the normal sprite is used, and
            // the run frame replaces either.
            var mage = (hurt ? MiniArt.Get(LandArt, "hamster_hurt") : null)
                ?? MiniArt.Get(LandArt, "hamster");
            // The run cycle plays only while walking the fence.
            var run = fencing && !hurt && ((at - _landPos).sqrMagnitude > 1
                || t - _landMovedAt < 0.25f)
                ? ArtFrame(LandArt, "hamster_run", t, 10, true)
                : null;
            if (run != null)
            {
                mage = run;
            }
            // Running uses no lift, fencing bobs by up to 0.08 cell, and a win hops by up to 0.2
            // cell timed from the step start.
            float lift = run != null ? 0
                : fencing ? Mathf.Abs(Mathf.Sin(t * 8)) * cell * 0.08f
                : won ? Mathf.Abs(Mathf.Sin((t - _landStepAt) * 8)) * cell * 0.2f : 0;
            float shake = hurt ? Mathf.Sin(t * 40) * cell * 0.08f : 0;
            if (mage != null)
            {
                // Height follows the sprite's own aspect ratio at a fixed width of 1.25 cells.
                var size2 = pawSize * mage.height / mage.width;
                var mageAt = new Rect(pawAt.x - pawSize / 2 + shake, pawAt.y - pawSize * 0.6f - lift,
                    pawSize, size2);

                // The run flips to face where it is heading.
                if (_landLeft && run != null)
                {
                    ArtMirrored(mageAt, mage);
                }
                else
                {
                    ArtSprite(mageAt, mage, Color.white);
                }
            }

            if (won)
            {
                StarBurst(pawAt, cell * 2, t - _landStepAt, 1f, Sun);
            }
            // The confetti burst is passed to Once, keyed by this step's start time, so that it is
            // not spawned again each frame.
            if (won && Once("land.right", _landStepAt))
            {
                Burst(Bits.Confetti, new Vector2(yard.center.x, yard.y + yard.height * 0.3f),
                    36, 15, Sun, 1.6f);
            }
            // Effect bits are drawn last, over the yard and characters.
            DrawBits();
        }

        /// <summary>
        /// Draws wrapped centred text with a dark outline, shrinking the font to fit the area.
        /// </summary>
        private void WrappedOutlined(Rect area, string text, int fontSize)
        {
            var style = new GUIStyle(_resultTitle)
            {
                fontSize = fontSize,
                wordWrap = true,
                alignment = TextAnchor.MiddleCenter,
            };
            // The font shrinks by 2 each pass while the text is too tall or its longest word is
            // too wide, and it does not go below 18; starting at 32, it can drop through 30, 28
            // and so on down to 18.
            while (style.fontSize > 18 && (style.CalcHeight(new GUIContent(text), area.width) > area.height
                || LongestWord(style, text) > area.width))
            {
                style.fontSize -= 2;
            }

            // A dark red outline first, then the white text over it.
            style.normal.textColor = new Color(0.25f, 0.05f, 0.05f, 0.9f);
            // Outline offset scales with the final size but is at least 2 pixels; at size 32 it is
            // 2.24.
            float off = Mathf.Max(2, style.fontSize * 0.07f);
            // The dark copy is drawn left, right, up, down and once down-right, then the white
            // text goes over it at the true position.
            foreach (var d in new Vector2[] { new Vector2(-off, 0), new Vector2(off, 0),
                new Vector2(0, -off), new Vector2(0, off), new Vector2(off, off) })
            {
                UiText.Label(new Rect(area.x + d.x, area.y + d.y, area.width, area.height), text, style);
            }

            style.normal.textColor = Color.white;
            UiText.Label(area, text, style);
        }

        /// <summary>
        /// Draws the panda above a card's top edge from tinted circles, reacting to the last answer
        /// and to a passed result.
        /// </summary>
        private void DrawZenvovan(Rect card, ActivityController activity, float titleEnd)
        {
            // Drawing happens only on Repaint, because GUI.DrawTexture on other event types
            // produces nothing visible, and it also needs the circle texture.
            if (Event.current.type != EventType.Repaint || _circleTexture == null)
            {
                return;
            }

            float age = Time.time - _answerAt;
            bool playing = activity.Current == ActivityController.Screen.Playing;
            bool passing = activity.Current == ActivityController.Screen.Result;
            // Cheer covers RightPopTime after a right answer while playing, and wobble covers 1.4
            // seconds after a wrong one; a negative age counts as neither.
            bool cheer = playing && _answerRight && age >= 0 && age < RightPopTime;
            bool wobble = playing && !_answerRight && age >= 0 && age < 1.4f;
            bool celebrate = passing && activity.Session.Game.Passed;
            // The streak counts only during a cheer, so the stars and bigger hops end with it.
            int streak = cheer ? _answerStreak : 0;

            float cx = card.xMax - 290;

            // When the board title reaches the panda, it moves inward and sits
            // higher, clear of the title.
            bool askBelow = titleEnd > cx - 75.6f;
            // If the title reaches within 75.6 pixels of the default centre, the panda shifts to
            // whichever is further right, the card centre or 250 from the right edge, and later
            // rises by PictureNameHeight.
            if (askBelow)
            {
                cx = Mathf.Max(card.center.x, card.xMax - 250);
            }

            // A cheer is one sine arc, or two at a streak of 3 or more, with height 18 + 4 *
            // min(streak, 6); streak 2 gives 26 and streak 8 gives 42. A wrong answer dips
            // downward and eases back over its last 0.3 seconds, and otherwise the panda sways by
            // 2 pixels.
            float hop = cheer
                ? Mathf.Abs(Mathf.Sin(age / RightPopTime * Mathf.PI * (streak >= 3 ? 2 : 1)))
                    * (18 + Mathf.Min(streak, 6) * 4)
                : (celebrate
                    ? Mathf.Abs(Mathf.Sin(Time.unscaledTime * 6)) * 22
                    : (wobble
                        ? -Mathf.Sin(Mathf.Clamp01(age / 0.25f) * Mathf.PI * 0.5f)
                            * 16 * Mathf.Clamp01((1.4f - age) / 0.3f)
                        : Mathf.Sin(Time.unscaledTime * 1.6f) * 2));
            // GUI y grows downward, so subtracting hop raises the panda; the negative wobble hop
            // lowers it.
            float cy = card.y - 38.88f - hop - (askBelow ? PictureNameHeight : 0);
            // The sideways shake lasts half a second after a wrong answer, shrinking linearly to
            // nothing.
            float shake = wobble ? Mathf.Sin(age * 40) * 3 * Mathf.Clamp01(1 - age / 0.5f) : 0;
            cx += shake;

            var tint = GUI.color;
            // Circle takes a centre and size and multiplies its alpha by the GUI.color alpha saved
            // at entry, so an outer fade still applies; GUI.color is restored at the end.
            void Circle(float x, float y, float w, float h, Color color)
            {
                GUI.color = new Color(color.r, color.g, color.b, color.a * tint.a);
                GUI.DrawTexture(new Rect(x - w / 2, y - h / 2, w, h), _circleTexture);
            }

            Circle(cx - 41.04f, cy - 41.04f, 38.88f, 38.88f, PandaBlack);
            Circle(cx + 41.04f, cy - 41.04f, 38.88f, 38.88f, PandaBlack);
            Circle(cx, cy, 114.479996f, 105.840004f, PandaBlack);
            Circle(cx, cy, 108, 99.36f, PandaWhite);

            Circle(cx - 22.679998f, cy - 4.3199997f, 28.079998f, 34.559998f, PandaBlack);
            Circle(cx + 22.679998f, cy - 4.3199997f, 28.079998f, 34.559998f, PandaBlack);
            // Eye-whites: a quick blink now and then on a settled face, narrower
            // while wobbling.
            bool glancing = !cheer && !wobble && !celebrate && Mathf.Repeat(Time.unscaledTime, 3.7f) < 0.12f;
            float eyeDy = cy - 5.4f;
            // A streak of 3 or more, or a passed result, replaces the eye-whites with pulsing
            // stars that grow and shrink by 10%.
            if (streak >= 3 || celebrate)
            {
                // A star over each eye, pulsing.
                float twinkle = 21.6f * (1 + Mathf.Sin(Time.unscaledTime * 10) * 0.1f);
                GUI.color = new Color(1f, 0.84f, 0.25f, tint.a);
                GUI.DrawTexture(new Rect(cx - 22.679998f - twinkle / 2, eyeDy - twinkle / 2,
                    twinkle, twinkle), StarTexture());
                GUI.DrawTexture(new Rect(cx + 22.679998f - twinkle / 2, eyeDy - twinkle / 2,
                    twinkle, twinkle), StarTexture());
            }
            else
            {
                // Eye-whites are narrower while wobbling (7% against 11% of 108).
                float sclera = 108f * (wobble ? 0.07f : 0.11f);
                float height = glancing ? sclera * BubbleRise : sclera;
                Circle(cx - 21.6f, eyeDy, sclera, height, Color.white);
                Circle(cx + 21.6f, eyeDy, sclera, height, Color.white);
            }

            Circle(cx, cy + 15.12f, 14.039999f, 9.72f, PandaBlack);
            float mouthY = cy + 29.160002f;
            // Open smile for cheer or celebration, small round mouth for wobble, and a curve made
            // by overlapping black and white ovals otherwise.
            if (cheer || celebrate)
            {
                Circle(cx, mouthY, 32.4f, 21.6f, new Color(0.8f, 0.25f, 0.3f));
                Circle(cx, mouthY - 6.48f, 34.559998f, 15.12f, PandaWhite);
            }
            else if (wobble)
            {
                Circle(cx, mouthY, 10.8f, 10.8f, PandaBlack);
            }
            else
            {
                Circle(cx, mouthY - 2.1599998f, 21.6f, 10.8f, PandaBlack);
                Circle(cx, mouthY - 5.4f, 23.76f, 9.72f, PandaWhite);
            }

            if (cheer || celebrate)
            {
                // Blush only when the panda is happy.
                var blush = new Color(1, 0.55f, 0.6f, 0.55f);
                Circle(cx - 38.88f, cy + 17.279999f, 15.12f, 9.72f, blush);
                Circle(cx + 38.88f, cy + 17.279999f, 15.12f, 9.72f, blush);
            }

            // The last two circles sit on the card's top edge and do not move with the hop or the
            // askBelow lift.
            Circle(cx - 36.72f, card.y + 2, 25.92f, 19.44f, PandaBlack);
            Circle(cx + 36.72f, card.y + 2, 25.92f, 19.44f, PandaBlack);
            GUI.color = tint;
        }

        /// <summary>
        /// Flat lamp question: one lamp shows a token, and the single answer pill below is tapped
        /// as option 1.
        /// </summary>
        private void DrawLightsPlain(Rect body, Rect prompt, ChoiceGame game,
            MiniGames.Questions.Question question, bool answered)
        {
            float t = Time.unscaledTime;
            // A change of prompt key restarts the underline timer, except for the first prompt,
            // when _lightRule is still null.
            if (question.PromptKey != _lightRule)
            {
                // The rule changed: the underline marks the new rule before it is asked.
                if (_lightRule != null)
                {
                    _lightRuleAt = t;
                }
                _lightRule = question.PromptKey;
            }

            if (game.Current != _lightStep)
            {
                _lightStep = game.Current;
                _lightStepAt = t;
            }

            // When a new rule is asked, a line underlines the prompt and then fades out.
            float showing = Mathf.Clamp01(1 - (t - _lightRuleAt) / 0.9f);
            if (showing > 0)
            {
                var under = new Rect(prompt.center.x - prompt.width * 0.3f, prompt.yMax - 4,
                    prompt.width * 0.6f, 8);
                Panel(under, new Color(Sun.r, Sun.g, Sun.b, showing), false);
            }
            float size = _upright ? 96f : 80f;
            float panelW = Mathf.Min(body.width - 60, _upright ? 560f : PlacedSlotWidth);
            var placed = new Rect(body.center.x - panelW / 2, body.yMax - size - 14, panelW, size);

            // The box fills the space between the prompt and the answer slot below.
            float top = prompt.yMax + 22;
            // The box size fit is the free height between prompt and pill, capped by body width
            // minus 80 and clamped to 80 to 340. For example, 300 free pixels on an 800-wide body
            // gives fit 300 and a 372 by 336 box centred in that gap.
            float availW = placed.y - 24 - top;
            float fit = Mathf.Clamp(Mathf.Min(availW, body.width - 80), 80, 340);
            var area = new Rect(body.center.x - fit * 0.62f, top + (availW - fit) / 2 - fit * 0.06f,
                fit * 1.24f, fit * 1.12f);
            Panel(area, LightBox, true);

            // A strip across the top of the box.
            Panel(new Rect(area.x + fit * 0.10f, area.y - fit * 0.05f, area.width - fit * 0.20f, fit * 0.16f),
                LightBox, false);

            var lamp = new Rect(area.center.x - fit * 0.44f, area.center.y - fit * 0.44f,
                fit * 0.88f, fit * 0.88f);
            bool current = game.Current == ChoiceGame.Step.Asking;
            bool revealing = game.Current == ChoiceGame.Step.Right;
            // The ring swells and returns to its base size over 0.25 seconds from the step change,
            // green when revealing and red otherwise.
            if (answered) // a ring flashes around the lamp on a judged answer
            {
                float blink = Mathf.Clamp01((t - _lightStepAt) / 0.25f);
                float beat = fit * 0.06f * Mathf.Sin(blink * Mathf.PI); // swells, then settles
                var flash = new Rect(lamp.x - fit * 0.05f - beat, lamp.y - fit * 0.05f - beat,
                    lamp.width + fit * 0.10f + beat * 2, lamp.height + fit * 0.10f + beat * 2);
                Dot(flash, revealing ? Done : Wrong);
            }

            Dot(lamp, LampOff);

            // The lit token, dimming as the light fades.
            bool lit = current || (answered && !revealing);
            if (lit)
            {
                // LightGone fades the token's alpha from 1 toward 0.45 while asking, and an
                // answered token stays at full alpha.
                float dim = current ? (float)game.LightGone : 0;
                var colour = GUI.color;
                GUI.color = new Color(colour.r, colour.g, colour.b, colour.a * Mathf.Lerp(1f, 0.45f, dim));
                var picture = question.Picture;
                // Only the first picture value is drawn, and nothing is drawn without one.
                if (picture != null && picture.Values != null && picture.Values.Length > 0)
                {
                    DrawToken(lamp, picture.Values[0]);
                }
                GUI.color = colour;
            }

            // Both the box and the pill map to option 1, and only while asking.
            if (current)
            {
                Tap(area, new Controls.TapAction { Option = 1 });
            }

            var label = ResolveOption(question.Options[0]);
            var bulb = new GUIStyle(_choiceSelected) { fontSize = Big(40, TouchTextBoost), alignment = TextAnchor.MiddleCenter };
            // The pill is Sun while asking, Done or Wrong after option 0 was chosen, and faded Sun
            // otherwise.
            var tone = current ? Sun : (answered && game.Chosen == 0 ? (revealing ? Done : Wrong)
                : new Color(Sun.r, Sun.g, Sun.b, 0.4f));
            // The key hint shows only to keyboard players.
            string hint = _input != null && _input.UsesKeyboardMouse && !Controls.TouchControls.Live
                ? KeyText("input.use") : null;
            Pill(placed, hint, label, bulb, tone, true, null);
            if (current)
            {
                Tap(placed, new Controls.TapAction { Option = 1 });
            }
        }
    }
}
