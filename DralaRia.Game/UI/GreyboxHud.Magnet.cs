/*
 * Draws two mini-games in immediate-mode GUI and keeps the minimap up to date. The link game is
 * built from a time bar, a chalk sign, plaque cards, a rope between cards and an animated owl. The
 * magnet game is drawn on a table: holes, three lettered cups, the ball, a dotted trail and the
 * magnet. ArtSliceSource is the shared nine-slice routine behind the sign and the cards.
 * DrawMagnet draws the illustrated magnet game, falls back to DrawMagnetPlain when its art is
 * missing, and keeps timers and ball state in fields across calls. UpdateMaps throttles minimap
 * painting and handles the help key.
 */
using DralaRia.Content;
using DralaRia.Core;
using DralaRia.Dialogue;
using DralaRia.Feedback;
using DralaRia.Game.Controls;
using DralaRia.Game.Interaction;
using DralaRia.Game.Player;
using DralaRia.Game.World;
using DralaRia.Learning;
using DralaRia.Missions;
using UnityEngine;

namespace DralaRia.Game.UI
{
    /// <summary>Greybox in-game GUI.</summary>
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>A time bar for the link game: a dark frame and a fill that
        /// turns to the wrong colour when a sun-coloured bar runs low.</summary>
        private void LinkTimeBar(Rect track, float share, Color fill)
        {
            // The dark frame reaches 3 px past the track on every side, so the fill sits inside a
            // border.
            Panel(new Rect(track.x - 3f, track.y - 3f, track.width + 6f, track.height + 6f),
                new Color(0.2f, 0.12f, 0.08f, 0.75f), false);
            if (share > 0f)
            {
                // The fill is never narrower than the track is tall, so any share above zero still
                // shows. For example, a 400×20 track at share 0.03 gives 12 px, which is raised to
                // 20. A fill equal to Sun with a share under 0.3 is drawn in Wrong instead.
                Panel(new Rect(track.x, track.y, Mathf.Max(track.height, track.width * share), track.height),
                    share < 0.3f && fill == Sun ? Wrong : fill, false);
            }
        }

        /// <summary>The chalk sign: the slate picture with its two top pieces
        /// and the text fitted inside; a wood sign when the art is missing.</summary>
        private void ChalkSign(Rect board, string text)
        {
            // Without the chalk picture the text goes on a wood sign at size 36, and none of the
            // slicing below runs.
            Texture2D art = MiniArt.Get(LinkArt, "chalk_sign");
            if (art == null) { WoodSign(board, text, 36); return; }
            const float nameW = PictureNameHeight;
            // Each source rect here is one of the small top pieces. Both use the same 38-wide
            // source span at y 24, with heights from SlotHeight.
            foreach (Rect from in new[] { new Rect(64, 24, 38, SlotHeight), new Rect(282, 24, 38, SlotHeight) })
            {
                // Each piece's source centre is turned into a share of 384, the source width used
                // for the slab below. That share places the piece at the same relative spot across
                // the board. The piece is drawn nameW square plus 8 and sits nameW above the
                // board's top edge.
                ArtSliceSource(new Rect(board.x + board.width * (from.center.x / 384f) - nameW / 2f,
                        board.y - nameW, nameW, nameW + 8f), art, from, 0, 0, 0, 0, 1f);
            }
            // The slab is nine-sliced with nameW-wide side borders and 30-tall top and bottom
            // borders at 0.78 scale. The side caps therefore keep their look at any board width.
            ArtSliceSource(board, art, new Rect(0, 62, 384, PictureSlotWidth), nameW, 30, nameW, 30, 0.78f);
            // The text area is inset by nameW on each side and by 16 at the top, and is 30 shorter
            // than the board. FitStyle then sizes the chalk style to that area.
            Rect chalk = new Rect(board.x + nameW, board.y + 16f, board.width - 2f * nameW,
                board.height - 30f);
            UiText.Label(chalk, text, FitStyle(_linkChalk, text, chalk));
        }

        /// <summary>One card: a plaque picture in one of four states — plain,
        /// picked, joined and wrong — sliced to the rect, with a colour swatch
        /// or the item's text on it.</summary>
        private void LinkCard(Rect rect, string item, int state, bool faded)
        {
            // States: 0 plain, 1 picked, 2 joined, 3 wrong.
            Panel(new Rect(rect.x + 3, rect.y + 5, rect.width - 4, rect.height - 2),
                new Color(0, 0, 0, 0.28f), false);
            // Any state other than 1, 2 or 3 uses the plain plaque.
            string picture = state == 3 ? "plaque_wrong" : state == 2 ? "plaque_joined"
                : state == 1 ? "plaque_picked" : "plaque";
            Texture2D art = MiniArt.Get(LinkArt, picture);
            // If the state's picture is missing, the plain plaque is used and state is reset to 0.
            // The switch then slices it the plain way rather than with the picked or joined
            // geometry.
            if (art == null) { art = MiniArt.Get(LinkArt, "plaque"); state = 0; }
            switch (state)
            {
                case 1:
                {
                    // The picked plaque is drawn larger than the card, its
                    // edges scaled to the card's height.
                    float edgeScale = rect.height / 92f;
                    // The 92-unit reference height sets edgeScale. A 46-tall card gives 0.5, so
                    // the plaque starts 20.5 px left of the card, is 41 px wider overall, and
                    // reaches 11 px above it.
                    ArtSliceSource(new Rect(rect.x - 41f * edgeScale, rect.y - 22 * edgeScale,
                            rect.width + 82f * edgeScale, rect.height + 39f * edgeScale),
                        art, new Rect(0, 0, art.width, art.height),
                        76, 42, 76, 37, edgeScale);
                    break;
                }
                case 2:
                {
                    // The joined plaque reaches a little above the card.
                    float barScale = rect.height / 110f;
                    // The plaque rises 17 × barScale above the card, which is 8.5 px on a 55-tall
                    // card. Its slice borders (42, 41, 70, CardPad) use the same scale.
                    ArtSliceSource(new Rect(rect.x, rect.y - 17 * barScale, rect.width,
                            rect.height + 17f * barScale),
                        art, new Rect(0, 0, art.width, art.height),
                        42, 41, 70, CardPad, barScale);
                    break;
                }
                default:
                    // End caps keep their size; only the middle stretches.
                    ArtSliceSource(rect, art, new Rect(0, 0, art.width, art.height),
                        42, CardPad, 42, CardPad, rect.height / art.height);
                    break;
            }
            // Insets for the swatch and the text scale with card height against 110, so a 55-tall
            // card halves each inset.
            float scale = rect.height / 110f;
            // An item that starts with "#" and parses as an HTML colour is shown as a swatch and
            // gets no text. A "#" string that fails to parse falls through and is drawn as text.
            if (item.StartsWith("#") && ColorUtility.TryParseHtmlString(item, out Color colour))
            {
                Panel(new Rect(rect.x + SlotHeight * scale, rect.y + 20f * scale,
                    rect.width - 92f * scale, rect.height - 40f * scale),
                    faded ? new Color(colour.r, colour.g, colour.b, CardPopSeconds) : colour, false);
                return;
            }
            // The text is shrunk until it fits inside the plaque.
            Rect r = new Rect(rect.x + rect.width * 0.09f, rect.y + 6f * scale,
                rect.width * 0.82f, rect.height - 12f * scale);
            // The wood style's font size is reset from _linkText on every call, so shrinking for
            // one card does not carry over to the next.
            _linkWood.fontSize = _linkText.fontSize;
            // The size drops by 2 until the text fits the width or the size is 18 or less.
            // Starting at 30 with text that never fits, it stops at 18; starting at an odd 31, it
            // stops at 17.
            while (_linkWood.fontSize > 18
                   && _linkWood.CalcHeight(new GUIContent(item), r.width) > r.height)
            {
                _linkWood.fontSize -= 2;
            }
            // A wrong card always gets dark red ink. Otherwise a faded card gets SignInk at 0.75
            // alpha.
            _linkWood.normal.textColor = state == 3 ? new Color(0.35f, 0.05f, 0.05f)
                : faded ? new Color(SignInk.r, SignInk.g, SignInk.b, 0.75f) : SignInk;
            UiText.Label(r, item, _linkWood);
        }

        /// <summary>The owl under the stage: idle frames and a gentle bob while
        /// waiting, a surprised wobble when wrong, happy hops with a star burst
        /// when right.</summary>
        private void DrawLinkOwl(Rect room, bool wrong, bool right, float now)
        {
            // This still picture is the fallback. It is replaced by an animation frame only when
            // the owl has at least eight frames and the chosen frame loads.
            Texture2D owl = MiniArt.Get(LinkArt, wrong ? "owl_surprised" : "owl_happy");
            if (ArtFrameCount(LinkArt, "owl") >= 8)
            {
                bool hop = Mathf.Repeat(now, 3.4f) < 0.12f;
                float tick = Mathf.Repeat(now, 9f);
                // Right alternates frames 5 and 7 every 0.4 s from _linkSeenAt. Wrong shows 4 for
                // the first 0.8 s, then 6. When waiting, frame 1 shows for the first 0.12 s of
                // every 3.4 s; on a 9 s cycle, frame 3 shows from 6 to 7.2 s, frame 2 from 3 to
                // 3.8 s, and frame 0 otherwise.
                int frame = right
                    ? (Mathf.Repeat(now - _linkSeenAt, 0.8f) < 0.4f ? 5 : 7)
                    : wrong ? (now - _linkSeenAt < 0.8f ? 4 : 6)
                    : hop ? 1
                    : tick > 6f && tick < 7.2f ? 3 : tick > 3f && tick < 3.8f ? 2 : 0;
                owl = MiniArt.Get(LinkArt, "anim/owl_" + frame) ?? owl;
            }
            if (owl == null) { return; }
            // The owl is capped by room height, room width and 240 px. In a 300×200 room the
            // height is min(110, 315, 240) = 110, and the width follows the picture's aspect.
            float height = Mathf.Min(room.height * 0.55f, room.width * 1.05f, 240f);
            float width = height * owl.width / owl.height;
            // When right, the lift is an absolute sine of time since _linkSeenAt, which gives
            // repeated hops up to 12% of the height. Otherwise a ±4 px idle bob is used.
            float hopLift = right
                ? Mathf.Abs(Mathf.Sin((now - _linkSeenAt) * 9f)) * height * 0.12f
                : Mathf.Sin(now * 2.2f) * 4f;
            Rect rect = new Rect(room.center.x - width / 2f, room.yMax - height - hopLift, width, height);
            // A slow ±0.025 sway is always applied. A wrong answer adds a wobble of up to 0.12
            // timed from _linkSeenAt. The squash is anchored at the bottom centre, so the feet
            // stay put.
            float roll = 0.025f * Mathf.Sin(now * 2.4f)
                         + (wrong ? 0.12f * Wobble(now - _linkSeenAt, 3f, 6f) : 0f);
            ArtSquash(rect, owl, new Vector2(rect.center.x, rect.yMax), 1f - roll, 1f + roll, 0f,
                Color.white);
            if (right)
            {
                // The star burst is driven by elapsed time since _linkSeenAt, so it replays from
                // the start whenever that stamp changes.
                StarBurst(new Vector2(rect.center.x, rect.y + height * 0.3f), height * 0.75f,
                    now - _linkSeenAt, 0.9f, Sun);
            }
        }

        /// <summary>A rope from the right edge of the left card towards the
        /// right card, drawn as far as reach (0 to 1), with a ring at each
        /// end.</summary>
        private void LinkRope(Rect left, Rect right, Color tint, float reach = 1f)
        {
            Texture2D art = MiniArt.Get(LinkArt, "rope");
            Texture2D ring = MiniArt.Get(LinkArt, "rope_ring");
            // Both ends sit 6 px inside the card edges, at the vertical centre of each card.
            Vector2 from = new Vector2(left.xMax - 6f, left.center.y);
            // Reach is clamped to at least 0.02, so a rope that is just starting still has a short
            // visible length.
            Vector2 to = Vector2.Lerp(from, new Vector2(right.x + 6f, right.center.y),
                Mathf.Max(0.02f, reach));
            Vector2 delta = to - from;
            float length = delta.magnitude;
            // Ropes under 1 px are skipped entirely, rings included.
            if (length < 1f) { return; }
            // The rope thickness is 30% of the left card's height, kept between 14 and 30 px.
            float wide = Mathf.Clamp(left.height * 0.3f, 14f, 30f);
            Vector2 mid = (from + to) / 2f;
            float angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;
            if (art != null)
            {
                // The sprite is stretched 0.3 × wide past each end, so it tucks under the rings.
                // ArtSpriteTurned then rotates it about the midpoint.
                ArtSpriteTurned(new Rect(mid.x - length / 2f - wide * 0.3f, mid.y - wide / 2f,
                        length + wide * 0.6f, wide),
                    art, mid, angle, tint);
            }
            else
            {
                // Without rope art, a Sun-coloured 8 px bar is drawn under a GUI matrix rotated
                // about the midpoint. The matrix is restored right after, so later drawing is not
                // rotated.
                var save = UnityEngine.GUI.matrix;
                UnityEngine.GUI.matrix = save * Matrix4x4.Translate(mid)
                         * Matrix4x4.Rotate(Quaternion.Euler(0f, 0f, angle)) * Matrix4x4.Translate(-mid);
                Panel(new Rect(mid.x - length / 2f, mid.y - 4f, length, 8f), Sun, false);
                UnityEngine.GUI.matrix = save;
            }
            if (ring == null) { return; }
            // Rings are 1.5 × the rope thickness and slightly wider than tall. Both ends get the
            // same tint as the rope.
            float rs = wide * 1.5f;
            foreach (Vector2 end in new[] { from, to })
            {
                ArtSprite(new Rect(end.x - rs * 0.58f, end.y - rs * 0.5f, rs * 1.17f, rs),
                    ring, tint);
            }
        }

        /// <summary>Nine-slice drawing of a source rect of the picture: l, t, r
        /// and b are the source borders, scaled by scale (less when the rect is
        /// too small); only the middle stretches. Draws on repaint only.</summary>
        private static void ArtSliceSource(Rect rect, Texture2D picture, Rect source, float l = 0f, float t = 0f,
            float r = 0f, float b = 0f, float scale = 1f)
        {
            // All drawing happens on Repaint only; layout and input events leave here. Empty rects
            // and a null picture are also skipped.
            if (picture == null || Event.current.type != EventType.Repaint
                || rect.width <= 0f || rect.height <= 0f)
            {
                return;
            }
            // Borders shrink when they would overflow the rect. With l = r = 42, scale 1 and a
            // 50-wide rect, ho = min(1, 50/84) ≈ 0.595, so each cap is about 25 px and the middle
            // column has zero width.
            float ho = Mathf.Min(scale, l + r > 0f ? rect.width / (l + r) : scale);
            float vo = Mathf.Min(scale, t + b > 0f ? rect.height / (t + b) : scale);
            float[] bx = { rect.x, rect.x + l * ho, rect.xMax - r * ho, rect.xMax };
            float[] by = { rect.y, rect.y + t * vo, rect.yMax - b * vo, rect.yMax };
            float[] sx = { source.x, source.x + l, source.xMax - r, source.xMax };
            float[] sy = { source.y, source.y + t, source.yMax - b, source.yMax };
            for (int row = 0; row < 3; row++)
            {
                for (int col = 0; col < 3; col++)
                {
                    Rect dest = new Rect(bx[col], by[row], bx[col + 1] - bx[col], by[row + 1] - by[row]);
                    // Cells with no destination size, or with an empty source span, are skipped.
                    // These are the collapsed middles and zero borders.
                    if (dest.width <= 0.01f || dest.height <= 0.01f || sx[col + 1] <= sx[col]
                        || sy[row + 1] <= sy[row])
                    {
                        continue;
                    }
                    // Source rects are in top-down pixels, but texture coordinates count from the
                    // bottom. The v origin is therefore 1 minus the cell's lower source edge over
                    // the picture height.
                    Rect src = new Rect(sx[col] / picture.width,
                        1 - sy[row + 1] / picture.height,
                        (sx[col + 1] - sx[col]) / picture.width,
                        (sy[row + 1] - sy[row]) / picture.height);
                    UnityEngine.GUI.DrawTextureWithTexCoords(dest, picture, src, alphaBlend: true);
                }
            }
        }

        /// <summary>The plain table for when the magnet art is missing: rim,
        /// table, holes, numbered discs for the cups, the magnet marker and the
        /// ball.</summary>
        private void DrawMagnetPlain(Rect body, DralaRia.MiniGames.Magnet.MagnetGame game,
            ActivityController activity)
        {
            // Status and progress are drawn even when no round is active.
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            var round = game.Round;
            // Nothing of the table is drawn while idle, when the game is over, or when there is no
            // round.
            if (round == null || game.Current == DralaRia.MiniGames.Magnet.MagnetGame.Step.Idle
                || game.Current == DralaRia.MiniGames.Magnet.MagnetGame.Step.Over) { return; }
            bool tapping = game.Current == DralaRia.MiniGames.Magnet.MagnetGame.Step.Tap;
            bool missing = game.Current == DralaRia.MiniGames.Magnet.MagnetGame.Step.Wrong;
            bool celebrating = game.Current == DralaRia.MiniGames.Magnet.MagnetGame.Step.Right;
            float top = DrawAskAndLetters(body, round, game.Labels, game.Good, game.Mistake, celebrating,
                missing);
            // A miss in the last 2.5 s while tapping shows the miss count. Otherwise, tapping with
            // the ball still shows the prompt, using the touch text when touch controls are live.
            // Any other case shows the turn text.
            string line = (game.SinceMiss < 2.5 && tapping && game.Misses > 0)
                ? _text.Format("magnet.misses", game.Misses.ToString(), "3")
                : (tapping && !game.Moving)
                    ? _text.Get(TouchControls.Live ? "magnet.go.touch" : "magnet.go")
                    : _text.Get("magnet.turn");
            Rect lineBar = new Rect(body.x + 30f, top, body.width - 60f, 34f);
            UiText.Label(lineBar, line, FitStyle(new GUIStyle(_small)
                { alignment = TextAnchor.MiddleCenter, fontSize = 24 }, line, lineBar));
            top = lineBar.yMax + 6f;
            Rect side = new Rect(body.x + 16f, top, body.width - 32f,
                Mathf.Max(220f, body.yMax - top - 8f));
            // The table is fitted to the space below the line. A 600×400 area gives width min(600,
            // 400/0.8) = 500 and a 500×400 table. Any spare height is split 40% above and 60%
            // below.
            float proportion = 0.8f;
            float width = Mathf.Min(side.width, side.height / proportion);
            Rect table = new Rect(side.center.x - width / 2f,
                side.y + Mathf.Max(0f, (side.height - width * proportion) * 0.4f),
                width, width * proportion);
            // Both game coordinates are scaled by the table width, not its height. Values along
            // the second axis therefore reach only 0.8 across a table that is 0.8 as tall as it is
            // wide.
            Vector2 At(double up, double across) => new Vector2(table.x + (float)up * width,
                table.y + (float)across * width);
            void Disc(Vector2 centre, float radius, Color colour) { Dot(new Rect(centre.x - radius, centre.y - radius, radius * 2f, radius * 2f), colour); }
            // The rim flashes Wrong on a miss and Done when right; otherwise it is faint white.
            Panel(new Rect(table.x - 6, table.y - 6, table.width + 12, table.height + 12),
                missing ? Wrong : celebrating ? Done : new Color(1f, 1f, 1f, 0.22f), true);
            Bar(table, MagnetTable);
            if (tapping)
            {
                // A tap anywhere on the table is the guess: a grid of invisible
                // cells, numbered from 1 in reading order.
                float cellW = table.width / MagnetTapColumns;
                float cellH = table.height / MagnetTapRows;
                for (int row = 0; row < MagnetTapRows; row++)
                {
                    for (int column = 0; column < MagnetTapColumns; column++)
                    {
                        // If MagnetTapColumns were 4, a tap in row 1, column 2 would send Option
                        // 1×4+2+1 = 7.
                        Tap(new Rect(table.x + column * cellW, table.y + row * cellH, cellW, cellH),
                            new TapAction { Option = row * MagnetTapColumns + column + 1 });
                    }
                }
            }
            // Each hole is a dark disc 5% of the table width in radius, with a black centre at 60%
            // of that.
            foreach (var hole in game.Holes)
            {
                double up = hole.Item1, across = hole.Item2;
                Disc(At(up, across), 0.05f * width, new Color(0.05f, 0.08f, 0.08f));
                Disc(At(up, across), 0.05f * width * 0.6f, Color.black);
            }
            // Cup is a radius in table widths. The letter's font is 90% of that radius in pixels,
            // clamped to 18–44.
            float size = (float)game.Cup * width;
            GUIStyle big = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter,
                fontSize = Mathf.Clamp(Mathf.RoundToInt(size * 0.9f), 18, 44), fontStyle = FontStyle.Bold };
            big.normal.textColor = CellInk;
            // The loop reads exactly three entries from Cups, CaveGem and CaveLetter.
            for (int i = 0; i < 3; i++)
            {
                Vector2 spot = At(game.Cups[i].Item1, game.Cups[i].Item2);
                // Colour priority runs in order: the good cup when celebrating, the wrong pick on
                // a miss, the good cup on a miss (shown in Sun), and each cup's own gem colour
                // otherwise.
                Color base_ = celebrating && i == game.Good ? Done
                           : missing && i == game.Mistake ? Wrong
                           : missing && i == game.Good ? Sun : CaveGem[i];
                Disc(spot, size + 5, new Color(1, 1, 1, 0.85f));
                Disc(spot, size, base_);
                UiText.Label(new Rect(spot.x - size, spot.y - size, size * 2, size * 2), CaveLetter[i], big);
            }
            if (tapping)
            {
                // The marker's radius is 3.5% of the table width, clamped to 12–26 px. It is drawn
                // as two half-bars in red and blue over a faint halo.
                Vector2 magnet = At(game.MagnetX, game.MagnetY);
                float r = Mathf.Clamp(width * 0.035f, 12, 26);
                Disc(magnet, r * 1.5f, new Color(1, 1, 1, 0.18f));
                Bar(new Rect(magnet.x - r, magnet.y - r * 0.45f, r, r * 0.9f), new Color(0.9f, 0.26f, 0.24f));
                Bar(new Rect(magnet.x, magnet.y - r * 0.45f, r, r * 0.9f), new Color(0.30f, 0.50f, 0.95f));
            }
            Vector2 ball = At(game.X, game.Y);
            float ballSize = 0.035f * width;
            if (tapping)
            {
                // A dotted trail from the ball to the magnet.
                Vector2 offset = (At(game.MagnetX, game.MagnetY) - ball);
                float offsetLength = offset.magnitude;
                // Trail dots are at least 14 px apart, or 1.6 ball sizes if that is larger. They
                // start one ball size out and stop half a ball size short of the magnet.
                float step2 = Mathf.Max(14f, ballSize * 1.6f);
                if (offsetLength > ballSize * 2f)
                {
                    // Time.time shifts the first dot by up to one spacing, 1.6 spacings per
                    // second, so the dots appear to flow toward the magnet.
                    float flow = Mathf.Repeat(Time.time * 1.6f, 1f) * step2;
                    for (float on = ballSize + flow; on < offsetLength - ballSize * 0.5f; on += step2)
                    {
                        Disc(ball + offset / offsetLength * on, Mathf.Max(2.5f, ballSize * 0.22f),
                            new Color(1f, 0.92f, 0.45f, 0.75f));
                    }
                }
            }
            // The ball turns Wrong for 0.6 s after a miss, but only while tapping.
            bool flinch = game.SinceMiss < 0.6 && tapping;
            Disc(ball, ballSize, flinch ? Wrong : new Color(0.72f, 0.75f, 0.80f));
            Disc(new Vector2(ball.x - ballSize * 0.3f, ball.y - ballSize * 0.3f), ballSize * 0.32f,
                new Color(1, 1, 1, 0.8f));
        }

        /// <summary>The magnet game with its art: a wooden rim flashing on a
        /// wrong or right answer, the table with holes, numbered cups, the ball
        /// rolling along its path and, while tapping, the magnet pulling it;
        /// the plain drawing when the art is missing.</summary>
        private void DrawMagnet(Rect body, DralaRia.MiniGames.Magnet.MagnetGame game,
            ActivityController activity)
        {
            // The illustrated game needs the magnet and ball pictures, and MiniBackdrop must
            // succeed. MiniBackdrop is called only once both pictures load. Any failure hands the
            // whole frame to the plain drawing.
            if (MiniArt.Get(MagnetArt, "magnet") == null
                || MiniArt.Get(MagnetArt, "ball") == null
                || !MiniBackdrop(body, MagnetArt, "background"))
            {
                DrawMagnetPlain(body, game, activity);
                return;
            }
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            var round = game.Round;
            if (round == null || game.Current == DralaRia.MiniGames.Magnet.MagnetGame.Step.Idle
                || game.Current == DralaRia.MiniGames.Magnet.MagnetGame.Step.Over) { return; }
            float now = Time.unscaledTime;
            // Sounds play once per change of step. _magnetStepAt then times the cup wobble, the
            // ball settle, the star burst and the confetti.
            if (game.Current != _magnetStep)
            {
                if (game.Current == DralaRia.MiniGames.Magnet.MagnetGame.Step.Right)
                {
                    ArtSound.Play("fx.thunk", 0.8f, 1f, 0.06f);
                    ArtSound.Play("fx.collect", 1f, 1f, 0.06f);
                }
                else if (game.Current == DralaRia.MiniGames.Magnet.MagnetGame.Step.Wrong)
                {
                    ArtSound.Play("fx.thunk", 0.8f, 1f, 0.06f);
                    ArtSound.Play("fx.thud", 0.7f, 1f, 0.06f);
                }
                _magnetStep = game.Current;
                _magnetStepAt = now;
            }
            bool tapping = game.Current == DralaRia.MiniGames.Magnet.MagnetGame.Step.Tap;
            bool missing = game.Current == DralaRia.MiniGames.Magnet.MagnetGame.Step.Wrong;
            bool celebrating = game.Current == DralaRia.MiniGames.Magnet.MagnetGame.Step.Right;
            // Layout from here on follows DrawMagnetPlain. The table area has wider margins, and a
            // 40 px advance replaces measuring the line's rect.
            float top = DrawAskAndLettersArt(body, round, game.Labels, game.Good, game.Mistake, celebrating,
                missing);
            string line = (game.SinceMiss < 2.5 && tapping && game.Misses > 0)
                ? _text.Format("magnet.misses", game.Misses.ToString(), "3")
                : (tapping && !game.Moving)
                    ? _text.Get(TouchControls.Live ? "magnet.go.touch" : "magnet.go")
                    : _text.Get("magnet.turn");
            // Unlike the text choice above, the pink tint does not depend on tapping.
            Color lineTint = game.SinceMiss < 2.5 && game.Misses > 0
                ? new Color(1f, 0.82f, 0.78f) : Color.white;
            OutlinedLabel(new Rect(body.x + 30f, top, body.width - 60f, 34f), line, 24, lineTint);
            top += 40f;
            Rect side = new Rect(body.x + 26f, top + 8f, body.width - 52f,
                Mathf.Max(220f, body.yMax - top - 26f));
            // The table is 0.8 as tall as it is wide, fitted into the space left.
            const float art = 0.8f;
            float width = Mathf.Min(side.width, side.height / art);
            // A side area 600 wide and 600 tall gives a 480-tall table, leaving 120 spare. 48 of
            // that goes above the table.
            Rect table = new Rect(side.center.x - width / 2f,
                side.y + Mathf.Max(0f, (side.height - width * art) * 0.4f),
                width, width * art);
            Vector2 At(double up, double across) => new Vector2(table.x + (float)up * width,
                table.y + (float)across * width);
            void Disc(Vector2 centre, float radius, Color colour) { Dot(new Rect(centre.x - radius, centre.y - radius, radius * 2f, radius * 2f), colour); }
            // The outer flash is drawn first, so the wood rim covers all but its outermost 5 px.
            if (missing || celebrating)
            {
                Panel(new Rect(table.x - 16f, table.y - 16f, table.width + 32f, table.height + 32f),
                    missing ? Wrong : Done, true);
            }
            // The wood rim is drawn, then the green felt, then a 4 px shadow strip along the top
            // edge.
            Panel(new Rect(table.x - 11, table.y - 11, table.width + 22, table.height + 22), SignWood, true);
            Bar(table, new Color(0.18f, 0.50f, 0.30f));
            Bar(new Rect(table.x, table.y, table.width, 4f), new Color(0, 0, 0, 0.25f));
            if (tapping)
            {
                // A tap anywhere on the table is the guess: a grid of invisible
                // cells, numbered from 1 in reading order.
                float cellW = table.width / MagnetTapColumns;
                float cellH = table.height / MagnetTapRows;
                for (int row = 0; row < MagnetTapRows; row++)
                {
                    for (int column = 0; column < MagnetTapColumns; column++)
                    {
                        Tap(new Rect(table.x + column * cellW, table.y + row * cellH, cellW, cellH),
                            new TapAction { Option = row * MagnetTapColumns + column + 1 });
                    }
                }
            }
            // Each hole stacks three discs. The black core is shifted down 15% of the radius, so
            // the hole reads as deep.
            foreach (var hole in game.Holes)
            {
                double up = hole.Item1, across = hole.Item2;
                float wide = 0.05f * width;
                Disc(At(up, across), wide * 1.12f, new Color(0.10f, 0.30f, 0.18f));
                Disc(At(up, across), wide, new Color(0.04f, 0.07f, 0.06f));
                Disc(At(up, across) + new Vector2(0f, wide * 0.15f), wide * 0.7f, Color.black);
            }
            Texture2D cup = MiniArt.Get(MagnetArt, "cup");
            float size = (float)game.Cup * width;
            for (int i = 0; i < 3; i++)
            {
                Vector2 spot = At(game.Cups[i].Item1, game.Cups[i].Item2);
                // The cup picture is sized so the cup's circle, of diameter 2 × size, spans 62% of
                // its width, and its height keeps a 165:192 ratio. With size 20, cw ≈ 64.5 and ch
                // ≈ 75.1. The box rises 78% of its height above the cup's point.
                float cw = size * 2f / 0.62f;
                float ch = cw * 192f / 165f;
                Color glow = celebrating && i == game.Good ? Done
                    : missing && i == game.Mistake ? Wrong
                    : missing && i == game.Good ? Sun : CaveGem[i];
                // On a miss, the good cup pulses in scale between 0.92 and 1.08.
                float lift = missing && i == game.Good
                    ? 1f + 0.08f * Mathf.Sin(now * 8f) : 1f;
                // Only the good cup when right, or the wrong pick on a miss, wobbles. The wobble
                // is timed from the step change and pivots at the cup's bottom centre.
                float roll = (celebrating && i == game.Good) || (missing && i == game.Mistake)
                    ? 0.15f * Wobble(now - _magnetStepAt, 6f, 5f) : 0f;
                Rect cupBox = new Rect(spot.x - cw * 0.5f * lift, spot.y - ch * 0.78f * lift,
                    cw * lift, ch * lift);
                ArtStretch(cupBox, cup, new Vector2(cupBox.center.x, cupBox.yMax), roll, 0f,
                    Color.white);
                // The number disc on the cup's upper left.
                float dot = Mathf.Clamp(size * 0.8f, 14f, 34f);
                // The disc radius is 80% of the cup size, clamped to 14–34 px. Its letter size is
                // that radius times TouchTextBoost, clamped to 14–40.
                Vector2 tab = new Vector2(spot.x - cw * 0.32f, spot.y - ch * 0.5f);
                Disc(tab, dot + 3, Color.white);
                Disc(tab, dot, glow);
                OutlinedLabel(new Rect(tab.x - dot, tab.y - dot, dot * 2, dot * 2), CaveLetter[i],
                    Mathf.Clamp(Mathf.RoundToInt(dot * TouchTextBoost), 14, 40), Color.white);
            }
            // In this method, the variable named magnet holds the ball's position. The magnet's
            // own position comes from MagnetX and MagnetY.
            Vector2 magnet = At(game.X, game.Y);
            float ballSize = 0.035f * width;
            if (tapping)
            {
                // A dotted trail from the ball to the magnet.
                Vector2 offset = (At(game.MagnetX, game.MagnetY) - magnet);
                float offsetLength = offset.magnitude;
                float step2 = Mathf.Max(14f, ballSize * 1.6f);
                if (offsetLength > ballSize * 2f)
                {
                    float flow = Mathf.Repeat(Time.time * 1.6f, 1f) * step2;
                    for (float on = ballSize + flow; on < offsetLength - ballSize * 0.5f; on += step2)
                    {
                        Disc(magnet + offset / offsetLength * on, Mathf.Max(2.5f, ballSize * 0.22f),
                            new Color(1f, 0.92f, 0.45f, 0.8f));
                    }
                }
            }
            bool flinch = game.SinceMiss < 0.6 && tapping;
            // Roll and miss tracking change fields, so they run once per painted frame, not on
            // every GUI event.
            if (Event.current.type == EventType.Repaint)
            {
                // The ball spins as it moves sideways, and a new miss gives a
                // dust puff and a sound.
                if (!float.IsNaN(_magnetBall.x))
                {
                    // NaN in _magnetBall marks that there is no previous position yet.
                    Vector2 went = magnet - _magnetBall;
                    // Only moves under two ball sizes add spin, so a jump to a new round does not
                    // whirl the ball.
                    if (went.sqrMagnitude < ballSize * ballSize * 4f)
                    {
                        // Sideways travel over the ball's radius gives the turn in radians,
                        // converted to degrees. A 10 px move with a 20 px ball adds about 28.6°.
                        _magnetRoll += went.x / Mathf.Max(1f, ballSize) * Mathf.Rad2Deg;
                    }
                }
                _magnetBall = magnet;
                // A rise in Misses since the last paint, while tapping, starts the dust, the
                // sounds and the dip timer.
                if (game.Misses > _magnetMisses && tapping)
                {
                    _magnetMissAt = now;
                    ArtSound.Play("fx.plop", 0.9f, 0.7f, 0.06f);
                    ArtSound.Play("fx.fall", 0.4f, 1.3f, 0.06f);
                    Burst(Bits.Dust, magnet, 8, ballSize * 0.8f, new Color(0.1f, 0.2f, 0.12f, 0.7f), 1f);
                }
                // The count is stored on every paint, so misses that arrive outside tapping are
                // absorbed and never replay later.
                _magnetMisses = game.Misses;
            }
            float flat = now - _magnetMissAt;
            // For 0.35 s after a miss, the ball and its shadow grow back through EaseOutBack. At
            // 0.175 s, for example, the ease is taken at 0.5.
            float dip = flat < 0.35f ? EaseOutBack(flat / 0.35f) : 1f;
            Disc(magnet + new Vector2(ballSize * 0.2f, ballSize * 0.3f), ballSize * dip,
                new Color(0f, 0f, 0f, 0.3f));
            // On a right or wrong step, the ball shrinks by up to 35% over 0.3 s. At 0.15 s it is
            // 0.825 of its size.
            float settle = (missing || celebrating)
                ? Mathf.Clamp01((now - _magnetStepAt) / 0.3f) : 0f;
            float diameter = ballSize * dip * (1f - 0.35f * settle);
            ArtSpriteTurned(new Rect(magnet.x - diameter, magnet.y - diameter, diameter * 2f,
                diameter * 2f), MiniArt.Get(MagnetArt, "ball"), magnet, _magnetRoll,
                flinch ? new Color(1f, 0.5f, 0.45f) : Color.white);
            if (celebrating)
            {
                StarBurst(magnet, ballSize * 4f, now - _magnetStepAt, 1f, Sun);
            }
            // The star burst is redrawn every call from elapsed time. The confetti instead goes
            // through Once with the step's start stamp.
            if (celebrating && Once("magnet.right", _magnetStepAt))
            {
                Burst(Bits.Confetti, magnet, 26, ballSize * 0.5f, Sun, 1.2f);
            }
            if (tapping)
            {
                // The bearing points from the magnet toward the ball, plus 90°. When they are
                // within 1 px, it falls back to 0.
                Vector2 above = At(game.MagnetX, game.MagnetY);
                float reach = Mathf.Clamp(width * 0.09f, 34f, 76f);
                Vector2 toPull = magnet - above;
                float bearing = toPull.sqrMagnitude > 1f
                    ? Mathf.Atan2(toPull.y, toPull.x) * Mathf.Rad2Deg + 90f : 0f;
                Texture2D pullFrame = game.Moving
                    ? ArtFrame(MagnetArt, "magnet_pull", now, 6f, true) : null;
                // While the ball moves and there are at least three pull frames, frames 1 and 2
                // alternate six times a second. If the numbered frame fails to load, the frame
                // from ArtFrame is kept.
                if (pullFrame != null && ArtFrameCount(MagnetArt, "magnet_pull") >= 3)
                {
                    pullFrame = MiniArt.Get(MagnetArt,
                        "anim/magnet_pull_" + (1 + Mathf.FloorToInt(now * 6f) % 2)) ?? pullFrame;
                    // The pull frames are a horseshoe whose pivot sits near its
                    // edge, turned toward the ball.
                    float bowLength = reach * 0.95f;
                    float bowWide = bowLength * pullFrame.width / pullFrame.height;
                    // The pivot sits 27% across the frame, and the turn is bearing minus 90°. The
                    // bow's width follows the frame's aspect.
                    ArtSpriteTurned(new Rect(above.x - bowWide * 0.27f, above.y - bowLength / 2f,
                        bowWide, bowLength), pullFrame, above, bearing - 90f, Color.white);
                }
                else
                {
                    // Without pull frames, the still magnet is a square, reach px on a side,
                    // turned about its centre.
                    ArtSpriteTurned(new Rect(above.x - reach / 2f, above.y - reach / 2f, reach, reach),
                        MiniArt.Get(MagnetArt, "magnet"), above, bearing, Color.white);
                }
            }
            // Particles are drawn last, so they sit above the table, cups and ball.
            DrawBits();
        }

        /// <summary>Where the player is looking: the view's yaw, else the
        /// player's own.</summary>
        private float CameraYaw { get {
                // The view's yaw wins when there is one. Otherwise the player's own yaw is used,
                // and 0 when there is no player.
                var view = _input != null ? _input.ViewReference : null;
                if (view != null) { return view.eulerAngles.y; }
                return _player != null ? _player.transform.eulerAngles.y : 0f;
            } }

        /// <summary>
        /// With no player, positions fall back to the world origin.
        /// </summary>
        private Vector3 PlayerPosition => _player != null ? _player.transform.position : Vector3.zero;

        /// <summary>The world's maps, when the interactor has a context.</summary>
        private WorldMaps Maps => _interactor != null && _interactor.Context != null ? _interactor.Context.Maps : null;

        /// <summary>Whether this player has the minimap switched on.</summary>
        private bool MinimapOn => _player != null && MinimapSetting.IsOn(_player.Index);

        /// <summary>Keeps the minimap painted for the sheet the player is on
        /// (throttled), and runs the help key too.</summary>
        private void UpdateMaps()
        {
            // Without a player, neither help nor the minimap is handled.
            if (_player == null) { return; }
            // Help is checked before the minimap switch and throttle, so it works even with the
            // minimap off.
            if (_player.Menu.HelpAsked)
            {
                // The request is cleared before help opens, so one key press shows help only once.
                // The player asked for it, so it does not step aside for toasts.
                _player.Menu.HelpAsked = false;
                ShowHelp(12f);
                _helpAsked = true;
            }
            // Painting runs at most once per MinimapEvery seconds of unscaled time, so it keeps
            // going while the game is paused.
            if (!MinimapOn || Time.unscaledTime < _minimapAt) { return; }
            _minimapAt = Time.unscaledTime + MinimapEvery;
            var maps = Maps;
            // Missing maps or no sheet at the player's spot leaves the minimap marked not ready,
            // and nothing is painted.
            MapSheet sheet = maps != null ? maps.SheetAt(PlayerPosition) : null;
            if (sheet == null)
            {
                _minimapReady = false;
                return;
            }
            // The sheet is painted, then marks are collected for the same position and yaw. Only
            // then is the minimap flagged ready.
            PaintMinimap(sheet, PlayerPosition, CameraYaw);
            CollectMarks(maps, sheet, PlayerPosition, CameraYaw);
            _minimapReady = true;
        }
    }
}
