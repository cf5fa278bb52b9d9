/*
 * Builds two themed islands, mine and sequoia, out of primitive shapes placed under the given
 * theme transform, plus helpers for one wandering creature and one giant tree. Each piece is
 * placed and then its ground is reserved with island.Take, and scattered extras first test
 * island.IsFree, so the order of placement decides which later pieces are skipped. The scatter
 * uses a System.Random seeded from island.Data.Seed, so the same seed gives the same layout as
 * long as the draws stay in the same order. Static parts are grouped and merged with
 * Batching.Combine once they are all in place; moving parts get their own components.
 */
using System;
using System.Collections.Generic;
using DralaRia.Game.Characters;
using UnityEngine;

namespace DralaRia.Game.World
{
    public sealed partial class ZenvovanCityBuilder
    {
        /// <summary>
        /// Builds one creature: a group on the ground, a "Model" child filled by the build
        /// callback, a box collider fitted to the size that callback returns, a Rigidbody, and an
        /// AreaWanderer set up to roam the given area.
        /// </summary>
        private void WanderingBeast(Transform theme, string name, Vector3 at, Vector3 areaCentre, Vector2 areaHalf,
                                    float speed, float hop, Func<Transform, Vector3> build)
        {
            // The starting yaw comes from the position, so each spot gets a fixed turn. For
            // example, at = (2, 0, 3) gives 2·53 + 3·31 = 199°. With negative coordinates, C#'s %
            // keeps the sign, which Euler still accepts.
            var beast = Shapes.Group(name, theme, OnGround(at) + Vector3.up * .05f,
                                     Quaternion.Euler(0f, (at.x * 53f + at.z * 31f) % 360f, 0f));
            var model = Shapes.Group("Model", beast.transform, Vector3.zero);
            // The callback's return value is the only size the collider gets, so it must cover the
            // whole model it built.
            var size = build(model.transform);
            var body = beast.AddComponent<BoxCollider>();
            // Centring the box at half its height puts its bottom at the group origin, which sits
            // .05 above the ground point.
            body.center = new Vector3(0f, size.y / 2f, 0f);
            body.size = new Vector3(size.x, size.y, size.z);
            beast.AddComponent<Rigidbody>();
            var wander = beast.AddComponent<AreaWanderer>();
            wander.Init(null, OnGround(areaCentre), areaHalf, 0f, speed, model.transform, hop);
            wander.Ground = GroundAt;
        }

        // ---------------------------------------------------------------- mine

        /// <summary>
        /// The mine island: a timbered mine mouth with a canary cage, a cart shuttling on
        /// rails down to the quay with coal stacked beside it, a headframe and cabin over a
        /// pit, and a field of violet, cyan and magenta crystals.
        /// </summary>
        private void MineIsland(BuiltIsland island, Transform theme)
        {
            var heartwood = _palette.Get(new Color(.50f, .33f, .18f), false);
            var dark = _palette.Get(new Color(.06f, .05f, .05f), false);
            var wood = _palette.Get(new Color(.30f, .30f, .33f), false);
            var coal = _palette.Get(new Color(.12f, .12f, .13f), false);
            var crystals = new[] { new Color(.6f, .35f, 1f), new Color(.3f, .85f, 1f), new Color(1f, .4f, .75f) };

            var mouth = island.At(60f, .6f);
            var portal = Facing(theme, "MineMouth", island, mouth);
            // After this flip, the front of the mine mouth is local +z, where the sign, lanterns
            // and rail start (z = 1.2) sit. The dark opening and rock go back into -z.
            portal.Rotate(0f, 180f, 0f);
            // Runs only for side = -1 and 1, mirroring the posts to x = ±1.9 and the lanterns to
            // ±2.4.
            for (var side = -1; side <= 1; side += 2)
            {
                Shapes.Solid(PrimitiveType.Cube, "Post", portal, new Vector3(side * 1.9f, 1.7f, 0f),
                             new Vector3(.45f, 3.4f, .45f), heartwood);
                Shapes.Visual(PrimitiveType.Sphere, "Lantern", portal,
                              new Vector3(side * 2.4f, 2.6f, .35f), Vector3.one * .35f, _palette.Get(new Color(1f, .8f, .4f), true));
            }
            Shapes.Solid(PrimitiveType.Cube, "Lintel", portal, new Vector3(0f, 3.5f, 0f), new Vector3(4.6f, .5f, .6f), heartwood);
            Shapes.Visual(PrimitiveType.Cube, "Dark", portal, new Vector3(0f, 1.6f, -1.2f),
                          new Vector3(3.4f, 3.2f, 2.2f), dark);
            Shapes.Solid(PrimitiveType.Cube, "Rock", portal, new Vector3(0f, 2.2f, -3f), new Vector3(7f, 5.4f, 3f),
                         _palette.Get(new Color(.42f, .38f, .35f), false));
            Shapes.Bevel("Sign", portal, new Vector3(0f, 4.2f, .2f), new Vector3(2.6f, .6f, .1f), .03f,
                         _palette.Get(new Color(.85f, .7f, .45f), false));
            // The label sits at z = .27, just past the sign's front face at .2 + .1/2 = .25, so it
            // stands clear of the board.
            Shapes.ExtrudedLabel(_context.Text.Get("island.mine.sign"), portal, new Vector3(0f, 4.2f, .27f), .3f,
                                 new Color(.25f, .15f, .08f), new Color(.2f, .1f, .05f), .02f, _context.Fonts.Heavy);

            // The canary: a cage with a glowing bird that spins and bobs on a Spinner
            // component, and the static parts batch into one draw call.
            var canary = Shapes.Group("Canary", portal, new Vector3(1.5f, 2.2f, .8f)).transform;
            Shapes.Visual(PrimitiveType.Cylinder, "Base", canary, Vector3.zero, new Vector3(.5f, .03f, .5f), wood);
            // Eight bars at 45° steps form a ring of radius .24 around the cage base.
            for (var i = 0; i < 8; i++)
            {
                Shapes.Visual(PrimitiveType.Cylinder, "Bar", canary,
                              Quaternion.Euler(0f, i * 45f, 0f) * new Vector3(0f, .3f, .24f),
                              new Vector3(.02f, .3f, .02f), wood);
            }
            Shapes.Visual(PrimitiveType.Sphere, "Top", canary, new Vector3(0f, .6f, 0f), new Vector3(.5f, .15f, .5f), wood);
            var bird = Shapes.Group("Bird", canary, new Vector3(0f, .2f, 0f)).transform;
            Shapes.Visual(PrimitiveType.Sphere, "Body", bird, Vector3.zero, new Vector3(.14f, .16f, .2f),
                          _palette.Get(new Color(1f, .85f, .1f), false), smooth: true);
            Shapes.Visual(PrimitiveType.Sphere, "Head", bird, new Vector3(0f, .1f, .07f), Vector3.one * .1f,
                          _palette.Get(new Color(1f, .85f, .1f), false), smooth: true);
            // The Spinner sits on the bird group alone, so only the bird moves inside the cage.
            var spin = bird.gameObject.AddComponent<Spinner>();
            spin.degreesPerSecond = new Vector3(0f, 40f, 0f);
            spin.bobAmplitude = .04f;
            spin.bobSpeed = 6f;
            // Combine runs only after every part of the mouth exists. Parts added to the portal
            // after this line would not be merged.
            Batching.Combine(portal.gameObject);
            // Reserves a radius of 5 around the mouth so later scatter checks avoid it.
            island.Take(mouth, 5f);

            // Cart rails from the mine mouth down to the quay.
            var quay = island.At(60f, .86f);
            // The start point is taken in the portal's flipped local frame, 1.2 in front of the
            // mouth, and converted to world space.
            var from = portal.TransformPoint(new Vector3(0f, .05f, 1.2f));
            var to = OnGround(quay) + Vector3.up * .05f;
            var run = to - from;
            // The group sits at the midpoint and looks along the run. Rails of length
            // run.magnitude centred on z = 0 therefore reach exactly from `from` to `to`.
            var rails = Shapes.Group("CartRails", theme, (from + to) / 2f, Quaternion.LookRotation(run.normalized)).transform;
            for (var side = -1; side <= 1; side += 2)
            {
                Shapes.Visual(PrimitiveType.Cube, "Rail", rails, new Vector3(side * .45f, .06f, 0f),
                              new Vector3(.08f, .1f, run.magnitude), wood);
            }
            // Sleepers go every .8 from one end to the other. For a run of 10 they fall at -5,
            // -4.2, … 4.6, which is 13 sleepers.
            for (var z = -run.magnitude / 2f; z <= run.magnitude / 2f; z += .8f)
            {
                Shapes.Visual(PrimitiveType.Cube, "Sleeper", rails, new Vector3(0f, 0f, z), new Vector3(1.3f, .08f, .22f), heartwood);
            }
            Batching.Combine(rails.gameObject);
            // Reserves circles of radius 2 at fractions 0, .2, .4 and so on along the track,
            // keeping scatter off the rails.
            for (var t = 0f; t <= 1f; t += .2f)
            {
                island.Take(Vector3.Lerp(from, to, t), 2f);
            }

            // Coal stacked by the track at the quay.
            for (var i = 0; i < 5; i++)
            {
                // Coal heaps step .8 apart sideways, from -1.5 to 1.7, in the run's flattened
                // frame. Odd-numbered heaps are pushed .6 further out (i = 1 sits at x -.7, z
                // 2.8), giving a staggered row.
                Shapes.Solid(PrimitiveType.Sphere, "Coal", theme,
                             to + Quaternion.LookRotation(Flat(run)) * new Vector3(-1.5f + i * .8f, .4f, 2.2f + i % 2 * .6f),
                             new Vector3(1.6f, 1f, 1.6f), coal);
            }
            // Reserves the ground 2.5 beyond the rail end along the run.
            island.Take(to + Flat(run).normalized * 2.5f, 3f);
            var cart = Shapes.Group("MineCart", theme, from, Quaternion.LookRotation(run.normalized)).transform;
            Shapes.Visual(PrimitiveType.Cube, "Bin", cart, new Vector3(0f, .65f, 0f), new Vector3(1.1f, .7f, 1.5f), wood);
            Shapes.Visual(PrimitiveType.Sphere, "Load", cart, new Vector3(0f, 1f, 0f), new Vector3(.95f, .45f, 1.3f), coal);
            Shapes.Visual(PrimitiveType.Cube, "Crystal", cart, new Vector3(.2f, 1.25f, .2f), new Vector3(.25f, .4f, .25f),
                          _palette.Get(crystals[0], true), Quaternion.Euler(20f, 30f, 10f));

            // The cart shuttles the length of the rails on its own wheels.
            var wheels = new List<Transform>();
            for (var sx = -1; sx <= 1; sx += 2)
            {
                for (var sz = -1; sz <= 1; sz += 2)
                {
                    var cartWheel = Shapes.Group("Wheel", cart, new Vector3(sx * .5f, .25f, sz * .5f)).transform;
                    Shapes.Visual(PrimitiveType.Cylinder, "Disc", cartWheel, Vector3.zero, new Vector3(.45f, .04f, .45f), heartwood,
                                  Quaternion.Euler(0f, 0f, 90f));
                    wheels.Add(cartWheel);
                }
            }
            var cartBody = cart.gameObject.AddComponent<BoxCollider>();
            cartBody.center = new Vector3(0f, .75f, 0f);
            cartBody.size = new Vector3(1.1f, 1f, 1.5f);
            cart.gameObject.AddComponent<Rigidbody>();
            var shuttle = cart.gameObject.AddComponent<TrackShuttle>();
            shuttle.Wheels = wheels.ToArray();
            // The far end is pulled back 1.2 from the rail end along the run, and the cart starts
            // at the mine end of the rails. Wheels are assigned before Init.
            shuttle.Init(from, to - run.normalized * 1.2f, 2.2f, 4f, .22f);

            // Headframe over a pit up the valley: four raked legs, cross braces and a wheel.
            var pit = island.At(-70f, .62f);
            var frame = Facing(theme, "Headframe", island, pit);
            for (var sx = -1; sx <= 1; sx += 2)
            {
                for (var sz = -1; sz <= 1; sz += 2)
                {
                    // Each leg tilts 5° on x and z with the sign of its corner, so all four lean
                    // toward the middle.
                    Shapes.Solid(PrimitiveType.Cube, "Leg", frame, new Vector3(sx * 1.4f, 4.5f, sz * 1.4f), new Vector3(.3f, 9f, .3f),
                                 heartwood, Quaternion.Euler(sz * -5f, 0f, sx * 5f));
                }
            }
            // Braces up the legs and the pulley wheel on top.
            for (var y = 2f; y < 9f; y += 2.4f)
            {
                Shapes.Visual(PrimitiveType.Cube, "Brace", frame, new Vector3(0f, y, 0f), new Vector3(3f, .2f, 3f), heartwood);
            }
            var wheel = Shapes.Group("Pulley", frame, new Vector3(0f, 9.4f, 0f)).transform;
            Shapes.Visual(PrimitiveType.Cylinder, "Wheel", wheel, Vector3.zero, new Vector3(2.4f, .1f, 2.4f), wood, Quaternion.Euler(0f, 0f, 90f));
            // Each spoke is a bar through the hub. Four bars at 45° steps make eight evenly spaced
            // arms over the full turn.
            for (var i = 0; i < 4; i++)
            {
                Shapes.Visual(PrimitiveType.Cube, "Spoke", wheel, Vector3.zero, new Vector3(.12f, 2.2f, .1f), wood,
                              Quaternion.Euler(i * 45f, 0f, 0f));
            }
            // The wheel cylinder is turned 90° about z, so its axis lies along x. Spinning about x
            // turns it in its own plane.
            wheel.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(50f, 0f, 0f);
            Shapes.Visual(PrimitiveType.Cylinder, "Cable", frame, new Vector3(0f, 4.6f, 1.2f), new Vector3(.05f, 4.6f, .05f), wood);
            // Timber cabin beside the headframe.
            Cottage(theme, frame.TransformPoint(new Vector3(5f, 0f, .5f)), frame.rotation,
                    new Vector3(4.5f, 3f, 4f), new Color(.55f, .4f, .3f), new Color(.3f, .3f, .32f));

            island.Take(pit, 4f);
            island.Take(frame.TransformPoint(new Vector3(5f, 0f, .5f)), 3.5f);

            // Crystal clusters scattered over the free ground of the island.
            var rng = new System.Random(island.Data.Seed);
            var crystalParts = Shapes.Group("Crystals", theme, Vector3.zero).transform;
            for (var i = 0; i < 26; i++)
            {
                var p = island.At((float)rng.NextDouble() * 360f, .2f + .5f * (float)rng.NextDouble());
                if (!island.IsFree(p, 1.5f))
                {
                    continue;
                }

                var ground = OnGround(p);
                // The colour cycles by try index, so a skipped try also skips its colour.
                var colour = crystals[i % crystals.Length];
                for (var j = 0; j < 3; j++)
                {
                    // The three shards tilt -20°, 0° and 20° on x and 15°, 3° and -9° on z, each
                    // with a random yaw, so they fan out from one base.
                    var rot = Quaternion.Euler(-20f + j * 20f, rng.Next(360), 15f - j * 12f);
                    var height = .6f + .8f * (float)rng.NextDouble();
                    // Offsetting by rot·(0, height/2, 0) puts the shard's lower end at the ground
                    // point even when tilted. Heights run .6 to 1.4.
                    Shapes.Visual(PrimitiveType.Cube, "Crystal", crystalParts,
                                  ground + rot * new Vector3(0f, height / 2f, 0f),
                                  new Vector3(.3f, height, .3f), _palette.Get(colour, true),
                                  rot * Quaternion.Euler(0f, 45f, 0f));
                }
                // Reserves a radius of 1.2 after each cluster, so later tries, which test 1.5,
                // keep away from it.
                island.Take(p, 1.2f);
            }
            // Every crystal of all three colours in one batch.
            Batching.Combine(crystalParts.gameObject);
            // Rocks along the coast, 14 of them.
            CoastRocks(island, theme, 14, new Color(.45f, .42f, .4f));
        }

        // -------------------------------------------------------------- sequoia

        /// <summary>
        /// The sequoia island: a road tunnel cut through one giant redwood at the summit,
        /// more giant trees standing around it, a ranger cabin, a fallen log across the
        /// trail and ferns over the free ground.
        /// </summary>
        private void SequoiaIsland(BuiltIsland island, Transform theme)
        {
            var log = new Color(.55f, .27f, .16f);
            var foliage = new Color(.16f, .42f, .22f);

            var giant = Summit(island, theme, "TunnelTree");
            for (var side = -1; side <= 1; side += 2)
            {
                // Trunk sides at x = ±2.6, each 2.4 wide, leave a gap from -1.4 to 1.4. That 2.8
                // gap matches the road width.
                Shapes.Solid(PrimitiveType.Cube, "TrunkSide", giant, new Vector3(side * 2.6f, 2.5f, 0f), new Vector3(2.4f, 5f, 5.6f), _palette.Get(log));
            }
            // The arch spans 4.8 to 6.0 in height, and 6.0 is where the giant tree's foot is set
            // on the next call.
            Shapes.Solid(PrimitiveType.Cube, "Arch", giant, new Vector3(0f, 5.4f, 0f), new Vector3(7.6f, 1.2f, 5.6f), _palette.Get(log));
            // A flat road strip through the tunnel.
            Shapes.Visual(PrimitiveType.Cube, "Road", giant, new Vector3(0f, .02f, 0f), new Vector3(2.8f, .04f, 9f),
                          _palette.Get(new Color(.6f, .5f, .38f)));
            GiantTree(giant, new Vector3(0f, 6f, 0f), 3.3f, 46f, log, foliage);
            island.Take(island.Centre, 6f);

            // Draws come in a fixed order: trunk radius and height per placed tree, the fallen
            // log's yaw, then ferns. A tree skipped by the free check changes every draw after it.
            var rng = new System.Random(island.Data.Seed);
            foreach (var (angle, distance) in new[] { (50f, .42f), (100f, .55f), (-50f, .45f),
                                                      (-110f, .5f), (140f, .35f), (-150f, .38f) })
            {
                var at = island.At(angle, distance);
                if (!island.IsFree(at, 4f))
                {
                    continue;
                }
                // The trunk base is sunk .3 below the ground so it does not float on slopes.
                var tree = Shapes.Group("Sequoia", theme, OnGround(at) + Vector3.down * .3f).transform;
                var radius = 2f + (float)rng.NextDouble();
                // Unity's cylinder is 2 units tall, so a y scale of 3 centred at 3 spans 0 to 6,
                // meeting GiantTree's foot at y = 6.
                Shapes.Solid(PrimitiveType.Cylinder, "Trunk", tree, new Vector3(0f, 3f, 0f),
                             new Vector3(radius * 2f, 3f, radius * 2f), _palette.Get(log));
                GiantTree(tree, new Vector3(0f, 6f, 0f), radius, 34f + 14f * (float)rng.NextDouble(), log, foliage);
                island.Take(at, radius + 2f);
            }

            // Ranger cabin where the trail forks.
            var cabin = island.At(-80f, .72f);
            var cabinFrame = Facing(theme, "RangerCabin", island, cabin);
            Cottage(theme, cabinFrame.position, cabinFrame.rotation, new Vector3(5f, 3f, 4.5f),
                    new Color(.6f, .42f, .26f), new Color(.2f, .35f, .22f));
            island.Take(cabin, 4f);

            // A fallen log lying across the trail, and ferns over the free ground.
            var fern = new Color(.3f, .62f, .26f);
            // The fallen log is the bark colour darkened a quarter of the way toward
            // GreyboxPalette.Dark.
            var logTone = Color.Lerp(log, GreyboxPalette.Dark, .25f);
            var prairie = island.At(70f, .72f);
            // Rotating 90° on z lays the cylinder flat: 10 long and 1.8 thick. Raising it .8,
            // about its radius of .9, rests it on the ground, turned to a random yaw.
            Shapes.Solid(PrimitiveType.Cylinder, "FallenLog", theme, OnGround(prairie) + Vector3.up * .8f,
                         new Vector3(1.8f, 5f, 1.8f), _palette.Get(logTone),
                         Quaternion.Euler(0f, (float)rng.Next(360), 90f));
            island.Take(prairie, 5f);
            var ferns = Shapes.Group("Ferns", theme, Vector3.zero).transform;
            // Forty tries, each kept only where a radius of .8 is free. Ferns reserve no ground,
            // so they may overlap each other.
            for (var f = 0; f < 40; f++)
            {
                var p = island.At((float)rng.NextDouble() * 360f, .2f + .65f * (float)rng.NextDouble());
                if (!island.IsFree(p, .8f))
                {
                    continue;
                }
                var ground = OnGround(p);
                for (var i = 0; i < 4; i++)
                {
                    // Fronds tilt 30° and sit at 90° steps. Adding f·13° turns each fern
                    // differently so they don't all line up.
                    var rot = Quaternion.Euler(-30f, i * 90f + f * 13f, 0f);
                    Shapes.Visual(PrimitiveType.Cube, "Frond", ferns,
                                  ground + rot * new Vector3(0f, .25f, .5f),
                                  new Vector3(.35f, .05f, 1.1f), _palette.Get(fern), rot);
                }
            }
            // All ferns in one batch.
            Batching.Combine(ferns.gameObject);
        }

        /// <summary>
        /// A giant redwood: tapering trunk segments, foliage pads at rising heights around
        /// the trunk and a crown on top.
        /// </summary>
        private void GiantTree(Transform parent, Vector3 foot, float radius, float height, Color bark, Color needles)
        {
            var tree = Shapes.Group("Giant", parent, foot).transform;
            const int sections = 6;
            for (var i = 0; i < sections; i++)
            {
                // Girth shrinks from the full radius toward .35 of it. The top segment, i = 5,
                // gets 1 − .65·5/6 ≈ .46 of the radius.
                var girth = radius * Mathf.Lerp(1f, .35f, (float)i / sections);
                var segment = height / sections;
                // A y scale of segment/2 + .05 makes each cylinder segment + .1 tall, so
                // neighbouring segments overlap by .05 at each end and leave no gaps.
                Shapes.Solid(PrimitiveType.Cylinder, $"Trunk{i}", tree, new Vector3(0f, segment * (i + .5f), 0f),
                             new Vector3(girth * 2f, segment / 2 + .05f, girth * 2f), _palette.Get(bark));
            }
            const int pads = 7;
            for (var i = 0; i < pads; i++)
            {
                // Pads rise from .45 to .99 of the height. For height 46, that is 20.7 up to about
                // 45.5.
                var under = height * (.45f + .09f * i);
                // Pads narrow from 3.2 to 1.2 times the radius, reaching 1.2 at i = 6, the last
                // pad.
                var layerWidth = radius * Mathf.Lerp(3.2f, 1.2f, i / 6f);
                // Each pad turns 75° from the one below, spiralling the foliage around the trunk.
                var turn = Quaternion.Euler(0f, i * 75f, 0f);
                Shapes.Visual(PrimitiveType.Sphere, "Needles", tree, turn * new Vector3(layerWidth * .5f, under, 0f),
                              new Vector3(layerWidth * 1.6f, radius * 1.5f, layerWidth * 1.4f),
                              _palette.Get(Color.Lerp(needles, Color.black, .1f * (i % 3))));
            }
            // The crown sits one radius above the top of the trunk.
            Shapes.Visual(PrimitiveType.Sphere, "Crown", tree, new Vector3(0f, height + radius, 0f),
                          new Vector3(radius * 2.2f, radius * 3f, radius * 2.2f), _palette.Get(needles));
            // The whole tree batches into one draw call.
            Batching.Combine(tree.gameObject);
        }
    }
}
