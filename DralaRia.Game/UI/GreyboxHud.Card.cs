using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.MiniGames.Games;
using DralaRia.MiniGames.Runtime;
using DralaRia.Progression.Activities;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>
        /// Ten stars radiating out from a centre, growing apart and fading over their life.
        /// </summary>
        private void StarBurst(Vector2 centre, float radius, float age, float life, Color color)
        {
            // Returns early outside Repaint, so layout and input passes draw nothing; an age past
            // life also ends the burst.
            if (age < 0f || age > life || Event.current.type != EventType.Repaint) return;
            float t = age / life;
            Texture2D star = StarTexture();
            Color keep = GUI.color;
            for (int i = 0; i < 10; i++)
            {
                // Ten spokes 36° apart, each pushed 0, 12 or 24° off by i % 3 so the ring looks
                // uneven.
                float angle = (i * 36f + i % 3 * 12f) * Mathf.Deg2Rad;
                // The reach grows from 0.55 to 1.15 of the radius as t goes 0 to 1; odd-numbered
                // stars travel 80% as far.
                float reach = radius * (0.55f + 0.6f * Ease(t)) * (i % 2 == 0 ? 1f : 0.8f);
                Vector2 pos = centre + new Vector2(Mathf.Sin(angle), -Mathf.Cos(angle)) * reach;
                float size = radius * (i % 2 == 0 ? 0.2f : 0.13f) * (1f - 0.5f * t);
                GUI.color = new Color(color.r, color.g, color.b, (1f - t) * keep.a);
                GUI.DrawTexture(new Rect(pos.x - size / 2f, pos.y - size / 2f, size, size), star);
            }
            GUI.color = keep;
        }

        /// <summary>
        /// Hides the OS cursor on Repaint while the art cursor stands in for it, and shows it again
        /// when asked; a locked cursor is left alone.
        /// </summary>
        private void HideArtCursor(bool hide)
        {
            // Cursor state is only touched on Repaint, so the layout pass in the same frame cannot
            // flip it twice. A locked cursor is left as the lock set it.
            if (Event.current.type != EventType.Repaint || Cursor.lockState == CursorLockMode.Locked) return;
            if (hide)
            {
                Cursor.visible = false;
                _artCursorHidden = true;
                // The frame is recorded so RestoreArtCursor can tell that the hiding has stopped.
                _artCursorFrame = Time.frameCount;
            }
            else if (_artCursorHidden)
            {
                Cursor.visible = true;
                _artCursorHidden = false;
            }
        }

        /// <summary>Puts the OS cursor back once nothing has hidden it for more than two frames.</summary>
        private void RestoreArtCursor()
        {
            // The gap allows up to two frames without a hide call, so one frame with no repaint
            // does not make the OS cursor flicker back.
            if (!_artCursorHidden || Time.frameCount - _artCursorFrame <= 2) return;
            _artCursorHidden = false;
            if (Cursor.lockState != CursorLockMode.Locked) Cursor.visible = true;
        }

        /// <summary>
        /// The interior's accent for the card, from the themes parsed lazily out of the content
        /// resource; a room without an entry (or bad content) gets the sun colour.
        /// </summary>
        private Color CardAccent(string place)
        {
            if (_cardThemes == null)
            {
                // Starting with Empty means a missing resource or a format error is tried once,
                // not on every call, and Find still has something to search.
                _cardThemes = InteriorThemeCatalog.Empty;
                var text = Resources.Load<TextAsset>(InteriorThemesResource);
                if (text != null)
                {
                    try { _cardThemes = InteriorThemeLoader.Load(text.text); }
                    catch (System.FormatException e) { Debug.LogError("[DralaRia] " + InteriorThemesResource + ": " + e.Message); }
                }
            }

            InteriorRoom room = _cardThemes.Find(place);
            return room != null && !string.IsNullOrEmpty(room.Accent) && ColorUtility.TryParseHtmlString(room.Accent, out Color accent)
                ? accent : Sun;
        }

        /// <summary>
        /// The tag style for an accent: the normal tag on a light accent, a white-text copy of it
        /// on a dark one.
        /// </summary>
        private GUIStyle TagStyle(Color accent)
        {
            // Rec. 709 luma weights; a light accent above 0.5 keeps the normal tag text, anything
            // darker gets white text.
            float luminance = 0.2126f * accent.r + 0.7152f * accent.g + 0.0722f * accent.b;
            if (luminance > 0.5f) return _tag;
            if (_tagLight == null)
            {
                _tagLight = new GUIStyle(_tag);
                _tagLight.normal.textColor = Color.white;
            }
            return _tagLight;
        }

        /// <summary>
        /// The interior's own doodle list, or null when none is authored (these go in the
        /// <c>interior_themes</c> content, not an array here).
        /// </summary>
        private List<string> CardDoodles(string place)
        {
            // Called only for its side effect: it makes sure _cardThemes has been loaded before
            // Find.
            CardAccent(place);
            return _cardThemes.Find(place)?.Doodles;
        }

        /// <summary>
        /// The card's ink: the accent blended into a dark blue with its brightness capped, so a
        /// dark and a bright accent land on a similarly dark board.
        /// </summary>
        private static Color CardColour(Color accent)
        {
            Color c = Color.Lerp(new Color(0.12f, 0.12f, 0.26f), accent, 0.6f);
            float luminance = 0.2126f * c.r + 0.7152f * c.g + 0.0722f * c.b;
            // Scaling all channels by 0.25 / luminance keeps the hue and caps the brightness at
            // 0.25; e.g. luminance 0.5 halves every channel.
            if (luminance > 0.25f) c = new Color(c.r * 0.25f / luminance, c.g * 0.25f / luminance, c.b * 0.25f / luminance);
            return new Color(c.r, c.g, c.b, 0.96f);
        }

        /// <summary>
        /// A puzzle card: a dark sheet in the accent's colour with a soft glow, doodles or a dotted
        /// paper behind the type, an accent band along the top and a thin accent line along the
        /// bottom, and lights chasing round its border.
        /// </summary>
        private void DrawCard(Rect card, Color accent, string place)
        {
            Panel(card, CardColour(accent), shadow: true);

            // Panel draws in every event pass, but the texture work below only makes sense on
            // Repaint.
            if (Event.current.type != EventType.Repaint) return;

            // Paper behind the type, one step inside the card's own frame: a roomed card gets its
            // doodles, and the plain dot grid is the fallback for a puzzle that has no room of its own.
            Color keep = GUI.color;
            // The caller's alpha, for example during a fade, is carried into every layer so the
            // whole card fades together.
            float mute = keep.a;
            Rect inner = new(card.x + 18f, card.y + 18f, card.width - 36f, card.height - 36f);
            GUI.color = new Color(1f, 1f, 1f, 0.16f * mute);
            GUI.DrawTexture(new Rect(card.x + 10f, card.y + 10f, card.width - 20f, card.height * 0.5f), CardGlow());
            var doodles = CardDoodles(place);
            if (doodles != null && doodles.Count > 0)
            {
                DrawDoodles(inner, doodles, mute);
            }
            else
            {
                GUI.color = new Color(accent.r, accent.g, accent.b, 0.1f * mute);
                // Texture coordinates above 1 tile the Repeat-wrapped dot texture once every 48
                // px; e.g. a 480 px wide area shows 10 dots across.
                GUI.DrawTextureWithTexCoords(inner, CardDots(), new Rect(0f, 0f, inner.width / 48f, inner.height / 48f));
            }

            // An accent band across the top and a thin accent line along the bottom.
            GUI.color = keep;
            Panel(new Rect(card.x, card.y, card.width, 14f), accent);
            Panel(new Rect(card.x + 24f, card.yMax - 8f, card.width - 48f, 6f), new Color(accent.r, accent.g, accent.b, 0.7f));

            // Lights chasing round the card's border.
            DrawChaseLights(card, accent, mute);
        }

        /// <summary>
        /// The interior's doodles laid out in staggered rows that scroll slowly upward, each one
        /// sized, nudged and tilted by a fixed per-slot hash.
        /// </summary>
        private void DrawDoodles(Rect inner, List<string> doodles, float alpha)
        {
            const float cell = 150f;
            // The scroll offset wraps at one cell, so the row stagger and hashes line up again
            // with no jump; at 7 px/s that happens every ~21 s.
            float scroll = Time.unscaledTime * 7f % cell;
            GUI.BeginClip(inner);
            int columns = Mathf.CeilToInt(inner.width / cell) + 1;
            // Two extra rows and one extra column cover the space the scroll and the half-cell
            // stagger of odd rows uncover.
            int rows = Mathf.CeilToInt(inner.height / cell) + 2;
            GUI.color = new Color(1f, 1f, 1f, 0.13f * alpha);
            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    int seed = row * 31 + column * 7;
                    // The modulo cycles through any number of doodles; the caller guarantees there
                    // is at least one.
                    Texture2D icon = HudIcons.Get(doodles[(row * 3 + column) % doodles.Count]);
                    if (icon == null) continue;
                    float size = 64f + Hash01(seed) * 26f;
                    float x = column * cell + row % 2 * cell / 2f + Hash01(seed + 1) * 30f - 15f;
                    float y = row * cell - scroll + Hash01(seed + 2) * 30f - 75f;
                    var spot = new Rect(x - size / 2f, y - size / 2f, size, size);
                    // The matrix is saved and put back for each icon, because RotateAroundPivot
                    // adds to the current matrix and the tilts would pile up.
                    var keepMatrix = GUI.matrix;
                    GUIUtility.RotateAroundPivot(Hash01(seed + 3) * 50f - 25f, spot.center);
                    GUI.DrawTexture(spot, icon);
                    GUI.matrix = keepMatrix;
                }
            }
            GUI.EndClip();
        }

        /// <summary>Lights round the card's border, alternating a warm lamp colour and a pale
        /// accent, with a brightness wave travelling along them.</summary>
        private void DrawChaseLights(Rect card, Color accent, float mute)
        {
            if (_circleTexture == null) return;

            const float step = 38f;     // spacing between lights
            const float lead = 30f;     // inset from the corners
            Color lamp = new(1f, 0.88f, 0.45f);
            Color hue = Color.Lerp(accent, Color.white, 0.55f);
            // At least one gap per side, so a card narrower than the two insets does not divide by
            // zero.
            int across = Mathf.Max(1, Mathf.FloorToInt((card.width - lead * 2f) / step));
            int down = Mathf.Max(1, Mathf.FloorToInt((card.height - lead * 2f) / step));

            var path = new List<Vector2>();
            // Top and bottom runs include both corner points; the side runs skip their ends so the
            // corners are not drawn twice.
            for (int i = 0; i <= across; i++) path.Add(new Vector2(card.x + lead + i * (card.width - lead * 2f) / across, card.y + 9f + 10f));
            for (int j = 1; j < down; j++) path.Add(new Vector2(card.xMax - 9f, card.y + lead + j * (card.height - lead * 2f) / down));
            for (int i = across; i >= 0; i--) path.Add(new Vector2(card.x + lead + i * (card.width - lead * 2f) / across, card.yMax - 9f));
            for (int j = down - 1; j > 0; j--) path.Add(new Vector2(card.x + 9f, card.y + lead + j * (card.height - lead * 2f) / down));

            const float dotSize = 9f;
            float phase = Time.unscaledTime * 5f;   // the wave's speed along the path
            for (int i = 0; i < path.Count; i++)
            {
                // A sharpened sine wave runs along the path.
                float lit = 0.3f + 0.7f * Mathf.Pow(Mathf.Max(0f, Mathf.Sin(i * 0.45f - phase)), 3f);
                Color c = i % 2 == 0 ? lamp : hue;
                GUI.color = new Color(c.r, c.g, c.b, lit * mute);
                GUI.DrawTexture(new Rect(path[i].x - dotSize / 2f, path[i].y - dotSize / 2f, dotSize, dotSize), _circleTexture);
            }
            GUI.color = new Color(1f, 1f, 1f, mute);   // back to what the rest of this repaint expects
        }

        /// <summary>The card's one soft light: a 1×64 white gradient, made once and tinted by
        /// GUI.color at the draw.</summary>
        private Texture2D CardGlow()
        {
            if (_cardGlow != null) return _cardGlow;

            _cardGlow = new Texture2D(1, 64, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave, wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            for (int y = 0; y < 64; y++)
            {
                // SmoothStep then squaring gives alpha 0 at row 0 and 1 at row 63, with a slow
                // start.
                float light = Mathf.SmoothStep(0f, 1f, y / 63f);
                _cardGlow.SetPixel(0, y, new Color(1f, 1f, 1f, light * light));
            }
            _cardGlow.Apply();
            return _cardGlow;
        }

        /// <summary>
        /// Three stars above the result banner: the earned ones pop in gold one after another,
        /// the rest stay faint.
        /// </summary>
        private void DrawResultStars(Rect banner, int correct, int steps, int needed, bool passed)
        {
            // A failed or empty run shows no stars at all.
            if (!passed || steps <= 0) return;
            int stars = ActivityStanding.StarsFor(correct, steps, needed, passed: true);
            float age = Time.time - _confettiAt;
            for (int i = 0; i < 3; i++)
            {
                // A small overshoot as each earned star lands.
                float popped = Mathf.Clamp01((age - 0.15f - i * 0.18f) / 0.25f);
                float scale = i < stars ? Mathf.Lerp(0.2f, 1f, Ease(popped)) * (1f + 0.15f * Mathf.Sin(popped * Mathf.PI)) : 0.8f;
                float size = 74f * scale;
                Vector2 where = new Vector2(banner.center.x + (i - 1) * 92f, banner.y - 44f + (i == 1 ? -16f : 0f));
                Color keep = GUI.color;
                GUI.color = i < stars
                    ? new Color(1f, 0.84f, 0.25f, keep.a * (popped > 0f ? 1f : 0f))
                    : new Color(1f, 1f, 1f, 0.22f * keep.a);
                if (Event.current.type == EventType.Repaint)
                    GUI.DrawTexture(new Rect(where.x - size / 2f, where.y - size / 2f, size, size), StarTexture());
                GUI.color = keep;
            }
        }

        /// <summary>Confetti over the card once the session has passed, timed from the moment
        /// this session's result first shows.</summary>
        private void DrawConfetti(Rect card, ActivityController activity)
        {
            // The session's hash is part of the key, so a replay of the same activity counts as
            // new and its confetti starts over.
            string key = activity.Session.Definition.Id + "@" + activity.Session.GetHashCode();
            if (_confettiFor != key)
            {
                _confettiFor = key;
                _confettiAt = Time.time;
            }
            // The key and start time are updated before the pass check, so the clock starts when
            // the result first shows even if that frame has not passed yet.
            if (!activity.Session.Game.Passed) return;

            DrawConfettiPieces(card, Time.time - _confettiAt);
        }

        private void DrawConfettiPieces(Rect card, float age)
        {
            if (Event.current.type != EventType.Repaint || age < 0f || age > 4f) return;
            Color keep = GUI.color;
            // Alpha holds at 1 until age 3, then fades to 0 at 4; e.g. age 3.5 gives 0.5.
            float alpha = Mathf.Clamp01((4f - age) / 1f); // last second of a four-second burst
            // Fixed pieces (seeded per index, so stable frame to frame): a column x, a start height,
            // a horizontal wobble and a per-piece fall speed.
            for (int i = 0; i < ConfettiCount; i++)
            {
                // Seeded hashes, not System.Random, so the pieces come out the same every time.
                float h1 = Hash01(i * 3 + 1), h2 = Hash01(i * 3 + 2), h3 = Hash01(i * 3 + 3);
                float x = card.x + h1 * card.width + Mathf.Sin(age * (2f + h3 * 3f) + i) * 26f;
                float y = card.y - 40f + age * (220f + h2 * 260f) - h3 * 120f;
                // Pieces are skipped above the card's top edge and below its bottom edge; they
                // start above the card and fall into view at 220 to 480 px/s.
                if (y < card.y - 30f || y > card.yMax) continue;
                var col = PadColors[i % PadColors.Length];
                GUI.color = new Color(col.r, col.g, col.b, alpha * keep.a);
                float tilt = Mathf.Abs(Mathf.Sin(age * (4f + h2 * 5f) + i)); // the piece's flutter
                var piece = new Rect(x, y, 14f, 9f * tilt + 2f);
                var keepMatrix = GUI.matrix;
                GUIUtility.RotateAroundPivot((age * 140f + i * 37f) % 360f, piece.center);
                GUI.DrawTexture(piece, Texture2D.whiteTexture);
                GUI.matrix = keepMatrix;
            }
            GUI.color = keep;
        }

        /// <summary>When a step run reaches its pass mark before its last step: confetti, a PASSED
        /// badge by the card, and for two seconds a banner saying so. Dropping back under the mark
        /// resets it.</summary>
        private void DrawPassedMidRun(Rect card, ActivitySession session)
        {
            if (session.Game is not IStepRun run || session.Game is ReflectionGame) return;
            // A mark of zero means nothing to pass early, and a mark equal to or above the step
            // count can only be met at the end, where the normal result takes over.
            if (run.PassCorrect <= 0 || run.PassCorrect >= run.Steps) return;   // no pass threshold / already complete anyway
            // Falling back under the pass mark forgets this session, so crossing it again restarts
            // the confetti and banner timing from zero.
            if (run.CorrectSteps < run.PassCorrect) { if (_passedRunOf == session) _passedRunOf = null; return; }
            // The start time is taken only on the first frame this session is seen passed;
            // resetting it every frame would keep age at zero and the banner would never fade.
            if (_passedRunOf != session) { _passedRunOf = session; _passedAt = Time.time; }
            float age = Time.time - _passedAt;
            DrawConfettiPieces(card, age);
            // In a race with a rival, a header reaching the middle leaves no room for the badge.
            if (_titleEnd > card.center.x - 120f && _player.Activity.Race != null && _player.Activity.Rival != null) return;

            string badge = _text.Get("minigame.passed.badge");
            float badgeW = _tag.CalcSize(new GUIContent(badge)).x + 56f;
            // When the title runs past the badge's left edge the badge moves down to the card's
            // bottom edge instead of sitting above the card.
            Rect badgeRect = new(card.center.x - badgeW / 2f, _titleEnd > card.center.x - badgeW / 2f - 8f ? card.yMax - 28f : card.y - 28f, badgeW, 56f);
            Panel(badgeRect, Done);
            UiText.Label(badgeRect, badge, TagStyle(Done));
            if (age > PassedMessageSeconds) return;

            float t = Ease(Mathf.Clamp01(age / 0.3f));
            Color keep = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, keep.a * Mathf.Clamp01((PassedMessageSeconds - age) / 0.5f));
            float h = 120f * Mathf.Lerp(0.6f, 1f, t);
            Rect banner = new(card.x + 80f, card.y + 140f, card.width - 160f, h);
            Panel(banner, new Color(0.25f, 0.62f, 0.38f, 0.95f), shadow: true);
            UiText.Label(banner, _text.Get("minigame.passed.now"), _resultTitle);
            GUI.color = keep;
        }

        private static float Hash01(int n)
        {
            // Integer hash: two multiply-xorshift rounds, then the low 16 bits scaled to 0..1, so
            // any seed, negative included, maps to a fixed value in [0, 1]; unchecked lets the
            // multiplies wrap instead of throwing.
            int x = unchecked(n * unchecked((int)0x9E3779B1));
            x = unchecked((x ^ ((int)((uint)x >> 15))) * unchecked((int)0x85EBCA77));
            return (uint)((x ^ ((int)((uint)x >> 13))) & 0xFFFF) / 65535f;
        }

        private Texture2D CardDots()
        {
            if (_cardDots != null) return _cardDots;

            _cardDots = new Texture2D(32, 32, TextureFormat.RGBA32, false)
            {
                hideFlags = HideFlags.HideAndDontSave,
                wrapMode = TextureWrapMode.Repeat,
                filterMode = FilterMode.Bilinear
            };
            var pixels = new Color32[32 * 32];
            for (int y = 0; y < 32; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    // One soft dot at the tile's centre.
                    float d = new Vector2(x + 0.5f - 16f, y + 0.5f - 16f).magnitude;
                    // Alpha is full within 3.5 px of the centre and fades to none at 4.5 px.
                    pixels[y * 32 + x] = new Color32(255, 255, 255, (byte)(Mathf.Clamp01(4.5f - d) * 255f));
                }
            }
            _cardDots.SetPixels32(pixels);
            _cardDots.Apply();
            return _cardDots;
        }

        private Texture2D StarTexture()
        {
            if (_starTexture != null) return _starTexture;
            _starTexture = new Texture2D(96, 96, TextureFormat.RGBA32, false)
            {
                hideFlags = HideFlags.HideAndDontSave,
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };
            var corners = new Vector2[10];
            for (int i = 0; i < 10; i++)
            {
                // Ten points alternating outer (0.48) and inner (0.2) radius, starting at π/2; in
                // texture space y grows upward, so the first point is at the top.
                float angle = Mathf.PI / 2f + i * Mathf.PI / 5f;
                float r = (i % 2 == 0 ? 0.48f : 0.2f) * 96f;
                corners[i] = new Vector2(48f + Mathf.Cos(angle) * r, 48f + Mathf.Sin(angle) * r);
            }
            var pixels = new Color32[96 * 96];
            // 2×2 supersampling per pixel for soft edges.
            for (int y = 0; y < 96; y++)
            {
                for (int x = 0; x < 96; x++)
                {
                    int hits = 0;
                    for (int sy = 0; sy < 2; sy++)
                        for (int sx = 0; sx < 2; sx++)
                            if (InPolygon(new Vector2(x + 0.25f + sx * 0.5f, y + 0.25f + sy * 0.5f), corners)) hits++;
                    // Four samples per pixel give alpha in steps of a quarter: 0, 63, 127, 191,
                    // 255.
                    pixels[y * 96 + x] = new Color32(255, 255, 255, (byte)(hits * 255 / 4));
                }
            }
            _starTexture.SetPixels32(pixels);
            _starTexture.Apply();
            return _starTexture;
        }

        private static bool InPolygon(Vector2 p, Vector2[] polygon)
        {
            bool inside = false;
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                // Even-odd ray casting: each edge crossing the horizontal line through p, to the
                // right of p, flips inside. The first test rules out horizontal edges, so the
                // division never divides by zero.
                if ((polygon[i].y > p.y) != (polygon[j].y > p.y) &&
                    p.x < (polygon[j].x - polygon[i].x) * (p.y - polygon[i].y) / (polygon[j].y - polygon[i].y) + polygon[i].x)
                    inside = !inside;
            }
            return inside;
        }
    }
}
