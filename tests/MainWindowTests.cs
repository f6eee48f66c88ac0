/*
 * Checks the main window before any connection: all twelve named tab pages exist, the search page
 * starts disabled, and the DMV catalogue is filled and filtered by its search box.
 */
using System.Data;
using System.Windows.Forms;
using Power_BI_Helper_Application;
using Xunit;

namespace PowerBIHelper.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void MainWindowOpensWithItsPagesAndTheDmvCatalogue()
        {
            Form1 form = Ui.NewForm();
            Ui.Run(() =>
            {
                TabControl tabs = Ui.Get<TabControl>(form, "tabMenu");
                // TabPages returns null for a missing name, so NotNull catches a missing page.
                foreach (string page in new[] { "tabPageModel", "tabPageFurtherAnalysis", "tabPageConfigure", "tabPageSearch", "tabPageTree", "tabPageCompare", "tabPageM", "tabPageDMV", "tabPageService", "tabPageSetting", "tabPageDocs", "tabPageAbout" })
                {
                    Assert.NotNull(tabs.TabPages[page]);
                }
                // Analysis pages stay disabled until a file or model is opened.
                Assert.False(tabs.TabPages["tabPageSearch"].Enabled);
                Assert.True(Ui.Get<DataGridView>(form, "dgvDMVs").Rows.Count > 10);
                form.Close();
            });
        }

        [Fact]
        public void DmvSearchKeepsRowsHoldingEveryTerm()
        {
            Form1 form = Ui.NewForm();
            Ui.Run(() =>
            {
                TextBox search = Ui.Get<TextBox>(form, "tbSearchDMV");
                DataGridView grid = Ui.Get<DataGridView>(form, "dgvDMVs");
                int all = grid.Rows.Count;
                search.Text = "tmschema part";
                // The search must narrow the list without emptying it.
                Assert.InRange(grid.Rows.Count, 1, all - 1);
                foreach (DataGridViewRow row in grid.Rows)
                {
                    // Each term must appear in the Name or the Description. ToLower makes the
                    // check case-insensitive.
                    string text = (row.Cells["Name"].Value + " " + row.Cells["Description"].Value).ToLower();
                    Assert.Contains("tmschema", text);
                    Assert.Contains("part", text);
                }
                search.Text = "no-such-rowset-anywhere";
                // No match leaves zero rows but keeps the columns.
                Assert.Equal(0, grid.Rows.Count);
                Assert.True(grid.Columns.Contains("Name"));
                // Empty text brings back every row.
                search.Text = "";
                Assert.Equal(all, grid.Rows.Count);
                form.Close();
            });
        }
    }
}
