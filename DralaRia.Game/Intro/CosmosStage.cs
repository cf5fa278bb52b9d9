using System;
using System.Collections.Generic;
using DralaRia.Game.Characters;
using DralaRia.Game.Player;
using DralaRia.Game.World;
using DralaRia.Progression.Appearance;
using DralaRia.Progression.Cosmetics;
using DralaRia.Progression.Onboarding;
using UnityEngine;

namespace DralaRia.Game.Intro
{
    /// <summary>
    /// The first scene of the game: a glowing ball in space, a bud stepping out of it, a
    /// fractal of light growing one level at a time, a seed leaving the fractal to grow the
    /// soul, and then the child's body appearing in the light. Every piece shares one
    /// low-poly sphere mesh.
    /// </summary>
    public sealed partial class CosmosStage : MonoBehaviour
    {
        /// <summary>Where the stage sits in the world -- far above the greybox, under the open sky.</summary>
        public static readonly Vector3 Origin = new Vector3(0f, 1500f, 0f);

        /// <summary>The being's place in the cosmos, beside the ball.</summary>
        public static readonly Vector3 BeingOffset = new Vector3(12f, 1f, 0f);

        /// <summary>
        /// The ball mesh is a unit-diameter sphere, so the scale is twice this radius.
        /// </summary>
        private const float BallRadius = 5f;

        // How far the fractal moves aside once the seed has left it.
        private static readonly Vector3 FractalAside = new Vector3(5f, 0.6f, 6f);
        private const int FractalLevels = 4;
        private const float BodyAppearSeconds = 1.1f;
        private const float ArmSplay = 22f;

        // The birth's timings, in seconds from the start of the birth step.
        private const float BallInEnd = 3f;
        private const float BudStart = 3.5f;
        private const float BudLoose = 7f;
        private const float BudArrive = 9.5f;
        /// <summary>
        /// The fractal starts as the bud arrives; with 1.5 s per level its last level begins at 9.5
        /// + 3 × 1.5 = 14 s and is full by 14.8 s, before the seed leaves at 16.5.
        /// </summary>
        private const float FractalStart = 9.5f;
        private const float FractalLevelEvery = 1.5f;

        // The seed: one piece of the fractal leaves it and floats over, and the soul grows
        // where it lands.
        private const float SeedLoose = 16.5f;
        private const float SeedArrive = 19f;

        /// <summary>The birth is done: everything the child will carry is part of it.</summary>
        public const float SoulFormed = 21f;

        private const float BranchSpread = 38f;

        /// <summary>
        /// Index is the fractal level, 0 being the single central piece; sizes run parallel to the
        /// pieces so each keeps its grown size while the level scales.
        /// </summary>
        private readonly List<Transform>[] _levels = new List<Transform>[FractalLevels];
        private readonly List<float>[] _sizes = new List<float>[FractalLevels];
        private readonly Material[] _levelMaterials = new Material[FractalLevels];
        private readonly List<Transform> _motes = new List<Transform>();
        private readonly List<Vector3> _moteAxes = new List<Vector3>();

        private Transform _root;
        private Transform _ball;
        private Transform _bud;
        private Transform _fractal;
        private Transform _bodyRoot;
        private PlayerOutfit _outfit;
        private Wardrobe _wardrobe;
        private LookBook _looks;
        private int _seat;
        /// <summary>
        /// A negative value means the body has not started appearing; otherwise it holds the
        /// unscaled time it first showed.
        /// </summary>
        private float _bodyShown = -1f;
        private GreyboxPalette _palette;
        private bool _dressedForEarth;
        private Material _ballMaterial;
        private Material _budMaterial;
        private Material _starMaterial;
        private Light _beingLight;
        private CharacterRig _body;
        private KawaiiAvatar _bodyKawaii;
        private KawaiiAvatar _soulKawaii;
        private StillMotion _bodyMotion;
        private CharacterGender _gender;
        private Transform _soulRoot;
        private CharacterRig _soul;
        private Material _soulMaterial;
        private Transform _seed;
        private Transform _seedPiece;
        private Vector3 _seedFrom;
        private bool _seedLoose;
        private bool _soulFormed;

        // The bud's way out of the ball, how many fractal levels have appeared, and whether
        // the bud has come loose.
        private Vector3 _budDirection;
        /// <summary>
        /// Counting shown levels keeps LevelAppeared to one call per level, even while a level's
        /// growth spans many frames.
        /// </summary>
        private int _shownLevels;
        private bool _budLoose;

        private static readonly Color BallColor = new Color(1f, 0.9f, 0.62f);
        private static readonly Color SoulColor = new Color(0.78f, 0.93f, 1f);
        private static readonly Color[] LevelColors =
        {
            new Color(1f, 0.92f, 0.6f),
            new Color(0.5f, 0.9f, 1f),
            new Color(0.74f, 0.58f, 1f),
            new Color(1f, 0.58f, 0.86f),
        };

        /// <summary>A new level of the fractal appearing, with its index.</summary>
        public event Action<int> LevelAppeared;

        /// <summary>The bud coming loose from the ball.</summary>
        public event Action BudLoosened;

        /// <summary>The seed leaving the fractal.</summary>
        public event Action SeedLoosened;

        /// <summary>The soul fully formed.</summary>
        public event Action SoulAppeared;

        /// <summary>The being's place in the world.</summary>
        public Vector3 BeingPosition
        {
            get { return Origin + BeingOffset; }
        }

        /// <summary>The centre of the body, a little below and in front of the being's place.</summary>
        public Vector3 BodyCentre
        {
            get { return BeingPosition + new Vector3(0f, -0.4f, -1.2f); }
        }

        public CharacterRig Body
        {
            get { return _body; }
        }

        /// <summary>Builds the stage at its origin.</summary>
        public static CosmosStage Build(GreyboxPalette palette, Wardrobe wardrobe, LookBook looks, int seat = 0)
        {
            CosmosStage stage = new GameObject("Cosmos") { transform = { position = Origin } }.AddComponent<CosmosStage>();
            stage.Create(palette, wardrobe, looks, seat);
            return stage;
        }

        /// <summary>
        /// Makes every piece of the stage once, at zero size: Animate grows and moves each in its
        /// turn. A fixed seed gives the same fractal, motes and seed every time.
        /// </summary>
        private void Create(GreyboxPalette palette, Wardrobe wardrobe, LookBook looks, int seat)
        {
            _palette = palette;
            _wardrobe = wardrobe;
            _looks = looks;
            _seat = seat;
            _root = transform;
            var random = new System.Random(1500);

            _ballMaterial = Glow(palette, BallColor);
            _ball = Piece("Ball", _root, Vector3.zero, 0f, _ballMaterial, random).transform;

            // The stars stand well inside the cosmos camera's far plane of 260.
            _starMaterial = Glow(palette, new Color(0.85f, 0.9f, 1f));
            Sky.SkyMeshes.Show("Stars", _root, Sky.SkyMeshes.StarField(700, 200f, 11), _starMaterial);
            // Forty motes circle the ball, each on its own axis, between 1.6 and 3 ball radii out.
            for (int i = 0; i < 40; i++)
            {
                Vector3 axis = RandomDirection(random);
                Vector3 across = Vector3.Cross(axis, RandomDirection(random)).normalized;
                float distance = BallRadius * (1.6f + (float)random.NextDouble() * 1.4f);
                _motes.Add(Piece("Mote", _root, across * distance, 0f, _starMaterial, random).transform);
                _moteAxes.Add(axis);
            }

            _budMaterial = Glow(palette, LevelColors[0]);
            _bud = Piece("Bud", _root, Vector3.zero, 0f, _budMaterial, random).transform;
            _budDirection = RandomDirection(random);

            _fractal = Shapes.Group("Fractal", _root, BeingOffset).transform;
            for (int level = 0; level < FractalLevels; level++)
            {
                _levels[level] = new List<Transform>();
                _sizes[level] = new List<float>();
                _levelMaterials[level] = Glow(palette, LevelColors[level]);
            }
            Grow(_fractal, Vector3.zero, 1.2f, 0, Vector3.up, random);
            // The seed is one of the smallest pieces, on the fractal's outside.
            List<Transform> outer = _levels[FractalLevels - 1];
            _seedPiece = outer[random.Next(outer.Count)];
            _seed = Piece("Seed", _root, Vector3.zero, 0f, _levelMaterials[FractalLevels - 1], random).transform;

            // The soul: a figure of light, the child's shape before the body.
            _soulMaterial = Glow(palette, SoulColor);
            _soulRoot = Shapes.Group("Soul", _root, BeingOffset).transform;
            _soul = CharacterBody.Build(_soulRoot, new CharacterColors { Shirt = SoulColor, Skin = SoulColor, Trousers = SoulColor }, palette);
            foreach (Renderer renderer in _soulRoot.GetComponentsInChildren<Renderer>(true))
                renderer.sharedMaterial = _soulMaterial;
            if (KawaiiAvatar.Enabled)
            {
                _soulKawaii = _soulRoot.gameObject.AddComponent<KawaiiAvatar>();
                _soulKawaii.FollowLook(looks, seat);
                _soulKawaii.InitLight(_soul, new StillMotion(), _soulMaterial, () => _gender != CharacterGender.Woman);
            }
            _soulRoot.gameObject.SetActive(false);

            // The body: dressed in the player's clothes only on arrival at Earth (AnimateBody).
            _bodyRoot = Shapes.Group("Body", _root, BeingOffset).transform;
            var colors = new CharacterColors { Shirt = PlayerFactory.Shirts[Mathf.Clamp(seat, 0, PlayerFactory.Shirts.Length - 1)], Skin = PlayerFactory.Skin, Trousers = PlayerFactory.Trousers };
            _body = CharacterBody.Build(_bodyRoot, colors, palette);
            _outfit = _bodyRoot.gameObject.AddComponent<PlayerOutfit>();
            _bodyMotion = new StillMotion();
            if (KawaiiAvatar.Enabled)
            {
                _bodyKawaii = _bodyRoot.gameObject.AddComponent<KawaiiAvatar>();
                _bodyKawaii.FollowLook(looks, seat);
                _bodyKawaii.Init(_body, _bodyMotion, null, null, () => _gender != CharacterGender.Woman);
            }
            _bodyRoot.localScale = Vector3.zero;

            // The light at the being's place, dark until the fractal begins.
            _beingLight = Shapes.Group("BeingLight", _root, BeingOffset + new Vector3(0f, 1.5f, -2.5f)).AddComponent<Light>();
            _beingLight.type = LightType.Point;
            _beingLight.color = SoulColor;
            _beingLight.range = 12f;
            _beingLight.intensity = 0f;
        }

        /// <summary>
        /// One frame of the stage: the ball, the stars and the motes, then the bud, the fractal,
        /// the soul and the body, and the light at the being's place.
        /// </summary>
        public void Animate(IntroFlow flow, float now)
        {
            IntroFlow.Step step = flow.Current;
            float stepTime = flow.StepTime;
            if (flow.Gender != _gender)
            {
                _gender = flow.Gender;
                if (_bodyKawaii != null) _bodyKawaii.RecheckGender();
                if (_soulKawaii != null) _soulKawaii.RecheckGender();
            }

            // The birth's clock: negative before the birth step, its own time during it, and
            // far past every phase after it.
            float birth = step == IntroFlow.Step.Birth ? stepTime : (int)step > (int)IntroFlow.Step.Birth ? 1000f : -1f;
            float ballT = Mathf.Clamp01(birth / BallInEnd);

            float breathe = 1f + Mathf.Sin(now * 1.3f) * 0.025f;
            _ball.localScale = Vector3.one * (BallRadius * 2f * Mathf.Lerp(0.6f, 1f, Ease(ballT)) * breathe);
            _ball.localRotation = Quaternion.Euler(now * 3f, now * 7f, 0f);
            float forgotten = flow.Forgotten;
            SetGlow(_ballMaterial, BallColor, ballT * Mathf.Lerp(2.4f, 0.6f, forgotten));
            SetGlow(_starMaterial, new Color(0.85f, 0.9f, 1f), Mathf.Clamp01(birth / 2f) * 1.4f);

            for (int i = 0; i < _motes.Count; i++)
            {
                Transform mote = _motes[i];
                // Motes orbit by a per-frame rotation, so their speed follows frame time; five
                // speeds are cycled by index, from 12 to 28 degrees a second.
                mote.localPosition = Quaternion.AngleAxis(Time.deltaTime * (12f + i % 5 * 4f), _moteAxes[i]) * mote.localPosition;
                mote.localScale = Vector3.one * (0.3f * ballT);
            }

            AnimateBud(birth);
            AnimateFractal(flow, birth, now);
            AnimateSoul(flow, birth, now);
            AnimateBody(flow, now);
            // The light begins with the fractal and reaches full over 3 s, dimming as the flow's
            // forgetting grows.
            _beingLight.intensity = Mathf.Clamp01((birth - FractalStart) / 3f) * Mathf.Lerp(2.2f, 0.4f, forgotten);
        }

        /// <summary>The bud: stepping out of the ball, then floating over to the being's place and fading as the fractal begins.</summary>
        private void AnimateBud(float birth)
        {
            // Outside 3.5 s to 9.9 s the bud is hidden; the extra 0.4 s is its shrink as the
            // fractal begins.
            if (birth < BudStart || birth >= FractalStart + 0.4f)
            {
                _bud.localScale = Vector3.zero;
                return;
            }

            if (birth < BudLoose)
            {
                float outward = Ease((birth - BudStart) / (BudLoose - BudStart));
                _bud.localPosition = _budDirection * (BallRadius - 0.6f + outward * 1.1f);
                _bud.localScale = Vector3.one * (BallRadius * 0.32f * outward);
            }
            else
            {
                // The flag makes BudLoosened fire once, on the first frame past BudLoose.
                if (!_budLoose)
                {
                    _budLoose = true;
                    BudLoosened?.Invoke();
                }
                float back = Smooth((birth - BudLoose) / (BudArrive - BudLoose));
                Vector3 held = _budDirection * (BallRadius + 0.75f);
                // The sine adds an arc that peaks 1.5 units up halfway over.
                _bud.localPosition = Vector3.Lerp(held, BeingOffset, back) + Vector3.up * Mathf.Sin(back * Mathf.PI) * 1.5f;
                float growth = Mathf.Clamp01((birth - FractalStart) / 0.4f);
                _bud.localScale = Vector3.one * Mathf.Lerp(BallRadius * 0.32f, 0.9f, back) * (1f - growth);
            }
            _bud.localRotation = Quaternion.Euler(birth * 40f, birth * 25f, 0f);
            SetGlow(_budMaterial, LevelColors[0], 3f);
        }

        /// <summary>The fractal: its levels appearing one after another, and fading as they are forgotten.</summary>
        private void AnimateFractal(IntroFlow flow, float birth, float now)
        {
            float forgotten = flow.Forgotten;
            for (int level = 0; level < FractalLevels; level++)
            {
                float levelStart = FractalStart + level * FractalLevelEvery;
                float levelT = Mathf.Clamp01((birth - levelStart) / 0.8f);
                // Comparing against the shown count fires the event once per level, the first
                // frame its growth begins.
                if (levelT > 0f && level >= _shownLevels)
                {
                    _shownLevels = level + 1;
                    LevelAppeared?.Invoke(level);
                }
                float scale = Pop(levelT);

                // Each level fades as the flow's forgetting passes it, the smallest first.
                float seat = FractalLevels - 1 - level;
                float fractalOf = 1f - Mathf.Clamp01((forgotten - seat / (float)FractalLevels) * FractalLevels);
                scale *= fractalOf;

                for (int i = 0; i < _levels[level].Count; i++)
                {
                    Transform piece = _levels[level][i];
                    // The seed's source piece stays hidden from the moment the seed leaves, since
                    // the separate seed object now stands for it.
                    if (piece == _seedPiece && _seedLoose)
                    {
                        piece.gameObject.SetActive(false);
                        continue;
                    }
                    piece.gameObject.SetActive(scale > 0.001f);
                    piece.localScale = _sizes[level][i] * scale * Vector3.one;
                }
                float pulse = 1f + 0.35f * Mathf.Sin(now * 2.2f - level * 0.9f);
                SetGlow(_levelMaterials[level], LevelColors[level], 2.2f * pulse * fractalOf);
            }

            float aside = Smooth(Mathf.Clamp01((birth - SeedLoose) / (SoulFormed - SeedLoose)));
            _fractal.localRotation = Quaternion.Euler(now * 9f, now * 14f, now * 4f);
            _fractal.localPosition = BeingOffset + FractalAside * aside;
            _fractal.localScale = Vector3.one * (1f + Mathf.Sin(now * 1.6f) * 0.04f);
        }

        /// <summary>The seed floating over from the fractal, and the soul growing where it lands.</summary>
        private void AnimateSoul(IntroFlow flow, float birth, float now)
        {
            Vector3 soulCentre = BeingOffset + new Vector3(0f, -0.4f, -1.2f);

            if (birth >= SeedLoose && birth < SoulFormed)
            {
                if (!_seedLoose)
                {
                    _seedLoose = true;
                    // The start point is taken once, in stage space, because the fractal keeps
                    // spinning and moving aside while the seed travels.
                    _seedFrom = _root.InverseTransformPoint(_seedPiece.position);
                    SeedLoosened?.Invoke();
                }
                float travelled = Smooth((birth - SeedLoose) / (SeedArrive - SeedLoose));
                float arrived = Mathf.Clamp01((birth - SeedArrive) / (SoulFormed - SeedArrive));
                _seed.localPosition = Vector3.Lerp(_seedFrom, soulCentre, travelled) + Vector3.up * Mathf.Sin(travelled * Mathf.PI) * 1.2f;
                _seed.localRotation = Quaternion.Euler(now * 60f, now * 45f, 0f);
                _seed.localScale = Vector3.one * Mathf.Lerp(0.5f, 0.8f, travelled) * (1f - arrived);
            }
            else
            {
                _seed.localScale = Vector3.zero;
                // Jumping past the seed window, such as entering a later step directly, still
                // marks the seed gone so its piece stays hidden.
                if (birth >= SoulFormed) _seedLoose = true;
            }

            if (birth >= SoulFormed && !_soulFormed)
            {
                _soulFormed = true;
                SoulAppeared?.Invoke();
            }

            // The soul gives way as the body appears.
            float scale = (birth < SeedArrive ? 0f : Pop(Mathf.Clamp01((birth - SeedArrive) / (SoulFormed - SeedArrive)))) * (1f - Mathf.Clamp01(BodyShown(flow) * 1.6f));
            _soulRoot.gameObject.SetActive(scale > 0.001f);
            if (scale <= 0.001f) return;

            _soulRoot.localScale = Vector3.one * scale;
            _soulRoot.localPosition = BeingOffset + new Vector3(0f, -1.2f + Mathf.Sin(now * 1.4f) * 0.06f, -1.2f);
            _soulRoot.localRotation = Quaternion.Euler(0f, 180f + Mathf.Sin(now * 0.6f) * 20f, 0f);
            _soul.LeftArm.localRotation = Quaternion.Euler(Mathf.Sin(now * 1.4f) * 6f, 0f, -ArmSplay);
            _soul.RightArm.localRotation = Quaternion.Euler(-Mathf.Sin(now * 1.4f) * 6f, 0f, ArmSplay);

            // A burst of glow as the soul grows, fading once it has formed.
            float dressGlow = birth < SoulFormed + 1.2f ? 3f * (1f - Mathf.Clamp01((birth - SoulFormed) / 1.2f)) * Mathf.Clamp01(birth - SeedArrive) : 0f;
            SetGlow(_soulMaterial, SoulColor, 1.5f + Mathf.Sin(now * 2f) * 0.35f + dressGlow);
        }

        /// <summary>The child's body: appearing, waving in the welcome, and sinking away on arrival at Earth.</summary>
        private void AnimateBody(IntroFlow flow, float now)
        {
            float shown = BodyShown(flow);
            bool haveEarth = flow.Current == IntroFlow.Step.Descent || flow.IsOver;
            if (haveEarth && !_dressedForEarth)
            {
                _dressedForEarth = true;
                // The outfit is put on only once, on the first frame at Earth arrival or after the
                // flow is over.
                _outfit.Init(_wardrobe, _looks, _seat, _palette, _body);
            }
            // The body rises quadratically from Earth arrival: after 1 s of the step it is 9 units
            // up, after 2 s, 36.
            float lift = haveEarth ? flow.StepTime * flow.StepTime * 9f : 0f;
            if (_bodyKawaii != null)
            {
                _bodyKawaii.Gesture = flow.Current == IntroFlow.Step.Farewell ? "Wave" : null;
                _bodyMotion.Grounded = !haveEarth;
            }
            _bodyRoot.localScale = Vector3.one * Pop(shown);
            _bodyRoot.localPosition = BeingOffset + new Vector3(0f, -1.2f + Mathf.Sin(now * 1.4f) * 0.06f - lift, -1.2f);

            // Square on during the welcome and the step after it; turning gently from side to
            // side otherwise.
            float facing = flow.Current == IntroFlow.Step.Farewell || flow.Current == IntroFlow.Step.Forgetting
                ? 180f
                : 180f + Mathf.Sin(now * 0.6f) * 28f;
            _bodyRoot.localRotation = Quaternion.Euler(0f, facing, 0f);
            if (_body == null) return;
            float sway = Mathf.Sin(now * 1.4f) * 6f;
            var waving = flow.Current == IntroFlow.Step.Farewell
                ? Quaternion.Euler(-150f, 0f, ArmSplay + Mathf.Sin(now * 9f) * ArmSplay)
                : Quaternion.Euler(sway, 0f, ArmSplay);
            // Frame-rate independent easing: each frame closes the same share of the gap per unit
            // time, about 15% at 60 fps.
            float settle = 1f - Mathf.Exp(-10f * Time.deltaTime);
            _body.RightArm.localRotation = Quaternion.Slerp(_body.RightArm.localRotation, waving, settle);
            _body.LeftArm.localRotation = Quaternion.Slerp(_body.LeftArm.localRotation, Quaternion.Euler(-sway, 0f, -ArmSplay), settle);
        }

        /// <summary>
        /// How far the body has appeared, from 0 to 1: nothing before the customisation step,
        /// then growing over a moment counted from when it first showed.
        /// </summary>
        private float BodyShown(IntroFlow flow)
        {
            // Dropping back before the customisation step resets the start time, so the body grows
            // in again next time.
            if ((int)flow.Current < (int)IntroFlow.Step.Gender)
            {
                _bodyShown = -1f;
                return 0f;
            }
            // Unscaled time keeps the body appearing even if the game's time scale is paused.
            if (_bodyShown < 0f) _bodyShown = Time.unscaledTime;
            return Mathf.Clamp01((Time.unscaledTime - _bodyShown) / BodyAppearSeconds);
        }

        /// <summary>
        /// Places a piece of the given level and grows the next level around it: along the
        /// corners of an icosahedron from the first piece, and four fanned out along the way
        /// it grew from every other one.
        /// </summary>
        private void Grow(Transform parent, Vector3 position, float size, int level, Vector3 outward, System.Random random)
        {
            GameObject piece = Piece($"Level{level}", parent, position, size, _levelMaterials[level], random);
            _levels[level].Add(piece.transform);
            _sizes[level].Add(size);
            // Level 0 grows 12 pieces, each later level four per parent, giving 1, 12, 48 and 192
            // pieces; each child is placed 1.3 sizes out at 0.48 of its parent's size.
            if (level + 1 >= FractalLevels) return;
            var directions = level == 0 ? Icosahedron() : Fan(outward, level);
            foreach (Vector3 direction in directions)
            {
                Grow(parent, position + direction * size * 1.3f, size * 0.48f, level + 1, direction, random);
            }
        }

        private static IEnumerable<Vector3> Icosahedron()
        {
            float phi = (1f + Mathf.Sqrt(5f)) / 2f;
            // The cyclic permutations of (0, ±1, ±φ) are the twelve icosahedron corners.
            foreach (float a in new float[] { -1f, 1f })
                foreach (float b in new float[] { -phi, phi })
                {
                    yield return new Vector3(0f, a, b).normalized;
                    yield return new Vector3(a, b, 0f).normalized;
                    yield return new Vector3(b, 0f, a).normalized;
                }
        }

        private static IEnumerable<Vector3> Fan(Vector3 outward, int level)
        {
            // A different reference axis is used when outward is near vertical, so the cross
            // product does not collapse to zero.
            Vector3 side = Vector3.Cross(outward, Mathf.Abs(outward.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
            for (int i = 0; i < 4; i++)
            {
                // Each level turns its fan a further 45 degrees so neighbouring levels do not line
                // up.
                Vector3 turned = Quaternion.AngleAxis(i * 90f + level * 45f, outward) * side;
                yield return Quaternion.AngleAxis(BranchSpread, turned) * outward;
            }
        }

        private static GameObject Piece(string name, Transform parent, Vector3 localPosition, float size, Material material, System.Random random, Mesh mesh = null)
        {
            // Random spin comes from the shared generator, so a fixed seed gives the same fractal
            // every time.
            GameObject part = Shapes.Group(name, parent, localPosition, Quaternion.Euler((float)random.NextDouble() * 360f, (float)random.NextDouble() * 360f, 0f));
            part.AddComponent<MeshFilter>().sharedMesh = mesh != null ? mesh : Round();
            var renderer = part.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            part.transform.localScale = Vector3.one * size;
            return part;
        }

        /// <summary>The one low-poly sphere every piece and every mote shares.</summary>
        private static Mesh Round()
        {
            // The mesh is built once under this name and shared by every piece.
            return LowPoly.Shape("IntroRound", () =>
            {
                var vertices = new List<Vector3>();
                const int rows = 14, columns = 24;
                for (int row = 0; row <= rows; row++)
                {
                    float angle = -Mathf.PI / 2f + Mathf.PI * row / rows;
                    for (int column = 0; column <= columns; column++)
                    {
                        float around = Mathf.PI * 2f * column / columns;
                        vertices.Add(new Vector3(Mathf.Cos(angle) * Mathf.Cos(around), Mathf.Sin(angle), Mathf.Cos(angle) * Mathf.Sin(around)) * 0.5f);
                    }
                }
                var triangles = new List<int>();
                for (int row = 0; row < rows; row++)
                    for (int column = 0; column < columns; column++)
                    {
                        int i = row * (columns + 1) + column;
                        int next = i + columns + 1;
                        triangles.AddRange(new int[] { i, next, i + 1, i + 1, next, next + 1 });
                    }
                var mesh = new Mesh { name = "IntroRound" };
                mesh.SetVertices(vertices);
                mesh.SetTriangles(triangles, 0);
                Vector3[] normals = new Vector3[vertices.Count];
                // On a sphere centred at the origin, the normalised position is the smooth normal.
                for (int i = 0; i < normals.Length; i++) normals[i] = vertices[i].normalized;
                mesh.normals = normals;
                mesh.RecalculateBounds();
                return mesh;
            });
        }

        private static Material Glow(GreyboxPalette palette, Color color)
        {
            Material material = new Material(palette.Get(color, true)) { name = $"IntroGlow_{ColorUtility.ToHtmlStringRGB(color)}" };
            SetGlow(material, color, 0f);
            return material;
        }

        private static void SetGlow(Material material, Color color, float strength)
        {
            // Strength above 1 saturates the base colour but still raises the emission.
            material.color = Color.Lerp(Color.black, color, Mathf.Clamp01(strength));
            material.SetColor("_EmissionColor", color * strength);
        }

        private static Vector3 RandomDirection(System.Random random)
        {
            Vector3 raw = new Vector3((float)random.NextDouble() * 2f - 1f, (float)random.NextDouble() * 2f - 1f, (float)random.NextDouble() * 2f - 1f);
            // Near-zero samples fall back to up so normalising never divides by nothing.
            return raw.sqrMagnitude < 0.0001f ? Vector3.up : raw.normalized;
        }

        private static float Ease(float t)
        {
            t = Mathf.Clamp01(t);
            return 1f - (1f - t) * (1f - t);
        }

        private static float Smooth(float t)
        {
            t = Mathf.Clamp01(t);
            return t * t * (3f - 2f * t);
        }

        /// <summary>A beat of overshoot: up past full size and back.</summary>
        private static float Pop(float t)
        {
            t = Mathf.Clamp01(t);
            // The value reaches 1.15 at t = 0.7 and settles back to 1 by t = 1.
            return t < 0.7f ? Ease(t / 0.7f) * 1.15f : Mathf.Lerp(1.15f, 1f, (t - 0.7f) / 0.3f);
        }

        private void OnDestroy()
        {
            foreach (Material material in _levelMaterials)
                if (material != null) Destroy(material);
            if (_ballMaterial != null) Destroy(_ballMaterial);
            if (_budMaterial != null) Destroy(_budMaterial);
            if (_starMaterial != null) Destroy(_starMaterial);
        }

        private sealed class StillMotion : IBodyMotion
        {
            public bool Grounded = true;

            public Vector3 Velocity { get { return Vector3.zero; } }
            public bool IsGrounded { get { return Grounded; } }
            public bool IsCrouching { get { return false; } }
            public bool IsPushing { get { return false; } }
            public bool IsHanging { get { return false; } }
            public bool IsSwimming { get { return false; } }
            public bool IsKnockedOut { get { return false; } }
            public Vehicles.SeatPose Pose { get { return Vehicles.SeatPose.None; } }
            public event Action Jumped { add { } remove { } }
            public event Action<float> Landed { add { } remove { } }
        }
    }
}
