/*
 * Runs one check of the member whose ID is the first command-line argument, then prints the
 * member's items, the reputation categories and the per-group totals. Globals supplies the
 * manager, and its data folder is set before LoadData, so items saved by an earlier run are loaded
 * before the check starts. ScrapeWebPage returns while the check goes on on the manager's own
 * thread. Both the completion event and the failure event release the main thread, which only then
 * reads the results. The exit code is 0 only when the last check result is Success.
 */
using System;
using System.Threading;
using CPAMLib;

namespace CPAM3Browser
{
    /// <summary>
    /// Checks one member's items, run as CPAM3Browser.exe MEMBERID, and prints what was found and
    /// what moved since the last check.
    /// </summary>
    public static class Program
    {
        static int Main(string[] args)
        {
            ArticleManager manager = Globals.Manager;
            // AppDataPath must be set before LoadData, which reads the data file from that folder.
            manager.AppDataPath = Globals.CreateAppDataFolder("CPAM3");
            manager.LoadData();

            // Starts unsignalled, so WaitOne below blocks until one of the two end events fires.
            ManualResetEvent done = new ManualResetEvent(false);
            // Progress messages are printed as they arrive, from the check's thread rather than
            // the main one.
            manager.ScrapeProgress += (sender, e) => Console.WriteLine(e.Message);
            manager.ScrapeComplete += (sender, e) => done.Set();
            manager.ScrapeFail += (sender, e) => done.Set();
            // With no argument an empty ID is passed on, and the manager's validation decides the
            // outcome.
            manager.ScrapeWebPage(args.Length > 0 ? args[0] : "");
            done.WaitOne();

            Console.WriteLine(string.Format("Member: {0}, check: {1}", manager.UserName, manager.LastScrapeResult));
            foreach (Article article in manager)
            {
                Console.WriteLine(string.Format("{0} | {1} | posted {2:dd MMM yyyy} | views {3}, rating {4}, votes {5}, popularity {6}, bookmarks {7}, downloads {8} | highs: {9}",
                    article.Group, article.Title, article.DatePosted, article.Views, article.Rating, article.Votes,
                    article.Popularity, article.Bookmarks, article.Downloads, article.Highs));
                // RecentChanges holds a ChangeType for each DataItem, and only the entries that
                // moved are printed, indented under their item.
                foreach (var change in article.RecentChanges)
                {
                    if (change.Value != ChangeType.None)
                    {
                        Console.WriteLine(string.Format("    {0}: {1}", change.Key, change.Value));
                    }
                }
            }

            foreach (ReputationCategory category in manager.Reputations)
            {
                // The format "+0;-0;0" prints a gain of 50 as +50, a loss as -50 and no change as
                // 0.
                Console.WriteLine(string.Format("{0}: {1} points ({2:+0;-0;0}), {3}", category.Category, category.Points, category.PointsDifference, category.Status));
            }
            Console.WriteLine(string.Format("Reputation total: {0} points ({1:+0;-0;0})", manager.Reputations.TotalPoints, manager.Reputations.PointsDifference));

            // One format string serves all four group lines, and {6:0.00} prints an average such
            // as 7/3 as 2.33.
            string totals = "{0}: {1} items, views {2}, votes {3}, bookmarks {4}, downloads {5}, average rating {6:0.00}, average popularity {7:0.00}";
            Console.WriteLine(string.Format(totals, "Articles", manager.ArticleCount, manager.ArticleViews, manager.ArticleVotes,
                manager.ArticleBookmarks, manager.ArticleDownloads, manager.AvgArticleRating, manager.AvgArticlePopularity));
            Console.WriteLine(string.Format(totals, "Blogs", manager.BlogCount, manager.BlogViews, manager.BlogVotes,
                manager.BlogBookmarks, manager.BlogDownloads, manager.AvgBlogRating, manager.AvgBlogPopularity));
            Console.WriteLine(string.Format(totals, "Tips", manager.TipCount, manager.TipViews, manager.TipVotes,
                manager.TipBookmarks, manager.TipDownloads, manager.AvgTipRating, manager.AvgTipPopularity));
            Console.WriteLine(string.Format(totals, "Overall", manager.OverallCount, manager.TotalViews, manager.TotalVotes,
                manager.TotalBookmarks, manager.TotalDownloads, manager.AvgOverallRating, manager.AvgOverallPopularity));

            return (manager.LastScrapeResult == ScrapeResult.Success) ? 0 : 1;
        }
    }
}
