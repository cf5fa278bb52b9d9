/*
 * Builds the prize scenery for the vehicle builder. It stands a chosen machine on a stone plinth,
 * mounts chapter-four accessory parts on a vehicle that already exists, and builds an airship.
 * Each builder makes a group turned by yaw about the vertical axis under the given parent, then
 * places primitives through a Kit bound to that group and the shared _palette. Coordinates are
 * therefore in the group's local space. The part method handles its own fits by name, returns true
 * for each of them, and hands any other fit to PrizePartThirdRing, returning that method's answer.
 */
using DralaRia.Content;
using DralaRia.Core;
using DralaRia.Dialogue;
using UnityEngine;

namespace DralaRia.Game.World
{
    public sealed partial class VehicleBuilder
    {
        /// <summary>
        /// A stone plinth with a prize vehicle on it, under a group at parent-local
        /// <paramref name="localPosition"/> facing yaw <paramref name="yaw"/> degrees. <paramref name="kind"/>
        /// picks the vehicle (tunnel_borer, zipline, rover, steam_train, sledge, snowmobile, parade_float,
        /// tram, bus, double_decker, tractor); any other kind gets a plain coloured block. Returns the group.
        /// </summary>
        private Transform MachineOnPlinth(Transform parent, Vector3 localPosition, float yaw, string kind,
            Color color)
        {
            // The group is named after kind, and everything below is placed relative to it. Moving
            // or turning the returned transform carries the plinth and the machine together.
            Transform plinthGroup = Shapes.Group("PrizeMachine_" + kind, parent, localPosition,
                Quaternion.Euler(0f, yaw, 0f)).transform;
            // Every part in this method goes through this one Kit, so all of them become children
            // of plinthGroup and get their materials from _palette.
            var build = new Kit(plinthGroup, _palette);
            Color trim = GreyboxPalette.Dark, white = GreyboxPalette.White, stone = GreyboxPalette.Stone;
            // colour2 is the requested colour mixed halfway toward white. It is the lighter accent
            // colour that several machines use. For example, pure red (1,0,0) becomes (1,0.5,0.5).
            Color colour2 = Color.Lerp(color, Color.white, 0.5f);
            // The slab is centred at y 0.1 with a height of 0.2, so its top is at y 0.2. The
            // machines' lowest pieces are set to rest near that height. Its length of 4.2 puts the
            // front face at z 2.1.
            build.Solid(PrimitiveType.Cube, stone, 0f, 0.1f, 0f, 2.3f, 0.2f, 4.2f, 0f);
            // This thin coloured plate sits at z 2.101, just 0.001 in front of the slab's face at
            // 2.1. That keeps it from lying exactly in the same plane as the stone.
            build.Cube(color, 0f, 0.1f, 2.101f, 1.4f, 0.08f, 0.01f, 0f, 0f, 0f);

            // Kind is matched as an exact, case-sensitive string. Any spelling that does not match
            // falls through to the default block at the bottom.
            switch (kind)
            {
                case "tunnel_borer": // a big drill head on the front, rotated 90 so the spiral sticks out
                    // The 90-degree turn about x lays the cylinder's axis along z, so the drill
                    // body points forward. The ring on the next line uses the same rotation.
                    build.Cyl(color, 0f, 1.15f, -0.2f, 1.7f, 1.3f, 1.7f, 90f, 0f, 0f);
                    build.Cyl(trim, 0f, 1.15f, 1.15f, 1.8f, 0.08f, 1.8f, 90f, 0f, 0f);
                    // Eight studs are spaced 45 degrees apart on a circle of radius 0.6 around the
                    // drill axis at y 1.15. For example, i = 2 gives an angle of 90 degrees, which
                    // puts the stud at x 0.6, y 1.15.
                    for (int i = 0; i < 8; i++)
                    {
                        float angle = i * 45f * Mathf.Deg2Rad;
                        build.Cube(stone, Mathf.Sin(angle) * 0.6f, 1.15f + Mathf.Cos(angle) * 0.6f, 1.25f,
                            0.12f, 0.12f, 0.14f, 0f, 0f, 0f);
                    }
                    // These two thin bars make a cross on the drill face. The first lies along x
                    // and the second along y, and both are 1.6 long and centred on the axis.
                    build.Cube(stone, 0f, 1.15f, 1.24f, 1.6f, 0.1f, 0.04f, 0f, 0f, 0f);
                    build.Cube(stone, 0f, 1.15f, 1.24f, 0.1f, 1.6f, 0.04f, 0f, 0f, 0f);
                    build.Cube(colour2, 0f, 1.15f, -0.2f, 1.72f, 0.2f, 2f, 0f, 0f, 0f);
                    // The side loop runs only for -1 and +1, skipping 0, so it mirrors one piece
                    // to left and right. The same pattern is used in every case below.
                    for (int side = -1; side <= 1; side += 2)
                    {
                        build.Cube(trim, side * 0.6f, 0.35f, -0.2f, 0.25f, 0.3f, 2.6f, 0f, 0f, 0f);
                    }

                    break;

                case "zipline": // two platforms and the wire + handle between
                    // The front post is centred at y 1.5 and 2.6 tall, so its top is at 2.8. The
                    // rear post on the next line reaches 1.1 + 0.9 = 2.0. The tops differ by 0.8
                    // over a gap of 3.6 along z.
                    build.Cube(GreyboxPalette.Wood, 0f, 1.5f, 1.8f, 0.16f, 2.6f, 0.16f, 0f, 0f, 0f);
                    build.Cube(GreyboxPalette.Wood, 0f, 1.1f, -1.8f, 0.16f, 1.8f, 0.16f, 0f, 0f, 0f);
                    // tilt is the angle of the line joining the two post tops: atan2(0.8, 3.6) is
                    // about 12.5 degrees. The wire is 3.7 long, close to the distance between the
                    // tops, which is the square root of 0.8² + 3.6², about 3.69.
                    float tilt = Mathf.Atan2(0.8f, 3.6f) * Mathf.Rad2Deg;
                    build.Cube(stone, 0f, 2.3f, 0f, 0.03f, 0.03f, 3.7f, tilt, 0f, 0f);
                    // The handle block gets the same tilt as the wire so that it sits along it.
                    // The two hanger rods below are splayed by ±10 degrees about z, mirrored by
                    // side.
                    build.Cube(color, 0f, 2.25f, 0.2f, 0.12f, 0.16f, 0.3f, tilt, 0f, 0f);
                    for (int side = -1; side <= 1; side += 2)
                    {
                        build.Cube(stone, side * 0.15f, 1.8f, 0.2f, 0.02f, 0.8f, 0.02f, 0f, 0f, side * -10f);
                    }
                    build.Cube(color, 0f, 1.4f, 0.2f, 0.45f, 0.06f, 0.3f, 0f, 0f, 0f);
                    build.Cube(colour2, 0f, 1.55f, 0.07f, 0.45f, 0.3f, 0.05f, 0f, 0f, 0f);
                    break;

                case "rover": // wheeled six-wheel body, tall mast and camera box
                    for (int side = -1; side <= 1; side += 2)
                    {
                        // The inner loop with w from -1 to 1 includes 0. That gives three wheels
                        // per side at z -1.1, 0 and 1.1, six wheels in all.
                        for (int w = -1; w <= 1; w++)
                        {
                            build.Cyl(trim, side * 0.85f, 0.5f, w * 1.1f, 0.6f, 0.12f, 0.6f, 0f, 0f, 90f);
                        }

                        build.Cube(stone, side * 0.75f, 0.8f, 0f, 0.06f, 0.06f, 2.4f, 0f, 0f, 0f);
                    }

                    build.Solid(PrimitiveType.Cube, white, 0f, 1f, 0f, 1.3f, 0.4f, 2f, 0f);
                    // This dark blue slab is the rover's solar panel, lying flat on top of the
                    // body. The same colour is used for the rocket's solar panels in
                    // PrizePartChapter4.
                    build.Cube(new Color(0.15f, 0.25f, 0.55f), 0f, 1.22f, -0.3f, 1.5f, 0.03f, 1.4f, 0f, 0f, 0f);
                    build.Cube(color, 0f, 1f, 1.01f, 1f, 0.2f, 0.01f, 0f, 0f, 0f);
                    // The mast is offset to x 0.4 and carries the camera box at y 2.25. The two
                    // lens discs below sit at x 0.3 and 0.5 on the box's front face.
                    build.Cube(stone, 0.4f, 1.7f, 0.75f, 0.08f, 1f, 0.08f, 0f, 0f, 0f);
                    build.Cube(white, 0.4f, 2.25f, 0.75f, 0.4f, 0.2f, 0.25f, 0f, 0f, 0f);
                    for (int lens = -1; lens <= 1; lens += 2)
                    {
                        build.Cyl(trim, 0.4f + lens * 0.1f, 2.25f, 0.88f, 0.08f, 0.01f, 0.08f, 90f, 0f, 0f);
                    }
                    break;

                case "steam_train": // two rails with wooden sleepers underneath
                    for (int side = -1; side <= 1; side += 2)
                    {
                        build.Cube(stone, side * 0.55f, 0.24f, 0f, 0.08f, 0.08f, 4f, 0f, 0f, 0f);
                    }

                    // Six sleepers are placed at z = -1.75 + i × 0.7, which gives -1.75, -1.05,
                    // -0.35, 0.35, 1.05 and 1.75. That spacing is symmetric about the centre and
                    // stays inside the 4-long rails.
                    for (int i = 0; i < 6; i++)
                    {
                        build.Cube(GreyboxPalette.Wood, 0f, 0.22f, -1.75f + i * 0.7f, 1.5f, 0.04f, 0.2f, 0f, 0f, 0f);
                    }

                    build.Cube(trim, 0f, 0.75f, 0f, 1.2f, 0.25f, 3.6f, 0f, 0f, 0f);
                    // The boiler is a cylinder laid along z. The smokebox disc at z 1.52 caps its
                    // front, and the chimney and its flared top stand upright on it.
                    build.Cyl(color, 0f, 1.3f, 0.5f, 1f, 1f, 1f, 90f, 0f, 0f);
                    build.Cyl(trim, 0f, 1.3f, 1.52f, 0.9f, 0.03f, 0.9f, 90f, 0f, 0f);
                    build.Cyl(trim, 0f, 2.05f, 1.1f, 0.3f, 0.3f, 0.3f, 0f, 0f, 0f);
                    build.Cyl(trim, 0f, 2.38f, 1.1f, 0.42f, 0.05f, 0.42f, 0f, 0f, 0f);
                    build.Sphere(new Color(1f, 0.8f, 0.25f), 0f, 1.85f, 0.3f, 0.3f, 0.3f, 0.3f);
                    build.Solid(PrimitiveType.Cube, color, 0f, 1.55f, -1.15f, 1.3f, 1.3f, 1.1f, 0f);
                    build.Cube(trim, 0f, 2.25f, -1.15f, 1.45f, 0.1f, 1.3f, 0f, 0f, 0f);
                    for (int side = -1; side <= 1; side += 2)
                    {
                        // The cab is 1.3 wide, so its sides are at x ±0.65. These glass panels sit
                        // at ±0.655, just outside the walls.
                        build.Cube(_palette.Get(Glass, false), side * 0.655f, 1.8f, -1.15f, 0.01f, 0.4f, 0.5f, 0f, 0f, 0f);
                    }

                    for (int side = -1; side <= 1; side += 2)
                    {
                        for (int a = 0; a < 3; a++)
                        {
                            // Three red driving wheels per side are placed at z -0.9, 0 and 0.9.
                            // The 90-degree turn about z stands each disc up facing sideways.
                            build.Cyl(new Color(0.8f, 0.15f, 0.15f), side * 0.62f, 0.62f, -0.9f + a * 0.9f,
                                0.7f, 0.05f, 0.7f, 0f, 0f, 90f);
                        }
                    }

                    // The red block at the front is pitched -30 degrees about x, forming the
                    // sloped piece low on the nose.
                    build.Cube(new Color(0.8f, 0.15f, 0.15f), 0f, 0.5f, 1.85f, 1.2f, 0.25f, 0.3f, -30f, 0f, 0f);
                    break;

                case "sledge":
                    for (int side = -1; side <= 1; side += 2)
                    {
                        build.Cube(GreyboxPalette.Wood, side * 0.5f, 0.28f, 0f, 0.06f, 0.06f, 3.4f, 0f, 0f, 0f);
                        build.Cube(GreyboxPalette.Wood, side * 0.5f, 0.4f, 1.75f, 0.06f, 0.06f, 0.4f, -40f, 0f, 0f);
                        // Four uprights per runner, at z -1.3, -0.45, 0.4 and 1.25, hold the deck
                        // above the runners. The short pieces at z 1.75, pitched -40 degrees, curl
                        // the runner tips upward.
                        for (int a = 0; a < 4; a++)
                        {
                            build.Cube(GreyboxPalette.Wood, side * 0.5f, 0.42f, -1.3f + a * 0.85f, 0.05f, 0.25f,
                                0.05f, 0f, 0f, 0f);
                        }
                    }

                    build.Solid(PrimitiveType.Cube, GreyboxPalette.Wood, 0f, 0.57f, 0f, 1.15f, 0.06f, 3f, 0f);
                    build.Cube(color, 0f, 0.8f, -0.6f, 0.9f, 0.4f, 1f, 0f, 0f, 0f);
                    build.Cube(colour2, 0f, 0.75f, 0.6f, 0.8f, 0.3f, 0.8f, 0f, 0f, 0f);
                    for (int a = 0; a < 2; a++)
                    {
                        build.Cube(trim, 0f, 0.8f, -0.9f + a * 1.3f, 0.95f, 0.45f, 0.04f, 0f, 0f, 0f);
                    }

                    // This thin pale bar reaches forward to z 2, ahead of the runner tips.
                    build.Cube(new Color(0.85f, 0.75f, 0.5f), 0f, 0.3f, 2f, 0.04f, 0.04f, 0.5f, 0f, 0f, 0f);
                    break;

                case "snowmobile":
                    build.Solid(PrimitiveType.Cube, color, 0f, 0.8f, 0.4f, 0.9f, 0.45f, 1.3f, 0f);
                    build.Cube(color, 0f, 0.75f, 1.15f, 0.8f, 0.3f, 0.5f, 25f, 0f, 0f);
                    build.Cube(_palette.Get(Glass, false), 0f, 1.2f, 0.65f, 0.7f, 0.3f, 0.04f, -25f, 0f, 0f);
                    build.Cube(trim, 0f, 1.08f, -0.25f, 0.5f, 0.15f, 1f, 0f, 0f, 0f);
                    build.Cube(trim, 0f, 1.2f, 0.45f, 0.75f, 0.05f, 0.05f, 0f, 0f, 0f);
                    build.Cube(trim, 0f, 0.5f, -0.5f, 0.7f, 0.4f, 1.6f, 0f, 0f, 0f);
                    // The six dark tread bars run from z -1.2 to 0.2 in steps of 0.28, under the
                    // rear part of the body.
                    for (int track = 0; track < 6; track++)
                    {
                        build.Cube(stone, 0f, 0.28f, -1.2f + track * 0.28f, 0.72f, 0.04f, 0.08f, 0f, 0f, 0f);
                    }

                    for (int side = -1; side <= 1; side += 2)
                    {
                        build.Cube(stone, side * 0.45f, 0.26f, 1.2f, 0.14f, 0.04f, 1f, 0f, 0f, 0f);
                        // Each ski has a flat part at z 1.2 and a short tip at z 1.7 that is
                        // pitched -35 degrees to turn upward.
                        build.Cube(stone, side * 0.45f, 0.35f, 1.7f, 0.14f, 0.04f, 0.25f, -35f, 0f, 0f);
                        build.Cube(trim, side * 0.45f, 0.5f, 1.2f, 0.05f, 0.4f, 0.05f, 0f, 0f, 0f);
                    }

                    break;

                case "parade_float":
                    build.Solid(PrimitiveType.Cube, color, 0f, 0.65f, 0f, 2f, 0.7f, 3.8f, 0f);
                    // This four-colour table is reused in order by both rows of balls. The index i
                    // % 4 wraps, so the colours repeat once the table runs out.
                    var ball = new[]
                    {
                        new Color(1f, 0.40f, 0.55f), new Color(1f, 0.85f, 0.20f),
                        white, new Color(0.6f, 0.4f, 0.9f)
                    };
                    for (int side = -1; side <= 1; side += 2)
                    {
                        for (int i = 0; i < 7; i++)
                        {
                            // Seven balls per side are placed at z -1.6 + i × 0.53, running from
                            // -1.6 to 1.58. Their width along x is only 0.06, so each reads as a
                            // flat disc on the side of the float.
                            build.Sphere(ball[i % ball.Length], side * 1f, 0.8f, -1.6f + i * 0.53f, 0.06f, 0.3f, 0.3f);
                        }
                    }

                    build.Cube(colour2, 0f, 1.02f, 0f, 1.9f, 0.04f, 3.7f, 0f, 0f, 0f);
                    build.Cube(GreyboxPalette.Wood, 0f, 1.7f, -0.6f, 0.12f, 1.3f, 0.12f, 0f, 0f, 0f);
                    for (int i = 0; i < 2; i++)
                    {
                        // The two squares differ only in a 45-degree turn about x. Together they
                        // form an eight-pointed star on top of the pole.
                        build.Cube(new Color(1f, 0.85f, 0.2f), 0f, 2.5f, -0.6f, 0.15f, 0.8f, 0.8f, i * 45f, 0f, 0f);
                    }

                    for (int i = 0; i < 6; i++)
                    {
                        // Integer division i / 2 pairs the balls: i = 0 and 1 sit at z 0.4, i = 2
                        // and 3 at 0.85, and i = 4 and 5 at 1.3. Meanwhile i % 2 alternates them
                        // between x -0.5 and 0.5.
                        build.Sphere(ball[i % ball.Length], i % 2 == 0 ? -0.5f : 0.5f, 1.15f, 0.4f + (i / 2) * 0.45f,
                            0.35f, 0.3f, 0.35f);
                    }

                    break;

                case "tram": // tall narrow coach on steel rail wheels
                case "bus":
                case "double_decker":
                    // Height is chosen by kind: 2.9 for double_decker, 2.1 for tram and 1.9 for
                    // bus. Centring the body at 0.45 + height / 2 keeps its floor at 0.45 for
                    // every kind. For example, a bus has its centre at 1.4 and its roof at 2.35.
                    float height = kind == "double_decker" ? 2.9f : kind == "tram" ? 2.1f : 1.9f;
                    float length = 3.9f;
                    build.Solid(PrimitiveType.Cube, color, 0f, 0.45f + height / 2f, 0f, 1.6f, height, length, 0f);
                    // The white strip is 0.02 wider and longer than the body, so it wraps the roof
                    // edge without sharing the body's faces.
                    build.Cube(white, 0f, 0.45f + height - 0.05f, 0f, 1.62f, 0.1f, length + 0.02f, 0f, 0f, 0f);
                    int decks = kind == "double_decker" ? 2 : 1;
                    for (int deck = 0; deck < decks; deck++)
                    {
                        // The first deck's windows are at y 1.6 and the second deck's at 2.8. The
                        // second row only runs when decks is 2, and the double decker's roof at
                        // 3.35 is tall enough to hold it.
                        float floor = 0.45f + (deck == 0 ? 1.15f : 2.35f);
                        for (int side = -1; side <= 1; side += 2)
                        {
                            // Side glass sits at x ±0.805, just outside the body's half-width of
                            // 0.8. The front glass sits at z 1.955, just outside the body's front
                            // face at 1.95.
                            build.Cube(_palette.Get(Glass, false), side * 0.805f, floor, 0.05f, 0.01f, 0.5f, length - 0.6f, 0f, 0f, 0f);
                        }
                        build.Cube(_palette.Get(Glass, false), 0f, floor, length / 2f + 0.005f, 1.3f, 0.55f, 0.01f, 0f, 0f, 0f);
                    }

                    build.Cube(trim, 0.55f, 1.15f, length / 2f + 0.01f, 0.4f, 1.1f, 0.01f, 0f, 0f, 0f);
                    for (int side = -1; side <= 1; side += 2)
                    {
                        // The headlamps get their material from _palette with the flag set to
                        // true, like the lamps and lights elsewhere in this file. Glass is always
                        // fetched with the flag set to false.
                        build.Cube(_palette.Get(new Color(1f, 0.95f, 0.7f), true), side * 0.6f, 0.7f,
                            length / 2f + 0.01f, 0.2f, 0.12f, 0.01f, 0f, 0f, 0f);
                    }

                    // Only the tram gets small rail wheels and a roof pole. Bus and double_decker
                    // share the larger road wheels in the else branch.
                    if (kind == "tram")
                    {
                        for (int side = -1; side <= 1; side += 2)
                        {
                            for (int end = -1; end <= 1; end += 2)
                            {
                                build.Cyl(trim, side * 0.6f, 0.38f, end * 1.3f, 0.36f, 0.05f, 0.36f, 0f, 0f, 90f);
                            }
                        }

                        // the trolley pole, angled back
                        build.Cube(trim, 0f, 0.45f + height + 0.05f, 0f, 0.6f, 0.1f, 0.6f, 0f, 0f, 0f);
                        // The pole base plate sits just above the roof at height + 0.5. The rod
                        // rises from there, tilted 30 degrees, and the crossbar caps it at roof +
                        // 0.62.
                        build.Cube(stone, 0f, 0.45f + height + 0.35f, -0.15f, 0.04f, 0.6f, 0.04f, 30f, 0f, 0f);
                        build.Cube(stone, 0f, 0.45f + height + 0.62f, 0.05f, 0.8f, 0.04f, 0.04f, 0f, 0f, 0f);
                    }
                    else
                    {
                        for (int side = -1; side <= 1; side += 2)
                        {
                            for (int end = -1; end <= 1; end += 2)
                            {
                                build.Cyl(trim, side * 0.78f, 0.5f, end * 1.25f, 0.6f, 0.08f, 0.6f, 0f, 0f, 90f);
                            }
                        }
                    }

                    break;

                case "tractor": // wheels, body and a canopy with a steering wheel inside
                    for (int side = -1; side <= 1; side += 2)
                    {
                        // The large rear wheels, 1.3 across, sit at z -0.8 with a small yellow hub
                        // set just outside each one. The smaller front wheels, 0.75 across, are at
                        // z 1.2.
                        build.Cyl(trim, side * 0.8f, 0.85f, -0.8f, 1.3f, 0.18f, 1.3f, 0f, 0f, 90f);
                        build.Cyl(new Color(1f, 0.85f, 0.2f), side * 0.9f, 0.85f, -0.8f, 0.5f, 0.02f, 0.5f, 0f, 0f,
                            90f);
                        build.Cyl(trim, side * 0.6f, 0.58f, 1.2f, 0.75f, 0.13f, 0.75f, 0f, 0f, 90f);
                    }
                    build.Solid(PrimitiveType.Cube, color, 0f, 1.05f, 0.65f, 0.75f, 0.6f, 1.5f, 0f);
                    build.Cube(trim, 0f, 1.05f, 1.41f, 0.6f, 0.4f, 0.02f, 0f, 0f, 0f);
                    build.Cube(color, 0f, 1.1f, -0.7f, 1.2f, 0.5f, 1.1f, 0f, 0f, 0f);
                    for (int side = -1; side <= 1; side += 2)
                    {
                        for (int end = -1; end <= 1; end += 2)
                        {
                            // Four posts at x ±0.55 and z -1.2 and -0.2 hold up the canopy, which
                            // is placed at y 2.22 just above the posts' tops.
                            build.Cube(trim, side * 0.55f, 1.75f, -0.7f + end * 0.5f, 0.06f, 0.9f, 0.06f, 0f, 0f, 0f);
                        }
                    }

                    build.Cube(color, 0f, 2.22f, -0.7f, 1.3f, 0.06f, 1.2f, 0f, 0f, 0f);
                    build.Cube(trim, 0f, 1.45f, -0.8f, 0.4f, 0.12f, 0.4f, 0f, 0f, 0f);
                    // The steering wheel is a flat disc pitched -60 degrees about x so that it
                    // faces the seat behind it.
                    build.Cyl(trim, 0f, 1.65f, -0.4f, 0.3f, 0.02f, 0.3f, -60f, 0f, 0f);
                    build.Cyl(trim, 0.25f, 1.65f, 1.1f, 0.1f, 0.35f, 0.1f, 0f, 0f, 0f);
                    break;

                default:
                    // Unknown kinds, including null, get a single plain block in the requested
                    // colour. No exception is raised.
                    build.Solid(PrimitiveType.Cube, color, 0f, 0.8f, 0f, 1.6f, 1.2f, 3.4f, 0f);
                    break;
            }

            return plinthGroup;
        }

        /// <summary>
        /// Chapter 4 props mounted on an already built vehicle — Kit-level visuals, colours taken from
        /// the part's own spec. Local space, the vehicle roughly len x wid x ht centred on its local origin.
        /// Fits not handled here are passed on to the third-ring props.
        /// </summary>
        private bool PrizePartChapter4(Kit k, string fit, Color color,
            float length, float width, float height)
        {
            // The Kit passed in already belongs to the built vehicle, so every part here is placed
            // in that vehicle's local space. This method reads no other state beyond _palette.
            Color trim = GreyboxPalette.Dark, stone = GreyboxPalette.Stone, white = GreyboxPalette.White;
            switch (fit)
            {
                case "bike/double_saddle":
                    // The rider seat at z -0.34 and the pillion seat at z -0.66 share one colour.
                    // They are joined by the stone bar between them and held up by the post at z
                    // -0.75.
                    k.Cube(color, 0f, 0.82f, -0.34f, 0.20f, 0.07f, 0.30f, 0f, 0f, 0f);
                    k.Cube(stone, 0f, 0.74f, -0.62f, 0.04f, 0.04f, 0.4f, 0f, 0f, 0f);
                    k.Cube(color, 0f, 0.80f, -0.66f, 0.20f, 0.07f, 0.30f, 0f, 0f, 0f);           // pillion seat
                    k.Cube(stone, 0f, 0.65f, -0.75f, 0.04f, 0.20f, 0.04f, 0f, 0f, 0f);
                    return true;

                case "tandem/basket":
                    k.Cube(color, 0f, 0.92f, 1.08f, 0.38f, 0.26f, 0.28f, 0f, 0f, 0f);            // wicker basket
                    // The basket rim is the part colour darkened a quarter of the way toward
                    // black, so it stands out from the basket body beneath it.
                    k.Cube(Color.Lerp(color, Color.black, 0.25f), 0f, 1.06f, 1.08f, 0.40f, 0.03f, 0.30f, 0f, 0f, 0f);
                    return true;

                case "jet_ski/double_seat":
                    k.Cube(color, 0f, 0.93f, -0.50f, 0.44f, 0.15f, 1.1f, 0f, 0f, 0f);
                    k.Cube(stone, 0f, 1.05f, -1.08f, 0.36f, 0.05f, 0.05f, 0f, 0f, 0f);
                    // Inline side loop: the two short uprights at x ±0.17 support the grab bar
                    // behind the seat.
                    for (int h = -1; h <= 1; h += 2) k.Cube(stone, h * 0.17f, 0.98f, -1.08f, 0.04f, 0.12f, 0.04f, 0f, 0f, 0f);
                    return true;

                case "jet_ski/lightning":
                    for (int side = -1; side <= 1; side += 2)
                    {
                        // Each side gets three thin strips at x ±0.427, stepping down and back
                        // along z. Their pitch alternates +25, -25, +25 degrees, which draws a
                        // zigzag.
                        float x = side * 0.427f;
                        k.Cube(color, x, 0.70f, 0.45f, 0.005f, 0.06f, 0.45f, 25f, 0f, 0f);
                        k.Cube(color, x, 0.62f, 0.12f, 0.005f, 0.06f, 0.45f, -25f, 0f, 0f);
                        k.Cube(color, x, 0.56f, -0.22f, 0.005f, 0.06f, 0.45f, 25f, 0f, 0f);
                    }
                    return true;

                case "car_sedan/horn":
                    for (int side = -1; side <= 1; side += 2)
                    {
                        // The horn parts are sized from fixed values but placed from width and
                        // length. For example, with width 2 the two horns sit at x ±0.3. Each
                        // horn's flared bell is set 0.2 ahead of its body.
                        k.Cyl(color, side * width * 0.15f, 0.08f, length * 0.12f, 0.06f, 0.18f, 0.06f, 90f, 0f, 0f);
                        k.Cyl(color, side * width * 0.15f, 0.08f, length * 0.12f + 0.2f, 0.16f, 0.03f, 0.16f, 90f, 0f, 0f);
                    }
                    k.Cube (trim, 0f, 0.03f, length * 0.12f, width * 0.4f, 0.04f, 0.1f, 0f, 0f, 0f);
                    return true;

                case "car_sedan/spoiler":
                    // spoilerY sets the spoiler's y from the height argument; the mounts, wing and
                    // endplates are all placed above it.
                    float spoilerY = -height * 0.35f;
                    for (int neg = -1; neg <= 1; neg += 2)
                        k.Cube(trim, neg * width * 0.3f, spoilerY + 0.12f, -length * 0.44f, 0.05f, 0.24f, 0.08f, 0f, 0f, 0f);
                    k.Cube(color, 0f, spoilerY + 0.26f, -length * 0.45f, width * 0.85f, 0.04f, 0.28f, -8f, 0f, 0f);
                    // The endplates sit at ±width × 0.425, which is half of the wing's width of
                    // width × 0.85. That puts them on the wing's ends.
                    for (int side = -1; side <= 1; side += 2)
                        k.Cube(color, side * width * 0.425f, spoilerY + 0.24f, -length * 0.45f, 0.03f, 0.14f, 0.3f, 0f, 0f, 0f);
                    return true;

                case "car_van/awning":
                    // wall is the vehicle's left side at x = -width / 2. The rail, stripes and
                    // legs are all hung outward from it.
                    float wall = -width / 2f;
                    k.Cube(trim, wall - 0.03f, -0.08f, 0f, 0.10f, 0.10f, length * 0.6f, 0f, 0f, 0f);
                    // Six stripes alternate between the part colour and white. They are centred
                    // from -0.25 × length to 0.25 × length in steps of 0.1 × length, each 0.1 ×
                    // length deep. Together they span the same 0.6 × length as the rail. For
                    // example, length 4 gives centres at -1, -0.6, -0.2, 0.2, 0.6 and 1.
                    for (int i = 0; i < 6; i++)
                        k.Cube(i % 2 == 0 ? color : white, wall - 0.4f, -0.22f, -length * 0.25f + i * length * 0.10f,
                            0.75f, 0.03f, length * 0.10f, 0f, 0f, 20f);
                    // The two legs are tilted -45 degrees about z and placed at ±0.27 × length,
                    // just inside the awning's ends.
                    for (int leg = -1; leg <= 1; leg += 2)
                        k.Cube(stone, wall - 0.4f, -0.5f, leg * length * 0.27f, 0.03f, 0.6f, 0.03f, 0f, 0f, -45f);
                    return true;

                case "car_van/speakers":
                    for (int side = -1; side <= 1; side += 2)
                    {
                        // Each cabinet has a large cone at y 0.24, a dust cap set 0.005 further
                        // forward, and a smaller cone at y 0.07, all placed on its front face.
                        k.Cube(trim, side * width * 0.25f, 0.2f, length * 0.05f, 0.4f, 0.4f, 0.32f, 0f, 0f, 0f);
                        k.Cyl(color, side * width * 0.25f, 0.24f, length * 0.05f + 0.165f, 0.26f, 0.01f, 0.26f, 90f, 0f, 0f);
                        k.Cyl(trim, side * width * 0.25f, 0.24f, length * 0.05f + 0.17f, 0.08f, 0.01f, 0.08f, 90f, 0f, 0f);
                        k.Cyl(color, side * width * 0.25f, 0.07f, length * 0.05f + 0.165f, 0.10f, 0.01f, 0.10f, 90f, 0f, 0f);
                    }
                    return true;

                case "carriage/awning":
                    for (int side = -1; side <= 1; side += 2)
                        for (int end = -1; end <= 1; end += 2)
                            k.Cube(GreyboxPalette.Wood, side * 0.43f, 1.4f, -0.10f + end * 0.42f, 0.03f, 1.1f, 0.03f, 0f, 0f, 0f);
                    // Five awning stripes alternate between colour and white across x -0.4 to 0.4.
                    // The two end valances are set 0.5 before and behind the canopy's centre at z
                    // -0.1.
                    for (int i = 0; i < 5; i++)
                        k.Cube(i % 2 == 0 ? color : white, -0.4f + i * 0.2f, 1.97f, -0.1f, 0.2f, 0.04f, 1f, 0f, 0f, 0f);
                    for (int end = -1; end <= 1; end += 2)
                        k.Cube(color, 0f, 1.92f, -0.1f + end * 0.5f, 1f, 0.1f, 0.01f, 0f, 0f, 0f);
                    return true;

                case "rocket/solar_panels":
                    for (int side = -1; side <= 1; side += 2)
                    {
                        k.Cube(stone, side * 0.38f, 0.85f, -0.20f, 0.16f, 0.04f, 0.04f, 0f, 0f, 0f);
                        k.Cube(new Color(0.15f, 0.25f, 0.55f), side * 0.8f, 0.85f, -0.20f, 0.7f, 0.02f, 0.5f, 0f, 0f, 0f);
                        // The three coloured lines on each panel sit at x ±0.58, ±0.80 and ±1.02,
                        // just above the panel's surface.
                        for (int i = 0; i < 3; i++)
                            k.Cube(color, side * (0.58f + i * 0.22f), 0.865f, -0.2f, 0.01f, 0.01f, 0.5f, 0f, 0f, 0f);
                    }
                    return true;

                case "submarine/lights":
                    // The material is fetched once and shared by the two bow lamps and the top
                    // lamp. The warning sphere gets its own material, built from the part colour
                    // with the same flag.
                    var lightMat = _palette.Get(new Color(1f, 0.95f, 0.7f), true);
                    for (int side = -1; side <= 1; side += 2)
                    {
                        k.Cube(trim, side * 0.35f, 0.65f, 1.55f, 0.12f, 0.12f, 0.20f, 0f, 0f, 0f);
                        k.Cyl(lightMat, side * 0.35f, 0.65f, 1.66f, 0.10f, 0.01f, 0.10f, 90f, 0f, 0f);
                    }
                    k.Cube(trim, 0f, 1.95f, 0.65f, 0.12f, 0.10f, 0.18f, 0f, 0f, 0f);
                    k.Cyl(lightMat, 0f, 1.95f, 0.745f, 0.08f, 0.01f, 0.08f, 90f, 0f, 0f);
                    k.Sphere(_palette.Get(color, true), 0f, 2.27f, 0.4f, 0.08f, 0.08f, 0.08f);
                    return true;

                case "caravel/sails":
                    for (int i = 0; i < 2; i++)
                    {
                        // The first sail is the forward one, at z 0.55 and full size. The second,
                        // at z -0.35, is scaled to 0.85. That scale also lowers its centre, so its
                        // y is 1.95 instead of 2.1.
                        float z = i == 0 ? 0.55f : -0.35f;
                        float scale = i == 0 ? 1f : 0.85f;
                        k.Cube(color, 0f, 1.1f + scale, z + 0.09f, 0.92f, 0.92f * scale, 0.02f, 0f, 0f, 0f);
                        // The white disc is only 0.01 thick and sits 0.015 in front of its sail.
                        // It reads as an emblem on the sail.
                        k.Sphere(white, 0f, 1.1f + scale, z + 0.105f, 0.36f * scale, 0.36f * scale, 0.01f);
                    }
                    return true;

                case "caravel/lantern":
                    k.Cube(GreyboxPalette.Wood, 0f, 1.5f, -1.3f, 0.05f, 0.5f, 0.05f, 0f, 0f, 0f);
                    k.Cube(trim, 0f, 1.76f, -1.3f, 0.2f, 0.03f, 0.2f, 0f, 0f, 0f);
                    // The glowing core is fetched with the flag set to true. The stone post, the
                    // dark base, and the coloured cap and knob frame it from below and above.
                    k.Cube(_palette.Get(new Color(1f, 0.8f, 0.35f), true), 0f, 1.88f, -1.3f, 0.14f, 0.2f, 0.14f, 0f, 0f, 0f);
                    k.Cube(color, 0f, 2f, -1.3f, 0.22f, 0.04f, 0.22f, 0f, 0f, 0f);
                    k.Sphere(color, 0f, 2.05f, -1.3f, 0.08f, 0.08f, 0.08f);
                    return true;

                case "sailboat/coloured_sail":
                    // All three pieces share the -20-degree pitch so that they stay in one plane.
                    // The white boom strip is slightly thicker at 0.045 than the sail's 0.04, so
                    // it shows on both faces.
                    k.Cube(color, 0f, 1.75f, -0.05f, 0.04f, 1.22f, 0.92f, -20f, 0f, 0f);
                    k.Cube(color, 0f, 2.6f, 0.25f, 0.04f, 0.52f, 0.32f, -20f, 0f, 0f);
                    k.Cube(white, 0f, 1.5f, -0.14f, 0.045f, 0.12f, 0.92f, -20f, 0f, 0f);
                    return true;

                case "sail_dinghy/new_sail":
                    k.Cube(color, 0f, 1.6f, -0.05f, 0.04f, 1.12f, 0.82f, -16f, 0f, 0f);
                    k.Cube(white, 0f, 1.85f, 0.02f, 0.045f, 0.12f, 0.82f, -16f, 0f, 0f);
                    return true;

                // Any fit not matched above is passed on with unchanged arguments, and its success
                // or failure is whatever PrizePartThirdRing returns.
                default: return PrizePartThirdRing(k, fit, color, length, width, height);
            }
        }

        /// <summary>
        /// An airship: a long coloured envelope with a paler band round the middle and four tail fins,
        /// over a white gondola with windows down both sides, two engine pods on struts, and one box
        /// collider around the envelope. Local space, above its local origin.
        /// </summary>
        private Transform Airship(Transform parent, Vector3 localPosition, float yaw, Color color)
        {
            Transform blimp = Shapes.Group("PrizeAirship", parent, localPosition, Quaternion.Euler(0f, yaw, 0f)).transform;
            var build = new Kit(blimp, _palette);
            Color colour2 = Color.Lerp(color, Color.white, 0.5f);
            // The envelope is a sphere stretched to 4.7 × 4.7 × 13 at y 5.2. The band is slightly
            // wider at 4.75, so it shows outside the envelope's curve along its middle.
            build.Sphere(color, 0f, 5.2f, 0f, 4.7f, 4.7f, 13f);         // envelope, with a band in a colour2
            build.Cube(colour2, 0f, 5.2f, 0f, 4.75f, 0.35f, 9f, 0f, 0f, 0f);
            // The fins are turned 45, 135, 225 and 315 degrees about z, which forms an X-shaped
            // tail at z -5.3.
            for (int i = 0; i < 4; i++) build.Cube(color, 0f, 5.2f, -5.3f, 0.12f, 6f, 2.2f, 0f, 0f, i * 90f + 45f); // tail fins
            build.Solid(PrimitiveType.Cube, GreyboxPalette.White, 0f, 1.35f, 0.2f, 1.6f, 1.9f, 3.4f, 0f);
            // The outer loop counter, despite its name, picks the window row along z (-0.7, 0.2
            // and 1.1). The inner loop mirrors each window to x ±0.81, just outside the gondola's
            // half-width of 0.8.
            for (int side = 0; side < 3; side++)
                for (int sides = -1; sides <= 1; sides += 2)
                    build.Cube(_palette.Get(Glass, false), sides * 0.81f, 1.6f, -0.7f + side * 0.9f, 0.02f, 0.5f, 0.6f, 0f, 0f, 0f);
            for (int side = -1; side <= 1; side += 2)
            {
                // The gondola's top is at 1.35 + 0.95 = 2.3. The struts rise from there to 2.8,
                // and the two engine pods hang at x ±1.5.
                build.Cube(GreyboxPalette.Stone, side * 0.5f, 2.55f, 0.2f, 0.08f, 0.5f, 0.08f, 0f, 0f, 0f);
                build.Sphere(GreyboxPalette.Stone, side * 1.5f, 2f, -0.6f, 0.45f, 0.45f, 1.1f);
            }
            // The collider is made on its own GameObject rather than through the Kit. SetParent
            // with false keeps the local values below, so centre and size are measured in the
            // airship's own space.
            var env = new GameObject("Envelope").AddComponent<BoxCollider>();
            env.transform.SetParent(blimp, false);
            env.center = new Vector3(0f, 5.2f, 0f);
            // The box is 3.6 × 3.6 × 11, smaller than the 4.7 × 4.7 × 13 envelope. It is centred
            // at the same y of 5.2 and does not reach down to the gondola.
            env.size = new Vector3(3.6f, 3.6f, 11f);
            return blimp;
        }
    }
}
