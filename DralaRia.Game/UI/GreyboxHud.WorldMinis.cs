/*
 * Draws two mini-games inside the partial GreyboxHud: a flap game, where a bird flies past walls
 * that each offer two labelled openings, and a flow game, where numbered dot pairs are joined by
 * paths on a square grid. DrawFlap uses art when the pillar, parrot and backdrop pictures load,
 * and otherwise hands the whole body to DrawFlapPlain, which lays out the same sign, count line,
 * walls and bird with flat bars and dots. Both flap views draw walls and bird inside a GUI group,
 * so coordinates there are relative to the field. DrawFlap keeps the _flap fields between calls
 * and compares them on Repaint events to start sounds and bursts when the game's values change.
 * Player input is handed to Tap as TapAction values, not applied to the games here.
 */
using System;
using DralaRia.Content;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Flap;
using DralaRia.MiniGames.Flow;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud
    {
        /// <summary>
        /// Flat-colour flap view, used by DrawFlap whenever any of its pictures is missing.
        /// </summary>
        private void DrawFlapPlain(Rect body, FlapGame game, ActivityController activity)
        {
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            // With no live round, only the status strip and progress are shown.
            if (game.Current == FlapGame.Step.Waiting || game.Current == FlapGame.Step.Done || game.Round == null)
            {
                return;
            }

            // Built once and then reused, since the ??= only assigns while the field is null;
            // DrawFlap and DrawFlowPlain share the same style.
            _catchAsk ??= new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            var flying = game.Current == FlapGame.Step.Flying;
            var y = body.y + 70f;
            var promptKey = game.Round.PromptKey ?? string.Empty;
            // A prompt key starting with "catch." is tried under "flap." instead; Substring(6)
            // drops those six characters, so "catch.colour" becomes "flap.colour". The next line
            // keeps the original key when no flap text exists.
            var catchKey = promptKey.StartsWith("catch.") ? "flap." + promptKey.Substring(6) : promptKey;
            var ask = Resolve(_text.Has(catchKey) ? catchKey : promptKey, game.Round.PromptArgs);
            // The sign is taller in the upright layout (120 against 84).
            var signRect = new Rect(body.x + 30f, y, body.width - 60f, _upright ? 120f : 84f);
            // The outer panel is 5 units larger on every side and acts as the sign's border.
            Panel(new Rect(signRect.x - 5f, signRect.y - 5f, signRect.width + 10f, signRect.height + 10f), Sun, true);
            Panel(signRect, Ink);
            UiText.Label(new Rect(signRect.x + 16f, signRect.y + 4f, signRect.width - 32f, signRect.height - 8f), ask, FitStyle(_catchAsk, ask, new Rect(signRect.x + 16f, signRect.y + 4f, signRect.width - 32f, signRect.height - 8f)));
            y = signRect.yMax + 8f;
            // While flying but not yet moving, the line tells how to start (touch or key wording);
            // otherwise it counts walls passed against all walls.
            var useLine = flying && !game.Moving
                ? TouchControls.Live ? _text.Get("flap.go.touch") : WithUseKey(_text.Get("flap.go"))
                : _text.Format("flap.count", game.Through.ToString(), game.Walls.Count.ToString());
            var line = new Rect(body.x + 30f, y, body.width - 60f, PictureNameHeight);
            UiText.Label(line, useLine, FitStyle(new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 24 }, useLine, line));

            y = line.yMax + 6f;
            // The field takes the rest of the body but never less than 200 high, so on a short
            // body it can run past the bottom.
            var field = new Rect(body.x + 20f, y, body.width - 40f, Mathf.Max(200f, body.yMax - y - 6f));
            Panel(field, Ink, true);
            Bar(new Rect(field.x + 4f, field.y + 4f, field.width - 8f, field.height - 8f), FlapSky);
            // Faint horizontal guide through the field's middle.
            Bar(new Rect(field.x + 4f, field.center.y - 2f, field.width - 8f, 4f), new Color(1f, 1f, 1f, 0.25f));
            if (flying)
            {
                // The whole field is a tap target only while flying.
                Tap(field, new TapAction { Use = true });
            }

            // Everything up to EndGroup is drawn in field-relative coordinates; the two calls must
            // stay paired.
            GUI.BeginGroup(field);
            // Label box sizes: pair is 20% of field width clamped to 96..220 and gap is 20% of
            // height clamped to 44..96. For an 800 by 500 field, pair is 160 and gap 100 clamps to
            // 96.
            var pair = Mathf.Clamp(field.width * 0.2f, 96f, 220f);
            var gap = Mathf.Clamp(field.height * 0.2f, 44f, 96f);
            foreach (var wall in game.Walls)
            {
                // wall.X is a fraction of the field width; walls further right than one label
                // width past the edge are skipped.
                var cx = (float)wall.X * field.width;
                if (cx <= field.width + pair)
                {
                    // Three segments cover 0–10%, 44–56% and 90–100% of the height, leaving
                    // openings centred at 27% and 73%, where the labels are placed.
                    Bar(new Rect(cx - 9f, 0f, 18f, field.height * 0.1f), FlapWallColor);
                    Bar(new Rect(cx - 9f, field.height * 0.44f, 18f, field.height * 0.12f), FlapWallColor);
                    Bar(new Rect(cx - 9f, field.height * 0.9f, 18f, field.height * 0.1f), FlapWallColor);
                    for (var half = 0; half < 2; half++)
                    {
                        var top = half == 0;
                        // good is true for the half that TopGood marks as correct.
                        var good = top == wall.TopGood;
                        // Through is compared with 1 for the top half and 2 for the bottom; 0
                        // leaves both halves neutral.
                        var meant = wall.Through == half + 1;
                        // After a wall is passed, the correct half turns Done and a chosen wrong
                        // half turns Wrong; any other half stays translucent white.
                        var ink = wall.Through != 0 && good ? Done : meant ? Wrong : new Color(1f, 1f, 1f, 0.6f);
                        var at = new Rect(cx - pair / 2f, field.height * (top ? 0.27f : 0.73f) - gap / 2f, pair, gap);
                        if (wall.Through != 0)
                        {
                            // Labels of a passed wall slide right by three quarters of their
                            // width.
                            at.x += pair * 0.75f;
                        }

                        DrawFloat(at, ink, ResolveOption(top ? wall.Top : wall.Bottom));
                    }
                }
            }

            // The bird sits at 20% of the width, 46 further left while flying with walls left; its
            // height follows game.Y as a fraction of the field.
            var bird = new Vector2(field.width * 0.2f - (flying && game.Through < game.Walls.Count ? 46f : 0f), (float)game.Y * field.height);
            // Radius is 4.5% of the field height, clamped to 16..30.
            var r = Mathf.Clamp(field.height * 0.045f, 16f, 30f);
            Dot(new Rect(bird.x - r, bird.y - r, 2f * r, 2f * r), Sun);
            // The wing dot rides higher when Speed is negative and lower otherwise.
            Dot(new Rect(bird.x - r * 0.9f, bird.y - r * 0.2f + (game.Speed < 0 ? -r * 0.5f : r * 0.2f), r, r * 0.7f), new Color(0.95f, 0.6f, 0.2f));
            Dot(new Rect(bird.x + r * 0.25f, bird.y - r * 0.55f, r * 0.4f, r * 0.4f), CellInk);
            Bar(new Rect(bird.x + r * 0.85f, bird.y - r * 0.1f, r * 0.6f, r * 0.3f), Wrong);
            GUI.EndGroup();
        }
        // The flying board is the Parrot picture backdrop: pillars, parrot, dragons.
        private void DrawFlap(Rect body, FlapGame game, ActivityController activity)
        {
            // Any missing picture, or a false result from MiniBackdrop, sends the whole draw to
            // the flat view.
            if (MiniArt.Get(FlapArt, "pillar") == null || MiniArt.Get(FlapArt, "parrot_up") == null || !MiniBackdrop(body, FlapArt, "background"))
            {
                DrawFlapPlain(body, game, activity);
                return;
            }

            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            if (game.Current == FlapGame.Step.Waiting || game.Current == FlapGame.Step.Done || game.Round == null)
            {
                return;
            }

            _catchAsk ??= new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            var flying = game.Current == FlapGame.Step.Flying;
            // Unscaled time keeps the animation running whatever the time scale is.
            var now = Time.unscaledTime;

            // The game settles; the view reacts on its own clock — wing beats and
            // the sounds keep time with the pictures, not with the flow.
            var playback = Event.current.type == EventType.Repaint;
            // OnGUI runs for several event types per frame; acting only on Repaint plays each step
            // change's sound once. The stored step and its start time drive the crash and
            // celebration motion further down.
            if (playback && game.Current != _flapStep)
            {
                if (game.Current == FlapGame.Step.Right)
                {
                    ArtSound.Play("fx.collect", 1f, 1f, 0.06f);
                }
                else if (game.Current == FlapGame.Step.Wrong)
                {
                    ArtSound.Play("fx.thud", 1f, 1f, 0.06f);
                    ArtSound.Play("fx.squeak", 0.6f, 1.2f, 0.06f);
                }
                _flapStep = game.Current;
                _flapStepAt = now;
            }

            var y = body.y + 74f;
            var promptKey = game.Round.PromptKey ?? string.Empty;
            var catchKey = promptKey.StartsWith("catch.") ? "flap." + promptKey.Substring(6) : promptKey;
            var ask = Resolve(_text.Has(catchKey) ? catchKey : promptKey, game.Round.PromptArgs);
            // The sign is centred and never wider than 1200.
            var signW = Mathf.Min(1200f, body.width - 60f);
            var signRect = new Rect(body.center.x - signW / 2f, y, signW, _upright ? 120f : 84f);
            WoodSign(signRect, ask, 32);
            y = signRect.yMax + 10f;
            var useLine = flying && !game.Moving
                ? TouchControls.Live ? _text.Get("flap.go.touch") : WithUseKey(_text.Get("flap.go"))
                : _text.Format("flap.count", game.Through.ToString(), game.Walls.Count.ToString());
            OutlinedLabel(new Rect(body.x + 30f, y, body.width - 60f, PictureNameHeight), useLine, 24, Color.white);

            // The count line gets a fixed 40 units rather than its own height.
            y += 40f;
            var field = new Rect(body.x + 20f, y, body.width - 40f, Mathf.Max(200f, body.yMax - y - 6f));
            Panel(new Rect(field.x - 5f, field.y - 5f, field.width + 10f, field.height + 10f), new Color(0.2f, 0.35f, 0.55f, 0.9f), true);
            if (flying)
            {
                Tap(field, new TapAction { Use = true });
            }

            GUI.BeginGroup(field);
            var backdrop = MiniArt.Get(FlapArt, "background");
            // The backdrop crop is worked out to fill the field's aspect. For a 1600 by 900
            // picture in a 1000 by 500 field, the picture is narrower, so cellH = 1600 / 2 / 900 ≈
            // 0.889 and the top and bottom 5.6% are cut.
            if (backdrop != null && Event.current.type == EventType.Repaint)
            {
                var pageAspect = field.width / field.height;
                var cellW = 1f;
                var cellH = 1f;
                if ((float)backdrop.width / backdrop.height > pageAspect)
                {
                    cellW = pageAspect * backdrop.height / backdrop.width;
                }
                else
                {
                    cellH = backdrop.width / pageAspect / backdrop.height;
                }

                var backUv = new Rect(0.5f - cellW / 2f, 0.5f - cellH / 2f, cellW, cellH);
                // A negative UV width mirrors the copy, so neighbouring tiles meet at matching
                // edges.
                var backUvFlip = new Rect(backUv.xMax, backUv.y, -cellW, cellH);
                // The scroll offset wraps every two field widths, at 30 units a second while
                // moving and 8 otherwise. Copies at 0, one and two widths (normal, mirrored,
                // normal) cover the field for any offset; the extra unit of width hides seams.
                var parallax = Mathf.Repeat(now * (game.Moving ? 30f : 8f), field.width * 2f);
                GUI.DrawTextureWithTexCoords(new Rect(-parallax, 0f, field.width + 1f, field.height), backdrop, backUv, true);
                GUI.DrawTextureWithTexCoords(new Rect(field.width - parallax, 0f, field.width + 1f, field.height), backdrop, backUvFlip, true);
                GUI.DrawTextureWithTexCoords(new Rect(field.width * 2f - parallax, 0f, field.width + 1f, field.height), backdrop, backUv, true);
            }
            // Dashes every 48 units scroll left; starting at a negative offset lets each dash
            // enter from the left edge.
            for (var dash = -Mathf.Repeat(now * (game.Moving ? 60f : 16f), 48f); dash < field.width; dash += 48f)
            {
                Bar(new Rect(dash, field.height / 2f - 1.5f, 20f, 3f), new Color(1f, 1f, 1f, 0.18f));
            }
            var pair = Mathf.Clamp(field.width * 0.2f, 96f, 220f);
            var gap = Mathf.Clamp(field.height * 0.2f, 44f, 96f);
            var pillar = MiniArt.Get(FlapArt, "pillar");
            var cap = MiniArt.Get(FlapArt, "pillar_cap");
            // Pillars are 3.5% of the field width, clamped to 28..54.
            var pillarW = Mathf.Clamp(field.width * 0.035f, 28f, 54f);
            var birdX = field.width * 0.2f;
            // closest measures how near the bird is to a wrong chosen half; -1 means there is
            // none.
            var closest = -1f;
            foreach (var wall in game.Walls)
            {
                var cx = (float)wall.X * field.width;
                if (cx <= field.width + pair)
                {
                    // passed is how far a label reaches past the right edge, so entering walls
                    // fade in over half a label width. With pair 160, cx 40 inside the edge gives
                    // passed 40 and fade 0.5.
                    var passed = cx + pair / 2f - field.width;
                    var fade = passed > 0 ? Mathf.Clamp01(1f - passed / (pair * 0.5f)) : 1f;
                    if (fade > 0.02f)
                    {
                        // GUI.color is restored after the wall so the fade does not tint later
                        // drawing.
                        var tint = GUI.color;
                        GUI.color = new Color(tint.r, tint.g, tint.b, tint.a * fade);
                        // Caps go only on the ends facing an opening: below the top segment, both
                        // ends of the middle one, above the bottom one.
                        FlapPillar(pillar, cap, new Rect(cx - pillarW / 2f, 0f, pillarW, field.height * 0.1f), false, true);
                        FlapPillar(pillar, cap, new Rect(cx - pillarW / 2f, field.height * 0.44f, pillarW, field.height * 0.12f), true, true);
                        FlapPillar(pillar, cap, new Rect(cx - pillarW / 2f, field.height * 0.9f, pillarW, field.height * 0.1f), true, false);
                        for (var half = 0; half < 2; half++)
                        {
                            var top = half == 0;
                            var good = top == wall.TopGood;
                            var meant = wall.Through == half + 1;
                            if (meant && !good)
                            {
                                // The value is 1 at the wall and reaches 0 at one and a half label
                                // widths away; with pair 160 and distance 120 it is 0.5. The
                                // largest value over all walls is kept.
                                closest = Mathf.Max(closest, 1f - Mathf.Abs(cx - birdX) / (pair * 1.5f));
                            }

                            var ink = wall.Through != 0 && good ? Done : meant ? Wrong : new Color(1f, 1f, 1f, 0.6f);
                            var at = new Rect(cx - pair / 2f, field.height * (top ? 0.27f : 0.73f) - gap / 2f, pair, gap);
                            if (wall.Through != 0)
                            {
                                at.x += pair * 0.75f;
                            }

                            DrawFloat(at, ink, ResolveOption(top ? wall.Top : wall.Bottom));
                        }
                        GUI.color = tint;
                    }
                }
            }

            var bird = new Vector2(birdX - (flying && game.Through < game.Walls.Count ? 46f : 0f), (float)game.Y * field.height);
            var r = Mathf.Clamp(field.height * 0.045f, 16f, 30f);
            // The up picture is used for negative Speed, otherwise the down picture, falling back
            // to up.
            var way = MiniArt.Get(FlapArt, game.Speed < 0 ? "parrot_up" : "parrot_down") ?? MiniArt.Get(FlapArt, "parrot_up");
            // Four dragon frames replace the parrot, except while crashing.
            if (ArtFrameCount(FlapArt, "dragon_fly") >= 4 && game.Current != FlapGame.Step.Wrong)
            {
                var fresh = (float)(now - _flapBeatAt);
                // Within 0.4 s of a wing beat, frames run 2, 3, 0, 1 at ten a second (at 0.15 s:
                // (2 + 1) % 4 = 3); otherwise they cycle at 10 or 6 per second.
                var phase = fresh >= 0f && fresh < 0.4f ? (2 + Mathf.FloorToInt(fresh * 10f)) % 4 : Mathf.FloorToInt(now * (game.Moving ? 10f : 6f)) % 4;
                way = MiniArt.Get(FlapArt, "anim/dragon_fly_" + phase.ToString()) ?? way;
            }
            var w = r * 3.4f;
            // Height keeps the chosen picture's aspect.
            var h = w * way.height / way.width;
            // Tilt is Speed times 20 degrees, clamped to -20..25.
            var dive = Mathf.Clamp((float)game.Speed * 20f, -20f, 25f);
            var speed = (float)game.Speed;
            if (playback)
            {
                // A drop in speed of more than 0.3 since the last repaint, while flying, counts as
                // a wing beat: it restarts the beat timer, plays a flap and puffs smoke.
                if (speed < _flapSpeed - 0.3f && flying)
                {
                    _flapBeatAt = now;
                    ArtSound.Play("fx.flap", 0.55f, UnityEngine.Random.Range(0.95f, 1.15f), 0.05f);
                    Burst(Bits.Smoke, new Vector2(bird.x - w * 0.1f, bird.y + h * 0.35f), 3, r * 0.6f, new Color(1f, 1f, 1f, 0.6f), 0.6f);
                }
                _flapSpeed = speed;
                // A rise in Through means a wall was passed; the ding's pitch rises by 0.1 for
                // each wall passed.
                if (game.Through > _flapThrough)
                {
                    ArtSound.Play("fx.ding", 0.7f, 1f + 0.1f * game.Through, 0.06f);
                    Burst(Bits.Sparkles, bird, 8, r * LinkBurstLife, Sun);
                }
                _flapThrough = game.Through;
            }
            // bounce comes from the time since the last beat and sets the squash below.
            var bounce = (float)(0.22f * Wobble((float)(now - _flapBeatAt), 7f, 7f));
            var since = (float)(now - _flapStepAt);
            if (game.Current == FlapGame.Step.Wrong)
            {
                // A wrong pass spins the bird through a full turn over half a second, with a
                // shake, and bursts red confetti.
                dive += 360f * Ease(Mathf.Clamp01(since / 0.5f)) + Shake(since, 12f, 0.5f);
                if (Once("flap.crash", _flapStepAt))
                {
                    Burst(Bits.Confetti, bird, 16, r * 0.5f, new Color(0.9f, 0.25f, 0.2f));
                }
            }
            else if (game.Current == FlapGame.Step.Right)
            {
                // A right pass swaps the bounce for a steady sway at 14 radians a second.
                bounce = MergeSlideTime * Mathf.Sin(now * 14f);
                if (Once("flap.right", _flapStepAt))
                {
                    Burst(Bits.Confetti, bird, 26, r * 0.5f, new Color(0.4f, 0.9f, 0.5f), 1.3f);
                }
            }
            else if (flying && !game.Moving)
            {
                // Before the first move, the bird bobs by a quarter of its radius.
                bird.y += Mathf.Sin(now * 3f) * r * 0.25f;
            }
            // Width stretches by half the bounce while height shrinks by all of it; dive sets the
            // rotation.
            ArtSquash(new Rect(bird.x - w * 0.55f, bird.y - h / 2f, w, h), way, bird, 1f + bounce * 0.5f, 1f - bounce, dive, Color.white);
            var feathers = MiniArt.Get(FlapArt, "feathers");
            if (closest > 0 && feathers != null)
            {
                // Feathers near a wrong wall are smaller, upright and opaque (2.4r at closest 1),
                // and grow, turn by up to 90 degrees, rise and fade as the bird moves away.
                var d = r * 2.4f * (1.6f - closest * 0.6f);
                ArtSpriteTurned(new Rect(bird.x - d / 2f, bird.y - d / 2f - (1f - closest) * r, d, d * feathers.height / feathers.width), feathers, bird, (1f - closest) * 90f, new Color(1f, 1f, 1f, closest));
            }
            // Bursts are drawn inside the group, so their positions stay in field coordinates.
            DrawBits();
            GUI.EndGroup();
        }

        // A pillar: its body tiled at the texture's own scale,
        // then a cap on each end being shown.
        private static void FlapPillar(Texture2D pillar, Texture2D cap, Rect at, bool capTop, bool capBottom)
        {
            // Tile height keeps the pillar texture's aspect: a 64 by 128 texture at width 40 gives
            // 80-high tiles. The group clips the last tile at the rect's bottom.
            var body = at.width * pillar.height / pillar.width;
            GUI.BeginGroup(at);
            for (var y = 0f; y < at.height; y += body)
            {
                ArtSprite(new Rect(0f, y, at.width, body), pillar);
            }
            GUI.EndGroup();
            if (cap == null)
            {
                return;
            }

            // Caps are one and a half times the pillar's width; the top cap sits 30% of its height
            // above the rect.
            var capW = at.width * 1.5f;
            var capH = capW * cap.height / cap.width;
            if (capTop)
            {
                ArtSprite(new Rect(at.center.x - capW / 2f, at.y - capH * 0.3f, capW, capH), cap);
            }

            if (capBottom)
            {
                // The bottom cap is turned half a circle about its own centre and hangs 30% below.
                var a = new Rect(at.center.x - capW / 2f, at.yMax - capH * 0.7f, capW, capH);
                ArtSpriteTurned(a, cap, a.center, 180f, Color.white);
            }
        }

        /// <summary>
        /// Flat flow view; a zero Size or a waiting or finished game shows only status and
        /// progress.
        /// </summary>
        private void DrawFlowPlain(Rect body, FlowGame game, ActivityController activity)
        {
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            if (game.Current == FlowGame.Step.Waiting || game.Current == FlowGame.Step.Done || game.Size == 0)
            {
                return;
            }

            _catchAsk ??= new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            // Created once and shared by all dot numbers.
            _flowNumber ??= new GUIStyle(_resultTitle) { fontSize = 40, alignment = TextAnchor.MiddleCenter };
            var hunting = game.Current == FlowGame.Step.Solving;
            var y = body.y + 70f;
            var ask = _text.Get("flow.ask");
            var signRect = new Rect(body.x + 30f, y, body.width - 60f, _upright ? 110f : 76f);
            Panel(new Rect(signRect.x - 5f, signRect.y - 5f, signRect.width + 10f, signRect.height + 10f), Sun, true);
            Panel(signRect, Ink);
            UiText.Label(new Rect(signRect.x + 16f, signRect.y + 4f, signRect.width - 32f, signRect.height - 8f), ask, FitStyle(_catchAsk, ask, new Rect(signRect.x + 16f, signRect.y + 4f, signRect.width - 32f, signRect.height - 8f)));
            y = signRect.yMax + 8f;
            // The count line shows pairs joined, total pairs and rubs left.
            var stock = _text.Format("flow.count", game.JoinedCount.ToString(), game.Pairs.ToString(), game.RubsLeft.ToString());
            var line = new Rect(body.x + 30f, y, body.width - 60f, PictureNameHeight);
            UiText.Label(line, stock, FitStyle(new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 24 }, stock, line));
            y = line.yMax + 6f;
            // The timer bar appears only with a positive TimeLimit; it turns Wrong below 30% and
            // is never narrower than 12.
            if (game.TimeLimit > 0)
            {
                var fill = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new Rect(body.x + 80f, y, body.width - 160f, 12f), new Color(1f, 1f, 1f, 0.12f), false);
                if (fill > 0)
                {
                    Panel(new Rect(body.x + 80f, y, Mathf.Max(12f, (body.width - 160f) * fill), 12f), fill < 0.3f ? Wrong : Sun);
                }
                y += 20f;
            }

            var n = game.Size;
            // The pen is square, fitting the width and remaining height but never under 200.
            var side = Mathf.Max(200f, Mathf.Min(body.width - 40f, body.yMax - y - 16f));
            var pen = new Rect(body.center.x - side / 2f, y, side, side);
            // The border is Ink while solving, Done after a right answer and Wrong otherwise.
            Panel(new Rect(pen.x - 6f, pen.y - 6f, pen.width + 12f, pen.height + 12f), hunting ? Ink : game.Current == FlowGame.Step.Right ? Done : Wrong, true);
            var cell = side / n;
            for (var i = 0; i < n * n; i++) // The pen: cells to reach, rub and mark.
            {
                // Cells are row-major: with n = 5, i = 7 is column 2, row 1. Tap options start at
                // 1, so option i + 1 means cell i.
                var at = new Rect(pen.x + (i % n) * cell + 2f, pen.y + (i / n) * cell + 2f, cell - 4f, cell - 4f);
                Panel(at, new Color(0.16f, 0.18f, 0.26f));
                if (hunting)
                {
                    Tap(at, new TapAction { Option = i + 1 });
                }
            }
            // After a wrong answer the solution replaces the player's lines.
            var shown = game.Current == FlowGame.Step.Wrong ? game.Solution : game.Paths; // Line by line, as committed.
            var lineSize = cell * 0.3f;
            for (var p = 0; p < shown.Length; p++)
            {
                var colour = FlowInk[p % FlowInk.Length];
                var path = shown[p];
                for (var i = 0; i < path.Count; i++)
                {
                    // Path entries are cell indices in the same row-major order as the pen.
                    var here = new Vector2(pen.x + (path[i] % n + 0.5f) * cell, pen.y + (path[i] / n + 0.5f) * cell);
                    Dot(new Rect(here.x - lineSize / 2f, here.y - lineSize / 2f, lineSize, lineSize), colour); // Thick, so the child's eye can follow.
                    if (i > 0)
                    {
                        var previous = new Vector2(pen.x + (path[i - 1] % n + 0.5f) * cell, pen.y + (path[i - 1] / n + 0.5f) * cell);
                        var low = Vector2.Min(previous, here);
                        var high = Vector2.Max(previous, here);
                        // Min and max make the bar independent of direction; a vertical step gets
                        // width lineSize centred on the column, a horizontal step gets the same
                        // height centred on the row.
                        Bar(new Rect(low.x - (low.x == high.x ? lineSize / 2f : 0), low.y - (low.y == high.y ? lineSize / 2f : 0), low.x == high.x ? lineSize : high.x - low.x, low.y == high.y ? lineSize : high.y - low.y), colour);
                    }
                }
            }
            for (var p = 0; p < game.Dots.Length; p++) // The pair's dots on top: numbered and in the pair's own colour,
            {
                var colour = FlowInk[p % FlowInk.Length]; // so "this one joins that one" is in the picture, not only in the rule.
                foreach (var at in game.Dots[p])
                {
                    var centre = new Vector2(pen.x + (at % n + 0.5f) * cell, pen.y + (at / n + 0.5f) * cell);
                    var d = cell * 0.36f;
                    var rect = new Rect(centre.x - d, centre.y - d, 2f * d, 2f * d);
                    Dot(rect, colour);
                    // The font is fitted to "8" in an inner box so every digit gets one size; a
                    // copy is made so the colour change leaves the shared style alone.
                    var number = new GUIStyle(FitStyle(_flowNumber, "8", new Rect(rect.x + d * 0.45f, rect.y + d * 0.3f, d * 1.1f, d * 1.4f)));
                    number.normal.textColor = p == 3 ? CellInk : Color.white; // Dark figures where the colour is too bright for white.
                    UiText.Label(rect, (p + 1).ToString(), number);
                }
            }
            if (!hunting)
            {
                return;
            }

            // The head of the line being drawn glows, its alpha pulsing between about 0.07 and
            // 0.31.
            if (game.Selected >= 0 && game.Paths[game.Selected].Count > 0) // The line currently being drawn.
            {
                var head = game.Paths[game.Selected][game.Paths[game.Selected].Count - 1];
                var centre = new Vector2(pen.x + (head % n + 0.5f) * cell, pen.y + (head / n + 0.5f) * cell);
                var d = cell * 0.46f;
                var pulse = 0.55f + 0.35f * Mathf.Sin(Time.unscaledTime * 6f);
                Dot(new Rect(centre.x - d, centre.y - d, 2f * d, 2f * d), new Color(1f, 1f, 1f, 0.35f * pulse));
            }
            // On touch, the keyboard cursor frame is not drawn.
            if (TouchControls.Live)
            {
                return;
            }

            // Four bars, 4 units thick, frame the cursor's cell in Sun.
            var highlight = new Rect(pen.x + game.Cursor % n * cell + 2f, pen.y + game.Cursor / n * cell + 2f, cell - 4f, cell - 4f);
            Bar(new Rect(highlight.x - 2f, highlight.y - 2f, highlight.width + 4f, 4f), Sun);
            Bar(new Rect(highlight.x - 2f, highlight.yMax - 2f, highlight.width + 4f, 4f), Sun);
            Bar(new Rect(highlight.x - 2f, highlight.y - 2f, 4f, highlight.height + 4f), Sun);
            Bar(new Rect(highlight.xMax - 2f, highlight.y - 2f, 4f, highlight.height + 4f), Sun);
        }
    }
}
