/*
 * Checks the board library's rules directly, without the engine process: move generation, make and
 * unmake, castling, en passant, promotion, pins, draw rules, move validity, evaluation symmetry,
 * move history and the opening book. Find turns a coordinate string into the library's packed
 * move. State flattens every incrementally kept field into one string, so a round trip can be
 * compared as text. Walk recurses through all pseudo-legal moves to a fixed depth. Every test
 * builds its own Board with Chess.Position, and Evaluation.Init and OpeningBook.Init are called
 * inside the tests that need them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prirotia.Chess;
using Prirotia.Chess.Common;
using Prirotia.Chess.Constants;
using Xunit;

namespace Prirotia.Tests
{
    /// <summary>
    /// The rules the engine's jobs rest on, tested on the library directly.
    /// </summary>
    public class BoardTests
    {
        /// <summary>
        /// Compares the first four characters with the move's from and to squares. A fifth
        /// character must equal the promotion code, which is its index in "qrbn" plus one, so
        /// "a7b8n" needs Promote 4. When no legal move matches, FirstOrDefault gives 0.
        /// </summary>
        private static uint Find(Board b, string move)
        {
            return Chess.LegalMoves(b).FirstOrDefault(m =>
                Util.Square(Util.From(m)).ToString() + Util.Square(Util.To(m)).ToString() == move.Substring(0, 4)
                && (move.Length == 4 || "qrbn".IndexOf(move[4]) + 1 == Util.Promote(m)));
        }

        /// <summary>
        /// Holds the FEN, the key, both material and piece-square sums, the draw and move counters,
        /// the repetition count stored for the current key, and the occupancy board, so any field
        /// that unmake leaves wrong shows up as a string difference.
        /// </summary>
        private static string State(Board b)
        {
            return Util.Fen(b) + " " + b.PieceZob + " " + b.material_mg + " " + b.material_eg + " " + b.PSQ_mg + " " + b.PSQ_eg
                + " " + b.DrawCount + " " + b.MoveCounter + " " + b.positions[b.PieceZob] + " " + b.OccupiedBB;
        }

        /// <summary>
        /// Makes every pseudo-legal move and checks the incremental key against one rebuilt from
        /// scratch. It recurses while depth is above 1, then unmakes and requires the whole State
        /// back.
        /// </summary>
        private static void Walk(Board b, int depth)
        {
            string before = State(b);
            b.InitMoves();
            // GetNextMoveAll returns 0 once the list is spent, which ends the loop.
            for (uint m = b.GetNextMoveAll(); m > 0; m = b.GetNextMoveAll())
            {
                b.MakeMoveAI((byte)Util.From(m), (byte)Util.To(m), (byte)Util.Promote(m));
                Assert.Equal(Util.zobForBoard(b), b.PieceZob);
                // A move that leaves the mover's own king attacked is illegal: it is still made
                // and unmade to test the round trip, but nothing below it is walked.
                if (depth > 1 && !b.TheirKingIsInCheck())
                {
                    Walk(b, depth - 1);
                }
                b.UnmakeMoveAI((byte)Util.From(m), (byte)Util.To(m));
                Assert.Equal(before, State(b));
            }
            b.DoneMoves();
        }

        [Theory]
        [InlineData("r3k2r/p1ppqpb1/bn2pnp1/3PN3/1p2P3/2N2Q1p/PPPBBPPP/R3K2R w KQkq - 0 1")]
        [InlineData("n1n5/PPPk4/8/8/8/8/4Kppp/5N1N b - - 0 1")]
        [InlineData("8/2p5/3p4/KP5r/1R3p1k/8/4P1P1/8 w - - 0 1")]
        public void MakeAndUnmakeGiveBackTheSameBoardAndKey(string fen)
        {
            // These positions hold castling rights, pawns on the seventh rank able to promote with
            // or without capture, and pawns that can step twice, so those make and unmake paths
            // are walked three plies deep.
            Walk(Chess.Position(fen), 3);
        }

        [Fact]
        public void CastlingNeedsFreeUnattackedSquaresAndRights()
        {
            // The rook on f2 covers f1, so the short castle crosses an attacked square while the
            // long one stays open.
            HashSet<string> moves = Chess.LegalCoordinates("r3k2r/8/8/8/8/8/5r2/R3K2R w KQkq - 0 1");
            Assert.Contains("e1c1", moves);
            Assert.DoesNotContain("e1g1", moves);
            // With the rook on e4 the king stands in check and may castle neither way.
            Assert.DoesNotContain("e1c1", Chess.LegalCoordinates("r3k2r/8/8/8/4r3/8/8/R3K2R w KQkq - 0 1"));
            // The rook and both kings go out and back: the board looks as before, but white has
            // lost the king-side right and black both rights.
            moves = Chess.LegalCoordinates("r3k2r/8/8/8/8/8/8/R3K2R w KQkq - 0 1", "h1h2", "e8d8", "h2h1", "d8e8");
            Assert.Contains("e1c1", moves);
            Assert.DoesNotContain("e1g1", moves);
            // The extra a1a2 hands the move to black, whose king has moved, so neither black
            // castle is listed.
            moves = Chess.LegalCoordinates("r3k2r/8/8/8/8/8/8/R3K2R w KQkq - 0 1", "h1h2", "e8d8", "h2h1", "d8e8", "a1a2");
            Assert.DoesNotContain("e8g8", moves);
            Assert.DoesNotContain("e8c8", moves);

            // Castling given by the king's squares also moves the rook; square 61 is f1 when
            // squares are counted from a8 as 0 along each rank.
            Board b = Chess.Position("r3k2r/8/8/8/8/8/8/R3K2R w KQkq - 0 1", "e1g1");
            Assert.Equal(PieceType.Rook, b.GetPieceType(61));
            Assert.Equal(MoveTypeAI.Castle, b.LastMoveType);
        }

        [Fact]
        public void EnPassantOnlyRightAfterTheDoubleStepAndNotIntoCheck()
        {
            Board b = Chess.Position("4k3/8/8/8/2p5/8/3P4/4K3 w - - 0 1", "d2d4");
            uint ep = Find(b, "c4d3");
            Assert.Equal((uint)PieceType.Pawn, Util.Captured(ep));
            // The captured pawn sits on d4, square 35, not on d3 where the capturing pawn lands,
            // so the d4 square must be emptied.
            b.MakeMoveAI((byte)Util.Square("c4"), (byte)Util.Square("d3"), 6);
            Assert.Equal(PieceType.None, b.GetPieceType(35));
            Assert.Equal(MoveTypeAI.EnPassant, b.LastMoveType);
            // After one pair of king moves the capture is no longer offered.
            Assert.DoesNotContain("c4d3", Chess.LegalCoordinates("4k3/8/8/8/2p5/8/3P4/4K3 w - - 0 1", "d2d4", "e8d8", "e1d1"));
            // b5xc6 would clear both pawns from the fifth rank and leave the king on a5 facing the
            // rook on h5.
            Assert.DoesNotContain("b5c6", Chess.LegalCoordinates("8/2p5/8/KP5r/8/8/8/7k b - - 0 1", "c7c5"));
        }

        [Fact]
        public void PromotionsAreGeneratedOncePerPiece()
        {
            Board b = Chess.Position("1n2k3/P7/8/8/8/8/8/4K3 w - - 0 1");
            // The a7 pawn can advance to a8 or take on b8, each with four promotion pieces: 8
            // moves, with every code from 1 to 4 twice.
            List<uint> promotions = Chess.LegalMoves(b).Where(m => Util.Piece(m) == (uint)PieceType.Pawn).ToList();
            Assert.Equal(8, promotions.Count);
            Assert.Equal(new uint[] { 1, 1, 2, 2, 3, 3, 4, 4 }, promotions.Select(Util.Promote).OrderBy(p => p));
            // Squares 8 and 1 are a7 and b8, so this is the capture that promotes to a knight.
            b.MakeMoveAI(8, 1, (byte)PieceType.Knight);
            Assert.Equal(PieceType.Knight, b.GetPieceType(1));
            Assert.Equal(MoveTypeAI.Promotion, b.LastMoveType);
        }

        [Theory]
        [InlineData("4k3/8/8/8/1b6/8/3N4/4K3 w - - 0 1", 4)]
        [InlineData("4k3/8/8/8/1b6/8/8/R3K2R w KQ - 0 1", 4)]
        [InlineData("4k3/8/8/8/1b6/8/4r3/R3K2R w KQ - 0 1", 3)]
        public void PinsAndEvasionsLeaveOnlyLegalMoves(string fen, int legal)
        {
            Board b = Chess.Position(fen);
            Assert.Equal(legal, Chess.LegalMoves(b).Count);
            // When in check, the evasion generator must give exactly the set that LegalMoves
            // keeps, with nothing extra and nothing missing.
            if (b.MyKingIsInCheck())
            {
                b.InitMoves();
                List<uint> evasions = new List<uint>();
                for (uint m = b.GetNextEvasionAll(); m > 0; m = b.GetNextEvasionAll())
                {
                    evasions.Add(m);
                }
                b.DoneMoves();
                Assert.Equal(Chess.LegalMoves(b).OrderBy(m => m), evasions.OrderBy(m => m));
            }
        }

        [Fact]
        public void DrawRulesAreFoundAndNotTooEarly()
        {
            // The halfmove clock stands at 99, so this is not yet a draw; the rook move from a1 to
            // b1 brings it to 100.
            Board b = Chess.Position("4k3/8/8/8/8/8/8/R3K3 w - - 99 80");
            Assert.Equal(MoveResult.Normal, b.CheckDrawConditions(MoveResult.Normal));
            b.MakeMoveAI(56, 57, 6);
            Assert.True((b.CheckDrawConditions(MoveResult.Normal) & MoveResult.DrawFiftyMoveRule) != 0);

            // After these seven plies the start position has occurred twice, at the start and
            // after the fourth ply. f6 back to g8 (21 to 6) makes it three.
            b = Chess.Position(Chess.Start, "g1f3", "g8f6", "f3g1", "f6g8", "g1f3", "g8f6", "f3g1");
            Assert.Equal(MoveResult.Normal, b.CheckDrawConditions(MoveResult.Normal));
            b.MakeMoveAI(21, 6, 6);
            Assert.True((b.CheckDrawConditions(MoveResult.Normal) & MoveResult.GameOverRepetition) != 0);

            // A rook or a pawn is enough to mate, but a lone knight is not, and
            // CheckDrawConditions turns that into a drawn GameState.
            Assert.True(Chess.Position("4k3/8/8/8/8/8/8/R3K3 w - - 0 1").NewSufficientMaterial());
            Assert.True(Chess.Position("4k3/8/8/8/8/8/4P3/4K3 w - - 0 1").NewSufficientMaterial());
            b = Chess.Position("4k3/8/8/8/8/8/8/1N2K3 w - - 0 1");
            Assert.False(b.NewSufficientMaterial());
            b.CheckDrawConditions(MoveResult.Normal);
            Assert.Equal(GameStatus.Draw, b.GameState);
        }

        [Fact]
        public void PseudoValidRejectsMovesOfOtherPositions()
        {
            Board start = Chess.Position(Chess.Start);
            uint e2e4 = Find(start, "e2e4");
            uint g1f3 = Find(start, "g1f3");
            // A packed move made in one position is checked against others. e2e4 fails once e2 is
            // empty. g1f3 holds while the knight is on g1 and white is to move, and fails with
            // black to move or with g1 empty.
            Assert.True(start.PseudoValid(e2e4));
            Board after = Chess.Position(Chess.Start, "e2e4", "e7e5");
            Assert.False(after.PseudoValid(e2e4));
            Assert.True(after.PseudoValid(g1f3));
            Assert.False(Chess.Position(Chess.Start, "e2e4").PseudoValid(g1f3));
            Assert.False(Chess.Position(Chess.Start, "g2g3", "e7e5", "g1f3", "e5e4").PseudoValid(g1f3));
        }

        [Fact]
        public void KingSafetyScoresBothColoursAlike()
        {
            Evaluation.Init();
            // The second position is the first turned round with the colours swapped.
            Board b = Chess.Position("1q4k1/5ppp/8/8/2B5/8/5PPP/1Q4K1 w - - 0 1");
            Board turned = Chess.Position("1q4k1/5ppp/8/2b5/8/8/5PPP/1Q4K1 b - - 0 1");
            Evaluation.EvaluateBoardScore(b, 0);
            Evaluation.EvaluateBoardScore(turned, 0);
            Assert.Equal(b.Score, turned.Score);
        }

        [Fact]
        public void QuiescenceScoresAtTheDeepestPlies()
        {
            Evaluation.Init();
            Board b = Chess.Position("4k3/8/2p5/3p4/4P3/8/8/4K3 w - - 0 1");
            // The score at ply 56 must match the score at ply 1, while at ply 63 the call must
            // return exactly the upper bound passed in.
            Assert.Equal(Evaluation.Quiescence(b, -4000000, 4000000, 1), Evaluation.Quiescence(b, -4000000, 4000000, 56));
            Assert.Equal(4000000, Evaluation.Quiescence(b, -4000000, 4000000, 63));
        }

        [Fact]
        public void GameHistoryRecordsSanWithCastlingChecksAndMates()
        {
            Game g = new Game();
            Util.BoardFromFen(g.GameBoard, "r3k3/8/8/8/8/8/3P4/R3KB2 w Qq - 0 1");
            g.StartGame();
            // Each move is made on the board first and only then committed to the history. The
            // bishop on h3 gives check along the h3 to c8 diagonal, hence the "+".
            foreach (string move in new[] { "e1c1", "e8c8", "f1h3" })
            {
                uint m = Find(g.GameBoard, move);
                g.GameBoard.MakeMoveAI((byte)Util.From(m), (byte)Util.To(m), (byte)Util.Promote(m));
                g.CommitLastMove(m);
            }
            Assert.Equal(new[] { "O-O-O", "O-O-O", "Bf1h3+" }, g.MoveHistory.Select(h => h.san));

            g = new Game();
            g.StartGame();
            foreach (string move in new[] { "f2f3", "e7e5", "g2g4", "d8h4" })
            {
                uint m = Find(g.GameBoard, move);
                g.GameBoard.MakeMoveAI((byte)Util.From(m), (byte)Util.To(m), (byte)Util.Promote(m));
                g.CommitLastMove(m);
            }
            Assert.Equal("Qd8h4#", g.MoveHistory[3].san);
            // The fourth move mates, so its entry ends in "#" and the board's state becomes
            // Checkmate.
            Assert.Equal(GameStatus.Checkmate, g.GameBoard.GameState);
        }

        /// <summary>
        /// Lets the book loader read plain files from disk.
        /// </summary>
        private class FileStreams : IStreamCreator
        {
            public Stream OpenStream(string path)
            {
                return File.OpenRead(path);
            }
        }

        [Fact]
        public void OpeningBookKnowsOnlyItsPositions()
        {
            // With an empty path the book must still answer g1f3 after e4 e5.
            OpeningBook.Init("", new FileStreams());
            uint move = 0;
            OpeningBook.GetMove(Chess.Position(Chess.Start, "e2e4", "e7e5").PieceZob, ref move, 0f);
            Assert.Equal(Find(Chess.Position(Chess.Start, "e2e4", "e7e5"), "g1f3"), move);
            move = 0;
            // A position the book lacks leaves move at 0.
            OpeningBook.GetMove(Chess.Position(Chess.Start, "a2a3", "h7h6").PieceZob, ref move, 1f);
            Assert.Equal(0u, move);
            // A path that does not open must leave the book giving no move, with no exception
            // reaching the test.
            OpeningBook.Init("missing-book.txt", new FileStreams());
            OpeningBook.GetMove(Chess.Position(Chess.Start).PieceZob, ref move, 1f);
            Assert.Equal(0u, move);
        }
    }
}
