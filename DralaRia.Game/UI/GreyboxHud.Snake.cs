namespace DralaRia.Game.UI
{
    using DralaRia.Game.Controls;
    using DralaRia.MiniGames.Snake;
    using DralaRia.MiniGames.Order;
    using UnityEngine;

public sealed partial class GreyboxHud : MonoBehaviour
    {
private void DrawSnake(UnityEngine.Rect body, SnakeGame game, ActivityController activity)
        {
            // The full scene needs both the board and the head art. Without either one, or outside
            // the announcing steps, the screen falls back to the plain layout below.
            var dressed = MiniArt.Get(SnakeArt, "background_board") != null && MiniArt.Get(SnakeArt, "head_normal") != null;
            var puzzle = game.Puzzle;
            var announcing = puzzle != null && game.Current != SnakeGame.Step.Waiting
                && game.Current != SnakeGame.Step.Done;
            if (!dressed || !announcing)
            {
                if (dressed)
                {
                    MiniBackdrop(body, SnakeArt, "background_board");
                }
                DrawStatus(new UnityEngine.Rect(body.x, body.y, body.width, 56f), activity);
                DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
                if (announcing)
                {
                    DrawSnakePlain(body, game);
                }
                return;
            }
            var now = Time.unscaledTime;
            // This runs once per step change, so each step's sound plays a single time rather than
            // every frame.
            if (game.Current != _snakeSeen)
            {
                _snakeSeen = game.Current;
                _snakeSeenAt = now;
                if (game.Current == SnakeGame.Step.Right) ArtSound.Play("fx.collect", 0.9f, 1f, 0.06f);
                if (game.Current == SnakeGame.Step.Wrong) ArtSound.Play("fx.thud", 0.9f, 0.85f, 0.06f);
                // Entering Steering clears any leftover particles from the previous round.
                if (game.Current == SnakeGame.Step.Steering) ClearBits();
            }
            var answering = game.Current == SnakeGame.Step.Steering;
            game.Sideways = _upright;
            var titleWidth = Mathf.Min(1000f, body.width - 60f);                 // its own strip, above the board
            var titleRect = new UnityEngine.Rect(body.center.x - titleWidth / 2f, body.y + 74f, titleWidth, _upright ? 106f : 72f);
            var topMargin = titleRect.yMax + 50f;
            var timeShare = 1f;                                            // full when there is no clock at all
            // With a clock, the board moves down by CardDot to make room for the timer bar.
            // Without one, timeShare stays at 1 so the head never looks worried.
            if (game.TimeLimit > 0d) { timeShare = (float)(game.TimeLeft / game.TimeLimit); topMargin += CardDot; }
            // The grid is 9 by 7 in landscape and turns to 7 by 9 when upright.
            var along = _upright ? 7 : 9;
            var cross = _upright ? 9 : 7;
            var area = new UnityEngine.Rect(body.x + 30f, topMargin + 8f, body.width - 60f, Mathf.Max(200f, body.yMax - topMargin - 20f));
            // Tiles stay square and the whole board fits the area. For example, a 900 by 630 area
            // in landscape gives min(100, 90) = 90, so the board is 810 by 630, centred on both
            // axes.
            var size = Mathf.Min(area.width / along, area.height / cross);
            var board = new UnityEngine.Rect(area.center.x - size * along / 2f, area.y + (area.height - size * cross) / 2f, size * along, size * cross);
            DrawSnakeGarden(body, board);
            DrawStatus(new UnityEngine.Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            var prompt = _text.Get("snake." + puzzle.PromptKey);
            WoodSign(titleRect, prompt, 36);
            var captionY = titleRect.yMax + 10f;
            var caption = answering && game.Eaten == 0 && !game.Moving ? _text.Get("snake.go") :
                string.Join("  <  ", puzzle.Items.GetRange(0, game.Eaten)) + (game.Eaten < puzzle.Items.Count && game.Eaten > 0 ? "  <  …" : string.Empty);
            var captionStyle = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter };
            captionStyle.normal.textColor = Color.white;                      // on the plate, which is dark
            if (!string.IsNullOrEmpty(caption))
            {
                var plateWidth = Mathf.Min(titleRect.width, captionStyle.CalcSize(new GUIContent(caption)).x + 48f);
                var plate = new UnityEngine.Rect(body.center.x - plateWidth / 2f, captionY, plateWidth, PictureNameHeight);
                Panel(plate, new Color(0.1f, 0.22f, 0.08f, 0.72f), false);
                UiText.Label(plate, caption, FitStyle(captionStyle, caption, plate));
            }
            if (game.TimeLimit > 0d)
            {
                var timerRect = new UnityEngine.Rect(titleRect.x + 60f, captionY + 40f, titleRect.width - 120f, 14f);
                Panel(new UnityEngine.Rect(timerRect.x - 3f, timerRect.y - 3f, timerRect.width + 6f, timerRect.height + 6f), new Color(0.2f, 0.12f, 0.08f, 0.75f), false);
                if (timeShare > 0f) Panel(new UnityEngine.Rect(timerRect.x, timerRect.y, Mathf.Max(14f, timerRect.width * timeShare), timerRect.height), timeShare < 0.3f ? Wrong : Sun, false);
            }
            // under the grass, so its fence stands up around them
            Panel(new UnityEngine.Rect(board.x - 5f, board.y - 5f, board.width + 10f, board.height + 10f), new Color(0.62f, 0.38f, 0.18f, 0.9f), false);
            for (var i = 0; i < along * cross; i++)
            {
                var cell = SnakeCell(board, size, i);
                Bar(cell, (i % 9 + i / 9) % 2 == 0 ? SnakeLawn : SnakeLawnLight);
                // Tap options are one-based: tile 0 reports Option 1.
                if (answering) Tap(cell, new TapAction { Option = i + 1 });
            }
            // The cached food positions are reset when the slice count changes or Eaten drops.
            // Either means a new puzzle has started, and comparing against the old positions would
            // fake an eat.
            if (_snakeFoodSeen.Length != game.Food.Count || game.Eaten < _snakeEatenSeen)
            {
                // a new puzzle put the slices elsewhere, so there is nothing to compare with
                _snakeFoodSeen = game.Food.ToArray();
                _snakeEatenSeen = game.Eaten;
            }
            for (var i = 0; i < game.Food.Count; i++)
            {
                // A slice counts as eaten on the frame its position goes from a tile (>= 0) to
                // gone (< 0).
                if (_snakeFoodSeen[i] >= 0 && game.Food[i] < 0)
                {
                    _snakeAteAt = now;
                    _snakeAteWhere = SnakeCell(board, size, _snakeFoodSeen[i]).center;    // read here, not later: the slice is already gone from the board
                    // The pitch rises with each bite and is capped after 8 bites, so it tops out
                    // at 1.4.
                    ArtSound.Play("fx.crunch", 0.8f, 1f + 0.05f * Mathf.Min(game.Eaten, 8), 0.06f);
                }
                _snakeFoodSeen[i] = game.Food[i];
            }
            _snakeEatenSeen = game.Eaten;
            var plateArt = MiniArt.Get(SnakeArt, "plate");
            var snack = MiniArt.Get(SnakeArt, "apple");
            _sliceText ??= new GUIStyle(_resultTitle) { fontSize = 40, wordWrap = false, alignment = TextAnchor.MiddleCenter };    // one line for the longest fruit, and readable at a glance
            for (var i = 0; i < game.Food.Count; i++)
            {
                // Negative positions are slices that have already been eaten.
                if (game.Food[i] < 0) continue;
                var cell = SnakeCell(board, size, game.Food[i]);
                var wrongSlice = i == game.Mistake;
                // The bob only runs while the child can answer. Adding i to the phase keeps the
                // slices out of step with each other.
                var dizzy = answering ? Mathf.Sin(now * 3f + i) * size * 0.02f : 0f;
                var fruit = new UnityEngine.Rect(cell.x + size * 0.04f, cell.y + size * 0.04f + dizzy, size * 0.92f, size * 0.92f);
                Dot(new UnityEngine.Rect(fruit.x + size * 0.04f, fruit.y + size * 0.08f, fruit.width, fruit.height), new Color(0.1f, 0.25f, 0.05f, 0.3f));
                if (wrongSlice) Dot(new UnityEngine.Rect(fruit.x - size * 0.08f, fruit.y - size * 0.08f, fruit.width + size * 0.16f, fruit.height + size * 0.16f), new Color(Wrong.r, Wrong.g, Wrong.b, 0.8f));   // a ring, so it reads red against the grass too
                ArtSprite(fruit, plateArt, wrongSlice ? new Color(1f, 0.75f, 0.75f) : Color.white);
                ArtSprite(new UnityEngine.Rect(fruit.xMax - size * 0.34f, fruit.y - size * 0.06f, size * 0.32f, size * 0.32f), snack, Color.white);
                var word = puzzle.Items[i];
                var wordRect = new UnityEngine.Rect(fruit.x + fruit.width * 0.14f, fruit.y + fruit.height * 0.22f, fruit.width * 0.72f, fruit.height * 0.56f);
                var wordStyle = new GUIStyle(FitStyle(_sliceText, word, wordRect));
                while (wordStyle.fontSize > MagnetTapRows && wordStyle.CalcSize(new GUIContent(word)).x > wordRect.width) wordStyle.fontSize -= 2;   // a long word may sit a little small rather than run off the slice
                wordStyle.normal.textColor = wrongSlice ? new Color(0.7f, 0.1f, 0.1f) : CellInk;   // dark red is what "no" reads as here
                UiText.Label(wordRect, word, wordStyle);
            }
            var progress = (float)game.Glide;
            var count = game.Body.Count;
            var spots = new Vector2[count];                       // between two tiles, not on one
            for (var i = 0; i < count; i++)
            {
                var mid = SnakeCell(board, size, game.Body[i]).center;
                if (i + 1 < count)
                {
                    var next = SnakeCell(board, size, game.Body[i + 1]).center;
                    // A segment only slides toward its neighbour when the two are on adjacent
                    // tiles. A longer jump snaps instead of sliding across the board. At Glide 0
                    // the segment sits on the next tile, and at 1 it sits on its own.
                    if ((mid - next).magnitude < size * 1.5f) mid = Vector2.Lerp(next, mid, progress);
                }
                spots[i] = mid;
            }
            if (count >= 2)
            {
                // the tail is not a whole segment behind where it was a frame ago; it glides the last way there
                var tailNow = game.Body[count - 1];
                // The previous tail tile is remembered so the tail can slide out of it.
                // _snakeTailFrom only changes when the tail actually moves.
                if (tailNow != _snakeTailNow) { _snakeTailFrom = _snakeTailNow; _snakeTailNow = tailNow; }
                if (_snakeTailFrom >= 0 && _snakeTailFrom != tailNow)
                {
                    var last = SnakeCell(board, size, _snakeTailFrom).center;
                    var mid = spots[count - 1];
                    if ((mid - last).magnitude < size * 1.5f) spots[count - 1] = Vector2.Lerp(last, mid, progress);
                }
            }
            var bodyArt = MiniArt.Get(SnakeArt, "body_segment");               // one sprite, all the way along
            var tailLeft = MiniArt.Get(SnakeArt, "tail_left");
            // Segments are drawn from the tail toward the neck, so each one overlaps the one
            // behind it. The head is drawn last, on top.
            for (var i = count - 1; i >= 1; i--)
            {
                var center = spots[i];
                if (i == count - 1 && count >= 2 && tailLeft != null)
                {
                    var away = center - spots[i - 1];
                    // If the tail sits on its neighbour, there is no direction to take, so it
                    // falls back to pointing left instead of normalizing a zero vector.
                    if (away.sqrMagnitude < 0.01f) away = Vector2.left;
                    away.Normalize();
                    var before = spots[i - 1];
                    var tailHalf = size * 0.98f * 0.75f;
                    if ((before - center).magnitude < size * 1.5f)
                    {
                        var gap = (before + center) / 2f;
                        ArtSprite(new UnityEngine.Rect(gap.x - tailHalf / 2f, gap.y - tailHalf / 2f, tailHalf, tailHalf), bodyArt, Color.white);
                    }
                    // the fork itself, turned to lie along the way it has been going
                    var digH = size * 1.1f;
                    // The tail width follows the art's aspect ratio, capped just above the tail
                    // segment size.
                    var width = Mathf.Min(digH * tailLeft.height / tailLeft.width, tailHalf * 1.05f);
                    var spot = center - away * size * 0.3f;
                    var turn = Mathf.Atan2(-away.y, -away.x) * Mathf.Rad2Deg;             // the art's own (-1,0) is where the fork points
                    ArtSpriteTurned(new UnityEngine.Rect(spot.x - digH * 0.8f, spot.y - width / 2f, digH, width), tailLeft, spot, turn, Color.white);
                    continue;
                }
                // The taper runs from 1 at the head down to 0.75 at the last segment. For example,
                // with 5 segments, segment 2 is 0.875.
                var taper = 1f - 0.25f * i / Mathf.Max(1, count - 1);               // a tail instead of a plank
                var half = size * 0.98f * taper;
                var toward = spots[i - 1];
                if ((toward - center).magnitude < size * 1.5f)
                {
                    var gap = (toward + center) / 2f;
                    var overlap = half * 0.96f;
                    // The filler drawn between two tiles keeps the body looking continuous while
                    // it glides.
                    ArtSprite(new UnityEngine.Rect(gap.x - overlap / 2f, gap.y - overlap / 2f, overlap, overlap), bodyArt, Color.white);
                }

                var stretch = game.Moving ? 1f + 0.04f * Mathf.Sin(now * 8f - i * 0.9f) : 1f;
                // The bulge travels down the body at 10 segments per second after a bite. It only
                // applies within 2 units of its peak, where the Gaussian curve is still
                // noticeable.
                var ripple = (now - _snakeAteAt) * 10f - i;                  // a little grows here and there along it
                var swell = ripple > -2f && ripple < 2f ? 0.22f * Mathf.Exp(-ripple * ripple) : 0f;
                half *= stretch * (1f + swell);
                ArtSprite(new UnityEngine.Rect(center.x - half / 2f, center.y - half / 2f, half, half), bodyArt, Color.white);
            }
            // The head uses spots[0], so it needs at least one body tile.
            if (count > 0) DrawSnakeHead(spots, size, game, timeShare, now);
            // the bite puff goes out the moment something is eaten
            var age = now - _snakeAteAt;
            // Once is keyed on the eat time, so each bite scatters crumbs exactly once, however
            // many frames it stays recent.
            if (Once("snake.eat", _snakeAteAt))
            {
                // food crumbs where the slice was
                Burst(Bits.Crumbs, _snakeAteWhere, 10, Mathf.Max(5f, size * 0.1f), new Color(0.95f, 0.75f, 0.4f), size / 80f);
                Burst(Bits.Sparkles, _snakeAteWhere, 5, Mathf.Max(8f, size * 0.2f), Sun, size / 120f);    // a glint there
            }
            if (age < 0.5f)
            {
                var puff = MiniArt.Get(SnakeArt, "eat_burst");
                // The puff grows from 1 tile to 1.6 tiles and fades out over half a second.
                var g = size * (1f + 1.2f * age);
                ArtSprite(new UnityEngine.Rect(_snakeAteWhere.x - g / 2f, _snakeAteWhere.y - g / 2f, g, g), puff,
                    new Color(1f, 1f, 1f, 1f - age / 0.5f));
            }
            // the food's little snuff sparkle, separate from the head's own
            if (age < 0.7f)
            {
                var spark = MiniArt.Get(SnakeArt, "sparkle");
                var q = size * 0.7f;
                // The sparkle rises one tile per second above the spot where the slice was.
                ArtSprite(new UnityEngine.Rect(_snakeAteWhere.x - q / 2f, _snakeAteWhere.y - q - age * size, q, q),
                    spark, new Color(1f, 1f, 1f, 1f - age / 0.7f));
            }
            // the coin pop, held at the head on a right answer
            var fade = now - _snakeSeenAt;
            // The coin only shows during the first 0.9 s of the Right step, timed from when the step
            // began.
            if (game.Current == SnakeGame.Step.Right && count > 0 && fade < 0.9f)
            {
                var anim = MiniArt.Get(SnakeArt, "star_coin");
                // The animated coin burst is used while its frames are playing at 14 fps.
                // Otherwise the single coin sprite pops and climbs.
                var coinBurst = ArtFramePlaying(SnakeArt, "coin_burst", fade, 14f) ? ArtFrame(SnakeArt, "coin_burst", fade, 14f, false) : null;
                if (coinBurst != null)
                {
                    var burstWidth = size * 0.9f * 1.6f;
                    var burstHeight = burstWidth * coinBurst.height / coinBurst.width;                       // the opened frame, in its own shape
                    var burstAt = spots[0] + Vector2.up * (-size * 0.6f);
                    ArtSprite(new UnityEngine.Rect(burstAt.x - burstWidth / 2f, burstAt.y - burstHeight / 2f, burstWidth, burstHeight), coinBurst, Color.white);
                }
                else
                {
                    var pop = size * 0.9f;
                    // The coin reaches full size in 0.25 s, then holds until 0.6 s and fades out
                    // by 0.9 s.
                    var scale = EaseOutBack(Mathf.Clamp01(fade / 0.25f));  // pops to full size
                    var toTop = spots[0] + Vector2.up * (-size * 0.6f - fade * size * 1.2f);  // lifts off and climbs
                    ArtSprite(new UnityEngine.Rect(toTop.x - pop * scale / 2f, toTop.y - pop * scale / 2f, pop * scale, pop * scale), anim,
                        new Color(1f, 1f, 1f, Mathf.Clamp01((0.9f - fade) / 0.3f)));     // holds, then fades
                }
                // twinkling outward from its tile
                StarBurst(spots[0], size * 1.2f, fade, 0.8f, Sun);
            }
            // confetti on a right answer; a soft dust puff on a wrong one, in a paler tone
            if (game.Current == SnakeGame.Step.Right && count > 0 && Once("snake.right", _snakeSeenAt))
                Burst(Bits.Confetti, spots[0] + Vector2.up * -size, PaddlesTapColumns, Mathf.Max(10f, size * 0.22f), Sun, SplitTextBoost);
            // Keyed on the step start time, so each wrong answer raises dust only once.
            if (game.Current == SnakeGame.Step.Wrong && count > 0 && Once("snake.wrong", _snakeSeenAt))
                Burst(Bits.Dust, spots[0], 10, size * 0.4f, new Color(0.9f, 0.9f, 0.85f), 1f);
            DrawBits();
        }

        private void DrawSnakeGarden(UnityEngine.Rect body, UnityEngine.Rect board)
        {
            var grass = MiniArt.Get(SnakeArt, "background_board");
            var pad = new UnityEngine.Rect(body.x - 14f, body.y - 10f, body.width + 28f, body.height + 18f);  // the backdrop already has its own green, so this works where the sheet does not reach
            Bar(pad, new Color(0.42f, 0.66f, 0.22f));
            if (grass != null && Event.current.type == EventType.Repaint)
            {
                // The board covers 78% of the art's height. The sheet is scaled so its fenced lawn
                // lines up with the tiles, and the width follows the sheet's aspect ratio.
                var h = board.height / 0.78f;                    // exactly the art's vertical extent: fence to fence
                var w = h * grass.width / grass.height;
                var rect = new UnityEngine.Rect(board.center.x - 0.50049996f * w, board.y - SnakeLawnTop * h, w, h);
                // Coordinates inside the group are relative to pad, so the sprite is shifted back
                // by pad's corner. Anything outside pad is clipped.
                GUI.BeginGroup(pad);                                   // the sheet's own size, just cut off at the backdrop's edge
                ArtSprite(new UnityEngine.Rect(rect.x - pad.x, rect.y - pad.y, rect.width, rect.height), grass, Color.white);
                GUI.EndGroup();
            }
            Panel(new UnityEngine.Rect(body.x - 8f, body.y - 4f, body.width + 16f, 62f), new Color(0.12f, 0.08f, 0.16f, 0.72f), false);   // under the status line, over the backdrop's own top edge
        }
        private void DrawSnakeHead(Vector2[] spots, float size, SnakeGame game, float timeShare, float now)
        {
            var name = "head_normal";
            if (game.Current == SnakeGame.Step.Wrong)
                name = "head_dizzy";
            else if (now - _snakeAteAt < 0.3f || game.Current == SnakeGame.Step.Right)
                name = "head_eating";
            else if (game.TimeLimit > 0d && timeShare < 0.25f)
                name = "head_worried";
            else if (Mathf.Repeat(now, 3.6f) < 0.13f)
                name = "head_blink";
            // Any missing mood face falls back to the normal head. If even that is missing, no
            // head is drawn.
            var mouth = MiniArt.Get(SnakeArt, name) ?? MiniArt.Get(SnakeArt, "head_normal");
            var chewed = now - _snakeAteAt;
            if (mouth == null) return;
            var center = spots[0];
            // Facing is taken from the head toward the neck.
            var heading = spots.Length > 1 ? center - spots[1] : Vector2.right;   // a fresh game starts moving right, not up
            if (heading.sqrMagnitude < 0.01f) heading = Vector2.right;
            heading.Normalize();
            var turn = game.Current == SnakeGame.Step.Wrong ? Mathf.Sin(now * 9f) * 8f : 0f;
            var chew = 1f + 0.16f * Wobble(chewed, 3f, 7f);
            var w = size * 1.2f * chew;
            // The head is fitted to whichever limit is tighter, then the width is recomputed from
            // the height to keep the art's proportions.
            var h = Mathf.Min(w * mouth.height / mouth.width, size * 1.15f * chew);
            w = h * mouth.width / mouth.height;
            var forward = spots[0] + heading * size * 0.14f;
            // The sideways shake is worked out from how long the Wrong step has lasted.
            if (game.Current == SnakeGame.Step.Wrong) forward.x += Shake(now - _snakeSeenAt, size * 0.12f, 0.4f);
            var rect = new UnityEngine.Rect(forward.x - w / 2f, forward.y - h / 2f, w, h);
            // The GUI matrix is only changed during Repaint, and it is always restored after the
            // draw so later controls are not transformed.
            if (Event.current.type != EventType.Repaint) return;
            var saved = GUI.matrix;
            var pivot = new Vector3(forward.x, forward.y, 0f);
            Matrix4x4 face;
            // Horizontal movement mirrors the head instead of rotating it, so the face never ends
            // up upside down. Vertical movement turns it 90 degrees.
            if (Mathf.Abs(heading.x) >= Mathf.Abs(heading.y))
                face = heading.x >= 0f ? Matrix4x4.identity : Matrix4x4.Scale(new Vector3(-1f, 1f, 1f));
            else
                // the art faces right; this turns a quarter either way
                face = Matrix4x4.Rotate(Quaternion.Euler(0f, 0f, heading.y > 0f ? 90f : -90f));
            if (game.Current == SnakeGame.Step.Wrong) face = Matrix4x4.Rotate(Quaternion.Euler(0f, 0f, turn)) * face;
            // The transform is applied around the head's centre, so the flip or turn happens in
            // place.
            GUI.matrix = saved * Matrix4x4.Translate(pivot) * face * Matrix4x4.Translate(-pivot);
            ArtSprite(rect, mouth, Color.white);
            GUI.matrix = saved;
        }
        private void SpeedMemBackdrop(UnityEngine.Rect body)
        {
            // The dressed look needs both the card art and a backdrop that was actually drawn.
            // PaperCard reads this flag later.
            _speedDressed = MiniArt.Get(SpeedMemArt, "flash_card") != null && MiniBackdrop(body, SpeedMemArt, "background");
            if (_speedDressed)
                Panel(new UnityEngine.Rect(body.x - 8f, body.y + 60f, body.width + 16f, body.height - 56f), new Color(0.06f, 0.07f, 0.16f, 0.55f), false);
        }

        // the flash cards: the dressed paper card when SpeedMemory dressing is applied, otherwise a plain panel
        private void PaperCard(UnityEngine.Rect rect)
        {
            var card = _speedDressed ? MiniArt.Get(SpeedMemArt, "flash_card") : null;
            if (card == null) { Panel(rect, Paper, true); return; }
            // nine slices, so the corners stay put whatever size the card ends up shown at
            var scale = Mathf.Clamp(rect.height / 300f, 0.25f, 0.5f);
            var wide = card.width * 0.09f * scale; var tall = card.height * 0.13f * scale;   // each border as the screen ends up drawing it
            // The drawn rectangle is enlarged by one border on each side, so the card's inner area
            // matches rect.
            ArtSliceSource(new UnityEngine.Rect(rect.x - (float)wide, rect.y - (float)tall, rect.width + 2 * (float)wide, rect.height + 2 * (float)tall),
                card, new UnityEngine.Rect(0f, 0f, card.width, card.height), card.width * 0.09f, card.height * 0.13f, card.width * 0.09f, card.height * 0.13f, scale);
        }
        private void DrawFlashHost(UnityEngine.Rect body, UnityEngine.Rect area, bool flashing, bool right)
        {
            var name = right ? "brain_cool" : flashing ? "bulb_flash" : "bulb";
            // Any missing mood falls back to the plain bulb. If even that is missing, nothing is
            // drawn.
            var host = MiniArt.Get(FlashDigArt, name) ?? MiniArt.Get(FlashDigArt, "bulb");
            if (host == null)
            {
                return;
            }
            // The host is about 42% of the area's height, limited by screen width and kept between
            // 70 and 190 pixels.
            var height = Mathf.Clamp(Mathf.Min(area.height * 0.42f, body.width * 0.14f), 70f, 190f);
            var width = height * host.width / host.height;
            var time = Time.unscaledTime;
            // A right answer makes it hop upward (negative y only). Otherwise it sways gently by 3
            // pixels.
            var shake = right ? -Mathf.Abs(Mathf.Sin(time * 8f)) * height * 0.08f
                : Mathf.Sin(time * 2f) * 3f;
            ArtSprite(new UnityEngine.Rect(body.xMax - width - 12f, body.yMax - height - 50f + shake, width, height), host, Color.white);
        }

        // Color Shapes' boxes are drawn a little bigger than their tile
        private void ShapesBox(UnityEngine.Rect box, string name)
        {
            var glitch = MiniArt.Get(ColorShapesArt, name) ?? MiniArt.Get(ColorShapesArt, "box");
            var h = box.height * 1.1f;
            // The box is at least 5% wider than its tile, or wider still when the art's shape
            // calls for it.
            var w = Mathf.Max(box.width * 1.05f, h * glitch.width / glitch.height * 0.9f);
            ArtSprite(new UnityEngine.Rect(box.center.x - w / 2f, box.center.y - h / 2f, w, h), glitch, Color.white);
        }
    }
}
