/*
 * Draws part of an immediate-mode GUI HUD: order crates with planet dots, the Trios word-grouping
 * board in a plain and an art version, and the wardrobe menu. Each method runs once per GUI event
 * and redraws everything from the game or menu state it is given. The art Trios board also keeps
 * its own fields across calls (the last step and when it began, a snapshot of the labels, the last
 * pick, and the slots and start time of a swap glide). It uses them to time halos, shakes, glides
 * and sounds. Work that must happen once per frame runs only on Repaint events.
 */
using DralaRia.Core;
using DralaRia.Game.Controls;
using DralaRia.MiniGames;
using DralaRia.MiniGames.Trios;
using UnityEngine;
using TapAction = DralaRia.Game.Controls.TapAction;

namespace DralaRia.Game.UI;

public sealed partial class GreyboxHud : MonoBehaviour
{
    // Order of the System: the solar system dressed in the tower wood.
    void TowerCrate(Rect at, string item, Color tint, GUIStyle style, string value = null)
    {
        var crate = MiniArt.Get(TowerArt, "crate");
        // pop scales the crate's slice borders: the crate height measured in LineHeight units,
        // clamped between MergeSlideTime and 0.5, so a crate twice LineHeight tall still uses 0.5.
        float pop = Mathf.Clamp(at.height / LineHeight, MergeSlideTime, 0.5f);
        var wasColor = GUI.color; GUI.color = new Color(wasColor.r * tint.r, wasColor.g * tint.g, wasColor.b * tint.b, wasColor.a * tint.a);
        ArtSliceSource(at, crate, new Rect(0, 0, crate.width, crate.height), 26, 26, 26, 28, pop);
        GUI.color = wasColor;
        // The side inset follows the same scale but never drops below 8 pixels.
        float inset = Mathf.Max(8f, 30f * pop);
        var well = new Rect(at.x + inset, at.y + at.height * MoleDizzy, at.width - inset * 2f, at.height * 0.68f);
        // Items that StripSwatch recognises show only a colour bar in the well; the early return
        // skips the label and the planet dot.
        if (StripSwatch(item, out var black))
        {
            Panel(well, new Color(1f, 1f, 1f, RightPopTime));
            Bar(new Rect(well.x + 3, well.y + 3, well.width - 6, well.height - 6), black);
            return;
        }
        Panel(well, new Color(SignPaper.r, SignPaper.g, SignPaper.b, 0.93f));
        var label = OrderLabel(item);
        // A value is appended after a middle dot, so label "X" with value "4" reads "X · 4"; a
        // null or empty value leaves the label alone.
        if (!string.IsNullOrEmpty(value)) label += " · " + value;
        var text = new Rect(well.x + 4, well.y + 1, well.width - 8, well.height - 2);
        if (TowerPlanetColour(item, out var body, out var ringed))
        {
            // The dot diameter is limited by both the well height and 30% of its width, so a wide,
            // short well sizes it by height.
            float d = Mathf.Min(well.height * LinkBurstLife, well.width * 0.3f);
            float rim = ringed ? d * BubbleRise : 0f;          // the label starts past the ring's tips
            var dot = new Rect(well.x + 4 + rim, well.center.y - d / 2f, d, d);
            // Saturn's ring bar is drawn before the body, so the planet disc covers the middle of
            // the bar.
            if (ringed) Bar(new Rect(dot.x - d * BubbleRise, dot.center.y - d * 0.07f, d * SplitTextBoost, d * 0.14f),
                new Color(0.86f, 0.76f, 0.52f));
            Dot(dot, body);
            // Earth gets a small green patch on its disc and Jupiter a brown band; every other
            // planet is a plain disc.
            if (item == "order.planet.earth") Dot(new Rect(dot.x + d * 0.22f, dot.y + d * 0.25f, d * 0.36f, d * 0.3f),
                new Color(0.30f, 0.66f, 0.30f));
            if (item == "order.planet.jupiter") Bar(new Rect(dot.x + d * MergeSlideTime, dot.center.y - d * 0.05f, d * 0.76f,
                d * 0.10f), new Color(0.7f, 0.50f, 0.34f));
            // past is how far the text must move right to clear the dot, any ring tip and a
            // 4-pixel gap; the text width is kept at least 10.
            float past = dot.xMax + rim + 4 - text.x;
            text = new Rect(text.x + past, text.y, Mathf.Max(10f, text.width - past), text.height);
        }
        // FitStyle gets the final text rect, after any shift for the dot, so the font fits the
        // space that is really left.
        UiText.Label(text, label, FitStyle(style, label, text));
    }

    // The planet-dot palette.
    static bool TowerPlanetColour(string item, out Color body, out bool ringed)
    {
        // ringed is set before the switch so it is assigned on every path, the default case
        // included.
        ringed = item == "order.planet.saturn";
        switch (item)
        {
            case "order.planet.mercury": body = new Color(0.62f, 0.60f, 0.58f); return true;
            case "order.planet.venus": body = new Color(0.93f, 0.82f, CardPopSeconds); return true;
            case "order.planet.earth": body = new Color(0.25f, 0.5f, 0.88f); return true;
            case "order.planet.mars": body = new Color(LinkBurstLife, 0.36f, 0.22f); return true;
            case "order.planet.jupiter": body = new Color(0.86f, 0.7f, 0.52f); return true;
            case "order.planet.saturn": body = new Color(0.92f, LinkBurstLife, 0.52f); return true;
            case "order.planet.uranus": body = new Color(0.6f, 0.86f, RightPopTime); return true;
            case "order.planet.neptune": body = new Color(DuelFlip, 0.4f, 0.86f); return true;
            // Unknown items return false with white, and TowerCrate then draws the label with no
            // dot.
            default: body = Color.white; return false;
        }
    }

    /// <summary>
    /// Flat-colour Trios board used when the art is missing: status, progress, an optional time
    /// bar, the sign, and a grid of four columns of tap targets.
    /// </summary>
    void DrawTriosPlain(Rect body, TriosGame game, ActivityController activity)
    {
        DrawStatus(new Rect(body.x, body.y, body.width, 56), activity);
        DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
        // While waiting or done, only the status and progress are shown.
        if (game.Current is TriosGame.Step.Waiting or TriosGame.Step.Done) return;
        bool picking = game.Current == TriosGame.Step.Swapping;
        bool hintOn = game.Current == TriosGame.Step.Wrong;
        bool found = game.Current == TriosGame.Step.Right;
        float y = body.y + 84;
        if (game.TimeLimit > 0 && picking)
        {
            // With TimeLeft 6 of TimeLimit 20 the ratio is 0.3 and the bar is Sun-coloured; below
            // 0.3 it turns Wrong. The 12-pixel minimum keeps a sliver visible until time is fully
            // out.
            float ratio = (float)(game.TimeLeft / game.TimeLimit);
            Panel(new Rect(body.x + 80, y, body.width - BottomLeftBlock, 12), new Color(1f, 1f, 1f, MergeSlideTime));
            if (ratio > 0) Panel(new Rect(body.x + 80, y, Mathf.Max(12f, (body.width - BottomLeftBlock) * ratio), 12), ratio < 0.3f ? Wrong : Sun);
        }
        y += CardDot;
        // After a find the sign names the trio made; otherwise it lists the family names to look
        // for.
        string sign = found ? _text.Format("trios.made", game.TrioName) : string.Join("  ·  ", game.FamilyNames);
        var signRect = new Rect(body.x + 16, y, body.width - 32, 56);
        Panel(signRect, new Color(0f, 0f, 0f, 0.35f));
        UiText.Label(signRect, sign, FitStyle(new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 40, fontStyle = FontStyle.Bold }, sign,
            new Rect(signRect.x + 12, signRect.y + 4, signRect.width - CardPad, signRect.height - 8)));
        y += 64;
        var grid = new Rect(body.x + 12, y, body.width - CardPad, Mathf.Max(240f, body.yMax - y - 10f));
        // The grid has four columns no wider than 260 and room for five rows, each capped at 170
        // upright or 110 otherwise.
        float cell = Mathf.Min((grid.width - CardPad) / 4f, 260f);
        float rowHeight = Mathf.Min((grid.height - 32f) / 5f, _upright ? 170f : 110f);
        // left centres the four cells and their total gap of CardPad inside the grid.
        float left = grid.center.x - (cell * 4 + CardPad) / 2f;
        var labels = game.Labels;
        var style = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = Mathf.RoundToInt(Mathf.Min(40f, rowHeight * 0.42f)), fontStyle = FontStyle.Bold };
        style.normal.textColor = CellInk;
        // The font follows the longest label, so nothing hyphenates or wraps into the ring.
        var worst = new GUIContent(string.Empty);
        foreach (string item in labels)
            if (item is not null && item.Length > worst.text.Length) worst.text = item;
        while (style.fontSize > 14 && style.CalcSize(worst).x > cell - 14f) style.fontSize -= 2;
        // The cursor ring appears only when touch controls are not live, since the cursor serves
        // key input.
        bool tapPicking = picking && !TouchControls.Live;
        for (int tile = 0; tile < TowerDropTap; tile++)
        {
            // Tiles fill row by row: tile 6 sits in column 2 (6 % 4) of row 1 (6 / 4), with
            // 8-pixel gaps.
            var rect = new Rect(left + (tile % 4) * (cell + 8), grid.y + (tile / 4) * (rowHeight + 8), cell, rowHeight);
            bool hinted = hintOn && (tile == game.HintA || tile == game.HintB);
            // The picked tile and the two hint tiles get a Sun ring, the keyboard cursor a white
            // one; a clear ring is skipped.
            Color ring = tile == game.Picked || hinted ? Sun : tapPicking && tile == game.Cursor ? Color.white : Color.clear;
            if (ring.a > 0) Panel(new Rect(rect.x - 4, rect.y - 4, rect.width + 8, rect.height + 8), ring);
            // Fill priority: a tile of the found trio, then the wrong pair, then the picked tile,
            // then full or faded tile colour depending on picking or hint.
            Color fill = found && game.Trio.Contains(tile) ? Done : hintOn && (tile == game.SlipA || tile == game.SlipB) ? Wrong : tile == game.Picked ? new Color(1f, 0.93f, 0.6f) : picking || hinted ? TriosTile : new Color(TriosTile.r, TriosTile.g, TriosTile.b, 0.6f);
            Panel(rect, fill);
            string item = labels[tile] ?? string.Empty;
            UiText.Label(new Rect(rect.x + 6, rect.y + 2, rect.width - 12, rect.height - 4), item, style);
            // Options are 1-based: tile 0 sends Option 1.
            if (picking) Tap(rect, new TapAction { Option = tile + 1 });
        }
    }

    /// <summary>
    /// Art version of the board. It falls back to the plain board when the tile art is missing or
    /// the backdrop fails to draw; the backdrop is tried only when the tile art exists.
    /// </summary>
    void DrawTrios(Rect body, TriosGame game, ActivityController activity)
    {
        // Without the tile art or the backdrop, the plain board stands in.
        if (MiniArt.Get(TriosArt, "tile") == null || !MiniBackdrop(body, TriosArt, "background"))
        {
            DrawTriosPlain(body, game, activity);
            return;
        }
        DrawStatusArt(body, activity);
        DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
        if (game.Current is TriosGame.Step.Waiting or TriosGame.Step.Done) return;

        // Unscaled time keeps the animations moving even when the game's time scale is paused.
        float now = Time.unscaledTime;
        // The hint step thuds as it arrives.
        if (game.Current != _triosStep)
        {
            // A step change restamps _triosStepAt, so age counts from the start of the current
            // step; the halo pulse, shake, swell, ray and hedgehog all key off it.
            _triosStep = game.Current;
            _triosStepAt = now;
            if (game.Current == TriosGame.Step.Wrong) ArtSound.Play("fx.thud", 0.6f, 1f, 0.06f);
        }
        float age = now - _triosStepAt;
        bool picking = game.Current == TriosGame.Step.Swapping;
        bool hintOn = game.Current == TriosGame.Step.Wrong;
        bool found = game.Current == TriosGame.Step.Right;

        // Once per frame: two labels that traded places start a glide, and a new pick pops.
        if (Event.current.type == EventType.Repaint)
        {
            // OnGUI also runs for layout and input events. Doing this only on Repaint plays each
            // sound once and keeps the snapshot from updating before the drawn frame compares it.
            var seen = game.Labels;
            if (_triosSeen.Length == seen.Count)
            {
                // A glide starts only when exactly two slots changed and their labels crossed. For
                // example, [A,B,C] becoming [C,B,A] gives moved 0 and other 2. A third changed
                // slot resets moved and stops the search.
                int moved = -1, other = -1;
                for (int slot = 0; slot < seen.Count; slot++)
                {
                    if (seen[slot] == _triosSeen[slot]) continue;
                    if (moved < 0) moved = slot;
                    else if (other < 0) other = slot;
                    else { moved = -1; break; }
                }
                if (moved >= 0 && other >= 0 && seen[moved] == _triosSeen[other] && seen[other] == _triosSeen[moved])
                {
                    _triosFromA = moved;
                    _triosFromB = other;
                    _triosSwapAt = now;
                    ArtSound.Play("fx.slide", 0.5f, TouchTextBoost, 0.06f);
                }
            }
            // When the label count changes, the snapshot is reallocated; that frame cannot start a
            // glide because the lengths differ.
            if (_triosSeen.Length != seen.Count) _triosSeen = new string[seen.Count];
            for (int slot = 0; slot < seen.Count; slot++) _triosSeen[slot] = seen[slot];
            // The pop plays only when Picked changes to a real tile during swapping; clearing the
            // pick to a negative value is silent.
            if (game.Picked != _triosPickedSeen && game.Picked >= 0 && picking)
                ArtSound.Play("fx.pop", 0.45f, TouchTextBoost, 0.06f);
            _triosPickedSeen = game.Picked;
        }

        float y = body.y + 74;
        string sign = found ? _text.Format("trios.made", game.TrioName) : string.Join("  ·  ", game.FamilyNames);
        // The sign is centred and at most 1100 wide; it is 96 tall upright or 66 otherwise.
        float signWidth = Mathf.Min(1100f, body.width - 60f);
        var signRect = new Rect(body.center.x - signWidth / 2f, y, signWidth, _upright ? 96 : 66);
        WoodSign(signRect, sign, 40);
        y = signRect.yMax + 12;
        // StatusBelowSign returns the y at which to continue below whatever status it places.
        y = StatusBelowSign(body, y);
        // Only timed levels show the time bar, and only while picking.
        if (game.TimeLimit > 0 && picking)
        {
            float ratio = (float)(game.TimeLeft / game.TimeLimit);
            var slat = new Rect(signRect.x + 60, y, signRect.width - 120, 12);
            Panel(new Rect(slat.x - 3, slat.y - 3, slat.width + 6, slat.height + 6), new Color(0.25f, 0.15f, 0.08f, 0.6f));
            if (ratio > 0) Panel(new Rect(slat.x, slat.y, Mathf.Max(12f, slat.width * ratio), slat.height), ratio < 0.3f ? Wrong : Sun);
        }
        y += CardDot;

        // Same grid geometry as the plain board, so tap rects line up either way.
        var grid = new Rect(body.x + 12, y, body.width - CardPad, Mathf.Max(240f, body.yMax - y - 10f));
        float cell = Mathf.Min((grid.width - CardPad) / 4f, 260f);
        float rowHeight = Mathf.Min((grid.height - 32f) / 5f, _upright ? 170f : 110f);
        float left = grid.center.x - (cell * 4 + CardPad) / 2f;
        // area is the height of five rows plus their gaps.
        float area = rowHeight * 5 + 32f;
        // A dark board behind the grid.
        Panel(new Rect(left - 12, grid.y - 10, cell * 4 + CardPad + CardPad, area + 20), new Color(0.35f, BubbleRise, 0.08f, 0.45f), shadow: true);
        var labels = game.Labels;
        var style = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = Mathf.RoundToInt(Mathf.Min(40f, rowHeight * 0.42f)), fontStyle = FontStyle.Bold };
        style.normal.textColor = SignInk;
        var worst = new GUIContent(string.Empty);
        foreach (string item in labels)
            if (item is not null && item.Length > worst.text.Length) worst.text = item;
        while (style.fontSize > 14 && style.CalcSize(worst).x > cell - CardDot) style.fontSize -= 2;

        var tile = MiniArt.Get(TriosArt, "tile");
        // Any missing tile variant falls back to the base tile art.
        var hot = MiniArt.Get(TriosArt, "tile_first") ?? tile;
        var done = MiniArt.Get(TriosArt, "tile_found") ?? tile;
        var wrong = MiniArt.Get(TriosArt, "tile_wrong") ?? tile;
        bool tapPicking = picking && !TouchControls.Live;
        // ornament scales the slice borders and the label's bottom margin: a 124-pixel row gives
        // 1, with 0.35 as the lower limit.
        float ornament = Mathf.Clamp(rowHeight / 124f, 0.35f, RightPopTime);
        // The found trio's centre, where its sparkle plays.
        Vector2 makeCenter = Vector2.zero;
        for (int slot = 0; slot < TowerDropTap; slot++)
        {
            var rect = new Rect(left + (slot % 4) * (cell + 8), grid.y + (slot / 4) * (rowHeight + 8), cell, rowHeight);
            bool hinted = hintOn && (slot == game.HintA || slot == game.HintB);
            // A pulsing halo marks the hint; the keyboard cursor gets a white one.
            Color ring = hinted ? Sun : tapPicking && slot == game.Cursor ? Color.white : Color.clear;
            if (ring.a > 0)
            {
                // The hint halo breathes between 4 and 6 pixels, about one cycle every 0.79
                // seconds (8 radians per second).
                float haloPad = hinted ? 4f + 2f * Mathf.Sin(age * 8f) : 4f;
                Panel(new Rect(rect.x - haloPad, rect.y - haloPad, rect.width + 2 * haloPad, rect.height + 2 * haloPad), ring, shadow: true);
            }
            bool structural = found && game.Trio.Contains(slot);
            // Each found tile adds its centre divided by the trio size, so with three tiles
            // makeCenter ends at their average.
            if (structural) makeCenter += rect.center / Mathf.Max(1, game.Trio.Count);
            // Art priority matches the plain board's fill order: found, wrong pair, picked, then
            // plain.
            var art = structural ? done : hintOn && (slot == game.SlipA || slot == game.SlipB) ? wrong : slot == game.Picked ? hot : tile;
            var pose = rect;
            // Swapped tiles glide from each other's places.
            float swap = Mathf.Clamp01((now - _triosSwapAt) / 0.22f);
            if (swap < 1f && (slot == _triosFromA || slot == _triosFromB))
            {
                // Each swapped tile starts from its partner's slot, so the two cross over.
                int from = slot == _triosFromA ? _triosFromB : _triosFromA;
                var source = new Vector2(left + (from % 4) * (cell + 8), grid.y + (from / 4) * (rowHeight + 8));
                float eased = Ease(swap);
                pose = new Rect(Mathf.Lerp(source.x, rect.x, eased), Mathf.Lerp(source.y, rect.y, eased)
                    - Mathf.Sin(swap * Mathf.PI) * rowHeight * BubbleRise, rect.width, rect.height);
            }
            // The wrong pair shakes.
            if (hintOn && (slot == game.SlipA || slot == game.SlipB))
                pose.x += Shake(age, 6f, 0.45f);
            // Once is keyed by the slot and the step start time, so a later found step gets a
            // fresh key.
            if (structural && Once("trios.found." + slot, _triosStepAt))
                Burst(Bits.Sparkles, rect.center, 6, 18f, Sun, LinkBurstLife);
            // The find's first instant swells the found tiles for a moment.
            if (structural)
            {
                // The swell reaches 1.08 at 0.15 seconds and is back to 1 by 0.3 seconds. It
                // replaces pose with a rect centred on the resting slot.
                float swell = 1f + 0.08f * Mathf.Sin(Mathf.Clamp01(age / 0.3f) * Mathf.PI);
                pose = new Rect(rect.center.x - rect.width * swell / 2, rect.center.y - rect.height * swell / 2, rect.width * swell, rect.height * swell);
            }
            // Outside picking, plain tiles fade back.
            var wasInk = GUI.color;
            if (!picking && !hinted && !structural && art == tile) GUI.color = new Color(wasInk.r, wasInk.g, wasInk.b, wasInk.a * 0.65f);
            ArtSliceSource(pose, art, new Rect(0, 0, art.width, art.height), CardDot, 18, CardDot, 28, ornament);
            GUI.color = wasInk;
            string item = labels[slot] ?? string.Empty;
            // The label keeps clear of the tile's lower edge.
            UiText.Label(new Rect(pose.x + 8, pose.y + 2, pose.width - 16, pose.height - 28 * ornament), item, style);
            // The tap uses the resting rect, so the target does not move with a glide, shake or
            // swell.
            if (picking) Tap(rect, new TapAction { Option = slot + 1 });
        }
        if (found && game.Trio.Count > 0)
        {
            var ray = MiniArt.Get(TriosArt, "book_sparkle");
            // Over the first second the ray grows, rises up to 0.6 of a row and fades as 1 -
            // blink²; at 0.5 seconds its alpha is 0.75.
            float blink = Mathf.Clamp01(age);
            if (ray != null)
            {
                float raySize = Mathf.Min(cell * RightPopTime, 200f) * (LinkBurstLife + 0.3f * Ease(blink));
                float rayHeight = raySize * ray.height / ray.width;
                ArtSprite(new Rect(makeCenter.x - raySize / 2f, makeCenter.y - rayHeight / 2 - blink * rowHeight * 0.6f, raySize, rayHeight), ray, new Color(1, 1, 1, 1 - blink * blink));
            }
            StarBurst(makeCenter, cell * LinkBurstLife, age, 1f, Sun);
        }
        // DrawBits comes after the tiles and ray, so what it draws lies on top of them.
        DrawBits();
        // The happy pose is used when found; if it is missing, the thinking pose is used instead.
        var hedgie = MiniArt.Get(TriosArt, found ? "hedgehog_happy" : "hedgehog_thinking") ?? MiniArt.Get(TriosArt, "hedgehog_thinking");
        if (hedgie != null)
        {
            // The height is capped at 45% of the board and at 220, and the width keeps the
            // sprite's aspect ratio.
            float height = Mathf.Min(area * 0.45f, 220f), width = height * hedgie.width / hedgie.height;
            // The hedgehog is drawn only when the free space right of the board is wider than it
            // plus 10 pixels.
            if (body.xMax - (left + cell * 4 + CardPad + 14) > width + 10)
            {
                // A found trio makes it hop; otherwise it sways gently.
                float watch = found ? Mathf.Abs(Mathf.Sin(age * 8f)) * height * 0.08f : Mathf.Sin(now * 2f) * 2f;
                // The hint tremble starts at 8 pixels and falls linearly to zero over 0.6 seconds.
                float tremble = hintOn ? Mathf.Sin(age * 30f) * Mathf.Max(0f, 1f - age / 0.6f) * 8f : 0f;
                ArtSprite(new Rect(left + cell * 4 + CardPad + CardDot + tremble, grid.y + area - height - watch, width, height), hedgie, Color.white);
            }
        }
    }

    /// <summary>
    /// Lays out the wardrobe: title banner, a sheet with two tabs and scrolling option rows, a
    /// model preview and an exit button. Clicks, drags and the scroll wheel are passed to the
    /// WardrobeMenu.
    /// </summary>
    void DrawWardrobe(float width, float height)
    {
        var menu = _player.WardrobeMenu;
        var rows = menu.Rows;
        EnsureWardrobeStyles();
        bool touch = TouchControls.Live;
        // Portrait screens stack the model above the rows.
        bool tablet = width < height * 1.05f;
        // Row pitch is 78 for touch upright, 66 for touch landscape, and 54 without touch.
        float pitch = touch ? _upright ? 78f : 66f : 54f;
        string title = _text.Get("wardrobe.title");
        string exit = _text.Get("wardrobe.exit");
        float titleWidth = _tag.CalcSize(new GUIContent(title)).x + 64;
        var banner = new Rect(width / 2f - titleWidth / 2f, CardDot, titleWidth, 58);
        Panel(banner, new Color(0.92f, 0.25f, 0.25f), shadow: true);
        UiText.Label(banner, title, _tag);
        // reserved is the lowest y across the full width that stays clear of touch controls.
        float reserved = ClearOfTouchBelow(0f, width, height - CardPad);
        Rect sheet, preview, exitRect;
        float exitW = Mathf.Max(220f, _choiceSelected.CalcSize(new GUIContent(exit)).x + 70f);
        if (tablet)
        {
            // In the stacked layout the preview sits above split and the sheet below it. The exit
            // button sits just above split.
            float split = Mathf.Max(height * 0.47f, PlacedSlotWidth);
            // The sheet is at least four rows tall even if that runs past the reserved bottom.
            sheet = new Rect(CardPad, split, width - 48f, Mathf.Max(4 * pitch, reserved - split));
            preview = new Rect(CardPad, banner.yMax + 8, width - 48f, split - banner.yMax - 84);
            exitRect = new Rect(width - CardPad - exitW, split - 72, exitW, 62);
        }
        else
        {
            // The side layout gives the sheet a column a third of the screen wide, held between
            // 420 and 600.
            float modelW = Mathf.Min(600f, Mathf.Max(420f, width * 0.33f));
            float columnBottom = ClearOfTouchBelow(32f, 32f + modelW, height - CardPad);
            sheet = new Rect(32, banner.yMax + 20, modelW, Mathf.Max(4 * pitch, columnBottom - banner.yMax - 32));
            float modelX = sheet.xMax + 20;
            // If the sheet ends left of 38% of the width, the model centres on the screen;
            // otherwise it centres in the space right of the sheet.
            float modelMid = modelX < width * 0.38f ? width / 2f : (modelX + width) / 2f;
            // The model's half-width is at least 80 and no more than the room between the sheet
            // and 20 pixels from the right edge.
            float modelHalf = Mathf.Max(80, Mathf.Min(modelMid - modelX, width - 20 - modelMid));
            // The bottom is cleared across the wider of the model and the exit button, so neither
            // overlaps touch controls.
            float modelBottom = ClearOfTouchBelow(modelMid - Mathf.Max(modelHalf, exitW / 2), modelMid + Mathf.Max(modelHalf, exitW / 2), height - CardPad);
            preview = new Rect(modelMid - modelHalf, banner.yMax + 10, modelHalf * 2, modelBottom - banner.yMax - 100);
            exitRect = new Rect(modelMid - exitW / 2, modelBottom - 72, exitW, 64);
        }
        // ModelView holds the preview as fractions of the screen width and height.
        menu.ModelView = new Rect(preview.x / width, preview.y / height, preview.width / width, preview.height / height);
        // Dragging the mouse over the model spins it.
        var slates = Event.current;
        if (!touch && slates.type == EventType.MouseDrag && slates.button == 0 && preview.Contains(slates.mousePosition))
        {
            menu.Spin(-slates.delta.x * LinkBurstLife);
            // Using the event stops other controls from also acting on this drag.
            slates.Use();
        }
        Panel(exitRect, Sun, shadow: true);
        UiText.Label(exitRect, exit, _wardrobeValueLit);
        // Each control returns at once when its Button reports true, so nothing more is drawn
        // against a menu that just changed.
        if (Button(exitRect, menu.Close)) return;
        Panel(sheet, Ink, shadow: true);
        var paper = new Rect(sheet.x + 20, sheet.y + 18, sheet.width - 40, sheet.height - OptionChipSize);
        var sections = new Rect(paper.x, paper.y, paper.width, pitch);
        float cutW = (sections.width - 12) / 2;
        for (int side = 0; side < 2; side++)
        {
            var tab = side == 0 ? WardrobeMenu.Tab.Looks : WardrobeMenu.Tab.Gear;
            bool active = menu.Current == tab;
            var cut = new Rect(sections.x + side * (cutW + 12), sections.y, cutW, sections.height);
            // Selection index 0 means the tabs have focus, so row drawing starts from index 1.
            bool picked = menu.Selected == 0;  // the tabs hold the focus at 0
            // The active tab is white when focused, Sun otherwise; inactive tabs are translucent,
            // a little brighter while the tabs hold focus.
            Panel(cut, active ? picked ? Color.white : Sun : new Color(1, 1, 1, picked ? 0.18f : 0.10f));
            string label = _text.Get(side == 0 ? "wardrobe.tab_looks" : "wardrobe.tab_gear");
            // The arrow marks show that left and right switch tabs from the keyboard.
            if (active && picked && !touch) label = "‹  " + label + "  ›";
            UiText.Label(cut, label, active ? _wardrobeValueLit : _wardrobeValue);
            if (Button(cut, () => menu.ShowTab(tab))) return;
        }
        // The hint sits at the sheet's foot.
        var hint = new GUIContent(TouchControls.Pick(_text, "wardrobe.hint"));
        _wardrobeHint.fontSize = _small.fontSize;
        // The hint band grows with its wrapped text but is capped at 120 pixels.
        float bandH = Mathf.Min(_wardrobeHint.CalcHeight(hint, paper.width), 120f);
        UiText.Label(new Rect(paper.x, paper.yMax - bandH, paper.width, bandH), hint, _wardrobeHint);
        // The bottom 48 pixels above the hint are left for the scroll chips.
        float rowsTop = sections.yMax + 14, rowsBottom = paper.yMax - bandH - 48;
        int last = rows.Count - 1;
        // With 400 pixels free and pitch 54, capacity is floor(408 / 62) = 6; at least 2 rows
        // always fit.
        int capacity = Mathf.Max(2, Mathf.FloorToInt((rowsBottom - rowsTop + 8) / (pitch + 8)));
        int visible = Mathf.Min(last, capacity);
        int first = 1;
        if (visible < last)  // scroll so the selection stays near the middle
            first = Mathf.Clamp(menu.Selected - (visible - 1) / 2, 1, rows.Count - visible);
        int end = first + visible - 1;
        float sway = Mathf.Sin(Time.unscaledTime * 5f) * 3f;
        float arrowW = touch ? pitch * 1.1f : pitch * 0.95f;
        for (int line = 0; line < visible; line++)
        {
            int index = first + line;
            var row = rows[index];
            bool on = index == menu.Selected;
            var rect = new Rect(paper.x, rowsTop + line * (pitch + 8), paper.width, pitch);
            Panel(rect, on ? Sun : new Color(1, 1, 1, 0.08f));
            var wasStyle = on ? _choiceSelected : _choice;
            // Info rows show only their text, in the small style unless selected, and take no
            // clicks.
            if (row.Kind == WardrobeMenu.RowKind.Info)
            {
                UiText.Label(new Rect(rect.x + 20, rect.y, rect.width - 40, rect.height), _text.Get(row.LabelKey),
                    on ? wasStyle : _small);
                continue;
            }
            var labelMeasure = new GUIContent(_text.Get(row.LabelKey));
            // The label takes 42% of the row but grows to fit its text plus 36 pixels of margin,
            // up to CardPopSeconds of the row.
            float labelW = Mathf.Clamp(rect.width * 0.42f, 20 + wasStyle.CalcSize(labelMeasure).x + 16, rect.width * CardPopSeconds);
            UiText.Label(new Rect(rect.x + 20, rect.y, labelW - 20, rect.height), labelMeasure, wasStyle);
            var band = new Rect(rect.x + labelW, rect.y, rect.width - labelW, rect.height);
            var prevCell = new Rect(band.x, band.y + 4, arrowW, band.height - 8);
            var nextCell = new Rect(band.xMax - arrowW - 6, band.y + 4, arrowW, band.height - 8);
            var valueCut = new Rect(prevCell.xMax, band.y, nextCell.x - prevCell.xMax, band.height);
            // On the selected row the arrows sway outward by up to 3 pixels.
            float nudge = on ? sway : 0f;
            Panel(new Rect(prevCell.x - nudge, prevCell.y, prevCell.width, prevCell.height),
                on ? Ink : new Color(1, 1, 1, MoleDizzy));
            Panel(new Rect(nextCell.x + nudge, nextCell.y, nextCell.width, nextCell.height),
                on ? Ink : new Color(1, 1, 1, MoleDizzy));
            UiText.Label(new Rect(prevCell.x - nudge, prevCell.y, prevCell.width, prevCell.height), "‹", _wardrobeArrow);
            UiText.Label(new Rect(nextCell.x + nudge, nextCell.y, nextCell.width, nextCell.height), "›", _wardrobeArrow);
            UiText.Label(valueCut, _text.Get(row.ValueKey), on ? _wardrobeValueLit : _wardrobeValue);
            // The left arrow steps back; the rest of the row steps forward.
            if (Button(new Rect(prevCell.x - 4, rect.y, prevCell.width + 8, rect.height), () => menu.Press(index, -1))) return;
            if (Button(new Rect(rect.x, rect.y, prevCell.x - 4 - rect.x, rect.height), () => menu.Press(index, 1))) return;
            if (Button(new Rect(prevCell.xMax + 4, rect.y, rect.xMax - prevCell.xMax - 4, rect.height), () => menu.Press(index, 1))) return;
        }
        // footer sits 4 pixels below the last visible row.
        float footer = rowsTop + visible * (pitch + 8) - 8 + 4;
        // The chips move the selection one past the visible window, which scrolls it; they appear
        // only when rows lie beyond that edge.
        if (end < rows.Count - 1 && ScrollChip(new Rect(paper.xMax - 56, footer, 56, PictureNameHeight), "v", () => menu.Select(Mathf.Min(rows.Count - 1, end + 1)))) return;
        if (first > 1 && ScrollChip(new Rect(paper.xMax - 120, footer, 56, PictureNameHeight), "^", () => menu.Select(Mathf.Max(1, first - 1)))) return;
        // The mouse wheel over the sheet moves the selection.
        if (!touch && slates.type == EventType.ScrollWheel && sheet.Contains(slates.mousePosition))
        {
            // Wheel down moves the selection forward one row; any other wheel delta moves it back.
            menu.MoveSelection(slates.delta.y > 0 ? 1 : -1);
            slates.Use();
        }
    }

    /// <summary>
    /// Draws a Sun-coloured chip with an arrow glyph and returns whether its button fired the
    /// action.
    /// </summary>
    bool ScrollChip(Rect rect, string arrow, System.Action act)
    {
        Panel(rect, Sun, shadow: true);
        UiText.Label(rect, arrow, _wardrobeValueLit);
        return Button(rect, act);
    }
}
