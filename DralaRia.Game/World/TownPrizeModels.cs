/*
 * Builds greybox park and landmark props from primitive cubes, cylinders and spheres, each at
 * hard-coded offsets around the prop's origin. BuildMore maps a model id to one builder and
 * returns true when it knows the id. Ids it does not know go to BuildChapter3 and then
 * BuildChapter4, so a false result means no builder in that chain matched. Props with moving parts
 * create a child group under parent, attach a Spinner to it and build those parts through a second
 * Kit rooted at that group. Text labels are added only when a font is supplied, with each string
 * obtained by passing a key to the text delegate.
 */
using System.Globalization;
using UnityEngine;

namespace DralaRia.Game.World
{
    public static partial class TownPrizeModels
    {
        private const float GarlandSpan = 10.3f;

        /// <summary>配置小物（公園＋名所の足し）。</summary>
        private static bool BuildMore(string model, Kit k, Transform parent, GreyboxPalette palette, Font font, System.Func<string, string> text)
        {
            // Matching is exact and case-sensitive on the id string, and each handled case builds
            // its prop and returns true at once.
            switch (model)
            {
                case "picnic_table": PicnicTable(k); return true;
                case "light_garland": Garland(k, palette, true); return true;
                case "flag_garland": Garland(k, palette, false); return true;
                case "park_phone": ParkPhone(k, palette); return true;
                case "solar_lamp": SolarLamp(k, palette); return true;
                case "hopscotch": Hopscotch(k, parent, font); return true;
                case "rescue_buoy": RescueBuoy(k); return true;
                case "bookshelf": Bookshelf(k, parent, font, text); return true;
                case "weather_station": WeatherStation(k, parent, palette); return true;
                case "greek_column": GreekColumn(k); return true;
                case "samarkand_rug": SamarkandRug(k); return true;
                case "trencadis_bench": TrencadisBench(k); return true;
                case "red_postbox": RedPostbox(k, parent, font, text); return true;
                case "notice_board": NoticeBoard(k, parent, font, text); return true;
                case "reading_corner": ReadingCorner(k); return true;
                case "wind_chimes": WindChimes(k, parent, palette); return true;
                case "lavender_garden": LavenderGarden(k); return true;
                default:
                    // The || short-circuits, so BuildChapter4 runs only when BuildChapter3 returns
                    // false; if neither knows the id, the whole call returns false.
                    return BuildChapter3(model, k, parent, palette)
                        || BuildChapter4(model, k, parent, palette, font, text);
            }
        }

        /// <summary>ピクニックテーブル（チェックのテーブルクロス付き）。</summary>
        private static void PicnicTable(Kit k)
        {
            // The table top is centred at 0.75 with thickness 0.08, so its upper face is at 0.79
            // and the cloth cells placed later at 0.795 lie just above it.
            k.Solid(PrimitiveType.Cube, Wood, 0, 0.75f, 0, 2.0f, 0.08f, 0.8f);
            // side takes only -1 and 1, mirroring a bench and its pair of legs to either side of
            // the table.
            for (int side = -1; side <= 1; side += 2)
            {
                k.Solid(PrimitiveType.Cube, Wood, 0, 0.45f, side * 0.75f, 2.0f, 0.07f, 0.3f);
                for (int end = -1; end <= 1; end += 2)
                {
                    // The angle side * 25 splays the legs, in opposite directions on the two
                    // sides.
                    k.Cube(Dark, end * 0.8f, 0.37f, side * 0.35f, 0.07f, 0.8f, 0.07f, side * 25f);
                }
            }
            // The cloth is an 8 by 3 grid of 0.25 cells: x runs from -0.875 to 0.875, covering the
            // 2.0 long top, and z runs from -0.25 to 0.25. (i + j) % 2 alternates red and Paper
            // like a checkerboard, so cell (0,0) is red and cell (1,0) is Paper.
            for (int i = 0; i < 8; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    k.Cube((i + j) % 2 == 0 ? new Color(0.88f, 0.22f, 0.22f) : Paper,
                        -0.875f + i * 0.25f, 0.795f, -0.25f + j * 0.25f, 0.25f, 0.01f, 0.25f);
                }
            }
        }

        /// <summary>クリスマスライト／旗のガーランド（lights=電球、false=ひし形の旗）。</summary>
        private static void Garland(Kit k, GreyboxPalette palette, bool lights)
        {
            // The poles stand at x -4.6 and 4.6, and the string is laid between those same two
            // points.
            float half = 4.6f;
            for (int side = -1; side <= 1; side += 2)
            {
                k.Solid(PrimitiveType.Cylinder, Dark, side * half, 1.6f, 0, 0.07f, 1.6f, 0.07f);
            }
            Color[] pop =
            {
                new Color(0.9f, 0.2f, 0.2f), new Color(1f, 0.85f, 0.2f),
                new Color(0.2f, 0.55f, 0.95f), new Color(0.3f, 0.75f, 0.35f),
                Paper
            };
            const int segments = 15;
            // With 15 segments the loop visits 16 points, i = 0 to 15 inclusive, so both pole tops
            // get a point.
            for (int i = 0; i <= segments; i++)
            {
                float u = i / (float)segments;
                float x = Mathf.Lerp(-half, half, u);
                // The sag is quadratic: y is 3.15 at both ends (u = 0 and u = 1) and falls to 3.15
                // - 2.4 * 0.25 = 2.55 at the middle; i = 7 gives u ≈ 0.467 and y ≈ 2.553.
                float y = 3.15f - 2.4f * u * (1f - u); // 垂れ下がるカテナリー
                // Each rope piece is one step wide, 2 * 4.6 / 15 ≈ 0.613, plus 0.02 so that
                // neighbours overlap without gaps. The pieces are level rather than tilted, so the
                // curve is drawn as steps.
                k.Cube(Dark, x, y + 0.02f, 0, 2f * half / segments + 0.02f, 0.015f, 0.015f);
                if (lights)
                {
                    // Bulbs cycle through only the first four colours with i % 4, so Paper is
                    // never used for a bulb.
                    k.Sphere(palette.Get(pop[i % 4], true), x, y - 0.08f, 0, 0.13f, 0.16f, 0.13f);
                }
                else
                {
                    // Flags use all five colours, and the 45° turn about z makes each square a
                    // diamond.
                    k.Cube(pop[i % pop.Length], x, y - 0.14f, 0, 0.26f, 0.26f, 0.01f, 0, 0, 45f);
                }
            }
        }

        /// <summary>公園の電話（青い柱＋ボタン9個のキーパッド）。</summary>
        private static void ParkPhone(Kit k, GreyboxPalette palette)
        {
            Color blue = new Color(0.2f, 0.5f, 0.85f);
            k.Solid(PrimitiveType.Cube, blue, 0, 0.8f, 0, 0.12f, 1.6f, 0.12f);
            k.Cube(blue, 0, 1.45f, 0.2f, 0.7f, 0.08f, 0.5f);
            k.Cube(Metal, 0, 1.15f, 0.08f, 0.36f, 0.5f, 0.12f);
            k.Cube(Dark, -0.08f, 1.22f, 0.15f, 0.07f, 0.24f, 0.05f);
            // The keypad is 3 by 3: n % 3 picks the column (x 0.04, 0.09, 0.14) and n / 3 picks
            // the row (y 1.28, 1.22, 1.16), so n = 4 lands at (0.09, 1.22).
            for (int n = 0; n < 9; n++)
            {
                k.Cube(Paper, 0.04f + (n % 3) * 0.05f, 1.28f - (n / 3) * 0.06f, 0.145f,
                    0.035f, 0.035f, 0.01f);
            }
            // A strip above the top row of keys, coloured through palette.Get, unlike the keys.
            k.Cube(palette.Get(new Color(0.6f, 0.9f, 1f), true), 0.09f, 1.36f, 0.145f, 0.16f, 0.04f, 0.01f);
        }

        /// <summary>ソーラーガーデンライト（ポール＋ソーラーパネル＋丸い電球）。</summary>
        private static void SolarLamp(Kit k, GreyboxPalette palette)
        {
            k.Solid(PrimitiveType.Cylinder, Dark, 0, 1.7f, 0, 0.12f, 1.7f, 0.12f);
            k.Cyl(Dark, 0, 0.06f, 0, 0.5f, 0.06f, 0.5f);
            // The three ribs below share this -25 tilt, so they lie along the panel face.
            k.Cube(new Color(0.12f, 0.2f, 0.45f), 0, 3.6f, 0, 1.0f, 0.05f, 0.7f, -25f);
            for (int r = 0; r < 3; r++)
            {
                // Ribs at x -0.33, 0 and 0.33 divide the 1.0 wide panel.
                k.Cube(Metal, -0.33f + r * 0.33f, 3.62f, 0, 0.01f, 0.06f, 0.68f, -25f);
            }
            // The arm spans x 0 to 0.7, and the bulb hangs just below its tip at x 0.65.
            k.Cube(Dark, 0.35f, 3.2f, 0, 0.7f, 0.05f, 0.05f);
            k.Sphere(palette.Get(new Color(1f, 0.95f, 0.7f), true), 0.65f, 3.08f, 0, 0.26f, 0.16f, 0.26f);
        }

        /// <summary>地面に 1〜10 のホップスコッチ。</summary>
        private static void Hopscotch(Kit k, Transform parent, Font font)
        {
            Color[] sq =
            {
                new Color(1f, 0.9f, 0.3f), new Color(0.35f, 0.7f, 1f),
                new Color(1f, 0.5f, 0.6f), new Color(0.5f, 0.9f, 0.45f)
            };
            (float x, int n)[] cells =
            {
                (0f, 1), (0f, 2), (0f, 3), (-0.4f, 4), (0.4f, 5),
                (0f, 6), (-0.4f, 7), (0.4f, 8), (0f, 9), (0f, 10)
            };
            // Cells are laid from z 2.4 toward negative z, and x values of -0.4 and 0.4 mark the
            // two halves of a side-by-side pair.
            float z = 2.4f;
            for (int i = 0; i < cells.Length; i++)
            {
                var (x, n) = cells[i];
                // z steps back 0.55 for each cell except the right half of a pair, which keeps the
                // z of its left partner. Trace: 1 at 2.4, 2 at 1.85, 3 at 1.3, 4 and 5 at 0.75, 6
                // at 0.2, 7 and 8 at -0.35, 9 at -0.9, 10 at -1.45.
                if (i > 0 && !(cells[i - 1].x < 0 && x > 0)) { z -= 0.55f; }
                // A Paper square 0.52 wide sits just under the 0.44 coloured square, which leaves
                // a 0.04 border on each side.
                k.Cube(Paper, x, 0.02f, z, 0.52f, 0.01f, 0.52f);
                k.Cube(sq[i % sq.Length], x, 0.026f, z, 0.44f, 0.01f, 0.44f);
                // Each number gets its own group named after n. The group is turned so that its
                // forward axis points up and its up axis points back, which lays the label flat on
                // the ground.
                Transform g = Shapes.Group("Number" + n, parent, new Vector3(x, 0.04f, z)).transform;
                g.localRotation = Quaternion.LookRotation(Vector3.up, Vector3.back);
                // Without a font the squares are still built and only the numbers are skipped.
                // InvariantCulture keeps the digits independent of the system locale.
                if (font != null)
                {
                    Shapes.Label(n.ToString(CultureInfo.InvariantCulture), g, Vector3.zero, 0.22f, GreyboxPalette.Dark, true, font);
                }
            }
        }

        /// <summary>浮き輪（木の柱にオレンジと白の輪＋十字の表示板）。</summary>
        private static void RescueBuoy(Kit k)
        {
            k.Solid(PrimitiveType.Cube, Wood, 0f, 0.9f, 0f, 0.12f, 1.8f, 0.12f);
            k.Cube(Wood, 0f, 1.6f, 0.1f, 0.9f, 0.08f, 0.08f);
            // The ring is 12 blocks placed every 30° on radius 0.3 around (0, 1.1), each turned -s
            // * 30° about z so it follows the curve. s % 3 == 0 makes blocks 0, 3, 6 and 9 Paper,
            // giving four white bands a quarter turn apart.
            for (int s = 0; s < 12; s++)
            {
                float a = s * 30f * Mathf.Deg2Rad;
                k.Cube(s % 3 == 0 ? Paper : new Color(1f, 0.4f, 0.1f),
                    Mathf.Sin(a) * 0.3f, 1.1f + Mathf.Cos(a) * 0.3f, 0.12f, 0.2f, 0.12f, 0.12f, 0f, 0f, -s * 30f);
            }
            // A white plate with two red bars, one tall and one wide, forms a cross; the bars sit
            // at z 0.08, on the front face of the plate.
            k.Cube(Paper, 0f, 0.35f, 0.07f, 0.5f, 0.3f, 0.02f);
            k.Cube(new Color(0.9f, 0.2f, 0.2f), 0f, 0.35f, 0.08f, 0.08f, 0.22f, 0.01f);
            k.Cube(new Color(0.9f, 0.2f, 0.2f), 0f, 0.35f, 0.08f, 0.22f, 0.08f, 0.01f);
        }

        /// <summary>図書館の本棚（段ごとに高さの違う本＋タイトル板）。</summary>
        private static void Bookshelf(Kit k, Transform parent, Font font, System.Func<string, string> text)
        {
            k.Solid(PrimitiveType.Cube, Wood, 0, 1.0f, -0.2f, 2.0f, 2.0f, 0.1f);
            for (int sd = -1; sd <= 1; sd += 2)
            {
                k.Solid(PrimitiveType.Cube, Wood, sd * 0.98f, 1.0f, 0, 0.06f, 2.0f, 0.5f);
            }
            k.Cube(new Color(0.75f, 0.3f, 0.25f), 0, 2.12f, 0, 2.2f, 0.12f, 0.6f);
            Color[] colors =
            {
                new Color(0.9f, 0.3f, 0.3f), new Color(0.3f, 0.5f, 0.9f), new Color(1f, 0.8f, 0.25f),
                new Color(0.35f, 0.7f, 0.4f), new Color(0.6f, 0.4f, 0.85f)
            };
            // Four shelves at heights 0.1, 0.6, 1.1 and 1.6 each hold 12 books, spaced 0.15 apart
            // from x -0.85 to 0.8.
            for (int row = 0; row < 4; row++)
            {
                float top = 0.1f + row * 0.5f;
                k.Cube(Wood, 0, top, 0, 1.9f, 0.04f, 0.45f);
                for (int i = 0; i < 12; i++)
                {
                    // Book height is 0.28 plus 0 to 4 steps of 0.03, so it ranges from 0.28 to
                    // 0.40, and the row * 3 term shifts the pattern on each shelf. Example: row 0
                    // with i = 1 gives 7 % 5 = 2, so h = 0.34.
                    float h = 0.28f + (((i * 7) + row * 3) % 5) * 0.03f;
                    // Centring each book at top + 0.02 + h / 2 puts its bottom on the upper face
                    // of the shelf, whatever its height. (i + row) shifts the colour sequence one
                    // step per shelf.
                    k.Cube(colors[(i + row) % colors.Length], -0.85f + i * 0.15f, top + 0.02f + h / 2f,
                        0.02f, 0.12f, h, 0.30f);
                }
            }
            // The label goes on parent at z 0.31, just past the 0.3 front edge of the red top
            // board.
            if (font != null)
            {
                Shapes.Label(text("town.label.books"), parent, new Vector3(0, 2.12f, 0.31f),
                    0.16f, Paper, true, font);
            }
        }

        /// <summary>気象観測所（百葉箱＋回る風速計＋雨量計＋風向計）。</summary>
        private static void WeatherStation(Kit k, Transform parent, GreyboxPalette palette)
        {
            k.Solid(PrimitiveType.Cylinder, Paper, 0, 1.2f, 0, 0.1f, 1.2f, 0.1f);
            k.Solid(PrimitiveType.Cube, Paper, 0, 1.25f, 0.2f, 0.5f, 0.5f, 0.35f);
            // Four thin metal slats run across the front of the box, from y 1.08 to 1.41.
            for (int i = 0; i < 4; i++)
            {
                k.Cube(Metal, 0, 1.08f + i * 0.11f, 0.38f, 0.46f, 0.02f, 0.01f);
            }
            // The anemometer is a separate group under parent, so the Spinner turns only that
            // group, at 90° per second about y.
            Transform vane = Shapes.Group("Anemometer", parent, new Vector3(0, 2.5f, 0), null).transform;
            vane.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0, 90f, 0);
            // Parts added through vk are positioned relative to the spinning group, not the post.
            Kit vk = new Kit(vane, palette);
            // The three arms are 120° apart. Each arm is 0.4 long and centred at radius 0.2, so it
            // runs from the hub out to radius 0.4, where its cup sphere sits; -f * 120 turns the
            // arm to point along its angle.
            for (int f = 0; f < 3; f++)
            {
                float a = f * 120f * Mathf.Deg2Rad;
                vk.Cube(Dark, Mathf.Cos(a) * 0.2f, 0, Mathf.Sin(a) * 0.2f, 0.4f, 0.02f, 0.02f, 0, -f * 120f);
                vk.Sphere(new Color(0.9f, 0.25f, 0.25f), Mathf.Cos(a) * 0.4f, 0, Mathf.Sin(a) * 0.4f, 0.14f, 0.12f, 0.14f);
            }
            // The rain gauge stands beside the post at x 0.5, with a narrower palette-coloured
            // cylinder inside it.
            k.Cyl(Metal, 0.5f, 0.30f, 0, 0.16f, 0.30f, 0.16f);
            k.Cyl(palette.Get(new Color(0.5f, 0.8f, 1f), true), 0.5f, 0.25f, 0, 0.13f, 0.12f, 0.13f);
            // The wind vane is a bar at height 2.25 with a red diamond, turned 45° about z, at its
            // x 0.32 end.
            k.Cube(Dark, 0, 2.25f, 0, 0.6f, 0.03f, 0.03f);
            k.Cube(new Color(0.9f, 0.25f, 0.25f), 0.32f, 2.25f, 0, 0.1f, 0.1f, 0.03f, 0, 0, 45f);
        }

        /// <summary>アゴラの神殿の柱（白い円柱＋台座＋柱頭）。</summary>
        private static void GreekColumn(Kit k)
        {
            Color marble = new Color(0.95f, 0.94f, 0.9f);
            k.Solid(PrimitiveType.Cube, marble, 0, 0.1f, 0, 1.1f, 0.2f, 1.1f);
            k.Cube(marble, 0, 0.25f, 0, 0.9f, 0.1f, 0.9f);
            k.Solid(PrimitiveType.Cylinder, marble, 0, 1.7f, 0, 0.62f, 1.4f, 0.62f);
            // Twelve darker flutes are placed every 30° on radius 0.30. Each is 2.7 tall about y
            // 1.7, so it spans 0.35 to 3.05, and is turned -f * 30 about y to face outward.
            for (int f = 0; f < 12; f++)
            {
                float a = f * 30f * Mathf.Deg2Rad;
                k.Cube(new Color(0.82f, 0.81f, 0.78f), Mathf.Cos(a) * 0.30f, 1.7f, Mathf.Sin(a) * 0.30f,
                    0.04f, 2.7f, 0.04f, 0, -f * 30f);
            }
            // The capital is a thin disc, then a square slab at 3.3, with two sideways discs at x
            // ±0.45 on its front.
            k.Cyl(marble, 0, 3.15f, 0, 0.8f, 0.06f, 0.8f);
            k.Cube(marble, 0, 3.3f, 0, 1.0f, 0.18f, 1.0f);
            for (int side = -1; side <= 1; side += 2)
            {
                k.Cyl(marble, side * 0.45f, 3.25f, 0.5f, 0.16f, 0.03f, 0.16f, 90f);
            }
        }

        /// <summary>サマルカンドの広場の絨毯（縁取りと房のあるラグ）。</summary>
        private static void SamarkandRug(Kit k)
        {
            Color crimson = new Color(0.7f, 0.15f, 0.18f);
            Color teal = new Color(0.12f, 0.25f, 0.55f);
            Color gold = new Color(0.95f, 0.75f, 0.3f);
            // The layers are stacked at rising heights of 0.012, 0.02, 0.028, 0.034 and 0.04, so
            // each smaller layer stays visible on top of the larger one below.
            k.Cube(teal, 0, 0.012f, 0, 2, 0.012f, 3);
            k.Cube(crimson, 0, 0.02f, 0, 1.7f, 0.012f, 2.7f);
            k.Cube(gold, 0, 0.028f, 0, 1.2f, 0.012f, 2.2f);
            k.Cube(crimson, 0, 0.034f, 0, 1.1f, 0.012f, 2.1f);
            // Two teal squares, at 0° and 45° about y, overlap to form an eight-pointed star in
            // the centre.
            for (int i = 0; i < 2; i++) { k.Cube(teal, 0, 0.04f, 0, 0.6f, 0.012f, 0.6f, 0, i * 45f, 0); }
            for (int end = -1; end <= 1; end += 2)
            {
                k.Cube(gold, 0, 0.04f, end * 0.75f, 0.3f, 0.012f, 0.3f, 0, 45f, 0);
                // Nine tassels run from x -0.8 to 0.8 at z ±1.56, just beyond the ±1.5 edges of
                // the 3.0 long base.
                for (int j = 0; j < 9; j++)
                {
                    k.Cube(Paper, -0.8f + j * 0.2f, 0.014f, end * 1.56f, 0.04f, 0.01f, 0.12f);
                }
            }
        }

        /// <summary>公園の「トレンカディス」モザイクベンチ。</summary>
        private static void TrencadisBench(Kit k)
        {
            k.Solid(PrimitiveType.Cube, Paper, 0, 0.42f, 0, 2.4f, 0.12f, 0.6f);
            k.Solid(PrimitiveType.Cube, Paper, 0, 0.2f, 0, 2.2f, 0.36f, 0.4f);
            k.Solid(PrimitiveType.Cube, Paper, 0, 0.75f, -0.32f, 2.4f, 0.55f, 0.1f);
            Color[] tile = { new Color(0.15f, 0.55f, 0.85f), new Color(1f, 0.75f, 0.15f), new Color(0.3f, 0.7f, 0.35f),
                new Color(0.9f, 0.3f, 0.3f), new Color(0.98f, 0.98f, 0.98f), new Color(0.55f, 0.35f, 0.75f) };
            // The 22 tiles form two rows of 11: i % 11 gives the column (x -1.1 to 1.1 in 0.22
            // steps) and i / 11 gives the row. Each index places one tile on the seat and a
            // matching one on the backrest.
            for (int i = 0; i < 22; i++)
            {
                float x = -1.1f + (i % 11) * 0.22f;
                // Because 5 and 6 share no factor, i * 5 steps through all six colours, so
                // neighbours within a row never match; i / 11 shifts the second row by one colour.
                // Example: i = 3 gives 15 % 6 = 3, the red tile.
                Color c = tile[(i * 5 + i / 11) % tile.Length];
                // Seat tiles sit at z -0.1 and 0.12 and turn about y by (i * 37) % 50 - 25,
                // between -25 and 24 degrees; i = 3 gives 111 % 50 - 25 = -14.
                k.Cube(c, x, 0.485f, (i / 11) * 0.22f - 0.1f, 0.17f, 0.01f, 0.15f, 0, (i * 37) % 50 - 25f, 0);
                // Backrest tiles rise 0.25 per row (y 0.60 and 0.85) and turn about z by (i * 23)
                // % 40 - 20, between -20 and 19 degrees; i = 3 gives 69 % 40 - 20 = 9.
                k.Cube(c, x, 0.60f + (i / 11) * 0.25f, -0.265f, 0.17f, 0.17f, 0.01f, 0, 0, (i * 23) % 40 - 20f);
            }
        }

        /// <summary>郵便ポスト（赤い円筒＋表示板）。</summary>
        private static void RedPostbox(Kit k, Transform parent, Font font, System.Func<string, string> text)
        {
            Color red = new Color(0.82f, 0.1f, 0.12f);
            k.Solid(PrimitiveType.Cylinder, red, 0, 0.7f, 0, 0.6f, 0.7f, 0.6f);
            k.Sphere(red, 0, 1.42f, 0, 0.64f, 0.30f, 0.64f); // 丸い屋根
            k.Cyl(Dark, 0, 0.05f, 0, 0.66f, 0.05f, 0.66f);   // 台座
            k.Cube(Dark, 0, 1.15f, 0.29f, 0.32f, 0.05f, 0.04f); // 投函口のスリット
            k.Cube(Paper, 0, 0.8f, 0.3f, 0.26f, 0.18f, 0.01f); // 表示板
            // The label sits at z 0.31, just in front of the plate at 0.3, and uses the box's red
            // as its colour.
            if (font != null)
            {
                Shapes.Label(text("town.label.post"), parent, new Vector3(0, 0.8f, 0.31f), 0.09f, red, true, font);
            }
        }

        /// <summary>掲示板（木製の枠に色とりどりの掲示をピン留め）。</summary>
        private static void NoticeBoard(Kit k, Transform parent, Font font, System.Func<string, string> text)
        {
            for (int side = -1; side <= 1; side += 2)
            {
                k.Solid(PrimitiveType.Cube, Wood, side * 0.85f, 0.9f, 0, 0.1f, 1.8f, 0.1f);
            }
            k.Cube(Wood, 0, 1.3f, 0, 1.8f, 1.0f, 0.06f);
            k.Cube(new Color(0.8f, 0.62f, 0.42f), 0, 1.3f, 0.035f, 1.65f, 0.86f, 0.01f); // コルク面（同じ木色だと面が見えない）
            k.Cube(new Color(0.75f, 0.3f, 0.25f), 0, 1.92f, 0, 2.0f, 0.1f, 0.3f);        // 天板
            Color[] any =
            {
                Paper, new Color(1f, 0.95f, 0.6f), new Color(0.7f, 0.9f, 1f),
                new Color(1f, 0.8f, 0.85f), new Color(0.8f, 0.95f, 0.75f)
            };
            // The five notices are laid out with i % 3 for the column (x -0.55, 0, 0.55) and i / 3
            // for the row (y 1.5, then 1.08), so the lower row holds only two. Their tilts
            // alternate between 4 and -5 degrees, and each gets a red pin 0.12 above its centre.
            for (int i = 0; i < 5; i++)
            {
                float x = -0.55f + (i % 3) * 0.55f;
                float y = 1.5f - (i / 3) * 0.42f;
                k.Cube(any[i], x, y, 0.045f, 0.4f, 0.3f, 0.005f, 0, 0, i % 2 == 0 ? 4f : -5f);
                k.Sphere(new Color(0.9f, 0.2f, 0.2f), x, y + 0.12f, 0.05f, 0.04f, 0.04f, 0.02f);
            }
            if (font != null)
            {
                // The label sits on the front of the 0.3 deep top board, at z 0.16.
                Shapes.Label(text("town.label.notices"), parent, new Vector3(0, 1.92f, 0.16f),
                    0.10f, Paper, true, font);
            }
        }

        /// <summary>読書コーナー（敷物＋クッション＋低い本棚＋しま模様の日よけ）。</summary>
        private static void ReadingCorner(Kit k)
        {
            k.Cube(new Color(0.35f, 0.55f, 0.75f), 0, 0.01f, 0, 2.4f, 0.012f, 1.8f); // 敷物
            // red holds the three cushion colours, one for each cushion at x -0.75, 0 and 0.75.
            Color[] red = { new Color(0.95f, 0.55f, 0.3f), new Color(0.55f, 0.75f, 0.4f), new Color(0.85f, 0.45f, 0.6f) };
            for (int i = 0; i < 3; i++)
            {
                k.Solid(PrimitiveType.Cube, red[i], -0.75f + i * 0.75f, 0.12f, 0.2f, 0.6f, 0.22f, 0.6f);
            }
            // The low shelf's top is at 0.9, so the 12 books, centred at 1.05 with height 0.30,
            // stand on it, spaced 0.17 apart from x -0.95.
            k.Solid(PrimitiveType.Cube, Wood, 0, 0.45f, -0.75f, 2.2f, 0.9f, 0.3f);
            Color[] colors = { new Color(0.9f, 0.3f, 0.3f), new Color(0.3f, 0.5f, 0.9f), new Color(1f, 0.8f, 0.25f), new Color(0.6f, 0.4f, 0.85f) };
            for (int i = 0; i < 12; i++)
            {
                k.Cube(colors[i % colors.Length], -0.95f + i * 0.17f, 1.05f, -0.75f, 0.13f, 0.30f, 0.22f);
            }
            // Posts at x ±1.15 hold up the awning.
            for (int side = -1; side <= 1; side += 2)
            {
                k.Solid(PrimitiveType.Cylinder, Dark, side * 1.15f, 1.1f, -0.85f, 0.06f, 1.1f, 0.06f);
            }
            // Six 0.4 wide strips from x -1.0 to 1.0 alternate Paper and blue, together spanning
            // 2.4, and are all tilted 15° about x.
            for (int i = 0; i < 6; i++)
            {
                k.Cube(i % 2 == 0 ? Paper : new Color(0.35f, 0.55f, 0.75f), -1.0f + i * 0.4f, 2.15f, -0.5f, 0.4f, 0.04f, 0.8f, 15f, 0, 0);
            }
        }

        /// <summary>
        /// Wind chimes: a post and an arm, with a slowly turning and bobbing group of six tubes
        /// hanging from the end of the arm.
        /// </summary>
        private static void WindChimes(Kit k, Transform parent, GreyboxPalette palette)
        {
            k.Solid(PrimitiveType.Cylinder, Wood, 0, 1.10f, 0, 0.1f, 1.1f, 0.1f);
            k.Cube(Wood, 0.35f, 2.15f, 0, 0.8f, 0.07f, 0.07f);
            // The hanging part is its own group at the end of the arm (x 0.6), so the Spinner's
            // turn of 12° per second and its bob apply only to that group.
            Transform chimes = Shapes.Group("Chimes", parent, new Vector3(0.6f, 2.05f, 0), null).transform;
            Spinner sp = chimes.gameObject.AddComponent<Spinner>();
            sp.degreesPerSecond = new Vector3(0, 12f, 0);
            sp.bobAmplitude = 0.015f; // 風鈴の気まぐれな揺れ
            sp.bobSpeed = 1.1f;
            Kit ck = new Kit(chimes, palette);
            ck.Cyl(Wood, 0, 0, 0, 0.36f, 0.02f, 0.36f);
            // Six tubes are placed every 60° on radius 0.14, shortening from 0.50 to 0.25.
            // Centring each at -0.05 - len / 2 keeps every top at -0.05, just under the disc, so
            // only the lower ends differ.
            for (int i = 0; i < 6; i++)
            {
                float a = i * 60f * Mathf.Deg2Rad;
                float len = 0.50f - i * 0.05f;
                // Each tube colour is Metal moved 30% toward Rainbow[i], which requires Rainbow to
                // hold at least six entries.
                ck.Cyl(palette.Get(Color.Lerp(Metal, Rainbow[i], 0.3f), false), Mathf.Cos(a) * 0.14f, -0.05f - len / 2f,
                    Mathf.Sin(a) * 0.14f, 0.04f, len / 2f, 0.04f);
            }
            // A flat sphere sits at -0.55, level with the bottom of the longest tube.
            ck.Sphere(new Color(0.55f, 0.75f, 0.95f), 0, -0.55f, 0, 0.1f, 0.1f, 0.02f);
        }

        /// <summary>
        /// Lavender bed: a raised box of soil holding ten bushes in a zigzag, each topped with
        /// three flower spikes.
        /// </summary>
        private static void LavenderGarden(Kit k)
        {
            k.Solid(PrimitiveType.Cube, new Color(0.6f, 0.45f, 0.35f), 0, 0.15f, 0, 2.2f, 0.3f, 0.7f);
            k.Cube(new Color(0.35f, 0.25f, 0.15f), 0, 0.31f, 0, 2.1f, 0.02f, 0.6f);
            // The bushes run from x -0.9 to 0.9 in 0.2 steps, alternating between z -0.12 and 0.12
            // for even and odd i.
            for (int i = 0; i < 10; i++)
            {
                float x = -0.9f + i * 0.2f;
                float z = i % 2 == 0 ? -0.12f : 0.12f;
                k.Sphere(new Color(0.4f, 0.6f, 0.4f), x, 0.42f, z, 0.24f, 0.22f, 0.24f);
                // Three spikes 0.05 apart fan out at (f - 1) * 12, that is -12, 0 and 12 degrees
                // about z.
                for (int f = 0; f < 3; f++)
                {
                    k.Cube(new Color(0.6f, 0.45f, 0.85f), x - 0.05f + f * 0.05f, 0.62f, z, 0.03f, 0.16f, 0.03f, 0, 0, (f - 1) * 12f);
                }
            }
        }

        /// <summary>第3章の配置小物。</summary>
        private static bool BuildChapter3(string model, Kit k, Transform parent, GreyboxPalette palette)
        {
            // Works like BuildMore: returns true when the id names a prop built here, and false
            // otherwise so the caller can try the next table.
            switch (model)
            {
                case "archimedes_screw": ArchimedesScrew(k, parent, palette); return true;
                case "giant_pairs": GiantPairs(k); return true;
                case "leonardo_bridge": LeonardoBridge(k); return true;
                case "running_track": RunningTrack(k); return true;
                case "discobolus": Discobolus(k); return true;
                case "star_lookout": StarLookout(k, palette); return true;
                case "star_map": StarMap(k, palette); return true;
                case "andalusi_fountain": AndalusiFountain(k, palette); return true;
                case "water_wheel": WaterWheel(k, parent, palette); return true;
                case "wooden_bridge": WoodenBridge(k); return true;
                case "seabed_sign": SeabedSign(k); return true;
                case "meninas_copy": MeninasCopy(k); return true;
                case "star_lanterns": StarLanterns(k, palette); return true;
                case "station_piano": StationPiano(k); return true;
                case "covered_bench": CoveredBench(k); return true;
                case "calm_corner": CalmCorner(k); return true;
                default: return false;
            }
        }

        /// <summary>アルキメデスのスクリュー（用水路から斜めの円筒が水を運ぶ）。</summary>
        private static void ArchimedesScrew(Kit k, Transform parent, GreyboxPalette palette)
        {
            // A low basin with water sits at z -0.9 and a raised trough on a post at z 1.1; the
            // screw spans the gap between them.
            k.Solid(PrimitiveType.Cube, new Color(0.75f, 0.72f, 0.66f), 0, 0.2f, -0.9f, 1.2f, 0.4f, 1.0f);
            k.Cube(palette.Get(Water, true), 0, 0.41f, -0.9f, 1.0f, 0.02f, 0.8f);
            k.Solid(PrimitiveType.Cube, Wood, 0, 0.8f, 1.1f, 0.3f, 1.6f, 0.3f);
            k.Cube(Wood, 0, 1.62f, 1.1f, 0.8f, 0.1f, 0.5f);
            k.Cube(palette.Get(Water, true), 0, 1.68f, 1.1f, 0.65f, 0.02f, 0.35f);
            // The screw group sits at (0, 1.0, 0.1) and is tilted -35° about x, so it leans from
            // the basin up toward the trough.
            Transform screw = Shapes.Group("Screw", parent, new Vector3(0, 1.0f, 0.1f), Quaternion.Euler(-35f, 0, 0)).transform;
            Kit sk = new Kit(screw, palette);
            sk.Cyl(new Color(0.55f, 0.38f, 0.22f), 0, 0, 0, 0.42f, 1.15f, 0.42f, 90f);
            // Turning is nested inside Screw, so it inherits the tilt. Its Spinner, at 120° per
            // second about local z, spins the blades along the screw's own axis while the casing
            // stays still.
            Transform turning = Shapes.Group("Turning", screw, Vector3.zero).transform;
            turning.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0, 0, 120f);
            Kit wk = new Kit(turning, palette);
            // Nine blades run from z -1.0 to 1.0 in 0.25 steps, each turned 40° further about z
            // than the last; 9 * 40 = 360, so together they trace one full helical turn.
            for (int f = 0; f < 9; f++)
            {
                wk.Cube(Metal, 0, 0, -1.0f + f * 0.25f, 0.46f, 0.04f, 0.06f, 0, 0, f * 40f);
            }
            wk.Cube(new Color(0.55f, 0.38f, 0.22f), 0, 0, 1.25f, 0.06f, 0.5f, 0.06f);
        }

        /// <summary>巨大な神経衰弱（12枚のタイルのうち2枚がめくれてそろっている）。</summary>
        private static void GiantPairs(Kit k)
        {
            k.Solid(PrimitiveType.Cube, Wood, 0, 0.15f, 0, 2.6f, 0.12f, 2.0f);
            Color[] paint = { new Color(0.3f, 0.5f, 0.9f), new Color(0.9f, 0.3f, 0.35f) };
            Color[] tag = { new Color(1f, 0.8f, 0.2f), new Color(0.3f, 0.75f, 0.35f), new Color(0.6f, 0.4f, 0.85f) };
            // The 12 tiles form a 4 by 3 grid: i % 4 gives x (-0.9 to 0.9) and i / 4 gives z
            // (-0.6, 0, 0.6).
            for (int i = 0; i < 12; i++)
            {
                float x = -0.9f + (i % 4) * 0.6f;
                float z = -0.6f + (i / 4) * 0.6f;
                // Tiles 1 (row 0, column 1) and 6 (row 1, column 2) are the turned-up matching
                // pair, with Paper faces and the same tag[0] disc.
                bool paired = (i == 1) || (i == 6);
                // Face-down tiles take their paint by row through (i / 4) % 2, so rows 0 and 2 are
                // blue and row 1 is red, and each gets a small Paper diamond.
                k.Cube(paired ? Paper : paint[(i / 4) % 2], x, 0.225f, z, 0.48f, 0.03f, 0.48f);
                if (paired) { k.Sphere(tag[0], x, 0.25f, z, 0.24f, 0.02f, 0.24f); }
                else { k.Cube(Paper, x, 0.243f, z, 0.12f, 0.005f, 0.12f, 0, 45f, 0); }
            }
        }
    }
}
