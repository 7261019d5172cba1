using System;
using System.Collections.Generic;

namespace Prirotia.Chess.Pieces
{
    /// <summary>
    /// Each decorator forwards MovesFar, Moves and MovesI to the wrapped generator, so a whole
    /// chain shares one set of lists.
    /// </summary>
    public abstract class MoveDecorator : IMoveGenerator
    {
        protected IMoveGenerator genr8r;
        public abstract void Generate(Square sq);

        public MoveDecorator(IMoveGenerator g)
        {
            genr8r = g;
        }

        /// <summary>
        /// Setting MovesFar on any decorator changes it for the whole chain.
        /// </summary>
        public Boolean MovesFar { get { return genr8r.MovesFar; } set { genr8r.MovesFar = value; } }
        public List<List<UInt64>> Moves { get { return genr8r.Moves; } }
        public List<List<int>> MovesI { get { return genr8r.MovesI; } }
    }

}
