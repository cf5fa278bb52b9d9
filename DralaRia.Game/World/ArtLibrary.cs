using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Core.Logging;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>What spawning an art model left behind.</summary>
    public sealed class ArtPiece
    {
        public ArtPiece(Transform root, Transform visual, Vector3 localSize, Vector3 modelOrigin)
        {
            Root = root;
            Visual = visual;
            LocalSize = localSize;
            ModelOrigin = modelOrigin;
        }

        /// <summary>Stand-on-the-ground point, rotated and scaled.</summary>
        public Transform Root { get; }
        /// <summary>The model under it.</summary>
        public Transform Visual { get; }

        /// <summary>Axis-aligned box the piece stands in, in the root's local space, turned by the
        /// model's front yaw.</summary>
        public Vector3 LocalSize { get; }

        /// <summary>Offset of the model under the root, for lining colliders up with it.</summary>
        public Vector3 ModelOrigin { get; }

        /// <summary>
        /// Root scale is applied after LocalSize, so WorldSize gives true metres.
        /// </summary>
        public Vector3 WorldSize => Vector3.Scale(LocalSize, Root.lossyScale);
    }

    /// <summary>
    /// Spawns imported art, sized from its own mesh so no prefab carries a magic scale. The
    /// catalog is read from Resources/ZenvovanContent/art_kenney.json.
    /// </summary>
    public sealed class ArtLibrary
    {
        private const string CatalogResource = "ZenvovanContent/art_kenney";

        private readonly ArtCatalog _catalog;
        private readonly ILog _log;
        private readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();
        private readonly Dictionary<string, Bounds> _bounds = new Dictionary<string, Bounds>();
        private readonly HashSet<string> _missing = new HashSet<string>();
        private readonly Dictionary<Material, Material> _matte = new Dictionary<Material, Material>();

        public ArtLibrary(ArtCatalog catalog, ILog log)
        {
            _catalog = catalog;
            _log = log;
        }

        public static ArtLibrary Load(ILog log)
        {
            var asset = Resources.Load<TextAsset>(CatalogResource);
            if (asset == null)
            {
                log.Warn("Missing Resources/" + CatalogResource + ".json; the city stays greybox.");
                // A missing or broken catalog leaves an empty library: every Spawn returns null
                // and callers keep their greybox.
                return new ArtLibrary(ArtCatalog.Empty, log);
            }
            try
            {
                return new ArtLibrary(ArtCatalog.FromJson(asset.text), log);
            }
            catch (System.FormatException ex)
            {
                log.Error("Art catalog is broken, the city stays greybox: " + ex.Message);
                return new ArtLibrary(ArtCatalog.Empty, log);
            }
        }

        /// <summary>A model of a group, picked deterministically from a seed.</summary>
        public string Pick(string group, int seed = 0) => _catalog.Pick(group, seed);

        /// <summary>Measured height of a model in metres; 0 for an unknown id.</summary>
        public float HeightOf(string id)
        {
            return _catalog.TryGet(id, out ArtModel model) ? model.HeightMeters : 0f;
        }

        /// <summary>X and Z the model stands in once placed, for packing pieces into their slots.</summary>
        public Vector2 FootprintOf(string id)
        {
            if (!TryMeasure(id, out ArtModel model, out Bounds bounds))
                return Vector2.zero;
            // The scale that makes the mesh height equal the catalog height. For example, 2 units
            // tall at 4 m gives a factor of 2, applied to X and Z.
            float factor = model.HeightMeters / bounds.size.y;
            Vector3 size = Quaternion.Euler(0f, model.FrontYaw, 0f) * bounds.size;
            return new Vector2(Mathf.Abs(size.x), Mathf.Abs(size.z)) * factor;
        }

        public ArtPiece Spawn(string id, Transform parent, Vector3 position, float yaw,
            ArtCollision collision, float sizeMultiplier = 1f)
        {
            using (LoadTimes.Measure("ArtLibrary.Spawn"))
            {
                return SpawnModel(id, parent, position, yaw, collision, sizeMultiplier);
            }
        }

        private ArtPiece SpawnModel(string id, Transform parent, Vector3 position, float yaw,
            ArtCollision collision, float sizeMultiplier)
        {
            // Returns null for an unknown, missing or flat model.
            if (!TryMeasure(id, out ArtModel model, out Bounds bounds))
                return null;

            // One holder owns placement and rotation, one the measured extents: no prefab needs any
            // of the three, and how a model is pitched stays part of the catalog.
            var root = new GameObject(id).transform;
            Transform visual = Object.Instantiate(_prefabs[id], root, false).transform;
            visual.name = "Model";
            UseMatteMaterials(visual);

            var front = Quaternion.Euler(0f, model.FrontYaw, 0f);
            // Moves the bounds centre to the origin on X and Z, then turns it by the front yaw so
            // it matches the turned visual.
            Vector3 center = new Vector3(bounds.center.x, 0f, bounds.center.z) * -1f;
            // Lifts the model so its lowest point sits at root y = 0.
            Vector3 ground = front * center - Vector3.up * bounds.min.y;
            visual.localRotation = front * visual.localRotation;
            visual.localPosition = ground;

            Vector3 size = front * bounds.size;
            // Rotating the bounds by a yaw can make axes negative; abs gives the extents again.
            // This is exact only for multiples of 90°.
            size = new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z));

            root.SetParent(parent, false);
            root.localPosition = position;
            root.localRotation = Quaternion.Euler(0f, yaw, 0f);
            // Uniform scale sets the height to HeightMeters times the multiplier. Size and ground
            // stay in unscaled units, and the root scale covers them.
            root.localScale = Vector3.one * (model.HeightMeters / bounds.size.y * sizeMultiplier);

            AddCollision(root.gameObject, collision, size, ground);
            // Tall poles between the ground and the player's eyes (the maypole, a flagpole) read as
            // the camera walking through their middle; they hide themselves while that happens.
            if (collision == ArtCollision.Pole)
                root.gameObject.AddComponent<Cameras.NearCameraHide>();
            return new ArtPiece(root, visual, size, ground);
        }

        private void UseMatteMaterials(Transform visual)
        {
            foreach (Renderer renderer in visual.GetComponentsInChildren<Renderer>())
            {
                Material[] shared = renderer.sharedMaterials;
                for (int i = 0; i < shared.Length; i++)
                {
                    Material source = shared[i];
                    if (source == null)
                        continue;
                    // One matte copy is made per source material and shared by every spawn, which
                    // keeps batching possible.
                    if (!_matte.TryGetValue(source, out Material matte))
                    {
                        matte = new Material(source) { name = source.name + " (matte)" };
                        GreyboxPalette.Matte(matte);
                        _matte[source] = matte;
                    }
                    shared[i] = matte;
                }
                renderer.sharedMaterials = shared;
            }
        }

        private bool TryMeasure(string id, out ArtModel model, out Bounds bounds)
        {
            bounds = default(Bounds);
            if (string.IsNullOrEmpty(id) || !_catalog.TryGet(id, out model))
            {
                model = null;
                return false;
            }
            // Measured ids are cached, and ids already known to be missing fail fast without
            // another Resources.Load or warning.
            if (_bounds.TryGetValue(id, out bounds))
                return true;
            if (_missing.Contains(id))
                return false;

            GameObject prefab = Resources.Load<GameObject>(model.Resource);
            if (prefab == null)
            {
                _missing.Add(id);
                _log.Warn("Art model '" + id + "' not found at Resources/" + model.Resource + "; using greybox instead.");
                return false;
            }

            // The importer leaves pivots wherever the tool centred them; measure the same object at
            // the same position every time, and cache the number instead of an instance.
            GameObject probe = Object.Instantiate(prefab);
            probe.transform.SetPositionAndRotation(Vector3.zero, prefab.transform.rotation);
            Renderer[] renderers = probe.GetComponentsInChildren<Renderer>();
            if (renderers.Length == 0)
            {
                Object.Destroy(probe);
                _missing.Add(id);
                _log.Warn("Art model '" + id + "' has no renderers.");
                return false;
            }
            bounds = renderers[0].bounds;
            for (int i = 1; i < renderers.Length; i++)
                bounds.Encapsulate(renderers[i].bounds);
            // Makes the bounds relative to the probe's own position.
            bounds.center -= probe.transform.position;
            probe.SetActive(false);
            Object.Destroy(probe);

            // A zero height would divide by zero in the scale factor, so such models count as
            // missing.
            if (bounds.size.y <= 0.000001f)
            {
                _missing.Add(id);
                return false;
            }
            _prefabs[id] = prefab;
            _bounds[id] = bounds;
            return true;
        }

        private static void AddCollision(GameObject holder, ArtCollision collision, Vector3 size, Vector3 ground)
        {
            switch (collision)
            {
                case ArtCollision.None:
                    return;
                case ArtCollision.Box:
                {
                    var box = holder.AddComponent<BoxCollider>();
                    box.size = size;
                    // The box rests on the ground, from 0 to the model's height.
                    box.center = new Vector3(0f, size.y / 2f, 0f);
                    return;
                }
                case ArtCollision.Tree:
                {
                    // Trunk: a thin capsule over the model's origin. Crown: a sphere on top, capped
                    // to the model's own height.
                    float radius = Mathf.Max(size.x, size.z) * 0.5f;
                    var trunk = holder.AddComponent<CapsuleCollider>();
                    trunk.direction = 1;
                    trunk.radius = Mathf.Max(size.x, size.z) * 0.08f;
                    trunk.height = size.y * 0.55f;
                    // The trunk follows the model's X and Z offset, while the crown stays centred
                    // on the root.
                    trunk.center = new Vector3(ground.x, trunk.height / 2f, ground.z);

                    var crown = holder.AddComponent<SphereCollider>();
                    // The crown is capped at 0.3 of the height, so its top touches the model top
                    // at size.y.
                    crown.radius = Mathf.Min(radius, size.y * 0.3f);
                    crown.center = new Vector3(0f, size.y - crown.radius, 0f);
                    return;
                }
                case ArtCollision.Pole:
                {
                    // Maypole, flagpole, sign post: a thin capsule the full height of the model.
                    var pole = holder.AddComponent<CapsuleCollider>();
                    pole.direction = 1;
                    pole.radius = Mathf.Max(size.x, size.z) * 0.06f;
                    pole.height = size.y;
                    pole.center = new Vector3(ground.x, size.y / 2f, ground.z);
                    return;
                }
            }
        }
    }
}
