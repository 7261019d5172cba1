/*
 * Declares an outcome enum and a plain struct that groups one probe's result fields.
 */
namespace Gaviota
{
    public enum MateResult
    {
        WhiteToMate,
        BlackToMate,
        Draw,
        Unknown
    }

    public struct ProbeResultType
    {
        public bool found;
        public MateResult stm;
        public string error;
        public int ply;
        public int dtm;
    }
}
