using System;

namespace Prirotia.Chess
{
    public struct Square
    {
        public Square(int i )
        {
            // Out-of-range numbers become square 0 rather than throwing.
            if (i > 63 || i < 0) { i = 0; }
            
            int c = i;
            UInt64 tmp = 1;
            // Builds 2 to the power i, so square 5 has bitboard 32.
            while (c > 0)
            {
                tmp = tmp * 2;
                c--;
            }

            bitboard = tmp;
            integer = i;
        }

        private UInt64 bitboard;
        private int integer;

        public UInt64 BB { get { return bitboard; } set { bitboard = value; } }
        public int SqNum { get { return integer; } set { integer = value; } }

        public bool IsDarkSq
        {
            get
            {
                // DO NOT CHANGE THIS WITHOUT THROROUGH TESTING
                int row = (integer / 8);
                int col = (integer % 8);
                bool isdark = false;

                // A square is dark when col and row have different parity: square 0 gives false,
                // square 1 gives true.
                if (col % 2 > 0)
                {
                    isdark = true;
                }

                if (row % 2 > 0)
                {
                    isdark = !isdark;
                }
                return isdark;
            }
        }

        public static Square operator +(Square s, int i)
        {
            // Indexes the shared table, so a result outside 0 to 63 throws instead of wrapping.
            return Util.Squares[s.integer + i];
        }

        public static implicit operator UInt64(Square s)
        {
            return s.bitboard;
        }
        public static implicit operator int(Square s)
        {
            return s.integer;
        }
        public static implicit operator byte(Square s)
        {
            return (byte)(s.integer);
        }
        public static implicit operator RowColType(Square s)
        {
            return (RowColType)(s.integer);
        }

        public override string ToString()
        {
            
            return ((RowColType)integer).ToString().ToLower();
        }

        public static implicit operator Square(int i)
        {
            return Util.Squares[i];
        }
        public static implicit operator Square(RowColType rc)
        {
            return Util.Squares[(int)rc];
        }
        public static implicit operator Square(UInt64 u)
        {
            // u must be a key in Util.map, which rules out 0 or any value that is not one of the
            // square bitboards.
            return Util.Squares[Util.map[u]];
        }
    }
}
