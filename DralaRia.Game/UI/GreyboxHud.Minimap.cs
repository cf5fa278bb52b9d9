/*
 * Draws the wayfinding and pause-menu parts of the HUD: a round minimap, a compass, waypoint and
 * player marks, and the menu panel with its volume bars. PaintMinimap fills a reused texture by
 * sampling the map sheet around a centre turned by yaw, and CollectMarks rebuilds _minimapMarks
 * and the waypoint fields in the same 110-unit frame. DrawWayfinding and DrawMinimap then read
 * that shared state, so both fill steps must run before drawing for the marks to match the
 * picture. The arrow used for headings, darts and the off-rim waypoint is one texture, built once
 * by ArrowTexture and turned and tinted per draw. DrawGameMenu lays out the menu rows, maps mouse
 * hover and clicks onto the GameMenu selection, and hands volume rows to a drag-driven bar.
 */
using DralaRia.Content;
using DralaRia.Game.Characters;
using DralaRia.Game.Player;
using DralaRia.Game.Sounds;
using DralaRia.Game.World;
using DralaRia.Missions.Runtime;
using UnityEngine;

namespace DralaRia.Game.UI;

public sealed partial class GreyboxHud : MonoBehaviour
{
    /// <summary>
    /// Fills the minimap texture with the terrain around centre, turned so that yaw points up, and
    /// fades it to clear outside a circle. The texture and its pixel buffer are created on the
    /// first call and reused after that.
    /// </summary>
    private void PaintMinimap(MapSheet sheet, Vector3 centre, float yaw)
    {
        if (_minimap == null)
        {
            _minimap = new Texture2D(MinimapPixels, MinimapPixels, TextureFormat.RGBA32, false)
            {
                hideFlags = HideFlags.HideAndDontSave,
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };
            // The buffer is indexed as row * MinimapPixels + col, so its fixed length has to cover
            // MinimapPixels squared.
            _minimapPixels = new Color32[25600];
        }

        // Each pixel covers 1.375 world units, so the 80 pixels from the centre to the rim span 80
        // × 1.375 = 110 units. CollectMarks and DrawMinimap also use 110, and the three values
        // must be changed together.
        float step = 1.375f;
        float radians = yaw * Mathf.Deg2Rad;
        float sin = Mathf.Sin(radians);
        float cos = Mathf.Cos(radians);
        float centreIndex = 80f;
        Color32 water = WorldMaps.Sea;
        for (int row = 0; row < MinimapPixels; row++)
        {
            // Offsets are measured from pixel centres, hence the + 0.5. Row 0 gives (0.5 − 80) ×
            // 1.375 = −109.3125.
            float fromMiddle = (row + 0.5f - centreIndex) * step;
            for (int col = 0; col < MinimapPixels; col++)
            {
                float across = (col + 0.5f - centreIndex) * step;
                // Radius is normalised, so 1 is the rim. A corner pixel gives about 1.4 and is
                // cleared below.
                float radius = Mathf.Sqrt(across * across + fromMiddle * fromMiddle) / (centreIndex * step);
                int i = row * MinimapPixels + col;
                if (radius > 1f)
                {
                    // Outside the circle the pixel is left fully transparent, which gives the map
                    // its round shape.
                    _minimapPixels[i] = default;
                    continue;
                }

                // Turns the screen offset by yaw into a world position. At yaw 0 a column maps
                // straight to x and a row to z.
                if (!sheet.Sample(
                        centre.x + across * cos + fromMiddle * sin,
                        centre.z - across * sin + fromMiddle * cos,
                        out Color32 colour))
                {
                    // Points the sheet cannot sample are drawn as sea instead of being left empty.
                    colour = water;
                }

                // Alpha falls from full to zero over the outermost 1/80 of the radius, about one
                // pixel, which softens the rim. At radius 0.99 it is 0.01 × 80 × 255 = 204.
                colour.a = (byte)(Mathf.Clamp01((1f - radius) * centreIndex) * 255f);
                _minimapPixels[i] = colour;
            }
        }

        // Apply(false) uploads the pixels without mipmaps. The texture was created with no mip
        // chain, so none are needed.
        _minimap.SetPixels32(_minimapPixels);
        _minimap.Apply(false);
    }

    /// <summary>
    /// Rebuilds the minimap marks and the waypoint state for this centre and yaw. NPC marks are
    /// dropped beyond the 110-unit range, while beacons, the waypoint and other players are clamped
    /// onto a circle so they stay visible at the edge.
    /// </summary>
    private void CollectMarks(WorldMaps maps, MapSheet sheet, Vector3 centre, float yaw)
    {
        // The list is rebuilt from scratch on each call. Marks are drawn in list order, so other
        // players, added last, end up on top.
        _minimapMarks.Clear();
        float radius = 110f;
        float radiusSquared = radius * radius;

        foreach (NpcCharacter npc in maps.People)
        {
            if (npc == null || !npc.isActiveAndEnabled) continue;
            // Only NPCs whose marker maps to a mark kind are shown. Every other marker gives null
            // and is skipped.
            MarkKind? kind = MarkOf(npc.Marker);
            if (kind == null) continue;
            Vector3 at = npc.transform.position;
            float east = at.x - centre.x;
            float north = at.z - centre.z;
            // The distance test uses squares to avoid a square root. An NPC 100 units east and 50
            // north gives 12500, within 12100? No, 12500 > 12100, so it is left off.
            if (east * east + north * north > radiusSquared) continue;
            (float x, float z) = MapMath.WorldToMinimap(east, north, yaw);
            // Non-player marks carry 0 as the player index and are never flagged away.
            _minimapMarks.Add(new Mark(kind.Value, new Vector2(x, z), 0, false));
        }

        foreach (GuideBeacon beacon in maps.Beacons)
        {
            // A beacon counts only while it is lit and inside the current sheet. Its distance is
            // not tested, because it gets clamped instead.
            if (beacon == null || !beacon.IsLit || !sheet.Contains(beacon.transform.position)) continue;
            Vector3 at = beacon.transform.position;
            (float x, float z) = MapMath.WorldToMinimap(at.x - centre.x, at.z - centre.z, yaw);
            // The clamp keeps a distant beacon on a ring of radius × RightPopTime rather than
            // dropping it.
            MapMath.ClampToCircle(ref x, ref z, radius * RightPopTime);
            _minimapMarks.Add(new Mark(MarkKind.Beacon, new Vector2(x, z), 0, false));
        }

        // A point you picked yourself, where you have one. Beyond the little
        // map it is held at the rim.
        _waypointShown = false;
        // The waypoint is stored as a 2D point whose y is the world z, which is why it is rebuilt
        // as (x, 0, y) for the sheet test.
        Vector2? picked = _player.Map.Waypoint;
        if (picked != null && sheet.Contains(new Vector3(picked.Value.x, 0f, picked.Value.y)))
        {
            float east = picked.Value.x - centre.x;
            float north = picked.Value.y - centre.z;
            (float x, float z) = MapMath.WorldToMinimap(east, north, yaw);
            // ClampToCircle's result is stored as the off-rim flag. DrawMinimap uses it to choose
            // between the pin and the rim arrow.
            _waypointOffRim = MapMath.ClampToCircle(ref x, ref z, radius * 0.86f);
            _waypointAt = new Vector2(x, z);
            // The distance comes from the unclamped offset, so it is still the true distance when
            // the pin is held at the rim.
            _waypointMetres = MapMath.RoundedDistance(MapMath.Distance(east, north));
            _waypointShown = true;
        }

        // Walks all players except this HUD's own. WhereOnSheet may place a player on this sheet
        // even when they are elsewhere, and it reports that through away.
        foreach (LocalPlayer player in _interactor.Context.Players.All)
        {
            if (player == null || player == _player) continue;
            if (!maps.WhereOnSheet(player.Index, player.transform.position, sheet,
                    out Vector3 at, out bool away)) continue;
            (float x, float z) = MapMath.WorldToMinimap(at.x - centre.x, at.z - centre.z, yaw);
            // Players are clamped at 0.86 of the range, the same ring as the waypoint, so an edge
            // marker does not overhang the frame.
            MapMath.ClampToCircle(ref x, ref z, radius * 0.86f);
            _minimapMarks.Add(new Mark(MarkKind.Player, new Vector2(x, z), player.Index, away));
        }
    }

    /// <summary>
    /// Converts an NPC marker to a minimap mark kind. Null means the NPC has no minimap mark.
    /// </summary>
    private static MarkKind? MarkOf(NpcMarker marker) => marker switch
    {
        NpcMarker.NewMission => MarkKind.NewMission,
        NpcMarker.MissionStep => MarkKind.MissionStep,
        _ => null
    };

    /// <summary>
    /// The minimap with a small compass on its corner, or the compass alone
    /// when the minimap is off or not ready.
    /// </summary>
    private void DrawWayfinding(float height)
    {
        // Lays out the block in the bottom-left corner. When the minimap is up, the compass sits
        // over its top-right corner, and _bottomLeftTop records the highest y the block reaches.
        EnsureMapStyles();
        float yaw = CameraYaw;
        float lowest = height - BottomLeftBlock;
        float drawn = _split ? 84f : 96f;
        // The minimap is drawn only when the option is on, a painted texture exists and
        // _minimapReady is set. Otherwise only the compass is drawn.
        if (MinimapOn && _minimapReady && _minimap != null)
        {
            float map = _split ? 190f : 236f;
            var at = new Rect(PictureNameHeight, lowest - map, map, map);
            DrawMinimap(at, yaw);
            // The compass is offset so 62% of its width lies left of the map's right edge and 38%
            // of its height sits above the map's top.
            DrawCompass(new Rect(at.xMax - drawn * 0.62f, at.y - drawn * 0.38f, drawn, drawn), yaw);

            // The top is taken from the compass, not the map, because the compass rises 0.38 × its
            // size above the map.
            _bottomLeftTop = at.y - drawn * 0.38f;
            return;
        }

        var small = new Rect(PictureNameHeight, lowest - drawn, drawn, drawn);
        DrawCompass(small, yaw);
        _bottomLeftTop = small.y;
    }

    /// <summary>
    /// The round map with its marks, the waypoint, a north dot on the rim and
    /// your own arrow in the middle.
    /// </summary>
    private void DrawMinimap(Rect rect, float yaw)
    {
        // The frame extends 8 px beyond the texture on every side. The shadow copy is shifted 6 px
        // down under the ring.
        float edge = 8f;
        var frame = new Rect(rect.x - edge, rect.y - edge, rect.width + edge * 2f, rect.height + edge * 2f);
        Dot(new Rect(frame.x, frame.y + 6f, frame.width, frame.height), Shadow);
        Dot(frame, Ring);
        // The texture is drawn only on the Repaint pass. The layout and input passes need no
        // pixels.
        if (Event.current.type == EventType.Repaint)
        {
            GUI.DrawTexture(rect, _minimap);
        }

        // Pixels per world unit, chosen so 110 units reach the rim. A 236 px map gives 118 / 110 ≈
        // 1.07.
        float scale = rect.width / 2f / 110f;
        Vector2 mid = rect.center;
        foreach (Mark mark in _minimapMarks)
        {
            // Mark y is world north, so it is subtracted because GUI y grows downward.
            var at = new Vector2(mid.x + mark.At.x * scale, mid.y - mark.At.y * scale);
            if (mark.Kind == MarkKind.Player)
            {
                DrawOtherPlayer(at, _split ? 38f : SlotHeight, mark.Player, mark.Away);
                continue;
            }

            // The player index is passed on but only read for player marks, and those were already
            // sent to DrawOtherPlayer above.
            DrawMark(mark.Kind, at, _split ? 30f : OptionChipSize, mark.Player);
        }

        // The waypoint. Off the map it sits at the rim as an arrow pointing its
        // way; either way its distance is shown as a word.
        if (_waypointShown)
        {
            // The waypoint takes the player's colour, wrapped by the palette length. Index 0's
            // colour is used when there is no player.
            Color colour = PlayerColors[_player != null ? _player.Index % PlayerColors.Length : 0];
            var at = new Vector2(mid.x + _waypointAt.x * scale, mid.y - _waypointAt.y * scale);
            float size = _split ? 26f : 32f;
            if (_waypointOffRim)
            {
                // Atan2(x, y) gives the bearing clockwise from screen up. A waypoint clamped
                // straight to the right, (x > 0, y = 0), gives 90°.
                float bearing = Mathf.Atan2(_waypointAt.x, _waypointAt.y) * Mathf.Rad2Deg;
                DrawArrow(at, size + 6f, bearing, colour);
                Vector2 outward = (mid - at).normalized;
                // The label is pushed inward from the rim arrow, toward the map centre, so it does
                // not fall outside the frame.
                DrawDistance(at + outward * (size + 4f), _waypointMetres);
            }
            else
            {
                DrawWaypoint(at, size, colour);
                DrawDistance(new Vector2(at.x, at.y + size * CardPopSeconds), _waypointMetres);
            }
        }

        // The north marker rides on the frame ring, half the frame width outside the texture edge,
        // at north's angle for the current yaw.
        float northSweep = MapMath.DialAngle(0f, yaw) * Mathf.Deg2Rad;
        float dialDrawn = rect.width / 2f + edge / 2f;
        var dial = new Vector2(mid.x + Mathf.Sin(northSweep) * dialDrawn,
                               mid.y - Mathf.Cos(northSweep) * dialDrawn);
        Dot(new Rect(dial.x - 15f, dial.y - 15f, 30f, 30f),
            CompassRed);
        UiText.Label(new Rect(dial.x - 15f, dial.y - 15f, 30f, 30f),
            _text.Get("plaza.compass.0"), _northOnDot);

        // You, as an arrow turned to your own heading.
        float facing = _player != null ? _player.transform.eulerAngles.y : yaw;
        // The arrow turns by the player's heading less the camera yaw, so it points up when the
        // player faces where the camera looks.
        DrawArrow(mid, _split ? 30f : OptionChipSize, facing - yaw, PlayerColors[_player != null ? _player.Index % PlayerColors.Length : 0]);
    }

    /// <summary>
    /// Another player: a pulsing glow in their colour around a numbered dot,
    /// or a door icon when they are elsewhere.
    /// </summary>
    private void DrawOtherPlayer(Vector2 at, float size, int index, bool away,
        float? facing = null)
    {
        // Index wraps around the palette, so any non-negative index has a colour.
        Color colour = PlayerColors[index % PlayerColors.Length];
        // Pulse runs from 0 to 1 on unscaled time, so it keeps moving while the game is paused.
        // The glow grows from 1.45 to 1.70 times the dot size.
        float pulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 5f);
        float aura = size * (1.45f + 0.25f * pulse);
        Dot(new Rect(at.x - aura / 2f, at.y - aura / 2f, aura, aura),
            new Color(colour.r, colour.g, colour.b, 0.25f + 0.25f * pulse));
        Dot(new Rect(at.x - size / 2f - 4f, at.y - size / 2f - 4f, size + 8f, size + 8f), Color.white);
        Dot(new Rect(at.x - size / 2f, at.y - size / 2f, size, size), colour);

        var mark = new Rect(at.x - size / 2f, at.y - size / 2f, size, size);
        if (away)
        {
            DrawIcon(new Rect(mark.x + size * 0.18f, mark.y + size * 0.18f, size * 0.64f, size * 0.64f),
                HudIcons.Get("door"));
        }
        else
        {
            // Label styles are cached by font pixel size, so each size creates only one GUIStyle.
            int pixels = Mathf.RoundToInt(size * CardPopSeconds);
            if (!_playerNumbers.TryGetValue(pixels, out GUIStyle number))
            {
                number = Text(_fonts != null ? _fonts.Heavy : null, pixels, Color.white, TextAnchor.MiddleCenter);
                _playerNumbers[pixels] = number;
            }

            // Players are shown numbered from 1.
            GUI.Label(mark, (index + 1).ToString(), number);
        }

        // With a facing, a small arrow is placed 0.72 × size out from the centre in that direction
        // and turned to match it.
        if (facing != null)
        {
            float azimuth = facing.Value * Mathf.Deg2Rad;
            DrawArrow(at + new Vector2(Mathf.Sin(azimuth), -Mathf.Cos(azimuth)) * (size * 0.72f),
                size * 0.42f, facing.Value, colour);
        }
    }

    /// <summary>
    /// The waypoint pin: a coloured dot in a white ring with a white centre.
    /// </summary>
    private void DrawWaypoint(Vector2 at, float size, Color colour)
    {
        // Three stacked dots: a white ring 3 px wider on each side, the coloured body, and a white
        // centre at 36% of the size.
        Dot(new Rect(at.x - size / 2f - 3f, at.y - size / 2f - 3f, size + 6f, size + 6f), Color.white);
        Dot(new Rect(at.x - size / 2f, at.y - size / 2f, size, size), colour);
        float dot = size * 0.36f;
        Dot(new Rect(at.x - dot / 2f, at.y - dot / 2f, dot, dot), Color.white);
    }

    /// <summary>
    /// A distance in metres, centred on a point, with a drop shadow.
    /// </summary>
    private void DrawDistance(Vector2 at, int metres)
    {
        // The shadow is the same text drawn 2 px down and right in a separate style, before the
        // main label.
        string words = metres + " m";
        Vector2 size = _mapLabel.CalcSize(new GUIContent(words));
        var plate = new Rect(at.x - size.x / 2f, at.y - size.y / 2f, size.x, size.y);
        GUI.Label(new Rect(plate.x + 2f, plate.y + 2f, plate.width, plate.height), words, _mapLabelShadow);
        GUI.Label(plate, words, _mapLabel);
    }

    /// <summary>
    /// Draws one non-player minimap mark centred on a point. Any kind without its own case,
    /// MissionStep among them, gets the flag icon.
    /// </summary>
    private void DrawMark(MarkKind kind, Vector2 at, float size, int player)
    {
        var rect = new Rect(at.x - size / 2f, at.y - size / 2f, size, size);
        switch (kind)
        {
            case MarkKind.Player:
                // Player marks get a 3 px white ring around a dot in the palette colour for that
                // index.
                Dot(new Rect(rect.x - 3f, rect.y - 3f, rect.width + 6f, rect.height + 6f), Color.white);
                Dot(rect, PlayerColors[player % PlayerColors.Length]);
                break;
            case MarkKind.Beacon:
                DrawIcon(rect, HudIcons.Get("pin"));
                break;
            case MarkKind.NewMission:
                Dot(rect, new Color(Ink.r, Ink.g, Ink.b, 0.75f));
                // Mission marks put the icon 4 px inside a three-quarter-opaque dot of the ink
                // colour.
                DrawIcon(new Rect(rect.x + 4f, rect.y + 4f, size - 8f, size - 8f),
                    HudIcons.Get("star"));
                break;
            default:
                Dot(rect, new Color(Ink.r, Ink.g, Ink.b, 0.75f));
                DrawIcon(new Rect(rect.x + 4f, rect.y + 4f, size - 8f, size - 8f),
                    HudIcons.Get("flag"));
                break;
        }
    }

    /// <summary>A wheel of direction, with north in red.</summary>
    private void DrawCompass(Rect rect, float yaw)
    {
        // The layers are drawn back to front: a shadow 5 px lower, a translucent white ring 4 px
        // larger, the ink disc, and then the letters and marks on top.
        Dot(new Rect(rect.x, rect.y + 5f, rect.width, rect.height), Shadow);
        Dot(new Rect(rect.x - 4f, rect.y - 4f, rect.width + 8f, rect.height + 8f),
            new Color(1f, 1f, 1f, RightPopTime));
        Dot(rect, Ink);

        Vector2 mid = rect.center;
        float radius = rect.width * 0.34f;
        float letter = rect.width * DartFlight;

        // Places a direction label on the ring at 34% of the width, turned with the camera. North
        // alone gets the red style, chosen by an exact 0 angle.
        void Letter(float measured, string word)
        {
            float radians = MapMath.DialAngle(measured, yaw) * Mathf.Deg2Rad;
            var at = new Vector2(mid.x + Mathf.Sin(radians) * radius, mid.y - Mathf.Cos(radians) * radius);
            UiText.Label(new Rect(at.x - letter / 2f, at.y - letter / 2f, letter, letter), word,
                measured == 0f ? _compassNorth : _compassLetter);
        }

        // Four letters; the four directions between them are a pale dot each.
        Letter(0f, _text.Get("plaza.compass.0"));
        // Only the even text keys are used here, and the odd directions are drawn as dots below.
        Letter(90f, _text.Get("plaza.compass.2"));
        Letter(180f, _text.Get("plaza.compass.4"));
        Letter(270f, _text.Get("plaza.compass.6"));
        for (int step = 0; step < 4; step++)
        {
            // These four dots sit at 45, 135, 225 and 315 degrees.
            float radians = MapMath.DialAngle(45f + step * 90f, yaw) * Mathf.Deg2Rad;
            var at = new Vector2(mid.x + Mathf.Sin(radians) * radius, mid.y - Mathf.Cos(radians) * radius);
            Dot(new Rect(at.x - 3f, at.y - 3f, 6f, 6f), new Color(Soft.r, Soft.g, Soft.b, 0.6f));
        }

        // North is the red dart.
        float northNow = MapMath.DialAngle(0f, yaw);
        // The dart sits 0.42 of the letter ring toward north and is turned to north's angle, so it
        // points along that direction.
        DrawArrow(mid + new Vector2(Mathf.Sin(northNow * Mathf.Deg2Rad), -Mathf.Cos(northNow * Mathf.Deg2Rad)) * radius * 0.42f,
            rect.width * BubbleRise, northNow, CompassRed);

        // The hub.
        Dot(new Rect(mid.x - 4f, mid.y - 4f, 8f, 8f), Soft);

        // The sun mark, fixed above the dial.
        DrawArrow(new Vector2(mid.x, rect.y - 2f), rect.width * 0.18f, 180f, Sun);
    }

    /// <summary>
    /// Draws the arrow texture centred on a point, turned by the given degrees
    /// and tinted with the given colour.
    /// </summary>
    private void DrawArrow(Vector2 centre, float size, float degrees, Color colour)
    {
        // Draws nothing outside the Repaint pass. The texture is created on the first draw.
        if (Event.current.type != EventType.Repaint) return;
        if (_arrowTexture == null) _arrowTexture = ArrowTexture(64);
        Matrix4x4 matrix = GUI.matrix;
        // The rotation is multiplied onto the current GUI matrix, so any outer scaling still
        // applies, and it turns about the given centre. The rect below is therefore centred on the
        // origin.
        GUI.matrix = matrix * Matrix4x4.TRS(new Vector3(centre.x, centre.y, 0f), Quaternion.Euler(0f, 0f, degrees), Vector3.one);
        Color kept = GUI.color;
        // The tint keeps the alpha already set on GUI.color, so fading the HUD also fades the
        // arrows. Colour and matrix are restored afterwards.
        GUI.color = new Color(colour.r, colour.g, colour.b, colour.a * kept.a);
        GUI.DrawTexture(new Rect(-size / 2f, -size / 2f, size, size), _arrowTexture);
        GUI.color = kept;
        GUI.matrix = matrix;
    }

    /// <summary>
    /// A needle pointing up, light inside with a dark outline on a transparent
    /// ground, with antialiased edges, to be tinted when drawn.
    /// </summary>
    private static Texture2D ArrowTexture(int size)
    {
        // Builds the arrow texture by testing each pixel against two triangle shapes: the needle
        // and a larger outline around it.
        var texture = new Texture2D(size, size, TextureFormat.RGBA32, false)
        {
            hideFlags = HideFlags.HideAndDontSave,
            wrapMode = TextureWrapMode.Clamp,
            filterMode = FilterMode.Bilinear
        };
        var pixels = new Color32[size * size];
        // Shape coordinates run from 0 to 1 with y pointing down the image, so the tip at y 0.06
        // is at the top. The notch splits the needle into two triangles.
        Vector2 needleTip = new(0.5f, 0.06f), needleBackLeft = new(0.14f, 0.92f), needleNotch = new(0.5f, 0.70f), needleBackRight = new(0.86f, 0.92f);
        for (int row = 0; row < size; row++)
            for (int col = 0; col < size; col++)
            {
                // Sub-pixel coverage of the needle and of a slightly larger
                // outline shape around it.
                const int samples = 4;
                float blackCount = 0f, redCount = 0f;
                for (int sy = 0; sy < samples; sy++)
                {
                    for (int sx = 0; sx < samples; sx++)
                    {
                        // Sample points sit on a 4 × 4 grid inside the pixel. Y is flipped because
                        // texture row 0 is the bottom row.
                        var point = new Vector2((col + (sx + 0.5f) / samples) / size, 1f - (row + (sy + 0.5f) / samples) / size);
                        if (InTriangle(point, needleTip, needleBackLeft, needleNotch)
                            || InTriangle(point, needleTip, needleNotch, needleBackRight)) blackCount++;
                        // The outline triangles move the tip up by 0.05, the back corners out and
                        // down by 0.06 and 0.05, and the notch down by 0.06.
                        if (InTriangle(point, needleTip + new Vector2(0f, -0.05f), needleBackLeft + new Vector2(-0.06f, 0.05f), needleNotch + new Vector2(0f, 0.06f))
                            || InTriangle(point, needleTip + new Vector2(0f, -0.05f), needleNotch + new Vector2(0f, 0.06f), needleBackRight + new Vector2(0.06f, 0.05f))) redCount++;
                    }
                }

                // The outline's coverage is the alpha; the share of it the
                // needle covers moves the grey from dark to white.
                float blackCover = blackCount / (samples * samples);
                float redCover = redCount / (samples * samples);
                // A pixel fully inside both shapes gets 16/16 and becomes white at full alpha. One
                // only in the outline gets grey 40. One outside both gets alpha 0.
                var ink = (byte)Mathf.Lerp(40f, 255f, redCover > 0f ? blackCover / redCover : 0f);
                pixels[row * size + col] = new Color32(ink, ink, ink, (byte)(redCover * 255f));
            }
        texture.SetPixels32(pixels);
        texture.Apply();
        return texture;
    }

    /// <summary>
    /// Tests whether a point lies inside or on the edge of triangle a, b, c. Each d is the side of
    /// one edge the point is on. Mixed signs mean the point is outside, so the test works for
    /// either winding.
    /// </summary>
    private static bool InTriangle(Vector2 point, Vector2 a, Vector2 b, Vector2 c)
    {
        float d1 = (point.x - b.x) * (a.y - b.y) - (a.x - b.x) * (point.y - b.y);
        float d2 = (point.x - c.x) * (b.y - c.y) - (b.x - c.x) * (point.y - c.y);
        float d3 = (point.x - a.x) * (c.y - a.y) - (c.x - a.x) * (point.y - a.y);
        bool negative = d1 < 0f || d2 < 0f || d3 < 0f;
        bool positive = d1 > 0f || d2 > 0f || d3 > 0f;
        return !(negative && positive);
    }

    // ------------------------------------------------------------------ menu

    private void DrawGameMenu(float width, float height)
    {
        // The collections and backpack pages replace this panel completely.
        GameMenu menu = _player.Menu;
        if (menu.ShowingCollections) { DrawCollections(width, height); return; }
        if (menu.ShowingBackpack) { DrawBackpackMenu(width, height); return; }
        var rows = menu.Rows;
        int shown = rows.Count;
        bool ask = menu.Showing == GameMenu.MenuPage.Confirm;
        float top = ask ? 170f : 110f;
        // Rows take the spare height, clamped to 40–64 px. A 1080 px screen with 8 rows gives
        // (1080 − 220) / 8 = 107.5, which becomes 64.
        float row = Mathf.Clamp((height - top - 110f) / shown, 40f, 64f);
        float panelWidth = Mathf.Min(620f, width - 60f);
        float panelHeight = top + shown * row + 70f;
        var panel = new Rect(width / 2f - panelWidth / 2f, height / 2f - panelHeight / 2f, panelWidth, panelHeight);
        Panel(panel, Ink, true);
        UiText.Label(new Rect(panel.x + PictureNameHeight, panel.y + CardPad, panel.width - 68f, 50f), _text.Get(MenuTitleKey(menu)), _title);
        if (ask)
        {
            UiText.Label(new Rect(panel.x + PictureNameHeight, panel.y + 82f, panel.width - 68f, 76f),
                _text.Get(menu.Asking == GameMenu.Row.Quit ? "hud.menu.quit_ask" : "hud.menu.title_ask"), _choice);
        }

        // A mouse selects a row only once it moves, so a resting pointer does
        // not fight the pad.
        Event mouse = Event.current;
        // The mouse counts only with keyboard and mouse input and an unlocked cursor.
        bool hasMouse = _input != null && _input.UsesKeyboardMouse && !_input.CursorLocked;
        for (int i = 0; i < shown; i++)
        {
            var box = new Rect(panel.x + PictureNameHeight - 10f, panel.y + top - 14f + i * row, panel.width - 68f + 20f, row - 10f);
            if (hasMouse && box.Contains(mouse.mousePosition))
            {
                // Hover selection happens only on Repaint and only after the pointer has moved
                // since the last Repaint, as recorded in _menuMouse.
                if (mouse.type == EventType.Repaint && mouse.mousePosition != _menuMouse && i != menu.Selected)
                {
                    menu.Select(i);
                }

                // A left click on a volume row's bar is left for DrawVolumeBar to take as a drag.
                // Elsewhere on the row it becomes menu.Clicked and the event is used up.
                if (mouse.type == EventType.MouseDown && mouse.button == 0 && !OnVolumeBar(rows[i], box, mouse.mousePosition))
                {
                    menu.Clicked = i;
                    mouse.Use();
                }
            }

            bool on = i == menu.Selected;
            if (on)
            {
                Panel(box, Sun, false);
            }

            // Rows are numbered from 1 in front of their label.
            string entry = (i + 1) + ".  " + MenuLabel(rows[i]);
            UiText.Label(new Rect(box.x + 20f, box.y, box.width - 40f, box.height), entry, on ? _choiceSelected : _choice);
            if (rows[i] == GameMenu.Row.Music || rows[i] == GameMenu.Row.Effects)
            {
                DrawVolumeBar(menu, i, box, on);
            }
        }

        if (mouse.type == EventType.Repaint)
        {
            // The position is stored after the loop, so the comparison above is always against the
            // previous Repaint.
            _menuMouse = mouse.mousePosition;
        }

        UiText.Label(new Rect(panel.x + PictureNameHeight, panel.yMax - 60f, panel.width - 68f, 40f),
            FooterFor(menu.Showing == GameMenu.MenuPage.Main ? "hud.menu.footer" : "hud.menu.footer_options"), _footer);
    }

    /// <summary>
    /// Chooses the title text key for the current page. On the confirm page the title follows the
    /// row being confirmed.
    /// </summary>
    private static string MenuTitleKey(GameMenu menu) => menu.Showing switch
    {
        GameMenu.MenuPage.Options => "hud.menu.options_title",
        GameMenu.MenuPage.Confirm => menu.Asking == GameMenu.Row.Quit ? "hud.menu.quit" : "hud.menu.to_title",
        _ => "hud.menu.title"
    };

    /// <summary>
    /// True only for volume rows, and only when the point is at or right of 8 px before the bar's
    /// left edge.
    /// </summary>
    private static bool OnVolumeBar(GameMenu.Row row, Rect line, Vector2 at)
    {
        return (row == GameMenu.Row.Music || row == GameMenu.Row.Effects) && at.x >= VolumeBar(line).x - 8f;
    }

    /// <summary>
    /// The bar fills the right 42% of the row, 16 px in from its right edge, 18 px high and centred
    /// vertically.
    /// </summary>
    private static Rect VolumeBar(Rect line) => new(line.xMax - line.width * 0.42f - 16f, line.center.y - 9f, line.width * 0.42f, 18f);

    /// <summary>
    /// A row you drag rather than pick: the volume as a bar with quarter ticks.
    /// </summary>
    private void DrawVolumeBar(GameMenu menu, int index, Rect line, bool selected)
    {
        // Handles dragging the volume with the mouse on every event, then draws the bar only on
        // Repaint.
        var row = menu.Rows[index];
        bool music = row == GameMenu.Row.Music;
        int percent = music ? SoundVolumes.Music : SoundVolumes.Effects;
        var slot = VolumeBar(line);
        Event now = Event.current;

        // The press that starts a pull picks which bar follows the mouse.
        if (_input != null && _input.UsesKeyboardMouse && !_input.CursorLocked && now.button == 0)
        {
            var box = new Rect(slot.x - 8f, line.y, slot.width + 16f, line.height);
            if (now.type == EventType.MouseDown && box.Contains(now.mousePosition))
            {
                _volumeDrag = index;
            }

            if (now.type == EventType.MouseUp && _volumeDrag == index)
            {
                _volumeDrag = -1;
            }

            if (_volumeDrag == index && (now.type == EventType.MouseDown || now.type == EventType.MouseDrag))
            {
                menu.Select(index);
                // The mouse x becomes a 0–1 fraction of the bar. Half-way along gives
                // AtFraction(0.5), and points past either end clamp to 0 or 1.
                percent = VolumeLevels.AtFraction(Mathf.Clamp01((now.mousePosition.x - slot.x) / slot.width));
                if (music) SoundVolumes.SetMusic(percent); else SoundVolumes.SetEffects(percent);
                // Using the event stops the same press from also reaching the row click in
                // DrawGameMenu.
                now.Use();
            }
        }

        if (now.type != EventType.Repaint)
        {
            return;
        }

        Color ink = selected ? Ink : Color.white;
        Panel(slot, new Color(ink.r, ink.g, ink.b, 0.18f), false);
        // The fill is percent / 100 of the bar width, and the ticks below sit at 25, 50 and 75.
        Panel(new Rect(slot.x, slot.y, slot.width * percent / 100f, slot.height), selected ? Ink : Sun, false);
        for (int tick = 25; tick < 100; tick += 25)
        {
            Panel(new Rect(slot.x + slot.width * tick / 100f - 1f, slot.y, 2f, slot.height),
                new Color(ink.r, ink.g, ink.b, 0.35f), false);
        }
    }

    private string MenuLabel(GameMenu.Row row)
    {
        switch (row)
        {
            case GameMenu.Row.Continue:
                return _text.Get("hud.menu.close");
            case GameMenu.Row.Map:
                return _text.Get("hud.menu.map");
            case GameMenu.Row.Collections:
                return _text.Get("hud.menu.collections");
            case GameMenu.Row.Backpack:
                return _text.Get("hud.menu.backpack");
            case GameMenu.Row.Save:
                return _text.Get("hud.menu.save");
            case GameMenu.Row.Load:
                // The load row has three labels: none to load, armed for confirmation, or plain
                // load.
                if (!_player.Menu.CanLoad) return _text.Get("hud.menu.load_none");
                return _text.Get(_player.Menu.LoadArmed ? "hud.menu.load_confirm" : "hud.menu.load");
            case GameMenu.Row.Options:
                return _text.Get("hud.menu.options");
            case GameMenu.Row.Title:
                return _text.Get("hud.menu.to_title");
            case GameMenu.Row.Quit:
                return _text.Get("hud.menu.quit");
            case GameMenu.Row.Music:
                return _text.Format("hud.menu.music", SoundVolumes.Music);
            case GameMenu.Row.Effects:
                return _text.Format("hud.menu.effects", SoundVolumes.Effects);
            case GameMenu.Row.Minimap:
                return _text.Get(MinimapOn ? "hud.menu.minimap_on" : "hud.menu.minimap_off");
            case GameMenu.Row.Graphics:
                return _text.Format("title.graphics",
                    GraphicsQuality.Level switch
                    {
                        GraphicsLevel.Medium => _text.Get("graphics.medium"),
                        GraphicsLevel.Low => _text.Get("graphics.low"),
                        _ => _text.Get("graphics.high")
                    });
            case GameMenu.Row.Toon:
                return _text.Get(WorldToon.On ? "hud.menu.toon_on" : "hud.menu.toon_off");
            case GameMenu.Row.FullScreen:
                return _text.Get(Screen.fullScreen ? "hud.menu.fullscreen_on" : "hud.menu.fullscreen_off");
            case GameMenu.Row.Language:
                return LanguageLabel();
            case GameMenu.Row.Help:
                return _text.Get("hud.menu.help");
            case GameMenu.Row.Back:
                return _text.Get("hud.menu.back");
            case GameMenu.Row.Yes:
                return _text.Get(_player.Menu.Asking == GameMenu.Row.Quit ? "hud.menu.quit_yes" : "hud.menu.title_yes");
            case GameMenu.Row.No:
                return _text.Get("hud.menu.no");
            // Any unlisted row is labelled like Continue.
            default:
                return _text.Get("hud.menu.close");
        }
    }

    /// <summary>
    /// Builds the language row's text. A valid pick shows that language's name. Otherwise the name
    /// of the language matching the current code is used, with the last match winning. If neither
    /// gives a name, the code itself is shown.
    /// </summary>
    private string LanguageLabel()
    {
        var languages = _interactor?.Context?.Session?.Languages?.All;
        int pick = _player.Menu.LanguagePick;
        string name = null;
        if (languages != null)
        {
            if (pick >= 0 && pick < languages.Count)
            {
                name = languages[pick].Name;
            }
            else
            {
                foreach (GameLanguage language in languages)
                {
                    if (language.Code == _text.Language)
                    {
                        name = language.Name;
                    }
                }
            }
        }

        name ??= _text.Language;

        // A pick that differs from the current language is labelled as a change.
        bool changes = pick >= 0 && languages != null && pick < languages.Count
            && languages[pick].Code != _text.Language;
        return _text.Format(changes ? "hud.menu.language_change" : "hud.menu.language", name);
    }
}
