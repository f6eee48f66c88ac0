/*
 * Holds the state of the main window. This includes working text and a list of table names. It
 * also includes a Power BI REST client with one DataTable per kind of service object, a pair of
 * workspace ids with matching flags, a tabular server connection with its connection string and
 * port, a user name shared across the process, and the window's controls. The DataTables and the
 * table-name list are allocated when the form is constructed. Every flag starts false, htmlOutput
 * starts as an empty string, and every other reference field starts null. The using aliases fix
 * short names to one namespace where imported namespaces overlap, as with Formatting, which both
 * System.Xml and Newtonsoft.Json define.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.IO.Compression;
using System.Management;
using System.Net.Http;
using System.Reflection.Emit;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using System.Web;
using System.Web.UI.WebControls;
using Microsoft.AnalysisServices;
using System.Xml;
using Microsoft.AnalysisServices.AdomdClient;
using Microsoft.Rest;
using Microsoft.PowerBI.Api.V2;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using System.Data;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using DataColumn = System.Data.DataColumn;
using WebBrowser = System.Windows.Forms.WebBrowser;
using Microsoft.AnalysisServices.Tabular;
using Partition = Microsoft.AnalysisServices.Tabular.Partition;
using SearchOption = System.IO.SearchOption;
using Table = Microsoft.AnalysisServices.Tabular.Table;
using System.Runtime.Remoting.Services;
using Formatting = Newtonsoft.Json.Formatting;
using System.Security.Cryptography.X509Certificates;
using Column = Microsoft.AnalysisServices.Tabular.Column;
using System.Drawing.Drawing2D;
using System.Diagnostics.Eventing;
using System.Runtime.Remoting.Metadata.W3cXsd2001;


namespace Power_BI_Helper_Application
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Has no initializer, so it holds null rather than an empty string until something assigns
        /// it, and any read before that must allow for null.
        /// </summary>
        string fileText;
        /// <summary>
        /// The explicit false is the same value a bool field gets by default, so each new form
        /// starts with this flag cleared.
        /// </summary>
        bool loadprocess = false;
        /// <summary>
        /// Allocated with the form, so it is empty rather than null from the start. A
        /// List&lt;string&gt; keeps insertion order and accepts the same name twice, so nothing
        /// here prevents duplicate entries.
        /// </summary>
        List<String> AllTables = new List<string>();

        /// <summary>
        /// Starts as an empty string rather than null, so calls such as Length or Contains on it
        /// succeed before any text has been built.
        /// </summary>
        string htmlOutput = "";
        



        /// <summary>
        /// Typed as the V2 Power BI REST client and null until assigned, so any call through it
        /// needs an instance to have been created first.
        /// </summary>
        private PowerBIClient client;
        /// <summary>
        /// Each of these ten DataTables is its own instance, created with the form with no columns
        /// and no rows. Adding columns to one, filling it or clearing it leaves the other nine
        /// unchanged.
        /// </summary>
        private DataTable dtGroups = new DataTable();
        private DataTable dtReports = new DataTable();
        private DataTable dtDataflows = new DataTable();
        private DataTable dtDashboards = new DataTable();
        private DataTable dtDatasets = new DataTable();
        private DataTable dtApps = new DataTable();
        private DataTable dtAFs = new DataTable();
        private DataTable dtGateways = new DataTable();
        private DataTable dtDataSources = new DataTable();
        private DataTable dtMeasures = new DataTable();
        /// <summary>
        /// Null until assigned. Because it is a string, an empty name and an unset one are
        /// different states.
        /// </summary>
        private string DBName;
        /// <summary>
        /// Both selection flags start false and are plain fields. Nothing in these declarations
        /// ties them to fromWSId or toWSId, so changing an id does not reset a flag unless code
        /// assigns it.
        /// </summary>
        private bool fromWSSelectionReady = false;
        private bool toWSSelectionReady = false;
        /// <summary>
        /// Both ids start null. Being plain strings, they are not checked for form or length when
        /// assigned.
        /// </summary>
        private string fromWSId;
        private string toWSId;

        /// <summary>
        /// Written with its full namespace because both Microsoft.AnalysisServices and
        /// Microsoft.AnalysisServices.Tabular are imported and each defines a Server type, so the
        /// short name would be ambiguous; this is the tabular one.
        /// </summary>
        Microsoft.AnalysisServices.Tabular.Server server; // AMO connection
        /// <summary>
        /// Null until assigned and kept apart from server, so assigning a new string does not by
        /// itself change a Server object that is already connected.
        /// </summary>
        string ConnectionString;
        /// <summary>
        /// Port of the local model of the chosen Power BI Desktop file, as text. It is null until
        /// a local model is chosen, and stays unused for an XMLA endpoint.
        /// </summary>
        string port;
  

        /// <summary>
        /// Static, so one value is shared by every Form1 instance in the process and outlives any
        /// single form. Being public, any class can read or overwrite it as Form1.username, and it
        /// starts null.
        /// </summary>
        public static string username;

        /// <summary>
        /// From here on every control type is fully qualified. System.Web.UI.WebControls is also
        /// imported and defines Label, TextBox, Button, CheckBox, RadioButton, Panel, ListBox and
        /// TreeView, so the short names would clash. Each control field is null until an instance
        /// is created for it.
        /// </summary>
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TabControl tabMenu;
        private System.Windows.Forms.TabPage tabPageConfigure;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.TabPage tabPageAbout;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.TextBox textBox3;
        private System.Windows.Forms.LinkLabel linkLabel2;
        private System.Windows.Forms.LinkLabel linkLabel3;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.TabPage tabPageTree;
        private System.Windows.Forms.TreeView tvwContent;
        private System.Windows.Forms.TabPage tabPageSearch;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.TextBox txtTerm;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.TabPage tabPageModel;
        private System.Windows.Forms.Button btnModel;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox txtMeasureExpression;
        private System.Windows.Forms.TreeView tvwMeasureDependency;
        private System.Windows.Forms.LinkLabel linkLabel4;
        private System.Windows.Forms.PictureBox pictureBox4;
        private System.Windows.Forms.Label lblOpenPbiDesktop;
        private System.Windows.Forms.LinkLabel linkLabel5;
        private System.Windows.Forms.PictureBox pictureBox5;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Button btnTblSearch;
        private System.Windows.Forms.TextBox txttblsearch;
        private System.Windows.Forms.CheckBox chktblsearchdesc;
        private System.Windows.Forms.CheckBox chkSearchColumn;
        private System.Windows.Forms.Button btnSearchColumn;
        private System.Windows.Forms.TextBox txtSearchColumn;
        private System.Windows.Forms.CheckBox chkMeasureSearch;
        private System.Windows.Forms.Button btnMeasureSearch;
        private System.Windows.Forms.TextBox txtMeasureSearch;
        private System.Windows.Forms.TabPage tabPageM;
        private System.Windows.Forms.Button btnExtractM;
        private System.Windows.Forms.Button btnCopyMScript;
        private System.Windows.Forms.CheckBox chkSelectAllM;
        private System.Windows.Forms.Button btnSaveMScript;
        /// <summary>
        /// saveFileM, saveFileModel, sfdExportService and saveExportTable are separate
        /// SaveFileDialog instances. Each keeps its own FileName and Filter between showings
        /// instead of sharing them.
        /// </summary>
        private System.Windows.Forms.SaveFileDialog saveFileM;
        private System.Windows.Forms.LinkLabel linkLabel6;
        private System.Windows.Forms.PictureBox pictureBox6;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TabPage tabPageFurtherAnalysis;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.ComboBox cmbModelsList;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.Label label17;
        /// <summary>
        /// ilstIcons, ilstModel and ilstTabs are distinct ImageLists. An image index only has
        /// meaning within the list a control uses, so an index valid in one list may point to a
        /// different image, or none, in another.
        /// </summary>
        private System.Windows.Forms.ImageList ilstIcons;
        private System.Windows.Forms.Button btnExportToDocument;
        private System.Windows.Forms.SaveFileDialog saveFileModel;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.ListBox lbxRoles;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.ListBox lbxRoleTables;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.TextBox txtRoleExpression;
        private System.Windows.Forms.Button btnBeautifyM;
        private System.Windows.Forms.Button btnUpdate;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.DataGridView dgvColumnSizes;
        private System.Windows.Forms.TabPage tabPageService;
        private System.Windows.Forms.DataGridView dgvService;
        private System.Windows.Forms.Button btnConnectService;
        private System.Windows.Forms.DataGridView dgvReports;
        private System.Windows.Forms.CheckBox chkDownloadReports;
        private System.Windows.Forms.ProgressBar progressBarService;
        private System.Windows.Forms.Label label27;
        private System.Windows.Forms.ProgressBar progressBarReport;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.TextBox txtDownloadFolder;
        private System.Windows.Forms.Button btnChangeUser;
        private System.Windows.Forms.Label label29;
        private System.Windows.Forms.Label label28;
        private System.Windows.Forms.TextBox txtCurrentUser;
        private System.Windows.Forms.CheckBox chkAsAdmin;
        private System.Windows.Forms.TextBox txtXmlaEndpoint;
        private System.Windows.Forms.CheckBox chkXMLA;
        private System.Windows.Forms.TextBox txtFileToPublish;
        private System.Windows.Forms.Button btnPublish;
        private System.Windows.Forms.Button btnSelectFileToPublish;
        /// <summary>
        /// openFileDialog1, ofdPublishPBIX and ofdCompare are three separate OpenFileDialog
        /// instances, so a file chosen in one does not change the FileName of the others.
        /// </summary>
        private System.Windows.Forms.OpenFileDialog ofdPublishPBIX;
        private System.Windows.Forms.TextBox txtFileNameToPublish;
        private System.Windows.Forms.Label lblPublishName;
        private System.Windows.Forms.Label lblFileToPublish;
        private System.Windows.Forms.ProgressBar progressBarPublish;
        private System.Windows.Forms.Label lblPublishingProcess;
        private System.Windows.Forms.Button btnServiceExport;
        private System.Windows.Forms.SaveFileDialog sfdExportService;
        /// <summary>
        /// tabMenu, tbcServiceObjects, tabControl1, tabControlCompare and tabControl2 are separate
        /// TabControls. A Windows Forms control has a single parent, so any TabPage sits in only
        /// one of them at a time.
        /// </summary>
        private System.Windows.Forms.TabControl tbcServiceObjects;
        private System.Windows.Forms.TabPage tbpReports;
        private System.Windows.Forms.TabPage tbpDatasets;
        private System.Windows.Forms.DataGridView dgvDatasets;
        private System.Windows.Forms.TabPage tbpDashboards;
        private System.Windows.Forms.DataGridView dgvDashboards;
        private System.Windows.Forms.TabPage tbpDataflows;
        private System.Windows.Forms.DataGridView dgvDataflows;
        private System.Windows.Forms.Label label31;
        private System.Windows.Forms.Label label30;
        private System.Windows.Forms.LinkLabel linkLabel8;
        private System.Windows.Forms.PictureBox pictureBox10;
        private System.Windows.Forms.LinkLabel linkLabel9;
        private System.Windows.Forms.PictureBox pictureBox11;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tbpWS;
        private System.Windows.Forms.TabPage tbpApp;
        private System.Windows.Forms.DataGridView dgvApps;
        private System.Windows.Forms.TabPage tbpAFs;
        private System.Windows.Forms.DataGridView dgvAFs;
        private System.Windows.Forms.TabPage tbpGateways;
        private System.Windows.Forms.DataGridView dgvGW;
        private System.Windows.Forms.TabPage tbpDataSources;
        private System.Windows.Forms.DataGridView dgvDataSources;
        private System.Windows.Forms.DataGridView dgvMeasures;
        private System.Windows.Forms.DataGridView dgvTables;
        private System.Windows.Forms.DataGridView dgvColumns;
        private System.Windows.Forms.CheckBox chkColSearchAllTables;
        private System.Windows.Forms.CheckBox chkMeasureSearchAllTables;
        private System.Windows.Forms.Button btnExportTable;
        private System.Windows.Forms.SaveFileDialog saveExportTable;
        private System.Windows.Forms.DataGridView dgvUsedColumns;
        private System.Windows.Forms.DataGridView dgvNotUsedColumns;
        private System.Windows.Forms.Label label32;
        private System.Windows.Forms.Label label34;
        private System.Windows.Forms.Label label33;
        private System.Windows.Forms.DataGridView dgvVisuals;
        private System.Windows.Forms.DataGridView dgvPages;
        private System.Windows.Forms.TextBox textBox5;
        private System.Windows.Forms.PictureBox pictureBox13;
        private System.Windows.Forms.PictureBox pictureBox15;
        private System.Windows.Forms.PictureBox pictureBox14;
        private System.Windows.Forms.PictureBox pictureBox16;
        private System.Windows.Forms.PictureBox pictureBox19;
        private System.Windows.Forms.Label label36;
        private System.Windows.Forms.DataGridView dgvNotUsedTables;
        private System.Windows.Forms.PictureBox pictureBox18;
        private System.Windows.Forms.Label label35;
        private System.Windows.Forms.DataGridView dgvUsedTables;
        private System.Windows.Forms.Label lblPBIXFilePath;
        private System.Windows.Forms.Label label37;
        private System.Windows.Forms.Label lblPBIXFileName;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.PictureBox pictureBox20;
        private System.Windows.Forms.DataGridView dgvSearchResult;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label38;
        private System.Windows.Forms.DataGridView dgvBookmarksS;
        private System.Windows.Forms.Button btnExport;
        private System.Windows.Forms.PictureBox pbxCopyPort;
        private System.Windows.Forms.TreeView tvwHigherCalcs;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.TreeView tvwLowerCalcs;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.ImageList ilstModel;
        private System.Windows.Forms.TextBox txtTableExpression;
        private System.Windows.Forms.Label label39;
        private System.Windows.Forms.TextBox txtColumnExpression;
        private System.Windows.Forms.Label label40;
        private System.Windows.Forms.Label label44;
        private System.Windows.Forms.Label label43;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.DataGridView dgvColumnDependency;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.DataGridView dgvTableDependency;
        private System.Windows.Forms.DataGridView dgvRelationships;
        private System.Windows.Forms.Label label41;
        private System.Windows.Forms.TabPage tabPageDMV;
        private System.Windows.Forms.DataGridView dgvDMVs;
        private System.Windows.Forms.DataGridView dgvDMVResult;
        private System.Windows.Forms.Label label42;
        private System.Windows.Forms.Label label45;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.PictureBox pictureBox7;
        private System.Windows.Forms.ImageList ilstTabs;
        private System.Windows.Forms.PictureBox pictureBox8;
        private System.Windows.Forms.PictureBox pictureBox9;
        private System.Windows.Forms.PictureBox pictureBox12;
        private System.Windows.Forms.PictureBox pictureBox21;
        private System.Windows.Forms.PictureBox pictureBox17;
        private System.Windows.Forms.PictureBox pictureBox22;
        private System.Windows.Forms.PictureBox pictureBox24;
        private System.Windows.Forms.PictureBox pictureBox23;
        private System.Windows.Forms.PictureBox pictureBox25;
        private System.Windows.Forms.PictureBox pictureBox28;
        private System.Windows.Forms.PictureBox pictureBox27;
        private System.Windows.Forms.PictureBox pictureBox26;
        private System.Windows.Forms.PictureBox pictureBox29;
        /// <summary>
        /// toolTipValue and ttDgvTable, declared further down, are two separate ToolTip components.
        /// Each stores its own text per control, so a tip set through one is not shown by the
        /// other.
        /// </summary>
        private System.Windows.Forms.ToolTip toolTipValue;
        private System.Windows.Forms.Label label47;
        private System.Windows.Forms.Label label48;
        private System.Windows.Forms.OpenFileDialog ofdCompare;
        private System.Windows.Forms.LinkLabel linkLabel7;
        private System.Windows.Forms.PictureBox pictureBox30;
        private System.Windows.Forms.Label label50;
        private System.Windows.Forms.LinkLabel linkLabel11;
        private System.Windows.Forms.TabPage tabPageCompare;
        private System.Windows.Forms.Label label53;
        private System.Windows.Forms.Label lblFileNameCompare;
        private System.Windows.Forms.Label label55;
        private System.Windows.Forms.Label lblFilePathCompare;
        private System.Windows.Forms.Label label49;
        private System.Windows.Forms.Label lblFileNameCopy;
        private System.Windows.Forms.Label label51;
        private System.Windows.Forms.Label lblFilePathCopy;
        private System.Windows.Forms.Button btnPBIXToCompare;
        /// <summary>
        /// The compare controls come in pairs, such as dgvPages1stFile with dgvPages2ndFile,
        /// dgvVisuals1stFile with dgvVisuals2ndFile, dgvBookmarks1stFile with dgvBookmarks2ndFile,
        /// and tvw1stFile with tvw2ndFile. They are independent fields, so filling one side leaves
        /// the other as it was.
        /// </summary>
        private System.Windows.Forms.TabControl tabControlCompare;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.PictureBox pictureBox35;
        private System.Windows.Forms.DataGridView dgvBookmarks2ndFile;
        private System.Windows.Forms.Label label57;
        private System.Windows.Forms.PictureBox pictureBox37;
        private System.Windows.Forms.PictureBox pictureBox38;
        private System.Windows.Forms.Label label58;
        private System.Windows.Forms.Label label59;
        private System.Windows.Forms.DataGridView dgvVisuals2ndFile;
        private System.Windows.Forms.DataGridView dgvPages2ndFile;
        private System.Windows.Forms.PictureBox pictureBox31;
        private System.Windows.Forms.DataGridView dgvBookmarks1stFile;
        private System.Windows.Forms.Label label52;
        private System.Windows.Forms.PictureBox pictureBox33;
        private System.Windows.Forms.PictureBox pictureBox34;
        private System.Windows.Forms.Label label54;
        private System.Windows.Forms.Label label56;
        private System.Windows.Forms.DataGridView dgvVisuals1stFile;
        private System.Windows.Forms.DataGridView dgvPages1stFile;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TreeView tvw1stFile;
        private System.Windows.Forms.TreeView tvw2ndFile;
        private System.Windows.Forms.PictureBox pictureBox32;
        private System.Windows.Forms.PictureBox pictureBox36;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.PictureBox pictureBox39;
        private System.Windows.Forms.Button btnServiceExportMeta;
        private System.Windows.Forms.Button btnExportDMV;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel5;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel7;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel6;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel9;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel8;
        private System.Windows.Forms.Button btnExportMetadata;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel11;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel12;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel10;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel14;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel13;
        private System.Windows.Forms.SplitContainer splitContainer5;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel16;
        private System.Windows.Forms.SplitContainer splitContainer3;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel17;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel18;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel15;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel22;
        private System.Windows.Forms.SplitContainer splitContainer4;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel20;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel21;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel19;
        private System.Windows.Forms.SplitContainer splitContainer6;
        private System.Windows.Forms.SplitContainer splitContainer7;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel27;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel26;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel24;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel25;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel23;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel29;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel28;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel34;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel31;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel32;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel30;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel33;
        private System.Windows.Forms.SplitContainer splitContainer9;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel40;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel37;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel35;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel36;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel38;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel41;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel52;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel53;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel51;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel43;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel50;
        private System.Windows.Forms.SplitContainer splitContainer15;
        private System.Windows.Forms.SplitContainer splitContainer13;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel42;
        private System.Windows.Forms.SplitContainer splitContainer10;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel44;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel45;
        private System.Windows.Forms.SplitContainer splitContainer14;
        private System.Windows.Forms.SplitContainer splitContainer11;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel49;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel48;
        private System.Windows.Forms.SplitContainer splitContainer12;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel46;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel47;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel54;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel56;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel62;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel61;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel60;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel55;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel59;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel58;
        private System.Windows.Forms.SplitContainer splitContainer16;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel57;
        private System.Windows.Forms.TableLayoutPanel tlpServiceFunctions;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel66;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel63;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel64;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel67;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel71;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel72;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel70;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel68;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel69;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel80;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel76;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel79;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel77;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel78;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel73;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel75;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel74;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel83;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel82;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel81;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel91;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel90;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel89;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel88;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel87;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel86;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel85;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel84;
        private System.Windows.Forms.SplitContainer splitContainer17;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel93;
        private System.Windows.Forms.SplitContainer splitContainer18;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel92;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel94;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel95;
        private System.Windows.Forms.Button btnMAExportMeta;
        private System.Windows.Forms.Label label60;
        private System.Windows.Forms.GroupBox groupBox1;
        /// <summary>
        /// rbCanBeHidden is private while its counterpart rbCanBeDeleted further down is public.
        /// Radio buttons with the same parent clear each other when one is checked, so if these two
        /// share a container at most one of them is checked at a time.
        /// </summary>
        private System.Windows.Forms.RadioButton rbCanBeHidden;
        private System.Windows.Forms.Panel panel1;
        /// <summary>
        /// cmsNotUsedCol, cmsMDaxFormat, cmsTDaxFormat and cmsCDaxFormat are four separate
        /// ContextMenuStrip instances. A ToolStripMenuItem can belong to only one strip at a time,
        /// which is why every menu item below is its own field.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip cmsNotUsedCol;
        private System.Windows.Forms.ToolStripMenuItem miDeleteColumn;
        private System.Windows.Forms.ToolStripMenuItem miHideColumn;
        private System.Windows.Forms.ToolStripMenuItem miSelectAll;
        private System.Windows.Forms.TextBox txtboxVisDir;
        private System.Windows.Forms.Button btnOpenPBIX;
        private System.Windows.Forms.CheckBox visBackupCheck;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel96;
        private System.Windows.Forms.Button btnVisDirectory;
        /// <summary>
        /// The only public control field in the class, so code outside Form1 that holds a Form1
        /// reference can read or set its Checked state directly.
        /// </summary>
        public System.Windows.Forms.RadioButton rbCanBeDeleted;
        private System.Windows.Forms.TabPage tabPageSetting;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel99;
        private System.Windows.Forms.Label label63;
        private System.Windows.Forms.TextBox tbHtmlDir;
        private System.Windows.Forms.Button button8;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel98;
        private System.Windows.Forms.Label label62;
        private System.Windows.Forms.TextBox tbCsvDir;
        private System.Windows.Forms.Button button7;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel97;
        private System.Windows.Forms.Label label61;
        /// <summary>
        /// txtboxVisDir1 is a different TextBox from txtboxVisDir, declared earlier. The two hold
        /// separate text, and a value typed into one does not appear in the other unless code
        /// copies it.
        /// </summary>
        private System.Windows.Forms.TextBox txtboxVisDir1;
        private System.Windows.Forms.Button button5;
        private System.Windows.Forms.CheckBox cbDisplayBackup;
        private System.Windows.Forms.Label label64;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel100;
        private System.Windows.Forms.Button button9;
        private System.Windows.Forms.LinkLabel linkLabel12;
        private System.Windows.Forms.TextBox txtApplicationId1;
        /// <summary>
        /// visBackupCheck1 and visBackupCheck are two separate CheckBoxes, each with its own
        /// Checked state.
        /// </summary>
        private System.Windows.Forms.CheckBox visBackupCheck1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel101;
        private System.Windows.Forms.Button button10;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel102;
        private System.Windows.Forms.TextBox tbSearchDMV;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel103;
        private System.Windows.Forms.Label label66;
        private System.Windows.Forms.TextBox tbMDir;
        private System.Windows.Forms.Button button12;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel104;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel106;
        private System.Windows.Forms.Label label68;
        private System.Windows.Forms.Label label67;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel105;
        private System.Windows.Forms.Label label69;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel107;
        private System.Windows.Forms.Label label71;
        private System.Windows.Forms.Button button13;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel108;
        private System.Windows.Forms.Label label65;
        private System.Windows.Forms.TextBox tbServiceReportDir;
        private System.Windows.Forms.Button button14;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel109;
        private System.Windows.Forms.LinkLabel linkLabel13;
        private System.Windows.Forms.PictureBox pictureBox40;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel110;
        private System.Windows.Forms.Label label70;
        private System.Windows.Forms.TableLayoutPanel tlpExportAudit;
        /// <summary>
        /// startDatePicker and endDatePicker are independent DateTimePickers. Each keeps its own
        /// Value, MinDate and MaxDate.
        /// </summary>
        private System.Windows.Forms.DateTimePicker endDatePicker;
        private System.Windows.Forms.DateTimePicker startDatePicker;
        private System.Windows.Forms.Label label72;
        private System.Windows.Forms.Label label73;
        private System.Windows.Forms.Button btnExportAudit;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel112;
        private System.Windows.Forms.Button button15;
        private System.Windows.Forms.TextBox tbAuditPath;
        private System.Windows.Forms.CheckBox cbAuditZip;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel113;
        private System.Windows.Forms.Label label74;
        /// <summary>
        /// tbAuditPath1 and cbAuditZip1 are separate controls from tbAuditPath and cbAuditZip
        /// above. Their text and Checked state are held apart from those unless code copies them
        /// across.
        /// </summary>
        private System.Windows.Forms.TextBox tbAuditPath1;
        private System.Windows.Forms.Button button16;
        private System.Windows.Forms.CheckBox cbAuditZip1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel111;
        private System.Windows.Forms.CheckBox cbAllowRecordUsage;
        private System.Windows.Forms.CheckBox cbShowStartup;
        private System.Windows.Forms.ContextMenuStrip cmsMDaxFormat;
        private System.Windows.Forms.ToolStripMenuItem miMeasureFormat;
        private System.Windows.Forms.ContextMenuStrip cmsTDaxFormat;
        private System.Windows.Forms.ToolStripMenuItem miTableFormat;
        private System.Windows.Forms.ContextMenuStrip cmsCDaxFormat;
        private System.Windows.Forms.ToolStripMenuItem miColumnFormat;
        private System.Windows.Forms.TabPage tabPageDocs;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel114;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel116;
        private System.Windows.Forms.Label label76;
        private System.Windows.Forms.Label label75;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel115;
        private System.Windows.Forms.ComboBox cbTableFamily;
        private System.Windows.Forms.ComboBox cbTableSize;
        private System.Windows.Forms.ComboBox cbHeadSize;
        private System.Windows.Forms.ComboBox cbHeadFamily;
        private System.Windows.Forms.CheckBox cbTableBold;
        private System.Windows.Forms.CheckBox cbHeadBold;
        private System.Windows.Forms.CheckBox cbHeadItalic;
        private System.Windows.Forms.CheckBox cbTableItalic;
        private System.Windows.Forms.Label label77;
        private System.Windows.Forms.Label label78;
        private System.Windows.Forms.Button btnDocServiceExport;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel117;
        private System.Windows.Forms.Label label79;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel118;
        private System.Windows.Forms.Label label80;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel119;
        private System.Windows.Forms.Label label81;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel123;
        private System.Windows.Forms.Label label85;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel120;
        private System.Windows.Forms.Label label82;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel124;
        private System.Windows.Forms.Label label86;
        private System.Windows.Forms.CheckBox htmlOutBook;
        private System.Windows.Forms.Button btnDocExport;
        private System.Windows.Forms.CheckBox htmlOutPage;
        private System.Windows.Forms.CheckBox htmlOutVis;
        private System.Windows.Forms.CheckBox htmlOutListAll;
        private System.Windows.Forms.CheckBox htmlOutUnusedTable;
        private System.Windows.Forms.CheckBox htmlOutUnusedAll;
        private System.Windows.Forms.CheckBox htmlOutUsedTable;
        private System.Windows.Forms.CheckBox htmlOutUsedAll;
        private System.Windows.Forms.CheckBox htmlOutRelationship;
        private System.Windows.Forms.CheckBox htmlOutPartition;
        private System.Windows.Forms.CheckBox htmlOutMScript;
        private System.Windows.Forms.CheckBox htmlOutDSource;
        private System.Windows.Forms.CheckBox htmlOutGW;
        private System.Windows.Forms.CheckBox htmlOutConfig;
        private System.Windows.Forms.CheckBox htmlOutApp;
        private System.Windows.Forms.CheckBox htmlOutDF;
        private System.Windows.Forms.CheckBox htmlOutDSet;
        private System.Windows.Forms.CheckBox htmlOutDashboard;
        private System.Windows.Forms.CheckBox htmlOutReport;
        private System.Windows.Forms.CheckBox htmlOutWS;
        private System.Windows.Forms.Label label83;
        private System.Windows.Forms.Label label84;
        private System.Windows.Forms.TextBox txtFromWS;
        private System.Windows.Forms.Button btnFromWS;
        private System.Windows.Forms.Button btnCopyWS;
        private System.Windows.Forms.TextBox txtToWS;
        private System.Windows.Forms.Button btnToWS;
        private System.Windows.Forms.Button btnDefaultDoc;
        /// <summary>
        /// miFormatAll1, miFormatAll2 and miFormatAll3, together with miFormatAllT, miFormatAllC
        /// and miFormatAllM further down, are six distinct menu items. A ToolStripItem sits in one
        /// strip at a time, so each menu needs its own item even when two items look alike.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem miFormatAll1;
        private System.Windows.Forms.ToolStripMenuItem miFormatAll2;
        private System.Windows.Forms.ToolStripMenuItem miFormatAll3;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel122;
        private System.Windows.Forms.Label label87;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel121;
        private System.Windows.Forms.Label label88;
        private System.Windows.Forms.CheckBox cbExportFormatAll;
        private System.Windows.Forms.Button btnTableBgColor;
        private System.Windows.Forms.Button btnHeadColor;
        private System.Windows.Forms.Button btnTableColor;
        private System.Windows.Forms.Button btnHeadBgColor;
        /// <summary>
        /// A single ColorDialog instance whose Color property keeps the last chosen colour between
        /// showings. The next showing opens on that colour unless Color is set before it.
        /// </summary>
        private System.Windows.Forms.ColorDialog colorDialog1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel125;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel126;
        private System.Windows.Forms.LinkLabel linkLabel14;
        private System.Windows.Forms.PictureBox pictureBox41;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel127;
        private System.Windows.Forms.PictureBox pictureBox42;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel128;
        private System.Windows.Forms.PictureBox pictureBox43;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel130;
        private System.Windows.Forms.Label label89;
        private System.Windows.Forms.Label lblConnectionMode;
        private System.Windows.Forms.Button btnResetDocCb;
        private System.Windows.Forms.Button btnFormatAllDax;
        private System.Windows.Forms.ToolStripMenuItem miFormatAllT;
        private System.Windows.Forms.ToolStripMenuItem miFormatAllC;
        private System.Windows.Forms.ToolStripMenuItem miFormatAllM;
        private System.Windows.Forms.DataGridView dgvMScript;
        private System.Windows.Forms.TextBox txtMScript;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel129;
        /// <summary>
        /// Resolves to the Windows Forms browser control, as does the WebBrowser alias at the top.
        /// webBrowser1, wbMCompare1 and wbMCompare2 are separate instances, each loading its own
        /// document.
        /// </summary>
        private System.Windows.Forms.WebBrowser webBrowser1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel131;
        private System.Windows.Forms.PictureBox pictureBox44;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel132;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label46;
        private System.Windows.Forms.TextBox tbAboutEmail;
        private System.Windows.Forms.TextBox tbAboutMessage;
        private System.Windows.Forms.Label label90;
        private System.Windows.Forms.Button btnSendEnquiry;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel39;
        private System.Windows.Forms.CheckBox cbEnquiry;
        private System.Windows.Forms.TableLayoutPanel tlpEnquiryAttach;
        private System.Windows.Forms.Button btnEnquiryAttach;
        private System.Windows.Forms.TextBox tbEnquiryAttach;
        private System.Windows.Forms.Label label91;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel133;
        private System.Windows.Forms.Button btnClearAttach;
        /// <summary>
        /// btnFeedback1 to btnFeedback11 are eleven separate fields, not an array. Code that
        /// handles them alike has to refer to each one by name.
        /// </summary>
        private System.Windows.Forms.Button btnFeedback1;
        private System.Windows.Forms.Button btnFeedback2;
        private System.Windows.Forms.Button btnFeedback3;
        private System.Windows.Forms.Button btnFeedback4;
        private System.Windows.Forms.Button btnFeedback5;
        private System.Windows.Forms.Button btnFeedback6;
        private System.Windows.Forms.Button btnFeedback7;
        private System.Windows.Forms.Button btnFeedback8;
        private System.Windows.Forms.Button btnFeedback9;
        private System.Windows.Forms.Button btnFeedback10;
        private System.Windows.Forms.Button btnFeedback11;
        private System.Windows.Forms.ToolTip ttDgvTable;
        private System.Windows.Forms.TabControl tabControl2;
        private System.Windows.Forms.TabPage tabPage4;
        private System.Windows.Forms.TabPage tabPage5;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel65;
        private System.Windows.Forms.DataGridView dgvRLMeasures;
        private System.Windows.Forms.TextBox tbRLMeasure;
        private System.Windows.Forms.TextBox tbLiveSource;
        private System.Windows.Forms.TabPage tabPage6;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel134;
        /// <summary>
        /// cmbModelsList2 is a separate ComboBox from cmbModelsList, so each holds its own Items
        /// and its own selected index.
        /// </summary>
        private System.Windows.Forms.ComboBox cmbModelsList2;
        private System.Windows.Forms.Label label92;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel135;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel137;
        private System.Windows.Forms.DataGridView dgvRLMCompare2;
        private System.Windows.Forms.TextBox tbRLMCompare2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel136;
        private System.Windows.Forms.DataGridView dgvRLMCompare1;
        private System.Windows.Forms.TextBox tbRLMCompare1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel138;
        private System.Windows.Forms.WebBrowser wbMCompare1;
        private System.Windows.Forms.DataGridView dgvCompareM1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel139;
        private System.Windows.Forms.WebBrowser wbMCompare2;
        /// <summary>
        /// dgvCompareM1 and dgvCompareM2 pair with wbMCompare1 and wbMCompare2 only by name. The
        /// declarations create no link between a grid and a browser, so anything shown in one does
        /// not update the other.
        /// </summary>
        private System.Windows.Forms.DataGridView dgvCompareM2;
    }
}
