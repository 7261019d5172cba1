namespace Prirotia.Chess.Common
{
    /// <summary>
    /// Side of a piece or of the player to move; the value indexes the per-colour tables.
    /// </summary>
    public enum PlayerColor
    {
        White = 0,
        Black = 1,
        None = 2,
        Undefined = 3
    }
}
