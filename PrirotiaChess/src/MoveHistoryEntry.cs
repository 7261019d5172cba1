/*
 * Record of one committed move, filled in by Game.CommitLastMove.
 */
namespace Prirotia.Chess
{
    public class MoveHistoryEntry
    {
        public uint move;
        public long time;
        public string san;
        public int color;
        public int movetype;
        public int captured_square;
    }
}
