/*
 * Queen singleton: the shared Piece.Generator becomes a DiagonalMove wrapped around a
 * RankAndFileMove around a base Generator, with MovesFar set, before Init runs. The static lists
 * come before instance in the file, so C# initializes them first and they exist when the
 * constructor calls Init.
 */
using System.Collections.Generic;
using Prirotia.Chess.Common;

namespace Prirotia.Chess.Pieces
{
    public sealed class Queen : Piece
    {
        private Queen()
        {
            PieceType = PieceType.Queen;

            Piece.Generator = new DiagonalMove(new RankAndFileMove(new Generator(true)));
            Piece.Generator.MovesFar = true;
            Init();
        }

        private static List<List<List<ulong>>> movedb = new List<List<List<ulong>>>(64);
        private static List<ulong> movedbca = new List<ulong>(64);
        private static List<List<List<NewMove>>> movedbi = new List<List<List<NewMove>>>(64);

        private static readonly Queen instance = new Queen();

        public override PieceType PieceType { get; protected set; }

        public override List<List<List<ulong>>> MoveDB { get { return movedb; } }
        public override List<ulong> MoveDBCA { get { return movedbca; } }
        public override List<List<List<NewMove>>> MoveDBI { get { return movedbi; } }

        public static Queen Instance { get { return instance; } }
    }
}
