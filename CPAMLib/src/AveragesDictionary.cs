using System.Collections.Generic;

namespace CPAMLib
{
    /// <summary>
    /// Holds the average rating and popularity for each group and overall, keyed by names such as
    /// "ArticlesRating".
    /// </summary>
    public class AveragesDictionary: Dictionary<string, decimal>
    {
        public AveragesDictionary()
            :base()
        {
        }
    }
}
