/*
 * Draws the tower-stacking mini-game screen of the HUD with Unity's immediate-mode GUI, redrawing
 * everything on each GUI event. DrawTower is the entry point: it uses textured art when the crate
 * and crane textures load and the backdrop draws, and otherwise hands off to DrawTowerPlain, which
 * draws the same layout with flat panels and bars. Both read the TowerGame state (step, stacked
 * blocks, crane and fall positions, tray order, selection, mistake and fall counters) and lay out
 * a prompt, a picture of the stack under a crane, and a tray of item tiles. Taps on tray tiles
 * register option item + 1 and taps on the picture register TowerDropTap, only while the step is
 * Placing. The art path also keeps `_tower*` fields between calls and compares them with the game
 * state to spot new steps, landings, picks and falls, which start sounds, bursts and timed
 * animations.
 */
#nullable enable

using DralaRia.Content;
using DralaRia.Dialogue;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Order;
using DralaRia.MiniGames.Tower;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Flat fallback: after status and progress it draws the prompt box, a sky panel with
        /// ground, steel base, stack, rail and load, and the tray, all sized from `body`.
        /// </summary>
        private void DrawTowerPlain(UnityEngine.Rect body, DralaRia.MiniGames.Tower.TowerGame game, ActivityController activity)
        {
            DrawStatus(new UnityEngine.Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            OrderPuzzle? puzzle = game.Puzzle;
            // While there is no puzzle, or the step is Waiting or Done, only the status and
            // progress bars are shown.
            if (puzzle is null || game.Current == TowerGame.Step.Waiting || game.Current == TowerGame.Step.Done) return;

            // The prompt style is built once from `_resultTitle` and reused on later calls;
            // FitStyle then adapts it to each prompt.
            if (_catchAsk == null)
                _catchAsk = new UnityEngine.GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = UnityEngine.TextAnchor.MiddleCenter };

            bool building = game.Current == TowerGame.Step.Placing;
            bool falling = game.Current == TowerGame.Step.Falling;
            bool wrong = game.Current == TowerGame.Step.Wrong;
            bool right = game.Current == TowerGame.Step.Right;
            int count = puzzle.Items.Count;

            float y = body.y + 70f;
            // A tower-specific text entry, "tower." plus the puzzle's key, wins when the text
            // table has it; otherwise the puzzle's own key is used.
            string key = _text.Has("tower." + puzzle.PromptKey) ? "tower." + puzzle.PromptKey : puzzle.PromptKey;
            string prompt = Resolve(key, puzzle.PromptArgs) + " · " + _text.Get("tower.first");
            UnityEngine.Rect questionRect = new UnityEngine.Rect(body.x + 30f, y, body.width - 60f, 72f);
            Panel(new UnityEngine.Rect(questionRect.x - 5f, questionRect.y - 5f, questionRect.width + 10f, questionRect.height + 10f), Sun, true);
            Panel(questionRect, Ink, false);
            UnityEngine.Rect textRect = new UnityEngine.Rect(questionRect.x + 16f, questionRect.y + 4f, questionRect.width - 32f, questionRect.height - 8f);
            UiText.Label(textRect, prompt, FitStyle(_catchAsk, prompt, textRect));
            y = questionRect.yMax + 12f;

            // The region takes what is left of `body` below the prompt but never less than 300
            // high, so on short screens it can run past the bottom of `body`.
            UnityEngine.Rect region = new UnityEngine.Rect(body.x + 16f, y, body.width - 32f, UnityEngine.Mathf.Max(300f, body.yMax - y - 8f));
            // The tray has 4 columns in portrait (`_upright`) and 2 in landscape.
            int tray = _upright ? 4 : 2;
            // Rows are a ceiling division with a floor of 1, e.g. 5 items in 2 columns give (5 +
            // 1) / 2 = 3 rows, and 0 items still give 1 row, so the tile height division below
            // never divides by zero.
            int rows = UnityEngine.Mathf.Max(1, (count + tray - 1) / tray);
            UnityEngine.Rect pictureRect;
            UnityEngine.Rect trayRect;
            if (_upright)
            {
                // Portrait puts the tray under the picture, at most 30% of the region's height or
                // 74 px per row, whichever is smaller.
                float trayHeight = UnityEngine.Mathf.Min(region.height * 0.3f, rows * 74f);
                pictureRect = new UnityEngine.Rect(region.x, region.y, region.width, region.height - trayHeight - 10f);
                trayRect = new UnityEngine.Rect(region.x, pictureRect.yMax + 10f, region.width, trayHeight);
            }
            else
            {
                // Landscape puts the tray to the right, at most 420 px or 38% of the region wide,
                // with its height capped at 86 px per row.
                float trayWidth = UnityEngine.Mathf.Min(420f, region.width * 0.38f);
                pictureRect = new UnityEngine.Rect(region.x, region.y, region.width - trayWidth - 26f, region.height);
                trayRect = new UnityEngine.Rect(pictureRect.xMax + 12f, region.y, trayWidth, UnityEngine.Mathf.Min(region.height, rows * 86f));
            }

            // The picture's frame shows how the last answer went.
            Panel(new UnityEngine.Rect(pictureRect.x - 5f, pictureRect.y - 5f, pictureRect.width + 10f, pictureRect.height + 10f), wrong ? Wrong : right ? Done : new UnityEngine.Color(1f, 1f, 1f, 0.22f), true);
            Panel(pictureRect, TowerSky, false);

            UnityEngine.GUIStyle no = new UnityEngine.GUIStyle(_small) { alignment = UnityEngine.TextAnchor.MiddleCenter, fontSize = 28, fontStyle = UnityEngine.FontStyle.Bold };
            no.normal.textColor = CellInk;
            // Block height leaves room for the 14 px ground and a 16 px margin, and divides by
            // count + 1.9 so the full stack plus the hanging load fit; e.g. a 500 px picture with
            // 6 items gives (500 − 30) / 7.9 ≈ 59.5, capped to 58.
            float blockHeight = UnityEngine.Mathf.Min(58f, (pictureRect.height - 14f - 16f) / (count + 1.9f));
            // `ground` is the top edge of the 14 px ground strip; block i sits i + 1 block heights
            // above it.
            float ground = pictureRect.yMax - 14f;
            Bar(new UnityEngine.Rect(pictureRect.x, ground, pictureRect.width, 14f), new UnityEngine.Color(0.26f, 0.3f, 0.2f));
            // The steel base spans the middle 36% of the picture, from 32% to 68% of its width,
            // the same span the art path uses for its runway.
            Bar(new UnityEngine.Rect(pictureRect.x + pictureRect.width * 0.32f, ground, pictureRect.width * 0.36f, 14f), TowerSteel);

            for (int i = 0; i < game.Blocks.Count; i++)
            {
                TowerBlock block = game.Blocks[i];
                // Block Centre and Width are fractions of the picture width, so they scale with
                // it; 2 px are taken off the height to leave a gap between blocks.
                UnityEngine.Rect blockRect = new UnityEngine.Rect(pictureRect.x + pictureRect.width * (float)(block.Centre - (block.Width / 2d)), ground - ((i + 1) * blockHeight), pictureRect.width * (float)block.Width, blockHeight - 2f);
                bool latest = i == game.Blocks.Count - 1;
                // On Right every block is marked green; otherwise only the newest block gets the
                // Sun mark, for 0.7 after a perfect drop.
                UnityEngine.Color mark = right ? Done : latest && game.SincePerfect < 0.7 ? Sun : UnityEngine.Color.clear;
                // Values are shown only on Right, formatted through ValueKey when one is set and
                // shown raw when it is not.
                string? value = right && puzzle.Values is not null && i < puzzle.Values.Count
                    ? (string.IsNullOrEmpty(puzzle.ValueKey) ? puzzle.Values[block.Item] : _text.Format(puzzle.ValueKey!, puzzle.Values[block.Item])) : null;
                DrawTowerBlock(blockRect, puzzle.Items[block.Item], mark, no, value);
            }

            float rail = pictureRect.y + 8f;
            Bar(new UnityEngine.Rect(pictureRect.x + 6f, rail, pictureRect.width - 12f, 6f), TowerSteel);
            float cellWidth = pictureRect.width * (float)game.Width;
            // The hanging load's top sits just under the rail, offset by 30% of a block height.
            float hangY = rail + 6f + (blockHeight * 0.3f);
            // `resting` is the top of the slot the next block would fill, one block above the
            // current stack.
            float resting = ground - ((game.Blocks.Count + 1) * blockHeight);
            if (building || falling)
            {
                // While falling, the load follows FallingX and its top moves from `hangY` to
                // `resting` by FallShare; Mathf.Lerp clamps that share to 0..1. While placing it
                // hangs at CraneX.
                float anchorX = falling ? (float)game.FallingX : (float)game.CraneX;
                float centre = pictureRect.x + (pictureRect.width * anchorX);
                float top = falling ? UnityEngine.Mathf.Lerp(hangY, resting, (float)game.FallShare) : hangY;
                // The cable is drawn only while placing, so a falling block looks released.
                if (!falling) Bar(new UnityEngine.Rect(centre - 3f, rail, 6f, hangY - rail), TowerSteel);
                UnityEngine.Rect load = new UnityEngine.Rect(centre - (cellWidth / 2f), top, cellWidth, blockHeight - 2f);
                // A Selected value below zero means nothing is picked, and a faint empty outline
                // stands in for the load.
                if (game.Selected >= 0) DrawTowerBlock(load, puzzle.Items[game.Selected], Sun, no, null);
                else Panel(load, new UnityEngine.Color(1f, 1f, 1f, 0.14f), false);
            }
            else if (wrong && game.Mistake >= 0)
            {
                // On Wrong, the rejected item is drawn where it would have rested, at FallingX, in
                // the Wrong colour.
                UnityEngine.Rect wrongRect = new UnityEngine.Rect(pictureRect.x + (pictureRect.width * (float)game.FallingX) - (cellWidth / 2f), resting, cellWidth, blockHeight - 2f);
                DrawTowerBlock(wrongRect, puzzle.Items[game.Mistake], Wrong, no, null);
            }

            // The fall marker stays for 0.9 after a block falls, and for as long as FellOut holds;
            // it sits on the ground at the FellAt fraction, half a block high.
            if (game.SinceFell < 0.9 || game.FellOut)
                Panel(new UnityEngine.Rect(pictureRect.x + (pictureRect.width * (float)game.FellAt) - (cellWidth / 2f), ground - (blockHeight * 0.5f), cellWidth, blockHeight * 0.5f), Wrong, false);

            if (game.Fallen > 0)
            {
                // The fallen counter is shown against a fixed limit of 3 through the
                // "tower.fallen" text format.
                string label = _text.Format("tower.fallen", game.Fallen.ToString(), 3.ToString());
                UnityEngine.Rect labelRect = new UnityEngine.Rect(pictureRect.x + 10f, pictureRect.yMax - 14f - 34f, pictureRect.width * 0.28f, 30f);
                UiText.Label(labelRect, label, FitStyle(new UnityEngine.GUIStyle(_small) { alignment = UnityEngine.TextAnchor.MiddleLeft, fontSize = 20 }, label, labelRect));
            }

            // The whole picture becomes the drop target only while Placing with an item selected,
            // so a tap there cannot drop an empty hook.
            if (building && game.Selected >= 0)
            {
                // The tap hint appears only when touch controls are live; the drop tap itself is
                // registered either way.
                if (TouchControls.Live)
                {
                    string tap = _text.Get("tower.tap");
                    UnityEngine.Rect tapRect = new UnityEngine.Rect(pictureRect.x + 10f, pictureRect.y + (pictureRect.height * 0.42f), pictureRect.width * 0.26f, 60f);
                    UiText.Label(tapRect, tap, FitStyle(new UnityEngine.GUIStyle(_small) { alignment = UnityEngine.TextAnchor.MiddleLeft, fontSize = 20, wordWrap = true }, tap, tapRect));
                }
                Tap(pictureRect, new TapAction { Option = TowerDropTap });
            }

            // Tile n sits at column n % tray and row n / tray, inset 5 px on each side; e.g. with
            // 2 columns, n = 5 lands in column 1, row 2.
            float tileWidth = trayRect.width / tray;
            float tileHeight = trayRect.height / rows;
            for (int n = 0; n < game.Tray.Count; n++)
            {
                int item = game.Tray[n];
                UnityEngine.Rect cell = new UnityEngine.Rect(trayRect.x + ((n % tray) * tileWidth) + 5f, trayRect.y + ((n / tray) * tileHeight) + 5f, tileWidth - 10f, tileHeight - 10f);
                // A stacked item leaves a faint empty slot, so the remaining tiles keep their
                // places in the tray.
                if (game.IsStacked(item)) Panel(cell, new UnityEngine.Color(1f, 1f, 1f, 0.06f), false);
                else
                {
                    bool ready = (building || falling) && item == game.Selected;
                    DrawTowerBlock(cell, puzzle.Items[item], wrong && item == game.Mistake ? Wrong : ready ? Sun : new UnityEngine.Color(1f, 1f, 1f, 0.15f), no, null);
                    // A tile tap carries the item index plus one, and is registered only while
                    // Placing.
                    if (building) Tap(cell, new TapAction { Option = item + 1 });
                }
            }
        }

        /// <summary>
        /// Art version of the screen. It needs the crate and crane textures and a successful
        /// MiniBackdrop; the `||` short-circuit means the backdrop is attempted only when both
        /// textures exist.
        /// </summary>
        private void DrawTower(UnityEngine.Rect body, DralaRia.MiniGames.Tower.TowerGame game, ActivityController activity)
        {
            if (MiniArt.Get(TowerArt, "crate") == null || MiniArt.Get(TowerArt, "crane") == null
                || !MiniBackdrop(body, TowerArt, "background"))
            {
                DrawTowerPlain(body, game, activity);
                return;
            }

            DrawStatusArt(body, activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            OrderPuzzle? puzzle = game.Puzzle;
            // Same early exit as the plain path, and it comes before any `_tower*` tracking, so
            // none of that state changes while the game is waiting or done.
            if (puzzle is null || game.Current == TowerGame.Step.Waiting || game.Current == TowerGame.Step.Done) return;

            // Unscaled time keeps the animation timers independent of Time.timeScale.
            float now = UnityEngine.Time.unscaledTime;
            // OnGUI runs for layout and input events as well as repaint, so state that must move
            // once per frame is updated only when this is true.
            bool repaint = UnityEngine.Event.current.type == UnityEngine.EventType.Repaint;
            // A new step is a new cue.
            if (game.Current != _towerStep)
            {
                // Each step change plays its cue once and stamps `_towerStepAt`, which later
                // drives the wrong-shake, the frame pulse, the mascot and the confetti.
                if (game.Current == TowerGame.Step.Falling) ArtSound.Play("fx.fall", 0.5f, 1f);
                else if (game.Current == TowerGame.Step.Right) ArtSound.Play("fx.collect", 1f, 1f);
                else if (game.Current == TowerGame.Step.Wrong) ArtSound.Play("fx.thud");
                _towerStep = game.Current;
                _towerStepAt = now;
            }

            bool building = game.Current == TowerGame.Step.Placing;
            bool falling = game.Current == TowerGame.Step.Falling;
            bool wrong = game.Current == TowerGame.Step.Wrong;
            bool right = game.Current == TowerGame.Step.Right;
            int count = puzzle.Items.Count;
            // A negative `_towerSeen` (not yet set) or a stack that has shrunk, as when a new
            // puzzle starts, resets the count so it is not mistaken for a landing.
            if (_towerSeen < 0 || game.Blocks.Count < _towerSeen) _towerSeen = game.Blocks.Count;
            // Stack growth since the last call means a block landed. The landing time is stamped
            // and the thunk plays with a random pitch between 0.9 and 1.05. The ding's pitch
            // climbs 0.05 per block, so five blocks give 1.25.
            if (game.Blocks.Count > _towerSeen)
            {
                _towerLandAt = now;
                ArtSound.Play("fx.thunk", 0.9f, UnityEngine.Random.Range(0.9f, 1.05f));
                // Only a perfect drop earns the ding, and its pitch rises with the stack.
                if (game.SincePerfect < 0.3) ArtSound.Play("fx.ding", 0.7f, 1f + 0.05f * game.Blocks.Count);
            }
            if (repaint)
            {
                // A newly selected item (Selected changing to 0 or above) starts the pick-up pop
                // timer and sound; deselecting to −1 only records the value.
                if (game.Selected != _towerPicked && game.Selected >= 0)
                {
                    _towerPickAt = now;
                    ArtSound.Play("fx.pop", 0.6f);
                }
                _towerPicked = game.Selected;
                // A rise in the fallen count plays the crash sounds once, and the stored count
                // follows the game's.
                if (game.Fallen > _towerFallen)
                {
                    ArtSound.Play("fx.thud", 0.8f);
                    ArtSound.Play("fx.crack", 0.5f);
                }
                _towerFallen = game.Fallen;
            }
            // Updated on every event, not only on repaint, so each landing is seen exactly once.
            _towerSeen = game.Blocks.Count;

            float y = body.y + 70f;
            string key = _text.Has("tower." + puzzle.PromptKey) ? "tower." + puzzle.PromptKey : puzzle.PromptKey;
            string prompt = Resolve(key, puzzle.PromptArgs) + " · " + _text.Get("tower.first");
            // The sign is centred, at most 1100 px wide, and taller in portrait (112 px against 76
            // px) for wrapped text.
            float question = UnityEngine.Mathf.Min(1100f, body.width - 60f);
            UnityEngine.Rect questionRect = new UnityEngine.Rect(body.center.x - question / 2f, y, question, _upright ? 112f : 76f);
            WoodSign(questionRect, prompt, 32);
            y = questionRect.yMax + 12f;
            // StatusBelowSign may move `y` further down before the picture region is laid out.
            y = StatusBelowSign(body, y);
            float pictureRegionWidth = body.width - 32f;
            UnityEngine.Rect region = new UnityEngine.Rect(body.x + 16f, y, pictureRegionWidth, UnityEngine.Mathf.Max(300f, body.yMax - y - 8f));
            int tray = _upright ? 4 : 2;
            int rows = UnityEngine.Mathf.Max(1, (count + tray - 1) / tray);
            UnityEngine.Rect pictureRect;
            UnityEngine.Rect trayRect;
            if (_upright)
            {
                // Portrait tray: at most 30% of the region or 80 px per row, under the picture.
                float trayHeight = UnityEngine.Mathf.Min(region.height * 0.3f, rows * 80f);
                pictureRect = new UnityEngine.Rect(region.x, region.y, region.width, region.height - trayHeight - 10f);
                trayRect = new UnityEngine.Rect(region.x, pictureRect.yMax + 10f, region.width, trayHeight);
            }
            else
            {
                // Landscape tray sits right of the picture; its height is capped at 62% of the
                // region, which leaves the space below it that the mascot later measures.
                float trayWidth = UnityEngine.Mathf.Min(420f, region.width * 0.38f);
                pictureRect = new UnityEngine.Rect(region.x, region.y, region.width - trayWidth - 26f, region.height);
                trayRect = new UnityEngine.Rect(pictureRect.xMax + 12f, region.y, trayWidth, UnityEngine.Mathf.Min(region.height * 0.62f, rows * 92f));
            }

            UnityEngine.GUIStyle no = new UnityEngine.GUIStyle(_small) { alignment = UnityEngine.TextAnchor.MiddleCenter, fontSize = 28, fontStyle = UnityEngine.FontStyle.Bold };
            no.normal.textColor = SignInk;
            // Reserves the 14 px ground plus 40 px for the crane and divides by count + 2.2,
            // capped at 62; e.g. a 600 px picture with 8 items gives 546 / 10.2 ≈ 53.5.
            float blockHeight = UnityEngine.Mathf.Min(62f, (pictureRect.height - 14f - 40f) / (count + 2.2f));
            float ground = pictureRect.yMax - 14f;

            // The runway spans 32% to 68% of the picture width on the ground line, with a darker
            // border 2 px wider on every side.
            UnityEngine.Rect runway = new UnityEngine.Rect(pictureRect.x + pictureRect.width * 0.32f, ground, pictureRect.width * 0.36f, 14f);
            Panel(new UnityEngine.Rect(runway.x - 2f, runway.y - 2f, runway.width + 4f, runway.height + 4f), new UnityEngine.Color(0.2f, 0.16f, 0.12f, 0.9f), false);
            Bar(runway, new UnityEngine.Color(0.62f, 0.66f, 0.72f));
            // The lip, a shade lighter.
            Bar(new UnityEngine.Rect(runway.x, runway.y, runway.width, 3f), new UnityEngine.Color(0.85f, 0.88f, 0.92f));

            for (int i = 0; i < game.Blocks.Count; i++)
            {
                TowerBlock block = game.Blocks[i];
                UnityEngine.Rect blockRect = new UnityEngine.Rect(pictureRect.x + pictureRect.width * (float)(block.Centre - (block.Width / 2d)), ground - ((i + 1) * blockHeight), pictureRect.width * (float)block.Width, blockHeight - 1f);
                bool latest = i == game.Blocks.Count - 1;
                // The newest block squashes as it lands; the ones below bob, more toward the top.
                float shake = Wobble(now - _towerLandAt, 6f, 7f) * (i + 1f) / game.Blocks.Count;
                // `shake` is scaled by (i + 1) / count, so the top block gets the full wobble and
                // the bottom block only 1 / count of it. The newest block widens by (1 + lean) and
                // shortens by (1 − lean) about its bottom centre; e.g. shake 1 gives 16% wider and
                // 16% shorter. The blocks below shift down by 5% of a block height times shake.
                if (latest)
                {
                    float lean = 0.16f * shake;
                    blockRect = new UnityEngine.Rect(blockRect.center.x - blockRect.width * (1f + lean) / 2f, blockRect.yMax - blockRect.height * (1f - lean), blockRect.width * (1f + lean), blockRect.height * (1f - lean));
                }
                else blockRect.y += blockHeight * 0.05f * shake;
                // Checking greens the whole picture; a perfect one picks out the last.
                UnityEngine.Color tint = right ? new UnityEngine.Color(0.85f, 1f, 0.85f) : UnityEngine.Color.white;
                // The perfect highlight and star burst last 0.7 after a perfect drop, with
                // SincePerfect passed as the burst's elapsed time.
                bool perfect = latest && game.SincePerfect < 0.7;
                if (perfect)
                    Panel(new UnityEngine.Rect(blockRect.x - 4f, blockRect.y - 4f, blockRect.width + 8f, blockRect.height + 8f), new UnityEngine.Color(Sun.r, Sun.g, Sun.b, 0.8f), false);
                string? value = right && puzzle.Values is not null && i < puzzle.Values.Count
                    ? (string.IsNullOrEmpty(puzzle.ValueKey) ? puzzle.Values[block.Item] : _text.Format(puzzle.ValueKey!, puzzle.Values[block.Item])) : null;
                // TowerCrate draws each block with its item label and, on Right, its value.
                TowerCrate(blockRect, puzzle.Items[block.Item], tint, no, value);
                if (perfect) StarBurst(new UnityEngine.Vector2(blockRect.center.x, blockRect.y), blockRect.width * 0.5f, (float)game.SincePerfect, 0.7f, Sun);
            }

            // Dust puffs out from under the block that just landed.
            float since = now - _towerLandAt;
            // Dust shows for 0.6 after a landing, and only while the stack is non-empty. `puff`
            // runs from 0 to 1, widening each puff from 50% to 100% of the block width and fading
            // alpha as 1 − puff²; at 0.3 s, puff 0.5 gives 75% width and 0.75 alpha.
            if (since < 0.6f && game.Blocks.Count > 0)
            {
                UnityEngine.Texture2D dust = MiniArt.Get(TowerArt, "dust")!;
                TowerBlock last = game.Blocks[game.Blocks.Count - 1];
                // `top` is the bottom edge of the newest block, where it meets the block below, so
                // the dust starts at the seam.
                float top = ground - ((game.Blocks.Count - 1) * blockHeight);
                float puff = since / 0.6f;
                float width = pictureRect.width * (float)last.Width * (0.5f + (0.5f * puff));
                // The dust height is tied to its width, so the puffs keep one shape as they grow.
                float dustHeight = width * 154f / 192f * 0.6f;
                float x = pictureRect.x + pictureRect.width * (float)last.Centre;
                UnityEngine.Color tint = new UnityEngine.Color(1f, 1f, 1f, 1f - (puff * puff));
                // The particle bursts go through Once, keyed by the landing stamp, while the dust
                // sprites below are drawn on every event in the 0.6 window.
                if (Once("tower.land", _towerLandAt))
                {
                    Burst(Bits.Dust, new UnityEngine.Vector2(x - (pictureRect.width * (float)last.Width / 2f), top), 4, blockHeight * 0.4f, new UnityEngine.Color(0.8f, 0.7f, 0.55f, 0.8f), 0.8f);
                    Burst(Bits.Dust, new UnityEngine.Vector2(x + (pictureRect.width * (float)last.Width / 2f), top), 4, blockHeight * 0.4f, new UnityEngine.Color(0.8f, 0.7f, 0.55f, 0.8f), 0.8f);
                    // Sparkles are added only for a perfect drop, within 0.3, matching the ding's
                    // threshold.
                    if (game.SincePerfect < 0.3) Burst(Bits.Sparkles, new UnityEngine.Vector2(x, top - blockHeight), 10, blockHeight * 0.35f, Sun);
                }
                // A puff either side, the right one mirrored.
                ArtSprite(new UnityEngine.Rect(x - (pictureRect.width * (float)last.Width / 2f) - (width * 0.55f), top - (dustHeight * 0.8f), width, dustHeight), dust, tint);
                // The right puff mirrors the left, offset so that each puff overlaps its edge of
                // the block.
                ArtMirroredTinted(new UnityEngine.Rect(x + (pictureRect.width * (float)last.Width / 2f) - (width * 0.45f), top - (dustHeight * 0.8f), width, dustHeight), dust, tint);
            }

            // The rail is tiled across the full width.
            UnityEngine.Texture2D crane = MiniArt.Get(TowerArt, "crane")!;
            // Crane strip height is 7% of the picture, clamped to 22–40 px.
            float craneHeight = UnityEngine.Mathf.Clamp(pictureRect.height * 0.07f, 22f, 40f);
            // The guide, arm and hook are sub-rectangles of the crane texture given as fractions
            // of its size, so they hold for any texture resolution.
            UnityEngine.Rect guideSource = new UnityEngine.Rect(crane.width * 0.45f, crane.height * 0.15f, crane.width * 0.42f, crane.height * 0.21f);
            float guideWidth = craneHeight * guideSource.width / guideSource.height;
            UnityEngine.Rect guides = new UnityEngine.Rect(pictureRect.x, pictureRect.y + 4f, pictureRect.width, craneHeight);
            // Tiling starts 1.2 crane heights in, past the arm. Each tile overlaps the previous by
            // 2 px, and the last tile is cropped in both screen and source width by run /
            // guideWidth, so it is cut rather than squashed.
            float gx = guides.x + craneHeight * 1.2f;
            while (gx < guides.xMax)
            {
                float run = UnityEngine.Mathf.Min(guideWidth, guides.xMax - gx);
                TowerPiece(new UnityEngine.Rect(gx, guides.y, run, craneHeight), crane, new UnityEngine.Rect(guideSource.x, guideSource.y, guideSource.width * run / guideWidth, guideSource.height));
                gx += guideWidth - 2f;
            }
            // The arm sits at the left end.
            UnityEngine.Rect armSource = new UnityEngine.Rect(crane.width * 0.04f, 0f, crane.width * 0.4f, crane.height * 0.4f);
            float armHeight = craneHeight * 2f;
            // The arm is twice the strip height, keeps its source aspect, and is raised 40% of the
            // strip height above the rail.
            TowerPiece(new UnityEngine.Rect(guides.x, guides.y - (craneHeight * 0.4f), armHeight * armSource.width / armSource.height, armHeight), crane, armSource);

            float cellWidth = pictureRect.width * (float)game.Width;
            float deckY = guides.yMax - 4f;
            UnityEngine.Rect hook = new UnityEngine.Rect(crane.width * 0.68f, crane.height * 0.4f, crane.width * 0.18f, crane.height * 0.6f);
            // Hook height is 1.3 block heights clamped to 40–90 px, and its width follows the hook
            // source's aspect.
            float hookHeight = UnityEngine.Mathf.Clamp(blockHeight * 1.3f, 40f, 90f);
            float hookWidth = hookHeight * hook.width / hook.height;
            // `fallY` is the load's top while it hangs: below the deck by just over half a hook
            // plus 30% of a block.
            float fallY = deckY + (hookHeight * 0.55f) + (blockHeight * 0.3f);
            float resting = ground - ((game.Blocks.Count + 1) * blockHeight);
            if (building || falling)
            {
                float anchorX = falling ? (float)game.FallingX : (float)game.CraneX;
                float anchorCentre = pictureRect.x + (pictureRect.width * anchorX);
                float held = pictureRect.x + (pictureRect.width * (float)(falling ? game.FallingX : game.CraneX));
                // The hook's top is 85% of a hook height above the load, so the hook overlaps the
                // crate it holds; the cable runs from the deck to it, never with negative height.
                float carried = fallY - (hookHeight * 0.85f);
                Bar(new UnityEngine.Rect(held - 2f, deckY, 4f, UnityEngine.Mathf.Max(0f, carried - deckY + 4f)), new UnityEngine.Color(0.3f, 0.32f, 0.36f));
                TowerPiece(new UnityEngine.Rect(held - hookWidth / 2f, carried, hookWidth, hookHeight), crane, hook);
                float settle = (float)game.FallShare;
                // Squaring the fall share makes the drop speed up: at half the fall time the crate
                // has covered 25% of the distance.
                float dropped = falling ? UnityEngine.Mathf.Lerp(fallY, resting, settle * settle) : fallY;
                UnityEngine.Rect load = new UnityEngine.Rect(anchorCentre - (cellWidth / 2f), dropped, cellWidth, blockHeight - 1f);
                // The oscillation belongs to the hook.
                if (repaint)
                {
                    // The frame step is capped at 0.05 s so a hitch does not jolt the swing. The
                    // swing aims at 1.2× the crane's movement in px since the last repaint,
                    // clamped to ±14 degrees, and at 0 while falling. It eases toward that aim by
                    // 1 − e^(−8·dt), about 0.125 at 60 fps. A NaN `_towerCrane` counts as no
                    // movement.
                    float delta = UnityEngine.Mathf.Min(UnityEngine.Time.unscaledDeltaTime, 0.05f);
                    float last = float.IsNaN(_towerCrane) ? held : _towerCrane;
                    _towerCrane = held;
                    _towerSwing = UnityEngine.Mathf.Lerp(_towerSwing, falling ? 0f : UnityEngine.Mathf.Clamp((held - last) * 1.2f, -14f, 14f), 1f - UnityEngine.Mathf.Exp(-delta * 8f));
                }
                if (game.Selected >= 0)
                {
                    // It bobs under the hook so the crane reads as moving.
                    float bob = falling ? 0f : UnityEngine.Mathf.Sin(now * 3f) * 2f;
                    UnityEngine.Rect box = new UnityEngine.Rect(load.x, load.y + bob, load.width, load.height);
                    // Half its size when picked, easing back to full size.
                    float pick = now - _towerPickAt;
                    if (pick < 0.3f && !falling)
                    {
                        float scale = UnityEngine.Mathf.LerpUnclamped(0.5f, 1f, EaseOutBack(pick / 0.3f));
                        box = new UnityEngine.Rect(box.center.x - (box.width * scale / 2f), box.center.y - (box.height * scale / 2f), box.width * scale, box.height * scale);
                    }
                    // GUI.matrix is saved before rotating about the hook's middle and restored
                    // after the crate, otherwise everything drawn later would be rotated too.
                    // Swings under 0.2 degrees are not applied.
                    UnityEngine.Matrix4x4 saved = UnityEngine.GUI.matrix;
                    float swing = falling ? 0f : _towerSwing + UnityEngine.Mathf.Sin(now * 2.2f) * 1.5f;
                    if (UnityEngine.Mathf.Abs(swing) > 0.2f) UnityEngine.GUIUtility.RotateAroundPivot(swing, new UnityEngine.Vector2(held, carried + (hookHeight * 0.5f)));
                    TowerCrate(box, puzzle.Items[game.Selected], UnityEngine.Color.white, no, null);
                    UnityEngine.GUI.matrix = saved;
                }
            }
            else if (wrong && game.Mistake >= 0)
            {
                // The rejected crate shakes 4 px at 40 rad/s, fading to still over 0.8 after the
                // Wrong step began.
                float shake = UnityEngine.Mathf.Sin(now * 40f) * 4f * UnityEngine.Mathf.Clamp01(1f - ((now - _towerStepAt) / 0.8f));
                UnityEngine.Rect wrongRect = new UnityEngine.Rect(pictureRect.x + (pictureRect.width * (float)game.FallingX) - (cellWidth / 2f) + shake, resting, cellWidth, blockHeight - 1f);
                TowerCrate(wrongRect, puzzle.Items[game.Mistake], new UnityEngine.Color(1f, 0.55f, 0.5f), no, null);
            }

            if (game.SinceFell < 0.9 || game.FellOut)
            {
                UnityEngine.Texture2D broken = MiniArt.Get(TowerArt, "crate")!;
                UnityEngine.Rect pieces = new UnityEngine.Rect(pictureRect.x + (pictureRect.width * (float)game.FellAt) - (blockHeight * 0.5f), ground - (blockHeight * 0.95f), blockHeight, blockHeight);
                // The broken crate tilts −18 degrees when it fell on the left half and +18 on the
                // right.
                ArtSpriteTurned(pieces, broken, pieces.center, game.FellAt < 0.5 ? -18f : 18f, new UnityEngine.Color(1f, 0.6f, 0.55f));
            }

            if (game.Fallen > 0)
            {
                string label = _text.Format("tower.fallen", game.Fallen.ToString(), 3.ToString());
                OutlinedLabel(new UnityEngine.Rect(pictureRect.x + 10f, pictureRect.yMax - 14f - 40f, pictureRect.width * 0.3f, 32f), label, 22, new UnityEngine.Color(1f, 0.8f, 0.75f));
            }

            if (building && game.Selected >= 0)
            {
                if (TouchControls.Live) OutlinedLabel(new UnityEngine.Rect(pictureRect.x + 10f, pictureRect.y + (pictureRect.height * 0.42f), pictureRect.width * 0.28f, 60f), _text.Get("tower.tap"), 20, UnityEngine.Color.white);
                Tap(pictureRect, new TapAction { Option = TowerDropTap });
            }

            // A 6 px frame borders the picture on Right and Wrong: solid Done on Right, and on
            // Wrong an alpha that pulses between 0.2 and 1 at 10 rad/s.
            if (right || wrong)
            {
                UnityEngine.Color frame = right ? Done : new UnityEngine.Color(Wrong.r, Wrong.g, Wrong.b, 0.6f + (0.4f * UnityEngine.Mathf.Sin((now - _towerStepAt) * 10f)));
                Bar(new UnityEngine.Rect(pictureRect.x, pictureRect.y, pictureRect.width, 6f), frame);
                Bar(new UnityEngine.Rect(pictureRect.x, pictureRect.yMax - 6f, pictureRect.width, 6f), frame);
                Bar(new UnityEngine.Rect(pictureRect.x, pictureRect.y, 6f, pictureRect.height), frame);
                Bar(new UnityEngine.Rect(pictureRect.xMax - 6f, pictureRect.y, 6f, pictureRect.height), frame);
            }

            // A dark frame behind the tray.
            Panel(new UnityEngine.Rect(trayRect.x - 4f, trayRect.y - 4f, trayRect.width + 8f, trayRect.height + 8f), new UnityEngine.Color(0.25f, 0.17f, 0.1f, 0.45f), false);

            UnityEngine.Rect tile = trayRect;
            float tileWidth = tile.width / tray;
            float tileHeight = tile.height / rows;
            for (int n = 0; n < game.Tray.Count; n += 1)
            {
                int item = game.Tray[n];
                UnityEngine.Rect cell = new UnityEngine.Rect(tile.x + ((n % tray) * tileWidth) + 5f, tile.y + ((n / tray) * tileHeight) + 5f, tileWidth - 10f, tileHeight - 10f);
                if (game.IsStacked(item)) Panel(cell, new UnityEngine.Color(1f, 1f, 1f, 0.08f), false);
                else
                {
                    bool ready = (building || falling) && item == game.Selected;
                    bool mistake = wrong && item == game.Mistake;
                    // The selected item gets a Sun ring and the rejected item a Wrong ring, 4 px
                    // outside the tile.
                    if (ready || mistake)
                        Panel(new UnityEngine.Rect(cell.x - 4f, cell.y - 4f, cell.width + 8f, cell.height + 8f), mistake ? Wrong : Sun, false);
                    TowerCrate(cell, puzzle.Items[item], mistake ? new UnityEngine.Color(1f, 0.6f, 0.55f) : UnityEngine.Color.white, no, null);
                    if (building) Tap(cell, new TapAction { Option = item + 1 });
                }
            }

            // The mascot: beside the tower in portrait, under the tray in landscape.
            UnityEngine.Texture2D? beaver = MiniArt.Get(TowerArt, "beaver");
            // The mascot is optional; without its texture the rest of the screen is unchanged.
            if (beaver != null)
            {
                UnityEngine.Rect mascot;
                if (_upright)
                {
                    // Portrait: the mascot is at most 26% of the picture height or 180 px, keeps
                    // the texture's aspect, and stands on the ground at the picture's left.
                    float size = UnityEngine.Mathf.Min(pictureRect.height * 0.26f, 180f);
                    mascot = new UnityEngine.Rect(pictureRect.x + 8f, ground - size, size * beaver.width / beaver.height, size);
                }
                else
                {
                    // Landscape: the mascot's size is limited by the free height under the tray
                    // and by 240 px, and it is centred under the tray.
                    float size = UnityEngine.Mathf.Min(region.yMax - trayRect.yMax - 16f, 240f);
                    mascot = new UnityEngine.Rect(trayRect.center.x - size * beaver.width / beaver.height / 2f, region.yMax - size, size * beaver.width / beaver.height, size);
                }
                // A mascot 70 px or shorter is skipped, so it is not drawn when too little room is
                // left.
                if (mascot.height > 70f)
                {
                    float sinceStep = now - _towerStepAt;
                    // On Right the mascot hops, up to 10% of its height, using |sin| so it never
                    // dips below its base; otherwise it idles with a 2 px sway.
                    float bounce = right ? UnityEngine.Mathf.Abs(UnityEngine.Mathf.Sin(sinceStep * 8f)) * mascot.height * 0.1f : UnityEngine.Mathf.Sin(now * 2f) * 2f;
                    float shake = wrong ? UnityEngine.Mathf.Sin(now * 35f) * 5f * UnityEngine.Mathf.Clamp01(1f - (sinceStep / 0.8f)) : 0f;
                    // Nods when right, shakes when wrong, and sways as blocks land.
                    float tilt = right ? 0.1f * UnityEngine.Mathf.Sin(sinceStep * 16f) : wrong ? -0.14f * Wobble(sinceStep, 6f, 5f) : 0.08f * Wobble(now - _towerLandAt, 5f, 6f);
                    UnityEngine.Rect rect = new UnityEngine.Rect(mascot.x + shake, mascot.y - bounce, mascot.width, mascot.height);
                    float seen = now - _towerLandAt;
                    // Frame choice: 3 on Right, 2 within 0.5 of a landing, 1 while holding a
                    // selection, 0 otherwise. Animated frames are used only when at least four
                    // exist and the step is not Wrong; otherwise the still texture is used.
                    int state = right ? 3 : seen < 0.5f ? 2 : (building || falling) && game.Selected >= 0 ? 1 : 0;
                    UnityEngine.Texture2D? onlooker = !wrong && ArtFrameCount(TowerArt, "beaver") >= 4 ? MiniArt.Get(TowerArt, "anim/beaver_" + state.ToString()) : null;
                    UnityEngine.Texture2D facing = beaver;
                    if (onlooker != null)
                    {
                        facing = onlooker;
                        // Keep the frame's own aspect.
                        float width = rect.height * onlooker.width / onlooker.height;
                        rect = new UnityEngine.Rect(rect.center.x - (width / 2f), rect.y, width, rect.height);
                    }
                    // The tilt pivots at the bottom centre, so the mascot rocks on its feet.
                    ArtStretch(rect, facing, new UnityEngine.Vector2(rect.center.x, rect.yMax), tilt, 0f, UnityEngine.Color.white);
                    if (right) StarBurst(new UnityEngine.Vector2(mascot.center.x, mascot.y + (mascot.height * 0.2f)), mascot.height * 0.5f, now - _towerStepAt, 1f, Sun);
                }
            }

            // Confetti fires through Once keyed by the Right step's start time, from the slot
            // above the stack.
            if (right && Once("tower.right", _towerStepAt))
                Burst(Bits.Confetti, new UnityEngine.Vector2(pictureRect.center.x, ground - ((game.Blocks.Count + 1) * blockHeight)), 30, blockHeight * 0.25f, Sun, 1.3f);
            DrawBits();
        }

        /// <summary>
        /// Draws the `source` sub-rectangle of `picture` into `rect`, fixing ArtSliceSource's
        /// remaining arguments to 0, 0, 0, 0 and 1.
        /// </summary>
        private static void TowerPiece(UnityEngine.Rect rect, UnityEngine.Texture2D picture, UnityEngine.Rect source)
        {
            ArtSliceSource(rect, picture, source, 0f, 0f, 0f, 0f, 1f);
        }

        /// <summary>
        /// Multiplies the current GUI.color by `tint` component-wise, so any outer tint or fade
        /// still applies, then restores it so later drawing is untouched.
        /// </summary>
        private static void ArtMirroredTinted(UnityEngine.Rect rect, UnityEngine.Texture2D picture, UnityEngine.Color tint)
        {
            UnityEngine.Color saved = UnityEngine.GUI.color;
            UnityEngine.GUI.color = new UnityEngine.Color(saved.r * tint.r, saved.g * tint.g, saved.b * tint.b, saved.a * tint.a);
            ArtMirrored(rect, picture);
            UnityEngine.GUI.color = saved;
        }
    }
}
