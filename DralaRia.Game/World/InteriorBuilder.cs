using System.Collections.Generic;
using UnityEngine;
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.MiniGames.Definitions;

namespace DralaRia.Game.World;

/// <summary>
/// The room interior for a building: floor, rug, walls, an exit on the door side, warm lamps,
/// and the activities placed as freestanding signs, in a ring or along the walls.
/// </summary>
public sealed class InteriorBuilder
{
    private const float Half = 13f;
    private const float Height = 7.5f;
    private const float SignZ = -2f;
    private const float FaceZ = SignZ + 0.2f;
    private const float BoardY = 2.2f;
    private const float BoardWidth = 3.2f;
    private const float BoardHeight = 3.6f;
    private const float StationRadius = 8.6f;  // the ring a station stands on

    private readonly GameContext _context;
    private readonly GreyboxPalette _palette;
    private readonly InteriorDecor _decor;
    private readonly DralaRia.Content.InteriorThemeCatalog _themes;
    private Transform _room;
    private string _id;
    private LandmarkStyle _style;
    private IReadOnlyList<RoomStation> _stations;
    private Transform _inside;

    /// <summary>Most stations one room holds.</summary>
    public const int MaxStations = 13;
    // Between the centres of two signs along a wall.
    private const float WallGap = 3.6f;

    private static readonly Color CoinYellow = new Color(1f, 0.82f, 0.2f);

    /// <summary>
    /// Builds one sign's frame, board, number coin, title band, picture window and string lights,
    /// and returns an empty group where the picture goes. With BoardY 2.2 and BoardHeight 3.6, the
    /// board's top edge sits at y 4.0.
    /// </summary>
    private UnityEngine.Transform Sign(Transform parent, string title, int number, SignColours c)
    {
        // Every static piece goes under this group, so the whole group can be merged into one mesh
        // at the end. The labels are parented to the sign itself, so they stay out of that merge.
        var shapes = Shapes.Group("Shapes", parent, Vector3.zero).transform;
        var trim = _palette.Get(c.Frame);
        Shapes.Bevel("Plinth", shapes, new Vector3(0f, 0.2f, SignZ), new Vector3(BoardWidth + 0.3f, 0.4f, 1.1f), 0.12f, trim, true);
        Shapes.Bevel("Frame", shapes, new Vector3(0f, BoardY, SignZ - 0.1f),
            new Vector3(BoardWidth + 0.3f, BoardHeight + 0.3f, 0.3f), 0.15f, trim, false);
        Shapes.Visual(PrimitiveType.Cylinder, "Crest", shapes, new Vector3(0f, BoardHeight / 2f + BoardY, SignZ - 0.1f), new Vector3(2.5f, 0.15f, 2.5f), trim, Quaternion.Euler(90f, 0f, 0f));
        Shapes.Bevel("Board", shapes, new Vector3(0f, BoardY, SignZ), new Vector3(BoardWidth, BoardHeight, 0.4f), 0.15f, _palette.Get(c.Board), true);
        // The coin on top of the board carries the station's number.
        float coinY = BoardHeight / 2 + 0.55f + BoardY;
        // Only a lit sign gets the yellow coin. Others get a paled frame colour, so a grey or pale
        // sign never shows a bright coin.
        Color coin = c.Lit ? CoinYellow : Color.Lerp(c.Frame, GreyboxPalette.White, 0.4f);
        Shapes.Visual(PrimitiveType.Cylinder, "Coin", shapes, new Vector3(0f, coinY, FaceZ - 0.12f), new Vector3(0.95f, 0.06f, 0.95f), _palette.Get(coin), Quaternion.Euler(90f, 0f, 0f));
        // The number sits 0.08 in front of the coin's centre, so it shows on the coin's face
        // rather than inside it.
        Shapes.ExtrudedLabel(number.ToString(), parent, new Vector3(0f, coinY, FaceZ - 0.04f),
            0.5f, c.Ink, c.Ink, 0.03f, _context.Fonts.Heavy, facesPositiveZ: true);
        // The band is centred 0.7 below the board's top edge: 1.8 - 0.7 + 2.2 = 3.3.
        Shapes.Bevel("Band", shapes, new Vector3(0f, BoardHeight / 2 - 0.7f + BoardY, FaceZ + 0.03f), new Vector3(BoardWidth - 0.3f, 1.05f, 0.06f), 0.03f, _palette.Get(GreyboxPalette.White), false);
        Shapes.ExtrudedLabel(title, parent, new Vector3(0f, BoardHeight / 2 - 0.7f + BoardY, FaceZ + 0.08f),
            0.3f, c.Ink, c.Ink, 0.03f, _context.Fonts.Heavy, facesPositiveZ: true);
        // A round window for the picture below the band, with a rim in the frame colour.
        float windowY = BoardY - 0.55f;
        Shapes.Visual(PrimitiveType.Cylinder, "WindowRim", shapes, new Vector3(0f, windowY, FaceZ + 0.02f), new Vector3(2.05f, 0.03f, 2.05f), trim, Quaternion.Euler(90f, 0f, 0f));
        Shapes.Visual(PrimitiveType.Cylinder, "Window", shapes, new Vector3(0f, windowY, FaceZ + 0.04f), new Vector3(1.8f, 0.03f, 1.8f), _palette.Get(c.Window), Quaternion.Euler(90f, 0f, 0f));
        // Lamps down each side and an arc across the top, alternating — strung lights.
        // One material for each of the two colours, shared by every lamp.
        int bulb = 0;
        // Both materials are fetched once and shared by every bulb. The lit flag decides whether
        // either of them glows.
        UnityEngine.Material onM = _palette.Get(c.LightA, glow: c.Lit);
        UnityEngine.Material offM = _palette.Get(c.LightB, glow: c.Lit);
        float stripX = BoardWidth / 2f + 0.08f;
        // The rows start at 0.55 and stop below the board's top (4.0), so 9 rows are placed (0.55
        // to 3.91). The bulb count carries into the arc, which keeps the on/off alternation going
        // past the corner.
        for (float y = 0.55f; y < BoardHeight / 2f + BoardY; y += 0.42f, bulb++)
            for (int side = -1; side <= 1; side += 2)
                Shapes.Visual(PrimitiveType.Sphere, "Light", shapes, new Vector3(side * stripX,
                    y, FaceZ - 0.12f), Vector3.one * 0.15f, bulb % 2 == 0 ? onM : offM);
        const int Arc = 8;
        var ringOut = BoardWidth / 2f - 0.5f;
        // There are Arc + 1 = 9 bulbs on a half circle of radius 1.1 (BoardWidth/2 - 0.5), from
        // angle 0 to π, centred on the board's top edge.
        for (int s = 0; s <= Arc; s++)
        {
            float a = Mathf.PI * s / Arc;
            Shapes.Visual(PrimitiveType.Sphere, "Light", shapes, new Vector3(Mathf.Cos(a) * ringOut,
                BoardHeight / 2 + BoardY + Mathf.Sin(a) * ringOut, FaceZ - 0.12f),
                Vector3.one * 0.15f, bulb++ % 2 == 0 ? onM : offM);
        }
        // The merge runs only after every static piece exists. Anything added under "Shapes" later
        // would be left out of it.
        Batching.Combine(shapes.gameObject);
        // Where the picture goes, just in front of the window.
        return Shapes.Group("Picture", parent, new Vector3(0f, windowY, FaceZ + 0.07f)).transform;
    }

    /// <summary>The image for what an activity teaches, placed where it is read.</summary>
    private void Emblem(Transform at, string skill, Color ink, Color accent, string spotId = null)
    {
        var mat = _palette.Get(ink);
        var fill = _palette.Get(accent);
        var whiteM = _palette.Get(GreyboxPalette.White);
        // Mathematics shows the activity's own main operation, or what its id says it does.
        if (skill == "mathematics")
        {
            // The emblem text comes from the id first and the weighted skill second. A null detail
            // falls through to "1+2".
            var detail = MathsEmblem(spotId, MainSkillDetail(spotId));
            // Texts longer than three characters, such as "5>3" or "1<2<3", get the smaller size
            // so they fit the window.
            Text(at, detail, detail.Length > 3 ? 0.42f : 0.55f, ink, new Vector3(0, -0.45f, 0)); return;
        }
        // Reading and writing share the letters.
        if (skill is "reading" or "writing") { Text(at, "Abc", 0.42f, ink); return; }
        if (skill == "spanish") { Text(at, "Ñ", 0.6f, ink); return; }
        if (skill == "english") { Text(at, "ABC", 0.4f, ink); return; }
        if (skill is "logic" or "general_culture") { Text(at, "?", 0.7f, ink); return; }
        if (skill == "problem_solving") { Text(at, "!?", 0.6f, ink); return; }
        // A face-down card and one turned up, with a question on it — find the match.
        if (skill == "memory")
        {
            Shapes.Visual(PrimitiveType.Cube, "CardBack", at, new Vector3(-0.22f, 0.05f, 0f), new Vector3(0.55f, 0.75f, 0.04f), fill, Quaternion.Euler(0f, 0f, 12f));
            Shapes.Visual(PrimitiveType.Cube, "Card", at, new Vector3(0.22f, -0.03f, 0.04f), new Vector3(0.55f, 0.75f, 0.04f), whiteM, Quaternion.Euler(0f, 0f, -10f));
            Shapes.Visual(PrimitiveType.Cube, "CardEdge", at, new Vector3(0.22f, -0.03f, 0.02f), new Vector3(0.61f, 0.81f, 0.03f), mat, Quaternion.Euler(0f, 0f, -10f));
            Text(at, "?", 0.36f, ink, new Vector3(0.23f, -0.03f, 0.08f));
            return;
        }
        // No bull's-eye. An eye, with the pupil in it.
        if (skill is "attention" or "executive")
        {
            Shapes.Visual(PrimitiveType.Sphere, "Eye", at, Vector3.zero, new Vector3(1.1f, 0.62f, 0.1f), whiteM);
            Shapes.Visual(PrimitiveType.Sphere, "EyeLine", at, new Vector3(0f, 0f, -0.02f), new Vector3(1.2f, 0.7f, 0.08f), mat);
            Shapes.Visual(PrimitiveType.Sphere, "Iris", at, new Vector3(0f, 0f, 0.04f), new Vector3(0.48f, 0.48f, 0.06f), fill);
            Shapes.Visual(PrimitiveType.Sphere, "Pupil", at, new Vector3(0f, 0f, 0.07f), new Vector3(0.22f, 0.22f, 0.04f), mat);
            Shapes.Visual(PrimitiveType.Sphere, "Shine", at, new Vector3(0.08f, 0.08f, 0.1f), new Vector3(0.08f, 0.08f, 0.02f), whiteM);
            return;
        }
        // A heart, made like the others of primitives.
        if (skill == "consciousness") { ActivitySpot.Heart(_palette, at, Vector3.zero, 0.9f); return; }
        // Two notes joined by a beam, and no staff.
        if (skill == "music")
        {
            foreach (float x in new[] { -0.3f, 0.3f })
            {
                Shapes.Visual(PrimitiveType.Sphere, "NoteHead", at, new Vector3(x - 0.1f, -0.32f, 0f), new Vector3(0.32f, 0.24f, 0.08f), mat, Quaternion.Euler(0f, 0f, 20f));
                Shapes.Visual(PrimitiveType.Cube, "Stem", at, new Vector3(x + 0.04f, 0.02f, 0f), new Vector3(0.06f, 0.7f, 0.06f), mat);
            }
            Shapes.Visual(PrimitiveType.Cube, "Beam", at, new Vector3(0.04f, 0.36f, 0f), new Vector3(0.66f, 0.12f, 0.06f), mat, Quaternion.Euler(0f, 0f, 8f));
            return;
        }
        if (skill == "geography")
        {
            // A globe with three lands on it.
            Shapes.Visual(PrimitiveType.Sphere, "Globe", at, Vector3.zero, new Vector3(0.95f, 0.95f, 0.1f), _palette.Get(new Color(0.30f, 0.62f, 0.95f)));
            var land = _palette.Get(new Color(0.35f, 0.78f, 0.40f));
            Shapes.Visual(PrimitiveType.Sphere, "Land", at, new Vector3(-0.15f, 0.18f, 0.05f), new Vector3(0.38f, 0.30f, 0.04f), land, Quaternion.Euler(0f, 0f, 25f));
            Shapes.Visual(PrimitiveType.Sphere, "Land", at, new Vector3(0.20f, -0.15f, 0.05f), new Vector3(0.30f, 0.36f, 0.04f), land, Quaternion.Euler(0f, 0f, -15f));
            Shapes.Visual(PrimitiveType.Sphere, "Land", at, new Vector3(-0.22f, -0.25f, 0.05f), new Vector3(0.16f, 0.12f, 0.04f), land);
            return;
        }

        if (skill == "history")
        {
            // A column: top, base and three flutes, the middle one in the accent colour.
            Shapes.Visual(PrimitiveType.Cube, "Top", at, new Vector3(0, 0.38f, 0), new Vector3(0.75f, 0.14f, 0.08f), fill);
            Shapes.Visual(PrimitiveType.Cube, "Base", at, new Vector3(0, -0.38f, 0), new Vector3(0.75f, 0.14f, 0.08f), fill);
            for (int f = -1; f <= 1; f++)
                Shapes.Visual(PrimitiveType.Cube, "Flute", at, new Vector3(f * 0.15f, 0, 0), new Vector3(0.11f, 0.62f, 0.06f), f == 0 ? fill : mat);
            return;
        }
        if (skill is "science" or "chemistry")
        {
            // A flask with bubbles rising out of it.
            Shapes.Visual(PrimitiveType.Sphere, "Glass", at, new Vector3(0, -0.15f, 0), new Vector3(0.75f, 0.75f, 0.06f), mat);
            Shapes.Visual(PrimitiveType.Sphere, "Liquid", at, new Vector3(0, -0.15f, 0.03f), new Vector3(0.65f, 0.65f, 0.04f), fill);
            Shapes.Visual(PrimitiveType.Cube, "Neck", at, new Vector3(0, 0.32f, 0), new Vector3(0.20f, 0.40f, 0.06f), mat);
            Shapes.Visual(PrimitiveType.Sphere, "Bubble", at, new Vector3(0.18f, 0.35f, 0.04f), Vector3.one * 0.10f, whiteM);
            Shapes.Visual(PrimitiveType.Sphere, "Bubble", at, new Vector3(0.28f, 0.50f, 0.04f), Vector3.one * 0.07f, whiteM);
            return;
        }
        if (skill == "physics")
        {
            // An apple with a stalk and a leaf.
            var apple = _palette.Get(new Color(0.92f, 0.25f, 0.25f));
            Shapes.Visual(PrimitiveType.Sphere, "Apple", at, new Vector3(0, -0.08f, 0), new Vector3(0.75f, 0.7f, 0.08f), apple);
            Shapes.Visual(PrimitiveType.Cube, "Stalk", at, new Vector3(0, 0.32f, 0), new Vector3(0.05f, 0.2f, 0.05f), _palette.Get(new Color(0.45f, 0.30f, 0.15f)));
            Shapes.Visual(PrimitiveType.Sphere, "Leaf", at, new Vector3(0.14f, 0.36f, 0), new Vector3(0.24f, 0.10f, 0.04f), _palette.Get(new Color(0.35f, 0.75f, 0.35f)), Quaternion.Euler(0, 0, 25f));
            return;
        }
        if (skill == "creativity")
        {
            // A palette with a thumb hole, and four colours around it.
            Shapes.Visual(PrimitiveType.Sphere, "Palette", at, Vector3.zero, new Vector3(1.05f, 0.75f, 0.06f), _palette.Get(new Color(0.85f, 0.65f, 0.4f)));
            var paints = new[] { new Color(0.95f, 0.30f, 0.30f), new Color(1f, 0.82f, 0.2f), new Color(0.30f, 0.65f, 1f), new Color(0.40f, 0.80f, 0.40f) };
            for (int p = 0; p < paints.Length; p++)
            {
                float a = Mathf.PI * (0.2f + p * 0.22f);
                Shapes.Visual(PrimitiveType.Sphere, "Paint", at, new Vector3(Mathf.Cos(a) * 0.32f, Mathf.Sin(a) * 0.20f, 0.04f), new Vector3(0.18f, 0.18f, 0.04f), _palette.Get(paints[p]));
            }
            Shapes.Visual(PrimitiveType.Sphere, "Hole", at, new Vector3(-0.15f, -0.18f, 0.04f), new Vector3(0.14f, 0.10f, 0.03f), whiteM);
            return;
        }
        // Any skill not matched above, including null, shows a question mark.
        Text(at, "?", 0.7f, ink);
    }

    private void Text(Transform at, string text, float size, Color ink, Vector3? offset = null)
    {
        // The side of the lettering is the ink darkened by 30%, so the extrusion reads as depth.
        Shapes.ExtrudedLabel(text, at, offset ?? Vector3.zero, size, ink, Color.Lerp(ink, Color.black, 0.3f), 0.04f, _context.Fonts.Heavy, facesPositiveZ: true);
    }

    /// <summary>A padlock, for a activity whose level isn't reached — said by its shape, because the words are still a lesson away.</summary>
    private void Padlock(Transform at)
    {
        var lockM = _palette.Get(new Color(0.95f, 0.75f, 0.25f));
        Shapes.Bevel("LockBody", at, new Vector3(0, -0.15f, 0.05f), new Vector3(0.8f, 0.65f, 0.12f), 0.08f, lockM, false);
        Shapes.Visual(PrimitiveType.Cube, "ShackleL", at, new Vector3(-0.24f, 0.32f, 0.03f), new Vector3(0.1f, 0.4f, 0.08f), lockM);
        Shapes.Visual(PrimitiveType.Cube, "ShackleR", at, new Vector3(0.24f, 0.32f, 0.03f), new Vector3(0.1f, 0.4f, 0.08f), lockM);
        Shapes.Visual(PrimitiveType.Cube, "ShackleTop", at, new Vector3(0, 0.5f, 0.03f), new Vector3(0.58f, 0.1f, 0.08f), lockM);
        Shapes.Visual(PrimitiveType.Cube, "Keyhole", at, new Vector3(0, -0.18f, 0.12f), new Vector3(0.1f, 0.24f, 0.02f), _palette.Get(GreyboxPalette.Dark));
    }

    /// <summary>
    /// The text on a mathematics sign: what the activity's id says it does — comparing,
    /// estimating, ordering, the clock, the number line, money — otherwise its main operation.
    /// </summary>
    public static string MathsEmblem(string spotId, string detail)
    {
        // Null is treated as empty, and the checks ignore case. Order matters: an id holding both
        // "compare" and "order" gets "5>3".
        string id = (spotId ?? string.Empty).ToLowerInvariant();
        if (id.Contains("compare")) return "5>3";
        if (id.Contains("estimate")) return "~20";
        if (id.Contains("order")) return "1<2<3";
        if (id.Contains("clock")) return "12:30";
        if (id.Contains("number_line")) return "0..10";
        if (id.Contains("coins") || id.Contains("change") || id.Contains("price") || id.Contains("budget")) return "5+2";
        // Only the known details map to their own text. Anything else, null included, shows "1+2".
        return detail switch
        {
            "fractions" => "1/2",
            "division" => "8:2",
            "multiplication" => "3x4",
            "subtraction" => "5-2",
            "problem_solving" => "2+?",
            "mental_calculation" => "9+6",
            _ => "1+2",
        };
    }

    /// An activity's main operation — "mathematics.subtraction" → "subtraction".
    private string MainSkillDetail(string spotId)
    {
        // Returns null when the spot has no activity, no skills, or a main skill id with no dot.
        // For example, plain "mathematics" gives null, not "".
        if (spotId == null || !_context.Activities.Catalog.TryGetForSpot(spotId, out var activity)
            || activity.Skills == null || activity.Skills.Count == 0) return null;
        var main = activity.Skills[0];
        // A strict greater-than means that on equal weights the earliest skill in the list wins.
        foreach (var w in activity.Skills) if (w.Weight > main.Weight) main = w;
        var id = main.Id ?? ""; int dot = id.IndexOf('.');
        return dot >= 0 ? id.Substring(dot + 1) : null;
    }

    /// The skill on a sign: the activity's main one — "mathematics.subtraction" → "mathematics".
    private string MainSkill(string spotId)
    {
        // Unlike MainSkillDetail, a null spotId is not checked here before it is passed to the
        // catalog.
        if (!_context.Activities.Catalog.TryGetForSpot(spotId, out var activity)
            || activity.Skills == null || activity.Skills.Count == 0) return null;
        var main = activity.Skills[0];
        foreach (var s in activity.Skills) { if (s.Weight > main.Weight) main = s; }
        var id = main.Id ?? "";
        int dot = id.IndexOf('.');
        // An id with no dot is returned whole, so a plain "music" stays "music".
        return dot >= 0 ? id.Substring(0, dot) : id;
    }

    public InteriorBuilder(GameContext context, InteriorDecor decor = null, DralaRia.Content.InteriorThemeCatalog themes = null)
    {
        _context = context;
        _palette = context.Palette;
        _decor = decor;
        _themes = themes;
    }

    /// <summary>Builds the interior and returns the spot children arrive at.</summary>
    /// <param name="fillLater">True when the furniture and stations are left for <see cref="Fill"/>.</param>
    public Transform Build(Transform parent, Vector3 centre, string id, LandmarkStyle style, IReadOnlyList<RoomStation> stations, Transform outside, bool fillLater = false)
    {
        // Everything in the room is placed relative to this group, so the room can be built at any
        // centre.
        var room = Shapes.Group("Interior_" + style.Name, parent, centre).transform;

        // The building's palette on its walls — a pale tint of the wall, not the wall itself.
        var wallM = _palette.Get(Color.Lerp(style.Wall, GreyboxPalette.White, 0.35f));
        var trimM = _palette.Get(style.Trim);
        Shapes.Solid(PrimitiveType.Cube, "Floor", room, new Vector3(0, -0.25f, 0), new Vector3(Half * 2 + 1, 0.5f, Half * 2 + 1), _palette.Get(new Color(0.93f, 0.9f, 0.84f)));

        // Four walls and a ceiling, so it reads as a room from outside as well as in.
        Shapes.Solid(PrimitiveType.Cube, "WallN", room, new Vector3(0, Height / 2, Half), new Vector3(Half * 2 + 1, Height, 0.6f), wallM);
        // The east and west walls are 2 shorter (25) than the north and south ones (27), so they
        // fit between those walls without overlapping them.
        Shapes.Solid(PrimitiveType.Cube, "WallE", room, new Vector3(Half, Height / 2, 0), new Vector3(0.6f, Height, Half * 2 - 1), wallM);
        Shapes.Solid(PrimitiveType.Cube, "WallW", room, new Vector3(-Half, Height / 2, 0), new Vector3(0.6f, Height, Half * 2 - 1), wallM);
        Shapes.Solid(PrimitiveType.Cube, "WallS", room, new Vector3(0, Height / 2, -Half), new Vector3(Half * 2 + 1, Height, 0.6f), wallM);
        Shapes.Solid(PrimitiveType.Cube, "Ceiling", room, new Vector3(0, Height + 0.25f, 0), new Vector3(Half * 2 + 1, 0.5f, Half * 2 + 1), _palette.Get(Color.Lerp(style.Wall, GreyboxPalette.White, 0.6f)));

        // The exit on the south wall: a frame in the trim colour, a glow behind the door, and a
        // mat in front of it.
        float LeaveZ = -Half + 0.3f;
        var leaveGroup = Shapes.Group("Exit", room, new Vector3(0, 0, LeaveZ)).transform;
        var leaveFrame = _palette.Get(Color.Lerp(style.Trim, Color.black, 0.15f));
        Shapes.Solid(PrimitiveType.Cube, "FrameL", leaveGroup, new Vector3(-1.4f, 1.6f, 0.08f), new Vector3(0.3f, BoardWidth, 0.16f), leaveFrame);
        Shapes.Solid(PrimitiveType.Cube, "FrameR", leaveGroup, new Vector3(1.4f, 1.6f, 0.08f), new Vector3(0.3f, BoardWidth, 0.16f), leaveFrame);
        Shapes.Solid(PrimitiveType.Cube, "FrameTop", leaveGroup, new Vector3(0, 3.3f, 0.08f), new Vector3(3.1f, 0.3f, 0.16f), leaveFrame);
        Shapes.Visual(PrimitiveType.Cube, "ExitGlow", leaveGroup, new Vector3(0, 1.5f, 0.02f), new Vector3(2.5f, 3f, 0.01f), _palette.Get(new Color(0.8f, 0.94f, 1f), glow: true));
        Shapes.Visual(PrimitiveType.Cube, "ExitMat", leaveGroup, new Vector3(0, 0.02f, 1.2f), new Vector3(2.6f, 0.03f, 1.6f), trimM);

        // A light by the exit, starting dark; the doorway is given it as its glow.
        var glow = new GameObject("ExitLight").AddComponent<Light>();
        glow.transform.SetParent(leaveGroup, false);
        glow.transform.localPosition = new Vector3(0f, 1.6f, 1.2f);
        glow.type = LightType.Point;
        glow.color = new Color(0.85f, 0.95f, 1f);
        glow.range = 6f;
        // Intensity 0 keeps the light dark at first. The doorway gets it together with the value
        // 1.6 to use as its glow.
        glow.intensity = 0f;
        // The door leaf hangs from a hinge at its left edge, so leaving swings it open.
        var leaf = Shapes.Group("ExitDoor", leaveGroup, new Vector3(-1.25f, 0, 0.1f)).transform;
        Shapes.Bevel("Leaf", leaf, new Vector3(1.25f, 1.5f, 0.06f), new Vector3(2.5f, 3f, 0.12f), 0.05f,
            _palette.Get(Color.Lerp(style.Accent, Color.black, 0.3f)), false);
        // The knob is a child of the hinge, so it swings with the leaf.
        Shapes.Visual(PrimitiveType.Sphere, "Knob", leaf, new Vector3(2.15f, 1.4f, 0.16f),
            Vector3.one * 0.18f, _palette.Get(new Color(1f, 0.85f, 0.35f)));
        var exitTrigger = leaveGroup.gameObject.AddComponent<BoxCollider>();
        exitTrigger.isTrigger = true;
        // Just in front of the frame, so crossing it is what touches this.
        exitTrigger.center = new Vector3(0f, 1.3f, 0.45f);
        exitTrigger.size = new Vector3(2.4f, 2.6f, 1.1f);
        var door = leaveGroup.gameObject.AddComponent<Doorway>();
        door.Init(_context, id + ".exit", "prompt.leave_building", style.NameKey, outside);
        // The leaf is handed over with 95 degrees of swing.
        door.AddLeaf(leaf, 95f);
        door.SetGlow(glow, 1.6f);

        // Arrival point: inside the exit, towards the middle of the room.
        var arrival = Shapes.Group("Arrival", room, new Vector3(0, 0.1f, -7.6f)).transform;

        // These are kept for FillInto, which may run now or later from Fill.
        _room = room;
        _id = id;
        _style = style;
        _stations = stations;
        if (!fillLater)
        {
            FillInto(room);
        }
        return arrival;
    }

    /// <summary>Builds the furniture and stations when they were left for later and aren't there yet.</summary>
    public void Fill()
    {
        // The guard means a second call does nothing until Empty has run. It also does nothing
        // before Build has run.
        if (_room == null || _inside != null) return;
        _inside = Shapes.Group("Inside", _room, Vector3.zero).transform;
        FillInto(_inside);
        SurfaceSkins.Dress(_inside.gameObject);
        RenderBudget.Trim(_inside);
    }

    /// <summary>Puts the furniture away, and its meshes with it.</summary>
    public void Empty()
    {
        if (_inside != null) Object.Destroy(_inside.gameObject);
        // This is cleared so the next Fill can build the inside again.
        _inside = null;
    }

    private void FillInto(Transform room)
    {
        // A rug in the middle of the stations.
        var style = _style; var stations = _stations; var id = _id;
        var rug = _palette.Get(Color.Lerp(style.Accent, GreyboxPalette.White, 0.25f));
        Shapes.Visual(PrimitiveType.Cylinder, "Rug", room, new Vector3(0, 0.02f, 0.5f), new Vector3(9f, 0.02f, 9f), rug);
        var rugInner = _palette.Get(Color.Lerp(style.Wall, GreyboxPalette.White, 0.2f));
        Shapes.Visual(PrimitiveType.Cylinder, "RugInner", room, new Vector3(0, 0.03f, 0.5f), new Vector3(6f, 0.02f, 6f), rugInner);

        // A coloured skirt at the foot of each wall — the room's dressing.
        var skirtM = _palette.Get(style.Trim);
        Shapes.Visual(PrimitiveType.Cube, "SkirtN", room, new Vector3(0, 0.3f, Half - 0.32f), new Vector3(Half * 2 - 1, 0.6f, 0.06f), skirtM);
        Shapes.Visual(PrimitiveType.Cube, "SkirtE", room, new Vector3(Half - 0.32f, 0.3f, 0), new Vector3(0.06f, 0.6f, Half * 2 - 1), skirtM);
        Shapes.Visual(PrimitiveType.Cube, "SkirtW", room, new Vector3(-Half + 0.32f, 0.3f, 0), new Vector3(0.06f, 0.6f, Half * 2 - 1), skirtM);
        var beamM = skirtM; // the ceiling beams share the skirt's colour
        for (int b = -2; b <= 2; b++)
        {
            // Five beams sit at x -10, -5, 0, 5 and 10, each running the room's depth.
            Shapes.Visual(PrimitiveType.Cube, "Beam" + b, room, new Vector3(b * 5, Height - 0.2f, 0), new Vector3(0.4f, 0.4f, Half * 2 - 1), beamM);
        }

        // The building's name on the back wall.
        Shapes.ExtrudedLabel(_context.Text.Get(style.NameKey), room,
            new Vector3(0f, Height - 1.3f, Half - 0.32f), 1.2f, GreyboxPalette.White, style.Trim, 0.12f, _context.Fonts.Heavy, facesPositiveZ: false);

        // Lamps on a cord from the ceiling — the light in the room, not a glow on a wall.
        for (int x = -1; x <= 1; x += 2)
            for (int z = -1; z <= 1; z += 2)
            {
                // Four lamps sit at (±5, 6.2, ±5). Each light sits 0.3 below its bulb, so the bulb
                // mesh does not enclose it.
                var cb = new Vector3(x * 5f, Height - 1.3f, z * 5f);
                var l = new GameObject("Lamp").AddComponent<Light>();
                l.transform.SetParent(room, false);
                l.transform.localPosition = cb - new Vector3(0, 0.3f, 0);
                // A range of 20 from ±5 covers the whole 26-wide room from every lamp.
                l.type = LightType.Point; l.range = 20f; l.intensity = 1.9f;
                l.color = new Color(1f, 0.93f, 0.8f);
                Shapes.Visual(PrimitiveType.Cylinder, "Cord", room, cb + new Vector3(0, 0.6f, 0), new Vector3(0.05f, 0.5f, 0.05f), _palette.Get(GreyboxPalette.Dark));
                Shapes.Visual(PrimitiveType.Sphere, "Bulb", room, cb, Vector3.one * 0.7f, _palette.Get(new Color(1f, 0.92f, 0.7f), glow: true));
            }

        // Where the stations go; the dressing is told so it keeps clear of them.
        var places = StationPlaces(stations.Count);
        var theme = _themes?.Find(style.NameKey);
        if (_decor != null && theme != null)
        {
            // The building's theme dresses the room; without one, a pot plant in each corner.
            _decor.Dress(room, style, theme, Half, places);
        }
        else
        {
            for (int px = -1; px <= 1; px += 2)
                for (int pz = -1; pz <= 1; pz += 2)
                {
                    var pot = new Vector3(px * (Half - 1.4f), 0, pz * (Half - 1.4f));
                    Shapes.Solid(PrimitiveType.Cylinder, "Pot", room, pot + new Vector3(0, 0.4f, 0), new Vector3(0.9f, 0.4f, 0.9f), _palette.Get(new Color(0.85f, 0.5f, 0.35f)));
                    Shapes.Visual(PrimitiveType.Sphere, "Leaves", room, pot + new Vector3(0, 1.5f, 0), new Vector3(1.6f, 1.9f, 1.6f), _palette.Get(GreyboxPalette.Leaves));
                }
        }

        // The loop runs over places, not stations, so stations beyond MaxStations are never built.
        for (int i = 0; i < places.Count; i++)
        {
            Station(room, places[i].Position, places[i].Rotation, stations[i], number: i + 1);
        }

        // A challenge around the stations — only where there are spots to use in it.
        var spots = new System.Collections.Generic.List<string>();
        // Only stations whose spot really has an activity count. Coming-soon ones with no SpotId
        // are left out.
        foreach (var st in stations) if (st.SpotId != null && _context.Activities.HasActivity(st.SpotId)) spots.Add(st.SpotId);
        // Fewer than three usable spots means there is no challenge at all.
        if (spots.Count >= 3)
            ChallengeSpot.Create(_context, room, id, spots, new Vector3(5.5f, 0, -(StationRadius + 0.9f)));
    }

    /// <summary>
    /// Where each station goes: a ring while there are few enough for it to be comfortable,
    /// otherwise along the walls — the middle of the floor stays empty either way.
    /// </summary>
    public static System.Collections.Generic.List<(UnityEngine.Vector3 Position, UnityEngine.Quaternion Rotation)> StationPlaces(int count)
    {
        // Zero gives an empty ring. One station sits straight ahead at (0, 0, 9.1).
        if (count <= 5)
        {
            var ring = new System.Collections.Generic.List<(UnityEngine.Vector3, UnityEngine.Quaternion)>();
            for (int i = 0; i < count; i++)
            {
                // The spread grows 45° per gap, capped at 150°. Three stations give 90° (135°,
                // 90°, 45°); five give 150° (165° down to 15° in steps of 37.5°).
                float span = UnityEngine.Mathf.Min(150f, 45f * Mathf.Max(1, count - 1));
                float angle = (count == 1 ? 90f : 90f + span / 2f - i * (span / Mathf.Max(1, count - 1))) * Mathf.Deg2Rad;
                var position = new UnityEngine.Vector3(Mathf.Cos(angle) * StationRadius, 0f, Mathf.Sin(angle) * StationRadius + 0.5f);
                // Every ring sign faces the rug centre at (0, 0, 0.5), not the room's origin.
                ring.Add((position, UnityEngine.Quaternion.LookRotation((new UnityEngine.Vector3(0, 0, 0.5f) - position).normalized, UnityEngine.Vector3.up)));
            }
            return ring;
        }
        return WallSlots(count);
    }

    private static System.Collections.Generic.List<(UnityEngine.Vector3 Position, UnityEngine.Quaternion Rotation)> WallSlots(int count)
    {
        // Counts above 13 are clamped, so the list can be shorter than asked for.
        count = Mathf.Min(count, MaxStations);
        // The back row holds 5 only at the full 13; otherwise at most 4. For example, 13 gives 5 +
        // 4 + 4, and 7 gives 4 + 2 + 1.
        int southCount = count >= MaxStations ? 5 : Mathf.Min(4, count);
        int sides = count - southCount;
        // An odd remainder puts the extra sign on the -x wall.
        int right = (sides + 1) / 2;
        int left = sides / 2;
        var slots = new System.Collections.Generic.List<(UnityEngine.Vector3, UnityEngine.Quaternion)>();
        var pastRight = UnityEngine.Quaternion.LookRotation(Vector3.right, Vector3.up);     // faces +x
        var pastLeft = UnityEngine.Quaternion.LookRotation(Vector3.left, Vector3.up);       // faces -x
        var facingNorth = UnityEngine.Quaternion.LookRotation(Vector3.back, Vector3.up);    // faces -z
        // The west wall first, then the back wall, then the east wall, numbered in that order.
        for (int k = right - 1; k >= 0; k--)
        {
            // Side signs run along z from 3.2 downwards in steps of 3.6. At k = 3 a sign stands at
            // -7.6. The loop counts k down so numbering runs towards the back wall.
            slots.Add((new UnityEngine.Vector3(-StationRadius, 0f, BoardWidth - k * WallGap), pastRight));
        }
        for (int i = 0; i < southCount; i++)
        {
            // The row is centred on x = 0. Five signs stand at -7.2, -3.6, 0, 3.6 and 7.2, all at
            // z 9.1.
            float x = (i - (southCount - 1) / 2f) * WallGap;
            slots.Add((new UnityEngine.Vector3(x, 0f, StationRadius + 0.5f), facingNorth));
        }
        for (int k = 0; k < left; k++)
        {
            // The +x wall counts k upwards, so numbering continues away from the back wall.
            slots.Add((new UnityEngine.Vector3(StationRadius, 0f, BoardWidth - k * WallGap), pastLeft));
        }
        return slots;
    }

    /// <summary>
    /// One activity station: an open sign with its emblem and a locked one with a padlock, and
    /// the spot that switches between them. A station that is still to come gets a pale sign.
    /// </summary>
    private void Station(Transform room, Vector3 localPosition, Quaternion rotation, RoomStation station, int number)
    {
        // A SoonKey wins over everything else, and no activity spot is made for such a station.
        if (station.SoonKey != null)
        {
            SoonStation(room, localPosition, rotation, station, number);
            return;
        }
        var root = Shapes.Group("Station_" + station.SpotId, room, localPosition, rotation).transform;
        // When no activity is found, the spot id itself is used as the text key.
        var titleKey = _context.Activities.Catalog.TryGetForSpot(station.SpotId, out var activity) ? activity.TitleKey : station.SpotId;
        var title = Wrap(_context.Text.Get(titleKey), 14);
        var open = Shapes.Group("Open", root, Vector3.zero);
        var colours = SignColours.Bright(station.Color);
        // The open sign's board colour becomes the emblem's accent.
        Emblem(Sign(open.transform, title, number, colours), MainSkill(station.SpotId), colours.Ink, colours.Board, station.SpotId);
        var locked = Shapes.Group("Locked", root, Vector3.zero);
        Padlock(Sign(locked.transform, title, number, SignColours.Grey()));
        // The locked sign starts hidden. The spot switches between the two groups from here on.
        locked.SetActive(false);
        var spot = ActivitySpot.Create(_context, root, station.SpotId, titleKey, Vector3.zero, station.Color, "prompt.play_activity");
        spot.SetLockVisuals(new[] { open }, new[] { locked });
        spot.SetPanel(new Vector3(0f, 0f, -1.75f));
        spot.PlaceHeart(new Vector3(0f, 5.75f, -2f), 0.75f);
        spot.PlaceStars(new Vector3(0f, 5.2f, -1.78f), 0.36f);
    }

    /// <summary>A pale sign for an activity still to come, with "soon" in its window.</summary>
    private void SoonStation(Transform room, Vector3 localPosition, Quaternion rotation, RoomStation station, int number)
    {
        var root = Shapes.Group("Soon_" + station.SoonKey, room, localPosition, rotation).transform;
        var colours = SignColours.Pale(station.Color);
        var picture = Sign(root, Wrap(_context.Text.Get(station.SoonKey), 14), number, colours);
        Shapes.Label(Wrap(_context.Text.Get("station.soon"), 10), picture, new Vector3(0f, 0f, 0.02f), 0.24f, colours.Ink, true, _context.Fonts.Heavy);
    }

    /// <summary>Breaks a text longer than maxLine onto two lines, at the space nearest its middle.</summary>
    private static string Wrap(string text, int maxLine)
    {
        // Null, empty, or anything up to maxLine is returned unchanged. A text with no space is
        // also left on one line.
        if (string.IsNullOrEmpty(text) || text.Length <= maxLine) return text;
        int middle = text.Length / 2;
        int best = -1;
        for (int i = 0; i < text.Length; i++)
        {
            // The strict less-than keeps the earlier space on a tie. For "hello big world" (15
            // characters, middle 7), the spaces at 5 and 9 are both 2 away, so the break falls at
            // 5.
            if (text[i] == ' ' && (best < 0 || Mathf.Abs(i - middle) < Mathf.Abs(best - middle))) best = i;
        }
        // The chosen space is dropped and replaced by the newline.
        return best >= 0 ? text.Substring(0, best) + "\n" + text.Substring(best + 1) : text;
    }

    /// <summary>
    /// The colours of a sign: bright from the station's own hue for an open activity, grey
    /// while it is locked, and pale for one still to come.
    /// </summary>
    private readonly struct SignColours
    {
        public readonly Color Board, Frame, Ink, Window, LightA, LightB;
        public readonly bool Lit;
        public SignColours(Color board, Color frame, Color ink, Color window, Color lightA, Color lightB, bool lit)
            { Board = board; Frame = frame; Ink = ink; Window = window; LightA = lightA; LightB = lightB; Lit = lit; }

        public static SignColours Bright(Color station)
        {
            Color.RGBToHSV(station, out var h, out var s, out var v);
            // Saturation is held to 0.5–0.8 and brightness to at least 0.92, so dark or washed-out
            // station colours still give a bright board.
            var board = Color.HSVToRGB(h, Mathf.Clamp(s, 0.5f, 0.8f), Mathf.Max(v, 0.92f));
            // The frame hue is shifted 0.38 round the colour wheel and wrapped back into 0–1. For
            // example, 0.8 becomes 0.18.
            var frame = Color.HSVToRGB(Mathf.Repeat(h + 0.38f, 1f), 0.62f, 0.98f);
            var ink = Color.HSVToRGB(h, 0.75f, 0.42f);
            var window = Color.HSVToRGB(h, 0.12f, 1f);
            return new SignColours(board, frame, ink, window, new Color(1f, 0.93f, 0.55f), Color.HSVToRGB(Mathf.Repeat(h + 0.38f, 1f), 0.35f, 1f), true);
        }

        /// <summary>
        /// Both light colours are equal and unlit, so a locked sign shows no alternating lights.
        /// </summary>
        public static SignColours Grey()
            => new SignColours(new Color(0.66f, 0.68f, 0.74f), new Color(0.52f, 0.54f, 0.6f), new Color(0.38f, 0.4f, 0.46f),
                new Color(0.86f, 0.87f, 0.9f), new Color(0.75f, 0.76f, 0.8f), new Color(0.75f, 0.76f, 0.8f), false);

        public static SignColours Pale(Color station)
        {
            var c = Bright(station);
            // The ink is kept from the bright set, so text on the paled board keeps its contrast.
            return new SignColours(Color.Lerp(c.Board, GreyboxPalette.White, 0.55f), Color.Lerp(c.Frame, GreyboxPalette.White, 0.5f),
                c.Ink, GreyboxPalette.White, new Color(0.9f, 0.9f, 0.88f), new Color(0.9f, 0.9f, 0.88f), false);
        }
    }
}
