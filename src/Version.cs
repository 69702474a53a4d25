/*
 * Build information: Major, Minor and VersionString are read from the executing assembly's version
 * on each access, while the remaining members are fixed text and numbers compiled into the class.
 */
#pragma warning disable 1591


using System;
using System.Reflection;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.ModuleDataModel {
    public class Version {

        #region Version numbers and variables


        public static int Major { get { return Assembly.GetExecutingAssembly().GetName().Version.Major; } }
        public static int Minor { get { return Assembly.GetExecutingAssembly().GetName().Version.Minor; } }
        public static string VersionString { get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }
        /// <summary>
        /// Constants are compile-time values copied into their callers, so they need not match the
        /// assembly version read above.
        /// </summary>
        public const int REVISION = 653;

        public const string REVISIONSTR = "653";
        public const string AUTOVERSION = "1.06.53";
        public const string SVNVERSION = "r653-dev";
        public const string DATE = "28.7.2016";
        public const string DAYNUMBER = "16210";
        public const string YEAR = "2016";
        public const int MODIFIED = 0;
        #endregion
    }
}


#pragma warning restore 1591
