using System;
using System.Collections.Generic;

namespace Prirotia.Chess.Pieces
{
    /// <summary>
    /// Adds one single-square list per neighbouring square: 8 in the middle, 3 in a corner.
    /// </summary>
    public class KingMove : MoveDecorator
    {
        public KingMove(IMoveGenerator g) : base(g) { }

        public override void Generate(Square sq)
        {
            genr8r.Generate(sq);
            int row = (int)sq / 8;
            int col = (int)sq % 8;

            // Diagonals come first, then the straight steps, so the list order differs from
            // RankAndFileMove followed by DiagonalMove.
            if (row < 7)
            {
                if (col < 7) // right up
                {
                    List<UInt64> rt = new List<UInt64>();
                    rt.Add(Util.Squares[(int)sq + 9]);
                    Moves.Add(rt);
                }

                if (col > 0) // left up
                {
                    List<UInt64> lt = new List<UInt64>();
                    lt.Add(Util.Squares[(int)sq + 7]);
                    Moves.Add(lt);
                }
            }
            if (row > 0)
            {
                if (col < 7) // right down
                {
                    List<UInt64> rb = new List<UInt64>();
                    rb.Add(Util.Squares[(int)sq - 7]);
                    Moves.Add(rb);
                }

                if (col > 0) // left down
                {
                    List<UInt64> l = new List<UInt64>();
                    l.Add(Util.Squares[(int)sq - 9]);
                    Moves.Add(l);
                }
            }
            if (row < 7) // up
            {
                List<UInt64> up = new List<UInt64>();
                up.Add(Util.Squares[(int)(sq + 8)]);
                Moves.Add(up);
            }
            if (row > 0) // down
            {
                List<UInt64> down = new List<UInt64>();
                down.Add(Util.Squares[(int)sq - 8]);
                Moves.Add(down);
            }
            if (col < 7) // right
            {
                List<UInt64> r = new List<UInt64>();
                r.Add(Util.Squares[(int)sq + 1]);
                Moves.Add(r);
            }
            if (col > 0) // left
            {
                List<UInt64> l = new List<UInt64>();
                l.Add(Util.Squares[(int)sq - 1]);
                Moves.Add(l);
            }
        }
    }
}
