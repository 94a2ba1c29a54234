/*
 * Observable collection holding one ReputationCategory per category type, plus a running total
 * with its previous value. UpdateList parses XML text and merges each Reputation element through
 * AddOrUpdate. It then recomputes the total, so PointsDifference shows how far the total moved
 * since the last update. Total changes are announced through CPAMPropertyChanged, separate from
 * the collection's own notifications.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Linq;

namespace CPAMLib
{
    public class ReputationList : ObservableCollection<ReputationCategory>, INotifyPropertyChanged
    {
        #region Declarations
        public int m_totalPoints = -1;
        public int m_oldTotalPoints = -1;
        #endregion


        #region Event handlers
        /// <summary>
        /// Separate from the PropertyChanged that ObservableCollection already raises, so listeners
        /// for the totals must subscribe to this event.
        /// </summary>
        public event PropertyChangedEventHandler CPAMPropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (CPAMPropertyChanged != null)
            {
                CPAMPropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #region Properties
        public int OldTotalPoints
        {
            get
            {
                return m_oldTotalPoints;
            }
            set
            {
                m_oldTotalPoints = value;
                OnPropertyChanged("OldTotalPoints");
            }
        }

        public int TotalPoints
        {
            get
            {
                return m_totalPoints;
            }
            set
            {
                // Same -1 marker rule as ReputationCategory.Points: the first total also becomes
                // OldTotalPoints, so PointsDifference starts at 0.
                OldTotalPoints = m_totalPoints;
                m_totalPoints = value;
                if (m_oldTotalPoints < 0)
                    OldTotalPoints = m_totalPoints;

                OnPropertyChanged("TotalPoints");
            }
        }

        /// <summary>
        /// Computed on each read, e.g. totals of 1000 then 1200 give 200.
        /// </summary>
        public int PointsDifference
        {
            get
            {
                return TotalPoints - OldTotalPoints;
            }
        }
        #endregion
        public ReputationList()
        {

        }

        /// <summary>
        /// Merges every Reputation element found at any depth and recomputes the total once at the
        /// end; malformed XML throws from XDocument.Parse before anything changes.
        /// </summary>
        public void UpdateList(string data)
        {
            //parse the Rep data here
            XDocument doc = XDocument.Parse(data);
            foreach (XElement element in doc.Descendants("Reputation"))
            {
                AddOrUpdate(element);
            }
            SetTotalPoints();
        }

        /// <summary>
        /// A new type is constructed with its points, while an existing entry gets its Points set,
        /// which shifts its OldPoints and difference. Every unrecognized name maps to Unknown and
        /// so shares one entry.
        /// </summary>
        public void AddOrUpdate(ReputationCategoryType categoryType, int points)
        {
            //see if it's in the list already
            ReputationCategory cat = this.Find(categoryType);
            if (cat == null)
            {
                cat = new ReputationCategory(categoryType, points);
                this.Add(cat);
            }
            else
            {
                cat.Points = points;
            }
        }

        public void AddOrUpdate(XElement element)
        {
            ReputationCategoryType category =
                Globals.StringToEnum<ReputationCategoryType>(element.GetValue("Name", ReputationCategoryType.Unknown.ToString()),
                                                             ReputationCategoryType.Unknown);
            int points = Convert.ToInt32(element.GetValue("Points", "0"));
            AddOrUpdate(category, points);
        }

        /// <summary>
        /// Linear scan that returns the first match, or null when none exists.
        /// </summary>
        public ReputationCategory Find(ReputationCategoryType categoryType)
        {
            foreach (ReputationCategory cat in this)
            {
                if (cat.Category == categoryType)
                    return cat;
            }
            return null;
        }

        /// <summary>
        /// Sums Points over all entries; an empty list gives 0.
        /// </summary>
        public void SetTotalPoints()
        {
            int pts = 0;
            foreach (ReputationCategory cat in this)
            {
                pts += cat.Points;
            }

            TotalPoints = pts;
        }
    }
}
