/*
 * Draws the order mini-game: tickets are tapped into numbered slots, shown either as wagons of a
 * departing train or, for strip puzzles, as a pool of tickets beside a numbered line. DrawOrder
 * first checks that the art is present, falling back to DrawOrderPlain, then compares the game's
 * step, taken count and selection with cached fields to detect changes each frame. Those changes
 * set the timestamps _orderStepAt and _orderTakenAt that drive every animation, and trigger
 * sounds. Ticket centres recorded in _orderTicketSpots while the grid is drawn become the start
 * point of the flight when a later take occurs. OrderTicket draws the sliced ticket art for both
 * layouts.
 */
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Order;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        // ------------------------------------------------------------ order game

        private void DrawOrder(Rect body, OrderGame game, ActivityController activity)
        {
            // The timeline background is chosen only for year-ordering puzzles, and only when that
            // art exists; otherwise the generic background is used.
            var backdrop = game.Puzzle != null && game.Puzzle.ValueKey == "order.year"
                && MiniArt.Get(OrderArt, "background_timeline") != null
                ? "background_timeline"
                : "background";
            // Short-circuiting means MiniBackdrop is only called once both ticket and wagon art
            // exist; if it returns false, the plain layout is drawn instead.
            if (MiniArt.Get(OrderArt, "ticket") == null || MiniArt.Get(OrderArt, "wagon") == null
                || !MiniBackdrop(body, OrderArt, backdrop))
            {
                DrawOrderPlain(body, game, activity);
                return;
            }

            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            var puzzle = game.Puzzle;
            // Status and progress stay visible while waiting or done; only the puzzle itself is
            // skipped.
            if (puzzle == null || game.Current == OrderGame.Step.Waiting || game.Current == OrderGame.Step.Done)
            {
                return;
            }

            // Built lazily from _resultTitle and cached across frames; _orderWord below derives
            // from it.
            if (_cellText == null)
            {
                _cellText = new GUIStyle(_resultTitle) { fontSize = 34 };
            }

            var now = Time.unscaledTime;
            // A step change restarts the clock that the departure, hop and mistake shake measure
            // from, and plays its sounds only once per transition.
            if (game.Current != _orderStep)
            {
                _orderStep = game.Current;
                _orderStepAt = now;
                if (game.Current == OrderGame.Step.Right)
                {
                    ArtSound.Play("world.bell", 0.8f, 1f, 0.06f);
                    ArtSound.Play("fx.rumble", 0.6f, 1.2f, 0.06f);
                }

                if (game.Current == OrderGame.Step.Wrong)
                {
                    ArtSound.Play("fx.boing", 0.8f, 0.7f, 0.06f);
                }

                if (game.Current == OrderGame.Step.Placing)
                {
                    ClearBits();
                }
            }

            // Only growth of the taken list starts a flight; a shrink just resyncs the counter.
            // The stamp pitch rises 0.04 per ticket, so the third take plays at 0.95 + 0.12 =
            // 1.07.
            if (game.Taken.Count != _orderTakenSeen)
            {
                if (game.Taken.Count > _orderTakenSeen)
                {
                    _orderTakenAt = now;
                    var from = game.Taken[game.Taken.Count - 1];
                    // An out-of-range index gives Vector2.zero, which the flight check treats as
                    // having no start point.
                    _orderFlyFrom = from >= 0 && from < _orderTicketSpots.Length ? _orderTicketSpots[from] : Vector2.zero;
                    ArtSound.Play("fx.stamp", 0.8f, 0.95f + 0.04f * game.Taken.Count, 0.06f);
                }

                _orderTakenSeen = game.Taken.Count;
            }

            if (game.Selected != _orderSelectedSeen)
            {
                // No tock is played when the previously seen selection is negative.
                if (_orderSelectedSeen >= 0 && game.Current == OrderGame.Step.Placing)
                {
                    ArtSound.Play("fx.tock", 0.25f, 1.2f, 0.05f);
                }

                _orderSelectedSeen = game.Selected;
            }

            // Resizing clears all recorded spots to zero, so the next take before a redraw gets no
            // flight.
            if (_orderTicketSpots.Length != puzzle.Items.Count)
            {
                _orderTicketSpots = new Vector2[puzzle.Items.Count];
            }

            // Strip puzzles use a separate layout and never reach the train code below.
            if (puzzle.Strip)
            {
                DrawOrderTicketStrip(body, game, puzzle, now);
                return;
            }

            var picking = game.Current == OrderGame.Step.Placing;
            var wrong = game.Current == OrderGame.Step.Wrong;
            var right = game.Current == OrderGame.Step.Right;
            var revealed = right || wrong;
            var barTop = body.y + 100f;
            if (game.TimeLimit > 0d)
            {
                // Skipped when there is no limit, which also keeps the share from dividing by
                // zero.
                OrderTimeBar(body, barTop, (float)(game.TimeLeft / game.TimeLimit));
            }

            // The train: wagons left to right, the locomotive at the front.
            var count = puzzle.Items.Count;
            // The rail is the wagons' bottom edge, capped 4 px below the body.
            var rail = Mathf.Min(SceneY(body, 0.962f), body.yMax + 4f);
            var loco = MiniArt.Get(OrderArt, "locomotive");
            var gap = 6f;
            // Space is shared among count wagons plus 1.1 wagon-widths for the locomotive; a 1240
            // px body with 5 items gives 1200 / 6.1 − 6 ≈ 190.7 px, under the 260 px cap.
            var wagonW = Mathf.Min(260f, (body.width - 40f) / (count + 1.1f) - gap);
            // Keeps the wagon art's 384:207 proportions.
            var wagonH = wagonW * 207f / 384f;
            var locoH = wagonH * 1.45f;
            // Without locomotive art its width is zero, so the train centres on the wagons alone.
            var locoW = loco != null ? locoH * loco.width / loco.height : 0f;
            var trainW = count * (wagonW + gap) + locoW;
            // After a 0.35 s pause in the right step the train accelerates quadratically; 1 s in,
            // it has moved 0.65² × 1400 ≈ 592 px right.
            var depart = right ? Mathf.Pow(Mathf.Max(0f, now - _orderStepAt - 0.35f), 2f) * 1400f : 0f;
            var trainX = body.center.x - trainW / 2f + depart;
            var wagonY = rail - wagonH;
            var rattle = depart > 0f ? Mathf.Abs(Mathf.Sin(now * 22f)) * 2.5f : 0f;
            // Nudge is a scaled Wobble of the time since the last take; wagons and locomotive
            // shift by half of it.
            var nudge = 4f * Wobble(now - _orderTakenAt, 3f, 7f);

            var mascotH = Mathf.Min(wagonH * 1.9f, 220f);
            var mascot = MiniArt.Get(OrderArt, wrong ? "raccoon_worried" : "raccoon_happy");
            if (mascot != null)
            {
                var mascotW = mascotH * mascot.width / mascot.height;
                // Room is the gap left of the train; the mascot appears only if 80% of its width
                // fits there.
                var room = body.center.x - trainW / 2f - body.x;
                if (room > mascotW * 0.8f)
                {
                    var hop = right ? Mathf.Abs(Mathf.Sin((now - _orderStepAt) * 8f)) * mascotH * 0.08f : 0f;
                    var spot = new Rect(body.x + Mathf.Max(4f, room - mascotW - 6f), wagonY - mascotH * 0.55f - hop, mascotW, mascotH);
                    // The happy art goes through ArtCropped with 88% of its height, its rect
                    // shifted down by the remaining 12% so its bottom edge stays where the full
                    // sprite's would be.
                    if (!wrong)
                    {
                        ArtCropped(new Rect(spot.x, spot.y + spot.height * 0.12f, spot.width, spot.height * 0.88f), mascot,
                            new Rect(0f, 0f, 1f, 0.88f), Color.white);
                    }
                    else
                    {
                        ArtSprite(spot, mascot, Color.white);
                    }
                }
            }

            for (var slot = 0; slot < count; slot++)
            {
                // Rattle lifts even slots by half and odd slots by one and a half of its value, so
                // neighbours bounce out of step.
                var wagon = new Rect(trainX + slot * (wagonW + gap) + nudge * 0.5f, wagonY - rattle * (slot % 2 + 0.5f), wagonW, wagonH);
                // The most recently filled wagon gets an extra bounce starting 0.2 s after the
                // take.
                if (slot == game.Taken.Count - 1)
                {
                    wagon.y += 6f * Wobble(now - _orderTakenAt - 0.2f, 3f, 6f);
                }

                // On a wrong answer every slot counts as filled; slots past the taken list then
                // show the item with the same index as the slot.
                var filled = slot < game.Taken.Count || wrong;
                var item = slot < game.Taken.Count ? game.Taken[slot] : slot;
                var next = picking && slot == game.Taken.Count;
                // An empty slot next in line uses the filling art; on wrong, the slot at the taken
                // count shows the wrong art; other filled slots show the right art once revealed,
                // plain wagon otherwise.
                var artName = !filled
                    ? next ? "wagon_filling" : "wagon"
                    : wrong && slot == game.Taken.Count ? "wagon_wrong"
                    : revealed ? "wagon_right" : "wagon";
                // Missing variant art falls back to the plain wagon.
                var art = MiniArt.Get(OrderArt, artName) ?? MiniArt.Get(OrderArt, "wagon");
                // After a mistake, wagons beyond the mistaken slot fade to 80% alpha.
                var tint = wrong && slot > game.Taken.Count ? new Color(1f, 1f, 1f, 0.8f) : Color.white;
                if (artName == "wagon_filling")
                {
                    // The filling art is drawn wider than the wagon and bottom-anchored so 19% of
                    // its height hangs below the wagon's bottom edge.
                    var fillW = wagonW / 0.86f;
                    var fillH = fillW * art.height / art.width;
                    ArtSprite(new Rect(wagon.center.x - fillW / 2f, wagon.yMax - fillH * 0.81f, fillW, fillH), art, tint);
                }
                else
                {
                    ArtSprite(wagon, art, tint);
                }

                var number = new Rect(wagon.x + wagon.width * 0.08f, wagon.y + wagon.height * 0.02f, wagon.width * 0.16f, wagon.width * 0.16f);
                // The badge is 16% of the wagon width; a 190 px wagon gives a 30.4 px badge and
                // font size 19, clamped to 12–34.
                var numberStyle = new GUIStyle(_cellText)
                {
                    alignment = TextAnchor.MiddleCenter,
                    fontSize = Mathf.Clamp(Mathf.RoundToInt(number.height * 0.62f), 12, 34),
                    wordWrap = false
                };
                numberStyle.normal.textColor = SignInk;
                UiText.Label(number, (slot + 1).ToString(), numberStyle);

                if (filled)
                {
                    var cargo = new Rect(wagon.x + wagon.width * 0.18f, wagon.y + wagon.height * 0.3f, wagon.width * 0.64f, wagon.height * 0.29f);
                    var label = OrderLabel(puzzle.Items[item]);
                    var cargoStyle = new GUIStyle(FitStyle(_cellText, label, cargo));
                    cargoStyle.normal.textColor = SignInk;
                    UiText.Label(cargo, label, cargoStyle);
                }

                // Values are indexed by item, not slot, so each wagon shows the value of the
                // ticket it holds; with a ValueKey they are formatted through _text.
                if (revealed && puzzle.Values != null)
                {
                    var value = string.IsNullOrEmpty(puzzle.ValueKey)
                        ? puzzle.Values[item]
                        : _text.Format(puzzle.ValueKey, new object[] { puzzle.Values[item] });
                    var valueRect = new Rect(wagon.x + 4f, wagon.y - 34f, wagon.width - 8f, 30f);
                    Panel(valueRect, new Color(SignPaper.r, SignPaper.g, SignPaper.b, 0.92f), false);
                    var valueStyle = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter };
                    valueStyle.normal.textColor = SignInk;
                    UiText.Label(valueRect, value, FitStyle(valueStyle, value, valueRect));
                }
            }

            if (loco != null)
            {
                // The locomotive sits after the last wagon, overlapping by half a gap.
                var locoRect = new Rect(trainX + count * (wagonW + gap) - gap * 0.5f + nudge * 0.5f, rail - locoH * 0.985f - rattle, locoW, locoH);
                // While departing, an animated frame is used if ArtFrame returns one; otherwise
                // the still art breathes vertically by ±1.2%.
                var frame = depart > 0f ? ArtFrame(OrderArt, "loco", now, 10f, true) : null;
                if (frame != null)
                {
                    var frameW = locoH * frame.width / frame.height;
                    ArtSprite(new Rect(locoRect.x, rail - locoH, frameW, locoH), frame, Color.white);
                }
                else
                {
                    ArtSquash(locoRect, loco, new Vector2(locoRect.center.x, locoRect.yMax), 1f,
                        1f + 0.012f * Mathf.Sin(now * 3f), 0f, Color.white);
                }

                // The key changes six times a second, so smoke is requested at that rate while
                // departing.
                if (depart > 0f && Once("order.smoke", Mathf.Floor(now * 6f)))
                {
                    Burst(Bits.Smoke, new Vector2(locoRect.x + locoRect.width * 0.68f, locoRect.y + locoRect.height * 0.1f), 2,
                        locoH * 0.18f, new Color(0.95f, 0.95f, 0.95f, 0.8f), 1f);
                }

                var puff = MiniArt.Get(OrderArt, "steam_puff");
                // At rest one puff cycles every 1.6 s; on right, three puffs share a 0.25 s period
                // staggered by a third. Each grows from 25% to 60% of locomotive height, drifts
                // up-left and fades out.
                var period = right ? 0.25f : 1.6f;
                for (var p = 0; p < 3; p++)
                {
                    var phase = (now + p * period / 3f) % period / period;
                    if (!right && p > 0)
                    {
                        break;
                    }

                    var size = locoH * (0.25f + 0.35f * phase);
                    var at = new Vector2(locoRect.x + locoRect.width * 0.68f - phase * size * 0.8f,
                        locoRect.y + locoRect.height * 0.1f - phase * locoH * 0.5f);
                    ArtSprite(new Rect(at.x - size / 2f, at.y - size / 2f, size, size * 193f / 186f), puff,
                        new Color(1f, 1f, 1f, 0.9f * (1f - phase)));
                }
            }

            // The tickets still to load, laid out in a grid above the train.
            var gridTop = barTop + 30f;
            // The grid runs from below the time bar to above the wagons, leaving 50 px for value
            // tags when the puzzle has values, 24 px otherwise.
            var grid = new Rect(body.x + 30f, gridTop, body.width - 60f, wagonY - (puzzle.Values != null ? 50f : 24f) - gridTop);
            // Both orientations hold 15 cells: 3×5 upright, 5×3 landscape.
            var cols = _upright ? 3 : 5;
            var rows = _upright ? 5 : 3;
            var cellW = grid.width / cols;
            var cellH = grid.height / rows;
            // Ticket height is limited by the cell height and by the cell width at the ticket's
            // proportions.
            var ticketH = Mathf.Min(cellH - 12f, (cellW - 12f) / 3.3f * 1.25f);
            if (_orderWord == null)
            {
                _orderWord = new GUIStyle(_cellText) { wordWrap = false };
            }

            // Each cell reserves a left indent of 0.75 × ticket height that stays inside the tap
            // rect.
            var ticketW = cellW - 12f - ticketH * 0.75f;
            var textBox = new Rect(0f, 0f, ticketW - 10f - OrderKnot(ticketH), ticketH * 0.8f);
            // All tickets share the smallest fitted font size so labels look uniform; single-word
            // labels are measured without wrapping.
            var fontSize = _cellText.fontSize;
            for (var k = 0; k < count; k++)
            {
                var label = OrderLabel(puzzle.Items[k]);
                var fitted = UiText.Fitted(textBox, label, label.IndexOf(' ') >= 0 ? _cellText : _orderWord);
                if (fitted != null && fitted.fontSize > 0 && fitted.fontSize < fontSize)
                {
                    fontSize = fitted.fontSize;
                }
            }

            for (var k = 0; k < count; k++)
            {
                // Untaken tickets are shown; after a mistake only the mistaken ticket remains.
                var shown = !game.IsTaken(k) || wrong && k == game.Mistake;
                if (!shown || wrong && k != game.Mistake)
                {
                    continue;
                }

                var cellIndex = game.Cells[k];
                // Upright grids fill columns top to bottom: cell 7 is column 1, row 2; landscape
                // fills rows: cell 7 is column 2, row 1.
                var col = _upright ? cellIndex / 5 : cellIndex % 5;
                var row = _upright ? cellIndex % 5 : cellIndex / 5;
                var hit = new Rect(grid.x + col * cellW + 6f, grid.y + row * cellH + (cellH - ticketH) / 2f, cellW - 12f, ticketH);
                var ticket = new Rect(hit.x + ticketH * 0.75f, hit.y, hit.width - ticketH * 0.75f, hit.height);
                var selected = picking && k == game.Selected;
                // The mistaken ticket shakes, decaying linearly to zero 0.5 s after the step
                // change.
                var shake = k == game.Mistake
                    ? Mathf.Sin(now * 40f) * 4f * Mathf.Clamp01(1f - (now - _orderStepAt) / 0.5f)
                    : 0f;
                ticket.x += shake;
                // Recorded before the selection bob; used as the flight start when this ticket is
                // taken.
                _orderTicketSpots[k] = ticket.center;
                if (selected)
                {
                    ticket.y += Mathf.Sin(now * 5f) * 2f;
                }

                OrderTicket(ticket, selected, k == game.Mistake ? new Color(1f, 0.62f, 0.6f) : Color.white);
                var label = OrderLabel(puzzle.Items[k]);
                var style = new GUIStyle(label.IndexOf(' ') >= 0 ? _cellText : _orderWord) { fontSize = fontSize };
                style.normal.textColor = SignInk;
                var knot = OrderKnot(ticket.height);
                UiText.Label(new Rect(ticket.x + knot, ticket.y + 4f, ticket.width - knot - 10f, ticket.height - 8f), label, style);
                if (picking)
                {
                    // Options are one-based: ticket k taps as k + 1.
                    Tap(hit, new TapAction { Option = k + 1 });
                }
            }

            // A freshly taken ticket flies from its grid spot into its wagon.
            var fly = (now - _orderTakenAt) / 0.25f;
            // The flight lasts 0.25 s along an eased arc peaking 60 px up at midpoint, shrinking
            // from ticket size to cargo size.
            if (fly < 1f && game.Taken.Count > 0 && _orderFlyFrom != Vector2.zero)
            {
                var last = game.Taken.Count - 1;
                var to = new Vector2(trainX + last * (wagonW + gap) + wagonW / 2f, wagonY + wagonH * 0.45f);
                var eased = Ease(fly);
                var at = Vector2.Lerp(_orderFlyFrom, to, eased) + Vector2.up * (-Mathf.Sin(eased * Mathf.PI) * 60f);
                var flyW = Mathf.Lerp(ticketW, wagonW * 0.64f, eased);
                var flyH = Mathf.Lerp(ticketH, wagonH * 0.3f, eased);
                OrderTicket(new Rect(at.x - flyW / 2f, at.y - flyH / 2f, flyW, flyH), false, Color.white);
            }

            // Dust is keyed on the take time, so each take requests its own burst after the flight
            // lands.
            if (fly >= 1f && game.Taken.Count > 0 && Once("order.fill", _orderTakenAt))
            {
                Burst(Bits.Dust, new Vector2(trainX + (game.Taken.Count - 1) * (wagonW + gap) + wagonW / 2f, wagonY + wagonH * 0.2f), 6,
                    wagonH * 0.25f, new Color(1f, 0.95f, 0.8f), 0.8f);
            }

            if (right && Once("order.right", _orderStepAt))
            {
                Burst(Bits.Confetti, new Vector2(body.center.x, wagonY - wagonH), 36, 16f, Sun, 1.6f);
            }

            // Particles are drawn last so they sit above everything else.
            DrawBits();
        }

        private void OrderTimeBar(Rect body, float top, float share)
        {
            // The fill keeps at least 12 px while any time remains and turns the Wrong colour
            // below 30%.
            var bar = new Rect(body.x + 80f, top, body.width - 160f, 12f);
            Panel(new Rect(bar.x - 3f, bar.y - 3f, bar.width + 6f, bar.height + 6f), new Color(0.2f, 0.12f, 0.08f, 0.7f), false);
            if (share > 0f)
            {
                Panel(new Rect(bar.x, bar.y, Mathf.Max(12f, bar.width * share), bar.height), share < 0.3f ? Wrong : Sun, false);
            }
        }

        private static void OrderClippedLabel(Rect inner, string text, GUIStyle style)
        {
            // The group is 2 px taller on each side to clip overflowing text; the label is offset
            // 2 px so it still aligns with inner.
            GUI.BeginGroup(new Rect(inner.x, inner.y - 2f, inner.width, inner.height + 4f));
            UiText.Label(new Rect(0f, 2f, inner.width, inner.height), text, style);
            GUI.EndGroup();
        }

        private static float OrderKnot(float tagHeight)
        {
            // Width of the ticket's left end: 80% of its height, at least 16 px.
            return Mathf.Max(16f, tagHeight * 0.8f);
        }

        private void OrderTicket(Rect tag, bool lit, Color tint)
        {
            // If the selected art is missing, the plain ticket is drawn unlit.
            var art = MiniArt.Get(OrderArt, lit ? "ticket_selected" : "ticket");
            if (art == null)
            {
                art = MiniArt.Get(OrderArt, "ticket");
                lit = false;
            }

            var source = new Rect(0f, 0f, art.width, art.height);
            if (lit)
            {
                // The rect grows by the art's margins scaled to an 86 px reference height for the
                // selected art, and 106 px for the plain one, so the ticket body matches tag.
                var scale = tag.height / 86f;
                ArtSliceSource(new Rect(tag.x - 68f * scale, tag.y - 10f * scale, tag.width + 137f * scale, tag.height + 18f * scale),
                    art, source, 88f, 24f, 89f, 22f, scale);
            }
            else
            {
                var scale = tag.height / 106f;
                ArtSliceSource(new Rect(tag.x - 80f * scale, tag.y - 2f * scale, tag.width + 86f * scale, tag.height + 7f * scale),
                    art, source, 100f, 16f, 26f, 19f, scale);
            }

            // Any non-white tint is laid over the ticket as a 55%-alpha panel inset 6 px.
            if (tint != Color.white)
            {
                Panel(new Rect(tag.x + 6f, tag.y + 6f, tag.width - 12f, tag.height - 12f), new Color(tint.r, tint.g, tint.b, 0.55f), false);
            }
        }

        private void DrawOrderTicketStrip(Rect body, OrderGame game, OrderPuzzle puzzle, float now)
        {
            var picking = game.Current == OrderGame.Step.Placing;
            var wrong = game.Current == OrderGame.Step.Wrong;
            var right = game.Current == OrderGame.Step.Right;
            var count = puzzle.Items.Count;
            var top = body.y + 100f;
            if (game.TimeLimit > 0d)
            {
                OrderTimeBar(body, top, (float)(game.TimeLeft / game.TimeLimit));
            }

            // A non-empty first prompt argument adds a sign and pushes the layout below it.
            if (puzzle.PromptArgs != null && puzzle.PromptArgs.Length != 0 && !string.IsNullOrEmpty(puzzle.PromptArgs[0]))
            {
                var signW = Mathf.Min(1000f, body.width - 120f);
                var sign = new Rect(body.center.x - signW / 2f, top + 24f, signW, _upright ? 84f : 56f);
                WoodSign(sign, puzzle.PromptArgs[0], 34);
                top = sign.yMax - 12f;
            }

            // The pool of tickets on one side, the numbered line on the other.
            var area = new Rect(body.x + 24f, top + 28f, body.width - 48f, body.yMax - top - 40f);
            Rect pool;
            Rect line;
            // Upright stacks the pool above the line; landscape puts them side by side with a 4%
            // gutter.
            if (_upright)
            {
                pool = new Rect(area.x, area.y, area.width, area.height * 0.5f - 10f);
                line = new Rect(area.x, pool.yMax + 20f, area.width, area.height * 0.5f - 10f);
            }
            else
            {
                pool = new Rect(area.x, area.y, area.width * 0.48f, area.height);
                line = new Rect(pool.xMax + area.width * 0.04f, area.y, area.width * 0.48f, area.height);
            }

            var baseStyle = new GUIStyle(_cellText) { fontSize = Big(26, TouchTextBoost), wordWrap = true, alignment = TextAnchor.MiddleLeft };
            baseStyle.normal.textColor = SignInk;
            var gap = 8f;
            var longest = 0;
            for (var k = 0; k < count; k++)
            {
                longest = Mathf.Max(longest, StripLabel(puzzle.Items[k]).Length);
            }

            // Row height grows 1.3× when the longest label exceeds 40 characters and 1.6× above
            // 70, capped by the space available per row.
            var tallest = (_upright ? 120f : 96f) * (longest > 70 ? 1.6f : longest > 40 ? 1.3f : 1f);
            var poolH = Mathf.Min(tallest, (pool.height - gap * (count - 1)) / count);
            var lineH = Mathf.Min(tallest, (line.height - gap * (count - 1)) / count);
            var indent = poolH * 0.75f;
            var poolText = new Rect(0f, 0f, pool.width - indent - 12f - OrderKnot(poolH), poolH - 8f);
            var lineText = new Rect(0f, 0f, line.width - 52f - OrderKnot(lineH), lineH - 8f);
            var poolStyle = baseStyle;
            var lineStyle = baseStyle;
            // Swatch items have no text and skip fitting; line labels include the value when
            // revealed so the line style fits the longer text.
            for (var k = 0; k < count; k++)
            {
                if (StripSwatch(puzzle.Items[k], out var swatch))
                {
                    continue;
                }

                var label = StripLabel(puzzle.Items[k]);
                var fitted = UiText.Fitted(poolText, label, baseStyle);
                if (fitted.fontSize < poolStyle.fontSize)
                {
                    poolStyle = fitted;
                }

                if ((right || wrong) && puzzle.Values != null && k < puzzle.Values.Count)
                {
                    label = label + "  ·  " + StripValue(puzzle, puzzle.Values[k]);
                }

                fitted = UiText.Fitted(lineText, label, baseStyle);
                if (fitted.fontSize < lineStyle.fontSize)
                {
                    lineStyle = fitted;
                }
            }

            for (var k = 0; k < count; k++)
            {
                // The pool shows untaken tickets; on wrong only the mistake, and on right none.
                if (game.IsTaken(k) || wrong && k != game.Mistake || right)
                {
                    continue;
                }

                // Cells gives each ticket its row in the pool.
                var hit = new Rect(pool.x, pool.y + game.Cells[k] * (poolH + gap), pool.width, poolH);
                var ticket = new Rect(hit.x + indent, hit.y, hit.width - indent, hit.height);
                var selected = picking && k == game.Selected;
                OrderTicket(ticket, selected, k == game.Mistake ? new Color(1f, 0.62f, 0.6f) : Color.white);
                var inner = new Rect(ticket.x + OrderKnot(ticket.height), ticket.y + 4f,
                    ticket.width - OrderKnot(ticket.height) - 12f, ticket.height - 8f);
                if (StripSwatch(puzzle.Items[k], out var swatch))
                {
                    Panel(new Rect(ticket.x + 10f, ticket.y + 10f, ticket.width - 20f, ticket.height - 20f), swatch, false);
                }
                else
                {
                    OrderClippedLabel(inner, StripLabel(puzzle.Items[k]), poolStyle);
                }

                if (picking)
                {
                    Tap(hit, new TapAction { Option = k + 1 });
                }
            }

            // Rows light up progressively: with 5 items and StripLight 0.5, 2.5 ≥ k lights rows 0,
            // 1 and 2.
            var light = (float)game.StripLight;
            for (var k = 0; k < count; k++)
            {
                var row = new Rect(line.x + 40f, line.y + k * (lineH + gap), line.width - 40f, lineH);
                var dot = new Rect(line.x, row.center.y - 17f, 34f, 34f);
                Dot(dot, new Color(SignWood.r, SignWood.g, SignWood.b, 0.95f));
                var numberStyle = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter };
                numberStyle.normal.textColor = SignPaper;
                UiText.Label(dot, (k + 1).ToString(), numberStyle);
                var placed = k < game.Taken.Count || wrong;
                var ticket = new Rect(row.x + lineH * 0.5f, row.y, row.width - lineH * 0.5f, row.height);
                if (!placed)
                {
                    // Empty slots are drawn faded through GUI.color: 75% for the next slot while
                    // placing, 40% otherwise, restored afterwards.
                    var before = GUI.color;
                    GUI.color = new Color(before.r, before.g, before.b,
                        before.a * (picking && k == game.Taken.Count ? 0.75f : 0.4f));
                    OrderTicket(ticket, false, Color.white);
                    GUI.color = before;
                    continue;
                }

                var lit = right && light * count >= k;
                // The mistaken slot is red, slots after it green, lit rows on right green, others
                // plain.
                var tint = wrong && k == game.Taken.Count ? new Color(1f, 0.62f, 0.6f)
                    : wrong && k > game.Taken.Count ? new Color(0.72f, 0.95f, 0.72f)
                    : lit ? new Color(0.6f, 0.95f, 0.6f)
                    : Color.white;
                OrderTicket(ticket, false, tint);
                var inner = new Rect(ticket.x + OrderKnot(ticket.height), ticket.y + 4f,
                    ticket.width - OrderKnot(ticket.height) - 12f, ticket.height - 8f);
                if (StripSwatch(puzzle.Items[k], out var swatch))
                {
                    Panel(new Rect(ticket.x + 10f, ticket.y + 10f, ticket.width - 20f, ticket.height - 20f), swatch, false);
                }
                else
                {
                    var label = StripLabel(puzzle.Items[k]);
                    if ((right || wrong) && puzzle.Values != null && k < puzzle.Values.Count)
                    {
                        label = label + "  ·  " + StripValue(puzzle, puzzle.Values[k]);
                    }

                    OrderClippedLabel(inner, label, lineStyle);
                }
            }

            if (right)
            {
                var mascot = MiniArt.Get(OrderArt, "raccoon_happy");
                var mascotH = Mathf.Min(180f, area.height * 0.3f);
                // The strip mascot appears only in landscape, after a right answer.
                if (mascot != null && !_upright)
                {
                    var mascotW = mascotH * mascot.width / mascot.height;
                    var hop = Mathf.Abs(Mathf.Sin((now - _orderStepAt) * 8f)) * mascotH * 0.08f;
                    ArtCropped(new Rect(body.xMax - mascotW - 10f, body.yMax - mascotH * 0.88f - hop, mascotW, mascotH * 0.88f),
                        mascot, new Rect(0f, 0f, 1f, 0.88f), Color.white);
                }
            }
        }
    }
}
