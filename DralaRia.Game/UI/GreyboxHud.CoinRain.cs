/*
 * Draws two money mini-games inside the HUD's immediate-mode GUI: a coin rain where a pig catches
 * falling money, and a coin-counting quiz with answer cards. Either game switches to its plain
 * drawing routine when its art cannot be loaded. Each frame the drawing reads the game object's
 * current step and values, passes pointer or tap input back through MoveTo and Tap, and times its
 * animations from Time.unscaledTime. Fields such as _coinStep, _coinSeenCaught, _coinClinkAt and
 * _coinsLanded carry over between frames, so sounds and bursts fire once per change. PaintedMoney
 * and CoinsMoney draw a single piece of money, and both size their printed amount with MoneyStyle.
 */
using System.Collections.Generic;
using System.Linq;
using DralaRia.Content;
using DralaRia.Dialogue;
using DralaRia.Game.Controls;
using DralaRia.Game.World;
using DralaRia.MiniGames.CoinRain;
using DralaRia.MiniGames.Games;
using UnityEngine;

namespace DralaRia.Game.UI;
public sealed partial class GreyboxHud
{
    /// <summary>Coin rain: a piggy bank catches falling money until the target sum is reached.</summary>
    private void DrawCoinRain(Rect body, CoinRainGame game, ActivityController activity)
    {
        // Both the pig sprite and the backdrop must be available; otherwise the plain version
        // draws the whole game and this method stops.
        if (MiniArt.Get(CoinRainArt, "piggy") == null || !MiniBackdrop(body, CoinRainArt, "background")) { DrawCoinRainPlain(body, game, activity); return; }
        // Stamps the current frame number into TouchControls while the coin rain is on screen.
        TouchControls.FollowsFingerFrame = Time.frameCount;
        DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
        DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
        // Before the game starts and once it is done, only the status and progress stay on screen.
        if (game.Current == CoinRainGame.Step.Done || game.Current == CoinRainGame.Step.Waiting) { return; }
        float now = Time.unscaledTime;
        if (game.Current != _coinStep)
        {
            // The remembered step lets each step change play its sound and clear old particles
            // once, and _coinStepAt becomes the clock origin for the happy hop, the dizzy tilt,
            // the star burst and the red frame pulse.
            _coinStep = game.Current; _coinStepAt = now;
            if (game.Current == CoinRainGame.Step.Right) { ArtSound.Play("fx.collect", 0.9f); }
            if (game.Current == CoinRainGame.Step.Wrong) { ArtSound.Play("fx.boing", 0.8f, 0.7f); }
            if (game.Current == CoinRainGame.Step.Catching) { ClearBits(); }
        }
        bool catching = game.Current == CoinRainGame.Step.Catching;
        bool right = game.Current == CoinRainGame.Step.Right, wrong = game.Current == CoinRainGame.Step.Wrong;
        float top = body.y + 74f;
        // The formatted ask text gets any doubled full stop collapsed into one.
        string ask = _text.Format("coinrain.ask", Money(game.Target), Money(game.Sum)).Replace("..", ".");
        float w = Mathf.Min(1000f, body.width - 60f);
        Rect sign = new Rect(body.center.x - w / 2f, top, w, _upright ? 110f : 72f);
        WoodSign(sign, ask, 34);
        top = sign.yMax + 12f;
        if (game.TimeLimit > 0d)
        {
            // The share of time left runs from 1 to 0. Below 0.3 the fill switches to the Wrong
            // colour, and it never shrinks under 12 px while any time remains.
            float share = (float)(game.TimeLeft / game.TimeLimit);
            Rect bar = new Rect(sign.x + 60f, top, sign.width - 120f, 12f);
            Panel(new Rect(bar.x - 3f, bar.y - 3f, bar.width + 6f, bar.height + 6f),
                  new Color(0.15f, 0.2f, 0.35f, 0.6f), false);
            if (share > 0f) { Panel(new Rect(bar.x, bar.y, Mathf.Max(12f, bar.width * share), bar.height),
                                    share < 0.3f ? Wrong : Sun, false); }
            top += 20f;
        }
        // The catch field takes the rest of the body below the sign and timer, but is at least 220
        // px tall even if that runs past the body.
        Rect field = new Rect(body.x + 20f, top, body.width - 40f, Mathf.Max(220f, body.yMax - top - 6f));
        if (catching)
        {
            // The pig follows the pointer; on a touch stage ten lanes are tap targets.
            if (Event.current.type == EventType.Repaint && field.Contains(Event.current.mousePosition))
            {
                // The position is read only on Repaint and only inside the field, so the value
                // sent to MoveTo stays between 0 and 1. For example, a pointer 300 px into an 800
                // px field gives 0.375.
                game.MoveTo((double)((Event.current.mousePosition.x - field.x) / field.width));
            }
            if (TouchControls.Live)
            {
                float lane = field.width / 10f;
                // Ten equal lanes across the field become tap targets carrying Option 1 to 10 from
                // left to right.
                for (int z = 0; z < 10; z++) { Tap(new Rect(field.x + z * lane, field.y, lane, field.height), new TapAction { Option = z + 1 }); }
            }
        }
        Texture2D cloud = MiniArt.Get(CoinRainArt, "cloud");
        if (cloud != null)
        {
            for (int k = 0; k < 2; k++)
            {
                // The first cloud is up to 22% of the field width, capped at 280 px, and the
                // second is three quarters of that.
                float size = Mathf.Min(field.width * 0.22f, 280f) * (k == 0 ? 1f : 0.75f);
                float span = field.width + size;
                // Mathf.Repeat wraps the offset into 0 to span, so each cloud starts fully off the
                // left edge and drifts right until it is just past the right edge. The clouds move
                // at 12 and 19 px per second, and the second starts 55% of a span ahead.
                ArtSprite(new Rect(field.x - size + Mathf.Repeat(now * (12f + 7f * k) + k * span * 0.55f, span), field.y + field.height * (0.04f + 0.1f * k),
                                   size, size * cloud.height / cloud.width), cloud, new Color(1f, 1f, 1f, 0.85f));
            }
        }
        // A negative value marks the first frame, and a lower catch count means a new round. In
        // either case the baseline is reset so no clink plays.
        if (_coinSeenCaught < 0 || game.Caught < _coinSeenCaught) { _coinSeenCaught = game.Caught; }
        // && binds tighter than ||, so a clink fires on a higher catch count, or on a sum that
        // rose above a known previous sum.
        if (game.Caught > _coinSeenCaught || game.Sum != _coinSeenSum && _coinSeenSum >= 0 && game.Sum > _coinSeenSum)
        {
            _coinClinkAt = now;
            // Pitch rises with progress from 0.95 to 1.2. For example, a sum of 150 towards a
            // target of 300 gives 0.95 + 0.25 × 0.5 = 1.075.
            ArtSound.Play("ui.coin", 0.8f, 0.95f + 0.25f * Mathf.Clamp01(game.Target > 0 ? (float)game.Sum / game.Target : 0f));
        }
        _coinSeenCaught = game.Caught;
        _coinSeenSum = game.Sum;
        GUI.BeginGroup(field);
        // Landscape example: an 800 px wide field gives 800 × 0.099 = 79.2, which lies inside the
        // 56–96 clamp. Upright uses 17% of the width, clamped to 64–150.
        float coinSize = _upright ? Mathf.Clamp(field.width * 0.17f, 64f, 150f) : Mathf.Clamp(field.width * 0.09f * 1.1f, 56f, 96f);
        foreach (FallingCoin coin in game.Coins)
        {
            float sway = Mathf.Sin(now * 3f + (float)coin.X * 20f) * 6f;
            // Coin X and Y are fractions of the field, converted to pixels inside the group, and
            // each piece is centred on its point.
            PaintedMoney(new Rect((float)coin.X * field.width - coinSize / 2f, (float)coin.Y * field.height - coinSize / 2f, coinSize, coinSize), coin.Cents, sway);
        }
        float pigX = (float)game.X * field.width;
        // NaN marks that no pig position has been recorded yet, so the first frame starts where
        // the pig is and does not register a move.
        if (float.IsNaN(_coinPigX)) { _coinPigX = pigX; }
        if (Event.current.type == EventType.Repaint)
        {
            // Only changes of more than 2 px count as movement, and only on Repaint, so facing and
            // the trot timer are not reset by layout passes.
            if (Mathf.Abs(pigX - _coinPigX) > 2f) { _coinPigLeft = pigX < _coinPigX; _coinPigMovedAt = now; }
            _coinPigX = pigX;
        }
        float sinceClink = now - _coinClinkAt;
        string pose = right ? "piggy_happy" : wrong ? "piggy_dizzy" : "piggy";
        // If the happy or dizzy art is missing, the base pig sprite is used instead.
        Texture2D pig = MiniArt.Get(CoinRainArt, pose) ?? MiniArt.Get(CoinRainArt, "piggy");
        bool trotting = false;
        if (catching && ArtFrameCount(CoinRainArt, "piggy_trot") >= 4)
        {
            // Frames 1-2 gulp a coin just caught; frames 0/3 alternate while the pig moves.
            bool moving = now - _coinPigMovedAt < 0.15f;
            // Within 0.085 s of a clink frame 1 shows, then frame 2 until 0.17 s. While moving,
            // frames 0 and 3 alternate every 0.125 s. Otherwise -1 keeps the pose sprite.
            int frame = sinceClink < 0.17f ? (sinceClink < 0.085f ? 1 : 2) : moving ? (Mathf.FloorToInt(now * 8f) % 2 == 0 ? 0 : 3) : -1;
            Texture2D trot = frame >= 0 ? MiniArt.Get(CoinRainArt, "anim/piggy_trot_" + frame) : null;
            if (trot != null) { pig = trot; trotting = true; }
        }
        // The pig is 18% of the field height, clamped to 60–170 px, and the happy and dizzy poses
        // draw 20% larger.
        float pigHeight = Mathf.Clamp(field.height * 0.18f, 60f, 170f) * (pose == "piggy" ? 1f : 1.2f);
        float pigWidth = pigHeight * pig.width / pig.height;
        // Trotting frames get no hop. The catching pig bobs up to 4% of its height, and the happy
        // pig jumps up to 10%, timed from the step change.
        float hop = trotting ? 0f : catching ? Mathf.Abs(Mathf.Sin(now * 9f)) * pigHeight * 0.04f
                  : right ? Mathf.Abs(Mathf.Sin((now - _coinStepAt) * 8f)) * pigHeight * 0.1f : 0f;
        // The pig's feet rest at 96% of the field height in group coordinates, raised by the hop.
        Rect pigRect = new Rect(pigX - pigWidth / 2f, field.height * 0.96f - pigHeight - hop, pigWidth, pigHeight);
        float squash = 0.1f * Wobble(sinceClink, 3f, 7f);
        // The squash widens the pig and lowers its height by the same fraction, keeping its centre
        // x and bottom edge. A squash of 0.05 gives width ×1.05 and height ×0.95.
        pigRect = new Rect(pigRect.center.x - pigRect.width * (1f + squash) / 2f, pigRect.yMax - pigRect.height * (1f - squash),
                           pigRect.width * (1f + squash), pigRect.height * (1f - squash));
        // Mirroring applies only to the plain pose. The dizzy pig rocks up to 8 degrees around its
        // bottom centre.
        if (_coinPigLeft && pose == "piggy") { ArtMirrored(pigRect, pig); }
        else if (wrong) { ArtSpriteTurned(pigRect, pig, new Vector2(pigRect.center.x, pigRect.yMax), 8f * Mathf.Sin((now - _coinStepAt) * 5f), Color.white); }
        else { ArtSprite(pigRect, pig, Color.white); }
        if (sinceClink < 0.45f)
        {
            Texture2D clink = MiniArt.Get(CoinRainArt, "clink");
            float t = sinceClink / 0.45f;
            float size = pigHeight * (0.6f + 0.5f * Ease(t));
            // The clink sprite rises from near the top centre of the pig, nudged slightly towards
            // the side it faces.
            Vector2 slot = new Vector2(pigRect.x + pigRect.width * (_coinPigLeft ? 0.49f : 0.51f), pigRect.y + pigRect.height * 0.05f);
            // Over 0.45 s the clink grows from 0.6 to 1.1 pig heights along Ease, while its alpha
            // falls as 1 − t².
            ArtSprite(new Rect(slot.x - size * 0.42f, slot.y - size * 0.9f, size * 0.84f, size), clink, new Color(1f, 1f, 1f, 1f - t * t));
        }
        if (right) { StarBurst(new Vector2(pigRect.center.x, pigRect.y), pigHeight * 0.9f, now - _coinStepAt, 0.9f, Sun); }
        // Sparkles are gated by Once with the clink time as key, and only within 0.2 s of that
        // clink.
        if (Once("coinrain.clink", _coinClinkAt) && now - _coinClinkAt < 0.2f)
        {
            Burst(Bits.Sparkles, new Vector2(pigRect.center.x, pigRect.y + pigRect.height * 0.05f), 5, Mathf.Max(10f, pigHeight * 0.12f), Sun, pigHeight / 140f);
        }
        if (right && Once("coinrain.right", _coinStepAt)) { Burst(Bits.Confetti, new Vector2(pigRect.center.x, pigRect.y - pigHeight * 0.3f), 34, 15f, Sun, 1.6f); }
        DrawBits();
        GUI.EndGroup();
        // After a right or wrong answer the field gets a 7 px frame: steady in Done, or pulsing in
        // the Wrong colour with alpha between 0.2 and 1.
        if (right || wrong)
        {
            Color edge = right ? Done : new Color(Wrong.r, Wrong.g, Wrong.b, 0.6f + 0.4f * Mathf.Sin((now - _coinStepAt) * 10f));
            Bar(new Rect(field.x, field.y, field.width, 7f), edge);
            Bar(new Rect(field.x, field.yMax - 7f, field.width, 7f), edge);
            Bar(new Rect(field.x, field.y, 7f, field.height), edge);
            Bar(new Rect(field.xMax - 7f, field.y, 7f, field.height), edge);
        }
    }
    /// <summary>One falling piece of money: a tilted note from 500 up, otherwise a coin sized by its value.</summary>
    private void PaintedMoney(Rect at, int cents, float tilt)
    {
        // Amounts from 100 up go through Money; smaller ones print the bare number.
        string label = cents >= 100 ? Money(cents) : cents.ToString();
        if (cents >= 500)
        {
            // Notes of 2000 or more use the purple art and smaller notes the green. Missing art
            // falls back to DrawMoney.
            Texture2D note = MiniArt.Get(CoinRainArt, cents >= 2000 ? "note_purple" : "note_green");
            if (note == null) { DrawMoney(at, cents); return; }
            float noteWidth = at.width * 1.3f;
            float noteHeight = noteWidth * note.height / note.width;
            // The note is 1.3 times the box width, shifted left by 0.15 widths so it stays
            // centred, and its height follows the texture's aspect.
            Rect paper = new Rect(at.x - at.width * 0.15f, at.center.y - noteHeight / 2f, noteWidth, noteHeight);
            ArtSpriteTurned(paper, note, paper.center, tilt * 0.6f, Color.white);
            // The amount is printed on the middle 60% of the note.
            Rect print = new Rect(paper.x + paper.width * 0.2f, paper.y + paper.height * 0.2f, paper.width * 0.6f, paper.height * 0.6f);
            UiText.Label(print, label, MoneyStyle(label, print));
            return;
        }
        Texture2D coin = MiniArt.Get(CoinRainArt, cents >= 100 ? "coin_gold" : cents >= 10 ? "coin_silver" : "coin_copper");
        if (coin == null) { DrawMoney(at, cents); return; }
        // Coins shrink by value tier: full size from 100, 90% from 10 and 80% below that.
        float diameter = Mathf.Min(at.width, at.height) * (cents >= 100 ? 1f : cents >= 10 ? 0.9f : 0.8f);
        Rect disc = new Rect(at.center.x - diameter / 2f, at.center.y - diameter / 2f, diameter, diameter);
        ArtSquash(disc, coin, disc.center, 1f, 1f, tilt, Color.white);
        // The label area is the inner face of the disc, about half its diameter.
        Rect face = new Rect(disc.x + diameter * 0.24f, disc.y + diameter * 0.26f, diameter * 0.52f, diameter * 0.48f);
        UiText.Label(face, label, MoneyStyle(label, face));
    }
    /// <summary>Bold centred amount, shrunk until it fits the area.</summary>
    private GUIStyle MoneyStyle(string label, Rect area)
    {
        GUIStyle style = new GUIStyle(_tag) { wordWrap = false, alignment = TextAnchor.MiddleCenter, fontStyle = FontStyle.Bold };
        // The start size is 80% of the area height clamped to 14–60. For example, a 50 px area
        // starts at 40.
        style.fontSize = Mathf.Clamp(Mathf.RoundToInt(area.height * 0.8f), 14, 60);
        GUIContent content = new GUIContent(label);
        // The size drops by 2 until the text fits the width and 115% of the height, stopping once
        // it reaches 12 or less.
        while (style.fontSize > 12 && (style.CalcSize(content).x > area.width || style.CalcSize(content).y > area.height * 1.15f)) { style.fontSize -= 2; }
        style.normal.textColor = SignInk;
        return style;
    }
    /// <summary>Classic coin mini-games: Coin quest / Coin puzzle / Lost wallet.</summary>
    private void DrawCoins(Rect body, CoinsGame game, ActivityController activity)
    {
        Texture2D register = MiniArt.Get(CoinsArt, "register");
        // The register, the gold coin and the backdrop must all load; otherwise the plain version
        // draws the game.
        if (register == null || MiniArt.Get(CoinsArt, "coin_gold") == null
            || !MiniBackdrop(body, CoinsArt, "background")) { DrawCoinsPlain(body, game, activity); return; }
        DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
        DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
        // Nothing below the status and progress is drawn before the start, after the end, or while
        // there are no options.
        if (game.Current == CoinsGame.Step.Done || game.Current == CoinsGame.Step.Waiting || game.Options.Count == 0) { return; }
        float now = Time.unscaledTime;
        if (game.Current != _coinsStep)
        {
            // A step change resets the landing counter so the next question's coins drop in and
            // ring again.
            _coinsStep = game.Current; _coinsStepAt = now; _coinsLanded = 0;
            if (game.Current == CoinsGame.Step.Right) { ArtSound.Play("fx.ring", 0.5f); }
            else if (game.Current == CoinsGame.Step.Wrong) { ArtSound.Play("fx.rattle", 0.5f); }
        }
        bool asking = game.Current == CoinsGame.Step.Asking, right = game.Current == CoinsGame.Step.Right;
        bool wrong = game.Current == CoinsGame.Step.Wrong, answered = right || wrong;
        // Change questions show the price on a register and use a formatted task text; other
        // questions use the fixed sum text.
        bool change = game.Asked == CoinsGame.Question.Change;
        float top = body.y + 70f;
        // The game's task reads as ONE placard above the plate: a poster pinned to the
        // plate reads as part of it and no sign type says "make the price" plainly. Two
        // lines with growth room, like every other placard in the game.
        float w = Mathf.Min(1100f, body.width - 60f);
        Rect sign = new Rect(body.center.x - w / 2f, top, w, _upright ? 120f : 80f);
        string task = change ? _text.Format("minigame.coins_change", Money(game.Price))
                                        : _text.Get("minigame.coins_sum");
        WoodSign(sign, task, 34);
        top = sign.yMax + 10f;
        if (game.StepClock > 0d)
        {
            // Offered-time bar.
            float share = (float)(game.StepClockLeft / game.StepClock);
            Rect bar = new Rect(body.x + 80f, top, body.width - 160f, 12f);
            Panel(new Rect(bar.x - 3f, bar.y - 3f, bar.width + 6f, bar.height + 6f),
                  new Color(0.15f, 0.2f, 0.35f, 0.6f), false);
            if (share > 0f) { Panel(new Rect(bar.x, bar.y, Mathf.Max(12f, bar.width * share), bar.height),
                                    share < 0.3f ? Wrong : Sun, false); }
            top += 20f;
        }
        // The answer cards sit at the bottom: up to three per row, or one or two per
        // row when upright. The coin plate fills the space between sign and cards.
        int magnets = game.Options.Count;
        // Five options in landscape give 3 columns and 2 lines, so the cards need 2 × 76 + 14 =
        // 166 px. Upright, more than 3 options give 2 columns.
        int columns = _upright ? (magnets > 3 ? 2 : 1) : Mathf.Min(magnets, 3);
        int lines = (magnets + columns - 1) / columns;
        float cardHeight = _upright ? 96f : 76f;
        float cardsHeight = lines * cardHeight + (lines - 1) * 14f;
        // The coin panel gets what is left between the sign and the cards, but never less than
        // BottomLeftBlock.
        Rect panel = new Rect(body.x + 20f, top, body.width - 40f, Mathf.Max(BottomLeftBlock, body.yMax - top - cardsHeight - 24f));
        Rect circle = panel;
        if (change)
        {
            // Change questions show the price on a register beside the coins; upright,
            // the register sits above them.
            float coinSize = Mathf.Min(panel.height * (_upright ? 0.5f : 0.9f), _upright ? panel.width * 0.4f : panel.width * 0.3f * register.height / register.width);
            float coinWide = coinSize * register.width / register.height;
            Rect coin = _upright ? new Rect(panel.center.x - coinWide / 2f, panel.y, coinWide, coinSize)
                                 : new Rect(panel.x, panel.center.y - coinSize / 2f, coinWide, coinSize);
            ArtSprite(coin, register, Color.white);
            // The price is printed on the register's display, fitted DOWN until it fits.
            Rect face = new Rect(coin.x + coin.width * 0.4f, coin.y + coin.height * 0.08f, coin.width * 0.37f, coin.height * 0.13f);
            // FitStyle gives a first size for the price, and the loop then shrinks it by 2 until
            // its width fits the display, down to about 12.
            GUIStyle priceStyle = new GUIStyle(FitStyle(new GUIStyle(_resultTitle) { fontSize = 40, wordWrap = false, alignment = TextAnchor.MiddleCenter }, Money(game.Price), face));
            while (priceStyle.fontSize > 12 && priceStyle.CalcSize(new GUIContent(Money(game.Price))).x > face.width) { priceStyle.fontSize -= 2; }
            priceStyle.normal.textColor = new Color(0.55f, 1f, 0.6f);
            UiText.Label(face, Money(game.Price), priceStyle);
            // The coins take the space left below the register when upright, or to its right
            // otherwise.
            circle = _upright ? new Rect(panel.x, coin.yMax + 10f, panel.width, panel.yMax - coin.yMax - 10f)
                              : new Rect(coin.xMax + 16f, panel.y, panel.xMax - coin.xMax - 16f, panel.height);
        }
        IReadOnlyList<int> coins = game.Coins;
        // More than MagnetTapRows coins give 3 rows. Otherwise 7 or more coins in an area narrower
        // than 900 px, or 11 or more coins, give 2 rows. For example, 8 coins at 800 px wide give
        // 2 rows of 4.
        int rows = coins.Count > MagnetTapRows ? 3 : coins.Count > 6 && circle.width < 900f ? 2 : coins.Count > 10 ? 2 : 1;
        int cols = (coins.Count + rows - 1) / rows;
        // Cells are at most 130 px and at least 30 px. For example, 4 columns in an 840 × 300 area
        // give min(130, 192, 127) = 127.
        float cell = Mathf.Min(130f, (circle.width - 40f) / Mathf.Max(1, cols) - 8f, (circle.height - 30f) / rows - 8f);
        cell = Mathf.Max(30f, cell);
        float flat = Mathf.Min(circle.width, cols * (cell + 8f) + 40f);
        float tall = rows * (cell + 8f) + 30f;
        Rect ring = new Rect(circle.center.x - flat / 2f, circle.center.y - tall / 2f, flat, tall);
        if (answered) { Panel(new Rect(ring.x - 16f, ring.y - 16f, ring.width + 32f, ring.height + 32f), right ? Done : Wrong, true); }
        // The coins rest on a green tray in a wooden frame with a shadow along its top.
        Panel(new Rect(ring.x - 11f, ring.y - 11f, ring.width + 22f, ring.height + 22f), SignWood, true);
        Bar(ring, new Color(0.18f, 0.5f, 0.3f));
        Bar(new Rect(ring.x, ring.y, ring.width, 4f), new Color(0f, 0f, 0f, 0.25f));
        for (int j = 0; j < coins.Count; j++)
        {
            // cols2 counts the coins in this row, so a shorter last row is centred. For example, 7
            // coins in columns of 4 leave 3 in the second row.
            int itsRow = j / cols, cols2 = Mathf.Min(cols, coins.Count - itsRow * cols);
            float left = ring.center.x - cols2 * (cell + 8f) / 2f + 4f + (j % cols) * (cell + 8f), ty = ring.y + 15f + itsRow * (cell + 8f) + 4f;
            // Each coin starts dropping 0.04 s after the one before it and takes 0.2 s to arrive,
            // sliding 30 px down while fading in.
            float arrive = Mathf.Clamp01((now - _coinsStepAt - j * 0.04f) / 0.2f);
            if (!asking) { arrive = 1f; }
            if (asking && arrive >= 1f && j == _coinsLanded && Event.current.type == EventType.Repaint) { _coinsLanded++; if (j < 6) { ArtSound.Play("ui.coin", 0.25f, Random.Range(1f, 1.3f), 0.03f); } }  // monotonic counter: row 2 landing after row 1 must not replay its ring
            // After landing, each coin makes one sine hop of up to 8% of a cell over 0.25 s.
            float bounce = asking ? Mathf.Abs(Mathf.Sin(Mathf.Clamp01((now - _coinsStepAt - j * 0.04f - 0.2f) / 0.25f) * Mathf.PI)) * cell * 0.08f : 0f;
            float wrongShake = game.Current == CoinsGame.Step.Wrong ? Shake(now - _coinsStepAt + j * 0.02f, 4f, 0.4f) : 0f;
            // On a right answer a ripple runs across the coins, with each coin half a radian
            // behind the previous one, and dies away as exp(−2t).
            float rightDip = right ? Mathf.Abs(Mathf.Sin((now - _coinsStepAt) * 8f - j * 0.5f)) * cell * 0.1f * Mathf.Exp(-(now - _coinsStepAt) * 2f) : 0f;
            CoinsMoney(new Rect(left + wrongShake, ty - (1f - arrive) * 30f - bounce - rightDip, cell, cell), coins[j], new Color(1f, 1f, 1f, arrive));
        }
        if (right) { StarBurst(ring.center, Mathf.Min(ring.width, 300f), now - _coinsStepAt, 1f, Sun); }
        if (right && Once("coins.right", _coinsStepAt)) { Burst(Bits.Sparkles, ring.center, 14, 20f, Sun, 1.2f); }
        DrawBits();
        // Answer cards: each option is a card; pointing at one with the mouse lights its
        // frame, and keyboard/mouse players see the number key to press.
        _coinsTag ??= new GUIStyle(_resultTitle) { fontSize = 40, wordWrap = false, alignment = TextAnchor.MiddleCenter };
        bool mouseMode = _input != null && _input.UsesKeyboardMouse && !TouchControls.Live;
        float rowY = body.yMax - cardsHeight - 10f;
        float rowWide = Mathf.Min(_upright ? 460f : 340f, (body.width - 60f - (columns - 1) * 14f) / columns);
        for (int i = 0; i < magnets; i++)
        {
            int itsRow = i / columns, cols2 = Mathf.Min(columns, magnets - itsRow * columns);
            float left = body.center.x - (cols2 * rowWide + (cols2 - 1) * 14f) / 2f;
            Rect card = new Rect(left + i % columns * (rowWide + 14f), rowY + itsRow * (cardHeight + 14f), rowWide, cardHeight);
            // The correct card is marked Done, a wrongly chosen card Wrong, and the card under the
            // mouse Sun while asking. All others keep the wood frame.
            Color mag = answered && i == game.Answer ? Done : answered && i == game.Chosen ? Wrong : (asking && i == game.Selected) && mouseMode ? Sun : SignWood;
            // The correct card pulses by ±4% in size around its centre.
            float lift = answered && i == game.Answer ? 1f + 0.04f * Mathf.Sin(now * 8f) : 1f;
            card = new Rect(card.center.x - card.width * lift / 2f, card.center.y - card.height * lift / 2f, card.width * lift, card.height * lift);
            Panel(new Rect(card.x - 5f, card.y - 5f, card.width + 10f, card.height + 10f), mag, true);
            Panel(card, answered && i == game.Answer ? new Color(0.84f, 0.96f, 0.82f) : answered && i == game.Chosen ? new Color(1f, 0.86f, 0.84f) : SignPaper, false);
            Dot(new Rect(card.x + 12f, card.center.y - 7f, 14f, 14f), new Color(0.45f, 0.3f, 0.18f));
            // The number first, so the controls page's "press 3" matches what is in
            // front of you.
            Rect valueZone = new Rect(card.x + 34f, card.y + 4f, card.width - 44f, card.height - 8f);
            // Number chips show only to keyboard and mouse players, and only on the first nine
            // cards, matching keys 1 to 9.
            if (mouseMode && i < 9)
            {
                Rect chip = new Rect(card.x + 34f, card.center.y - 18f, 36f, 36f);
                Dot(chip, new Color(0.3f, 0.2f, 0.12f));
                OutlinedLabel(chip, (i + 1).ToString(), 22, Color.white);
                valueZone = new Rect(chip.xMax + 6f, valueZone.y, card.xMax - chip.xMax - 16f, valueZone.height);
            }
            string ink = Money(game.Options[i]);
            GUIStyle st = new GUIStyle(_coinsTag) { fontSize = Mathf.Clamp(Mathf.RoundToInt(valueZone.height * 0.55f), 18, 48) };
            // The option's font starts at 55% of the zone height, clamped to 18–48, and shrinks by
            // 2 until it fits the zone width, down to about 14.
            while (st.fontSize > 14 && st.CalcSize(new GUIContent(ink)).x > valueZone.width) { st.fontSize -= 2; }
            st.normal.textColor = SignInk;
            UiText.Label(valueZone, ink, st);
            // Taps are accepted only while asking, and carry Choice 1 to 9.
            if (asking && i < 9) { Tap(card, new TapAction { Choice = i + 1 }); }
        }
    }
    /// <summary>
    /// One coin on the tray: copper below 10, gold from 10, silver from 200, with a
    /// second coin stacked on from 100 up, and the amount printed on its face. tint
    /// fades the arrival.
    /// </summary>
    private void CoinsMoney(Rect at, int cents, Color tint)
    {
        Texture2D gold = MiniArt.Get(CoinsArt, "coin_gold");
        Texture2D silver = MiniArt.Get(CoinsArt, "coin_silver");
        // If the copper art is missing, the gold coin is drawn instead.
        Texture2D copper = MiniArt.Get(CoinsArt, "coin_copper") ?? gold;
        // The coin's size grows with its value.
        float diameter = Mathf.Min(at.width, at.height) * (cents >= 100 ? 1f : cents >= 10 ? 0.88f : 0.76f);
        Rect discBox = new Rect(at.center.x - diameter / 2f, at.center.y - diameter / 2f, diameter, diameter);
        // The base disc is copper below 10, gold from 10 to 199 and silver from 200.
        ArtSprite(discBox, cents >= 200 ? silver : cents >= 10 ? gold : copper, tint);
        // From 100 a smaller coin is stacked on top: silver on gold for 100–199, and gold on
        // silver from 200.
        if (cents >= 100) { ArtSprite(new Rect(discBox.x + diameter * 0.2f, discBox.y + diameter * 0.19f, diameter * 0.6f, diameter * 0.6f), cents >= 200 ? gold : silver, tint); }
        string digit = cents >= 100 ? Money(cents) : cents.ToString();
        Rect inner = new Rect(discBox.x + diameter * 0.14f, discBox.y + diameter * 0.2f, diameter * 0.72f, diameter * 0.56f);
        GUIStyle numberStyle = MoneyStyle(digit, inner);
        // The amount's alpha follows the tint, so the text fades in with the coin.
        numberStyle.normal.textColor = new Color(CellInk.r, CellInk.g, CellInk.b, tint.a);
        UiText.Label(inner, digit, numberStyle);
    }
}
