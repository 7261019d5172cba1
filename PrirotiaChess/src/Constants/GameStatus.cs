namespace Prirotia.Chess.Constants
{
    /// <summary>
    /// State of a game.
    /// </summary>
    public enum GameStatus
    {
        InProgress,
        Draw,
        Checkmate,
        Stalemate
    }
}
