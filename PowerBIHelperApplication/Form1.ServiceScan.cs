/*
 * Handles three areas of the main form: browsing a model's security roles, showing an M script as
 * HTML, and scanning the Power BI service. The role lists read roles and their table permissions
 * from the shared server and DBName fields each time a selection changes. The service scan uses
 * the client field, which SetClient must fill first. It lists workspaces and, for each one, its
 * reports, datasets, dataflows and dashboards, then apps, available features, gateways and gateway
 * data sources, filling one DataTable per kind that is bound to a read-only grid. When report
 * download is chosen, each report is exported as a .pbix file under a timestamped run folder per
 * workspace, and IsInsideFolder keeps every path inside that folder. For a workspace whose member
 * list cannot be read, the scan adds the account in username as Admin and removes it again
 * afterwards.
 */
using System;
using System.Net.Http.Headers;
using System.Windows.Forms;
using System.IO;
using Microsoft.Rest;
using Microsoft.PowerBI.Api.V2;
using Microsoft.PowerBI.Api.V2.Models;
using System.Data;
using System.Data.OleDb;
using System.Drawing.Imaging;
using System.Drawing;
using D = Microsoft.AnalysisServices.Tabular;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Microsoft.AnalysisServices.AdomdClient;
using Newtonsoft.Json;
using Microsoft.AnalysisServices;
using Power_BI_Helper_Updater;

namespace Power_BI_Helper_Application
{
    public partial class Form1 : Form
    {
        #region"Tab Roles and Security"

        #region"Export Into Document"

        /// <summary>
        /// Clicking this picture box only starts the export to a document.
        /// </summary>
        private void pictureBox7_Click(object sender, EventArgs e)
        {
            ExportToDocument();
        }
        #endregion



        /// <summary>
        /// Selecting a role refills the table list and clears the filter text. The null check
        /// covers the event firing when the selection is cleared.
        /// </summary>
        private void lbxRoles_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lbxRoles.SelectedItem != null)
            {
                RefreshRoleTables(lbxRoles.SelectedItem.ToString());
            }
        }

        /// <summary>
        /// Rebuilds the table list for the named role by walking every role of
        /// server.Databases[DBName], so server and DBName must already point at a loaded database.
        /// Role names are compared exactly, including case, and if no role matches the list stays
        /// empty. The expression box is cleared first because its text belonged to a table of the
        /// previously selected role.
        /// </summary>
        private void RefreshRoleTables(string Role)
        {
            lbxRoleTables.Items.Clear();
            txtRoleExpression.Text = string.Empty;

            foreach (var itemRole in server.Databases[DBName].Model.Roles)
            {
                if (itemRole.Name == Role)
                {
                    foreach (var itemTable in itemRole.TablePermissions)
                    {
                        lbxRoleTables.Items.Add(itemTable.Name);
                    }
                }
            }
        }
        /// <summary>
        /// Shows the filter of the chosen table. The role is read from lbxRoles, so a role must
        /// still be selected when a table is picked.
        /// </summary>
        private void lbxRoleTables_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clearing the table list for another role raises this with no table selected.
            if (lbxRoleTables.SelectedItem != null)
                RefreshRoleTableExpression(lbxRoleTables.SelectedItem.ToString(), lbxRoles.SelectedItem.ToString());
        }

        /// <summary>
        /// Looks up the role again by name and copies the filter expression of the permission whose
        /// table name matches. If nothing matches, the box stays empty. Each match overwrites the
        /// text, so the last match would win.
        /// </summary>
        private void RefreshRoleTableExpression(string tableName, string Role)
        {
            txtRoleExpression.Text = string.Empty;

            foreach (var itemRole in server.Databases[DBName].Model.Roles)
            {
                if (itemRole.Name == Role)
                {
                    foreach (var itemTable in itemRole.TablePermissions)
                    {
                        if (itemTable.Name == tableName)
                        {
                            txtRoleExpression.Text = itemTable.FilterExpression;
                        }
                    }
                }

            }
        }

        #endregion
        /// <summary>
        /// Renders the script and then switches to the M tab so the result is visible.
        /// </summary>
        private void btnBeautifyM_Click(object sender, EventArgs e)
        {
            BeautifyM();
            tabMenu.SelectTab("tabPageM");
        }

        /// <summary>
        /// Wraps whatever ExportMBeautified returns for the script box text in a minimal html/body
        /// page. It hands that page to the embedded browser through DocumentText. The returned text
        /// is inserted as markup without encoding, so it must already be HTML.
        /// </summary>
        private void BeautifyM()
        {
            string script = "<html><body>";
            script = script  + ExportMBeautified(txtMScript.Text);

            script = script + "</body></html>";
            // Assigning DocumentText replaces the whole page, so repeated clicks show only the
            // latest script.
            webBrowser1.DocumentText = script;
        }

        private void btnUpdate_Click(object sender, EventArgs e)
        {
            // The update manifest location is the update address setting followed by the file
            // name, so UpdateAddress needs its own trailing separator.
            PBIH_Update.UpdateStart(Properties.Settings.Default.UpdateAddress + "PBIH_Update.xml");
        }

        //request for powerbi client
        public void SetClient(PowerBIClient c)
        {
            // Stores the client that every service call in btnConnectService_Click uses. It must
            // be set before the Connect button is used, because the handler reads client without
            // checking it.
            client = c;
        }

        /// <summary>
        /// Scans the service in a fixed order. First comes the workspace list. Then, per workspace,
        /// the membership check, reports, datasets, dataflows, dashboards and optional downloads.
        /// Last come apps, available features, and gateways with their data sources. As an async
        /// void handler without ConfigureAwait, its continuations return to the UI thread, so it
        /// writes to grids and progress bars directly. The button stays disabled during the scan so
        /// a second scan cannot start over the same tables.
        /// </summary>
        private async void  btnConnectService_Click(object sender, EventArgs e)
        {
            // Both checkbox values are read once, so changing them during the scan does not affect
            // it.
            bool downloadReports = chkDownloadReports.Checked;
           bool asAdmin = chkAsAdmin.Checked;
            btnConnectService.Enabled = false;

            string exportDirectory = txtDownloadFolder.Text;
            // Timestamp in yyyyMMdd HHmmss form that names this run's export subfolder. Each scan
            // writes into its own folder unless two scans start within the same second.
            string now = DateTime.Now.ToString("yyyyMMdd HHmmss");

            // The base folder is needed only when reports are downloaded; an empty or invalid path
            // in the text box then throws before any service call is made.
            if (downloadReports && !Directory.Exists(exportDirectory)) Directory.CreateDirectory(exportDirectory);

            ODataResponseListGroup groups;
            try
            {
                // The admin option uses the tenant-wide admin listing and asks for at most 5000
                // workspaces. Otherwise only the workspaces visible to the account are returned. A
                // failure here re-enables the button, shows the message and leaves the grids
                // unchanged.
                if (asAdmin)
                    groups = await client.Groups.GetGroupsAsAdminAsync(top: 5000);
                else
                    groups = await client.Groups.GetGroupsAsync();
            }
            catch (Exception exc)
            {
                btnConnectService.Enabled = true;
                MessageBox.Show(exc.Message);
                return;
            }

            #region Define Tables


            // Each run builds new tables that replace the ones bound by an earlier scan, so
            // results never mix across runs. The count columns are filled later per workspace and
            // stay empty for skipped workspaces.
            dtGroups = new DataTable();
            DataColumn groupName = new DataColumn("Group", System.Type.GetType("System.String"));
            dtGroups.Columns.Add(groupName);
            DataColumn dashboardsCount = new DataColumn("Dashboards", System.Type.GetType("System.Int32"));
            dtGroups.Columns.Add(dashboardsCount);
            DataColumn reportsCount = new DataColumn("Reports", System.Type.GetType("System.Int32"));
            dtGroups.Columns.Add(reportsCount);
            DataColumn datasetsCount = new DataColumn("Datasets", System.Type.GetType("System.Int32"));
            dtGroups.Columns.Add(datasetsCount);
            DataColumn dataflowsCount = new DataColumn("Dataflows", System.Type.GetType("System.Int32"));
            dtGroups.Columns.Add(dataflowsCount);
            DataColumn state = new DataColumn("State", System.Type.GetType("System.String"));
            dtGroups.Columns.Add(state);
            DataColumn type = new DataColumn("Type", System.Type.GetType("System.String"));
            dtGroups.Columns.Add(type);
            DataColumn isdedicated = new DataColumn("On Dedicated Capacity", System.Type.GetType("System.Boolean"));
            dtGroups.Columns.Add(isdedicated);
            DataColumn descriptionCol = new DataColumn("Description", System.Type.GetType("System.String"));
            dtGroups.Columns.Add(descriptionCol);
            DataColumn idCol = new DataColumn("Id", System.Type.GetType("System.String"));
            dtGroups.Columns.Add(idCol);

            // Report rows keep the group, report and dataset IDs in hidden columns. Size MB is set
            // only when a download succeeds.
            dtReports = new DataTable();
            DataColumn groupName1 = new DataColumn("Group", System.Type.GetType("System.String"));
            dtReports.Columns.Add(groupName1);
            DataColumn reportName = new DataColumn("Report", System.Type.GetType("System.String"));
            dtReports.Columns.Add(reportName);
            DataColumn datasetName = new DataColumn("Dataset", System.Type.GetType("System.String"));
            dtReports.Columns.Add(datasetName);
            DataColumn exported = new DataColumn("Downloaded", System.Type.GetType("System.Boolean"));
            dtReports.Columns.Add(exported);
            DataColumn filesize = new DataColumn("Size MB", System.Type.GetType("System.Decimal"));
            dtReports.Columns.Add(filesize);
            DataColumn reportId = new DataColumn("ReportId", System.Type.GetType("System.String"));
            dtReports.Columns.Add(reportId);
            DataColumn datasetId = new DataColumn("DatasetId", System.Type.GetType("System.String"));
            dtReports.Columns.Add(datasetId);
            DataColumn groupId = new DataColumn("GroupId", System.Type.GetType("System.String"));
            dtReports.Columns.Add(groupId);

            // Dashboard, dataset and dataflow rows carry the workspace name and a hidden GroupId,
            // so each row can be traced back to its workspace.
            dtDashboards = new DataTable();
            DataColumn groupNamedashboard = new DataColumn("Group", System.Type.GetType("System.String"));
            dtDashboards.Columns.Add(groupNamedashboard);
            DataColumn dashboardName = new DataColumn("Name", System.Type.GetType("System.String"));
            dtDashboards.Columns.Add(dashboardName);
            DataColumn dashboardID = new DataColumn("ID", System.Type.GetType("System.String"));
            dtDashboards.Columns.Add(dashboardID);
            DataColumn dashboardEmbedUrl = new DataColumn("EmbedUrl", System.Type.GetType("System.String"));
            dtDashboards.Columns.Add(dashboardEmbedUrl);
            DataColumn dashboardgroupId = new DataColumn("GroupId", System.Type.GetType("System.String"));
            dtDashboards.Columns.Add(dashboardgroupId);

            dtDatasets = new DataTable();
            DataColumn groupNamedataset = new DataColumn("Group", System.Type.GetType("System.String"));
            dtDatasets.Columns.Add(groupNamedataset);
            DataColumn datasetName1 = new DataColumn("Name", System.Type.GetType("System.String"));
            dtDatasets.Columns.Add(datasetName1);
            DataColumn datasetID = new DataColumn("ID", System.Type.GetType("System.String"));
            dtDatasets.Columns.Add(datasetID);
            DataColumn IsRefreshable = new DataColumn("IsRefreshable", System.Type.GetType("System.Boolean"));
            dtDatasets.Columns.Add(IsRefreshable);
            DataColumn IsOnPremGatewayRequired = new DataColumn("IsOnPremGatewayRequired", System.Type.GetType("System.Boolean"));
            dtDatasets.Columns.Add(IsOnPremGatewayRequired);
            DataColumn ConfiguredBy = new DataColumn("ConfiguredBy", System.Type.GetType("System.String"));
            dtDatasets.Columns.Add(ConfiguredBy);
            DataColumn datasetgroupId = new DataColumn("GroupId", System.Type.GetType("System.String"));
            dtDatasets.Columns.Add(datasetgroupId);

            dtDataflows = new DataTable();
            DataColumn groupNamedataflow = new DataColumn("Group", System.Type.GetType("System.String"));
            dtDataflows.Columns.Add(groupNamedataflow);
            DataColumn dataflowName = new DataColumn("Name", System.Type.GetType("System.String"));
            dtDataflows.Columns.Add(dataflowName);
            DataColumn dataflowID = new DataColumn("ID", System.Type.GetType("System.String"));
            dtDataflows.Columns.Add(dataflowID);
            DataColumn dataflowDesc = new DataColumn("Description", System.Type.GetType("System.String"));
            dtDataflows.Columns.Add(dataflowDesc);
            DataColumn dataflowgroupId = new DataColumn("GroupId", System.Type.GetType("System.String"));
            dtDataflows.Columns.Add(dataflowgroupId);

            // Apps, available features, gateways and data sources are tenant-level lists with no
            // workspace column. They are filled after the workspace loop ends.
            dtApps = new DataTable();
            DataColumn AppName = new DataColumn("Name", System.Type.GetType("System.String"));
            dtApps.Columns.Add(AppName);
            DataColumn AppId = new DataColumn("ID", System.Type.GetType("System.String"));
            dtApps.Columns.Add(AppId);
            DataColumn AppDescription = new DataColumn("Description", System.Type.GetType("System.String"));
            dtApps.Columns.Add(AppDescription);
            DataColumn AppLastUpdate = new DataColumn("Last Update", System.Type.GetType("System.DateTime"));
            dtApps.Columns.Add(AppLastUpdate);
            DataColumn AppPublishedBy = new DataColumn("Published By", System.Type.GetType("System.String"));
            dtApps.Columns.Add(AppPublishedBy);

            dtAFs = new DataTable();
            DataColumn AFName = new DataColumn("Name", System.Type.GetType("System.String"));
            dtAFs.Columns.Add(AFName);
            DataColumn AFState = new DataColumn("State", System.Type.GetType("System.String"));
            dtAFs.Columns.Add(AFState);
            DataColumn AFExtendedState = new DataColumn("Extended State", System.Type.GetType("System.String"));
            dtAFs.Columns.Add(AFExtendedState);
            DataColumn AFAdditionalInfo = new DataColumn("Additional Info", System.Type.GetType("System.String"));
            dtAFs.Columns.Add(AFAdditionalInfo);

            dtGateways = new DataTable();
            DataColumn GatewayName = new DataColumn("Name", System.Type.GetType("System.String"));
            dtGateways.Columns.Add(GatewayName);
            DataColumn GatewayId = new DataColumn("ID", System.Type.GetType("System.String"));
            dtGateways.Columns.Add(GatewayId);
            DataColumn GatewayType = new DataColumn("Type", System.Type.GetType("System.String"));
            dtGateways.Columns.Add(GatewayType);
            DataColumn GatewayAnnotation = new DataColumn("Annotation", System.Type.GetType("System.String"));
            dtGateways.Columns.Add(GatewayAnnotation);
            DataColumn GatewayStatus = new DataColumn("Status", System.Type.GetType("System.String"));
            dtGateways.Columns.Add(GatewayStatus);

            dtDataSources = new DataTable();
            DataColumn DataSourceName = new DataColumn("Name", System.Type.GetType("System.String"));
            dtDataSources.Columns.Add(DataSourceName);
            DataColumn DataSourceId = new DataColumn("ID", System.Type.GetType("System.String"));
            dtDataSources.Columns.Add(DataSourceId);
            DataColumn DataSourceGatewayId = new DataColumn("Gateway ID", System.Type.GetType("System.String"));
            dtDataSources.Columns.Add(DataSourceGatewayId);
            DataColumn DataSourceGatewayName = new DataColumn("Gateway", System.Type.GetType("System.String"));
            dtDataSources.Columns.Add(DataSourceGatewayName);
            DataColumn DataSourceType = new DataColumn("Type", System.Type.GetType("System.String"));
            dtDataSources.Columns.Add(DataSourceType);
            DataColumn DataSourceBasicCredentials = new DataColumn("Basic Credentials", System.Type.GetType("System.String"));
            dtDataSources.Columns.Add(DataSourceBasicCredentials);
            DataColumn DataSourceCredentialType = new DataColumn("Credential Type", System.Type.GetType("System.String"));
            dtDataSources.Columns.Add(DataSourceCredentialType);
            DataColumn DataSourceConnectionDetails = new DataColumn("Connection Details", System.Type.GetType("System.String"));
            dtDataSources.Columns.Add(DataSourceConnectionDetails);

            // A grid generates its columns when DataSource is assigned, so each Columns[...]
            // lookup that hides an ID column must come after that assignment. The names used must
            // match the DataColumn names above exactly.
            dgvService.ReadOnly = true;
            dgvService.DataSource = dtGroups;
            dgvService.Columns["Id"].Visible = false;

            dgvReports.ReadOnly = true;
            dgvReports.DataSource = dtReports;
            dgvReports.Columns["GroupId"].Visible = false;
            dgvReports.Columns["ReportId"].Visible = false;
            dgvReports.Columns["DatasetId"].Visible = false;

            dgvDashboards.ReadOnly = true;
            dgvDashboards.DataSource = dtDashboards;
            dgvDashboards.Columns["ID"].Visible = false;
            dgvDashboards.Columns["GroupId"].Visible = false;

            dgvDatasets.ReadOnly = true;
            dgvDatasets.DataSource = dtDatasets;
            dgvDatasets.Columns["ID"].Visible = false;
            dgvDatasets.Columns["GroupId"].Visible = false;

            dgvDataflows.ReadOnly = true;
            dgvDataflows.DataSource = dtDataflows;
            dgvDataflows.Columns["ID"].Visible = false;
            dgvDataflows.Columns["GroupId"].Visible = false;

            dgvApps.ReadOnly = true;
            dgvApps.DataSource = dtApps;
            dgvApps.Columns["ID"].Visible = false;

            dgvAFs.ReadOnly = true;
            dgvAFs.DataSource = dtAFs;

            dgvGW.ReadOnly = true;
            dgvGW.DataSource = dtGateways;
            dgvGW.Columns["ID"].Visible = false;

            dgvDataSources.ReadOnly = true;
            dgvDataSources.DataSource = dtDataSources;
            dgvDataSources.Columns["ID"].Visible = false;
            dgvDataSources.Columns["Gateway ID"].Visible = false;


            #endregion



            // Records whether the current workspace's member list could be read. It is set on
            // every iteration that reaches the check, so the cleanup decision never uses a value
            // left from a previous workspace.
            bool IsGroupAdmin = false;
            // Set for a group where the account was added as Admin below, and only then.
            bool addedAsAdmin = false;
            // The workspace bar advances once per listed workspace, skipped ones included, so it
            // ends exactly at the workspace count.
            progressBarService.Value = 0;
            progressBarService.Maximum = groups.Value.Count;





            foreach (var group in groups.Value)
            {
                #region GroupEnteringInIt
                // The workspace row is filled during the iteration and added to dtGroups only at
                // the skip or at the end of the loop body.
                DataRow row = dtGroups.NewRow();
                row["Id"] = group.Id;
                row["Group"] = group.Name;
                row["Type"] = group.Type;
                row["State"] = group.State;
                row["Description"] = group.Description;
                row["On Dedicated Capacity"] = group.IsOnDedicatedCapacity;

                progressBarService.Increment(1);

                // Deleted or removing workspaces, and those of type Group or PersonalGroup, are
                // listed with their basic fields only. No content calls, downloads or membership
                // changes are made for them.
                if (group.State == "Deleted" || group.State == "Removing" || group.Type == "Group" || group.Type == "PersonalGroup")
                {
                    dtGroups.Rows.Add(row);
                    continue;
                }

                // Paths are built as download folder, then timestamp, then workspace name, with
                // the name used as given. A name containing parent references would resolve
                // outside the run folder, so the workspace folder is created only when
                // IsInsideFolder confirms it lies inside.
                var currentExport = exportDirectory + @"\" + now;
                var currentGroupExport = currentExport + @"\" + group.Name;

                if (downloadReports)
                {

                    // The run folder is created on the first workspace that is not skipped. A scan
                    // where every workspace is skipped creates no timestamped folder.
                    if (!Directory.Exists(currentExport))
                    {
                        Directory.CreateDirectory(currentExport);
                    }

                    if (IsInsideFolder(currentExport, currentGroupExport) && !Directory.Exists(currentGroupExport))
                    {
                        Directory.CreateDirectory(currentGroupExport);
                    }
                }
                #endregion
                try
                {
                    // The member list is requested only as a permission probe. Its result is
                    // discarded, and success sets IsGroupAdmin.
                    await client.Groups.GetGroupUsersAsync(group.Id);
                    IsGroupAdmin = true;
                }

                catch (Exception ex)
                {
                    IsGroupAdmin = false;
                    addedAsAdmin = false;
                    try
                    {
                        // When the probe fails, the account in username is added with the Admin
                        // right so the content calls below can reach the workspace. If that also
                        // fails, the message logged comes from the failed member-list call. The
                        // scan then goes on with the workspace, and its content calls may fail and
                        // be logged in turn.
                        await client.Groups.AddUserAsAdminAsync(group.Id, new GroupUserAccessRight { EmailAddress = username, AccessRight = "Admin" });
                        addedAsAdmin = true;
                    }
                    catch (Exception)
                    {
                        Log.LogError(ex.Message, "Connect Service");
                    }
                }

                try
                {
                    // Reports are fetched first to fill the count, but their rows are built last,
                    // after datasets, dataflows and dashboards. An exception anywhere in this try
                    // ends the remaining calls for this workspace. Rows already added to other
                    // tables stay, and later counts for the workspace stay empty.
                    ODataResponseListReport reports;
                    if (asAdmin)
                        reports = await client.Reports.GetReportsInGroupAsAdminAsync(group.Id);
                    else
                        reports = await client.Reports.GetReportsInGroupAsync(group.Id);

                    row["Reports"] = reports.Value.Count;

                    ODataResponseListDataset datasets;
                    if (asAdmin)
                        datasets = await client.Datasets.GetDatasetsInGroupAsAdminAsync(group.Id);
                    else
                        datasets = await client.Datasets.GetDatasetsInGroupAsync(group.Id);

                    row["Datasets"] = datasets.Value.Count;

                    foreach (var dataset in datasets.Value)
                    {
                        // Each dataset row is added immediately, so a workspace's datasets appear
                        // even if a later call for that workspace fails.
                        DataRow rowdataset = dtDatasets.NewRow();
                        rowdataset["Name"] = dataset.Name;
                        rowdataset["ID"] = dataset.Id;
                        rowdataset["ConfiguredBy"] = dataset.ConfiguredBy;
                        rowdataset["IsRefreshable"] = dataset.IsRefreshable;
                        // IsOnPremGatewayRequired is nullable, and a missing value is recorded as
                        // false rather than left empty.
                        bool onpremGateway = false;
                        if (dataset.IsOnPremGatewayRequired != null)
                            onpremGateway = dataset.IsOnPremGatewayRequired.Value;
                        rowdataset["IsOnPremGatewayRequired"] = onpremGateway;
                        rowdataset["Group"] = group.Name;
                        rowdataset["GroupId"] = group.Id;
                        dtDatasets.Rows.Add(rowdataset);
                    }

                    // Dataflows use the same call in both modes, with no admin variant. The
                    // dataflow's ObjectId fills the ID column.
                    var dataflows = await client.Dataflows.GetDataflowsAsync(group.Id);
                    row["Dataflows"] = dataflows.Value.Count;

                    foreach (var dataflow in dataflows.Value)
                    {
                        DataRow rowdataflow = dtDataflows.NewRow();
                        rowdataflow["Name"] = dataflow.Name;
                        rowdataflow["ID"] = dataflow.ObjectId;
                        rowdataflow["Description"] = dataflow.Description;
                        rowdataflow["Group"] = group.Name;
                        rowdataflow["GroupId"] = group.Id;
                        dtDataflows.Rows.Add(rowdataflow);
                    }

                    ODataResponseListDashboard dashboards;
                    if (asAdmin)
                        dashboards = await client.Dashboards.GetDashboardsInGroupAsAdminAsync(group.Id);
                    else
                        dashboards = await client.Dashboards.GetDashboardsInGroupAsync(group.Id);

                    row["Dashboards"] = dashboards.Value.Count;

                    foreach (var dashboard in dashboards.Value)
                    {
                        DataRow rowdashboard = dtDashboards.NewRow();
                        rowdashboard["Name"] = dashboard.DisplayName;
                        rowdashboard["ID"] = dashboard.Id;
                        rowdashboard["EmbedUrl"] = dashboard.EmbedUrl;
                        rowdashboard["Group"] = group.Name;
                        rowdashboard["GroupId"] = group.Id;
                        dtDashboards.Rows.Add(rowdashboard);
                    }

                    // The report bar is reset for each workspace and counts only that workspace's
                    // reports.
                    progressBarReport.Value = 0;
                    progressBarReport.Maximum = reports.Value.Count;

                    foreach (var report in reports.Value)
                    {
                        // One extra request per report fetches its dataset to get the dataset
                        // name. If that request fails, the outer catch ends the report loop for
                        // this workspace and this report gets no row.
                        Dataset dataset = await client.Datasets.GetDatasetByIdInGroupAsync(group.Id, report.DatasetId);

                        DataRow rowReports = dtReports.NewRow();
                        rowReports["Group"] = group.Name;
                        rowReports["GroupId"] = group.Id;
                        rowReports["Report"] = report.Name;
                        rowReports["ReportId"] = report.Id;
                        rowReports["Dataset"] = dataset.Name;
                        rowReports["DatasetId"] = dataset.Id;

                        progressBarReport.Increment(1);

                        if (downloadReports)
                        {
                            try
                            {
                                // The file is named after the report. Two reports with the same
                                // name in one workspace map to the same path, and FileMode.Create
                                // replaces the earlier file with the later one.
                                string filePath = currentGroupExport + @"\" + report.Name + ".pbix";
                                // Both checks run before anything is written: the workspace folder
                                // must lie inside the run folder, and the file must lie inside the
                                // workspace folder. Failing either check throws into the catch
                                // below, which marks the report as not downloaded.
                                if (!IsInsideFolder(currentExport, currentGroupExport) || !IsInsideFolder(currentGroupExport, filePath))
                                    throw new IOException("Report path is outside the export folder.");
                                using var reportStream = client.Reports.ExportReportInGroup(group.Id, report.Id);
                                using FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite);
                                // The copy is waited on synchronously, so the export is complete
                                // before the size is read from the stream's final length.
                                reportStream.CopyToAsync(stream).Wait();
                                // Converts the byte length to megabytes rounded to two places. For
                                // example, 1,000,000 bytes divided by 1,048,576 is 0.9536...,
                                // which is stored as 0.95. A file of 5,767,168 bytes gives exactly
                                // 5.5.
                                rowReports["Size MB"] = decimal.Round(decimal.Divide(stream.Length, 1048576), 2);
                                reportStream.Close();
                                stream.Close();
                                rowReports["Downloaded"] = true;
                            }
                            catch (Exception)
                            {
                                // A failure in the export or the write leaves Size MB empty and
                                // marks the row as not downloaded. The scan continues with the
                                // next report.
                                rowReports["Downloaded"] = false;
                            }
                        }
                        else
                        {
                            rowReports["Downloaded"] = false;
                        }
                        // Every report whose dataset was fetched produces exactly one row, whether
                        // it was downloaded or not.
                        dtReports.Rows.Add(rowReports);
                    }

                }

                catch (HttpOperationException httpEx)
                {
                    // HTTP failures from the service are logged under their own caption, apart
                    // from other errors. In both cases the workspace row is still added below with
                    // whatever counts were filled.
                    Log.LogError(httpEx.Message, "Group inside analysis");
                }
                catch (Exception ex)
                {
                    Log.LogError(ex.Message, "Connect Service");
                }

                // Runs only for groups where the membership listing failed and the user was added
                // as Admin above; a membership the user had before stays. It removes the user named
                // in username from the group. It sits outside the per-group try, so it runs even if
                // reading the group's contents failed; its own error is logged.
                if (!IsGroupAdmin && addedAsAdmin)
                {
                    try
                    {
                        await client.Groups.DeleteUserInGroupAsync(group.Id, username);
                    }
                    catch (Exception ex)
                    {
                        Log.LogError(ex.Message, "Connect Service");
                    }
                }
                // The workspace row is added after the cleanup, whether or not its content calls
                // succeeded.
                dtGroups.Rows.Add(row);

            }

            try
            {
                // Apps, available features and gateways use synchronous calls and run once per
                // scan, after every workspace. Each list has its own try, so a failure in one list
                // does not stop the others.
                var apps = client.Apps.GetApps();

                foreach (var app in apps.Value)
                {
                    DataRow rowApps = dtApps.NewRow();
                    rowApps["Name"] = app.Name;
                    rowApps["ID"] = app.Id;
                    rowApps["Description"] = app.Description;
                    // An app without a last update date keeps the cell empty.
                    rowApps["Last Update"] = (object)app.LastUpdate ?? DBNull.Value;
                    rowApps["Published By"] = app.PublishedBy;
                    dtApps.Rows.Add(rowApps);
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex.Message, "Get Apps");
            }


            try
            {
                var afs = client.AvailableFeatures.GetAvailableFeatures();

                foreach (var af in afs.Features)
                {
                    DataRow rowAFs = dtAFs.NewRow();
                    rowAFs["Name"] = af.Name;
                    rowAFs["State"] = af.State.Value;
                    rowAFs["Extended State"] = af.ExtendedState.Value;
                    rowAFs["Additional Info"] = af.AdditionalInfo;
                    dtAFs.Rows.Add(rowAFs);
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex.Message, "Get Available Features");
            }
            try
            {
                // Each gateway row is added before its data sources are requested. The inner try
                // keeps a data source failure from stopping the loop over the remaining gateways.
                var gateways = client.Gateways.GetGateways();
                foreach (var gateway in gateways.Value)
                {
                    DataRow rowGateway = dtGateways.NewRow();
                    rowGateway["Name"] = gateway.Name;
                    rowGateway["ID"] = gateway.Id;
                    rowGateway["Status"] = gateway.GatewayStatus;
                    rowGateway["Type"] = gateway.Type;
                    rowGateway["Annotation"] = gateway.GatewayAnnotation;
                    dtGateways.Rows.Add(rowGateway);

                    try
                    {
                        var datasources = client.Gateways.GetDatasources(gateway.Id);

                        foreach (var datasource in datasources.Value)
                        {
                            DataRow rowDataSource = dtDataSources.NewRow();
                            rowDataSource["Name"] = datasource.DatasourceName;
                            rowDataSource["ID"] = datasource.Id;
                            rowDataSource["Gateway ID"] = gateway.Id;
                            rowDataSource["Gateway"] = gateway.Name;
                            rowDataSource["Type"] = datasource.DatasourceType;
                            rowDataSource["Basic Credentials"] = datasource.BasicCredentials;
                            rowDataSource["Credential Type"] = datasource.CredentialType;
                            rowDataSource["Connection Details"] = datasource.ConnectionDetails;
                            dtDataSources.Rows.Add(rowDataSource);
                        }

                    }
                    catch (Exception ex)
                    {
                        Log.LogError(ex.Message, "Get Data Sources");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex.Message, "Get Gateways");
            }

            // Clearing the selection leaves no workspace row highlighted after binding.
            // Re-enabling the button allows another scan.
            dgvService.ClearSelection();
            btnConnectService.Enabled = true;
        }

        /// <summary>
        /// Resolves both paths to absolute form, with relative inputs resolving against the
        /// process's current directory. It then checks, ignoring case, that the path starts with
        /// the base plus one trailing separator. For example, base C:\Export\run and path
        /// C:\Export\run\..\other resolve to C:\Export\run\ and C:\Export\other, so the result is
        /// false. The added separator also makes C:\Export\run2 fail against C:\Export\run. A path
        /// equal to the base itself returns false.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            try
            {
                string fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // A name with characters invalid in paths resolves nowhere, so not inside either.
                return false;
            }
        }

        /// <summary>
        /// The folder box is editable only while downloading is selected. The scan itself reads the
        /// checkbox, not whether the box is enabled.
        /// </summary>
        private void chkDownloadReports_CheckedChanged(object sender, EventArgs e)
        {
            if (chkDownloadReports.Checked)
                txtDownloadFolder.Enabled = true;
            else
                txtDownloadFolder.Enabled = false;
        }
    }
}
