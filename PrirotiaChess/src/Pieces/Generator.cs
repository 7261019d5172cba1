using System;
using System.Collections.Generic;

namespace Prirotia.Chess.Pieces
{
    /// <summary>
    /// Base of the decorator chain: owns the shared Moves and MovesI lists that every decorator
    /// wrapped around it appends to.
    /// </summary>
    public sealed class Generator : IMoveGenerator
    {
        private List<List<UInt64>> moves = new List<List<UInt64>>();
        private List<List<int>> movesi = new List<List<int>>();

        public Generator( Boolean movesfar )
        {
            MovesFar = movesfar;
        }

        public Generator()
        {
            // This builds a separate object that is dropped at once, so MovesFar keeps its default
            // of false here.
            new Generator(false);
        }

        #region IMoveGenerator Members

        public List<List<UInt64>> Moves
        {
            get { return moves; }
        }

        public List<List<int>> MovesI
        {
            get { return movesi; }
        }

        public bool MovesFar
        {
            get;
            set;
        }

        public void Generate(Square sq)
        {
            // Each Generate call starts from empty lists, so Moves only ever holds the rays for
            // the latest square.
            if (moves.Count > 0)
            {
                // clear out
                movesi.Clear();
                moves.Clear();
            }
            
            /* we should have something here, but since there's no moves for the base piece,
             * there's nothing to do
             */ 
        }

        #endregion
    }
}
