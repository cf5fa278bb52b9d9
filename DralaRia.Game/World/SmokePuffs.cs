using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// A small ring of grey puffs drifting up off a vent and fading away: ambience, not
    /// geometry. One sphere per puff, moved and scaled each frame — nothing to pool.
    /// </summary>
    public sealed class SmokePuffs : MonoBehaviour
    {
        Transform[] _puffs;
        float _height;
        float _size;
        float _speed;

        public void Init(int count, float height, float size, float speed, Material material)
        {
            _height = height;
            _size = size;
            _speed = speed;
            _puffs = new Transform[count];
            for (int i = 0; i < count; i++)
                _puffs[i] = Shapes.Visual(PrimitiveType.Sphere, "Puff" + i, transform, Vector3.zero, Vector3.one,
                    material).transform;
            // Runs once straight away so the puffs do not show as unit spheres at the origin for a
            // frame.
            Update();
        }

        void Update()
        {
            if (_puffs == null) return;
            for (int i = 0; i < _puffs.Length; i++)
            {
                // Each rises over its life, grows as it does, and dissolves at the end of it.
                float life = Mathf.Repeat(Time.time * _speed + (float)i / _puffs.Length, 1f);
                float grow = 0.4f + 1.4f * life;
                // Full size for three quarters of the life, then shrinking linearly to zero by the
                // end.
                float fade = life < 0.75f ? 1f : (1f - life) / 0.25f;
                _puffs[i].localPosition = new Vector3(Mathf.Sin(life * 5f + i) * 0.25f * life, life * _height, life * 0.6f);
                _puffs[i].localScale = Vector3.one * (_size * grow * fade);
            }
        }
    }
}
