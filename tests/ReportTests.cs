/*
 * Tests of report analysis drive a Form1 through its tab pages and buttons, supplying each file
 * dialog with a path, then read grids, labels, trees and written files to check what opening,
 * searching, comparing, exporting and saving produce. The helpers build a .pbix from the sample
 * layout, whose first visual is edited to read Product through an alias of its own. They also
 * flatten rows into "a|b|c" strings, so a whole grid compares as one string array. The later tests
 * call Table_Functions directly on hand-built JSON and read the shared tables
 * Shared_Objects.dtUsedColumns and dtUsedTables. In those tests the Define methods are called
 * before the rows are added.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Power_BI_Helper_Application;
using Xunit;

namespace PowerBIHelper.Tests
{
    /// <summary>Report analysis of a .pbix, job by job, then the rules the jobs rest on.</summary>
    public class ReportTests
    {
        /// <summary>
        /// Shows a page and clicks a button on it, as a user does; the file dialog that the click
        /// opens, if any is named, is answered with the path typed into its file name box.
        /// </summary>
        static void Click(Form1 form, string page, string button, string dialog = null, string path = null)
        {
            // The answer is arranged before the click, because the click is what shows the dialog.
            // With no dialog name, no answer is arranged and the click runs on its own.
            if (dialog != null)
                Ui.AnswerFileDialog(Ui.Get<FileDialog>(form, dialog), path);
            // The page is selected first, as a user would have to, so the button is clicked on the
            // page that holds it.
            TabControl tabs = Ui.Get<TabControl>(form, "tabMenu");
            tabs.SelectedTab = tabs.TabPages[page];
            Ui.Get<Button>(form, button).PerformClick();
        }

        static void Open(Form1 form, string path)
        {
            // Opening goes through btnOpenPBIX and openFileDialog1, so it takes the form's own
            // open path, including its refusal of a file that is not a report.
            Ui.Run(() => Click(form, "tabPageConfigure", "btnOpenPBIX", "openFileDialog1", path));
        }

        /// <summary>The sample layout; its first visual reads Product.Name through an alias of its own.</summary>
        static string Layout(string secondPage = "Details", bool withMeasures = true)
        {
            // The layout is parsed and edited as JSON. The visual's config is a JSON string inside
            // it, so it is parsed separately and written back as a string at the end.
            JObject layout = JObject.Parse(TestFiles.Layout(secondPage, withMeasures));
            JToken container = layout["sections"][0]["visualContainers"][0];
            JObject config = JObject.Parse((string)container["config"]);
            JToken query = config["singleVisual"]["prototypeQuery"];
            ((JArray)query["From"]).Add(new JObject { ["Name"] = "p", ["Entity"] = "Product" });
            query["Select"][1]["Column"]["Expression"]["SourceRef"]["Source"] = "p";
            container["config"] = config.ToString();
            return layout.ToString();
        }

        /// <summary>
        /// Uses the default layout, with the pages Overview and Details and with report-level
        /// measures.
        /// </summary>
        static Form1 OpenReport()
        {
            Form1 form = Ui.NewForm();
            Open(form, TestFiles.Pbix("Report.pbix", Layout()));
            return form;
        }

        static DataGridView Grid(Form1 form, string name)
        {
            return Ui.Get<DataGridView>(form, name);
        }

        /// <summary>The rows of a grid, each as its cells in the given columns joined by "|".</summary>
        static string[] Rows(DataGridView grid, params string[] columns)
        {
            // string.Join writes a null cell as an empty string. So "Column||Product.Name" means
            // the Aggregation cell is empty.
            return grid.Rows.Cast<DataGridViewRow>().Select(r => string.Join("|", columns.Select(c => r.Cells[c].Value))).ToArray();
        }

        static string[] Rows(DataTable table, params string[] columns)
        {
            // An empty DataRow field holds DBNull.Value, which also joins as an empty string.
            return table.Rows.Cast<DataRow>().Select(r => string.Join("|", columns.Select(c => r[c]))).ToArray();
        }

        [Fact]
        public void OpenFillsPagesVisualsBookmarksMeasuresFieldsAndTree()
        {
            Form1 form = OpenReport();
            Ui.Run(() =>
            {
                Assert.Equal("Report.pbix", Ui.Get<Label>(form, "lblPBIXFileName").Text);
                Assert.Equal(Path.Combine(TestFiles.Folder, "Report.pbix"), Ui.Get<Label>(form, "lblPBIXFilePath").Text);
                // The Visuals counts 2 and 1 agree with the page indices 0, 0 and 1 in dgvVisuals
                // below.
                Assert.Equal(new[] { "Overview|2", "Details|1" }, Rows(Grid(form, "dgvPages"), "DisplayName", "Visuals"));
                Assert.Equal(new[] { "0|columnChart|Amount by product", "0|card|Total", "1|tableEx|Sales list" }, Rows(Grid(form, "dgvVisuals"), "PageIndex", "Visual Type", "Title"));
                Assert.Equal(new[] { "Overview", "Top", "Bottom" }, Rows(Grid(form, "dgvBookmarksS"), "DisplayName"));
                Assert.Equal(new[] { "Sales|Report Margin" }, Rows(Grid(form, "dgvRLMeasures"), "Table Name", "Measure Name"));
                Assert.Equal("[Total] - 1", Ui.Get<TextBox>(form, "tbRLMeasure").Text);
                // Only the column chart's field is aggregated, so only it carries "Sum" and the
                // expression "Sum(Sales.Amount)". The other fields leave Aggregation empty.
                Assert.Equal(new[] { "0|0|Sales|Amount|Column|Sum|Sum(Sales.Amount)", "0|0|Product|Name|Column||Product.Name", "0|1|Sales|Total|Measure||Sales.Total", "1|0|Sales|Date|Column||Sales.Date", "1|0|Sales|Amount|Column||Sales.Amount" },
                    Rows(Grid(form, "dgvUsedColumns"), "PageIndex", "VisualIndex", "Table Name", "Name", "Type", "Aggregation", "Expression"));
                // Each table is listed once, even though Sales is used by four fields.
                Assert.Equal(new[] { "Sales", "Product" }, Rows(Grid(form, "dgvUsedTables"), "Table Name"));
                TreeNode root = Ui.Get<TreeView>(form, "tvwContent").Nodes[0];
                Assert.Equal("Root Object", root.Text);
                Assert.Equal(new[] { "config", "sections" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
                TabControl tabs = Ui.Get<TabControl>(form, "tabMenu");
                // These pages are enabled once a report has been opened.
                foreach (string page in new[] { "tabPageSearch", "tabPageM", "tabPageTree", "tabPageCompare" })
                    Assert.True(tabs.TabPages[page].Enabled, page);
            });

            // A file that is not a report is refused and the open one stays.
            string text = Path.Combine(TestFiles.Folder, "notes.txt");
            File.WriteAllText(text, "not a report");
            // Clearing the list leaves only messages raised from here on, so the wait below can
            // match only the refusal of notes.txt.
            lock (Ui.Messages) Ui.Messages.Clear();
            Open(form, text);
            Assert.True(Ui.WaitUntil(() => Ui.Messages.Contains("Select a PBIX File!"), 5));
            Ui.Run(() =>
            {
                // The label still names the first report, so the refused file replaced nothing.
                Assert.Equal("Report.pbix", Ui.Get<Label>(form, "lblPBIXFileName").Text);
                form.Close();
            });
        }

        [Fact]
        public void NotUsedColumnsAndTablesAreTheModelsOnesNoVisualUses()
        {
            Table_Functions.DefineAllTables();
            Form1 form = OpenReport();
            Ui.Run(() =>
            {
                // Without a model loaded, nothing counts as not used, so both grids stay empty.
                Assert.Equal(0, Grid(form, "dgvNotUsedColumns").Rows.Count);
                Assert.Equal(0, Grid(form, "dgvNotUsedTables").Rows.Count);
                form.Close();
            });

            // Sales.pbix carries a model as well as the layout. btnModel then yields model columns
            // and tables to set against the ones the visuals use.
            string pbix = TestFiles.Pbix("Sales.pbix", Layout(), TestFiles.Model());
            using (new StandIn("desktop.py", pbix))
            {
                form = Ui.NewForm();
                Ui.Click(form, "btnModel");
                // The assertion drops measure rows and then cuts the trailing "|Type" from each
                // row. Sales.Amount, Sales.Date and Product.Name are used by visuals, so they are
                // absent from the expected list.
                Ui.Run(() =>
                {
                    // Measures come from the model issue's AddMeasuresToNotUsedColumns.
                    Assert.Equal(new[] { "Sales|ProductKey", "Sales|Cost", "Sales|Margin", "Product|ProductKey", "Product|Colour", "Big Sales|Amount" },
                        Rows(Grid(form, "dgvNotUsedColumns"), "Table Name", "Name", "Type").Where(r => !r.EndsWith("|Measure")).Select(r => r.Substring(0, r.LastIndexOf('|'))));
                    // Big Sales is the only table with no field in any visual.
                    Assert.Equal(new[] { "Big Sales" }, Rows(Grid(form, "dgvNotUsedTables"), "Table Name"));
                    form.Close();
                });
            }
        }

        [Fact]
        public void SearchListsFieldsWhoseExpressionHoldsTheTerm()
        {
            Form1 form = OpenReport();
            Ui.Run(() =>
            {
                // The spaces and upper case check that " AMOUNT " still matches "Amount" in the
                // expressions.
                Ui.Get<TextBox>(form, "txtTerm").Text = " AMOUNT ";
                Click(form, "tabPageSearch", "button2");
                // The term is matched against Expression, not Title. Product.Name is not listed,
                // although its visual's title "Amount by product" holds the word. The page is
                // shown by its display name.
                Assert.Equal(new[] { "Sum(Sales.Amount)|Overview|columnChart|Amount by product", "Sales.Amount|Details|tableEx|Sales list" },
                    Rows(Grid(form, "dgvSearchResult"), "Expression", "PageIndex", "VisualType", "Title"));
                form.Close();
            });
        }

        [Fact]
        public void CompareShowsTheSecondFileBesideTheFirst()
        {
            Form1 form = OpenReport();
            // The second file differs from the first only in its second page, Summary instead of
            // Details.
            string second = TestFiles.Pbix("Second.pbix", Layout("Summary"));
            Ui.Run(() =>
            {
                Click(form, "tabPageCompare", "btnPBIXToCompare", "ofdCompare", second);
                Assert.Equal("Second.pbix", Ui.Get<Label>(form, "lblFileNameCompare").Text);
                Assert.Equal(new[] { "Overview", "Summary" }, Rows(Grid(form, "dgvPages2ndFile"), "DisplayName"));
                // Both files come from the same sample, so the counts of visuals and bookmarks
                // match.
                Assert.Equal(new[] { 3, 3 }, new[] { Grid(form, "dgvVisuals2ndFile").Rows.Count, Grid(form, "dgvBookmarks2ndFile").Rows.Count });
                // Loading the second file leaves the first file's grid unchanged.
                Assert.Equal(new[] { "Overview", "Details" }, Rows(Grid(form, "dgvPages1stFile"), "DisplayName"));
                DataGridView measures = Grid(form, "dgvRLMCompare2");
                // The row is selected before the expression box is read.
                measures.Rows[0].Selected = true;
                Assert.Equal(new[] { "Report Margin" }, Rows(measures, "Measure Name"));
                Assert.Equal("[Total] - 1", Ui.Get<TextBox>(form, "tbRLMCompare2").Text);
                // "Details" sorts before "Summary": the first file's text is red, the second's green.
                TreeView first = Ui.Get<TreeView>(form, "tvw1stFile");
                Assert.Equal(Color.Red, Find(first.Nodes[0], "Details").ForeColor);
                Assert.Equal(Color.Green, Find(Ui.Get<TreeView>(form, "tvw2ndFile").Nodes[0], "Summary").ForeColor);
                // Overview is on both sides, so it keeps the tree's own colour.
                Assert.Equal(first.ForeColor, Find(first.Nodes[0], "Overview").ForeColor);
                // Compared next with an equal file, no colour of the first comparison stays.
                Ui.Call(form, "ProcessComparePBIX", new FileInfo(Path.Combine(TestFiles.Folder, "Report.pbix")));
                // The colouring is cleared before a comparison is drawn, so Details drops back to
                // the tree's own colour.
                Assert.Equal(first.ForeColor, Find(first.Nodes[0], "Details").ForeColor);
                form.Close();
            });
        }

        static TreeNode Find(TreeNode node, string text)
        {
            // Searches depth-first, checking a node before its children, and returns the first
            // match. If no node matches it returns null, and the .ForeColor read that follows
            // fails the test.
            if (node.Text == text)
                return node;
            return node.Nodes.Cast<TreeNode>().Select(n => Find(n, text)).FirstOrDefault(n => n != null);
        }

        /// <summary>Exports the documentation through btnExport and returns the written .htm.</summary>
        static string Export(Form1 form, Action<Form1> settings)
        {
            string htm = Path.Combine(TestFiles.Folder, "Report.htm");
            // The old file is deleted, so the read at the end cannot pick up an earlier export.
            File.Delete(htm);
            Ui.Run(() =>
            {
                // The settings are applied just before the click, so they are in force for this
                // export.
                settings(form);
                Click(form, "tabPageConfigure", "btnExport", "saveFileModel", htm);
            });
            // Waits for a Progress form whose lblText says the export is done. All of them are
            // then closed, so none stays open over the next export.
            Assert.True(Ui.WaitUntil(() => Application.OpenForms.OfType<Progress>().Any(p => p.Controls["lblText"].Text == "Document has been exported!")));
            Ui.Run(() => Application.OpenForms.OfType<Progress>().ToList().ForEach(p => p.Close()));
            return File.ReadAllText(htm);
        }

        static string Style(string html, string selector)
        {
            // Returns the text from "selector {" up to the first '}'. For example, "body { color:
            // #123456; }" gives "body { color: #123456; ". If the selector is absent, IndexOf
            // returns -1 and Substring throws.
            string block = html.Substring(html.IndexOf(selector + " {"));
            return block.Substring(0, block.IndexOf('}'));
        }

        [Fact]
        public void ExportWritesTheReportSectionsStyledByTheDocsPage()
        {
            Form1 form = OpenReport();
            string html = Export(form, f =>
            {
                // RGB 0x12, 0x34, 0x56 is expected back as "#123456" in the body rule.
                Ui.Get<Button>(f, "btnHeadColor").BackColor = Color.FromArgb(0x12, 0x34, 0x56);
                Ui.Get<CheckBox>(f, "cbTableBold").Checked = true;
            });
            Assert.Contains("color: #123456;", Style(html, "body"));
            Assert.Contains("font-weight: bold;", Style(html, "table, pre"));
            // Each fragment is matched literally, including the space in "<td >".
            foreach (string part in new[] { "<div>File: Report.pbix</div>", "List of Pages:", "<div>Visuals in Overview:</div>", "<td >Amount by product</td>",
                "<div>Visuals in Details:</div>", "List of Bookmarks:", "<td >Group A</td>", "<td >Sum(Sales.Amount)</td>", "List of Tables Used in Visuals:" })
                Assert.Contains(part, html);
            Assert.EndsWith("</body></html>", html);

            // Unchecked sections are left out; btnResetDocCb checks them all again.
            html = Export(form, f =>
            {
                // The chained assignment unchecks all three boxes at once.
                Ui.Get<CheckBox>(f, "htmlOutPage").Checked = Ui.Get<CheckBox>(f, "htmlOutBook").Checked = Ui.Get<CheckBox>(f, "htmlOutUsedAll").Checked = false;
            });
            Assert.DoesNotContain("List of Pages:", html);
            Assert.DoesNotContain("List of Bookmarks:", html);
            Assert.DoesNotContain("List of all Columns/Fields/Measures/Expressions Used in Visuals:", html);
            // Sections that were not unchecked, such as the visuals per page and the used tables,
            // are still written.
            Assert.Contains("<div>Visuals in Details:</div>", html);
            Assert.Contains("List of Tables Used in Visuals:", html);
            html = Export(form, f =>
            {
                Click(f, "tabPageDocs", "btnResetDocCb");
                // btnDefaultDoc restores the default style, which the asserts below expect as
                // #000000 and normal weight.
                Click(f, "tabPageDocs", "btnDefaultDoc");
            });
            Assert.Contains("List of Pages:", html);
            Assert.Contains("List of Bookmarks:", html);
            Assert.Contains("color: #000000;", Style(html, "body"));
            Assert.Contains("font-weight: normal;", Style(html, "table, pre"));
            Ui.Run(() => form.Close());
        }

        [Fact]
        public void SaveMScriptWritesSection1OfTheOpenReport()
        {
            Form1 form = OpenReport();
            string m = Path.Combine(TestFiles.Folder, "Saved.m");
            File.Delete(m);
            lock (Ui.Messages) Ui.Messages.Clear();
            Ui.Run(() => Click(form, "tabPageM", "btnSaveMScript", "saveFileM", m));
            // The saved script must equal the sample's section text exactly.
            Assert.Equal(TestFiles.SectionM, File.ReadAllText(m));
            // The message names the full path the dialog was given.
            Assert.True(Ui.WaitUntil(() => Ui.Messages.Contains("M script saved into the File: " + m), 5));
            Ui.Run(() => form.Close());
        }

        [Fact]
        public void VisualFieldsAreReadFromTheQueryWithTheirAggregations()
        {
            // Select items name their table by an alias of From or by the entity itself; the
            // projections refer to them by Name.
            string visual = "{'singleVisual':{'visualType':'lineChart','projections':{'Category':[{'queryRef':'d.Month'}],'Y':[{'queryRef':'Avg(Sales.Amount)'},{'queryRef':'CountNonNull(Product.Name)'},{'queryRef':'Sales.Total'}]}," +
                "'prototypeQuery':{'From':[{'Name':'s','Entity':'Sales'},{'Name':'p','Entity':'Product'},{'Name':'d','Entity':'Calendar'}],'Select':[" +
                "{'Column':{'Expression':{'SourceRef':{'Source':'d'}},'Property':'Month'},'Name':'d.Month'}," +
                "{'Aggregation':{'Expression':{'Column':{'Expression':{'SourceRef':{'Source':'s'}},'Property':'Amount'}},'Function':1},'Name':'Avg(Sales.Amount)'}," +
                "{'Aggregation':{'Expression':{'Column':{'Expression':{'SourceRef':{'Source':'p'}},'Property':'Name'}},'Function':5},'Name':'CountNonNull(Product.Name)'}," +
                "{'Measure':{'Expression':{'SourceRef':{'Entity':'Sales'}},'Property':'Total'},'Name':'Sales.Total'}]}}}";
            // The layout has one section with one visual container. Its config is a string, and
            // its x is 1.5, which should come back unchanged.
            var layout = new JObject
            {
                ["sections"] = new JArray(new JObject { ["visualContainers"] = new JArray(new JObject { ["x"] = 1.5, ["config"] = JObject.Parse(visual).ToString() }) })
            };
            Table_Functions.DefineUsedColumnTable();
            Table_Functions.DefineUsedTablesTable();
            // The tables start out null and are passed by ref, so the Define calls create them.
            DataTable pages = null, visuals = null;
            Table_Functions.DefinePagesTable(ref pages);
            Table_Functions.DefineVisualsTable(ref visuals);
            // false marks the open report, not a compared file. So the shared used columns and
            // used tables are filled too.
            Table_Functions.AddRowToPagesTable(layout, ref pages, ref visuals, false);

            Assert.Equal("lineChart", visuals.Rows[0]["Visual Type"]);
            Assert.Equal(1.5, visuals.Rows[0]["x"]);
            DataTable used = Shared_Objects.dtUsedColumns;
            Assert.Equal(new[] { "Calendar|Month|Column||d.Month", "Sales|Amount|Column|Avg|Avg(Sales.Amount)", "Product|Name|Column|CountNonNull|CountNonNull(Product.Name)", "Sales|Total|Measure||Sales.Total" },
                Rows(used, "Table Name", "Name", "Type", "Aggregation", "Expression"));
            // Tables follow the order of From, not of Select: Calendar is first in Select but last
            // here.
            Assert.Equal(new[] { "Sales", "Product", "Calendar" }, Rows(Shared_Objects.dtUsedTables, "Table Name"));

            // A compared file fills its own pages and visuals only.
            DataTable pages2 = null, visuals2 = null;
            Table_Functions.DefinePagesTable(ref pages2);
            Table_Functions.DefineVisualsTable(ref visuals2);
            // true marks a compared file. It gains its own visual row, while the shared tables
            // keep the counts of 4 and 3 from the first call.
            Table_Functions.AddRowToPagesTable(layout, ref pages2, ref visuals2, true);
            Assert.Equal(1, visuals2.Rows.Count);
            Assert.Equal(4, used.Rows.Count);
            Assert.Equal(3, Shared_Objects.dtUsedTables.Rows.Count);
        }

        [Fact]
        public void BookmarkGroupsListTheirChildrenWithTheGroupAndPage()
        {
            JObject layout = JObject.Parse(TestFiles.Layout());
            JObject config = JObject.Parse((string)layout["config"]);
            // Only the first child of the group gets an activeSection, so only that bookmark
            // should get a page.
            config["bookmarks"][1]["children"][0]["explorationState"] = new JObject { ["activeSection"] = "ReportSection1" };
            layout["config"] = config.ToString();
            DataTable bookmarks = null;
            Table_Functions.DefineBookmarksTable(ref bookmarks);
            Table_Functions.AddRowToBookmarks(layout, ref bookmarks);
            // The group itself does not appear as a row; each of its children carries the group
            // name Group A. ReportSection1 is shown as Details, the display name from the layout.
            // A bookmark with no activeSection gets an empty page.
            Assert.Equal(new[] { "b1|Overview||", "b2|Top|Group A|Details", "b3|Bottom|Group A|" }, Rows(bookmarks, "Name", "DisplayName", "Group", "Page"));
        }

        [Fact]
        public void AReportWithoutModelExtensionsShowsNoReportLevelMeasures()
        {
            Form1 form = OpenReport();
            string plain = TestFiles.Pbix("Plain.pbix", Layout(withMeasures: false));
            // Shows that a measure is there before the plain file is opened, so the zeros below
            // come from clearing.
            Ui.Run(() => Assert.Equal(1, Grid(form, "dgvRLMCompare1").Rows.Count));
            Open(form, plain);
            Ui.Run(() =>
            {
                Assert.Equal(3, Grid(form, "dgvVisuals").Rows.Count);
                Assert.Equal(new[] { 0, 0 }, new[] { Grid(form, "dgvRLMeasures").Rows.Count, Grid(form, "dgvRLMCompare1").Rows.Count });
                // The expression box is emptied too, not just left showing the previous measure.
                Assert.Equal("", Ui.Get<TextBox>(form, "tbRLMeasure").Text);
                // Compared after a file with measures, the second grid empties as well.
                Ui.Call(form, "ProcessComparePBIX", new FileInfo(Path.Combine(TestFiles.Folder, "Report.pbix")));
                // The second compare grid is filled first, so the later 0 proves it was cleared.
                Assert.Equal(1, Grid(form, "dgvRLMCompare2").Rows.Count);
                Ui.Call(form, "ProcessComparePBIX", new FileInfo(plain));
                Assert.Equal(3, Grid(form, "dgvVisuals2ndFile").Rows.Count);
                Assert.Equal(0, Grid(form, "dgvRLMCompare2").Rows.Count);
                form.Close();
            });
        }

        [Fact]
        public void CompareColoursChildCountsAndUnpairedNodes()
        {
            Form1 form = Ui.NewForm();
            Ui.Run(() =>
            {
                TreeView a = new TreeView(), b = new TreeView();
                TreeNode ra = a.Nodes.Add("Root"), rb = b.Nodes.Add("Root");
                ra.Nodes.Add("pages").Nodes.Add("p1");
                TreeNode pagesB = rb.Nodes.Add("pages");
                pagesB.Nodes.Add("p1");
                pagesB.Nodes.Add("p2");
                rb.Nodes.Add("extra");
                Color fore = ra.Nodes[0].Nodes[0].ForeColor, back = ra.Nodes[0].Nodes[0].BackColor;
                // Tree a holds Root, pages and p1. Tree b holds Root, pages with p1 and p2, and
                // extra.
                Ui.Call(form, "CompareTreeNodes", a, b);
                // The two pages nodes differ in child count, 1 against 2. The first side is marked
                // Yellow and the second LightGreen.
                Assert.Equal(Color.Yellow, ra.Nodes[0].BackColor);
                Assert.Equal(Color.LightGreen, pagesB.BackColor);
                // p2 and extra have no partner in tree a, so both are marked PaleVioletRed.
                Assert.Equal(Color.PaleVioletRed, pagesB.Nodes[1].BackColor);
                Assert.Equal(Color.PaleVioletRed, rb.Nodes[1].BackColor);
                // The p1 nodes pair up and match, so their colours stay as they were.
                Assert.Equal(back, ra.Nodes[0].Nodes[0].BackColor);
                Assert.Equal(fore, ra.Nodes[0].Nodes[0].ForeColor);
                form.Close();
            });
        }

        [Fact]
        public void MViewsColourTheScriptAsTheExportDoes()
        {
            Form1 form = Ui.NewForm();
            Ui.Run(() =>
            {
                // The script holds a comment that spans a line break, a keyword, a library
                // function and a '<' that HTML must escape.
                string m = "/* first\r\n second */\r\nlet a = Text.From(\"x\") in a < 2";
                string view = (string)Ui.Call(form, "BeautifiedMScript", m);
                // A comment over two lines is coloured whole, as ExportMBeautified colours it.
                Assert.Contains("<font color=\"green\">/* first<br/> second */</font><br/><font color=\"blue\">let</font>", view);
                Assert.Contains("<font color=\"purple\">Text.From</font>", view);
                // The '<' is written as &lt;, so the comparison survives as text in the HTML view.
                Assert.Contains("a &lt; 2", view);
                form.Close();
            });
        }
    }
}
