/*
 * Tests the M script, compare, DMV and not-used-columns pages of the main window. Each test starts
 * one or two desktop.py StandIn processes serving a pbix built by TestFiles, connects a new Form1
 * with btnModel, and then works the controls inside a Ui.Run call. Pick and Cells are imported
 * statically from ModelTests to click rows and read a column. CSV and backup output goes under
 * TestFiles.Folder. It is deleted before the test and, for the CSV files, read after the form has
 * closed.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.AnalysisServices.Tabular;
using Power_BI_Helper_Application;
using Xunit;
using static PowerBIHelper.Tests.ModelTests;

namespace PowerBIHelper.Tests
{
    public class MScriptDmvTests
    {
        /// <summary>
        /// The click loads the first entry of the open-files list, so each test here serves a file
        /// it can expect to be loaded.
        /// </summary>
        static Form1 Connected()
        {
            Form1 form = Ui.NewForm();
            Ui.Click(form, "btnModel");
            return form;
        }

        /// <summary>Brings a page of the main window to the front, as a click on its tab does.</summary>
        static void Page(Form1 form, string page)
        {
            // Some page grids are filled only once their page is shown, so each test calls this
            // before reading them.
            TabControl tabs = Ui.Get<TabControl>(form, "tabMenu");
            tabs.SelectedTab = tabs.TabPages[page];
        }

        static string[] NotUsed(Form1 form)
        {
            DataGridView grid = Ui.Get<DataGridView>(form, "dgvNotUsedColumns");
            // Each entry is "Table.Name", sorted so that the assertions do not depend on the
            // grid's row order.
            return grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Table Name"].Value + "." + r.Cells["Name"].Value).OrderBy(s => s).ToArray();
        }

        [Fact]
        public void MPageShowsThePartitionScriptsAndCopiesThem()
        {
            using (new StandIn("desktop.py", TestFiles.Pbix("Sales.pbix", model: TestFiles.Model())))
            {
                Form1 form = Connected();
                Ui.Run(() =>
                {
                    Page(form, "tabPageM");
                    DataGridView scripts = Ui.Get<DataGridView>(form, "dgvMScript");
                    TextBox text = Ui.Get<TextBox>(form, "txtMScript");
                    // There is one row per partition, in table order. Sales shows the name of the
                    // shared query it reads instead of M text.
                    Assert.Equal(new[] { "SalesQuery", "let Source = #table({\"ProductKey\"},{{1}}) in Source", "filter(Sales, Sales[Amount] > 8)" }, Cells(scripts, "QueryDefinition"));
                    // Showing the page selects its first row; the refresh shows them all again.
                    Ui.Call(form, "pictureBox44_Click", null, EventArgs.Empty);
                    Assert.Contains("Product" + Environment.NewLine + Environment.NewLine + "let Source", text.Text);
                    Assert.Contains("Big Sales", text.Text);
                    // Picking Product leaves only that script, after its name and a blank line.
                    Pick(scripts, "Name", "Product");
                    Assert.Equal("Product" + Environment.NewLine + Environment.NewLine + "let Source = #table({\"ProductKey\"},{{1}}) in Source", text.Text);
                    Ui.Call(form, "pictureBox44_Click", null, EventArgs.Empty);
                    Assert.Contains("Big Sales", text.Text);
                    // With select-all on, the copy takes the whole text box. With it off, the copy
                    // takes only the selection, here the first five characters, "Sales".
                    Ui.Get<CheckBox>(form, "chkSelectAllM").Checked = true;
                    Ui.Get<Button>(form, "btnCopyMScript").PerformClick();
                    Assert.Equal(text.Text, Clipboard.GetText());
                    Ui.Get<CheckBox>(form, "chkSelectAllM").Checked = false;
                    text.Select(0, 5);
                    Ui.Get<Button>(form, "btnCopyMScript").PerformClick();
                    Assert.Equal("Sales", Clipboard.GetText());
                    form.Close();
                });
            }
        }

        [Fact]
        public void CompareMScriptsOfTwoOpenFiles()
        {
            // The pattern uses backslash-escaped quotes because the model text stores quotes
            // escaped. Only Product's source in the second file changes.
            string other = TestFiles.Model().Replace("#table({\\\"ProductKey\\\"},{{1}})", "Sql.Database(\\\"srv\\\", \\\"db\\\")");
            using (new StandIn("desktop.py", TestFiles.Pbix("Sales.pbix", model: TestFiles.Model())))
            using (new StandIn("desktop.py", TestFiles.Pbix("Other.pbix", TestFiles.Layout("Other page"), other)))
            {
                Form1 form = Connected();
                Ui.Run(() =>
                {
                    Page(form, "tabPageCompare");
                    ComboBox first = Ui.Get<ComboBox>(form, "cmbModelsList"), second = Ui.Get<ComboBox>(form, "cmbModelsList2");
                    // Messages are cleared so that the assertion sees only the same-file warning.
                    // The warning's text is matched exactly as the form shows it.
                    Ui.Messages.Clear();
                    second.SelectedIndex = first.SelectedIndex;
                    Assert.Equal(new[] { "Please select a differet file to compare" }, Ui.Messages);
                    // The list holds two entries, so 1 minus the index picks the other file.
                    second.SelectedIndex = 1 - first.SelectedIndex;
                    string[] m1 = Cells(Ui.Get<DataGridView>(form, "dgvCompareM1"), "QueryDefinition"), m2 = Cells(Ui.Get<DataGridView>(form, "dgvCompareM2"), "QueryDefinition");
                    Assert.Equal(3, m2.Length);
                    // Which file comes first depends on the listing order, so the expectation
                    // follows it. The Sql.Database source is in the second grid only when
                    // Sales.pbix is first.
                    Assert.Equal(first.Text == "Sales.pbix", m2[1].Contains("Sql.Database"));
                    Assert.NotEqual(m1[1], m2[1]);
                    // The second file is compared as a report too.
                    Assert.Equal(first.Text == "Sales.pbix" ? "Other page" : "Details", Ui.Get<DataGridView>(form, "dgvPages2ndFile").Rows[1].Cells["DisplayName"].Value);
                    form.Close();
                });
            }
        }

        [Fact]
        public void DmvRunsOnTheModelAndExportsItsResult()
        {
            // File.Delete does not throw when the file is missing, so a first run needs no check.
            string csv = Path.Combine(TestFiles.Folder, "tables.csv");
            File.Delete(csv);
            using (new StandIn("desktop.py", TestFiles.Pbix("Sales.pbix", model: TestFiles.Model())))
            {
                Form1 form = Connected();
                Ui.Run(() =>
                {
                    Page(form, "tabPageDMV");
                    DataGridView dmvs = Ui.Get<DataGridView>(form, "dgvDMVs"), result = Ui.Get<DataGridView>(form, "dgvDMVResult");
                    // Both search terms narrow the catalogue before Pick looks for the row.
                    Ui.Get<TextBox>(form, "tbSearchDMV").Text = "tmschema tables";
                    Pick(dmvs, "Name", "TMSCHEMA_TABLES");
                    // The rowset returns one row per table, in the model's table order.
                    Assert.Equal(new[] { "Sales", "Product", "Big Sales" }, Cells(result, "Name"));
                    Ui.AnswerFileDialog(Ui.Get<SaveFileDialog>(form, "saveExportTable"), csv);
                    Ui.Messages.Clear();
                    Ui.Get<Button>(form, "btnExportDMV").PerformClick();
                    Assert.Contains("Export to CSV is Done!", Ui.Messages);
                    form.Close();
                });
            }
            // The file is read after the form closes: one header line plus three table rows, with
            // text values in quotes.
            string[] lines = File.ReadAllLines(csv);
            Assert.StartsWith("ID,ModelID,Name,", lines[0]);
            Assert.Equal(4, lines.Length);
            Assert.Contains("\"Big Sales\"", lines[3]);
        }

        [Fact]
        public void EveryDmvAnswersAndOneWithoutRowsKeepsItsColumns()
        {
            string csv = Path.Combine(TestFiles.Folder, "kpis.csv");
            File.Delete(csv);
            using (new StandIn("desktop.py", TestFiles.Pbix("Sales.pbix", model: TestFiles.Model())))
            {
                Form1 form = Connected();
                Ui.Run(() =>
                {
                    Page(form, "tabPageDMV");
                    DataGridView dmvs = Ui.Get<DataGridView>(form, "dgvDMVs"), result = Ui.Get<DataGridView>(form, "dgvDMVResult");
                    // Every catalogue entry is run in turn. Each one must return more than two
                    // columns, and the DMV's name is the assertion message.
                    foreach (string name in Cells(dmvs, "Name"))
                    {
                        Pick(dmvs, "Name", name);
                        Assert.True(result.Columns.Count > 2, name);
                    }
                    Pick(dmvs, "Name", "TMSCHEMA_KPIS");
                    // This DMV returns no rows, yet its columns stay, so the export below writes
                    // only the header line.
                    Assert.Equal(0, result.Rows.Count);
                    Ui.AnswerFileDialog(Ui.Get<SaveFileDialog>(form, "saveExportTable"), csv);
                    Ui.Get<Button>(form, "btnExportDMV").PerformClick();
                    form.Close();
                });
            }
            Assert.Equal(new[] { "ID,MeasureID,Description,TargetExpression,TargetFormatString,StatusGraphic,StatusExpression,TrendGraphic,TrendExpression,ModifiedTime" }, File.ReadAllLines(csv));
        }

        [Fact]
        public void NotUsedColumnsFollowTheVisualsAndWhatTheModelReferences()
        {
            // The same path is given to the open-file dialog later, so the file is analysed again.
            string pbix = TestFiles.Pbix("Sales.pbix", model: TestFiles.Model());
            using (new StandIn("desktop.py", pbix))
            {
                Form1 form = Connected();
                Ui.Run(() =>
                {
                    // Can be hidden: whatever no visual uses (Sales.Date, Sales.Amount and Total; Name is read from Sales).
                    Assert.Equal(new[] { "Big Sales.Amount", "Product.Colour", "Product.Name", "Product.ProductKey", "Sales.Cost", "Sales.Margin", "Sales.ProductKey", "Sales.Total Margin" }, NotUsed(form));
                    // The mode is switched first, then the file is reopened with btnOpenPBIX, so
                    // the list is rebuilt with the model's own references removed.
                    Ui.Get<RadioButton>(form, "rbCanBeDeleted").Checked = true;
                    Page(form, "tabPageConfigure");
                    Ui.AnswerFileDialog(Ui.Get<OpenFileDialog>(form, "openFileDialog1"), pbix);
                    Ui.Get<Button>(form, "btnOpenPBIX").PerformClick();
                    // Can be deleted: a measure, calculated column or relationship needs Cost, Margin and the keys.
                    string[] deletable = NotUsed(form);
                    Assert.Contains("Sales.Total Margin", deletable);
                    foreach (string needed in new[] { "Sales.Cost", "Sales.Margin", "Sales.ProductKey", "Product.ProductKey", "Big Sales.Amount" })
                        Assert.DoesNotContain(needed, deletable);
                    form.Close();
                });
            }
        }

        [Fact]
        public void HideNotUsedColumnsAfterBackingUpTheFile()
        {
            // The backup folder is removed so that Single below finds only this test's copy.
            string pbix = TestFiles.Pbix("Sales.pbix", model: TestFiles.Model());
            string backup = Path.Combine(TestFiles.Folder, "backup");
            if (Directory.Exists(backup))
                Directory.Delete(backup, true);
            using (StandIn desktop = new StandIn("desktop.py", pbix))
            {
                Form1 form = Connected();
                Ui.Run(() =>
                {
                    Page(form, "tabPageFurtherAnalysis");
                    Ui.Get<CheckBox>(form, "visBackupCheck").Checked = true;
                    Ui.Get<TextBox>(form, "txtboxVisDir").Text = backup;
                    // In the default mode the delete item is disabled, so only hiding is possible.
                    ContextMenuStrip menu = Ui.Get<DataGridView>(form, "dgvNotUsedColumns").ContextMenuStrip;
                    Assert.False(menu.Items["miDeleteColumn"].Enabled);
                    menu.Items["miSelectAll"].PerformClick();
                    // Eight rows are selected: the same eight columns and measures listed in the
                    // not-used test.
                    Assert.Equal(8, Ui.Get<DataGridView>(form, "dgvNotUsedColumns").SelectedRows.Count);
                    Ui.Messages.Clear();
                    menu.Items["miHideColumn"].PerformClick();
                    // Single throws unless exactly one file was written, and the message must name
                    // that file.
                    string copy = Directory.GetFiles(backup).Single();
                    Assert.Equal(new[] { "The file has been backed up to: " + copy }, Ui.Messages);
                    // The copy is byte for byte the pbix as it was before the hide.
                    Assert.Equal(File.ReadAllBytes(pbix), File.ReadAllBytes(copy));
                    form.Close();
                });
                // The model is read after the form closes. The listed columns and the measure are
                // hidden, and those that a visual uses are not.
                Server server = new Server();
                server.Connect("DataSource=localhost:" + desktop.Port);
                Model model = server.Databases[0].Model;
                Assert.True(model.Tables["Sales"].Columns["Cost"].IsHidden && model.Tables["Product"].Columns["Colour"].IsHidden && model.Tables["Sales"].Measures["Total Margin"].IsHidden);
                Assert.False(model.Tables["Sales"].Columns["Amount"].IsHidden || model.Tables["Sales"].Measures["Total"].IsHidden);
            }
        }
    }
}
