/*
 * Builds the scenery for four island themes. Each method takes a BuiltIsland and a theme
 * transform, and the new objects are parented under that transform. A piece is placed at a point
 * from island.At or OffCoast and oriented through Facing or Shapes.Group. It is filled with Shapes
 * primitives whose materials come from the shared _palette, merged with Batching.Combine, and then
 * its footprint is reserved with island.Take. Optional pieces first call island.IsFree with the
 * same radius they later pass to Take and are skipped when it fails, so the order of placement
 * inside a method decides which of them appear. Moving parts get a Spinner, and walking animals
 * are handed to WanderingBeast with KomodoDragon or Reindeer as the model builder.
 */
using System;
using DralaRia.Content;
using UnityEngine;

namespace DralaRia.Game.World
{
/// <summary>
/// Four more island themes: the red Torii island, the Tulips wind-mill village,
/// the Komodo dragons and the Aurora island.
/// </summary>
public sealed partial class ZenvovanCityBuilder
{
    // ---------- Torii island ----------------------------------------------

    private void ToriiIsland(BuiltIsland island, Transform theme)
    {
        Material lacquer = _palette.Get(new Color(0.88f, 0.24f, 0.15f));
        Material black = _palette.Get(new Color(0.12f, 0.1f, 0.1f));
        Material wood = _palette.Get(new Color(0.5f, 0.35f, 0.22f));

        // The gate itself, off the coast facing the sea
        Vector3 gate = OffCoast(island, 180f, 16f);
        // Only the ground height under the offshore point is kept; the gate group then uses that
        // height while its x and z stay at the offshore point.
        float ground = OnGround(gate).y;
        Transform torii = Shapes.Group("Torii", theme, new Vector3(gate.x, ground, gate.z),
            Quaternion.LookRotation(island.Towards(180f))).transform;
        // The pillar length runs from the ground to 9 above SeaLevel, so the gate's top sits at
        // the same height whatever the ground depth; with ground 3 below SeaLevel, height is 12.
        float height = SeaLevel - ground + 9f; // the top stands a fixed height above the sea
        foreach (int lr in new[] { -1, 1 })
        {
            // Unity's cylinder primitive is 2 units tall, so a y scale of height/2 centred at
            // height/2 makes each pillar run from the group's base up to exactly height.
            Shapes.Solid(PrimitiveType.Cylinder, "Pillar", torii, new Vector3(lr * 4f, height / 2f, 0f),
                new Vector3(0.9f, height / 2f, 0.9f), lacquer);
            // Two braces per pillar stand 1.8 in front of and behind it and stop 3 short of its
            // top; the x rotation of zr·-8 tilts each brace's top 8 degrees in toward the pillar.
            foreach (int zr in new[] { -1, 1 })
                Shapes.Solid(PrimitiveType.Cylinder, "Leg", torii, new Vector3(lr * 4f, (height - 3f) / 2f, zr * 1.8f),
                    new Vector3(0.5f, (height - 3f) / 2f, 0.5f), lacquer, Quaternion.Euler(zr * -8f, 0f, 0f));
        }
        // The beams stack from the pillar top: the tie beam 2.2 below it, the lintel just above
        // it, then the wider black cap 0.55 higher still.
        Shapes.Visual(PrimitiveType.Cube, "Nuki", torii, new Vector3(0f, height - 2.2f, 0f),
            new Vector3(10.5f, 0.6f, 0.5f), lacquer);
        Shapes.Visual(PrimitiveType.Cube, "Shimaki", torii, new Vector3(0f, height + 0.1f, 0f),
            new Vector3(11f, 0.6f, 0.8f), lacquer);
        Shapes.Visual(PrimitiveType.Cube, "Kasagi", torii, new Vector3(0f, height + 0.65f, 0f),
            new Vector3(12.5f, 0.5f, 1f), black);
        // Each tip is centred just past the cap's half-length of 6.25 and rolled by lr·12, so the
        // left and right tips mirror each other and both rise toward their outer ends.
        foreach (int lr in new[] { -1, 1 })
            Shapes.Visual(PrimitiveType.Cube, "KasagiTip", torii, new Vector3(lr * 6.6f, height + 0.85f, 0f),
                new Vector3(1.2f, 0.45f, 1f), black, Quaternion.Euler(0f, 0f, lr * 12f));

        // As with every combined group here, Combine runs only after all of the group's parts have
        // been added.
        Batching.Combine(torii.gameObject);

        // A vermilion shrine inland of the gate
        Vector3 shrine = island.At(180f, 0.62f);
        Transform building = Facing(theme, "Shrine", island, shrine);
        // The half turn after Facing swaps which way the shrine's local z points, so the steps at
        // local +4.2 and the back wall at local -2.8 trade ends relative to Facing's orientation.
        building.Rotate(0f, 180f, 0f);
        Shapes.Bevel("Floor", building, new Vector3(0, 0.8f, 0), new Vector3(10f, 0.3f, 7f), 0.05f, wood);
        // Three columns (x -4.5, 0, 4.5) by two rows (z ±3) give six posts, each spanning 0.6 to
        // 4.6, which starts just under the floor slab.
        for (int lr = -1; lr <= 1; lr++)
            foreach (int fb in new[] { -1, 1 })
                Shapes.Solid(PrimitiveType.Cylinder, "Post", building, new Vector3(lr * 4.5f, 2.6f, fb * 3f),
                    new Vector3(0.35f, 2f, 0.35f), lacquer);
        Shapes.Visual(PrimitiveType.Cube, "Wall", building, new Vector3(0f, 2.5f, -2.8f),
            new Vector3(9f, 3.2f, 0.2f), _palette.Get(new Color(0.96f, 0.93f, 0.85f)));
        // Each roof plane is pitched 28 degrees with its side's sign, which drops its outer edge,
        // so the two planes meet in a ridge over the middle.
        foreach (int sign in new[] { -1, 1 })
            Shapes.Visual(PrimitiveType.Cube, "Roof", building, new Vector3(0f, 5.1f, sign * 2.2f),
                new Vector3(11.5f, 0.35f, 5f), black, Quaternion.Euler(sign * 28f, 0f, 0f));
        Shapes.Bevel("Steps", building, new Vector3(0f, 0.35f, 4.2f), new Vector3(3f, 0.5f, 1.4f),
            0.03f, wood);
        Batching.Combine(building.gameObject);
        // The radius-7 reservation is made before the cherry trees test IsFree, so no tree lands
        // on the shrine.
        island.Take(shrine, 7f);

        // Stone lanterns (toro) along the path
        Material stoneLantern = _palette.Get(new Color(0.65f, 0.65f, 0.62f));
        for (int i = 0; i < 6; i++)
        {
            // The bearing alternates between 160 and 200 while the factor steps up every second
            // lantern. For i = 0..5 the factors are 0.32, 0.32, 0.42, 0.42, 0.52 and 0.52, giving
            // three pairs that flank the 180 bearing used by the gate and the shrine.
            Vector3 spot = island.At(160f + (i % 2) * 40f, 0.32f + (i / 2) * 0.1f);
            Transform lantern = Facing(theme, "StoneLantern", island, spot);
            Shapes.Solid(PrimitiveType.Cylinder, "Base", lantern, new Vector3(0, 0.5f, 0), new Vector3(0.35f, 0.5f, 0.35f), stoneLantern);
            Shapes.Visual(PrimitiveType.Cube, "Light", lantern, new Vector3(0, 1.25f, 0), new Vector3(0.6f, 0.5f, 0.6f),
                _palette.Get(new Color(1f, 0.85f, 0.55f), glow: true));
            Shapes.Visual(PrimitiveType.Cube, "Cap", lantern, new Vector3(0, 1.62f, 0), new Vector3(0.9f, 0.22f, 0.9f), stoneLantern);
            Batching.Combine(lantern.gameObject);
            // Lanterns skip IsFree and are always placed; only their radius-1 reservation affects
            // the pieces that come after them.
            island.Take(spot, 1f);
        }

        // A koi pond with a red bridge
        Vector3 pond = island.At(60f, 0.45f);
        Transform garden = Facing(theme, "KoiPond", island, pond);
        // After the quarter turn the water is 9 across local x and 6 along local z. The bridge
        // spans z -3.6 to 3.6, a little past that 6-unit width, so its ends land beyond the water.
        garden.Rotate(0f, 90f, 0f);
        Shapes.Visual(PrimitiveType.Cylinder, "Water", garden, new Vector3(0f, 0.05f, 0f),
            new Vector3(9f, 0.03f, 6f), _palette.Get(new Color(0.25f, 0.5f, 0.55f)));
        for (int i = 0; i < 6; i++)
        {
            // The six fish spread along x from -2.5 to 2.5 and alternate z between -0.8 and 0.8.
            // Fish 0 and 3 are white and the rest orange, and each is yawed 50 degrees more than
            // the last.
            Shapes.Visual(PrimitiveType.Sphere, "Koi", garden,
                new Vector3(-2.5f + i * 1f, 0.09f, (i % 2) * 1.6f - 0.8f), new Vector3(0.18f, 0.05f, 0.45f),
                _palette.Get(i % 3 == 0 ? Color.white : new Color(1f, 0.5f, 0.15f)), Quaternion.Euler(0f, i * 50f, 0f));
        }
        for (int i = 0; i < 7; i++)
        {
            // s runs 0, 1/6, …, 1 over the seven planks. The rise sin(s·π) is 0 at both ends and 1
            // at the middle plank (i = 3). The pitch -cos(s·π)·24 follows that arch's slope: -24
            // degrees at the first plank, 0 at the top and +24 at the last.
            float s = i / 6f;
            float hump = Mathf.Sin(s * Mathf.PI) * 1f;
            Shapes.Bevel("Bridge", garden, new Vector3(0f, 0.25f + hump, -3.6f + s * 7.2f),
                new Vector3(1.8f, 0.15f, 1.3f), 0.02f, lacquer,
                localRotation: Quaternion.Euler(-Mathf.Cos(s * Mathf.PI) * 24f, 0f, 0f));
        }
        Batching.Combine(garden.gameObject);
        island.Take(pond, 5.5f);

        // Cherry trees
        for (int i = 0; i < 6; i++)
        {
            // Bearings run 150, 172, … 260 while the factor alternates between 0.8 and 0.5. A spot
            // within 2.5 of an earlier reservation (shrine, lantern, pond or a previous tree) is
            // skipped, so fewer than six trees may appear.
            Vector3 spot = island.At(150f + i * 22f, 0.8f - (i % 2) * 0.3f);
            if (!island.IsFree(spot, 2.5f))
                continue;
            Transform tree = Facing(theme, "CherryTree", island, spot);
            Shapes.Solid(PrimitiveType.Cylinder, "Trunk", tree, new Vector3(0, 1.2f, 0), new Vector3(0.35f, 1.2f, 0.35f),
                _palette.Get(new Color(0.35f, 0.24f, 0.2f)));
            // The blossoms sit at x -0.9, 0 and 0.9, with the middle one 0.4 higher and 0.5
            // forward.
            for (int j = 0; j < 3; j++)
                Shapes.Visual(PrimitiveType.Sphere, "Blossom", tree,
                    new Vector3((j - 1) * 0.9f, 2.9f + (j % 2) * 0.4f, (j % 2) * 0.5f), new Vector3(2.2f, 1.5f, 2f),
                    _palette.Get(new Color(1f, 0.75f, 0.82f)), smooth: true);
            Batching.Combine(tree.gameObject);
            island.Take(spot, 2.5f);
        }
    }

    // ---------- Tulips island ----------------------------------------------

    private void TulipsIsland(BuiltIsland island, Transform theme)
    {
        // A wind-mill that actually turns
        Vector3 spot = island.At(185f, 0.35f);
        Transform mill = Facing(theme, "Windmill", island, spot);
        Vector2[] profile = { new Vector2(1f, 0f), new Vector2(0.72f, 1f), new Vector2(0f, 1f) };
        Lathed(mill, "Tower", Vector3.zero, "MillTower", profile, 8, new Vector3(3.4f, 10f, 3.4f),
            _palette.Get(new Color(0.5f, 0.38f, 0.3f)));
        Shapes.Visual(PrimitiveType.Sphere, "Cap", mill, new Vector3(0f, 10.4f, 0f),
            new Vector3(3.2f, 2f, 3.6f), _palette.Get(new Color(0.25f, 0.35f, 0.3f)), smooth: true);
        Shapes.Visual(PrimitiveType.Cube, "Door", mill, new Vector3(0f, 1.1f, 3.25f), new Vector3(1.1f, 2.2f, 0.2f),
            _palette.Get(new Color(0.2f, 0.4f, 0.25f)));

        // The sails group is parented to theme rather than the mill, so it is outside the
        // hierarchy passed to Batching.Combine at the end. TransformPoint and mill.rotation still
        // put it at the mill's local (0, 10.4, 2).
        Transform sails = Shapes.Group("Sails", theme, mill.TransformPoint(new Vector3(0f, 10.4f, 2f)),
            mill.rotation).transform;
        Material sailcloth = _palette.Get(new Color(0.95f, 0.93f, 0.88f));
        Material spar = _palette.Get(new Color(0.4f, 0.28f, 0.18f));
        for (int i = 0; i < 4; i++)
        {
            // The arms sit at 0, 90, 180 and 270 degrees about local z. The same rotation turns
            // both the offset and the part, so each 8-long spar, centred 4 out, runs from the hub
            // to the end of its arm, with its sail 0.75 to one side.
            Quaternion arm = Quaternion.Euler(0f, 0f, i * 90f);
            Shapes.Visual(PrimitiveType.Cube, "Spar", sails, arm * new Vector3(0f, 4f, 0f),
                new Vector3(0.25f, 8f, 0.2f), spar, arm);
            Shapes.Visual(PrimitiveType.Cube, "Sail", sails, arm * new Vector3(0.75f, 4.6f, 0.05f),
                new Vector3(1.3f, 6.5f, 0.05f), sailcloth, arm);
        }
        // Only the sails group gets the Spinner, and its rate is set on z alone, the axis the four
        // arms were laid out around.
        sails.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0f, 0f, 25f);
        // The mill's radius-5 reservation comes before the tulip fields test IsFree, so a field
        // overlapping the mill is dropped.
        island.Take(spot, 5f);

        // Tulip fields in every colour
        Color[] tulip =
        {
            new Color(0.9f, 0.12f, 0.15f), new Color(1f, 0.85f, 0.1f), new Color(1f, 0.5f, 0.7f),
            new Color(0.55f, 0.25f, 0.75f), new Color(1f, 0.55f, 0.1f), new Color(0.97f, 0.97f, 0.95f),
        };
        Material stem = _palette.Get(new Color(0.3f, 0.55f, 0.25f));
        (float yaw, float scale)[] fields = { (145f, 0.6f), (225f, 0.6f), (255f, 0.4f), (60f, 0.4f) };
        // Each field tests and reserves radius 5.5, so a field hitting the mill or an earlier
        // field is skipped. Even then f still advances, which keeps each colour set tied to its
        // entry in fields.
        for (int f = 0; f < fields.Length; f++)
        {
            (float yaw, float scale) = fields[f];
            Vector3 point = island.At(yaw, scale);
            if (!island.IsFree(point, 5.5f))
                continue;
            Transform field = Facing(theme, "TulipField", island, point);
            for (int i = 0; i < 6; i++)
            {
                // The six rows sit 1.5 apart at x = -3.75 … 3.75, each 8 long along z. The colour
                // index (i + f) % 6 shifts by one per field: field 0 starts with the first colour,
                // field 1 with the second.
                float x = -3.75f + i * 1.5f;
                Shapes.Visual(PrimitiveType.Cube, "Leaves", field, new Vector3(x, 0.2f, 0f),
                    new Vector3(0.7f, 0.4f, 8f), stem);
                Shapes.Visual(PrimitiveType.Cube, "Flowers", field, new Vector3(x, 0.5f, 0f),
                    new Vector3(0.55f, 0.25f, 7.8f), _palette.Get(tulip[(i + f) % tulip.Length]));
            }
            Batching.Combine(field.gameObject);
            island.Take(point, 5.5f);
        }

        // A blue and a red bicycle leaning against the mill
        for (int b = 0; b < 2; b++)
        {
            // The bicycles are children of the mill, at x -3.2 and -4.3, and are built before the
            // mill's Batching.Combine at the end. The -8 degree z roll gives the lean.
            Transform bike = Shapes.Group("Bicycle", mill, new Vector3(-3.2f - b * 1.1f, 0f, 2f),
                Quaternion.Euler(0f, 90f, -8f)).transform;
            Material rubber = _palette.Get(new Color(0.1f, 0.1f, 0.1f));
            // A cylinder flattened to 0.03 and rolled 90 degrees about z stands upright as a thin
            // wheel, one 0.55 ahead of the frame centre and one 0.55 behind.
            foreach (int lr in new[] { -1, 1 })
                Shapes.Visual(PrimitiveType.Cylinder, "Wheel", bike, new Vector3(0f, 0.35f, lr * 0.55f),
                    new Vector3(0.7f, 0.03f, 0.7f), rubber, Quaternion.Euler(0f, 0f, 90f));
            Shapes.Visual(PrimitiveType.Cube, "Frame", bike, new Vector3(0f, 0.6f, 0f),
                new Vector3(0.05f, 0.05f, 1f), _palette.Get(b == 0 ? new Color(0.2f, 0.4f, 0.8f) : new Color(0.85f, 0.2f, 0.2f)));
            Shapes.Visual(PrimitiveType.Cube, "Seat", bike, new Vector3(0f, 0.85f, -0.25f),
                new Vector3(0.12f, 0.05f, 0.25f), rubber);
            Shapes.Visual(PrimitiveType.Cube, "Bars", bike, new Vector3(0f, 0.95f, 0.45f),
                new Vector3(0.5f, 0.04f, 0.04f), rubber);
        }
        Batching.Combine(mill.gameObject);
    }

    // ---------- Komodo island -----------------------------------------------

    private void KomodoIsland(BuiltIsland island, Transform theme)
    {
        // Komodo dragons that actually walk about
        for (int i = 0; i < 5; i++)
            WanderingBeast(theme, "KomodoDragon", island.At(150f + i * 20f, 0.5f), island.At(190f, 0.45f),
                new Vector2(9f, 7f), 0.5f, 0f, KomodoDragon);

        // A ranger's hut
        Vector3 spot = island.At(60f, 0.5f);
        Transform hut = Facing(theme, "RangerHut", island, spot);
        Material sienna = _palette.Get(new Color(0.55f, 0.4f, 0.25f));
        // The walls box is centred at 1.3 with height 2.6, so it stands from 0 upward and its
        // front face is at z 1.7.
        Shapes.Solid(PrimitiveType.Cube, "Walls", hut, new Vector3(0f, 1.3f, 0f), new Vector3(4f, 2.6f, 3.4f), sienna);
        // The two roof planes sit at x ±1.1, each rolled 30 degrees with the opposite of its
        // side's sign, so the outer edges drop and a ridge forms along z.
        foreach (int sign in new[] { -1, 1 })
            Shapes.Visual(PrimitiveType.Cube, "Roof", hut, new Vector3(sign * 1.1f, 3f, 0f),
                new Vector3(2.6f, 0.15f, 4f), _palette.Get(new Color(0.6f, 0.5f, 0.3f)),
                Quaternion.Euler(0f, 0f, sign * -30f));
        // The door at z 1.71 sits 0.01 in front of the wall face, so the two surfaces never share
        // a plane.
        Shapes.Visual(PrimitiveType.Cube, "Door", hut, new Vector3(0f, 1f, 1.71f), new Vector3(0.9f, 2f, 0.04f),
            _palette.Get(new Color(0.25f, 0.17f, 0.1f)));
        Shapes.Visual(PrimitiveType.Cylinder, "Stick", hut, new Vector3(1.4f, 1.1f, 1.8f), new Vector3(0.05f, 1.1f, 0.05f),
            sienna, Quaternion.Euler(0f, 0f, 8f));
        Batching.Combine(hut.gameObject);
        island.Take(spot, 3.5f);

        // Rocky outcrops
        System.Random r = new System.Random(island.Data.Seed);
        // Seeding the Random with island.Data.Seed makes the outcrops come out the same for the
        // same seed. Each attempt draws two values for the point, but a skipped attempt never
        // draws size and yaw, so one rejection shifts every later draw.
        for (int i = 0; i < 7; i++)
        {
            // Bearings fall between 100 and 260 and the factor between 0.3 and 0.75.
            Vector3 rock = island.At(100f + (float)r.NextDouble() * 160f, 0.3f + 0.45f * (float)r.NextDouble());
            if (!island.IsFree(rock, 2f))
                continue;
            // Outcrops go straight under theme at the ground height from OnGround, sized 0.8 to
            // 1.4 times the base scale with a random yaw, and they are not passed to
            // Batching.Combine.
            Shapes.Solid(PrimitiveType.Sphere, "Outcrop", theme, OnGround(rock),
                new Vector3(2.4f, 1.4f, 2f) * (0.8f + (float)r.NextDouble() * 0.6f),
                _palette.Get(new Color(0.55f, 0.5f, 0.42f)),
                Quaternion.Euler(0f, (float)r.NextDouble() * 360f, 0f));
            island.Take(rock, 2f);
        }
    }

    /// <summary>
    /// Adds the dragon's parts under the given model, head toward +z and tail toward -z, and
    /// returns a fixed vector to the caller. KomodoIsland passes this method to WanderingBeast for
    /// five dragons at bearings 150 to 230.
    /// </summary>
    private Vector3 KomodoDragon(Transform model)
    {
        Material skin = _palette.Get(new Color(0.42f, 0.38f, 0.3f));
        Shapes.Visual(PrimitiveType.Capsule, "Body", model, new Vector3(0f, 0.32f, 0f),
            new Vector3(0.55f, 0.75f, 0.42f), skin, Quaternion.Euler(90f, 0f, 0f), smooth: true);
        Shapes.Visual(PrimitiveType.Sphere, "Head", model, new Vector3(0f, 0.33f, 0.95f), new Vector3(0.3f, 0.22f, 0.5f),
            skin, smooth: true);
        Shapes.Visual(PrimitiveType.Cube, "Tongue", model, new Vector3(0f, 0.28f, 1.3f), new Vector3(0.05f, 0.02f, 0.25f),
            _palette.Get(new Color(0.95f, 0.8f, 0.2f)));
        Shapes.Visual(PrimitiveType.Cube, "Tail", model, new Vector3(0f, 0.25f, -1.2f), new Vector3(0.25f, 0.18f, 1.2f), skin);
        Shapes.Visual(PrimitiveType.Cube, "TailTip", model, new Vector3(0f, 0.2f, -2.1f), new Vector3(0.12f, 0.1f, 0.8f),
            skin);
        // There are four legs, one for each side and end; the yaw and roll use the side's sign, so
        // the left and right legs mirror each other.
        foreach (int side in new[] { -1, 1 })
            foreach (int fb in new[] { -1, 1 })
                Shapes.Visual(PrimitiveType.Cube, "Leg", model, new Vector3(side * 0.38f, 0.14f, fb * 0.4f),
                    new Vector3(0.35f, 0.14f, 0.16f), skin, Quaternion.Euler(0f, fb * side * 20f, side * 25f));
        return new Vector3(0.9f, 0.6f, 3.4f);
    }

    // ---------- Aurora island ------------------------------------------------

    private void AuroraIsland(BuiltIsland island, Transform theme)
    {
        // Shimmering curtains of light high over the island
        Transform aurora = Shapes.Group("Aurora", theme, island.At(180f, 0.4f) + Vector3.up * 45f,
            Quaternion.LookRotation(island.Towards(90f))).transform;
        Material green = _palette.Get(new Color(0.3f, 1f, 0.55f), glow: true);
        Material violet = _palette.Get(new Color(0.7f, 0.4f, 1f), glow: true);
        // The parent group floats 45 above At(180, 0.4) and faces Towards(90). The three curtains
        // under it each rise 6 above the last and sit at local z -12, 0 and 12.
        for (int band = 0; band < 3; band++)
        {
            Transform curtain = Shapes.Group("Curtain", aurora, new Vector3(0f, band * 6f, band * 12f - 12f)).transform;
            for (int i = 0; i < 24; i++)
            {
                // The panels sit at x = -46, -42, … 46 and are 4.2 wide, so neighbours overlap by
                // 0.2. The z offset 5·sin(i·0.55 + band) snakes the curtain, and the yaw 30·cos of
                // the same angle follows that curve's slope. Each green panel runs from 0 up to h,
                // which varies between 6 and 14.
                float x = -46f + i * 4f;
                float wave = Mathf.Sin(i * 0.55f + band) * 5f;
                float h = 10f + 4f * Mathf.Sin(i * 0.9f + band * 2f);
                Shapes.Visual(PrimitiveType.Cube, "Light", curtain, new Vector3(x, h / 2f, wave),
                    new Vector3(4.2f, h, 0.1f), green, Quaternion.Euler(0, Mathf.Cos(i * 0.55f + band) * 30f, 0));
                // The violet cap is 3 tall and centred at h + 1.5, so it starts exactly at the
                // green panel's top.
                Shapes.Visual(PrimitiveType.Cube, "Top", curtain, new Vector3(x, h + 1.5f, wave),
                    new Vector3(4.2f, 3f, 0.1f), violet, Quaternion.Euler(0, Mathf.Cos(i * 0.55f + band) * 30f, 0));
            }
            // Each curtain's Spinner has zero rotation and only bob settings, which grow with
            // band: amplitude 1.5, 2, 2.5 and speed 0.15, 0.2, 0.25, so the three layers move out
            // of step.
            Spinner drift = curtain.gameObject.AddComponent<Spinner>();
            drift.degreesPerSecond = Vector3.zero;
            drift.bobAmplitude = 1.5f + band * 0.5f;
            drift.bobSpeed = 0.15f + band * 0.05f;
        }

        // Log cabins
        Material logs = _palette.Get(new Color(0.5f, 0.32f, 0.2f));
        Material snow = _palette.Get(new Color(0.95f, 0.97f, 1f));
        Material warm = _palette.Get(new Color(1f, 0.8f, 0.45f), glow: true);
        for (int s = 0; s < 3; s++)
        {
            // The three cabins sit at bearings 150, 185 and 220 with factor 0.5 and are placed
            // without an IsFree check.
            Vector3 spot = island.At(150f + s * 35f, 0.5f);
            Transform cabin = Facing(theme, "Cabin", island, spot);
            Shapes.Solid(PrimitiveType.Cube, "Walls", cabin, new Vector3(0f, 1.3f, 0f), new Vector3(4.4f, 2.6f, 3.6f), logs);
            foreach (int sign in new[] { -1, 1 })
                Shapes.Visual(PrimitiveType.Cube, "Roof", cabin, new Vector3(sign * 1.25f, 3.2f, 0f),
                    new Vector3(2.9f, 0.25f, 4.2f), snow, Quaternion.Euler(0f, 0f, sign * -32f));
            // The window and door sit at z 1.81, 0.01 in front of the walls' face at 1.8.
            Shapes.Visual(PrimitiveType.Cube, "Window", cabin, new Vector3(1.1f, 1.5f, 1.81f),
                new Vector3(0.9f, 0.8f, 0.04f), warm);
            Shapes.Visual(PrimitiveType.Cube, "Door", cabin, new Vector3(-0.9f, 1f, 1.81f), new Vector3(0.9f, 2f, 0.04f),
                _palette.Get(new Color(0.3f, 0.18f, 0.1f)));
            Shapes.Visual(PrimitiveType.Cube, "Chimney", cabin, new Vector3(1.2f, 3.8f, -0.8f), new Vector3(0.5f, 1.2f, 0.5f),
                _palette.Get(GreyboxPalette.Stone));
            Batching.Combine(cabin.gameObject);
            island.Take(spot, 3.5f);
        }

        // A glass igloo
        Vector3 dome = island.At(60f, 0.45f);
        Transform igloo = Facing(theme, "GlassIgloo", island, dome);
        // The sphere is centred on the igloo's origin, so half of its 5-unit diameter lies below
        // it; the bed at z 2.2 stays inside the 2.5 radius.
        Shapes.Solid(PrimitiveType.Sphere, "Dome", igloo, Vector3.zero, new Vector3(5f, 5f, 5f),
            _palette.Get(new Color(0.75f, 0.88f, 0.95f)));
        Shapes.Visual(PrimitiveType.Cube, "Bed", igloo, new Vector3(0, 0.3f, 2.2f), new Vector3(1.6f, 0.4f, 1f),
            _palette.Get(new Color(0.85f, 0.3f, 0.3f)));
        Batching.Combine(igloo.gameObject);
        island.Take(dome, 3f);

        // Reindeer that actually wander about
        for (int i = 0; i < 4; i++)
            WanderingBeast(theme, "Reindeer", island.At(200f + i * 20f, 0.62f), island.At(220f, 0.6f),
                new Vector2(8f, 6f), 0.7f, 0f, Reindeer);
    }

    /// <summary>
    /// Builds the reindeer under model, with neck and head toward +z, and returns a fixed vector to
    /// the caller. AuroraIsland passes it to WanderingBeast for four animals starting at bearings
    /// 200 to 260 with factor 0.62.
    /// </summary>
    private Vector3 Reindeer(Transform model)
    {
        Material hide = _palette.Get(new Color(0.5f, 0.4f, 0.32f));
        Material tan = _palette.Get(new Color(0.8f, 0.72f, 0.58f));
        Shapes.Visual(PrimitiveType.Capsule, "Body", model, new Vector3(0f, 1.1f, 0f),
            new Vector3(0.6f, 0.75f, 0.6f), hide, Quaternion.Euler(90f, 0f, 0f), smooth: true);
        Shapes.Visual(PrimitiveType.Sphere, "Neck", model, new Vector3(0, 1.35f, 0.65f), new Vector3(0.4f, 0.45f, 0.45f),
            _palette.Get(new Color(0.88f, 0.85f, 0.78f)), smooth: true);
        Shapes.Visual(PrimitiveType.Sphere, "Head", model, new Vector3(0, 1.7f, 0.95f), new Vector3(0.28f, 0.28f, 0.45f),
            hide, smooth: true);
        // For each side there are two legs at z ±0.5 plus an antler and a tine, whose roll angles
        // take the side's sign so the pair mirrors.
        foreach (int side in new[] { -1, 1 })
        {
            foreach (int fb in new[] { -1, 1 })
                Shapes.Visual(PrimitiveType.Cylinder, "Leg", model, new Vector3(side * 0.2f, 0.4f, fb * 0.5f),
                    new Vector3(0.12f, 0.4f, 0.12f), hide);
            // antler, swept back and out
            Shapes.Visual(PrimitiveType.Cube, "Antler", model, new Vector3(side * 0.2f, 2.15f, 0.85f),
                new Vector3(0.06f, 0.7f, 0.06f), tan, Quaternion.Euler(-20f, 0f, side * -25f));
            Shapes.Visual(PrimitiveType.Cube, "Tine", model, new Vector3(side * 0.32f, 2.3f, 0.95f),
                new Vector3(0.05f, 0.35f, 0.05f), tan, Quaternion.Euler(30f, 0f, side * -50f));
        }
        return new Vector3(0.7f, 2.3f, 1.8f);
    }
}
}
