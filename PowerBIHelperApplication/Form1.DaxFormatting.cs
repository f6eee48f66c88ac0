/*
 * Handles several pages of the main form: picking an audit export folder, asking about unsaved
 * settings when the settings tab is left, filtering the DMV list, exporting the admin activity log
 * one day at a time to CSV files or one zip archive, and formatting DAX for measures, calculated
 * columns and calculated tables. Each formatting path backs up the file, reads the expression,
 * blocks on the remote formatter through GetDaxFormat, then writes the result into the grid's
 * DataRow on the UI thread and into the tabular model. The bulk paths run this on a
 * BackgroundWorker, advance a progress window one step per row, then refresh the expression boxes
 * and ask whether to save the model. The methods share the server and DBName model handle, the
 * Shared_Objects tables, the grids' data sources and Settings.Default.
 */
using Microsoft.PowerBI.Api.V2;
using Microsoft.PowerBI.Api.V2.Models;
using Microsoft.Rest;
using Microsoft.AnalysisServices.Tabular;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Dataset = Microsoft.PowerBI.Api.V2.Models.Dataset;
using System.Text.RegularExpressions;
using System.Text;
using System.Management;
using System.Configuration;
using System.Configuration.Install;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Net;
using Settings = Power_BI_Helper_Application.Properties.Settings;
using Newtonsoft.Json.Linq;
using System.IO.Compression;

namespace Power_BI_Helper_Application
{
    public partial class Form1 : Form
    {

        private void button15_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fd = new FolderBrowserDialog();
            if(fd.ShowDialog() == DialogResult.OK)
            {
                string folder = fd.SelectedPath;
                // The export builds file names by plain concatenation of this path and a name, so
                // a trailing backslash is added here; a selected folder D:\Audit becomes
                // D:\Audit\.
                if (!folder.EndsWith("\\"))
                {
                    folder = folder + "\\";
                }
                this.tbAuditPath.Text = folder;
            }
        }

        /// <summary>
        /// Runs whenever any tab is about to lose focus, before the new tab is shown, so setting
        /// e.Cancel keeps the user on the current tab.
        /// </summary>
        private void tabMenu_Deselecting(object sender, TabControlCancelEventArgs e)
        {
            var curTab = (sender as TabControl).SelectedTab;
            bool unSavedSettings = false;

            // The application ID box is copied into the setting before the dirty scan below, so an
            // edit in that box counts as a pending change; comparing first avoids marking the
            // setting dirty when nothing changed.
            if(!Settings.Default["ApplicationID"].Equals(this.txtApplicationId1.Text))
            {
                Settings.Default["ApplicationID"] = this.txtApplicationId1.Text;
            }

            // A single dirty property is enough to prompt, so the scan stops at the first one
            // found.
            foreach (SettingsPropertyValue property in Settings.Default.PropertyValues)
            {
                if (property.IsDirty)
                {
                    unSavedSettings = true;
                    break;
                }
            }

            // The prompt only appears when the tab being left is the settings page.
            if (curTab.Equals(tabPageSetting) && unSavedSettings)
            {
                DialogResult r = MessageBox.Show("Do you want to save your current settings?", "Warning", MessageBoxButtons.YesNoCancel);

                // No discards every pending edit by reloading the stored values, Yes writes them,
                // and Cancel leaves them pending and keeps the settings tab selected.
                if (r == DialogResult.No)
                {
                    Settings.Default.Reload();
                }
                else if (r == DialogResult.Yes)
                {
                    Settings.Default.Save();
                    MessageBox.Show("Saved successfully!");
                }
                else
                {
                    e.Cancel = true;
                }

                // The controls are refreshed after any of the three answers so they show the
                // values now held in Settings.
                RefreshSettingComponents();
                RefreshSettingDialogDir();
            }
        }

        private void tbSearchDMV_TextChanged(object sender, EventArgs e)
        {
            // An empty box binds the full DMV table again; otherwise each search word must match
            // the name or the description of a row.
            if (tbSearchDMV.TextLength > 0)
            {
                // The lower-cased text is split on these separators with empty pieces dropped, so
                // "Discover_Calc-Deps" gives the terms discover, calc and deps.
                char[] delims = { ' ', '-', '_', ',', '.' };
                var searchTerms = tbSearchDMV.Text.ToLower().Split(delims, StringSplitOptions.RemoveEmptyEntries);

                // Filtering works on rows of a copy, so the grid's bound table is never edited by
                // the search.
                IEnumerable<DataRow> results = Shared_Objects.dtDMVs.Copy().AsEnumerable();

                foreach (var term in searchTerms)
                {
                    // The term is escaped so punctuation such as "(" is literal; since \w* may
                    // match nothing, the pattern succeeds whenever the term occurs anywhere inside
                    // the text.
                    var reg = new Regex(@"\w*" + Regex.Escape(term) + @"\w*");
                    var matches = results.Where(row => reg.Match(row.Field<string>("Name").ToLower()).Success || reg.Match(row.Field<string>("Description").ToLower()).Success);
                    // Intersecting with the rows that match this term narrows the set word by
                    // word, giving an AND over all terms; the rows compare by reference, which
                    // holds because matches is drawn from results itself.
                    results = results.Intersect(matches);
                }

                // CopyToDataTable throws on an empty sequence, so no match binds a Clone instead,
                // which has the same columns and no rows and keeps the grid's headers.
                dgvDMVs.DataSource = results.Count() > 0 ? results.CopyToDataTable() : Shared_Objects.dtDMVs.Clone();
            }
            else
            {
                dgvDMVs.DataSource = Shared_Objects.dtDMVs;
            }
        }

        private async void btnExportAudit_Click(object sender, EventArgs e)
        {
            DateTime start = startDatePicker.Value;
            DateTime end = endDatePicker.Value;

            // Whole dates are compared, so any time of day in the pickers is ignored: the same
            // date gives 0 and an end on an earlier date is rejected.
            int days = (end.Date - start.Date).Days;

            if (days < 0)
            {
                MessageBox.Show("Please select a valid date.");
                return;
            }

            // Used only in the zip file name; the per-day file names are built from the moving
            // start date.
            String startText = start.ToString("yyyy-MM-dd");

            // These names set both the CSV column order and the JSON fields read from each event;
            // a name an event lacks becomes "NA" in that column.
            String[] headers = {
                "Id", "RecordType", "CreationTime", "Operation", "OrganizationId", "UserType",
                "UserKey", "Workload", "UserId", "ClientIP", "UserAgent", "Activity", "ItemName",
                "WorkSpaceName", "DatasetName", "WorkspaceId", "ObjectId", "DatasetId", "ReportId",
                "DataConnectivityMode", "IsSuccess", "ReportType", "RequestId", "ActivityId",
                "DistributionMethod", "ConsumptionMethod", "RefreshType", "LastRefreshTime"
            };

            // The path is used as a plain prefix and depends on the trailing backslash set by the
            // folder dialog; an empty path makes every file name relative to the process's current
            // directory.
            string path = tbAuditPath.Text;
            // A folder not made yet is made first, as the backup does for its folder.
            if (path.Length > 0)
                Directory.CreateDirectory(path);

            // The zip box is read again inside the loop and after it, so it is locked together
            // with the button until the export ends.
            cbAuditZip.Enabled = false;
            btnExportAudit.Enabled = false;

            FileStream zipToOpen = null;

            // One archive holds the whole range; FileMode.Create overwrites an archive of the same
            // name, and the ReadWrite access is what ZipArchive's update mode needs below.
            if (cbAuditZip.Checked)
            {
                zipToOpen = new FileStream(path + "AuditLog from " + startText + " to " + end.ToString("yyyy-MM-dd") + ".zip", FileMode.Create, FileAccess.ReadWrite);
            }

            // The range includes both ends, so the bar has days + 1 steps: a start and end two
            // days apart give days = 2 and three steps.
            Progress progress = new Progress(days + 1, "Exporting audit log...");
            progress.Show();

            // An error of the service or of a write ends the export with its message; the archive
            // is closed and the controls come back all the same.
            string doneMessage = "Done exporting audit log.";
            try
            {
                // The loop counts days down to zero, so it runs days + 1 times and requests each
                // date in the range once.
                while (days >= 0)
                {
                    // Only the date part of start is formatted, so each request covers one whole
                    // UTC day from midnight to the last millisecond; both bounds are wrapped in
                    // single quotes.
                    string startStr = "'" + start.ToString("yyyy-MM-ddT00:00:00.000Z") + "'";
                    string endStr = "'" + start.ToString("yyyy-MM-ddT23:59:59.999Z") + "'";

                    var response = await client.Admin.GetActivityEventsAsync(startStr, endStr);
                    // A day's events can come in several pages: each next page is asked for with the
                    // continuation token of the one before, until the last result set.
                    var entities = new List<object>(response.ActivityEventEntities);
                    while (response.LastResultSet == false)
                    {
                        // The continuation token is wrapped in single quotes, just as the date
                        // bounds are.
                        response = await client.Admin.GetActivityEventsAsync(continuationToken: "'" + response.ContinuationToken + "'");
                        entities.AddRange(response.ActivityEventEntities);
                    }
                    // The collected list of every page replaces the last page's list, so the CSV
                    // writer sees the whole day.
                    response.ActivityEventEntities = entities;

                    // A day with no events writes neither a file nor a zip entry, and the progress
                    // still advances.
                    if (response.ActivityEventEntities.Count > 0)
                    {
                        String filename = "AuditLog " + start.ToString("yyyy-MM-dd") + ".csv";

                        if (cbAuditZip.Checked)
                        {
                            // The archive is reopened in update mode for each day, with leaveOpen
                            // set so the file stream survives for the next day; disposing it
                            // writes the archive's directory back to the stream.
                            using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Update, true))
                            {
                                ZipArchiveEntry csvEntry = archive.CreateEntry(filename);

                                // Disposing the writer flushes the CSV text into the entry before
                                // the archive is disposed.
                                using (StreamWriter writer = new StreamWriter(csvEntry.Open()))
                                {
                                    writer.Write(GetCSVFromEventEntities(response, headers).ToString());
                                }
                            }

                        }
                        else
                        {
                            // WriteAllText replaces a file of the same name that is already in the
                            // folder.
                            File.WriteAllText(path + filename, GetCSVFromEventEntities(response, headers).ToString());
                        }
                    }


                    // Moving start forward one day sets both the next request window and the next
                    // file name.
                    start = start.AddDays(1);
                    days -= 1;
                    progress.Increment(1);
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex.Message, "Export Audit Log");
                doneMessage = ex.Message;
            }

            // The archive file is closed after the loop, whether the days all finished or an error
            // stopped the export.
            if (cbAuditZip.Checked)
            {
                zipToOpen.Close();
            }

            cbAuditZip.Enabled = true;
            btnExportAudit.Enabled = true;
            // The progress window ends with the done text or the error message that stopped the
            // export.
            progress.Done(doneMessage);
        }

        /// <summary>
        /// Builds one CSV text block: a header row, then one row per event with its columns in the
        /// order given by headers. A field the event lacks is written as "NA". Every value is
        /// wrapped in double quotes, and a quote inside a value is doubled.
        /// </summary>
        StringBuilder GetCSVFromEventEntities(ActivityEventResponse response, String[] headers)
        {
            var events = response.ActivityEventEntities;

            var sb = new StringBuilder();
            sb.AppendLine(String.Join(",", headers));
            // Each entity is cast to a JObject, so an entity of another type throws here and ends
            // the export through the caller's catch.
            foreach (JObject eventEntry in events)
            {
                var cells = new List<String>();
                foreach (String head in headers)
                {
                    // The JObject indexer returns null only for an absent field; a field present
                    // with a JSON null is not null here and is written as an empty quoted value.
                    if (eventEntry[head] == null)
                    {
                        cells.Add("\"NA\"");
                    }
                    else
                    {
                        // A value such as say "hi" becomes "say ""hi""" in the row; the header row
                        // itself is written without quotes.
                        cells.Add("\"" + eventEntry[head].ToString().Replace("\"", "\"\"") + "\"");
                    }
                }
                sb.AppendLine(String.Join(",", cells));
            }
            return sb;
        }

        private void cbAllowRecordUsage_CheckedChanged(object sender, EventArgs e)
        {
            // The page's refresh after a reload sets the box to the saved value: no change then.
            if (Settings.Default.AllowRecordLog != this.cbAllowRecordUsage.Checked)
                Settings.Default.AllowRecordLog = this.cbAllowRecordUsage.Checked;
        }

        private void cbShowStartup_CheckedChanged(object sender, EventArgs e)
        {
            // Assigning a setting marks it dirty, so comparing first keeps an unchanged box from
            // causing the save prompt when the settings tab is left.
            if (Settings.Default.ShowStartup != this.cbShowStartup.Checked)
                Settings.Default.ShowStartup = this.cbShowStartup.Checked;
        }

        private void miMeasureFormat_Click(object sender, EventArgs e)
        {
            // Only the first selected row is formatted, and the file is backed up before the model
            // is changed.
            if (dgvMeasures.SelectedRows.Count == 0) return;
            BackupFile();
            string name = dgvMeasures.SelectedRows[0].Cells["Name"].Value.ToString();
            string table = dgvMeasures.SelectedRows[0].Cells["Table"].Value.ToString();

            // The measure path saves the model right away without the save prompt the column and
            // table paths use.
            FormatMeasureExpression(name, table);

            // The box is read back from the model, which by now holds the formatted text.
            txtMeasureExpression.Text = server.Databases[DBName].Model.Tables[table].Measures[name].Expression;
        }

        private void FormatMeasureExpression(string name, string table)
        {
            // The grid's DataSource must be a DataTable with Name, Table and Expression columns.
            DataTable measureDT = (DataTable)dgvMeasures.DataSource;

            DataRow dr = measureDT.AsEnumerable().Where(
                row => row.Field<String>("Name") == name && row.Field<String>("Table") == table
            ).SingleOrDefault();

            // SingleOrDefault returns null when no row matches, and it throws if the grid holds
            // duplicate name/table pairs. The row is bound to a grid, so it changes on the UI
            // thread, also when a worker formats.
            string formatted = GetDaxFormat(dr.Field<String>("Expression"));
            // Invoke runs the edit on the UI thread and returns only after it is done, so the row
            // read on the next line already holds the formatted text; on the UI thread itself it
            // runs at once.
            Invoke(new Action(() => dr["Expression"] = formatted));

            server.Databases[DBName].Model.Tables[table].Measures[name].Expression = dr["Expression"].ToString();
            // Each measure is saved on its own, so in a bulk run every earlier measure is already
            // saved when a later one fails.
            server.Databases[DBName].Model.SaveChanges();
        }

        private void miColumnFormat_Click(object sender, EventArgs e)
        {
            if (dgvColumns.SelectedRows.Count == 0) return;
            BackupFile();
            string name = dgvColumns.SelectedRows[0].Cells["Name"].Value.ToString();
            string table = dgvColumns.SelectedRows[0].Cells["Table Name"].Value.ToString();

            // Returns false for a column that is not calculated, and then nothing is shown or
            // saved.
            if (FormatColumnExpression(name, table))
            {
                // The cast matches the type check in FormatColumnExpression, which returned true
                // only for a calculated column.
                txtColumnExpression.Text = ((CalculatedColumn)server.Databases[DBName].Model.Tables[table].Columns[name]).Expression;


                // The formatted text is already set in the in-memory model; Yes saves it to the
                // file, No leaves it only in the model and the grid.
                if (MessageBoxAskSaveDaxFormat() == DialogResult.Yes)
                {
                    server.Databases[DBName].Model.SaveChanges();
                }
            }
        }

        private bool FormatColumnExpression(string name, string table)
        {
            // Data and other non-calculated columns have no DAX expression, so they are skipped
            // and return false.
            if (server.Databases[DBName].Model.Tables[table].Columns[name].Type == ColumnType.Calculated)
            {
                // The row is looked up in Shared_Objects.dtColumns, not in the grid's data source
                // as the measure path does.
                DataRow dr = Shared_Objects.dtColumns.AsEnumerable().Where(
                    row => row.Field<String>("Name") == name && row.Field<String>("Table Name") == table
                ).SingleOrDefault();

                string formatted = GetDaxFormat(dr.Field<String>("Expression"));
                Invoke(new Action(() => dr["Expression"] = formatted));
                ((CalculatedColumn)server.Databases[DBName].Model.Tables[table].Columns[name]).Expression = dr["Expression"].ToString();
                return true;
            }
            return false;
        }

        private void miTableFormat_Click(object sender, EventArgs e)
        {
            if (dgvTables.SelectedRows.Count == 0) return;
            BackupFile();
            string name = dgvTables.SelectedRows[0].Cells["Name"].Value.ToString();

            if (FormatTableExpression(name))
            {
                // The box shows the first partition's expression, the same one
                // FormatTableExpression has just formatted.
                txtTableExpression.Text = ((CalculatedPartitionSource)server.Databases[DBName].Model.Tables[name].Partitions.First().Source).Expression;

                if (MessageBoxAskSaveDaxFormat() == DialogResult.Yes)
                {
                    server.Databases[DBName].Model.SaveChanges();
                }
            }
        }

        private bool FormatTableExpression(string table)
        {
            // Only the first partition is read or changed; a table counts as calculated when that
            // partition has a calculated source.
            PartitionCollection pc = server.Databases[DBName].Model.Tables[table].Partitions;

            //Calculated table
            if (pc.Count == 0 || pc.First().SourceType != PartitionSourceType.Calculated) return false;
            var expression = ((CalculatedPartitionSource)pc.First().Source).Expression;
            var formatted = GetDaxFormat(expression);
            ((CalculatedPartitionSource)pc.First().Source).Expression = formatted;
            return true;
        }

        private string GetDaxFormat(string expression)
        {
            // A null or empty expression returns an empty string without calling the service.
            if (!string.IsNullOrEmpty(expression))
            {
                // Starting the call on the thread pool means the await inside
                // FormatExpressionAsync does not try to resume on the UI thread, which Result
                // blocks here until the text comes back; the UI freezes for the whole request when
                // this runs from a click.
                var task = Task.Run(() => FormatExpressionAsync(expression));
                return task.Result;
            }
            return "";
        }

        /// <summary>
        /// A format worker that failed shows its error in the progress window and gives the menus
        /// back; the caller then asks to save nothing.
        /// </summary>
        private bool FormatFailed(RunWorkerCompletedEventArgs e, Progress progress)
        {
            // A worker that ended without an exception lets the caller go on to refresh and save.
            if (e.Error == null) return false;
            progress.Done(e.Error.Message);
            EnableMenuItemMA(true);
            return true;
        }

        private DialogResult MessageBoxAskSaveDaxFormat()
        {
            string message = "For columns and tables, " +
                   "saving the formatted expression(s) to file may require a refresh in Power BI Desktop.\n\n" +
                   "Yes: Change expression(s) in the Power BI file\n" +
                   "No: Only display formatted expression(s) in Power BI Helper";
            // Only Yes and No are offered, so closing the dialog cannot give a third answer.
            return MessageBox.Show(message, "Do you want to save the expression(s) to file?", MessageBoxButtons.YesNo);
        }

        /// <summary>  
        ///     Format DAX function using DAX Formatter (https://www.daxformatter.com/) as an async call
        /// </summary>  
        /// <param name="expression">DAX expression which you want to format in string</param>
        /// <returns>The formatted DAX expression</returns>
        private async Task<string> FormatExpressionAsync(string expression)
        {
            return await Task.Run(() =>
            {
                try
                {
                    // SecurityProtocol is a process-wide setting, so from now on it also applies
                    // to every other connection the application opens this way.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    // The service endpoint comes from the application settings.
                    string url = Settings.Default.DaxFormatterUrl;

                    // The service is sent the expression with a leading "=". It is stripped,
                    // together with surrounding newlines, from the reply.
                    string dax = expression;
                    // TrimStart is used only for the check, so the expression is sent with its
                    // leading whitespace: SUM(T[x]) is sent as =SUM(T[x]).
                    if (!expression.TrimStart().StartsWith("="))
                    {
                        dax = "=" + expression;
                    }

                    // The request fixes a period as decimal separator and a comma as list
                    // separator, along with the other options, for every expression.
                    string data = Newtonsoft.Json.JsonConvert.SerializeObject(new { Dax = dax, MaxLineLength = 1, DecimalSeparator = ".", ListSeparator = ",", SkipSpaceAfterFunctionName = false });

                    System.Net.Http.HttpContent content = new System.Net.Http.StringContent(data);
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                    // The client and its answer are disposed when the call ends.
                    using System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();

                    client.DefaultRequestHeaders.Add("Accept", "application/json; charset=UTF-8");

                    using System.Net.Http.HttpResponseMessage msg = client.PostAsync(url, content).Result;

                    string result = msg.Content.ReadAsStringAsync().Result;
                    // A reply that is not a JSON object fails the cast, and the catch below
                    // returns the input.
                    JObject j = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(result);

                    // When the service reports errors, or any exception occurs (network, parse,
                    // missing field), the expression is returned as it was given, without the "="
                    // added above. Formatting never throws to the caller.
                    if (j["errors"].Count() != 0)
                    {
                        return expression;
                    }
                    else
                    {
                        // A reply of "=\r\nSUM ( T[x] )\r\n" is trimmed of outer whitespace and
                        // then of any leading '=', CR and LF characters, giving SUM ( T[x] ).
                        return j["formatted"].ToString().Trim().TrimStart("=\r\n".ToCharArray());
                    }
                }
                catch (Exception)
                {
                    return expression;
                }
            }
            );
        }

        private void btnServiceExport_Click(object sender, EventArgs e)
        {
            ExportServiceToDocument();
        }

        private void btnExportToDocument_Click(object sender, EventArgs e)
        {
            ExportToDocument();
        }

        private void btnDefaultDoc_Click(object sender, EventArgs e)
        {
            InitializeDocumentationSetting();
        }

        private void miFormatAll1_Click(object sender, EventArgs e)
        {
            BackupFile();
            // The bar's maximum is the count of columns, tables and measures plus 3, while the
            // worker reports one step per row; 10 columns, 2 tables and 5 measures give a maximum
            // of 20 and 17 steps.
            int totalNumFormatted = Shared_Objects.dtColumns.Rows.Count +
                                        Shared_Objects.dtTables.Rows.Count +
                                        ((DataTable)dgvMeasures.DataSource).Rows.Count +
                                        3;

            Progress progress = new Progress(totalNumFormatted, "Formatting all expressions");
            progress.Show();

            var worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            // DoWork runs on a worker thread and reads the grid's DataSource; the DataRows bound to
            // grids are edited on the UI thread. Each call blocks on the formatting service, and
            // measures are saved one by one as they are formatted.
            worker.DoWork += (send, eve) =>
            {
                var currentWorker = send as BackgroundWorker;
                //Formatting measures
                foreach (DataRow dr in ((DataTable)dgvMeasures.DataSource).Rows)
                {
                    // Progress is reported before each item, so a step marks an item started
                    // rather than finished.
                    currentWorker.ReportProgress(1);
                    FormatMeasureExpression(dr.Field<String>("Name"), dr.Field<String>("Table"));
                }

                //Formatting columns
                foreach (DataRow dr in Shared_Objects.dtColumns.Rows)
                {
                    currentWorker.ReportProgress(1);
                    // Non-calculated columns return false and are passed over.
                    FormatColumnExpression(dr.Field<String>("Name"), dr.Field<String>("Table Name"));
                }

                //Formatting tables
                foreach (DataRow dr in Shared_Objects.dtTables.Rows)
                {
                    currentWorker.ReportProgress(1);
                    // Tables with no partitions or a non-calculated first partition are passed
                    // over.
                    FormatTableExpression(dr.Field<String>("Name"));
                }
            };
            // BackgroundWorker raises ProgressChanged on the thread that started it, here the UI
            // thread, so the progress window can be updated directly.
            worker.ProgressChanged += (senderReport, eventReport) =>
            {
                progress.Increment(1);
            };
            // RunWorkerCompleted also runs on the UI thread; on an error the method returns before
            // the save prompt, but measures formatted before the error are already saved.
            worker.RunWorkerCompleted += (senderComplete, eventComplete) =>
            {
                if (FormatFailed(eventComplete, progress)) return;
                //Update expression textbox
                if (dgvTables.SelectedRows.Count > 0)
                {
                    string tableSelected = dgvTables.SelectedRows[0].Cells["Name"].Value.ToString();

                    // The table box is refreshed only under the same calculated-partition test
                    // used in FormatTableExpression, so the cast below holds.
                    if(server.Databases[DBName].Model.Tables[tableSelected].Partitions.Count > 0 &&
                        server.Databases[DBName].Model.Tables[tableSelected].Partitions.First().SourceType == PartitionSourceType.Calculated)
                    txtTableExpression.Text = ((CalculatedPartitionSource)server.Databases[DBName].Model.Tables[tableSelected].Partitions.First().Source).Expression;
                }

                if (dgvColumns.SelectedRows.Count != 0)
                {
                    string c_name = dgvColumns.SelectedRows[0].Cells["Name"].Value.ToString();
                    string c_table = dgvColumns.SelectedRows[0].Cells["Table Name"].Value.ToString();
                    if (server.Databases[DBName].Model.Tables[c_table].Columns[c_name].Type == ColumnType.Calculated)
                    {
                        txtColumnExpression.Text = ((CalculatedColumn)server.Databases[DBName].Model.Tables[c_table].Columns[c_name]).Expression;
                    }
                }

                if (dgvMeasures.SelectedRows.Count > 0)
                {
                    //Update measure textbox expression
                    string m_name = dgvMeasures.SelectedRows[0].Cells["Name"].Value.ToString();
                    string m_table = dgvMeasures.SelectedRows[0].Cells["Table"].Value.ToString();

                    txtMeasureExpression.Text = server.Databases[DBName].Model.Tables[m_table].Measures[m_name].Expression;
                }

                // The progress window is closed before the save question is asked.
                progress.Done("Formatted all expressions");
                //Save all changes
                if (MessageBoxAskSaveDaxFormat() == DialogResult.Yes)
                {
                    server.Databases[DBName].Model.SaveChanges();
                }
            };
            worker.RunWorkerAsync();
        }

        private void NavigateToDocsPage(object sender, EventArgs e)
        {
            this.tabMenu.SelectedTab = this.tabPageDocs;
        }

        private void NavigateToAboutPage(object sender, EventArgs e)
        {
            this.tabMenu.SelectedTab = this.tabPageAbout;
        }

        private void btnHeadColor_Click(object sender, EventArgs e)
        {
            if (colorDialog1.ShowDialog() == DialogResult.OK)
            {
                btnHeadColor.BackColor = colorDialog1.Color;
            }
        }

        private void btnTableColor_Click(object sender, EventArgs e)
        {
            if (colorDialog1.ShowDialog() == DialogResult.OK)
            {
                btnTableColor.BackColor = colorDialog1.Color;
            }
        }

        private void btnHeadBgColor_Click(object sender, EventArgs e)
        {
            if (colorDialog1.ShowDialog() == DialogResult.OK)
            {
                btnHeadBgColor.BackColor = colorDialog1.Color;
            }
        }

        private void btnTableBgColor_Click(object sender, EventArgs e)
        {
            if (colorDialog1.ShowDialog() == DialogResult.OK)
            {
                btnTableBgColor.BackColor = colorDialog1.Color;
            }
        }

        private void btnResetDocCb_Click(object sender, EventArgs e)
        {
            // Every documentation section box is checked again, while formatting all expressions
            // before export is switched off.
            this.htmlOutApp.Checked = this.htmlOutBook.Checked = this.htmlOutConfig.Checked = this.htmlOutDashboard.Checked
                = this.htmlOutDF.Checked = this.htmlOutDSet.Checked = this.htmlOutDSource.Checked
                = this.htmlOutGW.Checked = this.htmlOutListAll.Checked = this.htmlOutMScript.Checked
                = this.htmlOutPage.Checked = this.htmlOutPartition.Checked = this.htmlOutRelationship.Checked
                = this.htmlOutReport.Checked = this.htmlOutUnusedAll.Checked = this.htmlOutUnusedTable.Checked
                = this.htmlOutUsedAll.Checked = this.htmlOutUsedTable.Checked = this.htmlOutVis.Checked
                = this.htmlOutWS.Checked = true;
            this.cbExportFormatAll.Checked = false;
        }

        private void btnFormatAllDax_Click(object sender, EventArgs e)
        {
            // Runs the same format-all flow as the menu item, with the same backup and save
            // prompt.
            miFormatAll1_Click(sender, e);
        }

        private void miFormatAllC_Click(object sender, EventArgs e)
        {
            BackupFile();
            // One spare step over the number of column rows, since the worker reports one step per
            // row.
            int totalNumFormatted = Shared_Objects.dtColumns.Rows.Count + 1;

            Progress progress = new Progress(totalNumFormatted, "Formatting all columns");
            // The menus stay disabled while the worker runs; they come back either after a normal
            // finish or through FormatFailed on an error.
            EnableMenuItemMA(false); progress.Show();

            var worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += (send, eve) =>
            {
                var currentWorker = send as BackgroundWorker;
                //Formatting columns
                foreach (DataRow dr in Shared_Objects.dtColumns.Rows)
                {
                    currentWorker.ReportProgress(1);
                    FormatColumnExpression(dr.Field<String>("Name"), dr.Field<String>("Table Name"));
                }
            };
            worker.ProgressChanged += (senderReport, eventReport) =>
            {
                progress.Increment(1);
            };
            worker.RunWorkerCompleted += (senderComplete, eventComplete) =>
            {
                if (FormatFailed(eventComplete, progress)) return;

                // Only the selected column's box is refreshed, and only when that column is
                // calculated.
                if (dgvColumns.SelectedRows.Count != 0)
                {
                    string c_name = dgvColumns.SelectedRows[0].Cells["Name"].Value.ToString();
                    string c_table = dgvColumns.SelectedRows[0].Cells["Table Name"].Value.ToString();
                    if (server.Databases[DBName].Model.Tables[c_table].Columns[c_name].Type == ColumnType.Calculated)
                    {
                        txtColumnExpression.Text = ((CalculatedColumn)server.Databases[DBName].Model.Tables[c_table].Columns[c_name]).Expression;
                    }
                }

                progress.Done("Formatted all columns");
                EnableMenuItemMA(true);
                //Save all changes
                if (MessageBoxAskSaveDaxFormat() == DialogResult.Yes)
                {
                    server.Databases[DBName].Model.SaveChanges();
                }
            };
            worker.RunWorkerAsync();
        }
    }
}
