using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.AnalysisServices.Tabular;
using Power_BI_Helper_Application.Properties;

namespace Power_BI_Helper_Application
{
    public partial class Form1 : Form
    {
        #region M script

        /// <summary>
        /// Power Query M library functions that the M views colour.
        /// </summary>
        private static readonly string[] MFunctions = new string[]
        {
            "Binary.Decompress", "Binary.FromText", "Binary.ToText",
            "Csv.Document", "Excel.CurrentWorkbook", "Excel.Workbook", "File.Contents", "Folder.Contents", "Folder.Files",
            "Json.Document", "Xml.Tables", "Web.Contents", "Web.Page", "OData.Feed", "SharePoint.Files", "SharePoint.Tables",
            "Sql.Database", "Sql.Databases", "Odbc.DataSource", "Oracle.Database", "AnalysisServices.Database", "PowerBI.Dataflows",
            "Table.AddColumn", "Table.AddIndexColumn", "Table.Buffer", "Table.Combine", "Table.ColumnNames", "Table.Distinct",
            "Table.ExpandListColumn", "Table.ExpandRecordColumn", "Table.ExpandTableColumn", "Table.FillDown", "Table.FirstN",
            "Table.FromList", "Table.FromRecords", "Table.FromRows", "Table.Group", "Table.Join", "Table.NestedJoin",
            "Table.Pivot", "Table.PromoteHeaders", "Table.RemoveColumns", "Table.RemoveRowsWithErrors", "Table.RenameColumns",
            "Table.ReorderColumns", "Table.ReplaceValue", "Table.RowCount", "Table.SelectColumns", "Table.SelectRows",
            "Table.Skip", "Table.Sort", "Table.SplitColumn", "Table.ToRecords", "Table.ToRows", "Table.TransformColumns",
            "Table.TransformColumnTypes", "Table.UnpivotOtherColumns", "Table.Unpivot",
            "List.Accumulate", "List.Average", "List.Combine", "List.Contains", "List.Count", "List.Dates", "List.Distinct",
            "List.First", "List.Generate", "List.Last", "List.Max", "List.Min", "List.Numbers", "List.RemoveNulls",
            "List.Select", "List.Sort", "List.Sum", "List.Transform", "List.Zip",
            "Record.Field", "Record.FieldNames", "Record.FromList", "Record.ToTable",
            "Text.BeforeDelimiter", "Text.AfterDelimiter", "Text.Combine", "Text.Contains", "Text.End", "Text.From",
            "Text.Length", "Text.Lower", "Text.Middle", "Text.PadStart", "Text.Proper", "Text.Replace", "Text.Split",
            "Text.Start", "Text.StartsWith", "Text.EndsWith", "Text.Trim", "Text.Upper",
            "Number.From", "Number.Round", "Number.RoundDown", "Number.RoundUp", "Number.ToText", "Int64.Type",
            "Date.AddDays", "Date.AddMonths", "Date.Day", "Date.DayOfWeek", "Date.EndOfMonth", "Date.From", "Date.Month",
            "Date.StartOfMonth", "Date.ToText", "Date.Year", "DateTime.Date", "DateTime.From", "DateTime.LocalNow",
            "DateTimeZone.UtcNow", "Duration.Days", "Duration.From", "Time.From", "Logical.From",
            "Splitter.SplitTextByDelimiter", "Comparer.OrdinalIgnoreCase", "Replacer.ReplaceText", "Replacer.ReplaceValue",
            "Expression.Evaluate", "Value.Type"
        };

        private string[] GetMFunctionsDefinitions()
        {
            return MFunctions;
        }

        /// <summary>
        /// An M script as coloured HTML for the M views. Markup characters in the script are shown
        /// as text, line breaks become br tags and indentation is kept.
        /// </summary>
        private string BeautifiedMScript(string M)
        {
            if (string.IsNullOrEmpty(M))
                return string.Empty;
            // Coloured before the line breaks go, so that a comment over several lines is
            // coloured whole, as in the export.
            M = ColourMScript(M);
            M = M.Replace("\r\n", "\n").Replace("\n", "<br/>");
            return "<div style=\"font-family: consolas, monospace; white-space: pre-wrap\">" + M + "</div>";
        }

        #endregion

        #region Model

        private void ExportColumns()
        {
            try
            {
                string heading = "<hr></hr>";
                heading = heading + "<br></br>";
                heading = heading + "<h3>" + "<div>List of Columns:</div>" + "</h3>";
                heading = heading + "<br></br>";
                // "Table" repeats "Table Name", so it is left out; expressions keep their layout.
                htmlOutput = htmlOutput + heading + ExportDatatableToHtml(Shared_Objects.dtColumns, new string[] { "Table" }, new string[] { "Expression" });
            }
            catch (Exception ex)
            {
                Log.LogError(ex.Message, "Export Columns");
            }
        }

        /// <summary>
        /// Adds a row to Shared_Objects.dtColumns for each column of the table, leaving out the
        /// engine's own RowNumber column.
        /// </summary>
        private void RefreshColumnsForTable(Table t)
        {
            foreach (Column c in t.Columns)
            {
                if (c.Type == ColumnType.RowNumber)
                    continue;
                DataRow r = Shared_Objects.dtColumns.NewRow();
                r["Name"] = c.Name;
                r["Table Name"] = t.Name;
                r["Table"] = t.Name;
                r["Type"] = c.Type == ColumnType.Calculated ? "Calculated Column" : "Data Column";
                r["Data Type"] = c.DataType.ToString();
                r["Is Hidden"] = c.IsHidden;
                r["Description"] = c.Description ?? string.Empty;
                CalculatedColumn calculated = c as CalculatedColumn;
                r["Expression"] = calculated != null && calculated.Expression != null ? calculated.Expression : string.Empty;
                Shared_Objects.dtColumns.Rows.Add(r);
            }
        }

        /// <summary>
        /// Before the model is changed, copies its Power BI file into the backup folder under a
        /// timestamped name, when backups are switched on. The file is the one of the chosen
        /// Desktop model, or else the open report.
        /// </summary>
        private void BackupFile()
        {
            if (!visBackupCheck.Checked)
                return;
            string source = lblPBIXFilePath.Text;
            PowerBIInstance pbi = (cmbModelsList.SelectedItem as ComboboxItem)?.Value as PowerBIInstance;
            if (!chkXMLA.Checked && pbi != null && !string.IsNullOrEmpty(pbi.Path))
                source = pbi.Path;
            if (string.IsNullOrEmpty(source) || !File.Exists(source))
            {
                Log.LogError("No Power BI file to back up", "Backup File");
                return;
            }

            string folder = string.IsNullOrEmpty(txtboxVisDir.Text) ? Settings.Default.ExportBackupPath : txtboxVisDir.Text;
            try
            {
                Directory.CreateDirectory(folder);
                string target = Path.Combine(folder, Path.GetFileNameWithoutExtension(source) + " " + DateTime.Now.ToString("yyyyMMdd HHmmss") + Path.GetExtension(source));
                File.Copy(source, target, true);
                if (Settings.Default.DisplayBackupMessage)
                    MessageBox.Show("The file has been backed up to: " + target, "Backup");
            }
            catch (Exception ex)
            {
                Log.LogError(ex.Message, "Backup File");
                MessageBox.Show("The backup of the file failed: " + ex.Message, "Backup");
            }
        }

        /// <summary>
        /// The backup switch and folder on the further-analysis page and their twins on the
        /// settings page, and the backup message switch, keep the settings and each other.
        /// </summary>
        private void BackupSetting_Changed(object sender, EventArgs e)
        {
            if (sender == cbDisplayBackup)
                Settings.Default.DisplayBackupMessage = cbDisplayBackup.Checked;
            else if (sender is CheckBox)
                Settings.Default.BackupChecked = visBackupCheck.Checked = visBackupCheck1.Checked = ((CheckBox)sender).Checked;
            else
                Settings.Default.ExportBackupPath = txtboxVisDir.Text = txtboxVisDir1.Text = ((TextBox)sender).Text;
        }

        /// <summary>
        /// The export folders on the settings page, and the audit folder and zip switch with their
        /// twins on the audit page, keep their settings and each other. A setting is set only when
        /// it changes: the page's refresh after a reload puts the saved values in the boxes.
        /// </summary>
        private void ExportSetting_Changed(object sender, EventArgs e)
        {
            string name = sender == tbCsvDir ? "ExportcsvPath" : sender == tbHtmlDir ? "ExporthtmlPath" : sender == tbMDir ? "ExportMScriptPath"
                : sender == tbServiceReportDir ? "ExportServiceReportPath" : sender is CheckBox ? "ZipAuditCheck" : "ExportAuditPath";
            object value = sender is CheckBox ? (object)((CheckBox)sender).Checked : ((TextBox)sender).Text;
            if (!Settings.Default[name].Equals(value))
                Settings.Default[name] = value;
            if (sender is CheckBox)
                cbAuditZip.Checked = cbAuditZip1.Checked = (bool)value;
            else if (name == "ExportAuditPath")
                tbAuditPath.Text = tbAuditPath1.Text = (string)value;
        }

        /// <summary>
        /// The "..." buttons of the settings page's folders pick a folder into the box beside them.
        /// </summary>
        private void SettingFolder_Click(object sender, EventArgs e)
        {
            TextBox box = sender == button7 ? tbCsvDir : sender == button8 ? tbHtmlDir : sender == button12 ? tbMDir
                : sender == button14 ? tbServiceReportDir : txtboxVisDir1;
            FolderBrowserDialog fd = new FolderBrowserDialog();
            if (fd.ShowDialog() == DialogResult.OK)
                box.Text = fd.SelectedPath;
        }

        /// <summary>
        /// Hides the selected fields of the not-used list in the model and saves it.
        /// </summary>
        private void miHideColumn_Click(object sender, EventArgs e)
        {
            List<DataGridViewRow> rows = dgvNotUsedColumns.SelectedCells.Cast<DataGridViewCell>()
                .Select(cell => cell.OwningRow).Where(row => !row.IsNewRow).Distinct().ToList();
            if (rows.Count == 0 || server == null || string.IsNullOrEmpty(DBName))
                return;

            BackupFile();
            try
            {
                var model = server.Databases[DBName].Model;
                foreach (DataGridViewRow row in rows)
                {
                    string table = row.Cells["Table Name"].Value.ToString();
                    string name = row.Cells["Name"].Value.ToString();
                    if (row.Cells["Type"].Value.ToString() == "Measure")
                        model.Tables[table].Measures[name].IsHidden = true;
                    else
                        model.Tables[table].Columns[name].IsHidden = true;
                    DataRowView item = row.DataBoundItem as DataRowView;
                    if (item != null)
                        item.Row["Is Hidden"] = true;
                }
                model.SaveChanges();

                Loading = true;
                RefreshTables();
                Loading = false;
            }
            catch (Exception ex)
            {
                Loading = false;
                Log.LogError(ex.Message, "Hide Columns");
                MessageBox.Show(ex.Message, "Hide Columns");
            }
        }

        private void miSelectAll_Click(object sender, EventArgs e)
        {
            dgvNotUsedColumns.SelectAll();
        }

        #endregion

        #region DMV

        /// <summary>
        /// Runs the chosen DMV on the connected model and shows its rows.
        /// </summary>
        private void dgvDMVs_SelectionChanged(object sender, EventArgs e)
        {
            if (dgvDMVs.SelectedCells.Count == 0 || string.IsNullOrEmpty(ConnectionString))
                return;
            string name = Convert.ToString(dgvDMVs.SelectedCells[0].OwningRow.Cells["Name"].Value);
            // The name goes into the query text, so only a plain rowset name is accepted.
            if (!Regex.IsMatch(name, "^[A-Za-z_]+$"))
                return;
            dgvDMVResult.ReadOnly = true;
            dgvDMVResult.DataSource = GetTableFromDB("select * from $SYSTEM." + name);
        }

        private void btnExportDMV_Click(object sender, EventArgs e)
        {
            DataTable dt = dgvDMVResult.DataSource as DataTable;
            if (dt == null || dt.Columns.Count == 0)
            {
                MessageBox.Show("Choose a DMV with a result first!");
                return;
            }
            string name = "DMV";
            if (dgvDMVs.SelectedCells.Count > 0)
                name = Convert.ToString(dgvDMVs.SelectedCells[0].OwningRow.Cells["Name"].Value);

            saveExportTable.Filter = "CSV Files (*.csv)|*.csv";
            saveExportTable.RestoreDirectory = true;
            saveExportTable.FileName = name + " " + DateTime.Now.ToString("yyyyMMdd HHmmss") + ".csv";
            if (saveExportTable.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    WriteDataTableToCsv(dt, saveExportTable.FileName);
                    MessageBox.Show("Export to CSV is Done!");
                }
                catch (Exception ex)
                {
                    Log.LogError(ex.Message, "Export DMV");
                    MessageBox.Show(ex.Message, "Export DMV");
                }
            }
        }

        #endregion

        private void btnPBIXToCompare_Click(object sender, EventArgs e)
        {
            ComparePBIX();
        }
    }
}
