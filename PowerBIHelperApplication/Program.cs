using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Power_BI_Helper_Application
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }

        /// <summary>
        /// Opens a web address in the browser. Mono before 6.12 cannot open an address through
        /// the shell, so on Linux xdg-open (package xdg-utils) is run with it.
        /// </summary>
        internal static void OpenAddress(string address)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                Process.Start("xdg-open", address);
            else
                Process.Start(address);
        }
    }
}
