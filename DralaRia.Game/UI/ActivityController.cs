/*
 * Runs one minigame session from the intro screen through play to a result screen. It turns each
 * frame's player input into calls on whichever game is loaded, and turns that game's state back
 * into sound cue names, a status text key, a streak and right or wrong events. Handle is the entry
 * point for each frame: on the intro it adjusts the question count and starts play; while playing
 * it ticks the session, passes input to the handler for that game type, counts newly graded steps
 * and finishes once the session is done; on the result screen it handles retry, the next challenge
 * stage, voting and closing. Open resets the controller for a session, and Close clears races,
 * votes and callbacks, reporting a session that is dropped mid-play. Fields such as _lastLit and
 * the per-game counters carry values from one frame to the next so that each change fires only one
 * cue.
 */
using System;
using System.Collections.Generic;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Games;
using DralaRia.MiniGames.Catch;
using DralaRia.MiniGames.Link;
using DralaRia.MiniGames.Questions;
using DralaRia.MiniGames.Order;
using DralaRia.MiniGames.Search;
using DralaRia.MiniGames.Spot;
using DralaRia.MiniGames.Spell;
using DralaRia.MiniGames.Cross;
using DralaRia.MiniGames.Whack;
using DralaRia.MiniGames.Snake;
using DralaRia.MiniGames.BigFish;
using DralaRia.MiniGames.CoinRain;
using DralaRia.MiniGames.Darts;
using DralaRia.MiniGames.MemDuel;
using DralaRia.MiniGames.FoodChain;
using DralaRia.MiniGames.Archery;
using DralaRia.MiniGames.ClockStop;
using DralaRia.MiniGames.Fall;
using DralaRia.MiniGames.Flap;
using DralaRia.MiniGames.Bricks;
using DralaRia.MiniGames.Merge;
using DralaRia.MiniGames.Defend;
using DralaRia.MiniGames.Mines;
using DralaRia.MiniGames.Code;
using DralaRia.MiniGames.Nono;
using DralaRia.MiniGames.Flow;
using DralaRia.MiniGames.Hidden;
using DralaRia.MiniGames.Hop;
using DralaRia.MiniGames.Slice;
using DralaRia.MiniGames.Stand;
using DralaRia.MiniGames.Area;
using DralaRia.MiniGames.Jug;
using DralaRia.MiniGames.Shop;
using DralaRia.MiniGames.Melody;
using DralaRia.MiniGames.Drum;
using DralaRia.MiniGames.Safe;
using DralaRia.MiniGames.Hunt;
using DralaRia.MiniGames.Bells;
using DralaRia.MiniGames.Frog;
using DralaRia.MiniGames.Pieces;
using DralaRia.MiniGames.Trios;
using DralaRia.MiniGames.Paddles;
using DralaRia.MiniGames.Pantry;
using DralaRia.MiniGames.Tower;
using DralaRia.MiniGames.Rope;
using DralaRia.MiniGames.Land;
using DralaRia.MiniGames.Cave;
using DralaRia.MiniGames.Raft;
using DralaRia.MiniGames.Orbit;
using DralaRia.MiniGames.Magnet;
using DralaRia.MiniGames.Bubbles;
using DralaRia.MiniGames.Glide;
using DralaRia.MiniGames.Till;
using DralaRia.MiniGames.Piano;
using DralaRia.MiniGames.Robot;
using DralaRia.MiniGames.Maze;
using DralaRia.MiniGames.Painting;
using DralaRia.MiniGames.Runtime;

namespace DralaRia.Game.UI
{
    /// <summary>Runs one minigame session: intro, play and result screens.</summary>
    public sealed class ActivityController
    {
        /// <summary>
        /// The three screens of a session. Play moves to Playing and Finish moves to Result. A
        /// retry from Result calls Play directly and skips Intro.
        /// </summary>
        public enum Screen { Intro, Playing, Result }
        /// <summary>
        /// Special TapOption codes for the drum and bells handlers. They share TapOption with the
        /// ordinary one-based indices, so each handler tests for them before it treats TapOption as
        /// an index. DrumDoneTap also serves as the check button for bells.
        /// </summary>
        public const int DrumDoneTap = 201, DrumWipeTap = 202, BellsLeftTap = 203, BellsRightTap = 204;
        /// <summary>
        /// Counters from the previous frame, used by the tower, land, cave, raft, orbit, magnet and
        /// bubbles handlers to notice increases. Neither Open nor Play resets them. Tower and land
        /// lower them first when the game's count has fallen, so a round that restarts from zero
        /// still cues on its first gain.
        /// </summary>
        int _towerBlocks, _towerFallen, _landWon, _landLost, _caveCaught, _raftBumps, _orbitMisses, _magnetMisses, _bubbleSlips;

        /// <summary>
        /// Called with the session when it finishes, and from Close when a session still being
        /// played is abandoned.
        /// </summary>
        Action<ActivitySession> _report;
        /// <summary>
        /// Maps a chosen step count to the settings dictionary that Play passes to
        /// Session.Reconfigure; null when the game offers no question-count choice.
        /// </summary>
        Func<int, IDictionary<string, double>> _plan;
        /// <summary>
        /// Reads the player's current like state for the Liked property; set by EnableVoting and
        /// cleared by Close.
        /// </summary>
        Func<bool> _liked;
        /// <summary>
        /// Receives true, false or null (no answer) from the vote row, the end vote or Close.
        /// </summary>
        Action<bool?> _vote;
        /// <summary>
        /// Whether to show the vote once the next run finishes. Finish uses it up once, and
        /// EnableTesting and Close clear it.
        /// </summary>
        bool _askVote;
        /// <summary>
        /// Last ChoiceGame.SoundSerial seen by PlayQuestionNotes. Play sets it to zero so the first
        /// question's notes are scheduled.
        /// </summary>
        int _soundSerial;
        /// <summary>
        /// Invoked when the first result row is chosen during a challenge, in place of a retry.
        /// </summary>
        Action _challengeNext;
        /// <summary>
        /// Set by Open so the first Handle preloads the game's art once before any screen logic
        /// runs.
        /// </summary>
        bool _preload;

        /// <summary>The memory games that take typed keys while their answer step is up.</summary>
        bool SpeedMemoryWantsKeys => Session.Game is FlashDigitsGame digits && digits.WantsDigits
            || Session.Game is ColorShapesGame shapes && shapes.WantsBuilding
            || Session.Game is MatrixMemoryGame squares && squares.WantsPainting;

        /// <summary>
        /// More TapOption codes. TillTrayTap is the base for till tray items, cave gems and
        /// bubbles, and is also the mode-switch tap in mines and nono. PianoAgainTap asks for a
        /// replay in piano, melody, drum and frog. The robot codes run and undo the program.
        /// </summary>
        public const int PianoAgainTap = 200, TillTrayTap = 100, RobotRunTap = 300, RobotUndoTap = 301;
        /// <summary>
        /// Highest StepsAnswered and CorrectSteps already turned into Right or Wrong by
        /// CountAnswers. Open and Play reset them, and CountAnswers resets them when the game's
        /// counts go down.
        /// </summary>
        int _countedSteps, _countedCorrect;

        /// <summary>
        /// Drives the flashed-digits memory game. The game decides what is right; this method feeds
        /// it cursor moves, digit rolls and typed keys, then reports the result of Send as Right or
        /// Wrong.
        /// </summary>
        void PlayFlashDigits(FlashDigitsGame game, PlayerInputFrame frame, float now)
        {
            // _lastLit holds the step number last announced, so the turn cue plays once as each
            // new flash step starts.
            if (game.Current == FlashDigitsGame.Step.Flash && game.StepNumber != _lastLit)
            {
                _lastLit = game.StepNumber;
                Cue?.Invoke("turn");
            }
            if (game.WantsDigits)
            {
                bool? answered = null;
                // Horizontal steps move the digit cursor and vertical steps roll the digit under
                // it. The vertical step is negated before it is passed to Roll.
                if (frame.MenuStepX != 0) game.MoveCursor(frame.MenuStepX);
                if (frame.MenuStep != 0) game.Roll(-frame.MenuStep);
                if (frame.PressKey) game.Next();
                // Typed characters are handled in order. Digits type, Backspace erases and Enter
                // sends. The loop stops at the first graded Send, so any keys after it in the same
                // frame are dropped.
                foreach (char c in frame.Text ?? "")
                {
                    // The tap cue plays only when Type accepts the digit. A digit refused, for
                    // example with the answer full, stays silent.
                    if (c >= '0' && c <= '9') { if (game.Type(c - '0')) Cue?.Invoke("tap"); }
                    else if (c == '\b') game.Erase();
                    else if (c == '\n') answered = game.Send();
                    if (answered != null) break;
                }
                // A null result means nothing was sent this frame, so no Right or Wrong is
                // reported.
                if (answered == true) Right();
                else if (answered == false) Wrong();
            }
            // The status key follows the game step: Flash and Blank both show the look prompt.
            switch (game.Current)
            {
                case FlashDigitsGame.Step.Flash:
                case FlashDigitsGame.Step.Blank: SetStatus("minigame.flash.look", now); break;
                case FlashDigitsGame.Step.Writing: SetStatus("minigame.flash.write", now); break;
                case FlashDigitsGame.Step.Right: SetStatus("minigame.great", now); break;
                case FlashDigitsGame.Step.Wrong: SetStatus("minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the colour-and-shape memory game: a showing step plays a tap for each piece
        /// shown, then a building step takes picks and a final Send that is graded.
        /// </summary>
        void PlayColorShapes(ColorShapesGame game, PlayerInputFrame frame, float now)
        {
            // Showing index and step number are packed into one key. For example, step 2 showing
            // piece 3 gives 2003, so a new piece or a new step each gives a new value and one tap
            // cue.
            if (game.Showing >= 0 && game.Showing + 1000 * game.StepNumber != _lastLit)
            {
                _lastLit = game.Showing + 1000 * game.StepNumber;
                Cue?.Invoke("tap");
            }
            if (game.WantsBuilding)
            {
                bool? answered = null;
                if (frame.MenuStepX != 0) game.MoveChoice(frame.MenuStepX);
                // Up and down change which set of pictures is up for grabs.
                if (frame.MenuStep != 0) game.SwitchPicker();
                if (frame.PressKey) Pick(game, -1);
                foreach (char c in frame.Text ?? "")
                {
                    // Space picks the highlighted piece. Digit keys pick by position: '1' to '9'
                    // give indices 0 to 8 and '0' gives index 9, so '3' picks index 2.
                    if (c == ' ') Pick(game, -1);
                    else if (c >= '0' && c <= '9') Pick(game, c == '0' ? 9 : c - '1');
                    else if (c == '\b') game.Erase();
                    else if (c == '\n') answered = game.Send();
                    if (answered != null) break;
                }
                if (answered == true) Right();
                else if (answered == false) Wrong();
            }
            switch (game.Current)
            {
                case ColorShapesGame.Step.Showing: SetStatus("minigame.color_shapes.look", now); break;
                case ColorShapesGame.Step.Building: SetStatus("minigame.color_shapes.build", now); break;
                case ColorShapesGame.Step.Right: SetStatus("minigame.great", now); break;
                case ColorShapesGame.Step.Wrong: SetStatus("minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>One piece onto the picture, by button or by key.</summary>
        void Pick(ColorShapesGame game, int index)
        {
            // The place being filled is read before the pick, and the built piece there is
            // compared before and after. The tap cue plays only when the pick changed the colour
            // or the shape at that place.
            var was = game.Place;
            var before = game.Built(was);
            if (index < 0) game.Pick(); else game.Pick(index);
            var now = game.Built(was);
            if (now.Item1 != before.Item1 || now.Item2 != before.Item2) Cue?.Invoke("tap");
        }

        /// <summary>
        /// Drives the matrix memory game: grids are shown one by one with a turn cue, then painted
        /// back from memory and graded when the last grid is sent.
        /// </summary>
        void PlayMatrices(MatrixMemoryGame game, PlayerInputFrame frame, float now)
        {
            // Uses the same packed key as the colour game, step times 1000 plus the index shown,
            // to cue each newly shown grid once.
            if (game.Showing >= 0 && game.Showing + 1000 * game.StepNumber != _lastLit)
            {
                _lastLit = game.Showing + 1000 * game.StepNumber;
                Cue?.Invoke("turn");
            }
            if (game.WantsPainting)
            {
                // A direction moves the painter, OK paints, Backspace takes back and Enter rolls to the
                // next matrix.
                bool? onward = null;
                // Both axes go to MoveCursor together, so a diagonal input moves the painter
                // diagonally.
                if (frame.MenuStep != 0 || frame.MenuStepX != 0) game.MoveCursor(frame.MenuStepX, frame.MenuStep);
                if (frame.PressKey) { game.Toggle(); Cue?.Invoke("tap"); }
                // Space toggles the cell under the cursor, as OK does. NextGrid returns null when
                // it only moves on to another grid, which plays a click, and true or false once
                // the whole answer is graded; the loop stops there.
                foreach (char c in frame.Text ?? "")
                {
                    if (c == ' ') { game.Toggle(); Cue?.Invoke("tap"); }
                    else if (c == '\b') game.PreviousGrid();
                    else if (c == '\n') { onward = game.NextGrid(); if (onward == null) Cue?.Invoke("click"); }
                    if (onward != null) break;
                }
                // Only a graded NextGrid counts; moving between grids adds nothing to the streak.
                if (onward == true) Right();
                else if (onward == false) Wrong();
            }
            // Status follows the game step; any other step clears the key.
            switch (game.Current)
            {
                case MatrixMemoryGame.Step.Showing: SetStatus("minigame.matrix.look", now); break;
                case MatrixMemoryGame.Step.Painting: SetStatus("minigame.matrix.paint", now); break;
                case MatrixMemoryGame.Step.Right: SetStatus("minigame.great", now); break;
                case MatrixMemoryGame.Step.Wrong: SetStatus("minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Names of sounds for the audio layer: "tap", "turn", "click", "round", "error", "won",
        /// "lost", "clickhi", "drum", "pad" plus a pad index, and "note:" plus a MIDI number.
        /// </summary>
        public event Action<string> Cue;
        /// <summary>
        /// The session being run, or null while closed. Open sets it and Close clears it.
        /// </summary>
        public ActivitySession Session { get; private set; }
        /// <summary>
        /// Count of Right results in a row. Wrong and Play set it back to zero.
        /// </summary>
        public int Streak { get; private set; }
        /// <summary>Incremented on every right or wrong the controller reports.</summary>
        public int AnswerSerial { get; private set; }
        /// <summary>Every standing in order, the most recent last; bounded.</summary>
        readonly List<bool> _answerOrder = new List<bool>();
        /// <summary>
        /// Read-only view of the list. Right and Wrong stop adding once it holds 400 entries,
        /// though AnswerSerial keeps counting.
        /// </summary>
        public IReadOnlyList<bool> AnswerOrder => _answerOrder;
        /// <summary>Whether the last standing was a right one.</summary>
        public bool LastRight { get; private set; }
        /// <summary>Every right or wrong standing, once, to whoever listens.</summary>
        public event Action<bool> Answered;
        /// <summary>True while the game holds its answer on screen until OK is pressed.</summary>
        public bool WaitsForOk => Current == Screen.Playing && Session?.Game is IAnswerPause pause && pause.ShowingAnswer;
        /// <summary>
        /// Handle does nothing while this is false.
        /// </summary>
        public bool IsOpen => Session != null;
        /// <summary>Whether the game on screen is one to be heard.</summary>
        public bool Listening
        {
            get
            {
                var game = Session?.Game;
                // Staff notes, rhythm and sequence games always count as listening games. A choice
                // game counts only when its question is heard or carries notes.
                return game is StaffNotesGame || game is RhythmGame || game is SequenceGame
                    || game is ChoiceGame choice && (choice.Heard || choice.HasNotes);
            }
        }
        /// <summary>
        /// Which of the three screens Handle is driving.
        /// </summary>
        public Screen Current { get; private set; }
        /// <summary>
        /// Highlighted result row: 0 is retry, or the next stage during a challenge; 1 closes; 2
        /// toggles the like. Finish picks the starting row.
        /// </summary>
        public int Selected { get; private set; }
        /// <summary>
        /// True once EnableVoting has supplied a vote callback.
        /// </summary>
        public bool CanVote => _vote != null;
        /// <summary>True while the vote is on screen; Back reads as no answer.</summary>
        public bool AsksVote { get; private set; }
        /// <summary>
        /// 0 for yes and 1 for no on the end vote; AnswerVote gets true when it is 0.
        /// </summary>
        public int VoteSelected { get; private set; }
        /// <summary>
        /// False when no liked callback was given.
        /// </summary>
        public bool Liked => _liked != null && _liked();
        /// <summary>Three while there is a vote row to show, two otherwise.</summary>
        public int ResultOptions => Challenge != null || !CanVote || AsksVote ? 2 : 3;
        /// <summary>
        /// Localization key of the prompt under the game, or null for none. Only SetStatus changes
        /// it, and only when the key differs.
        /// </summary>
        public string StatusKey { get; private set; }
        /// <summary>Time the current status key was set.</summary>
        public float StatusAt { get; private set; }
        /// <summary>
        /// Index into Choices. Play reads it to pick how many steps a game with question counts
        /// runs.
        /// </summary>
        public int QuestionChoice { get; private set; }
        /// <summary>
        /// Test runs draw from their own list of step counts; both lists come from RunPlan.
        /// </summary>
        public int[] Choices => Testing ? RunPlan.TestChoices : RunPlan.QuestionChoices;
        public bool Testing { get; private set; }
        /// <summary>
        /// Switches to test mode: picks the test choice that matches the given length and drops any
        /// vote asked for at the end. Open resets Testing, so this must be called after Open. A
        /// later EnableVoting can set the end vote again.
        /// </summary>
        public void EnableTesting(int length)
        {
            Testing = true;
            QuestionChoice = RunPlan.ChoiceIndex(length, RunPlan.TestChoices);
            _askVote = false;
        }
        /// <summary>
        /// The count choice applies only to games that expose IStepRun and only when Open was given
        /// a plan.
        /// </summary>
        public bool AsksQuestions => Session?.Game is IStepRun && _plan != null;
        /// <summary>
        /// Test mode keeps the chosen count but hides the picker on the intro.
        /// </summary>
        public bool ShowsQuestionChoice => AsksQuestions && !Testing;
        /// <summary>
        /// Score of the previous run as passed to Open, kept only for display; Finish does not
        /// update it.
        /// </summary>
        public int LastCorrect { get; private set; }
        public int LastQuestions { get; private set; }
        /// <summary>
        /// Simulated rival that JoinGhost creates for some rounds with no real mate; Close and
        /// JoinGhost clear it.
        /// </summary>
        RaceGhost _ghost;
        /// <summary>
        /// Race shared with a rival controller or with the ghost, or null when racing no one.
        /// </summary>
        public Race Race { get; private set; }
        /// <summary>
        /// The other runner of the current race as seen from this seat, or null when there is no
        /// race.
        /// </summary>
        public Race.Runner Rival => Race?.Rival(Seat);
        /// <summary>
        /// True while the race still lets this seat come in, for example after the rival has
        /// started.
        /// </summary>
        public bool RaceWaitsForMe => Race != null && Race.Joinable(Seat);

        /// <summary>
        /// Starts a new session on the intro screen. Close runs first, so a previous session still
        /// being played is abandoned and reported, and its race, vote, challenge and race finder
        /// are dropped. EnableVoting, EnableChallenge, EnableRace and EnableTesting therefore have
        /// to be called again after each Open.
        /// </summary>
        public void Open(ActivitySession session, Action<ActivitySession> report, Func<int, IDictionary<string, double>> plan = null,
            int lastCorrect = 0, int lastQuestions = 0, Action<ActivitySession> started = null)
        {
            Close();
            Session = session;
            _report = report;
            _started = started;
            _plan = plan;
            LastCorrect = lastCorrect;
            LastQuestions = lastQuestions;
            Current = Screen.Intro;
            _preload = true;
            Selected = 0;
            Streak = 0;
            _answerOrder.Clear();
            _countedSteps = _countedCorrect = 0;
            StatusKey = null;
            Testing = false;
            // The preselected count is the one closest to the steps the game already has; games
            // without IStepRun use index 0.
            QuestionChoice = session.Game is IStepRun run ? RunPlan.ChoiceIndex(run.Steps) : 0;
        }

        /// <summary>
        /// The end vote is requested only when there is a vote callback to receive it; liked and
        /// vote stay usable for the result row either way.
        /// </summary>
        public void EnableVoting(bool askWhenFinished, Func<bool> liked, Action<bool?> vote)
        {
            _askVote = askWhenFinished && vote != null;
            _liked = liked;
            _vote = vote;
        }

        /// <summary>
        /// Records one right answer. It raises the streak, appends to the capped history and bumps
        /// AnswerSerial, then tells listeners and plays the round cue. Every handler that grades
        /// calls this or Wrong exactly once per graded answer.
        /// </summary>
        void Right()
        {
            Streak++; LastRight = true;
            // The 400 cap holds only for the history; AnswerSerial on the same line increases even
            // past it.
            if (_answerOrder.Count < 400) _answerOrder.Add(true); AnswerSerial++;
            Answered?.Invoke(true);
            Cue?.Invoke("round");
        }

        /// <summary>
        /// Mirror of Right: resets the streak, records false and plays the error cue.
        /// </summary>
        void Wrong()
        {
            Streak = 0; LastRight = false;
            if (_answerOrder.Count < 400) _answerOrder.Add(false); AnswerSerial++;
            Answered?.Invoke(false);
            Cue?.Invoke("error");
        }
        /// <summary>
        /// Seat identifies this controller in a Race, and the rival function finds the other
        /// controller to pair with. Close clears the finder but keeps Seat.
        /// </summary>
        public void EnableRace(int seat, Func<ActivityController> rival) { Seat = seat; _findRival = rival; }
        public ChallengeRun Challenge { get; private set; }
        /// <summary>
        /// During a challenge the result screen offers two rows, and the first row calls next in
        /// place of a retry.
        /// </summary>
        public void EnableChallenge(ChallengeRun challenge, Action next)
        {
            Challenge = challenge;
            _challengeNext = next;
        }
        /// <summary>
        /// Tears down the session. If play is still running and the game has not finished, the
        /// session is abandoned and reported first. The race is left so the mate can see it, and a
        /// pending end vote is answered with null. Then every callback and flag goes back to empty.
        /// </summary>
        public void Close()
        {
            // A session closed from the intro or the result screen is not reported here; Finish
            // has already reported a finished one.
            if (Session != null && Current == Screen.Playing && !Session.IsFinished)
            {
                Session.Abandon();
                _report?.Invoke(Session);
            }
            Challenge = null;
            _challengeNext = null;
            // Leaving marks this seat's runner as gone before the shared Race is dropped, so the
            // rival can still read the outcome.
            Race?.Me(Seat)?.Leave();
            Race = null;
            _ghost = null;
            _findRival = null;
            // A vote left unanswered is sent as null so the receiver does not wait forever.
            if (AsksVote) _vote?.Invoke(null);
            AsksVote = false;
            _askVote = false;
            _liked = null;
            _vote = null;
            Session = null;
            _report = null;
            _started = null;
            _plan = null;
            Testing = false;
        }

        /// <summary>
        /// Per-frame entry point. Back is handled first, then the one-time art preload, then the
        /// logic for the current screen. deltaTime is used only to tick the session; now is used
        /// for status times and races.
        /// </summary>
        public void Handle(PlayerInputFrame frame, float now, float deltaTime)
        {
            if (!IsOpen) return;
            // On the vote screen Back only answers "no answer" and keeps the result screen open;
            // elsewhere Back closes.
            if (frame.BackPressed && Current == Screen.Result && AsksVote) { AnswerVote(null); return; }
            // Closing mid-play abandons and reports the session through Close.
            if (frame.BackPressed) { Close(); return; }
            if (_preload)
            {
                _preload = false;
                string name = Session.Game.GetType().Name;
                // The art folder name is the game type name without a trailing "Game", so
                // SnakeGame preloads "Snake" and a name without the suffix is used as it is.
                MiniArt.Preload(Session.Definition?.Id, name.EndsWith("Game") ? name.Substring(0, name.Length - 4) : name);
            }
            switch (Current)
            {
                case Screen.Intro:
                    if (ShowsQuestionChoice)
                    {
                        // A horizontal step moves the choice; when there is none, the vertical
                        // step is negated and used instead. The result is clamped to the list, so
                        // with four choices index 3 plus 1 stays at 3.
                        int count = Choices.Length;
                        int step = frame.MenuStepX != 0 ? frame.MenuStepX : -frame.MenuStep;
                        if (step != 0) QuestionChoice = Math.Max(0, Math.Min(count - 1, QuestionChoice + step));
                        // Number keys 1 to count pick a choice directly; 2 selects index 1.
                        if (frame.ChoiceNumber >= 1 && frame.ChoiceNumber <= count) QuestionChoice = frame.ChoiceNumber - 1;
                    }
                    // Play applies the chosen count and starts the game.
                    if (frame.UsePressed) Play(now);
                    break;
                case Screen.Playing:
                    // While a game holds its answer on screen, only OK or Alt does anything. They
                    // end the pause and tick the session by 0.001 seconds, so the game steps past
                    // the pause in this frame. All other input is ignored until then.
                    if (WaitsForOk)
                    {
                        if (frame.UsePressed || frame.AltPressed)
                        {
                            ((IAnswerPause)Session.Game).EndAnswerPause();
                            Session.Tick(0.001f);
                            Cue?.Invoke("click");
                            if (Session.IsFinished) Finish(now);
                        }
                        break;
                    }
                    // Step clock state is read before the tick. If the clock was running and the
                    // tick drives it to zero, one Wrong is reported. After that, StepClockLeft is
                    // no longer above zero, so the same timeout is not counted again.
                    var clock = Session.Game as IStepClock;
                    bool clockRunning = clock != null && clock.StepClock > 0 && clock.StepClockLeft > 0;
                    // A choice game can grade itself during the tick, for example when its time
                    // runs out. The step before the tick is kept so that change is reported here;
                    // PlayChoice reads its own before value after the tick, so the same answer is
                    // not counted twice.
                    var choiceBefore = (Session.Game as ChoiceGame)?.Current;
                    Session.Tick(deltaTime);
                    if (clockRunning && clock.StepClockLeft <= 0) Wrong();
                    else if (choiceBefore == ChoiceGame.Step.Asking && Session.Game is ChoiceGame asked)
                    {
                        if (asked.Current == ChoiceGame.Step.Right) Right();
                        else if (asked.Current == ChoiceGame.Step.Wrong) Wrong();
                    }
                    // Exactly one handler runs, picked by the runtime type of the game. C# tries
                    // the cases in order, so a type that derives from another listed type has to
                    // be placed before it.
                    switch (Session.Game)
                    {
                        case SequenceGame sequence: PlaySequence(sequence, frame, now); break;
                        case CircuitGame circuit: PlayCircuit(circuit, frame, now); break;
                        case PairsGame pairs: PlayPairs(pairs, frame, now); break;
                        case SlideGame slide: PlaySlide(slide, frame, now); break;
                        case EnglishQuizGame quiz: PlayQuiz(quiz, frame, now); break;
                        case CoinsGame coins: PlayCoins(coins, frame, now); break;
                        case StaffNotesGame notes: PlayNotes(notes, frame, now); break;
                        case RhythmGame rhythm: PlayRhythm(rhythm, frame, now); break;
                        case NumberCodeGame numberCode: PlayNumberCode(numberCode, frame, now); break;
                        case NumberMemoryGame numberMemory: PlayNumberMemory(numberMemory, frame, now); break;
                        case SchulteGame schulte: PlaySchulte(schulte, frame, now); break;
                        case FlashDigitsGame flashDigits: PlayFlashDigits(flashDigits, frame, now); break;
                        case ColorShapesGame colorShapes: PlayColorShapes(colorShapes, frame, now); break;
                        case MatrixMemoryGame matrix: PlayMatrices(matrix, frame, now); break;
                        case WordFlashGame wordFlash: PlayWordFlash(wordFlash, frame, now); break;
                        case SpeedReadGame speedRead: PlaySpeedRead(speedRead, frame, now); break;
                        case WordImageGame wordImages: PlayWordImages(wordImages, frame, now); break;
                        case ReflectionGame reflection: PlayReflection(reflection, frame, now); break;
                        case ChoiceGame choice: PlayChoice(choice, frame, now); break;
                        case OrderGame order: PlayOrder(order, frame, now); break;
                        case CatchGame catching: PlayCatch(catching, frame, now); break;
                        case LinkGame link: PlayLink(link, frame, now); break;
                        case SearchGame search: PlaySearch(search, frame, now); break;
                        case SpotGame spot: PlaySpot(spot, frame, now); break;
                        case SpellGame spell: PlaySpell(spell, frame, now); break;
                        case CrossGame cross: PlayCross(cross, frame, now); break;
                        case WhackGame whack: PlayWhack(whack, frame, now); break;
                        case SnakeGame snake: PlaySnake(snake, frame, now); break;
                        case BigFishGame bigFish: PlayBigFish(bigFish, frame, now); break;
                        case CoinRainGame coinRain: PlayCoinRain(coinRain, frame, now); break;
                        case DartsGame darts: PlayDarts(darts, frame, now); break;
                        case MemDuelGame memDuel: PlayMemDuel(memDuel, frame, now); break;
                        case FoodChainGame foodChain: PlayFoodChain(foodChain, frame, now); break;
                        case ArcheryGame archery: PlayArchery(archery, frame, now); break;
                        case ClockStopGame clockStop: PlayClockStop(clockStop, frame, now); break;
                        case FallGame fall: PlayFall(fall, frame, now); break;
                        case FlapGame flap: PlayFlap(flap, frame, now); break;
                        case BricksGame bricks: PlayBricks(bricks, frame, now); break;
                        case MergeGame merge: PlayMerge(merge, frame, now); break;
                        case DefendGame defend: PlayDefend(defend, frame, now); break;
                        case MinesGame mines: PlayMines(mines, frame, now); break;
                        case CodeGame code: PlayCode(code, frame, now); break;
                        case NonoGame nono: PlayNono(nono, frame, now); break;
                        case FlowGame flow: PlayFlow(flow, frame, now); break;
                        case HiddenWordGame hidden: PlayHidden(hidden, frame, now); break;
                        case HopGame hop: PlayHop(hop, frame, now); break;
                        case SliceGame slice: PlaySlice(slice, frame, now); break;
                        case StandGame stand: PlayStand(stand, frame, now); break;
                        case AreaGame area: PlayArea(area, frame, now); break;
                        case JugGame jug: PlayJug(jug, frame, now); break;
                        case ShopGame shop: PlayShop(shop, frame, now); break;
                        case MelodyGame melody: PlayMelody(melody, frame, now); break;
                        case DrumGame drum: PlayDrum(drum, frame, now); break;
                        case SafeGame safe: PlaySafe(safe, frame, now); break;
                        case HuntGame hunt: PlayHunt(hunt, frame, now); break;
                        case BellsGame bells: PlayBells(bells, frame, now); break;
                        case FrogGame frog: PlayFrog(frog, frame, now); break;
                        case PiecesGame pieces: PlayPieces(pieces, frame, now); break;
                        case TriosGame trios: PlayTrios(trios, frame, now); break;
                        case PaddlesGame paddles: PlayPaddles(paddles, frame, now); break;
                        case PantryGame pantry: PlayPantry(pantry, frame, now); break;
                        case TowerGame tower: PlayTower(tower, frame, now); break;
                        case RopeGame rope: PlayRope(rope, frame, now); break;
                        case LandGame land: PlayLand(land, frame, now); break;
                        case CaveGame cave: PlayCave(cave, frame, now); break;
                        case RaftGame raft: PlayRaft(raft, frame, now); break;
                        case OrbitGame orbit: PlayOrbit(orbit, frame, now); break;
                        case MagnetGame magnet: PlayMagnet(magnet, frame, now); break;
                        case BubblesGame bubbles: PlayBubbles(bubbles, frame, now); break;
                        case GlideGame glide: PlayGlide(glide, frame, now); break;
                        case TillGame till: PlayTill(till, frame, now); break;
                        case PianoGame piano: PlayPiano(piano, frame, now); break;
                        case RobotGame robot: PlayRobot(robot, frame, now); break;
                        case MazeGame maze: PlayMaze(maze, frame, now); break;
                        case PaintGame paint: PlayPaint(paint, frame, now); break;
                    }
                    // These games grade inside their own step count; the controller reads it back.
                    switch (Session.Game)
                    {
                        // None of these handlers calls Right or Wrong itself. CountAnswers
                        // compares the game's IStepRun counters with the last counts seen. If a
                        // listed game does not implement IStepRun the cast gives null and nothing
                        // is counted.
                        case OrderGame _: case CatchGame _: case CrossGame _: case LinkGame _: case SearchGame _:
                        case TillGame _: case SpotGame _: case SpellGame _: case PianoGame _: case RobotGame _:
                        case MazeGame _: case PaintGame _: case WhackGame _: case SnakeGame _: case BigFishGame _:
                        case CoinRainGame _: case DartsGame _: case MemDuelGame _: case FoodChainGame _: case ArcheryGame _:
                        case ClockStopGame _: case FallGame _: case FlapGame _: case BricksGame _: case MergeGame _:
                        case DefendGame _: case MinesGame _: case CodeGame _: case NonoGame _: case FlowGame _:
                        case HiddenWordGame _: case HopGame _: case SliceGame _: case StandGame _: case AreaGame _:
                        case JugGame _: case ShopGame _: case MelodyGame _: case DrumGame _: case SafeGame _:
                        case HuntGame _: case BellsGame _: case FrogGame _: case PiecesGame _: case TriosGame _:
                        case PaddlesGame _: case PantryGame _: case TowerGame _: case RopeGame _: case LandGame _:
                        case CaveGame _: case RaftGame _: case OrbitGame _: case MagnetGame _: case BubblesGame _:
                        case GlideGame _:
                            CountAnswers(Session.Game as IStepRun);
                            break;
                    }
                    // The finish check comes after the handler and the count, so the final
                    // answer's Right or Wrong and its cue fire before the result screen appears.
                    if (Session.IsFinished) { Finish(now); return; }
                    if (Session.Game is IStepRun progress)
                    {
                        // The shared race and the ghost follow step progress each frame, so a
                        // rival screen can show how far this seat has got.
                        Race?.Me(Seat)?.Update(progress.CorrectSteps, progress.StepsAnswered, progress.Steps);
                        _ghost?.Follow(progress.StepsAnswered, progress.Steps);
                    }
                    break;
                case Screen.Result:
                    // Runs each frame on the result screen, because the rival may finish after
                    // this seat and change the outcome later.
                    CueRace();
                    // While the end vote is up, it takes all input and the result rows wait.
                    if (AsksVote) { HandleVote(frame); return; }
                    int options = ResultOptions;
                    int move = frame.MenuStepX != 0 ? frame.MenuStepX : frame.MenuStep;
                    // Movement wraps around the rows. With three rows, Selected 0 plus a step of
                    // -1 gives ((-1 % 3) + 3) % 3, which is 2.
                    if (move != 0) Selected = ((Selected + move) % options + options) % options;
                    // A number key both selects a row and confirms it in the same frame.
                    bool picked = frame.ChoiceNumber >= 1 && frame.ChoiceNumber <= options;
                    if (picked) Selected = frame.ChoiceNumber - 1;
                    if (frame.UsePressed || picked)
                    {
                        // During a challenge the first row moves on to the next stage and leaves
                        // this session as it is; the owner of next decides what happens.
                        if (Selected == 0 && Challenge != null)
                        {
                            Cue?.Invoke("click");
                            _challengeNext?.Invoke();
                            return;
                        }
                        if (Selected == 0)
                        {
                            // Retry resets the session, and Play starts it again from the result
                            // screen. Outside a race Play then keeps the current step count.
                            Session.Retry();
                            Play(now);
                            return;
                        }
                        if (Selected == 2)
                        {
                            // The like row toggles the current state through the vote callback and
                            // stays on the result screen.
                            bool like = !Liked;
                            _vote?.Invoke(like);
                            Cue?.Invoke(like ? "round" : "click");
                            return;
                        }
                        // Row 1, the only other row, closes the controller.
                        Close();
                    }
                    break;
            }
        }

        /// <summary>
        /// Any horizontal or vertical step flips between yes (0) and no (1). Number key 1 or 2
        /// answers at once; OK or Alt answers with the highlighted choice.
        /// </summary>
        void HandleVote(PlayerInputFrame frame)
        {
            if ((frame.MenuStepX != 0 ? frame.MenuStepX : frame.MenuStep) != 0) VoteSelected = 1 - VoteSelected;
            if (frame.ChoiceNumber == 1 || frame.ChoiceNumber == 2)
            {
                VoteSelected = frame.ChoiceNumber - 1;
                AnswerVote(VoteSelected == 0);
                return;
            }
            if (frame.UsePressed || frame.AltPressed) AnswerVote(VoteSelected == 0);
        }

        /// <summary>
        /// Hides the vote and forwards the answer. Only a yes plays the round cue; no and no-answer
        /// play a click.
        /// </summary>
        void AnswerVote(bool? liked)
        {
            AsksVote = false;
            _vote?.Invoke(liked);
            Cue?.Invoke(liked == true ? "round" : "click");
        }

        /// <summary>
        /// -1 until EnableRace gives a seat; JoinRace and JoinGhost skip pairing for negative
        /// seats.
        /// </summary>
        public int Seat { get; private set; } = -1;
        Func<ActivityController> _findRival;
        /// <summary>
        /// Time of this seat's last Play. A rival that pairs later uses it to start this seat's
        /// runner at the real start time.
        /// </summary>
        float _playedAt;
        /// <summary>
        /// Counts Play calls through JoinGhost; Open does not reset it, so the ghost alternates
        /// across sessions.
        /// </summary>
        int _rounds;
        /// <summary>
        /// Name keys for the simulated rival, chosen in turn by round.
        /// </summary>
        static readonly string[] GhostNames = { "npc.leo.name", "npc.nora.name" };
        /// <summary>Pairs this seat with an open rival seat playing the same game.</summary>
        void JoinRace()
        {
            // A real race that still lets this seat in is kept. Anything else, including a race
            // that is over or a ghost race from the last round, is dropped before a new pairing is
            // tried.
            if (Race != null && _ghost == null && Race.Joinable(Seat)) return;
            Race = null;
            // Reflection sessions never race.
            if (_findRival == null || Session.Game is ReflectionGame) return;
            var rival = _findRival();
            // The rival must be another open controller with a seat that is not on its result
            // screen and that runs the same minigame definition.
            if (rival == null || rival == this || !rival.IsOpen || rival.Seat < 0 || rival.Current == Screen.Result) return;
            if (rival.Session.Definition.Id != Session.Definition.Id) return;
            // A rival still inside an unfinished race is left alone; a finished race may be
            // replaced.
            if (rival.Race != null && !rival.Race.Over) return;
            var pair = new Race(Seat, rival.Seat);
            // Both controllers hold the same Race object, so updates from either seat are seen by
            // the other.
            Race = rival.Race = pair;
            // The mate already inside comes in on its own start moment.
            if (rival.Current == Screen.Playing)
                pair.Me(rival.Seat).Start(rival._playedAt, (rival.Session.Game as IStepRun)?.Steps ?? 1);
        }
        /// <summary>Every second round without a real mate races a simulated rival.</summary>
        void JoinGhost()
        {
            // Runs from Play after JoinRace on every round; the ghost from the last round is
            // always dropped first.
            _ghost = null;
            _rounds++;
            if (Race != null || _findRival == null || Seat < 0 || Session.Game is ReflectionGame) return;
            // The ghost needs a real race finder and seat, no real race, a step game with at least
            // four steps and an even round count. So rounds 2, 4 and 6 qualify, while 1 and 3 do
            // not.
            if (!(Session.Game is IStepRun run) || run.Steps < 4 || _rounds % 2 != 0) return;
            Race = new Race(Seat, 99);
            var runner = Race.Rival(Seat);
            // Round 2 gives index 1 and round 4 gives index 0, so the two names take turns.
            runner.NameKey = GhostNames[_rounds / 2 % GhostNames.Length];
            // The ghost's chance of answering right comes from the game's pass mark and step
            // count.
            _ghost = new RaceGhost(runner, RaceGhost.ChanceFor(run.PassCorrect, run.Steps), new Random());
        }
        /// <summary>
        /// Called on every Play with the session, after the race and ghost have started.
        /// </summary>
        Action<ActivitySession> _started;
        /// <summary>
        /// Plays a cue only when the race outcome for this seat changes. A win plays "won", and
        /// both a loss and waiting for the rival play "round".
        /// </summary>
        void CueRace()
        {
            if (Race == null) return;
            var now = Race.Outcome(Seat);
            if (now == _raceCued) return;
            _raceCued = now;
            if (now == RaceOutcome.Won) Cue?.Invoke("won");
            else if (now == RaceOutcome.Lost || now == RaceOutcome.Waiting) Cue?.Invoke("round");
        }
        /// <summary>
        /// Last outcome cued. Play sets it to Racing and Finish sets it to the outcome at the
        /// finish moment, so CueRace does not repeat the finish cue.
        /// </summary>
        RaceOutcome _raceCued;

        /// <summary>
        /// Starts or restarts play. It joins a race, settles the step count, starts the game,
        /// resets per-run counters, starts race runners and clears the audio and status state. It
        /// is used from the intro and for retries.
        /// </summary>
        void Play(float now)
        {
            JoinRace();
            // When the rival has already started, this seat adopts the rival's step count so both
            // run the same length; for example a rival on 10 steps picks the choice nearest 10.
            if (AsksQuestions && Rival != null && Rival.Started && Rival.Steps > 0)
                QuestionChoice = RunPlan.ChoiceIndex(Rival.Steps, Choices);
            // The count is applied on the intro and in any race. A plain retry keeps whatever
            // setting the session already has.
            if (Current == Screen.Intro || Race != null)
            {
                if (AsksQuestions && Session.Game is IStepRun drawn)
                {
                    // The index is clamped to the list, because QuestionChoice may come from the
                    // other list when test mode changes.
                    int steps = Choices[Math.Min(QuestionChoice, Choices.Length - 1)];
                    // The session is reconfigured only when the count differs. When it already
                    // matches, _plan is still called but its result is not applied.
                    if (steps != drawn.Steps) Session.Reconfigure(_plan(steps));
                    else _plan(steps);
                }
            }
            // The game starts before Current changes, so WaitsForOk and the handlers never see
            // Playing on a game that has not started.
            Session.Game.StartGame();
            Current = Screen.Playing;
            Streak = 0;
            _answerOrder.Clear();
            // New runs grade from zero, so CountAnswers does not count the last run's steps.
            _countedSteps = _countedCorrect = 0;
            _playedAt = now;
            _raceCued = RaceOutcome.Racing;
            JoinGhost();
            // Runners start with the step total, and a game without steps counts as one step.
            Race?.Me(Seat)?.Start(now, (Session.Game as IStepRun)?.Steps ?? 1);
            _ghost?.Start(now, (Session.Game as IStepRun)?.Steps ?? 1);
            _started?.Invoke(Session);
            // -1 makes the first step or pad of the run count as new for the handlers that track
            // _lastLit.
            _lastLit = -1;
            // Notes scheduled in the last run are dropped, and the serial reset makes the first
            // question schedule its own.
            _soundSerial = 0;
            _notes.Clear();
            SetStatus(null, now);
        }

        /// <summary>
        /// Moves to the result screen. It chooses the starting row, turns on the end vote if it was
        /// asked for, finishes race runners, plays won or lost and reports the session.
        /// </summary>
        void Finish(float now)
        {
            Current = Screen.Result;
            bool passed = Session.Game.Passed;
            // A pass starts on close (row 1) and a fail starts on retry (row 0).
            Selected = passed ? 1 : 0;
            if (_askVote) { _askVote = false; AsksVote = true; VoteSelected = 0; }
            // In a challenge the last stage starts on row 1 and earlier stages on row 0; with
            // StagesDone 2 of 3, 2 + 1 >= 3 selects 1.
            if (Challenge != null) Selected = Challenge.StagesDone + 1 >= Challenge.StageCount ? 1 : 0;
            SetStatus(null, now);
            var run = Session.Game as IStepRun;
            // Games without steps finish the race as one step, right if passed.
            Race?.Me(Seat)?.Finish(now, run?.CorrectSteps ?? (passed ? 1 : 0), run?.StepsAnswered ?? 1, run?.Steps ?? 1);
            _ghost?.Finish(now, run?.Steps ?? 1);
            Cue?.Invoke(passed ? "won" : "lost");
            // The current outcome is recorded so CueRace does not replay a cue for it.
            _raceCued = Race != null ? Race.Outcome(Seat) : RaceOutcome.Racing;
            _report?.Invoke(Session);
        }
        /// <summary>
        /// Drives the pad sequence game: the game lights pads while showing and checks the pads
        /// pressed afterwards, and this method plays pad sounds and reports step results.
        /// </summary>
        void PlaySequence(SequenceGame game, PlayerInputFrame frame, float now)
        {
            // A pad sound plays when the lit pad changes to a real pad; -1 means no pad is lit and
            // stays silent.
            if (game.LitPad != _lastLit && game.LitPad >= 0) Cue?.Invoke("pad" + game.LitPad);
            _lastLit = game.LitPad;
            if (game.Current == SequenceGame.Step.Showing) SetStatus("minigame.watch", now);
            else if (game.Current == SequenceGame.Step.Input) SetStatus("minigame.your_turn", now);
            else if (game.Current == SequenceGame.Step.Mistake && game.TimedOut) SetStatus("minigame.time_up", now);
            // At most one pad is pressed per frame, chosen by PadFor.
            int pad = PadFor(frame);
            if (pad < 0) return;
            switch (game.Press(pad))
            {
                case SequenceGame.PressResult.Correct: Cue?.Invoke("pad" + pad); break;
                case SequenceGame.PressResult.StepPassed: Cue?.Invoke("pad" + pad); Right(); SetStatus("minigame.great", now); break;
                case SequenceGame.PressResult.StepFailed: Wrong(); SetStatus("minigame.oops", now); break;
            }
        }
        /// <summary>
        /// Number keys 1 to 4 give pads 0 to 3. Otherwise a negative vertical step gives 0, a
        /// positive horizontal step 1, a positive vertical step 2 and a negative horizontal step 3;
        /// -1 means no press. The checks are in that order, so a diagonal picks the first that
        /// matches.
        /// </summary>
        static int PadFor(PlayerInputFrame frame)
        {
            if (frame.ChoiceNumber >= 1 && frame.ChoiceNumber <= 4) return frame.ChoiceNumber - 1;
            if (frame.MenuStep < 0) return 0;
            if (frame.MenuStepX > 0) return 1;
            if (frame.MenuStep > 0) return 2;
            if (frame.MenuStepX < 0) return 3;
            return -1;
        }
        /// <summary>
        /// Drives the circuit puzzle. OK or Alt rotates the tile under the cursor, and Hint uses a
        /// hint. The step change across this call decides Right (solved) or Wrong (out of turns).
        /// </summary>
        void PlayCircuit(CircuitGame game, PlayerInputFrame frame, float now)
        {
            var before = game.Current;
            if (frame.MenuStep != 0 || frame.MenuStepX != 0) game.MoveCursor(frame.MenuStepX, frame.MenuStep);
            if ((frame.UsePressed || frame.AltPressed) && game.RotateAtCursor()) Cue?.Invoke("turn");
            else if (frame.HintPressed && game.UseHint()) Cue?.Invoke("turn");
            if (before == CircuitGame.Step.Solving && game.Current == CircuitGame.Step.Solved) Right();
            if (before == CircuitGame.Step.Solving && game.Current == CircuitGame.Step.OutOfTurns) Wrong();
            if (game.Current == CircuitGame.Step.Solved) SetStatus("minigame.lit", now);
            else if (game.Current == CircuitGame.Step.OutOfTurns) SetStatus(game.TimedOut ? "minigame.time_up" : "minigame.out_of_turns", now);
            else SetStatus(null, now);
        }
        /// <summary>
        /// Drives the pairs game. FlipAtCursor reports how each flip ended: a first card plays
        /// turn, a match or a solved board counts right, and a mismatch or a failed board counts
        /// wrong.
        /// </summary>
        void PlayPairs(PairsGame game, PlayerInputFrame frame, float now)
        {
            if (frame.MenuStep != 0 || frame.MenuStepX != 0) game.MoveCursor(frame.MenuStepX, frame.MenuStep);
            if (frame.UsePressed || frame.AltPressed)
                switch (game.FlipAtCursor())
                {
                    case PairsGame.FlipResult.First: Cue?.Invoke("turn"); break;
                    case PairsGame.FlipResult.Match: case PairsGame.FlipResult.BoardSolved: Right(); break;
                    case PairsGame.FlipResult.Mismatch: case PairsGame.FlipResult.BoardFailed: Wrong(); break;
                }
            switch (game.Current)
            {
                case PairsGame.Step.Preview: SetStatus("minigame.memorize", now); break;
                case PairsGame.Step.Mismatch: SetStatus("minigame.no_pair", now); break;
                case PairsGame.Step.Solved: SetStatus("minigame.all_pairs", now); break;
                case PairsGame.Step.OutOfTries: SetStatus("minigame.out_of_tries", now); break;
                default: SetStatus("minigame.find_pairs", now); break;
            }
        }
        /// <summary>
        /// Drives the slide puzzle, with one axis per move: a horizontal step wins and the vertical
        /// one is dropped. The step change across the call decides the result.
        /// </summary>
        void PlaySlide(SlideGame game, PlayerInputFrame frame, float now)
        {
            var before = game.Current;
            if (frame.MenuStep != 0 || frame.MenuStepX != 0)
                if (game.Slide(frame.MenuStepX, frame.MenuStepX != 0 ? 0 : frame.MenuStep)) Cue?.Invoke("turn");
            if (before == SlideGame.Step.Sliding && game.Current == SlideGame.Step.Filled) Right();
            if (before == SlideGame.Step.Sliding && game.Current == SlideGame.Step.OutOfMoves) Wrong();
            if (game.Current == SlideGame.Step.Filled) SetStatus("minigame.water", now);
            else if (game.Current == SlideGame.Step.OutOfMoves) SetStatus(game.TimedOut ? "minigame.time_up" : "minigame.out_of_moves", now);
            else SetStatus(null, now);
        }
        /// <summary>
        /// Drives the English quiz. A number key picks that option directly; otherwise OK or Alt
        /// picks the highlighted one. Either way, a graded pick is reported at once.
        /// </summary>
        void PlayQuiz(EnglishQuizGame game, PlayerInputFrame frame, float now)
        {
            if (frame.MenuStep != 0) game.MoveSelection(frame.MenuStep);
            bool? picked = null;
            if (frame.ChoiceNumber > 0) picked = game.Choose(frame.ChoiceNumber - 1);
            else if (frame.UsePressed || frame.AltPressed) picked = game.ChooseSelected();
            if (picked == true) Right(); else if (picked == false) Wrong();
            if (game.Current == EnglishQuizGame.Step.Right) SetStatus("minigame.right", now);
            else if (game.Current == EnglishQuizGame.Step.Wrong) SetStatus("minigame.oops", now);
            else SetStatus(game.PromptIsEnglish ? "minigame.quiz_en" : "minigame.quiz_es", now);
        }
        /// <summary>
        /// Drives the coin choice game through the shared Choose helper; the status prompt is
        /// cleared while asking.
        /// </summary>
        void PlayCoins(CoinsGame game, PlayerInputFrame frame, float now)
        {
            if (frame.MenuStep != 0) game.MoveSelection(frame.MenuStep);
            CueAnswer(Choose(frame, game.Choose, game.ChooseSelected));
            if (game.Current == CoinsGame.Step.Right) SetStatus("minigame.right", now);
            else if (game.Current == CoinsGame.Step.Wrong) SetStatus("minigame.oops", now);
            else SetStatus(null, now);
        }
        /// <summary>
        /// Drives the staff notes game. The asked note sounds once when each step starts and again
        /// right after any answer, so the player hears the right pitch.
        /// </summary>
        void PlayNotes(StaffNotesGame game, PlayerInputFrame frame, float now)
        {
            if (game.Current == StaffNotesGame.Step.Asking && game.StepNumber != _lastLit)    // a new note, asked once
            {
                _lastLit = game.StepNumber;
                Cue?.Invoke("note:" + game.Midi);
            }
            if (frame.MenuStep != 0) game.MoveSelection(frame.MenuStep);
            var picked = Choose(frame, game.Choose, game.ChooseSelected);
            CueAnswer(picked);
            if (picked != null) Cue?.Invoke("note:" + game.Midi);
            if (game.Current == StaffNotesGame.Step.Right) SetStatus("minigame.right", now);
            else if (game.Current == StaffNotesGame.Step.Wrong) SetStatus("minigame.oops", now);
            else SetStatus("minigame.notes_question", now);
        }
        /// <summary>
        /// Drives the rhythm game. The game's metronome and drum cues are turned into sounds, and
        /// taps go to the game. Grading is read from its phase, because the game decides right or
        /// wrong on its own schedule.
        /// </summary>
        void PlayRhythm(RhythmGame game, PlayerInputFrame frame, float now)
        {
            foreach (var cue in game.Cues)
                switch (cue.Kind)
                {
                    case RhythmGame.CueKind.Quiet: Cue?.Invoke("click"); break;
                    case RhythmGame.CueKind.Bright: Cue?.Invoke("clickhi"); break;
                    case RhythmGame.CueKind.Drum: Cue?.Invoke("drum"); break;
                }
            // Jump also taps. The tap cue plays only when the game does not ignore the tap.
            if ((frame.UsePressed || frame.AltPressed || frame.JumpPressed) && game.Tap() != RhythmGame.TapResult.Ignored) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case RhythmGame.Phase.Intro:
                case RhythmGame.Phase.Listening: SetStatus("minigame.rhythm_listen", now); break;
                case RhythmGame.Phase.Yours:
                case RhythmGame.Phase.Playing: SetStatus("minigame.rhythm_your_turn", now); break;
                case RhythmGame.Phase.Right:
                    // The status key is used as a once-only flag: Right fires on the frame the key
                    // first turns to the right prompt, and not on the frames after it.
                    if (StatusKey != "minigame.rhythm_right") Right();
                    SetStatus("minigame.rhythm_right", now); break;
                case RhythmGame.Phase.Wrong:
                    // A wrong round shows "missed" if any beat went unhit, and "extra" otherwise.
                    // The same key check keeps Wrong to one call.
                    var sign = Missed(game) ? "minigame.rhythm_missed" : "minigame.rhythm_extra";
                    if (StatusKey != sign) Wrong();
                    SetStatus(sign, now); break;
            }
        }

        /// <summary>
        /// Drives the number code question game through the shared Choose helper.
        /// </summary>
        void PlayNumberCode(NumberCodeGame game, PlayerInputFrame frame, float now)
        {
            if (frame.MenuStep != 0) game.MoveSelection(frame.MenuStep);
            CueAnswer(Choose(frame, game.Choose, game.ChooseSelected));
            if (game.Current == NumberCodeGame.Step.Right) SetStatus("minigame.great", now);
            else if (game.Current == NumberCodeGame.Step.Wrong) SetStatus("minigame.oops", now);
            else SetStatus("minigame.number_code.question", now);
        }

        /// <summary>
        /// Drives the number memory game. While studying, only OK or Alt (ready to answer) is
        /// taken, and the method returns early so answer keys are not read during study.
        /// </summary>
        void PlayNumberMemory(NumberMemoryGame game, PlayerInputFrame frame, float now)
        {
            if (game.Current == NumberMemoryGame.Step.Study && game.StepNumber != _lastLit)   // one cue per new number
            {
                _lastLit = game.StepNumber;
                Cue?.Invoke("turn");
            }
            if (game.Current == NumberMemoryGame.Step.Study)
            {
                if ((frame.UsePressed || frame.AltPressed) && game.ReadyToAnswer()) Cue?.Invoke("click");
                SetStatus("minigame.number_memory.study", now);
                return;
            }
            if (frame.MenuStep != 0) game.MoveSelection(frame.MenuStep);
            CueAnswer(Choose(frame, game.Choose, game.ChooseSelected));
            if (game.Current == NumberMemoryGame.Step.Right) SetStatus("minigame.great", now);
            else if (game.Current == NumberMemoryGame.Step.Wrong) SetStatus("minigame.oops", now);
            else SetStatus("minigame.number_memory.which", now);
        }

        /// <summary>
        /// Drives the Schulte table. Each wrong press counts as Wrong at once, so a failed table
        /// can add several. Clearing the table counts as Right, and the move into OutOfTime counts
        /// one more Wrong.
        /// </summary>
        void PlaySchulte(SchulteGame game, PlayerInputFrame frame, float now)
        {
            var before = game.Current;
            if (frame.MenuStep != 0 || frame.MenuStepX != 0) game.MoveCursor(frame.MenuStepX, frame.MenuStep);
            if (frame.UsePressed || frame.AltPressed)
                switch (game.Press())
                {
                    case SchulteGame.PressResult.Correct: Cue?.Invoke("tap"); break;
                    case SchulteGame.PressResult.Wrong: Wrong(); break;
                    case SchulteGame.PressResult.TableCleared: Right(); break;
                    case SchulteGame.PressResult.TableFailed: Wrong(); break;
                }
            if (before == SchulteGame.Step.Searching && game.Current == SchulteGame.Step.OutOfTime) Wrong();
            switch (game.Current)
            {
                case SchulteGame.Step.Cleared: SetStatus("minigame.schulte.cleared", now); break;
                case SchulteGame.Step.OutOfTime: SetStatus("minigame.schulte.out_of_time", now); break;
                case SchulteGame.Step.TooManyMistakes: SetStatus("minigame.schulte.too_many", now); break;
                default: SetStatus("minigame.schulte.find", now); break;
            }
        }

        /// <summary>
        /// Drives the word flash game. A tap cue plays once for each flashed step, and answers are
        /// graded through Choose.
        /// </summary>
        void PlayWordFlash(WordFlashGame game, PlayerInputFrame frame, float now)
        {
            if (game.Current == WordFlashGame.Phase.Flash && _lastLit != game.StepNumber) { _lastLit = game.StepNumber; Cue?.Invoke("tap"); }
            if (frame.MenuStep != 0) game.MoveSelection(frame.MenuStep);
            CueAnswer(Choose(frame, game.Choose, game.ChooseSelected));
            switch (game.Current)
            {
                case WordFlashGame.Phase.Answer: SetStatus("minigame.word_flash_which", now); break;
                case WordFlashGame.Phase.Right: SetStatus("minigame.great", now); break;
                case WordFlashGame.Phase.Wrong: SetStatus("minigame.oops", now); break;
                default: SetStatus("minigame.word_flash_look", now); break;
            }
        }

        /// <summary>
        /// Drives the speed reading game. A turn cue plays for each reading step, and answers only
        /// play sounds.
        /// </summary>
        void PlaySpeedRead(SpeedReadGame game, PlayerInputFrame frame, float now)
        {
            if (game.Current == SpeedReadGame.Phase.Reading && _lastLit != game.StepNumber) { _lastLit = game.StepNumber; Cue?.Invoke("turn"); }
            if (frame.MenuStep != 0) game.MoveSelection(frame.MenuStep);
            var answered = Choose(frame, game.Choose, game.ChooseSelected);
            // Inside the Checked phase, a right choice only clicks. A grading cue plays only when
            // the game moves into its final Right or Wrong phase. This controller never calls
            // Right or Wrong for this game.
            if (answered != null && game.Current == SpeedReadGame.Phase.Checked) Cue?.Invoke(answered.Value ? "click" : "error");
            else if (answered != null) Cue?.Invoke(game.Current == SpeedReadGame.Phase.Right ? "round" : "error");
            switch (game.Current)
            {
                case SpeedReadGame.Phase.Ready: SetStatus("minigame.speed_reading_ready", now); break;
                case SpeedReadGame.Phase.Reading: SetStatus("minigame.speed_reading_read", now); break;
                case SpeedReadGame.Phase.Checked: SetStatus(game.LastAnswerRight ? "minigame.great" : "minigame.oops", now); break;
                case SpeedReadGame.Phase.Right: SetStatus("minigame.speed_reading_right", now); break;
                case SpeedReadGame.Phase.Wrong: SetStatus("minigame.speed_reading_wrong", now); break;
                default: SetStatus("minigame.speed_reading_question", now); break;
            }
        }

        /// <summary>
        /// Drives the word and picture game: study and recap steps move on with OK, and the
        /// question steps take answers, playing click or error in Checked and round or error at the
        /// end.
        /// </summary>
        void PlayWordImages(WordImageGame game, PlayerInputFrame frame, float now)
        {
            // One moment per card shown during the study step.
            int moment = game.Current == WordImageGame.Phase.Study ? game.StepNumber * 10 + game.CardIndex : _lastLit;
            if (moment != _lastLit) { _lastLit = moment; Cue?.Invoke("turn"); }
            if (game.Current == WordImageGame.Phase.Study || game.Current == WordImageGame.Phase.Recap)
            {
                if ((frame.UsePressed || frame.AltPressed) && game.Continue()) Cue?.Invoke("click");
            }
            else
            {
                if (frame.MenuStep != 0) game.MoveSelection(frame.MenuStep);
                var answered = Choose(frame, game.Choose, game.ChooseSelected);
                if (answered != null && game.Current == WordImageGame.Phase.Checked) Cue?.Invoke(answered.Value ? "click" : "error");
                else if (answered != null) Cue?.Invoke(game.Current == WordImageGame.Phase.Right ? "round" : "error");
            }
            switch (game.Current)
            {
                case WordImageGame.Phase.Study: SetStatus("minigame.word_images_study", now); break;
                case WordImageGame.Phase.Recap: SetStatus("minigame.word_images_recap", now); break;
                case WordImageGame.Phase.Checked: SetStatus(game.LastAnswerRight ? "minigame.right" : "minigame.oops", now); break;
                case WordImageGame.Phase.Right: SetStatus("minigame.word_images_right", now); break;
                case WordImageGame.Phase.Wrong: SetStatus("minigame.word_images_wrong", now); break;
                default: SetStatus(game.PromptIsEnglish ? "minigame.quiz_en" : "minigame.quiz_es", now); break;
            }
        }

        /// <summary>
        /// Drives the reflection activity, which has no grading. Number keys choose an option, and
        /// OK or Alt moves on. A turn cue plays when the page index changes or when the activity
        /// comes into its Learning step.
        /// </summary>
        void PlayReflection(ReflectionGame game, PlayerInputFrame frame, float now)
        {
            if (frame.MenuStep != 0) game.MoveSelection(frame.MenuStep);
            var before = game.Current;
            int index = game.Index;
            if (frame.ChoiceNumber > 0 && game.Choose(frame.ChoiceNumber - 1)) Cue?.Invoke("click");
            else if (frame.UsePressed || frame.AltPressed) game.Continue();
            if (game.Index != index || (before != game.Current && game.Current == ReflectionGame.Step.Learning)) Cue?.Invoke("turn");
            SetStatus(null, now);
        }

        /// <summary>
        /// Drives the general question game, which has three input modes. Tile questions build an
        /// answer from tiles, text questions take typed text or an on-screen keyboard, and other
        /// questions choose an option. The step change across the call is then graded, and the
        /// question's notes play.
        /// </summary>
        void PlayChoice(ChoiceGame game, PlayerInputFrame frame, float now)
        {
            var before = game.Current;
            if (game.WantsTiles)
            {
                // Either axis moves along the tile row, and horizontal wins when both are set.
                int glide = frame.MenuStepX != 0 ? frame.MenuStepX : frame.MenuStep;
                if (glide != 0) game.MoveTile(glide);
                // A tap picks that tile, OK or Enter picks the highlighted one, and Alt takes the
                // last tile back.
                if (frame.TapOption > 0) game.PickTile(frame.TapOption - 1);
                else if (frame.UsePressed || frame.PressKey) game.PickSelectedTile();
                else if (frame.AltPressed) game.UndoTile();
                foreach (char typed in frame.Text ?? "")
                {
                    if (typed == '\b') game.UndoTile();
                    else if (Typing.IsBox(typed) && game.TileWith(typed) >= 0) game.PickTile(game.TileWith(typed));
                    // Typing stops once the game no longer wants tiles, so extra keys do not spill
                    // into the next step.
                    if (!game.WantsTiles) break;
                }
            }
            else if (game.WantsText)
            {
                // The on-screen keyboard is moved with the arrows and pressed with the press key,
                // and real typed text goes straight to the game.
                if (frame.MenuStep != 0 || frame.MenuStepX != 0) game.MoveKey(frame.MenuStepX, frame.MenuStep);
                if (frame.PressKey) game.PressKey();
                if (!string.IsNullOrEmpty(frame.Text)) game.Type(frame.Text);
            }
            else
            {
                // Gate questions move only horizontally; other formats take a horizontal step when
                // there is one and the vertical step otherwise.
                int glide = frame.MenuStepX != 0 || game.QuestionFormat == ChoiceGame.Format.Gates ? frame.MenuStepX : frame.MenuStep;
                if (glide != 0) game.MoveSelection(glide);
                if (frame.HintPressed) game.Replay();
                // A typed digit selects the option whose text is that digit; for example typing 7
                // picks an option reading "7", wherever it sits.
                int direct = frame.HasDigit ? game.OptionWithText(frame.TypedDigit.ToString()) : -1;
                // Belt questions take only OK or Alt on the highlighted option; taps and number
                // keys are ignored.
                if (game.QuestionFormat == ChoiceGame.Format.Belt)
                {
                    if (frame.UsePressed || frame.AltPressed) game.ChooseSelected();
                }
                else if (frame.TapOption > 0) game.Choose(frame.TapOption - 1);
                else if (direct >= 0) game.Choose(direct);
                else if (!NumberAnswers(game)) Choose(frame, game.Choose, game.ChooseSelected);
                else if (frame.UsePressed || frame.AltPressed) game.ChooseSelected();
            }
            // before is read after Session.Tick, so a grade that happened during the tick is not
            // counted here again.
            if (before == ChoiceGame.Step.Asking && game.Current == ChoiceGame.Step.Right) Right();
            else if (before == ChoiceGame.Step.Asking && game.Current == ChoiceGame.Step.Wrong) Wrong();
            PlayQuestionNotes(game, now);
            switch (game.Current)
            {
                case ChoiceGame.Step.Study: SetStatus(game.Question.StudyKey ?? "minigame.watch", now); break;
                case ChoiceGame.Step.Right: SetStatus("minigame.great", now); break;
                // A question where not pressing is right shows the no-press prompt. No choice on a
                // question that is not typed means the time ran out; anything else is a plain
                // wrong.
                case ChoiceGame.Step.Wrong: SetStatus(game.Question.WaitIsRight ? "minigame.no_press" : game.Chosen < 0 && !game.Question.Typed ? "minigame.time_up" : "minigame.oops", now); break;
                case ChoiceGame.Step.Asking:
                    SetStatus(game.QuestionFormat == ChoiceGame.Format.Tiles ? "q.tiles.hint"
                        : game.QuestionFormat == ChoiceGame.Format.Belt ? "q.belt.hint"
                        : game.QuestionFormat == ChoiceGame.Format.Bins ? "q.bins.hint"
                        : game.QuestionFormat == ChoiceGame.Format.Gates ? "q.gates.hint"
                        : game.QuestionFormat == ChoiceGame.Format.Talk ? "q.talk.hint"
                        : game.Question.Typed ? "q.typed.hint" : null, now);
                    break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>True when every option of the current question is a plain number.</summary>
        public static bool NumberAnswers(ChoiceGame game)
        {
            var options = game.Question?.Options;
            // Null or empty option lists are not number answers. int.TryParse accepts "-3" and
            // "12" but not "2.5" or "12a".
            if (options == null || options.Count == 0) return false;
            foreach (var option in options)
                if (!int.TryParse(option, out _)) return false;
            return true;
        }

        /// <summary>
        /// Plays a question's notes at set times. On a new sound serial it schedules each note at
        /// now plus its index times the gap, and later frames play every note whose time has come.
        /// </summary>
        void PlayQuestionNotes(ChoiceGame game, float now)
        {
            if (game.SoundSerial != _soundSerial)   // a fresh question, or this round's own second hearing
            {
                _soundSerial = game.SoundSerial;
                _notes.Clear();
                var notes = game.Question.Notes;
                // Zero entries are skipped but still take their place in the timing. With a gap of
                // 0.5 and notes 60, 0, 64, note 60 plays at once and 64 after 1.0 second.
                for (int i = 0; i < notes.Length; i++)
                    if (notes[i] > 0) _notes.Add((now + (float)(i * game.Question.NoteGap), notes[i]));
            }
            for (int i = _notes.Count - 1; i >= 0; i--)  // back to front, removal stays safe
                if (_notes[i].At <= now) { Cue?.Invoke("note:" + _notes[i].Midi); _notes.RemoveAt(i); }
        }

        /// <summary>
        /// Shared memory of the last thing announced; handlers store a step number, a pad, a packed
        /// key or a card moment in it. Play sets it to -1.
        /// </summary>
        int _lastLit = -1;
        /// <summary>
        /// Notes waiting to play, with the time each is due and its MIDI number; filled by
        /// PlayQuestionNotes and cleared by Play.
        /// </summary>
        readonly List<(float At, int Midi)> _notes = new List<(float, int)>();

        /// <summary>
        /// True when any recorded hit of the round is a miss, and false for an empty result list.
        /// </summary>
        static bool Missed(RhythmGame game)
        {
            foreach (var hit in game.HitResults) if (hit == RhythmGame.HitResult.Missed) return true;
            return false;
        }

        /// <summary>
        /// A number key chooses that option and wins over OK or Alt, which chooses the highlighted
        /// option; null means no choice this frame. For example, ChoiceNumber 3 calls choose(2).
        /// </summary>
        static bool? Choose(PlayerInputFrame frame, Func<int, bool?> choose, Func<bool?> chooseSelected)
        {
            if (frame.ChoiceNumber > 0) return choose(frame.ChoiceNumber - 1);
            if (frame.UsePressed || frame.AltPressed) return chooseSelected();
            return null;
        }

        /// <summary>
        /// Turns growth in a game's IStepRun counters into one Right or Wrong per frame. Right is
        /// reported when the correct count rose since the last look, and Wrong otherwise.
        /// </summary>
        void CountAnswers(IStepRun run)
        {
            if (run == null) return;
            // Counts lower than the last look mean the game started over, so the watermark resets
            // to zero first.
            if (run.StepsAnswered < _countedSteps)
            {
                _countedSteps = _countedCorrect = 0;
            }
            if (run.StepsAnswered == _countedSteps) return;
            // Several steps answered in one frame still give one event. Going from 3 answered and
            // 2 correct to 5 and 3 reports a single Right.
            bool passed = run.CorrectSteps > _countedCorrect;
            _countedSteps = run.StepsAnswered;
            _countedCorrect = run.CorrectSteps;
            if (passed) Right(); else Wrong();
        }

        /// <summary>
        /// null, meaning no answer this frame, reports nothing.
        /// </summary>
        void CueAnswer(bool? right)
        {
            if (right == true) Right();
            else if (right == false) Wrong();
        }

        /// <summary>Records the moment a key's value first showed.</summary>
        void SetStatus(string key, float now)
        {
            // Setting the same key again keeps its first time, so StatusAt marks when the prompt
            // appeared.
            if (StatusKey == key) return;
            StatusKey = key;
            StatusAt = now;
        }

        /// <summary>
        /// True while the game on screen takes typed text: a choice game in text mode, a speed
        /// memory game in its answer step, or the hidden word game, but not during an answer pause.
        /// </summary>
        public bool WantsText =>
            IsOpen && Current == Screen.Playing && !WaitsForOk &&
            (
                Session.Game is ChoiceGame game && game.WantsText
                || SpeedMemoryWantsKeys
                || Session.Game is HiddenWordGame);
        /// <summary>
        /// Same as WantsText, with no text typed yet in a choice game or hidden word draft; the
        /// speed memory games never count as empty.
        /// </summary>
        public bool WantsTextAndEmpty =>
            WantsText &&
            (Session.Game is ChoiceGame choice && string.IsNullOrEmpty(choice.Typed)
             || Session.Game is HiddenWordGame game && string.IsNullOrEmpty(game.Draft));

        /// <summary>
        /// Drives the ordering game: a tap takes that item, and OK or Alt takes the highlighted
        /// one. The tap cue plays when an item was added while placing, and CountAnswers grades the
        /// result.
        /// </summary>
        void PlayOrder(OrderGame game, PlayerInputFrame frame, float now)
        {
            if (frame.MenuStep != 0 || frame.MenuStepX != 0) game.Move(frame.MenuStepX, frame.MenuStep);
            int taken = game.Taken.Count;
            if (frame.TapOption > 0) game.Take(frame.TapOption - 1);
            else if (frame.UsePressed || frame.AltPressed) game.TakeSelected();
            if (game.Current == OrderGame.Step.Placing && game.Taken.Count > taken) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case OrderGame.Step.Right: SetStatus("minigame.great", now); break;
                // A negative Mistake index means no wrong item was taken, so the wrong step came
                // from time running out.
                case OrderGame.Step.Wrong: SetStatus(game.Mistake < 0 ? "minigame.time_up" : "minigame.oops", now); break;
                case OrderGame.Step.Placing: SetStatus(game.Puzzle.PromptKey, now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the catch game. While studying, OK or Alt ends the study and nothing else is
        /// read. Afterwards the player moves and takes targets, and a tap cue plays when the count
        /// left falls.
        /// </summary>
        void PlayCatch(CatchGame game, PlayerInputFrame frame, float now)
        {
            if (game.Current == CatchGame.Step.Studying)
            {
                if (frame.UsePressed || frame.AltPressed) game.EndStudy();
                SetStatus(null, now);
                return;
            }
            // Scene 1 with a narrow round uses sky movement, where the vertical step is negated.
            bool sky = game.Scene == 1 && game.Round != null && !game.Round.Wide;
            if (frame.MenuStep != 0 || frame.MenuStepX != 0)
            {
                if (sky) game.MoveSky(frame.MenuStepX, -frame.MenuStep);
                else game.Move(frame.MenuStepX, frame.MenuStep);
            }
            int left = game.Current == CatchGame.Step.Fishing ? game.Left : 0;
            // Takes are ignored until Elapsed reaches 0.45. With touch controls live, OK does not
            // take, so only taps pick.
            if (game.Elapsed >= 0.45)
            {
                if (frame.TapOption > 0) game.Take(frame.TapOption - 1);
                else if ((frame.UsePressed || frame.AltPressed) && !TouchControls.Live) game.TakeSelected();
            }
            if (game.Current == CatchGame.Step.Fishing && game.Left < left) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case CatchGame.Step.Right: SetStatus("minigame.great", now); break;
                case CatchGame.Step.Wrong: SetStatus(game.Mistake < 0 ? "minigame.time_up" : "minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the whack game: movement, then a whack by tap or OK once Elapsed reaches 0.45. A
        /// tap cue plays when the count left falls while hitting.
        /// </summary>
        void PlayWhack(WhackGame game, PlayerInputFrame frame, float now)
        {
            if (frame.MenuStep != 0 || frame.MenuStepX != 0) game.Move(frame.MenuStepX, frame.MenuStep);
            const WhackGame.Step watching = WhackGame.Step.Hitting;
            int left = game.Current == watching ? game.Left : 0;
            if (game.Elapsed >= 0.45)
            {
                if (frame.TapOption > 0) game.Whack(frame.TapOption - 1);
                else if ((frame.UsePressed || frame.AltPressed) && !TouchControls.Live) game.WhackSelected();
            }
            if (game.Current == watching && game.Left < left) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case WhackGame.Step.Right: SetStatus("minigame.great", now); break;
                case WhackGame.Step.Wrong: SetStatus(game.Mistake < 0 ? "minigame.time_up" : "minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the snake game with one turn per frame, horizontal first, then vertical, then a
        /// tapped direction. A tap cue plays when food was eaten while steering.
        /// </summary>
        void PlaySnake(SnakeGame game, PlayerInputFrame frame, float now)
        {
            int eaten = game.Eaten;
            if (frame.MenuStepX != 0) game.Turn(frame.MenuStepX, 0);
            else if (frame.MenuStep != 0) game.Turn(0, frame.MenuStep);
            else if (frame.TapOption > 0) game.TurnTo(frame.TapOption - 1);
            if (game.Eaten > eaten && game.Current == SnakeGame.Step.Steering) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case SnakeGame.Step.Right: SetStatus("minigame.great", now); break;
                case SnakeGame.Step.Wrong: SetStatus(game.Mistake < 0 ? "minigame.time_up" : "minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the big fish game: arrows nudge the fish by 0.12 of the field per step, and taps
        /// swim it to a grid cell.
        /// </summary>
        void PlayBigFish(BigFishGame game, PlayerInputFrame frame, float now)
        {
            int eaten = game.Eaten;
            if (frame.MenuStepX != 0 || frame.MenuStep != 0)
                game.Nudge(0.12 * frame.MenuStepX, 0.12 * frame.MenuStep);
            else if (frame.TapOption > 0)
            { // taps address the cells of an 8 by 6 grid
                int cell = frame.TapOption - 1;
                // Tap 11 is cell 10, which is column 2 and row 1, so the target is (2.5/8, 1.5/6),
                // about (0.31, 0.25).
                game.SwimTo((cell % 8 + 0.5) / 8, (cell / 8 + 0.5) / 6);
            }
            if (game.Eaten > eaten && game.Current == BigFishGame.Step.Swimming) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case BigFishGame.Step.Right: SetStatus("minigame.great", now); break;
                // Mistake of zero or less shows the time-up prompt here.
                case BigFishGame.Step.Wrong: SetStatus(game.Mistake <= 0 ? "minigame.time_up" : "minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the coin rain game: arrows nudge the catcher by 0.1 per step, and taps move it to
        /// one of ten lanes. A tap cue plays when the caught count rises.
        /// </summary>
        void PlayCoinRain(CoinRainGame game, PlayerInputFrame frame, float now)
        {
            int caught = game.Caught;
            if (frame.MenuStepX != 0) game.Nudge(0.1 * frame.MenuStepX);
            else if (frame.TapOption > 0)
            { // taps address ten lanes
                // Tap 1 gives 0.05 and tap 10 gives 0.95, the centres of the ten lanes.
                game.MoveTo((frame.TapOption - 0.5) / 10);
            }
            if (game.Caught > caught && game.Current == CoinRainGame.Step.Catching) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case CoinRainGame.Step.Right: SetStatus("minigame.great", now); break;
                // A sum over the target shows the over prompt; any other wrong end is shown as
                // time up.
                case CoinRainGame.Step.Wrong: SetStatus(game.Sum > game.Target ? "till.over" : "minigame.time_up", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the darts game, where OK or Alt throws; the cue plays only when Throw returns a
        /// positive value.
        /// </summary>
        void PlayDarts(DartsGame game, PlayerInputFrame frame, float now)
        {
            if (frame.UsePressed || frame.AltPressed)
                if (game.Throw() > 0) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case DartsGame.Step.Right: SetStatus("minigame.great", now); break;
                case DartsGame.Step.Wrong: SetStatus("minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the memory duel game. A tap flips that card, and OK flips the highlighted card
        /// only without touch controls.
        /// </summary>
        void PlayMemDuel(MemDuelGame game, PlayerInputFrame frame, float now)
        {
            if (frame.MenuStep != 0 || frame.MenuStepX != 0) game.Move(frame.MenuStepX, frame.MenuStep);
            bool flipped;
            if (frame.TapOption > 0) flipped = game.Flip(frame.TapOption - 1);
            else if ((frame.UsePressed || frame.AltPressed) && !TouchControls.Live) flipped = game.FlipSelected();
            else flipped = false;
            if (flipped) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case MemDuelGame.Step.Right: SetStatus("minigame.great", now); break;
                case MemDuelGame.Step.Wrong: SetStatus("minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the food chain game with the same nudge step and 8 by 6 tap grid as big fish;
        /// Caught tells being eaten apart from time up.
        /// </summary>
        void PlayFoodChain(FoodChainGame game, PlayerInputFrame frame, float now)
        {
            int eaten = game.Eaten;
            if (frame.MenuStepX != 0 || frame.MenuStep != 0)
                game.Nudge(0.12 * frame.MenuStepX, 0.12 * frame.MenuStep);
            else if (frame.TapOption > 0)
            { // taps address the cells of an 8 by 6 grid
                int cell = frame.TapOption - 1;
                game.MoveTo((cell % 8 + 0.5) / 8, (cell / 8 + 0.5) / 6);
            }
            if (game.Eaten > eaten && game.Current == FoodChainGame.Step.Roaming) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case FoodChainGame.Step.Right: SetStatus("minigame.great", now); break;
                case FoodChainGame.Step.Wrong: SetStatus(game.Caught ? "minigame.oops" : "minigame.time_up", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the archery game, where OK or Alt shoots. A wrong end before arrows ran out is a
        /// miss; out of arrows with some left is time up; none left shows the no-arrows prompt.
        /// </summary>
        void PlayArchery(ArcheryGame game, PlayerInputFrame frame, float now)
        {
            if (frame.UsePressed || frame.AltPressed)
                if (game.Shoot()) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case ArcheryGame.Step.Right: SetStatus("minigame.great", now); break;
                case ArcheryGame.Step.Wrong: SetStatus(!game.OutOfArrows ? "minigame.oops"
                    : game.Arrows > 0 ? "minigame.time_up" : "archery.no_arrows", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the clock stop game, where OK or Alt stops the clock. Stopped tells a bad stop
        /// apart from never stopping.
        /// </summary>
        void PlayClockStop(ClockStopGame game, PlayerInputFrame frame, float now)
        {
            if (frame.UsePressed || frame.AltPressed)
                if (game.Stop()) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case ClockStopGame.Step.Right: SetStatus("minigame.great", now); break;
                case ClockStopGame.Step.Wrong: SetStatus(game.Stopped ? "minigame.oops" : "minigame.time_up", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the falling-block game. Only one input is taken per frame, in priority order: a
        /// tap, a horizontal move, then a drop by down, OK or Alt. A tap cue plays when Made rises.
        /// </summary>
        void PlayFall(FallGame game, PlayerInputFrame frame, float now)
        {
            int made = game.Made;
            if (frame.TapOption > 0) game.TapOn(frame.TapOption - 1);
            else if (frame.MenuStepX != 0) game.Move(frame.MenuStepX);
            else if (frame.MenuStep > 0 || frame.UsePressed || frame.AltPressed) game.Drop();
            if (game.Made > made) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case FallGame.Step.Right: SetStatus("minigame.great", now); break;
                // Time up needs a time limit above zero that has run out; every other wrong end
                // shows oops.
                case FallGame.Step.Wrong: SetStatus(game.TimeLimit > 0 && game.TimeLeft <= 0 ? "minigame.time_up" : "minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the flapping game. OK, Alt, Jump or a negative vertical step flaps, and a tap cue
        /// plays when another obstacle has been passed.
        /// </summary>
        void PlayFlap(FlapGame game, PlayerInputFrame frame, float now)
        {
            int through = game.Through;
            if (frame.UsePressed || frame.AltPressed || frame.JumpPressed || frame.MenuStep < 0)
                game.Flap();
            if (game.Through > through) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case FlapGame.Step.Right: SetStatus("minigame.great", now); break;
                case FlapGame.Step.Wrong: SetStatus("minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the bricks game with the ten-lane tap mapping of coin rain. A null Mistake means
        /// the run ended by time.
        /// </summary>
        void PlayBricks(BricksGame game, PlayerInputFrame frame, float now)
        {
            int caught = game.Caught;
            if (frame.MenuStepX != 0) game.Nudge(0.1 * frame.MenuStepX);
            else if (frame.TapOption > 0) game.MoveTo((frame.TapOption - 0.5) / 10);
            if (game.Caught > caught) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case BricksGame.Step.Right: SetStatus("minigame.great", now); break;
                case BricksGame.Step.Wrong: SetStatus(game.Mistake != null ? "minigame.oops" : "minigame.time_up", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the merge game. Arrows shift the board, and taps 1 to 4 stand for the directions:
        /// 1 is dr -1, 2 is dc +1, 3 is dr +1, 4 is dc -1. A horizontal move stops any vertical
        /// one.
        /// </summary>
        void PlayMerge(MergeGame game, PlayerInputFrame frame, float now)
        {
            int dc = frame.MenuStepX != 0 ? frame.MenuStepX
                : frame.TapOption == 2 ? 1 : frame.TapOption == 4 ? -1 : 0;
            int dr = dc != 0 ? 0
                : frame.MenuStep != 0 ? frame.MenuStep
                : frame.TapOption == 1 ? -1 : frame.TapOption == 3 ? 1 : 0;
            if (dc != 0 || dr != 0)
            {
                // A positive result from Move plays tap and zero plays turn; a negative result
                // stays silent.
                int done = game.Move(dc, dr);
                if (done > 0) Cue?.Invoke("tap");
                else if (done == 0) Cue?.Invoke("turn");
            }
            switch (game.Current)
            {
                case MergeGame.Step.Right: SetStatus("minigame.great", now); break;
                case MergeGame.Step.Wrong: SetStatus(game.TimedOut ? "minigame.time_up" : "merge.out", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the defend game. A horizontal nudge and a shot can both happen in one frame. A
        /// tap moves to that spot and shoots at once.
        /// </summary>
        void PlayDefend(DefendGame game, PlayerInputFrame frame, float now)
        {
            int shot = game.Shot;
            if (frame.MenuStepX != 0) game.Nudge(frame.MenuStepX);
            if (frame.TapOption > 0) { game.MoveTo(frame.TapOption - 1); game.Shoot(); }
            else if (frame.UsePressed || frame.AltPressed || frame.JumpPressed || frame.MenuStep < 0) game.Shoot();
            if (game.Shot > shot) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case DefendGame.Step.Right: SetStatus("minigame.great", now); break;
                // Without a mistake the end was time up. Otherwise the prompt depends on whether
                // the round was an answer round and whether the mistake was a shot or something
                // getting in.
                case DefendGame.Step.Wrong: SetStatus(game.Mistake == null ? "minigame.time_up"
                        : game.Answer ? game.MistakeShot ? "defend.answer.shot" : "defend.answer.got_in"
                        : game.MistakeShot ? "defend.shot_good" : "defend.got_in", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the minesweeper game. A tap opens or marks that cell, OK opens the cursor cell
        /// and Alt toggles a flag there; the cue plays when the call reports success.
        /// </summary>
        void PlayMines(MinesGame game, PlayerInputFrame frame, float now)
        {
            if (frame.MenuStep != 0 || frame.MenuStepX != 0) game.MoveCursor(frame.MenuStepX, frame.MenuStep);
            bool opened = false;
            // TillTrayTap doubles here as the flag-mode switch. It is checked before the general
            // tap case, because 100 is also above zero.
            if (frame.TapOption == TillTrayTap) game.SwitchFlagMode();
            else if (frame.TapOption > 0) opened = game.Tap(frame.TapOption - 1);
            else if (frame.UsePressed) opened = game.Open(game.Cursor);
            else if (frame.AltPressed) opened = game.ToggleFlag(game.Cursor);
            if (opened) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case MinesGame.Step.Right: SetStatus("minigame.great", now); break;
                case MinesGame.Step.Wrong: SetStatus(game.TimedOut ? "minigame.time_up" : "mines.sprung", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the code entry game. Taps 90 and 91 are back and submit, and any other tap adds
        /// its own number, with no minus one. Typed digits and number keys add their value, OK
        /// submits, and Jump or Alt goes back.
        /// </summary>
        void PlayCode(CodeGame game, PlayerInputFrame frame, float now)
        {
            bool acted = false;
            if (frame.TapOption == 90) acted = game.Back();
            else if (frame.TapOption == 91) acted = game.Submit();
            else if (frame.TapOption > 0) acted = game.Add(frame.TapOption);
            else if (frame.HasDigit) acted = game.Add(frame.TypedDigit);
            else if (frame.ChoiceNumber >= 1) acted = game.Add(frame.ChoiceNumber);
            else if (frame.UsePressed) acted = game.Submit();
            else if (frame.JumpPressed || frame.AltPressed) acted = game.Back();
            if (acted) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case CodeGame.Step.Right: SetStatus("minigame.great", now); break;
                case CodeGame.Step.Wrong: SetStatus(game.TimedOut ? "minigame.time_up" : "code.out", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the nonogram game. A tap acts on that cell, OK paints the cursor cell and Alt
        /// toggles a note. The cue is error when the action raised Mistakes and tap otherwise.
        /// </summary>
        void PlayNono(NonoGame game, PlayerInputFrame frame, float now)
        {
            if (frame.MenuStep != 0 || frame.MenuStepX != 0) game.MoveCursor(frame.MenuStepX, frame.MenuStep);
            int beforeMiss = game.Mistakes;
            bool acted = false;
            if (frame.TapOption == TillTrayTap) game.SwitchNoteMode();
            else if (frame.TapOption > 0) acted = game.Tap(frame.TapOption - 1);
            else if (frame.UsePressed) acted = game.Paint(game.Cursor);
            else if (frame.AltPressed) acted = game.ToggleNote(game.Cursor);
            if (acted) Cue?.Invoke(game.Mistakes > beforeMiss ? "error" : "tap");
            switch (game.Current)
            {
                case NonoGame.Step.Right: SetStatus("minigame.great", now); break;
                case NonoGame.Step.Wrong: SetStatus(game.TimedOut ? "minigame.time_up" : "nono.out", now); break;
                // While playing, the miss prompt stays up as long as the game records a last
                // mistake.
                default: SetStatus(game.LastMistake >= 0 ? "nono.miss" : null, now); break;
            }
        }

        /// <summary>
        /// Drives the flow game. A cursor move counts as an action only while a source is selected,
        /// so moving with nothing held stays silent. Alt releases with no cue.
        /// </summary>
        void PlayFlow(FlowGame game, PlayerInputFrame frame, float now)
        {
            int beforeRubs = game.RubsLeft;
            bool acted = false;
            if (frame.TapOption > 0) acted = game.Tap(frame.TapOption - 1);
            else if (frame.MenuStep != 0 || frame.MenuStepX != 0)
                acted = game.MoveCursor(frame.MenuStepX, frame.MenuStepX != 0 ? 0 : frame.MenuStep) && game.Selected >= 0;
            else if (frame.UsePressed) acted = game.Use();
            else if (frame.AltPressed) game.Release();
            // A drop in RubsLeft during the action plays error, and any other action plays tap.
            if (acted) Cue?.Invoke(game.RubsLeft < beforeRubs ? "error" : "tap");
            switch (game.Current)
            {
                case FlowGame.Step.Right: SetStatus("minigame.great", now); break;
                case FlowGame.Step.Wrong: SetStatus(game.TimedOut ? "minigame.time_up" : "flow.out", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the hidden word game. A tap presses that letter and ignores typed text. Otherwise
        /// typed text is read first, and the arrows, OK and Alt are read only if no key was typed.
        /// </summary>
        void PlayHidden(HiddenWordGame game, PlayerInputFrame frame, float now)
        {
            bool stepped = false, typed = false;
            // Fingers tap the alphabet row; a keyboard types.
            if (frame.TapOption > 0) stepped = game.Press(frame.TapOption - 1);
            else
            {
                foreach (char c in frame.Text ?? "")
                {
                    if (c == '\b') { typed = true; stepped |= game.Back(); continue; }    // Backspace takes the last letter back
                    if (c == '\n' || c == '\r') { typed = true; stepped |= game.Submit(); continue; }
                    if (!char.IsLetter(c)) continue;
                    char upper = char.ToUpperInvariant(c);
                    // The letter is looked up exactly first and then in upper case, so 'a' matches
                    // 'A' on an upper-case alphabet. Letters not in the alphabet are skipped.
                    int index = Array.IndexOf(game.Alphabet, c);
                    if (index < 0) index = Array.IndexOf(game.Alphabet, upper);
                    if (index >= 0) { typed = true; stepped |= game.Press(index); }
                }
                if (!typed)
                {
                    if (frame.MenuStep != 0 || frame.MenuStepX != 0) game.MoveCursor(frame.MenuStepX, frame.MenuStepX != 0 ? 0 : frame.MenuStep);
                    else if (frame.PressKey || frame.UsePressed) stepped = game.PressCursor();
                    else if (frame.AltPressed) stepped = game.Back();
                }
            }
            if (stepped) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case HiddenWordGame.Step.Right: SetStatus("minigame.great", now); break;
                case HiddenWordGame.Step.Wrong: SetStatus(game.TimedOut ? "minigame.time_up" : "hidden.out", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the hop game. A horizontal move that succeeds plays turn; a tap moves there and
        /// jumps; OK, Alt, Jump or up jumps. A tap cue plays when Hops rises.
        /// </summary>
        void PlayHop(HopGame game, PlayerInputFrame frame, float now)
        {
            int hops = game.Hops;
            if (frame.MenuStepX != 0 && game.Move(frame.MenuStepX)) { Cue?.Invoke("turn"); }
            if (frame.TapOption > 0) { game.MoveTo(frame.TapOption - 1); game.Jump(); }
            else if (frame.UsePressed || frame.AltPressed || frame.JumpPressed || frame.MenuStep < 0) game.Jump();
            if (game.Hops > hops) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case HopGame.Step.Right: SetStatus("minigame.great", now); break;
                case HopGame.Step.Wrong: SetStatus(game.TimedOut ? "minigame.time_up" : "minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the slice game. The horizontal cursor moves by column; a tap slices that spot and
        /// OK, Alt or Jump slices the column.
        /// </summary>
        void PlaySlice(SliceGame game, PlayerInputFrame frame, float now)
        {
            int sliced = game.SlicedCount;
            if (frame.MenuStepX != 0 && game.MoveCursor(frame.MenuStepX)) { Cue?.Invoke("turn"); }
            if (frame.TapOption > 0) game.Slice(frame.TapOption - 1);
            else if (frame.UsePressed || frame.AltPressed || frame.JumpPressed) game.SliceColumn();
            if (game.SlicedCount > sliced) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case SliceGame.Step.Right: SetStatus("minigame.great", now); break;
                case SliceGame.Step.Wrong: SetStatus(game.TimedOut ? "minigame.time_up" : "minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the stand game. Tap 1 sells and taps 10 and up buy item TapOption minus 10, so 12
        /// buys item 2; taps 2 to 9 do nothing here. A higher per-sale price plays round, and other
        /// money gains play tap.
        /// </summary>
        void PlayStand(StandGame game, PlayerInputFrame frame, float now)
        {
            int money = game.Money, perSale = game.PerSale;
            if (frame.TapOption == 1) game.Sell();
            else if (frame.TapOption >= 10) game.Buy(frame.TapOption - 10);
            else if (frame.MenuStep != 0 || frame.MenuStepX != 0) game.MoveCursor(frame.MenuStep != 0 ? frame.MenuStep : frame.MenuStepX);
            else if (frame.UsePressed) game.PressCursor();
            else if (frame.AltPressed || frame.JumpPressed) game.Sell();
            if (game.PerSale > perSale) Cue?.Invoke("round");
            else if (game.Money > money) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case StandGame.Step.Right: SetStatus("minigame.great", now); break;
                case StandGame.Step.Wrong: SetStatus(game.TimedOut ? "minigame.time_up" : "minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the area painting game. Tap 91 paints and 90 releases; other taps pick a square.
        /// A cursor move counts as an action only once a corner is set.
        /// </summary>
        void PlayArea(AreaGame game, PlayerInputFrame frame, float now)
        {
            bool acted = false;
            if (frame.TapOption == 91) acted = game.Paint();
            else if (frame.TapOption == 90) acted = game.Release();
            else if (frame.TapOption > 0 && game.Task != null)
            {
                int cell = frame.TapOption - 1;
                // Taps are laid out row by row. With 5 columns, tap 13 is cell 12, which is column
                // 2, row 2.
                acted = game.TapSquare(cell % game.Task.Columns, cell / game.Task.Columns);
            }
            else if (frame.MenuStep != 0 || frame.MenuStepX != 0) acted = game.MoveCursor(frame.MenuStepX, frame.MenuStepX != 0 ? 0 : frame.MenuStep) && game.HasCorner;
            else if (frame.UsePressed) acted = game.Use();
            else if (frame.AltPressed || frame.JumpPressed) acted = game.Release();
            if (acted && game.Current == AreaGame.Step.Painting) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case AreaGame.Step.Right: SetStatus("minigame.great", now); break;
                case AreaGame.Step.Wrong: SetStatus(game.TimedOut ? "minigame.time_up" : "minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the jug game. A tap or OK presses a jug, and Alt or Jump releases. The cue is
        /// round when a move was used up and tap otherwise.
        /// </summary>
        void PlayJug(JugGame game, PlayerInputFrame frame, float now)
        {
            int moves = game.MovesLeft;
            bool acted = false;
            if (frame.TapOption > 0) acted = game.Press(frame.TapOption - 1);
            else if (frame.MenuStep != 0 || frame.MenuStepX != 0) game.MoveCursor(frame.MenuStepX != 0 ? frame.MenuStepX : frame.MenuStep);
            else if (frame.UsePressed) acted = game.PressCursor();
            else if (frame.AltPressed || frame.JumpPressed) acted = game.Release();
            if (acted && game.Current == JugGame.Step.Pouring) Cue?.Invoke(game.MovesLeft < moves ? "round" : "tap");
            switch (game.Current)
            {
                case JugGame.Step.Right: SetStatus("minigame.great", now); break;
                case JugGame.Step.Wrong: SetStatus(game.TimedOut ? "minigame.time_up" : "jug.out", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the shop game. Taps give that item; arrows move the cursor, and a vertical step
        /// moves a whole row.
        /// </summary>
        void PlayShop(ShopGame game, PlayerInputFrame frame, float now)
        {
            if (frame.TapOption > 0) game.Give(frame.TapOption - 1);
            else if (frame.MenuStepX != 0 || frame.MenuStep != 0)
            {
                // A row is two items wide on a portrait screen and three on a landscape one. In
                // landscape a down step moves the cursor by 3.
                int rowWidth = UnityEngine.Screen.height > UnityEngine.Screen.width ? 2 : 3;
                if (game.MoveCursor(frame.MenuStepX != 0 ? frame.MenuStepX : frame.MenuStep * rowWidth)) Cue?.Invoke("tap");
            }
            else if (frame.UsePressed) game.GiveCursor();
            switch (game.Current)
            {
                case ShopGame.Step.Right: SetStatus("minigame.great", now); break;
                case ShopGame.Step.Wrong: SetStatus(game.TimedOut ? "minigame.time_up" : "minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the melody game. Queued notes are played and cleared before input, so notes added
        /// by input this frame play on the next frame.
        /// </summary>
        void PlayMelody(MelodyGame game, PlayerInputFrame frame, float now)
        {
            foreach (int note in game.Sounds) Cue?.Invoke("note:" + note);
            game.Sounds.Clear();
            int progress = game.Progress;
            if (frame.TapOption == PianoAgainTap) game.HearAgain();
            else if (frame.TapOption > 0) game.Fly(frame.TapOption - 1);
            else if (frame.ChoiceNumber >= 1 && game.Round != null && frame.ChoiceNumber <= game.Round.Lanes.Length) game.Fly(frame.ChoiceNumber - 1);
            else if (frame.MenuStep != 0) game.Move(frame.MenuStep);
            else if (frame.UsePressed) game.FlyCursor();
            else if (frame.AltPressed) game.HearAgain();
            // A tap cue plays when progress rose while listening.
            if (game.Progress > progress && game.Current == MelodyGame.Step.Listening) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case MelodyGame.Step.Listening: SetStatus("melody.listen", now); break;
                case MelodyGame.Step.Choosing: SetStatus("melody.turn", now); break;
                case MelodyGame.Step.Right: SetStatus("minigame.great", now); break;
                case MelodyGame.Step.Wrong: SetStatus(game.Mistake < 0 ? "minigame.time_up" : "minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the drum game. The special taps replay, finish or wipe; other taps and number
        /// keys hit a pad; arrows move the cursor. Down wipes and up replays.
        /// </summary>
        void PlayDrum(DrumGame game, PlayerInputFrame frame, float now)
        {
            if (frame.TapOption == PianoAgainTap) game.HearAgain();
            else if (frame.TapOption == DrumDoneTap) game.Finish();
            else if (frame.TapOption == DrumWipeTap) game.Wipe();
            else if (frame.TapOption > 0) game.Hit(frame.TapOption - 1);
            else if (frame.ChoiceNumber >= 1 && game.Round != null && frame.ChoiceNumber <= game.Round.Pads) game.Hit(frame.ChoiceNumber - 1);
            else if (frame.MenuStepX != 0) game.Move(frame.MenuStepX);
            else if (frame.UsePressed) game.HitCursor();
            else if (frame.AltPressed) game.Finish();
            else if (frame.MenuStep > 0) game.Wipe();
            else if (frame.MenuStep < 0) game.HearAgain();
            // Sounds are flushed after input, so hits sound in the same frame. Pad 0 plays the
            // drum, and any other value plays one fixed note.
            foreach (int tap in game.Sounds) Cue?.Invoke(tap == 0 ? "drum" : "note:84");
            game.Sounds.Clear();
            switch (game.Current)
            {
                case DrumGame.Step.Listening: SetStatus("drum.listen", now); break;
                case DrumGame.Step.Playing: SetStatus(game.Round != null && game.Round.Pads == 2 ? "drum.turn.two" : "drum.turn", now); break;
                case DrumGame.Step.Right: SetStatus("minigame.great", now); break;
                case DrumGame.Step.Wrong: SetStatus(game.TimedOut ? "minigame.time_up" : "minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the safe game. Taps press key TapOption minus one, while typed digits and number
        /// keys press their own value. A click plays when progress rose while keying.
        /// </summary>
        void PlaySafe(SafeGame game, PlayerInputFrame frame, float now)
        {
            int progress = game.Progress;
            if (frame.TapOption > 0) game.Press(frame.TapOption - 1);
            else if (frame.HasDigit) game.Press(frame.TypedDigit);
            else if (frame.ChoiceNumber >= 1) game.Press(frame.ChoiceNumber);
            else if (frame.MenuStepX != 0 || frame.MenuStep != 0) game.Move(frame.MenuStepX, frame.MenuStep);
            else if (frame.UsePressed) game.PressCursor();
            if (game.Progress > progress && game.Current == SafeGame.Step.Keying) Cue?.Invoke("click");
            switch (game.Current)
            {
                case SafeGame.Step.Watching: SetStatus("q.digit_span.look", now); break;
                // Backwards rounds show the prompt to key in reverse.
                case SafeGame.Step.Keying: SetStatus(game.Round != null && game.Round.Backwards ? "q.digit_span.back" : "q.digit_span.ask", now); break;
                case SafeGame.Step.Right: SetStatus("minigame.great", now); break;
                case SafeGame.Step.Wrong: SetStatus(game.Mistake < 0 ? "minigame.time_up" : "minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the hunt game. A tap touches that spot and OK touches the cursor spot; a tap cue
        /// plays when progress rose while hunting.
        /// </summary>
        void PlayHunt(HuntGame game, PlayerInputFrame frame, float now)
        {
            int progress = game.Progress;
            if (frame.TapOption > 0) game.Touch(frame.TapOption - 1);
            else if (frame.MenuStepX != 0 || frame.MenuStep != 0) game.Move(frame.MenuStepX, frame.MenuStep);
            else if (frame.UsePressed) game.TouchCursor();
            if (game.Progress > progress && game.Current == HuntGame.Step.Hunting) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case HuntGame.Step.Hunting: SetStatus("hunt.turn", now); break;
                case HuntGame.Step.Right: SetStatus("minigame.great", now); break;
                case HuntGame.Step.Wrong: SetStatus(game.Mistake < 0 ? "minigame.time_up" : "minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the bell sorting game. Special taps check or shift, and other taps and number
        /// keys ring a bell. Horizontal walking plays a cue only while carrying. Bell notes are
        /// flushed after input.
        /// </summary>
        void PlayBells(BellsGame game, PlayerInputFrame frame, float now)
        {
            bool jumped = false;
            if (frame.TapOption == DrumDoneTap) game.Check();
            else if (frame.TapOption == BellsLeftTap) jumped = game.Shift(-1);
            else if (frame.TapOption == BellsRightTap) jumped = game.Shift(1);
            else if (frame.TapOption > 0) game.Ring(frame.TapOption - 1);
            else if (frame.ChoiceNumber >= 1) game.Ring(frame.ChoiceNumber - 1);
            else if (frame.MenuStepX != 0) jumped = game.Walk(frame.MenuStepX) && game.Carrying;
            else if (frame.UsePressed) jumped = game.Carry();
            else if (frame.AltPressed) game.Check();
            if (jumped) Cue?.Invoke("tap");
            foreach (int bell in game.Sounds) Cue?.Invoke("note:" + bell);
            game.Sounds.Clear();
            switch (game.Current)
            {
                case BellsGame.Step.Sorting: SetStatus("bells.turn", now); break;
                case BellsGame.Step.Right: SetStatus("minigame.great", now); break;
                case BellsGame.Step.Wrong: SetStatus(game.TimedOut ? "minigame.time_up" : "minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the frog game. A tap or number key hops to that pad, and a successful horizontal
        /// move plays tap. Notes are flushed after input.
        /// </summary>
        void PlayFrog(FrogGame game, PlayerInputFrame frame, float now)
        {
            if (frame.TapOption == PianoAgainTap) game.HearAgain();
            else if (frame.TapOption > 0) game.Hop(frame.TapOption - 1);
            else if (frame.ChoiceNumber >= 1) game.Hop(frame.ChoiceNumber - 1);
            else if (frame.MenuStepX != 0) { if (game.Move(frame.MenuStepX)) Cue?.Invoke("tap"); }
            else if (frame.UsePressed) game.HopCursor();
            else if (frame.AltPressed) game.HearAgain();
            foreach (int note in game.Sounds) Cue?.Invoke("note:" + note);
            game.Sounds.Clear();
            switch (game.Current)
            {
                // The miss prompt stays while any try has been used this round.
                case FrogGame.Step.Hopping: SetStatus(game.TriesLeft < game.Round.Tries ? "frog.miss" : "frog.turn", now); break;
                case FrogGame.Step.Right: SetStatus("minigame.great", now); break;
                case FrogGame.Step.Wrong: SetStatus(game.TimedOut ? "minigame.time_up" : "minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the falling pieces game. Taps 1 and 5 move left and right, 2 and 4 turn, and 3
        /// drops. Up or OK turns one way and Alt the other, while Jump or down drops.
        /// </summary>
        void PlayPieces(PiecesGame game, PlayerInputFrame frame, float now)
        {
            bool acted = false;
            if (frame.TapOption == 1) acted = game.Move(-1);
            else if (frame.TapOption == 5) acted = game.Move(1);
            else if (frame.TapOption == 2) acted = game.Turn(-1);
            else if (frame.TapOption == 4) acted = game.Turn(1);
            else if (frame.TapOption == 3) acted = game.Drop();
            else if (frame.MenuStepX != 0) acted = game.Move(frame.MenuStepX);
            else if (frame.UsePressed || frame.MenuStep < 0) acted = game.Turn(1);
            else if (frame.AltPressed) acted = game.Turn(-1);
            else if (frame.JumpPressed || frame.MenuStep > 0) acted = game.Drop();
            if (acted) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case PiecesGame.Step.Playing: SetStatus("pieces.turn", now); break;
                case PiecesGame.Step.Right: SetStatus("minigame.great", now); break;
                case PiecesGame.Step.Wrong: SetStatus("minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the trios swap game. Taps and arrows go through calls that return a value, and OK
        /// and Alt do not. The tap cue plays only when no returned value was set and Picked
        /// changed, which means a pick or release by OK or Alt.
        /// </summary>
        void PlayTrios(TriosGame game, PlayerInputFrame frame, float now)
        {
            bool? moved = null;
            int picked = game.Picked;
            if (frame.TapOption > 0) moved = game.Pick(frame.TapOption - 1);
            else if (frame.MenuStepX != 0) moved = game.Go(frame.MenuStepX, 0);
            else if (frame.MenuStep != 0) moved = game.Go(0, frame.MenuStep);
            else if (frame.UsePressed) game.PickCursor();
            else if (frame.AltPressed) game.LetGo();
            if (moved == null && picked != game.Picked) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case TriosGame.Step.Swapping: SetStatus("trios.turn", now); break;
                case TriosGame.Step.Right: SetStatus("minigame.great", now); break;
                case TriosGame.Step.Wrong: SetStatus(game.TimedOut ? "minigame.time_up" : "minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the paddles game. Arrows nudge by 0.06 per step and taps choose one of 30
        /// positions. A tap cue plays when a target first appears.
        /// </summary>
        void PlayPaddles(PaddlesGame game, PlayerInputFrame frame, float now)
        {
            int target = game.Target;
            if (frame.MenuStepX != 0) game.Nudge(0.06 * frame.MenuStepX);
            else if (frame.TapOption > 0) game.MoveTo((frame.TapOption - 0.5) / 30);
            if (game.Target >= 0 && target < 0) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case PaddlesGame.Step.Right: SetStatus("minigame.great", now); break;
                case PaddlesGame.Step.Wrong: SetStatus("minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the pantry game. Taps 1 to 4 drop into that column, and OK, Alt, Jump or down
        /// drops where the cursor is. After a drop, a fresh miss plays turn; otherwise joins play a
        /// note that rises with the number joined, and no join plays tap.
        /// </summary>
        void PlayPantry(PantryGame game, PlayerInputFrame frame, float now)
        {
            int joins = game.Joins;
            bool acted = false;
            bool? filed = null;
            if (frame.TapOption > 0 && frame.TapOption <= 4) { filed = game.Drop(frame.TapOption - 1); acted = true; }
            else if (frame.MenuStepX != 0) game.Move(frame.MenuStepX);
            else if (frame.UsePressed || frame.AltPressed || frame.JumpPressed || frame.MenuStep > 0) { filed = game.DropHere(); acted = true; }
            if (acted)
            {
                if (filed == false && game.MissedColumn >= 0 && game.SinceMiss <= 0) Cue?.Invoke("turn");
                else if (filed != null) Cue?.Invoke(game.Joins > joins ? "note:" + (67 + 2 * Math.Min(6, game.Joins - joins)) : "tap");
            }
            switch (game.Current)
            {
                case PantryGame.Step.Dropping: SetStatus(game.MissedColumn >= 0 && game.SinceMiss < 2 ? "pantry.missed" : "pantry.turn", now); break;
                case PantryGame.Step.Right: SetStatus("minigame.great", now); break;
                case PantryGame.Step.Wrong: SetStatus(game.TimedOut ? "minigame.time_up" : game.MissedOut ? "pantry.missed" : "pantry.full", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the tower game. Tap 20 drops and other taps pick a block; horizontal cycles the
        /// choice; OK, Alt, Jump or down drops. A higher block count plays a rising note, and a
        /// higher fallen count plays turn.
        /// </summary>
        void PlayTower(TowerGame game, PlayerInputFrame frame, float now)
        {
            // Counts are lowered first when the game's value has dropped, then the before values
            // are taken, so a restarted round compares against its own counts.
            if (game.Blocks.Count < _towerBlocks) _towerBlocks = game.Blocks.Count;
            if (game.Fallen < _towerFallen) _towerFallen = game.Fallen;
            int beforeBlocks = _towerBlocks, beforeFallen = _towerFallen;
            _towerBlocks = game.Blocks.Count;
            _towerFallen = game.Fallen;
            if (frame.TapOption == 20)
            {
                if (game.Drop()) Cue?.Invoke("tap");
            }
            else if (frame.TapOption > 0)
            {
                if (game.Pick(frame.TapOption - 1)) Cue?.Invoke("tap");
            }
            else if (frame.MenuStepX != 0) game.Cycle(frame.MenuStepX);
            else if (frame.UsePressed || frame.AltPressed || frame.JumpPressed || frame.MenuStep > 0)
            {
                if (game.Drop()) Cue?.Invoke("tap");
            }
            // Pitch is 60 plus twice the block count, counting at most 8, so five blocks play note
            // 70.
            if (game.Blocks.Count > beforeBlocks) Cue?.Invoke("note:" + (60 + 2 * Math.Min(8, game.Blocks.Count)));
            else if (game.Fallen > beforeFallen) Cue?.Invoke("turn");
            switch (game.Current)
            {
                case TowerGame.Step.Waiting:
                case TowerGame.Step.Placing: SetStatus(game.SinceFell < 2 ? "tower.fell" : game.Selected < 0 ? "tower.pick" : "tower.drop", now); break;
                case TowerGame.Step.Right: SetStatus("minigame.great", now); break;
                case TowerGame.Step.Wrong: SetStatus(game.FellOut ? "tower.fell" : "tower.wrong", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the rope game. Taps 1 and 2 cut that rope; OK or Jump cuts the selected one.
        /// </summary>
        void PlayRope(RopeGame game, PlayerInputFrame frame, float now)
        {
            bool acted = false;
            if (frame.TapOption == 1 || frame.TapOption == 2) acted = game.Cut(frame.TapOption - 1);
            else if (frame.MenuStepX != 0) game.Move(frame.MenuStepX);
            else if (frame.UsePressed || frame.JumpPressed) acted = game.CutSelected();
            if (acted) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case RopeGame.Step.Swinging: SetStatus(game.Holding > 1 ? "rope.first" : "rope.turn", now); break;
                case RopeGame.Step.Flying: SetStatus("rope.turn", now); break;
                case RopeGame.Step.Right: SetStatus("minigame.great", now); break;
                case RopeGame.Step.Wrong: case RopeGame.Step.Missed: SetStatus("rope.miss", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the land game. Each new win plays a note one step higher per win gained, up to
        /// twelve; a new loss plays turn. Arrows move, and taps walk to a cell in a grid twelve
        /// wide.
        /// </summary>
        void PlayLand(LandGame game, PlayerInputFrame frame, float now)
        {
            if (game.Won < _landWon) _landWon = game.Won;
            if (game.Lost < _landLost) _landLost = game.Lost;
            // Gaining two wins in one frame plays note 64.
            if (game.Won > _landWon) Cue?.Invoke("note:" + (62 + Math.Min(12, game.Won - _landWon)));
            else if (game.Lost > _landLost) Cue?.Invoke("turn");
            _landWon = game.Won;
            _landLost = game.Lost;
            if (frame.MenuStepX != 0) game.Move(frame.MenuStepX, 0);
            else if (frame.MenuStep != 0) game.Move(0, frame.MenuStep);
            else if (frame.TapOption > 0) game.WalkTo((frame.TapOption - 1) % 12, (frame.TapOption - 1) / 12);
            switch (game.Current)
            {
                case LandGame.Step.Walking: SetStatus(game.SinceLost < 2 ? "land.hit" : "land.turn", now); break;
                case LandGame.Step.Right: SetStatus("minigame.great", now); break;
                case LandGame.Step.Wrong: SetStatus(game.Caught ? "land.hit" : "land.over", now); break;
                default: SetStatus(null, now); break;
            }
        }

        void PlayCave(CaveGame game, PlayerInputFrame frame, float now)
        {
            // Drives the cave game. A higher caught count plays turn. Taps from TillTrayTap up
            // walk to gem TapOption minus 100; lower taps walk to cell TapOption minus one.
            if (game.Caught > _caveCaught) Cue?.Invoke("turn");
            _caveCaught = game.Caught;
            if (frame.MenuStepX != 0) game.Move(frame.MenuStepX, 0);
            else if (frame.MenuStep != 0) game.Move(0, frame.MenuStep);
            else if (frame.TapOption >= TillTrayTap) game.WalkToGem(frame.TapOption - TillTrayTap);
            else if (frame.TapOption > 0) game.WalkTo(frame.TapOption - 1);
            switch (game.Current)
            {
                case CaveGame.Step.Right: SetStatus("minigame.great", now); break;
                case CaveGame.Step.Wrong: SetStatus("minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the raft game. Taps 1 to 3 pick a lane, and OK, Alt, Jump or any vertical step
        /// sets off. A higher bump count plays turn.
        /// </summary>
        void PlayRaft(RaftGame game, PlayerInputFrame frame, float now)
        {
            if (game.Bumps > _raftBumps) Cue?.Invoke("turn");
            _raftBumps = game.Bumps;
            if (frame.MenuStepX != 0) game.Move(frame.MenuStepX);
            else if (frame.TapOption > 0 && frame.TapOption <= 3) game.MoveTo(frame.TapOption - 1);
            else if (frame.UsePressed || frame.AltPressed || frame.JumpPressed || frame.MenuStep != 0) game.Go();
            switch (game.Current)
            {
                case RaftGame.Step.Right: SetStatus("minigame.great", now); break;
                case RaftGame.Step.Wrong: SetStatus("minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the orbit game. Any press or tap goes to the game, and a tap cue plays only when
        /// that press started a flight.
        /// </summary>
        void PlayOrbit(OrbitGame game, PlayerInputFrame frame, float now)
        {
            if (game.Misses > _orbitMisses) Cue?.Invoke("turn");
            _orbitMisses = game.Misses;
            if (frame.UsePressed || frame.AltPressed || frame.JumpPressed || frame.TapOption > 0)
            {
                bool was = game.Flying;
                game.Press();
                if (game.Flying && !was) Cue?.Invoke("tap");
            }
            switch (game.Current)
            {
                case OrbitGame.Step.Right: SetStatus("minigame.great", now); break;
                case OrbitGame.Step.Wrong: SetStatus("minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the magnet game; a higher miss count plays turn, and arrows move the magnet by
        /// steps.
        /// </summary>
        void PlayMagnet(MagnetGame game, PlayerInputFrame frame, float now)
        {
            if (game.Misses > _magnetMisses) Cue?.Invoke("turn");
            _magnetMisses = game.Misses;
            if (frame.MenuStepX != 0 || frame.MenuStep != 0) game.MagnetBy(frame.MenuStepX, frame.MenuStep);
            else if (frame.TapOption > 0) { int cell = frame.TapOption - 1; game.MagnetTo((cell % 15 + 0.5) / 15, (cell / 15 + 0.5) / 12 * 0.8); }   // a 15 by 12 grid over the upper part of the field
            switch (game.Current)
            {
                case MagnetGame.Step.Right: SetStatus("minigame.great", now); break;
                case MagnetGame.Step.Wrong: SetStatus("minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the bubbles game. Taps from TillTrayTap up pop that bubble, lower taps start the
        /// game moving, and OK-type keys pop where the cursor is.
        /// </summary>
        void PlayBubbles(BubblesGame game, PlayerInputFrame frame, float now)
        {
            int slips = game.Missed + game.WrongPops, kept = game.PoppedFillers;
            if (frame.MenuStepX != 0) game.Move(frame.MenuStepX);
            else if (frame.TapOption >= TillTrayTap) game.Pop(frame.TapOption - TillTrayTap);
            else if (frame.TapOption > 0) game.Go();
            else if (frame.UsePressed || frame.AltPressed || frame.JumpPressed || frame.MenuStep != 0) game.PopHere();
            // Slips are compared both with this frame's start and with the total from last frame,
            // so a slip that happened during the tick also plays turn. Otherwise a higher count of
            // popped fillers plays tap.
            if (game.Missed + game.WrongPops > _bubbleSlips || game.Missed + game.WrongPops > slips) Cue?.Invoke("turn");
            else if (game.PoppedFillers > kept) Cue?.Invoke("tap");
            _bubbleSlips = game.Missed + game.WrongPops;
            switch (game.Current)
            {
                case BubblesGame.Step.Right: SetStatus("minigame.great", now); break;
                case BubblesGame.Step.Wrong: SetStatus("minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the glide game. Arrows or taps 1 and 2 push left or right, and every push plays
        /// tap; OK-type keys or a vertical step start it.
        /// </summary>
        void PlayGlide(GlideGame game, PlayerInputFrame frame, float now)
        {
            int dx = frame.MenuStepX != 0 ? frame.MenuStepX : frame.TapOption == 1 ? -1 : frame.TapOption == 2 ? 1 : 0;
            if (dx != 0) { game.Push(dx); Cue?.Invoke("tap"); }
            else if (frame.UsePressed || frame.AltPressed || frame.JumpPressed || frame.MenuStep != 0) game.Go();
            switch (game.Current)
            {
                case GlideGame.Step.Right: SetStatus("minigame.great", now); break;
                case GlideGame.Step.Wrong: SetStatus("minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the crossing game, where any OK, Alt or tap crosses. The game's reason key tells
        /// a late crossing, shown as time up, apart from other mistakes.
        /// </summary>
        void PlayCross(CrossGame game, PlayerInputFrame frame, float now)
        {
            if (frame.UsePressed || frame.AltPressed || frame.TapOption > 0) game.Cross();
            switch (game.Current)
            {
                case CrossGame.Step.Right: SetStatus("minigame.great", now); break;
                case CrossGame.Step.Wrong: SetStatus(game.WhyKey == "q.why.cross.late" ? "minigame.time_up" : "minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the link game. While studying, only OK or Alt (end study) is read. Afterwards a
        /// tap cue plays when the count left falls while joining.
        /// </summary>
        void PlayLink(LinkGame game, PlayerInputFrame frame, float now)
        {
            const LinkGame.Step linking = LinkGame.Step.Joining;
            if (game.Current == LinkGame.Step.Studying)
            {
                if (frame.UsePressed || frame.AltPressed) game.EndStudy();
                SetStatus(null, now);
                return;
            }
            if (frame.MenuStep != 0 || frame.MenuStepX != 0) game.Move(frame.MenuStepX, frame.MenuStep);
            int left = game.Current == linking ? game.Left : 0;
            // A tap packs two numbers: TapOption minus one gives the tens as the first and the
            // units as the second, so tap 24 picks (2, 3).
            if (frame.TapOption > 0) game.Pick((frame.TapOption - 1) / 10, (frame.TapOption - 1) % 10);
            else if (frame.UsePressed || frame.AltPressed) game.PickAtCursor();
            if (game.Current == linking && game.Left < left) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case LinkGame.Step.Right: SetStatus("minigame.great", now); break;
                case LinkGame.Step.Wrong: SetStatus(game.MistakeLeft < 0 ? "minigame.time_up" : "minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the search game. A drag from one slot to another slides; otherwise a tap or OK
        /// picks. A tap cue plays when the first mark changes while searching.
        /// </summary>
        void PlaySearch(SearchGame game, PlayerInputFrame frame, float now)
        {
            if (frame.MenuStep != 0 || frame.MenuStepX != 0) game.Move(frame.MenuStepX, frame.MenuStep);
            int first = game.First;
            if (frame.SlideTo > 0 && frame.SlideFrom > 0) game.Slide(frame.SlideFrom - 1, frame.SlideTo - 1);
            else if (frame.TapOption > 0) game.Pick(frame.TapOption - 1);
            else if (frame.UsePressed || frame.AltPressed) game.PickAtCursor();
            if (game.Current == SearchGame.Step.Searching && game.First != first) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case SearchGame.Step.Right: SetStatus("minigame.great", now); break;
                case SearchGame.Step.Wrong: SetStatus(game.Mistake == null ? "minigame.time_up" : "minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the till game. Taps above TillTrayTap take back tray item TapOption minus 101,
        /// other taps and number keys put a drawer item in, and Alt takes back with -1. A tap cue
        /// plays when the tray count changes while paying.
        /// </summary>
        void PlayTill(TillGame game, PlayerInputFrame frame, float now)
        {
            if (frame.MenuStepX != 0) game.Move(frame.MenuStepX);
            int took = game.Tray.Count;
            if (frame.TapOption > TillTrayTap) game.TakeBack(frame.TapOption - TillTrayTap - 1);
            else if (frame.TapOption > 0) game.Put(frame.TapOption - 1);
            else if (frame.ChoiceNumber >= 1 && game.Round != null && frame.ChoiceNumber <= game.Round.Drawer.Count) game.Put(frame.ChoiceNumber - 1);
            else if (frame.UsePressed) game.PutAtCursor();
            else if (frame.AltPressed) game.TakeBack(-1);
            if (game.Current == TillGame.Step.Paying && game.Tray.Count != took) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case TillGame.Step.Right: SetStatus("minigame.great", now); break;
                // With a time limit run out the prompt is time up; otherwise a sum over the target
                // shows over, and anything else shows short.
                case TillGame.Step.Wrong: SetStatus(game.TimeLimit > 0 && game.TimeLeft <= 0 ? "minigame.time_up" : game.Sum > game.Round.Target ? "till.over" : "till.short", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the piano game. Queued notes play first, then notes added by this frame's input,
        /// and the queue is then cleared so no note plays twice.
        /// </summary>
        void PlayPiano(PianoGame game, PlayerInputFrame frame, float now)
        {
            foreach (int note in game.Sounds) Cue?.Invoke("note:" + note);
            int sounded = game.Sounds.Count;
            if (frame.MenuStepX != 0) game.Move(frame.MenuStepX);
            if (frame.TapOption == PianoAgainTap) game.HearAgain();
            else if (frame.TapOption > 0) game.Press(frame.TapOption - 1);
            else if (frame.ChoiceNumber >= 1 && game.Round != null && frame.ChoiceNumber <= game.Round.Keys.Count) game.Press(frame.ChoiceNumber - 1);
            else if (frame.UsePressed) game.PressAtCursor();
            else if (frame.AltPressed) game.HearAgain();
            for (int i = sounded; i < game.Sounds.Count; i++) Cue?.Invoke("note:" + game.Sounds[i]);
            game.Sounds.Clear();
            switch (game.Current)
            {
                case PianoGame.Step.WatchHearing: SetStatus("piano.listen", now); break;
                case PianoGame.Step.Yours: SetStatus("piano.turn", now); break;
                case PianoGame.Step.Right: SetStatus("minigame.great", now); break;
                case PianoGame.Step.Wrong: SetStatus(game.Mistake < 0 ? "minigame.time_up" : "piano.wrong", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the robot program game. Special taps run or undo; other taps and number keys add
        /// a block. A change in the program plays tap; while running, a new running block plays
        /// click after a bump and tap otherwise.
        /// </summary>
        void PlayRobot(RobotGame game, PlayerInputFrame frame, float now)
        {
            const RobotGame.Step playing = RobotGame.Step.Running;
            int blocks = game.Program.Count, running = game.RunningBlock;
            if (frame.MenuStepX != 0) game.Move(frame.MenuStepX);
            if (frame.TapOption == RobotRunTap) game.Go();
            else if (frame.TapOption == RobotUndoTap) game.Undo();
            else if (frame.TapOption > 0) game.Add(frame.TapOption - 1);
            else if (frame.ChoiceNumber >= 1 && frame.ChoiceNumber <= game.Blocks) game.Add(frame.ChoiceNumber - 1);
            else if (frame.UsePressed) game.UseCursor();
            else if (frame.AltPressed) game.Undo();
            if (game.Program.Count != blocks) Cue?.Invoke("tap");
            else if (game.Current == playing && game.RunningBlock != running) Cue?.Invoke(game.Bumped ? "click" : "tap");
            switch (game.Current)
            {
                case RobotGame.Step.Right: SetStatus("minigame.great", now); break;
                // A spent time limit shows time up; otherwise a bump and a missed goal get their
                // own prompts.
                case RobotGame.Step.Wrong: SetStatus(game.TimeLimit > 0 && game.TimeLeft <= 0 ? "minigame.time_up" : game.Bumped ? "robot.bump" : "robot.missed", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the maze game. A vertical step moves the choice, and a tap, number key or OK
        /// picks the next way; a tap cue plays when the path length changes.
        /// </summary>
        void PlayMaze(MazeGame game, PlayerInputFrame frame, float now)
        {
            int steps = game.Path.Count;
            if (frame.MenuStep != 0) game.Move(frame.MenuStep);
            if (frame.TapOption > 0) game.Pick(frame.TapOption - 1);
            else if (frame.ChoiceNumber >= 1) game.Pick(frame.ChoiceNumber - 1);
            else if (frame.UsePressed) game.PickAtCursor();
            if (game.Path.Count != steps) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case MazeGame.Step.Right: SetStatus("minigame.great", now); break;
                case MazeGame.Step.Wrong: SetStatus(game.Mistake < 0 ? "minigame.time_up" : "maze.dead_end", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the paint game. A horizontal step moves the cursor, and a tap, number key or OK
        /// picks a cell; a tap cue plays when the painted count changes.
        /// </summary>
        void PlayPaint(PaintGame game, PlayerInputFrame frame, float now)
        {
            int painted = game.Painted.Count;
            if (frame.MenuStepX != 0) game.Move(frame.MenuStepX);
            if (frame.TapOption > 0) game.Pick(frame.TapOption - 1);
            else if (frame.ChoiceNumber >= 1) game.Pick(frame.ChoiceNumber - 1);
            else if (frame.UsePressed) game.PickAtCursor();
            if (game.Painted.Count != painted) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case PaintGame.Step.Right: SetStatus("minigame.great", now); break;
                case PaintGame.Step.Wrong: SetStatus(game.Mistake < 0 ? "minigame.time_up" : "minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        /// <summary>
        /// Drives the spot game. Picks by tap or OK play tap when the found count changes while
        /// looking.
        /// </summary>
        void PlaySpot(SpotGame game, PlayerInputFrame frame, float now)
        {
            // A line round moves along one axis only.
            if (game.Round != null && game.Round.Line)
            { if (frame.MenuStepX != 0 || frame.MenuStep != 0) game.Move(frame.MenuStepX != 0 ? frame.MenuStepX : -frame.MenuStep, 0); }
            else if (frame.MenuStep != 0 || frame.MenuStepX != 0) game.Move(frame.MenuStepX, frame.MenuStep);
            int found = game.Found;
            if (frame.TapOption > 0) game.Pick(frame.TapOption - 1);
            else if (frame.UsePressed || frame.AltPressed) game.PickAtCursor();
            if (game.Current == SpotGame.Step.Looking && game.Found != found) Cue?.Invoke("tap");
            switch (game.Current)
            {
                case SpotGame.Step.Right: SetStatus("minigame.great", now); break;
                case SpotGame.Step.Wrong: SetStatus(game.Mistake < 0 ? "minigame.time_up" : "minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }

        void PlaySpell(SpellGame game, PlayerInputFrame frame, float now)
        {
            // Either axis moves the letter cursor, and horizontal wins.
            int move = frame.MenuStepX != 0 ? frame.MenuStepX : frame.MenuStep;
            if (move != 0) game.Move(move);
            int misses = game.Misses;
            bool pressed = false;
            if (frame.TapOption > 0) { pressed = true; game.Pick(frame.TapOption - 1); }
            else if (frame.UsePressed || frame.AltPressed) { pressed = true; game.PickAtCursor(); }
            // After a pick while spelling, a changed miss count plays error and tap plays
            // otherwise.
            if (pressed && game.Current == SpellGame.Step.Spelling) Cue?.Invoke(game.Misses != misses ? "error" : "tap");
            switch (game.Current)
            {
                case SpellGame.Step.Right: SetStatus("minigame.great", now); break;
                // A wrong end with lives left can only come from the time running out.
                case SpellGame.Step.Wrong: SetStatus(game.LivesLeft > 0 ? "minigame.time_up" : "minigame.oops", now); break;
                default: SetStatus(null, now); break;
            }
        }
    }
}
