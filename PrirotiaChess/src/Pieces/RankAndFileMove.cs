using System;
using System.Collections.Generic;

namespace Prirotia.Chess.Pieces
{
    /// <summary>
    /// Adds up to four rays (up, down, right, left), each listed nearest square first.
    /// </summary>
    public class RankAndFileMove : MoveDecorator
    {
        public RankAndFileMove(IMoveGenerator g) : base( g ) {}

        public override void Generate(Square sq)
        {
            // The inner generator runs first, which clears Moves before this decorator adds its
            // rays.
            genr8r.Generate(sq);
            int row = (int)sq / 8;
            int col = (int)sq % 8;
            
            // up
            if (row < 7)
            {
                List<UInt64> up = new List<UInt64>();
                up.Add(Util.Squares[(int)(sq + 8)]);

                // Without MovesFar each ray holds only the adjacent square.
                if (MovesFar)
                {
                    // The counter is raised before use, so the ray covers rows row+2 through 7;
                    // from row 5 that adds row 7 only after row 6.
                    for (int i = row + 1; i < 7; )
                    {
                        i++;
                        up.Add(Util.Squares[col + (8 * i)]);
                    }
                }

                Moves.Add(up);
            }

            // down
            if (row > 0)
            {
                List<UInt64> down = new List<UInt64>();
                down.Add(Util.Squares[(int)sq - 8]);

                if (MovesFar)
                {
                    // Runs down to row 0; from row 3 it adds rows 1 and 0 after the adjacent row
                    // 2.
                    for (int i = row - 1; i > 0; )
                    {
                        i--;
                        down.Add(Util.Squares[col + (8 * i)]);
                    }
                }

                Moves.Add(down);
            }

            // right
            if (col < 7)
            {
                List<UInt64> r = new List<UInt64>();
                r.Add(Util.Squares[(int)sq + 1]);

                if (MovesFar)
                {
                    // Same pattern along the row: from col 2 it adds cols 4 to 7 after col 3.
                    for (int i = col + 1; i < 7; )
                    {
                        i++;
                        r.Add(Util.Squares[(row * 8) + i]);
                    }
                }

                Moves.Add(r);
            }

            // left
            if ( col > 0)
            {
                List<UInt64> l = new List<UInt64>();
                l.Add(Util.Squares[(int)sq - 1]);

                if (MovesFar)
                {
                    // Walks left to col 0 while staying in the same row.
                    for (int i = col -1; i > 0;)
                    {
                        i--;
                        l.Add(Util.Squares[(row * 8) + i]);
                    }
                }
                Moves.Add(l);
            }
        }
    }
}
