/*
 * Runs whole checks of a member through ArticleManager against a StandIn, and asserts what the
 * manager then holds. xUnit creates a new instance of the class for each test, so every test gets
 * its own StandIn, which Dispose releases when the test ends. Many tests check once, edit or
 * remove items on m_site, then check again with the same manager. This shows how a second check
 * records moved figures, dropped items, new items and moved high-value flags. The last test routes
 * web requests to a listener that never answers, to show that a refresh or Abort ends a blocked
 * check.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CPAMLib;
using Xunit;

namespace CPAMTests
{
    /// <summary>
    /// Checks of a member through ScrapeWebPage, against the article site's stand-in.
    /// </summary>
    public class CheckTests : IDisposable
    {
        /// <summary>
        /// The site every check in this test reads from, which tests edit between checks.
        /// </summary>
        StandIn m_site = new StandIn();

        public void Dispose()
        {
            m_site.Dispose();
        }

        /// <summary>
        /// Single throws when no item, or more than one item, has the title, so a dropped or
        /// duplicated item fails the test at this call.
        /// </summary>
        static Article Item(ArticleManager manager, string title)
        {
            return manager.Single(article => article.Title == title);
        }

        [Fact]
        public void CheckReadsItemsFiguresDatesAndReputation()
        {
            ArticleManager manager = StandIn.NewManager();
            Assert.True(StandIn.Check(manager, "1001"));

            Assert.Equal(ScrapeResult.Success, manager.LastScrapeResult);
            Assert.Equal("Jane Roe", manager.UserName);
            // The per-group counts must add up to Count: 3 + 2 + 3 = 8.
            Assert.Equal(new[] { 3, 2, 3 }, new[] { manager.ArticleCount, manager.BlogCount, manager.TipCount });
            Assert.Equal(8, manager.Count);

            Article article = Item(manager, "Reading HTML tables in C#");
            Assert.Equal(ItemGroup.Articles, article.Group);
            Assert.Equal("http://www.codeproject.com/Articles/500101/Reading-HTML-tables-in-CSharp", article.Url);
            Assert.Equal("Turns the tables of a page into typed rows.", article.Description);
            Assert.Equal(new DateTime(2010, 3, 12), article.DatePosted);
            Assert.Equal(new DateTime(2011, 6, 3), article.LastUpdated);
            // Rating and popularity are written as decimal literals because each boxed value is
            // compared with Equals, and a boxed int never equals a boxed decimal.
            Assert.Equal(new object[] { 12345, 4.56m, 23, 6.21m, 41, 870 },
                new object[] { article.Views, article.Rating, article.Votes, article.Popularity, article.Bookmarks, article.Downloads });
            Assert.Equal(new DateTime(2012, 11, 14), Item(manager, "Why my build got slower").DatePosted);
            Assert.Equal(new DateTime(2011, 8, 9), Item(manager, "Trim a path").DatePosted);
            Assert.True(Item(manager, "Alternate Tip for Swap two variables").IsAlternateTip);

            // Author and Authority have their own thresholds: 5400 is Gold and 75 Bronze for them.
            Func<ReputationCategoryType, ReputationCategory> category = type => manager.Reputations.Find(type);
            Assert.Equal(10515, manager.Reputations.TotalPoints);
            Assert.Equal(5400, category(ReputationCategoryType.Author).Points);
            // Find returns the category itself here, so a category at 0 points is still present in
            // the list.
            Assert.Equal(0, category(ReputationCategoryType.Enquirer).Points);
            ReputationCategory[] reached = new[] { ReputationCategoryType.Author, ReputationCategoryType.Authority,
                ReputationCategoryType.Debator, ReputationCategoryType.Editor, ReputationCategoryType.Participant }.Select(category).ToArray();
            // Statuses follow the order of the types in reached.
            Assert.Equal(new[] { "Gold", "Bronze", "None", "Platinum", "Silver" }, reached.Select(rep => rep.Status.ToString()));
            // GetStatusColorForBrowser gives one hex colour per status, and white for a category
            // with no status.
            Assert.Equal(new[] { "#FFD700", "#F4A460", "#FFFFFF", "#ADD8E6", "#D3D3D3" }, reached.Select(rep => rep.GetStatusColorForBrowser()));
        }

        [Fact]
        public void SecondCheckRecordsWhichWayEachFigureMoved()
        {
            ArticleManager manager = StandIn.NewManager();
            Assert.True(StandIn.Check(manager, "1001"));
            // The second check compares against what the first check stored, so views 3210 to 3220
            // is Up, votes 9 to 8 is Down, and new description text is Changed.
            m_site.Edit("A small undo stack", "views", "3220");
            m_site.Edit("A small undo stack", "votes", "8");
            m_site.Edit("A small undo stack", "description", "Undo and redo in two hundred lines.");
            m_site.Edit("Timers that do not drift", "views", "989");
            m_site.Edit("Timers that do not drift", "rating", "3.80");
            Assert.True(StandIn.Check(manager, "1001"));

            Article moved = Item(manager, "A small undo stack");
            Assert.Equal(ChangeType.Up, moved.RecentChanges[DataItem.Views]);
            Assert.Equal(ChangeType.Down, moved.RecentChanges[DataItem.Votes]);
            Assert.Equal(ChangeType.Changed, moved.RecentChanges[DataItem.Description]);
            // Old figures keep the first check's values, and current figures take the second
            // check's.
            Assert.Equal(new[] { 3210, 9, 3220, 8 }, new[] { moved.OldViews, moved.OldVotes, moved.Views, moved.Votes });

            // Nine more views stay under the views threshold; the rating still moves.
            Article below = Item(manager, "Timers that do not drift");
            Assert.Equal(ChangeType.None, below.RecentChanges[DataItem.Views]);
            Assert.Equal(ChangeType.Up, below.RecentChanges[DataItem.Rating]);
            // OldRating keeps the first reading of 3.75, so the edited 3.80 makes the rating Up.
            Assert.Equal(3.75m, below.OldRating);
            // An item with no edits reports no change at all.
            Assert.False(Item(manager, "Trim a path").HasChanged);

            // Both colours must be assigned before being passed by ref, and GetDisplayColors
            // overwrites back on each call.
            Color fore = Color.Black;
            Color back = Color.Black;
            moved.GetDisplayColors(DataItem.Views, ref fore, ref back);
            Assert.Equal(Color.PaleGreen, back);
            moved.GetDisplayColors(DataItem.Votes, ref fore, ref back);
            Assert.Equal(Color.Salmon, back);
            moved.GetDisplayColors(DataItem.Description, ref fore, ref back);
            Assert.Equal(Color.LightSkyBlue, back);
            below.GetDisplayColors(DataItem.Views, ref fore, ref back);
            // A figure whose change stays at None gets white, even though its value did move.
            Assert.Equal(Color.White, back);
        }

        /// <summary>
        /// One ID is not a number and the other is a number that the test expects the check to
        /// reject.
        /// </summary>
        [Theory]
        [InlineData("abc")]
        [InlineData("9999")]
        public void AMemberIDThatDoesNotValidateRaisesScrapeFail(string memberID)
        {
            ArticleManager manager = StandIn.NewManager();
            Assert.False(StandIn.Check(manager, memberID));
            Assert.Equal(ScrapeResult.Fail, manager.LastScrapeResult);
            // A failed check leaves the manager without items.
            Assert.Empty(manager);

            // A good ID after a failed one, and another ID after a good one, are each validated.
            Assert.True(StandIn.Check(manager, "1001"));
            Assert.Equal("Jane Roe", manager.UserName);
            // A failing ID after a successful check still fails, and switching to another valid ID
            // changes the member.
            Assert.False(StandIn.Check(manager, memberID));
            Assert.True(StandIn.Check(manager, "2002"));
            Assert.Equal("John Doe", manager.UserName);
        }

        [Fact]
        public void AnItemPageThatCannotBeReachedLeavesItsDateToTheNextCheck()
        {
            ArticleManager manager = StandIn.NewManager();
            // Disposing the site when the "Calculations" progress message arrives makes every
            // later page request fail. The test relies on item pages being fetched after that
            // message.
            manager.ScrapeProgress += (sender, e) =>
            {
                if (e.Message == "Calculations")
                {
                    m_site.Dispose();
                }
            };
            Assert.True(StandIn.Check(manager, "1001"));
            Assert.Equal(ScrapeResult.Success, manager.LastScrapeResult);
            // The date stays at the default of zero ticks, yet the check as a whole still reports
            // Success.
            Assert.Equal(new DateTime(0), Item(manager, "Reading HTML tables in C#").DatePosted);
        }

        [Fact]
        public void ACheckRemovesItemsGoneFromTheListingAndKeepsItsNewOnes()
        {
            ArticleManager single = StandIn.NewManager();
            Assert.True(StandIn.Check(single, "2002"));
            // Assert.Single fails unless exactly one item is listed.
            Assert.Equal("First steps with sockets", Assert.Single(single).Title);
            // Only the link changes and the title stays the same, so the second check must drop
            // the old item and keep one item with the new Url.
            m_site.Edit("First steps with sockets", "href", "/Articles/700002/More-sockets");
            Assert.True(StandIn.Check(single, "2002"));
            Assert.Equal("http://www.codeproject.com/Articles/700002/More-sockets", Assert.Single(single).Url);

            ArticleManager several = StandIn.NewManager();
            Assert.True(StandIn.Check(several, "1001"));
            m_site.Remove("Trim a path");
            m_site.Edit("A small undo stack", "href", "/Articles/500999/A-small-undo-stack");
            Assert.True(StandIn.Check(several, "1001"));
            // Eight items minus the removed tip gives 7, because the item whose link changed is
            // replaced rather than added alongside the old one.
            Assert.Equal(7, several.Count);
            Assert.DoesNotContain(several, article => article.Title == "Trim a path" || article.Url.Contains("500233"));
            Assert.Contains(several, article => article.Url.Contains("500999"));
        }

        [Fact]
        public void RescanTipPostedDatesFetchesATipWhosePageHadNoDate()
        {
            // Blanking the date before the first check makes the check fill in the fixed fallback
            // date asserted below.
            m_site.Edit("Trim a path", "posted", "");
            ArticleManager manager = StandIn.NewManager();
            Assert.True(StandIn.Check(manager, "1001"));
            Article tip = Item(manager, "Trim a path");
            Assert.Equal(new DateTime(2009, 1, 1), tip.DatePosted);

            m_site.Edit("Trim a path", "posted", "9 Aug 2011");
            // The tip reference was taken before the rescan, so the new date shows that
            // RescanTipPostedDates updates the existing Article in place.
            manager.RescanTipPostedDates();
            Assert.Equal(new DateTime(2011, 8, 9), tip.DatePosted);
        }

        [Fact]
        public void ALeadThatChangesHandsMovesItsFlag()
        {
            ArticleManager manager = StandIn.NewManager();
            Assert.True(StandIn.Check(manager, "1001"));
            Assert.True(Item(manager, "Reading HTML tables in C#").HasHighValue(HighValues.ViewedMost));

            // Raising these views above the leader's 12345 must set ViewedMost on this item and
            // clear it on the old leader, so flags are recomputed over all items on each check.
            m_site.Edit("A small undo stack", "views", "20000");
            Assert.True(StandIn.Check(manager, "1001"));
            Assert.True(Item(manager, "A small undo stack").HasHighValue(HighValues.ViewedMost));
            Assert.False(Item(manager, "Reading HTML tables in C#").HasHighValue(HighValues.ViewedMost));
        }

        [Fact]
        public void AbortEndsACheckWaitingOnAPageThatNeverAnswers()
        {
            // Port 0 takes a free port. The listener accepts connections but never replies, and
            // the default proxy sends the manager's requests to it.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            WebRequest.DefaultWebProxy = new WebProxy(string.Format("http://127.0.0.1:{0}", ((IPEndPoint)silent.LocalEndpoint).Port));
            ArticleManager manager = StandIn.NewManager();
            bool completed = false;
            manager.ScrapeComplete += (sender, e) => completed = true;

            // Polls until the check's thread is blocked, testing the WaitSleepJoin bit because
            // ThreadState is a flags value.
            Action waitForBlock = () =>
            {
                while ((manager.ScraperThread.ThreadState & ThreadState.WaitSleepJoin) == 0)
                {
                    Thread.Sleep(10);
                }
            };

            manager.ScrapeWebPage("1001");
            // Keeps the first thread, since ScrapeWebPage starts a new one and replaces
            // ScraperThread.
            Thread first = manager.ScraperThread;
            // AcceptTcpClient blocks until the check's request connects, and the using block keeps
            // that connection open and unanswered while the check is ended.
            using (TcpClient waiting = silent.AcceptTcpClient())
            {
                waitForBlock();
                manager.ScrapeWebPage("1001");      // a refresh aborts the check that still waits
                Assert.True(first.Join(TimeSpan.FromSeconds(10)));
            }
            // The check started by the refresh connects again, and this time Abort ends it.
            using (TcpClient waiting = silent.AcceptTcpClient())
            {
                waitForBlock();
                manager.Abort();
                Assert.True(manager.ScraperThread.Join(TimeSpan.FromSeconds(10)));
            }
            silent.Stop();
            // Neither ended check raised ScrapeComplete.
            Assert.False(completed);
        }
    }
}
