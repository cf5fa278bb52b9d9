using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Feedback;
using DralaRia.Game.Interaction;
using DralaRia.Game.Pets;
using DralaRia.Game.PhysicsTools;
using DralaRia.MiniGames;
using DralaRia.Missions.Runtime;
using UnityEngine;

namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        /// <summary>
        /// Where a mission's anchor lies: a garage bay, the plaza, the fun park, the
        /// playground, the south quarter, the old west, the harbour, the beach, a
        /// third-ring frame, a guide place, or a place on the island or of an era.
        /// False when no spot answers to it.
        /// </summary>
        private bool MissionAnchor(string anchor, out Vector3 position, out Quaternion rotation, out bool followsGround)
        {
            followsGround = false;
            rotation = Quaternion.identity;
            position = Vector3.zero;

            // Bay anchors are checked before the named cases, so a bay anchor never reaches the
            // switch or the lookups below.
            if (BuildingMissionAnchors.IsBay(anchor))
            {
                return BayAnchor(anchor, out position, out rotation);
            }

            switch (anchor)
            {
                // The plaza is the origin with no turn, which matches the defaults set above.
                case "location.plaza":
                    return true;
                case "spot.fun_park":
                    position = FunParkAt;
                    rotation = FacingPlaza(FunParkAt);
                    return true;
                case "spot.playground":
                    position = PlaygroundAt;
                    rotation = FacingPlaza(PlaygroundAt);
                    return true;
                case "spot.south_quarter":
                    position = SouthQuarterAt;
                    return true;
                case "location.old_west":
                    position = OldWestCentre;
                    return true;
                case "spot.harbour":
                {
                    // Just inside the coast at the harbour's angle, facing out to sea.
                    var atPier = OnIsland(_island.HarbourAngle, _island.Coast - 2f);
                    var land = OnIsland(_island.HarbourAngle, _island.BeachEnd + CoastMargin);
                    // The height is dropped so the spot sits at sea level, and followsGround is
                    // left false.
                    position = new Vector3(atPier.x, 0f, atPier.z);
                    // Pointing from the inland point to the pier point gives a facing out of the
                    // island at the harbour's angle.
                    var outward = atPier - land;
                    rotation = Quaternion.LookRotation(outward.normalized);
                    return true;
                }
                case "spot.beach":
                case "spot.coast_east":
                {
                    // With no sea these two spots have no coast to measure from, so the anchor
                    // reports failure.
                    if (_sea == null)
                    {
                        return false;
                    }

                    // Just past the coast, following the ground: "spot.beach" on the
                    // south coast, "spot.coast_east" on the east one.
                    var east = anchor == "spot.coast_east";
                    position = _sea.Island.PointAtAngle(east ? 0f : -Mathf.PI / 2f, _sea.Island.Coast + (east ? 5f : 6f));
                    position.y = 0f;
                    // The east spot is turned a quarter turn. The beach spot keeps the identity
                    // rotation.
                    rotation = east ? Quaternion.Euler(0f, -90f, 0f) : Quaternion.identity;
                    followsGround = true;
                    return true;
                }
            }

            // A third-ring building stands at its own frame.
            if (_thirdRingFrames.TryGetValue(anchor, out var ringFrame))
            {
                position = ringFrame.Position;
                rotation = ringFrame.Rotation;
                return true;
            }

            // A named point of interest is at its listed spot, facing the plaza.
            foreach (var place in GuidePlaces)
            {
                if (place.WorldId == anchor)
                {
                    position = place.At;
                    rotation = FacingPlaza(place.At);
                    return true;
                }
            }

            // A place on the island is found by its own anchor and follows the ground.
            if (_islandAnchors.TryGetValue(anchor, out var islandPose))
            {
                position = islandPose.position;
                rotation = islandPose.rotation;
                followsGround = true;
                return true;
            }

            // The places of an era's district are named the same way.
            if (_eraAnchors.TryGetValue(anchor, out var eraPose))
            {
                position = eraPose.position;
                rotation = eraPose.rotation;
                return true;
            }

            // When nothing matches, the out values keep their defaults of the origin, no turn and
            // no ground following.
            return false;
        }

        private static Color Hex(string hex, Color fallback)
        {
            if (string.IsNullOrEmpty(hex))
            {
                return fallback;
            }

            // A badly formed colour string gives the fallback colour instead of throwing. Only a
            // FormatException is caught.
            try
            {
                return ColourOf(hex);
            }
            catch (System.FormatException)
            {
                return fallback;
            }
        }

        /// <summary>
        /// The prize's model, posed where the world places it, shown once the prize
        /// is won.
        /// </summary>
        private void BuildTownPrize(UnityEngine.Transform group, BuildingMissionCatalog catalog,
            BuildingPrize prize)
        {
            // A prize with no spot in the world is skipped, so it never gets a model.
            if (!SpotInWorld(prize.At, out var place, out var posed, $"prize '{prize.Id}'"))
            {
                return;
            }

            var held = Shapes.Group($"Prize_{prize.Id}", group, Vector3.zero);
            var model = Shapes.Group("Model", held.transform, place, posed);
            if (!TownPrizeModels.Build(prize.Model, model.transform, _palette, _context.Fonts.Heavy,
                _context.Text.Get))
            {
                // When the model name is unknown, the whole holder is removed so no empty group
                // remains.
                _context.Log.Error($"Prize '{prize.Id}': no model '{prize.Model}'.");
                Object.Destroy(held);
                return;
            }

            // The id is copied into a local so the show condition reads this prize's id.
            var id = prize.Id;
            held.AddComponent<ConditionalShow>().Init(() => Tracker.HasPrize(id), new[] { model });
        }

        /// <summary>
        /// True for a vehicle that takes a large bay: a car, a boat, an air ride, a
        /// show ride, a big flyer or a triton ride.
        /// </summary>
        private static bool IsLargeRide(string standIn)
        {
            return VehicleBuilder.IsCarRide(standIn) || VehicleBuilder.IsWaterRide(standIn)
                || VehicleBuilder.IsAirRide(standIn) || VehicleBuilder.IsShowRide(standIn)
                || VehicleBuilder.IsBigFlyer(standIn) || VehicleBuilder.IsTritonRide(standIn);
        }

        /// <summary>
        /// The bays the catalog's rides stand in, by id, worked out once: large and
        /// small rides each fill their own rows in catalog order.
        /// </summary>
        private Dictionary<string, Vector3> Bays(BuildingMissionCatalog catalog)
        {
            // Built on the first call and kept for every later one, so bays come from whichever
            // catalog is passed first; a later call with another catalog still gets the first
            // catalog's bays.
            if (_bays != null)
            {
                return _bays;
            }

            _bays = new Dictionary<string, Vector3>();
            var small = 0;
            var large = 0;
            foreach (var ride in catalog.Prizes)
            {
                // Only rides take a bay; parts and other prizes are skipped and use up no index.
                if (ride.Kind != "ride")
                {
                    continue;
                }

                // Large and small rides keep separate counters, so a ride's bay depends only on
                // how many rides of its own size come before it in the catalog. Reordering the
                // catalog moves rides between bays.
                _bays[ride.Id] = IsLargeRide(ride.StandIn) ? LargeBay(large++) : SmallBay(small++);
            }

            return _bays;
        }

        /// <summary>
        /// A small vehicle's bay, in turn along the small rows, then in further
        /// columns of nine beyond them, for a catalog of any size.
        /// </summary>
        private static Vector3 SmallBay(int index)
        {
            foreach (var (x, z, count) in SmallRows)
            {
                if (index < count)
                {
                    // Each small row runs toward negative z from its start, one step of
                    // SmallBayStep per ride.
                    return new Vector3(x, 0f, z - SmallBayStep * index);
                }

                // The index is taken relative to the next row, so each row's bays are counted from
                // zero within that row.
                index -= count;
            }

            // Overflow past the listed small rows runs in columns of nine: index 0 is at (-28.4,
            // 0, 6.5), index 8 is at z = 6.5 - 2.1 * 8 = -10.3, and index 9 starts the next column
            // at x = -31.8.
            return new Vector3(-28.4f - 3.4f * (index / 9), 0f, 6.5f - 2.1f * (index % 9));
        }

        /// <summary>
        /// A large vehicle's bay, in turn down the streets of large bays, then in
        /// rows of ten set further back, for a catalog of any size.
        /// </summary>
        private static Vector3 LargeBay(int index)
        {
            foreach (var (x, z, count) in LargeRows)
            {
                if (index < count)
                {
                    // Each large row runs toward positive x from its start, 3 apart per ride.
                    return new Vector3(x + 3f * index, 0f, z);
                }

                index -= count;
            }

            // Overflow past the listed large rows runs in rows of ten, 3 apart: index 0 is at
            // (-13.5, 0, -27), index 9 is at x = 13.5, and index 10 starts a row 6 further back at
            // z = -33.
            return new Vector3(-13.5f + 3f * (index % 10), 0f, -27f - 6f * (index / 10));
        }

        /// <summary>
        /// The pose of the bay a bay anchor names, in the garage's frame.
        /// </summary>
        private bool BayAnchor(string anchor, out Vector3 position, out Quaternion rotation)
        {
            position = Vector3.zero;
            rotation = Quaternion.identity;
            // Without a building-mission catalog no bays exist, so every bay anchor fails rather
            // than resolving.
            if (_buildingMissions == null
                || !Bays(_buildingMissions).TryGetValue(
                    BuildingMissionAnchors.RideOfBay(anchor), out var bay))
            {
                return false;
            }

            // In the garage's frame, which faces the plaza.
            rotation = FacingPlaza(GarageAt);
            // The bay is an offset in the garage's frame, so it is turned by the garage's facing
            // before being added. This matches the PrizeRides group, which is placed with the same
            // position and rotation.
            position = GarageAt + rotation * bay;
            return true;
        }

        private void BuildPrizeRides(BuildingMissionCatalog catalog)
        {
            var rides = Shapes.Group("PrizeRides", _root, GarageAt, FacingPlaza(GarageAt)).transform;
            _vehicles.SetSky(0.9f, _island.FlyingRange);
            _vehicles.SetSea(_sea);
            var bays = Bays(catalog);

            foreach (var prize in catalog.Prizes)
            {
                if (prize.Kind != "ride")
                {
                    continue;
                }

                // The bay table was built from the rides of this catalog, so every ride is
                // present. Because of the cache, this holds only if the same catalog was passed on
                // the first call.
                var bay = bays[prize.Id];
                var large = IsLargeRide(prize.StandIn);
                var rideHolder = Shapes.Group($"Bay_{prize.Id}", rides, Vector3.zero);
                var shown = Shapes.Group("Shown", rideHolder.transform, Vector3.zero);
                // Large rides are placed with no turn; small rides are turned 90 degrees.
                var body = _vehicles.PrizeRide(shown.transform, bay, large ? 0f : 90f,
                    prize.StandIn, Hex(prize.Color, Color.white));
                // The sign is set to one side of the bay: for large rides at (1.5, 0, -2.6) from
                // it, for small rides at (1.4, 0, 0.9).
                BaySign(shown.transform,
                    bay + (large ? new Vector3(1.5f, 0f, -2.6f) : new Vector3(1.4f, 0f, 0.9f)), prize);
                var id = prize.Id;
                // A ride also shows, without being won, when the context's TryAllRides is set.
                rideHolder.AddComponent<ConditionalShow>().Init(
                    () => Tracker.HasPrize(id) || _context.TryAllRides, new[] { shown });
                // Parts need the ride's body to fit onto, so a ride that builds no body gets no
                // parts.
                if (body != null)
                {
                    FitParts(rideHolder.transform, catalog, prize, body);
                }
            }
        }

        /// <summary>
        /// The parts fitted on the ride, posed where the vehicle keeps that part's
        /// sockets, each shown once its prize is won.
        /// </summary>
        private void FitParts(Transform bay, BuildingMissionCatalog catalog, BuildingPrize ride,
            Transform body)
        {
            foreach (var prize in catalog.Prizes)
            {
                // Only parts whose Fits names this ride are fitted to it.
                if (prize.Kind != "part" || prize.Fits != ride.Id)
                {
                    continue;
                }

                var part = _vehicles.PrizePart(body, ride.StandIn, prize.Part,
                    Hex(prize.Color, Color.white));
                // A part that the ride's kind has no place for is logged and skipped.
                if (part == null)
                {
                    _context.Log.Warn($"Part '{prize.Id}': a {ride.StandIn} has no place for '{prize.Part}'.");
                    continue;
                }

                var id = prize.Id;
                // The show condition of each part lives on its own group under the bay. It is not
                // placed on the ride's Shown group, so a part shows only once its own prize is
                // won.
                Shapes.Group($"Part_{prize.Id}", bay, Vector3.zero)
                    .AddComponent<ConditionalShow>().Init(() => Tracker.HasPrize(id), new[] { part });
            }
        }

        private void BaySign(Transform parent, Vector3 at, BuildingPrize prize)
        {
            var sign = Shapes.Group("Sign", parent, at).transform;
            Shapes.Solid(PrimitiveType.Cylinder, "Post", sign, new Vector3(0f, 0.5f, 0f),
                new Vector3(0.07f, 0.5f, 0.07f), _palette.Get(GreyboxPalette.Wood));
            Shapes.Visual(PrimitiveType.Cube, "Board", sign, new Vector3(0f, 1.05f, 0f),
                new Vector3(1.1f, 0.32f, 0.05f), _palette.Get(new Color(0.98f, 0.95f, 0.85f)));
            Shapes.Label(_context.Text.Format("ride.sign", _context.Text.Get(prize.NameKey)), sign, new Vector3(0f, 1.05f, 0.03f),
                0.09f, GreyboxPalette.Dark, true, _context.Fonts.Heavy);
            // Only water, air and show rides get a second line, and water is tested first, so a
            // ride that matches several gets the first matching line.
            var warning = VehicleBuilder.IsWaterRide(prize.StandIn) ? "ride.boat_soon"
                : VehicleBuilder.IsAirRide(prize.StandIn) ? "ride.fly_soon"
                : VehicleBuilder.IsShowRide(prize.StandIn) ? "ride.go_soon"
                : null;
            if (warning != null)
            {
                Shapes.Label(_context.Text.Get(warning), sign, new Vector3(0f, 0.86f, 0.03f),
                    0.06f, GreyboxPalette.Dark, true, _context.Fonts.Heavy);
            }
        }

        private void BuildMusicHouse(Vector3 position)
        {
            // The music house is a small building on the plain, marked by a giant
            // note over its roof that stays dark until the power is back on.
            var size = new Vector3(9f, 7f, 8f);
            var style = new LandmarkStyle
            {
                Name = "MusicHouse",
                NameKey = "place.music_house",
                Size = size,
                RoofShape = RoofShape.Flat,
                Lit = false,
                Door = true,
                Wall = new Color(0.45f, 0.45f, 0.58f),
                Trim = new Color(0.27f, 0.27f, 0.37f),
                Roof = new Color(0.30f, 0.30f, 0.40f),
                Accent = new Color(0.50f, 0.42f, 0.60f),
            };
            var house = Building(position, style);
            var doorZ = size.z / 2f;

            var progress = _context.Story.Progress;
            bool Completed() => progress.IsMissionCompleted("mission.power_outage");

            // With no power the note is dark and still; once the power is back on
            // it is pink and bobs above the roof, and the front windows light up.
            var note = Shapes.Group("NoteDark", house, Vector3.zero);
            var noteLit = Shapes.Group("NoteLit", house, Vector3.zero);
            BigNote(note.transform, size.y, _palette.Get(GreyboxPalette.Dark));
            BigNote(noteLit.transform, size.y, _palette.Get(MusicPink, true));
            var spin = noteLit.AddComponent<Spinner>();
            // A zero turn rate means the lit note only bobs and does not spin.
            spin.degreesPerSecond = Vector3.zero;
            spin.bobAmplitude = 0.2f;
            var lit = Shapes.Group("LitWindows", house, Vector3.zero);
            // The two front windows sit at x = -2.6 and x = 2.6, just in front of the front wall
            // at doorZ.
            for (var s = -1; s <= 1; s += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "Window", lit.transform,
                    new Vector3(s * 2.6f, 3.6f, doorZ + 0.06f), new Vector3(1.8f, 1.6f, 0.04f),
                    _palette.Get(new Color(1f, 0.85f, 0.5f), true));
            }

            // After the power mission the lit note, the windows and the bobbing are shown; before
            // it only the dark note is shown.
            house.gameObject.AddComponent<ConditionalShow>().Init(Completed, new[] { noteLit, lit },
                new[] { spin }, new[] { note });

            // The music teacher stands in front of the door, a little off to one
            // side, so she does not block anyone going in.
            var teacher = new Characters.NpcAppearance
            {
                Body = new Color(0.6f, 0.35f, 0.85f),
                Skin = new Color(0.97f, 0.8f, 0.66f),
                Hair = new Color(0.12f, 0.1f, 0.12f),
                Trousers = new Color(0.25f, 0.2f, 0.35f),
                Goggles = false,
                Height = 1.1f,
                Glasses = "round",
                Hat = "headphones",
                Neck = "bowtie",
            };
            Characters.NpcFactory.Create(_context, "npc.music_teacher", "npc.music_teacher.name", "dlg.music_teacher", teacher, _root,
                house.TransformPoint(new Vector3(-3.6f, 0.02f, doorZ + 3f)), house.rotation);

            // Inside, two stations to play at; out in front, the stage and the
            // instruments to find for it.
            Interior(house, size, style, new[]
            {
                new RoomStation("activity.music_house_notes", MusicPink),
                new RoomStation("activity.music_house_rhythm", new Color(0.35f, 0.8f, 1f)),
            });
            MusicStage(house, new Vector3(5.6f, 0f, doorZ + 2.6f));
            BuildInstruments();

            Discovery(house, "location.music_house", "place.music_house",
                new Vector3(0f, 0f, doorZ + 4f), new Vector3(size.x + 6f, 4f, 9f));
        }

        /// <summary>
        /// A giant music note of three primitives, a head, a stem and a flag,
        /// raised above the given height.
        /// </summary>
        private void BigNote(Transform parent, float top, Material material)
        {
            Shapes.Visual(PrimitiveType.Sphere, "NoteHead", parent,
                new Vector3(-0.6f, top + 1.7f, 0f), new Vector3(1.6f, 1.2f, 1.2f), material,
                Quaternion.Euler(0f, 0f, 25f));
            Shapes.Visual(PrimitiveType.Cube, "NoteStem", parent,
                new Vector3(0.1f, top + 3.3f, 0f), new Vector3(0.25f, 3.2f, 0.25f), material);
            Shapes.Visual(PrimitiveType.Cube, "NoteFlag", parent,
                new Vector3(0.7f, top + 4.6f, 0f), new Vector3(1.2f, 0.25f, 0.25f), material,
                Quaternion.Euler(0f, 0f, -30f));
        }

        private void MusicStage(Transform house, Vector3 localPosition)
        {
            var stage = Shapes.Group("MusicStage", house, localPosition,
                Quaternion.Euler(0f, -20f, 0f)).transform;
            var wood = _palette.Get(new Color(0.7f, 0.45f, 0.28f));
            Shapes.Bevel("Floor", stage, new Vector3(0f, 0.25f, 0f), new Vector3(4.2f, 0.5f, 2.6f), 0.06f, wood,
                solid: false);
            Shapes.Bevel("Back", stage, new Vector3(0f, 1.7f, -1.2f), new Vector3(4.2f, 2.4f, 0.15f), 0.05f,
                _palette.Get(new Color(0.55f, 0.3f, 0.6f)), solid: false);

            // A row of lights along the back; the delivered instruments stand on
            // their stands, hidden until they are brought.
            for (var bulb = 0; bulb < 5; bulb++)
            {
                Shapes.Visual(PrimitiveType.Sphere, "Bulb", stage,
                    new Vector3(-1.8f + bulb * 0.9f, 2.95f, -1.1f), Vector3.one * 0.18f,
                    _palette.Get(bulb % 2 == 0 ? MusicPink : new Color(1f, 0.85f, 0.3f), true));
            }

            // These stage copies start hidden and are handed to the delivery input as its Models,
            // which is the part that reveals them.
            var missing = new GameObject[3];
            for (var k = 0; k < 3; k++)
            {
                var x = -1.3f + k * 1.3f;
                Shapes.Visual(PrimitiveType.Cylinder, "Stand", stage, new Vector3(x, 0.75f, -0.3f),
                    new Vector3(0.5f, 0.02f, 0.5f), _palette.Get(GreyboxPalette.Dark));
                missing[k] = Shapes.Group("OnStage" + k, stage, new Vector3(x, 0.78f, -0.3f));
                // The stand index doubles as the instrument number, so the stands hold a drum,
                // then a horn, then a guitar.
                InstrumentParts(k, missing[k].transform);
                missing[k].SetActive(false);
            }

            var bulbModel = Shapes.Visual(PrimitiveType.Sphere, "Lamp", stage, new Vector3(2.4f, 1.6f, 0.9f),
                Vector3.one * 0.3f, _palette.Get(new Color(1f, 0.3f, 0.25f), true));
            Shapes.Visual(PrimitiveType.Cylinder, "LampMast", stage, new Vector3(2.4f, 0.75f, 0.9f),
                new Vector3(0.08f, 0.75f, 0.08f), _palette.Get(GreyboxPalette.Dark));

            // The lever, at one side of the stage.
            var arm = Shapes.Group("Lever", stage, new Vector3(-2.4f, 0.5f, 0.9f)).transform;
            Shapes.Visual(PrimitiveType.Cylinder, "Arm", arm, new Vector3(0f, 0.4f, 0f),
                new Vector3(0.1f, 0.4f, 0.1f), _palette.Get(GreyboxPalette.Stone));
            Shapes.Visual(PrimitiveType.Sphere, "Knob", arm, new Vector3(0f, 0.85f, 0f),
                Vector3.one * 0.26f, _palette.Get(MusicPink));
            Shapes.Solid(PrimitiveType.Cube, "LeverBase", stage, new Vector3(-2.4f, 0.25f, 0.9f),
                new Vector3(0.5f, 0.5f, 0.5f), _palette.Get(GreyboxPalette.Dark));

            // The delivery slot, an invisible box over the stage.
            var slot = Shapes.Group("StageSlot", stage, new Vector3(0f, 1.2f, 0.2f));
            slot.AddComponent<BoxCollider>().size = new Vector3(4.4f, 2f, 3f);
            var slotSocket = slot.AddComponent<DeliverySlot>();
            var inputs = new[]
            {
                new PowerBoxInput
                {
                    ItemId = "item.instrument",
                    ObjectiveId = "find_instruments",
                    Models = missing,
                    NotNeededKey = "music.instrument_not_needed",
                },
            };
            var texts = new PowerBoxTexts
            {
                Start = "prompt.concert_start",
                Waiting = "prompt.concert_waiting",
                Running = "prompt.concert_running",
                NotReady = "music.not_ready",
            };
            // The stage's power box uses the lever arm and the lamp's renderer.
            stage.gameObject.AddComponent<PowerBox>().Init(_context, "object.music_stage",
                "mission.music_house", inputs, arm, bulbModel.GetComponent<Renderer>(), slotSocket, texts);
            var progress = _context.Story.Progress;
            bool Completed() => progress.IsMissionCompleted("mission.music_house");

            // Pink and blue notes spin above the stage once the concert is done.
            var notes = Shapes.Group("FloatingNotes", stage, new Vector3(0f, 3.6f, 0f));
            var spinners = new List<Behaviour>();
            for (var n = 0; n < 4; n++)
            {
                // Passing default gives an all-zero quaternion, not the identity.
                var floater = Shapes.Group("Note", notes.transform, new Vector3(-1.5f + n, (n % 2) * 0.5f, 0f), default).transform;
                floater.localScale = Vector3.one * 0.3f;
                // Each note is drawn at a top of -4 inside a floater scaled to 0.3. The note's
                // parts start at top + 1.7, so the note sits close to the floater's origin rather
                // than high above it.
                BigNote(floater, -4f, _palette.Get(n % 2 == 0 ? MusicPink : new Color(0.35f, 0.8f, 1f), true));
                var spin = floater.gameObject.AddComponent<Spinner>();
                // Each note spins at a different rate, 60, 75, 90 and 105 degrees per second, so
                // they drift out of step.
                spin.degreesPerSecond = new Vector3(0f, 60f + n * 15f, 0f);
                spin.bobAmplitude = 0.25f;
                spinners.Add(spin);
            }

            stage.gameObject.AddComponent<ConditionalShow>().Init(Completed, new[] { notes },
                spinners.ToArray());

            // A little tune in C major, as note numbers, with 0 for a rest.
            var melody = new[]
            {
                60, 60, 67, 67, 69, 69, 67, 0,
                65, 65, 64, 64, 62, 62, 60, 0,
            };
            // The tune plays only once the music-house mission is done. The 0.42 and 2 are passed
            // as they stand to TunePlayer.
            stage.gameObject.AddComponent<TunePlayer>().Init(Completed, melody, 0.42f, 2);
        }

        /// <summary>
        /// The three instruments to find for the music house's stage, laid out at
        /// their spots for the mission.
        /// </summary>
        private void BuildInstruments()
        {
            // The instruments are made through Instrument, which receives each one's index and
            // spot, so the index chooses the instrument model.
            MissionItems.Create(_context, "mission.music_house", "find_instruments", _root,
                InstrumentSpots, Instrument);
        }

        private GameObject Instrument(int i, Vector3 position)
        {
            var drop = Shapes.Group("Instrument", _root, position,
                Quaternion.Euler(0f, i * 70f, 0f));
            InstrumentParts(i, drop.transform);
            var box = drop.AddComponent<BoxCollider>();
            // The collider box covers the lower half metre, centred at a height of 0.25.
            box.center = new Vector3(0f, 0.25f, 0f);
            box.size = new Vector3(0.6f, 0.5f, 0.6f);
            var body = drop.AddComponent<Rigidbody>();
            body.mass = 2f;
            body.interpolation = RigidbodyInterpolation.Interpolate;
            PhysicsCompat.SetDamping(body, 0.05f, 0.4f);
            // This item id matches the one the stage slot accepts, which is what lets a carried
            // instrument be delivered.
            drop.AddComponent<Grabbable>().Init("item.instrument");
            Spark(drop.transform, MusicPink);
            return drop;
        }

        /// <summary>
        /// What each instrument is made of, by its number: a drum with two sticks;
        /// a brass horn with a bell and three valves; a guitar with a body, a waist,
        /// a sound hole and a neck.
        /// </summary>
        private void InstrumentParts(int kind, Transform parent)
        {
            switch (kind)
            {
                case 0:
                    Shapes.Visual(PrimitiveType.Cylinder, "Drum", parent, new Vector3(0f, 0.22f, 0f),
                        new Vector3(0.55f, 0.22f, 0.55f), _palette.Get(new Color(0.9f, 0.25f, 0.25f)));
                    Shapes.Visual(PrimitiveType.Cylinder, "Skin", parent, new Vector3(0f, 0.45f, 0f),
                        new Vector3(0.5f, 0.01f, 0.5f), _palette.Get(new Color(0.98f, 0.95f, 0.88f)));
                    for (var s = -1; s <= 1; s += 2)
                    {
                        Shapes.Visual(PrimitiveType.Cylinder, "Stick", parent, new Vector3(s * 0.1f, 0.5f, 0.05f),
                            new Vector3(0.03f, 0.2f, 0.03f), _palette.Get(new Color(0.85f, 0.7f, 0.45f)),
                            Quaternion.Euler(70f, s * 20f, 0f));
                    }

                    break;
                case 1:
                    var brass = _palette.Get(new Color(1f, 0.8f, 0.3f), true);
                    Shapes.Visual(PrimitiveType.Cylinder, "Tube", parent, new Vector3(0f, 0.15f, 0f),
                        new Vector3(0.08f, 0.28f, 0.08f), brass, Quaternion.Euler(90f, 0f, 0f));
                    Shapes.Visual(PrimitiveType.Cylinder, "Bell", parent, new Vector3(0f, 0.15f, 0.3f),
                        new Vector3(0.24f, 0.06f, 0.24f), brass, Quaternion.Euler(90f, 0f, 0f));
                    for (var v = -1; v <= 1; v++)
                    {
                        Shapes.Visual(PrimitiveType.Cylinder, "Valve", parent, new Vector3(0f, 0.24f, v * 0.06f),
                            new Vector3(0.04f, 0.06f, 0.04f), brass);
                    }

                    break;
                // Any number other than 0 or 1 builds a guitar.
                default:
                    var amber = _palette.Get(new Color(0.85f, 0.5f, 0.2f));
                    Shapes.Visual(PrimitiveType.Sphere, "Body", parent, new Vector3(0f, 0.08f, -0.12f),
                        new Vector3(0.36f, 0.12f, 0.36f), amber);
                    Shapes.Visual(PrimitiveType.Sphere, "Waist", parent, new Vector3(0f, 0.08f, 0.1f),
                        new Vector3(0.28f, 0.12f, 0.26f), amber);
                    Shapes.Visual(PrimitiveType.Cylinder, "Hole", parent, new Vector3(0f, 0.145f, -0.02f),
                        new Vector3(0.1f, 0.005f, 0.1f), _palette.Get(GreyboxPalette.Dark));
                    Shapes.Visual(PrimitiveType.Cube, "Neck", parent, new Vector3(0f, 0.1f, 0.42f),
                        new Vector3(0.07f, 0.04f, 0.5f), _palette.Get(new Color(0.45f, 0.28f, 0.16f)));
                    break;
            }
        }

        /// <summary>
        /// A pet shelter on the pen beside the farm's plot; once it is built, the
        /// pen joins the ring plots.
        /// </summary>
        private void BuildPetShelter()
        {
            var farm = _skillBuildings.Find(ShelterBeside);
            // Without a farm there is no pen to build on, so no shelter is made.
            if (farm == null)
            {
                return;
            }

            var lot = CityRings.PenBeside(_skillBuildings.PlotOf(farm, _rings));
            // If the shelter fails to build, its lot is left out of the ring plots.
            if (PetShelter.Build(_context, _root, At(lot.X, lot.Z), Facing(lot),
                    _root) == null)
            {
                return;
            }

            _ringPlots.Add(lot);
        }
    }
}
