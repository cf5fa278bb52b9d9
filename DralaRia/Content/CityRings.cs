using System;
using System.Collections.Generic;
using DralaRia.Persistence;
using Newtonsoft.Json;

namespace DralaRia.Content
{
    /// <summary>
    ///     The town is rings: an inner and an outer ring road, the links
    ///     between them, and the lots placed around them, all measured from
    ///     the middle of the city.
    /// </summary>
    public sealed class CityRings
    {
        public int Version { get; set; }

        /// <summary>
        ///     The full tile lengths the links run at, each side.
        /// </summary>
        public List<float> Links { get; set; }

        public float RoadTile { get; set; } = 8f;

        /// <summary>
        ///     The inner ring's centre-line, from the origin.
        /// </summary>
        public float InnerRoad { get; set; } = 104f;

        /// <summary>
        ///     The outer ring's centre-line.
        /// </summary>
        public float OuterRoad { get; set; } = 144f;

        /// <summary>
        ///     Half a tile, which is the road's own half-width.
        /// </summary>
        public double RoadHalf => RoadTile / 2.0;

        public float ThirdRingFront { get; set; } = 113f;

        /// <summary>
        ///     Where the third ring's corner lots stand, measured outward along
        ///     each axis to the diagonal between two sides.
        /// </summary>
        public float ThirdRingCorner { get; set; } = 122f;

        /// <summary>
        ///     How many degrees off the middle of a side a lot becomes a
        ///     corner lot.
        /// </summary>
        public float CornerAngle { get; set; } = 36f;

        public float FourthRingSetback { get; set; } = 2.5f;

        /// <summary>
        ///     How deep the fourth ring's strip of land is.
        /// </summary>
        public float FourthRingDepth { get; set; } = 12f;

        /// <summary>
        ///     The fourth ring's fronts.
        /// </summary>
        public double FourthRingFront => OuterRoad + RoadHalf + FourthRingSetback;

        /// <summary>
        ///     The outward direction of a side.
        /// </summary>
        public static (int X, int Z) Outward(int side)
        {
            // The double modulo keeps negative sides in range, so side -1 reads as side 3 and side
            // 5 as side 1.
            return Outwards[((side % 4) + 4) % 4];
        }

        /// <summary>
        ///     The way along its own ring, which has to be derived rather than
        ///     stored: it is the outward direction turned a quarter, and the
        ///     ring's order would otherwise be a second truth that can drift
        ///     from the first.
        /// </summary>
        public static (int X, int Z) Tangent(int side)
        {
            var (outX, outZ) = Outward(side);
            // A quarter turn of (x, z) to (-z, x): side 0 facing +X runs along +Z, side 3 facing
            // -Z runs along +X.
            return (-outZ, outX);
        }

        /// <summary>
        ///     How far across its own ring a building sits, measured from
        ///     the middle of its side, and how far out from the road.
        /// </summary>
        public static (double X, double Z) OnSide(int side, double along, double outward)
        {
            var (outX, outZ) = Outward(side);
            var (tangentX, tangentZ) = Tangent(side);
            // The outward and tangent directions are unit axes, so this is an exact rotation with
            // no scaling.
            return (
                outX * outward + tangentX * along,
                outZ * outward + tangentZ * along);
        }

        /// <summary>
        ///     The third ring's lot at an angle around the city: a corner lot
        ///     facing the middle past the corner angle, otherwise a lot on its
        ///     side facing the inner road.
        /// </summary>
        public Plot PlotOf(double angle, double width, double depth)
        {
            // Brings any angle into [0, 360), so -90 and 270 give the same lot.
            var turned = ((angle % 360.0) + 360.0) % 360.0;
            // Sides are centred on their axes: 315 up to 45 degrees is side 0, 45 up to 135 is
            // side 1, and so on; the final modulo folds 360 back to side 0.
            var side = (int)Math.Floor((turned + 45.0) / 90.0) % 4;
            // The offset from the middle of the side; for side 0 near 350 degrees this gives 350,
            // which the next step turns into -10.
            var offset = turned - (side * 90.0);
            if (offset > 180.0)
            {
                offset -= 360.0;
            }

            // At exactly the corner angle the lot is already a corner lot.
            if (Math.Abs(offset) >= CornerAngle)
            {
                // The sign of the offset picks which neighbouring side the corner leans towards.
                var sign = Math.Sign(offset);
                var (outX, outZ) = Outward(side);
                var (tangentX, tangentZ) = Tangent(side);
                // Outward plus tangent points along the diagonal, so with the default 122 the
                // corner stands at (122, 122) for side 0 leaning positive.
                var cornerX = (outX + (tangentX * sign)) * ThirdRingCorner;
                var cornerZ = (outZ + (tangentZ * sign)) * ThirdRingCorner;
                var length = Math.Sqrt((cornerX * cornerX) + (cornerZ * cornerZ));
                // A corner lot faces the middle of the city along its diagonal, normalised so the
                // facing is a unit vector.
                return new Plot(cornerX, cornerZ, -cornerX / length, -cornerZ / length, width, depth, side, true);
            }

            // Scales the offset so 45 degrees would reach the corner distance; with the defaults,
            // 18 degrees gives 0.4 * 122 = 48.8 along the side.
            var along = offset / 45.0 * ThirdRingCorner;
            // The plot's middle stands half its depth behind the front, so its front edge lies on
            // the third ring's front line.
            var (x, z) = OnSide(side, along, ThirdRingFront + (depth / 2.0));
            var (outwardX, outwardZ) = Outward(side);
            return new Plot(x, z, -outwardX, -outwardZ, width, depth, side, false);
        }

        /// <summary>
        ///     The point in front of a plot's door.
        /// </summary>
        public static (double X, double Z) WayOut(Plot plot)
        {
            // The door lies on the plot's facing side, one door step beyond its front wall.
            return plot.Local(0.0, (plot.Depth / 2.0) + DoorStep);
        }

        /// <summary>
        ///     The nearest road edge a plot's door leads to.
        /// </summary>
        public (double X, double Z) RoadFromDoor(Plot plot)
        {
            var (x, z) = WayOut(plot);

            double Distance(double px, double pz)
            {
                return Math.Sqrt(((px - x) * (px - x)) + ((pz - z) * (pz - z)));
            }

            if (!plot.Corner)
            {
                var facingX = plot.FacingX;
                var facingZ = plot.FacingZ;
                // The door's distance from the middle along the facing, less the inner road's
                // outer edge, is how far to walk straight to reach the road.
                var reach = Math.Abs((x * facingX) + (z * facingZ)) - (InnerRoad + RoadHalf);
                return (x + (facingX * reach), z + (facingZ * reach));
            }

            // A corner door first tries the corner of the inner road's outer edge, then the two
            // points straight across to either axis.
            var edge = InnerRoad + RoadHalf;
            var signX = Math.Sign(x);
            var signZ = Math.Sign(z);
            var best = (X: signX * edge, Z: signZ * edge);
            var bestDistance = Distance(best.X, best.Z);
            // A candidate only wins when it is nearer and a point nudged 0.05 back towards the
            // middle really lies on a road, so an edge point off any road is never picked.
            foreach (var (candidateX, candidateZ) in new[] { (signX * edge, z), (x, signZ * edge) })
            {
                var distance = Distance(candidateX, candidateZ);
                if (distance < bestDistance
                    && OnRoad(candidateX - (signX * 0.05), candidateZ - (signZ * 0.05), 0.0))
                {
                    best = (candidateX, candidateZ);
                    bestDistance = distance;
                }
            }

            return best;
        }

        /// <summary>
        ///     The pen standing beside a plot, facing the same way.
        /// </summary>
        public static Plot PenBeside(Plot plot)
        {
            var (x, z) = plot.Local((plot.Width / 2.0) + PenGap, (plot.Depth / 2.0) - PenBack);
            return new Plot(x, z, plot.FacingX, plot.FacingZ, PenWidth, PenDepth, plot.Side, plot.Corner);
        }

        /// <summary>
        ///     Everything wrong with a set of named plots: on a road, reaching
        ///     the outer road, on a place kept clear, too close to another,
        ///     a door too far from the road or blocked on its way there.
        /// </summary>
        public List<string> Problems(IReadOnlyList<(string Name, Plot Plot)> plots)
        {
            var problems = new List<string>();
            var roads = Roads();
            for (var index = 0; index < plots.Count; index++)
            {
                var (name, plot) = plots[index];
                foreach (var piece in roads)
                {
                    // A half-metre gap counts a plot that almost touches a road as standing on it.
                    if (plot.Overlaps(piece.Area(RoadTile), 0.5))
                    {
                        problems.Add($"{name} stands on the road at ({piece.X}, {piece.Z}).");
                        // One road problem per plot is enough; the rest of the tiles would repeat
                        // it.
                        break;
                    }
                }

                // A metre short of the outer road's inner edge already counts as reaching it.
                if (Measure(plot) >= OuterRoad - RoadHalf - 1.0)
                {
                    problems.Add($"{name} reaches the outer ring road.");
                }

                // Each clear spot is tested as a square of its radius on each side, not a circle.
                foreach (var spot in KeepClear)
                {
                    if (plot.Overlaps(Plot.Box(spot.X, spot.Z, spot.Radius, spot.Radius), 0.0))
                    {
                        problems.Add($"{name} stands on {spot.Name}.");
                    }
                }

                // Starting after the current index reports each pair once; a 3 m gap is the least
                // space allowed between buildings.
                for (var other = index + 1; other < plots.Count; other++)
                {
                    if (plot.Overlaps(plots[other].Plot, 3.0))
                    {
                        problems.Add($"{name} and {plots[other].Name} stand too close.");
                    }
                }

                var (doorX, doorZ) = WayOut(plot);
                var (roadX, roadZ) = RoadFromDoor(plot);
                var distance = Math.Sqrt(((roadX - doorX) * (roadX - doorX)) + ((roadZ - doorZ) * (roadZ - doorZ)));
                // A door more than 12 m from its road is reported with the distance to one
                // decimal.
                if (distance > 12.0)
                {
                    problems.Add($"{name}: its door is {distance:0.0} m from the road.");
                }

                // This loop includes the plot itself, so its own footprint within 0.3 m of the
                // path is reported as well.
                foreach (var (otherName, otherPlot) in plots)
                {
                    if (otherPlot.Crosses(doorX, doorZ, roadX, roadZ, 0.3))
                    {
                        problems.Add($"{name}: {otherName} stands between its door and the road.");
                    }
                }
            }

            return problems;
        }

        /// <summary>
        ///     How far a plot reaches from the middle of the city, along
        ///     either axis.
        /// </summary>
        private static double Measure(Plot plot)
        {
            // The reach is the largest axis distance of any corner, matching the square shape of
            // the ring roads.
            var reach = 0.0;
            foreach (var (cornerX, cornerZ) in plot.Corners())
            {
                reach = Math.Max(reach, Math.Max(Math.Abs(cornerX), Math.Abs(cornerZ)));
            }

            return reach;
        }

        /// <summary>
        ///     Where a side's own row ends.
        /// </summary>
        public double RowEnd => OuterRoad - 6.0;

        /// <summary>
        ///     The edge of the third ring's pavement.
        /// </summary>
        public double PavementEnd => InnerRoad + RoadHalf + 2.5;

        /// <summary>
        ///     One lane of a road, either side of its own centre.
        /// </summary>
        public double InnerLane(double road)
        {
            // With the default 8 m tile a lane's middle sits 8 * 0.22 = 1.76 m from the road's
            // middle.
            return road - (RoadTile * LaneShare);
        }

        /// <summary>
        ///     The other lane of the same road.
        /// </summary>
        public double OuterLane(double road)
        {
            return road + (RoadTile * LaneShare);
        }

        /// <summary>
        ///     The safe place for every promise the ring game makes.
        /// </summary>
        public void Check()
        {
            // Without links in the content, one link runs through the middle of each side and one
            // at each end of the inner road.
            if (Links == null)
            {
                Links = new List<float> { -InnerRoad, 0f, InnerRoad };
            }

            if (KeepClear == null)
            {
                KeepClear = new List<ClearSpot>();
            }

            if (RoadTile <= 0f)
            {
                throw new FormatException("The road tiles need a size.");
            }

            // Roads off the grid would leave gaps between tiles, since Roads lays pieces whole
            // tiles apart.
            if (!OnGrid(InnerRoad) || !OnGrid(OuterRoad))
            {
                throw new FormatException("The ring roads must stand on the road tiles' grid.");
            }

            // The inner road needs at least two tiles from the middle, and at least three tiles
            // between the rings leave space for the third ring.
            if (InnerRoad < 2f * RoadTile || OuterRoad < InnerRoad + (3f * RoadTile))
            {
                throw new FormatException("The outer ring road must be at least three tiles outside the inner one.");
            }

            if (Links.Count == 0)
            {
                throw new FormatException("The ring roads need at least one road joining them on every side.");
            }

            foreach (var distance in Links)
            {
                // A link beyond the inner road would miss it, so its distance along the side may
                // not exceed the inner road's.
                if (!OnGrid(distance) || Math.Abs(distance) > InnerRoad)
                {
                    throw new FormatException($"Link {distance}: it must be on the tiles' grid and meet the inner ring road.");
                }

                // Each value is checked against the whole list, so a duplicate is caught at its
                // first appearance.
                if (Links.FindAll(l => l == distance).Count > 1)
                {
                    throw new FormatException($"Link {distance} is there twice.");
                }
            }

            // With the defaults the pavement ends at 104 + 4 + 2.5 = 110.5, so the front at 113
            // stands behind it.
            if (ThirdRingFront < PavementEnd)
            {
                throw new FormatException("The third ring's fronts must stand behind the pavement.");
            }

            // The third ring wraps the INNER road's four corners with
            // diagonal lots: they start outside the inner road's footprint
            // and stop short of the outer road's.
            if (ThirdRingCorner <= InnerRoad + RoadHalf ||
                ThirdRingCorner >= OuterRoad - RoadHalf)
            {
                throw new FormatException("The corner buildings stand between the ring roads.");
            }

            // Past 45 degrees every lot of a side would be a corner lot.
            if (CornerAngle <= 0f || CornerAngle > 45f)
            {
                throw new FormatException("The corner angle goes from 0 to 45 degrees.");
            }

            if (FourthRingSetback < 0f || FourthRingDepth <= 0f)
            {
                throw new FormatException("The fourth ring needs a depth.");
            }

            // The house reaches 7 m either side of its middle and must end inside the row; with
            // defaults 22 + 7 = 29 is within 144 - 6 = 138.
            if (Math.Abs(HomeAlong) + HomeHalfStretch > RowEnd)
            {
                throw new FormatException("Your house must stand on the south street.");
            }

            foreach (var spot in KeepClear)
            {
                if (spot == null || spot.Radius <= 0f)
                {
                    throw new FormatException("A place kept clear needs a radius.");
                }
            }
        }

        /// <summary>
        ///     Whether a value is a whole number of tiles, to measurement.
        /// </summary>
        private bool OnGrid(float value)
        {
            // Tolerance for float rounding, so 104 / 8 = 13 counts even if the division is not
            // exact.
            return Math.Abs((value / RoadTile) - Math.Round(value / RoadTile)) < 0.0001;
        }

        /// <summary>
        ///     The ring the street will be built from.
        /// </summary>
        public static CityRings Load(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                throw new FormatException("The city rings content is empty.");
            }

            // The shared save settings read the content, and Check then fills in missing lists and
            // rejects a bad layout.
            var rings = JsonConvert.DeserializeObject<CityRings>(json, SaveSerializer.Settings);
            if (rings == null)
            {
                throw new FormatException("The city rings content could not be read.");
            }

            rings.Check();
            return rings;
        }

        public static CityRings Default()
        {
            var rings = new CityRings();
            rings.Check();
            return rings;
        }

        /// <summary>
        ///     Your own house, as far along the south street as it stands.
        /// </summary>
        public float HomeAlong { get; set; } = -22f;

        /// <summary>
        ///     Every place a building must keep clear of.
        /// </summary>
        public List<ClearSpot> KeepClear { get; set; } = new List<ClearSpot>();

        /// <summary>
        ///     How far a lane's middle is from its road's middle.
        /// </summary>
        public const double LaneShare = 0.22;

        /// <summary>
        ///     How far a door stands from its own wall.
        /// </summary>
        public const double DoorStep = 2.8;

        public const double PenGap = 5.5;

        public const double PenBack = 2.0;
        public const double PenWidth = 6.0;
        public const double PenDepth = 4.5;

        public const double HomeWidth = 9.0;
        public const double HomeDepth = 8.0;

        /// <summary>
        ///     How far along its own side a house stands from the middle
        ///     of it, to either side.
        /// </summary>
        public const double HomeHalfStretch = 7.0;

        /// <summary>
        /// Just outside the outer road's edge on the south side: 144 + 4 + 1.3 = 149.3 with the
        /// defaults.
        /// </summary>
        public (double X, double Z) SouthPavement => (0.0, -(OuterRoad + RoadHalf + 1.3));

        // The outward direction of each side, in order.
        private static readonly (int X, int Z)[] Outwards =
        {
            (1, 0), (0, 1), (-1, 0), (0, -1)
        };

        public Plot RowArea(int side)
        {
            var (x, z) = OnSide(side, 0.0, FourthRingFront + (FourthRingDepth / 2.0));
            var (outwardX, outwardZ) = Outward(side);
            // The row spans the whole side to the row end on either side of its middle.
            return new Plot(x, z, -outwardX, -outwardZ, 2 * RowEnd, FourthRingDepth, side, false);
        }

        public Plot Home()
        {
            // Side 3 is the south side, whose outward direction is -Z, so the house faces +Z
            // towards the middle.
            var (x, z) = OnSide(3, HomeAlong, FourthRingFront + (HomeDepth / 2.0));
            return new Plot(x, z, 0, 1, HomeWidth, HomeDepth, 3, false);
        }

        /// <summary>
        ///     A road's own centre-line is DERIVED, not stored: the rings meet
        ///     because they are all measured from one constant each, and
        ///     both the road strips and the checks below read this method.
        /// </summary>
        public List<RoadPiece> Roads()
        {
            // Pieces on the same spot, to a tenth of a metre, are kept once.
            var pieces = new List<RoadPiece>();
            // Keys are tenths of a metre, so floating noise does not split one spot into two
            // pieces.
            var seen = new HashSet<(long, long)>();

            void Add(RoadPiece piece)
            {
                if (seen.Add((
                    (long)Math.Round(piece.X * 10.0),
                    (long)Math.Round(piece.Z * 10.0))))
                {
                    pieces.Add(piece);
                }
            }

            foreach (var road in new[] { InnerRoad, OuterRoad })
            {
                // With the defaults the inner road runs 13 tiles either side of the middle, so
                // each side has 27 pieces.
                var steps = (int)Math.Round(road / RoadTile);
                for (var side = 0; side < 4; side++)
                {
                    for (var step = -steps; step <= steps; step++)
                    {
                        var along = step * RoadTile;
                        // A crossing: this road's tile along another's
                        // side, so the links meet it rather than being
                        // drawn through it.
                        var crossing = Math.Abs(step) == steps
                            || Links.Exists(l => Math.Abs(l - along) < 0.001);
                        var (px, pz) = OnSide(side, along, road);
                        // A piece on a side facing along Z runs along X.
                        var alongX = Outward(side).X == 0;
                        var kind = road == InnerRoad ? RoadKind.InnerRing : RoadKind.OuterRing;
                        Add(new RoadPiece(px, pz, alongX, crossing, kind, side, along));
                    }
                }
            }

            // The links: crossing the space BETWEEN the inner and outer
            // roads, one tile at a time.
            for (var side = 0; side < 4; side++)
            {
                foreach (var link in Links)
                {
                    // Links start one tile outside the inner road and stop before the outer road's
                    // piece, so they never duplicate ring tiles.
                    for (var outward = InnerRoad + RoadTile;
                        outward < OuterRoad - (RoadTile / 2);
                        outward += RoadTile)
                    {
                        var (px, pz) = OnSide(side, link, outward);
                        var alongX = Outward(side).X != 0;
                        Add(new RoadPiece(px, pz, alongX, false, RoadKind.Link, side, link));
                    }
                }
            }

            return pieces;
        }

        /// <summary>
        ///     Whether a point is on any road, with a margin for a feet
        ///     radius over it.
        /// </summary>
        public bool OnRoad(double x, double z, double margin)
        {
            var half = RoadHalf + margin;
            // Using absolute values checks all four sides of a square ring at once.
            var along = Math.Abs(x);
            var across = Math.Abs(z);
            foreach (var road in new[] { InnerRoad, OuterRoad })
            {
                if (Math.Abs(along - road) <= half && across <= road + half)
                {
                    return true;
                }

                if (Math.Abs(across - road) <= half && along <= road + half)
                {
                    return true;
                }
            }

            for (var side = 0; side < 4; side++)
            {
                var (outX, outZ) = Outward(side);
                var (alongX, alongZ) = Tangent(side);
                var outward = (x * outX) + (z * outZ);
                var tangent = (x * alongX) + (z * alongZ);
                // Only the space between the two ring centre-lines can hold a link.
                if (outward < InnerRoad || outward > OuterRoad)
                {
                    continue;
                }

                foreach (var link in Links)
                {
                    if (Math.Abs(tangent - link) <= half)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

    /// <summary>
    ///     A place the ring game must not build on.
    /// </summary>
    public sealed class ClearSpot
    {
        public string Name { get; set; }

        public float X { get; set; }

        public float Z { get; set; }

        public float Radius { get; set; }
    }

    public readonly struct RoadPiece
    {
        public RoadPiece(double x, double z, bool alongX, bool crossing,
            RoadKind kind, int side, double along)
        {
            X = x;
            Z = z;
            AlongX = alongX;
            Crossing = crossing;
            Kind = kind;
            Side = side;
            Along = along;
        }

        public double X { get; }

        public double Z { get; }

        public bool AlongX { get; }

        public bool Crossing { get; }

        public RoadKind Kind { get; }

        public int Side { get; }

        public double Along { get; }

        /// <summary>
        ///     One tile's own footprint, for the overlap test.
        /// </summary>
        public Plot Area(double tile)
        {
            return Plot.Box(X, Z, tile / 2, tile / 2);
        }
    }

    /// <summary>
    ///     A building's footprint: its middle, the way its door faces, and
    ///     how wide and deep it is.
    /// </summary>
    public readonly struct Plot
    {
        public Plot(double x, double z, double facingX, double facingZ,
            double width, double depth, int side, bool corner)
        {
            X = x;
            Z = z;
            FacingX = facingX;
            FacingZ = facingZ;
            Width = width;
            Depth = depth;
            Side = side;
            Corner = corner;
        }

        /// <summary>
        ///     The middle of the building's own footprint.
        /// </summary>
        public double X { get; }

        public double Z { get; }

        public double FacingX { get; }

        public double FacingZ { get; }

        /// <summary>
        ///     Extent along the plot's own front, and from front to back.
        /// </summary>
        public double Width { get; }

        public double Depth { get; }

        public int Side { get; }

        public bool Corner { get; }

        /// <summary>
        ///     The rotation that faces the plot's door down the street.
        /// </summary>
        public double Yaw => Math.Atan2(FacingX, FacingZ) * 180 / Math.PI;

        public static Plot Box(double x, double z, double halfX, double halfZ)
        {
            // A box faces +Z, so its width lies along X and its depth along Z.
            return new Plot(x, z, 0, 1, 2 * halfX, 2 * halfZ, -1, false);
        }

        /// <summary>
        ///     A point given across and along the plot's own facing, in the
        ///     world.
        /// </summary>
        public (double X, double Z) Local(double x, double z)
        {
            // The first value runs across the plot's front, the second along its facing towards
            // the door.
            return (X + (FacingZ * x) + (FacingX * z), Z - (FacingX * x) + (FacingZ * z));
        }

        /// <summary>
        ///     Whether a point is inside this plot's own footprint, with a
        ///     margin for a character's own feet.
        /// </summary>
        public bool Contains(double x, double z, double margin = 0)
        {
            var dx = x - X;
            var dz = z - Z;
            var along = (dx * FacingZ) - (dz * FacingX);
            var across = (dx * FacingX) + (dz * FacingZ);
            // Points on the edge count as inside.
            return Math.Abs(along) <= (Width / 2) + margin
                && Math.Abs(across) <= (Depth / 2) + margin;
        }

        /// <summary>
        ///     Whether two footprints are closer than the gap: separating
        ///     axis theorem on the two pairs of edges, which is all a pair
        ///     of rectangles has.
        /// </summary>
        public bool Overlaps(Plot other, double gap)
        {
            foreach (var (axisX, axisZ) in new[]
            {
                (FacingZ, -FacingX), (FacingX, FacingZ),
                (other.FacingZ, -other.FacingX), (other.FacingX, other.FacingZ)
            })
            {
                var (aMin, aMax) = Project(this, axisX, axisZ);
                var (bMin, bMax) = Project(other, axisX, axisZ);
                // Each footprint grows by half the gap, so they count as overlapping when nearer
                // than the gap; touching at exactly the gap counts as apart.
                if (aMax + (gap / 2) <= bMin - (gap / 2)
                    || bMax + (gap / 2) <= aMin - (gap / 2))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        ///     Whether a straight line between two points enters this
        ///     footprint, sampled finely.
        /// </summary>
        public bool Crosses(double x0, double z0, double x1, double z1, double margin)
        {
            // Forty steps test 41 points along the line including both ends; a thin footprint
            // could fall between samples on a long line.
            const int steps = 40;
            for (var step = 0; step <= steps; step++)
            {
                var t = (double)step / steps;
                if (Contains(x0 + ((x1 - x0) * t), z0 + ((z1 - z0) * t), margin))
                {
                    return true;
                }
            }

            return false;
        }

        public IEnumerable<(double X, double Z)> Corners()
        {
            var halfWidth = Width / 2.0;
            var halfDepth = Depth / 2.0;
            yield return Local(-halfWidth, -halfDepth);
            yield return Local(halfWidth, -halfDepth);
            yield return Local(halfWidth, halfDepth);
            yield return Local(-halfWidth, halfDepth);
        }

        private static (double Min, double Max) Project(Plot plot, double axisX, double axisZ)
        {
            // Starting from the extremes lets the first corner set both bounds.
            var min = double.MaxValue;
            var max = double.MinValue;
            foreach (var (cornerX, cornerZ) in plot.Corners())
            {
                var dot = (cornerX * axisX) + (cornerZ * axisZ);
                min = Math.Min(min, dot);
                max = Math.Max(max, dot);
            }

            return (min, max);
        }
    }
}
