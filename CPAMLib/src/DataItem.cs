/*
 * Lists an item's data fields; None comes last, with value ten.
 */
namespace CPAMLib
{
    public enum DataItem
    {
        Title,
        Description,
        Url,
        LastUpdated,
        Votes,
        Views,
        Bookmarks,
        Rating,
        Popularity,
        Downloads,
        None

    }
}
