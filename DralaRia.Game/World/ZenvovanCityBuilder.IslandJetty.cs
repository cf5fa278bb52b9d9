/*
 * Builds the sea-facing parts of each outlying island: a jetty with planks, posts, dock bell,
 * boats, railings and a name sign, plus a helipad, a keeper NPC with a stored anchor pose, and
 * seeded coast trees. It also spans arched bridges between two islands, registers the two
 * time-machine landings, and builds the academy's brain machine with its chip and gear inputs.
 * Every island piece reserves its ground with island.Take, and IslandCoastTrees tests spots with
 * island.IsFree before planting. For trees to avoid the jetty, helipad and keeper, those
 * reservations must be made before the tree pass runs.
 */
using DralaRia.Content;
using DralaRia.Core;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Characters;
using DralaRia.Game.Interaction;
using DralaRia.Game.Story;
using UnityEngine;

namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        /// <summary>
        /// Builds the jetty in a local frame whose origin is the landward end and whose +Z runs
        /// toward the city, so every deck offset below is a distance along the jetty.
        /// </summary>
        private void IslandJetty(BuiltIsland island)
        {
            // The start sits 3 units inside the coast on the city-facing side, so the first planks
            // and the ramp begin on land rather than over water.
            Vector3 start = island.Shape.PointAt(island.Centre + island.ToCity, island.Coast - 3f);
            Vector3 end = start + island.ToCity * JettyLength;
            Quaternion rotation = Quaternion.LookRotation(island.ToCity, Vector3.up);
            Transform jetty = Shapes.Group("Jetty", island.Root, start, rotation).transform;
            Material wood = this._palette.Get(GreyboxPalette.Wood);
            Material darkWood = this._palette.Get(new Color(0.45f, 0.3f, 0.18f));
            // Measured from the two endpoints, so it equals JettyLength only when ToCity has unit
            // length.
            float length = (end - start).magnitude;
            // One plank per 2 units, centred at plankAt + 1. Each is 1.9 deep, which leaves a 0.1
            // gap between planks.
            for (float plankAt = 0f; plankAt < length; plankAt += 2f)
            {
                Shapes.Bevel("Plank", jetty, new Vector3(0f, JettyDeckY, plankAt + 1f), new Vector3(3.2f, 0.18f, 1.9f), 0.04f, wood);
            }
            // Pairs of posts every 4 units from 2 onward, one at each deck edge (x = ±1.5).
            for (float postAt = 2f; postAt <= length; postAt += 4f)
            {
                for (int side = -1; side <= 1; side += 2)
                {
                    // Samples the ground under the post in world space and uses its height as the
                    // post's local base.
                    float y = this.OnGround(jetty.TransformPoint(new Vector3((float)side * 1.5f, 0f, postAt))).y;
                    // The post runs from the ground up to 0.25. A Unity cylinder is 2 units tall,
                    // so a Y scale of postHeight / 2 gives exactly postHeight. For example, ground
                    // at -1.75 gives a 2-unit post centred at -0.75.
                    float postHeight = 0.25f - y;
                    Shapes.Solid(PrimitiveType.Cylinder, "Post", jetty, new Vector3((float)side * 1.5f, y + postHeight / 2f, postAt), new Vector3(0.24f, postHeight / 2f, 0.24f), darkWood);
                }
            }
            // Short tilted ramp just behind the start, bridging from the ground up onto the first
            // plank.
            Shapes.Bevel("Ramp", jetty, new Vector3(0f, 0.175f, -1.2f), new Vector3(3.2f, 0.15f, 3f), 0.04f, wood, localRotation: Quaternion.Euler(-9f, 0f, 0f));
            // The bell frame stands near the seaward end, offset 1 unit to one side of the
            // centreline.
            Transform bellFrame = Shapes.Group("DockBell", jetty, new Vector3(1f, JettyDeckY, length - 1.2f)).transform;
            for (int side = -1; side <= 1; side += 2)
            {
                Shapes.Solid(PrimitiveType.Cube, "Post", bellFrame, new Vector3((float)side * 0.7f, 1.3f, 0f), new Vector3(0.18f, 2.6f, 0.18f), darkWood);
            }
            Shapes.Solid(PrimitiveType.Cube, "Beam", bellFrame, new Vector3(0f, 2.65f, 0f), new Vector3(1.7f, 0.22f, 0.26f), darkWood);
            // The bell meshes hang under the Swing group, which is handed to DockBell so the bell
            // can be moved as one piece.
            Transform swing = Shapes.Group("Swing", bellFrame, new Vector3(0f, 2.5f, 0f)).transform;
            Material brass = this._palette.Get(new Color(0.85f, 0.62f, 0.3f));
            Shapes.Visual(PrimitiveType.Cylinder, "Bell", swing, new Vector3(0f, -0.42f, 0f), new Vector3(0.6f, 0.3f, 0.6f), brass, null, true);
            Shapes.Visual(PrimitiveType.Sphere, "BellTop", swing, new Vector3(0f, -0.15f, 0f), new Vector3(0.56f, 0.34f, 0.56f), brass, null, true);
            GameObject bellRope = Shapes.Group("BellRope", bellFrame, new Vector3(0f, 1.1f, 0f));
            // The collider is sized to cover the post area, giving the player a target to use the
            // bell.
            bellRope.AddComponent<BoxCollider>().size = new Vector3(1.6f, 2.2f, 0.8f);
            // The bell id is prefixed with "bell." and built from the island id. It also receives
            // the landing pose on the main island from CityLanding.
            bellRope.AddComponent<DockBell>().Init(this._context, "bell." + ZenvovanCityBuilder.Short(island.Data.Id), swing, this.CityLanding(island));
            float heading = rotation.eulerAngles.y;
            LoadTimes.Scope boatScope = LoadTimes.Measure("jetty.Boat");
            // The boatScope is disposed in finally so load timing is recorded even if boat building
            // throws.
            try
            {
                // Islands in ring 3 or beyond get a motorboat, and nearer ones get a kayak. Both
                // are moored beside the seaward end and share the jetty's heading.
                if (island.Data.Ring >= 3)
                {
                    this._vehicles.Boat(island.Root, VehicleBuilder.BoatKind.Motorboat, jetty.TransformPoint(new Vector3(3.6f, 0f, length - 8f)), heading, -0.6f);
                }
                else
                {
                    this._vehicles.Boat(island.Root, VehicleBuilder.BoatKind.Kayak, jetty.TransformPoint(new Vector3(3f, 0f, length - 7f)), heading, -0.6f);
                }
                // Shipyard islands add a caravel further out, about 9.5 units off the centreline,
                // on top of the ring boat.
                if (island.Theme == "shipyard")
                {
                    this._vehicles.Boat(island.Root, VehicleBuilder.BoatKind.Caravel, jetty.TransformPoint(new Vector3(9.5f, 0f, length - 2f)), heading, -0.6f);
                }
            }
            finally
            {
                boatScope.Dispose();
            }
            // Rails with life rings run along one side only (x = -1.55), every 8 units from 6 and
            // stopping 3 units before the end. A jetty of 3 to 9 units therefore gets none.
            for (float railAt = 6f; railAt < length - 3f; railAt += 8f)
            {
                Shapes.Solid(PrimitiveType.Cube, "Rail", jetty, new Vector3(-1.55f, 1f, railAt), new Vector3(0.12f, 0.9f, 0.12f), darkWood);
                // The 90-degree roll about Z stands the flat cylinder on edge, so the ring faces
                // sideways off the jetty.
                Shapes.Visual(PrimitiveType.Cylinder, "LifeRing", jetty, new Vector3(-1.66f, 1.15f, railAt), new Vector3(0.7f, 0.06f, 0.7f), this._palette.Get(new Color(1f, 0.4f, 0.25f)), Quaternion.Euler(0f, 0f, 90f));
            }
            // The sign stands on land beside the landward end, outside the deck and ramp.
            Transform sign = Shapes.Group("NameSign", jetty, new Vector3(-3.4f, 0f, -2.5f)).transform;
            for (int side = -1; side <= 1; side += 2)
            {
                Shapes.Solid(PrimitiveType.Cylinder, "SignPost", sign, new Vector3((float)side * 1.6f, 1.1f, 0f), new Vector3(0.16f, 1.1f, 0.16f), darkWood);
            }
            Shapes.Bevel("SignBoard", sign, new Vector3(0f, 2.2f, 0f), new Vector3(4.2f, 1.1f, 0.14f), 0.05f, this._palette.Get(new Color(0.96f, 0.9f, 0.75f)));
            LoadTimes.Scope nameScope = LoadTimes.Measure("jetty.Name");
            try
            {
                // The label shows the island's localised name and sits just in front of the board
                // face (z 0.09 against a 0.14-thick board).
                Shapes.ExtrudedLabel(this._context.Text.Get(island.Data.NameKey), sign, new Vector3(0f, 2.2f, 0.09f), 0.55f, new Color(0.3f, 0.2f, 0.12f), new Color(0.2f, 0.13f, 0.08f), 0.04f, this._context.Fonts.Heavy);
            }
            finally
            {
                nameScope.Dispose();
            }
            // The first circle covers the whole deck: centred at the midpoint with radius half the
            // length plus 2. The second reserves the approach 3 units landward of the start.
            island.Take(Vector3.Lerp(start, end, 0.5f), length / 2f + 2f);
            island.Take(start - island.ToCity * 3f, 6f);
        }

        /// <summary>
        /// Finds the main island's shore point associated with this island's centre, then steps 5
        /// units along that shore's facing and drops the point onto the ground. The 0.15 lift keeps
        /// the landing pose above the surface.
        /// </summary>
        private Pose CityLanding(BuiltIsland island)
        {
            Pose pose = this._sea.ShoreOf(this._sea.Island, island.Centre);
            Vector3 facing = pose.rotation * Vector3.forward;
            return new Pose(this.OnGround(pose.position + facing * 5f) + Vector3.up * 0.15f, pose.rotation);
        }

        private void IslandHelipad(BuiltIsland island)
        {
            // The pad goes at angle 115 on the island. Volcano islands push it to 0.97 of the
            // reach, other islands to 0.62.
            Vector3 padAt = island.At(115f, (island.Theme == "volcano") ? 0.97f : 0.62f);
            float highest = float.MinValue;
            // Samples the centre plus eight points 4.8 units out at 40-degree steps, so the pad
            // clears the highest ground under its footprint.
            for (int i = 0; i < 9; i++)
            {
                Vector3 sample = padAt + Quaternion.Euler(0f, (float)i * 40f, 0f) * Vector3.forward * ((i == 0) ? 0f : 4.8f);
                highest = Mathf.Max(highest, this.GroundAt(sample.x, sample.z));
            }
            // Clamping at 0 keeps the pad top at least 0.5 above sea level, even when every sample
            // is below water.
            float padTop = Mathf.Max(0f, highest) + 0.5f;
            // Zeroing Y lets the child offsets below be given as heights measured from the group's
            // base.
            padAt.y = 0f;
            Transform helipad = Shapes.Group("Helipad", island.Root, padAt, Quaternion.LookRotation(island.ToCity)).transform;
            float y = this.OnGround(padAt).y;
            // Unit cylinders are 1 wide and 2 tall, so this is a 10-wide, 0.3-thick disc whose top
            // is exactly padTop.
            Shapes.Solid(PrimitiveType.Cylinder, "Pad", helipad, new Vector3(0f, padTop - 0.15f, 0f), new Vector3(10f, 0.15f, 10f), this._palette.Get(new Color(0.42f, 0.45f, 0.5f)));
            // The base spans from 1 unit below the ground up to the underside of the pad. For
            // example, padTop 3.5 and ground 2 give centre 2.1 and half-height 1.1, so it spans
            // 1.0 to 3.2 with no gap and is sunk into the slope.
            Shapes.Solid(PrimitiveType.Cylinder, "Base", helipad, new Vector3(0f, (padTop - 0.3f + y - 1f) / 2f, 0f), new Vector3(7f, (padTop - 0.3f - y + 1f) / 2f, 7f), this._palette.Get(GreyboxPalette.Stone));
            Material white = this._palette.Get(GreyboxPalette.White);
            // The two long bars of the H sit at x = ±1.1, and the crossbar follows. All are raised
            // 0.01 above padTop to avoid z-fighting with the pad.
            for (int j = -1; j <= 1; j += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "H", helipad, new Vector3((float)j * 1.1f, padTop + 0.01f, 0f), new Vector3(0.55f, 0.02f, 3.4f), white);
            }
            Shapes.Visual(PrimitiveType.Cube, "H", helipad, new Vector3(0f, padTop + 0.01f, 0f), new Vector3(1.8f, 0.02f, 0.55f), white);
            Material yellow = this._palette.Get(new Color(1f, 0.83f, 0.15f));
            // Twenty dashes at 18-degree steps form a dashed circle of radius 4. Each dash is
            // turned so its long side follows the circle.
            for (int k = 0; k < 20; k++)
            {
                float angle = (float)k * 18f;
                Shapes.Visual(PrimitiveType.Cube, "Ring", helipad, Quaternion.Euler(0f, angle, 0f) * new Vector3(0f, padTop + 0.01f, 4f), new Vector3(0.65f, 0.02f, 0.3f), yellow, Quaternion.Euler(0f, angle, 0f));
            }
            Material green = this._palette.Get(new Color(0.3f, 1f, 0.45f), glow: true);
            // Six glowing edge lights at radius 4.7, offset by 30 degrees so they fall between the
            // H's axes.
            for (int l = 0; l < 6; l++)
            {
                Shapes.Visual(PrimitiveType.Cylinder, "EdgeLight", helipad, Quaternion.Euler(0f, (float)l * 60f + 30f, 0f) * new Vector3(0f, padTop + 0.05f, 4.7f), new Vector3(0.2f, 0.07f, 0.2f), green);
            }
            // Radius 6.5 covers the 5-radius pad and some margin.
            island.Take(padAt, 6.5f);
        }

        private void IslandKeeper(BuiltIsland island)
        {
            SkillBuildingGiver keeper = island.Data.Keeper;
            // The keeper stands at angle -22, 0.8 of the reach, lifted 0.02 so its feet don't sink
            // into the grounded point.
            Vector3 spot = this.OnGround(island.At(-22f, 0.8f)) + Vector3.up * 0.02f;
            NpcAppearance appearance = new NpcAppearance
            {
                Body = ColourOf(keeper.Body),
                Skin = ColourOf(keeper.Skin),
                Hair = ColourOf(keeper.Hair),
                Trousers = ColourOf(keeper.Trousers),
                Goggles = false,
                Height = keeper.Height,
                Hat = keeper.Hat,
                Glasses = keeper.Glasses,
                Neck = keeper.Neck
            };
            // The keeper faces the coast point on the city side, flattened to the horizontal.
            Vector3 facing = Flat(island.Shape.PointAt(island.Centre + island.ToCity, island.Coast) - spot);
            // If that point is almost directly above or below the keeper, the flattened vector is
            // near zero. LookRotation needs a usable direction, so ToCity is used instead.
            NpcFactory.Create(this._context, keeper.Id, keeper.NameKey, keeper.Dialogue, appearance, island.Root, spot, Quaternion.LookRotation((facing.sqrMagnitude > 0.01f) ? facing.normalized : island.ToCity));
            island.Take(spot, 2.5f);
            Vector3 anchor = this.OnGround(island.At(0f, (island.Theme == "volcano") ? 0.93f : 0.72f));
            // The anchor pose is keyed by island id and faces the city. A second call for the same
            // id overwrites the earlier pose.
            this._islandAnchors[island.Data.Id] = new Pose(anchor, Quaternion.LookRotation(island.ToCity));
            island.Take(anchor, 6f);
        }

        /// <summary>
        /// Plants trees with a generator seeded from the island seed, so a given island gets the
        /// same layout on every build.
        /// </summary>
        private void IslandCoastTrees(BuiltIsland island)
        {
            string treeGroup = ZenvovanCityBuilder.IslandTrees(island.Theme);
            if (treeGroup == null)
            {
                return;
            }
            System.Random random = new System.Random(island.Data.Seed * 31 + 7);
            // The tree target scales with coast size. For example, a coast of 20 gives 16 trees by
            // default, 32 for jungle and 5 for future.
            int wanted = Mathf.RoundToInt(island.Coast * ((island.Theme == "jungle") ? 1.6f : ((island.Theme == "future") ? 0.25f : 0.8f)));
            int planted = 0;
            // Attempts are capped at six per wanted tree, so crowded islands stop early instead of
            // looping forever.
            for (int i = 0; i < wanted * 6 && planted < wanted; i++)
            {
                // Jungle trees may fill 0.25 to 0.9 of the reach. Other themes keep to a 0.55 to
                // 0.93 band near the shore.
                float reach = (island.Theme == "jungle") ? (0.25f + 0.65f * (float)random.NextDouble()) : (0.55f + 0.38f * (float)random.NextDouble());
                Vector3 spot = island.At((float)random.NextDouble() * 360f, reach);
                // A rejected spot uses only two random draws. Reordering any draw in this loop
                // changes every later tree on the island.
                if (!island.IsFree(spot, 2.2f))
                {
                    continue;
                }
                spot = this.OnGround(spot);
                // Spots that ground below sea level are skipped as underwater.
                if (spot.y < 0f)
                {
                    continue;
                }
                string name = this._art.Pick(treeGroup, random.Next(1000));
                // Each picked art piece gets a random yaw and a scale between 0.85 and 1.2.
                ArtPiece artPiece = (name != null) ? this._art.Spawn(name, island.Root, spot, random.Next(360), ArtCollision.Tree, 0.85f + 0.35f * (float)random.NextDouble()) : null;
                if (artPiece != null)
                {
                    // Spawned art is registered for wind sway. If no piece was picked or spawned,
                    // the generic Tree is used instead.
                    this._wind.Add(artPiece.Visual, 1.4f, 1.1f);
                }
                else
                {
                    this.Tree(spot);
                }
                island.Take(spot, 1.6f);
                planted++;
            }
        }

        /// <summary>
        /// Maps a theme to an art group. Null means the island gets no trees, and any theme not
        /// listed falls to "trees". That includes a null theme, since a switch on a null string
        /// goes to default.
        /// </summary>
        private static string IslandTrees(string theme)
        {
            switch (theme)
            {
                case "ruins":
                case "mangrove":
                case "pirates":
                case "atoll":
                case "turtles":
                case "jungle":
                case "reef":
                case "desert":
                    return "palms";
                case "whales":
                case "glacier":
                case "seals":
                case "castle":
                case "observatory":
                    return "pines";
                case "mine":
                case "sequoia":
                    return "pines";
                case "salt":
                case "crystals":
                case "meerkats":
                case "lava_tubes":
                case "cappadocia":
                case "moai":
                case "galapagos":
                case "madagascar":
                case "outback":
                case "tulips":
                case "saint_michel":
                    return null;
                case "cenotes":
                case "komodo":
                    return "palms";
                case "torii":
                case "aurora":
                    return "pines";
                case "volcano":
                case "geyser":
                case "bamboo":
                case "savanna":
                case "fossils":
                    return null;
                default:
                    return "trees";
            }
        }

        private void Bridge(Transform group, BuiltIsland a, BuiltIsland b)
        {
            // Each end sits 2 units inside its island's coast, on the side facing the other
            // island's centre.
            Vector3 endA = a.Shape.PointAt(b.Centre, a.Coast - 2f);
            Vector3 endB = b.Shape.PointAt(a.Centre, b.Coast - 2f);
            // This local function reads endA and endB when it is called, not when it is declared,
            // so it sees the grounded values set just below. The deck sits 0.25 above the ends and
            // rises by a sine arch up to 3.4 extra at mid-span.
            float Height(float k)
            {
                return Mathf.Lerp(endA.y, endB.y, k) + 0.25f + 3.4f * Mathf.Sin(Mathf.PI * k);
            }
            endA = this.OnGround(endA);
            endB = this.OnGround(endB);
            // The span is flattened so the segment spacing follows horizontal distance, while
            // heights come only from Height.
            Vector3 span = Flat(endB - endA);
            float length = span.magnitude;
            Vector3 direction = span / length;
            Transform bridge = Shapes.Group("Bridge_" + ZenvovanCityBuilder.Short(a.Data.Id) + "_" + ZenvovanCityBuilder.Short(b.Data.Id), group).transform;
            Material deck = this._palette.Get(new Color(0.8f, 0.55f, 0.32f));
            Material darkWood = this._palette.Get(new Color(0.45f, 0.3f, 0.18f));
            // Segments are about 3 units long. For example, a 40-unit span gives 14 segments of
            // about 2.86 each.
            for (int segments = Mathf.CeilToInt(length / 3f), i = 0; i < segments; i++)
            {
                float from = (float)i / (float)segments;
                float to = (float)(i + 1) / (float)segments;
                Vector3 segmentStart = endA + direction * (length * from);
                Vector3 segmentEnd = endA + direction * (length * to);
                segmentStart.y = Height(from);
                segmentEnd.y = Height(to);
                Vector3 middle = (segmentStart + segmentEnd) / 2f;
                Vector3 piece = segmentEnd - segmentStart;
                Quaternion turn = Quaternion.LookRotation(piece.normalized, Vector3.up);
                // Each deck piece is aligned with its chord and made 0.08 longer so neighbouring
                // pieces overlap at the bends of the arch.
                Shapes.Bevel("Deck", bridge, middle, new Vector3(3.6f, 0.2f, piece.magnitude + 0.08f), 0.04f, deck, localRotation: turn);
                for (int side = -1; side <= 1; side += 2)
                {
                    // Rails are offset in the segment's rotated frame, so they follow the slope of
                    // the arch.
                    Vector3 railAt = middle + turn * new Vector3((float)side * 1.75f, 0.55f, 0f);
                    Shapes.Solid(PrimitiveType.Cube, "Rail", bridge, railAt, new Vector3(0.12f, 0.12f, piece.magnitude + 0.1f), darkWood, turn);
                    // Balusters and piles go on every other segment only.
                    if (i % 2 == 0)
                    {
                        Shapes.Solid(PrimitiveType.Cube, "Baluster", bridge, middle + turn * new Vector3((float)side * 1.75f, 0.28f, 0f), new Vector3(0.12f, 0.6f, 0.12f), darkWood, turn);
                        // Ground is sampled under the segment middle. A pile is added only where
                        // the ground is at least 1.2 below the deck, so near the ends no pile is
                        // built.
                        float ground = this.GroundAt(middle.x, middle.z);
                        if (!(ground > middle.y - 1.2f))
                        {
                            Vector3 pileAt = middle + turn * new Vector3((float)side * 1.6f, 0f, 0f);
                            // The pile runs from the ground to 0.1 under the deck centre.
                            // Half-height scaling is used because Unity cylinders are 2 units
                            // tall.
                            float pileHeight = middle.y - 0.1f - ground;
                            Shapes.Solid(PrimitiveType.Cylinder, "Pile", bridge, new Vector3(pileAt.x, ground + pileHeight / 2f, pileAt.z), new Vector3(0.36f, pileHeight / 2f, 0.36f), darkWood);
                        }
                    }
                }
            }
            // Combining runs after every piece has been created, so anything added to the bridge
            // later would not be part of the combined result.
            Batching.Combine(bridge.gameObject);
            a.Take(endA, 4f);
            b.Take(endB, 4f);
        }

        private void ConnectTimeMachines(OldWestBuilder oldWest)
        {
            if (this._timeWorlds == null)
            {
                return;
            }
            // The present-day landing faces the plaza from the machine. The Old West landing uses
            // a fixed yaw of 0.
            this._timeWorlds.Add("present", new TimeWorlds.Landing(ZenvovanCityBuilder.TimeMachineArrival, FacingPlaza(ZenvovanCityBuilder.TimeMachineAt).eulerAngles.y, this._cityTimeShow));
            this._timeWorlds.Add("old_west", new TimeWorlds.Landing(ZenvovanCityBuilder.OldWestArrival, 0f, oldWest.MachineShow));
            // Both machines receive the same registry after both landings are added.
            this._cityTimeMachine.SetWorlds(this._timeWorlds);
            oldWest.MachineConsole.SetWorlds(this._timeWorlds);
        }

        private void BuildBrainMachineCorner(Transform academy, Vector3 size)
        {
            // Positions are measured from the academy's front edge at +Z, half its depth from its
            // origin.
            float halfDepth = size.z / 2f;
            NpcAppearance appearance = new NpcAppearance
            {
                Body = GreyboxPalette.White,
                Skin = new Color(0.98f, 0.82f, 0.7f),
                Hair = new Color(0.92f, 0.92f, 0.96f),
                Trousers = new Color(0.35f, 0.3f, 0.55f),
                Goggles = false,
                Height = 1.18f,
                Glasses = "round",
                Neck = "bowtie"
            };
            Vector3 worldPoint = academy.TransformPoint(new Vector3(-6.4f, 0.02f, halfDepth + 4.4f));
            // The professor is parented to the city root but placed in academy space in front of
            // the building, and shares the academy's rotation.
            NpcFactory.Create(this._context, "npc.professor_brain", "npc.professor_brain.name", "dlg.professor_brain", appearance, this._root, worldPoint, academy.rotation);
            // The machine sits on the opposite side of the academy front from the professor,
            // turned 25 degrees.
            this.BrainMachine(academy, new Vector3(5.4f, 0f, halfDepth + 3.4f), Quaternion.Euler(0f, -25f, 0f));
        }

        /// <summary>
        /// Assembles a mission machine whose hidden chip and gear models are revealed through
        /// PowerBox inputs, with a brain that shows its glow once the mission is complete.
        /// </summary>
        private void BrainMachine(Transform parent, Vector3 localPosition, Quaternion localRotation)
        {
            Transform machine = Shapes.Group("BrainMachine", parent, localPosition, localRotation).transform;
            Material purple = this._palette.Get(new Color(0.55f, 0.4f, 0.9f));
            Material dark = this._palette.Get(GreyboxPalette.Dark);
            Shapes.Bevel("Cabinet", machine, new Vector3(0f, 0.55f, 0f), new Vector3(2.4f, 1.1f, 1.2f), 0.12f, purple);
            Shapes.Bevel("Panel", machine, new Vector3(0f, 0.5f, 0.58f), new Vector3(1.9f, 0.8f, 0.1f), 0.06f, this._palette.Get(new Color(0.42f, 0.3f, 0.75f)), false);
            for (int bulb = 0; bulb < 4; bulb++)
            {
                // The four bulbs alternate between the chip glow colour and a pink glow.
                Shapes.Visual(PrimitiveType.Sphere, "Bulb" + bulb, machine, new Vector3(-0.6f + (float)bulb * 0.4f, 0.55f, 0.64f), Vector3.one * 0.14f, this._palette.Get((bulb % 2 == 0) ? ZenvovanCityBuilder.ChipGlow : new Color(1f, 0.5f, 0.8f), glow: true));
            }
            Shapes.Visual(PrimitiveType.Cylinder, "LampMast", machine, new Vector3(-1f, 1.6f, -0.35f), new Vector3(0.1f, 0.5f, 0.1f), dark);
            // The lamp's renderer is handed to PowerBox.
            GameObject lamp = Shapes.Visual(PrimitiveType.Sphere, "Lamp", machine, new Vector3(-1f, 2.2f, -0.35f), Vector3.one * 0.4f, this._palette.Get(new Color(1f, 0.3f, 0.25f), glow: true));
            Shapes.Bevel("Tray", machine, new Vector3(0f, 1.2f, 0.1f), new Vector3(2.1f, 0.2f, 0.9f), 0.05f, dark);
            GameObject[] chips = new GameObject[2];
            for (int socket = 0; socket < 2; socket++)
            {
                float socketX = -0.45f + (float)socket * 0.9f;
                Shapes.Visual(PrimitiveType.Cube, "Socket" + socket, machine, new Vector3(socketX, 1.31f, 0.25f), new Vector3(0.55f, 0.03f, 0.55f), this._palette.Get(new Color(0.35f, 0.36f, 0.42f)));
                // Each socket gets a chip model that starts hidden. The same array is later the
                // chip input's Models, so the chips are shown in socket order.
                chips[socket] = Shapes.Group("Chip", machine, new Vector3(socketX, 1.34f, 0.25f));
                this.ChipParts(chips[socket].transform);
                chips[socket].SetActive(false);
            }
            Shapes.Visual(PrimitiveType.Cylinder, "GearPost", machine, new Vector3(0f, 1.45f, -0.25f), new Vector3(0.12f, 0.25f, 0.12f), dark);
            // The 90-degree X rotation lays the gear flat, so the spinner's Y axis spins it around
            // its own hub.
            GameObject gear = Shapes.Group("InstalledGear", machine, new Vector3(0f, 1.75f, -0.25f), Quaternion.Euler(90f, 0f, 0f));
            GearParts(gear.transform, Vector3.zero, Quaternion.identity, ZenvovanCityBuilder.BlueGear);
            gear.AddComponent<Spinner>().degreesPerSecond = new Vector3(0f, 90f, 0f);
            gear.SetActive(false);
            GameObject slotObject = Shapes.Group("TraySlot", machine, new Vector3(0f, 1.6f, 0.5f));
            // The slot collider is larger than the tray so items can be delivered from around the
            // machine.
            slotObject.AddComponent<BoxCollider>().size = new Vector3(2.8f, 1.6f, 2.2f);
            DeliverySlot deliverySlot = slotObject.AddComponent<DeliverySlot>();
            Transform leverTransform = Shapes.Group("Lever", machine, new Vector3(1.32f, 0.7f, 0f)).transform;
            Shapes.Visual(PrimitiveType.Cylinder, "Arm", leverTransform, new Vector3(0f, 0.4f, 0f), new Vector3(0.1f, 0.4f, 0.1f), this._palette.Get(GreyboxPalette.Stone));
            Shapes.Visual(PrimitiveType.Sphere, "Knob", leverTransform, new Vector3(0f, 0.85f, 0f), Vector3.one * 0.26f, this._palette.Get(new Color(1f, 0.5f, 0.8f)));
            Shapes.Visual(PrimitiveType.Cylinder, "DomeBase", machine, new Vector3(0.75f, 1.38f, -0.32f), new Vector3(0.6f, 0.08f, 0.6f), dark);
            Shapes.Visual(PrimitiveType.Sphere, "Dome", machine, new Vector3(0.75f, 1.72f, -0.32f), new Vector3(0.62f, 0.62f, 0.62f), this._palette.Get(new Color(0.75f, 0.92f, 1f)), null, true);
            Transform brain = Shapes.Group("Brain", machine, new Vector3(0.75f, 1.7f, -0.32f)).transform;
            Material pink = this._palette.Get(new Color(0.85f, 0.55f, 0.65f));
            for (int side = -1; side <= 1; side += 2)
            {
                for (int lobe = 0; lobe < 3; lobe++)
                {
                    Shapes.Visual(PrimitiveType.Sphere, "Lobe", brain, new Vector3((float)side * 0.08f, (float)(lobe % 2) * 0.05f, -0.1f + (float)lobe * 0.1f), new Vector3(0.17f, 0.15f, 0.17f), pink, null, true);
                }
            }
            // The glow lobes copy the brain lobes, made slightly larger and 0.01 higher, so they
            // cover the pink lobes when shown.
            GameObject thinking = Shapes.Group("Thinking", brain, Vector3.zero);
            for (int side = -1; side <= 1; side += 2)
            {
                for (int lobe = 0; lobe < 3; lobe++)
                {
                    Shapes.Visual(PrimitiveType.Sphere, "Glow", thinking.transform, new Vector3((float)side * 0.08f, (float)(lobe % 2) * 0.05f + 0.01f, -0.1f + (float)lobe * 0.1f), new Vector3(0.18f, 0.16f, 0.18f), this._palette.Get(new Color(1f, 0.5f, 0.8f), glow: true), null, true);
                }
            }
            Spinner spinner = brain.gameObject.AddComponent<Spinner>();
            spinner.degreesPerSecond = new Vector3(0f, 60f, 0f);
            spinner.bobAmplitude = 0.03f;
            // One entry per deliverable item, each tied to an objective, the models it reveals,
            // and a text key used when that item is not needed.
            PowerBoxInput[] inputs = new PowerBoxInput[2]
            {
                new PowerBoxInput
                {
                    ItemId = "item.brain_chip",
                    ObjectiveId = "find_chips",
                    Models = chips,
                    NotNeededKey = "brain.chip_not_needed"
                },
                new PowerBoxInput
                {
                    ItemId = "item.blue_gear",
                    ObjectiveId = "install_gear",
                    Models = new GameObject[1] { gear },
                    NotNeededKey = "brain.gear_not_needed"
                }
            };
            PowerBoxTexts texts = new PowerBoxTexts
            {
                Start = "prompt.brain_start",
                Waiting = "prompt.brain_waiting",
                Running = "prompt.brain_running",
                NotReady = "brain.not_ready"
            };
            machine.gameObject.AddComponent<PowerBox>().Init(this._context, "object.brain_machine", "mission.brain_machine", inputs, leverTransform, lamp.GetComponent<Renderer>(), deliverySlot, texts);
            // The lambda captures this progress object once and checks mission completion each
            // time ConditionalShow evaluates it. Its targets are the Thinking group and the
            // brain's spinner.
            StoryProgress progress = this._context.Story.Progress;
            machine.gameObject.AddComponent<ConditionalShow>().Init(() => progress.IsMissionCompleted("mission.brain_machine"), new GameObject[1] { thinking }, new Behaviour[1] { spinner });
        }

        /// <summary>
        /// Builds a chip at the parent's origin: a board, three gold pins on each of its four
        /// edges, and a glowing core.
        /// </summary>
        private void ChipParts(Transform parent)
        {
            Material gold = this._palette.Get(new Color(1f, 0.8f, 0.3f));
            Shapes.Visual(PrimitiveType.Cube, "Board", parent, new Vector3(0f, 0.04f, 0f), new Vector3(0.36f, 0.07f, 0.36f), this._palette.Get(new Color(0.12f, 0.3f, 0.25f)));
            for (int edge = 0; edge < 4; edge++)
            {
                // Rotating both the offset and the pin by the same quarter turn puts each group of
                // three pins 0.21 out from the centre on its own edge, pointing outward.
                Quaternion turn = Quaternion.Euler(0f, (float)edge * 90f, 0f);
                for (int pin = -1; pin <= 1; pin++)
                {
                    Shapes.Visual(PrimitiveType.Cube, "Pin", parent, turn * new Vector3((float)pin * 0.1f, 0.03f, 0.21f), new Vector3(0.04f, 0.02f, 0.08f), gold, turn);
                }
            }
            Shapes.Visual(PrimitiveType.Cube, "Core", parent, new Vector3(0f, 0.09f, 0f), new Vector3(0.18f, 0.04f, 0.18f), this._palette.Get(ZenvovanCityBuilder.ChipGlow, glow: true));
        }
    }
}
