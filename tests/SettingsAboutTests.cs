/*
 * Tests the main window's settings and About pages: saving settings when leaving the settings
 * page, the website link, update checks against a manifest served by update.py, version
 * comparison, an enquiry mailed to a local SMTP server, refused enquiry fields, and when usage
 * handlers are attached. Leave and OnPage switch tab pages on the UI thread. Ui.Answer sets the
 * reply to prompts and is put back to OK in finally blocks, so later tests get the default.
 * Settings.Default is shared, and several tests change it directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Power_BI_Helper_Application;
using Power_BI_Helper_Application.Properties;
using Power_BI_Helper_Updater;
using Xunit;

namespace PowerBIHelper.Tests
{
    public class SettingsAboutTests
    {
        /// <summary>
        /// Common folder for the files these tests write; Write creates it when needed.
        /// </summary>
        static readonly string Dir = Path.Combine(TestFiles.Folder, "settings-about");

        static string Write(string name, string text)
        {
            Directory.CreateDirectory(Dir);
            string path = Path.Combine(Dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Builds an update manifest from a version and a download address, which defaults to the
        /// loopback host.
        /// </summary>
        static string Manifest(string version, string download = "http://127.0.0.1/download")
        {
            return "<PBIH_Update><Version>" + version + "</Version><DownloadAddress>" + download + "</DownloadAddress></PBIH_Update>";
        }

        /// <summary>Leaves the settings page for the About page, answering the prompt with the answer given.</summary>
        static void Leave(Form1 form, DialogResult answer)
        {
            // Set before the tab change that raises the save prompt, and restored in finally even
            // if the switch throws.
            Ui.Answer = answer;
            try
            {
                // Changing tabs is what raises the save question.
                Ui.Run(() => Ui.Get<TabControl>(form, "tabMenu").SelectedTab = Ui.Get<TabPage>(form, "tabPageAbout"));
            }
            finally
            {
                Ui.Answer = DialogResult.OK;
            }
        }

        /// <summary>A new main window showing the page given (buttons on hidden pages cannot be clicked).</summary>
        static Form1 OnPage(string page)
        {
            Form1 form = Ui.NewForm();
            Ui.Run(() => Ui.Get<TabControl>(form, "tabMenu").SelectedTab = Ui.Get<TabPage>(form, page));
            // Cleared after the page switch, so messages the switch raises are not counted.
            lock (Ui.Messages) Ui.Messages.Clear();
            return form;
        }

        [Fact]
        public void SettingsSavedOnLeavingThePageSurviveARestart()
        {
            Form1 form = OnPage("tabPageSetting");
            string csv = Path.Combine(Dir, "csv"), audit = Path.Combine(Dir, "audit") + Path.DirectorySeparatorChar;
            Ui.Run(() =>
            {
                Ui.Get<TextBox>(form, "txtApplicationId1").Text = "app-8";
                Ui.Get<CheckBox>(form, "cbShowStartup").Checked = true;
                Ui.Get<TextBox>(form, "tbCsvDir").Text = csv;
                Ui.Get<TextBox>(form, "tbAuditPath1").Text = audit;
                Ui.Get<CheckBox>(form, "cbAuditZip1").Checked = true;
            });
            // Yes saves; the two messages are the question and its confirmation.
            Leave(form, DialogResult.Yes);
            Assert.Equal(new[] { "Do you want to save your current settings?", "Saved successfully!" }, Ui.Messages);
            Ui.Run(() =>
            {
                // The folders stay on the page, and the CSV dialog and the audit page use them.
                Assert.Equal(csv, Ui.Get<TextBox>(form, "tbCsvDir").Text);
                // The CSV folder also becomes the export dialog's starting folder.
                Assert.Equal(csv, Ui.Get<SaveFileDialog>(form, "saveExportTable").InitialDirectory);
                Assert.Equal(audit, Ui.Get<TextBox>(form, "tbAuditPath").Text);
                Assert.True(Ui.Get<CheckBox>(form, "cbAuditZip").Checked);
                form.Close();
                // A restart reads the saved values back.
                Settings.Default.ShowStartup = false;
                Settings.Default.Reload();
                Assert.Equal("app-8", Settings.Default.ApplicationID);
                Assert.True(Settings.Default.ShowStartup);
                Assert.Equal(csv, Settings.Default.ExportcsvPath);
                Assert.Equal(audit, Settings.Default.ExportAuditPath);
                Assert.True(Settings.Default.ZipAuditCheck);
                // Reset returns the saved settings to their defaults for later tests.
                Settings.Default.Reset();
            });
        }

        [Fact]
        public void LeavingTheSettingsPageCancelStaysNoReloadsAndUnchangedAsksNothing()
        {
            Form1 form = OnPage("tabPageSetting");
            TabControl tabs = Ui.Get<TabControl>(form, "tabMenu");
            CheckBox record = Ui.Get<CheckBox>(form, "cbAllowRecordUsage");
            Ui.Run(() => record.Checked = true);
            // Cancel keeps the settings page, and the checked box is already in Settings.Default
            // though unsaved.
            Leave(form, DialogResult.Cancel);
            Ui.Run(() =>
            {
                Assert.Equal("tabPageSetting", tabs.SelectedTab.Name);
                Assert.True(Settings.Default.AllowRecordLog);
            });
            // No leaves the page and reloads the settings, undoing both the setting and the box.
            Leave(form, DialogResult.No);
            Ui.Run(() =>
            {
                Assert.Equal("tabPageAbout", tabs.SelectedTab.Name);
                Assert.False(Settings.Default.AllowRecordLog);
                Assert.False(record.Checked);
                tabs.SelectedTab = Ui.Get<TabPage>(form, "tabPageSetting");
            });
            // Unchanged settings leave without a question even though Cancel is set, so only the
            // two earlier prompts were shown.
            Leave(form, DialogResult.Cancel);
            Ui.Run(() => Assert.Equal("tabPageAbout", tabs.SelectedTab.Name));
            Assert.Equal(2, Ui.Messages.Count);
            Ui.Run(() => form.Close());
        }

        [Fact]
        public void TheWebsiteLinkOpensWithoutEndingTheProgram()
        {
            Form1 form = OnPage("tabPageAbout");
            // Calls the link handler by name with a null sender and null arguments; the test
            // passes if the call returns and the form can still be closed.
            Ui.Run(() => Ui.Call(form, "linkLabel1_LinkClicked", null, null));
            Ui.Run(() => form.Close());
        }

        [Fact]
        public void CheckForUpdatesOffersANewerVersionAndKnowsTheSameOne()
        {
            string manifest = Write("PBIH_Update.xml", Manifest("1.0.0.1"));
            using (var update = new StandIn("update.py", "--manifest", manifest))
            {
                Settings.Default["UpdateAddress"] = "http://127.0.0.1:" + update.Port + "/power-bi-helper/update/";
                Form1 form = OnPage("tabPageAbout");
                // No declines the newer version offered.
                Ui.Answer = DialogResult.No;
                try
                {
                    Ui.Click(form, "btnUpdate");
                }
                finally
                {
                    Ui.Answer = DialogResult.OK;
                }
                // Same version as the program, for the up-to-date case.
                File.WriteAllText(manifest, Manifest("1.0.0.0"));
                Ui.Click(form, "btnUpdate");
                Assert.StartsWith("Version 1.0.0.1 is available; this is version 1.0.0.0.", Ui.Messages[0]);
                Assert.Equal("The program is up to date (version 1.0.0.0).", Ui.Messages[1]);
                Ui.Run(() => form.Close());
            }
        }

        [Fact]
        public void VersionsCompareByNumberAndBadManifestsOrAddressesGetAMessage()
        {
            // Compared as Version numbers, so 10 beats 9 in the last part, which text order would
            // not give; equal versions are not newer.
            Assert.True(PBIH_Update.IsNewer(new Version("1.0.0.10"), new Version("1.0.0.9")));
            Assert.False(PBIH_Update.IsNewer(new Version("1.0.0.9"), new Version("1.0.0.10")));
            Assert.False(PBIH_Update.IsNewer(new Version("1.0.0.0"), new Version("1.0.0.0")));

            string manifest = Write("Bad.xml", "");
            using (var update = new StandIn("update.py", "--manifest", manifest))
            {
                string served = "http://127.0.0.1:" + update.Port + "/PBIH_Update.xml";
                // Not XML, no download address, a version that is not a number, and a file URL as
                // the download address.
                string[] bad = { "not xml", "<PBIH_Update><Version>1.2</Version></PBIH_Update>", Manifest("one"), Manifest("9.0.0.0", "file:///bin/sh") };
                lock (Ui.Messages) Ui.Messages.Clear();
                foreach (string text in bad)
                {
                    File.WriteAllText(manifest, text);
                    Ui.Run(() => PBIH_Update.UpdateStart(served));
                }
                // A path the server lacks, then a port nothing listens on.
                Ui.Run(() => PBIH_Update.UpdateStart("http://127.0.0.1:" + update.Port + "/missing"));
                Ui.Run(() => PBIH_Update.UpdateStart("http://127.0.0.1:1/PBIH_Update.xml"));
                // Each of the six failures gives exactly one message naming the local address.
                Assert.Equal(6, Ui.Messages.Count);
                Assert.All(Ui.Messages, m => Assert.StartsWith("The update information could not be read from http://127.0.0.1:", m));
            }
        }

        [Fact]
        public void AnEnquiryWithItsAttachmentReachesTheMailServer()
        {
            string cert = Path.Combine(Dir, "cert"), mail = Path.Combine(Dir, "mail");
            Directory.CreateDirectory(mail);
            // Mails from an earlier run would break the Single lookup below.
            foreach (string old in Directory.GetFiles(mail)) File.Delete(old);
            // Runs the smtp-cert script through bash to make the certificate and key the mail
            // server uses.
            Process.Start(new ProcessStartInfo("bash", "\"" + Path.Combine(StandIn.Stubs, "smtp-cert") + "\" \"" + cert + "\"") { UseShellExecute = false }).WaitForExit();
            string attachment = Write("notes.txt", "Attached notes for the enquiry.");
            using (var smtp = new StandIn("smtp.py", "--dir", mail, "--cert", Path.Combine(cert, "cert.pem"), "--key", Path.Combine(cert, "key.pem")))
            {
                Settings.Default["SmtpHost"] = "localhost";
                // The enquiry goes to the local SMTP server through these two settings.
                Settings.Default["SmtpPort"] = smtp.Port;
                Form1 form = OnPage("tabPageAbout");
                Ui.Run(() =>
                {
                    Ui.Get<TextBox>(form, "tbAboutMessage").Text = "How do I export the model?";
                    Ui.Get<CheckBox>(form, "cbEnquiry").Checked = true;
                    Ui.Get<TextBox>(form, "tbAboutEmail").Text = "asker@example.com";
                    Ui.Get<TextBox>(form, "tbEnquiryAttach").Text = attachment;
                });
                Ui.Click(form, "btnSendEnquiry");
                // The send runs in the background; the wait ends once its result message appears.
                Assert.True(Ui.WaitUntil(() => Ui.Messages.Count > 0));
                Assert.Equal("Message sent successfully.", Ui.Messages[0]);
                string eml = File.ReadAllText(Directory.GetFiles(mail, "*.eml").Single());
                Assert.Contains("Subject: Enquiry", eml);
                Assert.Contains("Sender: asker@example.com", eml);
                Assert.Contains("name=notes.txt", eml);
                // The attachment's bytes appear base64-encoded in the mail.
                Assert.Contains(Convert.ToBase64String(File.ReadAllBytes(attachment)), eml);
                // The form stays open: enquiryPause re-enables its send button a minute later.
            }
        }

        [Fact]
        public void FeedbackMistakesAreAnsweredWithTheCodesMessages()
        {
            // Nothing listens on port 1, so a message that got past the checks would fail to send.
            Settings.Default["SmtpHost"] = "127.0.0.1";
            Settings.Default["SmtpPort"] = 1;
            string big = Path.Combine(Dir, "big.bin");
            Directory.CreateDirectory(Dir);
            // An 11 MiB file, over the 10 MB limit the size check enforces.
            using (var f = File.Create(big)) f.SetLength(11L * 1024 * 1024);
            Form1 form = OnPage("tabPageAbout");
            // No answers any prompt the sends raise.
            Ui.Answer = DialogResult.No;
            try
            {
                Action<string, bool, string, string> send = (message, enquiry, email, file) =>
                {
                    Ui.Run(() =>
                    {
                        Ui.Get<TextBox>(form, "tbAboutMessage").Text = message;
                        Ui.Get<CheckBox>(form, "cbEnquiry").Checked = enquiry;
                        Ui.Get<TextBox>(form, "tbAboutEmail").Text = email;
                        Ui.Get<TextBox>(form, "tbEnquiryAttach").Text = file;
                    });
                    Ui.Click(form, "btnSendEnquiry");
                };
                // A message of only spaces and line breaks counts as empty.
                send(" \r\n ", true, "asker@example.com", "");
                send("Hello", true, "", "");
                send("Hello", true, "not an address", "");
                // An address whose domain has no dot is refused like an empty one.
                send("Hello", true, "asker@localhost", "");
                send("Hello", true, "asker@example.com", big);
                send("Hello", true, "asker@example.com", Path.Combine(Dir, "missing.txt"));
            }
            finally
            {
                Ui.Answer = DialogResult.OK;
            }
            Assert.Equal(new[]
            {
                "Please enter your message in the textbox provided.",
                "Please enter a valid email.", "Please enter a valid email.", "Please enter a valid email.",
                "Size larger than 10MB. Choose another file.",
                "File not found. Please double check the location of the file."
            }, Ui.Messages);
            // After the refusals the send button is still enabled.
            Ui.Run(() => Assert.True(Ui.Get<Button>(form, "btnSendEnquiry").Enabled));
            Ui.Run(() => form.Close());
        }

        [Fact]
        public void UsageHandlersAreAttachedOnlyWhileRecordingIsAllowed()
        {
            // Builds a form with recording allowed or not, counts the handlers on the tab change
            // event and on the update button's Click, then turns recording off again for later
            // tests.
            Func<bool, int[]> handlers = allow => Ui.Run(() =>
            {
                Settings.Default.ShowStartup = false;
                Settings.Default.AllowRecordLog = allow;
                var form = new Form1();
                int[] counts = { Handlers(Ui.Get<TabControl>(form, "tabMenu"), typeof(TabControl), "SelectedIndexChangedEvent"),
                                 Handlers(Ui.Get<Button>(form, "btnUpdate"), typeof(Control), "ClickEvent") };
                form.Dispose();
                Settings.Default.AllowRecordLog = false;
                return counts;
            });
            // Recording adds one handler to each: none to one on the tab control, one to two on
            // the button.
            Assert.Equal(new[] { 0, 1 }, handlers(false));
            Assert.Equal(new[] { 1, 2 }, handlers(true));
        }

        /// <summary>How many handlers the control's event (Mono's key field named) holds.</summary>
        static int Handlers(Control control, Type owner, string key)
        {
            // Reads Component's non-public Events list by reflection.
            var events = (System.ComponentModel.EventHandlerList)typeof(System.ComponentModel.Component)
                .GetProperty("Events", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control);
            // Event keys are static non-public fields of the owner type, looked up by the name
            // Mono gives them.
            Delegate d = events[owner.GetField(key, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)];
            // No delegate means no handler is attached.
            return d == null ? 0 : d.GetInvocationList().Length;
        }
    }
}
