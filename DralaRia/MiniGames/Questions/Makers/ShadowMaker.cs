/*
 * Builds light-and-shadow quiz questions, mapping each level to a variant that decides the
 * question shape. Grid variants place a lamp and a box on a 5×5 board. They ask which way the
 * shadow falls or which square it covers, with nearby squares as distractors. The sun variant asks
 * about a compass direction, where the sun stands, or the time of day. The numeric variants pick
 * values in retry loops until the proportion gives a whole-number answer. Whole supplies wrong
 * answers from common slips and drops any result that is not a whole positive number.
 */
namespace DralaRia.MiniGames.Questions.Makers
{
    using System.Collections.Generic;
    using DralaRia.Learning;

    public sealed class ShadowMaker : QuestionMaker
    {
        public const int Size = 5;
        /// <summary>
        /// Levels run 1 to 8; the lookup table on the variant line accepts 0 to 8 only.
        /// </summary>
        public override int Levels { get { return 8; } }

        /// <summary>
        /// Returns value ÷ by when the division is exact and both are positive, otherwise -1. For
        /// example, Whole(12, 4) is 3 and Whole(10, 4) is -1. The numeric variants pass results
        /// through a v &gt; 0 filter, so -1 removes that distractor.
        /// </summary>
        private static int Whole(int value, int by)
        {
            return by > 0 && value > 0 && value % by == 0 ? value / by : -1;
        }

        /// <summary>
        /// Token values written into grid cells to draw the lamp and the box.
        /// </summary>
        public static readonly int Lamp = Token.Make(4, 3, false);
        public static readonly int Box = Token.Make(1, 1, false);
        private static readonly string[] Directions = { "q.shadow.dir.left", "q.shadow.dir.right", "q.shadow.dir.up", "q.shadow.dir.down" };
        private static readonly string[] Times = { "q.shadow.when.0", "q.shadow.when.1", "q.shadow.when.2" };
        private static readonly string[] Compass = { "q.shadow.compass.north", "q.shadow.compass.south", "q.shadow.compass.east", "q.shadow.compass.west" };
        private static readonly string[] At = { "q.shadow.at.north", "q.shadow.at.south", "q.shadow.at.east", "q.shadow.at.west" };

        public override Question Make(int level, System.Random random)
        {
            int box = 0, lamp = 0, shadow = 0;
            List<string> wrong = null;

            // Variant order by level: 1 direction, 2 sun, 3 straight cell, 4 diagonal cell, 5
            // tree, 6 building, 7 puppet size. Level 8 picks puppet size or puppet placement, and
            // level 0 also reaches the placement branch. A level above 8 is outside the table.
            int variant = level == 8 ? Ask.Pick(new[] { 7, 8 }, random) : new[] { 0, 1, 4, 2, 3, 5, 6, 7 }[level];
            // The time limit applies only in the two puppet branches: 45 seconds at level 7 and 40
            // at level 8.
            int time = level == 8 ? 40 : level == 7 ? 45 : 0;
            int dx, dy;
            int[] cells;
            Picture grid;
            List<Picture> words;
            Picture head;
            switch (variant)
            {
                case 1:
                case 2:
                case 3:
                    // Places the lamp at an offset from a random box cell and retries until both
                    // the lamp and the square one step past the box, away from the lamp, lie on
                    // the board.
                    do
                    {
                        box = random.Next(25);
                        bool slant = variant == 3;
                        int along = Ask.Between(random, 1, slant ? 2 : 3);
                        int way = random.Next(4);
                        // Straight: way 0 is left, 1 right, 2 up, 3 down, with a distance of
                        // along. Diagonal: dx is positive for even way and dy is positive for way
                        // below 2, with equal steps on both axes.
                        dx = !slant ? (way == 1 ? along : way == 0 ? -along : 0) : (way % 2 == 0 ? 1 : -1) * along;
                        dy = !slant ? (way == 3 ? along : way == 2 ? -along : 0) : (way < 2 ? 1 : -1) * along;
                        lamp = Spot(box % Size + dx, box / Size + dy);
                    } while (lamp < 0 || Spot(box % Size - System.Math.Sign(dx), box / Size - System.Math.Sign(dy)) < 0);

                    // The shadow is the single square next to the box, opposite the lamp. For
                    // example, box 12 (column 2, row 2) with the lamp two to the right at 14 gives
                    // shadow 11.
                    shadow = Spot(box % Size - System.Math.Sign(dx), box / Size - System.Math.Sign(dy));

                    cells = new int[Size * Size];
                    // Every cell is set to -2 except the lamp and box cells.
                    for (int i = 0; i < cells.Length; i++) cells[i] = -2;
                    cells[lamp] = Lamp;
                    cells[box] = Box;
                    grid = Picture.GridOf(Size, cells, GridMode.Tokens);
                    grid.Labels = true;
                    words = new List<Picture> { Facts.Line("q.shadow.line.grid") };
                    words.Add(Facts.Line("q.shadow.line.straight"));
                    if (variant == 3) words.Add(Facts.Line("q.shadow.line.diagonal"));
                    head = Picture.RowOf(grid, Facts.Of(words));

                    if (variant == 1)
                    {
                        // side names where the lamp sits; the answer index is the opposite
                        // direction in Directions. For example, a lamp on the right (dx > 0) gives
                        // index 0, which is left.
                        string side = dx > 0 ? "right" : dx < 0 ? "left" : dy > 0 ? "below" : "above";
                        Question question = new Question
                        {
                            PromptKey = "q.shadow.ask.dir",
                            Picture = head,
                            ChooseOnly = true
                        }.Because("q.why.light_shadow.dir." + side);
                        return Ask.WithFixedTexts(question, dx > 0 ? 0 : dx < 0 ? 1 : dy > 0 ? 2 : 3, Directions);
                    }

                    wrong = new List<string>();
                    // Candidates are the square toward the lamp, then the squares shifted away on
                    // one axis only. The square adjacent to both the box and the shadow comes
                    // next, and box neighbours fill the list up to three. Miss drops the box,
                    // lamp, shadow, off-board squares and repeats.
                    Miss(Spot(box % Size + System.Math.Sign(dx), box / Size + System.Math.Sign(dy)), ref wrong, box, lamp, shadow);
                    Miss(Spot(box % Size - System.Math.Sign(dx), box / Size), ref wrong, box, lamp, shadow);
                    Miss(Spot(box % Size, box / Size - System.Math.Sign(dy)), ref wrong, box, lamp, shadow);
                    for (int cell = 0; cell < Size * Size; cell++)
                        if (System.Math.Abs(cell % Size - box % Size) <= 1 && System.Math.Abs(cell / Size - box / Size) <= 1 && System.Math.Abs(cell % Size - shadow % Size) <= 1 && System.Math.Abs(cell / Size - shadow / Size) <= 1)
                            Miss(cell, ref wrong, box, lamp, shadow);
                    for (int cell = 0; cell < Size * Size && wrong.Count < 3; cell++)
                        if (System.Math.Abs(cell % Size - box % Size) <= 1 && System.Math.Abs(cell / Size - box / Size) <= 1)
                            Miss(cell, ref wrong, box, lamp, shadow);

                    return Ask.WithTexts(
                        new Question
                        {
                            PromptKey = "q.shadow.ask.cell",
                            Picture = head
                        }.Because(variant == 3 ? "q.why.light_shadow.cell_diagonal" : "q.why.light_shadow.cell", CodeRobot.Square(lamp, Size), CodeRobot.Square(box, Size), CodeRobot.Square(shadow, Size)),
                        CodeRobot.Square(shadow, Size),
                        wrong,
                        4,
                        random);

                case 4:
                    // Each time of day fixes two indices: the shadow's direction in Compass and
                    // the sun's position in At. For example, when 0 gives a west shadow and an
                    // east sun.
                    int when = random.Next(3), from, away;
                    switch (when)
                    {
                        case 0: away = 3; from = 2; break;
                        case 1: away = 0; from = 1; break;
                        default: away = 2; from = 3; break;
                    }
                    words = new List<Picture> { Facts.Line("q.shadow.line.sun"), Facts.Line("q.shadow.line.opposite") };
                    int pick = random.Next(3);
                    if (pick == 0)
                    {
                        words.Add(Facts.Line("q.shadow.line.time." + when));
                        return Ask.WithFixedTexts(
                            new Question
                            {
                                PromptKey = "q.shadow.ask.compass",
                                Picture = Facts.Of(words),
                                ChooseOnly = true
                            }.Because("q.why.light_shadow.sun." + when),
                            away,
                            Compass);
                    }

                    // Rewrites the compass key into its ".to." form, for example
                    // "q.shadow.compass.west" to "q.shadow.to.west", so the clue names the
                    // shadow's direction. The question then asks for the sun's side or the time.
                    words.Add(Facts.Line("q.shadow.line.points", Ask.Key(Compass[away].Replace(".compass.", ".to."))));
                    if (pick == 1)
                        return Ask.WithFixedTexts(
                            new Question
                            {
                                PromptKey = "q.shadow.ask.sun",
                                Picture = Facts.Of(words),
                                ChooseOnly = true
                            }.Because("q.why.light_shadow.sun." + when),
                            from,
                            At);
                    return Ask.WithFixedTexts(
                        new Question
                        {
                            PromptKey = "q.shadow.ask.time",
                            Picture = Facts.Of(words),
                            ChooseOnly = true
                        }.Because("q.why.light_shadow.sun." + when),
                        when,
                        Times);

                case 5:
                case 6:
                    int distance, stick;
                    // Retries until the answer box × stick ÷ distance is whole and the ratio is
                    // not 1 and lies between 1/2 and 3. The building variant also excludes ratios
                    // of exactly 2 or 1/2 and values of box that are multiples of 5.
                    do
                    {
                        distance = variant == 5 ? Ask.Pick(new[] { 50, 100, 200 }, random) : Ask.Pick(new[] { 40, 60, 80, 120, 150 }, random);
                        stick = variant == 5 ? Ask.Pick(new[] { 25, 50, 100, 150, 200, 300, 400 }, random) : Ask.Pick(new[] { 30, 45, 60, 90, 100, 180, 200, 240 }, random);
                        box = Ask.Between(random, variant == 5 ? 2 : 6, variant == 5 ? 12 : 30);
                    } while (box * stick % distance != 0 || stick == distance || 2 * stick < distance || stick > 3 * distance || variant == 6 && (stick == 2 * distance || 2 * stick == distance || box % 5 == 0));

                    // For example, distance 50, stick 100 and box 4 give 8, and the "times" reason
                    // applies because 100 is divisible by 50.
                    int height = box * stick / distance;
                    List<Picture> clues = new List<Picture> { Facts.Line("q.shadow.line.stick", distance.ToString(), stick.ToString()) };
                    Question thing;
                    bool tree = variant == 5;
                    if (tree)
                    {
                        clues.Add(Facts.Line("q.shadow.line.tree", box.ToString()));
                        thing = new Question { PromptKey = "q.shadow.ask.tree", Picture = Facts.Of(clues) };
                        if (stick % distance == 0) thing.Because("q.why.light_shadow.tree_times", distance, stick, stick / distance, box, height);
                        else thing.Because("q.why.light_shadow.tree", distance, stick, box, height);
                        // The wrong answers model slips: the given number unchanged, the inverted
                        // ratio, difference instead of ratio, ×10, ÷10 and doubling. With 50, 100
                        // and 4 this gives 4, 2, 80 and 16, because the difference and ÷10 cases
                        // are not whole.
                        return Ask.WithNumbers(
                            thing,
                            height,
                            System.Array.FindAll(new[] { box, Whole(box * distance, stick), Whole(box * 100 + stick - distance, 100), height * 10, Whole(height, 10), height * 2 }, v => v > 0),
                            4,
                            random);
                    }
                    // The building variant reverses the tree question: height is given and box
                    // becomes the answer.
                    clues.Add(Facts.Line("q.shadow.line.building", height.ToString()));
                    thing = new Question { PromptKey = "q.shadow.ask.building", Picture = Facts.Of(clues) };
                    if (stick % distance == 0) thing.Because("q.why.light_shadow.building_times", distance, stick, stick / distance, height, box);
                    else thing.Because("q.why.light_shadow.building", distance, stick, height, box);
                    return Ask.WithNumbers(
                        thing,
                        box,
                        System.Array.FindAll(new[] { height, Whole(height * stick, distance), Whole(height * 100 - stick + distance, 100), box * 10, Whole(box, 10), Whole(box, 2) }, v => v > 0),
                        4,
                        random);

                case 7:
                    int feet, hand, image;
                    // Level 7 keeps image a whole multiple of hand, while level 8 requires it not
                    // to be one. In both cases feet × image must divide evenly by hand.
                    do
                    {
                        feet = Ask.Pick(new[] { 12, 14, 15, 16 }, random);
                        hand = Ask.Pick(new[] { 20, 25, 30, 40, 50 }, random);
                        image = hand * Ask.Between(random, 3, 6);
                        if (level == 8) image = Ask.Pick(new[] { 60, 75, 90, 100, 120, 150, 200 }, random);
                    } while (image <= hand || feet == hand || feet * image % hand != 0 || (image % hand == 0) == (level == 8));
                    // For example, feet 12, hand 20 and image 60 give 36, with the "times" reason
                    // and factor 3.
                    int show = feet * image / hand;
                    words = new List<Picture>
                    {
                        Facts.Line("q.shadow.line.puppet_rule"),
                        Facts.Line("q.shadow.line.hand", feet.ToString()),
                        Facts.Line("q.shadow.line.hand_at", hand.ToString(), image.ToString())
                    };
                    Question given = new Question { PromptKey = "q.shadow.ask.puppet", Picture = Facts.Of(words), TimeLimit = time };
                    if (image % hand == 0) given.Because("q.why.light_shadow.puppet_times", image, hand, image / hand, feet, show);
                    else given.Because("q.why.light_shadow.puppet", feet, image, hand, show);
                    // Distractors come from dividing by 10, adding instead of scaling, the bare
                    // ratio, the inverted ratio, and the answer shifted by feet. Any result that
                    // is not positive is dropped.
                    return Ask.WithNumbers(
                        given,
                        show,
                        System.Array.FindAll(new[] { Whole(feet * image, 10), feet + image - hand, Whole(image, hand), Whole(feet * hand, image), show + feet, show - feet }, v => v > 0),
                        4,
                        random);

                default:
                    int where, puppet, far;
                    do
                    {
                        where = Ask.Pick(new[] { 12, 14, 15, 16 }, random);
                        puppet = Ask.Pick(new[] { 20, 25, 30, 40, 50, 60 }, random);
                        far = Ask.Pick(new[] { 100, 120, 150, 200, 240, 300 }, random);
                    } while (far <= 2 * puppet || where == puppet || where * far % puppet != 0);
                    // For example, where 12, puppet 20 and far 100 give 60.
                    int stands = where * far / puppet;
                    words = new List<Picture>
                    {
                        Facts.Line("q.shadow.line.puppet_rule"),
                        Facts.Line("q.shadow.line.hand", where.ToString()),
                        Facts.Line("q.shadow.line.want", stands.ToString(), far.ToString())
                    };
                    Question place = new Question { PromptKey = "q.shadow.ask.where", Picture = Facts.Of(words), TimeLimit = time }
                        .Because("q.why.light_shadow.where", far, where, stands, puppet);
                    // The wrong answers must also be below far, so none of them is the far value
                    // or beyond it.
                    return Ask.WithNumbers(
                        place,
                        puppet,
                        System.Array.FindAll(new[] { far - puppet, 2 * puppet < far ? 2 * puppet : -1, Whole(puppet, 2), Whole(far * where, stands + where), puppet + 10, puppet - 10 }, v => v > 0 && v < far),
                        4,
                        random);
            }
        }

        /// <summary>
        /// Maps a column and row to a cell index, or returns -1 off the board. For example, (2, 3)
        /// gives 17 and (5, 0) gives -1.
        /// </summary>
        public static int Spot(int column, int row)
        {
            return column >= 0 && row >= 0 && column < Size && row < Size ? row * Size + column : -1;
        }

        /// <summary>
        /// Adds the square name of other unless it is -1, the box, the lamp, the shadow, or a name
        /// already in the list.
        /// </summary>
        private static void Miss(int other, ref List<string> mistakes, int box, int lamp, int shadow)
        {
            if (other >= 0 && other != box && other != lamp && other != shadow && !mistakes.Contains(CodeRobot.Square(other, Size))) mistakes.Add(CodeRobot.Square(other, Size));
        }
    }
}
