using DralaRia.Game.PhysicsTools;
using UnityEngine;
using UnityEngine.Rendering;

namespace DralaRia.Game.World
{
    /// <summary>
    /// A burst of tiny spheres. With gravity below zero the bits rise and swell like foam; otherwise
    /// they fall and shrink out. They are deliberately cheap: a fixed pool of transforms reused in
    /// turn, no physics engine, no shadows.
    /// </summary>
    public sealed class Spray : MonoBehaviour
    {
        private Transform _holder;
        private Transform[] _bits;
        private Vector3[] _velocities;
        private float[] _born;
        private float[] _lives;
        private float[] _sizes;
        private float _gravity;
        private int _next;

        public void Init(int count, Material material, float gravity = 9.8f)
        {
            // Negative gravity makes velocity.y grow each frame, so bits rise; positive gravity
            // pulls them down.
            _gravity = gravity;
            _holder = new GameObject(name + " bits").transform;
            _bits = new Transform[count];
            _velocities = new Vector3[count];
            _born = new float[count];
            _lives = new float[count];
            _sizes = new float[count];
            // Every bit is created once here and only toggled active afterwards; Burst never
            // allocates.
            for (var i = 0; i < count; i++)
            {
                var bit = Shapes.Visual(PrimitiveType.Sphere, "Bit" + i, _holder, Vector3.zero, Vector3.one, material);
                var r = bit.GetComponent<Renderer>();
                if (r != null) r.shadowCastingMode = ShadowCastingMode.Off;
                bit.SetActive(false);
                _bits[i] = bit.transform;
            }
        }

        /// <summary>Emit `count` bits radiating from `at` with random speed and direction.</summary>
        public void Burst(Vector3 at, int count, float speed, float spread, float size, float life)
        {
            if (_bits == null) return;
            for (var n = 0; n < count; n++)
            {
                var i = _next;
                // Round-robin: when a burst needs more bits than are idle, the oldest live ones
                // are recycled mid-flight.
                _next = (_next + 1) % _bits.Length;
                // Spread feeds both the sideways velocity and the small spawn offset, so a zero
                // spread emits a straight vertical column.
                var side = Random.insideUnitCircle * spread;
                _velocities[i] = new Vector3(side.x, speed * Random.Range(0.6f, 1.15f), side.y);
                _born[i] = Time.time;
                _lives[i] = life * Random.Range(0.7f, 1.2f);
                _sizes[i] = size * Random.Range(0.6f, 1.3f);
                _bits[i].position = at + new Vector3(side.x, 0f, side.y) * 0.05f;
                _bits[i].localScale = Vector3.one * _sizes[i];
                _bits[i].gameObject.SetActive(true);
            }
        }

        private void OnDestroy()
        {
            if (_holder != null) Destroy(_holder.gameObject);
        }

        private void Update()
        {
            if (_bits == null) return;
            var dt = Time.deltaTime;
            for (var i = 0; i < _bits.Length; i++)
            {
                var bit = _bits[i];
                if (!bit.gameObject.activeSelf) continue;
                // Age is normalised to 0..1 over this bit's own randomised life, e.g. life 1
                // scaled by 0.7 ends at 0.7 s.
                var age = (Time.time - _born[i]) / _lives[i];
                if (age >= 1f)
                {
                    bit.gameObject.SetActive(false);
                    continue;
                }
                // Explicit Euler step; with no physics engine, bits pass through geometry.
                _velocities[i].y -= _gravity * dt;
                bit.position += _velocities[i] * dt;
                // Foam swells as it rises; everything else just shrinks out.
                var swell = _gravity < 0f ? 1f + age * 1.5f : 1f;
                // Full size until age 2/3, then a linear fade to zero, e.g. age 0.9 gives 0.3 of
                // the size. Foam at that age is also swollen by 2.35.
                bit.localScale = Vector3.one * (_sizes[i] * swell * Mathf.Min(1f, (1f - age) * 3f));
            }
        }
    }
}
