/*
 * Builds a fenced yard and lets the player adopt one of the pet kinds listed in the pets resource.
 * Build loads the catalogue and returns null when it has no kinds. Otherwise it wires in the
 * context and the PetBook held in story progress, then builds the pen. Each kind gets a model in
 * the pen with a trigger collider and a PetAdoption that holds this shelter and the kind, which
 * Adopt receives. The adopted pet is spawned through PetCompanion, both right after adoption and
 * in Build whenever the book already records a pet.
 */
using System;
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Interaction;
using DralaRia.Game.World;
using DralaRia.Progression.Pets;
using UnityEngine;

namespace DralaRia.Game.Pets
{
    /// <summary>
    /// The fenced yard where the player can get a pet. Playgrounds own the
    /// animals' *appearance*; this owns the *meeting*: the kinds from the pet
    /// catalogue waiting in a pen ([`PetAdoption`](PetAdoption.cs)), one
    /// adoption, and the adopted pet coming home on every later launch.
    /// </summary>
    public sealed class PetShelter : MonoBehaviour
    {
        private const string PetsResource = "ZenvovanContent/pets";
        private const float PenWidth = 6f;
        /// <summary>
        /// The pen is centred on the root, so its corners are at ±PenWidth/2 and ±PenDepth/2 (±3 by
        /// ±2.25).
        /// </summary>
        private const float PenDepth = 4.5f;

        private GameContext? _context;
        /// <summary>
        /// Starts as the empty catalogue so the field is never null before Build replaces it.
        /// </summary>
        private PetCatalog _catalog = PetCatalog.Empty;
        private PetBook? _book;
        private PetCompanion? _companion;
        private Transform? _petParent;
        private readonly System.Random _random = new System.Random();

        /// <summary>
        /// _book is assigned only in Build, so this property needs a shelter made through Build.
        /// </summary>
        public bool HasPet => _book!.HasPet;

        public static PetShelter? Build(GameContext context, Transform parent, Vector3 position,
            Quaternion rotation, Transform petParent)
        {
            PetCatalog catalog = Load(context);
            // Without kinds nothing is built, and callers get null instead of a shelter.
            if (catalog.Kinds.Count == 0)
            {
                return null;
            }

            GameObject root = Shapes.Group("PetShelter", parent, position, rotation);
            PetShelter shelter = root.AddComponent<PetShelter>();
            shelter._context = context;
            shelter._catalog = catalog;
            shelter._book = context.Story.Progress.Pet;
            // The book's trick count is reset to the loaded catalogue's count on every build.
            shelter._book.TrickCount = catalog.Tricks.Count;
            shelter.Pen(root.transform);
            // This must be set before ComeHome, because the companion is spawned under this
            // parent.
            shelter._petParent = petParent;

            if (shelter._book.HasPet)
            {
                shelter.ComeHome();
            }
            return shelter;
        }

        private static PetCatalog Load(GameContext context)
        {
            TextAsset? asset = Resources.Load<TextAsset>(PetsResource);
            if (asset == null)
            {
                return PetCatalog.Empty;     // worlds without the file keep working
            }
            try
            {
                // Only FormatException is turned into an empty catalogue. Any other exception from
                // the loader leaves Build.
                return PetsLoader.Load(asset.text);
            }
            catch (FormatException ex)
            {
                context.Log.Error("pets.json: " + ex.Message);
                return PetCatalog.Empty;
            }
        }

        /// Ground, fence on three sides, kennel, dishes, sign and the kinds on offer.
        private void Pen(Transform t)
        {
            GreyboxPalette greybox = _context!.Palette;
            Material wood = greybox.Get(new Color(0.78f, 0.6f, 0.4f), glow: false);
            Material dark = greybox.Get(new Color(0.55f, 0.38f, 0.24f), glow: false);
            Material grass = greybox.Get(new Color(0.55f, 0.78f, 0.4f), glow: false);

            Shapes.Visual(PrimitiveType.Cube, "Grass", t, new Vector3(0f, 0.02f, 0f),
                new Vector3(PenWidth, 0.04f, PenDepth), grass);

            float hw = PenWidth / 2f;
            float hd = PenDepth / 2f;
            // Fences go along the z = -hd edge and the two x edges, so the z = +hd side stays
            // open.
            Fence(t, new Vector3(-hw, 0f, -hd), new Vector3(hw, 0f, -hd), wood, dark);
            Fence(t, new Vector3(-hw, 0f, -hd), new Vector3(-hw, 0f, hd), wood, dark);
            Fence(t, new Vector3(hw, 0f, -hd), new Vector3(hw, 0f, hd), wood, dark);

            // kennel
            Transform kennel = Shapes.Group("Kennel", t, new Vector3(-1.4f, 0f, -hd + 0.9f)).transform;
            Material red = greybox.Get(new Color(0.85f, 0.3f, 0.25f), glow: false);
            Shapes.Bevel("Box", kennel, new Vector3(0f, 0.5f, 0f), new Vector3(1.3f, 1f, 1.1f),
                0.04f, greybox.Get(new Color(0.96f, 0.88f, 0.7f), glow: false), true);
            foreach (float side in new[] { -1f, 1f })
            {
                // Two slabs sit 0.36 to each side and are tilted by -35° and +35° about z, so they
                // meet over the box as a pitched roof.
                Shapes.Bevel("Roof", kennel, new Vector3(side * 0.36f, 1.22f, 0f),
                    new Vector3(0.82f, 0.08f, 1.3f), 0.02f, red, false,
                    localRotation: Quaternion.Euler(0f, 0f, -side * 35f));
            }
            Shapes.Visual(PrimitiveType.Cylinder, "Door", kennel, new Vector3(0f, 0.38f, 0.551f),
                new Vector3(0.55f, 0.01f, 0.6f), greybox.Get(GreyboxPalette.Dark, glow: false),
                localRotation: Quaternion.Euler(90f, 0f, 0f));

            // dishes
            Shapes.Visual(PrimitiveType.Cylinder, "Water", t, new Vector3(0.6f, 0.06f, -hd + 0.6f),
                new Vector3(0.36f, 0.06f, 0.36f), greybox.Get(new Color(0.3f, 0.55f, 0.95f), glow: false));
            Shapes.Visual(PrimitiveType.Cylinder, "Food", t, new Vector3(1.1f, 0.06f, -hd + 0.6f),
                new Vector3(0.36f, 0.06f, 0.36f), red);

            // sign
            Transform sign = Shapes.Group("Sign", t, new Vector3(hw + 0.6f, 0f, hd)).transform;
            Shapes.Visual(PrimitiveType.Cylinder, "Post", sign, new Vector3(0f, 0.9f, 0f),
                new Vector3(0.1f, 0.9f, 0.1f), dark);
            Shapes.Bevel("Board", sign, new Vector3(0f, 1.9f, 0f), new Vector3(2.3f, 0.6f, 0.1f),
                0.04f, greybox.Get(new Color(1f, 0.85f, 0.4f), glow: false), true);
            string title = _context!.Text.Get("place.pet_shelter").ToUpperInvariant();
            foreach (bool front in new[] { true, false })
            {
                // The title is drawn twice, 0.06 in front of and behind a board 0.1 thick, so it
                // can be read from both sides.
                Shapes.Label(title, sign, new Vector3(0f, 1.9f, front ? 0.06f : -0.06f), 0.07f,
                    GreyboxPalette.Dark, front, _context!.Fonts?.Bold);
            }

            // the waiting ones, in a line
            for (int i = 0; i < _catalog.Kinds.Count; i++)
            {
                PetKind kind = _catalog.Kinds[i];
                // The kinds are lined up 1.3 apart along x, starting at 0.4, and each faces 40°
                // further round. For example, i = 2 sits at x = 3.0 and is turned 240°.
                GameObject waiting = Shapes.Group("Waiting_" + kind.Id, t,
                    new Vector3(0.4f + i * 1.3f, 0.04f, 0.2f), Quaternion.Euler(0f, 160f + i * 40f, 0f));
                PetBody? body = PetModels.Build(kind, waiting.transform, greybox);
                // A kind with no model is removed at once, so it has no collider and can never be
                // adopted.
                if (body == null)
                {
                    Destroy(waiting);
                    continue;
                }
                body.Wag = 0.9f;
                // This trigger sphere, raised 0.35 so it covers the body, is the volume the player
                // interacts with.
                SphereCollider collider = waiting.AddComponent<SphereCollider>();
                collider.isTrigger = true;
                collider.center = new Vector3(0f, 0.35f, 0f);
                collider.radius = 0.6f;
                waiting.AddComponent<PetAdoption>().Init(this, kind);

                // The kind already adopted stays in the scene but is hidden, since its pet is
                // spawned as the companion.
                if (_book!.Kind == kind.Id)
                {
                    waiting.SetActive(false);   // already adopted
                }
            }
        }

        private static void Fence(Transform t, Vector3 from, Vector3 to, Material wood, Material dark)
        {
            Vector3 span = to - from;
            float length = span.magnitude;
            // Facing along the span makes the rails' z scale, the full length, run from one end to
            // the other.
            Quaternion along = Quaternion.LookRotation(span / length);
            foreach (float y in new[] { 0.35f, 0.75f })
            {
                Shapes.Bevel("Rail", t, (from + to) / 2f + Vector3.up * y,
                    new Vector3(0.08f, 0.1f, length), 0.02f, wood, localRotation: along);
            }
            // Dividing into ceil(length / 1.5) gaps and looping to i == posts puts a post at both
            // ends. A 6-long side gets 4 gaps and 5 posts; a 4.5-long side gets 3 gaps and 4
            // posts.
            int posts = Mathf.CeilToInt(length / 1.5f);
            for (int i = 0; i <= posts; i++)
            {
                Shapes.Bevel("Post", t, Vector3.Lerp(from, to, i / (float)posts) + Vector3.up * 0.48f,
                    new Vector3(0.14f, 0.96f, 0.14f), 0.03f, dark);
            }
        }

        /// Adopts the waiting one under a name picked at random from its kind's list.
        public void Adopt(PetAdoption waiting, Interaction.Interactor interactor)
        {
            PetKind kind = waiting.Kind;
            // Next(Count) gives an index from 0 to Count - 1, so any name in the kind's list can
            // be picked.
            string name = kind.Names[_random.Next(kind.Names.Count)];
            // When the book turns the adoption down, nothing changes: the model stays and no sound
            // or toast is played.
            if (!_book!.Adopt(kind.Id, name))
            {
                return;
            }
            waiting.gameObject.SetActive(false);
            _context!.Sound?.Play2D("ui.reward", 1f, 1f);
            _context!.Players.ToastAll(_context!.Text.Format("toast.pet_adopted", name), "paw");
            // The pet appears where the waiting model stood. This replaces any earlier reference
            // held in _companion.
            _companion = PetCompanion.Spawn(_context!, _catalog, _book!, _petParent!, waiting.transform.position);
        }

        private void ComeHome()
        {
            IReadOnlyList<Player.LocalPlayer> partners = _context!.Players.All;
            // The pet comes home two units behind the first player, or at the shelter when nobody
            // is present yet.
            Vector3 foot = partners.Count > 0
                ? partners[0].transform.position - partners[0].transform.forward * 2f
                : transform.position;
            _companion = PetCompanion.Spawn(_context!, _catalog, _book!, _petParent!, foot);
        }
    }
}
