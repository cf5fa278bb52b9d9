using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Game.Interaction;
using DralaRia.Game.PhysicsTools;
using UnityEngine;

namespace DralaRia.Game.World.Tasks
{
    /// <summary>
    /// Picnic pizza. A round is baked and laid out whole on the table; the child cuts it into the
    /// asked number of slices.
    ///
    /// Cutting a pizza is the change of <b>shape</b>, and the reward is seeing the same dough and
    /// topping turn up again as separate pieces on the plate.
    /// </summary>
    public sealed class PizzaTask : WorldTaskDevice
    {
        private const float Radius = 0.7f;
        private const float Dough = 0.07f;
        private const float TableTop = 0.55f;
        private const float PlateRadius = 0.85f;
        private const float RestSeconds = 1.2f;

        // the table centre either side of the middle; the slices travel from one to the other
        private const float TableX = 1.2f;
        private const float TableZ = -0.4f;

        private readonly List<(Rigidbody body, Vector3 local, Quaternion rotation)> _slices = new();
        private Vector3 _plate;
        private TextMesh _counter;
        private int _needed;
        private float _restFor;
        private Vector3 _middle;
        private int _shown = -1;

        // one wedge mesh per slice count, radius and height, shared by every slice that uses it
        private static readonly Dictionary<(int, float, float), Mesh> Wedges = new();

        /// <summary>How many slices count as the <b>whole</b> rather than as parts.</summary>
        public int Needed => _needed;

        /// <summary>
        /// Where slices rest on the board, and how they sit on it.
        ///
        /// They start already pointing at their own place instead of every slice rotated the same
        /// way by the full turn of the pizza, so a wedge at twelve o'clock is not dropped onto the
        /// table only for the child to line it up.
        /// </summary>
        public (Vector3, Quaternion) PlateSpot(int i)
        {
            // The angle puts slice i at the middle of its own wedge. With 8 slices the step is
            // 45°, so slice 0 sits at 22.5° and slice 3 at 157.5°. The same formula and the same
            // 0.03 outward nudge are used when slices are laid out in Build, so a slice on the
            // plate keeps the layout it had on the board.
            var rotation = Quaternion.Euler(0f, 360f / Task.Slices * (i + 0.5f), 0f);
            return (_plate + new Vector3(0f, 0.065f, 0f)
                           + rotation * (_middle + Vector3.forward * 0.03f), rotation);
        }

        protected override void Build()
        {
            _needed = PizzaRules.Needed(Task.Slices, Task.Share);

            // the whole pizza on one table, the plate on the other
            var pizza = new Vector3(-TableX, TableTop, TableZ);
            _plate = new Vector3(TableX, 0.6f, TableZ);
            Table(-TableX);
            Table(TableX);

            var wood = Paint(new Color(0.82f, 0.62f, 0.38f));
            Shapes.Solid(PrimitiveType.Cylinder, "Board", transform, pizza + new Vector3(0, 0.02f, 0),
                new Vector3(2 * Radius + 0.16f, 0.02f, 2 * Radius + 0.16f), wood);
            Shapes.Visual(PrimitiveType.Cube, "Handle", transform, pizza + new Vector3(-(Radius + 0.25f), 0.02f, 0),
                new Vector3(0.36f, 0.04f, 0.16f), wood);
            Shapes.Visual(PrimitiveType.Cylinder, "PlateRim", transform, _plate + new Vector3(0, -0.035f, 0),
                new Vector3(2 * PlateRadius + 0.1f, 0.012f, 2 * PlateRadius + 0.1f), Paint(new Color(0.55f, 0.75f, 0.95f)));
            Shapes.Solid(PrimitiveType.Cylinder, "Plate", transform, _plate + new Vector3(0, -0.025f, 0),
                new Vector3(2 * PlateRadius, 0.02f, 2 * PlateRadius), Paint(new Color(0.97f, 0.97f, 0.95f)));

            // Spaces are stripped so that a share such as "3 / 8" shows on the sign as "3/8".
            var share = Task.Share.Replace(" ", string.Empty);
            Sign(new Vector3(-TableX, 0, TableZ + 1.35f), 2.2f,
                Context.Text.Format("task.pizza.sign", share, "1/" + Task.Slices),
                new Color(0.85f, 0.3f, 0.2f), 0.16f);
            _counter = Sign(new Vector3(TableX, 0, TableZ + 1.35f), 1.5f, string.Empty,
                new Color(0.2f, 0.55f, 0.35f), 0.22f);

            // cheese sits a little smaller than the dough so the crust edge stays visible
            var step = 360f / Task.Slices;
            var doughMesh = Wedge(Task.Slices, Radius, Dough, out _middle);
            var cheeseMesh = Wedge(Task.Slices, Radius * 0.84f, 0.025f, out _);
            var doughPaint = Paint(new Color(0.85f, 0.6f, 0.3f));
            var cheese = Paint(new Color(1f, 0.82f, 0.35f));
            var sauce = Paint(new Color(0.85f, 0.22f, 0.15f));
            var herb = Paint(new Color(0.25f, 0.6f, 0.25f));

            for (var i = 0; i < Task.Slices; i++)
            {
                // each slice sits where its own wedge is
                var rotation = Quaternion.Euler(0f, step * (i + 0.5f), 0f);
                // The slice group sits at the wedge's centre rather than the pizza's centre, so it
                // grabs and rotates about its own middle. The extra 0.03 along the slice's
                // direction opens a small gap between neighbours.
                var local = pizza + new Vector3(0, Dough + 0.015f, 0) + rotation * (_middle + Vector3.forward * 0.03f);
                var whole = Shapes.Group($"Slice{i}", transform, local, rotation);

                // The mesh is shifted back by -_middle so it still lines up with the pizza centre,
                // even though its parent group sits at the wedge centre.
                Wedgy("Dough", whole.transform, doughMesh, -_middle, doughPaint);
                Wedgy("Cheese", whole.transform, cheeseMesh, -_middle + new Vector3(0, Dough * 0.6f + 0.005f, 0), cheese);

                // toppings sit above the cheese, spread out from the tip of the wedge
                var height = Dough * 0.6f + 0.023f;
                // In the slice group's space, the pizza centre, which is the wedge tip, lies at z
                // = -_middle.z. Topping depths are measured outward from there as fractions of
                // Radius.
                var tip = -_middle.z;
                // Four or fewer slices make wide wedges, which take three pepperoni fanned across
                // at -0.12, 0 and 0.12. Narrower wedges take two, on the centre line.
                var depths = Task.Slices <= 4 ? new[] { 0.3f, 0.55f, 0.75f } : new[] { 0.42f, 0.7f };
                for (var j = 0; j < depths.Length; j++)
                {
                    var across = Task.Slices <= 4 ? (j - 1) * 0.12f : 0f;
                    Shapes.Visual(PrimitiveType.Cylinder, "Pepperoni", whole.transform,
                        new Vector3(across, height, tip + depths[j] * Radius), new Vector3(0.13f, 0.008f, 0.13f), sauce);
                }

                // one basil leaf, turned a little
                Shapes.Visual(PrimitiveType.Sphere, "Basil", whole.transform,
                    new Vector3(0.05f, height, tip + 0.58f * Radius), new Vector3(0.08f, 0.012f, 0.05f), herb,
                    Quaternion.Euler(0, 35, 0));

                var bounds = doughMesh.bounds.size;
                // The collider uses the dough wedge's footprint. Its height is the dough plus
                // 0.04, enough to take in the toppings.
                var body = MakeProp(whole, new Vector3(bounds.x, Dough + 0.04f, bounds.z), 0.4f, "task.pizza_slice");
                _slices.Add((body, local, rotation));
            }
        }

        // slices share one wedge mesh, cached per slice count, radius and height; the two layers
        // meet at the same centre so the cheese never rings the crust
        private static Mesh Wedge(int slices, float radius, float height, out Vector3 middle)
        {
            // Radius and height are part of the key, so the smaller, thinner cheese wedge gets its
            // own mesh rather than reusing the dough one.
            var key = (slices, radius, height);
            // On a cache hit, middle must still be filled from the cached mesh's bounds. Callers
            // offset their children by it whether or not the mesh was just built.
            if (Wedges.TryGetValue(key, out var mesh)) { middle = mesh.bounds.center; return mesh; }

            var half = Mathf.PI / slices;
            const int rim = 16;
            // This uses integer division. 8 slices give 16/8*2 = 4 rim steps and 3 slices give 5*2
            // = 10. Above 16 slices the sum falls to 0, and the Max keeps at least 2 steps so the
            // rim is never one flat edge.
            var steps = Mathf.Max(2, rim / slices * 2);
            var outline = new Vector3[steps + 1];
            for (var i = 0; i <= steps; i++)
            {
                // The angle runs from -half to +half, so each wedge spans 2π/slices and its centre
                // line lies along +z.
                var a = -half + 2f * half * i / steps;
                outline[i] = new Vector3(Mathf.Sin(a) * radius, 0f, Mathf.Cos(a) * radius);
            }

            var vertices = new List<Vector3>();
            var triangles = new List<int>();

            // every face is wound to face outward, so the slice catches the light and stays a solid
            // body rather than a sheet
            void Face(params Vector3[] corners)
            {
                var first = vertices.Count;
                vertices.AddRange(corners);
                for (var c = 1; c < corners.Length - 1; c++)
                    triangles.AddRange(new[] { first, first + c, first + c + 1 });
            }

            var up = Vector3.up * (height / 2f);
            for (var i = 0; i < steps; i++)
            {
                // The top fan is wound one way and the bottom is reversed. This keeps both
                // surfaces facing outward once normals are recalculated.
                Face(up, outline[i] + up, outline[i + 1] + up);
                Face(-up, outline[i + 1] - up, outline[i] - up);
                Face(outline[i] - up, outline[i + 1] - up, outline[i + 1] + up, outline[i] + up);
            }

            // These two faces close the straight cut sides from the tip out to the first and last
            // rim points. Without them the wedge would be open along its cuts.
            Face(-up, outline[0] - up, outline[0] + up, up);
            Face(-up, up, outline[steps] + up, outline[steps] - up);

            mesh = new Mesh { name = "PizzaSlice" + slices };
            mesh.SetVertices(vertices);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            Wedges[key] = mesh;
            // The bounds centre has x of zero by symmetry and y of zero because the layers are
            // centred on the height. Its z lies between the tip and the rim, and it becomes each
            // slice's pivot.
            middle = mesh.bounds.center;
            return mesh;
        }

        private static void Wedgy(string name, Transform parent, Mesh mesh, Vector3 local, Material material)
        {
            var go = Shapes.Group(name, parent, local);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = material;
        }

        private void Table(float x)
        {
            const float side = 1.8f;
            var whole = Shapes.Group("Table", transform, new Vector3(x, 0, TableZ));
            var wood = Paint(new Color(0.5f, 0.32f, 0.18f));
            Shapes.Solid(PrimitiveType.Cube, "Top", whole.transform, new Vector3(0, 0.51f, 0), new Vector3(side, 0.08f, side), wood);
            for (var x2 = -1; x2 <= 1; x2 += 2)
                for (var z = -1; z <= 1; z += 2)
                    Shapes.Solid(PrimitiveType.Cube, "Leg", whole.transform,
                        new Vector3(x2 * (side / 2 - 0.1f), 0.235f, z * (side / 2 - 0.1f)), new Vector3(0.1f, 0.47f, 0.1f), wood);

            // a red and white chequer is what makes them read as picnic tables
            Shapes.Visual(PrimitiveType.Cube, "Cloth", whole.transform,
                new Vector3(0, 0.553f, 0), new Vector3(side + 0.06f, 0.01f, side + 0.06f), Paint(Color.white));
            var red = Paint(new Color(0.88f, 0.25f, 0.25f));
            // The cloth is 1.86 across, so each of the 6 cells is 0.31 wide. Offsetting by 2.5
            // cells centres the grid, and the even-sum test paints 18 of the 36 cells red.
            var cell = (side + 0.06f) / 6f;
            for (var ix = 0; ix < 6; ix++)
                for (var iz = 0; iz < 6; iz++)
                    if ((ix + iz) % 2 == 0)
                        Shapes.Visual(PrimitiveType.Cube, "Check", whole.transform,
                            new Vector3((ix - 2.5f) * cell, 0.556f, (iz - 2.5f) * cell), new Vector3(cell, 0.01f, cell), red);
        }

        private void FixedUpdate()
        {
            if (_counter == null) return;
            var onPlates = 0;
            var allSettled = true;

            foreach (var (body, local, rotation) in _slices)
            {
                // A slice that was returned for being lost also gets its starting rotation back,
                // taken relative to the device. That way it lies flat in its own place again.
                if (ReturnIfLost(body, local)) { body.rotation = transform.rotation * rotation; continue; }

                // A held slice is never counted on the plate and holds back completion, so the
                // task cannot finish while the child is still carrying a piece.
                if (Held(body)) { allSettled = false; continue; }

                if (OnPlate(body.position))
                {
                    onPlates++;
                    // A squared speed of 0.04 means the slice is still moving faster than 0.2 per
                    // second.
                    if (body.GetVelocity().sqrMagnitude > 0.04f) allSettled = false;
                }
            }

            // _shown starts at -1, so the counter is written on the first step even when nothing
            // is on the plate. After that, the text is only rebuilt when the count changes.
            if (onPlates != _shown)
            {
                _shown = onPlates;
                _counter.text = Wrap(Context.Text.Format("task.pizza.count", onPlates + "/" + Task.Slices), 14);
            }

            // Exactly the needed number must rest on the plate for RestSeconds without a break.
            // Any step that fails resets the timer. Needing more than zero keeps an empty plate
            // from passing when the share works out to nothing.
            _restFor = _needed > 0 && onPlates == _needed && allSettled ? _restFor + Time.fixedDeltaTime : 0f;
            if (_restFor >= RestSeconds) Complete();
        }

        private bool OnPlate(Vector3 position)
        {
            // The test runs in the device's own space, so moving or turning the whole task does
            // not change it. The height band from -0.1 to 0.8 above the plate rejects a slice only
            // passing over it.
            var local = transform.InverseTransformPoint(position) - _plate;
            // a little past the rim still counts as on the plate
            return new Vector2(local.x, local.z).magnitude < PlateRadius + 0.05f && local.y > -0.1f && local.y < 0.8f;
        }
    }

    /// <summary>
    /// Throw-at-a-wall. Panels along the back, point values from content; the target named
    /// beside the floor; hitting it exactly is the win.
    ///
    /// The score runs up to one number and stops, so this one is about arithmetic and not merely
    /// about aim.
    /// </summary>
    public sealed class TargetTask : WorldTaskDevice
    {
        private const float WallZ = 2.3f;
        private const float WallWidth = 4.8f;
        private const float WallBottom = 0.4f;
        private const float WallTop = 2.5f;
        private const float LineZ = -1.8f;
        private const float Ball = 0.3f;
        private const int Balls = 6;
        private const float HitSpeed = 2.5f;
        private const float BackAfter = 0.8f;
        private const float OverFor = 2.2f;

        private static readonly Color[] PanelColors =
        {
            new Color(0.3f, 0.75f, 0.95f),
            new Color(0.35f, 0.8f, 0.4f),
            new Color(1f, 0.75f, 0.2f),
            new Color(0.95f, 0.35f, 0.4f),
        };

        private readonly List<(Rigidbody body, Vector3 rest)> _balls = new();
        private readonly Dictionary<Rigidbody, float> _backAt = new();
        private readonly List<(TextMesh label, float since)> _pops = new();
        private TextMesh _counter;
        private int _score;
        private float _overUntil = -1f;

        protected override void Build()
        {
            var timber = Paint(new Color(0.55f, 0.38f, 0.22f));
            var rubber = Paint(new Color(0.18f, 0.18f, 0.22f));
            var chalk = Paint(Color.white);

            var wall = Shapes.Group("Wall", transform, new Vector3(0, 0, WallZ));

            // the back is rubber so a ball that misses its panel comes off it rather than through;
            // the two posts at the ends frame the wall
            var faceHeight = WallTop - 0.4f;
            // The back is taller than the panels by one ball, so a ball striking near a panel edge
            // still hits rubber.
            Shapes.Solid(PrimitiveType.Cube, "Back", wall.transform,
                new Vector3(0, WallBottom + faceHeight / 2, 0.1f), new Vector3(WallWidth + 0.3f, faceHeight + Ball, 0.12f), rubber);
            for (var k = -1; k <= 1; k += 2)
                Shapes.Solid(PrimitiveType.Cube, "Post", wall.transform,
                    new Vector3(k * (WallWidth / 2 + 0.25f), (WallTop + 0.45f) / 2, 0.1f), new Vector3(0.16f, WallTop + 0.45f, 0.16f), timber);

            var count = Task.Values.Count;
            // The wall is split evenly among the values. For example, 4 values give 1.2 per panel,
            // with panel centres at -1.8, -0.6, 0.6 and 1.8.
            var width = WallWidth / count;
            for (var i = 0; i < count; i++)
            {
                var x = -WallWidth / 2 + width * (i + 0.5f);
                // Colours cycle after four, so there can be more panels than colours.
                var paint = Paint(PanelColors[i % PanelColors.Length]);

                // each panel carries its own value, so a hit knows what it is worth
                Shapes.Solid(PrimitiveType.Cube, "Panel" + i, wall.transform, new Vector3(x, WallBottom + faceHeight / 2, 0), new Vector3(width - 0.08f, faceHeight, 0.08f), paint)
                    .AddComponent<TargetPanel>().Init(this, Task.Values[i]);

                // the bullseye is what turns it into a target from the floor: a ring, an inner
                // disc, the number
                Shapes.Visual(PrimitiveType.Cylinder, "Ring", wall.transform, new Vector3(x, WallBottom + faceHeight / 2, -0.05f),
                    new Vector3(width * 0.7f, 0.01f, width * 0.7f), chalk, Quaternion.Euler(90, 0, 0));
                Shapes.Visual(PrimitiveType.Cylinder, "Inner", wall.transform, new Vector3(x, WallBottom + faceHeight / 2, -0.06f),
                    new Vector3(width * 0.6f, 0.01f, width * 0.6f), Paint(PanelColors[i % PanelColors.Length]), Quaternion.Euler(90, 0, 0));
                Shapes.Label(Task.Values[i].ToString(), wall.transform, new Vector3(x, WallBottom + faceHeight / 2, -0.08f),
                    0.6f, Color.white, font: Context.Fonts.Heavy);
            }

            // running score, so the child knows how far is left; reaching it is what completes
            Shapes.Bevel("Board", wall.transform, new Vector3(0, WallTop + 0.3f, 0.02f), new Vector3(2.6f, 0.5f, 0.1f), 0.03f, rubber, true);
            _counter = Shapes.Label(string.Empty, wall.transform, new Vector3(0, WallTop + 0.3f, -0.05f), 0.24f, Color.white, font: Context.Fonts.Heavy);
            ShowScore();

            // the mark the balls must be released behind, and the tray they are fetched from
            Shapes.Visual(PrimitiveType.Cube, "Line", transform, new Vector3(0, 0.012f, LineZ), new Vector3(WallWidth, 0.02f, 0.12f), Paint(new Color(1f, 0.82f, 0.15f), glow: true));
            const float boardZ = LineZ - 0.8f;
            const float boardWidth = Balls * 0.4f + 0.2f;
            Shapes.Solid(PrimitiveType.Cube, "Tray", transform, new Vector3(0, 0.03f, boardZ), new Vector3(boardWidth, 0.06f, 0.6f), timber);
            for (var s = -1; s <= 1; s += 2)
            {
                Shapes.Solid(PrimitiveType.Cube, "TrayRim", transform, new Vector3(0, 0.1f, boardZ + s * 0.27f), new Vector3(boardWidth, 0.1f, 0.06f), timber);
                Shapes.Solid(PrimitiveType.Cube, "TrayEnd", transform, new Vector3(s * (boardWidth / 2 - 0.03f), 0.1f, boardZ), new Vector3(0.06f, 0.1f, 0.6f), timber);
            }

            // held in the tray, short of the line, so a ball that is misthrown stays within reach
            for (var n = 0; n < Balls; n++)
            {
                // Six balls 0.4 apart run from -1.0 to 1.0. This fits the 2.6-wide tray, which is
                // sized from the same Balls count.
                var rest = new Vector3((n - (Balls - 1) / 2f) * 0.4f, Ball / 2 + 0.08f, boardZ);
                var go = Shapes.Visual(PrimitiveType.Sphere, "Ball" + n, transform, rest, Vector3.one * Ball,
                    Paint(new Color(1f, 0.55f, 0.15f)), smooth: true);
                // The radius is in the sphere's local units. With the object scaled by Ball, it
                // comes to 0.15 in the world.
                go.AddComponent<SphereCollider>().radius = 0.5f;
                var body = go.AddComponent<Rigidbody>();
                body.mass = 0.4f;
                body.interpolation = RigidbodyInterpolation.Interpolate;
                body.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                body.SetDamping(0.05f, Ball);
                go.AddComponent<Grabbable>().Init("task.ball", true);
                _balls.Add((body, rest));
            }

            Sign(new Vector3(WallWidth / 2 + 0.5f, 0, -1.2f), 2.1f,
                Context.Text.Format("task.target.sign", Task.Target), new Color(0.2f, 0.45f, 0.75f), 0.15f);
        }

        internal void Hit(int value, Collision collision)
        {
            var body = collision.rigidbody;
            // Only this task's own balls count, and each ball counts once per throw. Being in
            // _backAt marks a ball as already credited until it is sent back to the tray.
            if (Done || body == null || !_balls.Exists(b => b.body == body) || _backAt.ContainsKey(body)) return;

            // a ball still in the hand, or one that only touches the wall slowly, does not count
            if (Held(body) || collision.relativeVelocity.magnitude < HitSpeed) return;

            // The return time is set before the over check. A ball that hits while the over
            // message shows is still sent back, and it cannot score on a rebound.
            _backAt[body] = Time.time + BackAfter;

            // while the over message shows, hits are not credited
            if (Time.time < _overUntil) return;
            // A collision with no contact points falls back to the ball's position for the pop and
            // the sound.
            var at = collision.contactCount > 0 ? collision.GetContact(0).point : body.position;
            Pop("+" + value, at);
            Context.Sound.Play("minigame.clickhi", at, 1f, 1f);

            var (score, over) = TargetRules.Hit(_score, value, Task.Target);
            _score = score;
            // On an over, the score stays at whatever TargetRules returned, and the message
            // replaces the count until _overUntil passes.
            if (over)
            {
                _overUntil = Time.time + OverFor;
                Context.Sound.Play("minigame.error", at, 0.6f, 1f);
                _counter.text = Context.Text.Get("task.target.over");
                return;
            }

            ShowScore();

            // exact is what counts
            if (_score == Task.Target) Complete();
        }

        private void ShowScore() => _counter.text = Context.Text.Format("task.target.count", _score, Task.Target);

        private void Pop(string text, Vector3 at)
        {
            var local = transform.InverseTransformPoint(at) + new Vector3(0, 0, -0.2f);
            var label = Shapes.Label(text, transform, local, Ball, new Color(1f, 0.95f, 0.4f), font: Context.Fonts.Heavy);
            _pops.Add((label, Time.time));
        }

        private void Update()
        {
            // once the over message has been shown long enough, the score comes back
            if (_overUntil > 0f && Time.time >= _overUntil)
            {
                _overUntil = -1f;
                ShowScore();
            }

            // The loop walks backwards so that RemoveAt does not skip the next pop.
            for (var i = _pops.Count - 1; i >= 0; i--)
            {
                var (label, since) = _pops[i];
                var age = Time.time - since;
                if (label == null || age > 1.2f)
                {
                    // A label already destroyed elsewhere is only dropped from the list.
                    if (label) Destroy(label.gameObject);
                    _pops.RemoveAt(i);
                    continue;
                }

                // Pops rise at BackAfter units per second and fade to clear over 1.2 seconds. The
                // age test above removes them at that same 1.2.
                label.transform.localPosition += Vector3.up * (Time.deltaTime * BackAfter);
                var colour = label.color;
                colour.a = 1f - age / 1.2f;
                label.color = colour;
            }
        }

        private void FixedUpdate()
        {
            foreach (var (body, rest) in _balls)
            {
                // A ball still held when its time is up stays in _backAt. Its hits stay ignored
                // until it is let go and returned.
                if (_backAt.TryGetValue(body, out var back) && Time.time >= back && !Held(body))
                {
                    _backAt.Remove(body);
                    // Velocity and spin are cleared along with the move, so the ball rests in the
                    // tray instead of rolling out of it.
                    body.position = transform.TransformPoint(rest);
                    body.SetVelocity(Vector3.zero);
                    body.angularVelocity = Vector3.zero;
                    continue;
                }

                ReturnIfLost(body, rest);
            }
        }
    }

    /// <summary>
    /// A point panel. Holds its own value rather than asking the wall which panel it is.
    /// </summary>
    public sealed class TargetPanel : MonoBehaviour
    {
        private TargetTask _wall;
        private int _value;

        public void Init(TargetTask wall, int value)
        {
            _wall = wall;
            _value = value;
        }

        private void OnCollisionEnter(Collision collision)
        {
            // A collision that arrives before Init has run is ignored.
            if (_wall != null) _wall.Hit(_value, collision);
        }
    }
}
