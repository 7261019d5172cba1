using System;
using System.Collections.Generic;

namespace Prirotia.Chess.Pieces
{
    /// <summary>
    /// Adds up to four diagonal rays, each listed nearest square first.
    /// </summary>
    public class DiagonalMove : MoveDecorator
    {
        public DiagonalMove(IMoveGenerator g) : base(g) {}

        public override void Generate(Square sq)
        {
            genr8r.Generate(sq);
            int row = (int)sq / 8;
            int col = (int)sq % 8;

            // Offsets +9 and +7 go one row up; the col checks stop a diagonal wrapping onto the
            // far edge.
            if (row < 7) // can go up
            {
                if (col < 7) // right up
                {
                    List<UInt64> rightup = new List<UInt64>();
                    rightup.Add(Util.Squares[(int)sq + 9]);

                    if (MovesFar)
                    {
                        int c = col + 1;
                        int r = row + 1;
                        Boolean atEdge = false;
                        // If the first step already lands on an edge, the ray stops at one square.
                        if (r == 7 || c == 7)
                        {
                            atEdge = true;
                        }

                        // Steps until either the last row or the last column is reached; from
                        // square 9 (row 1, col 1) it adds 27, 36, 45, 54 and 63 after 18.
                        while (atEdge == false)
                        {
                            r++;
                            c++;

                            rightup.Add(Util.Squares[(r * 8) + c]);
                            if (r == 7 || c == 7)
                            {
                                atEdge = true;
                            }
                        }
                    }

                    Moves.Add(rightup);
                }

                if (col > 0) // left up
                {
                    List<UInt64> leftup = new List<UInt64>();
                    leftup.Add(Util.Squares[(int)sq + 7]);

                    if (MovesFar)
                    {
                        int c = col - 1;
                        int r = row + 1;
                        Boolean atEdge = false;
                        // Up-left stops at row 7 or col 0, whichever comes first.
                        if (r == 7 || c == 0)
                        {
                            atEdge = true;
                        }

                        while (atEdge == false)
                        {
                            r++;
                            c--;
                            
                            leftup.Add(Util.Squares[(r * 8) + c]);
                            if (r == 7 || c == 0)
                            {
                                atEdge = true;
                            }
                        }
                    }

                    Moves.Add(leftup);
                }
            }
            // Offsets -7 and -9 go one row down.
            if (row > 0) // can go down
            {
                if (col < 7) // right down
                {
                    List<UInt64> rightdown = new List<UInt64>();
                    rightdown.Add(Util.Squares[(int)sq - 7]);

                    if (MovesFar)
                    {
                        int c = col + 1;
                        int r = row - 1;
                        Boolean atEdge = false;
                        // Down-right stops at row 0 or col 7.
                        if (r == 0 || c == 7)
                        {
                            atEdge = true;
                        }

                        while (atEdge == false)
                        {
                            r--;
                            c++;

                            rightdown.Add(Util.Squares[(r * 8) + c]);
                            if (r == 0 || c == 7)
                            {
                                atEdge = true;
                            }
                        }
                    }

                    Moves.Add(rightdown);
                }

                if (col > 0) // left down
                {
                    List<UInt64> leftdown = new List<UInt64>();
                    leftdown.Add(Util.Squares[(int)sq - 9]);

                    if (MovesFar)
                    {
                        int c = col - 1;
                        int r = row - 1;
                        Boolean atEdge = false;
                        // Down-left stops at row 0 or col 0.
                        if (r == 0 || c == 0)
                        {
                            atEdge = true;
                        }

                        while (atEdge == false)
                        {
                            r--;
                            c--;

                            leftdown.Add(Util.Squares[(r * 8) + c]);
                            if (r == 0 || c == 0)
                            {
                                atEdge = true;
                            }
                        }
                    }

                    Moves.Add(leftdown);
                }
            }
        }
    }
}
