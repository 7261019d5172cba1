namespace Prirotia.Chess.Constants
{
    /// <summary>
    /// State of a game; each state also carries the name the console uses for it.
    /// </summary>
    public enum GameStatus
    {
        InProgress,
        Drawn,
        Checkmate,
        StaleMate,
        Normal = InProgress,
        Draw = Drawn,
        WhiteCheckmate = Checkmate,
        Stalemate = StaleMate
    }
}
