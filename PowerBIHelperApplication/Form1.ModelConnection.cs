/*
 * Builds the Windows Forms side of model analysis: it connects to a running Power BI Desktop model
 * or to an XMLA endpoint, lists the models it finds, and fills grids, lists and HTML output from
 * the Tabular object model and from ADOMD queries. ConnectToModel has to run first. It sets the
 * shared server and ConnectionString and enables the tabs and buttons; the later methods read
 * those values together with DBName. Measure rows collect in the shared dtMeasures table, and
 * ExportMeasures appends its HTML to the shared htmlOutput string. Form1_Load prepares the grids,
 * the settings controls and the tooltips before any connection exists.
 */
using Microsoft.AnalysisServices;
using Microsoft.AnalysisServices.AdomdClient;
using Microsoft.AnalysisServices.Tabular;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Microsoft.Rest;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;

using System.Data;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Web.UI.HtmlControls;
using System.Windows.Forms;


using Tabular = Microsoft.AnalysisServices.Tabular;
using Microsoft.AnalysisServices.Core;

using System.Data.SqlClient;

using System.IO.Compression;
using Power_BI_Helper_Updater;
using Power_BI_Helper_Application.Properties;


namespace Power_BI_Helper_Application
{
    public partial class Form1 : Form
    {
        #region Methods

        #region Helper Methods


        /// <summary>
        /// To Convert from JSON to Treeview
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private TreeNode Json2Tree(JObject obj)
        {
            // Turns each key of the object into one child node. Nested objects recurse, arrays
            // become one node per key with one child per element, and scalar values become a
            // single leaf under their key.
            TreeNode tn = new TreeNode();
            foreach (var item in obj)
            {
                tn.Text = item.Key;
                TreeNode myNode = new TreeNode();
                myNode.Text = item.Key;
                // Token kinds are compared by their JTokenType name, so "Object" and "Array" are
                // the only kinds that get nested handling; every other kind falls through to the
                // scalar branch.
                if (item.Value.Type.ToString() == "Object")
                {
                    JObject myJObject = (JObject)item.Value;
                    myNode = Json2Tree(myJObject);
                    tn.Nodes.Add(myNode);

                }
                else if (item.Value.Type.ToString() == "Array")
                {
                    // The index starts at -1 and only object or nested-array elements advance it.
                    // For [ {..}, 5, {..} ] under key "a", the children are "a[0]", then a leaf
                    // "5", then "a[1]".
                    int elementIndex = -1;
                    foreach (var element in item.Value)
                    {
                        if (element.Type.ToString() == "Object")
                        {
                            elementIndex++;
                            // The recursive result gets renamed with its array position so that
                            // siblings from the same array can be told apart.
                            TreeNode myNode2 = Json2Tree((JObject)element);
                            myNode2.Text = item.Key + "[" + elementIndex + "]";


                            myNode.Nodes.Add(myNode2);
                        }
                        else if (element.Type.ToString() == "Array")
                        {
                            elementIndex++;
                            TreeNode myNode2 = new TreeNode();
                            // A nested array is flattened one level: each inner item is shown as a
                            // leaf with its ToString text, even when that item is itself an object
                            // or array.
                            foreach (var arrItem in element)
                            {
                                myNode2.Text = item.Key + "[" + elementIndex + "]";
                                myNode2.Nodes.Add(arrItem.ToString());
                            }
                            myNode.Nodes.Add(myNode2);
                        }
                        else
                        {
                            myNode.Nodes.Add(element.ToString());
                        }
                    }
                    tn.Nodes.Add(myNode);

                }
                else
                {
                    // An empty scalar string is shown as "N/A", so the key node never appears
                    // without a child.
                    if (item.Value.ToString() == "")
                        myNode.Nodes.Add("N/A");
                    else
                        myNode.Nodes.Add(item.Value.ToString());
                    tn.Nodes.Add(myNode);
                }
            }
            return tn;
        }

        /// <summary>
        /// Queries through the form's ConnectionString. Any failure in open, command or fill is
        /// logged and returns an empty DataTable; the connection is closed either way.
        /// </summary>
        private DataTable GetTableFromDB(string cmdText)
        {

            // The using declaration disposes the connection when the try block exits, including
            // after an exception. The explicit Close only ends the connection earlier on success.
            try
            {
                using AdomdConnection conn = new AdomdConnection(ConnectionString);
                conn.Open();

                AdomdCommand cmd = new AdomdCommand(cmdText, conn);
                DataTable table = new DataTable();
                AdomdDataAdapter adapter = new AdomdDataAdapter(cmd);
                // The adapter creates the columns from the result set, so the table's shape
                // depends entirely on the query text.
                adapter.Fill(table);
                conn.Close();
                return table;

            }
            catch (Exception ex)
            {
                // Only the message text is logged. The caller gets an empty table with no columns
                // and cannot tell a failed query from an empty result.
                Log.LogError(ex.Message, "GetTableFromDB");
            }
            return new DataTable();
        }

        /// <summary>
        /// Behaves the same as the overload above, but takes the connection string as an argument,
        /// so a different source can be queried without changing the form's ConnectionString.
        /// </summary>
        private DataTable GetTableFromDB(string cmdText, string connstring)
        {

            try
            {
                using AdomdConnection conn = new AdomdConnection(connstring);
                conn.Open();

                AdomdCommand cmd = new AdomdCommand(cmdText, conn);
                DataTable table = new DataTable();
                AdomdDataAdapter adapter = new AdomdDataAdapter(cmd);
                adapter.Fill(table);
                conn.Close();
                return table;

            }
            catch (Exception ex)
            {
                Log.LogError(ex.Message, "GetTableFromDB");
            }
            return new DataTable();
        }
        #endregion
        #region Events

        private void Form1_Load(object sender, EventArgs e)
        {
            // The DMV table has to be filled before binding, because the next lines size the
            // "Name" and "Description" columns and those must already exist.
            Table_Functions.FillDMVTable();
            dgvDMVs.DataSource = Shared_Objects.dtDMVs;
            dgvDMVs.Columns["Name"].Width = 300;
            dgvDMVs.Columns["Description"].Width = 700;

            Shared_Objects.DeveloperMode = true;
            Shared_Objects.LogVerbose = false;

            // These tabs stay disabled until ConnectToModel finds a local model. That method
            // re-enables the Further Analysis, DMV and M tabs only.
            tabMenu.TabPages["tabPageSearch"].Enabled = false;
            tabMenu.TabPages["tabPageTree"].Enabled = false;
            tabMenu.TabPages["tabPageFurtherAnalysis"].Enabled = false;
            tabMenu.TabPages["tabPageDMV"].Enabled = false;
            tabMenu.TabPages["tabPageM"].Enabled = false;
            tabMenu.TabPages["tabPageCompare"].Enabled = false;
            btnOpenPBIX.TextImageRelation = TextImageRelation.ImageAboveText;

            WindowState = FormWindowState.Maximized;

            //
            // Populating Settings Setup
            //

            txtDownloadFolder.Text = @"C:\tempExport";
            // The text assigned just above is replaced by RefreshSettingComponents, which loads
            // the stored service report path into this box.
            txtDownloadFolder.Enabled = false;
            chkDownloadReports.Checked = false;

            txtCurrentUser.Text = username;
            txtXmlaEndpoint.Enabled = false;
      

            // Controls are filled from the saved settings first, and the file dialogs then take
            // their start folders from the same settings.
            RefreshSettingComponents();
            RefreshSettingDialogDir();

            Settings.Default.Save();



            // dgv tables custom tooltip setting
            dgvTables.CellMouseEnter += new DataGridViewCellEventHandler(dgv_CellToolTipShow);
            // The custom tooltip handlers are attached to dgvTables only; other grids keep their
            // default behaviour.
            dgvTables.CellMouseLeave += new DataGridViewCellEventHandler(dgv_CellToolTipHide);
        }

        /// <summary>
        /// Setting Tooltip for DataGridView
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgv_CellToolTipShow(object sender, DataGridViewCellEventArgs e)
        {
            // Header cells report an index of -1, so this check stops hovering over headers from
            // indexing outside the row or cell collections.
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                DataGridView dgv = sender as DataGridView;
                string content = dgv.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString();
                // The tooltip is placed at the grid's bottom-left corner, in grid coordinates,
                // instead of next to the cursor.
                ttDgvTable.Show(content, dgv, 0, dgv.Size.Height);
            }

        }

        /// <summary>
        /// Hiding Tooltip for DataGridView
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgv_CellToolTipHide(object sender, DataGridViewCellEventArgs e)
        {
            // Hides the tooltip shown by dgv_CellToolTipShow for the grid the mouse left.
            ttDgvTable.Hide(sender as DataGridView);
        }

        private void RefreshSettingComponents()
        {
            // Several settings drive two controls at once through chained assignment. Each such
            // pair, for example txtboxVisDir and txtboxVisDir1, starts with the same value.
            txtApplicationId1.Text = Settings.Default.ApplicationID;

            tbCsvDir.Text = Settings.Default.ExportcsvPath;
            tbHtmlDir.Text = Settings.Default.ExporthtmlPath;
            tbMDir.Text = Settings.Default.ExportMScriptPath;
            tbServiceReportDir.Text = Settings.Default.ExportServiceReportPath;
            txtDownloadFolder.Text = Settings.Default.ExportServiceReportPath;

            txtboxVisDir.Text = txtboxVisDir1.Text = Settings.Default.ExportBackupPath;
            visBackupCheck.Checked = visBackupCheck1.Checked = Settings.Default.BackupChecked;
            cbDisplayBackup.Checked = Settings.Default.DisplayBackupMessage;

            tbAuditPath.Text = tbAuditPath1.Text = Settings.Default.ExportAuditPath;
            cbAuditZip.Checked = cbAuditZip1.Checked = Settings.Default.ZipAuditCheck;

            cbAllowRecordUsage.Checked = Settings.Default.AllowRecordLog;

            cbShowStartup.Checked = Settings.Default.ShowStartup;


        }

        private void RefreshSettingDialogDir()
        {
            // The HTML export path is the start folder for both the model save dialog and the
            // service export dialog.
            saveFileModel.InitialDirectory = sfdExportService.InitialDirectory = Settings.Default.ExporthtmlPath;
            saveExportTable.InitialDirectory = Settings.Default.ExportcsvPath;
            saveFileM.InitialDirectory = Settings.Default.ExportMScriptPath;
        }

        private void pictureBox1_Click(object sender, EventArgs e)
        {
            // The picture box and the link label both go to the same fixed web page through
            // OpenPelnelioWeb.
            OpenPelnelioWeb();
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenPelnelioWeb();
        }

        private void OpenPelnelioWeb()
        {
            // Program.OpenAddress receives a fixed address; none of the form's state changes it.
            Program.OpenAddress("https://www.vendor-site.example");
        }

        private void button2_Click(object sender, EventArgs e)
        {
            SearchField();
        }

        /// <summary>
        /// Searching Used Column, Measures, or Calculated Columns, in all the report 
        /// and display in the result grid
        /// </summary>
        private void SearchField()
        {
            // The search is a case-insensitive substring match, because both the term and each
            // expression are lowercased. An empty term matches every used column. Each used column
            // is joined to its visual on the pair (VisualIndex, PageIndex) and to its page on
            // PageIndex, and the integer casts need those cells to hold int values. For example,
            // the term "Sales" becomes "sales" and matches "SUM(Sales[Amount])".
            string txt = txtTerm.Text.Trim().ToLower();

            // Measures
            var searchResults = from cols in Shared_Objects.dtUsedColumns.AsEnumerable()
                                 join viz in Shared_Objects.dtVisuals.AsEnumerable()
                                 on new { col1 = (int)cols["VisualIndex"], col2 = (int)cols["PageIndex"] } equals new { col1 = (int)viz["VisualIndex"], col2 = (int)viz["PageIndex"] }
                                 join pages in Shared_Objects.dtPages.AsEnumerable()
                                 on (int)cols["PageIndex"] equals (int)pages["pageIndex"]
                                 where cols["Expression"].ToString().ToLower().Contains(txt)
                                 select new
                                 {
                                     // The result column named PageIndex carries the page's
                                     // display name, not its number.
                                     Expression = cols["Expression"].ToString(),
                                     PageIndex = pages["DisplayName"].ToString(),
                                     VisualType = viz["Visual Type"].ToString(),
                                     Title = viz["Title"].ToString(),
                                     ColName = cols["Name"].ToString(),
                                     TableName = cols["Table Name"].ToString(),
                                     Aggregation = cols["Aggregation"].ToString()
                                 };
            // ToList runs the query once, and the grid binds to the anonymous objects, so the
            // search results cannot be edited.
            dgvSearchResult.DataSource = searchResults.ToList();

        }

        private void btnModel_Click(object sender, EventArgs e)
        {
            ConnectToModel();

        }

        /// <summary>
        /// Connection to Power BI Desktop model
        /// </summary>
        private void ConnectToModel()
        {
            // The XMLA checkbox picks the source. When it is cleared, the code looks for local
            // Power BI Desktop instances. When it is checked, it connects to the endpoint typed in
            // txtXmlaEndpoint.
            if (!chkXMLA.Checked)
            {
                try
                {
                    List<PowerBIInstance> pbis = PBIPortHelper.GetInstances();
                    // If no Desktop instance is running, a message is shown and the lists and
                    // buttons stay as they were.
                    if (pbis.Count() == 0)
                    {
                        MessageBox.Show("You have to open Power BI file in the Power BI Desktop before this action.");
                        return;
                    }
                    // Both model lists are cleared before refilling, so a repeated connect lists
                    // each instance only once.
                    cmbModelsList.Items.Clear();
                    cmbModelsList2.Items.Clear();

                    FillComboModels(pbis);

                    // Export and search buttons and three tabs are enabled only when at least one
                    // model was listed.
                    if (cmbModelsList.Items.Count > 0)
                    {
                        btnExportTable.Enabled = btnDocExport.Enabled = btnMAExportMeta.Enabled = btnExportToDocument.Enabled = true;
                        btnMeasureSearch.Enabled = btnTblSearch.Enabled = btnSearchColumn.Enabled = true;

                        tabMenu.TabPages["tabPageFurtherAnalysis"].Enabled = true;
                        tabMenu.TabPages["tabPageDMV"].Enabled = true;
                        tabMenu.TabPages["tabPageM"].Enabled = true;
                    }
                }
                catch (Exception ex)
                {
                    Log.LogError(ex.Message, "ConnectToModel");
                }



            }
            else
            {
                // Builds the connection string from the endpoint text alone, with no other
                // properties. An endpoint that cannot be reached is shown as a message.
                try
                {
                    // ConnectionString and server are shared form state that the later refresh and
                    // query methods read.
                    ConnectionString = "DataSource=" + txtXmlaEndpoint.Text;
                    // A connection made before is closed first.
                    if (server != null) server.Disconnect();
                    // A new Server object is created for each connect, so the databases listed
                    // always come from the endpoint just given.
                    server = new Tabular.Server();
                    server.Connect(ConnectionString);

                    cmbModelsList.Items.Clear();
                    FillComboModelsXMLA(server.Databases);
                }
                catch (Exception ex)
                {
                    Log.LogError(ex.Message, "ConnectToModel");
                    MessageBox.Show(ex.Message);
                }
            }
        }

        private void EnableMenuItemMA(bool enable)
        {
            // The three DAX-format context menus and the format-all button are switched together.
            // Each menu item is then set one by one, and the loops cast every item to
            // ToolStripMenuItem.
            btnFormatAllDax.Enabled = cmsCDaxFormat.Enabled = cmsMDaxFormat.Enabled = cmsTDaxFormat.Enabled = enable;


            foreach (ToolStripMenuItem item in cmsCDaxFormat.Items)
            {
                item.Enabled = enable;
            }
            foreach (ToolStripMenuItem item in cmsMDaxFormat.Items)
            {
                item.Enabled = enable;
            }
            foreach (ToolStripMenuItem item in cmsTDaxFormat.Items)
            {
                item.Enabled = enable;
            }
        }




        private void RefreshMScriptTextBoxes()
        {
            // The grid's data source has to be a DataTable with "Name" and "QueryDefinition"
            // columns. The text box and the HTML view are both rebuilt from it on each call.
            txtMScript.Clear();

            string strHtml = @"<html><body>";


            foreach (DataRow row in ((DataTable)dgvMScript.DataSource).Rows)
            {
                string name = row.Field<string>("Name");
                string definition = row.Field<string>("QueryDefinition");
                // The HTML view shows each query's definition after it passes through
                // BeautifiedMScript, with a horizontal rule between queries.
                strHtml = strHtml + name + "<br/><br/>" + BeautifiedMScript(definition) + "<br/><br/><br/><hr/>";

                // Bare "\n" line breaks are turned into Environment.NewLine because the text box
                // shows line breaks only in that form.
                txtMScript.Text = txtMScript.Text + name + Environment.NewLine + Environment.NewLine + definition.Replace("\n", Environment.NewLine);
                txtMScript.Text = txtMScript.Text + Environment.NewLine + Environment.NewLine + Environment.NewLine + "----------------------" + Environment.NewLine;

            }
            strHtml += @"</body></html>";

            // Setting DocumentText replaces the whole page each time, so the browser holds only
            // the latest build.
            webBrowser1.DocumentText = strHtml;
        }

        private void FillComboModelsXMLA(Microsoft.AnalysisServices.Tabular.DatabaseCollection dbs)
        {
            foreach (Tabular.Database db in dbs)
            {
                // For XMLA databases the item's Value is the database ID string, while
                // FillComboModels stores a PowerBIInstance. Code reading the selected item has to
                // handle both kinds.
                ComboboxItem item = new ComboboxItem();
                item.Text = db.Name;
                item.Value = db.ID;
                cmbModelsList.Items.Add(item);
            }
            // A server with no databases leaves the list empty.
            if (cmbModelsList.Items.Count > 0)
                cmbModelsList.SelectedIndex = 0;
        }

        /// <summary>
        /// Filling Available Power BI Desktop Model
        /// </summary>
        private void FillComboModels(List<PowerBIInstance> pbis)
        {

            // The same ComboboxItem object goes into both lists, so both lists show identical
            // entries in the same order.
            foreach (PowerBIInstance pbi in pbis)
            {
                ComboboxItem item = new ComboboxItem();
                item.Text = pbi.Name;
                item.Value = pbi;
                cmbModelsList.Items.Add(item);
                cmbModelsList2.Items.Add(item);
            }
            // Selecting index 0 needs at least one item. ConnectToModel only calls this after
            // checking that the instance list is not empty, and only cmbModelsList gets a
            // selection.
            cmbModelsList.SelectedIndex = 0;
        }

        /// <summary>
        /// refresh to set data for data grid view measures
        /// </summary>
        private void RefreshMeasures()
        {
            // A fresh table replaces dtMeasures on every call, so earlier rows are dropped. It is
            // bound to the grid before filling, so rows appear as they are added.
            dtMeasures = new DataTable();
            DataColumn dCol;
            dCol = new DataColumn("Name", Type.GetType("System.String"));
            dtMeasures.Columns.Add(dCol);

            dCol = new DataColumn("State", Type.GetType("System.String"));
            dtMeasures.Columns.Add(dCol);

            dCol = new DataColumn("Annotations", Type.GetType("System.String"));
            dtMeasures.Columns.Add(dCol);

            dCol = new DataColumn("Data Category", Type.GetType("System.String"));
            dtMeasures.Columns.Add(dCol);

            dCol = new DataColumn("Data Type", Type.GetType("System.String"));
            dtMeasures.Columns.Add(dCol);

            dCol = new DataColumn("Description", Type.GetType("System.String"));
            dtMeasures.Columns.Add(dCol);

            dCol = new DataColumn("Detail Rows Definition", Type.GetType("System.String"));
            dtMeasures.Columns.Add(dCol);

            dCol = new DataColumn("Display Folder", Type.GetType("System.String"));
            dtMeasures.Columns.Add(dCol);

            dCol = new DataColumn("Error Message", Type.GetType("System.String"));
            dtMeasures.Columns.Add(dCol);

            dCol = new DataColumn("Expression", Type.GetType("System.String"));
            dtMeasures.Columns.Add(dCol);

            dCol = new DataColumn("Extended Properties", Type.GetType("System.String"));
            dtMeasures.Columns.Add(dCol);

            dCol = new DataColumn("Format String", Type.GetType("System.String"));
            dtMeasures.Columns.Add(dCol);

            dCol = new DataColumn("Is Hidden", Type.GetType("System.Boolean"));
            dtMeasures.Columns.Add(dCol);

            dCol = new DataColumn("Is Removed", Type.GetType("System.Boolean"));
            dtMeasures.Columns.Add(dCol);

            dCol = new DataColumn("Is Simple Measure", Type.GetType("System.Boolean"));
            dtMeasures.Columns.Add(dCol);

            dCol = new DataColumn("KPI", Type.GetType("System.String"));
            dtMeasures.Columns.Add(dCol);

            // The column name is written "Mddel", and RefreshMeasuresFromTable uses the same
            // spelling. Both places have to change together.
            dCol = new DataColumn("Mddel", Type.GetType("System.String"));
            dtMeasures.Columns.Add(dCol);

            dCol = new DataColumn("Modified Time", Type.GetType("System.DateTime"));
            dtMeasures.Columns.Add(dCol);

            dCol = new DataColumn("Parent", Type.GetType("System.String"));
            dtMeasures.Columns.Add(dCol);

            dCol = new DataColumn("Structure Modified Time", Type.GetType("System.DateTime"));
            dtMeasures.Columns.Add(dCol);

            dCol = new DataColumn("Table", Type.GetType("System.String"));
            dtMeasures.Columns.Add(dCol);

            dgvMeasures.ReadOnly = true;
            dgvMeasures.DataSource = dtMeasures;

            dgvMeasures.Columns["Name"].Width = 200;

            // Needs server to be connected and DBName to name a database. With no databases, the
            // grid stays bound to the empty table with its column headers.
            if (server.Databases.Count == 0)
            {
                return;
            }
            else
            {
                foreach (var table in server.Databases[DBName].Model.Tables)
                {


                    foreach (var measure in table.Measures)
                    {
                        // only Measures
                        try
                        {
                            // Each measure is wrapped in its own try block, so a measure whose
                            // properties fail to read is logged and skipped while the rest are
                            // still added.
                            DataRow dr = dtMeasures.NewRow();
                            dr["Name"] = measure.Name;
                            dr["State"] = measure.State.ToString();
                            dr["Annotations"] = measure.Annotations.ToString();
                            dr["Data Category"] = measure.DataCategory;
                            dr["Data Type"] = measure.DataType.ToString();
                            dr["Description"] = measure.Description;
                            // A missing detail rows definition or KPI is stored as DBNull instead
                            // of calling ToString on null.
                            if (measure.DetailRowsDefinition == null)
                                dr["Detail Rows Definition"] = DBNull.Value;
                            else
                                dr["Detail Rows Definition"] = measure.DetailRowsDefinition.ToString();
                            dr["Display Folder"] = measure.DisplayFolder;
                            dr["Error Message"] = measure.ErrorMessage;
                            dr["Expression"] = measure.Expression;
                            dr["Extended Properties"] = measure.ExtendedProperties.ToString();
                            dr["Format String"] = measure.FormatString;
                            dr["Is Hidden"] = measure.IsHidden;
                            dr["Is Removed"] = measure.IsRemoved;
                            dr["Is Simple Measure"] = measure.IsSimpleMeasure;
                            if (measure.KPI == null)
                                dr["KPI"] = DBNull.Value;
                            else
                                dr["KPI"] = measure.KPI.ToString();
                            // The "Mddel" column receives the name of the model that owns the
                            // measure.
                            dr["Mddel"] = measure.Model.Name;
                            dr["Modified Time"] = measure.ModifiedTime;
                            dr["Parent"] = measure.Parent.ToString();
                            dr["Structure Modified Time"] = measure.StructureModifiedTime;
                            dr["Table"] = measure.Table.Name;


                            dtMeasures.Rows.Add(dr);
                        }
                        catch (Exception ex)
                        {
                            Log.LogError(ex.Message, "Get Measures");
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Appends to the existing dtMeasures without clearing it. It therefore needs
        /// RefreshMeasures to have built the table first, and calling it twice for one table adds
        /// duplicate rows. Annotations, Detail Rows Definition and Extended Properties are not set
        /// here, so they stay empty in these rows.
        /// </summary>
        private void RefreshMeasuresFromTable(Tabular.Table table)
        {
            foreach (var measure in table.Measures)
            {
                // only Measures
                try
                {
                    DataRow dr = dtMeasures.NewRow();
                    dr["Name"] = measure.Name;
                    dr["State"] = measure.State.ToString();
                    dr["Data Category"] = measure.DataCategory;
                    dr["Data Type"] = measure.DataType.ToString();
                    dr["Description"] = measure.Description;
                    dr["Display Folder"] = measure.DisplayFolder;
                    dr["Error Message"] = measure.ErrorMessage;
                    dr["Expression"] = measure.Expression;
                    dr["Format String"] = measure.FormatString;
                    dr["Is Hidden"] = measure.IsHidden;
                    dr["Is Removed"] = measure.IsRemoved;
                    dr["Is Simple Measure"] = measure.IsSimpleMeasure;
                    if (measure.KPI == null)
                        dr["KPI"] = DBNull.Value;
                    else
                        dr["KPI"] = measure.KPI.ToString();
                    dr["Mddel"] = measure.Model.Name;
                    dr["Modified Time"] = measure.ModifiedTime;
                    dr["Parent"] = measure.Parent.ToString();
                    dr["Structure Modified Time"] = measure.StructureModifiedTime;
                    dr["Table"] = measure.Table.Name;


                    dtMeasures.Rows.Add(dr);
                }
                catch (Exception ex)
                {
                    Log.LogError(ex.Message, "Get Measures");
                }
            }
        }

        /// <summary>
        /// refresh to set data for roles cbx item
        /// </summary>
        private void RefreshRoles()
        {
            // The list is cleared first so that repeated refreshes do not repeat role names.
            lbxRoles.Items.Clear();
            if (server.Databases.Count == 0)
            {
                return;
            }
            else
            {
                foreach (var role in server.Databases[DBName].Model.Roles)
                {
                    lbxRoles.Items.Add(role.Name);
                }
            }
        }

        private void ExportMeasures()
        {
            // The section heading goes in front of the rendered table when the result is appended
            // to htmlOutput.
            string measuresLabel = "<hr></hr><br></br><h3><div>List of Measures:</div></h3><br></br>";

            HtmlTable htmlTable = new HtmlTable();
            htmlTable.Border = 1;
            htmlTable.CellPadding = 3;

            // The header row uses th cells. Data rows follow in the same six-column order.
            HtmlTableRow tr = new HtmlTableRow();
            HtmlTableCell td = new HtmlTableCell("th");
            td.InnerText = "Measure Name";
            tr.Cells.Add(td);

            td = new HtmlTableCell("th");
            td.InnerText = "Table Name";
            tr.Cells.Add(td);

            td = new HtmlTableCell("th");
            td.InnerText = "Description";
            tr.Cells.Add(td);

            td = new HtmlTableCell("th");
            td.InnerText = "Expression";
            tr.Cells.Add(td);

            td = new HtmlTableCell("th");
            td.InnerText = "Dependency";
            tr.Cells.Add(td);

            td = new HtmlTableCell("th");
            td.InnerText = "Reverse Dependency";
            tr.Cells.Add(td);

            htmlTable.Rows.Add(tr);

            // With no databases on the server, only the header row is rendered.
            if (server.Databases.Count > 0)
            {
                foreach (var table in server.Databases[DBName].Model.Tables)
                {
                    foreach (var measure in table.Measures)
                    {
                        // only Measures
                        if (measure.Name.ToLower().Contains(txtMeasureSearch.Text.ToLower()) || (chkMeasureSearch.Checked && (measure.Description ?? "").ToLower().Contains(txtMeasureSearch.Text.ToLower())))
                        {
                            // A measure is included when its name contains the search text,
                            // ignoring case. It is also included when chkMeasureSearch is checked
                            // and its description contains the text, with a null description
                            // treated as empty. An empty search box includes every measure.
                            string strName = measure.Name;
                            string strTable = table.Name;
                            string strDescription = measure.Description;
                            string strExpression = measure.Expression;

                            if (cbExportFormatAll.Checked)
                            {
                                // Format Expression
                                strExpression = GetDaxFormat(strExpression);


                            }

                            // The pre tag keeps the expression's line breaks and indentation in
                            // the HTML; its markup characters are shown as text.
                            strExpression = @"<pre>" + System.Net.WebUtility.HtmlEncode(strExpression) + "</pre>";
                            // Both dependency trees are turned into nested HTML lists by
                            // TreeNodeToUL, one looked up by the measure's name for dependencies
                            // and one for reverse dependencies.
                            string strDependency = TreeNodeToUL(GetMeasureDependency(measure.Name));
                            string strReverseDep = TreeNodeToUL(GetMeasureReverseDependency(measure.Name));


                            tr = new HtmlTableRow();
                            // Name, table and description go through InnerText, which encodes
                            // them. The expression and dependency cells use InnerHtml because
                            // their markup is already built.
                            td = new HtmlTableCell();
                            td.InnerText = strName;
                            tr.Cells.Add(td);

                            td = new HtmlTableCell();
                            td.InnerText = strTable;
                            tr.Cells.Add(td);



                            td = new HtmlTableCell();
                            td.InnerText = strDescription;
                            tr.Cells.Add(td);

                            td = new HtmlTableCell();
                            td.InnerHtml = strExpression;
                            tr.Cells.Add(td);

                            td = new HtmlTableCell();
                            td.InnerHtml = strDependency;
                            tr.Cells.Add(td);

                            td = new HtmlTableCell();
                            td.InnerHtml = strReverseDep;
                            tr.Cells.Add(td);

                            htmlTable.Rows.Add(tr);
                        }


                    }
                }
            }

            // The table is rendered through an HtmlTextWriter into a StringBuilder to get its
            // markup as a string.
            StringBuilder sb = new StringBuilder();
            StringWriter tw = new StringWriter(sb);
            System.Web.UI.HtmlTextWriter hw = new System.Web.UI.HtmlTextWriter(tw);
            htmlTable.RenderControl(hw);

            // Appends instead of replacing, so each call adds another measures section. The caller
            // decides when htmlOutput starts empty.
            htmlOutput += measuresLabel + sb.ToString();
        }
        #endregion

        #endregion


    }
}
