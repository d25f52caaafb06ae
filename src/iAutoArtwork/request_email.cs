/*
 * Collects one e-mail address in a modal dialog; the caller reads textBox_email after the dialog
 * closes with OK.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace iAutoArtwork {
    /// <summary>
    /// Asks for the user's e-mail address. globals.setPurchaseType reads textBox_email after
    /// ShowDialog. Activate_By_Email is this dialog with its own OK handling.
    /// </summary>
    public class request_email : Form {
        private Panel panel1;
        protected Label label1;
        private Label label2;
        /// <summary>
        /// Public so that callers can read the address after the dialog closes.
        /// </summary>
        public TextBox textBox_email;
        protected Button button_ok;
        private IContainer components;

        public request_email() {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.panel1 = new Panel();
            this.label1 = new Label();
            this.label2 = new Label();
            this.textBox_email = new TextBox();
            this.button_ok = new Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = Color.White;
            this.panel1.Controls.Add(this.textBox_email);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Location = new Point(8, 8);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(384, 72);
            this.panel1.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.Location = new Point(8, 8);
            this.label1.Name = "label1";
            this.label1.Size = new Size(368, 28);
            this.label1.TabIndex = 0;
            this.label1.Text = "Please enter your e-mail address, so that we can tell you about updates to iAutoArtwork.";
            // 
            // label2
            // 
            this.label2.Location = new Point(8, 40);
            this.label2.Name = "label2";
            this.label2.Size = new Size(56, 20);
            this.label2.TabIndex = 1;
            this.label2.Text = "Email:";
            this.label2.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // textBox_email
            // 
            this.textBox_email.Location = new Point(64, 40);
            this.textBox_email.Name = "textBox_email";
            this.textBox_email.Size = new Size(312, 20);
            this.textBox_email.TabIndex = 2;
            this.textBox_email.Text = "";
            // 
            // button_ok
            // 
            this.button_ok.BackColor = Color.White;
            this.button_ok.FlatStyle = FlatStyle.Flat;
            this.button_ok.Location = new Point(312, 88);
            this.button_ok.Name = "button_ok";
            this.button_ok.TabIndex = 1;
            this.button_ok.Text = "OK";
            this.button_ok.Click += new EventHandler(this.button_ok_Click);
            // 
            // request_email
            // 
            this.AcceptButton = this.button_ok;
            this.AutoScaleBaseSize = new Size(5, 13);
            this.ClientSize = new Size(400, 120);
            this.Controls.Add(this.button_ok);
            this.Controls.Add(this.panel1);
            this.ForeColor = Color.SteelBlue;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "request_email";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "iAutoArtwork Registration";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Closes with OK whatever was typed, an empty box included. Activate_By_Email overrides
        /// this to close only when the server answers "1".
        /// </summary>
        protected virtual void button_ok_Click(object sender, EventArgs e) {
            this.DialogResult = DialogResult.OK;
        }
    }
}
