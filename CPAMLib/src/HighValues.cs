/*
 * Bit flags for the extremes an item can hold, so several combine in one value.
 */
using System;

namespace CPAMLib
{
    [FlagsAttribute]
    public enum HighValues
    {
        None                   = 0,
        RatedHighest           = 1 << 0,
        ViewedMost             = 1 << 1,
        VotedMost              = 1 << 2,
        PopularityHighest      = 1 << 3,
        /// <summary>
        /// This is the one low extreme.
        /// </summary>
        RatedLowest            = 1 << 4,
        BookmarkedMost         = 1 << 5,
        DownloadedMost         = 1 << 6,
    }
}
