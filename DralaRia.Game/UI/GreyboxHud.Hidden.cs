/*
 * Draws three mini-game screens inside the HUD's immediate-mode GUI pass: wind streaks for the
 * glide sky, the reflection card game, and the hidden-word guessing game. The hidden-word screen
 * has two renderers. DrawHidden uses sprite art from HiddenArt and hands off to DrawHiddenPlain, a
 * flat-panel layout, when its tile or key sprites are missing or MiniBackdrop returns false. Both
 * renderers draw a six-row guess board and a keyboard of ten keys per row, and while the player is
 * solving they register each key with Tap as Option = key index + 1. DrawHidden keeps timestamps
 * and counters in the _hidden* fields from one call to the next, and uses them to time row
 * reveals, letter pops and sounds, so it needs to be called every frame while the game is visible.
 */
using System;
using DralaRia.Content;
using DralaRia.Game.Controls;
using DralaRia.Learning;
using DralaRia.MiniGames;
using DralaRia.MiniGames.Games;
using DralaRia.MiniGames.Hidden;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        // Pipe Glide's sky: drifting breeze streaks; harder wind pushes them
        // faster, and the wind's sign sets which way they drift.
        private void DrawGlideWind(Rect sky, float grassY, float wind, float now)
        {
            var tex = MiniArt.Get(GlideArt, "wind_streaks");
            // Only Repaint events draw anything; layout and input passes return straight away.
            if (tex == null || Event.current.type != EventType.Repaint)
            {
                return;
            }
            // MoleDizzy = the streaks' screen width fraction.
            float w = Mathf.Clamp(sky.width * MoleDizzy, 110, 240);
            // The height follows the texture's aspect ratio, so the streak sprite is never
            // stretched.
            float h = w * tex.height / tex.width;
            // The wrap span is the sky width plus one streak width, so a streak leaves one edge
            // completely before it comes back at the other.
            float span = sky.width + w;
            // Mathf.Sign returns 1 for zero, so still air counts as rightward. Because the speed
            // below is scaled by Abs(wind), the streaks then stand still at their staggered
            // phases.
            float flow = Mathf.Sign(wind);
            var saved = GUI.matrix;
            for (int i = 0; i < 3; i++)
            {
                // Streak i moves at (220 + 60·i)·|wind| pixels per second, and its phase is offset
                // by i/3 of the span. With wind 0.5, streak 1 moves at 140 px/s and starts a third
                // of the way along.
                float off = Mathf.Repeat((now * (220 + 60 * i) * Mathf.Abs(wind))
                    + i * span / 3, span);
                // A rightward streak starts fully off the left edge at sky.x − w and moves right.
                // A leftward one starts at sky.xMax and moves left until off reaches span, where
                // it sits at sky.x − w.
                float x = flow > 0 ? sky.x - w + off : sky.xMax - off;
                // The rows run from 20 px below the sky top down to 20 px above the grass for i =
                // 2. When the sky is too short to fit them, Max(0, …) stacks all three at the top
                // row.
                float y = sky.y + 20 + i * Mathf.Max(0, grassY - sky.y - h - 40) / 2;
                var r = new Rect(x, y, w, h);
                // Left-flowing streaks are drawn mirrored.
                if (flow < 0)
                {
                    // The mirror flips about the rect's own centre: shift it to the origin, negate
                    // x, shift it back. All of this is composed onto the saved matrix, so any
                    // outer transform is kept.
                    var c = new Vector3(r.center.x, r.center.y, 0);
                    GUI.matrix = saved * Matrix4x4.Translate(c) * Matrix4x4.Scale(new Vector3(-1, 1, 1))
                        * Matrix4x4.Translate(-c);
                }
                ArtSprite(r, tex, new Color(1, 1, 1, 0.7f));
                // The matrix is restored on every pass, so one streak's mirroring never leaks into
                // the next streak or into later GUI drawing.
                GUI.matrix = saved;
            }
        }

        /// <summary>
        /// Draws a "card n of m" header, a row of progress dots, and then a layout picked by
        /// card.Kind. A "breathe" card shows the prompt above the breathing circle, and an "info"
        /// card shows a fact panel with the next button. Any other kind shows the prompt with its
        /// choices, or, in the Reply step, the picked option together with game.Reply.
        /// </summary>
        private void DrawReflection(Rect body, ReflectionGame game, ActivityController activity)
        {
            // game.Index is zero-based, so it is shown plus one.
            UiText.Label(new Rect(body.x, body.y, body.width, OptionChipSize),
                _text.Format("minigame.reflection.card", (game.Index + 1).ToString(), game.Count.ToString()), _small);
            // The dots are right-aligned: Count dots spaced CardPad apart, ending at body.xMax.
            float left = body.xMax - game.Count * CardPad;
            for (int i = 0; i < game.Count; i++)
            {
                // Cards already passed, or every card once the game is Done, are lilac; the
                // current card is Sun; later cards are a faint white.
                Dot(new Rect(left + i * CardPad, body.y + 10, 16, 16),
                    i < game.Index || game.Current == ReflectionGame.Step.Done ? HawkinsLilac
                    : i == game.Index ? Sun : new Color(1, 1, 1, 0.18f));
            }
            var card = game.Card;
            // A new style is built from _body on every call, so changing it here leaves _body
            // untouched.
            var promptStyle = new GUIStyle(_body)
            {
                alignment = TextAnchor.UpperCenter,
                wordWrap = true,
                fontSize = 34,
            };
            var prompt = new Rect(body.x + 30, body.y + 60,
                body.width - 60, 170);
            if (card.Kind == "breathe")
            {
                UiText.Label(prompt, card.Prompt, promptStyle);
                DrawBreathing(new Rect(body.x, prompt.yMax, body.width, body.yMax - prompt.yMax - 40), game);
            }
            else if (card.Kind == "info")
            {
                var fact = new Rect(body.x + 40, body.y + 90,
                    body.width - 80, body.height - 220);
                Panel(fact, new Color(HawkinsLilac.r, HawkinsLilac.g, HawkinsLilac.b, 0.18f), false);
                UiText.Label(new Rect(fact.x + OptionChipSize, fact.y + 30, fact.width - 72,
                    fact.height - 60), card.Prompt,
                    new GUIStyle(promptStyle) { alignment = TextAnchor.MiddleCenter, fontSize = 36 });
                DrawGoOn(body);
            }
            else
            {
                UiText.Label(prompt, card.Prompt, promptStyle);
                if (game.Current == ReflectionGame.Step.Reply)
                {
                    // game.Chosen indexes card.Options to find the answer the player picked.
                    string picked = card.Options[game.Chosen].Text;
                    var pcs = new Rect(body.center.x - ScoreWidth, prompt.yMax + 10, 600,
                        64);
                    Pill(pcs, null, picked, _choiceSelected, HawkinsSea, true);
                    var reactionBox = new Rect(body.x + 60, pcs.yMax + 30, body.width - 120, 200);
                    Panel(reactionBox, new Color(HawkinsLilac.r, HawkinsLilac.g, HawkinsLilac.b, 0.18f), false);
                    UiText.Label(new Rect(reactionBox.x + 30, reactionBox.y + 20,
                        reactionBox.width - 60, reactionBox.height - 40), game.Reply,
                        new GUIStyle(promptStyle) { alignment = TextAnchor.MiddleCenter, fontSize = 32 });
                    DrawGoOn(body);
                    // The early return keeps the choice list from being drawn underneath the
                    // reply.
                    return;
                }
                // The option texts are copied into a plain array on every frame, because
                // DrawChoices takes strings.
                var choices = new string[card.Options.Count];
                for (int i = 0; i < choices.Length; i++)
                {
                    choices[i] = card.Options[i].Text;
                }
                // The interactive flag passed to DrawChoices is true only in the Card step, so the
                // choices are passive in any other step.
                DrawChoices(prompt.yMax + 10, body, choices, game.Selected,
                    -1, -1, game.Current == ReflectionGame.Step.Card, false, false);
            }
        }

        /// <summary>
        /// Draws a faint full-size disc as the target, and inside it a disc whose size and colour
        /// follow game.Fullness. Beneath the phase label it shows a breath counter.
        /// </summary>
        private void DrawBreathing(Rect area, ReflectionGame game)
        {
            var c = area.center;
            // d is 86% of the area's shorter side. The inner disc grows from 30% of d to all of d
            // along a smoothstep curve. For a 500×400 area, d = 344; at Fullness 0.5 the size is
            // 103.2 + 0.5·240.8 = 223.6.
            float d = Mathf.Min(area.width, area.height) * 0.86f;
            float size = Mathf.Lerp(d * 0.3f, d, Mathf.SmoothStep(0, 1, (float)game.Fullness));
            Dot(new Rect(c.x - d / 2, c.y - d / 2, d, d), new Color(1, 1, 1, 0.06f));
            Dot(new Rect(c.x - size / 2, c.y - size / 2, size, size), Color.Lerp(HawkinsSea, HawkinsLilac, (float)game.Fullness));
            // The In phase and the Hold phase have their own labels; any other phase shows
            // "breathe out".
            string label = game.Phase == ReflectionGame.BreathPhase.In ? "minigame.reflection.breathe_in"
                : game.Phase == ReflectionGame.BreathPhase.Hold ? "minigame.reflection.hold" : "minigame.reflection.breathe_out";
            UiText.Label(new Rect(c.x - 200, c.y - 40, 400, 50), _text.Get(label),
                new GUIStyle(_resultTitle) { fontSize = 36 });
            // The counter reads game.Breath out of the current card's Cycles.
            UiText.Label(new Rect(c.x - 200, c.y + 14, 400, OptionChipSize), _text.Format("minigame.reflection.breath", game.Breath.ToString(), game.Card.Cycles.ToString()),
                new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, normal = { textColor = Color.white } });
        }

        /// <summary>The bouncing "next" button - shared by facts and reflection replies.</summary>
        private void DrawGoOn(Rect body)
        {
            // The bounce uses unscaled time, so it keeps moving while Time.timeScale is 0.
            // |sin(2t)| repeats every π/2 seconds, and the lift peaks at 5 px.
            var lift = Mathf.Abs(Mathf.Sin(Time.unscaledTime * 2)) * 5;
            string label = _text.Get("minigame.reflection.next");
            // The pill is sized to hold both the use-key hint and the label at a height of 68.
            float goW = PillSize(KeyText("input.use"), label, _choiceSelected, 68);
            Pill(new Rect(body.center.x - goW / 2, body.yMax - 80 - lift, goW, 68),
                KeyText("input.use"), label, _choiceSelected, Sun, true);
        }

        /// <summary>
        /// Mark codes are 2 for green, 1 for yellow and 0 for grey. Any other value, such as the −1
        /// used for untyped slots, gives HiddenBlank. HiddenTile follows the same mapping for
        /// sprite names.
        /// </summary>
        private static Color HiddenInk(int mark)
        {
            return mark == 2 ? HiddenGreen
                : mark == 1 ? HiddenYellow
                : mark == 0 ? HiddenGrey : HiddenBlank;
        }

        /// <summary>
        /// The flat fallback for the hidden-word screen, built only from panels, bars, dots and
        /// labels.
        /// </summary>
        private void DrawHiddenPlain(Rect body, HiddenWordGame game, ActivityController activity)
        {
            DrawStatus(new Rect(body.x, body.y, body.width, 56), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            // Nothing past the status and progress is drawn while Waiting, once Done, or when the
            // word is empty. The empty-word case also keeps the division by game.Length below from
            // running.
            if (game.Current == HiddenWordGame.Step.Waiting || game.Current == HiddenWordGame.Step.Done
                || game.Length == 0)
            {
                return;
            }
            // The two styles are built lazily and cached in fields. _hiddenLetter is shared with
            // DrawHidden, which builds it the same way.
            if (_catchAsk == null)
            {
                _catchAsk = new GUIStyle(_resultTitle)
                {
                    fontSize = 38,
                    wordWrap = true,
                    alignment = TextAnchor.MiddleCenter,
                };
            }
            if (_hiddenLetter == null)
            {
                _hiddenLetter = new GUIStyle(_resultTitle)
                {
                    fontSize = 44,
                    alignment = TextAnchor.MiddleCenter,
                };
            }
            bool typing = game.Current == HiddenWordGame.Step.Solving;
            float y = body.y + 70;
            string ask = _text.Format("hidden.ask", game.Length.ToString());
            var askBox = new Rect(body.x + 30, y, body.width - 60,
                _upright ? 96 : 66);
            // A Sun panel 5 px larger on each side sits behind the Ink fill, and shows as a
            // border.
            Panel(new Rect(askBox.x - 5, askBox.y - 5,
                    askBox.width + 10, askBox.height + 10), Sun, true);
            Panel(askBox, Ink, false);
            var askIn = new Rect(askBox.x + 16, askBox.y + 4, askBox.width - 32,
                askBox.height - 8);
            UiText.Label(askIn, ask, FitStyle(_catchAsk, ask, askIn));
            y = askBox.yMax + 6;
            string legend = _text.Get("hidden.legend");
            var key = new Rect(body.x + 16, y, body.width - 32, _upright ? 84 : 30);
            UiText.Label(key, legend, FitStyle(new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter,
                    fontSize = _upright ? PaddlesTapColumns : 22, wordWrap = _upright }, legend, key));
            y = key.yMax + 4;
            // The timer bar appears only when TimeLimit is positive, which also guards the
            // division. Below 30% the bar turns Wrong, and Max(12, …) keeps a stub visible until
            // the time runs out.
            if (game.TimeLimit > 0)
            {
                float frac = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new Rect(body.x + 80, y, body.width - BottomLeftBlock, 12), new Color(1, 1, 1, MergeSlideTime), false);
                if (frac > 0)
                {
                    Panel(new Rect(body.x + 80, y, Mathf.Max(12,
                        (body.width - BottomLeftBlock) * frac), 12), frac < 0.3f ? Wrong : Sun, false);
                }
                y += 18;
            }
            float slot = body.yMax - y - 8;
            int keys = game.Alphabet.Length;
            // Letter rows are rounded up at ten keys per row, plus one row for the action keys.
            // With 26 letters that gives 3 + 1 = 4.
            int keyRows = (keys + 10 - 1) / 10 + 1;
            float gridH = slot * 0.56f;
            // Tile size takes the smallest of three limits: 86 px, six rows fitting into 56% of
            // the free height, and the word fitting the width. Width 840 and a 5-letter word allow
            // 160; a gridH of 300 allows 50; so the tile is 50.
            float tile = Mathf.Min(86, Mathf.Min(gridH / 6, (body.width - 40) / game.Length));
            float boardW = tile * game.Length;
            var board = new Rect(body.center.x - boardW / 2, y, boardW, tile * 6);
            // The frame is Ink while solving, Done on a Right result, and Wrong for any other
            // step.
            Panel(new Rect(board.x - 6, board.y - 6, board.width + 12, board.height + 12),
                typing ? Ink : game.Current == HiddenWordGame.Step.Right ? Done : Wrong, true);
            for (int row = 0; row < 6; row++)
            {
                // Submitted rows come from game.Rows. While solving, the row straight after them
                // is the live draft row; every other row is empty.
                var attempt = row < game.Rows.Count ? game.Rows[row] : null;
                bool current = typing && row == game.Rows.Count;
                for (int i = 0; i < game.Length; i++)
                {
                    var r = new Rect(board.x + i * tile + 3, board.y + row * tile + 3,
                        tile - 6, tile - 6);
                    string letter = attempt != null ? attempt.Letters[i].ToString()
                        : current && i < game.Draft.Length ? game.Draft[i].ToString() : "";
                    // Submitted tiles use their stored marks. In the draft row, positions below
                    // game.Given are shown as green (2); all other tiles are blank (−1).
                    int mark = attempt != null ? attempt.Marks[i] : current && i < game.Given ? 2 : -1;
                    Panel(r, HiddenInk(mark), false);
                    // The underline marks the next slot to type. Once the draft is full,
                    // Draft.Length equals Length, which no index reaches, so no underline is
                    // drawn.
                    if (current && i == game.Draft.Length)
                    {
                        Bar(new Rect(r.x + 6, r.yMax - 10, r.width - 12, 5), Sun);
                    }
                    if (letter.Length > 0)
                    {
                        // The font is fitted to "W" rather than to the actual letter, so every
                        // tile shows letters at the same size.
                        var ls = new GUIStyle(FitStyle(_hiddenLetter, "W", new Rect(r.x + 5, r.y + 3, r.width - 10, r.height - 6)))
                        {
                            // Blank and yellow tiles get dark ink; green and grey tiles get white.
                            normal = { textColor = mark < 0 || mark == 1 ? CellInk : Color.white },
                        };
                        UiText.Label(r, letter, ls);
                        // The white corner dot appears only on submitted green tiles, not on given
                        // letters in the draft row. Yellow tiles get a dark-ringed yellow dot
                        // instead.
                        if (mark == 2 && attempt != null)
                        {
                            Dot(new Rect(r.xMax - 14, r.y + 5, 9, 9), Color.white);
                        }
                        else if (mark == 1)
                        {
                            Dot(new Rect(r.xMax - 15, r.y + 4, 11, 11), CellInk);
                            Dot(new Rect(r.xMax - 12, r.y + 7, 5, 5), HiddenYellow);
                        }
                    }
                }
            }
            float keyY = board.yMax + 14;
            float keyH = Mathf.Min(74, (body.yMax - keyY - 6) / keyRows);
            float cell = Mathf.Min(86, (body.width - CardPad) / 10);
            var keyStyle = new GUIStyle(_hiddenLetter);
            // The loop runs from 0 to TryKey inclusive. Indices below the alphabet length are
            // letter keys; higher ones are action keys, labelled erase when they equal EraseKey
            // and try otherwise.
            for (int keyIndex = 0; keyIndex <= game.TryKey; keyIndex++)
            {
                Rect keyRect;
                string lab;
                Color ink;
                if (keyIndex < keys)
                {
                    // Keys are laid out ten per row, and a short last row is centred using rowLen.
                    // With 26 letters, index 23 lands in row 2, position 3, on a row of 6.
                    int row = keyIndex / 10;
                    int inRow = keyIndex % 10;
                    int rowLen = Mathf.Min(10, keys - row * 10);
                    keyRect = new Rect(body.center.x - rowLen * cell / 2 + inRow * cell + 2, keyY + row * keyH + 2,
                        cell - 4, keyH - 4);
                    lab = game.Alphabet[keyIndex].ToString();
                    ink = HiddenInk(game.KeyMark(game.Alphabet[keyIndex]));
                }
                else
                {
                    // The action keys share the last row: erase sits left of centre and try sits
                    // right of it, each at most half the width.
                    float w = Mathf.Min(body.width / 2 - 20, ScoreWidth);
                    bool erase = keyIndex == game.EraseKey;
                    keyRect = new Rect(erase ? body.center.x - w - 6 : body.center.x + 6,
                        keyY + (keyRows - 1) * keyH + 4, w, keyH - 6);
                    lab = erase ? _text.Get("code.erase") : _text.Get("code.try");
                    // Try turns green only when the draft fills the word.
                    ink = erase ? new Color(0.85f, CardPopSeconds, 0.5f)
                        : game.Draft.Length == game.Length ? HiddenGreen : new Color(0.6f, 0.72f, 0.62f);
                }
                Panel(keyRect, ink, false);
                var inside = new Rect(keyRect.x + 4, keyRect.y + 2, keyRect.width - 8, keyRect.height - 4);
                // Every letter key is sized on the widest glyph, so all letters show the same face.
                var ks = new GUIStyle(FitStyle(keyStyle, keyIndex < keys ? "W" : lab, inside))
                {
                    normal = { textColor = keyIndex < keys && (game.KeyMark(game.Alphabet[keyIndex]) < 0 || game.KeyMark(game.Alphabet[keyIndex]) == 1)
                        ? CellInk : Color.white },
                };
                UiText.Label(inside, lab, ks);
                if (typing)
                {
                    // Tap options are numbered from 1, so key index 0 becomes option 1.
                    Tap(keyRect, new TapAction { Option = keyIndex + 1 });
                    // The cursor outline is made of four Sun bars, and it is drawn only when touch
                    // controls are not live.
                    if (!TouchControls.Live && keyIndex == game.Cursor)
                    {
                        Bar(new Rect(keyRect.x - 2, keyRect.y - 2, keyRect.width + 4, 4), Sun);
                        Bar(new Rect(keyRect.x - 2, keyRect.yMax - 2, keyRect.width + 4, 4), Sun);
                        Bar(new Rect(keyRect.x - 2, keyRect.y - 2, 4, keyRect.height + 4), Sun);
                        Bar(new Rect(keyRect.xMax - 2, keyRect.y - 2, 4, keyRect.height + 4), Sun);
                    }
                }
            }
        }

        private static string HiddenTile(int mark)
        {
            return mark == 2 ? "tile_in_place"
                : mark == 1 ? "tile_elsewhere"
                : mark == 0 ? "tile_absent" : "tile_typed";
        }

        /// <summary>
        /// The art version of the hidden-word screen. Because of short-circuiting, MiniBackdrop is
        /// called only when both the tile_typed and key sprites exist.
        /// </summary>
        private void DrawHidden(Rect body, HiddenWordGame game, ActivityController activity)
        {
            if (MiniArt.Get(HiddenArt, "tile_typed") == null || MiniArt.Get(HiddenArt, "key") == null
                || !MiniBackdrop(body, HiddenArt, "background"))
            {
                DrawHiddenPlain(body, game, activity);
                return;
            }
            DrawStatus(new Rect(body.x, body.y, body.width, 56), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            if (game.Current == HiddenWordGame.Step.Waiting || game.Current == HiddenWordGame.Step.Done
                || game.Length == 0)
            {
                return;
            }
            if (_hiddenLetter == null)
            {
                _hiddenLetter = new GUIStyle(_resultTitle)
                {
                    fontSize = 44,
                    alignment = TextAnchor.MiddleCenter,
                };
            }
            float now = Time.unscaledTime;
            // A step change records its start time. Moving to any step other than Solving plays a
            // whoosh.
            if (game.Current != _hiddenStep)
            {
                _hiddenStep = game.Current;
                _hiddenStepAt = now;
                if (game.Current != HiddenWordGame.Step.Solving)
                {
                    ArtSound.Play("fx.whoosh", 0.5f, TouchTextBoost, 0.06f);
                }
            }
            // Draft changes are checked only on Repaint, so each change makes one sound. A longer
            // draft plays a tock and starts the pop timer. A shorter draft with the same row count
            // is an erase and plays a swish. A shorter draft caused by a new row is silent.
            if (Event.current.type == EventType.Repaint && game.Draft.Length != _hiddenDraftSeen)
            {
                if (game.Draft.Length > _hiddenDraftSeen)
                {
                    _hiddenTypedAt = now;
                    ArtSound.Play("fx.tock", 0.5f, UnityEngine.Random.Range(1.1f, 1.3f), 0.06f);
                }
                else if (game.Rows.Count == _hiddenRowsHeard)
                {
                    ArtSound.Play("fx.swish", 0.4f, 1.3f, 0.06f);
                }
                _hiddenDraftSeen = game.Draft.Length;
                _hiddenRowsHeard = game.Rows.Count;
            }
            // A newly submitted row restarts the reveal clock and the per-tile sound counter.
            if (game.Rows.Count > _hiddenRowsSeen)
            {
                _hiddenRowAt = now;
                _hiddenTilesHeard = 0;
            }
            _hiddenRowsSeen = game.Rows.Count;
            // since is the time spent in the current step. It drives the frame pulse, the row
            // shake and the envelope's growth.
            float since = now - _hiddenStepAt;
            bool typing = game.Current == HiddenWordGame.Step.Solving;
            bool won = game.Current == HiddenWordGame.Step.Right;
            float y = body.y + 74;
            string ask = _text.Format("hidden.ask", game.Length.ToString());
            float signW = Mathf.Min(1000, body.width - 60);
            var sign = new Rect(body.center.x - signW / 2, y, signW, _upright ? 96 : 66);
            WoodSign(sign, ask, 34);
            y = sign.yMax + 8;
            string legend = _text.Get("hidden.legend");
            var key = new Rect(body.center.x - signW / 2 + 20, y, signW - 40, _upright ? 84 : 32);
            Panel(new Rect(key.x - 6, key.y - 2, key.width + 12, key.height + 4), new Color(1, 0.96f, 0.86f, 0.85f), false);
            var legendStyle = new GUIStyle(_small)
            {
                alignment = TextAnchor.MiddleCenter,
                fontSize = _upright ? PaddlesTapColumns : 22,
                wordWrap = _upright,
            };
            legendStyle.normal.textColor = SignInk;
            UiText.Label(key, legend, FitStyle(legendStyle, legend, key));
            y = key.yMax + 8;
            if (game.TimeLimit > 0)
            {
                float frac = (float)(game.TimeLeft / game.TimeLimit);
                var timer = new Rect(sign.x + 60, y, sign.width - 120, 12);
                Panel(new Rect(timer.x - 3, timer.y - 3, timer.width + 6, timer.height + 6),
                    new Color(0.25f, 0.15f, 0.08f, 0.6f), false);
                if (frac > 0)
                {
                    Panel(new Rect(timer.x, timer.y, Mathf.Max(12, timer.width * frac), timer.height),
                        frac < 0.3f ? Wrong : Sun, false);
                }
                y += 20;
            }
            float slot = body.yMax - y - 8;
            int keys = game.Alphabet.Length;
            int keyRows = (keys + 10 - 1) / 10 + 1;
            bool wide = !_upright;
            // On wide screens the board takes the left 42% and the keypad fills the rest. In
            // upright layout the board takes the top 56% and the keypad runs full width below it.
            var grid = wide ? new Rect(body.x + 20, y, (body.width - 40) * 0.42f, slot)
                : new Rect(body.x + 20, y, body.width - 40, slot * 0.56f);
            var pad = wide ? new Rect(grid.xMax + 20, y, body.xMax - 20 - grid.xMax - 20, slot)
                : new Rect(body.x + 12, y, body.width - CardPad, slot);
            float tile = Mathf.Min(_upright ? 120 : 110, Mathf.Min(grid.height / 6, grid.width / game.Length));
            float boardW = tile * game.Length;
            // On wide screens the board is centred vertically in the free slot.
            var board = new Rect(grid.center.x - boardW / 2, y + (wide ? (slot - tile * 6) / 2 : 0), boardW, tile * 6);
            // The frame is brown while typing and Done on a win. Otherwise it is Wrong, with its
            // alpha pulsing 0.7 ± 0.3 at sin(10·since).
            var frame = typing ? new Color(0.3f, 0.18f, 0.08f, CardPopSeconds)
                : won ? Done
                : new Color(Wrong.r, Wrong.g, Wrong.b, 0.7f + 0.3f * Mathf.Sin(since * 10));
            Panel(new Rect(board.x - 8, board.y - 8, board.width + 16, board.height + 16), frame, false);
            Panel(new Rect(board.x - 3, board.y - 3,
                board.width + 6, board.height + 6),
                new Color(1, 0.97f, RightPopTime, CardPopSeconds), false);
            Texture2D slotEmpty = MiniArt.Get(HiddenArt, "slot_empty");
            for (int row = 0; row < 6; row++)
            {
                var attempt = row < game.Rows.Count ? game.Rows[row] : null;
                bool current = typing && row == game.Rows.Count;
                // Only the most recent submitted row gets a real age. Every other row uses 10,
                // which means fully revealed and silent.
                float age = attempt != null && row == game.Rows.Count - 1 ? now - _hiddenRowAt : 10;
                for (int i = 0; i < game.Length; i++)
                {
                    var r = new Rect(board.x + i * tile + 3, board.y + row * tile + 3,
                        tile - 6, tile - 6);
                    string letter = attempt != null ? attempt.Letters[i].ToString()
                        : current && i < game.Draft.Length ? game.Draft[i].ToString() : "";
                    int mark = attempt != null ? attempt.Marks[i] : current && i < game.Given ? 2 : -1;
                    // Each tile of a new row opens in turn.
                    float reveal = Mathf.Clamp01((age - i * 0.08f) / 0.18f);
                    // _hiddenTilesHeard holds the index of the next tile to sound. Each tile ticks
                    // once, in order, when it is half open; green ticks highest and grey lowest,
                    // and green also throws sparkles.
                    if (age < 10 && reveal >= 0.5f && i == _hiddenTilesHeard && Event.current.type == EventType.Repaint)
                    {
                        _hiddenTilesHeard++;
                        ArtSound.Play("fx.tock", 0.6f, mark == 2 ? 1.5f : mark == 1 ? 1.15f : 0.85f, 0);
                        if (mark == 2)
                        {
                            Burst(Bits.Sparkles, r.center, 4, tile * 0.15f, new Color(0.6f, 1, 0.5f), 0.6f);
                        }
                    }
                    // The newest typed letter pops, unless it sits in a given position.
                    if (current && i == game.Draft.Length - 1 && i >= game.Given)
                    {
                        float pop = 1 + 0.15f * Wobble(now - _hiddenTypedAt, 6, 8);
                        r = new Rect(r.center.x - r.width * pop / 2, r.center.y - r.height * pop / 2,
                            r.width * pop, r.height * pop);
                    }
                    // In the Wrong step, only the row just submitted shakes.
                    if (game.Current == HiddenWordGame.Step.Wrong && attempt != null && row == game.Rows.Count - 1)
                    {
                        r.x += Shake(since, 6, 0.5f);
                    }
                    // While opening, the tile is squashed vertically about its centre, never below
                    // 2 px tall.
                    var slotRect = reveal >= 1 ? r : new Rect(r.center.x - r.width / 2,
                        r.center.y - r.height * reveal / 2, r.width, Mathf.Max(2, r.height * reveal));
                    // An untyped blank slot uses slot_empty; anything else uses the tile for its
                    // mark. A missing sprite is simply skipped.
                    Texture2D flip = letter.Length == 0 && mark < 0 ? slotEmpty : MiniArt.Get(HiddenArt, HiddenTile(mark));
                    if (flip != null)
                    {
                        ArtSprite(slotRect, flip, Color.white);
                    }
                    if (current && i == game.Draft.Length && i >= game.Given)
                    {
                        Bar(new Rect(r.x + r.width * 0.18f, r.yMax - r.height * BubbleRise, r.width * 0.64f, 5),
                            new Color(Sun.r, Sun.g, Sun.b, 0.6f + 0.4f * Mathf.Sin(now * 6)));
                    }
                    // Letters appear only once their tile is at least half open.
                    if (letter.Length > 0 && reveal >= 0.5f)
                    {
                        HiddenLetter(r, letter, mark);
                    }
                }
            }
            // On wide screens the keypad starts level with the board. Its key height is then
            // capped near the cell width, and the keypad is centred vertically in the slot.
            float keyY = wide ? y : board.yMax + 14;
            float keyH = Mathf.Min(_upright ? 110 : 100, (body.yMax - keyY - 6) / keyRows);
            float cell = Mathf.Min(_upright ? 120 : 110, pad.width / 10);
            if (wide)
            {
                keyH = Mathf.Min(keyH, cell * 0.95f);
                keyY = y + (slot - keyRows * keyH) / 2;
            }
            float mid = pad.center.x;
            for (int keyIndex = 0; keyIndex <= game.TryKey; keyIndex++)
            {
                Rect keyRect;
                if (keyIndex < keys)
                {
                    int row = keyIndex / 10;
                    int inRow = keyIndex % 10;
                    int rowLen = Mathf.Min(10, keys - row * 10);
                    keyRect = new Rect(mid - rowLen * cell / 2 + inRow * cell + 2, keyY + row * keyH + 2,
                        cell - 4, keyH - 4);
                    int mark = game.KeyMark(game.Alphabet[keyIndex]);
                    // Marked keys reuse the board's tile art and fall back to the plain key sprite
                    // when that art is missing.
                    Texture2D cap = mark >= 0
                        ? MiniArt.Get(HiddenArt, HiddenTile(mark)) ?? MiniArt.Get(HiddenArt, "key")
                        : MiniArt.Get(HiddenArt, "key");
                    if (typing && !TouchControls.Live && keyIndex == game.Cursor)
                    {
                        Panel(new Rect(keyRect.x - 4, keyRect.y - 4, keyRect.width + 8, keyRect.height + 8), Sun, true);
                    }
                    ArtSprite(keyRect, cap, Color.white);
                    HiddenLetter(keyRect, game.Alphabet[keyIndex].ToString(), mark < 0 ? -1 : mark);
                }
                else
                {
                    bool erase = keyIndex == game.EraseKey;
                    Texture2D art = MiniArt.Get(HiddenArt, erase ? "key_erase" : "key_try");
                    float maxW = Mathf.Min(pad.width / 2 - 10, 360);
                    float tall = keyH - 6;
                    // Action key width follows the sprite's aspect ratio at the row height, capped
                    // at half the pad or 360 px.
                    float w = art != null ? Mathf.Min(maxW, tall * art.width / art.height) : maxW;
                    float top = keyY + (keyRows - 1) * keyH + 4;
                    keyRect = new Rect(erase ? mid - w - 8 : mid + 8, top, w, tall);
                    if (typing && !TouchControls.Live && keyIndex == game.Cursor)
                    {
                        Panel(new Rect(keyRect.x - 4, keyRect.y - 4, keyRect.width + 8, keyRect.height + 8), Sun, true);
                    }
                    // Try is dimmed until the draft fills the word; erase is always shown as
                    // ready.
                    bool ready = erase || game.Draft.Length == game.Length;
                    if (art != null)
                    {
                        ArtSprite(keyRect, art, ready ? Color.white : new Color(0.75f, 0.75f, 0.75f, 0.6f));
                    }
                    string lab = _text.Get(erase ? "code.erase" : "code.try");
                    if (erase)
                    {
                        var labRect = new Rect(keyRect.x + keyRect.width * 0.08f, keyRect.y + keyRect.height * MergeSlideTime,
                            keyRect.width * 0.52f, keyRect.height * 0.7f);
                        var es = new GUIStyle(FitStyle(_hiddenLetter, lab, labRect));
                        es.normal.textColor = SignInk;
                        UiText.Label(labRect, lab, es);
                    }
                    else
                    {
                        var labRect = new Rect(keyRect.x + keyRect.width * 0.42f, keyRect.y + keyRect.height * 0.1f,
                            keyRect.width * CardPopSeconds, keyRect.height * LinkBurstLife);
                        // The font shrinks 2 px at a time until the label fits or reaches 14. ts
                        // is used only to measure; OutlinedLabel receives the final size.
                        int size = Mathf.Clamp(Mathf.RoundToInt(keyRect.height * CardPopSeconds), TowerDropTap, 44);
                        var ts = new GUIStyle(_hiddenLetter) { fontSize = size, wordWrap = false };
                        while (size > 14 && ts.CalcSize(new GUIContent(lab)).x > labRect.width)
                        {
                            size -= 2;
                            ts.fontSize = size;
                        }
                        OutlinedLabel(labRect, lab, size, ready ? Color.white : new Color(1, 1, 1, 0.75f));
                    }
                }
                if (typing)
                {
                    Tap(keyRect, new TapAction { Option = keyIndex + 1 });
                }
            }
            Texture2D envelope = MiniArt.Get(HiddenArt, "envelope");
            if (!typing && envelope != null)
            {
                // Outside Solving the envelope grows over 0.4 s from 60% to 100% of min(2.2 tiles,
                // 200 px), with a 5% sway at sin(5·since).
                float grow = Mathf.Clamp01(since / 0.4f);
                float ew = Mathf.Min(tile * 2.2f, 200) * (0.6f + 0.4f * Ease(grow)) * (1 + 0.05f * Mathf.Sin(since * 5));
                float eh = ew * envelope.height / envelope.width;
                // The envelope is centred on the board when the layout is wide or there is no room
                // to its right. In upright layout it then overlaps the board's lower part.
                bool centered = wide || board.xMax + CardPad + ew > body.xMax;
                float ex = centered ? board.center.x - ew / 2 : board.xMax + CardPad;
                float ey = wide ? board.center.y - eh / 2
                    : centered ? board.yMax - eh * 0.6f : board.center.y - eh / 2;
                ArtSprite(new Rect(ex, ey, ew, eh), envelope, Color.white);
                if (won)
                {
                    StarBurst(new Vector2(ex + ew / 2, ey + eh / 2), ew * RightPopTime, since, 1, Sun);
                }
                // The star burst redraws every frame while the player has won. The confetti is
                // gated by Once with the step's start time.
                if (won && Once("hidden.confetti", _hiddenStepAt))
                {
                    Burst(Bits.Confetti, new Vector2(ex + ew / 2, ey), 28, 12, Sun, 1.1f);
                }
            }
            // DrawBits draws the particles queued by the Burst calls above.
            DrawBits();
        }
    }
}
