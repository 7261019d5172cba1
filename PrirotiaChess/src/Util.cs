/*
 * Converts between a chess board held by Board and its text forms: it decodes packed move
 * integers, maps square indices, text and bit values to shared Square objects, reads and writes
 * FEN strings, and builds a move string with a check or mate suffix. Squares run from a8 = 0 to h1
 * = 63, row-major from Black's side, and every index calculation here depends on that order. The
 * static constructor fills the square table, the bit-value map and the key table before any member
 * is used. BoardFromFen and zobForBoard share the key table: slots 0–767 hold piece keys, 768–771
 * castling, 772–779 en passant files and 780 white to move. BoardFromFen and SetupBoard change the
 * Board passed in rather than returning a new one.
 */
using System;
using System.Collections.Generic;
using Prirotia.Chess.Common;

namespace Prirotia.Chess {
    public static class Util {
		/// <summary>
		/// One Square per index 0–63, built once in the static constructor and handed out by every
		/// Square overload, so equal indices always give the same instance.
		/// </summary>
		private static readonly Square[] sqrs;
		/// <summary>
		/// Reverse lookup from a square's BB value to its index, filled alongside sqrs and read
		/// only by Square(ulong).
		/// </summary>
		internal static readonly Dictionary<ulong, int> map;
		/// <summary>
		/// Fixed 64-bit keys combined by XOR into position hashes. It is indexed by computed slot:
		/// piece entries first, then castling, en passant file and side-to-move entries from 768
		/// up.
		/// </summary>
		internal static ulong[] zobKeys;
		
		/// <summary>
		/// A move is packed into one uint, and this reads the low six bits. For example, from 12
		/// and to 28 pack as 12 | 28 &lt;&lt; 6 = 1804, and 1804 &amp; 63 = 12.
		/// </summary>
		public static uint From (uint a) { return (a) & 63; }
        /// <summary>
        /// Bits 6–11 hold the destination: 1804 &gt;&gt; 6 = 28, masked to 28.
        /// </summary>
        public static uint To(uint a) { return (a >> 6) & 63; }
        /// <summary>
        /// Bits 12–14 hold a three-bit piece value. It is not read anywhere else here, because
        /// IntMoveToSan asks the board for the piece instead.
        /// </summary>
        public static uint Piece(uint a) { return (a >> 12) & 7; }
        
		/// <summary>
		/// Bits 15–17 hold a three-bit captured-piece value. Promote reads the next field, starting
		/// at bit 18.
		/// </summary>
		public static uint Captured(uint a) { return (a >> 15) & 7; }
        
		/// <summary>
		/// Splits the index into row and column and returns true when exactly one of them is odd.
		/// For example, 1 (row 0, col 1) gives true, 9 (row 1, col 1) flips back to false, and 8
		/// (row 1, col 0) gives true.
		/// </summary>
		public static bool IsDarkSquare(int integer)
        {
            int row = integer / 8;
            int col = integer % 8;
            bool isDark = false;
            
			if (col%2 > 0)
                isDark = true;
            
			if (row%2 > 0)
                isDark = !isDark;
            
			return isDark;
        }
		
		/// <summary>
		/// Returns the shared array itself, not a copy, so writing into it changes what every
		/// Square overload returns.
		/// </summary>
		public static Square[] Squares {
            get {
                return sqrs;
            }
        }
        
		/// <summary>
		/// No range check: an index outside 0–63 throws IndexOutOfRangeException from the array
		/// access.
		/// </summary>
		public static Square Square(int i) {
            return sqrs[i];
        }
        
		/// <summary>
		/// Same lookup as the int overload, for values unpacked from move integers by From and To.
		/// </summary>
		public static Square Square(uint i) {
            return sqrs[i];
        }
        
		/// <summary>
		/// Reads text such as "e4": file 'e' gives 4, and rank 4 gives row 8 - 4 = 4, so the index
		/// is 4 * 8 + 4 = 36. A file outside a to h falls back to the a-file. A rank that cannot be
		/// parsed leaves the result at square 0. The string must not be empty, otherwise Substring
		/// throws before the catch can help.
		/// </summary>
		public static Square Square(string s) {
            // Lowercasing first lets "E4" and "e4" read the same file.
            Char fileChar = Convert.ToChar(s.ToLower().Substring(0, 1));
            int col = fileChar - 'a';
            if (col < 0 || col > 7)
                col = 0;
            int row = 0;
            int index = 0;
            try {
                // Only the single character after the file is read, so anything after it in the
                // string is ignored.
                row = Convert.ToInt32(s.Substring(1, 1));
                row = 8 - row;
                index = row * 8 + col;
            }
            catch { }
            return sqrs[index];
        }
        
		/// <summary>
		/// Finds the index whose BB value equals u exactly. A value not stored in map, such as 0,
		/// is not a key, and the Dictionary indexer throws KeyNotFoundException.
		/// </summary>
		public static Square Square(ulong u) {
            return sqrs[map[u]];
        }
		
		/// <summary>
		/// ORs the values together. An empty list gives 0, and duplicates have no extra effect.
		/// </summary>
		public static ulong MergeBBs(List<ulong> list) {
            ulong result = 0;
            foreach (ulong bb in list)
                result |= bb;
            return result;
        }
		
		/// <summary>
		/// Returns, in index order, the BB of each square that shares at least one bit with bb. A
		/// zero input returns an empty list without scanning.
		/// </summary>
		public static List<ulong> SplitBB(ulong bb) {
            List<ulong> list = new List<ulong>();
            if (bb == 0)
                return list;
            // Walking 0 to 63 puts the results in a8-to-h1 order.
            for (int i = 0; i < 64; ++i) {
                if ((bb & sqrs[i].BB) > 0UL)
                    list.Add(sqrs[i].BB);
            }
            return list;
        }
		
		/// <summary>
		/// Square 4 is e8 and 60 is e1 in the a8 = 0 numbering. Any colour other than Black,
		/// including None, gets the white square.
		/// </summary>
		public static byte KingSquare(PlayerColor c) {
            if (c == PlayerColor.Black)
                return 4;
            else
                return 60;
        }

		/// <summary>
		/// None maps to Black, because only Black is tested.
		/// </summary>
		public static PlayerColor Enemy(PlayerColor c) {
            if (c == PlayerColor.Black)
                return PlayerColor.White;
            else
                return PlayerColor.Black;
        }

        /// <summary>
        /// Resets the board to empty defaults and then applies each space-separated FEN field that
        /// is present: placement, side to move, castling, en passant, half-move count and move
        /// number. A missing trailing field keeps its default. A null string returns at once and
        /// leaves the board untouched. The hash is rebuilt from scratch at the end, so it matches
        /// whatever state the fields produced.
        /// </summary>
        public static void BoardFromFen(Board board, string fen) {
            if (fen == null)
                return;

            // Every square is emptied first, so pieces from an earlier position cannot survive
            // into the new one.
            for (int i = 0; i < 64; i++) {
                board.ClearSquare(i);
            }

            // None followed by White leaves white to move whenever the text has no side-to-move
            // field, and clears any earlier turn state.
            board.SetWhosTurn(PlayerColor.None);
            // Zeroed here, but replaced outright by zobForBoard at the end of the method.
            board.PieceZob = 0;
            board.CastleBK = false;
            board.CastleBQ = false;
            board.CastleWK = false;
            board.CastleWQ = false;
            board.SetWhosTurn(PlayerColor.White);
            board.EnPassantColor = PlayerColor.None;
            board.EnPassantSquare = 0;
            board.CapturedSquare = 0;

            // Fields are positional and split on single spaces. Double spaces produce empty fields
            // that shift the later fields along.
            string[] fenCodes = fen.Split(' ');

            #region Position
            if (fenCodes.Length > 0) {
                string fenPosition = fenCodes[0];

                // A byte is enough because the guards below keep pos from passing 63 on digit
                // skips.
                byte pos = 0;
                // Characters are handled in order. '/' and any unknown character match no branch
                // and are skipped, which works because each rank ends at a multiple of eight in
                // this numbering, so the next rank continues from pos.
                foreach (char c in fenPosition) {
                    // Each digit skips that many empty squares only while the skip stays inside
                    // the board. For example, a final-rank "8" at pos 56 fails pos < 56 and is
                    // dropped, which is harmless because nothing follows it.
                    if ((c == '1') && (pos < 63))
                        pos++;
                    else if ((c == '2') && (pos < 62))
                        pos += 2;
                    else if ((c == '3') && (pos < 61))
                        pos += 3;
                    else if ((c == '4') && (pos < 60))
                        pos += 4;
                    else if ((c == '5') && (pos < 59))
                        pos += 5;
                    else if ((c == '6') && (pos < 58))
                        pos += 6;
                    else if ((c == '7') && (pos < 57))
                        pos += 7;
                    else if ((c == '8') && (pos < 56))
                        pos += 8;
                    else if (c == 'P') {
                        // Uppercase letters place White pieces at pos and then step one square.
                        board.DoPiece(PieceType.Pawn, PlayerColor.White, pos);
                        pos++;
                    }
                    else if (c == 'N') {
                        board.DoPiece(PieceType.Knight, PlayerColor.White, pos);
                        pos++;
                    }
                    else if (c == 'B') {
                        board.DoPiece(PieceType.Bishop, PlayerColor.White, pos);
                        pos++;
                    }
                    else if (c == 'R') {
                        board.DoPiece(PieceType.Rook, PlayerColor.White, pos);
                        pos++;
                    }
                    else if (c == 'Q') {
                        board.DoPiece(PieceType.Queen, PlayerColor.White, pos);
                        pos++;
                    }

                    else if (c == 'K') {
                        board.DoPiece(PieceType.King, PlayerColor.White, pos);
                        pos++;
                    }
                    else if (c == 'p') {
                        // Lowercase letters place Black pieces in the same way.
                        board.DoPiece(PieceType.Pawn, PlayerColor.Black, pos);
                        pos++;
                    }
                    else if (c == 'n') {
                        board.DoPiece(PieceType.Knight, PlayerColor.Black, pos);
                        pos++;
                    }
                    else if (c == 'b') {
                        board.DoPiece(PieceType.Bishop, PlayerColor.Black, pos);
                        pos++;
                    }
                    else if (c == 'r') {
                        board.DoPiece(PieceType.Rook, PlayerColor.Black, pos);
                        pos++;
                    }
                    else if (c == 'q') {
                        board.DoPiece(PieceType.Queen, PlayerColor.Black, pos);
                        pos++;
                    }
                    else if (c == 'k') {
                        board.DoPiece(PieceType.King, PlayerColor.Black, pos);
                        pos++;
                    }

                }
            }
            #endregion

            #region Whos Turn
            // Only "w" and "b" are recognised. Any other text keeps the White turn set during the
            // reset.
            if (fenCodes.Length > 1) {
                string whosTurn = fenCodes[1];
                if (whosTurn == "w") {
                    board.SetWhosTurn(PlayerColor.White);
                }
                else if (whosTurn == "b") {
                    board.SetWhosTurn(PlayerColor.Black);
                }
            }
            #endregion

            #region castling rights
            // Each letter grants a right only when the king and the matching rook stand on their
            // home squares: e1 = 60 with h1 = 63 or a1 = 56 for White, and e8 = 4 with h8 = 7 or
            // a8 = 0 for Black. Otherwise the letter is ignored, and so is "-".
            if (fenCodes.Length > 2) {
                //Just kings and queens nothing fancy
                string castleRights = fenCodes[2];

                foreach (char c in castleRights) {
                    if (c == 'K') {
                        if (board.GetPieceType(60) == PieceType.King
                            && board.GetPieceColor(60) == PlayerColor.White
                            && board.GetPieceColor(63) == PlayerColor.White
                            && board.GetPieceType(63) == PieceType.Rook) {
                            board.PieceZob ^= zobKeys[768];
                            board.CastleWK = true;
                        }
                    }
                    else if (c == 'Q') {
                        if (board.GetPieceType(60) == PieceType.King
                            && board.GetPieceColor(60) == PlayerColor.White
                            && board.GetPieceColor(56) == PlayerColor.White
                            && board.GetPieceType(56) == PieceType.Rook) {
                            board.PieceZob ^= zobKeys[769];
                            board.CastleWQ = true;
                        }
                    }
                    else if (c == 'k') {
                        if (board.GetPieceType(4) == PieceType.King
                            && board.GetPieceColor(4) == PlayerColor.Black
                            && board.GetPieceColor(7) == PlayerColor.Black
                            && board.GetPieceType(7) == PieceType.Rook)
                        {
						board.PieceZob ^= zobKeys[770];
                            board.CastleBK = true;
                        }
                    }
                    else if (c == 'q')
                        if (board.GetPieceType(4) == PieceType.King
                            && board.GetPieceColor(4) == PlayerColor.Black
                            && board.GetPieceColor(0) == PlayerColor.Black
                            && board.GetPieceType(0) == PieceType.Rook) {
						board.PieceZob ^= zobKeys[771];
                            board.CastleBQ = true;
                        }

                }
            }
            #endregion

            #region En Passant Possible 
            if (fenCodes.Length > 3) {
                string e = fenCodes[3];

                // Square indices run from a8 = 0 to h1 = 63, so rank 3 is row 5: a3 = 5 * 8 + 0 =
                // 40. A third-rank target means white has just double-stepped, which is why the
                // colour is White. Any other text, including "-", leaves en passant cleared.
                if (e == "a3") {
                    board.EnPassantColor = PlayerColor.White;
                    board.EnPassantSquare = 40;
                }
                else if (e == "b3") {
                    board.EnPassantColor = PlayerColor.White;
                    board.EnPassantSquare = 41;
                }
                else if (e == "c3") {
                    board.EnPassantColor = PlayerColor.White;
                    board.EnPassantSquare = 42;
                }
                else if (e == "d3") {
                    board.EnPassantColor = PlayerColor.White;
                    board.EnPassantSquare = 43;
                }
                else if (e == "e3") {
                    board.EnPassantColor = PlayerColor.White;
                    board.EnPassantSquare = 44;
                }
                else if (e == "f3") {
                    board.EnPassantColor = PlayerColor.White;
                    board.EnPassantSquare = 45;
                }
                else if (e == "g3") {
                    board.EnPassantColor = PlayerColor.White;
                    board.EnPassantSquare = 46;
                }
                else if (e == "h3") {
                    board.EnPassantColor = PlayerColor.White;
                    board.EnPassantSquare = 47;
                }
                else if (e == "a6") {
                    board.EnPassantColor = PlayerColor.Black;
                    board.EnPassantSquare = 16;
                }
                else if (e == "b6") {
                    board.EnPassantColor = PlayerColor.Black;
                    board.EnPassantSquare = 17;
                }
                else if (e == "c6") {
                    board.EnPassantColor = PlayerColor.Black;
                    board.EnPassantSquare = 18;
                }
                else if (e == "d6") {
                    board.EnPassantColor = PlayerColor.Black;
                    board.EnPassantSquare = 19;
                }
                else if (e == "e6") {
                    board.EnPassantColor = PlayerColor.Black;
                    board.EnPassantSquare = 20;
                }
                else if (e == "f6") {
                    board.EnPassantColor = PlayerColor.Black;
                    board.EnPassantSquare = 21;
                }
                else if (e == "g6") {
                    board.EnPassantColor = PlayerColor.Black;
                    board.EnPassantSquare = 22;
                }
                else if (e == "h6") {
                    board.EnPassantColor = PlayerColor.Black;
                    board.EnPassantSquare = 23;
                }
            }
            #endregion

            #region Draw Counter
            // This count is not cleared in the reset above. Text that does not parse falls into
            // the empty catch and leaves DrawCount at its earlier value.
            if (fenCodes.Length > 4) {
                string halfMoveTimer = fenCodes[4];

                try {
                    board.DrawCount = Convert.ToInt32(halfMoveTimer);
                }
                catch (Exception) { }
            }
            #endregion

            #region Move No.
            if (fenCodes.Length > 5) //move no.
            {
                string moveNo = fenCodes[5];

                // Turns the full-move number into a ply count: "1" gives 0, and "10" gives 18.
                // Unlike the draw count, this conversion is not guarded, so non-numeric text
                // throws out of the method.
                board.MoveCounter = (Convert.ToInt32(moveNo) - 1) * 2;

                // Black to move adds one ply, so "10" with "b" gives 19.
                if (board.WhosTurn == PlayerColor.Black)
                    board.MoveCounter++;
            }
            #endregion

            // Runs only after every piece is placed, then the hash is rebuilt last because
            // zobForBoard reads the castling, en passant and turn fields set above.
            board.ResetMaterial();
            board.PieceZob = zobForBoard(board);
        }
		
		/// <summary>
		/// Builds a move string for the side to move on board. Castling becomes O-O or O-O-O. Any
		/// other move becomes a piece letter for non-pawns, the from square, "x" when the
		/// destination is occupied, the to square, an optional "=" promotion letter and "+" or "#".
		/// The board must hold the position before the move, since the piece type and capture are
		/// read from it.
		/// </summary>
		public static string IntMoveToSan(Board board, uint move) {
            // A zero move stands for no move and gets the literal text "null".
            if (move == 0)
                return "null";

            DMove dMove = IntMoveToDMove(move);

            // The same bit fields that From and To read, taken directly as ints for the board
            // calls below.
            int from = (int)move & 63;
            int to = ((int)move >> 6) & 63;

            // A king moving exactly two squares along a rank is treated as castling. The target
            // then picks the side: c1 = 58 or c8 = 2 means queen side. For example, 60 to 62 gives
            // |60 − 62| = 2 and a target other than 58, so it is "O-O".
            if (board.GetPieceType(from) == PieceType.King && (Math.Abs(from - to) == 2)) //probably castle
            {
                if (board.WhosTurn == PlayerColor.White) {
                    if (to == 58) {
                        return "O-O-O";
                    }
                    else {
                        return "O-O";
                    }
                }
                else {
                    if (to == 2) {
                        return "O-O-O";
                    }
                    else {
                        return "O-O";
                    }
                }

            }

            // Indexed by the PieceType value, so this order must match the enum: King, Queen,
            // Rook, Bishop, Knight. A pawn never indexes it because pawns get no letter.
            string[] types = { "K", "Q", "R", "B", "N" };


            string san = "";
            // Pawns get no letter. Every other type indexes types by its enum value.
            if (board.GetPieceType(from) != PieceType.Pawn)
                san += types[(int)board.GetPieceType(from)];

            // The from square is always written out, whether or not another piece could reach the
            // same target.
            san += dMove.From.ToString();

            // The capture mark comes from the destination square's content before the move is
            // made.
            if (board.GetPieceType(to) != PieceType.None)
                san += "x";

            san += dMove.To.ToString();

            // A non-zero promotion field indexes the same letter table, so a queen promotion adds
            // "=Q".
            if (Promote(move) != (uint)PieceType.None)
                san = san + "=" + types[Promote(move)];
            
            // The check and mate suffix is read from the position after the move, which is made
            // and taken back here.
            board.MakeMoveAI((byte)from, (byte)to, (byte)Promote(move));
            // Check is reported only when the king is attacked. HasAMove then tells mate, with
            // "#", from check, with "+".
            if (board.MyKingIsInCheck()) {
                if (!board.HasAMove())
                    san += "#";
                else
                    san += "+";
            }
            // The same from and to are passed back, pairing this call with the MakeMoveAI above so
            // the caller gets its board back.
            board.UnmakeMoveAI((byte)from, (byte)to);

            return san;
        }
		
		/// <summary>
		/// XORs one key per occupied square, picked by colour, piece type and square. Because XOR
		/// is order-free, the result depends only on which pieces stand where.
		/// </summary>
		public static ulong zobPieceHash(Board board) {
            ulong key = 0;
            for (int i = 0; i < 64; i++) {
                PlayerColor pc = board.GetPieceColor(i);
                PieceType pt = board.GetPieceType(i);
                // Empty squares are recognised by a colour of None and contribute nothing.
                if (pc != PlayerColor.None) {
                    // Six piece types per colour and 64 squares per type. For example, colour
                    // value 1, type value 2 on square 10 gives (1 * 6 + 2) * 64 + 10 = 522.
                    int index = ((int)pc * 6 + (int)pt) * 64 + i;
                    key ^= zobKeys[index];
                }
            }
            return key;
        }
		
		/// <summary>
		/// Combines the piece hash with one key per held castling right, one per en passant file
		/// and one for White to move. Two positions that differ in any of these get different XOR
		/// terms.
		/// </summary>
		public static ulong zobForBoard(Board board) {
            //start with the pieces hash
            ulong key = zobPieceHash(board);

            if (board.CastleWK)
                key ^= zobKeys[768];
            if (board.CastleWQ)
                key ^= zobKeys[769];
            if (board.CastleBK)
                key ^= zobKeys[770];
            if (board.CastleBQ)
                key ^= zobKeys[771];

            // Square 0 also serves as "no en passant square", so the file key is added only for a
            // non-zero square with a set colour.
            if (board.EnPassantColor != PlayerColor.None && board.EnPassantSquare > 0) //en passant Possible
            {
                // Only the file is hashed, not the rank. For example, e3 = 44 and e6 = 20 both
                // give file 4 and slot 776.
                int file = board.EnPassantSquare % 8;
                key ^= zobKeys[772 + file];
            }

            // Only White to move adds a key, so the two sides to move differ by slot 780 alone.
            if (board.WhosTurn == PlayerColor.White)
                key ^= zobKeys[780];

            return key;
        }
		
		/// <summary>
		/// Bits 18–20 hold the promotion piece value. Zero, compared with PieceType.None in
		/// IntMoveToSan, means no promotion.
		/// </summary>
		public static uint Promote(uint a) { return (a >> 18) & 7; } 
		
		/// <summary>
		/// Unpacks only the squares and the promotion type. The piece and captured fields are not
		/// copied into the DMove.
		/// </summary>
		public static DMove IntMoveToDMove(uint move) {
            DMove dmove = new DMove();

            // 0x3F keeps bits 0–5, the from index.
            dmove.From = Square(move & 0x0000003F);
            // 0xFC0 keeps bits 6–11, and the shift brings them down to 0–63.
            dmove.To = Square((move & 0x00000fc0) >> 6);
            dmove.PromoteType = (PieceType)((move >> 18) & 7);

            return dmove;
        }

        /// <summary>
        /// Writes the board as a FEN string in the same a8-to-h1 order that BoardFromFen reads, so
        /// reading the output back gives the same placement, turn, castling rights, en passant
        /// square and counters.
        /// </summary>
        public static string Fen(Board board) {
            string fen = string.Empty;
            byte emptyCount = 0;

            // Empty squares are counted and flushed as one digit, either when a piece appears or
            // when a rank ends.
            for (byte i = 0; i < 64; ++i) {
                if (board.GetPieceType(i) != PieceType.None) {
                    if (emptyCount > 0) {
                        fen += emptyCount.ToString();
                        emptyCount = 0;
                    }
                    // Black pieces are lowercased and White ones keep FenType's uppercase letter.
                    if (board.GetPieceColor(i) == PlayerColor.Black)
                        fen += FenType(board.GetPieceType(i)).ToLower();
                    else
                        fen += FenType(board.GetPieceType(i));
                }
                else {
                    ++emptyCount;
                }
                // Index 7 of each row ends a rank. Any empty run is flushed there, followed by
                // "/", so an empty rank writes "8/".
                if (i % 8 == 7) {
                    if (emptyCount > 0) {
                        fen += emptyCount.ToString();
                        fen += "/";
                        emptyCount = 0;
                    }
                    else if (i > 0 && i != 63) {
                        fen += "/";
                    }
                }
            }
            // The last rank's empty run also appends "/", and that trailing slash is removed here.
            if (fen.EndsWith("/")) {
                fen = fen.TrimEnd('/');
            }

            if (board.WhosTurn == PlayerColor.White)
                fen += " w ";
            else
                fen += " b ";

            // Rights are written in the fixed order K, Q, k, q, and "-" is written when none is
            // held.
            string castling = "";
            if (board.CastleWK) {
                castling += "K";
            }
            if (board.CastleWQ) {
                castling += "Q";
            }
            if (board.CastleBK) {
                castling += "k";
            }
            if (board.CastleBQ) {
                castling += "q";
            }
            if (castling != "") {
                fen += castling;
            }
            else {
                fen += "-";
            }

            // Row and file come from the stored index. For example, 44 gives file 44 % 8 = 4 ("e")
            // and rank 8 − 44 / 8 = 3, so the text is "e3". Only a non-zero square is written,
            // whatever the colour.
            if (board.EnPassantSquare != 0)
                fen += " " + GetColumnFromByte((byte)((uint)board.EnPassantSquare % 8U)) + (8 - board.EnPassantSquare / 8);
            else
                fen = fen + " -";

            // MoveCounter is the ply count that the reader computes, so it is turned back into
            // the full-move number: ply 19 (move 10, black to move) gives 10.
            fen = fen + " " + board.DrawCount + " " + (board.MoveCounter / 2 + 1);

            // The string never starts or ends with a space at this point, so Trim normally has
            // nothing to remove.
            return fen.Trim();
		}
		
		/// <summary>
		/// Maps 0–7 to the letters a–h. Any other value falls through the switch and returns an
		/// empty string.
		/// </summary>
		internal static string GetColumnFromByte(byte column) {
            string str = "";
            switch (column) {
                case 0:
                    str = "a";
                    break;
                case 1:
                    str = "b";
                    break;
                case 2:
                    str = "c";
                    break;
                case 3:
                    str = "d";
                    break;
                case 4:
                    str = "e";
                    break;
                case 5:
                    str = "f";
                    break;
                case 6:
                    str = "g";
                    break;
                case 7:
                    str = "h";
                    break;
            }
            return str;
        }

        #region privates

        /// <summary>
        /// Knight needs its own case because the first letter of its name is K, which would clash
        /// with King. The other types use the first letter of their enum name, uppercased.
        /// </summary>
        private static string FenType(PieceType kind) {
            if (kind == PieceType.Knight)
                return "N";
            else
                return kind.ToString().ToUpper().Substring(0, 1);
        }
        /// <summary>
        /// Forwards to Board.DoPiece and is used only by SetupBoard.
        /// </summary>
        private static void DoPiece(Board b, PieceType pt, PlayerColor pc, int ps) {
            b.DoPiece(pt, pc, ps);
        }
        #endregion

        #region initializers

		/// <summary>
		/// Runs once, before the first use of any static member, so sqrs, map and zobKeys are ready
		/// before any lookup.
		/// </summary>
		static Util() {
            sqrs = new Square[64];
            map = new Dictionary<ulong, int>(64);
            // The table must reach at least slot 780, the highest index read in this class.
            zobKeys = new ulong[] { 
                11278857929616633957UL, 18264173020332829533UL, 13367682295528258463UL, 3933614721206922789UL, 8680316039824194955UL, 
                8745471896837772203UL, 3540984021130814736UL, 2520510485367891227UL, 2712713243720751195UL, 4001459779914308238UL, 
                17669835028447875213UL, 5752630519013526915UL, 7601926621424725823UL, 13511511372089864559UL, 4327894010847623421UL, 
                1062792476862552876UL, 8284491259674345038UL, 8263557181520571116UL, 17493693016109232520UL, 4199955640619246721UL, 
                7660194206923081156UL, 4485708613983397666UL, 9884108826422440299UL, 3519359640164916731UL, 17356195697608833056UL, 
                8525936865220313436UL, 2785515645677864501UL, 765410890943921181UL, 1700563158361197717UL, 12070493091914373080UL, 
                13309652919020303255UL, 8899941433175973235UL, 110837903158541186UL, 3202562213578851030UL, 4405542607684185899UL, 
                14413320588898518594UL, 1549005168576347450UL, 3518885476633047955UL, 10160401803848863579UL, 11586181223065522595UL, 
                10331275007846703203UL, 12431774606032918420UL, 6432465685697923768UL, 2694378636728386560UL, 5400123677845851637UL, 
                17824149029708488809UL, 16034941931636521158UL, 4761525417750635883UL, 4688524157364372294UL, 8144625899484287037UL, 
                2831345761570449354UL, 14309355869999772860UL, 12026184431255121455UL, 6960964134388141144UL, 17404880724441034393UL, 
                8799835940916232405UL, 1958870684309723469UL, 17219794331382655724UL, 18389839156575110410UL, 661293451498607928UL, 
                11822040815372450496UL, 10395261858227129230UL, 3675776349665143022UL, 11428478128569308717UL, 12451511439177536549UL, 
                2539518982563735010UL, 14315791428664365149UL, 3263513395911068872UL, 16022196013925094531UL, 689674999384939159UL, 
                11276307098733473234UL, 2855635363756135244UL, 7777631631332353796UL, 9939357372351795949UL, 15030490792315955971UL, 
                13746128397257711143UL, 13752757019235356781UL, 9500239416505665651UL, 17738146479185096579UL, 7914671739695559602UL, 
                2917686356959610594UL, 4856371887365965541UL, 3121802626682852759UL, 16220668831929727178UL, 17925116225930030528UL, 
                5550147516187201084UL, 17292558316357651753UL, 13006514730233596800UL, 16607988216470432155UL, 14627208214226812431UL, 
                16252442101006396575UL, 16223329828352621939UL, 156401248135388802UL, 14002156616065723734UL, 14446982256191375450UL, 
                1794381154924060590UL, 16250743454577588776UL, 16032609902773451800UL, 756638546050860237UL, 11065931991754042403UL, 
                10773564191410107620UL, 15215289822754005130UL, 872700116802505321UL, 17041954606958674122UL, 12067712335590020243UL, 
                5909537246909824007UL, 16552893298100976198UL, 17457244386336077482UL, 7712395106505063954UL, 13856864789756866357UL, 
                4274368783261897863UL, 2357839392138382646UL, 491841913450569804UL, 8579522514006942613UL, 11695607848849236750UL, 
                18078153201668401300UL, 12877623376490289850UL, 15019860290907221858UL, 15143396659289994520UL, 8417844593093057061UL, 
                2796939052654960194UL, 17818377544772229191UL, 33938130062059505UL, 17530180803894915644UL, 9170579138667181474UL, 
                16446363859692586966UL, 1510484716716716123UL, 14889992510744889043UL, 11307705085041237872UL, 12456242082962205534UL, 
                7121383096387945448UL, 6142529578158934178UL, 4170113015722905482UL, 14202265998404847845UL, 3952656530068106077UL, 
                14285563507841703535UL, 9842757062391986951UL, 16455189527266857152UL, 7265864123357301220UL, 16267444334847747247UL, 
                1506575494337234843UL, 3059114248766875225UL, 15741115835148203313UL, 1209880646514857819UL, 7255695540943789904UL, 
                15640946923781196360UL, 16677724202120883842UL, 16190917193877189954UL, 6879796112738452687UL, 12795524114197689778UL, 
                89616827018196310UL, 11613924232719210253UL, 16858903661731862693UL, 15232650246733623094UL, 2861294374890887299UL, 
                15295070544802968014UL, 13325016098846875532UL, 1324867547421185781UL, 6063643731482239032UL, 12838858053710229757UL, 
                3880993841476868467UL, 14074203833571678271UL, 8073879988858763770UL, 6498179814045925733UL, 15910756775184696533UL, 
                3720910832831813247UL, 15914739582559644134UL, 8153546401316882780UL, 14281737736729092527UL, 4153196352373014762UL, 
                10035998688378621052UL, 13486603167696658481UL, 12486953437798924802UL, 4420943408234947625UL, 7178377950441837072UL, 
                17616661041617933853UL, 15240044123032546838UL, 7767846493583786735UL, 12038662785181209889UL, 3169028406685859284UL, 
                1834172854617427266UL, 3007143463002082981UL, 198031373362343003UL, 7358163826575037423UL, 1070027662352013640UL, 
                11918672131392154610UL, 4619349770256781570UL, 14217167938073797817UL, 6398979729700384017UL, 10643644860550152683UL, 
                3737511682360455035UL, 9037113109830936859UL, 4155060049709473925UL, 16114181810811869781UL, 1255927607952806838UL, 
                14281168619606164399UL, 7463427742366120651UL, 14182812947420654113UL, 2350801707122274893UL, 4812848002531462033UL, 
                8942654430622414011UL, 5823541663950493968UL, 8502203264981419402UL, 10304889228420526363UL, 2830808270335392373UL, 
                14253426517271783159UL, 10052958651397845170UL, 3703242169660910835UL, 1218885432270153634UL, 15781324808297089164UL, 
                15863307358756509281UL, 5441185853008772994UL, 14172202124361654302UL, 1102048498628404859UL, 5683635581343415345UL, 
                10573795873500919160UL, 9534132050966495435UL, 13301606100646337264UL, 3476478224420713374UL, 7657840752558265940UL, 
                18293358169862591767UL, 9906978303215593314UL, 8487980073465793798UL, 11182478502998836121UL, 12565770822616599926UL, 
                8657024835524422109UL, 10895448010549903877UL, 14318635020587041197UL, 5730396552786264817UL, 18304285045940916561UL, 
                15662523710186745904UL, 5118353026976060361UL, 980932728258211157UL, 4923260292025288029UL, 9792531814455700581UL, 
                1435768195099913913UL, 11979290988004444726UL, 7691869072085200929UL, 6789758873209949423UL, 17423288679491507396UL, 
                1246962294119929735UL, 8415082647678199896UL, 17521998802268599064UL, 5849647008812143162UL, 10137290751174216105UL, 
                12106366376151322761UL, 7423564800705378327UL, 12134184834129266422UL, 1087543921466520489UL, 840573701023308437UL, 
                6520875872331401616UL, 5207915031365112021UL, 5462545850022384136UL, 10990903535585475290UL, 7490563215949798035UL, 
                15683965114772002270UL, 847032311111304588UL, 8299742811675928041UL, 6343241521824151752UL, 15173095362055791651UL, 
                10799254214141919817UL, 15826099736145639367UL, 1307383729224290117UL, 16747583326558757358UL, 10198767168416696766UL, 
                11018443674254564903UL, 14735229583566275019UL, 15437174718079383UL, 15331643808315750587UL, 12270537649816520878UL, 
                5063536066824924301UL, 2498168083869109504UL, 474851718087976281UL, 1930823367569814962UL, 1196435617558870148UL, 
                1558561663580572158UL, 4441519380309354461UL, 12911502148113802827UL, 18149312862213056532UL, 14868067487526960452UL, 
                15464512181726386468UL, 1807176228694380487UL, 15365012951267612071UL, 14540070212453632415UL, 10315818632733238564UL, 
                1582477741654277527UL, 5604273489693455871UL, 3784522089032463198UL, 7639706465917138028UL, 2636977335859695218UL, 
                11805424405069296537UL, 11923604481114828872UL, 14777357415405132525UL, 1367764852966308968UL, 14121693134332173606UL, 
                17149836725357850813UL, 12394810037009597890UL, 1387131952183074772UL, 14604408204074450100UL, 424318841423372802UL, 
                1800120012743194911UL, 13337512081747535763UL, 18068825817999459558UL, 13034217345334370300UL, 4535847421652780533UL, 
                18168398532253413052UL, 16157606315267417616UL, 11524314447745277355UL, 18408676172105579651UL, 1113632586933729131UL, 
                4509280090548765254UL, 2413627815899298032UL, 261919980886120842UL, 16133529904844547218UL, 7702886088440262918UL, 
                10842390999898588842UL, 13513815089658275935UL, 5867646058679548239UL, 1961077301764514252UL, 4920584156809160058UL, 
                2857282064339529517UL, 9148018294783184980UL, 16581246010798646741UL, 12548957291469847345UL, 689022371153626609UL, 
                7484346733098971186UL, 10980193280343670984UL, 8905708158119446380UL, 6593225584922794706UL, 16130704821136114183UL, 
                8615769216072397682UL, 10212872834911580271UL, 4996435678885730048UL, 5020836227657834949UL, 8129290650549328159UL, 
                1005459079606734257UL, 2492991268431814589UL, 14685120165509283047UL, 1970090474185229878UL, 3173707115718378921UL, 
                9409595742650301072UL, 10435012253541126040UL, 8832993618622223204UL, 7276337277192828430UL, 8903877594589208685UL, 
                5663393246672339367UL, 17237222214939979922UL, 18418641651040904951UL, 13432748528002070060UL, 5514468570306409860UL, 
                6195062071799493815UL, 8315695717805036345UL, 1653248557050246144UL, 16598388808103126799UL, 15683101918865522682UL, 
                7215541030398537135UL, 14320461109428722213UL, 7984690080194246491UL, 9696923353980066700UL, 2216206338634015553UL, 
                15609192839490981237UL, 10093266565279244414UL, 9264912871207005455UL, 13181376064072252151UL, 16598855505000644700UL, 
                1671770034537290931UL, 3951260609268325798UL, 15921287808370085341UL, 748810891749832539UL, 11841227330981387698UL, 
                3182310470323435663UL, 7567547527917147123UL, 10115641788963605085UL, 9448241292085786256UL, 11851694491612821374UL, 
                11348350132846307206UL, 15740549467927975223UL, 2180002832784808221UL, 4949186311644176293UL, 10184011395041206482UL, 
                17329111463154066893UL, 15741391941116353663UL, 9519291851544705361UL, 2707615420428058728UL, 139657272798404990UL, 
                8479634788047181547UL, 8304338951592980640UL, 5189762765756005846UL, 16154937562300365092UL, 15781323129068286180UL, 
                856178914044391154UL, 11541767072078940975UL, 15985679573914723852UL, 16257508376226991685UL, 5989449246610090016UL, 
                14071538483940462559UL, 3213233788722728121UL, 15862260549718536864UL, 8380880832193445638UL, 11125953899336690026UL, 
                5583314244109460667UL, 5398814823980652300UL, 4963858467170897282UL, 9525390119497791428UL, 14835765847598754643UL, 
                10118209756725577201UL, 12328427849122588133UL, 10078993202702907190UL, 450162914808713586UL, 2226031424116911483UL, 
                5403872889816192703UL, 11783776191749700827UL, 12960925210462023208UL, 1257685275193345131UL, 4965403742956173593UL, 
                12480869776081277633UL, 8607955454650557604UL, 6410963923407458745UL, 11025266621799210294UL, 16562422931002615461UL, 
                5608352323513216150UL, 15449617508360294015UL, 10405108685090219522UL, 8982013743625802665UL, 10490267745576082421UL, 
                6882691003508766769UL, 1556408556088029296UL, 7384758121638709077UL, 16044878621679577076UL, 3540612082018180506UL, 
                15777120176534697323UL, 17521383046102010632UL, 333688937555433162UL, 16747769248572571822UL, 6825263444290566480UL, 
                10306383096461443508UL, 10669255528204688827UL, 5638952164044653055UL, 9186233457347200928UL, 11058978167820045436UL, 
                5202371374034774969UL, 18444111292991241806UL, 358108899697907190UL, 9625714145246769175UL, 14115599479289589866UL, 
                16812264888213303170UL, 15128515144676136493UL, 7082579181021886512UL, 13769247467493186518UL, 5346037517675283556UL, 
                8776521006522020566UL, 12676235396265198089UL, 3792553755827909417UL, 14223713694375332879UL, 4668139931146527830UL, 
                4874754798560910004UL, 14130832432465031561UL, 9521314095552481665UL, 17567203215213455978UL, 112829659985289765UL, 
                361651645891858684UL, 14655192893874757838UL, 14835309259333089401UL, 11210550189899177857UL, 17267442839341097668UL, 
                12043114545203284007UL, 465777204804781917UL, 5928339845291802828UL, 10576988619688108001UL, 5142271292803603782UL, 
                14832382337811418953UL, 10014713241436197753UL, 15962959379315272660UL, 9179992626009243833UL, 16071616572801366641UL, 
                11878680884267068974UL, 7545788553351893464UL, 8656923128201260711UL, 3724438660857449363UL, 2504313603381490911UL, 
                10109529947872294904UL, 5161117412653797603UL, 4913216637961777400UL, 17537258362834679496UL, 2702114212746642312UL, 
                5979623804538812913UL, 7173953027295053945UL, 7185987135825558239UL, 7673336001965848671UL, 7601181198865777050UL, 
                7109601901442433714UL, 8868891051850094915UL, 12771659620577227560UL, 18135738415611657395UL, 12364950244200511660UL, 
                13539493129698022310UL, 1567295994387861140UL, 11315467233430171374UL, 13770000999321582167UL, 10650782113627031511UL, 
                11015828356991345270UL, 2374402268295398129UL, 15829047788240927149UL, 16106088608257682220UL, 8939837942685542979UL, 
                5308213971403095072UL, 14241246367324941547UL, 17276632507061951967UL, 13319667145794569359UL, 3723306908247412553UL, 
                16851150340547949408UL, 15930702276061395552UL, 303265657247728517UL, 2609232215486666284UL, 17519214809301555568UL, 
                14766350652779806404UL, 7525591371210370942UL, 13950030296862916835UL, 12770836156999797095UL, 9706633752019611396UL, 
                9937321108982538338UL, 13231291161821728940UL, 11338097987838114742UL, 8703849175550670514UL, 15027139227772473040UL, 
                18100012935123964367UL, 8908714944696448450UL, 12359951442456679975UL, 14169507663779898830UL, 6707150559537416165UL, 
                11889370756694759130UL, 5913313123623566101UL, 2516802838527398868UL, 3692963374122893885UL, 16826184404154269165UL, 
                421667873808226836UL, 18059206491554075459UL, 16671823984286822990UL, 7813240845307209415UL, 13017317797838624760UL, 
                11981463237374084871UL, 4471848235143957806UL, 3421143545439448977UL, 5698558632404275558UL, 2256951755241835166UL, 
                178948683272225212UL, 10232935716509593437UL, 2084609159585312047UL, 9250191443079496778UL, 13846456327575937313UL, 
                17402913198363021201UL, 15160762127057172945UL, 7276282091525888004UL, 12652191701281801239UL, 14694347465340170112UL, 
                6496824250226276522UL, 2640144881152683846UL, 14976566711374386131UL, 1793846367222902997UL, 12387429829642058565UL, 
                6882432152128320288UL, 4469553258655240943UL, 3404435939235542474UL, 5120871574834855524UL, 14208460011119351149UL, 
                12596142110238962927UL, 7844677225906247163UL, 1811422089026138818UL, 17388092754433232314UL, 3274565223207353536UL, 
                1875442015263601224UL, 551659647199965534UL, 14334060332092117046UL, 5020176300250745456UL, 7861720180874509005UL, 
                9684173342123360633UL, 11181204530770650517UL, 4071859301274451399UL, 1654825242214276253UL, 10572407633190562717UL, 
                8976459870607818793UL, 3561466902361450614UL, 10085294935984631506UL, 1495429391701928788UL, 3771804485658780494UL, 
                13306584634967800330UL, 15701190136388467148UL, 14628063602975267620UL, 12793108440730719613UL, 2375081084270738205UL, 
                3873027796176983081UL, 384755843836681865UL, 15780988753845403726UL, 14883791905336197857UL, 16769563981443028072UL, 
                13220928402218643555UL, 3751021505353530976UL, 14623600503319205753UL, 3593660261428815628UL, 7576532279296666426UL, 
                16208542117627032285UL, 12648333692681354993UL, 18292882045472065846UL, 11129453998990522583UL, 13598038237036879871UL, 
                6015524519368184333UL, 9429806408189279840UL, 8576384500494037884UL, 13475808887322299372UL, 17851257766604380891UL, 
                1790708523043706878UL, 16279306411638436738UL, 8968754205590273385UL, 17014673824969045927UL, 5068491814450141579UL, 
                13859617052397766609UL, 4164522606413206235UL, 13128946820521074640UL, 16507803057805747240UL, 16820999341949782771UL, 
                13823401437453210237UL, 13211417381388763163UL, 17188434445530991605UL, 10215825098214068767UL, 6838478830793974492UL, 
                9841676158199317576UL, 11067979334507473337UL, 4178906964339693059UL, 273757184382838326UL, 5491566820591664831UL, 
                12846889869231519401UL, 15817880098232932066UL, 8923740002670341851UL, 13766686348701707129UL, 17125191608337037922UL, 
                11207189709942321484UL, 18270339329289259758UL, 4098161060505676415UL, 548760704581172437UL, 725887131253827978UL, 
                5608436728956717370UL, 15150930533082804481UL, 10448365706046102098UL, 9771832395897482288UL, 2204109771675592722UL, 
                14674905668020116011UL, 1267036075504973779UL, 1700797450081382730UL, 7422522393829853665UL, 968515798084538572UL, 
                5582077917217193066UL, 2754971702572770650UL, 10837033864715085546UL, 7635954395727293491UL, 17611889937430004872UL, 
                11270829698516228594UL, 14181900429146413380UL, 13683924419030260111UL, 5978591721305390141UL, 10491758703532841979UL, 
                16481319358816451651UL, 3767650876961745911UL, 4117078081236710372UL, 14248024980640250458UL, 15136704087908543832UL, 
                2817304557414345773UL, 16256370901798268044UL, 12012880549041103221UL, 10417320132905931482UL, 8073123091884311664UL, 
                12036428853481168973UL, 12032227736372102095UL, 4741906205788316453UL, 8600137490731285824UL, 14000148028057480019UL, 
                4493178469145510043UL, 5471347062204521936UL, 11248987926429375385UL, 5700548241618038431UL, 17488675527219083084UL, 
                6995792705108781417UL, 14996133960430124220UL, 3032837941994241338UL, 13018675039974140878UL, 11070619413803458225UL, 
                2188742318365905498UL, 9653008090672327043UL, 12482279562491068947UL, 1075048526277609532UL, 16199318620183548338UL, 
                110117331545178616UL, 6319581247314983567UL, 8130737363413294721UL, 10289967423574361798UL, 11231747917220154593UL, 
                9937737551560497021UL, 16712115531852421806UL, 12097713269385234279UL, 4422757258769418005UL, 10124691955032789598UL, 
                12959125343533541430UL, 7087814071929612277UL, 4365838743631900400UL, 1967972590116563511UL, 6844668395328940590UL, 
                15450483922633536484UL, 6823024706395572476UL, 9374488945229574443UL, 8935639208277185363UL, 14452256277993063644UL, 
                4924056169106239546UL, 4376185571143436792UL, 512501941838489111UL, 2103728041777313026UL, 14836235348927393788UL, 
                11080111775760699188UL, 11522105095689687032UL, 8568139890637808008UL, 1299690874536804430UL, 8096188824831505057UL, 
                3309316406161760409UL, 6811605786430569952UL, 14850865088068773706UL, 7071352445325811965UL, 11934078024829543493UL, 
                2841761319397765148UL, 15500247985343814754UL, 6055566114018830988UL, 6188797919073263943UL, 9378605326369367022UL, 
                18086096231345733486UL, 16783154640276601261UL, 16279809311411253187UL, 8033467341892335631UL, 1371953010863427567UL, 
                4826268529142194894UL, 13025911093901848041UL, 9445384464015539285UL, 4959176154012926291UL, 5822927216865064656UL, 
                18339305160891612513UL, 9343457646382250480UL, 9461001360826517901UL, 1517472843073702047UL, 12508673328523791306UL, 
                6638687222716484670UL, 166905501120714475UL, 12956781659779658749UL, 15164834357043887534UL, 13419442578696786815UL, 
                5853326217968243388UL, 4110060926901113591UL, 12681909218857675010UL, 14787688690450967350UL, 6919575915808862598UL, 
                5728197696654538435UL, 2237918656466522674UL, 6282368102509855418UL, 9602943700193643237UL, 14082621277099318290UL, 
                16840542580262345725UL, 4184096112417099266UL, 15300246723123668987UL, 17423810152954954593UL, 6377838776628984543UL, 
                807805622782181991UL, 5375982623233193621UL, 12470130217491399094UL, 11326654170759776618UL, 16545191117968562898UL, 
                14990557972361804231UL, 14060834634592248186UL, 4546051478487712409UL, 110183258525471033UL, 5823698270747033816UL, 
                289583259798204531UL, 16848473075756336184UL, 10588749699064655740UL, 12247482376987637379UL, 12065862976371590550UL, 
                11576431841453417020UL };
            // Each new Square and its map entry are created together, so Square(ulong) can find
            // every index 0–63.
            for (int index = 0; index < 64; ++index) {
                sqrs[index] = new Square(index);
                map[sqrs[index].BB] = index;
            }
        }

        /// <summary>
        /// Creates a Board and puts the standard starting position on it.
        /// </summary>
        public static Board InitialGameState() {
            Board b = new Board();
            SetupBoard(b);
            return b;
        }

		/// <summary>
		/// Puts the standard start position onto b with White to move, working on the board passed
		/// in.
		/// </summary>
		public static void SetupBoard(Board b) {
            b.SetWhosTurn(PlayerColor.White);

            // Folds in castling slots 768–771, the same four that zobForBoard adds for CastleWK,
            // CastleWQ, CastleBK and CastleBQ. The Castle flags themselves are not set here.
            b.PieceZob ^= zobKeys[768];
            b.PieceZob ^= zobKeys[769];
            b.PieceZob ^= zobKeys[770];
            b.PieceZob ^= zobKeys[771];

            // Black's back rank fills 0–7 (a8 to h8) and White's fills 56–63 (a1 to h1), with
            // queens on d-file squares 3 and 59 and kings on 4 and 60.
            DoPiece(b, PieceType.Rook, PlayerColor.Black, 0);
            DoPiece(b, PieceType.Knight, PlayerColor.Black, 1);
            DoPiece(b, PieceType.Bishop, PlayerColor.Black, 2);
            DoPiece(b, PieceType.Queen, PlayerColor.Black, 3);
            DoPiece(b, PieceType.King, PlayerColor.Black, 4);
            DoPiece(b, PieceType.Bishop, PlayerColor.Black, 5);
            DoPiece(b, PieceType.Knight, PlayerColor.Black, 6);
            DoPiece(b, PieceType.Rook, PlayerColor.Black, 7);

            DoPiece(b, PieceType.Rook, PlayerColor.White, 56);
            DoPiece(b, PieceType.Knight, PlayerColor.White, 57);
            DoPiece(b, PieceType.Bishop, PlayerColor.White, 58);
            DoPiece(b, PieceType.Queen, PlayerColor.White, 59);
            DoPiece(b, PieceType.King, PlayerColor.White, 60);
            DoPiece(b, PieceType.Bishop, PlayerColor.White, 61);
            DoPiece(b, PieceType.Knight, PlayerColor.White, 62);
            DoPiece(b, PieceType.Rook, PlayerColor.White, 63);

            // Pawns go on the second row from each edge: Black on 8–15 and White on 48–55.
            for (int i = 0; i < 8; i++) {
                DoPiece(b, PieceType.Pawn, PlayerColor.Black, i + 8);
                DoPiece(b, PieceType.Pawn, PlayerColor.White, i + 48);
            }
        }
        #endregion
    }
}
