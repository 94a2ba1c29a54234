/*
 * Holds application-wide state: one CPAMLib.ArticleManager, created by the static constructor and
 * readable through Manager, and the path of the app data folder. CreateAppDataFolder reduces its
 * argument to a single folder name, creates that folder under the special folder in
 * m_specialFolder when it is missing, and records the full path in AppDataFolder, which stays
 * empty until that call succeeds.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace CPAM3Browser
{
    public static class Globals
    {
        #region class elements

        static CPAMLib.ArticleManager articleManager = null;
        public static CPAMLib.ArticleManager Manager { get => articleManager; private set => articleManager = value; }

        /// <summary>
        /// Read on every CreateAppDataFolder call, so assigning another special folder beforehand
        /// changes where the app data folder is created.
        /// </summary>
        public static Environment.SpecialFolder m_specialFolder = Environment.SpecialFolder.CommonApplicationData;
        public static string AppDataFolder { get; set; } = "";

        #endregion class elements

        #region constructors

        static Globals()
        {
            if (Manager == null)
            {
                Manager = new CPAMLib.ArticleManager();
            }
        }

        #endregion constructors

        #region accessors

        /// <summary>
        /// Get the folder of the executable file for the current application.
        /// </summary>
        public static string AppPath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Create folders to hold the user's data.
        /// </summary>
        /// <param name="folderName">Name of the root app data folder to create.</param>
        public static string CreateAppDataFolder(string folderName)
        {
            string appDataFolderPath = "";
            string appDataPath = "";
            // Trimming first means a name made only of spaces becomes empty and is rejected
            // further down.
            folderName = folderName.Trim();
            if (folderName != "")
            {
                try
                {
                    appDataFolderPath = System.Environment.GetFolderPath(m_specialFolder);
                }
                catch (System.Exception exc) { throw exc; }
                if (folderName.Contains(@"\"))
                {
                    // For example, \MyApp\ splits into "", "MyApp" and "", which is one non-blank
                    // part, so folderName becomes MyApp; A\B has two non-blank parts and throws.
                    var pathParts = folderName.Split('\\');
                    int nonblankParts = 0;
                    int firstNonblankIndex = -1; //index of the first nonblank element found in the array
                    for (int i = 0; i < pathParts.Length; i++)
                    {
                        string element = pathParts[i];
                        if (element != "")
                        {
                            if (firstNonblankIndex == -1)
                            {
                                firstNonblankIndex = i;
                            }
                            nonblankParts++;
                        }
                    }
                    if (nonblankParts != 1)
                    {
                        throw new System.Exception("Invalid folder name specified (this function only creates the root app data folder for the application).");
                    }
                    // firstNonblankIndex is set here because nonblankParts is 1, so at least one
                    // element was non-blank.
                    folderName = pathParts[firstNonblankIndex];
                }
            }
            // Also reached for an empty or blank argument, in which case the base folder path was
            // never looked up.
            if (folderName == "")
            {
                throw new System.Exception("Processed folder name resulted in an empty string.");
            }
            try
            {
                appDataPath = Path.Combine(appDataFolderPath, folderName);
                // An existing folder is reused, so repeated calls with the same name return the
                // same path.
                if (!Directory.Exists(appDataPath))
                {
                    Directory.CreateDirectory(appDataPath);
                }
            }
            catch (System.Exception exc) { throw exc; }
            // Set only after the folder exists, so a failed call leaves the previous value in
            // place.
            AppDataFolder = appDataPath;
            return appDataPath;
        }

        #endregion accessors
   }
}
