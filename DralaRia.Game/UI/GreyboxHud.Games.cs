/*
 * Draws the painted cave maze mini-game, the challenge banner, and the painted dressing for choice
 * games inside Unity's immediate-mode GUI. DrawCave lays out, top to bottom, the prompt sign,
 * tappable answer panels, a lives row, the maze grid with gems, and the animated dragon and
 * explorer. It keeps `_cave*` fields between calls to notice when a step, position, mood or catch
 * count has changed. It changes them, plays sounds and spawns bursts only on repaint events.
 * ChoiceBackdrop clears and sets the `_choiceDressed` and `_lightsDressed` flags that ChoiceCard
 * and DrawBeltBody read later, so it has to run first on each pass. Each painted drawer falls back
 * to a plain one when its art is missing.
 */
using System;
using DralaRia.Content;
using DralaRia.Feedback;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Cave;
using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.Order;
using DralaRia.MiniGames.Paddles;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Runtime;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud
    {
        /// <summary>
        /// The painted cave: the question on a wooden sign, the answer gems, and the maze with the explorer and the dragon.
        /// Falls back to the plain cave when the art is missing.
        /// </summary>
        private void DrawCave(Rect body, CaveGame game, ActivityController activity)
        {
            // Short-circuit order matters: the backdrop is only painted once the floor and mouse
            // sprites are both known to exist, so a half-painted cave never appears over the plain
            // one.
            if (MiniArt.Get(CaveArt, "tile_floor") == null
                || MiniArt.Get(CaveArt, "mouse") == null
                || !MiniBackdrop(body, CaveArt, "background"))
            {
                DrawCavePlain(body, game, activity);
                return;
            }
            // Status and progress are drawn before the early return, so they still show during the
            // lead-in and after the round ends.
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            // These three are left unassigned here because the local functions SquareOf and
            // SquareAt capture them; they get values after the answer panels are laid out, and
            // neither function is called before that.
            bool turned;
            Rect cave;
            float cell;
            if (game.Round is not { } round || game.Current == CaveGame.Step.Waiting || game.Current == CaveGame.Step.Done)
                return; // The lead-in and after both read off the painted cave.

            // Built once and then shared with other drawers; the sign below only copies it with a
            // smaller font.
            _catchAsk ??= new GUIStyle(_resultTitle)
            { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            var now = Time.unscaledTime;

            // A sound on entering a step.
            if (game.Current != _caveStep)
            {
                if (game.Current == CaveGame.Step.Right) ArtSound.Play("fx.collect");
                else if (game.Current == CaveGame.Step.Wrong) ArtSound.Play(game.Eaten ? "fx.crunch" : "fx.thud");
                // Remembering when the step began lets `step` below measure seconds into the
                // current step, which drives the pulses, the win bounce and the sparkle fade.
                _caveStep = game.Current;
                _caveStepAt = now;
            }

            var step = now - _caveStepAt;
            // OnGUI runs for layout and input events as well as repaint, so every change to the
            // remembered state, and every sound or burst, is gated on `firing` to happen once per
            // frame.
            var firing = Event.current.type == EventType.Repaint;
            var choosing = game.Current == CaveGame.Step.Walking;
            var hit = game.Current == CaveGame.Step.Wrong;
            var won = game.Current == CaveGame.Step.Right;
            var good = game.Good;

            var top = body.y + 74f;
            var askText = Resolve(round.PromptKey, round.PromptArgs);
            // Fit the caption's own height, never hug the width: half a sentence is worse than a short box.
            var askWidth = Mathf.Min(1200f, body.width - 60f);
            var askBox = new Rect(body.center.x - askWidth / 2f, top, askWidth,
                _upright ? 110f : 70f);
            var askStyle = new GUIStyle(_catchAsk) { fontSize = 28 };
            // The height grows to fit the wrapped text (32 px of side padding, 20 px added), never
            // below the base 110 or 70, and capped at 200 upright or LineHeight − 40 otherwise.
            askBox.height = Mathf.Max(askBox.height, Mathf.Min(
                askStyle.CalcHeight(new GUIContent(askText ?? string.Empty), askBox.width - 32f) + 20f,
                _upright ? 200f : LineHeight - 40f));
            WoodSign(askBox, askText, 32);
            top = askBox.yMax + 12f;
            // Answers beyond the number of gem colours are not drawn at all.
            var nfish = Mathf.Min(round.Fish.Count, CaveGem.Length);
            // Answers go two per row when there are more than three (more than two upright);
            // otherwise all of them share one row. For example, three answers upright give 2 per
            // row and ceil(3/2) = 2 rows.
            var perifish = nfish > 3 || (_upright && nfish > 2) ? 2 : nfish;
            // Max(1, …) keeps a round with no answers from dividing by zero, since perifish is
            // then 0.
            var anchors = Mathf.CeilToInt(nfish / (float)Mathf.Max(1, perifish));
            var anchorHeight = _upright ? 64f : 56f;
            // Row width is the body less 40 px of margin and 10 px gaps between panels.
            var anchorWidth = (body.width - 40f - (perifish - 1) * 10f) / Mathf.Max(1, perifish);
            var answer = new GUIStyle(_small)
            {
                alignment = TextAnchor.MiddleLeft, fontSize = 26,
                fontStyle = FontStyle.Bold, wordWrap = true
            };
            answer.normal.textColor = SignInk;
            var inkHeight = anchorHeight - 8f;
            // Text gets what is left of the panel after the square gem (as tall as the ink area)
            // and 28 px of padding.
            var inkWidth = anchorWidth - inkHeight - 28f;
            // The tallest the fitting loop may grow a panel to: 40 px extra upright, 28 px
            // otherwise.
            var longest = anchorHeight + (_upright ? 40f : 28f);
            // True only when every label wraps to no more than the panel's inner height at the
            // current font.
            bool AllFit()
            {
                for (var ai = 0; ai < nfish; ai++)
                    if (answer.CalcHeight(new GUIContent(round.Fish[ai].Label ?? string.Empty), inkWidth)
                        > anchorHeight - 8f) return false;
                return true;
            }
            // Shrinking goes in a fixed order: font 26 → 24 → 22 first, then taller panels 8 px at
            // a time, then font down to 16, then give up. In landscape a panel can grow 56 → 64 →
            // 72 → 80 → 88, because the size check comes before each add.
            while (!AllFit())
            {
                if (answer.fontSize > 22) answer.fontSize -= 2;
                else if (anchorHeight < longest) anchorHeight += 8f;
                else if (answer.fontSize > 16) answer.fontSize -= 2;
                else break;
            }
            // Maps maze column i and row j to the screen. When turned, the axes swap, so the 9×7
            // maze shows 7 wide by 9 tall.
            Rect SquareOf(int i, int j)
                => turned ? new Rect(cave.x + j * cell, cave.y + i * cell, cell, cell)
                          : new Rect(cave.x + i * cell, cave.y + j * cell, cell, cell);
            // A point between squares reads out where an item is headed: all the Along() callers.
            Rect SquareAt(Vector2 p) => turned
                ? new Rect(cave.x + p.y * cell, cave.y + p.x * cell, cell, cell)
                : new Rect(cave.x + p.x * cell, cave.y + p.y * cell, cell, cell);
            for (var i = 0; i < nfish; i++)
            {
                var at = new Rect(body.x + 20f + (i % perifish) * (anchorWidth + 10f),
                    top + (i / perifish) * (anchorHeight + 8f), anchorWidth, anchorHeight);
                // The border marks the collected right answer in Done on a win. On a wrong step,
                // the picked answer is in Wrong and the right one in Sun. Every other panel is
                // dark purple.
                var keeps = won && i == good ? Done
                    : hit && i == game.Mistake ? Wrong
                    : hit && i == good ? Sun
                    : new Color(0.30f, 0.22f, 0.35f);
                Panel(new Rect(at.x - 4f, at.y - 4f, at.width + 8f, at.height + 8f), keeps, true);
                Panel(at, SignPaper, false);
                var gem = new Rect(at.x + 4f, at.center.y - inkHeight / 2f, inkHeight, inkHeight);
                // The gem letter is about 42% of the gem size, clamped to 16–30.
                CaveGemArt(gem, i, Mathf.Clamp(Mathf.RoundToInt(inkHeight * 0.42f), 16, 30));
                var label = round.Fish[i].Label ?? string.Empty;
                UiText.Label(new Rect(gem.xMax + 8f, at.y + 4f, at.width - gem.width - 22f, at.height - 8f),
                    label, answer);
                // Answer taps use options 100 and up, so they never clash with maze cells, which
                // use 1–63.
                if (choosing)
                    Tap(at, new TapAction { Option = 100 + i });
            }
            // Moves below all answer rows, each as tall as a panel plus its 8 px gap.
            top += anchors * (anchorHeight + 8f) + 2f;
            // For 2.5 s after a catch, the cue reports catches out of 3. Otherwise it shows the go
            // prompt until the player has moved, then "cave.turn".
            var cue = game.SinceCaught < 2.5f && choosing
                ? _text.Format("cave.caught", game.Caught.ToString(), 3.ToString())
                : choosing && !game.Moved
                    ? _text.Get(TouchControls.Live ? "cave.go.touch" : "cave.go")
                    : _text.Get("cave.turn");
            var lives = new Rect(body.x + 110f, top, body.width - 220f,
                _upright ? 72f : 34f);
            var heart = MiniArt.Get(CaveArt, "heart");
            var heartHit = MiniArt.Get(CaveArt, "heart_lost") ?? heart;
            // Three hearts are always drawn; the first 3 − Caught are whole. For example, Caught =
            // 1 leaves two whole and one lost.
            for (var i = 0; i < 3; i++)
            {
                var alive = i < 3 - game.Caught;
                // Hearts are skipped if their art is missing; the height keeps the sprite's aspect
                // ratio at 28 px wide.
                if (heart != null)
                    ArtSprite(new Rect(body.x + 20f + i * 30f, lives.center.y - 13f, 28f,
                        28f * heart.height / heart.width), alive ? heart : heartHit, Color.white);
            }
            if (_upright)
            {
                // A cue too long for its box shrinks to fit.
                var cueStyle = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter,
                    fontSize = 30, wordWrap = true };
                Panel(lives, new Color(0, 0, 0, 0.35f), false);
                // FitStyle returns a style sized so the cue fits the box.
                UiText.Label(lives, cue, FitStyle(cueStyle, cue, lives));
            }
            else OutlinedLabel(lives, cue, 24,
                game.SinceCaught < 2.5f && choosing ? new Color(1f, 0.8f, 0.75f) : Color.white);
            top = lives.yMax + 6f;
            // The maze view is at least 220 px tall even when the body has less room left.
            var view = new Rect(body.x + 16f, top, body.width - 32f,
                Mathf.Max(220f, body.yMax - top - 8f));
            // The maze turns only on an upright screen with touch controls, so the taller side
            // holds more cells.
            turned = _upright && TouchControls.Live;
            var wide = turned ? 7 : 9;
            var tall = turned ? 9 : 7;
            // Each cell is the largest square that fits both ways. For example, a 900×490
            // landscape view gives min(100, 70) = 70, so the cave is 630×490, centred
            // horizontally.
            cell = Mathf.Min(view.width / wide, view.height / tall);
            cave = new Rect(view.center.x - cell * wide / 2f, view.y, cell * wide, cell * tall);
            // On a wrong step the frame pulses between 0.4 and 1.0 alpha; on a win it is solid
            // Done.
            var gold = hit ? new Color(Wrong.r, Wrong.g, Wrong.b, 0.7f + 0.3f * Mathf.Sin(step * 10f))
                : won ? Done : new Color(0.25f, 0.18f, 0.30f, 0.9f);
            Panel(new Rect(cave.x - 7f, cave.y - 7f, cave.width + 14f, cave.height + 14f), gold, true);
            Texture2D floorTex = MiniArt.Get(CaveArt, "tile_floor");
            Texture2D wallTex = MiniArt.Get(CaveArt, "tile_wall") ?? floorTex;
            // These loops always walk 9 columns by 7 rows in maze coordinates; SquareOf handles
            // the turn.
            for (var j = 0; j < 7; j++)
                for (var i = 0; i < 9; i++)
                {
                    var square = SquareOf(i, j);
                    var open = game.Open(i, j);
                    // The extra half pixel overlaps neighbouring tiles so seams don't show between
                    // them.
                    ArtSprite(new Rect(square.x, square.y, square.width + 0.5f, square.height + 0.5f),
                        open ? floorTex : wallTex, Color.white);
                    // Only open cells can be tapped, using option i + j × 9 + 1, so cell (0,0) is
                    // 1 and (8,6) is 63.
                    if (open && choosing)
                        Tap(square, new TapAction { Option = i + j * 9 + 1 });
                }
            // Gem k belongs to answer k; its cell index packs column as index % 9 and row as index
            // / 9, so 23 is column 5, row 2.
            for (var i = 0; i < nfish && i < game.Gems.Count; i++)
            {
                if (won && i == good) continue; // The collected gem is gone.
                var square = SquareOf(game.Gems[i] % 9, game.Gems[i] / 9);
                var chosen = hit && i == good;
                if (chosen || (hit && i == game.Mistake))
                {
                    // Pulses in place, so the cell reads chosen while the dragon lands on it.
                    var swell = cell * (0.06f + 0.03f * Mathf.Sin(step * 8f));
                    Panel(new Rect(square.x + swell, square.y + swell,
                        square.width - 2 * swell, square.height - 2 * swell),
                        chosen ? new Color(Sun.r, Sun.g, Sun.b, 0.8f) : new Color(Wrong.r, Wrong.g, Wrong.b, 0.8f),
                        true);
                }
                // Each gem swells ±4%, with a phase offset by its index so they don't beat in
                // unison.
                var beat = 1f + 0.04f * Mathf.Sin(now * 3f + i);
                var gem = cell * 0.8f * beat;
                CaveGemArt(new Rect(square.center.x - gem / 2f, square.center.y - gem / 2f, gem, gem),
                    i, Mathf.Clamp(Mathf.RoundToInt(cell * 0.4f), 16, 44));
            }
            var mouse = new Vector2(game.X, game.Y);
            var dragon = new Vector2(game.DragonX, game.DragonY);
            if (firing && mouse != _caveMouse)
            {
                // Only when it stepped, not where the loop wrapped or the game retried.
                var stepped = (mouse - _caveMouse).sqrMagnitude <= 1.01f;
                // A one-square move (squared distance 1; a diagonal would be 2) starts the new hop
                // from wherever the previous hop was drawn at this moment, so a quick second step
                // continues smoothly. Any longer move starts from the new square itself.
                _caveMouseFrom = stepped ? CaveAlong(_caveMouseFrom, _caveMouse, (now - _caveMouseAt) / 0.15f) : (Vector2)mouse;
                // An age of −9 puts the hop far in the past, so a jump is drawn at rest on the new
                // square at once.
                _caveMouse = mouse; _caveMouseAt = stepped ? now : -9f;
                if (stepped)
                {
                    ArtSound.Play("fx.hop", 0.35f, UnityEngine.Random.Range(0.95f, 1.15f), 0.05f);
                    // Dust rises at the square being left.
                    var behind = SquareAt(_caveMouseFrom);
                    Burst(Bits.Dust, new Vector2(behind.center.x, behind.yMax - cell * 0.08f), 3,
                        cell * 0.16f, new Color(0.75f, 0.68f, 0.6f, 0.7f), 0.6f);
                }
            }
            if (firing && dragon != _caveDragon)
            {
                // The dragon follows the same rule as the explorer, with a slower 0.26 s hop.
                var stepped = (dragon - _caveDragon).sqrMagnitude <= 1.01f;
                _caveDragonFrom = stepped ? CaveAlong(_caveDragonFrom, _caveDragon,
                    (now - _caveDragonAt) / 0.26f) : (Vector2)dragon;
                _caveDragon = dragon; _caveDragonAt = stepped ? now : -9f;
                if (stepped) ArtSound.Play("fx.thunk", 0.30f, UnityEngine.Random.Range(0.7f, 0.85f), 0.1f);
            }
            // The dragon is angry while walking once the player has moved, for 1.5 s after a
            // catch, or when the explorer was eaten on a wrong step.
            var angry = choosing && game.Moved || game.SinceCaught < 1.5 || hit && game.Eaten;
            // This is the dragon's square as drawn mid-hop; the smoke, the catch effects and the
            // sprite all use it.
            var watching = SquareAt(CaveAlong(_caveDragonFrom, _caveDragon, (now - _caveDragonAt) / 0.26f));
            // The rumble and smoke only fire on the change into anger, not every angry frame.
            if (firing && angry != _caveAngry)
            {
                _caveAngry = angry;
                if (angry)
                {
                    ArtSound.Play("fx.rumble", 0.7f);
                    Burst(Bits.Smoke, new Vector2(watching.center.x, watching.y + cell * 0.2f), 6,
                        cell * 0.3f, new Color(0.55f, 0.5f, 0.55f, 0.6f), 0.8f);
                }
            }
            if (firing && game.Caught != _caveCaught)
            {
                // Effects play only when the count rose within the last 0.5 s; a lowered count, or
                // a change noticed too late, just updates the remembered value.
                if (game.Caught > _caveCaught && game.SinceCaught < 0.5)
                {
                    ArtSound.Play("fx.squeak");
                    ArtSound.Play("fx.thud", 0.6f);
                    Burst(Bits.Smoke, watching.center, 10, cell * 0.35f, new Color(0.6f, 0.55f, 0.6f, 0.7f), 1.2f);
                    Burst(Bits.Sparkles, watching.center, 6, cell * 0.2f, new Color(1f, 0.5f, 0.4f), 1f);
                }
                _caveCaught = game.Caught;
            }
            // Falls back to the sleeping dragon when no angry art exists.
            var drake = MiniArt.Get(CaveArt, angry ? "dragon_angry" : "dragon_sleep")
                     ?? MiniArt.Get(CaveArt, "dragon_sleep");
            var since = (float)game.SinceCaught;
            // The dragon shakes only during the first 0.4 s after a catch.
            var quake = since < 0.4f ? Shake(since, cell * 0.08f, 0.4f) : 0f;
            if (drake != null)
            {
                var widthd = cell * 1.25f;
                var heightd = widthd * drake.height / drake.width;
                // Lurch runs 0→1 over the hop. The lean arcs up to 0.1 during the hop, and after
                // it comes a Wobble term of the time since the hop ended.
                var lurch = Mathf.Clamp01((now - _caveDragonAt) / 0.26f);
                var lean = lurch < 1f ? Mathf.Sin(lurch * Mathf.PI) * 0.1f
                           : -0.1f * Wobble(now - _caveDragonAt - 0.26f, 7f, 7f);
                var breath = angry ? 0f : Mathf.Sin(now * 2f) * 0.03f;
                var smoulder = angry && choosing ? Mathf.Sin(now * 9f) * 2f : 0f;
                // The sprite's feet sit just above the bottom of the dragon's square, shifted
                // sideways by the quake.
                var feet = new Rect(watching.center.x - widthd / 2f + quake, watching.yMax - heightd - cell * 0.02f,
                    widthd, heightd);
                ArtStretch(feet, drake, new Vector2(feet.center.x, feet.yMax),
                    lean + breath, smoulder, Color.white);
                // An idle puff of smoke has a 1.2% chance on each repaint while the dragon sleeps.
                if (!angry && firing && UnityEngine.Random.value < 0.012f)
                    Burst(Bits.Smoke, new Vector2(feet.center.x + widthd * 0.25f, feet.y + heightd * 0.45f), 1,
                        cell * 0.18f, new Color(0.85f, 0.85f, 0.9f, 0.5f), 0.4f);
            }
            // The explorer is hidden once eaten on a wrong step.
            if (!hit || !game.Eaten)
            {
                Texture2D scampering = MiniArt.Get(CaveArt, won ? "mouse_happy" : "mouse")
                                    ?? MiniArt.Get(CaveArt, "mouse");
                // hopShare is 0–1 during a hop; the −9 age from a jump makes it large, so
                // `travelling` stays false.
                var hopShare = (now - _caveMouseAt) / 0.15f;
                var moh = SquareAt(CaveAlong(_caveMouseFrom, _caveMouse, hopShare));
                var travelling = hopShare >= 0f && hopShare < 1f;
                var steer = _caveMouse - _caveMouseFrom;
                var ahead = turned ? steer.y : steer.x;
                // Facing only updates while moving along the screen's horizontal axis; it is kept
                // in _caveLeft between frames so the explorer keeps facing the last way it went.
                if (travelling && Mathf.Abs(ahead) > 0.01f) _caveLeft = ahead < 0f;
                // Walk frames are used while walking or mid-hop; if ArtFrame gives null, the still
                // sprite stays.
                var striding = choosing && (travelling || game.Walking)
                    ? ArtFrame(CaveArt, "explorer_walk", now, 8f, true) : null;
                if (striding != null) scampering = striding;
                var heightm = cell * 0.95f;
                var widthm = heightm * scampering.width / scampering.height;
                var hop = travelling ? Mathf.Sin(hopShare * Mathf.PI) * cell * 0.16f : 0f;
                var lollop = won ? Mathf.Abs(Mathf.Sin(step * 8f)) * cell * 0.1f : 0f;
                var tremble = game.SinceCaught < 0.8 ? Mathf.Sin(now * 40f) * cell * 0.05f : 0f;
                var spin = turned ? steer.y : steer.x;
                var lean = travelling ? spin * 10f * Mathf.Sin(hopShare * Mathf.PI) : 0f;
                var bounce = travelling ? 0.12f * Mathf.Sin(hopShare * Mathf.PI)
                             : -0.14f * Wobble(now - _caveMouseAt - 0.15f, 9f, 6);
                if (won) bounce = 0.12f * Mathf.Sin(step * 16f);
                else if (!travelling && choosing) bounce += Mathf.Sin(now * 3f) * 0.02f;
                var figure = new Rect(moh.center.x - widthm / 2f + tremble, moh.yMax - heightm - lollop - hop, widthm, heightm);
                // Walk sheet faces right; flipped, the hop tips keep the way they were carried.
                var matrix = GUI.matrix;
                if (striding != null && _caveLeft)
                    GUIUtility.ScaleAroundPivot(new Vector2(-1f, 1f), new Vector2(figure.center.x, figure.yMax));
                // The lean is negated when mirrored so the tilt still follows the direction of
                // travel.
                ArtStretch(figure, scampering, new Vector2(figure.center.x, figure.yMax),
                    bounce, striding != null && _caveLeft ? -lean : lean,
                    game.SinceCaught < 0.8 ? new Color(1f, 0.7f, 0.7f) : Color.white);
                GUI.matrix = matrix;
                // Keyed by the step's start time, so the win bursts fire once per Right step.
                if (won && Once("cave.right", _caveStepAt))
                {
                    Burst(Bits.Sparkles, new Vector2(moh.center.x, moh.center.y), 14, cell * 0.25f,
                        Sun, TouchTextBoost);
                    Burst(Bits.Confetti, new Vector2(moh.center.x, moh.y), 18, cell * 0.16f,
                        new Color(0.5f, 0.85f, 1f), 1f);
                }
                var sparkle = MiniArt.Get(CaveArt, "sparkle");
                if (won && sparkle != null && step < 1f)
                {
                    // The sparkle grows and fades over the first second: alpha is 1 − t², so at
                    // 0.5 s it is 0.75.
                    var work = step;
                    var sparkleSize = cell * (0.8f + 0.6f * Ease(work));
                    ArtSprite(new Rect(moh.center.x - sparkleSize / 2f, moh.y - sparkleSize * 0.6f,
                        sparkleSize, sparkleSize * sparkle.height / sparkle.width),
                        sparkle, new Color(1, 1, 1, 1 - work * work));
                }
            }
            // A random glint has a 3% chance per repaint on one of the gems while choosing.
            if (firing && choosing && nfish > 0 && UnityEngine.Random.value < 0.03f)
            {
                // The integer Range excludes its upper bound, so the index stays within both the
                // answers and the gems.
                var ai = UnityEngine.Random.Range(0, Mathf.Min(nfish, game.Gems.Count));
                var gem = SquareOf(game.Gems[ai] % 9, game.Gems[ai] / 9);
                Burst(Bits.Sparkles, new Vector2(
                    gem.x + gem.width * UnityEngine.Random.Range(0.25f, 0.75f),
                    gem.y + gem.height * UnityEngine.Random.Range(0.2f, 0.6f)),
                    1, cell * 0.18f, Color.white, 0.2f);
            }
            // Particles are drawn last so they sit over the maze and the figures.
            DrawBits();
        }
        /// <summary>Travel from one square to the next, eased.</summary>
        private static Vector2 CaveAlong(Vector2 from, Vector2 to, float t)
            => t >= 1f || t < 0f ? to : Vector2.Lerp(from, to, Ease(t));

        /// <summary>
        /// Gem sprite and fallback dot colour cycle by index modulo their tables; the letter is
        /// drawn over the gem, raised by 6% of its height.
        /// </summary>
        private void CaveGemArt(Rect at, int index, int fontSize)
        {
            var gem = MiniArt.Get(CaveArt, CaveGems[index % CaveGems.Length]);
            if (gem != null) ArtSprite(at, gem, Color.white);
            else Dot(at, CaveGem[index % CaveGem.Length]);
            OutlinedLabel(new Rect(at.x, at.y - at.height * 0.06f, at.width, at.height),
                CaveLetter[index % CaveLetter.Length], fontSize, Color.white);
        }

        /// <summary>The challenge's stage or score, on a banner over the game.</summary>
        private void DrawChallenge(Rect card, ActivityController activity)
        {
            // Without a challenge run, no banner is drawn.
            if (activity.Challenge is not { } run) return;
            var finished = activity.Current == ActivityController.Screen.Result;
            // During play the banner shows the stage number. On the result screen it shows the
            // running score while the run continues, then the won or lost summary once it is done.
            var text = !finished ? _text.Format("challenge.tag", run.StageNumber.ToString(), run.StageCount.ToString())
                : !run.Done ? _text.Format("challenge.score", run.Correct.ToString(), run.Answered.ToString())
                : run.Won ? _text.Format("challenge.won", run.Correct.ToString(), run.Total.ToString())
                : _text.Format("challenge.lost", run.Correct.ToString(), run.Total.ToString(), run.Needed.ToString());
            // Coins ride on the end of the result banner, not a card of their own.
            if (finished && run.CoinsWon > 0) text += "   " + _text.Format("challenge.prize", run.CoinsWon.ToString());
            // Finished banners are centred 40 px into the card. Otherwise the banner straddles the
            // top edge to the left of the option chip when the title leaves room, else it is
            // centred on the card's bottom edge.
            var style = TagStyle(ChallengeColor);
            // Width is the text plus 56 px, capped at 92% of the card when finished or when the
            // title passes the centre, and at 60% otherwise.
            var width = Mathf.Min(style.CalcSize(new GUIContent(text)).x + 56f,
                card.width * (finished || _titleEnd > card.center.x ? 0.92f : 0.6f));
            // Over the centre when the title reaches into the top corner.
            var where = finished ? new Rect(card.center.x - width / 2f, card.y + 40f, width, 56f)
                      : _titleEnd <= card.xMax - OptionChipSize - width - 8f
                          ? new Rect(card.xMax - OptionChipSize - width, card.y - 28f, width, 56f)
                          : new Rect(card.center.x - width / 2f, card.yMax - 28f, width, 56f);
            Panel(where, ChallengeColor, true);
            UiText.Label(where, text, style);
        }

        /// <summary>True when the picture set has given this card a room to stand in.</summary>
        private bool ChoiceBackdrop(Rect body, ChoiceGame game, bool painted)
        {
            // Both flags are cleared first, so a card that isn't dressed never inherits the
            // previous card's dressing.
            _choiceDressed = false;
            _lightsDressed = false;
            if (painted) return false;
            var format = game.QuestionFormat;
            // The lights game has a backdrop of its own.
            if (game.Question is { } question && game.Reacts && question.LightSeconds > 0
                && question.OptionPictures is null && question.OptionCount == 1)
            {
                // The lights room is for a reacting question with a light timer, one option and no
                // option pictures; without its light box art, nothing is dressed.
                if (MiniArt.Get(LightsArt, "light_box") == null) return false;
                _lightsDressed = MiniBackdrop(body, LightsArt, "background");
                return _lightsDressed;
            }
            // Only these four formats get the painted room.
            if (format is not (ChoiceGame.Format.Belt or ChoiceGame.Format.Bins
                or ChoiceGame.Format.Gates or ChoiceGame.Format.Card)) return false;
            if (MiniArt.Get(ChoiceArt, "card") == null) return false;
            // The Card format stands on "background"; the others on "room".
            _choiceDressed = MiniBackdrop(body, ChoiceArt,
                format == ChoiceGame.Format.Card ? "background" : "room");
            // Sounds play only when the room was actually painted.
            if (_choiceDressed) ChoiceSounds(game, format);
            return _choiceDressed;
        }

        /// <summary>A little clack when the belt reaches the pointer and when one is struck.</summary>
        private void ChoiceSounds(ChoiceGame game, ChoiceGame.Format format)
        {
            if (Event.current.type != EventType.Repaint) return; // Once per frame, on the repaint.
            var now = Time.unscaledTime;
            // A choice counts as struck on Right or Done.
            var struck = game.Current is ChoiceGame.Step.Right or ChoiceGame.Step.Done;
            if (game.Current != _choiceStep)
            {
                // Each format's sound plays once, on the change into a struck step.
                _choiceStep = game.Current;
                _choiceStepAt = now;
                if (struck && format == ChoiceGame.Format.Belt) ArtSound.Play("fx.thunk", 0.6f);
                if (struck && format == ChoiceGame.Format.Bins) ArtSound.Play("fx.plop", 0.8f);
                if (struck && format == ChoiceGame.Format.Gates) ArtSound.Play("fx.tock", 0.6f);
            }
            if (format == ChoiceGame.Format.Belt && game.Current == ChoiceGame.Step.Right)
            {
                // Each time the belt position crosses a whole number while the answer is right, a
                // soft high tock plays. −1 means no previous position, so the first frame stays
                // silent; any other step resets it.
                var window = Mathf.RoundToInt((float)game.BeltPosition);
                if (_choiceWindow >= 0 && window != _choiceWindow) ArtSound.Play("fx.tock", 0.25f, 1.3f);
                _choiceWindow = window;
                return;
            }
            _choiceWindow = -1;
        }

        /// <summary>The question's text on the painted card, or on the wooden sign in the lights room.</summary>
        /// <returns>False when nothing was painted, so the plain box is used instead.</returns>
        private bool ChoiceCard(Rect prompt, string text)
        {
            // The lights sign takes precedence over the card, which relies on ChoiceBackdrop
            // having set the flag this pass.
            if (_lightsDressed)
            {
                WoodSign(prompt, text, Big(30, TouchTextBoost));
                return true;
            }
            var card = MiniArt.Get(ChoiceArt, "card");
            if (card == null) return false;
            // Border scale follows the prompt's height relative to LineHeight, clamped to
            // 0.30–0.55.
            CardPicture(prompt, card, Mathf.Clamp(prompt.height / LineHeight, 0.30f, 0.55f));
            // The style is created once, but its font and colour are set on every call because
            // Big's result can change.
            _choiceCardText ??= new GUIStyle(_resultTitle)
            { alignment = TextAnchor.MiddleCenter, wordWrap = true };
            _choiceCardText.fontSize = Big(30, TouchTextBoost);
            _choiceCardText.normal.textColor = SignInk;
            UiText.Label(prompt, text, FitStyle(_choiceCardText, text, prompt));
            return true;
        }

        /// <summary>The card art sliced around the prompt, its borders scaled by <paramref name="k"/>.</summary>
        private static void CardPicture(Rect inside, Texture2D card, float k)
        {
            // 46 px of source art, used for the slice borders.
            const float SlotHeight = 1021f - 975f;
            var source = new Rect(0f, 0f, card.width, card.height);
            // The frame extends 36k + 4 px to each side and 31k + 4 px above and below; for
            // example, k = 0.5 gives 22 px and 19.5 px.
            var bounds = new Rect(inside.x - 36f * k - 4f, inside.y - 31f * k - 4f,
                inside.width + 2 * 36 * k + 8f, inside.height + 2 * 31 * k + 8f);
            // Passes the slot height and 42 as the slice borders, with k scaling them.
            ArtSliceSource(bounds, card, source, SlotHeight, 42f, SlotHeight, 42f, k);
        }

        /// <summary>The painted belt: fixed end caps and a middle strip that scrolls with the travel.</summary>
        private void DrawBeltBody(Rect belt, float travel)
        {
            // Painted only when ChoiceBackdrop dressed the room this pass.
            Texture2D barrel = _choiceDressed ? MiniArt.Get(ChoiceArt, "belt") : null;
            if (barrel == null)
            {
                DrawBeltBodyPlain(belt, travel);
                return;
            }
            var wheel = new Rect(belt.x - 8f, belt.y + 30f, belt.width + 16f, 80f);
            // span converts texture pixels to the 80 px-tall wheel.
            float span = wheel.height / barrel.height;
            // Each end cap is 135 source pixels wide.
            float reach = 135f * span;
            var hole = new Rect(wheel.x + reach, wheel.y, wheel.width - 2 * reach, wheel.height);
            if (hole.width > 0)
            {
                // Clipped to the hole, so the scrolling strips never paint over the end caps.
                GUI.BeginGroup(hole);
                float tile = 120f * span;
                // Starts at −(travel mod tile) so the strip appears to scroll. For example, with
                // tile 40 and travel 100 it starts at −20, and tiles repeat until they cover the
                // hole.
                float at = -Mathf.Repeat(travel, tile);
                while (at < hole.width)
                {
                    // Uses the middle source strip, x 135 to 255.
                    ArtSliceSource(new Rect(at, 0f, tile, wheel.height), barrel,
                        new Rect(135f, 0f, 120f, barrel.height), 0f, 0f, 0f, 0f, 1f);
                    at += tile;
                }
                GUI.EndGroup();
            }
            // The caps are drawn after the strip, at each end of the wheel.
            ArtSliceSource(new Rect(wheel.x, wheel.y, reach, wheel.height), barrel,
                new Rect(0f, 0f, 135f, barrel.height), 0f, 0f, 0f, 0f, 1f);
            ArtSliceSource(new Rect(wheel.xMax - reach, wheel.y, reach, wheel.height), barrel,
                new Rect(barrel.width - 135f, 0f, 135f, barrel.height), 0f, 0f, 0f, 0f, 1f);
        }
    }
}
