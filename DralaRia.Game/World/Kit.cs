using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>Places greybox primitives under a parent, colors them through
    /// the palette and keeps the call sites readable.</summary>
    public sealed class Kit
    {
        readonly Transform _parent;
        readonly GreyboxPalette _palette;

        public Kit(Transform parent, GreyboxPalette palette)
        {
            _parent = parent;
            _palette = palette;
        }

        public Transform Parent => _parent;

        /// <summary>A plain block: a sort module, a trailer panel, a console.</summary>
        public GameObject Cube(Color color, float x, float y, float z,
            float w, float h, float d, float rx = 0f, float ry = 0f, float rz = 0f)
        {
            // Each colour goes through the palette, so equal colours share one material.
            return Cube(_palette.Get(color), x, y, z, w, h, d, rx, ry, rz);
        }

        /// <summary>The same shape in a material that is already made, so the
        /// palette stays small and the batching stays good.</summary>
        public GameObject Cube(Material material, float x, float y, float z,
            float w, float h, float d, float rx = 0f, float ry = 0f, float rz = 0f)
        {
            return Shapes.Visual(
                PrimitiveType.Cube, "Part", _parent,
                new Vector3(x, y, z), new Vector3(w, h, d),
                material, Quaternion.Euler(rx, ry, rz));
        }

        /// <summary>A rounded part: legs, pipes and couplings.</summary>
        public GameObject Cyl(Color color, float x, float y, float z,
            float w, float h, float d, float rx = 0f, float ry = 0f, float rz = 0f)
        {
            return Cyl(_palette.Get(color), x, y, z, w, h, d, rx, ry, rz);
        }

        public GameObject Cyl(Material material, float x, float y, float z,
            float w, float h, float d, float rx = 0f, float ry = 0f, float rz = 0f)
        {
            return Shapes.Visual(
                PrimitiveType.Cylinder, "Part", _parent,
                new Vector3(x, y, z), new Vector3(w, h, d),
                material, Quaternion.Euler(rx, ry, rz),
                smooth: true);
        }

        /// <summary>A round part, unrotated.</summary>
        public GameObject Sphere(Color color, float x, float y, float z,
            float w, float h, float d)
        {
            return Sphere(_palette.Get(color), x, y, z, w, h, d);
        }

        public GameObject Sphere(Material material, float x, float y, float z,
            float w, float h, float d)
        {
            return Shapes.Visual(
                PrimitiveType.Sphere, "Part", _parent,
                new Vector3(x, y, z), new Vector3(w, h, d),
                material, null, smooth: true);
        }

        /// <summary>A solid part the player cannot walk through: a kerb that
        /// stops, a pile in a corner.</summary>
        public GameObject Solid(PrimitiveType type, Color color, float x, float y, float z,
            float w, float h, float d, float ry = 0f)
        {
            return Shapes.Solid(
                type, "Part", _parent,
                new Vector3(x, y, z), new Vector3(w, h, d),
                _palette.Get(color),
                Quaternion.Euler(0f, ry, 0f));
        }
    }
}
