/*
 * Three exception types, each passing a fixed message to System.Exception: an invalid move, a move
 * that leaves you in check, and being in check.
 */
using System;

namespace Prirotia.Chess
{
    public class InvalidMoveDummy : System.Exception
    {
        public InvalidMoveDummy()
            : base("Invalid move")
        {

        }
    }
    public class PutsUInCheckDummy : System.Exception
    {
        public PutsUInCheckDummy()
            : base("That move puts you in check")
        {

        }
    }
    public class UrInCheckDummy : System.Exception
    {
        public UrInCheckDummy()
            : base("You are in check")
        {

        }
    }
}
