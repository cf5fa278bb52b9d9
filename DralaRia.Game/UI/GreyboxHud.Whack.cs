/*
 * Draws the whack-a-mole minigame inside the HUD, with an art version and a flat-panel version.
 * DrawWhack uses the art version when the sign, hole and backdrop art are found, and otherwise
 * hands the same game and body to DrawWhackPlain. Before drawing the cells, DrawWhack calls
 * TrackWhack, which compares each cell's mole with the one seen on the last repaint. From that
 * comparison it plays pop and hit sounds and keeps a hit mole's item for its knock-down animation.
 * Each cell registers a tap target, and a hammer picture follows the mouse over the field. The
 * other members wire the HUD to its services, and Update runs toasts, the doorway see-through fade
 * and the help panel's show and hide rules.
 */
using System;
using DralaRia.Content;
using DralaRia.Core;
using DralaRia.Game.Controls;
using DralaRia.Game.Interaction;
using DralaRia.Game.Player;
using DralaRia.Game.World;
using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.Order;
using DralaRia.MiniGames.Whack;
using DralaRia.Missions.Runtime;
using UnityEngine;

namespace DralaRia.Game.UI;

public sealed partial class GreyboxHud : MonoBehaviour
{
    /// <summary>
    /// Returns true only when a left mouse-down falls inside rect during this event. Under touch
    /// controls it registers a tap target that runs act and returns false, so callers never get
    /// true on touch.
    /// </summary>
    private static bool Button(Rect rect, Action act)
    {
        if (TouchControls.Live)
        {
            // On a touch screen the button is a tap target instead.
            Tap(rect, new TapAction { Run = act });
            return false;
        }

        // The click is used up so nothing drawn after the button sees it again.
        Event e = Event.current;
        if (e.type != EventType.MouseDown || e.button != 0 || !rect.Contains(e.mousePosition))
        {
            return false;
        }

        e.Use();
        act();
        return true;
    }

    /// <summary>
    /// All four wardrobe styles are built together, once, the first time _wardrobeValue is null,
    /// from _choice, _choiceSelected and _small. The font sizes below are reapplied on every call;
    /// for example, a selected size of 30 gives an arrow size of 39.
    /// </summary>
    private void EnsureWardrobeStyles()
    {
        if (_wardrobeValue == null)
        {
            _wardrobeValue = new GUIStyle(_choice)
            {
                alignment = TextAnchor.MiddleCenter,
                clipping = TextClipping.Clip,
            };
            _wardrobeValueLit = new GUIStyle(_choiceSelected)
            {
                alignment = TextAnchor.MiddleCenter,
                clipping = TextClipping.Clip,
            };
            _wardrobeArrow = new GUIStyle(_choiceSelected)
            {
                alignment = TextAnchor.MiddleCenter,
            };
            _wardrobeHint = new GUIStyle(_small)
            {
                wordWrap = true,
                alignment = TextAnchor.LowerCenter,
            };
        }

        // The wardrobe's words follow the size the choice buttons have now.
        _wardrobeValue.fontSize = _choice.fontSize;
        _wardrobeValueLit.fontSize = _choiceSelected.fontSize;
        _wardrobeArrow.fontSize = Mathf.RoundToInt(_choiceSelected.fontSize * 1.3f);
        _wardrobeArrow.normal.textColor = Color.white;
    }

    /// <summary>
    /// Lays the view out top to bottom: status strip, progress, prompt panel, the count left, an
    /// optional timer bar, then a 3×3 field of mole cells filling the rest. Nothing below the
    /// progress is drawn without a round, or while the game is Waiting or Done.
    /// </summary>
    private void DrawWhackPlain(Rect body, DralaRia.MiniGames.Whack.WhackGame game, ActivityController activity)
    {
        DrawStatus(new Rect(body.x, body.y, body.width, 56), activity);
        DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);

        CatchRound round = game.Round;
        if (round == null || game.Current == DralaRia.MiniGames.Whack.WhackGame.Step.Waiting ||
            game.Current == DralaRia.MiniGames.Whack.WhackGame.Step.Done)
        {
            return;
        }

        if (_catchAsk == null)
        {
            // _catchAsk is created once and reused. Its 38-point size is what the label is fitted
            // from, while the box height is estimated at 28 points.
            _catchAsk = new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
        }

        bool choosing = game.Current == DralaRia.MiniGames.Whack.WhackGame.Step.Hitting;

        float y = body.y + 70;

        // The prompt — the word or picture that says what to hit this round.
        string ask = Resolve(game.PromptKey, round.PromptArgs);
        // The prompt box starts at 120 tall upright or 84 otherwise. It grows to the wrapped
        // text's height plus 20, capped at 220 or 130, and never shrinks below its starting
        // height.
        Rect top = new Rect(body.x + 30, y, body.width - 60, _upright ? 120 : 84);

        GUIStyle askStyle = new GUIStyle(_catchAsk) { fontSize = 28 };
        top.height = Mathf.Max(top.height, Mathf.Min(askStyle.CalcHeight(new GUIContent(ask ?? string.Empty), top.width - 32) + 20,
                                                     _upright ? 220 : 130));
        Panel(new Rect(top.x - 5, top.y - 5, top.width + 10, top.height + 10), Sun, true);
        Panel(top, Ink, false);
        Rect interior = new Rect(top.x + 16, top.y + 4, top.width - 32, top.height - 8);
        UiText.Label(interior, ask, FitStyle(_catchAsk, ask, interior));
        y = top.yMax + 12;

        if (choosing)
        {
            UiText.Label(new Rect(body.x + 30, y, body.width - 60, 30),
                         _text.Format("catch.left", game.Left),
                         new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter });
        }
        // The 34-pixel row is reserved even when the count is hidden, so the field keeps its place
        // across steps.
        y += 34;

        // The clock in this game is a line across the top, above the mole squares.
        if (game.TimeLimit > 0)
        {
            // The fill is TimeLeft over TimeLimit; 5 seconds left of 20 gives 0.25, below 0.3, so
            // the bar turns Wrong. While any time remains, the fill is at least 12 pixels wide.
            float fraction = (float)(game.TimeLeft / game.TimeLimit);
            Panel(new Rect(body.x + 80, y, body.width - 160, 12), new Color(1, 1, 1, 0.12f), false);
            if (fraction > 0)
            {
                Panel(new Rect(body.x + 80, y, Mathf.Max(12, (body.width - 160) * fraction), 12), fraction < 0.3f ? Wrong : Sun,
                      false);
            }

            y += 20;
        }

        // The field runs to 6 pixels above the body's bottom but is never shorter than 200, so on
        // a short body it can extend past the bottom.
        Rect field = new Rect(body.x + 20, y, body.width - 40, Mathf.Max(200, body.yMax - y - 6));
        Panel(field, WhackField, true);

        const int columns = 3, rows = 3;
        float cellWidth = field.width / columns, cellHeight = field.height / rows;
        // The hover highlight is for mouse play only; touch play draws no selected cell.
        bool hitting = choosing && !TouchControls.Live;

        for (int cell = 0; cell < rows * columns; cell++)
        {
            // Cells run row by row. Cell 4 is column 4 % 3 = 1 and row 4 / 3 = 1, the middle
            // square.
            Rect cellRect = new Rect(field.x + cell % columns * cellWidth, field.y + cell / columns * cellHeight, cellWidth, cellHeight);
            Vector2 center = new Vector2(cellRect.x + cellWidth * 0.5f, cellRect.y + cellHeight * 0.5f);
            // The hole's top is 30% of the cell height above the cell's bottom, and the hole is
            // 80% of the cell wide and 22% of it tall.
            Rect hole = new Rect(cellRect.x + cellWidth * 0.1f, cellRect.yMax - cellHeight * 0.3f, cellWidth * 0.8f,
                                 cellHeight * 0.22f);

            // The cell the pointer is on is highlighted.
            if (hitting && cell == game.Selected)
            {
                Panel(new Rect(cellRect.x + 5, cellRect.y + 5, cellRect.width - 10, cellRect.height - 10),
                      new Color(Sun.r, Sun.g, Sun.b, 0.55f), false);
            }

            Panel(hole, WhackHole, false);

            DralaRia.MiniGames.Whack.Mole mole = game.Moles[cell];
            if (mole != null)
            {
                float age = (float)mole.Age;
                // For a mole with Up 1.0, lift below is min(0.5, 5.05) = 0.5 at Age 0.09 and
                // min(5.3, 0.28) = 0.28 at Age 0.95. Outside the Hitting step, lift is held at 1.
                float up = (float)mole.Up;

                // A mole rises and sinks over 0.18 s at each end of its time up.
                float lift = choosing
                    ? Mathf.Clamp01(Mathf.Min(age / 0.18f, (up - age) / 0.18f))
                    : 1;

                float width = cellWidth * 0.84f, height = Mathf.Min(cellHeight * 0.6f, _upright ? 120 : 100);
                // The box rises from 6 pixels below the hole's top by its height times lift. Its
                // drawn height never falls below 12%, so a sinking mole keeps a sliver showing.
                Rect box = new Rect(center.x - width * 0.5f, hole.y + 6 - height * lift, width, height * Mathf.Max(0.12f, lift));
                // The mark colours the box's outer panel: Wrong for the cell named by
                // game.Mistake, brown for every other cell.
                Color mark = cell == game.Mistake ? Wrong : new Color(0.45f, 0.3f, 0.16f);

                // The peg is cut to the lip — it stops where the box sinks behind it.
                Bar(new Rect(box.center.x - 5, box.yMax - 2, 10, Mathf.Max(0, hole.center.y - box.yMax + 2)), new Color(0.45f, 0.3f, 0.16f));

                // Below a lift of 0.6 only a blank box is drawn, so no label is squeezed into a
                // barely risen mole.
                if (lift > 0.6f)
                {
                    Panel(new Rect(box.x - 5, box.y - 5, box.width + 10, box.height + 10), mark, true);
                    Panel(box, new Color(0.97f, 0.95f, 0.86f, 0.98f), false);

                    Rect inside = new Rect(box.x + 8, box.y + 3, box.width - 16, box.height - 6);
                    // mole.Item is used directly as the index into round.Fish for the label.
                    string item = round.Fish[mole.Item].Label;
                    if (_whackText == null)
                    {
                        _whackText = new GUIStyle(_resultTitle) { wordWrap = true, alignment = TextAnchor.MiddleCenter };
                    }

                    // The font starts at 62% of the box height, clamped to 22–72; a 100-pixel box
                    // starts at 62. The loop then drops 2 points at a time while the wrapped text
                    // is too tall or the first word alone is too wide, stopping once the size is
                    // 18 or less.
                    GUIStyle label = new GUIStyle(_whackText) { fontSize = Mathf.Clamp(Mathf.RoundToInt(box.height * 0.62f), 22, 72) };
                    while (label.fontSize > 18 && (label.CalcHeight(new GUIContent(item), inside.width) > inside.height ||
                                                   label.CalcSize(new GUIContent(item.Split(' ')[0])).x > inside.width))
                    {
                        label.fontSize -= 2;
                    }

                    label.normal.textColor = CellInk;
                    UiText.Label(inside, item, label);
                }
                else
                {
                    Panel(box, new Color(0.97f, 0.95f, 0.86f, 0.98f), false);
                }
            }

            // This grass strip over the hole's lower half is drawn after the mole, so it covers
            // the bottom of the box and the peg.
            Panel(new Rect(hole.x, hole.center.y, hole.width, hole.height / 2), new Color(0.28f, 0.52f, 0.27f), false);

            if (choosing)
            {
                // Tap options are one-based: cell 0 registers option 1 and cell 8 registers option
                // 9.
                Tap(new Rect(cellRect.x + 4, cellRect.y + 4, cellRect.width - 8, cellRect.height - 8), new TapAction { Option = cell + 1 });
            }
        }
    }

    // Whack a Mole with its art. Without the sign, the hole or the backdrop it
    // falls back to DrawWhackPlain.
    private void DrawWhack(Rect body, DralaRia.MiniGames.Whack.WhackGame game, ActivityController activity)
    {
        // MiniBackdrop's result also decides the fallback, and it is only called once both sprites
        // have been found.
        if (MiniArt.Get(WhackArt, "mole_sign") == null || MiniArt.Get(WhackArt, "hole") == null ||
            !MiniBackdrop(body, WhackArt, "background"))
        {
            // Passing false here, and on the early return below, matches what DrawWhackHammer
            // passes when no hammer is drawn.
            HideArtCursor(false);
            DrawWhackPlain(body, game, activity);
            return;
        }

        DrawStatus(new Rect(body.x, body.y, body.width, 56), activity);
        DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);

        CatchRound round = game.Round;
        if (round == null || game.Current == DralaRia.MiniGames.Whack.WhackGame.Step.Waiting ||
            game.Current == DralaRia.MiniGames.Whack.WhackGame.Step.Done)
        {
            HideArtCursor(false);
            return;
        }

        float now = Time.unscaledTime;
        // _whackStep and _whackStepAt hold the last seen step and when it began, in unscaled time.
        // Entering Wrong plays the boing once, and entering Hitting clears the bits left from
        // earlier bursts. The Wrong start time later drives the mistake mole's shake and its wham.
        if (game.Current != _whackStep)
        {
            _whackStep = game.Current;
            _whackStepAt = now;
            if (game.Current == DralaRia.MiniGames.Whack.WhackGame.Step.Wrong)
            {
                ArtSound.Play("fx.boing", 0.9f, 0.7f, 0.06f);
            }

            if (game.Current == DralaRia.MiniGames.Whack.WhackGame.Step.Hitting)
            {
                ClearBits();
            }
        }

        // This runs before the cells are drawn because it fills _whackGoneItem and _whackGoneAt,
        // which the knock-down animation reads in this same pass.
        TrackWhack(game, now);

        bool choosing = game.Current == DralaRia.MiniGames.Whack.WhackGame.Step.Hitting;
        bool wrong = game.Current == DralaRia.MiniGames.Whack.WhackGame.Step.Wrong;

        float y = body.y + 74;

        // The prompt hangs on a wooden sign.
        string ask = Resolve(game.PromptKey, round.PromptArgs) ?? string.Empty;
        // The sign is at most 1100 wide. Its height is the wrapped prompt's height plus 20, held
        // between 120 and 220 upright, or between 80 and 130 otherwise.
        float signWidth = Mathf.Min(1100, body.width - 60);
        GUIStyle askStyle = new GUIStyle(_resultTitle) { fontSize = 28, wordWrap = true };
        float signHeight = Mathf.Max(_upright ? 120 : 80,
                                     Mathf.Min(askStyle.CalcHeight(new GUIContent(ask), signWidth - 32) + 20, _upright ? 220 : 130));
        Rect sign = new Rect(body.center.x - signWidth / 2, y, signWidth, signHeight);
        WoodSign(sign, ask, 34);
        y = sign.yMax + 12;

        if (choosing)
        {
            OutlinedLabel(new Rect(body.x + 30, y, body.width - 60, 30), _text.Format("catch.left", game.Left), 24, Color.white);
        }
        y += 34;

        if (game.TimeLimit > 0)
        {
            float fraction = (float)(game.TimeLeft / game.TimeLimit);
            // The track is inset 60 pixels from each side of the sign, so it is centred under the
            // sign rather than spanning the body.
            Rect track = new Rect(sign.x + 60, y, sign.width - 120, 12);
            Panel(new Rect(track.x - 3, track.y - 3, track.width + 6, track.height + 6), new Color(0.2f, 0.12f, 0.08f, 0.7f), false);
            if (fraction > 0)
            {
                Panel(new Rect(track.x, track.y, Mathf.Max(12, track.width * fraction), track.height), fraction < 0.3f ? Wrong : Sun,
                      false);
            }

            y += 20;
        }

        Rect field = new Rect(body.x + 20, y, body.width - 40, Mathf.Max(200, body.yMax - y - 6));

        const int columns = 3, rows = 3;
        float cellWidth = field.width / columns, cellHeight = field.height / rows;

        // The mole picture is 384 × 326 and the hole 384 × 214.
        float moleWidth = Mathf.Min(cellWidth * 0.92f, cellHeight * 0.8f * 384f / 326f, 420);
        float moleHeight = moleWidth * 326f / 384f;
        // The hole is 98% of the mole's width at the hole picture's aspect; with the 188.5 example
        // it is about 184.7 by 102.9.
        float holeWidth = moleWidth * 0.98f;
        float holeHeight = holeWidth * 214f / 384f;
        Texture2D lip = MiniArt.Get(WhackArt, "hole_lip");
        Texture2D holeArt = MiniArt.Get(WhackArt, "hole");
        bool hitting = choosing && !TouchControls.Live;

        // Any mouse-down inside the field only starts the hammer's swing picture and the swish. No
        // cell is chosen here.
        if (hitting && Event.current.type == EventType.MouseDown && field.Contains(Event.current.mousePosition))
        {
            _whackSwingAt = now;
            ArtSound.Play("fx.swish", 0.5f, 1.3f, 0.06f);
        }

        if (_whackText == null)
        {
            _whackText = new GUIStyle(_resultTitle) { wordWrap = true, alignment = TextAnchor.MiddleCenter };
        }

        Texture2D tuft = MiniArt.Get(WhackArt, "grass_tuft");
        Texture2D dirt = MiniArt.Get(WhackArt, "dirt_pile");

        // Grass and dirt beside the holes, where the cells leave room for them.
        for (int cell = 0; cell < rows * columns; cell++)
        {
            Rect cellRect = new Rect(field.x + cell % columns * cellWidth, field.y + cell / columns * cellHeight, cellWidth, cellHeight);
            // margin is the free width on either side of the hole, and decorations are skipped
            // when it is under 22% of the hole width. A 300-wide cell with a 184.7 hole leaves
            // 57.65, above 40.6, so a decoration of min(51.9, 66.5) = 51.9 is drawn.
            float margin = (cellWidth - holeWidth) / 2;
            if (margin < holeWidth * 0.22f)
            {
                continue;
            }

            float size = Mathf.Min(margin * 0.9f, holeWidth * 0.36f);
            // Even cells get a grass tuft at the left and odd cells a dirt pile at the right. An
            // even cell also gets dirt when the tuft picture is missing.
            if (cell % 2 == 0 && tuft != null)
            {
                ArtSprite(new Rect(cellRect.x + margin * 0.05f, cellRect.yMax - size * 0.75f, size, size * 176f / 283f), tuft, Color.white);
            }
            else if (dirt != null)
            {
                ArtSprite(new Rect(cellRect.xMax - margin * 0.05f - size, cellRect.yMax - size * 0.5f, size, size * 120f / 282f), dirt,
                          Color.white);
            }
        }

        for (int cell = 0; cell < rows * columns; cell++)
        {
            Rect cellRect = new Rect(field.x + cell % columns * cellWidth, field.y + cell / columns * cellHeight, cellWidth, cellHeight);
            // The hole is centred in the cell and ends 3% of the cell height above the cell's
            // bottom.
            Rect hole = new Rect(cellRect.center.x - holeWidth / 2, cellRect.yMax - holeHeight - cellHeight * 0.03f, holeWidth, holeHeight);

            if (hitting && cell == game.Selected)
            {
                // The highlight's alpha pulses between 0.4 and 0.8, following the sine of six
                // times the time.
                Panel(new Rect(hole.x - 12, hole.y - 10, hole.width + 24, hole.height + 20),
                      new Color(Sun.r, Sun.g, Sun.b, 0.6f + 0.2f * Mathf.Sin(now * 6)), false);
            }

            ArtSprite(hole, holeArt, Color.white);

            DralaRia.MiniGames.Whack.Mole mole = game.Moles[cell];
            string pose = null;
            float lift = 0;
            int item = -1;
            float squash = 0;
            if (mole != null)
            {
                float age = (float)mole.Age;
                if (choosing)
                {
                    squash = age < 0.18f ? 0.12f : 0.12f * Wobble(age - 0.18f, 3, 7);
                }

                float up = (float)mole.Up;
                lift = choosing ? Mathf.Clamp01(Mathf.Min(age / 0.18f, (up - age) / 0.18f)) : 1;
                item = mole.Item;
                // Only the mole in the Mistake cell during Wrong shows the sad pose; every other
                // live mole holds its sign.
                pose = wrong && cell == game.Mistake ? "mole_sad" : "mole_sign";
            }
            else if (_whackGoneItem[cell] >= 0)
            {
                // A mole that was hit stays a moment, dizzy and then happy, and sinks.
                float since = now - _whackGoneAt[cell];
                // For half a second after a hit the mole is dizzy under 0.16 s and happy after
                // that. It stays fully up for 0.25 s and then sinks linearly, so at 0.375 s the
                // lift is 0.5.
                if (since < 0.5f)
                {
                    item = _whackGoneItem[cell];
                    pose = since < 0.16f ? "mole_dizzy" : "mole_happy";
                    lift = since < 0.25f ? 1 : 1 - (since - 0.25f) / 0.25f;
                    squash = -0.22f * Wobble(since, 3, 6);
                }
            }

            // At lift 1 the mole's top is 95% of its height above the point 62% down the hole. At
            // lift 0 its top sits at that point and the clip below hides it.
            Rect moleRect = new Rect(cellRect.center.x - moleWidth / 2, hole.y + holeHeight * 0.62f - moleHeight * 0.95f * lift,
                                     moleWidth, moleHeight);
            // Squash keeps the bottom edge fixed. Positive squash makes the mole taller and
            // narrower, negative squash (the hit case) shorter and wider. With 0.12, a 188.5 by
            // 160 mole becomes about 168.3 wide and 179.2 tall.
            if (squash != 0)
            {
                float bottom = moleRect.yMax;
                float width = moleWidth / (1 + squash);
                float height = moleHeight * (1 + squash);
                moleRect = new Rect(cellRect.center.x - width / 2, bottom - height, width, height);
            }

            if (wrong && cell == game.Mistake)
            {
                // The mistake mole is shaken sideways, timed from when the Wrong step began.
                moleRect.x += Shake(now - _whackStepAt, moleWidth * 0.04f, 0.45f);
            }

            // A mole is drawn only with a pose, a lift over 0.01 and an item inside round.Fish.
            if (pose != null && lift > 0.01f && item >= 0 && item < round.Fish.Count)
            {
                // The mole is cut off at the hole's rim, so it comes up out of it.
                float rim = hole.y + holeHeight * 0.66f;
                // The clip's bottom is the rim, so nothing below it shows. It reaches 20 pixels
                // past the mole on each side or spans the whole cell, whichever is wider.
                // BeginGroup makes drawing until EndGroup relative to the clip, which is why local
                // is moleRect less the clip's corner.
                Rect clip = new Rect(Mathf.Min(moleRect.x - 20, cellRect.x), moleRect.y - 30,
                                     Mathf.Max(moleRect.width + 40, cellRect.width), rim - (moleRect.y - 30));
                GUI.BeginGroup(clip);
                Rect local = new Rect(moleRect.x - clip.x, moleRect.y - clip.y, moleRect.width, moleRect.height);
                ArtSprite(local, MiniArt.Get(WhackArt, pose) ?? MiniArt.Get(WhackArt, "mole_sign"), Color.white);

                // The sign the mole holds; a card wider than the sign is laid over it.
                Rect card = new Rect(local.x + local.width * 0.09f, local.y + local.height * 0.085f, local.width * 0.825f,
                                     local.height * 0.24f);
                // The card widens to 1.45 times the mole width, capped at the clip width less 8,
                // but only when that is more than 8 pixels wider than the pictured sign. It then
                // also grows a quarter taller upward and gets its own wood and paper panels.
                float cardWidth = Mathf.Min(clip.width - 8, Mathf.Max(card.width, moleWidth * 1.45f));
                if (cardWidth > card.width + 8)
                {
                    float grow = card.height * 0.25f;
                    card = new Rect(local.center.x - cardWidth / 2, card.y - grow, cardWidth, card.height + grow);
                    Panel(new Rect(card.x - 5, card.y - 5, card.width + 10, card.height + 10), SignWood, true);
                    Panel(card, SignPaper, false);
                }

                if (pose == "mole_sad")
                {
                    // The sad mole's card gets a 4-pixel frame in Wrong, built from four bars set
                    // 6 pixels out at the sides and 4 at the top and bottom.
                    Rect frame = new Rect(card.x - 6, card.y - 4, card.width + 12, card.height + 8);
                    Bar(new Rect(frame.x, frame.y, frame.width, 4), Wrong);
                    Bar(new Rect(frame.x, frame.yMax - 4, frame.width, 4), Wrong);
                    Bar(new Rect(frame.x, frame.y, 4, frame.height), Wrong);
                    Bar(new Rect(frame.xMax - 4, frame.y, 4, frame.height), Wrong);
                }

                string text = round.Fish[item].Label ?? string.Empty;
                // The label is fitted as in the plain view, but starting from 70% of the card
                // height clamped to 18–64, and shrinking to a floor of 14.
                GUIStyle label = new GUIStyle(_whackText) { fontSize = Mathf.Clamp(Mathf.RoundToInt(card.height * 0.7f), 18, 64) };
                while (label.fontSize > 14 && (label.CalcHeight(new GUIContent(text), card.width) > card.height ||
                                               label.CalcSize(new GUIContent(text.Split(' ')[0])).x > card.width))
                {
                    label.fontSize -= 2;
                }

                label.normal.textColor = pose == "mole_sad" ? new Color(0.55f, 0.08f, 0.08f) : SignInk;
                UiText.Label(card, text, label);
                // This EndGroup pairs with the BeginGroup above; both sit inside the same if, so a
                // mole that isn't drawn opens no group.
                GUI.EndGroup();
            }

            if (lip != null)
            {
                // The lip keeps its texture's aspect at the hole's width. It is drawn over the
                // mole after it, lined up with the hole's bottom.
                float lipHeight = holeWidth * lip.height / lip.width;
                ArtSprite(new Rect(hole.x, hole.yMax - lipHeight, holeWidth, lipHeight), lip, Color.white);
            }

            // The wham of a hit, or of the wrong mole, for 0.4 s.
            bool missed = wrong && cell == game.Mistake;
            // hitAge is the time since the hit for an empty cell with a kept item, or the time
            // since the Wrong step for the mistake cell. Any other cell gets -1, which skips the
            // effect.
            float hitAge = mole == null && _whackGoneItem[cell] >= 0 ? now - _whackGoneAt[cell]
                : missed ? now - _whackStepAt : -1;
            if (hitAge >= 0 && hitAge < 0.4f)
            {
                float t = hitAge / 0.4f;
                // The burst is 0.55 plus 0.35 × Ease(t) of the mole width, and its alpha falls as
                // 1 − t², so it is 0.75 at t = 0.5. A miss tints green and blue down to 0.6.
                float burst = moleWidth * (0.55f + 0.35f * Ease(t));
                Vector2 at = new Vector2(moleRect.center.x, hole.y + holeHeight * 0.62f - moleHeight * 0.8f);
                ArtSprite(new Rect(at.x - burst * 0.62f, at.y - burst / 2, burst * 1.25f, burst), MiniArt.Get(WhackArt, "wham_burst"),
                          new Color(1, missed ? 0.6f : 1, missed ? 0.6f : 1, 1 - t * t));
                if (!missed)
                {
                    StarBurst(at, moleWidth * 0.55f, hitAge, 0.6f, Sun);
                }

                // Once gets a key per cell and the hit's start time, which together identify this
                // particular hit for the dust and sparkle bursts.
                if (Once("whack.hit." + cell, mole == null && _whackGoneItem[cell] >= 0 ? _whackGoneAt[cell] : _whackStepAt))
                {
                    Burst(Bits.Dust, new Vector2(hole.center.x, hole.y + holeHeight * 0.5f), 8, moleWidth * 0.14f,
                          new Color(0.62f, 0.45f, 0.3f), moleWidth / 160f);
                    Burst(Bits.Sparkles, at, 6, Mathf.Max(10, moleWidth * 0.08f), Sun, moleWidth / 200f);
                }
            }

            if (choosing)
            {
                Tap(new Rect(cellRect.x + 4, cellRect.y + 4, cellRect.width - 8, cellRect.height - 8), new TapAction { Option = cell + 1 });
            }
        }

        // Bits and the hammer come after all cells, so they are drawn over every mole.
        DrawBits();
        DrawWhackHammer(field, choosing, cellHeight, now);
    }

    /// <summary>
    /// On a new round both per-cell arrays are reset to -1. Changes are taken only on Repaint
    /// events, so each pop or hit is noticed once per drawn frame and not again for layout or input
    /// events.
    /// </summary>
    private void TrackWhack(DralaRia.MiniGames.Whack.WhackGame game, float now)
    {
        if (game.Round != _whackRound)
        {
            _whackRound = game.Round;
            for (int i = 0; i < _whackSeen.Length; i++)
            {
                _whackSeen[i] = -1;
                _whackGoneItem[i] = -1;
            }
        }

        if (Event.current.type != EventType.Repaint)
        {
            return;
        }

        for (int cell = 0; cell < _whackSeen.Length; cell++)
        {
            int item = game.Moles[cell]?.Item ?? -1;
            // A cell counts as hit when it had an item at the last repaint, has none now, and
            // game.Hit is true at that item. A mole that leaves without being hit only clears
            // _whackSeen.
            if (item < 0 && _whackSeen[cell] >= 0 &&
                _whackSeen[cell] < game.Hit.Count && game.Hit[_whackSeen[cell]])
            {
                // A hit mole is gone from the game, so its item is kept here for
                // the picture of it being knocked down.
                _whackGoneItem[cell] = _whackSeen[cell];
                _whackGoneAt[cell] = now;
                ArtSound.Play("fx.thunk", 0.9f, UnityEngine.Random.Range(1f, 1.15f), 0.06f);
                ArtSound.Play("fx.squeak", 0.5f, UnityEngine.Random.Range(1f, 1.2f), 0.06f);
            }
            else if (item >= 0)
            {
                // A pop plays whenever a cell shows a different item than at the last repaint,
                // including a mole appearing in an empty cell.
                if (item != _whackSeen[cell])
                {
                    ArtSound.Play("fx.pop", 0.35f, UnityEngine.Random.Range(0.9f, 1.2f), 0.05f);
                }

                _whackGoneItem[cell] = -1;
            }

            _whackSeen[cell] = item;
        }
    }

    /// <summary>
    /// HideArtCursor gets the same flag that decides whether the hammer is drawn. The swing picture
    /// shows for 0.15 s after a click in the field, and the height is 60% of a cell, clamped to
    /// 70–160, with width from the picture's aspect.
    /// </summary>
    private void DrawWhackHammer(Rect field, bool hitting, float cellHeight, float now)
    {
        Event current = Event.current;
        bool over = hitting && !TouchControls.Live && field.Contains(current.mousePosition);
        HideArtCursor(over);
        if (!over)
        {
            return;
        }

        bool swinging = now - _whackSwingAt < 0.15f;
        Texture2D picture = MiniArt.Get(WhackArt, swinging ? "hammer_hit" : "hammer") ?? MiniArt.Get(WhackArt, "hammer");
        if (picture == null)
        {
            return;
        }

        float height = Mathf.Clamp(cellHeight * 0.6f, 70, 160);
        float width = height * picture.width / picture.height;

        // The pointer sits on the middle of the hammer's head.
        Vector2 click = swinging ? new Vector2(0.54f, 0.49f) : new Vector2(0.45f, 0.39f);

        // click is the fraction of the picture where the pointer lands; the swing picture uses its
        // own point.
        ArtSprite(new Rect(current.mousePosition.x - width * click.x, current.mousePosition.y - height * click.y, width, height),
                  picture, Color.white);
    }

    /// <summary>
    /// The player's index, or 0 while no player is set.
    /// </summary>
    private int Seat => _player != null ? _player.Index : 0;

    /// <summary>
    /// player must not be null, since its Dialogue and Toasts are read here. Help is set to
    /// auto-hide 12 seconds after this call.
    /// </summary>
    public void Init(LocalizationTable text, UiFonts fonts, LocalPlayer player, Interactor interactor,
                     PlayerHands hands, LocalPlayerInput input, MissionTracker missions)
    {
        _missions = missions;
        _text = text;
        _fonts = fonts;
        _player = player;
        _dialogue = player.Dialogue;
        _toasts = player.Toasts;
        _interactor = interactor;
        _hands = hands;
        _input = input;
        _helpAutoHideAt = Time.time + 12;
        _helpShownAt = Time.time;
    }

    public void SetViewport(Rect viewport, bool split)
    {
        _viewport = viewport;
        _split = split;
    }

    public void SetJoinHint(string text)
    {
        _joinHint = text;
    }

    /// <summary>
    /// _helpAsked is left as it was, and it decides whether a later toast can close this help.
    /// </summary>
    public void ShowHelp(float seconds)
    {
        _showHelp = true;
        _helpAutoHideAt = Time.time + seconds;
        _helpShownAt = Time.time;
    }

    /// <summary>
    /// Toasts tick first so the checks below see this frame's toast. The see-through value moves
    /// toward 1 near a doorway at 4 per unscaled second, so a full fade takes 0.25 s.
    /// </summary>
    private void Update()
    {
        if (_toasts != null)
        {
            _toasts.Tick(Time.time, 3.5f);
        }

        UpdateMaps();
        RestoreArtCursor();

        bool nearDoorway = _interactor != null && _interactor.Current is Doorway;
        _seeThrough = Mathf.MoveTowards(_seeThrough, nearDoorway ? 1 : 0, Time.unscaledDeltaTime * 4);

        // Without input, the help state is never changed here.
        if (_input == null)
        {
            return;
        }

        // Opening help with the toggle marks it as asked for, so toasts won't close it. The chain
        // is else-if, so only one rule applies per frame.
        if (_input.HelpTogglePressed)
        {
            _showHelp = !_showHelp;
            _helpAsked = _showHelp;
        }
        else if (_showHelp && _helpAutoHideAt > 0 && Time.time > _helpAutoHideAt)
        {
            _showHelp = false;
        }
        else if (_showHelp && !_helpAsked && _toasts != null &&
                 !string.IsNullOrEmpty(_toasts.Current) && _toasts.ShownAt > _helpShownAt + 1f)
        {
            // Help that opened by itself steps aside once a toast appears after it.
            _showHelp = false;
        }

        // A toggle in either direction stops the auto-hide clock, so help opened by the player
        // stays until toggled again.
        if (_input.HelpTogglePressed)
        {
            _helpAutoHideAt = 0;
        }

        // The auto-hide clock pauses while a toast is showing over the help.
        if (HelpWaits && _helpAutoHideAt > 0)
        {
            // Adding deltaTime on each frame a toast waits pushes the deadline forward by exactly
            // the time spent waiting.
            _helpAutoHideAt += Time.deltaTime;
        }
    }

    private bool ToastShowing => _toasts != null && !string.IsNullOrEmpty(_toasts.Current);

    /// <summary>
    /// True only for help that opened by itself while a toast is showing.
    /// </summary>
    private bool HelpWaits => _showHelp && !_helpAsked && ToastShowing;

    private void Awake()
    {
        // With useGUILayout off, Unity skips the Layout event pass for this behaviour's GUI; the
        // drawing here uses fixed Rects only.
        useGUILayout = false;
    }
}
