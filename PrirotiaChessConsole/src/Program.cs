/*
 * Runs the chess engine as a console program that speaks the xboard and UCI protocols and adds its
 * own test and debug commands. A reader thread passes each line of standard input to ProcessInput.
 * ProcessInput changes settings, sets up the shared game, or starts ComputeMove on a background
 * search thread. Main polls every 100 ms, and once Busy is false and bestMove is non-zero it plays
 * and prints that move, then may start PonderMove on a copy of the board to fill ponderings for
 * the next search. Perft, divide, the built-in perft suite, random-game statistics and PGN
 * auditing share the same game board, and Evaluation's static settings and its Stop flag are
 * shared by every thread.
 */
using System;
using System.Threading;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;

using Prirotia.Chess;
using Prirotia.Chess.Constants;
using Common = Prirotia.Chess.Common;

namespace Prirotia.ChessConsole
{
    /// <summary>
    /// All state here is static and is used from up to four threads: the input thread, the search
    /// thread, the ponder thread and the Main loop. Moves and results pass between them through
    /// bestMove, Busy and Evaluation.Stop. A change to one of these must keep the order in which
    /// they are set and read.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Test positions for StartTest, given as FEN strings. Each one is loaded in turn, and its
        /// perft counts are compared with the row of perftNumber at the same index, so the two
        /// lists must stay in the same order.
        /// </summary>
        private static readonly List<String> perftPosition = new List<String> { "4k3/8/8/8/8/8/8/4K2R w K - 0 1", "4k3/8/8/8/8/8/8/R3K3 w Q - 0 1", "4k2r/8/8/8/8/8/8/4K3 w k - 0 1", "r3k3/8/8/8/8/8/8/4K3 w q - 0 1", "4k3/8/8/8/8/8/8/R3K2R w KQ - 0 1", "r3k2r/8/8/8/8/8/8/4K3 w kq - 0 1", "8/8/8/8/8/8/6k1/4K2R w K - 0 1", "8/8/8/8/8/8/1k6/R3K3 w Q - 0 1", "4k2r/6K1/8/8/8/8/8/8 w k - 0 1", "r3k3/1K6/8/8/8/8/8/8 w q - 0 1", "r3k2r/8/8/8/8/8/8/R3K2R w KQkq - 0 1", "r3k2r/8/8/8/8/8/8/1R2K2R w Kkq - 0 1", "r3k2r/8/8/8/8/8/8/2R1K2R w Kkq - 0 1", "r3k2r/8/8/8/8/8/8/R3K1R1 w Qkq - 0 1", "1r2k2r/8/8/8/8/8/8/R3K2R w KQk - 0 1", "2r1k2r/8/8/8/8/8/8/R3K2R w KQk - 0 1", "r3k1r1/8/8/8/8/8/8/R3K2R w KQq - 0 1", "4k3/8/8/8/8/8/8/4K2R b K - 0 1", "4k3/8/8/8/8/8/8/R3K3 b Q - 0 1", "4k2r/8/8/8/8/8/8/4K3 b k - 0 1", "r3k3/8/8/8/8/8/8/4K3 b q - 0 1", "4k3/8/8/8/8/8/8/R3K2R b KQ - 0 1", "r3k2r/8/8/8/8/8/8/4K3 b kq - 0 1", "8/8/8/8/8/8/6k1/4K2R b K - 0 1", "8/8/8/8/8/8/1k6/R3K3 b Q - 0 1", "4k2r/6K1/8/8/8/8/8/8 b k - 0 1", "r3k3/1K6/8/8/8/8/8/8 b q - 0 1", "r3k2r/8/8/8/8/8/8/R3K2R b KQkq - 0 1", "r3k2r/8/8/8/8/8/8/1R2K2R b Kkq - 0 1", "r3k2r/8/8/8/8/8/8/2R1K2R b Kkq - 0 1", "r3k2r/8/8/8/8/8/8/R3K1R1 b Qkq - 0 1", "1r2k2r/8/8/8/8/8/8/R3K2R b KQk - 0 1", "2r1k2r/8/8/8/8/8/8/R3K2R b KQk - 0 1", "r3k1r1/8/8/8/8/8/8/R3K2R b KQq - 0 1", "8/1n4N1/2k5/8/8/5K2/1N4n1/8 w - - 0 1", "8/1k6/8/5N2/8/4n3/8/2K5 w - - 0 1", "8/8/4k3/3Nn3/3nN3/4K3/8/8 w - - 0 1", "K7/8/2n5/1n6/8/8/8/k6N w - - 0 1", "k7/8/2N5/1N6/8/8/8/K6n w - - 0 1", "8/1n4N1/2k5/8/8/5K2/1N4n1/8 b - - 0 1", "8/1k6/8/5N2/8/4n3/8/2K5 b - - 0 1", "8/8/3K4/3Nn3/3nN3/4k3/8/8 b - - 0 1", "K7/8/2n5/1n6/8/8/8/k6N b - - 0 1", "k7/8/2N5/1N6/8/8/8/K6n b - - 0 1", "B6b/8/8/8/2K5/4k3/8/b6B w - - 0 1", "8/8/1B6/7b/7k/8/2B1b3/7K w - - 0 1", "k7/B7/1B6/1B6/8/8/8/K6b w - - 0 1", "K7/b7/1b6/1b6/8/8/8/k6B w - - 0 1", "B6b/8/8/8/2K5/5k2/8/b6B b - - 0 1", "8/8/1B6/7b/7k/8/2B1b3/7K b - - 0 1", "k7/B7/1B6/1B6/8/8/8/K6b b - - 0 1", "K7/b7/1b6/1b6/8/8/8/k6B b - - 0 1", "7k/RR6/8/8/8/8/rr6/7K w - - 0 1", "R6r/8/8/2K5/5k2/8/8/r6R w - - 0 1", "7k/RR6/8/8/8/8/rr6/7K b - - 0 1", "R6r/8/8/2K5/5k2/8/8/r6R b - - 0 1", "6kq/8/8/8/8/8/8/7K w - - 0 1", "6KQ/8/8/8/8/8/8/7k b - - 0 1", "K7/8/8/3Q4/4q3/8/8/7k w - - 0 1", "6qk/8/8/8/8/8/8/7K b - - 0 1", "6KQ/8/8/8/8/8/8/7k b - - 0 1", "K7/8/8/3Q4/4q3/8/8/7k b - - 0 1", "8/8/8/8/8/K7/P7/k7 w - - 0 1", "8/8/8/8/8/7K/7P/7k w - - 0 1", "K7/p7/k7/8/8/8/8/8 w - - 0 1", "7K/7p/7k/8/8/8/8/8 w - - 0 1", "8/2k1p3/3pP3/3P2K1/8/8/8/8 w - - 0 1", "8/8/8/8/8/K7/P7/k7 b - - 0 1", "8/8/8/8/8/7K/7P/7k b - - 0 1", "K7/p7/k7/8/8/8/8/8 b - - 0 1", "7K/7p/7k/8/8/8/8/8 b - - 0 1", "8/2k1p3/3pP3/3P2K1/8/8/8/8 b - - 0 1", "8/8/8/8/8/4k3/4P3/4K3 w - - 0 1", "4k3/4p3/4K3/8/8/8/8/8 b - - 0 1", "8/8/7k/7p/7P/7K/8/8 w - - 0 1", "8/8/k7/p7/P7/K7/8/8 w - - 0 1", "8/8/3k4/3p4/3P4/3K4/8/8 w - - 0 1", "8/3k4/3p4/8/3P4/3K4/8/8 w - - 0 1", "8/8/3k4/3p4/8/3P4/3K4/8 w - - 0 1", "k7/8/3p4/8/3P4/8/8/7K w - - 0 1", "8/8/7k/7p/7P/7K/8/8 b - - 0 1", "8/8/k7/p7/P7/K7/8/8 b - - 0 1", "8/8/3k4/3p4/3P4/3K4/8/8 b - - 0 1", "8/3k4/3p4/8/3P4/3K4/8/8 b - - 0 1", "8/8/3k4/3p4/8/3P4/3K4/8 b - - 0 1", "k7/8/3p4/8/3P4/8/8/7K b - - 0 1", "7k/3p4/8/8/3P4/8/8/K7 w - - 0 1", "7k/8/8/3p4/8/8/3P4/K7 w - - 0 1", "k7/8/8/7p/6P1/8/8/K7 w - - 0 1", "k7/8/7p/8/8/6P1/8/K7 w - - 0 1", "k7/8/8/6p1/7P/8/8/K7 w - - 0 1", "k7/8/6p1/8/8/7P/8/K7 w - - 0 1", "k7/8/8/3p4/4p3/8/8/7K w - - 0 1", "k7/8/3p4/8/8/4P3/8/7K w - - 0 1", "7k/3p4/8/8/3P4/8/8/K7 b - - 0 1", "7k/8/8/3p4/8/8/3P4/K7 b - - 0 1", "k7/8/8/7p/6P1/8/8/K7 b - - 0 1", "k7/8/7p/8/8/6P1/8/K7 b - - 0 1", "k7/8/8/6p1/7P/8/8/K7 b - - 0 1", "k7/8/6p1/8/8/7P/8/K7 b - - 0 1", "k7/8/8/3p4/4p3/8/8/7K b - - 0 1", "k7/8/3p4/8/8/4P3/8/7K b - - 0 1", "7k/8/8/p7/1P6/8/8/7K w - - 0 1 ", "7k/8/p7/8/8/1P6/8/7K w - - 0 1", "7k/8/8/1p6/P7/8/8/7K w - - 0 1", "7k/8/1p6/8/8/P7/8/7K w - - 0 1", "k7/7p/8/8/8/8/6P1/K7 w - - 0 1", "k7/6p1/8/8/8/8/7P/K7 w - - 0 1 ", "3k4/3pp3/8/8/8/8/3PP3/3K4 w - - 0 1", "7k/8/8/p7/1P6/8/8/7K b - - 0 1", "7k/8/p7/8/8/1P6/8/7K b - - 0 1", "7k/8/8/1p6/P7/8/8/7K b - - 0 1", "7k/8/1p6/8/8/P7/8/7K b - - 0 1", "k7/7p/8/8/8/8/6P1/K7 b - - 0 1", "k7/6p1/8/8/8/8/7P/K7 b - - 0 1", "3k4/3pp3/8/8/8/8/3PP3/3K4 b - - 0 1", "8/Pk6/8/8/8/8/6Kp/8 w - - 0 1", "n1n5/1Pk5/8/8/8/8/5Kp1/5N1N w - - 0 1", "8/PPPk4/8/8/8/8/4Kppp/8 w - - 0 1", "n1n5/PPPk4/8/8/8/8/4Kppp/5N1N w - - 0 1", "8/Pk6/8/8/8/8/6Kp/8 b - - 0 1", "n1n5/1Pk5/8/8/8/8/5Kp1/5N1N b - - 0 1", "8/PPPk4/8/8/8/8/4Kppp/8 b - - 0 1", "n1n5/PPPk4/8/8/8/8/4Kppp/5N1N b - - 0 1", "rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1", "r3k2r/p1ppqpb1/bn2pnp1/3PN3/1p2P3/2N2Q1p/PPPBBPPP/R3K2R w KQkq - 0 1" };
        /// <summary>
        /// Expected counts for the positions in perftPosition, matched by index. Entry y of a row
        /// is the number of move sequences of y + 1 plies, so entry 0 is the number of legal first
        /// moves. StartTest compares entry y with perftArray[max - y - 1]. Each row holds six
        /// entries, so the suite can check up to six plies.
        /// </summary>
        private static readonly List<UInt64[]> perftNumber = new List<UInt64[]> { 
            new UInt64[] { 15, 66, 1197, 7059, 133987, 764643}, new UInt64[] { 16, 71, 1287, 7626, 145232, 846648}, 
            new UInt64[] { 5, 75, 459, 8290, 47635, 899442 }, new UInt64[] { 5, 80, 493, 8897, 52710, 1001523}, 
            new UInt64[] { 26, 112, 3189, 17945, 532933, 2788982}, new UInt64[] { 5, 130, 782, 22180, 118882, 3517770 }, 
            new UInt64[] { 12, 38, 564, 2219, 37735, 185867}, new UInt64[] { 15, 65, 1018, 4573, 80619, 413018 }, 
            new UInt64[] { 3, 32, 134, 2073, 10485, 179869 }, new UInt64[] { 4, 49, 243, 3991, 20780, 367724 }, 
            new UInt64[] { 26, 568, 13744, 314346, 7594526, 179862938}, new UInt64[] { 25, 567, 14095, 328965, 8153719, 195629489}, 
            new UInt64[] { 25, 548, 13502, 312835, 7736373, 184411439}, new UInt64[] { 25, 547, 13579, 316214, 7878456, 189224276}, 
            new UInt64[] { 26, 583, 14252, 334705, 8198901, 198328929}, new UInt64[] { 25, 560, 13592, 317324, 7710115, 185959088}, 
            new UInt64[] { 25, 560, 13607, 320792, 7848606, 190755813}, new UInt64[] { 5, 75, 459, 8290, 47635, 899442 }, 
            new UInt64[] { 5, 80, 493, 8897, 52710, 1001523 }, new UInt64[] { 15, 66, 1197, 7059, 133987, 764643 }, 
            new UInt64[] { 16, 71, 1287, 7626, 145232, 846648 }, new UInt64[] { 5, 130, 782, 22180, 118882, 3517770 }, 
            new UInt64[] { 26, 112, 3189, 17945, 532933, 2788982 }, new UInt64[] { 3, 32, 134, 2073, 10485, 179869 }, 
            new UInt64[] { 4, 49, 243, 3991, 20780, 367724 }, new UInt64[] { 12, 38, 564, 2219, 37735, 185867 }, 
            new UInt64[] { 15, 65, 1018, 4573, 80619, 413018 }, new UInt64[] { 26, 568, 13744, 314346, 7594526, 179862938}, 
            new UInt64[] { 26, 583, 14252, 334705, 8198901, 198328929 }, new UInt64[] { 25, 560, 13592, 317324, 7710115, 185959088}, 
            new UInt64[] { 25, 560, 13607, 320792, 7848606, 190755813 }, new UInt64[] { 25, 567, 14095, 328965, 8153719, 195629489}, 
            new UInt64[] { 25, 548, 13502, 312835, 7736373, 184411439 }, new UInt64[] { 25, 547, 13579, 316214, 7878456, 189224276}, 
            new UInt64[] { 14, 195, 2760, 38675, 570726, 8107539}, new UInt64[] { 11, 156, 1636, 20534, 223507, 2594412 }, 
            new UInt64[] { 19, 289, 4442, 73584, 1198299, 19870403}, new UInt64[] { 3, 51, 345, 5301, 38348, 588695 }, 
            new UInt64[] { 17, 54, 835, 5910, 92250, 688780 }, new UInt64[] { 15, 193, 2816, 40039, 582642, 8503277}, 
            new UInt64[] { 16, 180, 2290, 24640, 288141, 3147566 }, new UInt64[] { 4, 68, 1118, 16199, 281190, 4405103}, 
            new UInt64[] { 17, 54, 835, 5910, 92250, 688780 }, new UInt64[] { 3, 51, 345, 5301, 38348, 588695 }, 
            new UInt64[] { 17, 278, 4607, 76778, 1320507, 22823890}, new UInt64[] { 21, 316, 5744, 93338, 1713368, 28861171}, 
            new UInt64[] { 21, 144, 3242, 32955, 787524, 7881673 }, new UInt64[] { 7, 143, 1416, 31787, 310862, 7382896}, 
            new UInt64[] { 6, 106, 1829, 31151, 530585, 9250746 }, new UInt64[] { 17, 309, 5133, 93603, 1591064, 29027891}, 
            new UInt64[] { 7, 143, 1416, 31787, 310862, 7382896 }, new UInt64[] { 21, 144, 3242, 32955, 787524, 7881673}, 
            new UInt64[] { 19, 275, 5300, 104342, 2161211, 44956585}, new UInt64[] { 36, 1027, 29215, 771461, 20506480, 525169084}, 
            new UInt64[] { 19, 275, 5300, 104342, 2161211, 44956585 }, new UInt64[] { 36, 1027, 29227, 771368, 20521342, 524966748}, 
            new UInt64[] { 2, 36, 143, 3637, 14893, 391507}, new UInt64[] { 2, 36, 143, 3637, 14893, 391507}, 
            new UInt64[] { 6, 35, 495, 8349, 166741, 3370175}, new UInt64[] { 22, 43, 1015, 4167, 105749, 419369}, 
            new UInt64[] { 2, 36, 143, 3637, 14893, 391507}, new UInt64[] { 6, 35, 495, 8349, 166741, 3370175}, 
            new UInt64[] { 3, 7, 43, 199, 1347, 6249}, new UInt64[] { 3, 7, 43, 199, 1347, 6249}, 
            new UInt64[] { 1, 3, 12, 80, 342, 2343}, new UInt64[] { 1, 3, 12, 80, 342, 2343}, 
            new UInt64[] { 7, 35, 210, 1091, 7028, 34834}, new UInt64[] { 1, 3, 12, 80, 342, 2343}, 
            new UInt64[] { 1, 3, 12, 80, 342, 2343}, new UInt64[] { 3, 7, 43, 199, 1347, 6249 }, 
            new UInt64[] { 3, 7, 43, 199, 1347, 6249 }, new UInt64[] { 5, 35, 182, 1091, 5408, 34822}, 
            new UInt64[] { 2, 8, 44, 282, 1814, 11848 }, new UInt64[] { 2, 8, 44, 282, 1814, 11848 }, 
            new UInt64[] { 3, 9, 57, 360, 1969, 10724 }, new UInt64[] { 3, 9, 57, 360, 1969, 10724}, 
            new UInt64[] { 5, 25, 180, 1294, 8296, 53138}, new UInt64[] { 8, 61, 483, 3213, 23599, 157093}, 
            new UInt64[] { 8, 61, 411, 3213, 21637, 158065}, new UInt64[] { 4, 15, 90, 534, 3450, 20960}, 
            new UInt64[] { 3, 9, 57, 360, 1969, 10724 }, new UInt64[] { 3, 9, 57, 360, 1969, 10724}, 
            new UInt64[] { 5, 25, 180, 1294, 8296, 53138 }, new UInt64[] { 8, 61, 411, 3213, 21637, 158065}, 
            new UInt64[] { 8, 61, 483, 3213, 23599, 157093}, new UInt64[] { 4, 15, 89, 537, 3309, 21104}, 
            new UInt64[] { 4, 19, 117, 720, 4661, 32191 }, new UInt64[] { 5, 19, 116, 716, 4786, 30980}, 
            new UInt64[] { 5, 22, 139, 877, 6112, 41874 }, new UInt64[] { 4, 16, 101, 637, 4354, 29679}, 
            new UInt64[] { 5, 22, 139, 877, 6112, 41874}, new UInt64[] { 4, 16, 101, 637, 4354, 29679}, 
            new UInt64[] { 3, 15, 84, 573, 3013, 22886}, new UInt64[] { 4, 16, 101, 637, 4271, 28662}, 
            new UInt64[] { 5, 19, 117, 720, 5014, 32167}, new UInt64[] { 4, 19, 117, 712, 4658, 30749}, 
            new UInt64[] { 5, 22, 139, 877, 6112, 41874}, new UInt64[] { 4, 16, 101, 637, 4354, 29679}, 
            new UInt64[] { 5, 22, 139, 877, 6112, 41874}, new UInt64[] { 4, 16, 101, 637, 4354, 29679}, 
            new UInt64[] { 5, 15, 102, 569, 4337, 22579}, new UInt64[] { 4, 16, 101, 637, 4271, 28662}, 
            new UInt64[] { 5, 22, 139, 877, 6112, 41874}, new UInt64[] { 4, 16, 101, 637, 4354, 29679}, 
            new UInt64[] { 5, 22, 139, 877, 6112, 41874}, new UInt64[] { 4, 16, 101, 637, 4354, 29679}, 
            new UInt64[] { 5, 25, 161, 1035, 7574, 55338}, new UInt64[] { 5, 25, 161, 1035, 7574, 55338}, 
            new UInt64[] { 7, 49, 378, 2902, 24122, 199002}, new UInt64[] { 5, 22, 139, 877, 6112, 41874}, 
            new UInt64[] { 4, 16, 101, 637, 4354, 29679}, new UInt64[] { 5, 22, 139, 877, 6112, 41874}, 
            new UInt64[] { 4, 16, 101, 637, 4354, 29679}, new UInt64[] { 5, 25, 161, 1035, 7574, 55338}, 
            new UInt64[] { 5, 25, 161, 1035, 7574, 55338}, new UInt64[] { 7, 49, 378, 2902, 24122, 199002}, 
            new UInt64[] { 11, 97, 887, 8048, 90606, 1030499}, new UInt64[] { 24, 421, 7421, 124608, 2193768, 37665329}, 
            new UInt64[] { 18, 270, 4699, 79355, 1533145, 28859283}, new UInt64[] { 24, 496, 9483, 182838, 3605103, 71179139}, 
            new UInt64[] { 11, 97, 887, 8048, 90606, 1030499}, new UInt64[] { 24, 421, 7421, 124608, 2193768, 37665329}, 
            new UInt64[] { 18, 270, 4699, 79355, 1533145, 28859283}, new UInt64[] { 24, 496, 9483, 182838, 3605103, 71179139}, 
            new UInt64[] { 20, 400, 8902, 197281, 4865609, 119060324}, new UInt64[] { 48, 2039, 97862, 4085603, 193690690, 8031647685} };

        /// <summary>
        /// Packed move that the book or the search chose: from square in bits 0-5, to square in
        /// bits 6-11, promotion piece type in bits 18-20. Zero means no move. ComputeMove writes it
        /// on the search thread, and the Main loop plays it and clears it.
        /// </summary>
        private static UInt32 bestMove = 0;
        /// <summary>
        /// Set together with Evaluation.MaxSearchDepth by "sd", "go depth" and "go infinite", so
        /// the two hold the same limit.
        /// </summary>
        private static int PlyDepthSearched = 5;

        /// <summary>
        /// Search results keyed by a position's PieceZob hash. PonderMove stores one entry for each
        /// position the opponent can reach with one reply, and replaces it on each deeper pass.
        /// ComputeMove passes the entry for the current position to AlphaBetaRoot, or passes null
        /// when there is none.
        /// </summary>
        public static Dictionary<ulong, PonderEntry> ponderings = new Dictionary<ulong, PonderEntry>();

        /// <summary>
        /// The game being played; "new" and "ucinewgame" replace it. Its GameBoard is the board
        /// that every command, search, perft run and test acts on.
        /// </summary>
        private static Game game;
        /// <summary>
        /// True from the moment StartThinking launches a search until ComputeMove ends. The Main
        /// loop reads bestMove only while this is false, and usermove stops and joins the search
        /// thread while it is true.
        /// </summary>
        private static bool Busy;
        /// <summary>
        /// Thread that runs ComputeMove. It is kept so that usermove can join it after asking it to
        /// stop.
        /// </summary>
        private static Thread thinkingThread;
        /// <summary>
        /// Thread that runs PonderMove. It is kept so that StartThinking can stop it and wait for
        /// it before a new search begins.
        /// </summary>
        private static Thread ponderThread;

        /// <summary>
        /// Counters for one level of a perft tree: the moves made at that level, and how many of
        /// them gave check or mate, captured, promoted, captured en passant, or castled.
        /// </summary>
        public struct PerftRecord
        {
            public UInt64 nodes;
            public UInt64 checks;
            public UInt64 mates;
            public UInt64 captures;
            public UInt64 promotions;
            public UInt64 ep;
            public UInt64 castles;
        }
        /// <summary>
        /// Indexed by the number of plies still to go below a level, which is GetPerft's ply
        /// argument, so index 0 is the leaf level. A run at depth d fills entries 0 to d, and a
        /// position at the top with no legal move adds one mate to entry d + 1. Twelve entries
        /// therefore allow depth 10, which is the command "perft 11".
        /// </summary>
        private static PerftRecord[] perftArray = new PerftRecord[12];
        /// <summary>
        /// in_check[ply] tells GetPerft whether the side to move at that level is in check, which
        /// decides the generator it uses. Each caller sets the flag for the next level right after
        /// making a move and before it recurses.
        /// </summary>
        private static bool[] in_check = new bool[64];

        /// <summary>
        /// The fixed seed 1 makes rgstat play the same random games each time the program starts.
        /// The generator is shared, so a second rgstat in the same run continues the sequence
        /// instead of repeating the first games.
        /// </summary>
        private static Random rand = new Random(1);

        /// <summary>
        /// When true, the Main loop starts PonderMove on a copy of the board after each move it
        /// plays. It is set by "hard", by the "Ponder" options, and cleared by "easy".
        /// </summary>
        private static bool PonderingEnabled = false;
        /// <summary>
        /// Cleared by "quit" or by the end of input. This ends both the input loop and the Main
        /// polling loop.
        /// </summary>
        private static bool running = true;
        /// <summary>
        /// Chooses between xboard output, "move" with '=' before a promotion letter, and UCI
        /// output, "bestmove" in lower case. The "uci" and "xboard" commands switch it.
        /// </summary>
        private static bool xboard_mode = true;
        /// <summary>
        /// When true, ComputeMove asks the opening book for a move while the game history holds
        /// fewer than 25 moves.
        /// </summary>
        private static bool OpeningBookEnabled = false;
        /// <summary>
        /// Copied into the board's egtb flag at the start of every search, so a change takes effect
        /// at the next search.
        /// </summary>
        private static bool EGTBEnabled = false;
        /// <summary>
        /// Maps files a to h to 1 to 8, the numbering that ConvertSANtoCoordinates compares with
        /// (square index % 8) + 1.
        /// </summary>
        private static Dictionary<string, int> fileToInt = new Dictionary<string, int> { { "a", 1 }, { "b", 2 }, { "c", 3 }, { "d", 4 }, { "e", 5 }, { "f", 6 }, { "g", 7 }, { "h", 8 } };

        //analysis mode stuff
        private static bool AnalyzeMode = false;
        /// <summary>
        /// The Main loop plays a finished search's move only while this is false. StartThinking
        /// sets it to false before each search.
        /// </summary>
        private static bool analyze = false;

        /// <summary>
        /// Restarted by StartThinking and stopped when the Main loop sends the move. The "."
        /// command reports Evaluation.moveTimer, which is a different timer.
        /// </summary>
        private static System.Diagnostics.Stopwatch moveTimer = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// Set by "force" and cleared by "go". While it is set, usermove plays the opponent's move
        /// without starting a search for a reply.
        /// </summary>
        private static bool forceMode;
        /// <summary>
        /// Only the length of this array is used. Its 16384 bytes size both the standard input
        /// stream and the StreamReader that Main installs on it, so long command lines, such as a
        /// position with a long move list, go through one large buffer.
        /// </summary>
        static private byte[] inputBuffer = new byte[16384];


        /// <summary>
        /// Thread that runs InputThread. It is not marked as a background thread and ends when
        /// running is cleared.
        /// </summary>
        private static Thread inputThread;
        

        #region PonderMove

        /// <summary>
        /// Runs on ponderThread with its own copy of the board after the engine's move, so the
        /// opponent is to move. For each depth from 2 to 62 it makes every opponent reply, searches
        /// the resulting position to that depth starting from the previous pass's entry, and saves
        /// the result in ponderings under that position's hash. When the opponent then plays one of
        /// those replies, ComputeMove finds the entry for the new position. Evaluation.Stop, which
        /// StartThinking sets, ends both loops.
        /// </summary>
        private static void PonderMove(object board)
        {
            // The ponder searches are for positions that may never occur, so thinking output is
            // turned off for the whole run. The caller's setting is restored at the end.
            bool showThinking = Evaluation.ShowThinking;
            Evaluation.ShowThinking = false;

            Board b = (Board)board;

            // Deepens one ply per pass over all replies: every reply gets a depth-2 result before
            // any reply gets depth 3, so a result exists for each reply even if pondering stops
            // early. The bound i < 63 caps the depth at 62.
            for (int i = 2; i < 63; i++)
            {
                // InitMoves opens a move list for the current position, GetNextMove returns its
                // moves one at a time and 0 when it is empty, and DoneMoves closes it. Every move
                // loop in this file uses these calls in this order.
                b.InitMoves();
                uint m = b.GetNextMove();

                while (m > 0)
                {
                    // The packed move is split for MakeMoveAI. For example, from 52 to 36 packs as
                    // 52 + 36 * 64 = 2356; 2356 & 0x3f gives 52 back, and (2356 >> 6) & 0x3f gives
                    // 36. Bits 18-20 carry the promotion type.
                    b.MakeMoveAI((byte)(m & 0x3f), (byte)((m >> 6) & 0x3f), (byte)((m >> 18) & 0x7));
                    // A reply that leaves its own king attacked is not a move the opponent can
                    // make, and the search from it could take the king.
                    if (!b.TheirKingIsInCheck())
                    {
                        // The entry from the previous, shallower pass, if there is one, is handed
                        // to the search for this position. On the first pass, or for a position
                        // with no entry, it stays null.
                        PonderEntry prevEntry = null;
                        if (ponderings.ContainsKey(b.PieceZob))
                        {
                            prevEntry = ponderings[b.PieceZob];
                        }

                        // Searches the position after the reply to depth i. The search runs for
                        // the opponent's expected position, not for the current game board.
                        UInt32 move = Evaluation.AlphaBetaRoot(b, prevEntry, i);

                        // The new entry records the depth reached, the best move, and the
                        // principal line in Evaluation.lastLine and lastLineLength as they stand
                        // right after this search. It replaces any shallower entry for the same
                        // key.
                        PonderEntry nextEntry = new PonderEntry();
                        nextEntry.ply = i;
                        nextEntry.bestMove = move;
                        nextEntry.bestLine = Evaluation.lastLine;
                        nextEntry.bestLineLength = Evaluation.lastLineLength;

                        ponderings[b.PieceZob] = nextEntry;
                    }


                    // The reply is taken back before Stop is tested, so the board copy is back in
                    // its position before the reply however the loops end.
                    b.UnmakeMoveAI((byte)(m & 0x3f), (byte)((m >> 6) & 0x3f));

                    if (Evaluation.Stop)
                    {
                        break;
                    }

                    m = b.GetNextMove();
                }
                if (Evaluation.Stop)
                {
                    break;
                }
                b.DoneMoves();
            }

            // Restores the thinking-output setting that was saved at the start.
            Evaluation.ShowThinking = showThinking;
        }

        #endregion

        #region ComputeMove

        /// <summary>
        /// Runs on thinkingThread. It counts a move against the time control of the side to move,
        /// lets the opening book pick a move in the opening, and otherwise runs AlphaBetaRoot to
        /// the maximum depth with any ponder entry for the position. The result is left in
        /// bestMove, and clearing Busy signals the Main loop to play it.
        /// </summary>
        private static void ComputeMove()
        {
            System.Diagnostics.Stopwatch t = new System.Diagnostics.Stopwatch();
            t.Start();


            // Each side has its own counter of moves left in the control. With
            // MovesPerControlWhite at 40 and one move remaining, the counter drops to 0 and is
            // reset to 40, which starts the next control. usermove keeps the same counters for the
            // opponent's moves.
            if (game.GameBoard.WhosTurn == Common.PlayerColor.White)
            {
                Evaluation.MovesRemainingPerControlWhite--;
                if (Evaluation.MovesRemainingPerControlWhite < 1)
                {
                    Evaluation.MovesRemainingPerControlWhite = Evaluation.MovesPerControlWhite;
                }
            }
            else
            {
                Evaluation.MovesRemainingPerControlBlack--;
                if (Evaluation.MovesRemainingPerControlBlack < 1)
                {
                    Evaluation.MovesRemainingPerControlBlack = Evaluation.MovesPerControlBlack;
                }
            }


            Board b = game.GameBoard;
            // The book is asked only while the game history holds fewer than 25 moves. GetMove
            // writes into bestMove by reference. If bestMove is still 0 afterwards, the search
            // below runs.
            if (OpeningBookEnabled && game.MoveHistory.Count < 25)
            {
                OpeningBook.GetMove(b.PieceZob, ref bestMove, 1.0f);
            }
            // Copied at every search so that an EGTB option changed between moves is used by the
            // next search.
            b.egtb = EGTBEnabled;

            // bestMove is unsigned, so "< 1" means it is 0: neither the book nor an earlier step
            // chose a move. StartThinking zeroes it before this thread starts.
            if (bestMove < 1)
            {
                // The position's hash selects the ponder entry, if there is one, so work done
                // while the opponent was thinking is reused for the position that actually
                // occurred.
                ulong zob = b.PieceZob;
                if (ponderings.ContainsKey(zob))
                {
                    bestMove = Evaluation.AlphaBetaRoot(b, ponderings[zob], Evaluation.MaxSearchDepth);
                }
                else
                {
                    bestMove = Evaluation.AlphaBetaRoot(b, null, Evaluation.MaxSearchDepth);
                }
            }
            if (bestMove < 0)
            {
                Console.WriteLine("Awardment Unlocked - Your totally messing with the AI's head");
            }
            t.Stop();
            // Busy is cleared only after bestMove has been written, because the Main loop treats
            // Busy being false as the sign that bestMove is final.
            Busy = false;
        }

        #endregion

        #region InputThread

        /// <summary>
        /// This reads stdin lines until "quit" clears running. ReadLine returns null at end of
        /// input, which ends the program as "quit" does.
        /// </summary>
        private static void InputThread()
        {
            // ProcessInput runs on this thread, so commands are handled strictly one after
            // another. A long command such as perft, divide, test, rgstat or audit blocks the
            // reading of later lines, including "stop", until it finishes.
            while (running)
            {
                ProcessInput(Console.ReadLine());
            }
        }

        #endregion

        #region Divide

        /// <summary>
        /// Prints, for each legal root move, the number of leaf positions ply more plies below it,
        /// then the number of root moves and the total. ply is the command's depth minus one. For
        /// example, "divide 2" gives ply 1, and each root move's replies are counted by GetPerft(b,
        /// 0) into perftArray[0]; "divide 1" prints 1 for every move.
        /// </summary>
        private static void Divide(int ply)
        {
            // Uses the game board directly. Every move made here is taken back, so the board ends
            // in the position it started in.
            Board b = game.GameBoard;
            // in_check[ply] is the root's flag; each root move sets in_check[ply - 1] for the
            // position after it, which GetPerft reads.
            in_check[ply] = b.MyKingIsInCheck();

            b.InitMoves();

            int numMoves = 0;
            ulong totalLeafs = 0;

            uint m;
            // When the root side is in check, only the evasion generator is used, and its moves
            // are kept without the test for an attacked king that is made after each move.
            if (in_check[ply])
            {
                m = b.GetNextEvasionAll();
            }
            else
            {
                m = b.GetNextMoveAll();
            }

            while (m > 0)
            {
                // As in GetPerft, a root move that leaves the mover's own king attacked is skipped.
                b.MakeMoveAI((byte)(m & 0x3f), (byte)((m >> 6) & 0x3f), (byte)((m >> 18) & 0x7));
                // The squares are kept because they are needed after the move is made, for
                // printing and for taking the move back with UnmakeMoveAI.
                uint fr = (m & 0x3f);
                uint to = ((m >> 6) & 0x3f);
                if (in_check[ply] || !b.TheirKingIsInCheck())
                {
                    numMoves++;

                    // The counters are cleared for each root move, so perftArray[0] after GetPerft
                    // holds only that move's leaf count; at depth 1 the move is its own leaf.
                    perftArray = new PerftRecord[12];
                    for (int x = 0; x < 12; x++)
                    {
                        perftArray[x].nodes = 0;
                        perftArray[x].checks = 0;
                        perftArray[x].mates = 0;
                        perftArray[x].captures = 0;
                        perftArray[x].promotions = 0;
                        perftArray[x].ep = 0;
                        perftArray[x].castles = 0;
                    }

                    // Starts at 1 because at ply 0 the root move itself is the only leaf below it.
                    ulong pn = 1;
                    if (ply > 0)
                    {
                        // The check flag for the position after the root move is set before
                        // GetPerft is called, because GetPerft reads in_check[ply - 1] to choose
                        // its generator.
                        in_check[ply - 1] = b.MyKingIsInCheck();
                        GetPerft(b, ply - 1);
                        pn = perftArray[0].nodes;
                    }

                    // A Move is built from the two squares only so that they can be printed as
                    // "from -> to" with their ToString forms.
                    Move mv = new Move(Util.Square(fr), Util.Square(to));

                    Console.WriteLine("{0} -> {1} : {2}", mv.From.ToString(), mv.To.ToString(), pn);

                    // The total adds the leaf counts of all root moves, so it equals the leaf
                    // figure that perft gives for the same depth.
                    totalLeafs += pn;
                }

                // The move is taken back with the same squares it was made with, before the next
                // move is fetched from the list that is still open.
                b.UnmakeMoveAI((byte)fr, (byte)to);

                if (in_check[ply])
                {
                    m = b.GetNextEvasionAll();
                }
                else
                {
                    m = b.GetNextMoveAll();
                }
            }

            // Closes the root move list that InitMoves opened, after the last move has been taken
            // back.
            b.DoneMoves();

            Console.WriteLine("{0} moves available", numMoves);
            Console.WriteLine("Total: {0}", totalLeafs);
        }

        #endregion

        #region GetPerft

        /// <summary>
        /// Counts a perft tree recursively. ply is the number of plies still to go below this
        /// level. Each legal move here adds to perftArray[ply], with its kind tallied, and the
        /// function recurses while ply &gt; 0. When no move here is legal, one mate is added to
        /// perftArray[ply + 1], the level of the move that led here, whether or not the side to
        /// move is in check.
        /// </summary>
        private static void GetPerft(Board b, int ply)
        {
            ulong nodes = 0;
            // hasMoves stays false only if no generated move survives the legality test, which
            // marks a position with no legal move.
            bool hasMoves = false;

            b.InitMoves();
            uint m;
            if (in_check[ply])
            {
                m = b.GetNextEvasionAll();
            }
            else
            {
                m = b.GetNextMoveAll();
            }

            while (m > 0)
            {
                b.MakeMoveAI((byte)(m & 0x3f), (byte)((m >> 6) & 0x3f), (byte)((m >> 18) & 0x7));

                // When the side to move was in check, evasions are accepted as they come.
                // Otherwise a move counts only if the mover's king is not attacked once it has
                // been made.
                if (in_check[ply] || !b.TheirKingIsInCheck())
                {
                    hasMoves = true;
                    // The child's check flag is set before the recursive call below, which reads
                    // in_check[ply - 1] to choose between evasions and all moves.
                    if (ply > 0)
                    {
                        in_check[ply - 1] = b.MyKingIsInCheck();
                    }
                    nodes++;
                    // LastMoveType and CapturedPieceType describe only the move just made, so they
                    // are read here, before the recursive call makes and takes back further moves.
                    if (b.LastMoveType == MoveTypeAI.Castle)
                    {
                        perftArray[ply].castles++;
                    }

                    if (b.LastMoveType == MoveTypeAI.Promotion)
                    {
                        perftArray[ply].promotions++;
                    }

                    if (b.LastMoveType == MoveTypeAI.EnPassant)
                    {
                        perftArray[ply].ep++;
                    }

                    if (b.CapturedPieceType != Common.PieceType.None)
                    {
                        perftArray[ply].captures++;
                    }

                    // A move that leaves the side to move in check is counted as a check at this
                    // level, and as a mate when that side has no legal move.
                    if (b.MyKingIsInCheck())
                    {
                        // After the move, the side to move is the opponent, so MyKingIsInCheck
                        // means the move gave check.
                        perftArray[ply].checks++;
                        // At the leaf level there is no recursive call to find that the position
                        // has no moves, so HasAMove is asked directly. Above the leaves, the child
                        // call's hasMoves test counts the mate into this level instead, so a
                        // position is not counted twice.
                        if (ply == 0 && !b.HasAMove())
                        {
                            perftArray[ply].mates++;
                        }
                    }

                    if (ply > 0)
                    {
                        GetPerft(b, ply - 1);
                    }
                }

                // Takes the move back before the next one is fetched, so every move in the list is
                // made from the same position.
                b.UnmakeMoveAI((byte)(m & 0x3f), (byte)(m >> 6 & 0x3f));

                if (in_check[ply])
                {
                    m = b.GetNextEvasionAll();
                }
                else
                {
                    m = b.GetNextMoveAll();
                }
            }

            b.DoneMoves();
            // This position has no legal move. It is counted against the level of the move that
            // reached it, so "perft 1" in a position with no legal moves adds a mate to
            // perftArray[1].
            if (!hasMoves)
            {
                perftArray[ply + 1].mates++;
            }
            // Adds rather than assigns, because GetPerft runs once at this ply for each move one
            // level up, and each call contributes its share. For example, with 20 root moves,
            // perftArray[0] collects the replies to all 20.
            perftArray[ply].nodes += nodes;
        }

        #endregion

        #region Perft

        /// <summary>
        /// Runs a full perft from the game board to depth plies below the root level, which is the
        /// command's value minus one. It resets the counters and check flags, times GetPerft,
        /// optionally prints each level, and returns the sum of nodes over levels 0 to depth: every
        /// move made, not just the leaves. For example, "perft 2" calls Perft(1) and returns the
        /// first-ply count plus the second-ply count.
        /// </summary>
        private static UInt64 Perft(int depth, bool output)
        {
            Board b = game.GameBoard;

            in_check = new bool[64];

            perftArray = new PerftRecord[12];
            for (int x = 0; x < 12; x++)
            {
                perftArray[x].nodes = 0;
                perftArray[x].checks = 0;
                perftArray[x].mates = 0;
                perftArray[x].captures = 0;
                perftArray[x].promotions = 0;
                perftArray[x].ep = 0;
                perftArray[x].castles = 0;
            }

            System.Diagnostics.Stopwatch os = new System.Diagnostics.Stopwatch();
            os.Start();

            // Sets the check flag for the root position, which is the first value GetPerft reads.
            in_check[depth] = b.MyKingIsInCheck();

            GetPerft(b, depth);

            os.Stop();

            UInt64 sum = 0;
            // x runs from the leaf level 0 up to the root level depth. sum adds every level, so it
            // includes interior moves as well as leaves.
            for (int x = 0; x <= depth; x++)
            {
                PerftRecord rec = perftArray[x];
                sum += perftArray[x].nodes;
                if (output)
                {
                    Console.WriteLine("Perft Depth: {0}  Nodes: {1} Captures: {6}  Castles: {2}  EP: {7}  Promotions: {3} Checks: {4}  Mates: {5}", depth - x, rec.nodes, rec.castles, rec.promotions, rec.checks, rec.mates, rec.captures, rec.ep);
                }
            }
            if (output)
            {
                // With a very fast run, ElapsedMilliseconds can be 0, making elapsedSeconds zero and
                // the Hz figure infinite.
                float elapsedSeconds = (float)os.ElapsedMilliseconds / 1000;
                // The rate uses sum, so interior moves count as nodes per second along with
                // leaves.
                float nodesPerSecond = (float)sum / elapsedSeconds;
                float secondsPerNode = (float)os.ElapsedMilliseconds / 1000 / sum;
                Console.WriteLine("Count: {0}   Elapsed: {1}  ({2} Hz / {3} s)", sum.ToString("N0", new System.Globalization.CultureInfo("en-US")), elapsedSeconds.ToString("0.####"), nodesPerSecond.ToString("0.##"), secondsPerNode.ToString("0.#########"));
            }
            // Returns the same total that the Count line prints.
            return sum;
        }
        

        /// <summary>
        /// Loads each position from perftPosition onto the game board, runs a quiet Perft to max -
        /// 1, and compares max levels with the expected row. max must be between 1 and 6, because
        /// each perftNumber row holds six counts. Mismatches are printed as they are found,
        /// followed by the number of failures and each failing FEN. The game board is left on the
        /// last test position.
        /// </summary>
        private static void StartTest(int max)
        {
            int positionCount = perftPosition.Count;
            List<string> problemPositions = new List<string>();
            for (int i = 0; i < positionCount; i++)
            {
                string ps = perftPosition[i];
                Console.WriteLine("Test #{0} : {1}", i, ps);
                Util.BoardFromFen(game.GameBoard, ps);
                Perft(max - 1, false);

                bool good = true;
                for (int y = 0; y < max; y++)
                {
                    // Maps the expected counts to levels. With max 6, y = 0 checks perftArray[5],
                    // the count of first moves, and y = 5 checks perftArray[0], the leaves six
                    // plies down.
                    if (perftNumber[i][y] != perftArray[max - y - 1].nodes)
                    {
                        good = false;
                        Console.WriteLine("*** Mismatch, wanted {0} nodes, got {1} at {2}", perftNumber[i][y], perftArray[max - y - 1].nodes, y);
                    }
                }

                if (good)
                {
                    Console.WriteLine("Boad was good!");
                }
                else
                {
                    problemPositions.Add(ps);
                }
            }

            Console.WriteLine("Total of {0} failures", problemPositions.Count);
            foreach (string ps in problemPositions)
            {
                Console.WriteLine("Failed Board: {0}", ps);
            }
        }

        #endregion

        #region RGStat

        /// <summary>
        /// Plays numGames random games from the starting position, picking a move uniformly among
        /// the legal moves each turn, and tallies how each game ended. It prints each tally with
        /// its share of numGames, then the elapsed time and games per second. With numGames 0, the
        /// shares are 0/0 and print as NaN.
        /// </summary>
        private static void rgstat(int numGames)
        {
            System.Diagnostics.Stopwatch os = new System.Diagnostics.Stopwatch();
            os.Start();
            int fiftyMove = 0;
            int stalemate = 0;
            int checkmate = 0;
            int fiftyMoves = 0;
            int repetition = 0;
            int insufficient = 0;
            uint m = 0;

            // One Game object is reused for every run and reset at the start of each game.
            Game gm = new Game();
            MoveResult r = MoveResult.Normal;

            for (int g = 0; g < numGames; g++)
            {
                gm.ResetGame();
                // Tablebases are off for these games, so endings come only from the board's own
                // mate, stalemate and draw rules.
                gm.GameBoard.egtb = false;
                fiftyMove++;
                int numMoves = 0;
                do
                {
                    // The full move list is copied out before any move is tried: evasions only
                    // when in check, otherwise captures followed by non-captures. The list is
                    // closed with DoneMoves before the board changes.
                    List<uint> nextMoves = new List<uint>();
                    gm.GameBoard.InitMoves();
                    if (gm.GameBoard.MyKingIsInCheck())
                    {
                        gm.GameBoard.GenerateCheckEvasions();
                        for (int x = 0; x < gm.GameBoard.NumGeneratedMoves(); x++)
                        {
                            nextMoves.Add(gm.GameBoard.GeneratedMove(x));
                        }
                    }
                    else
                    {
                        gm.GameBoard.GenerateCaptures();
                        for (int x = 0; x < gm.GameBoard.NumGeneratedMoves(); x++)
                        {
                            nextMoves.Add(gm.GameBoard.GeneratedMove(x));
                        }

                        gm.GameBoard.GenerateNonCaptures();
                        for (int x = 0; x < gm.GameBoard.NumGeneratedMoves(); x++)
                        {
                            nextMoves.Add(gm.GameBoard.GeneratedMove(x));
                        }
                    }
                    gm.GameBoard.DoneMoves();

                    r = MoveResult.Normal;
                    bool worked = false;
                    // Draws moves at random and rejects any that leave the mover's king attacked,
                    // removing each rejected move from the list, until a legal move is found or
                    // the list is empty. Each legal move is therefore equally likely to be played.
                    do
                    {
                        // An empty list means no legal move: mate if in check, otherwise
                        // stalemate. In both cases the game ends here without a move.
                        if (!(nextMoves.Count > 0))
                        {
                            if (gm.GameBoard.MyKingIsInCheck())
                            {
                                r = MoveResult.GameOverCheckmate;
                                // Checkmate is recorded whichever side was mated, and the
                                // tally below only counts checkmates.
                                gm.GameBoard.GameState = GameStatus.Checkmate;
                                break;
                            }
                            else
                            {
                                r = MoveResult.GameOverStalemate;
                                gm.GameBoard.GameState = GameStatus.Stalemate;
                                break;
                            }

                        }
                        // Next(0, n) returns an index from 0 to n - 1, so any remaining move can
                        // be chosen.
                        int r1 = rand.Next(0, nextMoves.Count);
                        m = nextMoves[r1];

                        gm.GameBoard.MakeMoveAI((byte)(m & 0x3f), (byte)((m >> 6) & 0x3f), (byte)((m >> 18) & 0x7));

                        if (gm.GameBoard.TheirKingIsInCheck())
                        {
                            gm.GameBoard.UnmakeMoveAI((byte)(m & 0x3f), (byte)((m >> 6) & 0x3f));
                            // Remove drops the first entry equal to m. The retry then draws only
                            // from the moves that have not been tried.
                            nextMoves.Remove(m);
                            worked = false;
                        }
                        else
                        {
                            worked = true;
                        }


                    } while (!worked);

                    if (worked)
                    {
                        numMoves++;
                        // Draw rules are checked after every legal move. If the fifty-move flag is
                        // set or the state is Draw but the side to move has no move, the game is
                        // reclassified as mate or stalemate, so mate takes precedence over a draw
                        // rule reached on the same move.
                        r = gm.GameBoard.CheckDrawConditions(r);

                        if (((r & MoveResult.DrawFiftyMoveRule) == MoveResult.DrawFiftyMoveRule || gm.GameBoard.GameState == GameStatus.Draw) && !gm.GameBoard.HasAMove())
                        {
                            if (gm.GameBoard.MyKingIsInCheck())
                            {
                                r = MoveResult.GameOverCheckmate;
                                gm.GameBoard.GameState = GameStatus.Checkmate;
                            }
                            else
                            {
                                r = MoveResult.GameOverStalemate;
                                gm.GameBoard.GameState = GameStatus.Stalemate;
                            }
                        }
                    }

                    // A fifty-move or repetition flag turns the state into Draw, which ends the
                    // do-while loop; a stalemate already recorded is left as it is.
                    if (r != MoveResult.GameOverStalemate)
                    {
                        if ((r & MoveResult.DrawFiftyMoveRule) == MoveResult.DrawFiftyMoveRule)
                            gm.GameBoard.GameState = GameStatus.Draw;
                        if ((r & MoveResult.GameOverRepetition) == MoveResult.GameOverRepetition)
                            gm.GameBoard.GameState = GameStatus.Draw;
                    }

                } while (gm.GameBoard.GameState == GameStatus.InProgress);

                // Tallied in priority order: checkmate, stalemate, fifty-move rule, repetition,
                // then insufficient material. A drawn game with none of these reasons adds to no
                // counter.
                if (gm.GameBoard.GameState == GameStatus.Checkmate)
                {
                    checkmate++;
                }
                else if (gm.GameBoard.GameState == GameStatus.Stalemate)
                {
                    stalemate++;
                }
                else if ((r & MoveResult.DrawFiftyMoveRule) == MoveResult.DrawFiftyMoveRule)
                    fiftyMoves++;
                else if ((r & MoveResult.GameOverRepetition) == MoveResult.GameOverRepetition)
                    repetition++;
                else if (!gm.GameBoard.NewSufficientMaterial())
                    insufficient++;

            }
            os.Stop();
            Console.WriteLine("Summary:");
            Console.WriteLine("  Checkmate {0} ({1})", checkmate.ToString("N0", new System.Globalization.CultureInfo("en-US")), ((float)checkmate / numGames).ToString("0.######"));
            Console.WriteLine("  FiftyMoves {0} ({1})", fiftyMoves.ToString("N0", new System.Globalization.CultureInfo("en-US")), ((float)fiftyMoves / numGames).ToString("0.######"));
            Console.WriteLine("  Insufficient {0} ({1})", insufficient.ToString("N0", new System.Globalization.CultureInfo("en-US")), ((float)insufficient / numGames).ToString("0.######"));
            Console.WriteLine("  Repetition {0} ({1})", repetition.ToString("N0", new System.Globalization.CultureInfo("en-US")), ((float)repetition / numGames).ToString("0.######"));
            Console.WriteLine("  Stalemate {0} ({1})", stalemate.ToString("N0", new System.Globalization.CultureInfo("en-US")), ((float)stalemate / numGames).ToString("0.######"));


            float elapsedSeconds = (float)os.ElapsedMilliseconds / 1000;
            float gamesPerSecond = (float)numGames / elapsedSeconds;
            float secondsPerGame = (float)os.ElapsedMilliseconds / 1000 / numGames;
            Console.WriteLine("Count: {0}   Elapsed: {1}  ({2} Hz / {3} s)", numGames.ToString("N0", new System.Globalization.CultureInfo("en-US")), elapsedSeconds.ToString("0.####"), gamesPerSecond.ToString("0.##"), secondsPerGame.ToString("0.#########"));


        }
        #endregion

        #region ParseFen

        /// <summary>
        /// Sets the game board from a FEN string, which may have coordinate moves after it, and
        /// starts the game. The first six space-separated tokens form the FEN. Tokens from the
        /// eighth on are read as moves, and the seventh is skipped, since it is the slot where the
        /// word "moves" stands. Each move is made on the board and committed to the game history.
        /// </summary>
        private static void ParseFen(string fen)
        {
            string cl = fen.Trim();
            // Splits on single spaces, so two spaces in a row produce an empty token that shifts
            // the later FEN fields.
            string[] p = cl.Split(' ');

            List<string> fenFields = new List<string>();
            List<NewMove> m = new List<NewMove>();
            if (p.Length > 0) fenFields.Add(p[0]);
            if (p.Length > 1) fenFields.Add(p[1]);
            if (p.Length > 2) fenFields.Add(p[2]);
            if (p.Length > 3) fenFields.Add(p[3]);
            if (p.Length > 4) fenFields.Add(p[4]);
            if (p.Length > 5) fenFields.Add(p[5]);
            if (p.Length > 6)
            {
                for (int i = 7; i < p.Length; i++)
                {
                    string pto = p[i];
                    // Tokens shorter than two characters are skipped. A move like "e2e4" gives
                    // from "e2" and to "e4".
                    if (pto.Length > 1)
                    {
                        NewMove n = new NewMove();
                        n.From = (byte)Util.Square(pto.Substring(0, 2));
                        n.To = (byte)Util.Square(pto.Substring(2, 2));
                        // A five-character move carries a promotion letter. r, n and b select
                        // rook, knight and bishop, and any other letter leaves Queen. For example,
                        // "e7e8n" promotes to a knight.
                        if (pto.Length == 5)
                        {
                            n.PromoteType = (int)Common.PieceType.Queen;
                            string pr = pto.Substring(4).ToLower();
                            if (pr == "r")
                            {
                                n.PromoteType = (int)Common.PieceType.Rook;
                            }
                            else if (pr == "n")
                            {
                                n.PromoteType = (int)Common.PieceType.Knight;
                            }
                            else if (pr == "b")
                            {
                                n.PromoteType = (int)Common.PieceType.Bishop;
                            }

                        }
                        m.Add(n);
                    }
                }
            }

            // The kept fields are joined again with single spaces to form the FEN that
            // BoardFromFen reads.
            string fenText = String.Join(" ", fenFields);

            Util.BoardFromFen(game.GameBoard, fenText);
            // The game is started after the board is set and before the moves are played, so the
            // moves land in the new game's history.
            game.StartGame();

            foreach (NewMove nm in m)
            {
                // The packed move is built before the move is made, while the board still shows
                // the moving piece on From (bits 12-14) and the captured piece, or None, on To
                // (bits 15-17). Only from, to and promotion go to MakeMoveAI.
                uint bits = (uint)(nm.From | (nm.To << 6) | (((int)game.GameBoard.GetPieceType(nm.From)) << 12) | (((int)game.GameBoard.GetPieceType(nm.To)) << 15) | (nm.PromoteType << 18));
                game.GameBoard.MakeMoveAI((byte)(bits & 0x3f), (byte)((bits >> 6) & 0x3f), (byte)((bits >> 18) & 0x7));
                // Records the move in the game history right after it is made, while the board's
                // last-move details still describe it.
                CommitLastMove(nm.From, nm.To);
            }

        }
        #endregion

        #region StopThinking

        /// <summary>
        /// Only sets the flag that a running search or ponder reads. It does not wait for them to
        /// end; usermove and StartThinking join the threads themselves when they must.
        /// </summary>
        private static void StopThinking()
        {
            Evaluation.Stop = true;
        }
        #endregion

        #region ProcessInput

        /// <summary>
        /// Handles one input line by exact match or by prefix. Earlier tests win, so "stop" is
        /// matched before the "st" prefix, "go" before "go ...", "test" before "test N", and "swap"
        /// needs more than five characters so that "swaps" reaches its own branch. An unrecognised
        /// line is ignored without output. Settings are stored in static fields and used by the
        /// next search.
        /// </summary>
        private static void ProcessInput(string str)
        {
            // End of input ends the program as "quit" does.
            if (str == null)
            {
                str = "quit";
            }

            // Answered at once, even while a search runs, because searches run on their own
            // thread.
            if (str == "isready")
            {
                Console.WriteLine("readyok");
                return;
            }

            // Reads figures that the search thread keeps updating while it runs: elapsed time,
            // node count, depth, and the current best move, which is printed as its from and to
            // squares taken from the low twelve bits of MoveToReturn.
            if (str == ".")
            {
                TimeSpan ts = Evaluation.moveTimer.Elapsed;
                // The elapsed time is reported in centiseconds. For example, 1 min 12 s reports
                // 7200.
                int elapsedCentiseconds = (int)(ts.TotalMilliseconds / 10);
                long nodes = Evaluation.nnode;
                int depth = Evaluation.CurrentSearchDepth;
                UInt32 currentBest = Evaluation.MoveToReturn;
                string bestMoveText = Util.Square(currentBest & 0x3f).ToString() + Util.Square((currentBest >> 6) & 0x3f).ToString();
                Console.WriteLine("stat01: {0} {1} {2} {3} {4} {5}", elapsedCentiseconds, nodes, depth, 0, 0, bestMoveText);
                return;
            }
            // Sets both the local output mode and the flag in Evaluation, so that move output and
            // search output both follow xboard form.
            if (str == "xboard")
            {
                xboard_mode = true;
                Evaluation.XBoardMode = true;
                return;
            }
            // Prints the hash computed from the board by Util.zobForBoard together with the FEN,
            // for comparing against the board's own PieceZob.
            if (str == "zob") //not protocol but used for debugging
            {
                Console.WriteLine("zob {0} for fen {1}", Util.zobForBoard(game.GameBoard), Util.Fen(game.GameBoard));
                return;
            }
            if (str == "kingsafety") //not protocol but used for debugging
            {
                Evaluation.use_ks = false;
                Console.WriteLine("King Safety OFF");
                return;
            }
            // Turns off king safety as well as doubled pawns.
            if (str == "doublepawn") //not protocol but used for debugging
            {
                Evaluation.use_dp = false;
                Evaluation.use_ks = false;
                Console.WriteLine("Doubled Pawns OFF");
                return;
            }

            // Switches to UCI output and lists the options with their current values as defaults.
            // The option names here are the names the setoption branch below compares with.
            if (str == "uci")
            {
                xboard_mode = false;
                Evaluation.XBoardMode = false;
                Console.WriteLine("id name Prirotia");
                Console.WriteLine("id author Jane Roe & John Doe");
                Console.WriteLine("option name HashSize type combo default " + Cache.GetCacheMegs() + " var 8 var 16 var 32 var 64 var 128 var 256 var 512 var 1024");
                Console.WriteLine("option name UCI_AnalyseMode type check default true");
                Console.WriteLine("option name Null Move type check default " + Evaluation.NullMoveEnabled.ToString().ToLower());
                Console.WriteLine("option name QSearch type check default " + Evaluation.QSearchEnabled.ToString().ToLower());
                Console.WriteLine("option name HashOn type check default " + Evaluation.HashEnabled.ToString().ToLower());
                Console.WriteLine("option name Ponder type check default " + PonderingEnabled.ToString().ToLower());
                Console.WriteLine("option name OwnBook type check default " + OpeningBookEnabled.ToString().ToLower());
                Console.WriteLine("option name Use Gaviota EGTB type check default " + EGTBEnabled.ToString().ToLower());
                Console.WriteLine("uciok");
                return;
            }
            // Clears the search cache and starts a fresh game, so entries from the previous game
            // are not reused.
            if (str == "ucinewgame" || str == "new")
            {
                Cache.Clear();
                game = new Game();
                game.StartGame();
                return;
            }
            // Clearing running ends the input loop after this line and the Main loop on its next
            // 100 ms check.
            if (str == "quit")
            {
                running = false;
                return;
            }

            if (str == "stop")
            {
                StopThinking();
                return;
            }

            // xboard option in the form "option Name=Value". Substring(7) drops "option ", and
            // splitting on '=' gives, for example, ["Ponder", "1"]. The names must match the
            // option names sent for "protover 2" exactly. For check options, values other than "0"
            // and "1" change nothing.
            if (str.Length > 8 && str.Substring(0, 6) == "option")
            {
                string optionText = str.Substring(7);
                string[] nameAndValue = optionText.Split(new char[] { '=' });

                if (nameAndValue[0] == "Use Prirotia Opening Book")
                {
                    if (nameAndValue[1] == "0")
                    {
                        Console.WriteLine("Prirotia opening book disabled (xboard)");
                        OpeningBookEnabled = false;
                        return;
                    }
                    else if (nameAndValue[1] == "1")
                    {
                        Console.WriteLine("Prirotia opening book enabled (xboard)");
                        OpeningBookEnabled = true;
                        return;
                    }
                }
                else if (nameAndValue[0] == "Use Gaviota EGTB")
                {
                    if (nameAndValue[1] == "0")
                    {
                        Console.WriteLine("Gaviota EGTB disabled (xboard)");
                        EGTBEnabled = false;
                        return;
                    }
                    else if (nameAndValue[1] == "1")
                    {
                        Console.WriteLine("Gaviota EGTB enabled (xboard)");
                        EGTBEnabled = true;
                        return;
                    }
                }
                else if (nameAndValue[0] == "Ponder")
                {
                    if (nameAndValue[1] == "0")
                    {
                        Console.WriteLine("Pondering disabled (xboard)");
                        PonderingEnabled = false;
                        return;
                    }
                    else if (nameAndValue[1] == "1")
                    {
                        Console.WriteLine("Pondering enabled (xboard)");
                        PonderingEnabled = true;
                        return;
                    }
                }
                else if (nameAndValue[0] == "Null Move")
                {
                    if (nameAndValue[1] == "0")
                    {
                        Console.WriteLine("Null Move disabled (xboard)");
                        Evaluation.NullMoveEnabled = false;
                        return;
                    }
                    else if (nameAndValue[1] == "1")
                    {
                        Console.WriteLine("Null Move enabled (xboard)");
                        Evaluation.NullMoveEnabled = true;
                        return;
                    }
                }
                else if (nameAndValue[0] == "HashOn")
                {
                    if (nameAndValue[1] == "0")
                    {
                        Console.WriteLine("Hash disabled (xboard)");
                        Evaluation.HashEnabled = false;
                        return;
                    }
                    else if (nameAndValue[1] == "1")
                    {
                        Console.WriteLine("Hash enabled (xboard)");
                        Evaluation.HashEnabled = true;
                        return;
                    }
                }
                else if (nameAndValue[0] == "QSearch")
                {
                    if (nameAndValue[1] == "0")
                    {
                        Console.WriteLine("QSearch disabled (xboard)");
                        Evaluation.QSearchEnabled = false;
                        return;
                    }
                    else if (nameAndValue[1] == "1")
                    {
                        Console.WriteLine("QSearch enabled (xboard)");
                        Evaluation.QSearchEnabled = true;
                        return;
                    }
                }
                else if (nameAndValue[0] == "Cache Size (mb)")
                {
                    Console.WriteLine("Cache set to {0}mb (xboard)", nameAndValue[1]);
                    // The cache size is given in megabytes as text; Convert.ToInt32 throws
                    // FormatException on a value that is not a number.
                    Cache.SetCacheMegs(Convert.ToInt32(nameAndValue[1]));
                    return;
                }

            }
            else if (str.Length > 10 && str.Substring(0, 9) == "setoption")
            {
                // UCI form "setoption name N value V". Substring(10) leaves "name N value V". The
                // name is built from the tokens after "name" up to "value", and the value from the
                // tokens after it. For example, "setoption name Null Move value true" gives name
                // "Null Move" and value "true".
                string optionText = str.Substring(10);
                string[] tokens = optionText.Split(' ');
                string name = "";
                int valueat = 0;
                for (int i = 1; i < tokens.Length; i++)
                {
                    string token = tokens[i];
                    if (token == "value")
                    {
                        valueat = i + 1;
                        break;
                    }
                    else
                    {
                        name += token + " ";
                    }
                }
                name = name.Trim();
                string value = "";
                // The value tokens are joined with no separator, so "value 64" gives "64". Without
                // a "value" token, valueat stays 0 and value collects every token, which matches
                // none of the true or false tests below.
                for (int i = valueat; i < tokens.Length; i++)
                {
                    value += tokens[i];
                }
                value = value.Trim();

                // A "false" value changes the setting and then falls through to the end of the
                // method; "true" returns directly. The effect is the same.
                if (name == "OwnBook")
                {
                    if (value == "false")
                    {
                        Console.WriteLine("Opening Book Disabled (UCI)");
                        OpeningBookEnabled = false;
                    }
                    if (value == "true")
                    {
                        Console.WriteLine("Opening Book Enabled (UCI)");
                        OpeningBookEnabled = true;
                        return;
                    }
                }
                else if (name == "Null Move")
                {
                    if (value == "false")
                    {
                        Console.WriteLine("NullMove turned off (UCI)");
                        Evaluation.NullMoveEnabled = false;
                    }
                    if (value == "true")
                    {
                        Console.WriteLine("NullMove turned on (UCI)");
                        Evaluation.NullMoveEnabled = true;
                        return;
                    }
                }
                else if (name == "HashOn")
                {
                    if (value == "false")
                    {
                        Console.WriteLine("Hash turned off (UCI)");
                        Evaluation.HashEnabled = false;
                    }
                    if (value == "true")
                    {
                        Console.WriteLine("Hash turned on (UCI)");
                        Evaluation.HashEnabled = true;
                        return;
                    }
                }
                else if (name == "QSearch")
                {
                    if (value == "false")
                    {
                        Console.WriteLine("QSearch turned off (UCI)");
                        Evaluation.QSearchEnabled = false;
                    }
                    if (value == "true")
                    {
                        Console.WriteLine("QSearch turned on (UCI)");
                        Evaluation.QSearchEnabled = true;
                        return;
                    }
                }
                else if (name == "Ponder")
                {
                    if (value == "false")
                    {
                        Console.WriteLine("Pndering turned off (UCI)");
                        PonderingEnabled = false;
                    }
                    if (value == "true")
                    {
                        Console.WriteLine("Pondering turned on (UCI)");
                        PonderingEnabled = true;
                        return;
                    }
                }
                else if (name == "HashSize")
                {
                    // HashSize is given in megabytes; Convert.ToInt32 throws FormatException on a
                    // value that is not a number.
                    int hashsize = Convert.ToInt32(value);
                    Cache.SetCacheMegs(hashsize);
                    Console.WriteLine("Hash set to {0}mb (UCI)", hashsize);
                    return;
                }
                else if (name == "Use Gaviota EGTB")
                {
                    if (value == "false")
                    {
                        Console.WriteLine("Gaviota EGTB disabled (UCI)");
                        EGTBEnabled = false;
                    }
                    if (value == "true")
                    {
                        Console.WriteLine("Gaviota EGTB enabled (UCI)");
                        EGTBEnabled = true;
                        return;
                    }
                }
            }
            else if (str == "force")
            {
                // Besides entering force mode, this stops any running search, because in force
                // mode the engine must not move.
                forceMode = true;
                StopThinking();
                return;
            }

            else if (str.Length > 3 && str.Substring(0, 2) == "sd")
            {
                // "sd 6" sets a fixed depth of 6. Any line starting with "sd" and longer than
                // three characters reaches this branch, and the text after the third character
                // must be a number.
                int sd = Convert.ToInt32(str.Substring(3));
                PlyDepthSearched = sd;
                Evaluation.MaxSearchDepth = sd;
                Evaluation.CurrentTimeControl = Evaluation.SearchControlType.FixedDepth;
                return;
            }
            else if (str.Length > 3 && str.Substring(0, 2) == "st")
            {
                // "st 10" gives 10000 ms per move under the fixed-time control. "stop" never
                // reaches here, because it is matched earlier.
                int st = Convert.ToInt32(str.Substring(3));
                Evaluation.SecondsInControl = st * 1000;
                Evaluation.CurrentTimeControl = Evaluation.SearchControlType.FixedSeconds;
                return;
            }
            else if (str.Length > 5 && str.Substring(0, 4) == "time")
            {
                string[] ps = str.Split(' ');
                // xboard's time command counts centiseconds, so multiplying by ten gives
                // milliseconds; "time 500" stores 5000.
                Evaluation.SecondsRemainingInControl = (Convert.ToInt32(ps[1]) * 10);
                return;
            }
            else if (str == "?")
            {
                // Asks the running search to stop now. The Main loop then plays whatever move the
                // search returns.
                Evaluation.Stop = true;
                return;
            }
            else if (str.Length > 6 && str.Substring(0, 5) == "level")
            {
                // Sets up an xboard time control "level MPS BASE INC". BASE becomes "00:" + BASE
                // for TimeSpan.Parse, so "5" means 5 minutes, or 300000 ms, and "0:30" means 30
                // seconds. The depth limit is raised to 999, both move counters start a full
                // control, and INC is given in seconds and stored in milliseconds.
                string[] ps = str.Split(' ');

                Evaluation.MaxSearchDepth = 999;

                int movesPerControl = Convert.ToInt32(ps[1]);

                Evaluation.MovesPerControlWhite = movesPerControl;
                Evaluation.MovesPerControlBlack = movesPerControl;
                string secs = ps[2];
                TimeSpan controlTime = TimeSpan.Parse("00:" + secs);
                Evaluation.SecondsInControl = (int)controlTime.TotalSeconds * 1000;
                Evaluation.SecondsRemainingInControl = Evaluation.SecondsInControl;

                Evaluation.MovesRemainingPerControlWhite = Evaluation.MovesPerControlWhite;
                Evaluation.MovesRemainingPerControlBlack = Evaluation.MovesPerControlBlack;
                if (ps.Length > 3)
                {
                    try
                    {
                        int inc = Convert.ToInt32(ps[3]);
                        Evaluation.IncrementForControl = inc * 1000;
                    }
                    catch
                    {
                        Console.WriteLine("Invalid increment : {0}", ps[3]);
                    }
                }

                Evaluation.CurrentTimeControl = Evaluation.SearchControlType.Level;
                return;
            }
            else if (str == "easy")
            {
                PonderingEnabled = false;
                return;
            }
            else if (str == "hard")
            {
                PonderingEnabled = true;
                return;
            }
            else if (str == "analyze")
            {
                // Starts a search whose result the Main loop discards, because AnalyzeMode makes
                // it clear bestMove instead of playing it.
                AnalyzeMode = true;
                StartThinking();
                return;
            }
            else if (str == "go")
            {
                // Leaves force mode and starts searching for the side to move on the current
                // board.
                forceMode = false;
                StartThinking();
                return;
            }
            else if (str.Length > 3 && str.Substring(0, 2) == "go")
            {
                // Reads UCI "go" arguments in order. Arguments that take a value consume the next
                // token with i++, and wtime, btime, winc and binc are used only when they belong
                // to the side to move; otherwise their value is skipped. Times are milliseconds,
                // and values below 1 are raised to 1. An unknown argument prints an error, and
                // parsing goes on with the next token.
                string go = str.Substring(3);
                string[] goa = go.Split(' ');

                for (int i = 0; i < goa.Length; i++)
                {
                    string x = goa[i];
                    if (x == "infinite")
                    {
                        Evaluation.MaxSearchDepth = 999;
                        PlyDepthSearched = 999;
                    }
                    else if (x == "depth")
                    {
                        i++;
                        try
                        {
                            int sd = Convert.ToInt32(goa[i]);
                            PlyDepthSearched = sd;
                            Evaluation.MaxSearchDepth = sd;
                        }
                        catch { }
                    }
                    else if (x == "wtime")
                    {
                        if (game.GameBoard.WhosTurn == Common.PlayerColor.White)
                        {
                            i++;
                            int nt = Convert.ToInt32(goa[i]);
                            if (nt < 1)
                            {
                                nt = 1;
                            }
                            // When a clock time is given, both sides are assumed to play 40 moves
                            // per control.
                            Evaluation.MovesPerControlWhite = 40;
                            Evaluation.MovesPerControlBlack = 40;
                            Evaluation.SecondsInControl = nt;
                            Evaluation.CurrentTimeControl = Evaluation.SearchControlType.FixedSeconds;
                            Evaluation.MaxSearchDepth = 999;
                        }
                        else
                        {
                            i++;
                        }
                    }
                    else if (x == "btime")
                    {
                        if (game.GameBoard.WhosTurn == Common.PlayerColor.Black)
                        {
                            i++;
                            int nt = Convert.ToInt32(goa[i]);
                            if (nt < 1)
                            {
                                nt = 1;
                            }
                            Evaluation.MovesPerControlWhite = 40;
                            Evaluation.MovesPerControlBlack = 40;
                            Evaluation.SecondsInControl = nt;
                            Evaluation.CurrentTimeControl = Evaluation.SearchControlType.FixedSeconds;
                            Evaluation.MaxSearchDepth = 999;
                        }
                        else
                        {
                            i++;
                        }
                    }
                    else if (x == "winc")
                    {
                        if (game.GameBoard.WhosTurn == Common.PlayerColor.White)
                        {
                            i++;
                            int nt = Convert.ToInt32(goa[i]);
                            if (nt < 1)
                            {
                                nt = 1;
                            }
                            Evaluation.IncrementForControl = nt;
                            Evaluation.CurrentTimeControl = Evaluation.SearchControlType.FixedSeconds;
                            Evaluation.MaxSearchDepth = 999;
                        }
                        else
                        {
                            i++;
                        }
                    }
                    else if (x == "binc")
                    {
                        if (game.GameBoard.WhosTurn == Common.PlayerColor.Black)
                        {
                            i++;
                            int nt = Convert.ToInt32(goa[i]);
                            if (nt < 1)
                            {
                                nt = 1;
                            }
                            Evaluation.IncrementForControl = nt;
                            Evaluation.CurrentTimeControl = Evaluation.SearchControlType.FixedSeconds;
                            Evaluation.MaxSearchDepth = 999;
                        }
                        else
                        {
                            i++;
                        }
                    }
                    else if (x == "movetime")
                    {
                        i++;
                        int nt = Convert.ToInt32(goa[i]);
                        if (nt < 1)
                        {
                            nt = 1;
                        }
                        // movetime sets the per-move budget directly and sets moves per control to
                        // zero for both sides.
                        Evaluation.MovesPerControlBlack = 0;
                        Evaluation.MovesPerControlWhite = 0;
                        Evaluation.SecondsInControl = nt;
                        Evaluation.CurrentTimeControl = Evaluation.SearchControlType.FixedSeconds;
                        Evaluation.MaxSearchDepth = 999;
                    }
                    else if (x == "movestogo")
                    {
                        i++;
                        int nt = Convert.ToInt32(goa[i]);
                        // Divides whatever budget is set at this point, so movestogo affects wtime
                        // or btime only when it comes after them in the command. For example,
                        // "wtime 60000 movestogo 19" leaves 60000 / 20 = 3000.
                        Evaluation.SecondsInControl /= (nt + 1);
                        Evaluation.CurrentTimeControl = Evaluation.SearchControlType.FixedSeconds;
                    }
                    else
                    {
                        Console.WriteLine("ERROR: go command had unknown argument:{0}", x);
                    }
                }
                StartThinking();
                return;
            }
            else if (str == "draw")
            {
                // Prints the line and makes no other change to the game.
                Console.WriteLine("offer draw");
            }
            else if (str.Length > 3 && str.Substring(0, 2) == "bb")
            {
                if (str.Length > 3)
                {
                    // "bb N" prints the 64-bit value N as an 8 by 8 grid; 99 is not a square
                    // index, so no cell is printed as O.
                    ulong tl = Convert.ToUInt64(str.Substring(3));
                    DrawOccupied(tl, 99);
                    return;
                }
            }
            else if (str.Length > 8 && str.Substring(0, 9) == "scoresfor")
            {
                // "scoresfor e2e4 e7e5" plays the listed moves on the board without committing
                // them, prints the static score after each move the generator yields, then takes
                // the listed moves back in reverse order. Substring(10) skips "scoresfor ".
                if (str.Length > 11)
                {
                    string movesText = str.Substring(10);
                    string[] moveTokens = movesText.Split(' ');

                    foreach (string moveText in moveTokens)
                    {
                        MakeMoveByString(moveText);
                    }
                }

                // Taken after the listed moves are made, so it names the side to move in the
                // position being scored.
                Common.PlayerColor wht = game.GameBoard.WhosTurn;
                int moveCount = 0;
                game.GameBoard.InitMoves();
                uint cm = game.GameBoard.GetNextMove();

                while (cm > 0)
                {
                    game.GameBoard.MakeMoveAI((byte)(cm & 0x3f), (byte)((cm >> 6) & 0x3f), (byte)((cm >> 18) & 0x7));

                    // EvaluateBoardScore stores its result in the board's Score, which is read on
                    // the next line.
                    Evaluation.EvaluateBoardScore(game.GameBoard, 0);
                    int score = game.GameBoard.Score;
                    moveCount++;
                    Console.WriteLine("{0}->{1} : {2} (balanced for {3} : {4})", Util.Square(cm & 0x3f).ToString(), Util.Square((cm >> 6) & 0x3f).ToString(), score, wht.ToString(), score);

                    game.GameBoard.UnmakeMoveAI((byte)(cm & 0x3f), (byte)((cm >> 6) & 0x3f));
                    cm = game.GameBoard.GetNextMove();
                }

                game.GameBoard.DoneMoves();
                Console.WriteLine("total moves: {0}", moveCount);
                if (str.Length > 11)
                {
                    string movesText = str.Substring(10);
                    string[] moveTokens = movesText.Split(' ');
                    // The listed moves are taken back last to first, because each UnmakeMoveAI
                    // undoes the most recent move.
                    foreach (string moveText in moveTokens.Reverse())
                    {
                        UnMakeMoveByString(moveText);
                    }
                }
            }
            else if (str.Length > 9 && str.Substring(0, 10) == "qscoresfor")
            {
                // Like scoresfor, but each move is scored with a quiescence search over the window
                // -4000000 to 4000000, and the line the search found is printed. Substring(11)
                // skips "qscoresfor ".
                if (str.Length > 12)
                {
                    string movesText = str.Substring(11);
                    string[] moveTokens = movesText.Split(' ');

                    foreach (string moveText in moveTokens)
                    {
                        MakeMoveByString(moveText);
                    }
                }

                int moveCount = 0;
                game.GameBoard.InitMoves();
                uint cm = game.GameBoard.GetNextMove();

                while (cm > 0)
                {
                    game.GameBoard.MakeMoveAI((byte)(cm & 0x3f), (byte)((cm >> 6) & 0x3f), (byte)((cm >> 18) & 0x7));

                    int val = Evaluation.Quiescence(game.GameBoard, -4000000, 4000000, 0);
                    string tm = "";
                    // The line has triangularLength[0] moves in row 0 of triangularArray. It is
                    // copied into Evaluation.lastLine and printed as from and to squares.
                    for (int k = Evaluation.triangularLength[0], y = 0; y < k; ++y)
                    {
                        Evaluation.lastLine[y] = Evaluation.triangularArray[0][y];
                        tm += Util.Square(Evaluation.lastLine[y] & 0x3f).ToString() + Util.Square((Evaluation.lastLine[y] >> 6) & 0x3f).ToString() + " ";
                    }
                    moveCount++;

                    Console.WriteLine("{0}->{1} (imove:{3}) : {2}  line: {4}", Util.Square(cm & 0x3f).ToString(), Util.Square((cm >> 6) & 0x3f).ToString(), val, cm, tm);


                    game.GameBoard.UnmakeMoveAI((byte)(cm & 0x3f), (byte)((cm >> 6) & 0x3f));
                    cm = game.GameBoard.GetNextMove();
                }

                game.GameBoard.DoneMoves();
                Console.WriteLine("total moves: {0}", moveCount);
                if (str.Length > 12)
                {
                    string movesText = str.Substring(11);
                    string[] moveTokens = movesText.Split(' ');
                    foreach (string moveText in moveTokens.Reverse())
                    {
                        UnMakeMoveByString(moveText);
                    }
                }

            }
            else if (str.Length > 7 && str.Substring(0, 8) == "scorefor")
            {
                // For scorefor, the side is taken before the listed moves are made, so it is the
                // side to move in the position before them.
                Common.PlayerColor wht = game.GameBoard.WhosTurn;
                if (str.Length > 10)
                {
                    string movesText = str.Substring(9);
                    string[] moveTokens = movesText.Split(' ');

                    foreach (string moveText in moveTokens)
                    {
                        MakeMoveByString(moveText);
                    }
                }

                Evaluation.EvaluateBoardScore(game.GameBoard, 0);
                Console.WriteLine("Raw Score: {0}  Balanced for {1} : {2}", game.GameBoard.Score, game.GameBoard.WhosTurn.ToString(), game.GameBoard.Score);
                Console.WriteLine("Score balanced for current turn {0} : {1}", wht.ToString(), game.GameBoard.Score);
                if (str.Length > 10)
                {
                    string movesText = str.Substring(9);
                    string[] moveTokens = movesText.Split(' ');
                    foreach (string moveText in moveTokens.Reverse())
                    {
                        UnMakeMoveByString(moveText);
                    }
                }
            }
            else if (str == "score")
            {
                Evaluation.EvaluateBoardScore(game.GameBoard, 0);
                Console.WriteLine("Score: {0}", game.GameBoard.Score);
                return;
            }
            else if (str == "protover 2")
            {
                // Feature names and option labels must match the "option" branch above, which
                // compares the same labels.
                Console.WriteLine("feature ping=1 setboard=1 usermove=1 colors=0 myname=Prirotia");
                Console.WriteLine("feature option=\"Use Prirotia Opening Book -check " + (OpeningBookEnabled ? "1" : "0") + "\"");
                Console.WriteLine("feature option=\"Use Gaviota EGTB -check " + (EGTBEnabled ? "1" : "0") + "\"");
                Console.WriteLine("feature option=\"Ponder -check " + (PonderingEnabled ? "1" : "0") + "\"");

                Console.WriteLine("feature option=\"Cache Size (mb) -string " + Cache.GetCacheMegs() + "\"");
                Console.WriteLine("feature option=\"Null Move -check " + (Evaluation.NullMoveEnabled ? "1" : "0") + "\"");
                Console.WriteLine("feature option=\"QSearch -check " + (Evaluation.QSearchEnabled ? "1" : "0") + "\"");
                Console.WriteLine("feature option=\"HashOn -check " + (Evaluation.HashEnabled ? "1" : "0") + "\"");
                return;
            }
            else if (str.Length > 16 && str.Substring(0, 17) == "position startpos")
            {
                // "position startpos moves e2e4 e7e5" sets the start position, checks that "moves"
                // stands at index 18, and reads the moves after index 24. Empty tokens from
                // doubled spaces are skipped. The moves are committed, so they count toward the
                // opening-book limit of 25 history moves.
                string startFen = "rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1";
                ParseFen(startFen);

                if (str.Length > 24 && str.Substring(18, 5) == "moves")
                {
                    string movesText = str.Substring(24);
                    string[] moveTokens = movesText.Split(' ');
                    foreach (string moveText in moveTokens)
                    {
                        if (moveText != "")
                        {
                            PlayMoveByString(moveText);
                        }
                    }
                }
            }
            else if (str.Length > 10 && str.Substring(0, 8) == "setboard")
            {
                // Substring(9) drops "setboard " and passes the rest as the FEN.
                string st = str.Substring(9);
                ParseFen(st);
                return;
            }
            else if (str.Length > 14 && str.Substring(0, 12) == "position fen")
            {
                // "position fen <FEN> moves ..." drops "position fen " and splits the rest at the
                // first "moves". Text more than six characters after that index becomes the move
                // list, and when there is no "moves", the whole remainder is the FEN.
                string fenAndMoves = str.Substring(13);
                int movesIndex = fenAndMoves.IndexOf("moves");
                string movesText = "";
                if (movesIndex > -1)
                {
                    if (fenAndMoves.Length > movesIndex + 6)
                    {
                        movesText = fenAndMoves.Substring(movesIndex + 6);
                    }
                    // movesIndex - 1 drops the space before "moves", so the FEN passed to ParseFen
                    // has no trailing token.
                    fenAndMoves = fenAndMoves.Substring(0, movesIndex - 1);
                }

                ParseFen(fenAndMoves);

                if (movesText != "")
                {
                    string[] moveTokens = movesText.Split(' ');
                    foreach (string moveText in moveTokens)
                    {
                        PlayMoveByString(moveText);
                    }
                }
                return;
            }
            else if (str == "test")
            {
                // Without a number the suite checks six plies, the full length of each perftNumber
                // row.
                StartTest(6);
                return;
            }
            else if (str.Length > 5 && str.Substring(0, 4) == "test")
            {
                StartTest(Convert.ToInt32(str.Substring(5)));
                return;
            }
            else if (str == "computer")
            {
                return;
            }
            else if (str == "hint")
            {
                Console.WriteLine("Ask the folks at the CCC for help, they love answering questions from newbs ;-)");
                return;
            }
            else if (str == "post")
            {
                Evaluation.ShowThinking = true;
                return;
            }
            else if (str.Length > 6 && str.Substring(0, 5) == "perft")
            {
                // A number that does not parse leaves r at 0 and is rejected below.
                // Convert.ToInt32 accepts the leading space left by Substring(5).
                int r = 0;
                try
                {
                    r = Convert.ToInt32(str.Substring(5));
                }
                catch { }
                if (r < 1)
                {
                    Console.WriteLine("Depth must be greater than 0");
                    return;
                }
                else if (r > 8)
                {
                    Console.WriteLine("This could take a long time... Just FYI");
                }
                // The command counts plies from 1, but Perft takes the number of levels below the
                // first ply, so "perft 3" runs Perft(2) and fills levels 2, 1 and 0.
                r--;
                Perft(r, true);
                return;
            }
            else if (str.Length > 7 && str.Substring(0, 6) == "rgstat")
            {
                // Unlike perft and divide, a count that is not a number is not caught here.
                int r = Convert.ToInt32(str.Substring(6));
                rgstat(r);
                return;
            }
            else if (str.Length > 7 && str.Substring(0, 6) == "divide")
            {
                int r = 0;
                try
                {
                    r = Convert.ToInt32(str.Substring(6));
                }
                catch { }
                if (r < 1)
                {
                    Console.WriteLine("Depth must be greater than 0");
                    return;
                }
                else if (r > 8)
                {
                    Console.WriteLine("This could take a long time... Just FYI");
                }
                // As with perft, "divide 3" calls Divide(2), whose root moves each get a GetPerft
                // to level 1.
                r--;
                Divide(r);
                return;
            }
            else if (str == "nopost")
            {
                Evaluation.ShowThinking = false;
                return;
            }
            else if (str.Length > 5 && str.Substring(0, 4) == "ping")
            {
                // Commands are handled in order on one thread, so the pong comes only after every
                // earlier line has been processed.
                Console.WriteLine("pong " + str.Substring(5));
                return;
            }
            else if (str.Length > 5 && str.Substring(0, 4) == "swap")
            {
                string squaresText = str.Substring(5).Trim();
                // "swap e4d5" reads the two squares that follow the command word.
                Square from = Util.Square(squaresText.Substring(0, 2));
                Square to = Util.Square(squaresText.Substring(2, 2));

                // The capture is built from squares alone, with Queen in the promotion field, which
                // Swap ignores since it reads only the from and to squares; it is scored for the
                // side to move.
                uint m = (uint)((int)from | (int)to << 6 | (int)Common.PieceType.Queen << 18);
                int swp = game.GameBoard.Swap(m, game.GameBoard.WhosTurn, true);
                Console.WriteLine("Swap Value: {0}", swp, m);


            }
            else if (str == "swaps")
            {
                // All captures are copied out and the move list is closed before any exchange is
                // scored, then each capture's Swap value is printed for the side to move.
                List<uint> captures = new List<uint>();
                game.GameBoard.InitMoves();
                game.GameBoard.GenerateCaptures();

                for (int x = 0; x < game.GameBoard.NumGeneratedMoves(); x++)
                {
                    captures.Add(game.GameBoard.GeneratedMove(x));
                }

                game.GameBoard.DoneMoves();

                foreach (uint ml in captures)
                {
                    int swp = game.GameBoard.Swap(ml, game.GameBoard.WhosTurn, true);
                    DMove mlx = Util.IntMoveToDMove(ml);
                    Console.WriteLine("Swap {0}{1}: {2}", mlx.From.ToString(), mlx.To.ToString(), swp, ml);
                }
            }
            else if (str.Length > 9 && str.Substring(0, 8) == "usermove")
            {
                // "usermove e2e4" counts the move against the mover's control in the same way
                // ComputeMove does, stops and joins any running search, plays and commits the
                // move, and then starts thinking unless in force mode.
                string moveText = str.Substring(9).Trim();
                if (game.GameBoard.WhosTurn == Common.PlayerColor.White)
                {
                    Evaluation.MovesRemainingPerControlWhite--;
                    if (Evaluation.MovesRemainingPerControlWhite < 1)
                    {
                        Evaluation.MovesRemainingPerControlWhite = Evaluation.MovesPerControlWhite;
                    }
                }
                else
                {
                    Evaluation.MovesRemainingPerControlBlack--;
                    if (Evaluation.MovesRemainingPerControlBlack < 1)
                    {
                        Evaluation.MovesRemainingPerControlBlack = Evaluation.MovesPerControlBlack;
                    }
                }

                // A search still running (analysis) is stopped and waited for before its board
                // changes.
                if (Busy)
                {
                    StopThinking();
                    thinkingThread.Join();
                }
                PlayMoveByString(moveText);

                if (!forceMode)
                {
                    StartThinking();
                }
            }
            else if (str.Length > 6 && str.Substring(0, 5) == "audit")
            {
                // The rest of the line after "audit " is the path of the PGN file to replay.
                Audit(str.Substring(6).Trim());
                return;
            }
            else if (str == "board")
            {
                DrawBoard(game.GameBoard);
                return;
            }
            else if (str == "help")
            {
                // Lists the commands meant for manual use; the protocol commands are not listed.
                Console.WriteLine("available commands");
                Console.WriteLine(" uci - activate UCI mode (xboard mode is the default)");
                Console.WriteLine(" xboard - switch back to xboard mode");
                Console.WriteLine(" rgstat <int> - generate <int> random games and report statistics");
                Console.WriteLine(" setboard <fen> - set the board to the FEN string");
                Console.WriteLine(" perft <ply> - compute perft stats for the current position");
                Console.WriteLine(" divide <ply> - perft for each available move");
                Console.WriteLine(" test <1-6> - internal perft test suite");
                Console.WriteLine(" zob - show current ZOB and FEN for board");
                Console.WriteLine(" bb <long> - print a board representation for the given ulong");
                Console.WriteLine(" score - show score for current board");
                Console.WriteLine(" board - print the current board");
                Console.WriteLine(" audit <pgn file> - replay the games of a PGN file and report how they ended");
                Console.WriteLine("");
            }


        }
        #endregion

        #region DrawOccupied

        /// <summary>
        /// Prints a 64-bit board as eight rows of eight, square 0 first. Each square whose value
        /// has a bit in common with board prints 'x' and each other square prints '.'; the square
        /// equal to occ prints 'O'.
        /// </summary>
        private static void DrawOccupied(ulong board, uint occ)
        {
            for (int y = 0; y < 64; y++)
            {
                if (occ == y)
                {
                    Console.Write("O");
                }
                else
                {
                    // Each index is turned into a Square and its conversion to ulong is tested
                    // against board.
                    ulong val = (ulong)new Square(y);
                    if ((board & val) > 0)
                    {
                        Console.Write("x");
                    }
                    else
                    {
                        Console.Write(".");
                    }
                }

                // Ends a row after every eighth square: indices 7, 15, and so on.
                if (y % 8 == 7)
                {
                    Console.WriteLine("");
                }

            }
        }

        #endregion

        #region MakeMoveByString

        /// <summary>
        /// Makes a coordinate move such as "e2e4" or "e7e8n" on the game board without recording it
        /// in the game history. A four-character move still carries Queen in the promotion field.
        /// UnMakeMoveByString takes such moves back.
        /// </summary>
        private static void MakeMoveByString(string movestr)
        {
            string f = movestr.Substring(0, 2);
            string t = movestr.Substring(2, 2);

            Common.PieceType p = Common.PieceType.Queen;
            if (movestr.Length == 5)
            {
                string pg = movestr.Substring(4).ToLower();
                if (pg == "r")
                {
                    p = Common.PieceType.Rook;
                }
                else if (pg == "n")
                {
                    p = Common.PieceType.Knight;
                }
                else if (pg == "b")
                {
                    p = Common.PieceType.Bishop;
                }
            }


            // Packs the from square into bits 0-5, the to square into bits 6-11 and the promotion
            // type into bits 18-20, the layout MakeMoveAI's arguments are taken from.
            uint bits = (uint)((int)Util.Square(f) & 0x3f | (int)Util.Square(t) << 6) | ((uint)p << 18);
            game.GameBoard.MakeMoveAI((byte)(bits & 0x3f), (byte)((bits >> 6) & 0x3f), (byte)((bits >> 18) & 0x7));
        }
        #endregion

        #region CommitLastMove

        /// <summary>
        /// Plays a coordinate move of the game and commits it to the game history.
        /// </summary>
        private static void PlayMoveByString(string movestr)
        {
            // CommitLastMove must follow the move immediately, because it reads the board's
            // details of the most recent move.
            MakeMoveByString(movestr);
            CommitLastMove((byte)Util.Square(movestr.Substring(0, 2)), (byte)Util.Square(movestr.Substring(2, 2)));
        }

        /// <summary>
        /// Records the move just made on the game board in the game history, in the layout the
        /// generator uses (moving piece, captured piece, and None in the promotion field unless
        /// the move promoted).
        /// </summary>
        private static void CommitLastMove(byte from, byte to)
        {
            Board b = game.GameBoard;
            // Reads the board just after the move. For a promotion, the moving piece is recorded
            // as Pawn and the piece now standing on to is the promotion type; otherwise the piece
            // on to is the mover and the promotion field is None. For example, g1f3 with a knight
            // records Knight with promotion None.
            bool promoted = b.LastMoveType == MoveTypeAI.Promotion;
            uint piece = (uint)(promoted ? Common.PieceType.Pawn : b.GetPieceType(to));
            uint promote = (uint)(promoted ? b.GetPieceType(to) : Common.PieceType.None);
            // Packs from, to, moving piece (bits 12-14), captured piece (bits 15-17) and promotion
            // (bits 18-20) before handing the move to the game.
            game.CommitLastMove((uint)(from | to << 6) | piece << 12 | (uint)b.CapturedPieceType << 15 | promote << 18);
        }
        #endregion

        #region DrawBoard

        /// <summary>
        /// Prints the board with rank 8 at the top. The square index is row * 8 + column, so index
        /// 0 is a8 and index 63 is h1, the layout that ConvertSANtoCoordinates also uses.
        /// </summary>
        private static void DrawBoard(Board board)
        {
            Console.WriteLine("  abcdefgh");
            for (int x = 0; x < 8; x++)
            {
                Console.Write("{0} ", (8 - x));
                for (int y = 0; y < 8; y++)
                {
                    int pos = x * 8 + y;
                    string r = "?";
                    if (board.GetPieceType(pos) == Common.PieceType.None)
                    {
                        r = ".";
                    }
                    else if (board.GetPieceType(pos) == Common.PieceType.Knight)
                    {
                        r = "N";
                    }
                    else
                    {
                        r = board.GetPieceType(pos).ToString().Substring(0, 1);
                    }
                    // Black pieces are printed in lower case and white pieces in upper case.
                    if (board.GetPieceColor(pos) == Common.PlayerColor.Black)
                    {
                        r = r.ToLower();
                    }
                    Console.Write("{0}", r);
                }
                Console.WriteLine(" {0}", (8 - x));
            }
            Console.WriteLine("  abcdefgh");
        }
        #endregion

        #region UnMakeMoveByString

        /// <summary>
        /// Takes back a coordinate move made with MakeMoveByString. Only the two squares are
        /// passed, so moves must be taken back in reverse order of making, most recent first.
        /// </summary>
        private static void UnMakeMoveByString(string movestr)
        {
            string f = movestr.Substring(0, 2);
            string t = movestr.Substring(2, 2);

            NewMove move = new NewMove();
            move.From = (byte)Util.Square(f);
            move.To = (byte)Util.Square(t);

            game.GameBoard.UnmakeMoveAI(move.From, move.To);
        }
        #endregion

        #region ConvertSANtoCoordinates

        /// <summary>
        /// Turns a SAN move into from square, to square and promotion type. For piece moves it
        /// receives the text after the piece letter; for pawn moves it receives the whole token. It
        /// finds the target square and any disambiguation, then searches the generated moves for
        /// one made by a piece of type which that lands on the target and fits the given origin. It
        /// throws when no move matches.
        /// </summary>
        private static NewMove ConvertSANtoCoordinates(Board b, Common.PieceType which, string val)
        {
            string init_file = "";

            string init_rank = "";

            string final_file = "";

            string final_rank = "";


            string ffile = "abcdefgh";
            string frank = "12345678";

            // Only R, N and B are looked for, so promotionType stays Queen for a "=Q" promotion
            // and for any text without those letters.
            string promotionLetters = "RNB";


            Common.PieceType promotionType = Common.PieceType.Queen;
            int targetFile = -1;
            int targetRank = -1;
            int originFile = -1;
            int originRank = -1;
            // Castling is resolved as a king move to the g-file (file 7) for O-O or the c-file
            // (file 3) for O-O-O, on rank 1 for White and rank 8 for Black.
            if (val == "O-O")
            {
                if (b.WhosTurn == Common.PlayerColor.Black)
                {
                    targetRank = 8;
                    targetFile = 7;
                }
                else
                {
                    targetRank = 1;
                    targetFile = 7;
                }
            }
            else if (val == "O-O-O")
            {
                if (b.WhosTurn == Common.PlayerColor.Black)
                {
                    targetRank = 8;
                    targetFile = 3;
                }
                else
                {
                    targetRank = 1;
                    targetFile = 3;
                }
            }
            else
            {
                //get target square
                for (int i = 0; i < val.Length; i++)
                {
                    // The first file letter and first rank digit go to init_file and init_rank,
                    // and any later ones to final_file and final_rank. For "bd7" from "Nbd7", the
                    // files are b then d, so the origin file is 2 and the target is file 4, rank
                    // 7. For "exd5", the origin file is 5 and the target is d5. For "1e2" from
                    // "R1e2", the origin rank is 1 and the target is e2.
                    string proc = val.Substring(i, 1);

                    if (ffile.Contains(proc))
                    {

                        if (init_file == "")
                        {
                            init_file = proc;
                        }
                        else
                        {
                            final_file = proc;
                        }
                    }

                    if (frank.Contains(proc))
                    {


                        if (init_rank == "")
                        {
                            init_rank = proc;
                        }
                        else
                        {
                            final_rank = proc;
                        }


                    }

                    // Files are lower case, so an upper-case B here can only be a promotion letter
                    // and not the b-file.
                    if (promotionLetters.Contains(proc))
                    {
                        if (proc == "N")
                        {
                            promotionType = Common.PieceType.Knight;
                        }
                        else if (proc == "B")
                        {
                            promotionType = Common.PieceType.Bishop;
                        }
                        else if (proc == "R")
                        {
                            promotionType = Common.PieceType.Rook;
                        }


                    }
                }
                // With a single file letter, that letter is the target. With two, the first
                // restricts the origin, and the origin stays -1, meaning any file, otherwise.
                if (final_file == "")
                {
                    targetFile = fileToInt[init_file];
                }
                else
                {
                    originFile = fileToInt[init_file];
                    targetFile = fileToInt[final_file];
                }
                if (final_rank == "")
                {
                    targetRank = Convert.ToInt16(init_rank);
                }
                else
                {
                    originRank = Convert.ToInt16(init_rank);
                    targetRank = Convert.ToInt16(final_rank);
                }
            }
            //we need to find an originating square, we assume the move coming in is legal and do not check it.
            if (targetRank == -1 && targetFile == -1)
            {
                throw new Exception("destination square is ambiguous");
            }

            // All captures and then all non-captures are gathered into one list and the move list
            // is closed before matching, so the board queries below run with no open list.
            List<uint> moves = new List<uint>();
            b.InitMoves();
            b.GenerateCaptures();

            for (int i = 0; i < b.NumGeneratedMoves(); i++)
            {
                moves.Add(b.GeneratedMove(i));
            }
            b.GenerateNonCaptures();
            for (int i = 0; i < b.NumGeneratedMoves(); i++)
            {
                moves.Add(b.GeneratedMove(i));
            }

            b.DoneMoves();

            NewMove act = null;

            foreach (uint m in moves)
            {

                int move = (int)m;

                // Decodes the candidate: promotion type from bits 18-20, to square from bits 6-11,
                // from square from bits 0-5. Rank is 8 - index / 8 and file is index % 8 + 1, so
                // index 27 is rank 5, file 4: d5.
                int pr = (move >> 18)&0x7;
                int st = (move >> 6) & 0x3f;
                int sf = move & 0x3f;
                int rto = 8 - (st / 8);
                int fto = (st % 8) + 1;


                // The piece on the from square must be of the requested type, and the move must
                // land on the target. An origin rank or file of -1 puts no limit on the origin.
                if (which == b.GetPieceType(sf) && fto == targetFile && rto == targetRank)
                {
                    int rto2 = 8 - (sf / 8);
                    int fto2 = (sf % 8) + 1;

                    if (originRank <= -1 || originRank == rto2)
                    {
                        if (originFile <= -1 || originFile == fto2)
                        {
                            // Any promotion that matches is rewritten to the requested type, so
                            // whichever promotion is kept below carries the piece named in the
                            // text.
                            if (pr != 0)
                            {

                                //promotion happens:
                                if (Common.PieceType.Queen == promotionType)
                                {
                                    pr = (int)Common.PieceType.Queen;
                                }
                                else if (Common.PieceType.Rook == promotionType)
                                {
                                    pr = (int)Common.PieceType.Rook;
                                }
                                else if (Common.PieceType.Knight == promotionType)
                                {
                                    pr = (int)Common.PieceType.Knight;
                                }
                                else if (Common.PieceType.Bishop == promotionType)
                                {
                                    pr = (int)Common.PieceType.Bishop;
                                }
                                else
                                {
                                    //default to queen
                                    pr = (int)Common.PieceType.Queen;
                                }

                            }

                            // A later match replaces an earlier one, so when several moves fit,
                            // the last one in the list is returned.
                            act = new NewMove();
                            act.From = (byte)sf;
                            act.To = (byte)st;
                            act.PromoteType = (byte)pr;
                        }
                    }
                }


            }
            if (act == null)
            {
                throw new Exception("specified move not found on the board");
            }

            return act;
        }

        #endregion

        #region Audit

        /// <summary>
        /// Replays every game in a PGN file and counts how each one ended. Tag lines beginning with
        /// '[' separate games, and the first move line after them starts a new game. Each move
        /// token is converted with ConvertSANtoCoordinates and made on a fresh board. Mate and
        /// stalemate are found after each move, and a result token also ends a game. The summary
        /// gives each count with its share of the game total, then elapsed time and games per
        /// second.
        /// </summary>
        private static void Audit(string path)
        {
            System.Diagnostics.Stopwatch os = new System.Diagnostics.Stopwatch();
            os.Start();

            System.IO.StreamReader sr = null;
            try
            {
                // When the file cannot be opened, the error is printed and no summary is given.
                sr = new System.IO.StreamReader(new System.IO.FileStream(path, System.IO.FileMode.Open));
            }
            catch (Exception x)
            {
                Console.WriteLine("Error opening {0} : {1}", path, x.Message);
                return;
            }

            Game gm = new Game();
            // True while no game is open. It is set false when a game's first move line is read
            // and true again when that game's ending is counted.
            bool complete = true;

            int gamenum = 0;

            //counters
            int checkmate = 0;
            int stalemate = 0;
            int fiftymove = 0;
            int repetition = 0;
            int moveslost = 0;


            // True while the moves of a game are being read. A tag line or a result token clears
            // it, so the next move line counts as a new game.
            bool hold = false;
            while (!sr.EndOfStream)
            {

                string str = sr.ReadLine();
                string str2 = str.Trim();
                if (str2 == "")
                {
                    continue;
                }

                // A tag line while a game is still open, with no ending counted yet, throws.
                if (str2.Substring(0, 1) == "[")
                {
                    if (!complete)
                    {
                        throw new Exception("New game definition before game ending!");
                    }
                    hold = false;
                    continue;
                }
                if (!hold)
                {
                    gamenum++;
                    hold = true;
                    complete = false;
                }
                //process all the moves in a game.

                string[] mvs = str2.Split(' ');

                bool showEndGame = false;
                foreach (string mv in mvs)
                {

                    // Check marks are dropped before parsing; other suffixes stay in the token.
                    string fo = mv.Replace("+", "");

                    // Tokens made only of digits and dots, such as "12." or "12...", are move
                    // numbers and are skipped.
                    System.Text.RegularExpressions.Regex rge1 = new Regex("^[0-9\\.]+$");
                    NewMove mve = null;

                    if (!rge1.IsMatch(fo))
                    {

                        // A token that starts with a lower-case letter is a pawn move. The whole
                        // token is passed on, so the origin file of a pawn capture such as "exd5"
                        // is kept.
                        if (Char.IsLower(fo, 0))
                        {
                            //must be a pawn move
                            mve = ConvertSANtoCoordinates(gm.GameBoard, Common.PieceType.Pawn, fo);

                        }
                        else if (fo == "1-0" || fo == "0-1" || fo == "1/2-1/2")
                        {
                            // A result token ends the game at this token even if the board shows
                            // no mate or stalemate.
                            showEndGame = true;
                            hold = false;
                        }
                        else
                        {
                            // A piece move that comes after the current game has been counted
                            // throws.
                            if (complete)
                            {
                                throw new Exception("The game has already ended, why is there more tokens in the pgn?");
                            }
                            Common.PieceType p = Common.PieceType.None;
                            // King moves and both castling tokens are resolved as king moves, and
                            // castling text is passed on whole.
                            if (fo.Substring(0, 1) == "K" || fo == "O-O" || fo == "O-O-O")
                            {
                                p = Common.PieceType.King;
                            }
                            else if (fo.Substring(0, 1) == "N") p = Common.PieceType.Knight;
                            else if (fo.Substring(0, 1) == "B") p = Common.PieceType.Bishop;
                            else if (fo.Substring(0, 1) == "R") p = Common.PieceType.Rook;
                            else if (fo.Substring(0, 1) == "Q") p = Common.PieceType.Queen;
                            else
                            {
                                throw new Exception("Unknown piece type");
                            }

                            // The piece letter is dropped, so ConvertSANtoCoordinates sees only
                            // squares, disambiguation, and any capture or promotion marks.
                            string val = fo.Substring(1);
                            if (fo == "O-O" || fo == "O-O-O")
                            {
                                val = fo;
                            }

                            mve = ConvertSANtoCoordinates(gm.GameBoard, p, val);
                        }

                        // Stays Normal unless the no-legal-move test below sets mate or stalemate.
                        MoveResult result = MoveResult.Normal;

                        if (mve != null)
                        {
                            // The square indices found by ConvertSANtoCoordinates are packed as
                            // they are, and the promotion type is masked to three bits.
                            uint m = (uint)(mve.From & 0x3f | (mve.To & 0x3f) << 6 | (mve.PromoteType & 0x7) << 18);
                            // The move is made without a legality check, relying on the PGN moves
                            // being legal.
                            gm.GameBoard.MakeMoveAI((byte)(m & 0x3f), (byte)((m >> 6) & 0x3f), (byte)((m >> 18) & 0x7));
                            // Mate and stalemate are found by checking for no legal reply after
                            // each move. result only holds draw flags that are set in this block.
                            if (!gm.GameBoard.HasAMove())
                            {
                                if (gm.GameBoard.MyKingIsInCheck())
                                {
                                    result = MoveResult.GameOverCheckmate;
                                    gm.GameBoard.GameState = GameStatus.Checkmate;
                                }
                                else
                                {
                                    result = MoveResult.GameOverStalemate;
                                    gm.GameBoard.GameState = GameStatus.Stalemate;
                                }
                            }

                            if (result != MoveResult.GameOverStalemate)
                            {
                                if ((result & MoveResult.DrawFiftyMoveRule) == MoveResult.DrawFiftyMoveRule)
                                    gm.GameBoard.GameState = GameStatus.Draw;
                                if ((result & MoveResult.GameOverRepetition) == MoveResult.GameOverRepetition)
                                    gm.GameBoard.GameState = GameStatus.Draw;
                            }
                        }
                        // A game is counted when the board's state leaves InProgress or when a
                        // result token arrives.
                        if (gm.GameBoard.GameState != GameStatus.InProgress || showEndGame)
                        {
                            if (gm.GameBoard.GameState == GameStatus.Checkmate)
                                checkmate++;
                            else if (gm.GameBoard.GameState == GameStatus.Stalemate)
                            {
                                stalemate++;
                            }
                            else if ((result & MoveResult.DrawFiftyMoveRule) == MoveResult.DrawFiftyMoveRule)
                                fiftymove++;
                            else if ((result & MoveResult.GameOverRepetition) == MoveResult.GameOverRepetition)
                                repetition++;
                            else if (showEndGame)
                            {
                                // A result token for a game with no detected mate or stalemate is
                                // counted in moveslost, which the summary prints on its
                                // "Insufficient" line. A result token after a detected ending adds
                                // nothing, because complete is already true.
                                if (!complete)
                                {
                                    moveslost++;
                                }
                            }
                            else
                            {
                                throw new Exception("Unknown ending");
                            }

                            // Closes the game, gives the next game a fresh board, and skips the
                            // rest of the tokens on this line.
                            complete = true;
                            gm = new Game();
                            break;
                        }

                    }
                }

            }

            sr.Close();
            os.Stop();
            // Each share divides by gamenum; a file with no games gives 0/0, which prints as NaN.
            Console.WriteLine("Summary:");
            Console.WriteLine("  Checkmate {0} ({1})", checkmate.ToString("N0", new System.Globalization.CultureInfo("en-US")),
                ((float)checkmate / gamenum).ToString("0.######"));
            Console.WriteLine("  FiftyMoves {0} ({1})", fiftymove.ToString("N0", new System.Globalization.CultureInfo("en-US")),
                ((float)fiftymove / gamenum).ToString("0.######"));
            Console.WriteLine("  Insufficient {0} ({1})", moveslost.ToString("N0", new System.Globalization.CultureInfo("en-US")),
            ((float)moveslost / gamenum).ToString("0.######"));
            Console.WriteLine("  Repetition {0} ({1})", repetition.ToString("N0", new System.Globalization.CultureInfo("en-US")),
                ((float)repetition / gamenum).ToString("0.######"));
            Console.WriteLine("  Stalemate {0} ({1})", stalemate.ToString("N0", new System.Globalization.CultureInfo("en-US")),
                ((float)stalemate / gamenum).ToString("0.######"));

            float elapsedSeconds = (float)os.ElapsedMilliseconds / 1000;
            float gamesPerSecond = (float)gamenum / elapsedSeconds;
            float secondsPerGame = (float)os.ElapsedMilliseconds / 1000 / gamenum;
            Console.WriteLine("Count: {0}   Elapsed: {1}  ({2} Hz / {3} s)", gamenum.ToString("N0", new System.Globalization.CultureInfo("en-US")), 
                elapsedSeconds.ToString("0.####"), gamesPerSecond.ToString("0.##"), secondsPerGame.ToString("0.#########"));
        }
        #endregion

        #region StartThinking

        /// <summary>
        /// Starts a search for the side to move. It stops any pondering and waits for it, resets
        /// the shared result fields, and launches ComputeMove on a background thread. The caller
        /// returns at once; the Main loop plays the move when the search ends.
        /// </summary>
        private static void StartThinking()
        {
            moveTimer.Restart();

            // Pondering must end before the new search, because both use Evaluation's static
            // search state and the ponderings dictionary. Joining the thread ensures the ponder
            // thread no longer writes either of them while ComputeMove reads them.
            if (ponderThread != null)
            {
                Evaluation.Stop = true;
                ponderThread.Join();
                ponderThread = null;
            }

            // bestMove is zeroed so that an old move is not sent again, and Busy is set before the
            // thread starts, so the Main loop never sees Busy false while the new search is
            // pending.
            bestMove = 0;
            Busy = true;
            analyze = false;
            // This must be cleared before the search starts, because a previous "stop" or ponder
            // stop would otherwise end the new search at once, and a "stop" that comes right
            // after must not be undone by the search thread.
            Evaluation.Stop = false;
            thinkingThread = new Thread(ComputeMove);
            // Background threads: a search or ponder still running does not keep the program
            // from ending on quit.
            thinkingThread.IsBackground = true;
            thinkingThread.Start();
        }
        #endregion

        #region Main

        /// <summary>
        /// Sets up a large buffered standard input, initialises the evaluator, the Gaviota
        /// tablebases and the opening book, creates the game, and starts the input thread. It then
        /// polls every 100 ms, and when a search has finished with a move it plays the move on the
        /// game board, commits it, optionally starts pondering, and prints it. The engine's own
        /// moves are played on the game board only in this loop.
        /// </summary>
        static void Main(string[] args)
        {
            System.IO.Stream inputStream = Console.OpenStandardInput(inputBuffer.Length);

            // The reader decodes input as UTF-8 and is told not to detect byte order marks. Its
            // buffer has the same 16384-byte size as the stream.
            Console.SetIn(new System.IO.StreamReader(inputStream, System.Text.Encoding.UTF8, false, inputBuffer.Length));

            Console.WriteLine("Prirotia v1.2 32 bit (June 15, 2013) by Jane Roe & John Doe\n * xboard/uci interface active\n");

            Evaluation.Init();

            // Tablebase files are looked up under "EGTB", and both the tablebases and the book
            // open their files through WindowsStreamCreator.
            Gaviota.EGTB.Init("EGTB", new WindowsStreamCreator());
            OpeningBook.Init("", new WindowsStreamCreator());
            game = new Game();
            inputThread = new Thread(InputThread);
            inputThread.Start();
            while (running)
            {
                Thread.Sleep(100);

                if (!Busy)
                {
                    // When an analysis search has ended, its move is dropped here, before the play
                    // step below, and analysis mode is left.
                    if (AnalyzeMode)
                    {
                        bestMove = 0;
                        AnalyzeMode = false;
                    }

                    if ((!analyze) && (bestMove > 0))
                    {
                        if (Evaluation.MateDepth > 0)
                        {
                            Console.WriteLine("{0} mate in {1}", Evaluation.MateColor.ToString(), Evaluation.MateDepth);
                        }
                        // Plays the chosen move and commits the packed value as it is, since it
                        // already holds the piece fields that the generator filled in.
                        game.GameBoard.MakeMoveAI((byte)(bestMove & 0x3f), (byte)((bestMove >> 6) & 0x3f), (byte)((bestMove >> 18) & 0x7));
                        game.CommitLastMove(bestMove);

                        string output = "bestmove ";
                        if (xboard_mode)
                        {
                            output = "move ";
                        }

                        // Output is the from and to squares, followed for a promotion by the piece
                        // letter. xboard gets '=' and an upper-case letter after "move "; UCI gets
                        // the letter without '=' after "bestmove ", and the whole line is
                        // lowercased.
                        output = output + Util.Square(bestMove & 0x3f).ToString() + Util.Square((bestMove >> 6) & 0x3f).ToString();
                        Common.PieceType r = (Common.PieceType)((bestMove >> 18) & 7);
                        if (r == Common.PieceType.Queen || r == Common.PieceType.Rook || r == Common.PieceType.Knight || r == Common.PieceType.Bishop)
                        {
                            if (xboard_mode)
                            {
                                output = output + '=';
                            }
                            if (r == Common.PieceType.Queen) output = output + 'Q';
                            else if (r == Common.PieceType.Rook) output = output + 'R';
                            else if (r == Common.PieceType.Knight) output = output + 'N';
                            else if (r == Common.PieceType.Bishop) output = output + 'B';

                            if (!xboard_mode)
                            {
                                output = output.ToLower();
                            }
                        }
                        // Resets the handoff state and stops the move timer before pondering
                        // starts, so the next search begins from a clean state.
                        Busy = false;
                        bestMove = 0;
                        moveTimer.Stop();
                        // Pondering starts on its own copy of the board before the move is
                        // announced, so a reply at once finds the thread running and cannot change
                        // the board while it is copied.
                        if (PonderingEnabled)
                        {
                            // The ponder thread works on a new Board built from the game board, so
                            // its make and unmake calls never touch the game board that input
                            // commands use. It is a background thread, so it does not keep the
                            // program alive after quit.
                            ponderThread = new Thread(PonderMove);
                            ponderThread.IsBackground = true;
                            Evaluation.Stop = false;
                            ponderThread.Start(new Board(game.GameBoard));
                        }
                        Console.WriteLine(output);
                        // Flushes so that the move reaches the GUI at once instead of waiting in
                        // the output buffer.
                        Console.Out.Flush();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Opens the tablebase and book files for the engine: read-only access that lets other
        /// readers share the file. FileStream throws when the file does not exist.
        /// </summary>
        public class WindowsStreamCreator : Common.IStreamCreator
        {
            public System.IO.Stream OpenStream(string path)
            {
                return new System.IO.FileStream(path,
                                                    System.IO.FileMode.Open,
                                                    System.IO.FileAccess.Read,
                                                    System.IO.FileShare.Read);
            }
        }
    }
}
