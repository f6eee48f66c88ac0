/*
 * Builds the measure dependency tree shown in tvwMeasureDependency and loads the table list for
 * the grids. GetExpressionTree and GetColumnExpressionTree scan a DAX expression for bracketed
 * references and resolve each one against the live tabular model. They try measures first and try
 * columns only when no measure matched, then recurse into measures and calculated columns so the
 * tree grows depth-first. GetExpressionTreeText does the same against the in-memory dtMeasures and
 * dtColumns tables. RefreshTables fills dtTables from the server's model, taking source text from
 * shared expressions found through two DMV queries when it can, and FilterTables narrows that grid
 * after a refresh.
 */
using Microsoft.AnalysisServices.Tabular;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Power_BI_Helper_Application
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Adds one child node under tn for each reference in the measure's expression that
        /// resolves to a measure or column, recursing into measures and calculated columns so their
        /// own references appear beneath them. A null tn starts a new tree: the view is cleared and
        /// a root node for m is created. No set of visited nodes is kept, so a measure reached
        /// along two paths is expanded under each of them.
        /// </summary>
        private void GetExpressionTree(Measure m, TreeNode tn)
        {
            // The table group matches a quoted name up to its closing quote, a bare word or a single
            // dot, and the field group runs up to the first closing bracket. For 'Sales'[Amount] the
            // table is 'Sales' and the field is Amount; for [Total] the table is empty.
            string pattern = @"(?<table>'[^']*'|\w*|\.)(\[)(?<field>((?!\]).)*)(\])";

            Regex rgx = new Regex(pattern);

            if (tn == null)
            {
                this.tvwMeasureDependency.Nodes.Clear();
                tn = this.tvwMeasureDependency.Nodes.Add("Measure: " + m.Name);
            }

            // Matches are handled left to right, so child nodes follow the order in which
            // references appear in the expression, and a reference written twice yields two
            // children.
            MatchCollection matches = rgx.Matches(m.Expression);

            //search Measures
            foreach (Match match in matches)
            {
                // Stripping the quotes turns 'Sales Table' into Sales Table, the form the model's
                // table indexer takes by name; an unqualified reference leaves an empty string
                // here.
                string strTable = match.Groups["table"].Value.Replace("'", "");
                // found is set once any measure matches, and that skips the column search below,
                // so a name used by both a measure and a column is shown only as a measure.
                bool found = false;
                if (strTable.Trim() == string.Empty)
                {
                    // An unqualified name is looked up in every non-hidden table, with exact,
                    // case-sensitive comparison; if several visible tables hold a measure with
                    // that name, each becomes a child, and measures in hidden tables are never
                    // matched.
                    foreach (Table t in m.Table.Model.Tables)
                    {
                        if (!t.IsHidden)
                        {
                            foreach (Measure measure in t.Measures)
                            {
                                if (measure.Name == match.Groups["field"].Value)
                                {
                                    found = true;
                                    // The child is added before recursing, so the referenced
                                    // measure's own dependencies hang beneath it.
                                    TreeNode childNode = tn.Nodes.Add("Measure: " + match.Groups["field"].Value);
                                    GetExpressionTree(measure, childNode);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A dot before the bracket leaves strTable as ".", which is neither empty nor
                    // a table name, so such a reference adds no node in either the measure or the
                    // column search.
                    if (strTable != ".")
                    {
                        // A qualified reference searches only the named table, which must exist in
                        // the model for the indexer to find it.
                        foreach (Measure measure in m.Table.Model.Tables[strTable].Measures)
                        {
                            if (measure.Name == match.Groups["field"].Value)
                            {
                                found = true;
                                TreeNode childNode = tn.Nodes.Add("Measure: " + match.Groups["field"].Value);
                                GetExpressionTree(measure, childNode);
                            }
                        }
                    }
                }
                if (!found)
                {
                    if (strTable.Trim() == string.Empty)
                    {
                        // The column search mirrors the measure search: an unqualified [Amount]
                        // yields one node for every visible table that has an Amount column.
                        foreach (Table t in m.Table.Model.Tables)
                        {
                            if (!t.IsHidden)
                            {
                                foreach (Column col in t.Columns)
                                {
                                    if (col.Name == match.Groups["field"].Value)
                                    {
                                        // The exact type test means only CalculatedColumn
                                        // instances are expanded through GetColumnExpressionTree;
                                        // any other column becomes a leaf whose single child names
                                        // its table.
                                        if (col.GetType() == typeof(CalculatedColumn))
                                        {
                                            TreeNode childNode = tn.Nodes.Add("Calculated Column: " + match.Groups["field"].Value);
                                            GetColumnExpressionTree((CalculatedColumn)col, childNode);
                                        }
                                        else
                                        {
                                            TreeNode childNode = tn.Nodes.Add("Column: " + match.Groups["field"].Value);
                                            // The table child is what tells apart same-named
                                            // columns that come from different tables.
                                            childNode.Nodes.Add("Table: " + col.Table.Name);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (strTable != ".")
                        {
                            foreach (Column col in m.Table.Model.Tables[strTable].Columns)
                            {
                                if (col.Name == match.Groups["field"].Value)
                                {
                                    if (col.GetType() == typeof(CalculatedColumn))
                                    {
                                        TreeNode childNode = tn.Nodes.Add("Calculated Column: " + match.Groups["field"].Value);
                                        GetColumnExpressionTree((CalculatedColumn)col, childNode);
                                    }
                                    else
                                    {
                                        TreeNode childNode = tn.Nodes.Add("Column: " + match.Groups["field"].Value);
                                        childNode.Nodes.Add("Table: " + col.Table.Name);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Text-based counterpart of GetExpressionTree. It resolves references against the rows of
        /// dtMeasures and Shared_Objects.dtColumns instead of the model objects, matching measures
        /// and columns by their names as strings. A calculated column is passed with its
        /// expression, which then stands for the measure's.
        /// </summary>
        private void GetExpressionTreeText(string name, TreeNode tn, string expression = null)
        {
            string pattern = @"(?<table>'[^']*'|\w*|\.)(\[)(?<field>((?!\]).)*)(\])";

            Regex rgx = new Regex(pattern);

            if (tn == null)
            {
                this.tvwMeasureDependency.Nodes.Clear();
                tn = this.tvwMeasureDependency.Nodes.Add("Measure: " + name);
            }

            // Without a given expression, First() requires a row in dtMeasures with that name.
            // With no such row it throws rather than returning an empty tree.
            expression = expression ?? dtMeasures.AsEnumerable().Where(x => x["Name"].ToString() == name).Select(x => x["Expression"].ToString()).First();
            // The pattern and the table and field handling below match GetExpressionTree; only the
            // lookups change to DataTable queries.
            MatchCollection matches = rgx.Matches(expression);

            //search Measures
            foreach (Match match in matches)
            {
                string strTable = match.Groups["table"].Value.Replace("'", "");
                bool found = false;
                if (strTable.Trim() == string.Empty)
                {
                    string mSearch = match.Groups["field"].Value;
                    // Unlike the model walk, measures are matched by name alone with no visibility
                    // filter, and one node is added however many rows share the name.
                    int measureCount = dtMeasures.AsEnumerable().Where(x => x["Name"].ToString() == mSearch).Count();
                    if (measureCount > 0)
                    {
                        found = true;
                        TreeNode childNode = tn.Nodes.Add("Measure: " + mSearch);
                        // No expression is passed, so the child's text is fetched by name only,
                        // from the first dtMeasures row with that name.
                        GetExpressionTreeText(mSearch, childNode);
                    }
                }
                else
                {
                    if (strTable != ".")
                    {
                        string mSearch = match.Groups["field"].Value;
                        // A qualified reference must match both the Table and the Name column of
                        // dtMeasures.
                        int measureCount = dtMeasures.AsEnumerable().Where(x => x["Table"].ToString() == strTable).Where(x => x["Name"].ToString() == mSearch).Count();
                        if (measureCount > 0)
                        {
                            found = true;
                            TreeNode childNode = tn.Nodes.Add("Measure: " + mSearch);
                            GetExpressionTreeText(mSearch, childNode);
                        }
                    }
                }
                if (!found)
                {
                    if (strTable.Trim() == string.Empty)
                    {
                        string colSearch = match.Groups["field"].Value;
                        // Several dtColumns rows with this name still yield a single node, built
                        // from the Type, Expression or table of the first matching row.
                        int columnCount = Shared_Objects.dtColumns.AsEnumerable().Where(x => x["Name"].ToString() == colSearch).Count();
                        if (columnCount > 0)
                        {
                            string colType = Shared_Objects.dtColumns.AsEnumerable().Where(x => x["Name"].ToString() == colSearch).Select(x => x["Type"].ToString()).First();
                            // Only the exact Type text "Calculated Column" leads to expansion, and
                            // the column's own expression is passed in so the recursive call skips
                            // the dtMeasures lookup.
                            if (colType == "Calculated Column")
                            {
                                string colExpression = Shared_Objects.dtColumns.AsEnumerable().Where(x => x["Name"].ToString() == colSearch).Select(x => x["Expression"].ToString()).First();
                                TreeNode childNode = tn.Nodes.Add("Calculated Column: " + colSearch);
                                GetExpressionTreeText(colSearch, childNode, colExpression);
                            }
                            else
                            {
                                string colTable = Shared_Objects.dtColumns.AsEnumerable().Where(x => x["Name"].ToString() == colSearch).Select(x => x["Table"].ToString()).First();
                                TreeNode childNode = tn.Nodes.Add("Column: " + colSearch);
                                childNode.Nodes.Add("Table: " + colTable);
                            }
                        }
                    }
                    else
                    {
                        if (strTable != ".")
                        {
                            string colSearch = match.Groups["field"].Value;
                            // Qualified column references filter on the Table Name column before
                            // comparing the name.
                            int columnCount = Shared_Objects.dtColumns.AsEnumerable().Where(x => x["Table Name"].ToString() == strTable).Where(x => x["Name"].ToString() == colSearch).Count();
                            if (columnCount > 0)
                            {
                                string colType = Shared_Objects.dtColumns.AsEnumerable().Where(x => x["Table Name"].ToString() == strTable).Where(x => x["Name"].ToString() == colSearch).Select(x => x["Type"].ToString()).First();
                                if (colType == "Calculated Column")
                                {
                                    string colExpression = Shared_Objects.dtColumns.AsEnumerable().Where(x => x["Table Name"].ToString() == strTable).Where(x => x["Name"].ToString() == colSearch).Select(x => x["Expression"].ToString()).First();
                                    TreeNode childNode = tn.Nodes.Add("Calculated Column: " + colSearch);
                                    GetExpressionTreeText(colSearch, childNode, colExpression);
                                }
                                else
                                {
                                    string colTable = Shared_Objects.dtColumns.AsEnumerable().Where(x => x["Table Name"].ToString() == strTable).Where(x => x["Name"].ToString() == colSearch).Select(x => x["Table Name"].ToString()).First();
                                    TreeNode childNode = tn.Nodes.Add("Column: " + colSearch);
                                    childNode.Nodes.Add("Table: " + colTable);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks a calculated column's expression the same way GetExpressionTree walks a measure,
        /// resolving against the model that owns the column. Measure references continue through
        /// GetExpressionTree and column references through this method, so the two recurse into
        /// each other. With a null tn a root node is added without clearing the view, so any tree
        /// already shown stays beside it.
        /// </summary>
        private void GetColumnExpressionTree(CalculatedColumn column, TreeNode tn)
        {
            string pattern = @"(?<table>'[^']*'|\w*|\.)(\[)(?<field>((?!\]).)*)(\])";

            Regex rgx = new Regex(pattern);

            if (tn == null)
            {
                tn = this.tvwMeasureDependency.Nodes.Add("Calculated Column: " + column.Name);
            }

            MatchCollection matches = rgx.Matches(column.Expression);

            //search Measures
            foreach (Match match in matches)
            {
                string strTable = match.Groups["table"].Value.Replace("'", "");
                bool found = false;
                if (strTable.Trim() == string.Empty)
                {
                    foreach (Table t in column.Table.Model.Tables)
                    {
                        if (!t.IsHidden)
                        {
                            foreach (Measure measure in t.Measures)
                            {
                                if (measure.Name == match.Groups["field"].Value)
                                {
                                    found = true;
                                    TreeNode childNode = tn.Nodes.Add("Measure: " + match.Groups["field"].Value);
                                    GetExpressionTree(measure, childNode);
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (strTable != ".")
                    {
                        foreach (Measure measure in column.Table.Model.Tables[strTable].Measures)
                        {
                            if (measure.Name == match.Groups["field"].Value)
                            {
                                found = true;
                                TreeNode childNode = tn.Nodes.Add("Measure: " + match.Groups["field"].Value);
                                GetExpressionTree(measure, childNode);
                            }
                        }
                    }
                }
                if (!found)
                {
                    if (strTable.Trim() == string.Empty)
                    {
                        foreach (Table t in column.Table.Model.Tables)
                        {
                            if (!t.IsHidden)
                            {
                                foreach (Column col in t.Columns)
                                {
                                    if (col.Name == match.Groups["field"].Value)
                                    {
                                        if (col.GetType() == typeof(CalculatedColumn))
                                        {
                                            TreeNode childNode = tn.Nodes.Add("Calculated Column: " + match.Groups["field"].Value);
                                            GetColumnExpressionTree((CalculatedColumn)col, childNode);
                                        }
                                        else
                                        {
                                            TreeNode childNode = tn.Nodes.Add("Column: " + match.Groups["field"].Value);
                                            childNode.Nodes.Add("Table: " + col.Table.Name);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (strTable != ".")
                        {
                            foreach (Column col in column.Table.Model.Tables[strTable].Columns)
                            {
                                if (col.Name == match.Groups["field"].Value)
                                {
                                    if (col.GetType() == typeof(CalculatedColumn))
                                    {
                                        TreeNode childNode = tn.Nodes.Add("Calculated Column: " + match.Groups["field"].Value);
                                        GetColumnExpressionTree((CalculatedColumn)col, childNode);
                                    }
                                    else
                                    {
                                        TreeNode childNode = tn.Nodes.Add("Column: " + match.Groups["field"].Value);
                                        childNode.Nodes.Add("Table: " + col.Table.Name);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reloads everything from the server before filtering, so the filter runs over current
        /// data; RefreshTables binds dgvTables to the full table, and FilterTables then replaces
        /// that binding with the filtered rows.
        /// </summary>
        private void btnTblSearch_Click(object sender, EventArgs e)
        {
            RefreshTables();
            FilterTables(this.txttblsearch.Text, this.chktblsearchdesc.Checked);           
        }
        private void FilterTables(string search, bool isDescription)
        {
            // Upper-casing both the search text and each cell makes the match case-insensitive; an
            // empty search matches every row, since every string contains the empty string.
            search = search.ToUpper();     
            string searchCol = "Name";
            if (isDescription)
                searchCol = "Description";
            // Only the column chosen by the checkbox is searched; ToString on a DBNull cell yields
            // an empty string, so such a row matches only an empty search.
            this.dgvTables.DataSource = Shared_Objects.dtTables.AsEnumerable().Where(x => x[searchCol].ToString().ToUpper().Contains(search)).ToView(Shared_Objects.dtTables);            
        }
        /// <summary>
        /// Maps partition names, not table names, to the ID of the shared expression each partition
        /// draws on; the filter ExpressionSourceID &gt; 0 keeps only partitions that have one. If
        /// two rows share a name, the later one wins because the indexer overwrites.
        /// </summary>
        private Dictionary<string, int> GetTableExpressionIdPairs()
        {
            Dictionary<string, int> tableExpressionIds = new Dictionary<string, int>();

            string query = "select [Name], [ExpressionSourceID] from $system.TMSCHEMA_Partitions where [ExpressionSourceID] > 0";
            DataTable dt = GetTableFromDB(query);
            foreach (DataRow dr in dt.Rows)
            {
                // The ID is parsed from its text form, so whatever numeric type the DMV returns
                // ends up as an int key.
                tableExpressionIds[dr.Field<string>("Name")] = int.Parse(dr["ExpressionSourceID"].ToString());
            }
            return tableExpressionIds;
        }

        private Dictionary<int, string> GetIdExpressionPairs()
        {
            Dictionary<int, string> expressionIds = new Dictionary<int, string>();

            // Loads every expression in the model keyed by ID; these are the lookup targets for
            // the IDs gathered by GetTableExpressionIdPairs.
            string query = "select [ID], [Expression] from $system.TMSCHEMA_Expressions";
            DataTable dt = GetTableFromDB(query);
            foreach (DataRow dr in dt.Rows)
            {
                expressionIds[int.Parse(dr["ID"].ToString())] = dr.Field<string>("Expression");
            }
            return expressionIds;
        }

        /// <summary>
        /// Joins the two DMV maps: a partition with ExpressionSourceID 7 and an expression row with
        /// ID 7 gives a result entry that maps the partition name directly to that expression text.
        /// Any failure, including an ID with no expression row, which throws on the dictionary
        /// lookup, discards the whole map and returns null; RefreshTables treats null as having no
        /// shared expressions and falls back to each partition's own source.
        /// </summary>
        private Dictionary<string, string> GetTableExpressionPairs()
        {
            try
            {
                Dictionary<string, string> tableExpressions = new Dictionary<string, string>();
                Dictionary<string, int> tableExpressionIds = GetTableExpressionIdPairs();
                Dictionary<int, string> expressionIds = GetIdExpressionPairs();
                foreach (string key in tableExpressionIds.Keys)
                {
                    tableExpressions[key] = expressionIds[tableExpressionIds[key]];
                }
                return tableExpressions;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Resets the three grids and refills the table list from the current server database. The
        /// grids are bound to the DataTables before any rows exist, and rows added to a bound
        /// DataTable show up in the grid without rebinding.
        /// </summary>
        private void RefreshTables()
        {
            try
            {

                Table_Functions.DefineTablesTable();                
                this.dgvTables.ReadOnly = true;
                this.dgvTables.DataSource = Shared_Objects.dtTables;
                // Setting the width by column name requires the table definition to include a Name
                // column by the time the grid is bound.
                this.dgvTables.Columns["Name"].Width = 200;

                Table_Functions.DefineColumnTable();
                this.dgvColumns.ReadOnly = true;
                this.dgvColumns.DataSource = Shared_Objects.dtColumns;
                this.dgvColumns.Columns["Name"].Width = 200;

                // A new DataTable is created on every refresh; GetExpressionTreeText reads its
                // Name, Table and Expression columns, so those names must stay as defined here.
                this.dtMeasures = new DataTable();
                DataColumn colName = new DataColumn("Name", Type.GetType("System.String"));
                dtMeasures.Columns.Add(colName);
                DataColumn colState = new DataColumn("State", Type.GetType("System.String"));
                dtMeasures.Columns.Add(colState);
                DataColumn colDataCategory = new DataColumn("Data Category", Type.GetType("System.String"));
                dtMeasures.Columns.Add(colDataCategory);
                DataColumn colDataType = new DataColumn("Data Type", Type.GetType("System.String"));
                dtMeasures.Columns.Add(colDataType);
                DataColumn colDescription = new DataColumn("Description", Type.GetType("System.String"));
                dtMeasures.Columns.Add(colDescription);
                DataColumn colDisplayFolder = new DataColumn("Display Folder", Type.GetType("System.String"));
                dtMeasures.Columns.Add(colDisplayFolder);
                DataColumn colErrorMessage = new DataColumn("Error Message", Type.GetType("System.String"));
                dtMeasures.Columns.Add(colErrorMessage);
                DataColumn colExpression = new DataColumn("Expression", Type.GetType("System.String"));
                dtMeasures.Columns.Add(colExpression);
                DataColumn colFormatString = new DataColumn("Format String", Type.GetType("System.String"));
                dtMeasures.Columns.Add(colFormatString);
                DataColumn colIsHidden = new DataColumn("Is Hidden", Type.GetType("System.Boolean"));
                dtMeasures.Columns.Add(colIsHidden);
                DataColumn colIsRemoved = new DataColumn("Is Removed", Type.GetType("System.Boolean"));
                dtMeasures.Columns.Add(colIsRemoved);
                DataColumn colIsSimpleMeasure = new DataColumn("Is Simple Measure", Type.GetType("System.Boolean"));
                dtMeasures.Columns.Add(colIsSimpleMeasure);
                DataColumn colKPI = new DataColumn("KPI", Type.GetType("System.String"));
                dtMeasures.Columns.Add(colKPI);
                DataColumn colModel = new DataColumn("Mddel", Type.GetType("System.String"));
                dtMeasures.Columns.Add(colModel);
                DataColumn colModifiedTime = new DataColumn("Modified Time", Type.GetType("System.DateTime"));
                dtMeasures.Columns.Add(colModifiedTime);
                DataColumn colParent = new DataColumn("Parent", Type.GetType("System.String"));
                dtMeasures.Columns.Add(colParent);
                DataColumn colStructModTime = new DataColumn("Structure Modified Time", Type.GetType("System.DateTime"));
                dtMeasures.Columns.Add(colStructModTime);
                DataColumn colTable = new DataColumn("Table", Type.GetType("System.String"));
                dtMeasures.Columns.Add(colTable);

                this.dgvMeasures.ReadOnly = true;
                this.dgvMeasures.DataSource = dtMeasures;
                this.dgvMeasures.Columns["Name"].Width = 200;

                // AllTables is rebuilt from scratch and receives only the names of non-hidden
                // tables.
                AllTables = new List<string>();
                // Without an XMLA connection the first database on the server is used; with one,
                // DBName must already hold the target database name, since it is the indexer key
                // below.
                if (!chkXMLA.Checked)
                    this.DBName = server.Databases[0].Name;

                // Fetched once before the loop; it may be null, and the lookup below allows for
                // that.
                Dictionary<string, string> tableExpressions = GetTableExpressionPairs();
                foreach (Table t in server.Databases[this.DBName].Model.Tables)
                {
                    // Each table has its own try block, so a failing table is logged and skipped
                    // while the rest still load; AllTables is updated outside that block, so a
                    // visible table whose row failed is still listed.
                    try
                    {
                        DataRow r = Shared_Objects.dtTables.NewRow();
                        r["Name"] = t.Name;
                        r["Description"] = t.Description;
                        r["Is Hidden"] = t.IsHidden;
                        // Storage mode and source are taken from the first partition only.
                        r["Storage Mode"] = t.Partitions[0]?.Mode.ToString();
                        // A shared expression found through the DMVs takes precedence over the
                        // partition's own source object; the key is the partition name, matching
                        // how GetTableExpressionIdPairs built the map.
                        if (tableExpressions != null && tableExpressions.ContainsKey(t.Partitions[0]?.Name.ToString()))
                        {
                            r["Source"] = tableExpressions[t.Partitions[0].Name];
                        }
                        else
                        {
                            PartitionSource source = t.Partitions[0]?.Source;
                            if (source != null)
                            {
                                // Calculated and M sources contribute their expression text and
                                // entity sources their data source; any other source type leaves
                                // the Source cell unset.
                                switch (t.Partitions[0]?.SourceType)
                                {
                                    case PartitionSourceType.Calculated:
                                        r["Source"] = ((CalculatedPartitionSource)source).Expression;
                                        break;
                                    case PartitionSourceType.Entity:
                                        r["Source"] = ((EntityPartitionSource)source).DataSource;
                                        break;
                                    case PartitionSourceType.M:
                                        r["Source"] = ((MPartitionSource)source).Expression;
                                        break;
                                    default:
                                        break;
                                }
                            }                                
                        }
                        Shared_Objects.dtTables.Rows.Add(r);

                        // Columns and measures for the table load only after its row is added, and
                        // they are skipped along with the rest of the block if anything earlier in
                        // it throws.
                        RefreshColumnsForTable(t);
                        RefreshMeasuresFromTable(t);
                    }
                    catch (Exception e)
                    {
                        Log.LogError(e.Message, "Get Tables");
                    }
                    if (t.IsHidden == false)
                    {
                        AllTables.Add(t.Name);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors outside the per-table blocks, such as defining the grids or resolving the
                // database, end the refresh; rows added before the failure remain in the tables.
                Log.LogError(e.Message, "Refresh Tables");
            }
        }
    }
}
