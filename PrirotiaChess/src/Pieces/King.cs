using System;
using System.Collections.Generic;

namespace Prirotia.Chess.Pieces
{
    /// <summary>
    /// Singleton: the private constructor runs once, through the static instance field.
    /// </summary>
    public sealed class King : Piece
    {
        #region Constructors
        private King()
        {
            PieceType = Common.PieceType.King;

            // Sets the shared static Generator, replacing any other piece's generator.
            Prirotia.Chess.Piece.Generator = new KingMove(new Generator());
            Init();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Fills the static tables for all 64 squares; calling it again appends past index 63.
        /// </summary>
        public static void Init( )
        {
            foreach (Square sq in Util.Squares)
            {
                // The cast throws if another piece has since replaced the shared Generator.
                KingMove gen = (KingMove)Prirotia.Chess.Piece.Generator;
                
                gen.Generate(sq);
                // Copies the outer list since the next Generate clears Moves.
                movedb.Add(new List<List<UInt64>>(Prirotia.Chess.Piece.Generator.Moves));
            }
            byte index = 0;

            /* lets iterate the move database and create map(i) stores
             */
            foreach (List<List<UInt64>> mlist in movedb)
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
                movedbi.Add(nmlists);
                index++;
            }

            // finally, create the very nice move database, with all possible moves on it
            for (int i = 0; i < 64; i++)
            {
                movedbca.Add(0);
                List<List<UInt64>> movs = movedb[i];
                foreach (List<UInt64> list in movs)
                {
                    foreach (UInt64 v in list)
                    {
                        movedbca[i] = movedbca[i] | v;
                    }
                }
            }
        }
        #endregion
        #region DataMembers
        public override Common.PieceType PieceType
        {
            get;
            protected set;
        }

        /// <summary>
        /// Declared before instance, so the static lists exist when the constructor calls Init.
        /// </summary>
        private static List<List<List<UInt64>>> movedb = new List<List<List<UInt64>>>(64);
        public override List<List<List<UInt64>>> MoveDB
        {
            get { return movedb; }
        }

        private static List<UInt64> movedbca = new List<UInt64>(64);
        public override List<UInt64> MoveDBCA
        {
            get { return movedbca; }
        }

        /// <summary>
        /// Nothing shown fills the Black tables.
        /// </summary>
        public List<List<List<UInt64>>> BlackMoveDB
        {
            get { return black_movedb; }
        }

        private static List<List<List<UInt64>>> black_movedb = new List<List<List<UInt64>>>(64);

        private static List<List<List<NewMove>>> movedbi  = new List<List<List<NewMove>>>(64);
        public override List<List<List<NewMove>>> MoveDBI
        {
            get { return movedbi; }
        }

        private static List<List<List<NewMove>>> black_movedbi  = new List<List<List<NewMove>>>(64);
        public List<List<List<NewMove>>> BlackMoveDBI
        {
            get { return black_movedbi; }
        }

        private static readonly King instance = new King();
        #endregion
        #region Instance
        public static King Instance
        {
            get
            {
                return instance;
            }
        }

        #endregion
    }
}
