/*
 * Draws the art-backed screens for two mini-games in the HUD: a three-lane raft river and a rhythm
 * sheet with a drum. Each draw method first checks that its key textures exist and that the
 * backdrop drew. If not, it hands off to a plain version. Both remember the last seen step or
 * phase and when it changed in HUD fields. Sounds, shakes and particle bursts are timed from that
 * change, and `Once` keys keep each burst from repeating across frames. Taps are registered as
 * `TapAction` zones. Particles started with `Burst` are rendered by `DrawBits` at the end of each
 * method.
 */
using DralaRia.Content;
using DralaRia.Feedback;
using DralaRia.Game;
using DralaRia.Game.Controls;
using DralaRia.Learning;
using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.Games;
using DralaRia.MiniGames.Paddles;
using DralaRia.MiniGames.Raft;
using DralaRia.Missions;
using DralaRia.Progression;
using DralaRia.Stats;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        private void DrawRaft(Rect body, RaftGame game, ActivityController activity)
        {
            // The raft and log textures are later used without null checks (their width and
            // height), so this fallback is what guarantees they exist.
            if (MiniArt.Get(RaftArt, "raft") == null || MiniArt.Get(RaftArt, "log") == null
                || !MiniBackdrop(body, RaftArt, "background"))
            {
                DrawRaftPlain(body, game, activity);
                return;
            }

            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);

            CatchRound round = game.Round;
            // Only the status bar and progress are drawn when there is no round, or while the game
            // is waiting or done.
            if (round == null || game.Current == RaftGame.Step.Waiting || game.Current == RaftGame.Step.Done) return;

            if (_catchAsk == null)
                _catchAsk = new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            float now = Time.unscaledTime;
            // This runs once per step change. It plays the step's sounds a single time and resets
            // `_raftStepAt`, so `age` restarts at zero. Entering Sailing clears leftover
            // particles.
            if (game.Current != _raftStep)
            {
                _raftStep = game.Current;
                _raftStepAt = now;
                if (game.Current == RaftGame.Step.Right) { ArtSound.Play("fx.thunk", 0.8f, 0.9f, 0.06f); ArtSound.Play("fx.collect", 0.8f, 1f, 0.06f); }
                if (game.Current == RaftGame.Step.Wrong) ArtSound.Play(game.Sunk ? "fx.splash" : "fx.thunk", 0.9f, 0.75f, 0.06f);
                if (game.Current == RaftGame.Step.Sailing) ClearBits();
            }
            // Sounds play only when the bump count grows. If the count drops, for example when a
            // new round resets it, the field is just resynced silently.
            if (game.Bumps != _raftBumpsSeen)
            {
                if (game.Bumps > _raftBumpsSeen)
                {
                    ArtSound.Play("fx.thunk", 0.8f, 1.1f, 0.06f);
                    ArtSound.Play("fx.splash", 0.6f, 1.2f, 0.06f);
                }
                _raftBumpsSeen = game.Bumps;
            }
            float age = now - _raftStepAt;
            bool deciding = game.Current == RaftGame.Step.Sailing;
            bool right = game.Current == RaftGame.Step.Right;
            bool sunk = game.Current == RaftGame.Step.Wrong;

            float y = body.y + 74f;
            string ask = Resolve(round.PromptKey, round.PromptArgs);
            float askWidth = Mathf.Min(1200f, body.width - 60f);
            Rect askBand = new Rect(body.center.x - askWidth / 2f, y, askWidth, _upright ? 120f : 84f);
            GUIStyle paper = new GUIStyle(_catchAsk) { fontSize = 28 };
            // The band grows to fit the wrapped prompt, measured with a 28-point copy plus 20 px
            // padding, but is capped at 220 (upright) or 130. Example: base 84 and a measured
            // 150+20=170 gives min(170,130)=130, then max(84,130)=130.
            askBand.height = Mathf.Max(askBand.height, Mathf.Min(paper.CalcHeight(new GUIContent(ask ?? string.Empty), askBand.width - 32f) + 20f, _upright ? 220f : 130f));
            WoodSign(askBand, ask, 32);
            y = askBand.yMax + 10f;

            // While sailing and standing still, the "go" hint is shown, in its touch variant if
            // touch controls are live. While sailing after a bump, the bump count out of 3 is
            // shown. Otherwise the turn hint is shown.
            string hint = deciding && !game.Moving
                ? _text.Get(Game.Controls.TouchControls.Live ? "raft.go.touch" : "raft.go")
                : game.Bumps > 0 && deciding ? _text.Format("raft.bumps", game.Bumps.ToString(), 3.ToString()) : _text.Get("raft.turn");
            OutlinedLabel(new Rect(body.x + 30f, y, body.width - 60f, PictureNameHeight), hint, 24,
                game.Bumps > 0 && deciding ? new Color(1f, 0.8f, 0.75f) : Color.white);
            y += 40f;

            Rect river = new Rect(body.x + 20f, y, body.width - 40f, Mathf.Max(260f, body.yMax - y - 6f));
            // The bank is green while deciding and `Done` when right. Otherwise it uses the
            // `Wrong` colour with alpha pulsing between 0.4 and 1.0.
            Color bank = deciding ? new Color(0.3f, 0.5f, 0.2f, 0.9f) : right ? Done : new Color(Wrong.r, Wrong.g, Wrong.b, 0.7f + 0.3f * Mathf.Sin(age * 10f));
            Panel(river, bank, true);
            Rect clip = new Rect(river.x + 5f, river.y + 5f, river.width - 10f, river.height - 10f);
            float lane = clip.width / 3f;

            // Lane tap zones are registered before `BeginGroup`, so they use body coordinates. The
            // option number is 1-based.
            if (deciding)
                for (int i = 0; i < 3; i++)
                    Tap(new Rect(clip.x + i * lane, clip.y, lane, clip.height), new TapAction { Option = i + 1 });

            // All rects until `EndGroup` are relative to `clip`, and drawing is clipped to it.
            GUI.BeginGroup(clip);

            float jettyAt = Mathf.Clamp(clip.height * MoleDizzy, 60f, 120f);
            float raftY = clip.height * 0.86f;
            // `rowH` is the number of pixels per unit of distance, so that `RaftView` units span
            // from the jetty line down to the raft line.
            float rowH = (raftY - jettyAt) / RaftView;
            // Maps a track distance to a y position. A distance equal to `Progress` sits at
            // `raftY`, and larger distances sit higher. Example: raftY 430, rowH 50, distance 2
            // ahead gives 330.
            float Down(double distance) { return raftY - (float)(distance - game.Progress) * rowH; }

            Texture2D water = MiniArt.Get(RaftArt, "background");
            // `shift` wraps the scroll into [0, clip.height). The two stacked copies below keep
            // the water seamless. Only the middle 72% of the texture width is used.
            float shift = Mathf.Repeat((float)game.Progress * rowH, clip.height);
            ArtCropped(new Rect(0f, shift - clip.height, clip.width, clip.height + 1f), water, new Rect(0.14f, 0f, 0.72f, 1f), Color.white);
            ArtCropped(new Rect(0f, shift, clip.width, clip.height), water, new Rect(0.14f, 0f, 0.72f, 1f), Color.white);
            // Lane divider dashes repeat every 40 px and are offset by `shift` mod 40, so they
            // scroll with the water.
            for (int i = 1; i < 3; i++)
                for (float dy = Mathf.Repeat(shift, 40f) - 40f + jettyAt; dy < clip.height; dy += 40f)
                    Bar(new Rect(i * lane - 2f, dy, 4f, 22f), new Color(1f, 1f, 1f, 0.3f));

            Texture2D drift = MiniArt.Get(RaftArt, "log");
            foreach (RaftLog log in game.Logs)
            {
                float cy = Down(log.Distance);
                // Logs are skipped if they are already hit, at or past the finish, inside the
                // jetty band near the top, or more than 40 px below the clip.
                if (log.Hit || log.Distance >= game.Length || cy < jettyAt * 1.45f + 8f || cy > clip.height + 40f) continue;
                float width = lane * 0.62f;
                // A log starts at 62% of the lane width. Its height is limited to `rowH *
                // RightPopTime`, and the width is then recomputed to keep the texture's aspect
                // ratio.
                float headline = Mathf.Min(width * drift.height / drift.width, rowH * RightPopTime);
                width = headline * drift.width / drift.height;
                float wobble = Mathf.Sin(now * 3f + (float)log.Distance) * 2f;
                ArtSprite(new Rect(log.Lane * lane + (lane - width) / 2f, cy - headline / 2f + wobble, width, headline), drift, Color.white);
            }
            float finishY = Down(game.Length);
            // The finish line is drawn only once it has scrolled below the jetty line.
            if (finishY > jettyAt) Bar(new Rect(0f, finishY - 3f, clip.width, 6f), new Color(1f, 1f, 1f, 0.5f));

            Texture2D pier = MiniArt.Get(RaftArt, "jetty");
            GUIStyle option = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 28, fontStyle = FontStyle.Bold, wordWrap = true };
            option.normal.textColor = SignInk;
            for (int i = 0; i < 3; i++)
            {
                if (pier != null)
                {
                    // Here `headline` ends up as the drawn width and `width` as the drawn height.
                    // The jetty is sized from `jettyAt` and capped at 70% of the lane.
                    float width = jettyAt * 1.05f;
                    float headline = Mathf.Min(lane * 0.7f, width * pier.width / pier.height);
                    width = headline * pier.height / pier.width;
                    ArtSprite(new Rect(i * lane + (lane - headline) / 2f, jettyAt * 0.35f, headline, width), pier, Color.white);
                }
                Rect tile = new Rect(i * lane + 8f, 4f, lane - 16f, jettyAt * 0.62f);
                bool yes = sunk && i == game.GoodLane;
                // On a correct answer, the good lane's card turns `Done`. On a sinking, the chosen
                // lane turns `Wrong` and the correct one `Sun`. All other cards stay brown.
                Color card = right && i == game.GoodLane ? Done : sunk && i == game.Mistake ? Wrong : yes ? Sun : new Color(0.42f, 0.26f, 0.12f);
                Panel(new Rect(tile.x - 4f, tile.y - 4f, tile.width + 8f, tile.height + 8f), card, true);
                Panel(tile, SignPaper, false);
                string label = game.Labels[i] ?? string.Empty;
                Rect caption = new Rect(tile.x + 8f, tile.y + 3f, tile.width - 16f, tile.height - 6f);
                UiText.Label(caption, label, FitStyle(option, label, caption));
            }

            Texture2D cracked = MiniArt.Get(RaftArt, "splash");
            Texture2D raftArt = MiniArt.Get(RaftArt, "raft");
            // The raft is half a lane wide, capped at 140 px. Its height follows the texture's
            // aspect ratio.
            float boat = Mathf.Min(lane * 0.5f, 140f);
            float boatH = boat * raftArt.height / raftArt.width;
            float target = game.Lane * lane + lane / 2f;
            // NaN marks `_raftX` as unset. Outside Sailing it snaps to the lane centre. While
            // sailing it eases toward the centre only on Repaint events, so layout passes don't
            // advance it twice.
            if (float.IsNaN(_raftX) || !deciding) _raftX = target;
            if (Mathf.Abs(_raftX - target) > lane * 0.6f && Event.current.type == EventType.Repaint)
                ArtSound.Play("fx.swish", 0.3f, LinkBurstLife, 0.25f);
            // The raft tilts in proportion to the remaining lane offset, clamped to ±14.
            float lean = Mathf.Clamp((target - _raftX) / lane, -1f, 1f) * 14f;
            if (Event.current.type == EventType.Repaint) _raftX = Mathf.Lerp(_raftX, target, Mathf.Clamp01(Time.unscaledDeltaTime * 10f));
            // From here `target` holds the drawn x rather than the lane centre.
            target = _raftX;
            // On Right or Wrong the raft is drawn up at the jetty instead of on its sailing line.
            float waterline = right || sunk ? jettyAt * 1.1f + boatH * 0.5f : raftY;

            // The raft is hidden only on a Wrong step where the game reports it sank.
            if (!sunk || !game.Sunk)
            {
                // For 0.6 s after a bump while sailing, the raft jitters sideways and is tinted
                // red.
                bool hit = game.SinceBump < 0.6 && deciding;
                float knockX = hit ? Mathf.Sin(now * 40f) * 5f : 0f;
                float heave = Mathf.Sin(now * 2.5f) * 1.5f;
                ArtSpriteTurned(new Rect(target - boat / 2f + knockX, waterline - boatH * 0.6f, boat, boatH), raftArt,
                    new Vector2(target, waterline), heave + lean, hit ? new Color(1f, 0.6f, 0.6f) : Color.white);
                // Wake drops spawn at most once per 0.2 s, because the `Once` key is floor(now×5).
                if (deciding && game.Moving && Once("raft.wake", Mathf.Floor(now * 5f)))
                    Burst(Bits.Drops, new Vector2(target + Random.Range(-boat * 0.3f, boat * 0.3f), waterline + boatH * 0.3f), 2, Mathf.Max(5f, boat * 0.06f), new Color(0.75f, 0.92f, 1f), 0.4f);
            }

            // While sailing, the splash is timed from the last bump, and it shows only after at
            // least one bump. On result steps it is timed from the step change. Either way it
            // lasts 0.6 s.
            float hitAge = deciding ? (float)game.SinceBump : age;
            if (hitAge < 0.6f && (!deciding || game.Bumps > 0))
            {
                // If splash animation frames are playing at 12 fps, they are used. Otherwise the
                // static splash grows with `Ease` and fades with alpha 1−t².
                Texture2D jet = ArtFramePlaying(RaftArt, "splash", hitAge, 12f) ? ArtFrame(RaftArt, "splash", hitAge, 12f, false) : null;
                if (jet != null)
                {
                    float headline = boat * 1.5f, jetH = headline * jet.height / jet.width;
                    ArtSprite(new Rect(target - headline / 2f, waterline - jetH, headline, jetH), jet, Color.white);
                }
                else if (cracked != null)
                {
                    float t = hitAge / 0.6f;
                    float puff = boat * (RightPopTime + 0.6f * Ease(t));
                    ArtSprite(new Rect(target - puff / 2f, waterline - puff * RightPopTime, puff, puff * cracked.height / cracked.width), cracked, new Color(1f, 1f, 1f, 1f - t * t));
                }
                if (hitAge < 0.1f)
                    if (Once("raft.splash", deciding ? Mathf.Round((now - hitAge) * 10f) : _raftStepAt))
                        Burst(Bits.Drops, new Vector2(target, waterline - boatH * BubbleRise), 12, Mathf.Max(6f, boat * 0.08f), new Color(0.7f, RightPopTime, 1f), boat / 100f);
            }

            if (right) StarBurst(new Vector2(target, waterline - boatH * 0.3f), boat, age, 1f, Sun);
            // The confetti `Once` key is the step timestamp, so it bursts once per Right step
            // while the star effect animates by age.
            if (right && Once("raft.right", _raftStepAt)) Burst(Bits.Confetti, new Vector2(target, waterline - boatH), 30, 14f, Sun, 1.5f);

            // Particles are drawn inside the group, so they share the river's coordinates.
            DrawBits();
            GUI.EndGroup();
        }

        /// <summary>
        /// Lays out a grid of beat slots with a travelling beat coin above it. Below, a bottom
        /// strip holds a metronome, a tappable drum with a count-in bubble, and a cat that reacts
        /// to hits and phases.
        /// </summary>
        private void DrawRhythm(Rect body, RhythmGame game, ActivityController activity)
        {
            // The drum texture is dereferenced later through `drumArt`, which this check keeps
            // non-null.
            if (MiniArt.Get(RhythmArt, "slot_note") == null || MiniArt.Get(RhythmArt, "drum") == null
                || !MiniBackdrop(body, RhythmArt, "background"))
            {
                DrawRhythmPlain(body, game, activity);
                return;
            }
            float now = Time.unscaledTime;
            if (game.Current != _rhyPhase) { _rhyPhase = game.Current; _rhyPhaseAt = now; }
            DrawStatusArt(body, activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);

            int total = game.Slots;
            // With zero slots, only the status and progress are drawn.
            if (total == 0) return;
            float top = StatusBelowSign(body, body.y + 84f) + 6f;

            bool playing = game.Current == RhythmGame.Phase.Playing;
            bool judged = game.Current == RhythmGame.Phase.Judged || game.Current == RhythmGame.Phase.Showing || game.Current == RhythmGame.Phase.Cheering;
            int at = game.CurrentSlot;
            // When the playhead enters a slot marked in `Hits` while playing, the drum flashes.
            // `_rhyHits` counts these flashes and is used for the cat's paw parity and for `Once`
            // keys.
            if (at != _rhyLastSlot)
            {
                if (playing && at >= 0 && at < total && game.Hits[at]) { _rhyHitAt = now; _rhyHits++; }
                _rhyLastSlot = at;
            }
            if (game.TapSerial != _rhyTapSerial)
            {
                // Any change in the tap serial also flashes the drum. While the stored serial is
                // negative, a change only syncs it.
                if (_rhyTapSerial >= 0) { _rhyHitAt = now; _rhyHits++; }
                _rhyTapSerial = game.TapSerial;
            }
            float ageH = now - _rhyHitAt;

            int rows = Mathf.Max(1, game.Bars);
            int cols = game.BarSlots;
            int span = game.BeatSlots;
            float sheet = Mathf.Max(BottomLeftBlock, (body.yMax - top) * 0.42f);
            float score = body.yMax - top - sheet - 10f;
            // The slot size is the smallest of three limits: a fixed cap, the share of width for
            // `cols` columns minus the gap, and the height per row minus room for labels. The gap
            // shrinks to 4 px beyond 8 columns.
            float slot = Mathf.Min(_upright ? 110f : 104f, body.width * RightPopTime / cols - (cols > 8 ? 4f : 8f), score / rows - PictureNameHeight);
            float gap = cols > 8 ? 4f : 8f;
            float width = cols * (slot + gap) - gap;
            float left = body.center.x - width / 2f;
            // The grid is lowered by 40% of any spare vertical space in the score area.
            float grid = top + Mathf.Max(0f, (score - rows * (slot + PictureNameHeight)) * 0.4f);

            Texture2D empty = MiniArt.Get(RhythmArt, "slot_empty");
            Texture2D note = MiniArt.Get(RhythmArt, "slot_note");
            Texture2D hit = MiniArt.Get(RhythmArt, "slot_hit");
            Texture2D rest = MiniArt.Get(RhythmArt, "slot_rest");
            // Results are matched to notes in order. `shown` advances on every hit slot, so the
            // n-th note reads the n-th entry of `HitResults`.
            int shown = 0;
            for (int i = 0; i < total; i++)
            {
                int row = i / cols, col = i % cols;
                // The first slot of each beat is strong and gets a beat number. Example: span 4
                // over 8 columns makes columns 0 and 4 strong, labelled 1 and 2.
                bool strong = col % span == 0;
                Rect area = new Rect(left + col * (slot + gap), grid + row * (slot + PictureNameHeight), slot, slot);
                bool now_ = i == at && (playing || game.Current == RhythmGame.Phase.Judged);
                Texture2D tile = game.Hits[i] ? note : (strong ? rest ?? empty : empty);
                Color shade = Color.white;
                if (game.Hits[i])
                {
                    if (judged && shown < game.HitResults.Count)
                    {
                        RhythmGame.HitResult result = game.HitResults[shown];
                        // Perfect notes switch to the hit tile, falling back to the note tile.
                        // Late notes are tinted red. Other results keep the plain note tile.
                        if (result == RhythmGame.HitResult.Perfect) tile = hit ?? note;
                        else if (result == RhythmGame.HitResult.Late) shade = new Color(1f, 0.55f, 0.55f);
                    }
                    shown++;
                }
                // Notes draw at full size, strong rests at 86% and other slots at 62%. The slot
                // under the playhead is 16% larger.
                float scale = game.Hits[i] ? 1f : strong ? 0.86f : 0.62f;
                if (now_) scale *= 1.16f;
                float cell = slot * scale;
                ArtSprite(new Rect(area.center.x - cell / 2f, area.center.y - cell / 2f, cell, cell), tile, shade);
                if (strong) OutlinedLabel(new Rect(area.x - 6f, area.yMax + 2f, area.width + 12f, 30f), (col / span + 1).ToString(), 24, Color.white);
            }

            // The big beat coin goes back over the whole stack.
            float slotPosition = (float)game.SlotPosition;
            Texture2D coin = MiniArt.Get(RhythmArt, "beat_coin");
            if (playing || game.Current == RhythmGame.Phase.Judged)
            {
                if (slotPosition >= 0 && slotPosition < total && coin != null)
                {
                    // The fractional slot position gives a row and an in-row column. The coin hops
                    // by |sin(frac·π)|, peaking mid-slot. Example: 8 columns and position 10.5
                    // give row 1, column 2.5, at the top of the hop.
                    int row = Mathf.FloorToInt(slotPosition / cols);
                    float sat = slotPosition - row * cols;
                    float size = Mathf.Max(18f, slot * 0.38f);
                    float cx = left + sat * (slot + gap) + slot * 0.5f;
                    float cy = grid + row * (slot + PictureNameHeight) - size * CardPopSeconds - Mathf.Abs(Mathf.Sin(slotPosition % 1f * Mathf.PI)) * size * 0.3f;
                    ArtSprite(new Rect(cx - size / 2f, cy - size / 2f, size, size), coin, Color.white);
                }
            }

            Rect drumPark = new Rect(body.x + 16f, body.yMax - sheet - 6f, body.width - 32f, sheet);
            float art = Mathf.Min(sheet * 0.8f, drumPark.width * 0.3f);
            bool hitDrum = ageH < MergeSlideTime;
            // The drum shows its hit texture within `MergeSlideTime` of the last flash and falls
            // back to the plain drum texture.
            Texture2D drumArt = MiniArt.Get(RhythmArt, hitDrum ? "drum_hit" : "drum") ?? MiniArt.Get(RhythmArt, "drum");
            float drum = art * drumArt.width / drumArt.height;
            // The drum squashes and stretches by a decaying wobble, anchored at its bottom centre.
            float shoot = 0.08f * Wobble(ageH, 2.5f, 9f);
            Rect padSlot = new Rect(drumPark.center.x - drum / 2f, drumPark.yMax - art, drum, art);
            Dot(new Rect(padSlot.x + drum * 0.08f, padSlot.yMax - art * 0.08f, drum * 0.84f, art * 0.14f), new Color(0f, 0f, 0f, 0.22f));
            ArtSquash(padSlot, drumArt, new Vector2(padSlot.center.x, padSlot.yMax), 1f + shoot, 1f - shoot, 0f, Color.white);
            // The `Once` key includes the hit counter, so each flash sparkles once.
            if (hitDrum && Once("rhy.hit." + _rhyHits, _rhyHitAt))
                Burst(Bits.Sparkles, new Vector2(padSlot.center.x, padSlot.y + art * 0.2f), 6, Mathf.Max(8f, art * 0.05f), Sun, Mathf.Max(1f, art / 160f));
            Tap(padSlot, new TapAction { Use = true });

            int beatNow = game.CountInBeat;
            if (beatNow > 0)
            {
                // The count-in bubble pops in with `EaseOutBack` over the first 0.15 s of its
                // beat. Example: 0.5 s beats, beat 2, phase time 0.55 gives (0.55−0.5)/0.15 ≈
                // 0.33.
                float kind = EaseOutBack(Mathf.Clamp01((float)(game.PhaseTime - (beatNow - 1) * game.BeatSeconds) / 0.15f));
                float shown_ = art * 0.6f * kind;
                Vector2 center = new Vector2(padSlot.center.x, padSlot.y - art * 0.25f);
                Dot(new Rect(center.x - shown_ / 2f - 4f, center.y - shown_ / 2f - 4f, shown_ + 8f, shown_ + 8f), new Color(0.25f, 0.12f, 0.3f, 0.85f));
                Dot(new Rect(center.x - shown_ / 2f, center.y - shown_ / 2f, shown_, shown_), beatNow == 1 ? Sun : new Color(1f, 0.95f, 0.85f));
                if (shown_ > 10f) OutlinedLabel(new Rect(center.x - shown_ / 2f, center.y - shown_ / 2f, shown_, shown_), beatNow.ToString(), Mathf.Clamp(Mathf.RoundToInt(shown_ * 0.6f), 18, 72), Color.white);
            }

            double beats = game.BeatSeconds > 0 ? game.PhaseTime / game.BeatSeconds : 0;
            bool beating = beatNow > 0 || playing || game.Current == RhythmGame.Phase.Judged;
            // The metronome swings by whole beats mod 4: 0 is left, 2 is right, and the others are
            // mid. It shows the cheer pose while Cheering and rests mid when nothing is beating.
            string metronome = game.Current == RhythmGame.Phase.Cheering ? "metronome_cheer"
                : !beating ? "metronome_mid"
                : (Mathf.FloorToInt((float)beats) % 4) switch { 0 => "metronome_left", 2 => "metronome_right", _ => "metronome_mid" };
            Texture2D keeper = MiniArt.Get(RhythmArt, metronome) ?? MiniArt.Get(RhythmArt, "metronome_mid");
            if (keeper != null)
            {
                float standH = Mathf.Min(sheet * 0.7f, drumPark.width * 0.22f);
                float standW = standH * keeper.width / keeper.height;
                float bounce = game.Current == RhythmGame.Phase.Cheering ? -Mathf.Abs(Mathf.Sin((now - _rhyPhaseAt) * 9f)) * standH * 0.1f : 0f;
                ArtSprite(new Rect(drumPark.x + drumPark.width * 0.16f - standW / 2f, drumPark.yMax - standH + bounce, standW, standH), keeper, Color.white);
            }

            // For 0.16 s after a flash, the cat alternates paws by the parity of the hit count. It
            // is happy while Cheering and idle otherwise.
            string catCheck = game.Current == RhythmGame.Phase.Cheering ? "cat_happy"
                : ageH < 0.16f ? (_rhyHits % 2 == 0 ? "cat_hit_left" : "cat_hit_right")
                : "cat_idle";
            Texture2D cat = MiniArt.Get(RhythmArt, catCheck) ?? MiniArt.Get(RhythmArt, "cat_idle");
            if (cat != null)
            {
                float petScale = Mathf.Min(sheet * 0.85f, drumPark.width * 0.26f);
                float humanWidth = petScale * cat.width / cat.height;
                float bounce = game.Current == RhythmGame.Phase.Cheering ? -Mathf.Abs(Mathf.Sin((now - _rhyPhaseAt) * 8f)) * petScale * 0.08f : Mathf.Sin(now * 2f) * 2f;
                // While Showing, the cat shakes and is tinted, timed from the phase change.
                float shake = game.Current == RhythmGame.Phase.Showing ? Shake(now - _rhyPhaseAt, petScale * 0.03f, 0.5f) : 0f;
                ArtSprite(new Rect(drumPark.x + drumPark.width * 0.84f - humanWidth / 2f + shake, drumPark.yMax - petScale + bounce, humanWidth, petScale), cat,
                    game.Current == RhythmGame.Phase.Showing ? new Color(0.85f, LinkBurstLife, 0.85f) : Color.white);
            }
            // Confetti is keyed to the phase timestamp, so it bursts once per Cheering phase.
            if (game.Current == RhythmGame.Phase.Cheering && Once("rhy.right", _rhyPhaseAt))
                Burst(Bits.Confetti, new Vector2(drumPark.center.x, drumPark.y), 30, 14f, Sun, 1.5f);

            // Once judged, any extra taps beyond the notes are reported above the drum strip.
            if (judged && game.ExtraTaps > 0)
            {
                Rect notice = new Rect(body.x + 30f, drumPark.y - OptionChipSize, body.width - 60f, PictureNameHeight);
                OutlinedLabel(notice, _text.Get("minigame.rhythm_extra") + " · " + game.ExtraTaps, 26, new Color(1f, 0.82f, 0.78f));
            }

            DrawBits();
        }
    }
}
