/*
 * Runs a chess engine's search and static evaluation as one static class. Init must run first: it
 * builds bit-count and bit-index tables, square masks, sliding rays and king-zone masks, and
 * copies attack tables from the piece singletons. AlphaBetaRoot is the entry point. It resets
 * per-search state, sets a time budget, scores the root moves with Quiescence or tablebase probes,
 * then deepens iteratively through AlphaBeta, which recurses and drops into Quiescence at low
 * depth. Both consult Cache and call EvaluateBoardScore at leaves. Principal-variation arrays,
 * killer and history tables, per-ply check flags, the Stop flag, the timer and evaluation scratch
 * data are all shared statics, so only one search can run at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using Gaviota;
using Prirotia.Chess;
using Prirotia.Chess.Common;
using Prirotia.Chess.Pieces;

namespace Prirotia.Chess
{
    /// <summary>
    /// Every member is static. EvaluateBoardScore and GatherBoardMetrics overwrite the scratch
    /// fields below on every call, so their values only describe the position evaluated last.
    /// </summary>
    public static class Evaluation
    {
        #region Fields

        #region PST

        // Piece Counts
        private static int TotalWhiteQueens = 0;
        /// <summary>
        /// EvaluateBoardScore sets these counts from bit counts of the board's bitboards. The piece
        /// totals feed the phase weight, and the rook and queen counts choose the doubled-pawn
        /// factor.
        /// </summary>
        private static int TotalBlackQueens = 0;
        private static int TotalWhiteBishop = 0;
        private static int TotalBlackBishop = 0;
        private static int TotalWhiteRook = 0;
        private static int TotalBlackRook = 0;
        private static int TotalWhiteKnights = 0;
        private static int TotalBlackKnights = 0;
        private static int TotalWhitePieces = 0;
        private static int TotalBlackPieces = 0;
        private static int TotalWhitePawns = 0;
        private static int TotalBlackPawns = 0;

        // King Squares
        private static int BlackKingSQ = 0;
        /// <summary>
        /// Lowest set bit of each king bitboard, taken by EvaluateBoardScore. GatherBoardMetrics
        /// and the king-safety step index their tables with it.
        /// </summary>
        private static int WhiteKingSQ = 0;

        // Piece Bitboards
        private static ulong WhitePawns = 0UL;
        /// <summary>
        /// Per-call copies of the board's bitboards, loaded by EvaluateBoardScore before
        /// GatherBoardMetrics reads them.
        /// </summary>
        private static ulong BlackPawns = 0UL;
        private static ulong WhiteBishops = 0UL;
        private static ulong BlackBishops = 0UL;
        private static ulong WhiteRooks = 0UL;
        private static ulong BlackRooks = 0UL;
        private static ulong BlackQueens = 0UL;
        private static ulong WhiteQueens = 0UL;
        private static ulong WhiteKnights = 0UL;
        private static ulong BlackKnights = 0UL;
        private static ulong WhiteKing = 0UL;
        private static ulong BlackKing = 0UL;

        #endregion

        #region Public Fields
        /// <summary>
        /// Moves of the last completed principal variation, with lastLine[k] holding the move
        /// played at ply k + 1. AlphaBeta reads lastLine[realDepth - 1] as a first-try move on
        /// full-window nodes, and Quiescence passes lastLine[qd - 1] to InitQMoves.
        /// </summary>
        public static uint[] lastLine;
        /// <summary>
        /// AlphaBetaRoot sets this to the requested depth minus one; it is the last iteration
        /// counter the deepening loop runs to.
        /// </summary>
        internal static int plyDepthReached = 0;
        /// <summary>
        /// Bit count of every 16-bit value, filled by Init.
        /// </summary>
        private static int[] _bitcounts;
        /// <summary>
        /// Complements of the outermost file masks (files 0 and 7), set at the end of Init.
        /// </summary>
        private static ulong mask_left_edge;
        private static ulong mask_right_edge;
        /// <summary>
        /// Set to cp + 1 at the start of each deepening iteration, the depth handed to AlphaBeta.
        /// </summary>
        public static int CurrentSearchDepth;
        public static PlayerColor whosMoving;
        /// <summary>
        /// Time budget for one move, compared with moveTimer.ElapsedMilliseconds. Zero means no
        /// time limit, and EvaluateBoardScore sets Stop once it is exceeded.
        /// </summary>
        public static int searchTimeoutMilliseconds;
        /// <summary>
        /// Number of filled entries in RootMoves and EGTBMoves. InitAlphaBeta zeroes both before
        /// each search.
        /// </summary>
        private static int NumRootMoves;
        private static int NumEGTBMoves;
        /// <summary>
        /// SetTimeControl divides this, less 500, across the moves left, and AlphaBetaRoot
        /// subtracts the elapsed milliseconds from it after each search, clamping at zero.
        /// </summary>
        public static int SecondsRemainingInControl;
        public static int MovesRemainingPerControlWhite;
        public static int MovesRemainingPerControlBlack;
        public static int MovesPerControlWhite;
        public static int MovesPerControlBlack;
        public static int SecondsInControl;
        public static int IncrementForControl;

        /// <summary>
        /// squareId[i] is the one-bit mask of square i. The bit loops in GatherBoardMetrics XOR it
        /// in to clear the bit FirstOne just found.
        /// </summary>
        public static ulong[] squareId = new ulong[64];
        /// <summary>
        /// Masks of the squares named by the three RowCol tables, built in Init.
        /// </summary>
        private static ulong[] squareIdRot = new ulong[64];
        private static ulong[] squareIdA1 = new ulong[64];
        private static ulong[] squareIdH1 = new ulong[64];
        /// <summary>
        /// Best score found so far among the root moves of the current iteration; each iteration
        /// resets it to root_alpha.
        /// </summary>
        internal static int myalpha = -400000000;
        /// <summary>
        /// Maps (int)PieceType to the tablebase piece codes, so the type lists handed to EGTB.Probe
        /// use the library's numbering.
        /// </summary>
        public static int[] PrirotiaPieceToGaviota = new int[6];
        #endregion

        #region Private Fields
        /// <summary>
        /// Square index table read in Init to fill squareIdA1.
        /// </summary>
        private static int[] RowColA1H8 = new int[]{
            63, 62, 60, 57, 53, 48, 42, 35,
            61, 59, 56, 52, 47, 41, 34, 27,
            58, 55, 51, 46, 40, 33, 26, 20,
            54, 50, 45, 39, 32, 25, 19, 14,
            49, 44, 38, 31, 24, 18, 13,  9,
            43, 37, 30, 23, 17, 12,  8,  5,
            36, 29, 22, 16, 11,  7,  4,  2,
            28, 21, 15, 10,  6,  3,  1,  0
        };

        /// <summary>
        /// Holds the same rows as RowColA1H8 in reverse order, read in Init to fill squareIdH1.
        /// </summary>
        private static int[] RowColH1A8 = new int[]{
            28, 21, 15, 10,  6,  3,  1,  0,
            36, 29, 22, 16, 11,  7,  4,  2,
            43, 37, 30, 23, 17, 12,  8,  5,
            49, 44, 38, 31, 24, 18, 13,  9,
            54, 50, 45, 39, 32, 25, 19, 14,
            58, 55, 51, 46, 40, 33, 26, 20,
            61, 59, 56, 52, 47, 41, 34, 27,
            63, 62, 60, 57, 53, 48, 42, 35
        };
        
        /// <summary>
        /// The entry at row r and column c is 8 * c + 7 - r. For example, row 0 starts 7, 15 and
        /// row 7 starts 0, 8, so the lookup turns the board a quarter turn.
        /// </summary>
        private static int[] RowColRotated = new int[]{
            7, 15, 23, 31, 39, 47, 55, 63, 
            6, 14, 22, 30, 38, 46, 54, 62, 
            5, 13, 21, 29, 37, 45, 53, 61, 
            4, 12, 20, 28, 36, 44, 52, 60, 
            3, 11, 19, 27, 35, 43, 51, 59, 
            2, 10, 18, 26, 34, 42, 50, 58, 
            1,  9, 17, 25, 33, 41, 49, 57, 
            0, 8, 16, 24, 32, 40, 48, 56
        };

        // attack tables
        private static ulong[] knight_attacks   = new ulong[64];
        /// <summary>
        /// Per-square attack sets copied in Init from the piece singletons' MoveDBCA tables.
        /// GatherBoardMetrics reads knight_attacks and king_attacks.
        /// </summary>
        private static ulong[] king_attacks     = new ulong[64];
        private static ulong[] bishop_attacks   = new ulong[64];
        private static ulong[] rook_attacks     = new ulong[64];
        private static ulong[] blackpawn_attacks = new ulong[64];
        private static ulong[] whitepawn_attacks = new ulong[64];

        /// <summary>
        /// rank_mask[r] holds the squares with i / 8 == r and file_mask[f] those with i % 8 == f.
        /// The doubled-pawn term counts pawns per file with file_mask.
        /// </summary>
        private static ulong[] rank_mask        = new ulong[8];
        private static ulong[] file_mask        = new ulong[8];

        /// <summary>
        /// Per-square pawn attack masks filled in Init from the pawn tables. GatherBoardMetrics
        /// walks them square by square to mark pawn attacks.
        /// </summary>
        public static ulong[] b_pawn_attacks = new ulong[64];
        public static ulong[] w_pawn_attacks = new ulong[64];

        /// <summary>
        /// Sliding rays per square and direction: plusN[sq] holds every square reached by
        /// repeatedly adding N to sq until a step wraps past a board edge. Index 64 is zero, so a
        /// lookup with 64, the value FirstOne returns for an empty set, gives an empty ray.
        /// </summary>
        private static ulong[] plus1dir = new ulong[65];
        private static ulong[] plus7dir = new ulong[65];
        private static ulong[] plus8dir = new ulong[65];
        private static ulong[] plus9dir = new ulong[65];
        private static ulong[] minus1dir = new ulong[65];
        private static ulong[] minus7dir = new ulong[65];
        private static ulong[] minus8dir = new ulong[65];
        private static ulong[] minus9dir = new ulong[65];

        /// <summary>
        /// Index of the highest set bit of each byte value, with 0 for both 0 and 1. LastOne uses
        /// it for its final eight bits.
        /// </summary>
        private static int[] ms1bTable = new int[256];

        // evalulation stuff
        private static ulong[][] ks_stage_1 = new ulong[2][];
        /// <summary>
        /// King-zone masks per side, with index 0 read with the white king square and 1 with the
        /// black one. Stage 1 is three squares two ranks away, stage 2 the two side squares plus
        /// the three squares one rank away, and stage 3 the three squares one rank the other way.
        /// For index 0 stage 1 lies at lower square indexes, and for index 1 at higher ones.
        /// </summary>
        private static ulong[][] ks_stage_2 = new ulong[2][];
        private static ulong[][] ks_stage_3 = new ulong[2][];

        /// <summary>
        /// Bonus for the mix of attacker kinds, indexed by the OR of attack bytes shifted right by
        /// three. A byte OR is at most 255, and 255 &gt;&gt; 3 = 31 matches the 32 entries.
        /// </summary>
        private static int[] ks_status_table = new int[]
        {
            0, 0, 0, 0, 0, 0, 1, 1,
            0, 1, 2, 2, 2, 3, 3, 3,
            0, 0, 0, 0, 1, 1, 2, 2,
            2, 3, 3, 3, 3, 3, 3, 3
        };

        /// <summary>
        /// Penalty for a king-attack count, with indexes 0 to 30. EvaluateBoardScore uses the last
        /// entry, 600, for any count above 30; for example a count of 5 costs 18.
        /// </summary>
        private static int[] ks_eval_table = new int[]
        {
            0, 2, 3, 6, 12, 18, 25,37,
            50,  75, 100,125, 150,175,200,225,
            250, 275, 300,325, 350,375,400,425,
            450, 475, 500,525, 550,575,600
        };

        /// <summary>
        /// Starting king-attack count from the king's own square, 0 to 4, with index 0 read for the
        /// white king and 1 for the black. The lowest values sit on the two outer rows at each
        /// side's end, so a king far from those rows starts with a higher count.
        /// </summary>
        private static int[][] ks_table = new int[][]
        {
            new int[]
            {
                4, 4, 4, 4, 4, 4, 4, 4,
                4, 4, 4, 4, 4, 4, 4, 4,
                4, 4, 4, 4, 4, 4, 4, 4,
                4, 4, 4, 4, 4, 4, 4, 4,
                4, 4, 4, 4, 4, 4, 4, 4,
                4, 3, 3, 3, 3, 3, 3, 4,
                2, 1, 1, 1, 1, 1, 1, 2,
                2, 0, 0, 0, 0, 0, 0, 2
            },
            new int[]
            {
                2, 0, 0, 0, 0, 0, 0, 2,
                2, 1, 1, 1, 1, 1, 1, 2,
                4, 3, 3, 3, 3, 3, 3, 4,
                4, 4, 4, 4, 4, 4, 4, 4,
                4, 4, 4, 4, 4, 4, 4, 4,
                4, 4, 4, 4, 4, 4, 4, 4,
                4, 4, 4, 4, 4, 4, 4, 4,
                4, 4, 4, 4, 4, 4, 4, 4
            }
        };

        // pawn race
        private static ulong[] black_pawn_race_wtm = new ulong[64];
        private static ulong[] white_pawn_race_wtm = new ulong[64];
        private static ulong[] black_pawn_race_btm = new ulong[64];
        private static ulong[] white_pawn_race_btm = new ulong[64];

        /// <summary>
        /// Per colour and PieceType, the number and squares of the pieces found by
        /// DidSetupSquaresFromBoard. The lists are created once in Init and cleared on each setup.
        /// </summary>
        internal static int[,] pieceCount = new int[2,7];
        internal static List<int>[,] pieceSquares = new List<int>[2, 7];

        /// <summary>
        /// Parallel lists for EGTB.Probe: entry k of a squares list is in the tablebase's square
        /// numbering (through EGTB.a8toa1) and entry k of the matching types list is that piece's
        /// tablebase code.
        /// </summary>
        public static List<int> whitePieceSquares = new List<int>();
        public static List<int> blackPieceSquares = new List<int>();
        public static List<int> whiteTypesSquares = new List<int>();
        public static List<int> blackTypesSquares = new List<int>();
        #endregion

        #region Search Fields
        /// <summary>
        /// Length of the line in lastLine, including a trailing slot. A ponder entry can overwrite
        /// it, and an iteration sets it to triangularLength[1].
        /// </summary>
        public static int lastLineLength = 0;
        internal static int curBestLength = 0;
        internal static NewMove[] curBestLine = new NewMove[MAX_PLY];
        /// <summary>
        /// Restarted by InitAlphaBeta at the start of every search; the time limit, node rate and
        /// PercentComplete are all measured from it.
        /// </summary>
        public static Stopwatch moveTimer = new Stopwatch();
        /// <summary>
        /// Chooses between the two thinking-output formats in AlphaBetaRoot; ShowThinking turns
        /// that output off entirely.
        /// </summary>
        public static bool XBoardMode = true;
        public static bool ShowThinking = true;
        /// <summary>
        /// Plies to the mate found, with zero meaning none. A positive value after an iteration
        /// sets Stop and ends deepening, and MateColor names the side that mates.
        /// </summary>
        public static int MateDepth = -1;
        public static PlayerColor MateColor = PlayerColor.None;
        /// <summary>
        /// Upper bound of the root window, reset to root_beta at the start of each iteration.
        /// </summary>
        public static int mybeta = 400000000;
        /// <summary>
        /// Depth used in place of the requested one under the two timed controls, so the clock
        /// rather than depth ends the search.
        /// </summary>
        public static int FullDepth = 63;
        /// <summary>
        /// Whether the side to move at each ply is in check; a parent sets the entry for its child
        /// ply. Static initializers run in textual order and MAX_PLY is declared below, so this
        /// array starts empty and Init reallocates it.
        /// </summary>
        internal static bool[] in_check = new bool[MAX_PLY];
        /// <summary>
        /// Best move of the last completed iteration, or the first sorted root move when no
        /// iteration has completed yet.
        /// </summary>
        public static uint MoveToReturn = 0;
        /// <summary>
        /// Starting root window. AlphaBeta compares its bounds with these, negated on even plies,
        /// to detect a node still searched with the untouched window.
        /// </summary>
        private static int root_alpha = -4000000;
        private static int root_beta = 4000000;

        /// <summary>
        /// Preallocated and reused by every search. Entries hold the generated move and a score
        /// that is reused first for ordering and later for node counts.
        /// </summary>
        private static GenMove[] RootMoves = new GenMove[512]; 
        private static EGTBMove[] EGTBMoves = new EGTBMove[256];
        /// <summary>
        /// Comparers handed to Array.Sort for the root moves and the tablebase-scored moves.
        /// </summary>
        private static GenMoveSort GenMoveSorter = new GenMoveSort();
        private static EGTBMoveSort EGTBMoveSorter = new EGTBMoveSort();

        /// <summary>
        /// Two killer moves per ply, newest in slot 0. Like in_check, it starts empty because
        /// MAX_PLY is declared later, and Init reallocates it.
        /// </summary>
        public static uint[,] KillerMoves = new uint[MAX_PLY, 2];
        public static int nnode = 0;
        /// <summary>
        /// Highest deepening iteration allowed; zero or below means no cap.
        /// </summary>
        public static int MaxSearchDepth = 5;
        /// <summary>
        /// Checked at every node, in both recursive searches, and between root moves. It is set
        /// when the time budget runs out or a mate is found.
        /// </summary>
        public static bool Stop = false;
        public static SearchControlType CurrentTimeControl = SearchControlType.FixedDepth;
        public static int MAX_PLY = 64;
        public static int MAX_PLYT = 64;
        /// <summary>
        /// Triangular principal-variation store: row p holds the best line from ply p, in indexes p
        /// up to triangularLength[p] - 1. A node copies its child's row into its own when a move
        /// raises alpha.
        /// </summary>
        public static int[] triangularLength = new int[MAX_PLYT];
        public static uint[][] triangularArray = new uint[MAX_PLYT][];
        public static ulong[][] triangularZob = new ulong[MAX_PLYT][];
        /// <summary>
        /// Quiet-move history per side, indexed by move &amp; 4095 (the from and to fields).
        /// InitAlphaBeta shifts each entry right by 8 at the start of every search.
        /// </summary>
        public static int[] history_w = new int[4096];
        public static int[] history_b = new int[4096];
        public static bool NullMoveEnabled = true;
        public static bool QSearchEnabled = true;
        public static bool HashEnabled = true;
        /// <summary>
        /// Move suggested by the last LookUp, or by lastLine on full-window nodes, which InitMoves
        /// receives for ordering.
        /// </summary>
        public static uint trans_table_move = 0;
        #endregion

        #region Evaluation Fields
        /// <summary>
        /// Baseline square count subtracted from each piece's safe squares before mobility is
        /// weighted, indexed by PieceType.
        /// </summary>
        private static int[] mob_zero = new int[6] { 0, 0, 5, 4, 3, 0 };

        /// <summary>
        /// Weight per safe square beyond the baseline, row 0 for middlegame and row 1 for endgame,
        /// indexed by PieceType. With Queen at index 1, a queen with 10 safe squares adds (10 - 0)
        /// * 1 = 10 to mob_mg and 10 * 2 = 20 to mob_eg.
        /// </summary>
        private static int[][] mob_unit = new int[2][] { 
            new int[6] { 0, 1, 2, 5, 4, 0 },
            new int[6] { 0, 2, 4, 5, 4, 0 }
        };

        /// <summary>
        /// Switches for the king-safety and doubled-pawn terms of EvaluateBoardScore.
        /// </summary>
        public static bool use_ks = true;
        public static bool use_dp = true;

        /// <summary>
        /// Per-square attack bytes, WB for white attacks and BB for black. Each attacker adds one
        /// and then ORs in a kind flag: 8 for pawn, 16 for knight or bishop, 32 for rook, 64 for
        /// queen and 127 for king.
        /// </summary>
        private static byte[] WB = new byte[64];
        private static byte[] BB = new byte[64];

        /// <summary>
        /// Mobility totals for the current evaluation, white's contribution minus black's, in
        /// middlegame and endgame units.
        /// </summary>
        private static int mob_eg = 0;
        private static int mob_mg = 0;

        /// <summary>
        /// Lookup table that FirstOne indexes with the top six bits of its folded multiply.
        /// </summary>
        private static int[] lsb_64_table = new int[]
        {
            63, 30,  3, 32, 59, 14, 11, 33,
            60, 24, 50,  9, 55, 19, 21, 34,
            61, 29,  2, 53, 51, 23, 41, 18,
            56, 28,  1, 43, 46, 27,  0, 35,
            62, 31, 58,  4,  5, 49, 54,  6,
            15, 52, 12, 40,  7, 42, 45, 16,
            25, 57, 48, 13, 10, 39,  8, 44,
            20, 47, 38, 22, 17, 37, 36, 26
        };
        #endregion

        #endregion

        /// <summary>
        /// Chosen by CurrentTimeControl; SetTimeControl gives FixedDepth no time limit.
        /// </summary>
        public enum SearchControlType
        {
            FixedDepth,
            FixedSeconds,
            Level
        }

        /// <summary>
        /// LookUp results. AvoidNullMove is returned when no cutoff applies but the entry gives a
        /// score below beta from a deep enough search, and AlphaBeta then skips its null move.
        /// </summary>
        public enum TransTableResult
        {
            HitExact,
            HitUpper,
            HitLower,
            Miss,
            AvoidNullMove
        }

        /// <summary>
        /// Builds every lookup table; it must run before any search or evaluation. It allocates the
        /// ply-sized arrays and the piece-square lists, and fills the square masks and rays that
        /// the evaluation bit loops rely on.
        /// </summary>
        public static void Init()
        {
            _bitcounts = new int[65536];

            // Fills the table in blocks that double in size: within the block that starts at a
            // power of two p, _bitcounts[p + k] = _bitcounts[k] + 1. For example, i = 3 gives
            // _bitcounts[1] + 1 = 2, and i = 4 starts a new block with _bitcounts[0] + 1 = 1.
            int nextResult = -1;
            int loopStop = -1;
            for (int i = 1; i < 65536; i++)
            {
                // nextResult catches up with loopStop exactly when i reaches the next power of
                // two, which restarts the copy from index 0.
                if (nextResult == loopStop)
                {
                    nextResult = 0;
                    loopStop = i;
                }

                _bitcounts[i] = _bitcounts[nextResult] + 1;

                nextResult++;
            }
			
            Cache.Init();

            // These initializers ran while MAX_PLY was still zero, because static fields
            // initialize in textual order, so they are recreated here at full size.
            KillerMoves = new uint[MAX_PLY, 2];
            in_check = new bool[MAX_PLY];
            // The line and triangle arrays are also read by quiescence calls made outside a search.
            lastLine = new uint[MAX_PLY];
            for (int i = 0; i < MAX_PLYT; i++)
            {
                triangularArray[i] = new uint[MAX_PLYT];
                triangularZob[i] = new ulong[MAX_PLYT];
            }

            Board b = new Board();

            int rank = 0;
            int file = 0;

            for (int i = 0; i < 64; i++)
            {
                // Each square is also sorted into its rank mask (i / 8) and file mask (i % 8)
                // below.
                squareId[i] = (ulong)new Square(i);
                squareIdRot[i] = (ulong)new Square(RowColRotated[i]);
                squareIdA1[i] = (ulong)new Square(RowColA1H8[i]);
                squareIdH1[i] = (ulong)new Square(RowColH1A8[i]);

                b_pawn_attacks[i] = Pawn.Instance.MoveDBCA[i];
                w_pawn_attacks[i] = Pawn.Instance.BlackMoveDBCA[i];

                rank = i / 8;
                file = i % 8;

                rank_mask[rank] |= squareId[i];
                file_mask[file] |= squareId[i];

                knight_attacks[i] = Knight.Instance.MoveDBCA[i];
                king_attacks[i] = King.Instance.MoveDBCA[i];
                bishop_attacks[i] = Bishop.Instance.MoveDBCA[i];
                rook_attacks[i] = Rook.Instance.MoveDBCA[i];
                blackpawn_attacks[i] = Pawn.Instance.BlackMoveDBCA[i];
                whitepawn_attacks[i] = Pawn.Instance.MoveDBCA[i];
            }

            // precalc for better speed during move generation
            for (int i = 0; i < 512; ++i)
            {
                // Preallocated so root move generation writes into existing objects instead of
                // creating new ones per search.
                RootMoves[i] = new GenMove();
            }

            // EGTB
            for (int i = 0; i < 256; i++)
            {
                EGTBMoves[i] = new EGTBMove();

                // Stores the index of the byte's highest set bit. For example, 0x2C (44) is above
                // 0x1F but not above 0x3F, so it gets 5.
                if (i > 0x7F)
                    ms1bTable[i] = 7;
                else if (i > 0x3F)
                    ms1bTable[i] = 6;
                else if (i > 0x1F)
                    ms1bTable[i] = 5;
                else if (i > 0xF)
                    ms1bTable[i] = 4;
                else if (i > 0x7)
                    ms1bTable[i] = 3;
                else if (i > 0x3)
                    ms1bTable[i] = 2;
                else if (i > 0x1)
                    ms1bTable[i] = 1;
                else if (i > 0x0)
                    ms1bTable[i] = 0;
            }

            // Rays are built by stepping from each square. A step is kept only while it moves
            // exactly one rank and one file (diagonal) or exactly one of them (straight) and stays
            // inside 0..63.
            int[] diagonalSteps = new int[] { -9, -7, 7, 9 };
            int[] straightSteps = new int[] { -8, -1, 1, 8 };

            int tsq, psq;
            ulong one = 1;
            for (int sq = 0; sq < 64; sq++)
            {
                for (int i = 0; i < 4; i++)
                {
                    tsq = sq;
                    psq = tsq;
                    tsq += diagonalSteps[i];
                    // This test is what stops a ray at the board edge. From square 7 (file 7), a
                    // step of 9 reaches 16 on file 0: the file changes by 7, so plus9dir[7] stays
                    // empty.
                    while (Math.Abs(tsq/8-psq/8) == 1 && Math.Abs((tsq&7)-(psq&7)) == 1 && tsq < 64 && tsq > -1)
                    {
                        if (diagonalSteps[i] == 7)
                            plus7dir[sq] |= one << tsq;
                        else if (diagonalSteps[i] == 9)
                            plus9dir[sq] |= one << tsq;
                        else if (diagonalSteps[i] == -7)
                            minus7dir[sq] |= one << tsq;
                        else if (diagonalSteps[i] == -9)
                            minus9dir[sq] |= one << tsq;

                        psq = tsq;
                        tsq += diagonalSteps[i];
                    }
                }
            }

            // Index 64 is left empty so a square value of 64 gives no ray.
            plus1dir[64] = 0;
            plus7dir[64] = 0;
            plus8dir[64] = 0;
            plus9dir[64] = 0;
            minus1dir[64] = 0;
            minus7dir[64] = 0;
            minus8dir[64] = 0;
            minus9dir[64] = 0;

            for (int sq = 0; sq < 64; sq++)
            {
                for (int i = 0; i < 4; i++)
                {
                    tsq = sq;
                    psq = tsq;
                    tsq += straightSteps[i];
                    // Horizontal steps must stay on the rank and vertical ones on the file. From
                    // square 7, a step of 1 reaches 8 with a rank change of 1 and a file change of
                    // 7, so plus1dir[7] is empty.
                    while ((Math.Abs(tsq / 8 - psq / 8) == 1 && Math.Abs((tsq & 7) - (psq & 7)) == 0 ||
                        Math.Abs(tsq / 8 - psq / 8) == 0 && Math.Abs((tsq & 7) - (psq & 7)) == 1) && tsq < 64 && tsq > -1)
                    {
                        if (straightSteps[i] == 1)
                            plus1dir[sq] |= one << tsq;
                        else if (straightSteps[i] == 8)
                            plus8dir[sq] |= one << tsq;
                        else if (straightSteps[i] == -1)
                            minus1dir[sq] |= one << tsq;
                        else if (straightSteps[i] == -8)
                            minus8dir[sq] |= one << tsq;

                        psq = tsq;
                        tsq += straightSteps[i];
                    }
                }
            }

            mask_left_edge = ~file_mask[0];
            mask_right_edge = ~file_mask[7];

            // Filled by PieceType so DidSetupSquaresFromBoard can convert each piece type with one
            // array lookup.
            PrirotiaPieceToGaviota[(int)PieceType.Pawn] = EGTB.PAWN;
            PrirotiaPieceToGaviota[(int)PieceType.King] = EGTB.KING;
            PrirotiaPieceToGaviota[(int)PieceType.Knight] = EGTB.KNIGHT;
            PrirotiaPieceToGaviota[(int)PieceType.Bishop] = EGTB.BISHOP;
            PrirotiaPieceToGaviota[(int)PieceType.Rook] = EGTB.ROOK;
            PrirotiaPieceToGaviota[(int)PieceType.Queen] = EGTB.QUEEN;

            for (int i = 0; i < 7; i++)
            {
                pieceSquares[0, i] = new List<int>();
                pieceSquares[1, i] = new List<int>();
            }

            // get_square_id returns 0 for off-board targets, so a king on an edge or end row gets
            // a smaller zone. For example, a king on square 0 has no squares for a file delta of
            // -1.
            ks_stage_1[0] = new ulong[64];
            ks_stage_1[1] = new ulong[64];
            ks_stage_2[0] = new ulong[64];
            ks_stage_2[1] = new ulong[64];
            ks_stage_3[0] = new ulong[64];
            ks_stage_3[1] = new ulong[64];
            for (int i = 0; i < 64; i++)
            {
                ks_stage_1[0][i] = get_square_id(i, -1, -2) | get_square_id(i, 0, -2) | get_square_id(i, 1, -2);

                ks_stage_1[1][i] = get_square_id(i, -1, 2) | get_square_id(i, 0, 2) | get_square_id(i, 1, 2);


                ks_stage_2[0][i] = get_square_id(i, -1, 0) | get_square_id(i, 1, 0) |
                    get_square_id(i, -1, 1) | get_square_id(i, 0, 1) | get_square_id(i, 1, 1);

                ks_stage_2[1][i] = get_square_id(i, -1, 0) | get_square_id(i, 1, 0) |
                    get_square_id(i, -1, -1) | get_square_id(i, 0, -1) | get_square_id(i, 1, -1);


                ks_stage_3[0][i] = get_square_id(i, -1, -1) | get_square_id(i, 0, -1) | get_square_id(i, 1, -1);

                ks_stage_3[1][i] = get_square_id(i, -1, 1) | get_square_id(i, 0, 1) | get_square_id(i, 1, 1);

            }
        }

        /// <summary>
        /// Rebuilds pieceCount, pieceSquares and the four tablebase lists from the board. It
        /// returns false as soon as a sixth piece is found, so probes only run with at most five
        /// pieces. On that early return the counts are partial and the tablebase lists keep their
        /// previous contents, so callers probe only after a true result.
        /// </summary>
        public static bool DidSetupSquaresFromBoard(Board b)
        {
            for (int i = 0; i < 7; i++)
            {
                pieceCount[0, i] = 0;
                pieceCount[1, i] = 0;
                pieceSquares[0, i].Clear();
                pieceSquares[1, i].Clear();
            }

            int pc = 0;
            for (int i = 0; i < 64; i++)
            {
                PieceType t = b.GetPieceType(i);
                if (t != PieceType.None)
                {
                    pc++;
                    if (pc > 5)
                        return false;

                    PlayerColor c = b.GetPieceColor(i);
                    // PlayerColor and PieceType values are used directly as array indexes, so
                    // White and Black must be 0 and 1 and piece types must stay below 7.
                    pieceCount[(int)c, (int)t]++;
                    pieceSquares[(int)c, (int)t].Add(i);
                }
            }

            whitePieceSquares.Clear();
            whiteTypesSquares.Clear();
            // Pieces are listed by colour, then by type index, then by square, keeping each side's
            // square and type lists in step.
            for (int t = 0; t < 7; t++)
            {
                foreach (int sq in pieceSquares[0, t])
                {
                    whitePieceSquares.Add(EGTB.a8toa1[sq]);
                    whiteTypesSquares.Add(PrirotiaPieceToGaviota[(int)b.GetPieceType(sq)]);
                }
            }

            blackPieceSquares.Clear();
            blackTypesSquares.Clear();
            for (int t = 0; t < 7; t++)
            {
                foreach (int sq in pieceSquares[1, t])
                {
                    blackPieceSquares.Add(EGTB.a8toa1[sq]);
                    blackTypesSquares.Add(PrirotiaPieceToGaviota[(int)b.GetPieceType(sq)]);
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the one-bit mask of the square shifted by the given file and rank deltas, or 0
        /// when the target falls off the board. For example, square 9 (rank 1, file 1) with deltas
        /// 1 and -2 lands on rank -1 and returns 0.
        /// </summary>
        private static ulong get_square_id(int square, int file_delta, int rank_delta)
        {
            int rank = square / 8;
            int file = square % 8;

            file += file_delta;
            rank += rank_delta;
            if (file < 0)
                return 0UL;
            if (rank < 0)
                return 0UL;
            if (file > 7)
                return 0UL;
            if (rank > 7)
                return 0UL;

            return squareId[rank * 8 + file];
        }

        /// <summary>
        /// Compares how many ranks the pawn still has to its queening square with the king's
        /// king-move distance to that square, the larger of the rank and file gaps. One is added to
        /// the pawn's count when ptm is 0. The result is 0 when the pawn's count is smaller and 1
        /// otherwise: a pawn 3 ranks out against a king 4 away gives 0 with ptm 1 and 1 with ptm 0.
        /// </summary>
        private static int KingPawnSquare(int pawn, int king, int queen, int ptm)
        {
            int pawnDistance = Math.Abs((pawn >> 3) - (queen >> 3));
            int kingDistance = Math.Abs((king >> 3) - (queen >> 3)) > Math.Abs((king & 7) - (queen & 7)) ? Math.Abs((king >> 3) - (queen >> 3)) : Math.Abs((king & 7) - (queen & 7));

            if (ptm == 0)
            {
                pawnDistance += 1;
            }
            if (pawnDistance < kingDistance)
            {
                return 0;
            }
            return 1;
        }

        #region Searching

        #region Root Alpha Beta

        /// <summary>
        /// Per-search reset, called first by AlphaBetaRoot. It restarts the clock, ages history,
        /// steps the cache search id, records the root side to move, clears repetition hashes,
        /// killers and the principal-variation arrays, and zeroes the mate data and counters.
        /// </summary>
        private static void InitAlphaBeta(Board examineBoard)
        {
            moveTimer.Stop();
            moveTimer.Reset();
            moveTimer.Start();

            for (int i = 0; i < 4096; i++)
            {
                // Shifting by 8 keeps only a small part of the old history; for example, 1000
                // becomes 3.
                history_w[i] = history_w[i] >> 8;
                history_b[i] = history_b[i] >> 8;
            }

            // The id wraps within 0..127, so 127 is followed by 0.
            Cache.SearchId = (Cache.SearchId + 1) & 127;

            examineBoard.RootWhosTurn = examineBoard.WhosTurn;

            examineBoard.ClearHashes();
            for (int i = 0; i < MAX_PLY; i++)
            {
                KillerMoves[i, 0] = 0;
                KillerMoves[i, 1] = 0;
                // The array is reallocated on each pass, so it ends as a new all-zero array of
                // MAX_PLY entries.
                lastLine = new uint[MAX_PLY];
                lastLine[i] = 0;
            }

            for (int i = 0; i < MAX_PLYT; i++)
            {
                triangularLength[i] = 0;
                triangularArray[i] = new uint[MAX_PLYT];
                triangularZob[i] = new ulong[MAX_PLYT];
            }

            MateDepth = 0;
            MateColor = PlayerColor.None;
            nnode = 0;
            whosMoving = examineBoard.WhosTurn;
            NumRootMoves = 0;
            NumEGTBMoves = 0;
            CurrentSearchDepth = 1;
        }

        /// <summary>
        /// Under FixedDepth it leaves depth as given and the timeout at zero, so only depth ends
        /// the search. The timed controls set depth to FullDepth and compute a per-move budget in
        /// milliseconds.
        /// </summary>
        private static void SetTimeControl(Board examineBoard, ref int depth)
        {
            searchTimeoutMilliseconds = 0;
            if (CurrentTimeControl == SearchControlType.FixedSeconds)
            {
                depth = FullDepth;
                if (examineBoard.WhosTurn == PlayerColor.White)
                {
                    // With no moves-per-control figure the whole control time is used for one
                    // move. Otherwise the time is split evenly: 60000 over 40 moves gives 1500,
                    // then the increment is added and one taken off, so 1499 with no increment.
                    if (MovesPerControlWhite == 0)
                        searchTimeoutMilliseconds = SecondsInControl;
                    else
                        searchTimeoutMilliseconds = ((int)(((float)SecondsInControl) / ((float)MovesPerControlWhite)));
                }
                else
                {
                    if (MovesPerControlBlack == 0)
                        searchTimeoutMilliseconds = SecondsInControl;
                    else
                        searchTimeoutMilliseconds = ((int)(((float)SecondsInControl) / ((float)MovesPerControlBlack)));
                }
                searchTimeoutMilliseconds += IncrementForControl;
                searchTimeoutMilliseconds -= 1;
            }
            else if (CurrentTimeControl == SearchControlType.Level)
            {
                depth = FullDepth;
                if (MovesPerControlWhite == 0 && MovesPerControlBlack == 0)
                {
                    // With no move counts for either side, one sixtieth of the control time is
                    // used.
                    searchTimeoutMilliseconds = SecondsInControl / 60;
                }
                else
                {
                    // Keeps a 500 reserve before splitting: 30500 remaining over 30 moves gives
                    // 1000, then 999 after the subtraction below.
                    if (examineBoard.WhosTurn == PlayerColor.White)
                        searchTimeoutMilliseconds = ((int)((float)(SecondsRemainingInControl - 500) / ((float)MovesRemainingPerControlWhite)));
                    else
                        searchTimeoutMilliseconds = ((int)((float)(SecondsRemainingInControl - 500) / ((float)MovesRemainingPerControlBlack)));
                }
                searchTimeoutMilliseconds -= 1;
                // The budget is clamped to 5..60000 milliseconds.
                if (searchTimeoutMilliseconds < 5)
                    searchTimeoutMilliseconds = 5;
                if (searchTimeoutMilliseconds > 60000)
                    searchTimeoutMilliseconds = 60000;

            }
        }

        /// <summary>
        /// Appends pseudo-legal root moves to RootMoves from index NumRootMoves, which
        /// InitAlphaBeta has set to zero. In check, only evasions are added; otherwise captures
        /// come first, then non-captures. Legality is tested later in AlphaBetaRoot, and InitMoves
        /// and DoneMoves bracket the generation.
        /// </summary>
        private static void GenerateRootMoves(Board examineBoard)
        {
            examineBoard.InitMoves();
            if (examineBoard.MyKingIsInCheck())
            {
                examineBoard.GenerateCheckEvasions();
                for (int i = 0; i < examineBoard.NumGeneratedMoves(); ++i)
                {
                    uint move = examineBoard.GeneratedMove(i);
                    RootMoves[NumRootMoves].move = move;
                    NumRootMoves++;
                }
            }
            else
            {
                examineBoard.GenerateCaptures();
                for (int i = 0; i < examineBoard.NumGeneratedMoves(); ++i)
                {
                    uint move = examineBoard.GeneratedMove(i);
                    RootMoves[NumRootMoves].move = move;
                    NumRootMoves++;
                }
                examineBoard.GenerateNonCaptures();
                for (int i = 0; i < examineBoard.NumGeneratedMoves(); ++i)
                {
                    uint move = examineBoard.GeneratedMove(i);
                    RootMoves[NumRootMoves].move = move;
                    NumRootMoves++;
                }
            }
            examineBoard.DoneMoves();
        }

        /// <summary>
        /// Elapsed time over the move budget, clamped to 0..1; for example, 750 ms of a 1500 ms
        /// budget gives 0.5. It stays 0 when there is no time budget.
        /// </summary>
        public static float PercentComplete
        {
            get
            {
                float pctDone = 0;
                if (searchTimeoutMilliseconds != 0)
                    pctDone = ((float)moveTimer.ElapsedMilliseconds) / ((float)searchTimeoutMilliseconds);
                if (pctDone > 1)
                    pctDone = 1;
                if (pctDone < 0)
                    pctDone = 0;
                return pctDone;
            }
        }

        /// <summary>
        /// Picks the move to play. It resets state, sets the time budget, then gives every root
        /// move a score from a one-move search: Quiescence, or a tablebase result when probing
        /// succeeds. A tablebase result, an immediate mate or an empty move list ends the search at
        /// once. Otherwise it deepens iteratively, searching the root moves in sorted order with
        /// AlphaBeta and printing each completed iteration. It returns the best move of the last
        /// completed iteration, a ponder entry's move if none completed, or 0 when no moves were
        /// generated.
        /// </summary>
        public static uint AlphaBetaRoot(Board examineBoard, PonderEntry pe, int depth)
        {
            InitAlphaBeta(examineBoard);

            SetTimeControl(examineBoard, ref depth);

            GenerateRootMoves(examineBoard);

            // score the root moves first
            uint move;
            for (int i = 0; i < NumRootMoves; i++)
            {
                move = RootMoves[i].move;
                // Moves are packed as from square in bits 0-5, to square in bits 6-11 and
                // promotion piece in bits 18-20; Piece, Captured and Promote read the 3-bit fields
                // at 12, 15 and 18.
                examineBoard.MakeMoveAI((byte)(move & 63),
                    (byte)((move >> 6) & 63), (byte)((move >> 18) & 7));
                // After the move the opponent is to move, so the mover's king in check means the
                // move was illegal. Such moves are unmade and get score -9999999 and move 0, so
                // they sort last and the deepening loop skips them.
                if (!examineBoard.TheirKingIsInCheck())
                {
                    examineBoard.SetLastMove(move);

                    // A tablebase hit records the move with a score of magnitude short.MaxValue -
                    // ply, so fewer plies give a larger magnitude; draws score 0. Moves found in
                    // the tablebase never get a quiescence score.
                    if (examineBoard.egtb)
                    {
                        if (DidSetupSquaresFromBoard(examineBoard))
                        {
                            ProbeResultType egtb = EGTB.Probe(whitePieceSquares, blackPieceSquares, whiteTypesSquares, blackTypesSquares, (int)examineBoard.WhosTurn, (int)examineBoard.EnPassantSquare);
                            if (egtb.found)
                            {
                                if (egtb.stm != MateResult.Unknown)
                                {
                                    if (egtb.stm == MateResult.Draw)
                                    {
                                        EGTBMoves[NumEGTBMoves].move = move;
                                        EGTBMoves[NumEGTBMoves].score = 0;
                                        EGTBMoves[NumEGTBMoves].ply = egtb.ply;
                                        EGTBMoves[NumEGTBMoves].mate_color = (int)PlayerColor.None;
                                        NumEGTBMoves++;
                                    }
                                    else if (examineBoard.WhosTurn == PlayerColor.White)
                                    {
                                        if (egtb.stm == MateResult.WhiteToMate)
                                        {
                                            EGTBMoves[NumEGTBMoves].move = move;
                                            EGTBMoves[NumEGTBMoves].score = (short.MaxValue - egtb.ply);
                                            EGTBMoves[NumEGTBMoves].ply = egtb.ply;
                                            EGTBMoves[NumEGTBMoves].mate_color = (int)PlayerColor.Black;
                                            NumEGTBMoves++;
                                        }
                                        else
                                        {
                                            EGTBMoves[NumEGTBMoves].move = move;
                                            EGTBMoves[NumEGTBMoves].score = -(short.MaxValue - egtb.ply);
                                            EGTBMoves[NumEGTBMoves].ply = egtb.ply;
                                            EGTBMoves[NumEGTBMoves].mate_color = (int)PlayerColor.White;
                                            NumEGTBMoves++;
                                        }
                                    }
                                    else
                                    {
                                        if (egtb.stm == MateResult.WhiteToMate)
                                        {
                                            EGTBMoves[NumEGTBMoves].move = move;
                                            EGTBMoves[NumEGTBMoves].score = -(short.MaxValue - egtb.ply);
                                            EGTBMoves[NumEGTBMoves].ply = egtb.ply;
                                            EGTBMoves[NumEGTBMoves].mate_color = (int)PlayerColor.Black;
                                            NumEGTBMoves++;
                                        }
                                        else
                                        {
                                            EGTBMoves[NumEGTBMoves].move = move;
                                            EGTBMoves[NumEGTBMoves].score = (short.MaxValue - egtb.ply);
                                            EGTBMoves[NumEGTBMoves].ply = egtb.ply;
                                            EGTBMoves[NumEGTBMoves].mate_color = (int)PlayerColor.White;
                                            NumEGTBMoves++;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Positions not found in the tablebase, or with more than five
                                // pieces, fall back to a quiescence score. Ply index 2 is passed
                                // because the root counts as ply 1.
                                RootMoves[i].score = -Quiescence(examineBoard, -400000, 400000, 2);
                            }

                        }
                        else
                        {
                            RootMoves[i].score = -Quiescence(examineBoard, -400000, 400000, 2);
                        }
                    }
                    else
                    {
                        RootMoves[i].score = -Quiescence(examineBoard, -400000, 400000, 2);
                    }
                    // Queen promotions get 100 more so they sort earlier among equal captures.
                    if (Promote(RootMoves[i].move) == (uint)PieceType.Queen)
                        RootMoves[i].score += 100;
                    // Every root move is unmade before the next one is tried, so the board is back
                    // at the root position for sorting and deepening.
                    examineBoard.UnmakeMoveAI((byte)(move & 63), (byte)((move >> 6) & 63));
                }
                else
                {
                    examineBoard.UnmakeMoveAI((byte)(move & 63), (byte)((move >> 6) & 63));
                    RootMoves[i].score = -9999999;
                    RootMoves[i].move = 0;
                }
            }

            if (NumRootMoves == 0)
            {
                // NumRootMoves also counts the illegal moves, so 0 is returned only when the
                // generator produced nothing.
                return 0;
            }

            // Any tablebase-scored move ends the search at once: the best one after sorting is
            // returned with its mate distance and colour, and deepening is skipped.
            if (NumEGTBMoves > 0)
            {
                Array.Sort(EGTBMoves, 0, NumEGTBMoves, EGTBMoveSorter);
                MateDepth = EGTBMoves[0].ply;
                MateColor = (PlayerColor)EGTBMoves[0].mate_color;
                return EGTBMoves[0].move;
            }
            else
            {
                Array.Sort(RootMoves, 0, NumRootMoves, GenMoveSorter);
            }

            // A quiescence score of short.MaxValue or more is reported as a mate in one and the
            // move is returned without deepening.
            if (RootMoves[0].score > (short.MaxValue - 1))
            {
                MateDepth = 1;
                MateColor = examineBoard.WhosTurn;
                return RootMoves[0].move;
            }
            //end root move scoring
            int firstDepth = 1;
            // With a ponder entry, its line becomes the move-ordering hint and deepening resumes
            // one iteration past the depth it reached.
            if (pe != null)
            {
                lastLine = pe.bestLine;
                lastLineLength = pe.bestLineLength;
                firstDepth = pe.ply + 1;
            }
            else
            {
                lastLineLength = 1;
                lastLine[0] = RootMoves[0].move;
            }

            // Time is reported in centiseconds. The elapsed milliseconds are floored at 1 so the
            // node rate never divides by zero: 2500 nodes in 500 ms gives 5000.
            int centiseconds = (int)(moveTimer.ElapsedMilliseconds / 10f);
            Move mm = new Move(Util.Square(RootMoves[0].move & 63), Util.Square((RootMoves[0].move >> 6) & 63));
            string pvText = "" + mm.From + mm.To;
            long elapsedMs = moveTimer.ElapsedMilliseconds;
            if (elapsedMs < 1)
                elapsedMs = 1;
            float nps = nnode / ((elapsedMs) / 1000.0f);
            // The first format is the "info depth ... pv" line; the xboard line lists depth,
            // score, centiseconds, nodes and the line.
            if (ShowThinking)
            {
                if (!XBoardMode)
                {
                    Console.WriteLine("info depth 1 score cp {0} time {1} nodes {2} nps {3} pv {4}", RootMoves[0].score, centiseconds, nnode, ((int)nps), pvText);
                }
                else
                {
                    Console.WriteLine(" {0} {1} {2} {3} {4}", 1, RootMoves[0].score, (int)(moveTimer.ElapsedMilliseconds / 10f), nnode, pvText);
                }
            }
            MoveToReturn = RootMoves[0].move;

            // Iteration cp searches to depth cp + 1, so a requested depth of 5 runs cp = 1..4,
            // searching depths 2 to 5 after the depth-1 ordering pass above. MaxSearchDepth can
            // end the loop earlier.
            plyDepthReached = depth - 1;
            bool completedIteration = false;
            for (int cp = firstDepth; cp <= plyDepthReached; cp++)
            {
                if (Stop || (MaxSearchDepth > 0 && cp > MaxSearchDepth))
                    break;
                CurrentSearchDepth = cp + 1;
                myalpha = root_alpha;
                mybeta = root_beta;
                triangularLength[0] = 0;
                uint tempBestMove = 0;
                // Root moves keep the order from the sort above; entries zeroed as illegal are
                // skipped.
                for (int i = 0; i < NumRootMoves; i++)
                {
                    if (Stop)
                        break;
                    move = RootMoves[i].move;
                    if (move != 0)
                    {
                        examineBoard.MakeMoveAI((byte)(move & 63), (byte)((move >> 6) & 63), (byte)((move >> 18) & 7));
                        examineBoard.SetLastMove(move);
                        int extend = 0;
                        if (examineBoard.MyKingIsInCheck())
                        {
                            // in_check[2] tells the child, at ply 2, whether it must generate
                            // evasions.
                            in_check[2] = true;
                            extend += 1;
                        }
                        else
                        {
                            in_check[2] = false;
                        }

                        int mNodes = nnode;
                        int score;
                        if (cp == 0)
                        {
                            score = (-Quiescence(examineBoard, -mybeta, -myalpha, 2));
                        }
                        else
                        {
                            // Negamax: the child searches with the window negated and swapped, and
                            // its result is negated back to the root side's view.
                            score = (-AlphaBeta(examineBoard, (byte)(cp + 1), 2, -mybeta, -myalpha, true));
                        }
                        // From here on the score field holds the number of nodes this move's
                        // subtree took.
                        RootMoves[i].score = nnode - mNodes;
                        examineBoard.UnmakeMoveAI((byte)(move & 63), (byte)((move >> 6) & 63));
                        // A raised alpha stores this move as best and rebuilds row 1 of the
                        // principal-variation store: the move at index 1, then the child's line
                        // from row 2.
                        if (score > myalpha)
                        {
                            if (score >= mybeta)
                            {
                                RecordKiller(1, move, cp, examineBoard.WhosTurn);
                            }
                            tempBestMove = move;
                            myalpha = score;
                            triangularArray[1][1] = move;
                            for (int tp = 2; tp < triangularLength[2]; tp++)
                            {
                                triangularArray[1][tp] = triangularArray[2][tp];
                            }
                            triangularLength[1] = triangularLength[2];
                        }
                    }
                }
                // Scores within 100 of short.MaxValue are mates. For example, an alpha of 32760
                // means the side to move mates in 32767 - 32760 = 7 plies, and a score near
                // -short.MaxValue means the opponent mates.
                if (myalpha > (short.MaxValue - 100))
                {
                    MateColor = examineBoard.WhosTurn;
                    MateDepth = short.MaxValue - myalpha;
                }
                if (myalpha < -(short.MaxValue - 100))
                {
                    MateColor = Util.Enemy(examineBoard.WhosTurn);
                    MateDepth = short.MaxValue + myalpha;
                }
                // Results of a stopped iteration are dropped, so the best move stays that of the
                // last iteration that finished.
                if (!Stop)
                {
                    completedIteration = true;
                    MoveToReturn = tempBestMove;
                    pvText = "";
                    // lastLine[k] takes row 1's move at index k + 1, so lastLine[realDepth - 1] is
                    // the move this line plays at ply realDepth.
                    lastLineLength = triangularLength[1];
                    bool didExit = false;
                    List<uint> undoMoves = new List<uint>();
                    for (int i = 1; i < lastLineLength; i++)
                    {
                        lastLine[i - 1] = triangularArray[1][i];
                        DMove tmm = Util.IntMoveToDMove(lastLine[i - 1]);
                        pvText += tmm.From.ToString() + tmm.To.ToString() + " ";
                        if (!didExit)
                        {
                            // The line is replayed on the board and each position is stored in the
                            // cache with its move, so the next iteration searches the line first.
                            // Replay stops at the first move that is not pseudo-valid there; the
                            // rest of the line is still copied and printed.
                            if (!examineBoard.PseudoValid(lastLine[i - 1]))
                            {
                                didExit = true;
                                continue;
                            }
                            // Stores each position on the line in the cache with its move, the
                            // remaining line length as depth and the ply as realDepth.
                            Cache.RecordEntry(examineBoard.PieceZob, 0, (byte)(lastLineLength - i), (byte)i,
                                TransTableType.Empty, lastLine[i - 1]);
                            undoMoves.Add(lastLine[i - 1]);
                            uint lm = lastLine[i - 1];
                            examineBoard.MakeMoveAI((byte)(lm & 63), (byte)((lm >> 6) & 63), (byte)((lm >> 18) & 7));
                        }
                    }
                    // The replayed moves are unmade newest first, which puts the board back at the
                    // root.
                    undoMoves.Reverse();
                    foreach (uint um in undoMoves)
                    {
                        DMove dum = Util.IntMoveToDMove(um);
                        examineBoard.UnmakeMoveAI((byte)dum.From, (byte)dum.To);
                    }

                    int reportedDepth = cp + 1;
                    centiseconds = (int)(moveTimer.ElapsedMilliseconds / 10f);
                    elapsedMs = moveTimer.ElapsedMilliseconds;
                    if (elapsedMs < 1)
                        elapsedMs = 1;
                    nps = nnode / ((elapsedMs) / 1000.0f);
                    if (ShowThinking)
                    {
                        if (!XBoardMode)
                        {
                            Console.WriteLine("info depth {5} score cp {0} time {1} nodes {2} nps {3} pv {4}", myalpha,
                            centiseconds, nnode, ((int)nps), pvText, reportedDepth);
                        }
                        else
                        {
                            Console.WriteLine(" {0} {1} {2} {3} {4}", reportedDepth, myalpha, (int)(moveTimer.ElapsedMilliseconds / 10f), nnode, pvText);
                        }
                    }
                }
                // A mate found in this iteration stops further deepening. Stop stays set after the
                // search returns.
                if (MateDepth > 0)
                {
                    Stop = true;
                }
            }
            // The elapsed milliseconds are charged to the remaining control time, floored at zero.
            SecondsRemainingInControl -= (int)(moveTimer.ElapsedMilliseconds);
            if (SecondsRemainingInControl < 0)
                SecondsRemainingInControl = 0;
            // When pondering left no completed iteration, the ponder entry's own best move is
            // returned.
            if (pe != null)
            {
                if (!completedIteration)
                {
                    return pe.bestMove;
                }
            }
            return MoveToReturn;
        }

        #endregion

        /// <summary>
        /// Moving piece type, bits 12-14 of a packed move.
        /// </summary>
        public static uint Piece(uint a)
        {
            return ((a >> 12) & 7);
        }

        /// <summary>
        /// Captured piece type, bits 15-17.
        /// </summary>
        public static uint Captured(uint a)
        {
            return ((a >> 15) & 7);
        }

        /// <summary>
        /// Promotion piece type, bits 18-20.
        /// </summary>
        public static uint Promote(uint a)
        {
            return ((a >> 18) & 7);
        }

        #region Recursive Functions

        /// <summary>
        /// Capture search at ply qd, returning a score from the side to move's view. It returns
        /// beta once past ply 62 or when Stop is set. It stands pat on the static score, cached by
        /// position, and then tries the moves from the quiescence generator, keeping the
        /// principal-variation store for this ply. It returns a score of beta or more on a cutoff
        /// and alpha otherwise.
        /// </summary>
        public static int Quiescence(Board examineBoard, int alpha, int beta, int qd)
        {
            if (qd > 62)
                return beta;

            if (Stop)
                return beta;

            // Clears the check flag of the child ply.
            in_check[qd+1] = false;
            nnode++;
            int value = 0;
            // LookUpQ returns only HitExact or Miss. On a miss the position is evaluated and its
            // score stored, so a repeat visit skips EvaluateBoardScore.
            TransTableResult ttr = LookUpQ(examineBoard, ref value);
            switch (ttr)
            {
                case TransTableResult.HitExact:
                    examineBoard.Score = value;
                    break;
                case TransTableResult.Miss:
                    EvaluateBoardScore(examineBoard, qd);               // calculated score now in examineBoard.Score
                    Cache.RecordEntryQ(examineBoard.PieceZob, examineBoard.Score, examineBoard);
                    break;
            }

            // With quiescence switched off, the static score is the result.
            if (!QSearchEnabled)
                return examineBoard.Score;

            // evaluate simple stuff up front
            if (examineBoard.Score >= beta) {
                // Stand pat: when the static score already reaches beta, no capture is searched.
                return examineBoard.Score;
            }
            if (examineBoard.Score > alpha) {
                alpha = examineBoard.Score;
            }

            // continue evaluating
            triangularLength[qd] = qd;

            // Margin passed to InitQMoves: alpha minus 50 minus the mover's middlegame material.
            // For example, alpha 120 with white to move and material_mg 100 gives -30.
            int see = alpha - 50 - (examineBoard.WhosTurn == PlayerColor.White ? examineBoard.material_mg : -examineBoard.material_mg);

            examineBoard.InitQMoves(see, qd > 0 ? lastLine[qd - 1] : 0);
            uint qmove;
            for (qmove = examineBoard.GetNextQMove(); qmove > 0; qmove = examineBoard.GetNextQMove()) {
                // A capture of the king means the previous move left its own king in check, so
                // this line is cut with beta. DoneQMoves is called before every return that
                // follows InitQMoves.
                if (Captured(qmove) == (uint)PieceType.King) {
                    examineBoard.DoneQMoves();
                    return beta;
                }

                examineBoard.MakeMoveAI((byte)(qmove&63), (byte)((qmove>>6)&63), (byte)((qmove>>18)&7));

                // Moves that leave the mover's own king in check are unmade without being
                // searched.
                if (!examineBoard.TheirKingIsInCheck()) {
                    int score = -Quiescence(examineBoard, -beta, -alpha, qd + 1);

                    examineBoard.UnmakeMoveAI((byte)(qmove & 63), (byte)((qmove >> 6) & 63));

                    if (score > alpha) {
                        if (score >= beta) {
                            examineBoard.DoneQMoves();

                            return score;
                        }

                        // A move that raises alpha starts this ply's line, followed by the child's
                        // line from row qd + 1.
                        triangularArray[qd][qd] = qmove;                                 // leaf node PV
                        for (int i = qd + 1; i < triangularLength[qd + 1]; ++i) { // add pv from nodes below
                            triangularArray[qd][i] = triangularArray[qd + 1][i];
                        }
                        triangularLength[qd] = triangularLength[qd + 1];            // set length of pv

                        alpha = score;
                    }
                }
                else {
                    examineBoard.UnmakeMoveAI((byte)(qmove & 63), (byte)((qmove >> 6) & 63));
                    // move came form pseudo illegal move generator, ignore illegal (king not moving out of check) moves
                }
            }
            examineBoard.DoneQMoves();

            return alpha;
        }

        #region TB Functions

        /// <summary>
        /// Rewards a move that caused a cutoff or became best. The mover's history entry at move
        /// &amp; 4095 grows by depth squared, so depth 4 adds 16. The move then becomes killer slot
        /// 0 at its ply, pushing the old slot 0 into slot 1, unless it already holds slot 0.
        /// </summary>
        public static void RecordKiller(int realDepth, uint move, int depth, PlayerColor wtm)
        {
            // Only moves whose captured field is None (6) or above pass this test. Moves with a
            // promotion field from Queen (1) to Pawn (5) are also left out of the history and
            // killer tables.
            if (Captured(move) < (uint)PieceType.None)
                return;
            if (Promote(move) < (uint)PieceType.None && Promote(move) > (uint)PieceType.King)
                return;
            // The low 12 bits are the from and to squares, so the index lies in 0..4095.
            uint index = move & 4095;
            if (wtm == PlayerColor.White)
                history_w[index] += depth * depth;
            else
                history_b[index] += depth * depth;
            if (KillerMoves[realDepth, 0] != move)
            {
                KillerMoves[realDepth, 1] = KillerMoves[realDepth, 0];
                KillerMoves[realDepth, 0] = move;
            }
        }

        /// <summary>
        /// Reads the quiescence cache entry for the position; a zero entry is a miss. The score
        /// field is 17 bits at bit 21, stored with short.MaxValue added: a field of 32867 gives a
        /// score of 100.
        /// </summary>
        public static TransTableResult LookUpQ(Board examineBoard, ref int score)
        {
			if(!HashEnabled)
				return TransTableResult.Miss;
            ulong value = 0;
            Cache.GetEntryQ(examineBoard.PieceZob, ref value);
            if (value > 0)
            {
                score = (int)((value >> 21) & 131071) - short.MaxValue;
                return TransTableResult.HitExact;
            }
            return TransTableResult.Miss;
        }

        /// <summary>
        /// Decodes a main cache entry: move in bits 0-20, score plus short.MaxValue in bits 21-37,
        /// depth in bits 38-45 and bound type in bits 46-47. It sets trans_table_move for ordering.
        /// A stored depth at least the current depth can end the node: an exact score strictly
        /// inside the window, an upper bound at or below alpha, or a lower bound at or above beta.
        /// Otherwise it returns AvoidNullMove or Miss.
        /// </summary>
        public static TransTableResult LookUp(Board examineBoard, int realDepth, int depth, int alpha, int beta, ref int value)
        {
			if(!HashEnabled)
				return TransTableResult.Miss;
            TransTableResult realResult = TransTableResult.Miss;
            ulong result = 0;
            Cache.GetEntry(examineBoard.PieceZob, ref result);
            if (result > 0)
            {
                uint move = (uint)(result & 2097151);
                byte flags = (byte)((result >> 46) & 3);
                byte savedDepth = (byte)((result >> 38) & 255);
                int score = (int)((result >> 21) & 131071) - short.MaxValue;

                // Only exact and lower-bound entries offer their move for ordering; other entries
                // clear the suggestion.
                if (flags == (int)TransTableType.Exact || flags == (int)TransTableType.Lower)
                {
                    trans_table_move = move;
                }
                else
                {
                    trans_table_move = 0;
                }

                if (flags == (int)TransTableType.Exact || flags == (int)TransTableType.Upper)
                {
                    // An exact or upper-bound score below beta, from a search at most 3 plies
                    // shallower, makes the null-move try skippable.
                    if ((depth - 3 <= savedDepth && score < beta))
                    {
                        realResult = TransTableResult.AvoidNullMove;
                    }
                }

                if (depth <= savedDepth)
                {
                    switch (flags)
                    {
                        case (int)TransTableType.Exact:
                            if (score > alpha && score < beta)
                            {
                                value = score;
                                return TransTableResult.HitExact;
                            }
                            break;
                        case (int)TransTableType.Upper:
                            if (score <= alpha)
                            {
                                value = score;
                                return TransTableResult.HitUpper;
                            }
                            break;
                        case (int)TransTableType.Lower:
                            if (score >= beta)
                            {
                                value = score;
                                return TransTableResult.HitLower;
                            }
                            break;
                    }
                }
                
                return realResult;
            }
            return TransTableResult.Miss;
        }

        #endregion

        #endregion

        #region Evaluation

        /// <summary>
        /// Negamax alpha-beta search with depth plies left, at ply realDepth, from the side to
        /// move's view. The order of steps is ply-limit and Stop checks, draw detection, the cache
        /// probe, full-window detection, the null move, then the move loop and the cache store.
        /// do_null is false only right after a null move, which also skips the draw test there.
        /// </summary>
        public static int AlphaBeta(Board examineBoard, byte depth, byte realDepth, int alpha, int beta, bool do_null)
        {
            if (realDepth > 62)
                return beta;

            if (Stop)
                return beta;

            in_check[realDepth + 1] = false;
            if (do_null)
            {
                /* DRAWS */
                if (examineBoard.DrawCount > 99 || (examineBoard.DrawCount > 7 && examineBoard.positions[examineBoard.PieceZob] > 2))
                {
                    // Scores 0 after 100 half-moves without progress, or after 8 such half-moves
                    // when the position's count in positions is above 2.
                    return 0;
                }
            }
            nnode++;
            // This ply's line starts empty, because its length equals its start index.
            triangularLength[realDepth] = realDepth;

            #region tt lookup
            int value = 0;
            // Any bound that ends the node is returned directly; AvoidNullMove only turns off the
            // null move below.
            TransTableResult ttr = LookUp(examineBoard, realDepth, depth, alpha, beta, ref value);
            switch (ttr)
            {
                case TransTableResult.HitExact:
                    return value;
                case TransTableResult.HitUpper:
                    return value;
                case TransTableResult.HitLower:
                    return value;
                case TransTableResult.AvoidNullMove:
                    do_null = false;
                    break;
            }
            #endregion

            int oldAlpha = alpha;
            // The root window flips sign at each ply, so a node whose bounds still match
            // (root_alpha, root_beta) on odd plies, or their negation on even ones, is on the
            // leftmost path. Such a node skips the null move and tries the previous iteration's
            // move at this ply first.
            int mymin = (realDepth &  1)>0 ? root_alpha : -root_beta;
            int mymax = (realDepth &  1)>0 ? root_beta : -root_alpha;
            bool picked_from_window = false;

            if (alpha == mymin && beta == mymax)
            {
                picked_from_window = true;
                if (lastLine[realDepth-1] > 0)
                    trans_table_move = lastLine[realDepth - 1];
            }

            #region Null Move

            // The null move is tried only outside the leftmost path, when allowed, when not in
            // check and with more than five pieces on the board. It searches a zero window at beta
            // with depth reduced by 3: depth 5 leaves 2, and anything under 2 goes to Quiescence.
            // A fail high is stored as a lower bound without a move.
            if (NullMoveEnabled && !picked_from_window) {
                if (do_null && !in_check[realDepth] && SparseBitcount(examineBoard.OccupiedBB) > 5) {
                    examineBoard.MakeNullMove();
                    examineBoard.SetLastMove(0);
                    int newDepth = depth - 3;
                    if (newDepth < 2) {
                        value = -Quiescence(examineBoard, -beta, -beta + 1, realDepth + 1);
                    }
                    else {
                        value = -AlphaBeta(examineBoard, (byte)(newDepth), (byte)(realDepth + 1), -beta, -beta + 1, false);
                    }
                    examineBoard.UnmakeNullMove();
                    if (value >= beta) {
                        Cache.RecordEntry(examineBoard.PieceZob, value, depth, realDepth, TransTableType.Lower, 0);
                        return value;
                    }
                }
            }
            #endregion

            #region iterate main moves
            bool searchedAny = false;
            uint bestMove = 0;
            uint thismove;
            int extension;

            // Killers for this ply and the hash or line move are passed in for ordering; in check,
            // only evasions are generated.
            examineBoard.InitMoves(KillerMoves[realDepth, 0], KillerMoves[realDepth, 1], trans_table_move);
            if (in_check[realDepth]) {
                thismove = examineBoard.GetNextEvasion();
            }
            else {
                thismove = examineBoard.GetNextMove();
            }
            while (thismove > 0) {
                // Starting at -1 makes each child search one ply shallower; a move that gives
                // check adds the ply back. At depth 3 a checking move is searched at 3 and any
                // other move at 2.
                extension = -1;

                examineBoard.MakeMoveAI((byte)(thismove&63), (byte)((thismove>>6)&63), (byte)((thismove>>18)&7));

                // When the side to move was in check, every evasion is searched without the
                // own-king test; otherwise pseudo-legal moves that leave the king attacked are
                // skipped.
                if (in_check[realDepth] || !examineBoard.TheirKingIsInCheck()) {
                    if (examineBoard.MyKingIsInCheck())
                    {
                        in_check[realDepth + 1] = true;
                        extension++;
                    }
                    else
                    {
                        in_check[realDepth + 1] = false;
                    }

                    searchedAny = true;
                    // A remaining depth below 2 hands the child to Quiescence: depth 2 with a
                    // quiet move gives child depth 1.
                    if (depth + extension < 2) {
                        value = -Quiescence(examineBoard, -beta, -alpha, realDepth + 1);
                    }
                    else {
                        value = -AlphaBeta(examineBoard, (byte)(depth + extension), (byte)(realDepth + 1), -beta, -alpha, true);
                    }

                    examineBoard.UnmakeMoveAI((byte)(thismove & 63), (byte)((thismove >> 6) & 63));

                    if (value > alpha) {
                        if (value >= beta) {        // found a cutoff
                            // The cutoff is stored as a lower bound of beta, while the returned
                            // value can be higher.
                            Cache.RecordEntry(examineBoard.PieceZob, beta, depth, realDepth, TransTableType.Lower, thismove);
                            RecordKiller(realDepth, thismove, depth, examineBoard.WhosTurn);
                            examineBoard.DoneMoves();
                            return value;
                        }

                        bestMove = thismove;
                        triangularArray[realDepth][realDepth] = bestMove;                     // leaf node PV
                        for (int i = realDepth + 1; i < triangularLength[realDepth + 1]; ++i) { // add pv from nodes below
                            triangularArray[realDepth][i] = triangularArray[realDepth + 1][i];
                        }
                        triangularLength[realDepth] = triangularLength[realDepth + 1];      // set length of pv
                        alpha = value;
                    }
                }
                else                    // move came from pseudo illegal move generator
                {
                    // Rejected moves also count as nodes.
                    nnode++;
                    examineBoard.UnmakeMoveAI((byte)(thismove & 63), (byte)((thismove >> 6) & 63));
                }

                if (in_check[realDepth])
                {
                    thismove = examineBoard.GetNextEvasion();
                }
                else
                {
                    thismove = examineBoard.GetNextMove();
                }
            }
            examineBoard.DoneMoves();
            #endregion

            #region results
            // With no legal move, the result is mate when in check and stalemate otherwise. The
            // mate score is -(short.MaxValue - realDepth), so a mate found at ply 5 gives -32762
            // and mates nearer the root weigh more. Nothing is stored in the cache for this case.
            if (!searchedAny)
            {
                int thevalue = 0;
                if (examineBoard.MyKingIsInCheck())
                {
                    thevalue = -((short.MaxValue) - realDepth);
                }
                else
                {
                    thevalue = 0;
                }
				return thevalue;
			}
            // A move that raised alpha without a cutoff also updates killers and history.
            if (alpha != oldAlpha) {
				RecordKiller(realDepth, bestMove, depth, examineBoard.WhosTurn);
            }
            // A raised alpha is stored as exact with its move; otherwise the result is an upper
            // bound with no move.
            if (alpha > oldAlpha) {           // we got an exact value
                Cache.RecordEntry(examineBoard.PieceZob, alpha, depth, realDepth, TransTableType.Exact, bestMove);
			}
			else {
                Cache.RecordEntry(examineBoard.PieceZob, alpha, depth, realDepth, TransTableType.Upper, 0);
			}
            return alpha;
            #endregion
        }
        #endregion

        #endregion

        #region Evaluation Utility Functions

        /// <summary>
        /// Parallel bit count: bits are summed in pairs, then nibbles, then bytes, and the multiply
        /// adds all bytes into the top byte. For example, 0b1011 counts 3; any 64-bit value is
        /// handled.
        /// </summary>
        public static int SparseBitcount(ulong b)
        {
            b -= (b >> 1) & 0x5555555555555555UL;
            b = ((b >> 2) & 0x3333333333333333UL) + (b & 0x3333333333333333UL);
            b = ((b >> 4) + b) & 0x0F0F0F0F0F0F0F0FUL;
            return (int)((b * 0x0101010101010101UL) >> 56);
        }

        /// <summary>
        /// Replaces the static score with a tablebase result when the board allows probing, fewer
        /// than six squares are occupied and the square lists are built. It returns true only when
        /// the probe found a known result, which is then in board.Score. Draws score 0, and other
        /// results score short.MaxValue - ply with a sign set by the side to move and the winner.
        /// </summary>
        public static bool EvaluateEGTB(Board board, int realDepth)
        {
            if (board.egtb && SparseBitcount(board.OccupiedBB) < 6 && DidSetupSquaresFromBoard(board))
            {
                ProbeResultType egtb = EGTB.Probe(whitePieceSquares, blackPieceSquares, whiteTypesSquares, blackTypesSquares, (int)board.WhosTurn, (int)board.EnPassantSquare);
                if (egtb.found && egtb.stm != MateResult.Unknown)
                {
                    if (egtb.stm == MateResult.Draw)
                    {
                        board.Score = 0;
                        return true;
                    }
                    if (board.WhosTurn == PlayerColor.White)
                    {
                        if (egtb.stm == MateResult.WhiteToMate)
                        {
                            board.Score = -(short.MaxValue - egtb.ply);
                        }
                        else
                        {
                            board.Score = (short.MaxValue - egtb.ply);
                        }
                    }
                    else
                    {
                        if (egtb.stm == MateResult.WhiteToMate)
                        {
                            board.Score = (short.MaxValue - egtb.ply);
                        }
                        else
                        {
                            board.Score = -(short.MaxValue - egtb.ply);
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns every square attacked by the side's pawns. Each mask clears one edge file before
        /// shifting, so no attack wraps onto the far edge. A black pawn on square 9 attacks 16 and
        /// 18; a pawn on file 0 only gets the shift by 9.
        /// </summary>
        public static ulong PawnAttacks(Board board, PlayerColor who)
        {
            ulong left, right;
            if (who == PlayerColor.Black)
            {
                left = (board.BitBoards[(int)PlayerColor.Black][(int)PieceType.Pawn] & 0xFEFEFEFEFEFEFEFEUL) << 7;
                right = (board.BitBoards[(int)PlayerColor.Black][(int)PieceType.Pawn] & 0x7F7F7F7F7F7F7F7FUL) << 9;
            }
            else
            {
                left = (board.BitBoards[(int)PlayerColor.White][(int)PieceType.Pawn] & 0xFEFEFEFEFEFEFEFEUL) >> 9;
                right = (board.BitBoards[(int)PlayerColor.White][(int)PieceType.Pawn] & 0x7F7F7F7F7F7F7F7FUL) >> 7;
            }
            return left | right;
        }

        /// <summary>
        /// Fills WB and BB and the mobility totals from the bitboards and king squares, which
        /// EvaluateBoardScore must load first. Every attacked square gets one added to its byte and
        /// then the attacker's kind flag ORed in. White pieces add to mobility and black pieces
        /// subtract from it. Pawns and kings mark attacks but add no mobility.
        /// </summary>
        private static void GatherBoardMetrics(Board board)
        {
            Array.Clear(WB, 0, 64);		// no attacks
            Array.Clear(BB, 0, 64);		// no attacks
            mob_eg = 0;
            mob_mg = 0;
            int s, t, res;
            ulong temp, attacks;
            // White mobility counts only squares neither held by white pawns nor attacked by black
            // pawns.
            ulong white_mobility_area = ~(PawnAttacks(board, PlayerColor.Black) | WhitePawns);

            #region white knights
            temp = WhiteKnights;
            while (temp > 0)
            {
                s = FirstOne(temp);
                attacks = knight_attacks[s];
                while (attacks > 0)
                {
                    t = FirstOne(attacks);
                    // Because each attack adds before it ORs, counts and flags mix: a knight then
                    // a pawn on one square give 0 + 1 = 1, 1 | 16 = 17, 17 + 1 = 18, then 18 | 8 =
                    // 26.
                    WB[t] += 1;	   // white attack black
                    WB[t] |= 16;        // save the attacking piece for use in ks
                    attacks ^= squareId[t];           // reset lsb
                }
                attacks = knight_attacks[s] & white_mobility_area;
                // Safe squares minus the baseline, which can be negative, times the phase weights
                // for the piece type.
                res = SparseBitcount(attacks) - mob_zero[(int)PieceType.Knight];
                mob_eg += res * mob_unit[1][(int)PieceType.Knight];
                mob_mg += res * mob_unit[0][(int)PieceType.Knight];
                temp ^= squareId[s];
            }
            #endregion

            #region white bishops
            temp = WhiteBishops;
            while (temp > 0)
            {
                s = FirstOne(temp);
                attacks = board.AttacksBishop((uint)s);
                while (attacks > 0)
                {
                    t = FirstOne(attacks);
                    WB[t] += 1;                                // attacks it at all
                    WB[t] |= 16;        // save the attacking piece for use in ks
                    attacks ^= squareId[t];           // reset lsb
                }
                attacks = board.AttacksBishop((uint)s) & white_mobility_area;
                res = SparseBitcount(attacks) - mob_zero[(int)PieceType.Bishop];
                mob_eg += res * mob_unit[1][(int)PieceType.Bishop];
                mob_mg += res * mob_unit[0][(int)PieceType.Bishop];

                temp ^= squareId[s];
            }
			#endregion
			
			#region white queens
			temp = WhiteQueens;
			while(temp > 0) {
				s = FirstOne(temp);
				attacks = board.AttacksQueen((uint)s);

                while (attacks > 0)
                {
                    t = FirstOne(attacks);
				    WB[t] += 1;
				    WB[t] |= 64;      // save the attacking piece for use in ks
                    attacks = attacks ^ squareId[t];	            // reset lsb
			    }
                attacks = board.AttacksQueen((uint)s) & white_mobility_area;
                res = SparseBitcount(attacks) - mob_zero[(int)PieceType.Queen];
                mob_eg += res * mob_unit[1][(int)PieceType.Queen];
                mob_mg += res * mob_unit[0][(int)PieceType.Queen];
				temp ^= squareId[s];
			}
			#endregion
			
			#region white rooks
			temp = WhiteRooks;
			while(temp > 0) {

				s = FirstOne(temp);
                
				attacks = board.AttacksRook((uint)s);

                while (attacks > 0)
                {
                    t = FirstOne(attacks);
                    WB[t] += 1;
                    WB[t] |= 32;      // save the attacking piece for use in ks
                    attacks = attacks ^ squareId[t];	            // reset lsb
                }

                attacks = board.AttacksRook((uint)s) & white_mobility_area;
                res = SparseBitcount(attacks) - mob_zero[(int)PieceType.Rook];
                mob_eg += res * mob_unit[1][(int)PieceType.Rook];
                mob_mg += res * mob_unit[0][(int)PieceType.Rook];
				temp ^= squareId[s];
			}
			#endregion
				
			#region ... and some white kings for completeness
			
			attacks = king_attacks[WhiteKingSQ];
			while(attacks > 0) {
				t = FirstOne(attacks);
				WB[t]++;		
				// The king is marked after the other pieces: its first attack on an empty square
				// gives 1 | 127 = 127, and a later pawn attack there gives 128 | 8 = 136.
				WB[t] |= 127;				// save, like value, but all pieces...
				attacks = attacks ^ squareId[t];
			}
			#endregion
			
			#region white pawns
			temp = WhitePawns;
			while(temp > 0) {
				s = FirstOne(temp);
				attacks = w_pawn_attacks[s]; // table lookup of black squares
				while(attacks > 0) {
					t = FirstOne(attacks);
					WB[t]++;
					WB[t] |= 8;			// save the attacking piece for use in ks
					attacks = attacks ^ squareId[t];		        // reset lsb
				}
				temp = temp ^ squareId[s];
			}
			#endregion

            // Black mobility excludes squares held by black pawns or attacked by white pawns;
            // black totals are subtracted, keeping mob_mg and mob_eg white minus black.
            ulong black_mobility_area = ~(PawnAttacks(board, PlayerColor.White) | BlackPawns);

			#region black knights
			temp = BlackKnights;
			while(temp > 0) {
				s = FirstOne(temp);
				attacks = knight_attacks[s];
				while(attacks > 0) {
					t = FirstOne(attacks);
					BB[t] += 1;	   // black attack white
					BB[t] |= 16;        // save the attacking piece for use in ks
					attacks ^= squareId[t];           // reset lsb
				}
				attacks = knight_attacks[s] & black_mobility_area;
				res = SparseBitcount(attacks) - mob_zero[(int)PieceType.Knight];
				mob_eg -= res * mob_unit[1][(int)PieceType.Knight];
				mob_mg -= res * mob_unit[0][(int)PieceType.Knight];
				temp ^= squareId[s];
			}
			#endregion

			#region black bishops
			temp = BlackBishops;
			while(temp > 0) {
				s = FirstOne(temp);
                attacks = board.AttacksBishop((uint)s);
				while(attacks > 0) {
					t = FirstOne(attacks);
					BB[t] += 1;	                // attacking value
					BB[t] |= 16;        // save the attacking piece for use in ks
					attacks ^= squareId[t];           // reset lsb
				}
                attacks = board.AttacksBishop((uint)s) & black_mobility_area;
                res = SparseBitcount(attacks) - mob_zero[(int)PieceType.Bishop];
                mob_eg -= res * mob_unit[1][(int)PieceType.Bishop];
                mob_mg -= res * mob_unit[0][(int)PieceType.Bishop];

				temp ^= squareId[s];
			}
			#endregion
			
			#region black queens
			temp = BlackQueens;
			while(temp > 0) {
				s = FirstOne(temp);
				attacks = board.AttacksQueen((uint)s);

                while (attacks > 0)
                {
                    t = FirstOne(attacks);
					BB[t] += 1;
					BB[t] |= 64;      // save the attacking piece for use in ks
                    attacks = attacks ^ squareId[t];		        // reset lsb
				}

                attacks = board.AttacksQueen((uint)s) & black_mobility_area;
                res = SparseBitcount(attacks) - mob_zero[(int)PieceType.Queen];
                mob_eg -= res * mob_unit[1][(int)PieceType.Queen];
                mob_mg -= res * mob_unit[0][(int)PieceType.Queen];
                temp ^= squareId[s];
			}
			#endregion
			
			#region black rooks
			temp = BlackRooks;
			while(temp > 0) {
				s = FirstOne(temp);
                attacks = board.AttacksRook((uint)s);

                while (attacks > 0)
                {
                    t = FirstOne(attacks);
					BB[t] += 1;
					BB[t] |= 32;      // save the attacking piece for use in ks
                    attacks = attacks ^ squareId[t];		        // reset lsb
				}

                attacks = board.AttacksRook((uint)s) & black_mobility_area;
                res = SparseBitcount(attacks) - mob_zero[(int)PieceType.Rook];
                mob_eg -= res * mob_unit[1][(int)PieceType.Rook];
                mob_mg -= res * mob_unit[0][(int)PieceType.Rook];
                temp ^= squareId[s];
			}
			#endregion
			
			#region ... and some black kings for completeness
			attacks = king_attacks[BlackKingSQ];
			while(attacks>0) {
				t = FirstOne(attacks);
                BB[t]++;								
                BB[t] |= 127;				// save, like 16, just for all pieces...
				attacks = attacks ^ squareId[t];
			}
			#endregion
			
			#region black pawns
			temp = BlackPawns;
			while(temp > 0) {
				s = FirstOne(temp);
                attacks = b_pawn_attacks[s]; // table lookup of white squares
                while (attacks > 0)
                {
                    t = FirstOne(attacks);
					BB[t]++;
					BB[t] |= 8;			// save the attacking piece for use in ks
					attacks = attacks ^ squareId[t];		        // reset lsb
				}
				temp = temp ^ squareId[s];
			}
			#endregion
		}
        
        /// <summary>
        /// Static evaluation from the side to move's view, written to board.Score. It checks the
        /// clock first and sets Stop once the budget is spent. It takes a tablebase score when one
        /// is found. Otherwise it loads the bitboards and counts, blends material and piece-square
        /// terms by game phase, adds mobility, king safety and doubled pawns, and negates the total
        /// for black.
        /// </summary>
        public static void EvaluateBoardScore(Board board, int realDepth)
        {
            if (searchTimeoutMilliseconds > 0 && moveTimer.ElapsedMilliseconds > searchTimeoutMilliseconds)
            {
                Stop = true;
            }

            if (EvaluateEGTB(board, realDepth))
            {
                return;
            }

            WhitePawns = board.bitboards[(int)PlayerColor.White][(int)PieceType.Pawn];
            BlackPawns = board.bitboards[(int)PlayerColor.Black][(int)PieceType.Pawn];
            WhiteBishops = board.bitboards[(int)PlayerColor.White][(int)PieceType.Bishop];
            BlackBishops = board.bitboards[(int)PlayerColor.Black][(int)PieceType.Bishop];
            WhiteRooks = board.bitboards[(int)PlayerColor.White][(int)PieceType.Rook];
            BlackRooks = board.bitboards[(int)PlayerColor.Black][(int)PieceType.Rook];
            WhiteQueens = board.bitboards[(int)PlayerColor.White][(int)PieceType.Queen];
            BlackQueens = board.bitboards[(int)PlayerColor.Black][(int)PieceType.Queen];
            WhiteKnights = board.bitboards[(int)PlayerColor.White][(int)PieceType.Knight];
            BlackKnights = board.bitboards[(int)PlayerColor.Black][(int)PieceType.Knight];
            WhiteKing = board.bitboards[(int)PlayerColor.White][(int)PieceType.King];
            BlackKing = board.bitboards[(int)PlayerColor.Black][(int)PieceType.King];

            WhiteKingSQ = FirstOne(WhiteKing);
            BlackKingSQ = FirstOne(BlackKing);

            TotalWhiteQueens = SparseBitcount(WhiteQueens);
            TotalBlackQueens = SparseBitcount(BlackQueens);
            TotalWhiteBishop = SparseBitcount(WhiteBishops);
            TotalBlackBishop = SparseBitcount(BlackBishops);
            TotalWhiteRook = SparseBitcount(WhiteRooks);
            TotalBlackRook = SparseBitcount(BlackRooks);
            TotalWhiteKnights = SparseBitcount(WhiteKnights);
            TotalBlackKnights = SparseBitcount(BlackKnights);
            TotalWhitePawns = SparseBitcount(WhitePawns);
            TotalBlackPawns = SparseBitcount(BlackPawns);

            // Phase weight of each side's pieces: knights 2, bishops 3, rooks 5 and queens 7.
            TotalWhitePieces = (TotalWhiteKnights * 2) + (TotalWhiteBishop * 3) + (TotalWhiteRook * 5) + (TotalWhiteQueens * 7);
            TotalBlackPieces = (TotalBlackKnights * 2) + (TotalBlackBishop * 3) + (TotalBlackRook * 5) + (TotalBlackQueens * 7);

            int evalSum = 0;


            // Phase weights are knight 2, bishop 3, rook 5 and queen 7, so the full starting set
            // on both sides totals 54. 54*0.5-13=14, and 14/14=1 (larger totals clamp to 1), which
            // the 1 - x flip turns into endgameWeight 0, giving pure middlegame. A total of 40
            // gives 0.5, an even blend. A total of 26 or less gives endgameWeight 1, pure endgame.
            float endgameWeight = ((TotalWhitePieces + TotalBlackPieces) * 0.5f - 13) / 14f;
            // The phase value is clamped to 0..1 before the flip below.
            if (endgameWeight < 0) endgameWeight = 0;
            if (endgameWeight > 1) endgameWeight = 1;
            endgameWeight = 1 - endgameWeight;

            // Middlegame and endgame terms are blended by the phase: with endgameWeight 0.5,
            // material_mg 300 and material_eg 400 give 150 + 200 = 350.
            evalSum += (int)((1 - endgameWeight) * board.material_mg + endgameWeight * board.material_eg);
            evalSum += (int)((1 - endgameWeight) * board.PSQ_mg + endgameWeight * board.PSQ_eg);

            // Fills WB, BB and the mobility totals, which the mobility and king-safety steps below
            // read.
            GatherBoardMetrics(board);

            // calculate mobility
            evalSum += (int)((1 - endgameWeight) * mob_mg + endgameWeight * mob_eg);

            // Each king gets an attack count: its ks_table start, one per zone square the enemy
            // attacks, and extra points per stage. The enemy's attack bytes over the zone are ORed
            // into a kind mask. The count plus ks_status_table[mask >> 3] indexes ks_eval_table,
            // whose value is subtracted for white and added for black.
            if (use_ks)
            {
                int w_king_sq = WhiteKingSQ;
                int b_king_sq = BlackKingSQ;

                int w_king_atk = ks_table[0][w_king_sq];
                int b_king_atk = ks_table[1][b_king_sq];

                int w_attacker_types = 0;
                int b_attacker_types = 0;

                ulong w_king_zone_stage_1 = ks_stage_1[0][w_king_sq];
                ulong b_king_zone_stage_1 = ks_stage_1[1][b_king_sq];
                int s;
                // Stage 1 squares only add the enemy's attacker kinds, not to the count.
                while (w_king_zone_stage_1 > 0)
                {
                    s = FirstOne(w_king_zone_stage_1);
                    w_attacker_types |= BB[s];
                    w_king_zone_stage_1 ^= squareId[s];
                }
                while (b_king_zone_stage_1 > 0)
                {
                    s = FirstOne(b_king_zone_stage_1);
                    b_attacker_types |= WB[s];
                    b_king_zone_stage_1 ^= squareId[s];
                }

                ulong w_king_zone_stage_2 = ks_stage_2[0][w_king_sq];
                ulong b_king_zone_stage_2 = ks_stage_2[1][b_king_sq];
                int stage2Square;
                while (w_king_zone_stage_2 > 0)
                {
                    stage2Square = FirstOne(w_king_zone_stage_2);

                    if (BB[stage2Square] > 0)
                    {
                        w_king_atk++;
                        w_attacker_types |= BB[stage2Square];
                        // A defended zone square adds one more when the king side's own attack
                        // byte there is exactly 129.
                        if (WB[stage2Square] == 129)
                        {
                            w_king_atk++;
                        }
                    }
                    w_king_zone_stage_2 ^= squareId[stage2Square];
                }
                while (b_king_zone_stage_2 > 0)
                {
                    stage2Square = FirstOne(b_king_zone_stage_2);

                    if (WB[stage2Square] > 0)
                    {
                        b_king_atk++;
                        b_attacker_types |= WB[stage2Square];
                        if (BB[stage2Square] == 129)
                        {
                            b_king_atk++;
                        }
                    }
                    b_king_zone_stage_2 ^= squareId[stage2Square];
                }

                // Stage 3 is the row behind the king. A square the enemy attacks adds more when it
                // holds no piece of the king's colour.
                ulong w_king_zone_stage_3 = ks_stage_3[0][w_king_sq];
                ulong b_king_zone_stage_3 = ks_stage_3[1][b_king_sq];
                int stage3Square;
                while (w_king_zone_stage_3 > 0)
                {
                    stage3Square = FirstOne(w_king_zone_stage_3);

                    if (BB[stage3Square] > 0)
                    {
                        w_king_atk++;
                        w_attacker_types |= BB[stage3Square];
                        if (board.GetPieceColor(stage3Square) != PlayerColor.White)
                        {
                            w_king_atk++;
                        }
                        if (WB[stage3Square] == 129)
                        {
                            w_king_atk++;
                        }
                    }
                    w_king_zone_stage_3 ^= squareId[stage3Square];
                }
                while (b_king_zone_stage_3 > 0)
                {
                    stage3Square = FirstOne(b_king_zone_stage_3);

                    if (WB[stage3Square] > 0)
                    {
                        b_king_atk++;
                        b_attacker_types |= WB[stage3Square];
                        if (board.GetPieceColor(stage3Square) != PlayerColor.Black)
                        {
                            b_king_atk++;
                        }
                        if (BB[stage3Square] == 129)
                        {
                            b_king_atk++;
                        }
                    }
                    b_king_zone_stage_3 ^= squareId[stage3Square];
                }

                // The shift drops the three low bits of the OR, leaving an index of 0..31.
                w_king_atk += ks_status_table[w_attacker_types >> 3];
                b_king_atk += ks_status_table[b_attacker_types >> 3];
                // Counts past the table end take its last value. A count of 5 subtracts 18 for
                // white; 40 would subtract 600.
                if (w_king_atk > ks_eval_table.Length-1)
                {
                    evalSum -= ks_eval_table[ks_eval_table.Length-1];
                }
                else
                {
                    evalSum -= ks_eval_table[w_king_atk];
                }
                if (b_king_atk > ks_eval_table.Length-1)
                {
                    evalSum += ks_eval_table[ks_eval_table.Length-1];
                }
                else
                {
                    evalSum += ks_eval_table[b_king_atk];
                }
            }

            #region double pawn
            // Each file with n > 1 pawns of one side costs (int)(pawn value * factor) * (n - 1).
            // The factor is 0.0625 with two or more rooks, 0.25 with one rook, 0.0625 with no rook
            // but a queen, and otherwise 0.375. The last test always holds when reached, so the
            // 0.125 start value is always replaced. With a pawn value of 100 and one rook, three
            // pawns on a file cost 25 * 2 = 50.
            if (use_dp)
            {
                float w_pf = 0.125f;
                if (TotalWhiteRook > 1)
                {
                    w_pf = 0.0625f;
                }
                else if (TotalWhiteRook > 0)
                {
                    w_pf = 0.25f;
                }
                else if (TotalWhiteQueens > 0)
                {
                    w_pf = 0.0625f;
                }
                else if (TotalWhiteRook < 1)
                {
                    w_pf = 0.375f;
                }

                float b_pf = 0.125f;
                if (TotalBlackRook > 1)
                {
                    b_pf = 0.0625f;
                }
                else if (TotalBlackRook > 0)
                {
                    b_pf = 0.25f;
                }
                else if (TotalBlackQueens > 0)
                {
                    b_pf = 0.0625f;
                }
                else if (TotalBlackRook < 1)
                {
                    b_pf = 0.375f;
                }

                int v = 0;
                for (int i = 0; i < 8; i++)
                {
                    ulong o_masked = board.BitBoards[(int)PlayerColor.White][(int)PieceType.Pawn] & file_mask[i];
                    int res = SparseBitcount(o_masked);
                    if (res > 1)
                    {
                        v += (int)(board.Material[(int)PlayerColor.White][(int)PieceType.Pawn] * w_pf) * (res - 1);
                    }
                    ulong t_masked = board.BitBoards[(int)PlayerColor.Black][(int)PieceType.Pawn] & file_mask[i];
                    int res2 = SparseBitcount(t_masked);
                    if (res2 > 1)
                    {
                        // Black's penalty also takes the pawn value from white's material entry.
                        v -= (int)(board.Material[(int)PlayerColor.White][(int)PieceType.Pawn] * b_pf) * (res2 - 1);
                    }
                }
                evalSum -= v;
            }
            #endregion

            // The sum is built from white's view; negating it for black gives the score from the
            // side to move's view, which the negamax callers expect.
            if (board.WhosTurn == PlayerColor.Black)
                evalSum = -evalSum;

            board.Score = evalSum;
        }
        
        #region onebit

        /// <summary>
        /// Rank and file of a 0..63 square: square 27 is rank 3, file 3.
        /// </summary>
        public static int Rank(int sq)
        {
            return sq / 8;
        }

        public static int File(int sq)
        {
            return sq % 8;
        }

        /// <summary>
        /// Index of the lowest set bit, or 64 for an empty set. bb ^ (bb - 1) keeps the lowest set
        /// bit and every bit below it (8 gives 15). The two 32-bit halves are XORed together, and
        /// the top six bits of a 32-bit multiply index lsb_64_table.
        /// </summary>
        public static int FirstOne(ulong bb)
        {
            if (bb == 0UL)
                return 64;
            uint into = (uint)((bb ^ (bb - 1)) >> 32);
            into = into ^ (uint)(bb ^ (bb - 1));
            return lsb_64_table[(into) * 0x78291ACFu >> 26];
        }

        /// <summary>
        /// Index of the highest set bit, found by halving the range at 32, 16 and 8 bits and
        /// finishing with ms1bTable. For example, 1UL &lt;&lt; 32 is above 0xFFFFFFFF, so it shifts
        /// to 1 with result 32, and ms1bTable[1] adds 0. An input of 0 returns 0, the same as 1.
        /// </summary>
        public static int LastOne(ulong bb)
        {
            int result = 0;
            if (bb > 0xFFFFFFFF)
            {
                bb >>= 32;
                result = 32;
            }
            if (bb > 0xFFFF)
            {
                bb >>= 16;
                result += 16;
            }
            if (bb > 0xFF)
            {
                bb >>= 8;
                result += 8;
            }

            return result + ms1bTable[bb];
        }
        #endregion

        #endregion
    }
}
