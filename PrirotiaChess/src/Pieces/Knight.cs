/*
 * Knight singleton: the private constructor sets PieceType, replaces the shared Piece.Generator
 * with a KnightMove around a plain Generator without setting MovesFar, and calls Init. Static
 * initializers run in textual order, so the three empty lists exist before instance is built.
 */
using System.Collections.Generic;
using Prirotia.Chess.Common;

namespace Prirotia.Chess.Pieces
{
    public sealed class Knight : Piece
    {
        private Knight()
        {
            PieceType = PieceType.Knight;

            Piece.Generator = new KnightMove(new Generator());
            Init();
        }

        private static List<List<List<ulong>>> movedb = new List<List<List<ulong>>>(64);
        private static List<ulong> movedbca = new List<ulong>(64);
        private static List<List<List<NewMove>>> movedbi = new List<List<List<NewMove>>>(64);

        private static readonly Knight instance = new Knight();

        public override PieceType PieceType { get; protected set; }

        public override List<List<List<ulong>>> MoveDB { get { return movedb; } }
        public override List<ulong> MoveDBCA { get { return movedbca; } }
        public override List<List<List<NewMove>>> MoveDBI { get { return movedbi; } }

        public static Knight Instance { get { return instance; } }
    }
}
