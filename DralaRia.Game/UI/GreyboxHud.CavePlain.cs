/*
 * Draws the greybox screens for two mini-games: the catch game's hook and catch effects, and the
 * plain cave game's question, answer chips and grid. Each method reads the game object's state
 * every frame, so what is drawn follows the game's current step. Timers are Time.unscaledTime
 * measured from stored moments (_catchSelectedAt, _catchAt, _catchStepAt), and Once keys let a
 * particle burst start only once per event. In the cave, chips and open cells register taps only
 * while walking. Cell options run from 1 to 63 and chip options start at 100, so the two never
 * overlap.
 */
using DralaRia.Content;
using DralaRia.Game.Controls;
using DralaRia.Progression;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>The line and the bobbing hook under the chosen spot. The bobber hangs at a set
        /// length, so the hook point drops with the spot.</summary>
        private void DrawCatchHook(Rect water, Rect at)
        {
            Texture2D hook = MiniArt.Get(CatchArt, "hook_bobber");
            // The bobber height follows the spot's height but stays between 60 and 120. For
            // example, a spot 80 high gives a bob of 88.
            float bob = Mathf.Clamp(at.height * 1.1f, 60f, 120f);
            // Keeps the sprite's width at 115/280 of its height, so a bob of 88 is about 36 wide.
            float barWidth = bob * 115f / 280f;
            float drop = at.y + at.height * 0.35f
                         + 14f * Wobble(Time.unscaledTime - _catchSelectedAt, 2.5f, 6f);
            // hookY is the top of the bobber sprite, a full bob length above the swaying drop
            // point.
            float hookY = drop - bob;
            // The line is drawn only when the bobber top is below the water's top edge, so it is
            // never given a negative height.
            if (hookY > water.y)
            {
                // The extra tenth of the bob lets the line run into the sprite, so no gap shows
                // where it meets the bobber.
                Bar(new Rect(at.center.x - 1f, water.y, 2f, hookY - water.y + bob * 0.1f),
                    new Color(1f, 1f, 1f, 0.85f));
            }
            // Tilts the bobber by up to 3 degrees either way.
            float bite = Mathf.Sin(Time.unscaledTime * 2.5f) * 3f;
            ArtSpriteTurned(new Rect(at.center.x - barWidth / 2f, hookY, barWidth, bob), hook, new Vector2(at.center.x, hookY), bite, Color.white);
        }

        private void DrawCatchEffects(Rect water, float width, float height,
                                      MiniGames.Catch.CatchGame game)
        {
            float now = Time.unscaledTime;
            Texture2D caught = MiniArt.Get(CatchArt, "fish_caught");
            Texture2D splash = MiniArt.Get(CatchArt, "splash");
            // Each slot in _catchAt is the time of one catch, and _catchFrom holds the point where
            // that fish leapt from.
            for (int i = 0; i < _catchAt.Length; i++)
            {
                float age = now - _catchAt[i];
                // Slots whose time is still ahead, or older than RightPopTime, are skipped.
                if (age < 0f || age > RightPopTime)
                {
                    continue;
                }
                Vector2 from = _catchFrom[i];
                float fishSize = Mathf.Min(height * 1.4f, LineHeight);
                // The key joins the slot index and its catch time, so a later catch in the same
                // slot starts a new burst.
                if (Once("catch.leap." + i, _catchAt[i]))
                {
                    Burst(Bits.Drops, from, 14, Mathf.Max(8f, fishSize * 0.08f),
                        new Color(0.55f, 0.85f, 1f), fishSize / 110f);
                }
                // The splash fades out over the first 0.6 seconds.
                ArtSprite(new Rect(from.x - fishSize * 0.6f, from.y - fishSize * 0.2f, fishSize * 1.2f, fishSize * 0.84f),
                          splash, new Color(1f, 1f, 1f, Mathf.Clamp01(1f - age / 0.6f)));
                // The vertical offset is k·age² − k·age, with k at 0.9 of the water height. The
                // fish rises to k/4 above its start at age 0.5 and is back at its start at age 1.
                Vector2 fish = from + new Vector2(0f, -(water.height * 0.9f) * age
                                                      + water.height * 0.9f * age * age);
                // The fish turns from −20 degrees by 60 degrees a second. It is fully visible
                // until 0.6 seconds, then fades to nothing at 0.9.
                ArtSpriteTurned(new Rect(fish.x - fishSize / 2f, fish.y - fishSize / 2f, fishSize, fishSize * 0.9f),
                                caught, fish, -20f + 60f * age,
                                new Color(1f, 1f, 1f, Mathf.Clamp01((0.9f - age) / 0.3f)));
            }
            // "Not that one" rolls a boot over the mistake, and leaves at last.
            if (game.Current == MiniGames.Catch.CatchGame.Step.Wrong && game.Mistake >= 0
                && game.Mistake < _catchSpots.Length)
            {
                // The boot shows for 1.4 seconds. Once that time is up the method returns here, so
                // the confetti check and DrawBits below are not reached on that frame.
                float age = now - _catchStepAt;
                if (age > 1.4f)
                {
                    return;
                }
                Texture2D boot = MiniArt.Get(CatchArt, "boot");
                Vector2 at = _catchSpots[game.Mistake];
                float bootSize = Mathf.Min(height * 1.5f, 160f);
                // Over the first 0.4 seconds the boot eases upward by half its size on a quarter
                // sine, then stays there.
                float dropY = at.y - bootSize * 0.4f
                              - Mathf.Sin(Mathf.Clamp01(age / 0.4f) * Mathf.PI * 0.5f) * bootSize * 0.5f;
                // Rocks ±10 degrees, and fades out between 1.1 and 1.4 seconds.
                ArtSpriteTurned(new Rect(at.x - bootSize / 2f, dropY - bootSize * 0.38f, bootSize, bootSize * 0.76f),
                                boot, new Vector2(at.x, dropY), Mathf.Sin(age * 10f) * 10f,
                                new Color(1f, 1f, 1f, Mathf.Clamp01((1.4f - age) / 0.3f)));
                if (Once("catch.boot", _catchStepAt))
                {
                    Burst(Bits.Drops, at, 10, Mathf.Max(8f, bootSize * 0.07f), new Color(0.55f, 0.85f, 1f), bootSize / 120f);
                }
            }
            if (game.Current == MiniGames.Catch.CatchGame.Step.Right && Once("catch.right", _catchStepAt))
            {
                Burst(Bits.Confetti, new Vector2(water.center.x, water.y + water.height * 0.25f), 36,
                      16f, Sun, 1.8f);
            }
            DrawBits();
        }

        private void DrawCavePlain(Rect body, MiniGames.Cave.CaveGame game, ActivityController activity)
        {
            // A 56-high status strip runs across the top of the body, and the question begins 70
            // below the body's top.
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            bool turned;
            Rect cave;
            float cell;
            MiniGames.Catch.CatchRound ask = game.Round;
            // The method draws nothing more when there is no round, or while the game is waiting
            // or done.
            if (ask == null || game.Current == MiniGames.Cave.CaveGame.Step.Waiting
                || game.Current == MiniGames.Cave.CaveGame.Step.Done)
            {
                return;
            }
            // Built once and then reused on later frames. It needs _resultTitle to exist before
            // this runs.
            if (_catchAsk == null)
            {
                _catchAsk = new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            }
            bool walking = game.Current == MiniGames.Cave.CaveGame.Step.Walking;
            bool chosen = game.Current == MiniGames.Cave.CaveGame.Step.Right;
            bool wrong = game.Current == MiniGames.Cave.CaveGame.Step.Wrong;
            int good = game.Good;
            float y = body.y + 70f;
            string askText = Resolve(ask.PromptKey, ask.PromptArgs);
            Rect question = new Rect(body.x + 30f, y, body.width - 60f, _upright ? 110f : 70f);
            GUIStyle questionStyle = new GUIStyle(_catchAsk) { fontSize = 28 };
            // The panel grows to fit the wrapped prompt and its padding, capped at 200 upright or
            // 110 otherwise. For example, upright text needing 150 gives 170.
            question.height = Mathf.Max(question.height,
                Mathf.Min(questionStyle.CalcHeight(new GUIContent(askText ?? string.Empty),
                    question.width - 32f) + 20f, _upright ? 200f : 110f));
            Panel(new Rect(question.x - 5f, question.y - 5f, question.width + 10f, question.height + 10f),
                Sun, true);
            Panel(question, Ink, false);
            Rect textAt = new Rect(question.x + 16f, question.y + 4f, question.width - 32f, question.height - 8f);
            UiText.Label(textAt, askText, FitStyle(_catchAsk, askText, textAt));
            y = question.yMax + 10f;
            // Answers past the number of gem colours are not shown.
            int choices = Mathf.Min(ask.Fish.Count, CaveGem.Length);
            // More than three answers, or more than two on an upright screen, gives two columns.
            // Otherwise all answers share one row.
            int columns = choices > 3 || (_upright && choices > 2) ? 2 : choices;
            // Max(1, columns) guards the division when there are no answers. The chip loop then
            // runs zero times, so the modulo by columns is never reached.
            int rowsOf = Mathf.CeilToInt((float)choices / Mathf.Max(1, columns));
            float chipHeight = _upright ? 64f : 56f;
            float chipWidth = (body.width - 40f - (columns - 1) * 10f) / Mathf.Max(1, columns);
            GUIStyle reply = new GUIStyle(_small) { alignment = TextAnchor.MiddleLeft, fontSize = 26, fontStyle = FontStyle.Bold, wordWrap = true };
            reply.normal.textColor = CellInk;
            GUIStyle letter = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 28, fontStyle = FontStyle.Bold };
            letter.normal.textColor = CellInk;
            const float Gap = 10f;
            float swatch = chipHeight - 12f;
            // The fit loop may grow the chips toward this height, which is 40 more upright and 28
            // more otherwise.
            float outline = chipHeight + (_upright ? 40f : 28f);
            // Measured once with the starting chip sizes. The fit loop does not change it.
            float textWidth = chipWidth - swatch - 28f;
            bool AllFit()
            {
                for (int i = 0; i < choices; i++)
                {
                    if (reply.CalcHeight(new GUIContent(ask.Fish[i].Label ?? string.Empty), textWidth) > chipHeight - 8f)
                    {
                        return false;
                    }
                }
                return true;
            }
            // The cave is drawn sideways on an upright touch screen.
            Rect Square(int up, int across)
            {
                if (!turned)
                {
                    // Unturned, the first index runs across 9 columns and the second runs down 7
                    // rows. Turned, the two axes swap.
                    return new Rect(cave.x + up * cell, cave.y + across * cell, cell, cell);
                }
                return new Rect(cave.x + across * cell, cave.y + up * cell, cell, cell);
            }
            void Disc(Vector2 centre, float radius, Color colour)
            {
                Dot(new Rect(centre.x - radius, centre.y - radius, radius * 2f, radius * 2f), colour);
            }
            // The font shrinks to 22 first, then the chip grows in steps of 8 until it reaches
            // outline, then the font shrinks to 16. In landscape the chip goes 56, 64, 72, 80, 88,
            // and can overshoot outline by up to 8.
            while (!AllFit() && (reply.fontSize > 22 || chipHeight < outline || reply.fontSize > 16))
            {
                if (reply.fontSize > 22) { reply.fontSize -= 2; }
                else if (chipHeight < outline) { chipHeight += 8f; }
                else { reply.fontSize -= 2; }
            }
            for (int i = 0; i < choices; i++)
            {
                Rect chip = new Rect(body.x + 20f + (i % columns) * (chipWidth + Gap),
                    y + (i / columns) * (chipHeight + 8f), chipWidth, chipHeight);
                // The border shows green for the right pick, the wrong colour on the mistaken
                // chip, and Sun on the answer that should have been picked.
                Color keycap = chosen && i == good ? Done : wrong && i == game.Mistake ? Wrong
                    : wrong && i == good ? Sun : CaveGem[i];
                Panel(new Rect(chip.x - 3f, chip.y - 3f, chip.width + 6f, chip.height + 6f), keycap, false);
                Panel(chip, new Color(0.95f, 0.96f, 0.98f), false);
                Rect key = new Rect(chip.x + 6f, chip.center.y - swatch / 2f, swatch, swatch);
                Dot(key, CaveGem[i]);
                UiText.Label(key, CaveLetter[i], letter);
                string label = ask.Fish[i].Label ?? string.Empty;
                UiText.Label(new Rect(key.xMax + 8f, chip.y + 4f, chip.width - key.width - CardDot, chip.height - 8f),
                    label, reply);
                if (walking)
                {
                    Tap(chip, new TapAction { Option = 100 + i });
                }
            }
            y += rowsOf * (chipHeight + 8f) + 2f;
            // For 2.5 seconds after a catch the catch count is shown. Before the first move a hint
            // is shown, and otherwise the turn text.
            string said = game.SinceCaught < 2.5f && walking
                ? _text.Format("cave.caught", game.Caught.ToString(), "3")
                : walking && !game.Moved ? _text.Get(TouchControls.Live ? "cave.go.touch" : "cave.go")
                : _text.Get("cave.turn");
            Rect said2 = new Rect(body.x + 100f, y, body.width - 200f, _upright ? 72f : 34f);
            // One lit dot for each catch still to make.
            for (int i = 0; i < 3; i++)
            {
                // For example, with one catch made, dots 0 and 1 are lit.
                Dot(new Rect(body.x + 22f + i * 24f, said2.center.y - 9f, 18f, 18f),
                    i < 3 - game.Caught ? CaveExplorer : new Color(1f, 1f, 1f, 0.18f));
            }
            UiText.Label(said2, said, FitStyle(new GUIStyle(_small)
                { alignment = TextAnchor.MiddleCenter, fontSize = _upright ? 30 : 24, wordWrap = _upright },
                said, said2));
            y = said2.yMax + 6f;
            // The cave, turned on its side on an upright touch screen.
            Rect room = new Rect(body.x + 16f, y, body.width - 32f, Mathf.Max(220f, body.yMax - y - 8f));
            turned = _upright && TouchControls.Live;
            int leftAttempt = turned ? 7 : 9;
            int topAttempt = turned ? 9 : 7;
            // Cell size is the largest square that fits the grid in the room. The cave is centred
            // across and sits at the top of the room.
            cell = Mathf.Min(room.width / leftAttempt, room.height / topAttempt);
            cave = new Rect(room.center.x - cell * leftAttempt / 2f, room.y, cell * leftAttempt, cell * topAttempt);
            Panel(new Rect(cave.x - 6f, cave.y - 6f, cave.width + 12f, cave.height + 12f),
                wrong ? Wrong : chosen ? Done : new Color(1f, 1f, 1f, 0.22f), true);
            Bar(cave, CaveRock);
            for (int ax = 0; ax < 7; ++ax)
            {
                for (int ay = 0; ay < 9; ++ay)
                {
                    // Only open squares get a floor and a tap target. Closed squares keep the rock
                    // fill drawn beneath them.
                    if (!game.Open(ay, ax))
                    {
                        continue;
                    }
                    Rect square = Square(ay, ax);
                    Bar(new Rect(square.x + 1f, square.y + 1f, square.width - 2f, square.height - 2f), CaveFloor);
                    if (walking)
                    {
                        // The option is the cell index plus one. For example, ay 3 and ax 2 gives
                        // 22.
                        Tap(square, new TapAction { Option = ay + ax * 9 + 1 });
                    }
                }
            }
            GUIStyle gemLabel = new GUIStyle(letter)
                { fontSize = Mathf.Clamp(Mathf.RoundToInt(cell * 0.52f), 18, 48) };
            for (int i = 0; i < choices && i < game.Gems.Count; i++)
            {
                if (chosen && i == good)
                {
                    continue; // it has gone into the explorer's coat
                }
                // Gem positions use the same index as the cells: %9 gives the first axis and /9
                // the second. For example, 22 maps to Square(4, 2).
                Rect at = Square(game.Gems[i] % 9, game.Gems[i] / 9);
                bool goodFirst = wrong && i == good;
                if (goodFirst || wrong && i == game.Mistake)
                {
                    // A slightly larger ring behind the gem marks the correct gem in Sun and the
                    // mistaken one in the wrong colour.
                    Disc(at.center, cell * 0.5f, goodFirst ? Sun : Wrong);
                }
                Disc(at.center, cell * 0.44f, CaveGem[i]);
                Disc(new Vector2(at.center.x - cell * 0.12f, at.center.y - cell * 0.14f), cell * 0.08f,
                    new Color(1f, 1f, 1f, 0.75f));
                UiText.Label(at, CaveLetter[i], gemLabel);
            }
            // Drawn in order: two ears, head, eye whites, then pupils. Each later disc covers the
            // earlier ones.
            Vector2 dragonAt = Square(game.DragonX, game.DragonY).center;
            // A little dragon.
            Disc(new Vector2(dragonAt.x - cell * 0.22f, dragonAt.y - cell * 0.3f), cell * 0.1f, CaveDragon);
            Disc(new Vector2(dragonAt.x + cell * 0.22f, dragonAt.y - cell * 0.3f), cell * 0.1f, CaveDragon);
            Disc(dragonAt, cell * 0.38f, CaveDragon);
            Disc(new Vector2(dragonAt.x - cell * 0.14f, dragonAt.y - cell * 0.08f), cell * 0.09f, Color.white);
            Disc(new Vector2(dragonAt.x + cell * 0.14f, dragonAt.y - cell * 0.08f), cell * 0.09f, Color.white);
            Disc(new Vector2(dragonAt.x - cell * 0.14f, dragonAt.y - cell * 0.08f), cell * 0.04f, CellInk);
            Disc(new Vector2(dragonAt.x + cell * 0.14f, dragonAt.y - cell * 0.08f), cell * 0.04f, CellInk);
            // The explorer is hidden only when the wrong step comes with being eaten.
            if (!wrong || !game.Eaten)
            {
                Vector2 goodAt = Square(game.X, game.Y).center;
                Disc(goodAt, cell * 0.32f, chosen ? Done : CaveExplorer);
                // A brown brim and crown make a hat above the body, and two small dots make the
                // eyes.
                Bar(new Rect(goodAt.x - cell * 0.36f, goodAt.y - cell * 0.26f, cell * 0.72f, cell * 0.1f),
                    new Color(0.55f, 0.36f, 0.2f));
                Bar(new Rect(goodAt.x - cell * 0.2f, goodAt.y - cell * 0.42f, cell * 0.4f, cell * 0.18f),
                    new Color(0.55f, 0.36f, 0.2f));
                Disc(new Vector2(goodAt.x - cell * 0.11f, goodAt.y), cell * 0.04f, CellInk);
                Disc(new Vector2(goodAt.x + cell * 0.11f, goodAt.y), cell * 0.04f, CellInk);
            }
        }
    }
}
