using System;
using System.Collections.Generic;

namespace Prirotia.Chess.Pieces
{
    /// <summary>
    /// Builds the move lists of a piece for one square at a time; decorators add their rays to
    /// the lists of the generator they wrap.
    /// </summary>
    public interface IMoveGenerator
    {
        void Generate(Square sq);
        List<List<UInt64>> Moves { get; }
        List<List<int>> MovesI { get; }
        bool MovesFar { get; set; }
    }
}
