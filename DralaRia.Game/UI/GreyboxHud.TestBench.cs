/*
 * Draws the greybox HUD's test bench screens, a cartoon person for talks and the plain till
 * mini-game, all in Unity's immediate-mode GUI. Each drawing lays out rectangles from the top down
 * using a running y value, and registers Tap actions that call back into the TestBench or post an
 * option number. DrawTestBench builds its cached styles once and sizes a panel for touch or
 * desktop. It then hands that panel to the list screen or the notes screen, depending on the
 * bench's stage, and finally draws a timed message or a hint along the panel's foot. The list and
 * notes screens share the on-screen key rows and the two-button helper.
 */
using System;
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Feedback;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Runtime;
using DralaRia.MiniGames.Till;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        // One person in a talk: skin, hair and shirt come from small lists and the seed picks which, so the
        // same seed always draws the same person. A happy one sends up hearts, an unhappy one shakes.
        private void DrawTalkPerson(UnityEngine.Rect area, int seed, int mood, float since, bool talking, bool player = false)
        {
            // Only the repaint pass draws; layout and input passes leave at once, and without the
            // circle texture there is nothing to draw with.
            if (Event.current.type != EventType.Repaint || _circleTexture == null)
            {
                return;
            }

            // The caller's colour is kept so each circle multiplies its own alpha by the caller's
            // alpha, which fades the whole person together, and so it can be put back at the end.
            Color tint = GUI.color;
            void Circle(float cx, float cy, float cw, float ch, Color color)
            {
                GUI.color = new Color(color.r, color.g, color.b, color.a * tint.a);
                GUI.DrawTexture(new Rect(cx - cw / 2f, cy - ch / 2f, cw, ch), _circleTexture);
            }

            // Three different divisors on one seed spread the picks apart: seed 22 takes skin at
            // 22 modulo the skin count, hair at 3 (22/7) modulo the hair count and shirt at 7
            // (22/3) modulo the shirt count. The player always wears Shirt.
            Color skin = TalkSkins[seed % TalkSkins.Length];
            Color hair = TalkHair[(seed / 7) % TalkHair.Length];
            Color shirt = player ? Shirt : TalkShirts[(seed / 3) % TalkShirts.Length];
            float head = area.width;
            // Unscaled time keeps the talking bob moving even when the time scale is slowed or
            // zero; the head rises and falls by up to 2 pixels.
            float bob = talking ? Mathf.Sin(Time.unscaledTime * 3f) * 2f : 0f;
            // An unhappy person sways sideways for half a second after since starts, with the
            // swing shrinking to nothing: at since 0.1 the peak is 6 × 0.4 = 2.4 pixels.
            float shake = mood < 0 && since < 0.5f ? Mathf.Sin(since * 50f) * 6f * (0.5f - since) : 0f;
            float cx = area.center.x + shake;
            // The body is an oval at the shoulder line plus a bar filling down to the bottom of
            // the area.
            Circle(cx, area.yMax - head * BubbleRise, head * 1.0f, head * 0.75f, shirt);
            Bar(new Rect(area.x, area.yMax - head * BubbleRise, area.width, head * BubbleRise), shirt);
            // Every size scales from the area's width, and the head centre sits 0.85 of that width
            // above the bottom edge, plus the bob.
            float cy = area.yMax - head * 0.85f + bob;
            float face = head * 0.62f;
            Circle(cx, cy, face, face, skin);
            // The hair is a wider, flatter oval drawn after the face and raised, so it covers the
            // top of the face.
            Circle(cx, cy - face * 0.28f, face * 1.04f, face * 0.6f, hair);
            // The player gets only body, face and hair: no eyes, mouth or cheeks.
            if (!player)
            {
                // Eyes are squashed to a shorter oval when the mood is negative.
                Circle(cx - face * 0.18f, cy, face * 0.11f, face * (mood < 0 ? 0.08f : 0.13f), BubbleInk);
                Circle(cx + face * 0.18f, cy, face * 0.11f, face * (mood < 0 ? 0.08f : 0.13f), BubbleInk);
                float mouth = cy + face * 0.24f;
                // The mouth follows the sign of mood. Above zero, a coloured oval has its top
                // covered by a skin bar, leaving a smile. Below zero, a dark oval has its lower
                // part covered, leaving a frown. At zero, a flat line at least 2 pixels tall is
                // drawn.
                if (mood > 0)
                {
                    Circle(cx, mouth, face * 0.34f, face * 0.24f, new Color(0.75f, BubbleRise, 0.25f));
                    Bar(new Rect(cx - face * BubbleRise, mouth - face * 0.14f, face * 0.4f, face * 0.13f), skin);
                }
                else if (mood < 0)
                {
                    Circle(cx, mouth + face * 0.04f, face * 0.3f, face * 0.18f, BubbleInk);
                    Bar(new Rect(cx - face * 0.18f, mouth + face * 0.05f, face * 0.36f, face * MergeSlideTime), skin);
                }
                else
                {
                    Bar(new Rect(cx - face * MergeSlideTime, mouth - face * 0.02f, face * 0.24f, Mathf.Max(2f, face * 0.04f)), BubbleInk);
                }

                // The cheeks are translucent pink ovals on either side of the face.
                Circle(cx - face * 0.3f, cy + face * 0.14f, face * 0.14f, face * 0.09f, new Color(1f, 0.5f, 0.5f, 0.45f));
                Circle(cx + face * 0.3f, cy + face * 0.14f, face * 0.14f, face * 0.09f, new Color(1f, 0.5f, 0.5f, 0.45f));
            }

            // Hearts show only while since is under TouchTextBoost. Fade runs from 1 at the start
            // to 0 at the limit, while the hearts climb 90 pixels per second.
            if (mood > 0 && since < TouchTextBoost)
            {
                float fade = Mathf.Clamp01(1f - since / TouchTextBoost);
                // There are three hearts, each set further right, higher and smaller than the
                // last. Each heart is two side-by-side circles with a smaller one below them,
                // forming the point.
                for (int i = 0; i < 3; i++)
                {
                    float x = cx + face * (CardPopSeconds + i * 0.18f);
                    float y = cy - face * BubbleRise - since * 90f - i * CardDot;
                    float size = face * (0.13f - i * 0.02f);
                    Color heart = new Color(1f, 0.4f, CardPopSeconds, fade);
                    Circle(x - size * 0.45f, y, size, size, heart);
                    Circle(x + size * 0.45f, y, size, size, heart);
                    Circle(x, y + size * 0.45f, size * RightPopTime, size * RightPopTime, heart);
                }
            }

            // Putting the caller's colour back keeps this tint from leaking into later GUI
            // drawing.
            GUI.color = tint;
        }

        // The test bench: a searchable list of recorded runs to play, and a notes screen to rate the run
        // and write what could be better.
        private void DrawTestBench(float width, float height)
        {
            // The bench styles are copied from the form styles, so those must exist first. The
            // bench styles are built once, when _benchRow is still null, and only their font sizes
            // change afterwards.
            EnsureFeedbackStyles();
            if (_benchRow == null)
            {
                _benchRow = new GUIStyle(_formButton) { alignment = TextAnchor.MiddleLeft, fontSize = 26, clipping = TextClipping.Clip };
                _benchRowLit = new GUIStyle(_formButtonLit) { alignment = TextAnchor.MiddleLeft, fontSize = 26, clipping = TextClipping.Clip };
                _benchSide = new GUIStyle(_footer) { alignment = TextAnchor.MiddleRight, clipping = TextClipping.Clip };
                _benchSideLit = new GUIStyle(_footer) { alignment = TextAnchor.MiddleRight, clipping = TextClipping.Clip, normal = { textColor = Ink } };
            }

            TestBench bench = _player.TestBench;
            bool touch = TouchControls.Live;
            // Font sizes are set on every call because the cached styles outlive any switch
            // between touch and desktop.
            _benchRow.fontSize = _benchRowLit.fontSize = touch ? 34 : 26;
            _benchSide.fontSize = _benchSideLit.fontSize = touch ? 24 : 18;
            float w = Mathf.Min(1300f, width - 40f);
            // The panel is at most 1300 wide with 20 pixels spare on each side; touch allows a
            // taller panel. On a 1920-wide desktop screen, w is 1300 and the panel starts at x
            // 310.
            float h = touch ? Mathf.Min(height - ScoreWidth, 1900f) : Mathf.Min(height - 70f, 860f);
            // The panel is centred vertically with a minimum top; on touch it is also lifted 40
            // pixels.
            Rect panel = new Rect(width / 2f - w / 2f, touch ? Mathf.Max(130f, (height - h) / 2f - 40f) : Mathf.Max(OptionChipSize, (height - h) / 2f), w, h);
            Panel(panel, new Color(Ink.r, Ink.g, Ink.b, 1f), true);

            // The bench's stage alone picks the screen: Notes shows the rating form, and every
            // other stage shows the run list.
            if (bench.Current == TestBench.Stage.Notes)
            {
                DrawBenchNotes(panel, bench);
            }
            else
            {
                DrawBenchList(panel, bench);
            }

            // A message outranks the hint until it runs out.
            string message = bench.MessageKey != null && Time.time < bench.MessageUntil ? _text.Format(bench.MessageKey, bench.MessageArg ?? "") : null;
            // A live message uses the small style coloured Sun; otherwise the hint uses the plain
            // footer style.
            UnityEngine.GUIStyle note = new UnityEngine.GUIStyle(message != null ? _small : _footer) { wordWrap = true, alignment = TextAnchor.MiddleCenter };
            if (message != null)
            {
                note.normal.textColor = Sun;
            }

            // The hint key combines the stage and the input kind: the notes screen on touch asks
            // for "test.bench.hint_notes_touch".
            string hintKey = (bench.Current == TestBench.Stage.Notes ? "test.bench.hint_notes" : "test.bench.hint_list") + (touch ? "_touch" : "");
            // The message or hint fills the bottom 50 pixels of the panel, inset 30 pixels on each
            // side.
            FormLabel(new Rect(panel.x + 30f, panel.yMax - 50f, panel.width - 60f, 44f), message ?? _text.Get(hintKey), note);
        }

        private void DrawBenchTitle(Rect rect, string title)
        {
            // The title tab straddles the panel's top edge by 28 pixels, and is as wide as the
            // measured title plus 56 pixels of padding.
            Rect c = new Rect(rect.x + 30f, rect.y - 28f, _tag.CalcSize(new GUIContent(title)).x + 56f, 56f);
            Panel(c, BenchGreen, false);
            FormLabel(c, title, _tag);
        }

        private void DrawBenchList(Rect rect, TestBench bench)
        {
            bool touch = TouchControls.Live;
            // The title counts every entry, not just those that pass the search.
            DrawBenchTitle(rect, _text.Format("test.bench.title", bench.Entries.Count.ToString()));
            // Shown holds indices into Entries for the runs now listed; Selected and Top are
            // positions within Shown, not entry indices.
            IReadOnlyList<int> shown = bench.Shown;
            // The counter is one-based: Selected 0 with 12 shown reads "1/12", and an empty list
            // reads "0/0".
            string position = shown.Count == 0 ? "0/0" : bench.Selected + 1 + "/" + shown.Count;
            FormLabel(new Rect(rect.xMax - 30f - 240f, rect.y + 2f, 240f, 40f), position, new UnityEngine.GUIStyle(_footer) { alignment = TextAnchor.MiddleRight });

            // The search box; on a touch screen a tap on it shows or hides the on-screen keyboard.
            float y = rect.y + SlotHeight;
            float boxH = touch ? 84f : 58f;
            Rect box = new Rect(rect.x + 30f, y, rect.width - 60f, boxH);
            // The box brightens while the on-screen keys are open.
            Panel(box, new Color(1f, 1f, 1f, bench.SearchKeys ? 0.18f : 0.1f), false);
            // The text area leaves 130 pixels on the right for the clear button.
            Rect search = new Rect(box.x + 18f, box.y + 8f, box.width - 130f, box.height - 12f);
            if (touch)
            {
                // The toggle's tap area stops 110 pixels short of the box's right edge, so it does
                // not overlap the clear button at xMax − 100.
                Tap(new Rect(box.x, box.y, box.width - 110f, box.height), new TapAction { Run = () => bench.SearchKeys = !bench.SearchKeys });
            }
            if (string.IsNullOrEmpty(bench.Query))
            {
                FormLabel(search, _text.Get(touch ? "test.bench.search_touch" : "test.bench.search"), _formPlaceholder);
            }
            else
            {
                // The caret blinks once per second, showing only during the first CardPopSeconds
                // of each second.
                string caret = Mathf.Repeat(Time.unscaledTime, 1f) < CardPopSeconds ? "|" : " ";
                FormLabel(search, bench.Query + caret, _formText);
                Rect clear = new Rect(box.xMax - 100f, box.y + 6f, 90f, box.height - 12f);
                Panel(clear, new Color(1f, 1f, 1f, MergeSlideTime), false);
                FormLabel(clear, "×", _formKey);
                // The clear button is drawn and tappable only while there is a query.
                Tap(clear, new TapAction { Run = bench.ClearQuery });
            }

            y += boxH + 14f;
            // The key rows are shown only on touch, and then only while the bench's SearchKeys
            // flag is on.
            bool keys = touch && bench.SearchKeys;
            float keyRow = touch ? 70f : 44f;

            // The list gets the room left once the keyboard, the counts and the buttons have theirs.
            float below = 222f + (keys ? FeedbackForm.Keys.Length * keyRow + 10f : 0f);
            float rowTall = touch ? 104f : 50f;
            // RowsShown is written back to the bench, so paging and scrolling move by the same
            // count that is drawn. On desktop, 500 pixels of room at 50 per row gives 10 rows.
            bench.RowsShown = Mathf.FloorToInt((rect.yMax - below - y) / rowTall);
            // The list is narrowed on the right to leave room for the page buttons beside it.
            Rect list = new Rect(rect.x + 30f, y, rect.width - 60f - (touch ? 90f : 64f), rowTall * bench.RowsShown);
            bool anyRow = shown.Count > 0;
            if (!anyRow)
            {
                FormLabel(new Rect(list.x + 18f, list.y, list.width, rowTall), _text.Get("test.bench.none"), _formPlaceholder);
            }

            // Rows are drawn from Top onward and stop early once they pass the end of Shown.
            for (int row = 0; row < bench.RowsShown; row++)
            {
                int at = bench.Top + row;
                if (at >= shown.Count)
                {
                    break;
                }

                // shown[at] turns a list position back into an index into Entries.
                TestEntry entry = bench.Entries[shown[at]];
                Rect rule = new Rect(list.x, list.y + row * rowTall, list.width, rowTall - 6f);
                bool on = at == bench.Selected;
                // The selected row is filled Sun, and the other rows alternate two faint shades.
                Panel(rule, on ? Sun : new Color(1f, 1f, 1f, row % 2 == 0 ? 0.07f : 0.03f), false);
                // The row number is the one-based position in the filtered list, not the entry's
                // index.
                string left = (at + 1) + ". " + entry.Title;
                string right = entry.Place + " · " + ShortId(entry.Id);
                if (touch)
                {
                    // On a touch screen each run takes two lines: the title over the place and id.
                    FormLabel(new Rect(rule.x + 16f, rule.y + 4f, rule.width - 28f, rule.height * 0.56f), left, on ? _benchRowLit : _benchRow);
                    GUIStyle sideStyle = new GUIStyle(on ? _benchSideLit : _benchSide) { alignment = TextAnchor.MiddleLeft };
                    FormLabel(new Rect(rule.x + 16f, rule.y + rule.height * 0.56f, rule.width - 28f, rule.height * 0.4f), right, sideStyle);
                }
                else
                {
                    // The right column is capped in width; longer text is clipped by the style.
                    float rightW = Mathf.Min(rule.width * 0.45f, 520f);
                    FormLabel(new Rect(rule.x + 16f, rule.y, rule.width - rightW - 28f, rule.height), left, on ? _benchRowLit : _benchRow);
                    FormLabel(new Rect(rule.xMax - rightW - 12f, rule.y, rightW, rule.height), right, on ? _benchSideLit : _benchSide);
                }

                int picked = at;
                // The first tap on a row only selects it; a tap on the row that is already
                // selected plays that run.
                Tap(rule, new TapAction { Run = () => { if (bench.Selected == picked) bench.Play(Time.time); else bench.Select(picked); } });
            }

            // The page buttons.
            Rect nav = new Rect(list.xMax + 12f, list.y, touch ? 78f : 52f, list.height);
            // The up and down buttons each take half the list's height, less a 6-pixel gap.
            Rect up = new Rect(nav.x, nav.y, nav.width, nav.height / 2f - 6f);
            Rect down = new Rect(nav.x, nav.yMax - up.height, nav.width, up.height);
            Panel(up, new Color(1f, 1f, 1f, MergeSlideTime), false);
            Panel(down, new Color(1f, 1f, 1f, MergeSlideTime), false);
            DrawBenchArrow(up, true);
            DrawBenchArrow(down, false);
            // Each button scrolls a whole page of RowsShown.
            Tap(up, new TapAction { Run = () => bench.Scroll(-bench.RowsShown) });
            Tap(down, new TapAction { Run = () => bench.Scroll(bench.RowsShown) });

            y = list.yMax + 18f;

            // The keyboard, under the list.
            if (keys)
            {
                DrawBenchKeys(new Rect(rect.x + 30f, y, rect.width - 60f, FeedbackForm.Keys.Length * keyRow), keyRow);
                y += FeedbackForm.Keys.Length * keyRow + 10f;
            }

            // The iteration count for the Play button, and the two buttons.
            string labelText = _text.Get("test.bench.iterations");
            float label = _choice.CalcSize(new GUIContent(labelText)).x + 20f;
            int[] values = RunPlan.TestChoices;
            // The chips share the width left after the label, capped at 86. At a width of 1300
            // with a 200-wide label and 4 choices, (1240 − 200 − 32) / 4 = 252, so the chips are
            // 86 wide.
            float chipW = Mathf.Min(86f, (rect.width - 60f - label - values.Length * 8f) / values.Length);
            // The label and the chips are centred together as one group.
            float rx = rect.center.x - (label + values.Length * (chipW + 8f)) / 2f;
            FormLabel(new Rect(rx, y, label, 64f), labelText, _choice);
            rx += label;
            for (int i = 0; i < values.Length; i++)
            {
                Rect chip = new Rect(rx + i * (chipW + 8f), y, chipW, 64f);
                // CountIndex is a position in RunPlan.TestChoices, not the count itself.
                bool on = i == bench.CountIndex;
                Panel(chip, on ? Sun : new Color(1f, 1f, 1f, 0.1f), false);
                FormLabel(chip, values[i].ToString(), new UnityEngine.GUIStyle(on ? _choiceSelected : _choice) { alignment = TextAnchor.MiddleCenter });
                int taken = i;
                Tap(chip, new TapAction { Run = () => bench.PickCount(taken) });
            }

            y += 78f;
            // Play can be tapped only when the list has at least one run; Close can always be
            // tapped.
            DrawBenchButtons(rect, y, _text.Get("test.bench.play"), () =>
            {
                bench.Play(Time.time);
            }, _text.Get("test.bench.close"), bench.Close, shown.Count > 0);
        }

        // The on-screen keyboard: the FeedbackForm.Keys rows, each key typed into the bench.
        private void DrawBenchKeys(Rect area, float keyRow)
        {
            // Keys are sized so the widest row fits, and each row is centred on its own.
            string[] rows = FeedbackForm.Keys;
            // tall ends up as the widest row in key units. A space counts 4, backspace and newline
            // count 2.4, any other key counts 1, and each key also adds MergeSlideTime for its
            // gap.
            float tall = 0f;
            foreach (string line in rows)
            {
                float units = 0f;
                foreach (char c in line)
                {
                    units += c == ' ' ? 4f : c == '\b' || c == '\n' ? 2.4f : 1f;
                }

                tall = Mathf.Max(tall, units + line.Length * MergeSlideTime);
            }

            // One key unit is sized so the widest row fits the area, capped at 80 pixels on touch
            // and 52 on desktop.
            float key = Mathf.Min(TouchControls.Live ? 80f : 52f, area.width / tall);
            for (int row = 0; row < rows.Length; row++)
            {
                string line = rows[row];
                float[] widths = new float[line.Length];
                float width = 0f;
                for (int i = 0; i < line.Length; i++)
                {
                    // Widths use the same weights as the measuring loop, so the drawn row matches
                    // the measured one.
                    widths[i] = line[i] == ' ' ? key * 4f : line[i] == '\b' || line[i] == '\n' ? key * 2.4f : key;
                    width += widths[i] + key * MergeSlideTime;
                }

                // Each row is centred on its own, so shorter rows are inset from both sides.
                float x = area.center.x - width / 2f;
                for (int i = 0; i < line.Length; i++)
                {
                    Rect button = new Rect(x, area.y + row * keyRow, widths[i], keyRow - 6f);
                    Panel(button, new Color(1f, 1f, 1f, MergeSlideTime), false);
                    FormLabel(button, FormKeyLabel(line[i]), _formKey);
                    char typed = line[i];
                    // Each key's character is captured in its own local, and the tap types it into
                    // the player's bench.
                    Tap(button, new TapAction { Run = () => _player.TestBench.TypeKey(typed) });
                    x += widths[i] + key * MergeSlideTime;
                }
            }
        }

        private void DrawBenchNotes(Rect rect, TestBench bench)
        {
            bool touch = TouchControls.Live;
            // Playing may be null, in which case the title and the meta line leave out the run's
            // details.
            TestEntry entry = bench.Playing;
            DrawBenchTitle(rect, _text.Format("test.bench.notes_title", entry != null ? entry.Title : ""));
            float y = rect.y + 50f;
            // The meta line reports the correct, answered and total counts of the run just played.
            string meta = _text.Format("test.bench.run", bench.Correct.ToString(), bench.Answered.ToString(), bench.Count.ToString());
            if (entry != null)
            {
                // Here the full id is shown, unlike the list, which strips the prefix.
                meta += "   ·   " + entry.Place + " · " + entry.Id;
            }

            FormLabel(new Rect(rect.x + 30f, y, rect.width - 60f, touch ? 80f : 40f), meta, new UnityEngine.GUIStyle(_small) { wordWrap = true });
            y += touch ? 96f : 58f;

            // The rating: a row of numbered chips from one to ten.
            string ratingLabel = _text.Get("test.bench.rating");
            float labelW = _choice.CalcSize(new GUIContent(ratingLabel)).x + 20f;
            // The ten chips share the width left after the label and an 80-pixel margin, capped at
            // 80 each.
            float chip = Mathf.Min(80f, (rect.width - 60f - labelW - 80f) / 10f);
            float chipH = touch ? 76f : 58f;
            float rx = rect.center.x - (labelW + 10f * (chip + 8f)) / 2f;
            FormLabel(new Rect(rx, y, labelW, chipH), ratingLabel, _choice);
            rx += labelW;
            for (int mark = 1; mark <= 10; mark++)
            {
                Rect button = new Rect(rx + (mark - 1) * (chip + 8f), y, chip, chipH);
                // A Rating of 0 means no rating yet, so no chip is marked as picked.
                bool on = mark == bench.Rating;
                // The chips shade from red to the done colour, so the scale reads by colour.
                Color ramp = Color.Lerp(new Color(0.95f, 0.42f, DartFlight), Done, (mark - 1) / 9f);
                if (on)
                {
                    Rect ring = new Rect(button.x - 6f, button.y - 6f, button.width + 12f, button.height + 12f);
                    Panel(ring, Sun, true);
                    Panel(button, Color.white, false);
                }
                else
                {
                    // An unpicked chip uses a fainter fill once any rating has been chosen.
                    Panel(button, new Color(ramp.r, ramp.g, ramp.b, bench.Rating > 0 ? 0.18f : DartFlight), false);
                }

                // Chip numbers are white, except on the picked chip, which is white with Ink text.
                FormLabel(button, mark.ToString(), new UnityEngine.GUIStyle(on ? _choiceSelected : _choice) { alignment = TextAnchor.MiddleCenter, normal = { textColor = on ? Ink : Color.white } });
                int taken = mark;
                Tap(button, new TapAction { Run = () => bench.Rate(taken) });
            }

            y += chipH + CardDot;

            // One box for the written notes, shorter on a touch screen so the keyboard fits under it.
            float keyRow = 70f;
            float keysArea = touch ? FeedbackForm.Keys.Length * keyRow + 12f : 0f;
            // The notes box takes whatever height remains after 60 pixels of footer, 90 pixels for
            // the buttons and the key rows.
            float boxesHeight = rect.yMax - 60f - 90f - keysArea - y;
            Rect notes = new Rect(rect.x + 30f, y, rect.width - 60f, boxesHeight);
            Panel(notes, new Color(1f, 1f, 1f, 0.08f), false);
            Rect textRect = new Rect(notes.x + 18f, notes.y + 12f, notes.width - OptionChipSize, notes.height - 40f);
            if (string.IsNullOrEmpty(bench.Text))
            {
                FormLabel(textRect, _text.Get("test.bench.placeholder"), _formPlaceholder);
            }
            else
            {
                string caret = Mathf.Repeat(Time.unscaledTime, 1f) < CardPopSeconds ? "|" : " ";
                FormLabel(textRect, Tail(bench.Text + caret, textRect), _formText);
            }

            // The counter shows the current length against 2000.
            string length = bench.Text.Length + " / " + 2000;
            float lengthW = _footer.CalcSize(new GUIContent(length)).x;
            FormLabel(new Rect(notes.xMax - lengthW - 12f, notes.yMax - 30f, lengthW, 28f), length, _footer);

            if (touch)
            {
                // On touch the key rows sit just under the notes box, in the space kept by
                // keysArea.
                DrawBenchKeys(new Rect(rect.x + 30f, notes.yMax + 12f, rect.width - 60f, keysArea - 12f), keyRow);
            }

            // The buttons go below the keys. Keep is always enabled here, and Skip is the second
            // button.
            DrawBenchButtons(rect, notes.yMax + 18f + keysArea, _text.Get("test.bench.keep"), () =>
            {
                bench.Keep(Time.time);
            }, _text.Get("test.bench.skip"), () =>
            {
                bench.Skip(Time.time);
            }, true);
        }

        private void DrawBenchButtons(Rect rect, float y, string first, Action firstRun, string second, Action secondRun, bool firstOn)
        {
            // The pair is placed from the centre, shifted left by ScoreWidth. The second button
            // starts 320 pixels to the right, which is its 280-pixel width plus a 40-pixel gap.
            float x = rect.center.x - ScoreWidth;
            float h = TouchControls.Live ? 72f : 58f;
            Rect primary = new Rect(x, y, 280f, h);
            Rect secondary = new Rect(x + 320f, y, 280f, h);
            // A disabled first button is drawn faint and gets no Tap, so tapping it does nothing.
            Panel(primary, firstOn ? new Color(Done.r, Done.g, Done.b, CardPopSeconds) : new Color(1f, 1f, 1f, 0.06f), firstOn);
            FormLabel(primary, first, _formButton);
            if (firstOn)
            {
                Tap(primary, new TapAction { Run = firstRun });
            }

            Panel(secondary, new Color(1f, 1f, 1f, 0.1f), false);
            FormLabel(secondary, second, _formButton);
            // The second button is always tappable.
            Tap(secondary, new TapAction { Run = secondRun });
        }

        // An up or down triangle, drawn as stacked rows of the white texture.
        private static void DrawBenchArrow(Rect button, bool up)
        {
            // Like the talk person, the arrow draws only on the repaint pass.
            if (Event.current.type != EventType.Repaint)
            {
                return;
            }

            // The glyph is the smallest of half the width, 0.4 of the height and 40 pixels.
            float glyph = Mathf.Min(button.width * 0.5f, button.height * 0.4f, 40f);
            // There are at least 4 rows, about one per 3 pixels: a 40-pixel glyph gets 13 rows,
            // each about 3.08 tall.
            int rows = Mathf.Max(4, Mathf.RoundToInt(glyph / 3f));
            float step = glyph / rows;
            float top = button.center.y - glyph / 2f;
            Color tint = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, tint.a);
            for (int row = 0; row < rows; row++)
            {
                // Row widths grow in equal steps up to the full glyph. The up arrow puts its
                // narrowest row on top, and the down arrow flips the order.
                float width = glyph * (row + 1f) / rows;
                float rowY = up ? top + row * step : top + (rows - 1 - row) * step;
                // The extra half pixel of height makes neighbouring rows overlap slightly, leaving
                // no seam between them.
                GUI.DrawTexture(new Rect(button.center.x - width / 2f, rowY, width, step + 0.5f), Texture2D.whiteTexture);
            }

            GUI.color = tint;
        }

        private static string ShortId(string id)
        {
            // This drops a leading "activity." of 9 characters, so "activity.darts" becomes
            // "darts". A null id, or one without the prefix, comes back unchanged.
            return id != null && id.StartsWith("activity.") ? id.Substring(9) : id;
        }

        private void DrawTillPlain(Rect body, TillGame game, ActivityController activity)
        {
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            TillRound till = game.Round;
            // No round, or the waiting and done steps, means nothing is drawn beyond the status
            // line and progress.
            if (till == null || game.Current == TillGame.Step.Waiting || game.Current == TillGame.Step.Done)
            {
                return;
            }

            // Both till styles are built once and reused on later calls.
            _catchAsk ??= new UnityEngine.GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            _tillInfo ??= new UnityEngine.GUIStyle(_resultTitle) { fontSize = PaddlesTapColumns, wordWrap = false, alignment = TextAnchor.MiddleCenter };

            // Taps on the tray and the drawer are set up only in the Wrong step. In the Right step
            // the tray shows the game's Solution instead of the player's Tray.
            bool change = game.Current == TillGame.Step.Wrong;
            bool finish = game.Current == TillGame.Step.Right;
            float y = body.y + 70f;
            Rect ask = new Rect(body.x + 30f, y, body.width - 60f, _upright ? LineHeight : 96f);
            Panel(new Rect(ask.x - 5f, ask.y - 5f, ask.width + 10f, ask.height + 10f), Sun, true);
            Panel(ask, Ink, false);
            // A change round asks for change from the price and the amount paid; otherwise it asks
            // only for the price.
            string question = till.Change ? _text.Format("till.change.ask", Money(till.Price), Money(till.Paid))
                : _text.Format("till.pay.ask", Money(till.Price));
            Rect askLabel = new Rect(ask.x + 16f, ask.y + 4f, ask.width - 32f, ask.height - 8f);
            UiText.Label(askLabel, question, FitStyle(_catchAsk, question, askLabel));
            y = ask.yMax + 12f;

            // The timer bar appears only when there is a positive limit. It drains from full to
            // empty, turns Wrong below 30 percent left, and stays at least 12 pixels wide while
            // any time remains.
            if (game.TimeLimit > 0)
            {
                float frac = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new Rect(body.x + 80f, y, body.width - BottomLeftBlock, 12f), new Color(1f, 1f, 1f, MergeSlideTime), false);
                if (frac > 0)
                {
                    Panel(new Rect(body.x + 80f, y, Mathf.Max(12f, (body.width - BottomLeftBlock) * frac), 12f), frac < 0.3f ? Wrong : Sun, false);
                }

                y += 20f;
            }

            // The sum line totals whichever pile is shown.
            var pile = finish ? game.Solution : game.Tray;
            int total = 0;
            foreach (int value in pile)
            {
                total += value;
            }

            string info = _text.Format("till.sum", Money(total)) + "   ·   " + _text.Format(till.Fewest ? "till.places.fewest" : "till.places", till.Places.ToString());
            Rect infoRect = new Rect(body.x + 20f, y, body.width - 40f, 40f);
            UiText.Label(infoRect, info, FitStyle(_tillInfo, info, infoRect));
            y += SlotHeight;

            // The tray area is never less than 260 pixels, even when the body has less room left.
            float trayArea = Mathf.Max(260f, body.yMax - y - 6f);
            // The drawer's rows first, so the bar's height can leave room for them.
            int count = till.Drawer.Count;
            // cols is the number of drawer lines stacked top to bottom. Landscape uses 2 lines
            // above 8 notes; upright uses 2 above 4 notes and 3 above 8, so 9 upright notes get 3
            // lines.
            int cols = count > (_upright ? 4 : 8) ? 2 : 1;
            if (_upright && count > 8)
            {
                cols = 3;
            }
            // The bar's height is a share of the tray area, capped at 260 upright or 170
            // landscape.
            float playcell = Mathf.Min(_upright ? 260f : 170f, trayArea * (cols == 1 ? 0.48f : 0.38f));
            Rect bar = new Rect(body.x + 20f, y, body.width - 40f, playcell);
            Panel(bar, finish || game.Current == TillGame.Step.Right ? Done : new Color(1f, 1f, 1f, 0.3f), true);
            Panel(new Rect(bar.x + 5f, bar.y + 5f, bar.width - 10f, bar.height - 10f), TillFelt, false);
            // Slots are drawn for at least Places, so empty slots show how many notes the answer
            // needs.
            int visible = Mathf.Max(till.Places, pile.Count);
            // Many parked notes wrap onto a second row instead of filling the bar.
            int barRows = visible > (_upright ? 5 : 10) ? 2 : 1;
            // Columns round up: 7 slots on 2 rows gives 4 columns.
            int columns = (visible + barRows - 1) / barRows;
            // Each slot is square and sized to fit both the bar's width and its height.
            float cell = Mathf.Min((bar.width - 30f) / columns - 8f, (bar.height - 20f) / barRows - 8f);
            for (int i = 0; i < visible; i++)
            {
                int row = i / columns;
                // A shorter last row is centred on its own: with 7 slots in 4 columns, the second
                // row holds 3.
                int inRow = Mathf.Min(columns, visible - row * columns);
                float left = bar.center.x - inRow * (cell + 8f) / 2f + 4f + i % columns * (cell + 8f);
                float top = bar.y + 10f + (bar.height - 20f) / barRows * (row + 0.5f) - cell / 2f;
                Rect slot = new Rect(left, top, cell, cell);
                Dot(slot, new Color(0, 0, 0, 0.22f));
                if (i < pile.Count)
                {
                    DrawMoney(new Rect(slot.x + 3f, slot.y + 3f, slot.width - 6f, slot.height - 6f), pile[i]);
                    if (change)
                    {
                        // A parked note posts 101 plus its index, so the third posts 103, while
                        // drawer notes post 1 plus their index.
                        Tap(slot, new TapAction { Option = 101 + i });
                    }
                }
            }

            y = bar.yMax + 12f;
            Rect drawer = new Rect(body.x + 20f, y, body.width - 40f, Mathf.Max(110f, body.yMax - y - 6f));
            Panel(drawer, TillWood, true);
            // per is the number of notes per drawer line, rounded up: 10 notes on 2 lines gives 5
            // each.
            int per = Mathf.CeilToInt(count / (float)cols);
            // The note buttons grow to the room the drawer gives them, up to a cap.
            float note = Mathf.Min((drawer.width - 30f) / per - 12f, (drawer.height - 16f) / cols - 10f, LineHeight);
            // The cursor ring is drawn only in the Wrong step and only without touch.
            bool halo = change && !TouchControls.Live;
            for (int i = 0; i < count; i++)
            {
                int col = i / per;
                int inRow = Mathf.Min(per, count - col * per);
                float left = drawer.center.x - inRow * (note + 12f) / 2f + 6f + i % per * (note + 12f);
                float top = drawer.y + 8f + (drawer.height - 16f) / cols * (col + 0.5f) - note / 2f;
                Rect noteRect = new Rect(left, top, note, note);
                // The cursor's note is ringed gold when playing without touch.
                if (halo && i == game.Cursor && till.Drawer[i] < 500)
                {
                    Dot(new Rect(noteRect.x - 6f, noteRect.y - 6f, noteRect.width + 12f, noteRect.height + 12f), Sun);
                }
                else if (halo && i == game.Cursor)
                {
                    Panel(new Rect(noteRect.x - 6f, noteRect.y - 6f, noteRect.width + 12f, noteRect.height + 12f), Sun, true);
                }

                Color noteTint = GUI.color;
                // Outside the Wrong step the drawer's notes are drawn at half alpha, since they
                // cannot be tapped.
                if (!change)
                {
                    GUI.color = new Color(noteTint.r, noteTint.g, noteTint.b, noteTint.a * 0.5f);
                }

                DrawMoney(noteRect, till.Drawer[i]);
                GUI.color = noteTint;
                if (change)
                {
                    // Each note's tap area reaches 5 pixels past its edges on every side.
                    Tap(new Rect(noteRect.x - 5f, noteRect.y - 5f, noteRect.width + 10f, noteRect.height + 10f), new TapAction { Option = 1 + i });
                }
            }
        }
    }
}
