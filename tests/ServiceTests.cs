/*
 * Runs the main window's service page end to end against a local Power BI REST service that
 * StandIn starts from service.py. The tests cover sign-in, workspace scans as member and as admin,
 * report downloads, HTML export, publishing, workspace copies, refused choices and audit log
 * export. Most tests start the service, get a signed-in form from SignedIn and fill its tables
 * with Scan. They then check the form's tables and grids, the files written, Ui.Messages, or the
 * service itself through Client. Settings.Default, Form1.username and Ui.Messages are static and
 * shared across tests, so ServicePage resets them before each form is made.
 */
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.PowerBI.Api.V2;
using Microsoft.Rest;
using Newtonsoft.Json.Linq;
using Power_BI_Helper_Application;
using Power_BI_Helper_Application.Properties;
using Xunit;

namespace PowerBIHelper.Tests
{
    /// <summary>The service page (tabPageService) against the Power BI service stand-in.</summary>
    public class ServiceTests
    {
        /// <summary>
        /// Account every signed-in test uses; Client also sends it as the bearer token, so the
        /// service sees each call as coming from this account.
        /// </summary>
        const string Anna = "anna@contoso.com";

        /// <summary>The main window on the service page, pointed at the stand-in.</summary>
        static Form1 ServicePage(StandIn service)
        {
            // Every API call the form makes goes to the ApiUri setting, so setting it before the
            // form is made sends them to the port the local service listens on.
            Settings.Default["ApiUri"] = "http://127.0.0.1:" + service.Port + "/";
            // Messages left by an earlier test would otherwise count in this test's assertions;
            // cleared under the same lock that Messages() reads under.
            lock (Ui.Messages) Ui.Messages.Clear();
            // Clears any signed-in account left by another test, since the first test expects an
            // empty user box after a cancelled sign-in.
            Form1.username = null;
            Form1 form = Ui.NewForm();
            // The service buttons are clicked later, which needs their tab page to be the one
            // shown.
            Ui.Run(() => Ui.Get<TabControl>(form, "tabMenu").SelectedTab = Ui.Get<TabPage>(form, "tabPageService"));
            return form;
        }

        /// <summary>Signs in as btnChangeUser does once the sign-in dialog has given a token.</summary>
        static Form1 SignedIn(StandIn service)
        {
            Form1 form = ServicePage(service);
            Ui.Run(() =>
            {
                // The static username and the client's token name the same account; the exported
                // documentation header is later checked for this name.
                Form1.username = Anna;
                form.SetCurrentUser(Anna);
                form.SetClient(Client(service));
                // Without this step the connect, export, publish and copy buttons stay disabled,
                // as a cancelled sign-in shows.
                form.EnableServiceComponents();
            });
            return form;
        }

        static PowerBIClient Client(StandIn service)
        {
            // A separate client for checks made directly against the service, outside the form,
            // authenticating with the account name as its bearer token.
            return new PowerBIClient(new Uri("http://127.0.0.1:" + service.Port + "/"), new TokenCredentials(Anna, "Bearer"));
        }

        /// <summary>
        /// Sets the scan options, clicks connect and waits until btnConnectService is enabled
        /// again, which marks the end of the scan. The assert fails the test if WaitUntil returns
        /// false.
        /// </summary>
        static void Scan(Form1 form, bool admin, string downloadTo = null)
        {
            Ui.Run(() =>
            {
                Ui.Get<CheckBox>(form, "chkAsAdmin").Checked = admin;
                // Downloads are turned on exactly when a folder is given.
                Ui.Get<CheckBox>(form, "chkDownloadReports").Checked = downloadTo != null;
                // Without downloads the folder box may stay empty.
                Ui.Get<TextBox>(form, "txtDownloadFolder").Text = downloadTo ?? "";
            });
            Ui.Click(form, "btnConnectService");
            Assert.True(Ui.WaitUntil(() => Ui.Get<Button>(form, "btnConnectService").Enabled));
        }

        /// <summary>
        /// Gives each test a fresh, empty folder under the test files, deleting what an earlier run
        /// left, so counts of folders and files start from zero.
        /// </summary>
        static string Folder(string name)
        {
            string path = Path.Combine(TestFiles.Folder, "service", name);
            if (Directory.Exists(path)) Directory.Delete(path, true);
            Directory.CreateDirectory(path);
            return path;
        }

        static DataRow Row(DataTable table, string column, string value)
        {
            // Single throws when no row, or more than one row, matches, so a missing or duplicated
            // name fails the test here.
            return table.Rows.Cast<DataRow>().Single(r => r[column].ToString() == value);
        }

        /// <summary>Selects the workspace rows of these names, as clicks on them do.</summary>
        static void Select(Form1 form, params string[] groups)
        {
            DataGridView grid = Ui.Get<DataGridView>(form, "dgvService");
            // Clearing first makes the given names the whole selection; a name matching no row
            // selects nothing. Callers run it through Ui.Run because it changes the grid.
            grid.ClearSelection();
            foreach (DataGridViewRow r in grid.Rows)
                if (groups.Contains(r.Cells["Group"].Value.ToString())) r.Selected = true;
        }

        /// <summary>Once the dialog shows, the UI thread's timer acts on it as a user would.</summary>
        static void WhenShown(Func<Form> find, Action<Form> act)
        {
            // The timer is made and started on the UI thread, so its Tick runs there every 100 ms
            // even while the click that opens the modal dialog is blocking.
            Ui.Run(() =>
            {
                var timer = new Timer { Interval = 100 };
                timer.Tick += (o, e) =>
                {
                    Form dialog = find();
                    // Keeps polling until find returns a visible form, which lets the timer be
                    // armed before the dialog exists.
                    if (dialog == null || !dialog.Visible) return;
                    // Stopped before acting so the action runs once, even if closing the dialog
                    // takes more than one tick.
                    timer.Stop();
                    act(dialog);
                };
                timer.Start();
            });
        }

        static string[] Messages()
        {
            // Copies the list under the lock, so callers can enumerate it while other threads add
            // messages.
            lock (Ui.Messages) return Ui.Messages.ToArray();
        }

        [Fact]
        public void SignInShowsTheAccountAndEnablesTheServiceButtonsCancelShowsNothing()
        {
            using (var service = new StandIn("service.py"))
            {
                Form1 form = ServicePage(service);
                // The sign-in dialog is found by its caption among the open forms.
                Func<Form> signIn = () => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Sign in");
                // A cancel must leave the form signed out: no message, an empty user box and
                // connect still disabled.
                WhenShown(signIn, d => d.DialogResult = DialogResult.Cancel);
                Ui.Click(form, "btnChangeUser");
                Ui.Run(() =>
                {
                    Assert.Empty(Messages());
                    Assert.Equal("", Ui.Get<TextBox>(form, "txtCurrentUser").Text);
                    Assert.False(Ui.Get<Button>(form, "btnConnectService").Enabled);
                });
                WhenShown(signIn, d =>
                {
                    // The account typed in the dialog becomes the current user.
                    d.Controls["txtAccount"].Text = "olaf@contoso.com";
                    d.DialogResult = DialogResult.OK;
                });
                Ui.Click(form, "btnChangeUser");
                Ui.Run(() =>
                {
                    Assert.Equal("olaf@contoso.com", Ui.Get<TextBox>(form, "txtCurrentUser").Text);
                    foreach (string b in new[] { "btnConnectService", "btnServiceExport", "btnDocServiceExport", "button4", "button5" })
                        Assert.True(Ui.Get<Button>(form, b).Enabled, b);
                });
                // The token is the signed-in account's: the member scan sees its workspaces.
                Scan(form, false);
                // The count comes from a member scan made with the token of the newly signed-in
                // account.
                Ui.Run(() => Assert.Equal(3, Ui.Get<DataTable>(form, "dtGroups").Rows.Count));
                Ui.Run(() => form.Close());
            }
        }

        [Fact]
        public void ScanAsMemberListsEverythingAndSelectingAWorkspaceFilters()
        {
            using (var service = new StandIn("service.py"))
            {
                Form1 form = SignedIn(service);
                Scan(form, false);
                Ui.Run(() =>
                {
                    DataTable dt = Ui.Get<DataTable>(form, "dtGroups");
                    // A member scan lists only the account's workspaces, in the order the service
                    // returns them.
                    Assert.Equal(new[] { "Sales", "Operations", "Marketing Team" }, dt.Rows.Cast<DataRow>().Select(r => r["Group"].ToString()));
                    DataRow sales = Row(dt, "Group", "Sales");
                    // dtGroups holds per-workspace counts of dashboards, reports, datasets and
                    // dataflows, in that order here.
                    Assert.Equal(new object[] { 1, 2, 1, 1 }, new[] { sales["Dashboards"], sales["Reports"], sales["Datasets"], sales["Dataflows"] });
                    // Each report's Dataset column holds its dataset's name.
                    Assert.Equal("Sales Model", Row(Ui.Get<DataTable>(form, "dtReports"), "Report", "Sales Targets")["Dataset"]);
                    // Each entry pairs a grid with its expected row count. Comparing joined text
                    // makes a failure name the grid, e.g. "dgvReports:3" against "dgvReports:2".
                    foreach (var grid in new[] { "dgvReports:3", "dgvDatasets:2", "dgvDataflows:1", "dgvDashboards:1", "dgvApps:2", "dgvAFs:3", "dgvGW:2", "dgvDataSources:2" })
                        Assert.Equal(grid, grid.Split(':')[0] + ":" + Ui.Get<DataGridView>(form, grid.Split(':')[0]).Rows.Count);
                    // Selecting a workspace row filters the other grids to it: Operations has one
                    // report and no dataflow.
                    Select(form, "Operations");
                    DataGridView reports = Ui.Get<DataGridView>(form, "dgvReports");
                    Assert.Equal("Stock Levels", reports.Rows.Cast<DataGridViewRow>().Single().Cells["Report"].Value);
                    Assert.Equal(0, Ui.Get<DataGridView>(form, "dgvDataflows").Rows.Count);
                    form.Close();
                });
            }
        }

        [Fact]
        public void ScanAsAdminJoinsAForeignWorkspaceForTheScanSkipsOthersAndDownloadsReports()
        {
            using (var service = new StandIn("service.py"))
            {
                string folder = Folder("admin");
                Form1 form = SignedIn(service);
                Scan(form, true, folder);
                string finance = null;
                Ui.Run(() =>
                {
                    DataTable dt = Ui.Get<DataTable>(form, "dtGroups");
                    // As admin the scan lists six workspaces, including ones the account is not a
                    // member of.
                    Assert.Equal(6, dt.Rows.Count);
                    DataRow row = Row(dt, "Group", "Finance");
                    // Finance's id is kept so that, after the form closes, the test can check the
                    // account's access was taken away again.
                    finance = row["Id"].ToString();
                    // Finance's contents are counted even though the account is not a member,
                    // which needs the scan to join it.
                    Assert.Equal(new object[] { 1, 1, 1, 1 }, new[] { row["Dashboards"], row["Reports"], row["Datasets"], row["Dataflows"] });
                    // Classic, personal and deleted workspaces are listed without their contents.
                    foreach (string skipped in new[] { "Marketing Team", "PersonalWorkspace Anna", "Old Projects" })
                        Assert.Equal(DBNull.Value, Row(dt, "Group", skipped)["Reports"]);
                    // Downloads go into a single dated subfolder of the chosen folder, then into
                    // one folder per workspace.
                    string dated = Directory.GetDirectories(folder).Single();
                    // Only the workspaces whose contents were scanned get a folder; the skipped
                    // ones get none.
                    Assert.Equal(new[] { "Finance", "Operations", "Sales" }, Directory.GetDirectories(dated).Select(Path.GetFileName).OrderBy(n => n));
                    foreach (DataRow r in Ui.Get<DataTable>(form, "dtReports").Rows)
                    {
                        // Each report is expected at dated/workspace/report.pbix.
                        var file = new FileInfo(Path.Combine(dated, r["Group"].ToString(), r["Report"] + ".pbix"));
                        Assert.True((bool)r["Downloaded"]);
                        // Size MB is the file length in MiB, rounded to two places; e.g. 1572864
                        // bytes gives 1.50.
                        Assert.Equal(decimal.Round(file.Length / 1048576m, 2), r["Size MB"]);
                        // A downloaded pbix must open as a zip that has a Report/Layout entry.
                        using (var zip = ZipFile.OpenRead(file.FullName)) Assert.NotNull(zip.GetEntry("Report/Layout"));
                    }
                    form.Close();
                });
                // The account was joined to Finance for the scan only.
                var e = Assert.ThrowsAny<Exception>(() => Client(service).Groups.GetGroupUsersAsync(finance).GetAwaiter().GetResult());
                Assert.Contains("Forbidden", e.Message);
            }
        }

        [Fact]
        public void DownloadsStayInsideTheDatedFolder()
        {
            // Copies the service data, adds names holding ".." path segments, and serves the copy
            // to the local service through --data.
            var data = JObject.Parse(File.ReadAllText(Path.Combine(StandIn.Stubs, "service_data.json")));
            var groups = (JArray)data["groups"];
            ((JArray)groups[0]["reports"]).Add(JObject.Parse(@"{'name':'..\\..\\Escaped','dataset':'Sales Model','pages':[['P','card:Sales.Amount']]}"));
            // A workspace whose name climbs out of the dated folder; its report R appears in the
            // member scan, which the Row lookup below requires.
            groups.Add(JObject.Parse(@"{'name':'..\\Outside','type':'Workspace','state':'Active','description':'','isOnDedicatedCapacity':false,
                'users':[{'emailAddress':'*','groupUserAccessRight':'Admin'}],'datasets':[{'name':'D','configuredBy':'x','isRefreshable':true}],
                'reports':[{'name':'R','dataset':'D','pages':[['P','card:D.A']]}],'dataflows':[],'dashboards':[]}"));
            string dataFile = Path.Combine(Folder("data"), "data.json");
            File.WriteAllText(dataFile, data.ToString());
            using (var service = new StandIn("service.py", "--data", dataFile))
            {
                string folder = Folder("paths");
                Form1 form = SignedIn(service);
                Scan(form, false, folder);
                Ui.Run(() =>
                {
                    // Both reports whose paths would leave the dated folder are listed but not
                    // downloaded.
                    foreach (string report in new[] { @"..\..\Escaped", "R" })
                        Assert.False((bool)Row(Ui.Get<DataTable>(form, "dtReports"), "Report", report)["Downloaded"]);
                    form.Close();
                });
                string dated = Directory.GetDirectories(folder).Single();
                // Only the three ordinary reports exist anywhere under the folder, all inside the
                // dated folder. Paths are made relative by cutting the dated folder's length plus
                // one separator, and the expected names use "/".
                Assert.Equal(new[] { "Operations/Stock Levels.pbix", "Sales/Sales Overview.pbix", "Sales/Sales Targets.pbix" },
                    Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => f.Substring(dated.Length + 1)).OrderBy(n => n));
            }
        }

        [Fact]
        public void ExportServiceDocumentationWritesTheCheckedSections()
        {
            using (var service = new StandIn("service.py"))
            {
                Form1 form = SignedIn(service);
                Scan(form, false);
                string file = Path.Combine(Folder("doc"), "Service Export.htm");
                // With gateways and apps unchecked, their section headings must be missing while
                // the other sections are written.
                Ui.Run(() => Ui.Get<CheckBox>(form, "htmlOutGW").Checked = Ui.Get<CheckBox>(form, "htmlOutApp").Checked = false);
                // The save dialog's answer is set before the click that opens it.
                Ui.AnswerFileDialog(Ui.Get<FileDialog>(form, "sfdExportService"), file);
                Ui.Click(form, "btnServiceExport");
                string html = File.ReadAllText(file);
                Assert.Contains("Power BI Service Documentation for : " + Anna, html);
                Assert.Contains("List of Workspaces:", html);
                Assert.Contains("<td >Stock Levels</td>", html);
                // The gateway's name still appears, from a section other than the gateway list.
                Assert.Contains("<td >Head Office Gateway</td>", html);
                Assert.DoesNotContain("List of Gateways:", html);
                Assert.DoesNotContain("List of Apps:", html);
                // Checked right after the click returns, so the export has finished within the
                // click.
                Assert.Contains("Export to Document is Done!", Messages());
                Ui.Run(() => form.Close());
            }
        }

        [Fact]
        public void PublishToTheSelectedWorkspacesThenOverwrite()
        {
            using (var service = new StandIn("service.py"))
            {
                Form1 form = SignedIn(service);
                Scan(form, false);
                string file = Path.Combine(Folder("publish"), "Quarterly.pbix");
                File.Copy(TestFiles.Pbix("Quarterly.pbix"), file);
                // button4 opens the publish panel; its file button then takes the path given to
                // the open dialog.
                Ui.Click(form, "button4");
                Ui.AnswerFileDialog(Ui.Get<FileDialog>(form, "ofdPublishPBIX"), file);
                Ui.Click(form, "btnSelectFileToPublish");
                Ui.Run(() =>
                {
                    // The name to publish is the file name without its extension.
                    Assert.Equal("Quarterly", Ui.Get<TextBox>(form, "txtFileNameToPublish").Text);
                    Select(form, "Sales", "Operations");
                });
                // The first publish creates Quarterly in both workspaces. The second runs after
                // the file is replaced with one of a different layout and must overwrite, not add,
                // since Single below allows one Quarterly per workspace.
                Ui.Click(form, "btnPublish");
                File.Copy(TestFiles.Pbix("Second.pbix", TestFiles.Layout("Second page")), file, true);
                Ui.Click(form, "btnPublish");
                Assert.Equal(new[] { "Published Successfully!", "Published Successfully!" }, Messages());
                // Ui.Run hands the table back so it can be read on the test thread.
                DataTable dt = Ui.Run(() => Ui.Get<DataTable>(form, "dtGroups"));
                foreach (string group in new[] { "Sales", "Operations" })
                {
                    string id = Row(dt, "Group", group)["Id"].ToString();
                    var stream = new MemoryStream();
                    Client(service).Reports.ExportReportInGroup(id, Client(service).Reports.GetReportsInGroup(id).Value.Single(r => r.Name == "Quarterly").Id).CopyTo(stream);
                    // The exported bytes equal the second file's, so each workspace holds the
                    // overwritten report.
                    Assert.Equal(File.ReadAllBytes(file), stream.ToArray());
                }
                Ui.Run(() => form.Close());
            }
        }

        [Fact]
        public void CopyReportsAndDataflowsToAnotherWorkspace()
        {
            using (var service = new StandIn("service.py"))
            {
                // Reports left there by an interrupted copy would be copied too.
                string temp = Path.Combine(Path.GetTempPath(), "PowerBIHelperTempFiles");
                if (Directory.Exists(temp)) Directory.Delete(temp, true);
                Form1 form = SignedIn(service);
                Scan(form, false);
                // button5 opens the copy panel; btnFromWS and btnToWS are each followed by the
                // workspace selection they apply to.
                Ui.Click(form, "button5");
                Ui.Click(form, "btnFromWS");
                Ui.Run(() => Select(form, "Sales"));
                Ui.Click(form, "btnToWS");
                Ui.Run(() => Select(form, "Operations"));
                Ui.Click(form, "btnCopyWS");
                // The report copy and the dataflow copy each show one message, so waiting for two
                // covers both.
                Assert.True(Ui.WaitUntil(() => Messages().Length == 2));
                Assert.Contains("Completed Successfully! 2 Reports from Sales extracted, 2 reports copied to Operations", Messages());
                Assert.Contains("Dataflows copied successfully! 1 dataflows from Sales extracted, 1 dataflows copied to Operations", Messages());
                string operations = Ui.Run(() => Row(Ui.Get<DataTable>(form, "dtGroups"), "Group", "Operations")["Id"].ToString());
                // Operations now holds its own report plus the two copied from Sales.
                Assert.Equal(new[] { "Sales Overview", "Sales Targets", "Stock Levels" }, Client(service).Reports.GetReportsInGroup(operations).Value.Select(r => r.Name).OrderBy(n => n));
                Assert.Equal("Customers", Client(service).Dataflows.GetDataflows(operations).Value.Single().Name);
                // A report file that the service refuses ends the report copy with its error.
                File.WriteAllText(Path.Combine(temp, "Broken.pbix"), "not a report");
                // Cleared so the wait below counts only this copy's messages.
                lock (Ui.Messages) Ui.Messages.Clear();
                Ui.Click(form, "btnCopyWS");
                Assert.True(Ui.WaitUntil(() => Messages().Length == 2));
                // The junk file in the temporary folder is sent along with the reports, and the
                // service answers BadRequest.
                Assert.Contains(Messages(), m => m.Contains("BadRequest"));
                Ui.Run(() => form.Close());
            }
        }

        [Fact]
        public void PublishAndCopyRefuseIncompleteChoices()
        {
            using (var service = new StandIn("service.py"))
            {
                Form1 form = SignedIn(service);
                Scan(form, false);
                Ui.Click(form, "button4");
                // Publish with no file chosen yet.
                Ui.Click(form, "btnPublish");
                // With both boxes filled, the next refusal is about the workspaces.
                Ui.Run(() => Ui.Get<TextBox>(form, "txtFileToPublish").Text = Ui.Get<TextBox>(form, "txtFileNameToPublish").Text = "x");
                Ui.Click(form, "btnPublish");
                Ui.Click(form, "button5");
                // Copy before any FROM or TO choice.
                Ui.Click(form, "btnCopyWS");
                Ui.Click(form, "btnFromWS");
                Ui.Run(() => Select(form, "Sales"));
                Ui.Run(() => Select(form, "Operations"));
                Ui.Click(form, "btnToWS");
                Ui.Run(() => Select(form, "Sales"));
                Ui.Click(form, "btnCopyWS");
                // Each refused action shows exactly one message, in this order, and nothing else
                // is shown.
                Assert.Equal(new[] { "Select the *.pbix file to publish", "Select Workspaces to publish", "Choose FROM and TO workspaces", "Choose two different workspaces" }, Messages());
                Ui.Run(() => form.Close());
            }
        }

        /// <summary>Exports the audit log of the days from..to (days before today).</summary>
        static string ExportAudit(Form1 form, DateTime from, DateTime to, bool zip)
        {
            // The export makes a folder not made yet.
            string folder = Path.Combine(Folder("audit"), "new") + Path.DirectorySeparatorChar;
            Ui.Run(() =>
            {
                // The audit export runs with the admin box checked.
                Ui.Get<CheckBox>(form, "chkAsAdmin").Checked = true;
                Ui.Get<DateTimePicker>(form, "startDatePicker").Value = from;
                Ui.Get<DateTimePicker>(form, "endDatePicker").Value = to;
                Ui.Get<TextBox>(form, "tbAuditPath").Text = folder;
                Ui.Get<CheckBox>(form, "cbAuditZip").Checked = zip;
            });
            Ui.Click(form, "btnExportAudit");
            // The button coming back marks the end of the export; any Progress window it left open
            // is then closed.
            Assert.True(Ui.WaitUntil(() => Ui.Get<Button>(form, "btnExportAudit").Enabled));
            Ui.Run(() => Application.OpenForms.OfType<Progress>().ToList().ForEach(p => p.Close()));
            // Returned with a trailing separator so callers can append file names directly.
            return folder;
        }

        [Fact]
        public void ExportAuditLogAsOneCsvADayAndAsOneZip()
        {
            using (var service = new StandIn("service.py"))
            {
                Form1 form = SignedIn(service);
                string folder = ExportAudit(form, DateTime.Today.AddDays(-2), DateTime.Today, false);
                // One CSV per day from two days ago to today, named by date; yyyy-MM-dd names sort
                // in day order, which the OrderBy comparison relies on.
                string[] days = Enumerable.Range(0, 3).Select(d => "AuditLog " + DateTime.Today.AddDays(d - 2).ToString("yyyy-MM-dd") + ".csv").ToArray();
                Assert.Equal(days, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
                string[] first = File.ReadAllLines(folder + days[0]);
                Assert.StartsWith("Id,RecordType,CreationTime,Operation,", first[0]);
                // A header line plus three events for the first day.
                Assert.Equal(4, first.Length);
                // Report events carry the report, workspace and dataset names as quoted fields.
                Assert.Contains(",\"ViewReport\",\"Sales Overview\",\"Sales\",\"Sales Model\",", first[1]);
                // Fields an event lacks are written as "NA".
                string snapshot = File.ReadAllLines(folder + days[2]).Single(l => l.Contains("GetSnapshots"));
                Assert.Contains("\"svc_scanner@contoso.com\",\"NA\",\"NA\",\"GetSnapshots\",\"NA\",\"NA\",", snapshot);

                folder = ExportAudit(form, DateTime.Today.AddDays(-2), DateTime.Today, true);
                // Substring(9, 10) takes the yyyy-MM-dd date after the 9 characters of "AuditLog "
                // in the CSV names.
                string zipName = "AuditLog from " + days[0].Substring(9, 10) + " to " + days[2].Substring(9, 10) + ".zip";
                // With zip on, only the zip is left in the folder, and it holds the same day
                // files.
                Assert.Equal(new[] { zipName }, Directory.GetFiles(folder).Select(Path.GetFileName));
                using (var zip = ZipFile.OpenRead(folder + zipName))
                    Assert.Equal(days, zip.Entries.Select(x => x.FullName).OrderBy(n => n));
                // Without the service the export ends, its controls back and nothing written.
                service.Dispose();
                folder = ExportAudit(form, DateTime.Today, DateTime.Today, false);
                // GetFiles would throw on a missing folder, so the folder exists but no file was
                // written.
                Assert.Empty(Directory.GetFiles(folder));
                Ui.Run(() => form.Close());
            }
        }

        [Fact]
        public void AuditEndDateBeforeTheStartIsRefused()
        {
            using (var service = new StandIn("service.py"))
            {
                Form1 form = SignedIn(service);
                // The end lies a day before the start, later in its day.
                string folder = ExportAudit(form, DateTime.Today, DateTime.Today.AddHours(-1), true);
                // The refusal is the only message, and the export folder is never created.
                Assert.Equal(new[] { "Please select a valid date." }, Messages());
                Assert.False(Directory.Exists(folder));
                Ui.Run(() => form.Close());
            }
        }
    }
}
