/*
 * Models one listed item with its text fields, dates and counters (votes, views, bookmarks,
 * rating, popularity, downloads), and tracks how those values moved between refreshes. Each
 * counter setter keeps the prior value in a matching Old property. ApplyChanges compares an
 * incoming copy of the same item, matched by URL, against the current one. It records Up, Down,
 * Changed or None per field in RecentChanges before copying the new values in. GetFieldChanged,
 * HasChanged and GetDisplayColors read RecentChanges to report and color those changes, and the
 * XElement property writes the item to a CPAMItem element and rebuilds it from one.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;

namespace CPAMLib
{
    public class Article : IComparable, INotifyPropertyChanged
    {

        #region Declarations
        /// <summary>
        /// Minimum absolute change in Views that ApplyChanges reports as Up or Down; smaller moves
        /// count as None.
        /// </summary>
        int ViewChangeThreshold = 10;

        private string m_url = "";
        /// <summary>
        /// A DateTime of zero ticks is the unset value; for TimeUpdated it is exactly what IsNew
        /// tests.
        /// </summary>
        private DateTime m_datePosted = new DateTime(0);
        private string m_title = "";
        private string m_description = "";
        private DateTime m_lastUpdated = new DateTime(0);
        /// <summary>
        /// The -1 starting counters act as an unset marker: the first assignment through each
        /// setter sees an old value below zero and copies the new value into the Old property, so a
        /// first load never shows a difference.
        /// </summary>
        private int m_votes = -1;
        private int m_views = -1;
        private int m_bookmarks = -1;
        private decimal m_rating = -1;
        private decimal m_popularity = -1;
        private int m_downloads = -1;
        private DateTime m_timeUpdated = new DateTime(0);
        private bool m_loadedFromFile;
        private ItemGroup m_group;
        private bool m_isAlternateTip;

        /// <summary>
        /// Previous counter values, overwritten by the matching setter on every assignment; they
        /// stay -1 only until the first one.
        /// </summary>
        private int m_oldVotes = -1;
        private int m_oldViews = -1;
        private int m_oldBookmarks = -1;
        private decimal m_oldRating = -1;
        private decimal m_oldPopularity = -1;
        private int m_oldDownloads = -1;


        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given property name, and does nothing when no handler is
        /// attached.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Being private, it can be called only from within Article; it creates the empty change
        /// dictionary and leaves every field at its declared default.
        /// </summary>
        Article()
        {
            RecentChanges = new ChangesDictionary();
        }

        public Article(XElement value)
        {


            //initialize the changed dictionary
            RecentChanges = new ChangesDictionary();
            // Goes through the XElement setter, which assigns each field through its property; a
            // null element leaves the defaults in place.
            XElement = value;
            // Must run after the element is loaded because it needs the parsed Group and Title;
            // IsAlternateTip is never written to the XML, so it is always derived here.
            IsAlternateTip = Group == ItemGroup.Tips && Title.Contains("Alternate Tip");
        }

        /// <summary>
        /// Builds an item from explicit values; the int and string overloads below only convert
        /// their group argument and then share InitObject.
        /// </summary>
        public Article(string title, string desc, string url, DateTime posted, DateTime updated, int votes, int views, int bookmarks, decimal rating, decimal popularity, int downloads, ItemGroup group)
        {
            InitObject(title, desc, url, posted, updated, votes, views, bookmarks, rating, popularity, downloads, group);
        }

        public Article(string title, string desc, string url, DateTime posted, DateTime updated, int votes, int views, int bookmarks, decimal rating, decimal popularity, int downloads, int group)
        {
            // A number not defined in ItemGroup falls back to Articles.
            ItemGroup tGroup = Globals.IntToEnum<ItemGroup>(group, ItemGroup.Articles);
            InitObject(title, desc, url, posted, updated, votes, views, bookmarks, rating, popularity, downloads, tGroup);
        }

        public Article(string title, string desc, string url, DateTime posted, DateTime updated, int votes, int views, int bookmarks, decimal rating, decimal popularity, int downloads, string group)
        {
            // Enum.IsDefined matches names case-sensitively, so any name not spelled exactly like
            // a member falls back to Articles.
            ItemGroup tGroup = Globals.StringToEnum<ItemGroup>(group, ItemGroup.Articles);
            InitObject(title, desc, url, posted, updated, votes, views, bookmarks, rating, popularity, downloads, tGroup);
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Sets every field through its property, so each counter's Old value is seeded equal to
        /// the given value and the change dictionary starts empty.
        /// </summary>
        private void InitObject(string title, string desc, string url, DateTime posted, DateTime updated, int votes, int views, int bookmarks, decimal rating, decimal popularity, int downloads, ItemGroup group)
        {
            //Initialize the changed values dictionary
            RecentChanges = new ChangesDictionary();

            Title = title;
            Description = desc;
            Url = url;
            DatePosted = posted;
            LastUpdated = updated;
            Votes = votes;
            Views = views;
            Bookmarks = bookmarks;
            Rating = rating;
            Popularity = popularity;
            Group = group;
            Downloads = downloads;
            // Zero ticks marks the item as new (see IsNew) until ApplyChanges stamps a time.
            TimeUpdated = new DateTime(0);
            // Only tips whose title contains the exact, case-sensitive text "Alternate Tip" are
            // flagged.
            IsAlternateTip = group == ItemGroup.Tips && title.Contains("Alternate Tip");
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Merges a freshly fetched copy of this item. Only when both URLs match ignoring case does
        /// it record a change type per field and then copy the values; a different URL leaves this
        /// item untouched and signals nothing. Url, DatePosted and Group are never copied.
        /// </summary>
        public void ApplyChanges(Article incoming, DateTime updateTime)
        {

            if (Url.ToLower() == incoming.Url.ToLower())
            {
                //Add to collcetion
                RecentChanges.AddUpdate(DataItem.Bookmarks, ChangedValue(this.Bookmarks, incoming.Bookmarks));
                RecentChanges.AddUpdate(DataItem.Description, ChangedValue(this.Description, incoming.Description));
                RecentChanges.AddUpdate(DataItem.Downloads, ChangedValue(this.Downloads, incoming.Downloads));
                RecentChanges.AddUpdate(DataItem.LastUpdated, ChangedValue(this.LastUpdated, incoming.LastUpdated));
                RecentChanges.AddUpdate(DataItem.Popularity, ChangedValue(this.Popularity, incoming.Popularity));
                RecentChanges.AddUpdate(DataItem.Rating, ChangedValue(this.Rating, incoming.Rating));
                RecentChanges.AddUpdate(DataItem.Votes, ChangedValue(this.Votes, incoming.Votes));
                // Views use the threshold overload: with ViewChangeThreshold at 10, going from 100
                // to 109 is None, 100 to 110 is Up and 100 to 85 is Down.
                RecentChanges.AddUpdate(DataItem.Views, ChangedValue(this.Views, incoming.Views, ViewChangeThreshold));
                RecentChanges.AddUpdate(DataItem.Title, ChangedValue(this.Title, incoming.Title));

                // Assigning through the setters moves each pre-merge counter into its Old
                // property, e.g. Votes 40 with incoming 45 leaves OldVotes 40 and Votes 45.
                Downloads = incoming.Downloads;
                Bookmarks = incoming.Bookmarks;
                LastUpdated = incoming.LastUpdated;
                Popularity = incoming.Popularity;
                Rating = incoming.Rating;
                Votes = incoming.Votes;
                Views = incoming.Views;
                Title = incoming.Title;
                Description = incoming.Description;

                // A nonzero updateTime makes IsNew false from here on.
                TimeUpdated = updateTime;
            }

        }

        /// <summary>
        /// Maps a CompareTo result of current against new: -1 means current was smaller, so the
        /// value rose and gives Up; 1 gives Down; 0 or any other result stays None.
        /// </summary>
        ChangeType DetermineChangeType(int compareResult)
        {
            ChangeType changeType = ChangeType.None;
            switch (compareResult)
            {
                case -1:
                    changeType = ChangeType.Up; //increased value
                    break;

                case 0:
                    changeType = ChangeType.None; //no change
                    break;

                case 1:
                    changeType = ChangeType.Down; //decreased value
                    break;
            }
            return changeType;
        }

        /// <summary>
        /// Ignores moves smaller than threshold in either direction. count is new minus current, so
        /// a rise of exactly threshold counts as Up and a fall of exactly threshold counts as Down.
        /// </summary>
        ChangeType ChangedValue(int currentValue, int newValue, int threshold)
        {
            ChangeType changeType = ChangeType.None;

            int count = newValue - currentValue;
            if (count >= threshold)
            {
                changeType = ChangeType.Up; //increased value
            }
            else
                if (count < 0 && Math.Abs(count) >= threshold)
            {
                    changeType = ChangeType.Down; //decreased value
            }

            return changeType;
        }

        /// <summary>
        /// Exact comparison: any rise, even by 1, is Up, and any fall is Down.
        /// </summary>
        ChangeType ChangedValue(int currentValue, int newValue)
        {
            return DetermineChangeType(currentValue.CompareTo(newValue));
        }

        ChangeType ChangedValue(DateTime currentValue, DateTime newValue)
        {
            //-1 current < new, up
            //0 are the same, not changed
            //1 current > new, down
            return DetermineChangeType(currentValue.CompareTo(newValue));

        }

        ChangeType ChangedValue(decimal currentValue, decimal newValue)
        {
            //-1 current < new, up
            //0 are the same, no change
            //1 current > new, down

            return DetermineChangeType(currentValue.CompareTo(newValue));
        }

        /// <summary>
        /// Text fields have no direction: any difference, including one of letter case only, is
        /// Changed.
        /// </summary>
        ChangeType ChangedValue(string currentValue, string newValue)
        {
            ChangeType changeType = ChangeType.None;
            if (newValue != currentValue)
            {
                changeType = ChangeType.Changed;
            }
            return changeType;
        }

        /// <summary>
        /// Reports whether the last merge marked dataItem as anything other than None. A missing
        /// key is inserted as None rather than reported, so calling this also fills RecentChanges.
        /// Any exception inside is replaced by a generic one that names the item and does not carry
        /// the original.
        /// </summary>
        public bool GetFieldChanged(DataItem dataItem)
        {

            ChangeType changeType = ChangeType.None;
            try
            {

                if (RecentChanges.ContainsKey(dataItem))
                {
                    changeType = RecentChanges[dataItem];
                }
                else
                {
                    RecentChanges.AddUpdate(dataItem, ChangeType.None);
                    changeType = ChangeType.None;
                }
            }
            catch
            {
                throw new Exception(
                    string.Format("DataItem {0} is invalid.", dataItem.ToString()));
            }

            return changeType != ChangeType.None;

        }

        /// <summary>
        /// Sets backColor from the recorded change: Changed gives light blue, Up green and Down
        /// salmon. None, or an item with no entry, stays white because the indexer's missing-key
        /// exception is swallowed. foreColor is never assigned, so the caller's value comes back
        /// unchanged.
        /// </summary>
        public void GetDisplayColors(DataItem item, ref Color foreColor, ref Color backColor)
        {
            backColor = Color.White;  //the background color
            try
            {
                switch (RecentChanges[item])
                {
                    case ChangeType.Changed:
                        backColor = Color.LightSkyBlue;
                        break;

                    case ChangeType.Up:
                        backColor = Color.PaleGreen;
                        break;

                    case ChangeType.Down:
                        backColor = Color.Salmon;
                        break;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Flag test that is true only when every bit of highValue is also set in Highs. For
        /// example, Highs 0b0110 passes 0b0010 and 0b0110 but fails 0b0011, and a zero highValue
        /// always passes.
        /// </summary>
        public bool HasHighValue(HighValues highValue)
        {
            return (Highs & highValue) == highValue;
        }

        /// <summary>
        /// Returns a relative image path for Up or Down and null for any other change type; the
        /// dictionary indexer throws when dataItem has no entry.
        /// </summary>
        string GetUpDownImageName(DataItem dataItem)
        {
            switch (RecentChanges[dataItem])
            {
                case ChangeType.Up:
                    return @"images\up_16.png";

                case ChangeType.Down:
                    return @"images\down_16.png";

            }
            return null;
        }


        /// <summary>
        /// Orders by title using culture-aware string.Compare. Anything that is not an Article,
        /// including null, compares as -1, so this item sorts before it.
        /// </summary>
        public int CompareTo(object obj)
        {
            Article article = obj as Article;
            if (article == null)
            {
                return -1;
            }

            return string.Compare(this.Title, article.Title);
        }

        #endregion

        #region Properties
        public string Url
        {
            get
            {
                return m_url;
            }
            set
            {
                m_url = value;
                OnPropertyChanged("Url");
            }
        }

        public DateTime DatePosted
        {
            get
            {
                return m_datePosted;
            }
            set
            {
                m_datePosted = value;
                OnPropertyChanged("DatePosted");
            }
        }

        public string Title
        {
            get
            {
                return m_title;
            }
            set
            {
                m_title = value;
                OnPropertyChanged("Title");
            }
        }

        public string Description
        {
            get
            {
                return m_description;
            }
            set
            {
                m_description = value;
                OnPropertyChanged("Description");
            }
        }

        public DateTime LastUpdated
        {
            get
            {
                return m_lastUpdated;
            }
            set
            {
                m_lastUpdated = value;
                OnPropertyChanged("LastUpdated");
            }
        }

        public int Votes
        {
            get
            {
                return m_votes;
            }
            set
            {
                // The old value is captured before overwriting. While it is below zero, it is set
                // equal to the new value, so the first assignment records no change: -1 then 50
                // leaves OldVotes at 50, and a later 60 still leaves OldVotes at 50. Reassigning
                // the same value makes Old equal to current. Views, Bookmarks, Rating, Popularity
                // and Downloads below follow the same rule.
                OldVotes = m_votes;
                m_votes = value;
                if (OldVotes < 0)
                    OldVotes = m_votes;

                OnPropertyChanged("Votes");
            }
        }

        public int Views
        {
            get
            {
                return m_views;
            }
            set
            {
                OldViews = m_views;
                m_views = value;
                if (OldViews < 0)
                    OldViews = m_views;

                OnPropertyChanged("Views");
            }
        }

        public int Bookmarks
        {
            get
            {
                return m_bookmarks;
            }
            set
            {
                OldBookmarks = m_bookmarks;
                m_bookmarks = value;
                if (OldBookmarks < 0)
                    OldBookmarks = m_bookmarks;

                OnPropertyChanged("Bookmarks");
            }
        }

        public decimal Rating
        {
            get
            {
                return m_rating;
            }
            set
            {
                OldRating = m_rating;
                m_rating = value;
                if (OldRating < 0)
                    OldRating = m_rating;

                OnPropertyChanged("Rating");
            }
        }

        public decimal Popularity
        {
            get
            {
                return m_popularity;
            }
            set
            {
                OldPopularity = m_popularity;
                m_popularity = value;
                if (OldPopularity < 0)
                    OldPopularity = m_popularity;

                OnPropertyChanged("Popularity");
            }
        }

        public int Downloads
        {
            get
            {
                return m_downloads;
            }
            set
            {
                OldDownloads = m_downloads;
                m_downloads = value;
                if (OldDownloads < 0)
                    OldDownloads = m_downloads;

                OnPropertyChanged("Downloads");
            }
        }

        public bool IsAlternateTip
        {
            get
            {
                return m_isAlternateTip;
            }
            set
            {
                m_isAlternateTip = value;
                OnPropertyChanged("IsAlternateTip");
            }
        }

        public ItemGroup Group
        {
            get
            {
                return m_group;
            }
            set
            {
                m_group = value;
                OnPropertyChanged("Group");
            }
        }

        public DateTime TimeUpdated
        {
            get
            {
                return m_timeUpdated;
            }
            set
            {
                m_timeUpdated = value;
                OnPropertyChanged("TimeUpdated");
            }
        }

        /// <summary>
        /// Normally set by the Votes setter; assigning it directly changes only the stored previous
        /// value, not RecentChanges.
        /// </summary>
        public int OldVotes
        {
            get
            {
                return m_oldVotes;
            }
            set
            {
                m_oldVotes = value;
                OnPropertyChanged("OldVotes");
            }
        }

        public int OldViews
        {
            get
            {
                return m_oldViews;
            }
            set
            {
                m_oldViews = value;
                OnPropertyChanged("OldViews");
            }
        }


        public int OldBookmarks
        {
            get
            {
                return m_oldBookmarks;
            }
            set
            {
                m_oldBookmarks = value;
                OnPropertyChanged("OldBookmarks");
            }
        }

        public decimal OldRating
        {
            get
            {
                return m_oldRating;
            }
            set
            {
                m_oldRating = value;
                OnPropertyChanged("OldRating");
            }
        }

        public decimal OldPopularity
        {
            get
            {
                return m_oldPopularity;
            }
            set
            {
                m_oldPopularity = value;
                OnPropertyChanged("OldPopularity");
            }
        }

        public int OldDownloads
        {
            get
            {
                return m_oldDownloads;
            }
            set
            {
                m_oldDownloads = value;
                OnPropertyChanged("OldDownloads");
            }
        }

        public XElement XElement
        {
            get
            {
                // Builds a new CPAMItem element on every read, formatting numbers and dates with
                // the current culture. Old values, RecentChanges, Highs, IsAlternateTip and
                // LoadedFromFile are not written.
                return new XElement("CPAMItem",
                        new XElement("Title", Title),
                        new XElement("Desc", Description),
                        new XElement("Url", Url),
                        new XElement("DatePosted", DatePosted.ToString()),
                        new XElement("LastUpdated", LastUpdated.ToString()),
                        new XElement("Votes", Votes.ToString()),
                        new XElement("Views", Views.ToString()),
                        new XElement("Bookmarks", Bookmarks.ToString()),
                        new XElement("Rating", Rating.ToString()),
                        new XElement("Popularity", Popularity.ToString()),
                        new XElement("Group", Group.ToString()),
                        new XElement("Downloads", Downloads.ToString()),
                        new XElement("TimeUpdated", TimeUpdated.ToString())
                        );
            }
            set
            {
                // A null element is ignored. Otherwise each field is read with the fallback passed
                // as the second argument to GetValue and is assigned through its property, so
                // counter Old values shift as with any other assignment.
                if (value != null)
                {
                    Title = value.GetValue("Title", "No Title Found");
                    Description = value.GetValue("Desc", "");
                    Url = value.GetValue("Url", "http://Codeproject.com");
                    // Round-tripping relies on reading under the same culture the values were
                    // written with, since the getter's ToString and these Parse and Convert calls
                    // both use the current culture; text that does not parse throws.
                    DatePosted = DateTime.Parse(value.GetValue("DatePosted", "01/01/0001"));
                    LastUpdated = DateTime.Parse(value.GetValue("LastUpdated", "01/01/0001"));
                    Votes = Convert.ToInt32(value.GetValue("Votes", "0"));
                    Views = Convert.ToInt32(value.GetValue("Views", "0"));
                    Bookmarks = Convert.ToInt32(value.GetValue("Bookmarks", "0"));
                    Rating = Convert.ToDecimal(value.GetValue("Rating", "0"));
                    Popularity = Convert.ToDecimal(value.GetValue("Popularity", "0"));
                    // Unknown group names fall back to Articles.
                    Group = Globals.StringToEnum<ItemGroup>(value.GetValue("Group", ItemGroup.Articles.ToString()),
                        ItemGroup.Articles);

                    Downloads = Convert.ToInt32(value.GetValue("Downloads", "0"));
                    TimeUpdated = DateTime.Parse(value.GetValue("TimeUpdated", "01/01/0001"));
                    // Set only here, so it stays false for items built from explicit values.
                    LoadedFromFile = true;
                }
            }
        }


        /// <summary>
        /// Every constructor creates an empty dictionary; ApplyChanges fills it and GetFieldChanged
        /// may add None entries.
        /// </summary>
        public ChangesDictionary RecentChanges { get; set; }


        /// <summary>
        /// Flags read by HasHighValue; no code in this class assigns them.
        /// </summary>
        public HighValues Highs { get; set; }
        public HighValues WorkingHighs {get; set;}


        /// <summary>
        /// True while TimeUpdated holds zero ticks, i.e. after construction from values until
        /// ApplyChanges passes a real time; a loaded TimeUpdated at the earliest DateTime also
        /// counts as new.
        /// </summary>
        public bool IsNew
        {
            get
            {
                return TimeUpdated.Ticks == 0;
            }
        }

        /// <summary>
        /// Stops at the first field marked as changed; fields not yet recorded are inserted as None
        /// by GetFieldChanged along the way. Url, DatePosted and Group are not considered.
        /// </summary>
        public bool HasChanged
        {
            get
            {
                return
                    GetFieldChanged(DataItem.Bookmarks) ||
                    GetFieldChanged(DataItem.Description) ||
                    GetFieldChanged(DataItem.Downloads) ||
                    GetFieldChanged(DataItem.LastUpdated) ||
                    GetFieldChanged(DataItem.Popularity) ||
                    GetFieldChanged(DataItem.Rating) ||
                    GetFieldChanged(DataItem.Title) ||
                    GetFieldChanged(DataItem.Views) ||
                    GetFieldChanged(DataItem.Votes);


            }
        }

        /// <summary>
        /// Unlike the other explicit properties, setting this raises no PropertyChanged.
        /// </summary>
        public bool LoadedFromFile
        {
            get
            {
                return m_loadedFromFile;
            }
            set
            {
                m_loadedFromFile = value;
            }
        }

        #endregion

    }
}
