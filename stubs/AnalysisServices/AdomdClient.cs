// Stand-in for the ADOMD.NET client library (Microsoft.AnalysisServices.AdomdClient). It is not the
// real library: a command's text (a DMV query or a DAX EVALUATE) goes over HTTP to the local
// engine stand-in (stubs/desktop.py), and the typed columns and rows it answers fill a DataTable.
using System;
using System.Data;
using Microsoft.AnalysisServices.Core;
using Newtonsoft.Json.Linq;

namespace Microsoft.AnalysisServices.AdomdClient
{
    /// <summary>
    /// State of an AdomdConnection (the values of System.Data.ConnectionState).
    /// </summary>
    public enum ConnectionState
    {
        Closed = 0,
        Open = 1
    }

    public class AdomdException : Exception
    {
        public AdomdException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// The engine could not be reached.
    /// </summary>
    public sealed class AdomdConnectionException : AdomdException
    {
        public AdomdConnectionException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// The engine answered a command with an error (bad query, unknown table or column).
    /// </summary>
    public sealed class AdomdErrorResponseException : AdomdException
    {
        public AdomdErrorResponseException(string message, Exception inner) : base(message, inner) { }
    }

    public sealed class AdomdConnection : IDisposable
    {
        private EngineClient client;

        public AdomdConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; set; }

        public ConnectionState State
        {
            get { return client == null ? ConnectionState.Closed : ConnectionState.Open; }
        }

        /// <summary>
        /// Opens the connection: the engine must answer, and hold the catalog if one is named.
        /// </summary>
        public void Open()
        {
            if (client != null)
                throw new InvalidOperationException("The connection is already open.");
            EngineClient c = new EngineClient(ConnectionString);
            Call(() => c.GetDatabases());
            client = c;
        }

        public void Close()
        {
            client = null;
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Runs a command on the engine: the names and types of its columns and its rows.
        /// </summary>
        internal JObject Execute(string text)
        {
            if (client == null)
                throw new InvalidOperationException("The connection is not open.");
            JObject request = new JObject(new JProperty("catalog", client.Catalog), new JProperty("query", text));
            return (JObject)Call(() => client.Send("POST", "/query", request));
        }

        private static JToken Call(Func<JToken> send)
        {
            try
            {
                return send();
            }
            catch (ConnectionException ex)
            {
                throw new AdomdConnectionException(ex.Message, ex);
            }
            catch (OperationException ex)
            {
                throw new AdomdErrorResponseException(ex.Message, ex);
            }
        }
    }

    public sealed class AdomdCommand : IDisposable
    {
        public AdomdCommand(string commandText, AdomdConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }
        public AdomdConnection Connection { get; set; }

        public void Dispose() { }
    }

    public sealed class AdomdDataAdapter
    {
        public AdomdDataAdapter(AdomdCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public AdomdCommand SelectCommand { get; set; }

        /// <summary>
        /// Runs the select command and adds its rows to the table, adding the columns the table
        /// lacks with the types the engine gives. Returns the number of rows added.
        /// </summary>
        public int Fill(DataTable dataTable)
        {
            JObject result = SelectCommand.Connection.Execute(SelectCommand.CommandText);
            JArray columns = (JArray)result["columns"];
            Type[] types = new Type[columns.Count];
            for (int i = 0; i < columns.Count; i++)
            {
                string name = (string)columns[i][0];
                types[i] = TypeOf((string)columns[i][1]);
                if (!dataTable.Columns.Contains(name))
                    dataTable.Columns.Add(name, types[i]);
            }
            int count = 0;
            dataTable.BeginLoadData();
            foreach (JArray row in result["rows"])
            {
                DataRow dr = dataTable.NewRow();
                for (int i = 0; i < columns.Count; i++)
                {
                    JToken value = row[i];
                    dr[(string)columns[i][0]] = value.Type == JTokenType.Null ? DBNull.Value : value.ToObject(types[i]);
                }
                dataTable.Rows.Add(dr);
                count++;
            }
            dataTable.EndLoadData();
            return count;
        }

        private static Type TypeOf(string name)
        {
            switch (name)
            {
                case "int64": return typeof(long);
                case "double": return typeof(double);
                case "decimal": return typeof(decimal);
                case "boolean": return typeof(bool);
                case "datetime": return typeof(DateTime);
                default: return typeof(string);
            }
        }
    }
}
