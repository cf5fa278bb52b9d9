/*
 * Tests screen helpers as pure functions: minimap turning, zoom and tiling, menu scaling, volume
 * steps and controls lines. It then plays three question games inside a running city, pressing
 * keys and reading the text drawn in the last GUI frame. Each in-game test starts with
 * GameRun.IntoTheCity and reaches its game through PlayAt. It always calls GameRun.Stop in
 * finally, so the next test does not begin with a game still running. The Engine collection makes
 * xUnit run these tests one at a time with the other classes in that collection, rather than in
 * parallel.
 */
using System.Linq;
using DralaRia.Content;
using DralaRia.Game.Interaction;
using DralaRia.Game.Player;
using DralaRia.Game.World;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Spot;
using DralaRia.Tests.Game;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityStandIn;
using Xunit;

namespace DralaRia.Tests.Content
{
    [Collection("Engine")]
    public class ScreenTests
    {
        [Fact]
        public void TheMapTurnsZoomsAndTilesAsTheScreenShowsIt()
        {
            // With a 90-degree turn, minimap point (30, 40) maps to world (40, -30).
            // WorldToMinimap with the same angle maps it back.
            var (east, north) = MapMath.MinimapToWorld(30f, 40f, 90f);
            var (x, y) = MapMath.WorldToMinimap(east, north, 90f);
            Assert.Equal((40f, -30f), (east, north), new Near());
            Assert.Equal((30f, 40f), (x, y), new Near());

            float px = 300f, py = 400f;
            // The point (300, 400) lies 500 from the centre, past radius 100. It is pulled in
            // along the same direction to (60, 80), and the call returns true.
            Assert.True(MapMath.ClampToCircle(ref px, ref py, 100f));
            Assert.Equal((60f, 80f), (px, py), new Near());
            Assert.Equal(72f, MapMath.Zoom(200f, 2f, 1000f), 3);
            // A zoom that would go below the smallest allowed span stops at MinSpan.
            Assert.Equal(MapMath.MinSpan, MapMath.Zoom(200f, 10f, 30f));
            // A view 100 wide inside 0 to 500 can be centred no further than 450. A view 900 wide,
            // wider than the whole span, is centred at 250.
            Assert.Equal(450f, MapMath.ClampCentre(480f, 0f, 500f, 100f));
            Assert.Equal(250f, MapMath.ClampCentre(10f, 0f, 500f, 900f));
            // With tiles of 128, the edge at -10 falls in tile -1, not tile 0, and the far edge
            // stays in tile 0.
            Assert.Equal((-1, 0), MapMath.TileRange(-10f, 100f, 128f));
            Assert.Equal(0, MapMath.DetailLevel(1f, 1f));
            Assert.Equal(2, MapMath.DetailLevel(0.2f, 1f));
            // A bearing of 100 lies in eighth 2 of the circle. Thirty against sixty wraps to 330
            // rather than -30.
            Assert.Equal((2, 330f), (MapMath.EighthOf(100f), MapMath.DialAngle(30f, 60f)));
            // Distances round to steps that grow with their size: 12.5 becomes 10, 247 becomes 250
            // and 1520 becomes 1500.
            Assert.Equal((10, 250, 1500), (MapMath.RoundedDistance(12.5f), MapMath.RoundedDistance(247f), MapMath.RoundedDistance(1520f)));
            Assert.Equal(130f, MapMath.FollowCursor(100f, 180f, 60f, 10f));
        }

        [Fact]
        public void MenuTextScalesWithHeightAndNarrowWindows()
        {
            // A full-size window scales by 1. A 700-wide window scales by 700/820 even at full
            // height. With no minimum width, a height of 540 halves the scale.
            Assert.Equal(1f, UiScale.Of(1920f, 1080f, UiScale.HudMinWidth));
            Assert.Equal(700f / 820f, UiScale.Of(700f, 1080f, UiScale.HudMinWidth), 4);
            Assert.Equal(0.5f, UiScale.Of(100f, 540f, 0f), 4);
        }

        [Fact]
        public void VolumeLevelsMoveInStepsOfFive()
        {
            // Levels snap to the nearest multiple of five: 42 goes to 40 and 43 goes to 45.
            Assert.Equal(40, VolumeLevels.Snap(42));
            Assert.Equal(45, VolumeLevels.Snap(43));
            // Moving by steps clamps to the range, so 95 plus three steps stops at 100 and 5 minus
            // two steps stops at 0.
            Assert.Equal(100, VolumeLevels.Move(95, 3));
            Assert.Equal(0, VolumeLevels.Move(5, -2));
            // A fraction of 0.33 is 33, which snaps to 35. Seven tenths is 70.
            Assert.Equal(35, VolumeLevels.AtFraction(0.33f));
            Assert.Equal(70, VolumeLevels.FromTenths(7));
            // StepsFrom gives the direction only: any positive input is one step up, a negative
            // input is one step down, and 0.005 is treated as no step.
            Assert.Equal((1, 0, -1), (VolumeLevels.StepsFrom(0.5f), VolumeLevels.StepsFrom(0.005f), VolumeLevels.StepsFrom(-2f)));
        }

        [Fact]
        public void ControlsLinesKeepOnlyTheDeviceInUse()
        {
            const string line = "W/Up / Left stick: walk · hold to run";
            // With both devices shown, the line splits at its colon into the keys and the action,
            // both unchanged.
            Assert.True(ControlsLine.Split(line, true, true, out var keys, out var action));
            Assert.Equal(("W/Up / Left stick", "walk · hold to run"), (keys, action));
            // For keyboard only, the part of the keys before " / " is kept.
            ControlsLine.Split(line, true, false, out keys, out action);
            Assert.Equal(("W/Up", "walk · hold to run"), (keys, action));
            // For pad only, the stick part is kept, and the action loses its "hold to run" tail.
            ControlsLine.Split(line, false, true, out keys, out action);
            Assert.Equal(("Left stick", "walk"), (keys, action));

            // A line with no keys for the device in use is dropped, and Split returns false.
            Assert.False(ControlsLine.Split("Esc: menu", false, true, out _, out _));
            // A line with no colon is kept, with null keys and the whole text as its action.
            Assert.True(ControlsLine.Split("Have fun", false, true, out keys, out action));
            Assert.Null(keys);
            Assert.Equal("Have fun", action);
        }

        [Fact]
        public void AChoiceGameAnsweredWrongShowsTheRightAnswersText()
        {
            LocalPlayer player = GameRun.IntoTheCity();
            try
            {
                var text = player.GetComponent<Interactor>().Context.Text;
                var game = PlayAt<ChoiceGame>(player, "activity.mental_gym.q_true_false");
                Assert.True(GameRun.Until(() => game.Current == ChoiceGame.Step.Asking && game.Question != null, 200));
                // Pressing the key one past the right answer, wrapping at the number of options,
                // always picks a wrong option. With answer 1 of 2 options, the key pressed is
                // Digit1 itself.
                GameRun.Tap(Key.Digit1 + (game.Question.Answer + 1) % game.Question.Options.Count);

                Assert.Equal(ChoiceGame.Step.Wrong, game.Current);
                string answer = game.Question.Options[game.Question.Answer];
                var drawn = Gui.LastFrame.Select(d => d.Text).ToList();
                // The raw answer key must not be drawn; only its looked-up text may appear.
                Assert.DoesNotContain(answer, drawn);
                // Once on its pill and once, large, as the answer.
                Assert.Equal(2, drawn.Count(t => t == text.Get(answer)));
            }
            finally { GameRun.Stop(); }
        }

        [Fact]
        public void TheColourGameExplainsAWrongAnswerWithTheColourTheWordIsDrawnIn()
        {
            LocalPlayer player = GameRun.IntoTheCity();
            try
            {
                var text = player.GetComponent<Interactor>().Context.Text;
                var game = PlayAt<ChoiceGame>(player, "activity.mental_gym.q_stroop");
                // A word drawn in its own colour is answered right, until one is drawn in another.
                Question question = null;
                // Comparing against the previous question waits for a new question after each
                // right answer. If none comes within Until's limit, the loop ends.
                while (GameRun.Until(() => game.Current == ChoiceGame.Step.Asking && game.Question != question, 400))
                {
                    question = game.Question;
                    // Values[0] holds the ink colour and Text holds the word key. The loop stops
                    // at the first word drawn in a colour other than the one it names.
                    if (question.Picture.Text != Token.ColorKey(question.Picture.Values[0])) break;
                    GameRun.Tap(Key.Digit1 + question.Answer);
                }
                GameRun.Tap(Key.Digit1 + (question.Answer + 1) % question.Options.Count);

                Assert.Equal(ChoiceGame.Step.Wrong, game.Current);
                string drawnIn = text.Get(Token.ColorKey(question.Picture.Values[0]));
                string says = text.Get(question.Picture.Text);
                // The explanation is taken to be the first drawn text that is longer than both
                // names together and contains both of them.
                string why = Gui.LastFrame.Select(d => d.Text).First(t => t != null && t.Length > drawnIn.Length + says.Length && t.Contains(drawnIn) && t.Contains(says));
                // The expected phrase follows the active language, English or Spanish.
                Assert.Contains(text.Language == "en" ? "The ink is " + drawnIn : "escrita en " + drawnIn, why);
            }
            finally { GameRun.Stop(); }
        }

        [Fact]
        public void TheTreasureSignNamesTheSquareTheTreasureIsIn()
        {
            LocalPlayer player = GameRun.IntoTheCity();
            try
            {
                var game = PlayAt<SpotGame>(player, "activity.explorers_house.spot_treasure");
                Assert.True(GameRun.Until(() => game.Current == SpotGame.Step.Looking, 400));
                GameRun.Frames(1);

                var round = game.Round;
                // Cells count row by row. With 5 columns, cell 7 is column 2 of row 1, so its
                // label is column label 2 followed by row label 1.
                string square = round.ColumnLabels[game.Asked.Cell % round.Columns] + round.RowLabels[game.Asked.Cell / round.Columns];
                // The sign must contain the square within a longer text, so a bare grid label
                // drawn on its own does not count.
                Assert.Contains(Gui.LastFrame.Select(d => d.Text), t => t != null && t != square && t.Contains(square));
            }
            finally { GameRun.Stop(); }
        }

        /// <summary>Walks up to an activity's spot and starts its game, as a player does with E.</summary>
        static T PlayAt<T>(LocalPlayer player, string activityId)
        {
            // FindObjectsInactive.Include also finds spots whose objects are inactive. First
            // throws if no spot has this id.
            var spot = Object.FindObjectsByType<ActivitySpot>(FindObjectsInactive.Include, FindObjectsSortMode.None).First(s => s.InteractableId == activityId);
            // The player is placed one unit behind the interaction point, against the spot's
            // forward direction, and one unit lower, turned to the spot's rotation.
            player.GetComponent<PlayerMotor>().Teleport(spot.InteractionPoint - spot.transform.forward - Vector3.up, spot.transform.rotation);
            GameRun.Frames(3);
            GameRun.Tap(Key.E);
            GameRun.Tap(Key.E);
            // The cast throws InvalidCastException if the game that started is not a T.
            return (T)player.Activity.Session.Game;
        }

        sealed class Near : System.Collections.Generic.IEqualityComparer<(float, float)>
        {
            /// <summary>
            /// Tuples count as equal when both parts differ by less than 0.001, which absorbs float
            /// rounding in the map maths.
            /// </summary>
            public bool Equals((float, float) a, (float, float) b) =>
                System.Math.Abs(a.Item1 - b.Item1) < 0.001f && System.Math.Abs(a.Item2 - b.Item2) < 0.001f;
            /// <summary>
            /// A constant hash puts every value in one bucket, so equality is always left to
            /// Equals.
            /// </summary>
            public int GetHashCode((float, float) value) => 0;
        }
    }
}
