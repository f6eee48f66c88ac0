using System.Data;

namespace Power_BI_Helper_Application
{
    /// <summary>
    /// Tables and flags shared by the form and Table_Functions. Every table starts empty, without
    /// columns; the Define methods of Table_Functions give each one its columns. They are fields,
    /// not properties, because callers pass them by ref to be replaced.
    /// </summary>
    public static class Shared_Objects
    {
        /// <summary>
        /// Pages, visuals and bookmarks of the open report.
        /// </summary>
        public static DataTable dtPages = new DataTable();
        public static DataTable dtVisuals = new DataTable();
        public static DataTable dtBookmarks = new DataTable();

        /// <summary>
        /// Copies of the open report's tables, shown as the first file on the compare tab.
        /// </summary>
        public static DataTable dtPages1stFile = new DataTable();
        public static DataTable dtVisuals1stFile = new DataTable();
        public static DataTable dtBookmarks1stFile = new DataTable();

        /// <summary>
        /// Pages, visuals and bookmarks of the report it is compared with.
        /// </summary>
        public static DataTable dtPages2ndFile = new DataTable();
        public static DataTable dtVisuals2ndFile = new DataTable();
        public static DataTable dtBookmarks2ndFile = new DataTable();

        /// <summary>
        /// Measures defined in the report itself (for a report with a live connection).
        /// </summary>
        public static DataTable dtReportLevelMeasures = new DataTable();

        /// <summary>
        /// Fields the visuals use, the model's fields they do not use, and the same for tables.
        /// </summary>
        public static DataTable dtUsedColumns = new DataTable();
        public static DataTable dtNotUsedColumns = new DataTable();
        public static DataTable dtUsedTables = new DataTable();
        public static DataTable dtNotUsedTables = new DataTable();

        /// <summary>
        /// Tables, columns and relationships of the connected model.
        /// </summary>
        public static DataTable dtTables = new DataTable();
        public static DataTable dtColumns = new DataTable();
        public static DataTable dtRelationships = new DataTable();

        /// <summary>
        /// Catalogue of the dynamic management views offered on the DMV tab.
        /// </summary>
        public static DataTable dtDMVs = new DataTable();

        /// <summary>
        /// When true the grids also show raw JSON and index columns.
        /// </summary>
        public static bool DeveloperMode = false;

        /// <summary>
        /// When true progress steps are written to the log as well as errors.
        /// </summary>
        public static bool LogVerbose = false;
    }
}
