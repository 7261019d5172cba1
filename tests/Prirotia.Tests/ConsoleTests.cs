/*
 * Drives the built engine program through an EngineProcess: it sends text commands, waits for
 * matching output lines, and checks the replies against the Chess helper's legal moves and FENs.
 * The tests cover the UCI and xboard protocols, perft and divide, time controls, pondering, the
 * opening book, the tablebase option, debugging printouts, random games and PGN audits. Each test
 * starts its own process inside a using block, so no engine state carries over between tests. The
 * zob reply, "zob <key> for fen <fen>", is the usual way to read the engine's board back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prirotia.Chess;
using Xunit;

namespace Prirotia.Tests
{
    /// <summary>
    /// The console's jobs, through the built engine program.
    /// </summary>
    public class ConsoleTests
    {
        private static string BestMove(EngineProcess e)
        {
            // Returns the text after "bestmove " (9 characters) on the first line that starts with
            // it.
            return e.WaitFor(l => l.StartsWith("bestmove ")).Substring(9);
        }

        private static string XboardMove(EngineProcess e)
        {
            // Returns the text after the xboard "move " prefix (5 characters).
            return e.WaitFor(l => l.StartsWith("move ")).Substring(5);
        }

        [Fact]
        public void StartsAndAnswersProtocolCommands()
        {
            using (EngineProcess e = new EngineProcess())
            {
                e.WaitFor(l => l.StartsWith("Prirotia v1.2"));
                e.Send("isready");
                e.WaitFor(l => l == "readyok");
                // HashSize is set before uci, so the option list must then show 16 as its default.
                e.Send("setoption name HashSize value 16", "uci");
                List<string> uci = e.ReadUntil(l => l == "uciok");
                Assert.Contains("id name Prirotia", uci);
                Assert.Contains(uci, l => l.StartsWith("option name OwnBook type check"));
                Assert.Contains(uci, l => l.StartsWith("option name HashSize type combo default 16 "));
                e.Send("zob");
                string zob = e.WaitFor(l => l.StartsWith("zob "));
                // The engine's key for the start position must equal the one the library computes
                // for a new game.
                Assert.Equal("zob " + new Game().GameBoard.PieceZob + " for fen " + Chess.Start, zob);
                // quit ends a search that has no limit of its own.
                e.Send("go infinite");
                Assert.True(e.Quit());
            }
        }

        [Fact]
        public void PerftCountsTheStartPosition()
        {
            using (EngineProcess e = new EngineProcess())
            {
                e.Send("perft 4");
                List<string> lines = e.ReadUntil(l => l.StartsWith("Count: "));
                // 20, 400, 8902 and 197281 are the start position's node counts at depths 1 to 4,
                // each printed between " Nodes: " and a space.
                foreach (string nodes in new[] { "20", "400", "8902", "197281" })
                {
                    Assert.Contains(lines, l => l.Contains(" Nodes: " + nodes + " "));
                }
            }
        }

        [Fact]
        public void PerftTestSuiteHasNoFailures()
        {
            using (EngineProcess e = new EngineProcess())
            {
                e.Send("test 4");
                // The whole suite can take long, so a larger wait argument is passed, and the
                // summary must report zero failures.
                Assert.Equal("Total of 0 failures", e.WaitFor(l => l.StartsWith("Total of "), 240));
            }
        }

        [Theory]
        [InlineData("4k3/8/8/8/1b6/8/3N4/4K3 w - - 0 1")]       // the knight is pinned
        [InlineData("4k3/8/8/8/1b6/8/8/R3K2R w KQ - 0 1")]      // white is in check
        [InlineData("r3k2r/p1ppqpb1/bn2pnp1/3PN3/1p2P3/2N2Q1p/PPPBBPPP/R3K2R w KQkq - 0 1")]
        public void DivideTotalsMatchPerft(string fen)
        {
            using (EngineProcess e = new EngineProcess())
            {
                e.Send("setboard " + fen, "perft 3");
                string leaves = e.ReadUntil(l => l.StartsWith("Count: ")).First(l => l.StartsWith("Perft Depth: 2 "));
                e.Send("divide 3");
                string total = e.WaitFor(l => l.StartsWith("Total: "));
                // The sixth space-separated token of the "Perft Depth: 2" line must equal the
                // number after "Total: " printed by divide 3.
                Assert.Equal(leaves.Split(' ')[5], total.Substring(7));
            }
        }

        [Fact]
        public void PlaysLegalMovesInXboardMode()
        {
            using (EngineProcess e = new EngineProcess())
            {
                List<string> moves = new List<string>();
                e.Send("xboard", "new", "sd 3");
                for (int turn = 0; turn < 3; turn++)
                {
                    // The user side always plays the alphabetically first legal move, so the
                    // user's moves depend only on the engine's replies.
                    string mine = Chess.LegalCoordinates(Chess.Start, moves.ToArray()).OrderBy(m => m).First();
                    moves.Add(mine);
                    e.Send("usermove " + mine);
                    string reply = XboardMove(e);
                    Assert.Contains(reply, Chess.LegalCoordinates(Chess.Start, moves.ToArray()));
                    moves.Add(reply);
                }
                e.Send("zob");
                // The engine's board, read back through zob, must end with the library's FEN after
                // all six moves.
                Assert.EndsWith(Util.Fen(Chess.Position(Chess.Start, moves.ToArray())), e.WaitFor(l => l.StartsWith("zob ")));
                // A move that comes while an analysis runs stops it before the board changes.
                e.Send("force", "sd 30", "analyze");
                // The pause lets the analysis get under way before the move arrives.
                System.Threading.Thread.Sleep(500);
                moves.Add(Chess.LegalCoordinates(Chess.Start, moves.ToArray()).OrderBy(m => m).First());
                e.Send("usermove " + moves[^1], "zob");
                Assert.EndsWith(Util.Fen(Chess.Position(Chess.Start, moves.ToArray())), e.WaitFor(l => l.StartsWith("zob ")));
            }
        }

        [Fact]
        public void PlaysLegalMovesInUciMode()
        {
            using (EngineProcess e = new EngineProcess())
            {
                e.Send("uci", "position startpos moves e2e4 e7e5 g1f3", "go depth 4");
                Assert.Contains(BestMove(e), Chess.LegalCoordinates(Chess.Start, "e2e4", "e7e5", "g1f3"));
                e.Send("position startpos moves d2d4", "go movetime 500");
                Assert.Contains(BestMove(e), Chess.LegalCoordinates(Chess.Start, "d2d4"));
                // position startpos with no moves must put the board back to the start FEN.
                e.Send("position startpos", "zob");
                Assert.EndsWith(" for fen " + Chess.Start, e.WaitFor(l => l.StartsWith("zob ")));
                e.Send("go infinite");
                System.Threading.Thread.Sleep(500);
                // go infinite has no limit of its own, so stop is what ends it and brings out a
                // best move.
                e.Send("stop");
                Assert.Contains(BestMove(e), Chess.LegalCoordinates(Chess.Start));
            }
        }

        [Fact]
        public void PromotesTakesEnPassantAndReportsMate()
        {
            using (EngineProcess e = new EngineProcess())
            {
                e.Send("uci", "position fen 8/4P3/8/8/8/8/k7/4K3 w - - 0 1", "go depth 3");
                Assert.Equal("e7e8q", BestMove(e));
                // Taking en passant is black's only legal move here.
                e.Send("position fen 7k/5K2/6P1/8/2p5/2P5/3P4/8 w - - 0 1 moves d2d4", "go depth 3");
                Assert.Equal("c4d3", BestMove(e));
                // Only castling mates: the rook alone on f1 leaves the king g2.
                e.Send("position fen 8/8/7N/8/8/2N2k2/3P3P/2B1K2R w K - 0 1", "go depth 3");
                // The lines up to bestmove must include one that reports a mate.
                List<string> lines = e.ReadUntil(l => l.StartsWith("bestmove "));
                Assert.Contains(lines, l => l.Contains(" mate in "));
                Assert.Equal("bestmove e1g1", lines[^1]);
                e.Send("xboard", "setboard 8/4P3/8/8/8/8/k7/4K3 w - - 0 1", "sd 3", "go");
                // In xboard mode the same promotion is printed as e7e8=Q.
                Assert.Equal("e7e8=Q", XboardMove(e));
            }
        }

        [Fact]
        public void TimeControlsBoundTheSearch()
        {
            using (EngineProcess e = new EngineProcess())
            {
                // st 1 asks for about one second per move, and the test only requires a move
                // within ten seconds.
                e.Send("xboard", "new", "st 1");
                DateTime started = DateTime.Now;
                e.Send("go");
                XboardMove(e);
                Assert.True(DateTime.Now - started < TimeSpan.FromSeconds(10));
                // level 40 0:20 0 means 40 moves in 20 seconds, and xboard counts time and otim in
                // centiseconds, so each side holds 20 seconds.
                e.Send("new", "level 40 0:20 0", "time 2000", "otim 2000");
                started = DateTime.Now;
                e.Send("go");
                XboardMove(e);
                Assert.True(DateTime.Now - started < TimeSpan.FromSeconds(10));
            }
        }

        [Fact]
        public void SetboardThenZobGivesTheSameFen()
        {
            // Black to move, an en passant square and nonzero counters must all come back
            // unchanged in the zob reply.
            string fen = "r3k2r/p1ppqpb1/bn2pnp1/3PN3/1p2P3/2N2Q1p/PPPBBPPP/R3K2R b KQkq e3 7 12";
            using (EngineProcess e = new EngineProcess())
            {
                e.Send("setboard " + fen, "zob");
                Assert.EndsWith(" for fen " + fen, e.WaitFor(l => l.StartsWith("zob ")));
            }
        }

        [Fact]
        public void DebuggingCommandsPrintTheirResults()
        {
            using (EngineProcess e = new EngineProcess())
            {
                e.Send("score");
                Assert.Equal("Score: 0", e.WaitFor(l => l.StartsWith("Score: ")));
                e.Send("scorefor e2e4");
                e.WaitFor(l => l.StartsWith("Score balanced for current turn"));
                e.Send("scoresfor");
                Assert.Equal("total moves: 20", e.WaitFor(l => l.StartsWith("total moves")));
                e.Send("qscoresfor e2e4 d7d5");
                Assert.Equal("total moves: 31", e.WaitFor(l => l.StartsWith("total moves")));
                e.Send("setboard 4k3/8/8/3p4/4P3/8/8/4K3 w - - 0 1", "swap e4d5");
                // e4 takes an undefended pawn on d5 for a swap value of 100; with c6 defending,
                // the exchange comes to 0.
                Assert.Equal("Swap Value: 100", e.WaitFor(l => l.StartsWith("Swap Value")));
                e.Send("setboard 4k3/8/2p5/3p4/4P3/8/8/4K3 w - - 0 1", "swaps");
                Assert.Equal("Swap e4d5: 0", e.WaitFor(l => l.StartsWith("Swap ")));
                e.Send("bb 255");
                // 255 sets the eight lowest bits, printed as one full row of x.
                Assert.Equal("xxxxxxxx", e.WaitFor(l => l.Contains("x")));
                e.Send("board");
                List<string> board = e.ReadUntil(l => l.StartsWith("1 "));
                // The board print ends with the rank-1 line, and ranks 5 and 4 must show the d5
                // and e4 pawns.
                Assert.Contains("5 ...p.... 5", board);
                Assert.Contains("4 ....P... 4", board);
                e.Send(".");
                e.WaitFor(l => l.StartsWith("stat01: "));
                e.Send("kingsafety");
                // The first use of each toggle after start must print OFF.
                e.WaitFor(l => l == "King Safety OFF");
                e.Send("doublepawn");
                e.WaitFor(l => l == "Doubled Pawns OFF");
            }
        }

        [Fact]
        public void RandomGamesAllEnd()
        {
            using (EngineProcess e = new EngineProcess())
            {
                e.Send("rgstat 20");
                List<string> lines = e.ReadUntil(l => l.StartsWith("Count: "), 120);
                // Tally lines begin with two spaces and read "<ending> <count> (<fraction>)".
                // Their counts must add up to 20, one for each random game.
                int ended = lines.Where(l => l.StartsWith("  ")).Sum(l => int.Parse(l.Trim().Split(' ')[1]));
                Assert.Equal(20, ended);
            }
        }

        [Fact]
        public void OpeningBookAnswersFromTheBook()
        {
            // The book file lies beside the test binaries, and each of its lines starts with a
            // coordinate move followed by a space.
            string[] book = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, OpeningBook.DefaultBook));
            using (EngineProcess e = new EngineProcess())
            {
                e.Send("uci", "setoption name OwnBook value true", "position startpos", "go depth 20");
                string first = BestMove(e);
                Assert.Contains(book, l => l.StartsWith(first + " "));
                e.Send("position startpos moves e2e4 e7e5", "go depth 20");
                Assert.Equal("g1f3", BestMove(e));
                // Past 24 moves of history the book is no longer asked, so the engine searches.
                string shuffles = string.Concat(Enumerable.Repeat(" g1f3 g8f6 f3g1 f6g8", 7));
                // Seven repeats of the four-ply knight shuffle make 28 plies, so info depth lines
                // must appear from a real search.
                e.Send("position startpos moves" + shuffles, "go depth 2");
                Assert.Contains(e.ReadUntil(l => l.StartsWith("bestmove ")), l => l.StartsWith("info depth "));
                // In xboard mode, new followed by go must also take the first move from the book.
                e.Send("xboard", "new", "go");
                string xboardFirst = XboardMove(e);
                Assert.Contains(book, l => l.StartsWith(xboardFirst + " "));
            }
        }

        [Fact]
        public void TablebaseOptionStillSearches()
        {
            using (EngineProcess e = new EngineProcess())
            {
                e.Send("uci", "setoption name Use Gaviota EGTB value true", "position fen 8/8/8/4k3/8/8/3QK3/8 w - - 0 1", "go depth 3");
                // Setting the option must print its confirmation, and the move that follows must
                // still be legal.
                e.WaitFor(l => l == "Gaviota EGTB enabled (UCI)");
                Assert.Contains(BestMove(e), Chess.LegalCoordinates("8/8/8/4k3/8/8/3QK3/8 w - - 0 1"));
            }
        }

        [Fact]
        public void PondersAndAnswersTheNextMove()
        {
            using (EngineProcess e = new EngineProcess())
            {
                // The black pawn on e3 makes Kd2 and Kf2 replies that the ponder must skip.
                string fen = "7k/6pp/8/8/8/4p3/PP2P3/4K3 w - - 0 1";
                // The user opens with a2a3, and the list keeps every move played so that each
                // engine reply can be checked.
                List<string> moves = new List<string> { "a2a3" };
                void EngineMoves()
                {
                    string move = XboardMove(e);
                    Assert.Contains(move, Chess.LegalCoordinates(fen, moves.ToArray()));
                    moves.Add(move);
                }
                string Answer()
                {
                    // The user side answers with the alphabetically last legal move.
                    moves.Add(Chess.LegalCoordinates(fen, moves.ToArray()).OrderBy(m => m).Last());
                    return "usermove " + moves[^1];
                }
                // hard turns pondering on, post prints the thinking lines, and sd 4 caps the
                // depth.
                e.Send("xboard", "new", "hard", "post", "sd 4", "setboard " + fen, "usermove a2a3");
                for (int i = 0; i < 3; i++)
                {
                    EngineMoves();
                    // Answered the moment the move is printed, while the ponder starts.
                    e.Send(Answer());
                }
                EngineMoves();
                System.Threading.Thread.Sleep(2000);
                // The two-second pause gives the ponder time to finish; easy then turns pondering
                // off before the answer arrives.
                e.Send("easy", Answer());
                EngineMoves();
                // The reply was pondered to the depth asked for, so the answer needed no new
                // iteration: the search stayed at depth 1 (a search of its own reaches 4).
                e.Send(".");
                Assert.Equal("1", e.WaitFor(l => l.StartsWith("stat01: ")).Split(' ')[3]);
                // After the ponder, the next search prints its thinking lines again.
                e.Send(Answer());
                Assert.Contains(e.ReadUntil(l => l.StartsWith("move ")), l => l.StartsWith(" 4 "));
            }
        }

        [Fact]
        public void AuditTalliesGameEndings()
        {
            // A temp file with a unique name keeps concurrent runs apart.
            string pgn = Path.Combine(Path.GetTempPath(), "prirotia-audit-" + Guid.NewGuid() + ".pgn");
            // Three games with one ending each, so every tally must read 1, printed as the
            // fraction 0.333333.
            File.WriteAllLines(pgn, new[]
            {
                "[Event \"mate\"]", "", "1. f3 e5 2. g4 Qh4# 0-1", "",
                "[Event \"stalemate\"]", "", "1. e3 a5 2. Qh5 Ra6 3. Qxa5 h5 4. h4 Rah6 5. Qxc7 f6 6. Qxd7+ Kf7",
                "7. Qxb7 Qd3 8. Qxb8 Qh7 9. Qxc8 Kg6 10. Qe6 1/2-1/2", "",
                "[Event \"resigned\"]", "", "1. e4 e5 2. Nf3 Nc6 1-0", ""
            });
            try
            {
                using (EngineProcess e = new EngineProcess())
                {
                    e.Send("audit " + pgn);
                    List<string> lines = e.ReadUntil(l => l.StartsWith("Count: "));
                    Assert.Contains("  Checkmate 1 (0.333333)", lines);
                    Assert.Contains("  Stalemate 1 (0.333333)", lines);
                    Assert.Contains("  Insufficient 1 (0.333333)", lines);
                }
            }
            finally
            {
                // The file is deleted even when an assertion fails.
                File.Delete(pgn);
            }
        }
    }
}
