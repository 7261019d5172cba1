/*
 * Tracks one game on a Board: its start position as FEN, an elapsed tick count and a history of
 * committed moves. A move is made on GameBoard first, then CommitLastMove records it, briefly
 * unmaking and remaking it to build its SAN text. It then checks for an insufficient-material
 * draw, checkmate or stalemate. StartGame records the start FEN and clears the history, while
 * ResetGame only resets the board and the ticks.
 */
using System;
using System.Collections.Generic;
using Prirotia.Chess.Constants;

namespace Prirotia.Chess
{
    public class Game
    {
        public Game()
            : this(Util.InitialGameState())
        {

        }
 

        private List<MoveHistoryEntry> history = new List<MoveHistoryEntry>();
        private String startFen = "";


        public Game(Board board)
        {
            GameBoard = board;
            board.PieceZob = Util.zobForBoard(board);
        }


        public long TotalTicks { get; set; }

        public void StartGame()
        {
            TotalTicks = 0;
            GameBoard.ResetMaterial();
            startFen = Util.Fen(GameBoard);
            history.Clear();
        }

        public String StartFen
        {
            get { return startFen; }
            set { startFen = value; }
        }

        public void ResetGame()
        {
            TotalTicks = 0;
            GameBoard.ResetBoard();
        }

        public Board GameBoard
        {
            get; set;
        }

        /// <summary>
        /// lm must already be made on GameBoard, since its move type and captured square are read
        /// first while they still describe lm. From is bits 0–5, to is bits 6–11 and the promotion
        /// type is bits 18–20; for example, lm = 0x0C1C decodes to from 28, to 48.
        /// </summary>
        public void CommitLastMove(uint lm)
        {
            MoveHistoryEntry entry = new MoveHistoryEntry();
            entry.move = lm;
            entry.movetype = (int)(GameBoard.LastMoveType);
            entry.captured_square = GameBoard.CapturedSquare;
            // SAN is produced from the position before lm, where WhosTurn is the mover's color;
            // MakeMoveAI then restores the position after lm.
            GameBoard.UnmakeMoveAI((byte)(lm & 0x3f), (byte)((lm >> 6) & 0x3f));
            entry.san = Util.IntMoveToSan(GameBoard, lm);
            entry.color = (int)(GameBoard.WhosTurn);
            GameBoard.MakeMoveAI((byte)(lm & 0x3f), (byte)((lm >> 6) & 0x3f), (byte)((lm >> 18) & 0x7));

            if (!GameBoard.NewSufficientMaterial())
            {
                GameBoard.GameState = GameStatus.Draw;
                GameBoard.DrawType = Board.DrawTypeEnum.InsufficientMaterial;
            }
            entry.time = TotalTicks;
            history.Add(entry);

            // A draw by insufficient material has already ended the game, so the move check runs
            // only while the state is still InProgress.
            if (GameBoard.GameState == GameStatus.InProgress)
            {
                CheckForEndGame();
            }
        }

        private void CheckForEndGame()
        {
            // Builds the full list of moves for the side to move. Check evasions are taken as
            // generated, while each capture and non-capture is made, kept only if
            // TheirKingIsInCheck is false afterwards, and then unmade. InitMoves opens this
            // generation and DoneMoves closes it.
            List<uint> moves = new List<uint>();

            GameBoard.InitMoves();
            if (GameBoard.MyKingIsInCheck())
            {
                GameBoard.GenerateCheckEvasions();
                for (int i = 0; i < GameBoard.NumGeneratedMoves(); ++i)
                {
                    moves.Add(GameBoard.GeneratedMove(i));
                }
            }
            else
            {
                GameBoard.GenerateCaptures();

                for (int i = 0; i < GameBoard.NumGeneratedMoves(); i++)
                {
                    UInt32 m = GameBoard.GeneratedMove(i);
                    GameBoard.MakeMoveAI((byte)(m & 0x3F), (byte)((m >> 6) & 0x3F), (byte)((m >> 18) & 0x7));
                    if (!GameBoard.TheirKingIsInCheck())
                        moves.Add(m);
                    GameBoard.UnmakeMoveAI((byte)(m & 0x3F), (byte)((m >> 6) & 0x3F));
                }

                GameBoard.GenerateNonCaptures();
                for (int i = 0; i < GameBoard.NumGeneratedMoves(); i++)
                {
                    UInt32 m = GameBoard.GeneratedMove(i);
                    GameBoard.MakeMoveAI((byte)(m & 0x3F), (byte)((m >> 6) & 0x3F), (byte)((m >> 18) & 0x7));
                    if (!GameBoard.TheirKingIsInCheck())
                        moves.Add(m);
                    GameBoard.UnmakeMoveAI((byte)(m & 0x3F), (byte)((m >> 6) & 0x3F));
                }
            }
            GameBoard.DoneMoves();
            // An empty list ends the game: it is checkmate when the king is in check, and
            // stalemate otherwise.
            if (moves.Count == 0)
            {
                GameBoard.Winner = Util.Enemy(GameBoard.WhosTurn);
                if (GameBoard.MyKingIsInCheck())
                {
                    GameBoard.GameState = GameStatus.Checkmate;
                }
                else
                {
                    GameBoard.GameState = GameStatus.Stalemate;
                }
                return;
            }
        }


        /// <summary>
        /// Returns the list itself, so callers see, and can change, the entries that CommitLastMove
        /// appends.
        /// </summary>
        public List<MoveHistoryEntry> MoveHistory
        {
            get { return history; }
            set { history = value; }
        }
    }
}
