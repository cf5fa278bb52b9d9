/*
 * Draws the play area for two mini-games with Unity's immediate-mode GUI: a drum-and-bell
 * tap-counting game and a game where numbered blocks fall into columns. DrawDrum uses sprite art
 * when it is available and otherwise hands the whole frame to DrawDrumPlain. Both drum views lay
 * pads out side by side, show taps as dots, light the pad that is sounding or was just struck, and
 * register each pad tap as option pad + 1. The art view keeps per-pad timestamps in the _drum
 * arrays across frames to time its pop, squash and swing effects. DrawFallPlain draws the
 * question, the last sum, a timer and a five-column board.
 */
using System.Collections.Generic;
using DralaRia.MiniGames.Drum;
using DralaRia.MiniGames.Fall;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>
        /// Plain drum view, drawn each GUI pass from the game's current step; it only reads game
        /// state, and input goes back through Tap actions.
        /// </summary>
        void DrawDrumPlain(Rect body, DrumGame game, ActivityController activity)
        {
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            var round = game.Round;
            // Nothing below the status and progress is drawn before a round exists or during the
            // Waiting and Done steps.
            if (round == null || game.Current == DrumGame.Step.Waiting || game.Current == DrumGame.Step.Done) return;
            var tapping = game.Current == DrumGame.Step.Playing;
            var reveal = game.Current == DrumGame.Step.Wrong;
            var y = body.y + 84f;
            // Both sides are evaluated, and the bar only appears while tapping in a timed round.
            if (game.TimeLimit > 0 & tapping)
            {
                // Fraction of time left, e.g. 2.5 left of 10 gives 0.25, below 0.3, so the fill
                // turns the Wrong colour; the fill never gets narrower than 12 while any time
                // remains.
                var frac = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new Rect(body.x + 80f, y, body.width - 160f, 12f), new Color(1f, 1f, 1f, 0.12f), shadow: false);
                if (frac > 0) Panel(new Rect(body.x + 80f, y, Mathf.Max(12f, (body.width - 160f) * frac), 12f), frac < 0.3f ? Wrong : Sun, shadow: false);
            }
            y += 24f;
            // The stage is at least 240 tall and otherwise leaves 64 under it for the button row
            // plus a 16 margin.
            var stage = new Rect(body.x + 16f, y, body.width - 32f, Mathf.Max(240f, body.yMax - y - 64f - 16f));
            var pads = round.Pads;
            var gap = 24f;
            // Pads share the stage width minus 24-unit gaps, capped at 460; e.g. stage width 1000
            // with 2 pads gives (1000 - 24) / 2 = 488, capped to 460.
            var padWidth = Mathf.Min((stage.width - gap * (pads - 1)) / pads, 460f);
            // Centres the whole row: with 2 pads of 460 the row is 944 wide, so it starts 472 left
            // of the stage centre.
            var left = stage.center.x - (padWidth * pads + gap * (pads - 1)) / 2f;
            // The keyboard cursor frame is only shown while tapping, without live touch input, and
            // when there is more than one pad to choose between.
            var showCursor = tapping && !Controls.TouchControls.Live && pads > 1;
            var sounding = game.Sounding;
            for (var pad = 0; pad < pads; pad++)
            {
                var card = new Rect(left + pad * (padWidth + gap), stage.y, padWidth, stage.height);
                var frame = showCursor && game.Cursor == pad ? Sun : new Color(1f, 1f, 1f, 0.22f);
                Panel(new Rect(card.x - 5f, card.y - 5f, card.width + 10f, card.height + 10f), frame, shadow: true);
                Panel(card, new Color(0.14f, 0.16f, 0.24f, 0.96f), shadow: false);
                // In the Wrong step the dots show game.Counted(pad) instead of the player's taps.
                var count = reveal ? game.Counted(pad) : game.Taps[pad];
                var dotsHeight = Mathf.Min(card.height * 0.24f, 96f);
                var dots = new Rect(card.x + 10f, card.y + 8f, card.width - 20f, dotsHeight);
                const int perRow = 8;
                // Dots are sized so 8 fit across with 4-unit spacing and two rows fit the dot
                // strip with 6-unit spacing.
                var dotSize = Mathf.Min((dots.width - 4f * (perRow - 1)) / perRow, (dots.height - 6f) / 2f);
                for (var dot = 0; dot < count; dot++)
                {
                    // The dot index wraps every 8: dot 10 lands in column 2 of row 1.
                    var dotX = dots.center.x - (perRow * (dotSize + 4f) - 4f) / 2f + dot % perRow * (dotSize + 4f);
                    var dotY = dots.y + dot / perRow * (dotSize + 6f);
                    Dot(new Rect(dotX, dotY, dotSize, dotSize), reveal ? Done : Sun);
                }
                // The answer strip only takes space during the reveal; otherwise the art area gets
                // the full height.
                var answerHeight = reveal ? Mathf.Min(card.height * 0.2f, 64f) : 0f;
                if (reveal && game.ShowingAnswer)
                {
                    var right = round.Count(pad).ToString();
                    var tappedText = game.Taps[pad].ToString();
                    var answer = new Rect(card.x + 8f, card.yMax - answerHeight - 6f, card.width - 16f, answerHeight);
                    var answerStyle = new GUIStyle(_resultTitle) { fontSize = 44, alignment = TextAnchor.MiddleCenter };
                    answerStyle.normal.textColor = Done;
                    // A matching count or a timeout shows just the right number; otherwise the
                    // right number fills the left half in Done colour and the tapped number the
                    // right half in Wrong colour.
                    if (game.Taps[pad] == round.Count(pad) || game.TimedOut)
                    {
                        UiText.Label(answer, right, answerStyle);
                    }
                    else
                    {
                        UiText.Label(new Rect(answer.x, answer.y, answer.width / 2f, answer.height), right, answerStyle);
                        var wrongStyle = new GUIStyle(answerStyle);
                        wrongStyle.normal.textColor = Wrong;
                        UiText.Label(new Rect(answer.center.x, answer.y, answer.width / 2f, answer.height), tappedText, wrongStyle);
                    }
                }
                var art = new Rect(card.x + 12f, dots.yMax + 6f, card.width - 24f, card.yMax - dots.yMax - answerHeight - 18f);
                // && binds tighter than ||, so a pad is lit while the game sounds it, or for 0.12
                // after the player strikes it during tapping.
                var lit = sounding == pad || tapping && game.Struck == pad && game.SinceStruck < 0.12;
                // A lit icon grows from 0.86 to 0.98 of the art box.
                var size = Mathf.Min(art.width, art.height) * (lit ? 0.98f : 0.86f);
                var icon = new Rect(art.center.x - size / 2f, art.center.y - size / 2f, size, size);
                // Pad 0 is drawn as a drum, and every other pad is drawn as a bell.
                if (pad == 0)
                {
                    Dot(icon, DrumWood);
                    Dot(new Rect(icon.x + size * 0.09f, icon.y + size * 0.09f, size * 0.82f, size * 0.82f), lit ? Color.white : DrumSkin);
                    Dot(new Rect(icon.center.x - size * 0.07f, icon.center.y - size * 0.07f, size * 0.14f, size * 0.14f), new Color(0.72f, 0.36f, 0.2f, 0.35f));
                }
                else
                {
                    Dot(new Rect(icon.x + size * 0.14f, icon.y + size * 0.04f, size * 0.72f, size * 0.72f), lit ? Color.white : DrumBell);
                    Bar(new Rect(icon.x + size * 0.14f, icon.y + size * 0.4f, size * 0.72f, size * 0.36f), lit ? Color.white : DrumBell);
                    Panel(new Rect(icon.x + size * 0.04f, icon.y + size * 0.72f, size * 0.92f, size * 0.12f), DrumBellDark, shadow: false);
                    Dot(new Rect(icon.center.x - size * 0.08f, icon.y + size * 0.82f, size * 0.16f, size * 0.16f), DrumBellDark);
                }
                // Tap options are 1-based, so pad 0 sends option 1.
                if (tapping) Tap(card, new Controls.TapAction { Option = pad + 1 });
            }
            if (!tapping) return;
            // Reads taps at indices 0 and 1, so Taps is expected to hold at least two entries.
            var anyTaps = game.Taps[0] + game.Taps[1] > 0;
            // The replay button is offered only while fewer than 2 replays have been used.
            var canReplay = game.Replays < 2;
            var labels = new List<string>();
            var options = new List<int>();
            if (anyTaps)
            {
                labels.Add(_text.Get("drum.done"));
                // Button options are 201 for done, 202 for wipe and 200 for replay; the input side
                // dispatches on these numbers.
                options.Add(201);
                labels.Add(_text.Get("drum.wipe"));
                options.Add(202);
            }
            if (canReplay)
            {
                labels.Add(_text.Get("piano.again"));
                options.Add(200);
            }
            // Total row width is every pill width plus a 20 gap between neighbours, e.g. 150 and
            // 130 give 300, so the row can be centred on the body.
            var total = 0f;
            var widths = new float[labels.Count];
            for (var index = 0; index < labels.Count; index++)
            {
                widths[index] = PillSize(null, labels[index], _choice, 52f, null);
                total += widths[index] + (index > 0 ? 20f : 0f);
            }
            var x = body.center.x - total / 2f;
            for (var index = 0; index < labels.Count; index++)
            {
                var button = new Rect(x, stage.yMax + 12f, widths[index], 52f);
                // When taps exist, the first button is done, and it is highlighted in the Done
                // colour.
                Pill(button, null, labels[index], _choice, anyTaps && index == 0 ? Done : Ink, false, null);
                Tap(button, new Controls.TapAction { Option = options[index] });
                x += widths[index] + 20f;
            }
        }

        /// <summary>
        /// Art view. Because of short-circuiting, MiniBackdrop is only called once both required
        /// sprites exist, and if any of the three checks fails the plain view is drawn instead.
        /// </summary>
        void DrawDrum(Rect body, DrumGame game, ActivityController activity)
        {
            if (MiniArt.Get(DrumArt, "drum") == null || MiniArt.Get(DrumArt, "button_done") == null || !MiniBackdrop(body, DrumArt, "background"))
            {
                DrawDrumPlain(body, game, activity);
                return;
            }
            DrawStatusArt(body, activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            var round = game.Round;
            if (round == null || game.Current == DrumGame.Step.Waiting || game.Current == DrumGame.Step.Done) return;
            var tapping = game.Current == DrumGame.Step.Playing;
            var reveal = game.Current == DrumGame.Step.Wrong;
            var now = Time.unscaledTime;
            var y = body.y + 84f;
            // StatusBelowSign may push y down so the timer clears the status sign.
            y = StatusBelowSign(body, y);
            if (game.TimeLimit > 0 & tapping)
            {
                var frac = (float)(game.TimeLeft / game.TimeLimit);
                var bar = new Rect(body.x + 80f, y, body.width - 160f, 12f);
                // The dark frame is 3 units larger on each side than the fill bar.
                Panel(new Rect(bar.x - 3f, bar.y - 3f, bar.width + 6f, bar.height + 6f), new Color(0.25f, 0.12f, 0.2f, 0.6f), shadow: false);
                if (frac > 0) Panel(new Rect(bar.x, bar.y, Mathf.Max(12f, bar.width * frac), bar.height), frac < 0.3f ? Wrong : Sun, shadow: false);
            }
            y += 24f;
            var buttonsHeight = MusicButtonsHeight;
            // The stage leaves room for the sprite button row whose height depends on orientation.
            var stage = new Rect(body.x + 16f, y, body.width - 32f, Mathf.Max(240f, body.yMax - y - buttonsHeight - 16f));
            var pads = round.Pads;
            var gap = 24f;
            var padWidth = Mathf.Min((stage.width - gap * (pads - 1)) / pads, 460f);
            var left = stage.center.x - (padWidth * pads + gap * (pads - 1)) / 2f;
            var showCursor = tapping && !Controls.TouchControls.Live && pads > 1;
            var sounding = game.Sounding;
            var emptyDot = MiniArt.Get(DrumArt, "beat_dot");
            var fullDot = MiniArt.Get(DrumArt, "beat_dot_filled");
            for (var pad = 0; pad < pads; pad++)
            {
                var card = new Rect(left + pad * (padWidth + gap), stage.y, padWidth, stage.height);
                if (showCursor && game.Cursor == pad)
                    Panel(new Rect(card.x - 6f, card.y - 6f, card.width + 12f, card.height + 12f), new Color(Sun.r, Sun.g, Sun.b, 0.28f), shadow: true);
                var count = reveal ? game.Counted(pad) : game.Taps[pad];
                // Only pads 0 and 1 are tracked; a rising count stamps the time so the newest dot
                // pops, while a drop such as a wipe only updates the seen value.
                if (pad < 2 && count != _drumCountSeen[pad])
                {
                    if (count > _drumCountSeen[pad]) _drumCountAt[pad] = now;
                    _drumCountSeen[pad] = count;
                }
                var dotsHeight = Mathf.Min(card.height * 0.24f, 96f);
                var dots = new Rect(card.x + 10f, card.y + 8f, card.width - 20f, dotsHeight);
                var dotSize = Mathf.Min((dots.width - 28f) / 8f, (dots.height - 6f) / 2f);
                // Rows is the count divided by 8, rounded up, with a minimum of 1, e.g. 9 dots
                // give 2 rows.
                var rows = Mathf.Max(1, (count + 8 - 1) / 8);
                // At least 8 slots and at most 16 are drawn; e.g. a count of 3 draws 3 filled dots
                // and 5 empty ones to complete the first row.
                for (var dot = 0; dot < Mathf.Max(count, 8) && dot < 16; dot++)
                {
                    if (dot >= count && dot >= rows * 8) break;
                    var dotX = dots.center.x - (8f * (dotSize + 4f) - 4f) / 2f + dot % 8 * (dotSize + 4f);
                    var dotY = dots.y + dot / 8 * (dotSize + 6f);
                    var filled = dot < count;
                    var sprite = filled ? fullDot : emptyDot;
                    // The newest filled dot scales through EaseOutBack over 0.2 after its count
                    // rose; at 0.1 the input to the curve is 0.5.
                    var pop = filled && dot == count - 1 && pad < 2 ? EaseOutBack(Mathf.Clamp01((now - _drumCountAt[pad]) / 0.2f)) : 1f;
                    // The dot is shrunk around its own centre by the pop factor, so it grows in
                    // place rather than from a corner.
                    if (sprite != null)
                        ArtSprite(new Rect(dotX + dotSize * (1f - pop) / 2f, dotY + dotSize * (1f - pop) / 2f, dotSize * pop, dotSize * pop), sprite,
                            filled ? (reveal ? new Color(0.55f, 1f, 0.55f) : new Color(1f, 0.85f, 0.35f)) : new Color(1f, 1f, 1f, 0.7f));
                }
                var answerHeight = reveal ? Mathf.Min(card.height * 0.2f, 64f) : 0f;
                if (reveal && game.ShowingAnswer)
                {
                    var right = round.Count(pad).ToString();
                    var tappedText = game.Taps[pad].ToString();
                    var answer = new Rect(card.x + 8f, card.yMax - answerHeight - 6f, card.width - 16f, answerHeight);
                    if (game.Taps[pad] == round.Count(pad) || game.TimedOut)
                    {
                        OutlinedLabel(answer, right, 44, Done);
                    }
                    else
                    {
                        OutlinedLabel(new Rect(answer.x, answer.y, answer.width / 2f, answer.height), right, 44, Done);
                        OutlinedLabel(new Rect(answer.center.x, answer.y, answer.width / 2f, answer.height), tappedText, 44, Wrong);
                    }
                }
                var art = new Rect(card.x + 12f, dots.yMax + 6f, card.width - 24f, card.yMax - dots.yMax - answerHeight - 18f);
                var lit = sounding == pad || tapping && game.Struck == pad && game.SinceStruck < 0.12;
                var size = Mathf.Min(art.width, art.height) * 0.9f;
                if (pad < 2)
                {
                    // The hit time is stamped only when lit turns on, so holding a lit state does
                    // not restart the animation.
                    if (lit && !_drumWasHit[pad]) _drumHitAt[pad] = now;
                    _drumWasHit[pad] = lit;
                }
                // Pads past the first two have no stored timestamps and are treated as hit 10
                // units ago, which keeps them at rest.
                var sinceHit = pad < 2 ? now - _drumHitAt[pad] : 10f;
                if (pad == 0)
                {
                    // Falls back to the plain drum sprite when no playing sprite exists; a running
                    // drum_hit frame sequence then overrides either.
                    var drum = MiniArt.Get(DrumArt, lit ? "drum_playing" : "drum") ?? MiniArt.Get(DrumArt, "drum");
                    if (ArtFramePlaying(DrumArt, "drum_hit", sinceHit, 14f))
                        drum = ArtFrame(DrumArt, "drum_hit", sinceHit, 14f, false) ?? drum;
                    // Height follows the sprite's aspect ratio, and the offset bottom-aligns the
                    // drum inside the square art box.
                    var drumHeight = size * drum.height / drum.width;
                    var place = new Rect(art.center.x - size / 2f, art.center.y - size / 2f + (size - drumHeight), size, drumHeight);
                    // Squash is anchored at the bottom centre: width scales by 1 + squash and
                    // height by 1 - squash, so the drum flattens on impact.
                    var squash = 0.1f * Wobble(sinceHit, 4f, 8f);
                    ArtSquash(place, drum, new Vector2(place.center.x, place.yMax), 1f + squash, 1f - squash, 0f, Color.white);
                    // Once is keyed by the hit timestamp, so each hit bursts sparkles a single
                    // time even though the frame redraws.
                    if (sinceHit < 0.1f && Once("drum.beat", _drumHitAt[pad]))
                        Burst(Bits.Sparkles, new Vector2(place.center.x, place.y + drumHeight * 0.2f), 4, size * 0.08f, Sun, size / 200f);
                }
                else
                {
                    var bell = MiniArt.Get(DrumArt, "hand_bell");
                    if (bell != null)
                    {
                        var bellHeight = size;
                        var bellWidth = bellHeight * bell.width / bell.height;
                        // Swing is a damped sine: 0 at the moment of the hit, then oscillating and
                        // decaying by e^(-4t).
                        var swing = 18f * Mathf.Sin(sinceHit * 22f) * Mathf.Exp(-sinceHit * 4f);
                        var place = new Rect(art.center.x - bellWidth / 2f, art.center.y - bellHeight / 2f, bellWidth, bellHeight);
                        // The pivot sits 15% below the top of the bell, so it rocks from its
                        // handle.
                        ArtSpriteTurned(place, bell, new Vector2(place.center.x, place.y + bellHeight * 0.15f), swing, Color.white);
                        if (sinceHit < 0.1f && Once("drum.bell", _drumHitAt[pad]))
                            Burst(Bits.Sparkles, new Vector2(place.center.x, place.yMax - bellHeight * 0.15f), 4, size * 0.08f, Sun, size / 200f);
                    }
                }
                if (tapping) Tap(card, new Controls.TapAction { Option = pad + 1 });
            }
            // Particle bits are drawn after all pads so sparkles appear on top.
            DrawBits();
            if (!tapping) return;
            var anyTaps = game.Taps[0] + game.Taps[1] > 0;
            // Each entry holds the sprite key, the label text and the option number sent when it
            // is tapped.
            var buttons = new List<(string, string, int)>();
            if (anyTaps)
            {
                buttons.Add(("button_done", _text.Get("drum.done"), 201));
                buttons.Add(("button_wipe", _text.Get("drum.wipe"), 202));
            }
            if (game.Replays < 2)
                buttons.Add(("button_listen", _text.Get("piano.again"), 200));
            MusicButtons(DrumArt, new Rect(body.x, stage.yMax + 10f, body.width, buttonsHeight), buttons);
        }

        /// <summary>
        /// The button row is taller in upright orientation.
        /// </summary>
        float MusicButtonsHeight => _upright ? 120f : 100f;

        /// <summary>
        /// Lays out sprite buttons in equal slots centred on the area; e.g. width 900 with 3
        /// buttons gives slots of 220 starting 330 left of centre, and each icon is area height
        /// minus 34 to leave room for the label.
        /// </summary>
        void MusicButtons(string set, Rect area, List<(string Art, string Label, int Option)> list)
        {
            if (list.Count == 0) return;
            var iconSize = area.height - 34f;
            var slot = Mathf.Min(220f, area.width / list.Count);
            var left = area.center.x - slot * list.Count / 2f;
            var now = Time.unscaledTime;
            for (var index = 0; index < list.Count; index++)
            {
                var (art, label, option) = list[index];
                var sprite = MiniArt.Get(set, art);
                var middle = left + slot * (index + 0.5f);
                var icon = new Rect(middle - iconSize / 2f, area.y, iconSize, iconSize);
                // Hover pulsing only applies without live touch input, and it tests the whole slot
                // rather than just the icon.
                var hover = !Controls.TouchControls.Live && new Rect(middle - slot / 2f, area.y, slot, area.height).Contains(Event.current.mousePosition);
                var scale = hover ? 1.06f + 0.02f * Mathf.Sin(now * 6f) : 1f;
                var drawn = new Rect(icon.center.x - iconSize * scale / 2f, icon.center.y - iconSize * scale / 2f, iconSize * scale, iconSize * scale);
                if (sprite != null) ArtSprite(drawn, sprite, Color.white);
                else Dot(icon, Ink);
                OutlinedLabel(new Rect(middle - slot / 2f + 4f, icon.yMax + 2f, slot - 8f, 30f), label, 22, Color.white);
                Tap(new Rect(middle - slot / 2f + 4f, area.y, slot - 8f, area.height), new Controls.TapAction { Option = option });
            }
        }

        /// <summary>
        /// Plain falling-block view: question panel, result line, optional timer, then a 5-column
        /// by 6-row board with the falling block on top.
        /// </summary>
        void DrawFallPlain(Rect body, FallGame game, ActivityController activity)
        {
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            if (game.Current == FallGame.Step.Waiting || game.Current == FallGame.Step.Done) return;
            // Styles are built once from _resultTitle and reused on later frames.
            if (_catchAsk == null) _catchAsk = new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            if (_cellText == null) _cellText = new GUIStyle(_resultTitle) { fontSize = 34 };
            var falling = game.Current == FallGame.Step.Falling;
            var y = body.y + 70f;
            var ask = _text.Format("fall.ask", game.Total.ToString(), game.Made.ToString(), 4.ToString());
            var bad = new Rect(body.x + 30f, y, body.width - 60f, _upright ? 130f : 84f);
            Panel(new Rect(bad.x - 5f, bad.y - 5f, bad.width + 10f, bad.height + 10f), Sun, true);
            Panel(bad, Ink, shadow: false);
            var goalBox = new Rect(bad.x + 16f, bad.y + 4f, bad.width - 32f, bad.height - 8f);
            UiText.Label(goalBox, ask, FitStyle(_catchAsk, ask, goalBox));
            y = bad.yMax + 8f;
            // The ternary has lowest precedence: while falling and not moving it shows only the go
            // text; otherwise the last sum, e.g. 3 + 4 = 7 when LastBelow is 3, is followed by the
            // slips count out of 3.
            var result = !game.Moving & falling
                ? _text.Get("fall.go")
                : (game.LastBelow > 0 ? game.LastBelow + " + " + game.LastFallen + " = " + (game.LastBelow + game.LastFallen) + "     " : string.Empty)
                + _text.Format("fall.slips", game.Slips.ToString(), 3.ToString());
            var sum = new Rect(body.x + 30f, y, body.width - 60f, PictureNameHeight);
            var sumStyle = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 24 };
            // The sum turns red while the last landing missed and the game is still moving.
            if (game.LastBelow > 0 && !game.LastMade && game.Moving) sumStyle.normal.textColor = Wrong;
            UiText.Label(sum, result, FitStyle(sumStyle, result, sum));
            y = sum.yMax + 6f;
            if (game.TimeLimit > 0)
            {
                var frac = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new Rect(body.x + 80f, y, body.width - 160f, 12f), new Color(1f, 1f, 1f, MergeSlideTime), shadow: false);
                if (frac > 0) Panel(new Rect(body.x + 80f, y, Mathf.Max(12f, (body.width - 160f) * frac), 12f), frac < 0.3f ? Wrong : Sun, shadow: false);
                y += 20f;
            }
            var well = new Rect(body.x + 16f, y, body.width - 32f, Mathf.Max(200f, body.yMax - y - 6f));
            // Cells fit 6 rows in the height and 5 columns 1.5 cells wide in the width; e.g. a 600
            // by 480 well gives cell 80, slot 120, board 600 by 480.
            var cell = Mathf.Min(well.height / 6f, well.width / 5f / 1.5f);
            var slot = cell * 1.5f;
            var board = new Rect(well.center.x - slot * 5f / 2f, well.y + (well.height - cell * 6f) / 2f,
                slot * 5f, cell * 6f);
            Panel(new Rect(board.x - 6f, board.y - 6f, board.width + 12f, board.height + 12f), Ink, shadow: true);
            // The number font is half a cell, clamped between 18 and 48.
            var numberStyle = new GUIStyle(_cellText) { alignment = TextAnchor.MiddleCenter, fontSize = Mathf.Clamp(Mathf.RoundToInt(cell * 0.5f), 18, 48) };
            numberStyle.normal.textColor = CellInk;
            for (var column = 0; column < 5; column++)
            {
                var cellRect = new Rect(board.x + column * slot, board.y, slot, board.height);
                Bar(new Rect(cellRect.x + 2f, cellRect.y + 2f, cellRect.width - 4f, cellRect.height - 4f),
                    falling && column == game.Column ? new Color(1f, 1f, 1f, 0.16f) : new Color(1f, 1f, 1f, 0.07f));
                var heap = game.Piles[column];
                // Pile entries stack from the bottom, with index 0 lowest, and only the first 6
                // are drawn.
                for (var row = 0; row < heap.Count && row < 6; row++)
                {
                    var tile = new Rect(cellRect.x + 5f, board.yMax - (row + 1) * cell + 4f, slot - 10f, cell - 8f);
                    Panel(tile, new Color(0.97f, 0.95f, 0.86f), shadow: false);
                    UiText.Label(tile, heap[row].ToString(), numberStyle);
                }
                // Column taps send 1-based options while a block is falling.
                if (falling) Tap(cellRect, new Controls.TapAction { Option = column + 1 });
            }
            if (falling && game.Block > 0)
            {
                // The falling block sits at game.Column, with game.Row counted down from the top
                // of the board.
                var block = new Rect(board.x + game.Column * slot + 5f, board.y + game.Row * cell + 4f, slot - 10f, cell - 8f);
                Panel(new Rect(block.x - 4f, block.y - 4f, block.width + 8f, block.height + 8f), Sun, shadow: true);
                Panel(block, new Color(1f, 0.97f, 0.8f), shadow: false);
                UiText.Label(block, game.Block.ToString(), numberStyle);
            }
        }
    }
}
