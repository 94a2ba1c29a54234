/*
 * Event payload carrying the next update time; the parameterless constructor leaves it at
 * DateTime's default.
 */
using System;

namespace CPAMLib
{
    public class TimeToGoArgs : EventArgs
    {
        public DateTime NextUpdate { get; set; }

        public TimeToGoArgs()
        {
        }

        public TimeToGoArgs(DateTime next)
        {
            NextUpdate = next;
        }

    }
}
