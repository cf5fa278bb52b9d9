/*
 * Draws the defend mini-game's art screen: a guard, or a ship when the space art is loaded, stands
 * across three lanes while labelled options fall toward it. DrawDefend runs each GUI event and
 * hands off to DrawDefendPlain when the art is missing. Otherwise it draws back to front: the
 * banner and timer, the lanes, the wall, the falling cards or ships, the shot, the guard, then the
 * effects and particles. The _defend* fields carry timing between calls. They record when a step
 * began, when a shot fired and where it lands, so animations run on unscaled time and not on game
 * state alone.
 */
using DralaRia.Content;
using DralaRia.Dialogue;
using DralaRia.Feedback;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Defend;
using DralaRia.MiniGames.Glide;
using DralaRia.MiniGames.Magnet;
using DralaRia.MiniGames.Paddles;
using DralaRia.Missions;
using DralaRia.Online;
using DralaRia.Progression;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>The defend screen with its art: the guard or ship in three lanes, the options coming down toward it.</summary>
        void DrawDefend(Rect body, DefendGame game, ActivityController activity)
        {
            // The space theme is used only when all three space sprites load; otherwise the castle
            // art is used.
            bool space = MiniArt.Get(DefendArt, "alien_ship") != null
                && MiniArt.Get(DefendArt, "player_ship") != null
                && MiniArt.Get(DefendArt, "background_space") != null;
            bool sheet = MiniArt.Get(DefendArt, "cloud_card") != null;
            // Short-circuits, so the backdrop is only painted when the cloud card exists; painted
            // is false if either is missing.
            bool painted = sheet && MiniBackdrop(body, DefendArt, space ? "background_space" : "background");
            if (!painted) { DrawDefendPlain(body, game, activity); return; }

            DrawStatus(new Rect(body.x, body.y, body.width, 56), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            // While waiting, after the game ends or with no round, only the status and progress
            // bars show.
            if (game.Current == DefendGame.Step.Waiting || game.Current == DefendGame.Step.Done || game.Round == null) return;
            float now = Time.unscaledTime;
            // A step change is seen only here, so each sound and the ClearBits call run once per
            // transition. _defendStepAt becomes the zero point for every step animation below.
            if (game.Current != _defendStep)
            {
                _defendStep = game.Current;
                _defendStepAt = now;
                if (game.Current == DefendGame.Step.Right) ArtSound.Play("fx.rise", LinkBurstLife, 1f, 0.06f);
                if (game.Current == DefendGame.Step.Wrong) ArtSound.Play(game.MistakeShot ? "fx.zap" : "fx.rumble", 0.9f, 1f, 0.06f);
                if (game.Current == DefendGame.Step.Guarding) ClearBits();
            }
            bool aiming = game.Current == DefendGame.Step.Guarding;
            bool punished = game.Current == DefendGame.Step.Wrong;
            bool answered = game.Current == DefendGame.Step.Right;

            // Mission banner across the top, like the wave screens.
            float y = body.y + 74;
            string promptKey = game.Round.PromptKey ?? string.Empty;
            // Swaps a "catch." prefix for "defend.": Substring(6) drops those six characters, so
            // "catch.fruit" becomes "defend.fruit". The original key is used when no defend text
            // exists.
            string key = promptKey.StartsWith("catch.") ? "defend." + promptKey.Substring(6) : promptKey;
            string banner = Resolve(_text.Has(key) ? key : promptKey, game.Round.PromptArgs);
            float bannerWidth = Mathf.Min(1100, body.width - 60);
            // The upright layout gets a taller banner so a wrapped mission line still fits.
            var banner_rect = new Rect(body.center.x - bannerWidth / 2, y, bannerWidth, _upright ? 140 : 86);
            WoodSign(banner_rect, banner, 36);
            y = banner_rect.yMax + 12;
            // The idle prompt (touch or keyboard wording) shows only while guarding with no move
            // under way. Answer rounds show the answer line, and all other states show the shot
            // count out of 4.
            string status = aiming && !game.Moving ? _text.Get(TouchControls.Live ? "defend.go.touch" : "defend.go")
                    : game.Answer ? _text.Get("defend.answer.line") : _text.Format("defend.count", game.Shot.ToString(), 4.ToString());
            OutlinedLabel(new Rect(body.x + 30, y, body.width - 60, PictureNameHeight), status, 24, Color.white);
            y += 40;
            if (game.TimeLimit > 0)
            {
                // Fraction of time left. For example, 3 of 10 seconds gives 0.3, which still draws
                // in Sun; below 0.3 the fill turns Wrong.
                float remaining = (float)(game.TimeLeft / game.TimeLimit);
                var gauge = new Rect(banner_rect.x + 60, y, banner_rect.width - 120, 12);
                Panel(new Rect(gauge.x - 3, gauge.y - 3, gauge.width + 6, gauge.height + 6), new Color(0.15f, 0.1f, 0.25f, 0.6f), false);
                // The fill never narrows below 12 pixels while time remains, so the last moments
                // stay visible.
                if (remaining > 0)
                    Panel(new Rect(gauge.x, gauge.y, Mathf.Max(12, gauge.width * remaining), gauge.height),
                        remaining < 0.3f ? Wrong : Sun, false);
                y += 20;
            }
            // The room is at least 220 tall even when that runs past the bottom of body.
            var room = new Rect(body.x + 20, y, body.width - 40, Mathf.Max(220, body.yMax - y - 6));

            // Each lane is a third of the room. The wall line at 84% of the height is where the
            // guard stands and cards are measured against.
            float lane = room.width / 3f;
            float wall = room.y + room.height * 0.84f;
            for (var i = 0; i < 3; i++)
            {
                var column = new Rect(room.x + i * lane, room.y, lane, wall - room.y);
                // Only lanes 0 and 2 get a faint stripe, so the middle lane reads as a gap between
                // them.
                if (i % 2 == 0) Bar(new Rect(column.x + 6, column.y, column.width - 12, column.height), new Color(1, 1, 1, space ? 0.035f : 0.07f));
                // Tap targets cover the whole lane height, including below the wall. Option is
                // 1-based.
                if (aiming) Tap(new Rect(room.x + i * lane, room.y, lane, room.height), new TapAction { Option = i + 1 });
            }
            // A wrong option that got through makes the castle wall flash red, shake and crumble.
            Color tint = punished && game.Mistake != null && !game.MistakeShot
                ? Color.Lerp(Color.white, new Color(1f, 0.45f, 0.45f), 0.5f + 0.5f * Mathf.Sin((now - _defendStepAt) * 12))
                : Color.white;
            Rect shaken = room;
            // Only a copy of the room shakes, so the wall moves while the lanes and cards stay
            // put.
            if (punished && game.Mistake != null && !game.MistakeShot) shaken.x += Shake(now - _defendStepAt, 8f, 0.5f);
            // Space has no wall art; an 8-pixel strip at the room's bottom stands in as wallRect
            // for the effects below.
            Rect wallRect = space ? new Rect(room.x, room.yMax - 8, room.width, 8) : DrawCastleWall(shaken, tint);
            // Crumbs only fall in the castle theme, once per step start.
            if (punished && game.Mistake != null && !game.MistakeShot && !space && Once("defend.broken", _defendStepAt))
                Burst(Bits.Crumbs, new Vector2(room.center.x, wallRect.y + wallRect.height * BubbleRise), 18, 10f, new Color(0.6f, 0.55f, 0.6f), 1.3f);

            // The guard's target is the centre of its lane.
            float guardX = room.x + (game.Lane + 0.5f) * lane;
            if (game.Lane != _defendLaneSeen)
            {
                // No slide sound on the first lane seen (_defendLaneSeen still negative) or
                // outside the guarding step.
                if (_defendLaneSeen >= 0 && aiming) ArtSound.Play("fx.slide", 0.3f, 1.4f, 0.08f);
                _defendLaneSeen = game.Lane;
            }
            // Glides between lanes; follows instead of teleporting.
            if (float.IsNaN(_defendGuardX) || Mathf.Abs(_defendGuardX - guardX) > lane * 3) _defendGuardX = guardX;
            // Eased only on Repaint, since OnGUI also runs for input events and would otherwise
            // step several times a frame. At 60 fps it closes about 23% of the gap each frame.
            if (Event.current.type == EventType.Repaint)
                _defendGuardX = Mathf.Lerp(_defendGuardX, guardX, Mathf.Clamp01(Time.unscaledDeltaTime * 14f));
            float guardH = space ? Mathf.Clamp(room.height * 0.17f, 60, 150) : Mathf.Clamp(room.height * 0.25f, 70, 180);
            // The firing pose holds while a beam is active or for BubbleRise seconds after the
            // last shot.
            bool firing = game.Beam > 0 || now - _defendShotAt < BubbleRise;
            string art = space ? (punished ? "player_ship_sad" : answered ? "player_ship_cheer" : firing ? "player_ship_shoot" : "player_ship")
                : (punished ? "guard_robot_sad" : firing ? "guard_robot_shooting" : "guard_robot");
            // Falls back to the base pose when a mood sprite is missing; guardArt can still be
            // null.
            Texture2D guardArt = MiniArt.Get(DefendArt, art) ?? MiniArt.Get(DefendArt, space ? "player_ship" : "guard_robot");
            // The fraction of the art's width placed on the lane centre differs per robot pose, so
            // the body stays over the lane as the pose changes.
            float anchorX = space ? 0.5f : art == "guard_robot_sad" ? 0.50f
                : art == "guard_robot_shooting" ? 0.36f : 0.40f;
            // Keeps the art's aspect ratio; with no art the guard is square.
            float guardW = guardArt != null ? guardH * guardArt.width / guardArt.height : guardH;
            // A gentle bob while aiming, happy hops after a right answer, still otherwise.
            float bob = aiming ? Mathf.Sin(now * 3) * 3 : answered ? -Mathf.Abs(Mathf.Sin((now - _defendStepAt) * 9)) * guardH * 0.12f : 0f;
            // The ship floats with 35% of its height below the wall line but never past the room's
            // bottom; the robot stands with 92% of itself above the wall.
            var guard = space
                ? new Rect(_defendGuardX - guardW * anchorX, Mathf.Min(room.yMax - guardH, wall - guardH * 0.35f) + bob, guardW, guardH)
                : new Rect(_defendGuardX - guardW * anchorX, wall - guardH * 0.92f + bob, guardW, guardH);
            // Lean runs from -12 to 12, scaled by how far the glide still is from the target lane.
            float lean = Mathf.Clamp((guardX - _defendGuardX) / Mathf.Max(1, lane), -1, 1) * 12f;
            float stretch = 0.10f * Wobble(now - _defendShotAt, 3, 8);

            // A fresh shot: remember when, where it goes and how high it pops.
            if (game.Beam > _defendBeam + 1e-6)
            {
                _defendShotAt = now;
                ArtSound.Play(space ? "fx.zap" : "fx.plop", space ? 0.55f : 0.7f, 1.4f, 0.06f);
                _defendShotLane = game.BeamLane;
                // The pop point is kept at least 10 pixels above the guard's top so the effect
                // never covers it.
                _defendShotTop = Mathf.Min(room.y + room.height * (float)game.BeamTop, guard.y - 10);
            }
            // Stored every call, so a falling or reset Beam triggers nothing until it rises again.
            _defendBeam = game.Beam;

            // Every word fits in the cloud, wrapped and shrunk to the cloud's own size, so no
            // mission and no answer can run off the edges of the art.
            float headBudget = game.Answer ? Mathf.Min(lane - 8, ScoreWidth)
                : _upright ? Mathf.Max(lane - 14, Mathf.Min(room.width * 0.44f, ScoreWidth)) : Mathf.Min(lane - 14, ScoreWidth);
            // The cloud is 0.917 times as tall as wide, so the middle limit keeps its height
            // within 42% of the room. The last limit keeps it inside the room.
            float cloudWidth = Mathf.Min(new[] { headBudget / 0.88f, room.height * 0.42f / 0.917f, room.width - 16 });
            // A wide answer gets a little more room, up to nearly a whole lane.
            if (game.Answer && game.Round.Wide)
                cloudWidth = Mathf.Min(lane - 6, cloudWidth * 1.15f);
            // One size is shared by every falling card, so all options look alike.
            float cloudHeight = cloudWidth * 0.917f;
            foreach (var thing in game.Things)
            {
                float thingX = room.x + (thing.Lane + 0.5f) * lane;
                float thingTop = room.y + room.height * (float)thing.Y;
                // Clamped so a card in an outer lane never crosses the room's side edges.
                float left = Mathf.Clamp(thingX - cloudWidth / 2, room.x + 4, room.xMax - 4 - cloudWidth);
                // Each lane gets its own phase offset, so the cards don't sway in step.
                float sway = Mathf.Sin(now * 1.6f + thing.Lane * 1.9f) * cloudWidth * 0.015f;
                if (space)
                {
                    float bobbing = Mathf.Sin(now * 2.2f + thing.Lane * 1.3f) * 3;
                    // The ship is kept half a sign width inside the room and no higher than the
                    // BubbleRise fraction of its height.
                    DefendShip(new Vector2(Mathf.Clamp(thingX, room.x + headBudget / 2, room.xMax - headBudget / 2), Mathf.Max(room.y + room.height * BubbleRise, thingTop) + bobbing),
                        room.height, headBudget, thing.Label, false, Color.white, now + thing.Lane);
                }
                else
                    DefendCard(new Rect(left + sway, Mathf.Max(room.y, thingTop - cloudHeight * 0.95f), cloudWidth, cloudHeight), thing.Label, false, Color.white);
            }

            // The shot itself: a laser bolt in space, a bubble at the castle.
            if (space) DrawDefendLaser(room, lane, guard, now);
            else DrawDefendShot(room, lane, guard, now);
            // Drawn after the cards and the shot so the guard stays on top. It is squashed about
            // its bottom centre, so it flexes without leaving the ground.
            ArtSquash(guard, guardArt, new Vector2(guard.center.x, guard.yMax), 1f + stretch, 1f - stretch, lean, Color.white);

            // Sparkles over the guard on a mistake; after a right answer a shield over the ship,
            // or a dome over the castle wall.
            if (punished && Once("defend.sparks", _defendStepAt))
                Burst(Bits.Sparkles, new Vector2(guard.center.x, guard.y + guard.height * 0.3f), 8, 14f, Sun, 1f);
            if (answered && space)
            {
                // The shield bubble grows over the ship as it fades in.
                var sprite = MiniArt.Get(DefendArt, "shield");
                // The shield fades in over 0.4 seconds and grows from half to full size. Its full
                // diameter is 1.35 times the guard's height.
                float et = Mathf.Clamp01((now - _defendStepAt) / 0.4f);
                float diameter = guardH * 1.35f * (0.5f + 0.5f * EaseOutBack(et));
                if (sprite != null) ArtSprite(new Rect(guard.center.x - diameter / 2, guard.center.y - diameter / 2, diameter, diameter), sprite, new Color(1, 1, 1, 0.75f * et));
                StarBurst(guard.center, diameter * 0.7f, now - _defendStepAt, 1f, Sun);
                if (Once("defend.right", _defendStepAt)) Burst(Bits.Confetti, new Vector2(guard.center.x, guard.y), 36, 16f, Done, 1.6f);
            }
            else if (answered)
            {
                var dome = MiniArt.Get(DefendArt, "shield_dome");
                float e = Mathf.Clamp01((now - _defendStepAt) / 0.45f);
                // The dome is at most 70% of the room or 3.2 wall heights wide. It grows from 60%
                // to full width over 0.45 seconds.
                float width = Mathf.Min(room.width * 0.7f, wallRect.height * 3.2f) * (0.6f + 0.4f * Ease(e));
                // Keeps the fixed 342-by-235 proportion of the dome art.
                float height = width * 235f / 342f;
                ArtSprite(new Rect(room.center.x - width / 2, wallRect.yMax - height * 1.02f, width, height), dome, new Color(1, 1, 1, 0.85f * e));
                StarBurst(new Vector2(room.center.x, wallRect.yMax - height * 0.6f), width * 0.5f, now - _defendStepAt, 1f, Sun);
                if (Once("defend.right", _defendStepAt)) Burst(Bits.Confetti, new Vector2(room.center.x, wallRect.y - height * 0.4f), 36, 16f, Done, 1.6f);
            }
            // The mistaken option is raised to the room's centre. When it got through on an answer
            // round, a Done-coloured highlight shows it as the answer and the grumpy or storm art
            // is skipped.
            if (punished && game.Mistake != null)
            {
                bool showAnswer = game.Answer && !game.MistakeShot;
                float mistakeWidth = Mathf.Min(cloudWidth * 1.2f, room.width - 16);
                float mistakeHeight = mistakeWidth * 0.917f;
                // The shake fades linearly to nothing 0.6 seconds after the step begins.
                float shake = Mathf.Sin(now * 38) * 5 * Mathf.Clamp01(1 - (now - _defendStepAt) / 0.6f);
                var raised = new Rect(room.center.x - mistakeWidth / 2 + shake, room.center.y - mistakeHeight * 0.62f, mistakeWidth, mistakeHeight);
                if (space)
                {
                    // The mistake sign is at least half the room wide, so it reads larger than the
                    // falling ones.
                    float headWidth = Mathf.Min(room.width - 16, Mathf.Max(headBudget * 1.2f, room.width * 0.5f));
                    Vector2 bottom = new Vector2(room.center.x + shake, room.center.y + room.height * 0.12f);
                    if (showAnswer)
                        Dot(new Rect(bottom.x - headWidth * 0.62f, bottom.y - room.height * 0.36f, headWidth * 1.24f, room.height * 0.42f), new Color(Done.r, Done.g, Done.b, 0.5f));
                    DefendShip(bottom, room.height * 1.25f, headWidth, game.Mistake, !showAnswer, Color.white, now);
                }
                else
                {
                    if (showAnswer) Panel(new Rect(raised.x + mistakeWidth * 0.03f, raised.y + mistakeHeight * 0.58f, mistakeWidth * 0.94f, mistakeHeight * 0.38f), Done, false);
                    DefendCard(raised, game.Mistake, !showAnswer, Color.white);
                }
            }
            // Particles are drawn last so every burst above sits over the scene.
            DrawBits();
        }

        /// <summary>The castle wall along the bottom of the room: the wall art in the middle and its
        /// brick strip tiled out to both edges, so no wide screen shows a gap. Returns the strip so
        /// everything else can stand on the wall.</summary>
        Rect DrawCastleWall(Rect room, Color tint)
        {
            Texture2D ground = MiniArt.Get(DefendArt, "castle_wall");
            // The wall is 27% of the room's height, held between 70 and 190. The strip overhangs
            // 10 pixels each side and sits 4 pixels below the bottom so no edge shows.
            float height = Mathf.Clamp(room.height * 0.27f, 70, 190);
            var strip = new Rect(room.x - 10, room.yMax - height + 4, room.width + 20, height);
            // Without wall art a plain bar is drawn, but the strip is still returned so the
            // effects keep their anchor.
            if (ground == null) { Bar(new Rect(room.x, room.y + room.height * 0.84f, room.width, room.height * 0.16f), new Color(0.25f, 0.3f, 0.45f)); return strip; }
            float width = height * ground.width / ground.height;
            var at = new Rect(room.center.x - width / 2, strip.y, width, height);
            // Tiles reuse a 150-pixel column starting 140 pixels into the art. For example, art
            // 300 high drawn 150 high gives tiles 75 wide.
            float tile = 150f * height / ground.height;
            var slice = new Rect(140f / ground.width, 0, 150f / ground.width, 1);
            Color wasTint = GUI.color;
            // GUI.color is multiplied by the tint only for Repaint and restored right after, so
            // the tint never leaks to later drawing.
            if (Event.current.type == EventType.Repaint)
            {
                GUI.color = new Color(tint.r, tint.g, tint.b, tint.a * wasTint.a);
                // Both loops start 20 art pixels inside the centrepiece and step outward until
                // past the strip's edge. The tiles overlap the centre art, which is drawn last and
                // hides the seams.
                for (float x = at.x + 20f * height / ground.height; x > strip.x; x -= tile)
                    GUI.DrawTextureWithTexCoords(new Rect(x - tile, strip.y, tile, height), ground, slice, true);
                for (float x = at.xMax - 20f * height / ground.height; x < strip.xMax; x += tile)
                    GUI.DrawTextureWithTexCoords(new Rect(x, strip.y, tile, height), ground, slice, true);
                GUI.color = wasTint;
            }
            ArtSprite(at, ground, tint);
            return strip;
        }

        /// <summary>The castle's shot: three bubbles rise from the gun to the target lane, then pop
        /// with a splash and a sparkle.</summary>
        void DrawDefendShot(Rect room, float lane, Rect robot, float now)
        {
            // A shot shows for 0.55 seconds: bubbles rise for BubbleRise seconds, then the pop's
            // fade is measured over 0.35 seconds.
            float age = now - _defendShotAt;
            if (age < 0 || age > 0.55f) return;
            float targetX = room.x + (_defendShotLane + 0.5f) * lane;
            var gun = new Vector2(robot.x + robot.width * 0.82f, robot.y + robot.height * 0.12f);
            float size = Mathf.Clamp(lane * 0.11f, 20, 46);
            if (age < BubbleRise)
            {
                Texture2D bubble = MiniArt.Get(DefendArt, "bubble");
                for (var k = 0; k < 3; k++)
                {
                    // Bubbles start 0.12 apart and run 1.25 times faster than the rise. Halfway
                    // through, bubble 0 is at 0.625 and bubble 2 at 0.385.
                    float t = Mathf.Clamp01(age / BubbleRise * 1.25f - k * 0.12f);
                    if (t <= 0) continue;
                    // The sideways move ends at 40% of t, so bubbles swing over to the lane first
                    // and then climb.
                    var at = new Vector2(Mathf.Lerp(gun.x, targetX, Mathf.Min(1, t * 2.5f)), Mathf.Lerp(gun.y, _defendShotTop, t));
                    // The bubbles are 0.7, 0.85 and 1.0 times the base size.
                    float d = size * (0.7f + 0.15f * k);
                    var dot = new Rect(at.x - d / 2, at.y - d / 2, d, d);
                    if (bubble != null) ArtSprite(dot, bubble, Color.white);
                    else Dot(dot, new Color(0.7f, 0.9f, 1f, 0.8f));
                }
                return;
            }
            float e = (age - BubbleRise) / 0.35f;
            // Passes the shot time to Once, tying the pop sound and splash to this shot.
            if (Once("defend.pop", _defendShotAt))
            {
                ArtSound.Play("fx.pop", 0.8f, Random.Range(0.95f, 1.15f), 0.06f);
                Burst(Bits.Drops, new Vector2(targetX, _defendShotTop), 10, Mathf.Max(7, size * 0.25f), new Color(0.7f, 0.9f, 1f), size / 35f);
            }
            Texture2D pop = MiniArt.Get(DefendArt, "bubble_pop");
            Texture2D sparkle = MiniArt.Get(DefendArt, "hit_sparkle");
            float popSize = size * (1.6f + 1.2f * Ease(e));
            // The pop grows as it fades; its alpha goes from 1 to 0 as e runs over the pop phase.
            ArtSprite(new Rect(targetX - popSize * 0.56f, _defendShotTop - popSize / 2, popSize * 1.12f, popSize), pop, new Color(1, 1, 1, 1 - e));
            float sparkleSize = size * 1.8f;
            ArtSprite(new Rect(targetX - sparkleSize * 0.64f, _defendShotTop - sparkleSize * 0.9f - e * 20, sparkleSize * 1.28f, sparkleSize), sparkle, new Color(1, 1, 1, 1 - e * e));
        }

        /// <summary>An alien ship carrying a word: the hull from the top of the art, the sign below
        /// it stretched to fit the label, the text shrunk until it fits the sign.</summary>
        void DefendShip(Vector2 bottom, float roomHeight, float signWidth, string label, bool grumpy, Color tint, float phase)
        {
            // A missing grumpy ship falls back to the plain one. With no ship at all nothing is
            // drawn.
            Texture2D ship = MiniArt.Get(DefendArt, grumpy ? "alien_ship_grumpy" : "alien_ship") ?? MiniArt.Get(DefendArt, "alien_ship");
            if (ship == null) return;
            float artWidth = ship.width;
            float artHeight = ship.height;
            // The top 73.5% of the ship art is the hull; the rest is the sign, which is stretched
            // separately.
            float hullArt = artHeight * 0.735f;
            float hullHeight = Mathf.Clamp(roomHeight * 0.13f, 44, 110);
            // One scale maps art pixels to screen for the hull and the sign's sliced borders
            // alike.
            float scale = hullHeight / hullArt;
            float hullWidth = artWidth * scale;
            // Made lazily and shared with DefendCard; each call copies it before changing the font
            // size.
            if (_floatText == null)
                _floatText = new GUIStyle(_resultTitle) { fontSize = 30, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            var style = new GUIStyle(_floatText) { fontSize = _upright ? 30 : 26 };
            // The sign is between 0.95 and 1.7 hull widths. When signWidth is narrow, the 0.95
            // floor wins.
            float width = Mathf.Max(hullWidth * 0.95f, Mathf.Min(signWidth, hullWidth * 1.7f));
            // Tested against 82% of the width, the same width the text rect below gets.
            bool oneLine = style.CalcSize(new GUIContent(label)).x <= width * 0.82f;
            float line = style.lineHeight > 0 ? style.lineHeight : style.fontSize * 1.25f;
            // The sign is never shorter than its own art, and grows to fit one or two lines.
            float height = Mathf.Max((artHeight - hullArt) * scale, (oneLine ? 1.35f : 2.35f) * line + 10);
            var sign = new Rect(bottom.x - width / 2, bottom.y - height, width, height);
            float hover = Mathf.Sin(phase * 3) * 2;
            // The hull sits on the sign with 2 pixels of overlap plus the hover. It is nudged left
            // 2% of the art width.
            var hull = new Rect(bottom.x - hullWidth / 2 - artWidth * 0.02f * scale, sign.y - hullHeight + 2 + hover, hullWidth, hullHeight);
            Color wasTint = GUI.color;
            GUI.color = new Color(wasTint.r * tint.r, wasTint.g * tint.g, wasTint.b * tint.b, wasTint.a * tint.a);
            if (Event.current.type == EventType.Repaint)
                GUI.DrawTextureWithTexCoords(hull, ship, new Rect(0, 1 - hullArt / artHeight, 1, hullArt / artHeight), true);
            // The sign part is drawn sliced with fixed borders, so its corners keep their shape
            // however far it stretches.
            ArtSliceSource(sign, ship, new Rect(artWidth * 0.04f, hullArt, artWidth * 0.96f, artHeight - hullArt), 40, 26, 40, 26, scale);
            GUI.color = wasTint;

            var text = new Rect(sign.x + width * 0.09f, sign.y + height * 0.14f, width * 0.82f, height * 0.74f);
            while (style.fontSize > 16 && style.CalcHeight(new GUIContent(label), text.width) > text.height) style.fontSize -= 2;
            // A null label is treated as empty, so the longest word is empty and the next loop
            // does nothing.
            string longest = string.Empty;
            foreach (string word in (label ?? string.Empty).Split(' ', '\n'))
                if (word.Length > longest.Length) longest = word;
            var single = new GUIStyle(style) { wordWrap = false };
            // The longest word must fit on one line unbroken; the font may shrink further, down to
            // 12.
            while (style.fontSize > 12 && single.CalcSize(new GUIContent(longest)).x > text.width)
            {
                style.fontSize -= 2;
                single.fontSize = style.fontSize;
            }
            style.normal.textColor = SignInk;
            UiText.Label(text, label, style);
        }

        /// <summary>The ship's shot: a laser bolt flies to the target lane, then the hit ship flashes there.</summary>
        void DrawDefendLaser(Rect room, float lane, Rect ship, float now)
        {
            float age = now - _defendShotAt;
            // The laser shows for 0.6 seconds: flight for BubbleRise seconds, then the hit flash.
            if (age < 0 || age > 0.6f) return;
            float targetX = room.x + (_defendShotLane + 0.5f) * lane;
            var gun = new Vector2(ship.center.x, ship.y + ship.height * 0.12f);
            Texture2D laser = MiniArt.Get(DefendArt, "laser");
            float boltHeight = Mathf.Clamp(room.height * 0.16f, 50, 130);
            float boltWidth = laser != null ? boltHeight * laser.width / laser.height : boltHeight * 0.25f;
            if (age < BubbleRise)
            {
                float t = age / BubbleRise;
                // The bolt reaches the target lane's x at a third of its flight, then climbs
                // straight up.
                var at = new Vector2(Mathf.Lerp(gun.x, targetX, Mathf.Min(1, t * 3)), Mathf.Lerp(gun.y, _defendShotTop, t));
                if (laser != null)
                {
                    ArtSprite(new Rect(at.x - boltWidth / 2, at.y - boltHeight * 0.3f, boltWidth, boltHeight), laser, Color.white);
                    return;
                }
                // Without laser art, a thin pink bar stands in for the bolt.
                Bar(new Rect(at.x - 3, at.y, 6, boltHeight * 0.6f), new Color(1f, 0.4f, 0.7f));
                return;
            }
            // The hit flash's grow and fade are measured over 0.4 seconds after the bolt arrives.
            float e = (age - BubbleRise) / 0.4f;
            if (Once("defend.boom", _defendShotAt))
            {
                ArtSound.Play("fx.burst", 0.8f, Random.Range(0.95f, 1.15f), 0.06f);
                Burst(Bits.Sparkles, new Vector2(targetX, _defendShotTop), 12, 10f, Sun, 1.2f);
            }
            Texture2D hit = MiniArt.Get(DefendArt, "alien_ship_hit");
            // Without hit art only the sound and sparkles mark the hit.
            if (hit == null) return;
            // The hit ship swells from 0.9 to 1.2 times its base height as it fades.
            float hitHeight = Mathf.Clamp(room.height * 0.2f, 70, 170) * (0.9f + 0.3f * Ease(e));
            float hitWidth = hitHeight * hit.width / hit.height;
            ArtSprite(new Rect(targetX - hitWidth / 2, _defendShotTop - hitHeight * 0.55f, hitWidth, hitHeight), hit, new Color(1, 1, 1, Mathf.Clamp01(1 - e * e)));
        }

        /// <summary>A cloud card (or a storm card for a wrong pick) with its label shrunk to fit the lower part.</summary>
        void DefendCard(Rect at, string label, bool storm, Color tint)
        {
            // A missing storm card falls back to the cloud card.
            Texture2D card = MiniArt.Get(DefendArt, storm ? "storm_card" : "cloud_card") ?? MiniArt.Get(DefendArt, "cloud_card");
            ArtSprite(at, card, tint);
            // The label sits in the card's lower part, from 62% to 92% of its height, with 8%
            // margins on each side.
            var text = new Rect(at.x + at.width * 0.08f, at.y + at.height * 0.62f, at.width * 0.84f, at.height * 0.3f);
            if (_floatText == null)
                _floatText = new GUIStyle(_resultTitle) { fontSize = 30, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            var style = new GUIStyle(_floatText);
            while (style.fontSize > 18 && style.CalcHeight(new GUIContent(label), text.width) > text.height) style.fontSize -= 2;
            string longest = string.Empty;
            foreach (string word in (label ?? string.Empty).Split(' ', '\n'))
                if (word.Length > longest.Length) longest = word;
            var single = new GUIStyle(style) { wordWrap = false };
            while (style.fontSize > 12 && single.CalcSize(new GUIContent(longest)).x > text.width)
            {
                style.fontSize -= 2;
                single.fontSize = style.fontSize;
            }
            style.normal.textColor = SignInk;
            UiText.Label(text, label, style);
        }
    }
}
