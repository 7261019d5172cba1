using System;
using System.Collections.Generic;
using System.IO;
using Prirotia.Chess.Common;

namespace Prirotia.Chess
{
    /// <summary>
    /// Prirotia's own opening book: a text file with one opening line a row, written as
    /// coordinate moves from the start position ("e2e4 e7e5 g1f3"). Every position on a line is
    /// keyed by the engine's position key, so a transposition finds the same book moves.
    /// </summary>
    public static class OpeningBook
    {
        /// <summary>
        /// The book file that ships beside the program; Init("") reads it.
        /// </summary>
        public const string DefaultBook = "PrirotiaBook.txt";

        private static Dictionary<ulong, List<uint>> book = new Dictionary<ulong, List<uint>>();
        private static Random rand = new Random();

        /// <summary>
        /// Reads the book through the stream creator; "" means the default book beside the
        /// program. A missing or unreadable file leaves the book empty, and a line stops at its
        /// first move that is not legal in its position.
        /// </summary>
        public static void Init(string path, IStreamCreator streamCreator)
        {
            book.Clear();
            if (path == "")
            {
                path = Path.Combine(AppContext.BaseDirectory, DefaultBook);
            }

            try
            {
                using (StreamReader sr = new StreamReader(streamCreator.OpenStream(path)))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        AddLine(line);
                    }
                }
            }
            catch (IOException)
            {
                book.Clear();
            }
            catch (UnauthorizedAccessException)
            {
                book.Clear();
            }
        }

        /// <summary>
        /// Sets move to a book move for the position with key pieceZob, and leaves it untouched
        /// when the position is not in the book. variety is the share of the position's book
        /// moves, most often listed first, that the move is drawn from: 1 draws from all of them,
        /// 0 always plays the move listed most often.
        /// </summary>
        public static void GetMove(ulong pieceZob, ref uint move, float variety)
        {
            List<uint> moves;
            if (!book.TryGetValue(pieceZob, out moves))
            {
                return;
            }

            // Count how often each move is listed, most often first.
            Dictionary<uint, int> counts = new Dictionary<uint, int>();
            foreach (uint m in moves)
            {
                counts[m] = counts.ContainsKey(m) ? counts[m] + 1 : 1;
            }
            List<uint> ranked = new List<uint>(counts.Keys);
            ranked.Sort((x, y) => counts[y].CompareTo(counts[x]));

            int choices = (int)Math.Ceiling(ranked.Count * variety);
            if (choices < 1)
            {
                choices = 1;
            }
            if (choices > ranked.Count)
            {
                choices = ranked.Count;
            }
            lock (rand)
            {
                move = ranked[rand.Next(choices)];
            }
        }

        /// <summary>
        /// Plays one line of the book from the start position and records, for each position on
        /// it, the move the line plays there in the generator's layout.
        /// </summary>
        private static void AddLine(string line)
        {
            Board b = new Game().GameBoard;
            foreach (string token in line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                uint move = FindMove(b, token);
                if (move == 0)
                {
                    return;
                }

                List<uint> moves;
                if (!book.TryGetValue(b.PieceZob, out moves))
                {
                    moves = new List<uint>();
                    book[b.PieceZob] = moves;
                }
                moves.Add(move);
                b.MakeMoveAI((byte)(move & 0x3f), (byte)((move >> 6) & 0x3f), (byte)((move >> 18) & 0x7));
            }
        }

        /// <summary>
        /// Returns the legal move that the coordinate text names ("e7e8q" for a promotion, a
        /// queen when the letter is left out), or 0 when there is none.
        /// </summary>
        private static uint FindMove(Board b, string token)
        {
            if (token.Length < 4)
            {
                return 0;
            }
            int from = Util.Square(token.Substring(0, 2));
            int to = Util.Square(token.Substring(2, 2));
            PieceType promote = PieceType.Queen;
            if (token.Length > 4)
            {
                char letter = Char.ToLower(token[4]);
                if (letter == 'r')
                {
                    promote = PieceType.Rook;
                }
                else if (letter == 'b')
                {
                    promote = PieceType.Bishop;
                }
                else if (letter == 'n')
                {
                    promote = PieceType.Knight;
                }
            }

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

            foreach (uint m in moves)
            {
                uint p = Util.Promote(m);
                if (Util.From(m) != from || Util.To(m) != to || (p != (uint)PieceType.None && p != (uint)promote))
                {
                    continue;
                }
                b.MakeMoveAI((byte)from, (byte)to, (byte)p);
                bool legal = !b.TheirKingIsInCheck();
                b.UnmakeMoveAI((byte)from, (byte)to);
                if (legal)
                {
                    return m;
                }
            }
            return 0;
        }
    }
}
