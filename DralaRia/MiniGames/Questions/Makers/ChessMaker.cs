/*
 * Builds the chess questions, one kind per level, on a 5×5, 6×6 or 8×8 board. Make picks the kind
 * and size, then loops: each pass places pieces on freshly drawn squares and uses Chess.Targets or
 * Chess.KnightJumps to test whether the position has exactly the answer that kind needs. If the
 * test fails, the pass ends and a new position is drawn; if it passes, the question is returned
 * with a prompt, a Board picture, a why from Rule, Way, CountWhy or KnightPath, and answer choices
 * from Ask or Squares. After builds the position following a capture, which the safety kind uses
 * to test each capture.
 */
using DralaRia.MiniGames.Definitions;
using System;
using System.Collections.Generic;

namespace DralaRia.MiniGames.Questions.Makers
{
    /// <summary>
    /// Chess questions with pieces and a why: from counting the squares a piece reaches to which piece gives check, knight jumps and a safe capture.
    /// </summary>
    public sealed class ChessMaker : QuestionMaker
    {
        /// <summary>
        /// Supplies the translatable names and board letters of the pieces, looked up by id through
        /// Info.
        /// </summary>
        private readonly SkillGameContent _content;

        /// <summary>
        /// Creates the maker over the content's (translatable) pieces.
        /// </summary>
        public ChessMaker(SkillGameContent content)
        {
            // A null content is refused here, so Info and Board can use the content without a
            // check.
            _content = content ?? throw new ArgumentNullException(nameof(content));
        }

        /// <inheritdoc />
        public override int Levels => 8;

        /// <summary>
        /// List.Find returns null when no piece has the id, so every id used in this class (king,
        /// queen, rook, bishop, knight) must be in ChessPieces, or reading Name or Letter
        /// afterwards throws.
        /// </summary>
        private ChessPiece Info(string id) => _content.ChessPieces.Find(p => p.Id == id);

        /// <inheritdoc />
        public override Question Make(int level, Random random)
        {
            // Levels 1 to 7 map straight to kinds 1 to 7, and 7 and above fall to the default
            // safety case. Level 8 mixes check, jumps and safety at random.
            int kind = level == 8 ? Ask.Pick(new[] { 5, 6, 7 }, random) : level;
            // For example, level 1 plays on 5×5, levels 2 to 6 on 6×6, and levels 7 and 8 on 8×8.
            int size = level <= 1 ? 5 : level <= 6 ? 6 : 8;
            // Only the check, jumps and safety questions set this as their TimeLimit.
            double clock = Facts.Clock(level, 7, 45, 15);

            // The loop has no exit condition. A break inside the switch only ends the pass, so a
            // new position is drawn until some case returns. The again counter is read only by
            // kind 3.
            for (int again = 0; ; again++)
            {
                // Each index s is a square with column s % size and row s / size. The cases place
                // pieces on squares[0], squares[1], and so on, in that order.
                var squares = Ask.Distinct(random, size * size, size * size);
                string Square(int s) => CodeRobot.Square(s, size);
                var pieces = new List<Chess.Piece>();
                switch (kind)
                {
                    case 1:
                    case 2:
                    case 3:
                    {
                        // Kind 1 counts a rook or bishop, kind 2 a knight, queen or king, and kind
                        // 3 a rook, bishop, queen or knight among blockers.
                        string id = kind == 2 ? Ask.Pick(new[] { "knight", "queen", "king" }, random) : kind == 1 ? Ask.Pick(new[] { "rook", "bishop" }, random) : Ask.Pick(new[] { "rook", "bishop", "queen", "knight" }, random);
                        var piece = new Chess.Piece { Id = id, Blue = true, Spot = squares[0] };
                        pieces.Add(piece);
                        if (kind == 1 && id == "rook") // a rook gets one of its own pieces in its row or column
                        {
                            // Collects every other square in the rook's column or row. On a board
                            // of at least 5×5 this always leaves 2·(size−1) candidates, so Pick
                            // never gets an empty list.
                            var free = squares.FindAll(s => s != piece.Spot && (s % size == piece.Spot % size || s / size == piece.Spot / size));
                            pieces.Add(new Chess.Piece { Id = Ask.Pick(new[] { "bishop", "knight" }, random), Blue = true, Spot = Ask.Pick(free, random) });
                        }
                        if (kind == 3)
                        {
                            int blocks = Ask.Between(random, 3, 5);
                            for (int block = 0; block < blocks; block++)
                            {
                                // The coin flip sets Blue. When it is true, the piece's kind
                                // excludes the counted piece's own kind. Remove does nothing when
                                // the counted piece is a queen.
                                bool red = random.Next(2) == 0;
                                var kinds = new List<string> { "rook", "bishop", "knight" };
                                if (red)
                                {
                                    kinds.Remove(id);
                                }
                                pieces.Add(new Chess.Piece { Id = Ask.Pick(kinds, random), Blue = red, Spot = squares[1 + block] });
                            }
                            // The count on an otherwise empty board, for comparison with the count
                            // among the blockers.
                            int free_ = Chess.Targets(new List<Chess.Piece> { piece }, size, piece).Count;
                            // After 50 failed draws the position is kept even if no blocker
                            // changes the count, so this kind cannot loop forever on this test.
                            if (Chess.Targets(pieces, size, piece).Count == free_ && again < 50) // nothing is in the way, try again
                            {
                                continue;
                            }
                        }
                        int count = Chess.Targets(pieces, size, piece).Count;
                        // Requiring at least two squares keeps count − 1 positive. The wrong
                        // numbers are neighbours of the answer, and level 1 offers 3 choices
                        // instead of 4.
                        if (count >= 2)
                        {
                            var why = CountWhy(pieces, size, piece, count);
                            var question = new Question
                            {
                                PromptKey = "q.chess.ask.count",
                                PromptArgs = new[] { Info(id).Name },
                                Picture = Board(pieces, size, -1),
                            };
                            return Ask.WithNumbers(question.Because(why.Item1, why.Item2), count, new[] { count + 1, count - 1, count + 2, count - 2 }, level == 1 ? 3 : 4, random, false);
                        }
                        break;
                    }
                    case 4: // capture. which red piece the blue one can take
                    {
                        var blue = new Chess.Piece { Id = Ask.Pick(new[] { "rook", "bishop", "knight", "queen" }, random), Blue = true, Spot = squares[0] };
                        pieces.Add(blue);
                        int reds = Ask.Between(random, 3, 4);
                        for (int red = 0; red < reds; red++)
                        {
                            pieces.Add(new Chess.Piece { Id = Ask.Pick(new[] { "rook", "bishop", "knight" }, random), Spot = squares[1 + red] });
                        }
                        // Targets that hold a red piece are exactly the captures. With 3 or 4 reds
                        // scattered, zero or several are common, which sends the loop round again.
                        var really = Chess.Targets(pieces, size, blue).FindAll(s => pieces.Exists(p => !p.Blue && p.Spot == s));
                        if (really.Count == 1) // it can only be one
                        {
                            var question = new Question
                            {
                                PromptKey = "q.chess.ask.capture",
                                PromptArgs = new[] { Info(blue.Id).Name },
                                Picture = Board(pieces, size, -1),
                            };
                            // Every red square except the answer becomes a wrong choice, so the
                            // player must tell which red piece is really in reach.
                            return Squares(question.Because("q.why.chess.capture", Rule(blue.Id), Square(blue.Spot), Way(blue, really[0], size), Square(really[0])), really[0], pieces.FindAll(p => !p.Blue).ConvertAll(p => p.Spot), size, random);
                        }
                        break;
                    }
                    case 5: // check. which blue piece gives check to the red king
                    {
                        var king = new Chess.Piece { Id = "king", Spot = squares[0] };
                        pieces.Add(king);
                        for (int red = 0; red < 3; red++)
                        {
                            // All three attackers are blue. Each one is tested against the red
                            // king below, and the position is kept only when exactly one of them
                            // gives check.
                            pieces.Add(new Chess.Piece { Id = Ask.Pick(new[] { "rook", "bishop", "knight", "queen" }, random), Blue = true, Spot = squares[1 + red] });
                        }
                        if (size == 8)
                        {
                            // On 8×8 a fifth, red piece is added on squares[4]. It can stand in a
                            // line between an attacker and the king, which makes the single
                            // checker harder to spot.
                            pieces.Add(new Chess.Piece { Id = Ask.Pick(new[] { "rook", "bishop", "knight" }, random), Spot = squares[4] });
                        }
                        var checks = pieces.FindAll(p => p.Blue && Chess.Targets(pieces, size, p).Contains(king.Spot));
                        if (checks.Count == 1)
                        {
                            // The why names the checker's rule, its square, whether it reaches
                            // along a row, column, diagonal or by a jump, and the king's square.
                            var question = new Question { PromptKey = "q.chess.ask.check", Picture = Board(pieces, size, -1), TimeLimit = clock }
                                .Because("q.why.chess.check", Rule(checks[0].Id), Square(checks[0].Spot), Way(checks[0], king.Spot, size), Square(king.Spot));
                            return Squares(question, checks[0].Spot, pieces.FindAll(p => p.Blue).ConvertAll(p => p.Spot), size, random);
                        }
                        break;
                    }
                    case 6: // jumps. how many jumps the knight needs to reach the marked square
                    {
                        var piece = new Chess.Piece { Id = "knight", Blue = true, Spot = squares[0] };
                        pieces.Add(piece);
                        // The target square squares[1] is drawn on the board as the marked square.
                        // It never holds a piece.
                        int jumps = Chess.KnightJumps(size, piece.Spot, squares[1]);
                        // Up to level 6 the target must be 2 or 3 jumps away; at levels 7 and 8 it
                        // must be 3 or 4.
                        if (jumps >= (level <= 6 ? 2 : 3) && jumps <= (level <= 6 ? 3 : 4))
                        {
                            var question = new Question { PromptKey = "q.chess.ask.jumps", PromptArgs = new[] { Info("knight").Name }, Picture = Board(pieces, size, squares[1]), TimeLimit = clock };
                            return Ask.WithNumbers(question.Because("q.why.chess.jumps", Rule("knight"), KnightPath(size, piece.Spot, squares[1]), jumps), jumps, new[] { jumps + 1, jumps - 1, jumps + 2 }, 4, random, false);
                        }
                        break;
                    }
                    default: // safety. the capture after which no red piece can reach the blue one
                    {
                        var piece = new Chess.Piece { Id = Ask.Pick(new[] { "rook", "bishop", "knight", "queen" }, random), Blue = true, Spot = squares[0] };
                        pieces.Add(piece);
                        int reds = Ask.Between(random, 4, 5);
                        for (int red = 0; red < reds; red++)
                        {
                            pieces.Add(new Chess.Piece { Id = Ask.Pick(new[] { "rook", "bishop", "knight" }, random), Spot = squares[1 + red] });
                        }
                        // Like the capture kind, but with 4 or 5 reds and at least two captures
                        // needed, so there is a choice to make.
                        var reached = Chess.Targets(pieces, size, piece).FindAll(s => pieces.Exists(p => !p.Blue && p.Spot == s));
                        if (reached.Count >= 2)
                        {
                            // Each capture is replayed with After, and it counts as safe only if
                            // Chess.Attacked with byBlue false is false for the landing square in
                            // that new position.
                            var safe = reached.FindAll(s => !Chess.Attacked(After(pieces, piece, s), size, s, byBlue: false));
                            if (safe.Count == 1) // only one capture is safe
                            {
                                // Any capture other than the safe one is unsafe, so some red piece
                                // attacks it in the After position, and attacker is found.
                                var risky = reached.Find(s => s != safe[0]);
                                var after = After(pieces, piece, risky);
                                var attacker = after.Find(p => !p.Blue && Chess.Targets(after, size, p).Contains(risky));
                                var others = reached.ConvertAll(s => Square(s));
                                // Ordinal sorting fixes the order of the listed captures, whatever
                                // order Targets returned them in.
                                others.Sort(string.CompareOrdinal);
                                var question = new Question { PromptKey = "q.chess.ask.safe", PromptArgs = new[] { Info(piece.Id).Name }, Picture = Board(pieces, size, -1), TimeLimit = clock };
                                return Squares(question.Because("q.why.chess.safe", string.Join(", ", others), Square(safe[0]), Square(risky), Square(attacker.Spot)), safe[0], pieces.FindAll(p => !p.Blue).ConvertAll(p => p.Spot), size, random);
                            }
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// A square of the chess board, like e4, as CodeRobot names it.
        /// </summary>
        private static string Square(int spot, int size) => CodeRobot.Square(spot, size);

        /// <summary>
        /// What a piece of that kind can do.
        /// </summary>
        private static string Rule(string id) => Ask.Key("q.why.chess.rule." + id);

        /// <summary>
        /// How a piece gets to a square away from it.
        /// </summary>
        private static string Way(Chess.Piece piece, int to, int size)
        {
            // Knights are checked first because a jump shares neither row, column nor diagonal.
            // Other pieces are sorted by shared row, then shared column, and anything else is
            // taken as a diagonal.
            if (piece.Id == "knight")
            {
                return Ask.Key("q.why.chess.way.jump");
            }
            else if (piece.Spot / size == to / size)
            {
                return Ask.Key("q.why.chess.way.row");
            }
            else if (piece.Spot % size == to % size)
            {
                return Ask.Key("q.why.chess.way.column");
            }
            else
            {
                return Ask.Key("q.why.chess.way.diagonal");
            }
        }

        /// <summary>
        /// Why a piece has so many squares: the lines it moves in, the squares of each of those lines up to a piece or the edge, and the squares added.
        /// </summary>
        private static (string, object[]) CountWhy(List<Chess.Piece> pieces, int size, Chess.Piece piece, int count)
        {
            // Only the presence of other pieces is tested here, not whether they stand on the
            // piece's lines.
            bool blocked = pieces.Count > 1;
            string from = Square(piece.Spot, size);
            // Knights and kings reach single squares rather than lines, so their why gives only
            // the rule, the square and the total.
            if (piece.Id == "knight" || piece.Id == "king")
            {
                return (blocked ? "q.why.chess.count.blocked_steps" : "q.why.chess.count.steps", new object[] { Rule(piece.Id), from, count });
            }

            var reached = Chess.Targets(pieces, size, piece);
            // Each entry is a column step and a row step, with −1 on the row meaning a smaller row
            // index. Rooks get the four straight lines, bishops the four diagonals, and queens all
            // eight.
            var lines = new List<int[]>();
            if (piece.Id != "bishop")
            {
                lines.AddRange(new[] { new[] { 0, -1 }, new[] { 1, 0 }, new[] { 0, 1 }, new[] { -1, 0 } });
            }
            if (piece.Id != "rook")
            {
                lines.AddRange(new[] { new[] { 1, -1 }, new[] { 1, 1 }, new[] { -1, 1 }, new[] { -1, -1 } });
            }
            var rows = new List<string>();
            int total = 0;
            int column = piece.Spot % size;
            int row = piece.Spot / size;
            foreach (var line in lines)
            {
                int ranMany = 0;
                foreach (int s in reached)
                {
                    int dx = s % size - column;
                    int dy = s / size - row;
                    // A reached square belongs to a line when its offset has the same signs and
                    // lies straight or diagonally. For example, a rook at column 2, row 1 on an
                    // empty 5×5 board gives 1, 2, 3 and 2 squares for up, right, down and left,
                    // which is shown as "1 + 2 + 3 + 2" and totals 8.
                    if (Math.Sign(dx) == line[0] && Math.Sign(dy) == line[1] && (dx == 0 || dy == 0 || Math.Abs(dx) == Math.Abs(dy)))
                    {
                        ranMany++;
                    }
                }
                rows.Add(ranMany.ToString());
                total += ranMany;
            }
            // This also catches any target off the eight lines, for example if CountWhy is called
            // for a piece type its line list does not cover.
            if (total != count) // so a count that does not add up shows at once
            {
                throw new InvalidOperationException("The squares of each direction do not add up.");
            }
            bool lostRed = pieces.Exists(p => !p.Blue);
            bool lostBlue = pieces.Exists(p => p.Blue && !ReferenceEquals(p, piece));
            // The key tells which side's pieces are on the board besides the counted one: both,
            // only red, or only blue.
            return (!blocked ? "q.why.chess.count.lines" : lostRed && lostBlue ? "q.why.chess.count.blocked" : lostRed ? "q.why.chess.count.blocked_red" : "q.why.chess.count.blocked_blue", new object[] { Rule(piece.Id), from, string.Join(" + ", rows), count });
        }

        /// <summary>
        /// One shortest way for a knight, square by square.
        /// </summary>
        private static string KnightPath(int size, int from, int to)
        {
            // Builds the path greedily. From each square it takes the first jump, in the fixed
            // order below, that lands on the board one jump closer to the target by
            // Chess.KnightJumps. The path therefore has as many steps as KnightJumps reports.
            var path = new List<string> { Square(from, size) };
            var jumps = new[] { new[] { 1, 2 }, new[] { 2, 1 }, new[] { -1, 2 }, new[] { -2, 1 }, new[] { 1, -2 }, new[] { 2, -1 }, new[] { -1, -2 }, new[] { -2, -1 } };
            int at = from;
            while (at != to)
            {
                int rest = Chess.KnightJumps(size, at, to);
                foreach (var jump in jumps)
                {
                    int x = at % size + jump[0];
                    int y = at / size + jump[1];
                    // Skips jumps that land off the board. Without this check, the index
                    // arithmetic would wrap a column into the next row.
                    if (x < 0 || y < 0 || x >= size || y >= size)
                    {
                        continue;
                    }
                    int into = y * size + x;
                    if (Chess.KnightJumps(size, into, to) == rest - 1)
                    {
                        at = into;
                        break;
                    }
                }
                path.Add(Square(at, size));
            }
            // The path runs from the start square to the target, with each square joined by an
            // arrow, as in a → b → c.
            return string.Join(" → ", path);
        }

        /// <summary>
        /// The pieces after one moves, taking whatever stood on that square.
        /// </summary>
        public static List<Chess.Piece> After(List<Chess.Piece> pieces, Chess.Piece mover, int spot)
        {
            // Builds a new list, so the caller's list is left as it is.
            var left = new List<Chess.Piece>();
            foreach (var piece in pieces)
            {
                // Drops the mover and whatever stands on the landing square, which is the captured
                // piece.
                if (!ReferenceEquals(piece, mover) && piece.Spot != spot)
                {
                    left.Add(piece);
                }
            }
            // A fresh copy of the mover is put on the landing square. The mover object itself
            // keeps its old Spot.
            left.Add(new Chess.Piece { Id = mover.Id, Blue = mover.Blue, Spot = spot });
            return left;
        }

        /// <summary>
        /// Answers a question with a square, the other squares as wrong choices, also accepting the square written the other way round.
        /// </summary>
        private static Question Squares(Question question, int right, List<int> spots, int size, Random random)
        {
            // The right square is skipped, so it cannot also appear among the wrong choices.
            var wrong = new List<string>();
            foreach (int spot in spots)
            {
                if (spot != right)
                {
                    wrong.Add(CodeRobot.Square(spot, size));
                }
            }
            Ask.WithTexts(question, CodeRobot.Square(right, size), wrong, 4, random);
            // Also accepts the CodeRobot.SquareBackwards form of the right square, after
            // Ask.WithTexts has set up the choices.
            question.Accept.Add(CodeRobot.SquareBackwards(right, size));
            return question;
        }

        /// <summary>
        /// The squares, lettered by what is on them and coloured by which side has it, next to a guide to the colours and pieces.
        /// </summary>
        private Picture Board(List<Chess.Piece> pieces, int size, int marked)
        {
            var board = new int[size * size];
            var kinds = new List<string>();
            foreach (var piece in pieces)
            {
                var p = Info(piece.Id);
                // Each piece is shown by the first character of its content Letter. The second
                // argument is 1 for blue and 0 for red.
                board[piece.Spot] = Picture.Letter(p.Letter[0], piece.Blue ? 1 : 0);
                if (!kinds.Contains(piece.Id))
                {
                    kinds.Add(piece.Id);
                }
            }
            if (marked >= 0)
            {
                // The mark is written after the pieces, so it would overwrite any piece on that
                // square. Only the jumps kind passes a mark, and no piece stands on its target
                // square.
                board[marked] = -1;
            }
            var grid = Picture.GridOf(size, board, GridMode.Letters);
            grid.Labels = true;
            var guide = new List<Picture> { Facts.Line("q.chess.colors") };
            // The guide lists only the kinds on the board, always in this fixed order, after the
            // line explaining the colours.
            foreach (var id in new[] { "king", "queen", "rook", "bishop", "knight" })
            {
                if (kinds.Contains(id))
                {
                    guide.Add(Facts.Line("q.chess.piece", Info(id).Letter, Info(id).Name));
                }
            }
            return Picture.RowOf(new[] { grid, Facts.Of(guide) });
        }
    }
}
