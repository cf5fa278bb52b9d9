/*
 * Gathers the fixed look of the heads-up display into one part of the partial GreyboxHud
 * component: Color values, lists of picture names, outline points and simple layered scenes. Every
 * member is static readonly, so one copy is shared by all GreyboxHud instances. That copy is built
 * once, when the type is first used, in the order the fields appear. Many groups are parallel
 * arrays of equal length whose entries line up by index, such as six brick colours against six
 * brick pictures. No method is declared here; the data takes effect only where other members of
 * the class read it.
 */
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>
        /// Colours built from three values take Unity's default alpha of 1, so they draw fully
        /// opaque. The fields given a fourth value, such as ReadingFaint, Rubber or Shadow, are the
        /// translucent ones.
        /// </summary>
        private static readonly Color SaveBlue = new Color(0.36f, 0.62f, 1.00f);

        private static readonly Color ArcheryGrass = new Color(0.36f, 0.62f, 0.38f);
        private static readonly Color ArcheryWood = new Color(0.55f, 0.36f, 0.20f);
        private static readonly Color AreaPaper = new Color(0.97f, 0.95f, 0.88f);
        private static readonly Color AreaBrush = new Color(0.36f, 0.62f, 0.98f);
        private static readonly Color AreaStain = new Color(0.25f, 0.20f, 0.22f);

        private static readonly Color BellsBeam = new Color(0.50f, 0.32f, 0.18f);

        /// <summary>
        /// Three picture names, kept apart from the six in CatchFish, though fish_orange and
        /// fish_green appear in both lists.
        /// </summary>
        private static readonly string[] BigFishColours =
            { "fish_orange", "fish_purple", "fish_green" };
        /// <summary>
        /// Six colours that line up by index with the six names in BrickPictures, from red at 0 to
        /// purple at 5. A static readonly array only fixes the reference: an element can still be
        /// overwritten, and the change would be seen by every instance.
        /// </summary>
        private static readonly Color[] BrickColors =
        {
            new Color(0.93f, 0.42f, 0.36f), new Color(0.96f, 0.66f, 0.26f),
            new Color(0.98f, 0.85f, 0.35f), new Color(0.50f, 0.78f, 0.45f),
            new Color(0.40f, 0.68f, 0.92f), new Color(0.68f, 0.52f, 0.88f),
        };
        /// <summary>
        /// Picture names in the same red-to-purple order as BrickColors and BrickColours, six
        /// entries in each.
        /// </summary>
        private static readonly string[] BrickPictures =
            { "brick_red", "brick_orange", "brick_yellow",
              "brick_green", "brick_blue", "brick_purple" };

        /// <summary>
        /// A second six-entry brick palette, separate from BrickColors above and holding different
        /// values. The two names differ only in spelling, so check which one a caller reads before
        /// retuning either.
        /// </summary>
        private static readonly Color[] BrickColours = new Color[]
        {
            new Color(0.90f, 0.30f, 0.25f), new Color(1.00f, 0.60f, 0.20f),
            new Color(1.00f, 0.85f, 0.25f), new Color(0.35f, 0.75f, 0.35f),
            new Color(0.30f, 0.55f, 0.95f), new Color(0.65f, 0.40f, 0.85f),
        };

        private static readonly Color BubbleStage = new Color(0.20f, 0.16f, 0.32f);
        private static readonly Color BubbleCurtain = new Color(0.62f, 0.16f, 0.20f);
        private static readonly Color BubbleSkin = new Color(0.96f, 0.97f, 1.00f);

        private static readonly Color ZennebexBlue = new Color(0.22f, 0.36f, 0.72f);
        private static readonly Color ZennebexTeal = new Color(0.16f, 0.56f, 0.58f);
        /// <summary>
        /// Same value as Wrong. The two are separate fields, so retuning one leaves the other as it
        /// is.
        /// </summary>
        private static readonly Color ZennebexMiss = new Color(0.95f, 0.35f, 0.35f);
        private static readonly Color ZennebexCell = new Color(0.94f, 0.95f, 0.98f);
        private static readonly Color ZennebexInk = new Color(0.10f, 0.12f, 0.20f);
        private static readonly Color ReadingEnglish = new Color(0.25f, 0.45f, 0.85f);
        private static readonly Color ReadingSpanish = new Color(0.85f, 0.35f, 0.30f);
        private static readonly Color ReadingFaint = new Color(1f, 1f, 1f, 0.10f);

        private static readonly Color PierWater = new Color(0.16f, 0.50f, 0.82f);
        private static readonly Color PierDeep = new Color(0.10f, 0.38f, 0.70f);
        /// <summary>
        /// Six fish colours, the same count as the six picture names in CatchFish below, which run
        /// orange, yellow, blue, pink, green and lavender.
        /// </summary>
        private static readonly Color[] FishColors =
        {
            new Color(1.00f, 0.60f, 0.25f), new Color(0.98f, 0.82f, 0.30f),
            new Color(0.55f, 0.85f, 0.95f), new Color(0.98f, 0.55f, 0.65f),
            new Color(0.65f, 0.90f, 0.55f), new Color(0.80f, 0.70f, 0.98f),
        };

        private static readonly Color SkyHigh = new Color(0.36f, 0.62f, 0.95f);
        private static readonly Color SkyLow = new Color(0.62f, 0.82f, 0.98f);

        private static readonly string[] CatchFish =
        {
            "fish_orange", "fish_yellow", "fish_blue",
            "fish_pink", "fish_green", "fish_lavender",
        };
        /// <summary>
        /// Rect takes x, y, width and height, here as fractions between 0 and 1. The oval spans x
        /// 0.30 to 0.741 and y 0.342 to 0.798, so it lies wholly inside the unit square.
        /// </summary>
        private static readonly Rect FishOval = new Rect(0.30f, 0.342f, 0.441f, 0.456f);

        /// <summary>
        /// Four gem colours that line up by index with the four letters in CaveLetter and the four
        /// picture names in CaveGems. Adding a gem keeps the indices matched only if all three
        /// arrays grow together. The first three values here are the same as the three in
        /// PaddlesInk.
        /// </summary>
        private static readonly Color[] CaveGem =
        {
            new Color(0.38f, 0.68f, 0.98f), new Color(0.98f, 0.76f, 0.30f),
            new Color(0.96f, 0.50f, 0.72f), new Color(0.50f, 0.86f, 0.56f),
        };
        private static readonly string[] CaveLetter = { "A", "B", "C", "D" };
        private static readonly Color CaveRock = new Color(0.16f, 0.13f, 0.14f);
        private static readonly Color CaveFloor = new Color(0.36f, 0.31f, 0.30f);
        private static readonly Color CaveDragon = new Color(0.90f, 0.30f, 0.24f);
        private static readonly Color CaveExplorer = new Color(0.97f, 0.90f, 0.72f);
        private static readonly string[] CaveGems =
            { "gem_blue", "gem_yellow", "gem_red", "gem_green" };
        private static readonly Color ChallengeColor = new Color(0.95f, 0.70f, 0.10f);
        /// <summary>
        /// Four bin names ordered red, blue, green, yellow, the same order as the first four
        /// TokenColors.
        /// </summary>
        private static readonly string[] ChoiceBins =
            { "bin_red", "bin_blue", "bin_green", "bin_yellow" };
        /// <summary>
        /// Nine token colours, ending in a grey. The first eight are the same values as the first
        /// eight of ShapeColors, but the arrays are separate, so changing one leaves the other
        /// untouched.
        /// </summary>
        private static readonly Color[] TokenColors = new Color[]
        {
            new Color(0.95f, 0.30f, 0.30f), new Color(0.30f, 0.52f, 1.00f),
            new Color(0.30f, 0.82f, 0.40f), new Color(1.00f, 0.85f, 0.20f),
            new Color(0.66f, 0.42f, 0.95f), new Color(1.00f, 0.58f, 0.20f),
            new Color(1.00f, 0.55f, 0.78f), new Color(0.30f, 0.86f, 0.92f),
            new Color(0.60f, 0.62f, 0.68f),
        };

        /// <summary>
        /// Same value as ReadingFaint: white at 10 percent alpha, which only lightly tints what
        /// lies beneath.
        /// </summary>
        private static readonly Color Cell = new Color(1f, 1f, 1f, 0.10f);
        private static readonly Color CellInk = new Color(0.10f, 0.11f, 0.20f);

        private static readonly Color BoardLight = new Color(0.93f, 0.93f, 0.96f);
        private static readonly Color BoardDark = new Color(0.60f, 0.64f, 0.72f);

        /// <summary>
        /// Same value as BubbleStage, held in its own field.
        /// </summary>
        private static readonly Color ClockNumbers = new Color(0.20f, 0.16f, 0.32f);

        private static readonly Color CodeElsewhere = new Color(0.98f, 0.80f, 0.30f);
        private static readonly Color CodeAbsent = new Color(0.62f, 0.64f, 0.70f);
        /// <summary>
        /// CodePlain holds the same value as HiddenBlank and NonoPaper. The three are separate
        /// fields, so each can be changed alone.
        /// </summary>
        private static readonly Color CodePlain = new Color(0.93f, 0.91f, 0.84f);

        private static readonly Color Tarmac = new Color(0.20f, 0.21f, 0.25f);
        private static readonly Color Pavement = new Color(0.62f, 0.64f, 0.68f);
        /// <summary>
        /// Five car colours against four car picture names in CrossCars, so the two arrays do not
        /// share a length. Index 4 is valid here but not in CrossCars.
        /// </summary>
        private static readonly Color[] CarColors = new Color[]
        {
            new Color(0.90f, 0.30f, 0.28f), new Color(0.25f, 0.55f, 0.90f),
            new Color(0.98f, 0.78f, 0.25f), new Color(0.40f, 0.75f, 0.45f),
            new Color(0.75f, 0.50f, 0.90f),
        };
        private static readonly string[] CrossCars = new string[]
            { "car_red", "car_blue", "car_yellow", "car_green" };

        private static readonly Color DrumWood = new Color(0.72f, 0.36f, 0.20f);
        private static readonly Color DrumSkin = new Color(0.97f, 0.92f, 0.80f);
        private static readonly Color DrumBell = new Color(0.98f, 0.80f, 0.20f);
        private static readonly Color DrumBellDark = new Color(0.80f, 0.58f, 0.10f);

        private static readonly string[] FallBlocks =
            { "block_red", "block_orange", "block_yellow",
              "block_green", "block_blue", "block_purple" };

        private static readonly Color MailRed = new Color(0.95f, 0.42f, 0.32f);
        private static readonly Color FlapSky = new Color(0.45f, 0.72f, 0.93f);
        private static readonly Color FlapWallColor = new Color(0.30f, 0.55f, 0.32f);

        /// <summary>
        /// Seven ink colours paired by index with FlowDots below.
        /// </summary>
        private static readonly Color[] FlowInk = new Color[]
        {
            new Color(0.90f, 0.22f, 0.20f), new Color(0.20f, 0.45f, 0.95f),
            new Color(0.20f, 0.70f, 0.30f), new Color(0.98f, 0.82f, 0.15f),
            new Color(0.95f, 0.50f, 0.10f), new Color(0.65f, 0.30f, 0.85f),
            new Color(0.15f, 0.75f, 0.80f),
        };
        /// <summary>
        /// Picture names by the same index as FlowInk. Entries 4 and 6 are null, so a lookup at
        /// either index gets no name while FlowInk still gives a colour there.
        /// </summary>
        private static readonly string[] FlowDots =
        {
            "dot_red", "dot_blue", "dot_green", "dot_yellow",
            null, "dot_purple", null,
        };
        /// <summary>
        /// Near-black at 0.96 alpha, so a little of what lies behind still shows through.
        /// </summary>
        private static readonly Color Rubber = new Color(0.12f, 0.12f, 0.15f, 0.96f);

        private static readonly Color Rail = new Color(0.62f, 0.66f, 0.74f);
        private static readonly Color RailDark = new Color(0.36f, 0.39f, 0.46f);
        private static readonly Color Wood = new Color(0.96f, 0.80f, 0.52f);
        private static readonly Color WoodDark = new Color(0.72f, 0.52f, 0.30f);

        private static readonly Color FrogWater = new Color(0.12f, 0.30f, 0.48f, 0.97f);
        private static readonly Color FrogPad = new Color(0.30f, 0.66f, 0.30f);
        private static readonly Color FrogPadDark = new Color(0.20f, 0.42f, 0.24f);
        private static readonly Color FrogSkin = new Color(0.56f, 0.86f, 0.30f);

        /// <summary>
        /// Each tone here has a darker partner, Verge with VergeDark and Asphalt with AsphaltDark,
        /// and the dark one is lower in every channel.
        /// </summary>
        private static readonly Color Verge = new Color(0.36f, 0.72f, 0.36f);
        private static readonly Color VergeDark = new Color(0.27f, 0.58f, 0.30f);
        private static readonly Color Asphalt = new Color(0.32f, 0.34f, 0.40f);
        private static readonly Color AsphaltDark = new Color(0.27f, 0.29f, 0.35f);

        private static readonly Color Skin = new Color(1.00f, 0.82f, 0.66f);
        private static readonly Color Shirt = new Color(0.98f, 0.45f, 0.30f);

        private static readonly Color GlideSky = new Color(0.36f, 0.62f, 0.88f);
        private static readonly Color GlideGrass = new Color(0.30f, 0.60f, 0.34f);
        private static readonly Color GlideFrog = new Color(0.36f, 0.76f, 0.30f);

        private static readonly Color HawkinsLilac = new Color(0.62f, 0.52f, 0.95f);
        private static readonly Color HawkinsSea = new Color(0.36f, 0.78f, 0.82f);

        private static readonly Color HiddenGreen = new Color(0.25f, 0.68f, 0.35f);
        private static readonly Color HiddenYellow = new Color(0.93f, 0.75f, 0.20f);
        private static readonly Color HiddenGrey = new Color(0.45f, 0.47f, 0.52f);
        private static readonly Color HiddenBlank = new Color(0.93f, 0.91f, 0.84f);

        private static readonly Color HopSky = new Color(0.56f, 0.80f, 0.95f);
        private static readonly Color HopBody = new Color(0.45f, 0.78f, 0.40f);

        private static readonly Color JugGlass = new Color(0.86f, 0.93f, 0.98f, 0.95f);
        private static readonly Color JugWater = new Color(0.25f, 0.60f, 0.98f);
        private static readonly Color JugMetal = new Color(0.72f, 0.75f, 0.80f);

        private static readonly Color LandPath = new Color(0.78f, 0.70f, 0.52f);
        private static readonly Color LandGrass = new Color(0.20f, 0.40f, 0.26f);
        private static readonly Color LandWon = new Color(0.24f, 0.36f, 0.62f);
        private static readonly Color LandGold = new Color(0.98f, 0.82f, 0.30f);

        private static readonly Color PandaWhite = new Color(0.97f, 0.97f, 0.95f);
        private static readonly Color PandaBlack = new Color(0.13f, 0.13f, 0.17f);

        private static readonly Color LightBox = new Color(0.12f, 0.13f, 0.18f, 0.96f);
        private static readonly Color LampOff = new Color(0.22f, 0.23f, 0.30f);
        private static readonly Color ChalkInk = new Color(0.97f, 0.97f, 0.90f);

        private static readonly Color MagnetTable = new Color(0.20f, 0.34f, 0.30f);
        private static readonly Color Ring = new Color(1.00f, 0.60f, 0.12f);
        private static readonly Color CompassRed = new Color(0.95f, 0.25f, 0.20f);
        private static readonly Color GiverGold = new Color(1.00f, 0.82f, 0.20f);

        private static readonly Color MazeGround = new Color(0.16f, 0.20f, 0.30f);
        private static readonly Color MazeRoom = new Color(0.96f, 0.95f, 0.88f);
        private static readonly Color MazeDark = new Color(0.30f, 0.34f, 0.46f);
        private static readonly Color MazeWay = new Color(0.55f, 0.60f, 0.72f);

        private static readonly Color MelodySky = new Color(0.45f, 0.72f, 0.95f);
        private static readonly Color MelodyCloud = new Color(0.98f, 0.99f, 1.00f);
        private static readonly Color MelodyBird = new Color(0.95f, 0.35f, 0.30f);
        private static readonly Color MelodyBeak = new Color(0.98f, 0.62f, 0.12f);
        private static readonly Color MelodyArrow = new Color(0.16f, 0.30f, 0.55f);

        private static readonly Color DuelMine = new Color(0.20f, 0.42f, 0.80f);
        private static readonly Color DuelFox = new Color(0.85f, 0.45f, 0.20f);

        /// <summary>
        /// Six tile colours matched by index with the six picture names in MergeJellies. They run
        /// yellow, orange, green, blue, lavender and pink in both arrays.
        /// </summary>
        private static readonly Color[] MergeTiles = new Color[]
        {
            new Color(0.99f, 0.86f, 0.50f), new Color(0.98f, 0.70f, 0.45f),
            new Color(0.72f, 0.88f, 0.56f), new Color(0.56f, 0.82f, 0.93f),
            new Color(0.83f, 0.72f, 0.95f), new Color(0.98f, 0.68f, 0.76f),
        };
        private static readonly string[] MergeJellies =
            { "tile_yellow", "tile_orange", "tile_green",
              "tile_blue", "tile_lavender", "tile_pink" };

        /// <summary>
        /// Eight ink colours at indices 0 to 7, the last two being a near-black and a mid grey.
        /// </summary>
        private static readonly Color[] MinesInk = new Color[]
        {
            new Color(0.15f, 0.35f, 0.85f), new Color(0.10f, 0.50f, 0.20f),
            new Color(0.85f, 0.20f, 0.20f), new Color(0.35f, 0.15f, 0.60f),
            new Color(0.55f, 0.20f, 0.10f), new Color(0.10f, 0.50f, 0.55f),
            new Color(0.15f, 0.15f, 0.15f), new Color(0.40f, 0.40f, 0.40f),
        };

        private static readonly Color SignWood = new Color(0.55f, 0.32f, 0.17f);
        private static readonly Color SignPaper = new Color(1.00f, 0.97f, 0.90f);
        private static readonly Color SignInk = new Color(0.27f, 0.15f, 0.10f);

        /// <summary>
        /// Four pad colours in the same red, green, blue, yellow order as the four names in
        /// SequencePads.
        /// </summary>
        private static readonly Color[] PadColors = new Color[]
        {
            new Color(1.00f, 0.36f, 0.38f), new Color(0.36f, 0.88f, 0.46f),
            new Color(0.38f, 0.62f, 1.00f), new Color(1.00f, 0.82f, 0.28f),
        };

        private static readonly Color Tile = new Color(0.20f, 0.22f, 0.33f);
        private static readonly Color Wire = new Color(0.58f, 0.62f, 0.76f);
        private static readonly Color Current = new Color(1.00f, 0.86f, 0.30f);

        /// <summary>
        /// Twelve distinct card colours at indices 0 to 11. CardBack below is a separate field, not
        /// one of the twelve.
        /// </summary>
        private static readonly Color[] CardColors = new Color[]
        {
            new Color(1.00f, 0.36f, 0.38f), new Color(0.36f, 0.82f, 0.46f),
            new Color(0.38f, 0.60f, 1.00f), new Color(1.00f, 0.80f, 0.25f),
            new Color(0.75f, 0.45f, 1.00f), new Color(1.00f, 0.55f, 0.20f),
            new Color(0.25f, 0.85f, 0.85f), new Color(1.00f, 0.50f, 0.80f),
            new Color(0.55f, 0.35f, 0.20f), new Color(0.60f, 0.65f, 0.75f),
            new Color(0.60f, 0.90f, 0.20f), new Color(0.15f, 0.20f, 0.45f),
        };
        private static readonly Color CardBack = new Color(0.36f, 0.32f, 0.72f);

        private static readonly Color SlideTile = new Color(0.62f, 0.45f, 0.30f);

        private static readonly Color Pipe = new Color(0.78f, 0.80f, 0.86f);
        private static readonly Color Water = new Color(0.30f, 0.70f, 1.00f);

        private static readonly Color CursorCard = new Color(1.00f, 0.96f, 0.78f);
        private static readonly Color CardInk = new Color(0.17f, 0.10f, 0.36f, 0.94f);
        private static readonly Color Ribbon = new Color(1.00f, 0.46f, 0.24f);

        private static readonly Color TitleShadow = new Color(0.05f, 0.02f, 0.15f, 0.85f);
        private static readonly Color Copper = new Color(0.80f, 0.48f, 0.28f);
        private static readonly Color Brass = new Color(0.95f, 0.78f, 0.30f);
        private static readonly Color Silver = new Color(0.82f, 0.84f, 0.88f);

        private static readonly Color Wrong = new Color(0.95f, 0.35f, 0.35f);
        private static readonly Color Paper = new Color(0.98f, 0.96f, 0.90f);
        private static readonly Color StaffInk = new Color(0.12f, 0.12f, 0.18f);

        // The clefs, drawn as points. Each pair of values is an x then a y.
        private static readonly float[] TrebleClef =
        {
            31f, 62f, 25f, 62f, 23f, 54f, 29f, 51f, 37f, 48f, 42f, 58f,
            37f, 65f, 32f, 72f, 20f, 70f, 18f, 60f, 16f, 50f, 24f, 43f,
            30f, 36f, 36f, 29f, 39f, 20f, 35f, 9f, 29f, 13f, 27f, 22f,
            28f, 32f, 30f, 49f, 32f, 65f, 34f, 82f, 35f, 90f, 30f, 94f,
            25f, 92f, 21f, 90f, 22f, 85f, 26f, 85f,
        };

        /// <summary>
        /// Both clef arrays hold an even count, so every x has its y. TrebleClef has 56 values,
        /// which is 28 points with x from 16 to 42 and y from 9 to 94. BassClef has 20 values,
        /// which is 10 points with x from 20 to 52 and y from 14 to 66. Dropping or adding one
        /// value would shift every later pair.
        /// </summary>
        private static readonly float[] BassClef =
        {
            22f, 30f, 21f, 20f, 30f, 14f, 38f, 14f, 48f, 14f, 52f, 22f,
            52f, 30f, 52f, 46f, 38f, 58f, 20f, 66f,
        };

        private static readonly Color NonoPaper = new Color(0.93f, 0.91f, 0.84f);
        private static readonly Color NonoPaint = new Color(0.16f, 0.40f, 0.82f);

        private static readonly Color OrbitSky = new Color(0.07f, 0.08f, 0.17f);

        /// <summary>
        /// Three colours, blue, yellow and pink, lined up by index with the three names in
        /// PaddlesGoals.
        /// </summary>
        private static readonly Color[] PaddlesInk = new Color[]
        {
            new Color(0.38f, 0.68f, 0.98f), new Color(0.98f, 0.76f, 0.30f),
            new Color(0.96f, 0.50f, 0.72f),
        };
        private static readonly string[] PaddlesGoals =
            { "goal_blue", "goal_yellow", "goal_pink" };

        private static readonly Color PaintPaper = new Color(0.97f, 0.96f, 0.92f);

        // The painting scenes. Each scene is a list of layers painted back to
        // front; each shape is a kind (0 rectangle, 1 oval) then x, y, width
        // and height in 160 by 100 units, y down.
        private static readonly float[][][][] PaintScenes = new float[][][][]
        {
            new[]
            {
                new[] { new[] { 0f, 0, 0, 160, 62 } },
                new[] { new[] { 0f, 0, 62, 160, 38 } },
                new[] { new[] { 1f, 118, 8, 26, 26 } },
                new[] { new[] { 0f, 48, 46, 54, 36 } },
                new[] { new[] { 0f, 44, 38, 62, 9 }, new[] { 0f, 54, 30, 42, 9 }, new[] { 0f, 64, 22, 22, 9 } },
                new[] { new[] { 0f, 68, 60, 14, 22 } },
            },
            new[]
            {
                new[] { new[] { 0f, 0, 0, 160, 60 } },
                new[] { new[] { 0f, 0, 60, 160, 40 } },
                new[] { new[] { 1f, 18, 8, 26, 26 } },
                new[] { new[] { 0f, 84, 14, 4, 46 }, new[] { 0f, 46, 58, 68, 8 }, new[] { 0f, 52, 66, 56, 8 } },
                new[] { new[] { 0f, 56, 44, 26, 12 }, new[] { 0f, 64, 32, 18, 12 }, new[] { 0f, 72, 20, 10, 12 } },
                new[] { new[] { 0f, 88, 14, 18, 11 } },
            },
            new[]
            {
                new[] { new[] { 0f, 0, 0, 160, 70 } },
                new[] { new[] { 0f, 0, 70, 160, 30 } },
                new[] { new[] { 0f, 77, 48, 6, 36 } },
                new[] { new[] { 1f, 69, 10, 22, 22 }, new[] { 1f, 69, 40, 22, 22 }, new[] { 1f, 54, 25, 22, 22 }, new[] { 1f, 84, 25, 22, 22 } },
                new[] { new[] { 1f, 70, 26, 20, 20 } },
                new[] { new[] { 0f, 64, 80, 32, 16 } },
            },
            new[]
            {
                new[] { new[] { 0f, 0, 0, 160, 100 } },
                new[] { new[] { 1f, -20, 72, 120, 70 }, new[] { 1f, 70, 80, 120, 60 } },
                new[] { new[] { 1f, 52, 8, 56, 56 } },
                new[] { new[] { 0f, 55, 31, 50, 10 } },
                new[] { new[] { 0f, 71, 70, 18, 13 } },
                new[] { new[] { 1f, 112, 14, 22, 16 }, new[] { 1f, 123, 9, 24, 21 }, new[] { 1f, 138, 16, 18, 14 } },
            },
        };

        /// <summary>
        /// Four rows of six integers, matching the four PaintScenes of six layers each. In
        /// PaintScenes every innermost array opens with 0f, which makes the literal a float[] and
        /// lets the plain integers after it convert. Shapes may run past the 160 by 100 frame: the
        /// fourth scene's second layer reaches x -20, x 190 and y 142. In the first scene the top
        /// two layers meet at y 62, and 62 plus 38 is 100. Its three stacked bars, 62, 42 and 22
        /// wide, are each centred on x 75.
        /// </summary>
        private static readonly int[][] PaintFinish = new int[][]
        {
            new[] { 0x8FD0F0, 0x6BBF59, 0xFDD835, 0xF4E1C1, 0xC0392B, 0x8D5A2B },
            new[] { 0x8FD0F0, 0x1E63D6, 0xFDD835, 0x8D5A2B, 0xFFFFFF, 0xE53935 },
            new[] { 0x8FD0F0, 0x6BBF59, 0x2E7D32, 0xEC407A, 0xFDD835, 0xC0652B },
            new[] { 0x8FD0F0, 0x6BBF59, 0xE53935, 0xFDD835, 0x8D5A2B, 0xFFFFFF },
        };

        /// <summary>
        /// Six pot picture names matched by index with the six integers in PaintPotColors.
        /// </summary>
        private static readonly string[] PaintPots =
        {
            "pot_red", "pot_yellow", "pot_blue",
            "pot_green", "pot_orange", "pot_purple",
        };
        /// <summary>
        /// Held as integers rather than Color, the same form as PaintFinish, so each value needs
        /// splitting into channels before it can serve as a Color. Several values, such as 0xFDD835
        /// and 0x1E63D6, also occur in PaintFinish rows.
        /// </summary>
        private static readonly int[] PaintPotColors = new int[]
        {
            0xE53935, 0xFDD835, 0x1E63D6, 0x43A047, 0xFB8C00, 0x8E24AA,
        };

        private static readonly Color PantryWood = new Color(0.46f, 0.32f, 0.20f);
        private static readonly Color PantryWeight = new Color(0.98f, 0.90f, 0.70f);
        private static readonly Color PantryLiquid = new Color(0.62f, 0.84f, 1.00f);

        private static readonly Color PianoIvory = new Color(0.98f, 0.97f, 0.93f);
        private static readonly Color PianoEbony = new Color(0.12f, 0.12f, 0.16f);
        private static readonly Color PianoDown = new Color(0.62f, 0.80f, 1.00f);
        /// <summary>
        /// Twelve entries, one per semitone from C at index 0 to index 11. The five greys sit at 1,
        /// 3, 6, 8 and 10, the black-key positions of an octave. The seven white-key positions each
        /// get their own hue, with index 11 purple.
        /// </summary>
        private static readonly Color[] PianoNote = new Color[]
        {
            new Color(0.90f, 0.22f, 0.22f), new Color(0.50f, 0.50f, 0.50f), // red C (black = accidental)
            new Color(0.96f, 0.55f, 0.15f), new Color(0.50f, 0.50f, 0.50f), // orange D
            new Color(0.95f, 0.82f, 0.15f), new Color(0.30f, 0.72f, 0.32f), // yellow E, green F
            new Color(0.50f, 0.50f, 0.50f), new Color(0.15f, 0.68f, 0.70f), // teal G
            new Color(0.50f, 0.50f, 0.50f), new Color(0.25f, 0.45f, 0.90f), // blue A
            new Color(0.50f, 0.50f, 0.50f), new Color(0.62f, 0.35f, 0.82f),
        };

        private static readonly Color PiecesFloor = new Color(0.44f, 0.50f, 0.60f);
        private static readonly Color PiecesFloorDark = new Color(0.32f, 0.37f, 0.46f);
        /// <summary>
        /// Six piece colours. PiecesButtons below has five entries, so the two lists do not share a
        /// length.
        /// </summary>
        private static readonly Color[] PiecesInk = new Color[]
        {
            new Color(0.96f, 0.42f, 0.38f), new Color(0.98f, 0.68f, 0.26f),
            new Color(0.42f, 0.78f, 0.44f), new Color(0.36f, 0.66f, 0.96f),
            new Color(0.72f, 0.50f, 0.92f), new Color(0.96f, 0.50f, 0.76f),
        };
        private static readonly string[] PiecesButtons =
            { "btn_left", "btn_turn_left", "btn_drop",
              "btn_turn_right", "btn_right" };

        /// <summary>
        /// Four answer names ordered red, green, blue, yellow. That differs from ChoiceBins' red,
        /// blue, green, yellow, so the same index names a different colour in each.
        /// </summary>
        private static readonly string[] QuizPills =
            { "answer_red", "answer_green", "answer_blue", "answer_yellow" };
        private static readonly Color RaceColor = new Color(1.00f, 0.45f, 0.20f);

        private static readonly Color RaftWater = new Color(0.16f, 0.42f, 0.66f);
        private static readonly Color RaftWaterLight = new Color(0.22f, 0.50f, 0.74f);
        private static readonly Color RaftWood = new Color(0.62f, 0.42f, 0.24f);
        private static readonly Color RaftWoodDark = new Color(0.42f, 0.27f, 0.15f);

        private static readonly Color RobotFloor = new Color(0.90f, 0.93f, 0.98f);
        private static readonly Color RobotWall = new Color(0.36f, 0.30f, 0.42f);
        private static readonly Color RobotBody = new Color(0.25f, 0.62f, 0.90f);
        private static readonly Color RobotBlock = new Color(0.20f, 0.22f, 0.38f);

        private static readonly Color RopeYard = new Color(0.10f, 0.13f, 0.22f, 0.97f);
        private static readonly Color RopeBead = new Color(0.86f, 0.74f, 0.52f);
        private static readonly Color RopeSweet = new Color(0.98f, 0.42f, 0.50f);
        private static readonly Color RopeCreature = new Color(0.40f, 0.78f, 0.42f);

        private static readonly Color SafeSteel = new Color(0.42f, 0.47f, 0.55f);
        private static readonly Color SafeSteelDark = new Color(0.28f, 0.32f, 0.40f);
        private static readonly Color SafeScreen = new Color(0.05f, 0.10f, 0.08f);
        private static readonly Color SafeGlow = new Color(0.45f, 1.00f, 0.60f);
        private static readonly Color SafeKey = new Color(0.90f, 0.92f, 0.95f);

        private static readonly string[] SequencePads =
        {
            "pad_red", "pad_green", "pad_blue", "pad_yellow",
        };

        /// <summary>
        /// Eight colours, with a near-black at index 4 and a near-white at index 5. ShopSkin below
        /// is a separate list of four tones.
        /// </summary>
        private static readonly Color[] ShopInk = new Color[]
        {
            new Color(0.90f, 0.22f, 0.20f), new Color(0.20f, 0.45f, 0.95f),
            new Color(0.25f, 0.72f, 0.30f), new Color(0.98f, 0.84f, 0.20f),
            new Color(0.12f, 0.12f, 0.14f), new Color(0.98f, 0.98f, 0.98f),
            new Color(0.98f, 0.55f, 0.12f), new Color(0.60f, 0.30f, 0.80f),
        };
        private static readonly Color ShopCard = new Color(0.62f, 0.68f, 0.78f);
        private static readonly Color[] ShopSkin = new Color[]
        {
            new Color(0.98f, 0.80f, 0.65f), new Color(0.75f, 0.52f, 0.36f),
            new Color(0.95f, 0.72f, 0.55f), new Color(0.55f, 0.36f, 0.25f),
        };

        /// <summary>
        /// Four fruit names. SliceJuice and SliceSplats each have four entries in this same order,
        /// so index 0 is the watermelon entry in all three.
        /// </summary>
        private static readonly string[] SliceFruits = { "watermelon", "orange", "apple", "peach" };
        /// <summary>
        /// Juice colours per fruit: close reds at 0 and 2 and close oranges at 1 and 3. This
        /// follows the red, orange, red, orange pattern of the splat names below.
        /// </summary>
        private static readonly Color[] SliceJuice = new Color[]
        {
            new Color(0.95f, 0.20f, 0.25f), new Color(1.00f, 0.60f, 0.10f),
            new Color(0.95f, 0.25f, 0.20f), new Color(1.00f, 0.65f, 0.25f),
        };
        // The splat for each fruit, in that fruit's own colour.
        private static readonly string[] SliceSplats = { "splat_red", "splat_orange", "splat_red", "splat_orange" };
        private static readonly Color SliceWall = new Color(0.98f, 0.90f, 0.74f);
        private static readonly Color SliceCrust = new Color(0.85f, 0.60f, 0.30f);
        private static readonly Color SliceCheese = new Color(0.99f, 0.86f, 0.45f);

        // The pipe pictures, with the direction bitmask each one lies in:
        // up 1, right 2, down 4, left 8.
        private static readonly (string variant, int rot)[] SlidePipes =
        {
            ("pipe_straight", 10), ("pipe_corner", 12),
            ("pipe_t", 14), ("pipe_cross", 15),
        };

        /// <summary>
        /// Each grass and lawn tone has a lighter twin a few hundredths higher in every channel.
        /// </summary>
        private static readonly Color SnakeGrass = new Color(0.30f, 0.60f, 0.36f);
        private static readonly Color SnakeGrassLight = new Color(0.34f, 0.65f, 0.40f);
        private static readonly Color SnakeSkin = new Color(0.98f, 0.78f, 0.20f);
        private static readonly Color SnakeHead = new Color(0.96f, 0.55f, 0.16f);
        private static readonly Color SnakeLawn = new Color(0.56f, 0.80f, 0.27f);
        private static readonly Color SnakeLawnLight = new Color(0.64f, 0.86f, 0.33f);
        private static readonly Color SnakeFence = new Color(0.62f, 0.38f, 0.18f);

        private static readonly Color BoxRight = new Color(0.45f, 0.82f, 0.50f);
        private static readonly Color BoxWrong = new Color(0.95f, 0.42f, 0.42f);

        /// <summary>
        /// Ten shape colours. The first eight repeat TokenColors' first eight values, followed by a
        /// brown and a near-black. ShapePictures below lists eight names, so indices 8 and 9 have a
        /// colour but no picture.
        /// </summary>
        private static readonly Color[] ShapeColors = new Color[]
        {
            new Color(0.95f, 0.30f, 0.30f), new Color(0.30f, 0.52f, 1.00f),
            new Color(0.30f, 0.82f, 0.40f), new Color(1.00f, 0.85f, 0.20f),
            new Color(0.66f, 0.42f, 0.95f), new Color(1.00f, 0.58f, 0.20f),
            new Color(1.00f, 0.55f, 0.78f), new Color(0.30f, 0.86f, 0.92f),
            new Color(0.55f, 0.33f, 0.15f), new Color(0.08f, 0.08f, 0.12f),
        };

        /// <summary>
        /// Four rows, each a time in seconds and two strings held as text rather than numbers. The
        /// seconds double from row to row: 0.5, 1, 2 and 4.
        /// </summary>
        private static readonly (double Seconds, string Habitants, string Nombres)[] FlashRecords =
        {
            (0.5, "17", "34"),
            (1.0, "21", "52"),
            (2.0, "24", "64"),
            (4.0, "31", "96"),
        };

        private static readonly string[] ShapePictures =
        {
            "shape_circle", "shape_square", "shape_triangle",
            "shape_star", "shape_rectangle", "shape_diamond",
            "shape_pentagon", "shape_hexagon",
        };

        private static readonly Color SpotSand = new Color(0.98f, 0.90f, 0.68f, 0.97f);
        private static readonly Color SpotWalker = new Color(0.20f, 0.45f, 0.95f);
        private static readonly Color SpotSandDark = new Color(0.93f, 0.82f, 0.56f, 0.97f);

        private static readonly Color StandJug = new Color(0.99f, 0.88f, 0.35f);
        private static readonly Color StandCard = new Color(0.97f, 0.95f, 0.86f, 0.98f);

        /// <summary>
        /// Four skin tones, five hair colours and six shirt colours. Because the lists differ in
        /// length, an index past 3 is out of range for TalkSkins though still valid in the other
        /// two.
        /// </summary>
        private static readonly Color[] TalkSkins = new Color[]
        {
            new Color(1.00f, 0.84f, 0.70f), new Color(0.87f, 0.66f, 0.50f),
            new Color(0.62f, 0.43f, 0.30f), new Color(0.42f, 0.29f, 0.20f),
        };
        private static readonly Color[] TalkHair = new Color[]
        {
            new Color(0.20f, 0.13f, 0.08f), new Color(0.55f, 0.33f, 0.16f),
            new Color(0.95f, 0.80f, 0.45f), new Color(0.12f, 0.12f, 0.14f),
            new Color(0.70f, 0.25f, 0.15f),
        };
        private static readonly Color[] TalkShirts = new Color[]
        {
            new Color(0.30f, 0.60f, 0.95f), new Color(0.95f, 0.45f, 0.35f),
            new Color(0.40f, 0.78f, 0.45f), new Color(0.75f, 0.45f, 0.90f),
            new Color(1.00f, 0.70f, 0.25f), new Color(0.25f, 0.75f, 0.80f),
        };
        private static readonly Color BubbleInk = new Color(0.10f, 0.11f, 0.20f);

        private static readonly Color BenchGreen = new Color(0.30f, 0.85f, 0.65f);
        private static readonly Color TillWood = new Color(0.42f, 0.27f, 0.16f, 0.95f);
        private static readonly Color TillFelt = new Color(0.16f, 0.36f, 0.30f, 0.97f);
        /// <summary>
        /// Four note colours: a grey at index 0, then red, blue and orange.
        /// </summary>
        private static readonly Color[] NoteColors = new Color[]
        {
            new Color(0.62f, 0.66f, 0.70f), new Color(0.90f, 0.45f, 0.42f),
            new Color(0.42f, 0.60f, 0.90f), new Color(0.95f, 0.65f, 0.35f),
        };

        private static readonly Color TimeBlue = new Color(0.30f, 0.85f, 1.00f);

        private static readonly Color TowerSky = new Color(0.12f, 0.15f, 0.26f, 0.97f);
        private static readonly Color TowerSteel = new Color(0.56f, 0.60f, 0.68f);
        private static readonly Color TowerCard = new Color(0.97f, 0.97f, 1.00f, 0.95f);
        private static readonly Color TriosTile = new Color(0.93f, 0.95f, 0.98f);
        private static readonly Color WhackField = new Color(0.36f, 0.66f, 0.34f);
        private static readonly Color WhackHole = new Color(0.20f, 0.14f, 0.10f);

        // Shared
        private static readonly Color Ink = new Color(0.10f, 0.11f, 0.20f, 0.90f);
        /// <summary>
        /// Near-black with a hint of blue at 22 percent alpha, so it darkens what lies under it
        /// without hiding it. Ink just above is the same dark blue as CellInk and BubbleInk, but at
        /// 0.90 alpha.
        /// </summary>
        private static readonly Color Shadow = new Color(0f, 0f, 0.05f, 0.22f);
        /// <summary>
        /// PlayerColors below copies this value as its first entry. Static initialisers run in text
        /// order, so Sun has to stay declared above PlayerColors. Moved below it, Sun would still
        /// hold its default, transparent black, when the array is built.
        /// </summary>
        private static readonly Color Sun = new Color(1.00f, 0.78f, 0.28f);
        private static readonly Color Chip = new Color(1f, 1f, 1f, 0.96f);
        private static readonly Color Soft = new Color(0.86f, 0.89f, 1.00f);
        private static readonly Color Done = new Color(0.45f, 0.88f, 0.50f);

        // One colour per player: yellow, then blue, green and pink.
        private static readonly Color[] PlayerColors =
        {
            Sun, new Color(0.45f, 0.78f, 1.00f), new Color(0.55f, 0.92f, 0.55f),
            new Color(1.00f, 0.55f, 0.75f),
        };

        // The controls help, one translation key per line.
        private static readonly string[] HelpKeys =
        {
            "hud.help.move", "hud.help.look", "hud.help.jump", "hud.help.sprint",
            "hud.help.crouch", "hud.help.horn", "hud.help.interact", "hud.help.grab",
            "hud.help.throw", "hud.help.climb", "hud.help.menu", "hud.help.cursor",
        };

        // The shorter controls help for a split screen.
        private static readonly string[] SplitHelpKeys =
        {
            "hud.help.move", "hud.help.look", "hud.help.jump", "hud.help.interact",
            "hud.help.grab", "hud.help.menu",
        };
    }
}
