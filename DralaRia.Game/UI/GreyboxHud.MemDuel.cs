/*
 * Draws two minigame screens for the greybox HUD. In the melody game a bird hops along a path of
 * notes and picks its next step from a column of cloud lanes. In the memory duel the player and a
 * fox turn cards on a four-column grid. Every frame, the layout is rebuilt from the body rect and
 * the current game state. When required art is missing, drawing falls back to a plain layout. HUD
 * fields hold the animation state from the last frame, so differences from the live game state
 * trigger flips, landings, sounds and particle bursts.
 */
using System.Collections.Generic;
using UnityEngine;
using DralaRia.Content;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Melody;
using DralaRia.MiniGames.MemDuel;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud
    {
        #region Music

        /// <summary>
        /// Draws the illustrated melody screen when its art is available. The current note is held
        /// at the vertical middle of the sky and the other notes are placed by pitch relative to
        /// it. The bird stands on or flies to the current note, and during Listening a column of
        /// cloud lanes is shown as tappable choices for the next step.
        /// </summary>
        private void DrawMelody(Rect body, MelodyGame game, ActivityController activity)
        {
            // The cloud and perched-bird textures are checked here, so the later uses of cloudTile
            // and the perched-pose fallback can rely on them being non-null.
            if (MiniArt.Get(MelodyArt, "cloud") == null || MiniArt.Get(MelodyArt, "bird_perched") == null
                || !MiniBackdrop(body, MelodyArt, "background"))
            {
                DrawMelodyPlain(body, game, activity);
                return;
            }
            DrawStatusArt(body, activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            // There is nothing to draw on the path before a round exists, during the Waiting step,
            // or once the game is Done.
            var round = game.Round; if (round == null || game.Current == MelodyGame.Step.Waiting || game.Current == MelodyGame.Step.Done) return;
            bool listening = game.Current == MelodyGame.Step.Listening;
            bool building = game.Current == MelodyGame.Step.Choosing;
            float now = Time.unscaledTime;
            float top = body.y + 84f;
            top = StatusBelowSign(body, top);
            // The time bar shows TimeLeft / TimeLimit and is drawn only while listening with a
            // positive limit. The fill keeps a 12-pixel minimum so it stays visible near zero, and
            // it switches to the Wrong colour below 30 percent. For example, 2 s left of 10 gives
            // a fraction of 0.2, which draws in the Wrong colour.
            if (game.TimeLimit > 0 && listening) { float left = (float)(game.TimeLeft / game.TimeLimit); var bar = new Rect(body.x + 80f, top, body.width - 160, 12); Panel(new Rect(bar.x - 3, bar.y - 3, bar.width + 6, bar.height + 6), new Color(0.1f, 0.1f, 0.3f, 0.6f)); if (left > 0) Panel(new Rect(bar.x, bar.y, Mathf.Max(12f, bar.width * left), bar.height), left < 0.3f ? Wrong : Sun); }
            top += 24f;
            float below = listening ? MusicButtonsHeight : 0f;
            // The buttons row is reserved only while listening, and the sky keeps at least 220
            // pixels of height even if that overruns the body.
            var sky = new Rect(body.x + 16, top, body.width - 32, Mathf.Max(220f, body.yMax - top - below - 16f));
            Panel(sky, new Color(0.55f, 0.75f, 1f, 0.18f), true);     // the whole round fits without scrolling, however far it reaches
            int notes = round.Notes.Count;
            float column = sky.width / notes;
            int lanes = round.Lanes.Length;
            // Rows are sized for all lanes plus 0.6 of a row, which leaves a margin.
            float row = sky.height / (lanes + 0.6f);
            // One pitch step moves a note by unit pixels, capped at half a row. This keeps note
            // offsets comparable to the lane spacing.
            float unit = Mathf.Min(sky.height / 14f, row * 0.5f);
            // Progress can reach the note count once the tune is finished, so it is clamped to the
            // last index for use with At.
            int here = Mathf.Min(game.Progress, notes - 1);
            float middle = sky.center.y;
            float dot = Mathf.Min(column * 0.36f, 40f);
            // Returns the centre of a note's dot. X is its column centre. Y is offset from the
            // middle by the note's pitch difference from the current note (a higher value sits
            // higher) and clamped so the dot stays inside the sky.
            Vector2 At(int note) => new Vector2(sky.x + (note + 0.5f) * column,
                Mathf.Clamp(middle - (round.Notes[note] - round.Notes[here]) * unit, sky.y + dot, sky.yMax - dot));
            // While building (Choosing), the whole path is shown. Otherwise only the notes up to
            // the current one are shown.
            int span = building ? notes - 1 : here;
            int taught = game.Teaching;
            var ground = MiniArt.Get(MelodyArt, "note_dot");
            for (int i = 0; i <= span; i++)
            {
                var p = At(i);
                if (i > 0)
                {
                    var prev = At(i - 1);
                    // Four small dots are placed at 1/5 through 4/5 of each segment to form a
                    // dotted trail from the previous note.
                    for (int s = 1; s < 5; s++)
                    {
                        var m = Vector2.Lerp(prev, p, s / 5f);
                        Dot(new Rect(m.x - 3, m.y - 3, 6, 6), new Color(1f, 0.95f, 0.7f, 0.75f));
                    }
                }
                // While building, the note just after the current one is tinted green.
                var tint = building && i == here + 1 ? new Color(0.6f, 1f, 0.6f) : Color.white;
                // The note being taught pulses between 1.3 and 1.5 times the normal dot size.
                float size = building && i == taught ? dot * (1.4f + 0.1f * Mathf.Sin(now * 12f)) : dot;
                // Outside building, the current note's dot is skipped because the bird stands
                // there.
                if (i != here || building)
                {
                    if (ground != null) ArtSprite(new Rect(p.x - size / 2f, p.y - size / 2f, size, size), ground, tint);
                    if (building && i == taught) StarBurst(p, size, Mathf.Repeat(now, 0.6f), 0.6f, Sun);
                }
            }
            // Flight runs from 0 to 1 while the bird travels from the previous note to the current
            // one. The bird counts as flying only before it reaches 1, and never at the first note
            // or while building.
            bool flying = here > 0 && !building && game.Flight < 1;
            Vector2 walker = At(here);
            // Smoothstep eases the bird's position between the two notes.
            if (here > 0 && !building) walker = Vector2.Lerp(At(here - 1), walker, Mathf.SmoothStep(0f, 1f, (float)game.Flight));
            // The bird's height is limited by the column width, the row height and a 140-pixel
            // cap. Its width then follows the texture's aspect ratio.
            float age = Mathf.Min(new[] { column * 0.9f, row * 1.1f, 140f });
            var stubPose = MiniArt.Get(MelodyArt, flying ? "bird_flying" : "bird_perched")
                ?? MiniArt.Get(MelodyArt, "bird_perched");
            // While flying, the animated fly frames are used when present; otherwise the static
            // pose is kept.
            if (flying) stubPose = ArtFrame(MelodyArt, "bird_fly", now, 10f, true) ?? stubPose;
            // A change from flying last frame to not flying now marks a landing. It records the
            // time and plays the hop sound once.
            if (_melodyFlying && !flying) { _melodyLandedAt = now; ArtSound.Play("fx.hop", 0.3f, 1.4f, 0.06f); }
            _melodyFlying = flying;
            float h = age;
            float w = h * stubPose.width / stubPose.height;
            // When a mistake is flagged during building, the bird shakes sideways by up to 4
            // pixels and is drawn with a grey tint.
            float mistake = building && game.Mistake >= 0 ? Mathf.Sin(now * 30f) * 4f : 0f;
            float balance = flying ? Mathf.Sin(now * 14f) * 4f : 0f;
            var rect = flying ? new Rect(walker.x - w / 2f, walker.y - h / 2f + balance, w, h)
                              : new Rect(walker.x - w * 0.55f + mistake, walker.y - h * 0.8f + dot * 0.3f, w, h);
            var colour = building && game.Mistake >= 0 ? new Color(0.85f, 0.85f, 0.95f) : Color.white;
            if (flying) ArtSprite(rect, stubPose, colour);
            else
            {
                // The squash amount is a post-landing wobble timed from _melodyLandedAt plus a
                // slow idle sway. It widens and shortens the sprite about its bottom edge.
                float turn = 0.16f * Wobble(now - _melodyLandedAt, 3f, 7f) + 0.02f * Mathf.Sin(now * 2.6f);
                ArtSquash(rect, stubPose, new Vector2(walker.x, rect.yMax),
                    1f + turn, 1f - turn, 0f, colour);
            }
            // The sparkle burst is keyed to the landing timestamp and limited to the first 0.2 s
            // after it.
            if (!flying && Once("melody.land", _melodyLandedAt) && now - _melodyLandedAt < 0.2f)
                Burst(Bits.Sparkles, new Vector2(walker.x, walker.y), 5, Mathf.Max(8f, dot * 0.4f), Sun, dot / 40f);
            DrawBits();
            // Cloud choices appear only while the path is being walked and a next note exists.
            // They sit in the column after the current note.
            if (!building && here < notes - 1)
            {
                // The keyboard cursor highlight is shown only when touch controls are not live.
                bool decide = listening && !TouchControls.Live;
                float x = sky.x + (here + 1.5f) * column;
                var cloudTile = MiniArt.Get(MelodyArt, "cloud");
                float tileWidth = Mathf.Min(column * 0.95f, 210f);
                // The tile is first fitted inside 95 percent of a column (at most 210 pixels) and
                // 85 percent of a row. Its width is then recomputed from the height so the cloud
                // keeps its aspect ratio.
                float tileHeight = Mathf.Min(row * 0.85f, tileWidth * cloudTile.height / cloudTile.width);
                tileWidth = tileHeight * cloudTile.width / cloudTile.height;
                for (int l = 0; l < lanes; l++)
                {
                    // Lanes are spaced one row apart and centred on the middle. For example, with
                    // 3 lanes the offsets are -1, 0 and +1 rows.
                    float y = middle + (l - (lanes - 1) / 2f) * row;
                    float bob = Mathf.Sin(now * 1.5f + l) * 3f;
                    var tile = new Rect(x - tileWidth / 2f, y - tileHeight / 2f + bob, tileWidth, tileHeight);
                    float fade = listening ? 1f : 0.45f;
                    if (decide && l == game.Cursor) Panel(new Rect(tile.x - 6, tile.y - 6, tile.width + 12, tile.height + 12), Sun, true);
                    ArtSprite(tile, cloudTile, new Color(1, 1, 1, fade));
                    int kind = round.Lanes[l];
                    float gh = Mathf.Min(tileHeight * 0.62f, tileWidth * 0.42f);
                    // Lane kind picks the arrow: 0 straight, ±2 leap, positive up, negative down.
                    // A downward leap reuses the leap art rotated 180 degrees.
                    var g = kind == 0 ? "arrow_straight" : Mathf.Abs(kind) == 2 ? "arrow_leap" : kind > 0 ? "arrow_up" : "arrow_down";
                    var shape = MiniArt.Get(MelodyArt, g);
                    var ghost = new Rect(tile.center.x - gh / 2f, tile.center.y - gh / 2f + tileHeight * 0.06f, gh, gh);
                    if (shape != null)
                    {
                        if (kind == -2) ArtSpriteTurned(ghost, shape, ghost.center, 180f, new Color(1, 1, 1, fade));
                        else ArtSprite(ghost, shape, new Color(1, 1, 1, fade));
                    }
                    // Lane taps report a 1-based option, so lane 0 sends 1.
                    if (listening) Tap(tile, new TapAction { Option = l + 1 });
                }
            }
            if (listening)
                MusicButtons(MelodyArt, new Rect(body.x, sky.yMax + 8, body.width, below),
                    new List<(string, string, int)> { ("button_listen", _text.Get("piano.again"), 200) });
        }

        #endregion

        #region Memory


        #region Memory match

        /// <summary>
        /// Draws the memory duel with panels and text only, used when the duel art is unavailable.
        /// It shows two score boxes and a four-column grid whose cells show text when owned or open
        /// and a blank back otherwise.
        /// </summary>
        private void DrawMemDuelPlain(Rect body, MemDuelGame game)
        {
            // Shared styles are created lazily on first use and then reused.
            _cellText ??= new GUIStyle(_resultTitle) { fontSize = 34 };
            _catchAsk ??= new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            bool deal = game.Current == MemDuelGame.Step.Mine;
            bool ended = game.Current == MemDuelGame.Step.Right || game.Current == MemDuelGame.Step.Wrong;
            float top = body.y + 70f;
            float half = Mathf.Min(320f, (body.width - 70f) / 2f);
            float band = _upright ? 104f : 84f;
            for (int side = 0; side < 2; side++)
            {
                var score = new Rect(body.center.x + (side == 0 ? -half - 10f : 10f), top, half, band);
                bool turn = !ended && (side == 1) == game.FoxTurn;
                // Once the round has ended, a tie counts as the player being ahead, since the fox
                // needs strictly more pairs.
                bool ahead = ended && (side == 0 ? game.Mine >= game.Foxs : game.Foxs > game.Mine);
                Panel(new Rect(score.x - 5, score.y - 5, score.width + 10, score.height + 10), ahead ? Done : turn ? Sun : new Color(1f, 1f, 1f, 0.25f), true);
                Panel(score, side == 0 ? DuelMine : DuelFox);
                string tally = _text.Get(side == 0 ? "darts.you" : "darts.fox") + ":  " + (side == 0 ? game.Mine : game.Foxs);
                var tallyRect = new Rect(score.x + 8, score.y + 4, score.width - 16, score.height * 0.56f);
                UiText.Label(tallyRect, tally, FitStyle(new GUIStyle(_catchAsk) { fontSize = 34, wordWrap = false }, tally, tallyRect));
                if (turn)
                {
                    string whose = _text.Get(side == 0 ? "minigame.your_turn" : "memduel.fox_turn");
                    var whoseRect = new Rect(score.x + 8, score.y + score.height * 0.56f, score.width - 16, score.height * 0.4f);
                    UiText.Label(whoseRect, whose, FitStyle(new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter }, whose, whoseRect));
                }
            }
            top += band + 16f;
            string ask = _text.Get("memduel.ask");
            var askRect = new Rect(body.x + 30, top, body.width - 60, _upright ? 60f : 36f);
            UiText.Label(askRect, ask, FitStyle(new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, wordWrap = true, fontSize = 24 }, ask, askRect));
            top = askRect.yMax + 12f;
            // This is a ceiling division for a grid four cards wide. For example, 10 cards need 3
            // rows.
            int rows = (game.Cards.Count + 4 - 1) / 4;
            var board = new Rect(body.x + 20, top, body.width - 40, Mathf.Max(200f, body.yMax - top - 6f));
            float gap = 12f;
            float cellW = Mathf.Min(_upright ? 400f : 250f, (board.width - gap * 3) / 4f);
            float cellH = Mathf.Min(_upright ? 150f : 120f, (board.height - gap * (rows - 1)) / rows);
            float left = board.center.x - (cellW * 4 + gap * 3) / 2f;
            // The selected-card highlight is shown only for keyboard play during the player's Mine
            // step.
            bool choose = deal && !TouchControls.Live;
            for (int i = 0; i < game.Cards.Count; i++)
            {
                var r = new Rect(left + (i % 4) * (cellW + gap), board.y + (i / 4) * (cellH + gap), cellW, cellH);
                int owner = game.Owner[i];
                // A card is face up once either side owns it (1 is the player, 2 is the fox) or
                // while it is in the game's Open set.
                bool up = owner != 0 || game.Open.Contains(i);
                var frame = choose && i == game.Selected ? Sun : owner == 2 ? DuelFox : owner == 1 ? DuelMine : new Color(1f, 1f, 1f, 0.35f);
                Panel(new Rect(r.x - 5, r.y - 5, r.width + 10, r.height + 10), frame, true);
                if (!up)
                {
                    Panel(r, new Color(0.24f, 0.36f, 0.62f));
                    Panel(new Rect(r.x + 8, r.y + 8, r.width - 16, r.height - 16), new Color(0.3f, 0.44f, 0.72f));
                    // Only face-down cards are tappable, only during Mine, and each reports its
                    // 1-based index.
                    if (deal) Tap(r, new TapAction { Option = i + 1 });
                }
                else
                {
                    Panel(r, owner == 2 ? new Color(1f, 0.87f, 0.76f) : owner == 1 ? new Color(0.8f, 0.88f, 1f) : new Color(0.97f, 0.95f, 0.86f));
                    var rect = new Rect(r.x + 6, r.y + 4, r.width - 12, r.height - 8);
                    var face = new GUIStyle(_cellText) { alignment = TextAnchor.MiddleCenter, wordWrap = false, fontSize = Mathf.Clamp(Mathf.RoundToInt(r.height * 0.42f), 20, 54) };
                    string text = game.Cards[i];
                    while (face.fontSize > 16 && face.CalcSize(new GUIContent(text)).x > rect.width) face.fontSize -= 2;
                    face.normal.textColor = CellInk;
                    UiText.Label(rect, text, face);
                }
            }
        }

        /// <summary>
        /// Draws the illustrated memory duel. The previous frame's face-up and owner values for
        /// each card are compared against the game to time card flips, match effects and sounds. It
        /// then lays out score badges, the prompt pill and a grid of nine-sliced card art.
        /// </summary>
        private void DrawMemDuel(Rect body, MemDuelGame game, ActivityController activity)
        {
            bool dressed = MiniBackdrop(body, DuelArt, "background") && MiniArt.Get(DuelArt, "card_back") != null;
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            if (game.Current == MemDuelGame.Step.Waiting || game.Current == MemDuelGame.Step.Done) return;
            // Status and progress are drawn before this fallback, so the plain layout does not
            // draw them again.
            if (!dressed) { DrawMemDuelPlain(body, game); return; }
            _cellText ??= new GUIStyle(_resultTitle) { fontSize = 34 };
            float now = Time.unscaledTime;
            // Tracks when the current step began, so the win confetti fires once per Right step.
            // Starting the Mine step clears any leftover particles.
            if (game.Current != _duelStep) { _duelStep = game.Current; _duelStepAt = now; if (game.Current == MemDuelGame.Step.Mine) ClearBits(); }
            bool deal = game.Current == MemDuelGame.Step.Mine;
            bool ended = game.Current == MemDuelGame.Step.Right || game.Current == MemDuelGame.Step.Wrong;
            int count = game.Cards.Count;
            // The per-card animation arrays are rebuilt whenever the card count changes, which
            // includes the first duel drawn.
            if (_duelUp.Length != count)
            {
                _duelUp = new bool[count]; _duelOwner = new int[count]; _duelChanged = new float[count];
                // A card that was dealt already face up does not flip on the
                // first frame it is drawn.
                for (int i = 0; i < count; i++) _duelChanged[i] = -10f;
            }
            for (int i = 0; i < count; i++)
            {
                bool up = game.Owner[i] != 0 || game.Open.Contains(i);
                // Turning face up plays the swish at a higher pitch than turning face down. The
                // change time starts that card's flip animation.
                if (up != _duelUp[i]) { _duelUp[i] = up; _duelChanged[i] = now; ArtSound.Play("fx.swish", 0.45f, up ? 1.35f : 1.15f, 0.06f); }
                if (game.Owner[i] != _duelOwner[i])
                {
                    if (game.Owner[i] == 1) _duelKidPairAt = now; if (game.Owner[i] == 2) _duelFoxPairAt = now;
                    if (game.Owner[i] == 1) ArtSound.Play("fx.collect", 0.8f, 1f, 0.2f);
                    if (game.Owner[i] == 2) ArtSound.Play("fx.ding", 0.7f, 0.8f, 0.2f);
                    // When a card goes back to having no owner, its change time is pushed into the
                    // past so it snaps over without a flip or match effects. This overrides the
                    // flip time set just above in the same frame.
                    if (game.Owner[i] == 0) _duelChanged[i] = -10f;
                    _duelOwner[i] = game.Owner[i];
                }
            }
            float top = body.y + 70f;
            float band = _upright ? 110f : 92f;
            // The two score badges sit symmetrically at up to 300 pixels, or 24 percent of the
            // body width, either side of centre.
            DrawDuelScore(new Vector2(body.center.x - Mathf.Min(300f, body.width * 0.24f), top + band / 2f), band, false, game, ended, now);
            DrawDuelScore(new Vector2(body.center.x + Mathf.Min(300f, body.width * 0.24f), top + band / 2f), band, true, game, ended, now);
            top += band + 48f;
            string ask = _text.Get("memduel.ask");
            var askStyle = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, wordWrap = _upright, fontSize = 24 }; askStyle.normal.textColor = Color.white;
            // In landscape the pill is sized to the prompt's measured width plus padding. In
            // portrait it spans the body and wraps.
            float pillW = _upright ? body.width - 60f : Mathf.Min(body.width - 60f, askStyle.CalcSize(new GUIContent(ask)).x + 48f);
            var pill = new Rect(body.center.x - pillW / 2f, top, pillW, _upright ? 60f : 36f);
            Panel(pill, new Color(0.12f, 0.08f, 0.16f, 0.65f));
            UiText.Label(pill, ask, FitStyle(askStyle, ask, pill));
            top = pill.yMax + 12f;
            int rows = (count + 4 - 1) / 4;
            var board = new Rect(body.x + 20, top, body.width - 40, Mathf.Max(200f, body.yMax - top - 6f));
            float gap = 14f;
            float cellH = Mathf.Min(_upright ? 170f : 140f, (board.height - gap * (rows - 1)) / rows);
            // Card width is limited to 1.7 times the card height, so wide boards keep the cards'
            // proportions.
            float cellW = Mathf.Min(Mathf.Min(_upright ? 400f : 260f, cellH * 1.7f), (board.width - gap * 3) / 4f);
            float left = board.center.x - (cellW * 4 + gap * 3) / 2f;
            bool choose = deal && !TouchControls.Live;
            // The front texture holds the card_back art and is drawn while a card reads face down;
            // back holds the card_front art.
            Texture2D front = MiniArt.Get(DuelArt, "card_back"), back = MiniArt.Get(DuelArt, "card_front");
            float inset = Mathf.Clamp(cellH * 0.1f, 6f, 14f);
            for (int i = 0; i < count; i++)
            {
                var r = new Rect(left + (i % 4) * (cellW + gap), board.y + (i / 4) * (cellH + gap), cellW, cellH);
                int owner = game.Owner[i];
                bool shown = _duelUp[i];
                // Phase runs from 0 to 1 over DuelFlip seconds after the card's last change.
                // Because the change time starts at -10, cards that have not recently changed sit
                // at phase 1.
                float phase = Mathf.Clamp01((now - _duelChanged[i]) / DuelFlip);
                bool reads = phase < 0.5f ? !shown : shown;     // swap under the edge
                // The visible width narrows to zero at mid-flip and widens again, and the face
                // switches at that point. For example, at phase 0.25 the card is half width and
                // still shows its old face.
                float facing = phase < 1f ? Mathf.Abs(1f - 2f * phase) : 1f;    // 1 full width, 0 on edge
                // The card rises on a sine arc during the flip, peaking at 10 percent of its
                // height halfway through.
                float lift = phase < 1f ? Mathf.Sin(phase * Mathf.PI) * r.height * 0.1f : 0f;
                // Owned cards get a brief scale wobble starting 0.1 s after they changed.
                float push = owner != 0 ? 0.12f * Wobble(now - _duelChanged[i] - 0.1f, 3f, 6f) : 0f;
                float height = r.height * (1f + push + lift / r.height * 0.4f);
                var card = new Rect(r.center.x - r.width * facing * (1f + push) / 2f, r.center.y - height / 2f - lift, r.width * facing * (1f + push), height);
                // The sparkle burst is keyed per card to its change time, so each new pair gets
                // its own burst.
                if (owner != 0 && Once("duel.pair." + i, _duelChanged[i]))
                    Burst(Bits.Sparkles, r.center, 6, Mathf.Max(10f, r.height * 0.16f), owner == 1 ? Sun : new Color(1f, 0.6f, 0.25f), r.height / 120);
                // A soft shadow strip sits under the card's slot and does not move with the flip.
                Dot(new Rect(r.x + 4, r.yMax - r.height * 0.06f, r.width - 8, r.height * 0.14f), new Color(0f, 0.1f, 0f, 0.3f));
                if (choose && i == game.Selected) Panel(new Rect(r.x - 8, r.y - 8, r.width + 16, r.height + 16), new Color(Sun.r, Sun.g, Sun.b, 0.75f + 0.25f * Mathf.Sin(now * 6)));
                if (!reads)
                {
                    ArtNineSlice(card, front, 0.12f, inset, Color.white);
                    ArtCropped(new Rect(card.x + inset, card.y + inset, card.width - inset * 2, card.height - inset * 2), front, new Rect(0.1f, 0.1f, 0.8f, 0.8f), Color.white);
                    // The tap is attached to the fixed slot rect, not the animated card, and only
                    // while the card is logically face down.
                    if (!shown && deal) Tap(r, new TapAction { Option = i + 1 });
                }
                else
                {
                    var takenBack = owner == 2 ? MiniArt.Get(DuelArt, "card_taken_fox") : owner == 1 ? MiniArt.Get(DuelArt, "card_taken_kid") : back;
                    // Owned cards use the side's taken art, grown by 6 percent of the card width
                    // on each side as a glow. Without that art they use the plain face.
                    if (owner != 0 && takenBack != null)
                    {
                        float grow = card.width * 0.06f;
                        var glow = new Rect(card.x - grow, card.y - grow, card.width + 2 * grow, card.height + 2 * grow);
                        ArtNineSlice(glow, takenBack, 0.2f, inset + grow * 1.6f, Color.white);
                    }
                    else ArtNineSlice(card, back, 0.12f, inset, Color.white);
                    // Text is drawn only when the card is at least 60 percent of full width, so it
                    // does not squash near the edge of a flip.
                    if (facing >= 0.6f)
                    {
                        var rect = new Rect(card.x + inset + 2, card.y + inset, card.width - 2 * inset - 4, card.height - 2 * inset);
                        var face = new GUIStyle(_cellText) { alignment = TextAnchor.MiddleCenter, wordWrap = false, fontSize = Mathf.Clamp(Mathf.RoundToInt(r.height * 0.4f), 20, 56) };
                        string cardText = game.Cards[i];
                        while (face.fontSize > 14 && face.CalcSize(new GUIContent(cardText)).x > rect.width) face.fontSize -= 2;
                        face.normal.textColor = CellInk;
                        UiText.Label(rect, cardText, face);
                    }
                }
            }
            var burst = MiniArt.Get(DuelArt, "match_burst");
            for (int i = 0; i < count; i++)
            {
                if (game.Owner[i] == 0) continue;
                float age = now - _duelChanged[i];
                if (age < 0 || age > 0.6f) continue;
                var card = new Rect(left + (i % 4) * (cellW + gap), board.y + (i / 4) * (cellH + gap), cellW, cellH);
                // For 0.6 s after a card becomes owned, the match burst grows from 0.8 to 1.9
                // times the cell height while fading out.
                float size = cellH * (0.8f + 1.1f * age / 0.6f);
                ArtSprite(new Rect(card.center.x - size / 2, card.center.y - size / 2, size, size), burst, new Color(1, 1, 1, 1 - age / 0.6f));
            }
            // The confetti is keyed to the time the Right step began, so it fires once per win.
            if (game.Current == MemDuelGame.Step.Right && Once("duel.won", _duelStepAt))
            {
                Burst(Bits.Confetti, new Vector2(body.center.x - body.width * 0.25f, body.y + body.height * 0.35f), 30, 16f, Sun, 1.6f);
                Burst(Bits.Confetti, new Vector2(body.center.x + body.width * 0.25f, body.y + body.height * 0.35f), 30, 16f, Done, 1.6f);
            }
            DrawBits();
        }

        #endregion

        #endregion
    }
}
