using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Interaction;
using DralaRia.Game.Player;
using DralaRia.Game.UI;
using DralaRia.Game.World;
using DralaRia.MiniGames.BigFish;
using DralaRia.MiniGames.Bricks;
using DralaRia.MiniGames.Cave;
using DralaRia.MiniGames.Code;
using DralaRia.MiniGames.Definitions;
using DralaRia.MiniGames.Flow;
using DralaRia.MiniGames.FoodChain;
using DralaRia.MiniGames.Frog;
using DralaRia.MiniGames.Games;
using DralaRia.MiniGames.Hunt;
using DralaRia.MiniGames.Jug;
using DralaRia.MiniGames.Land;
using DralaRia.MiniGames.Link;
using DralaRia.MiniGames.Magnet;
using DralaRia.MiniGames.MemDuel;
using DralaRia.MiniGames.Mines;
using DralaRia.MiniGames.Nono;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Robot;
using DralaRia.MiniGames.Runtime;
using DralaRia.MiniGames.Search;
using DralaRia.MiniGames.Snake;
using DralaRia.Progression.Activities;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityStandIn;
using Xunit;
using Object = UnityEngine.Object;

namespace DralaRia.Tests.Game
{
    /// <summary>One game in the city in Spanish, the language the game is written in (the number, image and English-word games are Spanish only).</summary>
    public sealed class SpanishCityFixture : IDisposable
    {
        public readonly LocalPlayer Player;

        public SpanishCityFixture()
        {
            Settings.PersistentDataPath = Path.Combine(Path.GetTempPath(), "dralaria-test-" + Guid.NewGuid().ToString("N"));
            LanguageSetting.Choose("es");
            Player = GameRun.IntoTheCity(Settings.PersistentDataPath);
        }

        public void Dispose() => GameRun.Stop();
    }

    /// <summary>The games at the activity spots: walked up to, opened with Use, played through the HUD to the result.</summary>
    [Collection("Engine")]
    public class ActivitySpotTests : IClassFixture<SpanishCityFixture>
    {
        readonly LocalPlayer _player;
        readonly GameContext _context;
        ActivityController Activity => _player.Activity;

        public ActivitySpotTests(SpanishCityFixture city)
        {
            _player = city.Player;
            _context = _player.GetComponent<Interactor>().Context;
        }

        /// <summary>Keys a child tries on a game it does not know yet: digits, arrows, OK, jump, typed digits.</summary>
        static readonly Key[] Tries = { Key.Digit1, Key.Enter, Key.RightArrow, Key.Digit2, Key.Space, Key.E, Key.DownArrow, Key.Digit3, Key.LeftArrow, Key.UpArrow };

        /// <summary>
        /// Families whose one step outlasts a few hundred untaught keys (steering, boards to
        /// solve, rounds without a clock), played below by a player of their own, who knows the answers.
        /// </summary>
        static readonly string[] OwnPlayer = { "jug", "magnet", "cave", "land", "code", "link", "frog", "hunt", "bigfish", "robot", "mines", "nono", "foodchain", "pairs", "memduel", "search", "snake", "bricks", "flow", "circuit", "schulte" };

        /// <summary>One activity of each game family the shipped catalog places.</summary>
        public static IEnumerable<object[]> Families()
        {
            var catalog = DralaRia.Content.ContentLoader.LoadActivities(File.ReadAllText(Path.Combine(Settings.ResourcesRoot, "ZenvovanContent", "activities.json")));
            return catalog.All.GroupBy(a => a.Game.Split('.')[0]).Where(g => !OwnPlayer.Contains(g.Key)).Select(g => new object[] { g.First().Id });
        }

        /// <summary>Stands in front of the activity's spot as a player walks up to it, and presses Use.</summary>
        void Open(string activityId)
        {
            if (Activity.IsOpen) Activity.Close();
            _player.TestBench.Close();
            Assert.True(_context.Activities.Catalog.TryGet(activityId, out ActivityDefinition definition));
            var spot = Object.FindObjectsByType<ActivitySpot>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .First(s => s.InteractableId == definition.Spot);
            _player.GetComponent<PlayerMotor>().Teleport(spot.InteractionPoint - spot.transform.forward - Vector3.up, spot.transform.rotation);
            GameRun.Frames(3);
            Assert.Same(spot, _player.GetComponent<Interactor>().Current as ActivitySpot);
            GameRun.Tap(Key.E);
            Assert.True(Activity.IsOpen, activityId + " did not open");
            Assert.Equal(ActivityController.Screen.Intro, Activity.Current);
        }

        [Theory]
        [MemberData(nameof(Families))]
        public void EachFamilyOpensAtItsSpotAndPlaysThroughTheHudToItsResult(string activityId)
        {
            Open(activityId);
            string intro = GameRun.Screen();
            // One step, as the test station runs it, so the whole run fits in a short test.
            Activity.EnableTesting(1);
            GameRun.Tap(Key.E);
            Assert.Equal(ActivityController.Screen.Playing, Activity.Current);
            string game = Activity.Session.Game.GetType().Name;
            PlayUntaught(1500);
            Assert.True(Activity.Current == ActivityController.Screen.Result, game + " never reached its result; it stands at " + Activity.Session.Game.GetType().GetProperty("Current")?.GetValue(Activity.Session.Game) + ", status " + Activity.StatusKey + ", answers " + Activity.AnswerSerial + "; last screen:\n" + string.Join("\n", Gui.LastFrame.Where(d => !string.IsNullOrEmpty(d.Text)).Select(d => d.Text)));
            Assert.NotEqual(intro, GameRun.Screen());
            GameRun.Tap(Key.Escape);
        }

        /// <summary>Plays as a child who does not know the game yet, at most <paramref name="taps"/> keys, typing where it asks for text.</summary>
        void PlayUntaught(int taps)
        {
            for (int i = 0; i < taps && Activity.Current == ActivityController.Screen.Playing; i++)
            {
                GameRun.Tap(Tries[i % Tries.Length]);
                if (Activity.WantsText) InputFeed.Type(i % 3 == 0 ? "1\n" : "a");
            }
        }

        int Seat => _player.Index;
        int Coins => _context.Story.Progress.Work.Coins;

        /// <summary>Answers the choice questions as a player does (digit, arrows and OK, or typing), the first ones wrong, until the result shows.</summary>
        void PlayChoices(int wrongs)
        {
            ChoiceGame game = null;
            for (int i = 0; i < 400 && Activity.Current == ActivityController.Screen.Playing; i++)
            {
                game = (ChoiceGame)Activity.Session.Game;
                if (Activity.WaitsForOk) GameRun.Tap(Key.E);
                else if (game.Current != ChoiceGame.Step.Asking || game.Question == null) GameRun.Frames(1);
                else if (game.WantsText)
                {
                    InputFeed.Type(Activity.AnswerSerial < wrongs ? "x" : game.Question.Options[game.Question.Answer]);
                    GameRun.Tap(Key.Enter);
                }
                else
                {
                    int option = (game.Question.Answer + (Activity.AnswerSerial < wrongs ? 1 : 0)) % (game.Question.Options?.Count ?? game.Question.OptionPictures.Count);
                    // Number answers are picked with the arrows and OK; the others by their digit.
                    if (!ActivityController.NumberAnswers(game)) GameRun.Tap(Key.Digit1 + option);
                    else GameRun.Tap(game.Selected == option ? Key.E : game.Selected < option ? Key.RightArrow : Key.LeftArrow);
                }
            }
            Assert.True(Activity.Current == ActivityController.Screen.Result, game?.Kind + " stands at " + game?.Current + " (" + game?.QuestionFormat + ")");
        }

        [Theory]
        [InlineData("activity.mental_gym.q_true_false", Key.Digit1, GameVote.Liked)]
        [InlineData("activity.zennebex_institute.q_word_types", Key.Escape, GameVote.Skipped)]
        public void AStarredGamePaysItsCoinsAndThenAsksWhetherItWasLiked(string activityId, Key answer, GameVote vote)
        {
            Open(activityId);
            int coins = Coins, before = _context.Activities.Stars(Activity.Session.Definition.Spot, Seat);
            GameRun.Tap(Key.E);
            PlayChoices(wrongs: 1);

            int stars = _context.Activities.Stars(Activity.Session.Definition.Spot, Seat);
            Assert.InRange(stars, 1, 3);
            Assert.Equal(coins + 2 * (stars - before), Coins);
            Assert.True(Activity.AsksVote);
            GameRun.Tap(answer);
            Assert.False(Activity.AsksVote);
            Assert.Equal(ActivityController.Screen.Result, Activity.Current);
            Assert.Equal(vote, _context.Activities.Votes.Get(Seat, activityId));
            GameRun.Tap(Key.Escape);
            Assert.False(Activity.IsOpen);
        }

        [Fact]
        public void AFishingSpotOnTheJettyPutsTheCatchInTheBackpack()
        {
            Open("activity.harbour.fish_true_false");
            GameRun.Tap(Key.E);
            PlayChoices(wrongs: 0);
            Assert.True(Activity.Session.Game.Passed);

            Assert.NotEmpty(_context.Story.Backpack.Caught());
            GameRun.Tap(Key.Escape);
        }

        [Fact]
        public void AChallengeOpensOnceThreeGamesOfItsPlaceHaveStars()
        {
            if (Activity.IsOpen) Activity.Close();
            _player.TestBench.Close();
            var challenge = Object.FindObjectsByType<ChallengeSpot>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .First(c => c.InteractableId == "challenge.door.MentalGym");
            foreach (string id in new[] { "activity.mental_gym.q_true_false", "activity.mental_gym.q_stroop", "activity.mental_gym.q_flanker" })
            {
                Open(id);
                Activity.EnableTesting(1);
                GameRun.Tap(Key.E);
                PlayChoices(wrongs: 0);
                GameRun.Tap(Key.Escape);
                if (Activity.IsOpen) GameRun.Tap(Key.Escape);
            }

            _player.GetComponent<PlayerMotor>().Teleport(challenge.transform.position - challenge.transform.forward, challenge.transform.rotation);
            GameRun.Frames(3);
            Assert.Same(challenge, _player.GetComponent<Interactor>().Current as ChallengeSpot);
            GameRun.Tap(Key.E);
            Assert.NotNull(Activity.Challenge);
            GameRun.Tap(Key.E);
            // The stage is any starred game of the gym, in the order the challenge draws: the
            // family test above may have starred the darts or the clock.
            if (Activity.Session.Game is ChoiceGame) PlayChoices(wrongs: 0);
            else PlayUntaught(6000);
            Assert.Equal(1, Activity.Challenge.StagesDone);
            GameRun.Tap(Key.Escape);
        }

        [Fact]
        public void TheTestBenchRunsAGameInTestModeRatesItAndWritesItsNote()
        {
            if (Activity.IsOpen) Activity.Close();
            _player.TestBench.Close();
            var station = Object.FindObjectsByType<TestStation>(FindObjectsInactive.Include, FindObjectsSortMode.None).First();
            _player.GetComponent<PlayerMotor>().Teleport(station.transform.TransformPoint(new Vector3(0f, 0.1f, 1.2f)), Quaternion.LookRotation(-station.transform.forward));
            GameRun.Frames(3);
            Assert.Same(station, _player.GetComponent<Interactor>().Current as TestStation);
            GameRun.Tap(Key.E);
            var bench = _player.TestBench;
            Assert.Equal(TestBench.Stage.Pick, bench.Current);

            InputFeed.Type(_context.Text.Get("activity.trios_word_types.title"));
            GameRun.Tap(Key.LeftArrow);
            GameRun.Tap(Key.Enter);
            Assert.Equal("activity.zennebex_institute.trios_word_types", bench.Playing.Id);
            Assert.True(Activity.Testing);
            GameRun.Tap(Key.E);
            for (int i = 0; i < 300 && Activity.Current == ActivityController.Screen.Playing; i++) GameRun.Tap(Tries[i % Tries.Length]);
            GameRun.Tap(Key.Escape);
            Assert.Equal(TestBench.Stage.Notes, bench.Current);

            GameRun.Tap(Key.RightArrow);
            GameRun.Tap(Key.RightArrow);
            InputFeed.Type("bien");
            GameRun.Tap(Key.Enter);
            Assert.Equal("test.bench.kept", bench.MessageKey);
            string notes = string.Join("\n", Directory.GetFiles(TestStation.NotesFolder()).Select(File.ReadAllText));
            Assert.Contains("activity.zennebex_institute.trios_word_types", notes);
            Assert.Contains("bien", notes);
        }

        /// <summary>
        /// Opens the activity at its spot for a run of three steps and plays it as a player who
        /// knows the answers and misses the first step: OK through each answer pause, else the
        /// key <paramref name="pick"/> gives for the game and whether this step is to be missed
        /// (none: a frame passes), to the result, which passes with a star.
        /// </summary>
        void PlayKnowing<T>(string activityId, Func<T, bool, Key?> pick) where T : IStepRun
        {
            Open(activityId);
            Activity.EnableTesting(3);
            GameRun.Tap(Key.E);
            for (int i = 0; i < 6000 && Activity.Current == ActivityController.Screen.Playing; i++)
            {
                var game = (T)Activity.Session.Game;
                if (Activity.WaitsForOk) GameRun.Tap(Key.E);
                else if (pick(game, game.StepsAnswered == 0) is Key key) GameRun.Tap(key);
                else GameRun.Frames(1);
            }
            Assert.Equal(ActivityController.Screen.Result, Activity.Current);
            var run = (IStepRun)Activity.Session.Game;
            Assert.Equal((3, 2), (run.StepsAnswered, run.CorrectSteps));
            Assert.True(Activity.Session.Game.Passed);
            Assert.InRange(_context.Activities.Stars(Activity.Session.Definition.Spot, Seat), 1, 3);
            GameRun.Tap(Key.Escape);
        }

        /// <summary>The arrow key for a step sideways or, without one, up or down.</summary>
        static Key Arrow(int dx, int dy) => dx < 0 ? Key.LeftArrow : dx > 0 ? Key.RightArrow : dy < 0 ? Key.UpArrow : Key.DownArrow;

        /// <summary>The arrow key for a step from one square of a board to another.</summary>
        static Key Towards(int from, int to, int columns) => Arrow(to % columns - from % columns, to / columns - from / columns);

        [Fact]
        public void JugsArePouredAlongTheShortestWayAfterRunningOutOfMoves() => PlayKnowing<JugGame>("activity.science_lab.jug_pour", (jug, miss) =>
        {
            if (jug.Current != JugGame.Step.Pouring) return null;
            // A miss fills the first jug and pours it away until the moves run out.
            int from = jug.Amounts[0] == 0 ? 0 : 1, to = from == 0 ? 1 : jug.Sink;
            if (!miss)
            {
                int[] next = jug.Puzzle.Way[jug.Puzzle.Moves - jug.MovesLeft + 1];
                (from, to) = Enumerable.Range(0, jug.Sink).SelectMany(f => Enumerable.Range(1, jug.Sink).Select(t => (f, t)))
                    .First(p => JugMaker.Move(jug.Puzzle.Capacities, jug.Amounts, p.f - 1, p.t == jug.Sink ? -1 : p.t - 1)?.SequenceEqual(next) == true);
            }
            int place = jug.Selected < 0 ? from : to;
            return place != jug.Cursor ? Arrow(place - jug.Cursor, 0) : Key.E;
        });

        [Fact]
        public void AMagnetDrawsTheBallRoundTheHolesIntoTheRightCupAfterAWrongOne() => PlayKnowing<MagnetGame>("activity.science_lab.magnet_materials", (magnet, miss) =>
        {
            if (magnet.Current != MagnetGame.Step.Tap || magnet.Moving) return null;
            // The fewest magnet steps from where the ball rests to its cup, each straight roll
            // clear of the holes and the other cups.
            int cup = (magnet.Good + (miss ? 1 : 0)) % MagnetGame.Answers;
            (double, double) At((int i, int j) c) => (magnet.MagnetX + c.i * MagnetGame.StepX, magnet.MagnetY + c.j * MagnetGame.StepY);
            var first = new Dictionary<(int, int), Key> { [(0, 0)] = Key.None };
            var queue = new Queue<(int, int)>(new[] { (0, 0) });
            while (queue.Count > 0)
            {
                var (i, j) = queue.Dequeue();
                foreach (var (di, dj) in new[] { (0, -1), (-1, 0), (1, 0), (0, 1) })
                {
                    var (a, b) = (At((i, j)), At((i + di, j + dj)));
                    Key step = (i, j) == (0, 0) ? Arrow(di, dj) : first[(i, j)];
                    if (Gap(a, b, magnet.Cups[cup]) < magnet.Cup - 0.01) return step;
                    if (first.ContainsKey((i + di, j + dj)) || b.Item1 < 0 || b.Item1 > 1 || b.Item2 < 0 || b.Item2 > MagnetGame.Depth
                        || magnet.Holes.Any(h => Gap(a, b, h) < MagnetGame.HoleRadius + 0.01) || magnet.Cups.Any(c => Gap(a, b, c) < magnet.Cup + 0.01)) continue;
                    first[(i + di, j + dj)] = step;
                    queue.Enqueue((i + di, j + dj));
                }
            }
            return null;
        });

        /// <summary>How near the straight roll from a to b comes to p.</summary>
        static double Gap((double x, double y) a, (double x, double y) b, (double x, double y) p)
        {
            double dx = b.x - a.x, dy = b.y - a.y, t = Math.Clamp(((p.x - a.x) * dx + (p.y - a.y) * dy) / (dx * dx + dy * dy), 0, 1);
            return Math.Sqrt(Math.Pow(a.x + t * dx - p.x, 2) + Math.Pow(a.y + t * dy - p.y, 2));
        }

        [Fact]
        public void ACaveIsWalkedToTheRightGemAfterAWrongOne() => PlayKnowing<CaveGame>("activity.explorers_house.cave_rivers_mountains", (cave, miss) =>
        {
            if (cave.Current != CaveGame.Step.Walking) return null;
            int gem = cave.Gems[(cave.Good + (miss ? 1 : 0)) % cave.Gems.Count];
            int next = cave.Towards(cave.X + cave.Y * CaveGame.Columns, gem, roundGems: true);
            return next < 0 ? null : Arrow(next % CaveGame.Columns - cave.X, next / CaveGame.Columns - cave.Y);
        });

        [Fact]
        public void LandIsFencedInRowsToTheSumAfterTakingTooMuch() => PlayKnowing<LandGame>("activity.market.land_interest", (land, miss) =>
        {
            if (land.Current != LandGame.Step.Walking) return null;
            // Rows are fenced from the left path while the guard is well below; a miss fences the
            // second row whole, which wins the first with it.
            int row = land.Won / 10 + (miss ? 2 : 1), length = miss ? 10 : Math.Min(10, land.Ask.Coins - land.Won);
            if (land.Fence.Count > 0) return land.X < length || length == 10 ? Key.RightArrow : Key.UpArrow;
            if ((land.X, land.Y) == (0, row)) return land.GuardY >= row + 4 ? Key.RightArrow : null;
            return land.X > 0 ? Key.LeftArrow : land.Y < row ? Key.DownArrow : Key.UpArrow;
        });

        [Fact]
        public void ACodeIsTypedAfterSpendingEveryGuessOnOthers() => PlayKnowing<CodeGame>("activity.puzzle_workshop.code_lock", (code, miss) =>
        {
            if (code.Current != CodeGame.Step.Guessing) return null;
            int[] guess = miss
                ? Enumerable.Range(0, 10000).Select(n => Enumerable.Range(0, code.Length).Select(i => n / (int)Math.Pow(code.Digits, i) % code.Digits + 1).ToArray())
                    .First(d => d.Distinct().Count() == code.Length && !d.SequenceEqual(code.Secret) && !code.Tries.Any(t => t.Digits.SequenceEqual(d)))
                : code.Secret;
            return code.Draft.Count < code.Length ? Key.Digit1 + guess[code.Draft.Count] - 1 : Key.E;
        });

        [Fact]
        public void TermsAreLinkedToTheirMatchesAfterAWrongLink() => PlayKnowing<LinkGame>("activity.academy.link_times", (link, miss) =>
        {
            if (link.Current == LinkGame.Step.Studying) return Key.E;
            if (link.Current != LinkGame.Step.Joining) return null;
            int side = link.PickedLeft < 0 ? 0 : 1;
            int row = side == 0 ? link.LeftDone.IndexOf(false) : (link.Round.Partner[link.PickedLeft] + (miss ? 1 : 0)) % link.Round.Right.Count;
            return link.CursorSide != side ? Arrow(side - link.CursorSide, 0) : link.CursorRow != row ? Key.DownArrow : Key.E;
        });

        [Fact]
        public void TokensAreHuntedAfterTouchingAnOddOne() => PlayKnowing<HuntGame>("activity.explorers_house.hunt_tokens", (hunt, miss) =>
        {
            if (hunt.Current != HuntGame.Step.Hunting) return null;
            var cells = hunt.Round.Cells;
            int cell = Enumerable.Range(0, cells.Length).First(c => miss ? cells[c] != hunt.Round.Target : cells[c] == hunt.Round.Target && !hunt.Found(c));
            int columns = hunt.Round.Columns;
            return cell != hunt.Cursor ? Arrow(cell % columns - hunt.Cursor % columns, cell / columns - hunt.Cursor / columns) : Key.E;
        });

        [Fact]
        public void TheFrogHopsToTheFlysPadAfterMissingItsTries() => PlayKnowing<FrogGame>("activity.sports_centre.frog_hop", (frog, miss) =>
        {
            if (frog.Current != FrogGame.Step.Hopping || frog.Sounding) return null;
            int pad = miss ? Enumerable.Range(0, frog.Round.Notes.Count).First(p => p != frog.Round.Start && p != frog.Round.Target && !frog.Tried[p]) : frog.Round.Target;
            return Key.Digit1 + pad;
        });

        [Fact]
        public void TheSnakeIsSteeredToItsFoodInOrderAfterBitingTheWrongOne() => PlayKnowing<SnakeGame>("activity.study_hall.snake_numbers", (snake, miss) =>
        {
            if (snake.Current != SnakeGame.Step.Steering) return null;
            // The one to bite: the next in order, or on a miss any other still on the grass.
            int goal = miss ? snake.Food.Where((f, i) => f >= 0 && i != snake.Eaten).First() : snake.Food[snake.Eaten];
            // Squares counted out from it over the grass, round the body and the other food.
            var far = new Dictionary<int, int> { [goal] = 0 };
            var way = new Queue<int>(far.Keys);
            (int dx, int dy)[] sides = { (1, 0), (-1, 0), (0, 1), (0, -1) };
            int Beside(int square, (int dx, int dy) side)
            {
                int x = square % SnakeGame.Columns + side.dx, y = square / SnakeGame.Columns + side.dy;
                return x >= 0 && y >= 0 && x < SnakeGame.Columns && y < SnakeGame.Rows ? y * SnakeGame.Columns + x : -1;
            }
            while (way.Count > 0)
            {
                int square = way.Dequeue();
                foreach (var side in sides)
                    if (Beside(square, side) is var next && next >= 0 && !far.ContainsKey(next) && !snake.Body.Contains(next) && !snake.Food.Contains(next))
                    { far[next] = far[square] + 1; way.Enqueue(next); }
            }
            var step = sides.Where(s => Beside(snake.Body[0], s) is var next && next >= 0 && next != snake.Body[1])
                .OrderBy(s => far.TryGetValue(Beside(snake.Body[0], s), out int d) ? d : int.MaxValue).First();
            return Arrow(step.dx, step.dy);
        });

        [Fact]
        public void TheTrayCatchesTheRightDropsMovedWithTheArrowsAfterCatchingAWrongOne() => PlayKnowing<BricksGame>("activity.study_hall.bricks_sums", (bricks, miss) =>
        {
            if (bricks.Current != BricksGame.Step.Playing) return null;
            if (!bricks.Moving) return Key.RightArrow;
            // The tray waits under the lowest drop it wants, and steps aside from one it doesn't that is about to land on it.
            var wanted = bricks.Drops.Where(d => d.Good != miss).OrderByDescending(d => d.Y).FirstOrDefault();
            var landing = bricks.Drops.FirstOrDefault(d => d.Good == miss && d.Y > BricksGame.TrayY - 0.2 && d.Y < BricksGame.TrayY && Math.Abs(d.X - bricks.TrayX) < BricksGame.TrayHalf + 0.05);
            double goal = landing != null ? landing.X + (landing.X < 0.5 ? 0.3 : -0.3) : wanted?.X ?? bricks.TrayX;
            return Math.Abs(goal - bricks.TrayX) < 0.06 ? null : goal < bricks.TrayX ? Key.LeftArrow : Key.RightArrow;
        });

        [Fact]
        public void ColoursAreJoinedAlongTheirWaysAfterRubbingOutTooOften() => PlayKnowing<FlowGame>("activity.puzzle_workshop.flow_pairs", (flow, miss) =>
        {
            if (flow.Current != FlowGame.Step.Solving) return null;
            if (miss)
            {
                // A miss draws the first colour a square out from its dot, lets go, and starts it
                // again from the dot, until the erasures run out.
                var first = flow.Solution[0];
                if (flow.Selected == 0) return flow.Paths[0].Count == 1 ? Towards(flow.Cursor, first[1], flow.Size) : Key.E;
                return flow.Cursor != first[0] ? Towards(flow.Cursor, first[0], flow.Size) : Key.E;
            }
            // Each colour in turn is picked up at its dot and drawn along the board's own way.
            int colour = Enumerable.Range(0, flow.Pairs).First(c => !flow.Joined(c));
            var way = flow.Solution[colour];
            var path = flow.Paths[colour];
            if (flow.Selected == colour && flow.Cursor == path[^1]) return Towards(flow.Cursor, way[path.Count], flow.Size);
            int start = path.Count == 0 ? way[0] : path[^1];
            return flow.Cursor != start ? Towards(flow.Cursor, start, flow.Size) : Key.E;
        });

        [Fact]
        public void TheLampIsLitByTurningTheWayRightAfterTakingAHint() => PlayKnowing<CircuitGame>("activity.puzzle_workshop", (circuit, miss) =>
        {
            if (circuit.Current != CircuitGame.Step.Solving) return null;
            // A miss asks for a hint first: the lamp lit with it counts as wrong.
            if (miss && circuit.Board.HintsUsed == 0) return Key.H;
            // The first tile of the way that is not turned right yet, walked to and turned.
            var (x, y) = Enumerable.Range(0, circuit.Width * circuit.Height).Select(i => (x: i % circuit.Width, y: i / circuit.Width))
                .First(t => circuit.Board.OnPath(t.x, t.y) && circuit.Tile(t.x, t.y) != circuit.Board.SolutionTile(t.x, t.y));
            return (x, y) != (circuit.CursorX, circuit.CursorY) ? Arrow(x - circuit.CursorX, y - circuit.CursorY) : Key.E;
        });

        [Fact]
        public void TheNumbersArePressedInTheirOrderAfterTooManyWrongOnes() => PlayKnowing<SchulteGame>("activity.zennebex_schulte", (schulte, miss) =>
        {
            if (schulte.Current != SchulteGame.Step.Searching) return null;
            // The next number's cell, walked to and pressed; a miss presses one that is not next until the mistakes run out.
            int cell = Enumerable.Range(0, schulte.CellCount).First(c => !schulte.IsFound(c) && (schulte.Cell(c) == schulte.Next) != miss);
            return cell != schulte.Cursor ? Towards(schulte.Cursor, cell, schulte.Size) : Key.E;
        });

        /// <summary>Opens the activity at its spot and starts a run of the given length, as the test station does.</summary>
        T Begin<T>(string activityId, int steps)
        {
            // The mouse rests in the corner: a pointer left over the tank or the pond by an earlier test steers them.
            InputFeed.MoveMouse(0f, 0f);
            Open(activityId);
            Activity.EnableTesting(steps);
            GameRun.Tap(Key.E);
            return (T)Activity.Session.Game;
        }

        /// <summary>Plays until the result shows (OK through each answer pause, else one move of the player), with a step won and one lost.</summary>
        void PlayToResult(Action move, int moves = 300)
        {
            for (int i = 0; i < moves && Activity.Current == ActivityController.Screen.Playing; i++)
                if (Activity.WaitsForOk) GameRun.Tap(Key.E);
                else move();
            Assert.True(Activity.Current == ActivityController.Screen.Result, "it stands at " + Activity.Session.Game.GetType().GetProperty("Current")?.GetValue(Activity.Session.Game) + ", answers " + string.Join(",", Activity.AnswerOrder));
            Assert.Contains(true, Activity.AnswerOrder);
            Assert.Contains(false, Activity.AnswerOrder);
        }

        /// <summary>Whether the player has given its one wrong answer yet.</summary>
        bool Missed => Activity.AnswerOrder.Contains(false);

        /// <summary>Walks a grid's cursor to a cell with the arrows, across and down by turns (a short last row stops one of them), and presses OK there.</summary>
        static void PressAt(Func<int> cursor, int width, int cell)
        {
            for (int i = 0; i < 40 && cursor() != cell; i++)
            {
                int at = cursor();
                bool across = at % width != cell % width && (i % 2 == 0 || at / width == cell / width);
                GameRun.Tap(across ? (at % width < cell % width ? Key.RightArrow : Key.LeftArrow) : at < cell ? Key.DownArrow : Key.UpArrow);
            }
            GameRun.Tap(Key.E);
        }

        [Fact]
        public void PairsAreFoundWithTheArrowsAfterOneMiss()
        {
            var game = Begin<PairsGame>("activity.memory_lab_pairs", 1);
            PlayToResult(() =>
            {
                if (game.Current != PairsGame.Step.Choosing) { GameRun.Frames(1); return; }
                var left = Enumerable.Range(0, game.CardCount).Where(c => !game.IsMatched(c)).ToList();
                int other = left.Skip(1).First(c => game.Symbol(c) == game.Symbol(left[0]) == Missed);
                PressAt(() => game.Cursor, game.Width, left[0]);
                PressAt(() => game.Cursor, game.Width, other);
            });
        }

        [Fact]
        public void MinesAreClearedWithTheArrowsAfterOneSprungTrap()
        {
            var game = Begin<MinesGame>("activity.puzzle_workshop.mines_clues", 3);
            PlayToResult(() =>
            {
                if (game.Current != MinesGame.Step.Solving) { GameRun.Frames(1); return; }
                PressAt(() => game.Cursor, game.Size, Enumerable.Range(0, game.Size * game.Size).First(c => !game.Opened[c] && game.Trap[c] != Missed));
            });
        }

        [Fact]
        public void ANonogramIsPaintedWithTheArrowsAfterOneLostBoard()
        {
            var game = Begin<NonoGame>("activity.puzzle_workshop.nono_picture", 3);
            PlayToResult(() =>
            {
                if (game.Current != NonoGame.Step.Solving) { GameRun.Frames(1); return; }
                PressAt(() => game.Cursor, game.Size, Enumerable.Range(0, game.Size * game.Size).First(c => !game.Painted[c] && !game.Empty[c] && game.Picture[c] == Missed));
            });
        }

        [Fact]
        public void AMemoryDuelIsWonWithTheArrowsAfterOneLostToTheFox()
        {
            var game = Begin<MemDuelGame>("activity.memory_lab.memduel_times", 3);
            PlayToResult(() =>
            {
                if (game.Current != MemDuelGame.Step.Mine) { GameRun.Frames(5); return; }
                var left = Enumerable.Range(0, game.Cards.Count).Where(c => game.Owner[c] == 0).ToList();
                int first = game.Open.Count > 0 ? game.Open[0] : left[0];
                int other = left.Where(c => c != first).OrderBy(c => game.PairOf[c] == game.PairOf[first] == Missed ? 0 : 1).First();
                if (game.Open.Count == 0) PressAt(() => game.Selected, MemDuelGame.Columns, first);
                PressAt(() => game.Selected, MemDuelGame.Columns, other);
            }, 600);
        }

        [Fact]
        public void AWordIsFoundInTheSearchWithTheArrowsAfterOneDecoy()
        {
            var game = Begin<SearchGame>("activity.hawkins_centre.search_describe_character", 3);
            PlayToResult(() =>
            {
                if (game.Current != SearchGame.Step.Searching) { GameRun.Frames(1); return; }
                var word = game.Round.Words.OrderBy(w => w.Good == Missed ? 0 : 1).First();
                PressAt(() => game.CursorRow * game.Round.Size + game.CursorCol, game.Round.Size, word.Row * game.Round.Size + word.Col);
                PressAt(() => game.CursorRow * game.Round.Size + game.CursorCol, game.Round.Size, word.EndRow * game.Round.Size + word.EndCol);
            });
        }

        [Fact]
        public void TheRobotIsProgrammedWithTheDigitsAndSentOffAfterOneMiss()
        {
            var game = Begin<RobotGame>("activity.explorers_house.robot_guide", 3);
            PlayToResult(() =>
            {
                if (game.Current != RobotGame.Step.Writing) { GameRun.Frames(1); return; }
                foreach (int block in Missed ? game.Round.Solution : new List<int> { RobotMaker.Left })
                    GameRun.Tap(Key.Digit1 + block);
                PressAt(() => game.Cursor, game.Blocks + 1, game.Blocks);
            });
        }

        /// <summary>
        /// Keeps the net in the middle of the tank and takes it a row up or down (the arrows move it
        /// 0.12) to meet the nearest swimmer it wants, keeping out of the rows where one it must not
        /// touch is about to pass.
        /// </summary>
        static void Steer(double netY, IEnumerable<(double X, double Y, int Direction, double Speed, bool Wanted)> swimmers)
        {
            var coming = swimmers.Select(s => (s.Y, s.Wanted, Time: s.Direction * (0.5 - s.X) / s.Speed)).Where(s => s.Time > -0.12).ToList();
            int RowOf(double y) => Math.Clamp((int)Math.Round((y - 0.5) / 0.12), -3, 3);
            bool Safe(int row) => !coming.Any(s => !s.Wanted && Math.Abs(s.Y - (0.5 + 0.12 * row)) < 0.14 && s.Time < 0.5);
            int at = RowOf(netY);
            int? goal = coming.Where(s => s.Wanted && Safe(RowOf(s.Y))).OrderBy(s => s.Time).Select(s => (int?)RowOf(s.Y)).FirstOrDefault();
            int to = goal ?? (Safe(at) ? at : Enumerable.Range(-3, 7).Where(Safe).OrderBy(r => Math.Abs(r - at)).FirstOrDefault());
            int next = at + Math.Sign(to - at);
            if (next == at || !Safe(next)) { GameRun.Frames(1); return; }
            GameRun.Tap(next > at ? Key.DownArrow : Key.UpArrow);
            GameRun.Frames(3);
        }

        [Fact]
        public void TheBigFishGrowsOnSmallerFishSteeredWithTheArrowsAfterMeetingABiggerOne()
        {
            var game = Begin<BigFishGame>("activity.market.bigfish_sums", 3);
            PlayToResult(() =>
            {
                if (game.Current != BigFishGame.Step.Swimming) { GameRun.Frames(1); return; }
                Steer(game.Y, game.Fish.Select(f => (f.X, f.Y, f.Direction, f.Speed, f.Tenths < game.Me == Missed)).ToList());
            }, 3000);
        }

        [Fact]
        public void TheFoodChainAnimalEatsItsFoodSteeredWithTheArrowsAfterMeetingItsHunter()
        {
            var game = Begin<FoodChainGame>("activity.farm.foodchain_roam", 3);
            PlayToResult(() =>
            {
                if (game.Current != FoodChainGame.Step.Roaming) { GameRun.Frames(1); return; }
                Steer(game.Y, game.Creatures.Select(c => (c.X, c.Y, c.Direction, c.Speed, c.Hunter != Missed)).ToList());
            }, 3000);
        }
    }
}
