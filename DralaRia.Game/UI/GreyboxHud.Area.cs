/*
 * Draws the art version of the area-painting mini-game, the shared particle and sprite-animation
 * helpers, and the backpack overlay and menu. DrawArea reads the AreaGame state on every IMGUI
 * event and keeps the last step, corner and size it saw in fields. Comparing against those fields
 * is what starts sounds and animations once per change. Particles made by Burst live in _bits and
 * are only moved and drawn by DrawBits during Repaint events. Cell and button taps are registered
 * as numbered TapAction options. The backpack overlay re-reads its name lists at most four times a
 * second and shows itself for a while whenever their contents change.
 */
using System;
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Dialogue.Runtime;
using DralaRia.Game.Controls;
using DralaRia.Missions.Runtime;
using DralaRia.Missions.Definitions;
using DralaRia.Persistence;
using DralaRia.MiniGames.Area;
using DralaRia.MiniGames.Code;
using DralaRia.Progression;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        private void DrawArea(Rect body, AreaGame game, ActivityController activity)
        {
            // The art path needs both cell textures and a backdrop that was actually drawn; if any
            // of the three fails, the whole board is drawn by DrawAreaPlain instead.
            if (MiniArt.Get(AreaArt, "cell") == null || MiniArt.Get(AreaArt, "cell_stain") == null
                || !MiniBackdrop(body, AreaArt, "background"))
            {
                DrawAreaPlain(body, game, activity);
                return;
            }

            // Status and progress are drawn in every step, including Waiting and Done, before the
            // early return below.
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            // Everything after this dereferences the task, so nothing more is drawn while waiting,
            // after finishing, or when no task is set.
            if (game.Current == AreaGame.Step.Waiting || game.Current == AreaGame.Step.Done || game.Task == null)
            {
                return;
            }
            // Unscaled time keeps the pulses, bounces and ripples moving even when Time.timeScale
            // is changed.
            float now = Time.unscaledTime;
            // A new step records its start time in _areaStepAt, which ages the star burst and keys
            // the one-shot splash below; entering Right or Painting also plays the splash sound.
            if (game.Current != _areaStep)
            {
                _areaStep = game.Current;
                _areaStepAt = now;
                if (game.Current == AreaGame.Step.Right || game.Current == AreaGame.Step.Painting)
                {
                    ArtSound.Play("fx.splash", 0.6f, 1.0f, 0.06f);
                }
            }
            // Corner and size changes are only picked up on Repaint, the same pass that draws the
            // board, so their timestamps match the frame that shows them.
            if (Event.current.type == EventType.Repaint)
            {
                // Placing a corner stamps _areaCornerAt, which starts the flag drop, and plays the
                // stamp sound; removing it plays a swish instead.
                if (game.HasCorner != _areaCornerSeen)
                {
                    _areaCornerSeen = game.HasCorner;
                    if (game.HasCorner)
                    {
                        _areaCornerAt = now;
                        ArtSound.Play("fx.stamp", 0.6f, 1.0f, 0.06f);
                    }
                    else
                    {
                        ArtSound.Play("fx.swish", 0.4f, RightPopTime, 0.06f);
                    }
                }

                // Width and height are packed into one number so a single comparison notices any
                // resize, e.g. 3 wide by 4 high gives 304; 0 stands for no corner.
                int size = game.HasCorner ? game.PaintWidth * 100 + game.PaintHeight : 0;
                if (size != _areaSizeSeen)
                {
                    // The swish only plays when an existing rectangle is resized, not when the
                    // first corner appears (the previous value was 0). _areaSizeAt restarts the
                    // cell ripple either way.
                    if (game.HasCorner && _areaSizeSeen != 0)
                    {
                        ArtSound.Play("fx.swish", 0.35f, 1.3f, 0.06f);
                    }
                    _areaSizeSeen = size;
                    _areaSizeAt = now;
                }
            }
            bool painting = game.Current == AreaGame.Step.Painting;
            bool checking = game.Current == AreaGame.Step.Right;
            AreaTask task = game.Task;

            float topY = body.y + 70f;
            // A nonzero area with a nonzero perimeter asks for both, a nonzero area alone asks for
            // squares, and a zero area asks only for the perimeter.
            string ask = task.Area != 0
                ? task.Perimeter != 0
                    ? _text.Format("area.ask.both", task.Area.ToString(), task.Perimeter.ToString())
                    : _text.Format("area.ask.squares", task.Area.ToString())
                : _text.Format("area.ask.round", task.Perimeter.ToString());
            // The sign is at most 1100 wide, keeps 30 on each side, and is taller when _upright is
            // set.
            float signWide = Mathf.Min(1100f, body.width - 60f);
            Rect sign = new Rect(body.center.x - signWide / 2f, topY, signWide, _upright ? 120f : 80f);
            WoodSign(sign, ask, 32);
            topY = sign.yMax + 8f;
            // The timer bar only appears with a positive limit, which also keeps the division
            // below from dividing by zero. For example, 15 of 60 seconds left gives 0.25, which is
            // under 0.3, so the bar turns Wrong. While any time remains the bar is at least 12
            // wide.
            if (game.TimeLimit > 0d)
            {
                float left = (float)(game.TimeLeft / game.TimeLimit);
                Rect bar = new Rect(sign.x + 60f, topY, sign.width - 120f, 12f);
                Panel(new Rect(bar.x - 3f, bar.y - 3f, bar.width + 6f, bar.height + 6f), new Color(BubbleRise, MergeSlideTime, 0.08f, 0.6f));
                if (left > 0f)
                {
                    Panel(new Rect(bar.x, bar.y, Mathf.Max(12f, bar.width * left), bar.height), left < 0.3f ? Wrong : Sun);
                }
                topY += 20f;
            }

            // Stained means a corner is placed but painting is refused; otherwise the prompt
            // depends on touch input and on whether a corner exists yet, and keyboard prompts get
            // the use key inserted by WithUseKey.
            bool stained = painting && game.HasCorner && !game.CanPaint;
            string status = stained ? _text.Get("area.stain")
                : TouchControls.Live ? _text.Get(game.HasCorner ? "area.go.touch.paint" : "area.go.touch")
                : WithUseKey(_text.Get(game.HasCorner ? "area.go.paint" : "area.go"));
            Rect statusAt = new Rect(body.x + 30f, topY, body.width - 60f, _upright ? 56f : 32f);
            // The label is only drawn while painting, but topY still advances below so the board
            // sits at the same place in every step.
            if (painting)
            {
                OutlinedLabel(statusAt, status, 24, stained ? new Color(1f, LinkBurstLife, 0.76f) : Color.white);
            }
            topY = statusAt.yMax + 8f;

            // Room is kept under the board for the two touch buttons; without touch input the
            // stage runs down to the body bottom, and it is never shorter than BottomLeftBlock.
            float buttonReserve = TouchControls.Live ? (_upright ? 104f : 80f) : 0f;
            Rect stage = new Rect(body.x + 30f, topY + 8f, body.width - 60f, Mathf.Max(BottomLeftBlock, body.yMax - topY - buttonReserve - 30f));
            // Cells are square and sized to fit both ways. For example, a 900 by 600 stage with 6
            // columns and 4 rows gives min(150, 150) = 150. The board is centred horizontally and
            // aligned to the stage top.
            float cell = Mathf.Min(stage.width / task.Columns, stage.height / task.Rows);
            Rect board = new Rect(stage.center.x - cell * task.Columns / 2f, stage.y, cell * task.Columns, cell * task.Rows);
            // Outside painting, an extra outer frame shows the result: Done on the Right step,
            // Wrong on any other step.
            if (!painting)
            {
                Panel(new Rect(board.x - 15f, board.y - 15f, board.width + 30f, board.height + 30f), checking ? Done : Wrong, true);
            }
            Panel(new Rect(board.x - 10f, board.y - 10f, board.width + 20f, board.height + 20f), SignWood, true);
            Panel(new Rect(board.x - 4f, board.y - 4f, board.width + 8f, board.height + 8f), new Color(0.35f, 0.22f, MergeSlideTime), false);
            Texture2D spotless = MiniArt.Get(AreaArt, "cell");
            Texture2D stainedCell = MiniArt.Get(AreaArt, "cell_stain");
            bool cornered = game.HasCorner;
            float pulse = 0.85f + 0.15f * Mathf.Sin(now * 5f);
            // Cells inside the painted rectangle get a result tint when not painting, a pink tint
            // when stained, or a blue tint whose pulse swings between 0.7 and 1.0 while painting.
            Color shade = !painting ? checking ? new Color(CardPopSeconds, 0.95f, CardPopSeconds) : new Color(1f, 0.5f, 0.48f)
                : stained ? new Color(1f, 0.7f, 0.7f) : new Color(0.5f * pulse, 0.75f * pulse, 1f);
            // Cells run row by row, e.g. with 5 columns i = 7 is x 2, y 1. Their tap option is i +
            // 1, so cell options start at 1, apart from the 90 and 91 used by the touch buttons.
            for (int i = 0; i < task.Columns * task.Rows; i++)
            {
                int x = i % task.Columns;
                int y = i / task.Columns;
                Rect bit = new Rect(board.x + x * cell + 1f, board.y + y * cell + 1f, cell - 2f, cell - 2f);
                // The painted rectangle starts at LeftSide, TopSide and spans PaintWidth by
                // PaintHeight cells.
                bool inside = cornered && x >= game.LeftSide && x < game.LeftSide + game.PaintWidth
                    && y >= game.TopSide && y < game.TopSide + game.PaintHeight;
                if (inside && painting)
                {
                    // Each step of grid distance from the corner delays the cell's wobble by 0.03
                    // s, so after a resize the scale ripple spreads outward from the corner. The
                    // call passes frequency 6 and damping 9.
                    int ring = Mathf.Abs(x - game.CornerX) + Mathf.Abs(y - game.CornerY);
                    float burst = 1f + MergeSlideTime * Wobble(now - _areaSizeAt - ring * 0.03f, 6f, 9f);
                    bit = new Rect(bit.center.x - bit.width * burst / 2f, bit.center.y - bit.height * burst / 2f, bit.width * burst, bit.height * burst);
                }
                ArtSprite(bit, task.Stained(x, y) ? stainedCell : spotless, inside ? shade : Color.white);
                if (painting)
                {
                    Tap(bit, new TapAction { Option = i + 1 });
                }
            }
            if (game.Current == AreaGame.Step.Painting)
            {
                // While painting, the target rectangle from the task is outlined with four bars at
                // least 6 thick.
                Rect outline = new Rect(board.x + task.X * cell, board.y + task.Y * cell, task.Width * cell, task.Height * cell);
                float edge = Mathf.Max(6f, cell * MergeSlideTime);
                Bar(new Rect(outline.x, outline.y, outline.width, edge), Done);
                Bar(new Rect(outline.x, outline.yMax - edge, outline.width, edge), Done);
                Bar(new Rect(outline.x, outline.y, edge, outline.height), Done);
                Bar(new Rect(outline.xMax - edge, outline.y, edge, outline.height), Done);
            }
            if (checking)
            {
                StarBurst(board.center, board.width * 0.45f, now - _areaStepAt, TouchTextBoost, Sun);
            }
            // Keying Once on the step start time makes the splash fire a single time per result
            // step; drops take the result colour, and confetti only comes on Right.
            if (!painting && game.HasCorner && Once("area.splash", _areaStepAt))
            {
                Rect spot = new Rect(board.x + game.LeftSide * cell, board.y + game.TopSide * cell, game.PaintWidth * cell, game.PaintHeight * cell);
                Burst(Bits.Drops, spot.center, 18, cell * BubbleRise, checking ? new Color(0.4f, 0.7f, 1f) : new Color(1f, 0.5f, 0.48f));
                if (checking)
                {
                    Burst(Bits.Confetti, new Vector2(board.center.x, board.y), 24, 12f, Sun, 1.1f);
                }
            }
            // Particles are drawn after the cells and before the flag and cursor, so they appear
            // over the board but under those.
            DrawBits();
            if (painting && game.HasCorner)
            {
                Texture2D flag = MiniArt.Get(AreaArt, "corner_flag");
                // The flag pole stands at the centre of the corner cell. It starts one cell above,
                // bounces down over 0.4 s from _areaCornerAt and then sways up to 4 degrees each
                // way.
                Vector2 pole = new Vector2(board.x + (game.CornerX + 0.5f) * cell, board.y + (game.CornerY + 0.5f) * cell);
                float flagHeight = cell * RightPopTime;
                float flagWidth = flagHeight * 133f / BottomLeftBlock;
                float fall = (1f - EaseOutBounce((now - _areaCornerAt) / 0.4f)) * cell;
                Vector2 top = new Vector2(pole.x, pole.y - fall);
                ArtSpriteTurned(new Rect(top.x - flagWidth * 0.1f, top.y - flagHeight * 0.95f, flagWidth, flagHeight), flag, top, Mathf.Sin(now * 3f) * 4f);
            }

            // Result steps end here, with no cursor, brush or buttons.
            if (!painting)
            {
                return;
            }

            // Without touch input, a white frame marks the cursor cell and a brush sprite bobs
            // over it, its width taken from the texture's aspect ratio.
            if (!TouchControls.Live)
            {
                Rect spot = new Rect(board.x + game.CursorX * cell, board.y + game.CursorY * cell, cell, cell);
                float edge = Mathf.Max(4f, cell * 0.08f);
                Bar(new Rect(spot.x, spot.y, spot.width, edge), Color.white);
                Bar(new Rect(spot.x, spot.yMax - edge, spot.width, edge), Color.white);
                Bar(new Rect(spot.x, spot.y, edge, spot.height), Color.white);
                Bar(new Rect(spot.xMax - edge, spot.y, edge, spot.height), Color.white);
                Texture2D brush = MiniArt.Get(AreaArt, "brush");
                if (brush != null)
                {
                    float size = cell * 1.1f;
                    float brushWide = size * brush.width / brush.height;
                    float jiggle = Mathf.Sin(now * 4f) * cell * 0.04f;
                    ArtSprite(new Rect(spot.center.x - brushWide * 0.08f, spot.center.y - size * 0.92f + jiggle, brushWide, size), brush);
                }
                return;
            }

            // With touch input there are two half-width buttons under the board. Slot 0 erases
            // (option 90) and is usable once a corner exists. Slot 1 paints (option 91) and is
            // usable when CanPaint is set. Unusable buttons are dimmed and get no tap target.
            Rect row = new Rect(body.x + 30f, board.yMax + 20f, body.width - 60f, buttonReserve - 10f);
            for (int slot = 0; slot < 2; slot++)
            {
                bool paint = slot == 1;
                Rect at = new Rect(row.x + slot * (row.width / 2f) + 6f, row.y, row.width / 2f - 12f, row.height);
                bool useful = paint ? game.CanPaint : game.HasCorner;
                Panel(at, useful ? paint ? new Color(BubbleRise, CardPopSeconds, 0.3f, 0.95f) : new Color(CardPopSeconds, 0.3f, BubbleRise, 0.95f) : new Color(0.15f, 0.1f, BubbleRise, 0.75f), true);
                Texture2D icon = MiniArt.Get(AreaArt, paint ? "button_paint" : "button_cross");
                float size = at.height * (useful && paint ? 1.02f + Mathf.Sin(now * 4f) * 0.04f : 1f);
                ArtSprite(new Rect(at.x + 4f, at.center.y - size / 2f, size, size), icon, useful ? Color.white : new Color(1f, 1f, 1f, 0.45f));
                OutlinedLabel(new Rect(at.x + size + 10f, at.y, at.width - size - 16f, at.height), _text.Get(paint ? "area.paint" : "code.erase"), 34, useful ? Color.white : new Color(0.85f, 0.85f, 0.85f));
                if (useful)
                {
                    Tap(at, new TapAction { Option = paint ? 91 : 90 });
                }
            }
        }
        /// <summary>
        /// Maps 0..1 to a bounce that lands at 1, using four parabolic pieces with shrinking
        /// rebounds. Input is clamped first, so the result is 0 at or before 0 and exactly 1 from 1
        /// on. At t = 1 the last piece gives 7.5625 × (0.125/2.75)² + 0.984375 = 1.
        /// </summary>
        private static float EaseOutBounce(float t)
        {
            t = Mathf.Clamp01(t);
            if (t < 1f / 2.75f)
            {
                return 7.5625f * t * t;
            }
            if (t < 2f / 2.75f)
            {
                t -= 1.5f / 2.75f;
                return 7.5625f * t * t + 0.75f;
            }
            if (t < 2.5f / 2.75f)
            {
                t -= 2.25f / 2.75f;
                return 7.5625f * t * t + 0.9375f;
            }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
        /// <summary>
        /// Gives a damped cosine that is 1 at age 0, 0 before it, and has a period of 3 / frequency
        /// seconds. With frequency 6 and damping 9, one period is 0.5 s and the amplitude by then
        /// is about e^-4.5, roughly 0.011.
        /// </summary>
        private static float Wobble(float age, float frequency = 9f, float damping = 6f)
        {
            return age < 0f ? 0f : Mathf.Cos(age * frequency * 2f * Mathf.PI / 3f) * Mathf.Exp(-age * damping);
        }
        /// <summary>
        /// Gives a sine jitter whose strength falls linearly to 0 at duration; it is 0 before it
        /// starts and after it ends.
        /// </summary>
        private static float Shake(float age, float strength, float duration = ShakeTime)
        {
            return age < 0f || age > duration ? 0f : Mathf.Sin(age * 70f) * strength * (1f - age / duration);
        }
        /// <summary>
        /// Scales the rectangle about the pivot by moving its corner's offset from the pivot, so a
        /// pivot on the bottom edge keeps that edge in place. A missing picture draws nothing, and
        /// angles under 0.01 degrees skip the rotated draw.
        /// </summary>
        private void ArtSquash(Rect at, Texture2D picture, Vector2 pivot, float sx, float sy, float degrees, Color tint)
        {
            if (picture == null)
            {
                return;
            }
            Rect burst = new Rect(pivot.x + (at.x - pivot.x) * sx, pivot.y + (at.y - pivot.y) * sy, at.width * sx, at.height * sy);
            if (Mathf.Abs(degrees) < 0.01f)
            {
                ArtSprite(burst, picture, tint);
            }
            else
            {
                ArtSpriteTurned(burst, picture, pivot, degrees, tint);
            }
        }
        /// <summary>
        /// Squeezes width by the same factor that height grows, keeping the area. For example,
        /// stretch 0.25 gives 0.8 wide by 1.25 high; a negative stretch flattens instead.
        /// </summary>
        private void ArtStretch(Rect at, Texture2D picture, Vector2 pivot, float stretch, float degrees, Color tint)
        {
            ArtSquash(at, picture, pivot, 1f / (1f + stretch), 1f + stretch, degrees, tint);
        }
        /// <summary>
        /// Picks a frame from age times fps; looping wraps around and non-looping holds the last
        /// frame. For example, 5 frames at 10 fps and age 0.73 give index 7, which loops to 2 or
        /// holds at 4. Returns null when the animation has no frames.
        /// </summary>
        private Texture2D ArtFrame(string set, string name, float age, float fps, bool loop)
        {
            int count = ArtFrameCount(set, name);
            if (count == 0)
            {
                return null;
            }
            int index = Mathf.FloorToInt(Mathf.Max(0f, age) * fps);
            index = loop ? index % count : Mathf.Min(index, count - 1);
            return MiniArt.Get(set, "anim/" + name + "_" + index);
        }
        /// <summary>
        /// True only during the first pass through the frames, e.g. 5 frames at 10 fps play for
        /// ages 0 up to just under 0.5.
        /// </summary>
        private bool ArtFramePlaying(string set, string name, float age, float fps)
        {
            return age >= 0f && age * fps < ArtFrameCount(set, name);
        }
        /// <summary>
        /// Counts frames named _0, _1 and so on until the first gap, stopping at 32. The result,
        /// zero included, is cached per set and name, so a missing animation is not probed again.
        /// </summary>
        private int ArtFrameCount(string set, string name)
        {
            string key = set + "/" + name;
            int count;
            if (_artFrames.TryGetValue(key, out count))
            {
                return count;
            }
            count = 0;
            while (count < 32 && MiniArt.Get(set, "anim/" + name + "_" + count) != null)
            {
                count++;
            }
            _artFrames[key] = count;
            return count;
        }
        private void Burst(Bits kind, Vector2 at, int count, float size, Color colour, float speed = 1f)
        {
            // Only Repaint adds particles, so the Layout and input passes of the same frame do not
            // add a second copy of the burst.
            if (Event.current.type != EventType.Repaint)
            {
                return;
            }
            float now = Time.unscaledTime;
            for (int i = 0; i < count; i++)
            {
                // In GUI space y grows downward, so Dust (200–340°) and Drops (220–320°) head
                // mostly upward; other kinds scatter in all directions.
                float direction = kind == Bits.Dust ? UnityEngine.Random.Range(200f, 340f) : kind == Bits.Drops ? UnityEngine.Random.Range(220f, 320f) : UnityEngine.Random.Range(0f, 360f);
                float force = (kind == Bits.Smoke ? 30f : kind == Bits.Dust ? 60f : 200f) * speed * UnityEngine.Random.Range(0.5f, TouchTextBoost);
                Vector2 heading = new Vector2(Mathf.Cos(direction * Mathf.Deg2Rad), Mathf.Sin(direction * Mathf.Deg2Rad));
                // Each bit starts 0.3 × size out along its heading and gets a random size, spin
                // and lightened colour.
                _bits.Add(new Bit
                {
                    At = at + heading * size * 0.3f,
                    Speed = heading * force,
                    Born = now,
                    Life = kind == Bits.Smoke ? RightPopTime : kind == Bits.Confetti ? SplitTextBoost : kind != Bits.Sparkles ? 0.7f : 0.5f,
                    Size = size * UnityEngine.Random.Range(0.6f, 1.1f),
                    Spin = UnityEngine.Random.Range(-360f, 360f),
                    Colour = Color.Lerp(colour, Color.white, UnityEngine.Random.Range(0f, 0.3f)),
                    Kind = kind
                });
            }
            // The list holds at most 400 bits; the oldest, at the front, are dropped first.
            if (_bits.Count > 400)
            {
                _bits.RemoveRange(0, _bits.Count - 400);
            }
        }
        private void DrawBits()
        {
            if (_bits.Count == 0 || Event.current.type != EventType.Repaint)
            {
                return;
            }
            float now = Time.unscaledTime;
            // The step is capped at 0.05 s so a long pause between frames does not fling bits far
            // across the screen.
            float step = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
            // Walking backward lets expired bits be removed without skipping the next one.
            for (int i = _bits.Count - 1; i >= 0; i--)
            {
                Bit bit = _bits[i];
                float age = now - bit.Born;
                if (age > bit.Life)
                {
                    _bits.RemoveAt(i);
                    continue;
                }
                // Drops and crumbs fall fast, smoke drifts upward, sparkles and dust keep no
                // gravity, and horizontal speed is damped every step.
                float gravity = bit.Kind == Bits.Drops || bit.Kind == Bits.Crumbs ? 700f : bit.Kind == Bits.Confetti ? BottomLeftBlock : bit.Kind == Bits.Smoke ? -40f : 0f;
                bit.Speed = new Vector2(bit.Speed.x * (1f - step * (bit.Kind == Bits.Confetti ? 1.5f : 2.5f)), bit.Speed.y + gravity * step);
                bit.At += bit.Speed * step;
                _bits[i] = bit;
                float lived = age / bit.Life;
                // Alpha falls off with the square of life used, e.g. halfway through a bit is
                // still at 0.75.
                float fade = 1f - lived * lived;
                // Sparkles and smoke grow as they age, while all other kinds shrink to 60% of
                // their size by the end of their life.
                float size = bit.Kind == Bits.Sparkles || bit.Kind == Bits.Smoke ? bit.Size * (0.6f + lived) : bit.Size * (1f - 0.4f * lived);
                Color at = new Color(bit.Colour.r, bit.Colour.g, bit.Colour.b, bit.Colour.a * fade);
                Rect spot = new Rect(bit.At.x - size / 2f, bit.At.y - size / 2f, size, size);
                if (bit.Kind == Bits.Sparkles)
                {
                    float line = size * (LinkBurstLife + 0.4f * Mathf.Sin(age * 20f));
                    Bar(new Rect(bit.At.x - line / 2f, bit.At.y - size * 0.1f, line, size * BubbleRise), at);
                    Bar(new Rect(bit.At.x - size * 0.1f, bit.At.y - line / 2f, size * BubbleRise, line), at);
                }
                else if (bit.Kind == Bits.Confetti)
                {
                    float flutter = size * Mathf.Abs(Mathf.Cos((age * bit.Spin + bit.Spin) * Mathf.Deg2Rad));
                    Bar(new Rect(bit.At.x - flutter / 2f, bit.At.y - size * 0.3f, Mathf.Max(1.5f, flutter), size * 0.6f), at);
                }
                else
                {
                    Dot(spot, at);
                }
            }
        }
        /// <summary>
        /// Returns true the first time a Repaint sees a new stamp for the key, and false for the
        /// same stamp afterwards. Other event types always get false, so the Layout pass cannot use
        /// up the one shot.
        /// </summary>
        private bool Once(string key, float stamp)
        {
            if (Event.current.type != EventType.Repaint)
            {
                return false;
            }
            float done;
            if (_once.TryGetValue(key, out done) && Mathf.Approximately(done, stamp))
            {
                return false;
            }
            _once[key] = stamp;
            return true;
        }
        private void ClearBits()
        {
            _bits.Clear();
        }
        /// <summary>
        /// Draws the corner backpack panel listing tools, gifts and fish by localised name.
        /// </summary>
        private void DrawBackpack(float width, float height)
        {
            Backpack backpack = _player != null ? _player.Backpack : null;
            if (backpack == null)
            {
                return;
            }
            // The lists are rebuilt at most every 0.25 s of unscaled time, and only during
            // Repaint.
            if (Event.current.type == EventType.Repaint && Time.unscaledTime >= _backpackReadAt)
            {
                _backpackReadAt = Time.unscaledTime + 0.25f;
                RefreshBackpack(backpack);
            }
            // The open help menu on non-touch input keeps the panel visible. Otherwise it only
            // shows until _backpackShowUntil, which is measured in scaled Time.time.
            bool menuOpen = _showHelp && _helpAsked && !TouchControls.Live;
            if (!menuOpen && Time.time > _backpackShowUntil)
            {
                return;
            }
            // While a toast or the unasked help is on screen the panel stays hidden and its
            // deadline keeps moving forward, so it gets its full showing time once they are gone.
            if (!menuOpen && (ToastShowing || _showHelp && !_helpAsked && !TouchControls.Live))
            {
                _backpackShowUntil = Time.time + BackpackShowSeconds;
                return;
            }
            List<ValueTuple<string, bool>> lines = new List<ValueTuple<string, bool>>();
            if (_backpackTools.Count > 0)
            {
                lines.Add(new ValueTuple<string, bool>(_text.Get("hud.backpack.tools"), true));
                AddRows(lines, _backpackTools);
            }
            if (_backpackGifts.Count > 0)
            {
                lines.Add(new ValueTuple<string, bool>(_text.Get("hud.backpack.gifts"), true));
                AddRows(lines, _backpackGifts);
            }
            if (_backpackFish.Count > 0)
            {
                lines.Add(new ValueTuple<string, bool>(_text.Get("hud.backpack.fish"), true));
                AddRows(lines, _backpackFish);
            }
            bool empty = lines.Count == 0;
            // The auto note footer is only shown when there are tools or fish.
            float footerH = _backpackTools.Count > 0 || _backpackFish.Count > 0 ? 62f : 0f;
            float wide = 420f;
            // Panel height is a 70 header, then either one row per line or 70 for the empty
            // message, plus the footer and 10. It is placed above both height − 120 and
            // _bottomLeftTop, and moves to the right edge when help is open without touch input.
            float high = 70f + (empty ? 70f : lines.Count * PictureNameHeight) + footerH + 10f;
            Rect panel = new Rect(30f, Mathf.Min(height - high - 120f, _bottomLeftTop - high - 16f), wide, high);
            if (_showHelp && !TouchControls.Live)
            {
                panel.x = width - wide - 30f;
            }
            Panel(panel, Ink, true);
            Texture2D gift = HudIcons.Get("gift");
            if (gift != null)
            {
                DrawIcon(new Rect(panel.x + CardDot - 4f, panel.y + 16f, OptionChipSize, OptionChipSize), gift);
            }
            UiText.Label(new Rect(panel.x + CardDot + 42f, panel.y + 12f, panel.width - 44f - 42f, 44f), _text.Get("hud.backpack"), _missionTitle);
            if (empty)
            {
                UiText.Label(new Rect(panel.x + CardDot, panel.y + 64f, panel.width - 44f, 66f), _text.Get("hud.backpack.empty"), _small);
                return;
            }
            for (int i = 0; i < lines.Count; i++)
            {
                float y = panel.y + 64f + i * PictureNameHeight;
                ValueTuple<string, bool> item = lines[i];
                string text = item.Item1;
                bool header = item.Item2;
                // Section headers are upper-cased and flush left, while items are indented with a
                // bullet.
                UiText.Label(new Rect(panel.x + CardDot + (header ? 0f : 18f), y, panel.width - 44f - 18f, PictureNameHeight), header ? text.ToUpperInvariant() : "• " + text, header ? _footer : _small);
            }
            if (footerH > 0f)
            {
                UiText.Label(new Rect(panel.x + CardDot, panel.y + 64f + lines.Count * PictureNameHeight + 4f, panel.width - 44f, footerH - 4f), _text.Get("hud.backpack.auto"), _footer);
            }
        }
        /// <summary>
        /// Adds at most BackpackMaxRows names and then a count of the rest, e.g. 7 names with a
        /// limit of 5 give 5 rows plus "+2".
        /// </summary>
        private void AddRows(List<ValueTuple<string, bool>> lines, List<string> names)
        {
            int shown = Mathf.Min(names.Count, BackpackMaxRows);
            for (int i = 0; i < shown; i++)
            {
                lines.Add(new ValueTuple<string, bool>(names[i], false));
            }
            if (names.Count > shown)
            {
                lines.Add(new ValueTuple<string, bool>("+" + (names.Count - shown), false));
            }
        }
        /// <summary>
        /// The joined signature lets one string comparison detect any change in the three lists.
        /// The first refresh only stores it, so loading does not pop the panel open; later changes
        /// show it for BackpackShowSeconds.
        /// </summary>
        private void RefreshBackpack(Backpack backpack)
        {
            _backpackTools.Clear();
            _backpackGifts.Clear();
            _backpackFish.Clear();
            foreach (PrizeDefinition tool in backpack.Tools())
            {
                _backpackTools.Add(NameOf(tool));
            }
            foreach (PrizeDefinition gift in backpack.Gifts())
            {
                _backpackGifts.Add(NameOf(gift));
            }
            foreach (PrizeDefinition fish in backpack.Caught())
            {
                _backpackFish.Add(NameOf(fish));
            }
            string signature = string.Join("|", _backpackTools) + "#" + string.Join("|", _backpackGifts) + "#" + string.Join("|", _backpackFish);
            if (_backpackSignature != null && signature != _backpackSignature)
            {
                _backpackShowUntil = Time.time + BackpackShowSeconds;
            }
            _backpackSignature = signature;
        }
        /// <summary>
        /// Fish get their backpack note appended after a separator when the note is not null; every
        /// other prize shows only its localised name.
        /// </summary>
        private string NameOf(PrizeDefinition prize)
        {
            string name = _text.Get(prize.NameKey);
            string note = prize.Kind == "fish" && _player != null && _player.Backpack != null ? _player.Backpack.NoteOf(prize.Id) : null;
            return note != null ? name + "  ·  " + note : name;
        }
        /// <summary>
        /// Draws the centred backpack menu, listing carried prizes with the menu's pocket selection
        /// highlighted.
        /// </summary>
        private void DrawBackpackMenu(float width, float height)
        {
            GameMenu menu = _player.Menu;
            Backpack backpack = _player.Backpack;
            _menuTools.Clear();
            if (backpack != null)
            {
                // The list is rebuilt on every call, and its count is passed to KeepPocketWithin
                // before Pocket is read for the list.
                _menuTools.AddRange(backpack.Carried());
            }
            menu.KeepPocketWithin(_menuTools.Count);
            PrizeDefinition held = _player.Tool != null ? _player.Tool.Held : null;
            float panelW = Mathf.Min(720f, width - 60f);
            float panelH = Mathf.Min(760f, height - 60f);
            Rect panel = new Rect(width / 2f - panelW / 2f, height / 2f - panelH / 2f, panelW, panelH);
            Panel(panel, Ink, true);
            Texture2D gift = HudIcons.Get("gift");
            if (gift != null)
            {
                DrawIcon(new Rect(panel.x + PictureNameHeight - 4f, panel.y + 26f, 40f, 40f), gift);
            }
            UiText.Label(new Rect(panel.x + PictureNameHeight + SlotHeight, panel.y + 20f, panel.width - 68f - SlotHeight, 50f), _text.Get("hud.menu.backpack"), _title);
            UiText.Label(new Rect(panel.x + PictureNameHeight, panel.y + 78f, panel.width - 68f, PictureNameHeight), _text.Get("hud.backpack.keep"), _small);
            float topY = panel.y + 124f;
            float listBottom = panel.yMax - 112f;
            if (_menuTools.Count == 0)
            {
                UiText.Label(new Rect(panel.x + PictureNameHeight, topY, panel.width - 68f, 70f), _text.Get("hud.backpack.empty"), _small);
            }
            else
            {
                // Rows are 50 apart, and at least one is shown. The first row tries to put the
                // selection in the middle, clamped to the list. For example, 10 tools with 6
                // visible and Pocket 8 give 8 − 3 = 5, clamped to 4, so rows 4 to 9 are drawn.
                int visible = Mathf.Max(1, Mathf.FloorToInt((listBottom - topY) / 50f));
                int first = Mathf.Clamp(menu.Pocket - visible / 2, 0, Mathf.Max(0, _menuTools.Count - visible));
                for (int i = first; i < Mathf.Min(_menuTools.Count, first + visible); i++)
                {
                    Rect row = new Rect(panel.x + PictureNameHeight - 10f, topY + (i - first) * 50f, panel.width - 68f + 20f, 42f);
                    bool selected = i == menu.Pocket;
                    if (selected)
                    {
                        Panel(row, Sun);
                    }
                    string name = NameOf(_menuTools[i]);
                    // The prize in hand is matched by Id and marked with the in-hand label.
                    if (held != null && held.Id == _menuTools[i].Id)
                    {
                        name = name + "   (" + _text.Get("hud.backpack.in_hand") + ")";
                    }
                    UiText.Label(new Rect(row.x + 20f, row.y, row.width - 40f, row.height), name, selected ? _choiceSelected : _choice);
                }
                UiText.Label(new Rect(panel.x + PictureNameHeight, listBottom + 4f, panel.width - 68f, 30f), (menu.Pocket + 1) + " / " + _menuTools.Count, _footer);
            }
            // Gifts are only counted by enumerating them, and the count line is skipped when there
            // are none.
            int giftCount = 0;
            if (backpack != null)
            {
                foreach (PrizeDefinition g in backpack.Gifts())
                {
                    giftCount++;
                }
            }
            if (giftCount > 0)
            {
                UiText.Label(new Rect(panel.x + PictureNameHeight + 120f, listBottom + 4f, panel.width - 68f - 120f, 30f), _text.Format("hud.backpack.gifts_count", giftCount), _footer);
            }
            UiText.Label(new Rect(panel.x + PictureNameHeight, panel.yMax - 70f, panel.width - 68f, 50f), FooterFor("hud.backpack.footer"), _footer);
        }
    }
}
