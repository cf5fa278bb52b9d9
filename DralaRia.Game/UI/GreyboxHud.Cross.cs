/*
 * Draws two mini-game screens for the HUD in the immediate-mode GUI pass: an art-backed
 * road-crossing view and a plain, panel-based darts view. The crossing view falls back to
 * DrawCrossPlain when its art is missing or the round has Brake set. Otherwise it moves cars by
 * round.PositionOf at game.Elapsed and animates the chick from game.SinceAnswer. The _cross fields
 * carry state between frames and change only on the Repaint event, so each sound fires once per
 * change rather than once per GUI event. Both views draw status and progress first and return
 * early while waiting or done.
 */
using System;
using DralaRia.Content;
using DralaRia.Core;
using DralaRia.Dialogue;
using DralaRia.Game.Controls;
using DralaRia.Learning;
using DralaRia.MiniGames.Cross;
using DralaRia.MiniGames.Darts;
using DralaRia.Missions;
using DralaRia.Progression;
using DralaRia.Stats;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>
        /// Lays out the crossing scene in this order: ask sign, timer bar, cars clipped to the
        /// traffic band, the light, then the chick. Input is a large tap area while the step is
        /// Looking.
        /// </summary>
        private void DrawCross(Rect body, CrossGame game, ActivityController activity)
        {
            Texture2D chick = MiniArt.Get(CrossArt, "chick");
            CrossRound round = game.Round;
            // && binds tighter than ||, so Brake is read only when a round exists; any missing
            // texture or backdrop also sends drawing to the plain view.
            if (round != null && round.Brake || chick == null || MiniArt.Get(CrossArt, "car_red") == null || !MiniBackdrop(body, CrossArt, "background"))
            {
                DrawCrossPlain(body, game, activity);
                return;
            }
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            // Progress is drawn before the null-round check, so it shows even between rounds.
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect); if (round == null || game.Current == CrossGame.Step.Waiting || game.Current == CrossGame.Step.Done) return;
            // The three flags map steps to animations: Looking is asking, Wrong is decided (the
            // chick walks across), and Right is crossing (a hop with squeak and thud).
            bool asking = game.Current == CrossGame.Step.Looking, decided = game.Current == CrossGame.Step.Wrong, crossing = game.Current == CrossGame.Step.Right;
            float now = Time.unscaledTime;
            // Sounds and step changes are only taken on the repaint pass.
            bool firstPaint = Event.current.type == EventType.Repaint;
            // _crossStepAt stamps when the step changed; the Once calls below key on it, so their
            // bursts fire once per step.
            if (firstPaint && game.Current != _crossStep) { if (crossing) { ArtSound.Play("fx.squeak", 1f, 1f, 0.06f); ArtSound.Play("fx.thud", 0.6f, 1f, 0.06f); } _crossStep = game.Current; _crossStepAt = now; }
            // A new round clears the per-car side memory, so stale entries cannot trigger a whoosh
            // for the new cars.
            if (firstPaint && round != _crossRound) { _crossRound = round; _crossSides.Clear(); }
            Rect wide = new Rect(body.x - 14f, body.y - 10f, body.width + 28f, body.height + 18f);
            // Cover-fit to 16:9. For example, a 1600x900 body gives wide 1628x918, and cover =
            // max(101.75, 102) = 102, so art is 1632x918, centred, and the overflow is cropped.
            float cover = Mathf.Max(wide.width / 16f, wide.height / 9f);
            Rect art = new Rect(wide.center.x - 8f * cover, wide.center.y - 4.5f * cover, 16f * cover, 9f * cover);
            // The traffic band starts DartFlight of the way down the art, is 0.37 of its height
            // tall, and spans the body width.
            Rect traffic = new Rect(body.x, art.y + art.height * DartFlight, body.width, art.height * 0.37f);
            // The crossing column starts 40% across the art, uses BubbleRise of its width, and
            // shares the band's height.
            Rect cocoa = new Rect(art.x + art.width * 0.4f, traffic.y, art.width * BubbleRise, traffic.height);
            float top = body.y + 70f;
            float askW = Mathf.Min(1000f, body.width - 60f);
            Rect ask = new Rect(body.center.x - askW / 2f, top, askW, _upright ? 96f : 64f);
            WoodSign(ask, _text.Get("cross.ask"), 30);
            top = ask.yMax + 8f;
            if (game.TimeLimit > 0d)
            {
                // This is the remaining fraction. The bar below stays at least 12 wide while above
                // zero and switches to the Wrong colour under 0.3.
                float left = (float)(game.TimeLeft / game.TimeLimit);
                Rect clock = new Rect(body.x + 80f, top, body.width - 160f, 12f);
                Panel(new Rect(clock.x - 3f, clock.y - 3f, clock.width + 6f, clock.height + 6f), new Color(0.15f, BubbleRise, 0.35f, 0.6f), false);
                if (left > 0f) Panel(new Rect(clock.x, clock.y, Mathf.Max(12f, clock.width * left), clock.height), left < 0.3f ? Wrong : Sun, false);
            }
            float lane = traffic.height / round.Lanes;
            // Car height is capped by 85% of a lane and by a width-based limit in the 256:172
            // sprite aspect. For example, a 100-high lane gives carH at most 85 and carW about
            // 126.5.
            float carH = Mathf.Min(lane * 0.85f, traffic.width * (_upright ? DuelFlip : MergeSlideTime) * 172f / 256f);
            float carW = carH * 256f / 172f;
            // Inside the group, coordinates are relative to traffic. That is why the side test
            // subtracts traffic.x from the column centre.
            GUI.BeginGroup(traffic);
            for (int i = 0; i < round.Cars.Count; i++)
            {
                CrossCar car = round.Cars[i];
                float x = (float)round.PositionOf(car, game.Elapsed) * traffic.width;
                // The list grows to cover index i. A car whose side of the column centre differs
                // from its last repaint plays a whoosh, louder for lane 0.
                if (firstPaint) { while (_crossSides.Count <= i) _crossSides.Add(0); int side = x < cocoa.center.x - traffic.x ? -1 : 1; if (_crossSides[i] != 0 && _crossSides[i] != side) ArtSound.Play("fx.whoosh", car.Lane == 0 ? 0.45f : 0.3f, UnityEngine.Random.Range(0.85f, 1.1f), 0.15f); _crossSides[i] = side; }
                // A car past either edge is not drawn.
                if (x < -carW || x > traffic.width + carW) continue;
                // With two lanes, lane 0 sits in the lower slot.
                int lg = round.Lanes == 2 && car.Lane == 0 ? 1 : 0;
                float y = (lg + 0.5f) * lane;
                // A one-pixel vertical jiggle, phase-shifted by index so cars do not bounce in
                // step.
                float pass = Mathf.Sin(now * 9f + i) * 1f;
                Rect box = new Rect(x - carW / 2f, y - carH / 2f + pass, carW, carH);
                // Sprites cycle through CrossCars by index.
                Texture2D art2 = MiniArt.Get(CrossArt, CrossCars[i % CrossCars.Length]);
                Dot(new Rect(box.x + 4f, box.y + carH * 0.18f, box.width - 4f, box.height * RightPopTime), new Color(0f, 0f, 0f, 0.22f));
                // Lane 0 cars are drawn as-is; cars in other lanes are mirrored.
                if (car.Lane == 0) ArtSprite(box, art2, Color.white);
                else ArtMirrored(box, art2);
            }
            GUI.EndGroup();
            if (round.Light)
            {
                CrossRound.Lamp lamp = round.LampAt(game.Elapsed);
                if (firstPaint && lamp != _crossLamp)
                {
                    // Only the light flip ticks.
                    if (asking) ArtSound.Play("ui.tick", 0.7f, lamp == CrossRound.Lamp.Red ? 0.7f : 1.3f, 0.2f);
                    _crossLamp = lamp;
                }
                // Steady is true for green, or for blink during the first quarter second of each
                // half-second. The walk head is greyed in the other quarter; red is never greyed.
                bool steady = lamp == CrossRound.Lamp.Green || (lamp == CrossRound.Lamp.Blink && Mathf.Repeat((float)game.Elapsed, 0.5f) < 0.25f);
                Texture2D head = MiniArt.Get(CrossArt, lamp == CrossRound.Lamp.Red ? "light_stop" : "light_walk");
                if (head != null)
                {
                    // The head height comes from the gap between the ask sign and the road,
                    // clamped to 60..170. Its width keeps the texture aspect.
                    float h = Mathf.Clamp((traffic.y - ask.yMax - 14f) * RightPopTime, 60f, 170f), w = h * head.width / head.height;
                    ArtSprite(new Rect(cocoa.xMax + 14f, traffic.y - h - 2f, w, h), head, lamp == CrossRound.Lamp.Red || steady ? Color.white : new Color(0.55f, 0.55f, 0.55f));
                }
            }
            float step = Mathf.Clamp(art.height * MergeSlideTime, 56f, 130f);
            // Gate eases from 0 to 1 over TouchTextBoost seconds after the answer, and only in the
            // decided step.
            float arrived = (float)game.SinceAnswer, gate = decided ? Mathf.Clamp01(arrived / TouchTextBoost) : 0f;
            // On crossing, a half-second sine arc offsets the chick by up to 0.6 step, peaking at
            // 0.25 s.
            float nod = crossing && arrived < 0.5f ? Mathf.Sin(arrived / 0.5f * 3.1415927f) * step * 0.6f : 0f;
            // As gate goes from 0 to 1, the chick moves from just below the road to just above it.
            float mergeY = Mathf.Lerp(traffic.yMax + step * 0.6f, traffic.y - step * 0.6f, gate) + nod;
            float bob = decided && gate < 1f ? Mathf.Sin(now * 14f) * 6f : asking ? Mathf.Sin(now * 3f) * 3f : 0f;
            Rect bug = new Rect(cocoa.center.x - step / 2f, mergeY - step / 2f, step, step);
            // Without walk frames the chick is stretched and tilted instead.
            bool moving = decided && gate < 1f;
            // ArtFrame can return null, which selects the stretched-chick branch.
            Texture2D walk = moving ? ArtFrame(CrossArt, "turtle_walk", now, 8f, true) : null;
            // Footstep tocks are throttled to one per 0.18 s of unscaled time.
            if (moving && firstPaint && now - _crossStepSound > 0.18f) { _crossStepSound = now; ArtSound.Play("fx.tock", 0.25f, UnityEngine.Random.Range(SplitTextBoost, 1.6f), 0.1f); }
            if (walk != null)
            {
                float width = step * walk.width / walk.height;
                ArtSprite(new Rect(bug.center.x - width / 2f, bug.y, width, step), walk, Color.white);
            }
            else
            {
                float twist = asking ? Mathf.Sin(now * 1.3f) : 0f;
                // Crossing squashes by Wobble, decided shakes with a decaying sine, and otherwise
                // a slight breathing stretch applies.
                float jolt = crossing ? -0.18f * Wobble(arrived, 6f, 6f) : decided ? MergeSlideTime * Mathf.Sin(arrived * 14f) * Mathf.Exp(-(arrived - TouchTextBoost) * 2f) : Mathf.Sin(now * 3f) * 0.02f;
                Matrix4x4 before = GUI.matrix;
                // A negative twist mirrors the chick about its centre, turning it side to side
                // about every 2.4 s. The saved matrix is restored after drawing.
                if (twist < 0f) GUIUtility.ScaleAroundPivot(new Vector2(-1f, 1f), bug.center);
                ArtStretch(bug, chick, new Vector2(bug.center.x, bug.yMax), jolt, bob, crossing ? new Color(1f, 0.7f, 0.65f) : Color.white);
                GUI.matrix = before;
            }
            // The star burst runs every frame once the chick has reached the far side; confetti
            // and the collect sound run once per step.
            if (decided && gate >= 1f) StarBurst(bug.center, step, arrived - TouchTextBoost, 1f, Sun);
            if (decided && gate >= 1f && Once("cross.safe", _crossStepAt)) { ArtSound.Play("fx.collect", 1f, 1f, 0.06f); Burst(Bits.Confetti, bug.center, 24, step * 0.12f, Sun, TouchTextBoost); }
            if (crossing && Once("cross.back", _crossStepAt)) Burst(Bits.Dust, new Vector2(bug.center.x, bug.yMax), 6, step * 0.25f, new Color(0.8f, 0.8f, 0.8f, 0.7f), 1f);
            // While asking, the road and everything below it is the button.
            if (asking)
            {
                // The tap area runs from 40 above the road to the body bottom.
                Tap(new Rect(body.x, traffic.y - 40f, body.width, body.yMax - traffic.y + 40f), new TapAction { Use = true });
                string post = _text.Get("cross.button");
                float habove = body.yMax - traffic.yMax;
                // The sign sits in the space below the road. For example, 200 of space gives a 60
                // offset and a height of 90 clamped to 80.
                Rect stop = new Rect(body.x + CardPad, traffic.yMax + Mathf.Max(10f, habove * 0.3f),
                    Mathf.Min(280f, body.width * 0.3f), Mathf.Clamp(habove * 0.45f, 50f, 80f));
                WoodSign(stop, post, 26);
            }
            else
            {
                // After answering, the road edges turn the Done colour when decided and the Wrong
                // colour otherwise.
                Color beam = decided ? Done : Wrong;
                Bar(new Rect(body.x, traffic.y - 4f, body.width, 6f), beam);
                Bar(new Rect(body.x, traffic.yMax - 2f, body.width, 6f), beam);
            }
            // Particles are drawn last so they appear over the scene.
            DrawBits();
        }
        /// <summary>
        /// Draws the darts view from panels and labels alone: ask panel, two score cards, a hint
        /// line, a nine-cell strip, and, while aiming, a pointer and button.
        /// </summary>
        private void DrawDartsPlain(Rect body, DartsGame game, ActivityController activity)
        {
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            if (game.Current == DartsGame.Step.Waiting || game.Current == DartsGame.Step.Done) return;
            // The styles are built once from _resultTitle and reused on later frames.
            if (_cellText == null)
                _cellText = new GUIStyle(_resultTitle) { fontSize = 34 };
            if (_catchAsk == null) _catchAsk = new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            bool aiming = game.Current == DartsGame.Step.Aiming;
            float top = body.y + 70f;
            string task = _text.Get("darts.ask");
            Rect slot = new Rect(body.x + 30f, top, body.width - 60f, _upright ? 100f : 70f);
            Panel(new Rect(slot.x - 5f, slot.y - 5f, slot.width + 10f, slot.height + 10f), Sun, true);
            Panel(slot, Ink, false);
            Rect slotText = new Rect(slot.x + CardPad - 8f, slot.y + 4f, slot.width - (CardPad - 8f) * 2f, slot.height - 8f);
            UiText.Label(slotText, task, FitStyle(_catchAsk, task, slotText));
            top = slot.yMax + 16f;
            float halfW = Mathf.Min(ScoreWidth, (body.width - 80f) / 2f);
            float cardH = _upright ? 130f : 104f;
            for (int i = 0; i < 2; i++)
            {
                // The two cards sit side by side with a 24-pixel gap around the centre. Each is at
                // most ScoreWidth wide.
                Rect demon = new Rect(body.center.x + (i == 0 ? -halfW - 12f : 12f), top, halfW, cardH);
                // Busy outlines the card of whoever acts next. Flash outlines yours on Right and
                // the Fox card on Wrong.
                bool busy = i == 0 ? aiming : game.Current == DartsGame.Step.Fox;
                bool flash = i == 0 ? game.Current == DartsGame.Step.Right : game.Current == DartsGame.Step.Wrong;
                Panel(new Rect(demon.x - 5f, demon.y - 5f, demon.width + 10f, demon.height + 10f), flash ? Done : busy ? Sun : new Color(1f, 1f, 1f, 0.25f), true);
                Panel(demon, i == 0 ? new Color(0.2f, 0.42f, 0.8f) : new Color(0.85f, 0.45f, 0.2f), false);
                string name = _text.Get(i == 0 ? "darts.you" : "darts.fox");
                Rect nameRect = new Rect(demon.x + 8f, demon.y + 4f, demon.width - 16f, demon.height * 0.34f);
                UiText.Label(nameRect, name, FitStyle(new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter }, name, nameRect));
                string count = (i == 0 ? game.Mine : game.Foxs).ToString();
                UiText.Label(new Rect(demon.x, demon.y + demon.height * 0.3f, demon.width, demon.height * 0.7f),
                    count, new GUIStyle(_catchAsk) { fontSize = _upright ? 64 : 54, wordWrap = false });
            }
            top += cardH + 18f;
            // Before any throw, a general hint shows. After one, it names the thrower and shows
            // either the bust text or the subtraction. For example, LastFrom 20 and Thrown 7 give
            // "20 − 7 = 13".
            string hint = game.Thrown == 0
                ? _text.Get("darts.hint")
                : _text.Get(game.LastMine ? "darts.you" : "darts.fox") + ":  " + (game.Bust
                    ? _text.Format("darts.bust", game.LastFrom.ToString(), game.Thrown.ToString())
                    : game.LastFrom + " − " + game.Thrown + " = " + (game.LastFrom - game.Thrown));
            Rect line = new Rect(body.x + 30f, top, body.width - 60f, _upright ? 64f : 40f);
            UiText.Label(line, hint, FitStyle(new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, wordWrap = true, fontSize = 24 }, hint, line));
            // The strip of nine.
            top = line.yMax + 30f;
            // The strip height is capped at 110 or 96 and kept at least 60, leaving about 110
            // below it for the button.
            Rect strip = new Rect(body.x + 30f, top, body.width - 60f,
                Mathf.Min(_upright ? 110f : 96f, Mathf.Max(60f, body.yMax - top - 110f)));
            Panel(new Rect(strip.x - 5f, strip.y - 5f, strip.width + 10f, strip.height + 10f), Ink, true);
            float cell = strip.width / 9f;
            for (int i = 0; i < 9; i++)
            {
                Rect box = new Rect(strip.x + i * cell + 2f, strip.y + 2f, cell - 4f, strip.height - 4f);
                // Once aiming stops, every cell whose value equals Thrown lights up, so duplicate
                // values all light up together.
                bool thrown = game.Thrown > 0 && game.Strip[i] == game.Thrown && !aiming;
                Bar(box, thrown ? game.Bust ? Wrong : Sun : aiming && i == game.Under ? new Color(1f, 0.97f, 0.8f) : new Color(0.97f, 0.95f, 0.86f));
                // The digit size is 60% of the cell's smaller side, clamped to 20..54.
                GUIStyle digit = new GUIStyle(_cellText) { alignment = TextAnchor.MiddleCenter, fontSize = Mathf.Clamp(Mathf.RoundToInt(Mathf.Min(cell, strip.height) * 0.6f), 20, 54) };
                digit.normal.textColor = CellInk;
                UiText.Label(box, game.Strip[i].ToString(), digit);
            }
            if (aiming)
            {
                // Pointer is read as a fraction of the strip width.
                float x = strip.x + (float)game.Pointer * strip.width;
                Bar(new Rect(x - 3f, strip.y - 26f, 6f, strip.height + 32f), Wrong);
                Dot(new Rect(x - 12f, strip.y - 38f, 24f, 24f), Wrong);
                // Both the widened strip area and the button register taps with Use set.
                Tap(new Rect(strip.x, strip.y - 40f, strip.width, strip.height + 50f), new TapAction { Use = true });
                string post = _text.Get("darts.button");
                Rect stop = new Rect(body.center.x - Mathf.Min(220f, body.width * 0.3f), strip.yMax + 20f,
                    Mathf.Min(CardTextWidth, body.width * 0.6f), Mathf.Min(84f, Mathf.Max(48f, body.yMax - strip.yMax - 28f)));
                Panel(new Rect(stop.x - 4f, stop.y - 4f, stop.width + 8f, stop.height + 8f), Sun, true);
                Panel(stop, Ink, false);
                UiText.Label(stop, post, FitStyle(_catchAsk, post, stop));
                Tap(stop, new TapAction { Use = true });
            }
        }
    }
}
