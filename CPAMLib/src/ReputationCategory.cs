/*
 * Holds one reputation category's points, the previous points and their difference, and derives a
 * status level from point thresholds that depend on the category. Setting Points shifts the old
 * value, recomputes the difference and re-derives Status. The threshold table is built lazily on
 * first need and then kept. XElement reads and writes the category name and points, and CompareTo
 * orders categories by points, lowest first.
 */
using System;
using System.ComponentModel;
using System.Xml.Linq;

namespace CPAMLib
{
    public class ReputationCategory: IComparable, INotifyPropertyChanged
    {

        #region Declarations
        /// <summary>
        /// Threshold per level; null until BuildStatusLevels runs, then kept for the object's
        /// lifetime.
        /// </summary>
        ReputationStatusLevels m_statusLevels;

        private ReputationCategoryType m_category;
        private ReputationLevel m_status;
        int m_points = -1;
        int m_oldPoints = -1;
        /// <summary>
        /// Points minus OldPoints, as of the last Points assignment.
        /// </summary>
        int m_pointsDifference = 0;
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion



        /// <summary>
        /// Equal points return 0, and anything that is not a ReputationCategory, including null,
        /// returns -1.
        /// </summary>
        public int CompareTo(object obj)
        {
            ReputationCategory rep = obj as ReputationCategory;
            if (rep == null)
            {
                return -1;
            }

            //ascending order, lowest to highest
            int val = 0;
            if (this.Points > rep.Points)
                val = 1;
            else
                if (rep.Points > this.Points)
                val = -1;

            return val;
        }


        #region private properties

        private ReputationStatusLevels StatusLevels
        {
            get
            {
                return m_statusLevels;
            }
            set
            {
                m_statusLevels = value;
            }
        }


        #endregion

        #region Public properties

        public ReputationCategoryType Category
        {
            get
            {
                return m_category;
            }
            set
            {
                m_category = value;
                OnPropertyChanged("Category");
            }
        }

        public ReputationLevel Status
        {
            get
            {
                return m_status;
            }
            set
            {
                m_status = value;
                OnPropertyChanged("Status");
            }
        }

        public int Points
        {
            get
            {
                return m_points;
            }
            set
            {

                // Same -1 marker rule as the Article counters: from -1, setting 120 makes
                // OldPoints 120 and the difference 0, and a later 150 gives OldPoints 120 and a
                // difference of 30.
                OldPoints = m_points;
                m_points = value;
                if (m_oldPoints < 0)
                    OldPoints = m_points;

                PointsDifference = m_points - m_oldPoints;
                // The OldPoints setter above already recomputed Status, but against the previous
                // m_points; this call makes Status match the new value.
                SetCurrentStatus();
                // After the first assignment, or when the same value is set again, OldPoints
                // equals the new value, so no Points notification is raised.
                if (OldPoints != m_points)
                {
                    OnPropertyChanged("Points");
                }
            }
        }

        public int PointsDifference
        {
            get
            {
                return m_pointsDifference;
            }
            set
            {
                m_pointsDifference = value;
                OnPropertyChanged("PointsDifference");
            }
        }

        public int OldPoints
        {
            get
            {
                return m_oldPoints;
            }
            set
            {
                m_oldPoints = value;
                // Any direct assignment of OldPoints also re-derives Status from the current
                // Points.
                SetCurrentStatus();
                
                OnPropertyChanged("OldPoints");
            }
        }

        public XElement XElement
        {
            get
            {
                // Unknown categories are not serialized; the getter returns null for them.
                if (Category != ReputationCategoryType.Unknown)
                {
                    return new XElement("Reputation",
                                        new XElement("Name", Category.ToString()),
                                        new XElement("Points", Points.ToString())
                                     );
                }

                return null;
            }
            set
            {
                // Category is assigned before Points so the threshold table, built on first use,
                // uses this category's values; an unrecognized name becomes Unknown.
                Category = Globals.StringToEnum<ReputationCategoryType>(value.GetValue("Name", ReputationCategoryType.Unknown.ToString()),
                                                                                 ReputationCategoryType.Unknown);
                Points = Convert.ToInt32(value.GetValue("Points", "0"));
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Leaves Points at -1 and builds no thresholds; they are built on the first Points or
        /// OldPoints assignment.
        /// </summary>
        public ReputationCategory(ReputationCategoryType categoryType)
        {
            Category = categoryType;
        }

        public ReputationCategory(XElement value)
        {
            XElement = value;
        }

        public ReputationCategory(ReputationCategoryType category, int points)
        {
            Category = category;
            // Built before Points is set so the thresholds match Category.
            BuildStatusLevels();
            Status = ReputationLevel.None;
            Points = points;
        }
        #endregion

        #region Private Methodss

        /// <summary>
        /// Each line can only lower the level chosen by the line before, so the result is the
        /// highest level whose threshold is at most Points. With the standard table, 600 goes Gold,
        /// then Silver, then stays Silver; a Points value of -1 ends at None.
        /// </summary>
        void SetCurrentStatus()
        {
            if (StatusLevels == null)
            {
                BuildStatusLevels();
            }

            //start high and work down
            Status = (Points < StatusLevels[ReputationLevel.Platinum]) ? ReputationLevel.Gold : ReputationLevel.Platinum;
            Status = (Points < StatusLevels[ReputationLevel.Gold]) ? ReputationLevel.Silver : Status;
            Status = (Points < StatusLevels[ReputationLevel.Silver]) ? ReputationLevel.Bronze : Status;
            Status = (Points < StatusLevels[ReputationLevel.Bronze]) ? ReputationLevel.None : Status;


        }

        void BuildStatusLevels()
        {
            // Built once only: a later change of Category does not rebuild the table, so the
            // thresholds stay those of the category current at first use.
            if (StatusLevels == null)
            {
                // Author and Authority get the second set of literals below; the multiplier only
                // chooses between the two sets and is never multiplied into them.
                int multiplier = 1;
                switch (this.Category)
                {
                    case ReputationCategoryType.Author:
                    case ReputationCategoryType.Authority:
                        multiplier = 2;
                        break;
                }
                StatusLevels = new ReputationStatusLevels();

                StatusLevels.Add(ReputationLevel.None, 0);
                StatusLevels.Add(ReputationLevel.Bronze, multiplier == 1 ? 100 : 50);
                StatusLevels.Add(ReputationLevel.Silver, multiplier == 1 ? 500 : 1000);
                StatusLevels.Add(ReputationLevel.Gold, multiplier == 1 ? 1500 : 5000);
                StatusLevels.Add(ReputationLevel.Platinum, multiplier == 1 ? 2500 : 10000);
            }

        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Returns an HTML hex color string for the current Status; None and any other level get
        /// the default value.
        /// </summary>
        public string GetStatusColorForBrowser()
        {
            string value;
            switch (Status)
            {
                case ReputationLevel.Bronze:
                    value = "#F4A460";
                    break;
                case ReputationLevel.Silver:
                    value = "#D3D3D3";
                    break;
                case ReputationLevel.Gold:
                    value = "#FFD700";
                    break;
                case ReputationLevel.Platinum:
                    value = "#ADD8E6";
                    break;
                default:
                    value = "#FFFFFF";
                    break;
            }
            return value;
        }
        #endregion
    }
}
