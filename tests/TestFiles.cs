/*
 * Builds the .pbix zip files the tests open and runs helper server processes for them. Layout
 * assembles pages through Page, and each page holds visuals from Visual, whose Select entries are
 * the query fragments that Column, Measure and Sum return. Pbix then writes that layout, the fixed
 * SectionM query wrapped by DataMashup, and any model or connections text as entries of one zip.
 * StandIn launches a python3 script from the stubs folder, reads the port the script prints on its
 * first output line, and ends the process when disposed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PowerBIHelper.Tests
{
    /// <summary>
    /// Writes the .pbix files the tests open: a report layout (UTF-16 JSON), its M queries
    /// (DataMashup: an 8-byte header, then a zip holding Formulas/Section1.m), and optionally a
    /// model (DataModelSchema, UTF-16 TMSL) or a live connection (Connections).
    /// </summary>
    public static class TestFiles
    {
        /// <summary>
        /// Every Pbix call writes into this folder, so two files given the same name replace each
        /// other.
        /// </summary>
        public static string Folder = Path.Combine(Path.GetTempPath(), "pbihelper-tests");

        /// <summary>
        /// This text goes into the DataMashup entry of every .pbix built here, whatever model is
        /// passed.
        /// </summary>
        public const string SectionM = "section Section1;\r\nshared Sales = let Source = Csv.Document(File.Contents(\"sales.csv\")) in Source;\r\n";

        /// <summary>
        /// Each select is a JSON fragment like the ones Column returns. The From entry names its
        /// source 's', which is the alias every fragment's SourceRef points to.
        /// </summary>
        static string Visual(string type, string title, string from, params string[] selects)
        {
            // The title becomes a literal wrapped in single quotes: a title of Total gives the
            // Value text 'Total', quotes included.
            var config = new JObject
            {
                ["singleVisual"] = new JObject
                {
                    ["visualType"] = type,
                    ["prototypeQuery"] = new JObject
                    {
                        ["From"] = new JArray(new JObject { ["Name"] = "s", ["Entity"] = from }),
                        ["Select"] = new JArray(Array.ConvertAll(selects, s => (object)JObject.Parse(s)))
                    },
                    ["vcObjects"] = JObject.Parse("{'title':[{'properties':{'text':{'expr':{'Literal':{'Value':\"'" + title + "'\"}}}}}]}")
                }
            };
            // config is stored as a JSON string inside the visual object rather than as a nested
            // object, and so are filters, query and dataTransforms. Every visual gets the same
            // position and size.
            return new JObject { ["x"] = 10, ["y"] = 20, ["width"] = 300, ["height"] = 200, ["config"] = config.ToString(Formatting.None), ["filters"] = "[]", ["query"] = "{}", ["dataTransforms"] = "{}" }.ToString();
        }

        public static string Column(string table, string column)
        {
            // The fragment is single-quoted JSON, which JObject.Parse in Visual accepts. Property
            // holds only the column while Name joins table and column, so Column("Sales", "Date")
            // is named Sales.Date.
            return "{'Column':{'Expression':{'SourceRef':{'Source':'s'}},'Property':'" + column + "'},'Name':'" + table + "." + column + "'}";
        }

        public static string Measure(string table, string measure)
        {
            return "{'Measure':{'Expression':{'SourceRef':{'Source':'s'}},'Property':'" + measure + "'},'Name':'" + table + "." + measure + "'}";
        }

        public static string Sum(string table, string column)
        {
            // For Sum("Sales", "Amount") this wraps the column in an Aggregation and names it
            // Sum(Sales.Amount).
            return "{'Aggregation':{'Expression':{'Column':{'Expression':{'SourceRef':{'Source':'s'}},'Property':'" + column + "'}},'Function':0},'Name':'Sum(" + table + "." + column + ")'}";
        }

        /// <summary>The layout of a report with two pages, a bookmark group and report-level measures.</summary>
        public static string Layout(string secondPage = "Details", bool withMeasures = true)
        {
            // The second bookmark is a group: it holds the children b2 and b3 and has no
            // explorationState of its own.
            var config = new JObject
            {
                ["bookmarks"] = JArray.Parse("[{'name':'b1','displayName':'Overview','explorationState':{},'options':{}}," +
                    "{'name':'g1','displayName':'Group A','children':[{'name':'b2','displayName':'Top','explorationState':{},'options':{}},{'name':'b3','displayName':'Bottom','explorationState':{},'options':{}}]}]")
            };
            // When withMeasures is false, the config holds only bookmarks.
            if (withMeasures)
                config["modelExtensions"] = JArray.Parse("[{'entities':[{'name':'Sales','measures':[{'name':'Report Margin','expression':'[Total] - 1'}]}]}]");
            // Page names come from the ordinals (ReportSection0, ReportSection1), so secondPage
            // changes only the display name of the second page. The first page holds two visuals
            // and the second holds one.
            var layout = new JObject
            {
                ["config"] = config.ToString(Formatting.None),
                ["sections"] = new JArray(
                    Page("Overview", 0, Visual("columnChart", "Amount by product", "Sales", Sum("Sales", "Amount"), Column("Product", "Name")), Visual("card", "Total", "Sales", Measure("Sales", "Total"))),
                    Page(secondPage, 1, Visual("tableEx", "Sales list", "Sales", Column("Sales", "Date"), Column("Sales", "Amount"))))
            };
            return layout.ToString();
        }

        static JObject Page(string name, int ordinal, params string[] visuals)
        {
            // filters and config are strings, like the visual's own, and each visual string is
            // parsed back into an object for visualContainers.
            return new JObject
            {
                ["name"] = "ReportSection" + ordinal, ["displayName"] = name, ["ordinal"] = ordinal,
                ["filters"] = "[]", ["config"] = "{}",
                ["visualContainers"] = new JArray(Array.ConvertAll(visuals, v => (object)JObject.Parse(v)))
            };
        }

        /// <summary>
        /// The model of the tests: Sales and Product with a calculated column, a calculated table,
        /// measures that reference each other, a role, an inactive and a both-direction
        /// relationship, and a partition sourced from a shared expression.
        /// </summary>
        public static string Model()
        {
            // In this verbatim string a backslash followed by two double quotes becomes a
            // backslash and one quote, which the JSON parser then reads as an escaped quote inside
            // a single-quoted value.
            return @"{'name':'SalesModel','compatibilityLevel':1550,'model':{
'tables':[
 {'name':'Sales','columns':[{'name':'Date','dataType':'dateTime'},{'name':'ProductKey','dataType':'int64'},{'name':'Amount','dataType':'double'},{'name':'Cost','dataType':'double','description':'unit cost'},
   {'name':'Margin','dataType':'double','type':'calculated','expression':'Sales[Amount] - Sales[Cost]'}],
  'measures':[{'name':'Total','expression':'SUM(Sales[Amount])'},{'name':'Total Margin','expression':'sum(Sales[Margin]) / [Total]','description':'margin share'}],
  'partitions':[{'name':'Sales','mode':'import','source':{'type':'m','expression':'SalesQuery'}}],
  'rows':[['2024-01-01',1,10.5,4.0,6.5],['2024-01-02',2,20.0,9.0,11.0],['2024-01-03',1,5.0,2.0,3.0]]},
 {'name':'Product','columns':[{'name':'ProductKey','dataType':'int64'},{'name':'Name','dataType':'string'},{'name':'Colour','dataType':'string'}],
  'partitions':[{'name':'Product','mode':'import','source':{'type':'m','expression':'let Source = #table({\""ProductKey\""},{{1}}) in Source'}}],
  'rows':[[1,'Bike','Red'],[2,'Helmet','Blue']]},
 {'name':'Big Sales','columns':[{'name':'Amount','dataType':'double','type':'calculatedTableColumn'}],
  'partitions':[{'name':'Big Sales','mode':'import','source':{'type':'calculated','expression':'filter(Sales, Sales[Amount] > 8)'}}]}],
'relationships':[{'name':'r1','fromTable':'Sales','fromColumn':'ProductKey','toTable':'Product','toColumn':'ProductKey','crossFilteringBehavior':'bothDirections'},
 {'name':'r2','fromTable':'Big Sales','fromColumn':'Amount','toTable':'Sales','toColumn':'Amount','isActive':false}],
'roles':[{'name':'Reader','tablePermissions':[{'name':'Product','filterExpression':'Product[Colour] = \""Red\""'}]}],
'expressions':[{'name':'SalesQuery','kind':'m','expression':'let Source = Csv.Document(File.Contents(\""sales.csv\"")) in Source'}]}}";
        }

        /// <summary>Writes a .pbix and returns its full path.</summary>
        public static string Pbix(string name, string layout = null, string model = null, string connections = null)
        {
            Directory.CreateDirectory(Folder);
            string path = Path.Combine(Folder, name);
            // The old file has to be removed first because ZipFile.Open in Create mode does not
            // accept an existing file. File.Delete raises no error when the file is missing.
            File.Delete(path);
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // A null layout falls back to Layout() with its default arguments.
                Entry(zip, "Report/Layout", Encoding.Unicode.GetBytes(layout ?? Layout()));
                Entry(zip, "DataMashup", DataMashup(SectionM));
                // The model passes through JObject.Parse and back, so the single-quoted JSON of
                // Model is stored with standard double quotes. Text that is not valid JSON throws
                // here.
                if (model != null) Entry(zip, "DataModelSchema", Encoding.Unicode.GetBytes(JObject.Parse(model).ToString()));
                // Unlike the other text entries, the connections text is written as UTF-8.
                if (connections != null) Entry(zip, "Connections", Encoding.UTF8.GetBytes(connections));
            }
            return path;
        }

        static void Entry(ZipArchive zip, string name, byte[] data)
        {
            using (Stream s = zip.CreateEntry(name).Open()) s.Write(data, 0, data.Length);
        }

        static byte[] DataMashup(string section)
        {
            var inner = new MemoryStream();
            // leaveOpen is true so that the memory stream stays usable after the inner archive is
            // disposed. The archive writes its central directory only on disposal, so reading the
            // stream before then would give an incomplete zip.
            using (var zip = new ZipArchive(inner, ZipArchiveMode.Create, true))
                Entry(zip, "Formulas/Section1.m", Encoding.UTF8.GetBytes(section));
            byte[] package = inner.ToArray();
            var all = new MemoryStream();
            all.Write(BitConverter.GetBytes(0), 0, 4);
            // The package's byte count is written as a 4-byte integer in the machine's byte order:
            // a 300-byte zip puts 300 right after the first four bytes.
            all.Write(BitConverter.GetBytes(package.Length), 0, 4);
            all.Write(package, 0, package.Length);
            return all.ToArray();
        }
    }

    /// <summary>
    /// A stand-in server of stubs/ started by a test: it prints its port first; disposing stops it.
    /// </summary>
    public class StandIn : IDisposable
    {
        /// <summary>
        /// The path goes four directories up from the folder holding the test assembly, then into
        /// stubs.
        /// </summary>
        public static readonly string Stubs = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(StandIn).Assembly.Location), "..", "..", "..", "..", "stubs"));
        readonly Process process;
        public readonly int Port;

        public StandIn(string script, params string[] args)
        {
            // Each argument is wrapped in double quotes. Only stdout is redirected, so that the
            // port line can be read from it.
            var info = new ProcessStartInfo("python3", "\"" + Path.Combine(Stubs, script) + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = false
            };
            process = Process.Start(info);
            // This blocks until the script prints its first line. That line must hold just the
            // port number, apart from surrounding whitespace, or int.Parse throws.
            Port = int.Parse(process.StandardOutput.ReadLine().Trim());
        }

        public void Dispose()
        {
            // SIGTERM, so that the Desktop stand-in removes its workspace folder.
            if (!process.HasExited) Process.Start("kill", "-TERM " + process.Id).WaitForExit();
            // The process gets five seconds to exit after the TERM signal before it is killed
            // outright.
            if (!process.WaitForExit(5000)) process.Kill();
        }
    }
}
