/*
 * Keeps the per-minigame animation and input memory for the HUD (negative timestamps, last-seen
 * counts and indices, NaN positions) and builds its GUI styles and rounded textures. EnsureStyles
 * creates every style and texture once, and Readable records each style's base size and boost in
 * _readStyles. SetTouchText later walks that list to re-derive font sizes whenever the touch or
 * small-screen mode changes. OnDestroy frees the generated textures, which Unity will not collect
 * by itself.
 */
using System.Collections.Generic;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Slice;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>
        /// Time fields like this start at a negative value, so they sit before any non-negative
        /// clock reading; -10 and -9 are both used here.
        /// </summary>
        private float _answerAt = -10f;

        private float _comboAt = -10f;

        private float _areaCornerAt = -9f;

        private float _areaSizeAt = -9f;

        /// <summary>
        /// Keyed by string and holding a frame number for each key.
        /// </summary>
        private readonly Dictionary<string, int> _artFrames = new Dictionary<string, int>();

        private readonly List<Bit> _bits = new List<Bit>();

        private readonly Dictionary<string, float> _once = new Dictionary<string, float>();

        private readonly List<string> _backpackTools = new List<string>();

        private readonly List<string> _backpackGifts = new List<string>();

        private readonly List<string> _backpackFish = new List<string>();

        private float _backpackShowUntil = -1f;

        private readonly List<DralaRia.Missions.Definitions.PrizeDefinition> _menuTools =
            new List<DralaRia.Missions.Definitions.PrizeDefinition>();

        /// <summary>
        /// Horizontal position stored per integer key; an empty dictionary means no key has a
        /// position yet.
        /// </summary>
        private readonly Dictionary<int, float> _bellsX = new Dictionary<int, float>();

        /// <summary>
        /// NaN stands for "not set yet": it compares unequal to every float, including itself, so a
        /// check has to use float.IsNaN rather than ==.
        /// </summary>
        private float _bigFishLastX = float.NaN;

        private float _bigFishBiteAt = -9f;

        private float _bigFishTrailX = float.NaN;

        private readonly List<(Vector2 At, float Born, int Colour)> _bricksDust =
            new List<(Vector2 At, float Born, int Colour)>();

        /// <summary>
        /// Only x is NaN here. Testing that one component is enough to tell that the vector is
        /// unset.
        /// </summary>
        private Vector2 _bricksBall = new Vector2(float.NaN, 0f);

        private float _bricksBounceAt = -9f;

        private float _bricksTray = float.NaN;

        private float _bricksCatchAt = -9f;

        private readonly Dictionary<int, Vector2> _bubblesLastAt = new Dictionary<int, Vector2>();

        private readonly List<(Vector2 at, float since, float totalSeconds)> _bubblesPops =
            new List<(Vector2 at, float since, float totalSeconds)>();

        private float _bubblesWordAt = -9f;

        private float _bubblesOuchAt = -9f;

        private float _builtAt = -10f;

        private float _schulteWrongAt = -10f;

        /// <summary>
        /// Zero-length arrays keep these fields non-null before any size is known, so reading
        /// .Length is safe from the first frame.
        /// </summary>
        private bool[] _balloonPopped = new bool[0];

        private float[] _balloonPopAt = new float[0];

        private Vector2[] _balloonPopWhere = new Vector2[0];

        private Vector2[] _catchSpots = new Vector2[0];

        private bool[] _catchWas = new bool[0];

        private float[] _catchAt = new float[0];

        private Vector2[] _catchFrom = new Vector2[0];

        /// <summary>
        /// -1 means nothing is selected; any real index is 0 or more.
        /// </summary>
        private int _catchSelected = -1;

        private float _catchSelectedAt = -10f;

        private float _caveMouseAt = -9f;

        private float _caveDragonAt = -9f;

        private int _gatesLane = -1;

        private int _choiceWindow = -1;

        private float _choiceStepAt = -9f;

        private float _gatesLaneAt = -9f;

        private readonly Dictionary<int, Texture2D> _shapeTextures = new Dictionary<int, Texture2D>();

        private float _binX = float.NaN;

        private float _circuitLitAt = -9f;

        private int _clockTickSecond = -1;

        private float _clockTickAt = -10f;

        private float _codeTryAt = -10f;

        private float _coinPigX = float.NaN;

        private int _coinSeenSum = -1;

        private int _coinSeenCaught = -1;

        private float _coinClinkAt = -10f;

        private float _coinPigMovedAt = -10f;

        private readonly List<int> _crossSides = new List<int>();

        /// <summary>
        /// All four parts are kept as one tuple so they can be compared and replaced together; (-1,
        /// -1, false, -1) is the starting value.
        /// </summary>
        private (int block, int cell, bool placed, int seen) _dartsSeen = (-1, -1, false, -1);

        private float _dartsThrownAt = -10f;

        private int _dartsUnder = -1;

        private float _defendGuardX = float.NaN;

        private float _defendShotAt = -10f;

        private int _defendLaneSeen = -1;

        /// <summary>
        /// The drum arrays each hold exactly two slots, indexed the same way, so one index reads
        /// all four of them.
        /// </summary>
        private readonly bool[] _drumWasHit = new bool[2];

        private readonly float[] _drumHitAt = { -10f, -10f };

        private readonly int[] _drumCountSeen = new int[2];

        private readonly float[] _drumCountAt = { -10f, -10f };

        private int _fallMade = -1;

        private int _fallSlips = -1;

        private float _fallMadeAt = -10f;

        private float _fallSlipAt = -10f;

        private int _fallBlocks = -1;

        private int _fallLandColumn = -1;

        private int _fallColumnSeen = -1;

        private float _fallLandAt = -10f;

        private Vector2 _fallDrawn = new Vector2(float.NaN, 0f);

        private float _flapBeatAt = -9f;

        private int _flowLength = -1;

        /// <summary>
        /// Unlike most time fields here, these eight slots start at 0 rather than a negative value.
        /// </summary>
        private float[] _flowJoinedAt = new float[8];

        private float _foodAteAt = -10f;

        private Color _formatAccent = new Color(0.4f, 0.6f, 0.95f);

        /// <summary>
        /// This starts at -2 rather than -1, so it differs from any value of -1 or above.
        /// </summary>
        private int _frogHopSeen = -2;

        private float _frogHopAt = -10f;

        private float _gatesRunnerX = float.NaN;

        private float _gatesAnsweredAt = -10f;

        /// <summary>
        /// Eight rectangles, all starting as the default zero Rect.
        /// </summary>
        private readonly Rect[] _gateSigns = new Rect[8];

        private int _glideUnder = -1;

        private float _hiddenRowAt = -10f;

        private float _hiddenTypedAt = -10f;

        private float _hopLandAt = -9f;

        private int _huntSeen = -1;

        private float _huntFoundAt = -10f;

        private bool[] _huntFoundSeen = new bool[0];

        private int _huntLastCell = -1;

        private int _jugPicked = -1;

        private float _jugPourAt = -9f;

        private Vector2 _landPos = new Vector2(float.NaN, 0f);

        private int _landCell = -1;

        private float _landMovedAt = -10f;

        private float _landPostAt = -10f;

        private float _lightRuleAt = -10f;

        private float[] _linkJoinedAt = new float[0];

        private int _linkPickedLeft = -1;

        private int _linkPickedRight = -1;

        private float _linkPickedAt = -10f;

        private Vector2 _magnetBall = new Vector2(float.NaN, 0f);

        private float _magnetMissAt = -9f;

        private readonly List<Mark> _minimapMarks = new List<Mark>();

        /// <summary>
        /// float.MaxValue makes the first real value smaller than the start, so a Mathf.Min update
        /// takes it right away.
        /// </summary>
        private float _bottomLeftTop = float.MaxValue;

        /// <summary>
        /// Style cache keyed by integer.
        /// </summary>
        private readonly Dictionary<int, GUIStyle> _playerNumbers = new Dictionary<int, GUIStyle>();

        private Vector2 _menuMouse = new Vector2(-1f, -1f);

        private int _volumeDrag = -1;

        private Vector2 _mapMouse = new Vector2(-1f, -1f);

        private readonly List<Vector2> _placeDots = new List<Vector2>();

        private int _mazeOpen = -1;

        private float _mazeOpenAt = -10f;

        private float _melodyLandedAt = -10f;

        private bool[] _duelUp = new bool[0];

        private int[] _duelOwner = new int[0];

        private float[] _duelChanged = new float[0];

        private float _duelKidPairAt = -10f;

        private float _duelFoxPairAt = -10f;

        private int[] _mergeSeen = new int[0];

        private float _mergeMovedAt = -10f;

        private float _mergePairAt = -10f;

        private float _mergeNewAt = -10f;

        private int _mergeNewSeen = -1;

        /// <summary>
        /// The row and its time are stored together, so one assignment updates both.
        /// </summary>
        private (int row, float at) _mergePressed = (0, -10f);

        private int[] _mergeFrom = new int[0];

        private readonly List<(int piece, int col, int row, int kind, int num)> _mergeGone = new List<(int piece, int col, int row, int kind, int num)>();

        private float _padFlashAt = -10f;

        private readonly List<(string Text, bool Complete, float Height)> _objectiveLines =
            new List<(string Text, bool Complete, float Height)>();

        private float _objectivesAt = -1f;

        private float _cardPopAt = -10f;

        private int _nonoPaintedSeen = -1;

        private int _nonoLastPainted = -1;

        private float _nonoPaintedAt = -10f;

        private int _nonoMarksHeard = -1;

        private float _nonoMistakeAt = -10f;

        private float _orbitLaunchAt = -9f;

        private float _orderTakenAt = -10f;

        private int _orderSelectedSeen = -1;

        private Vector2[] _orderTicketSpots = new Vector2[0];

        private Vector2 _padLast = new Vector2(float.NaN, float.NaN);

        private Vector2 _padWay = Vector2.up;

        private float _padHitAt = -9f;

        private float _padPaddleAt = -9f;

        private int _paintSeen = -1;

        private float _paintSplashAt = -10f;

        private float _pairsStepAt = -9f;

        private readonly int[] _pantryHeights = new int[4];

        private readonly float[] _pantryLandAt = { -9f, -9f, -9f, -9f };

        private float _pantryOver = float.NaN;

        private int _pantryColumn = -1;

        /// <summary>
        /// int.MinValue starts below any real column, so the first real position always reads as a
        /// change.
        /// </summary>
        private int _piecesX = int.MinValue;

        private float _piecesMovedAt = -9f;

        private float _hostChangedAt = -10f;

        private float _raftX = float.NaN;

        private int _rhyLastSlot = -1;

        private int _rhyTapSerial = -1;

        private float _rhyHitAt = -10f;

        private int _robotRunning = -1;

        private float _robotBlockAt = -9f;

        private float _robotBumpAt = -9f;

        private readonly bool[] _ropeWhole = new bool[4];

        private float _safeKeyedAt = -10f;

        private float _safeShownAt = -10f;

        private int _searchFirstSeen = -1;

        private float _searchFirstAt = -10f;

        private readonly float[] _seqLitAt = { -10f, -10f, -10f, -10f };

        private readonly bool[] _seqWasLit = new bool[4];

        /// <summary>
        /// Keyed by the SliceThing instances themselves, so each entry lives only as long as its
        /// key stays in the dictionary.
        /// </summary>
        private readonly Dictionary<SliceThing, float> _slicedAt = new Dictionary<SliceThing, float>();

        private float _sliceMouseAt = -10f;

        private readonly HashSet<SliceThing> _sliceThrown = new HashSet<SliceThing>();

        private readonly Dictionary<SliceThing, int> _sliceKinds = new Dictionary<SliceThing, int>();

        private int[] _slideSeen = new int[0];

        private int _slideMovesSeen = -1;

        private int _slideFrom = -1;

        private int _slideTo = -1;

        private float _slideAt = -10f;

        private float _slideFullAt = -10f;

        private int _snakeTailNow = -1;

        private int _snakeTailFrom = -1;

        private float _snakeAteAt = -10f;

        private int[] _snakeFoodSeen = new int[0];

        private int _matrixPaintSeen = -1;

        private float _matrixPaintAt = -10f;

        private int _spotFoundSeen = -1;

        private float _spotFoundAt = -10f;

        private Vector2 _spotWalker = new Vector2(float.NaN, 0f);

        private float _staffStepAt = -9f;

        private int _standSalesSeen = -1;

        private float _standSoldAt = -10f;

        private float _standBoughtAt = -9f;

        private int _standBoughtCard = -1;

        private float _talkAnsweredAt = -10f;

        private float _tillPutAt = -10f;

        private int _towerSeen = -1;

        private float _towerLandAt = -10f;

        private float _towerCrane = float.NaN;

        private float _towerPickAt = -9f;

        private int _towerPicked = -1;

        private string[] _triosSeen = new string[0];

        private int _triosFromA = -1;

        private int _triosFromB = -1;

        private int _triosPickedSeen = -1;

        private float _triosSwapAt = -9f;

        /// <summary>
        /// Nine slots each, all starting at -1 for "nothing seen"; the three whack arrays share one
        /// index.
        /// </summary>
        private readonly int[] _whackSeen = { -1, -1, -1, -1, -1, -1, -1, -1, -1 };

        private readonly int[] _whackGoneItem = { -1, -1, -1, -1, -1, -1, -1, -1, -1 };

        private readonly float[] _whackGoneAt = new float[9];

        private float _whackSwingAt = -10f;

        /// <summary>
        /// Starts as the full unit rectangle (0,0 to 1,1).
        /// </summary>
        private Rect _viewport = new Rect(0f, 0f, 1f, 1f);

        /// <summary>
        /// Records each readable style with its unscaled size and boost, so sizes can be recomputed
        /// from the base and not from an already scaled size.
        /// </summary>
        private readonly List<(GUIStyle style, int size, float boost)> _readStyles =
            new List<(GUIStyle style, int size, float boost)>();

        private int _shownDone = -1;

        private float _objectiveFlashAt = -10f;

        private bool _showHelp = true;

        private int _shownCoins = -1;

        private float _choicesTop = 150f;

        /// <summary>
        /// Builds every style and texture on the first call and does nothing after that. When
        /// _fonts is missing, body and title are null and the styles keep GUIStyle's default font.
        /// </summary>
        private void EnsureStyles()
        {
            // _prompt doubles as the "already built" flag; it is assigned right after the textures
            // and the two rounded styles are created.
            if (this._prompt != null)
            {
                return;
            }

            var body = this._fonts != null ? this._fonts.Bold : null;
            var title = this._fonts != null ? this._fonts.Heavy : null;
            // The large texture has radius 30 and _round's border is 30 on each side, so
            // nine-slice scaling stretches only the middle and keeps the corner curves intact. The
            // same pairing of 14 holds for the small texture.
            this._roundTexture = RoundedTexture(64, 30);
            this._roundSmallTexture = RoundedTexture(32, 14);
            // The radius equals half the size (32 of 64), so the rounded shape becomes a full
            // circle.
            this._circleTexture = RoundedTexture(64, 32);
            this._round = new GUIStyle { border = new RectOffset(30, 30, 30, 30) };
            this._round.normal.background = this._roundTexture;
            this._roundSmall = new GUIStyle { border = new RectOffset(14, 14, 14, 14) };
            this._roundSmall.normal.background = this._roundSmallTexture;
            this._prompt = Text(body, 32, Color.white, TextAnchor.MiddleLeft);
            this._chip = Text(title, 24, new Color(0.1f, 0.11f, 0.2f), TextAnchor.MiddleCenter);
            this._toast = Text(title, 34, Color.white, TextAnchor.MiddleLeft);
            this._toast.wordWrap = true;
            this._title = Text(title, 34, Sun, TextAnchor.UpperLeft);
            this._body = Text(body, 32, Color.white, TextAnchor.UpperLeft);
            this._body.wordWrap = true;
            this._small = Text(body, 25, Soft, TextAnchor.MiddleLeft);
            this._footer = Text(body, 23, new Color(Soft.r, Soft.g, Soft.b, 0.85f), TextAnchor.MiddleLeft);
            this._tag = Text(title, 28, new Color(0.1f, 0.11f, 0.2f), TextAnchor.MiddleCenter);
            this._choice = Text(body, 29, Color.white, TextAnchor.MiddleLeft);
            this._choiceSelected = Text(title, 29, new Color(0.1f, 0.11f, 0.2f), TextAnchor.MiddleLeft);
            this._missionTitle = Text(title, 30, Sun, TextAnchor.UpperLeft);
            this._resultTitle = Text(title, 44, Color.white, TextAnchor.MiddleCenter);
            this._objective = Text(body, 25, Color.white, TextAnchor.UpperLeft);
            this._objective.wordWrap = true;
            // These seven styles scale with the default boost. _small and _footer are registered
            // below with their own larger boosts.
            foreach (var made in new[]
                     {
                         this._prompt, this._chip, this._toast, this._body, this._choice,
                         this._choiceSelected, this._objective
                     })
            {
                this.Readable(made, made.fontSize);
            }

            this.Readable(this._small, this._small.fontSize, 1.35f);
            this.Readable(this._footer, this._footer.fontSize, 1.5f);
        }

        /// <summary>
        /// Remembers the style for later rescaling and applies the size for the current mode
        /// straight away, so calling it before or after SetTouchText gives the same font size.
        /// </summary>
        private void Readable(GUIStyle style, int size, float boost = TouchTextBoost)
        {
            this._readStyles.Add((style, size, boost));
            style.fontSize = this.Big(size, boost);
        }

        /// <summary>
        /// The orientation flags are updated on every call, even when the text mode does not
        /// change. smallPc can only be true when touch text is off, so at most one of the two
        /// scaled modes applies.
        /// </summary>
        private void SetTouchText(bool touchText, bool upright, bool smallScreen = false)
        {
            this._upright = upright;
            ChoiceGame.NarrowScreen = upright;
            var smallPc = !touchText && smallScreen;
            // When neither text mode changed, the styles already have the right sizes, so the
            // rescale loop is skipped.
            if (touchText == this._touchText && smallPc == this._smallPcText)
            {
                return;
            }

            this._touchText = touchText;
            this._smallPcText = smallPc;
            // Cleared only when a text mode actually changes.
            this._mapHintsFrom = null;
            // Each style is rebuilt from its recorded base size, so switching modes back and forth
            // never compounds the scaling.
            foreach (var (style, size, boost) in this._readStyles)
            {
                // On a small PC screen, a boost above 1.3 is reduced to 70% of its extra. _footer
                // (23, boost 1.5) becomes 23 × 1.35 = 31.05, which rounds to 31. Any other style
                // falls back to Big, which returns the base size here because touch text is off.
                style.fontSize = smallPc && boost > 1.3f
                    ? Mathf.RoundToInt(size * (1f + ((boost - 1f) * 0.7f)))
                    : this.Big(size, boost);
            }
        }

        /// <summary>
        /// With touch text on, the footer becomes 23 × 1.5 = 34.5. Mathf.RoundToInt rounds a .5 to
        /// the even integer, giving 34; with touch text off it stays 23.
        /// </summary>
        private int Big(int size, float boost = TouchTextBoost) =>
            this._touchText ? Mathf.RoundToInt(size * boost) : size;

        /// <summary>
        /// Rich text is off, so any tags inside displayed strings are drawn as literal characters.
        /// </summary>
        private static GUIStyle Text(Font font, int size, Color color, TextAnchor alignment) =>
            new GUIStyle { font = font, fontSize = size, alignment = alignment, richText = false, normal = { textColor = color } };

        /// <summary>
        /// Makes a white square whose alpha comes from a rounded-box distance test, with a
        /// one-pixel soft edge. No mipmaps, bilinear filtering and clamped edges keep the border
        /// from wrapping or blurring when sliced.
        /// </summary>
        private static Texture2D RoundedTexture(int size, float radius)
        {
            // HideAndDontSave keeps the texture out of the scene and out of Unity's automatic
            // unloading, which is why OnDestroy has to destroy it explicitly.
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave, wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            var half = size / 2f;
            var pixels = new Color32[size * size];
            for (var y = 0; y < size; y++)
            {
                for (var x = 0; x < size; x++)
                {
                    // Pixel centres sit at +0.5. For size 64 and radius 30, pixel x = 0 gives |0.5
                    // - 32| - 2 = 29.5. A negative dx means the pixel is inside the straight band,
                    // where x alone does not decide the edge.
                    var dx = Mathf.Abs(x + 0.5f - half) - (half - radius);
                    var dy = Mathf.Abs(y + 0.5f - half) - (half - radius);
                    // Signed distance to the rounded edge, negative inside. Corner pixel (0,0):
                    // √(29.5² + 29.5²) ≈ 41.72, minus 30 gives 11.72, which is outside. Centre
                    // pixel (31,31): dx = dy = -1.5, so the distance is -1.5 - 30 = -31.5, well
                    // inside.
                    var distance = new Vector2(Mathf.Max(dx, 0f), Mathf.Max(dy, 0f)).magnitude + Mathf.Min(Mathf.Max(dx, dy), 0f) - radius;
                    // Shifting by 0.5 gives a one-pixel ramp. A distance of 11.72 gives alpha 0,
                    // -31.5 clamps to 1, and an edge pixel at distance 0 gets alpha 0.5.
                    var alpha = Mathf.Clamp01(0.5f - distance);
                    // Rows are stored bottom-up, which is the order SetPixels32 expects (y * size
                    // + x).
                    pixels[(y * size) + x] = new Color32(255, 255, 255, (byte)(alpha * 255));
                }
            }

            texture.SetPixels32(pixels);
            // Apply uploads the pixel array to the GPU; without it the texture stays blank when
            // drawn.
            texture.Apply();
            return texture;
        }

        /// <summary>
        /// Each texture is null-checked because EnsureStyles may never have run, for example if the
        /// HUD was destroyed before its first draw.
        /// </summary>
        private void OnDestroy()
        {
            if (this._roundTexture != null)
            {
                Destroy(this._roundTexture);
            }

            if (this._roundSmallTexture != null)
            {
                Destroy(this._roundSmallTexture);
            }

            if (this._circleTexture != null)
            {
                Destroy(this._circleTexture);
            }

            // Runs after the three rounded textures are freed and does not depend on whether
            // EnsureStyles ever ran.
            this.DestroyShapeTextures();
            this.DestroyMapTextures();
        }
    }
}
