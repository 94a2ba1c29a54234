/*
 * Saves a manager's items and reputation to the data file in its AppDataPath, loads them into a
 * new manager, and checks what LoadData brings back and works out. That includes every item field,
 * the reputation points and total, the group averages and the high-value flags. One test feeds the
 * saved file's XML straight to ReputationList.UpdateList to check how points differences are
 * taken. The assembly attribute runs all tests one at a time, since tests change process-wide
 * state such as WebRequest.DefaultWebProxy and Globals.AppDataFolder.
 */
using System;
using System.IO;
using System.Linq;
using CPAMLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CPAMTests
{
    /// <summary>
    /// SaveData and LoadData, and what LoadData works out from the file it reads.
    /// </summary>
    public class DataFileTests
    {
        /// <summary>
        /// Builds an item with fixed dates and fixed 12 and 89 arguments. Spaces in the title
        /// become hyphens in the Url, so "A blog" ends in "A-blog".
        /// </summary>
        static Article Item(string title, ItemGroup group, int views, int bookmarks, decimal rating, decimal popularity)
        {
            return new Article(title, "About " + title, "http://www.codeproject.com/" + title.Replace(' ', '-'),
                new DateTime(2010, 3, 12), new DateTime(2011, 4, 1, 10, 20, 30), 12, views, bookmarks, rating, popularity, 89, group);
        }

        [Fact]
        public void SaveThenLoadBringsBackEveryFieldAndTheReputation()
        {
            ArticleManager saved = StandIn.NewManager();
            Article article = Item("A blog", ItemGroup.Blogs, 3456, 7, 4.56m, 3.21m);
            // Set after construction, so the round trip also covers a value the constructor does
            // not take.
            article.TimeUpdated = new DateTime(2012, 1, 2, 3, 4, 5);
            saved.Add(article);
            saved.Reputations.AddOrUpdate(ReputationCategoryType.Author, 1234);
            saved.Reputations.AddOrUpdate(ReputationCategoryType.Editor, 56);
            saved.SaveData();

            // The new manager shares only the folder, so everything it holds must come from the
            // file.
            ArticleManager loaded = new ArticleManager { AppDataPath = saved.AppDataPath };
            loaded.LoadData();

            Article back = Assert.Single(loaded);
            // Comparing the serialized XElement checks every saved field at once.
            Assert.Equal(article.XElement.ToString(), back.XElement.ToString());
            Assert.True(back.LoadedFromFile);
            Assert.Equal(1234, loaded.Reputations.Find(ReputationCategoryType.Author).Points);
            Assert.Equal(56, loaded.Reputations.Find(ReputationCategoryType.Editor).Points);
            // The total is worked out on load: 1234 + 56 = 1290.
            Assert.Equal(1290, loaded.Reputations.TotalPoints);
        }

        [Fact]
        public void LoadWorksOutAveragesAndHighValues()
        {
            ArticleManager saved = StandIn.NewManager();
            saved.Add(Item("Unrated", ItemGroup.Articles, 100, 1, 0m, 5m));
            saved.Add(Item("Fewer bookmarks", ItemGroup.Articles, 200, 1, 3m, 5m));
            saved.Add(Item("More bookmarks", ItemGroup.Articles, 200, 3, 4m, 5m));
            saved.Add(Item("Tip one", ItemGroup.Tips, 10, 0, 4m, 2m));
            saved.Add(Item("Tip two", ItemGroup.Tips, 10, 0, 5m, 2m));
            saved.Add(Item("Alternate Tip to Tip one", ItemGroup.Tips, 10, 0, 3m, 2m));
            saved.SaveData();

            ArticleManager loaded = new ArticleManager { AppDataPath = saved.AppDataPath };
            loaded.LoadData();

            Func<string, Article> item = title => loaded.Single(a => a.Title == title);
            // Three articles tie at popularity 5, and this one alone gets PopularityHighest.
            Assert.True(item("More bookmarks").HasHighValue(HighValues.PopularityHighest | HighValues.RatedHighest | HighValues.BookmarkedMost));
            // The rating of 3 counts as lowest, while the unrated item at 0 gets neither flag.
            Assert.Equal(HighValues.RatedLowest, item("Fewer bookmarks").Highs & (HighValues.RatedLowest | HighValues.PopularityHighest));
            Assert.Equal(HighValues.None, item("Unrated").Highs & (HighValues.RatedLowest | HighValues.PopularityHighest));

            // The unrated article still counts in the divisor: (0 + 3 + 4) / 3 = 7/3.
            Assert.Equal(7m / 3, loaded.AvgArticleRating);
            // The alternate tip is left out: (4 + 5) / 2, and popularity (2 + 2) / 2.
            Assert.Equal(9m / 2, loaded.AvgTipRating);
            Assert.Equal(4m / 2, loaded.AvgTipPopularity);
            // A group with no items averages to 0 rather than failing.
            Assert.Equal(0m, loaded.AvgBlogRating);
            // The overall figure averages only the groups that have items, so blogs are left out.
            Assert.Equal((7m / 3 + 9m / 2) / 2, loaded.AvgOverallRating);
        }

        [Fact]
        public void UpdateListTakesSavedReputationXml()
        {
            ArticleManager saved = StandIn.NewManager();
            saved.Reputations.AddOrUpdate(ReputationCategoryType.Author, 300);
            saved.Reputations.AddOrUpdate(ReputationCategoryType.Participant, 120);
            saved.SaveData();

            ReputationList list = new ReputationList();
            list.AddOrUpdate(ReputationCategoryType.Author, 250);
            // SetTotalPoints records 250 as the total to compare the updated list against.
            list.SetTotalPoints();
            list.UpdateList(File.ReadAllText(Path.Combine(saved.AppDataPath, "Cpam3Data.xml")));

            Assert.Equal(2, list.Count);
            // The saved 300 is taken as the new value for Author: 300 - 250 = 50.
            Assert.Equal(50, list.Find(ReputationCategoryType.Author).PointsDifference);
            Assert.Equal(120, list.Find(ReputationCategoryType.Participant).Points);
            Assert.Equal(420, list.TotalPoints);
            // Participant is added from the file, making the total 300 + 120 = 420, and the
            // difference 420 - 250 = 170.
            Assert.Equal(170, list.PointsDifference);
        }
    }
}
