/*
 * Maps each DataItem to its latest ChangeType; AddUpdate overwrites an existing key instead of
 * throwing on the duplicate as Add would.
 */
using System.Collections.Generic;

namespace CPAMLib
{
    public class ChangesDictionary: Dictionary<DataItem, ChangeType>
    {
        public ChangesDictionary()
            :base()
        {
        }

        public void AddUpdate(DataItem dataItem, ChangeType changeType)
        {
            if (ContainsKey(dataItem))
                this[dataItem] = changeType;
            else
                Add(dataItem, changeType);
        }
    }
}
