/*
 * Builds the city's sky and decorative scenery from primitive shapes. It adds a day cycle driven
 * by the sun light, dresses showcase stages and their signs, and strips the working behaviours
 * from rides so only their geometry is left. It also builds six kids' landmark buildings. Each
 * landmark method follows the same path: it fills in a LandmarkStyle, passes it to Building to get
 * the root transform, and parents decorative props to that root, some of them moved by a Spinner.
 * It then calls Interior and Discovery on that root. Materials all come from the shared _palette,
 * and parts are placed in the root's local space, with +z as the front.
 */
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Interaction;
using DralaRia.Game.Sky;
using DralaRia.Game.UI;
using DralaRia.Game.Vehicles;
using UnityEngine;

namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        // --- Sky -----------------------------------------------------------

        private void BuildSky(Light sun)
        {
            // Keeps the sun for the rest of the builder, then hangs a "Sky" group off _root at the
            // origin and hands the same light and the shared context to its DayCycle.
            _sun = sun;
            _dayCycle = Shapes.Group("Sky", _root, Vector3.zero).AddComponent<DayCycle>();
            _dayCycle.Init(_context, sun);
        }

        /// <summary>
        /// Dresses the showcase platform like a game stage: a dark deck,
        /// a light trim line, a top face and a string of marquee lights
        /// around the edge.
        /// </summary>
        private void Stage(Transform stage, Color colour, float side)
        {
            // The deck is the stage colour moved 35% of the way toward the palette's dark shade.
            Color deck = Color.Lerp(colour, GreyboxPalette.Dark, 0.35f);
            // The box is centred at half the stage height with the full stage size, so its top
            // lies at ShowcaseStage.y, where the trim and top faces are stacked.
            Shapes.Bevel("Stage", stage, new Vector3(0f, ShowcaseStage.y / 2f, 0f),
                          ShowcaseStage, 0.06f, _palette.Get(deck, false), true);
            // One single inner trim line and a top face, not a raised
            // "frame", so the level reads flat like the others.
            Shapes.Visual(PrimitiveType.Cube, "Trim", stage,
                           new Vector3(0f, ShowcaseStage.y + 0.005f, 0f),
                           new Vector3(ShowcaseStage.x - 0.3f, 0.01f, ShowcaseStage.z - 0.3f),
                           _palette.Get(Color.Lerp(colour, Color.white, 0.75f), false));
            // The top is 0.005 above the trim and inset 0.5 in total against the trim's 0.3. That
            // leaves a trim band 0.1 wide showing on each edge (0.25 − 0.15 per side).
            Shapes.Visual(PrimitiveType.Cube, "Top", stage,
                           new Vector3(0f, ShowcaseStage.y + 0.01f, 0f),
                           new Vector3(ShowcaseStage.x - 0.5f, 0.01f, ShowcaseStage.z - 0.5f),
                           _palette.Get(colour, false));

            // The bulbs alternate between these two materials by the parity of a running count.
            Material bulb      = _palette.Get(new Color(1f, 0.85f, 0.35f), true);
            Material alternate = _palette.Get(Color.Lerp(colour, Color.white, 0.4f), true);
            // The bulb ring sits 0.12 inside the stage edges.
            float halfX        = ShowcaseStage.x / 2f - 0.12f;
            float halfZ        = ShowcaseStage.z / 2f - 0.12f;
            int count = 0;
            // The long edges step by a fifth of halfX from −halfX to +halfX, giving 11 positions.
            // The +0.01 slack lets the last step reach +halfX despite float drift. Each position
            // gets a bulb on both the front and back edges, 22 in all, including the four corners.
            for (float x = -halfX; x <= halfX + 0.01f; x += halfX / 5f)
            {
                // side2 takes only −1 and +1, mirroring each bulb onto the opposite edge.
                for (int side2 = -1; side2 <= 1; side2 += 2)
                {
                    Shapes.Visual(PrimitiveType.Sphere, "Bulb", stage,
                                   new Vector3(x, ShowcaseStage.y + 0.04f, side2 * halfZ),
                                   Vector3.one * 0.11f, count++ % 2 == 0 ? bulb : alternate);
                }
            }
            // The short edges start one step in and stop before the far end, so the corners are
            // not doubled. With a step of 0.4·halfZ this gives z = −0.6, −0.2, 0.2 and 0.6 times
            // halfZ, making 8 more bulbs. count carries on from the first loop, so the alternation
            // runs on around the ring.
            for (float z = -halfZ + halfZ / 2.5f; z < halfZ - 0.01f; z += halfZ / 2.5f)
            {
                for (int side2 = -1; side2 <= 1; side2 += 2)
                {
                    Shapes.Visual(PrimitiveType.Sphere, "Bulb", stage,
                                   new Vector3(side2 * halfX, ShowcaseStage.y + 0.04f, z),
                                   Vector3.one * 0.11f, count++ % 2 == 0 ? bulb : alternate);
                }
            }
        }

        private void ShowcaseSign(Transform parent, Vector3 at, string name, int mission)
        {
            // Every part below is local to this group, which sits at the given point.
            Transform sign     = Shapes.Group("Sign", parent, at).transform;
            Material  metal    = _palette.Get(GreyboxPalette.Wood);
            for (int side = -1; side <= 1; side += 2)
            {
                // There are two posts, one at each side, offset by PlatformRise along x. The
                // Cylinder y scale of 0.7 makes each 1.4 tall, standing from the ground.
                Shapes.Solid(PrimitiveType.Cylinder, "Post", sign,
                              new Vector3(side * PlatformRise, 0.7f, 0f),
                              new Vector3(0.08f, 0.7f, 0.08f), metal);
            }
            Shapes.Bevel("Board", sign, new Vector3(0f, 1.45f, 0f),
                          new Vector3(1.5f, 0.75f, 0.08f), 0.04f,
                          _palette.Get(new Color(1f, 0.82f, 0.25f), false), false);
            // The cream panel is 0.045 in front of the board's centre and 0.14 smaller each way,
            // so the yellow board shows as a frame around it.
            Shapes.Visual(PrimitiveType.Cube, "Panel", sign, new Vector3(0f, 1.45f, 0.045f),
                           new Vector3(1.36f, 0.61f, 0.01f), _palette.Get(new Color(0.99f, 0.97f, 0.9f)));
            // The place name sits in the upper part of the panel, and the mission text below it
            // slightly lower and smaller.
            Shapes.Label(name, sign, new Vector3(0f, 1.58f, 0.055f), 0.1f,
                          GreyboxPalette.Dark, true, _context.Fonts.Heavy);
            // The mission that opens this stage, printed on the board.
            Shapes.Label(_context.Text.Format("showcase.sign", mission), sign,
                          new Vector3(0.08f, 1.34f, 0.055f), 0.065f,
                          new Color(0.75f, 0.2f, 0.15f), true, _context.Fonts.Heavy);
            // A brass padlock on the board:
            Material brass = _palette.Get(new Color(0.85f, 0.65f, 0.2f), false);
            Shapes.Visual(PrimitiveType.Cube, "Lock", sign,
                           new Vector3(-0.56f, 1.30f, 0.07f),
                           new Vector3(0.16f, 0.13f, 0.04f), brass);
            // The 90° turn about x lays the thin cylinder's axis along z, so the disc faces out
            // from the board above the lock body.
            Shapes.Visual(PrimitiveType.Cylinder, "Shackle", sign,
                           new Vector3(-0.56f, 1.39f, 0.07f),
                           new Vector3(0.11f, 0.02f, 0.11f), _palette.Get(GreyboxPalette.Stone),
                           Quaternion.Euler(90f, 0f, 0f));
            // Runs last, after every part of the sign exists, so all of them are handed to the
            // combine in one call.
            Batching.Combine(sign.gameObject);
        }

        /// <summary>Strips physics, sound, interaction and vehicle
        /// behaviours from a ride, leaving its geometry.</summary>
        private static void Park(Transform ride)
        {
            // The true argument includes inactive children, and the ride's own transform is in the
            // list too.
            foreach (Transform part in ride.GetComponentsInChildren<Transform>(true))
            {
                Component[] components = part.GetComponents<Component>();
                // Walks each array backwards, so later-added components go before earlier ones
                // they may rely on.
                for (int i = components.Length - 1; i >= 0; i--)
                {
                    Component component = components[i];
                    // Rigidbody, AudioSource and any IInteractable are always removed. Any other
                    // component is kept unless it is a Behaviour from the vehicle or sound
                    // namespaces. Transforms and other non-Behaviour components such as renderers
                    // stay.
                    if (!(component is Rigidbody or AudioSource or IInteractable))
                    {
                        // Of the other behaviours, only vehicle and sound works go.
                        if (!(component is Behaviour behaviour) || !IsVehicleWorks(behaviour)) continue;
                    }
                    // DestroyImmediate removes the component at once, rather than at the end of
                    // the frame.
                    Object.DestroyImmediate(component);
                }
            }
        }

        private static bool IsVehicleWorks(Behaviour behaviour)
        {
            // A type in the global namespace has a null namespace. It becomes an empty string here
            // and so matches neither prefix.
            string ns = behaviour.GetType().Namespace ?? string.Empty;
            // Prefix matching with ordinal comparison also takes in nested namespaces under these
            // two roots.
            return ns.StartsWith("DralaRia.Game.Vehicles", System.StringComparison.Ordinal)
                || ns.StartsWith("DralaRia.Game.Sounds", System.StringComparison.Ordinal);
        }

        // ------------------------------------------------------------------
        // Kids' landmarks.
        // ------------------------------------------------------------------

        /// <summary>Mental Gym: a spinning brain on a bar and a traffic light by the door.</summary>
        private void BuildMentalGym(Vector3 position)
        {
            // The width comes from PitchWidth, while height and depth are fixed at 7 and 9.
            var size = new Vector3(PitchWidth, 7f, 9f);
            var style = new LandmarkStyle { Name = "MentalGym", NameKey = "place.mental_gym", Size = size,
                Wall = new Color(0.55f, 0.85f, 0.72f), Trim = new Color(0.2f, 0.45f, 0.4f), Roof = new Color(0.25f, 0.6f, 0.55f), Accent = new Color(1f, 0.45f, 0.5f),
                RoofShape = RoofShape.Flat, Lit = true, Door = true, WindowRows = 1 };
            // Building returns the landmark's root, and every prop below is parented to it in
            // local space.
            Transform gym = Building(position, style);
            // This is half the depth. A prop at fascia + n sits n units in front of the z = size.z
            // / 2 plane.
            float fascia = size.z / 2f;

            // The brain group floats 1.4 above the roof height (size.y), and its Spinner is set to
            // 18 on y.
            Transform brain = Shapes.Group("BrainBell", gym, new Vector3(0f, size.y + 1.4f, 0f)).transform;
            // Turned 90° about z, the cylinder lies along x. A Unity cylinder is 2 units tall, so
            // a y scale of 2.6 makes the bar 5.2 long, ending at x = ±2.6, where the lobes sit.
            Shapes.Visual(PrimitiveType.Cylinder, "Bar", brain, Vector3.zero,
                new Vector3(0.35f, 2.6f, 0.35f), _palette.Get(GreyboxPalette.Stone),
                Quaternion.Euler(0f, 0f, 90f));
            Material pink = _palette.Get(new Color(1f, 0.6f, 0.72f));
            // The loops make 2 sides × 3 lobes, giving six spheres. Their y alternates 0, 0.35, 0
            // and their z runs −0.5, 0, 0.5 at each end of the bar.
            for (int side = -1; side <= 1; side += 2)
            for (int lobe = 0; lobe < 3; lobe++)
                Shapes.Visual(PrimitiveType.Sphere, "Lobe", brain,
                    new Vector3(side * 2.6f, (lobe % 2) * 0.35f, -0.5f + lobe * 0.5f),
                    new Vector3(1.2f, 1.1f, 1.2f), pink, null, true);
            brain.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0f, 18f, 0f);

            // The traffic light stands 1.2 in from the left edge and 1.8 in front of the front
            // face.
            Transform light = Shapes.Group("TrafficLight", gym,
                new Vector3(-size.x / 2f + 1.2f, 0f, fascia + 1.8f)).transform;
            // The pole reaches to 2.6 and the box spans 2.1 to 3.9. The lamps at 3.55, 3.0 and
            // 2.45 show red at the top, then amber, then green. At z 0.24, each 0.4 sphere stands
            // out from the box front at 0.25.
            Shapes.Solid(PrimitiveType.Cylinder, "Pole", light, new Vector3(0f, 1.3f, 0f),
                new Vector3(0.18f, 1.3f, 0.18f), _palette.Get(GreyboxPalette.Dark));
            Shapes.Bevel("Box", light, new Vector3(0f, 3f, 0f), new Vector3(0.7f, 1.8f, 0.5f), 0.08f,
                _palette.Get(GreyboxPalette.Dark), false);
            var glow = new[] { new Color(1f, 0.3f, 0.25f), new Color(1f, 0.8f, 0.2f), new Color(0.35f, 0.95f, 0.45f) };
            for (int i = 0; i < 3; i++)
                Shapes.Visual(PrimitiveType.Sphere, "Lamp" + i, light,
                    new Vector3(0f, 3.55f - i * 0.55f, 0.24f), Vector3.one * 0.4f, _palette.Get(glow[i], true));

            // Interior and Discovery both take the same root. The discovery volume is centred 4 in
            // front of the face, and at size.x + 6 it reaches 3 past each side.
            Interior(gym, size, style);
            Discovery(gym, "location.mental_gym", "place.mental_gym",
                new Vector3(0f, 0f, fascia + 4f), new Vector3(size.x + 6f, 4f, 9f));
        }

        /// <summary>Library: giant book spines by the door and an open book on a stand.</summary>
        private void BuildLibrary(Vector3 position)
        {
            var size = new Vector3(12f, 8f, 9f);
            var style = new LandmarkStyle { Name = "Library", NameKey = "place.library", Size = size,
                Wall = new Color(0.95f, 0.88f, 0.74f), Trim = new Color(0.5f, 0.3f, 0.2f), Roof = new Color(0.65f, 0.3f, 0.28f), Accent = new Color(0.3f, 0.5f, 0.85f),
                RoofShape = RoofShape.Gable, Lit = true, Door = true, WindowRows = 1,
                KeepClear = new Rect(2.4f, 0f, 3.6f, 5f) };
            Transform library = Building(position, style);
            float fascia = size.z / 2f;
            var spines = new[] { new Color(0.85f, 0.3f, 0.3f), new Color(0.3f, 0.55f, 0.9f),
                                  new Color(1f, 0.78f, 0.25f), new Color(0.4f, 0.75f, 0.45f) };
            for (int i = 0; i < spines.Length; i++)
            {
                // Heights alternate between 3.2 and 3.8, and y = h/2 + 0.15 stands each book 0.15
                // off the ground. Only the fourth (i == 3) leans, by −12°, and its band leans with
                // it.
                float h = 3.2f + (i % 2) * 0.6f;
                Shapes.Solid(PrimitiveType.Cube, "Book" + i, library,
                    new Vector3(2.8f + i * 0.85f, h / 2f + 0.15f, fascia + 0.6f),
                    new Vector3(0.75f, h, 1.1f), _palette.Get(spines[i]), Quaternion.Euler(0f, 0f, i == 3 ? -12f : 0f));
                // Each band sits at 75% of its book's height. The book's front face is at fascia +
                // 0.6 + 0.55, so a band at fascia + 1.16 lies 0.01 proud of it.
                Shapes.Visual(PrimitiveType.Cube, "Band" + i, library,
                    new Vector3(2.8f + i * 0.85f, h * 0.75f, fascia + 1.16f), new Vector3(0.77f, 0.18f, 0.02f),
                    _palette.Get(new Color(1f, 0.9f, 0.55f)), Quaternion.Euler(0f, 0f, i == 3 ? -12f : 0f));
            }
            // The stand reaches to 1.1. Above it, two pages at ±0.4 are tipped back 20° and
            // splayed ±10° to read as an open book.
            Shapes.Solid(PrimitiveType.Cylinder, "Stand", library, new Vector3(-4f, 0.55f, fascia + 1.6f),
                new Vector3(0.25f, 0.55f, 0.25f), _palette.Get(style.Trim));
            for (int side = -1; side <= 1; side += 2)
                Shapes.Visual(PrimitiveType.Cube, "Page", library,
                    new Vector3(-4f + side * 0.4f, 1.2f, fascia + 1.6f), new Vector3(0.8f, 0.06f, 0.9f),
                    _palette.Get(GreyboxPalette.White), Quaternion.Euler(-20f, 0f, side * -10f));

            Interior(library, size, style);
            Discovery(library, "location.library", "place.library",
                new Vector3(0f, 0f, fascia + 4f), new Vector3(size.x + 6f, 4f, 9f));
        }

        /// <summary>Science Lab: three bright bubbling flasks on the roof.</summary>
        private void BuildScienceLab(Vector3 position)
        {
            var size = new Vector3(PitchWidth, 8f, 9f);
            var style = new LandmarkStyle { Name = "ScienceLab", NameKey = "place.science_lab", Size = size,
                Wall = new Color(0.82f, 0.92f, 0.98f), Trim = new Color(0.25f, 0.4f, 0.55f), Roof = new Color(0.35f, 0.55f, 0.7f), Accent = new Color(0.45f, 0.95f, 0.55f),
                RoofShape = RoofShape.Flat, Lit = true, Door = true, WindowRows = 1 };
            Transform lab = Building(position, style);
            var flasks = new[] { new Color(0.45f, 0.95f, 0.55f), new Color(1f, 0.5f, 0.85f), new Color(0.4f, 0.8f, 1f) };
            for (int i = 0; i < 3; i++)
            {
                // Three flasks sit on the roof (y = size.y) at x −3.2, 0 and 3.2. The middle one
                // is scaled by 1.3.
                Transform flask = Shapes.Group("Flask" + i, lab, new Vector3(-3.2f + i * 3.2f, size.y, -0.5f)).transform;
                float height = i == 1 ? 1.3f : 1f;
                // A bulb of diameter 2.2·h centred at 1.1·h rests its base on the roof. The
                // coloured liquid is a smaller sphere set lower inside it.
                Shapes.Visual(PrimitiveType.Sphere, "Bulb", flask, new Vector3(0f, 1.1f * height, 0f), Vector3.one * 2.2f * height,
                    _palette.Get(new Color(0.85f, 0.95f, 1f)), null, true);
                Shapes.Visual(PrimitiveType.Sphere, "Liquid", flask, new Vector3(0f, 0.85f * height, 0f), new Vector3(1.9f, 1.3f, 1.9f) * height,
                    _palette.Get(flasks[i], true), null, true);
                // The neck spans 2.0·h to 3.2·h, overlapping the bulb top at 2.2·h. The bubbles
                // start above it at 3.7·h.
                Shapes.Visual(PrimitiveType.Cylinder, "Neck", flask, new Vector3(0f, 2.6f * height, 0f), new Vector3(0.6f, 0.6f, 0.6f) * height,
                    _palette.Get(new Color(0.85f, 0.95f, 1f)));
                for (int bubble = 0; bubble < 2; bubble++)
                {
                    var b = Shapes.Visual(PrimitiveType.Sphere, "Bubble", flask,
                        new Vector3(bubble * 0.3f - 0.15f, 3.7f * height + bubble * 0.6f, 0f),
                        Vector3.one * (0.35f + bubble * 0.12f), _palette.Get(flasks[i], true), null, true).AddComponent<Spinner>();
                    // Bob speed grows with the flask and bubble index, so the bubbles don't move
                    // in step. For example, the third flask's second bubble gets 1.2 + 0.8 + 0.3 =
                    // 2.3.
                    b.bobAmplitude = 0.3f; b.bobSpeed = 1.2f + i * 0.4f + bubble * 0.3f;
                }
            }

            Interior(lab, size, style);
            Discovery(lab, "location.science_lab", "place.science_lab",
                new Vector3(0f, 0f, size.z / 2f + 4f), new Vector3(size.x + 6f, 4f, 9f));
        }

        /// <summary>History Museum: a columned front, a lintel and a spinning hourglass on the roof.</summary>
        private void BuildHistoryMuseum(Vector3 position)
        {
            // The width comes from SecretClearOfBoats.
            var size = new Vector3(SecretClearOfBoats, 9f, 10f);
            var style = new LandmarkStyle { Name = "HistoryMuseum", NameKey = "place.history_museum", Size = size,
                Wall = new Color(0.93f, 0.86f, 0.7f), Trim = new Color(0.55f, 0.42f, 0.25f), Roof = new Color(0.62f, 0.5f, 0.32f), Accent = new Color(0.8f, 0.3f, 0.25f),
                RoofShape = RoofShape.Flat, Lit = true, Door = true, SignForward = 2.4f };
            Transform museum = Building(position, style);
            float fascia = size.z / 2f;
            // Six slots are spaced 2.3 apart from x −5.75 to 5.75. The two middle ones (±1.15) are
            // skipped, leaving four columns with a gap centred on x = 0. With a scale of 3, each
            // column stands 6 tall.
            for (int i = 0; i < 6; i++)
                if (i != 2 && i != 3)
                    Shapes.Solid(PrimitiveType.Cylinder, "Column" + i, museum,
                        new Vector3(-5.75f + i * 2.3f, 3f, fascia + 1.3f), new Vector3(0.75f, 3f, 0.75f),
                        _palette.Get(GreyboxPalette.Stone));
            // At y 6.3 and 0.6 thick, the lintel spans 6.0 to 6.6 and so sits on the column tops.
            // Its width of 13.6 reaches past the outer column edges at ±6.125.
            Shapes.Solid(PrimitiveType.Cube, "Lintel", museum, new Vector3(0f, 6.3f, fascia + 1.3f),
                new Vector3(13.6f, 0.6f, 2.2f), _palette.Get(style.Wall));
            // The caps are ±1.9 from the group centre, so a group at size.y + 2.2 puts the bottom
            // cap 0.3 above the roof. The sand sits low in the lower bulb.
            Transform timer = Shapes.Group("Hourglass", museum, new Vector3(0f, size.y + 2.2f, 0f)).transform;
            Material brass = _palette.Get(style.Trim);
            Shapes.Visual(PrimitiveType.Cylinder, "Top", timer, new Vector3(0f, 1.9f, 0f), new Vector3(2.6f, 0.15f, 2.6f), brass);
            Shapes.Visual(PrimitiveType.Cylinder, "Bottom", timer, new Vector3(0f, -1.9f, 0f), new Vector3(2.6f, 0.15f, 2.6f), brass);
            Shapes.Visual(PrimitiveType.Sphere, "Upper", timer, new Vector3(0f, 0.9f, 0f), new Vector3(2f, 1.9f, 2f), _palette.Get(new Color(0.85f, 0.95f, 1f)), null, true);
            Shapes.Visual(PrimitiveType.Sphere, "Lower", timer, new Vector3(0f, -0.9f, 0f), new Vector3(2f, 1.9f, 2f), _palette.Get(new Color(0.85f, 0.95f, 1f)), null, true);
            Shapes.Visual(PrimitiveType.Sphere, "Sand", timer, new Vector3(0f, -1.25f, 0f), new Vector3(1.6f, 0.9f, 1.6f), _palette.Get(Sand), null, true);
            timer.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0f, 15f, 0f);

            Interior(museum, size, style);
            Discovery(museum, "location.history_museum", "place.history_museum",
                new Vector3(0f, 0f, fascia + 4f), new Vector3(size.x + 6f, 4f, 9f));
        }

        /// <summary>Explorers' House: a turret with a spinning compass and a turning globe by the door.</summary>
        private void BuildExplorersHouse(Vector3 position)
        {
            var size = new Vector3(PitchWidth, 7f, 9f);
            var style = new LandmarkStyle { Name = "ExplorersHouse", NameKey = "place.explorers_house", Size = size,
                Wall = new Color(0.82f, 0.74f, 0.55f), Trim = new Color(0.35f, 0.42f, 0.25f), Roof = new Color(0.4f, 0.55f, 0.3f), Accent = new Color(0.95f, 0.55f, 0.2f),
                RoofShape = RoofShape.Gable, Lit = true, Door = true, WindowRows = 1 };
            Transform house = Building(position, style);
            float fascia = size.z / 2f;

            // The turret stands 1.2 in from the right edge and 1 behind the centre. A y scale of
            // 5.5 makes it 11 tall, with the cap at 11.1 and the compass above at 12.2.
            Transform tower = Shapes.Group("Turret", house, new Vector3(size.x / 2f - 1.2f, 0f, -1f)).transform;
            Shapes.Solid(PrimitiveType.Cylinder, "Tower", tower, new Vector3(0f, 5.5f, 0f), new Vector3(2.6f, 5.5f, 2.6f), _palette.Get(style.Wall));
            Shapes.Visual(PrimitiveType.Cylinder, "Cap", tower, new Vector3(0f, 11.1f, 0f),
                new Vector3(3f, 0.2f, 3f), _palette.Get(style.Roof));
            Transform compass = Shapes.Group("Compass", tower, new Vector3(0f, 12.2f, 0f)).transform;
            // Each arm is turned by i·90° and pushed 0.8 out along that same turn, so its 1.6
            // length runs from the centre outward. Only arm 0, which points along +z before
            // spinning, is red.
            for (int i = 0; i < 4; i++)
                Shapes.Visual(PrimitiveType.Cube, "Point" + i, compass,
                    Quaternion.Euler(0f, i * 90f, 0f) * new Vector3(0f, 0f, 0.8f), new Vector3(0.3f, 0.12f, 1.6f),
                    _palette.Get(i == 0 ? new Color(0.95f, 0.3f, 0.25f) : GreyboxPalette.White),
                    Quaternion.Euler(0f, i * 90f, 0f));
            compass.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0f, 30f, 0f);

            Transform globe = Shapes.Group("Globe", house, new Vector3(-size.x / 2f + 1.4f, 0f, fascia + 1.8f)).transform;
            Shapes.Solid(PrimitiveType.Cylinder, "Stand", globe, new Vector3(0f, 0.5f, 0f), new Vector3(0.3f, 0.5f, 0.3f), _palette.Get(style.Trim));
            // The earth group is tilted 23° about z before its Spinner is added. Its two land
            // spheres, centred about 0.5 out, poke through the 0.8-radius sea sphere.
            Transform earth = Shapes.Group("Earth", globe, new Vector3(0f, 1.8f, 0f), Quaternion.Euler(0f, 0f, 23f)).transform;
            Shapes.Visual(PrimitiveType.Sphere, "Sea", earth, Vector3.zero, Vector3.one * 1.6f, _palette.Get(SeaBlue, false), null, true);
            Shapes.Visual(PrimitiveType.Sphere, "Land", earth, new Vector3(0.35f, 0.25f, 0.3f), new Vector3(0.9f, 0.8f, 0.9f), _palette.Get(new Color(0.45f, 0.78f, 0.4f), false), null, true);
            Shapes.Visual(PrimitiveType.Sphere, "Land", earth, new Vector3(-0.4f, -0.2f, -0.25f), new Vector3(0.8f, 0.9f, 0.8f), _palette.Get(new Color(0.45f, 0.78f, 0.4f), false), null, true);
            earth.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0f, 25f, 0f);

            Interior(house, size, style);
            Discovery(house, "location.explorers_house", "place.explorers_house",
                new Vector3(0f, 0f, fascia + 4f), new Vector3(size.x + 6f, 4f, 9f));
        }

        /// <summary>Art Studio: paint splashes on the side walls and two easels with drawings by the door.</summary>
        private void BuildArtStudio(Vector3 position)
        {
            var size = new Vector3(PitchWidth, 7f, 9f);
            var style = new LandmarkStyle { Name = "ArtStudio", NameKey = "place.art_studio", Size = size,
                Wall = new Color(1f, 0.97f, 0.92f), Trim = new Color(0.55f, 0.3f, 0.6f), Roof = new Color(0.95f, 0.5f, 0.45f), Accent = new Color(0.3f, 0.7f, 0.95f),
                RoofShape = RoofShape.Gable, Lit = true, Door = true, WindowRows = 1 };
            Transform studio = Building(position, style);
            float fascia = size.z / 2f;
            var paints = new[] { new Color(1f, 0.35f, 0.4f), new Color(1f, 0.82f, 0.25f), new Color(0.35f, 0.7f, 1f),
                                 new Color(0.45f, 0.85f, 0.45f), new Color(0.7f, 0.45f, 0.95f) };
            // Splashes alternate between the left (even i) and right (odd i) walls, 0.03 outside
            // each wall face. Heights cycle 1.6, 3.0 and 4.4, and z steps −2.6, 0, 2.6 in pairs.
            // The colour index is i % 5, so the sixth splash reuses the first colour.
            for (int i = 0; i < 6; i++)
            {
                int side = i % 2 == 0 ? -1 : 1;
                var at = new Vector3(side * (size.x / 2f + 0.03f), 1.6f + (i % 3) * 1.4f, -2.6f + (i / 2) * 2.6f);
                // Turned 90° about z, the flat cylinder becomes a disc facing out along ±x, flat
                // against the side wall.
                Shapes.Visual(PrimitiveType.Cylinder, "Splash" + i, studio, at, new Vector3(1.4f + (i % 3) * 0.4f, 0.02f, 1.2f + (i % 2) * 0.5f),
                    _palette.Get(paints[i % paints.Length]), Quaternion.Euler(0f, 0f, 90f));
            }
            var drawing = new[] { paints[0], paints[1], paints[2], paints[3] };
            // The two easels stand 3.8 to either side and 2 in front of the face, each turned 20°
            // the opposite way.
            for (int e = -1; e <= 1; e += 2)
            {
                Transform stand = Shapes.Group("Easel", studio, new Vector3(e * 3.8f, 0f, fascia + 2f),
                    Quaternion.Euler(0f, e * -20f, 0f)).transform;
                Material frameWood = _palette.Get(GreyboxPalette.Wood);
                Shapes.Visual(PrimitiveType.Cube, "LegL", stand, new Vector3(-0.45f, 0.9f, 0f), new Vector3(0.08f, 1.8f, 0.08f), frameWood, Quaternion.Euler(0f, 0f, -8f));
                Shapes.Visual(PrimitiveType.Cube, "LegR", stand, new Vector3(0.45f, 0.9f, 0f), new Vector3(0.08f, 1.8f, 0.08f), frameWood, Quaternion.Euler(0f, 0f, 8f));
                Shapes.Visual(PrimitiveType.Cube, "LegB", stand, new Vector3(0f, 0.85f, -0.4f), new Vector3(0.08f, 1.7f, 0.08f), frameWood, Quaternion.Euler(-20f, 0f, 0f));
                // The canvas leans back 8°. The sun and hill share that lean and sit at z 0.11,
                // just in front of the canvas face at 0.09.
                Shapes.Solid(PrimitiveType.Cube, "Canvas", stand, new Vector3(0f, 1.45f, 0.06f), new Vector3(1.2f, 1f, 0.06f),
                    _palette.Get(GreyboxPalette.White), Quaternion.Euler(-8f, 0f, 0f));
                Shapes.Visual(PrimitiveType.Sphere, "Sun", stand, new Vector3(0.25f, 1.65f, 0.11f), new Vector3(0.35f, 0.35f, 0.02f), _palette.Get(drawing[1]), Quaternion.Euler(-8f, 0f, 0f));
                // The hill is green (paints[3]) on the left easel and blue (paints[2]) on the
                // right.
                Shapes.Visual(PrimitiveType.Cube, "Hill", stand, new Vector3(-0.1f, 1.2f, 0.11f), new Vector3(0.9f, 0.25f, 0.02f), _palette.Get(drawing[e < 0 ? 3 : 2]), Quaternion.Euler(-8f, 0f, 0f));
            }

            // Interior and Discovery are called as in the other landmarks, with the volume 4 in
            // front of the face and 3 wider on each side.
            Interior(studio, size, style);
            Discovery(studio, "location.art_studio", "place.art_studio",
                new Vector3(0f, 0f, fascia + 4f), new Vector3(size.x + 6f, 4f, 9f));
        }
    }
}
