/*
 * Bit flags for failure causes, so one value can record several failed steps together.
 */
using System;

namespace CPAMLib
{
    [FlagsAttribute]
    public enum FailCodes
    {

        /// <summary>
        /// Zero means that no failure was recorded.
        /// </summary>
        None                    = 0,
        UserID                  = 1 << 0,
        PageLoad                = 1 << 1,
        ScrapeArticlesGroup     = 1 << 2,
        ScrapeBlogsGroup        = 1 << 3,
        ScrapeTipsGroup         = 1 << 4,
        AddChangeArticle        = 1 << 5,
        ScrapeUserID            = 1 << 6

    }
}
