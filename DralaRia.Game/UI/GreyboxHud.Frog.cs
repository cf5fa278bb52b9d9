/*
 * Draws the frog pitch mini-game and a plain version of the gates lane-choice question into the
 * HUD, along with plain fallbacks for a crate, a falling card and a wooden tile. DrawFrog checks
 * for its art first and hands the whole screen to DrawFrogPlain when any piece is missing. Both
 * frog painters read FrogGame's step, hop, sound and tried state on every call and register tap
 * regions whose Option is pad index + 1, or 200 for the replay button. DrawFrog keeps _frogStep,
 * _frogStepAt and _frogHopSeen between calls so that sounds, particles and confetti fire once per
 * change. DrawGatesPlain carries _gatesStep, _gatesAnsweredAt, _gatesTravel and _gatesRunnerX
 * between calls, and fills _gateSigns with hit rectangles before registering them.
 */
using System.Collections.Generic;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Frog;
using DralaRia.MiniGames.Questions;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>
        /// Returns the inner card window so the caller can draw into it. The window is inset 14 px
        /// on each side, 18 px from the top and 14 px from the bottom, so a 200×150 crate gives a
        /// 172×118 window.
        /// </summary>
        Rect DrawCratePlain(Rect bin, Color highlight)
        {
            // The wall and the slot colours are the accent pulled 15% and 45% towards black.
            Color side = Color.Lerp(_formatAccent, UnityEngine.Color.black, 0.15f);
            Color slot = Color.Lerp(_formatAccent, UnityEngine.Color.black, 0.45f);

            // A glowing coloured frame around the whole crate.
            Panel(new Rect(bin.x - 6f, bin.y - 6f, bin.width + 12f, bin.height + 12f), highlight, shadow: true);

            // The outer wall of the crate (darker front) and its partitions.
            Panel(bin, side, false);
            // Draws partitions at each third of the height, stopping 4 px short of the bottom
            // edge. For a height of 150 the bars sit at +50 and +100, and +150 fails the test, so
            // only two bars are drawn.
            for (float y = bin.y + bin.height / 3f; y < bin.yMax - 4f; y += bin.height / 3f)
            {
                Bar(new Rect(bin.x + 4f, y, bin.width - 8f, 3f), slot);
            }

            // The lid, and two handles.
            Bar(new Rect(bin.x, bin.y, bin.width, 10f), Color.Lerp(_formatAccent, Color.white, 0.35f));
            for (int h = 0; h < 2; h++)
            {
                // For h = 0 the handle sits 6 px in from the left, and for h = 1 it sits 12 px in
                // from the right. Both run from just under the 10 px lid down to 4 px above the
                // bottom.
                Bar(new Rect(h == 0 ? bin.x + 6f : bin.xMax - 12f, bin.y + 10f, 6f, bin.height - 14f), slot);
            }

            // The mouth: the white card window.
            Rect window = new Rect(bin.x + 14f, bin.y + 18f, bin.width - 28f, bin.height - 32f);
            Panel(window, new Color(0.98f, 0.96f, RightPopTime, 0.95f), false);
            return window;
        }
        /// <summary>
        /// Draws only the glow and the blank card, 5 px of rim on every side. Anything on the card
        /// must be drawn by the caller afterwards so that it lands on top.
        /// </summary>
        void FallingCardPlain(Rect rect, Color rim)
        {
            // A glow in the rim colour behind the falling card.
            Panel(new Rect(rect.x - 5f, rect.y - 5f, rect.width + 10f, rect.height + 10f), rim, shadow: true);

            // A plain white card.
            Panel(rect, new Color(0.97f, 0.97f, 1f, 0.97f), shadow: true);
        }
        /// <summary>
        /// When lit is set, the face uses Sun instead of Wood. The shadow panel is the same size
        /// shifted down 5 px, so only a 5 px strip of it shows below the face.
        /// </summary>
        void DrawWoodTilePlain(Rect tile, bool lit)
        {
            Color face = lit ? Sun : Wood;

            // A dark shadow under the tile, then its face.
            Panel(new Rect(tile.x, tile.y + 5f, tile.width, tile.height), WoodDark, shadow: true);
            Panel(tile, face, false);

            // A few wavy grain lines across the face.
            Color grain = new Color(WoodDark.r, WoodDark.g, WoodDark.b, 0.35f);
            for (int g = 1; g <= 3; g++)
            {
                float y = tile.y + (tile.height * g / 4f) + (Mathf.Sin((tile.x * 0.1f) + g) * 3f);
                Bar(new Rect(tile.x + 6f, y, tile.width * (g % 2 == 0 ? 0.6f : 0.45f), 2f), grain);
            }

            // A highlight along the top edge.
            Bar(new Rect(tile.x + 3f, tile.y + 2f, tile.width - 6f, 3f), new Color(1f, 1f, 1f, 0.35f));
        }
        /// <summary>
        /// Draws the art-free pond. The layout runs from top to bottom: a 56 px status strip, the
        /// progress bar, the countdown at body.y + 84, the pond after CardPad, and then the replay
        /// pill.
        /// </summary>
        void DrawFrogPlain(Rect body, FrogGame game, ActivityController activity)
        {
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);

            FrogRound round = game.Round;
            // With no round, or in the Waiting or Done step, only the status and progress are
            // shown.
            if (round == null || game.Current == FrogGame.Step.Waiting || game.Current == FrogGame.Step.Done)
            {
                return;
            }

            // hearing is true only in the Hopping step. The countdown, try marks, taps and replay
            // button appear only then, and the target marker appears only after it.
            bool hearing = game.Current == FrogGame.Step.Hopping;
            float top = body.y + 84f;

            // The countdown drains across the pond's width while the note is still to hear.
            if (game.TimeLimit > 0 && hearing)
            {
                // The TimeLimit > 0 guard keeps this fraction from dividing by zero. For example,
                // 3 s left of 10 gives 0.3, which is still Sun; anything below 0.3 turns Wrong.
                // The fill never shrinks below 12 px while time remains.
                float remaining = (float)(game.TimeLeft / game.TimeLimit);
                Rect track = new Rect(body.x + 80f, top, body.width - BottomLeftBlock, 12f);
                Panel(track, new Color(1f, 1f, 1f, MergeSlideTime), false);
                if (remaining > 0f)
                {
                    Panel(
                        new Rect(body.x + 80f, top, Mathf.Max(12f, (body.width - BottomLeftBlock) * remaining), 12f),
                        remaining < 0.3f ? Wrong : Sun);
                }
            }

            top += CardPad;

            // The pond: a still-water window holding the lily pads.
            Rect pondArea = new Rect(body.x + 16f, top, body.width - 32f, Mathf.Max(220f, body.yMax - top - 76f - 18f));
            // The pond height computed above is at least 220 px, even if that overruns body.
            // Otherwise it stops 94 px above the body's bottom, which leaves room for the 52 px
            // replay pill placed 12 px below the pond.
            Panel(new Rect(pondArea.x - 5f, pondArea.y - 5f, pondArea.width + 10f, pondArea.height + 10f), new Color(1f, 1f, 1f, 0.22f), shadow: true);
            Panel(pondArea, FrogWater);

            if (hearing)
            {
                // One mark for each try left.
                for (int t = 0; t < game.TriesLeft; t++)
                {
                    // Try marks are 30 px dots spaced 40 px apart along the pond's top-left edge.
                    Dot(new Rect(pondArea.x + 14f + (t * 40f), pondArea.y + 12f, 30f, 30f), FrogSkin);
                }
            }

            int count = round.Notes.Count;
            // Each note gets an equal slot of the pond width minus 20, capped at 190 px, and the
            // row is centred. For example, an 800 px pond with 5 notes gives 156 px slots, while 3
            // notes would give 260 px, which is capped to 190, making a 570 px row.
            float slot = Mathf.Min((pondArea.width - 20f) / count, 190f);
            float left = pondArea.center.x - ((slot * count) / 2f);
            // A pad is 86% of its slot wide, but never more than 34% of the pond height, so short
            // ponds get smaller pads.
            float size = Mathf.Min(slot * 0.86f, pondArea.height * 0.34f);

            // The row of pads climbs towards the right.
            float low = pondArea.yMax - (size * 0.75f) - 14f;
            // Pad 0 sits at low near the bottom, and the last pad sits at high near the top; the
            // others are spaced evenly by s / (count − 1). A single pad sits at low.
            float high = pondArea.y + 44f + (size * 0.75f);
            // The keyboard cursor column is shown only while hearing and only when touch controls
            // are not live.
            bool swim = hearing && !TouchControls.Live;

            // The pad carrying the frog: the one it hopped to, for a moment after the hop; otherwise the start.
            int sang = game.Hopped >= 0 && (game.Current == FrogGame.Step.Hopping || game.SinceHop < 0.45f)
                ? game.Hopped
                : round.Start;

            // sang is the pad the frog is on. It is the hopped pad throughout the Hopping step and
            // for 0.45 s after it; otherwise it is the start pad. For example, after a hop to pad
            // 2 the step changes to Right: at SinceHop 0.3 the frog is still on pad 2, and at 0.5
            // it is back on Start.
            for (int s = 0; s < count; s++)
            {
                Vector2 centre = new Vector2(left + ((s + 0.5f) * slot), count > 1 ? Mathf.Lerp(low, high, s / (float)(count - 1)) : low);
                // The pad is an oval 0.6 × size tall, placed so that its centre is the computed
                // centre. The column spans the whole slot and serves as both the highlight and the
                // tap area.
                Rect pad = new Rect(centre.x - size / 2f, centre.y - (size * 0.3f), size, size * 0.6f);
                Rect column = new Rect(left + (s * slot), centre.y - (size * LinkBurstLife), slot, size * 1.3f);

                // The column under the keyboard cursor is highlighted.
                if (swim && s == game.Cursor)
                {
                    Panel(new Rect(column.x + 3f, column.y, column.width - 6f, column.height), new Color(Sun.r, Sun.g, Sun.b, CardPopSeconds), false);
                }

                // A brief splash on the pad that last sounded.
                if (s == game.Sang && game.SinceSang < 0.3f)
                {
                    // The splash is drawn before the pad so that it shows as a rim around it, and
                    // only for 0.3 s after that pad sounded.
                    Dot(new Rect(pad.x - (size * 0.1f), pad.y - (size * 0.06f), pad.width + (size * BubbleRise), pad.height + (size * MergeSlideTime)), new Color(1f, 1f, 1f, 0.6f));
                }

                bool tried = game.Tried[s];
                // Tried pads take the darker pad colours.
                Dot(pad, tried ? FrogPadDark : FrogPad);
                Dot(new Rect(pad.x + (size * 0.1f), pad.y + (size * 0.07f), pad.width - (size * BubbleRise), pad.height - (size * BubbleRise)), tried ? new Color(MoleDizzy, 0.34f, BubbleRise) : new Color(0.38f, GlideGrassTop, 0.36f));

                // A pad already tried wrongly gets a red bar.
                if (tried && s != sang)
                {
                    // The red bar is skipped on the pad holding the frog, so the frog's head is
                    // never crossed out.
                    Bar(new Rect(centre.x - (size * 0.18f), centre.y - 4f, size * 0.36f, 8f), Wrong);
                }

                // Once hearing is over, the target pad shows a marker.
                if (!hearing && s == round.Target && s != sang)
                {
                    // The marker is drawn only after hearing ends, on the target pad, and only if
                    // the frog is not already sitting there. Its centre dot turns Sun in the Right
                    // step.
                    float apple = size * BubbleRise;
                    Vector2 core = new Vector2(centre.x, centre.y - (size * 0.34f));
                    Dot(new Rect(core.x - (apple * 1.1f), core.y - (apple * RightPopTime), apple, apple * LinkBurstLife), new Color(0.86f, 0.94f, 1f, RightPopTime));
                    Dot(new Rect(core.x + (apple * 0.1f), core.y - (apple * RightPopTime), apple, apple * LinkBurstLife), new Color(0.86f, 0.94f, 1f, RightPopTime));
                    Dot(new Rect(core.x - (apple / 2f), core.y - (apple / 2f), apple, apple), game.Current == FrogGame.Step.Right ? Sun : CellInk);
                }

                // The frog's head and eyes on its pad.
                if (s == sang)
                {
                    // The head is half the pad size. The loop below places one eye at e = −1 and
                    // one at e = +1, each with a dark pupil 14% of the head size.
                    float frog = size * 0.5f;
                    Vector2 eye = new Vector2(centre.x, centre.y - (size * 0.22f));
                    Dot(new Rect(eye.x - (frog / 2f), eye.y - (frog * 0.4f), frog, frog * LinkBurstLife), FrogSkin);
                    for (int e = -1; e <= 1; e += 2)
                    {
                        Rect door = new Rect(eye.x + (e * frog * DuelFlip) - (frog * 0.15f), eye.y - (frog * 0.6f), frog * 0.3f, frog * 0.3f);
                        Dot(door, FrogSkin);
                        Dot(new Rect(door.center.x - (frog * 0.07f), door.center.y - (frog * 0.07f), frog * 0.14f, frog * 0.14f), CellInk);
                    }
                }

                // Taps are offered only while hearing, and never on the start pad or on a pad
                // already tried. Option is s + 1, which keeps 0 unused and leaves 200 for the
                // replay button.
                if (hearing && s != round.Start && !tried)
                {
                    Tap(column, new TapAction { Option = s + 1 });
                }
            }

            if (!hearing)
            {
                return;
            }

            // A button to hear the pitch again.
            string replay = _text.Get("piano.again");
            // The pill's width is measured from the localized text so that it fits, and the pill
            // is centred under the pond.
            float width = PillSize(null, replay, _choice, 52f);
            Rect again = new Rect(body.center.x - (width / 2f), pondArea.yMax + 12f, width, 52f);
            Pill(again, null, replay, _choice, Ink, false);
            Tap(again, new TapAction { Option = 200 });
        }
        /// <summary>
        /// The art version of the pond. Later lines read frog.width and frog.height with no null
        /// check, which relies on the art check at the top; if lily_pad or frog is missing, or
        /// MiniBackdrop returns false, the plain drawing is used instead.
        /// </summary>
        void DrawFrog(Rect body, FrogGame game, ActivityController activity)
        {
            // Without its art, the plain pond is drawn instead.
            if (MiniArt.Get(FrogArt, "lily_pad") == null || MiniArt.Get(FrogArt, "frog") == null || !MiniBackdrop(body, FrogArt, "background"))
            {
                DrawFrogPlain(body, game, activity);
                return;
            }

            DrawStatusArt(body, activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);

            FrogRound round = game.Round;
            if (round == null || game.Current == FrogGame.Step.Waiting || game.Current == FrogGame.Step.Done)
            {
                return;
            }

            bool hearing = game.Current == FrogGame.Step.Hopping;
            float now = Time.unscaledTime;

            // On each step change: a sound when hopping starts, and cleared particles when hearing starts.
            if (game.Current != _frogStep)
            {
                // _frogStepAt records when the current step began. It is also the key for the
                // confetti Once call below, so confetti fires once for each entry into Hopping.
                _frogStep = game.Current;
                _frogStepAt = now;
                if (game.Current == FrogGame.Step.Hopping)
                {
                    ArtSound.Play("fx.collect", LinkBurstLife, 1f, 0.06f);
                }

                if (game.Current == FrogGame.Step.Hopping)
                {
                    ClearBits();
                }
            }

            // justHopped holds the hopped pad for the first 0.3 s after a hop and −1 otherwise.
            // The hop sound plays when it differs from last call's value, so a hop sounds once. It
            // falls back to −1 afterwards, which lets a later hop to the same pad sound again.
            int justHopped = game.Hopped >= 0 && game.SinceHop < 0.3f ? game.Hopped : -1;
            if (justHopped >= 0 && justHopped != _frogHopSeen)
            {
                _frogHopAt = now;
                ArtSound.Play("fx.hop", 0.6f, Random.Range(1f, 1.15f), 0.06f);
            }

            _frogHopSeen = justHopped;

            float top = body.y + 84f;
            // StatusBelowSign may move top further down when the status sits under a sign.
            top = StatusBelowSign(body, top);

            // The countdown drains across the pond's width while the note is still to hear.
            if (game.TimeLimit > 0 && hearing)
            {
                // This uses the same fraction and colour switch as the plain version. The track
                // here is a dark frame 3 px larger than the fill area on every side.
                float remaining = (float)(game.TimeLeft / game.TimeLimit);
                Rect track = new Rect(body.x + 80f, top, body.width - BottomLeftBlock, 12f);
                Panel(new Rect(track.x - 3f, track.y - 3f, track.width + 6f, track.height + 6f), new Color(0.05f, BubbleRise, 0.25f, 0.6f));
                if (remaining > 0f)
                {
                    Panel(new Rect(track.x, track.y, Mathf.Max(12f, track.width * remaining), track.height), remaining < 0.3f ? Wrong : Sun);
                }
            }

            top += CardPad;

            // The pond, with room below for the music buttons while hearing.
            float music = hearing ? MusicButtonsHeight : 0f;
            // While hearing, the pond leaves MusicButtonsHeight plus 14 px at the bottom for the
            // music buttons; otherwise it runs to the bottom. In both cases it is at least 220 px
            // tall.
            Rect pondArea = new Rect(body.x + 16f, top, body.width - 32f, Mathf.Max(220f, body.yMax - top - music - 14f));
            Texture2D frog = MiniArt.Get(FrogArt, "frog");

            if (hearing)
            {
                // One frog for each try left.
                for (int t = 0; t < game.TriesLeft; t++)
                {
                    // Each try left is shown as a small frog 40 px wide, spaced SlotHeight apart,
                    // with its height taken from the texture's aspect ratio.
                    ArtSprite(new Rect(pondArea.x + 14f + (t * SlotHeight), pondArea.y + 6f, 40f, 40f * frog.height / frog.width), frog, Color.white);
                }
            }

            int count = round.Notes.Count;
            float slot = Mathf.Min((pondArea.width - 20f) / count, 190f);
            float left = pondArea.center.x - ((slot * count) / 2f);
            // The pads here are 92% of the slot and at most 36% of the pond height. high starts 50
            // px down, leaving room for the row of frog icons.
            float size = Mathf.Min(slot * 0.92f, pondArea.height * 0.36f);
            float low = pondArea.yMax - (size * 0.75f) - 14f;
            float high = pondArea.y + 50f + (size * 0.75f);

            // The centre of each pad, climbing towards the right.
            Vector2 Centre(int sy) => new Vector2(
                left + ((sy + 0.5f) * slot),
                count > 1 ? Mathf.Lerp(low, high, sy / (float)(count - 1)) : low);

            // The lotus flowers off each end of the pond.
            Texture2D lotus = MiniArt.Get(FrogArt, "lotus");
            // One flower sits just left of the first pad and one just right of the last, each
            // clamped inside the pond by 4 px. Each bobs ±2 px on a sine of time, with the second
            // offset by 2 rad so they move out of step.
            if (lotus != null)
            {
                float flower = size * 0.5f;
                ArtSprite(
                    new Rect(
                        Mathf.Max(pondArea.x + 4f, left - (flower * RightPopTime)),
                        high - (flower * BubbleRise) + (Mathf.Sin(now) * 2f),
                        flower,
                        flower * lotus.height / lotus.width),
                    lotus,
                    Color.white);
                ArtSprite(
                    new Rect(
                        Mathf.Min(pondArea.xMax - flower - 4f, left + (slot * count) - (flower * 0.1f)),
                        low - (flower * SplitTextBoost) + (Mathf.Sin(now + 2f) * 2f),
                        flower,
                        flower * lotus.height / lotus.width),
                    lotus,
                    Color.white);
            }

            bool swim = hearing && !TouchControls.Live;
            Texture2D pad = MiniArt.Get(FrogArt, "lily_pad");
            // padTried falls back to the normal pad texture. ripple may be null, in which case no
            // ripple is drawn.
            Texture2D padTried = MiniArt.Get(FrogArt, "lily_pad_tried") ?? pad;
            Texture2D ripple = MiniArt.Get(FrogArt, "ripple");
            int sang = game.Hopped >= 0 && (game.Current == FrogGame.Step.Hopping || game.SinceHop < 0.45f)
                ? game.Hopped
                : round.Start;

            for (int s = 0; s < count; s++)
            {
                Vector2 centre = Centre(s);
                Rect pad2 = new Rect(centre.x - (size / 2f), centre.y - (size * 0.4f), size, size * LinkBurstLife);
                Rect column = new Rect(left + (s * slot), centre.y - (size * LinkBurstLife), slot, size * 1.3f);

                // The column under the keyboard cursor is highlighted.
                if (swim && s == game.Cursor)
                {
                    Panel(new Rect(column.x + 3f, column.y, column.width - 6f, column.height), new Color(Sun.r, Sun.g, Sun.b, 0.45f), true);
                }

                // A fading ripple on the pad that last sounded.
                if (s == game.Sang && game.SinceSang < 0.6f && ripple != null)
                {
                    // fade runs from 0 to 1 over 0.6 s after the pad sounded. The ripple widens
                    // from 1.1 to 1.5 pad sizes while its alpha drops to 0; at SinceSang 0.3 it is
                    // 1.3 sizes wide at half alpha.
                    float fade = (float)game.SinceSang / 0.6f;
                    float wide = size * (1.1f + (0.4f * fade));
                    ArtSprite(
                        new Rect(centre.x - (wide / 2f), centre.y - (wide * 0.3f), wide, wide * 0.6f),
                        ripple,
                        new Color(1f, 1f, 1f, 1f - fade));
                }

                // In this version tried excludes the pad holding the frog, so that pad keeps its
                // normal texture. The tap check below uses the raw Tried flag instead.
                bool tried = game.Tried[s] && s != sang;
                // Every pad bobs ±1.5 px with a per-pad phase. The hopped pad also dips by the
                // positive part of Wobble, counted from 0.3 s after the hop, which is when the
                // frog lands on it.
                float sway = Mathf.Sin((now * 1.6f) + s) * 1.5f;
                if (game.Hopped == s)
                {
                    sway += size * 0.06f * Mathf.Max(0f, Wobble((float)game.SinceHop - 0.3f, 2f, 5f));
                }

                ArtSprite(new Rect(pad2.x, pad2.y + sway, pad2.width, pad2.height), tried ? padTried : pad, Color.white);

                // Once hearing is over, a fly hovers over the target pad.
                if (!hearing && s == round.Target && s != sang)
                {
                    Texture2D fly = MiniArt.Get(FrogArt, "fly");
                    if (fly != null)
                    {
                        float bug = size * 0.45f;
                        // The fly jitters on two sines at different rates (9 and 13 rad/s), ±4 px
                        // across and ±3 px down.
                        Vector2 wingbeat = new Vector2(Mathf.Sin(now * 9f) * 4f, Mathf.Cos(now * 13f) * 3f);
                        ArtSprite(
                            new Rect(centre.x - (bug / 2f) + wingbeat.x, centre.y - (size * 0.7f) + wingbeat.y, bug, bug * fly.height / fly.width),
                            fly,
                            Color.white);
                    }
                }

                // Taps are registered only while hearing, skipping the start pad and any pad with
                // its raw Tried flag set.
                if (hearing && s != round.Start && !game.Tried[s])
                {
                    Tap(column, new TapAction { Option = s + 1 });
                }
            }

            // The frog, resting on its pad or mid-hop between two.
            Vector2 at = Centre(round.Start);
            // The frog is drawn in flight in two cases. The first is the opening 0.3 s after a
            // hop, when it travels from Start to the hopped pad. The second is between 0.45 s and
            // 0.7 s once Hopping has ended, when it travels back to Start. Between those windows
            // it sits on the hopped pad.
            bool resting = game.Hopped >= 0 && game.SinceHop < 0.3f && sang == game.Hopped;
            bool landing = game.Hopped >= 0 && game.Current != FrogGame.Step.Hopping && game.SinceHop >= 0.45f && game.SinceHop < 0.7f;
            if (resting || landing)
            {
                Texture2D jump = MiniArt.Get(FrogArt, "frog_jump") ?? frog;
                Vector2 from = landing ? Centre(game.Hopped) : at;
                Vector2 to = landing ? at : Centre(game.Hopped);
                // hop runs from 0 to 1 across each flight. Outbound it is SinceHop / 0.3; on the
                // return it is (SinceHop − 0.45) / 0.25, so at SinceHop 0.575 it is 0.5.
                float hop = landing ? ((float)game.SinceHop - 0.45f) / 0.25f : (float)game.SinceHop / 0.3f;

                // The hand-drawn jump frames, when the art has them; the one sprite otherwise.
                Texture2D drawn = MiniArt.Get(FrogArt, $"anim/frog_jump_{(hop < BubbleRise ? 1 : hop < LinkBurstLife ? 2 : 3)}");
                // One of three jump frames is picked by where hop falls between the two
                // thresholds. If that frame is missing, frog_jump is used, and if that is missing
                // too, the plain frog sprite.
                if (drawn != null)
                {
                    jump = drawn;
                }

                // The sine term is 0 at both ends of the flight and peaks mid-flight. Because GUI
                // y grows downward, adding Vector2.down lifts the frog into an arc.
                Vector2 centre = Vector2.Lerp(from, to, hop) + (Vector2.down * (Mathf.Sin(hop * Mathf.PI) * size * LinkBurstLife));
                float frogSize = size * 0.85f;
                Rect frogRect = new Rect(centre.x - (frogSize / 2f), centre.y - (frogSize * RightPopTime), frogSize, frogSize * jump.height / jump.width);
                // The frog is mirrored whenever the flight heads left, so it faces where it is
                // going.
                if (to.x < from.x)
                {
                    ArtMirrored(frogRect, jump);
                }
                else
                {
                    ArtSprite(frogRect, jump, Color.white);
                }
            }
            else
            {
                Vector2 centre = Centre(sang);
                // A resting frog is drawn at 62% of the pad size, against 85% in flight.
                float frogSize = size * 0.62f;

                // A bob while hopping.
                float push = game.Current == FrogGame.Step.Hopping ? Mathf.Abs(Mathf.Sin(now * 8f)) * size * 0.1f : 0f;

                // The time since the frog landed, which drives its squash.
                float since = game.Hopped >= 0 ? (float)game.SinceHop - 0.3f : 10f;
                // since is the time since the last landing. After a hop it counts from 0.3 s, when
                // the frog lands on the hopped pad. If it has returned to Start once Hopping
                // ended, it counts from 0.7 s instead. With no hop it is 10 s, well past any
                // squash.
                if (sang == round.Start && game.Hopped >= 0 && game.Current != FrogGame.Step.Hopping)
                {
                    since = (float)game.SinceHop - 0.7f;
                }

                // Width scales by 1 + squash and height by 1 − squash, around the bottom centre,
                // so the feet stay on the pad. The small 3.2 rad/s sine adds a constant breathing
                // motion.
                float squash = (0.18f * Wobble(since, 3f, 7f)) + (0.025f * Mathf.Sin(now * 3.2f));
                float bodyHeight = frogSize * frog.height / frog.width;
                Rect frogRest = new Rect(centre.x - (frogSize / 2f), centre.y - (bodyHeight * 0.85f) - push, frogSize, bodyHeight);
                ArtSquash(frogRest, frog, new Vector2(centre.x, frogRest.yMax), 1f + squash, 1f - squash, 0f, Color.white);

                // The plop and drops fire during the first 0.15 s after a landing. The Once key
                // combines the pad with the landing time rounded to tenths of a second, so the
                // frames in that window fire one splash; for example, a landing at 12.34 s gives
                // the key 123.
                if (since >= 0f && since < 0.15f && Once("frog.land." + sang, Mathf.Round((now - since) * 10f)))
                {
                    ArtSound.Play("fx.plop", 0.6f, Random.Range(0.95f, 1.15f), 0.06f);
                    Burst(Bits.Drops, new Vector2(centre.x, centre.y), 8, Mathf.Max(6f, size * 0.08f), new Color(0.6f, 0.85f, 1f), size / 120f);
                }

                if (game.Current == FrogGame.Step.Hopping)
                {
                    StarBurst(centre, size, (float)game.SinceHop, 1f, Sun);
                }
            }

            // A burst of confetti, once per hopping step.
            if (game.Current == FrogGame.Step.Hopping && Once("frog.right", _frogStepAt))
            {
                // Because the key is _frogStepAt, the confetti fires once each time the Hopping
                // step begins.
                Burst(Bits.Confetti, new Vector2(pondArea.center.x, pondArea.y + (pondArea.height * BubbleRise)), PaddlesTapColumns, 15f, Sun, 1.5f);
            }

            // DrawBits comes after the frog and the bursts, so the particles render on top of
            // them.
            DrawBits();

            // The music buttons exist only while hearing. Option 200 is the replay action, the
            // same value the plain pill uses.
            if (!hearing)
            {
                return;
            }

            // A button to hear the pitch again.
            MusicButtons(
                FrogArt,
                new Rect(body.x, pondArea.yMax + 8f, body.width, music),
                new List<(string, string, int)>
                {
                    ("button_listen", _text.Get("piano.again"), 200)
                });
        }
        /// <summary>
        /// Draws the gates question without art: a perspective road with one lane and gate per
        /// option, and a runner below. top is where drawing starts; answered tells whether a choice
        /// is in.
        /// </summary>
        void DrawGatesPlain(Rect body, float top, ChoiceGame game, Question question, bool answered)
        {
            // The gate text style is built once on first use and reused on later calls.
            if (_gateText == null)
            {
                _gateText = new GUIStyle(_body) { alignment = TextAnchor.MiddleCenter, wordWrap = true, fontStyle = FontStyle.Bold };
            }

            int count = question.OptionCount;
            bool asking = game.Current == ChoiceGame.Step.Asking;
            // On a step change, _gatesAnsweredAt is set only when answered is true. That timestamp
            // times the gate stars and the runner's shake.
            if (game.Current != _gatesStep)
            {
                if (answered)
                {
                    _gatesAnsweredAt = Time.unscaledTime;
                }

                _gatesStep = game.Current;
            }

            // The question's own picture, above the runner's road.
            if (question.Picture != null)
            {
                // A question picture takes up to 900 px of width and is 170 px tall in upright
                // layout or 120 px otherwise. The road starts 12 px below it.
                float width = Mathf.Min(body.width - 40f, 900f);
                Rect drawn = new Rect(body.center.x - width / 2f, top, width, _upright ? 170f : 120f);
                Panel(new Rect(drawn.x - 5f, drawn.y - 5f, drawn.width + 10f, drawn.height + 10f), _formatAccent, shadow: true);
                Panel(drawn, Ink);
                DrawPicture(new Rect(drawn.x + 10f, drawn.y + 8f, drawn.width - 20f, drawn.height - 16f), question.Picture);
                top = drawn.yMax + 12f;
            }

            // The road area is at least BottomLeftBlock tall, even if that overruns body.
            Rect area = new Rect(body.x + 10f, top, body.width - 20f, Mathf.Max(BottomLeftBlock, body.yMax - top));

            // The road is drawn in perspective: it narrows towards the top of the area.
            float bottomWidth = Mathf.Min(area.width, 1100f);
            // Depth 0 is the top of the area, where the road is 36% of its bottom width; depth 1
            // is the bottom, at full width up to 1100 px. LaneX gives a lane's centre at a depth.
            // With 3 lanes, lane 0 sits a third of the width left of centre.
            float topWidth = bottomWidth * 0.36f;
            float WidthAt(float depth) => Mathf.Lerp(topWidth, bottomWidth, depth);
            float YAt(float depth) => area.y + (depth * area.height);
            float LaneX(int lane, float depth) => area.center.x + (((lane + 0.5f) / count - 0.5f) * WidthAt(depth));

            // The road's stripes scroll while the question is asked.
            if (asking)
            {
                // The stripes scroll only while asking. While Run is below 1 the speed grows with
                // Run; at 1 or more it drops to a slow 0.5.
                _gatesTravel += Time.unscaledDeltaTime * (game.Run < 1 ? SplitTextBoost + (1.6f * (float)game.Run) : 0.5f);
            }

            Panel(area, Verge);
            // The road is built from 36 horizontal strips. The stripe test shifts as _gatesTravel
            // grows, which makes the bands appear to move.
            for (int s = 0; s < 36; s++)
            {
                float a = s / OptionChipSize;
                float b = (s + 1) / OptionChipSize;
                float top0 = YAt(a);
                float bottom0 = YAt(b);
                float width = WidthAt((a + b) / 2f);
                bool stripe = Mathf.Repeat((a * 7f) - _gatesTravel, 1f) < 0.5f;
                // Each strip is drawn 1 px taller than its span, so neighbouring strips overlap
                // and leave no seams.
                Bar(new Rect(area.x, top0, area.width, bottom0 - top0 + 1f), stripe ? Verge : VergeDark);
                Bar(new Rect(area.center.x - width / 2f, top0, width, bottom0 - top0 + 1f), stripe ? Asphalt : AsphaltDark);
                float edge = Mathf.Max(3f, width * 0.018f);
                // The road edges are at least 3 px wide, painted red on lit strips and white on
                // the others.
                Color paint = stripe ? new Color(0.95f, 0.3f, 0.3f) : Color.white;
                Bar(new Rect(area.center.x - width / 2f - edge, top0, edge, bottom0 - top0 + 1f), paint);
                Bar(new Rect(area.center.x + width / 2f, top0, edge, bottom0 - top0 + 1f), paint);

                // The lane dividers, on the lit strips only.
                if (stripe)
                {
                    for (int d = 1; d < count; d++)
                    {
                        // A divider sits at each d / count across the strip's width, giving count
                        // − 1 dividers.
                        float arc = area.center.x + (((float)d / count - 0.5f) * width);
                        float thick = Mathf.Max(2f, width * 0.008f);
                        Bar(new Rect(arc - thick / 2f, top0, thick, bottom0 - top0 + 1f), new Color(1f, 1f, 1f, 0.85f));
                    }
                }
            }

            // The row of gates, which comes nearer as the run goes on.
            float progress = asking ? (float)game.Run : 1f;
            // The eased value 0.4p² + 0.6p is 0 at p = 0 and 1 at p = 1. For example, p = 0.5
            // gives 0.4, so the row depth is 0.52. Once asking ends, the row rests at 0.7.
            float rowDepth = Mathf.Lerp(0.4f, 0.7f, (progress * progress * 0.4f) + (progress * 0.6f));
            // runScale is the row's road width divided by the bottom width. It drives the post
            // thickness, the gate height and depth, and the text size.
            float runScale = WidthAt(rowDepth) / bottomWidth;
            float laneWidth = WidthAt(rowDepth) / count * RightPopTime;
            float gateHeight = Mathf.Lerp(110f, 210f, runScale);
            float rowY = YAt(rowDepth);
            float gateDepth = Mathf.Lerp(_upright ? 96f : 70f, _upright ? 130f : 96f, runScale);
            // The gate height is capped so that the sign's top stays 18 px inside the area, but it
            // is never below CardPad.
            gateHeight = Mathf.Max(CardPad, Mathf.Min(gateHeight, rowY - area.y - (gateDepth * 0.5f) - 18f));
            // Number chips beside the signs are shown only for keyboard and mouse input when touch
            // controls are not live.
            bool numbered = _input != null && _input.UsesKeyboardMouse && !TouchControls.Live;
            float gateElapsed = Time.unscaledTime - _gatesAnsweredAt;
            // A fresh copy of _gateText is made here, so the shrinking below does not alter the
            // shared style.
            GUIStyle label = new GUIStyle(_gateText) { fontSize = Big(Mathf.RoundToInt(Mathf.Lerp(CardPad, 32f, runScale)), TouchTextBoost) };

            // One text size for all signs, shrunk until every option fits.
            if (question.OptionPictures == null)
            {
                // The loop shrinks the size one point at a time until an option fits both its
                // wrapped height and its longest word, with a floor of 11. The same style carries
                // over from option to option, so after the last one the size suits them all, floor
                // permitting. When numbered, the chip's width is taken off the fit first.
                Rect fit = new Rect(0f, 0f, laneWidth - 16f, gateDepth - 8f);
                if (numbered)
                {
                    fit.width = Mathf.Max(10f, fit.width - Mathf.Min(OptionChipSize, fit.height - 4f) - 6f);
                }

                for (int o = 0; o < count; o++)
                {
                    GUIContent content = new GUIContent(ResolveOption(question.Options[o]));
                    while (label.fontSize > 11 && (label.CalcHeight(content, fit.width) > fit.height || LongestWord(label, content.text) > fit.width))
                    {
                        label.fontSize -= 1;
                    }
                }
            }

            for (int o = 0; o < count; o++)
            {
                float gateX = LaneX(o, rowDepth);
                bool selected = asking && o == game.Selected;
                Color colour = OptionColor(o, game, question, selected, answered);

                // Two posts holding the sign across the lane.
                float post = Mathf.Max(6f, 14f * runScale);
                float postTop = rowY - gateHeight;
                // Posts use Rail when an option has the default Cell colour, and the option's own
                // colour otherwise.
                Bar(new Rect(gateX - laneWidth / 2f, postTop, post, gateHeight), colour == Cell ? Rail : colour);
                Bar(new Rect(gateX + laneWidth / 2f - post, postTop, post, gateHeight), colour == Cell ? Rail : colour);

                Rect sign = new Rect(gateX - laneWidth / 2f, postTop - (gateDepth * 0.5f), laneWidth, gateDepth);
                Panel(new Rect(sign.x - 4f, sign.y - 4f, sign.width + 8f, sign.height + 8f), colour == Cell ? _formatAccent : colour, shadow: true);
                Panel(sign, new Color(0.97f, 0.97f, 1f, 0.98f), false);
                Rect inner = new Rect(sign.x + 8f, sign.y + 4f, sign.width - 16f, sign.height - 8f);
                if (numbered)
                {
                    inner = NumberBeside(inner, o);
                }

                if (question.OptionPictures != null)
                {
                    DrawPicture(inner, question.OptionPictures[o]);
                }
                else
                {
                    label.normal.textColor = CellInk;
                    UiText.Label(inner, ResolveOption(question.Options[o]), label);
                }

                // The whole lane is tappable, and the sign with its posts too.
                Tap(new Rect(area.center.x + (((float)o / count - 0.5f) * bottomWidth), area.y, bottomWidth / count, area.height), new TapAction { Option = o + 1 });
                // The enlarged sign rectangle reaches down to the road row. Its index is clamped,
                // so any options beyond _gateSigns.Length overwrite the last entry.
                _gateSigns[Mathf.Min(o, _gateSigns.Length - 1)] = new Rect(sign.x - 12f, sign.y - 12f, sign.width + CardPad, rowY - sign.y + 12f);

                // Stars show only over the correct gate, during the first RightPopTime seconds of
                // the Right step.
                if (answered && o == question.Answer && game.Current == ChoiceGame.Step.Right && gateElapsed < RightPopTime)
                {
                    GateStars(new Vector2(gateX, postTop), gateElapsed, runScale);
                }
            }

            for (int g = 0; g < Mathf.Min(count, _gateSigns.Length); g++)
            {
                // The sign rectangles are registered after every lane tap.
                Tap(_gateSigns[g], new TapAction { Option = g + 1 });
            }

            // The runner at a fixed depth, sliding over to its lane.
            float runnerDepth = RightPopTime;
            // The runner targets the chosen lane once it is answered and valid, and the selected
            // lane otherwise, clamped to a real lane.
            float runnerX = LaneX(Mathf.Clamp(answered && game.Chosen >= 0 ? game.Chosen : game.Selected, 0, count - 1), runnerDepth);
            // NaN marks that no position has been stored yet. While asking, the runner snaps to
            // its lane, so smoothing happens only after an answer.
            if (float.IsNaN(_gatesRunnerX) || game.Current == ChoiceGame.Step.Asking)
            {
                _gatesRunnerX = runnerX;
            }

            // The factor 1 − e^(−16·dt) makes the slide independent of frame rate. At 60 fps it
            // closes about 23% of the gap each frame.
            _gatesRunnerX = Mathf.Lerp(_gatesRunnerX, runnerX, 1f - Mathf.Exp(-16f * Time.unscaledDeltaTime));
            // In the Wrong step the runner shakes for 0.6 s at 40 rad/s, with an amplitude of 10 ×
            // (0.6 − t). At t = 0.1 the amplitude is 5 px.
            float shake = answered && game.Current == ChoiceGame.Step.Wrong && gateElapsed < 0.6f
                ? Mathf.Sin(gateElapsed * 40f) * 10f * (0.6f - gateElapsed)
                : 0f;
            // The runner is scaled by the area height over 420, capped at full size.
            DrawRunner(new Vector2(_gatesRunnerX + shake, YAt(runnerDepth)), Mathf.Min(1f, area.height / 420f), asking);

            // The key that confirms the choice, shown above the runner.
            if (asking)
            {
                string press = KeyText("input.use");
                float width = _chip.CalcSize(new GUIContent(press)).x + CardPad;
                // The key hint is centred on the runner's smoothed x and raised above it by
                // LineHeight, using the same scale as the runner.
                Rect chip = new Rect(_gatesRunnerX - (width / 2f), YAt(runnerDepth) - (LineHeight * Mathf.Min(1f, area.height / 420f)), width, PictureNameHeight);
                Panel(chip, Chip, false);
                UiText.Label(chip, press, _chip);
            }
        }
    }
}
