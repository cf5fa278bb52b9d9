using DralaRia.Content;
using DralaRia.Game.Animals;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.World;
using DralaRia.Progression.Home;
using UnityEngine;

namespace DralaRia.Game.Home
{
    /// <summary>The house: four walls, a floor, three windows, two lamps, and a door out to the
    /// village. It is the part of the game that the coins buy into: each furniture piece is a spot
    /// that can be bought, and an album shows the animals met so far.</summary>
    public static class HomeRoomBuilder
    {
        /// Furniture catalog, loaded as a text asset from Resources. A missing or unreadable
        /// catalog just leaves the room without buyable furniture.
        const string FurnitureResource = "ZenvovanContent/furniture";

        public static Transform Build(GameContext context, Transform parent, Vector3 centre, Transform outside, Color wallColour, Color trimColour)
        {
            // Half-width and half-depth: the room spans 16 by 12 inside, and the walls, floor and
            // ceiling are one unit longer so their corners overlap.
            const float hw = 8f, hd = 6f, height = 4.2f;
            GreyboxPalette palette = context.Palette;
            Transform room = Shapes.Group("Home", parent, centre).transform;
            Material wall = palette.Get(wallColour);
            Material trim = palette.Get(trimColour);

            Shapes.Solid(PrimitiveType.Cube, "Floor", room, new Vector3(0f, -0.25f, 0f),
                new Vector3(hw * 2f + 1f, 0.5f, hd * 2f + 1f), palette.Get(new Color(0.8f, 0.6f, 0.4f)));
            // Eight strips on every other metre, each a metre wide, leave alternating light and
            // dark boards across the 16 m width.
            for (int i = 0; i < 16; i += 2)   // plank seams
                Shapes.Visual(PrimitiveType.Cube, "Plank", room, new Vector3(-hw + 0.5f + i, 0.005f, 0f),
                    new Vector3(1f, 0.01f, hd * 2f), palette.Get(new Color(0.74f, 0.54f, 0.35f)));

            Shapes.Solid(PrimitiveType.Cube, "WallN", room, new Vector3(0f, height / 2f, hd), new Vector3(hw * 2f + 1f, height, 0.6f), wall);
            Shapes.Solid(PrimitiveType.Cube, "WallS", room, new Vector3(0f, height / 2f, -hd), new Vector3(hw * 2f + 1f, height, 0.6f), wall);
            Shapes.Solid(PrimitiveType.Cube, "WallE", room, new Vector3(hw, height / 2f, 0f), new Vector3(0.6f, height, hd * 2f), wall);
            Shapes.Solid(PrimitiveType.Cube, "WallW", room, new Vector3(-hw, height / 2f, 0f), new Vector3(0.6f, height, hd * 2f), wall);
            Shapes.Solid(PrimitiveType.Cube, "Ceiling", room, new Vector3(0f, height + 0.25f, 0f),
                new Vector3(hw * 2f + 1f, 0.5f, hd * 2f + 1f), palette.Get(Color.Lerp(wallColour, Color.white, 0.6f)));
            // Skirting so the walls don't meet the floor in a bare line.
            Shapes.Visual(PrimitiveType.Cube, "SkirtN", room, new Vector3(0f, 0.15f, hd - 0.31f), new Vector3(hw * 2f, 0.3f, 0.04f), trim);
            // Skirting sits 0.31 in from each wall centre, just clear of the 0.3 half-thickness of
            // the wall, so it shows rather than z-fighting with the wall face.
            Shapes.Visual(PrimitiveType.Cube, "SkirtS", room, new Vector3(0f, 0.15f, -hd + 0.31f), new Vector3(hw * 2f, 0.3f, 0.04f), trim);
            Shapes.Visual(PrimitiveType.Cube, "SkirtE", room, new Vector3(hw - 0.31f, 0.15f, 0f), new Vector3(0.04f, 0.3f, hd * 2f), trim);
            Shapes.Visual(PrimitiveType.Cube, "SkirtW", room, new Vector3(-hw + 0.31f, 0.15f, 0f), new Vector3(0.04f, 0.3f, hd * 2f), trim);

            // Windows use the same 0.31 inset, and each one turns to face into the room from its
            // wall.
            Window(room, new Vector3(-4f, 2.3f, hd - 0.31f), Quaternion.LookRotation(Vector3.back), palette, trim);
            Window(room, new Vector3(5.6f, 2.5f, hd - 0.31f), Quaternion.LookRotation(Vector3.back), palette, trim);
            Window(room, new Vector3(hw - 0.31f, 2.6f, -0.4f), Quaternion.LookRotation(Vector3.left), palette, trim);

            // Each lamp gets its own point light.
            foreach (float lampX in new[] { -3.5f, 3.5f })
            {
                Light lamp = new GameObject("Lamp").AddComponent<Light>();
                lamp.transform.SetParent(room, false);
                lamp.transform.localPosition = new Vector3(lampX, height - 0.7f, 0f);
                lamp.type = LightType.Point;
                lamp.range = 12f;
                lamp.intensity = 1.2f;
                lamp.color = new Color(1f, 0.92f, 0.78f);

                Shapes.Visual(PrimitiveType.Cylinder, "Shade", room, new Vector3(lampX, height - 0.35f, 0f), new Vector3(0.9f, 0.15f, 0.9f), trim);
                Shapes.Visual(PrimitiveType.Sphere, "Bulb", room, new Vector3(lampX, height - 0.55f, 0f), Vector3.one * 0.4f, palette.Get(new Color(1f, 0.93f, 0.72f), true));
            }

            // The room's name is written just inside the south wall, above the exit door.
            Shapes.Label(context.Text.Get("place.home").ToUpperInvariant(), room, new Vector3(0f, 3.75f, -hd + 0.32f), 0.09f,
                trimColour, font: context.Fonts?.Heavy);

            // The door is built before the furniture; its arrival point is what Build returns.
            Transform arrival = ExitDoor(context, room, outside, trim);
            foreach (FurnitureItem piece in LoadFurniture(context).Items)
            {
                // Each piece is a FurnitureSpot: it shows you its price until you buy it,
                // then stands there; the bed can be slept in.
                var spot = Shapes.Group($"Furniture_{piece.Id}", room,
                    new Vector3(piece.X, piece.Y, piece.Z), Quaternion.Euler(0f, piece.Yaw, 0f));
                // Every spot shares one HomeBook, so ownership is read from progress rather than
                // kept per spot.
                spot.AddComponent<FurnitureSpot>().Init(context, piece, context.Story.Progress.Home);
            }

            // Every animal met so far, standing along the back wall.
            Shapes.Group("AnimalAlbum", room, new Vector3(4.2f, 1.1f, -hd + 0.31f))
                  .AddComponent<AnimalAlbum>().Build(context, AnimalAlbum.LoadCatalog(context), 4, trimColour);
            // Callers get the arrival point rather than the room root, so players entering land
            // beside the door.
            return arrival;
        }

        /// The room's furnishing, or an empty catalog if there is none or it is unreadable.
        internal static FurnitureCatalog LoadFurniture(GameContext context)
        {
            TextAsset asset = Resources.Load<TextAsset>(FurnitureResource);
            // A missing asset is not logged; only a FormatException from parsing is, and both give
            // an empty catalog. Other exceptions are not caught here.
            if (asset == null) return FurnitureCatalog.Empty;
            try { return FurnitureLoader.Load(asset.text); }
            catch (System.FormatException error) { context.Log.Error($"furniture.json: {error.Message}"); return FurnitureCatalog.Empty; }
        }

        /// A framed pane of painted sky, its sill and frame carrying the house's trim colour
        /// so the window belongs to the wall it is in.
        static void Window(Transform room, Vector3 at, Quaternion facing, GreyboxPalette palette, Material trim)
        {
            Transform w = Shapes.Group("Window", room, at, facing).transform;
            Shapes.Visual(PrimitiveType.Cube, "Sky", w, Vector3.zero, new Vector3(1.8f, 1.4f, 0.02f), palette.Get(new Color(0.65f, 0.86f, 1f), true));
            Shapes.Visual(PrimitiveType.Cube, "Cloud", w, new Vector3(-0.3f, 0.2f, 0.015f), new Vector3(0.6f, 0.18f, 0.01f), palette.Get(Color.white, true));
            foreach (float barY in new[] { -0.75f, 0.75f })
                Shapes.Visual(PrimitiveType.Cube, "FrameH", w, new Vector3(0f, barY, 0.04f), new Vector3(2f, 0.1f, 0.08f), trim);
            foreach (float barX in new[] { -0.95f, 0f, 0.95f })
                Shapes.Visual(PrimitiveType.Cube, "FrameV", w, new Vector3(barX, 0f, 0.04f), new Vector3(0.1f, 1.5f, 0.08f), trim);
            Shapes.Visual(PrimitiveType.Cube, "Sill", w, new Vector3(0f, -0.82f, 0.12f), new Vector3(2.1f, 0.08f, 0.24f), trim);
        }

        /// The door out, on the south wall and facing in. Returns the arrival point inside the room.
        static Transform ExitDoor(GameContext context, Transform room, Transform outside, Material trim)
        {
            GreyboxPalette palette = context.Palette;
            // The door sits at z -5.7, 0.3 in from the south wall centre at -6, which puts it on
            // the inner face.
            Transform door = Shapes.Group("Exit", room, new Vector3(0f, 0f, -5.7f)).transform;
            Shapes.Solid(PrimitiveType.Cube, "FrameL", door, new Vector3(-0.85f, 1.2f, 0.06f), new Vector3(0.2f, 2.4f, 0.12f), trim);
            Shapes.Solid(PrimitiveType.Cube, "FrameR", door, new Vector3(0.85f, 1.2f, 0.06f), new Vector3(0.2f, 2.4f, 0.12f), trim);
            Shapes.Solid(PrimitiveType.Cube, "FrameTop", door, new Vector3(0f, 2.45f, 0.06f), new Vector3(1.9f, 0.2f, 0.12f), trim);
            Shapes.Visual(PrimitiveType.Cube, "ExitGlow", door, new Vector3(0f, 1.15f, 0.02f), new Vector3(1.5f, 2.3f, 0.01f), palette.Get(new Color(0.8f, 0.94f, 1f), true));

            Shapes.Visual(PrimitiveType.Cube, "Mat", door, new Vector3(0f, 0.015f, 0.9f), new Vector3(1.6f, 0.02f, 1f), palette.Get(new Color(0.85f, 0.35f, 0.3f)));

            Light glow = new GameObject("ExitLight").AddComponent<Light>();
            glow.transform.SetParent(door, false);
            glow.transform.localPosition = new Vector3(0f, 1.4f, 1f);
            glow.type = LightType.Point;
            glow.color = new Color(0.85f, 0.95f, 1f);
            glow.range = 5f;
            // The light starts dark; SetGlow is handed a level of 1.4 for the Doorway to use.
            glow.intensity = 0f;

            // The leaf's holder is at the left jamb and the leaf is offset by half its width, so
            // turning the holder swings the door on its hinge side.
            Transform leafHolder = Shapes.Group("ExitDoor", door, new Vector3(-0.75f, 0f, 0.08f)).transform;
            Shapes.Bevel("Leaf", leafHolder, new Vector3(0.75f, 1.15f, 0.05f), new Vector3(1.5f, 2.3f, 0.1f), 0.04f, palette.Get(new Color(0.36f, 0.55f, 0.93f)));
            Shapes.Visual(PrimitiveType.Sphere, "Knob", leafHolder, new Vector3(1.3f, 1.1f, 0.13f), Vector3.one * 0.14f, palette.Get(new Color(1f, 0.85f, 0.35f)));

            var trigger = door.gameObject.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            // The trigger reaches 0.9 into the room from the door plane, covering the doormat, so
            // it catches players who walk up to the door.
            trigger.center = new Vector3(0f, 1.2f, 0.4f);
            trigger.size = new Vector3(1.6f, 2.4f, 1f);

            Doorway doorway = door.gameObject.AddComponent<Doorway>();
            doorway.Init(context, "door.home.exit", "prompt.home_leave", "place.home", outside);
            doorway.AddLeaf(leafHolder, 95f);
            doorway.SetGlow(glow, 1.4f);

            // The arrival point is 2.3 units in from the door, clear of its trigger, so a player
            // arriving here is not sent straight back out.
            return Shapes.Group("Arrival", room, new Vector3(0f, 0.1f, -3.4f)).transform;
        }
    }
}
