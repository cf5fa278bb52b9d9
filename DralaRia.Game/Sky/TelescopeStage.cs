/*
 * Builds telescope targets from primitives at a fixed stage point and films them with the stage's
 * own camera into a 512-pixel RenderTexture. Init must run first, since it positions the stage and
 * creates the texture, the camera and a point light. Show builds an object on its first request
 * according to its Look: a moon, a ringed planet, a plain planet, or otherwise a star figure. It
 * caches the object by Id and enables the camera; Hide switches both off again. Update slowly
 * spins whatever is shown, unless it is a star figure.
 */
using System;
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Game.World;
using UnityEngine;

namespace DralaRia.Game.Sky
{
    /// <summary>The telescope's sight, built from primitives rather than painted: a
    /// constellation's stars at its catalogue points, a planet as a sphere with its belts,
    /// the moon with its seas. Objects are built on first use, shown one at a time and
    /// rendered through a small camera into a RenderTexture the eyepiece view shows.</summary>
    public sealed class TelescopeStage : MonoBehaviour
    {
        public RenderTexture Texture { get; private set; }
        /// <summary>
        /// The stage sits at this world point, and the eyepiece camera's 30-unit far clip limits
        /// what it renders to the space around it.
        /// </summary>
        private static readonly Vector3 Place = new Vector3(0f, -3000f, 0f);
        private const float PlanetRadius = 2f;
        private const float FigureSize = 2.6f;
        private readonly Dictionary<string, Transform> _built = new Dictionary<string, Transform>();
        private GreyboxPalette _palette;
        private Camera _camera;
        private Transform _shown;

        public void Init(GreyboxPalette palette)
        {
            _palette = palette;
            transform.position = Place;
            Texture = new RenderTexture(512, 512, 16) { name = "Telescope" };
            // The camera sits 8 units back on -z, looking along +z at the objects built at the
            // stage origin.
            var eye = Shapes.Group("Eyepiece", transform, new Vector3(0f, 0f, -8f)).transform;
            _camera = eye.gameObject.AddComponent<Camera>();
            _camera.clearFlags = CameraClearFlags.SolidColor;
            _camera.backgroundColor = new Color(0.01f, 0.015f, 0.05f);
            _camera.fieldOfView = 42f;
            _camera.nearClipPlane = 0.5f;
            _camera.farClipPlane = 30f;
            _camera.targetTexture = Texture;
            // The camera stays off until Show, so the texture is rendered only while something is
            // on view.
            _camera.enabled = false;
            var light = Shapes.Group("Light", transform, new Vector3(-5f, 4f, -7f)).AddComponent<Light>();
            light.type = LightType.Point;
            light.range = 30f;
            light.intensity = 2.2f;
            light.color = new Color(1f, 0.97f, 0.9f);
        }

        public void Show(SkyObject item)
        {
            if (_shown != null) _shown.gameObject.SetActive(false);
            // Built objects are kept by Id and only toggled active afterwards, so each one is
            // built once.
            if (!_built.TryGetValue(item.Id, out var root))
            {
                root = Build(item);
                _built[item.Id] = root;
            }
            root.gameObject.SetActive(true);
            // This clears the spin that Update applied the last time the object was shown.
            root.localRotation = Quaternion.identity;
            _shown = root;
            _camera.enabled = true;
        }

        public void Hide()
        {
            if (_shown != null) _shown.gameObject.SetActive(false);
            _shown = null;
            _camera.enabled = false;
        }

        private void Update()
        {
            // Planets and the moon turn slowly; star figures stay still.
            if (_shown != null && _shown.name != "stars")
            {
                // At 12 degrees per second, a full turn takes 30 seconds.
                _shown.Rotate(0f, 12f * Time.deltaTime, 0f);
            }
        }

        /// <summary>
        /// A colour string that cannot be parsed falls back to white.
        /// </summary>
        private static Color Colour(string hex) => ColorUtility.TryParseHtmlString(hex, out var colour) ? colour : Color.white;

        private Transform Build(SkyObject item)
        {
            var root = Shapes.Group(item.Look, transform).transform;
            var colour = Colour(item.Colour);
            // With no Bands colour given, the bands are the body colour moved 25% towards black.
            var bands = item.Bands != null ? Colour(item.Bands) : Color.Lerp(colour, Color.black, 0.25f);
            switch (item.Look)
            {
                case "moon":
                    Moon(root, colour, bands);
                    break;
                case "ringed":
                    Planet(root, colour, bands, item.Id);
                    // The ring plane is tilted so the flat x-y annuli are seen at an angle.
                    var plane = Shapes.Group("Rings", root, localRotation: Quaternion.Euler(72f, 0f, 18f)).transform;
                    SkyMeshes.Show("Outer", plane, SkyMeshes.Annulus(3.1f, 4.6f, 64), _palette.Get(Color.Lerp(colour, Color.white, 0.2f)));
                    // The inner ring starts 0.5 outside the planet's radius of 2, with a gap from
                    // 3.0 to 3.1 before the outer ring.
                    SkyMeshes.Show("Inner", plane, SkyMeshes.Annulus(2.5f, 3f, 64), _palette.Get(bands));
                    // The whole ringed object, planet included, is shrunk to 85%.
                    root.localScale = Vector3.one * 0.85f;
                    break;
                case "planet":
                    Planet(root, colour, bands, item.Id);
                    break;
                default:
                    Figure(root, item, colour);
                    break;
            }
            return root;
        }

        private void Moon(Transform root, Color colour, Color seas)
        {
            Shapes.Visual(PrimitiveType.Sphere, "Moon", root, Vector3.zero, Vector3.one * PlanetRadius * 2f, _palette.Get(colour));
            // A fixed seed gives every moon the same pattern of marks.
            var random = new System.Random(4);
            for (int i = 0; i < 14; i++)
            {
                // The first 6 marks are seas and the remaining 8 are craters.
                var large = i < 6;
                var angle = (float)random.NextDouble() * Mathf.PI * 2f;
                var radial = (float)random.NextDouble() * (large ? 0.6f : 0.85f);
                var flat = new Vector3(Mathf.Cos(angle) * radial, Mathf.Sin(angle) * radial, 0f);
                // This lifts the disc point onto the unit sphere's near side, facing the camera on
                // -z; for example, a radial of 0.6 gives a z of -0.8.
                flat.z = -Mathf.Sqrt(Mathf.Max(0f, 1f - flat.sqrMagnitude));
                var size = large ? 0.55f + (float)random.NextDouble() * 0.4f : 0.15f + (float)random.NextDouble() * 0.2f;
                // A sphere flattened to a quarter depth, set 0.97 of the radius out and turned by
                // LookRotation so its thin axis follows the surface normal, reads as a patch on
                // the moon.
                Shapes.Visual(PrimitiveType.Sphere, large ? "Sea" : "Crater", root, flat * PlanetRadius * 0.97f, new Vector3(size, size, size * 0.25f) * PlanetRadius, _palette.Get(large ? seas : Color.Lerp(seas, colour, 0.5f)),
                    Quaternion.LookRotation(flat)).name = large ? "Sea" : "Crater";
            }
        }

        private void Planet(Transform root, Color colour, Color bands, string id)
        {
            Shapes.Visual(PrimitiveType.Sphere, "Planet", root, Vector3.zero, Vector3.one * PlanetRadius * 2f, _palette.Get(colour));
            foreach (var height in new[] { -0.55f, -0.2f, 0.25f, 0.6f })
            {
                var y = height * PlanetRadius;
                // Each band is a thin cylinder slightly wider than the sphere at its height: a
                // height of -0.55 gives y -1.1 and a radius of sqrt(4 - 1.21) + 0.02 ≈ 1.69.
                var radius = Mathf.Sqrt(PlanetRadius * PlanetRadius - y * y) + 0.02f;
                Shapes.Visual(PrimitiveType.Cylinder, "Band", root, new Vector3(0f, y, 0f), new Vector3(radius * 2f, 0.12f, radius * 2f), _palette.Get(bands));
            }
            if (id == "sky.jupiter")
            {
                Shapes.Visual(PrimitiveType.Sphere, "GreatRedSpot", root, new Vector3(0.7f, -0.5f, -1.8f), new Vector3(0.7f, 0.42f, 0.25f), _palette.Get(new Color(0.8f, 0.36f, 0.22f)));
            }
            if (id == "sky.mars")
            {
                Shapes.Visual(PrimitiveType.Sphere, "IceCap", root, new Vector3(0f, 1.8f, 0f), new Vector3(1.6f, 0.6f, 1.6f), _palette.Get(GreyboxPalette.White));
            }
        }

        private void Figure(Transform root, SkyObject item, Color colour)
        {
            // The name "stars" is what Update checks to keep figures from spinning.
            root.name = "stars";
            var material = _palette.Get(colour, glow: true);
            var connect = _palette.Get(new Color(0.35f, 0.45f, 0.8f), glow: true);
            var positions = new List<Vector3>();
            foreach (var point in item.Points)
            {
                // Each point holds x, y and a size factor in that order, scaled by FigureSize in
                // the plane facing the camera.
                var position = new Vector3(point[0], point[1], 0f) * FigureSize;
                positions.Add(position);
                Shapes.Visual(PrimitiveType.Sphere, "Star", root, position, Vector3.one * 0.22f * point[2], material);
            }
            foreach (var line in item.Lines)
            {
                // Line entries index into Points in their listed order.
                var from = positions[line[0]];
                var to = positions[line[1]];
                var mid = (from + to) / 2f + Vector3.forward * 0.1f;
                var length = Vector3.Distance(from, to);
                // A cube stretched along y to the segment length is turned so that its y axis runs
                // from one star to the other.
                Shapes.Visual(PrimitiveType.Cube, "Line", root, mid, new Vector3(0.035f, length, 0.035f), connect, Quaternion.FromToRotation(Vector3.up, to - from));
            }
            // A scatter of faint stars behind the figure, so it sits in a sky and not on a page.
            var random = new System.Random(item.Id.Length * 31);
            var faint = _palette.Get(new Color(0.6f, 0.65f, 0.8f), glow: true);
            // The seed depends only on the Id length, so ids of equal length get identical
            // scatters: 40 spheres in a 9 by 9 square 3 units behind, sized 0.05 to 0.1.
            for (int i = 0; i < 40; i++)
            {
                var position = new Vector3((float)random.NextDouble() - 0.5f, (float)random.NextDouble() - 0.5f, 0f) * 9f;
                Shapes.Visual(PrimitiveType.Sphere, "Faint", root, position + Vector3.forward * 3f, Vector3.one * (0.05f + 0.05f * (float)random.NextDouble()), faint);
            }
        }
    }
}
