/*
 * Bishop singleton: the private constructor sets PieceType, sets the shared Piece.Generator to a
 * DiagonalMove with MovesFar on, and calls Init. The static lists are declared before instance,
 * and C# runs static initializers in textual order, so the lists exist, empty with capacity 64,
 * when the constructor runs.
 */
using System.Collections.Generic;
using Prirotia.Chess.Common;

namespace Prirotia.Chess.Pieces
{
    public sealed class Bishop : Piece
    {
        private Bishop()
        {
            PieceType = PieceType.Bishop;

            Piece.Generator = new DiagonalMove(new Generator(true));
            Piece.Generator.MovesFar = true;
            Init();
        }


        private static List<List<List<ulong>>> movedb = new List<List<List<ulong>>>(64);
        private static List<ulong> movedbca = new List<ulong>(64);
        private static List<List<List<NewMove>>> movedbi = new List<List<List<NewMove>>>(64);

        private static readonly Bishop instance = new Bishop();

        public override PieceType PieceType { get; protected set; }

        public override List<List<List<ulong>>> MoveDB { get { return movedb; } }
        public override List<ulong> MoveDBCA { get { return movedbca; } }
        public override List<List<List<NewMove>>> MoveDBI { get { return movedbi; } }

        public static Bishop Instance { get { return instance; } }
    }
}
