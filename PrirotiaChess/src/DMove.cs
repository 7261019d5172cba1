namespace Prirotia.Chess
{
    public class DMove
    {
        public Square From;
        public Square To;
        public Common.PieceType PromoteType;
    }
}
