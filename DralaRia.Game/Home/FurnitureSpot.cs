/*
 * Turns one furniture catalog entry into a scene object that can be bought where it stands and,
 * once owned, slept in if it is the bed. Init places the model, measures its bounds in this
 * object's local space, sizes a box collider to them, builds a pale outline with a name-and-price
 * tag, and then shows either the model or the outline depending on what the home owns. Interaction
 * runs through CanInteract, GetPrompt and Interact: unowned pieces are bought through
 * HomeBook.Buy, and owned ones go to Sleep. A successful purchase swaps the outline for the model
 * and restarts the scale pop that Update plays out.
 */
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Interaction;
using DralaRia.Game.World;
using DralaRia.Progression.Home;
using UnityEngine;

namespace DralaRia.Game.Home
{
    /// <summary>One piece of furniture. Unowned, it is a translucent outline you can buy;
    /// owned, it is the model with a collider, and an owned bed can be slept in.</summary>
    public sealed class FurnitureSpot : MonoBehaviour, IInteractable
    {
        /// <summary>
        /// Thickness, in local units, of each outline edge bar.
        /// </summary>
        const float Line = 0.035f;
        const string Bed = "furniture.bed";
        const float WakeUp = 7.5f;             // 07:30 in game-hours

        GameContext _context;
        DralaRia.Content.FurnitureItem _item;
        HomeBook _home;
        GameObject _model, _ghost;
        Bounds _bounds;
        /// <summary>
        /// At 1 the pop is idle; a purchase sets it to 0 and Update advances it back to 1.
        /// </summary>
        float _pop = 1f;                       // buying pops it into place

        public void Init(GameContext context, DralaRia.Content.FurnitureItem item, HomeBook home)
        {
            _context = context;
            _item = item;
            _home = home;

            PlacedModel placed = ModelKit.Place(item.Model, transform, context.Palette);
            // With no model placed, _model, _ghost and the collider stay unset, and CanInteract
            // and Update both check _model so the spot does nothing.
            if (placed == null) return;
            _model = placed.Root.gameObject;
            // The bounds must be measured before the collider and the outline are built, because
            // both are sized from them.
            _bounds = LocalBounds();

            BoxCollider box = gameObject.AddComponent<BoxCollider>();
            box.center = _bounds.center;
            box.size = _bounds.size;

            _ghost = Ghost();
            // Show switches the collider's trigger flag, so it has to run after the collider is
            // added.
            Show(home.Owns(item.Id));
        }

        void Show(bool owned)
        {
            _model.SetActive(owned);
            _ghost.SetActive(!owned);
            var box = GetComponent<BoxCollider>();
            box.isTrigger = !owned;            // a ghost is there to be seen, not hit
        }

        /// The thing you are buying, drawn as the thing it will be: its own box, in pale blue.
        GameObject Ghost()
        {
            GreyboxPalette palette = _context.Palette;
            GameObject group = Shapes.Group("ForSale", transform, Vector3.zero);
            Material edge = palette.Get(new Color(0.55f, 0.85f, 1f), glow: true);
            Vector3 lo = _bounds.min, hi = _bounds.max, size = _bounds.size, mid = _bounds.center;

            // Twelve bars make the wireframe box: these four run along x, the next four along z,
            // and the last four stand upright along y. The bottom bars are lifted half a thickness
            // so they sit on the box floor instead of half below it.
            foreach (float y in new[] { lo.y + Line / 2f, hi.y })
                foreach (float z in new[] { lo.z, hi.z })
                    Shapes.Visual(PrimitiveType.Cube, "Edge", group.transform, new Vector3(mid.x, y, z), new Vector3(size.x, Line, Line), edge);
            foreach (float y in new[] { lo.y + Line / 2f, hi.y })
                foreach (float x in new[] { lo.x, hi.x })
                    Shapes.Visual(PrimitiveType.Cube, "Edge", group.transform, new Vector3(x, y, mid.z), new Vector3(Line, Line, size.z), edge);
            foreach (float x in new[] { lo.x, hi.x })
                foreach (float z in new[] { lo.z, hi.z })
                    Shapes.Visual(PrimitiveType.Cube, "Edge", group.transform, new Vector3(x, mid.y, z), new Vector3(Line, size.y, Line), edge);

            // A label floating above it: name and price, so there is no guessing what
            // 30 coins is for before committing the 30 coins.
            Transform tag = Shapes.Group("Tag", group.transform, new Vector3(mid.x, hi.y + 0.45f, mid.z)).transform;
            // This sets world rotation, not local, so the card faces world -z whatever yaw the
            // piece was placed with.
            tag.rotation = Quaternion.LookRotation(Vector3.back);
            Shapes.Bevel("Card", tag, Vector3.zero, new Vector3(1.5f, 0.5f, 0.05f), 0.03f, palette.Get(new Color(1f, 0.93f, 0.6f)));

            var text = _context.Text;
            string name = text.Get(_item.NameKey);
            // A first word of one to three letters is dropped from the label, so "A Chair" (gap 1)
            // shows "CHAIR", while a first word of four or more letters keeps the whole name.
            int gap = name.IndexOf(' ');
            Shapes.Label((gap > 0 && gap < 4 ? name.Substring(gap + 1) : name).ToUpperInvariant(),
                tag, new Vector3(0f, 0.09f, -0.03f), 0.035f, GreyboxPalette.Dark, font: _context.Fonts?.Bold);
            Shapes.Label(text.Format("home.price", _item.Price.ToString()), tag, new Vector3(0f, -0.11f, -0.03f), 0.04f,
                new Color(0.75f, 0.45f, 0.05f), font: _context.Fonts?.Bold);
            return group;
        }

        Bounds LocalBounds()
        {
            bool first = true;
            Bounds bounds = new Bounds();
            foreach (MeshFilter filter in _model.GetComponentsInChildren<MeshFilter>(true))
            {
                if (filter.sharedMesh == null) continue;
                Bounds b = filter.sharedMesh.bounds;
                for (int i = 0; i < 8; i++)    // every corner, so rotated or scaled parts are bounded too
                {
                    Vector3 corner = b.center + Vector3.Scale(b.extents,
                        new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    // Each corner goes from mesh space to world space through the part's own
                    // transform, then into this spot's space, so the box follows the spot's axes.
                    Vector3 local = transform.InverseTransformPoint(filter.transform.TransformPoint(corner));
                    // The first corner seeds a zero-size box, which keeps the local origin out of
                    // the bounds unless a corner is there.
                    if (first) { bounds = new Bounds(local, Vector3.zero); first = false; }
                    else bounds.Encapsulate(local);
                }
            }
            // With no meshes this is the default Bounds, with centre and size zero.
            return bounds;
        }

        void Update()
        {
            if (_pop >= 1f || _model == null) return;
            _pop = Mathf.Min(1f, _pop + Time.deltaTime * 2.5f);
            // At 2.5 per second the pop lasts 0.4 s. At _pop 0.5 the base scale is lerp(0.2, 1,
            // 0.8) = 0.84 and bounce is 1 + 0.25 * 0.75 = 1.1875, about 0.998 overall; at 1, sin π
            // is zero and the scale settles at 1.
            float bounce = 1f + Mathf.Sin(_pop * Mathf.PI) * 0.25f * (1f - _pop * 0.5f);
            _model.transform.localScale = Vector3.one * Mathf.Lerp(0.2f, 1f, Mathf.Min(1f, _pop * 1.6f)) * bounce;
        }

        public string InteractableId => _item.Id;
        public string Verb => "interact";
        public Vector3 InteractionPoint => transform.TransformPoint(_bounds.center);

        /// <summary>
        /// Owned pieces other than the bed cannot be interacted with, and the bed is refused while
        /// the clock is hurrying.
        /// </summary>
        public bool CanInteract(Interactor interactor)
            => _model != null && (!_home.Owns(_item.Id) || (_item.Id == Bed && !_context.Story.Progress.Clock.Hurrying));

        public InteractionPrompt GetPrompt(Interactor interactor)
        {
            if (!_home.Owns(_item.Id))
                return new InteractionPrompt("prompt.furniture_buy", _item.NameKey);
            return new InteractionPrompt("prompt.sleep");
        }

        public void Interact(Interactor interactor)
        {
            if (_home.Owns(_item.Id)) { Sleep(interactor); return; }

            var work = _context.Story.Progress.Work;
            var text = _context.Text;
            string name = text.Get(_item.NameKey);
            // Outcomes other than Bought and NotEnoughCoins fall through with no sound or toast.
            switch (_home.Buy(_item.Id, _item.Price, work))
            {
                case PurchaseResult.Bought:
                    Show(true);
                    _pop = 0f;
                    _context.Sound?.Play2D("ui.reward");
                    // The toast carries work.Coins as it stands after Buy returns.
                    _context.Players.ToastAll(text.Format("toast.furniture_bought", name, work.Coins.ToString()), "coin");
                    break;
                case PurchaseResult.NotEnoughCoins:
                    _context.Sound?.Play2D("ui.wrong");
                    // The shortfall is price minus coins, so a price of 30 with 12 coins shows 18.
                    // Only the interacting player sees this toast, while the purchase toast goes
                    // to all players.
                    interactor.Player.Toasts.Push(text.Format("toast.furniture_short", (_item.Price - work.Coins).ToString(), name, work.Coins.ToString()), "coin");
                    break;
            }
        }

        void Sleep(Interactor interactor)
        {
            var clock = _context.Story.Progress.Clock;
            // During the day, sleep is refused before hour 19.5. At 20.0 it is allowed even if
            // IsDay is still true, and any hour passes when IsDay is false.
            if (clock.IsDay && clock.Hour < 19.5f)
            {
                interactor.Player.Toasts.Push(_context.Text.Get("toast.sleep_day"), "sun");
                return;
            }
            _context.Players.ToastAll(_context.Text.Get("toast.sleep"), "moon");
            // While the clock hurries toward 7.5, CanInteract refuses the bed, so sleep cannot be
            // started again.
            clock.HurryTo(WakeUp);
        }
    }
}
