/*
 * Keeps the per-frame view state and GUIStyle slots of the HUD behaviour, and draws the account
 * sign-up form with Unity's immediate-mode GUI. DrawAccountForm reads the player's AccountForm on
 * each call, lays out a centred panel with a title tab, and picks the body from the form's current
 * step: the age choice, email entry, sending, sent, or an error with an OK button. The email step
 * hands off to DrawAccountEmail with a row pitch of 50. That method shows the typed address with a
 * blinking caret and builds an on-screen keyboard from AccountForm.Keys, registering a tap area
 * for each key as it draws it. Nothing on the form is kept between calls: the highlighted key or
 * button comes from the form's Row and Column. IMGUI paints in call order, so the panel is drawn
 * before the tab, field, keys and labels that sit on it.
 */
using UnityEngine;
using DralaRia.Content;
using DralaRia.Game.Controls;
using DralaRia.Game.Interaction;
using DralaRia.Missions.Runtime;
using DralaRia.MiniGames.Questions;
namespace DralaRia.Game.UI {
    public sealed partial class GreyboxHud : MonoBehaviour {
        private const int KindLines = 4;
        private const float RightPopTime = 0.9f;
        private const float KindPopTime = 1.8f;
        private int _seenAnswerSerial;

        private bool _answerRight;

        private int _answerStreak;

        private int _kindLine;

        private GUIStyle _popRight, _popKind;

        private const float ShakeTime = 0.35f;

        private int _comboShown;

        private GUIStyle _comboText;

        private const string ArcheryArt = "Archery";
        private DralaRia.MiniGames.Archery.ArcheryGame.Step _archeryStep;
        private float _archeryStepAt;

        /// <summary>
        /// Tap codes 90 and 91 are also the values of CodeBackTap and CodeTryTap, so the number
        /// alone does not tell which of these a tap stands for.
        /// </summary>
        public const int AreaEraseTap = 90, AreaPaintTap = 91;
        private const string AreaArt = "Area";
        private DralaRia.MiniGames.Area.AreaGame.Step _areaStep;
        private float _areaStepAt;
        private bool _areaCornerSeen;
        private int _areaSizeSeen;
        private float _backpackReadAt;
        private const float BackpackShowSeconds = 8f;

        private const int BackpackMaxRows = 8;
        private string _backpackSignature;

        private Texture2D _lensRing;

        private const string BellsArt = "Bells";
        private DralaRia.MiniGames.Bells.BellsGame.Step _bellsStep;
        private float _bellsStepAt;

        public const int BigFishTapColumns = 8, BigFishTapRows = 6;
        private const string BigFishArt = "BigFish";
        private bool _bigFishLeft;
        private int _bigFishEaten;
        private DralaRia.MiniGames.BigFish.BigFishGame.Step _bigFishStep;
        private float _bigFishStepAt;
        private float _bigFishTrailY;

        public const int BricksTapColumns = 10;
        private GUIStyle _bricksLabel;

        private const string BricksArt = "Bricks";
        private bool[] _bricksSeen;
        private Vector2 _bricksBallWay;
        private float _bricksLean;
        private float _bricksStepAt;
        private int _bricksCaught;
        private DralaRia.MiniGames.Bricks.BricksGame.Step _bricksStep;

        /// <summary>
        /// The value 100 is shared with CaveListTap, MinesModeTap and NonoModeTap.
        /// </summary>
        public const int BubbleTap = 100;
        private const string BubblesArt = "Bubbles";
        private DralaRia.MiniGames.Bubbles.BubblesGame.Step _bubblesStep;
        private float _bubblesStepAt;
        private int _bubblesSaid;
        private int _bubblesMissed;
        private int _bubblesWrong;
        private int _builtShown;
        private object _builtFor;
        private GUIStyle _zennebexCentered;

        private int _seenSchulteWrong;

        private GUIStyle _readingInk;
        private GUIStyle _readingInkSmall;
        private GUIStyle _readingCentre;

        private GUIStyle _readingScene;

        private GUIStyle _catchAsk;
        private DralaRia.MiniGames.Catch.CatchRound _balloonRound;

        private GUIStyle _floatText;
        private const string CatchArt = "Catch";
        private DralaRia.MiniGames.Catch.CatchRound _catchRound;
        private DralaRia.MiniGames.Catch.CatchGame.Step _catchStep;
        private float _catchStepAt;

        private GUIStyle _plankText;
        public const int CaveListTap = 100;
        private const string CaveArt = "Cave";
        private DralaRia.MiniGames.Cave.CaveGame.Step _caveStep;
        private float _caveStepAt;
        private Vector2 _caveMouse;
        private Vector2 _caveMouseFrom;
        private Vector2 _caveDragon;
        private Vector2 _caveDragonFrom;
        private bool _caveAngry;
        private int _caveCaught;
        private bool _caveLeft;
        private const string ChoiceArt = "Choice";
        private bool _choiceDressed;
        private GUIStyle _choiceCardText;
        private GUIStyle _choiceParcelText;
        private DralaRia.MiniGames.Questions.ChoiceGame.Step _choiceStep;
        private GUIStyle _bigText;
        private GUIStyle _cellText;
        private GUIStyle _lineText;
        private GUIStyle _keyText;
        private const float OptionChipSize = 36f;

        private GUIStyle _whyText;
        private const string CircuitArt = "Circuit";
        private int[] _circuitSeen;
        private float[] _circuitTurnedAt;
        private bool _circuitLit;

        private bool _circuitSolving;
        private const string ClockArt = "ClockStop";
        private const float ClockFaceX = 0.5f, ClockFaceY = 0.577f, ClockFaceRadius = 0.385f;
        private DralaRia.MiniGames.ClockStop.ClockStopGame.Step _clockSeen;
        private float _clockSeenAt;

        private GUIStyle _clockNumberStyle;
        /// <summary>
        /// These repeat the values 90 and 91 of AreaEraseTap and AreaPaintTap.
        /// </summary>
        public const int CodeBackTap = 90, CodeTryTap = 91;
        private const string CodeArt = "Code";
        private DralaRia.MiniGames.Code.CodeGame.Step _codeStep;
        private float _codeStepAt;

        private int _codeTriesSeen;
        public const int CoinRainTapColumns = 10;
        private const string CoinRainArt = "CoinRain";
        private bool _coinPigLeft;
        private DralaRia.MiniGames.CoinRain.CoinRainGame.Step _coinStep;
        private float _coinStepAt;
        private const string CoinsArt = "Coins";
        private DralaRia.MiniGames.Games.CoinsGame.Step _coinsStep;
        private float _coinsStepAt;
        private GUIStyle _coinsTag;
        private int _coinsLanded;
        private const float SlotHeight = 46f;
        private const float PlacedSlotWidth = 380f;
        private const float SlotGap = 8f;
        private const float PictureSlotWidth = 176f;
        private const float PictureSlotHeight = 158f;
        private const float PictureNameHeight = 34f;
        private GUIStyle _placedHeader, _placedHeaderRight, _placedName, _placedMissing, _placedPlace, _placedPlaceMissing;
        private GUIStyle _slotName, _slotCaption, _slotMissing;
        private GUIStyle _shelfCount, _shelfCountDone, _shelfCountPicked;
        private const string CrossArt = "Cross";
        private DralaRia.MiniGames.Cross.CrossRound _crossRound;
        private DralaRia.MiniGames.Cross.CrossRound.Lamp _crossLamp;
        private DralaRia.MiniGames.Cross.CrossGame.Step _crossStep;
        private float _crossStepAt;
        private float _crossStepSound;
        private const string DartsArt = "Darts";
        private const float DartFlight = 0.32f;
        private const float StripFirst = 0.0592f;
        private const float StripCell = 0.0977f;
        private Vector2 _dartsFrom;
        private DralaRia.MiniGames.Darts.DartsGame.Step _dartsStep;
        private float _dartsStepAt;
        private const string DefendArt = "Defend";
        private const float BubbleRise = 0.2f, BubblePop = 0.35f;
        private double _defendBeam;
        private int _defendShotLane;
        private float _defendShotTop;
        private DralaRia.MiniGames.Defend.DefendGame.Step _defendStep;
        private float _defendStepAt;
        private const string DrumArt = "Drum";

        private const string FallArt = "Fall";

        private int _fallColumn;
        private int _fallMadeColumn;

        private DralaRia.MiniGames.Fall.FallGame.Step _fallStep;
        private float _fallStepAt;
        private GUIStyle _formText, _formKey, _formKeyLit, _formPlaceholder, _formButton, _formButtonLit;
        private GUIStyle _kindChip, _kindChipLit;

        private const string FlapArt = "Flap";
        private float _flapSpeed;
        private float _flapStepAt;
        private int _flapThrough;

        private DralaRia.MiniGames.Flap.FlapGame.Step _flapStep;
        private GUIStyle _flowNumber;
        private const string FlowArt = "Flow";
        private DralaRia.MiniGames.Flow.FlowGame.Step _flowStep;
        private float _flowStepAt;

        private int _flowJoined;
        private const string FoodChainArt = "FoodChain";
        private DralaRia.MiniGames.FoodChain.FoodChainGame.Step _foodStep;
        private float _foodStepAt;

        private int _foodEatenSeen;
        private GUIStyle _foodPlateText;
        private const string FrogArt = "Frog";
        private DralaRia.MiniGames.Frog.FrogGame.Step _frogStep;
        private float _frogStepAt;
        private float _gatesTravel;
        private DralaRia.MiniGames.Questions.ChoiceGame.Step _gatesStep;
        private GUIStyle _gateText;
        private const string GlideArt = "Glide";
        private const float GlideGrassTop = 0.74f;
        private DralaRia.MiniGames.Glide.GlideGame.Step _glideSeen;
        private float _glideSeenAt;
        private bool _glideWindy;
        private GUIStyle _hiddenLetter;
        private const string HiddenArt = "Hidden";
        private DralaRia.MiniGames.Hidden.HiddenWordGame.Step _hiddenStep;
        private float _hiddenStepAt;
        private int _hiddenRowsSeen;
        private int _hiddenDraftSeen;
        private int _hiddenTilesHeard;
        private int _hiddenRowsHeard;
        private GUIStyle _hopSeries;
        private const string HopArt = "Hop";
        private DralaRia.MiniGames.Hop.HopGame.Step _hopStep;
        private float _hopStepAt;
        private bool _hopAir;
        private int _hopHops;
        private int _hopMisses;
        private const string HuntArt = "Hunt";
        private DralaRia.MiniGames.Hunt.HuntGame.Step _huntStep;
        private float _huntStepAt;
        private const string JugArt = "Jug";
        private float[] _jugShown;
        private DralaRia.MiniGames.Jug.JugGame.Step _jugStep;
        private float _jugStepAt;
        private int[] _jugLast;
        private bool[] _jugMoved;
        private const string LandArt = "Land";
        private DralaRia.MiniGames.Land.LandGame.Step _landStep;
        private float _landStepAt;
        private bool _landLeft;
        private bool _landWasFresh;
        private bool _landWasHurt;

        private int _landPosts;
        private string _lightRule;
        private DralaRia.MiniGames.Questions.ChoiceGame.Step _lightStep;
        private float _lightStepAt;

        private const string LightsArt = "Lights";
        private bool _lightsDressed;
        private GUIStyle _linkText;
        private const string LinkArt = "Link";

        private const float LinkBurstLife = 0.8f;

        private GUIStyle _linkChalk, _linkWood;

        private DralaRia.MiniGames.Link.LinkRound _linkSeenRound;
        private DralaRia.MiniGames.Link.LinkGame.Step _linkSeen;
        private float _linkSeenAt;

        public const int MagnetTapColumns = 15, MagnetTapRows = 12;
        private const string MagnetArt = "Magnet";
        private DralaRia.MiniGames.Magnet.MagnetGame.Step _magnetStep;
        private float _magnetStepAt;
        private float _magnetRoll;

        private int _magnetMisses;
        private const int MinimapPixels = 160;
        /// <summary>
        /// Computed as a compile-time constant: 1 divided by 15, about 0.0667.
        /// </summary>
        private const float MinimapEvery = 1f / 15f;
        private const float BottomLeftBlock = 160f;

        private Texture2D _minimap;
        private Color32[] _minimapPixels;
        private Texture2D _arrowTexture;
        private float _minimapAt;
        private bool _waypointShown;

        private bool _waypointOffRim;
        private Vector2 _waypointAt;
        private int _waypointMetres;
        private GUIStyle _compassLetter, _compassNorth, _northOnDot;

        private GUIStyle _mapLabel, _mapLabelShadow, _mapNone, _mapQuestion;

        private bool _minimapReady;
        private GUIStyle _mapHints, _mapHintsFrom;
        private GUIStyle _mazeCell, _mazeCellLit;
        private const string MazeArt = "Maze";
        private DralaRia.MiniGames.Maze.MazeGame.Step _mazeSeen;

        private float _mazeSeenAt;
        private const string MelodyArt = "Melody";

        private bool _melodyFlying;
        private const string DuelArt = "MemDuel";
        private const float DuelFlip = 0.26f;
        private DralaRia.MiniGames.MemDuel.MemDuelGame.Step _duelStep;
        private float _duelStepAt;
        private GUIStyle _mergeTile;
        private const string MergeArt = "Merge";

        private int _mergePairsSeen;
        private DralaRia.MiniGames.Merge.MergeGame.Step _mergeStep;
        private float _mergeStepAt;
        private bool _mergeAcross;

        private const float MergeSlideTime = 0.12f;

        public const int MinesModeTap = 100;
        private GUIStyle _minesNumber;
        private const string MinesArt = "Mines";
        private DralaRia.MiniGames.Mines.MinesGame.Step _minesStep;
        private float _minesStepAt;
        private bool[] _minesOpenSeen;
        private float[] _minesOpenedAt;
        private int _minesFlags;
        private bool _minesFlagMode;
        private float[] _minesFlaggedAt;
        private bool[] _minesFlagSeen;

        private GUIStyle _signText, _artButtonText;
        private bool _artCursorHidden;
        private int _artCursorFrame;

        private const string InteriorThemesResource = "ZenvovanContent/interior_themes";
        private InteriorThemeCatalog _cardThemes;
        private GUIStyle _tagLight;
        private Texture2D _cardDots, _starTexture, _cardGlow;

        private const int ConfettiCount = 70;

        private string _confettiFor;

        private float _confettiAt;

        private object _passedRunOf;
        private float _passedAt;
        private const float PassedMessageSeconds = 2f;

        private int _seenPressSerial;

        private NumberPictures _numberPictures;
        private const float ScoreWidth = 300f;

        private int _answerShown;

        private float _titleEnd;
        private GUIStyle _orderWord;

        private const float ObjectivesRefreshSeconds = 0.25f;

        private const float CardWidth = 540f, CardPad = 24f, CardDot = 22f, CardTextWidth = 440f;
        private const float CardPopSeconds = 0.55f;
        private string _objectivesTitle;
        private float _objectivesTitleHeight;
        private int _objectivesTotal;
        private string _objectivesPaused;
        private float _objectivesPausedHeight;

        private GUIStyle _cardTitle, _missionRibbon, _missionShade, _objectiveNow, _cardDone, _missionCount;

        public const int NonoModeTap = 100;
        private GUIStyle _nonoNumber;
        private const string NonoArt = "Nono";
        private DralaRia.MiniGames.Nono.NonoGame.Step _nonoStep;
        private float _nonoStepAt;
        private int _nonoPaintHeard;
        private int _nonoMistakesHeard;
        private int _nonoLinesHeard;
        private bool _nonoModeHeard;
        private const string OrbitArt = "Orbit";
        private DralaRia.MiniGames.Orbit.OrbitGame.Step _orbitStep;
        private float _orbitStepAt;
        private bool _orbitFlying;
        private int _orbitWay;
        private int _orbitMisses;
        private float _orbitPuffAt;
        private const string OrderArt = "Order";
        private DralaRia.MiniGames.Order.OrderGame.Step _orderStep;

        private float _orderStepAt;
        private int _orderTakenSeen;
        private Vector2 _orderFlyFrom;

        public const int PaddlesTapColumns = 30;
        private const string PaddlesArt = "Paddles";
        private DralaRia.MiniGames.Paddles.PaddlesGame.Step _padStep;
        private float _padStepAt;
        private float _padSpin;

        private bool _padMoving;

        private const string PaintArt = "Paint";
        private DralaRia.MiniGames.Painting.PaintGame.Step _paintStep;
        private float _paintStepAt;
        private const string PairsArt = "Pairs";
        private bool[] _pairsUpSeen;
        private bool[] _pairsMatchSeen;
        private float[] _pairsFlippedAt;
        private float[] _pairsMatchedAt;
        private DralaRia.MiniGames.Games.PairsGame.Step _pairsStep;
        private const string PantryArt = "Pantry";
        private float _pantryTurn;
        private float _pantryStepAt;

        private DralaRia.MiniGames.Pantry.PantryGame.Step _pantryStep;
        private const string PianoArt = "Piano";
        /// <summary>
        /// The five codes run consecutively from 1 to 5, and 1 is also the value of StandSellTap.
        /// </summary>
        public const int PiecesLeftTap = 1, PiecesTurnLeftTap = 2, PiecesDropTap = 3, PiecesTurnRightTap = 4, PiecesRightTap = 5;
        private const string PiecesArt = "Pieces";
        private DralaRia.MiniGames.Pieces.PiecesGame.Step _piecesStep;
        private float _piecesStepAt;

        private int _piecesTurn;

        private const string QuizArt = "Quiz";

        private GUIStyle _quizScreenText, _quizPillText, _quizBadgeText;

        private ChoiceGame _hostGame;
        private int _hostAnswered;
        private int _hostCorrect;
        private int _hostStreak;

        private DralaRia.MiniGames.Questions.ChoiceGame.Step _hostStep;

        private float _hostStepAt;
        private const float RaftView = 6.5f;
        private const string RaftArt = "Raft";
        private DralaRia.MiniGames.Raft.RaftGame.Step _raftStep;
        private float _raftStepAt;

        private int _raftBumpsSeen;
        private const string RhythmArt = "Rhythm";
        private int _rhyHits;
        private DralaRia.MiniGames.Games.RhythmGame.Phase _rhyPhase;
        private float _rhyPhaseAt;
        private const string RobotArt = "Robot";
        private DralaRia.MiniGames.Robot.RobotGame.Step _robotStep;
        private float _robotStepAt;
        private int _robotBlocks;
        private const string RopeArt = "Rope";
        private DralaRia.MiniGames.Rope.RopeGame.Step _ropeStep;
        private float _ropeStepAt;

        private float _ropeSpin;
        private float _ropeSpinSpeed;
        private const string SafeArt = "Safe";
        private DralaRia.MiniGames.Safe.SafeGame.Step _safeStep;
        private float _safeStepAt;

        private int _safeKeyedSeen;
        private GUIStyle _safeDigit;

        private int _safeShown;
        private GUIStyle _searchLetter;
        private const string SearchArt = "Search";
        private DralaRia.MiniGames.Search.SearchGame.Step _searchStep;
        private float _searchStepAt;
        private bool _searchMissing;
        private const string SequenceArt = "Sequence";
        private DralaRia.MiniGames.Games.SequenceGame.Step _seqStep;
        private float _seqStepAt;
        private const string ShopArt = "Shop";
        private DralaRia.MiniGames.Shop.ShopGame.Step _shopStep;
        private float _shopStepAt;

        private Texture2D _eyepieceMask;

        private bool _clockWasNight;

        private bool _clockKnown;
        private float _clockUntil;

        private GUIStyle _clockStyle;
        private const string SliceArt = "Slice";
        private const float FruitBodyY = 0.57f;
        private GUIStyle _sliceText;
        private object _sliceRound;
        private Vector2 _sliceMouse;

        private int _sliceKindNext;
        private DralaRia.MiniGames.Slice.SliceGame.Step _sliceStep;
        private float _sliceStepAt;
        private const string SlideArt = "Slide";
        private int _slideWetSeen;
        private bool _slideFullSeen;
        private const string SnakeArt = "Snake";
        private int _snakeEatenSeen;
        private Vector2 _snakeAteWhere;
        private DralaRia.MiniGames.Snake.SnakeGame.Step _snakeSeen;

        private float _snakeSeenAt;

        private const float SnakeLawnLeft = 0.2188f, SnakeLawnRight = 0.7822f;
        private const float SnakeLawnTop = 0.1115f, SnakeLawnBottom = 0.8915f;
        private const string SpeedMemArt = "SpeedMem";
        private bool _speedDressed;
        private GUIStyle _flashDigit;
        private GUIStyle _flashSmall;
        private GUIStyle _flashFix;
        private const string FlashDigArt = "FlashDig";
        private const string ColorShapesArt = "ColorShapes";
        private bool _shapesDressed;
        private const string MatrixArt = "Matrix";
        private bool _matrixDressed;

        private bool _matrixAnswered;
        private DralaRia.MiniGames.Games.MatrixMemoryGame.Step _matrixStep;
        private float _matrixStepAt;
        private const string SpotArt = "Spot";
        private DralaRia.MiniGames.Spot.SpotGame.Step _spotStep;
        private float _spotStepAt;
        private bool _spotLeft;

        private const string StaffArt = "Staff";
        private GUIStyle _staffInk;
        private DralaRia.MiniGames.Games.StaffNotesGame.Step _staffStep;

        /// <summary>
        /// StandSellTap shares the value 1 with PiecesLeftTap, while StandOfferTap sits ten above
        /// it.
        /// </summary>
        public const int StandSellTap = 1, StandOfferTap = 10;
        private const string StandArt = "Stand";
        private DralaRia.MiniGames.Stand.StandGame.Step _standStep;
        private float _standStepAt;
        private float _standBar;
        private int _standBought;
        private string _statusBelow;
        private DralaRia.MiniGames.Questions.ChoiceGame.Step _talkStep;

        private GUIStyle _talkText;

        private const int TalkReactions = 4;
        private GUIStyle _benchRow, _benchRowLit, _benchSide, _benchSideLit;
        private GUIStyle _tillInfo;
        private const string TillArt = "Till";
        private DralaRia.MiniGames.Till.TillGame.Step _tillStep;
        private float _tillStepAt;
        private int _tillTraySeen;

        private GUIStyle _bigDigit, _bigDigitSelected, _era, _eraSelected, _cardYear, _cardWord;
        public const int TowerDropTap = 20;
        private const string TowerArt = "Tower";
        private DralaRia.MiniGames.Tower.TowerGame.Step _towerStep;
        private float _towerStepAt;
        private float _towerSwing;
        private int _towerFallen;
        private const string TriosArt = "Trios";
        private DralaRia.MiniGames.Trios.TriosGame.Step _triosStep;
        private float _triosStepAt;
        private GUIStyle _wardrobeValue, _wardrobeValueLit, _wardrobeArrow, _wardrobeHint;
        private GUIStyle _whackText;
        private const string WhackArt = "Whack";
        private const float MoleDizzy = 0.16f, MoleSink = 0.5f;
        private object _whackRound;
        private DralaRia.MiniGames.Whack.WhackGame.Step _whackStep;
        private float _whackStepAt;

        /// <summary>
        /// Every string on the account form is fetched from this table by key. Get returns plain
        /// text, and Format fills the sent-to address into the sent message.
        /// </summary>
        private DralaRia.Content.LocalizationTable _text;
        private UiFonts _fonts;

        private const float ReferenceHeight = 1080f;

        private const float SplitTextBoost = 1.4f;

        private DialogueController _dialogue;

        private ToastFeed _toasts;

        /// <summary>
        /// DrawAccountForm reads Account from this field with no null check, so it has to be
        /// assigned before the form is drawn.
        /// </summary>
        private DralaRia.Game.Player.LocalPlayer _player;

        private bool _split, _upright;

        private const float ToastFadeIn = 0.25f, ToastFadeOut = .35f;

        private bool _touchText;
        private const float TouchTextBoost = 1.2f;
        private string _joinHint;
        private float _seeThrough;
        private Interactor _interactor;

        private PlayerHands _hands;
        /// <summary>
        /// The account form treats a null input as a gamepad and shows the pad hint. Only a
        /// non-null input that reports keyboard and mouse switches it to the keyboard hint.
        /// </summary>
        private LocalPlayerInput _input;
        private MissionTracker _missions;

        private string _shownMission;
        private bool _helpAsked;

        private float _coinsUntil;
        private float _helpAutoHideAt;
        private float _helpShownAt;
        private GUIStyle _round, _roundSmall, _prompt, _chip, _toast, _title, _body, _small, _footer, _tag;
        private GUIStyle _choice, _choiceSelected, _objective, _missionTitle, _resultTitle;
        private Texture2D _roundTexture, _roundSmallTexture, _circleTexture;
        private const float LineHeight = 150f;
        private GUIStyle _pillFit, _pillFitOf;

        private bool _smallPcText;

        /// <summary>
        /// Draws the whole account form into an area of the given width and height. On a 1920 by
        /// 1080 area the panel is 1200 wide at x 360. A non-typing step is 400 high, with its top
        /// at (1080 - 400) / 2 = 340, and the title tab then sits at x 390, y 312. The method keeps
        /// no state of its own: every value comes from the form and the sizes passed in, so calling
        /// it on every GUI pass redraws whatever step the form is on.
        /// </summary>
        private void DrawAccountForm(float width, float height) {
            // Called at the top of every draw, before any form style such as _formText, _formKey
            // or _footer is read.
            EnsureFeedbackStyles();
            // The form is read fresh on each call, so a step change made by the form shows on the
            // next draw without any reset here.
            AccountForm form = _player.Account;
            // Only the Email step counts as typing. This one flag sets the panel height, whether a
            // footer message can appear, and which hint key is shown.
            bool typing = form.Current == AccountForm.Step.Email;
            // The panel is at most 1200 wide and keeps 30 on each side; on a screen narrower than
            // 60 the width goes negative.
            float panelWidth = Mathf.Min(1200f, width - 60f);
            // Panel height grows with the keyboard only while typing: 246 for title, prompt and
            // field, 50 per key row, 80 for the footer. With 4 rows that is 246 + 200 + 80 = 526;
            // every other step uses a fixed 400.
            float panelHeight = typing ? 246f + AccountForm.Keys.Length * 50f + 80f : 400f;
            // The panel is centred, but its top never rises above 40, so on a short screen a tall
            // keyboard panel runs off the bottom instead of off the top.
            Rect rect = new(width / 2f - panelWidth / 2f, Mathf.Max(40f, (height - panelHeight) / 2f), panelWidth, panelHeight);
            // Drawn first so the tab, body text, buttons and footer painted after it land on top
            // of it.
            Panel(rect, Ink, true);
            // The same localized title is measured for the tab width and then drawn inside the
            // tab, so the two always match.
            string title = _text.Get("account.form.title");
            // The title tab sits 28 above the panel so it straddles the top edge. Its width is the
            // measured title plus 56 of padding, so longer translations widen the tab.
            Rect tab = new(rect.x + 30f, rect.y - 28f, _tag.CalcSize(new GUIContent(title)).x + 56f, 56f);
            // The tab is drawn after the panel so it paints over the panel's top border.
            Panel(tab, SaveBlue, false);
            // The label uses _tag, the style it was measured with, so the text fits within the tab
            // with the 56 of padding around it.
            FormLabel(tab, title, _tag);
            // The body is inset 36 on each side and starts 46 below the panel top. On a 1200-wide
            // panel it is 1128 wide and ends 156 below the top, above the buttons placed at 190 or
            // 230 and the footer pinned to the bottom.
            Rect body = new(rect.x + 36f, rect.y + 46f, rect.width - 72f, 110f);
            // Any step not listed, including failure, falls through to default, which shows the
            // failure text and a single OK button.
            switch (form.Current) {
                // The age step offers three choices. The highlighted one is the form's Column used
                // as an index into this three-item list.
                case AccountForm.Step.Age:
                    FormLabel(body, _text.Get("account.form.why"), _formText);
                    // These buttons start 190 below the panel top, 34 under the bottom edge of the
                    // body.
                    DrawAccountButtons(rect, rect.y + 190f, new[] {
                        "account.form.over14",
                        "account.form.under14",
                        "account.form.later",
                    }, form.Column);
                    break;
                // The 50 passed as the row pitch matches the 50 per key row counted in the panel
                // height above. If one changes without the other, the keyboard overruns the footer
                // or leaves an empty band above it.
                case AccountForm.Step.Email:
                    DrawAccountEmail(rect, body, form, 50f);
                    break;
                // The sending step draws text only, with no buttons, so nothing on the panel can
                // be tapped until the form moves on.
                case AccountForm.Step.Sending:
                    FormLabel(body, _text.Get("account.form.sending"), _formText);
                    break;
                // The sent step places its single OK button 230 below the panel top, 40 lower than
                // the age buttons.
                case AccountForm.Step.Sent:
                    // The address shown comes from SentTo, or from the typed Email when SentTo is
                    // null. The text key depends on whether the sign-up was for an over-14 player
                    // or for a parent.
                    FormLabel(body, _text.Format(form.Over14 ? "account.form.sent_self" : "account.form.sent_parent", form.SentTo ?? form.Email), _formText);
                    // Only the Age step passes the form's Column as the highlighted button; the
                    // single-button steps always highlight index 0.
                    DrawAccountButtons(rect, rect.y + 230f, new[] { "account.form.ok" }, 0);
                    break;
                default:
                    // When no FailureKey is set, the offline message is shown.
                    FormLabel(body, _text.Get(form.FailureKey ?? "account.form.offline"), _formText);
                    // This is the same single OK button at the same height as on the sent step, so
                    // both result screens line up.
                    DrawAccountButtons(rect, rect.y + 230f, new[] { "account.form.ok" }, 0);
                    break;
            }
            // The footer line appears only on the Age and Email steps; the sending and result
            // steps have none.
            if (form.Current == AccountForm.Step.Age || typing) {
                // A fresh style copy is made each call so that setting the red message colour
                // never changes the shared _footer style.
                GUIStyle footer = new(_footer) { wordWrap = true, alignment = TextAnchor.MiddleCenter };
                // A message shows only while typing, only when a key is set, and only until
                // MessageUntil. MessageUntil is compared to Time.time, which is scaled, so pausing
                // time with timeScale also holds the message up.
                string message = typing && form.MessageKey != null && Time.time < form.MessageUntil
                               ? _text.Get(form.MessageKey)
                               : null;
                // The red colour only applies to the transient message; the hint text keeps the
                // footer's normal colour.
                if (message != null)
                    footer.normal.textColor = MailRed;
                // Without an input component the pad hint is shown.
                bool keyboard = _input != null && _input.UsesKeyboardMouse;
                // The footer appears only on the Age and Email steps, and outside typing only Age
                // remains. So the private-notice key is what the Age step's footer shows, and the
                // keyboard or pad hint belongs to the Email step.
                string hint = typing
                            ? (keyboard ? "account.form.hint_keyboard" : "account.form.hint_pad")
                            : "account.form.private";
                // The footer is pinned 62 above the panel bottom, so it stays put whatever the
                // panel height is.
                FormLabel(new Rect(rect.x + 36f, rect.yMax - 62f, rect.width - 72f, 52f), message ?? _text.Get(hint), footer);
            }
        }

        /// <summary>
        /// Lays out the email step from top to bottom: a 52-high question, the address field 64
        /// below the body top, and then the keyboard 20 below the field. With the body starting 46
        /// below the panel top, the field spans 110 to 172 and the keys start at 192. With n rows
        /// at a pitch of 50, the keys end at 186 + 50n. That leaves 78 above the footer, which
        /// starts at 264 + 50n in a panel that is 326 + 50n high.
        /// </summary>
        private void DrawAccountEmail(Rect rect, Rect body, AccountForm form, float keyRow) {
            // The question wording follows Over14, the same flag that picks the sent message, so
            // the question and the later confirmation agree on whose address is being entered.
            FormLabel(new Rect(body.x, body.y, body.width, 52f), _text.Get(form.Over14 ? "account.form.ask_self" : "account.form.ask_parent"), _formText);
            // The field starts 64 below the body top, leaving 12 under the 52-high question, and
            // is 62 high.
            Rect field = new(body.x, body.y + 64f, body.width, 62f);
            // An 8 percent white fill marks the field area behind the text.
            Panel(field, new Color(1f, 1f, 1f, 0.08f), false);
            // The text is inset 18 at the sides and 8 at the top and bottom. On a 1128-wide field
            // that gives a 1092 by 46 text area.
            Rect text = new(field.x + 18f, field.y + 8f, field.width - 36f, field.height - 16f);
            // An empty or null address shows the placeholder with no caret.
            if (string.IsNullOrEmpty(form.Email)) {
                // The placeholder uses its own style, so it reads differently from a typed
                // address.
                FormLabel(text, _text.Get("account.form.placeholder"), _formPlaceholder);
            }
            else {
                // The caret blinks once per second, shown for 0.55 s of each second. It uses
                // unscaled time so it keeps blinking when game time is paused.
                bool cursor = Mathf.Repeat(Time.unscaledTime, 1f) < 0.55f;
                // A space stands in for the hidden caret so the text width does not jump on each
                // blink.
                FormLabel(text, form.Email + (cursor ? "|" : " "), _formText);
            }
            // The keys start 20 below the field bottom, which is 192 below the panel top when the
            // body starts at 46.
            float keysTop = field.yMax + 20f;
            // Keys is a jagged array with one string array per row. Rows may hold different
            // numbers of keys, so each row is measured and centred on its own.
            for (int r = 0; r < AccountForm.Keys.Length; r++) {
                string[] keys = AccountForm.Keys[r];
                // The width and label arrays are created afresh for every row on every draw.
                float[] widths = new float[keys.Length];
                // The labels are computed once per row so that measuring the width and drawing the
                // key use the same text.
                string[] names = new string[keys.Length];
                // The total adds up each key's width plus 6 per key. It is fully measured before
                // any key is drawn, so the row can be centred.
                float total = 0f;
                for (int c = 0; c < keys.Length; c++) {
                    // Display labels come from AccountKeyLabel, so a control key can show a word
                    // while its tap still sends the raw character.
                    names[c] = AccountKeyLabel(keys[c]);
                    // Single-character keys get a fixed width of 54. The newline, escape and
                    // backspace keys are one character long but are control keys, so they are
                    // excluded here and sized by their label instead, at least 129.6 wide.
                    widths[c] = keys[c].Length == 1 && keys[c] != "\n" && keys[c] != "\x1b" && keys[c] != "\b"
                        ? 54f
                        : Mathf.Max(129.6f, _formKey.CalcSize(new GUIContent(names[c])).x + 30f);
                    // Each key reserves 6 of gap after it, so the row total includes a trailing
                    // gap. That trailing gap shifts the centred row left by 3.
                    total += widths[c] + 6f;
                }
                // Each row is centred on its own, so rows with different key counts line up on the
                // panel centre, not on a shared left edge.
                float x = rect.center.x - total / 2f;
                // The second pass walks the same widths, so x advances exactly as the total was
                // summed. For example, a row of ten single-character keys gives a total of 10 × 60
                // = 600, so x starts 300 left of the centre and the last key ends at centre + 294.
                for (int c = 0; c < keys.Length; c++) {
                    // Rows are spaced keyRow apart, and each key is 6 shorter than that, which
                    // leaves the vertical gap between rows.
                    Rect slot = new(x, keysTop + r * keyRow, widths[c], keyRow - 6f);
                    // Selection is tracked by row and column in the form, so keyboard or pad
                    // navigation and the drawn highlight must index the same Keys layout.
                    bool sel = form.Row == r && form.Column == c;
                    // The newline key, which confirms the entry, is tinted with the Done colour;
                    // every other key uses the same faint white.
                    Color ink = keys[c] == "\n" ? new Color(Done.r, Done.g, Done.b, 0.35f)
                              : new Color(1f, 1f, 1f, 0.12f);
                    // The selected key is painted in Sun and passes true as Panel's last argument,
                    // as the main panel does; all other keys pass false.
                    Panel(slot, sel ? Sun : ink, sel);
                    // The label style switches together with the fill, so the lit key style is
                    // only ever drawn over Sun.
                    FormLabel(slot, names[c], sel ? _formKeyLit : _formKey);
                    // The tap sends the raw key string, not its display label, so control keys
                    // arrive as their control characters.
                    Tap(slot, new TapAction { Text = keys[c] });
                    // Each step adds the same 6 gap that the total counted, which keeps the keys
                    // evenly spaced and the row centred as measured.
                    x += widths[c] + 6f;
                }
            }
        }
    }
}
