/*
 * Draws three mini-game screens in Unity's immediate-mode GUI: the bubble-popping game with its
 * cat and glass, a progress tower or picture reveal beside the play card, and the number-code
 * quiz. DrawBubbles reads the game's current step, bubbles and counters each GUI pass and keeps
 * its own fields (last step, seen counts, last bubble positions, pending pop sprites) so sounds
 * and bursts fire once per change, not once per frame. DrawBuild tracks the shown block count per
 * session and stamps _builtAt when it grows; DrawReveal reads that same stamp to fade the newest
 * patch. DrawNumberCode lays out the chart, prompt, countdown and choices, and on a wrong answer
 * may draw the number's picture instead.
 */
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Bubbles;
using DralaRia.MiniGames.Games;
using DralaRia.MiniGames.Runtime;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>
        /// Draws one bubbles frame; every call both paints and updates the tracking fields, so it
        /// must run on each GUI event for sounds and bursts to stay in step with the game.
        /// </summary>
        private void DrawBubbles(Rect body, BubblesGame game, ActivityController activity)
        {
            var artBubble = MiniArt.Get(BubblesArt, "bubble");
            var artCat = MiniArt.Get(BubblesArt, "shopkeeper_cat");
            // Without the bubble sprite, the cat sprite or the background, the whole screen falls
            // back to the plain layout.
            if (artBubble == null || artCat == null || !MiniBackdrop(body, BubblesArt, "background"))
            {
                DrawBubblesPlain(body, game, activity);
                return;
            }
            // Status and progress are drawn for every step, but Waiting and Done show nothing
            // below them.
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            if (game.Current == BubblesGame.Step.Waiting || game.Current == BubblesGame.Step.Done)
                return;

            // New step, fresh screen.
            float now = Time.unscaledTime;
            // _bubblesStep remembers the last step seen, so _bubblesStepAt marks when the present
            // step began; the win bob and star burst are timed from it.
            if (game.Current != _bubblesStep)
            {
                _bubblesStep = game.Current;
                _bubblesStepAt = now;
                if (game.Current == BubblesGame.Step.Talking)
                {
                    // On entering Talking, the seen counters are set to the game's present totals.
                    // Misses or pops from an earlier pass then do not replay their sounds, and
                    // stale positions cannot spawn bursts.
                    _bubblesLastAt.Clear();
                    _bubblesSaid = 0;
                    _bubblesMissed = game.Missed;
                    _bubblesWrong = game.WrongPops;
                    ClearBits();
                }
            }
            bool inGlass = game.Current == BubblesGame.Step.Talking;
            bool winning = game.Current == BubblesGame.Step.Right;

            // The sign over the glass: the go prompt before the bubbles move, a slip message
            // just after a miss or a wrong pop, else the running count.
            float y = body.y + 70f;
            // A slip counts both misses and wrong pops; the slip message stays on the sign for 2.5
            // seconds of SinceSlip after each one.
            int missedTotal = game.Missed + game.WrongPops;
            // Three cases in order: before motion the go prompt (a touch wording when touch
            // controls are live), then the slip message, else the popped-fillers count; the
            // wrong-pop text is chosen only when there are wrong pops and no misses at all.
            string sign = inGlass && !game.Moving
                ? _text.Get(TouchControls.Live ? "bubbles.go.touch" : "bubbles.go")
                : inGlass && missedTotal > 0 && game.SinceSlip < 2.5
                    ? _text.Get(game.WrongPops > 0 && game.SinceSlip < 2.5 && game.Missed == 0 ? "bubbles.wrong_pop" : "bubbles.missed")
                    : _text.Format("bubbles.count", game.PoppedFillers.ToString(), game.Fillers.ToString());
            // Portrait layouts get a taller sign with larger text; the drawn sign is centred and
            // capped at 1000 pixels wide.
            var signBox = new Rect(body.x + 30f, y, body.width - 60f, _upright ? 92f : 44f);
            float signW = Mathf.Min(1000f, body.width - 60f);
            WoodSign(new Rect(body.center.x - signW / 2f, y, signW, signBox.height + 8f), sign,
                _upright ? 34 : 28);
            y = signBox.yMax + 14f;
            string said = string.Empty;
            int saidCount = 0;
            // Builds the spoken line from every bubble already born while the bubbles move, in
            // list order, so the slot below shows the words said so far.
            foreach (var shown in game.Bubbles)
            {
                if (game.Moving && game.Elapsed >= shown.Born)
                {
                    said = said.Length == 0 ? shown.Text : said + " " + shown.Text;
                    saidCount++;
                }
            }
            // Sounds are gated on Repaint because IMGUI calls this method for several event types
            // each frame; without the gate one new word could play its plop more than once.
            if (inGlass && saidCount > _bubblesSaid && Event.current.type == EventType.Repaint)
            {
                _bubblesSaid = saidCount;
                _bubblesWordAt = now;
                ArtSound.Play("fx.plop", 0.35f, UnityEngine.Random.Range(1.1f, 1.35f), 0.06f);
            }
            // Each miss beyond the count seen last time squeaks once and restarts the cat's shake
            // and tilt clock.
            if (inGlass && game.Missed > _bubblesMissed && Event.current.type == EventType.Repaint)
            {
                _bubblesMissed = game.Missed;
                _bubblesOuchAt = now;
                ArtSound.Play("fx.squeak", 0.6f, 1f, 0.06f);
            }
            // Wrong pops share the same clock as misses, so either one shakes the cat.
            if (inGlass && game.WrongPops > _bubblesWrong && Event.current.type == EventType.Repaint)
            {
                _bubblesWrong = game.WrongPops;
                _bubblesOuchAt = now;
                ArtSound.Play("fx.thud", 0.7f, 1f, 0.06f);
            }
            // The slot holding the spoken words: a wood frame four pixels wider on each side, then
            // the paper inside.
            var slot = new Rect(body.x + 20f, y, body.width - 40f, _upright ? 56f : SlotHeight);
            Panel(new Rect(slot.x - 4f, slot.y - 4f, slot.width + 8f, slot.height + 8f), SignWood, true);
            Panel(slot, new Color(SignPaper.r, SignPaper.g, SignPaper.b, 0.97f), false);
            var wordStyle = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter,
                fontSize = _upright ? 32 : 26, fontStyle = FontStyle.Italic };
            wordStyle.normal.textColor = SignInk;
            string showWords = said;
            // Drops leading words until the line fits, prefixing an ellipsis; the search starts
            // after an existing prefix, so "a b c" becomes "… b c", then "… c", and stops when no
            // space is left even if it still overflows.
            while (showWords.Length > 0 && wordStyle.CalcSize(new GUIContent(showWords)).x > slot.width - 28f)
            {
                int cut = showWords.IndexOf(' ', showWords.StartsWith("… ") ? 2 : 0);
                if (cut < 0) break;
                showWords = "… " + showWords.Substring(cut + 1);
            }
            UiText.Label(slot, showWords, wordStyle);
            y = slot.yMax + 8f;

            // The glass: the cat stands behind it (no seam between them).
            var glass = new Rect(body.x + 20f, y, body.width - 40f, Mathf.Max(260f, body.yMax - y - 6f));
            // Outside Talking the glass gets a coloured frame, the win colour on Right and the
            // wrong colour otherwise.
            if (!inGlass)
                Panel(new Rect(glass.x - 5f, glass.y - 5f, glass.width + 10f, glass.height + 10f),
                    winning ? Done : Wrong, true);
            Panel(glass, new Color(0.1f, 0.06f, 0.2f, 0.25f), false);
            // The shelf at the bottom of the glass is kept between 70 and 140 pixels; the air
            // above it is where bubbles rise.
            float shelfH = Mathf.Clamp(glass.height * BubbleRise, 70f, 140f);
            var air = new Rect(glass.x + 10f, glass.y, glass.width - 20f, glass.height - shelfH);
            // The air is split into three equal lanes; lane numbers 0 to 2 from the game pick the
            // column.
            float laneW = air.width / 3f;
            // Bubble height tracks the air height but stays between 56 and 96 pixels.
            float bubbleH = Mathf.Clamp(air.height * 0.17f, 56f, 96f);
            float catH = shelfH * 1.25f;
            // Cat width follows the sprite's aspect ratio, so a sprite twice as tall as wide draws
            // at half its height in width.
            float catW = catH * artCat.width / artCat.height;
            bool moving = inGlass && game.Moving;
            // While the bubbles move the cat breathes: up to four percent of its height, twice per
            // second-ish cycle of the sine.
            float breath = moving ? Mathf.Abs(Mathf.Sin(now * 6f)) * catH * 0.04f : 0f;
            // Shake and Wobble are driven by the time since the last slip or word, so they play
            // out after each event and then settle.
            var catAt = new Vector2(glass.center.x + Shake(now - _bubblesOuchAt, 8f, ShakeTime), glass.yMax - 4f);
            float catTilt = 0.08f * Wobble(now - _bubblesWordAt, 7f, 7f)
                            - MergeSlideTime * Wobble(now - _bubblesOuchAt, 6f, 6f);
            // On a win the bob is a rectified sine damped by exp(-1.5 t), so after two seconds it
            // is about five percent of its start size.
            if (winning)
            {
                // A win: he bobs up, settling down over time.
                float bob = Mathf.Abs(Mathf.Sin((now - _bubblesStepAt) * 7f)) * catH * MergeSlideTime
                    * Mathf.Exp(-(now - _bubblesStepAt) * 1.5f);
                catAt.y -= bob;
            }
            ArtStretch(new Rect(catAt.x - catW / 2f, catAt.y - catH - breath, catW, catH),
                artCat, catAt, catTilt, moving ? Mathf.Sin(now * 3f) * 4f : 0f, Color.white);

            // The keyboard lane's highlight, and three equal tap zones before the bubbles move.
            if (inGlass && !TouchControls.Live)
                Panel(new Rect(air.x + game.Lane * laneW + 3f, air.y + 3f, laneW - 6f, air.height - 6f),
                    new Color(1f, 1f, 1f, 0.12f), false);
            // Before the bubbles move, each lane is one tap zone giving options 1, 2 and 3 from
            // left to right.
            if (inGlass && !game.Moving)
            {
                for (int slot3 = 0; slot3 < 3; slot3++)
                    Tap(new Rect(air.x + slot3 * laneW, air.y, laneW, air.height),
                        new TapAction { Option = slot3 + 1 });
            }

            // The bubbles floating up. The one in the jaws target gets a halo; on step 2
            // any filler reads as eatable. Popped bubbles burst where they were seen last.
            var labelStyle = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter,
                fontSize = 30, fontStyle = FontStyle.Bold };
            // The targeted bubble is only looked up in keyboard play while bubbles move; -1
            // matches no index, so no halo for a target is drawn otherwise.
            int target = inGlass && !TouchControls.Live && moving ? game.Target(game.Lane) : -1;
            for (int index = 0; index < game.Bubbles.Count; index++)
            {
                var shown = game.Bubbles[index];
                // A bubble popped since it was last seen bursts at its recorded position; removing
                // the entry makes the burst, sprite and sound happen once.
                if (shown.Popped && _bubblesLastAt.TryGetValue(index, out Vector2 poppedAt))
                {
                    // Queues a pop sprite with its position, start time and base size for the loop
                    // after the bubbles.
                    _bubblesPops.Add((poppedAt, now, bubbleH * SplitTextBoost));
                    _bubblesLastAt.Remove(index);
                    Burst(Bits.Drops, poppedAt, 10, 12f, new Color(0.75f, 0.9f, 1f, 0.9f), LinkBurstLife);
                    if (shown.Filler)
                    {
                        Burst(Bits.Sparkles, poppedAt, 8, 18f, Sun, 0.9f);
                        ArtSound.Play("fx.pop", 0.9f, UnityEngine.Random.Range(0.95f, 1.2f), 0f);
                    }
                    else
                        ArtSound.Play("fx.pop", 0.7f, 0.7f, 0f);
                }
                // A bubble that left without being popped only gets smoke when it was a filler;
                // its position entry is dropped either way.
                if (shown.Gone && !shown.Popped && _bubblesLastAt.TryGetValue(index, out Vector2 goneAt))
                {
                    _bubblesLastAt.Remove(index);
                    if (shown.Filler)
                        Burst(Bits.Smoke, goneAt, 6, CardDot, new Color(1f, 1f, 1f, 0.6f), 0.7f);
                }
                // Height is the bubble's rise fraction, 0 at the bottom of the air and 1 at the
                // top.
                float height = (float)game.Height(shown);
                // In Talking the game decides what is flying; on the other steps a bubble shows
                // when it is not popped or gone and its height lies in [0, 1).
                bool flying = inGlass ? game.Flying(shown) : !shown.Popped && !shown.Gone && height >= 0f && height < 1f;
                if (!flying) continue;
                // X is the lane centre swaying by four percent of the lane width, the index
                // offsetting the phase; y goes from the bottom of the air at height 0 to the top
                // at 1.
                var at = new Vector2(air.x + (shown.Lane + 0.5f) * laneW
                                     + Mathf.Sin((float)game.Elapsed * 1.7f + index) * laneW * 0.04f,
                    Mathf.Lerp(air.yMax - bubbleH * 0.5f, air.y + bubbleH * 0.5f, height));
                // Positions are only recorded in Talking, which is also when the record is
                // cleared.
                if (inGlass) _bubblesLastAt[index] = at;
                labelStyle.fontSize = 30;
                // The bubble is at least 1.3 times its height wide or the text plus 70 pixels, but
                // never wider than the lane less 10.
                float bubbleW = Mathf.Min(laneW - 10f, Mathf.Max(bubbleH * 1.3f, labelStyle.CalcSize(new GUIContent(shown.Text)).x + 70f));
                // Small ones shrink the label so it always fits the bubble.
                while (labelStyle.fontSize > 16 && labelStyle.CalcSize(new GUIContent(shown.Text)).x > bubbleW - 50f)
                    labelStyle.fontSize -= 2;
                // Width grows by the beat while height shrinks by it, so a word pulses without
                // changing its area much.
                float beat = 1f + 0.03f * Mathf.Sin(now * 4f + index);   // the word breathes
                var word = new Rect(at.x - bubbleW * beat / 2f, at.y - bubbleH / beat / 2f, bubbleW * beat, bubbleH / beat);
                // A halo is drawn for the keyboard target, and for every filler when not in
                // Talking; only the target's halo pulses.
                if (index == target || (!inGlass && shown.Filler))
                {
                    float halo = 8f + (index == target ? 6f * Mathf.Abs(Mathf.Sin(now * 5f)) : 0f);
                    Dot(new Rect(word.x - halo, word.y - halo, word.width + 2f * halo, word.height + 2f * halo),
                        new Color(Sun.r, Sun.g, Sun.b, 0.55f));
                }
                ArtSprite(word, artBubble, Color.white);
                var wordRect = new Rect(word.x + 10f, word.y, word.width - 20f, word.height);
                labelStyle.normal.textColor = new Color(1f, 1f, 1f, 0.9f);
                // Four copies offset by two pixels diagonally in pale white form an outline behind
                // the inked label.
                for (int s = 0; s < 4; s++)
                    UiText.Label(new Rect(wordRect.x + (s % 2 == 0 ? -2f : 2f), wordRect.y + (s < 2 ? -2f : 2f),
                        wordRect.width, wordRect.height), shown.Text, labelStyle);
                labelStyle.normal.textColor = CellInk;
                UiText.Label(wordRect, shown.Text, labelStyle);
                // Each bubble's tap zone is eight pixels larger all round and reports 100 plus its
                // index, which keeps it apart from the lane options 1 to 3.
                if (inGlass)
                    Tap(new Rect(word.x - 8f, word.y - 8f, word.width + 16f, word.height + 16f),
                        new TapAction { Option = 100 + index });
            }
            var artPop = MiniArt.Get(BubblesArt, "bubble_pop");
            // Walks backwards so RemoveAt does not skip entries; pops older than 0.35 seconds, or
            // every pop if the pop sprite is missing, are dropped.
            for (int index = _bubblesPops.Count - 1; index >= 0; index--)
            {
                var pop = _bubblesPops[index];
                float passed = now - pop.Item2;
                if (passed > 0.35f || artPop == null) { _bubblesPops.RemoveAt(index); continue; }
                // The sprite swells with time and its alpha falls linearly to zero at 0.35
                // seconds; GUI.color is restored so later drawing is not faded.
                float size = pop.Item3 * (LinkBurstLife + passed);   // the burst swells out
                Color prior = GUI.color;
                GUI.color = new Color(prior.r, prior.g, prior.b, prior.a * (1f - passed / 0.35f));
                ArtSprite(new Rect(pop.Item1.x - size / 2f, pop.Item1.y - size * artPop.height / artPop.width / 2f,
                    size, size * artPop.height / artPop.width), artPop, Color.white);
                GUI.color = prior;
            }
            Bar(new Rect(air.x, air.y, air.width, 4f), new Color(1f, 1f, 1f, 0.45f));   // surface

            // The win: a star burst, and confetti shot once.
            if (winning) StarBurst(new Vector2(glass.center.x, glass.yMax - shelfH), shelfH, now - _bubblesStepAt, 1f, Sun);
            // Confetti is gated by Once with a fixed key and the step's start time, while the star
            // burst redraws every frame from the elapsed time.
            if (winning && Once("bubbles.confetti", _bubblesStepAt))
                Burst(Bits.Confetti, new Vector2(glass.center.x, glass.yMax - shelfH * SplitTextBoost),
                    30, 14f, Sun, TouchTextBoost);
            // Particles queued by Burst above are drawn last, over the glass and cat.
            DrawBits();
        }

        // A tower beside the play card that grows one block per correct step; some missions
        // show a picture that is uncovered patch by patch instead.
        private void DrawBuild(Rect card, ActivityController activity)
        {
            // Draws only on Repaint, and only once the circle texture exists.
            if (Event.current.type != EventType.Repaint || _circleTexture == null) return;
            // The play card is wide: the tower goes out on the left, in the room beside it
            // (no room = no tower; a phone/portrait card keeps the row).
            if (_upright || TouchControls.Live || card.x < 250f) return;
            var session = activity.Session;
            // Only step-run games show it, and the reflection game never does.
            if (session.Game is not IStepRun run || session.Game is ReflectionGame) return;
            if (activity.Current == ActivityController.Screen.Intro) return;
            // One block per correct step needed to pass.
            int needed = Mathf.Clamp(run.PassCorrect, 1, 60);
            int have = Mathf.Clamp(run.CorrectSteps, 0, needed);
            // A new session or a falling count resets the shown count without animating; only a
            // rise stamps _builtAt, which drives the newest block's pop and the reveal's fade.
            if (_builtFor != session || have < _builtShown)
            {
                _builtFor = session;
                _builtShown = have;
            }
            else if (have != _builtShown)
            {
                _builtShown = have;
                _builtAt = Time.time;
            }
            // A pass is shown only on the Result screen; until then the have/needed count is
            // printed under the area.
            bool passed = activity.Current == ActivityController.Screen.Result && session.Game.Passed;
            var area = new Rect(card.x - 210f, card.y + 70f, 170f, card.height - LineHeight);
            if (!passed)
                UiText.Label(new Rect(area.x, area.yMax - CardPad, area.width, 30f),
                    have + " / " + needed,
                    new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter });
            // The mission id picks the look: its length plus the code of its last character,
            // modulo 3; an id "ab" gives 2 + 98 = 100, so 1 and the plain tower, while 2 picks the
            // picture reveal.
            int style = (session.Definition.Id.Length + session.Definition.Id[session.Definition.Id.Length - 1]) % 3;
            if (style == 2)
            {
                DrawReveal(area, needed, have, passed);
                return;
            }
            bool striped = style == 0;
            // Block height shares the area among the needed blocks, at most 64 pixels each.
            float slot = Mathf.Min(64f, (area.height - LineHeight) / needed);
            float width = striped ? 120f : 92f;
            float floor = area.yMax - 40f;
            float tip = 0f;
            // The plain tower lifts off 0.6 seconds after _confettiAt with a quadratic rise: one
            // second into the lift it is 420 pixels up, and drawing stops once it passes twice the
            // screen height.
            if (passed && !striped)
            {
                // On a pass the plain tower lifts off and flies up off the screen.
                float t = Mathf.Max(0f, Time.time - _confettiAt - 0.6f);
                tip = t * t * 420f;
                if (tip > Screen.height * 2f) return;  // up and away
            }
            Color prior = GUI.color;
            // The newest block pops in to size.
            float land = Mathf.Clamp01((Time.time - _builtAt) / 0.3f);
            Panel(new Rect(area.center.x - 85f, floor, 170f, 12f), new Color(1f, 1f, 1f, 0.3f), false);
            for (int i = 0; i < needed; i++)
            {
                bool on = i < have;
                bool apex = i == needed - 1;
                // Only the newest earned block animates: it grows from 30 percent to full width
                // and overshoots mid-way through the sine.
                float pop = on && i == have - 1 ? Mathf.Lerp(0.3f, 1f, land) * (1f + BubbleRise * Mathf.Sin(land * Mathf.PI)) : 1f;
                float w = width * pop;
                // Blocks stack upward from the floor, index 0 lowest, each three pixels shorter
                // than its slot to leave a gap.
                var cell = new Rect(area.center.x - w / 2f, floor - (i + 1) * slot - tip, w, slot - 3f);
                Color c;
                if (!on) c = new Color(1f, 1f, 1f, 0.1f);   // the mission still to go
                else if (striped) c = i % 2 == 0 ? new Color(0.93f, 0.62f, 0.36f) : new Color(0.98f, 0.76f, 0.45f);
                else c = i % 3 == 2 ? new Color(0.92f, 0.30f, 0.30f) : new Color(0.93f, 0.94f, 0.97f);
                // The top block is a wider cap on the striped tower and a rounded dome on the
                // plain one, filled only once earned.
                if (apex)
                {
                    if (striped) Panel(new Rect(cell.x - 12f, cell.y, cell.width + CardPad, cell.height),
                        on ? new Color(0.75f, 0.28f, 0.28f) : c, false);
                    else Dot(new Rect(cell.x, cell.y - cell.width * 0.35f, cell.width,
                        cell.width * 0.7f + cell.height * 0.5f), on ? new Color(0.92f, 0.30f, 0.30f) : c);
                }
                else
                {
                    // The gem sits at index needed/2, at least 1 and at most needed-2; with a
                    // single block that is -1, so no gem is drawn.
                    Panel(cell, c, false);
                    if (on && striped && i % 2 == 1)   // a soft post through the handle
                        Panel(new Rect(cell.center.x - 11f, cell.y + cell.height * BubbleRise, CardDot,
                            cell.height * CardPopSeconds), new Color(0.25f, 0.40f, 0.60f), false);
                    // A blue gem marks the middle of the tower.
                    if (on && !striped && i == Mathf.Min(needed - 2, Mathf.Max(1, needed / 2)))
                        Dot(new Rect(cell.center.x - 15f, cell.center.y - 15f, 30f, 30f),
                            new Color(0.30f, 0.60f, 0.95f));
                }
            }
            // The plain tower adds two red posts once a block is earned and, on a pass, a flame
            // that flickers around its base size.
            if (!striped)
            {
                // Two side posts at the base once the first block is in.
                if (have > 0)
                {
                    Panel(new Rect(area.center.x - width / 2f - 20f, floor - slot * RightPopTime - tip, CardDot,
                        slot * RightPopTime), new Color(0.92f, 0.30f, 0.30f), false);
                    Panel(new Rect(area.center.x + width / 2f - 2f, floor - slot * RightPopTime - tip, CardDot,
                        slot * RightPopTime), new Color(0.92f, 0.30f, 0.30f), false);
                }
                if (passed)
                {
                    // A flickering flame under the tower as it lifts off.
                    float beat = 1f + Mathf.Sin(Time.unscaledTime * 30f) * 0.15f;
                    Dot(new Rect(area.center.x - 26f, floor - 6f - tip, 52f, 90f * beat), new Color(1f, 0.6f, 0.15f, 0.95f));
                    Dot(new Rect(area.center.x - 14f, floor - 4f - tip, 28f, 56f * beat), new Color(1f, 0.92f, 0.4f, 0.95f));
                }
            }
            else if (have >= needed)
            {
                // The flag rises up the pole on a pass.
                float lift = passed ? Mathf.Clamp01((Time.time - _confettiAt) / TouchTextBoost) : 0.35f;
                // The striped tower, once full, gets a 70-pixel pole above its top; the flag rises
                // over TouchTextBoost seconds after a pass and sits at a fixed partial height
                // before.
                float poleTop = floor - needed * slot;
                Bar(new Rect(area.center.x - 2f, poleTop - 70f, 4f, 70f), new Color(1f, 1f, 1f, 0.9f));
                // The flag flaps by three pixels on a sine.
                float flapY = poleTop - CardDot - lift * SlotHeight + Mathf.Sin(Time.unscaledTime * 5f) * 3f;
                Panel(new Rect(area.center.x + 2f, flapY, 44f, 26f), Sun, false);
            }
            GUI.color = prior;
        }

        // A small picture uncovered one patch per correct step, in a fixed scatter: the
        // newest patch fades open, and a pass uncovers all of it.
        private void DrawReveal(Rect area, int needed, int have, bool passed)
        {
            // Draws the picture card centred in the area with a sun-coloured frame on a pass.
            var picture = new Rect(area.center.x - 85f, area.center.y - 110f, 170f, 220f);
            Panel(new Rect(picture.x - 8f, picture.y - 8f, picture.width + 16f, picture.height + 16f),
                passed ? Sun : new Color(CardPopSeconds, 0.38f, 0.22f), true);
            // The scene, drawn in its own group: sky, sun, bushes, a cabin and a gate.
            GUI.BeginGroup(picture);
            // Inside the group all coordinates are local to the picture, so shapes overflowing it
            // are clipped at its edges.
            float cw = picture.width, ch = picture.height;
            Bar(new Rect(0f, 0f, cw, ch), new Color(0.55f, 0.8f, 0.98f));                     // the sky
            Dot(new Rect(cw - 62f, 16f, 46f, 46f), new Color(1f, 0.85f, 0.25f));              // the sun
            Dot(new Rect(-70f, ch * 0.52f, 220f, 220f), new Color(0.45f, 0.75f, 0.4f));       // bush, left
            Dot(new Rect(40f, ch * 0.6f, 240f, 240f), new Color(0.35f, 0.66f, 0.36f));        // bush, right
            Bar(new Rect(cw * 0.5f, ch * 0.5f, 56f, 46f), new Color(0.97f, 0.93f, 0.82f));    // cabin wall
            Bar(new Rect(cw * 0.5f - 6f, ch * 0.5f - 12f, 68f, 14f), new Color(0.8f, 0.3f, 0.28f)); // cabin roof
            Bar(new Rect(cw * 0.5f + 22f, ch * 0.5f + 20f, 14f, 26f), new Color(0.5f, 0.32f, 0.2f)); // cabin door
            Bar(new Rect(34f, ch * 0.5f + 6f, 8f, 34f), new Color(0.45f, 0.3f, 0.18f));       // gate post
            Dot(new Rect(16f, ch * 0.5f - 26f, 44f, 44f), new Color(0.2f, 0.55f, 0.3f));      // gate
            // Columns follow the picture's shape: 10 patches in a 170 by 220 picture give
            // sqrt(7.7), so 3 columns and 4 rows.
            int columns = Mathf.Max(1, Mathf.CeilToInt(Mathf.Sqrt(needed * cw / ch)));
            int rows = Mathf.CeilToInt((float)needed / columns);
            // The patches open in a fixed scatter: a step past the middle that is coprime
            // with the count, so every patch is visited once.
            int step = 1;
            // With 10 patches the search tries 6 (shares 2) then 7, so the order is 0, 7, 4, 1, 8,
            // 5, 2, 9, 6, 3; with one or two patches the loop finds nothing and step stays 1.
            for (int p = needed / 2 + 1; p < needed; p++)
                if (GreyboxHud.Gcd(p, needed) == 1) { step = p; break; }
            // reveal fades the newest patch over 0.35 seconds from _builtAt, the stamp DrawBuild
            // sets when a block is earned.
            float reveal = Mathf.Clamp01((Time.time - _builtAt) / 0.35f);
            for (int i = 0; i < needed; i++)
            {
                // The i-th earned patch maps to this facet, so patches open in the scatter order
                // rather than left to right.
                int facet = i * step % needed;                                   // the same scatter every play
                // Covers stay on the patches still to earn; the newest one fades out.
                if (passed || i < have - 1 || (i == have - 1 && reveal >= 1f)) continue;
                // Facets fill row by row; in the 3-column example facet 9 sits alone in column 0
                // of the last row.
                var cell = new Rect(facet % columns * (cw / columns), facet / columns * (ch / rows),
                    cw / columns, ch / rows);
                // The last facet is widened to the right edge so a short final row leaves no gap
                // uncovered.
                if (facet == needed - 1) cell.width = cw - cell.x;               // the last patch fills the row
                // The newest patch's cover loses alpha as reveal grows; the others keep a full
                // cover.
                float show = i == have - 1 ? 1f - reveal : 1f;
                Bar(cell, new Color(0.2f, 0.22f, 0.36f, show));
                Bar(new Rect(cell.x + 2f, cell.y + 2f, cell.width - 4f, cell.height - 4f),
                    new Color(0.3f, 0.33f, 0.52f, show));
            }
            GUI.EndGroup();
        }

        /// <summary>
        /// Euclid's algorithm; Gcd(12, 8) goes (8, 4), then (4, 0), and returns 4.
        /// </summary>
        private static int Gcd(int a, int b)
        {
            while (b != 0) { int t = b; b = a % b; a = t; }
            return a;
        }

        // The number-code quiz: an optional code chart on the right, the question, the
        // prompt card, a countdown while the question is open, and the choices.
        private void DrawNumberCode(Rect body, NumberCodeGame game, ActivityController activity)
        {
            // Background, status and progress are drawn first for every step; main is the space
            // left for the quiz.
            SpeedMemBackdrop(body);
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            var main = body;
            // The code chart, with the digits of the number being spelled lit up
            // (choices and the prompt stay on the left).
            if (game.ShowCodeHint)
            {
                // The chart takes a 290-pixel column on the right, at most 460 pixels tall, with
                // ten rows for the digits 0 to 9.
                var chart = new Rect(body.xMax - 290f, body.y + 100f, 290f, Mathf.Min(body.height - 110f, 460f));
                Panel(chart, new Color(1f, 1f, 1f, 0.08f), false);
                UiText.Label(new Rect(chart.x, chart.y + 6f, chart.width, 36f), _text.Get("minigame.number_code.hint"), _small);
                float rowHeight = (chart.height - 50f) / 10f;
                // Only number-to-word questions light rows, one per digit that appears in the
                // prompt.
                string spelled = game.Asked == NumberCodeGame.Question.NumberToWord ? game.Prompt : string.Empty;
                for (int row = 0; row <= 9; row++)
                {
                    float ry = chart.y + 46f + row * rowHeight;
                    if (spelled.IndexOf((char)('0' + row)) >= 0)
                        Panel(new Rect(chart.x + 6f, ry, chart.width - 12f, rowHeight - 2f), new Color(1f, 1f, 1f, 0.16f), false);
                    UiText.Label(new Rect(chart.x + 14f, ry, 40f, rowHeight), row.ToString(), _small);
                    UiText.Label(new Rect(chart.x + 56f, ry, chart.width - 64f, rowHeight), game.Letters(row), _small);
                }
                // With the chart shown, the quiz area shrinks by the chart plus a 20-pixel gap.
                main = new Rect(body.x, body.y, body.width - 290f - 20f, body.height);
            }
            // Pair and words questions never take the picture path below.
            bool wordAsk = game.Asked == NumberCodeGame.Question.NumberToPair || game.Asked == NumberCodeGame.Question.NumberToWords;
            // During Wrong a single-number question may show its picture instead of the normal
            // layout. This falls through when no picture or word exists.
            if (game.Current == NumberCodeGame.Step.Wrong && !wordAsk
                && DrawNumberPicture(new Rect(main.x, main.y + 96f, main.width, main.height - 96f),
                    game.PromptNumber, game.Word(game.PromptNumber)))
            {
                return;
            }
            string lead = _text.Get(QuestionKey(game.Asked));
            UiText.Label(new Rect(main.x, main.y + 96f, main.width, 50f), lead, _body);
            float promptWidth = Mathf.Min(560f, main.width - 40f);
            var prompt = new Rect(main.center.x - promptWidth / 2f, main.y + 150f, promptWidth, 110f);
            // Open questions get the blue prompt card, the rest the teal one.
            bool openAsk = game.Asked == NumberCodeGame.Question.DigitToLetters || game.Asked == NumberCodeGame.Question.NumberToWord || wordAsk;
            Panel(prompt, openAsk ? ZennebexBlue : ZennebexTeal, true);
            UiText.Label(prompt, game.Prompt, _resultTitle);
            // A countdown bar while the question is open.
            if (game.StepTime > 0 && game.Current == NumberCodeGame.Step.Asking)
            {
                var track = new Rect(prompt.x, prompt.yMax + 6f, prompt.width, 12f);
                Panel(track, new Color(1f, 1f, 1f, 0.12f), false);
                // remaining is the open fraction of the step time; with 10 seconds it turns to the
                // miss colour once under 3 seconds left, and the filled part never drops below 12
                // pixels.
                float remaining = Mathf.Clamp01((float)(game.StepLeft / game.StepTime));
                if (remaining > 0f)
                    Panel(new Rect(track.x, track.y, Mathf.Max(12f, track.width * remaining), track.height),
                        remaining < 0.3f ? ZennebexMiss : Sun, false);
            }
            bool showAnswer = game.Current == NumberCodeGame.Step.Wrong || game.Current == NumberCodeGame.Step.Right;
            // Choices accept input only while Asking; the answer is revealed on both Right and
            // Wrong.
            DrawChoices(prompt.yMax + 28f, main, game.Options, game.Selected, game.Answer, game.Chosen, game.Current == NumberCodeGame.Step.Asking, showAnswer, false);
        }

        /// <summary>
        /// Draws the number's picture with its caption and returns true, or draws nothing and
        /// returns false when there is no picture or the word is empty; the picture store is made
        /// on first use.
        /// </summary>
        private bool DrawNumberPicture(Rect area, int number, string word)
        {
            _numberPictures ??= new NumberPictures();
            var picture = _numberPictures.Get(number);
            if (picture == null || string.IsNullOrEmpty(word)) return false;
            // height is the horizontal size and width the vertical one, a 1.6 to 1 shape; an 800
            // by 600 area gives min(760, 816, 560) = 560 across and 350 down, framed by 592 by
            // 436.
            float height = Mathf.Min(area.width - 40f, (area.height - 90f) * 1.6f, 560f);
            float width = height / 1.6f;
            var frame = new Rect(area.center.x - height / 2f - 16f,
                area.y + (area.height - width - 86f) / 2f, height + 32f, width + 86f);
            Panel(frame, Ink, true);
            GUI.DrawTexture(new Rect(frame.x + 16f, frame.y + 16f, height, width), picture, ScaleMode.StretchToFill);
            UiText.Label(new Rect(frame.x, frame.y + width + 20f, frame.width, 56f),
                number + "  ·  " + word.ToUpperInvariant(), _resultTitle);
            return true;
        }

        /// <summary>
        /// Maps each question kind to its lead text key; NumberToPair and any unlisted value fall
        /// to the pair key.
        /// </summary>
        private static string QuestionKey(NumberCodeGame.Question asked) => asked switch
        {
            NumberCodeGame.Question.DigitToLetters => "minigame.number_code.digit_to_letters",
            NumberCodeGame.Question.LettersToDigit => "minigame.number_code.letters_to_digit",
            NumberCodeGame.Question.NumberToWord => "minigame.number_code.number_to_word",
            NumberCodeGame.Question.WordToNumber => "minigame.number_code.word_to_number",
            NumberCodeGame.Question.NumberToWords => "minigame.number_code.number_to_words",
            _ => "minigame.number_code.number_to_pair",
        };
    }
}
