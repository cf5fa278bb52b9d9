using DralaRia.Game.Sounds;
using DralaRia.Game.World;
using UnityEngine;

namespace DralaRia.Game.Work
{
    /// <summary>
    /// A burning bin for the fire brigade to put out. Open flame is a tall teardrop and a
    /// fan of smaller ones around it, each wavering on perlin noise, with a column of smoke
    /// that thins out as the water takes hold.
    /// </summary>
    public sealed class FireSite : MonoBehaviour
    {
        private const int FlameCount = 7;
        private const int SmokeCount = 5;
        private const float SmokeTop = 9f;

        private readonly Transform[] _flames = new Transform[FlameCount];
        private readonly Vector3[] _flameSizes = new Vector3[FlameCount];
        private readonly Transform[] _smoke = new Transform[SmokeCount];
        private Renderer[] _smokeRenderers;
        private Material _steam;
        private LoopingSound _roar;
        private float _seed;
        /// <summary>
        /// Fraction of the fire still burning, from 1 down to 0.
        /// </summary>
        private float _left = 1f;

        public bool IsOut => _left <= 0f;

        public void Init(GreyboxPalette palette, SoundLibrary sounds)
        {
            // A random offset into the noise so that two fires never flicker in step.
            _seed = Random.value * 100f;
            Transform site = transform;
            // The bin on fire: a green block with a sooty rim.
            Shapes.Bevel("Container", site, new Vector3(0f, 0.6f, 0f), new Vector3(1.8f, 1.2f, 1.2f),
                0.06f, palette.Get(new Color(0.18f, 0.38f, 0.24f)));
            Shapes.Bevel("Soot", site, new Vector3(0f, 1.18f, 0f), new Vector3(1.7f, 0.06f, 1.1f),
                0.02f, palette.Get(new Color(0.12f, 0.12f, 0.13f)));
            // The lid stands nearly on its edge, left open.
            Shapes.Bevel("Lid", site, new Vector3(0f, 1.55f, -0.75f), new Vector3(1.8f, 0.08f, 0.9f),
                0.03f, palette.Get(new Color(0.15f, 0.32f, 0.2f)), localRotation: Quaternion.Euler(-70f, 0f, 0f));
            foreach (float x in new float[] { -0.7f, 0.7f })
                foreach (float z in new float[] { -0.45f, 0.45f })
                    Shapes.Visual(PrimitiveType.Cylinder, "Wheel", site, new Vector3(x, 0.08f, z),
                        new Vector3(0.16f, 0.03f, 0.16f), palette.Get(GreyboxPalette.Dark),
                        Quaternion.Euler(0f, 0f, 90f));

            Material outer = palette.Get(new Color(1f, 0.32f, 0.12f), glow: true);
            Material inner = palette.Get(new Color(1f, 0.6f, 0.15f), glow: true);
            Material core = palette.Get(new Color(1f, 0.88f, 0.35f), glow: true);
            for (int i = 0; i < FlameCount; i++)
            {
                float angle = i * 2.4f; // golden angle in radians, so the flames never line up
                // Flame 0 is the tall centre one; the rest ring it at 0.45 out.
                float spread = i == 0 ? 0f : 0.45f;
                Vector3 size = i == 0 ? new Vector3(0.9f, 2.2f, 0.9f)
                    : new Vector3(0.55f, 1.3f + i % 3 * 0.3f, 0.55f);
                Material mat = i == 0 ? outer : (i % 2 == 0 ? core : inner);
                _flames[i] = Shapes.Visual(PrimitiveType.Sphere, "Flame", site,
                    new Vector3(Mathf.Cos(angle) * spread * 1.3f, 1.2f + size.y * 0.35f, Mathf.Sin(angle) * spread * 0.8f),
                    size, mat).transform;
                _flameSizes[i] = size;
            }

            Material soot = palette.Get(new Color(0.32f, 0.32f, 0.35f));
            _steam = palette.Get(new Color(0.92f, 0.94f, 0.96f));
            _smokeRenderers = new Renderer[SmokeCount];
            for (int i = 0; i < SmokeCount; i++)
            {
                _smoke[i] = Shapes.Visual(PrimitiveType.Sphere, "Smoke", site,
                    Vector3.zero, Vector3.one, soot).transform;
                _smokeRenderers[i] = _smoke[i].GetComponent<Renderer>();
            }

            // The wind loop stands in for the roar of the blaze.
            _roar = sounds?.Attach("ambience.wind", gameObject);
            _roar?.Set(0.6f, 0.6f);
        }

        /// <summary>Water from the hose this frame. Returns true once the fire is out.</summary>
        public bool Douse(float seconds, float toPutOut)
        {
            if (IsOut) return true;
            // toPutOut is the seconds of spraying needed; with 4, a 60 fps frame takes off about
            // 0.004.
            _left = Mathf.Max(0f, _left - seconds / toPutOut);
            if (!IsOut) return false;
            // Only the first call that reaches zero gets here; later calls return at the top.
            foreach (Transform flame in _flames) flame.gameObject.SetActive(false);
            // Whatever is left of the smoke goes white rather than popping.
            foreach (Renderer r in _smokeRenderers) r.sharedMaterial = _steam;
            _roar?.Set(0f, 1f);
            // Left five seconds so the white steam can drift away before the site goes.
            Destroy(gameObject, 5f);
            return true;
        }

        private void Update()
        {
            float t = Time.time;
            for (int i = 0; i < FlameCount; i++)
            {
                // Flames switched off once the fire is out stop being rescaled.
                if (!_flames[i].gameObject.activeSelf) continue;
                // Noise gives a height factor between 0.75 and 1.25.
                float a = 0.75f + 0.5f * Mathf.PerlinNoise(_seed + i * 3.1f, t * 4f);
                Vector3 s = _flameSizes[i];
                _flames[i].localScale = new Vector3(s.x * (0.8f + 0.2f * a), s.y * a, s.z * (0.8f + 0.2f * a))
                    * (0.25f + 0.75f * _left);
            }
            // The column shortens from 9 m toward 3.6 m as the fire dies, and sits at 4.5 m once
            // it is out.
            float rise = IsOut ? 4.5f : SmokeTop * (0.4f + 0.6f * _left);
            for (int i = 0; i < SmokeCount; i++)
            {
                // Each puff drifts up, swelling as it rises and thinning to nothing.
                float age = Mathf.Repeat(t * 0.22f + i / (float)SmokeCount, 1f);
                float drift = Mathf.Sin(t * 0.7f + i) * 0.6f;
                _smoke[i].localPosition = new Vector3(drift + age * 1.2f, 2f + age * rise, age * 0.6f);
                // Over the last 15% of its life a puff shrinks linearly to zero before wrapping
                // back to the bottom.
                _smoke[i].localScale = Vector3.one * Mathf.Lerp(0.8f, 2.6f, age) * (age > 0.85f ? (1f - age) / 0.15f : 1f);
            }
        }
    }
}
