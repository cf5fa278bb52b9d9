/*
 * Builds a 7×7 grid of sand tiles in Build, along with a plank frame, a centre star, four bearing
 * arrows, a brass instrument and a sign listing the route's legs. Each physics step, FixedUpdate
 * maps every player's body position to a grid cell and swaps the material of cells whose occupancy
 * changed. It also counts time while a grounded player stands on the route's end cell. After
 * StandSeconds of unbroken standing, Found builds a chest below that cell and calls Complete. From
 * then on, FixedUpdate only animates the chest through Rise.
 */
using DralaRia.Game.Player;
using UnityEngine;

namespace DralaRia.Game.World.Tasks
{
    // A compass rose of sand tiles with four bearings on the ground. A cell
    // glows while someone stands on it, and standing on the route's end cell
    // for a moment raises a treasure chest there.
    public sealed class CompassTask : WorldTaskDevice
    {
        private const float Tile = 0.7f;
        /// <summary>
        /// Local z of the grid's centre row; Cell and the player-to-cell mapping in FixedUpdate
        /// both offset by it, so the two stay consistent only while they share this value.
        /// </summary>
        private const float GridZ = -0.7f;
        private const float StandSeconds = 1f;
        private const float RiseSeconds = 1.2f;
        /// <summary>
        /// With integer division Side / 2 is 3, so cell coordinates run from -3 to 3 and array
        /// indices are the coordinate plus 3.
        /// </summary>
        private const int Side = 7;

        private static readonly Color SandLight = new Color(0.93f, 0.84f, 0.64f);
        private static readonly Color SandDark = new Color(0.85f, 0.73f, 0.52f);
        private static readonly Color Gold = new Color(1f, 0.8f, 0.25f);

        /// <summary>
        /// Indexed [x + 3, z + 3]; _plain keeps each tile's own checker material so Light can put
        /// it back when a cell stops glowing.
        /// </summary>
        private readonly Renderer[,] _tiles = new Renderer[Side, Side];
        private readonly Material[,] _plain = new Material[Side, Side];
        /// <summary>
        /// Cells lit after the previous step; comparing it with _nowLit means only cells whose
        /// state changed get a material swap.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<(int, int)> _lit = new System.Collections.Generic.HashSet<(int, int)>();
        private readonly System.Collections.Generic.HashSet<(int, int)> _nowLit = new System.Collections.Generic.HashSet<(int, int)>();
        private Material _glow;
        /// <summary>
        /// Assigned only when the route has an end; otherwise it stays (0, 0), so EndSpot reports
        /// the centre cell and _hasEnd keeps the find check from running.
        /// </summary>
        private (int, int) _end;
        private bool _hasEnd;
        private float _standFor;
        /// <summary>
        /// Time.time of the find, or -1 before it; Time.time is never negative, so any value of
        /// zero or more means found.
        /// </summary>
        private float _foundAt = -1f;
        private Transform _chest;

        public Vector3 EndSpot => Cell(_end.Item1, _end.Item2);

        protected override void Build()
        {
            var end = DralaRia.Content.CompassRules.End(Task.Route);
            _hasEnd = end.HasValue;
            if (_hasEnd) _end = end.Value;

            _glow = Paint(new Color(1f, 0.93f, 0.55f), glow: true);
            var wood = Paint(new Color(0.5f, 0.33f, 0.2f));
            // Side length of the whole grid, 7 × 0.7 = 4.9, used to place the frame, bearings,
            // instrument and sign.
            var c = Side * Tile;

            // A frame of planks round the compass.
            for (var s = -1; s <= 1; s += 2)
            {
                // s takes -1 and 1, placing planks on opposite sides at 4.9 / 2 + 0.06 = 2.51 from
                // the centre, just outside the tiles; the X planks are 0.24 longer to close the
                // corners.
                Shapes.Visual(PrimitiveType.Cube, "FrameX", transform, new Vector3(0f, 0.04f, GridZ + s * (c / 2f + 0.06f)), new Vector3(c + 0.24f, 0.08f, 0.12f), wood);
                Shapes.Visual(PrimitiveType.Cube, "FrameZ", transform, new Vector3(s * (c / 2f + 0.06f), 0.04f, GridZ), new Vector3(0.12f, 0.08f, c), wood);
            }

            // The rose: a checkerboard of 49 sand tiles with a star at the centre.
            for (var x = -Side / 2; x <= Side / 2; x++)
            {
                for (var z = -Side / 2; z <= Side / 2; z++)
                {
                    // For negative sums C# % gives -1 rather than 1, but only the comparison with
                    // 0 matters, so (-1, 0) is dark and (-1, -1) is light as the pattern needs.
                    var mat = Paint((x + z) % 2 == 0 ? SandLight : SandDark);
                    var tile = Shapes.Visual(PrimitiveType.Cube, "Tile", transform,
                        Cell(x, z) + new Vector3(0f, -0.02f, 0f), new Vector3(Tile - 0.04f, 0.04f, Tile - 0.04f), mat);
                    _tiles[x + Side / 2, z + Side / 2] = tile.GetComponent<Renderer>();
                    _plain[x + Side / 2, z + Side / 2] = mat;
                }
            }

            var target = Paint(Gold, glow: true);
            // Two squares, one turned 45 degrees, form an eight-pointed star; their heights differ
            // by 0.002 so the overlapping faces do not share a plane.
            Shapes.Visual(PrimitiveType.Cube, "Star", transform, Cell(0, 0) + new Vector3(0f, 0.012f, 0f), new Vector3(0.36f, 0.01f, 0.36f), target, Quaternion.Euler(0f, 45f, 0f));
            Shapes.Visual(PrimitiveType.Cube, "Star", transform, Cell(0, 0) + new Vector3(0f, 0.014f, 0f), new Vector3(0.36f, 0.01f, 0.36f), target);

            // The four bearings, N at the far end of the rose.
            var ink = Paint(new Color(0.75f, 0.2f, 0.15f));
            // Places each bearing 2.45 + 0.45 = 2.9 from the centre, beyond the frame; yaw 0 faces
            // local +z, so north is the far side.
            var reach = c / 2f + 0.45f;
            Bearing("n", new Vector3(0f, 0f, GridZ + reach), 0f, ink);
            Bearing("e", new Vector3(reach, 0f, GridZ), 90f, ink);
            Bearing("s", new Vector3(0f, 0f, GridZ - reach), 180f, ink);
            Bearing("w", new Vector3(-reach, 0f, GridZ), 270f, ink);

            // A brass compass on a post beside the rose.
            BrassCompass(new Vector3(c / 2f + 0.75f, 0f, GridZ + c / 2f - 0.3f));

            var legs = new System.Collections.Generic.List<string>();
            // A null leg list becomes an empty one, so the sign is still built with no legs listed
            // instead of throwing.
            foreach (var (bearing, steps) in DralaRia.Content.CompassRules.Legs(Task.Route) ?? new System.Collections.Generic.List<(char, int)>())
                legs.Add(Context.Text.Format("task.compass.leg." + char.ToLowerInvariant(bearing), steps.ToString()));
            Sign(new Vector3(0f, 0f, GridZ + c / 2f + 1.05f), 3.2f,
                Context.Text.Format("task.compass.sign", string.Join(", ", legs)), new Color(0.2f, 0.45f, 0.4f), 0.15f);
        }

        /// <summary>
        /// Maps a cell coordinate to its centre at tile-top height; for example, Cell(3, 3) is
        /// (2.1, 0.04, 1.4). FixedUpdate inverts this by dividing by Tile and rounding.
        /// </summary>
        private static Vector3 Cell(int x, int z) => new Vector3(x * Tile, 0.04f, GridZ + z * Tile);

        private void Bearing(string bearing, Vector3 at, float yaw, Material ink)
        {
            var rotation = Quaternion.Euler(0f, yaw, 0f);
            // Offsets are rotated with the arrow, so the shaft at 0.28 and the head at 0.40 both
            // point outward along the bearing.
            Shapes.Visual(PrimitiveType.Cube, "Arrow", transform, at + rotation * new Vector3(0f, 0.01f, 0.28f), new Vector3(0.08f, 0.01f, 0.22f), ink, rotation);
            Shapes.Visual(PrimitiveType.Cube, "ArrowHead", transform, at + rotation * new Vector3(0f, 0.01f, 0.40f), new Vector3(0.14f, 0.01f, 0.14f), ink, rotation * Quaternion.Euler(0f, 45f, 0f));
            var label = Shapes.Label(Context.Text.Get("task.compass." + bearing), transform, at + new Vector3(0f, 0.02f, 0f), 0.4f, new Color(0.75f, 0.2f, 0.15f), false, Context.Fonts.Heavy);
            // Turning 90 degrees about x lays the letter flat on the ground.
            label.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        }

        // The instrument, built from primitives inside a named group.
        private void BrassCompass(Vector3 at)
        {
            var body = Shapes.Group("Compass", transform, at).transform;
            var brass = Paint(new Color(0.9f, 0.7f, 0.3f));
            Shapes.Solid(PrimitiveType.Cylinder, "Post", body, new Vector3(0f, 0.5f, 0f), new Vector3(0.16f, 0.5f, 0.16f), Paint(GreyboxPalette.Wood));
            Shapes.Visual(PrimitiveType.Cylinder, "Case", body, new Vector3(0f, 1.03f, 0f), new Vector3(0.62f, 0.04f, 0.62f), brass);
            Shapes.Visual(PrimitiveType.Cylinder, "Face", body, new Vector3(0f, 1.075f, 0f), new Vector3(0.54f, 0.01f, 0.54f), Paint(new Color(0.97f, 0.95f, 0.88f)));
            // Red points N.
            Shapes.Visual(PrimitiveType.Cube, "NeedleN", body, new Vector3(0f, 1.09f, 0.11f), new Vector3(0.05f, 0.01f, 0.22f), Paint(new Color(0.9f, 0.15f, 0.15f)));
            Shapes.Visual(PrimitiveType.Cube, "NeedleS", body, new Vector3(0f, 1.09f, -0.11f), new Vector3(0.05f, 0.01f, 0.22f), Paint(new Color(0.2f, 0.25f, 0.4f)));
            Shapes.Visual(PrimitiveType.Sphere, "Pin", body, new Vector3(0f, 1.1f, 0f), Vector3.one * 0.05f, brass);
            // An N mark on the dial.
            var mark = Shapes.Label(Context.Text.Get("task.compass.n"), body, new Vector3(0f, 1.09f, 0.23f), 0.09f, new Color(0.75f, 0.2f, 0.15f), false, Context.Fonts.Heavy);
            // The N mark sits at +z on the dial, the same side as the red needle and the ground's
            // north bearing.
            mark.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        }

        private void FixedUpdate()
        {
            // After the find only the chest moves.
            if (_foundAt >= 0f) { Rise(); return; }

            // Which cells are stood on: each one glows while someone is on it,
            // and a grounded player on the end cell counts toward the find.
            _nowLit.Clear();
            // Becomes true as soon as one grounded player is on the end cell; other players need
            // not be there.
            var everyone = false;
            foreach (var player in Context.Players.All)
            {
                var motor = player != null ? player.GetComponent<PlayerMotor>() : null;
                if (motor == null || motor.Body == null) continue;
                var local = transform.InverseTransformPoint(motor.Body.position);
                // For example, local (1.0, 0.5, 0.8) gives x = round(1.43) = 1 and z = round((0.8
                // + 0.7) / 0.7) = round(2.14) = 2, so cell (1, 2).
                var x = Mathf.RoundToInt(local.x / Tile);
                var z = Mathf.RoundToInt((local.z - GridZ) / Tile);
                // Skips players outside the grid or more than 2.5 above or 1 below it, which also
                // keeps the indices used by Light in range.
                if (Mathf.Abs(x) > Side / 2 || Mathf.Abs(z) > Side / 2 || local.y > 2.5f || local.y < -1f) continue;
                _nowLit.Add((x, z));
                // Only grounded players count, so jumping across the end cell does not advance the
                // timer.
                if (_hasEnd && x == _end.Item1 && z == _end.Item2 && motor.IsGrounded) everyone = true;
            }
            // Unlights cells lit last step that are now empty, then lights newly occupied ones;
            // cells occupied in both steps are left alone.
            foreach (var cell in _lit)
                if (!_nowLit.Contains(cell)) Light(cell, false);
            foreach (var cell in _nowLit)
                if (!_lit.Contains(cell)) Light(cell, true);
            _lit.Clear();
            _lit.UnionWith(_nowLit);

            // Any step without a standing player resets the count, so the standing must be
            // unbroken; at a 0.02 s step, 50 consecutive steps reach StandSeconds.
            _standFor = everyone ? _standFor + Time.fixedDeltaTime : 0f;
            // Found runs once, because it sets _foundAt and the early return at the top of
            // FixedUpdate then skips this check.
            if (_standFor >= StandSeconds) Found();
        }

        private void Light((int, int) cell, bool on)
        {
            var tile = _tiles[cell.Item1 + Side / 2, cell.Item2 + Side / 2];
            if (tile != null) tile.sharedMaterial = on ? _glow : _plain[cell.Item1 + Side / 2, cell.Item2 + Side / 2];
        }

        private void Found()
        {
            _foundAt = Time.time;

            // The chest starts below the sand at the end cell and rises from there.
            var found = Paint(new Color(0.55f, 0.33f, 0.16f));
            var band = Paint(Gold, glow: true);
            // Starts 0.5 below the end cell's tile top, offset 0.22 in x and z, which is the same
            // position Rise computes at t = 0, so the first Rise step does not jump.
            _chest = Shapes.Group("Treasure", transform, Cell(_end.Item1, _end.Item2) + new Vector3(0.22f, -0.5f, 0.22f)).transform;
            Shapes.Visual(PrimitiveType.Cube, "Box", _chest, new Vector3(0f, 0.15f, 0f), new Vector3(0.42f, 0.3f, 0.3f), found);
            Shapes.Visual(PrimitiveType.Cylinder, "Lid", _chest, new Vector3(0f, 0.32f, 0f), new Vector3(0.3f, 0.21f, 0.3f), found, Quaternion.Euler(0f, 0f, 90f));
            Shapes.Visual(PrimitiveType.Cube, "Band", _chest, new Vector3(0f, 0.22f, 0f), new Vector3(0.08f, 0.46f, 0.32f), band);
            Shapes.Visual(PrimitiveType.Cube, "Lock", _chest, new Vector3(0f, 0.28f, -0.165f), new Vector3(0.08f, 0.1f, 0.02f), band);
            Shapes.Visual(PrimitiveType.Sphere, "Shine", _chest, new Vector3(0f, 0.6f, 0f), Vector3.one * 0.2f, band);
            Complete();
        }

        // An eased lift with one full turn, starting at the moment of the find.
        private void Rise()
        {
            if (_chest == null) return;
            // t runs from 0 at the find to 1 after RiseSeconds and then holds, leaving the chest
            // level with the tile top after one full turn.
            var t = Mathf.Clamp01((Time.time - _foundAt) / RiseSeconds);
            var from = Cell(_end.Item1, _end.Item2) + new Vector3(0.22f, 0f, 0.22f);
            // 1 - (1 - t)² eases out: at t = 0.5 the eased value is 0.75, putting the chest at
            // -0.5 + 0.75 × 0.5 = -0.125.
            _chest.localPosition = from + new Vector3(0f, Mathf.Lerp(-0.5f, 0f, 1f - (1f - t) * (1f - t)), 0f);
            _chest.localRotation = Quaternion.Euler(0f, t * 360f, 0f);
        }
    }
}
