/*
 * Builds one raised vegetable bed from primitives, a wooden frame, soil and a 2 by 3 grid of
 * plants, and keeps its look in step with slot _index of the shared GardenBook. Refresh runs each
 * frame, but it only repaints when growth, stage or dryness has changed. It colours the soil by
 * thirst, scales leaves with growth, and shows the fruit as it swells and ripens. As an
 * interactable, the bed plants, waters or harvests depending on the book's stage for its slot.
 */
using UnityEngine;
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Interaction;
using DralaRia.Game.World;
using DralaRia.Progression.Garden;
using DralaRia.Progression.Work;

namespace DralaRia.Game.Garden
{
    /// <summary>One bed of vegetables the players tend themselves: six plants, every one of them visible as it
    /// grows. The soil darkens when watered and pales when the bed runs dry.</summary>
    public sealed class GardenBed : MonoBehaviour, IInteractable
    {
        private static readonly Color WetSoil = new Color(0.36f, 0.24f, 0.15f);
        private static readonly Color DrySoil = new Color(0.62f, 0.48f, 0.33f);
        // The green a crop wears before it ripens; late growth shades it toward the crop's own colour.
        private static readonly Color Unripe = new Color(0.52f, 0.72f, 0.30f);

        /// <summary>
        /// Two rows of three plants give the bed its six plants.
        /// </summary>
        private const int Rows = 2;
        private const int Columns = 3;
        /// <summary>
        /// The stage value the book reports for a crop ready to harvest.
        /// </summary>
        private const int RipeStage = 3;

        private GameContext _context;
        private GardenBook _book;
        private Crop _crop;
        private int _index;
        private Renderer _soil;
        private Transform[] _leaves;
        private Transform[][] _fruits;
        private Renderer[][] _fruitRenderers;
        private GameObject _plants;
        private bool _shownDry;
        /// <summary>
        /// Refresh compares against these to skip repainting; the values are replaced on the first
        /// repaint.
        /// </summary>
        private float _shownGrown = -1f;
        private int _shownStage = -2;

        public Crop Crop => _crop;

        public void Init(GameContext context, GardenBook book, Crop crop, int index, Vector3 size)
        {
            _context = context;
            _book = book;
            _crop = crop;
            _index = index;

            GreyboxPalette palette = context.Palette;
            Material wood = palette.Get(GreyboxPalette.Wood);
            // A left and right side and a front and back end, each 0.12 thick, set in by half that
            // thickness from the outer edge.
            foreach (float side in new[] { -1f, 1f })
            {
                Shapes.Solid(PrimitiveType.Cube, "Side", transform,
                    new Vector3(side * (size.x / 2f - 0.06f), size.y / 2f, 0f), new Vector3(0.12f, size.y, size.z), wood);
                Shapes.Solid(PrimitiveType.Cube, "End", transform,
                    new Vector3(0f, size.y / 2f, side * (size.z / 2f - 0.06f)), new Vector3(size.x, size.y, 0.12f), wood);
            }

            Material wet = palette.Get(WetSoil);
            _soil = Shapes.Solid(PrimitiveType.Cube, "Soil", transform,
                new Vector3(0f, size.y / 2f - 0.03f, 0f), new Vector3(size.x - 0.2f, size.y - 0.06f, size.z - 0.2f), wet).GetComponent<Renderer>();

            // One trigger box around the whole bed, a little larger than it, for interaction.
            BoxCollider bounds = gameObject.AddComponent<BoxCollider>();
            bounds.isTrigger = true;
            bounds.center = Vector3.up * 0.6f;
            bounds.size = new Vector3(size.x + 1.2f, 1.6f, size.z + 1.2f);

            // Plants are parented to one group at the soil top, so an empty bed hides them all
            // with a single SetActive.
            _plants = Shapes.Group("Plants", transform, new Vector3(0f, size.y - 0.04f, 0f));
            Material leaf = palette.Get(Colour(crop.Leaf));

            _leaves = new Transform[Rows * Columns];
            _fruits = new Transform[Rows * Columns][];
            _fruitRenderers = new Renderer[Rows * Columns][];
            for (int i = 0; i < _leaves.Length; i++)
            {
                // Columns are spread across the bed width and the two rows sit at ±0.5 of (depth −
                // 0.5). For a bed 2 wide, x is −0.75, 0 or 0.75.
                Vector3 at = new Vector3((i % Columns - 1f) * (size.x - 0.5f) / (Columns - 1), 0f,
                    (i / Columns - (Rows - 1) / 2f) * (size.z - 0.5f) / 1f);
                // Each plant is turned a further 67 degrees, so neighbours do not look identical.
                Transform plant = Shapes.Group("Plant", _plants.transform, at,
                    Quaternion.Euler(0f, i * 67f, 0f)).transform;

                if (crop.Stake)
                {
                    // A cane for a crop that climbs.
                    Shapes.Visual(PrimitiveType.Cylinder, "Cane", plant,
                        new Vector3(0f, 0.5f, -0.08f), new Vector3(0.03f, 0.5f, 0.03f), palette.Get(new Color(0.85f, 0.75f, 0.5f)));
                }

                // The leaves sit in one group, so a plant's foliage scales as one. Three leaves, a third of a
                // circle apart.
                Transform leaves = Shapes.Group("Leaves", plant, Vector3.zero).transform;
                for (int l = 0; l < 3; l++)
                {
                    float angle = l * 360f / 3f * Mathf.Deg2Rad;
                    // Climbing crops stack their leaves at 0.25, 0.45 and 0.65; others keep all
                    // three at 0.25.
                    float height = crop.Stake ? 0.25f + l * 0.2f : 0.25f;
                    Shapes.Visual(PrimitiveType.Sphere, "Leaf", leaves,
                        new Vector3(Mathf.Cos(angle) * 0.25f, height, Mathf.Sin(angle) * 0.25f), new Vector3(0.55f, 0.35f, 0.55f), leaf, null, true);
                }
                _leaves[i] = leaves;

                // Each plant holds Fruits spheres; their transforms and renderers are kept so
                // Refresh can resize and recolour them.
                _fruits[i] = new Transform[crop.Fruits];
                _fruitRenderers[i] = new Renderer[crop.Fruits];
                for (int f = 0; f < crop.Fruits; f++)
                {
                    // Fruits are spread evenly around the plant, offset by 30 degrees; a single
                    // fruit sits at the centre because its radius is 0.
                    float angle = (f * (360f / crop.Fruits) + 30f) * Mathf.Deg2Rad;
                    float radius = crop.Fruits == 1 ? 0f : 0.13f;
                    // The fruit is lifted by half its size above FruitHeight, and climbing crops
                    // raise each later fruit another 0.12.
                    float height = crop.FruitHeight + crop.FruitSize * 0.5f + (crop.Stake ? f * 0.12f : 0f);
                    GameObject fruit = Shapes.Visual(PrimitiveType.Sphere, "Crop", plant,
                        new Vector3(Mathf.Cos(angle) * radius, height, Mathf.Sin(angle) * radius),
                        Vector3.one * crop.FruitSize, palette.Get(Unripe), null, true);
                    _fruits[i][f] = fruit.transform;
                    _fruitRenderers[i][f] = fruit.GetComponent<Renderer>();
                }
            }
            // Draws the current state straight away rather than waiting for the first Update.
            Refresh();
        }

        private void Update()
        {
            if (_book != null && _crop != null) Refresh();
        }

        private void Refresh()
        {
            float grown = _book.Grown(_index);
            int stage = _book.Stage(_index, _crop.Hours);
            // Only a planted bed with no water left counts as dry; an empty bed never pales.
            bool thirsty = !_book.IsEmpty(_index) && _book.WaterLeft(_index) <= 0f;

            // Skips repainting unless growth moved by 0.02 hours or more, the stage changed, or
            // dryness flipped.
            if (Mathf.Abs(grown - _shownGrown) < 0.02f && stage == _shownStage && thirsty == _shownDry) return;
            _shownGrown = grown;
            _shownStage = stage;
            _shownDry = thirsty;

            GreyboxPalette palette = _context.Palette;
            _soil.sharedMaterial = palette.Get(thirsty ? DrySoil : WetSoil);

            _plants.SetActive(stage >= 0);
            // Stage below zero is an empty bed: the plants are hidden and only the soil colour is
            // updated.
            if (stage < 0) return;

            // For example, 6 of 8 hours grown gives a progress of 0.75.
            float progress = Mathf.Clamp01(grown / _crop.Hours);
            float leaf = Mathf.Lerp(0.15f, 1f, progress) * _crop.LeafSize;
            // The fruit holds back until the plant is nearly half grown, then swells to full size at the end.
            bool fruit = progress > 0.45f;
            // The fruit starts at 30% of full size at 0.45 progress; at 0.725 it is at 65%.
            float swell = Mathf.Lerp(0.3f, 1f, Mathf.InverseLerp(0.45f, 1f, progress));
            // Until ripe, the fruit moves at most 35% of the way from green toward the crop
            // colour; only the ripe stage shows the full colour.
            Material skin = palette.Get(stage == RipeStage
                ? Colour(_crop.Colour) : Color.Lerp(Unripe, Colour(_crop.Colour), Mathf.InverseLerp(0.45f, 1f, progress) * 0.35f));

            for (int i = 0; i < _leaves.Length; i++)
            {
                // Dry plants droop to 85% scale. For example, full growth with a LeafSize of 0.35
                // gives a scale of 1.
                _leaves[i].localScale = Vector3.one * leaf / 0.35f * (thirsty ? 0.85f : 1f);
                for (int f = 0; f < _fruits[i].Length; f++)
                {
                    _fruits[i][f].gameObject.SetActive(fruit);
                    _fruits[i][f].localScale = Vector3.one * _crop.FruitSize * swell;
                    _fruitRenderers[i][f].sharedMaterial = skin;
                }
            }
        }

        /// <summary>
        /// The id carries the slot index, so each bed in the book has a distinct id.
        /// </summary>
        public string InteractableId => "garden." + _index;
        public string Verb => "interact";

        public Vector3 InteractionPoint => transform.position + Vector3.up * 0.5f;

        /// <summary>
        /// A bed whose Init never ran has no crop and cannot be used.
        /// </summary>
        public bool CanInteract(Interactor interactor) { return _crop != null; }

        /// <summary>
        /// The prompt checks empty, then ripe, then thirsty, and falls back to a growing prompt
        /// passed false.
        /// </summary>
        public InteractionPrompt GetPrompt(Interactor interactor)
        {
            int stage = _book.Stage(_index, _crop.Hours);
            if (stage < 0) return new InteractionPrompt("prompt.garden_plant", _crop.NameKey);
            if (stage == RipeStage) return new InteractionPrompt("prompt.garden_harvest", _crop.NameKey);
            if (_book.IsThirsty(_index)) return new InteractionPrompt("prompt.garden_water", _crop.NameKey);
            return new InteractionPrompt("prompt.garden_growing", _crop.NameKey, false);
        }

        public void Interact(Interactor interactor)
        {
            LocalizationTable text = _context.Text;
            string name = text.Get(_crop.NameKey);
            WorkLedger work = _context.Story.Progress.Work;
            // Stage is read once, so one interaction does exactly one of plant, harvest or water.
            int stage = _book.Stage(_index, _crop.Hours);

            if (stage < 0)
            {
                // Planting may be refused; the player is then told a mission is needed first.
                if (_book.Plant(_index, _crop.Id, work) == PlantResult.Planted)
                {
                    _context.Sound?.Play2D("ui.correct");
                    _context.Players.ToastAll(
                        text.Format("toast.garden_planted", name, Mathf.CeilToInt(_crop.Hours).ToString()),
                        "sparkle");
                }
                else
                {
                    _context.Sound?.Play2D("ui.wrong");
                    // Only the player who interacted is told about the refusal; a successful
                    // planting is announced to all.
                    interactor.Player.Toasts.Push(text.Get("toast.garden_need_mission"), "lock");
                }
                return;
            }

            if (stage == RipeStage)
            {
                // A non-positive result means nothing was harvested, so no sound or toast follows.
                int cost = _book.Harvest(_index, _crop.Hours, _crop.Pay, work);
                if (cost <= 0) return;

                _context.Sound?.Play2D("ui.reward");
                _context.Players.ToastAll(
                    text.Format("toast.garden_harvest", name, cost.ToString(), work.Coins.ToString(), text.Get(_crop.FactKey)),
                    "coin");
                return;
            }

            // Watering gives feedback only when the book reports that it took effect.
            if (_book.Water(_index))
            {
                _context.Sound?.Play("player.splash", transform.position, 0.6f);
                interactor.Player.Toasts.Push(text.Get("toast.garden_watered"), "rain");
            }
        }

        private static Color Colour(string hex)
        {
            // Unparseable colour text gives white.
            return ColorUtility.TryParseHtmlString(hex, out Color colour) ? colour : Color.white;
        }
    }
}
