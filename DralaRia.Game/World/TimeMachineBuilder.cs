using System;
using System.Collections.Generic;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// Greybox for the time machine: a contraption on a rooftop platform, with the
    /// console that runs its show.
    /// </summary>
    public static class TimeMachineBuilder
    {
        const float RingHeight = 3.7f;

        /// <summary>
        /// The rings are drawn a little smaller, so that they stay between the pylons
        /// as they spin.
        /// </summary>
        const float RingScale = 0.8f;

        /// <summary>
        /// The contraption on a rooftop platform: four pylons with spinning rings between
        /// their orbs, a portal in the middle, and the console that runs the show.
        /// </summary>
        public static TimeMachineParts Build(GreyboxPalette palette, Transform parent, Vector3 localPosition,
                Quaternion localRotation, TimeMachineStyle style)
        {
            var root = Shapes.Group("TimeMachine", parent, localPosition, localRotation).transform;
            var frame = palette.Get(style.Frame);
            var accent = palette.Get(style.Accent, glow: true);

            var spinners = new List<Spinner>();

            // ---- Platform ------------------------------------------------------
            Shapes.Solid(PrimitiveType.Cylinder, "Platform", root, new Vector3(0, 0.2f, 0),
                new Vector3(10f, 0.2f, 10f), palette.Get(style.Platform));
            Shapes.Solid(PrimitiveType.Cylinder, "PlatformTop", root, new Vector3(0, 0.5f, 0),
                new Vector3(8f, 0.1f, 8f), palette.Get(Color.Lerp(style.Platform, Color.white, 0.15f)));

            // A ring of floor lights round the edge of the platform.
            for (var i = 0; i < 24; i++)
            {
                var a = i * Mathf.PI * 2f / 24f;
                Shapes.Visual(PrimitiveType.Cube, "FloorLight", root,
                    new Vector3(Mathf.Cos(a) * 4.5f, 0.42f, Mathf.Sin(a) * 4.5f),
                    new Vector3(0.35f, 0.06f, 0.35f), accent, Quaternion.Euler(0, -a * Mathf.Rad2Deg, 0));
            }

            // ---- Pylons and their orbs --------------------------------------------
            var tops = new Transform[4];
            for (var i = 0; i < 4; i++)
            {
                // On the diagonals, clear of the console.
                var a = (45f + i * 90f) * Mathf.Deg2Rad;
                // At radius 4.9 the pylons stand just outside the ring of floor lights at 4.5.
                var at = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * 4.9f;
                Shapes.Solid(PrimitiveType.Cylinder, "Pylon", root, at + Vector3.up * 1.8f,
                    new Vector3(0.35f, 1.8f, 0.35f), frame);
                for (var c = 0; c < 3; c++)
                {
                    Shapes.Visual(PrimitiveType.Cylinder, "Coil", root, at + Vector3.up * (2.2f + c * 0.45f),
                        new Vector3(0.6f, 0.06f, 0.6f), palette.Get(style.Accent));
                }
                var orb = Shapes.Visual(PrimitiveType.Sphere, "Orb", root, at + Vector3.up * 3.9f,
                    Vector3.one * 0.6f, accent, smooth: true);
                var spin = orb.AddComponent<Spinner>();
                // The orbs only bob; with no spin they are left out of the show's spinner list.
                spin.degreesPerSecond = Vector3.zero;
                spin.bobAmplitude = 0.08f;
                tops[i] = orb.transform;
            }

            // ---- Geometric contraptions --------------------------------------------
            // Each ring is a group of plain shapes turned by a Spinner.

            var ring = Shapes.Group("Ring", root, new Vector3(0, RingHeight, 0)).transform;
            // At 0.8 the outer ring's radius of 3.4 becomes 2.72, and the flat ring's 4.1 becomes
            // 3.28.
            ring.localScale = Vector3.one * RingScale;
            var outer = ring.gameObject.AddComponent<Spinner>();
            outer.degreesPerSecond = new Vector3(0, 0, 20f);
            spinners.Add(outer);
            for (var i = 0; i < 16; i++)
            {
                var a = i * Mathf.PI * 2f / 16f;
                var at = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0) * 3.4f;
                Shapes.Visual(PrimitiveType.Cube, $"Segment{i}", ring, at,
                    new Vector3(0.9f, 0.9f, 0.6f), i % 4 == 0 ? accent : frame, Quaternion.Euler(0, 0, a * Mathf.Rad2Deg));
            }

            // A second ring turns the other way, inside the first, with every third rib lit.
            var innerRing = Shapes.Group("InnerRing", root, new Vector3(0, RingHeight, 0)).transform;
            innerRing.localScale = Vector3.one * RingScale;
            var inner = innerRing.gameObject.AddComponent<Spinner>();
            inner.degreesPerSecond = new Vector3(0, 0, -35f);
            spinners.Add(inner);
            for (var i = 0; i < 12; i++)
            {
                var a = i * Mathf.PI * 2f / 12f;
                Shapes.Visual(PrimitiveType.Cube, $"Rib{i}", innerRing,
                    new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0) * 2.95f,
                    new Vector3(0.25f, 0.6f, 0.3f), i % 3 == 0 ? accent : palette.Get(Color.Lerp(style.Frame, Color.black, 0.2f)),
                    Quaternion.Euler(0, 0, a * Mathf.Rad2Deg));
            }

            // And a ring lying flat, turning about the upright axis.
            var level = Shapes.Group("LevelRing", root, new Vector3(0, RingHeight, 0)).transform;
            level.localScale = Vector3.one * RingScale;
            var around = level.gameObject.AddComponent<Spinner>();
            around.degreesPerSecond = new Vector3(0, 25f, 0);
            spinners.Add(around);
            for (var i = 0; i < 20; i++)
            {
                var a = i * Mathf.PI * 2f / 20f;
                Shapes.Visual(PrimitiveType.Cube, $"Band{i}", level,
                    new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * 4.1f,
                    new Vector3(0.3f, 0.22f, 1.3f), i % 5 == 0 ? accent : frame,
                    Quaternion.Euler(0, -a * Mathf.Rad2Deg, 0));
            }

            // The show's portal: three glowing discs, each smaller than the last and
            // turning its own way.
            var portalColours = new[]
            {
                Deep(style.Portal, 0.55f), Deep(style.Swirl, 0.5f), Deep(style.Portal, 0.35f)
            };
            var swirls = new GameObject[3];
            for (var i = 0; i < 3; i++)
            {
                // The discs are 5.8, 4.3 and 2.8 wide before the ring scale, and each sits 0.02
                // nearer the front so they do not fight for depth.
                var width = (5.8f - i * 1.5f) * RingScale;
                swirls[i] = Shapes.Visual(PrimitiveType.Cylinder, $"Portal{i}", root,
                    new Vector3(0, RingHeight, -0.02f * i), new Vector3(width, 0.05f, width),
                    palette.Get(portalColours[i], glow: true), Quaternion.Euler(90f, 0f, 0f));
                var portalSpin = swirls[i].AddComponent<Spinner>();
                // Speeds come out as 90, -120 and 170 degrees a second, so neighbouring discs turn
                // opposite ways.
                portalSpin.degreesPerSecond = new Vector3(0, i % 2 == 0 ? 90f + i * 40f : -120f, 0);
                spinners.Add(portalSpin);
            }
            // Only the largest disc throbs with the show; the other two just spin.
            var portal = swirls[0].transform;

            // Bolts that arc from the orbs to the ring while the show runs.
            var bolts = new Transform[6];
            var boltMaterial = palette.Get(Color.Lerp(style.Accent, Color.white, 0.6f), glow: true);
            for (var i = 0; i < bolts.Length; i++)
            {
                bolts[i] = Shapes.Visual(PrimitiveType.Cube, "Bolt", root, Vector3.zero,
                    Vector3.one * 0.08f, boltMaterial).transform;
            }

            // Sparks that swirl up round the middle while the show runs.
            var sparks = new Transform[20];
            var sparkMaterial = palette.Get(style.Swirl, glow: true);
            for (var i = 0; i < sparks.Length; i++)
            {
                sparks[i] = Shapes.Visual(PrimitiveType.Cube, "Spark", root, Vector3.zero,
                    Vector3.one * 0.14f, sparkMaterial, Quaternion.Euler(45f, 45f, 0)).transform;
            }

            // ---- Light -------------------------------------------------------------

            var lightObject = Shapes.Group("Glow", root, new Vector3(0, RingHeight, 1f));
            var light = lightObject.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = style.Portal;
            light.range = 22f;

            // ---- The show, and the console that runs it ------------------------------

            var show = root.gameObject.AddComponent<TimeTravelShow>();
            // The show reads each spinner's speed as it is now, so speeds must be set before this
            // call.
            show.Init(spinners, tops, ring, bolts, sparks, portal, light);

            var console = Console(palette, root, new Vector3(0, 0.6f, 3.6f), style);

            return new TimeMachineParts { Root = root, Console = console, Show = show,
                Portal = swirls, Spinners = spinners.ToArray() };
        }

        static Color Deep(Color color, float share) => Color.Lerp(color, Color.black, share);

        /// <summary>
        /// The pedestal, with its tilted control panel, a button and two dials.
        /// </summary>
        static GameObject Console(GreyboxPalette palette, Transform parent, Vector3 localPosition, TimeMachineStyle style)
        {
            var group = Shapes.Group("TimeConsole", parent, localPosition);
            var root = group.transform;

            // The panel and its button are tipped towards the player.
            Shapes.Bevel("Pedestal", root, new Vector3(0, 0.5f, 0), new Vector3(0.9f, 1f, 0.6f), 0.08f,
                palette.Get(style.Console), solid: true);
            Shapes.Bevel("Panel", root, new Vector3(0, 1.05f, 0.05f), new Vector3(1f, 0.1f, 0.7f), 0.04f,
                palette.Get(GreyboxPalette.Dark), localRotation: Quaternion.Euler(-25f, 0, 0));
            Shapes.Visual(PrimitiveType.Cylinder, "Button", root, new Vector3(0, 1.12f, 0.08f),
                new Vector3(0.3f, 0.05f, 0.3f), palette.Get(style.Portal, glow: true), Quaternion.Euler(-25f, 0, 0));
            for (var side = -1; side <= 1; side += 2)
            {
                Shapes.Visual(PrimitiveType.Sphere, "Dial", root, new Vector3(side * 0.32f, 1.1f, 0.12f),
                    Vector3.one * 0.12f, palette.Get(style.Accent, glow: true));
            }

            return group;
        }
    }

    /// <summary>
    /// What the time machine shows for a trip: a charge that builds the power up over a
    /// few seconds and then bursts, before it calms down again.
    /// </summary>
    public sealed class TimeTravelShow : MonoBehaviour
    {
        public const float ChargeSeconds = 2.6f;
        const float CalmSeconds = 2.2f;

        /// <summary>Extra spin at full charge, as a multiple of each spinner's own speed.</summary>
        const float MaxSpin = 14f;

        static AudioClip _charge;
        static AudioClip _boom;

        /// <summary>
        /// Each spinner is kept with the speed it had at Init, so the charge always scales from
        /// that base rather than compounding on the last frame's speed.
        /// </summary>
        readonly List<(Spinner Spinner, Vector3 Spin)> _spinners = new List<(Spinner, Vector3)>();
        Transform[] _pylonTops;
        Transform _ringCentre;
        Transform[] _bolts;
        Transform[] _sparks;
        Transform _portal;
        Vector3 _portalScale;
        Light _light;
        AudioSource _audio;

        /// <summary>Called once, at the burst.</summary>
        Action _atPeak;

        bool _charging;
        float _time = -1f;
        float _nextBolt;

        /// <summary>
        /// A negative time means idle; Play and Arrive set it to zero and the calm phase sets it
        /// back to -1.
        /// </summary>
        public bool IsPlaying => _time >= 0f;

        public void Init(IEnumerable<Spinner> spinners, Transform[] pylonTops, Transform ringCentre,
                Transform[] bolts, Transform[] sparks, Transform portal, Light light)
        {
            foreach (var spinner in spinners)
            {
                _spinners.Add((spinner, spinner.degreesPerSecond));
            }
            _pylonTops = pylonTops;
            _ringCentre = ringCentre;
            _bolts = bolts;
            _sparks = sparks;
            _portal = portal;
            _portalScale = portal.localScale;
            _light = light;
            _light.intensity = 0f;

            _audio = gameObject.AddComponent<AudioSource>();
            _audio.playOnAwake = false;
            _audio.spatialBlend = 0.5f;
            _audio.volume = 0.6f;

            EnsureClips();
            Show(false);
        }

        /// <summary>Charges the ring up, and calls <paramref name="atPeak"/> at the instant of the burst.</summary>
        public void Play(Action atPeak)
        {
            // A trip already showing ignores a second Play, and its callback is dropped; Arrive
            // has no such guard and restarts the show at the burst.
            if (IsPlaying)
            {
                return;
            }
            _atPeak = atPeak;
            _charging = true;
            _time = 0f;
            Show(true);
            _audio.PlayOneShot(_charge);
        }

        /// <summary>The same burst, without the waiting: coming the other way through.</summary>
        public void Arrive()
        {
            _atPeak = null;
            _charging = false;
            _time = 0f;
            Show(true);
            _audio.PlayOneShot(_boom);
        }

        void Update()
        {
            if (_time < 0f)
            {
                return;
            }
            _time += Time.deltaTime;

            float power;
            if (_charging)
            {
                // Squaring the share makes the charge start slowly and rush at the end: at half
                // time (1.3 s) the power is only 0.25.
                power = Mathf.Clamp01(_time / ChargeSeconds);
                power *= power;
                // The burst resets the clock to zero, so the calm phase times its 2.2 s from the
                // burst itself.
                if (_time >= ChargeSeconds)
                {
                    _charging = false;
                    _time = 0f;
                    power = 1f;
                    _audio.PlayOneShot(_boom);
                    ScreenFlash.Show(Color.white, 0.25f, 1.3f);

                    // The callback is cleared before it is invoked, so a Play started from inside
                    // it gets its own callback, and this one can never run twice.
                    var atPeak = _atPeak;
                    _atPeak = null;
                    atPeak?.Invoke();
                }
            }
            else
            {
                // Power falls in a straight line from 1 to 0 over the calm, for the burst from
                // Play and for Arrive alike.
                power = 1f - Mathf.Clamp01(_time / CalmSeconds);
                if (_time >= CalmSeconds)
                {
                    _time = -1f;
                    power = 0f;
                    Show(false);
                }
            }

            Apply(power);
        }

        void Apply(float power)
        {
            foreach (var (spinner, spin) in _spinners)
            {
                if (spinner != null)
                {
                    // At full power each spinner turns 15 times its base speed, so the inner ring
                    // goes from -35 to -525 degrees a second.
                    spinner.degreesPerSecond = spin * (1f + power * MaxSpin);
                }
            }

            // The portal throbs and the light brightens with the power.
            var swirl = 1f + power * 0.25f * Mathf.Sin(Time.time * 30f);
            _portal.localScale = new Vector3(_portalScale.x * swirl, _portalScale.y, _portalScale.z * swirl);
            _light.intensity = power * 8f;

            // Bolts are redrawn at most every 0.06 s, whatever the frame rate, so they flicker
            // rather than move.
            if (Time.time >= _nextBolt)
            {
                _nextBolt = Time.time + 0.06f;
                for (var i = 0; i < _bolts.Length; i++)
                {
                    // Bolts are rare while the power is low, and more frequent as it builds.
                    var active = power > 0.15f && UnityEngine.Random.value < power;
                    _bolts[i].gameObject.SetActive(active);
                    if (active)
                    {
                        // With six bolts and four orbs, the first two orbs each carry two bolts.
                        var from = _pylonTops[i % _pylonTops.Length].position;
                        var angle = UnityEngine.Random.value * Mathf.PI * 2f;
                        // The end lands on the outer ring's radius of 3.4 in the ring's own space,
                        // so it follows the ring's scale and spin.
                        var to = _ringCentre.TransformPoint(new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0) * 3.4f);
                        // The midpoint is jittered by up to 0.6 so each bolt leans a different
                        // way; the cube sits at that midpoint.
                        var direction = (from + to) / 2f + UnityEngine.Random.insideUnitSphere * 0.6f - from;
                        _bolts[i].position = from + direction;
                        _bolts[i].rotation = Quaternion.LookRotation(direction.normalized);
                        // The cube is centred on the jittered midpoint, so twice its distance from
                        // the orb makes its length reach from the orb to just past it on the far
                        // side.
                        _bolts[i].localScale = new Vector3(0.08f, 0.08f, direction.magnitude * 2f);
                    }
                }
            }

            // Sparks spiral up round the middle, faster as the power builds.
            for (var i = 0; i < _sparks.Length; i++)
            {
                var active = power > 0.05f;
                // Sparks are only toggled when their state changes, since this runs every frame.
                if (_sparks[i].gameObject.activeSelf != active)
                {
                    _sparks[i].gameObject.SetActive(active);
                }
                if (active)
                {
                    var phase = Time.time * (1.5f + power * 4f) + i * 0.7f;
                    // Five radii from 1.2 to 3.6 are shared round the twenty sparks.
                    var radius = 1.2f + (i % 5) * 0.6f;
                    // Each spark climbs 7 units and wraps back to the bottom, offset by its index
                    // so they do not rise in step.
                    var rise = Mathf.Repeat(phase * 0.5f + i * 0.37f, 1f) * 7f;
                    _sparks[i].localPosition = new Vector3(Mathf.Cos(phase) * radius, 0.4f + rise, Mathf.Sin(phase) * radius);
                }
            }
        }

        void Show(bool on)
        {
            // Bolts and sparks are hidden at both start and end; Apply turns them back on as the
            // power climbs.
            foreach (var spark in _bolts)
            {
                spark.gameObject.SetActive(false);
            }
            foreach (var spark in _sparks)
            {
                spark.gameObject.SetActive(false);
            }
            if (!on)
            {
                // Start the next trip off at rest, rather than wherever the last one was.
                Apply(0f);
            }
            _light.enabled = on;
        }

        static void EnsureClips()
        {
            // The clips are static and built once for every machine; the check on the charge clip
            // alone relies on both being made together.
            if (_charge != null)
            {
                return;
            }

            // A rising throb held over the charge.
            var noise = new System.Random(7);
            // At 44100 samples a second, the 2.6 s charge needs 114660 samples, so the sound ends
            // as the burst plays.
            var total = Mathf.CeilToInt(44100f * ChargeSeconds);
            var charge = new float[total];
            float phase = 0;
            for (var i = 0; i < total; i++)
            {
                var t = (float)i / total;
                // Pitch rises from 110 to 880 Hz along the square of the progress, matching the
                // squared power curve.
                var frequency = Mathf.Lerp(110f, 880f, t * t);
                // The phase is summed sample by sample so the rising pitch sweeps without clicks.
                phase += 2f * Mathf.PI * frequency / 44100f;
                var swell = 0.7f + 0.3f * Mathf.Sin(i * 2f * Mathf.PI * (6f + t * 20f) / 44100f);
                var crackle = (float)(noise.NextDouble() * 2 - 1) * 0.25f * t;
                charge[i] = ((Mathf.Sin(phase) * 0.6f) + (Mathf.Sin(phase * 1.5f) * 0.2f)) * swell
                            * (0.2f + 0.6f * t) + crackle;
            }
            _charge = AudioClip.Create("TimeMachineCharge", total, 1, 44100, false);
            _charge.SetData(charge, 0);

            // The burst: a fast fall in pitch under a thump, and a tail of fizz.
            total = 66150;
            var boom = new float[total];
            for (var i = 0; i < total; i++)
            {
                var t = i / 44100f;
                var ease = Mathf.Exp(-t * 2.6f);
                var tone = Mathf.Sin(2f * Mathf.PI * Mathf.Lerp(90f, 40f, t) * t);
                var tail = Mathf.Sin(2f * Mathf.PI * 1320f * t) * 0.15f * Mathf.Exp(-t * 4f);
                // The first 220.5 samples, 5 ms, fade in so the thump starts without a click.
                boom[i] = (tone * 0.8f + tail) * ease * Mathf.Clamp01(i / 220.5f);
            }
            _boom = AudioClip.Create("TimeMachineBoom", total, 1, 44100, false);
            _boom.SetData(boom, 0);
        }
    }
}
