using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Power_BI_Helper_Application
{
    /// <summary>
    /// Finds the open Power BI Desktop files. Each running Desktop keeps a workspace folder
    /// under LocalApplicationData\Microsoft\Power BI Desktop\AnalysisServicesWorkspaces, whose
    /// Data folder holds msmdsrv.port.txt (the port of its local model, in UTF-16) and
    /// pbix.path.txt (the full path of the open file).
    /// </summary>
    public static class PBIPortHelper
    {
        private const int ConnectTimeoutMs = 1000;

        /// <summary>
        /// The open Desktop instances whose port answers; a folder left behind by a closed
        /// Desktop is skipped.
        /// </summary>
        public static List<PowerBIInstance> GetInstances()
        {
            List<PowerBIInstance> instances = new List<PowerBIInstance>();
            string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Microsoft", "Power BI Desktop", "AnalysisServicesWorkspaces");
            if (!Directory.Exists(root))
                return instances;

            foreach (string workspace in Directory.GetDirectories(root, "AnalysisServicesWorkspace*"))
            {
                try
                {
                    string dataFolder = Path.Combine(workspace, "Data");
                    string portFile = Path.Combine(dataFolder, "msmdsrv.port.txt");
                    int port;
                    if (!File.Exists(portFile) || !int.TryParse(File.ReadAllText(portFile, Encoding.Unicode).Trim('\0', ' ', '\r', '\n', '\uFEFF'), out port))
                        continue;
                    if (!PortAnswers(port))
                        continue;

                    string pathFile = Path.Combine(dataFolder, "pbix.path.txt");
                    string path = File.Exists(pathFile) ? File.ReadAllText(pathFile, Encoding.UTF8).Trim() : string.Empty;
                    instances.Add(new PowerBIInstance
                    {
                        Port = port,
                        Path = path,
                        Name = path.Length > 0 ? Path.GetFileName(path) : Path.GetFileName(workspace)
                    });
                }
                catch (IOException ex)
                {
                    Log.LogError(ex.Message, "PBIPortHelper");
                }
                catch (UnauthorizedAccessException ex)
                {
                    Log.LogError(ex.Message, "PBIPortHelper");
                }
            }
            return instances;
        }

        /// <summary>
        /// True when a TCP connection to 127.0.0.1 on the port succeeds.
        /// </summary>
        private static bool PortAnswers(int port)
        {
            using (TcpClient client = new TcpClient())
            {
                try
                {
                    return client.ConnectAsync("127.0.0.1", port).Wait(ConnectTimeoutMs) && client.Connected;
                }
                catch (AggregateException)
                {
                    return false;
                }
                catch (SocketException)
                {
                    return false;
                }
            }
        }
    }
}
