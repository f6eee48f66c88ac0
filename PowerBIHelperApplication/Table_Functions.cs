using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Microsoft.AnalysisServices.AdomdClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Power_BI_Helper_Application
{
    /// <summary>
    /// Defines the shared tables and fills them from a report's Layout and from the model.
    /// </summary>
    public static class Table_Functions
    {
        #region Table definitions

        private static void AddColumns(DataTable dt, Type type, params string[] names)
        {
            foreach (string name in names)
            {
                dt.Columns.Add(new DataColumn(name, type));
            }
        }

        /// <summary>
        /// The rows as a view of a copy of their table, which gives the columns even when no row
        /// is left; used for filtered grids in place of AsDataView, which Mono does not support.
        /// </summary>
        public static DataView ToView(this IEnumerable<DataRow> rows, DataTable table)
        {
            DataTable copy = table.Clone();
            foreach (DataRow row in rows)
                copy.ImportRow(row);
            return copy.DefaultView;
        }

        /// <summary>
        /// PageIndex is the page's position in the Layout; visuals and used fields refer to it.
        /// </summary>
        public static void DefinePagesTable(ref DataTable pages)
        {
            pages = new DataTable();
            AddColumns(pages, typeof(int), "PageIndex");
            AddColumns(pages, typeof(string), "ID", "Name", "DisplayName");
            AddColumns(pages, typeof(int), "Ordinal", "Visuals");
            AddColumns(pages, typeof(string), "Filters", "Config");
        }

        /// <summary>
        /// VisualIndex is the visual's position within its page, so a visual is known by the pair
        /// (PageIndex, VisualIndex).
        /// </summary>
        public static void DefineVisualsTable(ref DataTable visuals)
        {
            visuals = new DataTable();
            AddColumns(visuals, typeof(int), "VisualIndex", "PageIndex");
            AddColumns(visuals, typeof(string), "Visual Type", "Title");
            AddColumns(visuals, typeof(double), "x", "y", "width", "height");
            AddColumns(visuals, typeof(string), "Config", "Filters", "Query", "DataTransforms");
        }

        /// <summary>
        /// A bookmark inside a group carries the group's display name in Group; Page is the display
        /// name of the page the bookmark opens.
        /// </summary>
        public static void DefineBookmarksTable(ref DataTable bookmarks)
        {
            bookmarks = new DataTable();
            AddColumns(bookmarks, typeof(string), "Name", "DisplayName", "Group", "Page", "ExplorationState", "Options");
        }

        public static void DefineRLMeasuresTable(ref DataTable measures)
        {
            measures = new DataTable();
            AddColumns(measures, typeof(string), "Table Name", "Measure Name", "Measure Expression");
        }

        /// <summary>
        /// One row for each field of each visual. Type is Column or Measure, Aggregation the
        /// function applied to a column (Sum, Avg ...) or empty, and Expression the field's name in
        /// the visual's query, such as "Sum(Sales.Amount)".
        /// </summary>
        public static void DefineUsedColumnTable()
        {
            DataTable dt = new DataTable();
            AddColumns(dt, typeof(int), "PageIndex", "VisualIndex");
            AddColumns(dt, typeof(string), "Table Name", "Name", "Type", "Aggregation", "Expression");
            Shared_Objects.dtUsedColumns = dt;
        }

        /// <summary>
        /// Type is "Data Column", "Calculated Column" or "Measure".
        /// </summary>
        public static void DefineNotUsedColumnTable()
        {
            DataTable dt = new DataTable();
            AddColumns(dt, typeof(string), "Table Name", "Name", "Type");
            AddColumns(dt, typeof(bool), "Is Hidden");
            Shared_Objects.dtNotUsedColumns = dt;
        }

        public static void DefineUsedTablesTable()
        {
            DataTable dt = new DataTable();
            AddColumns(dt, typeof(string), "Table Name");
            Shared_Objects.dtUsedTables = dt;
        }

        public static void DefineNotUsedTablesTable()
        {
            DataTable dt = new DataTable();
            AddColumns(dt, typeof(string), "Table Name");
            AddColumns(dt, typeof(bool), "Is Hidden");
            Shared_Objects.dtNotUsedTables = dt;
        }

        public static void DefineTablesTable()
        {
            DataTable dt = new DataTable();
            AddColumns(dt, typeof(string), "Name", "Description");
            AddColumns(dt, typeof(bool), "Is Hidden");
            AddColumns(dt, typeof(string), "Storage Mode", "Source");
            Shared_Objects.dtTables = dt;
        }

        /// <summary>
        /// Type is "Calculated Column" or "Data Column". "Table" repeats "Table Name" because the
        /// text dependency tree (GetExpressionTreeText) reads the owner table under that name.
        /// </summary>
        public static void DefineColumnTable()
        {
            DataTable dt = new DataTable();
            AddColumns(dt, typeof(string), "Name", "Table Name", "Type", "Data Type");
            AddColumns(dt, typeof(bool), "Is Hidden");
            AddColumns(dt, typeof(string), "Description", "Expression", "Table");
            Shared_Objects.dtColumns = dt;
        }

        public static void DefineRelationshipsTable()
        {
            DataTable dt = new DataTable();
            AddColumns(dt, typeof(string), "Name", "FromTable", "FromColumn", "FromCardinality", "ToTable", "ToColumn", "ToCardinality", "CrossFilteringBehavior");
            AddColumns(dt, typeof(bool), "IsActive", "IsRemoved");
            AddColumns(dt, typeof(string), "JoinOnDateBehavior");
            AddColumns(dt, typeof(bool), "RelyOnReferentialIntegrity");
            AddColumns(dt, typeof(string), "SecurityFilteringBehavior", "State", "Type");
            Shared_Objects.dtRelationships = dt;
        }

        /// <summary>
        /// Empties the model's tables (tables, columns, relationships) before another model is
        /// read.
        /// </summary>
        public static void DefineAllTables()
        {
            DefineTablesTable();
            DefineColumnTable();
            DefineRelationshipsTable();
        }

        #endregion

        #region DMV catalogue

        private static readonly string[,] DMVs =
        {
            { "DBSCHEMA_CATALOGS", "Databases (models) on the server, with their descriptions and last change dates." },
            { "DISCOVER_CALC_DEPENDENCY", "Which tables, columns and measures each measure, calculated column, calculated table and relationship depends on." },
            { "DISCOVER_STORAGE_TABLES", "Storage tables of the model, one for each table and each column's hierarchy, with their row counts." },
            { "DISCOVER_STORAGE_TABLE_COLUMNS", "Columns of the storage tables with data types, encodings and dictionary sizes in bytes." },
            { "DISCOVER_STORAGE_TABLE_COLUMN_SEGMENTS", "Segments of each stored column with their record counts and used sizes." },
            { "TMSCHEMA_ANNOTATIONS", "Annotations (name and value) attached to model objects." },
            { "TMSCHEMA_CALCULATION_GROUPS", "Calculation groups of the model and the tables that hold them." },
            { "TMSCHEMA_CALCULATION_ITEMS", "Items of the calculation groups with their DAX expressions and order." },
            { "TMSCHEMA_COLUMNS", "Columns of all tables: data type, kind (data, calculated, row number), expression, visibility, format." },
            { "TMSCHEMA_CULTURES", "Cultures (languages) defined for translations in the model." },
            { "TMSCHEMA_DATA_SOURCES", "Data sources of the model with their connection strings." },
            { "TMSCHEMA_EXPRESSIONS", "Shared expressions and parameters (M queries) of the model." },
            { "TMSCHEMA_HIERARCHIES", "User hierarchies of the tables." },
            { "TMSCHEMA_KPIS", "KPIs defined on measures, with their target and status expressions." },
            { "TMSCHEMA_LEVELS", "Levels of the hierarchies and the column behind each level." },
            { "TMSCHEMA_MEASURES", "Measures of all tables with their DAX expressions, format strings and folders." },
            { "TMSCHEMA_MODEL", "The model itself: name, culture, default mode and last change." },
            { "TMSCHEMA_PARTITIONS", "Partitions of the tables with their mode, source type and query definition (M or DAX)." },
            { "TMSCHEMA_PERSPECTIVES", "Perspectives of the model." },
            { "TMSCHEMA_RELATIONSHIPS", "Relationships between tables: columns, cardinality, filter direction and whether active." },
            { "TMSCHEMA_ROLE_MEMBERSHIPS", "Members assigned to each security role." },
            { "TMSCHEMA_ROLES", "Security roles of the model with their permissions." },
            { "TMSCHEMA_TABLE_PERMISSIONS", "Row-level security filters that each role puts on tables." },
            { "TMSCHEMA_TABLES", "Tables of the model with descriptions, visibility and data category." },
            { "TMSCHEMA_VARIATIONS", "Variations of columns, such as the automatic date hierarchies." }
        };

        /// <summary>
        /// Fills Shared_Objects.dtDMVs with the name and a description of every schema rowset that
        /// the DMV tab offers.
        /// </summary>
        public static void FillDMVTable()
        {
            DataTable dt = new DataTable();
            AddColumns(dt, typeof(string), "Name", "Description");
            for (int i = 0; i < DMVs.GetLength(0); i++)
            {
                dt.Rows.Add(DMVs[i, 0], DMVs[i, 1]);
            }
            Shared_Objects.dtDMVs = dt;
        }

        #endregion

        #region Report layout

        /// <summary>
        /// Reads a value that the Layout stores as a JSON text (or, in some files, as an object).
        /// Returns null when there is none or it cannot be read.
        /// </summary>
        private static JObject ParseJsonString(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
                return null;
            if (token is JObject)
                return (JObject)token;
            try
            {
                return JObject.Parse(token.ToString());
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static string Text(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
                return string.Empty;
            if (token.Type == JTokenType.String)
                return (string)token;
            return token.ToString(Formatting.None);
        }

        private static double Number(JToken token)
        {
            if (token == null || (token.Type != JTokenType.Integer && token.Type != JTokenType.Float))
                return 0;
            return (double)token;
        }

        /// <summary>
        /// Names of the aggregation functions, indexed by the Function number of a query's
        /// Aggregation (Sum = 0 ... Variance = 8).
        /// </summary>
        private static readonly string[] AggregationNames = { "Sum", "Avg", "Count", "Min", "Max", "CountNonNull", "Median", "StandardDeviation", "Variance" };

        private static string AggregationName(JToken function)
        {
            if (function == null)
                return string.Empty;
            int n;
            if (int.TryParse(function.ToString(), out n) && n >= 0 && n < AggregationNames.Length)
                return AggregationNames[n];
            return function.ToString();
        }

        /// <summary>
        /// Table of a field expression: a SourceRef names either the table itself (Entity) or an
        /// alias from the query's From list (Source).
        /// </summary>
        private static string EntityOf(JToken expression, Dictionary<string, string> aliases)
        {
            JToken sourceRef = expression?["SourceRef"];
            if (sourceRef == null)
                return string.Empty;
            if (sourceRef["Entity"] != null)
                return Text(sourceRef["Entity"]);
            string alias = Text(sourceRef["Source"]);
            string entity;
            return aliases.TryGetValue(alias, out entity) ? entity : alias;
        }

        /// <summary>
        /// Reads one item of a query's Select list: a Column, a Measure, an Aggregation of a column
        /// or a hierarchy level. Returns false for anything else.
        /// </summary>
        private static bool ReadSelectItem(JToken item, Dictionary<string, string> aliases, out string table, out string name, out string type, out string aggregation)
        {
            table = name = type = aggregation = string.Empty;
            JToken field = item;
            if (item["Aggregation"] != null)
            {
                aggregation = AggregationName(item["Aggregation"]["Function"]);
                field = item["Aggregation"]["Expression"];
                if (field == null)
                    return false;
            }

            JToken source;
            if (field["Column"] != null)
            {
                type = "Column";
                name = Text(field["Column"]["Property"]);
                source = field["Column"]["Expression"];
            }
            else if (field["Measure"] != null)
            {
                type = "Measure";
                name = Text(field["Measure"]["Property"]);
                source = field["Measure"]["Expression"];
            }
            else if (field["HierarchyLevel"] != null)
            {
                // A level of the automatic date hierarchy stands for the date column it varies;
                // a level of a user hierarchy is taken to be the column of the same name.
                type = "Column";
                JToken hierarchy = field["HierarchyLevel"].SelectToken("Expression.Hierarchy.Expression");
                JToken variation = hierarchy?["PropertyVariationSource"];
                if (variation != null)
                {
                    name = Text(variation["Property"]);
                    source = variation["Expression"];
                }
                else
                {
                    name = Text(field["HierarchyLevel"]["Level"]);
                    source = hierarchy;
                }
            }
            else
            {
                return false;
            }
            table = EntityOf(source, aliases);
            return name != string.Empty && table != string.Empty;
        }

        /// <summary>
        /// Fills pages and visuals from the Layout's sections. Unless compare is true, the fields
        /// and tables that the visuals use also go into Shared_Objects.dtUsedColumns and
        /// dtUsedTables, which must have been defined.
        /// </summary>
        public static void AddRowToPagesTable(JObject layout, ref DataTable pages, ref DataTable visuals, bool compare)
        {
            JArray sections = layout["sections"] as JArray;
            if (sections == null)
                return;

            HashSet<string> usedTables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (!compare)
            {
                foreach (DataRow r in Shared_Objects.dtUsedTables.Rows)
                    usedTables.Add(r["Table Name"].ToString());
            }

            for (int pageIndex = 0; pageIndex < sections.Count; pageIndex++)
            {
                JToken section = sections[pageIndex];
                JArray containers = section["visualContainers"] as JArray ?? new JArray();

                DataRow page = pages.NewRow();
                page["PageIndex"] = pageIndex;
                page["ID"] = Text(section["id"]);
                page["Name"] = Text(section["name"]);
                page["DisplayName"] = Text(section["displayName"]);
                page["Ordinal"] = section["ordinal"] != null && section["ordinal"].Type == JTokenType.Integer ? (int)section["ordinal"] : pageIndex;
                page["Visuals"] = containers.Count;
                page["Filters"] = Text(section["filters"]);
                page["Config"] = Text(section["config"]);
                pages.Rows.Add(page);

                for (int visualIndex = 0; visualIndex < containers.Count; visualIndex++)
                {
                    JToken container = containers[visualIndex];
                    JObject config = ParseJsonString(container["config"]);
                    JObject singleVisual = config?["singleVisual"] as JObject;

                    DataRow visual = visuals.NewRow();
                    visual["VisualIndex"] = visualIndex;
                    visual["PageIndex"] = pageIndex;
                    string title = Text(singleVisual?.SelectToken("vcObjects.title[0].properties.text.expr.Literal.Value"));
                    // A literal in a visual's objects is a DAX-style string: 'It''s' means It's.
                    if (title.Length >= 2 && title.StartsWith("'") && title.EndsWith("'"))
                        title = title.Substring(1, title.Length - 2).Replace("''", "'");
                    if (singleVisual != null)
                    {
                        visual["Visual Type"] = Text(singleVisual["visualType"]);
                    }
                    else if (config?["singleVisualGroup"] != null)
                    {
                        visual["Visual Type"] = "Group";
                        title = Text(config["singleVisualGroup"]["displayName"]);
                    }
                    else
                    {
                        visual["Visual Type"] = string.Empty;
                    }
                    visual["Title"] = title;
                    visual["x"] = Number(container["x"]);
                    visual["y"] = Number(container["y"]);
                    visual["width"] = Number(container["width"]);
                    visual["height"] = Number(container["height"]);
                    visual["Config"] = Text(container["config"]);
                    visual["Filters"] = Text(container["filters"]);
                    visual["Query"] = Text(container["query"]);
                    visual["DataTransforms"] = Text(container["dataTransforms"]);
                    visuals.Rows.Add(visual);

                    if (compare || singleVisual == null)
                        continue;
                    AddUsedFields(singleVisual["prototypeQuery"], pageIndex, visualIndex, usedTables);
                }
            }
        }

        /// <summary>
        /// Adds a row to dtUsedColumns for each field the query selects, and each table it reads
        /// from, or whose field it selects, to dtUsedTables once.
        /// </summary>
        private static void AddUsedFields(JToken query, int pageIndex, int visualIndex, HashSet<string> usedTables)
        {
            if (query == null)
                return;
            Dictionary<string, string> aliases = new Dictionary<string, string>();
            List<string> tables = new List<string>();
            foreach (JToken from in query["From"] as JArray ?? new JArray())
            {
                string entity = Text(from["Entity"]);
                aliases[Text(from["Name"])] = entity;
                tables.Add(entity);
            }

            foreach (JToken item in query["Select"] as JArray ?? new JArray())
            {
                string table, name, type, aggregation;
                if (!ReadSelectItem(item, aliases, out table, out name, out type, out aggregation))
                    continue;
                DataRow row = Shared_Objects.dtUsedColumns.NewRow();
                row["PageIndex"] = pageIndex;
                row["VisualIndex"] = visualIndex;
                row["Table Name"] = table;
                row["Name"] = name;
                row["Type"] = type;
                row["Aggregation"] = aggregation;
                row["Expression"] = item["Name"] != null ? Text(item["Name"]) : table + "." + name;
                Shared_Objects.dtUsedColumns.Rows.Add(row);
                tables.Add(table);
            }

            foreach (string table in tables)
            {
                if (table != string.Empty && usedTables.Add(table))
                    Shared_Objects.dtUsedTables.Rows.Add(table);
            }
        }

        /// <summary>
        /// Fills bookmarks from the "bookmarks" list in the Layout's config text. A group lists no
        /// row of its own; its children are listed with the group's display name.
        /// </summary>
        public static void AddRowToBookmarks(JObject layout, ref DataTable bookmarks)
        {
            JObject config = ParseJsonString(layout["config"]);
            JArray list = config?["bookmarks"] as JArray;
            if (list == null)
                return;

            Dictionary<string, string> pageNames = new Dictionary<string, string>();
            foreach (JToken section in layout["sections"] as JArray ?? new JArray())
            {
                pageNames[Text(section["name"])] = Text(section["displayName"]);
            }

            foreach (JToken bookmark in list)
            {
                JArray children = bookmark["children"] as JArray;
                if (children == null)
                {
                    AddBookmark(bookmarks, bookmark, string.Empty, pageNames);
                }
                else
                {
                    foreach (JToken child in children)
                        AddBookmark(bookmarks, child, Text(bookmark["displayName"]), pageNames);
                }
            }
        }

        private static void AddBookmark(DataTable bookmarks, JToken bookmark, string group, Dictionary<string, string> pageNames)
        {
            string section = Text(bookmark.SelectToken("explorationState.activeSection"));
            string page;
            DataRow row = bookmarks.NewRow();
            row["Name"] = Text(bookmark["name"]);
            row["DisplayName"] = Text(bookmark["displayName"]);
            row["Group"] = group;
            row["Page"] = pageNames.TryGetValue(section, out page) ? page : section;
            row["ExplorationState"] = Text(bookmark["explorationState"]);
            row["Options"] = Text(bookmark["options"]);
            bookmarks.Rows.Add(row);
        }

        #endregion

        #region Not used fields and tables

        private static string Key(object table, object name)
        {
            return (table + "\u0001" + name).ToLowerInvariant();
        }

        /// <summary>
        /// Keys (table and name) of the fields that some visual uses.
        /// </summary>
        private static HashSet<string> UsedFieldKeys()
        {
            HashSet<string> keys = new HashSet<string>();
            foreach (DataRow r in Shared_Objects.dtUsedColumns.Rows)
                keys.Add(Key(r["Table Name"], r["Name"]));
            return keys;
        }

        /// <summary>
        /// Lists every column of the connected model (Shared_Objects.dtColumns) that no visual uses
        /// in dtNotUsedColumns, replacing what was there. With no model connected dtColumns has no
        /// rows and the list stays empty.
        /// </summary>
        public static void FindNotUsedColumns()
        {
            if (Shared_Objects.dtNotUsedColumns.Columns.Count == 0)
                DefineNotUsedColumnTable();
            Shared_Objects.dtNotUsedColumns.Rows.Clear();

            HashSet<string> used = UsedFieldKeys();
            foreach (DataRow c in Shared_Objects.dtColumns.Rows)
            {
                if (used.Contains(Key(c["Table Name"], c["Name"])))
                    continue;
                Shared_Objects.dtNotUsedColumns.Rows.Add(c["Table Name"], c["Name"], c["Type"], c["Is Hidden"]);
            }
        }

        /// <summary>
        /// Connection string for the model's ADOMD queries: the local engine of Power BI Desktop at
        /// the port, or the XMLA endpoint with the model's name as catalog.
        /// </summary>
        private static string ModelConnectionString(string port, string DBName, string xmlaEndpoint, string modelName, bool isXMLA)
        {
            if (isXMLA)
                return "DataSource=" + xmlaEndpoint + (string.IsNullOrEmpty(modelName) ? "" : ";Initial Catalog=" + modelName);
            return "DataSource=localhost:" + port + (string.IsNullOrEmpty(DBName) ? "" : ";Initial Catalog=" + DBName);
        }

        /// <summary>
        /// Keys (table and name) of the objects that some other object of the model references:
        /// measures, calculated columns and tables, relationships and row filters, as the model's
        /// DISCOVER_CALC_DEPENDENCY rowset tells. A column's own attribute hierarchy does not count.
        /// </summary>
        private static HashSet<string> ReferencedKeys(string port, string DBName, string xmlaEndpoint, string modelName, bool isXMLA)
        {
            DataTable dependencies = new DataTable();
            AdomdConnection conn = new AdomdConnection(ModelConnectionString(port, DBName, xmlaEndpoint, modelName, isXMLA));
            conn.Open();
            try
            {
                AdomdCommand cmd = new AdomdCommand("select * from $system.discover_calc_dependency", conn);
                new AdomdDataAdapter(cmd).Fill(dependencies);
            }
            finally
            {
                conn.Close();
            }

            HashSet<string> keys = new HashSet<string>();
            foreach (DataRow r in dependencies.Rows)
            {
                if (string.Equals(r["object_type"].ToString(), "ATTRIBUTE_HIERARCHY", StringComparison.OrdinalIgnoreCase))
                    continue;
                keys.Add(Key(r["referenced_table"], r["referenced_object"]));
            }
            // Columns that join tables are needed by their relationships as well.
            foreach (DataRow r in Shared_Objects.dtRelationships.Rows)
            {
                keys.Add(Key(r["FromTable"], r["FromColumn"]));
                keys.Add(Key(r["ToTable"], r["ToColumn"]));
            }
            return keys;
        }

        /// <summary>
        /// Adds the model's measures (rows of dtMeasures, with Name and Table) that no visual uses
        /// to dtNotUsedColumns with the type "Measure". When "can be deleted" is chosen, a measure
        /// that another measure or calculation references is kept off the list; when "can be
        /// hidden" is chosen, only the visuals count.
        /// </summary>
        public static void AddMeasuresToNotUsedColumns(DataTable dtMeasures, string port, string DBName, string xmlaEndpoint, string modelName, bool isXMLA, RadioButton rbCanBeDeleted)
        {
            if (dtMeasures == null || !dtMeasures.Columns.Contains("Name") || !dtMeasures.Columns.Contains("Table"))
                return;

            HashSet<string> used = UsedFieldKeys();
            if (rbCanBeDeleted.Checked)
                used.UnionWith(ReferencedKeys(port, DBName, xmlaEndpoint, modelName, isXMLA));

            bool hasHidden = dtMeasures.Columns.Contains("Is Hidden");
            foreach (DataRow m in dtMeasures.Rows)
            {
                if (used.Contains(Key(m["Table"], m["Name"])))
                    continue;
                Shared_Objects.dtNotUsedColumns.Rows.Add(m["Table"], m["Name"], "Measure", hasHidden ? m["Is Hidden"] : DBNull.Value);
            }
        }

        /// <summary>
        /// Completes the not-used list over all tables of the model. When "can be deleted" is
        /// chosen, every column that a measure, calculated column or table, relationship or row
        /// filter references is taken off the list, since deleting it would break the model. When
        /// "can be hidden" is chosen the list stays as the visuals left it, since a hidden column
        /// can still be referenced.
        /// </summary>
        public static void DefineNotUsedColumnInAllTable(string port, string DBName, string xmlaEndpoint, string modelName, bool isXMLA, RadioButton rbCanBeDeleted)
        {
            if (!rbCanBeDeleted.Checked || Shared_Objects.dtNotUsedColumns.Rows.Count == 0)
                return;

            HashSet<string> referenced = ReferencedKeys(port, DBName, xmlaEndpoint, modelName, isXMLA);
            foreach (DataRow r in Shared_Objects.dtNotUsedColumns.Rows.Cast<DataRow>().ToList())
            {
                if (r["Type"].ToString() != "Measure" && referenced.Contains(Key(r["Table Name"], r["Name"])))
                    Shared_Objects.dtNotUsedColumns.Rows.Remove(r);
            }
        }

        /// <summary>
        /// Lists the model's tables (Shared_Objects.dtTables) that no visual uses in
        /// dtNotUsedTables, replacing what was there. With no model connected it stays empty.
        /// </summary>
        public static void FindNotUsedTables()
        {
            if (Shared_Objects.dtNotUsedTables.Columns.Count == 0)
                DefineNotUsedTablesTable();
            Shared_Objects.dtNotUsedTables.Rows.Clear();

            HashSet<string> used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow r in Shared_Objects.dtUsedTables.Rows)
                used.Add(r["Table Name"].ToString());
            foreach (DataRow t in Shared_Objects.dtTables.Rows)
            {
                if (!used.Contains(t["Name"].ToString()))
                    Shared_Objects.dtNotUsedTables.Rows.Add(t["Name"], t["Is Hidden"]);
            }
        }

        #endregion
    }
}
