using System;
using System.Collections.Generic;

namespace Prirotia.Chess
{
    /// <summary>
    /// Base for pieces with per-square move tables; MoveDB, MoveDBI and MoveDBCA are indexed by
    /// square number, 0 to 63.
    /// </summary>
    public abstract class Piece
    {
        #region Properties
        /// <summary>
        /// Static, so every piece subclass shares this one Generator.
        /// </summary>
        public static Prirotia.Chess.Pieces.IMoveGenerator Generator { get; protected set; }
        public static Prirotia.Chess.Pieces.IMoveGenerator AGenerator { get; protected set; }
        public abstract Common.PieceType PieceType { get; protected set; }
        #endregion
        #region Cast Opers
        public static implicit operator Common.PieceType(Piece p)
        {
            return p.PieceType;
        }
        #endregion
        #region Methods
        #region Abstract / Virtual
        /// <summary>
        /// Requires Generator to be set and the three lists to be empty; a second call appends
        /// another 64 entries.
        /// </summary>
        protected virtual void Init()
        {
            foreach (Square sq in Util.Squares)
            {
                Pieces.IMoveGenerator gen = Prirotia.Chess.Piece.Generator;
                gen.Generate(sq);

                // Copies the outer list because the generator clears and reuses Moves on the next
                // square.
                MoveDB.Add(new List<List<UInt64>>(gen.Moves));
            }
            // index follows the square number because MoveDB is filled in square order.
            byte index = 0;

            /* lets iterate the move database and create map(i) stores
             */
            foreach (List<List<UInt64>> mlist in MoveDB)
            {
                List<List<NewMove>> nmlists = new List<List<NewMove>>();
                foreach (List<UInt64> bmlist in mlist)
                {
                    List<NewMove> nlist = new List<NewMove>();
                    foreach (UInt64 bm in bmlist)
                    {
                        nlist.Add(new NewMove(index, Util.Square(bm)));
                    }
                    nmlists.Add(nlist);
                }
                MoveDBI.Add(nmlists);
                index++;
            }

            // finally, create the very nice move database, with all possible moves on it
            for (int i = 0; i < 64; i++)
            {
                // MoveDBCA[i] is the union of every target bitboard for square i.
                MoveDBCA.Add(0);
                List<List<UInt64>> movs = MoveDB[i];
                foreach (List<UInt64> list in movs)
                {
                    foreach (UInt64 v in list)
                    {
                        MoveDBCA[i] = MoveDBCA[i] | v;
                    }
                }
            }
        }
        #endregion
        #endregion

        #region DataMembers
        public abstract List<List<List<ulong>>> MoveDB
        {
            get;
        }

        public abstract List<ulong> MoveDBCA
        {
            get;
        }

        public abstract List<List<List<NewMove>>> MoveDBI
        {
            get;
        }
        #endregion
    }
}
