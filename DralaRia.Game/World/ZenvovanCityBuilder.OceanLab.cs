using System;
using System.Linq;
using DralaRia.Game.Pets;
using DralaRia.Learning;
using DralaRia.Missions;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        private void OceanLabIsland(BuiltIsland island, Transform theme)
        {
            Material white = _palette.Get(new Color(0.95f, 0.96f, 0.97f));
            Material glass = _palette.Get(new Color(0.45f, 0.75f, 0.95f), glow: true);
            Material darkMetal = _palette.Get(new Color(0.2f, 0.22f, 0.25f));

            Transform lab = Summit(island, theme, "Laboratory");
            Shapes.Bevel("Building", lab, new Vector3(0f, 2.2f, -2f), new Vector3(14f, 4.4f, 7f),
                RailGradient, white);
            Shapes.Visual(PrimitiveType.Cube, "Windows", lab,
                new Vector3(0f, 2.6f, -2f + 7f * 0.5f + 0.02f), new Vector3(12f, 1.4f, 0.05f), glass);
            Shapes.Visual(PrimitiveType.Cube, "Door", lab,
                new Vector3(0f, 1.1f, -2f + 7f * 0.5f + 0.02f), new Vector3(1.6f, 2.2f, 0.05f),
                _palette.Get(new Color(0.15f, 0.4f, 0.65f)));
            Shapes.Visual(PrimitiveType.Cube, "Stripe", lab,
                new Vector3(0f, 4.2f, -2f + 7f * 0.5f + 0.03f), new Vector3(14f, 0.3f, 0.05f),
                _palette.Get(new Color(0.1f, 0.5f, 0.75f)));

            // Satellite dish with a slow idle so the lab looks alive.
            GameObject dishGroup = Shapes.Group("Dish", lab, new Vector3(-4f, 4.4f, -3f));
            Transform dish = dishGroup.transform;
            Shapes.Visual(PrimitiveType.Cylinder, "Stand", dish,
                new Vector3(0f, 0.6f, 0f), new Vector3(0.2f, 0.6f, 0.2f), darkMetal);
            Shapes.Visual(PrimitiveType.Sphere, "Bowl", dish,
                new Vector3(0f, 1.6f, 0f), new Vector3(2.4f, 0.5f, 2.4f), white,
                localRotation: Quaternion.Euler(-35f, 0f, 0f), smooth: true);
            dish.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0f, 8f, 0f);
            Shapes.Visual(PrimitiveType.Cylinder, "Aerial", lab,
                new Vector3(4.5f, 6.4f, -3.5f), new Vector3(0.08f, 2f, 0.08f), darkMetal);
            Shapes.Visual(PrimitiveType.Sphere, "AerialLight", lab,
                new Vector3(4.5f, 8.45f, -3.5f), Vector3.one * 0.25f,
                _palette.Get(new Color(1f, 0.25f, 0.2f), glow: true));
            island.Take(island.Centre, 9f);

            // Glass aquarium wall with a colourful fish tank behind it.
            Vector3 aquarium = island.At(150f, PlatformRise);
            if (island.IsFree(aquarium, 6f))
            {
                Transform wall = Facing(theme, "Aquariums", island, aquarium);
                wall.Rotate(0f, 180f, 0f);
                Shapes.Bevel("Back", wall, new Vector3(0f, 1.8f, -0.6f),
                    new Vector3(10f, 3.6f, 0.8f), 0.06f, white);
                Shapes.Visual(PrimitiveType.Cube, "Roof", wall, new Vector3(0f, 3.75f, 0.6f),
                    new Vector3(10.4f, 0.2f, 3.2f), white);
                for (int side = -1; side <= 1; side += 2)
                    Shapes.Solid(PrimitiveType.Cube, "Wall", wall, new Vector3(side * 5f, 1.8f, 0.6f),
                        new Vector3(0.3f, 3.6f, 3f), white);

                Color[] tanks =
                {
                    new Color(0.15f, 0.45f, 0.8f), new Color(0.1f, 0.6f, 0.7f), new Color(0.2f, 0.35f, 0.7f),
                };
                Color[] palette =
                {
                    new Color(1f, 0.55f, 0.1f), new Color(1f, 0.9f, 0.2f), new Color(0.95f, 0.3f, 0.5f), new Color(0.3f, 0.9f, 0.6f),
                };
                for (int t = 0; t < 3; t++)
                {
                    float x = -3.2f + t * 3.2f;
                    Shapes.Visual(PrimitiveType.Cube, "Water", wall, new Vector3(x, 1.8f, -0.17f),
                        new Vector3(2.8f, 2.4f, 0.04f), _palette.Get(tanks[t], glow: true));
                    Shapes.Visual(PrimitiveType.Cube, "Frame", wall, new Vector3(x, PlatformRise, -0.12f),
                        new Vector3(3f, 0.12f, 0.12f), darkMetal);
                    for (int f = 0; f < 4; f++)
                        Shapes.Visual(PrimitiveType.Sphere, "Fish", wall,
                            new Vector3(x - 0.9f + f * 0.6f, 1.2f + (f % 3) * 0.5f, -0.12f),
                            new Vector3(0.4f, 0.24f, 0.05f), _palette.Get(palette[(t + f) % palette.Length]), smooth: true);
                }
                // An octopus in the middle tank, its arms spread.
                Shapes.Visual(PrimitiveType.Sphere, "Octopus", wall, new Vector3(0f, 2.4f, -0.1f),
                    new Vector3(0.6f, 0.7f, 0.05f), _palette.Get(new Color(0.9f, 0.35f, 0.3f)));
                for (int a = 0; a < 6; a++)
                    Shapes.Visual(PrimitiveType.Cube, "Arm", wall,
                        new Vector3(-0.5f + a * 0.2f, 1.75f, -0.1f), new Vector3(0.07f, 0.7f, 0.04f),
                        _palette.Get(new Color(0.9f, 0.35f, 0.3f)), localRotation: Quaternion.Euler(0f, 0f, (a - 2.5f) * 10f));
                // A glowing jellyfish in the last tank.
                Shapes.Visual(PrimitiveType.Sphere, "Jellyfish", wall, new Vector3(3.2f, 2.5f, -0.1f),
                    new Vector3(0.7f, 0.45f, 0.05f), _palette.Get(new Color(0.95f, 0.75f, 1f), glow: true));
                Batching.Combine(wall.gameObject);
                island.Take(aquarium, 6f);
            }

            // A submarine bobbing on the surface, with a few portholes along its side.
            Vector3 subAt = OffCoast(island, -80f, 7f);
            Transform sub = Shapes.Group("Submarine", theme,
                new Vector3(subAt.x, SeaLevel, subAt.z),
                Quaternion.LookRotation(island.Towards(10f))).transform;
            Transform hull = Shapes.Group("Model", sub, Vector3.zero).transform;

            Material steel = _palette.Get(new Color(1f, 0.82f, 0.1f));
            Shapes.Visual(PrimitiveType.Capsule, "Hull", hull, new Vector3(0f, 0.1f, 0f),
                new Vector3(2f, 3f, 2f), steel, Quaternion.Euler(90f, 0f, 0f), smooth: true);
            Shapes.Visual(PrimitiveType.Cylinder, "Tower", hull, new Vector3(0f, 1.3f, 0.4f),
                new Vector3(1f, 0.5f, 1.4f), steel, smooth: true);
            Shapes.Visual(PrimitiveType.Cylinder, "Periscope", hull, new Vector3(0f, 2.3f, 0.6f),
                new Vector3(0.12f, 0.6f, 0.12f), darkMetal);
            for (int f = 0; f < 3; f++)
            for (int side = -1; side <= 1; side += 2)
                Shapes.Visual(PrimitiveType.Sphere, "Porthole", hull,
                    new Vector3(side * 0.96f, 0.3f, -1f + f * 1f),
                    new Vector3(0.1f, 0.4f, 0.4f), glass);
            Shapes.Visual(PrimitiveType.Cylinder, "Propeller", hull, new Vector3(0f, 0.1f, -3.05f),
                new Vector3(1.2f, 0.05f, 0.2f), darkMetal, Quaternion.Euler(90f, 0f, 0f));
            Spinner wave = hull.gameObject.AddComponent<Spinner>();
            wave.degreesPerSecond = Vector3.zero;
            wave.bobAmplitude = 0.12f;
            wave.bobSpeed = 0.9f;

            // A row of solar panels wherever there is room for them.
            for (int p = 0; p < 4; p++)
            {
                Vector3 at = island.At(200f + p * 12f, 0.6f);
                if (!island.IsFree(at, 1.8f))
                    continue;
                Transform panels = Facing(theme, "SolarPanel", island, at);
                Shapes.Solid(PrimitiveType.Cylinder, "Post", panels, new Vector3(0f, 0.6f, 0f),
                    new Vector3(0.12f, 0.6f, 0.12f), darkMetal);
                Shapes.Visual(PrimitiveType.Cube, "Panel", panels, new Vector3(0f, 1.3f, 0f),
                    new Vector3(2.4f, 0.06f, 1.5f), _palette.Get(new Color(0.12f, 0.2f, 0.45f)),
                    Quaternion.Euler(30f, 0f, 0f));
                island.Take(at, 1.6f);
            }

            // Research buoys with a lamp, bobbing off the coast.
            for (int b = 0; b < 3; b++)
            {
                Vector3 at = OffCoast(island, 150f + b * 50f, 24f);
                Transform buoy = Shapes.Group("ResearchBuoy", theme,
                    new Vector3(at.x, SeaLevel, at.z)).transform;
                Shapes.Visual(PrimitiveType.Cylinder, "Float", buoy, Vector3.zero,
                    new Vector3(1.2f, 0.4f, 1.2f), steel);
                Shapes.Visual(PrimitiveType.Cylinder, "Mast", buoy, new Vector3(0f, 1.2f, 0f),
                    new Vector3(0.08f, 1f, 0.08f), darkMetal);
                Shapes.Visual(PrimitiveType.Sphere, "Light", buoy, new Vector3(0f, 2.3f, 0f),
                    Vector3.one * 0.25f, _palette.Get(new Color(1f, 0.9f, 0.3f), glow: true));
                Spinner bob = buoy.gameObject.AddComponent<Spinner>();
                bob.degreesPerSecond = Vector3.zero;
                bob.bobAmplitude = 0.12f;
                bob.bobSpeed = 1.1f + b * 0.2f;
            }
        }

        private void SaltIsland(BuiltIsland island, Transform theme)
        {
            Material white = _palette.Get(new Color(0.98f, 0.98f, 0.96f));
            Material stone = _palette.Get(new Color(0.72f, 0.62f, 0.48f));
            Color[] tints =
            {
                new Color(0.55f, 0.8f, 0.9f), new Color(0.7f, 0.85f, 0.92f),
                new Color(0.95f, 0.75f, 0.8f), new Color(0.92f, 0.94f, 0.95f),
            };

            // Evaporation pans in the middle of the island, turned toward the city.
            Transform pans = Shapes.Group("SaltPans", theme, OnGround(island.Centre),
                Quaternion.LookRotation(island.ToCity)).transform;
            for (int row = 0; row < 3; row++)
            for (int col = 0; col < 4; col++)
            {
                Vector3 at = new Vector3((col - 1.5f) * 6.6f, 0f, (row - 1f) * 5.1f - 3f);
                Color tint = tints[(row + col) % tints.Length];
                Shapes.Visual(PrimitiveType.Cube, "Water", pans, at + new Vector3(0f, 0.06f, 0f),
                    new Vector3(6f, 0.04f, 4.5f), _palette.Get(tint, glow: tint.r > 0.9f));
                // A raised rim around each pan, as in a real salt works.
                for (int k = -1; k <= 1; k += 2)
                {
                    Shapes.Solid(PrimitiveType.Cube, "Wall", pans, at + new Vector3(k * 3.15f, 0.12f, 0f),
                        new Vector3(0.3f, 0.24f, 5.1f), stone);
                    Shapes.Solid(PrimitiveType.Cube, "Wall", pans, at + new Vector3(0f, 0.12f, k * 2.4f),
                        new Vector3(6.6f, 0.24f, 0.3f), stone);
                }
            }
            // Salt heaps drying on the banks.
            for (int h = 0; h < 4; h++)
                Shapes.Solid(PrimitiveType.Sphere, "SaltHeap", pans,
                    new Vector3(-9f + h * 6f, 0f, 7.5f),
                    new Vector3(3.6f, 2.8f + (h % 2) * 0.8f, 3.6f), white);
            // A wheelbarrow of salt, loaded, by the nearest pans.
            Material wood = _palette.Get(GreyboxPalette.Wood);
            Transform barrow = Shapes.Group("Wheelbarrow", pans, new Vector3(4.5f, 0f, 10.5f),
                Quaternion.Euler(0f, 30f, 0f)).transform;
            Shapes.Visual(PrimitiveType.Cube, "Tray", barrow, new Vector3(0f, 0.6f, 0f),
                new Vector3(0.9f, 0.35f, 1.2f), wood);
            Shapes.Visual(PrimitiveType.Sphere, "Load", barrow, new Vector3(0f, 0.8f, 0f),
                new Vector3(0.8f, 0.35f, 1f), white);
            Shapes.Visual(PrimitiveType.Cylinder, "Wheel", barrow, new Vector3(0f, 0.25f, 0.75f),
                new Vector3(0.5f, 0.06f, 0.5f), _palette.Get(GreyboxPalette.Dark), Quaternion.Euler(0, 0, 90));
            for (int side = -1; side <= 1; side += 2)
                Shapes.Visual(PrimitiveType.Cube, "Handle", barrow,
                    new Vector3(side * 0.35f, 0.6f, -0.9f), new Vector3(0.06f, 0.06f, 1f),
                    wood, Quaternion.Euler(-10f, 0f, 0f));
            // Two rakes leaning by the pans.
            for (int t = 0; t < 2; t++)
            {
                Transform rake = Shapes.Group("Rake", pans, new Vector3(-12f, 0f, 9f + t * 0.8f),
                    Quaternion.Euler(0f, 0f, 70f)).transform;
                Shapes.Visual(PrimitiveType.Cylinder, "Shaft", rake, new Vector3(0f, 1.2f, 0f),
                    new Vector3(0.06f, 1.2f, 0.06f), wood);
                Shapes.Visual(PrimitiveType.Cube, "Head", rake, new Vector3(0f, 2.4f, 0f),
                    new Vector3(0.9f, 0.12f, 0.1f), wood);
            }
            Batching.Combine(pans.gameObject);
            island.Take(island.Centre, 15f);
            island.Take(pans.TransformPoint(new Vector3(0f, 0f, 8.5f)), 8f);

            // A windmill with turning sails, where there is room for it.
            Vector3 millAt = island.At(ExpectedParts, 0.72f);
            if (island.IsFree(millAt, 3f))
            {
                Transform mill = Facing(theme, "Windmill", island, millAt);
                mill.Rotate(0f, 180f, 0f);
                Shapes.Solid(PrimitiveType.Cylinder, "Tower", mill, new Vector3(0f, 3f, 0f),
                    new Vector3(2.4f, 3f, 2.4f), _palette.Get(new Color(0.95f, 0.93f, 0.88f)));
                Shapes.Visual(PrimitiveType.Sphere, "Cap", mill, new Vector3(0f, 6.1f, 0f),
                    new Vector3(2.6f, 1.4f, 2.6f), _palette.Get(new Color(0.55f, 0.3f, 0.2f)));
                Transform sails = Shapes.Group("Sails", mill, new Vector3(0f, 5.6f, 1.45f)).transform;
                for (int s = 0; s < 4; s++)
                    Shapes.Visual(PrimitiveType.Cube, "Sail", sails,
                        Quaternion.Euler(0f, 0f, s * 90f) * new Vector3(0f, 1.8f, 0f),
                        new Vector3(0.7f, 3.4f, 0.05f), _palette.Get(GreyboxPalette.White),
                        Quaternion.Euler(0, 0, s * 90));
                sails.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0, 0, 30);
                island.Take(millAt, 3f);
            }

            // Flamingos wandering near the pans.
            for (int f = 0; f < 5; f++)
                WanderingBeast(theme, "Flamingo", island.At(200f + f * 15f, 0.6f),
                    island.At(220f, 0.62f), new Vector2(5f, 4f), 0.3f, 0f, Flamingo);
        }

        /// <summary>Pink, long-necked and long-legged.</summary>
        private Vector3 Flamingo(Transform model)
        {
            Material pink = _palette.Get(new Color(1f, 0.55f, 0.62f));
            Material dark = _palette.Get(new Color(0.1f, 0.1f, 0.1f));
            Shapes.Visual(PrimitiveType.Sphere, "Body", model, new Vector3(0f, 1.15f, 0f),
                new Vector3(0.4f, 0.35f, 0.7f), pink, smooth: true);
            for (int side = -1; side <= 1; side += 2)
                Shapes.Visual(PrimitiveType.Cylinder, "Leg", model, new Vector3(side * 0.07f, 0.5f, 0f),
                    new Vector3(0.04f, 0.5f, 0.04f), pink);
            Shapes.Visual(PrimitiveType.Cylinder, "Neck", model, new Vector3(0f, 1.55f, 0.3f),
                new Vector3(0.08f, 0.35f, 0.08f), pink, Quaternion.Euler(20f, 0f, 0f));
            Shapes.Visual(PrimitiveType.Sphere, "Head", model, new Vector3(0f, 1.9f, 0.4f),
                Vector3.one * 0.15f, pink, smooth: true);
            Shapes.Visual(PrimitiveType.Cube, "Beak", model, new Vector3(0f, 1.85f, 0.52f),
                new Vector3(0.05f, 0.05f, 0.16f), dark, Quaternion.Euler(30f, 0, 0));
            return new Vector3(0.4f, 2f, 0.8f);
        }

        private void SailingIsland(BuiltIsland island, Transform theme)
        {
            // A cottage with three flags in front of it.
            Vector3 cottageAt = island.At(170f, 0.48f);
            if (island.IsFree(cottageAt, 5f))
            {
                Quaternion outward = Quaternion.LookRotation(Flat(island.Centre - cottageAt).normalized);
                Cottage(theme, OnGround(cottageAt), outward, new Vector3(6f, 3f, 4.5f),
                    new Color(0.97f, 0.97f, 0.95f), new Color(0.15f, 0.35f, 0.7f));
                Color[] flags = { new Color(0.9f, 0.15f, 0.15f), new Color(1f, 0.85f, 0.15f), new Color(0.15f, 0.55f, 0.9f) };
                for (int f = 0; f < 3; f++)
                {
                    Vector3 at = OnGround(cottageAt + outward * new Vector3(-3f + f * 3f, 0f, 4.5f));
                    Shapes.Solid(PrimitiveType.Cylinder, "FlagPole", theme, at + Vector3.up * 3f,
                        new Vector3(0.1f, 3f, 0.1f), _palette.Get(GreyboxPalette.White));
                    Shapes.Visual(PrimitiveType.Cube, "Flag", theme, at + Vector3.up * 5.5f + outward * new Vector3(0.6f, 0, 0),
                        new Vector3(1.1f, 0.7f, 0.03f), _palette.Get(flags[f]), outward);
                }
                island.Take(cottageAt, 5f);
            }

            // Small bobbing boats moored along the shore.
            Color[] boats =
            {
                new Color(0.95f, 0.95f, 0.95f), new Color(0.9f, 0.25f, 0.2f),
                new Color(0.2f, 0.5f, 0.85f), new Color(0.95f, 0.75f, 0.15f),
                new Color(0.3f, 0.7f, 0.4f),
            };
            for (int b = 0; b < 5; b++)
            {
                float bearing = 195f + b * 9f;
                Vector3 at = OffCoast(island, bearing, 1.5f);
                if (!island.IsFree(at, 1.8f))
                    continue;
                SmallBoat(theme, "Dinghy", OnGround(at),
                    Quaternion.LookRotation(island.Towards(bearing + 180f)), 3.6f,
                    boats[b], mast: true);
                island.Take(at, 1.8f);
            }

            // A regatta course out to sea.
            Color[] marks = { new Color(1f, 0.45f, 0.1f), new Color(1, 0.85f, 0.1f), new Color(0.2f, 0.75f, 0.3f) };
            for (int m = 0; m < 6; m++)
            {
                Vector3 at = OffCoast(island, 150f + m * 22f, 26f + (m % 2) * 6f);
                Transform buoy = Shapes.Group("RegattaBuoy", theme, new Vector3(at.x, SeaLevel, at.z)).transform;
                Shapes.Visual(PrimitiveType.Cylinder, "Mark", buoy, new Vector3(0f, 0.6f, 0f),
                    new Vector3(0.9f, 0.9f, 0.9f), _palette.Get(marks[m % marks.Length]), smooth: true);
                Spinner bob = buoy.gameObject.AddComponent<Spinner>();
                bob.degreesPerSecond = Vector3.zero;
                bob.bobAmplitude = 0.12f;
                bob.bobSpeed = 1.2f + m * 0.1f;
            }

            // The race itself: two sailboats circling the course.
            GameObject race = Shapes.Group("Course", theme,
                OffCoast(island, 200f, 26f) + Vector3.up * SeaLevel);
            for (int b = 0; b < 2; b++)
            {
                SmallBoat(race.transform, "Sailboat",
                    new Vector3(0f, -0.15f, 0f) + Quaternion.Euler(0f, b * 180f, 0f) * new Vector3(PitchWidth, 0f, 0f),
                    Quaternion.Euler(0f, b * 180f, 8f), 4.2f, boats[b + 1], mast: true);
            }
            race.AddComponent<Spinner>().degreesPerSecond = new Vector3(0f, -10f, 0f);

            // A lighthouse with a revolving beam.
            Vector3 lightAt = island.At(-110f, 0.82f);
            if (island.IsFree(lightAt, 3f))
            {
                Transform light = Shapes.Group("Lighthouse", theme, OnGround(lightAt)).transform;
                for (int band = 0; band < 5; band++)
                    Shapes.Solid(PrimitiveType.Cylinder, "Band", light,
                        new Vector3(0f, 1f + band * 2f, 0f), new Vector3(2.6f - band * 0.15f, 1f, 2.6f - band * 0.15f),
                        _palette.Get(band % 2 == 0 ? new Color(0.85f, 0.15f, 0.15f) : GreyboxPalette.White));
                Shapes.Visual(PrimitiveType.Cylinder, "Lantern", light, new Vector3(0f, 10.8f, 0f),
                    new Vector3(1.4f, 0.8f, 1.4f), _palette.Get(new Color(1f, 0.95f, 0.6f), glow: true));
                Shapes.Visual(PrimitiveType.Sphere, "Dome", light, new Vector3(0f, 11.7f, 0f),
                    new Vector3(1.6f, 0.9f, 1.6f), _palette.Get(new Color(0.85f, 0.15f, 0.15f)));
                Transform beam = Shapes.Group("Beam", light, new Vector3(0f, 10.8f, 0f)).transform;
                Shapes.Visual(PrimitiveType.Cube, "Ray", beam, new Vector3(0f, 0f, 4f),
                    new Vector3(0.5f, 0.5f, 7f), _palette.Get(new Color(1f, 0.97f, 0.75f), glow: true));
                beam.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0, 45, 0);
                island.Take(lightAt, 3f);
            }
            // Gulls circling above the shore.
            Gulls(theme, island.At(200f, 0.9f) + Vector3.up * 13f, 4, 9f, 20f);
        }

        private bool BuildTrainIslandTheme(BuiltIsland island, Transform theme)
        {
            switch (island.Theme)
            {
                case "mine":
                    MineIsland(island, theme);
                    return true;
                case "sequoia":
                    SequoiaIsland(island, theme);
                    return true;
                case "geyser":
                    GeyserIsland(island, theme);
                    return true;
                case "bamboo":
                    BambooIsland(island, theme);
                    return true;
                case "terraces":
                    TerracesIsland(island, theme);
                    return true;
                case "savanna":
                    SavannaIsland(island, theme);
                    return true;
                case "mangrove":
                    MangroveIsland(island, theme);
                    return true;
                case "ruins":
                    RuinsIsland(island, theme);
                    return true;
                case "fossils":
                    FossilsIsland(island, theme);
                    return true;
                case "bees":
                    BeesIsland(island, theme);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Turns a smooth height into flat steps with a short eased riser between them.</summary>
        private static float TerracedHill(float height)
        {
            const float step = 1.5f;
            float level = height / step;
            float floor = Mathf.Floor(level);
            float riser = Mathf.InverseLerp(0.8f, 1f, level - floor);
            float eased = riser * riser * (3f - 2f * riser);
            return (floor + eased) * step;
        }

        /// <summary>A group on the ground at <paramref name="at"/>, facing the island's centre.</summary>
        private Transform Facing(Transform theme, string name, BuiltIsland island, Vector3 at)
        {
            Vector3 inward = Flat(island.Centre - at);
            Vector3 look = inward.sqrMagnitude > 0.01f ? inward.normalized : island.ToCity;
            return Shapes.Group(name, theme, OnGround(at), Quaternion.LookRotation(look)).transform;
        }
    }
}
