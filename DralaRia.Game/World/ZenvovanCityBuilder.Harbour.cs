/*
 * Builds the harbour, two landmark buildings, the shared interior set-up and the island itself for
 * the city builder. BuildIsland makes the ground mesh, sea, foam, palms and boundary walls, and
 * stores the Sea that the public property exposes. BuildHarbour makes its own IslandShape from the
 * same _island values and uses GroundHeight so that each jetty post reaches down to the sea floor.
 * Interior places each room far from the island at a spacing set by a running counter, and
 * registers it with _farWorlds and _halls. It then joins the room to the building through a
 * trigger Doorway, which HangFrontDoor gives a hinged leaf and a glow. The home follows the same
 * door pattern but builds its room through HomeRoomBuilder instead.
 */
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Cameras;
using DralaRia.Game.Fishing;
using DralaRia.Game.Home;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>Assembles the Greybox world.</summary>
    public sealed partial class ZenvovanCityBuilder
    {
        /// <summary>
        /// Lays out the jetty in a local frame that faces out to sea, then adds posts, rails, boats
        /// and the fishing stands at its far end; every local z below is the distance from the
        /// shore end.
        /// </summary>
        private void BuildHarbour()
        {
            // Same arguments as the shape in BuildIsland, so the depths GroundHeight reports here
            // match the island that BuildIsland raises.
            IslandShape island = new IslandShape(Vector3.zero, _island.Coast, _island.BeachEnd, _island.ShelfEnd, 6f, 0f, 0);
            // The jetty runs along the harbour angle, from 2 units inside the coast to CoastMargin
            // past the end of the beach.
            Vector3 start = OnIsland(_island.HarbourAngle, _island.Coast - 2f);
            Vector3 end = OnIsland(_island.HarbourAngle, _island.BeachEnd + CoastMargin);
            Vector3 seaward = end - start;
            seaward = seaward.normalized;
            // Measured from the raw difference, because seaward has already been normalized to
            // length 1.
            float jetLength = (end - start).magnitude;
            // LookRotation(seaward) turns the group's local +Z toward the sea, so every later
            // local position is measured along the jetty.
            GameObject jetty = Shapes.Group("Harbour", _root, start, Quaternion.LookRotation(seaward));
            Transform jetRoot = jetty.transform;
            Material deck = _palette.Get(GreyboxPalette.Wood);
            Material piling = _palette.Get(Color.Lerp(GreyboxPalette.Wood, GreyboxPalette.Dark, 0.35f));
            // A short tilted slab at z = -1 that leads up onto the deck from the shore side.
            Shapes.Solid(PrimitiveType.Cube, "Ramp", jetRoot, new Vector3(0f, 0.025f, -1f),
                new Vector3(JettyWidth, 0.2f, SmallBayStep),
                deck, Quaternion.Euler(-6.8f, 0f, 0f));
            // Centred at half its length, so the deck covers z from 0 to jetLength; the 10-wide
            // end platform below covers jetLength to jetLength + 4.
            Shapes.Solid(PrimitiveType.Cube, "Deck", jetRoot, new Vector3(0f, 0.1f, jetLength / 2f),
                new Vector3(JettyWidth, 0.3f, jetLength), deck);
            Shapes.Solid(PrimitiveType.Cube, "End", jetRoot, new Vector3(0f, 0.1f, jetLength + 2f),
                new Vector3(10f, 0.3f, 4f), deck);
            // Thin dark strips every 1.2 units, starting at 0.6, suggest planks; a 30-unit deck
            // gets 25 of them.
            for (float plank = 0.6f; plank < jetLength; plank += 1.2f)
            {
                Shapes.Visual(PrimitiveType.Cube, "Gap", jetRoot, new Vector3(0f, JettyDeck + 0.003f, plank),
                    new Vector3(JettyWidth, 0.006f, 0.05f),
                    piling);
            }
            // Counts post rows, so a bollard is placed on every other row (0, 2, 4, ...) on both
            // sides.
            int beam = 0;
            // Rows every 3 units, running past the deck to jetLength + 4 so that the end platform
            // is also held up.
            for (float along = 3f; along <= jetLength + 4f; along += 3f)
            {
                // Along the deck the posts sit at x = ±1.35; under the wider end platform the
                // reach is 5, which puts them at ±4.85, just inside its edge.
                float reach = along > jetLength ? 1.7f + 3.3f : 1.5f;
                for (int side = -1; side <= 1; side += 2)
                {
                    // Min keeps a row that lands exactly on jetLength + 4 at 3.8, so its post
                    // stays under the platform rather than on its edge.
                    Vector3 local = new Vector3(side * (reach - 0.15f), 0f, Mathf.Min(along, jetLength + 3.8f));
                    Vector3 world = jetRoot.TransformPoint(local);
                    // Ground is sampled at the post's world x and z, because the island shape is
                    // centred on the world origin and not on the jetty.
                    float ground = GroundHeight(island, world.x, world.z);
                    // Inside the coast GroundHeight returns 0, and very shallow water is above
                    // -0.05, so no post is made on land or in the shallowest strip.
                    if (ground > -0.05f) { continue; }
                    float drop = JettyDeck - ground;
                    // A Unity cylinder is 2 units tall, so a y scale of drop / 2 makes it drop
                    // tall; centred at ground + drop / 2, it spans from the ground up to
                    // JettyDeck, set 0.05 lower. With ground at -4, the post is JettyDeck + 4
                    // tall.
                    Shapes.Solid(PrimitiveType.Cylinder, "Post", jetRoot, new Vector3(local.x, ground + drop / 2f - 0.05f, local.z),
                        new Vector3(0.3f, drop / 2f, 0.3f), piling);
                    if (beam % 2 == 0)
                    {
                        Shapes.Solid(PrimitiveType.Cylinder, "Bollard", jetRoot,
                            new Vector3(local.x, 0.45f, local.z), new Vector3(0.26f, 0.2f, 0.26f),
                            _palette.Get(GreyboxPalette.Dark));
                    }
                }
                beam++;
            }
            Color tubeColor = new Color(0.36f, 0.55f, 0.93f);
            // Two posts at x = ±1.7 hold up the 3.8-wide sign board between them at the shore end.
            foreach (int hand in new[] { -1, 1 })
            {
                Shapes.Solid(PrimitiveType.Cube, "SignPost", jetRoot, new Vector3(hand * 1.7f, 1.6f, 0.3f),
                    new Vector3(0.2f, 3.2f, 0.2f), piling);
            }
            Shapes.Bevel("Sign", jetRoot, new Vector3(0f, 3f, 0.3f), new Vector3(3.8f, 0.7f, 0.15f), 0.05f,
                _palette.Get(tubeColor), true);
            // The text sits at z = 0.2, just on the shore side of the board; the board is 0.15
            // deep around z = 0.3, so it spans 0.225 to 0.375.
            Shapes.Label(_context.Text.Get("place.harbour").ToUpperInvariant(), jetRoot,
                new Vector3(0f, 3f, 0.2f), 0.1f, GreyboxPalette.White, false, _context.Fonts?.Heavy);
            Discovery(jetRoot, HarbourId, "place.harbour",
                new Vector3(0f, 0f, 4f), new Vector3(8f, 4f, 8f));
            // The yaw of the seaward direction, shared by all four boats so they point out to sea.
            float heading = Quaternion.LookRotation(seaward).eulerAngles.y;
            // The boats are placed in jetty space: the motorboat on the right, 9 back from the
            // deck end; kayaks on the left; and the caravel at x = 7.2, past the platform's half
            // width of 5.
            _vehicles.Boat(_root, VehicleBuilder.BoatKind.Motorboat,
                jetRoot.TransformPoint(new Vector3(3.6f, 0f, jetLength - 9f)), heading, SeaLevel);
            _vehicles.Boat(_root, VehicleBuilder.BoatKind.Kayak,
                jetRoot.TransformPoint(new Vector3(-2.6f, 0f, jetLength - CoastMargin)), heading, SeaLevel);
            _vehicles.Boat(_root, VehicleBuilder.BoatKind.Kayak,
                jetRoot.TransformPoint(new Vector3(-2.6f, 0f, jetLength - 16f)), heading, SeaLevel);
            _vehicles.Boat(_root, VehicleBuilder.BoatKind.Caravel,
                jetRoot.TransformPoint(new Vector3(7.2f, 0f, jetLength + 1f)), heading, SeaLevel);
            Material rail = _palette.Get(Color.Lerp(GreyboxPalette.Wood, GreyboxPalette.White, 0.2f));
            // The far edge of the end platform, which runs from jetLength to jetLength + 4.
            float deckEnd = jetLength + 4f;
            Shapes.Solid(PrimitiveType.Cube, "RailFront", jetRoot, new Vector3(0f, 1.1f, deckEnd - 0.08f), new Vector3(10f, 0.12f, 0.12f), rail);
            foreach (int side in new[] { -1, 1 })
            {
                // The side rails sit at ±4.92, 0.08 inside the platform's half width, and are
                // centred on the platform's 4-unit depth.
                Shapes.Solid(PrimitiveType.Cube, "RailSide", jetRoot,
                    new Vector3(side * 4.92f, 1.1f, jetLength + 2f), new Vector3(0.12f, 0.12f, 4f), rail);
            }
            // Posts at -5, -2.5, 0, 2.5 and 5; the 5.01 bound keeps 5 in the loop despite float
            // error building up over the steps.
            for (float gap = -5f; gap <= 5.01f; gap += 2.5f)
            {
                Shapes.Solid(PrimitiveType.Cube, "RailPost", jetRoot, new Vector3(gap, 0.7f, deckEnd - 0.08f),
                    new Vector3(0.14f, 0.9f, 0.14f), piling);
            }
            // Two posts on each side rail, near its inner and middle points along the platform.
            foreach (int side in new[] { -1, 1 })
            {
                foreach (float depth in new[] { jetLength + 0.1f, jetLength + 2f })
                {
                    Shapes.Solid(PrimitiveType.Cube, "RailPost", jetRoot,
                        new Vector3(side * 4.92f, 0.7f, depth), new Vector3(0.14f, 0.9f, 0.14f), piling);
                }
            }
            // Tall 2.4-unit boxes laid along the front rail and both side rails, so they cover the
            // rail runs from above the deck.
            Vector3[] crossPieces =
            {
                new Vector3(0f, 1.45f, deckEnd - 0.08f),
                new Vector3(-4.92f, 1.45f, jetLength + 2f),
                new Vector3(4.92f, 1.45f, jetLength + 2f)
            };
            Vector3[] crossSizes =
            {
                new Vector3(10f, 2.4f, 0.2f),
                new Vector3(0.2f, 2.4f, 4f),
                new Vector3(0.2f, 2.4f, 4f)
            };
            for (int cross = 0; cross < crossPieces.Length; cross++)
            {
                // Destroy removes only the MeshRenderer (at the end of the frame, as Unity does),
                // so each box stays in the scene but is never drawn.
                UnityEngine.Object.Destroy(Shapes.Solid(PrimitiveType.Cube, "RailStop", jetRoot,
                    crossPieces[cross], crossSizes[cross], rail).GetComponent<MeshRenderer>());
            }
            // The director is initialised with the sea level before any spot is added to it.
            FishingDirector director = jetty.AddComponent<FishingDirector>();
            director.Init(_context, SeaLevel);
            // Spots stand across the end platform at x = (slot - 1) * 3.2; with three entries that
            // gives -3.2, 0 and 3.2, centred on the jetty.
            for (int slot = 0; slot < FishingSpots.Length; slot++)
            {
                (string spotId, string legend, string nameKey, Color tint) = FishingSpots[slot];
                float standX = (slot - 1) * 3.2f;
                ActivitySpot stand = ActivitySpot.Create(_context, jetty.transform, spotId, nameKey,
                    new Vector3(standX, JettyDeck, jetLength + 2.2f),
                    tint, "prompt.fish");
                stand.SetPanel(new Vector3(0f, 0f, 1.6f));
                // Each spot is given the seaward direction, which is the way the stand faces out
                // over the water.
                director.AddSpot(legend, stand.transform, seaward);
                // The rod is tilted 55° so that it leans out over the front rail at z = jetLength
                // + 3.6; it is hidden when the camera comes close.
                ClearsView(Shapes.Visual(PrimitiveType.Cylinder, "Rod", jetRoot,
                    new Vector3(standX + 0.6f, 1.25f, jetLength + 3.6f), new Vector3(0.05f, 1.3f, 0.05f), piling,
                    Quaternion.Euler(55f, 0f, 0f)).transform);
                Transform fishTag = stand.transform.Find("Icon");
                // The icon is looked up by name and may be missing, in which case it is skipped.
                if (fishTag != null) { ClearsView(fishTag); }
                // A bucket in the spot's own tint stands behind each stand, toward the shore.
                Shapes.Visual(PrimitiveType.Cylinder, "Bucket", jetRoot,
                    new Vector3(standX + 1.1f, 0.45f, jetLength + 1.2f), new Vector3(0.4f, 0.2f, 0.4f), _palette.Get(tint));
            }
        }

        /// <summary>Stop a close-to-camera piece from filling the screen.</summary>
        /// <param name="piece">The rod or icon to clear.</param>
        private static void ClearsView(Transform piece)
        {
            // The piece is set to clear the view once the camera is within 1.2 units.
            NearCameraHide hide = piece.gameObject.AddComponent<NearCameraHide>();
            hide.ClearsView = true;
            hide.Reach = 1.2f;
        }

        /// <summary>Hawkin's Centre: a white building with a lotus turning above its roof.</summary>
        /// <param name="position">Building centre.</param>
        private void BuildHawkinsCentre(Vector3 position)
        {
            // The front face is at z = 5, half of the 10-unit depth.
            Vector3 size = new Vector3(13f, 9f, 10f);
            LandmarkStyle style = new LandmarkStyle
            {
                Name = "HawkinsCentre",
                NameKey = "place.hawkins_centre",
                Size = size,
                RoofShape = RoofShape.Flat,
                Lit = true,
                Door = true,
                WindowRows = 2,
                Wall = new Color(0.97f, 0.96f, 0.99f),
                Trim = new Color(0.48f, 0.4f, 0.78f),
                Roof = new Color(0.62f, 0.55f, 0.88f),
                Accent = new Color(0.36f, 0.78f, 0.82f)
            };
            Transform building = Building(position, style);

            float front = size.z / 2f;
            // Placed 0.5 above the building's 9-unit height in the building's own space, so it
            // sits over the flat roof.
            Transform lotus = Shapes.Group("Lotus", building, new Vector3(0f, size.y + 0.5f, 0f)).transform;
            Material petals = _palette.Get(new Color(0.85f, 0.7f, 0.95f));
            Material inner = _palette.Get(new Color(0.98f, 0.82f, 0.92f));
            // Eight outer petals at 45° steps; each inner petal is turned a further 22.5°, so it
            // falls between two outer ones, and it is tilted more steeply and set closer in.
            for (int index = 0; index < 8; index++)
            {
                float angle = index * (360f / 8f);
                Transform outer = Shapes.Group("Petal", lotus, Vector3.zero, Quaternion.Euler(0f, angle, 0f)).transform;
                Shapes.Visual(PrimitiveType.Sphere, "Outer", outer, new Vector3(0f, 0.6f, 1.6f),
                    new Vector3(1.1f, 0.35f, 2.4f), petals, Quaternion.Euler(-35f, 0f, 0f), true);
                Transform petal = Shapes.Group("InnerPetal", lotus, Vector3.zero,
                    Quaternion.Euler(0f, angle + 180f / 8f, 0f)).transform;
                Shapes.Visual(PrimitiveType.Sphere, "Inner", petal, new Vector3(0f, 0.9f, 0.9f),
                    new Vector3(0.8f, 0.3f, 1.8f), inner, Quaternion.Euler(-55f, 0f, 0f), true);
            }
            GameObject glow = Shapes.Group("Light", lotus, new Vector3(0f, 2.2f, 0f));
            Shapes.Visual(PrimitiveType.Sphere, "Glow", glow.transform, Vector3.zero, Vector3.one * 1.5f,
                _palette.Get(new Color(1f, 0.93f, 0.6f), true), null, true);
            // Only the glow group turns and bobs, at 20° per second around Y, so the petals stay
            // still.
            Spinner spin = glow.AddComponent<Spinner>();
            spin.degreesPerSecond = new Vector3(0f, 20f, 0f);
            spin.bobAmplitude = 0.35f;
            spin.bobSpeed = 0.6f;

            // A pond on the lawn at x = -6.5 + 1.6 = -4.9, 2.6 in front of the facade.
            Shapes.Visual(PrimitiveType.Cylinder, "Pond", building, new Vector3(-size.x / 2f + 1.6f, 0.03f, front + 2.6f),
                new Vector3(2.6f, 0.03f, 2.6f), _palette.Get(new Color(0.4f, 0.72f, 0.88f)), null, true);

            // Four stations chosen by hand; WithCatalogStations adds one for each other catalog
            // activity that belongs to this place.
            Interior(building, size, style, new[]
            {
                new RoomStation("activity.hawkins_character", new Color(0.62f, 0.52f, 0.95f)),
                new RoomStation("activity.hawkins_breathing", new Color(0.36f, 0.78f, 0.82f)),
                new RoomStation("activity.hawkins_player", new Color(0.98f, 0.62f, 0.75f)),
                new RoomStation("activity.hawkins_protagonist", new Color(1f, 0.82f, 0.35f))
            });
            // The discovery box is centred 9 units out from the building's centre and is 19 units
            // wide, so it covers the lawn in front.
            Discovery(building, "location.hawkins_centre", "place.hawkins_centre",
                new Vector3(0f, 0f, front + 4f), new Vector3(size.x + 6f, 4f, 9f));
        }

        /// <summary>
        /// Reads _rings.Home() twice, once for X and once for Z.
        /// </summary>
        private Vector3 HomeAt { get { return At(_rings.Home().X, _rings.Home().Z); } }

        /// <summary>The family home: walk up to the door and go in.</summary>
        private void BuildHome()
        {
            // Built through _landmarks.Build and HomeRoomBuilder instead of Interior, so it does
            // not advance the interior counter and is not added to _halls or given a PlaceArea.
            Vector3 size = new Vector3(9f, 6.5f, 8f);
            LandmarkStyle style = new LandmarkStyle
            {
                Name = "Home",
                NameKey = "place.home",
                Size = size,
                RoofShape = RoofShape.Gable,
                Lit = true,
                Door = true,
                WindowRows = 0,
                Wall = new Color(1f, 0.91f, 0.78f),
                Trim = new Color(0.36f, 0.55f, 0.93f),
                Roof = new Color(0.85f, 0.33f, 0.31f),
                Accent = new Color(0.36f, 0.55f, 0.93f)
            };
            Transform building = _landmarks.Build(_root, HomeAt, Quaternion.identity, style, _context.Text.Get(style.NameKey));
            float front = size.z / 2f;
            // The room set back from the lawn: outside it and through the door the
            // house opens into.
            Transform inside = Shapes.Group("Outside_Home", building, new Vector3(0f, 0.1f, front + 2.8f)).transform;
            Transform entry = HomeRoomBuilder.Build(_context, _root, HomeRoomAt, inside,
                new Color(1f, 0.93f, 0.8f), style.Trim);
            // The room's parent is registered with the same 39 × 39 footprint that Interior uses.
            _farWorlds.Add(entry.parent, HomeRoomAt, new Vector2(39f, 39f));
            // The threshold is on the lawn; walking through it leaves this map.
            GameObject doorway = Shapes.Group("Doorway_Home", building, new Vector3(0f, 0f, front));
            // The trigger spans 2.2 wide and runs from the ground to 2.6 high, from 0.1 behind the
            // facade to 1.0 in front of it.
            BoxCollider seam = doorway.AddComponent<BoxCollider>();
            seam.isTrigger = true;
            seam.center = new Vector3(0f, 1.3f, 0.45f);
            seam.size = new Vector3(2.2f, 2.6f, 1.1f);
            Doorway door = doorway.AddComponent<Doorway>();
            // The entry transform from HomeRoomBuilder is the doorway's destination.
            door.Init(_context, "door.home", "prompt.home_enter", style.NameKey, entry);
            HangFrontDoor(building, front, door);

            Material hedge = _palette.Get(GreyboxPalette.Leaves);
            foreach (int side in new[] { -1, 1 })
            {
                // Hedges 3 wide at x = ±2.9 cover 1.4 to 4.4 on each side, leaving a 2.8-wide path
                // to the door.
                Shapes.Bevel("Hedge", building, new Vector3(side * 2.9f, 0.35f, front + 1.6f),
                    new Vector3(3f, 0.7f, 0.7f), 0.2f, hedge, true);
            }
            Shapes.Visual(PrimitiveType.Cylinder, "MailPost", building, new Vector3(2f, 0.5f, front + 2.4f),
                new Vector3(0.1f, 0.5f, 0.1f), _palette.Get(GreyboxPalette.Dark));
            Shapes.Bevel("Mailbox", building, new Vector3(2f, 1.1f, front + 2.4f),
                new Vector3(0.35f, 0.3f, 0.5f), 0.08f, _palette.Get(style.Trim), true);
        }

        /// <summary>What the interior shells and their furniture repeat.</summary>
        private DralaRia.Content.InteriorThemeCatalog InteriorThemes
        {
            // The loaded catalog is cached after the first read; any non-null result, including
            // Empty, means the resource is not loaded again.
            get { return _interiorThemes ?? (_interiorThemes = LoadInteriorThemes()); }
        }

        /// <summary>Reads the shared themes; an interior without them stays behind its wall.</summary>
        private DralaRia.Content.InteriorThemeCatalog LoadInteriorThemes()
        {
            // A missing resource returns Empty without logging; only a FormatException from
            // parsing is logged, and any other exception is passed on to the caller.
            TextAsset asset = Resources.Load<TextAsset>(InteriorThemesResource);
            if (asset == null) { return DralaRia.Content.InteriorThemeCatalog.Empty; }
            try { return DralaRia.Content.InteriorThemeLoader.Load(asset.text); }
            catch (System.FormatException exception)
            {
                _context.Log.Error("interior_themes.json: " + exception.Message);
                return DralaRia.Content.InteriorThemeCatalog.Empty;
            }
        }

        /// <summary>Finish an interior: the decor and the building's own front door.</summary>
        /// <param name="building">The building, already placed and discoverable.</param>
        /// <param name="size">Its outside.</param>
        /// <param name="style">Its look; its name is the door key and the location it reveals.</param>
        /// <param name="stations">Its activity spots and what each teaches.</param>
        private void Interior(Transform building, Vector3 size, LandmarkStyle style, params RoomStation[] stations)
        {
            // Builds the room far off the map, joins it to the lawn and the front door, and
            // records it by the building's name key.
            float front = size.z / 2f;
            // What can be seen from outside: the lawn, not the room inside.
            Transform lawn = Shapes.Group("Outside_" + style.Name, building, new Vector3(0f, 0.1f, front + 2.8f)).transform;
            // Each building is carved out where the floor is empty.
            Vector3 at = InteriorsOrigin + new Vector3(0f, 0f, _interiors++ * InteriorSpacing);
            string door = "door." + style.Name;
            // Built up the first time the player comes in, not all together
            // when the map opens; handed back when they go out.
            bool dynamic = Application.platform == RuntimePlatform.WebGLPlayer;
            // One InteriorDecor is made on first use and shared by every interior, while each call
            // gets its own InteriorBuilder.
            InteriorBuilder interiors = new InteriorBuilder(_context, _interiorDecor ??= new InteriorDecor(_palette), InteriorThemes);
            Transform room = interiors.Build(_root, at, door, style, WithCatalogStations(style.NameKey, stations), lawn, dynamic);
            // Keyed by NameKey, so a later building with the same key replaces the earlier entry.
            _halls[style.NameKey] = room.parent;
            Vector2 room_footprint = new Vector2(39f, 39f);
            if (dynamic) { _farWorlds.Add(room.parent, at, room_footprint, interiors.Fill, interiors.Empty); }
            else { _farWorlds.Add(room.parent, at, room_footprint); }
            // A 76 × 30 × 76 area is centred on the room's origin, wider than the 39 × 39
            // footprint given to _farWorlds.
            PlaceArea.Create(_root, "building." + style.Name, at,
                new Vector3(76f, 30f, 76f));
            // The threshold is on the lawn, so going through it leaves this map.
            GameObject doorway = Shapes.Group("Doorway_" + style.Name, building, new Vector3(0f, 0f, front));
            // The same trigger size and placement as the home's doorway.
            BoxCollider seam = doorway.AddComponent<BoxCollider>();
            seam.isTrigger = true;
            seam.center = new Vector3(0f, 1.3f, 0.45f);
            seam.size = new Vector3(2.2f, 2.6f, 1.1f);
            Doorway entrance = doorway.AddComponent<Doorway>();
            entrance.Init(_context, door, "prompt.enter_building", style.NameKey, room);
            HangFrontDoor(building, front, entrance);
        }

        /// <summary>A room's stations: the curated ones, then one per activity placed
        /// there, so every activity has somewhere to be played.</summary>
        /// <param name="placeKey">The place the activities must belong to.</param>
        /// <param name="stations">The colour-only markers the layout names by hand.</param>
        private System.Collections.Generic.IReadOnlyList<RoomStation> WithCatalogStations(string placeKey, RoomStation[] stations)
        {
            // Starts from a copy of the hand-placed stations, so the caller's array is never
            // changed.
            System.Collections.Generic.List<RoomStation> all = new System.Collections.Generic.List<RoomStation>(stations);
            foreach (DralaRia.MiniGames.Definitions.ActivityDefinition activity in _context.Activities.Catalog.All)
            {
                // Skips activities from another place or with no spot, and any spot already in the
                // list; because added stations are checked too, two activities that share a spot
                // produce one station.
                if (activity.Place != placeKey) { continue; }
                if (string.IsNullOrEmpty(activity.Spot)) { continue; }
                if (all.Exists(delegate (RoomStation station) { return station.SpotId == activity.Spot; })) { continue; }
                // all.Count - stations.Length is the number of stations added so far, so the
                // colours cycle from StationColors[0]; with 4 hand-placed stations, the first
                // added one gets colour 0 and the second gets colour 1.
                all.Add(new RoomStation(activity.Spot, StationColors[(all.Count - stations.Length) % StationColors.Length]));
            }
            return all;
        }

        /// <summary>Hangs a building's existing front door on a hinge, with a light behind it.</summary>
        /// <param name="building">The building.</param>
        /// <param name="front">Z of the facade, in its own space.</param>
        /// <param name="doorway">The building's doorway, which it shuts and opens.</param>
        private void HangFrontDoor(Transform building, float front, Doorway doorway)
        {
            Transform old = building.Find("Door");
            // With no child named Door, the doorway gets neither a glow nor a leaf.
            if (old == null) { return; }
            // Warm light from what is inside, so a closed door is still an invitation.
            Shapes.Visual(PrimitiveType.Cube, "DoorGlow", building, new Vector3(0f, 1.35f, front + 0.18f),
                new Vector3(1.8f, 2.7f, 0.01f), _palette.Get(new Color(1f, 0.93f, 0.72f), true));
            Light glow = new GameObject("DoorLight").AddComponent<Light>();
            glow.transform.SetParent(building, false);
            glow.transform.localPosition = new Vector3(0f, 1.6f, front + 1.2f);
            glow.type = LightType.Point;
            glow.color = new Color(1f, 0.88f, 0.6f);
            glow.range = 6f;
            // The light starts dark; it is handed to the doorway together with the value 1.6.
            glow.intensity = 0f;
            doorway.SetGlow(glow, 1.6f);
            // The hinge sits at x = -0.9, the left edge of the 1.8-wide door opening, so the leaf
            // swings about that edge.
            Transform hinge = Shapes.Group("DoorHinge", building, new Vector3(-0.9f, 0f, front + 0.06f)).transform;
            // worldPositionStays is true, so the door and knob keep their place when they are
            // moved under the hinge.
            old.SetParent(hinge, true);
            Transform knob = building.Find("Knob");
            if (knob != null) { knob.SetParent(hinge, true); }
            doorway.AddLeaf(hinge, -95f);
        }

        /// <summary>Set once the island shape is built.</summary>
        public Sea Sea
        {
            // Null until BuildIsland has run.
            get { return _sea; }
        }

        /// <summary>Raise the island, its beach, the shelf and the sea.</summary>
        private void BuildIsland()
        {
            IslandShape shape = new IslandShape(Vector3.zero, _island.Coast, _island.BeachEnd, _island.ShelfEnd, 6f, 0f, 0);
            // Must be set before SeaReturn and the wave template below, both of which use _sea.
            _sea = new Sea(shape, SeaLevel, _island.SeaReach);
            // Anything that takes to the water against the ring walks back out.
            ((Component)_root).gameObject.AddComponent<SeaReturn>().Init(_sea, _context);
            GameObject ground = new GameObject("Island");
            ground.transform.SetParent(_root, false);
            Mesh mesh = IslandMesh(shape, _island.WorldHalf);
            // The same mesh is shared by the filter and the collider, so what is walked on matches
            // what is drawn.
            ground.AddComponent<MeshFilter>().sharedMesh = mesh;
            ((Renderer)ground.AddComponent<MeshRenderer>()).sharedMaterials = new[]
            {
                _palette.Ground(GreyboxPalette.Grass),
                _palette.Ground(Sand)
            };
            ground.AddComponent<MeshCollider>().sharedMesh = mesh;
            // The sea reaches far beyond the island.
            float seaSpan = 2f * (_island.SeaReach + SeaBeyondReach);
            Shapes.Visual(PrimitiveType.Cube, "Sea", _root, new Vector3(0f, SeaLevel - 0.05f, 0f),
                new Vector3(seaSpan, 0.1f, seaSpan),
                _palette.Get(SeaBlue))
                .AddComponent<SeaSwell>().Init(0.05f, 0.7f, 0f);
            GameObject wetline = new GameObject("Foam");
            wetline.transform.SetParent(_root, false);
            wetline.transform.localPosition = new Vector3(0f, SeaLevel + 0.03f, 0f);
            // A foam ring laid 0.03 above the sea at the radius from WaterlineSize.
            wetline.AddComponent<MeshFilter>().sharedMesh = FoamRing(shape, WaterlineSize(shape));
            ((Renderer)wetline.AddComponent<MeshRenderer>()).sharedMaterial =
                _palette.Get(new Color(0.92f, 0.97f, 1f));
            wetline.AddComponent<SeaSwell>().Init(0.05f, 0.7f, 0.4f);
            _sea.WaveTemplate = Wave();
            // Palms scale with the coast: a coast of 136 gives 92 palms, and a coast of 68 gives
            // 46.
            int palms = Mathf.RoundToInt(92f * shape.Coast / 136f);
            for (int tree = 0; tree < palms; tree++)
            {
                float angle = tree * Mathf.PI * 2f / palms;
                // Evenly spread by angle; the radius steps through Coast - 8, -6.8 and -5.6, and
                // the scale through 1.2 to 1.44, so the ring looks uneven.
                Tree(shape.PointAtAngle(angle, shape.Coast - 8f + tree % 3 * 1.2f), 1.2f + tree % 4 * 0.08f);
            }
            BuildBeach(shape);
            float wall = _island.WallAt;
            // Four walls, 400 tall and centred at y = 190 (so running from -10 to 390), form a
            // square of side 2 × wall around the origin.
            InvisibleWall(new Vector3(0f, 190f, wall), new Vector3(2f * wall, 400f, 1f));
            InvisibleWall(new Vector3(0f, 190f, -wall), new Vector3(2f * wall, 400f, 1f));
            InvisibleWall(new Vector3(wall, 190f, 0f), new Vector3(1f, 400f, 2f * wall));
            InvisibleWall(new Vector3(-wall, 190f, 0f), new Vector3(1f, 400f, 2f * wall));
        }

        /// <summary>
        /// Depth below the island's ground level: 0 on land, then a beach curve down to -2, then a
        /// smooth drop to -8 at the shelf end and beyond.
        /// </summary>
        private static float GroundHeight(IslandShape shape, float x, float z)
        {
            float level = shape.Measure(x, z);
            if (level <= shape.Coast) { return 0f; }
            float profile;
            if (level <= shape.BeachEnd)
            {
                // The beach uses -2 × t^1.4; halfway across the beach (t = 0.5) this gives about
                // -0.76.
                float across = (level - shape.Coast) / (shape.BeachEnd - shape.Coast);
                profile = -2f * Mathf.Pow(across, 1.4f);
            }
            else
            {
                // A smoothstep from -2 down to -8; halfway across the shelf it gives -5, and past
                // ShelfEnd the clamp holds it at -8.
                float across = Mathf.Clamp01((level - shape.BeachEnd) / (shape.ShelfEnd - shape.BeachEnd));
                profile = -2f - 6f * across * across * (3f - 2f * across);
            }
            float wobble = Mathf.Sin(x * 0.37f + z * 0.11f) * Mathf.Cos(z * 0.29f - x * 0.07f);
            // The ripple takes off up to 0.12 and fades in over the first 3 units past the coast,
            // so the depth stays 0 right at the coastline.
            return profile - 0.12f * Mathf.Abs(wobble) * Mathf.Clamp01((level - shape.Coast) / 3f);
        }

        /// <summary>One breaker, kept inactive as the sea's template.</summary>
        /// <returns>The wave as a group whose position is its bottom, at the waterline.</returns>
        private GameObject Wave()
        {
            // The group's origin is the wave's bottom at the waterline, and all parts below are
            // placed relative to it.
            GameObject wave = Shapes.Group("Wave", _root, new Vector3(0f, SeaLevel, 0f));
            Material foamy = _palette.Get(Color.Lerp(SeaBlue, GreyboxPalette.White, 0.15f));
            Material water = _palette.Get(Color.Lerp(SeaBlue, GreyboxPalette.White, 0.45f));
            Material sparkle = _palette.Get(new Color(0.94f, 0.98f, 1f));
            // Lying the cylinders on their side turns their long axis to X; the hump is 14 long
            // and the lip 13.2.
            Quaternion sideways = Quaternion.Euler(0f, 0f, 90f);
            Shapes.Visual(PrimitiveType.Cylinder, "Hump", wave.transform, new Vector3(0f, -0.9f, -1.2f),
                new Vector3(3.6f, 7f, 3.6f), foamy, sideways);
            Shapes.Visual(PrimitiveType.Cylinder, "Lip", wave.transform, new Vector3(0f, 0.55f, 0.15f),
                new Vector3(1.5f, 6.6f, 1.5f), water, sideways);
            // Ten foam spheres from x = -6.3 to 6.3 in steps of 1.4, spread along the lip, with
            // small changes in height, depth and size.
            for (int flake = 0; flake <= 9; flake++)
            {
                float across = -6.3f + flake * 1.4f;
                float size = 0.8f + (flake % 3) * 0.22f;
                Shapes.Visual(PrimitiveType.Sphere, "Foam", wave.transform, new Vector3(across, 1.15f + flake % 2 * 0.12f, 0.35f + flake % 3 * 0.12f),
                    Vector3.one * size, sparkle);
            }
            // Kept inactive so it only serves as a template, stored as Sea.WaveTemplate.
            wave.SetActive(false);
            return wave;
        }

        /// <summary>Radius of where the ring sits: where the beach dips below the sea level.</summary>
        private static float WaterlineSize(IslandShape shape)
        {
            // Solves -2 × t^1.4 = -0.6 for t, giving about 0.423, the point where GroundHeight's
            // beach curve (without the ripple) is 0.6 deep; with Coast 100 and BeachEnd 120, the
            // ring sits at about 108.5.
            float crest = Mathf.Pow(0.3f, 1f / 1.4f);
            return shape.Coast + crest * (shape.BeachEnd - shape.Coast);
        }
    }
}
