/*
 * Draws one frame of the darts duel with art, falling back to the plain drawing when the number
 * strip art or the backdrop is unavailable. The layout runs top to bottom on a moving y: prompt
 * sign, the two score panels around the board, the result card, the number strip with pointer and
 * throw button, and the fox mascot at the lower right. Fields on the partial class carry state
 * between frames: _dartsStep and _dartsStepAt time the current step, _dartsSeen spots a new throw,
 * and _dartsThrownAt with _dartsFrom drive the flight and impact drawn by DrawDartThrow. Player
 * input is raised only through Tap with TapAction values.
 */
using System;
using DralaRia.Content;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Defend;
using DralaRia.MiniGames.Darts;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud
    {
        /// <summary>Darts duel against the fox: the board sits between
        /// both score panels, with the number strip, pointer and throw
        /// button below.</summary>
        private void DrawDarts(Rect body, DartsGame game, ActivityController activity)
        {
            // Returning here when the strip art is null is what lets the strip-size arithmetic
            // further down divide by strip.width and strip.height without its own null check.
            if (MiniArt.Get(DartsArt, "number_strip") == null || !MiniBackdrop(body, DartsArt, "background"))
            {
                DrawDartsPlain(body, game, activity);
                return;
            }
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            // Waiting and Done show only the status and progress, and the step tracking below is not
            // updated during them.
            if (game.Current == DartsGame.Step.Waiting || game.Current == DartsGame.Step.Done)
            {
                return;
            }
            // Built once from _resultTitle and kept; each number cell copies it with its own font
            // size, so the shared style is never changed.
            _cellText ??= new GUIStyle(_resultTitle) { fontSize = 34 };
            // All timers here use Time.unscaledTime, so the animations keep moving even when
            // Time.timeScale is zero.
            float now = Time.unscaledTime;
            // A new prompt restarts the entrance timers.
            if (game.Current != _dartsStep)
            {
                _dartsStep = game.Current;
                _dartsStepAt = now;
                // This block runs only on a step change, so ClearBits fires once on entering
                // Right, before the win confetti further down is burst.
                if (game.Current == DartsGame.Step.Right)
                {
                    ClearBits();
                }
            }
            bool mineIn = game.Current == DartsGame.Step.Right;
            bool won = game.Current == DartsGame.Step.Right;
            bool lost = game.Current == DartsGame.Step.Wrong;
            float y = body.y + 74f;
            // Sign width is capped at 900 with a 30 px margin each side; a body 800 wide gives a
            // 740 wide sign.
            float sign = Mathf.Min(900f, body.width - 60f);
            var ask = new Rect(body.center.x - sign / 2f, y, sign, _upright ? 96f : 60f);
            WoodSign(ask, _text.Get("darts.ask"), 34);
            y = ask.yMax + 18f;
            // Child and fox panels with name and score; the dartboard
            // sits between them.
            float panelW = Mathf.Min(_upright ? 300f : 280f, (body.width - 120f) / 2.9f);
            float boardH = panelW * 0.476f;
            float boardW = boardH * 1.1f;
            var board = new Rect(body.center.x - boardW / 2f, y - boardH * 0.05f, boardW, boardW);
            // Subtracting 0.32 s, the flight time in DrawDartThrow, starts the board shake when
            // the dart lands rather than when it leaves.
            float thrown = now - _dartsThrownAt - 0.32f;
            var shakenBoard = board;
            shakenBoard.x += Shake(thrown, boardW * 0.025f, 0.3f);
            shakenBoard.y += Shake(thrown + 0.02f, boardW * 0.015f, 0.3f);
            ArtSprite(shakenBoard, MiniArt.Get(DartsArt, "dartboard"), Color.white);
            Rect row = default;
            Rect rowFox = default;
            // Side 0 is the child's panel left of the board, side 1 the fox's right of it, each 16
            // px away; both are bottom-aligned to y + boardH, so taller art grows upward.
            for (int side = 0; side < 2; side++)
            {
                var c = MiniArt.Get(DartsArt, side == 0 ? "panel_kid" : "panel_fox");
                // Panel height follows the art's aspect ratio; without art it matches the board
                // height.
                float panelH = c != null ? panelW * c.height / c.width : boardH;
                float px = side == 0 ? board.x - 16f - panelW : board.xMax + 16f;
                var panel = new Rect(px, y + boardH - panelH, panelW, panelH);
                if (side == 0)
                {
                    row = panel;
                }
                else
                {
                    rowFox = panel;
                }
                bool live = side == 0 ? mineIn : game.Current == DartsGame.Step.Fox;
                bool stands = side == 0 ? won : lost;
                var emblem = new Rect(panel.x, panel.y + panel.height * 0.19f, panel.width, panel.height * 0.79f);
                if (stands || live)
                {
                    // A live side gets a pulsing outline, 7 ± 3 px at about 0.8 Hz; a standing
                    // side gets a steady 7 px outline in Done instead of Sun.
                    float r = 7f + (live ? 3f * Mathf.Sin(now * 5f) : 0f);
                    Panel(new Rect(emblem.x - r, emblem.y - r, emblem.width + 2 * r, emblem.height + 2 * r), stands ? Done : Sun, false);
                }
                // The standing panel bounces up to 6% larger around its own centre, timed from the
                // step start.
                float pop = stands ? 1f + 0.06f * Mathf.Abs(Mathf.Sin((now - _dartsStepAt) * 6f)) : 1f;
                var d = new Rect(panel.center.x - panel.width * pop / 2f, panel.center.y - panel.height * pop / 2f, panel.width * pop, panel.height * pop);
                if (c != null)
                {
                    ArtSprite(d, c, Color.white);
                }
                else
                {
                    // Without panel art a flat coloured block stands in for the emblem area, blue
                    // for the child and orange for the fox.
                    Panel(emblem, side == 0 ? new Color(0.2f, 0.42f, 0.8f) : new Color(0.85f, 0.45f, 0.2f), false);
                }
                OutlinedLabel(new Rect(panel.x + panel.width * 0.26f, emblem.y + emblem.height * 0.08f, panel.width * 0.6f, emblem.height * 0.3f), _text.Get(side == 0 ? "darts.you" : "darts.fox"), 22, Color.white);
                OutlinedLabel(new Rect(panel.x + panel.width * 0.12f, emblem.y + emblem.height * 0.34f, panel.width * 0.76f, emblem.height * 0.6f), (side == 0 ? game.Mine : game.Foxs).ToString(), _upright ? 62 : 54, Color.white);
            }
            y += boardH + 16f;
            // Before any throw a hint is shown; after one, the thrower's name and either the bust
            // text or the sum, e.g. LastFrom 20 and Thrown 7 give "20 − 7 = 13".
            string result = game.Thrown == 0
                ? _text.Get("darts.hint")
                : _text.Get(game.LastMine ? "darts.you" : "darts.fox") + ":  " + (game.Bust
                    ? _text.Format("darts.bust", game.LastFrom.ToString(), game.Thrown.ToString())
                    : game.LastFrom + " − " + game.Thrown + " = " + (game.LastFrom - game.Thrown));
            float cardW = Mathf.Min(820f, body.width - 60f);
            var mark = new Rect(body.center.x - cardW / 2f, y, cardW, _upright ? 64f : 42f);
            // A bust turns the card pale red; a bust flag with no throw yet keeps the paper
            // colour.
            Panel(mark, game.Bust && game.Thrown > 0 ? new Color(1f, 0.86f, 0.84f, 0.95f) : new Color(SignPaper.r, SignPaper.g, SignPaper.b, 0.92f), false);
            var markStyle = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, wordWrap = true, fontSize = 24 };
            markStyle.normal.textColor = SignInk;
            var markText = new Rect(mark.x + 12f, mark.y + 2f, mark.width - 24f, mark.height - 4f);
            UiText.Label(markText, result, FitStyle(markStyle, result, markText));
            y = mark.yMax + 14f;
            // Number strip with the pointer over it and the throw button
            // below; the thrown slot glows.
            var strip = MiniArt.Get(DartsArt, "number_strip");
            var pointer = MiniArt.Get(DartsArt, "pointer");
            var band = MiniArt.Get(DartsArt, "throw_button");
            var bandPressed = MiniArt.Get(DartsArt, "throw_button_pressed");
            float stickerH = _upright ? 86f : 74f;
            // Strip height takes what is left below y after the pointer sticker and 120 px kept
            // for the button, clamped to 70–140 (170 upright); the width is then capped by the
            // body and the height recomputed, so the art keeps its aspect ratio. Example: 400 px
            // left gives 140; an 8:1 strip would be 1120 wide, so in a 1000 px body it becomes 960
            // × 120.
            float stripH = Mathf.Clamp(body.yMax - y - stickerH - 120f, 70f, _upright ? 170f : 140f);
            float stripW = Mathf.Min(body.width - 40f, stripH * strip.width / strip.height);
            stripH = stripW * strip.height / strip.width;
            // The strip starts three quarters of the sticker height below y, so the pointer above
            // it overlaps the strip's top edge.
            var line = new Rect(body.center.x - stripW / 2f, y + stickerH * 0.75f, stripW, stripH);
            ArtSprite(line, strip, Color.white);
            float away = now - _dartsThrownAt;
            // At most nine cells are drawn, the same nine StripCell widths that the pointer span
            // uses further down.
            for (int i = 0; i < 9 && i < game.Strip.Count; i++)
            {
                // Cell positions are fractions of the strip width starting at StripFirst, fitted
                // to the strip art's slots.
                var numberCell = new Rect(line.x + line.width * (StripFirst + StripCell * i + 0.0068f), line.y + line.height * 0.257f, line.width * 0.084f, line.height * 0.507f);
                // Every cell whose value equals the thrown number glows, so duplicate values all
                // light up; nothing glows while the child is aiming.
                bool thrownHere = game.Thrown > 0 && game.Strip[i] == game.Thrown && !mineIn;
                if (thrownHere)
                {
                    // the slot that just moved glows sun or alarm
                    Panel(numberCell, game.Bust ? new Color(Wrong.r, Wrong.g, Wrong.b, 0.75f) : new Color(Sun.r, Sun.g, Sun.b, 0.8f), false);
                }
                else if (mineIn && i == game.Under)
                {
                    Panel(numberCell, new Color(1f, 0.93f, 0.55f, 0.55f), false);
                }
                // Font size is 62% of the smaller of 80% cell width and cell height, clamped to
                // 18–54.
                int size = Mathf.Clamp(Mathf.RoundToInt(Mathf.Min(numberCell.width * 0.8f, numberCell.height) * 0.62f), 18, 54);
                if (thrownHere && away < 0.4f)
                {
                    // For 0.4 s after a throw the glowing number swells by up to 35%, peaking at
                    // 0.2 s where the sine reaches 1.
                    size = Mathf.RoundToInt(size * (1f + 0.35f * Mathf.Sin(away / 0.4f * Mathf.PI)));
                }
                var numberStyle = new GUIStyle(_cellText) { alignment = TextAnchor.MiddleCenter, fontSize = size, wordWrap = false };
                numberStyle.normal.textColor = SignInk;
                UiText.Label(numberCell, game.Strip[i].ToString(), numberStyle);
            }
            // Button height uses the room left below the strip, clamped to 56–110 (130 upright);
            // without art the button is 1.1 times as wide as tall.
            float bandH = Mathf.Clamp(body.yMax - line.yMax - 12f, 56f, _upright ? 130f : 110f);
            float bandW = band != null ? bandH * band.width / band.height : bandH * 1.1f;
            var zone = new Rect(body.center.x - bandW / 2f, line.yMax + 8f, bandW, bandH);
            if (mineIn)
            {
                // game.Pointer is scaled across the nine-cell span from StripFirst, so a Pointer
                // of 0.5 puts the marker in the middle of the span.
                float tiny = line.width * StripCell * 9f;
                float picker = line.x + line.width * StripFirst + (float)game.Pointer * tiny;
                // _dartsUnder is −1 outside aiming, so the first aiming frame only records the
                // cell; after that each cell change plays a tick whose pitch rises 4% per cell
                // index.
                if (game.Under != _dartsUnder && _dartsUnder >= 0)
                {
                    ArtSound.Play("fx.tock", 0.22f, 1f + 0.04f * game.Under, 0.05f);
                }
                _dartsUnder = game.Under;
                float apex = line.y + line.height * 0.27f;
                var marker = pointer;
                float mw = marker != null ? stickerH * marker.width / marker.height : 0f;
                if (marker != null)
                {
                    ArtSprite(new Rect(picker - mw / 2f, apex - stickerH, mw, stickerH), marker, Color.white);
                }
                else
                {
                    Bar(new Rect(picker - 3f, apex - stickerH * 0.6f, 6f, stickerH * 0.6f + line.height * 0.5f), Wrong);
                }
                // The strip with the sticker area above it, the button and the button's label all
                // raise the same Use action.
                Tap(new Rect(line.x, line.y - stickerH, line.width, line.height + stickerH), new TapAction { Use = true });
                if (band != null)
                {
                    ArtSquash(zone, band, new Vector2(zone.center.x, zone.yMax), 1f + 0.02f * Mathf.Sin(now * 4f), 1f - 0.02f * Mathf.Sin(now * 4f), 0f, Color.white);
                }
                else
                {
                    Dot(zone, Wrong);
                }
                string button = _text.Get("darts.button");
                // The label takes up to 300 px of the space right of the button, leaving 30 px to
                // spare.
                float chipW = Mathf.Min(300f, (body.width - bandW) / 2f - 30f);
                OutlinedLabel(new Rect(zone.xMax + 14f, zone.center.y - 24f, chipW, 48f), button, 30, Color.white);
                Tap(zone, new TapAction { Use = true });
                Tap(new Rect(zone.xMax, zone.y, chipW + 14f, zone.height), new TapAction { Use = true });
            }
            else
            {
                _dartsUnder = -1;
                // The pressed button shows for 0.25 s after the child's throw, only when at least
                // 60 px remain below the strip.
                if (game.LastMine && away < 0.25f && bandPressed != null && body.yMax - line.yMax > 60f)
                {
                    float pressedH = bandW * bandPressed.height / bandPressed.width;
                    ArtSprite(new Rect(zone.x, zone.yMax - pressedH, bandW, pressedH), bandPressed, Color.white);
                }
            }
            // Mascot lower right: confident, sad or cheering.
            var foxRect = default(Rect);
            // The fox reacts to the step: cheering when the child is wrong, sad when the child is
            // right, confident otherwise.
            var look = MiniArt.Get(DartsArt, lost ? "fox_cheering" : (won ? "fox_sad" : "fox_confident"));
            if (look != null)
            {
                float foxH = Mathf.Min(240f, body.yMax - line.yMax + line.height * 0.4f);
                float foxW = foxH * look.width / look.height;
                // The fox sits right-aligned with a 10 px margin, but never further left than 36%
                // of the strip width right of centre.
                float foxX = Mathf.Max(body.center.x + line.width * 0.36f, body.xMax - foxW - 10f);
                // The fox is drawn only if it is big enough, fits inside the body, and stays clear
                // of the button and its label. Otherwise foxRect stays empty, and the fox's darts
                // start from its panel instead.
                if (foxH >= 110f && foxX + foxW <= body.xMax + 4f && foxX > zone.xMax + 180f)
                {
                    // On a loss the fox hops up to 10% of its height, timed from the step start;
                    // otherwise it bobs by 3 px.
                    float lift = lost ? Mathf.Abs(Mathf.Sin((now - _dartsStepAt) * 8f)) * foxH * 0.1f : Mathf.Sin(now * 2f) * 3f;
                    foxRect = new Rect(foxX, body.yMax - foxH - lift + 6f, foxW, foxH);
                    float lean = 0.02f * Mathf.Sin(now * 2.4f) - (won ? 0.04f : 0f);
                    // When the fox has thrown, it jumps 10 px upward over the first 0.3 s.
                    float jump = !game.LastMine && away < 0.3f ? -10f * Mathf.Sin(away / 0.3f * Mathf.PI) : 0f;
                    ArtSquash(foxRect, look, new Vector2(foxRect.center.x, foxRect.yMax), 1f - lean, 1f + lean, jump, Color.white);
                }
            }
            // Any change in this tuple counts as a new throw; a negative Throws part in the stored
            // snapshot means nothing was seen yet, so the first frame only records the state and
            // plays no flight.
            var seen = (game.LastFrom, game.Thrown, game.LastMine, game.Throws);
            if (seen != _dartsSeen)
            {
                bool first = _dartsSeen.Item4 < 0;
                _dartsSeen = seen;
                if (!first && game.Thrown > 0)
                {
                    _dartsThrownAt = now;
                    ArtSound.Play("fx.whoosh", 0.7f, 1.3f, 0.06f);
                    // The child's dart starts at the button centre, or the bottom middle of the
                    // body without one; the fox's starts near the mascot's paw, or at the bottom
                    // of its panel when the mascot is not drawn.
                    _dartsFrom = game.LastMine
                        ? (zone.width > 0f ? zone.center : new Vector2(body.center.x, body.yMax))
                        : foxRect.width > 0f ? new Vector2(foxRect.x + foxRect.width * 0.3f, foxRect.y + foxRect.height * 0.35f) : new Vector2(rowFox.center.x, rowFox.yMax);
                }
            }
            if (game.Thrown > 0)
            {
                // The dart keeps being drawn, stuck in the board, for as long as a throw is on
                // record.
                DrawDartThrow(board, game, now - _dartsThrownAt);
            }
            if (won)
            {
                StarBurst(row.center, row.width * 0.6f, now - _dartsStepAt, 1f, Sun);
            }
            // Once is keyed by the step's start time, so the confetti is tied to this entry into
            // Right.
            if (won && Once("darts.won", _dartsStepAt))
            {
                Burst(Bits.Confetti, new Vector2(body.center.x, board.y), 40, 16f, Sun, 1.8f);
            }
            DrawBits();
        }

        /// <summary>Flies the dart from the thrower into the board, then
        /// shows it stuck there with a wobble, sparkles and an impact
        /// burst.</summary>
        private void DrawDartThrow(Rect board, DartsGame game, float age)
        {
            // The landing spot depends only on Thrown and LastFrom, so it stays put from frame to
            // frame. Example: Thrown 7, LastFrom 20 gives an angle of 929° and a radius of 0.08 +
            // 0.03 × 2 = 0.14 board widths; a bust lands near the rim at 0.4.
            float angle = (game.Thrown * 67f + game.LastFrom * 23f) * Mathf.Deg2Rad;
            float r = board.width * (game.Bust ? 0.4f : 0.08f + 0.03f * (game.Thrown % 5));
            var landing = board.center + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * r;
            // For the first 0.32 s the dart is in flight; after that it is drawn stuck.
            if (age < 0.32f)
            {
                var thrown = MiniArt.Get(DartsArt, "dart");
                if (thrown == null)
                {
                    return;
                }
                float far = age / 0.32f;
                // The tip eases along the straight line from _dartsFrom to the landing spot,
                // lifted by an arc of up to half the board height at the midpoint; negative y is
                // up in GUI space.
                var tip = Vector2.Lerp(_dartsFrom, landing, Ease(far)) + new Vector2(0f, -Mathf.Sin(far * Mathf.PI) * board.height * 0.5f);
                // A point 5% further along the same path gives the flight direction, so the dart
                // turns with its arc; near the end both points merge and the guard below falls
                // back to 0°.
                float at = Mathf.Min(1f, far + 0.05f);
                var ahead = Vector2.Lerp(_dartsFrom, landing, Ease(at)) + new Vector2(0f, -Mathf.Sin(at * Mathf.PI) * board.height * 0.5f) - tip;
                float theta = ahead.sqrMagnitude > 0.01f ? Mathf.Atan2(ahead.y, ahead.x) * Mathf.Rad2Deg : 0f;
                float length = board.width * 0.6f;
                float thick = length * thrown.height / thrown.width;
                // The rect ends at the tip and is rotated about the tip, so the dart's point
                // follows the path.
                ArtSpriteTurned(new Rect(tip.x - length, tip.y - thick / 2f, length, thick), thrown, tip, theta, Color.white);
            }
            else
            {
                float settle = age - 0.32f;
                // Sound and sparkles are keyed to this throw's time, so they play with the impact
                // rather than on every settle frame.
                if (settle < 0.3f && Once("darts.hit", _dartsThrownAt))
                {
                    ArtSound.Play("fx.thunk", 0.9f, UnityEngine.Random.Range(0.95f, 1.1f), 0.06f);
                    if (game.Bust)
                    {
                        ArtSound.Play("fx.boing", 0.6f, 0.7f, 0.06f);
                    }
                    Burst(Bits.Sparkles, landing, 7, Mathf.Max(10f, board.width * 0.06f), game.Bust ? Wrong : Sun, board.width / 160f);
                }
                var stuck = MiniArt.Get(DartsArt, "dart_stuck");
                // Drawing only on Repaint keeps the GUI.matrix rotation out of layout and input
                // events.
                if (stuck != null && Event.current.type == EventType.Repaint)
                {
                    float dart = board.width * 0.42f;
                    float thick = dart * stuck.height / stuck.width;
                    // The matrix is saved and restored so the wobble rotation does not spread to
                    // anything drawn later.
                    var held = GUI.matrix;
                    GUIUtility.RotateAroundPivot(10f * Wobble(settle, 5f, 5f), landing);
                    // The child's dart enters from the left and the fox's, mirrored, from the
                    // right; the 0.72 and 0.28 offsets put the tip at the landing point for each.
                    if (game.LastMine)
                    {
                        ArtSprite(new Rect(landing.x - dart * 0.72f, landing.y - thick * 0.65f, dart, thick), stuck, Color.white);
                    }
                    else
                    {
                        ArtMirrored(new Rect(landing.x - dart * 0.28f, landing.y - thick * 0.65f, dart, thick), stuck);
                    }
                    GUI.matrix = held;
                }
                var burst = MiniArt.Get(DartsArt, "impact_burst");
                if (burst != null && settle < 0.5f)
                {
                    // The burst grows from half to a full board width over 0.5 s while fading out;
                    // a bust makes it 1.3 times larger and tints it red.
                    float flash = board.width * (0.5f + 0.5f * Ease(settle / 0.5f)) * (game.Bust ? 1.3f : 1f);
                    ArtSprite(new Rect(landing.x - flash * 0.58f, landing.y - flash / 2f, flash * 1.16f, flash), burst, new Color(1f, game.Bust ? 0.7f : 1f, game.Bust ? 0.7f : 1f, 1f - settle / 0.5f));
                }
            }
        }

        /// <summary>Flips the picture without a custom shader: the uvs
        /// are dealt the other way round.</summary>
        private static void ArtMirrored(Rect rect, Texture2D picture)
        {
            if (picture == null || Event.current.type != EventType.Repaint)
            {
                return;
            }
            // A texture-coordinate rect starting at u = 1 with width −1 reads the texture right to
            // left, mirroring it horizontally.
            GUI.DrawTextureWithTexCoords(rect, picture, new Rect(1f, 0f, -1f, 1f), true);
        }
    }
}
