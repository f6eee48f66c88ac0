/*
 * Drives the Power BI service side of the form and the model explorer grids. A sign-in builds the
 * Power BI client that the publish and copy actions then use. Publishing uploads one PBIX file to
 * each selected workspace, replacing a report of the same name. Copying moves reports and
 * dataflows between two picked workspaces through a temp folder, using two background workers that
 * share one progress bar. The model explorer builds dependency trees from the engine's calc
 * dependency view, shows calculated table expressions and exports tables to CSV, while the Reset
 * methods rebind report-analysis grids to the shared tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web.UI;
using System.Windows.Forms;
using Microsoft.AnalysisServices;
using Microsoft.AnalysisServices.AdomdClient;
using Microsoft.AnalysisServices.Tabular;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Microsoft.PowerBI.Api.V2;
using Microsoft.PowerBI.Api.V2.Models;
using Microsoft.Rest;
using Newtonsoft.Json.Linq;
using Power_BI_Helper_Application.Properties;

namespace Power_BI_Helper_Application
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Signs in through ADAL and, on success, replaces the form's username and Power BI client,
        /// then switches the service buttons on.
        /// </summary>
        private async void btnChangeUser_Click(object sender, EventArgs e)
        {
            try
            {
                // SecurityProtocol is a process-wide setting, and it is set here before the token
                // request goes out.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                //get client context
                AuthenticationContext authContext = new AuthenticationContext(AuthorityUri);

                // Authenticate with PowerBI API
                // Using Active Directory Authentication Library NuGet Package
                AuthenticationResult authResult = await authContext.AcquireTokenAsync(ResourceUri, Settings.Default.ApplicationID, new Uri(RedirectUri), new PlatformParameters(PromptBehavior.RefreshSession));

                // A null result stops here, before the current user, the client or any button is
                // touched.
                if (authResult == null)
                {
                    MessageBox.Show("Error: Authentication Failed");
                    return;
                }

                // The account's displayable id becomes the form's username. Without one, the
                // exception thrown below lands in the catch and is shown as a message box, and
                // nothing is changed.
                if (authResult.UserInfo.DisplayableId != null)
                {
                    username = authResult.UserInfo.DisplayableId;
                }
                else
                {
                    throw new Exception("User Principle Name must present and accessible.");
                }
                //Generate & save the client
                var tokenCredentials = new TokenCredentials(authResult.AccessToken, "Bearer");

                // The order matters: the user is recorded and the bearer-token client is stored
                // before EnableServiceComponents runs, so the service buttons come on only once a
                // client exists.
                SetCurrentUser(username);

                SetClient(new PowerBIClient(new Uri(ApiUri), tokenCredentials));

                EnableServiceComponents();
            }
            catch (Exception exc)
            {
                // An error whose message contains the cancel text is dropped without a message
                // box; any other error, including the missing-id one above, is shown.
                if (!exc.Message.Contains("User canceled authentication."))
                   MessageBox.Show(exc.Message);
            }
        }

        /// <summary>
        /// Called by the sign-in handler after the client is set; it turns on the three export
        /// buttons, the service function panel and the connect button.
        /// </summary>
        public void EnableServiceComponents()
        {
            btnDocServiceExport.Enabled = btnServiceExport.Enabled = btnServiceExportMeta.Enabled = true;
            tlpServiceFunctions.Enabled = true;
            btnConnectService.Enabled = true;

        }
        /// <summary>
        /// The two controls are kept in opposite states: checked makes the endpoint box editable
        /// and dims the desktop label, unchecked does the reverse.
        /// </summary>
        private void chkXMLA_CheckedChanged(object sender, EventArgs e)
        {
            if (chkXMLA.Checked)
            {
               lblOpenPbiDesktop.Enabled = false;
               txtXmlaEndpoint.Enabled = true;
            }
            else
            {
               lblOpenPbiDesktop.Enabled = true;
               txtXmlaEndpoint.Enabled = false;
            }
        }
        private void btnSelectFileToPublish_Click(object sender, EventArgs e)
        {
            if (ofdPublishPBIX.ShowDialog() == DialogResult.OK)
            {
                FileInfo fi = new FileInfo(ofdPublishPBIX.FileName);
                // ToLower makes the extension check case-insensitive, so ".PBIX" is accepted. The
                // import name is prefilled from the file name, for example "C:\Reports\Sales.pbix"
                // gives "Sales", and it can be edited before publishing.
                if (fi.Extension.ToLower() == ".pbix"){ 
                    txtFileToPublish.Text = fi.FullName;
                    txtFileNameToPublish.Text = Path.GetFileNameWithoutExtension(fi.FullName);
                }
                else
                {
                    MessageBox.Show("Select a PBIX File!");
                }
            }
        }
        /// <summary>
        /// Publishes the chosen file to every selected workspace row in turn, synchronously on the
        /// UI thread, so the form does not respond until the last upload returns.
        /// </summary>
        private void btnPublish_Click(object sender, EventArgs e)
        {
            
            string sourceFilePath = txtFileToPublish.Text;
            string importName = txtFileNameToPublish.Text;
            if(string.IsNullOrEmpty(sourceFilePath) || string.IsNullOrEmpty(importName))
               MessageBox.Show("Select the *.pbix file to publish");
            else if (dgvService.SelectedRows.Count == 0)
               MessageBox.Show("Select Workspaces to publish");
            else
            {
                progressBarPublish.Value = 0;
                // The bar counts workspaces and is advanced before each publish, so with three
                // rows selected it shows full as the third publish starts.
                progressBarPublish.Maximum = dgvService.SelectedRows.Count;
                foreach (DataGridViewRow r in dgvService.SelectedRows)
                {
                    progressBarPublish.Increment(1);
                    // The row's "ID" cell holds the workspace id that the API calls take as the
                    // group id.
                    string appWorkspaceId = r.Cells["ID"].Value.ToString();
                    PublishPBIX(sourceFilePath, importName, appWorkspaceId);
                }
                MessageBox.Show("Published Successfully!");
            }
        }
        /// <summary>
        /// Looks up the target workspace's reports and picks the import mode: a report whose name
        /// equals importName exactly (case-sensitive ==) makes the upload pass "Overwrite" as the
        /// name-conflict mode. For example, an existing "Sales" with importName "Sales" is
        /// overwritten, while "sales" finds no match and the call is made with no conflict mode.
        /// </summary>
        private void PublishPBIX(string filePath, string importName, string appWorkspaceId)
        {
            // Load the import file; it is closed when the method ends, on an error too
            using FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);

            // Verify that the import file doesn't already exist in the app workspace
            IList<Microsoft.PowerBI.Api.V2.Models.Report> reports = client.Reports.GetReportsInGroup(appWorkspaceId).Value;
            bool shouldOverwrite = false;
            foreach (var r in reports)
            {
                if (r.Name == importName)
                {
                    shouldOverwrite = true;
                    break;
                }
            }

            // Import the PBIX file
            if (!shouldOverwrite)
            {
                // The stream stays open until the import call returns.
                client.Imports.PostImportWithFileInGroup(appWorkspaceId, stream, importName);
            }
            else
            {
                client.Imports.PostImportWithFileInGroup(appWorkspaceId, stream, importName, "Overwrite");
            }
            stream.Close();
        }
        /// <summary>
        /// Works like PublishPBIX, but the existing names come from targetDataflows, which the
        /// caller fetched once before its loop. importName only drives the lookup; the upload
        /// itself is always named "model.json".
        /// </summary>
        private void PublishDataFlow(string filePath, string importName, string appWorkspaceId,
                                     ODataResponseListDataflowMetadata targetDataflows)
        {
            // Load the JSON file (it has to be model.json, otherwise import fails!)
            using FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            // A dataflow imported earlier in the same copy run is not in targetDataflows, because
            // the list is not refreshed between calls.
            bool shouldOverwrite = false;
            foreach (var df in targetDataflows.Value)
            {
                if (df.Name == importName)
                {
                    shouldOverwrite = true;
                    break;
                }
            }

            // Import the Dataflow JSON file
            if (!shouldOverwrite)
            {
                client.Imports.PostImportWithFileInGroup(appWorkspaceId, stream, "model.json");
            }
            else
            {
                client.Imports.PostImportWithFileInGroup(appWorkspaceId, stream, "model.json", "Overwrite");
            }
            stream.Close();
        }

        /// <summary>
        /// Arms the FROM pick unless a TO pick is already waiting. The next row selected in
        /// dgvService then fills the FROM workspace.
        /// </summary>
        private void btnFromWS_Click(object sender, EventArgs e)
        {
            if (!toWSSelectionReady)
               fromWSSelectionReady = true;
        }

        /// <summary>
        /// Does two jobs. It filters the reports, dashboards, datasets and dataflows tables to the
        /// selected workspace's group, and it completes a pending FROM or TO pick.
        /// </summary>
        private void dgvService_SelectionChanged(object sender, EventArgs e)
        {
            if (dgvService.SelectedRows.Count > 0)
            {
                if (dgvService.RowCount > 1)
                {
                    // Apostrophes are doubled for the RowFilter string literal, so a group named
                    // Bob's becomes the filter Group = 'Bob''s'.
                    string groupName = dgvService.SelectedRows[0].Cells["Group"].Value.ToString().Replace("'", "''");
                    dtReports.DefaultView.RowFilter = string.Format("Group = '{0}'", groupName);
                    dtDashboards.DefaultView.RowFilter = string.Format("Group = '{0}'", groupName);
                    dtDatasets.DefaultView.RowFilter = string.Format("Group = '{0}'", groupName);
                    dtDataflows.DefaultView.RowFilter = string.Format("Group = '{0}'", groupName);
                }
            }
            // A pick mode waits for an event with a row selected: Mono also raises this event
            // while a click clears the previous selection.
            if (dgvService.SelectedRows.Count == 0)
                return;
            // Whichever pick is armed is filled from the first selected row and then disarmed.
            // Later selections only filter, until a pick button is pressed again.
            if (fromWSSelectionReady)
            {
                txtFromWS.Text = dgvService.SelectedRows[0].Cells["Group"].Value.ToString();
                fromWSId = dgvService.SelectedRows[0].Cells["ID"].Value.ToString();
                fromWSSelectionReady = false;
            }
            else if (toWSSelectionReady)
            {
                txtToWS.Text = dgvService.SelectedRows[0].Cells["Group"].Value.ToString();
                toWSId = dgvService.SelectedRows[0].Cells["ID"].Value.ToString();
                toWSSelectionReady = false;
            }
        }

        /// <summary>
        /// Mirror of btnFromWS_Click: it arms the TO pick only when no FROM pick is waiting, so at
        /// most one pick is armed at a time.
        /// </summary>
        private void btnToWS_Click(object sender, EventArgs e)
        {
            if (!fromWSSelectionReady)
               toWSSelectionReady = true;
        }

        /// <summary>
        /// Checks that two different workspaces were picked, then starts two workers that run at
        /// the same time: bgWorker1 copies reports and bgWorker2 copies dataflows. Both read
        /// fromWSId, toWSId and the client from worker threads.
        /// </summary>
        private async void btnCopyWS_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(fromWSId) || string.IsNullOrEmpty(toWSId))
               MessageBox.Show("Choose FROM and TO workspaces");
            else if (fromWSId == toWSId)
               MessageBox.Show("Choose two different workspaces");
            else
            { 
               // Workers are created per click and wired to the handlers below.
               // WorkerReportsProgress must be true, or the ReportProgress calls in DoWork throw.
               BackgroundWorker bgWorker1 = new BackgroundWorker();
               BackgroundWorker bgWorker2 = new BackgroundWorker();
               bgWorker1.WorkerReportsProgress = bgWorker2.WorkerReportsProgress = true;
               bgWorker1.WorkerSupportsCancellation = bgWorker2.WorkerSupportsCancellation = true;
               bgWorker1.DoWork += new DoWorkEventHandler(bgWorker1_DoWork);
               bgWorker2.DoWork += new DoWorkEventHandler(bgWorker2_DoWork);
               bgWorker1.ProgressChanged += new ProgressChangedEventHandler(bgWorker1_ProgressChanged);
               bgWorker2.ProgressChanged += new ProgressChangedEventHandler(bgWorker2_ProgressChanged);
               bgWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorker1_RunWorkerCompleted);
               bgWorker2.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorker2_RunWorkerCompleted);

               // Both source listings are awaited on the UI thread before any worker starts,
               // because their counts set the bar's maximum.
               ODataResponseListReport reports = await client.Reports.GetReportsInGroupAsync(fromWSId);

               progressBarPublish.Value = 0;
               ODataResponseListDataflowMetadata dataFlows = await client.Dataflows.GetDataflowsAsync(fromWSId);
               // The report worker makes two steps per report (export, then publish) and the
               // dataflow worker makes one per dataflow. For example, 3 reports and 2 dataflows
               // give a maximum of 3*2+2 = 8.
               progressBarPublish.Maximum = reports.Value.Count * 2 + dataFlows.Value.Count;

               // Each worker gets its source listing as e.Argument; the dataflow worker fetches
               // the target listing itself.
               bgWorker1.RunWorkerAsync(reports);
               bgWorker2.RunWorkerAsync(dataFlows);

            }
        }

        /// <summary>
        /// Runs on the UI thread once the dataflow worker ends and shows its summary or its error.
        /// Each worker shows its own message box, in the order the workers finish.
        /// </summary>
        private void bgWorker2_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A worker that failed has no result, only its error.
            string res = e.Error != null ? e.Error.Message : (string)e.Result;
            MessageBox.Show(res);
        }

        /// <summary>
        /// Same display for the report worker, whose summary string is set as e.Result at the end
        /// of bgWorker1_DoWork.
        /// </summary>
        private void bgWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            string res = e.Error != null ? e.Error.Message : (string)e.Result;
            MessageBox.Show(res);
        }

        /// <summary>
        /// ProgressChanged is raised on the UI thread because the worker was started from it. The
        /// percentage argument is ignored, and each report adds one step to the shared bar.
        /// </summary>
        private void bgWorker2_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBarPublish.Increment(1);
        }

        /// <summary>
        /// Same single step for the report worker; both workers advance one bar, so its position is
        /// their combined count.
        /// </summary>
        private void bgWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBarPublish.Increment(1);
        }

        /// <summary>
        /// Copies each source dataflow in turn. It downloads the dataflow's JSON into the shared
        /// temp folder, imports that file into the target workspace and deletes it. A failure is
        /// logged, and the loop moves on to the next dataflow.
        /// </summary>
        private void bgWorker2_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            string path = Path.GetTempPath();
            string tmpFolder = path + Path.DirectorySeparatorChar + "PowerBIHelperTempFiles";
            if (!Directory.Exists(tmpFolder))
            {
                Directory.CreateDirectory(tmpFolder);
            }
            ODataResponseListDataflowMetadata fromDFsList = (ODataResponseListDataflowMetadata)e.Argument;
            // The target listing is read once, before the loop; PublishDataFlow uses it to decide
            // whether to overwrite.
            ODataResponseListDataflowMetadata toDFsList = client.Dataflows.GetDataflows(toWSId);
            int nbrDataflow = 0;
            int nbrDataflowCopied = 0;
            foreach (DataflowMetadata fromDF in fromDFsList.Value)
            {
                string fileName = null;
                try
                {
                    // Progress is reported before the export is tried, so a dataflow that fails
                    // still advances the bar and the total stays one step per source dataflow.
                    worker.ReportProgress(1);

                    // Export the JSON file from the source workspace
                    using Stream dfStream = client.Dataflows.GetDataflow(fromWSId, fromDF.ObjectId);
                    using StreamReader dfReader = new StreamReader(dfStream);
                    // The dataflow name is used as the file name, with no extension added. A name
                    // that resolves outside the temp folder makes GetFileInFolder throw, which the
                    // catch logs before skipping that dataflow.
                    fileName = GetFileInFolder(tmpFolder, fromDF.Name);
                    using FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);
                    // Wait blocks the worker thread until the whole download is written, so the
                    // file is complete before it is closed and imported.
                    dfStream.CopyToAsync(fs).Wait();
                    // The extracted count rises once the file is written, and the copied count
                    // rises only after the import returns. For example, 4 dataflows with one
                    // failed import report 4 extracted and 3 copied.
                    nbrDataflow = nbrDataflow + 1;
                    fs.Close();
                    dfStream.Close();
                    dfReader.Close();

                    // Import the JSON file into target workspace
                    PublishDataFlow(fileName, fromDF.Name, toWSId, toDFsList);
                    nbrDataflowCopied = nbrDataflowCopied + 1;

                    // Delete temporary file
                    File.Delete(fileName);
                }
                catch(Exception ex)
                {
                    // fileName is still null when the failure came before the temp path was
                    // chosen, so there is no file to delete.
                    Log.LogError(ex.Message, "Copy Dataflows");
                    // The temporary file of a failed copy goes too.
                    if (fileName != null) File.Delete(fileName);
                }

            }
            // The text boxes are read through Invoke because the worker thread must not touch
            // controls; Invoke runs the delegate on the UI thread and waits for its value.
            string res = "Dataflows copied successfully! "
            + nbrDataflow.ToString() + " dataflows from " + Invoke(new Func<string>(() => txtFromWS.Text)) + " extracted, " 
            + nbrDataflowCopied + " dataflows copied to " + Invoke(new Func<string>(() => txtToWS.Text));
            e.Result = res;
        }

        /// <summary>
        /// Works in two phases. It first exports every source report into the temp folder as a
        /// .pbix file, then publishes and deletes each .pbix found there.
        /// </summary>
        private void bgWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            string path = Path.GetTempPath();
            string tmpFolder = path + Path.DirectorySeparatorChar + "PowerBIHelperTempFiles";
            if (!Directory.Exists(tmpFolder))
            {
                Directory.CreateDirectory(tmpFolder);
            }
            ODataResponseListReport reports = (ODataResponseListReport)e.Argument;
            int nbrReport = 0;
            foreach (Microsoft.PowerBI.Api.V2.Models.Report r in reports.Value)
            {
                string fileName = null;
                try
                {
                    // First of the report's two progress steps; the second comes in the publish
                    // loop below.
                    worker.ReportProgress(1);
                    // Export reports from the source workspace
                    using Stream s = client.Reports.ExportReportInGroup(fromWSId, r.Id);
                    // FileMode.Create truncates an existing file, so two source reports with the
                    // same name end up as one file and one publish.
                    fileName = GetFileInFolder(tmpFolder, r.Name + ".pbix");
                    using FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);
                    s.CopyToAsync(fs).Wait();
                    s.Close();
                    fs.Close();
                    // Only exports that finish are counted. A failed export is logged and leaves
                    // nbrReport unchanged.
                    nbrReport = nbrReport + 1;
                }
                catch(Exception ex)
                {
                    Log.LogError(ex.Message, "Copy Reports");
                    // A report file left half written would be published below.
                    if (fileName != null) File.Delete(fileName);
                }
            }

            // Publish reports in the target workspace
            DirectoryInfo di = new DirectoryInfo(tmpFolder);
            int nbrReportPublished = 0;
            // Publishes every .pbix file now in the temp folder, not only the ones exported above,
            // so files left by an earlier interrupted run are published too; the dataflow worker's
            // files, written beside them at the same time, are left to it. A failed publish here is
            // not caught, so it stops the loop and the worker reports an error instead of a
            // summary.
            foreach (FileInfo fi in di.GetFiles("*.pbix"))
            {
                // Second progress step, taken once per file found, before its publish.
                worker.ReportProgress(1);
                // The file name without .pbix is the original report name, for example
                // "Sales.pbix" gives "Sales", so PublishPBIX overwrites a same-named report in the
                // target.
                string importName = Path.GetFileNameWithoutExtension(fi.FullName);
                PublishPBIX(fi.FullName, importName, toWSId);
                nbrReportPublished = nbrReportPublished + 1;
                // The file is deleted only after its publish returns, so the folder keeps just the
                // files not yet published.
                fi.Delete();
            }
            string res = "Completed Successfully! " 
            + nbrReport.ToString() + " Reports from " + Invoke(new Func<string>(() => txtFromWS.Text)) + " extracted, " 
            + nbrReportPublished + " reports copied to " + Invoke(new Func<string>(() => txtToWS.Text));
            e.Result = res;
        }

        /// <summary>
        /// Resolves fileName inside folder and returns the full path. It throws IOException when
        /// the result lands outside the folder or is the folder itself.
        /// </summary>
        private static string GetFileInFolder(string folder, string fileName)
        {
            // Trimming and then adding exactly one separator makes the prefix test exact. With
            // base "C:\Tmp\X\", a file name "..\XY\a.pbix" resolves to "C:\Tmp\XY\a.pbix", which
            // does not start with the base and is rejected.
            string baseDir = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));
            // The comparison ignores case, as Windows paths do. An empty file name resolves to the
            // base itself, its length equals baseDir.Length, and it is rejected as well.
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) || fullPath.Length == baseDir.Length)
                throw new IOException("Invalid file name: " + fileName);
            return fullPath;
        }

        /// <summary>
        /// Reveals the single-file publish controls and the publishing progress bar.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            lblFileToPublish.Visible = true;
            txtFileToPublish.Visible = true;
            btnSelectFileToPublish.Visible = true;
            lblPublishName.Visible = true;
            txtFileNameToPublish.Visible = true;
            btnPublish.Visible = true;

            lblPublishingProcess.Visible = true;
            progressBarPublish.Visible = true;
        }

        /// <summary>
        /// Reveals the workspace-to-workspace copy controls: both workspace boxes, their pick
        /// buttons and the copy button.
        /// </summary>
        private void button5_Click(object sender, EventArgs e)
        {
           txtFromWS.Visible = true;
           btnFromWS.Visible = true;
           btnCopyWS.Visible = true;
           txtToWS.Visible = true;
           btnToWS.Visible = true;
        }

        private void linkLabel12_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Program.OpenAddress("http://vendor.example/register-power-bi-helper-in-your-tenant");
        }
        /// <summary>
        /// Binds dgvColumns to a new view of the shared columns table, filtered to one table. When
        /// that table has no rows, the grid keeps its previous source.
        /// </summary>
        private void FilterColumns(String tableName)
        {
            if (Shared_Objects.dtColumns.Rows.Count > 0)
            {
                DataView dv = Shared_Objects.dtColumns.AsDataView();
                // The column name is bracketed because it contains a space, and apostrophes are
                // doubled: O'Neil becomes [Table Name]='O''Neil'.
                dv.RowFilter = "[Table Name]='" + tableName.Replace("'", "''") + "'";
                dgvColumns.DataSource = dv;
            }
        }
        /// <summary>
        /// Nothing runs while Loading is set. Otherwise the first selected cell's row gives the
        /// measure whose expression and dependency trees are shown.
        /// </summary>
        private void dgvMeasures_SelectionChanged(object sender, EventArgs e)
        {
            if (!Loading)
            {
                if (dgvMeasures.SelectedCells.Count > 0)
                {
                    string calcName = dgvMeasures.SelectedCells[0].OwningRow.Cells["Name"].Value.ToString();
                    string expression = dgvMeasures.SelectedCells[0].OwningRow.Cells["Expression"].Value.ToString();
                    // A multiline TextBox breaks lines only on Environment.NewLine, so bare "\n"
                    // characters are replaced; leading whitespace is trimmed.
                    txtMeasureExpression.Text = expression.TrimStart().Replace("\n", Environment.NewLine);
                    GetHigherCalcs(calcName, "Measure");
                    // The upward tree needs only the name, while the downward tree also takes the
                    // table, which appears in its node labels.
                    GetLowerCalcs(calcName, "Measure", dgvMeasures.SelectedCells[0].OwningRow.Cells["Table"].Value.ToString());
                }
            }
        }
        /// <summary>
        /// Fills one of two dependency grids from the calc dependency view. For a table, it lists
        /// what references any object of that table, and CalcName is not used. For a column or
        /// measure, it lists what references that object in that table.
        /// </summary>
        private void GetDependentCalcs(string CalcName, string Type, string TableName)
        {
            try
            {
                dgvTableDependency.ReadOnly = true;
                dgvColumnDependency.ReadOnly = true;

                string query = "";

                if (Type == "Table")
                    query = "select * from $system.discover_calc_dependency where referenced_table='" + TableName.Replace("'", "''") + "'";
                else
                    query = "select * from $system.discover_calc_dependency where referenced_object='" + CalcName.Replace("'", "''") + "' and referenced_table='" + TableName.Replace("'", "''") + "'";

                // The result replaces the grid's DataSource, so the previous selection's rows are
                // gone even when the new result is empty.
                DataTable dt = GetTableFromDB(query);

                if (Type == "Table")
                {
                    dgvTableDependency.DataSource = dt;
                    // The indexer throws when DATABASE_NAME is missing, and that error goes to the
                    // log; the DataBindingComplete handler hides the column again whenever the
                    // grid rebuilds its columns.
                    dgvTableDependency.Columns["DATABASE_NAME"].Visible = false;
                }
                else
                {
                    dgvColumnDependency.DataSource = dt;
                    dgvColumnDependency.Columns["DATABASE_NAME"].Visible = false;
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex.Message, "GetDependentCalcs");
            }
        }
        /// <summary>
        /// A grid makes its columns anew when it is first shown, visible again, so the engine's
        /// database column is hidden then too.
        /// </summary>
        private void dgvDependency_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            DataGridView grid = (DataGridView)sender;
            if (grid.Columns.Contains("DATABASE_NAME"))
                grid.Columns["DATABASE_NAME"].Visible = false;
        }
        /// <summary>
        /// Builds the "used by" tree: it clears the tree, adds the root for CalcName and hands each
        /// object that references it to the recursive overload, then expands everything.
        /// </summary>
        private void GetHigherCalcs(string CalcName, string Type)
        {
            try
            {
                tvwHigherCalcs.Nodes.Clear();
                // The filter uses only the object name, not its table, so same-named objects in
                // other tables also match.
                string query = "select * from $system.discover_calc_dependency where referenced_object='" + CalcName.Replace("'", "''") + "'";

                DataTable dt = GetTableFromDB(query);
                int imgIndex = 0;
                // Measure, Column and Table map to images 0, 1 and 2; any other type string keeps
                // 0.
                switch (Type)
                {
                    case "Measure":
                        imgIndex = 0;
                        break;
                    case "Column":
                        imgIndex = 1;
                        break;
                    case "Table":
                        imgIndex = 2;
                        break;
                }
                TreeNode t = new TreeNode(Type + ": " + CalcName, imgIndex, imgIndex);
                tvwHigherCalcs.Nodes.Add(t);
                if (dt.Rows.Count != 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Lowercasing before ToTitleCase turns a value such as "MEASURE" or
                        // "measure" into "Measure", which is the form the image switch and the
                        // node labels expect.
                        string t_type = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(dr["object_type"].ToString().ToLower());
                        GetHigherCalcs(dr["object"].ToString(), t_type, t);
                    }
                }
                // Expansion waits until the whole tree is built, so every level is shown open.
                tvwHigherCalcs.ExpandAll();
            }
            catch (Exception ex)
            {
                Log.LogError(ex.Message, "GetHigherCalcs");
            }
        }
        /// <summary>
        /// Adds one node for CalcName under parent and recurses into the objects that reference it.
        /// Each node costs one query against the dependency view.
        /// </summary>
        private void GetHigherCalcs(string CalcName, string Type, TreeNode parent)
        {
            string query = "select * from $system.discover_calc_dependency where referenced_object='" + CalcName.Replace("'", "''") + "'";

            DataTable dt = GetTableFromDB(query);
            int imgIndex = 0;
            switch (Type)
            {
                case "Measure":
                    imgIndex = 0;
                    break;
                case "Column":
                    imgIndex = 1;
                    break;
                case "Table":
                    imgIndex = 2;
                    break;
            }
            TreeNode t = new TreeNode(Type + ": " + CalcName, imgIndex, imgIndex);
            // t must be added before the loop: FullPath below works only on a node that is in a
            // TreeView, and the path has to include t itself.
            parent.Nodes.Add(t);
            if (dt.Rows.Count != 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    string t_type = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(dr["object_type"].ToString().ToLower());
                    string newpath = t_type + ": " + dr["object"].ToString();
                    // Cycle guard: a dependency already on the path from the root is added as a
                    // leaf ending in " ..." instead of being expanded, so circular references do
                    // not recurse forever. The check compares whole nodes of FullPath, so
                    // "Measure: Sales" is expanded below "Measure: Sales YTD".
                    if (!t.FullPath.Split('\\').Contains(newpath))
                    {
                        GetHigherCalcs(dr["object"].ToString(), t_type, t);
                    }
                    else
                    {
                        int newImgIndex = 0;
                        switch (t_type)
                        {
                            case "Measure":
                                newImgIndex = 0;
                                break;
                            case "Column":
                                newImgIndex = 1;
                                break;
                            case "Table":
                                newImgIndex = 2;
                                break;
                        }
                        // The repeated object becomes a leaf with the same image mapping and is
                        // not queried again, which ends that branch.
                        t.Nodes.Add(new TreeNode(newpath + " ...", newImgIndex, newImgIndex));

                    }

                }
            }
        }

        /// <summary>
        /// Builds the "depends on" tree: the root is CalcName, and its children are what it
        /// references, found through rows whose object column equals CalcName.
        /// </summary>
        private void GetLowerCalcs(string CalcName, string Type, string Table)
        {
            try
            {
                string query = "select * from $system.discover_calc_dependency where object='" + CalcName.Replace("'", "''") + "'";

                DataTable dt = GetTableFromDB(query);
                // The tree is cleared only after the query returns; if the query throws, the catch
                // logs it and the old tree stays.
                tvwLowerCalcs.Nodes.Clear();
                int imgIndex = 0;
                switch (Type)
                {
                    case "Measure":
                        imgIndex = 0;
                        break;
                    case "Column":
                        imgIndex = 1;
                        break;
                    case "Table":
                        imgIndex = 2;
                        break;
                }
                string nodeName = Type + ": " + CalcName;
                // Only non-table nodes get a table suffix, for example "Column: Amount (Table:
                // Sales)" but plain "Table: Sales".
                if (Type != "Table")
                    nodeName = nodeName + " (Table: " + Table + ")";
                TreeNode t = new TreeNode(nodeName, imgIndex, imgIndex);
                tvwLowerCalcs.Nodes.Add(t);
                if (dt.Rows.Count != 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Downward children come from the referenced_* columns, so each child
                        // carries its own table for its label and its own query.
                        string t_type = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(dr["referenced_object_type"].ToString().ToLower());
                        GetLowerCalcs(dr["referenced_object"].ToString(), t_type, dr["referenced_table"].ToString(), t);
                    }
                }
                tvwLowerCalcs.ExpandAll();
            }
            catch (Exception ex)
            {
                Log.LogError(ex.Message, "GetLowerCalcs");
            }

        }
        /// <summary>
        /// Recursive step of the downward tree. It adds CalcName's node under parent, then expands
        /// each referenced object, unless that object already appears on the path from the root.
        /// </summary>
        private void GetLowerCalcs(string CalcName, string Type, string Table, TreeNode parent)
        {
            string query = "select * from $system.discover_calc_dependency where object='" + CalcName.Replace("'", "''") + "'";

            DataTable dt = GetTableFromDB(query);
            int imgIndex = 0;
            switch (Type)
            {
                case "Measure":
                    imgIndex = 0;
                    break;
                case "Column":
                    imgIndex = 1;
                    break;
                case "Table":
                    imgIndex = 2;
                    break;
            }
            string nodeName = Type + ": " + CalcName;
            if (Type != "Table")
                nodeName = nodeName + " (Table: " + Table + ")";
            TreeNode t = new TreeNode(nodeName, imgIndex, imgIndex);
            parent.Nodes.Add(t);
            if (dt.Rows.Count != 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // The child's name, table and title-cased type build newpath, the same label a
                    // node for that object would carry, so it can be compared with FullPath
                    // segments.
                    string tableName = dr["referenced_table"].ToString();
                    string t_name = dr["referenced_object"].ToString();
                    string t_type = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(dr["referenced_object_type"].ToString().ToLower());
                    string newpath = t_type + ": " + t_name;
                    if (t_type != "Table")
                        newpath = newpath + " (Table: " + tableName + ")";

                    // Same cycle guard as the upward tree, but the key includes the table name for
                    // non-table objects, so same-named columns in different tables are told apart.
                    if (!t.FullPath.Split('\\').Contains(newpath))
                    {
                        GetLowerCalcs(t_name, t_type, tableName, t);
                    }
                    else
                    {
                        int newImgIndex = 0;
                        switch (t_type)
                        {
                            case "Measure":
                                newImgIndex = 0;
                                break;
                            case "Column":
                                newImgIndex = 1;
                                break;
                            case "Table":
                                newImgIndex = 2;
                                break;
                        }
                        // A repeated object becomes a leaf carrying the label plus "   ...", and
                        // its references are not queried.
                        t.Nodes.Add(new TreeNode(newpath + "   ...", newImgIndex, newImgIndex));

                    }

                }
            }

        }
        /// <summary>
        /// On a table selection, it refilters columns and measures to that table and shows its
        /// calculated expression and its dependents.
        /// </summary>
        private void dgvTables_SelectionChanged(object sender, EventArgs e)
        {
            if (dgvTables.SelectedCells.Count > 0)
            {
                // Setting Checked to false raises chkColSearchAllTables_CheckedChanged, which acts
                // only when checked, so it does not clear the selection being handled.
                chkColSearchAllTables.Checked = false;
                FilterColumns(txtSearchColumn.Text, chkSearchColumn.Checked, false);
                FilterMeasures();
                string tableName = dgvTables.SelectedCells[0].OwningRow.Cells["Name"].Value.ToString();
                GetCalcTableExpression(tableName);
                GetDependentCalcs(tableName, "Table", tableName);
            }

        }
        /// <summary>
        /// Reads the table from the connected model's object model and shows its DAX expression
        /// when it is a calculated table. Errors, such as an unknown table name, are logged and
        /// leave the box unchanged.
        /// </summary>
        private void GetCalcTableExpression(string TableName)
        {
            try
            {
                PartitionCollection partitions = server.Databases[DBName].Model.Tables[TableName].Partitions;

                // Only the first partition is checked. The null-conditional guards against a null
                // partition, and any non-calculated source clears the box.
                if (partitions.Count > 0 && partitions[0]?.SourceType == PartitionSourceType.Calculated)
                {
                    txtTableExpression.Text = (partitions[0].Source as CalculatedPartitionSource).Expression;
                }
                else
                {
                    txtTableExpression.Clear();
                }

            }
            catch (Exception ex)
            {
                Log.LogError(ex.Message, "GetCalcTableExpression");
            }
        }

        /// <summary>
        /// Turning the all-tables search on clears the table selection first; the table grid's
        /// handler acts only with a cell selected, so the clearing does not undo this search.
        /// </summary>
        private void chkColSearchAllTables_CheckedChanged(object sender, EventArgs e)
        {
            if (chkColSearchAllTables.Checked)
            {
                dgvTables.ClearSelection();
                FilterColumns(txtSearchColumn.Text, chkSearchColumn.Checked, true);
            }

        }

        /// <summary>
        /// Same pattern for measures: the table selection is cleared before FilterMeasures runs.
        /// </summary>
        private void chkMeasureSearchAllTables_CheckedChanged(object sender, EventArgs e)
        {
            if (chkMeasureSearchAllTables.Checked)
            {
                dgvTables.ClearSelection();
                FilterMeasures();
            }

        }

        /// <summary>
        /// Shows the selected column's expression and fills the column dependency grid, taking the
        /// table from the row's "Table Name" cell.
        /// </summary>
        private void dgvColumns_SelectionChanged(object sender, EventArgs e)
        {
            if (dgvColumns.SelectedCells.Count > 0)
            {
                string colName = dgvColumns.SelectedCells[0].OwningRow.Cells["Name"].Value.ToString();
                string expression = dgvColumns.SelectedCells[0].OwningRow.Cells["Expression"].Value.ToString();
                txtColumnExpression.Text = expression.TrimStart().Replace("\n", Environment.NewLine);
                GetDependentCalcs(colName, "Column", dgvColumns.SelectedCells[0].OwningRow.Cells["Table Name"].Value.ToString());
            }
        }

        private void btnExportTable_Click(object sender, EventArgs e)
        {
            if (dgvTables.SelectedCells.Count != 0)
            {
                string tableName = dgvTables.SelectedCells[0].OwningRow.Cells["Name"].Value.ToString();

                saveExportTable.Filter = "CSV Files (*.csv)|*.csv";
                saveExportTable.RestoreDirectory = true;
                // The suggested name is the table name, a space, then the local time in the
                // yyyyMMdd HHmmss pattern, ending in .csv.
                saveExportTable.FileName = tableName + " " + DateTime.Now.ToString("yyyyMMdd HHmmss") + ".csv";
                if (saveExportTable.ShowDialog() == DialogResult.OK)
                {
                    // The table is named inside a DAX evaluate with apostrophes doubled, so Bob's
                    // gives evaluate('Bob''s').
                    string query = "evaluate('" + tableName.Replace("'", "''") + "')";
                    DataTable dt = GetTableFromDB(query);
                    WriteDataTableToCsv(dt, saveExportTable.FileName);
                    MessageBox.Show("Export to CSV is Done!");
                }
            }

        }

        /// <summary>
        /// Writes the table as CSV, header first; used by the table export and the DMV export.
        /// </summary>
        private static void WriteDataTableToCsv(DataTable dt, string fileName)
        {
            // The whole CSV is built in memory and written in one call, so a large table needs
            // memory for all of its text.
            StringBuilder sb = new StringBuilder();

            IEnumerable<string> columnNames = dt.Columns.Cast<DataColumn>().
                Select(column => column.ColumnName);
            // The header line holds the column names joined by commas, without quotes.
            sb.AppendLine(string.Join(",", columnNames));

            foreach (DataRow row in dt.Rows)
            {
                // Every field is quoted, with inner quotes doubled: a field such as say "hi" is
                // written as "say ""hi""". A DBNull field becomes an empty quoted field.
                IEnumerable<string> fields = row.ItemArray.Select(field =>
                  "\"" + field.ToString().Replace("\"", "\"\"") + "\"");
                sb.AppendLine(string.Join(",", fields));
            }

            // WriteAllText replaces any existing file and writes UTF-8 without a byte order mark.
            File.WriteAllText(fileName, sb.ToString());
        }
        /// <summary>
        /// Rebinds the report-level measures grid to the shared table as read-only, clears its
        /// selection and empties the measure text box.
        /// </summary>
        internal void ResetRLMeasuresGridView()
        {
            dgvRLMeasures.ReadOnly = true;
            dgvRLMeasures.DataSource = Shared_Objects.dtReportLevelMeasures;
            dgvRLMeasures.ClearSelection();
            tbRLMeasure.Clear();
        }
        internal void ResetUsedColumnGridView()
        {
            dgvUsedColumns.ReadOnly = true;
            dgvUsedColumns.DataSource = Shared_Objects.dtUsedColumns;
            dgvUsedColumns.ClearSelection();
        }
        internal void ResetNotUsedColumnGridView()
        {
            dgvNotUsedColumns.ReadOnly = true;
            dgvNotUsedColumns.DataSource = Shared_Objects.dtNotUsedColumns;
            dgvNotUsedColumns.ClearSelection();
        }
        /// <summary>
        /// Outside developer mode, the raw Filters, Config and ID columns are hidden. The bound
        /// table must have these columns, or the indexer returns null and the Visible assignment
        /// throws.
        /// </summary>
        internal void ResetPagesGridView()
        {
            dgvPages.ReadOnly = true;
            dgvPages.DataSource = Shared_Objects.dtPages;

            if (!Shared_Objects.DeveloperMode)
            {
                dgvPages.Columns["Filters"].Visible = false;
                dgvPages.Columns["Config"].Visible = false;
                dgvPages.Columns["ID"].Visible = false;
            }
            dgvPages.ClearSelection();
        }
        /// <summary>
        /// Same pattern for visuals, where six raw columns are hidden outside developer mode.
        /// </summary>
        internal void ResetVisualsGridView()
        {
            dgvVisuals.ReadOnly = true;
            dgvVisuals.DataSource = Shared_Objects.dtVisuals;

            if (!Shared_Objects.DeveloperMode)
            {
                dgvVisuals.Columns["Config"].Visible = false;
                dgvVisuals.Columns["Filters"].Visible = false;
                dgvVisuals.Columns["Query"].Visible = false;
                dgvVisuals.Columns["DataTransforms"].Visible = false;
                dgvVisuals.Columns["VisualIndex"].Visible = false;
                dgvVisuals.Columns["PageIndex"].Visible = false;
            }
            dgvVisuals.ClearSelection();
        }
        internal void ResetUsedTableGridView()
        {
            dgvUsedTables.ReadOnly = true;
            dgvUsedTables.DataSource = Shared_Objects.dtUsedTables;
            dgvUsedTables.ClearSelection();
        }
        internal void ResetNotUsedTableGridView()
        {
            dgvNotUsedTables.ReadOnly = true;
            dgvNotUsedTables.DataSource = Shared_Objects.dtNotUsedTables;
            dgvNotUsedTables.ClearSelection();
        }
        internal void ResetBookmarksGridView()
        {
            dgvBookmarksS.ReadOnly = true;
            dgvBookmarksS.DataSource = Shared_Objects.dtBookmarks;
            dgvBookmarksS.ClearSelection();
        }
        internal void Reset2ndBookmarksGridView()
        {
            dgvBookmarks2ndFile.ReadOnly = true;
            dgvBookmarks2ndFile.DataSource = Shared_Objects.dtBookmarks2ndFile;
            dgvBookmarks2ndFile.ClearSelection();
        }
        /// <summary>
        /// Hiding unused columns is allowed only for a model of its own; deleting them is never
        /// offered.
        /// </summary>
        internal void EnableMiHideDelete(bool enable)
        {
            miHideColumn.Enabled = enable;
            miDeleteColumn.Enabled = false;
        }
        /// <summary>
        /// The second-file grids bind their own shared tables and hide no columns.
        /// </summary>
        internal void Reset2ndPagesGridView()
        {
            dgvPages2ndFile.ReadOnly = true;
            dgvPages2ndFile.DataSource = Shared_Objects.dtPages2ndFile;
            dgvPages2ndFile.ClearSelection();
        }
        internal void Reset2ndVisualsGridView()
        {
            dgvVisuals2ndFile.ReadOnly = true;
            dgvVisuals2ndFile.DataSource = Shared_Objects.dtVisuals2ndFile;
            dgvVisuals2ndFile.ClearSelection();
        }
    }
}
