using System;
using System.Drawing;
using System.Windows.Forms;

namespace Power_BI_Helper_Application
{
    /// <summary>
    /// Designer part of the main form: creates the tabs and every control the other parts of
    /// Form1 read or write, lays them out plainly (docking, flow and table panels) and wires the
    /// handlers. The control fields are declared in Form1.cs; only those it lacks are declared here.
    /// </summary>
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// "Publish" on the service page; it reveals the publish controls.
        /// </summary>
        private System.Windows.Forms.Button button4;

        /// <summary>
        /// Creates, lays out and wires the controls of the form.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SuspendLayout();

            // Non-visual components
            this.openFileDialog1 = new OpenFileDialog();
            this.openFileDialog1.Filter = "Power BI files (*.pbix)|*.pbix|All files (*.*)|*.*";
            this.ofdCompare = new OpenFileDialog();
            this.ofdCompare.Filter = this.openFileDialog1.Filter;
            this.ofdPublishPBIX = new OpenFileDialog();
            this.ofdPublishPBIX.Filter = this.openFileDialog1.Filter;
            this.saveFileM = new SaveFileDialog();
            this.saveFileM.Filter = "M script (*.m)|*.m|All files (*.*)|*.*";
            this.saveFileM.FileName = "Section1.m";
            this.saveFileModel = new SaveFileDialog();
            this.saveExportTable = new SaveFileDialog();
            this.sfdExportService = new SaveFileDialog();
            this.colorDialog1 = new ColorDialog();
            this.ttDgvTable = new ToolTip(this.components);
            this.toolTipValue = new ToolTip(this.components);
            this.ilstModel = new ImageList(this.components);
            this.ilstModel.ImageSize = new Size(16, 16);
            // Measure, column and table, in the order of the image indexes the trees use.
            this.ilstModel.Images.Add(DIcon(Color.DarkOrange));
            this.ilstModel.Images.Add(DIcon(Color.SteelBlue));
            this.ilstModel.Images.Add(DIcon(Color.SeaGreen));

            // Context menus of the model grids; they hold menu items only.
            this.cmsMDaxFormat = new ContextMenuStrip(this.components);
            this.miMeasureFormat = DItem(this.cmsMDaxFormat, "miMeasureFormat", "Format DAX", this.miMeasureFormat_Click);
            this.miFormatAllM = DItem(this.cmsMDaxFormat, "miFormatAllM", "Format all measures", this.miFormatAllM_Click);
            this.miFormatAll1 = DItem(this.cmsMDaxFormat, "miFormatAll1", "Format all", this.miFormatAll1_Click);
            this.cmsCDaxFormat = new ContextMenuStrip(this.components);
            this.miColumnFormat = DItem(this.cmsCDaxFormat, "miColumnFormat", "Format DAX", this.miColumnFormat_Click);
            this.miFormatAllC = DItem(this.cmsCDaxFormat, "miFormatAllC", "Format all calculated columns", this.miFormatAllC_Click);
            this.miFormatAll2 = DItem(this.cmsCDaxFormat, "miFormatAll2", "Format all", this.miFormatAll1_Click);
            this.cmsTDaxFormat = new ContextMenuStrip(this.components);
            this.miTableFormat = DItem(this.cmsTDaxFormat, "miTableFormat", "Format DAX", this.miTableFormat_Click);
            this.miFormatAllT = DItem(this.cmsTDaxFormat, "miFormatAllT", "Format all calculated tables", this.miFormatAllT_Click);
            this.miFormatAll3 = DItem(this.cmsTDaxFormat, "miFormatAll3", "Format all", this.miFormatAll1_Click);
            this.cmsNotUsedCol = new ContextMenuStrip(this.components);
            this.miHideColumn = DItem(this.cmsNotUsedCol, "miHideColumn", "Hide selected columns", this.miHideColumn_Click);
            this.miDeleteColumn = DItem(this.cmsNotUsedCol, "miDeleteColumn", "Delete selected columns", null);
            this.miSelectAll = DItem(this.cmsNotUsedCol, "miSelectAll", "Select all", this.miSelectAll_Click);
            this.miHideColumn.Enabled = this.miDeleteColumn.Enabled = false;
            this.cmsMDaxFormat.Name = "cmsMDaxFormat";
            this.cmsCDaxFormat.Name = "cmsCDaxFormat";
            this.cmsTDaxFormat.Name = "cmsTDaxFormat";
            this.cmsNotUsedCol.Name = "cmsNotUsedCol";

            // Create the controls
            this.tabMenu = new TabControl();
            this.tabPageModel = new TabPage();
            this.tabPageFurtherAnalysis = new TabPage();
            this.tabPageConfigure = new TabPage();
            this.tabPageSearch = new TabPage();
            this.tabPageTree = new TabPage();
            this.tabPageCompare = new TabPage();
            this.tabPageM = new TabPage();
            this.tabPageDMV = new TabPage();
            this.tabPageService = new TabPage();
            this.tabPageSetting = new TabPage();
            this.tabPageDocs = new TabPage();
            this.tabPageAbout = new TabPage();
            this.tabControl2 = new TabControl();
            this.tabPage4 = new TabPage();
            this.tabPage5 = new TabPage();
            this.tabControlCompare = new TabControl();
            this.tabPage1 = new TabPage();
            this.tabPage2 = new TabPage();
            this.tabPage3 = new TabPage();
            this.tabPage6 = new TabPage();
            this.tabControl1 = new TabControl();
            this.tbpWS = new TabPage();
            this.tbpApp = new TabPage();
            this.tbpAFs = new TabPage();
            this.tbpGateways = new TabPage();
            this.tbpDataSources = new TabPage();
            this.tbcServiceObjects = new TabControl();
            this.tbpReports = new TabPage();
            this.tbpDatasets = new TabPage();
            this.tbpDashboards = new TabPage();
            this.tbpDataflows = new TabPage();
            this.splitContainer1 = new SplitContainer();
            this.splitContainer2 = new SplitContainer();
            this.splitContainer3 = new SplitContainer();
            this.splitContainer4 = new SplitContainer();
            this.splitContainer5 = new SplitContainer();
            this.splitContainer6 = new SplitContainer();
            this.splitContainer7 = new SplitContainer();
            this.splitContainer9 = new SplitContainer();
            this.splitContainer10 = new SplitContainer();
            this.splitContainer11 = new SplitContainer();
            this.splitContainer12 = new SplitContainer();
            this.splitContainer13 = new SplitContainer();
            this.splitContainer14 = new SplitContainer();
            this.splitContainer15 = new SplitContainer();
            this.splitContainer16 = new SplitContainer();
            this.splitContainer17 = new SplitContainer();
            this.splitContainer18 = new SplitContainer();
            this.dgvTables = new DataGridView();
            this.dgvColumns = new DataGridView();
            this.dgvMeasures = new DataGridView();
            this.dgvTableDependency = new DataGridView();
            this.dgvColumnDependency = new DataGridView();
            this.dgvRelationships = new DataGridView();
            this.dgvColumnSizes = new DataGridView();
            this.dgvUsedColumns = new DataGridView();
            this.dgvNotUsedColumns = new DataGridView();
            this.dgvUsedTables = new DataGridView();
            this.dgvNotUsedTables = new DataGridView();
            this.dgvPages = new DataGridView();
            this.dgvVisuals = new DataGridView();
            this.dgvBookmarksS = new DataGridView();
            this.dgvRLMeasures = new DataGridView();
            this.dgvSearchResult = new DataGridView();
            this.dgvPages1stFile = new DataGridView();
            this.dgvVisuals1stFile = new DataGridView();
            this.dgvBookmarks1stFile = new DataGridView();
            this.dgvPages2ndFile = new DataGridView();
            this.dgvVisuals2ndFile = new DataGridView();
            this.dgvBookmarks2ndFile = new DataGridView();
            this.dgvRLMCompare1 = new DataGridView();
            this.dgvRLMCompare2 = new DataGridView();
            this.dgvCompareM1 = new DataGridView();
            this.dgvCompareM2 = new DataGridView();
            this.dgvMScript = new DataGridView();
            this.dgvDMVs = new DataGridView();
            this.dgvDMVResult = new DataGridView();
            this.dgvService = new DataGridView();
            this.dgvReports = new DataGridView();
            this.dgvDatasets = new DataGridView();
            this.dgvDashboards = new DataGridView();
            this.dgvDataflows = new DataGridView();
            this.dgvApps = new DataGridView();
            this.dgvAFs = new DataGridView();
            this.dgvGW = new DataGridView();
            this.dgvDataSources = new DataGridView();

            // Model page
            this.btnModel = DBtn(new Button(), "btnModel", "Connect to model", this.btnModel_Click);
            this.lblOpenPbiDesktop = DLbl("Open the report in Power BI Desktop, then connect.");
            this.lblOpenPbiDesktop.Name = "lblOpenPbiDesktop";
            this.chkXMLA = DChk(new CheckBox(), "chkXMLA", "XMLA endpoint:", false);
            this.chkXMLA.CheckedChanged += this.chkXMLA_CheckedChanged;
            this.txtXmlaEndpoint = DTxt(new TextBox(), "txtXmlaEndpoint", 260);
            this.cmbModelsList = DCmb(new ComboBox(), "cmbModelsList", 260);
            this.cmbModelsList.SelectedIndexChanged += this.cmbModelsList_SelectedIndexChanged;
            this.lblPort = DVal(new Label(), "lblPort");
            this.lblConnectionMode = DVal(new Label(), "lblConnectionMode");
            this.btnExportTable = DBtn(new Button(), "btnExportTable", "Export table to CSV", this.btnExportTable_Click);
            this.btnExportToDocument = DBtn(new Button(), "btnExportToDocument", "Export documentation", this.btnExportToDocument_Click);
            this.pictureBox7 = new PictureBox();
            this.pictureBox7.Name = "pictureBox7";
            this.pictureBox7.Size = new Size(24, 24);
            this.pictureBox7.BorderStyle = BorderStyle.FixedSingle;
            this.pictureBox7.BackColor = Color.LightSteelBlue;
            this.pictureBox7.Cursor = Cursors.Hand;
            this.pictureBox7.Click += this.pictureBox7_Click;
            this.toolTipValue.SetToolTip(this.pictureBox7, "Export documentation");
            this.linkLabel14 = new LinkLabel();
            this.linkLabel14.Name = "linkLabel14";
            this.linkLabel14.Text = "Documentation settings";
            this.linkLabel14.AutoSize = true;
            this.linkLabel14.Margin = new Padding(3, 8, 3, 0);
            this.linkLabel14.Click += this.NavigateToDocsPage;
            this.btnFormatAllDax = DBtn(new Button(), "btnFormatAllDax", "Format all DAX", this.btnFormatAllDax_Click);
            this.btnMAExportMeta = DBtn(new Button(), "btnMAExportMeta", "Export metadata", null);
            this.btnExportTable.Enabled = this.btnExportToDocument.Enabled = this.btnFormatAllDax.Enabled = this.btnMAExportMeta.Enabled = false;
            this.btnFeedback1 = DFeedback(new Button(), "btnFeedback1");
            this.tbLiveSource = DMemo(new TextBox(), "tbLiveSource", true);
            this.tbLiveSource.Dock = DockStyle.Top;
            this.tbLiveSource.Height = 40;
            this.tbLiveSource.Visible = false;

            this.txttblsearch = DTxt(new TextBox(), "txttblsearch", 120);
            this.chktblsearchdesc = DChk(new CheckBox(), "chktblsearchdesc", "Description", false);
            this.btnTblSearch = DBtn(new Button(), "btnTblSearch", "Search", this.btnTblSearch_Click);
            this.txtSearchColumn = DTxt(new TextBox(), "txtSearchColumn", 140);
            this.chkSearchColumn = DChk(new CheckBox(), "chkSearchColumn", "Description", false);
            this.chkColSearchAllTables = DChk(new CheckBox(), "chkColSearchAllTables", "All tables", false);
            this.chkColSearchAllTables.CheckedChanged += this.chkColSearchAllTables_CheckedChanged;
            this.btnSearchColumn = DBtn(new Button(), "btnSearchColumn", "Search", this.btnSearchColumn_Click);
            this.txtMeasureSearch = DTxt(new TextBox(), "txtMeasureSearch", 140);
            this.chkMeasureSearch = DChk(new CheckBox(), "chkMeasureSearch", "Description", false);
            this.chkMeasureSearchAllTables = DChk(new CheckBox(), "chkMeasureSearchAllTables", "All tables", false);
            this.chkMeasureSearchAllTables.CheckedChanged += this.chkMeasureSearchAllTables_CheckedChanged;
            this.btnMeasureSearch = DBtn(new Button(), "btnMeasureSearch", "Search", this.btnMeasureSearch_Click);
            this.btnTblSearch.Enabled = this.btnSearchColumn.Enabled = this.btnMeasureSearch.Enabled = false;
            DGrid(this.dgvTables, "dgvTables", true);
            this.dgvTables.MultiSelect = false;
            this.dgvTables.ContextMenuStrip = this.cmsTDaxFormat;
            this.dgvTables.SelectionChanged += this.dgvTables_SelectionChanged;
            DGrid(this.dgvColumns, "dgvColumns", true);
            this.dgvColumns.MultiSelect = false;
            this.dgvColumns.ContextMenuStrip = this.cmsCDaxFormat;
            this.dgvColumns.SelectionChanged += this.dgvColumns_SelectionChanged;
            DGrid(this.dgvMeasures, "dgvMeasures", true);
            this.dgvMeasures.MultiSelect = false;
            this.dgvMeasures.ContextMenuStrip = this.cmsMDaxFormat;
            this.dgvMeasures.SelectionChanged += this.dgvMeasures_SelectionChanged;
            this.txtTableExpression = DMemo(new TextBox(), "txtTableExpression", true);
            this.txtColumnExpression = DMemo(new TextBox(), "txtColumnExpression", true);
            this.txtMeasureExpression = DMemo(new TextBox(), "txtMeasureExpression", true);
            this.txtTableExpression.Dock = this.txtColumnExpression.Dock = this.txtMeasureExpression.Dock = DockStyle.Bottom;
            this.txtTableExpression.Height = this.txtColumnExpression.Height = this.txtMeasureExpression.Height = 150;
            this.tvwMeasureDependency = DTree(new TreeView(), "tvwMeasureDependency");
            this.tvwHigherCalcs = DTree(new TreeView(), "tvwHigherCalcs");
            this.tvwLowerCalcs = DTree(new TreeView(), "tvwLowerCalcs");
            this.tvwHigherCalcs.ImageList = this.tvwLowerCalcs.ImageList = this.ilstModel;
            DGrid(this.dgvTableDependency, "dgvTableDependency", false);
            DGrid(this.dgvColumnDependency, "dgvColumnDependency", false);
            this.dgvTableDependency.DataBindingComplete += this.dgvDependency_DataBindingComplete;
            this.dgvColumnDependency.DataBindingComplete += this.dgvDependency_DataBindingComplete;
            this.lbxRoles = new ListBox();
            this.lbxRoles.Name = "lbxRoles";
            this.lbxRoles.SelectedIndexChanged += this.lbxRoles_SelectedIndexChanged;
            this.lbxRoleTables = new ListBox();
            this.lbxRoleTables.Name = "lbxRoleTables";
            this.lbxRoleTables.SelectedIndexChanged += this.lbxRoleTables_SelectedIndexChanged;
            this.txtRoleExpression = DMemo(new TextBox(), "txtRoleExpression", true);
            DGrid(this.dgvRelationships, "dgvRelationships", false);
            this.dgvRelationships.DataBindingComplete += this.dgvRelationships_DataBindingComplete;
            DGrid(this.dgvColumnSizes, "dgvColumnSizes", false);

            DSplit(this.splitContainer1, "splitContainer1", Orientation.Vertical, 2,
                DBlock("Columns", this.dgvColumns, DFlow(this.txtSearchColumn, this.chkSearchColumn, this.chkColSearchAllTables, this.btnSearchColumn), this.txtColumnExpression),
                DBlock("Measures", this.dgvMeasures, DFlow(this.txtMeasureSearch, this.chkMeasureSearch, this.chkMeasureSearchAllTables, this.btnMeasureSearch), this.txtMeasureExpression));
            DSplit(this.splitContainer9, "splitContainer9", Orientation.Vertical, 5,
                DBlock("Tables", this.dgvTables, DFlow(this.txttblsearch, this.chktblsearchdesc, this.btnTblSearch), this.txtTableExpression),
                this.splitContainer1);
            DSplit(this.splitContainer13, "splitContainer13", Orientation.Horizontal, 2,
                DBlock("Used by (higher calculations)", this.tvwHigherCalcs),
                DBlock("Uses (lower calculations)", this.tvwLowerCalcs));
            DSplit(this.splitContainer3, "splitContainer3", Orientation.Vertical, 2,
                DBlock("Table dependencies", this.dgvTableDependency),
                DBlock("Column dependencies", this.dgvColumnDependency));
            DSplit(this.splitContainer14, "splitContainer14", Orientation.Horizontal, 2,
                DBlock("Measure dependencies", this.tvwMeasureDependency), this.splitContainer3);
            DSplit(this.splitContainer2, "splitContainer2", Orientation.Vertical, 2, this.splitContainer13, this.splitContainer14);
            DSplit(this.splitContainer5, "splitContainer5", Orientation.Vertical, 2,
                DBlock("Tables filtered by the role", this.lbxRoleTables),
                DBlock("Filter expression", this.txtRoleExpression));
            DSplit(this.splitContainer4, "splitContainer4", Orientation.Vertical, 3,
                DBlock("Roles", this.lbxRoles), this.splitContainer5);
            DSplit(this.splitContainer6, "splitContainer6", Orientation.Vertical, 2,
                DBlock("Relationships", this.dgvRelationships),
                DBlock("Column sizes", this.dgvColumnSizes));
            TabControl tabModelParts = new TabControl();
            tabModelParts.Dock = DockStyle.Fill;
            tabModelParts.Size = new Size(1264, 700);
            Size modelPartSize = new Size(1256, 674);
            tabModelParts.TabPages.Add(DPage(new TabPage(), "tabPageModelObjects", "Tables, columns and measures", modelPartSize, this.splitContainer9));
            tabModelParts.TabPages.Add(DPage(new TabPage(), "tabPageModelDependencies", "Dependencies", modelPartSize, this.splitContainer2));
            tabModelParts.TabPages.Add(DPage(new TabPage(), "tabPageModelRoles", "Roles", modelPartSize, this.splitContainer4));
            tabModelParts.TabPages.Add(DPage(new TabPage(), "tabPageModelRelationships", "Relationships and column sizes", modelPartSize, this.splitContainer6));
            Size pageSize = new Size(1272, 774);
            DPage(this.tabPageModel, "tabPageModel", "Model", pageSize, tabModelParts,
                DFlow(this.btnModel, this.lblOpenPbiDesktop, this.chkXMLA, this.txtXmlaEndpoint, DLbl("Model:"), this.cmbModelsList,
                    DLbl("Port:"), this.lblPort, DLbl("Mode:"), this.lblConnectionMode),
                DFlow(this.btnExportTable, this.btnExportToDocument, this.pictureBox7, this.linkLabel14, this.btnFormatAllDax,
                    this.btnMAExportMeta, this.btnFeedback1),
                this.tbLiveSource);

            // Further analysis page
            this.groupBox1 = new GroupBox();
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Text = "Unused columns";
            this.groupBox1.Size = new Size(260, 46);
            this.groupBox1.Enabled = false;
            this.rbCanBeHidden = DRadio(new RadioButton(), "rbCanBeHidden", "Can be hidden", true);
            this.rbCanBeDeleted = DRadio(new RadioButton(), "rbCanBeDeleted", "Can be deleted", false);
            this.groupBox1.Controls.Add(DFlow(this.rbCanBeHidden, this.rbCanBeDeleted));
            this.groupBox1.Controls[0].Dock = DockStyle.Fill;
            this.visBackupCheck = DChk(new CheckBox(), "visBackupCheck", "Back up the file before changes, to:", true);
            this.visBackupCheck.CheckedChanged += this.BackupSetting_Changed;
            this.txtboxVisDir = DTxt(new TextBox(), "txtboxVisDir", 300);
            this.txtboxVisDir.TextChanged += this.BackupSetting_Changed;
            this.btnVisDirectory = DBtn(new Button(), "btnVisDirectory", "...", null);
            this.btnFeedback2 = DFeedback(new Button(), "btnFeedback2");
            DGrid(this.dgvUsedColumns, "dgvUsedColumns", false);
            DGrid(this.dgvUsedTables, "dgvUsedTables", false);
            DGrid(this.dgvNotUsedColumns, "dgvNotUsedColumns", true);
            this.dgvNotUsedColumns.ContextMenuStrip = this.cmsNotUsedCol;
            DGrid(this.dgvNotUsedTables, "dgvNotUsedTables", false);
            DSplit(this.splitContainer7, "splitContainer7", Orientation.Vertical, 2,
                DStack(false, DBlock("Columns used in visuals", this.dgvUsedColumns), DBlock("Tables used in visuals", this.dgvUsedTables)),
                DStack(false, DBlock("Columns not used in visuals (right-click for actions)", this.dgvNotUsedColumns),
                    DBlock("Tables not used in visuals", this.dgvNotUsedTables)));
            DPage(this.tabPageFurtherAnalysis, "tabPageFurtherAnalysis", "Further analysis", pageSize, this.splitContainer7,
                DFlow(this.groupBox1, this.visBackupCheck, this.txtboxVisDir, this.btnVisDirectory, this.btnFeedback2));

            // Report page
            this.btnOpenPBIX = DBtn(new Button(), "btnOpenPBIX", "Open .pbix file", this.btnOpenPBIX_Click);
            this.lblPBIXFileName = DVal(new Label(), "lblPBIXFileName");
            this.lblPBIXFilePath = DVal(new Label(), "lblPBIXFilePath");
            this.btnExport = DBtn(new Button(), "btnExport", "Export documentation", this.btnExportToDocument_Click);
            this.btnExportMetadata = DBtn(new Button(), "btnExportMetadata", "Export metadata", null);
            this.btnExport.Enabled = this.btnExportMetadata.Enabled = false;
            this.btnFeedback3 = DFeedback(new Button(), "btnFeedback3");
            DGrid(this.dgvPages, "dgvPages", false);
            DGrid(this.dgvVisuals, "dgvVisuals", false);
            DGrid(this.dgvBookmarksS, "dgvBookmarksS", false);
            DGrid(this.dgvRLMeasures, "dgvRLMeasures", true);
            this.dgvRLMeasures.MultiSelect = false;
            this.dgvRLMeasures.CellContentClick += this.dgvRLMeasures_CellContentClick;
            this.tbRLMeasure = DMemo(new TextBox(), "tbRLMeasure", true);
            DSplit(this.splitContainer15, "splitContainer15", Orientation.Vertical, 2,
                DStack(false, DBlock("Pages", this.dgvPages), DBlock("Bookmarks", this.dgvBookmarksS)),
                DBlock("Visuals", this.dgvVisuals));
            DSplit(this.splitContainer12, "splitContainer12", Orientation.Vertical, 2,
                DBlock("Report-level measures", this.dgvRLMeasures), DBlock("Expression", this.tbRLMeasure));
            Size innerPageSize = new Size(1256, 700);
            this.tabControl2.Name = "tabControl2";
            this.tabControl2.Dock = DockStyle.Fill;
            this.tabControl2.Size = new Size(1264, 726);
            this.tabControl2.TabPages.Add(DPage(this.tabPage4, "tabPage4", "Pages, visuals and bookmarks", innerPageSize, this.splitContainer15));
            this.tabControl2.TabPages.Add(DPage(this.tabPage5, "tabPage5", "Report-level measures", innerPageSize, this.splitContainer12));
            DPage(this.tabPageConfigure, "tabPageConfigure", "Report", pageSize, this.tabControl2,
                DFlow(this.btnOpenPBIX, DLbl("File:"), this.lblPBIXFileName, DLbl("Path:"), this.lblPBIXFilePath,
                    this.btnExport, this.btnExportMetadata, this.btnFeedback3));

            // Search page
            this.txtTerm = DTxt(new TextBox(), "txtTerm", 300);
            this.button2 = DBtn(new Button(), "button2", "Search", this.button2_Click);
            this.btnFeedback4 = DFeedback(new Button(), "btnFeedback4");
            DGrid(this.dgvSearchResult, "dgvSearchResult", false);
            DPage(this.tabPageSearch, "tabPageSearch", "Search", pageSize, this.dgvSearchResult,
                DFlow(DLbl("Field to find in the report:"), this.txtTerm, this.button2, this.btnFeedback4));

            // Tree page
            this.tvwContent = DTree(new TreeView(), "tvwContent");
            this.btnFeedback5 = DFeedback(new Button(), "btnFeedback5");
            DPage(this.tabPageTree, "tabPageTree", "Report tree", pageSize, this.tvwContent,
                DFlow(DLbl("Content of the report layout"), this.btnFeedback5));

            // Compare page
            this.btnPBIXToCompare = DBtn(new Button(), "btnPBIXToCompare", "Open a .pbix to compare", this.btnPBIXToCompare_Click);
            this.lblFileNameCopy = DVal(new Label(), "lblFileNameCopy");
            this.lblFilePathCopy = DVal(new Label(), "lblFilePathCopy");
            this.lblFileNameCompare = DVal(new Label(), "lblFileNameCompare");
            this.lblFilePathCompare = DVal(new Label(), "lblFilePathCompare");
            this.btnFeedback6 = DFeedback(new Button(), "btnFeedback6");
            DGrid(this.dgvPages1stFile, "dgvPages1stFile", false);
            DGrid(this.dgvVisuals1stFile, "dgvVisuals1stFile", false);
            DGrid(this.dgvBookmarks1stFile, "dgvBookmarks1stFile", false);
            DGrid(this.dgvPages2ndFile, "dgvPages2ndFile", false);
            DGrid(this.dgvVisuals2ndFile, "dgvVisuals2ndFile", false);
            DGrid(this.dgvBookmarks2ndFile, "dgvBookmarks2ndFile", false);
            this.tvw1stFile = DTree(new TreeView(), "tvw1stFile");
            this.tvw2ndFile = DTree(new TreeView(), "tvw2ndFile");
            DGrid(this.dgvRLMCompare1, "dgvRLMCompare1", true);
            DGrid(this.dgvRLMCompare2, "dgvRLMCompare2", true);
            this.dgvRLMCompare1.MultiSelect = this.dgvRLMCompare2.MultiSelect = false;
            this.dgvRLMCompare1.SelectionChanged += this.dgvRLMCompare1_SelectionChanged;
            this.dgvRLMCompare2.SelectionChanged += this.dgvRLMCompare2_SelectionChanged;
            this.tbRLMCompare1 = DMemo(new TextBox(), "tbRLMCompare1", true);
            this.tbRLMCompare2 = DMemo(new TextBox(), "tbRLMCompare2", true);
            this.cmbModelsList2 = DCmb(new ComboBox(), "cmbModelsList2", 300);
            this.cmbModelsList2.SelectedIndexChanged += this.cmbModelsList2_SelectedIndexChanged;
            DGrid(this.dgvCompareM1, "dgvCompareM1", true);
            DGrid(this.dgvCompareM2, "dgvCompareM2", true);
            this.dgvCompareM1.MultiSelect = this.dgvCompareM2.MultiSelect = false;
            this.dgvCompareM1.SelectionChanged += this.dgvCompareM1_SelectionChanged;
            this.dgvCompareM2.SelectionChanged += this.dgvCompareM2_SelectionChanged;
            this.wbMCompare1 = DWeb(new WebBrowser(), "wbMCompare1");
            this.wbMCompare2 = DWeb(new WebBrowser(), "wbMCompare2");
            DSplit(this.splitContainer18, "splitContainer18", Orientation.Vertical, 2,
                DStack(false, DBlock("Pages (first file)", this.dgvPages1stFile), DBlock("Visuals (first file)", this.dgvVisuals1stFile),
                    DBlock("Bookmarks (first file)", this.dgvBookmarks1stFile)),
                DStack(false, DBlock("Pages (second file)", this.dgvPages2ndFile), DBlock("Visuals (second file)", this.dgvVisuals2ndFile),
                    DBlock("Bookmarks (second file)", this.dgvBookmarks2ndFile)));
            DSplit(this.splitContainer10, "splitContainer10", Orientation.Vertical, 2,
                DBlock("First file", this.tvw1stFile), DBlock("Second file", this.tvw2ndFile));
            DSplit(this.splitContainer11, "splitContainer11", Orientation.Vertical, 2,
                DStack(false, DBlock("Report-level measures (first file)", this.dgvRLMCompare1), this.tbRLMCompare1),
                DStack(false, DBlock("Report-level measures (second file)", this.dgvRLMCompare2), this.tbRLMCompare2));
            Panel mCompare = new Panel();
            DDock(mCompare,
                DStack(true, DStack(false, DBlock("Queries of the model chosen on the model page", this.dgvCompareM1), this.wbMCompare1),
                    DStack(false, DBlock("Queries of the second model", this.dgvCompareM2), this.wbMCompare2)),
                DFlow(DLbl("Second open Power BI Desktop model:"), this.cmbModelsList2));
            this.tabControlCompare.Name = "tabControlCompare";
            this.tabControlCompare.Dock = DockStyle.Fill;
            this.tabControlCompare.Size = new Size(1264, 700);
            innerPageSize = new Size(1256, 674);
            this.tabControlCompare.TabPages.Add(DPage(this.tabPage1, "tabPage1", "Pages, visuals and bookmarks", innerPageSize, this.splitContainer18));
            this.tabControlCompare.TabPages.Add(DPage(this.tabPage2, "tabPage2", "Report tree", innerPageSize, this.splitContainer10));
            this.tabControlCompare.TabPages.Add(DPage(this.tabPage3, "tabPage3", "Report-level measures", innerPageSize, this.splitContainer11));
            this.tabControlCompare.TabPages.Add(DPage(this.tabPage6, "tabPage6", "M scripts of two models", innerPageSize, mCompare));
            DPage(this.tabPageCompare, "tabPageCompare", "Compare", pageSize, this.tabControlCompare,
                DFlow(this.btnPBIXToCompare, this.btnFeedback6),
                DFlow(DLbl("First file:"), this.lblFileNameCopy, this.lblFilePathCopy),
                DFlow(DLbl("Second file:"), this.lblFileNameCompare, this.lblFilePathCompare));

            // M page
            this.btnExtractM = DBtn(new Button(), "btnExtractM", "Extract M scripts", this.btnExtractM_Click);
            this.btnBeautifyM = DBtn(new Button(), "btnBeautifyM", "Beautify", this.btnBeautifyM_Click);
            this.btnCopyMScript = DBtn(new Button(), "btnCopyMScript", "Copy", this.btnCopyMScript_Click);
            this.chkSelectAllM = DChk(new CheckBox(), "chkSelectAllM", "Copy the whole script", false);
            this.btnSaveMScript = DBtn(new Button(), "btnSaveMScript", "Save Section1.m", this.btnSaveMScript_Click);
            this.pictureBox44 = new PictureBox();
            this.pictureBox44.Name = "pictureBox44";
            this.pictureBox44.Size = new Size(24, 24);
            this.pictureBox44.BorderStyle = BorderStyle.FixedSingle;
            this.pictureBox44.BackColor = Color.PaleGreen;
            this.pictureBox44.Cursor = Cursors.Hand;
            this.pictureBox44.Click += this.pictureBox44_Click;
            this.toolTipValue.SetToolTip(this.pictureBox44, "Refresh");
            this.btnFeedback7 = DFeedback(new Button(), "btnFeedback7");
            DGrid(this.dgvMScript, "dgvMScript", true);
            this.dgvMScript.MultiSelect = false;
            this.dgvMScript.SelectionChanged += this.dgvMScript_SelectionChanged;
            this.txtMScript = DMemo(new TextBox(), "txtMScript", false);
            this.webBrowser1 = DWeb(new WebBrowser(), "webBrowser1");
            DSplit(this.splitContainer17, "splitContainer17", Orientation.Vertical, 3,
                DBlock("Queries", this.dgvMScript),
                DStack(false, DBlock("M script", this.txtMScript), this.webBrowser1));
            DPage(this.tabPageM, "tabPageM", "M scripts", pageSize, this.splitContainer17,
                DFlow(this.btnExtractM, this.btnBeautifyM, this.btnCopyMScript, this.chkSelectAllM, this.btnSaveMScript,
                    this.pictureBox44, this.btnFeedback7));

            // DMV page
            this.tbSearchDMV = DTxt(new TextBox(), "tbSearchDMV", 250);
            this.tbSearchDMV.TextChanged += this.tbSearchDMV_TextChanged;
            this.btnExportDMV = DBtn(new Button(), "btnExportDMV", "Export result to CSV", this.btnExportDMV_Click);
            this.btnFeedback8 = DFeedback(new Button(), "btnFeedback8");
            DGrid(this.dgvDMVs, "dgvDMVs", true);
            this.dgvDMVs.MultiSelect = false;
            this.dgvDMVs.SelectionChanged += this.dgvDMVs_SelectionChanged;
            DGrid(this.dgvDMVResult, "dgvDMVResult", false);
            DPage(this.tabPageDMV, "tabPageDMV", "DMV", pageSize,
                DStack(false, DBlock("Dynamic management views (select one to run it)", this.dgvDMVs), DBlock("Result", this.dgvDMVResult)),
                DFlow(DLbl("Search:"), this.tbSearchDMV, this.btnExportDMV, this.btnFeedback8));

            // Service page
            this.btnChangeUser = DBtn(new Button(), "btnChangeUser", "Sign in", this.btnChangeUser_Click);
            this.txtCurrentUser = DTxt(new TextBox(), "txtCurrentUser", 220);
            this.txtCurrentUser.ReadOnly = true;
            this.chkAsAdmin = DChk(new CheckBox(), "chkAsAdmin", "As administrator", false);
            this.chkAsAdmin.CheckedChanged += this.chkAsAdmin_CheckedChanged;
            this.chkDownloadReports = DChk(new CheckBox(), "chkDownloadReports", "Download reports to:", false);
            this.chkDownloadReports.CheckedChanged += this.chkDownloadReports_CheckedChanged;
            this.txtDownloadFolder = DTxt(new TextBox(), "txtDownloadFolder", 220);
            this.btnConnectService = DBtn(new Button(), "btnConnectService", "Scan workspaces", this.btnConnectService_Click);
            this.btnServiceExport = DBtn(new Button(), "btnServiceExport", "Export documentation", this.btnServiceExport_Click);
            this.btnServiceExportMeta = DBtn(new Button(), "btnServiceExportMeta", "Export metadata", null);
            this.btnConnectService.Enabled = this.btnServiceExport.Enabled = this.btnServiceExportMeta.Enabled = false;
            this.btnFeedback9 = DFeedback(new Button(), "btnFeedback9");
            this.progressBarService = DProgress(new ProgressBar(), "progressBarService");
            this.progressBarReport = DProgress(new ProgressBar(), "progressBarReport");

            this.button4 = DBtn(new Button(), "button4", "Publish", this.button4_Click);
            this.lblFileToPublish = DLbl("File:");
            this.lblFileToPublish.Name = "lblFileToPublish";
            this.txtFileToPublish = DTxt(new TextBox(), "txtFileToPublish", 260);
            this.btnSelectFileToPublish = DBtn(new Button(), "btnSelectFileToPublish", "...", this.btnSelectFileToPublish_Click);
            this.lblPublishName = DLbl("Name:");
            this.lblPublishName.Name = "lblPublishName";
            this.txtFileNameToPublish = DTxt(new TextBox(), "txtFileNameToPublish", 200);
            this.btnPublish = DBtn(new Button(), "btnPublish", "Publish to the selected workspaces", this.btnPublish_Click);
            this.lblPublishingProcess = DLbl("Progress:");
            this.lblPublishingProcess.Name = "lblPublishingProcess";
            this.progressBarPublish = DProgress(new ProgressBar(), "progressBarPublish");
            this.lblFileToPublish.Visible = this.txtFileToPublish.Visible = this.btnSelectFileToPublish.Visible = false;
            this.lblPublishName.Visible = this.txtFileNameToPublish.Visible = this.btnPublish.Visible = false;
            this.lblPublishingProcess.Visible = this.progressBarPublish.Visible = false;
            this.button5 = DBtn(new Button(), "button5", "Copy workspace", this.button5_Click);
            this.txtFromWS = DTxt(new TextBox(), "txtFromWS", 200);
            this.btnFromWS = DBtn(new Button(), "btnFromWS", "Selected is the source", this.btnFromWS_Click);
            this.txtToWS = DTxt(new TextBox(), "txtToWS", 200);
            this.btnToWS = DBtn(new Button(), "btnToWS", "Selected is the target", this.btnToWS_Click);
            this.btnCopyWS = DBtn(new Button(), "btnCopyWS", "Copy reports and dataflows", this.btnCopyWS_Click);
            this.txtFromWS.ReadOnly = this.txtToWS.ReadOnly = true;
            this.txtFromWS.Visible = this.btnFromWS.Visible = this.txtToWS.Visible = this.btnToWS.Visible = this.btnCopyWS.Visible = false;
            this.tlpServiceFunctions = DRows("tlpServiceFunctions",
                DFlow(this.button4, this.lblFileToPublish, this.txtFileToPublish, this.btnSelectFileToPublish, this.lblPublishName,
                    this.txtFileNameToPublish, this.btnPublish, this.lblPublishingProcess, this.progressBarPublish),
                DFlow(this.button5, this.txtFromWS, this.btnFromWS, this.txtToWS, this.btnToWS, this.btnCopyWS));
            this.tlpServiceFunctions.Enabled = false;

            this.startDatePicker = new DateTimePicker();
            this.startDatePicker.Name = "startDatePicker";
            this.endDatePicker = new DateTimePicker();
            this.endDatePicker.Name = "endDatePicker";
            this.startDatePicker.Format = this.endDatePicker.Format = DateTimePickerFormat.Short;
            this.startDatePicker.Width = this.endDatePicker.Width = 110;
            this.tbAuditPath = DTxt(new TextBox(), "tbAuditPath", 250);
            this.tbAuditPath.TextChanged += this.ExportSetting_Changed;
            this.button15 = DBtn(new Button(), "button15", "...", this.button15_Click);
            this.cbAuditZip = DChk(new CheckBox(), "cbAuditZip", "Zip", false);
            this.cbAuditZip.CheckedChanged += this.ExportSetting_Changed;
            this.btnExportAudit = DBtn(new Button(), "btnExportAudit", "Export audit log", this.btnExportAudit_Click);
            this.tlpExportAudit = DRows("tlpExportAudit",
                DFlow(DLbl("Audit log from"), this.startDatePicker, DLbl("to"), this.endDatePicker, DLbl("into"),
                    this.tbAuditPath, this.button15, this.cbAuditZip, this.btnExportAudit));
            this.tlpExportAudit.Enabled = false;

            DGrid(this.dgvService, "dgvService", true);
            this.dgvService.MultiSelect = true;
            this.dgvService.SelectionChanged += this.dgvService_SelectionChanged;
            DGrid(this.dgvReports, "dgvReports", false);
            DGrid(this.dgvDatasets, "dgvDatasets", false);
            DGrid(this.dgvDashboards, "dgvDashboards", false);
            DGrid(this.dgvDataflows, "dgvDataflows", false);
            DGrid(this.dgvApps, "dgvApps", false);
            DGrid(this.dgvAFs, "dgvAFs", false);
            DGrid(this.dgvGW, "dgvGW", false);
            DGrid(this.dgvDataSources, "dgvDataSources", false);
            innerPageSize = new Size(600, 500);
            this.tbcServiceObjects.Name = "tbcServiceObjects";
            this.tbcServiceObjects.TabPages.Add(DPage(this.tbpReports, "tbpReports", "Reports", innerPageSize, this.dgvReports));
            this.tbcServiceObjects.TabPages.Add(DPage(this.tbpDatasets, "tbpDatasets", "Datasets", innerPageSize, this.dgvDatasets));
            this.tbcServiceObjects.TabPages.Add(DPage(this.tbpDashboards, "tbpDashboards", "Dashboards", innerPageSize, this.dgvDashboards));
            this.tbcServiceObjects.TabPages.Add(DPage(this.tbpDataflows, "tbpDataflows", "Dataflows", innerPageSize, this.dgvDataflows));
            DSplit(this.splitContainer16, "splitContainer16", Orientation.Vertical, 2,
                DBlock("Workspaces (select to filter)", this.dgvService), this.tbcServiceObjects);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.Dock = DockStyle.Fill;
            this.tabControl1.Size = new Size(1264, 600);
            innerPageSize = new Size(1256, 574);
            this.tabControl1.TabPages.Add(DPage(this.tbpWS, "tbpWS", "Workspaces", innerPageSize, this.splitContainer16));
            this.tabControl1.TabPages.Add(DPage(this.tbpApp, "tbpApp", "Apps", innerPageSize, this.dgvApps));
            this.tabControl1.TabPages.Add(DPage(this.tbpAFs, "tbpAFs", "Configurations", innerPageSize, this.dgvAFs));
            this.tabControl1.TabPages.Add(DPage(this.tbpGateways, "tbpGateways", "Gateways", innerPageSize, this.dgvGW));
            this.tabControl1.TabPages.Add(DPage(this.tbpDataSources, "tbpDataSources", "Data sources", innerPageSize, this.dgvDataSources));
            DPage(this.tabPageService, "tabPageService", "Service", pageSize, this.tabControl1,
                DFlow(this.btnChangeUser, DLbl("User:"), this.txtCurrentUser, this.chkAsAdmin, this.chkDownloadReports, this.txtDownloadFolder,
                    this.btnConnectService, this.btnServiceExport, this.btnServiceExportMeta, this.btnFeedback9),
                DFlow(DLbl("Workspaces:"), this.progressBarService, DLbl("Reports:"), this.progressBarReport),
                this.tlpServiceFunctions, this.tlpExportAudit);

            // Settings page
            this.txtApplicationId1 = DTxt(new TextBox(), "txtApplicationId1", 400);
            this.linkLabel12 = new LinkLabel();
            this.linkLabel12.Name = "linkLabel12";
            this.linkLabel12.Text = "How to register an application";
            this.linkLabel12.AutoSize = true;
            this.linkLabel12.LinkClicked += this.linkLabel12_LinkClicked;
            this.cbAllowRecordUsage = DChk(new CheckBox(), "cbAllowRecordUsage", "Allow recording of usage", false);
            this.cbAllowRecordUsage.CheckedChanged += this.cbAllowRecordUsage_CheckedChanged;
            this.cbShowStartup = DChk(new CheckBox(), "cbShowStartup", "Show the start-up form", false);
            this.cbShowStartup.CheckedChanged += this.cbShowStartup_CheckedChanged;
            this.tbCsvDir = DTxt(new TextBox(), "tbCsvDir", 400);
            this.tbCsvDir.TextChanged += this.ExportSetting_Changed;
            this.button7 = DBtn(new Button(), "button7", "...", this.SettingFolder_Click);
            this.tbHtmlDir = DTxt(new TextBox(), "tbHtmlDir", 400);
            this.tbHtmlDir.TextChanged += this.ExportSetting_Changed;
            this.button8 = DBtn(new Button(), "button8", "...", this.SettingFolder_Click);
            this.tbMDir = DTxt(new TextBox(), "tbMDir", 400);
            this.tbMDir.TextChanged += this.ExportSetting_Changed;
            this.button12 = DBtn(new Button(), "button12", "...", this.SettingFolder_Click);
            this.tbServiceReportDir = DTxt(new TextBox(), "tbServiceReportDir", 400);
            this.tbServiceReportDir.TextChanged += this.ExportSetting_Changed;
            this.button14 = DBtn(new Button(), "button14", "...", this.SettingFolder_Click);
            this.txtboxVisDir1 = DTxt(new TextBox(), "txtboxVisDir1", 400);
            this.txtboxVisDir1.TextChanged += this.BackupSetting_Changed;
            this.button13 = DBtn(new Button(), "button13", "...", this.SettingFolder_Click);
            this.visBackupCheck1 = DChk(new CheckBox(), "visBackupCheck1", "Back up the file before changing the model", false);
            this.visBackupCheck1.CheckedChanged += this.BackupSetting_Changed;
            this.cbDisplayBackup = DChk(new CheckBox(), "cbDisplayBackup", "Show a message after a backup", false);
            this.cbDisplayBackup.CheckedChanged += this.BackupSetting_Changed;
            this.tbAuditPath1 = DTxt(new TextBox(), "tbAuditPath1", 400);
            this.tbAuditPath1.TextChanged += this.ExportSetting_Changed;
            this.button16 = DBtn(new Button(), "button16", "...", this.button15_Click);
            this.cbAuditZip1 = DChk(new CheckBox(), "cbAuditZip1", "Zip the audit log", false);
            this.cbAuditZip1.CheckedChanged += this.ExportSetting_Changed;
            this.btnFeedback10 = DFeedback(new Button(), "btnFeedback10");
            TableLayoutPanel settings = DRows(null);
            DRow(settings, DLbl("Application ID:"), this.txtApplicationId1, this.linkLabel12);
            DRow(settings, null, this.cbAllowRecordUsage);
            DRow(settings, null, this.cbShowStartup);
            DRow(settings, DLbl("CSV export folder:"), this.tbCsvDir, this.button7);
            DRow(settings, DLbl("Documentation folder:"), this.tbHtmlDir, this.button8);
            DRow(settings, DLbl("M script folder:"), this.tbMDir, this.button12);
            DRow(settings, DLbl("Service reports folder:"), this.tbServiceReportDir, this.button14);
            DRow(settings, DLbl("Backup folder:"), this.txtboxVisDir1, this.button13);
            DRow(settings, null, this.visBackupCheck1);
            DRow(settings, null, this.cbDisplayBackup);
            DRow(settings, DLbl("Audit log folder:"), this.tbAuditPath1, this.button16);
            DRow(settings, null, this.cbAuditZip1);
            DRow(settings, null, this.btnFeedback10);
            DPage(this.tabPageSetting, "tabPageSetting", "Settings", pageSize, new Panel(), settings);

            // Docs page
            this.cbHeadFamily = DCmb(new ComboBox(), "cbHeadFamily", 150);
            this.cbTableFamily = DCmb(new ComboBox(), "cbTableFamily", 150);
            this.cbHeadSize = DCmb(new ComboBox(), "cbHeadSize", 70);
            this.cbTableSize = DCmb(new ComboBox(), "cbTableSize", 70);
            string[] families = { "Segoe UI", "Arial", "Verdana", "Times New Roman", "Courier New" };
            this.cbHeadFamily.Items.AddRange(families);
            this.cbTableFamily.Items.AddRange(families);
            // 1px .. 40px, so the default indexes 23 and 15 give 24px headings and 16px tables.
            for (int px = 1; px <= 40; px++)
            {
                this.cbHeadSize.Items.Add(px + "px");
                this.cbTableSize.Items.Add(px + "px");
            }
            this.cbHeadBold = DChk(new CheckBox(), "cbHeadBold", "Bold", false);
            this.cbHeadItalic = DChk(new CheckBox(), "cbHeadItalic", "Italic", false);
            this.cbTableBold = DChk(new CheckBox(), "cbTableBold", "Bold", false);
            this.cbTableItalic = DChk(new CheckBox(), "cbTableItalic", "Italic", false);
            this.btnHeadColor = DBtn(new Button(), "btnHeadColor", "Colour", this.btnHeadColor_Click);
            this.btnHeadBgColor = DBtn(new Button(), "btnHeadBgColor", "Background", this.btnHeadBgColor_Click);
            this.btnTableColor = DBtn(new Button(), "btnTableColor", "Colour", this.btnTableColor_Click);
            this.btnTableBgColor = DBtn(new Button(), "btnTableBgColor", "Background", this.btnTableBgColor_Click);
            this.btnDefaultDoc = DBtn(new Button(), "btnDefaultDoc", "Default styles", this.btnDefaultDoc_Click);
            this.btnResetDocCb = DBtn(new Button(), "btnResetDocCb", "Tick all sections", this.btnResetDocCb_Click);
            this.cbExportFormatAll = DChk(new CheckBox(), "cbExportFormatAll", "Format DAX expressions in the export", false);
            this.btnDocExport = DBtn(new Button(), "btnDocExport", "Export model and report documentation", this.btnExportToDocument_Click);
            this.btnDocServiceExport = DBtn(new Button(), "btnDocServiceExport", "Export service documentation", this.btnServiceExport_Click);
            this.btnDocExport.Enabled = this.btnDocServiceExport.Enabled = false;
            this.btnFeedback11 = DFeedback(new Button(), "btnFeedback11");
            this.htmlOutPage = DChk(new CheckBox(), "htmlOutPage", "Pages", true);
            this.htmlOutVis = DChk(new CheckBox(), "htmlOutVis", "Visuals", true);
            this.htmlOutBook = DChk(new CheckBox(), "htmlOutBook", "Bookmarks", true);
            this.htmlOutUsedAll = DChk(new CheckBox(), "htmlOutUsedAll", "Columns used in visuals", true);
            this.htmlOutUsedTable = DChk(new CheckBox(), "htmlOutUsedTable", "Tables used in visuals", true);
            this.htmlOutUnusedAll = DChk(new CheckBox(), "htmlOutUnusedAll", "Columns not used in visuals", true);
            this.htmlOutUnusedTable = DChk(new CheckBox(), "htmlOutUnusedTable", "Tables not used in visuals", true);
            this.htmlOutListAll = DChk(new CheckBox(), "htmlOutListAll", "Tables, columns and measures", true);
            this.htmlOutRelationship = DChk(new CheckBox(), "htmlOutRelationship", "Relationships", true);
            this.htmlOutPartition = DChk(new CheckBox(), "htmlOutPartition", "Partitions", true);
            this.htmlOutMScript = DChk(new CheckBox(), "htmlOutMScript", "M scripts", true);
            this.htmlOutWS = DChk(new CheckBox(), "htmlOutWS", "Workspaces", true);
            this.htmlOutReport = DChk(new CheckBox(), "htmlOutReport", "Reports", true);
            this.htmlOutDashboard = DChk(new CheckBox(), "htmlOutDashboard", "Dashboards", true);
            this.htmlOutDSet = DChk(new CheckBox(), "htmlOutDSet", "Datasets", true);
            this.htmlOutDF = DChk(new CheckBox(), "htmlOutDF", "Dataflows", true);
            this.htmlOutApp = DChk(new CheckBox(), "htmlOutApp", "Apps", true);
            this.htmlOutConfig = DChk(new CheckBox(), "htmlOutConfig", "Configurations", true);
            this.htmlOutGW = DChk(new CheckBox(), "htmlOutGW", "Gateways", true);
            this.htmlOutDSource = DChk(new CheckBox(), "htmlOutDSource", "Data sources", true);
            TableLayoutPanel styles = DRows(null);
            DRow(styles, DLbl("Headings:"), this.cbHeadFamily, this.cbHeadSize, this.cbHeadBold, this.cbHeadItalic, this.btnHeadColor, this.btnHeadBgColor);
            DRow(styles, DLbl("Tables:"), this.cbTableFamily, this.cbTableSize, this.cbTableBold, this.cbTableItalic, this.btnTableColor, this.btnTableBgColor);
            FlowLayoutPanel sections = DFlow(
                DGroup("Report", this.htmlOutPage, this.htmlOutVis, this.htmlOutBook, this.htmlOutUsedAll, this.htmlOutUsedTable,
                    this.htmlOutUnusedAll, this.htmlOutUnusedTable),
                DGroup("Model", this.htmlOutListAll, this.htmlOutRelationship, this.htmlOutPartition, this.htmlOutMScript),
                DGroup("Service", this.htmlOutWS, this.htmlOutReport, this.htmlOutDashboard, this.htmlOutDSet, this.htmlOutDF,
                    this.htmlOutApp, this.htmlOutConfig, this.htmlOutGW, this.htmlOutDSource));
            DPage(this.tabPageDocs, "tabPageDocs", "Documentation", pageSize, new Panel(),
                DTitle("Styles of the exported documentation"), styles,
                DFlow(this.btnDefaultDoc, this.btnResetDocCb, this.cbExportFormatAll),
                DTitle("Sections to export"), sections,
                DFlow(this.btnDocExport, this.btnDocServiceExport, this.btnFeedback11));

            // About page
            this.textBox1 = DMemo(new TextBox(), "textBox1", true);
            this.textBox1.WordWrap = true;
            this.textBox1.ScrollBars = ScrollBars.Vertical;
            this.tbAboutMessage = DMemo(new TextBox(), "tbAboutMessage", false);
            this.tbAboutMessage.WordWrap = true;
            this.tbAboutMessage.ScrollBars = ScrollBars.Vertical;
            this.cbEnquiry = DChk(new CheckBox(), "cbEnquiry", "This is an enquiry; reply to:", false);
            this.cbEnquiry.CheckedChanged += this.cbEnquiry_CheckedChanged;
            this.tbAboutEmail = DTxt(new TextBox(), "tbAboutEmail", 250);
            this.tbAboutEmail.Enabled = false;
            this.tbEnquiryAttach = DTxt(new TextBox(), "tbEnquiryAttach", 300);
            this.tbEnquiryAttach.ReadOnly = true;
            this.btnEnquiryAttach = DBtn(new Button(), "btnEnquiryAttach", "Attach...", this.btnEnquiryAttach_Click);
            this.btnClearAttach = DBtn(new Button(), "btnClearAttach", "Clear", this.btnClearAttach_Click);
            this.tlpEnquiryAttach = DRows("tlpEnquiryAttach", DFlow(DLbl("Attachment:"), this.tbEnquiryAttach, this.btnEnquiryAttach, this.btnClearAttach));
            this.tlpEnquiryAttach.Enabled = false;
            this.btnSendEnquiry = DBtn(new Button(), "btnSendEnquiry", "Send", this.btnSendEnquiry_Click);
            this.btnUpdate = DBtn(new Button(), "btnUpdate", "Check for updates", this.btnUpdate_Click);
            this.linkLabel1 = new LinkLabel();
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Text = "Website";
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Margin = new Padding(3, 8, 3, 0);
            this.linkLabel1.LinkClicked += this.linkLabel1_LinkClicked;
            FlowLayoutPanel send = DFlow(this.btnSendEnquiry);
            send.Dock = DockStyle.Bottom;
            DPage(this.tabPageAbout, "tabPageAbout", "About", pageSize,
                DStack(true, DBlock("About", this.textBox1),
                    DBlock("Feedback or enquiry", this.tbAboutMessage, DFlow(this.cbEnquiry, this.tbAboutEmail), this.tlpEnquiryAttach, send)),
                DFlow(this.btnUpdate, this.linkLabel1));

            // Main tabs and form
            this.tabMenu.Name = "tabMenu";
            this.tabMenu.Dock = DockStyle.Fill;
            this.tabMenu.Size = new Size(1280, 800);
            this.tabMenu.TabPages.AddRange(new TabPage[] {
                this.tabPageModel, this.tabPageFurtherAnalysis, this.tabPageConfigure, this.tabPageSearch, this.tabPageTree,
                this.tabPageCompare, this.tabPageM, this.tabPageDMV, this.tabPageService, this.tabPageSetting,
                this.tabPageDocs, this.tabPageAbout });
            this.tabMenu.Deselecting += this.tabMenu_Deselecting;
            this.ClientSize = new Size(1280, 800);
            this.Controls.Add(this.tabMenu);
            this.Name = "Form1";
            this.Text = "Power BI Helper";
            this.Load += this.Form1_Load;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// A 16x16 image filled with one colour, for the model image list.
        /// </summary>
        private static Bitmap DIcon(Color color)
        {
            Bitmap b = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(b))
            {
                g.Clear(Color.Transparent);
                using (SolidBrush brush = new SolidBrush(color))
                {
                    g.FillRectangle(brush, 3, 3, 10, 10);
                }
            }
            return b;
        }

        /// <summary>
        /// Adds a menu item to a context menu, with its click handler when one is given.
        /// </summary>
        private static ToolStripMenuItem DItem(ContextMenuStrip menu, string name, string text, EventHandler click)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text);
            item.Name = name;
            if (click != null)
            {
                item.Click += click;
            }
            menu.Items.Add(item);
            return item;
        }

        private static Button DBtn(Button b, string name, string text, EventHandler click)
        {
            b.Name = name;
            b.Text = text;
            b.AutoSize = true;
            b.UseVisualStyleBackColor = true;
            if (click != null)
            {
                b.Click += click;
            }
            return b;
        }

        /// <summary>
        /// A small "Feedback" button that opens the about page.
        /// </summary>
        private Button DFeedback(Button b, string name)
        {
            return DBtn(b, name, "Feedback", this.NavigateToAboutPage);
        }

        /// <summary>
        /// A caption label for a flow or table row.
        /// </summary>
        private static Label DLbl(string text)
        {
            Label l = new Label();
            l.Text = text;
            l.AutoSize = true;
            l.Margin = new Padding(3, 8, 3, 0);
            return l;
        }

        /// <summary>
        /// A label that shows a value the code fills in; it starts empty.
        /// </summary>
        private static Label DVal(Label l, string name)
        {
            l.Name = name;
            l.Text = "";
            l.AutoSize = true;
            l.Margin = new Padding(3, 8, 9, 0);
            l.Font = new Font(l.Font, FontStyle.Bold);
            return l;
        }

        private static Label DTitle(string text)
        {
            Label l = DLbl(text);
            l.Font = new Font(l.Font, FontStyle.Bold);
            l.Dock = DockStyle.Top;
            l.Padding = new Padding(0, 6, 0, 3);
            return l;
        }

        private static TextBox DTxt(TextBox t, string name, int width)
        {
            t.Name = name;
            t.Width = width;
            return t;
        }

        /// <summary>
        /// A multi-line text box that fills its place, in a fixed-width font.
        /// </summary>
        private static TextBox DMemo(TextBox t, string name, bool readOnly)
        {
            t.Name = name;
            t.Multiline = true;
            t.ReadOnly = readOnly;
            t.ScrollBars = ScrollBars.Both;
            t.WordWrap = false;
            t.Dock = DockStyle.Fill;
            t.Font = new Font(FontFamily.GenericMonospace, 9f);
            return t;
        }

        private static CheckBox DChk(CheckBox c, string name, string text, bool check)
        {
            c.Name = name;
            c.Text = text;
            c.AutoSize = true;
            c.Checked = check;
            c.Margin = new Padding(3, 6, 3, 3);
            return c;
        }

        private static RadioButton DRadio(RadioButton r, string name, string text, bool check)
        {
            r.Name = name;
            r.Text = text;
            r.AutoSize = true;
            r.Checked = check;
            return r;
        }

        private static ComboBox DCmb(ComboBox c, string name, int width)
        {
            c.Name = name;
            c.Width = width;
            c.DropDownStyle = ComboBoxStyle.DropDownList;
            return c;
        }

        private static ProgressBar DProgress(ProgressBar p, string name)
        {
            p.Name = name;
            p.Size = new Size(200, 20);
            p.Margin = new Padding(3, 6, 3, 3);
            return p;
        }

        private static TreeView DTree(TreeView t, string name)
        {
            t.Name = name;
            t.Dock = DockStyle.Fill;
            t.HideSelection = false;
            return t;
        }

        private static WebBrowser DWeb(WebBrowser w, string name)
        {
            w.Name = name;
            w.Dock = DockStyle.Fill;
            return w;
        }

        /// <summary>
        /// A read-only grid that fills its place; whole rows are selected when fullRow is true.
        /// </summary>
        private static void DGrid(DataGridView g, string name, bool fullRow)
        {
            g.Name = name;
            g.Dock = DockStyle.Fill;
            g.AllowUserToAddRows = false;
            g.AllowUserToDeleteRows = false;
            g.ReadOnly = true;
            g.BackgroundColor = SystemColors.Window;
            g.SelectionMode = fullRow ? DataGridViewSelectionMode.FullRowSelect : DataGridViewSelectionMode.RowHeaderSelect;
        }

        /// <summary>
        /// A flow of controls docked at the top, wrapping when the width runs out.
        /// </summary>
        private static FlowLayoutPanel DFlow(params Control[] controls)
        {
            FlowLayoutPanel f = new FlowLayoutPanel();
            f.Dock = DockStyle.Top;
            f.AutoSize = true;
            f.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            f.Controls.AddRange(controls);
            return f;
        }

        /// <summary>
        /// Adds fill to parent, filling it, and the edge controls docked (top or bottom) around it,
        /// in the order given from the top.
        /// </summary>
        private static Control DDock(Control parent, Control fill, params Control[] edges)
        {
            fill.Dock = DockStyle.Fill;
            parent.Controls.Add(fill);
            for (int i = edges.Length - 1; i >= 0; i--)
            {
                if (edges[i].Dock == DockStyle.None)
                {
                    edges[i].Dock = DockStyle.Top;
                }
                parent.Controls.Add(edges[i]);
            }
            return parent;
        }

        /// <summary>
        /// A panel with a caption at the top, fill below it, and optional edge controls.
        /// </summary>
        private static Control DBlock(string caption, Control fill, params Control[] edges)
        {
            Label title = new Label();
            title.Text = caption;
            title.Dock = DockStyle.Top;
            title.Height = 20;
            title.TextAlign = ContentAlignment.MiddleLeft;
            title.Font = new Font(title.Font, FontStyle.Bold);
            Control[] all = new Control[edges.Length + 1];
            all[0] = title;
            edges.CopyTo(all, 1);
            return DDock(new Panel(), fill, all);
        }

        /// <summary>
        /// Fills a tab page: names and sizes it, then docks the content.
        /// </summary>
        private static TabPage DPage(TabPage page, string name, string text, Size size, Control fill, params Control[] edges)
        {
            page.Name = name;
            page.Text = text;
            page.Size = size;
            page.Padding = new Padding(3);
            page.UseVisualStyleBackColor = true;
            DDock(page, fill, edges);
            return page;
        }

        /// <summary>
        /// Sets up a split container with the given content; the splitter starts at 1/part of the
        /// width (vertical) or height (horizontal). The explicit size lets the splitter distance be
        /// set before the form is laid out.
        /// </summary>
        private static SplitContainer DSplit(SplitContainer s, string name, Orientation orientation, int part, Control one, Control two)
        {
            s.Name = name;
            s.Orientation = orientation;
            s.Size = new Size(1000, 600);
            s.SplitterDistance = (orientation == Orientation.Vertical ? s.Width : s.Height) / part;
            s.Dock = DockStyle.Fill;
            one.Dock = two.Dock = DockStyle.Fill;
            s.Panel1.Controls.Add(one);
            s.Panel2.Controls.Add(two);
            return s;
        }

        /// <summary>
        /// Equal shares of a table panel for the given controls: side by side when across is true,
        /// otherwise one above the other.
        /// </summary>
        private static TableLayoutPanel DStack(bool across, params Control[] controls)
        {
            TableLayoutPanel t = new TableLayoutPanel();
            t.Dock = DockStyle.Fill;
            t.ColumnCount = across ? controls.Length : 1;
            t.RowCount = across ? 1 : controls.Length;
            for (int i = 0; i < controls.Length; i++)
            {
                if (across)
                {
                    t.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / controls.Length));
                }
                else
                {
                    t.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / controls.Length));
                }
                controls[i].Dock = DockStyle.Fill;
                t.Controls.Add(controls[i], across ? i : 0, across ? 0 : i);
            }
            if (across)
            {
                t.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            }
            else
            {
                t.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            }
            return t;
        }

        /// <summary>
        /// An auto-sized table panel docked at the top, with one row per given control.
        /// </summary>
        private static TableLayoutPanel DRows(string name, params Control[] rows)
        {
            TableLayoutPanel t = new TableLayoutPanel();
            if (name != null)
            {
                t.Name = name;
            }
            t.Dock = DockStyle.Top;
            t.AutoSize = true;
            t.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            t.ColumnCount = 1;
            t.RowCount = 0;
            foreach (Control row in rows)
            {
                DRow(t, row);
            }
            return t;
        }

        /// <summary>
        /// Adds a row of cells to a table panel; a null cell is left empty.
        /// </summary>
        private static void DRow(TableLayoutPanel t, params Control[] cells)
        {
            int row = t.RowCount++;
            t.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            while (t.ColumnCount < cells.Length)
            {
                t.ColumnCount++;
            }
            for (int i = 0; i < cells.Length; i++)
            {
                if (cells[i] != null)
                {
                    if (cells[i] is FlowLayoutPanel)
                    {
                        cells[i].Dock = DockStyle.Fill;
                    }
                    t.Controls.Add(cells[i], i, row);
                }
            }
        }

        /// <summary>
        /// A captioned group of check boxes, one under another.
        /// </summary>
        private static GroupBox DGroup(string text, params Control[] controls)
        {
            FlowLayoutPanel f = DFlow(controls);
            f.FlowDirection = FlowDirection.TopDown;
            f.WrapContents = false;
            f.Dock = DockStyle.Fill;
            GroupBox g = new GroupBox();
            g.Text = text;
            g.Size = new Size(260, 40 + 26 * controls.Length);
            g.Controls.Add(f);
            return g;
        }
    }
}
