/*
 * Builds the city's street-level features under _root: the helipad, the time machine, the play
 * areas, the villagers, the paths, the ring roads with their lamps and vehicles, the building
 * rows, the gardens and the guide beacons. Each Build method makes its own named group and places
 * pieces either in that group's local space through Shapes, or in world space through
 * TransformPoint where Prop or a physics body needs it. Catalogue art from _art is tried first for
 * road tiles and buildings, with plain primitive shapes used if nothing is spawned or nothing
 * fits. PlaceAt is handed to the feedback desk, and AllGuidePlaces feeds both that lookup and the
 * beacons.
 */
using DralaRia.Content;
using DralaRia.Game.Characters;
using DralaRia.Game.Story;
using DralaRia.Game.Vehicles;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// The helipad, the time machine, the play areas, the people on the square,
    /// the paths, the streets with their lamps and traffic, the neighbourhoods,
    /// the gardens and the guide beacons.
    /// </summary>
    public sealed partial class ZenvovanCityBuilder
    {
        /// <summary>
        /// Everything on the pad is placed in the local frame of a group turned 90 degrees about Y,
        /// so the markings and the helicopter turn with it.
        /// </summary>
        private void BuildHelipad(Vector3 position)
        {
            Transform parent = Shapes.Group("Helipad", _root, position,
                Quaternion.Euler(0f, 90f, 0f)).transform;

            // A Unity cylinder primitive is 2 units tall and 1 wide at unit scale, so this pad is
            // 14 m across and 0.3 m thick, with its top at y 0.3. The markings at rim 0.31
            // therefore sit 1 cm above the surface.
            Shapes.Solid(PrimitiveType.Cylinder, "Pad", parent, new Vector3(0f, 0.15f, 0f),
                new Vector3(14f, 0.15f, 14f), _palette.Get(new Color(0.62f, 0.64f, 0.68f)));

            // A painted rim marks the landing site, and glowing lights mark its edge.
            float rim = 0.31f;
            Material edge = _palette.Get(new Color(1f, 0.83f, 0.15f));
            // There are 28 dashes, one every 360/28 ≈ 12.86 degrees, at a radius of 5.6 m. Each
            // dash gets the same yaw as its position, so its 0.75 m side runs along the circle.
            for (int i = 0; i < 28; i++)
            {
                float angle = i * 360f / 28f;
                Vector3 at = Quaternion.Euler(0f, angle, 0f) * new Vector3(0f, rim, 5.6f);
                Shapes.Visual(PrimitiveType.Cube, "Ring", parent, at, new Vector3(0.75f, 0.02f, 0.35f),
                    edge, Quaternion.Euler(0f, angle, 0f));
            }

            Material paint = _palette.Get(GreyboxPalette.White);
            // side takes only the values -1 and 1, which gives two uprights at x = ±1.4. Together
            // with the 2.2 m crossbar below, they form the letter H.
            for (int side = -1; side <= 1; side += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "H", parent, new Vector3(side * 1.4f, rim, 0f),
                    new Vector3(0.7f, 0.02f, 4.2f), paint);
            }
            Shapes.Visual(PrimitiveType.Cube, "H", parent, new Vector3(0f, rim, 0f),
                new Vector3(2.2f, 0.02f, 0.7f), paint);

            // Eight lights sit every 45 degrees, offset by 22.5 degrees, at a radius of 6.75 m.
            // That keeps them just inside the pad's 7 m edge.
            Material edgeGlow = _palette.Get(new Color(0.3f, 1f, 0.45f), true);
            for (int i = 0; i < 8; i++)
            {
                Vector3 at = Quaternion.Euler(0f, i * 45f + 22.5f, 0f) * new Vector3(0f, rim + 0.06f, 6.75f);
                Shapes.Visual(PrimitiveType.Sphere, "EdgeLight", parent, at, new Vector3(0.22f, 0.08f, 0.22f), edgeGlow);
            }

            // The windsock stands at x -7.6, just outside the pad's radius. Its 4 m pole is a
            // cylinder scaled 2 in Y and centred at y 2.
            Transform sock = Shapes.Group("Windsock", parent, new Vector3(-7.6f, 0f, 5.2f)).transform;
            Shapes.Solid(PrimitiveType.Cylinder, "Pole", sock, new Vector3(0f, 2f, 0f),
                new Vector3(0.12f, 2f, 0.12f), paint);
            // The four sock rings are tipped 90 degrees about X so they lie along Z. Each ring
            // steps 0.4 m outward and narrows by 0.07 (0.5, 0.43, 0.36, 0.29), and the colours
            // alternate orange and white on even and odd i.
            for (int i = 0; i < 4; i++)
            {
                Shapes.Visual(PrimitiveType.Cylinder, "Sock", sock, new Vector3(0f, 3.75f, 0.35f + i * 0.4f),
                    new Vector3(0.5f - i * 0.07f, 0.2f, 0.5f - i * 0.07f),
                    _palette.Get(i % 2 == 0 ? new Color(1f, 0.45f, 0.1f) : GreyboxPalette.White),
                    Quaternion.Euler(90f, 0f, 0f));
            }

            // The helicopter starts at the pad centre, just above the markings.
            _vehicles.Helicopter(parent, new Vector3(0f, rim + 0.02f, 0f), 0f, lowestY: 0.9f,
                range: _island.FlyingRange);

            // The 16 by 6 by 16 discovery box covers the 14 m pad with a margin.
            Discovery(parent, "location.helipad", "place.helipad", Vector3.zero,
                new Vector3(16f, 6f, 16f));
        }

        /// <summary>
        /// Builds the shared time machine model facing the plaza and registers it as a discovery.
        /// The console gets the TimeMachine behaviour for the old west zone, and the portal is tied
        /// to the story unlock.
        /// </summary>
        private void BuildTimeMachine(Vector3 position)
        {
            TimeMachineStyle style = new TimeMachineStyle
            {
                Platform = GreyboxPalette.Stone,
                Frame = new Color(0.55f, 0.6f, 0.7f),
                Accent = new Color(1f, 0.8f, 0.3f),
                Portal = new Color(0.3f, 0.95f, 1f),
                Swirl = new Color(0.75f, 0.45f, 1f),
                Console = new Color(0.55f, 0.6f, 0.7f)
            };

            TimeMachineParts parts = TimeMachineBuilder.Build(_palette, _root, position,
                FacingPlaza(position), style);

            Discovery(parts.Root, "location.time_machine", "place.time_machine",
                Vector3.zero, new Vector3(12f, 6f, 12f));

            // The TimeMachine component lives on the console object and receives the same Show
            // object that is kept in _cityTimeShow below.
            _cityTimeMachine = parts.Console.AddComponent<TimeMachine>();
            _cityTimeMachine.Init(_context, "object.time_machine", "zone.old_west",
                PresentYear, parts.Show);

            _cityTimeShow = parts.Show;

            // The portal only shows once the old west has been unlocked.
            StoryProgress progress = _context.Story.Progress;
            // The lambda captures the progress object fetched once here, so ConditionalShow
            // re-reads HasUnlock on it each time it evaluates the condition. Portal and Spinners
            // are what it shows or hides.
            parts.Root.gameObject.AddComponent<ConditionalShow>().Init(
                () => progress.HasUnlock("zone.old_west"), parts.Portal, parts.Spinners);
        }

        /// <summary>
        /// Shapes calls take positions local to the playground group, while Prop takes world
        /// positions. That is why each Prop position goes through parent.TransformPoint first.
        /// </summary>
        private void BuildPlayground(Vector3 center)
        {
            Transform parent = Shapes.Group("Playground", _root, center,
                FacingPlaza(center)).transform;

            Color[] crates =
            {
                new Color(1f, 0.55f, 0.35f),
                new Color(0.4f, 0.75f, 1f),
                new Color(0.6f, 0.9f, 0.45f)
            };
            for (int i = 0; i < 6; i++)
            {
                // i % 3 picks the column (x -2, -0.9, 0.2) and i / 3 picks the layer (y 0.45, then
                // 1.35). With 0.85 m cubes and 0.9 m steps, crates 3 to 5 stack on crates 0 to 2.
                Vector3 at = parent.TransformPoint(new Vector3(-2f + (i % 3) * 1.1f, 0.45f + (i / 3) * 0.9f, 2f));
                Prop(PrimitiveType.Cube, "Crate" + i, at, Vector3.one * 0.85f, crates[i % crates.Length],
                    4f, 0.05f, "prop.crate");
            }

            // The heavy crates use the same Prop call as the small crates but pass 40 and 0 where
            // those pass 4 and 0.05, and they are 1.6 m cubes.
            Prop(PrimitiveType.Cube, "HeavyCrate", parent.TransformPoint(new Vector3(3f, 0.8f, 3f)),
                Vector3.one * 1.6f, GreyboxPalette.Wood, 40f, 0f, "prop.heavy_crate");
            Prop(PrimitiveType.Cube, "HeavyCrate2", parent.TransformPoint(new Vector3(5f, 0.8f, 0.5f)),
                Vector3.one * 1.6f, new Color(0.6f, 0.45f, 0.3f), 40f, 0f, "prop.heavy_crate");

            Color[] balls =
            {
                new Color(1f, 0.35f, 0.4f),
                new Color(1f, 0.85f, 0.25f),
                new Color(0.45f, 0.6f, 1f),
                new Color(0.5f, 0.95f, 0.6f)
            };
            for (int i = 0; i < 4; i++)
            {
                // balls[i] is indexed directly, not by modulo, so the colour array must hold at
                // least as many entries as the loop runs (4).
                Prop(PrimitiveType.Sphere, "Ball" + i, parent.TransformPoint(new Vector3(-4f + i * 1.2f, 0.5f, -1.5f)),
                    Vector3.one * 0.7f, balls[i], 1f, 0.75f, "prop.ball");
            }

            // A little ramp next to the slide, so children can walk up.
            Shapes.Solid(PrimitiveType.Cube, "Ramp", parent, new Vector3(-1f, 0.75f, -6f),
                new Vector3(3f, 0.3f, 6f), _palette.Get(new Color(0.95f, 0.6f, 0.7f)),
                Quaternion.Euler(16f, 0f, 0f));
            // The 1.7 m block centred at y 0.85 stands on the ground at the far end of the 16
            // degree ramp.
            Shapes.Solid(PrimitiveType.Cube, "RampTop", parent, new Vector3(-1f, 0.85f, -9.6f),
                new Vector3(3f, 1.7f, 1.6f), _palette.Get(new Color(0.95f, 0.6f, 0.7f)));

            // The seesaw is a little ride to teach cause and effect by feeling.
            Vector3 fulcrumAt = parent.TransformPoint(new Vector3(6f, 0f, -5f));
            // The fulcrum is 0.7 m tall, so its top is at y 0.7.
            Shapes.Solid(PrimitiveType.Cube, "Fulcrum", parent, new Vector3(6f, 0.35f, -5f),
                new Vector3(0.6f, 0.7f, 1.2f), _palette.Get(GreyboxPalette.Dark));

            // The plank is parented to _root and placed in world space, using the fulcrum's world
            // point and the group's rotation, so its Rigidbody is not a child of the playground
            // group. At 0.85 m up with a 0.2 m thickness, its underside clears the fulcrum top by
            // 0.05 m.
            GameObject plank = Shapes.Solid(PrimitiveType.Cube, "SeesawPlank", _root,
                fulcrumAt + Vector3.up * 0.85f, new Vector3(5.5f, 0.2f, 1.1f),
                _palette.Get(new Color(0.95f, 0.75f, 0.35f)), parent.rotation);
            Rigidbody board = plank.AddComponent<Rigidbody>();
            board.mass = 15f;
            board.interpolation = RigidbodyInterpolation.Interpolate;
            // The hinge has no connectedBody, so it attaches to the world. Its axis is the plank's
            // local Z, the 1.1 m short side, so the 5.5 m length tips up and down about the centre
            // anchor, within ±22 degrees.
            HingeJoint hinge = plank.AddComponent<HingeJoint>();
            hinge.axis = Vector3.forward;
            hinge.anchor = Vector3.zero;
            hinge.useLimits = true;
            hinge.limits = new JointLimits { min = -22f, max = 22f };
        }

        /// <summary>
        /// Each villager's bearing places them on a 9.5 m circle around the origin and also sets
        /// which way they face. The display-name key is the id plus ".name", for example
        /// npc.leo.name.
        /// </summary>
        private void BuildVillagers()
        {
            // Three of them, wandering around the square.
            (string id, string dialogue, float bearing, NpcAppearance look)[] people =
            {
                ("npc.leo", "dlg.leo", 30f, new NpcAppearance
                {
                    Body = new Color(0.3f, 0.75f, 0.45f),
                    Skin = new Color(1f, 0.82f, 0.66f),
                    Hair = new Color(0.35f, 0.22f, 0.12f),
                    Goggles = false,
                    Height = 1f
                }),
                ("npc.nora", "dlg.nora", 150f, new NpcAppearance
                {
                    Body = new Color(1f, 0.45f, 0.55f),
                    Skin = new Color(0.96f, 0.78f, 0.64f),
                    Hair = new Color(0.12f, 0.1f, 0.1f),
                    Goggles = false,
                    Height = 0.95f
                }),
                ("npc.tim", "dlg.tim", 210f, new NpcAppearance
                {
                    Body = new Color(0.25f, 0.45f, 0.95f),
                    Skin = new Color(0.95f, 0.75f, 0.58f),
                    Hair = new Color(0.95f, 0.75f, 0.2f),
                    Goggles = false,
                    Height = 1.05f
                })
            };

            foreach ((string id, string dialogue, float bearing, NpcAppearance look) person in people)
            {
                float radians = person.bearing * Mathf.Deg2Rad;
                // For example, a bearing of 30 degrees gives (cos 30, 0, sin 30) × 9.5 ≈ (8.23, 0,
                // 4.75). The yaw of bearing + 90 is then 120 degrees.
                Vector3 at = new Vector3(Mathf.Cos(radians), 0f, Mathf.Sin(radians)) * 9.5f;

                NpcCharacter npc = NpcFactory.Create(_context, person.id, person.id + ".name",
                    person.dialogue, person.look, _root, at,
                    Quaternion.Euler(0f, person.bearing + 90f, 0f));

                // The wanderer is centred on the origin, the same centre as the circle the
                // villagers start on.
                npc.gameObject.AddComponent<Wanderer>().Init(npc, Vector3.zero, 9f, 10f);
            }
        }

        /// <summary>
        /// The rides and the scooter go in a group placed at FunParkAt and turned towards the
        /// plaza. The balls, slide and bunting go in a separate PlazaFun group.
        /// </summary>
        private void BuildFunPark()
        {
            // A swing and a merry-go-round, out past the square.
            Transform park = Shapes.Group("FunPark", _root, FunParkAt,
                FacingPlaza(FunParkAt)).transform;
            _lively.SwingSet(park, new Vector3(-4f, 0f, 1.5f), 0f);
            _lively.MerryGoRound(park, new Vector3(4.5f, 0f, -2f));

            // A scooter belongs where children go, next to the park.
            _vehicles.Scooter(park, new Vector3(0.5f, 0f, 5f), 70f);

            // And some to push, kept clear of the sights.
            Transform play = Shapes.Group("PlazaFun", _root).transform;
            _lively.BeachBall(play, new Vector3(6f, 0.6f, 5f), 0);
            _lively.BeachBall(play, new Vector3(-7f, 0.6f, 3f), 2);
            _lively.BeachBall(play, new Vector3(2f, 0.6f, 9.5f), 4);
            // This ball is placed relative to SpawnPosition rather than at a fixed point, so it
            // follows the spawn if the spawn moves.
            _lively.BeachBall(play, SpawnPosition + new Vector3(1.6f, 0.5f, 1.4f), 1);

            Vector3 chute = OnRing(17.5f, 300f);
            // The slide stands at bearing 300 degrees on a 17.5 m ring, and LookRotation(-chute)
            // turns it to face back towards the origin.
            _lively.Slide(play, chute, Quaternion.LookRotation(-chute));

            // Pennants around the square.
            for (int i = 0; i < 8; i++)
            {
                // Each bunting string spans one eighth of the circle, from (i + 0.5) to (i + 1.5)
                // × 45 degrees. For i = 7 that runs from 337.5 to 382.5, which is 22.5 degrees, so
                // the eight strings close the ring at 13.5 m radius and 3.4 m height.
                float a = (i + 0.5f) * Mathf.PI * 2f / 8f;
                float b = (i + 1.5f) * Mathf.PI * 2f / 8f;
                Vector3 aAt = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 13.5f + Vector3.up * 3.4f;
                Vector3 bAt = new Vector3(Mathf.Cos(b), 0f, Mathf.Sin(b)) * 13.5f + Vector3.up * 3.4f;
                _lively.Bunting(play, aAt, bAt, i);
            }
        }

        // Catalogue pieces sway like the hand-built cloth they replace.
        private void Sway(ArtPiece piece, float degrees, float speed)
        {
            // _art.Spawn can return null, as StreetLamp checks, so pieces passed straight in from
            // Spawn are skipped here rather than registered with the wind.
            if (piece != null)
            {
                _wind.Add(piece.Visual, degrees, speed);
            }
        }

        private void BuildInventor()
        {
            // Near the square, turned towards the spawn point.
            Vector3 at = new Vector3(-4.2f, 0.06f, -4.6f);
            // Only the yaw of this look rotation is used below, so the inventor stays upright even
            // if SpawnPosition is at a different height.
            Quaternion faceIn = Quaternion.LookRotation(SpawnPosition - at);

            NpcAppearance look = new NpcAppearance
            {
                Body = new Color(0.55f, 0.45f, 0.85f),
                Skin = new Color(0.93f, 0.74f, 0.6f),
                Hair = new Color(0.22f, 0.16f, 0.12f),
                Trousers = new Color(0.25f, 0.27f, 0.38f),
                Goggles = false,
                Height = 1.15f,
                Glasses = "square"
            };

            NpcCharacter npc = NpcFactory.Create(_context, "npc.inventor", "npc.inventor.name",
                "dlg.inventor", look, _root, at,
                Quaternion.Euler(0f, faceIn.eulerAngles.y, 0f));

            // The toolbox is the readable 'place to send feedback' marker.
            FeedbackDesk desk = npc.gameObject.AddComponent<FeedbackDesk>();
            // PlaceAt is passed as a method, so the desk can name a location for each report. If
            // _context.Online is null, the sender passed is null.
            desk.Init(_context, PlaceAt, _context.Online?.FeedbackSender);
            // The toolbox position is already in world space, a little beside the inventor at
            // (-4.2, -4.6).
            Prop(PrimitiveType.Cube, "Toolbox", new Vector3(-5.6f, 0.3f, -3.8f),
                new Vector3(0.8f, 0.5f, 0.45f), new Color(0.9f, 0.25f, 0.25f), 3f, 0f, "prop.toolbox");
        }

        private void BuildElectrician(Transform zone, Vector3 localPosition)
        {
            NpcAppearance look = new NpcAppearance
            {
                Body = new Color(0.2f, 0.42f, 0.75f),
                Skin = new Color(0.95f, 0.76f, 0.62f),
                Hair = new Color(0.3f, 0.3f, 0.32f),
                Trousers = new Color(0.22f, 0.3f, 0.5f),
                Goggles = false,
                Height = 1.1f,
                Hat = "builder"
            };

            // The electrician's position is given in the zone's local space, and the facing is the
            // zone's rotation turned a further -35 degrees.
            Vector3 at = zone.TransformPoint(localPosition);
            Quaternion facing = zone.rotation * Quaternion.Euler(0f, -35f, 0f);
            NpcFactory.Create(_context, "npc.electrician", "npc.electrician.name",
                "dlg.electrician", look, _root, at, facing);
        }

        /// <summary>
        /// The guide's word for a world position, so the feedback desk in the
        /// city can say roughly where a report came from.
        /// </summary>
        private string PlaceAt(Vector3 position)
        {
            // Height is ignored, so the 22 m plaza test and the nearest-place search work on the
            // ground plane only.
            Vector3 at = new Vector3(position.x, 0f, position.z);

            // Right at the square, that is the square.
            if (at.magnitude < 22f)
            {
                return "location.plaza";
            }

            // If AllGuidePlaces yields nothing, the result stays the plaza.
            string nearest = "location.plaza";
            float best = float.MaxValue;
            foreach ((string id, Vector3 spot) target in AllGuidePlaces())
            {
                // Squared distances give the same ordering as real distances without a square
                // root. The strict < keeps the first place found when two are equally close.
                float gap = (new Vector3(target.spot.x, 0f, target.spot.z) - at).sqrMagnitude;
                if (gap < best)
                {
                    best = gap;
                    nearest = target.id;
                }
            }

            return nearest;
        }

        private void BuildPaths()
        {
            // A straight path from the edge of the boat area out to each target.
            foreach ((Vector3 at, float reach) target in PathTargets)
            {
                // Each path starts BoatClearance out along the target's direction and stops reach
                // - 0.5 short of the target. For example, a target 60 m out with a reach of 5 ends
                // at 55.5 m. A target at the origin normalizes to zero, so from and to are both
                // zero and the path is skipped.
                Vector3 direction = target.at.normalized;
                Vector3 from = direction * BoatClearance;
                Vector3 to = target.at - direction * (target.reach - 0.5f);
                float length = Vector3.Distance(from, to);
                if (length < 1f)
                {
                    continue;
                }

                // The 3 cm slab is centred 1.5 cm up so it rests on the ground. Its Z scale is the
                // path length, and LookRotation(direction) lines that axis up with the path.
                Shapes.Visual(PrimitiveType.Cube, "Path", _root, (from + to) / 2f + Vector3.up * 0.015f,
                    new Vector3(3.2f, 0.03f, length), _palette.Get(GreyboxPalette.Path),
                    Quaternion.LookRotation(direction));
            }
        }

        private void BuildStreets()
        {
            // Road tiles get their own group because Batching.Combine below merges everything in
            // it. Lamps and vehicles stay in the separate Streets group.
            Transform parent = Shapes.Group("Streets", _root).transform;
            Transform roads = Shapes.Group("Roads", _root).transform;

            // The ring roads are laid from catalogue tiles, with crossings where
            // roads meet.
            string straight = _art.Pick("road.straight");
            // The straight and crossing tile ids are picked once and reused for every tile.
            string cross = _art.Pick("road.cross");

            foreach (RoadPiece piece in _rings.Roads())
            {
                RoadTileAt(roads, piece.Crossing ? cross : straight, At(piece.X, piece.Z),
                    piece.AlongX ? 0f : 90f);
            }

            // The tiles are merged, so the roads are one draw call instead of
            // one per tile.
            Batching.Combine(roads.gameObject);

            // Lamps beside the ring roads, skipped wherever another road runs
            // behind them.
            const float lampSpacing = 24f;
            foreach (float ring in new[] { RingRoad, _rings.OuterRoad })
            {
                // Lamps stand 0.6 m inside the road's inner edge. For example, a ring of 40 with
                // 10 m tiles gives 40 - 5 - 0.6 = 34.4. Each arm points outward towards its road.
                float offset = ring - RoadTile / 2f - 0.6f;
                // Lamps run every 24 m along each side, stopping CoastMargin short of the ring's
                // ends at ±ring.
                for (float i = -ring + CoastMargin; i <= ring - CoastMargin;
                     i += lampSpacing)
                {
                    StreetLampOffRoads(parent, new Vector3(i, 0f, offset), Vector3.forward);
                    StreetLampOffRoads(parent, new Vector3(i, 0f, -offset), Vector3.back);
                    StreetLampOffRoads(parent, new Vector3(offset, 0f, i), Vector3.right);
                    StreetLampOffRoads(parent, new Vector3(-offset, 0f, i), Vector3.left);
                }
            }

            // OuterLane is cast to float here, as InnerLane is further down.
            float road = (float)_rings.OuterLane(RingRoad);
            float far = (float)_rings.OuterLane(_rings.OuterRoad);

            // Cars and trucks parked along the two ring roads.
            Vector3[] roadSpots =
            {
                new Vector3(-50f, 0f, road), new Vector3(-18f, 0f, road),
                new Vector3(30f, 0f, road), new Vector3(road, 0f, InnerRing),
                new Vector3(road, 0f, -14f), new Vector3(road, 0f, -58f), new Vector3(36f, 0f, -road), new Vector3(-12f, 0f, -road),
                new Vector3(-road, 0f, -30f), new Vector3(-road, 0f, 50f), new Vector3(-60f, 0f, far), new Vector3(far, 0f, 30f),
                new Vector3(52f, 0f, -far), new Vector3(-far, 0f, -70f)
            };
            for (int i = 0; i < roadSpots.Length; i++)
            {
                Vector3 spot = roadSpots[i];
                // A spot with |z| > |x| lies on a north or south side and faces ±90 degrees.
                // Otherwise it lies on an east or west side and faces 180 or 0.
                bool alongX = Mathf.Abs(spot.z) > Mathf.Abs(spot.x);
                float yaw = alongX ? (spot.z > 0f ? 90f : -90f) : (spot.x > 0f ? 180f : 0f);

                // The bigger vehicles are nudged half a metre towards the
                // middle of the island.
                Vector3 nudge = alongX
                    ? new Vector3(0f, 0f, -Mathf.Sign(spot.z) * 0.5f)
                    : new Vector3(-Mathf.Sign(spot.x) * 0.5f, 0f, 0f);

                // Index 2 is the ambulance, 6 the delivery truck and 8 the fire truck, and these
                // three get the nudge. Index 4 is a taxi placed without the nudge, and every other
                // index is a parked car whose model is picked by its index.
                if (i == 2)
                {
                    _vehicles.CargoTruck(parent, VehicleBuilder.CargoKind.Ambulance, spot + nudge, yaw);
                }
                else if (i == 6)
                {
                    _vehicles.CargoTruck(parent, VehicleBuilder.CargoKind.Delivery, spot + nudge, yaw, 1);
                }
                else if (i == 4)
                {
                    _vehicles.Taxi(parent, spot, yaw, i);
                }
                else if (i == 8)
                {
                    _vehicles.FireTruck(parent, spot + nudge, yaw, i);
                }
                else
                {
                    _vehicles.ParkedCar(parent, _art.Pick("cars", i), spot, yaw, i);
                }
            }

            // Moving traffic driving loops round each ring road.
            foreach ((float ring, int count, float speed, int swatch) in new[]
            {
                (RingRoad, 6, 8f, 3),
                (_rings.OuterRoad, 6, 9f, 17)
            })
            {
                // Each loop drives the inner lane of its own ring road.
                float lane = (float)_rings.InnerLane(ring);
                // The loop is a square with corners at ±lane, running through the four corners of
                // the ring on its inner lane.
                Vector3[] loop =
                {
                    new Vector3(-lane, 0f, lane), new Vector3(lane, 0f, lane),
                    new Vector3(lane, 0f, -lane), new Vector3(-lane, 0f, -lane)
                };

                _vehicles.Traffic(parent, new LoopPath(loop, 6f, 6), count, speed, swatch);
            }
        }

        /// <summary>
        /// Looks 1.5 m back from the post, away from the arm. If a road lies within 1.5 m of that
        /// point, no lamp is placed.
        /// </summary>
        private void StreetLampOffRoads(Transform parent, Vector3 position, Vector3 armDirection)
        {
            // No lamp where another road runs behind its post.
            if (_rings.OnRoad(position.x - armDirection.x * 1.5f,
                position.z - armDirection.z * 1.5f, 1.5f))
            {
                return;
            }

            StreetLamp(parent, position, armDirection);
        }

        private void RoadTileAt(Transform parent, string id, Vector3 position, float yaw)
        {
            // If the catalogue tile spawns, nothing else is done. Otherwise a flat grey
            // RoadTile-sized square, 4 cm thick and centred 2 cm up, takes its place.
            if (_art.Spawn(id, parent, position, yaw, ArtCollision.None) != null)
            {
                return;
            }

            Shapes.Visual(PrimitiveType.Cube, "Road", parent, position + Vector3.up * 0.02f,
                new Vector3(RoadTile, 0.04f, RoadTile), _palette.Get(new Color(0.34f, 0.36f, 0.42f)));
        }

        /// <summary>
        /// Returns null with no fallback when the lamp art cannot be spawned. Otherwise it turns
        /// the lamp so its arm points along armDirection, then moves it so the post stands on
        /// localPosition.
        /// </summary>
        private ArtPiece StreetLamp(Transform parent, Vector3 localPosition, Vector3 armDirection)
        {
            ArtPiece lamp = _art.Spawn(_art.Pick("road.lamp"), parent, localPosition, 0f,
                ArtCollision.Pole);
            if (lamp == null)
            {
                return null;
            }

            // The lamp is turned so its arm, with the head at its far end,
            // points the way that was asked for.
            Vector3 arm = lamp.Root.TransformDirection(ArmEnd(lamp) - lamp.ModelOrigin);
            arm.y = 0f;
            armDirection.y = 0f;
            if (arm.sqrMagnitude > 1e-6f && armDirection.sqrMagnitude > 1e-6f)
            {
                lamp.Root.rotation = Quaternion.FromToRotation(arm.normalized,
                    armDirection.normalized) * lamp.Root.rotation;
            }

            // Then shifted so the post stays where it was asked for.
            Vector3 pivot = lamp.Root.TransformPoint(new Vector3(lamp.ModelOrigin.x, 0f, lamp.ModelOrigin.z));
            lamp.Root.position += lamp.Root.position - pivot;
            return lamp;
        }

        private static Vector3 ArmEnd(ArtPiece lamp)
        {
            // The arm end is the point opposite ModelOrigin through the local origin, at the
            // piece's full height. For example, ModelOrigin (0.8, 0, 0) gives (-0.8, height, 0),
            // an arm along -X.
            return new Vector3(-lamp.ModelOrigin.x, lamp.LocalSize.y, -lamp.ModelOrigin.z);
        }

        private void BuildNeighbourhoods()
        {
            // Four rows of shops and homes, one facing each side of the island.
            float frontLine = (float)_rings.FourthRingFront;
            // NorthStreet cycles shops, shops, towers by plot index. Each row has its own seed, so
            // the rows pick differently.
            BuildingRow("NorthStreet", Vector3.right, Vector3.forward, frontLine,
                new[] { "shops", "shops", "towers" },
                gap: 1.5f, seed: 11);
            BuildingRow("EastStreet", Vector3.forward, Vector3.right, frontLine,
                new[] { "shops" }, gap: 1.5f, seed: 23);

            // The south row leaves the ground around the home clear.
            BuildingRow("SouthStreet", Vector3.right, -Vector3.forward, frontLine,
                new[] { "houses" }, gap: 3f, seed: 37,
                new Vector2(HomeAt.x - 7f, HomeAt.x + 7f));
            BuildingRow("WestStreet", Vector3.forward, Vector3.left, frontLine,
                new[] { "houses" }, gap: 3f, seed: 53);
        }

        private void BuildingRow(string name, Vector3 along, Vector3 outward, float frontLine,
            string[] groups, float gap, int seed, Vector2? keepClear = null)
        {
            float maxDepth = _rings.FourthRingDepth;
            Transform parent = Shapes.Group(name, _root).transform;
            // The buildings face -outward, that is, back towards the middle of the island.
            float yaw = Quaternion.LookRotation(-outward).eulerAngles.y;

            float end = (float)_rings.RowEnd;
            float from = -end;

            // from is the near edge of the next plot along the row, running from -RowEnd up to
            // RowEnd. i counts plots and still advances when a plot is skipped for the cleared
            // span, which changes the group and pick used next.
            for (int i = 0; from < end; i++)
            {
                string group = groups[i % groups.Length];

                // Every piece has to fit the depth available for the row; up to
                // four picks from the group are tried.
                string piece = null;
                Vector2 footprint = Vector2.zero;
                for (int tries = 0; tries < 4 && piece == null; tries++)
                {
                    // The pick index is seed + i × 7 + tries. For example, seed 11, plot 2 and try
                    // 1 give 26. A candidate is rejected if it has no width or is deeper than the
                    // row allows.
                    string candidate = _art.Pick(group, seed + i * 7 + tries);
                    Vector2 size = _art.FootprintOf(candidate);
                    if (size.x <= 0f || size.y > maxDepth)
                    {
                        continue;
                    }

                    piece = candidate;
                    footprint = size;
                }

                if (piece == null)
                {
                    // When no candidate fits, a 9 m wide, 8 m deep block is used instead.
                    footprint = new Vector2(9f, 8f);
                }

                // A plot that would overlap the cleared span is skipped, and the
                // row goes on where the span ends.
                if (keepClear.HasValue && from < keepClear.Value.y && from + footprint.x > keepClear.Value.x)
                {
                    // from jumps to the end of the span and the same plot is not built. The loop
                    // then tries the next index from there.
                    from = keepClear.Value.y;
                    continue;
                }

                if (piece == null)
                {
                    // A plot that would run past the row's end stops the row entirely, not just
                    // that plot.
                    if (from + footprint.x > end)
                    {
                        break;
                    }

                    // Nothing fitted, so a plain coloured block stands in.
                    Transform plaque = Shapes.Group("Block", parent, along * (from + footprint.x / 2f)
                        + outward * (frontLine + footprint.y / 2f), Quaternion.Euler(0f, yaw, 0f)).transform;
                    // The hue steps by 0.13 per plot. For example, seed 11 and plot 0 give 1.43 %
                    // 1 = 0.43.
                    Color roof = Color.HSVToRGB(((seed + i) * 0.13f) % 1f, 0.35f, 0.95f);
                    Shapes.Solid(PrimitiveType.Cube, "Walls", plaque, new Vector3(0f, 4f, 0f),
                        new Vector3(footprint.x, 8f, footprint.y), _palette.Get(roof));
                }
                else
                {
                    if (from + footprint.x > end)
                    {
                        break;
                    }

                    // The plot is centred half its width along the row and half its depth outward
                    // from frontLine, so its front sits on frontLine.
                    _art.Spawn(piece, parent, along * (from + footprint.x / 2f) + outward
                        * (frontLine + footprint.y / 2f), yaw, ArtCollision.Box);
                }

                from += footprint.x + gap;
            }
        }

        private void BuildGardens()
        {
            // Small flower patches and bushes round the centre, so there is
            // always a green place in sight.
            Transform parent = Shapes.Group("Gardens", _root).transform;
            // Six directions, one every 60 degrees. Each gets a flower patch at 16.6 m, two bushes
            // 6 degrees either side at 16.8 m, and a second patch at 23 m. The inner patches pass
            // odd numbers and the outer ones even numbers.
            for (int i = 0; i < 6; i++)
            {
                float angle = i * 60f;
                _furniture.FlowerPatch(parent, OnRing(16.6f, angle), i * 2 + 1);
                for (int side = -1; side <= 1; side += 2)
                {
                    // The bushes come from Spawn with no fallback. Sway ignores any that fail to
                    // spawn.
                    Sway(_art.Spawn(_art.Pick("bushes", i * 2 + side), parent,
                        OnRing(16.8f, angle + side * 6f), i * 53f, ArtCollision.None), 3f, 1.6f);
                }

                // A second flower patch further out.
                _furniture.FlowerPatch(parent, OnRing(23f, angle), i * 2);
            }
        }

        private void BuildGuideBeacons()
        {
            Transform parent = Shapes.Group("GuideBeacons", _root).transform;
            // The second argument, true, is the same one the helipad's glowing edge lights use.
            Material mat = _palette.Get(new Color(1f, 0.88f, 0.35f), true);

            foreach ((string id, Vector3 at) target in AllGuidePlaces())
            {
                Transform root = Shapes.Group("Beacon_" + target.id, parent, target.at).transform;
                // The column, the crown and the point light all sit under this Light object, which
                // is what GuideBeacon receives. The beacon root itself stays separate.
                GameObject light = Shapes.Group("Light", root);

                // The cylinder is scaled 30 in Y, so it is 60 m tall from the ground. The 3.2 m
                // crown centred at 61 sits just on top of it.
                Shapes.Visual(PrimitiveType.Cylinder, "Column", light.transform,
                    new Vector3(0f, 30f, 0f), new Vector3(1.1f, 30f, 1.1f), mat);
                Spinner spin = Shapes.Visual(PrimitiveType.Sphere, "Crown", light.transform,
                    new Vector3(0f, 61f, 0f), Vector3.one * 3.2f, mat).AddComponent<Spinner>();
                spin.bobAmplitude = 0.8f;
                spin.bobSpeed = 1.6f;

                Light glow = new GameObject("Glow").AddComponent<Light>();
                // worldPositionStays is false, so the local position set next is measured from the
                // Light object.
                glow.transform.SetParent(light.transform, false);
                glow.transform.localPosition = new Vector3(0f, 14f, 0f);
                glow.type = LightType.Point;
                glow.color = new Color(1f, 0.85f, 0.4f);
                glow.range = 30f;
                glow.intensity = 2f;

                root.gameObject.AddComponent<GuideBeacon>().Init(_context, target.id, light);
            }
        }

        /// <summary>
        /// Hashes a ground position into a non-negative int. For example, (2, y, 3) gives 2 × 73 +
        /// 3 × 151 = 599.
        /// </summary>
        private static int Seed(Vector3 position)
        {
            return Mathf.Abs(Mathf.RoundToInt(position.x * 73f + position.z * 151f));
        }
    }
}
