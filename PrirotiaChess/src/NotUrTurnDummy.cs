/*
 * Exception carrying the fixed message "Its not your turn".
 */
using System;

namespace Prirotia.Chess
{
    public class NotUrTurnDummy : System.Exception
    {
        public NotUrTurnDummy()
            : base("Its not your turn")
        {

        }
    }
}
