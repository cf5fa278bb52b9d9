/*
 * Draws the maze and melody mini-game screens of the HUD each time they are painted, reading the
 * game objects for step, round and timing. DrawMaze keeps four fields across calls (_mazeSeen,
 * _mazeSeenAt, _mazeOpen, _mazeOpenAt); comparing them with the game's current state lets sounds,
 * pop-ins and bursts start once per change instead of on every call. It lays out a board of
 * columns: the entrance, one column per crossing, then the chest. It draws bridges, rooms and the
 * explorer on it, using MazeNumber for fitted numbers and MazeBridge for rotated planks.
 * DrawMelodyPlain, DrawMelodyBird and DrawMelodyCloud draw the melody game with plain shapes only.
 * Both screens register taps whose Option values are 1-based room or lane indices, plus 200 for
 * the melody replay button.
 */
using DralaRia.Content;
using DralaRia.Core;
using DralaRia.Game.Controls;
using DralaRia.MiniGames.Maze;
using DralaRia.MiniGames.Melody;
using UnityEngine;

namespace DralaRia.Game.UI
{
    public sealed partial class GreyboxHud : MonoBehaviour
    {
        /// <summary>
        /// The maze quest: crossings walk left to right from the entrance gate to the treasure chest,
        /// each with numbered rooms; the wooden sign above says whether the next room must be bigger
        /// or smaller. Without the maze art the plain sheet is drawn instead.
        /// </summary>
        private void DrawMaze(Rect body, MazeGame game, ActivityController activity)
        {
            // Art mode needs both checks to pass; && short-circuits, so the room_tile lookup
            // happens only when MiniBackdrop returns true.
            var map = MiniBackdrop(body, MazeArt, "background")
                      && MiniArt.Get(MazeArt, "room_tile") != null;
            // Status and progress are drawn before the early return, so they still show while
            // waiting and after the game is done.
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            var round = game.Round;
            // Nothing below can run without a round, and there is no board to show while waiting
            // or when finished.
            if (round is null || game.Current == MazeGame.Step.Waiting
                || game.Current == MazeGame.Step.Done)
            {
                return;
            }

            // Without the art pack the plain sheet takes over entirely; none of the animation
            // fields are touched on that path.
            if (!map)
            {
                DrawMazePlain(body, game);
                return;
            }

            // Unscaled time keeps the animations running even when Time.timeScale is changed.
            var time = Time.unscaledTime;
            // _mazeSeen holds the step seen on the previous call, so each branch below fires once
            // per step change, not once per frame.
            if (game.Current != _mazeSeen)
            {
                // Arriving at the next crossing rings; a wrong room cracks, a right one opens the chest.
                if (_mazeSeen == MazeGame.Step.Walking && game.Current == MazeGame.Step.Choosing)
                {
                    // Only a Walking to Choosing change rings; entering Choosing from any other
                    // step stays silent.
                    ArtSound.Play("fx.ding", 0.5f, 1.2f, 0.06f);
                }

                if (game.Current == MazeGame.Step.Wrong)
                {
                    ArtSound.Play("fx.crack", 0.9f, 1f, 0.06f);
                }

                if (game.Current == MazeGame.Step.Right)
                {
                    ArtSound.Play("world.chest_open", 0.9f, 1f, 0.06f);
                }
                // Stamping the change time makes age restart from zero for every new step.
                _mazeSeen = game.Current;
                _mazeSeenAt = time;
            }

            // Seconds spent in the current step; it drives the wobble, shake, chest bounce,
            // explorer flinch and star burst.
            var age = time - _mazeSeenAt;
            var choosing = game.Current == MazeGame.Step.Choosing;
            var failing = game.Current == MazeGame.Step.Wrong;
            var opening = game.Current == MazeGame.Step.Right;
            var path = game.Path;
            // The sheet starts 74 px down, below the 56 px status strip, and moves down as the
            // sign and time bar are placed.
            var sheetTop = body.y + 74f;
            // The sign keeps at least 30 px clear on each side and never grows past 1000 px; it is
            // taller when _upright is set.
            var signWidth = Mathf.Min(1000f, body.width - 60f);
            var roomRect = new Rect(body.center.x - signWidth / 2f, sheetTop, signWidth,
                _upright ? 106f : 72f);

            // The rule in words on a wooden sign; after a wrong answer it says what the chosen room
            // had and what it was compared with.
            var why = failing && game.Mistake >= 0
                          ? _text.Format(round.Bigger ? "maze.why.bigger" : "maze.why.smaller",
                                round.Text(round.Rooms[path.Count - 1][game.Mistake]),
                                round.Text(round.Before(path.Count - 1)))
                          : _text.Get(round.Bigger ? "maze.bigger" : "maze.smaller");
            // The sign is framed red after a wrong answer.
            if (failing && game.Mistake >= 0)
            {
                // The red frame reaches 12 px past the sign on every side and is drawn first, so
                // the sign covers its middle.
                Panel(new Rect(roomRect.x - 12f, roomRect.y - 12f, roomRect.width + 24f,
                        roomRect.height + 24f), Wrong, false);
            }

            WoodSign(roomRect, why, 36);
            // Everything below starts 14 px under the sign.
            sheetTop = roomRect.yMax + 14f;

            // The time bar.
            if (game.TimeLimit > 0)
            {
                // TimeLimit > 0 guards the division. Example: 3 of 10 seconds left gives 0.3,
                // still drawn in Sun; at 2.9 it drops below 0.3 and turns Wrong.
                var share = (float) (game.TimeLeft / game.TimeLimit);
                // The track is inset 60 px from both ends of the sign and is 14 px tall.
                var track = new Rect(roomRect.x + 60f, sheetTop, roomRect.width - 120f, 14f);
                // A dark backing 3 px larger on each side outlines the track.
                Panel(new Rect(track.x - 3f, track.y - 3f, track.width + 6f, track.height + 6f),
                    new Color(0.2f, 0.12f, 0.08f, 0.75f), false);
                // The fill is skipped at zero or less; otherwise it stays at least 14 px wide, so
                // a nearly empty bar remains visible.
                if (share > 0f)
                {
                    Panel(
                        new Rect(track.x, track.y, Mathf.Max(14f, track.width * share),
                            track.height),
                        share < 0.3f ? Wrong : Sun, false);
                }

                // 22 px covers the 14 px track plus an 8 px gap.
                sheetTop += 22f;
            }

            // ----- the map: entrance, one column per crossing with its rooms, the chest -----
            var board = new Rect(body.x + 10f, sheetTop, body.width - 20f,
                Mathf.Max(220f, body.yMax - sheetTop - 4f));
            // Two extra columns hold the entrance (column 0) and the chest (the last one).
            // Example: 4 crossings on a 1200 px board give 6 columns of 200 px.
            var columns = round.Crossings + 2;
            var column = board.width / columns;
            // Rows is the largest room count among the crossings, at least 1; the tile size must
            // fit the tallest column.
            var rows = 1;
            for (var crossing = 0; crossing < round.Crossings; crossing++)
            {
                rows = Mathf.Max(rows, round.Rooms[crossing].Length);
            }
            // The tile is the smallest of 78% of a column, 82% of a row and 170 px. Example: 200
            // px columns and a 400 px board with 3 rows give min(156, 109.3, 170) = 109.3.
            var tile = Mathf.Min(new[]
            {
                column * 0.78f, board.height / rows * 0.82f, 170f,
            });
            // Crossing c is centred in column c + 1.5, since column 0 is the entrance. Each
            // crossing spreads its own rooms evenly over the full board height: 2 rooms sit at 25%
            // and 75%, 3 rooms at 1/6, 1/2 and 5/6.
            Rect Room(int crossing, int room)
            {
                var ask = round.Rooms[crossing].Length;
                return new Rect(board.x + column * (crossing + 1.5f) - tile / 2f,
                    board.y + board.height * (room + 0.5f) / ask - tile / 2f, tile, tile);
            }

            // The gate fills up to 90% of its column, 42% of the board height or 190 px, and sits
            // centred in column 0.
            var entrance = Mathf.Min(column * 0.9f, board.height * 0.42f, 190f);
            var entranceRect = new Rect(board.x + column * 0.5f - entrance / 2f,
                board.center.y - entrance * 0.45f, entrance, entrance * 324f / 365f);
            // The chest is centred in the last column and vertically on the board.
            var exit = Mathf.Min(column * 0.85f, board.height * 0.38f, 170f);
            var exitRect = new Rect(board.x + column * (columns - 0.5f) - exit / 2f,
                board.center.y - exit / 2f, exit, exit * 283f / 291f);
            // The uncovered crossings: up to the next one while choosing, all of them once answered.
            var opens = failing || opening ? round.Crossings - 1
                : Mathf.Min(path.Count, round.Crossings - 1);
            // opens is the index of the last crossing shown. Example: 3 crossings and one room
            // walked give 1, so crossings 0 and 1 are visible. A wrong or right answer reveals all
            // of them.
            if (opens != _mazeOpen)
            {
                // A fresh crossing opens with a whoosh and pops in; the first board does not.
                if (opens > _mazeOpen && _mazeOpen >= 0)
                {
                    // The whoosh needs growth and an earlier non-negative count, so the first
                    // board of a round opens silently.
                    ArtSound.Play("fx.whoosh", 0.35f, 1.2f, 0.06f);
                }

                // -10 puts the pop-in start far in the past, so its ease has already finished.
                // This covers a shrink, such as a new round, and the first board.
                _mazeOpenAt = opens > _mazeOpen && _mazeOpen >= 0 ? time : -10f;
                // Updated after the comparison so the next call sees this count as the old one.
                _mazeOpen = opens;
            }
            // The bridge thickness is 30% of a tile, never under 18 px.
            var thread = Mathf.Max(18f, tile * 0.3f);
            // path[c] is the doorway taken at crossing c; crossings not yet walked report false.
            bool WalkedPath(int crossing, int doorway)
            {
                return crossing < path.Count && path[crossing] == doorway;
            }
            // The correct doorway is marked only once the player has walked it or the whole round
            // is revealed, so open choices never show the answer.
            bool RightDoor(int crossing, int doorway)
            {
                return doorway == round.Right[crossing] && (WalkedPath(crossing, doorway) || failing || opening);
            }
            // Bridges for crossing c start at the entrance when c is 0, otherwise at the correct
            // room of crossing c - 1.
            for (var crossing = 0; crossing <= opens; crossing++)
            {
                var from = crossing == 0 ? entranceRect.center : Room(crossing - 1, round.Right[crossing - 1]).center;
                for (var doorway = 0; doorway < round.Rooms[crossing].Length; doorway++)
                {
                    var walked = WalkedPath(crossing, doorway);
                    var right = RightDoor(crossing, doorway);
                    // Green marks the correct doorway, reddish marks one walked but not correct,
                    // white marks the rest; footprints appear only on a walked correct bridge.
                    MazeBridge(from, Room(crossing, doorway).center, thread,
                        right ? new Color(0.75f, 1f, 0.7f) : walked ? new Color(1f, 0.6f, 0.55f) : Color.white,
                        walked && right);
                }
            }

            // The bridges to the chest; the one from the right room lights up once it opens.
            if (opens == round.Crossings - 1)
            {
                // Chest bridges appear only once the last crossing is shown. The correct one
                // lights and stays full width only while opening; the others are 80% as thick and
                // 60% opaque.
                for (var doorway = 0; doorway < round.Rooms[opens].Length; doorway++)
                {
                    var right = opening && doorway == round.Right[opens];
                    MazeBridge(Room(opens, doorway).center, exitRect.center,
                        thread * (right ? 1f : 0.8f),
                        right ? new Color(0.75f, 1f, 0.7f) : new Color(1f, 1f, 1f, 0.6f), right);
                }
            }

            var gateArt = MiniArt.Get(MazeArt, "entrance_gate");

            // The entrance names the start number on a small sign.
            ArtSprite(entranceRect, gateArt, Color.white);
            // The start sign is 76% of the gate width, centred, at least 40 px tall, and begins 8%
            // above the gate's bottom so it overlaps the gate.
            var signSize = new Rect(entranceRect.center.x - entranceRect.width * 0.38f,
                entranceRect.yMax - entranceRect.height * 0.08f, entranceRect.width * 0.76f,
                Mathf.Max(40f, entranceRect.height * 0.3f));
            // A 4 px wood frame is drawn first, then the paper on top of it.
            Panel(new Rect(signSize.x - 4f, signSize.y - 4f, signSize.width + 8f, signSize.height + 8f), SignWood, true);
            Panel(signSize, SignPaper, false);
            // The number is sized by MazeNumber, so long values shrink to fit the sign.
            UiText.Label(signSize, round.Text(round.Start), MazeNumber(signSize, round.Text(round.Start)));

            // The cursor halo is drawn only while choosing and only when TouchControls.Live is
            // false.
            var tappable = choosing && !TouchControls.Live;
            var walking = game.Current == MazeGame.Step.Walking;

            // Every crossing gets its room tiles, even unopened ones, so the board layout stays
            // fixed as crossings open.
            for (var crossing = 0; crossing < round.Crossings; crossing++)
            {
                for (var doorway = 0; doorway < round.Rooms[crossing].Length; doorway++)
                {
                    var area = Room(crossing, doorway);
                    if (crossing > opens)
                    {
                        // Crossings not reached yet stay in fog.
                        ArtSprite(area, MiniArt.Get(MazeArt, "room_tile_fog"), Color.white);
                        continue;
                    }

                    var walkedHere = WalkedPath(crossing, doorway);
                    // A walked room counts as settled if it lies on an earlier crossing, or once
                    // the walk has ended; the room being walked into stays plain until arrival.
                    var embered = walkedHere
                                  && (crossing < path.Count - 1 || !walking);
                    var rightHere = doorway == round.Right[crossing];
                    // The targets are the rooms of the crossing at index path.Count. Example:
                    // after 2 walked rooms, crossing 2 holds the choices.
                    var target = choosing && crossing == path.Count;
                    // The halo alpha pulses between 0.4 and 1.0 on a sine of time × 6.
                    if (tappable && target && doorway == game.Cursor)
                    {
                        Panel(new Rect(area.x - 8, area.y - 8, area.width + 16, area.height + 16),
                            new Color(Sun.r, Sun.g, Sun.b,
                                0.7f + 0.3f * Mathf.Sin(time * 6f)), false);
                    }

                    // Settled correct rooms and correct rooms revealed by an answer use the right
                    // tile, other settled rooms use the dead tile, and all others use the plain
                    // tile.
                    var door = embered && rightHere
                        ? "room_tile_right"
                        : embered
                            ? "room_tile_dead"
                            : (failing || opening) && rightHere
                                ? "room_tile_right"
                                : "room_tile";
                    // Rooms that are not choices, not settled and not a revealed correct room are
                    // dimmed to 80% grey.
                    var unlit = !target && !embered && !((failing || opening) && rightHere)
                        ? new Color(0.8f, 0.8f, 0.8f)
                        : Color.white;
                    // The rooms to choose from breathe gently.
                    var swell = target ? 1f + 0.03f * Mathf.Sin(time * 4f + doorway) : 1f;
                    // A freshly opened crossing pops its rooms in one after another.
                    if (crossing == opens && !failing && !opening)
                    {
                        // Each room starts 0.07 s after the one before and eases in over 0.3 s.
                        // Example: doorway 2 begins 0.14 s after the crossing opens. This applies
                        // only to the newest crossing, and only before an answer is revealed.
                        swell *= EaseOutBack(Mathf.Clamp01((time - _mazeOpenAt - doorway * 0.07f) / 0.3f));
                    }

                    // The anchored room is the last walked room once the explorer has arrived
                    // there.
                    var anchored = walkedHere && crossing == path.Count - 1 && !walking;
                    // The room just answered wobbles...
                    if (anchored)
                    {
                        // The scale swings up to 8% times the Wobble result for the current step's
                        // age.
                        swell *= 1f + 0.08f * Wobble(age, 3f, 6f);
                    }

                    // ...and shakes when the answer was wrong.
                    if (anchored && failing)
                    {
                        // The sideways shake scales with the tile, at 6% of its size.
                        area.x += Shake(age, tile * 0.06f, 0.4f);
                    }

                    // The swell scales the tile about its centre, so growing or popping never
                    // moves it off its slot.
                    var area2 = new Rect(area.center.x - area.width * swell / 2f,
                        area.center.y - area.height * swell / 2f,
                        area.width * swell, area.height * swell);
                    ArtSprite(area2, MiniArt.Get(MazeArt, door), unlit);
                    var label = round.Text(round.Rooms[crossing][doorway]);
                    // The label box takes the middle 52% of the tile's width and 46% of its
                    // height; DuelFlip sets its top as a fraction of the tile height.
                    var labelArea = new Rect(area2.x + area2.width * 0.24f,
                        area2.y + area2.height * DuelFlip,
                        area2.width * 0.52f, area2.height * 0.46f);
                    // The number on a light disk.
                    Dot(new Rect(labelArea.center.x - labelArea.width * 0.62f,
                        labelArea.center.y - labelArea.height * 0.62f, labelArea.width * 1.24f,
                        labelArea.height * 1.24f),
                        new Color(1f, 0.97f, 0.88f, 0.8f));
                    // MazeNumber shrinks long numbers to fit the label box.
                    UiText.Label(labelArea, label, MazeNumber(labelArea, label));
                    if (target)
                    {
                        // The tap uses the unscaled room rect, so breathing does not move the hit
                        // area; options are 1-based, doorway + 1.
                        Tap(area, new TapAction {Option = doorway + 1});
                    }
                }
            }

            // The treasure chest bounces and bursts with stars when the right room opens it.
            var exitDrawn = exitRect;
            if (opening)
            {
                // The chest hops up to 12 px at |sin(8·age)|, fading linearly to nothing at 1.2 s.
                var away = Mathf.Abs(Mathf.Sin(age * 8f)) * 12f * Mathf.Clamp01(1f - age / 1.2f);
                exitDrawn.y -= away;
                StarBurst(exitRect.center, exit * RightPopTime, age, 1f, Sun);
            }
            ArtSprite(exitDrawn, MiniArt.Get(MazeArt, "treasure_chest_star"), Color.white);
            // The explorer's foot point in a room sits 10% of a tile above the room's bottom edge.
            Vector2 DuckAt(int crossing, int doorway)
            {
                return new Vector2(Room(crossing, doorway).center.x,
                    Room(crossing, doorway).yMax - tile * 0.1f);
            }
            Vector2 overAt;
            if (opening)
            {
                // After a right answer the explorer stands just left of the chest's bottom edge.
                overAt = new Vector2(exitRect.x - tile * 0.15f, exitRect.yMax);
            }
            else if (path.Count == 0)
            {
                // With nothing walked yet, the explorer waits beside the entrance.
                overAt = new Vector2(entranceRect.center.x + entrance * 0.35f,
                    entranceRect.yMax - entrance * 0.05f);
            }
            else
            {
                // head is the last walked crossing. The explorer is placed between the previous
                // foot point (or the entrance spot for the first crossing) and that room, using
                // WalkProgress as the fraction.
                var head = path.Count - 1;
                var heading = Room(head, path[head]);
                var headAt = new Vector2(heading.center.x,
                    heading.yMax - tile * 0.1f);
                overAt = Vector2.Lerp(head == 0
                        ? new Vector2(entranceRect.center.x + entrance * 0.35f,
                            entranceRect.yMax - entrance * 0.05f)
                        : DuckAt(head - 1, path[head - 1]), headAt,
                    (float) game.WalkProgress);
            }

            // The explorer: confused after a wrong room, walking between rooms, happy otherwise;
            // the walk plays its frames when the pack has them.
            var pose = failing ? "bunny_explorer_confused"
                : walking ? "bunny_explorer_walking" : "bunny_explorer_happy";
            var artFrame = MiniArt.Get(MazeArt, pose);
            // When the pack has bunny_walk frames they replace the walking pose; the other poses
            // use single images.
            var walkFrame = walking ? ArtFrame(MazeArt, "bunny_walk", time, 8f, true) : null;
            if (walkFrame != null)
            {
                artFrame = walkFrame;
            }

            // Once is keyed on floor(time × 4), which changes four times a second, pacing the hop
            // sound and dust while walking.
            if (walking && Once("maze.step", Mathf.Floor(time * 4f)))
            {
                ArtSound.Play("fx.hop", 0.2f, Random.Range(1.1f, 1.3f), 0.1f);
                Burst(Bits.Dust, overAt, 3, Mathf.Max(8f, tile * 0.12f),
                    new Color(0.85f, 0.8f, 0.65f), 0.6f);
            }

            if (artFrame != null)
            {
                // The sprite height follows the tile but is held between 60 and 140 px; its width
                // keeps the frame's aspect ratio.
                var unit = Mathf.Clamp(tile * 0.85f, 60f, 140f);
                var width = unit * artFrame.width / artFrame.height;
                // Animated walk frames get no bob; a single walking frame bobs up to 6 px;
                // standing sways ±2 px.
                var lift = walkFrame != null ? 0f
                    : walking ? Mathf.Abs(Mathf.Sin(time * 10f)) * 6f
                    : Mathf.Sin(time * 3f) * 2f;
                if (opening)
                {
                    // On opening, the explorer hops up to 16 px, fading over 1.2 s in step with
                    // the chest.
                    lift = Mathf.Abs(Mathf.Sin(age * 9f)) * 16f *
                           Mathf.Clamp01(1f - age / 1.2f);
                }

                // A slow breath while standing; none while walking.
                var squash = walking ? 0f : 0.025f * Mathf.Sin(time * 2.5f);
                // The pivot sits at the raised feet, so squash and flinch work from the ground
                // point.
                var pivot = new Vector2(overAt.x, overAt.y - lift);
                // A wrong room makes the explorer shudder where it stands.
                var flinch = failing
                                 ? 8f * Mathf.Sin(age * 12f) * Mathf.Clamp01(1.2f - age)
                                 : 0f;
                // The horizontal and vertical scales move in opposite directions by the same
                // squash amount.
                ArtSquash(new Rect(overAt.x - width / 2f, overAt.y - unit - lift, width, unit),
                    artFrame, pivot, 1f - squash, 1f + squash, flinch, Color.white);
            }

            // Sparkles and confetti on the chest the first frame it opens; crumbs where the explorer
            // stands after a wrong room.
            if (opening && Once("maze.right", _mazeSeenAt))
            {
                // Keying Once on _mazeSeenAt ties the burst to the start time of this Right step,
                // so it fires once per opening.
                Burst(Bits.Sparkles, exitRect.center, 10, Mathf.Max(12f, exit * 0.15f), Sun,
                    exit / 100f);
                Burst(Bits.Confetti, new Vector2(exitRect.center.x, exitRect.y),
                    30, 16f, Sun, 1.5f);
            }

            // Same key scheme: the crumbs burst once per wrong answer.
            if (failing && Once("maze.wrong", _mazeSeenAt))
            {
                Burst(Bits.Crumbs, overAt, 10, Mathf.Max(6f, tile * 0.07f),
                    new Color(0.6f, 0.55f, 0.5f), tile / 110f);
            }

            // DrawBits runs after every Burst call in this method.
            DrawBits();
        }

        /// <summary>The room number inked on a wooden sign, shrunk until it fits the area.</summary>
        /// <example>MazeNumber(doorCell, "5") → a dark bold number sized to the cell.</example>
        private GUIStyle MazeNumber(Rect area, string label)
        {
            // The font starts at 70% of the area height, held between 16 and 44, and a new style
            // is built on every call.
            var style = new GUIStyle(MazeCell(CellInk))
            {
                fontSize = Mathf.Clamp(Mathf.RoundToInt(area.height * 0.7f), 16, 44),
            };
            // The font shrinks 2 points at a time while the label is too wide. Example: a start of
            // 35 steps through 33, 31 … 15, 13; odd starts can end at 13 and even ones stop at 14.
            while (style.fontSize > 14 && style.CalcSize(new GUIContent(label)).x > area.width)
            {
                style.fontSize -= 2;
            }

            return style;
        }

        /// <summary>
        /// One bridge: the board stretched between two points, tinted; a walked bridge also gets a
        /// footprint trail in its middle.
        /// </summary>
        /// <example>MazeBridge(from, to, thread, Color.white, true).</example>
        private void MazeBridge(Vector2 from, Vector2 to, float width, Color tint, bool walked)
        {
            // The plank runs from its starting point; everything is measured from `from`.
            var span = to - from;
            var length = span.magnitude;
            // Shorter than a pixel there is no direction to turn the plank to, so nothing is
            // drawn.
            if (length < 1f)
            {
                return;
            }

            // The angle is in degrees; the rect starts at `from` with the span's length and is
            // turned about `from`.
            var angle = Mathf.Atan2(span.y, span.x) * Mathf.Rad2Deg;
            ArtSpriteTurned(new Rect(from.x, from.y - width / 2f, length, width),
                MiniArt.Get(MazeArt, "path_bridge"), from, angle, tint);
            if (!walked)
            {
                return;
            }

            // Footprints on the walked bridge.
            var prints = MiniArt.Get(MazeArt, "footprints_trail");
            // The footprints sit at the bridge's midpoint, at most 1.6 widths or 40% of the length
            // in size, and are turned with the plank.
            var middle = (from + to) / 2f;
            var size = Mathf.Min(width * 1.6f, length * 0.4f);
            ArtSpriteTurned(new Rect(middle.x - size / 2f, middle.y - size * 0.42f, size, size * 0.84f),
                prints, middle, angle, new Color(1f, 1f, 1f, RightPopTime));
        }

        /// <summary>The melody game without art: a sky with the notes walked so far, the bird on the
        /// current note and one cloud per direction to choose where the next note goes.</summary>
        private void DrawMelodyPlain(Rect body, MelodyGame game, ActivityController activity)
        {
            // Same opening as the maze: status and progress first, then an early return when there
            // is no round, while waiting, or when done.
            DrawStatus(new Rect(body.x, body.y, body.width, 56f), activity);
            DrawProgress(body, game.StepNumber, game.Steps, game.CorrectSteps, game.PassCorrect);
            var round = game.Round;
            if (round is null || game.Current == MelodyGame.Step.Waiting
                || game.Current == MelodyGame.Step.Done)
            {
                return;
            }

            // ranked marks the Wrong step, which reveals the whole melody.
            var ranked = game.Current == MelodyGame.Step.Wrong;
            var challenge = game.Current == MelodyGame.Step.Choosing;
            var top = body.y + 84f;
            // The time bar shows only while choosing; TimeLimit > 0 guards the division.
            if (game.TimeLimit > 0 && challenge)
            {
                // The time bar above the sky.
                var share = (float) (game.TimeLeft / game.TimeLimit);
                // The bar starts 80 px in, and its width leaves BottomLeftBlock px of the body
                // uncovered.
                Panel(new Rect(body.x + 80f, top, body.width - BottomLeftBlock, 12f),
                    new Color(1f, 1f, 1f, 0.12f), false);
                if (share > 0f)
                {
                    // A nearly empty bar keeps a 12 px stub, and it turns Wrong below 30%.
                    Panel(
                        new Rect(body.x + 80f, top, Mathf.Max(12f, (body.width - BottomLeftBlock) * share),
                            12f), share < 0.3f ? Wrong : Sun, false);
                }
            }

            // 24 px is added whether or not the bar was drawn, so the sky stays in the same place.
            top += 24f;

            // ----- the sky: one lane per direction the next note can go -----
            var notes = round.Notes.Count;
            var lanes = round.Lanes.Length;
            // The sky is at least 220 px tall and leaves 76 px below for the 52 px replay button
            // and its gap.
            var sky = new Rect(body.x + 16f, top, body.width - 32f,
                Mathf.Max(220f, body.yMax - top - 56f - 20f));
            Panel(new Rect(sky.x - 5f, sky.y - 5f, sky.width + 10f, sky.height + 10f),
                new Color(1f, 1f, 1f, 0.25f), true);
            Panel(sky, MelodySky, false);

            // Each note gets one column.
            var column = sky.width / notes;
            // The extra 0.6 row leaves margin above and below the lanes.
            var row = sky.height / (lanes + 0.6f);
            // The pixels per pitch unit are the smaller of a fourteenth of the sky and half a row.
            var step = Mathf.Min(sky.height / 14f, row * 0.5f);
            // The current note is capped at the last one. Example: Progress 7 with 6 notes gives
            // 5.
            var at = Mathf.Min(game.Progress, notes - 1);
            // The current note is always drawn on the sky's centre line, and the others are placed
            // relative to it.
            var level = sky.center.y;
            // The dot is 30% of a column, at most 30 px; it also sets the clamp margin in
            // HeightOf.
            var dot = Mathf.Min(column * 0.3f, 30f);
            // One height per note of the melody, relative to the current note, held inside the sky.
            Vector2 HeightOf(int step2)
            {
                // A higher note value sits higher on screen. Example: a note of 5 against a
                // current note of 3, with step 20, lands 40 px above centre, clamped one dot in
                // from the sky edges.
                return new Vector2(sky.x + (step2 + 0.5f) * column,
                    Mathf.Clamp(level - (round.Notes[step2] - round.Notes[at]) * step,
                        sky.y + dot, sky.yMax - dot));
            }
            // After a wrong answer every note is shown; otherwise only up to the current note.
            var shown = ranked ? notes - 1 : at;
            var taught = game.Teaching;
            for (var step2 = 0; step2 <= shown; step2++)
            {
                var mark = HeightOf(step2);
                // Faint dots join each note to the one before.
                if (step2 > 0)
                {
                    var before = HeightOf(step2 - 1);
                    // Four faint dots sit at fifths of the way between neighbouring notes.
                    for (var p = 1; p < 5; p++)
                    {
                        var on = Vector2.Lerp(before, mark, p / 5f);
                        Dot(new Rect(on.x - 4f, on.y - 4f, 8f, 8f), new Color(1f, 1f, 1f, 0.7f));
                    }
                }

                // When wrong, the Teaching note glows Sun and the note after the current one glows
                // Done; all other notes are near-white.
                var glow = ranked && step2 == taught ? Sun
                    : ranked && step2 == at + 1 ? Done : new Color(1f, 1f, 1f, 0.92f);
                var radius = ranked && step2 == taught ? dot * SplitTextBoost : dot;
                // The current note's dot is skipped while playing, because the bird sits on it.
                if (step2 != at || ranked)
                {
                    Dot(new Rect(mark.x - radius / 2f, mark.y - radius / 2f, radius, radius),
                        glow);
                }
            }

            // The bird glides from the previous note to the current one.
            var bird = HeightOf(at);
            // The bird glides from the previous note using SmoothStep of Flight; it stays put
            // after a wrong answer.
            if (at > 0 && !ranked)
            {
                bird = Vector2.Lerp(HeightOf(at - 1), bird, Mathf.SmoothStep(0f, 1f, (float) game.Flight));
            }

            var birdSize = Mathf.Min(new[]
            {
                column * 0.62f, row * 0.8f, 96f,
            });
            // The bird looks sad only when wrong and a mistake index is recorded.
            DrawMelodyBird(bird, birdSize, ranked && game.Mistake >= 0);

            // One cloud per lane beside the bird, each with its direction arrow.
            if (!ranked && at < notes - 1)
            {
                // The cursor highlight on clouds is limited to choosing while TouchControls.Live
                // is false.
                var touch = challenge && !TouchControls.Live;
                // The clouds stand in the column right after the current note.
                var beside = sky.x + (at + 1.5f) * column;
                var cloud = Mathf.Min(column * 0.92f, 190f);
                var height = Mathf.Min(row * 0.82f, cloud * 0.7f);
                for (var lane = 0; lane < lanes; lane++)
                {
                    // The lanes are centred on the current note's level, one row apart. Example: 3
                    // lanes sit at -row, 0 and +row.
                    var vertical = level + (lane - (lanes - 1) / 2f) * row;
                    var puff = new Rect(beside - cloud / 2f, vertical - height / 2f, cloud, height);
                    // The clouds are dimmed to 45% alpha outside the choosing step.
                    var on = challenge ? 1f : 0.45f;
                    if (touch && lane == game.Cursor)
                    {
                        Panel(new Rect(puff.x - 6f, puff.y - 6f, puff.width + 12f,
                                puff.height + 12f),
                            Sun, false);
                    }

                    DrawMelodyCloud(puff,
                        new Color(MelodyCloud.r, MelodyCloud.g, MelodyCloud.b, on));
                    var direction = round.Lanes[lane];
                    var lift = Mathf.Min(height * 0.5f, cloud * 0.3f);
                    var ink = new Color(MelodyArrow.r, MelodyArrow.g, MelodyArrow.b, on);
                    // A positive direction uses 0°, a negative one 180°, and zero uses 90°.
                    var angle = direction > 0 ? 0f : direction < 0 ? 180f : 90f;
                    // A magnitude of 2 draws two arrows stacked above and below the centre instead
                    // of one.
                    if (Mathf.Abs(direction) == 2)
                    {
                        DrawArrow(new Vector2(puff.center.x, puff.center.y - lift * 0.32f),
                            lift, angle, ink);
                        DrawArrow(new Vector2(puff.center.x, puff.center.y + lift * 0.32f),
                            lift, angle, ink);
                    }
                    else
                    {
                        DrawArrow(puff.center, lift, angle, ink);
                    }

                    if (challenge)
                    {
                        // Lane options are 1-based, lane + 1.
                        Tap(puff, new TapAction {Option = lane + 1});
                    }
                }
            }

            // The replay button under the sky.
            if (challenge)
            {
                var again = _text.Get("piano.again");
                // The pill width is measured first so the button can be centred under the sky.
                var width = PillSize(null, again, _choice, 52f, null);
                var button = new Rect(body.center.x - width / 2f, sky.yMax + 12f, width, 52f);
                Pill(button, null, again, _choice, Ink, false, null);
                // Option 200 sits apart from the 1-based lane options.
                Tap(button, new TapAction {Option = 200});
            }
        }

        /// <summary>The plain bird: an outlined body, a wing, a beak and an eye that closes to a line
        /// when sad.</summary>
        private void DrawMelodyBird(Vector2 at, float size, bool sad)
        {
            var body = new Rect(at.x - size / 2f, at.y - size / 2f, size, size);
            // A slightly larger translucent dark disk behind the body forms a 2 px outline.
            Dot(new Rect(body.x - 2f, body.y - 2f, size + 4f, size + 4f),
                new Color(0.1f, 0.12f, 0.2f, 0.5f));
            Dot(body, MelodyBird);
            // The wing along the body.
            Dot(new Rect(body.x + size * 0.08f, body.y + size * 0.42f, size * 0.46f, size * 0.36f),
                new Color(0.75f, 0.2f, 0.2f));
            // The beak.
            Bar(new Rect(body.xMax - size * 0.08f, at.y - size * 0.08f, size * 0.26f, size * 0.16f),
                MelodyBeak);
            // The eye size is 20% of the body.
            var eye = size * 0.2f;
            if (sad)
            {
                // The sad eye is a flat bar, 30% as tall as it is wide.
                Bar(new Rect(body.x + size * 0.58f, body.y + size * 0.3f, eye, eye * 0.3f), CellInk);
            }
            else
            {
                Dot(new Rect(body.x + size * 0.58f, body.y + size * 0.2f, eye, eye),
                    Color.white);
                // The pupil is half the eye's size and is offset toward its lower right.
                Dot(new Rect(body.x + size * 0.58f + eye * 0.4f, body.y + size * 0.2f + eye * 0.25f,
                        eye * 0.5f, eye * 0.5f), CellInk);
            }
        }

        /// <summary>One cloud: three disks and a base bar.</summary>
        private void DrawMelodyCloud(Rect area, Color colour)
        {
            // The side puffs are 72% of the cloud's height and sit in the bottom corners.
            var puff = area.height * 0.72f;
            Dot(new Rect(area.x, area.yMax - puff, puff, puff), colour);
            Dot(new Rect(area.xMax - puff, area.yMax - puff, puff, puff), colour);
            // The centre disk is a full cloud-height circle at the top middle.
            Dot(new Rect(area.center.x - area.height * 0.5f, area.y, area.height, area.height), colour);
            // The base bar runs between the two side puffs' centres and fills the lower part.
            Bar(new Rect(area.x + puff / 2f, area.yMax - puff * 0.6f, area.width - puff, puff * 0.6f), colour);
        }
    }
}
