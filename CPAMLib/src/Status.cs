/*
 * Records an item's state: new, updated, unchanged or not found.
 */
namespace CPAMLib
{
    public enum Status
    {
        New,
        Updated,
        NoChange,
        NotFound
    }
}
