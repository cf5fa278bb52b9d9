/*
 * Draws the defend game with flat panels and bars: status and progress, then the prompt box, a
 * status line, an optional timer bar, and a three-lane arena with the kid's gun on a floor strip.
 * A beam shows the current shot, the falling things are drawn as labels, and on Wrong the mistaken
 * answer floats in the middle. Positions come from the arena rect and the game's lane numbers and
 * 0–1 heights; while guarding, tapping a lane raises its option.
 */
using System;
using DralaRia.Content;
using DralaRia.Dialogue;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Defend;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud
    {
        /// <summary>Plain drawing of the defend game: the prompt, a
        /// status line, an optional timer and three lanes in which the
        /// player shoots the falling answers.</summary>
        private void DrawDefendPlain(Rect body, DefendGame game, ActivityController activity)
        {
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            // A missing Round is treated like Waiting, because the prompt and lane sizes below
            // depend on it.
            if (game.Current == DefendGame.Step.Waiting || game.Current == DefendGame.Step.Done || game.Round == null)
            {
                return;
            }
            if (_catchAsk == null)
            {
                _catchAsk = new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            }
            bool run = game.Current == DefendGame.Step.Guarding;
            float y = body.y + 70f;
            // A catch.* prompt uses its defend.* variant when one exists.
            string askKey = game.Round.PromptKey ?? string.Empty;
            // Substring(6) drops the "catch." prefix, so "catch.x" tries "defend.x" and falls back
            // to the original key when the text table has no such entry.
            string own = askKey.StartsWith("catch.", StringComparison.Ordinal) ? "defend." + askKey.Substring(6) : askKey;
            string ask = Resolve(_text.Has(own) ? own : askKey, game.Round.PromptArgs);
            var box = new Rect(body.x + 30f, y, body.width - 60f, _upright ? 150f : 96f);
            Panel(new Rect(box.x - 5f, box.y - 5f, box.width + 10f, box.height + 10f), Sun, true);
            Panel(box, Ink, false);
            var label = new Rect(box.x + 16f, box.y + 4f, box.width - 32f, box.height - 8f);
            UiText.Label(label, ask, FitStyle(_catchAsk, ask, label));
            y = box.yMax + 8f;
            // While guarding and still, a go prompt shows, in its touch variant when touch
            // controls are live; otherwise the answer line, or a shots count out of 4.
            string go = run && !game.Moving
                ? _text.Get(TouchControls.Live ? "defend.go.touch" : "defend.go")
                : game.Answer ? _text.Get("defend.answer.line") : _text.Format("defend.count", game.Shot.ToString(), 4.ToString());
            var status = new Rect(body.x + 30f, y, body.width - 60f, 34f);
            UiText.Label(status, go, FitStyle(new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 24 }, go, status));
            y = status.yMax + 6f;
            if (game.TimeLimit > 0d)
            {
                // A zero time limit skips the bar, so the fraction never divides by zero; the
                // filled part is at least 12 px wide and turns to Wrong below 30%.
                float left = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new Rect(body.x + 80f, y, body.width - 160f, 12f), new Color(1f, 1f, 1f, 0.12f), false);
                if (left > 0f)
                {
                    Panel(new Rect(body.x + 80f, y, Mathf.Max(12f, (body.width - 160f) * left), 12f), left < 0.3f ? Wrong : Sun, false);
                }
                y += 20f;
            }
            // The arena is at least 220 px tall even if that runs past the body's bottom.
            var arena = new Rect(body.x + 20f, y, body.width - 40f, Mathf.Max(220f, body.yMax - y - 6f));
            Panel(arena, run ? Ink : game.Current == DefendGame.Step.Right ? Done : Wrong, true);
            Bar(new Rect(arena.x + 4f, arena.y + 4f, arena.width - 8f, arena.height - 8f), new Color(0.1f, 0.14f, 0.26f));
            float lane = (arena.width - 8f) / 3f;
            // The kid's floor starts at 84% of the arena height; the gun and beam are placed above
            // it.
            float kid = arena.y + arena.height * 0.84f;
            for (int l = 0; l < 3; l++)
            {
                var stripe = new Rect(arena.x + 4f + l * lane, arena.y + 4f, lane, arena.height - 8f);
                if (l % 2 == 1)
                {
                    Bar(stripe, new Color(1f, 1f, 1f, 0.04f));
                }
                if (run)
                {
                    // Lanes map to options 1–3, and taps are registered only while guarding.
                    Tap(stripe, new TapAction { Option = l + 1 });
                }
            }
            // floor strip where the kid stands, with a gun in their hand
            Bar(new Rect(arena.x + 4f, kid, arena.width - 8f, arena.yMax - 4f - kid), new Color(0.25f, 0.3f, 0.45f));
            // The floor edge turns red when the step is wrong because of a mistake that was not
            // shot.
            Bar(new Rect(arena.x + 4f, kid, arena.width - 8f, 5f), game.Current == DefendGame.Step.Wrong && game.Mistake != null && !game.MistakeShot ? Wrong : Done);
            // Lane centres: with an arena 908 wide each lane is 300, so lane 1's centre is arena.x
            // + 4 + 450.
            float guy = arena.x + 4f + (game.Lane + 0.5f) * lane;
            float gun = Mathf.Min(lane * 0.5f, 120f);
            float barrel = Mathf.Clamp(arena.height * 0.05f, 16f, 30f);
            var piece = new Rect(guy - gun / 2f, kid - barrel - 4f, gun, barrel);
            Panel(piece, Sun, false);
            Bar(new Rect(guy - 5f, piece.y - barrel * 0.6f, 10f, barrel * 0.6f), Sun);
            if (game.Beam > 0d)
            {
                float beam = arena.x + 4f + (game.BeamLane + 0.5f) * lane;
                float top = arena.y + 4f + (arena.height - 8f) * (float)game.BeamTop * 0.84f / 0.84f;
                // The beam top is kept at least 10 px above the gun.
                top = Mathf.Min(top, piece.y - 10f);
                Bar(new Rect(beam - 3f, top, 6f, piece.y - barrel * 0.6f - top), new Color(1f, 1f, 1f, 0.85f));
            }
            // Labels are wider in the answer phase; the upright layout lets them be wider than a
            // lane, up to 44% of the arena.
            float small = game.Answer ? Mathf.Min(lane - 8f, 300f) : _upright ? Mathf.Max(lane - 14f, Mathf.Min(arena.width * 0.44f, 300f)) : Mathf.Min(lane - 14f, 300f);
            float height = game.Answer && game.Round.Wide ? Mathf.Clamp(arena.height * 0.2f, 70f, 130f) : Mathf.Clamp(arena.height * 0.11f, 44f, 80f);
            foreach (var thing in game.Things)
            {
                float pick = arena.x + 4f + (thing.Lane + 0.5f) * lane;
                float top = arena.y + 4f + (arena.height - 8f) * (float)thing.Y;
                // Labels are clamped horizontally to stay inside the arena edges.
                float x = Mathf.Clamp(pick - small / 2f, arena.x + 8f, arena.xMax - 8f - small);
                // thing.Y marks the bottom of the label; its top never rises above the arena top
                // plus 6 px.
                DrawFloat(new Rect(x, Mathf.Max(arena.y + 6f, top - height), small, height), new Color(1f, 1f, 1f, 0.6f), thing.Label);
            }
            if (game.Current == DefendGame.Step.Wrong && game.Mistake != null)
            {
                DrawFloat(new Rect(arena.center.x - small / 2f, arena.center.y - height / 2f, small, height), game.Answer && !game.MistakeShot ? Done : Wrong, game.Mistake);
            }
        }
    }
}
