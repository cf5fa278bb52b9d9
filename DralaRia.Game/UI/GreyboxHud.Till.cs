/*
 * Draws several parts of a Unity IMGUI heads-up display: the till mini-game with its art (question
 * sign, timer, register display, tray slots and a drawer of coins and notes), the money pieces
 * themselves, the year dial with its arrival card, and one tower block. DrawTill reads the
 * TillGame state every frame and compares it with fields kept from the previous frame (_tillStep,
 * _tillStepAt, _tillTraySeen, _tillPutAt). From those differences it plays each sound once and
 * times the bump, hop, flight and burst animations. It also registers tap regions: drawer pieces
 * get Option i+1 and tray slots get 101+s. TillMoney uses till art sprites and falls back to
 * DrawMoney's plain shapes for any piece whose sprite is missing. The dial and the arrival card
 * share styles that EnsureTimeStyles builds lazily, and it must run before those styles are read.
 */
using System;
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Game.Controls;
using DralaRia.Game.Player;
using DralaRia.Learning;
using DralaRia.MiniGames.Till;
using DralaRia.Missions;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>A coin or note drawn with plain shapes, its value written on it.</summary>
        private void DrawMoney(Rect at, int cents)
        {
            // Values of 100 cents and up are written through Money; smaller ones as the bare
            // number, so 50 shows as "50".
            var memo = cents >= 100 ? Money(cents) : cents.ToString();
            if (cents >= 500)
            {
                // Picks the note colour by band: 500–999 gives 0, 1000–1999 gives 1, 2000–4999
                // gives 2, and 5000 and up gives 3. For example 2000 gives index 2, so NoteColors
                // needs at least four entries.
                int c = cents < 5000 ? (cents < 2000 ? (cents < 1000 ? 0 : 1) : 2) : 3;
                // The note keeps the full width of its rect but only 60% of its height, centred
                // vertically.
                var sheet = new Rect(at.x, at.center.y - at.height * 0.3f, at.width, at.height * 0.6f);
                // A translucent white border 3 px wider on each side is drawn first, so the
                // coloured sheet sits on it.
                Panel(new Rect(sheet.x - 3f, sheet.y - 3f, sheet.width + 6f, sheet.height + 6f),
                    new Color(1f, 1f, 1f, 0.85f), false);
                Panel(sheet, NoteColors[c], false);
                var numberAt = new Rect(sheet.x + 6f, sheet.y + 2f, sheet.width - 12f, sheet.height - 4f);
                var numberStyle = new GUIStyle(FitStyle(_tag, memo, numberAt)) { normal = { textColor = CellInk } };
                UiText.Label(numberAt, memo, numberStyle);
                // Notes return here so no coin is drawn on top of them.
                return;
            }

            // Coins scale by value from the shorter side of the rect: full size for 100 and up,
            // 0.88 for 10–99, 0.76 below 10. A 60×80 rect holding 5 cents gives a 45.6 px disk.
            float size = Mathf.Min(at.width, at.height)
                         * (cents >= 100 ? 1f : cents >= 10 ? 0.88f : 0.76f);
            var disk = new Rect(at.center.x - size / 2f, at.center.y - size / 2f, size, size);
            // The metal is Silver for 200 and up, Brass for 10–199 and Copper below 10.
            Dot(disk, cents >= 200 ? Silver : cents >= 10 ? Brass : Copper);
            if (cents >= 100)
            {
                // Coins of 100 and up are two-tone: an inner disk 64% of the size, inset 18% so it
                // stays centred, in the other metal (Brass inside Silver for 200+, Silver inside
                // Brass for 100–199).
                Dot(new Rect(disk.x + size * 0.18f, disk.y + size * 0.18f, size * 0.64f, size * 0.64f),
                    cents >= 200 ? Brass : Silver);
            }

            var memoAt = new Rect(disk.x + size * 0.12f, disk.y + size * BubbleRise, size * 0.76f, size * 0.6f);
            var memoStyle = new GUIStyle(FitStyle(_tag, memo, memoAt)) { normal = { textColor = CellInk } };
            UiText.Label(memoAt, memo, memoStyle);
        }

        /// <summary>
        /// The till round with its art: the question on a wooden sign, the register showing the
        /// tray's total, the tray being filled and the drawer of coins and notes to pay from.
        /// Without the art, the plain till is drawn instead.
        /// </summary>
        private void DrawTill(Rect body, TillGame game, ActivityController activity)
        {
            // The art version needs the register sprite, the gold coin sprite and the backdrop.
            // Because || short-circuits, MiniBackdrop is only called once both sprites are found.
            var register = MiniArt.Get(TillArt, "register");
            if (register == null || MiniArt.Get(TillArt, "coin_gold") == null || !MiniBackdrop(body, TillArt, "background"))
            {
                DrawTillPlain(body, game, activity);
                return;
            }

            // Status and progress are drawn in every step; everything after the next check is
            // drawn only during a live round.
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            var round = game.Round;
            if (round == null || game.Current == TillGame.Step.Waiting || game.Current == TillGame.Step.Done) return;

            // Built once from _resultTitle and reused on later frames.
            if (_tillInfo == null)
            {
                _tillInfo = new GUIStyle(_resultTitle) { fontSize = 30, wordWrap = false, alignment = TextAnchor.MiddleCenter };
            }

            float now = Time.unscaledTime;
            // _tillStep holds last frame's step, so these sounds play once per change. _tillStepAt
            // records when the change happened and times the rocking, the frame index and the
            // bursts below.
            if (game.Current != _tillStep)
            {
                if (game.Current == TillGame.Step.Right)
                {
                    ArtSound.Play("fx.ring", 0.8f, 1f, 0.06f);
                    ArtSound.Play("ui.coin", 0.9f, 1.2f, 0.06f);
                    ArtSound.Play("fx.collect", 0.7f, 1f, 0.06f);
                }
                else if (game.Current == TillGame.Step.Wrong)
                {
                    ArtSound.Play("fx.thud", 1f, 1f, 0.06f);
                }

                _tillStep = game.Current;
                _tillStepAt = now;
            }

            // A new piece on the tray rings by its size; one taken back slides.
            if (game.Tray.Count > _tillTraySeen)
            {
                // _tillPutAt stamps when the piece landed; the bump, hop and flight are all
                // measured from it. The last tray entry is taken as the newest piece.
                _tillPutAt = now;
                int put = game.Tray[game.Tray.Count - 1];
                if (put >= 500) ArtSound.Play("fx.swish", 0.6f, 1.2f, 0.06f);
                else ArtSound.Play("ui.coin", 0.8f, put >= 100 ? 0.9f : put >= 10 ? 1.05f : 1.2f, 0.06f);
            }
            else if (game.Tray.Count < _tillTraySeen && game.Current == TillGame.Step.Paying)
            {
                // The slide only sounds while paying, so the tray emptying during other steps
                // stays quiet.
                ArtSound.Play("fx.slide", 0.5f, 1.3f, 0.06f);
            }

            // Stored every frame so the next comparison sees only changes since this draw.
            _tillTraySeen = game.Tray.Count;

            bool paying = game.Current == TillGame.Step.Paying;
            bool missed = game.Current == TillGame.Step.Wrong;
            bool right = game.Current == TillGame.Step.Right;

            float y = body.y + 70f;
            float signWidth = Mathf.Min(1100f, body.width - 60f);
            var sign = new Rect(body.center.x - signWidth / 2f, y, signWidth, _upright ? 130f : 84f);
            // A change round states both the price and the amount paid; a pay round states only
            // the price.
            string ask = round.Change
                ? _text.Format("till.change.ask", Money(round.Price), Money(round.Paid))
                : _text.Format("till.pay.ask", Money(round.Price));
            WoodSign(sign, ask, 32);
            y = sign.yMax + 8f;

            // The bar appears only for a positive limit, which also keeps the division below from
            // dividing by zero.
            if (game.TimeLimit > 0d)
            {
                // Fraction of time remaining, e.g. 6 s left of 20 gives 0.3.
                float left = (float)(game.TimeLeft / game.TimeLimit);
                var timer = new Rect(body.x + 80f, y, body.width - 160f, 12f);
                Panel(new Rect(timer.x - 3f, timer.y - 3f, timer.width + 6f, timer.height + 6f),
                    new Color(0.15f, 0.2f, 0.35f, 0.6f), false);
                if (left > 0f)
                {
                    // Kept at least 12 px wide while any time remains, and drawn in the Wrong
                    // colour below 30% (e.g. at 0.25).
                    Panel(new Rect(timer.x, timer.y, Mathf.Max(12f, timer.width * left), timer.height),
                        left < 0.3f ? Wrong : Sun, false);
                }

                y += 20f;
            }

            // After a miss the tray shows the answer instead of what was put on it.
            List<int> tray = missed ? game.Solution : game.Tray;
            // Sums whatever the tray shows, so after a miss the register display shows the
            // solution's total.
            int total = 0;
            foreach (int coin in tray) total += coin;

            string places = _text.Format(round.Fewest ? "till.places.fewest" : "till.places", round.Places.ToString());
            OutlinedLabel(new Rect(body.x + 30f, y, body.width - 60f, 34f), places, 24, Color.white);
            y += 40f;

            // Room left under the label, never taken as less than 260 px even when the body is
            // shorter.
            float room = Mathf.Max(260f, body.yMax - y - 6f);
            // Landscape uses 2 drawer rows above 8 pieces. Upright uses 2 rows above 4 pieces and
            // 3 rows above 8, so 6 pieces give 2 rows and 9 give 3.
            int drawerRows = round.Drawer.Count > (_upright ? 4 : 8) ? 2 : 1;
            if (_upright && round.Drawer.Count > 8) drawerRows = 3;
            // Capped at 260 px upright or 190 px landscape, and at half the room for one drawer
            // row or 40% otherwise. Room 400 with two rows gives min(190, 160) = 160.
            float trayHeight = Mathf.Min(_upright ? 260f : 190f, room * (drawerRows == 1 ? 0.5f : 0.4f));
            float registerHeight = _upright ? Mathf.Min(150f, trayHeight * 0.7f) : trayHeight * 1.1f;
            // The width follows the register sprite's aspect ratio.
            float registerWidth = registerHeight * register.width / register.height;

            Rect registerAt, trayAt;
            if (_upright)
            {
                // Upright stacks the register above the tray, then recomputes the room below it
                // and caps the tray at 45% of that room.
                registerAt = new Rect(body.center.x - registerWidth / 2f, y, registerWidth, registerHeight);
                y = registerAt.yMax + 6f;
                room = Mathf.Max(220f, body.yMax - y - 6f);
                trayHeight = Mathf.Min(trayHeight, room * 0.45f);
                trayAt = new Rect(body.x + 20f, y, body.width - 40f, trayHeight);
            }
            else
            {
                // Landscape bottom-aligns the register with the tray. At 1.1× the tray's height,
                // its top rises above y. The tray takes the width to its right.
                registerAt = new Rect(body.x + 24f, y + trayHeight - registerHeight, registerWidth, registerHeight);
                trayAt = new Rect(registerAt.xMax + 16f, y, body.xMax - 20f - registerAt.xMax - 16f, trayHeight);
            }

            // The register bumps as a piece lands and rocks when the answer is right.
            float bump = now - _tillPutAt < 0.25f ? 1f + 0.04f * Mathf.Sin((now - _tillPutAt) / 0.25f * Mathf.PI) : 1f;
            // The bump is a half sine over 0.25 s after a put, peaking at 1.04× scale. The tilt
            // only runs on a right answer.
            float tilt = right ? 0.12f * Wobble(now - _tillStepAt, 5f, 4f) : 0f;
            // The scaled rect stays anchored at the bottom centre, so the register grows upward.
            var drawn = new Rect(registerAt.center.x - registerAt.width * bump / 2f, registerAt.yMax - registerAt.height * bump,
                registerAt.width * bump, registerAt.height * bump);
            var frame = register;
            // Animated frames are used only when at least four exist. A right answer shows frame
            // 2, then frame 3 after 0.1 s (0.05 s in gives 2 + floor(0.5) = 2). Frame 1 shows
            // while paying within 0.1 s of a put, and frame 0 otherwise. A missing frame falls
            // back to the still register.
            if (ArtFrameCount(TillArt, "register") >= 4)
            {
                int index = right
                    ? Mathf.Min(3, 2 + Mathf.FloorToInt((now - _tillStepAt) * 10f))
                    : paying && now - _tillPutAt < 0.1f ? 1 : 0;
                frame = MiniArt.Get(TillArt, "anim/register_" + index) ?? register;
            }

            ArtStretch(drawn, frame, new Vector2(drawn.center.x, drawn.yMax), tilt, 0f, Color.white);
            // Once is keyed on the step's start time, so the bursts fire once per right answer.
            if (right && Once("till.right", _tillStepAt))
            {
                Burst(Bits.Sparkles, new Vector2(drawn.center.x, drawn.y + drawn.height * 0.15f), 12, drawn.height * 0.08f, Sun, 1.1f);
                Burst(Bits.Confetti, new Vector2(drawn.center.x, drawn.y), 24, drawn.height * 0.05f, new Color(0.4f, 0.85f, 0.5f), 1.2f);
            }

            // Placed from the unscaled registerAt, so the total stays put while the sprite bumps.
            var display = new Rect(registerAt.x + registerAt.width * 0.4f, registerAt.y + registerAt.height * 0.08f,
                registerAt.width * 0.37f, registerAt.height * 0.13f);
            string shown = Money(total);
            var displayStyle = new GUIStyle(FitStyle(new GUIStyle(_tillInfo) { fontSize = 40 }, shown, display))
            {
                normal = { textColor = right || missed ? Done : CellInk }
            };
            UiText.Label(display, shown, displayStyle);

            Panel(new Rect(trayAt.x - 6f, trayAt.y - 6f, trayAt.width + 12f, trayAt.height + 12f), right || missed ? Done : SignWood, true);
            Panel(trayAt, TillFelt, false);
            // There are as many holes as the round has places, or more if the tray holds more
            // pieces.
            int slots = Mathf.Max(round.Places, tray.Count);
            // Above 10 slots (5 upright) the tray splits into two rows. perRow is a ceiling
            // division, so 11 slots give 6 per row, with 5 in the second.
            int slotRows = slots > (_upright ? 5 : 10) ? 2 : 1;
            int perRow = (slots + slotRows - 1) / slotRows;
            // Each slot is square, sized by the smaller of the column width and the row height,
            // each less an 8 px gap.
            float slot = Mathf.Min((trayAt.width - 30f) / perRow - 8f, (trayAt.height - 20f) / slotRows - 8f);
            // For 0.25 s after a put, the newest piece is not drawn in its hole; its rect is saved
            // in landing for the flight drawn after the drawer.
            bool flying = paying && tray.Count > 0 && now - _tillPutAt < 0.25f;
            Rect landing = Rect.zero;
            for (int s = 0; s < slots; s++)
            {
                int row = s / perRow;
                int inRow = Mathf.Min(perRow, slots - row * perRow);
                // Each row is centred on its own count, so a shorter last row is centred too.
                float x = trayAt.center.x - inRow * (slot + 8f) / 2f + 4f + s % perRow * (slot + 8f);
                float top = trayAt.y + 10f + (trayAt.height - 20f) / slotRows * (row + 0.5f) - slot / 2f;
                var hole = new Rect(x, top, slot, slot);
                Dot(hole, new Color(0f, 0f, 0f, 0.22f));
                if (s < tray.Count)
                {
                    // The hop runs from 0.25 to 0.4 s after a put, just after the flight ends, and
                    // rises to 12% of the slot. It is skipped after a miss, because the tray then
                    // shows the solution.
                    float hop = !missed && s == tray.Count - 1 && now - _tillPutAt < 0.4f
                        ? Mathf.Sin(Mathf.Clamp01((now - _tillPutAt - 0.25f) / 0.15f) * Mathf.PI) * slot * 0.12f
                        : 0f;
                    var piece = new Rect(hole.x + 3f, hole.y + 3f - hop, hole.width - 6f, hole.height - 6f);
                    if (flying && s == tray.Count - 1) landing = piece;
                    else TillMoney(piece, tray[s]);
                    // Tray slot taps use Option 101+s and are only registered while paying.
                    if (paying) Tap(hole, new TapAction { Option = 101 + s });
                }
            }

            if (right)
            {
                StarBurst(trayAt.center, Mathf.Min(trayAt.width, trayAt.height) * 0.6f, now - _tillStepAt, 1f, Sun);
            }

            // The drawer fills the space below the tray and is at least 110 px tall.
            var drawer = new Rect(body.x + 20f, trayAt.yMax + 16f, body.width - 40f, Mathf.Max(110f, body.yMax - trayAt.yMax - 22f));
            Panel(new Rect(drawer.x - 5f, drawer.y - 5f, drawer.width + 10f, drawer.height + 10f), SignInk, true);
            Panel(drawer, TillWood, false);
            Bar(new Rect(drawer.x + 6f, drawer.y + 4f, drawer.width - 12f, 4f), new Color(1f, 1f, 1f, 0.18f));
            int pieces = round.Drawer.Count;
            int perDrawerRow = (pieces + drawerRows - 1) / drawerRows;
            // Pieces are capped at 150 px.
            float size = Mathf.Min((drawer.width - 30f) / perDrawerRow - 12f, (drawer.height - 16f) / drawerRows - 10f, 150f);
            // The cursor highlight only shows while paying without live touch controls.
            bool cursor = paying && !TouchControls.Live;
            for (int i = 0; i < pieces; i++)
            {
                int row = i / perDrawerRow;
                int inRow = Mathf.Min(perDrawerRow, pieces - row * perDrawerRow);
                var at = new Rect(drawer.center.x - inRow * (size + 12f) / 2f + 6f + i % perDrawerRow * (size + 12f),
                    drawer.y + 8f + (drawer.height - 16f) / drawerRows * (row + 0.5f) - size / 2f, size, size);
                // Coins get a round highlight. Notes get a panel over the middle 70% of the
                // height, matching the plain note's band.
                if (cursor && i == game.Cursor && round.Drawer[i] < 500)
                {
                    Dot(new Rect(at.x - 6f, at.y - 6f, at.width + 12f, at.height + 12f), Sun);
                }
                else if (cursor && i == game.Cursor)
                {
                    Panel(new Rect(at.x - 6f, at.y + at.height * 0.15f - 6f, at.width + 12f, at.height * 0.7f + 12f), Sun, true);
                }

                var before = GUI.color;
                // Outside paying the drawer is drawn at half alpha; the earlier GUI colour is
                // restored right after.
                if (!paying) GUI.color = new Color(before.r, before.g, before.b, before.a * 0.5f);
                TillMoney(at, round.Drawer[i]);
                GUI.color = before;
                if (paying)
                {
                    // Drawer taps use 1-based Option i+1 over a rect 5 px larger on each side.
                    Tap(new Rect(at.x - 5f, at.y - 5f, at.width + 10f, at.height + 10f), new TapAction { Option = i + 1 });
                }
            }

            // The piece just put down flies in an arc from its place in the drawer to the tray.
            if (flying && landing.width > 0f)
            {
                // The flight starts from the first drawer piece of the same value. If there is
                // none, from stays as landing and the piece only arcs in place.
                int flown = tray[tray.Count - 1];
                var from = landing;
                for (int i = 0; i < pieces; i++)
                {
                    if (round.Drawer[i] != flown) continue;
                    int row = i / perDrawerRow;
                    int inRow = Mathf.Min(perDrawerRow, pieces - row * perDrawerRow);
                    from = new Rect(drawer.center.x - inRow * (size + 12f) / 2f + 6f + i % perDrawerRow * (size + 12f),
                        drawer.y + 8f + (drawer.height - 16f) / drawerRows * (row + 0.5f) - size / 2f, size, size);
                    break;
                }

                // t is eased over 0.25 s. The arc lifts the piece by up to 0.6 of the drawer size
                // at its midpoint (GUI y grows downward), and the size blends from drawer piece to
                // tray slot.
                float t = Ease(Mathf.Clamp01((now - _tillPutAt) / 0.25f));
                var centre = Vector2.Lerp(from.center, landing.center, t) + Vector2.down * Mathf.Sin(t * Mathf.PI) * size * 0.6f;
                float w = Mathf.Lerp(from.width, landing.width, t);
                float h = Mathf.Lerp(from.height, landing.height, t);
                TillMoney(new Rect(centre.x - w / 2f, centre.y - h / 2f, w, h), flown);
            }

            // Drawn last so the bursts appear above the till.
            DrawBits();
        }

        /// <summary>A coin or note from the till art with its value on it; drawn plainly when the art is missing.</summary>
        private void TillMoney(Rect at, int cents)
        {
            var memo = cents >= 100 ? Money(cents) : cents.ToString();
            if (cents >= 500)
            {
                // The sprite is chosen by the same value bands as the plain note colours.
                string name = cents >= 5000 ? "note_orange" : cents >= 2000 ? "note_blue" : cents >= 1000 ? "note_red" : "note_grey";
                var note = MiniArt.Get(TillArt, name);
                if (note == null)
                {
                    // The fallback is made per piece, so one missing note sprite only affects
                    // notes of that band.
                    DrawMoney(at, cents);
                    return;
                }

                // The sheet's height follows the sprite's aspect ratio at full width, so it may
                // extend past the rect vertically.
                float tall = at.width * note.height / note.width;
                var sheet = new Rect(at.x, at.center.y - tall / 2f, at.width, tall);
                ArtSprite(sheet, note, Color.white);
                var numberAt = new Rect(sheet.x + sheet.width * 0.3f, sheet.y + sheet.height * 0.22f, sheet.width * 0.4f, sheet.height * 0.56f);
                var numberStyle = new GUIStyle(FitStyle(_tag, memo, numberAt)) { normal = { textColor = CellInk } };
                UiText.Label(numberAt, memo, numberStyle);
                return;
            }

            var gold = MiniArt.Get(TillArt, "coin_gold");
            var silver = MiniArt.Get(TillArt, "coin_silver");
            var copper = MiniArt.Get(TillArt, "coin_copper");
            // All three coin sprites must exist, since two-tone coins use two of them.
            if (gold == null || silver == null || copper == null)
            {
                DrawMoney(at, cents);
                return;
            }

            float size = Mathf.Min(at.width, at.height)
                         * (cents >= 100 ? 1f : cents >= 10 ? 0.88f : 0.76f);
            var disk = new Rect(at.center.x - size / 2f, at.center.y - size / 2f, size, size);
            // The gold sprite takes the place that Brass has in the plain drawing.
            ArtSprite(disk, cents >= 200 ? silver : cents >= 10 ? gold : copper, Color.white);
            if (cents >= 100)
            {
                ArtSprite(new Rect(disk.x + size * 0.2f, disk.y + size * 0.19f, size * 0.6f, size * 0.6f),
                    cents >= 200 ? gold : silver, Color.white);
            }

            var memoAt = new Rect(disk.x + size * 0.14f, disk.y + size * 0.2f, size * 0.72f, size * 0.56f);
            var memoStyle = new GUIStyle(FitStyle(_tag, memo, memoAt)) { normal = { textColor = CellInk } };
            UiText.Label(memoAt, memo, memoStyle);
        }

        // ─── time dial ─────────────────────────────────────────

        private static string EraKey(TimeEra era)
        {
            // Any era other than AfterChrist or MillionsAgo gets the "bc" key.
            return era == TimeEra.AfterChrist ? "time.dial.ad"
                : era == TimeEra.MillionsAgo ? "time.dial.ma" : "time.dial.bc";
        }

        private string YearLabel(int year)
        {
            return TimeYears.Label(year, (key, value) => _text.Format(key, value));
        }

        private void EnsureTimeStyles()
        {
            // _bigDigit serves as the flag for all six styles, which are built together.
            if (_bigDigit != null) return;
            // With no font set, the styles are built with a null font.
            var font = _fonts != null ? _fonts.Heavy : null;
            _bigDigit = Text(font, 96, UnityEngine.Color.white, TextAnchor.MiddleCenter);
            _bigDigitSelected = Text(font, 96, Ink, TextAnchor.MiddleCenter);
            _era = Text(font, 44, UnityEngine.Color.white, TextAnchor.MiddleCenter);
            _eraSelected = Text(font, 44, Ink, TextAnchor.MiddleCenter);
            _cardYear = Text(font, 64, Sun, TextAnchor.MiddleLeft);
            _cardWord = Text(font, 34, Ink, TextAnchor.MiddleCenter);
        }

        /// <summary>
        /// The year dial: four digit cells and an era cell, the year in words, and a chip for
        /// each trip already known.
        /// </summary>
        private void DrawTimeDial(float width, float height)
        {
            EnsureTimeStyles();
            var dial = _player.TimeDial;

            const float line = 900f;
            float wide = Mathf.Min(line, width - 80f);

            // When the chips with their places do not fit the height, they show the year alone.
            bool landscape = true;
            // Chips with places are tried first. If the card (480 px plus 56 px per chip row)
            // would exceed height − 80, years alone are used. At height 800, 3 rows give 648 and
            // fit; 5 rows give 760 and do not.
            int trips = ChipRows(dial, wide - 80f, true);
            if (480f + trips * 56f > height - 80f)
            {
                landscape = false;
                trips = ChipRows(dial, wide - 80f, false);
            }

            float tall = 480f + trips * 56f;
            // A wrong year shakes, so a mistake reads as one. Eased off over 0.4s.
            float shake = Mathf.Clamp01(1f - (Time.time - dial.RefusedAt) / 0.4f) * Mathf.Sin(Time.time * 60f) * 14f;
            // The card's top never goes above 60 px.
            var card = new Rect(width / 2f - wide / 2f + shake, Mathf.Max(60f, (height - tall) / 2f), wide, tall);
            Panel(card, Ink, true);

            string banner = _text.Get("time.dial.title");
            // The banner strip straddles the card's top edge, starting 28 px above it.
            var stripAt = new Rect(card.x + 30f, card.y - 28f, _tag.CalcSize(new GUIContent(banner)).x + 56f, 56f);
            Panel(stripAt, TimeBlue, false);
            UiText.Label(stripAt, banner, _tag);

            // Four 120 px digit cells at 138 px pitch span 552 px; with an 18 px gap and the 200
            // px era cell the row is 752 wide, so subtracting 376 centres it.
            float left = card.center.x - 376f;
            float digitsAt = card.y + 60f;
            for (int i = 0; i <= 4; i++)
            {
                bool era = i == 4;
                var cell = era ? new Rect(left + 552f + 18f, digitsAt, 200f, 150f) : new Rect(left + i * 138f, digitsAt, 120f, 150f);
                bool on = i == dial.Selected;
                // Indices 0–3 are digits and 4 is the era. The era cell is tinted orange when not
                // selected and not AfterChrist.
                Panel(cell, on ? Sun : era && dial.Era != TimeEra.AfterChrist ? new Color(1f, 0.55f, 0.3f, 0.35f) : new Color(1f, 1f, 1f, 0.1f), false);
                if (era) UiText.Label(cell, _text.Get(EraKey(dial.Era)), on ? _eraSelected : _era);
                else UiText.Label(cell, "" + dial.Digit(i), on ? _bigDigitSelected : _bigDigit);

                if (on)
                {
                    // Arrows above and below the selected cell, bobbing.
                    float jump = Mathf.Abs(Mathf.Sin(Time.unscaledTime * 4f)) * 4f;
                    UiText.Label(new Rect(cell.x, cell.y - 30 - jump, cell.width, 28), "▲", _tag);
                    UiText.Label(new Rect(cell.x, cell.yMax + 2 + jump, cell.width, 28), "▼", _tag);
                }
            }

            // The year's two halves as words; nothing is shown while either word is unknown.
            var digits = TimeYears.Digits(dial.Year);
            // Words come from the first and last two characters of the digit string; if either
            // lookup returns null, the line is left empty.
            string hundreds = dial.WordFor(digits.Substring(0, 2));
            string tens = dial.WordFor(digits.Substring(2, 2));
            string words = hundreds != null && tens != null
                ? _text.Format("time.dial.words",
                    "" + digits.Substring(0, 2) + " " + hundreds.ToUpperInvariant()
                    + "  +  " + digits.Substring(2, 2) + " " + tens.ToUpperInvariant())
                : "";
            UiText.Label(new Rect(card.x + 40f, digitsAt + 190f, card.width - 80f, 44f),
                words, new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 30 });

            UiText.Label(new Rect(card.x + 40f, digitsAt + 250f, card.width - 80f, 36f),
                _text.Get("time.dial.known"), _small);

            float chipLeft = card.x + 40f;
            float chipAt = digitsAt + 292f;
            if (dial.Trips != null)
            {
                foreach (var trip in dial.Trips)
                {
                    string label = ChipLabel(trip, landscape);
                    // Uses the same 40 px padding, 12 px gap and 56 px row step as ChipRows, whose
                    // count sized the card.
                    float width2 = _choice.CalcSize(new GUIContent(label)).x + 40f;
                    if (chipLeft + width2 > card.xMax - 40f)
                    {
                        chipLeft = card.x + 40f;
                        chipAt += 56f;
                    }

                    var chip = new Rect(chipLeft, chipAt, width2, 48f);
                    // The chip matching the dial's current year is highlighted.
                    bool here = trip.Year == dial.Year;
                    Panel(chip, here ? Done : new Color(1f, 1f, 1f, 0.1f), false);
                    UiText.Label(new Rect(chip.x + 20f, chip.y, chip.width - 20f, chip.height), label, here ? _choiceSelected : _choice);
                    chipLeft += width2 + 12f;
                }
            }

            var hintStyle = new GUIStyle(_footer) { wordWrap = true };
            UiText.Label(new Rect(card.x + 40f, card.yMax - 70f, card.width - 80f, 56f), _text.Get("time.dial.hint"), hintStyle);
        }

        private string ChipLabel(TimeTrip trip, bool withPlace)
        {
            return withPlace ? YearLabel(trip.Year) + " · " + _text.Get(trip.PlaceKey) : YearLabel(trip.Year);
        }

        private int ChipRows(TimeDial dial, float line, bool withPlace)
        {
            // No trips still count as one row, so the card keeps room under the "known" label.
            if (dial.Trips == null || dial.Trips.Count == 0) return 1;
            int rows = 1;
            float left = 0f;
            foreach (var trip in dial.Trips)
            {
                float width = _choice.CalcSize(new GUIContent(ChipLabel(trip, withPlace))).x + 40f;
                // The left > 0 check keeps an over-wide first chip on the first row instead of
                // adding an empty one.
                if (left > 0 && left + width > line)
                {
                    rows++;
                    left = 0f;
                }
                left += width + 12f;
            }
            return rows;
        }

        private void DrawTimeArrival(float width)
        {
            var card = _player.Arrival;
            // Returns before building styles when nothing is showing.
            if (!card.IsShowing(Time.time)) return;
            EnsureTimeStyles();

            // Faded in its first moments, then out again near the end, so it is seen rather than flashed.
            float inAt = Time.time - card.ShownAt;
            float outAt = card.Until - Time.time;
            // Fades in over 0.4 s and out over the last 0.6 s, taking the product; 0.2 s in gives
            // 0.5.
            float fade = Mathf.Clamp01(inAt / 0.4f) * Mathf.Clamp01(outAt / 0.6f);
            // GUI.color tints everything drawn after it and is reset to white at the end.
            GUI.color = new Color(1f, 1f, 1f, fade);

            float line = Mathf.Min(1000f, width - 80f);
            // The card slides down 40 px into y = 150 over its first 0.5 s.
            var at = new Rect(width / 2f - line / 2f, 150f - (1f - Ease(Mathf.Clamp01(inAt / 0.5f))) * 40f, line, 330f);
            Panel(at, Ink, true);

            var trip = card.Trip;
            // Trips millions of years ago show an amount; others show the year label.
            string year = trip.MillionsAgo
                ? _text.Format("time.arrival.ma", TimeYears.Amount(trip.Year).ToString())
                : _text.Format("time.arrival.year", YearLabel(trip.Year));
            UiText.Label(new Rect(at.x + 40, at.y + 20, at.width - 80, 80), year, _cardYear);
            UiText.Label(new Rect(at.x + 40, at.y + 96, at.width - 80, 40), _text.Get(trip.PlaceKey), _title);
            UiText.Label(new Rect(at.x + 40, at.y + 138, at.width - 80, 70), _text.Get(trip.EventKey), new GUIStyle(_objective) { fontSize = 26 });

            // The two halves of the year to remember, each with its word.
            float pairAt = at.y + 214f;
            float chipLeft = at.x + 40f;
            UiText.Label(new Rect(chipLeft, pairAt, 260f, 48f), _text.Get("time.arrival.remember"), _small);
            chipLeft += 270f;
            for (int i = 0; i < 2; i++)
            {
                // Reads Pairs and Words at indices 0 and 1; the first chip is drawn in Sun and the
                // second in TimeBlue.
                string pair = card.Pairs[i] + " " + card.Words[i].ToUpperInvariant();
                float w = _cardWord.CalcSize(new GUIContent(pair)).x + 40f;
                var chip = new Rect(chipLeft, pairAt, w, 48f);
                Panel(chip, i == 0 ? Sun : TimeBlue, false);
                UiText.Label(chip, pair, _cardWord);
                chipLeft += w + 14f;
            }

            UiText.Label(new Rect(at.x + 40, pairAt + 56f, at.width - 80f, 56f), _text.Get(trip.StoryKey), new GUIStyle(_objective) { fontSize = 24 });
            GUI.color = Color.white;
        }

        /// <summary>
        /// One tower block: an optional rim behind it, then either a colour swatch or the item's
        /// label with its value.
        /// </summary>
        private void DrawTowerBlock(Rect at, string item, Color rim, GUIStyle style, string value = null)
        {
            // A rim with zero alpha is skipped, so a clear colour means no rim.
            if (rim.a > 0f) Panel(new Rect(at.x - 4f, at.y - 4f, at.width + 8f, at.height + 8f), rim, false);
            // Swatch items show only a colour bar; other items show their label, with the value
            // appended when one is given.
            if (StripSwatch(item, out var colour))
            {
                Panel(at, new Color(1f, 1f, 1f, 0.9f), false);
                Bar(new Rect(at.x + 3f, at.y + 3f, at.width - 6f, at.height - 6f), colour);
            }
            else
            {
                Panel(at, TowerCard, false);
                string label = OrderLabel(item);
                if (!string.IsNullOrEmpty(value)) label += " · " + value;
                var inside = new Rect(at.x + 5f, at.y + 2f, at.width - 10f, at.height - 4f);
                UiText.Label(inside, label, FitStyle(style, label, inside));
            }
        }
    }
}
