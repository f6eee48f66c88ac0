/*
 * Loads a .pbix report into the visualisation and comparison tabs, and builds the HTML styling and
 * script for exported documentation. Opening a file copies it to a temp folder and unzips it. It
 * then reads the Report/Layout JSON, redefines the shared data tables and resets their grids, and
 * fills the content tree plus the pages, visuals, bookmarks and report-level measure tables from
 * that JSON, with copies kept as first-file snapshots. Comparing a second file uses its own temp
 * folder and second-file tables, rebuilds both trees and colours their nodes position by position.
 * The constructor sizes the split panes, hooks usage-recording handlers when that setting is on,
 * and sets the default documentation fonts and colours that GenerateStyleString later reads.
 */
using Data_Layer;
using Microsoft.AnalysisServices;
using Microsoft.AnalysisServices.Tabular;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Microsoft.Rest;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Power_BI_Helper_Application.Properties;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace Power_BI_Helper_Application
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Replaces the current-user box's text with the given value; nothing else on the form
        /// changes.
        /// </summary>
        public void SetCurrentUser(string user)
        {
            txtCurrentUser.Text = user;
        }

        private bool Loading = false;


        /// <summary>
        /// Sign-in settings kept as fields: the redirect, authority and resource addresses are
        /// fixed, while ApiUri is read from application settings when the form is created, before
        /// the constructor body runs.
        /// </summary>
        private string RedirectUri = "https://login.live.com/oauth20_desktop.srf";
        private string AuthorityUri = "https://login.microsoftonline.com/common/";
        private string ResourceUri = "https://analysis.windows.net/powerbi/api";
        private string ApiUri = Settings.Default.ApiUri;
        /// <summary>
        /// When ShowStartup is set, the start-up form runs in its own message loop first and the
        /// constructor waits until that form is closed; only then are this form's controls created.
        /// </summary>
        public Form1()
        {
            if (Settings.Default.ShowStartup)
            {
                Application.Run(new StartUp());
            }
            InitializeComponent();
            textBox1.Text = GenerateAbout();
            // Each pane starts at a fraction of its container. Most get a half, so a
            // 1000-pixel-wide container puts the splitter at 500; splitContainer9 gets a fifth
            // (200), splitContainer17 a third, and splitContainer13 and 14 are split by height.
            splitContainer1.SplitterDistance = splitContainer1.Width / 2;
            splitContainer2.SplitterDistance = splitContainer2.Width / 2;
            splitContainer3.SplitterDistance = splitContainer3.Width / 2;
            splitContainer4.SplitterDistance = splitContainer4.Width / 2;
            splitContainer5.SplitterDistance = splitContainer5.Width / 2;
            splitContainer6.SplitterDistance = splitContainer6.Width / 2;
            splitContainer7.SplitterDistance = splitContainer7.Width / 2;
            splitContainer9.SplitterDistance = splitContainer9.Width / 5;
            splitContainer10.SplitterDistance = splitContainer10.Width / 2;
            splitContainer11.SplitterDistance = splitContainer11.Width / 2;
            splitContainer12.SplitterDistance = splitContainer12.Width / 2;
            splitContainer13.SplitterDistance = splitContainer13.Height / 2;
            splitContainer14.SplitterDistance = splitContainer14.Height / 2;
            splitContainer15.SplitterDistance = splitContainer15.Width / 2;
            splitContainer16.SplitterDistance = splitContainer16.Width / 2;
            splitContainer17.SplitterDistance = splitContainer17.Width / 3;
            splitContainer18.SplitterDistance = splitContainer18.Width / 2;
            // Handlers are hooked after InitializeComponent because the controls they attach to
            // must exist first.
            AddEventsForAuditRecord();
            InitializeDocumentationSetting();
        }

        /// <summary>
        /// Sets the defaults that GenerateStyleString reads: black text on white for both heading
        /// and table styles, with headings bold and table text plain.
        /// </summary>
        private void InitializeDocumentationSetting()
        {
            cbHeadFamily.SelectedIndex = cbTableFamily.SelectedIndex = 0;
            btnHeadColor.BackColor = btnTableColor.BackColor = Color.Black;
            btnHeadBgColor.BackColor = btnTableBgColor.BackColor = Color.White;
            // The sizes are chosen by position in the combo boxes' item lists, so reordering those
            // lists changes the default; an index past the end throws.
            cbHeadSize.SelectedIndex = 23;
            cbTableSize.SelectedIndex = 15;
            cbHeadItalic.Checked = cbTableItalic.Checked = cbTableBold.Checked = false;
            cbHeadBold.Checked = true;
        }

        /// <summary>
        /// Subscribes extra handlers that report tab changes and control actions to UsageRecorder;
        /// if AllowRecordLog is off when this runs, nothing is hooked. These handlers run alongside
        /// the controls' own Click handlers.
        /// </summary>
        private void AddEventsForAuditRecord()
        {
            if (Settings.Default.AllowRecordLog)
            {
                // The version is set before any handler is hooked, so it is in place before the
                // first action can be recorded.
                UsageRecorder.version = this.ProductVersion;

                // Maps each known tab page to its own action; a tab not listed here records
                // nothing.
                tabMenu.SelectedIndexChanged += (o, e) =>
                {
                    if (tabMenu.SelectedTab == tabPageModel)
                    {
                        UsageRecorder.RecordAction(ActionType.TabModelAnalysis);
                    }
                    else if (tabMenu.SelectedTab == tabPageConfigure)
                    {
                        UsageRecorder.RecordAction(ActionType.TabVisualization);
                    }
                    else if (tabMenu.SelectedTab == tabPageSearch)
                    {
                        UsageRecorder.RecordAction(ActionType.TabSearch);
                    }
                    else if (tabMenu.SelectedTab == tabPageM)
                    {
                        UsageRecorder.RecordAction(ActionType.TabMScript);
                    }
                    else if (tabMenu.SelectedTab == tabPageTree)
                    {
                        UsageRecorder.RecordAction(ActionType.TabVisTree);
                    }
                    else if (tabMenu.SelectedTab == tabPageFurtherAnalysis)
                    {
                        UsageRecorder.RecordAction(ActionType.TabModellingAdvise);
                    }
                    else if (tabMenu.SelectedTab == tabPageDMV)
                    {
                        UsageRecorder.RecordAction(ActionType.TabDMV);
                    }
                    else if (tabMenu.SelectedTab == tabPageService)
                    {
                        UsageRecorder.RecordAction(ActionType.TabService);
                    }
                    else if (tabMenu.SelectedTab == tabPageCompare)
                    {
                        UsageRecorder.RecordAction(ActionType.TabCompare);
                    }
                    else if (tabMenu.SelectedTab == tabPageSetting)
                    {
                        UsageRecorder.RecordAction(ActionType.TabSetting);
                    }
                    else if (tabMenu.SelectedTab == tabPageAbout)
                    {
                        UsageRecorder.RecordAction(ActionType.TabAbout);
                    }
                };

                btnModel.Click += (o, e) => { UsageRecorder.RecordAction(ActionType.ConnectModel); };
                // Three export buttons share the ExportDocs action, so the records do not tell
                // them apart.
                btnExportToDocument.Click += (o, e) => { UsageRecorder.RecordAction(ActionType.ExportDocs); };
                btnExport.Click += (o, e) => { UsageRecorder.RecordAction(ActionType.ExportDocs); };
                btnServiceExport.Click += (o, e) => { UsageRecorder.RecordAction(ActionType.ExportDocs); };
                btnMAExportMeta.Click += (o, e) => { UsageRecorder.RecordAction(ActionType.ExportMDModelAnalysis); };
                btnExportMetadata.Click += (o, e) => { UsageRecorder.RecordAction(ActionType.ExportMDVis); };
                btnServiceExportMeta.Click += (o, e) => { UsageRecorder.RecordAction(ActionType.ExportMDService); };
                miDeleteColumn.Click += (o, e) => { UsageRecorder.RecordAction(ActionType.DeleteFields); };
                miHideColumn.Click += (o, e) => { UsageRecorder.RecordAction(ActionType.HideFields); };
                btnChangeUser.Click += (o, e) => { UsageRecorder.RecordAction(ActionType.Login); };
                btnConnectService.Click += (o, e) => { UsageRecorder.RecordAction(ActionType.ScanService); };
                btnPublish.Click += (o, e) => { UsageRecorder.RecordAction(ActionType.Publish); };
                btnCopyWS.Click += (o, e) => { UsageRecorder.RecordAction(ActionType.CopyWS); };
                btnOpenPBIX.Click += (o, e) => { UsageRecorder.RecordAction(ActionType.SelectPBIXVis); };
                btnPBIXToCompare.Click += (o, e) => { UsageRecorder.RecordAction(ActionType.ComparePBIX); };
                btnUpdate.Click += (o, e) => { UsageRecorder.RecordAction(ActionType.Update); };
                btnExportDMV.Click += (o, e) => { UsageRecorder.RecordAction(ActionType.ExportDMVResult); };
                btnExportTable.Click += (o, e) => { UsageRecorder.RecordAction(ActionType.ExportTables); };
                btnSaveMScript.Click += (o, e) => { UsageRecorder.RecordAction(ActionType.ExportMScript); };
                btnCopyMScript.Click += (o, e) => { UsageRecorder.RecordAction(ActionType.CopyMScript); };
                // Records the Name cell of the first selected row whenever the DMV selection
                // changes; a change that leaves no row selected records nothing.
                dgvDMVs.SelectionChanged += (o, e) => { if (dgvDMVs.SelectedRows.Count > 0) UsageRecorder.RecordDMVSelected(dgvDMVs.SelectedRows[0].Cells["Name"].Value.ToString()); };
            }
        }

        /// <summary>
        /// Writes the red, green and blue bytes as two upper-case hex digits each and drops alpha.
        /// Example: R=255, G=128, B=0 gives #FF8000.
        /// </summary>
        private string ColorToHex(Color c)
        {
            return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }
        /// <summary>
        /// Builds one style block from the documentation controls: body and headings get the
        /// heading settings, and tables and pre blocks get the table settings. The tree-view rules
        /// go in before the closing tag. With no size or family selected, SelectedItem?.ToString()
        /// gives null and the declaration is written with an empty value, such as 'font-size: ;'.
        /// </summary>
        private string GenerateStyleString()
        {
            string head_color = "color: " + ColorToHex(btnHeadColor.BackColor) + ";\r\n";
            string head_bg_color = "background-color: " + ColorToHex(btnHeadBgColor.BackColor) + ";\r\n";
            string head_font_size = "font-size: " + cbHeadSize.SelectedItem?.ToString() + ";\r\n";
            string head_font_family = "font-family: " + cbHeadFamily.SelectedItem?.ToString() + ";\r\n";
            string head_bold = (cbHeadBold.Checked) ? "font-weight: bold;\r\n" : "font-weight: normal;\r\n";
            string head_italic = (cbHeadItalic.Checked) ? "font-style: italic;\r\n" : "font-style: normal;\r\n";

            string table_color = "color: " + ColorToHex(btnTableColor.BackColor) + ";\r\n";
            string table_bg_color = "background-color: " + ColorToHex(btnTableBgColor.BackColor) + ";\r\n";
            string table_font_size = "font-size: " + cbTableSize.SelectedItem?.ToString() + ";\r\n";
            string table_font_family = "font-family: " + cbTableFamily.SelectedItem?.ToString() + ";\r\n";
            string table_bold = (cbTableBold.Checked) ? "font-weight: bold;\r\n" : "font-weight: normal;\r\n";
            string table_italic = (cbTableItalic.Checked) ? "font-style: italic;\r\n" : "font-style: normal;\r\n";

            string styleString = "<style>";
            styleString += "body {\r\n" + head_color + head_bg_color + head_font_size + head_font_family + head_bold + head_italic + "}\r\n";
            styleString += "h1, h2, h3, h4, h5, h6 {\r\n" + head_color + head_bg_color + head_font_size + head_font_family + head_bold + head_italic + "}\r\n";
            styleString += "table, pre {\r\n" + table_color + table_bg_color + table_font_size + table_font_family + table_bold + table_italic + "}\r\n";
            styleString += GenerateTreeViewStyling();
            styleString += "</style>";
            return styleString;
        }

        /// <summary>
        /// CSS for the collapsible lists that GenerateTreeViewScript drives. Elements with class
        /// nested stay hidden until the script adds active. Caret and dropDownCaret items get a
        /// marker before their text and a pointer cursor, and the dropDownCaret marker floats
        /// right. Quotes are doubled because this is a verbatim string.
        /// </summary>
        private string GenerateTreeViewStyling()
        {
            return @"
ul, #myUL {
  list-style-type: none;
}

#myUL {
  margin: 0;
  padding: 0;
}

.caret, .dropDownCaret {
  cursor: pointer;
}

.caret::before {
	content: ""\25B6"";
	color: black;
	display: inline-block;
	margin-right: 6px;
}

.dropDownCaret::before {
	content: ""\25BC"";
	color: black;
	display: inline-block;
	margin-right: 6px;
	float: right;
}


.nested {
  display: none;
}

.active {
  display: block;
}
";
        }
        /// <summary>
        /// A caret click toggles active on the first nested list under the clicked element's
        /// parent, opening or closing one level. A dropDownCaret click ignores clicks that bubble
        /// up from inner elements, then checks that first nested list: if it is open, every nested
        /// list inside the clicked element is closed, otherwise every one is opened. Listeners
        /// attach only to elements present when the script runs, so it must come after the list
        /// markup.
        /// </summary>
        private string GenerateTreeViewScript()
        {
            return @"<script>
	var toggler = document.getElementsByClassName(""caret"");
	for (var i = 0; i < toggler.length; i++){
		toggler[i].addEventListener(""click"", function() {
			this.parentElement.querySelector("".nested"").classList.toggle(""active"");
		});
	}
		
	var togglerAll = document.getElementsByClassName(""dropDownCaret"");
	for (var j=0; j<togglerAll.length; j++){
		togglerAll[j].addEventListener(""click"", function(event){
			if (event.currentTarget != event.target) return;
			if(this.parentElement.querySelector("".nested"").classList.contains(""active"")){
				this.querySelectorAll("".nested"").forEach(function(currentValue, currentIndex, listObj) {
					if(currentValue.classList.contains(""active"")){
						currentValue.classList.remove(""active"");
					}
				});
			}
			else{
				this.querySelectorAll("".nested"").forEach(function(currentValue, currentIndex, listObj) {
					if(!currentValue.classList.contains(""active"")){
						currentValue.classList.add(""active"");
					}
				});
			}
		});
	}
</script>";
        }

        /// <summary>
        /// Assembles the About text line by line with CRLF breaks for the multi-line box.
        /// CurrentVersion is a format string whose placeholder receives the entry assembly's
        /// version; the other lines come from resources.
        /// </summary>
        private string GenerateAbout()
        {
            string about = "Power BI Helper\r\n";
            about += String.Format(Resources.CurrentVersion, System.Reflection.Assembly.GetEntryAssembly().GetName().Version) + "\r\n";
            about += Resources.VersionCreatedOn + "\r\n";
            about += "\r\n";
            about += "Suitable for Power BI version: " + Resources.PowerBIVersion + "\r\n";
            about += Resources.PowerBIVersionCreatedOn + "\r\n";
            about += "\r\n";
            about += "Developed by; PELNELIO \r\n";
            about += "http://pelnelio.com \r\n";
            about += "\r\n";
            about += "License: " + Resources.License + "\r\n";
            return about;
        }

        /// <summary>
        /// Hands off to OpenPBIX, which shows the dialog and handles errors.
        /// </summary>
        private void btnOpenPBIX_Click(object sender, EventArgs e)
        {
            OpenPBIX();
        }

        /// <summary>
        /// Prepares a fresh temp folder for one report and unpacks it there: pbihelper for the main
        /// file and pbihelper2 for the compared one, so a comparison never overwrites the main
        /// report's extracted parts. An earlier folder is deleted first because ExtractToDirectory
        /// throws when a file it would write already exists. The .pbix is copied in and unzipped in
        /// place, so the copy sits next to its parts.
        /// </summary>
        private void ExtractPBIXZip(FileInfo finf, bool compare)
        {
            string tempPath = "";
            if (compare)
            {
                tempPath = System.IO.Path.GetTempPath() + "\\pbihelper2\\";
            }
            else
            {
                tempPath = System.IO.Path.GetTempPath() + "\\pbihelper\\";
            }

            if (Directory.Exists(tempPath))
            {
                Directory.Delete(tempPath, true);
            }
            Directory.CreateDirectory(tempPath);

            string newPBIXFile = tempPath + finf.Name;
            File.Copy(finf.FullName, newPBIXFile);
            System.IO.Compression.ZipFile.ExtractToDirectory(newPBIXFile, tempPath);

            // DataMashup holds the queries' package: a zip after 4 bytes of version and 4 bytes
            // of its length; it is unpacked into DataMashup~ for the M script.
            if (File.Exists(tempPath + "DataMashup"))
            {
                // The package starts at offset 8 and its length is the 32-bit value at offset 4,
                // read in the machine's byte order. A file shorter than 8 bytes, or a length
                // running past the end, throws, and the exception reaches the caller.
                byte[] mashup = File.ReadAllBytes(tempPath + "DataMashup");
                using (ZipArchive package = new ZipArchive(new MemoryStream(mashup, 8, BitConverter.ToInt32(mashup, 4))))
                {
                    package.ExtractToDirectory(tempPath + "DataMashup~");
                }
            }
        }


        /// <summary>
        /// Reads the layout that ExtractPBIXZip put in pbihelper, so that call must come first. It
        /// then rebuilds every report table and grid and fills them from the JSON. Any exception is
        /// logged and shown to the user, and the tabs and menu items below keep their earlier
        /// enabled state.
        /// </summary>
        private void ExtractPBIX(FileInfo finf)
            {
                try
                {
                    lblPBIXFileName.Text = finf.Name;
                    lblPBIXFilePath.Text = finf.FullName;
                    lblFileNameCopy.Text = lblPBIXFileName.Text;
                    lblFilePathCopy.Text = lblPBIXFilePath.Text;

                    string tempPath = System.IO.Path.GetTempPath() + "\\pbihelper";
                    // Layout is read as UTF-16 text, and any NUL characters left after decoding
                    // are stripped before parsing.
                    fileText = System.IO.File.ReadAllText(tempPath + "\\Report\\Layout", System.Text.Encoding.Unicode);
                    fileText = fileText.Replace("\0", "");
                    // loadprocess stays true only while the tables and grids are rebuilt; an
                    // exception before the reset below is shown and sets it back in the catch.
                    loadprocess = true;
                    // Each shared table is redefined and its grid reset, pair by pair, before
                    // ProcessJson adds rows.
                    Table_Functions.DefineUsedColumnTable();
                    ResetUsedColumnGridView();
                    Table_Functions.DefineNotUsedColumnTable();
                    ResetNotUsedColumnGridView();
                    Table_Functions.DefineUsedTablesTable();
                    ResetUsedTableGridView();
                    Table_Functions.DefineNotUsedTablesTable();
                    ResetNotUsedTableGridView();
                    Table_Functions.DefinePagesTable(ref Shared_Objects.dtPages);
                    ResetPagesGridView();
                    Table_Functions.DefineVisualsTable(ref Shared_Objects.dtVisuals);
                    ResetVisualsGridView();
                    Table_Functions.DefineBookmarksTable(ref Shared_Objects.dtBookmarks);
                    ResetBookmarksGridView();
                    Table_Functions.DefineRLMeasuresTable(ref Shared_Objects.dtReportLevelMeasures);
                    ResetRLMeasuresGridView();
                    ProcessJson(fileText);
                    BeautifyM();
                    loadprocess = false;
                    // The search, M script, tree and compare tabs become available only after
                    // every step above has finished without an exception.
                    tabMenu.TabPages["tabPageSearch"].Enabled = true;
                    tabMenu.TabPages["tabPageM"].Enabled = true;
                    tabMenu.TabPages["tabPageTree"].Enabled = true;
                    tabMenu.TabPages["tabPageCompare"].Enabled = true;
                    btnExport.Enabled = btnExportMetadata.Enabled = btnDocExport.Enabled = true;
                    groupBox1.Enabled = true;
                    rbCanBeHidden.Checked = true;
                    // Hiding columns is offered only when the connection label is not 'Live
                    // Connection'; deleting stays off in both cases.
                    if (lblConnectionMode.Text != "Live Connection")
                    {
                        miHideColumn.Enabled = true;
                        miDeleteColumn.Enabled= false;
                    }
                    else
                    {
                        miHideColumn.Enabled = miDeleteColumn.Enabled = false;
                    }
                }
                catch (Exception ex)
                {
                    loadprocess = false;
                    Log.LogError(ex.Message, "ExtractPBIX");
                    MessageBox.Show("The report could not be read: " + ex.Message);
                }

            }

        /// <summary>
        /// Asks for a file and loads it in two steps, unzip and then read. A name whose extension
        /// is not .pbix in any letter case is refused with a message. Exceptions from the dialog or
        /// the unzip are logged but not shown.
        /// </summary>
        private void OpenPBIX()
        {
            if (Shared_Objects.LogVerbose) Log.LogError("Opening Power BI File", "Visualization");
            try
            {
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    FileInfo finf = new FileInfo(openFileDialog1.FileName);
                    if (finf.Extension.ToLower() == ".pbix")
                    {
                        ExtractPBIXZip(finf, false);
                        ExtractPBIX(finf);
                    }
                    else
                    {
                        MessageBox.Show("Select a PBIX File!");
                    }
                }

            }
            catch (Exception ex)
            {
                Log.LogError(ex.Message, "OpenPBIX");
            }
        }

        /// <summary>
        /// Same flow as OpenPBIX for the second report, with its own dialog; ProcessComparePBIX
        /// does the unzip and the reading. Failures are logged without a message.
        /// </summary>
        private void ComparePBIX()
        {
            try
            {
                if (ofdCompare.ShowDialog() == DialogResult.OK)
                {
                    FileInfo finf = new FileInfo(ofdCompare.FileName);
                    if (finf.Extension.ToLower() == ".pbix")
                    {
                        ProcessComparePBIX(finf);
                    }
                    else
                    {
                        MessageBox.Show("Compare a PBIX File!");
                    }
                }

            }
            catch (Exception ex)
            {
                Log.LogError(ex.Message, "Compare PBIX");
            }
        }

        /// <summary>
        /// Fills the comparison side: unzips into pbihelper2, reads its layout the same way as the
        /// main file, resets the three second-file tables and grids, builds tvw2ndFile and then
        /// colours both trees. It has no catch of its own, so errors go up to ComparePBIX and are
        /// logged there. It also overwrites the fileText field, which held the main report's layout
        /// text.
        /// </summary>
        private void ProcessComparePBIX(FileInfo finf)
        {
            lblFileNameCompare.Text = finf.Name;
            lblFilePathCompare.Text = finf.FullName;

            ExtractPBIXZip(finf, true);
            //Extract the Json file
            string tempPath = System.IO.Path.GetTempPath() + "\\pbihelper2\\";
            fileText = System.IO.File.ReadAllText(tempPath + "\\Report\\Layout", System.Text.Encoding.Unicode);
            fileText = fileText.Replace("\0", "");

            Table_Functions.DefinePagesTable(ref Shared_Objects.dtPages2ndFile);
            Reset2ndPagesGridView();
            Table_Functions.DefineVisualsTable(ref Shared_Objects.dtVisuals2ndFile);
            Reset2ndVisualsGridView();
            Table_Functions.DefineBookmarksTable(ref Shared_Objects.dtBookmarks2ndFile);
            Reset2ndBookmarksGridView();

            ProcessJsonToCompare(fileText);
            // Colouring depends on both trees having been built first: tvw1stFile copied afresh
            // from tvwContent, so no colour of an earlier comparison stays, and tvw2ndFile by
            // ProcessJsonToCompare just above.
            Tree.CloneTree(tvwContent, tvw1stFile);
            CompareTreeNodes(tvw1stFile, tvw2ndFile);
        }

        /// <summary>
        /// Pairs root nodes by position up to the shorter count; root nodes beyond that stay
        /// uncoloured.
        /// </summary>
        private void CompareTreeNodes(System.Windows.Forms.TreeView tv1, System.Windows.Forms.TreeView tv2)
        {
            int commonCount = Math.Min(tv1.Nodes.Count, tv2.Nodes.Count);
            for (int i = 0; i < commonCount; i++)
            {
                CompareRecursiveTree(tv1.Nodes[i], tv2.Nodes[i]);
            }
        }

        private void CompareLayoutTree(System.Windows.Forms.TreeView tv1, System.Windows.Forms.TreeView tv2)
        {
            TreeNode tn1 = tv1.Nodes[0];
            TreeNode tn2 = tv2.Nodes[0];
            List<string> tnNames = new List<string>();

            foreach (TreeNode tn in tn1.Nodes)
                tnNames.Add(tn.Text);
            foreach (TreeNode tn in tn2.Nodes)
                if (!tnNames.Contains(tn.Text))
                    tnNames.Add(tn.Text);
        }

        /// <summary>
        /// Colours two nodes at the same position and then recurses into their children by index,
        /// not by name. Backgrounds: when the texts are equal, the side with more children gets
        /// light green and the other yellow, and equal counts change nothing. Foregrounds: when the
        /// texts differ ignoring case, the one that sorts first turns red and the other green, so
        /// 'Page1' against 'Page2' makes the first red. Texts that differ only in case get neither
        /// colour.
        /// </summary>
        private void CompareRecursiveTree(TreeNode tn1, TreeNode tn2)
        {
            if (tn1.Text == tn2.Text)
                {
                if (tn1.Nodes.Count > tn2.Nodes.Count)
                    {
                        tn1.BackColor = Color.LightGreen;
                        tn2.BackColor = Color.Yellow;
                    }
                    else if (tn1.Nodes.Count < tn2.Nodes.Count)
                    {
                        tn1.BackColor = Color.Yellow;
                        tn2.BackColor = Color.LightGreen;
                    }
            }

            int textCmp = String.Compare(tn1.Text, tn2.Text, StringComparison.OrdinalIgnoreCase);
            if (textCmp < 0)
            {
                tn1.ForeColor = Color.Red;
                tn2.ForeColor = Color.Green;
            }
            else if (textCmp > 0)
            {
                tn1.ForeColor = Color.Green;
                tn2.ForeColor = Color.Red;
            }

            // Children past the shorter list are painted on the longer side. Example: 5 children
            // against 3 recurses into indexes 0 to 2 and paints indexes 3 and 4 of the first node
            // pale violet red.
            int commonCount = Math.Min(tn1.Nodes.Count, tn2.Nodes.Count);
            int maxCount = Math.Max(tn1.Nodes.Count, tn2.Nodes.Count);
            for (int i = 0; i < commonCount; i++)
            {
                        CompareRecursiveTree(tn1.Nodes[i], tn2.Nodes[i]);
                }
                if (maxCount > commonCount)
                {
                    for (int i = commonCount; i < maxCount; i++)
                    {
                        if (tn1.Nodes.Count > tn2.Nodes.Count)
                        {  
                            tn1.Nodes[i].BackColor = Color.PaleVioletRed;
                    }
                        else if (tn1.Nodes.Count < tn2.Nodes.Count)
                        {
                            tn2.Nodes[i].BackColor = Color.PaleVioletRed;
                        }
                    }
                }
        }

        /// <summary>
        /// Searches tn2's siblings, tn2 included, for a node whose text equals tn1's exactly, and
        /// returns the first match or null. tn2 must have a parent, because a root node's Parent is
        /// null and the loop would throw.
        /// </summary>
        private TreeNode FindComparableNode(TreeNode tn1, TreeNode tn2)
        {
            string tn1Text = tn1.Text;
            foreach (TreeNode tn in tn2.Parent.Nodes)
            {
                if (tn.Text == tn1Text)
                    return tn;
            }
            return null;
        }

        /// <summary>
        /// Builds the second report's tree and its pages, visuals and bookmarks tables from its
        /// layout JSON, as ProcessJson does for the main report, but without the unused-column and
        /// unused-table steps.
        /// </summary>
        private void ProcessJsonToCompare(string fileText)
        {
            try
            {
                var jsonObj = JObject.Parse(fileText);

                tvw2ndFile.Nodes.Clear();
                TreeNode rootNode = Json2Tree(jsonObj);
                rootNode.Text = "Root Object";
                tvw2ndFile.Nodes.Add(rootNode);

                // compare is true, which routes the rows into the second-file tables.
                ScanPBIXJson(jsonObj, ref Shared_Objects.dtPages2ndFile, ref Shared_Objects.dtVisuals2ndFile, ref Shared_Objects.dtBookmarks2ndFile, true);

                try
                {
                    // Measures go into a new local table bound to dgvRLMCompare2, so the main
                    // report's shared measure table is left alone. If config is missing or is not
                    // JSON, or an entity lacks a measures array, the empty catch swallows the
                    // exception and the grid keeps its earlier data.
                    DataTable dt = new DataTable();
                    Table_Functions.DefineRLMeasuresTable(ref dt);
                    // config holds a JSON document stored as a string value, so it has to be
                    // parsed a second time.
                    string config = jsonObj["config"].ToString().Trim('"');
                    JObject jsonConfig = (JObject)JsonConvert.DeserializeObject(config);
                    // Only the first model extension is read; a report with none lists no measures.
                    foreach (JToken entity in jsonConfig.SelectToken("modelExtensions[0].entities") ?? new JArray())
                    {
                        foreach (JToken measure in entity["measures"])
                        {
                            System.Data.DataRow row = dt.NewRow();
                            row["Table Name"] = entity["name"].ToString();
                            row["Measure Name"] = measure["name"].ToString();
                            row["Measure Expression"] = measure["expression"].ToString();
                            dt.Rows.Add(row);
                        }
                    }

                    dgvRLMCompare2.DataSource = dt;
                }
                catch(Exception)
                {

                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex.Message, "ProcessJsonToCompare");
            }
        }




        /// <summary>
        /// Parses the main layout, builds tvwContent and copies it into tvw1stFile, and fills the
        /// pages, visuals and bookmarks tables. It then runs the unused-column and unused-table
        /// steps, loads the report-level measures and snapshots the tables for the comparison tab.
        /// </summary>
        private void ProcessJson(string fileText)
        {
            try
            {
                var jsonObj = JObject.Parse(fileText);

                tvwContent.Nodes.Clear();
                TreeNode rootNode = Json2Tree(jsonObj);
                rootNode.Text = "Root Object";
                tvwContent.Nodes.Add(rootNode);
                //Clone to first file
                Tree.CloneTree(tvwContent, tvw1stFile);

                ScanPBIXJson(jsonObj, ref Shared_Objects.dtPages, ref Shared_Objects.dtVisuals, ref Shared_Objects.dtBookmarks, false);

                // Each analysis step has its own try, so a failure is logged under that step's
                // name and the later steps still run, in this order.
                try
                {
                    Table_Functions.FindNotUsedColumns();
                }
                catch (Exception ex) { Log.LogError(ex.Message, "FindNotUsedColumns"); }

                try
                {
                    // Both calls read the selected model from cmbModelsList. With no selection the
                    // cast gives null, reading Text throws, and only that step is skipped.
                    Table_Functions.AddMeasuresToNotUsedColumns(dtMeasures, port, DBName, txtXmlaEndpoint.Text, ((ComboboxItem)cmbModelsList.SelectedItem).Text.ToString(), chkXMLA.Checked, rbCanBeDeleted);
                }
                catch (Exception ex) { Log.LogError(ex.Message, "Measures used columns"); }

                try
                {
                    Table_Functions.DefineNotUsedColumnInAllTable(port, DBName, txtXmlaEndpoint.Text, ((ComboboxItem)cmbModelsList.SelectedItem).Text.ToString(), chkXMLA.Checked, rbCanBeDeleted);
                }
                catch (Exception ex) { Log.LogError(ex.Message, "DefineNotUsedColumnInAllTable"); }

                try
                {
                    Table_Functions.FindNotUsedTables();
                }
                catch (Exception ex) { Log.LogError(ex.Message, "FindNotUsedTables"); }


                // Selections are cleared so that no page or visual starts out highlighted.
                dgvPages.ClearSelection();
                dgvVisuals.ClearSelection();



                try
                {
                    string config = jsonObj["config"].ToString().Trim('"');
                    JObject jsonConfig = (JObject)JsonConvert.DeserializeObject(config);
                    foreach (JToken entity in jsonConfig.SelectToken("modelExtensions[0].entities") ?? new JArray())
                    {
                        foreach (JToken measure in entity["measures"])
                        {
                            // Rows are added to the shared table that ExtractPBIX passes to
                            // DefineRLMeasuresTable before calling this method.
                            System.Data.DataRow row = Shared_Objects.dtReportLevelMeasures.NewRow();
                            row["Table Name"] = entity["name"].ToString();
                            row["Measure Name"] = measure["name"].ToString();
                            row["Measure Expression"] = measure["expression"].ToString();
                            Shared_Objects.dtReportLevelMeasures.Rows.Add(row);
                        }
                    }

                    dgvRLMeasures.DataSource = Shared_Objects.dtReportLevelMeasures;
                    // Both grids show the same table object, so an edit made in one shows in the
                    // other.
                    dgvRLMCompare1.DataSource = Shared_Objects.dtReportLevelMeasures;

                    if (dgvRLMeasures.Rows.Count > 0)
                    {
                        // Shows the first measure's expression in the text box, with its line
                        // breaks converted for display.
                        tbRLMeasure.Text = dgvRLMeasures.Rows[0].Cells["Measure Expression"].Value.ToString().Replace("\r\n", Environment.NewLine).Replace("\n", Environment.NewLine);
                    }
                }
                catch (Exception)
                {
                }

                //Add data to compare files
                Shared_Objects.dtPages1stFile = Shared_Objects.dtPages.Copy();
                // Copy makes separate tables with the same columns and rows, so later changes to
                // dtPages, dtVisuals or dtBookmarks do not alter the first-file grids. Those grids
                // are made read-only.
                dgvPages1stFile.ReadOnly = true;
                dgvPages1stFile.DataSource = Shared_Objects.dtPages1stFile;
                dgvPages1stFile.ClearSelection();

                Shared_Objects.dtVisuals1stFile = Shared_Objects.dtVisuals.Copy();
                dgvVisuals1stFile.ReadOnly = true;
                dgvVisuals1stFile.DataSource = Shared_Objects.dtVisuals1stFile;
                dgvVisuals1stFile.ClearSelection();

                Shared_Objects.dtBookmarks1stFile = Shared_Objects.dtBookmarks.Copy();
                dgvBookmarks1stFile.ReadOnly = true;
                dgvBookmarks1stFile.DataSource = Shared_Objects.dtBookmarks1stFile;
                dgvBookmarks1stFile.ClearSelection();
            }
            catch (Exception ex)
            {
                Log.LogError(ex.Message, "ProcessJson");
            }
        }





        /// <summary>
        /// One call fills pages and visuals together from the layout, and another fills bookmarks;
        /// the compare flag goes to the page scan only.
        /// </summary>
        private void ScanPBIXJson(JObject obj, ref DataTable pages, ref DataTable visuals, ref DataTable bookmarks, bool compare)
        {
            Table_Functions.AddRowToPagesTable(obj, ref pages, ref visuals, compare);
            Table_Functions.AddRowToBookmarks(obj, ref bookmarks);
        }
    }
}
