/*
 * Draws the glide mini-game each GUI pass: a frog hanging under a parachute over a row of tick
 * posts, with the target name to land on shown at the top. DrawGlide is the entry point. It draws
 * status and progress, then either the art scene or, when the backdrop or parachute art is
 * missing, the flat DrawGlidePlain version. Both versions place the ticks with the same margin and
 * gap maths and put two tap zones on either side of the frog. The art path keeps the last step,
 * its start time, the wind flag and the column under the frog in fields between frames, so sounds
 * and bursts fire only on changes. The file also holds a few drawing helpers: a running figure, a
 * ring of stars and a widest-word measure.
 */
using DralaRia.Content;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Glide;
using DralaRia.MiniGames.Spot;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>
        /// The little character the looks work moves about: a circle body with two stick legs
        /// swinging under it when running, a head with flat hair.
        /// </summary>
        private void DrawRunner(Vector2 feet, float size, bool running)
        {
            // Only paints on Repaint events, because layout and input passes must not draw; also
            // bails out if the circle texture has not loaded.
            if (Event.current.type != EventType.Repaint || _circleTexture == null) return;
            // Keeps the caller's GUI colour so each part can multiply its own alpha by it, and so
            // it can be restored at the end.
            Color tint = GUI.color;
            void Circle(Vector2 centre, float w, float h, Color color)
            {
                GUI.color = new Color(color.r, color.g, color.b, color.a * tint.a);
                GUI.DrawTexture(new Rect(centre.x - w / 2f, centre.y - h / 2f, w, h), _circleTexture);
            }

            // The stride angle advances 12 radians a second; a standing figure gets phase 0, so
            // lift and swing are both zero and the pose is still.
            float phase = running ? Time.unscaledTime * 12f : 0f;
            // The absolute sine makes the body bob up twice per stride, peaking at 6 × size
            // pixels.
            float lift = running ? Mathf.Abs(Mathf.Sin(phase)) * 6f * size : 0f;
            float u = 10f * size; // one unit of the figure
            // A flat translucent ellipse centred on the feet point serves as the ground shadow.
            Circle(new Vector2(feet.x, feet.y), 7f * u, 1.8f * u, new Color(0f, 0f, 0f, 0.3f));
            // Swing is signed: one leg lengthens by 0.4 × swing while the other shortens, and the
            // arms move the opposite way at 0.5 × swing.
            float swing = Mathf.Sin(phase) * 1.6f * u;
            float hips = feet.y - 5.2f * u - lift;
            // Leg bars hang from the hips, so a positive swing pushes the left foot down and pulls
            // the right one up.
            Bar(new Rect(feet.x - 1.9f * u, hips, 1.5f * u, 4.6f * u + swing * 0.4f), new Color(0.2f, 0.25f, 0.45f));
            Bar(new Rect(feet.x + 0.4f * u, hips, 1.5f * u, 4.6f * u - swing * 0.4f), new Color(0.2f, 0.25f, 0.45f));
            // Each shoe is centred 0.2 units below its leg's resting length and takes the same
            // swing offset, so it stays on the leg end.
            Circle(new Vector2(feet.x - 1.15f * u, hips + 4.8f * u + swing * 0.4f), 2f * u, 1.2f * u, Color.white);
            Circle(new Vector2(feet.x + 1.15f * u, hips + 4.8f * u - swing * 0.4f), 2f * u, 1.2f * u, Color.white);
            // Arms are drawn before the shirt ellipse so the body covers their tops.
            Circle(new Vector2(feet.x - 3.1f * u, hips - 2.4f * u - swing * 0.5f), 1.6f * u, 3.6f * u, Skin);
            Circle(new Vector2(feet.x + 3.1f * u, hips - 2.4f * u + swing * 0.5f), 1.6f * u, 3.6f * u, Skin);
            Circle(new Vector2(feet.x, hips - 2.6f * u), 5.4f * u, 6.4f * u, Shirt);
            Circle(new Vector2(feet.x, hips - 7.4f * u), 4.4f * u, 4.4f * u, Skin);
            // The hair ellipse is drawn after the head and sits slightly higher and wider, so it
            // caps the top of the head.
            Circle(new Vector2(feet.x, hips - 7.9f * u), 4.5f * u, 3.8f * u, new Color(0.35f, 0.22f, 0.14f));
            // Restores the caller's colour so later GUI calls are not tinted by the last part
            // drawn.
            GUI.color = tint;
        }

        /// <summary>Gold stars thrown off a reveal from around the picture.</summary>
        private void GateStars(Vector2 centre, float since, float scale)
        {
            if (Event.current.type != EventType.Repaint || _circleTexture == null) return;
            Color tint = GUI.color;
            const int count = 10;
            // Fades linearly from fully opaque at the reveal to invisible once since reaches
            // RightPopTime, and stays clamped at 0 after that.
            float alpha = Mathf.Clamp01(1f - since / RightPopTime);
            for (int i = 0; i < count; i++)
            {
                // Ten stars are spread evenly (36° apart), rotated 0.3 rad so none sits exactly on
                // the horizontal.
                float a = i * Mathf.PI * 2f / count + 0.3f;
                // The ring grows from 40 to 200 pixels over the first second, times scale.
                float dist = (40f + 160f * since) * scale;
                // Scaling the sine by 0.7 flattens the ring into a wide oval around the picture.
                Vector2 p = centre + new Vector2(Mathf.Cos(a), Mathf.Sin(a) * 0.7f) * dist;
                // Size is used as a radius (the rect is 2 × size wide); even stars are larger, so
                // the sizes alternate 16 and 11.
                float size = (i % 2 == 0 ? 16f : 11f) * scale;
                // Stars 0, 3, 6 and 9 get a pale yellow; the rest use Sun. Alpha is multiplied by
                // the caller's alpha.
                GUI.color = new Color(i % 3 == 0 ? 1f : Sun.r, i % 3 == 0 ? 1f : Sun.g, i % 3 == 0 ? 0.6f : Sun.b, alpha * tint.a);
                GUI.DrawTexture(new Rect(p.x - size, p.y - size, size * 2f, size * 2f), _circleTexture);
            }
            GUI.color = tint;
        }

        /// <summary>The widest whole word in a text — what a cell's size has to fit.</summary>
        private static float LongestWord(GUIStyle style, string text)
        {
            float widest = 0f;
            // Splits on spaces and line breaks only; empty pieces from doubled separators are
            // skipped, and text with no words returns 0.
            foreach (string word in text.Split(new[] { ' ', '\n' }))
            {
                if (word.Length > 0)
                    widest = Mathf.Max(widest, style.CalcSize(new GUIContent(word)).x);
            }
            return widest;
        }

        /// <summary>
        /// The glide scene without its art: the ask in a panel, the sky and grass as flat bars,
        /// the ribbon of ticks with their labels, and a frog drawn from dots under a canopy.
        /// </summary>
        private void DrawGlidePlain(Rect body, GlideGame game)
        {
            SpotRound round = game.Round;
            // The ask style is built once from _resultTitle and cached in the field; later calls
            // reuse it.
            if (_catchAsk == null)
                _catchAsk = new GUIStyle(_resultTitle) { fontSize = 38, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            bool gliding = game.Current == GlideGame.Step.Falling;
            bool splashed = game.Current == GlideGame.Step.Wrong;
            bool landed = game.Current == GlideGame.Step.Right;

            float y = body.y + 70f;
            // The target's name is formatted into the localised ask string.
            string ask = _text.Format("glide.ask", new object[] { game.Target.Name });
            Rect askBox = new Rect(body.x + 30f, y, body.width - 60f, 76f);
            // A Sun panel 5 pixels larger on each side is drawn first, so the Ink panel on top
            // leaves a coloured border.
            Panel(new Rect(askBox.x - 5f, askBox.y - 5f, askBox.width + 10f, askBox.height + 10f), Sun, true);
            Panel(askBox, Ink, false);
            Rect askText = new Rect(askBox.x + 16f, askBox.y + 4f, askBox.width - 32f, askBox.height - 8f);
            UiText.Label(askText, ask, FitStyle(_catchAsk, ask, askText));
            y = askBox.yMax + 8f;

            // The hint depends on the step. While falling but not yet moving it shows the start
            // hint. While falling with nonzero wind it shows the wind hint. Otherwise it shows the
            // turn hint. The start and turn hints each have a touch variant.
            string help = gliding && !game.Moving ? _text.Get(TouchControls.Live ? "glide.go.touch" : "glide.go")
                : gliding && game.Wind != 0d ? _text.Get("glide.wind")
                : _text.Get(TouchControls.Live ? "glide.turn.touch" : "glide.turn");
            // Upright layout gets a taller box and word wrap for the hint; the wide layout keeps a
            // single 36-pixel line.
            Rect helpBox = new Rect(body.x + 30f, y, body.width - 60f, _upright ? 64f : 36f);
            UiText.Label(helpBox, help, FitStyle(new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 26, wordWrap = _upright }, help, helpBox));
            y = helpBox.yMax + 6f;

            // The frame fills the rest of the body but is never shorter than 260 pixels, even if
            // that runs past the body's bottom.
            Rect frame = new Rect(body.x + 20f, y, body.width - 40f, Mathf.Max(260f, body.yMax - y - 6f));
            // The frame border shows the outcome: Ink while falling, Done after a landing, Wrong
            // after a splash.
            Panel(frame, gliding ? Ink : landed ? Done : Wrong, true);
            Rect sky = new Rect(frame.x + 4f, frame.y + 4f, frame.width - 8f, frame.height - 8f);
            Bar(sky, GlideSky);
            // The grass is 24% of the sky's height, held between 84 and 130 pixels; a 500-pixel
            // sky gives 120.
            float grassHeight = Mathf.Clamp(sky.height * 0.24f, 84f, 130f);
            Rect grass = new Rect(sky.x, sky.yMax - grassHeight, sky.width, grassHeight);
            Bar(grass, GlideGrass);

            int columns = round.Columns;
            // The side margin is 5% of the width but at least 28 pixels.
            float margin = Mathf.Max(28f, sky.width * 0.05f);
            // Ticks are spaced evenly between the margins. With 11 columns on a 1000-pixel sky:
            // margin 50, gap 900 / 10 = 90. A single column divides by 1, so only column 0 is
            // used.
            float gap = (sky.width - 2f * margin) / Mathf.Max(1, columns - 1);
            // Takes a double so the frog's fractional position maps between ticks; mark 2.5 lands
            // halfway between ticks 2 and 3.
            float AtX(double mark) => sky.x + margin + (float)mark * gap;

            float line = grass.y + 22f;
            // The ribbon runs from the first to the last tick, overhanging 6 pixels at each end.
            Bar(new Rect(AtX(0d) - 6f, line - 2f, (columns - 1) * gap + 12f, 5f), Color.white);

            GUIStyle label = new GUIStyle(_small) { alignment = TextAnchor.UpperCenter, fontSize = 30, fontStyle = FontStyle.Bold };
            label.normal.textColor = Color.white;
            // Measures the widest non-empty label at the base size of 30 before any shrinking.
            float widest = 0f;
            for (int i = 0; i < columns; i++)
            {
                if (!string.IsNullOrEmpty(round.ColumnLabels[i]))
                    widest = Mathf.Max(widest, label.CalcSize(new GUIContent(round.ColumnLabels[i])).x);
            }
            int labelled = 0;
            for (int i = 0; i < columns; i++)
            {
                if (!string.IsNullOrEmpty(round.ColumnLabels[i]))
                    labelled++;
            }
            // Room for each label, assuming the labelled ticks are spread across the full ribbon.
            // For example, 3 labelled ticks over a 900-pixel ribbon give 900 / 2 = 450 pixels
            // each.
            float labelWidth = (columns - 1) * gap / Mathf.Max(1, labelled - 1);
            // Shrinks the font in steps of 2, down to 16 at least, scaling the size-30 width
            // linearly. Example: widest 300, room 200. Size 20 gives 200, which is more than 192,
            // so it goes down to 18, which gives 180 and stops.
            while (label.fontSize > 16 && widest * label.fontSize / 30f > labelWidth - 8f)
                label.fontSize -= 2;

            int under = game.Under;
            for (int i = 0; i < columns; i++)
            {
                string name = round.ColumnLabels[i];
                bool named = !string.IsNullOrEmpty(name);
                float x = AtX(i);
                // The target column is only revealed once the glide has ended in a landing or a
                // splash.
                bool target = (landed || splashed) && i == game.Target.Cell;
                bool missed = splashed && i == game.Mistake;
                bool passing = gliding && game.Moving && i == under;
                // Priority runs target, then the mistaken column, then the tick currently passed,
                // then plain white. A target that is also the mistake shows as the target.
                Color color = target ? (landed ? Done : Sun) : missed ? Wrong : passing ? Sun : Color.white;
                // Labelled ticks are taller (30 against 18), and highlighted ticks are thicker (7
                // against 4).
                float height = named ? 30f : 18f;
                float width = target || missed || passing ? 7f : 4f;
                Bar(new Rect(x - width / 2f, line - height / 2f, width, height), color);
                if (named)
                    UiText.Label(new Rect(x - labelWidth / 2f, line + 18f, labelWidth, grassHeight - 44f), name, label);
            }

            // After a splash, the correct name is printed in Sun above the target tick, so the
            // player sees where they should have landed.
            if (splashed)
            {
                GUIStyle answer = new GUIStyle(label) { alignment = TextAnchor.LowerCenter, fontSize = 30 };
                answer.normal.textColor = Sun;
                UiText.Label(new Rect(AtX(game.Target.Cell) - 100f, line - 70f, 200f, 50f), game.Target.Name, answer);
            }

            if (gliding && game.Moving && game.Wind != 0d)
            {
                // Drift cycles through 0 to 1 at 0.35 per second. Negative wind runs time
                // backwards, and Repeat wraps it into range, so the streaks travel the other way.
                float drift = Mathf.Repeat(Time.time * 0.35f * Mathf.Sign((float)game.Wind), 1f);
                for (int i = 0; i < 6; i++)
                {
                    // Six streaks are staggered by 0.17 of the width and spread down the open sky
                    // above the grass.
                    Bar(new Rect(sky.x + Mathf.Repeat(drift + i * 0.17f, 1f) * (sky.width - 60f),
                        sky.y + 24f + i * (sky.height - grassHeight - 60f) / 6f, 54f, 4f), new Color(1f, 1f, 1f, 0.5f));
                }
            }

            float frogX = AtX(game.X);
            if (gliding)
            {
                // The sky is split at the frog: a tap to its left sends Option 1, a tap to its
                // right Option 2. Max(1, …) keeps each zone at least a pixel wide when the frog is
                // at an edge.
                Tap(new Rect(sky.x, sky.y, Mathf.Max(1f, frogX - sky.x), sky.height), new TapAction { Option = 1 });
                Tap(new Rect(frogX, sky.y, Mathf.Max(1f, sky.xMax - frogX), sky.height), new TapAction { Option = 2 });
            }

            // The frog is 10% of the sky's height, held between 30 and 56 pixels.
            float frog = Mathf.Clamp(sky.height * 0.1f, 30f, 56f);
            float top = sky.y + frog * 2.4f;
            // Height 0 rests the frog on the ribbon and height 1 puts it near the top; Mathf.Lerp
            // clamps the fraction to that range.
            float frogY = Mathf.Lerp(line - frog * 0.5f, top, (float)game.Height);
            if (gliding && game.Moving)
            {
                // A dotted drop line runs from below the frog to the ribbon at the column under
                // it, every 16 pixels.
                for (float dotY = frogY + frog; dotY < line - 8f; dotY += 16f)
                    Dot(new Rect(AtX(under) - 3f, dotY, 6f, 6f), new Color(1f, 1f, 1f, 0.55f));
            }
            // The canopy only shows while the frog is still off the ground (height above 0.02).
            if (game.Height > 0.02)
            {
                Rect canopy = new Rect(frogX - frog * 1.1f, frogY - frog * 2.1f, frog * 2.2f, frog * 1.1f);
                Dot(canopy, new Color(0.95f, 0.4f, 0.36f));
                // Painting a sky-coloured bar over the lower half of the red dot leaves a dome;
                // the white stripe at 192 is halved the same way at 193.
                Bar(new Rect(canopy.x, canopy.center.y, canopy.width, canopy.height / 2f + 2f), GlideSky);
                Dot(new Rect(canopy.center.x - canopy.width * 0.17f, canopy.y, canopy.width * 0.34f, canopy.height), Color.white);
                Bar(new Rect(canopy.center.x - canopy.width * 0.17f, canopy.center.y, canopy.width * 0.34f, canopy.height / 2f + 2f), GlideSky);
                // The two strings run from the canopy's middle height down to the frog's centre.
                Bar(new Rect(frogX - frog * 0.95f, canopy.center.y, 2f, frogY - canopy.center.y), CellInk);
                Bar(new Rect(frogX + frog * 0.95f - 2f, canopy.center.y, 2f, frogY - canopy.center.y), CellInk);
            }

            Rect head = new Rect(frogX - frog / 2f, frogY - frog / 2f, frog, frog);
            // The head colour follows the outcome: Wrong after a splash, Done after a landing,
            // otherwise the frog green.
            Dot(head, splashed ? Wrong : landed ? Done : GlideFrog);
            // The eyes sit on the head's upper edge, each a white dot with a smaller ink pupil.
            Dot(new Rect(head.x + frog * 0.08f, head.y - frog * 0.12f, frog * 0.34f, frog * 0.34f), Color.white);
            Dot(new Rect(head.xMax - frog * 0.42f, head.y - frog * 0.12f, frog * 0.34f, frog * 0.34f), Color.white);
            Dot(new Rect(head.x + frog * 0.19f, head.y - frog * 0.02f, frog * 0.14f, frog * 0.14f), CellInk);
            Dot(new Rect(head.xMax - frog * 0.31f, head.y - frog * 0.02f, frog * 0.14f, frog * 0.14f), CellInk);
            Bar(new Rect(head.x + frog * 0.28f, head.y + frog * 0.62f, frog * 0.44f, 3f), CellInk);
        }

        /// <summary>
        /// The glide scene: the ask on a wooden sign, the row of tick posts with their labels,
        /// and the frog floating down on a parachute, landing, or splashing. Falls back to the
        /// plain drawing when the art isn't there.
        /// </summary>
        private void DrawGlide(Rect body, GlideGame game, ActivityController activity)
        {
            // The art scene is used only if the backdrop draws and the parachute sprite exists.
            // Because of &&, the sprite is not looked up when the backdrop fails.
            bool art = MiniBackdrop(body, GlideArt, "background") && MiniArt.Get(GlideArt, "frog_parachute") != null;
            // Status and progress are drawn before the early return, so they still show while
            // waiting and when done.
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            SpotRound round = game.Round;
            if (round == null || game.Target == null
                || game.Current == GlideGame.Step.Waiting || game.Current == GlideGame.Step.Done)
                return;
            if (!art)
            {
                DrawGlidePlain(body, game);
                return;
            }

            // A step change is seen once: the new step and its start time are stored, the step's
            // sound plays, and entering a fall clears leftover particles.
            if (game.Current != _glideSeen)
            {
                _glideSeen = game.Current;
                _glideSeenAt = Time.unscaledTime;
                if (game.Current == GlideGame.Step.Right)
                    ArtSound.Play("fx.boing", 0.8f, 1.1f, 0.06f);
                if (game.Current == GlideGame.Step.Wrong)
                    ArtSound.Play("fx.splash", 0.9f, 0.85f, 0.06f);
                if (game.Current == GlideGame.Step.Falling)
                    ClearBits();
            }

            float now = Time.unscaledTime;
            // Time since the current step began; it drives every timed effect below (wobbles,
            // hops, shake and the flag growing).
            float since = now - _glideSeenAt;
            bool gliding = game.Current == GlideGame.Step.Falling;
            bool splashed = game.Current == GlideGame.Step.Wrong;
            bool landed = game.Current == GlideGame.Step.Right;

            float y = body.y + 74f;
            string ask = _text.Format("glide.ask", new object[] { game.Target.Name });
            // The sign is capped at 1000 pixels wide and centred in the body.
            float signWidth = Mathf.Min(1000f, body.width - 60f);
            Rect sign = new Rect(body.center.x - signWidth / 2f, y, signWidth, 76f);
            WoodSign(sign, ask, 38);
            y = sign.yMax + 10f;

            string help = gliding && !game.Moving ? _text.Get(TouchControls.Live ? "glide.go.touch" : "glide.go")
                : gliding && game.Wind != 0d ? _text.Get("glide.wind")
                : _text.Get(TouchControls.Live ? "glide.turn.touch" : "glide.turn");
            GUIStyle helpStyle = new GUIStyle(_small) { alignment = TextAnchor.MiddleCenter, fontSize = 26, wordWrap = _upright };
            helpStyle.normal.textColor = Color.white;
            // In the wide layout the hint box shrinks to its text plus 48 pixels of padding, but
            // never past the sign's width.
            float helpWidth = _upright ? sign.width : Mathf.Min(sign.width, helpStyle.CalcSize(new GUIContent(help)).x + 48f);
            Rect helpBox = new Rect(body.center.x - helpWidth / 2f, y, helpWidth, _upright ? 64f : 38f);
            Panel(helpBox, new Color(0.08f, 0.2f, 0.35f, 0.6f), false);
            UiText.Label(helpBox, help, FitStyle(helpStyle, help, helpBox));
            y = helpBox.yMax + 6f;

            float ground = SceneY(body, GlideGrassTop);
            float bottom = body.yMax;
            // The scene's grass height is clamped to at least 160 pixels below the hint and at
            // least 90 above the bottom.
            ground = Mathf.Clamp(ground, y + 160f, bottom - 90f);
            Rect sky = new Rect(body.x, y, body.width, bottom - y);
            // The post line sits below the grass top by 30% of the remaining depth, at most 40
            // pixels.
            float line = ground + Mathf.Min(40f, (bottom - ground) * 0.3f);
            // The cloud band stops 40 pixels above the grass but keeps at least 60 pixels of
            // height.
            DrawGlideClouds(new Rect(sky.x, sky.y, sky.width, Mathf.Max(60f, ground - sky.y - 40f)), now);

            int columns = round.Columns;
            float margin = Mathf.Max(40f, sky.width * 0.06f);
            float gap = (sky.width - 2f * margin) / Mathf.Max(1, columns - 1);
            float AtX(double mark) => sky.x + margin + (float)mark * gap;

            bool windy = gliding && game.Moving && game.Wind != 0d;
            // The whoosh plays only on the frame the wind starts. _glideWindy keeps last frame's
            // value so the sound does not repeat.
            if (windy && !_glideWindy)
                ArtSound.Play("fx.whoosh", 0.6f, 0.8f, 0.5f);
            _glideWindy = windy;
            if (windy)
                DrawGlideWind(sky, ground, (float)game.Wind, now);

            // The rail overhangs each end tick by 10 pixels.
            Panel(new Rect(AtX(0d) - 10f, line - 5f, (columns - 1) * gap + 20f, 10f), new Color(0.45f, 0.26f, 0.12f, 0.95f), false);

            int labelled = 0;
            for (int i = 0; i < columns; i++)
            {
                if (!string.IsNullOrEmpty(round.ColumnLabels[i]))
                    labelled++;
            }
            // Same per-label room and shrink rule as the plain scene, but measured with the title
            // style, and the result is passed as a size to OutlinedLabel.
            float labelWidth = (columns - 1) * gap / Mathf.Max(1, labelled - 1);
            int labelSize = 30;
            GUIStyle measure = new GUIStyle(_resultTitle) { fontSize = labelSize };
            float widest = 0f;
            for (int i = 0; i < columns; i++)
            {
                if (!string.IsNullOrEmpty(round.ColumnLabels[i]))
                    widest = Mathf.Max(widest, measure.CalcSize(new GUIContent(round.ColumnLabels[i])).x);
            }
            while (labelSize > 16 && widest * labelSize / 30f > labelWidth - 8f)
                labelSize -= 2;

            Texture2D post = MiniArt.Get(GlideArt, "tick_post");
            int under = game.Under;
            // A tock plays each time the column under a moving frog changes, pitched 3% higher per
            // column. -1 outside a fall means the first reading of a new fall only sets a
            // baseline.
            if (gliding && game.Moving && under != _glideUnder && _glideUnder >= 0)
                ArtSound.Play("fx.tock", 0.35f, 1f + 0.03f * under, 0.08f);
            _glideUnder = gliding ? under : -1;

            // Posts are 1.1 times the tick gap, held between 34 and 64 pixels; a 90-pixel gap
            // gives 64 and a 40-pixel gap gives 44.
            float postHeight = Mathf.Clamp(gap * 1.1f, 34f, 64f);
            for (int i = 0; i < columns; i++)
            {
                string name = round.ColumnLabels[i];
                bool named = !string.IsNullOrEmpty(name);
                float x = AtX(i);
                bool target = (landed || splashed) && i == game.Target.Cell;
                bool missed = splashed && i == game.Mistake;
                bool passing = gliding && game.Moving && i == under;
                // Unlabelled posts are 62% as tall. The target and the passed post grow 15%; the
                // passed post also pulses 5%, and the target wobbles by up to 25% with time since
                // the reveal.
                float height = named ? postHeight : postHeight * 0.62f;
                if (target || passing) height *= 1.15f;
                if (passing) height *= 1f + 0.05f * Mathf.Sin(now * 10f);
                if (target) height *= 1f + 0.25f * Wobble(since, 3f, 5f);
                // The width keeps the post sprite's aspect ratio, or uses 0.4 of the height if the
                // sprite is missing.
                float width = post != null ? height * post.width / post.height : height * 0.4f;
                // A pulsing gold glow dot is drawn behind the target post before the post itself.
                if (target)
                    Dot(new Rect(x - height * 0.6f, line - height * 0.75f, height * 1.2f, height * 1.2f),
                        new Color(1f, 0.9f, 0.3f, 0.45f + 0.2f * Mathf.Sin(now * 6f)));
                Color tint = target ? (landed ? new Color(0.75f, 1f, 0.7f) : new Color(1f, 0.92f, 0.5f))
                    : missed ? new Color(1f, 0.55f, 0.5f)
                    : passing ? new Color(1f, 0.95f, 0.6f)
                    : Color.white;
                // The post's bottom fifth sits below the line, so it looks planted in the ground.
                ArtSprite(new Rect(x - width / 2f, line + height * 0.2f - height, width, height), post, tint);
                if (named)
                    OutlinedLabel(new Rect(x - labelWidth / 2f, line + 6f, labelWidth, Mathf.Min(labelSize * 1.5f, Mathf.Max(30f, bottom - line - 6f))),
                        name, labelSize, target ? Sun : Color.white);
            }

            float frogX = AtX(game.X);
            if (gliding)
            {
                Tap(new Rect(sky.x, sky.y, Mathf.Max(1f, frogX - sky.x), sky.height), new TapAction { Option = 1 });
                Tap(new Rect(frogX, sky.y, Mathf.Max(1f, sky.xMax - frogX), sky.height), new TapAction { Option = 2 });
            }

            Texture2D parachute = MiniArt.Get(GlideArt, "frog_parachute");
            // The frog sprite is half the distance from sky top to ground, held between 110 and
            // 230 pixels.
            float frogSize = Mathf.Clamp((ground - sky.y) * 0.5f, 110f, 230f);
            float top = sky.y + frogSize + 6f;
            // frogY is the sprite's bottom edge. At height 1 the whole sprite fits just below the
            // sky top; at height 0 it rests 4 pixels above the line.
            float frogY = Mathf.Lerp(line - 4f, top, (float)game.Height);
            // The parachute stays drawn while falling or while still above 0.02 height, so a
            // landed or splashed pose replaces it only on the ground.
            if (gliding || game.Height > 0.02)
            {
                if (gliding && game.Moving)
                {
                    for (float dotY = frogY + 10f; dotY < line - postHeight * 0.9f; dotY += 18f)
                        Dot(new Rect(AtX(under) - 4f, dotY, 8f, 8f), new Color(1f, 1f, 1f, 0.7f));
                }
                // Swing frames are used only when at least four frog_glide frames exist; otherwise
                // the parachute sprite is used, which the art check at the top guarantees.
                Texture2D swing = ArtFrameCount(GlideArt, "frog_glide") >= 4 ? GlideSwingFrame(now) : null;
                Texture2D drawn = swing ?? parachute;
                float width = frogSize * drawn.width / drawn.height;
                // The sway is 3 with swing frames or 5 with the still sprite, plus 10 per unit of
                // wind, so the frog leans with the wind. It turns about a point 15% down from the
                // sprite's top.
                float tilt = Mathf.Sin(now * 1.7f) * (swing != null ? 3f : 5f) + (float)game.Wind * 10f;
                float bob = Mathf.Sin(now * 2.3f) * 4f;
                Rect frog = new Rect(frogX - width / 2f, frogY - frogSize + bob, width, frogSize);
                ArtSpriteTurned(frog, drawn, new Vector2(frog.center.x, frog.y + frogSize * 0.15f), tilt, Color.white);
            }
            else if (landed)
            {
                Texture2D still = MiniArt.Get(GlideArt, "frog_landed");
                float size = Mathf.Clamp(frogSize * 0.75f, 90f, 170f);
                float x = AtX(game.Target.Cell);
                // The feet sit 10% of the sprite's size below the line.
                float feet = line + size * 0.1f;
                // Once is keyed by the step's start time, so the dust burst fires once per
                // landing.
                if (Once("glide.land", _glideSeenAt))
                    Burst(Bits.Dust, new Vector2(x, feet - 4f), 10, size * 0.18f, new Color(0.85f, 0.78f, 0.6f), 1f);
                Texture2D frame = ArtFrame(GlideArt, "frog_land", since, 10f, false);
                if (frame != null)
                {
                    float height = size * 1.05f;
                    float width = height * frame.width / frame.height;
                    // Small hops follow only after the landing animation has finished. Their
                    // height fades to zero by 1.6 s; at since 1.0 the factor is 0.6.
                    float hop = !ArtFramePlaying(GlideArt, "frog_land", since, 10f)
                        ? Mathf.Abs(Mathf.Sin((since - 0.4f) * 7f)) * 14f * Mathf.Clamp01(1.6f - since)
                        : 0f;
                    ArtSprite(new Rect(x - width / 2f, feet - height - hop, width, height), frame, Color.white);
                }
                else
                {
                    // Without the animation strip, hops fade out over 1.2 s, and the sprite
                    // squashes wider and shorter by the same amount about its feet.
                    float hop = Mathf.Abs(Mathf.Sin(since * 9f)) * 18f * Mathf.Clamp01(1f - since / 1.2f);
                    float squash = 0.18f * Wobble(since, 4f, 6f);
                    ArtSquash(new Rect(x - size / 2f, feet - size - hop, size, size), still, new Vector2(x, feet - hop),
                        1f + squash, 1f - squash, 0f, Color.white);
                }
                StarBurst(new Vector2(x, line - size * 0.5f), size * 0.9f, since, 1f, Sun);
            }
            else if (splashed)
            {
                Texture2D fallen = MiniArt.Get(GlideArt, "frog_fallen");
                float width = Mathf.Clamp(frogSize * 0.8f, 100f, 180f);
                float height = fallen != null ? width * fallen.height / fallen.width : width;
                // The first 0.4 s shake the fallen frog sideways, by up to 8 pixels, decaying
                // linearly to zero.
                float shake = since < 0.4f ? Mathf.Sin(since * 50f) * 8f * (1f - since / 0.4f) : 0f;
                ArtSprite(new Rect(frogX - width / 2f + shake, line + height * 0.15f - height, width, height), fallen, Color.white);
                if (Once("glide.splash", _glideSeenAt))
                    Burst(Bits.Drops, new Vector2(frogX, line - height * 0.1f), 14, Mathf.Max(8f, width * 0.07f), new Color(0.45f, 0.7f, 0.95f), 1.2f);

                // After a splash the goal column is marked with a flag or a star and the target's
                // name, showing where the frog should have landed.
                float goalX = AtX(game.Target.Cell);
                Texture2D flag = MiniArt.Get(GlideArt, "goal_flag");
                if (flag != null)
                {
                    // The flag grows from nothing to full height over the first quarter second.
                    float flagHeight = Mathf.Clamp(postHeight * 2.4f, 80f, 150f) * Mathf.Clamp01(since / 0.25f);
                    float flagWidth = flagHeight * flag.width / flag.height;
                    // The flag is offset so only 30% of its width lies left of the goal column,
                    // keeping its pole near the tick.
                    ArtSprite(new Rect(goalX - flagWidth * 0.3f, line + flagHeight * 0.08f - flagHeight, flagWidth, flagHeight), flag, Color.white);
                    OutlinedLabel(new Rect(goalX - 120f, line - flagHeight - 50f, 240f, 46f), game.Target.Name, 32, Sun);
                }
                else
                {
                    float starBase = Mathf.Clamp(postHeight * 0.9f, 30f, 56f);
                    float pulse = 1f + 0.12f * Mathf.Sin(now * 6f);
                    float star = starBase * pulse;
                    Color tint = GUI.color;
                    // The fallback star is drawn only on Repaint, in Sun with the caller's alpha,
                    // and the colour is restored straight after.
                    if (Event.current.type == EventType.Repaint)
                    {
                        GUI.color = new Color(Sun.r, Sun.g, Sun.b, tint.a);
                        GUI.DrawTexture(new Rect(goalX - star / 2f, line - postHeight * 1.3f - star, star, star), StarTexture());
                        GUI.color = tint;
                    }
                    OutlinedLabel(new Rect(goalX - 120f, line - postHeight * 1.3f - star - 50f, 240f, 46f), game.Target.Name, 32, Sun);
                }
            }

            // Particles are drawn last, so dust and drops sit over the frog and posts.
            DrawBits();
        }

        /// <summary>The frog's swing under the parachute, with a kick of its legs every few seconds.</summary>
        private Texture2D GlideSwingFrame(float now)
        {
            // Each 4.3-second cycle starts with a 0.35-second kick.
            bool kicking = Mathf.Repeat(now, 4.3f) < 0.35f;
            // Keying Once by the cycle index plays the flap sound once per kick; at now = 8.7 the
            // cycle is 2, 0.1 s into its kick.
            if (kicking && Once("glide.kick", Mathf.Floor(now / 4.3f)))
                ArtSound.Play("fx.flap", 0.3f, 1.2f, 0.3f);
            int frame = Mathf.FloorToInt(now * 6f) % 4;
            // Outside a kick, frames run 0, 1, 2, 1 at six a second, so the swing ping-pongs;
            // frame 3 is kept for the kick.
            int shown = kicking ? 3 : frame == 3 ? 1 : frame;
            return MiniArt.Get(GlideArt, "anim/frog_glide_" + shown);
        }

        /// <summary>Clouds drifting across the sky, fading out at its edges.</summary>
        private void DrawGlideClouds(Rect sky, float now)
        {
            string[] names = { "cloud_big", "cloud_small", "cloud_long" };
            float[] speeds = { 14f, 22f, 9f };
            float[] heights = { 0.15f, 0.45f, 0.75f };
            float[] widths = { 0.16f, 0.1f, 0.2f };
            for (int i = 0; i < names.Length; i++)
            {
                Texture2D cloud = MiniArt.Get(GlideArt, names[i]);
                if (cloud == null) continue;
                // Each cloud's width is a fraction of the sky, held between 90 and 300 pixels, and
                // its height keeps the sprite's aspect ratio.
                float width = Mathf.Clamp(sky.width * widths[i], 90f, 300f);
                float height = width * cloud.height / cloud.width;
                // The span includes the cloud's width, so a cloud enters fully off the left edge
                // and wraps only after it has left the right edge.
                float span = sky.width + width;
                // Clouds move rightward at their own speeds. The i × 0.37 phase staggers their
                // starting points so they don't travel together.
                float x = sky.x - width + Mathf.Repeat(now * speeds[i] + i * span * 0.37f, span);
                // The height fraction is taken of the room left after the cloud's own height, so a
                // cloud never hangs below the band.
                float y = sky.y + heights[i] * Mathf.Max(0f, sky.height - height);
                float inside = Mathf.Min(x - sky.x, sky.xMax - (x + width));
                // Inside is negative when a cloud overhangs an edge. It fades to nothing once a
                // quarter of it is outside: width 200 with 30 pixels out gives 1 − 30 / 50 = 0.4.
                float fade = inside < 0f ? Mathf.Clamp01(1f + inside / (width * 0.25f)) : 1f;
                if (fade <= 0.02f) continue;
                ArtSprite(new Rect(x, y, width, height), cloud, new Color(1f, 1f, 1f, 0.85f * fade));
            }
        }
    }
}
