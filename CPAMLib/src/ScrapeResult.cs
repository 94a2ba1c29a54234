/*
 * Outcome of a scrape, plus the delegate type for scrape events.
 */
namespace CPAMLib
{
    public enum ScrapeResult
    {
        None =0,
        Success,
        Fail
    }

    public delegate void ScraperEventHandler(object sender, ScrapeEventArgs e);
}
