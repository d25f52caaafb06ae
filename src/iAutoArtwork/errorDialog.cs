/*
 * Shows a fixed-size modal box with the message passed to the constructor; subclasses change only
 * the title.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace iAutoArtwork {
    /// <summary>
    /// Shows one message and an OK button. The other message dialogs (Application_Error,
    /// Demo_Expired, About) are this dialog with their own text and title.
    /// </summary>
    public class errorDialog : Form {
        private Panel panel1;
        private TextBox textBox_message;
        private Button button_ok;
        private IContainer components;

        public errorDialog(string text) {
            InitializeComponent();
            // Set after InitializeComponent, which creates the box. The box is read-only and
            // scrolls vertically, so long error details stay readable.
            textBox_message.Text = text;
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.panel1 = new Panel();
            this.textBox_message = new TextBox();
            this.button_ok = new Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = Color.White;
            this.panel1.Controls.Add(this.textBox_message);
            this.panel1.Location = new Point(8, 8);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(384, 128);
            this.panel1.TabIndex = 0;
            // 
            // textBox_message
            // 
            this.textBox_message.BackColor = Color.White;
            this.textBox_message.BorderStyle = BorderStyle.None;
            this.textBox_message.Location = new Point(8, 8);
            this.textBox_message.Multiline = true;
            this.textBox_message.Name = "textBox_message";
            this.textBox_message.ReadOnly = true;
            this.textBox_message.ScrollBars = ScrollBars.Vertical;
            this.textBox_message.Size = new Size(368, 112);
            this.textBox_message.TabIndex = 0;
            this.textBox_message.TabStop = false;
            // 
            // button_ok
            // 
            this.button_ok.BackColor = Color.White;
            this.button_ok.DialogResult = DialogResult.OK;
            this.button_ok.FlatStyle = FlatStyle.Flat;
            this.button_ok.Location = new Point(312, 144);
            this.button_ok.Name = "button_ok";
            this.button_ok.TabIndex = 1;
            this.button_ok.Text = "OK";
            // 
            // errorDialog
            // 
            this.AcceptButton = this.button_ok;
            this.AutoScaleBaseSize = new Size(5, 13);
            this.ClientSize = new Size(400, 176);
            this.Controls.Add(this.button_ok);
            this.Controls.Add(this.panel1);
            this.ForeColor = Color.SteelBlue;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "errorDialog";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "iAutoArtwork Error";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
