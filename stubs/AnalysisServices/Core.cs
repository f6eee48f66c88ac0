// Stand-in for the connection layer shared by the Analysis Services client libraries (AMO/TOM and
// ADOMD.NET). It is not the real library: it speaks the HTTP protocol of the local engine
// stand-in (stubs/desktop.py) on 127.0.0.1 instead of XMLA.
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.AnalysisServices
{
    /// <summary>
    /// Base of the errors the client libraries raise.
    /// </summary>
    public class AmoException : Exception
    {
        public AmoException(string message) : base(message) { }
        public AmoException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// The engine could not be reached (refused connection, bad data source, unknown catalog).
    /// </summary>
    public class ConnectionException : AmoException
    {
        public ConnectionException(string message) : base(message) { }
        public ConnectionException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// The engine answered with an error for a request.
    /// </summary>
    public class OperationException : AmoException
    {
        public OperationException(string message) : base(message) { }
    }
}

namespace Microsoft.AnalysisServices.Core
{
    /// <summary>
    /// A connection string and the requests sent to the engine it names. Keys are read without
    /// regard to case or spaces ("DataSource", "Data Source", "Initial Catalog", "Catalog");
    /// the data source is host:port of a local engine (localhost, 127.0.0.1).
    /// </summary>
    public sealed class EngineClient
    {
        public string DataSource { get; private set; }
        public string Catalog { get; private set; }
        public int Port { get; private set; }

        public EngineClient(string connectionString)
        {
            if (string.IsNullOrWhiteSpace(connectionString))
                throw new ArgumentNullException("connectionString");
            foreach (string part in connectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq < 0)
                    continue;
                string key = part.Substring(0, eq).Replace(" ", "").Trim().ToLowerInvariant();
                string value = part.Substring(eq + 1).Trim().Trim('"', '\'');
                if (key == "datasource" || key == "server")
                    DataSource = value;
                else if (key == "initialcatalog" || key == "catalog" || key == "database")
                    Catalog = value.Length == 0 ? null : value;
            }
            if (string.IsNullOrEmpty(DataSource))
                throw new ArgumentNullException("Data Source", "The connection string has no data source.");

            string host = DataSource;
            int scheme = host.IndexOf("://", StringComparison.Ordinal);
            if (scheme >= 0)
                host = host.Substring(scheme + 3).TrimEnd('/');
            int colon = host.LastIndexOf(':');
            int port;
            if (colon < 0 || !int.TryParse(host.Substring(colon + 1), out port))
                throw new ConnectionException("A connection cannot be made to '" + DataSource + "': the data source needs a port (host:port).");
            host = host.Substring(0, colon).ToLowerInvariant();
            if (host != "localhost" && host != "127.0.0.1" && host != "." && host != "[::1]")
                throw new ConnectionException("A connection cannot be made to '" + DataSource + "': only a local engine (localhost) can be reached.");
            Port = port;
        }

        /// <summary>
        /// The databases of the engine, each a TMSL database object; with a catalog in the
        /// connection string only that one (by name or ID). Throws when the engine cannot be
        /// reached or the catalog does not exist.
        /// </summary>
        public JArray GetDatabases()
        {
            JArray all = (JArray)Send("GET", "/databases", null);
            if (Catalog == null)
                return all;
            JArray one = new JArray();
            foreach (JToken db in all)
            {
                if ((string)db["name"] == Catalog || (string)db["id"] == Catalog)
                    one.Add(db);
            }
            if (one.Count == 0)
                throw new ConnectionException("Either the database '" + Catalog + "' does not exist, or you do not have permissions to access it.");
            return one;
        }

        /// <summary>
        /// Sends one request with an optional JSON body and returns the JSON answer.
        /// </summary>
        public JToken Send(string method, string path, JToken body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + Port + path);
            request.Method = method;
            request.Proxy = null;
            request.Timeout = 120000;
            try
            {
                if (body != null)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
                    request.ContentType = "application/json; charset=utf-8";
                    request.ContentLength = bytes.Length;
                    using (Stream s = request.GetRequestStream())
                        s.Write(bytes, 0, bytes.Length);
                }
                using (WebResponse response = request.GetResponse())
                    return Read(response);
            }
            catch (WebException ex) when (ex.Response != null)
            {
                JToken error;
                using (ex.Response)
                    error = Read(ex.Response);
                throw new OperationException((string)error?["error"] ?? ex.Message);
            }
            catch (WebException ex)
            {
                throw new ConnectionException("A connection cannot be made. Ensure that the server at '" + DataSource + "' is running.", ex);
            }
        }

        private static JToken Read(WebResponse response)
        {
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                string text = reader.ReadToEnd();
                try
                {
                    // Dates stay text: TMSL and query answers are read as the engine wrote them.
                    using (JsonTextReader json = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
                        return JToken.ReadFrom(json);
                }
                catch (JsonException)
                {
                    return new JObject(new JProperty("error", text));
                }
            }
        }
    }
}
