/*
 * Plain holder of a time limit, its TimeLimitType, extra time and a move count.
 */
using System;

namespace Prirotia.Chess
{
    public class Rules
    {
        public TimeSpan TimeLimit { get; set; }
        public TimeLimitType TimeLimitType { get; set; }
        public TimeSpan ExtraTime { get; set; }
        public int Moves { get; set; }
    }
}
