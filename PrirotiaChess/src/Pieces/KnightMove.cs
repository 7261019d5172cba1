using System;
using System.Collections.Generic;

namespace Prirotia.Chess.Pieces
{
    /// <summary>
    /// Adds up to eight single-square lists, one per knight jump that stays on the board.
    /// </summary>
    public class KnightMove : MoveDecorator
    {
        public KnightMove(IMoveGenerator g) : base(g) { }

        public override void Generate(Square sq)
        {
            genr8r.Generate(sq);
            int row = (int)sq / 8;
            int col = (int)sq % 8;

            int r = row;
            int c = col;

            // One row down with two columns sideways needs col of at least 2 or at most 5, so no
            // jump wraps to another row.
            if (row > 0)
            {
                if (col > 1)
                {
                    List<UInt64> l = new List<UInt64>();
                    l.Add(Util.Squares[((r - 1) * 8) + c - 2]);
                    Moves.Add(l);
                }

                if (col < 6)
                {
                    List<UInt64> rt = new List<UInt64>();
                    rt.Add(Util.Squares[((r - 1) * 8) + c + 2]);
                    Moves.Add(rt);
                }
            }
            // Two rows down with one column sideways needs row of at least 2.
            if( row > 1)
            {
                if (col > 0) // far left
                {
                    List<UInt64> l = new List<UInt64>();
                    l.Add(Util.Squares[((r - 2) * 8) + c - 1]);
                    Moves.Add(l);
                }
                if(col < 7) // far right
                {
                    List<UInt64> rt = new List<UInt64>();
                    rt.Add(Util.Squares[((r - 2) * 8) + c + 1]);
                    Moves.Add(rt);
                }
            }
            // One row up with two columns sideways.
            if (row < 7)
            {
                if (col > 1)
                {
                    List<UInt64> l = new List<UInt64>();
                    l.Add(Util.Squares[((r + 1) * 8) + c - 2]);
                    Moves.Add(l);
                }

                if (col < 6)
                {
                    List<UInt64> rt = new List<UInt64>();
                    rt.Add(Util.Squares[((r + 1) * 8) + c + 2]);
                    Moves.Add(rt);
                }
            }
            // Two rows up needs row of at most 5; from square 0 only 10 and 17 pass the checks.
            if (row < 6)
            {
                if (col > 0) // far left
                {
                    List<UInt64> l = new List<UInt64>();
                    l.Add(Util.Squares[((r + 2) * 8) + c - 1]);
                    Moves.Add(l);
                }
                if (col < 7) // far right
                {
                    List<UInt64> rt = new List<UInt64>();
                    rt.Add(Util.Squares[((r + 2) * 8) + c + 1]);
                    Moves.Add(rt);
                }
            }
        }
    }
}
