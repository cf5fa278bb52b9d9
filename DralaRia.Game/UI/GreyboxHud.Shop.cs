/*
 * Draws the shop mini-game screen, plus the sky-view card, the day clock and the camera flash.
 * DrawShop draws the art-pack scene when all four of its textures and the backdrop are available,
 * and otherwise hands the whole job to DrawShopPlain. Both build the same column from top to
 * bottom: status and progress, the customer's request with one line per wish, an optional time
 * bar, the prompt, and a grid of item cards that take taps only while the game is serving. The art
 * scene stores the last seen step and its start time in _shopStep and _shopStepAt, so sounds fire
 * once per step change and every animation is timed from that moment. EyepieceMask and ClockStyle
 * create their objects on first use and keep them in fields.
 */
using System;
using DralaRia.Content;
using DralaRia.Core;
using DralaRia.Game.Controls;
using DralaRia.Game.Interaction;
using DralaRia.Game.Player;
using DralaRia.Game.World;
using UnityEngine;

namespace DralaRia.Game.UI
{
    /// <summary>
    /// The heads-up display, drawn with <see cref="GUI"/> calls.
    /// </summary>
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>
        /// Flat-panel version of the shop. Coloured dots and panels stand in for the customer, the
        /// speech card and the shelves.
        /// </summary>
        private void DrawShopPlain(Rect body, DralaRia.MiniGames.Shop.ShopGame game, ActivityController activity)
        {
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            // Status and progress always show. Everything below them is skipped while the game is
            // waiting or done, or when there is no wanted thing.
            if (game.Current == DralaRia.MiniGames.Shop.ShopGame.Step.Waiting || game.Current == DralaRia.MiniGames.Shop.ShopGame.Step.Done || game.Thing == null) return;

            // Serving is the only step in which cards take taps and carry no verdict colour. In
            // the later steps the target and the given card are marked instead.
            bool asking = game.Current == DralaRia.MiniGames.Shop.ShopGame.Step.Serving;
            float top = body.y + 70f;

            // The customer: what they want, then each wish on its own line.
            string said = _text.Format("q.needs.want", game.Thing.One);
            // The request is the want line followed by one line per wish, joined with newlines
            // into a single label.
            foreach (DralaRia.MiniGames.Shop.ShopWish wish in game.Wishes) said += "\n" + _text.Format(game.WishKey(wish), game.WishWord(wish));
            // There is one row per wish plus one for the want line, with 16 px of padding. For
            // example, two wishes give 40 × 3 + 16 = 136 px in landscape and 54 × 3 + 16 = 178 px
            // upright.
            float rowHeight = (_upright ? 54f : 40f) * (game.Wishes.Count + 1) + 16f;
            Rect customer = new Rect(body.x + CardPad, top, _upright ? 90f : 110f, rowHeight);
            // Colours cycle with the customer count modulo each array's length. Clothes step by
            // count × 3 + 1, so they do not follow the skin order. With four inks, customer 2
            // would get clothes index 7 % 4 = 3.
            Color skin = ShopSkin[game.Customers % ShopSkin.Length];
            Color clothes = ShopInk[(game.Customers * 3 + 1) % ShopInk.Length];
            // The head is the smaller of 56 % of the column width and 42 % of its height, so it
            // fits however the row is shaped.
            float dot = Mathf.Min(customer.width * 0.56f, customer.height * 0.42f);
            Dot(new Rect(customer.center.x - dot / 2f, customer.y + 2f, dot, dot), skin);
            // The body is 1.5 heads wide and fills the height left below the head, with a floor of
            // 20 px.
            Panel(new Rect(customer.center.x - dot * 0.75f, customer.y + dot + 4f, dot * 1.5f, Mathf.Max(20f, customer.height - dot - 6f)), clothes);

            // The shopping card on its own speech bar.
            Rect speech = new Rect(customer.xMax + 16f, top, body.xMax - customer.xMax - 46f, rowHeight);
            // A Sun-coloured panel 5 px larger on each side sits behind the cream card and forms
            // its border.
            Panel(new Rect(speech.x - 5f, speech.y - 5f, speech.width + 10f, speech.height + 10f), Sun, shadow: true);
            Panel(speech, new Color(0.99f, 0.98f, 0.94f));
            // This cream dot overlaps the card's left edge, toward the customer.
            Dot(new Rect(speech.x - 18f, speech.y + dot * 0.4f, 22f, 22f), new Color(0.99f, 0.98f, 0.94f));
            Rect saidAt = new Rect(speech.x + 14f, speech.y + 6f, speech.width - 28f, speech.height - 12f);
            // FitStyle receives a 32-pt wrapping copy of the title style. Its result is copied
            // again so the ink colour can be set on this copy alone.
            GUIStyle saidStyle = new GUIStyle(FitStyle(new GUIStyle(_resultTitle) { fontSize = 32, wordWrap = true, alignment = TextAnchor.MiddleLeft }, said, saidAt)) { normal = { textColor = CellInk } };
            UiText.Label(saidAt, said, saidStyle);
            top = speech.yMax + 10f;

            // The time bar appears only when the game has a limit above zero.
            if (game.TimeLimit > 0)
            {
                // For example, 6 s left of 20 gives 0.3, which is still drawn in Sun. Any fraction
                // below 0.3 switches the fill to Wrong.
                float fraction = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new Rect(body.x + 80f, top, body.width - 160f, 12f), new Color(1f, 1f, 1f, 0.12f));
                // Nothing is filled at zero or below. Above zero, the fill is at least 12 px wide,
                // so an almost empty bar stays visible.
                if (fraction > 0f) Panel(new Rect(body.x + 80f, top, Mathf.Max(12f, (body.width - 160f) * fraction), 12f), fraction < 0.3f ? Wrong : Sun);
                top += 20f;
            }

            // The question, then the items themselves.
            string prompt = _text.Get("q.needs.ask");
            Rect promptAt = new Rect(body.x + 30f, top, body.width - 60f, 34f);
            UiText.Label(promptAt, prompt, FitStyle(new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 24 }, prompt, promptAt));
            top = promptAt.yMax + 6f;

            int count = game.Items.Count;
            int columns = _upright ? 2 : 3;
            // This is ceiling division. Seven items in 3 columns give (7 + 2) / 3 = 3 rows. With
            // no items the loop below draws nothing.
            int rows = (count + columns - 1) / columns;
            // The grid takes the height left in the body but never less than 200 px, even if that
            // runs past the body's bottom.
            Rect at = new Rect(body.x + 20f, top, body.width - 40f, Mathf.Max(200f, body.yMax - top - 8f));
            float gap = 12f;
            // Gaps come out of the width before it is split. For a 900 px grid with 3 columns:
            // (900 − 24) / 3 = 292 px per card.
            float cardWidth = (at.width - gap * (columns - 1)) / columns;
            // Card height divides the grid height evenly, capped at 230 px upright and 250 px in
            // landscape.
            float cardHeight = Mathf.Min((at.height - gap * (rows - 1)) / rows, _upright ? 230f : 250f);
            // The cursor highlight is shown only while serving and when touch controls are not
            // live.
            bool drive = asking && !TouchControls.Live;

            for (int i = 0; i < count; i++)
            {
                DralaRia.MiniGames.Shop.ShopItem item = game.Items[i];
                // The index maps row by row. Item 4 in 3 columns lands in column 1 of row 1.
                Rect cell = new Rect(at.x + i % columns * (cardWidth + gap), at.y + i / columns * (cardHeight + gap), cardWidth, cardHeight);
                // The checks run in order, so the target wins when it is also the given card.
                // Given is marked Wrong only when it differs from the target. The cursor is white,
                // and all other cards are brown.
                Color topic = !asking && i == game.Target ? Done : !asking && i == game.Given ? Wrong : drive && game.Cursor == i ? UnityEngine.Color.white : new Color(0.35f, 0.25f, 0.18f);
                Panel(new Rect(cell.x - 5f, cell.y - 5f, cell.width + 10f, cell.height + 10f), topic, shadow: true);
                Panel(cell, ShopCard);
                // The name plate sits at the bottom of the cell, the picture above it, the price on a
                // tag in the top corner.
                float shelfHeight = Mathf.Min(_upright ? 62f : 48f, cell.height * 0.3f);
                // The picture area ends above the name plate. The 12 px covers the 6 px top inset
                // and the gap to the plate.
                Rect pedestal = new Rect(cell.x + 8f, cell.y + 6f, cell.width - 16f, cell.height - shelfHeight - 12f);
                // Size 0 draws the item at half of the pedestal's shorter side, size 1 at 0.72,
                // and any other size at 0.96.
                float drawn = Mathf.Min(pedestal.width, pedestal.height) * (item.Size == 0 ? 0.5f : item.Size == 1 ? 0.72f : 0.96f);
                // The item stands on the pedestal's bottom edge. Every card draws the same
                // ThingNumber shape and differs only in ink and size.
                DrawShopThing(new Rect(pedestal.center.x - drawn / 2f, pedestal.yMax - drawn, drawn, drawn), game.ThingNumber, ShopInk[item.Color % ShopInk.Length]);

                string tag = item.Price + " €";
                // The tag width is 42 % of the card, capped at 110 px, and it is right-aligned 6
                // px in from the card edge.
                Rect hang = new Rect(cell.xMax - Mathf.Min(cell.width * 0.42f, 110f) - 6f, cell.y + 6f, Mathf.Min(cell.width * 0.42f, 110f), _upright ? 44f : 40f);
                Panel(hang, new Color(0.99f, 0.97f, 0.85f));
                GUIStyle nameStyle = new GUIStyle(FitStyle(new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 28, fontStyle = FontStyle.Bold }, tag, new Rect(hang.x + 4f, hang.y + 2f, hang.width - 8f, hang.height - 4f))) { normal = { textColor = CellInk } };
                UiText.Label(hang, tag, nameStyle);

                string label = game.Label(item);
                // Only the text before the last " · " is kept. For "A · B" the card shows "A". A
                // separator at index 0 is left as it is.
                int colour = label.LastIndexOf(" · ", StringComparison.Ordinal);
                if (colour > 0) label = label.Substring(0, colour);
                Rect face = new Rect(cell.x + 6f, cell.yMax - shelfHeight - 2f, cell.width - 12f, shelfHeight);
                GUIStyle faceStyle = new GUIStyle(FitStyle(new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 24, fontStyle = FontStyle.Bold, wordWrap = true }, label, face)) { normal = { textColor = CellInk } };
                UiText.Label(face, label, faceStyle);
                // Option numbers start at 1, so the first card answers option 1.
                if (asking) Tap(cell, new DralaRia.Game.Controls.TapAction { Option = i + 1 });
            }
        }

        /// <summary>A thing a customer can want, drawn from simple shapes in the given colour.</summary>
        private void DrawShopThing(Rect at, int thing, Color ink)
        {
            // The edge colour is the ink darkened to 70 %, used for details drawn over the shape.
            Color edge = new Color(ink.r * 0.7f, ink.g * 0.7f, ink.b * 0.7f);
            // Very dark inks fall back to a fixed grey-blue edge. For example, ink (0.1, 0.1, 0.2)
            // sums to 0.4, so its details still show against it.
            if (ink.r + ink.g + ink.b < 0.6f) edge = new Color(0.35f, 0.35f, 0.4f);
            // Every shape is measured in fractions of the width d. The rect's height is never
            // read, and both callers pass square rects.
            float d = at.width;
            // Thing numbers 0 to 6 each have their own figure. Any other number gets the default
            // body with a single dot.
            switch (thing)
            {
                case 0:
                    Bar(new Rect(at.center.x - d * 0.15f, at.y, d * 0.3f, d * 0.12f), edge);
                    Panel(new Rect(at.x + d * 0.15f, at.y + d * 0.1f, d * 0.7f, d * 0.9f), ink);
                    Panel(new Rect(at.x + d * 0.27f, at.y + d * 0.55f, d * 0.46f, d * 0.32f), edge);
                    break;
                case 1:
                    Bar(new Rect(at.x, at.y + d * 0.12f, d, d * 0.28f), ink);
                    Bar(new Rect(at.x + d * 0.22f, at.y + d * 0.12f, d * 0.56f, d * 0.88f), ink);
                    Dot(new Rect(at.center.x - d * 0.12f, at.y + d * 0.04f, d * 0.24f, d * 0.2f), edge);
                    break;
                case 2:
                    Dot(new Rect(at.x + d * 0.1f, at.y + d * 0.2f, d * 0.7f, d * 0.7f), ink);
                    Bar(new Rect(at.x + d * 0.1f, at.y + d * 0.62f, d * 0.9f, d * 0.14f), edge);
                    // This bar is painted in the card colour and hides part of the ink shape drawn
                    // before it.
                    Bar(new Rect(at.x + d * 0.1f, at.y + d * 0.76f, d * 0.7f, d * 0.2f), ShopCard);
                    break;
                case 3:
                    Dot(new Rect(at.x + d * 0.05f, at.y + d * 0.1f, d * 0.9f, d * 0.9f), ink);
                    Bar(new Rect(at.x + d * 0.12f, at.y + d * 0.52f, d * 0.76f, d * 0.05f), edge);
                    break;
                case 4:
                    Dot(new Rect(at.x, at.y, d, d * 0.9f), ink);
                    // The card-coloured bar covers the lower half of the ink dot, leaving only its
                    // top.
                    Bar(new Rect(at.x, at.y + d * 0.45f, d, d * 0.5f), ShopCard);
                    Bar(new Rect(at.center.x - d * 0.03f, at.y + d * 0.4f, d * 0.06f, d * 0.55f), edge);
                    Bar(new Rect(at.center.x - d * 0.03f, at.y + d * 0.92f, d * 0.2f, d * 0.06f), edge);
                    break;
                case 5:
                    Panel(new Rect(at.x, at.y + d * 0.4f, d, d * 0.5f), ink);
                    Bar(new Rect(at.x + d * 0.08f, at.y + d * 0.5f, d * 0.84f, d * 0.05f), edge);
                    break;
                case 6:
                    Dot(new Rect(at.x + d * 0.12f, at.y + d * 0.04f, d * 0.76f, d * 0.4f), ink);
                    Dot(new Rect(at.x + d * 0.3f, at.y + d * 0.12f, d * 0.4f, d * 0.16f), edge);
                    Bar(new Rect(at.x + d * 0.26f, at.y + d * 0.3f, d * 0.2f, d * 0.62f), ink);
                    Bar(new Rect(at.x + d * 0.52f, at.y + d * 0.3f, d * 0.2f, d * 0.44f), ink);
                    Bar(new Rect(at.x + d * 0.26f, at.y + d * 0.6f, d * 0.2f, d * 0.07f), edge);
                    Bar(new Rect(at.x + d * 0.26f, at.y + d * 0.76f, d * 0.2f, d * 0.07f), edge);
                    Bar(new Rect(at.x + d * 0.52f, at.y + d * 0.52f, d * 0.2f, d * 0.07f), edge);
                    // Three small teeth are spaced 0.07 d apart on each of the two upright bars.
                    for (int tooth = 0; tooth < 3; tooth++)
                    {
                        Bar(new Rect(at.x + d * (0.27f + tooth * 0.07f), at.y + d * 0.92f, d * 0.04f, d * 0.07f), edge);
                        Bar(new Rect(at.x + d * (0.53f + tooth * 0.07f), at.y + d * 0.74f, d * 0.04f, d * 0.07f), edge);
                    }
                    break;
                default:
                    Panel(new Rect(at.x + d * 0.05f, at.y + d * 0.2f, d * 0.9f, d * 0.78f), ink);
                    Dot(new Rect(at.center.x - d * 0.07f, at.y + d * 0.52f, d * 0.14f, d * 0.14f), edge);
                    break;
            }
        }

        // ---- the cat-keeper shop: a scene instead of a form ----------------------------------
        // A backdrop, a keeper who speaks, and shelves from the art pack. Without the pack the plain
        // layout is drawn instead.

        private void DrawShop(Rect body, DralaRia.MiniGames.Shop.ShopGame game, ActivityController activity)
        {
            // All four textures and the backdrop are needed. MiniBackdrop is called last, so it
            // runs only when every texture loaded.
            Texture2D keeper = MiniArt.Get(ShopArt, "shopkeeper_cat");
            Texture2D frame = MiniArt.Get(ShopArt, "speech_bubble");
            Texture2D shelf = MiniArt.Get(ShopArt, "shelf");
            Texture2D label = MiniArt.Get(ShopArt, "name_plate");
            if (keeper == null || frame == null || shelf == null || label == null || !MiniBackdrop(body, ShopArt, "background"))
            {
                DrawShopPlain(body, game, activity);
                return;
            }

            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            if (game.Current == DralaRia.MiniGames.Shop.ShopGame.Step.Waiting || game.Current == DralaRia.MiniGames.Shop.ShopGame.Step.Done || game.Thing == null) return;

            // Unscaled time keeps the animations moving even when the game's time scale is
            // changed.
            float now = Time.unscaledTime;
            // The step change is detected here, so each sound plays once per change. _shopStepAt
            // becomes the zero point for the frame choice, tilt, bubble growth, bounce and bursts.
            if (game.Current != _shopStep)
            {
                if (game.Current == DralaRia.MiniGames.Shop.ShopGame.Step.Serving) ArtSound.Play("fx.pop", 0.6f, 1.1f);
                else if (game.Current == DralaRia.MiniGames.Shop.ShopGame.Step.Right)
                {
                    ArtSound.Play("fx.whoosh", 0.5f);
                    ArtSound.Play("fx.collect", 1f);
                    ArtSound.Play("ui.coin", 0.7f);
                }
                else if (game.Current == DralaRia.MiniGames.Shop.ShopGame.Step.Wrong)
                {
                    ArtSound.Play("fx.whoosh", 0.5f);
                    ArtSound.Play("fx.thud", 0.8f);
                }
                _shopStep = game.Current;
                _shopStepAt = now;
            }
            bool asking = game.Current == DralaRia.MiniGames.Shop.ShopGame.Step.Serving;
            bool right = game.Current == DralaRia.MiniGames.Shop.ShopGame.Step.Right;
            float top = body.y + 66f;

            // The story in the bubble: what is wanted, then each wish on its own line.
            string said = _text.Format("q.needs.want", game.Thing.One);
            foreach (DralaRia.MiniGames.Shop.ShopWish wish in game.Wishes) said += "\n" + _text.Format(game.WishKey(wish), game.WishWord(wish));
            // Dividing by 0.64 matches the bubble's text area, which gets 64 % of the height. Two
            // wishes in landscape give 136 / 0.64 = 212.5 px.
            float rowsHeight = ((_upright ? 54f : 40f) * (game.Wishes.Count + 1) + 16f) / 0.64f;
            // The keeper is 95 % of the bubble height, at least 110 px. For 212.5 px that gives
            // about 201.9 px.
            float keeperSize = Mathf.Max(110f, rowsHeight * 0.95f);
            // The column width comes from the still texture's aspect. Animated frames of another
            // aspect are centred inside it, so the bubble does not move between frames.
            float keeperWidth = keeperSize * keeper.width / keeper.height;
            // This needs at least four frames. While serving, frame 1 shows for 0.9 s, then frame
            // 0. In other steps, frame 2 shows for 0.5 s, then frame 3 after a right choice or
            // frame 0 otherwise.
            Texture2D keeperFrame = ArtFrameCount(ShopArt, "cat_keeper") >= 4 ? MiniArt.Get(ShopArt, "anim/cat_keeper_" + (asking ? (now - _shopStepAt < 0.9f ? 1 : 0) : now - _shopStepAt < 0.5f ? 2 : right ? 3 : 0)) : null;
            // If there are fewer frames or the frame fails to load, the still texture is used.
            if (keeperFrame is null) keeperFrame = keeper;
            float keeperShown = keeperSize * keeperFrame.width / keeperFrame.height;
            // A bob of up to 4 px upward.
            float talk = Mathf.Abs(Mathf.Sin(now * 2.2f)) * 4f;
            // The keeper shakes at a wrong choice and sways otherwise.
            float shake = game.Current == DralaRia.MiniGames.Shop.ShopGame.Step.Wrong ? Shake(now - _shopStepAt, 6f, 0.5f) : 0f;
            // The Right wobble is offset by 0.5 s, the same time frame 2 is held.
            float tilt = right ? 0.08f * Wobble(now - _shopStepAt - 0.5f, 5f, 5f) : 0.06f * Wobble(now - _shopStepAt, 5f, 6f);
            // The keeper's feet line up with the bubble's bottom, top + rowsHeight, before the bob
            // and shake are applied.
            Rect keeperAt = new Rect(body.x + 20f + (keeperWidth - keeperShown) / 2f + shake, top + rowsHeight - keeperSize - talk, keeperShown, keeperSize);
            // The pivot is the bottom centre, so the tilt swings the keeper about its feet.
            ArtStretch(keeperAt, keeperFrame, new Vector2(keeperAt.center.x, keeperAt.yMax), tilt, Mathf.Sin(now * 1.6f) * 2f, UnityEngine.Color.white);

            // The bubble starts 4 px right of the keeper column. It runs to 30 px from the body's
            // right edge, at most 1200 px wide.
            Rect bubble = new Rect(body.x + 20f + keeperWidth + 4f, top, Mathf.Min(body.xMax - 30f - (body.x + 20f + keeperWidth + 4f), 1200f), rowsHeight);
            // For 0.3 s after serving starts, the bubble grows from 30 % to full size. It stays
            // anchored at its left edge and vertical centre.
            if (asking && now - _shopStepAt < 0.3f)
            {
                // The unclamped lerp lets an ease that passes 1 briefly push the bubble beyond
                // full size.
                float grow = Mathf.LerpUnclamped(0.3f, 1f, EaseOutBack((now - _shopStepAt) / 0.3f));
                bubble = new Rect(bubble.x, bubble.center.y - bubble.height * grow / 2f, bubble.width * grow, bubble.height * grow);
            }
            // Bubbles 230 px tall or more keep full-size borders, and smaller ones scale them down
            // to no less than 0.35. At 212.5 px the factor is about 0.92.
            float edge = Mathf.Clamp(rowsHeight / 230f, 0.35f, 1f);
            ArtSliceSource(bubble, frame, new Rect(0f, 0f, frame.width, frame.height), 96f, 56f, 64f, 80f, edge);
            // The left text inset is the larger of 8 % of the width and 60 % of the scaled 96 px
            // border, so text stays clear of the frame art.
            Rect storyAt = new Rect(bubble.x + Mathf.Max(bubble.width * 0.08f, 96f * edge * 0.6f), bubble.y + bubble.height * 0.08f, bubble.width - Mathf.Max(bubble.width * 0.16f, 96f * edge), bubble.height * 0.64f);
            GUIStyle saidStyle = new GUIStyle(FitStyle(new GUIStyle(_resultTitle) { fontSize = 32, wordWrap = true, alignment = TextAnchor.MiddleLeft }, said, storyAt)) { normal = { textColor = CellInk } };
            UiText.Label(storyAt, said, saidStyle);
            top = bubble.yMax + 6f;

            if (game.TimeLimit > 0)
            {
                float fraction = (float)(game.TimeLeft / game.TimeLimit);
                Rect track = new Rect(body.x + 80f, top, body.width - 160f, 12f);
                // A translucent dark frame 3 px wider on each side lies behind the track.
                Panel(new Rect(track.x - 3f, track.y - 3f, track.width + 6f, track.height + 6f), new Color(0.15f, 0.2f, 0.35f, 0.6f));
                if (fraction > 0f) Panel(new Rect(track.x, track.y, Mathf.Max(12f, track.width * fraction), track.height), fraction < 0.3f ? Wrong : Sun);
                top += 20f;
            }

            // The question, outlined over the backdrop, then the items on their shelves.
            OutlinedLabel(new Rect(body.x + 30f, top, body.width - 60f, 34f), _text.Get("q.needs.ask"), 24, UnityEngine.Color.white);
            // This moves down past the 34 px prompt plus a 6 px gap.
            top += 40f;

            int count = game.Items.Count;
            int columns = _upright ? 2 : 3;
            int rows = (count + columns - 1) / columns;
            Rect at = new Rect(body.x + 20f, top, body.width - 40f, Mathf.Max(200f, body.yMax - top - 8f));
            float gap = 14f;
            float cardWidth = (at.width - gap * (columns - 1)) / columns;
            float cardHeight = Mathf.Min((at.height - gap * (rows - 1)) / rows, _upright ? 240f : 260f);
            bool drive = asking && !TouchControls.Live;
            // One sign style is shared by every name plate. The price tag copies it with a larger
            // font and no wrapping.
            GUIStyle sign = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 24, fontStyle = FontStyle.Bold, wordWrap = true };
            sign.normal.textColor = SignInk;

            for (int i = 0; i < count; i++)
            {
                DralaRia.MiniGames.Shop.ShopItem item = game.Items[i];
                Rect cell = new Rect(at.x + i % columns * (cardWidth + gap), at.y + i / columns * (cardHeight + gap), cardWidth, cardHeight);
                // Unlike the plain layout, the cursor is Sun and unmarked cards use Cell. Cell
                // means no frame is drawn on the next line.
                Color topic = !asking && i == game.Target ? Done : !asking && i == game.Given ? Wrong : drive && game.Cursor == i ? Sun : Cell;
                if (topic != Cell) Panel(new Rect(cell.x - 6f, cell.y - 6f, cell.width + 12f, cell.height + 12f), new UnityEngine.Color(topic.r, topic.g, topic.b, 0.85f), shadow: true);
                Panel(cell, new UnityEngine.Color(1f, 1f, 1f, 0.28f));
                // The name plate at the bottom of the cell, the price on a tag in the top corner.
                float signHeight = Mathf.Min(_upright ? 60f : 50f, cell.height * 0.28f);
                // The plank sits just above the name plate; the picture stands on it.
                float plankHeight = Mathf.Min(cell.height * 0.22f, cell.width * shelf.height / shelf.width);
                // A quarter of the plank reaches down into the name plate's space, and the plate
                // drawn later covers it.
                Rect plank = new Rect(cell.x + 4f, cell.yMax - signHeight - plankHeight * 0.75f, cell.width - 8f, plankHeight);
                // The pedestal ends 28 % of the way into the plank, so items appear to stand on
                // the board.
                Rect pedestal = new Rect(cell.x + 8f, cell.y + 6f, cell.width - 16f, plank.y + plankHeight * 0.28f - cell.y - 6f);
                float drawn = Mathf.Min(pedestal.width, pedestal.height) * (item.Size == 0 ? 0.5f : item.Size == 1 ? 0.72f : 0.96f);
                // A right one bounces; a wrong one shakes sideways.
                float lift = right && i == game.Target ? Mathf.Abs(Mathf.Sin((now - _shopStepAt) * 8f)) * drawn * 0.12f : 0f;
                // After a wrong answer, the given item is offset by the Shake value for its first
                // 0.5 s.
                if (!asking && i == game.Given && !right) lift = -Shake(now - _shopStepAt, drawn * 0.06f, 0.5f);
                // Once is keyed on the step's start time, so the bursts are gated to that single
                // Right step.
                if (right && i == game.Target && Once("shop.right", _shopStepAt))
                {
                    Burst(Bits.Sparkles, pedestal.center, 10, drawn * 0.15f, Sun, 1f);
                    Burst(Bits.Confetti, new Vector2(pedestal.center.x, pedestal.y), 22, drawn * 0.08f, new Color(0.4f, 0.8f, 0.5f), 1.2f);
                }
                // The plank is drawn before the item, so the item appears in front of it.
                ArtSliceSource(plank, shelf, new Rect(0f, 0f, shelf.width, shelf.height), 40f, 0f, 40f, 0f, plankHeight / shelf.height);
                DrawShopThing(new Rect(pedestal.center.x - drawn / 2f, pedestal.yMax - drawn - lift, drawn, drawn), game.ThingNumber, ShopInk[item.Color % ShopInk.Length]);

                // The price on a tag in the top corner.
                string tag = item.Price + " €";
                float tagWidth = Mathf.Min(cell.width * 0.42f, 120f);
                Rect hang = new Rect(cell.xMax - tagWidth - 6f, cell.y + 6f, tagWidth, _upright ? 48f : 42f);
                // The name-plate texture is reused for the price tag, with its borders scaled to
                // the tag height.
                ArtSliceSource(hang, label, new Rect(0f, 0f, label.width, label.height), 50f, 24f, 50f, 24f, hang.height / label.height);
                Rect tagAt = new Rect(hang.x + hang.width * 0.14f, hang.y + 2f, hang.width * 0.72f, hang.height - 4f);
                GUIStyle nameStyle = new GUIStyle(FitStyle(new GUIStyle(sign) { fontSize = 28, wordWrap = false }, tag, tagAt));
                UiText.Label(tagAt, tag, nameStyle);

                string labelText = game.Label(item);
                int colour = labelText.LastIndexOf(" · ", StringComparison.Ordinal);
                if (colour > 0) labelText = labelText.Substring(0, colour);
                Rect plate = new Rect(cell.x + 6f, cell.yMax - signHeight - 2f, cell.width - 12f, signHeight);
                ArtSliceSource(plate, label, new Rect(0f, 0f, label.width, label.height), 50f, 24f, 50f, 24f, signHeight / label.height);
                Rect nameAt = new Rect(plate.x + plate.width * 0.1f, plate.y + 3f, plate.width * 0.8f, plate.height - 6f);
                UiText.Label(nameAt, labelText, FitStyle(sign, labelText, nameAt));
                if (asking) Tap(cell, new DralaRia.Game.Controls.TapAction { Option = i + 1 });
            }
            // DrawBits runs once after the grid, so whatever it paints sits above every card.
            DrawBits();
        }

        /// <summary>The sky she saw through the eyepiece, pasted on the screen for a moment.</summary>
        private void DrawSkyView(float width)
        {
            SkyView highlights = _player.SkyView;
            // The card is drawn only while the sky view reports it is showing at this moment.
            if (!highlights.IsShowing(Time.time)) return;
            float age = Time.time - highlights.ShownAt;
            float till = highlights.Until - Time.time;
            // It fades in over 0.4 s and out over the last 0.6 s, and the two factors multiply.
            // For example, age 0.2 s and 3 s left give an alpha of 0.5.
            float fade = Mathf.Clamp01(age / 0.4f) * Mathf.Clamp01(till / 0.6f);
            // GUI.color tints everything drawn after it until it is reset to white at the end.
            GUI.color = new UnityEngine.Color(1f, 1f, 1f, fade);

            float panelWidth = Mathf.Min(1040f, width - 80f);
            // The panel slides down 40 px into place during the first 0.5 s.
            Rect back = new Rect(width / 2f - panelWidth / 2f, 130f - (1f - Ease(Mathf.Clamp01(age / 0.5f))) * 40f, panelWidth, 340f);
            Panel(back, Ink, shadow: true);

            Rect eye = new Rect(back.x + 20f, back.y + 20f, 300f, 300f);
            // The textures are drawn only on Repaint, where texture drawing has any effect.
            if (Event.current.type == EventType.Repaint)
            {
                GUI.DrawTexture(eye, highlights.Eyepiece, ScaleMode.ScaleAndCrop, false);
                // The mask is tinted with Ink at the current fade, so the area outside the circle
                // matches the panel.
                GUI.color = new UnityEngine.Color(Ink.r, Ink.g, Ink.b, fade);
                GUI.DrawTexture(eye, EyepieceMask(), ScaleMode.StretchToFill, true);
                GUI.color = new UnityEngine.Color(1f, 1f, 1f, fade);
            }

            float textAt = eye.xMax + 30f;
            float textWidth = back.xMax - textAt - 30f;
            string line = highlights.New ? _text.Format("toast.sky_new", highlights.Name, highlights.Fact) : highlights.Name;
            if (highlights.New)
            {
                // First sight: the exclamation as a title, the rest below it.
                int colon = line.IndexOf('!');
                string first = colon > 0 ? line.Substring(0, colon + 1) : line;
                string then = colon > 0 ? line.Substring(colon + 1).Trim() : "";
                UiText.Label(new Rect(textAt, back.y + 34f, textWidth, 90f), first, new GUIStyle(_title) { wordWrap = true });
                UiText.Label(new Rect(textAt, back.y + 130f, textWidth, 190f), then, new GUIStyle(_objective) { fontSize = 26, wordWrap = true });
            }
            else
            {
                UiText.Label(new Rect(textAt, back.y + 34f, textWidth, 60f), Capitalised(highlights.Name), _title);
                UiText.Label(new Rect(textAt, back.y + 110f, textWidth, 200f), Capitalised(highlights.Fact) + ".", new GUIStyle(_objective) { fontSize = 26, wordWrap = true });
            }
            GUI.color = UnityEngine.Color.white;
        }

        /// <summary>
        /// The day clock, bottom left: a sun or moon icon with the time. Shown full size for a few
        /// seconds after day turns to night or back, while help is open or the clock hurries; small
        /// while she walks.
        /// </summary>
        private void DrawClock(float height, bool walking)
        {
            // Each link in the chain may be null. Any missing link hides the clock.
            DralaRia.Progression.Sky.DayClock clock = _interactor != null ? _interactor.Context?.Story?.Progress?.Clock : null;
            if (clock == null) return;

            // _clockKnown keeps the first frame from counting as a change. After that, each flip
            // between day and night shows the full clock for 8 s.
            if (_clockKnown && clock.IsNight != _clockWasNight) _clockUntil = Time.time + 8f;
            _clockKnown = true;
            _clockWasNight = clock.IsNight;

            bool showWording = _showHelp || clock.Hurrying || Time.time <= _clockUntil;
            // When she is not walking, the clock is hidden unless help is open, the clock is
            // hurrying or the 8 s window is running.
            if (!walking && !showWording) return;

            Texture2D icon = HudIcons.Get(clock.IsDay ? "sun" : "moon");
            string text = clock.Text;
            float pill = showWording ? 54f : 44f;
            GUIStyle style = showWording ? _small : ClockStyle();
            float width = PillSize(null, text, style, pill, icon);
            // The 54 − pill offset keeps the bottom edge fixed. The 44 px pill sits 10 px lower
            // than the 54 px one.
            Pill(new Rect(30f, height - 148f + (54f - pill), width, pill), null, text, style, Ink, true, icon);
        }

        private GUIStyle ClockStyle()
        {
            // This is built once and cached. A 22-pt small font gives a clock at RoundToInt(18.04)
            // = 18 pt.
            return _clockStyle ?? (_clockStyle = new GUIStyle(_small) { fontSize = Mathf.RoundToInt(_small.fontSize * 0.82f) });
        }

        /// <summary>White flash of the sky camera.</summary>
        private void DrawPhotoFlash(float width, float height)
        {
            if (_player == null) return;
            float left = Time.time - _player.FlashAt;
            // The flash lasts 0.35 s. A FlashAt in the future, or an older one, draws nothing.
            if (left < 0f || left > 0.35f) return;
            // Alpha falls linearly from 0.75. Halfway, at 0.175 s, it is 0.375.
            GUI.color = new UnityEngine.Color(1f, 1f, 1f, 0.75f * (1f - left / 0.35f));
            GUI.DrawTexture(new Rect(0f, 0f, width, height), Texture2D.whiteTexture);
            GUI.color = UnityEngine.Color.white;
        }

        /// <summary>
        /// Null or empty text is returned unchanged, and only the first character is upper-cased.
        /// </summary>
        private static string Capitalised(string text) { return string.IsNullOrEmpty(text) ? text : char.ToUpperInvariant(text[0]) + text.Substring(1); }

        /// <summary>Texture that is clear inside the eyepiece's circle and opaque outside it, built once.</summary>
        private Texture2D EyepieceMask()
        {
            if (_eyepieceMask != null) return _eyepieceMask;
            // Clamp wrapping keeps the edge pixels from bleeding in when the texture is stretched.
            _eyepieceMask = new Texture2D(256, 256, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave, wrapMode = TextureWrapMode.Clamp };
            var pixels = new UnityEngine.Color32[256 * 256];
            for (int y = 0; y < 256; y++)
                for (int x = 0; x < 256; x++)
                {
                    // This is the distance from the texture centre, measured at the pixel centre
                    // and scaled so the inscribed circle's edge is 1.
                    float r = new Vector2(x + 0.5f - 128f, y + 0.5f - 128f).magnitude / 128f;
                    // The alpha is 0 up to r = 0.97 and rises to 1 at r = 0.99, since 0.02 × 50 =
                    // 1. The rim and corners are opaque.
                    pixels[y * 256 + x] = new UnityEngine.Color(1f, 1f, 1f, Mathf.Clamp01((r - 0.97f) * 50f));
                }
            _eyepieceMask.SetPixels32(pixels);
            // Apply uploads the pixels, and the finished texture is kept for later calls.
            _eyepieceMask.Apply();
            return _eyepieceMask;
        }
    }
}
