/*
 * Keeps a member's articles, blogs and tips as one observable collection, filled by scraping the
 * member's listing page and kept in step with an XML file. ScrapeWebPage starts a worker thread
 * running ScrapeArticles. That thread validates the ID from the profile page title, reads
 * reputation points from the same page, and then GetArticles loads the listing. GetArticles merges
 * each row into the collection by URL, drops stale items, recomputes totals, averages and
 * per-group highs, and fetches missing posted dates. The fields shared between these steps are
 * m_statusCode, which each BrowseToUrl call sets and its caller reads right after, and UpdateTime,
 * which stamps the items of the current pass. Progress, failure and completion are reported
 * through events raised on that worker thread, and completion also writes the file that LoadData
 * reads back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Net;
using System.Globalization;
using System.IO;
using System.Linq;

using System.Xml.Linq;

using HtmlAgilityPack;

namespace CPAMLib
{
    //-----------------------------------
    public class ArticleManager : ObservableCollection<Article>, INotifyPropertyChanged
    {
        /// <summary>
        /// Every property setter in this class notifies through this event and not through the
        /// collection's own PropertyChanged, so a listener must subscribe here to see UserID,
        /// counts, totals and the other values change.
        /// </summary>
        public event PropertyChangedEventHandler CPAMPropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // The delegate is copied to a local first, so a handler removed by another thread
            // between the null check and the call cannot leave a null to invoke.
            PropertyChangedEventHandler handler = CPAMPropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        //-----------------------------------

        public AveragesDictionary Averages { get; set; }
        /// <summary>
        /// Holds the one scraper thread the manager knows about; ScrapeWebPage replaces it on each
        /// call and Abort acts on it.
        /// </summary>
        public Thread ScraperThread { get; private set; }

        /// <summary>
        /// These getters read keys that InitAverages creates in the constructor; the values are
        /// whatever CalculateAverages last computed, or zero before any scrape or load.
        /// </summary>
        public decimal AvgArticleRating { get { return Averages["ArticlesRating"]; } }
        public decimal AvgArticlePopularity { get { return Averages["ArticlesPopularity"]; } }

        public decimal AvgBlogRating { get { return Averages["BlogsRating"]; } }
        public decimal AvgBlogPopularity { get { return Averages["BlogsPopularity"]; } }

        public decimal AvgTipRating { get { return Averages["TipsRating"]; } }
        public decimal AvgTipPopularity { get { return Averages["TipsPopularity"]; } }
        
        public decimal AvgOverallRating { get { return Averages["OverallRating"]; } }
        public decimal AvgOverallPopularity { get { return Averages["OverallPopularity"]; } }

        public ReputationList Reputations { get; private set; }

        //-----------------------------------

        public string AppDataPath { get; set; }

        /// <summary>
        /// Status of the most recent BrowseToUrl call. Callers test it for OK right after each load
        /// rather than null-checking the returned page, so the load and the test must stay next to
        /// each other.
        /// </summary>
        HttpStatusCode m_statusCode = HttpStatusCode.OK;
        public HttpStatusCode HttpStatusCode { get { return m_statusCode; }  private set { m_statusCode = value; }  }

        /// <summary>
        /// Number of attempts ValidUserID makes to reach the profile page; ScrapeWebPage resets it
        /// on every call to 10 when AutoRefresh is on and to 3 otherwise.
        /// </summary>
        int m_maxConnectTries = 3;

        /// <summary>
        /// Combined with AppDataPath by both LoadData and SaveData; if it were empty, both would
        /// return without touching disk.
        /// </summary>
        string m_fileName = "Cpam3Data.xml";

        //-----------------------------------

        public FailCodes FailureCodes { get; private set; }
        /// <summary>
        /// When false, LoadData and SaveData return at once, so nothing is read at start or written
        /// when a scrape completes. The constructor turns it on.
        /// </summary>
        public bool SaveScrapeResults { get; set; }
        /// <summary>
        /// When false, the extra page load per item that ScrapeDatesPosted and RescanTipPostedDates
        /// make for posted dates is skipped.
        /// </summary>
        public bool ScrapePosted { get; set; }
        public int ViewsChangedTrigger { get; set; }

        //-----------------------------------

        string m_userID = "";
        /// <summary>
        /// Formatted into both URL templates as their only argument; ScrapeWebPage sets it before
        /// the worker thread starts and compares the old value first.
        /// </summary>
        public string UserID { get
            {
                return m_userID;
            }
            set
            {
                m_userID = value;
                OnPropertyChanged("UserID");
            }
        }

        //---

        bool m_autoRefresh;
        /// <summary>
        /// Besides notifying, this value sets how many connection attempts the next ScrapeWebPage
        /// allows.
        /// </summary>
        public bool AutoRefresh
        {
            get
            {
                return m_autoRefresh;
            }
            set
            {
                m_autoRefresh = value;
                OnPropertyChanged("AutoRefresh");
            }
        }

        //---

        int m_articleCount = 0;
        /// <summary>
        /// Set from ScrapeGroup's return value, which is the number of listing rows found for the
        /// group in the latest scrape.
        /// </summary>
        public int ArticleCount { get
            {
                return m_articleCount;
            }
            set
            {
                m_articleCount = value;
                OnPropertyChanged("ArticleCount");
            }
        }

        int m_blogCount = 0;
        public int BlogCount
        {
            get
            {
                return m_blogCount;
            }
            set
            {
                m_blogCount = value;
                OnPropertyChanged("BlogCount");
            }
        }

        int m_tipCount = 0;
        public int TipCount
        {
            get
            {
                return m_tipCount;
            }
            set
            {
                m_tipCount = value;
                OnPropertyChanged("TipCount");
            }
        }

        //-----------------------------------
        string m_userName = "";
        public string UserName {
            get
            {
                return m_userName;
            }
            set
            {
                m_userName = value;
                OnPropertyChanged("UserName");
            }
        }

        /// <summary>
        /// Stamp of the current scrape: GetArticles sets it to the current time before reading any
        /// group, AddOrChangeArticle passes it to ApplyChanges for each matched item, and
        /// RemoveNotUpdated compares against it. LoadData sets it to the data file's last write
        /// time; before either, it is tick zero.
        /// </summary>
        DateTime m_updateTime = new DateTime(0);
        public DateTime UpdateTime {
            get
            {
                return m_updateTime;
            }
            private set
            {
                m_updateTime = value;
                OnPropertyChanged("UpdateTime");
            }
        }
        //-----------------------------------
        int m_overallCount = 0;
        /// <summary>
        /// The getter derives the value on every read, for example 5 articles + 2 blogs + 3 tips
        /// gives 10.
        /// </summary>
        public int OverallCount
        {
            get
            {
                return ArticleCount + BlogCount + TipCount;
            }
            set
            {
                m_overallCount = value;
                OnPropertyChanged("OverallCount");
            }
        }

        //-----------------------------------
        ScrapeResult m_lastScrapeResult = ScrapeResult.Fail;
        /// <summary>
        /// ScrapeArticles sets this to Fail at the start of every pass, and only a GetArticles run
        /// that gets through the whole listing sets it to Success.
        /// </summary>
        public ScrapeResult LastScrapeResult {
            get
            {
                return m_lastScrapeResult;
            }
            private set
            {
                m_lastScrapeResult = value;
                OnPropertyChanged("LastScrapeResult");
            }
        }

        //-----------

        int m_articleDownloads = 0;
        /// <summary>
        /// This and the other per-group download, view, vote and bookmark totals are zeroed and
        /// summed again by CalculateAverages on each scrape or load.
        /// </summary>
        public int ArticleDownloads
        {
            get
            {
                return m_articleDownloads;
            }
            private set
            {
                m_articleDownloads = value;
                OnPropertyChanged("ArticleDownloads");
            }
        }

        int m_articleViews = 0;
        public int ArticleViews
        {
            get
            {
                return m_articleViews;
            }
            private set
            {
                m_articleViews = value;
                OnPropertyChanged("ArticleViews");
            }
        }

        int m_articleVotes = 0;
        public int ArticleVotes
        {
            get
            {
                return m_articleVotes;
            }
            private set
            {
                m_articleVotes = value;
                OnPropertyChanged("ArticleVotes");
            }
        }

        int m_articleBookmarks = 0;
        public int ArticleBookmarks
        {
            get
            {
                return m_articleBookmarks;
            }
            private set
            {
                m_articleBookmarks = value;
                OnPropertyChanged("ArticleBookmarks");
            }
        }

        //-----------

        int m_blogDownloads = 0;
        public int BlogDownloads
        {
            get
            {
                return m_blogDownloads;
            }
            private set
            {
                m_blogDownloads = value;
                OnPropertyChanged("BlogDownloads");
            }
        }

        int m_blogViews = 0;
        public int BlogViews
        {
            get
            {
                return m_blogViews;
            }
            private set
            {
                m_blogViews = value;
                OnPropertyChanged("BlogViews");
            }
        }

        int m_blogVotes = 0;
        public int BlogVotes
        {
            get
            {
                return m_blogVotes;
            }
            private set
            {
                m_blogVotes = value;
                OnPropertyChanged("BlogVotes");
            }
        }

        int m_blogBookmarks = 0;
        public int BlogBookmarks
        {
            get
            {
                return m_blogBookmarks;
            }
            private set
            {
                m_blogBookmarks = value;
                OnPropertyChanged("BlogBookmarks");
            }
        }

        //-----------

        int m_tipDownloads = 0;
        public int TipDownloads
        {
            get
            {
                return m_tipDownloads;
            }
            private set
            {
                m_tipDownloads = value;
                OnPropertyChanged("TipDownloads");
            }
        }

        int m_tipViews = 0;
        public int TipViews
        {
            get
            {
                return m_tipViews;
            }
            private set
            {
                m_tipViews = value;
                OnPropertyChanged("TipViews");
            }
        }

        int m_tipVotes = 0;
        public int TipVotes
        {
            get
            {
                return m_tipVotes;
            }
            private set
            {
                m_tipVotes = value;
                OnPropertyChanged("TipVotes");
            }
        }

        int m_tipBookmarks = 0;
        public int TipBookmarks
        {
            get
            {
                return m_tipBookmarks;
            }
            private set
            {
                m_tipBookmarks = value;
                OnPropertyChanged("TipBookmarks");
            }
        }

        //-----------

        int m_totalBookmarks = 0;
        /// <summary>
        /// Each Total value is the sum of its three group values, assigned at the end of
        /// CalculateAverages.
        /// </summary>
        public int TotalBookmarks
        {
            get
            {
                return m_totalBookmarks;
            }
            private set
            {
                m_totalBookmarks = value;
                OnPropertyChanged("TotalBookmarks");
            }
        }

        int m_totalViews = 0;
        public int TotalViews
        {
            get
            {
                return m_totalViews;
            }
            private set
            {
                m_totalViews = value;
                OnPropertyChanged("TotalViews");
            }
        }

        int m_totalVotes = 0;
        public int TotalVotes
        {
            get
            {
                return m_totalVotes;
            }
            private set
            {
                m_totalVotes = value;
                OnPropertyChanged("TotalVotes");
            }
        }

        int m_totalDownloads = 0;
        public int TotalDownloads
        {
            get
            {
                return m_totalDownloads;
            }
            private set
            {
                m_totalDownloads = value;
                OnPropertyChanged("TotalDownloads");
            }
        }
        //-----------------------------------

        public event ScraperEventHandler ScrapeComplete = delegate(object sender, ScrapeEventArgs e) { };
        /// <summary>
        /// Each event starts with an empty delegate, so it can be raised without a null check.
        /// ScrapeProgress, ScrapeFail and ScrapeComplete are raised from the scraper thread during
        /// a scrape, so handlers that touch UI objects must marshal to their own thread.
        /// </summary>
        public event ScraperEventHandler ScrapeProgress = delegate(object sender, ScrapeEventArgs e) { };
        public event ScraperEventHandler ScrapeFail = delegate(object sender, ScrapeEventArgs e) { };

        //------------------------------------------------
        // constructor
        //------------------------------------------------
        public ArticleManager()
        {   
            // The order matters: Reputations and the Averages keys must exist before any Avg
            // property or CalculateAverages is used, and the URL templates must exist before a
            // scrape formats them.
            Clear();
            InitReputationList();
            InitAverages();
            InitScraperURLs();

            SaveScrapeResults = true;
            ScrapePosted = true;
        }


        //------------------------------------------------
        // scraper urls
        //------------------------------------------------
        Dictionary<ScraperType, string> m_scraperURLs;

        /// <summary>
        /// Two URL templates keyed by ScraperType, each with a {0} slot that is filled with UserID.
        /// Repeat calls keep the first dictionary.
        /// </summary>
        void InitScraperURLs()
        {
            if (m_scraperURLs == null)
            {
                m_scraperURLs = new Dictionary<ScraperType, string>();
                m_scraperURLs.Add(ScraperType.MyArticles, "http://www.codeproject.com/script/Articles/MemberArticles.aspx?amid={0}");
                m_scraperURLs.Add(ScraperType.User, "http://www.codeproject.com/script/Membership/View.aspx?mid={0}");
            }
        }

        /// <summary>
        /// The first call creates all eight keys. Later calls, including the one at the start of
        /// CalculateAverages, reset them to zero so the sums built there start clean.
        /// </summary>
        void InitAverages()
        {
            if (Averages == null)
            {
                Averages = new AveragesDictionary();
                Averages.Add("ArticlesRating", 0);
                Averages.Add("ArticlesPopularity", 0);
                Averages.Add("TipsRating", 0);
                Averages.Add("TipsPopularity", 0);
                Averages.Add("BlogsRating", 0);
                Averages.Add("BlogsPopularity", 0);
                Averages.Add("OverallRating", 0);
                Averages.Add("OverallPopularity", 0);
            }
            else
            {
                Averages["ArticlesRating"] = 0;
                Averages["ArticlesPopularity"] = 0;
                Averages["TipsRating"] = 0;
                Averages["TipsPopularity"] = 0;
                Averages["BlogsRating"] = 0;
                Averages["BlogsPopularity"] = 0;
                Averages["OverallRating"] = 0;
                Averages["OverallPopularity"] = 0;
            }
        }

        /// <summary>
        /// Only creates the list once; later scrapes and loads update the same list through
        /// AddOrUpdate.
        /// </summary>
        void InitReputationList()
        {
            if (Reputations == null)
            {
                Reputations = new ReputationList();
            }
        }

        //------------------------------------------------
        // browse to url
        //------------------------------------------------
        public HtmlDocument BrowseToUrl(string url)
        {

            // Loads the page with HtmlAgilityPack's HtmlWeb, with cookies and caching off and
            // BeforeRequest hooked in to set headers. A response that is not OK still returns a
            // page, with its code stored in m_statusCode, so callers must check the status and not
            // only the page.
            HtmlWeb web = null;
            HtmlDocument page = null;

            try
            {
                web = new HtmlWeb();
                web.UseCookies = false;
                web.UsingCache = false;
                web.PreRequest = new HtmlWeb.PreRequestHandler(BeforeRequest);

                page = web.Load(url);
                page.OptionFixNestedTags = true;

                // The status is taken from the HtmlWeb instance, which reports the code of the
                // request that Load just made.
                m_statusCode = web.StatusCode;
            }
            catch (Exception ex)
            {
                // No response: the page was not reached, so a null page never comes with the
                // last request's OK status.
                m_statusCode = HttpStatusCode.ServiceUnavailable;
            }

            return page;
        }

        /// <summary>
        /// Runs before every request HtmlWeb sends; returning true lets the request go ahead.
        /// </summary>
        public bool BeforeRequest(HttpWebRequest request)
        {
            // Adding request headers
            request.UserAgent = "Mozilla/5.0 (Windows; U; Windows NT 6.0; en-US; rv:1.9.0.19) Gecko/2010031422 Firefox/3.0.17";
            // 60000 milliseconds, so a request waits up to 60 seconds for a response.
            request.Timeout = 60000;

            return true;
        }

        //------------------------------------------------
        // scrape
        //------------------------------------------------
        public void ScrapeWebPage(string userID)
        {
            // An auto-refresh scrape gets more attempts, 10 against 3, before the ID check gives
            // up.
            m_maxConnectTries = AutoRefresh ? 10 : 3;
            // Another member ID is validated again, and its name read afresh.
            if (userID != UserID)
            {
                m_validUser = false;
                UserName = "";
            }
            // Assigned after the comparison above, so that comparison sees the previously scraped
            // ID.
            UserID = userID;

            // A scrape still running is stopped before the next one starts, so the manager never
            // references two scraper threads at once.
            if (ScraperThread != null)
            {
                if (ScraperThread.IsAlive)
                {
                    try
                    {
                        ScraperThread.Abort();
                    }
                    catch (Exception ex)
                    {
                    }
                }
                ScraperThread = null;
            }
            // The new thread runs the whole ScrapeArticles sequence; ScrapeWebPage returns as soon
            // as the thread has started.
            ScraperThread = new Thread(ScrapeArticles);
            ScraperThread.Start();
        }

        /// <summary>
        /// Runs on the scraper thread: ID check, then reputation, then the listing. Only a failed
        /// ID check ends early, and then without saving.
        /// </summary>
        void ScrapeArticles()
        {
            // Starting from Fail means an exception swallowed inside GetArticles leaves the result
            // at Fail.
            LastScrapeResult = ScrapeResult.Fail;

            // 1. validate id exists
            if (ValidUserID() == false)
            {
                // The ID was not confirmed, so no listing is requested and no file is written;
                // only ScrapeFail is raised.
                RaiseEventThreadFail();
                return;
            }

            
            // 2. get user info (name, url)
            m_validUser = true;
            // The name was already set by ValidUserID; this second profile load is made only to
            // read reputation points, and its return value is not used.
            GetUserInfo(true);
            
            // 3. Process articles
            GetArticles();

            // Raised once GetArticles returns, whether or not the listing was read, so handlers
            // should look at LastScrapeResult to know whether the collection changed.
            RaiseEventThreadComplete();
        }

        /// <summary>
        /// Stops the current scraper thread if it is still running; with no thread or a finished
        /// thread it does nothing.
        /// </summary>
        public void Abort()
        {
            if (ScraperThread != null)
            {
                if (ScraperThread.IsAlive)
                {
                    ScraperThread.Abort();
                }
            }
        }

        /// <summary>
        /// One full pass over the listing page: merge all three groups, remove stale items,
        /// recompute statistics and fill in posted dates. Any exception ends the pass and is
        /// swallowed, leaving LastScrapeResult at Fail.
        /// </summary>
        void GetArticles()
        {
            HtmlDocument   hDoc = null;
            
            try
            {
                RaiseEventThreadProgress("Requesting page");

                // The member-articles template with UserID in its {0} slot.
                string url = string.Format(m_scraperURLs[ScraperType.MyArticles], UserID);

                hDoc = BrowseToUrl(url);
                // Anything other than OK, including ServiceUnavailable from a failed load, skips
                // the whole pass and leaves the collection as it was.
                if (m_statusCode == HttpStatusCode.OK)
                {

                    UpdateTime = DateTime.Now;      // used to determine if article is new)
                    int oldCount = Count;           // items added by this check come after these

                    // Each call returns the number of rows it read for that group, for example 5
                    // when ids with indexes 00 to 04 exist and 05 does not.
                    ArticleCount = ScrapeGroup(hDoc, ItemGroup.Articles);
                    BlogCount    = ScrapeGroup(hDoc, ItemGroup.Blogs);
                    TipCount     = ScrapeGroup(hDoc, ItemGroup.Tips);

                    // This must run after all three groups are scraped. Any item from before this
                    // check not stamped with the current UpdateTime is treated as gone from the
                    // listing.
                    RemoveNotUpdated(oldCount);
                    // Statistics are computed after RemoveNotUpdated, so items that have left the
                    // listing no longer count toward totals, averages or highs.
                    RaiseEventThreadProgress("Calculations");
                    CalculateAverages();
                    DetermineHighValues(ItemGroup.Articles);
                    DetermineHighValues(ItemGroup.Blogs);
                    DetermineHighValues(ItemGroup.Tips);

                    // Run last because each item may need its own page load, and because it uses
                    // the IsNew and LoadedFromFile flags that the merge above has settled.
                    ScrapeDatesPosted();

                    LastScrapeResult = ScrapeResult.Success;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Walks the listing rows of one group by element id and returns how many it read. The row
        /// index goes up from zero until an id is not found, so the first gap ends the group. On
        /// failure it records the group's flag in FailureCodes and throws again, which ends the
        /// pass in GetArticles.
        /// </summary>
        int ScrapeGroup(HtmlDocument hDoc, ItemGroup group)
        {
            RaiseEventThreadProgress(string.Format("Scraping {0}", group.ToString()));

            int itemkey = 0;
            try
            {
                HtmlNode node = null;

                String cpid = "";       // CP's id code for article, blog, tip
                switch (group)
                {
                    case ItemGroup.Articles: cpid = "AR"; break;
                    case ItemGroup.Blogs : cpid = "BR"; break;
                    case ItemGroup.Tips  : cpid = "TR"; break;
                }

                string key = "";

                // The stats are read from child node 4 of the row span. The license and description
                // blocks are read from the end of the child list, at Count - 4 and Count - 2, so
                // extra nodes in the middle don't move them.
                const int SHIFT = 4;
                int firstCol = SHIFT;

                do
                {
                    // The index is formatted with at least two digits, so the Tips row with index
                    // 3 has the id ctl00_MC_TR_ctl03_CAR_MainArticleSpan, and index 100 gives
                    // ctl100.
                    key = String.Format("ctl00_MC_{0}_ctl{1:00}_CAR_MainArticleSpan", cpid, itemkey);

                    string articleTitle = "";
                    string articleUrl = "";
                    string articleData = "";
                    string articleDesc = "";
                    string articleLicense = "";

                    node = hDoc.GetElementbyId(key);
                    if (node != null)
                    {
                        HtmlNodeCollection columns = node.ChildNodes;


                        // Child 1 holds the title, and its first child carries a relative href
                        // that ProcessGroupItem turns into an absolute URL.
                        articleTitle = columns[1].InnerText;
                        articleUrl = columns[1].FirstChild.GetAttributeValue("href", "");
                        // CleanData turns the stats block into label: value fields separated by
                        // '^', which ProcessGroupItem splits.
                        articleData = CleanData(columns[firstCol].InnerText);
                        articleLicense = CleanData(columns[columns.Count - 4].InnerText);
                        articleDesc = columns[columns.Count - 2].InnerText;

                        ProcessGroupItem ( articleTitle , articleUrl, articleDesc, articleData, articleLicense, group);
                        // The index only moves on when a row was found; when GetElementbyId
                        // returns null, the loop ends and this count is the result.
                        itemkey++;
                    }
                }
                while ( node != null);
            }
            catch (Exception ex)
            {
                // Flags are OR-ed in, so the value keeps bits from earlier failures as well as the
                // current group's.
                switch (group)
                {
                    case ItemGroup.Articles : FailureCodes |= FailCodes.ScrapeArticlesGroup; break;
                    case ItemGroup.Blogs    : FailureCodes |= FailCodes.ScrapeBlogsGroup;    break;
                    case ItemGroup.Tips     : FailureCodes |= FailCodes.ScrapeTipsGroup; break;
                }
                throw ex;
            }
            return itemkey;
        }

        /// <summary>
        /// Deletes items from before this pass that were not matched on the listing. It walks
        /// backward so that RemoveAt does not shift the indexes still to be checked. Only the first
        /// oldCount items are checked, because items added in this pass keep the page's own update
        /// time rather than UpdateTime. Example: with oldCount 4 and two new items at indexes 4 and
        /// 5, only indexes 3, 2, 1 and 0 are checked, in that order.
        /// </summary>
        void RemoveNotUpdated(int oldCount)
        {
            RaiseEventThreadProgress("Removing unchanged");

            // delete all articles not visited in this scrape

            for (int i = oldCount - 1; i >= 0; i--)
            {
                Article article = this[i];
                if (article.TimeUpdated != UpdateTime)
                {
                    RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Turns one row's cleaned text blocks into an Article and merges it into the collection.
        /// Example: the data "Views: 1,234^Rating: 4.50" gives Views "1,234", which becomes 1234,
        /// and Rating "4.50", which becomes 4.50. A label that is missing yields "", which
        /// NormalizeNumber turns into 0.
        /// </summary>
        void ProcessGroupItem(string articleTitle, string articleUrl, string articleDesc, string articleData, string articleLicense, ItemGroup group)
        {
            try
            {
                // Ratings and popularity are parsed with the en-US culture, so a value such as
                // "4.50" reads as four and a half whatever the machine's culture.
                CultureInfo culture = new CultureInfo("en-US");

                String[] parts = articleData.Split('^');
                string posted = GetDataField("Posted", parts);
                string updated = GetDataField("Updated", parts);

                int views = Convert.ToInt32(NormalizeNumber( GetDataField("Views", parts).Replace(",", "")) );
                decimal rating = Convert.ToDecimal(NormalizeNumber(GetDataField("Rating", parts)), culture);
                int votes = Convert.ToInt32(NormalizeNumber( GetDataField("Votes", parts).Replace(",", "")) );
                decimal popularity = Convert.ToDecimal(NormalizeNumber(GetDataField("Popularity", parts)), culture);

                // License block
                string[] licenseParts = articleLicense.Split('^');
                // Bookmark and download counts come from the separate license block, which
                // CleanData split on '^' the same way.
                int bookmarks = Convert.ToInt32(NormalizeNumber(GetDataField("Bookmarked", licenseParts)));
                int downloads = Convert.ToInt32(NormalizeNumber(GetDataField("Downloaded", licenseParts)));

                // The absolute URL is the identity FindArticle matches on, so the same item
                // scraped again updates its existing entry instead of being added a second time.
                articleUrl = string.Format("http://www.codeproject.com{0}", articleUrl);

                DateTime timeUpdated;
                // Dates are parsed with the current culture; an update time that cannot be read is
                // stored as 1 Jan 1990.
                if (DateTime.TryParse(updated, out timeUpdated) == false)
                {
                    timeUpdated = new DateTime(1990, 1, 1);
                }

                DateTime timePosted;
                if (DateTime.TryParse(posted, out timePosted) == false)
                {
                    // An unreadable posted date becomes year 1, which is below the 1990 limit in
                    // ScrapeDatesPosted, so that method fetches the date from the item's own page.
                    timePosted = new DateTime(1, 1, 1);
                }

                var article = new Article(articleTitle, articleDesc, articleUrl, timePosted, timeUpdated, votes, views, bookmarks, rating, popularity, downloads, group);
                AddOrChangeArticle(article);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Makes a missing field safe to convert: an empty or null value becomes "0" and commas are
        /// removed, so "" becomes "0" and "12,345" becomes "12345". Convert.ToInt32 would throw a
        /// FormatException on an empty string.
        /// </summary>
        string NormalizeNumber(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                value = "0";
            }
            value = value.Replace(",", "");

            return value;
        }

        /// <summary>
        /// A new URL is appended to the end of the collection, after the oldCount items that
        /// RemoveNotUpdated checks. A known URL updates the existing item in place, stamped with
        /// UpdateTime.
        /// </summary>
        void AddOrChangeArticle( Article article)
        {
            Article art = FindArticle(article.Url);
            if (art == null)
            {
                Add(article);
            }
            else
            {
                art.ApplyChanges(article, UpdateTime);
            }
        }

        //---------------------------------------

        void ScrapeDatesPosted()
        {
            // Skipping this also skips every per-item page load, so a scrape then costs only the
            // listing page plus the profile pages.
            if (ScrapePosted == false)
            {
                return;
            }

            // A 1-based position in the whole collection, used only in the progress message, for
            // example "Get date posted 3/12".
            int count = 0;
            foreach (Article article in this)
            {
                count++;
                // An item that is not new, or that came from the file, is skipped when it already
                // has a posted year of 1990 or later. New items from the web are always fetched.
                // Others are fetched only when their date is year 1, either from the parse
                // fallback or tick zero.
                if ((article.IsNew == false) || (article.LoadedFromFile))
                {
                    if (article.DatePosted.Year >= 1990)
                    {
                        continue;
                    }
                }

                switch (article.Group)
                {
                    // Tip pages carry the date in a different layout from articles and blogs, so
                    // each kind has its own reader.
                    case ItemGroup.Tips: article.DatePosted = GetTipDatePosted(article, count, false); break;
                    case ItemGroup.Articles:
                    case ItemGroup.Blogs :
                        article.DatePosted = GetDatePosted(article.Url, count); break;
                }
            }
        }

       /// <summary>
       /// Fetches the date again for each tip whose posted date is exactly 1 Jan 2009, the value
       /// GetTipDatePosted stores when it cannot parse the page. It runs on the caller's thread and
       /// blocks for each page load.
       /// </summary>
       public void RescanTipPostedDates()
        {
            if (ScrapePosted == false)
            {
                return;
            }
            DateTime old2009 = new DateTime(2009, 1, 1);
            // This counts every item in the collection, not only tips, so the number shown is the
            // item's position while the total shown is TipCount.
            int count = 1;
            foreach (Article article in this)
            {
                if (article.Group == ItemGroup.Tips)
                {
                    if (article.DatePosted.Date == old2009.Date)
                    {
                        article.DatePosted = GetTipDatePosted(article, count, true);                    
                    }
                }
                count++;
            }
        }
        
        /// <summary>
        /// Reads the date after "First Posted" in the page's info area, up to the next carriage
        /// return. It returns tick zero when the page, the area or the marker is missing, so the
        /// item is tried again next scrape. Text that cannot be parsed gives 31 Dec 1999, which is
        /// at or after 1990, so the item is not fetched again.
        /// </summary>
        DateTime GetDatePosted(string url, int count)
        {
            RaiseEventThreadProgress(string.Format("Get date posted {0}/{1}", count, Count));
            DateTime date = new DateTime(0);

            HtmlDocument hDoc = BrowseToUrl(url);
            if (m_statusCode == HttpStatusCode.OK)
            {
                HtmlNode topNode = hDoc.GetElementbyId("ctl00_TitleArea_InfoArea");
                
                if (topNode != null)
                {
                    string content = topNode.InnerText;
                    int pos = content.IndexOf("First Posted");
                    if (pos >= 0)
                    {
                        content = content.Substring(pos);
                        // The prefix removed includes the HTML non-breaking-space entity that sits
                        // between the marker and the date in the page text.
                        content = content.Substring(0, content.IndexOf("\r")).Replace("First Posted&nbsp;", "");

                        if (DateTime.TryParse(content, out date) == false)
                        {
                            date = new DateTime(1999, 12, 31);
                        }
                    }
                }
            }
            return date;
        }

        /// <summary>
        /// Reads a tip's posted date from the body HTML, between the bold Posted label and the next
        /// tag. Line breaks and tabs are removed first, so the label and the date are matched on
        /// one line. It returns tick zero when the page or body is missing, and 1 Jan 2009 when the
        /// text cannot be parsed.
        /// </summary>
        DateTime GetTipDatePosted(Article article, int count, bool rescanning)
        {
            // During a rescan the total shown is the tip count; during a scrape it is the whole
            // collection.
            string message = string.Format( "Get date posted {0}/{1}", count, rescanning ? TipCount : Count );
            RaiseEventThreadProgress(message);
            DateTime date = new DateTime(0);

            HtmlDocument hDoc = BrowseToUrl(article.Url);
            if (m_statusCode == HttpStatusCode.OK)
            {
                string content;
                HtmlNode node = hDoc.DocumentNode;

                if (node != null)
                {
                    HtmlNode bodyNode = node.SelectSingleNode("//body");

                    if (bodyNode != null)
                    {
                        content = bodyNode.InnerHtml.Replace("\r\n", "").Replace("\t", "");

                        string identity = "<strong>Posted</strong> ";

                        int identityLen = identity.Length;
                        // If the "Posted" marker is missing, IndexOf returns -1 and start becomes
                        // identityLen - 1, so the parse reads unrelated text. DateTime.TryParse
                        // then usually falls back to the 2009-01-01 default.
                        int start = content.IndexOf(identity) + identityLen;

                        // end
                        int last = content.IndexOf("<", start);

                        // The date text runs from just past the label up to, but not including,
                        // the next '<'.
                        string dateText = content.Substring(start, last - start);

                        // Expands a two-digit year written with an apostrophe, so "5 Jan '11"
                        // becomes "5 Jan 2011" before parsing.
                        dateText = dateText.Replace("'", "20");



                        if (DateTime.TryParse(dateText, out date) == false)
                        {
                            date = new DateTime(2009, 1, 1);
                        }
                    }
                }
            }
            return date;
        }
        
        //---------------------------------------
        // get data after item [name]
        //---------------------------------------
        string GetDataField(string name, string[] parts)
        {
            // Returns the text after the first colon in the first part that contains the name,
            // trimmed. Example: for "Views" and the parts "Posted: 2 Mar 2010" and "Views: 1,234",
            // the result is "1,234". It returns "" when no part matches, or when the matching part
            // has no colon, because the loop stops at the first match either way.
            String val = "";
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i].Trim().IndexOf(name.Trim()) >= 0)
                {
                    // Only the first colon splits, so a value holding a time, as in "Updated: 2
                    // Mar 2010 10:30", keeps its own colon.
                    int pos = parts[i].IndexOf(":");
                    if (pos < 0)
                    {
                        break;
                    }
                    val = parts[i].Substring(pos + 1).Trim();
                    break ;
                }
           }
            return val;
        }

        //---------------------------------------
        string CleanData(string data)
        {
           
            // Tags are removed first, so the replacements below work on the visible text only.
            data = RemoveHtmlTags(data);
            
            data = data.Replace("&nbsp;", " ");
            // '&' is escaped after "&nbsp;" is replaced, so the non-breaking spaces become plain
            // spaces and are not turned into "&amp;nbsp;".
            data = data.Replace("&", "&amp;");
            data = data.Replace("\n", "");
            data = data.Replace("\r", "");

            // Removes the "out of" suffix from a rating, so "4.50/5" becomes "4.50".
            data = data.Replace("/5", "");      // div 5?
            data = data.Replace("/ 5", ""); 

            // Tabs separate the fields on the page and become '^'. The loops below collapse runs
            // and trim spaces next to separators. Example: "Views: 1,234\t\tRating: 4.50\t"
            // becomes "Views: 1,234^^Rating: 4.50^", then "Views: 1,234^Rating: 4.50^", and the
            // trailing '^' is cut below.
            data = data.Replace("\t", "^"); 
            while (data.IndexOf("  ") >= 0)
            {
                data = data.Replace("  ", " ");     // remove doble spaces
            }

            while (data.IndexOf("^ ") >= 0)
            {
                data = data.Replace("^ ", "^");     // clean separators
            }
            
            while (data.IndexOf(" ^") >= 0)
            {
                data = data.Replace(" ^", "^"); 
            }

            while (data.IndexOf("^^") >= 0)
            {
                data = data.Replace("^^", "^");
            }

            // Only one leading character is cut, which is enough once the loops above have
            // collapsed runs of spaces and separators.
            if ((data.StartsWith(" ")) || (data.StartsWith("^")))
            {
                data = data.Length > 1 ? data.Substring(1) : "";    // strip starting spaces
            }
            // Only one trailing character is cut; a single-character string such as "^" becomes
            // "".
            if ((data.EndsWith(" ")) || (data.EndsWith("^")))
            {
                data = data.Length > 1 ? data.Substring(0, data.Length - 1) : "";    // strip ending spaces
            }
            return data;
        }

        /// <summary>
        /// Counts exact matches of one character; RemoveHtmlTags uses it to compare the number of
        /// '&lt;' and '&gt;'.
        /// </summary>
        int CountChar(string data, char value)
        {
            int count = 0;
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] == value)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Repeatedly takes the text from the first '&lt;' to the first '&gt;' and removes that tag
        /// together with every identical copy in the string. Example: "a&lt;b&gt;c&lt;/b&gt;"
        /// becomes "ac&lt;/b&gt;" and then "ac". It stops when either character is missing or when
        /// the first '&gt;' comes before the first '&lt;'.
        /// </summary>
        string ForwardStrip(string data)
        {
            bool again = true;
            do
            {
                int pos1 = data.IndexOf("<");
                int pos2 = data.IndexOf(">");
                if (pos2 >= 0)
                {
                    pos2++;
                }

                again = (pos1 >= 0) && (pos2 >= 0) && (pos2 - pos1 > 1);
                if (again)
                {
                    string part = data.Substring(pos1, pos2 - pos1);
                    data = data.Replace(part, "");
                }
            }
            while (again);

            return data;
        }

        /// <summary>
        /// Works like ForwardStrip but uses the last '&lt;' and the last '&gt;', so a stray '&gt;'
        /// near the start does not stop it from removing tags further on.
        /// </summary>
        string BackwardStrip(string data)
        {
            bool again = true;
            do
            {
                int pos1 = data.LastIndexOf("<");
                int pos2 = data.LastIndexOf(">");
                if (pos2 >= 0)
                {
                    pos2++;
                }

                again = (pos1 >= 0) && (pos2 >= 0) && (pos2 - pos1 > 1);
                if (again)
                {
                    string part = data.Substring(pos1, pos2 - pos1);
                    data = data.Replace(part, "");
                }
            }
            while (again);

            return data;
        }

        /// <summary>
        /// Picks the stripping order from the bracket counts, so an unmatched bracket does not halt
        /// all removal. Example: "x&gt; a&lt;b&gt;c" has 2 '&gt;' and 1 '&lt;'. ForwardStrip stops
        /// at once because the first '&gt;' comes before the '&lt;', and BackwardStrip then removes
        /// "&lt;b&gt;", leaving "x&gt; ac".
        /// </summary>
        string RemoveHtmlTags(string data)
        {
            int countLT = CountChar(data, '<');
            int countGT = CountChar(data, '>');

            if (countLT == countGT)
            {
                data = ForwardStrip(data);
            }
            else if (countGT > countLT)
            {
                data = BackwardStrip(ForwardStrip(data));
            }
            else
            {
                data = ForwardStrip(BackwardStrip(data));
            }
            return data;
        }

        //---------------

        void CalculateAverages()
        {
            // These local counts give the divisors for each group's average and decide which
            // groups count toward the overall average.
            int articleCount = 0;
            int blogCount = 0;
            int tipCount = 0;

            // Zeroes all eight averages, because the loop below adds to them with +=.
            InitAverages();

            // count those tips that have the alternate title format
            int alternateTips = (from item in this where item.IsAlternateTip select item).Count();

            // The group totals are reset before summing for the same reason; each assignment also
            // raises a property notification.
            ArticleDownloads = 0;  ArticleViews = 0; ArticleVotes = 0; ArticleBookmarks = 0;
            BlogDownloads = 0;     BlogViews = 0;    BlogVotes = 0;    BlogBookmarks = 0;
            TipDownloads = 0;      TipViews = 0;     TipVotes = 0;     TipBookmarks = 0;

            foreach (var article in this)
            {
                switch (article.Group)
                {
                    case ItemGroup.Articles :
                        articleCount++;
                        ArticleDownloads += article.Downloads;
                        ArticleViews += article.Views;
                        ArticleVotes += article.Votes;
                        ArticleBookmarks += article.Bookmarks;
                        Averages["ArticlesRating"] += article.Rating;
                        Averages["ArticlesPopularity"] += article.Popularity;
                        break;
                    case ItemGroup.Blogs :
                        blogCount++;
                        BlogDownloads += article.Downloads;
                        BlogViews += article.Views;
                        BlogVotes += article.Votes;
                        BlogBookmarks += article.Bookmarks;

                        Averages["BlogsRating"] += article.Rating;
                        Averages["BlogsPopularity"] += article.Popularity;
                        break;
                    case ItemGroup.Tips  :
                        tipCount++;
                        TipDownloads += article.Downloads;
                        TipViews += article.Views;
                        TipVotes += article.Votes;
                        TipBookmarks += article.Bookmarks;

                        if (!article.IsAlternateTip)
                        {
                            Averages["TipsRating"] += article.Rating;
                            Averages["TipsPopularity"] += article.Popularity;
                        }
                        break;
                }
            }

            // The overall totals are set only after the loop, once every group total is complete.
            TotalDownloads = ArticleDownloads + BlogDownloads + TipDownloads;
            TotalViews = ArticleViews + BlogViews + TipViews;
            TotalVotes = ArticleVotes + BlogVotes + TipVotes;
            TotalBookmarks = ArticleBookmarks + BlogBookmarks + TipBookmarks;

            // Math.Max keeps an empty group from dividing by zero; its sum is zero, so its average
            // stays 0.
            Averages["ArticlesRating"] /= Math.Max(1, articleCount);
            Averages["ArticlesPopularity"] /= Math.Max(1, articleCount);
            Averages["BlogsRating"] /= Math.Max(1, blogCount);
            Averages["BlogsPopularity"] /= Math.Max(1, blogCount);
            // Tips flagged IsAlternateTip are left out of the rating and popularity sums above and
            // out of the divisor here. Example: 4 tips rated 4, 4, 5 and 3, the last one alternate,
            // give 13 / 3 = 4.33 rather than 16 / 4.
            Averages["TipsRating"] /= Math.Max(1, (tipCount - alternateTips));
            Averages["TipsPopularity"] /= Math.Max(1, (tipCount - alternateTips));
            decimal sumRating = Averages["ArticlesRating"] + Averages["BlogsRating"] + Averages["TipsRating"];
            decimal sumPopularity = Averages["ArticlesPopularity"] + Averages["BlogsPopularity"] + Averages["TipsPopularity"];
            // Counts the groups that have at least one item. Example: articles averaging 4.2, tips
            // averaging 3.8 and no blogs give (4.2 + 0 + 3.8) / 2 = 4.0.
            decimal denom = ((articleCount > 0) ? 1 : 0) + ((blogCount > 0) ? 1 : 0) + ((tipCount > 0) ? 1 : 0);

            Averages["OverallRating"] = sumRating / Math.Max(1, denom);
            Averages["OverallPopularity"] = sumPopularity / Math.Max(1, denom);

        }

        /// <summary>
        /// Clears the high-value flags of every item in the group, then marks the leader for each
        /// of the six measures.
        /// </summary>
        void DetermineHighValues(ItemGroup itemGroup)
        {
            foreach (var article in this.Where(item => item.Group == itemGroup))
            {
                article.Highs = HighValues.None;
            }
            DetermineHighValues(itemGroup, DataItem.Bookmarks);
            DetermineHighValues(itemGroup, DataItem.Downloads);
            DetermineHighValues(itemGroup, DataItem.Popularity);
            DetermineHighValues(itemGroup, DataItem.Rating);
            DetermineHighValues(itemGroup, DataItem.Views);
            DetermineHighValues(itemGroup, DataItem.Votes);
        }

        /// <summary>
        /// Sorts a copy of the group in descending order through GenericComparer by the named
        /// properties, so the collection's own order is not changed. The top item is flagged only
        /// when its value is above zero, so a group where every value is 0 gets no marker for that
        /// measure.
        /// </summary>
        void DetermineHighValues(ItemGroup itemGroup, DataItem dataItem)
        {
            // get list of all items in this group
            var value = from article  in this
                        where (article.Group == itemGroup)
                        select article;

            List<Article> listArticleGroup = value.ToList();
         
            if (listArticleGroup.Count > 0)
            {

                Article article = null;
                switch ( dataItem)
                {
                    case DataItem.Bookmarks:
                        listArticleGroup.Sort(new GenericComparer<Article>("Bookmarks", GenericSortOrder.Descending));
                        article = listArticleGroup.First();
                        if (article != null)
                        {
                            if (article.Bookmarks > 0)
                            {
                                article.Highs |= HighValues.BookmarkedMost;
                            }
                        }
                        break;
                    case DataItem.Downloads:
                        listArticleGroup.Sort(new GenericComparer<Article>("Downloads", GenericSortOrder.Descending));
                        article = listArticleGroup.First();
                        if (article != null)
                        {
                            if (article.Downloads > 0)
                            {
                                article.Highs |= HighValues.DownloadedMost;
                            }
                        }
                        break;
                    case DataItem.Popularity:
                        listArticleGroup.Sort(new GenericComparer<Article>(new string[] { "Popularity", "Views", "Bookmarks" }, GenericSortOrder.Descending));
                        article = listArticleGroup.First();
                        if (article != null)
                        {
                            if (article.Popularity > 0)
                            {
                                article.Highs |= HighValues.PopularityHighest;
                            }
                        }
                        break;
                    case DataItem.Rating:
                        listArticleGroup.Sort(new GenericComparer<Article>(new string[] { "Rating", "Popularity", "Views" }, GenericSortOrder.Descending));
                        article = listArticleGroup.First();
                        if (article != null)
                        {
                            if (article.Rating > 0)
                            {
                                article.Highs |= HighValues.RatedHighest;
                            }
                        }

                        // find first articles with a non-zero rating for lowest rank
                        for (int listIndex = listArticleGroup.Count - 1; listIndex >= 0; listIndex--)
                        {
                            article = listArticleGroup[listIndex];
                            if (article.Rating > 0)
                            {
                                article.Highs |= HighValues.RatedLowest;
                                break;
                            }
                        }
                        break;
                    case DataItem.Views:
                        listArticleGroup.Sort(new GenericComparer<Article>("Views", GenericSortOrder.Descending));
                        article = listArticleGroup.First();
                        if (article != null)
                        {
                            if (article.Views > 0)
                            {
                                article.Highs |= HighValues.ViewedMost;
                            }
                        }
                        break;
                    case DataItem.Votes:
                        listArticleGroup.Sort(new GenericComparer<Article>("Votes", GenericSortOrder.Descending));
                        article = listArticleGroup.First();
                        if (article != null)
                        {
                            if (article.Votes > 0)
                            {
                                article.Highs |= HighValues.VotedMost;
                            }
                        }
                        break;
                }

                article.WorkingHighs = article.Highs;
            }
        }

        //---------------------------------------
        // get user ID
        //---------------------------------------
        bool m_validUser;

        /// <summary>
        /// Confirms that the ID belongs to a member by reading the profile page title, retrying
        /// with a one-second pause between failed attempts. A previous success for the same ID is
        /// reused without a request, since ScrapeWebPage clears m_validUser only when the ID
        /// changes. An ID that is empty or not an integer fails without any request.
        /// </summary>
        bool ValidUserID()
        {
            RaiseEventThreadProgress("Validating user ID");

            bool ret = m_validUser;
            if (ret == false)
            {
                // must be numeric
                bool success = false;
                int id;
                if ((string.IsNullOrEmpty(UserID) == false) && (int.TryParse(UserID, out id)))
                {                
                    int count = 0;
                    do
                    {
                        // When m_maxConnectTries is zero or less, count never moves, the loop
                        // condition is false after the first pass, and exactly one attempt is
                        // made.
                        if (m_maxConnectTries > 0)
                        {
                            count++;
                        }
                        try
                        {
                            string val = GetUserInfo(false);
                            if (m_statusCode == HttpStatusCode.ServiceUnavailable)
                            {
                                // the page was not reached: a failed attempt, tried again below
                                throw new WebException("Page not reached");
                            }
                            ret = (string.IsNullOrEmpty(val) == false) && (val.IndexOf("CodeProject - CodeProject") < 0);
                            // Only a valid member's name is kept. The generic title is not, so the
                            // title is read again for the next ID.
                            UserName = ret ? val.Replace(" - Professional Profile - CodeProject", "") : "";
                            success = true;
                        }
                        catch (Exception ex)
                        {
                            // No pause follows the last attempt. With 3 tries all unreachable, the
                            // code sleeps after attempts 1 and 2 and then returns false.
                            if (count < m_maxConnectTries)
                            {
                                Thread.Sleep(1000);
                            }
                        }
                    }
                    while ((success == false) && (count < m_maxConnectTries));
                }
            }
            return ret;
        }

        /// <summary>
        /// Loads the profile page in one of two modes. With false it returns the page title, but
        /// only while UserName is empty, otherwise "". With true it parses reputation points from
        /// the element with id About and returns "". Any exception is passed on, which ValidUserID
        /// catches and counts as a failed attempt.
        /// </summary>
        string GetUserInfo(bool wantReputation)
        {
            string name = "";
            try
            {
                String url = string.Format(m_scraperURLs[ScraperType.User], UserID);

                HtmlDocument hDoc = BrowseToUrl(url);
                if (m_statusCode == HttpStatusCode.OK)
                {
                    HtmlNode node = hDoc.DocumentNode;
                    if (node != null)
                    {

                        if (wantReputation == false)
                        {

                            if (string.IsNullOrEmpty(UserName))
                            {
                                HtmlNode child = node.SelectSingleNode("//title");

                                if (child != null)
                                {
                                    name = child.InnerText;
                                }
                            }
                        }
                        else
                        {
                            // wants user reputation
                            HtmlNode aboutNode = hDoc.GetElementbyId("About");
                            ParseReputationScores(aboutNode);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return name;
        }

        /// <summary>
        /// Finds "#" plus the category name in the table HTML, reads the next bold text after it
        /// and removes commas. Example: "#Author" followed by "&lt;b&gt;1,234&lt;/b&gt;" gives
        /// 1234. The category's value is 0 when the marker is absent. The name is mapped to
        /// ReputationCategoryType, with Unknown when it does not match.
        /// </summary>
        void GetPointsForCategory(string category, ref string source)
        {
            string val = "0";
            int pos = source.IndexOf("#" + category);
            int pos1 = -1;
            int pos2 = -1;

            if (pos >= 0)
            {
                pos1 = source.IndexOf("<b>", pos) + 3;
                if (pos1 >= 0)
                {
                    pos2 = source.IndexOf("</b>", pos1);
                    if (pos2 >= 0)
                    {
                        val = source.Substring(pos1, pos2 - pos1).Replace(",", "");
                    }
                }
            }
            ReputationCategoryType type = Globals.StringToEnum<ReputationCategoryType>(category, ReputationCategoryType.Unknown);
            Reputations.AddOrUpdate( type, Convert.ToInt32(val) );
        }

        /// <summary>
        /// Cuts the member reputation table out of the About block, or to the end of the block when
        /// the table's closing tag is missing, and reads each of the seven categories from it.
        /// Totals are recomputed even when the table is not found.
        /// </summary>
        void ParseReputationScores(HtmlNode node)
        {
            if (node == null)
            {
                return;
            }

            int pos1 = node.InnerHtml.IndexOf("<table class=\"member-rep-list\">");
            int pos2 = -1;
            if (pos1 >= 0)
            {
                pos2 = node.InnerHtml.IndexOf("</table>", pos1);

                int end = (pos2 >= 0) ? pos2 + "</table>".Length : node.InnerHtml.Length;
                string data = node.InnerHtml.Substring(pos1, end - pos1);

                GetPointsForCategory("Author", ref data);
                GetPointsForCategory("Authority", ref data);
                GetPointsForCategory("Debator", ref data);
                GetPointsForCategory("Editor", ref data);
                GetPointsForCategory("Enquirer", ref data);
                GetPointsForCategory("Organiser", ref data);
                GetPointsForCategory("Participant", ref data);
            }

                Reputations.SetTotalPoints();

        }

        //------------------------------------------------

        Article FindArticle(string url)
        {
            // A linear search by URL that returns the first match or null, so each merged row
            // costs one scan of the collection.
            foreach (var article in this)
            {
                if (article.Url == url)
                {
                    return article;
                }
            }
            return null;
        }

        void RaiseEventThreadComplete()
        {
            // The file is written before listeners are told, so a handler that reads the file sees
            // this scrape's results.
            SaveData();
            // A Reset makes bound views reload every item, which covers the adds, removals and
            // in-place changes made during the pass.
            OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            ScrapeComplete(this, new ScrapeEventArgs("Complete"));            
        }

        void RaiseEventThreadFail()
        {
            ScrapeFail(this, new ScrapeEventArgs("Failed"));
        }

        void RaiseEventThreadProgress(string message)
        {
            ScrapeProgress(this, new ScrapeEventArgs(message));
        }

        //------------------------------------------------ Load Save

        public void LoadData()
        {
        

            // Like SaveData, this does nothing when saving is off or the file name is empty.
            if (SaveScrapeResults == false)
            {
                return;
            }

            if (string.IsNullOrEmpty(m_fileName))
            {
                return;
            }

            // AppDataPath must be set before loading or saving; Path.Combine throws on a null
            // path.
            string fileName = Path.Combine(AppDataPath, m_fileName);
            if (File.Exists(fileName))
            {
                try
                {
                    FileInfo fi = new FileInfo(fileName);
                    // The file's last write time stands in for the time of the scrape that wrote
                    // it.
                    UpdateTime = (fi != null) ? fi.LastWriteTime : new DateTime(0);

                    XDocument doc = XDocument.Load(fileName);

                    var ells = from articlesNode in doc.Descendants("ARTICLES") select articlesNode;
                    // Items from the file are appended to whatever the collection already holds,
                    // as children of each ARTICLES element.
                    foreach (XElement el in ells.Elements())
                    {
                        var art = new Article(el);
                        Add(art);
                    }

                    var reps = from repsNode in doc.Descendants("REPUTATIONS") select repsNode;
                    foreach (XElement el in reps.Elements())
                    {
                        Reputations.AddOrUpdate(el);
                    }
                    // Totals and statistics are rebuilt just as after a scrape, so the Avg
                    // properties and highs are valid straight after loading.
                    Reputations.SetTotalPoints();
                    CalculateAverages();
                    DetermineHighValues(ItemGroup.Articles);
                    DetermineHighValues(ItemGroup.Blogs);
                    DetermineHighValues(ItemGroup.Tips);

                }
                catch (Exception ex)
                {
                    throw (ex);
                }
            }
        }

        public void SaveData()
        {
            if (SaveScrapeResults == false)
            {
                return;
            }

            if (string.IsNullOrEmpty(m_fileName))
            {
                return;
            }

            string fileName = Path.Combine(AppDataPath, m_fileName);

            // Any existing file is deleted before the new document is built, so an exception below
            // leaves no data file on disk.
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            try
            {
                XDocument doc = new XDocument(
                    new XDeclaration("1.0", "utf-8", "yes"),
                    new XComment("CPAM2 data file")
                );

                // The layout is ROOT holding ARTICLES and REPUTATIONS, with one child element per
                // item; LoadData finds these two elements by name with Descendants.
                XElement root = new XElement("ROOT",
                    new XElement("ARTICLES",
                        from article in this
                        select article.XElement
                        ),
                      new XElement("REPUTATIONS",
                        from reputation in Reputations
                        select reputation.XElement
                        )
                 );

                doc.Add(root);

                doc.Save(fileName);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
