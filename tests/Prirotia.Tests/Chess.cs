/*
 * Builds boards from a FEN plus coordinate moves and lists the legal moves of the side to move, as
 * a reference for the engine's printed output. LegalMoves filters pseudo-legal moves by making
 * each one, and LegalCoordinates prints the result in UCI form.
 */
using System.Collections.Generic;
using Prirotia.Chess;

namespace Prirotia.Tests
{
    /// <summary>
    /// Positions and legal moves worked out with the library, to check what the engine prints.
    /// </summary>
    public static class Chess
    {
        public const string Start = "rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1";

        public static Board Position(string fen, params string[] moves)
        {
            // Each call takes the board of a fresh Game, so positions never share a board.
            Board b = new Game().GameBoard;
            Util.BoardFromFen(b, fen);
            foreach (string m in moves)
            {
                // Moves are played unchecked, always with promotion code 1, which is q in the
                // "qrbn" mapping.
                b.MakeMoveAI((byte)Util.Square(m.Substring(0, 2)), (byte)Util.Square(m.Substring(2, 2)), 1);
            }
            return b;
        }

        /// <summary>
        /// Every legal move of the side to move.
        /// </summary>
        public static List<uint> LegalMoves(Board b)
        {
            List<uint> moves = new List<uint>();
            // The generated moves are copied out before DoneMoves, so the make and unmake in the
            // filter run with no generation open.
            b.InitMoves();
            b.GenerateCaptures();
            for (int i = 0; i < b.NumGeneratedMoves(); i++)
            {
                moves.Add(b.GeneratedMove(i));
            }
            b.GenerateNonCaptures();
            for (int i = 0; i < b.NumGeneratedMoves(); i++)
            {
                moves.Add(b.GeneratedMove(i));
            }
            b.DoneMoves();
            return moves.FindAll(m =>
            {
                b.MakeMoveAI((byte)Util.From(m), (byte)Util.To(m), (byte)Util.Promote(m));
                // After the move the mover is the other side, so its king in check marks the move
                // illegal.
                bool legal = !b.TheirKingIsInCheck();
                b.UnmakeMoveAI((byte)Util.From(m), (byte)Util.To(m));
                return legal;
            });
        }

        /// <summary>
        /// The legal moves as the engine prints them in UCI ("e2e4", "e7e8q").
        /// </summary>
        public static HashSet<string> LegalCoordinates(string fen, params string[] moves)
        {
            HashSet<string> names = new HashSet<string>();
            foreach (uint m in LegalMoves(Position(fen, moves)))
            {
                string name = Util.Square(Util.From(m)).ToString() + Util.Square(Util.To(m)).ToString();
                uint p = Util.Promote(m);
                // Only codes 1 to 4 add a letter; other values leave a plain four-character move.
                if (p >= 1 && p <= 4)
                {
                    name += "qrbn"[(int)p - 1];
                }
                names.Add(name);
            }
            return names;
        }
    }
}
