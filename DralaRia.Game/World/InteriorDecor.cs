/*
 * Builds the decorative interior of a themed room, plus a timed highlight column for a key.
 * InteriorDecor.Dress parses the theme's colours and lays a floor slab whose material comes from a
 * procedurally painted tile texture. It then builds wainscot and window trim under one group and
 * combines that group. Next it places each theme prop at a named slot, skipping floor props that
 * crowd a station, and fills any corner left empty with a plant. Floor materials are cached on the
 * InteriorDecor instance, so rooms dressed by the same instance share them. KeyBeacon follows a
 * key each frame, shows its column for a fixed time after Show, and hides it once the key is held
 * or the time is up.
 */
using System.Collections.Generic;
using DralaRia.Content;
using UnityEngine;
using UnityEngine.Rendering;

namespace DralaRia.Game.World
{
    /// <summary>
    /// A station takes one of two forms: the public constructor gives a spot id with a null
    /// SoonKey, and Soon gives a title key with a null SpotId.
    /// </summary>
    public readonly struct RoomStation
    {
        public readonly string SpotId;
        public readonly Color Color;
        public readonly string SoonKey;

        public RoomStation(string spotId, Color color)
        {
            SpotId = spotId;
            Color = color;
            SoonKey = null;
        }

        public static RoomStation Soon(string titleKey, Color color)
        {
            return new RoomStation(null, color, titleKey);
        }

        /// <summary>
        /// Private, so SoonKey can only be set through Soon.
        /// </summary>
        private RoomStation(string spotId, Color color, string soonKey)
        {
            SpotId = spotId;
            Color = color;
            SoonKey = soonKey;
        }
    }

    /// <summary>
    /// Dresses a room's interior from its theme: a patterned floor, a wainscot with
    /// rails and panels, windows, and the theme's props in their named slots.
    /// </summary>
    public sealed class InteriorDecor
    {
        /// <summary>
        /// Slot positions use these fixed coordinates and do not scale with the half size passed to
        /// Dress; wall_e, for example, always sits at x = 12.68.
        /// </summary>
        private const float Wall = 12.68f;
        /// <summary>
        /// Sets both the band height and the rail height; the band's vertical centre of 0.65 is
        /// half of this.
        /// </summary>
        private const float WainscotHeight = 1.3f;
        private const float Ceiling = 7.5f;

        // A floor prop is left out when it comes this close to a station or to the
        // panel in front of it.
        private const float ClearOfSpot = 2.8f;
        /// <summary>
        /// Measured from the panel point, which lies 2 units along the station's local -z rather
        /// than at the station itself.
        /// </summary>
        private const float ClearOfPanel = 3.0f;

        /// <summary>
        /// Maps a slot name to a room-local position and a yaw in degrees. An unknown name falls to
        /// the origin with yaw 0. Corner yaws face the centre: corner_nw at (-11.2, 11.2) with yaw
        /// 135 has forward (0.71, 0, -0.71).
        /// </summary>
        private static (Vector3 at, float yaw) SlotAt(string slot)
        {
            switch (slot)
            {
                case "centre":       return (new Vector3(0f, 0f, 1f), 180f);
                case "corner_nw":    return (new Vector3(-11.2f, 0f, 11.2f), 135f);
                case "corner_ne":    return (new Vector3(11.2f, 0f, 11.2f), 225f);
                case "corner_sw":    return (new Vector3(-11.2f, 0f, -11.2f), 45f);
                case "corner_se":    return (new Vector3(11.2f, 0f, -11.2f), 315f);
                case "south_left":   return (new Vector3(-6.5f, 0f, -11.8f), 0f);
                case "south_right":  return (new Vector3(6.5f, 0f, -11.8f), 0f);
                case "wall_n_left":  return (new Vector3(-8.6f, 4.6f, Wall), 180f);
                case "wall_n_right": return (new Vector3(8.6f, 4.6f, Wall), 180f);
                case "wall_s_left":  return (new Vector3(-6.5f, 4.3f, -Wall), 0f);
                case "wall_s_right": return (new Vector3(6.5f, 4.3f, -Wall), 0f);
                case "wall_e":       return (new Vector3(Wall, 6f, 0f), 270f);
                case "wall_w":       return (new Vector3(-Wall, 6f, 0f), 90f);
                case "south_door_left":  return (new Vector3(-3.5f, 0f, -12.2f), 0f);
                case "south_door_right": return (new Vector3(3.5f, 0f, -12.2f), 0f);
                case "floor_sw":     return (new Vector3(-6.5f, 0f, -6.5f), 90f);
                case "floor_se":     return (new Vector3(6.5f, 0f, -6.5f), 270f);
                case "centre_left":  return (new Vector3(-4f, 0f, -4f), 90f);
                case "centre_right": return (new Vector3(4f, 0f, -4f), 270f);
                case "back_left":    return (new Vector3(-7f, 0f, 11.9f), 180f);
                case "back_right":   return (new Vector3(7f, 0f, 11.9f), 180f);
                case "ceiling":      return (new Vector3(0f, Ceiling, 1f), 180f);
                case "ceiling_w":    return (new Vector3(-8f, Ceiling, -2f), 90f);
                case "ceiling_e":    return (new Vector3(8f, Ceiling, -2f), 270f);
                default:             return (Vector3.zero, 0f);
            }
        }

        private readonly GreyboxPalette _palette;
        /// <summary>
        /// Keyed by floor kind plus RGB hex. Entries are never removed, so they live as long as
        /// this instance.
        /// </summary>
        private readonly Dictionary<string, Material> _floors = new Dictionary<string, Material>();

        public InteriorDecor(GreyboxPalette palette)
        {
            _palette = palette;
        }

        /// <summary>
        /// Everything a room has that is not the shell or the statue: the floor, the
        /// wainscot, and the theme's props kept clear of the room's stations.
        /// </summary>
        public void Dress(Transform room, LandmarkStyle style, InteriorRoom theme,
            float half, IReadOnlyList<(Vector3 pos, Quaternion rot)> stations)
        {
            // An unparsable FloorColour falls back to a warm off-white.
            var floor = ColorUtility.TryParseHtmlString(theme.FloorColour, out var fc) ? fc : new Color(0.93f, 0.90f, 0.84f);
            // The slab is inset 0.3 from each wall, which gives a width of 2*half-0.6, and sits
            // 0.012 above y = 0. The same width feeds the texture tiling: with half = 13 the width
            // is 25.4, so the tile repeats 12.7 times.
            var floorMesh = Shapes.Visual(PrimitiveType.Cube, "FloorPattern", room,
                new Vector3(0f, 0.012f, 0f), new Vector3(2f * half - 0.6f, 0.02f, 2f * half - 0.6f),
                FloorMaterial(theme.Floor, floor, 2f * half - 0.6f));
            floorMesh.name = "Floor_" + theme.Floor;

            // The wainscot colour is optional; when it is empty or unparsable, the wall colour
            // darkened by 18% is used.
            var wainscot = !string.IsNullOrEmpty(theme.Wainscot) && ColorUtility.TryParseHtmlString(theme.Wainscot, out var wc)
                ? wc : Color.Lerp(style.Wall, Color.black, 0.18f);
            // Both Wainscot and Windows must add their pieces before Batching.Combine runs on this
            // group, so keep that order.
            var trim = Shapes.Group("Trim", room).transform;
            Wainscot(trim, half, _palette.Get(wainscot), _palette.Get(style.Trim));
            Windows(trim, half, _palette.Get(Color.Lerp(style.Trim, Color.black, 0.2f)));
            Batching.Combine(trim.gameObject);

            var group = Shapes.Group("Props", room).transform;
            // Records only the slots that really received a model. A corner prop that was skipped
            // for crowding, or whose model failed, still counts as empty and gets a plant.
            var placed = new HashSet<string>();
            foreach (var prop in theme.Props)
            {
                var slot = SlotAt(prop.Slot);
                // Only floor slots are tested against stations; wall and ceiling props are placed
                // wherever their slot says.
                if (DralaRia.Content.InteriorSlots.IsFloor(prop.Slot) && Crowds(slot.at, stations))
                {
                    continue;
                }
                // The final yaw is the slot's own yaw plus the prop's extra Turn.
                var spot = Shapes.Group("Prop_" + prop.Model, group, slot.at,
                    Quaternion.Euler(0f, slot.yaw + prop.Turn, 0f)).transform;
                spot.localScale = Vector3.one * prop.Scale;
                var placedModel = ModelKit.Place(prop.Model, spot, _palette);
                // When the model cannot be placed, the empty holder is removed and the slot is
                // left unrecorded.
                if (placedModel == null)
                {
                    Object.Destroy(spot.gameObject);
                    continue;
                }
                placed.Add(prop.Slot);
                if (DralaRia.Content.InteriorSlots.IsFloor(prop.Slot))
                {
                    ModelKit.MakeSolid(placedModel, 0.12f);
                }
            }

            // A corner the theme leaves empty gets a plant.
            foreach (var corner in new[] { "corner_nw", "corner_ne", "corner_sw", "corner_se" })
            {
                if (!placed.Contains(corner))
                {
                    Plant(group, SlotAt(corner).at);
                }
            }

            // Passing true includes inactive children. This covers every prop and corner plant,
            // including fallback pot-and-leaves plants, because all of them are parented under the
            // props group.
            foreach (var r in group.GetComponentsInChildren<Renderer>(true))
            {
                r.shadowCastingMode = ShadowCastingMode.Off;
            }
        }

        /// <summary>
        /// Returns true as soon as any station is within 2.8 on the floor plane, or its panel point
        /// is within 3.0. With one station at the origin and no rotation, the panel point is
        /// (0,0,-2). The centre slot (0,0,1) is 1 from the station, so it crowds. centre_left
        /// (-4,0,-4) is 5.66 from the station and 4.47 from the panel, so it is kept. An empty
        /// station list never crowds.
        /// </summary>
        private static bool Crowds(Vector3 at, IReadOnlyList<(Vector3 pos, Quaternion rot)> stations)
        {
            foreach (var st in stations)
            {
                var platePos = st.pos + st.rot * new Vector3(0f, 0f, -2f);
                if (Flat(at - st.pos) < ClearOfSpot || Flat(at - platePos) < ClearOfPanel)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Horizontal distance only, so prop and station heights do not matter.
        /// </summary>
        private static float Flat(Vector3 v) => new Vector2(v.x, v.z).magnitude;

        /// <summary>
        /// Tries the plant model at a scale of 1.6 and makes it solid. If no model can be placed,
        /// the holder is destroyed and an unscaled primitive pot and leaf ball are built at the
        /// same spot instead.
        /// </summary>
        public void Plant(Transform room, Vector3 at)
        {
            var plant = Shapes.Group("Plant", room, at).transform;
            plant.localScale = Vector3.one * 1.6f;
            var placedModel = ModelKit.Place("fur_plant", plant, _palette);
            if (placedModel != null)
            {
                ModelKit.MakeSolid(placedModel, 0.12f);
                return;
            }
            Object.Destroy(plant.gameObject);
            Shapes.Solid(PrimitiveType.Cylinder, "Pot", room, at + new Vector3(0f, 0.4f, 0f),
                new Vector3(0.9f, 0.4f, 0.9f), _palette.Get(new Color(0.85f, 0.50f, 0.35f)));
            Shapes.Visual(PrimitiveType.Sphere, "Leaves", room, at + new Vector3(0f, 1.5f, 0f),
                new Vector3(1.6f, 1.9f, 1.6f), _palette.Get(GreyboxPalette.Leaves));
        }

        /// <summary>
        /// Bands run the full length of the north, east and west walls. The south wall is split
        /// into two pieces that leave a 3.2-wide gap centred on x = 0. With half = 13: reach is
        /// 12.69 and side is 5.545, so each south piece is 11.09 wide, centred at ±7.145, and spans
        /// 1.6 to 12.69.
        /// </summary>
        private static void Wainscot(Transform room, float half, Material band, Material rail)
        {
            var reach = half - 0.31f;
            var centre = 0.65f;
            Shapes.Visual(PrimitiveType.Cube, "WainscotN", room, new Vector3(0f, centre, reach),
                new Vector3(2f * reach, WainscotHeight, 0.05f), band);
            Shapes.Visual(PrimitiveType.Cube, "WainscotE", room, new Vector3(reach, centre, 0f),
                new Vector3(0.05f, WainscotHeight, 2f * reach), band);
            Shapes.Visual(PrimitiveType.Cube, "WainscotW", room, new Vector3(-reach, centre, 0f),
                new Vector3(0.05f, WainscotHeight, 2f * reach), band);
            var side = (reach - 1.6f) / 2f;
            foreach (var s in new[] { -1f, 1f })
            {
                Shapes.Visual(PrimitiveType.Cube, "WainscotS", room,
                    new Vector3(s * (1.6f + side), centre, -reach), new Vector3(2f * side, WainscotHeight, 0.05f), band);
            }

            // Rails sit at the top of the band and are pulled 0.03 toward the room from the band
            // plane.
            Shapes.Visual(PrimitiveType.Cube, "RailN", room,
                new Vector3(0f, WainscotHeight, reach - 0.03f), new Vector3(2f * reach, 0.10f, 0.10f), rail);
            Shapes.Visual(PrimitiveType.Cube, "RailE", room,
                new Vector3(reach - 0.03f, WainscotHeight, 0f), new Vector3(0.10f, 0.10f, 2f * reach), rail);
            Shapes.Visual(PrimitiveType.Cube, "RailW", room,
                new Vector3(-reach + 0.03f, WainscotHeight, 0f), new Vector3(0.10f, 0.10f, 2f * reach), rail);
            foreach (var s in new[] { -1f, 1f })
            {
                Shapes.Visual(PrimitiveType.Cube, "RailS", room,
                    new Vector3(s * (1.6f + side), WainscotHeight, -reach + 0.03f),
                    new Vector3(2f * side, 0.10f, 0.10f), rail);
            }

            // Raised panels go only on the north wall, one every 1.6, and use the rail material.
            // With half = 13 they run from -11.79 while below 12.19, which gives 15 panels with
            // the last at 10.61.
            for (var at = -reach + 0.9f; at < reach - 0.5f; at += 1.6f)
            {
                Shapes.Visual(PrimitiveType.Cube, "Panel", room, new Vector3(at, centre, reach - 0.04f),
                    new Vector3(1.2f, 0.9f, 0.02f), rail);
            }
        }

        /// <summary>
        /// Builds four windows: one on each of the east and west walls at z = -6.5 and z = 6.5. The
        /// glass lies 0.02 inside the wall plane, and each frame piece is pulled further toward the
        /// room by side times 0.03 or 0.06.
        /// </summary>
        private void Windows(Transform room, float half, Material frame)
        {
            var glass = _palette.Get(new Color(0.78f, 0.92f, 1f), glow: true);
            var reach = half - 0.3f;
            foreach (var side in new[] { -1f, 1f })
            {
                foreach (var z in new[] { -6.5f, 6.5f })
                {
                    var inset = side * (reach - 0.02f);
                    Shapes.Visual(PrimitiveType.Cube, "Glass", room, new Vector3(inset, 5.9f, z),
                        new Vector3(0.02f, 1.9f, 2.2f), glass);
                    Shapes.Visual(PrimitiveType.Cube, "FrameTop", room,
                        new Vector3(inset - side * 0.03f, 6.9f, z), new Vector3(0.08f, 0.14f, 2.45f), frame);
                    Shapes.Visual(PrimitiveType.Cube, "FrameBottom", room,
                        new Vector3(inset - side * 0.06f, 4.9f, z), new Vector3(0.16f, 0.14f, 2.6f), frame);
                    Shapes.Visual(PrimitiveType.Cube, "FrameL", room,
                        new Vector3(inset - side * 0.03f, 5.9f, z - 1.16f), new Vector3(0.08f, 2.1f, 0.12f), frame);
                    Shapes.Visual(PrimitiveType.Cube, "FrameR", room,
                        new Vector3(inset - side * 0.03f, 5.9f, z + 1.16f), new Vector3(0.08f, 2.1f, 0.12f), frame);
                    Shapes.Visual(PrimitiveType.Cube, "Mullion", room,
                        new Vector3(inset - side * 0.03f, 5.9f, z), new Vector3(0.06f, 1.9f, 0.06f), frame);
                    Shapes.Visual(PrimitiveType.Cube, "Transom", room,
                        new Vector3(inset - side * 0.03f, 6.2f, z), new Vector3(0.06f, 0.06f, 2.2f), frame);
                }
            }
        }

        // One material per look: rooms asking for the same floor kind and colour
        // share a single material and texture.
        private Material FloorMaterial(string kind, Color colour, float size)
        {
            // Alpha is not part of the key, and neither is size. The tiling set by the first room
            // for a given kind and colour therefore applies to every later room that shares that
            // key.
            var key = kind + ColorUtility.ToHtmlStringRGB(colour);
            if (!_floors.TryGetValue(key, out var mat))
            {
                // Builds a new material from the palette's textured material, names it, sets it to
                // two world units per texture repeat, and passes it to WorldToon before caching.
                mat = new Material(_palette.GetTextured(FloorTile(kind, colour)))
                {
                    name = "Floor_" + key,
                    mainTextureScale = Vector2.one * (size / 2f),
                };
                WorldToon.Adopt(mat);
                _floors.Add(key, mat);
            }
            return mat;
        }

        /// <summary>
        /// Each tile is 128 texels square with mipmaps. The pattern branches below assume 64-texel
        /// squares or courses and 16-texel boards within it.
        /// </summary>
        private const int TileTexels = 128;

        private static Texture2D FloorTile(string kind, Color colour)
        {
            var tex = new Texture2D(TileTexels, TileTexels, TextureFormat.RGBA32, true)
            {
                wrapMode = TextureWrapMode.Repeat,
                filterMode = FilterMode.Bilinear,
                name = "Floor_" + kind,
            };
            var px = new Color[TileTexels * TileTexels];
            // Three shades are derived from the base colour: an 18% darker tint, a 12% lighter
            // highlight, and a 32% darker line colour for seams and grout.
            var tint = Color.Lerp(colour, Color.black, 0.18f);
            var light = Color.Lerp(colour, Color.white, 0.12f);
            var line = Color.Lerp(colour, Color.black, 0.32f);

            for (var y = 0; y < TileTexels; y++)
            {
                for (var x = 0; x < TileTexels; x++)
                {
                    Color c;
                    switch (kind)
                    {
                        case "tiles":
                            // Tiles form a 2×2 grid of 64-texel squares alternating between base
                            // and highlight. Two-texel grout lines on the low edges show up
                            // between every square once the texture repeats.
                            var tx = (x / 64 + y / 64) % 2 == 0 ? colour : light;
                            c = x % 64 < 2 || y % 64 < 2 ? line : tx;
                            break;
                        case "checker":
                            // Checker alternates the same 64-texel squares between the base colour
                            // and a blend 75% toward white.
                            var t = (x / 64 + y / 64) % 2 == 0;
                            c = t ? colour : Color.Lerp(colour, Color.white, 0.75f);
                            break;
                        case "carpet":
                            // a subtle weave over a soft base
                            var grain = (x * 7 + y * 13) % 5 * 0.04f;
                            c = Color.Lerp(colour, tint, grain);
                            break;
                        case "stone":
                            // Stone uses 64-row courses, with every odd course shifted 32 texels
                            // for a running bond. Each block takes one of three shades: 0, 0.12 or
                            // 0.24 toward the tint.
                            var course = y / 64;
                            var joint = (x + course % 2 * 32) % TileTexels;
                            c = y % 64 < 2 || joint % 64 < 2 ? line
                                : Color.Lerp(colour, tint, (course * 3 + joint / 64) % 3 * 0.12f);
                            break;
                        default: // wood
                            // Wood uses 16-texel boards, eight per tile. Each board has one end
                            // joint where along is 0, staggered 37 rows per board; board 1's joint
                            // is at y = 91. Board colour cycles through tint, highlight and base
                            // every three boards.
                            var board = x / 16;
                            var along = (y + board * 37) % TileTexels;
                            var seam = x % 16 == 0 || along < 1;
                            var grain2 = board % 3 == 0 ? tint
                                : board % 3 == 1 ? light : colour;
                            c = seam ? line : Color.Lerp(colour, grain2, 0.6f);
                            break;
                    }
                    // Pixels are stored row by row, the order SetPixels expects.
                    px[y * TileTexels + x] = c;
                }
            }
            tex.SetPixels(px);
            // Apply(true) rebuilds the mipmaps from the painted base level.
            tex.Apply(true);
            return tex;
        }
    }

    public sealed class KeyBeacon : MonoBehaviour
    {
        /// <summary>
        /// Seconds the column stays lit after each Show.
        /// </summary>
        private const float LastsFor = 60f;

        private Transform _key;
        private DralaRia.Game.Interaction.Grabbable _grab;
        private GameObject _column;
        private float _until;

        /// <summary>
        /// Falls back to the beacon's own position once the key is gone.
        /// </summary>
        public Vector3 KeyPosition => _key != null ? _key.position : transform.position;

        /// <summary>
        /// Dereferences both key and column, so neither may be null. The column starts hidden until
        /// Show is called.
        /// </summary>
        public void Init(Transform key, GameObject column)
        {
            _key = key;
            _grab = key.GetComponent<DralaRia.Game.Interaction.Grabbable>();
            _column = column;
            // The column stays dark until Show is called.
            _column.SetActive(false);
        }

        public void Show()
        {
            // Calling Show again restarts the full 60-second window.
            _until = Time.time + LastsFor;
            if (_column != null)
            {
                _column.SetActive(true);
            }
        }

        /// <summary>
        /// Running in LateUpdate lets the beacon follow a key that moved during Update. Unity's
        /// null check also catches a destroyed key, and in that case the beacon removes itself.
        /// </summary>
        private void LateUpdate()
        {
            if (_key == null)
            {
                Destroy(gameObject);
                return;
            }
            transform.position = _key.position;

            // Once the key is held, or its time is up, the column has done its job.
            if (_column != null && _column.activeSelf
                && (Time.time > _until || (_grab != null && _grab.IsHeld)))
            {
                _column.SetActive(false);
            }
        }
    }
}
