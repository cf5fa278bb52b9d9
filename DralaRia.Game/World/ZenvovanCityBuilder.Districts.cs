/*
 * Holds the fixed layout of the island and the small helpers that build onto it. Static fields fix
 * each hub's position, most through OnRing, and tables such as PathTargets, Footprints and
 * GuidePlaces name the same hubs again with a radius, a half-width or a location id, so adding or
 * moving a hub means editing each table that lists it. Fields that read other fields, such as
 * PrizeYardAt and OldWestArrival, sit below the fields they read, because static initializers
 * within one file run in textual order. Most helper methods build into _root or a given parent,
 * and LampPost and Tree prefer an art piece but fall back to greybox primitives when none is
 * returned. The nested BuiltIsland keeps one island's data and a Taken list that IsFree reads and
 * Take appends to, so a placement check only sees spots taken before it.
 */
using System;
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Interaction;
using DralaRia.Game.PhysicsTools;
using DralaRia.Game.Player;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// The island. A ring of districts, each one a kind of place a small
    /// person already understands: a station, a playroom, a workshop, a café.
    /// </summary>
    public sealed partial class ZenvovanCityBuilder
    {
        private static readonly Vector3 OldWestCentre = new Vector3(0f, 0f, -2400f);
        /// <summary>
        /// Adds OldWestBuilder.ArrivalOffset to OldWestCentre, so moving the centre moves the
        /// arrival with it; this line must stay below OldWestCentre, or it would read a zero
        /// vector.
        /// </summary>
        private static readonly Vector3 OldWestArrival = OldWestCentre + OldWestBuilder.ArrivalOffset;
        private static readonly Color ChipGlow = new Color(0.35f, 0.75f, 1f);
        private static readonly Color BlueGear = new Color(0.25f, 0.5f, 1f);
        private static readonly Vector3 TaskSlot = new Vector3(0f, 0f, -4.6f);

        /// <summary>
        /// The anchor id matches the history museum entry in GuidePlaces; X and Z are given on
        /// their own, without a height.
        /// </summary>
        private static readonly MissionSpot MuseumCellar = new MissionSpot { Anchor = "location.history_museum", X = 6.8f, Z = -4.5f };

        /// <summary>What a buried count turns up.</summary>
        private static readonly string[] BuriedItems =
        {
            "coin", "key", "horseshoe", "ring", "bottle", "chest", "fossil", "spoon",
            "toy_car", "compass", "button", "bell",
        };

        private static readonly Vector3 BedSize = new Vector3(2.4f, 0.35f, 1.5f);
        /// <summary>
        /// Each of the three gates pairs a "ride." id with a "place." id and an integer: 40 here,
        /// 30 for the ferry and 40 for the tunnel.
        /// </summary>
        private static readonly RingGate TrainGate = new RingGate("ride.history.steam_train", "place.history_museum", 40);

        private static readonly RingGate FerryGate = new RingGate("ride.explorers.sailboat", "place.explorers_house", 30);

        private static readonly RingGate TunnelGate = new RingGate("ride.logic.tunnel_borer", "place.puzzle_workshop", 40);

        private static readonly Color Earth = new Color(0.45f, 0.32f, 0.2f);

        private static readonly Color Thatch = new Color(0.86f, 0.72f, 0.38f);

        private static readonly Color Mud = new Color(0.66f, 0.5f, 0.34f);
        private static readonly Color Limestone = new Color(0.93f, 0.86f, 0.7f);
        private static readonly Color Marble = new Color(0.94f, 0.93f, 0.9f);
        private static readonly Color RoofTile = new Color(0.78f, 0.36f, 0.22f);
        private static readonly Color Timber = new Color(0.55f, 0.36f, 0.2f);
        private static readonly Color Wheat = new Color(0.95f, 0.8f, 0.35f);
        private static readonly Color Granite = new Color(0.72f, 0.7f, 0.64f);
        private static readonly Color Whitewash = new Color(0.97f, 0.95f, 0.9f);
        private static readonly Color Brick = new Color(0.66f, 0.3f, 0.22f);
        private static readonly Color Slate = new Color(0.3f, 0.32f, 0.36f);
        private static readonly Color Coal = new Color(0.16f, 0.15f, 0.16f);
        private static readonly Color Sailcloth = new Color(0.96f, 0.93f, 0.84f);
        private static readonly Color Plaster = new Color(0.96f, 0.92f, 0.82f);
        private static readonly Color Bronze = new Color(0.8f, 0.6f, 0.3f);
        private static readonly Color Sandstone = new Color(0.86f, 0.62f, 0.44f);
        private static readonly Color Terracotta = new Color(0.78f, 0.42f, 0.28f);
        private static readonly Color Linen = new Color(0.97f, 0.97f, 0.95f);
        private static readonly Color MarsRed = new Color(0.72f, 0.38f, 0.22f);
        private static readonly Color GoldenStone = new Color(0.88f, 0.74f, 0.5f);
        private static readonly Color MoonGrey = new Color(0.6f, 0.6f, 0.62f);
        private static readonly Color Brass = new Color(0.9f, 0.7f, 0.3f);
        private static readonly Color Ivory = new Color(0.95f, 0.9f, 0.78f);
        private static readonly Color Iron = new Color(0.25f, 0.27f, 0.3f);
        private static readonly Color Snow = new Color(0.94f, 0.97f, 1f);
        private static readonly Color Glass = new Color(0.7f, 0.86f, 0.95f);

        /// <summary>
        /// The three era points lie on the negative z side: the arrival is 10 units nearer the
        /// origin than the machine (-72 against -82) and lifted 0.1, and the anchor sits 6 units
        /// off to negative x at -56.
        /// </summary>
        private static readonly Vector3 EraMachineAt = new Vector3(0f, 0f, -82f);
        private static readonly Vector3 EraArrivalAt = new Vector3(0f, 0.1f, -72f);
        private static readonly Vector3 EraAnchorAt = new Vector3(-6f, 0f, -56f);

        private static readonly Color Sand = new Color(0.96f, 0.86f, 0.6f);
        private static readonly Color SeaBlue = new Color(0.16f, 0.62f, 0.86f);

        /// <summary>
        /// The six inner hubs share 42 as OnRing's first argument and step the second by 60, from
        /// 30 to 330.
        /// </summary>
        private static readonly Vector3 LogicWorkshopAt = OnRing(42f, 30f);
        private static readonly Vector3 MemoryLabAt = OnRing(42f, 90f);
        private static readonly Vector3 EnglishCafeAt = OnRing(42f, 150f);
        private static readonly Vector3 LibraryAt = OnRing(42f, 210f);
        private static readonly Vector3 MentalGymAt = OnRing(42f, 270f);
        private static readonly Vector3 MathsAcademyAt = OnRing(42f, 330f);
        /// <summary>
        /// The outer hubs step the second argument by 30, from 15 to 345; ParkAt (78) and
        /// PowerDistrictAt (80) use a larger first argument than the 74 shared by the rest.
        /// </summary>
        private static readonly Vector3 TowerAt = OnRing(74f, 15f);
        private static readonly Vector3 ScienceLabAt = OnRing(74f, 45f);
        private static readonly Vector3 HawkinsCentreAt = OnRing(74f, 75f);
        private static readonly Vector3 ZennebexInstituteAt = OnRing(74f, 105f);
        private static readonly Vector3 ParkAt = OnRing(78f, 135f);
        private static readonly Vector3 ArtStudioAt = OnRing(74f, 165f);
        private static readonly Vector3 GarageAt = OnRing(74f, 195f);
        /// <summary>
        /// Keeps the garage's z, moves 46.5 units toward negative x and forces the height to 0,
        /// whatever height GarageAt has.
        /// </summary>
        private static readonly Vector3 HelipadAt = new Vector3(GarageAt.x - 46.5f, 0f, GarageAt.z);
        private static readonly Vector3 ExplorersHouseAt = OnRing(74f, 225f);
        private static readonly Vector3 MusicHouseAt = OnRing(74f, 255f);
        private static readonly Vector3 PowerDistrictAt = OnRing(80f, 285f);
        private static readonly Vector3 HistoryMuseumAt = OnRing(74f, 315f);
        private static readonly Vector3 TimeMachineAt = OnRing(74f, 345f);
        /// <summary>
        /// PlaygroundAt and FunParkAt use their own first arguments, 58 and 54, and appear in
        /// Footprints but not in PathTargets or GuidePlaces.
        /// </summary>
        private static readonly Vector3 PlaygroundAt = OnRing(58f, 240f);
        /// <summary>
        /// The offset (-15, 0, -1.5) is turned by FacingPlaza(GarageAt) before it is added, so the
        /// yard keeps its place beside the garage when the garage moves; it must stay below
        /// GarageAt.
        /// </summary>
        private static readonly Vector3 PrizeYardAt = GarageAt + FacingPlaza(GarageAt) * new Vector3(-15f, 0f, -1.5f);
        private static readonly Vector3 FunParkAt = OnRing(54f, 300f);

        /// <summary>Every hub and the radius of its paved ground.</summary>
        private static readonly (Vector3 At, float Radius)[] PathTargets =
        {
            (LogicWorkshopAt, 5f), (MemoryLabAt, 5.5f), (EnglishCafeAt, 4.5f), (LibraryAt, 5f),
            (MentalGymAt, 5f), (MathsAcademyAt, 5f), (TowerAt, 4f), (ScienceLabAt, 5f),
            (HawkinsCentreAt, 5.5f), (ZennebexInstituteAt, 5.5f), (ParkAt, 15f), (ArtStudioAt, 5f),
            (GarageAt, 4.5f), (ExplorersHouseAt, 5f), (MusicHouseAt, 4.5f),
            (PowerDistrictAt, 12.5f), (HistoryMuseumAt, 5.5f), (TimeMachineAt, 5.5f),
        };

        // === Every walking place, and the half-width of the ground it lays under ===

        private static readonly (Vector3 At, float Half)[] Footprints =
        {
            (LogicWorkshopAt, 12f), (MemoryLabAt, 11f), (EnglishCafeAt, 14f), (LibraryAt, 11f),
            (MentalGymAt, 11f), (MathsAcademyAt, 14f), (TowerAt, 9f), (ScienceLabAt, 11f),
            (HawkinsCentreAt, 12f), (ZennebexInstituteAt, 13f), (ParkAt, 19f), (ArtStudioAt, 11f),
            (GarageAt, 18f), (ExplorersHouseAt, 12f), (MusicHouseAt, 12f),
            (PowerDistrictAt, 24f), (HistoryMuseumAt, 12f), (TimeMachineAt, 10f), (PlaygroundAt, 11f), (FunParkAt, 10f), (PrizeYardAt, 13f),
            (PrizeBackYard(-30f, -15f), 12f), (PrizeBackYard(-15f, -15f), 12f), (PrizeBackYard(0f, -15f), 12f),
            (PrizeBackYard(15f, -15f), 12f), (PrizeBackYard(30f, -15f), 12f), (PrizeBackYard(44f, -15f), 12f),
            (PrizeBackYard(17f, -3f), 7f), (PrizeBackYard(26f, -3f), 5f), (PrizeBackYard(12f, 6f), 8f),
            (PrizeBackYard(20f, 6f), 8f), (PrizeBackYard(-25f, -5f), 8f), (PrizeBackYard(-14.5f, 17.9f), 14f),
            (PrizeBackYard(15f, 15f), 9f), (PrizeBackYard(-38f, -8f), 6f),
            (PrizeBackYard(-31.8f, -3f), 3f),
            (PrizeBackYard(-54f, 1f), 9f), (PrizeBackYard(-56f, 13.5f), 9f), (PrizeBackYard(50.5f, -1f), 8f), (PrizeBackYard(55f, 19.5f), 8f),
            (PrizeBackYard(70f, 19.5f), 9f), (PrizeBackYard(56f, 11f), 7f), (PrizeBackYard(68f, 11f), 7f), (PrizeBackYard(60f, 4.5f), 7f),
            (PrizeBackYard(-41f, 27f), 8.5f), (PrizeBackYard(83f, 40f), 10f), (PrizeBackYard(78f, 26f), 6f), (PrizeBackYard(21.5f, 21f), 5f),
            (PrizeBackYard(-16.5f, 30f), 5f),
        };

        // === Every battery on the map ===

        private static readonly Vector3[] BatterySpots =
        {
            ParkAt + OnRing(19f, 160f) + Vector3.up * 0.35f,
            GarageAt + OnRing(9f, 150f) + Vector3.up * 0.35f,
            TowerAt + OnRing(9f, 60f) + Vector3.up * 0.35f,
        };

        /// <summary>
        /// Three spots built like BatterySpots, a hub plus an OnRing offset, but lifted 0.4 rather
        /// than 0.35.
        /// </summary>
        private static readonly Vector3[] InstrumentSpots =
        {
            ParkAt + OnRing(19f, 100f) + Vector3.up * 0.4f,
            GarageAt + OnRing(9f, 240f) + Vector3.up * 0.4f,
            PlaygroundAt + OnRing(9f, 300f) + Vector3.up * 0.4f,
        };

        /// <summary>
        /// Steps 6.5 units back along the line from TimeMachineAt toward the world origin and lifts
        /// 0.1; a machine 74 units out on flat ground gives an arrival 67.5 units out.
        /// </summary>
        private static readonly Vector3 TimeMachineArrival = TimeMachineAt - TimeMachineAt.normalized * 6.5f + Vector3.up * 0.1f;

        /// <summary>Every place and where it stands.</summary>
        private static readonly (string WorldId, Vector3 At)[] GuidePlaces =
        {
            ("location.puzzle_workshop", LogicWorkshopAt), ("location.memory_lab", MemoryLabAt), ("location.english_cafe", EnglishCafeAt),
            ("location.library", LibraryAt), ("location.mental_gym", MentalGymAt), ("location.academy", MathsAcademyAt),
            ("location.tower", TowerAt), ("location.science_lab", ScienceLabAt),
            ("location.hawkins_centre", HawkinsCentreAt), ("location.zennebex_institute", ZennebexInstituteAt),
            ("location.park", ParkAt), ("location.art_studio", ArtStudioAt), ("location.garage", GarageAt),
            ("location.explorers_house", ExplorersHouseAt), ("location.music_house", MusicHouseAt),
            ("location.power_district", PowerDistrictAt), ("location.history_museum", HistoryMuseumAt),
            ("location.time_machine", TimeMachineAt),
        };

        /// <summary>
        /// The first five rows keep Reach 6.5 and Count 9 while Angle steps by -3.4 from -8 to
        /// -21.6; the next three keep that step but shrink Reach and Count, down to 2 at -31.8.
        /// </summary>
        private static readonly (float Angle, float Reach, int Count)[] SmallRows =
        {
            (-8f, 6.5f, 9), (-11.4f, 6.5f, 9), (-14.8f, 6.5f, 9), (-18.2f, 6.5f, 9), (-21.6f, 6.5f, 9),
            (-25f, 2.3f, 7), (-28.4f, 0.2f, 5), (-31.8f, -2f, 2),
            (50.5f, 6.5f, 8),
        };

        /// <summary>
        /// Same (Angle, Reach, Count) shape as SmallRows, but the entries are scattered rather than
        /// stepped, with counts from 2 to 24.
        /// </summary>
        private static readonly (float Angle, float Reach, int Count)[] LargeRows =
        {
            (-4.5f, -9f, 18), (-34.5f, -15f, 24), (-13.5f, -21f, 10), (9f, -3f, 7), (9f, 3f, 5), (9f, 9f, 5),
            (-23.5f, 12f, 7), (-23.5f, 18f, 7), (-20.5f, 24f, 6), (9f, 15f, 5),
            (-41f, -8f, 3), (-58f, -2f, 4), (-59f, 4f, 4), (-62f, 10f, 5), (-55f, 16f, 2),
            (49f, 19.5f, 11), (51f, 11f, 8), (54f, 4.5f, 5),
            (-47f, 27f, 5), (78f, 38.5f, 5), (77.5f, 44.5f, 5), (78f, 32f, 4), (18.5f, 21f, 3), (74.5f, 25.5f, 3), (-19.5f, 30f, 3),
        };

        private static readonly Color MusicPink = new Color(1f, 0.45f, 0.7f);

        /// <summary>
        /// Three colours: a yellow, a cyan and a pink.
        /// </summary>
        private static readonly Color[] SecretColours =
        {
            new Color(1f, 0.85f, 0.25f), new Color(0.35f, 0.9f, 1f), new Color(1f, 0.45f, 0.8f),
        };

        private static readonly Color LandmarkBoard = new Color(0.12f, 0.3f, 0.55f);

        private static readonly Vector3 ShowcaseStage = new Vector3(5f, 0.16f, 2.8f);

        /// <summary>A pitch is marked on the ground.</summary>
        private static readonly Color PitchGreen = new Color(0.4f, 0.72f, 0.34f);

        /// <summary>
        /// Each channel is about 0.06 above PitchGreen, so stripes read only slightly lighter than
        /// the pitch.
        /// </summary>
        private static readonly Color PitchStripe = new Color(0.46f, 0.78f, 0.38f);

        private static readonly Color Clay = new Color(0.82f, 0.46f, 0.34f);

        /// <summary>
        /// Each entry pairs a pier id with a harbour activity id, a name key and a marker colour;
        /// the three entries share suffixes (math, compare, true_false).
        /// </summary>
        private static readonly (string Id, string ActivityId, string NameKey, Color Colour)[] FishingSpots =
        {
            ("activity.pier.math", "activity.harbour.fish_math", "fish.spot.math", new Color(1f, 0.6f, 0.2f)),
            ("activity.pier.compare", "activity.harbour.fish_compare", "fish.spot.compare", new Color(0.36f, 0.55f, 0.93f)),
            ("activity.pier.true_false", "activity.harbour.fish_true_false", "fish.spot.true_false", new Color(0.3f, 0.78f, 0.45f)),
        };

        /// <summary>
        /// Interiors are built around this point, far from the ring hubs and from OldWestCentre at
        /// z -2400.
        /// </summary>
        private static readonly Vector3 InteriorsOrigin = new Vector3(-1800f, 0f, -4400f);

        /// <summary>
        /// The home room sits 180 units further along negative z from InteriorsOrigin.
        /// </summary>
        private static readonly Vector3 HomeRoomAt = InteriorsOrigin + new Vector3(0f, 0f, -180f);

        /// <summary>The stations of the city train.</summary>
        private static readonly Color[] StationColors =
        {
            new Color(0.35f, 0.6f, 0.95f),
            new Color(0.95f, 0.45f, 0.4f), new Color(0.4f, 0.8f, 0.5f),
            new Color(1f, 0.6f, 0.25f), new Color(0.6f, 0.45f, 0.95f),
            new Color(0.3f, 0.75f, 0.8f), new Color(0.95f, 0.5f, 0.75f),
            new Color(0.85f, 0.7f, 0.25f),
        };

        /// <summary>
        /// Builds a landmark at the position, turned to face the world origin on the horizontal
        /// plane, and names it with the text looked up from the style's NameKey.
        /// </summary>
        private Transform Building(Vector3 position, LandmarkStyle style)
        {
            // Negating the position points back at the origin, and zeroing y keeps the building
            // upright; at (10, 0, 0) the facing is (-10, 0, 0), so the front looks along negative
            // x.
            Vector3 facing = -position;
            facing.y = 0f;
            return _landmarks.Build(_root, position, Quaternion.LookRotation(facing.normalized), style, _context.Text.Get(style.NameKey));
        }

        private void Activity(Transform parent, string activityId, string nameKey, Vector3 localPosition, Color color)
        {
            // Every activity spot built here uses the same "prompt.activity" prompt key.
            ActivitySpot.Create(_context, parent, activityId, nameKey, localPosition, color, "prompt.activity");
        }

        private void Discovery(Transform parent, string locationId, string nameKey, Vector3 localPosition, Vector3 size)
        {
            // The group's name carries the location id, e.g. "Discovery_location.park", so zones
            // can be told apart in the hierarchy.
            GameObject zone = Shapes.Group("Discovery_" + locationId, parent, localPosition, null);
            // The collider is added first, so the object already carries one when
            // DiscoveryZone.Init is called with the size.
            zone.AddComponent<BoxCollider>();
            zone.AddComponent<DiscoveryZone>().Init(_context, locationId, nameKey, size);
        }

        /// <summary>
        /// Builds a loose physics object under _root: a coloured primitive with a Rigidbody of the
        /// given mass, fixed damping and friction, and a Grabbable carrying the id.
        /// </summary>
        private GameObject Prop(PrimitiveType type, string name, Vector3 worldPosition, Vector3 scale, Color color, float mass, float bounciness, string id)
        {
            GameObject prop = Shapes.Solid(type, name, _root, worldPosition, scale, _palette.Get(color, false), null);
            Rigidbody body = prop.AddComponent<Rigidbody>();
            body.mass = mass;
            // Interpolation smooths the drawn position between physics steps, so a carried or
            // rolling prop does not stutter.
            body.interpolation = RigidbodyInterpolation.Interpolate;
            PhysicsCompat.SetDamping(body, 0.05f, 0.3f);
            // The last flag is true only when bounciness is above 0.5: 0.6 sets it, while 0.5 does
            // not.
            PhysicsCompat.SetSurface(prop.GetComponent<Collider>(), 0.55f, bounciness, false, bounciness > 0.5f);
            prop.AddComponent<Grabbable>().Init(id, false);
            return prop;
        }

        /// <summary>
        /// Returns the lamp's point light, whether the lamp came from an art piece or from the
        /// greybox fallback.
        /// </summary>
        private Light LampPost(Transform parent, Vector3 localPosition)
        {
            Vector3 flat = new Vector3(localPosition.x, 0f, localPosition.z);
            // Passes the direction back toward the parent's origin on the horizontal plane; within
            // 0.1 units of that origin, where the direction would be near zero, it uses
            // Vector3.forward.
            ArtPiece piece = StreetLamp(parent, localPosition, flat.sqrMagnitude > 0.01f ? -flat : Vector3.forward);
            if (piece != null)
            {
                Light light = new GameObject("Light").AddComponent<Light>();
                light.transform.SetParent(piece.Root, false);
                // Hangs the light at the arm's end, lowered by 6% of the piece's local height, so
                // it sits just under the lamp head.
                light.transform.localPosition = ArmEnd(piece) - Vector3.up * piece.LocalSize.y * 0.06f;
                light.type = LightType.Point;
                light.range = 10f;
                light.intensity = 1.2f;
                light.color = new Color(1f, 0.85f, 0.6f);
                return light;
            }

            // Greybox fallback: a dark pole and a glowing bulb at TubeHeight, with a light at 3.3
            // whose range is 9 rather than the art lamp's 10.
            Transform lamp = Shapes.Group("Lamp", parent, localPosition, null).transform;
            Shapes.Solid(PrimitiveType.Cylinder, "Pole", lamp, new Vector3(0f, 1.6f, 0f), new Vector3(0.22f, 1.6f, 0.22f), _palette.Get(GreyboxPalette.Dark, false), null);
            Shapes.Visual(PrimitiveType.Sphere, "Bulb", lamp, new Vector3(0f, TubeHeight, 0f), Vector3.one * 0.6f, _palette.Get(new Color(1f, 0.9f, 0.6f), true), null);
            Light glow = new GameObject("Light").AddComponent<Light>();
            glow.transform.SetParent(lamp, false);
            glow.transform.localPosition = new Vector3(0f, 3.3f, 0f);
            glow.type = LightType.Point;
            glow.range = 9f;
            glow.intensity = 1.2f;
            glow.color = new Color(1f, 0.85f, 0.6f);
            return glow;
        }

        private void Bench(Transform parent, Vector3 localPosition, Quaternion rotation)
        {
            // Hands the bench straight to _furniture.
            _furniture.Bench(parent, localPosition, rotation);
        }

        private void Tree(Vector3 position, float scale = 1f)
        {
            int seed = Seed(position);
            // The seed picks the tree and its turn, so a tree at the same position comes back the
            // same on every build; seed 10 gives 470 % 360 = 110 degrees.
            ArtPiece piece = _art.Spawn(_art.Pick("trees", seed), _root, position, seed * 47 % 360, ArtCollision.Tree, scale);
            if (piece != null)
            {
                // Only art-piece trees are registered with _wind; the greybox fallback below is
                // not.
                _wind.Add(piece.Visual, 1.4f, 1.1f);
                return;
            }

            Transform tree = Shapes.Group("Tree", _root, position, null).transform;
            // Scaling the group scales trunk and crown together, so scale 2 doubles the whole
            // tree.
            tree.localScale = Vector3.one * scale;
            Shapes.Solid(PrimitiveType.Cylinder, "Trunk", tree, new Vector3(0f, 1.2f, 0f), new Vector3(0.5f, 1.2f, 0.5f), _palette.Get(GreyboxPalette.Wood, false), null);
            Shapes.Solid(PrimitiveType.Sphere, "Crown", tree, new Vector3(0f, 3.3f, 0f), new Vector3(3f, 2.8f, 3f), _palette.Get(GreyboxPalette.Leaves, false), null);
        }

        /// <summary>
        /// Adds a box collider under _root named "WorldBounds", with no visible mesh.
        /// </summary>
        private void InvisibleWall(Vector3 position, Vector3 size)
        {
            GameObject wall = new GameObject("WorldBounds");
            wall.transform.SetParent(_root, false);
            wall.transform.localPosition = position;
            wall.AddComponent<BoxCollider>().size = size;
            // NoGrip is added to every wall built here, alongside its collider.
            wall.AddComponent<NoGrip>();
        }

        private DralaRia.Content.ArchipelagoCatalog LoadCatalog(string json)
        {
            // Loads the catalog against this builder's _island.
            return ArchipelagoLoader.Load(json, _island);
        }

        /// <summary>The ground's point at (i, j), lifted straight off its heights.</summary>
        private static Vector3 CrownAt(int i, int j, Vector3 origin, float[,] heights)
        {
            // Grid points are 3 units apart and take their height from the array: (2, 5) lands at
            // origin.x + 6, origin.z + 15, at height heights[2, 5].
            return new Vector3(origin.x + i * 3f, heights[i, j], origin.z + j * 3f);
        }

        private static void TurnedBox(MeshBoxes part, Vector3 local, Vector3 size, Vector3 middle, Quaternion turn)
        {
            // Turns the local offset before adding it to middle, so parts keep their layout when
            // the whole turns; a 90 degree turn about y moves local (1, 0, 0) to (0, 0, -1), so a
            // middle of (5, 0, 5) puts the box at (5, 0, 4).
            part.Box(middle + turn * local, turn, size);
        }

        /// <summary>
        /// Whether <paramref name="spot"/> lies on a road or too near the coast.
        /// </summary>
        /// <param name="spot">A world position - its height does not matter here.</param>
        private bool OffMap(Vector3 spot)
        {
            // Only x and z are tested; a spot is off the map when it is on a road (with the 1
            // passed as a margin) or when its measure passes Coast minus CoastMargin, so with
            // Coast 100 and a margin of 5, a measure of 96 is off.
            return _rings.OnRoad(spot.x, spot.z, 1d) || IslandLayout.Measure(spot.x, spot.z) > _island.Coast - CoastMargin;
        }

        private sealed partial class BuiltIsland
        {
            /// <summary>
            /// Holds one island's data, shape and built meshes, plus ToCity, the direction that
            /// Towards turns.
            /// </summary>
            public ArchipelagoIsland Data;
            public IslandShape Shape;
            public Transform Root;
            public Vector3 Centre;
            public Mesh GroundMesh;
            public Mesh ColliderMesh;
            public Vector3 ToCity;

            public string Theme
            {
                get { return Data.Theme; }
            }

            public float Coast
            {
                get { return Data.Coast; }
            }

            public Vector3 Towards(float degrees)
            {
                // Turns ToCity about the vertical axis by -degrees; with ToCity (0, 0, 1), 90
                // degrees gives (-1, 0, 0).
                return Quaternion.Euler(0f, -degrees, 0f) * ToCity;
            }

            public Vector3 At(float degrees, float share)
            {
                // Share scales the coast distance handed to Shape.PointAt: 0.5 asks for a point
                // half the coast distance out, in the direction Towards(degrees) from Centre.
                return Shape.PointAt(Centre + Towards(degrees), Coast * share);
            }

            public bool IsFree(Vector3 spot, float radius)
            {
                foreach ((Vector3 place, float reach) in Taken)
                {
                    // Two circles overlap when the distance between them is less than the sum of
                    // their radii; radii 3 and 4 block any spot nearer than 7 (squared, 49), and
                    // squared lengths are compared so no root is taken.
                    if (Flat(spot - place).sqrMagnitude < (radius + reach) * (radius + reach))
                        return false;
                }
                return true;
            }

            public void Take(Vector3 spot, float radius)
            {
                // Appends without checking for overlap or duplicates; callers ask IsFree first,
                // and every later IsFree call tests against this spot.
                Taken.Add((spot, radius));
            }
        }
    }
}
