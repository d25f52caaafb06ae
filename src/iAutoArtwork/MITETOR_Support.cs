/*
 * Support form that checks a name, an email and a message, then sends them with a machine
 * identifier through globals.getWebResultThrowError. Invalid fields are marked by errorProvider1
 * and keep the form open. Once every field is valid, a message box reports the outcome and the
 * form closes with OK.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Resources;

namespace iAutoArtwork {
    public class MITETOR_Support : Form {
        private Panel panel1;
        private Label label1;
        private TextBox textBox_name;
        private Label label2;
        private TextBox textBox_email;
        private Label label3;
        private TextBox textBox_message;
        private Button button_submit;
        private ErrorProvider errorProvider1;
        private IContainer components;

        public MITETOR_Support() {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            ResourceManager resources = new ResourceManager(typeof(MITETOR_Support));
            this.panel1 = new Panel();
            this.button_submit = new Button();
            this.label1 = new Label();
            this.textBox_name = new TextBox();
            this.label2 = new Label();
            this.textBox_email = new TextBox();
            this.label3 = new Label();
            this.textBox_message = new TextBox();
            this.errorProvider1 = new ErrorProvider();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = Color.White;
            this.panel1.Controls.Add(this.textBox_message);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.textBox_email);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.textBox_name);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Location = new Point(8, 8);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(448, 208);
            this.panel1.TabIndex = 0;
            // 
            // button_submit
            // 
            this.button_submit.BackColor = Color.White;
            this.button_submit.FlatStyle = FlatStyle.Flat;
            this.button_submit.Location = new Point(376, 224);
            this.button_submit.Name = "button_submit";
            this.button_submit.TabIndex = 1;
            this.button_submit.Text = "Submit";
            this.button_submit.Click += new EventHandler(this.button_submit_Click);
            // 
            // label1
            // 
            this.label1.Location = new Point(8, 8);
            this.label1.Name = "label1";
            this.label1.Size = new Size(88, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "Name:";
            this.label1.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // textBox_name
            // 
            this.textBox_name.Location = new Point(64, 8);
            this.textBox_name.Name = "textBox_name";
            this.textBox_name.Size = new Size(360, 20);
            this.textBox_name.TabIndex = 1;
            this.textBox_name.Text = "";
            // 
            // label2
            // 
            this.label2.Location = new Point(8, 32);
            this.label2.Name = "label2";
            this.label2.Size = new Size(88, 20);
            this.label2.TabIndex = 2;
            this.label2.Text = "Email:";
            this.label2.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // textBox_email
            // 
            this.textBox_email.Location = new Point(64, 32);
            this.textBox_email.Name = "textBox_email";
            this.textBox_email.Size = new Size(360, 20);
            this.textBox_email.TabIndex = 3;
            this.textBox_email.Text = "";
            // 
            // label3
            // 
            this.label3.Location = new Point(8, 56);
            this.label3.Name = "label3";
            this.label3.Size = new Size(88, 20);
            this.label3.TabIndex = 4;
            this.label3.Text = "Message:";
            this.label3.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // textBox_message
            // 
            this.textBox_message.Location = new Point(64, 64);
            this.textBox_message.Multiline = true;
            this.textBox_message.Name = "textBox_message";
            this.textBox_message.Size = new Size(360, 136);
            this.textBox_message.TabIndex = 5;
            this.textBox_message.Text = "";
            // 
            // errorProvider1
            // 
            this.errorProvider1.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            this.errorProvider1.ContainerControl = this;
            // 
            // MITETOR_Support
            // 
            this.AutoScaleBaseSize = new Size(5, 13);
            this.ClientSize = new Size(466, 256);
            this.Controls.Add(this.button_submit);
            this.Controls.Add(this.panel1);
            this.ForeColor = Color.SteelBlue;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MITETOR_Support";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "MITETOR Support";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private void button_submit_Click(object sender, EventArgs e) {
            bool isInError = false;
            // Old markers are cleared first so corrected fields lose them, and all three checks
            // run so every bad field is flagged at once.
            errorProvider1.SetError(textBox_name, null);
            errorProvider1.SetError(textBox_email, null);
            errorProvider1.SetError(textBox_message, null);

            if (textBox_name.Text == string.Empty) {
                isInError = true;
                errorProvider1.SetError(textBox_name, "Please include your name.");
            }
            if (!isEmail(textBox_email.Text)) {
                isInError = true;
                errorProvider1.SetError(textBox_email, "Email address is invalid.");
            }
            if (textBox_message.Text == string.Empty) {
                isInError = true;
                errorProvider1.SetError(textBox_message, "Please include a message.");
            }
            if (isInError) {
                return;
            }
            
            try {
                string functionName = "sendSupport";
                // The values go in the order name, email, machine identifier, message for
                // "sendSupport".
                string[] parameters = new string[4] {
                    textBox_name.Text,
                    textBox_email.Text,
                    globals.getMachineIdentifier(),
                    textBox_message.Text
                };
                string result = globals.getWebResultThrowError(functionName, parameters);
                // Only the exact reply "1" counts as success; any other reply, or any exception,
                // shows the failure message.
                if (result == "1") {
                    MessageBox.Show(this, "Message has been sent.");
                } else {
                    MessageBox.Show(this, "Message was NOT sent because of an error, please email 'support@softwarevendor.example'.");
                }
            } catch {
                MessageBox.Show(this, "Message was NOT sent because of an error, please email 'support@softwarevendor.example'.");
            }
            // Reached after success and failure alike.
            this.DialogResult = DialogResult.OK;
        }

        public bool isEmail(string inputEmail) {
            if (inputEmail == null) {
                return false;
            }
            string strRegex = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
            Regex regexp = new Regex(strRegex);
            if (regexp.IsMatch(inputEmail)) {
                return true;
            } else {
                return false;
            }
        }
    }
}
