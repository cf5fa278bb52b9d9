/*
 * Draws the slice mini-game on each GUI pass, using the kit's art when its background and apple
 * sprite are present and a flat fallback stage otherwise. DrawSlice first lays out the prompt
 * sign, hint chip and optional clock. It then makes one pass over the game's things to work out
 * screen centres and to record, with sounds, when each is thrown and cut. Later passes draw
 * splats, then fruits or their halves with juice and slash effects, then particles, tap targets
 * and the knife, in that order. Per-round bookkeeping (cut times, thrown set, fruit kinds, step
 * start time, last mouse move) lives in fields shared by these helpers and is reset when the round
 * object changes.
 */
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Slice;
using UnityEngine;

namespace DralaRia.Game.UI
{
    // The live slice mini-game: whole fruits fall onto the stage, a cut splits them into halves with
    // juice and a slash, and the knife art follows the cutting. When there is no kit the stage keeps
    // its old flat drawing.
    public sealed partial class GreyboxHud
    {
        private void DrawSlice(Rect body, SliceGame game, ActivityController activity)
        {
            // The kit path is taken only when MiniBackdrop returns true and the whole_apple sprite
            // loads; otherwise the plain stage is drawn below.
            bool inPile = MiniBackdrop(body, SliceArt, "background")
                && MiniArt.Get(SliceArt, "whole_apple") != null;
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            // Status and progress are drawn in every step, but the stage itself is skipped while
            // waiting, when done, or when there is no round.
            if (game.Current == SliceGame.Step.Waiting || game.Current == SliceGame.Step.Done || game.Round == null) return;
            if (!inPile) { DrawSlicePlain(body, game); return; }
            // The style is built once and kept; DrawSlicePlain builds it the same way if it gets
            // there first.
            if (_sliceText == null)
            {
                _sliceText = new GUIStyle(_resultTitle) { fontSize = 40, wordWrap = false, alignment = TextAnchor.MiddleCenter };
            }

            bool cutting = game.Current == SliceGame.Step.Slicing;
            bool arranging = game.Current == SliceGame.Step.Right || game.Current == SliceGame.Step.Wrong;
            // A new round object clears the cut times, the thrown set and the particles, so
            // sounds, splats and bursts start fresh for the new fruits.
            if (_sliceRound != game.Round)
            {
                _sliceRound = game.Round;
                _slicedAt.Clear();
                _sliceThrown.Clear();
                ClearBits();
            }

            float now = Time.unscaledTime;
            // The moment the step changes is kept so the confetti below can fire once per entry
            // into Right.
            if (game.Current != _sliceStep) { _sliceStep = game.Current; _sliceStepAt = now; }

            float y = body.y + 74f;

            // the round's question, fat wood sign
            string key = game.Round.PromptKey ?? string.Empty;
            // A key such as "catch.fruit" is tried as "slice.fruit" (Substring(6) drops the six
            // characters of "catch."); if that text is missing, the original key is used.
            string asked = key.StartsWith("catch.") ? "slice." + key.Substring(6) : key;
            string prompt = Resolve(_text.Has(asked) ? asked : key, game.Round.PromptArgs);
            float panelWidth = Mathf.Min(1120f, body.width - 60f);
            Rect ask = new Rect(body.center.x - panelWidth / 2f, y, panelWidth, _upright ? 116f : 80f);
            WoodSign(ask, prompt, 38);
            y = ask.yMax + 12f;

            // Before the first cut of the Slicing step the hint says how to cut, using the touch
            // wording when touch controls are live; after that it shows sliced and good counts.
            string hint = cutting && game.SlicedCount == 0
                ? TouchControls.Live ? _text.Get("slice.go.touch") : WithUseKey(_text.Get("slice.go"))
                : _text.Format("slice.count", game.SlicedCount.ToString(), game.GoodCount.ToString());
            GUIStyle hintStyle = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 24 };
            hintStyle.normal.textColor = Color.white;
            // The chip is the text width plus 48 px of padding, but never wider than the prompt
            // sign.
            float chip = Mathf.Min(ask.width, hintStyle.CalcSize(new GUIContent(hint)).x + 48f);
            Rect hintRect = new Rect(body.center.x - chip / 2f, y, chip, 36f);
            Panel(hintRect, new Color(0.12f, 0.08f, 0.16f, 0.7f));
            UiText.Label(hintRect, hint, FitStyle(hintStyle, hint, hintRect));
            y = hintRect.yMax + 8f;

            // a timed level's clock is a strip
            if (game.TimeLimit > 0)
            {
                // The guard above keeps this division off a zero limit. With TimeLeft 2.5 and
                // TimeLimit 10, fill is 0.25, below 0.3, so the strip turns Wrong; at exactly 0.3
                // it stays Sun. The 14 px minimum keeps a sliver visible.
                float fill = (float)(game.TimeLeft / game.TimeLimit);
                Rect clock = new Rect(ask.x + 60f, y, ask.width - 120f, 14f);
                Panel(new Rect(clock.x - 3f, clock.y - 3f, clock.width + 6f, clock.height + 6f), new Color(0.2f, 0.12f, 0.08f, 0.75f));
                if (fill > 0f) Panel(new Rect(clock.x, clock.y, Mathf.Max(14f, clock.width * fill), clock.height), fill < 0.3f ? Wrong : Sun);
                y += 22f;
            }

            // the stage the kit's fruits fall onto: the kit's own wooden board, five lanes wide
            Rect wall = new Rect(body.x, y, body.width, Mathf.Max(220f, body.yMax - y));
            // Fruit radius is bounded by both lane width and wall height: a 1000×400 wall gives
            // column 200 and r = min(80, 68) = 68.
            float column = wall.width / 5f;
            float r = Mathf.Min(column * 0.4f, wall.height * 0.17f);
            int n = game.Things.Count;
            Vector2[] center = new Vector2[n];
            bool[] drawn = new bool[n];
            for (int i = 0; i < n; i++)
            {
                SliceThing thing = game.Things[i];
                // An unsliced thing with negative Time is out of the air, so it leaves the thrown
                // set and will whoosh again the next time it flies; things with no lane are never
                // drawn.
                if (thing.Time < 0 && !thing.Sliced) _sliceThrown.Remove(thing);
                if (thing.Column < 0 || (thing.Time < 0 && !thing.Sliced)) continue;
                float cx = wall.x + (thing.Column + 0.5f) * column;
                // Height 0 puts the centre 1.2 r below the wall bottom; higher values lift it by
                // up to almost the full wall height. The clamp keeps a fruit at least r + 6 px
                // under the top edge.
                float cy = wall.yMax + r * 1.2f - (float)game.Height(thing) * (wall.height - r * 0.2f);
                cy = Mathf.Max(cy, wall.y + r + 6f);
                center[i] = new Vector2(cx, cy);
                drawn[i] = true;

                // a whoosh when a fruit is thrown, the cut's sounds once it is sliced
                if (_sliceThrown.Add(thing) && !thing.Sliced)
                    ArtSound.Play("fx.whoosh", 0.45f, Random.Range(0.9f, 1.15f), 0.12f);
                // The first frame a thing shows as sliced stamps its cut time; every later effect
                // ages from this stamp, and the cut sounds play only here, with a thud added for a
                // thing that is not good.
                if (thing.Sliced && !_slicedAt.ContainsKey(thing))
                {
                    _slicedAt[thing] = now;
                    ArtSound.Play("fx.swish", 1f, Random.Range(0.95f, 1.1f), 0.06f);
                    ArtSound.Play("fx.splash", 0.8f, Random.Range(0.9f, 1.15f), 0.06f);
                    if (!thing.Good) ArtSound.Play("fx.thud", 0.8f, 0.8f, 0.06f);
                }
            }
            // Inside the group, drawing is clipped to the wall and placed relative to its corner,
            // so stored centres are shifted by origin; tap targets further down run after EndGroup
            // and use the unshifted centres.
            GUI.BeginGroup(wall);
            Vector2 origin = wall.position;
            // the kit's splat under a freshly cut fruit
            for (int i = 0; i < n; i++)
            {
                if (!drawn[i] || !game.Things[i].Sliced) continue;
                // A splat appears 0.15 s after the cut, grows over 0.2 s, and fades over its last
                // 0.8 s until 1.8 s. At age 1.4 its alpha is 0.85 × 0.5 = 0.425.
                float age = now - _slicedAt[game.Things[i]];
                if (age > 1.8f) continue;
                // Kinds lie in 0..SliceFruits.Length-1 and also index SliceSplats and SliceJuice,
                // so those arrays must be at least as long.
                int k = SliceKind(game.Things[i], game);
                Texture2D burst = MiniArt.Get(SliceArt, SliceSplats[k]);
                float pop = EaseOutBack(Mathf.Clamp01((age - 0.15f) / 0.2f));
                if (age < 0.15f) continue;
                float size = r * 2.8f * (0.5f + 0.5f * pop);
                Vector2 at = center[i] - origin;
                ArtSprite(new Rect(at.x - size / 2f, at.y - size / 2f, size, size * 0.94f),
                    burst, new Color(1f, 1f, 1f, 0.85f * Mathf.Clamp01((1.8f - age) / 0.8f)));
            }

            for (int i = 0; i < n; i++)
            {
                if (!drawn[i]) continue;
                SliceThing thing = game.Things[i];
                int k = SliceKind(game.Things[i], game);
                Vector2 t = center[i] - origin;
                string label = ResolveOption(thing.Label);
                if (!thing.Sliced)
                {
                    Texture2D whole = MiniArt.Get(SliceArt, "whole_" + SliceFruits[k]);
                    // While the result is shown, good fruits get a soft Done glow behind them.
                    if (arranging && thing.Good)
                        Dot(new Rect(t.x - r * 1.3f, t.y - r * 1.3f, r * 2.6f, r * 2.6f), new Color(Done.r, Done.g, Done.b, 0.55f));
                    // While cutting, each fruit rocks by up to ±6 degrees, phase-shifted by its
                    // index so neighbours do not move in step.
                    float turn = cutting ? Mathf.Sin((float)now * 3f + i) * 6f : 0f;
                    // beat is the fraction of flight time elapsed and wobble is 1 at launch and
                    // landing and 0 at mid-flight. So stretch is 0.14 at the ends and −0.06 at the
                    // apex: at beat 0.5, wobble is 0 and stretch is −0.06.
                    float beat = Mathf.Clamp01((float)(thing.Time / SliceGame.FlightTime(game.Level, game.Pace)));
                    float wobble = Mathf.Abs(1f - 2f * beat);
                    float stretch = thing.Time < 0 ? 0f : 0.14f * wobble - 0.06f * (1f - wobble);
                    if (arranging) stretch = 0f;
                    DrawFruit(t, r, whole, turn, Color.white, stretch);
                    DrawFruitSticker(t, r, label);
                }
                else
                {
                    float age = now - _slicedAt[thing];
                    // Mistake holds an index into Things, so it is compared with i.
                    bool mistake = i == game.Mistake;
                    Color tint = mistake ? new Color(0.7f, 0.65f, 0.65f) : Color.white;
                    if (mistake) Dot(new Rect(t.x - r * 1.35f, t.y - r * 1.35f, r * 2.7f, r * 2.7f), new Color(Wrong.r, Wrong.g, Wrong.b, 0.5f));
                    if (arranging && thing.Good) Dot(new Rect(t.x - r * 1.3f, t.y - r * 1.3f, r * 2.6f, r * 2.6f), new Color(Done.r, Done.g, Done.b, 0.45f));
                    DrawFruitHalves(t, r, k, age, tint);
                    // the label stays a moment after the cut, and on a mistake or while arranging
                    if (age < 0.5f || mistake || arranging)
                        DrawFruitSticker(t + new Vector2(0f, -r * 0.2f), r * 0.85f, label);
                    // Once is keyed by index and cut time, so the juice burst fires a single time
                    // per cut even if the same index is cut again later.
                    if (Once("slice.cut." + i, _slicedAt[thing]))
                        Burst(Bits.Drops, t, 12, Mathf.Max(8f, r * 0.2f), SliceJuice[k], Mathf.Max(1f, r / 70f));
                    // The kit's animations are preferred; the drawn drops and slash appear only
                    // when the kit has no frames for them.
                    if (!DrawJuiceBurst(t, r, k, age)) DrawJuiceDrops(t, r, k, age);
                    // Each fruit gets its own slash angle in −20..19 degrees: i = 1 gives 37 − 20
                    // = 17, i = 2 gives 74 % 40 − 20 = 14.
                    if (!DrawSlashFrames(t, r, age, i * 37 % 40 - 20f)) DrawSlash(t, r, age);
                }
            }
            // Keyed on when the step began, the confetti bursts once each time the Right step is
            // entered.
            if (game.Current == SliceGame.Step.Right && Once("slice.right", _sliceStepAt))
            {
                Burst(Bits.Confetti, new Vector2(wall.width * 0.3f, wall.height * 0.35f), 24, 16f, Sun, 1.6f);
                Burst(Bits.Confetti, new Vector2(wall.width * 0.7f, wall.height * 0.35f), 24, 16f, Done, 1.6f);
            }
            // Particles are drawn inside the group because their burst positions were given in
            // wall-local coordinates.
            DrawBits();
            GUI.EndGroup();

            // each fruit that can still be cut is a tap target
            for (int i = 0; i < n; i++)
                if (drawn[i] && cutting && game.CanSlice(game.Things[i]))
                    Tap(new Rect(center[i].x - r * 1.2f, center[i].y - r * 1.2f, r * 2.4f, r * 2.4f), new TapAction { Option = i + 1 });

            // The knife is drawn last so it sits over every fruit and effect.
            DrawSliceKnife(wall, column, r, game, cutting, now);
        }

        // one stable fruit kind per falling thing
        private int SliceKind(SliceThing thing, SliceGame game)
        {
            // A fruit kind is fixed per thing on first sight, so a fruit keeps its look for its
            // whole flight and cut.
            int kind;
            if (_sliceKinds.TryGetValue(thing, out kind)) return kind;
            // The cache is capped by clearing it once it holds more than 64 things; things seen
            // again afterwards get new kinds.
            if (_sliceKinds.Count > 64) _sliceKinds.Clear();
            // Kinds cycle through the fruit list, offset by the step: with _sliceKindNext 5,
            // StepNumber 2 and four fruits, the kind is 7 % 4 = 3.
            kind = (_sliceKindNext++ + game.StepNumber) % SliceFruits.Length;
            _sliceKinds[thing] = kind;
            return kind;
        }

        // a whole fruit sprite, stretched and turned about its centre
        private void DrawFruit(Vector2 c, float r, Texture2D whole, float degrees, Color tint, float stretch = 0f)
        {
            if (whole == null) return;
            float w = r * 2.25f;
            // Height keeps the sprite's aspect, and FruitBodyY sets how far down the picture the
            // fruit's centre falls, so c marks the body rather than the top.
            float h = w * whole.height / (float)whole.width;
            var rect = new Rect(c.x - w / 2f, c.y - h * FruitBodyY, w, h);
            ArtStretch(rect, whole, c, stretch, degrees, tint);
        }

        // the kit's juice animation, played once above the fruit; false when the kit has none
        private bool DrawJuiceBurst(Vector2 c, float r, int kind, float age)
        {
            // Red splats pair with the red juice sheet; every other splat uses the orange one.
            string sheet = SliceSplats[kind] == "splat_red" ? "juice_red" : "juice_orange";
            if (ArtFrameCount(SliceArt, sheet) == 0) return false;
            // Once the kit has a juice sheet this returns true even after the animation ends, so
            // the fallback drops never show over the kit's juice.
            if (!ArtFramePlaying(SliceArt, sheet, age, 14f)) return true;
            Texture2D frame = ArtFrame(SliceArt, sheet, age, 14f, loop: true);
            if (frame == null) return true;
            float w = r * 2.7f;
            float h = w * frame.height / frame.width;
            ArtSprite(new Rect(c.x - w / 2f, c.y + r * 0.35f - h, w, h), frame, Color.white);
            return true;
        }

        // the kit's slash frames, swinging over the fruit from its own angle
        private bool DrawSlashFrames(Vector2 c, float r, float age, float degrees)
        {
            // As with the juice, a kit with slash frames suppresses the drawn slash for good, even
            // after its 20 fps frames finish.
            if (ArtFrameCount(SliceArt, "slash") == 0) return false;
            if (!ArtFramePlaying(SliceArt, "slash", age, 20f)) return true;
            Texture2D frame = ArtFrame(SliceArt, "slash", age, 20f, loop: true);
            if (frame == null) return true;
            float w = r * 3.4f;
            float h = w * frame.height / frame.width;
            ArtSpriteTurned(new Rect(c.x - w / 2f, c.y - h / 2f, w, h), frame, c, degrees);
            return true;
        }

        /// <summary>
        /// A sticker is a shadow disc offset 4 px down, a 3 px brown rim, and a paper disc, with
        /// the label fitted to a box inside it.
        /// </summary>
        private void DrawFruitSticker(Vector2 c, float r, string label)
        {
            float rad = r * 0.66f;
            Dot(new Rect(c.x - rad - 3f, c.y - rad - 3f + 4f, 2f * rad + 6f, 2f * rad + 6f), new Color(0.2f, 0.1f, 0.05f, 0.35f));
            Dot(new Rect(c.x - rad - 3f, c.y - rad - 3f, 2f * rad + 6f, 2f * rad + 6f), new Color(0.35f, 0.2f, 0.12f));
            Dot(new Rect(c.x - rad, c.y - rad, 2f * rad, 2f * rad), SignPaper);
            Rect sign = new Rect(c.x - rad * 0.85f, c.y - rad * 0.6f, rad * 1.7f, rad * 1.2f);
            // After fitting, the font is shrunk in steps of 2, but not below 14, until the label
            // fits the box's width.
            GUIStyle st = new GUIStyle(FitStyle(_sliceText, label, sign));
            while (st.fontSize > 14 && st.CalcSize(new GUIContent(label)).x > sign.width) st.fontSize -= 2;
            st.normal.textColor = CellInk;
            UiText.Label(sign, label, st);
        }

        // the kit's halves drifting apart and spinning; the right half is the left one mirrored
        private void DrawFruitHalves(Vector2 c, float r, int kind, float age, Color tint)
        {
            Texture2D left = MiniArt.Get(SliceArt, "half_" + SliceFruits[kind] + "_left");
            if (left == null) return;
            float w = r * 2.05f;
            // The half is drawn turned on its side: the rect is h wide and w tall, with h derived
            // from the texture's width-to-height ratio.
            float h = w * left.width / (float)left.height;
            // The halves part at 2.4 r per second. drop = −2.2 r·age + 9 r·age² makes them hop up
            // about 0.13 r by roughly 0.12 s, and by 0.5 s they are 1.15 r below the cut.
            float part = r * 0.12f + r * 2.4f * age;
            float drop = -r * 2.2f * age + r * 9f * age * age;
            float spin = 150f * age;
            Vector2 a = new Vector2(c.x - h / 2f - part, c.y + drop);
            Vector2 b = new Vector2(c.x + h / 2f + part, c.y + drop);
            ArtSpriteTurned(new Rect(a.x - h / 2f, a.y - w / 2f, h, w), left, a, -spin, tint);
            // The mirrored right half is drawn by hand, only on Repaint, using a negative
            // texture-coordinate width. GUI.matrix and GUI.color are restored afterwards so later
            // drawing is not rotated or tinted.
            if (Event.current.type != EventType.Repaint) return;
            Matrix4x4 matrix = GUI.matrix;
            Color fade = GUI.color;
            GUIUtility.RotateAroundPivot(spin, b);
            // Multiplying by the current GUI alpha keeps this half fading together with anything
            // the caller already faded.
            GUI.color = new Color(tint.r, tint.g, tint.b, tint.a * fade.a);
            GUI.DrawTextureWithTexCoords(new Rect(b.x - h / 2f, b.y - w / 2f, h, w), left, new Rect(1f, 0f, -1f, 1f));
            GUI.color = fade;
            GUI.matrix = matrix;
        }

        // juice drops flying out and falling, then gone
        private void DrawJuiceDrops(Vector2 c, float r, int kind, float age)
        {
            // Drops last 0.75 s. Their twelve directions sit about 30 degrees apart with a small
            // jitter, they travel outward at one of three speeds, and a r·6·age² term pulls them
            // down.
            if (age > 0.75f) return;
            Color juice = SliceJuice[kind];
            float fade = age / 0.75f;
            for (int i = 0; i < 12; i++)
            {
                float angle = (i * 30f + 11f * (i % 4)) * Mathf.Deg2Rad;
                float travelled = r * (2.2f + 0.9f * (i % 3));
                Vector2 p = c + new Vector2(Mathf.Sin(angle), -Mathf.Cos(angle)) * travelled * age + new Vector2(0f, r * 6f * age * age);
                // Even-numbered drops are larger, and all drops shrink to 40% and go transparent
                // as fade reaches 1.
                float size = r * (i % 2 == 0 ? 0.2f : 0.13f) * (1f - 0.6f * fade);
                Dot(new Rect(p.x - size / 2f, p.y - size / 2f, size, size), new Color(juice.r, juice.g, juice.b, 1f - fade));
            }
        }

        // a short white slash across the cut
        private static void DrawSlash(Vector2 c, float r, float age)
        {
            // The slash lasts 0.28 s. Its length starts at 30% and is full by about 0.042 s, when
            // age/0.06 + 0.3 reaches 1. A wide soft bar and a thin bright one lie at −60 degrees.
            if (age > 0.28f) return;
            float fade = age / 0.28f;
            float reach = r * 3.4f * Mathf.Min(1f, age / 0.06f + 0.3f);
            RotatedBar(c, reach, Mathf.Max(2f, r * 0.16f * (1f - fade)), -60f, new Color(1f, 1f, 1f, 0.55f * (1f - fade)));
            RotatedBar(c, reach * 0.9f, Mathf.Max(1.5f, r * 0.06f * (1f - fade)), -60f, new Color(1f, 1f, 1f, 1f - fade));
        }

        // the kit's knife: at the mouse over the stage, over the cursor's lane otherwise, and
        // swinging after each cut
        private void DrawSliceKnife(Rect wall, float column, float r, SliceGame game, bool slicing, float now)
        {
            Texture2D blade = MiniArt.Get(SliceArt, "knife");
            if (blade == null) return;
            // Knife size follows the fruit radius but stays between 100 and 230 px.
            float rendered = Mathf.Clamp(r * 2.2f, 100f, 230f);

            // note when the mouse last moved
            Vector2 mouse = Event.current.mousePosition;
            if (Event.current.type == EventType.MouseMove || Event.current.type == EventType.MouseDrag
                || Event.current.type == EventType.MouseDown)
            {
                // A move of 2 px or less (squared distance 4) does not count as recent activity,
                // but the stored position still follows the mouse.
                if ((mouse - _sliceMouse).sqrMagnitude > 4f) _sliceMouseAt = now;
                _sliceMouse = mouse;
            }
            float lastCut = -10f;
            // The swing is measured from the latest cut of any fruit; the −10 start means no swing
            // until something is cut. It starts at −55 degrees and eases to 0 over 0.22 s.
            foreach (float cut in _slicedAt.Values) lastCut = Mathf.Max(lastCut, cut);
            float swing = now - lastCut < 0.22f ? -55f * (1f - (now - lastCut) / 0.22f) : 0f;

            // the blade's tip within the knife picture
            Vector2 tip = new Vector2(0.93f, 0.05f);
            // The knife follows the mouse only while slicing without touch, with the pointer over
            // the wall and moved within the last 3 s. Otherwise it rests over the cursor's lane,
            // or on touch shows for 0.4 s after a cut; in all other cases it is not drawn.
            bool overWall = slicing && !TouchControls.Live && wall.Contains(mouse) && now - _sliceMouseAt < 3f;
            HideArtCursor(overWall);
            Vector2 at;
            if (overWall) at = mouse;
            else if (slicing && !TouchControls.Live) at = new Vector2(wall.x + (game.Cursor + 0.5f) * column + rendered * 0.4f, wall.yMax - rendered * 0.25f);
            else if (TouchControls.Live && now - lastCut < 0.4f && game.Cursor >= 0) at = new Vector2(wall.x + (game.Cursor + 0.5f) * column + rendered * 0.3f, wall.center.y);
            else return;
            // The tip fraction places the blade's tip, not the picture's corner, at the chosen
            // point, and the swing turns the knife about that point.
            ArtSpriteTurned(new Rect(at.x - rendered * tip.x, at.y - rendered * tip.y, rendered, rendered), blade, at, swing);
        }

        // the plain stage, kept for when there is no kit to draw
        private void DrawSlicePlain(Rect body, SliceGame game)
        {
            if (_catchAsk == null) _catchAsk = new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            if (_sliceText == null) _sliceText = new GUIStyle(_resultTitle) { fontSize = 40, wordWrap = false, alignment = TextAnchor.MiddleCenter };
            bool cutting = game.Current == SliceGame.Step.Slicing;
            bool arranging = game.Current == SliceGame.Step.Right || game.Current == SliceGame.Step.Wrong;
            float y = body.y + 70f;
            string key = game.Round.PromptKey ?? string.Empty;
            string asked = key.StartsWith("catch.") ? "slice." + key.Substring(6) : key;
            string prompt = Resolve(_text.Has(asked) ? asked : key, game.Round.PromptArgs);
            Rect ask = new Rect(body.x + 30f, y, body.width - 60f, _upright ? 120f : 84f);
            Panel(new Rect(ask.x - 5f, ask.y - 5f, ask.width + 10f, ask.height + 10f), Sun, true);
            Panel(ask, Ink);
            Rect askText = new Rect(ask.x + 16f, ask.y + 4f, ask.width - 32f, ask.height - 8f);
            UiText.Label(askText, prompt, FitStyle(_catchAsk, prompt, askText));
            y = ask.yMax + 8f;
            string hint = cutting && game.SlicedCount == 0
                ? TouchControls.Live ? _text.Get("slice.go.touch") : WithUseKey(_text.Get("slice.go"))
                : _text.Format("slice.count", game.SlicedCount.ToString(), game.GoodCount.ToString());
            Rect hintRect = new Rect(body.x + 30f, y, body.width - 60f, 34f);
            UiText.Label(hintRect, hint, FitStyle(new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 24 }, hint, hintRect));
            y = hintRect.yMax + 6f;
            if (game.TimeLimit > 0)
            {
                float fill = (float)(game.TimeLeft / game.TimeLimit);
                Panel(new Rect(body.x + 80f, y, body.width - 160f, 12f), new Color(1f, 1f, 1f, 0.12f));
                if (fill > 0f) Panel(new Rect(body.x + 80f, y, Mathf.Max(12f, (body.width - 160f) * fill), 12f), fill < 0.3f ? Wrong : Sun);
                y += 20f;
            }
            Rect wall = new Rect(body.x + 20f, y, body.width - 40f, Mathf.Max(220f, body.yMax - y - 6f));
            Panel(wall, Ink, true);
            Bar(new Rect(wall.x + 4f, wall.y + 4f, wall.width - 8f, wall.height - 8f), SliceWall);
            float column = wall.width / 5f;
            // The flat stage uses a slightly larger share of each lane for the radius than the kit
            // stage.
            float r = Mathf.Min(column * 0.46f, wall.height * 0.16f);
            if (cutting && !TouchControls.Live)
                Bar(new Rect(wall.x + game.Cursor * column + 6f, wall.yMax - 14f, column - 12f, 8f), Wrong);
            for (int i = 0; i < game.Things.Count; i++)
            {
                SliceThing thing = game.Things[i];
                if (thing.Column < 0 || (thing.Time < 0 && !thing.Sliced)) continue;
                float cx = wall.x + (thing.Column + 0.5f) * column;
                // A thing whose circle lies wholly below the wall's inner edge is skipped rather
                // than drawn clipped.
                float cy = wall.yMax + r - (float)game.Height(thing) * (wall.height - r * 0.4f);
                if (cy - r > wall.yMax - 4f) continue;
                cy = Mathf.Max(cy, wall.y + r + 6f);
                // Colour priority is a good fruit while the result shows, then the mistaken thing,
                // then the plain crust colour.
                Color tint = arranging && thing.Good ? Done : i == game.Mistake ? Wrong : SliceCrust;
                float gap = thing.Sliced ? r * 0.22f : 0f;
                // Each thing gets its own group clipped to the wall's inner area, so rims never
                // spill over the border.
                GUI.BeginGroup(new Rect(wall.x + 4f, wall.y + 4f, wall.width - 8f, wall.height - 8f));
                float local = cx - wall.x - 4f;
                float ly = cy - wall.y - 4f;
                if (thing.Sliced)
                {
                    // Each half is a full circle clipped by an r-wide group. The right group
                    // shifts its circle left by r so only its right half shows, and gap pushes the
                    // halves apart.
                    GUI.BeginGroup(new Rect(local - r - gap, ly - r, r, 2f * r));
                    Dot(new Rect(0f, 0f, 2f * r, 2f * r), tint);
                    Dot(new Rect(r * 0.14f, r * 0.14f, 2f * r * 0.86f, 2f * r * 0.86f), SliceCheese);
                    GUI.EndGroup();
                    GUI.BeginGroup(new Rect(local + gap, ly - r, r, 2f * r));
                    Dot(new Rect(-r, 0f, 2f * r, 2f * r), tint);
                    Dot(new Rect(-r + r * 0.14f, r * 0.14f, 2f * r * 0.86f, 2f * r * 0.86f), SliceCheese);
                    GUI.EndGroup();
                }
                else
                {
                    Dot(new Rect(local - r, ly - r, 2f * r, 2f * r), tint);
                    Dot(new Rect(local - r * 0.86f, ly - r * 0.86f, 2f * r * 0.86f, 2f * r * 0.86f), SliceCheese);
                }
                string label = ResolveOption(thing.Label);
                Rect word = new Rect(local - r * 0.8f, ly - r * 0.5f, r * 1.6f, r);
                GUIStyle style = new GUIStyle(FitStyle(_sliceText, label, word));
                style.normal.textColor = CellInk;
                UiText.Label(word, label, style);
                GUI.EndGroup();
                // Tap targets are in screen coordinates, because the group has ended, and are 2.3
                // r across.
                if (cutting && game.CanSlice(thing))
                    Tap(new Rect(cx - r * 1.15f, cy - r * 1.15f, r * 2.3f, r * 2.3f), new TapAction { Option = i + 1 });
            }
        }
    }
}
