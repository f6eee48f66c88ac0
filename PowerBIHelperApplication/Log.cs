using System;
using System.IO;

namespace Power_BI_Helper_Application
{
    /// <summary>
    /// Appends errors to the program's log file, one dated line each.
    /// </summary>
    public static class Log
    {
        public static string LogFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Power BI Helper", "Log.txt");

        public static void LogError(string message, string source)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                File.AppendAllText(LogFile, DateTime.Now.ToString("s") + "\t" + source + "\t" + message + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }
    }
}
