/*
 * Draws the catch mini-game into an IMGUI body rect each frame, reading all of its state from a
 * CatchGame: status and progress first, then a prompt sign, and then either the study view, an
 * open-sky route of rising balloons, or three water lanes of swimming answer boards. When the
 * catch art and backdrop load, the water route switches to art drawing, and TrackCatch runs before
 * the boards to keep per-round arrays that spot new catches, pointer moves and step changes for
 * sounds and for DrawCatchEffects. The sky route keeps its own per-round pop arrays in the same
 * way. Answers register tap areas whose options are numbered from one.
 */
using System;
using DralaRia.Dialogue;
using DralaRia.Content;
using DralaRia.Feedback;
using DralaRia.Game.Controls;
using DralaRia.Game.Player;
using DralaRia.Progression;
using DralaRia.MiniGames;
using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.Piano;
using DralaRia.Missions;
using DralaRia.Persistence;
using DralaRia.Stats;
using UnityEngine;
using UnityEngine.InputSystem.UI;

namespace DralaRia.Game.UI;

public sealed partial class GreyboxHud : MonoBehaviour
{
    // Catch presentation sizes, timings and fades.
    private const float CatchBarHeight = 12f, CatchTopGap = 70f, CatchColumnInset = 80f;
    private const float CatchRowHint = 30f, CatchRowHeight = 112f, CatchSceneGap = 20f, CatchSceneInset = 40f;
    private const int CatchTextSize = 34, CatchAskSize = 38, CatchClueSize = 28;
    private const float CatchSceneFloor = 180f;
    private const float CatchSwayPeriod = 3f, CatchSwayPitch = 1.7f, CatchSwayDepth = 4f;
    private const float CatchWrongAlpha = 0.35f, CatchSunMark = 0.5f;
    private const float CatchSpotWidth = 0.84f, CatchSpotHeight = 1.24f;
    private const float CatchFloatMin = 18f, CatchFitStep = 2f;
    private const float CatchBalloon = 170f, CatchBalloonCap = 0.62f, CatchBalloonLift = 1.15f;
    private const float CatchAnchor = 26f;
    private const float CatchBoomPop = 0.18f, CatchBoomFade = 0.3f;
    private const float CatchTallScale = 1.05f, CatchArtSlimMax = 0.82f;

    private void DrawCatch(Rect body, CatchGame game, ActivityController activity)
    {
        // Art is used only when the orange fish texture exists, and in scene 1 only for wide
        // rounds, because plain scene 1 rounds go to the sky route. If the backdrop then fails to
        // draw, arted falls back to false and the whole frame uses plain shapes.
        bool arted = MiniArt.Get(CatchArt, "fish_orange") != null && (game.Scene != 1 || (game.Round != null && game.Round.Wide));
        if (arted)
        {
            arted = MiniBackdrop(body, CatchArt, "background");
        }
        DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
        DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
        CatchRound round = game.Round;
        // Status and progress still draw when there is no round or while waiting or done; only the
        // prompt and the scene are skipped.
        if (round == null || game.Current == CatchGame.Step.Waiting || game.Current == CatchGame.Step.Done)
        {
            return;
        }

        // Both styles are built once from _resultTitle and cached in fields for later frames.
        _cellText ??= new GUIStyle(_resultTitle) { fontSize = CatchTextSize };
        _catchAsk ??= new GUIStyle(_resultTitle) { fontSize = CatchAskSize, wordWrap = true, alignment = TextAnchor.MiddleCenter };
        bool wells = game.Current == CatchGame.Step.Fishing;
        float y = body.y + CatchTopGap;
        bool studying = game.Current == CatchGame.Step.Studying;
        // In the study step, a study key, when present, replaces the round's prompt text.
        string ask = studying && !string.IsNullOrEmpty(round.StudyKey)
            ? _text.Get(round.StudyKey)
            : Resolve(round.PromptKey, round.PromptArgs);
        // Prompts longer than ConfettiCount characters get the taller base panel, with separate
        // heights for upright and wide screens.
        bool long_ = ask != null && ask.Length > ConfettiCount;
        Rect panel = new(body.x + 30f, y, body.width - 60f, _upright ? (long_ ? 170f : 120f) : (long_ ? CatchRowHeight : 84f));
        GUIStyle high = new(_catchAsk) { fontSize = CatchClueSize };
        // The panel only grows. The prompt is measured at the smaller clue size plus 20 px, and
        // that height is capped at 260 when upright or LineHeight otherwise, so a very long prompt
        // cannot push the scene off the body.
        panel.height = Mathf.Max(
            panel.height,
            Mathf.Min(high.CalcHeight(new GUIContent(ask ?? string.Empty), panel.width - 32f) + 20f, _upright ? 260f : LineHeight));
        GUIStyle askStyle = _catchAsk;
        if (arted)
        {
            Panel(new Rect(panel.x - 7f, panel.y - 7f, panel.width + 14f, panel.height + 14f), SignWood, true);
            Panel(panel, SignPaper);
            askStyle = new GUIStyle(_catchAsk) { normal = { textColor = SignInk } };
        }
        else
        {
            Panel(new Rect(panel.x - 5f, panel.y - 5f, panel.width + 10f, panel.height + 10f), Sun, true);
            Panel(panel, Ink);
        }
        Rect text = new(panel.x + 16f, panel.y + 4f, panel.width - 32f, panel.height - 8f);
        // A swatch colour adds a square chip on the right, panel.height - 12 on a side. With a 120
        // px panel the chip is 108 px, and the text loses 128 px of width so it does not run under
        // the chip.
        if (round.Swatch != null && ColorUtility.TryParseHtmlString(round.Swatch, out Color swatch))
        {
            Rect chip = new(panel.xMax - panel.height - 4f, panel.y + 6f, panel.height - 12f, panel.height - 12f);
            Panel(new Rect(chip.x - 4f, chip.y - 4f, chip.width + 8f, chip.height + 8f), Color.white, true);
            Panel(chip, swatch);
            text.width -= panel.height + 8f;
        }

        // FitStyle gets the final text rect, after any chip cut, so the prompt is fitted to the
        // space it really has.
        UiText.Label(text, ask, FitStyle(askStyle, ask, text));
        y = panel.yMax + CatchBarHeight;
        if (studying)
        {
            // The study view takes the rest of the body, at least CatchSceneFloor tall, and
            // returns before the count, timer and boards.
            DrawCatchStudy(new Rect(body.x + CatchSceneGap, y, body.width - CatchSceneInset, Mathf.Max(CatchSceneFloor, body.yMax - y - 6f)), game);
            return;
        }
        // The remaining count shows only while fishing.
        if (wells)
        {
            string count = _text.Format("catch.left", game.Left);
            GUIStyle small = new(_small) { alignment = TextAnchor.MiddleCenter };
            if (arted)
            {
                small.normal.textColor = Color.white;
                // The pill is the text width plus 44 px of padding, capped at the body width less
                // 60, and centred over the body.
                float pillW = Mathf.Min(body.width - 60f, small.CalcSize(new GUIContent(count)).x + 44f);
                Rect pill = new(body.center.x - pillW / 2f, y - 2f, pillW, PictureNameHeight);
                Panel(pill, new Color(0.05f, 0.25f, 0.4f, 0.72f));
                UiText.Label(pill, count, small);
            }
            else
            {
                UiText.Label(new Rect(body.x + 30f, y, body.width - 60f, CatchRowHint), count, small);
            }
        }
        // The row is stepped over even when no count is drawn, so the timer and sea keep the same
        // place across steps.
        y += PictureNameHeight;
        if (game.TimeLimit > 0)
        {
            // A TimeLimit above zero both marks a timed round and keeps this division from
            // dividing by zero; 6 s left of 20 gives 0.3.
            float left = (float)(game.TimeLeft / game.TimeLimit);
            Panel(new Rect(body.x + CatchColumnInset, y, body.width - BottomLeftBlock, CatchBarHeight), new Color(1, 1, 1, MergeSlideTime));
            if (left > 0)
            {
                // While any time remains, the fill is at least CatchBarHeight wide. It turns Wrong
                // below 0.3: 6 of 20 stays Sun, while 5 of 20 (0.25) turns Wrong.
                Panel(new Rect(body.x + CatchColumnInset, y, Mathf.Max(CatchBarHeight, (body.width - BottomLeftBlock) * left), CatchBarHeight), left < 0.3f ? Wrong : Sun);
            }
            y += 20f;
        }
        Rect sea = new(body.x + CatchSceneGap, y, body.width - CatchSceneInset, Mathf.Max(CatchSceneFloor, body.yMax - y - 6f));
        // Non-wide rounds in scene 1 leave the water for the sky route, matching the art check at
        // the top, which never arts them.
        if (game.Scene == 1 && !round.Wide)
        {
            DrawCatchSky(sea, game, wells);
            return;
        }
        // The sea is split into three equal lanes, and t is a pixel offset that grows by 18 per
        // second of unscaled time for the foam dashes.
        float lanes = sea.height / 3f;
        float t = Time.unscaledTime * 18f;
        // Arted rounds lay only foam seams and bubbles over the backdrop;
        // plain rounds get striped rows with drifting foam dashes.
        if (arted)
        {
            DrawCatchWater(sea, lanes);
        }
        else
        {
            Panel(sea, PierDeep, true);
        }
        // The loop condition skips every stripe when arted, since DrawCatchWater has already laid
        // its seams over the backdrop.
        for (int i = 0; i < 3 && !arted; i++)
        {
            Rect row = new(sea.x + 4f, sea.y + i * lanes + 3f, sea.width - 8f, lanes - 6f);
            Bar(row, i % 2 == 0 ? PierWater : new Color(0.13f, 0.45f, 0.77f));
            for (int w = 0; w < 6; w++)
            {
                // Even rows drift one way and odd rows the other. Mathf.Repeat wraps each 44 px
                // dash inside row.width - 60, and w % 2 alternates dashes between the top and
                // bottom of the row.
                float wave = Mathf.Repeat(w * row.width / 6f + (i % 2 == 0 ? t : -t), row.width - 60f);
                Bar(new Rect(row.x + wave, row.y + 10f + w % 2 * (row.height - 26f), 44f, 4f), new Color(1, 1, 1, MoleDizzy));
            }
        }

        // Wide rounds get wider cards, up to 420 px or 30% of the sea; others go up to 240 px or
        // 22%. Card height also stays CardDot below a lane.
        float cardW = round.Wide ? Mathf.Min(420f, sea.width * 0.3f) : Mathf.Min(240f, sea.width * 0.22f);
        float cardH = Mathf.Min(_upright ? 110f : 92f, lanes - CardDot);
        // The keyboard pointer is shown only while fishing and without live touch controls.
        bool live = wells && !TouchControls.Live;
        if (arted)
        {
            // TrackCatch runs before the loop so its arrays, _catchSpots included, are sized for
            // this round before the loop writes into them.
            TrackCatch(game, round.Fish.Count);
        }
        for (int i = 0; i < round.Fish.Count; i++)
        {
            // Caught boards are hidden while fishing but drawn again in the other steps, where
            // right answers and the mistake get their rims.
            if (game.Caught[i] && wells)
            {
                continue;
            }

            float pos = (float)game.PositionOf(i);
            // PositionOf runs from 0 to 1 across the run. At 0 the card centre sits half a card
            // plus 8 px in from the left edge, and at 1 the same distance in from the right.
            float x = sea.x + cardW / 2f + 8f + pos * (sea.width - cardW - 16f);
            float rowMid = sea.y + (game.Lane[i] + 0.5f) * lanes;
            // Boards fade in and out at the ends of their run; faint ones take no taps.
            float alpha = wells ? Mathf.Clamp01(Mathf.Min(pos, 1f - pos) / 0.05f) : 1f;
            // The fade ramps over the first and last 5% of the run, so pos 0.02 draws at 0.4. At
            // 0.01 or less the board is skipped along with its tap area.
            if (alpha <= 0.01f)
            {
                continue;
            }

            bool right = round.Fish[i].Good;
            // Outside fishing, wrong answers the player did not pick are dimmed to
            // CatchWrongAlpha, while the picked mistake stays fully visible.
            if (!wells && !right && i != game.Mistake)
            {
                alpha *= CatchWrongAlpha;
            }

            float bob = wells ? Mathf.Sin(Time.unscaledTime * CatchSwayPeriod + i * CatchSwayPitch) * CatchSwayDepth : 0f;
            Rect card = new(x - cardW / 2f, rowMid - cardH / 2f + bob, cardW, cardH);
            // Rims follow a priority: the mistake in Wrong, then right answers in Done once
            // fishing ends, then the keyboard selection in Sun, and otherwise a faint white.
            Color rim = i == game.Mistake ? Wrong
                : (!wells && right ? Done
                    : (live && i == game.Selected ? Sun : new Color(1, 1, 1, CatchWrongAlpha)));

            Color colorBefore = GUI.color;
            // Scaling the alpha of GUI.color fades every piece drawn for this board; the colour is
            // put back before the tap area is added.
            GUI.color = new Color(colorBefore.r, colorBefore.g, colorBefore.b, colorBefore.a * alpha);

            // Labels starting with "#" are treated as colour answers rather than words.
            bool asImage = round.Fish[i].Label != null && round.Fish[i].Label.StartsWith("#");
            if (arted)
            {
                // Remember where each board is so a catch can start from there.
                _catchSpots[i] = card.center;
                // The halo is drawn only when the rim differs from the default faint white, that
                // is, for the mistake, a revealed right answer or the selected board.
                if (rim != new Color(1, 1, 1, CatchWrongAlpha)) Dot(new Rect(card.center.x - card.width * 0.42f, card.center.y - card.height * 0.62f, card.width * CatchSpotWidth, card.height * CatchSpotHeight), new Color(rim.r, rim.g, rim.b, CardPopSeconds));
            }

            // Branch order matters: wide arted rounds get a plank whatever the label, arted word
            // answers get a fish picture, and arted "#" labels that parse get a painted fish. "#"
            // labels that fail to parse fall through to the plain float or fish.
            if (arted && round.Wide)
            {
                DrawPlank(card, round.Fish[i].Label);
            }
            else if (arted && !asImage)
            {
                DrawFishArt(card, i, game.Lane[i] % 2 == 0, round.Fish[i].Label);
            }
            else if (arted && ColorUtility.TryParseHtmlString(round.Fish[i].Label, out Color paint))
            {
                DrawColourFishArt(card, i, game.Lane[i] % 2 == 0, paint);
            }
            else if (round.Wide)
            {
                DrawFloat(card, rim, round.Fish[i].Label);
            }
            else
            {
                // A plain fish takes its label's colour only when the label starts with "#" and
                // parses; otherwise it takes the palette colour by index, wrapping with the
                // modulo.
                DrawFish(card, ColorUtility.TryParseHtmlString(round.Fish[i].Label, out Color c) && round.Fish[i].Label.StartsWith("#") ? c : FishColors[i % FishColors.Length], rim, game.Lane[i] % 2 == 0, round.Fish[i].Label);
            }

            // The keyboard pointer: a hook on art, a line with a marker on plain boards.
            if (arted && live && i == game.Selected)
            {
                DrawCatchHook(sea, card);
            }
            else if (live && i == game.Selected)
            {
                // A thin line drops from the top of the sea to 6 px above the card and ends in a
                // Sun ring with an Ink centre.
                Bar(new Rect(card.center.x - 1.5f, sea.y, 3f, Mathf.Max(0f, card.y - sea.y - 6f)), new Color(1, 1, 1, RightPopTime));
                Dot(new Rect(card.center.x - 13f, card.y - 18f, CatchAnchor, CatchAnchor), Sun);
                Dot(new Rect(card.center.x - 6f, card.y - 11f, 12f, 12f), Ink);
            }

            GUI.color = colorBefore;
            // Only boards more than CatchSunMark visible take taps, on a rect padded 10 px on each
            // side. Options are i + 1, so the first board is option 1.
            if (wells && alpha > CatchSunMark)
            {
                Tap(new Rect(card.x - 10f, card.y - 10f, card.width + 20f, card.height + 20f), new TapAction { Option = i + 1 });
            }
        }
        if (arted)
        {
            // Effects come after every board, so they draw on top of them.
            DrawCatchEffects(sea, cardW, cardH, game);
        }
    }

    // The open-sky route floats balloons upward instead of boards across the water.
    private void DrawCatchSky(Rect sky, CatchGame game, bool wells)
    {
        CatchRound round = game.Round;
        Panel(sky, SkyHigh, true);
        // The lower sky fades towards the horizon in sixteen bands.
        float edge = sky.y + sky.height * BubbleRise;
        // Each band spans a sixteenth of the space from edge down to 4 px above the bottom. Band r
        // uses (r + 1) / 16, so the last band is pure SkyLow, and the extra pixel of height hides
        // seams between bands.
        float rows = (sky.yMax - 4f - edge) / 16f;
        for (int r = 0; r < 16; r++)
        {
            Bar(new Rect(sky.x + 4f, edge + r * rows, sky.width - 8f, rows + 1f), Color.Lerp(SkyHigh, SkyLow, (r + 1f) / 16f));
        }

        // Five clouds drift right at 8 px per second plus 3 more for each index. (i * 0.19) % 1
        // spreads their heights at 0, 0.19, 0.38, 0.57 and 0.76 of the usable sky, and i % 3 gives
        // three widths.
        for (int i = 0; i < 5; i++)
        {
            float size = LineHeight + i % 3 * 40f;
            float drift = Mathf.Repeat(i * sky.width / 5f + Time.unscaledTime * (8f + i * 3f), sky.width - size - 8f);
            float high = sky.y + 16f + i * 0.19f % 1f * (sky.height - 70f);
            Dot(new Rect(sky.x + 4f + drift, high, size, 38f), new Color(1, 1, 1, CardPopSeconds));
            Dot(new Rect(sky.x + 4f + drift + size * BubbleRise, high - 16f, size * 0.5f, 40f), new Color(1, 1, 1, CardPopSeconds));
        }

        float lane = sky.width / 3f;
        // Balloons are at most CatchBalloon tall and at most a third of the sky less 30. Their
        // width is the smaller of 62% of a lane and 1.15 times the height.
        float balloonH = Mathf.Min(CatchBalloon, sky.height / 3f - 30f);
        float balloonW = Mathf.Min(lane * CatchBalloonCap, balloonH * CatchBalloonLift);
        bool live = wells && !TouchControls.Live;
        float now = Time.unscaledTime;
        // Pop state is rebuilt when the round object or the answer count changes. It is seeded
        // from Caught so balloons already caught on entry never pop again.
        if (_balloonRound != round || _balloonPopped.Length != round.Fish.Count)
        {
            _balloonRound = round;
            _balloonPopped = new bool[round.Fish.Count];
            _balloonPopAt = new float[round.Fish.Count];
            _balloonPopWhere = new Vector2[round.Fish.Count];
            for (int i = 0; i < round.Fish.Count; i++)
            {
                _balloonPopped[i] = game.Caught[i];
            }
        }

        for (int i = 0; i < round.Fish.Count; i++)
        {
            bool caught = game.Caught[i];
            if (caught && !_balloonPopped[i])
            {
                // First frame the catch shows: record where the balloon was,
                // so the BOOM stays there.
                _balloonPopped[i] = true;
                _balloonPopAt[i] = now;
                float risen = (float)game.RiseOf(i);
                // The spot repeats the drawing formula below without the sideways drift, so the
                // BOOM sits on the lane centre at the height the balloon had reached.
                _balloonPopWhere[i] = new Vector2(sky.x + (game.Lane[i] + 0.5f) * lane, sky.yMax - balloonH / 2f - CatchAnchor - risen * (sky.height - balloonH - 40f));
                ArtSound.Play("fx.burst", 1f, UnityEngine.Random.Range(0.95f, 1.1f), 0.06f);
                ArtSound.Play("fx.pop", 0.7f, LinkBurstLife, 0.06f);
                // Twenty-two confetti bits burst in the balloon's palette colour, scaled with
                // balloon width but never below the given floors.
                Burst(Bits.Confetti, _balloonPopWhere[i], 22, Mathf.Max(10f, balloonW * 0.08f), FishColors[i % FishColors.Length], Mathf.Max(TouchTextBoost, balloonW / 90f));
            }

            // Caught balloons stay hidden while fishing and are drawn again outside it.
            if (caught && wells)
            {
                continue;
            }

            float rise = (float)game.RiseOf(i);
            float drift = Mathf.Sin(Time.unscaledTime * SplitTextBoost + i * 2.1f) * lane * MergeSlideTime;
            float x = sky.x + (game.Lane[i] + 0.5f) * lane + (wells ? drift : 0f);
            // Rise 0 puts the balloon centre half a balloon plus CatchAnchor above the bottom.
            // Rise 1 lifts it by the sky height less the balloon height and 40 px more.
            float y = sky.yMax - balloonH / 2f - CatchAnchor - rise * (sky.height - balloonH - 40f);
            // The fade covers the first and last 6% of the rise, so rise 0.03 draws at half
            // strength.
            float alpha = wells ? Mathf.Clamp01(Mathf.Min(rise, 1f - rise) / 0.06f) : 1f;
            if (alpha <= 0.01f)
            {
                continue;
            }

            bool right = round.Fish[i].Good;
            if (!wells && !right && i != game.Mistake)
            {
                alpha *= CatchWrongAlpha;
            }

            Rect at = new(x - balloonW / 2f, y - balloonH / 2f, balloonW, balloonH);
            Color rim = i == game.Mistake ? Wrong
                : (!wells && right ? Done
                    : (live && i == game.Selected ? Sun : new Color(1, 1, 1, 0.4f)));

            Color colorBefore = GUI.color;
            GUI.color = new Color(colorBefore.r, colorBefore.g, colorBefore.b, colorBefore.a * alpha);
            DrawBalloon(at, FishColors[i % FishColors.Length], rim, round.Fish[i].Label);
            GUI.color = colorBefore;
            if (wells && alpha > CatchSunMark)
            {
                // The tap area reaches 30 px below the balloon, 20 more than above, so the string
                // and knot count as part of the balloon.
                Tap(new Rect(at.x - 10f, at.y - 10f, at.width + 20f, at.height + 30f), new TapAction { Option = i + 1 });
            }
        }

        // Pops outlive their balloons for a short while.
        for (int i = 0; i < _balloonPopped.Length; i++)
        {
            if (!_balloonPopped[i])
            {
                continue;
            }

            // Ages below zero or past RightPopTime draw nothing. The pop flags stay set, so each
            // balloon booms at most once per round.
            float age = now - _balloonPopAt[i];
            if (age < 0 || age > RightPopTime)
            {
                continue;
            }

            DrawBoomSign(_balloonPopWhere[i], balloonW, age);
        }

        // Particles from Burst draw last, over the booms.
        DrawBits();
    }

    // The BOOM moment: starburst lines, a paint blob behind them, and an
    // outlined word that pops in, wobbles and fades away.
    private void DrawBoomSign(Vector2 at, float width, float age)
    {
        // The word grows with EaseOutBack over CatchBoomPop seconds, overshooting before it
        // settles, and fades over the last CatchBoomFade seconds before RightPopTime.
        float grow = EaseOutBack(Mathf.Clamp01(age / CatchBoomPop));
        float fade = Mathf.Clamp01((RightPopTime - age) / CatchBoomFade);
        float size = width * 1.1f * grow;
        // The earliest frames give a size under 2 px, so drawing waits until the sign is visible.
        if (size < 2f)
        {
            return;
        }

        // The tilt sits at -8 degrees with a 6 degree wobble at 18 radians per second, and the
        // wobble shrinks linearly as age nears one second.
        float tilt = -8f + 6f * Mathf.Sin(age * 18f) * (1f - age);
        // Streaks first, in two layers of alternating lengths.
        for (int i = 0; i < 8; i++)
        {
            // Eight bars 22.5 degrees apart spread over a half turn, and the second set below is
            // drawn over this one in a different colour and width.
            RotatedBar(at, size * (i % 2 == 0 ? 1.15f : RightPopTime), size * BubbleRise, tilt + i * 22.5f, new Color(0.88f, BubbleRise, 0.15f, fade));
        }

        for (int i = 0; i < 8; i++)
        {
            RotatedBar(at, size * (i % 2 == 0 ? 1f : 0.78f), size * 0.13f, tilt + i * 22.5f, new Color(1f, 0.85f, BubbleRise, fade));
        }

        // The paint blob behind the word.
        Dot(new Rect(at.x - size * 0.4f, at.y - size * 0.3f, size * LinkBurstLife, size * 0.6f), new Color(1f, RightPopTime, 0.3f, fade));
        Color colorBefore = GUI.color;
        GUI.color = new Color(colorBefore.r, colorBefore.g, colorBefore.b, colorBefore.a * fade);
        // The matrix is saved before rotating around the word's centre and restored afterwards, so
        // later GUI drawing is not tilted.
        Matrix4x4 tilted = GUI.matrix;
        GUIUtility.RotateAroundPivot(tilt, at);
        // The font size follows the sign size but stays between 18 and 48.
        OutlinedLabel(new Rect(at.x - size * 0.6f, at.y - size * 0.25f, size * TouchTextBoost, size * 0.5f), "BOOM!", Mathf.Clamp(Mathf.RoundToInt(size * DuelFlip), 18, 48), Color.white);
        GUI.matrix = tilted;
        GUI.color = colorBefore;
    }

    private void DrawBalloon(Rect at, Color color, Color rim, string label)
    {
        // The string first, then the knot, the rim, the balloon, a highlight,
        // and the answer on a paper tag of its own.
        Bar(new Rect(at.center.x - 1.5f, at.yMax - 2f, 3f, CardDot), new Color(1, 1, 1, 0.7f));
        Dot(new Rect(at.center.x - 9f, at.yMax - 8f, 18f, 14f), color);
        // The rim is a larger dot drawn before the body, so only a 6 px ring of it shows around
        // the balloon.
        Dot(new Rect(at.x - 6f, at.y - 6f, at.width + 12f, at.height + 12f), rim);
        Dot(at, color);
        Dot(new Rect(at.x + at.width * 0.18f, at.y + at.height * 0.1f, at.width * 0.22f, at.height * MoleDizzy), new Color(1, 1, 1, CardPopSeconds));
        Rect tag = new(at.x + at.width * 0.1f, at.center.y - at.height * BubbleRise, at.width * LinkBurstLife, at.height * 0.4f);
        Panel(tag, new Color(0.97f, 0.97f, 1f, 0.96f));
        Rect inner = new(tag.x + 6f, tag.y + 2f, tag.width - 12f, tag.height - 4f);
        // A copy of the fitted style is coloured, so the cached _cellText keeps its own colour.
        GUIStyle style = new(FitStyle(_cellText, label, inner)) { normal = { textColor = CellInk } };
        UiText.Label(inner, label, style);
    }

    // A wide answer without art: a paper card in its rim, the text shrinking
    // — and, for a whole word, never breaking — to fit.
    private void DrawFloat(Rect at, Color rim, string label)
    {
        // The style is cached once from _resultTitle, and each call works on a copy, so shrinking
        // never changes the cached size.
        _floatText ??= new GUIStyle(_resultTitle) { fontSize = PaddlesTapColumns, wordWrap = true, alignment = TextAnchor.MiddleCenter };
        Panel(new Rect(at.x - 5f, at.y - 5f, at.width + 10f, at.height + 10f), rim, true);
        Panel(at, new Color(0.97f, 0.95f, 0.86f, 0.98f));
        Rect inner = new(at.x + 10f, at.y + 4f, at.width - 20f, at.height - 8f);
        GUIStyle style = new(_floatText);
        // In the first pass, the font drops 2 points at a time while the wrapped label is taller
        // than the inner rect, stopping at CatchFloatMin.
        while (style.fontSize > CatchFloatMin && style.CalcHeight(new GUIContent(label), inner.width) > inner.height)
        {
            style.fontSize -= (int)CatchFitStep;
        }
        string longest = string.Empty;
        // The longest piece, split on spaces and newlines, is the word most likely to break. A
        // null label measures as empty.
        foreach (string piece in (label ?? string.Empty).Split(' ', '\n'))
        {
            if (piece.Length > longest.Length) longest = piece;
        }
        GUIStyle oneLine = new(style) { wordWrap = false };
        // In the second pass, shrinking goes on until that word fits on one unwrapped line or the
        // size reaches MagnetTapRows, keeping both styles at the same size.
        while (style.fontSize > MagnetTapRows && oneLine.CalcSize(new GUIContent(longest)).x > inner.width)
        {
            style.fontSize -= (int)CatchFitStep;
            oneLine.fontSize = style.fontSize;
        }
        style.normal.textColor = CellInk;
        UiText.Label(inner, label, style);
    }

    // A plain fish facing the way it swims: two tail fins, a rimmed body,
    // an eye, and a paper card for the answer.
    private void DrawFish(Rect at, Color color, Color rim, bool toRight, string label)
    {
        float tail = at.height * 0.42f;
        // The tail sits behind the body, on the side away from where the fish faces.
        float tailX = toRight ? at.x - tail * 0.45f : at.xMax - tail * CardPopSeconds;
        Panel(new Rect(tailX, at.center.y - tail * 0.75f, tail, tail * 0.6f), color);
        Panel(new Rect(tailX, at.center.y + tail * 0.15f, tail, tail * 0.6f), color);
        // The rim panel is drawn before the body and 5 px larger on each side, so it shows as a
        // border.
        Panel(new Rect(at.x - 5f, at.y - 5f, at.width + 10f, at.height + 10f), rim, true);
        Panel(at, color);
        // The card is 44 px narrower than the body and shifted towards the tail, leaving the head
        // end free for the eye.
        Rect card = new(at.x + (toRight ? 10f : PictureNameHeight), at.y + 8f, at.width - 44f, at.height - 16f);
        bool pictured = label != null && label.StartsWith("#");
        if (!pictured)
        {
            Panel(card, new Color(0.97f, 0.97f, 1f, 0.96f));
        }
        Rect eye = new(toRight ? at.xMax - 26f : at.x + 10f, at.y + at.height * 0.28f, 14f, 14f);
        if (pictured)
        {
            // On a picture the eye gets a dark ring so it stands out.
            Panel(new Rect(eye.x - 2f, eye.y - 2f, eye.width + 4f, eye.height + 4f), CellInk);
        }
        Panel(eye, Color.white);
        Panel(new Rect(eye.x + (toRight ? 6f : 2f), eye.y + 4f, 6f, 6f), CellInk);
        if (pictured)
        {
            // Picture labels show no text and no paper card, so the fish colour carries the
            // answer.
            return;
        }

        Rect inner = new(card.x + 6f, card.y + 2f, card.width - 12f, card.height - 4f);
        GUIStyle style = new(FitStyle(_cellText, label, inner)) { normal = { textColor = CellInk } };
        UiText.Label(inner, label, style);
    }

    // Runs every frame of an arted round, watching the game for new catches,
    // pointer moves and step changes, and playing their sounds.
    private void TrackCatch(CatchGame game, int count)
    {
        float now = Time.unscaledTime;
        // The arrays are rebuilt when the round object or count changes. _catchSpots restarts at
        // zero until the loop in DrawCatch fills it.
        if (_catchRound != game.Round || _catchWas.Length != count)
        {
            _catchRound = game.Round;
            _catchWas = new bool[count];
            _catchAt = new float[count];
            _catchFrom = new Vector2[count];
            _catchSpots = new Vector2[count];
            for (int i = 0; i < count; i++)
            {
                // Mid-round resumes must not see every catch as new.
                _catchWas[i] = game.Caught[i];
                // With -10, the time since a catch starts at ten seconds or more, far older than a
                // fresh catch.
                _catchAt[i] = -10f;
            }
        }

        for (int i = 0; i < count; i++)
        {
            if (game.Caught[i] && !_catchWas[i])
            {
                _catchWas[i] = true;
                _catchAt[i] = now;
                // The catch starts from the spot saved on the previous frame, because this frame's
                // boards have not been drawn yet when TrackCatch runs.
                _catchFrom[i] = _catchSpots[i];
                ArtSound.Play("fx.splash", RightPopTime, UnityEngine.Random.Range(0.95f, 1.15f), 0.06f);
                // Only right answers add the collect sound on top of the splash, and the bounds
                // check covers a count that differs from the round's fish list.
                if (game.Round != null && i < game.Round.Fish.Count && game.Round.Fish[i].Good)
                {
                    ArtSound.Play("fx.collect", 0.6f, 1.1f, 0.06f);
                }
            }
        }

        if (game.Selected != _catchSelected)
        {
            // A change from a negative selection is silent, so the pointer's first appearance
            // makes no sound.
            if (_catchSelected >= 0)
            {
                // Moving the keyboard pointer gets a soft plop.
                ArtSound.Play("fx.plop", 0.3f, 1.3f, 0.06f);
            }
            _catchSelected = game.Selected;
            _catchSelectedAt = now;
        }

        if (game.Current != _catchStep)
        {
            _catchStep = game.Current;
            _catchStepAt = now;
            // The boing plays only on entering Fishing; other step changes just record the time.
            if (game.Current == CatchGame.Step.Fishing)
            {
                ArtSound.Play("fx.boing", LinkBurstLife, 0.7f, 0.06f);
            }
        }
    }

    // Arted water: dashed foam lines between the lanes and a few bubbles
    // rising through.
    private void DrawCatchWater(Rect water, float laneHeight)
    {
        // Seams fall only on the two lane borders, l = 1 and 2. The dashes are 18 px wide and
        // start every PictureNameHeight.
        for (int l = 1; l < 3; l++)
        {
            float seam = water.y + l * laneHeight;
            for (float x = water.x + 20f; x < water.xMax - 20f; x += PictureNameHeight)
            {
                Bar(new Rect(x, seam - 1.5f, 18f, 3f), new Color(1f, 1f, 1f, 0.18f));
            }
        }
        Texture2D bubble = MiniArt.Get(CatchArt, "bubbles");
        // Without the bubble texture, only the seams are drawn.
        if (bubble == null)
        {
            return;
        }
        float now = Time.unscaledTime;
        // Five bubbles rise at their own pace, wobbling sideways.
        for (int i = 0; i < 5; i++)
        {
            float size = 26f + i % 3 * 10f;
            // Each bubble cycles from bottom to top at its own rate: bubble 0 takes 12.5 s (1 /
            // 0.08) and bubble 4 takes 6.25 s, while i * 0.23 staggers their starts.
            float age = Mathf.Repeat(now * (0.08f + 0.02f * i) + i * 0.23f, 1f);
            // The columns sit at 10%, 29%, 48%, 67% and 86% of the width, and each sways up to 8
            // px.
            float x = water.x + water.width * (0.1f + 0.19f * i) + Mathf.Sin(now * 2f + i) * 8f;
            float yCenter = water.yMax - age * water.height;
            // Bubbles fade in and out over the first and last 15% of their climb.
            float fade = Mathf.Clamp01(Mathf.Min(age, 1f - age) / 0.15f);
            ArtSprite(new Rect(x, yCenter, size * 0.6f, size), bubble, new Color(1, 1, 1, 0.6f * fade));
        }
    }

    // A colour answer drawn as a cartoon fish in that colour, bobbing gently
    // and facing the way it swims.
    private void DrawColourFishArt(Rect at, int index, bool toRight, Color paint)
    {
        float phase = Time.unscaledTime * 6f + index * 1.9f;
        // The bob squashes and stretches the fish: at its peak of 0.05 the body is 5% shorter and
        // 5% wider, and at the trough the reverse.
        float bob = 0.05f * Mathf.Sin(phase);
        float height = at.height * CatchTallScale * (1f - bob);
        // The width is capped at CatchArtSlimMax of the card and at 1.7 times the height.
        float width = Mathf.Min(at.width * CatchArtSlimMax, height * 1.7f) * (1f + bob);
        // The body shifts 8% of its width toward the way it faces, leaving room for the tail
        // behind.
        Rect body = new(at.center.x - width / 2f + (toRight ? width * 0.08f : -width * 0.08f), at.center.y - height / 2f, width, height);
        float face = toRight ? 1f : -1f;
        Color line = new(0.22f, MoleDizzy, BubbleRise, 0.95f);
        // Fins and tail use the paint darkened to 78%.
        Color shade = new(paint.r * 0.78f, paint.g * 0.78f, paint.b * 0.78f, 1f);
        float stroke = Mathf.Max(2.5f, height * 0.06f);
        float wag = Mathf.Sin(phase * 1.3f) * height * 0.08f;
        // Two tail lobes wag behind the body, each ringed in the outline colour.
        float tail = toRight ? body.x - height * 0.42f : body.xMax - height * 0.08f;
        Vector2 foot = new(height * 0.5f, height * 0.36f);
        foreach (float side in new[] { -1f, 1f })
        {
            // side multiplies the wag, so the two lobes move in opposite directions.
            Rect leg = new(tail, body.center.y + side * height * MoleDizzy - foot.y / 2f + wag * side, foot.x, foot.y);
            // Each part draws its outline first, as a dot stroke px larger on each side, and then
            // its fill over it.
            Dot(new Rect(leg.x - stroke, leg.y - stroke, leg.width + 2f * stroke, leg.height + 2f * stroke), line);
            Dot(leg, shade);
        }

        // The top fin up top.
        Rect fin = new(body.center.x - width * 0.18f, body.y - height * MoleDizzy, width * 0.36f, height * 0.36f);
        Dot(new Rect(fin.x - stroke, fin.y - stroke, fin.width + 2f * stroke, fin.height + 2f * stroke), line);
        Dot(fin, shade);
        // Body: an outline ring, the swatch, and a highlight.
        Dot(new Rect(body.x - stroke, body.y - stroke, body.width + 2f * stroke, body.height + 2f * stroke), line);
        Dot(body, paint);
        Dot(new Rect(body.x + width * BubbleRise, body.y + height * 0.1f, width * 0.45f, height * 0.22f), new Color(1f, 1f, 1f, 0.35f));
        float eyeSize = height * 0.3f;
        Rect eye = new(body.center.x + face * width * 0.24f - eyeSize / 2f, body.y + height * 0.24f, eyeSize, eyeSize);
        Dot(new Rect(eye.x - stroke * 0.6f, eye.y - stroke * 0.6f, eye.width + stroke * TouchTextBoost, eye.height + stroke * TouchTextBoost), line);
        Dot(eye, Color.white);
        float pupil = eyeSize * CardPopSeconds;
        // The pupil leans toward the facing side, and a small white glint is drawn above it.
        Dot(new Rect(eye.center.x - pupil / 2f + face * eyeSize * MergeSlideTime, eye.center.y - pupil / 2f + eyeSize * 0.05f, pupil, pupil), line);
        Dot(new Rect(eye.center.x - pupil * 0.1f + face * eyeSize * MergeSlideTime, eye.center.y - pupil * 0.35f, pupil * 0.35f, pupil * 0.35f), Color.white);
        Rect cheek = new(body.center.x + face * width * 0.1f - eyeSize * 0.35f, eye.yMax + eyeSize * 0.05f, eyeSize * 0.7f, eyeSize * 0.4f);
        Dot(cheek, new Color(1f, 0.45f, CardPopSeconds, CardPopSeconds));
    }

    // A wide answer on a wooden plank sign; the label shrinks to stay inside it.
    private void DrawPlank(Rect at, string label)
    {
        Texture2D sign = MiniArt.Get(CatchArt, "plank_sign");
        // The plank starts 30% of the card height above the card and is 1.35 times as tall, so it
        // rises above the board's slot.
        Rect plank = new(at.x, at.y - at.height * 0.3f, at.width, at.height * 1.35f);
        // The slice border is CardPad but no more than 30% of the plank's height.
        ArtNineSlice(plank, sign, MergeSlideTime, Mathf.Min(CardPad, plank.height * 0.3f), Color.white);
        _plankText ??= new GUIStyle(_resultTitle) { fontSize = PaddlesTapColumns, wordWrap = true, alignment = TextAnchor.MiddleCenter };
        Rect inner = new(plank.x + plank.width * 0.06f, plank.y + plank.height * DuelFlip, plank.width * 0.88f, plank.height * 0.58f);
        GUIStyle style = new(_plankText);
        // The font shrinks by 2 points, down to 14, while the wrapped text overflows. The loop
        // below then goes on down to MagnetTapRows until the longest word fits on one line.
        while (style.fontSize > 14 && style.CalcHeight(new GUIContent(label), inner.width) > inner.height)
        {
            style.fontSize -= (int)CatchFitStep;
        }
        string longest = string.Empty;
        foreach (string piece in (label ?? string.Empty).Split(' ', '\n'))
        {
            if (piece.Length > longest.Length) longest = piece;
        }
        GUIStyle oneLine = new(style) { wordWrap = false };
        // No word may break across lines.
        while (style.fontSize > MagnetTapRows && oneLine.CalcSize(new GUIContent(longest)).x > inner.width)
        {
            style.fontSize -= (int)CatchFitStep;
            oneLine.fontSize = style.fontSize;
        }
        style.normal.textColor = new Color(0.3f, MoleDizzy, 0.06f);
        UiText.Label(inner, label, style);
    }
}
