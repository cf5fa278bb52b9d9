using System;
using System.Collections.Generic;
using System.Linq;

namespace DralaRia.Content
{
    /// <summary>
    /// One step of a building's task.
    /// </summary>
    public sealed class TaskStep
    {
        /// <summary>balance | piano | truck | letters | target | pizza | compass</summary>
        public string Kind { get; set; }
        /// <summary>
        /// balance: the crate's weight in kg. target: the sum to reach.
        /// </summary>
        public int Target { get; set; }
        public List<int> Weights { get; set; } = new List<int>();
        /// <summary>piano: the tune, as notes C D E F G A B c.</summary>
        public string Notes { get; set; }
        /// <summary>truck: how many crates are to be loaded.</summary>
        public int Crates { get; set; }
        /// <summary>letters: the text key of the word to spell.</summary>
        public string Word { get; set; }
        /// <summary>target: the panels' points.</summary>
        public List<int> Values { get; set; } = new List<int>();
        /// <summary>pizza: how many slices it is cut into.</summary>
        public int Slices { get; set; }
        /// <summary>pizza: the share asked for, num/den, such as <c>3/8</c>.</summary>
        public string Share { get; set; }
        /// <summary>compass: legs such as <c>N2 E3</c>; the target is wherever the route ends.</summary>
        public string Route { get; set; }
    }

    /// <summary>The task kinds and the checks on their content.</summary>
    public static class WorldTaskKinds
    {
        public const string Balance = "balance", Piano = "piano", Truck = "truck", Letters = "letters", Target = "target", Pizza = "pizza", Compass = "compass";
        public const string StepId = "task";

        /// <summary>
        /// Compared exactly, so a kind in other letter case counts as unknown.
        /// </summary>
        public static bool IsKnown(string kind) => kind == Balance || kind == Piano || kind == Truck || kind == Letters || kind == Pizza || kind == Target || kind == Compass;

        /// <summary>The one place a task's id is spelled.</summary>
        public static string TaskId(BuildingMission mission) => "task." + mission.Key;
        /// <summary>Every task's description key is this plus its kind.</summary>
        public static string DescriptionKey(string kind) => "bm.task." + kind;

        /// <summary>null when the step is readable; otherwise what is wrong.</summary>
        public static string Problem(TaskStep task)
        {
            // Null or unknown kind is reported here, so the later cases can rely on a known kind.
            if (task == null || !IsKnown(task.Kind)) return "unknown kind '" + task?.Kind + "'";
            switch (task.Kind)
            {
                case Balance:
                    if (task.Target < 1 || task.Target > 20) return "the crate weighs 1 to 20 kg";
                    if (task.Weights.Count < 2 || task.Weights.Count > 6 || task.Weights.Exists(w => w < 1 || w > 10))
                        return "two to six weights of 1 to 10 kg";
                    // Checked only after the weight count is capped at six, which keeps the 3^n
                    // search at 729 at most.
                    return BalanceRules.Solvable(task.Target, task.Weights) ? null : "no way to level it with those weights";
                case Piano:
                    return PianoRules.Parse(task.Notes) != null ? null : "the tune is 3 to 8 notes of C D E F G A B c";
                case Truck:
                    return task.Crates >= TruckRules.Across && task.Crates <= TruckRules.MaxCrates ? null : "3 to " + TruckRules.MaxCrates + " crates";
                case Letters:
                    return string.IsNullOrWhiteSpace(task.Word) ? "the word's text key" : null;
                case Pizza:
                    if (task.Slices < 2 || task.Slices > PizzaRules.MaxSlices) return "2 to " + PizzaRules.MaxSlices + " slices";
                    return PizzaRules.Needed(task.Slices, task.Share) >= 1 ? null
                        : "a share under the whole pizza that a number of its slices makes";
                case Target:
                    if (task.Values.Count < TargetRules.MinPanels || task.Values.Count > TargetRules.MaxPanels
                        || task.Values.Exists(v => v < 1 || v > 25)) return "2 to 4 panels of 1 to 25 points";
                    if (task.Values.Distinct().Count() != task.Values.Count) return "every panel has its own points";
                    int fewest = TargetRules.FewestThrows(task.Target, task.Values);
                    // One throw is too easy; a target that one panel already makes is refused.
                    return fewest >= 2 && fewest <= TargetRules.MaxThrows ? null : "the sum takes 2 to " + TargetRules.MaxThrows + " throws";
                case Compass:
                    return CompassRules.End(task.Route) != null ? null
                        : "1 to 4 legs of N E S W, on the floor ("
                          + CompassRules.Reach + " tiles each way) and not back at the star";
            }
            return null;
        }
    }

    /// <summary>The balance beam: a crate on the left, weights on either side.</summary>
    public static class BalanceRules
    {
        /// <summary>
        /// Level when the crate plus the left weights equal the right weights, with at least one
        /// weight on the right.
        /// </summary>
        public static bool Level(int target, int left, int right) => right > 0 && target + left == right;

        /// <summary>
        /// True when some placement of the weights (left, right or off) levels the beam.
        /// </summary>
        public static bool Solvable(int target, IReadOnlyList<int> weights)
        {
            int n = weights.Count;
            int combos = 1;
            // Each weight has three places, so n weights give 3^n placements.
            for (int i = 0; i < n; i++) combos *= 3;
            for (int c = 0; c < combos; c++)
            {
                int left = 0, right = 0;
                // Each base-3 digit of c places one weight: 0 off, 1 left, 2 right.
                for (int i = 0, x = c; i < n; i++, x /= 3)
                {
                    if (x % 3 == 1) left += weights[i];
                    else if (x % 3 == 2) right += weights[i];
                }
                if (Level(target, left, right)) return true;
            }
            return false;
        }

        /// <summary>The beam's tilt, at most <paramref name="most"/> either way.</summary>
        public static float Tilt(int target, int left, int right, float perKilo = 3f, float most = 14f)
        {
            // Positive when the right side is heavier; every kilo of difference tilts perKilo,
            // capped at most.
            float tilt = (right - target - left) * perKilo;
            return Math.Max(-most, Math.Min(most, tilt));
        }
    }

    /// <summary>Eight notes, no black keys.</summary>
    public static class PianoRules
    {
        /// <summary>
        /// Lowercase c is the high C; Keys.IndexOf gives the index into Midi and NameKeys.
        /// </summary>
        public const string Keys = "CDEFGABc";

        /// <summary>null when the text is not a tune a child can play.</summary>
        public static int[] Parse(string notes)
        {
            // Case matters: "c" is the high note and "C" the low one.
            if (string.IsNullOrEmpty(notes) || notes.Length < 3 || notes.Length > 8) return null;
            var keys = new int[notes.Length];
            for (int i = 0; i < notes.Length; i++)
            {
                keys[i] = Keys.IndexOf(notes[i]);
                if (keys[i] < 0) return null;
            }
            return keys;
        }

        /// <summary>
        /// How far into the tune the played note gets you: it counts on when it is the
        /// next one, a key that begins the tune starts it again, and anything else starts over.
        /// </summary>
        public static int Step(int[] tune, int done, int key)
        {
            // A finished tune stays finished.
            if (done >= tune.Length) return done;
            if (tune[done] == key) return done + 1;
            // A wrong note that is also the first note counts as a new start at 1, not 0.
            return tune[0] == key ? 1 : 0;
        }

        // C D E F G A B c as MIDI notes.
        public static readonly int[] Midi = { 60, 62, 64, 65, 67, 69, 71, 72 };
        public static readonly string[] NameKeys = { "music.note.do", "music.note.re", "music.note.mi", "music.note.fa",
                                                     "music.note.sol", "music.note.la", "music.note.si", "music.note.do" };
    }

    /// <summary>
    /// Sums of the panels' points, with every panel hit as often as needed.
    /// </summary>
    public static class TargetRules
    {
        public const int MinPanels = 2, MaxPanels = 4, MaxThrows = 6;

        /// <summary>The fewest throws that make the target (-1 when no throws do at all).</summary>
        public static int FewestThrows(int target, IReadOnlyList<int> values)
        {
            if (target < 1) return -1;
            // Table of the fewest throws for each total from 0 up; ways[0] is 0 and -1 marks a
            // total no throws make. Values {3, 5} with target 11 give 3 (3+3+5).
            var ways = new int[target + 1];
            for (int t = 1; t <= target; t++)
            {
                ways[t] = -1;
                foreach (var v in values)
                    if (v >= 1 && v <= t && ways[t - v] >= 0 && (ways[t] < 0 || ways[t - v] + 1 < ways[t]))
                        ways[t] = ways[t - v] + 1;
            }
            return ways[target];
        }

        /// <summary>
        /// Score after one throw and whether it went past the target; a throw past it drops the score to zero.
        /// </summary>
        public static (int Score, bool Busted) Hit(int score, int value, int target)
        {
            score += value;
            // Going past the target drops to zero, but landing exactly on it keeps the score.
            return score <= target ? (score, false) : (0, true);
        }
    }

    /// <summary>How hard a task is made, read from how the player has been doing.</summary>
    public static class TaskEase
    {
        /// <summary>The task one step easier (negative ease), as written (zero), or one step harder (positive).</summary>
        public static TaskStep Adapt(TaskStep task, int ease)
        {
            if (task == null || ease == 0) return task;
            // Only the sign counts; a larger ease still moves one step.
            ease = ease < 0 ? -1 : 1;
            // A copy, so the map's own data stays as written.
            var adapted = new TaskStep { Kind = task.Kind, Target = task.Target, Weights = new List<int>(task.Weights),
                                         Notes = task.Notes, Crates = task.Crates, Word = task.Word,
                                         Values = new List<int>(task.Values), Slices = task.Slices, Share = task.Share,
                                         Route = task.Route };
            switch (task.Kind)
            {
                case WorldTaskKinds.Truck:
                    // Truck: two crates a step, kept from Across (3) to MaxCrates (12).
                    adapted.Crates = Math.Max(TruckRules.Across, Math.Min(TruckRules.MaxCrates, task.Crates + 2 * ease));
                    break;
                case WorldTaskKinds.Piano:
                    // Piano: only made easier, cut two notes at a time but never shorter than
                    // Across (3), the same as the shortest tune.
                    if (ease < 0 && task.Notes != null && task.Notes.Length > TruckRules.Across)
                        adapted.Notes = task.Notes.Substring(0, Math.Max(TruckRules.Across, task.Notes.Length - 2));
                    break;
                case WorldTaskKinds.Target:
                    if (task.Values.Count > 0)
                    {
                        // Easier takes away the largest panel and harder adds the smallest; when
                        // that breaks a rule the target stays as written.
                        int delta = ease < 0 ? -task.Values.Max() : task.Values.Min();
                        adapted.Target = task.Target + delta;
                        if (WorldTaskKinds.Problem(adapted) != null) adapted.Target = task.Target;
                    }
                    break;
            }
            return adapted;
        }

        /// <summary>-1 when any trend went down, 1 when there were trends and all went up, otherwise 0.</summary>
        public static int FromTrends(IEnumerable<int> trends)
        {
            bool any = false, allUp = true;
            foreach (var trend in trends)
            {
                any = true;
                // One downward trend is enough to ease the task, whatever the others are.
                if (trend < 0) return -1;
                // A flat trend stops the 'all up' result.
                if (trend <= 0) allUp = false;
            }
            return any && allUp ? 1 : 0;
        }
    }

    /// <summary>The spelling task: the word and its letter pads.</summary>
    public static class LetterRules
    {
        public const int MinLetters = 3, MaxLetters = 7;

        /// <summary>The word in capitals, or null when the text is not letters only or not 3 to 7 letters long.</summary>
        public static string Spellable(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            // Capitals with ToUpperInvariant, so the answer does not depend on the device's
            // language settings.
            var upper = text.Trim().ToUpperInvariant();
            foreach (var c in upper)
                if (!char.IsLetter(c)) return null;
            return upper.Length >= MinLetters && upper.Length <= MaxLetters ? upper : null;
        }

        /// <summary>
        /// The word's letters plus extras that are not in it, shuffled; when the shuffle happens to start
        /// with the whole word, the first pad is swapped so the word is not already spelled.
        /// </summary>
        public static List<char> Cubes(string word, int extra, string alphabet, Random random)
        {
            var cubes = new List<char>(word);
            var others = new List<char>();
            foreach (var c in alphabet)
                if (word.IndexOf(c) < 0) others.Add(c);
            // Extras are drawn without repeats and never include a letter of the word; fewer come
            // when the alphabet runs out.
            for (int i = 0; i < extra && others.Count > 0; i++)
            {
                var pick = random.Next(others.Count);
                cubes.Add(others[pick]);
                others.RemoveAt(pick);
            }
            // Fisher-Yates shuffle, every order equally likely.
            for (int i = cubes.Count - 1; i > 0; i--)
            {
                var j = random.Next(i + 1);
                (cubes[i], cubes[j]) = (cubes[j], cubes[i]);
            }
            if (new string(cubes.ToArray()).StartsWith(word, StringComparison.Ordinal))
            {
                var other = cubes.FindIndex(c => c != cubes[0]);
                // When every pad is the same letter no swap is possible, and the word may stay
                // spelled out.
                if (other > 0) (cubes[0], cubes[other]) = (cubes[other], cubes[0]);
            }
            return cubes;
        }

        /// <summary>
        /// Pads must match the word letter by letter in order, with no extra pads.
        /// </summary>
        public static bool Spelled(string word, IReadOnlyList<char> pads) =>
            pads.Count == word.Length && !word.Where((c, i) => pads[i] != c).Any();
    }

    /// <summary>
    /// Slices and shares, in whole slices: a share of a pizza the slices cannot make (one sixth with eight
    /// slices) is no task.
    /// </summary>
    public static class PizzaRules
    {
        public const int MaxSlices = 8;

        public static (int Num, int Den)? Parse(string share)
        {
            if (string.IsNullOrWhiteSpace(share)) return null;
            var parts = share.Split('/');
            if (parts.Length != 2 || !int.TryParse(parts[0].Trim(), out var num) || !int.TryParse(parts[1].Trim(), out var den)) return null;
            // Only proper shares from 1/2 to 7/8, with the denominator at most MaxSlices; 8/8 and
            // 0/4 are refused.
            return num >= 1 && den >= 2 && num < den && den <= MaxSlices ? (num, den) : ((int, int)?)null;
        }

        /// <summary>The slices the share asks for, or 0 when the pizza cannot be cut so it comes out whole.</summary>
        public static int Needed(int slices, string share)
        {
            var s = Parse(share);
            // Slices times the share must be whole: 8 slices at 3/4 gives 6; 8 at 1/6 gives 0.
            return s == null || slices < 2 || ((long)slices * s.Value.Num) % s.Value.Den != 0 ? 0 : (int)((long)slices * s.Value.Num / s.Value.Den);
        }
    }

    /// <summary>
    /// Routes of N/S/E/W legs over a tiled floor. The star is where the route ends.
    /// </summary>
    public static class CompassRules
    {
        /// <summary>How many tiles the route may go from the start each way.</summary>
        public const int Reach = 3;
        public const string Bearings = "NESW";

        /// <summary>The legs, or null when the text is not 1 to 4 legs of 1 to 6 tiles.</summary>
        public static List<(char Bearing, int Tiles)> Legs(string route)
        {
            if (string.IsNullOrWhiteSpace(route)) return null;
            var legs = new List<(char, int)>();
            foreach (var part in route.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // A bearing must be a capital N, E, S or W; a leg is at most 6 tiles, so it can
                // cross the floor from edge to edge.
                if (part.Length < 2 || Bearings.IndexOf(part[0]) < 0 || !int.TryParse(part.Substring(1), out var tiles)
                    || tiles < 1 || tiles > 2 * Reach) return null;
                legs.Add((part[0], tiles));
            }
            return legs.Count >= 1 && legs.Count <= 4 ? legs : null;
        }

        /// <summary>Where the route puts the star in tiles from the start, east and north positive, and null when
        /// the route leaves the floor or ends back at the start.</summary>
        public static (int East, int North)? End(string route)
        {
            var legs = Legs(route);
            if (legs == null) return null;
            int east = 0, north = 0;
            foreach (var (bearing, tiles) in legs)
            {
                switch (bearing)
                {
                    case 'N': north += tiles; break;
                    case 'S': north -= tiles; break;
                    case 'E': east += tiles; break;
                    default: east -= tiles; break;
                }
                // Checked after every leg, so a route that leaves the floor and comes back is
                // still refused.
                if (Math.Abs(east) > Reach || Math.Abs(north) > Reach) return null;
            }
            return east == 0 && north == 0 ? ((int, int)?)null : (east, north);
        }
    }
}
