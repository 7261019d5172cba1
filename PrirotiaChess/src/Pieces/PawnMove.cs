using System;
using System.Collections.Generic;

namespace Prirotia.Chess.Pieces
{
    /// <summary>
    /// Forward pushes only; the rows 0 and 7 check returns before any list is added.
    /// </summary>
    public class PawnMove : MoveDecorator
    {
        public PawnMove(IMoveGenerator g) : base(g) { }

        public void Generate(Square sq, Common.PlayerColor c)
        {
            genr8r.Generate(sq);
            int row = (int)sq / 8;
            int col = (int)sq % 8;

            if (row == 0 || row == 7) // no moves for pawns on the first row, last row, this is a promote (queen) type method
            {
                return;
            }

            int direction;
            if (c == Common.PlayerColor.White)
            {
                // White moves toward higher square numbers (+8 per row), black toward lower (-8).
                direction = 1;
            }
            else
            {
                direction = -1;
            }
            List<UInt64> forward1 = new List<UInt64>();
            forward1.Add(Util.Squares[(int)(sq + (8 * direction))]);

            /* first move: (depends on who it is)
             * either row 1 or 6
             */
            if ((row == 1 && c == Common.PlayerColor.White) || (row == 6 && c == Common.PlayerColor.Black))
            {
                forward1.Add(Util.Squares[(int)(sq + (16 * direction))]);
            }
            Moves.Add(forward1);

        }

        /// <summary>
        /// Without a colour this uses the white direction.
        /// </summary>
        public override void Generate(Square sq)
        {
            /* this should never be called, since we need color
             * however, let's call it anyway
             */
            Generate(sq, Common.PlayerColor.White);
        }
    }

    /// <summary>
    /// Diagonal captures only; the col checks stop the capture wrapping across the board edge.
    /// </summary>
    public class PawnAttackMove : MoveDecorator
    {
        public PawnAttackMove(IMoveGenerator g) : base(g) { }

        public void Generate(Square sq, Common.PlayerColor c)
        {
            genr8r.Generate(sq);
            int row = (int)sq / 8;
            int col = (int)sq % 8;

            if (row == 0 || row == 7) // no moves for pawns on the first row, last row, this is a promote (queen) type method
            {
                return;
            }

            int dir1, dir2;
            if (c == Common.PlayerColor.White)
            {
                // For white dir1 is up-left (+7) and dir2 is up-right (+9); for black -9 is
                // down-left and -7 down-right, so dir1 is always the left capture.
                dir1 = 7;
                dir2 = 9;
            }
            else
            {
                dir1 = -9;
                dir2 = -7;
            }

            // diagonals only for a pawn
            if (col > 0) // left
            {
                List<UInt64> left = new List<UInt64>();
                left.Add(Util.Squares[(int)(sq + dir1)]);
                Moves.Add(left);
            }
            if (col < 7) // right
            {
                List<UInt64> right = new List<UInt64>();
                right.Add(Util.Squares[(int)(sq + dir2)]);
                Moves.Add(right);
            }
        }

        public override void Generate(Square sq)
        {
            /* this should never be called, since we need color
             * however, let's call it anyway
             */
            Generate(sq, Common.PlayerColor.White);
        }
    }
}
