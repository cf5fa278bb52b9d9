/*
 * Draws the memory-duel score plaques and the merge mini-game board, choosing a plain panel layout
 * when the merge art is missing and an animated jelly layout when it is present. DrawMerge runs
 * each frame. It compares the live board with the snapshot in _mergeSeen, and MergeTrace replays
 * the last slide in all four directions to find which one explains the change. The chosen replay
 * fills _mergeFrom, _mergeGone and _mergeAcross, which the tile loop then reads to slide, squash
 * and pop the jellies. Timestamps such as _mergeMovedAt, _mergePairAt and _mergeNewAt drive every
 * time-based effect.
 */
using DralaRia.Game.Controls;
using DralaRia.MiniGames.MemDuel;
using DralaRia.MiniGames.Merge;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud
    {
        /// <summary>
        /// Draws one side's score plaque in the memory duel, with the fox side also showing its
        /// face. It is called once for the fox (fox true) and once for the player, and both calls
        /// read the same game state.
        /// </summary>
        private void DrawDuelScore(Vector2 centre, float size, bool fox,
            MemDuelGame game, bool over, float now)
        {
            Texture2D plaque = MiniArt.Get(DuelArt, "score_plaque");
            // A side is highlighted only while the duel is running and the turn flag matches this
            // side.
            bool turn = !over && fox == game.FoxTurn;
            int score = fox ? game.Foxs : game.Mine;
            // A tie counts as a win for the player: the fox needs Foxs strictly greater than Mine,
            // while the player only needs Mine >= Foxs.
            bool won = over && (fox ? game.Foxs > game.Mine : game.Mine >= game.Foxs);
            if (turn || won)
            {
                // The highlight ring pulses between 0.58 and 0.66 of size, about 0.8 times a
                // second (sin of now*5).
                float ring = size * (0.62f + 0.04f * Mathf.Sin(now * 5f));
                Dot(new Rect(centre.x - ring, centre.y - ring, 2f * ring, 2f * ring), won
                    ? new Color(Done.r, Done.g, Done.b, 0.6f)
                    : new Color(Sun.r, Sun.g, Sun.b, CardPopSeconds));
            }
            // The plaque is 1.1 times as wide as it is tall and is centred on centre.
            Rect box = new Rect(centre.x - size * 0.55f, centre.y - size / 2f,
                size * 1.1f, size);
            ArtSprite(box, plaque, Color.white);
            GUIStyle numberText = new GUIStyle(_resultTitle)
            {
                alignment = TextAnchor.MiddleCenter,
                fontSize = Mathf.RoundToInt(size * 0.42f)
            };
            numberText.normal.textColor = new Color(1f, 0.96f, 0.85f);
            GUIStyle numberShadow = new GUIStyle(numberText);
            numberShadow.normal.textColor = new Color(0.3f, 0.15f, 0.05f, RightPopTime);
            // The number is drawn twice, as a shadow copy 2 px right and 3 px down and then the
            // main text on top, so the shadow must be drawn first.
            Rect moved = new Rect(box.x, box.y + size * 0.02f, box.width, box.height);
            UiText.Label(new Rect(moved.x + 2f, moved.y + 3f, moved.width, moved.height),
                score.ToString(), numberShadow);
            UiText.Label(moved, score.ToString(), numberText);
            string who = _text.Get(fox ? "darts.fox" : "darts.you");
            if (turn) who += " · " + _text.Get(fox ? "memduel.fox_turn" : "minigame.your_turn");
            GUIStyle whoStyle = new GUIStyle(_small)
            {
                alignment = TextAnchor.MiddleCenter,
                fontSize = 24
            };
            whoStyle.normal.textColor = Color.white;
            // The name chip is fitted to the measured text plus OptionChipSize of padding, and
            // capped at ScoreWidth; FitStyle below shrinks the text if the cap cuts it.
            float chipWidth = Mathf.Min(ScoreWidth, whoStyle.CalcSize(new GUIContent(who)).x + OptionChipSize);
            Rect chip = new Rect(centre.x - chipWidth / 2f, box.yMax + 4f,
                chipWidth, OptionChipSize);
            if (fox)
            {
                string mood = "fox_thinking";
                // When the duel is over, a tie also gives the fox the grumpy face. During play, a
                // recent fox pair takes priority over a recent player pair.
                if (over) mood = game.Foxs > game.Mine ? "fox_happy" : "fox_grumpy";
                else if (now - _duelFoxPairAt < SplitTextBoost) mood = "fox_happy";
                else if (now - _duelKidPairAt < SplitTextBoost) mood = "fox_grumpy";
                Texture2D face = MiniArt.Get(DuelArt, mood);
                // Animated frames are used only if at least four "fox" frames exist. Otherwise the
                // still mood texture is kept.
                bool animated = ArtFrameCount(DuelArt, "fox") >= 4;
                float hop = 0f, flinch = 0f;
                // The happy face hops by |sin(now*8)| times 8% of size, so it bounces about 2.5
                // times a second and never dips below its base.
                if (animated && mood == "fox_happy")
                {
                    face = MiniArt.Get(DuelArt, "anim/fox_2");
                    hop = Mathf.Abs(Mathf.Sin(now * 8f)) * size * 0.08f;
                }
                else if (animated && mood == "fox_grumpy")
                {
                    face = MiniArt.Get(DuelArt, "anim/fox_3");
                    // The grumpy shake is timed from the later of the last player pair and the
                    // last duel step, so either event restarts it.
                    flinch = Shake(now - Mathf.Max(_duelKidPairAt, _duelStepAt), size * 0.05f, 0.4f);
                }
                else if (animated && !game.FoxTurn)
                    face = MiniArt.Get(DuelArt, "anim/fox_" + (Mathf.FloorToInt(now * 3f) % 2));
                if (face != null)
                {
                    float picHeight = size * 1.25f;
                    // The width follows the texture's aspect ratio at a height of 1.25 times the
                    // plaque size.
                    float picWidth = picHeight * face.width / face.height;
                    // The fox bobs 3 px only while it is its turn and the duel is running. The
                    // breathe term squashes the width and stretches the height by up to 2% in
                    // opposite directions.
                    float lift = game.FoxTurn && !over ? Mathf.Sin(now * 4f) * 3f : 0f;
                    float breathe = 0.02f * Mathf.Sin(now * 2.5f);
                    Vector2 at = new Vector2(box.xMax + 6f + picWidth / 2f, centre.y + picHeight * 0.45f);
                    ArtSquash(new Rect(box.xMax + 6f + flinch, centre.y - picHeight * CardPopSeconds + lift - hop, picWidth, picHeight),
                        face, at, 1f - breathe, 1f + breathe, 0f, Color.white);
                }
            }
            Rect frame = chip;
            // The chip is painted after the fox face so it stays on top. It is fuller (alpha 0.95)
            // on this side's turn and 0.7 otherwise.
            Panel(frame, new Color(fox ? 0.55f : 0.12f, fox ? 0.25f : 0.3f, fox ? 0.08f : 0.62f, turn ? 0.95f : 0.7f));
            UiText.Label(frame, who, FitStyle(whoStyle, who, frame));
        }
        /// <summary>
        /// Fallback merge layout, made of flat panels, used when the backdrop or tile art is
        /// missing. It keeps no animation state and reads only the game.
        /// </summary>
        private void DrawMergePlain(Rect body, MergeGame game)
        {
            // These styles are built once on first use and then reused on later frames.
            if (_catchAsk == null)
                _catchAsk = new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true,
                    alignment = TextAnchor.MiddleCenter };
            if (_mergeTile == null)
                _mergeTile = new GUIStyle(_resultTitle) { fontSize = 44, alignment = TextAnchor.MiddleCenter,
                    normal = { textColor = CellInk } };
            // Only the Sliding step takes input. Every other shown step is a result frame.
            bool thinking = game.Current == MergeGame.Step.Sliding;
            float y = body.y + 70f;
            string ask = _text.Format("merge.ask", game.Target.ToString());
            // The portrait layout (_upright) gets a taller prompt box so the wrapped question
            // fits.
            Rect task = new Rect(body.x + 30f, y, body.width - 60f, _upright ? 110f : 76f);
            Panel(new Rect(task.x - 5f, task.y - 5f, task.width + 10f, task.height + 10f), Sun, true);
            Panel(task, Ink);
            Rect taskText = new Rect(task.x + 16f, task.y + 4f, task.width - 32f, task.height - 8f);
            UiText.Label(taskText, ask, FitStyle(_catchAsk, ask, taskText));
            y = task.yMax + 8f;
            string counts = _text.Format("merge.count", game.Pairs.ToString(),
                game.PairsNeeded.ToString(), game.SlidesLeft.ToString());
            Rect counting = new Rect(body.x + 16f, y, body.width - 32f, _upright ? 52f : PictureNameHeight);
            GUIStyle countStyle = new GUIStyle(_small)
            {
                alignment = TextAnchor.MiddleCenter,
                fontSize = _upright ? 34 : 24
            };
            // The counter turns Wrong-coloured during play once five or fewer slides remain.
            if (thinking && game.SlidesLeft <= 5) countStyle.normal.textColor = Wrong;
            UiText.Label(counting, counts, FitStyle(countStyle, counts, counting));
            y = counting.yMax + 4f;
            Rect added = new Rect(body.x + 30f, y, body.width - 60f, OptionChipSize);
            // A LastA of zero means no pair has been made yet, so the equation line stays empty
            // but keeps its space in the layout.
            if (game.LastA > 0)
                UiText.Label(added, game.LastA + " + " + game.LastB + " = " + game.Target,
                    new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 28,
                        fontStyle = FontStyle.Bold, normal = { textColor = Done } });
            y = added.yMax + 4f;
            if (game.TimeLimit > 0)
            {
                // The remaining fraction, for example 12 s left of 30 s, gives 0.4. Below 0.3 the
                // fill switches to Wrong, and it never shrinks under 12 px while any time remains.
                float left = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new Rect(body.x + 80f, y, body.width - BottomLeftBlock, 12f), new Color(1f, 1f, 1f, MergeSlideTime));
                if (left > 0f) Panel(new Rect(body.x + 80f, y, Mathf.Max(12f, (body.width - BottomLeftBlock) * left), 12f), left < 0.3f ? Wrong : Sun);
                y += 20f;
            }
            // Arrow size is 11% of the smaller of the width and the remaining height, clamped to
            // 44–72. For width 800 and 700 px left, min(800,700)*0.11 = 77 is clamped to 72.
            float cell = Mathf.Clamp(Mathf.Min(body.width, body.yMax - y) * 0.11f, 44f, 72f);
            // The square board must leave room for an arrow plus an 8 px gap on each side in both
            // axes. Continuing the example, min(800-40-160, 700-6-160) = min(600, 534) = 534, with
            // a floor of 200.
            float board = Mathf.Min(body.width - 40f - 2f * (cell + 8f),
                body.yMax - y - 6f - 2f * (cell + 8f));
            board = Mathf.Max(200f, board);
            Rect plank = new Rect(body.center.x - board / 2f, y + cell + 8f, board, board);
            Panel(new Rect(plank.x - 6f, plank.y - 6f, plank.width + 12f, plank.height + 12f), thinking
                ? Ink : game.Current == MergeGame.Step.Right ? Done : Wrong, true);
            Bar(plank, new Color(BubbleRise, 0.24f, 0.38f));
            float quarter = board / 4f;
            // The board is treated as 4 wide: index i sits in column i % 4 and row i / 4, so index
            // 6 is column 2, row 1.
            for (int i = 0; i < game.Board.Length; i++)
            {
                Rect spot = new Rect(plank.x + i % 4 * quarter + 5f, plank.y + i / 4 * quarter + 5f,
                    quarter - 10f, quarter - 10f);
                int tile = game.Board[i];
                if (tile == 0)
                {
                    Panel(spot, new Color(1f, 1f, 1f, 0.07f));
                    continue;
                }
                // The colour bucket scales the tile against the target. With 5 colours and target
                // 10, tile 4 maps to 4*5/10 = 2, and any tile at or above the target is clamped to
                // the last colour. Max(1, ...) guards against a zero target.
                Color colour = MergeTiles[Mathf.Min(MergeTiles.Length - 1, tile * MergeTiles.Length
                    / Mathf.Max(1, game.Target))];
                // The newest tile gets a white rim drawn first, 4 px larger than the tile.
                if (i == game.Newest) Panel(new Rect(spot.x - 4f, spot.y - 4f, spot.width + 8f, spot.height + 8f), Color.white);
                Panel(spot, colour);
                string face = tile.ToString();
                UiText.Label(spot, face, FitStyle(_mergeTile, face,
                    new Rect(spot.x + 6f, spot.y + 4f, spot.width - 12f, spot.height - 8f)));
            }
            // Arrows are only drawn, and only tappable, while sliding. Option 1 is up, 2 right, 3
            // down and 4 left, the same numbering the art buttons use.
            if (!thinking) return;
            DrawMergeArrow(new Rect(plank.center.x - cell, plank.y - cell - 8f, cell * 2f, cell), 1, 0, -1);
            DrawMergeArrow(new Rect(plank.xMax + 8f, plank.center.y - cell, cell, cell * 2f), 2, 1, 0);
            DrawMergeArrow(new Rect(plank.center.x - cell, plank.yMax + 8f, cell * 2f, cell), 3, 0, 1);
            DrawMergeArrow(new Rect(plank.x - cell - 8f, plank.center.y - cell, cell, cell * 2f), 4, -1, 0);
        }

        /// <summary>
        /// Draws a tappable arrow out of five bars whose lengths grow 1, 3, 5, 7, 9 bar units. The
        /// shortest bar sits on the (dx, dy) side, so the stack points that way.
        /// </summary>
        private void DrawMergeArrow(Rect at, int option, int dx, int dy)
        {
            Panel(at, new Color(1f, 1f, 1f, MoleDizzy));
            Tap(at, new TapAction { Option = option });
            // Five bars of width bar fill half of the button's shorter side.
            float bar = Mathf.Min(at.width, at.height) * 0.5f / 5f;
            for (int i = 0; i < 5; i++)
            {
                float along = bar * (1 + 2 * i);
                float off = (i - 2f) * bar;
                // Bars are offset from -2 to +2 bar units against the direction. For dx = 1, bar 0
                // (shortest) ends up at centre + 2 bar, which is the tip.
                Vector2 p = new Vector2(at.center.x - dx * off, at.center.y - dy * off);
                // A horizontal arrow uses vertical bars, and a vertical arrow uses horizontal
                // bars.
                if (dx != 0) Bar(new Rect(p.x - bar / 2f, p.y - along / 2f, bar, along), Sun);
                else Bar(new Rect(p.x - along / 2f, p.y - bar / 2f, along, bar), Sun);
            }
        }

        /// <summary>The real table: blocks sliding along their line, merges
        /// popping into a bigger jelly, the signpost calling the next target.</summary>
        private void DrawMerge(Rect body, MergeGame game, ActivityController activity)
        {
            // The art path needs both the backdrop and a sample tile texture. If either is
            // missing, the plain layout is used.
            bool art = MiniBackdrop(body, MergeArt, "background")
                && MiniArt.Get(MergeArt, "tile_yellow") != null;
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            // Waiting and score steps show only the status and progress.
            if (game.Current == MergeGame.Step.Waiting || game.Current == MergeGame.Step.Done) return;
            // The plain path returns before the animation tracking below runs. The same is true of
            // Waiting and Done, so _mergeSeen keeps the last board drawn here, and the first art
            // frame afterwards is compared against it.
            if (!art)
            {
                DrawMergePlain(body, game);
                return;
            }
            float now = Time.unscaledTime;
            bool thinking = game.Current == MergeGame.Step.Sliding;
            // Step changes are noticed once per change. The time is stored for the shake and crown
            // effects, a thud plays on Wrong, and leftover particles are cleared when a new slide
            // phase starts.
            if (game.Current != _mergeStep)
            {
                _mergeStep = game.Current;
                _mergeStepAt = now;
                if (game.Current == MergeGame.Step.Wrong) ArtSound.Play("fx.thud", 0.9f, 0.8f, 0.06f);
                if (game.Current == MergeGame.Step.Sliding) ClearBits();
            }
            // After a board size change, the snapshot is reset to the current board so that no
            // false move is detected on that frame.
            if (_mergeSeen.Length != game.Board.Length) _mergeSeen = (int[])game.Board.Clone();
            // _mergeFrom maps each square to the square its tile came from. The identity mapping
            // means nothing travelled.
            if (_mergeFrom.Length != game.Board.Length)
            {
                _mergeFrom = new int[game.Board.Length];
                for (int s = 0; s < _mergeFrom.Length; s++) _mergeFrom[s] = s;
            }
            // Any difference from last frame's board counts as one move. The loop stops at the
            // first changed square because MergeTrace rebuilds the whole picture at once.
            for (int i = 0; i < game.Board.Length; i++)
                if (_mergeSeen[i] != game.Board[i])
                {
                    _mergeMovedAt = now;
                    // If no direction explains the change, the origins are reset and pending
                    // merges are dropped, so the tiles simply appear in place instead of sliding.
                    bool traced = MergeTrace(_mergeSeen, game.Board, game.Newest, game.Target);
                    if (traced) ArtSound.Play("fx.slide", 0.5f, Random.Range(0.95f, 1.1f), 0.06f);
                    else { for (int s = 0; s < _mergeFrom.Length; s++) _mergeFrom[s] = s; _mergeGone.Clear(); }
                    if (_mergeGone.Count > 0) ArtSound.Play("fx.pop", 0.9f, 1.1f, 0.06f);
                    break;
                }
            // The snapshot is refreshed every frame, so each board change is traced only once.
            _mergeSeen = (int[])game.Board.Clone();
            // Only a rise in the pair count restarts the burst, sum-chip and jelly effects. A
            // reset to a lower count just records the new value.
            if (game.Pairs > _mergePairsSeen) _mergePairAt = now;
            _mergePairsSeen = game.Pairs;
            // A change in the newest index restarts that tile's delayed pop-in.
            if (game.Newest != _mergeNewSeen)
            {
                _mergeNewSeen = game.Newest;
                _mergeNewAt = now;
            }

            float y = body.y + 74f;
            string ask = _text.Format("merge.ask", game.Target.ToString());
            // The wooden sign is capped at 1000 px wide on wide screens and keeps 30 px margins
            // otherwise.
            float askWidth = Mathf.Min(1000f, body.width - 60f);
            Rect task = new Rect(body.center.x - askWidth / 2f, y, askWidth, _upright ? 106f : 72f);
            WoodSign(task, ask, 38);
            y = task.yMax + 8f;
            string counts = _text.Format("merge.count", game.Pairs.ToString(),
                game.PairsNeeded.ToString(), game.SlidesLeft.ToString());
            GUIStyle countStyle = new GUIStyle(_small)
            {
                alignment = TextAnchor.MiddleCenter,
                fontSize = _upright ? 32 : 24
            };
            countStyle.normal.textColor = thinking && game.SlidesLeft <= 5
                ? new Color(1f, 0.75f, 0.75f) : Color.white;
            string added = game.LastA > 0 ? game.LastA + " + " + game.LastB + " = " + game.Target : null;
            // The count chip is sized to its text plus 48 px and can never exceed the body less 40
            // px.
            float countWidth = Mathf.Min(body.width - 40f,
                countStyle.CalcSize(new GUIContent(counts)).x + 48f);
            GUIStyle addedStyle = new GUIStyle(_small)
            {
                alignment = TextAnchor.MiddleCenter,
                fontSize = 28,
                fontStyle = FontStyle.Bold
            };
            addedStyle.normal.textColor = Color.white;
            float addedWidth = added == null ? 0f : addedStyle.CalcSize(new GUIContent(added)).x + 40f;
            // The count chip and the optional sum chip sit side by side with a 12 px gap, and the
            // pair is centred as a group.
            float chipsWidth = countWidth + (added == null ? 0f : addedWidth + 12f);
            Rect chips = new Rect(body.center.x - chipsWidth / 2f, y,
                chipsWidth, _upright ? 48f : 38f);
            Rect counting = new Rect(chips.x, chips.y, countWidth, chips.height);
            Panel(counting, new Color(0.35f, MergeSlideTime, 0.35f, 0.72f));
            UiText.Label(counting, counts, FitStyle(countStyle, counts, counting));
            if (added != null)
            {
                Rect sum = new Rect(counting.xMax + 12f, chips.y, addedWidth, chips.height);
                // grow falls from 1 to 0 over the 0.6 s after a new pair, so the sum chip starts
                // enlarged by BubbleRise and settles back to its normal size.
                float grow = Mathf.Clamp01(1f - (now - _mergePairAt) / 0.6f);
                float scale = 1f + BubbleRise * grow;
                Rect wide = new Rect(sum.center.x - sum.width * scale / 2f, sum.center.y - sum.height * scale / 2f,
                    sum.width * scale, sum.height * scale);
                Panel(wide, new Color(BubbleRise, 0.62f, 0.3f, 0.92f));
                UiText.Label(wide, added, addedStyle);
            }
            y = chips.yMax + 6f;
            if (game.TimeLimit > 0)
            {
                // The timer works as in the plain layout, but it is inset 60 px inside the sign's
                // width and has a 14 px minimum fill.
                float left = (float)(game.TimeLeft / game.TimeLimit);
                Rect timer = new Rect(task.x + 60f, y, task.width - 120f, 14f);
                Panel(new Rect(timer.x - 3f, timer.y - 3f, timer.width + 6f, timer.height + 6f),
                    new Color(BubbleRise, MergeSlideTime, 0.08f, 0.75f));
                if (left > 0f) Panel(new Rect(timer.x, timer.y, Mathf.Max(14f, timer.width * left), timer.height),
                    left < 0.3f ? Wrong : Sun);
                y += CardDot;
            }
            // Sizing follows the plain layout, with larger arrow bounds (48–80) and 12 px
            // horizontal gaps.
            float cell = Mathf.Clamp(Mathf.Min(body.width, body.yMax - y) * 0.11f, 48f, 80f);
            float board = Mathf.Min(body.width - 40f - 2f * (cell + 12f),
                body.yMax - y - 6f - 2f * (cell + 8f));
            board = Mathf.Max(200f, board);
            Rect tray = new Rect(body.center.x - board / 2f, y + cell + 8f, board, board);
            float thud = now - _mergeStepAt;
            // On a wrong answer, the tray shakes sideways for 0.5 s. The amplitude decays linearly
            // from 12 px, so at thud = 0.25 s it is at most 6 px.
            if (game.Current == MergeGame.Step.Wrong && thud < 0.5f)
                tray.x += Mathf.Sin(thud * 60f) * 12f * (1f - thud / 0.5f);
            Dot(new Rect(tray.x + board * 0.04f, tray.yMax - board * 0.04f, board * 0.92f, board * 0.1f),
                new Color(0.3f, 0.1f, 0.3f, 0.25f));
            Texture2D holder = MiniArt.Get(MergeArt, "board_tray");
            ArtSprite(tray, holder, game.Current == MergeGame.Step.Wrong
                ? new Color(1f, 0.7f, 0.7f) : Color.white);
            // The grid sits 6.5% inside the tray art on every side, which leaves 87% of the board
            // for the 4×4 slots.
            Rect inner = new Rect(tray.x + board * 0.065f, tray.y + board * 0.065f,
                board * 0.87f, board * 0.87f);
            float cellSize = inner.width / 4f;
            // Slot maps a square index to its cell rect using the same column = i % 4, row = i / 4
            // rule as MergeTrace.
            Rect Slot(int square) => new Rect(inner.x + square % 4 * cellSize,
                inner.y + square / 4 * cellSize, cellSize, cellSize);
            // slide goes from 0 to 1 over MergeSlideTime after the last board change. The wobble
            // (turn) only starts once the slide has finished.
            float moved = now - _mergeMovedAt;
            float slide = Ease(Mathf.Clamp01(moved / MergeSlideTime));
            float turn = MoleDizzy * Wobble(moved - MergeSlideTime, 3f, 7f);
            for (int i = 0; i < game.Board.Length; i++)
            {
                int tile = game.Board[i];
                if (tile == 0) continue;
                Rect from = Slot(i);
                // Origins below zero mark tiles with no source, such as the newly spawned tile.
                // Those tiles and any square that kept its tile are drawn in place.
                int at = i < _mergeFrom.Length ? _mergeFrom[i] : i;
                bool travelled = at >= 0 && at != i;
                if (travelled && slide < 1f)
                {
                    Rect start = Slot(at);
                    from = new Rect(Mathf.Lerp(start.x, from.x, slide),
                        Mathf.Lerp(start.y, from.y, slide), cellSize, cellSize);
                }
                // Tiles that moved wobble at full strength, and tiles that stayed put wobble at
                // 30%.
                float swing = travelled ? turn : turn * 0.3f;
                // The squash runs along the move axis. After a horizontal slide, the width shrinks
                // while the height grows, and the opposite happens for a vertical slide.
                float squash = _mergeAcross ? 1 - swing : 1 + swing;
                float stretch = _mergeAcross ? 1 + swing : 1 - swing;
                // The newest tile stays hidden until the slide has finished, then grows in over
                // 0.3 s with an overshoot. Its scale is held at or above 0.05 so it never
                // collapses.
                if (i == game.Newest)
                {
                    float wobble = Mathf.Clamp01((now - _mergeNewAt - MergeSlideTime) / 0.3f);
                    if (wobble <= 0f) continue;
                    // Once is keyed on the newest tile's spawn time, so the plop plays a single
                    // time per new tile.
                    if (Once("merge.new", _mergeNewAt)) ArtSound.Play("fx.plop", 0.4f, 1.2f, 0.06f);
                    squash = stretch = Mathf.Max(0.05f, EaseOutBack(wobble));
                }
                DrawMergeTile(from, cellSize, tile, game.Target, squash, stretch);
            }
            // Each merge record holds the two source squares, the square where they met and their
            // two values. The source tiles are gone from the live board, so they are only drawn
            // from these records.
            foreach ((int a, int b, int joined, int before, int after) in _mergeGone)
            {
                Rect into = Slot(joined);
                // During the slide, both halves glide into the meeting square. After that, the
                // pair is shown only as a sparkle and a pop animation.
                if (slide < 1f)
                {
                    Rect from = Slot(a), other = Slot(b);
                    DrawMergeTile(new Rect(Mathf.Lerp(from.x, into.x, slide), Mathf.Lerp(from.y, into.y, slide), cellSize, cellSize), cellSize, before, game.Target, 1f, 1f);
                    DrawMergeTile(new Rect(Mathf.Lerp(other.x, into.x, slide), Mathf.Lerp(other.y, into.y, slide), cellSize, cellSize), cellSize, after, game.Target, 1f, 1f);
                    continue;
                }
                float aged = moved - MergeSlideTime;
                // The sparkle key includes the meeting square, so two merges in one move each
                // burst once.
                if (Once("merge.pop." + joined, _mergeMovedAt))
                    Burst(Bits.Sparkles, into.center, 8, Mathf.Max(10f, cellSize * 0.25f), new Color(1f, 0.6f, 0.85f), cellSize / 90f);
                // The pop runs three frames at 12 fps, so it ends 0.25 s after the slide.
                if (aged * 12f < 3f)
                {
                    Texture2D pop = ArtFrame(MergeArt, "merge_pop", aged, 12f, false);
                    if (pop != null)
                    {
                        float size = cellSize * 1.7f;
                        float height = size * pop.height / pop.width;
                        ArtSprite(new Rect(into.center.x - size / 2f, into.center.y - height / 2f, size, height),
                            pop, Color.white);
                    }
                }
            }
            // A flash that grows from 0.5 to 1.1 board widths plays over the 0.45 s after a pair
            // and fades out linearly.
            float bursting = now - _mergePairAt;
            if (bursting < 0.45f)
            {
                Texture2D burst = MiniArt.Get(MergeArt, "merge_burst");
                float grow = board * (0.5f + 0.6f * bursting / 0.45f);
                ArtSprite(new Rect(tray.center.x - grow / 2f, tray.center.y - grow * 0.37f,
                    grow, grow * 0.75f), burst, new Color(1f, 1f, 1f, 1f - bursting / 0.45f));
            }
            if (bursting < TouchTextBoost)
            {
                Texture2D flavour = ArtFrame(MergeArt, "jelly_wobble", bursting, 10f, true)
                    ?? MiniArt.Get(MergeArt, "jelly_happy");
                // The cheering jelly's width is clamped between 90 and LineHeight, and its height
                // follows the texture's aspect ratio.
                float bubble = Mathf.Clamp(cell * KindPopTime, 90f, LineHeight);
                float bubbleHeight = bubble * flavour.height / Mathf.Max(1, flavour.width);
                float bounce = Mathf.Abs(Mathf.Sin(bursting * 8f)) * 16f;
                float right = tray.xMax + cell + CardPad;
                // The jelly goes right of the tray unless it would run past the body's right edge,
                // in which case it mirrors to the left side.
                if (right + bubble > body.xMax) right = tray.x - cell - CardPad - bubble;
                ArtSprite(new Rect(right, tray.y + board * BubbleRise - bounce, bubble,
                    bubbleHeight), flavour, new Color(1f, 1f, 1f,
                    Mathf.Clamp01((TouchTextBoost - bursting) / 0.3f)));
            }
            // On a correct result, the crown drops from half a board above the tray with a bounce
            // over 0.35 s.
            if (game.Current == MergeGame.Step.Right)
            {
                Texture2D crown = MiniArt.Get(MergeArt, "crown");
                float size = board * 0.38f;
                float arrival = Mathf.Clamp01((now - _mergeStepAt) / 0.35f);
                float sag = Mathf.Lerp(tray.y - board * 0.5f, tray.y - size * CardPopSeconds,
                    EaseOutBounce(arrival));
                ArtSprite(new Rect(tray.center.x - size / 2f, sag, size, size * 0.75f), crown, Color.white);
                StarBurst(tray.center, board * 0.6f, now - _mergeStepAt, 1f, Sun);
                // The ding and confetti wait 0.25 s so they land with the crown, and the Once key
                // on the step time limits them to one play per Right step.
                if (now - _mergeStepAt > 0.25f && Once("merge.crown", _mergeStepAt))
                {
                    ArtSound.Play("fx.ding", 0.8f, 1.2f, 0.06f);
                    Burst(Bits.Confetti, new Vector2(tray.center.x, tray.y), 36,
                        16f, new Color(1f, 0.55f, 0.8f), 1.6f);
                }
            }
            DrawBits();
            // Buttons are tappable only while sliding. They are drawn after the particles so they
            // stay on top.
            if (!thinking) return;
            DrawMergeButton(new Rect(tray.center.x - cell, tray.y - cell - 8f, cell * 2f, cell), 1, -90f, now);
            DrawMergeButton(new Rect(tray.xMax + 8f, tray.center.y - cell, cell, cell * 2f), 2, 0f, now);
            DrawMergeButton(new Rect(tray.center.x - cell, tray.yMax + 8f, cell * 2f, cell), 3, 90f, now);
            DrawMergeButton(new Rect(tray.x - cell - 8f, tray.center.y - cell, cell, cell * 2f), 4, 180f, now);
        }
        /// <summary>
        /// Draws one jelly stretched by sx and sy while its base stays fixed near the bottom of the
        /// slot, so squashing never lifts it off its row.
        /// </summary>
        private void DrawMergeTile(Rect slot, float cell, int value, int target, float sx, float sy)
        {
            float width = cell * 0.96f * sx, height = cell * 0.96f * sy;
            Rect at = new Rect(slot.center.x - width / 2f, slot.yMax - cell * 0.02f - height, width, height);
            // The jelly art is chosen by value/target exactly like the plain colours:
            // value*count/target, capped at the last entry.
            Texture2D jelly = MiniArt.Get(MergeArt, MergeJellies[Mathf.Min(MergeJellies.Length - 1,
                value * MergeJellies.Length / Mathf.Max(1, target))]);
            ArtSprite(at, jelly, Color.white);
            // The number font is 46% of the cell size, clamped to 22–64.
            OutlinedLabel(new Rect(at.x + width * 0.1f, at.y + height * 0.14f, width * 0.8f, height * 0.66f),
                value.ToString(), Mathf.RoundToInt(Mathf.Clamp(cell * 0.46f, 22f, 64f)), Color.white);
        }
        /// <summary>
        /// Replays a slide from before in each direction and looks for one that produces after.
        /// Pairs merge when they sum to target, and the merged square is emptied rather than
        /// combined. On success it fills _mergeFrom and _mergeAcross, leaves that direction's
        /// merges in _mergeGone and returns true.
        /// </summary>
        private bool MergeTrace(int[] before, int[] after, int newest, int target)
        {
            int[] now = new int[before.Length], origin = new int[before.Length];
            int[] line = new int[4];
            // Directions are tried in the order up, right, down, left. The first one that fits
            // wins, so if two directions explain the board equally well, the earlier one is
            // chosen.
            foreach ((int dx, int dy) in new[] { (0, -1), (1, 0), (0, 1), (-1, 0) })
            {
                System.Array.Copy(before, now, before.Length);
                // origin tracks where each tile started, and -1 marks an empty square. _mergeGone
                // is cleared for each direction so that only the matching direction's merges
                // remain.
                for (int s = 0; s < origin.Length; s++) origin[s] = now[s] != 0 ? s : -1;
                _mergeGone.Clear();
                bool moved = false;
                for (int i = 0; i < 4; i++)
                {
                    // line lists the four squares of row or column i, starting from the edge the
                    // tiles move toward. For right, row 1 is 7, 6, 5, 4. For down, column 2 is 14,
                    // 10, 6, 2.
                    for (int k = 0; k < 4; k++)
                        line[k] = dx != 0
                            ? i * 4 + (dx > 0 ? 3 - k : k)
                            : (dy > 0 ? 3 - k : k) * 4 + i;
                    int held = 0;
                    for (int j = 0; j < 4; j++)
                    {
                        int value = now[line[j]];
                        if (value == 0) continue;
                        int from = origin[line[j]];
                        now[line[j]] = 0;
                        origin[line[j]] = -1;
                        if (held > 0 && now[line[held - 1]] + value == target)
                        {
                            _mergeGone.Add((origin[line[held - 1]], from, line[held - 1],
                                now[line[held - 1]], value));
                            now[line[held - 1]] = 0;
                            origin[line[held - 1]] = -1;
                            held--;
                            moved = true;
                        }
                        else
                        {
                            now[line[held]] = value;
                            origin[line[held]] = from;
                            // A tile counts as moved when its packed slot j differs from the slot
                            // where it was read.
                            if (held != j) moved = true;
                            held++;
                        }
                    }
                }
                // A direction that moves nothing cannot explain a board change, so it is skipped.
                if (!moved) continue;
                bool matches = true;
                for (int s = 0; s < now.Length && matches; s++)
                    if (s != newest && now[s] != after[s]) matches = false;
                // The newest square is left out of the comparison because the spawn filled it
                // after the slide, and it must therefore be empty in the replay.
                if (!matches || (newest >= 0 && newest < now.Length && now[newest] != 0)) continue;
                for (int s = 0; s < origin.Length; s++) _mergeFrom[s] = origin[s];
                _mergeAcross = dx != 0;
                return true;
            }
            _mergeGone.Clear();
            return false;
        }
        /// <summary>
        /// Draws one art arrow button rotated by degrees and registers its tap option. It briefly
        /// swaps to the pressed sprite after a press inside it.
        /// </summary>
        private void DrawMergeButton(Rect at, int option, float degrees, float now)
        {
            Tap(at, new TapAction { Option = option });
            Event @event = Event.current;
            // Hover is only shown when touch controls are off, so a stale pointer position does
            // not enlarge a button on touch screens.
            bool hovered = !TouchControls.Live && at.Contains(@event.mousePosition);
            if (@event.type == EventType.MouseDown || @event.type == EventType.TouchDown)
                if (at.Contains(@event.mousePosition))
                    _mergePressed = (option, now);
            // The pressed look lasts 0.14 s after the press, and only for the option that was
            // pressed.
            bool pressed = _mergePressed.Item1 == option && now - _mergePressed.Item2 < 0.14f;
            // If the pressed sprite is missing, the normal arrow sprite is used.
            Texture2D button = MiniArt.Get(MergeArt, pressed
                ? "arrow_button_pressed" : "arrow_button")
                ?? MiniArt.Get(MergeArt, "arrow_button");
            // The sprite is drawn 15% larger than the tap area. A hovered button grows by a
            // further 8%. Otherwise the size pulses by 2%, with the phase offset by option so the
            // four buttons do not pulse together.
            float size = Mathf.Min(at.width, at.height) * 1.15f
                * (hovered ? 1.08f : 1f + 0.02f * Mathf.Sin(now * 4f + option));
            Vector2 centre = at.center;
            ArtSpriteTurned(new Rect(centre.x - size / 2f, centre.y - size / 2f, size, size),
                button, centre, degrees, Color.white);
        }
    }
}
