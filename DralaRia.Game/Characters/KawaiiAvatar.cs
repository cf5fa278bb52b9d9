/*
 * Swaps a character's capsule body for a skinned model loaded from Resources, scales it to a fixed
 * height, and poses it by sampling legacy Animation clips at a limited rate. Build creates the
 * model, its clips and proxy transforms on its bones; HideBean turns off the capsule's renderers
 * and MoveWorn moves worn items such as glasses, hats, back and chest pieces and held objects onto
 * those proxies, while GiveBack and ShowBean undo this. Update re-checks gender and look about
 * once a second and rebuilds when they change, repeats HideBean on a timer, picks a clip from the
 * motion state in Choose, swaps face textures, then calls Pose at PosesPerSecond. A failed build
 * restores the capsule body and disables the component.
 */
using System;
using System.Collections.Generic;
using DralaRia.Game.Interaction;
using DralaRia.Game.Player;
using DralaRia.Progression.Appearance;
using UnityEngine;

namespace DralaRia.Game.Characters
{
    public sealed class KawaiiAvatar : MonoBehaviour
    {
        public static bool Enabled = true;

        public static bool NpcsEnabled = true;

        /// <summary>
        /// Clips named here get WrapMode.Loop in SetUpClips; every other clip is ClampForever, so
        /// once past its end it holds its last frame.
        /// </summary>
        private static readonly string[] Looping = { "Idle", "Walk", "Run", "Crouch", "CrouchWalk", "Carry", "Wave", "Cheer", "Sad", "Dance" };
        /// <summary>
        /// Carry and Grab get these bones as recursive mixing transforms, so they move only the
        /// arms and leave the body clip everywhere else.
        /// </summary>
        private static readonly string[] ArmBones = { "LeftUpperArm", "RightUpperArm" };

        /// <summary>
        /// Target height in the visual's local units; FitHeight scales the model so its mesh bounds
        /// span exactly this.
        /// </summary>
        private const float Height = 1.6f;
        /// <summary>
        /// Frame rate of the clips: OnFrame snaps times to 1/24 s steps, and the jump frame numbers
        /// 8, 13 and 17 used below are counted in these frames.
        /// </summary>
        private const float Fps = 24f;
        /// <summary>
        /// When true, all timing uses unscaled time, so the avatar keeps animating while
        /// Time.timeScale is zero.
        /// </summary>
        public bool UnscaledTime { get; set; }

        private float Now { get { return UnscaledTime ? Time.unscaledTime : Time.time; } }

        /// <summary>
        /// Speed constants for Choose: walk rate is speed / WalkNatural clamped to
        /// 0.6..WalkFastest, so speed 3 gives rate 2; run starts above RunFrom with rate speed /
        /// RunSpeed clamped to 0.7..1.4, so speed 6.5 gives about 0.88.
        /// </summary>
        private const float WalkNatural = 1f;
        private const float WalkFastest = 2f;
        private const float RunFrom = 5.8f;
        private const float RunSpeed = 7.4f;
        private const float CrouchSpeed = 2.2f;
        private CharacterRig _bean;
        private Transform _visual;
        /// <summary>
        /// Empty transforms placed on model bones by MakeProxies; they receive the capsule's worn
        /// children and are destroyed along with the model.
        /// </summary>
        private Transform _headProxy;
        private Transform _faceProxy;
        private Transform _neckProxy;
        private Transform _rightProxy;
        private Transform _leftProxy;
        private Transform _backProxy;
        private Transform _chestProxy;

        private const float GenderCheckEvery = 1f;
        private IBodyMotion _motion;
        private PlayerWobble _wobble;
        private PlayerHands _hands;
        private Func<bool> _isBoy;
        /// <summary>
        /// Countdown in seconds to the next HideBean pass.
        /// </summary>
        private float _sweep;
        /// <summary>
        /// Names of the capsule's own arm pieces; MoveWorn leaves these on the arm and moves every
        /// other arm child, such as held items, to the hand proxies.
        /// </summary>
        private static readonly HashSet<string> BeanArmParts = new HashSet<string> { "Shoulder", "Arm", "Hand", "Thumb", "Cuff" };
        /// <summary>
        /// Head and face sizes: FaceRadius / BeanHeadRadius is about 0.639, the factor by which
        /// items made for the capsule head are shrunk onto the smaller face.
        /// </summary>
        private const float BeanHeadRadius = 0.31f;
        private const float FaceRadius = 0.198f;
        private const float TorsoScale = 0.7f;
        private const float FaceDrop = 0.07f;
        private const float FaceBack = 0.035f;
        private const float BeanHandDrop = 0.43f;
        private GameObject _model;
        private Animation _animation;
        private readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();
        private Material _face;
        private bool _boy;
        private float _genderCheck;
        /// <summary>
        /// Scale factor set by FitHeight; proxy offsets are multiplied by it so they follow the
        /// scaled model.
        /// </summary>
        private float _k = 1f;
        private string _clip = "Idle";
        /// <summary>
        /// Seconds into the current clip, advanced by dt times the clip rate.
        /// </summary>
        private float _clipTime;
        private float _clipRate = 1f;
        /// <summary>
        /// Only renderers this component disabled; ShowBean turns back on just these, so renderers
        /// that others disabled stay off.
        /// </summary>
        private readonly HashSet<Renderer> _hiddenByUs = new HashSet<Renderer>();
        private readonly List<Renderer> _scan = new List<Renderer>();
        /// <summary>
        /// Original glasses pieces deactivated by BendGlasses and reactivated by FlattenGlasses.
        /// </summary>
        private readonly List<GameObject> _beanGlassParts = new List<GameObject>();
        /// <summary>
        /// Arm overlay clip ("Carry", "Grab" or null) and its own clip time.
        /// </summary>
        private string _arms;
        private float _armsTime;
        private string _emoteClip;

        private Emote _lastEmote;
        private readonly Dictionary<string, Texture2D> _faces = new Dictionary<string, Texture2D>();
        private string _shownFace;
        /// <summary>
        /// Materials tied to this model; DropMaterials destroys them on rebuild and on destroy.
        /// </summary>
        private readonly HashSet<Material> _ownMaterials = new HashSet<Material>();
        /// <summary>
        /// Time gathered since the last Pose; a pose happens once it reaches 1 / rate.
        /// </summary>
        private float _poseClock;
        /// <summary>
        /// Clips loaded per model family, shared by all instances, so Resources.LoadAll runs once
        /// per family.
        /// </summary>
        private static readonly Dictionary<string, AnimationClip[]> ClipCache = new Dictionary<string, AnimationClip[]>();
        /// <summary>
        /// _landing marks that the landing part of the jump has started; _airTime counts seconds
        /// airborne since the jump began.
        /// </summary>
        private bool _landing;
        private float _airTime;
        private float _nextBlink;
        private float _blinkUntil;

        public const float PosesPerSecond = 12f;
        private string _npcModel;
        private bool _npcGirl;
        private Texture2D _npcAlbedo;
        private Texture2D _npcShade;
        private const float NpcFarFrom = 30f;
        private Material _light;
        private Renderer _mainRenderer;
        private const float NpcFrozenFrom = 70f;
        public string Gesture { get; set; }
        private LookBook _looks;
        private int _seat;
        /// <summary>
        /// Look key from the last Build; Update compares the current LookKey with it to detect a
        /// look change.
        /// </summary>
        private string _lookKey;
        /// <summary>
        /// While above zero, each Update forces the hide sweep to run that frame.
        /// </summary>
        private int _sweepFrames;

        /// <summary>
        /// Maps each look slot to the colour-atlas channels it paints; the order also fixes the
        /// segment order in LookKey.
        /// </summary>
        private static readonly (string Slot, string[] Channels)[] LookColours = {
            ("skin", new[] { "skin", "headskin" }), ("hairColor", new[] { "hair" }),
            ("shirt", new[] { "sweater" }), ("trousers", new[] { "pants" }), ("shoes", new[] { "shoe" }) };
        private const string BoySweater = "6E9FD8";

        /// <summary>
        /// NPCs get a fixed model and textures; the random sweep and pose-clock offsets spread many
        /// NPCs' work over different frames. Hands and isBoy are null here, so gender is not
        /// re-checked unless FollowGender is called later.
        /// </summary>
        public void InitNpc(CharacterRig bean, IBodyMotion motion, PlayerWobble wobble, string model, bool girlFace,
                            Texture2D albedo, Texture2D shade)
        {
            _npcModel = model;
            _npcGirl = girlFace;
            _npcAlbedo = albedo;
            _npcShade = shade;
            _sweep = UnityEngine.Random.Range(0f, 0.5f);
            _poseClock = UnityEngine.Random.Range(0f, 1f / PosesPerSecond);
            Init(bean, motion, wobble, null, null);
        }

        /// <summary>
        /// Light avatars skip the look; Build then paints every renderer with the given material
        /// and turns off their shadows.
        /// </summary>
        public void InitLight(CharacterRig bean, IBodyMotion motion, Material light, Func<bool> isBoy)
        {
            _light = light;
            Init(bean, motion, null, null, isBoy);
        }

        /// <summary>
        /// Setting the check timer to zero makes the next Update compare gender at once.
        /// </summary>
        public void FollowGender(Func<bool> isBoy)
        {
            _isBoy = isBoy;
            _genderCheck = 0f;
        }

        public void RecheckGender() { _genderCheck = 0f; }

        public bool IsBoy { get { return _boy; } }

        /// <summary>
        /// The handler is removed from the old book before the new one is set, so a book never
        /// keeps a handler for this avatar after being replaced.
        /// </summary>
        public void FollowLook(LookBook looks, int seat)
        {
            if (_looks != null) _looks.Changed -= OnLookChanged;
            _looks = looks;
            _seat = seat;
            if (_looks != null) _looks.Changed += OnLookChanged;
            _genderCheck = 0f;
        }

        /// <summary>
        /// Forces a check on the next Update and makes HideBean run on each of the next three
        /// Updates.
        /// </summary>
        private void OnLookChanged() { _genderCheck = 0f; _sweepFrames = 3; }

        /// <summary>
        /// Builds a string of gender letter, hair id and one "|"-separated colour choice per
        /// LookColours slot; a boy with hair id X and only a skin choice "a" gives "mX|a||||".
        /// Returns null without a look book.
        /// </summary>
        private string LookKey()
        {
            if (_looks == null) return null;
            var key = (_boy ? "m" : "f") + _looks.Get(_seat, "kawaiiHair")?.Id;
            var chosen = _looks.Choices(_seat);
            foreach (var axis in LookColours) key += "|" + (chosen.TryGetValue(axis.Slot, out var colour) ? colour : "");
            return key;
        }

        /// <summary>
        /// Outputs stay null when there is no book. A hair style other than empty or "own" selects
        /// the "npc_" model; colours are used only for slots that have a choice and a parsable
        /// colour.
        /// </summary>
        private void LookParts(out string model, out Texture2D albedo, out Texture2D shade)
        {
            model = null; albedo = shade = null;
            if (_looks == null) return;
            var hair = _looks.Get(_seat, "kawaiiHair");
            var style = hair?.Style;
            if (!string.IsNullOrEmpty(style) && style != "own") { model = "npc_" + style; }

            var chosen = _looks.Choices(_seat);
            var colours = new Dictionary<string, Color>();
            foreach (var axis in LookColours)
            {
                if (!chosen.ContainsKey(axis.Slot)) continue;
                var colour = _looks.Get(_seat, axis.Slot)?.Color;
                if (colour == null || !ColorUtility.TryParseHtmlString(colour, out var parsed)) continue;
                foreach (var channel in axis.Channels) colours[channel] = parsed;
                // Hair colour also paints the brows, 35% of the way toward black.
                if (axis.Slot == "hairColor") colours["brow"] = Color.Lerp(parsed, Color.black, 0.35f);
            }
            // With no parsed colour the default textures are kept and no atlas is built.
            if (colours.Count == 0) return;
            // A boy with some colours chosen but no shirt colour gets the fixed sweater colour, so
            // the atlas does not leave that channel unpainted.
            if (_boy && !colours.ContainsKey("sweater") && ColorUtility.TryParseHtmlString("#" + BoySweater, out var sweater))
                colours["sweater"] = sweater;
            (albedo, shade) = KawaiiNpcLook.Atlas(colours);
        }

        /// <summary>
        /// Build runs before HideBean because HideBean skips renderers under the model and MoveWorn
        /// needs the proxies Build creates.
        /// </summary>
        public void Init(CharacterRig bean, IBodyMotion motion, PlayerWobble wobble, PlayerHands hands, Func<bool> isBoy)
        {
            _bean = bean;
            _visual = bean.Visual;
            _motion = motion;
            _wobble = wobble;
            _hands = hands;
            _isBoy = isBoy;
            _motion.Jumped += OnJumped;
            _boy = _isBoy != null && _isBoy();

            // A failed build gives the bean body back and disables this component, as in Update.
            if (!Build()) { ShowBean(); return; }
            // The model supplies all visible motion, so the body wobble is turned off; ShowBean
            // sets it back to 1.
            if (_wobble != null) _wobble.BodyWobble = 0f;

            HideBean();
            // First blink comes 3 to 6 seconds after start.
            _nextBlink = Now + UnityEngine.Random.Range(3f, 6f);
            // Choosing with zero elapsed time and posing at once means the model is in a clip pose
            // before the first Update.
            Choose(0f);
            Pose();
        }

        /// <summary>
        /// Worn items are moved first, so they end up under the model and are skipped below.
        /// Renderers under HeldTool or PhotoCamera stay visible, and only renderers that are
        /// currently enabled are disabled and recorded.
        /// </summary>
        private void HideBean()
        {
            MoveWorn();
            _visual.GetComponentsInChildren(true, _scan);
            foreach (var r in _scan)
            {
                if (r == null || !r.enabled) continue;
                if (_model != null && r.transform.IsChildOf(_model.transform)) continue;
                if (Under(r.transform, "HeldTool") || Under(r.transform, "PhotoCamera")) continue;
                r.enabled = false;
                _hiddenByUs.Add(r);
            }
            _scan.Clear();
        }

        /// <summary>
        /// Worn items go back before the model is destroyed, because the proxies are its children
        /// and would take the items with them. Disabling the component stops Update.
        /// </summary>
        private void ShowBean()
        {
            if (_model != null)
            {
                GiveBack();
                Destroy(_model);
                _model = null;
                DropMaterials();
            }
            foreach (var r in _hiddenByUs)
                if (r != null) r.enabled = true;
            _hiddenByUs.Clear();
            if (_wobble != null) _wobble.BodyWobble = 1f;
            enabled = false;
        }

        /// <summary>
        /// Glasses and goggles are taken to the face proxy first, or to the head proxy when there
        /// is no face proxy; the later head move takes every remaining head child except Hair, so
        /// this order keeps the glasses off the head proxy.
        /// </summary>
        private void MoveWorn()
        {
            if (_bean == null || _headProxy == null) return;
            Move(_bean.HeadCentre, _faceProxy != null ? _faceProxy : _headProxy, IsOnFace);
            BendGlasses();
            Move(_bean.HeadCentre, _headProxy, t => t.name != "Hair");
            Move(_bean.Neck, _neckProxy, t => true);
            Move(_bean.Back, _backProxy, t => true);
            if (_chestProxy != null && _bean.Visual != null)
            {
                // Descending indices stay valid while children are removed by reparenting.
                for (var i = _bean.Visual.childCount - 1; i >= 0; i--)
                {
                    var child = _bean.Visual.GetChild(i);
                    if (child.name != "Chest") continue;
                    Move(_bean.Visual, _chestProxy, t => t == child);
                    child.localPosition = Vector3.zero;
                }
            }
            // Only non-arm children of each capsule arm move to the hand proxy.
            Move(_bean.RightArm, _rightProxy, t => !BeanArmParts.Contains(t.name));
            Move(_bean.LeftArm, _leftProxy, t => !BeanArmParts.Contains(t.name));
        }

        /// <summary>
        /// Replaces each capsule glasses object on the face with a rebuilt pair: a lens renderer
        /// gives "sun", and otherwise the count of Rim pieces picks "square" (up to 8), "star" (up
        /// to 16) or "round". Pairs that already have KawaiiGlasses, have no children or have no
        /// rim material are skipped.
        /// </summary>
        private void BendGlasses()
        {
            if (_faceProxy == null) return;
            var shrink = FaceRadius / BeanHeadRadius;
            foreach (Transform g in _faceProxy)
            {
                if (g.name != "Glasses" || g.Find("KawaiiGlasses") != null || g.childCount == 0) continue;
                Material frame = null, light = null;
                var bits = 0;
                string key;
                foreach (Transform p in g)
                {
                    var r = p.GetComponent<Renderer>();
                    if (p.name == "Rim") { bits++; if (frame == null && r != null) frame = r.sharedMaterial; }
                    if (p.name == "Lens" && r != null) light = r.sharedMaterial;
                }
                if (frame == null) continue;
                key = light != null ? "sun" : bits <= 8 ? "square" : bits <= 16 ? "star" : "round";
                // Only active pieces are deactivated and recorded, so FlattenGlasses does not turn
                // on pieces that were already off.
                foreach (Transform c in g) if (c.gameObject.activeSelf) { c.gameObject.SetActive(false); _beanGlassParts.Add(c.gameObject); }
                var kawaii = KawaiiGlasses.Build(g, key, frame, light);

                var t = kawaii.transform;
                // Dividing by shrink (about 0.639) gives an offset of about 0.11 up and 0.055
                // along z, and a scale of about 1.57, which cancels the shrink applied to the face
                // proxy.
                t.localPosition = new Vector3(0f, FaceDrop / shrink, FaceBack / shrink);
                t.localScale = Vector3.one / shrink;
            }
        }

        /// <summary>
        /// Reactivates the saved pieces and removes the rebuilt glasses; each is unparented before
        /// Destroy, which is deferred to the end of the frame, so a later Find or child loop in the
        /// same frame no longer sees it.
        /// </summary>
        private void FlattenGlasses()
        {
            var enable = _beanGlassParts;
            foreach (var g in enable)
                if (g != null) g.SetActive(true);
            enable.Clear();
            if (_faceProxy == null) return;
            foreach (Transform g in _faceProxy)
            {
                var kawaii = g.Find("KawaiiGlasses");
                if (kawaii == null) continue;
                kawaii.SetParent(null, false);
                Destroy(kawaii.gameObject);
            }
        }

        private static bool IsOnFace(Transform t) { return t.name == "Glasses" || t.name.StartsWith("Goggle"); }

        /// <summary>
        /// Reparents the children of from that pass take, keeping their local pose; renderers this
        /// component hid under a moved child are turned back on, since they now sit under the
        /// model.
        /// </summary>
        private void Move(Transform from, Transform to, Func<Transform, bool> take)
        {
            if (from == null || to == null) return;
            for (var i = from.childCount - 1; i >= 0; i--)
            {
                var child = from.GetChild(i);
                if (!take(child)) continue;
                child.SetParent(to, false);
                child.GetComponentsInChildren(true, _scan);
                foreach (var r in _scan)
                {
                    if (r == null || !_hiddenByUs.Remove(r)) continue;
                    r.enabled = true;
                }
                _scan.Clear();
            }
        }

        /// <summary>
        /// Reverses MoveWorn; glasses are flattened first so the original pieces travel back with
        /// their parent.
        /// </summary>
        private void GiveBack()
        {
            if (_bean == null) return;
            FlattenGlasses();
            Back(_headProxy, _bean.HeadCentre);
            Back(_faceProxy, _bean.HeadCentre);
            Back(_neckProxy, _bean.Neck);
            Back(_backProxy, _bean.Back);
            if (_chestProxy != null && _bean.Visual != null && _bean.Back != null)
            {
                // Chest items are placed at the back's height with its z mirrored: a back at (0,
                // 0.5, -0.3) puts them at (0, 0.5, 0.3).
                var down = _bean.Back.localPosition;
                for (var i = _chestProxy.childCount - 1; i >= 0; i--)
                {
                    var child = _chestProxy.GetChild(i);
                    child.SetParent(_bean.Visual, false);
                    child.localPosition = new Vector3(0f, down.y, -down.z);
                }
            }
            Back(_rightProxy, _bean.RightArm);
            Back(_leftProxy, _bean.LeftArm);
        }

        /// <summary>
        /// Moves every child of from to to, keeping local poses.
        /// </summary>
        private static void Back(Transform from, Transform to)
        {
            if (from == null || to == null) return;
            for (var i = from.childCount - 1; i >= 0; i--) from.GetChild(i).SetParent(to, false);
        }

        /// <summary>
        /// Proxy positions are world positions taken from the sampled bones plus offsets scaled by
        /// _k; the head proxy sits 0.17·_k above the head bone with a world scale of 0.225·_k /
        /// 0.31. The hand proxies rise by 0.344 - 0.03·_k, and only the 0.03 part follows the model
        /// scale.
        /// </summary>
        private void MakeProxies()
        {
            var up = _visual.up;
            var rotation = _visual.rotation;
            var headBone = Find(_model.transform, "Head");
            var neckBone = Find(_model.transform, "Neck");
            var rightHand = Find(_model.transform, "RightHand");
            var leftHand = Find(_model.transform, "LeftHand");

            var headScale = 0.225f * _k / BeanHeadRadius;
            _headProxy = headBone != null ? Proxy("HeadProxy", headBone, headBone.position + up * (0.17f * _k), rotation, headScale) : null;
            var forward = _visual.forward;
            _faceProxy = headBone != null ? Proxy("FaceProxy", headBone, headBone.position + up * (0.1f * _k) - forward * (FaceBack * _k), rotation, FaceRadius * _k / BeanHeadRadius) : null;
            _neckProxy = neckBone != null ? Proxy("NeckProxy", neckBone, neckBone.position, rotation, 0.8f) : null;
            var chest = Find(_model.transform, "Chest");
            _backProxy = chest != null ? Proxy("BackProxy", chest, _model.transform.TransformPoint(new Vector3(0f, 0.36f, -0.08f)), rotation, TorsoScale) : null;
            _chestProxy = chest != null ? Proxy("ChestProxy", chest, _model.transform.TransformPoint(new Vector3(0f, 0.36f, FaceDrop)), rotation, TorsoScale) : null;
            _rightProxy = rightHand != null ? Proxy("RightArmProxy", rightHand, rightHand.position - up * (0.03f * _k) + up * 0.344f, rotation, 0.8f) : null;
            _leftProxy = leftHand != null ? Proxy("LeftArmProxy", leftHand, leftHand.position - up * (0.03f * _k) + up * 0.344f, rotation, 0.8f) : null;
        }

        /// <summary>
        /// Local scale is chosen so that the proxy's world scale equals worldScale times the
        /// visual's scale whatever the bone's scale: a bone at lossy 0.01 with visual 1 and
        /// worldScale 0.8 gets local scale 80. The 1e-5 floor prevents division by zero.
        /// </summary>
        private Transform Proxy(string name, Transform bone, Vector3 position, Quaternion rotation, float worldScale)
        {
            var proxy = new GameObject(name).transform;
            proxy.SetParent(bone, false);
            proxy.SetPositionAndRotation(position, rotation);
            var b = bone.lossyScale;
            var v = _visual.lossyScale;
            proxy.localScale = new Vector3(worldScale * v.x / Mathf.Max(1e-5f, Mathf.Abs(b.x)),
                worldScale * v.y / Mathf.Max(1e-5f, Mathf.Abs(b.y)),
                worldScale * v.z / Mathf.Max(1e-5f, Mathf.Abs(b.z)));
            return proxy;
        }

        /// <summary>
        /// Walks up from t and stops before _visual, so names above the visual are never matched.
        /// </summary>
        private bool Under(Transform t, string name)
        {
            for (; t != null && t != _visual; t = t.parent) if (t.name == name) return true;
            return false;
        }

        /// <summary>
        /// Chooses the prefab from the NPC model, then the look's hair model, then the gender's
        /// base model. A missing look prefab falls back to the base model; if that is missing too,
        /// it returns false before touching the current model, which then stays in place.
        /// </summary>
        private bool Build()
        {
            var who = _npcModel != null ? _npcGirl ? "nena" : "nen" : _boy ? "nen" : "nena";
            string look = null;
            Texture2D jacket = null, shade = null;
            if (_npcModel == null && _light == null) LookParts(out look, out jacket, out shade);
            _lookKey = LookKey();
            var path = _npcModel != null ? "Kawaii/Npc/" + _npcModel : look != null ? "Kawaii/Npc/" + look : "Kawaii/" + who;
            var prefab = Resources.Load<GameObject>(path);
            if (prefab == null && look != null) { Debug.LogWarning("[Kawaii] Resources/" + path + " not found: the girl's or boy's own hair"); look = null; path = "Kawaii/" + who; prefab = Resources.Load<GameObject>(path); }
            if (prefab == null) { Debug.LogWarning("[Kawaii] Resources/" + path + " not found: keeping the bean body"); return false; }

            // On rebuild, worn items leave the old proxies before the old model and its materials
            // are destroyed.
            if (_model != null)
            {
                GiveBack();
                Destroy(_model);
                DropMaterials();
            }
            // The model starts from a neutral local pose so that FitHeight measures it from the
            // visual's origin.
            _model = Instantiate(prefab, _visual, false);
            _model.name = "Kawaii";
            _model.transform.localPosition = Vector3.zero;
            _model.transform.localRotation = Quaternion.identity;
            _model.transform.localScale = Vector3.one;

            // The old model is already gone at this point, so its proxies are cleared along with
            // the new model.
            if (!FitHeight())
            {
                Destroy(_model);
                _model = null;
                _headProxy = _faceProxy = _neckProxy = _rightProxy = _leftProxy = _backProxy = _chestProxy = null;
                return false;
            }

            // Texture priority: NPC textures, then the look atlas, then the defaults for the model
            // family.
            var albedo = _npcAlbedo != null ? _npcAlbedo : jacket != null ? jacket : Tex("toon_albedo_" + who);
            var shadeTex = _npcShade != null ? _npcShade : shade != null ? shade : Tex("toon_shade_" + who);
            ToonLook.ApplyKawaii(_model, albedo, shadeTex, Tex("face_" + who + "_normal"), Tex("face_" + who + "_normal_shade"));
            _face = null;
            // Reading r.materials creates per-renderer copies, so these are recorded for
            // DropMaterials along with the shared ones. The face material is the one whose
            // _FaceLight is above 0.5.
            foreach (var r in _model.GetComponentsInChildren<Renderer>(true))
            {
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                if (r is MeshRenderer || r is SkinnedMeshRenderer) foreach (var m in r.sharedMaterials) if (m != null) _ownMaterials.Add(m);
                var mats = r.materials;
                foreach (var m in mats) if (m != null) _ownMaterials.Add(m);
                foreach (var m in mats) if (m != null && m.HasProperty("_FaceLight") && m.GetFloat("_FaceLight") > 0.5f) _face = m;
            }
            // A light avatar gets one shared material on every slot and no face, so UpdateFace
            // does nothing.
            if (_light != null)
            {
                foreach (var r in _model.GetComponentsInChildren<Renderer>(true))
                {
                    var mats = r.sharedMaterials;
                    for (var i = 0; i < mats.Length; i++) mats[i] = _light;
                    r.sharedMaterials = mats;
                    r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }
                _face = null;
            }
            foreach (var n in new[] { "normal", "blink", "happy" })
            {
                _faces[n] = Tex("face_" + who + "_" + n);
                _faces[n + "_shade"] = Tex("face_" + who + "_" + n + "_shade");
            }
            // Clearing the shown face makes the next UpdateFace apply a picture to the new
            // material.
            _shownFace = null;

            // NPC and look models always use the "nena" clip family, whatever the gender.
            SetUpClips(_npcModel != null || look != null ? "nena" : who);

            // Sampling frame 0 of Idle puts the bones in the idle pose before MakeProxies reads
            // their positions.
            if (_states.TryGetValue("Idle", out var idle))
            {
                idle.enabled = true; idle.weight = 1; idle.time = 0f;
                _animation.Sample(); idle.enabled = false;
            }
            MakeProxies();
            _mainRenderer = _model.GetComponentInChildren<SkinnedMeshRenderer>();

            // Success also needs an Animation with at least one usable state.
            return _animation != null && _states.Count > 0;
        }

        private static Texture2D Tex(string name) { return Resources.Load<Texture2D>("Kawaii/" + name); }

        /// <summary>
        /// Example: a mesh spanning -0.1 to 3.1 is 3.2 tall, so _k is 0.5 and the model is raised
        /// by 0.05, putting its lowest point at the visual's origin. Heights outside 0.1..20 are
        /// rejected.
        /// </summary>
        private bool FitHeight()
        {
            _model.transform.localScale = Vector3.one;
            _model.transform.localPosition = Vector3.zero;
            if (!MeasureMesh(out var min, out var max)) return false;

            var height = max.y - min.y;
            if (height < 0.1f || height > 20f) { Debug.LogWarning(string.Format("[Kawaii] model height {0:F3} m makes no sense: keeping the bean body", height)); return false; }

            _k = Height / height;
            _model.transform.localScale = Vector3.one * _k;
            _model.transform.localPosition = new Vector3(0f, -min.y * _k, 0f);
            Debug.Log(string.Format("[Kawaii] model {0:F3} m tall, scaled x{1:F2} to {2:F2} m", height, _k, Height));

            FixCulling();
            return true;
        }

        /// <summary>
        /// Transforms the 8 corners of each mesh's local bounds into the visual's space; bits 0, 1
        /// and 2 of i pick the sign on x, y and z. Returns false when no renderer has a mesh.
        /// </summary>
        private bool MeasureMesh(out Vector3 min, out Vector3 max)
        {
            min = Vector3.one * float.MaxValue;
            max = Vector3.one * float.MinValue;
            var any = false;
            foreach (var r in _model.GetComponentsInChildren<Renderer>(true))
            {
                Mesh mesh = null;
                if (r is SkinnedMeshRenderer s) mesh = s.sharedMesh;
                else if (r.TryGetComponent<MeshFilter>(out var f)) mesh = f.sharedMesh;
                if (mesh == null) continue;

                var b = mesh.bounds;
                for (var i = 0; i < 8; i++)
                {
                    var corner = b.center + Vector3.Scale(b.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    var p = _visual.InverseTransformPoint(r.transform.TransformPoint(corner));
                    min = Vector3.Min(min, p);
                    max = Vector3.Max(max, p);
                    any = true;
                }
            }
            return any;
        }

        /// <summary>
        /// Replaces each skinned renderer's culling box with the mesh corners expressed in
        /// root-bone space, grown by 0.6 of its diagonal on each axis; with updateWhenOffscreen
        /// off, these fixed bounds decide culling.
        /// </summary>
        private void FixCulling()
        {
            foreach (var m in _model.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                var mesh = m.sharedMesh;
                var root = m.rootBone != null ? m.rootBone : m.transform;
                if (mesh == null) continue;

                var b = mesh.bounds;
                // Starting from a zero-size box at the centre means Encapsulate grows it only by
                // real corners.
                var bounds = new Bounds(root.InverseTransformPoint(m.transform.TransformPoint(b.center)), Vector3.zero);
                for (var i = 0; i < 8; i++)
                {
                    var corner = b.center + Vector3.Scale(b.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    bounds.Encapsulate(root.InverseTransformPoint(m.transform.TransformPoint(corner)));
                }
                bounds.Expand(bounds.size.magnitude * 0.6f);
                m.updateWhenOffscreen = false;
                m.localBounds = bounds;
            }
        }

        /// <summary>
        /// Reuses the prefab's Animation or adds one. Clips are added only when it has none, and
        /// only legacy clips are added. Speed 0 and disabled states leave all timing to Pose.
        /// </summary>
        private void SetUpClips(string who)
        {
            _states.Clear();
            _animation = _model.GetComponentInChildren<Animation>();
            if (_animation == null) _animation = _model.AddComponent<Animation>();
            _animation.playAutomatically = false;
            _animation.cullingType = AnimationCullingType.AlwaysAnimate;
            if (_animation.GetClipCount() == 0)
            {
                if (!ClipCache.TryGetValue(who, out var clips)) { clips = Resources.LoadAll<AnimationClip>("Kawaii/" + who); ClipCache[who] = clips; }
                foreach (var clip in clips) if (clip != null && clip.legacy) _animation.AddClip(clip, clip.name);
            }

            var names = new List<string>();
            foreach (AnimationState state in _animation) names.Add(state.name);
            foreach (var raw in names)
            {
                var state = _animation[raw];
                // A name such as "Armature|Idle" is stored as "Idle"; when two states give the
                // same short name, the first one is kept.
                var name = raw.Substring(raw.LastIndexOf('|') + 1);
                if (_states.ContainsKey(name)) continue;
                state.wrapMode = Array.IndexOf(Looping, name) >= 0 ? WrapMode.Loop : WrapMode.ClampForever;
                state.speed = 0f;
                state.enabled = false;
                state.weight = 1f;
                _states[name] = state;
            }

            var root = _model.transform;
            // Carry and Grab go on layer 1, restricted to the arm bones, so in Pose they override
            // only the arms over the body clip.
            foreach (var name in new[] { "Carry", "Grab" })
            {
                if (!_states.TryGetValue(name, out var state)) continue;
                state.layer = 1;
                foreach (var bone in ArmBones)
                {
                    var t = Find(root, bone);
                    if (t != null) state.AddMixingTransform(t, true);
                }
            }
        }

        /// <summary>
        /// Depth-first search that matches the exact name or a name ending in ":" plus name, and
        /// returns the first match.
        /// </summary>
        private static Transform Find(Transform root, string name)
        {
            if (root.name == name || root.name.EndsWith(":" + name)) return root;
            for (var i = 0; i < root.childCount; i++)
            {
                var hit = Find(root.GetChild(i), name);
                if (hit != null) return hit;
            }
            return null;
        }
        /// <summary>
        /// A jump starts at frame 8 of the Jump clip, with the air timer and landing flag reset.
        /// </summary>
        private void OnJumped() { _clip = "Jump"; _clipTime = 8f / Fps; _airTime = 0f; _landing = false; }

        /// <summary>
        /// Gender and look checks run only when a gender source or look book exists. While the
        /// visual's squared scale is below 0.01 (a uniform scale under about 0.058), a pending
        /// change waits and is retried every frame.
        /// </summary>
        private void Update()
        {
            if (_model == null) return;
            var dt = UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            _genderCheck -= dt;
            if (_genderCheck <= 0f)
            {
                if (_isBoy != null || _looks != null)
                {
                    _genderCheck = GenderCheckEvery;
                    var boy = _isBoy != null ? _isBoy() : _boy;
                    var genderChanged = boy != _boy;
                    var lookChanged = _looks != null && LookKey() != _lookKey;
                    if ((genderChanged || lookChanged) && _visual.lossyScale.sqrMagnitude < 0.01f) _genderCheck = 0f;
                    else
                    {
                        _boy = boy;
                        // LookKey is recomputed after _boy is updated because the key starts with
                        // the gender letter.
                        if (genderChanged || (_looks != null && LookKey() != _lookKey))
                        {
                            if (!Build()) { ShowBean(); return; }
                        }
                    }
                }
            }

            if (_sweepFrames > 0) { _sweepFrames--; _sweep = 0f; }

            _sweep -= dt;
            // NPCs sweep every 2 seconds and others every 0.5 seconds, catching capsule renderers
            // enabled since the last pass.
            if (_sweep <= 0f) { _sweep = _npcModel != null ? 2f : 0.5f; HideBean(); }
            var rate = PosesPerSecond;
            // Walk and run pose faster with their clip rate: rate 1.5 gives 18 poses per second,
            // capped at Fps (24).
            if (_clip == "Walk" || _clip == "Run") rate = Mathf.Min(Fps, Mathf.Max(rate, PosesPerSecond * _clipRate));

            // An NPC whose main renderer is not visible, or that is more than 70 units from the
            // main camera, returns before Choose, so its clip time stops too; beyond 30 units it
            // poses at half rate.
            if (_npcModel != null)
            {
                if (_mainRenderer != null && !_mainRenderer.isVisible) return;
                var main = Camera.main;
                if (main != null)
                {
                    var sq = (main.transform.position - _visual.position).sqrMagnitude;
                    if (sq > NpcFrozenFrom * NpcFrozenFrom) return;
                    if (sq > NpcFarFrom * NpcFarFrom) rate *= 0.5f;
                }
            }

            Choose(dt);
            UpdateFace();

            _poseClock += dt;
            var step = 1f / rate;
            if (_poseClock < step) return;
            // The modulo keeps the leftover time, so a 12 poses/s avatar stays on a 1/12 s grid
            // across uneven frame times.
            _poseClock %= step;
            Pose();
        }

        /// <summary>
        /// Branches are checked in priority order: knocked out, swimming, seated, airborne,
        /// crouching, gesture, emote, run, walk, then idle. Gestures and emotes play only below 0.3
        /// speed, and a gesture only if a clip with that name exists.
        /// </summary>
        private void Choose(float dt)
        {
            var v = _motion.Velocity;
            var speed = new Vector2(v.x, v.z).magnitude;

            var clip = "Idle";
            var rate = 1f;

            var emote = _wobble != null ? _wobble.CurrentEmote : Emote.None;
            if (emote != _lastEmote)
            {
                _lastEmote = emote;
                // The clip is chosen only when the emote changes, so the random Cheer/Dance pick
                // stays fixed for that emote.
                _emoteClip = emote switch
                {
                    Emote.Cheer => UnityEngine.Random.value < 0.5f ? "Cheer" : "Dance",
                    Emote.Clap => "Cheer",
                    Emote.Wave => "Wave",
                    Emote.Shrug => "Sad",
                    _ => null,
                };
            }

            if (_motion.IsKnockedOut)
            {
                clip = "Sad";
            }
            else if (_motion.IsSwimming)
            {
                clip = "Run";
                rate = 0.6f;
            }
            else if (_motion.Pose != Vehicles.SeatPose.None)
            {
                clip = "Idle";
            }
            else if (!_motion.IsGrounded && !_motion.IsHanging)
            {
                _airTime += dt;
                clip = "Jump";
                // Falling without a jump starts the Jump clip at frame 13 rather than at frame 8.
                if (_clip != "Jump") { _clip = "Jump"; _clipTime = 13f / Fps; _landing = false; }
            }
            else if (_motion.IsCrouching)
            {
                clip = speed > 0.3f ? "CrouchWalk" : "Crouch";
                rate = Mathf.Clamp(speed / CrouchSpeed, 0.6f, 1.5f);
            }
            else if (Gesture != null && speed < 0.3f && _states.ContainsKey(Gesture))
            {
                clip = Gesture;
            }
            else if (_emoteClip != null && speed < 0.3f)
            {
                clip = _emoteClip;
            }
            else if (speed > RunFrom)
            {
                clip = "Run";
                rate = Mathf.Clamp(speed / RunSpeed, 0.7f, 1.4f);
            }
            else if (speed > 0.3f)
            {
                clip = "Walk";
                rate = Mathf.Clamp(speed / WalkNatural, 0.6f, WalkFastest);
            }

            // On becoming grounded after Jump: a hop shorter than 0.15 s that is still before
            // frame 17 keeps playing the jump; otherwise the clip moves to at least 1.0 s once and
            // plays as landing until the clip ends.
            if (_clip == "Jump" && clip == "Idle" && _states.TryGetValue("Jump", out var jump))
            {
                if (_airTime < 0.15f && _clipTime < 17f / Fps)
                    clip = "Jump";
                else
                {
                    if (!_landing) { _landing = true; _clipTime = Mathf.Max(_clipTime, 1.0f); }
                    if (_clipTime < jump.length) clip = "Jump";
                }
            }
            // Any clip change restarts its time and clears the landing flag.
            if (clip != _clip) { _clip = clip; _clipTime = 0f; _landing = false; }
            _clipTime += dt * rate;
            _clipRate = rate;

            // While still airborne, the jump holds at frame 17.
            if (_clip == "Jump" && !_motion.IsGrounded && _clipTime > 17f / Fps) _clipTime = 17f / Fps;

            string arms = null;
            if (_hands != null)
            {
                if (_hands.IsHoldingAnything) arms = "Carry";
                else if (_hands.IsHanging || _hands.IsReaching(HandSide.Left) || _hands.IsReaching(HandSide.Right)) arms = "Grab";
            }
            if (arms != _arms) { _arms = arms; _armsTime = 0f; }
            if (_arms != null) _armsTime += dt;
            // Grab plays its first 8 frames and then holds that pose; Carry keeps advancing.
            if (_arms == "Grab") _armsTime = Mathf.Min(_armsTime, 8f / Fps);
        }

        /// <summary>
        /// All states are disabled around a single manual Sample, so Animation never advances them
        /// between poses.
        /// </summary>
        private void Pose()
        {
            if (_animation == null) return;
            foreach (var state in _states.Values) state.enabled = false;
            if (_states.TryGetValue(_clip, out var body)) { body.enabled = true; body.weight = 1f; body.time = OnFrame(_clipTime); }
            if (_arms != null && _states.TryGetValue(_arms, out var hands)) { hands.enabled = true; hands.weight = 1f; hands.time = OnFrame(_armsTime); }
            _animation.Sample();
            foreach (var state in _states.Values) state.enabled = false;
        }

        /// <summary>
        /// Snaps to the last whole frame; the 0.001 guards against float error, so 8/24 s maps to
        /// frame 8 rather than 7.
        /// </summary>
        private static float OnFrame(float time) { return Mathf.Floor(time * Fps + 0.001f) / Fps; }

        private void UpdateFace()
        {
            if (_face == null) return;

            var now = Now;
            // A blink lasts 0.12 s and the next one is set 3 to 6 seconds later.
            if (now >= _nextBlink) { _blinkUntil = now + 0.12f; _nextBlink = now + UnityEngine.Random.Range(3f, 6f); }

            // Cheer, Dance, Wave and the middle of a jump (0.375 to 1 s, frames 9 to 24) show the
            // happy face, which takes priority over blinking.
            var happy = _clip == "Cheer" || _clip == "Dance" || _clip == "Wave"
                        || (_clip == "Jump" && _clipTime > 0.375f && _clipTime < 1f);
            var face = happy ? "happy" : now < _blinkUntil ? "blink" : "normal";

            // The texture is set only when the chosen face changes.
            if (face == _shownFace) return;
            _shownFace = face;

            _faces.TryGetValue(face, out var tex);
            _faces.TryGetValue(face + "_shade", out var shaded);
            if (tex != null) ToonLook.SetFacePicture(_face, tex, shaded);
        }

        private void DropMaterials()
        {
            foreach (var m in _ownMaterials) if (m != null) Destroy(m);
            _ownMaterials.Clear();
        }

        /// <summary>
        /// Unsubscribes both events so motion and the look book stop calling this destroyed
        /// component.
        /// </summary>
        private void OnDestroy()
        {
            DropMaterials();
            if (_motion != null) _motion.Jumped -= OnJumped;
            if (_looks != null) _looks.Changed -= OnLookChanged;
        }
    }
}
