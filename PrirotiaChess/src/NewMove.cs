/*
 * A move given by from square, to square and promotion type; the two-argument constructor sets
 * PromoteType to 0.
 */
namespace Prirotia.Chess
{
    public class NewMove
    {
        public byte From;
        public byte To;
        public byte PromoteType;

        public NewMove()
        {
        }

        public NewMove(byte f, byte t)
        {
            From = f;
            To = t;
            PromoteType = 0;
        }

        public NewMove(byte f, byte t, byte p)
        {
            From = f;
            To = t;
            PromoteType = p;
        }
    }
}
