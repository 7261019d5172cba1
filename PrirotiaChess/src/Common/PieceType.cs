namespace Prirotia.Chess.Common
{
    /// <summary>
    /// Kind of a piece. The numbers index the SAN letters, the hash keys and the bitboards, and
    /// fill the 3-bit move fields, where None (6) means no capture or no promotion.
    /// </summary>
    public enum PieceType
    {
        King = 0,
        Queen = 1,
        Rook = 2,
        Bishop = 3,
        Knight = 4,
        Pawn = 5,
        None = 6,
        Undefined = 7
    }
}
