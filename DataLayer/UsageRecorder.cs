/*
 * Records anonymous-ish usage telemetry into a SQL Server database: which feature action was
 * taken, or which DMV name was selected, together with the machine's local IPv4 address, its
 * public IP, a timestamp, a per-machine user key and the application version. The two public
 * Record methods run their work on the thread pool and swallow every exception, so callers fire
 * them and move on. Before inserting a log row, each resolves foreign keys through
 * lookup-or-insert helpers. GetMacIDKey maps the network adapter's MAC to a [User] ID, and
 * GetDMVNameID maps a DMV name to a [DMVName] ID. Each helper opens its own connection.
 */
using System;
using System.Data.SqlClient;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Data_Layer
{

    /// <summary>
    /// The numeric values are what gets stored in the ActionID column via the (int) cast in
    /// RecordAction, so renumbering a member changes what existing log rows mean.
    /// </summary>
    public enum ActionType
    {
        TabModelAnalysis = 1,
        ConnectModel = 2,
        ExportDocs = 3,
        ExportMDModelAnalysis = 4,
        DeleteFields = 5,
        HideFields = 6,
        Login = 7,
        ScanService = 8,
        ExportAuditLog = 9,
        Publish = 10,
        CopyWS = 11,
        TabVisualization = 12,
        TabSearch = 13,
        TabMScript = 14,
        TabVisTree = 15,
        TabModellingAdvise = 16,
        TabDMV = 17,
        TabService = 18,
        TabCompare = 19,
        TabSetting = 20,
        TabAbout = 21,
        ExportMDVis = 22,
        ExportMDService = 23,
        SelectPBIXVis = 24,
        ExportDMVResult = 25,
        ComparePBIX = 26,
        Update = 27,
        ExportTables = 28,
        ExportMScript = 29,
        CopyMScript = 30
    }

    public class UsageRecorder
    {
        /// <summary>
        /// Shared static value written into every log row's Version column. A null here is recorded
        /// as an empty string.
        /// </summary>
        public static string version = "Unknown";
        private const string CONNSTRING = @"Server=tcp:usage-db.example,1433;Initial Catalog=PowerBIHelperLog;Persist Security Info=False;
            User ID=usage_writer;Password=<password>;MultipleActiveResultSets=False;Encrypt=True;TrustServerCertificate=False;Connection Timeout=30;";

        /// <summary>
        /// Declared async void, so callers cannot await it or observe failures. The inner catch
        /// handles errors inside the pool work, and the outer one covers anything escaping the
        /// await.
        /// </summary>
        public static async void RecordAction(ActionType type)
        {
            try
            {
                await Task.Run(() =>
                {
                    try
                    {
                        // The using declaration disposes the connection even when a later step
                        // throws before Close is reached.
                        using var con = new SqlConnection(CONNSTRING);

                        con.Open();
                        var q = "INSERT INTO [UsageLog] ([IP], [PublicIP], [Date], [UserID], [ActionID], [Version]) VALUES(@ip, @publicIP, @date, @userID, @actionID, @version);";
                        var cmd = new SqlCommand(q, con);
                        cmd.Parameters.AddWithValue("@ip", DbValue(GetIP()));
                        cmd.Parameters.AddWithValue("@publicIP", DbValue(GetPublicIP()));
                        // The "s" format yields a sortable local time such as yyyy-MM-ddTHH:mm:ss,
                        // without any time-zone offset.
                        cmd.Parameters.AddWithValue("@date", DateTime.Now.ToString("s"));
                        // GetMacIDKey opens a second connection of its own while this one is open,
                        // and returns 0 when its lookup fails.
                        cmd.Parameters.AddWithValue("@userID", GetMacIDKey());
                        cmd.Parameters.AddWithValue("@actionID", (int)type);
                        cmd.Parameters.AddWithValue("@version", version ?? string.Empty);

                        cmd.ExecuteNonQuery();

                        con.Close();
                    }
                    catch (Exception) { }
                });
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Same pattern as RecordAction, but every value, including the DMV ID, the public IP
        /// request and the user key, is gathered before this connection opens.
        /// </summary>
        public static async void RecordDMVSelected(string name)
        {
            try
            {
                await Task.Run(() =>
                {
                    try
                    {
                        using var con = new SqlConnection(CONNSTRING);

                        var dmvID = GetDMVNameID(name);
                        var q = "INSERT INTO [DMVSelectionLog] ([IP], [PublicIP], [Date], [UserID], [DMVid], [Version]) VALUES(@ip, @publicIP, @date, @userID, @dmvID, @version);";
                        var ip = GetIP();
                        var publicIP = GetPublicIP();
                        var date = DateTime.Now.ToString("s");
                        var userID = GetMacIDKey();

                        con.Open();
                        var cmd = new SqlCommand(q, con);
                        cmd.Parameters.AddWithValue("@ip", DbValue(ip));
                        cmd.Parameters.AddWithValue("@publicIP", DbValue(publicIP));
                        cmd.Parameters.AddWithValue("@date", date);
                        cmd.Parameters.AddWithValue("@userID", userID);
                        cmd.Parameters.AddWithValue("@dmvID", dmvID);
                        cmd.Parameters.AddWithValue("@version", version ?? string.Empty);

                        cmd.ExecuteNonQuery();

                        con.Close();
                    }
                    catch (Exception) { }
                });
            }
            catch (Exception) { }
        }

        /// <summary>
        /// ADO.NET treats a parameter whose value is null as not supplied, so null is mapped to
        /// DBNull.Value to send a SQL NULL instead.
        /// </summary>
        private static object DbValue(string value)
        {
            return (object)value ?? DBNull.Value;
        }

        /// <summary>
        /// Returns the [User] ID for this machine's MAC address. If no row exists, it inserts one
        /// and reads the ID back. Any exception yields 0.
        /// </summary>
        private static int GetMacIDKey()
        {
            try
            {
                using var con = new SqlConnection(CONNSTRING);
                var mac = GetMacID();

                con.Open();

                var q = "SELECT [ID] FROM [User] WHERE [MacID]=@mac";
                var cmd = new SqlCommand(q, con);
                cmd.Parameters.AddWithValue("@mac", DbValue(mac));

                // ExecuteScalar returns null when no row matches, so the nullable cast signals
                // "not registered yet".
                var id = (int?)cmd.ExecuteScalar();

                if (id == null)
                {
                    // The insert runs on a separate connection. The same select is then repeated
                    // here to fetch the generated ID.
                    InsertMacID(mac);

                    q = "SELECT [ID] FROM [User] WHERE [MacID]=@mac";
                    cmd = new SqlCommand(q, con);
                    cmd.Parameters.AddWithValue("@mac", DbValue(mac));

                    id = (int?)cmd.ExecuteScalar();

                    con.Close();

                    return id.Value;
                }

                con.Close();

                return id.Value;
            }
            catch (Exception) { }

            return 0;
        }

        /// <summary>
        /// Inserts the MAC as a new [User] row, silently ignoring failures. The caller re-reads the
        /// ID afterwards.
        /// </summary>
        private static void InsertMacID(string mac)
        {
            try
            {
                using var con = new SqlConnection(CONNSTRING);

                con.Open();

                var q = "INSERT INTO [User] ([MacID]) VALUES(@mac)";
                var cmd = new SqlCommand(q, con);
                cmd.Parameters.AddWithValue("@mac", DbValue(mac));

                cmd.ExecuteNonQuery();

                con.Close();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Takes the first adapter, in enumeration order, whose status is Up.
        /// PhysicalAddress.ToString gives bare hex digits with no separators, for example
        /// 001122334455. Returns null if no adapter is up or enumeration throws.
        /// </summary>
        private static string GetMacID()
        {
            try
            {
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus == OperationalStatus.Up)
                    {
                        return nic.GetPhysicalAddress().ToString();
                    }
                }
            }
            catch (Exception) { }

            return null;
        }

        /// <summary>
        /// Resolves this host's own DNS entry and returns the first IPv4 address, skipping IPv6
        /// entries. Returns null if none is found or the lookup fails.
        /// </summary>
        private static string GetIP()
        {
            try
            {
                var ips = Dns.GetHostEntry(Dns.GetHostName()).AddressList;

                foreach (var ip in ips)
                {
                    if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        return ip.ToString();
                    }
                }
            }
            catch (Exception) { }

            return null;
        }

        /// <summary>
        /// Asks an external echo service for the caller's address as plain text. Returns null when
        /// offline or on any error.
        /// </summary>
        private static string GetPublicIP()
        {
            try
            {
                var address = (new WebClient()).DownloadString("http://icanhazip.com");

                // The response ends with a newline, which Trim removes before storing.
                address = address.Trim();

                return address;
            }
            catch (Exception) { }

            return null;
        }

        private static int GetDMVNameID(string name)
        {
            try
            {
                using var con = new SqlConnection(CONNSTRING);

                con.Open();

                var q = "SELECT [ID] FROM [DMVName] WHERE [Name]=@name";
                var cmd = new SqlCommand(q, con);
                cmd.Parameters.AddWithValue("@name", name ?? string.Empty);

                var id = (int?)cmd.ExecuteScalar();

                if (id == null)
                {
                    cmd.CommandText = "INSERT INTO [DMVName] ([Name]) VALUES(@name)";

                    cmd.ExecuteNonQuery();

                    // Restoring the select text lets the same bound parameter read back the ID of
                    // the row just inserted.
                    cmd.CommandText = q;

                    var newID = (int)cmd.ExecuteScalar();

                    con.Close();

                    return newID;
                }

                con.Close();

                return id.Value;
            }
            catch (Exception) { }

            return 0;
        }
    }
}
