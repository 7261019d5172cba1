// STAND-IN: the Gaviota endgame tablebase prober and its tablebase files can't be had here.
// This plain stand-in keeps the members the engine calls: Init remembers where the tables would
// be, the square table and piece codes are real, and Probe always reports that no tablebase is
// available, so the search goes on with its own evaluation.
using System.Collections.Generic;
using Prirotia.Chess.Common;

namespace Gaviota
{
    public static class EGTB
    {
        public const int PAWN = 1;
        public const int KNIGHT = 2;
        public const int BISHOP = 3;
        public const int ROOK = 4;
        public const int QUEEN = 5;
        public const int KING = 6;

        /// <summary>
        /// The engine's square (a8 = 0 ... h1 = 63) to the tablebase square (a1 = 0 ... h8 = 63).
        /// </summary>
        public static readonly int[] a8toa1 = new int[64];

        private static string folder;
        private static IStreamCreator streamCreator;

        static EGTB()
        {
            for (int sq = 0; sq < 64; sq++)
            {
                a8toa1[sq] = (7 - sq / 8) * 8 + sq % 8;
            }
        }

        public static void Init(string path, IStreamCreator creator)
        {
            folder = path;
            streamCreator = creator;
        }

        public static ProbeResultType Probe(List<int> whiteSquares, List<int> blackSquares, List<int> whiteTypes, List<int> blackTypes, int sideToMove, int epSquare)
        {
            ProbeResultType result = new ProbeResultType();
            result.found = false;
            result.stm = MateResult.Unknown;
            result.error = "no tablebase is available in " + folder;
            return result;
        }
    }
}
