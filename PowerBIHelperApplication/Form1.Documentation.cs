/*
 * Loads a chosen Power BI model into the model-analysis grids and writes HTML documentation from
 * them. Picking an entry in cmbModelsList starts the loading path. It connects to a local instance
 * by its port, or to an XMLA database, and fills the relationship, column-size and partition
 * grids. ExportToDocument then builds its HTML in the shared htmlOutput field on a
 * BackgroundWorker, and ExportTables and the other Export helpers append to that same field; the
 * file is written only when the worker completes. ExportServiceToDocument does the same for
 * service data on the UI thread, and every table passes through an ExportDatatableToHtml overload
 * that HTML-encodes each header and cell.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using Microsoft.AnalysisServices.Tabular;
using Microsoft.Rest;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Newtonsoft.Json.Linq;
using System.Text;
using Microsoft.AnalysisServices;
using System.Drawing;
using System.Management;
using System.Management.Instrumentation;
using System.Configuration.Install;

namespace Power_BI_Helper_Application
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Appends a "List of Tables" section to htmlOutput rather than returning it, so it only
        /// makes sense while an export is assembling that field.
        /// </summary>
        private void ExportTables()
        {
            try
            {
                string heading = "<hr></hr>";
                heading = heading + "<br></br>";
                heading = heading + "<h3>" + "<div>List of Tables:</div>" + "</h3>";
                heading = heading + "<br></br>";
                // The Source column goes in the expression list, so each table's source text is
                // wrapped in pre and keeps its line breaks and indentation in the document.
                htmlOutput = htmlOutput + heading + ExportDatatableToHtml(Shared_Objects.dtTables, new string[] { "" }, new string[] {  "Source"});
            }
            catch (Exception ex)
            {
                // A failure is logged and the rest of the export goes on without this section.
                Log.LogError(ex.Message, "Export Tables");
            }
        }

        /// <summary>
        /// Rebuilds the relationships grid from the connected model. It defines the shared
        /// relationships table, binds it, then adds one row per relationship in the database named
        /// by DBName.
        /// </summary>
        private void CheckRelationships()
        {
            try
            {
                dgvRelationships.AllowUserToAddRows = false;
                dgvRelationships.AllowUserToDeleteRows = false;
                dgvRelationships.ReadOnly = true;
                // DefineRelationshipsTable runs before the grid is bound and filled, so rows from
                // a previous model are not kept.
                Table_Functions.DefineRelationshipsTable();
                dgvRelationships.DataSource = Shared_Objects.dtRelationships;

                // With no databases, as on a live connection with no local model, the grid stays
                // bound to the empty table.
                if (server.Databases.Count == 0)
                {
                    return;
                }
                #region Relationship
                // The foreach casts each relationship in the model to SingleColumnRelationship,
                // reading its single from and to columns.
                foreach (SingleColumnRelationship sr in server.Databases[DBName].Model.Relationships)
                {
                    DataRow dr = Shared_Objects.dtRelationships.NewRow();
                    // The enum values are stored as text, and CrossFilteringBehavior must read
                    // exactly "BothDirections" for ColourRelationships to mark the row red.
                    dr["Name"] = sr.Name;
                    dr["CrossFilteringBehavior"] = sr.CrossFilteringBehavior.ToString();
                    dr["FromCardinality"] = sr.FromCardinality.ToString();
                    dr["FromColumn"] = sr.FromColumn.Name;
                    dr["FromTable"] = sr.FromTable.Name;
                    // IsActive is stored as a bool because ColourRelationships casts the cell
                    // straight to bool.
                    dr["IsActive"] = sr.IsActive;
                    dr["IsRemoved"] = sr.IsRemoved;
                    dr["JoinOnDateBehavior"] = sr.JoinOnDateBehavior.ToString();
                    dr["RelyOnReferentialIntegrity"] = sr.RelyOnReferentialIntegrity;
                    dr["SecurityFilteringBehavior"] = sr.SecurityFilteringBehavior.ToString();
                    dr["State"] = sr.State;
                    dr["ToCardinality"] = sr.ToCardinality.ToString();
                    dr["ToColumn"] = sr.ToColumn.Name;
                    dr["ToTable"] = sr.ToTable.Name;
                    dr["Type"] = sr.Type;
                    Shared_Objects.dtRelationships.Rows.Add(dr);
                }
                // This runs after the rows are added, so the bound grid already shows them.
                ColourRelationships();
                #endregion
            }
            catch (Exception ex)
            {
                // Any failure, including one partway through the loop, leaves the rows added so
                // far in the grid and logs the message.
                Log.LogError(ex.Message, "Check Relationships");
            }
        }

        /// <summary>
        /// Both-direction filtering is marked red, and this takes priority over orange for
        /// inactive relationships. The grid makes its rows anew, without their colours, when it
        /// binds again (as when it is first shown), so this runs then too.
        /// </summary>
        private void ColourRelationships()
        {
            // Only rows that meet a condition are given a colour. Rows that meet neither keep the
            // grid's default style.
            foreach (DataGridViewRow row in dgvRelationships.Rows)
            {
                if (row.Cells["CrossFilteringBehavior"].Value.ToString() == "BothDirections")
                    row.DefaultCellStyle.BackColor = Color.Red;
                else if(!(bool)row.Cells["IsActive"].Value)
                    row.DefaultCellStyle.BackColor = Color.Orange;
            }
        }

        /// <summary>
        /// Fires after each binding so the colours come back when the grid rebuilds its rows.
        /// </summary>
        private void dgvRelationships_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            ColourRelationships();
        }

        private void btnSearchColumn_Click(object sender, EventArgs e)
        {
            // The first check box switches the search to Description, and the second widens it
            // from the selected table to all tables.
            FilterColumns(txtSearchColumn.Text, chkSearchColumn.Checked, chkColSearchAllTables.Checked);
        }

        /// <summary>
        /// Rebinds dgvColumns to a filtered view of the shared columns table. The filter is by
        /// table and by a case-insensitive substring of Name or Description.
        /// </summary>
        private void FilterColumns(string search, bool isDescription, bool all)
        {
            // Both sides are upper-cased, so the match ignores case. For example, " sales "
            // becomes "SALES" and matches a column named "Total Sales".
            search = search.Trim().ToUpper();
            string searchCol = "Name";
            if (isDescription) searchCol = "Description";
            
            // With the all-tables box checked or no cell selected in dgvTables, no table filter
            // applies.
            if (all || dgvTables.SelectedCells.Count == 0)
            {
                if (string.IsNullOrEmpty(search))
                {
                    // An empty search shows every column.
                    dgvColumns.DataSource = Shared_Objects.dtColumns.AsEnumerable().ToView(Shared_Objects.dtColumns);
                }
                else
                {
                    dgvColumns.DataSource = (from x in Shared_Objects.dtColumns.AsEnumerable()
                                             where x[searchCol].ToString().ToUpper().Contains(search)
                                             select x).ToView(Shared_Objects.dtColumns);
                }
            }
            
            else
            {
                if (string.IsNullOrEmpty(search))
                {
                    // The table is taken from the Name cell of the row that owns the first
                    // selected cell. It must equal the column's "Table Name" exactly, since this
                    // comparison keeps case.
                    dgvColumns.DataSource = (from x in Shared_Objects.dtColumns.AsEnumerable()
                                             where x["Table Name"].ToString() == dgvTables.SelectedCells[0].OwningRow.Cells["Name"].Value.ToString()
                                             select x).ToView(Shared_Objects.dtColumns);
                }
                else
                {
                    dgvColumns.DataSource = (from x in Shared_Objects.dtColumns.AsEnumerable()
                                             where x["Table Name"].ToString() == dgvTables.SelectedCells[0].OwningRow.Cells["Name"].Value.ToString() &&
                                             x[searchCol].ToString().ToUpper().Contains(search)
                                             select x).ToView(Shared_Objects.dtColumns);
                }
            }
        }

        /// <summary>
        /// Works like FilterColumns but reads its inputs straight from the measure controls. It
        /// matches on dtMeasures' "Table" column, and binds a copied DataTable made with ToTable
        /// instead of a view.
        /// </summary>
        private void FilterMeasures()
        {
            string search = txtMeasureSearch.Text.Trim().ToUpper();
            bool all = chkMeasureSearchAllTables.Checked;
            string searchCol = "Name";
            if (chkMeasureSearch.Checked)
                searchCol = "Description";

            if (all || dgvTables.SelectedCells.Count == 0)
            {
                if (string.IsNullOrEmpty(search))
                {
                    // ToTable gives the grid a separate copy, so edits to dtMeasures after this
                    // are not seen until the filter runs again.
                    dgvMeasures.DataSource = dtMeasures.AsEnumerable().ToView(dtMeasures).ToTable();
                }
                else
                {
                    dgvMeasures.DataSource = (from x in dtMeasures.AsEnumerable()
                                              where x[searchCol].ToString().ToUpper().Contains(search)
                                              select x).ToView(dtMeasures).ToTable();
                }
            }
            else
            {
                if (string.IsNullOrEmpty(search))
                {
                    // The selected table's name must equal the measure's "Table" value exactly,
                    // case included.
                    dgvMeasures.DataSource = (from x in dtMeasures.AsEnumerable()
                                              where x["Table"].ToString() == dgvTables.SelectedCells[0].OwningRow.Cells["Name"].Value.ToString()
                                              select x).ToView(dtMeasures).ToTable();
                }
                else
                {
                    dgvMeasures.DataSource = (from x in dtMeasures.AsEnumerable()
                                              where x["Table"].ToString() == dgvTables.SelectedCells[0].OwningRow.Cells["Name"].Value.ToString() &&
                                              x[searchCol].ToString().ToUpper().Contains(search)
                                              select x).ToView(dtMeasures).ToTable();
                }
            }
        }

        /// <summary>
        /// FilterMeasures reads dtMeasures, so RefreshMeasures runs first and the filter covers
        /// whatever that leaves in the table.
        /// </summary>
        private void btnMeasureSearch_Click(object sender, EventArgs e)
        {
            RefreshMeasures();
            FilterMeasures();
        }

        private void btnExtractM_Click(object sender, EventArgs e)
        {
        }
        private void ExtractMCompare()
        {
            string tempPath = Path.GetTempPath() + "\\pbihelper2\\";

        }

        private void btnCopyMScript_Click(object sender, EventArgs e)
        {
            CopyM();
         }

        /// <summary>
        /// Copies the whole M script when the select-all box is checked. Otherwise it copies only
        /// the selected text.
        /// </summary>
        private void CopyM()
        {
            if (chkSelectAllM.Checked)
                Clipboard.SetText(txtMScript.Text);
            else if (txtMScript.SelectionLength > 0)
                Clipboard.SetText(txtMScript.SelectedText);
        }

        /// <summary>
        /// Saves the M script by copying the extracted Section1.m file from the temp folder, not by
        /// writing the text box contents.
        /// </summary>
        private void btnSaveMScript_Click(object sender, EventArgs e)
        {
            if (saveFileM.ShowDialog() == DialogResult.OK)
            {
                // GetTempPath already ends in a separator, so the added backslash gives a doubled
                // separator, which Windows path APIs accept.
                string filePathM = Path.GetTempPath() + "\\pbihelper\\DataMashup~\\Formulas\\Section1.m";
                // If the extracted file is missing, the dialog's choice is dropped silently and no
                // file or message appears.
                if (File.Exists(filePathM))
                {
                    // The overwrite flag replaces any file the user picked in the save dialog.
                    File.Copy(filePathM, saveFileM.FileName, true);
                    MessageBox.Show("M script saved into the File: " + saveFileM.FileName);
                }
            }
        }

        /// <summary>
        /// Clears every control of the model-analysis tab and redefines the shared tables, so
        /// nothing from the previous model shows while the next one loads.
        /// </summary>
        private void ResetModelAnalysisTab()
        {
            dgvTableDependency.DataSource = new DataTable();
            dgvColumnDependency.DataSource = new DataTable();
            tvwHigherCalcs.Nodes.Clear();
            tvwLowerCalcs.Nodes.Clear();
            Table_Functions.DefineAllTables();
            txtRoleExpression.Text = txtTableExpression.Text = txtColumnExpression.Text = txtMeasureExpression.Text = string.Empty;
            lbxRoleTables.Items.Clear();
            lbxRoles.Items.Clear();
            tvwMeasureDependency.Nodes.Clear();
        }

        /// <summary>
        /// Loads the selected model. A local instance is reached on localhost at its port, while in
        /// XMLA mode the item's value names the database. Both paths end by binding the partition
        /// table to the M script grids.
        /// </summary>
        private void cmbModelsList_SelectedIndexChanged(object sender, EventArgs e)
        {
            ResetModelAnalysisTab();
            // Loading stays true until the last step, so other handlers can tell these grid
            // updates apart from user actions.
            Loading = true;
            DataTable dt; 
            if (!chkXMLA.Checked)
            {
                PowerBIInstance pbi = (PowerBIInstance)((ComboboxItem)cmbModelsList.SelectedItem).Value;
                lblPort.Text = pbi.Port.ToString();
                port = pbi.Port.ToString();
                // An instance with a file path counts as an opened .pbix file. Only then are its
                // contents extracted and its connection file read.
                bool isPBIX = !string.IsNullOrEmpty(pbi.Path);
                if (isPBIX)
                {
                    // The zip is extracted before connecting, because the live-connection branch
                    // below reads the Connections file from the temp pbihelper folder.
                    ExtractPBIXZip(new FileInfo(pbi.Path), false);
                }
                try
                {
                    ConnectionString = "DataSource=localhost:" + port;

                    // A new Server replaces the previous one, and every later query in this form
                    // goes through this field.
                    server = new Server();
                    server.Connect(ConnectionString);
                    // When the local model has tables, the tabs are filled from it and editing
                    // menu items are enabled.
                    if (ModeIsNotLive())
                    {
                        RefreshModelAnalysisTab();
                        EnableMenuItemMA(true);
                        EnableMiHideDelete(true);
                        tbLiveSource.Visible = false;
                    }
                    else
                    {
                        if (isPBIX)
                        {
                            // On a live connection the first entry of the file's Connections array
                            // is taken as the real source, and the server is reconnected there.
                            JObject jsonFile = (JObject)JsonConvert.DeserializeObject(File.ReadAllText(Path.GetTempPath() + "\\pbihelper\\Connections"));
                            ConnectionString = jsonFile["Connections"][0]["ConnectionString"].ToString();
                            server.Disconnect();
                            try
                            {
                                server.Connect(ConnectionString);
                                RefreshModelAnalysisTab();
                            }
                            catch (ArgumentNullException)
                            {
                                // An ArgumentNullException while connecting or refreshing clears
                                // the tab and refreshes again. Any other exception is swallowed,
                                // and the live-connection text is still shown.
                                ResetModelAnalysisTab();
                                RefreshModelAnalysisTab();
                            }
                            catch (Exception)
                            {
                            }
                            // Editing menu items stay disabled for a live connection whether or
                            // not the reconnect worked.
                            EnableMenuItemMA(false);
                            EnableMiHideDelete(false);
                            tbLiveSource.Text = "Live Connection: " + Environment.NewLine + ConnectionString;
                            tbLiveSource.Visible = true;
                        }
                    }
                    if (isPBIX)
                    {
                        // ExtractPBIX runs after the model load for any .pbix, live or not.
                        ExtractPBIX(new FileInfo(pbi.Path));
                    }
                }
                catch (Exception ex)
                {
                    // A failure here is shown to the user, and the method still goes on to query
                    // partitions and reset Loading.
                    MessageBox.Show(ex.Message, "cmbModelList SelectedIndexChanged");
                }
            }
            else
            {
                // In XMLA mode the item's value is the database name used by DBName-based lookups
                // such as CheckRelationships.
                DBName = ((ComboboxItem)cmbModelsList.SelectedItem).Value.ToString();
                RefreshModelAnalysisTab();
            }
            // The same partition table feeds both the M script grid and the first compare grid.
            dt = GetPartitionTable();
            dgvMScript.DataSource = dt;
            RefreshMScriptTextBoxes();
            // Clearing the selection after the text boxes are refreshed leaves no partition row
            // highlighted.
            dgvMScript.ClearSelection();
            dgvCompareM1.DataSource = dt;

            Loading = false;
        }

        /// <summary>
        /// Lists column dictionary sizes from the storage DMV, largest first, in a read-only grid.
        /// </summary>
        private void ColumnSizes()
        {
            // Dividing by 1024 twice turns bytes into megabytes. For example, a dictionary of
            // 5,242,880 bytes shows as 5.
            string query = "SELECT Dimension_name, Attribute_name,(dictionary_size/1024)/1024 as dictionary_size FROM $System.DISCOVER_STORAGE_TABLE_COLUMNS\r\norder by dictionary_size desc";

            DataTable dt = GetTableFromDB(query);
            dgvColumnSizes.AllowUserToAddRows = false;
            dgvColumnSizes.AllowUserToDeleteRows = false;
            dgvColumnSizes.ReadOnly = true;
            dgvColumnSizes.DataSource = dt;
            // Column widths are only set when the query returned rows.
            if (dt.Rows.Count > 0)
            {
                dgvColumnSizes.Columns["Dimension_name"].Width = 200;
                dgvColumnSizes.Columns["Attribute_name"].Width = 400;
                dgvColumnSizes.Columns["dictionary_size"].Width = 200;
            }
        }

        /// <summary>
        /// The order matters, because CheckRelationships ends by colouring the bound relationships
        /// grid.
        /// </summary>
        private void RefreshModelAnalysisTab()
        {
            RefreshTables();
            ColumnSizes();
            RefreshMeasures();
            RefreshRoles();
            CheckRelationships();
        }

        /// <summary>
        /// Returns true when the connected server holds a local model and sets the mode label from
        /// its tables' partition modes. It returns false, with the label set to "Live Connection",
        /// when there is no database.
        /// </summary>
        private bool ModeIsNotLive()
        {
            try
            {
                // A server with no databases is treated as a live connection. The table list and
                // measure views are emptied so nothing stale remains.
                if (server.Databases.Count == 0)
                {
                    lblConnectionMode.Text = "Live Connection";
                    AllTables = new List<string>();
                    txtMeasureExpression.Text = string.Empty;
                    tvwMeasureDependency.Nodes.Clear();
                    return false;
                }

                HashSet<ModeType> modes = new HashSet<ModeType>();
                // Only the first partition of each table is checked, and its mode is added to a
                // set, so duplicates collapse.
                foreach (Microsoft.AnalysisServices.Tabular.Table t in server.Databases[0].Model.Tables)
                {
                    modes.Add(t.Partitions[0].Mode);
                }
                // One distinct mode gives DirectQuery or Import. For example, three Import tables
                // with two shared expressions still show "Mixed", because Import also needs at
                // most one expression.
                if (modes.Count == 1)
                {
                    if (modes.Single() == ModeType.DirectQuery)
                    {
                        lblConnectionMode.Text = ModeType.DirectQuery.ToString();
                    }
                    else if (modes.Single() == ModeType.Import && server.Databases[0].Model.Expressions.Count <= 1)
                    {
                        lblConnectionMode.Text = ModeType.Import.ToString();
                    }
                    else
                    {
                        lblConnectionMode.Text = "Mixed";
                    }
                    return true;
                }
                else
                {
                    // More than one distinct mode, or no tables at all (an empty set), is labelled
                    // "Mixed".
                    lblConnectionMode.Text = "Mixed";
                    return true;
                }
            }
            catch (Exception)
            {
                // Any error while reading the model counts as not live-capable and returns false,
                // leaving the label unchanged.
                return false;
            }
        }

        /// <summary>
        /// Asks for a target file, then builds the whole HTML document on a BackgroundWorker while
        /// a progress window advances. The file is written only in the completion handler.
        /// </summary>
        private void ExportToDocument()
        {
            // htmlOutput is cleared first because the Export helpers called by the worker append
            // to it.
            htmlOutput = string.Empty;
            // These label, text box and combo values are read on the UI thread before the worker
            // starts. The worker only uses these local copies of them.
            string PBIXfile = lblPBIXFileName.Text;
            string MScript = txtMScript.Text;
            string PBIXPath = lblPBIXFilePath.Text;
            string modelName = string.Empty;
            if (cmbModelsList.Items.Count != 0)
                modelName = cmbModelsList.SelectedItem.ToString();
            // A .pbix name is used without its extension, or the model name when there is no file.
            // For example, "Sales.pbix" gives "Sales.htm" as the suggested file name.
            string filename = string.IsNullOrEmpty(PBIXfile) ?  modelName : PBIXfile.Replace(".pbix","");
            if (string.IsNullOrEmpty(filename))
            {
                MessageBox.Show("Connect to the model/file first!");
                return;
            }
            saveFileModel.Filter = "Html Files (*.htm)|*.htm";
            saveFileModel.RestoreDirectory = true;
            saveFileModel.FileName = filename + ".htm";
            // Cancelling the dialog stops before any worker or progress window is created.
            if (saveFileModel.ShowDialog() == DialogResult.Cancel)
                return;
            #region htmlstyle

            string style = GenerateStyleString();
            #endregion
            
            // The progress window has 13 steps, matching the ReportProgress calls made when a
            // .pbix file and a model are both present and partitions are exported. Other paths
            // report fewer steps.
            Progress pro = new Progress(13, "Exporting documents.");
            pro.Show();
            BackgroundWorker bw1 = new BackgroundWorker();
            bw1.WorkerReportsProgress = true;
            bw1.DoWork += new DoWorkEventHandler(
                delegate (object sender, DoWorkEventArgs e)
                {
                    BackgroundWorker bw = sender as BackgroundWorker;
                    #region aboutPBIH
                    // The title block stamps DateTime.Now in the current culture's format.
                    string aboutPBIH = "<br></br>" + "<h1>" + "<div>Power BI Documentation</div>" + "</h1>" +
                    "<br></br>" + "<hr></hr>";
                    aboutPBIH = aboutPBIH + "<h2>" +
                        "<div>Generated by <a href=\"http://pelnelio.example/power-bi-helper\">Power BI Helper</a> (Copyright &copy; <a href=\"http://pelnelio.example\">PELNELIO</a>)."
                        + "</div>" + "<br></br>" + "<div>Date: " + DateTime.Now.ToString() + "</div>" + "<br></br>" + "</h2>";
                    htmlOutput = htmlOutput + "<html>" + style + "<body>" + aboutPBIH; 
                    #endregion

                    #region Visual Part
                    // Visualizations...
                    if (!string.IsNullOrEmpty(PBIXfile))
                    {
                        htmlOutput = htmlOutput + "<h1>" + "<div>------------------******   Visualization    ******---------------------</div>" + "</h1>" + "<br></br>";
                        htmlOutput = htmlOutput + "<h2>" + "<div>File: " + EncodeHtml(PBIXfile) + "</div>" + "</h2>" + "<br></br>";
                        htmlOutput = htmlOutput + "<h3>" + "<div>Path: " + EncodeHtml(PBIXPath) + "</div>" + "</h2>" + "<br></br>";
                        // The connection string is shown only when ModeIsNotLive set the label to
                        // a live connection.
                        if (lblConnectionMode.Text == "Live Connection")
                        {
                            htmlOutput = htmlOutput + "<h3>" + "<div>Connection string: " + EncodeHtml(ConnectionString) + "</div>" + "</h2>" + "<br></br>";
                        }
                    }
                    bw.ReportProgress(1);
                    if (!string.IsNullOrEmpty(PBIXfile))
                    {
                        // Each report section needs both its check box and at least one row in its
                        // shared table; otherwise it is left out.
                        if (htmlOutPage.Checked && Shared_Objects.dtPages.Rows.Count > 0)
                        {
                            htmlOutput = htmlOutput + "<hr></hr>" + "<br></br>" + "<h3>" + "<div>List of Pages:</div>" + "</h3>" + "<br></br>";
                            // ID, Filters and Config are dropped from the pages table.
                            htmlOutput = htmlOutput + ExportDatatableToHtml(Shared_Objects.dtPages, new string[] { "ID", "Filters", "Config" });
                        }
                        bw.ReportProgress(1);
                        if (htmlOutVis.Checked && Shared_Objects.dtVisuals.Rows.Count > 0)
                        {
                            htmlOutput = htmlOutput + "<hr></hr>";
                            // Visuals are grouped per page by matching each page's PageIndex
                            // against dtVisuals.
                            foreach (DataRow dr in Shared_Objects.dtPages.Rows)
                            {
                                htmlOutput = htmlOutput + "<br></br>" + "<h3>" + "<div>Visuals in " + EncodeHtml(dr.Field<string>("DisplayName")) + ":</div>" + "</h3>";
                                DataRow[] visualRows = Shared_Objects.dtVisuals.Select("[PageIndex]=" + dr.Field<int>("PageIndex").ToString());
                                // A page with no visuals keeps its heading but gets no table.
                                if (visualRows.Length == 0)
                                    continue;
                                // CopyToDataTable needs at least one row, which the check above
                                // ensures.
                                DataTable dt = visualRows.CopyToDataTable();
                                // The large JSON-like columns Config, Filters, Query and
                                // DataTransforms are dropped from each visual table.
                                htmlOutput = htmlOutput + ExportDatatableToHtml(dt, new string[] { "Config", "Filters", "Query", "DataTransforms" });
                            }
                        }
                        bw.ReportProgress(1);
                        if (htmlOutBook.Checked && Shared_Objects.dtBookmarks.Rows.Count > 0)
                        {
                            htmlOutput = htmlOutput + "<hr></hr>" + "<br></br>" + "<h3>" + "<div>List of Bookmarks:</div>" + "</h3>" + "<br></br>";
                            htmlOutput = htmlOutput + ExportDatatableToHtml(Shared_Objects.dtBookmarks, new string[] { "ExplorationState", "Options" });
                        }
                        bw.ReportProgress(1);
                        if (htmlOutUsedAll.Checked && Shared_Objects.dtUsedColumns.Rows.Count > 0)
                        {
                            htmlOutput = htmlOutput + "<hr></hr>" + "<br></br>" + "<h3>" + "<div>List of all Columns/Fields/Measures/Expressions Used in Visuals:</div>" + "</h3>" + "<br></br>";
                            htmlOutput = htmlOutput + ExportDatatableToHtml(Shared_Objects.dtUsedColumns);
                        }
                        bw.ReportProgress(1);
                        if (htmlOutUsedTable.Checked && Shared_Objects.dtUsedTables.Rows.Count > 0)
                        {
                            htmlOutput = htmlOutput + "<hr></hr>" + "<br></br>" + "<h3>" + "<div>List of Tables Used in Visuals:</div>" + "</h3>" + "<br></br>";
                            htmlOutput = htmlOutput + ExportDatatableToHtml(Shared_Objects.dtUsedTables);
                        }
                        bw.ReportProgress(1);
                        if (htmlOutUnusedAll.Checked && Shared_Objects.dtNotUsedColumns.Rows.Count > 0)
                        {
                            htmlOutput = htmlOutput + "<hr></hr>" + "<br></br>" + "<h3>" + "<div>List of Columns Not Used in Visuals:</div>" + "</h3>" + "<br></br>";
                            htmlOutput = htmlOutput + ExportDatatableToHtml(Shared_Objects.dtNotUsedColumns);
                        }
                        bw.ReportProgress(1);
                        if (htmlOutUnusedTable.Checked && Shared_Objects.dtNotUsedTables.Rows.Count > 0)
                        {
                            htmlOutput = htmlOutput + "<hr></hr>" + "<br></br>" + "<h3>" + "<div>List of Tables Not Used in Visuals:</div>" + "</h3>" + "<br></br>";
                            htmlOutput = htmlOutput + ExportDatatableToHtml(Shared_Objects.dtNotUsedTables);
                        }
                        bw.ReportProgress(1);
                    }
                    #endregion

                    #region model
                    // The Model heading is written only when the model name is known and at least
                    // one of relationships, partitions or list-all is checked.
                    if (!string.IsNullOrEmpty(modelName) && (htmlOutRelationship.Checked || htmlOutPartition.Checked || htmlOutListAll.Checked))
                    {
                        htmlOutput = htmlOutput + "<h1>" + "<div>------------------******   Model    ******---------------------</div>" + "</h1>" + "<br></br>";
                        htmlOutput = htmlOutput + "<h2>" + "<div>Model: " + EncodeHtml(modelName) + "</div>" + "</h2>" + "<br></br>";
                    }
                    bw.ReportProgress(1);
                    if (!string.IsNullOrEmpty(modelName))
                    {
                        if (htmlOutListAll.Checked)
                        {
                            // These helpers append their sections to htmlOutput directly in this
                            // order: tables, measures, optional live-connection measures, columns,
                            // roles.
                            ExportTables();
                            ExportMeasures();
                            if (lblConnectionMode.Text == "Live Connection")
                            {
                                ExportRLMeasures();
                            }
                            ExportColumns();
                            ExportRoles();
                        }
                        bw.ReportProgress(1);
                        if (htmlOutRelationship.Checked && Shared_Objects.dtRelationships.Rows.Count > 0)
                        {
                            htmlOutput = htmlOutput + "<hr></hr>" + "<br></br>" + "<h3>" + "<div>Relationships:</div>" + "</h3>" +
                        "<br></br>";
                            htmlOutput = htmlOutput + ExportDatatableToHtml(Shared_Objects.dtRelationships);
                        }
                        bw.ReportProgress(1);
                        if (htmlOutMScript.Checked)
                        {
                            // The M script comes from the copy taken on the UI thread before the
                            // worker started.
                            htmlOutput = htmlOutput + ExportMBeautified(MScript);
                        }
                        bw.ReportProgress(1);
                        if (htmlOutPartition.Checked)
                        {
                            htmlOutput = htmlOutput + "<hr></hr>" + "<br></br>" + "<h3>" + "<div>Partitions:</div>" + "</h3>" +
                        "<br></br>";
                            // The partitions are queried again here, not reused from the grids, so
                            // they reflect the server at export time.
                            DataTable dt = GetPartitionTable();
                            if (dt != null)
                            {
                                // Each partition query keeps its layout as text, as the columns'
                                // expressions and the tables' sources do.
                                htmlOutput = htmlOutput + ExportDatatableToHtml(dt, new string[] { "" }, new string[] { "QueryDefinition" });
                            }
                            bw.ReportProgress(1);
                        }
                    }
                    #endregion

                }
            );
            // Runs on the thread that started the worker, so it can advance the progress window by
            // one per report.
            bw1.ProgressChanged += new ProgressChangedEventHandler(
                delegate (object sender, ProgressChangedEventArgs e)
                {
                    pro.Increment(1);
                }
            );

            // The completion handler also runs on the starting thread, so it can write the file
            // and close out the progress window.
            bw1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                delegate (object sender, RunWorkerCompletedEventArgs e)
                {
                    // A failed export writes no document and shows its error.
                    if (e.Error != null)
                    {
                        pro.Done(e.Error.Message);
                        return;
                    }
                    #region EndOfFile
                    // The tree view script goes after all sections and just before the closing
                    // body tag.
                    htmlOutput += GenerateTreeViewScript();

                    htmlOutput = htmlOutput + "</body></html>";
                    // WriteAllText replaces any existing file at the chosen path.
                    System.IO.File.WriteAllText(saveFileModel.FileName, htmlOutput);
                    pro.Done("Document has been exported!");
                    #endregion
                }
            );
            bw1.RunWorkerAsync();
        }
        /// <summary>
        /// Queries the partitions DMV for each partition's name and query definition.
        /// ExportToDocument and model loading both use it.
        /// </summary>
        private DataTable GetPartitionTable()
        {
            string query = "select [Name], QueryDefinition from $system.TMSCHEMA_PARTITIONS";
            return GetTableFromDB(query);
        }

        /// <summary>
        /// Converts any cell value to text and HTML-encodes it. Convert.ToString gives an empty
        /// string for null and DBNull, so empty cells show blank.
        /// </summary>
        private static string EncodeHtml(object value)
        {
            return System.Net.WebUtility.HtmlEncode(Convert.ToString(value));
        }

        /// <summary>
        /// Renders every column and row of the table as an HTML table, with a first row of column
        /// names. The result is returned, not appended to htmlOutput.
        /// </summary>
        protected string ExportDatatableToHtml(DataTable dt)
        {
            StringBuilder strHTMLBuilder = new StringBuilder();
            strHTMLBuilder.Append("<table border='1px' cellpadding='1' cellspacing='1'>");
            strHTMLBuilder.Append("<tr >");

            foreach (DataColumn myColumn in dt.Columns)
            {

                strHTMLBuilder.Append("<td >");
                strHTMLBuilder.Append(EncodeHtml(myColumn.ColumnName));
                strHTMLBuilder.Append("</td>");
            }
            strHTMLBuilder.Append("</tr>");

            foreach (DataRow myRow in dt.Rows)
            {

                strHTMLBuilder.Append("<tr >");
                foreach (DataColumn myColumn in dt.Columns)
                {
                    strHTMLBuilder.Append("<td >");
                    // Each cell is encoded, so markup or script in model text shows as plain text.
                    strHTMLBuilder.Append(EncodeHtml(myRow[myColumn.ColumnName]));
                    strHTMLBuilder.Append("</td>");
                }
                strHTMLBuilder.Append("</tr>");
            }
            //Close tags.
            strHTMLBuilder.Append("</table>");

            return strHTMLBuilder.ToString();
        }
        /// <summary>
        /// Same as the one-table form, but any column whose name is in ColumnsToRemove is left out
        /// of both the header and every row.
        /// </summary>
        protected string ExportDatatableToHtml(DataTable dt,string[] ColumnsToRemove)
        {
            StringBuilder strHTMLBuilder = new StringBuilder();
            strHTMLBuilder.Append("<table border='1px' cellpadding='1'>");
            strHTMLBuilder.Append("<tr >");

            foreach (DataColumn myColumn in dt.Columns)
            {
                // Names must match exactly, case included, for a column to be dropped.
                if (!ColumnsToRemove.Contains(myColumn.ColumnName))
                {
                    strHTMLBuilder.Append("<td >");
                    strHTMLBuilder.Append(EncodeHtml(myColumn.ColumnName));
                    strHTMLBuilder.Append("</td>");
                }
            }
            strHTMLBuilder.Append("</tr>");

            foreach (DataRow myRow in dt.Rows)
            {
                strHTMLBuilder.Append("<tr >");
                foreach (DataColumn myColumn in dt.Columns)
                {
                    if (!ColumnsToRemove.Contains(myColumn.ColumnName))
                    {
                        strHTMLBuilder.Append("<td >");
                        strHTMLBuilder.Append(EncodeHtml(myRow[myColumn.ColumnName]));
                        strHTMLBuilder.Append("</td>");
                    }
                }
                strHTMLBuilder.Append("</tr>");
            }
            //Close tags.
            strHTMLBuilder.Append("</table>");

            return strHTMLBuilder.ToString();
        }

        /// <summary>
        /// Adds to the column-removal form a list of expression columns. Their cells are wrapped in
        /// pre so multi-line text such as M or DAX keeps its layout.
        /// </summary>
        protected string ExportDatatableToHtml(DataTable dt, string[] ColumnsToRemove, string[] ColumnsExpression)
        {
            StringBuilder strHTMLBuilder = new StringBuilder();
            strHTMLBuilder.Append("<table border='1px' cellpadding='1' cellspacing='1'>");
            strHTMLBuilder.Append("<tr >");

            foreach (DataColumn myColumn in dt.Columns)
            {
                if (!ColumnsToRemove.Contains(myColumn.ColumnName))
                {
                    strHTMLBuilder.Append("<td >");
                    strHTMLBuilder.Append(EncodeHtml(myColumn.ColumnName));
                    strHTMLBuilder.Append("</td>");
                }
            }
            strHTMLBuilder.Append("</tr>");

            foreach (DataRow myRow in dt.Rows)
            {
                strHTMLBuilder.Append("<tr >");
                foreach (DataColumn myColumn in dt.Columns)
                {
                    if (!ColumnsToRemove.Contains(myColumn.ColumnName))
                    {
                        if (!ColumnsExpression.Contains(myColumn.ColumnName))
                        {
                            strHTMLBuilder.Append("<td >");
                            strHTMLBuilder.Append(EncodeHtml(myRow[myColumn.ColumnName]));
                            strHTMLBuilder.Append("</td>");
                        }
                        else
                        {
                            // The cell is still encoded inside pre, so its line breaks and spacing
                            // are kept without its content being read as markup.
                            strHTMLBuilder.Append("<td ><pre>");
                            strHTMLBuilder.Append(EncodeHtml(myRow[myColumn.ColumnName]));
                            strHTMLBuilder.Append("</pre></td>");
                        }
                    }
                }
                strHTMLBuilder.Append("</tr>");
            }
            //Close tags.
            strHTMLBuilder.Append("</table>");

            return strHTMLBuilder.ToString();
        }

        /// <summary>
        /// Writes HTML documentation of the service objects already loaded into the form's tables,
        /// building it on the UI thread with one section per checked box.
        /// </summary>
        private void ExportServiceToDocument()
        {
            // The workspaces table acts as the sign of a completed service connection; without
            // rows nothing is built.
            if (dtGroups == null || dtGroups.Rows.Count == 0)
                MessageBox.Show("You have to connect to the service first!");
            else
            {
                htmlOutput = string.Empty;
                // The signed-in user name is encoded before it goes into the heading.
                string header = "<hr></hr>" + "<br></br>" + "<h1>" + "<div>Power BI Service Documentation for : " + EncodeHtml(username) + "</div>" + "</h1>" +
                        "<br></br>";
                header = header + "<h2>" +
                    "<div>Generated by <a href=\"http://pelnelio.example/power-bi-helper\">Power BI Helper</a> (Copyright &copy; <a href=\"http://pelnelio.example\">PELNELIO</a>)."
                    + "</div>" + "<br></br>" + "<div>Date: " + DateTime.Now.ToString() + "</div>" + "<br></br>" + "</h2>";

                // It uses the same style block as the file export so both documents look alike.
                htmlOutput = htmlOutput + "<html>" + GenerateStyleString() + "<body>" + header;
                
                if (htmlOutWS.Checked)
                {
                    htmlOutput = htmlOutput + "<hr></hr>" + "<br></br>" + "<h3>" + "<div>List of Workspaces:</div>" + "</h3>" +
                       "<br></br>";
                    // Each table is written in full with every column, using the one-table
                    // overload.
                    htmlOutput = htmlOutput + ExportDatatableToHtml(dtGroups);
                }
                if (htmlOutReport.Checked)
                {
                    htmlOutput = htmlOutput + "<hr></hr>" + "<br></br>" + "<h3>" + "<div>List of Reports:</div>" + "</h3>" +
                       "<br></br>";
                    htmlOutput = htmlOutput + ExportDatatableToHtml(dtReports);
                }
                if (htmlOutDashboard.Checked)
                {
                    htmlOutput = htmlOutput + "<hr></hr>" + "<br></br>" + "<h3>" + "<div>List of Dashboards:</div>" + "</h3>" +
                       "<br></br>";
                    htmlOutput = htmlOutput + ExportDatatableToHtml(dtDashboards);
                }
                if (htmlOutDSet.Checked)
                {
                    htmlOutput = htmlOutput + "<hr></hr>" + "<br></br>" + "<h3>" + "<div>List of Datasets:</div>" + "</h3>" +
                       "<br></br>";
                    htmlOutput = htmlOutput + ExportDatatableToHtml(dtDatasets);
                }
                if (htmlOutDF.Checked)
                {
                    htmlOutput = htmlOutput + "<hr></hr>" + "<br></br>" + "<h3>" + "<div>List of Dataflows:</div>" + "</h3>" +
                       "<br></br>";
                    htmlOutput = htmlOutput + ExportDatatableToHtml(dtDataflows);
                }
                if (htmlOutApp.Checked)
                {
                    htmlOutput = htmlOutput + "<hr></hr>" + "<br></br>" + "<h3>" + "<div>List of Apps:</div>" + "</h3>" +
                       "<br></br>";
                    htmlOutput = htmlOutput + ExportDatatableToHtml(dtApps);
                }
                if (htmlOutConfig.Checked)
                {
                    htmlOutput = htmlOutput + "<hr></hr>" + "<br></br>" + "<h3>" + "<div>List of Configurations:</div>" + "</h3>" +
                       "<br></br>";
                    htmlOutput = htmlOutput + ExportDatatableToHtml(dtAFs);
                }
                if (htmlOutGW.Checked)
                {
                    htmlOutput = htmlOutput + "<hr></hr>" + "<br></br>" + "<h3>" + "<div>List of Gateways:</div>" + "</h3>" +
                       "<br></br>";
                    htmlOutput = htmlOutput + ExportDatatableToHtml(dtGateways);
                }
                    if (htmlOutDSource.Checked)
                {
                    htmlOutput = htmlOutput + "<hr></hr>" + "<br></br>" + "<h3>" + "<div>List of Data Sources:</div>" + "</h3>" +
                       "<br></br>";
                    htmlOutput = htmlOutput + ExportDatatableToHtml(dtDataSources);
                }
                // The document is closed before the dialog opens, so cancelling throws away the
                // built HTML.
                htmlOutput = htmlOutput + "</body></html>";
                sfdExportService.Filter = "Html Files (*.htm)|*.htm";
                sfdExportService.RestoreDirectory = true;
                sfdExportService.FileName = "Service Export.htm";
                if (sfdExportService.ShowDialog() == DialogResult.OK)
                {
                    // Any existing file at the chosen path is replaced.
                    System.IO.File.WriteAllText(sfdExportService.FileName, htmlOutput);
                    MessageBox.Show("Export to Document is Done!");
                }
            }
        }
    }
}
