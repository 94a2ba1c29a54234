/*
 * Chooses whether a sort runs ascending or descending.
 */
namespace CPAMLib
{
    public enum GenericSortOrder
    {
        Ascending,
        Descending
    }
}
