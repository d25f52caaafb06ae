/*
 * Edits the program's preferences in a modal dialog. The constructor copies each stored value from
 * globals into its control, and OK copies every control back and then closes. The download timeout
 * is read and written through two globals fields directly; the other preferences go through getter
 * and setter pairs. Cancel closes through its own DialogResult and writes nothing.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace iAutoArtwork {
    /// <summary>
    /// One control for each preference in globals, filled from the getters. OK saves them through
    /// the setters and closes with DialogResult.OK; Cancel saves nothing.
    /// </summary>
    public class Preferences : Form {
        private Panel panel1;
        private CheckBox checkBox_searchTracksThatContainArtwork;
        private CheckBox checkBox_deleteArtIfContains;
        private CheckBox checkBox_limitFileSize;
        private NumericUpDown numericUpDown_fileSize;
        private CheckBox checkBox_downloadTimeout;
        private NumericUpDown numericUpDown_downloadTimeout;
        private CheckBox checkBox_showArtworkDisplayOption;
        private CheckBox checkBox_showErrorDialog;
        private CheckBox checkBox_checkForUpdates;
        private CheckBox checkBox_updateCount;
        private Button button_ok;
        private Button button_cancel;
        private IContainer components;

        public Preferences() {
            // Runs first because it creates the controls that the lines below fill.
            InitializeComponent();

            checkBox_searchTracksThatContainArtwork.Checked = globals._prefsGet_SearchTracksThatContainArtwork();
            checkBox_deleteArtIfContains.Checked = globals._prefsGet_DeleteArtIfContains();
            checkBox_limitFileSize.Checked = globals._prefsGet_LimitFileSize();
            // NumericUpDown rejects values outside its range, so a stored file size above 100000,
            // or a stored timeout outside 1 to 3600, makes the constructor throw.
            numericUpDown_fileSize.Value = globals._prefsGet_FileSize();
            checkBox_downloadTimeout.Checked = globals._DownloadTimeoutEnabled;
            numericUpDown_downloadTimeout.Value = globals._DownloadTimeout;
            checkBox_showArtworkDisplayOption.Checked = globals._prefsGet_ShowArtworkDisplayOption();
            checkBox_showErrorDialog.Checked = globals._prefsGet_ShowErrorDialog();
            checkBox_checkForUpdates.Checked = globals._prefsGet_CheckForUpdates();
            checkBox_updateCount.Checked = globals._prefsGet_UpdateCount();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.panel1 = new Panel();
            this.checkBox_searchTracksThatContainArtwork = new CheckBox();
            this.checkBox_deleteArtIfContains = new CheckBox();
            this.checkBox_limitFileSize = new CheckBox();
            this.numericUpDown_fileSize = new NumericUpDown();
            this.checkBox_downloadTimeout = new CheckBox();
            this.numericUpDown_downloadTimeout = new NumericUpDown();
            this.checkBox_showArtworkDisplayOption = new CheckBox();
            this.checkBox_showErrorDialog = new CheckBox();
            this.checkBox_checkForUpdates = new CheckBox();
            this.checkBox_updateCount = new CheckBox();
            this.button_ok = new Button();
            this.button_cancel = new Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = Color.White;
            this.panel1.Controls.Add(this.checkBox_searchTracksThatContainArtwork);
            this.panel1.Controls.Add(this.checkBox_deleteArtIfContains);
            this.panel1.Controls.Add(this.checkBox_limitFileSize);
            this.panel1.Controls.Add(this.numericUpDown_fileSize);
            this.panel1.Controls.Add(this.checkBox_downloadTimeout);
            this.panel1.Controls.Add(this.numericUpDown_downloadTimeout);
            this.panel1.Controls.Add(this.checkBox_showArtworkDisplayOption);
            this.panel1.Controls.Add(this.checkBox_showErrorDialog);
            this.panel1.Controls.Add(this.checkBox_checkForUpdates);
            this.panel1.Controls.Add(this.checkBox_updateCount);
            this.panel1.Location = new Point(8, 8);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(384, 248);
            this.panel1.TabIndex = 0;
            // 
            // checkBox_searchTracksThatContainArtwork
            // 
            this.checkBox_searchTracksThatContainArtwork.Location = new Point(8, 8);
            this.checkBox_searchTracksThatContainArtwork.Name = "checkBox_searchTracksThatContainArtwork";
            this.checkBox_searchTracksThatContainArtwork.Size = new Size(368, 20);
            this.checkBox_searchTracksThatContainArtwork.TabIndex = 0;
            this.checkBox_searchTracksThatContainArtwork.Text = "Automatic search includes tracks that already have artwork";
            // 
            // checkBox_deleteArtIfContains
            // 
            this.checkBox_deleteArtIfContains.Location = new Point(8, 32);
            this.checkBox_deleteArtIfContains.Name = "checkBox_deleteArtIfContains";
            this.checkBox_deleteArtIfContains.Size = new Size(368, 20);
            this.checkBox_deleteArtIfContains.TabIndex = 1;
            this.checkBox_deleteArtIfContains.Text = "Remove a track's artwork before transferring new artwork";
            // 
            // checkBox_limitFileSize
            // 
            this.checkBox_limitFileSize.Location = new Point(8, 56);
            this.checkBox_limitFileSize.Name = "checkBox_limitFileSize";
            this.checkBox_limitFileSize.Size = new Size(240, 20);
            this.checkBox_limitFileSize.TabIndex = 2;
            this.checkBox_limitFileSize.Text = "Only find images no larger than (k):";
            // 
            // numericUpDown_fileSize
            // 
            this.numericUpDown_fileSize.Location = new Point(256, 56);
            this.numericUpDown_fileSize.Maximum = new decimal(100000);
            this.numericUpDown_fileSize.Name = "numericUpDown_fileSize";
            this.numericUpDown_fileSize.Size = new Size(72, 20);
            this.numericUpDown_fileSize.TabIndex = 3;
            // 
            // checkBox_downloadTimeout
            // 
            this.checkBox_downloadTimeout.Location = new Point(8, 80);
            this.checkBox_downloadTimeout.Name = "checkBox_downloadTimeout";
            this.checkBox_downloadTimeout.Size = new Size(240, 20);
            this.checkBox_downloadTimeout.TabIndex = 4;
            this.checkBox_downloadTimeout.Text = "Download timeout (seconds):";
            // 
            // numericUpDown_downloadTimeout
            // 
            this.numericUpDown_downloadTimeout.Location = new Point(256, 80);
            this.numericUpDown_downloadTimeout.Maximum = new decimal(3600);
            this.numericUpDown_downloadTimeout.Minimum = new decimal(1);
            this.numericUpDown_downloadTimeout.Name = "numericUpDown_downloadTimeout";
            this.numericUpDown_downloadTimeout.Size = new Size(72, 20);
            this.numericUpDown_downloadTimeout.TabIndex = 5;
            this.numericUpDown_downloadTimeout.Value = new decimal(20);
            // 
            // checkBox_showArtworkDisplayOption
            // 
            this.checkBox_showArtworkDisplayOption.Location = new Point(8, 104);
            this.checkBox_showArtworkDisplayOption.Name = "checkBox_showArtworkDisplayOption";
            this.checkBox_showArtworkDisplayOption.Size = new Size(368, 20);
            this.checkBox_showArtworkDisplayOption.TabIndex = 6;
            this.checkBox_showArtworkDisplayOption.Text = "Show the artwork display options";
            // 
            // checkBox_showErrorDialog
            // 
            this.checkBox_showErrorDialog.Location = new Point(8, 128);
            this.checkBox_showErrorDialog.Name = "checkBox_showErrorDialog";
            this.checkBox_showErrorDialog.Size = new Size(368, 20);
            this.checkBox_showErrorDialog.TabIndex = 7;
            this.checkBox_showErrorDialog.Text = "Show error dialogs";
            // 
            // checkBox_checkForUpdates
            // 
            this.checkBox_checkForUpdates.Location = new Point(8, 152);
            this.checkBox_checkForUpdates.Name = "checkBox_checkForUpdates";
            this.checkBox_checkForUpdates.Size = new Size(368, 20);
            this.checkBox_checkForUpdates.TabIndex = 8;
            this.checkBox_checkForUpdates.Text = "Check for updates at start-up";
            // 
            // checkBox_updateCount
            // 
            this.checkBox_updateCount.Location = new Point(8, 176);
            this.checkBox_updateCount.Name = "checkBox_updateCount";
            this.checkBox_updateCount.Size = new Size(368, 20);
            this.checkBox_updateCount.TabIndex = 9;
            this.checkBox_updateCount.Text = "Report each transfer to the use count";
            // 
            // button_ok
            // 
            this.button_ok.BackColor = Color.White;
            this.button_ok.FlatStyle = FlatStyle.Flat;
            this.button_ok.Location = new Point(312, 264);
            this.button_ok.Name = "button_ok";
            this.button_ok.TabIndex = 1;
            this.button_ok.Text = "OK";
            this.button_ok.Click += new EventHandler(this.button_ok_Click);
            // 
            // button_cancel
            // 
            this.button_cancel.BackColor = Color.White;
            this.button_cancel.DialogResult = DialogResult.Cancel;
            this.button_cancel.FlatStyle = FlatStyle.Flat;
            this.button_cancel.Location = new Point(232, 264);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.TabIndex = 2;
            this.button_cancel.Text = "Cancel";
            // 
            // Preferences
            // 
            this.AcceptButton = this.button_ok;
            this.AutoScaleBaseSize = new Size(5, 13);
            this.CancelButton = this.button_cancel;
            this.ClientSize = new Size(400, 296);
            this.Controls.Add(this.button_cancel);
            this.Controls.Add(this.button_ok);
            this.Controls.Add(this.panel1);
            this.ForeColor = Color.SteelBlue;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Preferences";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "iAutoArtwork Preferences";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The OK button has no DialogResult of its own, so this handler both saves and closes. The
        /// values are written one at a time, so if a setter throws, the values written before it
        /// stay saved and the dialog stays open.
        /// </summary>
        private void button_ok_Click(object sender, EventArgs e) {
            globals._prefsSet_SearchTracksThatContainArtwork(checkBox_searchTracksThatContainArtwork.Checked);
            globals._prefsSet_DeleteArtIfContains(checkBox_deleteArtIfContains.Checked);
            globals._prefsSet_LimitFileSize(checkBox_limitFileSize.Checked);
            globals._prefsSet_FileSize((int)numericUpDown_fileSize.Value);
            globals._DownloadTimeoutEnabled = checkBox_downloadTimeout.Checked;
            globals._DownloadTimeout = (int)numericUpDown_downloadTimeout.Value;
            globals._prefsSet_ShowArtworkDisplayOption(checkBox_showArtworkDisplayOption.Checked);
            globals._prefsSet_ShowErrorDialog(checkBox_showErrorDialog.Checked);
            globals._prefsSet_CheckForUpdates(checkBox_checkForUpdates.Checked);
            globals._prefsSet_UpdateCount(checkBox_updateCount.Checked);
            // Setting DialogResult on a form shown with ShowDialog hides the form and returns this
            // value to the caller.
            this.DialogResult = DialogResult.OK;
        }
    }
}
