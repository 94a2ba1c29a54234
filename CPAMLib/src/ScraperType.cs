/*
 * Selects the kind of scraper: my articles, questions or user.
 */
namespace CPAMLib
{
    public enum ScraperType
    {
        MyArticles,
        Questions,
        User

    }
}
