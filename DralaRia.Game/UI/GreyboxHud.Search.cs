/*
 * Draws two art-based mini-game screens with Unity's immediate-mode GUI, redrawn every frame: a
 * letter-grid word search and a four-pad memory sequence. Each method first checks that its key
 * textures and backdrop are available and otherwise hands off to a plain drawer. Layout is built
 * top to bottom from the body rect. Step and press values read from the game are compared with
 * cached HUD fields to record when each state began. Those start times drive the time-based
 * bounce, wobble, sparkle and one-shot sounds. Cells and pads are drawn as tap targets that report
 * a 1-based index back through Tap.
 */
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Dialogue;
using DralaRia.Game.Controls;
using DralaRia.MiniGames;
using DralaRia.MiniGames.Games;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Search;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        private void DrawSearch(Rect body, SearchGame game, ActivityController activity)
        {
            // Both the tile and the board frame textures are required for the art layout; if
            // either is missing or the backdrop cannot be drawn, the plain version is used and the
            // normal cursor is restored.
            if (MiniArt.Get(SearchArt, "tile") == null || MiniArt.Get(SearchArt, "board_frame") == null
                || !MiniBackdrop(body, SearchArt, "background"))
            {
                HideArtCursor(false);
                DrawSearchPlain(body, game, activity);
                return;
            }
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            SearchRound round = game.Round;
            // Nothing of the grid is drawn while waiting or after the game is done, and the cursor
            // is shown again so the magnifier cannot leave it hidden.
            if (round == null || game.Current == SearchGame.Step.Waiting || game.Current == SearchGame.Step.Done)
            {
                HideArtCursor(false);
                return;
            }
            float now = Time.unscaledTime;
            // Detects a step change by comparing with the step cached from the previous frame;
            // _searchStepAt marks when the step began, and every age-based animation below
            // measures from it.
            if (game.Current != _searchStep)
            {
                _searchStep = game.Current;
                _searchStepAt = now;
                if (game.Current == SearchGame.Step.Right)
                {
                    ArtSound.Play("fx.swish", 0.7f, 0.9f, 0.06f);
                    ArtSound.Play("world.sparkle", 0.8f, 1f, 0.06f);
                }
                if (game.Current == SearchGame.Step.Right)
                {
                    ArtSound.Play("fx.boing", 0.8f, 0.7f, 0.06f);
                }
                if (game.Current == SearchGame.Step.Searching)
                {
                    // Entering a new search clears leftover particles from the previous reward.
                    ClearBits();
                }
            }
            // First is the index of the first picked cell, negative when nothing is held; the tock
            // and the press wobble start only when a new non-negative value appears, not when the
            // selection is cleared.
            if (game.First != _searchFirstSeen)
            {
                if (game.First >= 0)
                {
                    _searchFirstAt = now;
                    ArtSound.Play("fx.tock", 0.5f, 1.2f, 0.06f);
                }
                _searchFirstSeen = game.First;
            }
            bool missing = game.Miss > 0;
            // _searchMissing holds last frame's value, so the thud plays once when a miss begins
            // rather than every frame it lasts.
            if (missing && !_searchMissing)
            {
                ArtSound.Play("fx.thud", 0.6f, 0.9f, 0.06f);
            }
            _searchMissing = missing;
            float age = now - _searchStepAt;
            bool asking = game.Current == SearchGame.Step.Searching;
            bool rewarding = game.Current == SearchGame.Step.Right;
            bool busy = game.Current == SearchGame.Step.Right;
            if (_searchLetter == null)
            {
                // The base letter style is built once; each frame clones it below with a font size
                // fitted to the current cell size.
                _searchLetter = new GUIStyle(_resultTitle) { fontSize = 40, wordWrap = false, alignment = TextAnchor.MiddleCenter };
            }
            float y = body.y + 74f;
            // The round prompt may be a text key or literal text, so it is looked up only when the
            // text table knows it.
            string prompt = _text.Has(round.Prompt) ? _text.Get(round.Prompt) : round.Prompt;
            float signW = Mathf.Min(1100f, body.width - 60f);
            Rect rule = new Rect(body.center.x - signW / 2f, y, signW, _upright ? 110f : 72f);
            WoodSign(rule, prompt, 34);
            y = rule.yMax + 10f;
            if (game.TimeLimit > 0d)
            {
                // Timer bar shrinks from full to empty as time runs out, keeping at least 12 px
                // visible, and turns to the wrong colour below 30%; for example 6 s left of 30
                // gives 0.2, a short red bar.
                float ratio = (float)(game.TimeLeft / game.TimeLimit);
                Rect clock = new Rect(rule.x + 60f, y, rule.width - 120f, 12f);
                Panel(new Rect(clock.x - 3f, clock.y - 3f, clock.width + 6f, clock.height + 6f), new Color(0.25f, 0.15f, 0.08f, 0.6f), false);
                if (ratio > 0f)
                {
                    Panel(new Rect(clock.x, clock.y, Mathf.Max(12f, clock.width * ratio), clock.height),
                        ratio < 0.3f ? Wrong : Sun, false);
                }
                y += 20f;
            }
            if (asking && !TouchControls.Live)
            {
                OutlinedLabel(new Rect(body.x + 30f, y, body.width - 60f, 30f), _text.Get("search.hint"), 22, Color.white);
            }
            y += 34f;
            Rect stage = new Rect(body.x + 20f, y, body.width - 40f, Mathf.Max(200f, body.yMax - y - 6f));
            Picture picture = SearchPicture(round);
            if (picture != null)
            {
                Rect card;
                // Long shown text (over 16 characters) gets a full-width strip above the grid;
                // upright screens get a centred card above; otherwise the card sits at the left
                // and the grid stage shrinks from the left by the card width plus 30 px.
                if (picture.Kind == PictureKind.Text && round.Show != null && round.Show.Length > 16)
                {
                    card = new Rect(stage.x + 10f, stage.y, stage.width - 20f, _upright ? 110f : 76f);
                    stage = new Rect(stage.x, card.yMax + 10f, stage.width, stage.height - card.height - 10f);
                }
                else if (_upright)
                {
                    card = new Rect(stage.center.x - 150f, stage.y, 300f, 120f);
                    stage = new Rect(stage.x, stage.y + 132f, stage.width, stage.height - 132f);
                }
                else
                {
                    float cardW = Mathf.Min(320f, stage.width * 0.26f);
                    card = new Rect(stage.x + 10f, stage.center.y - 100f, cardW, 200f);
                    stage = new Rect(stage.x + cardW + 30f, stage.y, stage.width - cardW - 30f, stage.height);
                }
                Panel(new Rect(card.x - 6f, card.y - 6f, card.width + 12f, card.height + 12f), new Color(0.3f, 0.18f, 0.08f, 0.55f), false);
                DrawPicture(card, picture);
            }
            SearchMaker.Narrow = _upright;
            if (_upright)
            {
                // In upright mode the grid is widened back to almost the full body width,
                // regardless of the card placement above.
                stage = new Rect(body.x + 2f, stage.y, body.width - 4f, stage.height);
            }
            Texture2D board = MiniArt.Get(SearchArt, "board_frame");
            // mapScale scales the frame margins with the stage's smaller side, clamped to
            // 0.30–0.7; a 700×500 stage gives 0.714, clamped to 0.7, and the board is the largest
            // square left after the frame's scaled side and top/bottom margins, but never below
            // 120 px.
            float mapScale = Mathf.Clamp(Mathf.Min(stage.width, stage.height) / 700f, 0.30f, 0.7f);
            float board_ = Mathf.Max(120f, Mathf.Min(stage.width - 84f * mapScale, stage.height - 98f * mapScale));
            int n = round.Size;
            float gap = _upright ? 2f : 3f;
            // Cell size shares the board between n cells and n-1 gaps; a 600 px board with n = 10
            // and gap 3 gives (600 - 27) / 10 = 57.3 px.
            float cell = (board_ - gap * (n - 1)) / n;
            // During a miss the whole board shakes sideways by up to 5 px.
            float shake = (asking && game.Miss > 0) ? Mathf.Sin(now * 45f) * 5f : 0f;
            float x0 = stage.center.x - board_ / 2f + shake;
            // y0 centres the board vertically in the room left after the frame's 98-unit scaled
            // top-plus-bottom margin, offset by the 54-unit top part.
            float y0 = stage.y + 54f * mapScale + (stage.height - 98f * mapScale - board_) / 2f;
            // Gives the pixel centre of a cell; it is used below for the answer's endpoints, which
            // place the capsule and the sparkle.
            Vector2 Center(int row, int col)
                => new Vector2(x0 + col * (cell + gap) + cell / 2f, y0 + row * (cell + gap) + cell / 2f);
            // The frame is drawn larger than the board by scaled margins and nine-sliced with
            // fixed border sizes, so its edges keep their shape as the board scales.
            Rect frameRect = new Rect(x0 - 40f * mapScale - 4f, y0 - 52f * mapScale - 4f,
                board_ + 80f * mapScale + 8f, board_ + 94f * mapScale + 8f);
            ArtSliceSource(frameRect, board, new Rect(0, 0, board.width, board.height), 42f, 54f, 42f, 44f, mapScale);
            HashSet<int> goal = new HashSet<int>();
            HashSet<int> near = new HashSet<int>();
            Dictionary<int, int> drawn = new Dictionary<int, int>();
            // Answer cells are highlighted only once the search is over. drawn maps each answer
            // cell to its first position along the word, which staggers the bounce by 0.06 s per
            // letter; near keeps mistaken cells that are not also answer cells.
            if (!asking)
            {
                foreach (int index in Cells(round, round.Answer))
                {
                    goal.Add(index);
                    if (!drawn.ContainsKey(index))
                    {
                        drawn[index] = drawn.Count;
                    }
                }
                if (game.Mistake != null)
                {
                    foreach (int index in Cells(round, game.Mistake))
                    {
                        if (!goal.Contains(index))
                        {
                            near.Add(index);
                        }
                    }
                }
            }
            Texture2D tile = MiniArt.Get(SearchArt, "tile");
            // Each state texture falls back to the plain tile when it is missing.
            Texture2D held = MiniArt.Get(SearchArt, "tile_first") ?? tile;
            Texture2D good = MiniArt.Get(SearchArt, "tile_found") ?? tile;
            Texture2D bad = MiniArt.Get(SearchArt, "tile_wrong") ?? tile;
            bool showCursor = asking && !TouchControls.Live;
            // Letter size is 55% of the cell, clamped to 14–54; a 57.3 px cell gives 32.
            GUIStyle letter = new GUIStyle(_searchLetter) { fontSize = Mathf.Clamp(Mathf.RoundToInt(cell * 0.55f), 14, 54) };
            letter.normal.textColor = SignInk;
            Color writing = (asking && game.Miss > 0) ? new Color(1f, 0.82f, 0.82f) : Color.white;
            for (int row = 0; row < n; row++)
            {
                for (int col = 0; col < n; col++)
                {
                    // Cells are numbered row by row, so with n = 10 the cell at row 2, column 3 is
                    // 23.
                    int index = row * n + col;
                    Rect cellRect = new Rect(x0 + col * (cell + gap), y0 + row * (cell + gap), cell, cell);
                    if (rewarding && drawn.TryGetValue(index, out int slot))
                    {
                        // Answer letters jump up by at most a quarter cell, and only the positive
                        // half of the wobble is used, so they never dip below their place.
                        cellRect.y -= cell * 0.25f * Mathf.Max(0f, Wobble(age - slot * 0.06f, 2f, 5f));
                    }
                    if (asking && game.First == index)
                    {
                        // The held cell grows by up to 12% about its own centre, so neighbouring
                        // cells do not shift.
                        float press = 0.12f * Wobble(now - _searchFirstAt, 3f, 7f);
                        cellRect = new Rect(cellRect.x - cellRect.width * press / 2f, cellRect.y - cellRect.height * press / 2f,
                            cellRect.width * (1f + press), cellRect.height * (1f + press));
                    }
                    if (showCursor && game.CursorRow == row && game.CursorCol == col)
                    {
                        Panel(new Rect(cellRect.x - 4f, cellRect.y - 4f, cellRect.width + 8f, cellRect.height + 8f),
                            new Color(Sun.r, Sun.g, Sun.b, 0.9f), true);
                    }
                    bool win = goal.Contains(index);
                    // The skin is chosen in the order found, mistaken, held, plain; the pink miss
                    // tint is applied only to plain tiles.
                    Texture2D skin = win ? good : near.Contains(index) ? bad : game.First == index ? held : tile;
                    ArtSprite(cellRect, skin, win || near.Contains(index) || game.First == index ? Color.white : writing);
                    UiText.Label(new Rect(cellRect.x + cellRect.width * 0.1f, cellRect.y + cellRect.height * 0.06f,
                        cellRect.width * 0.8f, cellRect.height * 0.76f), round.At(row, col).ToString(), letter);
                    if (asking)
                    {
                        // The tap option is the cell index plus one, so the top-left cell sends 1.
                        Tap(cellRect, new TapAction { Option = index + 1, Slide = true });
                    }
                }
            }
            SearchWord answer = round.Answer;
            Vector2 anchor = Center(answer.Row, answer.Col);
            Vector2 end = Center(answer.EndRow, answer.EndCol);
            if (!asking)
            {
                Texture2D ink = MiniArt.Get(SearchArt, "found_capsule");
                if (ink != null)
                {
                    // The capsule grows over 0.3 s from the first letter toward the last. Its
                    // length is the span plus 0.95 of a cell, so it covers both end letters, and
                    // it starts half of that extra before the first centre. A zero-length span
                    // falls back to pointing right with no rotation.
                    float mark = Mathf.Clamp01(age / 0.3f);
                    Vector2 march = end - anchor;
                    float along = (march.magnitude + cell * 0.95f) * Ease(mark);
                    float across = cell * 0.9f;
                    float turn = march.sqrMagnitude < 1f ? 0f : Mathf.Atan2(march.y, march.x) * Mathf.Rad2Deg;
                    Vector2 start = anchor - (march.sqrMagnitude < 1f ? Vector2.right : march.normalized) * cell * 0.475f;
                    Vector2 dir2 = march.sqrMagnitude < 1f ? Vector2.right : march.normalized;
                    Vector2 mid = start + dir2 * along / 2f;
                    ArtSpriteTurned(new Rect(mid.x - along / 2f, mid.y - across / 2f, along, across), ink, mid, turn,
                        new Color(1f, 1f, 1f, 0.5f));
                }
            }
            if (rewarding)
            {
                Texture2D sparkle = MiniArt.Get(SearchArt, "book_sparkle");
                Vector2 glow = (anchor + end) / 2f;
                // The sparkle rises half a cell and fades as 1 - mark² over 0.9 s. Once keys the
                // burst to this step's start time, so the particles fire a single time per correct
                // answer.
                float mark = Mathf.Clamp01(age / 0.9f);
                if (sparkle != null)
                {
                    float size = cell * (1.8f + 0.4f * Ease(mark));
                    float plate = size * sparkle.height / sparkle.width;
                    float lift = Mathf.Min(anchor.y, end.y) - cell * 0.5f - plate - mark * cell * 0.5f;
                    ArtSprite(new Rect(glow.x - size / 2f, lift, size, plate), sparkle, new Color(1f, 1f, 1f, 1f - mark * mark));
                }
                StarBurst(glow, cell * 2.2f, age, 0.9f, Sun);
                if (Once("search.right", _searchStepAt))
                {
                    Burst(Bits.Sparkles, glow, 10, Mathf.Max(10f, cell * 0.35f), Sun, cell / 50f);
                }
            }
            Texture2D hedgehog = MiniArt.Get(SearchArt, rewarding ? "hedgehog_happy" : "hedgehog_thinking") ?? MiniArt.Get(SearchArt, "hedgehog_thinking");
            // With at least four animation frames, frame 2 is used when rewarding and frame 3 when
            // busy; otherwise the animation alternates between frames 0 and 1 three times a
            // second.
            if (ArtFrameCount(SearchArt, "hedgehog") >= 4)
            {
                hedgehog = MiniArt.Get(SearchArt, "anim/hedgehog_" + (rewarding ? 2 : busy ? 3 : (int)Mathf.Floor(now * 3f) % 2)) ?? hedgehog;
            }
            if (hedgehog != null)
            {
                float mole = Mathf.Min(frameRect.height * 0.42f, 230f);
                float molep = mole * hedgehog.width / hedgehog.height;
                // The hedgehog is drawn only when there is room to the right of the frame, so it
                // is skipped on narrow layouts.
                if (body.xMax - frameRect.xMax > molep + 14f)
                {
                    float hop = rewarding ? Mathf.Abs(Mathf.Sin(age * 8f)) * mole * 0.08f : Mathf.Sin(now * 2f) * 2f;
                    float dizzy = busy ? Mathf.Sin(age * 30f) * Mathf.Max(0f, 1f - age / 0.6f) * 8f : 0f;
                    ArtSprite(new Rect(frameRect.xMax + 10f + dizzy, frameRect.yMax - mole - hop, molep, mole), hedgehog, Color.white);
                }
            }
            Event cursor = Event.current;
            Rect field = new Rect(x0, y0, board_, board_);
            // The magnifier replaces the system cursor only while the pointer is over the grid
            // during the search, and never on touch screens.
            bool active = asking && !TouchControls.Live && field.Contains(cursor.mousePosition);
            HideArtCursor(active);
            Texture2D soft = MiniArt.Get(SearchArt, "magnifier");
            if (active && soft != null)
            {
                // Magnifier height is 1.6 cells clamped to 70–150 px, with the width taken from
                // the texture's aspect ratio.
                float d = Mathf.Clamp(cell * 1.6f, 70f, 150f);
                float w = d * soft.width / soft.height;
                Vector2 tip = new Vector2(cursor.mousePosition.x, cursor.mousePosition.y);
                ArtSpriteTurned(new Rect(cursor.mousePosition.x - w * 0.45f, cursor.mousePosition.y - d * 0.38f, w, d),
                    soft, tip, 4f * Mathf.Sin(now * 2.2f), Color.white);
            }
            // Particles are drawn last so they appear over the grid and the hedgehog.
            DrawBits();
        }

        private void DrawSequence(Rect body, SequenceGame game, ActivityController activity)
        {
            // The red pad and the console are the art this layout needs; without them, or without
            // a backdrop, the plain drawer is used instead.
            if (MiniArt.Get("Sequence", "pad_red") == null || MiniArt.Get("Sequence", "console") == null
                || !MiniBackdrop(body, "Sequence", "background"))
            {
                DrawSequencePlain(body, game, activity);
                return;
            }
            float now = Time.unscaledTime;
            // PressSerial changes on each press, so pressing the same pad twice still restarts the
            // 0.25 s flash timed from _padFlashAt.
            if (game.PressSerial != _seenPressSerial)
            {
                _seenPressSerial = game.PressSerial;
                _padFlashAt = now;
            }
            if (game.Current != _seqStep)
            {
                _seqStep = game.Current;
                _seqStepAt = now;
            }
            DrawStatusArt(body, activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            float y = StatusBelowSign(body, body.y + 84f);
            if (game.Best > 0)
            {
                OutlinedLabel(new Rect(body.x + 30f, y, body.width - 60f, 34f),
                    _text.Format("minigame.best_sequence", game.Best.ToString()), 26, Color.white);
                y += 40f;
            }
            // In end states a rail of dots shows the round, filling as many as were repeated, each
            // coloured by its pad.
            bool showEnd = game.Current == SequenceGame.Step.Done || game.Current == SequenceGame.Step.Correct
                || game.Current == SequenceGame.Step.Mistake;
            const float railHeight = 30f;
            if (showEnd)
            {
                int show = game.RoundLength;
                // Dots are at most 34 px and shrink to fit 80% of the width; Max(1, show) avoids
                // dividing by zero on an empty round. For example, 800 px and 5 steps gives 122.9,
                // capped to 34, with 23.8 px dots.
                float size = Mathf.Min(34f, (body.width - 32f) * 0.8f / Mathf.Max(1, show));
                float pitch = size * 0.7f;
                float startPx = body.center.x - show * size / 2f;
                for (int i = 0; i < show; i++)
                {
                    bool on = i < game.Repeated;
                    Rect at = new Rect(startPx + i * size, y + (railHeight - pitch) / 2f, pitch, pitch);
                    Dot(new Rect(at.x - 2f, at.y - 2f, at.width + 4f, at.height + 4f), new Color(0.2f, 0.12f, 0.3f, 0.8f));
                    Dot(at, on ? PadColors[game.Sequence[i] % PadColors.Length] : new Color(1f, 1f, 1f, 0.35f));
                }
            }
            string creature = game.Current == SequenceGame.Step.Correct ? "flask_happy"
                : game.Current == SequenceGame.Step.Mistake ? "flask_sad" : "flask";
            Texture2D mole = MiniArt.Get("Sequence", creature) ?? MiniArt.Get("Sequence", "flask");
            Texture2D panel = MiniArt.Get("Sequence", "console");
            float consoleY = y + railHeight + 10f;
            float consoleH = Mathf.Max(220f, body.yMax - y - railHeight - 20f);
            Rect design = new Rect(body.x + 16f, consoleY, body.width - 32f, consoleH);
            float textSize;
            Vector2 face;
            Rect stand;
            // Upright layouts put the console above a small stand at the bottom centre; wide
            // layouts shift the console left and put the stand to its right.
            if (_upright)
            {
                textSize = Mathf.Min(design.width * 0.92f, design.height * 0.66f);
                face = new Vector2(design.center.x, design.y + textSize * 0.52f);
                float standH = Mathf.Min(design.height - textSize - 10f, textSize * 0.42f);
                stand = new Rect(design.center.x - standH * 0.4f, design.yMax - standH, standH * 0.8f, standH);
            }
            else
            {
                textSize = Mathf.Min(design.height * 0.98f, design.width * 0.55f);
                face = new Vector2(design.center.x - textSize * 0.12f, design.center.y);
                float standH = Mathf.Min(design.height * 0.62f, textSize * 0.7f);
                stand = new Rect(face.x + textSize * 0.56f, design.yMax - standH - 6f, standH * 0.8f, standH);
            }
            if (mole != null)
            {
                float age = now - _seqStepAt;
                float flaskW = stand.height * mole.width / mole.height;
                // When correct the flask hops upward; when wrong it shakes sideways; otherwise it
                // bobs and leans gently. Every tilt pivots at its base.
                float bob = game.Current == SequenceGame.Step.Correct
                    ? -Mathf.Abs(Mathf.Sin(age * 9f)) * stand.height * 0.1f : Mathf.Sin(now * 2.4f) * 3f;
                float jitter = game.Current == SequenceGame.Step.Mistake ? Shake(age, stand.height * 0.04f, 0.5f) : 0f;
                float lean = game.Current == SequenceGame.Step.Correct
                    ? 0.08f * Wobble(age, 3f, 6f) : 0.02f * Mathf.Sin(now * 2.4f);
                Rect flask = new Rect(stand.center.x - flaskW / 2f + jitter, stand.y + bob, flaskW, stand.height);
                Dot(new Rect(flask.center.x - flaskW * 0.36f, stand.yMax - flaskW * 0.08f, flaskW * 0.72f, flaskW * 0.16f),
                    new Color(0f, 0f, 0f, 0.2f));
                ArtStretch(flask, mole, new Vector2(flask.center.x, flask.yMax), lean, 0f, Color.white);
            }
            float consoleWide;
            float consolePlate;
            consoleWide = textSize;
            // Console height follows the texture's aspect ratio, so the pad positions below stay
            // aligned with its artwork.
            consolePlate = consoleWide * panel.height / panel.width;
            Rect machine = new Rect(face.x - consoleWide / 2f, face.y - consolePlate / 2f, consoleWide, consolePlate);
            ArtSprite(machine, panel, Color.white);
            // Pad centres as fractions of the console: pads 0 and 1 on the top row, 2 and 3 below,
            // left to right.
            Vector2[] pad = { new Vector2(0.39f, 0.35f), new Vector2(0.65f, 0.35f), new Vector2(0.39f, 0.61f), new Vector2(0.65f, 0.61f) };
            float padSize = consoleWide * 0.28f;
            bool pointing = _input != null && _input.UsesKeyboardMouse && !TouchControls.Live;
            // The last pressed pad stays lit for 0.25 s after the press, in addition to the pad
            // the game itself lights.
            int flashing = now - _padFlashAt < 0.25f ? game.LastPressedPad : -1;
            for (int i = 0; i < 4; i++)
            {
                bool lit = game.LitPad == i || flashing == i;
                // A pad's lit time is recorded only on the frame it turns on, which starts its
                // pop, its wobble and its single burst.
                if (lit && !_seqWasLit[i])
                {
                    _seqLitAt[i] = now;
                }
                _seqWasLit[i] = lit;
                Vector2 centre = new Vector2(machine.x + pad[i].x * consoleWide, machine.y + pad[i].y * consolePlate);
                Texture2D cover = MiniArt.Get("Sequence", SequencePads[i] + (lit ? "_lit" : string.Empty))
                    ?? MiniArt.Get("Sequence", SequencePads[i]);
                float d = padSize;
                float plate = d * cover.height / cover.width;
                // A lit pad pops to 1.12× over 0.15 s with overshoot; unlit pads breathe by 1.5%,
                // offset by index so they do not pulse together.
                float growth = lit ? 1f + 0.12f * EaseOutBack(Mathf.Clamp01((now - _seqLitAt[i]) / 0.15f))
                    : 1f + 0.015f * Mathf.Sin(now * 1.6f + i);
                float twist = lit ? 0.06f * Wobble(now - _seqLitAt[i], 2.5f, 8f) : 0f;
                if (lit)
                {
                    Dot(new Rect(centre.x - d * 0.75f, centre.y - plate * 0.75f, d * 1.5f, plate * 1.5f),
                        new Color(PadColors[i].r, PadColors[i].g, PadColors[i].b, 0.45f));
                }
                Rect at = new Rect(centre.x - d * growth / 2f, centre.y - plate * growth / 2f, d * growth, plate * growth);
                // Squash pivots on the pad's bottom centre; after a mistake, unlit pads are
                // dimmed.
                ArtSquash(at, cover, new Vector2(at.center.x, at.yMax), 1f + twist, 1f - twist, 0f,
                    game.Current == SequenceGame.Step.Mistake && !lit ? new Color(0.85f, 0.8f, 0.85f) : Color.white);
                if (lit && Once("seq.lit." + i, _seqLitAt[i]))
                {
                    Burst(Bits.Sparkles, new Vector2(centre.x, centre.y - plate * 0.3f),
                        8, Mathf.Max(8f, d * 0.08f), Color.white, Mathf.Max(1f, d / 120f));
                }
                if (pointing)
                {
                    // Number labels 1–4 are shown only for keyboard and mouse play.
                    OutlinedLabel(new Rect(at.xMax - d * 0.34f, at.yMax - plate * 0.42f, d * 0.3f, plate * 0.3f),
                        (i + 1).ToString(), 26, Color.white);
                }
                // The choice sent is the pad index plus one.
                Tap(at, new TapAction { Choice = i + 1 });
            }
            DrawBits();
        }
    }
}
