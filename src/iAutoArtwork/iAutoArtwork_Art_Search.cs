/*
 * Main window of the artwork tool: it lists iTunes sources, shows the chosen playlist's tracks by
 * album or by song, fills an image list with candidate artwork for the selected track through
 * googleSearch, and writes or removes artwork in iTunes through iCom. Selecting a source loads its
 * tracks, selecting a track starts a search, and selecting an image row enables the transfer or
 * delete button. iCom reports the end of a transfer or delete through events, and their handlers
 * then fix up the image rows. An automatic search walks every track row on a worker thread and
 * reaches the controls through small Invoke wrappers; while the _autoSearch field is set, most
 * list handlers return early and the controls stay locked.
 */
using System;
using System.Reflection;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Threading;

using System.Windows.Forms;

namespace iAutoArtwork
{
	/// <summary>
	/// Most handlers read the current selection of the three lists (sources, tracks, images) when
	/// they run. The only state kept between events is the few fields below.
	/// </summary>
	public class iAutoArtwork_Art_Search : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ListView listView_trackDisplay;
		private System.Windows.Forms.RadioButton radioButton_ByAlbum;
		private System.Windows.Forms.RadioButton radioButton_BySong;
		private System.Windows.Forms.Panel panel_StatusBar;
		private System.Windows.Forms.Label label_progressText;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Button button_resyncTracks;
		private System.Windows.Forms.GroupBox groupBox_Tracks;
		private System.Windows.Forms.Panel panel_leftBorder;
		private System.Windows.Forms.Panel panel_rightBorder;
		private System.Windows.Forms.Panel panel_Tracks_Top;
		private System.Windows.Forms.Panel panel_mainLeft;
		private System.Windows.Forms.Panel panel_mainRight;
		private System.Windows.Forms.Panel panel_mainTop;
		private System.Windows.Forms.Panel panel7;
		private System.Windows.Forms.GroupBox groupBox_Art;
		private System.Windows.Forms.Panel panel8;
		private System.Windows.Forms.Panel panel9;
		private System.Windows.Forms.Panel panel11;
		private System.Windows.Forms.ListView listView_imageDisplay;
		private System.Windows.Forms.Panel panel12;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader5;
		private System.Windows.Forms.ColumnHeader columnHeader6;
		private System.Windows.Forms.Panel panel_PictureMain;
		private System.Windows.Forms.Panel panel_PictureButtons;
		private System.Windows.Forms.Panel panel_Picture;
		private System.Windows.Forms.Button button_transfer;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.Button button_autoSearch;
		private System.Windows.Forms.MenuItem menuItem_Exit;
		private System.Windows.Forms.MenuItem menuItem_About;
		private System.Windows.Forms.MenuItem menuItem_Preference;
		private System.Windows.Forms.MenuItem menuItem_DeleteAllArt;
		private System.Windows.Forms.Panel panel_MAIN;
		private System.Windows.Forms.Button button_DeleteImage;
		private System.Windows.Forms.ListView label_ItunesStatus;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		public System.Windows.Forms.MenuItem menuItem_BuySeperator;
        public System.Windows.Forms.MenuItem menuItem_Buy;
        public System.Windows.Forms.MenuItem menuItem_ActivateByEmail;
        private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItem9;
        private System.Windows.Forms.MenuItem menuItem8;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.ListView listView_sources;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.CheckBox _useItunesForSelections;
        private System.Windows.Forms.GroupBox groupBox_iTunesSources;
        private Panel panel10;
        private Panel panel_DisplayOptions;
        private ComboBox comboBox_TrackView;
        private CheckBox checkBox_enableDisplayOptions;
        private PictureBox button_customSearch;
        private Panel panel6;
        private Panel panel1_customSearch;
        private TextBox textBox_customSearch;
        private Button button_customSearchCancel;
        private Panel panel14;
        private Button button_customSearchStart;
        public ToolBar toolBar;
        private ImageList imageList_toolbar;
        private ToolBarButton toolBarButton_copy;
        private ToolBarButton toolBarButton_paste;
        private ToolBarButton toolBar_sep1;
        private ToolBarButton toolBar_preferences;
        private ToolBarButton toolBar_sep2;
        private ToolBarButton toolBarButton_buy;
        private ToolBarButton toolBarButton_updates;
        private ToolBarButton toolBarButton_helpManual;
        private ToolBarButton toolBarButton_help;
        private MenuItem menuItem_contactSupport;
        /// <summary>
        /// Toggled by header clicks on the track list. When it is false at sort time the list sorts
        /// descending with a "▲" marker; when it is true it sorts ascending with "▼".
        /// </summary>
        private bool sortDirection;
        /// <summary>
        /// Same toggle as sortDirection, kept separately for the image list headers.
        /// </summary>
        private bool imageSortDirection;
        /// <summary>
        /// Worker thread of the automatic search. It is non-null while a search runs, and list
        /// handlers test it to stay idle. The stop button or the end of autoSearchAll sets it back
        /// to null.
        /// </summary>
        private System.Threading.Thread _autoSearch;
        /// <summary>
        /// True while Delete All Artwork loops over the tracks; header sorting of the track list is
        /// refused meanwhile.
        /// </summary>
        private bool _isDeletingAll;
        /// <summary>
        /// Path of the image file written by the toolbar copy button. Paste builds a new Bitmap
        /// from this path, and the paste button is enabled only while it is non-null.
        /// </summary>
        private string _copyImageLocation;
        /// <summary>
        /// The image of the running transfer, shown in its new iTunes artwork row when it is done.
        /// </summary>
        private Bitmap _transferImage;
        /// <summary>
        /// Lets the Activated handler run its start-up work on the first activation only.
        /// </summary>
        private bool onlyOnce = true;
        /// <summary>
        /// Time of the last license failure. globals_authenticateFailed uses it to keep failure
        /// messages at least a second apart.
        /// </summary>
        private DateTime lastThrow = System.DateTime.Now;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        

        /// <summary>
        /// Builds the controls, passes the image list and status list to googleSearch, and
        /// subscribes to license failures. It then sets the window title from the purchase type and
        /// applies the saved display-options preference.
        /// </summary>
        public iAutoArtwork_Art_Search()
        {
            //  
            // Required for Windows Form Designer support
            //
            InitializeComponent();
			googleSearch gSearch = new googleSearch(ref listView_imageDisplay, ref label_ItunesStatus);

            
            // Add any constructor code after InitializeComponent call
            globals.authenticateFailed += new globals.authenticateFailedCallback(globals_authenticateFailed);
            // Only the demo purchase type gets the demo title; every other type is shown as the
            // full version.
            if (globals._purchaseType == globals.purchaseType.demo)
            {
                this.Text = Application.ProductName + " - Demo Version";
            }
            else
            {
                this.Text = Application.ProductName + " - Full Version";
            }
			// Selecting the first entry ("List View") raises
			// comboBox_TrackView_SelectedIndexChanged, which changes nothing while the display
			// options box is unchecked.
			comboBox_TrackView.SelectedItem = comboBox_TrackView.Items[0];
        	panel_DisplayOptions.Visible = globals._prefsGet_ShowArtworkDisplayOption();
       }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Only a disposing call releases the designer container, which owns the tool tip and
            // image lists.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(iAutoArtwork_Art_Search));
            System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem(new string[] {
            "Status: Ready"}, -1, System.Drawing.Color.Green, System.Drawing.Color.Empty, null);
            this.panel_MAIN = new System.Windows.Forms.Panel();
            this.groupBox_Tracks = new System.Windows.Forms.GroupBox();
            this.listView_trackDisplay = new System.Windows.Forms.ListView();
            this.panel_Tracks_Top = new System.Windows.Forms.Panel();
            this.panel_DisplayOptions = new System.Windows.Forms.Panel();
            this.comboBox_TrackView = new System.Windows.Forms.ComboBox();
            this.checkBox_enableDisplayOptions = new System.Windows.Forms.CheckBox();
            this.radioButton_BySong = new System.Windows.Forms.RadioButton();
            this.radioButton_ByAlbum = new System.Windows.Forms.RadioButton();
            this.label3 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.groupBox_iTunesSources = new System.Windows.Forms.GroupBox();
            this.listView_sources = new System.Windows.Forms.ListView();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.groupBox_Art = new System.Windows.Forms.GroupBox();
            this.panel1_customSearch = new System.Windows.Forms.Panel();
            this.button_customSearchStart = new System.Windows.Forms.Button();
            this.panel14 = new System.Windows.Forms.Panel();
            this.button_customSearchCancel = new System.Windows.Forms.Button();
            this.textBox_customSearch = new System.Windows.Forms.TextBox();
            this.button_customSearch = new System.Windows.Forms.PictureBox();
            this.panel6 = new System.Windows.Forms.Panel();
            this.listView_imageDisplay = new System.Windows.Forms.ListView();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.panel11 = new System.Windows.Forms.Panel();
            this.panel_PictureMain = new System.Windows.Forms.Panel();
            this.panel_Picture = new System.Windows.Forms.Panel();
            this.panel_PictureButtons = new System.Windows.Forms.Panel();
            this.button_transfer = new System.Windows.Forms.Button();
            this.button_DeleteImage = new System.Windows.Forms.Button();
            this.panel9 = new System.Windows.Forms.Panel();
            this.panel8 = new System.Windows.Forms.Panel();
            this.panel7 = new System.Windows.Forms.Panel();
            this.panel_rightBorder = new System.Windows.Forms.Panel();
            this.panel_leftBorder = new System.Windows.Forms.Panel();
            this.panel5 = new System.Windows.Forms.Panel();
            this.panel10 = new System.Windows.Forms.Panel();
            this.button_resyncTracks = new System.Windows.Forms.Button();
            this.button_autoSearch = new System.Windows.Forms.Button();
            this._useItunesForSelections = new System.Windows.Forms.CheckBox();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.panel_StatusBar = new System.Windows.Forms.Panel();
            this.label_ItunesStatus = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.label_progressText = new System.Windows.Forms.Label();
            this.panel4 = new System.Windows.Forms.Panel();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.panel3 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.panel_mainLeft = new System.Windows.Forms.Panel();
            this.panel_mainRight = new System.Windows.Forms.Panel();
            this.panel_mainTop = new System.Windows.Forms.Panel();
            this.toolBar = new System.Windows.Forms.ToolBar();
            this.toolBarButton_copy = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton_paste = new System.Windows.Forms.ToolBarButton();
            this.toolBar_sep1 = new System.Windows.Forms.ToolBarButton();
            this.toolBar_preferences = new System.Windows.Forms.ToolBarButton();
            this.toolBar_sep2 = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton_buy = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton_updates = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton_helpManual = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton_help = new System.Windows.Forms.ToolBarButton();
            this.imageList_toolbar = new System.Windows.Forms.ImageList(this.components);
            this.panel12 = new System.Windows.Forms.Panel();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem_Exit = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem_Preference = new System.Windows.Forms.MenuItem();
            this.menuItem_DeleteAllArt = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.menuItem9 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem_BuySeperator = new System.Windows.Forms.MenuItem();
            this.menuItem_Buy = new System.Windows.Forms.MenuItem();
            this.menuItem_ActivateByEmail = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.menuItem_contactSupport = new System.Windows.Forms.MenuItem();
            this.menuItem8 = new System.Windows.Forms.MenuItem();
            this.menuItem_About = new System.Windows.Forms.MenuItem();
            this.panel_MAIN.SuspendLayout();
            this.groupBox_Tracks.SuspendLayout();
            this.panel_Tracks_Top.SuspendLayout();
            this.panel_DisplayOptions.SuspendLayout();
            this.groupBox_iTunesSources.SuspendLayout();
            this.groupBox_Art.SuspendLayout();
            this.panel1_customSearch.SuspendLayout();
            this.panel_PictureMain.SuspendLayout();
            this.panel_PictureButtons.SuspendLayout();
            this.panel5.SuspendLayout();
            this.panel10.SuspendLayout();
            this.panel_StatusBar.SuspendLayout();
            this.panel_mainTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel_MAIN
            // 
            this.panel_MAIN.BackColor = System.Drawing.Color.White;
            this.panel_MAIN.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel_MAIN.Controls.Add(this.groupBox_Tracks);
            this.panel_MAIN.Controls.Add(this.panel1);
            this.panel_MAIN.Controls.Add(this.groupBox_iTunesSources);
            this.panel_MAIN.Controls.Add(this.groupBox_Art);
            this.panel_MAIN.Controls.Add(this.panel7);
            this.panel_MAIN.Controls.Add(this.panel_rightBorder);
            this.panel_MAIN.Controls.Add(this.panel_leftBorder);
            this.panel_MAIN.Controls.Add(this.panel5);
            this.panel_MAIN.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel_MAIN.ForeColor = System.Drawing.Color.SteelBlue;
            this.panel_MAIN.Location = new System.Drawing.Point(8, 24);
            this.panel_MAIN.Name = "panel_MAIN";
            this.panel_MAIN.Size = new System.Drawing.Size(778, 493);
            this.panel_MAIN.TabIndex = 4;
            // 
            // groupBox_Tracks
            // 
            this.groupBox_Tracks.Controls.Add(this.listView_trackDisplay);
            this.groupBox_Tracks.Controls.Add(this.panel_Tracks_Top);
            this.groupBox_Tracks.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox_Tracks.Location = new System.Drawing.Point(216, 40);
            this.groupBox_Tracks.Name = "groupBox_Tracks";
            this.groupBox_Tracks.Size = new System.Drawing.Size(552, 243);
            this.groupBox_Tracks.TabIndex = 11;
            this.groupBox_Tracks.TabStop = false;
            this.groupBox_Tracks.Text = "Tracks";
            // 
            // listView_trackDisplay
            // 
            this.listView_trackDisplay.BackColor = System.Drawing.Color.White;
            this.listView_trackDisplay.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listView_trackDisplay.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView_trackDisplay.Font = new System.Drawing.Font("Garamond", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.listView_trackDisplay.ForeColor = System.Drawing.Color.SteelBlue;
            this.listView_trackDisplay.FullRowSelect = true;
            this.listView_trackDisplay.HideSelection = false;
            this.listView_trackDisplay.Location = new System.Drawing.Point(3, 56);
            this.listView_trackDisplay.MultiSelect = false;
            this.listView_trackDisplay.Name = "listView_trackDisplay";
            this.listView_trackDisplay.Size = new System.Drawing.Size(546, 184);
            this.listView_trackDisplay.TabIndex = 7;
            this.listView_trackDisplay.View = System.Windows.Forms.View.Details;
            this.listView_trackDisplay.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView_trackDisplay_ColumnClick);
            this.listView_trackDisplay.SelectedIndexChanged += new System.EventHandler(this.listView_trackDisplay_SelectedIndexChanged);
            // 
            // panel_Tracks_Top
            // 
            this.panel_Tracks_Top.Controls.Add(this.panel_DisplayOptions);
            this.panel_Tracks_Top.Controls.Add(this.radioButton_BySong);
            this.panel_Tracks_Top.Controls.Add(this.radioButton_ByAlbum);
            this.panel_Tracks_Top.Controls.Add(this.label3);
            this.panel_Tracks_Top.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel_Tracks_Top.Location = new System.Drawing.Point(3, 19);
            this.panel_Tracks_Top.Name = "panel_Tracks_Top";
            this.panel_Tracks_Top.Size = new System.Drawing.Size(546, 37);
            this.panel_Tracks_Top.TabIndex = 11;
            // 
            // panel_DisplayOptions
            // 
            this.panel_DisplayOptions.Controls.Add(this.comboBox_TrackView);
            this.panel_DisplayOptions.Controls.Add(this.checkBox_enableDisplayOptions);
            this.panel_DisplayOptions.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel_DisplayOptions.Location = new System.Drawing.Point(250, 0);
            this.panel_DisplayOptions.Name = "panel_DisplayOptions";
            this.panel_DisplayOptions.Size = new System.Drawing.Size(296, 37);
            this.panel_DisplayOptions.TabIndex = 12;
            // 
            // comboBox_TrackView
            // 
            this.comboBox_TrackView.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_TrackView.Enabled = false;
            this.comboBox_TrackView.Items.AddRange(new object[] {
            "List View",
            "Icon View"});
            this.comboBox_TrackView.Location = new System.Drawing.Point(184, 8);
            this.comboBox_TrackView.Name = "comboBox_TrackView";
            this.comboBox_TrackView.Size = new System.Drawing.Size(104, 24);
            this.comboBox_TrackView.TabIndex = 0;
            this.toolTip1.SetToolTip(this.comboBox_TrackView, "(Beta) Display Options: This enables a pre-release viewing of the next update to t" +
                    "he iAutoArtwork program.  If you experience an problems with this feature, pleas" +
                    "e  email support@vendor.example");
            this.comboBox_TrackView.SelectedIndexChanged += new System.EventHandler(this.comboBox_TrackView_SelectedIndexChanged);
            // 
            // checkBox_enableDisplayOptions
            // 
            this.checkBox_enableDisplayOptions.Location = new System.Drawing.Point(48, 8);
            this.checkBox_enableDisplayOptions.Name = "checkBox_enableDisplayOptions";
            this.checkBox_enableDisplayOptions.Size = new System.Drawing.Size(144, 24);
            this.checkBox_enableDisplayOptions.TabIndex = 1;
            this.checkBox_enableDisplayOptions.Text = "Display Options:";
            this.toolTip1.SetToolTip(this.checkBox_enableDisplayOptions, "(Beta) Display Options: This enables a pre-release viewing of the next update to t" +
                    "he iAutoArtwork program.  If you experience an problems with this feature, pleas" +
                    "e  email support@vendor.example");
            this.checkBox_enableDisplayOptions.CheckedChanged += new System.EventHandler(this.checkBox_enableDisplayOptions_CheckedChanged);
            // 
            // radioButton_BySong
            // 
            this.radioButton_BySong.Location = new System.Drawing.Point(128, 8);
            this.radioButton_BySong.Name = "radioButton_BySong";
            this.radioButton_BySong.Size = new System.Drawing.Size(96, 24);
            this.radioButton_BySong.TabIndex = 9;
            this.radioButton_BySong.Text = "By Song";
            this.radioButton_BySong.CheckedChanged += new System.EventHandler(this.radioButton_BySong_CheckedChanged);
            // 
            // radioButton_ByAlbum
            // 
            this.radioButton_ByAlbum.Checked = true;
            this.radioButton_ByAlbum.Location = new System.Drawing.Point(48, 8);
            this.radioButton_ByAlbum.Name = "radioButton_ByAlbum";
            this.radioButton_ByAlbum.Size = new System.Drawing.Size(96, 24);
            this.radioButton_ByAlbum.TabIndex = 6;
            this.radioButton_ByAlbum.TabStop = true;
            this.radioButton_ByAlbum.Text = "By Album";
            this.radioButton_ByAlbum.CheckedChanged += new System.EventHandler(this.radioButton_ByAlbum_CheckedChanged);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(0, 8);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(96, 24);
            this.label3.TabIndex = 8;
            this.label3.Text = "Filter:";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel1
            // 
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(208, 40);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(8, 243);
            this.panel1.TabIndex = 19;
            // 
            // groupBox_iTunesSources
            // 
            this.groupBox_iTunesSources.Controls.Add(this.listView_sources);
            this.groupBox_iTunesSources.Dock = System.Windows.Forms.DockStyle.Left;
            this.groupBox_iTunesSources.Location = new System.Drawing.Point(8, 40);
            this.groupBox_iTunesSources.Name = "groupBox_iTunesSources";
            this.groupBox_iTunesSources.Size = new System.Drawing.Size(200, 243);
            this.groupBox_iTunesSources.TabIndex = 18;
            this.groupBox_iTunesSources.TabStop = false;
            this.groupBox_iTunesSources.Text = "iTunes Sources";
            // 
            // listView_sources
            // 
            this.listView_sources.BackColor = System.Drawing.Color.White;
            this.listView_sources.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listView_sources.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader2});
            this.listView_sources.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView_sources.ForeColor = System.Drawing.Color.SteelBlue;
            this.listView_sources.FullRowSelect = true;
            this.listView_sources.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listView_sources.HideSelection = false;
            this.listView_sources.Location = new System.Drawing.Point(3, 19);
            this.listView_sources.MultiSelect = false;
            this.listView_sources.Name = "listView_sources";
            this.listView_sources.Size = new System.Drawing.Size(194, 221);
            this.listView_sources.TabIndex = 18;
            this.listView_sources.View = System.Windows.Forms.View.Details;
            this.listView_sources.SelectedIndexChanged += new System.EventHandler(this.listView_sources_SelectedIndexChanged);
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "";
            this.columnHeader2.Width = 173;
            // 
            // groupBox_Art
            // 
            this.groupBox_Art.Controls.Add(this.panel1_customSearch);
            this.groupBox_Art.Controls.Add(this.listView_imageDisplay);
            this.groupBox_Art.Controls.Add(this.panel11);
            this.groupBox_Art.Controls.Add(this.panel_PictureMain);
            this.groupBox_Art.Controls.Add(this.panel9);
            this.groupBox_Art.Controls.Add(this.panel8);
            this.groupBox_Art.Controls.Add(this.button_customSearch);
            this.groupBox_Art.Controls.Add(this.panel6);
            this.groupBox_Art.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.groupBox_Art.Location = new System.Drawing.Point(8, 283);
            this.groupBox_Art.Name = "groupBox_Art";
            this.groupBox_Art.Size = new System.Drawing.Size(760, 200);
            this.groupBox_Art.TabIndex = 17;
            this.groupBox_Art.TabStop = false;
            this.groupBox_Art.Text = "Art";
            // 
            // panel1_customSearch
            // 
            this.panel1_customSearch.BackColor = System.Drawing.Color.White;
            this.panel1_customSearch.Controls.Add(this.button_customSearchStart);
            this.panel1_customSearch.Controls.Add(this.panel14);
            this.panel1_customSearch.Controls.Add(this.button_customSearchCancel);
            this.panel1_customSearch.Controls.Add(this.textBox_customSearch);
            this.panel1_customSearch.Location = new System.Drawing.Point(48, 0);
            this.panel1_customSearch.Name = "panel1_customSearch";
            this.panel1_customSearch.Size = new System.Drawing.Size(712, 23);
            this.panel1_customSearch.TabIndex = 12;
            this.panel1_customSearch.Visible = false;
            // 
            // button_customSearchStart
            // 
            this.button_customSearchStart.Dock = System.Windows.Forms.DockStyle.Right;
            this.button_customSearchStart.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button_customSearchStart.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button_customSearchStart.Location = new System.Drawing.Point(568, 0);
            this.button_customSearchStart.Name = "button_customSearchStart";
            this.button_customSearchStart.Size = new System.Drawing.Size(72, 23);
            this.button_customSearchStart.TabIndex = 29;
            this.button_customSearchStart.Text = "Search";
            this.toolTip1.SetToolTip(this.button_customSearchStart, "Re-Sync Tracks w/ iTunes");
            this.button_customSearchStart.Click += new System.EventHandler(this.button_customSearchStart_Click);
            // 
            // panel14
            // 
            this.panel14.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel14.Location = new System.Drawing.Point(640, 0);
            this.panel14.Name = "panel14";
            this.panel14.Size = new System.Drawing.Size(8, 23);
            this.panel14.TabIndex = 30;
            // 
            // button_customSearchCancel
            // 
            this.button_customSearchCancel.Dock = System.Windows.Forms.DockStyle.Right;
            this.button_customSearchCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button_customSearchCancel.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button_customSearchCancel.Location = new System.Drawing.Point(648, 0);
            this.button_customSearchCancel.Name = "button_customSearchCancel";
            this.button_customSearchCancel.Size = new System.Drawing.Size(64, 23);
            this.button_customSearchCancel.TabIndex = 28;
            this.button_customSearchCancel.Text = "Cancel";
            this.toolTip1.SetToolTip(this.button_customSearchCancel, "Re-Sync Tracks w/ iTunes");
            this.button_customSearchCancel.Click += new System.EventHandler(this.button_customSearchCancel_Click);
            // 
            // textBox_customSearch
            // 
            this.textBox_customSearch.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBox_customSearch.Location = new System.Drawing.Point(0, 0);
            this.textBox_customSearch.Name = "textBox_customSearch";
            this.textBox_customSearch.Size = new System.Drawing.Size(712, 23);
            this.textBox_customSearch.TabIndex = 27;
            this.textBox_customSearch.Text = "";
            // 
            // button_customSearch
            // 
            this.button_customSearch.Enabled = false;
            this.button_customSearch.Image = ((System.Drawing.Image)(resources.GetObject("button_customSearch.Image")));
            this.button_customSearch.Location = new System.Drawing.Point(32, 0);
            this.button_customSearch.Name = "button_customSearch";
            this.button_customSearch.Size = new System.Drawing.Size(133, 23);
            this.button_customSearch.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.button_customSearch.TabIndex = 25;
            this.button_customSearch.TabStop = false;
            this.button_customSearch.Click += new System.EventHandler(this.button_customSearch_Click);
            this.button_customSearch.EnabledChanged += new System.EventHandler(this.button_customSearch_EnabledChanged);
            this.button_customSearch.MouseEnter += new System.EventHandler(this.button_customSearch_MouseEnter);
            this.button_customSearch.MouseLeave += new System.EventHandler(this.button_customSearch_MouseLeave);
            // 
            // panel6
            // 
            this.panel6.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel6.Location = new System.Drawing.Point(3, 19);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(754, 8);
            this.panel6.TabIndex = 26;
            // 
            // listView_imageDisplay
            // 
            this.listView_imageDisplay.AllowDrop = true;
            this.listView_imageDisplay.BackColor = System.Drawing.Color.White;
            this.listView_imageDisplay.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listView_imageDisplay.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3,
            this.columnHeader5,
            this.columnHeader6});
            this.listView_imageDisplay.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView_imageDisplay.Font = new System.Drawing.Font("Garamond", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.listView_imageDisplay.ForeColor = System.Drawing.Color.SteelBlue;
            this.listView_imageDisplay.FullRowSelect = true;
            this.listView_imageDisplay.HideSelection = false;
            this.listView_imageDisplay.Location = new System.Drawing.Point(3, 27);
            this.listView_imageDisplay.MultiSelect = false;
            this.listView_imageDisplay.Name = "listView_imageDisplay";
            this.listView_imageDisplay.Size = new System.Drawing.Size(588, 162);
            this.listView_imageDisplay.TabIndex = 23;
            this.listView_imageDisplay.View = System.Windows.Forms.View.Details;
            this.listView_imageDisplay.DoubleClick += new System.EventHandler(this.listView_imageDisplay_DoubleClick);
            this.listView_imageDisplay.DragDrop += new System.Windows.Forms.DragEventHandler(this.listView_imageDisplay_DragDrop);
            this.listView_imageDisplay.DragEnter += new System.Windows.Forms.DragEventHandler(this.listView_imageDisplay_DragEnter);
            this.listView_imageDisplay.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView_imageDisplay_ColumnClick);
            this.listView_imageDisplay.SelectedIndexChanged += new System.EventHandler(this.listView_imageDisplay_SelectedIndexChanged);
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Priority";
            this.columnHeader3.Width = 89;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "Image Server Source";
            this.columnHeader5.Width = 358;
            // 
            // columnHeader6
            // 
            this.columnHeader6.Text = "Dimensions";
            this.columnHeader6.Width = 112;
            // 
            // panel11
            // 
            this.panel11.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel11.Location = new System.Drawing.Point(591, 27);
            this.panel11.Name = "panel11";
            this.panel11.Size = new System.Drawing.Size(8, 162);
            this.panel11.TabIndex = 24;
            // 
            // panel_PictureMain
            // 
            this.panel_PictureMain.Controls.Add(this.panel_Picture);
            this.panel_PictureMain.Controls.Add(this.panel_PictureButtons);
            this.panel_PictureMain.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel_PictureMain.Location = new System.Drawing.Point(599, 27);
            this.panel_PictureMain.Name = "panel_PictureMain";
            this.panel_PictureMain.Size = new System.Drawing.Size(150, 162);
            this.panel_PictureMain.TabIndex = 20;
            // 
            // panel_Picture
            // 
            this.panel_Picture.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel_Picture.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel_Picture.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.panel_Picture.Location = new System.Drawing.Point(0, 20);
            this.panel_Picture.Name = "panel_Picture";
            this.panel_Picture.Size = new System.Drawing.Size(150, 142);
            this.panel_Picture.TabIndex = 1;
            // 
            // panel_PictureButtons
            // 
            this.panel_PictureButtons.Controls.Add(this.button_transfer);
            this.panel_PictureButtons.Controls.Add(this.button_DeleteImage);
            this.panel_PictureButtons.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel_PictureButtons.Location = new System.Drawing.Point(0, 0);
            this.panel_PictureButtons.Name = "panel_PictureButtons";
            this.panel_PictureButtons.Size = new System.Drawing.Size(150, 20);
            this.panel_PictureButtons.TabIndex = 0;
            // 
            // button_transfer
            // 
            this.button_transfer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.button_transfer.Enabled = false;
            this.button_transfer.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button_transfer.Font = new System.Drawing.Font("Garamond", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button_transfer.Image = ((System.Drawing.Image)(resources.GetObject("button_transfer.Image")));
            this.button_transfer.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.button_transfer.Location = new System.Drawing.Point(0, 0);
            this.button_transfer.Name = "button_transfer";
            this.button_transfer.Size = new System.Drawing.Size(150, 20);
            this.button_transfer.TabIndex = 0;
            this.button_transfer.Tag = "true";
            this.button_transfer.Text = "Transfer to iTunes      ►    ";
            this.button_transfer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.button_transfer.Click += new System.EventHandler(this.button_transfer_Click);
            // 
            // button_DeleteImage
            // 
            this.button_DeleteImage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.button_DeleteImage.Enabled = false;
            this.button_DeleteImage.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button_DeleteImage.Font = new System.Drawing.Font("Garamond", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button_DeleteImage.Image = ((System.Drawing.Image)(resources.GetObject("button_DeleteImage.Image")));
            this.button_DeleteImage.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.button_DeleteImage.Location = new System.Drawing.Point(0, 0);
            this.button_DeleteImage.Name = "button_DeleteImage";
            this.button_DeleteImage.Size = new System.Drawing.Size(150, 20);
            this.button_DeleteImage.TabIndex = 1;
            this.button_DeleteImage.Tag = "true";
            this.button_DeleteImage.Text = "◄  Delete from iTunes";
            this.button_DeleteImage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.button_DeleteImage.Click += new System.EventHandler(this.button_DeleteImage_Click);
            // 
            // panel9
            // 
            this.panel9.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel9.Location = new System.Drawing.Point(749, 27);
            this.panel9.Name = "panel9";
            this.panel9.Size = new System.Drawing.Size(8, 162);
            this.panel9.TabIndex = 18;
            // 
            // panel8
            // 
            this.panel8.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel8.Location = new System.Drawing.Point(3, 189);
            this.panel8.Name = "panel8";
            this.panel8.Size = new System.Drawing.Size(754, 8);
            this.panel8.TabIndex = 17;
            // 
            // panel7
            // 
            this.panel7.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel7.Location = new System.Drawing.Point(8, 483);
            this.panel7.Name = "panel7";
            this.panel7.Size = new System.Drawing.Size(760, 8);
            this.panel7.TabIndex = 16;
            // 
            // panel_rightBorder
            // 
            this.panel_rightBorder.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel_rightBorder.Location = new System.Drawing.Point(768, 40);
            this.panel_rightBorder.Name = "panel_rightBorder";
            this.panel_rightBorder.Size = new System.Drawing.Size(8, 451);
            this.panel_rightBorder.TabIndex = 13;
            // 
            // panel_leftBorder
            // 
            this.panel_leftBorder.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel_leftBorder.Location = new System.Drawing.Point(0, 40);
            this.panel_leftBorder.Name = "panel_leftBorder";
            this.panel_leftBorder.Size = new System.Drawing.Size(8, 451);
            this.panel_leftBorder.TabIndex = 12;
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.panel10);
            this.panel5.Controls.Add(this._useItunesForSelections);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel5.Location = new System.Drawing.Point(0, 0);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(776, 40);
            this.panel5.TabIndex = 20;
            // 
            // panel10
            // 
            this.panel10.Controls.Add(this.button_resyncTracks);
            this.panel10.Controls.Add(this.button_autoSearch);
            this.panel10.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel10.Location = new System.Drawing.Point(504, 0);
            this.panel10.Name = "panel10";
            this.panel10.Size = new System.Drawing.Size(272, 40);
            this.panel10.TabIndex = 14;
            // 
            // button_resyncTracks
            // 
            this.button_resyncTracks.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button_resyncTracks.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button_resyncTracks.Location = new System.Drawing.Point(192, 8);
            this.button_resyncTracks.Name = "button_resyncTracks";
            this.button_resyncTracks.Size = new System.Drawing.Size(72, 24);
            this.button_resyncTracks.TabIndex = 10;
            this.button_resyncTracks.Text = "Re-Sync";
            this.toolTip1.SetToolTip(this.button_resyncTracks, "Re-Sync Tracks w/ iTunes");
            this.button_resyncTracks.Click += new System.EventHandler(this.button_resyncTracks_Click);
            // 
            // button_autoSearch
            // 
            this.button_autoSearch.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button_autoSearch.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button_autoSearch.Location = new System.Drawing.Point(8, 8);
            this.button_autoSearch.Name = "button_autoSearch";
            this.button_autoSearch.Size = new System.Drawing.Size(176, 24);
            this.button_autoSearch.TabIndex = 12;
            this.button_autoSearch.Text = "Start Automatic Search";
            this.toolTip1.SetToolTip(this.button_autoSearch, "Automatically Searches and Transfers Art to iTunes for all Tracks.");
            this.button_autoSearch.Click += new System.EventHandler(this.button_autoSearch_Click);
            // 
            // _useItunesForSelections
            // 
            this._useItunesForSelections.Location = new System.Drawing.Point(8, 8);
            this._useItunesForSelections.Name = "_useItunesForSelections";
            this._useItunesForSelections.Size = new System.Drawing.Size(320, 16);
            this._useItunesForSelections.TabIndex = 13;
            this._useItunesForSelections.Text = "Only display tracks selected within iTunes";
            this._useItunesForSelections.CheckedChanged += new System.EventHandler(this._useItunesForSelections_CheckedChanged);
            // 
            // imageList
            // 
            this.imageList.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // panel_StatusBar
            // 
            this.panel_StatusBar.Controls.Add(this.label_ItunesStatus);
            this.panel_StatusBar.Controls.Add(this.label_progressText);
            this.panel_StatusBar.Controls.Add(this.panel4);
            this.panel_StatusBar.Controls.Add(this.progressBar);
            this.panel_StatusBar.Controls.Add(this.panel3);
            this.panel_StatusBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel_StatusBar.Location = new System.Drawing.Point(8, 525);
            this.panel_StatusBar.Name = "panel_StatusBar";
            this.panel_StatusBar.Size = new System.Drawing.Size(786, 20);
            this.panel_StatusBar.TabIndex = 5;
            // 
            // label_ItunesStatus
            // 
            this.label_ItunesStatus.BackColor = System.Drawing.SystemColors.Control;
            this.label_ItunesStatus.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.label_ItunesStatus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label_ItunesStatus.Font = new System.Drawing.Font("Verdana", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_ItunesStatus.FullRowSelect = true;
            this.label_ItunesStatus.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.label_ItunesStatus.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem1});
            this.label_ItunesStatus.Location = new System.Drawing.Point(0, 0);
            this.label_ItunesStatus.Name = "label_ItunesStatus";
            this.label_ItunesStatus.Size = new System.Drawing.Size(578, 20);
            this.label_ItunesStatus.TabIndex = 5;
            this.label_ItunesStatus.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Status";
            this.columnHeader1.Width = 572;
            // 
            // label_progressText
            // 
            this.label_progressText.Dock = System.Windows.Forms.DockStyle.Right;
            this.label_progressText.Font = new System.Drawing.Font("Verdana", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_progressText.ForeColor = System.Drawing.Color.SteelBlue;
            this.label_progressText.Location = new System.Drawing.Point(578, 0);
            this.label_progressText.Name = "label_progressText";
            this.label_progressText.Size = new System.Drawing.Size(104, 20);
            this.label_progressText.TabIndex = 0;
            this.label_progressText.Text = "Loading Albums ...";
            this.label_progressText.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // panel4
            // 
            this.panel4.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel4.Location = new System.Drawing.Point(682, 0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(8, 20);
            this.panel4.TabIndex = 3;
            // 
            // progressBar
            // 
            this.progressBar.Dock = System.Windows.Forms.DockStyle.Right;
            this.progressBar.Location = new System.Drawing.Point(690, 0);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(88, 20);
            this.progressBar.TabIndex = 1;
            // 
            // panel3
            // 
            this.panel3.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel3.Location = new System.Drawing.Point(778, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(8, 20);
            this.panel3.TabIndex = 2;
            // 
            // panel2
            // 
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(8, 545);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(786, 2);
            this.panel2.TabIndex = 6;
            // 
            // toolTip1
            // 
            this.toolTip1.AutomaticDelay = 0;
            this.toolTip1.AutoPopDelay = 5000;
            this.toolTip1.InitialDelay = 0;
            this.toolTip1.ReshowDelay = 0;
            // 
            // panel_mainLeft
            // 
            this.panel_mainLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel_mainLeft.Location = new System.Drawing.Point(0, 0);
            this.panel_mainLeft.Name = "panel_mainLeft";
            this.panel_mainLeft.Size = new System.Drawing.Size(8, 547);
            this.panel_mainLeft.TabIndex = 13;
            // 
            // panel_mainRight
            // 
            this.panel_mainRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel_mainRight.Location = new System.Drawing.Point(786, 0);
            this.panel_mainRight.Name = "panel_mainRight";
            this.panel_mainRight.Size = new System.Drawing.Size(8, 525);
            this.panel_mainRight.TabIndex = 14;
            // 
            // panel_mainTop
            // 
            this.panel_mainTop.Controls.Add(this.toolBar);
            this.panel_mainTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel_mainTop.Location = new System.Drawing.Point(8, 0);
            this.panel_mainTop.Name = "panel_mainTop";
            this.panel_mainTop.Size = new System.Drawing.Size(778, 24);
            this.panel_mainTop.TabIndex = 15;
            // 
            // toolBar
            // 
            this.toolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.toolBarButton_copy,
            this.toolBarButton_paste,
            this.toolBar_sep1,
            this.toolBar_preferences,
            this.toolBar_sep2,
            this.toolBarButton_buy,
            this.toolBarButton_updates,
            this.toolBarButton_helpManual,
            this.toolBarButton_help});
            this.toolBar.ButtonSize = new System.Drawing.Size(16, 16);
            this.toolBar.DropDownArrows = true;
            this.toolBar.ImageList = this.imageList_toolbar;
            this.toolBar.Location = new System.Drawing.Point(0, 0);
            this.toolBar.Name = "toolBar";
            this.toolBar.ShowToolTips = true;
            this.toolBar.Size = new System.Drawing.Size(778, 28);
            this.toolBar.TabIndex = 0;
            this.toolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
            // 
            // toolBarButton_copy
            // 
            this.toolBarButton_copy.Enabled = false;
            this.toolBarButton_copy.ImageIndex = 0;
            this.toolBarButton_copy.Tag = "copy";
            this.toolBarButton_copy.ToolTipText = "Copy Album Art";
            // 
            // toolBarButton_paste
            // 
            this.toolBarButton_paste.Enabled = false;
            this.toolBarButton_paste.ImageIndex = 1;
            this.toolBarButton_paste.Tag = "paste";
            this.toolBarButton_paste.ToolTipText = "Paste Album Art";
            // 
            // toolBar_sep1
            // 
            this.toolBar_sep1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // toolBar_preferences
            // 
            this.toolBar_preferences.ImageIndex = 2;
            this.toolBar_preferences.ToolTipText = "iAutoArtwork Preferences";
            // 
            // toolBar_sep2
            // 
            this.toolBar_sep2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // toolBarButton_buy
            // 
            this.toolBarButton_buy.ImageIndex = 3;
            this.toolBarButton_buy.ToolTipText = "Buy iAutoArtwork";
            this.toolBarButton_buy.Visible = false;
            // 
            // toolBarButton_updates
            // 
            this.toolBarButton_updates.ImageIndex = 4;
            this.toolBarButton_updates.ToolTipText = "Check for updates";
            // 
            // toolBarButton_helpManual
            // 
            this.toolBarButton_helpManual.ImageIndex = 5;
            this.toolBarButton_helpManual.ToolTipText = "View Online Manual";
            // 
            // toolBarButton_help
            // 
            this.toolBarButton_help.ImageIndex = 6;
            this.toolBarButton_help.ToolTipText = "Contact MITETOR Support";
            // 
            // imageList_toolbar
            // 
            this.imageList_toolbar.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList_toolbar.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList_toolbar.ImageStream")));
            this.imageList_toolbar.TransparentColor = System.Drawing.Color.White;
            // 
            // panel12
            // 
            this.panel12.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel12.Location = new System.Drawing.Point(8, 517);
            this.panel12.Name = "panel12";
            this.panel12.Size = new System.Drawing.Size(778, 8);
            this.panel12.TabIndex = 17;
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem1,
            this.menuItem3,
            this.menuItem4});
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 0;
            this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem_Exit});
            this.menuItem1.Text = "&File";
            // 
            // menuItem_Exit
            // 
            this.menuItem_Exit.Index = 0;
            this.menuItem_Exit.Text = "E&xit";
            this.menuItem_Exit.Click += new System.EventHandler(this.menuItem_Exit_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 1;
            this.menuItem3.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem_Preference,
            this.menuItem_DeleteAllArt});
            this.menuItem3.Text = "&Tools";
            // 
            // menuItem_Preference
            // 
            this.menuItem_Preference.Index = 0;
            this.menuItem_Preference.Text = "&Preferences";
            this.menuItem_Preference.Click += new System.EventHandler(this.menuItem_Preference_Click);
            // 
            // menuItem_DeleteAllArt
            // 
            this.menuItem_DeleteAllArt.Index = 1;
            this.menuItem_DeleteAllArt.Text = "Delete All Artwork";
            this.menuItem_DeleteAllArt.Visible = false;
            this.menuItem_DeleteAllArt.Click += new System.EventHandler(this.menuItem_DeleteAllArt_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 2;
            this.menuItem4.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem7,
            this.menuItem9,
            this.menuItem2,
            this.menuItem_BuySeperator,
            this.menuItem_Buy,
            this.menuItem_ActivateByEmail,
            this.menuItem5,
            this.menuItem_contactSupport,
            this.menuItem8,
            this.menuItem_About});
            this.menuItem4.Text = "&Help";
            // 
            // menuItem7
            // 
            this.menuItem7.Index = 0;
            this.menuItem7.Text = "Online Manual";
            this.menuItem7.Click += new System.EventHandler(this.menuItem7_Click);
            // 
            // menuItem9
            // 
            this.menuItem9.Index = 1;
            this.menuItem9.Text = "-";
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 2;
            this.menuItem2.Text = "Check For Updates";
            this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
            // 
            // menuItem_BuySeperator
            // 
            this.menuItem_BuySeperator.Index = 3;
            this.menuItem_BuySeperator.Text = "-";
            this.menuItem_BuySeperator.Visible = false;
            // 
            // menuItem_Buy
            // 
            this.menuItem_Buy.Index = 4;
            this.menuItem_Buy.Text = "Buy iAutoArtwork";
            this.menuItem_Buy.Visible = false;
            this.menuItem_Buy.Click += new System.EventHandler(this.menuItem_Buy_Click);
            // 
            // menuItem_ActivateByEmail
            // 
            this.menuItem_ActivateByEmail.Index = 5;
            this.menuItem_ActivateByEmail.Text = "Activate iAutoArtwork";
            this.menuItem_ActivateByEmail.Visible = false;
            this.menuItem_ActivateByEmail.Click += new System.EventHandler(this.menuItem_ActivateByEmail_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 6;
            this.menuItem5.Text = "-";
            // 
            // menuItem_contactSupport
            // 
            this.menuItem_contactSupport.Index = 7;
            this.menuItem_contactSupport.Text = "Contact MITETOR Support";
            this.menuItem_contactSupport.Click += new System.EventHandler(this.menuItem_contactSupport_Click);
            // 
            // menuItem8
            // 
            this.menuItem8.Index = 8;
            this.menuItem8.Text = "-";
            // 
            // menuItem_About
            // 
            this.menuItem_About.Index = 9;
            this.menuItem_About.Text = "&About  iAutoArtwork";
            this.menuItem_About.Click += new System.EventHandler(this.menuItem_About_Click);
            // 
            // iAutoArtwork_Art_Search
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.ClientSize = new System.Drawing.Size(794, 547);
            this.Controls.Add(this.panel_MAIN);
            this.Controls.Add(this.panel12);
            this.Controls.Add(this.panel_mainTop);
            this.Controls.Add(this.panel_mainRight);
            this.Controls.Add(this.panel_StatusBar);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel_mainLeft);
            this.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Menu = this.mainMenu1;
            this.Name = "iAutoArtwork_Art_Search";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "iAutoArtwork";
            this.Resize += new System.EventHandler(this.iProStudio_Art_Search_Resize);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Closed += new System.EventHandler(this.iAutoArtwork_Art_Search_Closed);
            this.Activated += new System.EventHandler(this.iAutoArtwork_Art_Search_Activated);
            this.panel_MAIN.ResumeLayout(false);
            this.groupBox_Tracks.ResumeLayout(false);
            this.panel_Tracks_Top.ResumeLayout(false);
            this.panel_DisplayOptions.ResumeLayout(false);
            this.groupBox_iTunesSources.ResumeLayout(false);
            this.groupBox_Art.ResumeLayout(false);
            this.panel1_customSearch.ResumeLayout(false);
            this.panel_PictureMain.ResumeLayout(false);
            this.panel_PictureButtons.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            this.panel10.ResumeLayout(false);
            this.panel_StatusBar.ResumeLayout(false);
            this.panel_mainTop.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #region Event Handler - Window

        /// <summary>
        /// Refits column widths whenever the window size changes, so the lists fill their panels
        /// without horizontal scrolling.
        /// </summary>
        private void iProStudio_Art_Search_Resize(object sender, System.EventArgs e)
		{
			for (int i = 0; i < listView_trackDisplay.Columns.Count; i++)
			{
				// Splits the width evenly after leaving 17 pixels. For a 546-pixel list with 3
				// columns, each column gets (546 - 17) / 3 = 176 pixels.
				listView_trackDisplay.Columns[i].Width =  (listView_trackDisplay.Size.Width - 17)/listView_trackDisplay.Columns.Count;
			}
			// The source column gets what the Priority and Dimensions columns leave. At 588 pixels
			// that is 588 - 17 - 89 - 112 = 370.
			listView_imageDisplay.Columns[1].Width = listView_imageDisplay.Size.Width - 17 - listView_imageDisplay.Columns[0].Width - listView_imageDisplay.Columns[2].Width;
			label_ItunesStatus.Columns[0].Width = label_ItunesStatus.Width - 8;
            // Keeps the custom search panel 49 pixels narrower than the Art group box, so it keeps
            // its place beside the custom search picture button.
            panel1_customSearch.Size = new Size(groupBox_Art.Width - 49, panel1_customSearch.Height);

        }

		/// <summary>
		/// Hands the status bar controls to iCom for progress reporting, then fills the source
		/// list. Selecting the first source raises listView_sources_SelectedIndexChanged, which
		/// loads that source's tracks. With no sources, the track list stays empty.
		/// </summary>
		private void Form1_Load(object sender, System.EventArgs e)
		{
			iCom.initProgressBar(this, ref panel_StatusBar, ref label_progressText, ref progressBar, ref label_ItunesStatus);
			iCom.getSources(listView_sources);
			if (listView_sources.Items.Count > 0)
			{
				listView_sources.Items[0].Selected = true;
			}
		}

        /// <summary>
        /// While an automatic search runs, the user must confirm; answering No cancels the close
        /// and leaves everything running.
        /// </summary>
        private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_autoSearch != null)
            {
                if (MessageBox.Show(this, "A automatic search is in progress.  Are you sure you want to cancel this operation?", "Abort Automatic Search", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }
            // Stops iCom and googleSearch work before the cache folder is removed.
            iCom.abortAll();
            googleSearch.abortAll();
            try
            {
                // Deletes the Cache folder under the program directory recursively. A missing or
                // locked folder throws, and the empty catch ignores that.
                System.IO.Directory.Delete(Application.StartupPath + "\\Cache\\", true);
            }
            catch
            {
            }
            Application.ExitThread();
            Application.Exit();
        }

		#endregion

		#region Button Click Handlers

		/// <summary>
		/// Reloads the source list from iTunes and keeps the previously selected source position.
		/// If the list shrank below that position, the first source is selected instead. For
		/// example, if source 3 was selected and the reload yields 2 sources, source 0 is selected.
		/// If nothing was selected before, nothing is selected after.
		/// </summary>
		private void button_resyncTracks_Click(object sender, System.EventArgs e)
		{
			button_transfer.Enabled = false;
            listView_imageDisplay.Items.Clear();
			panel_Picture.BackgroundImage = null;
			listView_trackDisplay.SelectedItems.Clear();

			googleSearch.abortAll();
			int oldSelectedIndex = -1;
			if (listView_sources.SelectedItems.Count > 0)
			{
				oldSelectedIndex = listView_sources.SelectedItems[0].Index;
			}
			// Drops iCom's cached track data so the reload reads fresh data from iTunes.
			iCom.clearAllCache();
			// The selection is cleared before the reload, so selecting an item below raises
			// SelectedIndexChanged again, and that reloads the tracks.
			listView_sources.SelectedItems.Clear();
			iCom.getSources(listView_sources);
			if (oldSelectedIndex != -1)
			{
				if (listView_sources.Items.Count > oldSelectedIndex)
				{
					listView_sources.Items[oldSelectedIndex].Selected = true;
				}
				else if (listView_sources.Items.Count > 0)
				{
					listView_sources.Items[0].Selected = true;
				}
			}
		}

		/// <summary>
		/// Switching between the two radio buttons raises CheckedChanged on both. The Checked test
		/// lets only the newly checked button act, so the tracks reload once per switch.
		/// </summary>
		private void radioButton_ByAlbum_CheckedChanged(object sender, System.EventArgs e)
		{
			if (radioButton_ByAlbum.Checked)
			{
				googleSearch.abortAll();
				button_transfer.Enabled = false;
				listView_imageDisplay.Items.Clear();
				panel_Picture.BackgroundImage = null;
				// listView_sources_SelectedIndexChanged reads the radio buttons to choose the
				// album or song display, so calling it here reloads the tracks in the new mode.
				listView_sources_SelectedIndexChanged(sender, e);
			}
		}

		private void radioButton_BySong_CheckedChanged(object sender, System.EventArgs e)
		{
			if (radioButton_BySong.Checked)
			{
				googleSearch.abortAll();
				button_transfer.Enabled = false;
				listView_imageDisplay.Items.Clear();
				panel_Picture.BackgroundImage = null;
				// Same reload as the album handler; here radioButton_BySong is checked, so the
				// song display is chosen.
				listView_sources_SelectedIndexChanged(sender, e);
			}
		}

		#endregion

		#region List Row Selection Event Handlers

		/// <summary>
		/// Sorts the track list by the clicked column. Tracing from sortDirection = false: the
		/// first click on column 0 toggles to true, sorts ascending with "▼", and toggles back to
		/// false. A second click on column 0 skips the first toggle, sorts descending with "▲", and
		/// leaves true. A list with fewer than two rows is not sorted.
		/// </summary>
		public void listView_trackDisplay_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			if (_isDeletingAll) return;
			if (_autoSearch != null) return;
			// Determine if clicked column is already the column that is being sorted.
			int idOfPreviousColumn = -1;
			for (int i = 0; i < listView_trackDisplay.Columns.Count; i++)
			{
				// A trailing arrow marks the column sorted last. Each such marker is stripped
				// here, and the column's index is remembered.
				if (listView_trackDisplay.Columns[i].Text.EndsWith("▲") || listView_trackDisplay.Columns[i].Text.EndsWith("▼"))
				{
					// Removes the last two characters, which are the space and arrow appended
					// below.
					listView_trackDisplay.Columns[i].Text = listView_trackDisplay.Columns[i].Text.Remove(listView_trackDisplay.Columns[i].Text.Length-2, 2);
					idOfPreviousColumn = i;
				}
			}
				
			// The extra toggle happens only when a different column is clicked, so the branch
			// chosen below depends on whether the column changed.
			if (e.Column != idOfPreviousColumn)
			{
				sortDirection = !sortDirection;
			}

			if (!sortDirection && listView_trackDisplay.Items.Count > 1)
			{
				System.Collections.IComparer myCompaer = new ListViewItemComparerDecending(e.Column);
				listView_trackDisplay.Columns[e.Column].Text += " " + '▲';
				this.listView_trackDisplay.ListViewItemSorter = myCompaer;
				sortDirection = !sortDirection;
			}
			else if (listView_trackDisplay.Items.Count > 1)
			{
				System.Collections.IComparer myCompaer = new ListViewItemComparerAscending(e.Column);
				listView_trackDisplay.Columns[e.Column].Text += " " + '▼';
				this.listView_trackDisplay.ListViewItemSorter = myCompaer;
				sortDirection = !sortDirection;
			}

		}

		/// <summary>
		/// Clears the image panel and, for a selected track, starts an image search or shows why
		/// none can run. It also enables or disables the copy and paste toolbar buttons.
		/// </summary>
		private void listView_trackDisplay_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// autoSearchAll starts its own searches, so the selection changes it makes are ignored
			// here.
			if (_autoSearch != null) return;
			button_transfer.Enabled = false;
			listView_imageDisplay.Items.Clear();
			panel_Picture.BackgroundImage = null;
			if (listView_trackDisplay.SelectedItems.Count > 0)
			{
                // The custom search picture button gets its enabled image from an embedded
                // resource as it is enabled.
                button_customSearch.Image = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("iAutoArtwork.customSearch.bmp"));
                button_customSearch.Enabled = true;
				
                if (listView_trackDisplay.SelectedItems[0].Tag != null)
				{
                    // An unlinked track gets a single untagged message row instead of a search. A
                    // "Podcast" genre gets its own message. The {0} argument appears only in the
                    // unlinked-track text.
                    if (((NodeInfo)listView_trackDisplay.SelectedItems[0].Tag)._isLinkedToiTunes == false)
                    {
                        // Toolbar buttons 0 and 1 are copy and paste, in the designer's order.
                        toolBar.Buttons[0].Enabled = false;
                        toolBar.Buttons[1].Enabled = false;
                        ListViewItem item = new ListViewItem("");
                        if (((NodeInfo)listView_trackDisplay.SelectedItems[0].Tag)._genre == "Podcast")
                        {
                            item.SubItems.Add(String.Format("Podcast detected, no image search available.", ((NodeInfo)listView_trackDisplay.SelectedItems[0].Tag)._trackInfo.Name));
                        }
                        else
                        {
                            item.SubItems.Add(String.Format("The track '{0}' is not linked properly within iTunes (Source cannot be found)",((NodeInfo)listView_trackDisplay.SelectedItems[0].Tag)._trackInfo.Name));
                        }
                        listView_imageDisplay.Items.Add(item);
                        return;
                    }
                    // Passes the same 10 and false that autoSearchAll uses; the custom search
                    // passes true instead.
                    googleSearch.launchSearch((NodeInfo)listView_trackDisplay.SelectedItems[0].Tag, 10, false);

                    // Copy needs existing iTunes artwork on the track; paste needs a file saved by
                    // an earlier copy.
                    toolBar.Buttons[0].Enabled = (((NodeInfo)listView_trackDisplay.SelectedItems[0].Tag)._trackInfo.Artwork.Count > 0);
                    toolBar.Buttons[1].Enabled = (_copyImageLocation != null);
                }
                else
                {
                    toolBar.Buttons[0].Enabled = false;
                    toolBar.Buttons[1].Enabled = false;
                }

			}
            else
            {
                button_customSearch.Image = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("iAutoArtwork.customSearch_disabled.bmp"));
                button_customSearch.Enabled = false;
                toolBar.Buttons[0].Enabled = false;
                toolBar.Buttons[1].Enabled = false;
            }

		}

		/// <summary>
		/// Shows the selected image in the preview panel and switches between the transfer and
		/// delete buttons. Both buttons are docked to fill the same panel, so the one made visible
		/// takes the space.
		/// </summary>
		private void listView_imageDisplay_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (listView_imageDisplay.SelectedItems.Count > 0)
			{
				int index = 0;
                // During an automatic search the preview shows row 0. That is the row
                // autoSearchAll transfers.
                if (_autoSearch == null) 
                    index = listView_imageDisplay.SelectedIndices[0];

				if (listView_imageDisplay.Items[index].Tag != null)
				{
					googleSearch.iImage item = (googleSearch.iImage)listView_imageDisplay.Items[index].Tag;
					// Copies the tagged bitmap and scales the copy to the preview panel size. The
					// bitmap in the row's tag keeps its full size for transfers.
					Image image = new Bitmap(item.bmp);
					image = new Bitmap(image, panel_Picture.Size);
					panel_Picture.BackgroundImage = image;
                    // Rows whose source starts with "iTunes" hold artwork already on the track,
                    // such as "iTunes Track Artwork #2". They offer deletion instead of transfer.
                    if (item.source.StartsWith("iTunes"))
                    {
                        button_transfer.Visible = false;
                        button_DeleteImage.Visible = true;
                        
                        // The Tag is the string "true" from the designer or a bool from
                        // changeControlState. ToString().ToLower() turns a bool true into "true"
                        // as well, so the button is enabled only while the controls are unlocked.
                        if (button_transfer.Tag.ToString().ToLower() == "true")
                        {
                            button_DeleteImage.Enabled = true;
                        }
                    }
                    else
                    {
                        if (_autoSearch == null)
                        {
                            button_DeleteImage.Visible = false;
                            button_transfer.Visible = true;
                            if (button_transfer.Tag.ToString().ToLower() == "true")
                            {
                                button_transfer.Enabled = true;
                            }
                        }
                    }
				}
				else
				{
					// Rows without a tag, such as the message row for an unlinked track or
					// podcast, clear the preview and disable the transfer.
					panel_Picture.BackgroundImage = null;
                    button_DeleteImage.Visible = false;
                    button_transfer.Visible = true;
					button_transfer.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Sorts the image list with the same toggle scheme as the track list, using
		/// imageSortDirection. Clicks on the Priority or Dimensions column use the integer
		/// comparers created with column index 0; the source column uses the text comparers.
		/// </summary>
		private void listView_imageDisplay_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
            if (_autoSearch != null) return;
            if (listView_imageDisplay.Enabled == false) return;
			// Determine if clicked column is already the column that is being sorted.
			int idOfPreviousColumn = -1;
			for (int i = 0; i < listView_imageDisplay.Columns.Count; i++)
			{
				if (listView_imageDisplay.Columns[i].Text.EndsWith("▲") || listView_imageDisplay.Columns[i].Text.EndsWith("▼"))
				{
					// Strips the " ▲" or " ▼" added by an earlier click, which is two characters.
					listView_imageDisplay.Columns[i].Text = listView_imageDisplay.Columns[i].Text.Remove(listView_imageDisplay.Columns[i].Text.Length-2, 2);
					idOfPreviousColumn = i;
				}
			}
				
			if (e.Column != idOfPreviousColumn)
			{
				imageSortDirection = !imageSortDirection;
			}

			if (!imageSortDirection && listView_imageDisplay.Items.Count > 1)
			{
				System.Collections.IComparer myCompaer = new ListViewItemComparerDecending(e.Column);
				if (e.Column == 0 || e.Column == 2)
					myCompaer = new ListViewItemComparerDecendingInt(0);

				listView_imageDisplay.Columns[e.Column].Text += " " + '▲';
				this.listView_imageDisplay.ListViewItemSorter = myCompaer;
				imageSortDirection = !imageSortDirection;
			}
			else if (listView_imageDisplay.Items.Count > 1)
			{
				System.Collections.IComparer myCompaer = new ListViewItemComparerAscending(e.Column);
				if (e.Column == 0 || e.Column == 2)
					myCompaer = new ListViewItemComparerAscendingInt(0);

				listView_imageDisplay.Columns[e.Column].Text += " " + '▼';
				this.listView_imageDisplay.ListViewItemSorter = myCompaer;
				imageSortDirection = !imageSortDirection;
			}
		}

		#endregion

		#region Delete/Transfer Images

		/// <summary>
		/// Deletes the selected iTunes artwork row from the selected track. It runs only when a
		/// track and a tagged image row are selected. The completion event is subscribed on each
		/// click, and iCom_ImageDeleteCompleted removes that subscription again.
		/// </summary>
		private void button_DeleteImage_Click(object sender, System.EventArgs e)
		{
			if (listView_trackDisplay.SelectedItems.Count > 0 && listView_imageDisplay.SelectedItems.Count > 0 && listView_imageDisplay.SelectedItems[0].Tag != null)
			{
				iCom.ImageDeleteCompleted += new iCom.ImageDeleteCompletedCallback(iCom_ImageDeleteCompleted);
				this.Cursor = Cursors.WaitCursor;
                NodeInfo nInfo = (NodeInfo)this.listView_trackDisplay.SelectedItems[0].Tag;
                int _startIndex = nInfo._imageListIndex;
                int _stopIndex = nInfo._imageListIndex;
                // With display options on, the track's thumbnail is replaced before iTunes is
                // changed. It becomes the artwork in the next iTunes row, else the previous one,
                // else the embedded placeholder image.
                if (checkBox_enableDisplayOptions.Checked)
                {
                    if (radioButton_ByAlbum.Checked)
                    {
                        // By album, the range ends at the image list index of the next track row,
                        // or at the image count for the last row. With _startIndex 4 and a next
                        // row at index 7, the loop below updates cache entries 5, 6 and 7.
                        if (listView_trackDisplay.Items.Count > (listView_trackDisplay.SelectedItems[0].Index + 1))
                        {
                            _stopIndex = ((NodeInfo)listView_trackDisplay.Items[(listView_trackDisplay.SelectedItems[0].Index + 1)].Tag)._imageListIndex;
                        }
                        else _stopIndex = listView_trackDisplay.SmallImageList.Images.Count;
                    }


                    if (listView_imageDisplay.Items.Count > (listView_imageDisplay.SelectedItems[0].Index + 1) && listView_imageDisplay.Items[(listView_imageDisplay.SelectedItems[0].Index+1)].SubItems[1].Text.StartsWith("iTunes Track Artwork"))
                    {
                        nInfo._image = (Bitmap)imageProcessing.FixedSize(((googleSearch.iImage)this.listView_imageDisplay.Items[(this.listView_imageDisplay.SelectedItems[0].Index+1)].Tag).bmp, 48, 48);
                        nInfo._large_image = (Bitmap)imageProcessing.FixedSize(((googleSearch.iImage)this.listView_imageDisplay.Items[(this.listView_imageDisplay.SelectedItems[0].Index + 1)].Tag).bmp, 96, 96);
                    }
                    else if (listView_imageDisplay.SelectedItems[0].Index > 0 && listView_imageDisplay.Items[(listView_imageDisplay.SelectedItems[0].Index - 1)].SubItems[1].Text.StartsWith("iTunes Track Artwork"))
                    {
                        nInfo._image = (Bitmap)imageProcessing.FixedSize(((googleSearch.iImage)this.listView_imageDisplay.Items[(this.listView_imageDisplay.SelectedItems[0].Index - 1)].Tag).bmp, 48, 48);
                        nInfo._large_image = (Bitmap)imageProcessing.FixedSize(((googleSearch.iImage)this.listView_imageDisplay.Items[(this.listView_imageDisplay.SelectedItems[0].Index - 1)].Tag).bmp, 96, 96);
                    }
                    else
                    {
                        nInfo._image = (Bitmap)imageProcessing.FixedSize(new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("iAutoArtwork.NoiTunesImagesFound.bmp")), 48, 48);
                        nInfo._large_image = (Bitmap)imageProcessing.FixedSize(new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("iAutoArtwork.NoiTunesImagesFound.bmp")), 96, 96);
                    }
                    this.listView_trackDisplay.SelectedItems[0].Tag = nInfo;
                    this.listView_trackDisplay.SmallImageList.Images[_startIndex] = (System.Drawing.Image)nInfo._image;
                    this.listView_trackDisplay.LargeImageList.Images[_startIndex] = (System.Drawing.Image)nInfo._large_image;
                    // Cache entries are updated only when a source playlist is shown, not tracks
                    // selected within iTunes. The cache is indexed by the library and playlist
                    // indexes from the selected source's tag.
                    if (!_useItunesForSelections.Checked)
                    {
                        iCom.LibraryInfo totalInfo2 = (iCom.LibraryInfo)listView_sources.SelectedItems[0].Tag;
                        for (int i = (_startIndex + 1); i < (_stopIndex + 1); i++)
                        {
                            NodeInfo tmpInfo = (NodeInfo)iCom._trackCache[totalInfo2.libIndex, totalInfo2.playlistIndex][i];
                            tmpInfo._image = nInfo._image;
                            tmpInfo._large_image = nInfo._large_image;
                            iCom._trackCache[totalInfo2.libIndex, totalInfo2.playlistIndex][i] = tmpInfo;
                        }
                    }
                    this.listView_trackDisplay.Refresh();

                }


                iCom.LibraryInfo totalInfo = (iCom.LibraryInfo)listView_sources.SelectedItems[0].Tag;
				
                // Locks the controls until iCom_ImageDeleteCompleted unlocks them.
                changeControlState(false);
				// Library and playlist indexes are passed one lower than the values used for
				// _trackCache. The artwork number is the one in the row's source, "iTunes Track
				// Artwork #N".
				iCom.startImageDelete(totalInfo.libIndex-1, totalInfo.playlistIndex-1, ((NodeInfo)listView_trackDisplay.SelectedItems[0].Tag)._firstSongIndex, radioButton_ByAlbum.Checked, int.Parse(((googleSearch.iImage)listView_imageDisplay.SelectedItems[0].Tag).source.Split('#')[1]), _useItunesForSelections.Checked);
            }
		}

		/// <summary>
		/// Runs when iCom reports the delete as finished. Called from another thread, it re-invokes
		/// itself on the UI thread. It unsubscribes first, because every delete click subscribes
		/// again and would otherwise get one more call per click.
		/// </summary>
		private void iCom_ImageDeleteCompleted()
		{
			if (listView_imageDisplay.InvokeRequired)
			{
				listView_imageDisplay.Invoke(new MethodInvoker(iCom_ImageDeleteCompleted));
				return;
			}
            iCom.ImageDeleteCompleted -= new iCom.ImageDeleteCompletedCallback(iCom_ImageDeleteCompleted);
            // The artwork after the deleted one moves up a number in iTunes, and so do their rows.
            int deleted = int.Parse(((googleSearch.iImage)listView_imageDisplay.SelectedItems[0].Tag).source.Split('#')[1]);
            // For example, deleting #2 out of #1 to #4 turns #3 into #2 and #4 into #3. Both the
            // row text and its tag are updated.
            foreach (ListViewItem row in listView_imageDisplay.Items)
            {
                if (row.SubItems[1].Text.StartsWith("iTunes Track Artwork #") && int.Parse(row.SubItems[1].Text.Split('#')[1]) > deleted)
                {
                    googleSearch.iImage artwork = (googleSearch.iImage)row.Tag;
                    artwork.source = "iTunes Track Artwork #" + (int.Parse(artwork.source.Split('#')[1]) - 1);
                    row.SubItems[1].Text = artwork.source;
                    row.Tag = artwork;
                }
            }
            // The row being removed is still the selected row, the one whose number was read
            // above.
            listView_imageDisplay.Items.Remove(listView_imageDisplay.SelectedItems[0]);
            if (listView_imageDisplay.Items.Count > 0)
            {
                // A first row showing "●" is a user-dropped image. Otherwise the Priority column
                // is renumbered 1 to n after the removal.
                if (listView_imageDisplay.Items[0].Text != "●")
                {
                    for (int i = 0; i < listView_imageDisplay.Items.Count; i++)
                    {
                        listView_imageDisplay.Items[i].Text = String.Format("{0}", i+1);
                    }
                }
            }
            this.Cursor = Cursors.Default;
			changeControlState(true);
 		}

		/// <summary>
		/// Stops running searches before the transfer so they do not keep changing the image list,
		/// then transfers the selected row's image.
		/// </summary>
		private void button_transfer_Click(object sender, System.EventArgs e)
		{
			googleSearch.abortAll();
            imageTransfer_Helper(false);
		}

        /// <summary>
        /// Sends an image to iTunes for the selected track. With isCopyPaste it loads the file
        /// saved by the copy button; otherwise it uses the selected image row's bitmap. It runs
        /// only when a track and a tagged image row are selected.
        /// </summary>
        private void imageTransfer_Helper(bool isCopyPaste)
        {
            Bitmap image = null;

            if (isCopyPaste)
            {
                image = new Bitmap(_copyImageLocation);
            }
            else
            {
                image = ((googleSearch.iImage)listView_imageDisplay.SelectedItems[0].Tag).bmp;
            }

            if (listView_trackDisplay.SelectedItems.Count > 0 && listView_imageDisplay.SelectedItems.Count > 0 && listView_imageDisplay.SelectedItems[0].Tag != null)
            {
                iCom.ImageTransferCompleted += new iCom.ImageTransferCompletedCallback(iCom_ImageTransferCompleted);
                this.Cursor = Cursors.WaitCursor;
                // If row 0 is not iTunes artwork, the track shows none yet. In that case, with
                // display options on, its thumbnails are set from the new image, using the same
                // range rule as the delete handler.
                if (listView_imageDisplay.Items[0].SubItems[1].Text.StartsWith("iTunes Track Artwork #") == false)
                {
                    NodeInfo nInfo = (NodeInfo)this.listView_trackDisplay.SelectedItems[0].Tag;
                    int _startIndex = nInfo._imageListIndex;
                    int _stopIndex = nInfo._imageListIndex;

                    if (checkBox_enableDisplayOptions.Checked)
                    {
                        if (radioButton_ByAlbum.Checked)
                        {
                            if (listView_trackDisplay.Items.Count > (listView_trackDisplay.SelectedItems[0].Index + 1))
                            {
                                _stopIndex = ((NodeInfo)listView_trackDisplay.Items[(listView_trackDisplay.SelectedItems[0].Index + 1)].Tag)._imageListIndex;
                            }
                            else _stopIndex = listView_trackDisplay.SmallImageList.Images.Count;
                        }

                        nInfo._image = (Bitmap)imageProcessing.FixedSize(new Bitmap(image), 48, 48);
                        nInfo._large_image = (Bitmap)imageProcessing.FixedSize(new Bitmap(image), 96, 96);
                        this.listView_trackDisplay.SelectedItems[0].Tag = nInfo;
                        this.listView_trackDisplay.SmallImageList.Images[_startIndex] = (System.Drawing.Image)nInfo._image;
                        this.listView_trackDisplay.LargeImageList.Images[_startIndex] = (System.Drawing.Image)nInfo._large_image;
                        if (!_useItunesForSelections.Checked)
                        {

                            iCom.LibraryInfo totalInfo = (iCom.LibraryInfo)listView_sources.SelectedItems[0].Tag;
                            for (int i = (_startIndex + 1); i < (_stopIndex + 1); i++)
                            {
                                NodeInfo tmpInfo = (NodeInfo)iCom._trackCache[totalInfo.libIndex, totalInfo.playlistIndex][i];
                                tmpInfo._image = nInfo._image;
                                tmpInfo._large_image = nInfo._large_image;
                                iCom._trackCache[totalInfo.libIndex, totalInfo.playlistIndex][i] = tmpInfo;
                            }
                        }
                        this.listView_trackDisplay.Refresh();
                    }
                }
                else if (globals._prefsGet_DeleteArtIfContains())
                {
                    // The loop runs as many times as there were rows at the start. Each pass
                    // removes row 0 only while it is an iTunes artwork row, so the block of iTunes
                    // rows at the top is stripped. This happens when existing artwork is to be
                    // deleted on transfer.
                    for (int i = listView_imageDisplay.Items.Count; i > 0; i--)
                    {
                        if (listView_imageDisplay.Items[0].SubItems[1].Text.StartsWith("iTunes Track Artwork #"))
                        {
                            listView_imageDisplay.Items.RemoveAt(0);
                        }
                    }
                }

                iCom.LibraryInfo totalInfo2 = (iCom.LibraryInfo)listView_sources.SelectedItems[0].Tag;

                // Kept for iCom_ImageTransferCompleted, which builds the new iTunes row from it.
                _transferImage = image;
                // Indexes are passed one lower, as in the delete call. The flags are album mode,
                // the delete-existing-artwork preference, and the iTunes-selection mode.
                iCom.startImageTransfer(image, totalInfo2.libIndex - 1, totalInfo2.playlistIndex - 1, ((NodeInfo)listView_trackDisplay.SelectedItems[0].Tag)._firstSongIndex, radioButton_ByAlbum.Checked, globals._prefsGet_DeleteArtIfContains(), _useItunesForSelections.Checked);
                // Locks the controls until iCom_ImageTransferCompleted unlocks them.
                changeControlState(false);
            }

        }

		/// <summary>
		/// Adds a row for the artwork just written to iTunes. Like the delete completion, it
		/// re-invokes itself on the UI thread and unsubscribes from the event.
		/// </summary>
		private void iCom_ImageTransferCompleted()
		{
			if (listView_imageDisplay.InvokeRequired)
			{
				listView_imageDisplay.Invoke(new MethodInvoker(iCom_ImageTransferCompleted));
				return;
			}
            iCom.ImageTransferCompleted -= new iCom.ImageTransferCompletedCallback(iCom_ImageTransferCompleted);
			
            // Counts the leading iTunes rows, and the new row is inserted right after them with
            // the next number. With two such rows, it goes in at index 2 as "iTunes Track Artwork
            // #3".
            int ct2 = 0;
            for (int i = 0; i < listView_imageDisplay.Items.Count; i++)
            {
                if (listView_imageDisplay.Items[i].SubItems[1].Text.StartsWith("iTunes Track Artwork #") == false) break;
                ct2++;
            }
			ListViewItem item = new ListViewItem("1");
			googleSearch.iImage source = new googleSearch.iImage();
			source._albumInfo = (NodeInfo)listView_trackDisplay.SelectedItems[0].Tag;
			source._item = item;
			source.bmp = _transferImage;
            source.source = String.Format("iTunes Track Artwork #{0}", ct2 + 1);
			item.Tag = source;
			item.SubItems.Add(source.source);
			item.SubItems.Add(String.Format("{0} x {1}", source.bmp.Width, source.bmp.Height));
            
            listView_imageDisplay.Items.Insert(ct2, item);
            if (listView_imageDisplay.Items.Count > 0)
            {
                // Unless the first row is a dropped image marked "●", rows from index 1 on are
                // renumbered as index + 1, and row 0 keeps its own text.
                if (listView_imageDisplay.Items[0].Text != "●")
                {
                    for (int i = 1; i < listView_imageDisplay.Items.Count; i++)
                    {
                        listView_imageDisplay.Items[i].Text = String.Format("{0}", i+1);
                    }
                }
            }
			this.Cursor = Cursors.Default;

            changeControlState(true);
		}

		#endregion

		#region Automatic Search

		/// <summary>
		/// The button's text serves as its state: "Start Automatic Search" starts a worker and
		/// "Stop Automatic Search" stops it. Editing either label text changes this behaviour.
		/// </summary>
		private void button_autoSearch_Click(object sender, System.EventArgs e)
		{
			if (button_autoSearch.Text == "Start Automatic Search")
			{
				// Locks the controls before the worker starts, so no user action interleaves with
				// the worker's selections.
				changeControlState(false);
				_autoSearch = new System.Threading.Thread(new System.Threading.ThreadStart(autoSearchAll));
				_autoSearch.Name = "Auto Search";
				_autoSearch.Start();
				button_autoSearch.Text = "Stop Automatic Search";
			}
			else if (button_autoSearch.Text == "Stop Automatic Search")
			{
				panel_Picture.BackgroundImage = null;
				// Stopping cancels iCom's image thread and all searches, unlocks the controls, and
				// clears the preview and image list.
				iCom.aboutImageThread();
				googleSearch.abortAll();
				changeControlState(true);
				button_autoSearch.Text = "Start Automatic Search";
				label_ItunesStatus.Text = "Status: Ready";
				panel_Picture.BackgroundImage = null;
				listView_imageDisplay.Items.Clear();
				panel_Picture.BackgroundImage = null;
                // A suspended thread is not aborted or joined. Otherwise Abort raises
                // ThreadAbortException in the worker, and Join waits for it to end; an exception
                // from Join is ignored.
                if (_autoSearch.ThreadState != System.Threading.ThreadState.Suspended)
                {
                    _autoSearch.Abort();
                    try
                    {
                        _autoSearch.Join();
                    }
                    catch
                    {
                    }
                }
				// Clearing the field lets the list handlers act again.
				_autoSearch = null;
			}
		}

		/// <summary>
		/// This and the helpers below are called from the automatic search worker. When called off
		/// the UI thread, each re-invokes itself through Invoke with its matching delegate and
		/// returns that result; on the UI thread it acts directly.
		/// </summary>
		private void selectItem(ListView lv, int listViewIndex, bool selected)
		{
			if (lv.InvokeRequired)
			{
				lv.Invoke(new selectItem_callback(selectItem), new object[3]{lv, listViewIndex, selected});
				return;
			}
			lv.Items[listViewIndex].Selected = selected;
		}

		private void ensureVisible(ListView lv, int listViewIndex)
		{
			if (lv.InvokeRequired)
			{
				lv.Invoke(new ensureVisible_callback(ensureVisible), new object[2]{lv, listViewIndex});
				return;
			}
			lv.Items[listViewIndex].EnsureVisible();
		}

		/// <summary>
		/// With selectedItems true, index counts within SelectedItems; otherwise it counts within
		/// all Items.
		/// </summary>
		private object getNodeTag(ListView lv, int index, bool selectedItems)
		{
			if (lv.InvokeRequired)
			{
				return lv.Invoke(new getNodeTag_callbackB(getNodeTag), new object[3]{lv, index, selectedItems});
			}
			if (selectedItems)
				return lv.SelectedItems[index].Tag;
			return lv.Items[index].Tag;
		}

		private object getNodeTag(ListView lv, int index)
		{
			if (lv.InvokeRequired)
			{
				return lv.Invoke(new getNodeTag_callback(getNodeTag), new object[2]{lv, index});
			}
			return lv.Items[index].Tag;
		}

		private int getCount(ListView lv, bool selectedItems)
		{
			if (lv.InvokeRequired)
			{
				// Invoke returns object, so the count is unboxed here.
				return (int)lv.Invoke(new getCount_callback(getCount), new object[2]{lv, selectedItems});
			}
			if (selectedItems)
				return lv.SelectedItems.Count;
			return lv.Items.Count;
		}

		private string getSubItemText(ListView lv, int itemIndex, int subItemIndex, bool selectedItems)
		{
			if (lv.InvokeRequired)
			{
				return (string)lv.Invoke(new getSubItemText_callback(getSubItemText), new object[4]{lv, itemIndex, subItemIndex, selectedItems});
			}
			if (selectedItems)
				return lv.SelectedItems[itemIndex].SubItems[subItemIndex].Text;
			return lv.Items[itemIndex].SubItems[subItemIndex].Text;
		}

		private int getIndex(ListView lv, int index)
		{
			if (lv.InvokeRequired)
			{
				return (int)lv.Invoke(new getIndex_callback(getIndex), new object[2]{lv, index});
			}
			// Returns the position in the whole list of the index-th selected row.
			return lv.SelectedItems[index].Index;
		}

		/// <summary>
		/// Worker body of the automatic search. Row by row, it selects the track and searches for
		/// it. If the search leaves a usable image at the top of the list, it transfers that image
		/// and waits for the transfer before moving on.
		/// </summary>
		private void autoSearchAll()
		{
			for (int i = 0; i < listView_trackDisplay.Items.Count; i++)
			{
                string returnResults = String.Empty;
                // The license is checked again before every track, and the first failure ends the
                // whole run.
                if (!globals.authenticate(ref returnResults))
                {
                    break;
                }
				selectItem(listView_trackDisplay, i, true);
				ensureVisible(listView_trackDisplay, i);
				NodeInfo selected = (NodeInfo)getNodeTag(listView_trackDisplay, i);
				bool continueOn = false;
				// A track is skipped when it already has artwork and the preference excludes such
				// tracks, or when it is not linked to iTunes.
				if (globals._prefsGet_SearchTracksThatContainArtwork() == false)
				{
					if (selected._trackInfo.Artwork.Count != 0)
					{
						continueOn = true;
					}
				}
                if (continueOn == false)
                {
                    if (selected._isLinkedToiTunes == false)
                    {
                        continueOn = true;
                    }

                }

                if (continueOn == false)
                {
                    // launchSearch returns its search thread. Joining it means the image list is
                    // filled before row 0 is read; an exception from Join is ignored.
                    Thread top = googleSearch.launchSearch(selected, 10, false);
                    try
                    {
                        top.Join();
                    }
                    catch
                    {
                    }
                    // Transfers only when the search produced rows, a track row and an image row
                    // are selected, and row 0 carries an image tag.
                    if (getCount(listView_imageDisplay, false) > 0 && getCount(listView_trackDisplay, true) > 0 && getCount(listView_imageDisplay, true) > 0 && getNodeTag(listView_imageDisplay, 0) != null)
                    {
                        iCom.LibraryInfo totalInfo = (iCom.LibraryInfo)getNodeTag(listView_sources, 0, true);
                        // Thumbnails change only when row 0 is not existing iTunes artwork. The
                        // range is found as in the manual transfer, and setImageForDisplayOption
                        // applies it on the UI thread.
                        if (getSubItemText(listView_imageDisplay, 0, 1, false).StartsWith("iTunes Track Artwork #") == false)
                        {
                            NodeInfo nInfo = (NodeInfo)getNodeTag(listView_trackDisplay, 0, true);
                            int _startIndex = nInfo._imageListIndex;
                            int _stopIndex = nInfo._imageListIndex;


                            if (radioButton_ByAlbum.Checked)
                            {
                                if (getCount(listView_trackDisplay, false) > (getIndex(listView_trackDisplay, 0) + 1))
                                {
                                    _stopIndex = ((NodeInfo)getNodeTag(listView_trackDisplay, getIndex(listView_trackDisplay, 0) + 1))._imageListIndex;
                                }
                                else _stopIndex = listView_trackDisplay.SmallImageList.Images.Count;
                            }

                            if (checkBox_enableDisplayOptions.Checked)
                            {
                                nInfo._image = (Bitmap)imageProcessing.FixedSize(new Bitmap(((googleSearch.iImage)getNodeTag(listView_imageDisplay, 0, true)).bmp), 48, 48);
                                nInfo._large_image = (Bitmap)imageProcessing.FixedSize(new Bitmap(((googleSearch.iImage)getNodeTag(listView_imageDisplay, 0, true)).bmp), 96, 96);
                                setImageForDisplayOption(nInfo, _startIndex, _stopIndex);
                            }

                        }
                        // Transfers row 0's bitmap to track i and blocks on the returned thread,
                        // so only one transfer runs at a time.
                        Thread bottom = iCom.startImageTransfer(((googleSearch.iImage)getNodeTag(listView_imageDisplay, 0)).bmp, totalInfo.libIndex - 1, totalInfo.playlistIndex - 1, ((NodeInfo)getNodeTag(listView_trackDisplay, i))._firstSongIndex, radioButton_ByAlbum.Checked, globals._prefsGet_DeleteArtIfContains(), _useItunesForSelections.Checked);
                        try
                        {
                            bottom.Join();
                        }
                        catch
                        {
                        }
                    }
                }
			}
			// Invoke waits until endAutoSearch has run on the UI thread; after that the field is
			// cleared.
			this.Invoke(new MethodInvoker(endAutoSearch));
			_autoSearch = null;
		}

		/// <summary>
		/// Restores the idle state after a run that ended by itself; it matches the stop branch of
		/// button_autoSearch_Click except for aborting the thread.
		/// </summary>
		private void endAutoSearch()
		{
			changeControlState(true);
			button_autoSearch.Text = "Start Automatic Search";
			label_ItunesStatus.Text = "Status: Ready";
			panel_Picture.BackgroundImage = null;
			listView_imageDisplay.Items.Clear();
		}

		/// <summary>
		/// UI-thread version of the thumbnail update in imageTransfer_Helper. It sets the selected
		/// row's node and its image-list slot, then copies the images to cache entries _startIndex
		/// + 1 to _stopIndex.
		/// </summary>
		private void setImageForDisplayOption(NodeInfo ni, int _startIndex, int _stopIndex)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new setImageForDisplayOption_callback(setImageForDisplayOption), new object[3]{ni, _startIndex, _stopIndex});
				return;
			}
			this.listView_trackDisplay.SelectedItems[0].Tag = ni;
			this.listView_trackDisplay.SmallImageList.Images[_startIndex] = ni._image;
			this.listView_trackDisplay.LargeImageList.Images[_startIndex] = ni._large_image;
			if (!_useItunesForSelections.Checked)
			{
				iCom.LibraryInfo totalInfo = (iCom.LibraryInfo)listView_sources.SelectedItems[0].Tag;
				for (int i = (_startIndex + 1); i < (_stopIndex + 1); i++)
				{
					NodeInfo tmpInfo = (NodeInfo)iCom._trackCache[totalInfo.libIndex, totalInfo.playlistIndex][i];
					tmpInfo._image = ni._image;
					tmpInfo._large_image = ni._large_image;
					iCom._trackCache[totalInfo.libIndex, totalInfo.playlistIndex][i] = tmpInfo;
				}
			}
			this.listView_trackDisplay.Refresh();
		}

 
		#endregion

		#region Control Panel

		/// <summary>
		/// Locks (false) or unlocks (true) the controls a user could use to change tracks or
		/// artwork during long operations. Each call also hides the custom search box and clears
		/// its text.
		/// </summary>
		private void changeControlState(bool val)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new changeControlState_callback(changeControlState), new object[1]{val});
				return;
			}
			if (!val)
			{
				button_customSearch.Image = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("iAutoArtwork.customSearch_disabled.bmp"));
			}
			else
			{
				button_customSearch.Image = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("iAutoArtwork.customSearch.bmp"));
			}
			button_customSearch.Enabled = val;
			panel1_customSearch.Visible = false;
			textBox_customSearch.Text = String.Empty;
			toolBar.Enabled = val;
			checkBox_enableDisplayOptions.Enabled = val;
			listView_trackDisplay.Enabled = val;
			_useItunesForSelections.Enabled = val;
			radioButton_ByAlbum.Enabled = val;
			radioButton_BySong.Enabled = val;
			listView_sources.Enabled = val;
			button_resyncTracks.Enabled = val;
			button_transfer.Enabled = val;
			button_DeleteImage.Enabled = val;
			// The buttons' Tag mirrors the lock state; listView_imageDisplay_SelectedIndexChanged
			// tests it before enabling either button.
			button_transfer.Tag = val;
			button_DeleteImage.Tag = val;
		}

        #endregion

		#region Administrative Functions

		/// <summary>
		/// After confirmation, selects each track row in turn and deletes all of that track's
		/// artwork directly through the iTunes COM object, using the selected source's library and
		/// playlist. It runs on the UI thread, and _isDeletingAll blocks header sorting meanwhile.
		/// </summary>
		private void menuItem_DeleteAllArt_Click(object sender, System.EventArgs e)
		{
			if (MessageBox.Show(this, "Are you sure you want to delete all of the artwork?", "Delete Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				_isDeletingAll = true;
				for (int i = 0; i < listView_trackDisplay.Items.Count; i++)
				{
					listView_trackDisplay.Items[i].Selected = true;
					listView_trackDisplay.Items[i].EnsureVisible();
					if (listView_trackDisplay.Items[i].Tag != null)
					{
						this.Cursor = Cursors.WaitCursor;

						iCom.LibraryInfo totalInfo = (iCom.LibraryInfo)listView_sources.SelectedItems[0].Tag;
						// A new iTunes application object is created for every tagged row. The COM
						// Tracks collection starts at 1, so row i is track i + 1.
						iTunesLib.iTunesApp iTunes = new iTunesLib.iTunesAppClass();
                        // Deletes from the last artwork down, so each index is still valid when reached.
                        for (int x = iTunes.Sources[totalInfo.libIndex].Playlists[totalInfo.playlistIndex].Tracks[i+1].Artwork.Count; x >= 1; x--)
                        {
                            iTunes.Sources[totalInfo.libIndex].Playlists[totalInfo.playlistIndex].Tracks[i + 1].Artwork[x].Delete();
                        }

						
					}
				}
				_isDeletingAll = false;
				this.Cursor = Cursors.Default;
            }
		}

		/// <summary>
		/// Only an OK from the preferences dialog reapplies the display-options visibility.
		/// </summary>
		private void menuItem_Preference_Click(object sender, System.EventArgs e)
		{
			Preferences prefs = new Preferences();
            if (prefs.ShowDialog(this) == DialogResult.OK)
            {
                panel_DisplayOptions.Visible = globals._prefsGet_ShowArtworkDisplayOption();
            }
		}

		private void menuItem_Exit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void menuItem_About_Click(object sender, System.EventArgs e)
		{
			About abtDlg = new About();
			abtDlg.ShowDialog(this);
		}
        /// <summary>
        /// Asks the web service for a newer version and offers to open the download.
        /// showNoUpdateMessage decides whether an up-to-date result is reported to the user.
        /// </summary>
        private void checkForUpdates(bool showNoUpdateMessage)
        {
            try
            {
                string updateURL = String.Empty;
                string updateText = String.Empty;
                // Sends the product name and the first three version parts. A version of "2.1.0"
                // is sent as "2", "1" and "0".
                string result = globals.getWebResult("checkForUpdates", new
                string[] { Application.ProductName, Application.ProductVersion.Split('.')[0], Application.ProductVersion.Split('.')[1], Application.ProductVersion.Split('.')[2] });


                // A reply starting with "1" means an update exists. Its '~'-separated field 1 is
                // the download address and field 2 the list of new features.
                if (result.StartsWith("1"))
                {
                    updateURL = result.Split('~')[1];
                    updateText = result.Split('~')[2];
                    Uri updateUri;
                    // The browser opens only for an absolute http or https address, and only after
                    // the user answers Yes.
                    bool isWebAddress = Uri.TryCreate(updateURL, UriKind.Absolute, out updateUri)
                        && (updateUri.Scheme == Uri.UriSchemeHttp || updateUri.Scheme == Uri.UriSchemeHttps);
                    if (isWebAddress && MessageBox.Show(this, "An update is avaiable, would you like to download it now?\r New Features include:\r" + updateText, "Update Available", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        System.Diagnostics.Process.Start(updateUri.AbsoluteUri);
                    }
                }
                else if (showNoUpdateMessage)
                {
                    
                        MessageBox.Show(this, "No updates are available at this time.", "No update available", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a bad reply format, is shown in an error box instead of
                // propagating.
                MessageBox.Show(this, ex.Message, "Error Opening Web Browser:", MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
        }
		/// <summary>
		/// On the first activation only, setting TopMost on and off brings the window to the front.
		/// If the preference allows, it then checks for updates without the "no update" message.
		/// </summary>
		private void iAutoArtwork_Art_Search_Activated(object sender, System.EventArgs e)
		{
			if (onlyOnce)
			{
				onlyOnce = false;
                this.TopMost = true;
                this.TopMost = false;
                if (globals._prefsGet_CheckForUpdates())
                {
                    checkForUpdates(false);
                }
			}
		}
		/// <summary>
		/// Shows a license error unless the previous failure was at most a second ago. lastThrow is
		/// updated on every failure, so failures at 0 s and 0.5 s show one message, while a further
		/// one at 2 s shows another.
		/// </summary>
		private void globals_authenticateFailed(string errorText)
		{
			TimeSpan thisThrow = DateTime.Now.Subtract(lastThrow);
			if (thisThrow.TotalSeconds > 1)
			{
				MessageBox.Show(this, errorText, "License Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			lastThrow = System.DateTime.Now;
		}
        
        /// <summary>
        /// Opens the purchase page in the browser; the toolbar buy button also routes here.
        /// </summary>
        private void menuItem_Buy_Click(object sender, EventArgs e)
        {
            myWebRequest.openWebBrowser(@"http://www.vendor.example/iAutoArtwork/Buy.htm");
        }

        /// <summary>
        /// After a successful activation, reloads the purchase type and shows the buy and activate
        /// menu items only if it is still demo. It then sets the full-version title.
        /// </summary>
        private void menuItem_ActivateByEmail_Click(object sender, EventArgs e)
        {
            Activate_By_Email aBYe = new Activate_By_Email();
            if (aBYe.ShowDialog(this) == DialogResult.OK)
            {
                globals.setPurchaseType();
                menuItem_Buy.Visible = (globals._purchaseType == globals.purchaseType.demo);
                menuItem_BuySeperator.Visible = (globals._purchaseType == globals.purchaseType.demo);
                menuItem_ActivateByEmail.Visible = (globals._purchaseType == globals.purchaseType.demo);
                this.Text = Application.ProductName + " - Full Version";

                MessageBox.Show("iAutoArtwork Activated.");
            }
        }

        /// <summary>
        /// Menu check for updates; unlike the start-up check, it also reports when no update
        /// exists.
        /// </summary>
        private void menuItem2_Click(object sender, EventArgs e)
        {
            checkForUpdates(true);
        }

        private void menuItem7_Click(object sender, EventArgs e)
        {
            myWebRequest.openWebBrowser(@"http://www.vendor.example/iAutoArtwork/Manual/");
        }

        /// <summary>
        /// Loads the selected source's tracks into the track list in album or song mode. The custom
        /// search button stays disabled until a track is selected. An empty selection, as during a
        /// resync, loads nothing.
        /// </summary>
        private void listView_sources_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listView_sources.SelectedItems.Count > 0)
            {
                button_customSearch.Image = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("iAutoArtwork.customSearch_disabled.bmp"));
                button_customSearch.Enabled = false;

                iCom.LibraryInfo info = (iCom.LibraryInfo)listView_sources.SelectedItems[0].Tag;
                iCom.DisplaySetting dSet = iCom.DisplaySetting.ByAlbum;
                if (radioButton_BySong.Checked)
                {
                    dSet = iCom.DisplaySetting.BySong;
                }
                iCom.populateAlbumList(ref listView_trackDisplay, dSet, info.libIndex, info.playlistIndex, this._useItunesForSelections.Checked);
            }
        }

        /// <summary>
        /// When only iTunes-selected tracks are shown, the source list is hidden and Delete All
        /// Artwork is disabled. Searches are stopped and the tracks reloaded in the new mode.
        /// </summary>
        private void _useItunesForSelections_CheckedChanged(object sender, EventArgs e)
        {
            groupBox_iTunesSources.Visible = !(_useItunesForSelections.Checked);
            menuItem_DeleteAllArt.Enabled = !(_useItunesForSelections.Checked);
            googleSearch.abortAll();
            button_transfer.Enabled = false;
            listView_imageDisplay.Items.Clear();
            panel_Picture.BackgroundImage = null;
            listView_sources_SelectedIndexChanged(sender, e); 
        }

        /// <summary>
        /// Works only with display options enabled. The first combo entry shows details and the
        /// second large icons; the entries are compared by reference with Items.
        /// </summary>
        private void comboBox_TrackView_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (checkBox_enableDisplayOptions.Checked)
            {
                if (comboBox_TrackView.Items[0] == comboBox_TrackView.SelectedItem)
                {
                    listView_trackDisplay.View = System.Windows.Forms.View.Details;
                }
                else if (comboBox_TrackView.Items[1] == comboBox_TrackView.SelectedItem)
                {
                    listView_trackDisplay.View = System.Windows.Forms.View.LargeIcon;
                }
            }
        }

        /// <summary>
        /// Tells iCom whether to build track images, applies the chosen view, and resyncs so the
        /// track list is rebuilt. Turning the option off installs an empty 16 by 16 image list and
        /// returns to the details view.
        /// </summary>
        private void checkBox_enableDisplayOptions_CheckedChanged(object sender, EventArgs e)
        {
            comboBox_TrackView.Enabled = checkBox_enableDisplayOptions.Checked;
            iCom._showImages = checkBox_enableDisplayOptions.Checked;
            comboBox_TrackView_SelectedIndexChanged(sender, e);
            button_resyncTracks_Click(sender, e);

            if (checkBox_enableDisplayOptions.Checked == false)
            {
                ImageList list = new ImageList();
                list.ImageSize = new Size(16, 16);
                listView_trackDisplay.SmallImageList = list;
                listView_trackDisplay.LargeImageList = list;
                listView_trackDisplay.View = System.Windows.Forms.View.Details;
            }
        }

        /// <summary>
        /// The hover image is shown only while the button is enabled, so a disabled button keeps
        /// its disabled image.
        /// </summary>
        private void button_customSearch_MouseEnter(object sender, EventArgs e)
        {
            if (button_customSearch.Enabled)
            {
                button_customSearch.Image = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("iAutoArtwork.customSearch_over.bmp"));
            }
        }

        private void button_customSearch_MouseLeave(object sender, EventArgs e)
        {
            if (button_customSearch.Enabled)
            {
                button_customSearch.Image = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("iAutoArtwork.customSearch.bmp"));
            }
        }

        /// <summary>
        /// Toggles the search box only while the button is enabled. Hiding the box clears its text;
        /// showing it moves focus to the text box.
        /// </summary>
        private void button_customSearch_Click(object sender, EventArgs e)
        {
            if (button_customSearch.Enabled)
            {
                panel1_customSearch.Visible = !(panel1_customSearch.Visible);
            }
            if (!panel1_customSearch.Visible)
            {
                textBox_customSearch.Text = String.Empty;
            }
            else
            {
                textBox_customSearch.Focus();
            }
        }

        /// <summary>
        /// Hides and clears the custom search box without searching.
        /// </summary>
        private void button_customSearchCancel_Click(object sender, EventArgs e)
        {
            panel1_customSearch.Visible = false;
            textBox_customSearch.Text = String.Empty;
        }

        private void iAutoArtwork_Art_Search_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Dispatches by position in the toolbar: 0 copy, 1 paste, 3 preferences, 5 buy, 6 updates,
        /// 7 manual, 8 support. Positions 2 and 4 are separators.
        /// </summary>
        private void toolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
            string _tmpCopy = _copyImageLocation;
            if (e.Button == toolBar.Buttons[0])
            {
                try
                {
                    // Copy saves the selected row's bitmap to the location googleSearch gives. On
                    // failure the error is logged, the copied path is cleared and paste is
                    // disabled.
                    _copyImageLocation = googleSearch.getCurrentTmpFileLocation();
                    ((googleSearch.iImage)listView_imageDisplay.SelectedItems[0].Tag).bmp.Save(_copyImageLocation);

                    toolBar.Buttons[1].Enabled = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "Copy error, the artwork could not be copied.", "Copy Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    _copyImageLocation = _tmpCopy;
                    globals.logError(ex, "COPY Toolbar");
                    _copyImageLocation = null;
                    toolBar.Buttons[1].Enabled = false;
                }
                
            }
            else if (e.Button == toolBar.Buttons[1])
            {
                // Paste runs the normal transfer path with the copied file as the image.
                imageTransfer_Helper(true);
            }
            else if (e.Button == toolBar.Buttons[3])
            {
                this.menuItem_Preference_Click(sender, e);
            }
            else if (e.Button == toolBar.Buttons[5])
            {
                this.menuItem_Buy_Click(sender, e);
            }
            else if (e.Button == toolBar.Buttons[6])
            {
                this.menuItem2_Click(sender, e);
            }
            else if (e.Button == toolBar.Buttons[7])
            {
                this.menuItem7_Click(sender, e);
            }
            else if (e.Button == toolBar.Buttons[8])
            {
                this.menuItem_contactSupport_Click(sender, e);
            }

        }

        private void menuItem_contactSupport_Click(object sender, EventArgs e)
        {
            MITETOR_Support support = new MITETOR_Support();
            support.ShowDialog(this);
        }

        /// <summary>
        /// Stores the typed text on the selected track's node and starts a search with the custom
        /// flag set. The box is then cleared and hidden. It needs a selected track.
        /// </summary>
        private void button_customSearchStart_Click(object sender, EventArgs e)
        {
            ((NodeInfo)(this.listView_trackDisplay.SelectedItems[0].Tag))._customSearch = textBox_customSearch.Text;
            googleSearch.launchSearch((NodeInfo)listView_trackDisplay.SelectedItems[0].Tag, 10, true);
            textBox_customSearch.Text = String.Empty;
            panel1_customSearch.Visible = false;

        }

        /// <summary>
        /// Any change of the button's enabled state closes and clears the custom search box.
        /// </summary>
        private void button_customSearch_EnabledChanged(object sender, EventArgs e)
        {
            panel1_customSearch.Visible = false;
            textBox_customSearch.Text = String.Empty;
        }

        /// <summary>
        /// Double-clicking a row runs whichever of transfer or delete is visible and enabled; any
        /// exception is swallowed.
        /// </summary>
        private void listView_imageDisplay_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                if (button_transfer.Enabled && button_transfer.Visible)
                    this.button_transfer_Click(sender, e);
                else if (button_DeleteImage.Enabled && button_DeleteImage.Visible)
                    this.button_DeleteImage_Click(sender, e);
            }
            catch { }
        }
        /// <summary>
        /// Lower-case extensions accepted for dropped images. Array.BinarySearch below needs this
        /// array to stay sorted.
        /// </summary>
        string[] compatibleExtenstions = new string[] { ".bmp", ".gif", ".jpeg", ".jpg", ".png", ".tiff", ".wmf" };
        /// <summary>
        /// A web address whose extension is not found is cut at its first '&amp;' and tested again.
        /// "cover.jpg&amp;size=2" gives ".jpg&amp;size=2" first, which fails, and then ".jpg",
        /// which matches.
        /// </summary>
        private bool isValidExtention(string fileName)
        {
            int _index = Array.BinarySearch(compatibleExtenstions, 0, compatibleExtenstions.Length, System.IO.Path.GetExtension(fileName).ToLower());
            if (_index < 0 && fileName.StartsWith("http"))
            {
                if (fileName.IndexOf("&") > 0)
                {
                    fileName = fileName.Split('&')[0];
                }
                _index = Array.BinarySearch(compatibleExtenstions, 0, compatibleExtenstions.Length, System.IO.Path.GetExtension(fileName).ToLower());
            }
            return _index >= 0;
        }
        
        private string[] getFileNames(DragEventArgs e)
        {
            string[] myfiles = null;
            // HTML is preferred over plain text, and text over a file list. From HTML the address
            // of the first image is taken. The method returns null when none of them is present.
            if (e.Data.GetDataPresent(DataFormats.Html))
            {
                // Takes the double-quoted src value of the first img tag and decodes HTML
                // entities, so "&amp;" becomes "&".
                myfiles = new string[] { System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Match((string)e.Data.GetData(DataFormats.Html), "<img[^>]*\\ssrc=\"([^\"]*)\"", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Groups[1].Value) };
            }
            else if (e.Data.GetDataPresent(DataFormats.Text))
            {
                myfiles = new string[] { (string)e.Data.GetData(DataFormats.Text) };
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                myfiles = (string[])e.Data.GetData(DataFormats.FileDrop);
                // Only the first dropped name is cut at '&', and only if it is a web address.
                if (myfiles[0].StartsWith("http") && myfiles[0].IndexOf("&") > 0)
                {
                    myfiles[0] = myfiles[0].Split('&')[0];
                }
            }
            return myfiles;
        }

        /// <summary>
        /// Adds a row for every dropped image, marked "●" with priority 9999 and the source "User
        /// Dropped Image". Web addresses are downloaded to a temporary file first.
        /// </summary>
        private void listView_imageDisplay_DragDrop(object sender, DragEventArgs e)
        {
            string[] myfiles = getFileNames(e);
            for (int x = 0; x < myfiles.Length; x++)
            {
                ListViewItem item = new ListViewItem("●");
                googleSearch.iImage info = new googleSearch.iImage();
                
                if (myfiles[x].StartsWith("http"))
                {
                    string tmpFile = System.IO.Path.GetTempFileName();
                    googleSearch.DownloadFile(myfiles[x], tmpFile);
                    Bitmap bmp = new Bitmap(tmpFile);
                    info.bmp = new Bitmap(bmp);
                    // The bitmap is copied and the file-backed one disposed, because GDI+ keeps a
                    // file locked while a Bitmap loaded from it is alive. This lets the temporary
                    // file be deleted.
                    bmp.Dispose();
                    System.IO.File.Delete(tmpFile);
                }
                else
                {
                    Bitmap bmp = new Bitmap(myfiles[x]);
                    info.bmp = new Bitmap(bmp);
                    bmp.Dispose();
                }

                // create the source type
                info.source = "User Dropped Image";
                info.priority = 9999;

                // link them back toe each other
                info._item = item;
                item.SubItems.Add("User Dropped Image");
                item.SubItems.Add(info.bmp.Width + " X " + info.bmp.Height);
                item.Tag = info;

                //add to the list
                listView_imageDisplay.Items.Add(item);
            }
            // No drop effect is reported back to the drag source.
            e.Effect = DragDropEffects.None;
        }
        /// <summary>
        /// Accepts a drag as a link only while a track is selected and at least one dragged name
        /// has a supported extension.
        /// </summary>
        private void listView_imageDisplay_DragEnter(object sender, DragEventArgs e)
        {
            if (listView_trackDisplay.SelectedItems.Count == 0) return;
            string[] myfiles = getFileNames(e);
            if (myfiles != null)
            {
                bool goodCount = false;
                for (int x = 0; x < myfiles.Length; x++)
                {
                    if (isValidExtention(myfiles[x]))
                    {
                        goodCount = true;
                        break;
                    }
                }
                if (goodCount)
                {
                    e.Effect = DragDropEffects.Link;
                }
                else
                {
                    e.Effect = DragDropEffects.None;
                }
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        #endregion

        #region Function Callback Delegates

        /// <summary>
        /// Delegate types matching the marshalling helpers above, used by their Invoke calls.
        /// </summary>
        delegate void setImageForDisplayOption_callback(NodeInfo ni, int _startIndex, int _stopIndex);
		delegate void selectItem_callback(ListView lv, int listViewIndex, bool selected);
		delegate void ensureVisible_callback(ListView lv, int listViewIndex);
		delegate int getCount_callback(ListView lv, bool selectedItems);
		delegate int getIndex_callback(ListView lv, int index);
		delegate object getNodeTag_callback(ListView lv, int index);
		delegate object getNodeTag_callbackB(ListView lv, int index, bool selectedItems);
		delegate string getSubItemText_callback(ListView lv, int itemIndex, int subItemIndex, bool selectedItems);
		delegate void changeControlState_callback(bool val);

        #endregion
    }
}
