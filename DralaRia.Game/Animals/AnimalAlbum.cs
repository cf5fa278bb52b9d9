/*
 * Builds a wall grid of frames, one for each animal in the catalog. Each frame holds two faces: a
 * tinted question mark and a "photo" with the animal's name and a scaled model. Build lays out the
 * grid, subscribes Refresh to the album book's Changed event and calls Refresh once. Refresh shows
 * one face or the other depending on whether the book has the animal. LoadCatalog reads the animal
 * list from Resources and returns an empty catalog if the asset is missing or malformed. OnDestroy
 * removes the subscription.
 */
using System;
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.World;
using DralaRia.Progression.Animals;
using UnityEngine;

namespace DralaRia.Game.Animals
{
    /// <summary>
    /// The Creature Book on the wall: one frame per animal on the map, each holding a
    /// question mark until the child photographs that animal. Photographed frames
    /// change in place -- the question mark goes, the photo appears.
    /// </summary>
    public sealed class AnimalAlbum : MonoBehaviour
    {
        private const string AnimalsResource = "ZenvovanContent/animals";
        private const float FrameWidth = 1f, FrameHeight = 0.8f;

        private GameContext _context;
        private AnimalBook _book;

        /// <param name="columns">Frames per row.</param>
        /// <param name="trim">Colour of the frame border.</param>
        public void Build(GameContext context, AnimalCatalog catalog, int columns, Color trim)
        {
            _context = context;
            _book = context.Story.Progress.Album;
            var r = context.Palette;
            // Rounds up so that a partial last row still gets a row. For example, 7 animals in 3
            // columns gives (7 + 2) / 3 = 3 rows.
            var rows = (catalog.Animals.Count + columns - 1) / columns;
            // The title sits just above the top row, which is at (rows - 1) * 1.05 + 0.4, so it
            // clears the top frame's upper edge.
            Shapes.Label(context.Text.Get("home.album"), transform, new Vector3(0, rows * 1.05f + 0.15f, 0.02f), 0.06f, trim, true, context.Fonts?.Heavy);

            for (var i = 0; i < catalog.Animals.Count; i++)
            {
                var animal = catalog.Animals[i];
                var col = i % columns;
                var row = i / columns;
                // Centres the columns on x = 0 with a pitch of 1.2. With 3 columns, col 0 sits at
                // -1.2, col 1 at 0 and col 2 at +1.2.
                var x = (col - (columns - 1) / 2f) * (FrameWidth + 0.2f);
                // Row 0 is the top row. The pitch is 1.05 and the frame centre is lifted by half a
                // frame, so the bottom row's lower edge rests on y = 0.
                var y = (rows - 1 - row) * (FrameHeight + 0.25f) + FrameHeight / 2f;

                var frame = Shapes.Group("Frame_" + animal.Id, transform, new Vector3(x, y, 0)).transform;
                Shapes.Bevel("Border", frame, new Vector3(0, 0, 0.02f), new Vector3(FrameWidth + 0.12f, FrameHeight + 0.12f, 0.04f), 0.02f, r.Get(trim, false));

                // An animal colour that is not a valid HTML colour string falls back to white.
                var tint = ColorUtility.TryParseHtmlString(animal.Colour, out var c) ? c : Color.white;
                Shapes.Visual(PrimitiveType.Cube, "Back", frame, new Vector3(0, 0, 0.045f), new Vector3(FrameWidth, FrameHeight, 0.01f), r.Get(tint, false));

                // The unphotographed face: just the colour, and a question mark.
                var unknown = Shapes.Group("Unknown", frame, Vector3.zero).gameObject;
                Shapes.Label("?", unknown.transform, new Vector3(0, 0.08f, 0.06f), 0.12f, Color.Lerp(tint, Color.black, 0.35f), true, context.Fonts?.Heavy);

                // The photographed face: the model in miniature.
                var photo = Shapes.Group("Photo", frame, Vector3.zero).gameObject;
                Shapes.Label(Bare(context.Text.Get(animal.NameKey)).ToUpperInvariant(), photo.transform, new Vector3(0, -FrameHeight / 2f + 0.09f, 0.06f), 0.035f,
                    GreyboxPalette.Dark, true, context.Fonts?.Bold);
                Miniature(animal, photo.transform);

                // These records are what Refresh walks through to switch each frame's faces.
                _frames.Add((animal, frame, unknown, photo));
            }

            // Refresh runs again on every change to the book. OnDestroy removes this handler.
            _book.Changed += Refresh;
            // Syncs the frames at once, so animals already photographed show their photo as soon
            // as the album is built.
            Refresh();
        }

        /// <summary>The frame's label drops a short leading word such as an emoji.</summary>
        private static string Bare(string name)
        {
            var space = name.IndexOf(' ');
            // Drops the first word only when the first space is at index 1 to 3. A two-character
            // emoji plus a space loses the emoji, while a name with no space, or with a leading
            // space, is kept whole.
            return space > 0 && space < 4 ? name[(space + 1)..] : name;
        }

        /// <summary>Fits the animal's model, scaled and centred, to show in its frame.</summary>
        private void Miniature(WildAnimal animal, Transform photo)
        {
            var holder = Shapes.Group("Animal", photo, new Vector3(0, 0.03f, 0.12f), Quaternion.Euler(0, 30, 0)).transform;
            // If the model cannot be placed, the photo face shows only the name label.
            if (ModelKit.Place(animal.Model, holder, _context.Palette) == null) return;

            var bounds = new Bounds();
            var first = true;
            // The true argument includes inactive children, so hidden parts still count toward the
            // size.
            foreach (var mesh in holder.GetComponentsInChildren<MeshFilter>(true))
            {
                if (mesh.sharedMesh == null) continue;
                var b = mesh.sharedMesh.bounds;
                // The bits of i choose each corner's sign per axis (bit 0 for x, bit 1 for y, bit
                // 2 for z). Each corner is then brought into the photo's local space, so the box
                // reflects the holder's 30-degree turn and any child offsets.
                for (var i = 0; i < 8; i++)
                {
                    var corner = b.center + Vector3.Scale(b.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    var p = photo.InverseTransformPoint(mesh.transform.TransformPoint(corner));
                    // The first corner seeds the box. Starting from a default Bounds would wrongly
                    // include the origin.
                    if (first) { bounds = new Bounds(p, Vector3.zero); first = false; } else bounds.Encapsulate(p);
                }
            }
            // With no meshes found, the model keeps its unscaled size.
            if (first) return;

            // Width is fitted to FrameHeight (0.8) and height to 0.5, and the smaller factor wins.
            // A box 2 wide and 1 tall gives min(0.4, 0.5) = 0.4. The 0.01 floor stops a flat model
            // from dividing by zero.
            var scale = Mathf.Min(FrameHeight / Mathf.Max(0.01f, bounds.size.x), 0.5f / Mathf.Max(0.01f, bounds.size.y));
            holder.localScale = Vector3.one * scale;
            // Shifts the holder by the scaled box centre so the model sits roughly centred,
            // slightly above middle and clear of the name label below.
            holder.localPosition += new Vector3(-bounds.center.x * scale, 0.04f - bounds.center.y * scale, 0);
        }

        private void Refresh()
        {
            foreach (var (animal, _, unknown, photo) in _frames)
            {
                var done = _book.Has(animal.Id);
                // Exactly one of the two faces is active at any time.
                unknown.SetActive(!done);
                photo.SetActive(done);
            }
        }

        /// <summary>
        /// _book is still null if Build never ran, so there is nothing to unsubscribe.
        /// </summary>
        private void OnDestroy() { if (_book != null) _book.Changed -= Refresh; }

        /// <summary>Reads the Content module's animal list from Resources.</summary>
        public static AnimalCatalog LoadCatalog(GameContext context)
        {
            var asset = Resources.Load<TextAsset>(AnimalsResource);
            // A missing asset gives an empty catalog, so the album shows only its title.
            if (asset == null) return AnimalCatalog.Empty;
            // Only a FormatException is caught; it is logged and treated as an empty list.
            try { return AnimalsLoader.Load(asset.text); }
            catch (FormatException e) { context.Log.Error("animals.json: " + e.Message); return AnimalCatalog.Empty; }
        }

        /// <summary>
        /// Each entry holds the animal, its frame and the two faces that Refresh toggles.
        /// </summary>
        private readonly List<(WildAnimal data, Transform frame, GameObject unknown, GameObject photo)> _frames = new();
    }
}
