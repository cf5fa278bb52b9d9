using System;
using System.Collections.Generic;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Games;
using DralaRia.MiniGames.Questions;
using UnityEngine;

namespace DralaRia.Game.UI;

public sealed partial class GreyboxHud : MonoBehaviour
{
    /// <summary>
    /// Keys under "order." go through the text table; anything else is shown as given, in upper
    /// case.
    /// </summary>
    private string OrderLabel(string item) =>
        item.StartsWith("order.", StringComparison.Ordinal) ? _text.Get(item) : item.ToUpperInvariant();
    private void DrawPillRow(
        float centerX, float y, int selectedIndex, string[] labels, Texture[] icons,
        float room = 0f)
    {
        var sizes = new float[labels.Length];
        // Starting at -30 cancels the gap added after the last pill, so n pills get n-1 gaps.
        // Three pills of 100 give -30 + 3 × 130 = 360, which is 300 of pills plus two gaps of 30.
        float total = -30f;
        for (int i = 0; i < labels.Length; i++)
        {
            sizes[i] = PillSize(
                i == selectedIndex ? KeyText("input.use") : null, labels[i],
                _choiceSelected, 68f, icons[i]);
            total += sizes[i] + 30f;
        }

        // Keep the pills inside the card. Scaled about the pill row, so within
        // big text they shrink as a row — and a too-long label is still found.
        float scale = room > 0f && total > room ? room / total : 1f;
        var pivot = new Vector2(centerX, y + PictureNameHeight);
        Matrix4x4 was = GUI.matrix;
        if (scale < 1f) GUIUtility.ScaleAroundPivot(new Vector2(scale, scale), pivot);
        float x = centerX - total / 2f;
        for (int i = 0; i < labels.Length; i++)
        {
            bool selected = i == selectedIndex;
            Rect rect = new(x, y, sizes[i], 68f);
            Pill(rect,
                selected ? KeyText("input.use") : null, labels[i],
                selected ? _choiceSelected : _choice, selected ? Sun : Ink, true, icons[i]);
            // The tap area is scaled about the same pivot as the drawn pill, so it lines up with
            // what is seen. With scale 0.5, pivot x 500 and rect.x 300, the tap starts at 500 +
            // (300 - 500) × 0.5 = 400.
            Tap(new Rect(pivot.x + (rect.x - pivot.x) * scale, pivot.y + (rect.y - pivot.y) * scale,
                rect.width * scale, rect.height * scale),
                new TapAction { Choice = i + 1 });
            x += sizes[i] + 30f;
        }

        // The old matrix comes back even when no scaling was applied, so the next drawing call
        // starts from the state it had before.
        GUI.matrix = was;
    }
    // A solid bar — staff lines, ledger lines, stems and the rhythm cursor.
    private static void Bar(Rect rect, Color color)
    {
        // It only paints during Repaint, because layout and input events would draw nothing
        // visible.
        if (Event.current.type != EventType.Repaint) return;
        Color was = GUI.color;
        // The bar's alpha is multiplied by the current GUI alpha, so it fades along with the card
        // that holds it.
        GUI.color = new Color(color.r, color.g, color.b, color.a * was.a);
        GUI.DrawTexture(rect, Texture2D.whiteTexture);
        GUI.color = was;
    }
    /// <summary>
    /// Everything the pupil still has to do for the mission they followed, in
    /// the mission's own order. The card lists them all — done ones greyed —
    /// instead of pointing at the next thing and hiding the rest, so the whole
    /// job is in one read.
    /// </summary>
    private void RefreshObjectives()
    {
        _objectivesAt = Time.unscaledTime;
        _objectiveLines.Clear();
        _objectivesTitle = null;
        _objectivesPaused = PausedLine();

        _objectivesPausedHeight = _objectivesPaused != null
            ? _cardDone.CalcHeight(new GUIContent(_objectivesPaused), 492f) : 0f;

        string id = _missions?.FollowedMission(Seat);
        if (id == null || !_missions.TryGetDefinition(id, out var mission))
        {
            _shownMission = null;
            return;
        }

        _objectivesTitle = _text.Get(mission.TitleKey);
        _objectivesTitleHeight = Mathf.Max(40f, _cardTitle.CalcHeight(new GUIContent(_objectivesTitle), 492f));
        _objectivesTotal = mission.Objectives.Count;
        int done = 0;
        bool foundNext = false;
        foreach (var objective in mission.Objectives)
        {
            int progress = _missions.GetProgress(id, objective.Id);
            bool complete = progress >= objective.RequiredCount;
            if (complete) done++;
            else
            {
                // A sequential mission works in order: everything past the first
                // unfinished objective waits its turn, so listing it would read
                // as a job you can already do.
                if (foundNext && mission.Sequential) continue;
                foundNext = true;
            }

            string text = _text.Get(objective.DescriptionKey);
            // A count appears only where more than one is needed, for example "  2/5". A
            // single-step job shows no "0/1".
            if (!complete && objective.RequiredCount > 1)
                text += "  " + progress + "/" + objective.RequiredCount;

            _objectiveLines.Add((text, complete,
                (complete ? _cardDone : _objectiveNow).CalcHeight(new GUIContent(text), CardTextWidth)));
        }

        // A different mission, or the first ever reading, pops the card in — there
        // is nothing earlier to compare against. Only the same one finishing more
        // objectives flashes.
        if (_shownMission != id) { _shownDone = done; _cardPopAt = Time.unscaledTime; }
        else if (done > _shownDone) _objectiveFlashAt = Time.time;
        _shownMission = id;
        _shownDone = done;
    }
    private void DrawObjectives(float width)
    {
        EnsureMissionCardStyles();
        // The objectives are re-read at most every 0.25 s of unscaled time, not every frame. A
        // negative _objectivesAt forces the first read.
        if (_objectivesAt < 0f || Time.unscaledTime - _objectivesAt >= ObjectivesRefreshSeconds) RefreshObjectives();

        string paused = _objectivesPaused;
        float pausedHeight = _objectivesPausedHeight;
        // In split view the card starts lower on the screen.
        float card = _split ? 116f : 44f;

        if (_objectivesTitle == null)
        {
            if (paused == null) return;
            var small = new Rect(width - CardWidth - 30f, card, CardWidth, pausedHeight + 32f);
            Panel(small, CardInk, true);
            UiText.Label(new Rect(small.x + CardPad, small.y + 16f, 492f, pausedHeight), paused, _cardDone);
            return;
        }

        // This sum has to follow the drawing loop below. Done lines add 10 and open lines add
        // CardPad, so changing a gap in one place and not the other leaves the card the wrong
        // height.
        float height = 56f + _objectivesTitleHeight + 26f;
        foreach (var line in _objectiveLines)
            height += line.Height + (line.Complete ? 10f : CardPad);
        bool counting = _objectivesTotal > 1;
        if (counting) height += PictureNameHeight;
        if (paused != null) height += pausedHeight + 14f;

        var rect = new Rect(width - CardWidth - 30f, card, CardWidth, height);
        Matrix4x4 was = GUI.matrix;

        // The card rises into place and gains an outline when what it shows
        // changes — see CardPopSeconds. A real tween would need an object to
        // animate; the HUD has none, and time since an event fits a frame loop.
        float since = Mathf.Clamp01((Time.unscaledTime - _cardPopAt) / CardPopSeconds);
        // The card scales out of its top-right corner. LerpUnclamped lets EaseOutBack's overshoot
        // push the scale briefly past 1, which gives the bounce.
        if (since < 1f)
            GUIUtility.ScaleAroundPivot(
                Vector2.one * Mathf.LerpUnclamped(0.6f, 1f, EaseOutBack(since)),
                new Vector2(rect.xMax, rect.y));

        // Wall mode trades opacity for legibility — see SeeThrough.
        GUI.color = new Color(1f, 1f, 1f, Mathf.Lerp(1f, BubbleRise, _seeThrough));

        // This runs from 1 down to 0 over TouchTextBoost seconds after a flash. Over that time the
        // outline shrinks from 10 to 4 px and its alpha falls from 1 to 0.75.
        float ignored = Mathf.Clamp01(1f - (Time.time - _objectiveFlashAt) / TouchTextBoost);
        float grow = 4f + ignored * 6f;
        Panel(new Rect(rect.x - grow, rect.y - grow, rect.width + grow * 2f, rect.height + grow * 2f),
            new Color(Sun.r, Sun.g, Sun.b, 0.75f + ignored * 0.25f), true);
        Panel(rect, CardInk, false);

        // The icon is what the pupil recognises on the second card, before the
        // word is read. Every progress dot below says what still needs doing.
        Texture2D flag = HudIcons.Get("flag");
        string ribbonText = _text.Get("hud.mission");
        float ribbonWidth = _missionRibbon.CalcSize(new GUIContent(ribbonText)).x
            + (flag != null ? 76f : 40f);
        var ribbon = new Rect(rect.x + 18f, rect.y - 20f, ribbonWidth, 44f);
        Panel(ribbon, Ribbon, true);
        float ribbonContent = ribbon.x + 20f;
        if (flag != null)
        {
            DrawIcon(new Rect(ribbonContent - 4f, ribbon.y + 5f, PictureNameHeight, PictureNameHeight), flag);
            ribbonContent += PictureNameHeight;
        }
        UiText.Label(new Rect(ribbonContent, ribbon.y, ribbon.xMax - ribbonContent - 14f, ribbon.height),
            ribbonText, _missionRibbon);

        var title = new Rect(rect.x + CardPad, rect.y + OptionChipSize, rect.width - 48f, _objectivesTitleHeight);
        UiText.Label(new Rect(title.x + 2f, title.y + 3f, title.width, title.height), _objectivesTitle, _missionShade);
        UiText.Label(title, _objectivesTitle, _cardTitle);
        Panel(new Rect(rect.x + CardPad, title.yMax + 6f, 70f, 6f), Sun, false);

        float y = title.yMax + 26f;
        foreach (var line in _objectiveLines)
        {
            float text = rect.x + CardPad + CardDot + 18f;
            if (line.Complete)
            {
                // A checked box once the job is done: a tick reads as
                // "finished" where a dot just reads as "not this one".
                Texture2D check = HudIcons.Get("check");
                if (check != null)
                    DrawIcon(new Rect(rect.x + CardPad - 2f, y, 26f, 26f), check);
                else
                    Panel(new Rect(rect.x + CardPad, y + 4f, CardDot, CardDot), Done, false);
                UiText.Label(new Rect(text, y, CardTextWidth, line.Height), line.Text, _cardDone);
                y += line.Height + 10f;
            }
            else
            {
                // An open job sits on a pale band with a pulsing dot.
                Panel(new Rect(rect.x + CardPad - 10f, y - 8f, rect.width - 48f + 20f, line.Height + 16f),
                    new Color(1f, 1f, 1f, 0.13f), false);
                // The dot's size swings around LinkBurstLife by ±BubbleRise at 5 rad/s of unscaled
                // time.
                float linked = LinkBurstLife + Mathf.Sin(Time.unscaledTime * 5f) * BubbleRise;
                float dot = CardDot * linked;
                DrawDot(new Rect(rect.x + CardPad + (CardDot - dot) / 2f,
                    y + 6f + (CardDot - dot) / 2f, dot, dot), Sun);
                UiText.Label(new Rect(text, y, CardTextWidth, line.Height), line.Text, _objectiveNow);
                y += line.Height + CardPad;
            }
        }

        // A progress bar with the count beside it, so the progress reads
        // without counting lines.
        if (counting)
        {
            // The bar is clamped to the known total, so a stale _shownDone can't overfill it.
            int shown = Mathf.Clamp(_shownDone, 0, _objectivesTotal);
            string counter = shown + " / " + _objectivesTotal;
            float counterWidth = _missionCount.CalcSize(new GUIContent(counter)).x;
            var barRect = new Rect(rect.x + CardPad, y + 6f, rect.width - 48f - counterWidth - 14f, 14f);
            Panel(barRect, new Color(1f, 1f, 1f, 0.14f), false);
            if (shown > 0)
                Panel(new Rect(barRect.x, barRect.y, Mathf.Max(barRect.height, barRect.width * shown / _objectivesTotal), barRect.height),
                    Done, false);
            UiText.Label(new Rect(barRect.xMax + 14f, y - 4f, counterWidth + 4f, PictureNameHeight), counter, _missionCount);
            y += PictureNameHeight;
        }

        if (paused != null)
            UiText.Label(new Rect(rect.x + CardPad, y + 4f, rect.width - 48f, pausedHeight), paused, _cardDone);

        // GUI.color and GUI.matrix carry over to everything drawn after this, so both go back to
        // their defaults here.
        GUI.color = Color.white;
        GUI.matrix = was;
    }
    private void DrawDot(Rect rect, Color color)
    {
        if (Event.current.type != EventType.Repaint || _circleTexture == null) return;
        Color was = GUI.color;
        GUI.color = new Color(color.r, color.g, color.b, color.a * was.a);
        GUI.DrawTexture(rect, _circleTexture);
        GUI.color = was;
    }

    private static float EaseOutBack(float t)
    {
        const float Overshoot = 1.7f;
        t -= 1f;
        // This is the ease-out-back curve. t = 0 gives 1 - 2.7 + 1.7 = 0, t = 1 gives 1, and in
        // between it rises above 1 before settling.
        return 1f + (Overshoot + 1f) * t * t * t + Overshoot * t * t;
    }

    /// <summary>
    /// The mission card's own faces. Built lazily with these fonts, then kept
    /// for the rest of the run, so no new GUIStyle is made each frame.
    /// </summary>
    private void EnsureMissionCardStyles()
    {
        // All the card styles are built together, so checking one of them is enough to know
        // whether the rest exist.
        if (_missionRibbon != null) return;
        var bold = _fonts != null ? _fonts.Bold : null;
        var heavy = _fonts != null ? _fonts.Heavy : null;
        _cardTitle = Text(heavy, 36, Sun, TextAnchor.UpperLeft);
        _cardTitle.wordWrap = true;
        _missionShade = new GUIStyle(_cardTitle);
        _missionShade.normal.textColor = TitleShadow;
        _missionRibbon = Text(heavy, 25, Color.white, TextAnchor.MiddleLeft);
        _objectiveNow = Text(heavy, 27, Color.white, TextAnchor.UpperLeft);
        _objectiveNow.wordWrap = true;
        _cardDone = Text(bold, 23, new Color(Soft.r, Soft.g, Soft.b, 0.6f), TextAnchor.UpperLeft);
        _cardDone.wordWrap = true;
        _missionCount = Text(heavy, 24, Done, TextAnchor.MiddleLeft);
    }
    // Coins laid flat in a tray. Coin size and colour travel with face value:
    // copper, brass, and silver with a brass centre.
    private void DrawCoinsPlain(Rect body, CoinsGame game, ActivityController activity)
    {
        DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
        DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
        string prompt = game.Asked == CoinsGame.Question.Change
            ? _text.Format("minigame.coins_change", Money(game.Price))
            : _text.Get("minigame.coins_sum");
        UiText.Label(new Rect(body.x, body.y + 100f, body.width, 60f), prompt, _body);

        // A pile of more than ten coins gets two rows.
        IReadOnlyList<int> coins = game.Coins;
        // Two rows start only above ten coins.
        int rows = coins.Count > 10 ? 2 : 1;
        // This is rounded-up division: 13 coins in 2 rows gives 7 per row.
        int perRow = (coins.Count + rows - 1) / rows;
        var slot = new Rect(body.center.x - PlacedSlotWidth, body.y + 166f, 760f,
            rows == 1 ? 120f : LineHeight);
        Panel(slot, new Color(0.42f, 0.27f, MoleDizzy, RightPopTime), true);
        // Each coin's size is the smallest of three limits: 96 px, what fits across a row, and
        // what fits down a row.
        float size = Mathf.Min(96f, (slot.width - 40f) / Mathf.Max(1, perRow) - 10f,
            (slot.height - 10f) / rows - 6f);
        for (int i = 0; i < coins.Count; i++)
        {
            int row = i / perRow;
            // The last row can be shorter, for example 6 of 7, so it is centred on its own count.
            int shown = Mathf.Min(perRow, coins.Count - row * perRow);
            float left = slot.center.x - shown * (size + 10f) / 2f + 5f
                + (i % perRow) * (size + 10f);
            float centerY = slot.y + slot.height / rows * (row + 0.5f);
            int face = coins[i];
            // One cent and up uses 0.72 of the slot, 10 and up uses 0.86, and 100 and up uses the
            // full slot.
            float diameter = size * (face >= 100 ? 1f : face >= 10 ? 0.86f : 0.72f);
            var coin = new Rect(left + (size - diameter) / 2f, centerY - diameter / 2f,
                diameter, diameter);
            Dot(coin, face >= 100 ? Silver : face >= 10 ? Brass : Copper);
            if (face >= 100)
                Dot(new Rect(coin.x + diameter * 0.18f, coin.y + diameter * 0.18f,
                    diameter * 0.64f, diameter * 0.64f), Brass);
            UiText.Label(coin, face >= 100 ? Money(face) : face.ToString(), _tag);
        }

        var labels = new List<string>();
        foreach (int option in game.Options) labels.Add(Money(option));
        DrawChoices(slot.yMax + 30f, body, labels, game.Selected, game.Answer, game.Chosen,
            game.Current == CoinsGame.Step.Asking,
            game.Current == CoinsGame.Step.Right || game.Current == CoinsGame.Step.Wrong);
    }

    // Euros show exact (€2,55, never 255); a lone cent stays an integer.
    private string Money(int cents)
    {
        // Below a euro it shows cents only: 5 → 5.
        if (cents < 100) return _text.Format("minigame.money_cents", cents.ToString());
        // Whole euros drop the cents: 200 → 2.
        if (cents % 100 == 0) return _text.Format("minigame.money_euros", (cents / 100).ToString());
        // Cents are always two digits: 255 → 2 and 55, 205 → 2 and 05.
        return _text.Format("minigame.money_euros_cents", (cents / 100).ToString(), (cents % 100).ToString("00"));
    }
    // The clef drawn as strokes. Each stroke segment is a cubic Bezier, sampled
    // here and stamped as dots; clefs are curves and dots are this project's
    // drawing primitive.
    private void DrawClef(float left, float bottom, float space, bool bass)
    {
        if (Event.current.type != EventType.Repaint) return;
        float unit = space / 14f;
        float[] stroke = bass ? BassClef : TrebleClef;
        // The stroke table holds x,y pairs. Subtracting 18 and 70 puts the clef's origin at left
        // and bottom, and each unit is a fourteenth of a staff space.
        Vector2 At(int q) => new(left + (stroke[q] - 18f) * unit,
            bottom + (stroke[q + 1] - 70f) * unit);
        float pen = Mathf.Max(3f, 3.2f * unit);
        // One step of 6 floats moves three points, so each segment's end point is the next
        // segment's start. The test s + 7 < Length makes sure p3's y value exists.
        for (int s = 0; s + 7 < stroke.Length; s += 6)
        {
            Vector2 p0 = At(s), p1 = At(s + 2), p2 = At(s + 4), p3 = At(s + 6);
            // Each segment is stamped as 15 dots, from u = 0 to u = 1.
            for (int k = 0; k <= 14; k++)
            {
                float u = k / 14f, v = 1f - u;
                Vector2 p = v * v * v * p0 + 3f * v * v * u * p1 + 3f * v * u * u * p2 + u * u * u * p3;
                Dot(new Rect(p.x - pen / 2f, p.y - pen / 2f, pen, pen), StaffInk);
            }
        }

        if (!bass) return;
        // The bass sign's head and its two dots.
        foreach (Vector3 dot in new[] { new Vector3(CardDot, 28f, 8f),
            new Vector3(59f, 21f, 5f),
            new Vector3(59f, 35f, 5f) })
        {
            float diameter = dot.z * unit;
            Dot(new Rect(left + (dot.x - 18f) * unit - diameter / 2f,
                bottom + (dot.y - 70f) * unit - diameter / 2f,
                diameter, diameter), StaffInk);
        }
    }

    /// <summary>
    /// Note reading on a staff — see StaffNotesGame. Staff lines, ledger lines
    /// and stems are bars; the clef and the note head are dots.
    /// </summary>
    private void DrawNotesPlain(Rect body, StaffNotesGame game, ActivityController activity)
    {
        DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
        DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);

        var (low, high) = StaffNotesGame.RangeFor(game.Level);
        high = Mathf.Max(high, MagnetTapRows);
        int top = Mathf.Min(low, -4);
        // The staff spacing shrinks to fit the note range, and is capped at CardDot.
        float staffHeight = Mathf.Min(CardDot, 210f / ((high - top) / 2f + 1f));
        var sheet = new Rect(body.center.x - ScoreWidth, body.y + 100f, 600f, 250f);
        Panel(sheet, Paper, true);

        // "middle" is the y of the bottom staff line. The lines are drawn upward from it, one gap
        // apart.
        float middle = sheet.y + 29f + (high / 2f + 0.5f) * staffHeight;
        float gap = staffHeight;
        for (int i = 0; i < 5; i++)
            Bar(new Rect(sheet.x + 30f, middle - i * gap,
                sheet.width - 60f, 3f), StaffInk);
        DrawClef(sheet.x + 44f, middle, gap, game.Bass);

        // From level 11 the clef is named on the sheet.
        if (game.Level >= 11)
            UiText.Label(new Rect(sheet.x + 30f, sheet.y + 4f, 260f, 30f),
                _text.Get(game.ClefKey), _small);

        bool taught = game.Current == StaffNotesGame.Step.Right
            || game.Current == StaffNotesGame.Step.Wrong;
        if (game.Current != StaffNotesGame.Step.Waiting && game.Current != StaffNotesGame.Step.Done)
        {
            int position = game.StaffPosition;
            // Position counts half-spaces up from the bottom line: 0 is on the bottom line, 1 is
            // the space above it, and 8 is the top line.
            float notehead = middle - position * gap / 2f;
            float x = sheet.center.x + 40f;
            int ledgers = game.LedgerLines;
            for (int i = 1; i <= Mathf.Abs(ledgers); i++)
            {
                // Negative ledgers go below the bottom line. Positive ones go above the top line,
                // which sits 4 gaps up.
                float line = ledgers < 0 ? middle + i * gap : middle - (4 + i) * gap;
                Bar(new Rect(x - 30, line, 60, 3), StaffInk);
            }

            Color note = !taught ? StaffInk : game.Current == StaffNotesGame.Step.Right
                ? new Color(BubbleRise, 0.6f, 0.3f) : Wrong;
            float grow = gap / CardDot;
            Dot(new Rect(x - 17f * grow, notehead - 12f * grow,
                PictureNameHeight * grow, 26f * grow), note);
            // Below the middle line (position 4) the stem goes up on the right. From the middle
            // line up it goes down on the left.
            if (position < 4)
                Bar(new Rect(x + 14f * grow, notehead - 3.2f * gap, 3f, 3.2f * gap), note);
            else
                Bar(new Rect(x - 17f * grow, notehead + 1f, 3f, 3.2f * gap), note);

            if (taught)
                UiText.Label(new Rect(x + PictureNameHeight, notehead - 26f, BottomLeftBlock, 52f),
                    _text.Get(game.NoteKey), _missionTitle);
        }

        var labels = new List<string>();
        foreach (string option in game.Options) labels.Add(_text.Get(option));
        DrawChoices(sheet.yMax + 26f, body, labels, game.Selected, game.Answer, game.Chosen,
            game.Current == StaffNotesGame.Step.Wrong, taught);
    }

    /// <summary>
    /// Claps laid out as a grid: one box per slot, a row per bar, beats
    /// numbered underneath. Hits are dots, coloured by result once they are
    /// compared; a cursor runs along the row, the count-in shows as a big
    /// number below, and extra claps show as a count. See RhythmGame.
    /// </summary>
    private void DrawRhythmPlain(Rect body, RhythmGame game, ActivityController activity)
    {
        DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
        DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);

        int slots = game.Slots;
        if (slots == 0) return;
        int bars = Mathf.Max(1, game.Bars);
        int barSlots = game.BarSlots;
        int beatSlots = game.BeatSlots;
        // The box size is the smallest of 96 px, the width of one bar row and the height share of
        // each row.
        float size = Mathf.Min(96f, (body.width - 80f) / barSlots - 10f, (body.height - 310f) / bars - 40f);
        float rowWidth = barSlots * (size + 10f) - 10f;
        float rowTop = body.y + 170f;
        bool compare = game.Current == RhythmGame.Phase.Playback || game.Current == RhythmGame.Phase.Wrong
            || game.Current == RhythmGame.Phase.Extra;
        int shown = 0;
        for (int i = 0; i < slots; i++)
        {
            int bar = i / barSlots;               // which of them
            int column = i % barSlots;            // left to right within it
            var box = new Rect(body.center.x - rowWidth / 2f + column * (size + 10f),
                rowTop + bar * (size + 40f), size, size);
            // Only the first slot of each beat is numbered. With 8 slots per bar and 2 per beat,
            // columns 0, 2, 4 and 6 read 1 to 4.
            bool onBeat = column % beatSlots == 0;
            bool current = i == game.CurrentSlot;
            Panel(box, current ? new Color(1f, 1f, 1f, 0.35f) : new Color(1f, 1f, 1f, onBeat ? 0.14f : 0.07f), false);
            if (onBeat)
                UiText.Label(new Rect(box.x, box.yMax + 2f, box.width, 30f), (column / beatSlots + 1).ToString(), _small);
            if (game.Hits[i])
            {
                Color color = Sun;
                // HitResults follows the order of the hits, not the slots, so "shown" counts hits
                // met so far to find each hit's result.
                if (compare && shown < game.HitResults.Count)
                    color = game.HitResults[shown] == RhythmGame.HitResult.Missed ? Wrong
                        : game.HitResults[shown] == RhythmGame.HitResult.Hit ? Done : new Color(1f, 1f, 1f, 0.5f);
                float dot = current ? size * 0.86f : size * 0.7f;
                Dot(new Rect(box.center.x - dot / 2f, box.center.y - dot / 2f, dot, dot), color);
                shown++;
            }
        }

        float cursor = game.SlotPosition;
        if (game.Current == RhythmGame.Phase.Play || game.Current == RhythmGame.Phase.Playback)
        {
            if (cursor >= 0 && cursor < slots)
            {
                // The cursor is a fractional slot index, so it glides between boxes instead of
                // jumping.
                int bar = Mathf.FloorToInt(cursor / barSlots);
                float column = cursor - bar * barSlots;
                Bar(new Rect(body.center.x - rowWidth / 2f + column * (size + 10f), rowTop + bar * (size + 40f) - 8f, 4f, size + 16f), Current);
            }
        }

        int beat = game.CountInBeat;
        if (beat > 0)
        {
            float y = rowTop + bars * (size + 40f) + 10f;
            var counter = new Rect(body.center.x - 60f, y, 120f, 120f);
            // Beat 1 of the count-in is lit in Sun so the start stands out.
            Dot(counter, beat == 1 ? Sun : new Color(1f, 1f, 1f, BubbleRise));
            UiText.Label(counter, beat.ToString(), _resultTitle);
        }

        if (compare && game.ExtraTaps > 0)
            UiText.Label(new Rect(body.x, body.yMax - 40f, body.width, OptionChipSize),
                _text.Get("minigame.rhythm_extra") + " · " + game.ExtraTaps, _small);
    }

    // Answer buttons, one above another, kept on one screen however long the
    // answers get.
    private void DrawChoices(float y, Rect body, IReadOnlyList<string> labels,
        int selected, int answer, int chosen, bool asking, bool answered, bool paper = false)
    {
        bool numbered = _input != null && _input.UsesKeyboardMouse && !TouchControls.Live;
        // Each button's height shares out the space left below y and is held between 44 and 64, or
        // 96 with touch-size text.
        float height = Mathf.Clamp((body.yMax - y) / Mathf.Max(1, labels.Count) - 12f,
            44f, _touchText ? 96f : 64f);
        int width = _choice.fontSize;
        int widthSelected = _choiceSelected.fontSize;
        float longest = 0f;
        for (int i = 0; i < labels.Count; i++)
            longest = Mathf.Max(longest, PillSize(numbered ? "9" : null, labels[i],
                _choiceSelected, height, null));
        // Smaller text in the same pills rather than pills reaching past the card.
        if (longest > body.width)
        {
            // Text never shrinks below 45% of its size, even if the longest answer still
            // overflows.
            float shrink = Mathf.Max(0.45f, body.width / longest);
            _choice.fontSize = Mathf.RoundToInt(width * shrink);
            _choiceSelected.fontSize = Mathf.RoundToInt(widthSelected * shrink);
        }
        for (int i = 0; i < labels.Count; i++)
        {
            bool selectedNow = i == selected && asking;
            Color fill = selectedNow ? Sun : paper ? SignPaper : new Color(1, 1, 1, 0.10f);
            if (answered && i == answer) fill = Done;
            else if (answered && i == chosen) fill = Wrong;
            GUIStyle face = (selectedNow || (answered && (i == answer || i == chosen)))
                ? _choiceSelected : _choice;
            if (paper && face == _choice)
            {
                face = new GUIStyle(_choice);
                face.normal.textColor = SignInk;
            }
            string key = numbered ? (i + 1).ToString() : null;
            float pill = Mathf.Min(body.width, Mathf.Max(_upright ? body.width * RightPopTime : _touchText ? 640f : 420f,
                PillSize(key, labels[i], face, height, null)));
            var pillRect = new Rect(body.center.x - pill / 2f, y + i * (height + 12f), pill, height);
            Pill(pillRect, key, labels[i], face, fill, true, null);
            // Only the first nine buttons get a tap action.
            if (i < 9) Tap(pillRect, new TapAction { Choice = i + 1 });
        }

        // The font sizes are put back because these styles are shared and would otherwise stay
        // shrunk in later frames.
        _choice.fontSize = width;
        _choiceSelected.fontSize = widthSelected;
    }
    // Name input, then the gender question — see NameForm.
    private void DrawNameForm(float width, float height)
    {
        EnsureFeedbackStyles();
        NameForm form = _player.Naming;
        float rowHeight = _upright ? 80f : 50f;
        bool asking = form.Current == NameForm.Step.Name;
        float formWidth = Mathf.Min(1200f, width - 60f);
        // The field's slot grows as the label wraps — and so does the card, or
        // the hint would sit on the notice (or off the bottom) instead.
        var line = new GUIStyle(_footer) { wordWrap = true, alignment = TextAnchor.MiddleCenter };
        // Touch is checked first for the hint, so "numbered" only decides between keyboard and
        // pad.
        bool numbered = _input != null && _input.UsesKeyboardMouse;
        string hint = TouchControls.Live ? "naming.hint_touch"
            : numbered ? "naming.hint_keyboard" : "naming.hint_pad";
        string notice = form.ProblemKey != null ? _text.Get(form.ProblemKey) : _text.Get(hint);
        float askedHeight = Mathf.Max(52f, _formText.CalcHeight(new GUIContent(_text.Get("naming.ask")), formWidth - 72f));
        float hintHeight = Mathf.Max(52f, line.CalcHeight(new GUIContent(notice), formWidth - 72f));
        // Each label that wraps past one 52 px line adds its extra height to the card.
        float cardHeight = asking
            ? 156f + 90f + Typing.Rows.Length * rowHeight + 80f + (askedHeight - 52f) + (hintHeight - 52f) : 360f;

        var rect = new Rect(width / 2f - formWidth / 2f, Mathf.Max(40f, (height - cardHeight) / 2f), formWidth, cardHeight);
        Panel(rect, Ink, true);
        string heading = _text.Get("naming.title");
        var badge = new Rect(rect.x + 30f, rect.y - 28f, _tag.CalcSize(new GUIContent(heading)).x + 56f, 56f);
        Panel(badge, Sun, false);
        FormLabel(badge, heading, _tag);

        // A problem with the name takes the hint's place, in red.
        var field = new Rect(rect.x + OptionChipSize, rect.y + SlotHeight, rect.width - 72f, 110f);
        if (asking)
        {
            DrawNameField(rect, field, form, rowHeight, askedHeight);
            // "line" is a fresh style made this frame, so the red colour ends with this draw.
            if (form.ProblemKey != null) line.normal.textColor = MailRed;
            FormLabel(new Rect(rect.x + OptionChipSize, rect.yMax - 10f - hintHeight, rect.width - 72f, hintHeight), notice, line);
        }
        else
        {
            FormLabel(field, _text.Format("intro.gender.ask", form.Typed), _formText);
            DrawAccountButtons(rect, rect.y + 190f,
                new[] { "intro.gender.man", "intro.gender.woman" },
                // Touch works through Tap alone; everything else shows the
                // form's own selection.
                TouchControls.Live ? -1 : form.Column);
        }

    }
}
