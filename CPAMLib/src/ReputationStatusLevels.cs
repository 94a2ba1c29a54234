using System.Collections.Generic;

namespace CPAMLib
{
    /// <summary>
    /// Holds the points a reputation category needs to reach each status level.
    /// </summary>
    public class ReputationStatusLevels: Dictionary<ReputationLevel, int>
    {
        public ReputationStatusLevels()
            :base()
        {
        }
    }
}
