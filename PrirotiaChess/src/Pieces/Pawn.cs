/*
 * Builds static per-square pawn tables for both colors, once per process. The tables hold target
 * bitboards from the PawnMove and PawnAttackMove generators, the same targets as NewMove entries,
 * and a reverse attack map keyed by target square. The private constructor creates the single
 * Instance and calls Init, which fills every table; the properties then return the shared static
 * lists themselves. Every table is indexed by a square's position in Util.Squares, so the NewMove
 * from index and the reverse map rely on that order.
 */
using System;
using System.Collections.Generic;
using Prirotia.Chess.Common;

namespace Prirotia.Chess.Pieces
{
  //============================================================================
  // Pawn object
  public sealed class Pawn : Piece
  {
    /// <summary>
    /// White PawnMove targets, one entry per square in Util.Squares order, each kept as the list of
    /// bitboard lists the generator produced.
    /// </summary>
    static List<List<List<UInt64>>> movedb = new List<List<List<UInt64>>>(48);

    /// <summary>
    /// Same layout as movedb, filled from PawnAttackMove for white.
    /// </summary>
    static List<List<List<UInt64>>> movedba = new List<List<List<UInt64>>>(48);

    /// <summary>
    /// NewMove form of movedba, built from it in Init with the same grouping.
    /// </summary>
    static List<List<List<NewMove>>> movedbai = new List<List<List<NewMove>>>(48);

    static List<List<List<NewMove>>> movedbi = new List<List<List<NewMove>>>(48);

    /// <summary>
    /// Black counterparts of movedb and movedba, filled in the same loop as the white tables.
    /// </summary>
    static List<List<List<UInt64>>> black_movedb = new List<List<List<UInt64>>>(48);

    static List<List<List<UInt64>>> black_movedba = new List<List<List<UInt64>>>(48);

    /// <summary>
    /// One bitboard per target square: the OR of every origin square whose black attack lists reach
    /// that target.
    /// </summary>
    static List<UInt64> black_movedbca = new List<UInt64>(64);

    static List<UInt64> movedbca = new List<UInt64>(64);

    static List<List<List<NewMove>>> black_movedbai = new List<List<List<NewMove>>>(48);

    static List<List<List<NewMove>>> black_movedbi = new List<List<List<NewMove>>>(48);
    //--------------------------------------------------------------------------------
    // Local constructor, inits common elements
    private Pawn()
    {
      PieceType = PieceType.Pawn;
      Generator = new PawnMove(new Prirotia.Chess.Pieces.Generator());
      AGenerator = new PawnAttackMove(new Prirotia.Chess.Pieces.Generator());
      // Init runs inside the singleton's constructor and needs the static lists to exist already;
      // that holds because instance is declared after them and static field initializers run in
      // textual order.
      Init();
    }
    //--------------------------------------------------------------------------------
    // Color of the piece
    public PlayerColor Color { get; set; }
    //--------------------------------------------------------------------------------
    // Initialize the pieces object database
    public static void Init() 
    {
      foreach (var square in Util.Squares)
      {
        ((PawnMove)Generator).Generate(square, PlayerColor.White);
        // Copies the outer list of Generator.Moves before the next Generate call; the inner lists
        // are still held by reference.
        movedb.Add(new List<List<UInt64>>(Generator.Moves));

        ((PawnAttackMove)AGenerator).Generate(square, PlayerColor.White);
        movedba.Add(new List<List<UInt64>>(AGenerator.Moves));

        ((PawnMove)Generator).Generate(square, PlayerColor.Black);
        black_movedb.Add(new List<List<UInt64>>(Generator.Moves));

        ((PawnAttackMove)AGenerator).Generate(square, PlayerColor.Black);
        black_movedba.Add(new List<List<UInt64>>(AGenerator.Moves));
      }

      {
        // Counts entries of black_movedb, so i is the origin square's position in Util.Squares; it
        // becomes the from field of each NewMove.
        byte i = 0;
        foreach (List<List<ulong>> mlist in black_movedb)
        {
          var nmlists = new List<List<NewMove>>();
          foreach (List<ulong> bmlist in mlist)
          {
            var nlist = new List<NewMove>();
            // Each target bitboard becomes a NewMove from index i to the index Util.Square gives
            // for it, keeping the generator's grouping of inner lists.
            foreach (ulong bm in bmlist)
              nlist.Add(new NewMove(i, Util.Square(bm)));
            nmlists.Add(nlist);
          }
          black_movedbi.Add(nmlists);
          i++;
        }
      }

      {
        // Same conversion for white quiet moves, giving movedbi.
        byte i = 0;
        foreach (List<List<ulong>> mlist in movedb)
        {
          var nmlists = new List<List<NewMove>>();
          foreach (List<ulong> bmlist in mlist)
          {
            var nlist = new List<NewMove>();
            foreach (ulong bm in bmlist)
              nlist.Add(new NewMove(i, Util.Square(bm)));
            nmlists.Add(nlist);
          }
          movedbi.Add(nmlists);
          i++;
        }
      }

      {
        // Same conversion for black attacks, giving black_movedbai, which the reverse map below
        // reads.
        byte i = 0;
        foreach (List<List<ulong>> mlist in black_movedba)
        {
          var nmlists = new List<List<NewMove>>();
          foreach (List<ulong> bmlist in mlist)
          {
            var nlist = new List<NewMove>();
            foreach (ulong bm in bmlist)
              nlist.Add(new NewMove(i, Util.Square(bm)));
            nmlists.Add(nlist);
          }
          black_movedbai.Add(nmlists);
          i++;
        }
      }

      {
        byte i = 0;
        foreach (List<List<ulong>> mlist in movedba)
        {
          var nmlists = new List<List<NewMove>>();
          foreach (var bmlist in mlist)
          {
            var nlist = new List<NewMove>();
            foreach (var bm in bmlist)
              nlist.Add(new NewMove(i, Util.Square(bm)));
            nmlists.Add(nlist);
          }
          movedbai.Add(nmlists);
          i++;
        }
      }

      {
        // Zero-filled first, so the loop below can OR into any target index from 0 to 63.
        for (var i = 0; i < 64; i++)
        {
          movedbca.Add(0);
          black_movedbca.Add(0);
        }
      }

      // Inverts the attack tables. For example, if index 12's white attack lists contain a move
      // with To 21, Util.Square(12) is ORed into movedbca[21]. movedbca[21] then marks every
      // origin from which a white pawn attacks square 21. This needs at least 64 entries in
      // movedbai.
      for (var i = 0; i < 64; i++)
      {
        foreach (var attacks in movedbai[i])
          foreach (var attack in attacks)
            movedbca[attack.To] = movedbca[attack.To] | Util.Square(i);

        // Same inversion for black, reading black_movedbai and filling black_movedbca.
        foreach (var attacks in black_movedbai[i])
          foreach (var attack in attacks)
            black_movedbca[attack.To] = black_movedbca[attack.To] | Util.Square(i);
      }
    }
    //--------------------------------------------------------------------------------
    public override PieceType PieceType { get; protected set; }
    //--------------------------------------------------------------------------------
    public override List<List<List<UInt64>>> MoveDB { get { return movedb; } }
    //--------------------------------------------------------------------------------
    public override List<List<List<NewMove>>> MoveDBI { get { return movedbi; } }
    //--------------------------------------------------------------------------------
    public List<List<List<UInt64>>> MoveDBA { get { return movedba; } }
    //--------------------------------------------------------------------------------
    public List<List<List<NewMove>>> MoveDBAI { get { return movedbai; } }
    //--------------------------------------------------------------------------------
    public List<List<List<UInt64>>> BlackMoveDB { get { return black_movedb; } }
    //--------------------------------------------------------------------------------
    public List<List<List<NewMove>>> BlackMoveDBI { get { return black_movedbi; } }
    //--------------------------------------------------------------------------------
    public List<List<List<NewMove>>> BlackMoveDBAI { get { return black_movedbai; } }
    //--------------------------------------------------------------------------------
    public List<List<List<UInt64>>> BlackMoveDBA { get { return black_movedba; } }
    //--------------------------------------------------------------------------------
    public override List<UInt64> MoveDBCA { get { return movedbca; } }
    //--------------------------------------------------------------------------------
    public List<UInt64> BlackMoveDBCA { get { return black_movedbca; } }
    //--------------------------------------------------------------------------------
    // The instance accessor
    public static Pawn Instance { get { return instance; } }
    //--------------------------------------------------------------------------------
    private static readonly Pawn instance = new Pawn();
  }
  //================================================================================
}
