/*
 * Tests connecting to open models, and the model page grids, searches, dependency trees, roles,
 * exports and connection modes. The class also holds the Pick, Cells and Nodes helpers that the
 * other test classes import. Most tests start a desktop.py StandIn serving Sales.pbix built from
 * TestFiles.Model(), connect with btnModel, and check control contents inside Ui.Run. Other model
 * variants are made by string replacement on the model text: ModelIn changes storage modes, and
 * other tests add a shared expression or a measure cycle. Some tests read the saved model back
 * over a new Server connection to the StandIn's port.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.AnalysisServices.Tabular;
using Power_BI_Helper_Application;
using Xunit;

namespace PowerBIHelper.Tests
{
    public class ModelTests
    {
        /// <summary>Makes the row whose cell in the column holds the value the current one, as a click does.</summary>
        internal static void Pick(DataGridView grid, string column, string value)
        {
            // Convert.ToString turns a null cell into an empty string and numbers into text, so
            // any cell type can be matched. First throws when no row matches.
            DataGridViewRow row = grid.Rows.Cast<DataGridViewRow>().First(r => Convert.ToString(r.Cells[column].Value) == value);
            // The selection is cleared first, so this row ends up the only one selected. The tests
            // rely on the form reacting to the current-cell change as it does to a click.
            grid.ClearSelection();
            grid.CurrentCell = row.Cells[column];
            row.Selected = true;
        }

        internal static string[] Cells(DataGridView grid, string column)
        {
            // Values come back in grid row order, with null cells as empty strings.
            return grid.Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[column].Value)).ToArray();
        }

        internal static string[] Nodes(TreeView tree)
        {
            // This flattens the tree depth first, placing each node's text before its children's.
            // Total's dependants, for example, come out as "Measure: Total", then "Measure: Total
            // Margin".
            return tree.Nodes.Cast<TreeNode>().SelectMany(Nodes).ToArray();
        }

        static string[] Nodes(TreeNode n)
        {
            // This recurses into each child, so a node's whole subtree follows it before its next
            // sibling.
            return new[] { n.Text }.Concat(n.Nodes.Cast<TreeNode>().SelectMany(Nodes)).ToArray();
        }

        /// <summary>The model with its tables in the mode given, the first table's partition in the other mode when mixed.</summary>
        static string ModelIn(string mode, bool mixed = false)
        {
            // Every 'mode':'import' in the text is replaced. With mixed, only the text
            // "'Sales','mode':'<mode>'" is turned back to import, so ModelIn("directQuery", true)
            // leaves Sales in import and the other tables in DirectQuery.
            string model = TestFiles.Model().Replace("'mode':'import'", "'mode':'" + mode + "'");
            return mixed ? model.Replace("'Sales','mode':'" + mode + "'", "'Sales','mode':'import'") : model;
        }

        [Fact]
        public void ConnectListsTheOpenFilesAndLoadsTheFirstModel()
        {
            Form1 form = Ui.NewForm();
            // With no file open, the click must give the open-a-file message.
            Ui.Messages.Clear();
            Ui.Click(form, "btnModel");
            Assert.Contains("You have to open Power BI file in the Power BI Desktop before this action.", Ui.Messages);

            string pbix = TestFiles.Pbix("Sales.pbix", model: TestFiles.Model());
            string other = TestFiles.Pbix("Other.pbix", model: TestFiles.Model());
            using (new StandIn("desktop.py", pbix))
            using (new StandIn("desktop.py", other))
            {
                // The second click lists both files. The lists are compared sorted because the
                // listing order is not fixed.
                Ui.Click(form, "btnModel");
                Ui.Run(() =>
                {
                    foreach (string combo in new[] { "cmbModelsList", "cmbModelsList2" })
                        Assert.Equal(new[] { "Other.pbix", "Sales.pbix" }, Ui.Get<ComboBox>(form, combo).Items.Cast<object>().Select(i => i.ToString()).OrderBy(s => s));
                    // The first entry is selected and its model loaded.
                    Assert.Equal(0, Ui.Get<ComboBox>(form, "cmbModelsList").SelectedIndex);
                    Assert.Equal("Import", Ui.Get<Label>(form, "lblConnectionMode").Text);
                    DataGridView tables = Ui.Get<DataGridView>(form, "dgvTables");
                    Assert.Equal(new[] { "Sales", "Product", "Big Sales" }, Cells(tables, "Name"));
                    Assert.Equal(new[] { "Import", "Import", "Import" }, Cells(tables, "Storage Mode"));
                    // Sales reads the shared expression; the others show their own source.
                    Assert.Equal(new[] { "let Source = Csv.Document(File.Contents(\"sales.csv\")) in Source", "let Source = #table({\"ProductKey\"},{{1}}) in Source", "filter(Sales, Sales[Amount] > 8)" }, Cells(tables, "Source"));
                    DataGridView columns = Ui.Get<DataGridView>(form, "dgvColumns");
                    // Nine columns across the three tables.
                    Assert.Equal(9, columns.Rows.Count);
                    DataGridViewRow margin = columns.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["Name"].Value == "Margin");
                    Assert.Equal(new object[] { "Sales", "Calculated Column", "Sales[Amount] - Sales[Cost]" }, new[] { margin.Cells["Table Name"].Value, margin.Cells["Type"].Value, margin.Cells["Expression"].Value });
                    Assert.Equal("unit cost", columns.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["Name"].Value == "Cost").Cells["Description"].Value);
                    Assert.Equal(new[] { "Total", "Total Margin" }, Cells(Ui.Get<DataGridView>(form, "dgvMeasures"), "Name"));
                    Assert.Equal(new object[] { "Reader" }, Ui.Get<ListBox>(form, "lbxRoles").Items.Cast<object>());
                    // The rows keep their colours when the page is first shown, which binds them anew.
                    TabPage page = (TabPage)form.Controls.Find("tabPageModelRelationships", true)[0];
                    ((TabControl)page.Parent).SelectedTab = page;
                    DataGridView relationships = Ui.Get<DataGridView>(form, "dgvRelationships");
                    // Each of the two relationships gets its own row colour, checked in row order.
                    Assert.Equal(new[] { Color.Red, Color.Orange }, relationships.Rows.Cast<DataGridViewRow>().Select(r => r.DefaultCellStyle.BackColor));
                    Assert.Contains("Margin", Cells(Ui.Get<DataGridView>(form, "dgvColumnSizes"), "Attribute_name"));
                    // The report of the same file is opened too.
                    Assert.Equal(2, Ui.Get<DataGridView>(form, "dgvPages").Rows.Count);
                    Assert.Equal(3, Ui.Get<DataGridView>(form, "dgvVisuals").Rows.Count);
                    form.Close();
                });
            }
        }

        /// <summary>A form connected to the model of one open file.</summary>
        static Form1 Connected()
        {
            // The form loads whichever file comes first in the open-files list, so callers start
            // only one desktop.py process.
            Form1 form = Ui.NewForm();
            Ui.Click(form, "btnModel");
            return form;
        }

        [Fact]
        public void SearchFindsTablesColumnsAndMeasuresByNameOrDescription()
        {
            using (new StandIn("desktop.py", TestFiles.Pbix("Sales.pbix", model: TestFiles.Model())))
            {
                Form1 form = Connected();
                Ui.Run(() =>
                {
                    DataGridView tables = Ui.Get<DataGridView>(form, "dgvTables"), columns = Ui.Get<DataGridView>(form, "dgvColumns"), measures = Ui.Get<DataGridView>(form, "dgvMeasures");
                    // The upper-case term still matches Sales and Big Sales, so the table search
                    // ignores case.
                    Ui.Get<TextBox>(form, "txttblsearch").Text = "SALES";
                    Ui.Get<Button>(form, "btnTblSearch").PerformClick();
                    Assert.Equal(new[] { "Sales", "Big Sales" }, Cells(tables, "Name"));
                    // One table: the columns of the table picked; all tables: every match.
                    Pick(tables, "Name", "Sales");
                    // Picking Sales limits the column grid to its five columns.
                    Assert.Equal(5, columns.Rows.Count);
                    Ui.Get<TextBox>(form, "txtSearchColumn").Text = "amount";
                    Ui.Get<Button>(form, "btnSearchColumn").PerformClick();
                    // The search stays within the picked table. Checking all-tables reruns it with
                    // no click, adding Big Sales' Amount.
                    Assert.Equal(new[] { "Sales" }, Cells(columns, "Table Name"));
                    Ui.Get<CheckBox>(form, "chkColSearchAllTables").Checked = true;
                    Assert.Equal(new[] { "Sales", "Big Sales" }, Cells(columns, "Table Name"));
                    Ui.Get<TextBox>(form, "txtSearchColumn").Text = "COST";
                    // Description search is on, so "COST" matches only Cost, whose description is
                    // "unit cost".
                    Ui.Get<CheckBox>(form, "chkSearchColumn").Checked = true;
                    Ui.Get<Button>(form, "btnSearchColumn").PerformClick();
                    Assert.Equal(new[] { "Cost" }, Cells(columns, "Name"));
                    Ui.Get<TextBox>(form, "txtMeasureSearch").Text = "share";
                    // "share" appears only in Total Margin's description, so it is found only with
                    // description search on.
                    Ui.Get<CheckBox>(form, "chkMeasureSearch").Checked = true;
                    Ui.Get<CheckBox>(form, "chkMeasureSearchAllTables").Checked = true;
                    Ui.Get<Button>(form, "btnMeasureSearch").PerformClick();
                    Assert.Equal(new[] { "Total Margin" }, Cells(measures, "Name"));
                    Ui.Get<TextBox>(form, "txtMeasureSearch").Text = "nothing like it";
                    Ui.Get<Button>(form, "btnMeasureSearch").PerformClick();
                    // No match leaves an empty grid that keeps its columns.
                    Assert.Equal(0, measures.Rows.Count);
                    Assert.True(measures.Columns.Contains("Name"));
                    form.Close();
                });
            }
        }

        [Fact]
        public void SelectingShowsExpressionsAndDependencies()
        {
            using (new StandIn("desktop.py", TestFiles.Pbix("Sales.pbix", model: TestFiles.Model())))
            {
                Form1 form = Connected();
                Ui.Run(() =>
                {
                    Pick(Ui.Get<DataGridView>(form, "dgvMeasures"), "Name", "Total Margin");
                    Assert.Equal("sum(Sales[Margin]) / [Total]", Ui.Get<TextBox>(form, "txtMeasureExpression").Text);
                    // Amount appears twice: once under the Margin column that Total Margin reads,
                    // and once under the Total measure.
                    Assert.Equal(new[] { "Measure: Total Margin (Table: Sales)", "Calc_Column: Margin (Table: Sales)", "Column: Amount (Table: Sales)", "Column: Cost (Table: Sales)", "Measure: Total (Table: Sales)", "Column: Amount (Table: Sales)" },
                        Nodes(Ui.Get<TreeView>(form, "tvwLowerCalcs")));
                    // Nothing uses Total Margin, so its tree holds only itself.
                    Assert.Equal(new[] { "Measure: Total Margin" }, Nodes(Ui.Get<TreeView>(form, "tvwHigherCalcs")));
                    Pick(Ui.Get<DataGridView>(form, "dgvMeasures"), "Name", "Total");
                    // Total is used by Total Margin, which follows it.
                    Assert.Equal(new[] { "Measure: Total", "Measure: Total Margin" }, Nodes(Ui.Get<TreeView>(form, "tvwHigherCalcs")));

                    DataGridView tables = Ui.Get<DataGridView>(form, "dgvTables"), dependants = Ui.Get<DataGridView>(form, "dgvTableDependency");
                    Pick(tables, "Name", "Big Sales");
                    Assert.Equal("filter(Sales, Sales[Amount] > 8)", Ui.Get<TextBox>(form, "txtTableExpression").Text);
                    Pick(tables, "Name", "Sales");
                    // Sales is an M table, so it has no DAX to show.
                    Assert.Equal("", Ui.Get<TextBox>(form, "txtTableExpression").Text);
                    // The dependants grid can list an object more than once, so Distinct is
                    // applied before the comparison.
                    Assert.Equal(new[] { "Total", "Total Margin", "Margin", "Big Sales" }, Cells(dependants, "OBJECT").Distinct());
                    // The grid, first shown now, makes its columns anew: the database column stays hidden.
                    TabPage page = (TabPage)form.Controls.Find("tabPageModelDependencies", true)[0];
                    ((TabControl)page.Parent).SelectedTab = page;
                    Assert.False(dependants.Columns["DATABASE_NAME"].Visible);

                    Pick(Ui.Get<DataGridView>(form, "dgvColumns"), "Name", "Margin");
                    Assert.Equal("Sales[Amount] - Sales[Cost]", Ui.Get<TextBox>(form, "txtColumnExpression").Text);
                    // Only Total Margin uses the Margin column.
                    Assert.Equal(new[] { "Total Margin" }, Cells(Ui.Get<DataGridView>(form, "dgvColumnDependency"), "OBJECT"));
                    form.Close();
                });
            }
        }

        [Fact]
        public void RoleListsItsTablesAndTheirFilters()
        {
            using (new StandIn("desktop.py", TestFiles.Pbix("Sales.pbix", model: TestFiles.Model())))
            {
                Form1 form = Connected();
                Ui.Run(() =>
                {
                    // Selecting the role lists only the tables it filters.
                    Ui.Get<ListBox>(form, "lbxRoles").SelectedItem = "Reader";
                    ListBox tables = Ui.Get<ListBox>(form, "lbxRoleTables");
                    Assert.Equal(new object[] { "Product" }, tables.Items.Cast<object>());
                    tables.SelectedIndex = 0;
                    Assert.Equal("Product[Colour] = \"Red\"", Ui.Get<TextBox>(form, "txtRoleExpression").Text);
                    form.Close();
                });
            }
        }

        [Fact]
        public void ExportTableWritesItsRowsFromTheEngine()
        {
            string csv = Path.Combine(TestFiles.Folder, "Product.csv");
            File.Delete(csv);
            using (new StandIn("desktop.py", TestFiles.Pbix("Sales.pbix", model: TestFiles.Model())))
            {
                Form1 form = Connected();
                Ui.Run(() =>
                {
                    Pick(Ui.Get<DataGridView>(form, "dgvTables"), "Name", "Product");
                    Ui.AnswerFileDialog(Ui.Get<SaveFileDialog>(form, "saveExportTable"), csv);
                    Ui.Messages.Clear();
                    Ui.Get<Button>(form, "btnExportTable").PerformClick();
                    Assert.Contains("Export to CSV is Done!", Ui.Messages);
                    form.Close();
                });
            }
            // The header holds Table[Column] names, and every value is quoted, the key included.
            Assert.Equal(new[] { "Product[ProductKey],Product[Name],Product[Colour]", "\"1\",\"Bike\",\"Red\"", "\"2\",\"Helmet\",\"Blue\"" }, File.ReadAllLines(csv));
        }

        /// <summary>Exports the documentation through btnExportToDocument into the file and returns its text.</summary>
        static string ExportDocument(Form1 form, string htm)
        {
            // The old file is deleted so that a stale export is never read. The method then waits
            // until a Progress form enables btnClose, closes every Progress form, and reads the
            // file.
            File.Delete(htm);
            Ui.Run(() =>
            {
                Ui.AnswerFileDialog(Ui.Get<SaveFileDialog>(form, "saveFileModel"), htm);
                Ui.Get<Button>(form, "btnExportToDocument").PerformClick();
            });
            Assert.True(Ui.WaitUntil(() => Application.OpenForms.OfType<Progress>().Any(p => p.Controls["btnClose"].Enabled)));
            Ui.Run(() => Application.OpenForms.OfType<Progress>().ToList().ForEach(p => p.Close()));
            return File.ReadAllText(htm);
        }

        [Fact]
        public void ExportDocumentationHoldsTheModelSections()
        {
            using (new StandIn("desktop.py", TestFiles.Pbix("Sales.pbix", model: TestFiles.Model())))
            {
                Form1 form = Connected();
                string text = ExportDocument(form, Path.Combine(TestFiles.Folder, "Sales.htm"));
                foreach (string part in new[] { "List of Tables:", "List of Measures:", "Measure: Total (Table: Sales)", "List of Columns:", "Sales[Amount] - Sales[Cost]",
                    "List of Roles:", "Product[Colour] = &quot;Red&quot;", "Relationships:", "BothDirections", "Partitions:", "M (Power Query) Script:", "List of Pages:" })
                    Assert.Contains(part, text);
                // An import file has no report-level measures. The live-connection test expects
                // that section.
                Assert.DoesNotContain("List of Report Level Measures:", text);
                // A partition's query reads as its M text.
                Assert.Contains("<td >Product</td><td ><pre>let Source = #table({&quot;ProductKey&quot;},{{1}}) in Source</pre></td>", text);
                // The M script section shows the script's markup characters as text.
                Assert.DoesNotContain("Sales[Amount] > 8", text);
                // The measure search of the export also reads descriptions; Total has none.
                Ui.Run(() =>
                {
                    // The export applies the measure search with description matching, so only
                    // Total Margin is exported the second time.
                    Ui.Get<CheckBox>(form, "chkMeasureSearch").Checked = true;
                    Ui.Get<TextBox>(form, "txtMeasureSearch").Text = "share";
                });
                text = ExportDocument(form, Path.Combine(TestFiles.Folder, "Sales.htm"));
                Assert.Contains("<td>Total Margin</td>", text);
                Assert.DoesNotContain("<td>Total</td>", text);
                Ui.Run(() => form.Close());
            }
        }

        [Fact]
        public void ModeFollowsTheStorageModesOfTheTables()
        {
            Form1 form = Ui.NewForm();
            // A second shared expression is added while the tables stay import, and the expected
            // mode is still Mixed.
            string twoExpressions = TestFiles.Model().Replace("'expressions':[", "'expressions':[{'name':'Parameter','kind':'m','expression':'1'},");
            foreach (var mode in new[] { Tuple.Create(ModelIn("directQuery"), "DirectQuery"), Tuple.Create(ModelIn("directQuery", true), "Mixed"), Tuple.Create(twoExpressions, "Mixed") })
            {
                using (StandIn desktop = new StandIn("desktop.py", TestFiles.Pbix("Mode.pbix", model: mode.Item1)))
                {
                    Server server = new Server();
                    server.Connect("DataSource=localhost:" + desktop.Port);
                    // The private server field is set by reflection, so ModeIsNotLive reads this
                    // connection without going through btnModel. It must return true and set the
                    // label.
                    typeof(Form1).GetField("server", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, server);
                    Assert.True(Ui.Run(() => (bool)Ui.Call(form, "ModeIsNotLive")));
                    Assert.Equal(mode.Item2, Ui.Run(() => Ui.Get<Label>(form, "lblConnectionMode").Text));
                }
            }
            Ui.Run(() => form.Close());
        }

        [Fact]
        public void DependencyTreesStopAtACycle()
        {
            // Total now adds Total Margin, which reads Total, so the two measures reference each
            // other.
            string model = TestFiles.Model().Replace("'SUM(Sales[Amount])'", "'SUM(Sales[Amount]) + [Total Margin]'");
            using (new StandIn("desktop.py", TestFiles.Pbix("Sales.pbix", model: model)))
            {
                Form1 form = Connected();
                Ui.Run(() =>
                {
                    Pick(Ui.Get<DataGridView>(form, "dgvMeasures"), "Name", "Total");
                    // The higher tree stops at the repeat of Total and marks it with a trailing
                    // "...".
                    Assert.Equal(new[] { "Measure: Total", "Measure: Total Margin", "Measure: Total ..." }, Nodes(Ui.Get<TreeView>(form, "tvwHigherCalcs")));
                    string[] lower = Nodes(Ui.Get<TreeView>(form, "tvwLowerCalcs"));
                    Assert.Equal("Measure: Total (Table: Sales)   ...", lower.Last());
                    // Seven nodes: the lower tree also ends where Total reappears.
                    Assert.Equal(7, lower.Length);
                    form.Close();
                });
            }
        }

        [Fact]
        public void XmlaEndpointListsItsDatabasesAndLoadsOne()
        {
            // The second process serves a file with an empty connection list and no model, which
            // the empty-list check below relies on.
            using (StandIn desktop = new StandIn("desktop.py", TestFiles.Pbix("Sales.pbix", model: TestFiles.Model())))
            using (StandIn live = new StandIn("desktop.py", TestFiles.Pbix("Live.pbix", connections: "{'Version':1,'Connections':[]}")))
            {
                Form1 form = Ui.NewForm();
                // With XMLA on, btnModel connects to the endpoint text rather than to the open
                // files.
                Ui.Run(() => Ui.Get<CheckBox>(form, "chkXMLA").Checked = true);
                // An endpoint with no databases lists none; one that cannot be reached says so.
                Ui.Run(() => Ui.Get<TextBox>(form, "txtXmlaEndpoint").Text = "localhost:" + live.Port);
                Ui.Click(form, "btnModel");
                Ui.Run(() => Assert.Empty(Ui.Get<ComboBox>(form, "cmbModelsList").Items));
                Ui.Messages.Clear();
                Ui.Run(() => Ui.Get<TextBox>(form, "txtXmlaEndpoint").Text = "localhost:1");
                Ui.Click(form, "btnModel");
                // An unreachable endpoint gives exactly one message.
                Assert.Single(Ui.Messages);
                Ui.Run(() => Ui.Get<TextBox>(form, "txtXmlaEndpoint").Text = "localhost:" + desktop.Port);
                Ui.Click(form, "btnModel");
                Ui.Run(() =>
                {
                    ComboBox models = Ui.Get<ComboBox>(form, "cmbModelsList");
                    // The endpoint lists its single database by a 36-character id of hex digits
                    // and hyphens, not by file name.
                    Assert.Matches("^[0-9a-f-]{36}$", Assert.Single(models.Items).ToString());
                    Assert.Equal(3, Ui.Get<DataGridView>(form, "dgvTables").Rows.Count);
                    Assert.Equal(2, Ui.Get<DataGridView>(form, "dgvMeasures").Rows.Count);
                    form.Close();
                });
            }
        }

        [Fact]
        public void LiveReportAnalysesTheModelItIsConnectedTo()
        {
            using (StandIn model = new StandIn("desktop.py", TestFiles.Pbix("Sales.pbix", model: TestFiles.Model())))
            using (new StandIn("desktop.py", TestFiles.Pbix("Live.pbix", connections: "{'Version':1,'Connections':[{'Name':'EntityDataSource','ConnectionString':'Data Source=localhost:" + model.Port + "'}]}")))
            {
                Form1 form = Ui.NewForm();
                Ui.Click(form, "btnModel");
                Ui.Run(() =>
                {
                    ComboBox models = Ui.Get<ComboBox>(form, "cmbModelsList");
                    // The entry is found by text because the listing order is not fixed.
                    models.SelectedIndex = models.Items.Cast<object>().Select(i => i.ToString()).ToList().IndexOf("Live.pbix");
                    Assert.Equal("Live Connection", Ui.Get<Label>(form, "lblConnectionMode").Text);
                    Assert.Equal(3, Ui.Get<DataGridView>(form, "dgvTables").Rows.Count);
                    Assert.Equal(2, Ui.Get<DataGridView>(form, "dgvMeasures").Rows.Count);
                    // The source box must show the data source the live file connects to.
                    Assert.Contains("localhost:" + model.Port, Ui.Get<TextBox>(form, "tbLiveSource").Text);
                });
                string text = ExportDocument(form, Path.Combine(TestFiles.Folder, "Live.htm"));
                // A live report's documentation includes report-level measures, such as Report
                // Margin.
                Assert.Contains("List of Report Level Measures:", text);
                Assert.Contains("Report Margin", text);
                Ui.Run(() => form.Close());
            }
        }
    }
}
