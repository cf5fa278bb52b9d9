/*
 * Draws the picture half of a question card and a few card helpers in Unity's immediate-mode GUI.
 * DrawPicture switches on the picture kind and hands the picture to a painter. Each painter
 * centres its layout in the given rectangle and draws it through Panel, Bar, Dot, RotatedBar and
 * UiText.Label. Visible strings pass through Resolve, which uses a string as a text-table key when
 * the table has it and otherwise shows it literally, and whose format arguments may be keys
 * themselves. Token pictures share DrawToken, which decodes shape and colour through Token and
 * sends the rarer outlines to Shape, where each is rasterised once into a cached alpha texture.
 * Styles are copied before fonts shrink, so the shared base styles keep their sizes.
 */
using DralaRia.Content;
using DralaRia.MiniGames.Questions;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>The optional "why" line under a question, in a muted green box.
        /// Returns the height it needs, 0 when it has nothing to say, so that the caller can
        /// measure it (draw = false) before laying out the rest.</summary>
        private float WhyCard(Rect body, float edge, string key, string[] args, bool upwards, bool draw = true)
        {
            // A null or empty key means there is no why line, so both the measuring and the
            // drawing pass return 0 and the caller reserves no space.
            if (string.IsNullOrEmpty(key)) return 0f;
            string raw = Resolve(key, args);
            // A key that resolves to blank text is treated the same as having no key.
            if (string.IsNullOrWhiteSpace(raw)) return 0f;
            // When the table has a "q.why" entry, the resolved text is inserted into that wrapper;
            // otherwise it is shown bare.
            string why = _text.Has("q.why") ? _text.Format("q.why", raw) : raw;
            // The base style is built from _body once and cached; the per-call copy on the next
            // line is the one whose font shrinks.
            _whyText ??= new GUIStyle(_body) { fontSize = 26, wordWrap = true, alignment = TextAnchor.MiddleCenter };
            GUIStyle style = new GUIStyle(_whyText);
            // Card width is the body width less a 40 margin, capped at 1100: a 1920-wide body
            // gives 1100, an 800-wide body gives 760.
            float width = Mathf.Min(body.width - 40f, 1100f);
            // Long corrections shrink rather than spill.
            GUIContent content = new GUIContent(why);
            while (style.fontSize > 18 && style.CalcHeight(content, width - 40f) > body.height * 0.3f) style.fontSize -= 2;
            // The loop above drops the font by 2 from 26, never below 18, until the text fits 30%
            // of the body height; here the height is also capped at 34% and given 24 of padding.
            // With a 1000-high body and text still 400 high at size 18, the card is 340 + 24 = 364
            // high.
            float height = Mathf.Min(style.CalcHeight(content, width - 40f), body.height * 0.34f) + 24f;
            // The measuring pass returns exactly what the drawing pass returns, the card height
            // plus a 14 gap, so a layout built from the measurement matches the drawing.
            if (!draw) return height + 14f;
            // With upwards, edge is the card's bottom and the card grows up from it; otherwise
            // edge is its top. The card is centred horizontally on body.
            Rect rect = new Rect(body.center.x - width / 2f, upwards ? edge - height : edge, width, height);
            // The fill is the Done colour darkened to 35% brightness at 0.92 alpha.
            Panel(rect, new UnityEngine.Color(Done.r * 0.35f, Done.g * 0.35f, Done.b * 0.35f, 0.92f), true);
            UiText.Label(new Rect(rect.x + 20f, rect.y + 12f, rect.width - 40f, rect.height - 24f), why, style);
            return height + 14f;
        }

        /// <summary>How much of the round is left, as a filled bar.</summary>
        private void TimeBar(Rect rect, float share, UnityEngine.Color color)
        {
            // The faint 12% white track is drawn first so that the fill sits on top of it.
            Panel(rect, new UnityEngine.Color(1f, 1f, 1f, 0.12f), false);
            share = Mathf.Clamp01(share);
            // The fill is at least as wide as the bar is tall, so a small share still shows a
            // square stub. For a 400×20 bar at share 0.02, 8 becomes 20. A share of 0 or less
            // draws no fill.
            if (share > 0f) Panel(new Rect(rect.x, rect.y, Mathf.Max(rect.height, rect.width * share), rect.height), color, false);
        }

        // ------------------------------------------------------------------
        // Formulierungen. Stimmt ein Schluessel nicht, wird der Text selbst angezeigt.
        private string Resolve(string text, string[] args)
        {
            // Null and empty both give an empty string, which WhyCard then treats as having
            // nothing to say.
            if (string.IsNullOrEmpty(text)) return string.Empty;
            // A string the table doesn't know is returned as literal text.
            if (!_text.Has(text)) return text;
            if (args == null || args.Length == 0) return _text.Get(text);
            object[] resolved = new object[args.Length];
            // Each argument is resolved on its own before formatting, so an argument can itself be
            // a key or an "@key".
            for (int i = 0; i < args.Length; i++) resolved[i] = ResolveOption(args[i]);
            return _text.Format(text, resolved);
        }

        /// <summary>
        /// Turns one format argument into its display text.
        /// </summary>
        private string ResolveOption(string option)
        {
            // "@key" always names a table entry; any other option is looked up only when the table has it.
            if (option != null && option.StartsWith("@")) return _text.Get(option.Substring(1));
            // Null stays null, and a string that is not in the table passes through unchanged.
            return option != null && _text.Has(option) ? _text.Get(option) : option;
        }

        // ------------------------------------------------------------------
        // Medien eines Fragebildes.
        private void DrawPicture(Rect area, Picture picture)
        {
            // A null picture, or an area 4 pixels or less in either dimension, draws nothing.
            if (picture == null || area.width <= 4f || area.height <= 4f) return;
            switch (picture.Kind)
            {
                case PictureKind.Text:
                    // The text is resolved, then drawn with a copy of _bigText shrunk by FitStyle
                    // to fit the area.
                    UiText.Label(area, Resolve(picture.Text, picture.TextArgs), FitStyle(_bigText, Resolve(picture.Text, picture.TextArgs), area));
                    break;
                case PictureKind.Lines:
                    DrawLines(area, picture);
                    break;
                case PictureKind.Tokens:
                    DrawTokenRow(area, picture);
                    break;
                case PictureKind.Grid:
                    DrawGrid(area, picture);
                    break;
                case PictureKind.Dots:
                    DrawDots(area, picture);
                    break;
                case PictureKind.NumberLine:
                    DrawNumberLine(area, picture);
                    break;
                case PictureKind.Pie:
                    // Pie and Clock read Values[0] and Values[1], so their pictures need at least
                    // two values: eaten and slices, or hours and minutes.
                    DrawPie(area, picture.Values[0], picture.Values[1]);
                    break;
                case PictureKind.Clock:
                    DrawClock(area, picture.Values[0], picture.Values[1]);
                    break;
                case PictureKind.ColorWord:
                    GUIStyle letterStyle = new GUIStyle(_bigText) { fontSize = 84 };
                    // The ink colour comes from Values[0], clamped into TokenColors, while the
                    // word comes from the text key. Word and ink are chosen separately.
                    letterStyle.normal.textColor = TokenColors[Mathf.Clamp(picture.Values[0], 0, TokenColors.Length - 1)];
                    Rect plate = new Rect(area.center.x - 260f, area.center.y - 80f, 520f, 160f);
                    Panel(plate, new UnityEngine.Color(0.95f, 0.95f, 0.97f), true);
                    // The word is drawn in upper case on a fixed 520×160 light plate centred in
                    // the area.
                    UiText.Label(plate, _text.Get(picture.Text).ToUpperInvariant(), letterStyle);
                    break;
                case PictureKind.Arrows:
                    DrawArrows(area, picture.Values);
                    break;
                case PictureKind.Scales:
                    DrawScales(area, picture.Values);
                    break;
                case PictureKind.Swatches:
                    DrawSwatches(area, picture.Values);
                    break;
                case PictureKind.Flag:
                    // Text "h" gives horizontal stripes; any other text gives vertical ones.
                    DrawFlag(area, picture.Values, picture.Text == "h");
                    break;
                case PictureKind.Speaker:
                    DrawSpeaker(area);
                    break;
                case PictureKind.Row:
                    DrawRow(area, picture);
                    break;
            }
        }

        /// <summary>
        /// Works on a copy and steps the font down by 4 while the text is taller than the area and
        /// the font is above 24. A 60 font can go 60, 56, … down to 24.
        /// </summary>
        private static GUIStyle FitStyle(GUIStyle style, string text, Rect area)
        {
            GUIStyle fitting = new GUIStyle(style);
            while (fitting.fontSize > 24 && fitting.CalcHeight(new GUIContent(text), area.width) > area.height) fitting.fontSize -= 4;
            return fitting;
        }

        /// <summary>A bulleted list of lines on a paper sign.</summary>
        private void DrawLines(Rect area, Picture picture)
        {
            // Each item is a sub-picture whose Text and TextArgs become one bulleted line.
            int count = picture.Items.Count;
            float height = _upright ? 76f : 56f;
            // Row height is 76 upright or 56 otherwise, reduced so that all rows share the area
            // height. With 8 items in a 300-high area, not upright, rows are min(56, 37.5) = 37.5
            // high.
            float itemH = Mathf.Min(height, area.height / Mathf.Max(1, count));
            // The block of rows is centred vertically on the area.
            float top = area.center.y - itemH * count / 2f;
            float width = Mathf.Min(area.width, 860f);
            // The paper extends 20 past the text on each side and 10 above and below; the wood
            // frame drawn next adds 3 more all round.
            Rect sign = new Rect(area.center.x - width / 2f - 20f, top - 10f, width + 40f, itemH * count + 20f);
            Panel(new Rect(sign.x - 3f, sign.y - 3f, sign.width + 6f, sign.height + 6f), new UnityEngine.Color(SignWood.r, SignWood.g, SignWood.b, 0.9f), true);
            Panel(sign, new UnityEngine.Color(SignPaper.r, SignPaper.g, SignPaper.b, 0.97f), false);
            // The base font is half the row height, clamped to 22–36 upright or 22–30 otherwise. A
            // 56 row gives 28; a 37.5 row gives 19, raised to 22.
            GUIStyle lineStyle = new GUIStyle(_lineText) { fontSize = Mathf.Clamp(Mathf.RoundToInt(itemH * 0.5f), 22, _upright ? 36 : 30), wordWrap = true };
            lineStyle.normal.textColor = SignInk;
            for (int i = 0; i < count; i++)
            {
                Picture item = picture.Items[i];
                string line = "• " + Resolve(item.Text, item.TextArgs);
                Rect row = new Rect(sign.x + 18f, top + i * itemH, width + 4f, itemH);
                // Each row shrinks its own copy by 2 down to 18 while the line overflows, so one
                // long line doesn't shrink the others.
                GUIStyle rowStyle = new GUIStyle(lineStyle);
                while (rowStyle.fontSize > 18 && rowStyle.CalcHeight(new GUIContent(line), row.width) > row.height) rowStyle.fontSize -= 2;
                UiText.Label(row, line, rowStyle);
            }
        }

        private void DrawTokenRow(Rect area, Picture picture)
        {
            int[] tokens = picture.Values;
            // A Columns value of 0 or less puts all tokens in one row.
            int columns = picture.Columns > 0 ? picture.Columns : tokens.Length;
            // Rounds up: 7 tokens in 3 columns make 3 rows, the last one partly filled.
            int rows = (tokens.Length + columns - 1) / columns;
            // The square cell is capped at 120 and must fit both the width across all columns and
            // the height across all rows.
            float cell = Mathf.Min(120f, area.width / columns, area.height / rows);
            float left = area.center.x - cell * columns / 2f;
            float top = area.center.y - cell * rows / 2f;
            for (int i = 0; i < tokens.Length; i++)
            {
                Rect rect = new Rect(left + (i % columns) * cell, top + (i / columns) * cell, cell, cell);
                // Only the token at Highlight gets the faint backdrop; an index outside the tokens
                // highlights nothing.
                if (i == picture.Highlight) Panel(new Rect(rect.x + 2f, rect.y + 2f, rect.width - 4f, rect.height - 4f), new UnityEngine.Color(1f, 1f, 1f, 0.2f), false);
                DrawToken(rect, tokens[i]);
            }
        }

        private void DrawGrid(Rect area, Picture picture)
        {
            // Values are stored row by row, Columns wide, and rows is their count divided by
            // Columns.
            int columns = picture.Columns;
            int rows = picture.Values.Length / columns;
            // Labels take one extra cell of room for the letter and number headers.
            int pad = picture.Labels ? 1 : 0;
            // Cells are capped at 100. For example, 8 labelled columns in a 600-wide area give 600
            // / 9 ≈ 66.7.
            float cell = Mathf.Min(100f, area.width / (columns + pad), area.height / (rows + pad));
            // The gap between cells is 6% of the cell, at least 2.
            float gap = Mathf.Max(2f, cell * 0.06f);
            float left = area.center.x - cell * (columns - pad) / 2f;
            float top = area.center.y - cell * (rows - pad) / 2f;
            if (picture.Labels)
            {
                GUIStyle label = new GUIStyle(_cellText) { fontSize = Mathf.RoundToInt(cell * 0.4f) };
                label.normal.textColor = Sun;
                // Column headers A, B, C… go one cell above the grid and row numbers from 1 one
                // cell to its left, in Sun at 40% of the cell.
                for (int i = 0; i < columns; i++) UiText.Label(new Rect(left + i * cell, top - cell, cell, cell), ((char)('A' + i)).ToString(), label);
                for (int j = 0; j < rows; j++) UiText.Label(new Rect(left - cell, top + j * cell, cell, cell), (j + 1).ToString(), label);
            }
            // A dark backdrop reaches 8 beyond the grid on every side.
            Panel(new Rect(left - 8f, top - 8f, columns * cell + 16f, rows * cell + 16f), new UnityEngine.Color(0.12f, 0.14f, 0.28f, 0.85f), true);
            if (picture.Mode == GridMode.Lines)
            {
                // The mirror lines — the figure itself stays out of it, on purpose.
                UnityEngine.Color line = new UnityEngine.Color(0.95f, 0.95f, 1f);
                // Lines mode draws columns + 1 vertical and rows + 1 horizontal lines, then
                // returns before any cell content is drawn.
                for (int i = 0; i <= columns; i++) Bar(new Rect(left + i * cell - 2f, top - 2f, 4f, rows * cell + 4f), line);
                for (int j = 0; j <= rows; j++) Bar(new Rect(left - 2f, top + j * cell - 2f, columns * cell + 4f, 4f), line);
                return;
            }
            // The cell index gives the column as index % columns and the row as index / columns.
            for (int cell_i = 0; cell_i < picture.Values.Length; cell_i++)
            {
                int token = picture.Values[cell_i];
                Rect rect = new Rect(left + (cell_i % columns) * cell + gap / 2f, top + (cell_i / columns) * cell + gap / 2f, cell - gap, cell - gap);
                switch (picture.Mode)
                {
                    case GridMode.Letters:
                    case GridMode.Board:
                    {
                        // A checkerboard: a cell whose column plus row is odd is dark, and the
                        // highlighted cell is painted Sun instead.
                        bool dark = ((cell_i % columns) + (cell_i / columns)) % 2 == 1;
                        Panel(rect, cell_i == picture.Highlight ? Sun : dark ? BoardDark : BoardLight, false);
                        // Board sends every token to DrawToken. Letters sends only -1 there, for
                        // the question mark, and draws positive tokens as letters from
                        // Picture.LetterOf, coloured by Picture.LetterColorOf. A 0 leaves the
                        // square empty.
                        if (picture.Mode == GridMode.Board || token == -1) DrawToken(rect, token == 0 && picture.Mode == GridMode.Letters ? -2 : token);
                        else if (token > 0)
                        {
                            GUIStyle letter = new GUIStyle(_cellText) { fontSize = Mathf.RoundToInt(cell * 0.6f), fontStyle = FontStyle.Bold };
                            letter.normal.textColor = TokenColors[Mathf.Clamp(Picture.LetterColorOf(token), 0, TokenColors.Length - 1)];
                            UiText.Label(rect, Picture.LetterOf(token).ToString(), letter);
                        }
                        break;
                    }
                    case GridMode.Colors:
                        if (token == -1) DrawToken(rect, -1);
                        else
                        {
                            // A positive token n uses TokenColors[(n - 1) % length], so 1 is the
                            // first colour and larger codes wrap round. 0 is a plain Cell, and -1
                            // is a question mark.
                            Panel(rect, token > 0 ? TokenColors[(token - 1) % TokenColors.Length] : Cell, false);
                        }
                        break;
                    case GridMode.Numbers:
                        // In Numbers mode, -1 is a Sun cell showing "?", 0 is a blank light cell,
                        // and any other value shows its number.
                        Panel(rect, token == -1 ? Sun : new UnityEngine.Color(0.95f, 0.95f, 0.97f), false);
                        GUIStyle digit = new GUIStyle(_cellText) { fontSize = Mathf.RoundToInt(cell * 0.45f) };
                        digit.normal.textColor = CellInk;
                        if (token != 0) UiText.Label(rect, token == -1 ? "?" : token.ToString(), digit);
                        break;
                    default:
                        // Other modes brighten the highlighted cell, then draw the token over it.
                        Panel(rect, cell_i == picture.Highlight ? new UnityEngine.Color(1f, 1f, 1f, 0.3f) : Cell, false);
                        DrawToken(rect, token);
                        break;
                }
            }
        }

        /// <summary>
        /// Token codes: -2 draws nothing, -1 draws a question mark, and every other code is decoded
        /// by Token into shape, colour and size.
        /// </summary>
        private void DrawToken(Rect cell, int token)
        {
            if (token == -2) return;
            if (token == -1)
            {
                // The mark is inset 12% on each side, so it covers 76% of the cell.
                Rect mark = new Rect(cell.x + cell.width * 0.12f, cell.y + cell.height * 0.12f, cell.width * 0.76f, cell.height * 0.76f);
                Panel(mark, Sun, false);
                GUIStyle q = new GUIStyle(_cellText) { fontSize = Mathf.RoundToInt(cell.height * 0.5f) };
                q.normal.textColor = CellInk;
                UiText.Label(mark, "?", q);
                return;
            }
            // Small tokens take 45% of the cell's shorter side, all others 78%, centred.
            float scale = Token.IsSmall(token) ? 0.45f : 0.78f;
            float size = Mathf.Min(cell.width, cell.height) * scale;
            Rect rect = new Rect(cell.center.x - size / 2f, cell.center.y - size / 2f, size, size);
            // The colour code is clamped, so a code out of range uses the first or last colour.
            UnityEngine.Color color = TokenColors[Mathf.Clamp(Token.ColorOf(token), 0, TokenColors.Length - 1)];
            // Shapes 0 (dot), 1 (square) and 5 (plus) are built from Dot and Bar; every other code
            // goes to Shape and its cached texture.
            switch (Token.ShapeOf(token))
            {
                case 0: Dot(rect, color); break;
                case 1:
                    // A square, slightly inset.
                    Bar(new Rect(rect.x + size * 0.06f, rect.y + size * 0.06f, size * 0.88f, size * 0.88f), color);
                    break;
                case 5:
                    // A plus, from two bars.
                    Bar(new Rect(rect.x, rect.center.y - size * 0.16f, size, size * 0.32f), color);
                    Bar(new Rect(rect.center.x - size * 0.16f, rect.y, size * 0.32f, size), color);
                    break;
                default:
                    Shape(rect, Token.ShapeOf(token), color);
                    break;
            }
        }

        /// <summary>Other shapes as cached coverage textures, tinted and drawn with DrawTexture so that
        /// they scale with bilinear filtering.</summary>
        private void Shape(Rect rect, int shape, UnityEngine.Color color)
        {
            // Only Repaint events draw. Layout and input passes skip, so a texture is first built
            // on a repaint.
            if (Event.current.type != EventType.Repaint) return;
            // One 96-pixel texture per shape code is built on first use and reused from
            // _shapeTextures.
            if (!_shapeTextures.TryGetValue(shape, out Texture2D texture))
            {
                texture = ShapeTexture(shape, 96);
                _shapeTextures[shape] = texture;
            }
            UnityEngine.Color previous = GUI.color;
            // GUI.color tints the white texture. Its alpha is multiplied by the current GUI alpha
            // so an outer fade still applies, and the earlier colour is restored afterwards.
            GUI.color = new UnityEngine.Color(color.r, color.g, color.b, color.a * previous.a);
            GUI.DrawTexture(rect, texture);
            GUI.color = previous;
        }

        private static Texture2D ShapeTexture(int shape, int size)
        {
            // Four by four samples per pixel give the edges a smooth alpha.
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Bilinear;
            // N is the number of samples per side, so each pixel is sampled 16 times.
            const int N = 4;
            Color32[] pixels = new Color32[size * size];
            for (int py = 0; py < size; py++)
                for (int px = 0; px < size; px++)
                {
                    int hits = 0;
                    for (int sy = 0; sy < N; sy++)
                        for (int sx = 0; sx < N; sx++)
                        {
                            // Maps a sample to the -1..1 square. For a 96-pixel texture, pixel 0,
                            // sample 0 lands at 0.125 / 96 × 2 − 1 ≈ −0.997.
                            float x = (px + (sx + 0.5f) / N) / size * 2f - 1f;
                            // Row 0 of SetPixels32 is the bottom of the texture, so positive y is
                            // up in the drawn image.
                            float y = (py + (sy + 0.5f) / N) / size * 2f - 1f;
                            if (Inside(shape, x, y)) hits++;
                        }
                    // Pure white with coverage as alpha: 16 hits give 255, 8 hits give 127, 0 hits
                    // are transparent.
                    pixels[py * size + px] = new Color32(255, 255, 255, (byte)(hits * 255 / (N * N)));
                }
            texture.SetPixels32(pixels);
            texture.Apply();
            return texture;
        }

        private static bool Inside(int shape, float x, float y)
        {
            switch (shape)
            {
                case 2: // triangle
                    // The base is at y = −0.8 and the apex at 0.95. The half-width falls linearly
                    // from (0.95 + 0.8) / 1.75 = 1.0 at the base to 0 at the apex.
                    if (y < -0.8f || y > 0.95f) return false;
                    float half = (0.95f - y) / 1.75f;
                    return Mathf.Abs(x) <= half;
                case 3: // diamond
                    // The diamond is 0.8 as wide as it is tall. Its corners are at x = ±0.784 on y
                    // = 0 and at y = ±0.98 on x = 0.
                    return Mathf.Abs(x) / 0.8f + Mathf.Abs(y) <= 0.98f;
                default: // five-pointed star, even-odd rule
                    bool inside = false;
                    // A ray test over the star's 10 corners; j trails i, so the first edge closes
                    // the outline from corner 9 to corner 0.
                    for (int i = 0, j = 9; i < 10; j = i++)
                    {
                        Vector2 a = StarCorner(i), b = StarCorner(j);
                        // The inside flag flips each time an edge spans the height y and crosses
                        // that height to the right of x. An odd count means inside.
                        if ((a.y > y) != (b.y > y) && x < (b.x - a.x) * (y - a.y) / (b.y - a.y) + a.x) inside = !inside;
                    }
                    return inside;
            }
        }

        private static Vector2 StarCorner(int i)
        {
            // Even corners are the outer tips at 0.98 and odd corners the inner notches at 0.42.
            // They are 36° apart, corner 0 points straight up, and the whole star is shifted down
            // by 0.08.
            float distance = i % 2 == 0 ? 0.98f : 0.42f;
            float angle = Mathf.PI / 2f + i * Mathf.PI / 5f;
            return new Vector2(Mathf.Cos(angle) * distance, Mathf.Sin(angle) * distance - 0.08f);
        }

        private void DrawDots(Rect area, Picture picture)
        {
            // One column per value, and Values[c] is the number of dots in column c.
            int count = picture.Values.Length;
            float gap = 40f;
            // Columns share up to 1000 of width with 40 gaps between them: 3 columns give (1000 −
            // 80) / 3 ≈ 306.7 each.
            float cell = (Mathf.Min(area.width, 1000f) - gap * (count - 1)) / count;
            float size = area.height;
            float left = area.center.x - (cell * count + gap * (count - 1)) / 2f;
            // Seeding with picture.Seed makes every repaint place the same dots in the same spots.
            System.Random random = new System.Random(picture.Seed);
            for (int c = 0; c < count; c++)
            {
                Rect column = new Rect(left + c * (cell + gap), area.y, cell, size);
                Panel(column, new UnityEngine.Color(1f, 1f, 1f, 0.07f), false);
                int n = picture.Values[c];
                // A dot's diameter is 45% of the square root of the column area per dot, clamped
                // to 12–46. A 306×400 column with 10 dots gives √12240 × 0.45 ≈ 49.8, so 46.
                float dot = Mathf.Clamp(Mathf.Sqrt(column.width * column.height / Mathf.Max(1, n)) * 0.45f, 12f, 46f);
                System.Collections.Generic.List<Vector2> placed = new System.Collections.Generic.List<Vector2>();
                for (int i = 0; i < n; i++)
                {
                    Vector2 centre = Vector2.zero;
                    // Up to 60 random tries look for a spot whose distance to every placed dot is
                    // at least √1.3 diameters. After the last try, that spot is kept even if it
                    // overlaps.
                    for (int attempt = 0; attempt < 60; attempt++)
                    {
                        // Centres stay one diameter inside the column edges.
                        centre = new Vector2(column.x + dot + (float)random.NextDouble() * (column.width - 2f * dot), column.y + dot + (float)random.NextDouble() * (column.height - 2f * dot));
                        bool free = true;
                        foreach (Vector2 other in placed)
                            if ((other - centre).sqrMagnitude < dot * dot * 1.3f) { free = false; break; }
                        if (free) break;
                    }
                    placed.Add(centre);
                    // All dots in a column share one colour, picked by (Seed + c) % 8, so
                    // neighbouring columns differ.
                    Dot(new Rect(centre.x - dot / 2f, centre.y - dot / 2f, dot, dot), TokenColors[(picture.Seed + c) % 8]);
                }
            }
        }

        private void DrawNumberLine(Rect area, Picture picture)
        {
            // Values layout: [0] lowest, [1] highest, [2] the marked value, [3] tick step, [4]
            // labelling interval.
            int lowest = picture.Values[0], highest = picture.Values[1], given = picture.Values[2];
            int step = picture.Values[3];
            // Scale, raised to at least 1, is passed with each label to Ask.Number.
            int tick = Mathf.Max(1, picture.Scale);
            int every = picture.Values[4];
            float left = area.x + 70f, right = area.xMax - 70f;
            float y = area.center.y + 10f;
            // Maps a value linearly between the line ends: with lowest 0 and highest 100, 25 sits
            // a quarter of the way along. Max(1, …) avoids dividing by zero when both ends are
            // equal.
            System.Func<int, float> x = v => Mathf.Lerp(left, right, (float)(v - lowest) / Mathf.Max(1, highest - lowest));
            Bar(new Rect(left - 10f, y - 3f, right - left + 20f, 6f), Soft);
            GUIStyle small = new GUIStyle(_small) { alignment = TextAnchor.UpperCenter };
            // Ticks run from lowest up to highest in steps of Values[3], which is expected to be
            // positive.
            for (int v = lowest; v <= highest; v += step)
            {
                // A tick is labelled where its distance from lowest is a multiple of every. With
                // lowest 0, step 5 and every 10, the ticks at 0, 10 and 20 get labels and 36-high
                // marks instead of 20. An every of 0 or less labels nothing.
                bool labelled = every > 0 && (v - lowest) % every == 0;
                Bar(new Rect(x(v) - 2f, y - (labelled ? 18f : 10f), 4f, labelled ? 36f : 20f), Soft);
                if (labelled) UiText.Label(new Rect(x(v) - 60f, y + 22f, 120f, 34f), Ask.Number(v, tick), small);
            }
            float at = x(given);
            // The marker is a stem 40 to 90 above the line, with two bars at ±45° beneath it as a
            // downward arrowhead over the given value.
            Bar(new Rect(at - 4f, y - 90f, 8f, 50f), Sun);
            RotatedBar(new Vector2(at - 9f, y - 36f), 30f, 8f, 45f, Sun);
            RotatedBar(new Vector2(at + 9f, y - 36f), 30f, 8f, -45f, Sun);
        }

        /// <summary>
        /// Shows eaten out of slices on a round pie.
        /// </summary>
        private void DrawPie(Rect area, int eaten, int slices)
        {
            float radius = Mathf.Min(area.width, area.height) * 0.45f;
            Vector2 centre = area.center;
            // A darker crust ring 8 wide, then the filling inside it.
            Dot(new Rect(centre.x - radius - 8f, centre.y - radius - 8f, 2f * radius + 16f, 2f * radius + 16f), new UnityEngine.Color(0.85f, 0.6f, 0.3f));
            Dot(new Rect(centre.x - radius, centre.y - radius, 2f * radius, 2f * radius), new UnityEngine.Color(1f, 0.93f, 0.7f));
            // Eaten: fine spokes from the crust towards the centre. Uneaten: only the division lines.
            float angle = 360f * eaten / Mathf.Max(1, slices);
            // Eaten spokes are fanned TouchTextBoost degrees apart up to the eaten angle. For 3 of
            // 8 slices the angle is 135°, and the last spoke is capped at exactly 135.
            int fill = Mathf.CeilToInt(angle / TouchTextBoost);
            UnityEngine.Color spoke = new UnityEngine.Color(0.92f, 0.32f, 0.25f);
            // With nothing eaten, the angle is 0 and no spokes are drawn.
            for (int i = 0; i <= fill && angle > 0f; i++)
            {
                float degrees = Mathf.Min(angle, i * TouchTextBoost);
                Spoke(centre, radius, degrees, Mathf.Max(3f, radius * 0.03f), spoke);
            }
            // Division lines are drawn after the eaten spokes so they stay visible over them; 0
            // slices draws none.
            for (int i = 0; i < slices; i++)
            {
                float a = 360f * i / slices;
                Spoke(centre, radius, a, 4f, new UnityEngine.Color(0.55f, 0.35f, 0.2f));
            }
        }

        /// <summary>
        /// Degrees count clockwise from 12 o'clock, since (sin, −cos) points up at 0 with screen y
        /// growing downwards. The bar is centred halfway along, and the +90 turns the clock angle
        /// into the bar's own angle, where 0 runs to the right as in Arrow.
        /// </summary>
        private void Spoke(Vector2 centre, float length, float degrees, float thickness, UnityEngine.Color color)
        {
            float rad = degrees * Mathf.Deg2Rad;
            Vector2 direction = new Vector2(Mathf.Sin(rad), -Mathf.Cos(rad));
            RotatedBar(centre + direction * length / 2f, length, thickness, degrees + 90f, color);
        }

        /// <summary>
        /// Hours are taken modulo 12, and minutes may be fractional.
        /// </summary>
        private void DrawClock(Rect area, int hours, float minutes)
        {
            float radius = Mathf.Min(area.width, area.height) * 0.45f;
            Vector2 centre = area.center;
            Dot(new Rect(centre.x - radius - 10f, centre.y - radius - 10f, 2f * radius + 20f, 2f * radius + 20f), new UnityEngine.Color(0.3f, 0.45f, 0.8f));
            Dot(new Rect(centre.x - radius, centre.y - radius, 2f * radius, 2f * radius), Paper);
            GUIStyle numberStyle = new GUIStyle(_cellText) { fontSize = Mathf.RoundToInt(radius * 0.17f) };
            numberStyle.normal.textColor = CellInk;
            for (int n = 1; n <= 12; n++)
            {
                // Numeral n sits at n × 30°, at 78% of the radius.
                float a = n * 30f * Mathf.Deg2Rad;
                Vector2 p = centre + new Vector2(Mathf.Sin(a), -Mathf.Cos(a)) * radius * 0.78f;
                UiText.Label(new Rect(p.x - 30f, p.y - 20f, 60f, 40f), n.ToString(), numberStyle);
            }
            for (int m = 0; m < 60; m++)
            {
                float a = m * 6f * Mathf.Deg2Rad;
                // There are 60 ticks, one every 6°. Every fifth is longer and thicker, and each
                // ends at 95% of the radius.
                float tickLength = m % 5 == 0 ? radius * 0.1f : radius * 0.04f;
                RotatedBar(centre + new Vector2(Mathf.Sin(a), -Mathf.Cos(a)) * (radius * 0.95f - tickLength / 2f), tickLength, m % 5 == 0 ? 4f : 2f, m * 6f + 90f, CellInk);
            }
            // The hour hand also moves with the minutes: 3:30 gives (3 + 0.5) × 30 = 105°.
            Hand(centre, radius * 0.5f, (hours % 12 + minutes / 60f) * 30f, 10f, CellInk);
            // The minute hand turns 6° per minute, so 30 minutes points straight down.
            Hand(centre, radius * 0.75f, minutes * 6f, 6f, new UnityEngine.Color(0.85f, 0.25f, 0.25f));
            Dot(new Rect(centre.x - 10f, centre.y - 10f, 20f, 20f), CellInk);
        }

        private void Hand(Vector2 centre, float length, float degrees, float thickness, UnityEngine.Color color)
        {
            Spoke(centre, length, degrees, thickness, color);
        }

        private void DrawArrows(Rect area, int[] directions)
        {
            // Arrows sit side by side in square cells of up to 110, sized to fit the width across
            // all of them and the area height.
            float cell = Mathf.Min(110f, area.width / directions.Length, area.height);
            float left = area.center.x - cell * directions.Length / 2f;
            for (int i = 0; i < directions.Length; i++) Arrow(new Rect(left + i * cell, area.center.y - cell / 2f, cell, cell), directions[i], UnityEngine.Color.white);
        }

        private void Arrow(Rect cell, int direction, UnityEngine.Color color)
        {
            // Direction codes: 0 points left, 1 right, 2 up (−90°, since screen y grows
            // downwards), and any other code down.
            float a = direction switch { 0 => 180f, 1 => 0f, 2 => -90f, _ => 90f };
            float length = cell.width * 0.7f, weight = Mathf.Max(4f, cell.width * 0.11f);
            float rad = a * Mathf.Deg2Rad;
            Vector2 fwd = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad));
            Vector2 centre = cell.center;
            RotatedBar(centre, length, weight, a, color);
            // The tip is the front end of the shaft. Each barb starts at the tip and runs back at
            // ±140° from the heading.
            Vector2 tip = centre + fwd * length / 2f;
            float barb = length * 0.38f;
            foreach (float spread in new[] { 140f, -140f })
            {
                float r2 = (a + spread) * Mathf.Deg2Rad;
                Vector2 dir = new Vector2(Mathf.Cos(r2), Mathf.Sin(r2));
                RotatedBar(tip + dir * barb / 2f, barb, weight, a + spread, color);
            }
        }

        private void DrawScales(Rect area, int[] values)
        {
            // Each row uses four values: left token, left count, right token, right count.
            // Leftover values short of a full row are not drawn.
            int rows = values.Length / 4;
            float cell = Mathf.Min(110f, area.height / rows);
            float top = area.center.y - cell * rows / 2f;
            GUIStyle piece = new GUIStyle(_cellText) { fontSize = Mathf.RoundToInt(cell * 0.38f), alignment = TextAnchor.MiddleLeft };
            for (int r = 0; r < rows; r++)
            {
                float y = top + r * cell;
                float cx = area.center.x;
                // Beam and pivot: still, level, no tilt.
                Bar(new Rect(cx - 230f, y + cell * 0.72f, 460f, 6f), Soft);
                Bar(new Rect(cx - 4f, y + cell * 0.72f, 8f, cell * 0.26f), Soft);
                // The "=" sits between the two pans, above the level beam.
                UiText.Label(new Rect(cx - 40f, y + cell * 0.06f, 60f, cell * 0.62f), "=", new GUIStyle(piece) { alignment = TextAnchor.MiddleCenter });
                for (int i = 0; i < 2; i++)
                {
                    // Picks the token and count for pan i of row r; a negative count is shown as
                    // "?".
                    int token = values[r * 4 + i * 2], count = values[r * 4 + i * 2 + 1];
                    // The left group starts 220 left of centre and the right group 40 right of it.
                    float x = i == 0 ? cx - 220f : cx + 40f;
                    float size = cell * 0.62f;
                    DrawToken(new Rect(x, y + cell * 0.06f, size, size), token);
                    UiText.Label(new Rect(x + size + 6f, y + cell * 0.06f, 120f, size), "× " + (count < 0 ? "?" : count.ToString()), piece);
                }
            }
        }

        private void DrawSwatches(Rect area, int[] colors)
        {
            // Each value is a 0xRRGGBB colour. Squares of up to 140 are placed 16 apart, sized to
            // fit the width and height.
            float cell = Mathf.Min(140f, area.width / colors.Length - 16f, area.height);
            float left = area.center.x - (cell + 16f) * colors.Length / 2f + 8f;
            for (int i = 0; i < colors.Length; i++)
            {
                int hex = colors[i];
                // Splits the packed colour into channels: 0x3366CC gives (0.2, 0.4, 0.8).
                UnityEngine.Color color = new UnityEngine.Color(((hex >> 16) & 255) / 255f, ((hex >> 8) & 255) / 255f, (hex & 255) / 255f);
                Panel(new Rect(left + i * (cell + 16f), area.center.y - cell / 2f, cell, cell), color, true);
            }
        }

        /// <summary>A flag as equal bars in the given order, stacked or side by side.</summary>
        private void DrawFlag(Rect area, int[] colors, bool horizontal)
        {
            // The cloth is 3:2, its width capped at 80% of the area width, 1.5 times the area
            // height and 420.
            float w = Mathf.Min(area.width * 0.8f, area.height * 1.5f, 420f), h = w / 1.5f;
            Rect cloth = new Rect(area.center.x - w / 2f, area.center.y - h / 2f, w, h);
            Panel(new Rect(cloth.x - 4f, cloth.y - 4f, cloth.width + 8f, cloth.height + 8f), new UnityEngine.Color(0.15f, 0.15f, 0.2f), true);
            for (int i = 0; i < colors.Length; i++)
            {
                int hex = colors[i];
                UnityEngine.Color color = new UnityEngine.Color(((hex >> 16) & 255) / 255f, ((hex >> 8) & 255) / 255f, (hex & 255) / 255f);
                // Each stripe takes 1/n of the cloth, plus half a pixel so that neighbouring
                // stripes overlap.
                Rect bar = horizontal
                    ? new Rect(cloth.x, cloth.y + cloth.height * i / colors.Length, cloth.width, cloth.height / colors.Length + 0.5f)
                    : new Rect(cloth.x + cloth.width * i / colors.Length, cloth.y, cloth.width / colors.Length + 0.5f, cloth.height);
                // Stripes are drawn as tinted white textures, and GUI.color is set back to plain
                // white after the loop.
                GUI.color = color;
                GUI.DrawTexture(bar, Texture2D.whiteTexture);
            }
            GUI.color = UnityEngine.Color.white;
        }
    }
}
