/*
 * Drives the DAX format commands of the main window and checks up to three places for each change:
 * the bound grid row, the expression text box, and the model read back over a new Server
 * connection to the desktop.py port. Each test builds a Session, which starts both StandIn
 * processes, points the DaxFormatterUrl setting at the daxformatter.py port, sets Ui.Answer and
 * clicks btnModel. Disposing the Session closes the form, reloads the settings and stops both
 * processes. The Ui.Answer value set before a column or table command decides whether the model
 * read back changes. FormatRules skips the Session and calls GetDaxFormat directly.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.AnalysisServices.Tabular;
using Power_BI_Helper_Application;
using Power_BI_Helper_Application.Properties;
using Xunit;

namespace PowerBIHelper.Tests
{
    /// <summary>
    /// DAX formatting of measures, columns and tables through the context menus of the model
    /// page, against the DAX formatter and Desktop stand-ins.
    /// </summary>
    public class DaxFormatTests
    {
        /// <summary>
        /// These are the exact texts the formatter is expected to return, with CRLF line breaks and
        /// four-space indents. Assert.Equal compares them character for character, so any change in
        /// whitespace in the reply fails every test that uses them.
        /// </summary>
        const string TotalMargin = "SUM (\r\n    Sales[Margin]\r\n) / [Total]";
        const string BigSales = "FILTER (\r\n    Sales,\r\n    Sales[Amount] > 8\r\n)";
        const string Margin = "ROUND (\r\n    Sales[Amount] - Sales[Cost],\r\n    1\r\n)";

        /// <summary>The tests' model with a calculated column that formatting changes and a measure with an unbalanced bracket.</summary>
        static string Model()
        {
            // Both Replace calls match exact substrings of the TestFiles.Model() text. If that
            // text changes, Replace silently does nothing and the tests fail later, at their
            // assertions. The Broken measure is put first in the measures array, and the Margin
            // column gets a lowercase expression whose formatted form is the Margin constant.
            return TestFiles.Model().Replace("'Sales[Amount] - Sales[Cost]'", "'round(Sales[Amount] - Sales[Cost], 1)'")
                .Replace("'measures':[", "'measures':[{'name':'Broken','expression':'sum(Sales[Amount]'},");
        }

        /// <summary>Starts both stand-ins, points the setting at the formatter and connects a new main window.</summary>
        sealed class Session : IDisposable
        {
            /// <summary>
            /// Dax is set in a field initializer, so it exists before the constructor body runs and
            /// its Port can be used to build the URL there.
            /// </summary>
            public readonly StandIn Dax = new StandIn("daxformatter.py");
            public readonly StandIn Desktop;
            public readonly Form1 Form;

            public Session()
            {
                // The desktop.py process serves Dax.pbix, built from Model() so that it holds the
                // Broken measure and the lowercase Margin column.
                Desktop = new StandIn("desktop.py", TestFiles.Pbix("Dax.pbix", model: Model()));
                // The setting is changed only in memory. Dispose calls Settings.Default.Reload so
                // the port does not carry over to later tests.
                Settings.Default["DaxFormatterUrl"] = "http://127.0.0.1:" + Dax.Port + "/api/daxformatter/DaxTextFormat";
                // OK is set before NewForm and btnModel, so any dialog raised while the form
                // connects gets that answer.
                Ui.Answer = DialogResult.OK;
                Form = Ui.NewForm();
                // Select, Menu and Grid all read grids that are filled only after this click loads
                // the model.
                Ui.Click(Form, "btnModel");
            }

            /// <summary>Selects the grid row whose Name is given, as a click on it does.</summary>
            public void Select(string grid, string name)
            {
                // First throws if no row has that Name. Unlike ModelTests.Pick, this does not
                // clear the selection first, so rows that were already selected stay selected.
                Ui.Run(() =>
                {
                    var g = Ui.Get<DataGridView>(Form, grid);
                    var row = g.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells["Name"].Value == name);
                    g.CurrentCell = row.Cells["Name"];
                    row.Selected = true;
                });
            }

            public void Menu(string item)
            {
                // PerformClick runs the item's click handler even though its context menu is never
                // opened. Ui.Get finds the item by name on the form.
                Ui.Run(() => Ui.Get<ToolStripMenuItem>(Form, item).PerformClick());
            }

            /// <summary>The model as a new connection to the Desktop stand-in reads it.</summary>
            public Model Saved()
            {
                // Each call opens a new Server connection and reads the first database, so it
                // reflects what was written back, not what the form holds in memory.
                var server = new Server();
                server.Connect("DataSource=localhost:" + Desktop.Port);
                return server.Databases[0].Model;
            }

            /// <summary>Whether the model in the Desktop stand-in holds the calculated table formatted.</summary>
            public bool TableSaved()
            {
                // A calculated table keeps its DAX on its partition's CalculatedPartitionSource,
                // not on the table. The cast throws if the first partition has another source
                // type.
                return ((CalculatedPartitionSource)Saved().Tables["Big Sales"].Partitions.First().Source).Expression == BigSales;
            }

            public string Grid(string grid, string name)
            {
                // This reads the DataTable bound as DataSource rather than the grid cells, so it
                // sees the bound value. The cast throws if the grid is bound to anything other
                // than a DataTable.
                return Ui.Run(() => ((DataTable)Ui.Get<DataGridView>(Form, grid).DataSource).AsEnumerable()
                    .First(r => r.Field<string>("Name") == name).Field<string>("Expression"));
            }

            public void Dispose()
            {
                // The answer goes back to OK before Close, so any question asked on closing gets
                // OK. The form is closed and the settings reloaded before either process is
                // stopped.
                Ui.Answer = DialogResult.OK;
                Ui.Run(() =>
                {
                    Form.Close();
                    Settings.Default.Reload();
                });
                Desktop.Dispose();
                Dax.Dispose();
            }
        }

        [Fact]
        public void FormatMeasureShowsAndSavesItAfterBackup()
        {
            // The folder is removed first, so the later Assert.Single counts only the copy this
            // test makes.
            string backup = Path.Combine(TestFiles.Folder, "backup");
            if (Directory.Exists(backup)) Directory.Delete(backup, true);
            using (var s = new Session())
            {
                // Backup switched on and its folder set on the settings page.
                Ui.Run(() =>
                {
                    // The settings-page backup checkbox and folder are set before any format
                    // command, so the measure change is backed up first.
                    Ui.Get<CheckBox>(s.Form, "visBackupCheck1").Checked = true;
                    Ui.Get<TextBox>(s.Form, "txtboxVisDir1").Text = backup;
                });
                s.Select("dgvMeasures", "Total Margin");
                s.Menu("miMeasureFormat");

                // The formatted measure must appear in the bound grid row, the expression box and
                // the model read back.
                Assert.Equal(TotalMargin, s.Grid("dgvMeasures", "Total Margin"));
                Assert.Equal(TotalMargin, Ui.Run(() => Ui.Get<TextBox>(s.Form, "txtMeasureExpression").Text));
                Assert.Equal(TotalMargin, s.Saved().Tables["Sales"].Measures["Total Margin"].Expression);
                // Exactly one file named "Dax *.pbix" must be in the folder after the measure
                // change: a copy of Dax.pbix.
                Assert.Single(Directory.GetFiles(backup, "Dax *.pbix"));

                // A table is backed up before its change too.
                int backups = Ui.Messages.Count(m => m.StartsWith("The file has been backed up to: " + backup));
                s.Select("dgvTables", "Big Sales");
                s.Menu("miTableFormat");
                Assert.Equal(backups + 1, Ui.Messages.Count(m => m.StartsWith("The file has been backed up to: " + backup)));
            }
        }

        [Fact]
        public void FormatColumnAndTableSaveOnlyAfterYes()
        {
            using (var s = new Session())
            {
                s.Select("dgvColumns", "Margin");
                // With No, the grid row and text box still show the formatted text, but the model
                // read back keeps the lowercase expression.
                Ui.Answer = DialogResult.No;
                s.Menu("miColumnFormat");
                // This reads the selected row's cell directly, because Select leaves the Margin
                // row selected.
                Assert.Equal(Margin, Ui.Run(() => Ui.Get<DataGridView>(s.Form, "dgvColumns").SelectedRows[0].Cells["Expression"].Value));
                Assert.Equal(Margin, Ui.Run(() => Ui.Get<TextBox>(s.Form, "txtColumnExpression").Text));
                Assert.Equal("round(Sales[Amount] - Sales[Cost], 1)", ((CalculatedColumn)s.Saved().Tables["Sales"].Columns["Margin"]).Expression);

                // Neither a data column nor an M table has an expression: no question, no change.
                int asked = Ui.Messages.Count;
                s.Select("dgvColumns", "Cost");
                s.Menu("miColumnFormat");
                s.Select("dgvTables", "Product");
                s.Menu("miTableFormat");
                Assert.Equal(asked, Ui.Messages.Count);

                s.Select("dgvTables", "Big Sales");
                // With Yes this time, the table's partition expression is written back, which
                // TableSaved confirms.
                Ui.Answer = DialogResult.Yes;
                s.Menu("miTableFormat");
                Assert.Equal(BigSales, Ui.Run(() => Ui.Get<TextBox>(s.Form, "txtTableExpression").Text));
                Assert.True(s.TableSaved());
            }
        }

        [Fact]
        public void FormatAllFormatsEverythingAndSavesAfterYes()
        {
            using (var s = new Session())
            {
                // The count is taken before the click. WaitUntil then polls for a new message and
                // for the table to be saved, because the run finishes after Click returns.
                int asked = Ui.Messages.Count;
                Ui.Answer = DialogResult.Yes;
                Ui.Click(s.Form, "btnFormatAllDax");
                Assert.True(Ui.WaitUntil(() => Ui.Messages.Count > asked && s.TableSaved()));

                // The last Progress form opened holds the final status text in lblText.
                Assert.Equal("Formatted all expressions", Ui.Run(() => Application.OpenForms.OfType<Progress>().Last().Controls["lblText"].Text));
                Assert.Equal(TotalMargin, s.Grid("dgvMeasures", "Total Margin"));
                // The formatter rejects Broken, so it stays unchanged in both the grid and the
                // model. The other expressions are still formatted and saved, so one failure does
                // not stop the run.
                Assert.Equal("sum(Sales[Amount]", s.Grid("dgvMeasures", "Broken"));
                Assert.Equal(Margin, s.Grid("dgvColumns", "Margin"));
                Model saved = s.Saved();
                Assert.Equal(TotalMargin, saved.Tables["Sales"].Measures["Total Margin"].Expression);
                Assert.Equal("sum(Sales[Amount]", saved.Tables["Sales"].Measures["Broken"].Expression);
                Assert.Equal(Margin, ((CalculatedColumn)saved.Tables["Sales"].Columns["Margin"]).Expression);
            }
        }

        [Fact]
        public void FormatAllOfAKindAsksForColumnsAndTables()
        {
            using (var s = new Session())
            {
                // An enabled btnFormatAllDax is taken as the sign that a run has finished. Each
                // wait below combines it with other conditions.
                Func<bool> idle = () => Ui.Get<Button>(s.Form, "btnFormatAllDax").Enabled;
                // The measures-only run is saved with the OK answer left by Session, and no answer
                // is changed first.
                s.Menu("miFormatAllM");
                Assert.True(Ui.WaitUntil(idle));
                Assert.Equal(TotalMargin, s.Grid("dgvMeasures", "Total Margin"));
                Assert.Equal(TotalMargin, s.Saved().Tables["Sales"].Measures["Total Margin"].Expression);

                int asked = Ui.Messages.Count;
                // No for the columns run: the grid is formatted, but the model keeps the original
                // column expression.
                Ui.Answer = DialogResult.No;
                s.Menu("miFormatAllC");
                Assert.True(Ui.WaitUntil(() => idle() && Ui.Messages.Count > asked));
                Assert.Equal(Margin, s.Grid("dgvColumns", "Margin"));
                Assert.Equal("round(Sales[Amount] - Sales[Cost], 1)", ((CalculatedColumn)s.Saved().Tables["Sales"].Columns["Margin"]).Expression);

                asked = Ui.Messages.Count;
                // Yes for the tables run: the wait ends only once the Big Sales expression is
                // saved.
                Ui.Answer = DialogResult.Yes;
                s.Menu("miFormatAllT");
                Assert.True(Ui.WaitUntil(() => idle() && Ui.Messages.Count > asked && s.TableSaved()));
            }
        }

        [Fact]
        public void ExportWithFormatAllExportsMeasuresFormatted()
        {
            using (var s = new Session())
            {
                // The checkbox is set, then the private ExportMeasures method is called and the
                // htmlOutput field is read. The formatted measure must appear inside a pre
                // element.
                string html = Ui.Run(() =>
                {
                    Ui.Get<CheckBox>(s.Form, "cbExportFormatAll").Checked = true;
                    Ui.Call(s.Form, "ExportMeasures");
                    return Ui.Get<string>(s.Form, "htmlOutput");
                });
                Assert.Contains("<pre>" + TotalMargin + "</pre>", html);
            }
        }

        [Fact]
        public void FormatRules()
        {
            // Only the formatter process runs here. The form is never connected to a model, so
            // GetDaxFormat is tested alone.
            using (var dax = new StandIn("daxformatter.py"))
            {
                Form1 form = Ui.NewForm();
                // This calls the private GetDaxFormat method through Ui.Call and casts its result
                // to string.
                Func<string, string> format = e => Ui.Run(() => (string)Ui.Call(form, "GetDaxFormat", e));
                // The URL is set after the form is created. The check against the port-1 URL below
                // shows that the setting is read on each call.
                Settings.Default["DaxFormatterUrl"] = "http://127.0.0.1:" + dax.Port + "/api/daxformatter/DaxTextFormat";
                // The service gets a leading "=", added when missing; it is stripped from the answer.
                Assert.Equal("SUM (\r\n    Sales[Amount]\r\n)", format("sum(Sales[Amount])"));
                Assert.Equal("SUM (\r\n    Sales[Amount]\r\n)", format(" = sum(Sales[Amount])"));
                // An error answer, or no answer, keeps the expression as it was.
                Assert.Equal("sum(Sales[Amount]", format("sum(Sales[Amount]"));
                // Nothing listens on port 1, so the request fails and the input comes back
                // unchanged.
                Settings.Default["DaxFormatterUrl"] = "http://127.0.0.1:1/api/daxformatter/DaxTextFormat";
                Assert.Equal("sum(Sales[Amount])", format("sum(Sales[Amount])"));
                // An empty or absent expression never reaches the service.
                Assert.Equal("", format(null));
                Ui.Run(() => form.Close());
            }
        }
    }
}
