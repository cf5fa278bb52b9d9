/*
 * Draws the greybox HUD's tool and minigame views in IMGUI: the prompt key for the held tool, the
 * metal detector's signal panel, the lens overlay, the Bells sorting game in plain and art-pack
 * styles, and a plain Big Fish pier. Each draw method reads state from the player's held tool or
 * the minigame object passed in, and registers input by calling Tap with a TapAction whose Option
 * number names the action. Bells uses 1..count for slots, 201 for done and 203/204 for the
 * left/right arrows; Big Fish uses 1..48 for pier cells. The art Bells view carries state between
 * frames in _bellsStep, _bellsStepAt and _bellsX, and hands the whole scene to the plain view when
 * its art cannot be found.
 */
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Core;
using DralaRia.Game.Controls;
using DralaRia.Game.Player;
using DralaRia.MiniGames.BigFish;
using DralaRia.MiniGames.Bells;
using DralaRia.Missions;
using UnityEngine;

namespace DralaRia.Game.UI
{
    /// <summary>
    /// The greybox prototype's whole interface, drawn in IMGUI.
    /// </summary>
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>
        /// Picks the localisation key for the tool prompt from the tool's family and state; any
        /// family not listed falls back to the generic show prompt.
        /// </summary>
        private static string ToolPromptKey(HeldTool tool)
        {
            switch (tool.Kind)
            {
                // Both families share one look/stop pair, switched by InUse.
                case HeldTool.Family.Magnifier:
                case HeldTool.Family.Far:
                    return tool.InUse ? "prompt.tool.stop_looking" : "prompt.tool.look";
                case HeldTool.Family.Light:
                    return tool.InUse ? "prompt.tool.light_off" : "prompt.tool.light_on";
                case HeldTool.Family.Camera:
                    return "prompt.tool.photo";
                case HeldTool.Family.Detector:
                    // The detector offers digging only once CanDig is set; before that it behaves
                    // like any other shown tool.
                    return tool.CanDig ? "prompt.tool.dig" : "prompt.tool.show";
                default:
                    return "prompt.tool.show";
            }
        }

        /// <summary>
        /// Draws the detector's readout and signal bar; nothing is drawn unless the player exists
        /// and holds a detector-family tool.
        /// </summary>
        private void DrawDetector(float width, float height)
        {
            HeldTool held = _player != null ? _player.Tool : null;
            if (held == null || held.Held == null || held.Kind != HeldTool.Family.Detector)
            {
                return;
            }
            float signal = held.Signal;
            Rect panel = new(width / 2f - 280f, height - 350f, 560f, 96f);
            Panel(panel, Ink, true);
            // CanDig outranks the signal; otherwise the thresholds are strict, so a signal of
            // exactly 0.6 reads as "some" and exactly 0 as "none".
            string readout = held.CanDig ? "hud.detector.here"
                : signal > 0.6f ? "hud.detector.near"
                : signal > 0f ? "hud.detector.some" : "hud.detector.none";
            UiText.Label(new Rect(panel.x + 22f, panel.y + 8f, panel.width - 44f, 36f),
                _text.Get(readout), held.CanDig ? _choiceSelected : _small);
            Rect bar = new(panel.x + 22f, panel.y + 52f, panel.width - 44f, 26f);
            Panel(bar, new Color(1f, 1f, 1f, 0.14f), false);
            // The empty trough is drawn first, so with a signal at or below zero only the trough
            // shows, whatever CanDig says.
            if (signal <= 0f)
            {
                return;
            }
            // When digging is possible the bar is full and its brightness pulses between 0.7 and
            // 1.0; unscaled time keeps the pulse moving whatever the time scale is.
            float fill = held.CanDig ? 1f : signal;
            float pulse = held.CanDig ? 0.85f + Mathf.Sin(Time.unscaledTime * 10f) * 0.15f : 1f;
            Color tint = DetectorColour(fill);
            // The fill is never narrower than the bar is tall, so a faint signal still shows a
            // square nub: on a 516-wide bar a 0.02 signal gives 10.3, raised to 26.
            Panel(new Rect(bar.x, bar.y, Mathf.Max(bar.height, bar.width * fill), bar.height),
                new Color(tint.r * pulse, tint.g * pulse, tint.b * pulse), false);
        }

        /// <summary>
        /// Maps a 0..1 signal onto a five-stop gradient from blue through green, yellow and orange
        /// to red, blending within one of four segments.
        /// </summary>
        private static Color DetectorColour(float signal)
        {
            Color[] stops =
            {
                new(0.3f, 0.6f, 1f), new(0.35f, 0.88f, 0.45f), new(1f, 0.88f, 0.25f),
                new(1f, 0.55f, 0.15f), new(1f, 0.25f, 0.2f),
            };
            // Example: signal 0.6 gives at = 2.4, so index 2 and a 0.4 blend from yellow toward
            // orange.
            float at = Mathf.Clamp01(signal) * (stops.Length - 1);
            // The Min stops a signal of 1 (at = 4) from indexing past the array: it becomes index
            // 3 with blend 1, which is exactly the last stop.
            int index = Mathf.Min(stops.Length - 2, Mathf.FloorToInt(at));
            return Color.Lerp(stops[index], stops[index + 1], at - index);
        }

        /// <summary>
        /// Draws the tool's lens view as a centred square and frames it with the ring texture; it
        /// does nothing when there is no view.
        /// </summary>
        private void DrawLens(float width, float height)
        {
            Texture view = _player != null && _player.Tool != null ? _player.Tool.LensView : null;
            // Only the Repaint pass draws textures, so every other event type leaves early.
            if (view == null || Event.current.type != EventType.Repaint)
            {
                return;
            }
            // The lens takes 62% of the shorter screen side, and ScaleAndCrop fills that square
            // without stretching the view.
            float side = Mathf.Min(width, height) * 0.62f;
            Rect lens = new(width / 2f - side / 2f, height / 2f - side / 2f, side, side);
            GUI.DrawTexture(lens, view, ScaleMode.ScaleAndCrop, false);
            // The ring is built once at 256 pixels and cached in _lensRing for later frames.
            if (_lensRing == null)
            {
                _lensRing = LensRing(256);
            }
            GUI.DrawTexture(lens, _lensRing);
        }

        /// <summary>The lens frame: a transparent centre inside a drawn ring that fades out at its
        /// outer edge.</summary>
        private static Texture2D LensRing(int size)
        {
            // Clamp wrapping keeps the edge pixels from blending with the opposite side when the
            // texture is sampled.
            Texture2D ring = new(size, size, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
            Color32[] pixels = new Color32[size * size];
            float centre = size / 2f;
            Color rim = new(0.85f, 0.65f, 0.2f, 1f);
            Color gone = new(0.08f, 0.08f, 0.1f, 0f);
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Distance from the pixel's centre (hence the +0.5) to the texture centre,
                    // scaled so the inscribed circle's edge is 1.
                    float radial = Mathf.Sqrt((x + 0.5f - centre) * (x + 0.5f - centre)
                                              + (y + 0.5f - centre) * (y + 0.5f - centre)) / centre;
                    // Bands: inside 0.9 stays clear, 0.9 to 0.97 is solid rim, 0.97 to 1 fades to
                    // a transparent dark, and the corners beyond 1 are transparent. Example at
                    // size 256: pixel (250,128) lies at 122.5/128 ≈ 0.957, so it is rim.
                    Color pixel = radial < 0.9f ? Color.clear
                        : radial < 0.97f ? rim
                        : radial < 1f ? Color.Lerp(rim, gone, (radial - 0.97f) / 0.03f) : gone;
                    pixels[y * size + x] = pixel;
                }
            }
            ring.SetPixels32(pixels);
            // Uploads the pixels to the GPU without building mipmaps.
            ring.Apply(false);
            return ring;
        }

        /// <summary>Bells without the art: flat tints only.</summary>
        private void DrawBellsPlain(Rect body, BellsGame game, ActivityController activity)
        {
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            // Only the status and progress show when there is no round or the game is waiting or
            // finished.
            if (game.Round == null || game.Current == BellsGame.Step.Waiting || game.Current == BellsGame.Step.Done)
            {
                return;
            }
            bool pick = game.Current == BellsGame.Step.Sorting;
            // Despite its name, done is true only on the Wrong step; any other non-sorting step
            // draws the bells green.
            bool done = game.Current == BellsGame.Step.Wrong;
            float top = body.y + 84f;
            // The timer shows only while sorting with a limit set; it turns to the Wrong colour
            // below 30% left and keeps a 12-wide minimum while any time remains.
            if (game.TimeLimit > 0d && pick)
            {
                float left = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new Rect(body.x + 80f, top, body.width - 160f, 12f), new Color(1f, 1f, 1f, 0.12f), false);
                if (left > 0f)
                {
                    Panel(new Rect(body.x + 80f, top, Mathf.Max(12f, (body.width - 160f) * left), 12f),
                        left < 0.3f ? Wrong : Sun, false);
                }
            }
            top += 24f;

            // The shelf is at least 220 tall and otherwise leaves 84 + 18 below it for the button
            // row.
            Rect shelf = new(body.x + 16f, top, body.width - 32f, Mathf.Max(220f, body.yMax - top - 84f - 18f));
            Panel(new Rect(shelf.x - 5f, shelf.y - 5f, shelf.width + 10f, shelf.height + 10f),
                new Color(1f, 1f, 1f, 0.22f), true);
            Panel(shelf, new Color(0.14f, 0.16f, 0.24f, 0.96f), false);
            IReadOnlyList<int> drums = game.Order;
            int count = drums.Count;
            // Slots are capped at 200 wide and the row is centred: a 800-wide shelf with 5 drums
            // gives slots of 156 and a row 780 wide.
            float slot = Mathf.Min((shelf.width - 20f) / count, 200f);
            float first = shelf.center.x - slot * count / 2f;
            Bar(new Rect(first - 6f, shelf.y + 14f, slot * count + 12f, 14f), BellsBeam);
            int low = int.MaxValue, high = int.MinValue;
            // Lowest and highest drum values, used below to scale sizes once sorting is over.
            foreach (int tenths in drums) { low = Mathf.Min(low, tenths); high = Mathf.Max(high, tenths); }
            // The carry highlight applies only when touch controls are off.
            bool slide = pick && !TouchControls.Live;
            for (int i = 0; i < count; i++)
            {
                Rect pitch = new(first + i * slot, shelf.y + 28f, slot, shelf.height - 36f);
                if (pick && i == game.Picked)
                {
                    Rect halo = new(pitch.x + 3f, pitch.y + 2f, pitch.width - 6f, pitch.height - 4f);
                    Panel(halo, slide && game.Carrying ? Done : Sun, false);
                    Panel(new Rect(halo.x + 7f, halo.y + 7f, halo.width - 14f, halo.height - 14f),
                        new Color(0.3f, 0.3f, 0.26f), false);
                }
                bool current = pick && i == game.Picked;
                // While sorting every bell has the same size, with the picked one slightly larger;
                // afterwards size falls from 1 at the lowest value to 0.5 at the highest, and
                // equal values skip the division. Example: low 10, high 30, value 20 gives 0.75.
                float size = pick || high == low ? (current ? 0.98f : 0.86f)
                    : Mathf.Lerp(1f, 0.5f, (float)(drums[i] - low) / (high - low));
                // A ring lights the bell white for 0.18 seconds after it is struck.
                bool ringing = i == game.Rang && game.SinceRang < 0.18;
                float bell = Mathf.Min(pitch.width * 0.86f, pitch.height * 0.7f) * size * (ringing ? 1.1f : 1f);
                // The strap length uses the unscaled bell size, so every bell hangs from the same
                // height whatever its scale.
                float hang = Mathf.Max(26f, (pitch.height - Mathf.Min(pitch.width * 0.86f, pitch.height * 0.7f)) * 0.42f);
                Rect drum = new(pitch.center.x - bell / 2f, pitch.y + hang, bell, bell);
                // Each drum hangs on its own strap.
                Bar(new Rect(pitch.center.x - 2f, pitch.y - 2f, 4f, hang + 4f), BellsBeam);
                Color tint = pick ? DrumBell : done ? Sun : Done;
                if (ringing) { tint = Color.white; }
                Dot(new Rect(drum.x + drum.width * 0.14f, drum.y + drum.height * 0.04f,
                    drum.width * 0.72f, drum.height * 0.72f), tint);
                Bar(new Rect(drum.x + drum.width * 0.14f, drum.y + drum.height * 0.4f,
                    drum.width * 0.72f, drum.height * 0.36f), tint);
                Panel(new Rect(drum.x + drum.width * 0.04f, drum.y + drum.height * 0.72f,
                    drum.width * 0.92f, drum.height * 0.12f), DrumBellDark, false);
                Dot(new Rect(drum.center.x - drum.width * 0.08f, drum.y + drum.height * 0.82f,
                    drum.width * 0.16f, drum.height * 0.16f), DrumBellDark);
                if (pick)
                {
                    // Slot taps are numbered from 1, so slot 0 sends Option 1.
                    Tap(pitch, new TapAction { Option = i + 1 });
                }
            }

            // The done button and move arrows exist only while sorting.
            if (!pick)
            {
                return;
            }
            float row = shelf.yMax + 14f;
            string doneLabel = _text.Get("drum.done");
            float doneWidth = PillSize(null, doneLabel, _choice, 60f);
            Rect doneChip = new(body.center.x - doneWidth / 2f, row, doneWidth, 60f);
            Pill(doneChip, null, doneLabel, _choice, Done, false);
            // Option 201 is the done action.
            Tap(doneChip, new TapAction { Option = 201 });
            bool grabbing = game.Picked >= 0;
            for (int side = -1; side <= 1; side += 2)
            {
                // Each arrow gets half of the width left beside the done button, capped at 150.
                float arrowWidth = Mathf.Min(150f, (body.width - doneWidth - 80f) / 2f);
                Rect arrow = new(side < 0 ? doneChip.x - 20f - arrowWidth : doneChip.xMax + 20f, row, arrowWidth, 60f);
                // An arrow works only when a bell is picked and its neighbour on that side exists;
                // with slot 0 picked the left arrow stays grey and untappable.
                bool usable = grabbing && game.Picked + side >= 0 && game.Picked + side < count;
                Panel(arrow, usable ? Sun : new Color(Ink.r, Ink.g, Ink.b, 0.55f), false);
                DrawArrow(arrow.center, 44f, side < 0 ? 270f : 90f, usable ? CellInk : new Color(1f, 1f, 1f, 0.45f));
                if (usable)
                {
                    // Left sends 203, right sends 204.
                    Tap(arrow, new TapAction { Option = side < 0 ? 203 : 204 });
                }
            }
        }

        /// <summary>
        /// Bells on the art pack. Missing art falls back to <see cref="DrawBellsPlain"/> for the whole scene.
        /// </summary>
        private void DrawBells(Rect body, BellsGame game, ActivityController activity)
        {
            // The backdrop is only tried once both sprites are present; a false result from any
            // check sends the whole scene to the plain drawing.
            if (MiniArt.Get(BellsArt, "bell") == null || MiniArt.Get(BellsArt, "bells_beam") == null
                || !MiniBackdrop(body, BellsArt, "background"))
            {
                DrawBellsPlain(body, game, activity);
                return;
            }
            DrawStatusArt(body, activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            if (game.Round == null || game.Current == BellsGame.Step.Waiting || game.Current == BellsGame.Step.Done)
            {
                return;
            }
            bool pick = game.Current == BellsGame.Step.Sorting;
            bool done = game.Current == BellsGame.Step.Wrong;
            float t = Time.unscaledTime;
            // Tracks step changes across frames; _bellsStepAt records when the current step began
            // and drives the wrong-answer shake and the once-only confetti.
            if (game.Current != _bellsStep)
            {
                _bellsStep = game.Current;
                _bellsStepAt = t;
                if (game.Current == BellsGame.Step.Sorting)
                {
                    // A fresh round: everyone is back where the round began.
                    _bellsX.Clear();
                    ClearBits();
                }
            }

            float top = body.y + 84f;
            // StatusBelowSign may move the top edge down below the status sign.
            top = StatusBelowSign(body, top);
            // The timer sits in its own trough above the stage.
            if (game.TimeLimit > 0d && pick)
            {
                // Same timer rule as the plain view: shown only while sorting, turning to the
                // Wrong colour below 30% left.
                float left = (float)(game.TimeLeft / game.TimeLimit);
                Rect trough = new(body.x + 80f, top, body.width - 160f, 12f);
                Panel(new Rect(trough.x - 3f, trough.y - 3f, trough.width + 6f, trough.height + 6f),
                    new Color(0.25f, 0.12f, 0.2f, 0.6f), false);
                if (left > 0f)
                {
                    Panel(new Rect(trough.x, trough.y, Mathf.Max(12f, trough.width * left), trough.height),
                        left < 0.3f ? Wrong : Sun, false);
                }
            }
            top += 24f;
            float musicH = MusicButtonsHeight;
            Rect shelf = new(body.x + 16f, top, body.width - 32f,
                Mathf.Max(220f, body.yMax - top - musicH - 18f));

            IReadOnlyList<int> drums = game.Order;
            int count = drums.Count;
            float slot = Mathf.Min((shelf.width - 20f) / count, 200f);
            float first = shelf.center.x - slot * count / 2f;
            UnityEngine.Texture2D beam = MiniArt.Get(BellsArt, "bells_beam");
            // The beam art scales with slot width between 0.3 and 0.6: a 100 slot gives 0.45, and
            // a 156 slot gives 0.71, clamped to 0.6.
            float beamScale = Mathf.Clamp(slot / 220f, 0.3f, 0.6f);
            Rect beamRect = new(first - 30f, shelf.y, slot * count + 60f, beam.height * beamScale);
            // The bells hang from a line a little below the beam's top edge.
            float hangY = beamRect.y + beam.height * beamScale * 0.4f;
            int low = int.MaxValue, high = int.MinValue;
            foreach (int tenths in drums) { low = Mathf.Min(low, tenths); high = Mathf.Max(high, tenths); }
            UnityEngine.Texture2D bell = MiniArt.Get(BellsArt, "bell");
            bool slide = pick && !TouchControls.Live;
            // Straps are drawn under the beam and the bells over it, so both are gathered first.
            List<Rect> straps = new();
            // Each bell's rectangle, swing and tint are kept so the bells can be drawn after the
            // beam.
            List<(Rect Shape, float Swing, Color Tint)> bells = new();

            for (int i = 0; i < count; i++)
            {
                Rect pitch = new(first + i * slot, hangY, slot, shelf.yMax - hangY - 6f);
                bool held = pick && i == game.Picked;
                // Here the picked bell draws at full size and the others at 0.9 while sorting;
                // after sorting the same 1-to-0.5 pitch scaling applies as in the plain view.
                float size = pick || high == low ? (held ? 1f : 0.9f)
                    : Mathf.Lerp(1f, 0.5f, (float)(drums[i] - low) / (high - low));
                // The ring window is 0.5 seconds in this view.
                bool ringing = i == game.Rang && game.SinceRang < 0.5;
                float fit = Mathf.Min(pitch.width * 0.86f, pitch.height * 0.7f);
                float bellH = fit * size;
                // Width follows the bell texture's aspect ratio.
                float bellW = bellH * bell.width / bell.height;
                float hang = Mathf.Max(26f, (pitch.height - fit) * 0.42f);
                // Each bell glides from where it stood toward its slot; a far jump snaps straight there.
                int tenths = drums[i];
                // Positions are keyed by drum value rather than slot, so a bell keeps its
                // on-screen x when it changes index; equal values would share one entry. A bell
                // not seen before, or more than three slots away, snaps straight to its slot.
                if (!_bellsX.TryGetValue(tenths, out float x) || Mathf.Abs(x - pitch.center.x) > slot * 3f)
                {
                    x = pitch.center.x;
                }
                // The slide sound plays on each repaint while a bell is more than half a slot from
                // its place.
                if (Mathf.Abs(x - pitch.center.x) > slot * 0.5f && Event.current.type == EventType.Repaint)
                {
                    ArtSound.Play("fx.slide", 0.35f, 1.3f, 0.2f);
                }
                // Easing runs only on Repaint so the other IMGUI passes in the same frame do not
                // advance it; at 60 fps each repaint closes about 23% of the gap.
                if (Event.current.type == EventType.Repaint)
                {
                    x = Mathf.Lerp(x, pitch.center.x, Mathf.Clamp01(Time.unscaledDeltaTime * 14f));
                }
                _bellsX[tenths] = x;
                Rect drawn = new(x - bellW / 2f, pitch.y + hang, bellW, bellH);
                straps.Add(new Rect(x - 2f, pitch.y, 4f, hang + 4f));
                if (held)
                {
                    // The picked bell's backing glow breathes by ±2 around 6 pixels.
                    float glow = 6f + 2f * Mathf.Sin(t * 6f);
                    Panel(new Rect(pitch.x + 4f, drawn.y - glow - 4f, pitch.width - 8f, drawn.height + 2f * glow + 8f),
                        slide && game.Carrying
                            ? new Color(Done.r, Done.g, Done.b, 0.85f)
                            : new Color(Sun.r, Sun.g, Sun.b, 0.85f), true);
                }
                // A rung bell swings and settles.
                float since = (float)game.SinceRang;
                // A damped swing that starts at zero and fades: at 1.2 seconds its amplitude is
                // down to about 18·e^-4.2 ≈ 0.27, where it is cut to zero.
                float swing = i == game.Rang && since < 1.2f
                    ? 18f * Mathf.Sin(since * 22f) * Mathf.Exp(-since * 3.5f)
                    : 0f;
                // Sparkles fire only in the first 0.1 seconds of a ring; Once is keyed by bell
                // index and the ring's start time to a tenth of a second, so one ring bursts once.
                if (ringing && since < 0.1f && Once("bells.ring." + i, Mathf.Round((t - since) * 10f)))
                {
                    Burst(Bits.Sparkles, new Vector2(drawn.center.x, drawn.yMax), 4,
                        Mathf.Max(8f, bellW * 0.12f), Sun, bellW / 150f);
                }
                if (done)
                {
                    // On a wrong answer each bell shakes, its start staggered by 0.03 seconds per
                    // index so the shake ripples along the row.
                    drawn.x += Shake(t - _bellsStepAt - i * 0.03f, 5f, 0.4f);
                }
                Color tint = pick ? Color.white : done ? new Color(1f, 0.85f, 0.55f) : new Color(0.65f, 1f, 0.6f);
                bells.Add((drawn, swing, tint));
                if (pick)
                {
                    Tap(pitch, new TapAction { Option = i + 1 });
                }
            }
            // Draw order is straps, then beam, then bells, so straps pass behind the beam and
            // bells lie over it.
            foreach (Rect strap in straps)
            {
                Bar(strap, new Color(0.45f, 0.28f, 0.15f));
            }
            ArtSliceSource(beamRect, beam, new Rect(0f, 0f, beam.width, beam.height), 100f, 0f, 100f, 0f, beamScale);
            foreach ((Rect shape, float turn, Color shade) in bells)
            {
                Vector2 pivot = new(shape.center.x, shape.y + shape.height * 0.05f);
                // Nearly still bells use the unrotated sprite call.
                if (Mathf.Abs(turn) > 0.1f)
                {
                    ArtSpriteTurned(shape, bell, pivot, turn, shade);
                }
                else
                {
                    ArtSprite(shape, bell, shade);
                }
            }
            // A round completed: one soft confetti toss over the row.
            if (game.Current == BellsGame.Step.Right && Once("bells.right", _bellsStepAt))
            {
                Burst(Bits.Confetti, new Vector2(shelf.center.x, hangY), 34, 15f, Sun, 1.6f);
            }
            // Draws the particles from the bursts above along with any others still alive.
            DrawBits();
            if (!pick)
            {
                return;
            }
            // The done button sits below the shelf, centred, with a move arrow either side of it.
            float row = shelf.yMax + 10f;
            // Height of the button bar, used to size the arrows to match it.
            float barLift = musicH - 34f;
            string shelfArt = BellsArt;
            Rect anchor = new(body.center.x - 110f, row, 220f, musicH);
            List<(string Sprite, string Label, int Option)> buttons = new()
            {
                ("button_done", _text.Get("drum.done"), 201),
            };

            // Only the done button (Option 201) goes through MusicButtons, centred in a 220-wide
            // anchor.
            MusicButtons(shelfArt, anchor, buttons);

            bool grabbing = game.Picked >= 0;
            for (int side = -1; side <= 1; side += 2)
            {
                // The arrow layout assumes that 220-wide anchor: each arrow gets half the
                // remaining width, capped at 150, with a 20 gap.
                float arrowWidth = Mathf.Min(150f, (body.width - 220f - 80f) / 2f);
                Rect arrow = new(side < 0 ? body.center.x - 110f - 20f - arrowWidth : body.center.x + 130f,
                    row + 4f, arrowWidth, barLift - 8f);
                // Same rule as the plain view: usable only with a picked bell that has a neighbour
                // on that side.
                bool usable = grabbing && game.Picked + side >= 0 && game.Picked + side < count;
                Panel(new Rect(arrow.x - 4f, arrow.y - 4f, arrow.width + 8f, arrow.height + 8f),
                    new Color(0.45f, 0.26f, 0.12f, usable ? 1f : 0.5f), true);
                Panel(arrow, usable ? Sun : new Color(0.85f, 0.78f, 0.65f, 0.6f), false);
                DrawArrow(arrow.center, Mathf.Min(44f, arrow.height * 0.7f), side < 0 ? 270f : 90f,
                    usable ? SignInk : new Color(0.4f, 0.3f, 0.2f, 0.45f));
                if (usable)
                {
                    // Left sends 203, right sends 204.
                    Tap(arrow, new TapAction { Option = side < 0 ? 203 : 204 });
                }
            }
        }

        // ---- Big Fish: IMGUI fish over a flat pier --------------------

        private void DrawBigFishPlain(Rect body, BigFishGame game, ActivityController activity)
        {
            // Stamps the current frame number on TouchControls.FollowsFingerFrame before anything
            // else is drawn.
            TouchControls.FollowsFingerFrame = Time.frameCount;
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            if (game.Current == BigFishGame.Step.Waiting || game.Current == BigFishGame.Step.Done)
            {
                return;
            }
            // These styles are built lazily from _resultTitle the first time the pier is drawn.
            _cellText ??= new GUIStyle(_resultTitle) { fontSize = 34 };
            _catchAsk ??= new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            bool hunting = game.Current == BigFishGame.Step.Swimming;
            float top = body.y + 70f;
            string invitation = Resolve(game.PromptKey, game.PromptArgs);
            // The prompt box is taller when _upright is set, and FitStyle sizes the text to fit
            // inside it.
            Rect warrant = new(body.x + 30f, top, body.width - 60f, _upright ? 120f : 84f);
            Panel(new Rect(warrant.x - 5f, warrant.y - 5f, warrant.width + 10f, warrant.height + 10f), Sun, true);
            Panel(warrant, Ink, false);
            Rect words = new(warrant.x + 16f, warrant.y + 4f, warrant.width - 32f, warrant.height - 8f);
            UiText.Label(words, invitation, FitStyle(_catchAsk, invitation, words));
            top = warrant.yMax + 12f;

            // The timer row, and its 20 pixels of space, appear only when the game has a time
            // limit.
            if (game.TimeLimit > 0d)
            {
                float left = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new Rect(body.x + 80f, top, body.width - 160f, 12f), new Color(1f, 1f, 1f, 0.12f), false);
                if (left > 0f)
                {
                    Panel(new Rect(body.x + 80f, top, Mathf.Max(12f, (body.width - 160f) * left), 12f),
                        left < 0.3f ? Wrong : Sun, false);
                }
                top += 20f;
            }

            // The pier fills the rest of the body but is never shorter than 200.
            Rect pier = new(body.x + 20f, top, body.width - 40f, Mathf.Max(200f, body.yMax - top - 6f));
            Panel(pier, PierDeep, true);
            Bar(new Rect(pier.x + 4f, pier.y + 4f, pier.width - 8f, pier.height - 8f), PierWater);
            float current = Time.unscaledTime * 14f;
            for (int streak = 0; streak < 10; streak++)
            {
                // Ten decorative streaks drift at 14 pixels a second, even ones one way and odd
                // ones the other, wrapping within the pier width less 70.
                float x = Mathf.Repeat(streak * pier.width / 5f + (streak % 2 == 0 ? current : -current), pier.width - 70f);
                Bar(new Rect(pier.x + 8f + x, pier.y + 18f + streak * (pier.height - 40f) / 10f, 44f, 4f),
                    new Color(1f, 1f, 1f, 0.14f));
            }
            if (hunting)
            {
                // The pointer steers the player's fish; on touch, an 8x6 grid of taps
                // (Option 1..48, row by row) does the same.
                if (Event.current.type == EventType.Repaint && pier.Contains(Event.current.mousePosition))
                {
                    // Pointer position is passed as 0..1 fractions of the pier, and only during
                    // Repaint.
                    game.SwimTo((Event.current.mousePosition.x - pier.x) / pier.width,
                        (Event.current.mousePosition.y - pier.y) / pier.height);
                }
                if (TouchControls.Live)
                {
                    float cellW = pier.width / 8f;
                    float cellH = pier.height / 6f;
                    for (int cell = 0; cell < 48; cell++)
                    {
                        // Example: cell 13 is column 5, row 1, and sends Option 14.
                        Tap(new Rect(pier.x + cell % 8 * cellW, pier.y + cell / 8 * cellH, cellW, cellH),
                            new TapAction { Option = cell + 1 });
                    }
                }
            }

            // Fish are at least 96 wide, and their height is held between 54 and 92.
            float width = Mathf.Max(96f, pier.width * 0.075f * 1.9f);
            float height = Mathf.Clamp(pier.height * 0.095f * 1.5f, 54f, 92f);
            GUI.BeginGroup(pier); // fish are placed in pier-local coordinates
            foreach (SwimmingFish fish in game.Fish)
            {
                // Fish X and Y are 0..1 fractions of the pier, centred on the fish.
                Rect shape = new((float)fish.X * pier.width - width / 2f, (float)fish.Y * pier.height - height / 2f, width, height);
                // After swimming ends, the fish whose value matches a positive Mistake is outlined
                // in the Wrong colour.
                bool wrong = !hunting && fish.Tenths == game.Mistake && game.Mistake > 0;
                // Fish colour comes from its value modulo the palette length.
                DrawFish(shape, FishColors[fish.Tenths % FishColors.Length], wrong ? Wrong : new Color(1f, 1f, 1f, 0.35f), fish.Direction > 0,
                    game.Show(fish.Tenths));
            }
            // The player's fish starts at 1.12 times normal size and grows 0.05 per fish eaten, up
            // to 1.42; four eaten gives 1.32.
            float eaten = 1.12f + Mathf.Min(0.3f, game.Eaten * 0.05f);
            Rect me = new((float)game.X * pier.width - width * eaten / 2f, (float)game.Y * pier.height - height * eaten / 2f,
                width * eaten, height * eaten);
            DrawFish(me, new Color(0.3f, 0.85f, 0.45f), Sun, true, game.Show(game.Me));
            // Closes the group opened above, which restores screen coordinates for the rest of the
            // HUD.
            GUI.EndGroup();
        }
    }
}
