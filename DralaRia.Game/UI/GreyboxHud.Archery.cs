using System;
using DralaRia.Content;
using DralaRia.Dialogue;
using DralaRia.Feedback;
using DralaRia.Game.Controls;
using DralaRia.Core;
using DralaRia.Learning;
using DralaRia.MiniGames;
using DralaRia.MiniGames.Archery;
using DralaRia.MiniGames.Area;
using DralaRia.Missions;
using DralaRia.Persistence;
using DralaRia.Progression;
using DralaRia.Stats;
using UnityEngine;

namespace DralaRia.Game.UI;

public sealed partial class GreyboxHud : MonoBehaviour

{
    private void DrawArchery(Rect body, ArcheryGame game, ActivityController activity)
    {
        // The archery range: one target per answer on the right, the bow on the left, the question on a wooden sign,
        // the arrows left and the timer under it. Without the target, bow, arrow or background art the plain screen is drawn.
        if (MiniArt.Get(ArcheryArt, "target") == null || MiniArt.Get(ArcheryArt, "bow") == null || MiniArt.Get(ArcheryArt, "arrow") == null || !MiniBackdrop(body, ArcheryArt, "background"))
        {
            DrawArcheryPlain(body, game, activity);
            return;
        }
        DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
        DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
        if (game.Current == DralaRia.MiniGames.Archery.ArcheryGame.Step.Waiting || game.Current == DralaRia.MiniGames.Archery.ArcheryGame.Step.Done || game.Question == null) { return; }
        _catchAsk ??= new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
        float now = Time.unscaledTime;
        // The last step seen and the time it began are kept between frames, so one-shot sounds and
        // the bit-clearing fire on the first frame of a step, not on every repaint.
        if (game.Current != _archeryStep)                           // a new step: its sounds play once and the art clock restarts
        {
            if (game.Current == DralaRia.MiniGames.Archery.ArcheryGame.Step.Flying) { ArtSound.Play("fx.boing", 0.4f, 1.7f, 0.06f); ArtSound.Play("fx.whoosh", 0.7f, 1.3f, 0.06f); }
            if ((game.Current == DralaRia.MiniGames.Archery.ArcheryGame.Step.Right || game.Current == DralaRia.MiniGames.Archery.ArcheryGame.Step.Wrong) && game.Hit >= 0) { ArtSound.Play("fx.thunk", RightPopTime, 1f, 0.06f); }
            // The thud only plays when Flying goes straight back to Aiming, meaning the arrow came
            // down without a hit. A landing goes to Right or Wrong and plays the thunk instead.
            if (_archeryStep == DralaRia.MiniGames.Archery.ArcheryGame.Step.Flying && game.Current == DralaRia.MiniGames.Archery.ArcheryGame.Step.Aiming) { ArtSound.Play("fx.thud", 0.5f, TouchTextBoost, 0.06f); }
            // Leftover bits from the last shot are cleared each time a new aim begins.
            if (game.Current == DralaRia.MiniGames.Archery.ArcheryGame.Step.Aiming) { ClearBits(); }
            _archeryStep = game.Current; _archeryStepAt = now;
        }
        float age = now - _archeryStepAt;
        bool shotActive = game.Current == DralaRia.MiniGames.Archery.ArcheryGame.Step.Aiming;              // the arrow loaded and aimed
        bool flying = game.Current == DralaRia.MiniGames.Archery.ArcheryGame.Step.Flying;
        bool rightFlying = game.Current == DralaRia.MiniGames.Archery.ArcheryGame.Step.Right;            // landed on the right answer: more happy bits, and confetti
        bool wrongLanded = game.Current == DralaRia.MiniGames.Archery.ArcheryGame.Step.Wrong;
        bool results = rightFlying || wrongLanded;                          // the same landed arrow; only the celebration differs
        float y = body.y + 74f;
        string ask = Resolve(game.Question.PromptKey, game.Question.PromptArgs);
        if (game.Question.Picture != null && !string.IsNullOrEmpty(game.Question.Picture.Text)) { ask += "   " + Resolve(game.Question.Picture.Text, game.Question.Picture.TextArgs); }
        float signWidth = Mathf.Min(1200f, body.width - 60f);
        Rect signBox = new Rect(body.center.x - signWidth / 2f, y, signWidth, _upright ? 130f : 84f);
        GUIStyle askStyle = new GUIStyle(_catchAsk) { fontSize = 28 };
        // The sign grows to fit the wrapped question plus 20 of padding. Its growth is capped at
        // 240 in portrait, and it never shrinks below its starting 130 or 84.
        signBox.height = Mathf.Max(signBox.height, Mathf.Min(askStyle.CalcHeight(new GUIContent(ask ?? string.Empty), signBox.width - 32f) + 20f, _upright ? 240f : LineHeight));
        WoodSign(signBox, ask, 32);
        y = signBox.yMax + 12f;
        // A miss is only shown while aiming and while MissLeft is above zero. The miss text then
        // goes before the arrows count and is tinted.
        bool gone = shotActive && game.MissLeft > 0;
        string rounds = gone ? _text.Get("archery.miss") + "  " + _text.Format("archery.arrows", new object[] { game.Arrows.ToString() }) : _text.Format("archery.arrows", new object[] { game.Arrows.ToString() });
        // the quiver beside the arrows count, when its picture exists.
        Texture2D quiverArt = MiniArt.Get(ArcheryArt, "quiver");
        Rect verdictLine = new Rect(body.x + 30f, y, body.width - 60f, PictureNameHeight);
        if (quiverArt != null)
        {
            float quiverHeight = SlotHeight, quiverWidth = quiverHeight * quiverArt.width / quiverArt.height;
            float verdictWidth = Mathf.Min(verdictLine.width - quiverWidth - 10f, 600f);
            // The quiver and the count are laid out as one unit: the left edge is the body centre
            // minus half of their combined width plus the 10 gap.
            float quiverX = body.center.x - (verdictWidth + quiverWidth + 10f) / 2f;              // the pair centred as one
            ArtSprite(new Rect(quiverX, verdictLine.center.y - quiverHeight * 0.6f, quiverWidth, quiverHeight), quiverArt, Color.white);
            verdictLine = new Rect(quiverX + quiverWidth + 10f, verdictLine.y, verdictWidth, verdictLine.height);
        }
        OutlinedLabel(verdictLine, rounds, 24, gone ? new Color(1f, 0.78f, 0.72f) : Color.white);
        y = verdictLine.yMax + 8f;
        if (game.TimeLimit > 0)                                        // the clock: a bar under the sign, draining
        {
            // TimeLimit is known to be above zero here, so the division is safe. The bar keeps a
            // 12-wide stub until the fraction reaches zero and turns to the Wrong colour below
            // 30%.
            float fraction = (float)(game.TimeLeft / game.TimeLimit);
            Rect timerBox = new Rect(signBox.x + 60f, y, signBox.width - 120f, 12f);
            Panel(new Rect(timerBox.x - 3f, timerBox.y - 3f, timerBox.width + 6f, timerBox.height + 6f), new Color(BubbleRise, 0.15f, 0.05f, 0.6f));
            if (fraction > 0f) { Panel(new Rect(timerBox.x, timerBox.y, Mathf.Max(12f, timerBox.width * fraction), timerBox.height), fraction < 0.3f ? Wrong : Sun); }
            y += 20f;
        }
        // the wall: the play area between the sign and the button strip.
        float answerStrip = _upright ? 84f : 64f;
        // The wall is never shorter than 200, even if that pushes it past the button strip on a
        // short screen.
        Rect wall = new Rect(body.x + 20f, y, body.width - 40f, Mathf.Max(200f, body.yMax - y - answerStrip - 18f));
        // HitHalf gives half a target's height as a fraction of the wall. Each target is centred
        // on its own Y fraction, so target.Y times wall.height minus halfHeight is its top edge.
        float halfHeight = (float)DralaRia.MiniGames.Archery.ArcheryGame.HitHalf(game.Targets.Count) * wall.height, bubbleW = Mathf.Clamp(wall.width * (_upright ? 0.58f : 0.36f), 200f, 460f);
        GUIStyle bubbleFit = new GUIStyle(_catchAsk) { fontSize = 26, wordWrap = false };
        float longest = 0f;
        foreach (DralaRia.MiniGames.Archery.Target hitTarget in game.Targets) { longest = Mathf.Max(longest, LongestWord(bubbleFit, ResolveOption(hitTarget.Text))); }      // the longest word sets the bubble's floor
        // The bubble is at least as wide as the longest word plus 60 of padding. It is capped at
        // 68% of the wall but never below 200, so a narrow wall still gets a 200-wide bubble.
        bubbleW = Mathf.Clamp(Mathf.Max(bubbleW, longest + 60f), 200f, Mathf.Max(200f, wall.width * 0.68f));
        float bubbleRight = wall.xMax - bubbleW - 14f;
        Vector2 anchor = Vector2.zero;                                   // where the arrow lands: on the hit target
        float slot = halfHeight * 2f - 6f;                               // each target's height
        for (int targetIndex = 0; targetIndex < game.Targets.Count; targetIndex++)
        {
            DralaRia.MiniGames.Archery.Target target = game.Targets[targetIndex];
            // After a landing the right target always shows gold, even on a wrong hit. Only the
            // target that was hit gets the wilted frame. If a frame's art is missing, the plain
            // target is used.
            string frame = results && target.Right ? "target_right" : results && targetIndex == game.Hit ? "target_wrong" : "target";   // gold target for the right answer; the wilted one for a wrong hit
            Texture2D ring = MiniArt.Get(ArcheryArt, frame) ?? MiniArt.Get(ArcheryArt, "target");
            float scale = slot / ring.height;
            Rect targetBox = new Rect(bubbleRight - 60f * scale - 10f, wall.y + (float)target.Y * wall.height - halfHeight + 3f, bubbleW + 60f * scale + 10f, slot);
            if (results && target.Right)                                 // the right target pulses once the arrow has landed
            {
                // A single swell of up to 5% over the first 0.3 seconds after landing. Since
                // sin(π) is 0, the size is back to normal after that.
                float pulse = 1f + 0.05f * Mathf.Sin(Mathf.Clamp01(age / 0.3f) * Mathf.PI);
                targetBox = new Rect(targetBox.center.x - targetBox.width * pulse / 2f, targetBox.center.y - targetBox.height * pulse / 2f, targetBox.width * pulse, targetBox.height * pulse);
            }
            // The slice keeps the 110 left and 30 right edges of the ring art unstretched. The
            // word box below starts past the 110 edge and ends before the 30 edge, both scaled.
            ArtSliceSource(targetBox, ring, new Rect(0f, 0f, ring.width, ring.height), 110f, 0f, 30f, 0f, scale);
            Rect wordBox = new Rect(targetBox.x + 110f * scale + 4f, targetBox.y + targetBox.height * 0.15f, targetBox.width - 140f * scale - 8f, targetBox.height * 0.7f);
            string wordText = ResolveOption(target.Text);
            GUIStyle wordStyle = new GUIStyle(FitStyle(new GUIStyle(_catchAsk) { wordWrap = true }, wordText, wordBox));
            // Starts at the size FitStyle picks and shrinks by 2 until the longest word fits the
            // width and the wrapped text fits the height. It stops at 14, so a very long answer
            // can still overflow; for example, from 26 it tries 24, 22 and so on down to 14.
            while (wordStyle.fontSize > 14 && (LongestWord(wordStyle, wordText) > wordBox.width || wordStyle.CalcHeight(new GUIContent(wordText), wordBox.width) > wordBox.height)) { wordStyle.fontSize -= 2; }
            wordStyle.normal.textColor = SignInk;
            UiText.Label(wordBox, wordText, wordStyle);
            // Records the landing point on the hit target for the stuck arrow and the bursts drawn
            // later. If nothing was hit, anchor stays at zero.
            if (targetIndex == game.Hit) { anchor = new Vector2(targetBox.x + MergeSlideTime * ring.width * scale, targetBox.center.y); }
        }
        Vector2 hub = new Vector2(wall.x + 70f, wall.center.y);          // the bow's rest spot on the wall's left
        Texture2D bowArt = MiniArt.Get(ArcheryArt, "bow");
        float bowHeight = Mathf.Clamp(wall.height * 0.45f, 110f, 260f), bowWidth = bowHeight * bowArt.width / bowArt.height;
        float bowPull = flying ? 0.08f * Wobble(age, 4f, 6f) : 0f;   // the bow wobbles while the arrow flies
        ArtSquash(new Rect(hub.x - bowWidth * 0.86f, hub.y - bowHeight / 2f, bowWidth, bowHeight), bowArt, hub, 1f - bowPull, 1f + bowPull * 0.3f, 0f, Color.white);
        float arrowX = bubbleRight - 26f - hub.x;                        // the bow's line of fire
        // While aiming, the arrow follows the live aim. Once it is shot, it follows the height
        // fixed at the shot.
        float targetY = wall.y + (float)(flying || results ? game.ShotY : game.AimY) * wall.height;
        Vector2 way = new Vector2(arrowX, targetY - hub.y);
        float reach = way.magnitude;
        // Makes the direction a unit vector. Dividing by at least 1 avoids a division by zero if
        // the target point sits on the hub.
        way /= Mathf.Max(1f, reach);
        float angle = Mathf.Atan2(way.y, way.x) * Mathf.Rad2Deg;
        Texture2D arrow = MiniArt.Get(ArcheryArt, "arrow");
        float arrowLength = Mathf.Clamp(bowHeight * CardPopSeconds, 70f, 140f), arrowHeight = arrowLength * arrow.height / arrow.width;
        void Arrow(float tip) { Vector2 at = hub + way * (tip - arrowLength / 2f); ArtSpriteTurned(new Rect(at.x - arrowLength / 2f, at.y - arrowHeight / 2f, arrowLength, arrowHeight), arrow, at, angle, Color.white); }
        if (shotActive && game.Arrows > 0)            // aiming: the loaded arrow on the bow, and a dotted line along the aim
        {
            // The dots start just past the arrow and run to the target, spaced 14 apart. The
            // offset repeats every 14 at 40 per second, so the dots seem to march along the aim.
            for (float along = arrowLength + Mathf.Repeat(now * 40f, 14f); along < reach; along += 14f) { Dot(new Rect(hub.x + way.x * along - 3f, hub.y + way.y * along - 3f, 6f, 6f), new Color(1f, 1f, 1f, 0.75f)); }
            Arrow(arrowLength * 0.85f);               // nocked against the string
        }
        else if (flying) { Arrow(Mathf.Max(arrowLength, (float)game.Flown * reach)); }
        else if (results && game.Hit >= 0)            // landed: the stuck arrow, the bursts and the thunk-star at the struck point
        {
            Texture2D landed = MiniArt.Get(ArcheryArt, "arrow_stuck");   // the head buried at the landing spot, the tail back along the shot
            if (landed != null) { float landedHeight = slot * 0.75f, landedWidth = landedHeight * landed.width / landed.height; ArtSpriteTurned(new Rect(anchor.x - landedWidth * LinkBurstLife, anchor.y - landedHeight * 0.48f, landedWidth, landedHeight), landed, anchor, 9f * Wobble(age, 5f, 5f), Color.white); }
            // Once() ties each burst to this step's start time, so a landing throws its bits only
            // once and not on every frame.
            if (Once("archery.hit", _archeryStepAt)) { Burst(rightFlying ? DralaRia.Game.UI.GreyboxHud.Bits.Confetti : DralaRia.Game.UI.GreyboxHud.Bits.Sparkles, anchor, 8, Mathf.Max(8f, slot * 0.15f), rightFlying ? Sun : new Color(0.6f, 0.4f, BubbleRise), slot / 80f); }   // bits thrown off the landed arrow, sized by the target's height
            if (rightFlying && Once("archery.right", _archeryStepAt)) { Burst(DralaRia.Game.UI.GreyboxHud.Bits.Confetti, new Vector2(wall.center.x, wall.y + wall.height * BubbleRise), 34, 15f, Sun, 1.6f); }
            Texture2D thunk = MiniArt.Get(ArcheryArt, "thunk_burst");         // the thunk-star at the struck point: half a second, fading as it grows
            // The star grows from the slot's size to 1.6 times it, while its alpha falls as 1
            // minus life squared, reaching zero at half a second.
            if (thunk != null && age < 0.5f) { float life = age / 0.5f, size = slot * (1f + 0.6f * Ease(life)); ArtSprite(new Rect(anchor.x - size / 2f, anchor.y - size * 0.4f, size, size * thunk.height / thunk.width), thunk, new Color(1f, 1f, 1f, 1f - life * life)); }
            if (rightFlying) { StarBurst(anchor, slot * SplitTextBoost, age, 0.9f, Sun); }
        }
        bool missed = wrongLanded || gone;  // the sad squirrel after a wrong hit or a miss, the happy one otherwise
        Texture2D squirrelArt = MiniArt.Get(ArcheryArt, missed ? "squirrel_sad" : "squirrel_happy");     // with enough animation frames, one frame per step replaces the happy picture
        // With at least four squirrel frames, frames 0 to 3 follow aiming, flying and a right hit.
        // If a frame is missing, the happy picture stays.
        if (!missed && ArtFrameCount(ArcheryArt, "squirrel") >= 4) { squirrelArt = MiniArt.Get(ArcheryArt, "anim/squirrel_" + (rightFlying ? 3 : flying ? 2 : shotActive ? 1 : 0)) ?? squirrelArt; }
        if (squirrelArt != null)                      // the squirrel sits on the wall's floor, breathing
        {
            float squirrelHeight = Mathf.Clamp(wall.height * 0.3f, 70f, 180f), squirrelWidth = squirrelHeight * squirrelArt.width / squirrelArt.height;
            // The squirrel is drawn only when the gap between the bow and the targets is wider
            // than it plus 40. Otherwise it is skipped.
            if (bubbleRight - (hub.x + 50f) > squirrelWidth + 40f)   // only where it won't cover the bow or a target
            {
                float happyBob = rightFlying ? Mathf.Abs(Mathf.Sin(age * 8f)) * squirrelHeight * 0.08f : 0f;    // a happy bob after a right hit
                float breathe = 0.02f * Mathf.Sin(now * 2.4f);
                Rect squirrel = new Rect(hub.x + 50f, wall.yMax - squirrelHeight - happyBob, squirrelWidth, squirrelHeight);
                ArtSquash(squirrel, squirrelArt, new Vector2(squirrel.center.x, squirrel.yMax), 1f - breathe, 1f + breathe, 0f, Color.white);
            }
        }
        DrawBits();
        // Only the aiming step accepts a shot. In every other step the screen is drawn without
        // taps.
        if (!shotActive) { return; }
        // While aiming, a tap on the wall or on the button shoots.
        Tap(wall, new TapAction { Use = true });
        Rect useButton = new Rect(body.center.x - Mathf.Min(220f, body.width * 0.3f), wall.yMax + 12f, Mathf.Min(440f, body.width * 0.6f), answerStrip - 4f);
        WoodSign(useButton, _text.Get("archery.button"), 34);
        Tap(useButton, new TapAction { Use = true });
    }
    private void DrawAreaPlain(Rect body, DralaRia.MiniGames.Area.AreaGame game, ActivityController activity)
    {
        // The plain area board: the question on a sign, a timer bar, a hint line, and the grid at whatever size
        // the task needs; touch play gets erase and paint buttons under it.
        DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
        DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
        if (game.Current == DralaRia.MiniGames.Area.AreaGame.Step.Waiting || game.Current == DralaRia.MiniGames.Area.AreaGame.Step.Done || game.Task == null) { return; }
        _catchAsk ??= new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
        bool answering = game.Current == DralaRia.MiniGames.Area.AreaGame.Step.Painting;
        DralaRia.MiniGames.Area.AreaTask task = game.Task;
        float y = body.y + 70f;
        // The prompt depends on which values are nonzero: area and perimeter, area only, or
        // otherwise perimeter only.
        string ask = task.Area != 0 ? (task.Perimeter != 0 ? _text.Format("area.ask.both", new object[] { task.Area.ToString(), task.Perimeter.ToString() }) : _text.Format("area.ask.squares", new object[] { task.Area.ToString() })) : _text.Format("area.ask.round", new object[] { task.Perimeter.ToString() });
        Rect questionSign = new Rect(body.x + 30f, y, body.width - 60f, _upright ? 120f : 84f);   // a portrait run's sign is taller
        Panel(new Rect(questionSign.x - 5f, questionSign.y - 5f, questionSign.width + 10f, questionSign.height + 10f), Sun, true);
        Panel(questionSign, Ink);
        Rect questionWords = new Rect(questionSign.x + 16f, questionSign.y + 4f, questionSign.width - 32f, questionSign.height - 8f);
        UiText.Label(questionWords, ask, FitStyle(_catchAsk, ask, questionWords));
        y = questionSign.yMax + 8f;
        if (game.TimeLimit > 0)                                        // the clock: a thin bar above the work, draining
        {
            float fraction = (float)(game.TimeLeft / game.TimeLimit);
            Panel(new Rect(body.x + 80f, y, body.width - BottomLeftBlock, 12f), new Color(1f, 1f, 1f, MergeSlideTime));
            if (fraction > 0f) { Panel(new Rect(body.x + 80f, y, Mathf.Max(12f, (body.width - BottomLeftBlock) * fraction), 12f), fraction < 0.3f ? Wrong : Sun); }
            y += 20f;
        }
        bool stained = answering && game.HasCorner && !game.CanPaint;                  // a corner is set but the rectangle can't be painted
        string hint = stained ? _text.Get("area.stain") : TouchControls.Live ? _text.Get(game.HasCorner ? "area.go.touch.paint" : "area.go.touch") : WithUseKey(_text.Get(game.HasCorner ? "area.go.paint" : "area.go"));
        Rect hintLine = new Rect(body.x + 30f, y, body.width - 60f, _upright ? 56f : 32f);   // a portrait run lets the hint take two lines
        if (answering) { UiText.Label(hintLine, hint, FitStyle(new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 24, wordWrap = true }, hint, hintLine)); }
        y = hintLine.yMax + 6f;
        float padsBand = TouchControls.Live ? (_upright ? 96f : 72f) : 0f;             // room for the touch buttons under the grid
        Rect board = new Rect(body.x + 20f, y, body.width - 40f, Mathf.Max(BottomLeftBlock, body.yMax - y - padsBand - 14f));
        // The grid fills whichever limit is tighter, width or height. For example, a 600×300 board
        // with a 10×5 task gives cells of 60.
        float cell = Mathf.Min(board.width / task.Columns, board.height / task.Rows);                       // square cells, whatever the task's rectangle is
        Rect grid = new Rect(board.center.x - cell * task.Columns / 2f, board.y, cell * task.Columns, cell * task.Rows);   // centred sideways; sits at the top
        Panel(new Rect(grid.x - 6f, grid.y - 6f, grid.width + 12f, grid.height + 12f), answering ? Ink : game.Current == DralaRia.MiniGames.Area.AreaGame.Step.Right ? Done : Wrong, true);   // a slate for the work, green or red for the verdict
        bool pencilled = game.HasCorner;
        Color pencil = !answering ? (game.Current == DralaRia.MiniGames.Area.AreaGame.Step.Right ? Done : Wrong) : stained ? new Color(0.98f, 0.7f, 0.7f) : AreaBrush;
        for (int index = 0; index < task.Columns * task.Rows; index++)
        {
            int column = index % task.Columns, row = index / task.Columns;
            Rect square = new Rect(grid.x + column * cell + 2f, grid.y + row * cell + 2f, cell - 4f, cell - 4f);
            // A cell is painted when it lies in the half-open span from LeftSide up to but not
            // including LeftSide+PaintWidth, and the same for rows.
            bool penned = pencilled && column >= game.LeftSide && column < game.LeftSide + game.PaintWidth && row >= game.TopSide && row < game.TopSide + game.PaintHeight;
            Panel(square, penned ? pencil : AreaPaper);
            if (task.Stained(column, row))    // a stain: three overlapping discs
            {
                float radius = cell * 0.34f;
                Dot(new Rect(square.center.x - radius, square.center.y - radius, 2f * radius, 2f * radius), AreaStain);
                Dot(new Rect(square.center.x - radius * 1.1f, square.center.y - radius * BubbleRise, radius, radius), AreaStain);
                Dot(new Rect(square.center.x + radius * BubbleRise, square.center.y + radius * 0.1f, radius * 1.1f, radius * 1.1f), AreaStain);
            }
            // Taps on a cell pass its index plus one, so a value of 0 never stands for a cell. The
            // buttons use 90 and 91, which stay clear of the cells only while the grid has fewer
            // than 90 of them.
            if (answering) { Tap(square, new TapAction { Option = index + 1 }); }
        }
        if (answering && game.HasCorner)                                            // the chosen corner: a white dot
        {
            float radius = cell * MoleDizzy;
            Vector2 burrow = new Vector2(grid.x + (game.CornerX + 0.5f) * cell, grid.y + (game.CornerY + 0.5f) * cell);
            Dot(new Rect(burrow.x - radius, burrow.y - radius, 2f * radius, 2f * radius), Color.white);
        }
        if (game.Current == DralaRia.MiniGames.Area.AreaGame.Step.Wrong)       // a wrong answer: the task's lot, outlined in green
        {
            // On a wrong answer, the task's own rectangle is outlined over the grid so the child
            // can see the expected shape.
            Rect lot = new Rect(grid.x + task.X * cell, grid.y + task.Y * cell, task.Width * cell, task.Height * cell);
            float edge = Mathf.Max(6f, cell * MergeSlideTime);
            Bar(new Rect(lot.x, lot.y, lot.width, edge), Done);
            Bar(new Rect(lot.x, lot.yMax - edge, lot.width, edge), Done);
            Bar(new Rect(lot.x, lot.y, edge, lot.height), Done);
            Bar(new Rect(lot.xMax - edge, lot.y, edge, lot.height), Done);
        }
        if (!answering) { return; }
        if (!TouchControls.Live)                                                    // keyboard play shows the cursor; touch play has none
        {
            Rect cursor = new Rect(grid.x + game.CursorX * cell, grid.y + game.CursorY * cell, cell, cell);
            float edge = Mathf.Max(4f, cell * 0.08f);
            Bar(new Rect(cursor.x, cursor.y, cursor.width, edge), Color.white);
            Bar(new Rect(cursor.x, cursor.yMax - edge, cursor.width, edge), Color.white);
            Bar(new Rect(cursor.x, cursor.y, edge, cursor.height), Color.white);
            Bar(new Rect(cursor.xMax - edge, cursor.y, edge, cursor.height), Color.white);
            return;
        }
        // The touch buttons: erase on the left, paint on the right.
        Rect paddles = new Rect(body.x + 30f, grid.yMax + 14f, body.width - 60f, padsBand - 8f);
        for (int pad = 0; pad < 2; pad++)             // 0: erase · 1: paint
        {
            bool paintPad = pad == 1;
            Rect slot = new Rect(paddles.x + pad * (paddles.width / 2f) + 4f, paddles.y, paddles.width / 2f - 8f, paddles.height);
            // Erase is live once a corner exists. Paint is live only when CanPaint holds. Dead
            // buttons get neither colour nor a tap.
            bool active = paintPad ? game.CanPaint : game.HasCorner;
            Panel(slot, !active ? new Color(1f, 1f, 1f, 0.18f) : paintPad ? Done : Wrong);
            string label = _text.Get(paintPad ? "area.paint" : "code.erase");
            Rect labelBox = new Rect(slot.x + 8f, slot.y + 4f, slot.width - 16f, slot.height - 8f);
            GUIStyle labelStyle = new GUIStyle(FitStyle(new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = PaddlesTapColumns, fontStyle = FontStyle.Bold }, label, labelBox));
            labelStyle.normal.textColor = CellInk;
            UiText.Label(labelBox, label, labelStyle);
            if (active) { Tap(slot, new TapAction { Option = paintPad ? 91 : 90 }); }
        }
    }
}
