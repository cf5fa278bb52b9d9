/*
 * Dresses one seat's character from two sources: its chosen look and the cosmetics it wears. Init
 * stores those sources, subscribes to their Changed events and builds once. After that, each
 * change only sets a flag, and LateUpdate turns any number of changes in a frame into a single
 * Rebuild. Rebuild destroys what it made last time, repaints and reshapes the rig, rebuilds the
 * face, hair and extras, then hangs each worn cosmetic on matching joints. OnDestroy drops the
 * event subscriptions.
 */
using System.Collections.Generic;
using UnityEngine;
using DralaRia.Game.Characters;
using DralaRia.Game.World;
using DralaRia.Progression.Appearance;
using DralaRia.Progression.Cosmetics;

namespace DralaRia.Game.Player
{
    /// <summary>
    /// Dresses one seat's character: the look chosen for it and the cosmetics it
    /// wears. Rebuilt whenever either of them changes.
    /// </summary>
    public sealed class PlayerOutfit : MonoBehaviour
    {
        /// <summary>
        /// Every group made through Holder is recorded here so the next Rebuild can destroy it;
        /// face children are not recorded and are cleared in RebuildFace instead.
        /// </summary>
        private readonly List<GameObject> _built = new List<GameObject>();

        private Wardrobe _wardrobe;
        private LookBook _looks;
        private CharacterRig _rig;
        private GreyboxPalette _palette;
        private int _seat;
        private bool _dirty;

        /// <summary>
        /// Rebuild paints through the palette as soon as a rig is given, so a palette must come
        /// with any non-null rig.
        /// </summary>
        public void Init(Wardrobe wardrobe, LookBook looks, int seat,
                         GreyboxPalette palette, CharacterRig rig)
        {
            _wardrobe = wardrobe;
            _looks = looks;
            _seat = seat;
            _palette = palette;
            _rig = rig;
            if (_wardrobe != null) _wardrobe.Changed += MarkDirty;
            if (_looks != null) _looks.Changed += MarkDirty;
            Rebuild();
        }

        private void MarkDirty() => _dirty = true;

        /// <summary>
        /// Clearing the flag before rebuilding means a change raised during Rebuild schedules
        /// another rebuild on the next frame instead of being lost.
        /// </summary>
        private void LateUpdate()
        {
            if (!_dirty) return;
            _dirty = false;
            Rebuild();
        }

        private void Rebuild()
        {
            // The null check skips objects that were already destroyed elsewhere.
            foreach (GameObject o in _built) if (o != null) Destroy(o);
            _built.Clear();
            if (_rig == null) return;

            // The look is the base; a worn outfit clothes the body over it and
            // changes the colours it paints on.
            var skin = ColorOf("skin", PlayerFactory.Skin);
            // The clamp keeps out-of-range seats on a real shirt: with four shirts, seat 5 gets
            // index 3 and seat -1 gets index 0.
            var shirt = ColorOf("shirt", PlayerFactory.Shirts[Mathf.Clamp(_seat, 0, PlayerFactory.Shirts.Length - 1)]);
            Material skinMat = _palette.Get(skin, glow: false);

            Color trousersColour = ColorOf("trousers", PlayerFactory.Trousers);
            string body = _wardrobe != null ? _wardrobe.WornIn(_seat, "body") : null;
            // A worn body cosmetic replaces the shirt only when BodyColours reports one, but its
            // trousers colour replaces the look's whenever it carries a value.
            if (body != null && _wardrobe.Catalog.TryGet(body, out CosmeticDefinition outfit))
            {
                if (CosmeticLooks.BodyColours(outfit.Look, out Color outfitShirt, out Color? outfitTrousers))
                    shirt = outfitShirt;
                if (outfitTrousers.HasValue) trousersColour = outfitTrousers.Value;
            }
            Material shirtMat = _palette.Get(shirt, glow: false);

            // This array sets the torso's two material slots, shirt first and skin second.
            _rig.Torso.sharedMaterials = new[] { shirtMat, skinMat };
            Paint(_rig.Skin, skinMat);
            Paint(_rig.Sleeves, shirtMat);
            Paint(_rig.Trim, _palette.Get(CharacterBody.TrimOf(shirt), glow: false));
            Paint(_rig.Trousers, _palette.Get(trousersColour, glow: false));
            Paint(_rig.Shoes, _palette.Get(ColorOf("shoes", GreyboxPalette.Dark), glow: false));

            CharacterBody.Shape(_rig, StyleOf("body", "normal"));
            RebuildFace();

            if (_wardrobe == null) return;
            // Each piece gets one holder per anchor, named by its id. Left-side anchors are
            // flipped by a negative x scale. A holder whose Build fails is destroyed.
            foreach (CosmeticDefinition piece in _wardrobe.WornBy(_seat))
            {
                foreach ((Transform holder, bool mirror) in AnchorsFor(piece.Slot))
                {
                    Transform t = Holder(piece.Id, holder);
                    if (mirror) t.localScale = new Vector3(-1f, 1f, 1f);
                    if (!CosmeticLooks.Build(piece.Look, t, _palette)) Destroy(t.gameObject);
                }
            }
        }

        private string StyleOf(string category, string fallback = null)
        {
            // A missing look book, a missing entry or an empty style all fall back.
            string style = _looks?.Get(_seat, category)?.Style;
            return !string.IsNullOrEmpty(style) ? style : fallback;
        }

        private Color ColorOf(string category, Color fallback)
            => TryColor(category, out Color colour) ? colour : fallback;

        private bool TryColor(string category, out Color color)
        {
            color = default;
            string name = _looks?.Get(_seat, category)?.Color;
            // Colours are HTML strings such as "#RRGGBB" or a colour name. A value that does not
            // parse counts as unset, so ColorOf returns its fallback.
            return !string.IsNullOrEmpty(name) && ColorUtility.TryParseHtmlString(name, out color);
        }

        private void RebuildFace()
        {
            // Rebuilt with the head it belongs to.
            for (int i = _rig.Face.childCount - 1; i >= 0; i--)
                Destroy(_rig.Face.GetChild(i).gameObject);

            var hair = ColorOf("hairColor", new Color(0.30f, 0.20f, 0.12f));
            CartoonHead.BuildFace(_rig.Face, _rig.HeadRadius, _palette, new FaceStyle
            {
                Brows = CartoonHead.BrowColour(hair),
                Eyes = StyleOf("eyes", "round"),
                EyeColor = TryColor("eyeColor", out Color eye) ? eye : (Color?)null,
                Nose = StyleOf("nose", "none"),
                Mouth = StyleOf("mouth", "smile"),
                Cheeks = StyleOf("cheeks", "rosy"),
                Skin = ColorOf("skin", PlayerFactory.Skin),
            });

            // A worn head cosmetic makes the hair build in its under-hat form.
            string head = _wardrobe != null ? _wardrobe.WornIn(_seat, "head") : null;
            AppearanceLooks.Hair(StyleOf("hair", "short"), Holder("Hair", _rig.HeadCentre),
                _palette.Get(hair, glow: false), underHat: head != null, _palette);
            AppearanceLooks.Glasses(StyleOf("glasses", "none"), Holder("Glasses", _rig.HeadCentre), _palette);
            AppearanceLooks.Neckwear(StyleOf("neck", "none"), Holder("Neckwear", _rig.Neck), _palette);
            // This lookup has no fallback, so a backpack is drawn when the style is unset; only an
            // explicit "none" hides it.
            if (StyleOf("backpack") != "none")
                CharacterBody.Backpack(Holder("Backpack", _rig.Back),
                    _palette.Get(ColorOf("backpack", PlayerFactory.Backpack), glow: false));
        }

        /// <summary>
        /// Routing groups through Holder is what lets Rebuild remove them.
        /// </summary>
        private Transform Holder(string name, Transform anchor, Vector3 at)
        {
            GameObject g = Shapes.Group(name, anchor, at);
            _built.Add(g);
            return g.transform;
        }

        private Transform Holder(string name, Transform anchor)
        {
            GameObject g = Shapes.Group(name, anchor, Vector3.zero);
            _built.Add(g);
            return g.transform;
        }

        // Where a worn piece of the given slot hangs, and whether it is mirrored
        // there. A slot the body has no joint for gets nothing.
        private IEnumerable<(Transform holder, bool mirror)> AnchorsFor(string slot)
        {
            // Slots not listed here yield nothing. The lazy iterator creates the chest holder only
            // when the caller enumerates it.
            switch (slot)
            {
                case "head":
                case "face":
                    yield return (_rig.HeadCentre, false);
                    break;
                case "neck":
                    if (_rig.Neck != null) yield return (_rig.Neck, false);
                    break;
                case "body":
                case "bag":
                    // At the chest: the back's height, mirrored to the front.
                    if (_rig.Back == null || _rig.Visual == null) break;
                    // For example, a back at local (0, 1.2, 0.3) gives a chest holder at (0, 1.2,
                    // -0.3) under Visual.
                    Vector3 b = _rig.Back.localPosition;
                    yield return (Holder("Chest", _rig.Visual, new Vector3(0f, b.y, -b.z)), false);
                    break;
                case "wrists":
                case "hands":
                    // The right arm comes first, and the left arm is marked mirrored, so a pair of
                    // wrist pieces reflects across the body.
                    if (_rig.RightArm != null) yield return (_rig.RightArm, false);
                    if (_rig.LeftArm != null) yield return (_rig.LeftArm, true);
                    break;
                case "feet":
                    // Each non-null shoe contributes its parent transform, so a foot piece is
                    // built once per shoe.
                    foreach (Renderer shoe in _rig.Shoes)
                        if (shoe != null) yield return (shoe.transform.parent, false);
                    break;
            }
        }

        private static void Paint(List<Renderer> renderers, Material material)
        {
            // Null renderers in the lists are skipped.
            foreach (Renderer r in renderers)
                if (r != null) r.sharedMaterial = material;
        }

        private void OnDestroy()
        {
            // Unsubscribing keeps the wardrobe and look book from calling MarkDirty on a destroyed
            // component.
            if (_wardrobe != null) _wardrobe.Changed -= MarkDirty;
            if (_looks != null) _looks.Changed -= MarkDirty;
        }
    }
}
