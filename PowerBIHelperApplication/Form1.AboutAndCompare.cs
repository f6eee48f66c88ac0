/*
 * Runs several of the main form's event handlers. Bulk DAX formatting of every measure or every
 * table runs on a BackgroundWorker with a Progress window, and the results are read back from the
 * connected model held in the form's server and DBName fields. Grid selections show M partition
 * queries and measure expressions as HTML or plain text. The About tab builds and mails feedback
 * or enquiries over SMTP. The comparison tab loads the partition queries of a second open model
 * over its local Analysis Services port. The formatting runs and the mail send disable their
 * triggers before the slow work starts and re-enable them from a later callback.
 */
using Microsoft.PowerBI.Api.V2;
using Microsoft.PowerBI.Api.V2.Models;
using Microsoft.AnalysisServices.Tabular;
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Mail;
using System.Net.WebSockets;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Power_BI_Helper_Updater;
using Power_BI_Helper_Application.Properties;
using AdomdConnection = Microsoft.AnalysisServices.AdomdClient.AdomdConnection;
using ConnectionState = Microsoft.AnalysisServices.AdomdClient.ConnectionState;
using System.Threading.Tasks;
using System.Diagnostics.Eventing.Reader;

namespace Power_BI_Helper_Application
{
    public partial class Form1 : Form
    {
        #region Measure Catalog

        #region File Handling
        private void miFormatAllM_Click(object sender, EventArgs e)
        {
            // First backup the file
            BackupFile();


            // Loop through the format expression on all measures in the DTV
            // and then reload the gridview
            int totalNumFormatted = ((DataTable)dgvMeasures.DataSource).Rows.Count + 1;

            Progress progress = new Progress(totalNumFormatted, "Formatting all measures");

            // Menu items stay disabled until the completion handler runs, so a second bulk format
            // cannot start while this one is iterating the rows.
            EnableMenuItemMA(false);
            progress.Show();
            BackgroundWorker bgw = new BackgroundWorker();
            bgw.WorkerReportsProgress = true;

            bgw.DoWork += new DoWorkEventHandler(
            delegate (object send, DoWorkEventArgs eve)
            {
                BackgroundWorker worker = send as BackgroundWorker;
                foreach (DataRow dr in ((DataTable)dgvMeasures.DataSource).Rows)
                {
                    // The reported value is ignored, because the ProgressChanged handler always
                    // adds 1. Progress is reported before each row is formatted, not after.
                    worker.ReportProgress(1);
                    FormatMeasureExpression(dr.Field<string>("Name"), dr.Field<string>("Table"));
                }
            });
            bgw.ProgressChanged += new ProgressChangedEventHandler(
            delegate (object senderReport, ProgressChangedEventArgs eventReport)
            {
                // BackgroundWorker raises ProgressChanged on the UI thread, so the Progress window
                // can be updated directly here.
                progress.Increment(1);
            });
            bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
            delegate (object senderComplete, RunWorkerCompletedEventArgs eventComplete)
            {
                // When FormatFailed returns true, the rest of this handler is skipped.
                if (FormatFailed(eventComplete, progress)) return;
                if (dgvMeasures.SelectedRows.Count > 0)
                {
                    string name = dgvMeasures.SelectedRows[0].Cells["Name"].Value.ToString();
                    string table = dgvMeasures.SelectedRows[0].Cells["Table"].Value.ToString();
                    // Formatting changed the expressions in the model rather than in the grid, so
                    // the selected measure's text is re-read from the model to show its formatted
                    // form.
                    txtMeasureExpression.Text = server.Databases[DBName].Model.Tables[table].Measures[name].Expression;
                }
                progress.Done("Formatted all expressions");
                EnableMenuItemMA(true);
            });
            bgw.RunWorkerAsync();
        }
        private void miFormatAllT_Click(object sender, EventArgs e)
        {
            // First backup the file
            BackupFile();


            // Loop through the format expression on all tables in the DTV
            // and then reload the gridview
            int totalNumFormatted = Shared_Objects.dtTables.Rows.Count + 1;

            Progress progress = new Progress(totalNumFormatted, "Formatting all tables");

            EnableMenuItemMA(false);
            progress.Show();
            BackgroundWorker bgw = new BackgroundWorker();
            bgw.WorkerReportsProgress = true;

            bgw.DoWork += new DoWorkEventHandler(
            delegate (object send, DoWorkEventArgs eve)
            {
                BackgroundWorker worker = send as BackgroundWorker;
                // Iterates the shared table list, not the grid's data source, so every table known
                // to Shared_Objects is formatted whether or not it is displayed.
                foreach (DataRow dr in Shared_Objects.dtTables.Rows)
                {
                    worker.ReportProgress(1);
                    FormatTableExpression(dr.Field<string>("Name"));
                }
            });
            bgw.ProgressChanged += new ProgressChangedEventHandler(
            delegate (object senderReport, ProgressChangedEventArgs eventReport)
            {
                progress.Increment(1);
            });
            bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
            delegate (object senderComplete, RunWorkerCompletedEventArgs eventComplete)
            {
                if (FormatFailed(eventComplete, progress)) return;
                if (dgvTables.SelectedRows.Count > 0)
                {
                    string name = dgvTables.SelectedRows[0].Cells["Name"].Value.ToString();
                    // Only a table whose first partition is calculated has a DAX expression to
                    // show. For other tables, the text box keeps its previous contents.
                    if (server.Databases[DBName].Model.Tables[name].Partitions.Count > 0 &&
                    server.Databases[DBName].Model.Tables[name].Partitions.FirstOrDefault().SourceType == PartitionSourceType.Calculated)
                        txtTableExpression.Text = ((CalculatedPartitionSource)server.Databases[DBName].Model.Tables[name].Partitions.FirstOrDefault().Source).Expression;
                }

                progress.Done("Formatted all tables");
                EnableMenuItemMA(true);

                // Ask user if they want to save the table expressions
                if (MessageBoxAskSaveDaxFormat() == DialogResult.Yes)
                {
                    // If yes, commit the changes back to the source PBIX file
                    server.Databases[DBName].Model.SaveChanges();
                }

            });
            bgw.RunWorkerAsync();
        }

        #endregion

        #region Measure Script Backup/Restore

        private void dgvMScript_SelectionChanged(object sender, EventArgs e)
        {
            // Make sure a row is selected
            if (dgvMScript.SelectedRows.Count > 0)
            {
                string name = dgvMScript.SelectedRows[0].Cells["Name"].Value.ToString();
                string expression = dgvMScript.SelectedRows[0].Cells["QueryDefinition"].Value.ToString();
                // The browser pane gets an HTML page with the name, two line breaks and the
                // beautified M. The text box below gets the raw query.
                webBrowser1.DocumentText = "<html><body>" + name + "<br/><br/>" + BeautifiedMScript(expression) + "</body></html>";
                // Each "\n" becomes Environment.NewLine because a Windows text box breaks lines
                // only on CRLF.
                txtMScript.Text = name + Environment.NewLine + Environment.NewLine + expression.Replace("\n", Environment.NewLine);
            }

        }

        private void pictureBox44_Click(object sender, EventArgs e)
        {
            // The picture box acts as a refresh button for the M script text boxes.
            RefreshMScriptTextBoxes();
        }

        #endregion

        #endregion

        #region About Variables

        #endregion

        #region About
        private async void btnSendEnquiry_Click(object sender, EventArgs e)
        {
            // Whitespace-only messages count as empty and are rejected before any mail is built.
            if (tbAboutMessage.Text.Trim() == string.Empty)
            {
                MessageBox.Show("Please enter your message in the textbox provided.");
                return;
            }
            if (cbEnquiry.Checked)
            {
                try
                {
                    // The MailAddress constructor throws FormatException for a malformed address.
                    // Throwing the same exception for an empty address, or a host without a dot,
                    // routes all three cases to one message. For example, "a@localhost" parses but
                    // fails the dot test.
                    if (tbAboutEmail.Text.Trim() == string.Empty || !(new MailAddress(tbAboutEmail.Text).Host.Contains(".")))
                    {
                        throw new FormatException();
                    }

                }
                catch (FormatException)
                {
                    MessageBox.Show("Please enter a valid email.");
                    return;
                }

            }

            try
            {
                string fromEmail = "noreply@feedback.example";
                string toEmail = "ideas@feedback.example";

                // The message with its attachment and the client are disposed when the send ends.
                using MailMessage mail = new MailMessage();
                mail.From = new MailAddress(fromEmail);
                mail.To.Add(toEmail);
                // The subject and the extra sender line tell enquiries apart from anonymous
                // feedback. The reply address and attachment are used only for enquiries.
                mail.Subject = cbEnquiry.Checked ? "Enquiry" : "Feedback";
                mail.Body = tbAboutMessage.Text;
                if (cbEnquiry.Checked)
                {
                    mail.Body += "\r\n\r\nSender: " + tbAboutEmail.Text;
                    if (!(tbEnquiryAttach.Text.Equals("")))
                    {
                        FileInfo fi = new FileInfo(tbEnquiryAttach.Text);
                        // A file over 10 MB (10,485,760 bytes) is rejected. The gigabyte test is
                        // already covered by the megabyte test, since any file of 1 GB or more is
                        // over 10 MB.
                        if (((((fi.Length / 1024) / 1024) / 1024) > 0 || fi.Length > 10 * 1024 * 1024))
                        {
                            MessageBox.Show("Size larger than 10MB. Choose another file.");
                            return;
                        }

                        // The file is opened only at send time. A path that has since vanished
                        // raises FileNotFoundException, which is handled by its own catch below.
                        Attachment attachment = new Attachment(tbEnquiryAttach.Text);
                        mail.Attachments.Add(attachment);
                    }
                }

                using SmtpClient smtpClient = new SmtpClient(Settings.Default.SmtpHost);
                smtpClient.Port = Settings.Default.SmtpPort;
                smtpClient.EnableSsl = true;
                smtpClient.Credentials = new NetworkCredential(fromEmail, "SMTP_PASSWORD_PLACEHOLDER");

                // The button is disabled before the await, so repeated clicks cannot queue
                // duplicate sends while the mail is in flight.
                btnSendEnquiry.Enabled = false;

                // The blocking Send runs on a thread-pool thread, so the form stays responsive.
                // The await resumes on the UI thread, where the message box and button updates
                // below belong.
                await Task.Run(() => smtpClient.Send(mail));
                MessageBox.Show("Message sent successfully.");

                // After a successful send, enquiryPause keeps the button disabled for another
                // minute.
                enquiryPause();
            }
            catch (SmtpException)
            {
                DialogResult result = MessageBox.Show("Failed to send the message. Please try again later or check your internet connection.\r\nWould you like to contact us through our website?", "Go to our website?", MessageBoxButtons.YesNo);
                if (result == DialogResult.Yes)
                {
                    Program.OpenAddress("https://feedback.example/contact-us");
                }
                // After an SMTP failure the button is enabled again at once, so the user can
                // retry.
                btnSendEnquiry.Enabled = true;
            }
            catch (FileNotFoundException)
            {
                MessageBox.Show("File not found. Please double check the location of the file.");
            }
            catch (Exception)
            {
                MessageBox.Show("Some error occured. Failed to send the feedback or inquiry.");
            }
        }

        private void cbEnquiry_CheckedChanged(object sender, EventArgs e)
        {
            if (cbEnquiry.Checked)
            {
                // The email box and the attachment panel are usable only for enquiries, matching
                // the checks done in the send handler.
                tlpEnquiryAttach.Enabled = tbAboutEmail.Enabled = true;
            }
            else
            {           
                tlpEnquiryAttach.Enabled = tbAboutEmail.Enabled = false;
            }
        }

        private void btnEnquiryAttach_Click(object sender, EventArgs e)
        {
            OpenFileDialog fd = new OpenFileDialog();
            if (fd.ShowDialog() == DialogResult.OK)
            {
                // Only the chosen path is stored here. Size and existence are checked when the
                // message is sent.
                tbEnquiryAttach.Text = fd.FileName;
            }
        }

        private void btnClearAttach_Click(object sender, EventArgs e)
        {
            tbEnquiryAttach.Text = string.Empty;
        }

        private async void enquiryPause()
        {
            btnSendEnquiry.Enabled = false;
            await Task.Run(() =>
            {
                // The 60,000 ms sleep blocks a pool thread for one minute rather than the UI
                // thread. Since this method is async void, callers continue immediately.
                Thread.Sleep(60000);
            });
            // Runs after the await on the UI thread, where setting Enabled belongs.
            btnSendEnquiry.Enabled = true;

        }

        #endregion

        #region Version Comparison

        private void dgvRLMeasures_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Display the selected measure expression in a textbox below
            // Make sure a row is selected
            if (dgvRLMeasures.SelectedRows.Count > 0)
            {
                // Display the selected expression
                tbRLMeasure.Text = dgvRLMeasures.SelectedRows[0].Cells["Measure Expression"].Value.ToString()
                                .Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
            }
        }



        private void cmbModelsList2_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Picking the same model in both lists would compare a file with itself, so the
            // handler stops before connecting.
            if (cmbModelsList.SelectedItem == cmbModelsList2.SelectedItem)
            {
                MessageBox.Show("Please select a differet file to compare");
                return;
            }
            // Each combo item wraps a PowerBIInstance, which supplies the file path for
            // ProcessComparePBIX and the local port for the connection.
            PowerBIInstance aInstance = (PowerBIInstance)((ComboboxItem)cmbModelsList2.SelectedItem).Value;
            //get model for selected instance
            ProcessComparePBIX(new FileInfo(aInstance.Path));

            // Set the database and connection
            // We want to keep the existing DB the same (in case its been updated - we want the update to be available immediately)
            Server aServer = new Server();
            // TMSCHEMA_PARTITIONS lists each partition's name and its M query, which become the
            // Name and QueryDefinition columns read by the selection handlers.
            string query = "select [Name], QueryDefinition from $system.TMSCHEMA_PARTITIONS";
            string connectionString = $"DataSource = localhost:{aInstance.Port}";
            aServer.Connect(connectionString);
            // If the instance on that port reports no databases, the connection string is instead
            // taken from the first entry under "Connections" in the JSON file in the temp folder.
            if (aServer.Databases.Count == 0)
            {
                var jsonString = File.ReadAllText(Path.GetTempPath() + @"\pbihelper2\Connections");
                var json = (JObject)JsonConvert.DeserializeObject(jsonString);
                connectionString = json["Connections"][0]["ConnectionString"].ToString();
            }
            // Only the database count is read through this connection.
            aServer.Disconnect();
            // GetTableFromDB runs the partition query with whichever connection string was chosen
            // and binds the result to the second compare grid.
            dgvCompareM2.DataSource = GetTableFromDB(query, connectionString);

        }

        private void dgvRLMCompare2_SelectionChanged(object sender, EventArgs e)
        {
            // Display the selected measure expression in a textbox below
            // Make sure a row is selected
            if (dgvRLMCompare2.SelectedRows.Count > 0)
            {
                // Display the selected expression
                tbRLMCompare2.Text = dgvRLMCompare2.SelectedRows[0].Cells["Measure Expression"].Value.ToString().Replace("\n", Environment.NewLine);
            }
        }

        private void dgvRLMCompare1_SelectionChanged(object sender, EventArgs e)
        {
            // Display the selected measure expression in a textbox below
            // Make sure a row is selected
            if (dgvRLMCompare1.SelectedRows.Count > 0)
            {
                // Display the selected expression
                tbRLMCompare1.Text = dgvRLMCompare1.SelectedRows[0].Cells["Measure Expression"].Value.ToString().Replace("\n", Environment.NewLine);
            }
        }

        private void dgvCompareM1_SelectionChanged(object sender, EventArgs e)
        {
            // Make sure a row is selected
            if (dgvCompareM1.SelectedRows.Count > 0)
            {
                string name = dgvCompareM1.SelectedRows[0].Cells["Name"].Value.ToString();
                string expression = dgvCompareM1.SelectedRows[0].Cells["QueryDefinition"].Value.ToString();
                // The compare panes use the same HTML layout as the script pane, plus a trailing
                // line break.
                string html = "<html><body>" + name + "<br/><br/>" + BeautifiedMScript(expression) + "<br/></body></html>";
                wbMCompare1.DocumentText = html;
            }
        }

        private void dgvCompareM2_SelectionChanged(object sender, EventArgs e)
        {
            // Make sure a row is selected
            if (dgvCompareM2.SelectedRows.Count > 0)
            {
                string name = dgvCompareM2.SelectedRows[0].Cells["Name"].Value.ToString();
                string expression = dgvCompareM2.SelectedRows[0].Cells["QueryDefinition"].Value.ToString();
                string html = "<html><body>" + name + "<br/><br/>" + BeautifiedMScript(expression) + "<br/></body></html>";
                wbMCompare2.DocumentText = html;
            }
        }

        #endregion

        private void chkAsAdmin_CheckedChanged(object sender, EventArgs e)
        {
            // The audit export controls are usable only while the admin option is ticked.
            tlpExportAudit.Enabled = chkAsAdmin.Checked;
        }

        protected override void Dispose(bool disposing)
        {
            // The components container exists only when the designer created components. disposing
            // is false when called from a finalizer, and then managed objects are not touched.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The base Form releases its own window resources after the components are disposed.
            base.Dispose(disposing);
        }
    }
}
