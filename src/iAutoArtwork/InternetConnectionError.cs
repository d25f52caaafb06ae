/*
 * Dialog shown after a failed connection that lets the user enter a proxy address and port and
 * optional credentials, then retry. The constructor fills the fields from values stored through
 * QuabeVex.registry, falls back to the system default proxy, and ticks the matching checkboxes.
 * Retry writes the entered values into myWebRequest._proxy or myWebRequest._networkCredential,
 * saves them back to the registry, and sets DialogResult to OK so the caller can try the
 * connection again. Cancel sets DialogResult to Cancel.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Resources;

namespace iAutoArtwork {
    public class InternetConnectionError : Form {
        private Label label1;
        private Panel panel1;
        private CheckBox checkBox_useProxy;
        private TextBox textBox_address;
        private TextBox textBox_port;
        private Label label_address;
        private Label label2;
        private Panel panel_proxy;
        private Button button_retry;
        private Button button_cancel;
        private Panel panel2;
        private CheckBox checkBox_authentication;
        private Label label3;
        private Label label4;
        private Panel panel_authentication;
        private TextBox textBox_username;
        private TextBox textBox_password;
        private Label label5;
        private IContainer components;

        /// <summary>
        /// InitializeComponent runs first so the CheckedChanged handlers are wired; ticking a box
        /// here then enables its panel. Stored values take priority over the system proxy.
        /// </summary>
        public InternetConnectionError() {
            InitializeComponent();

            if (QuabeVex.registry.getValue("proxyAddress") != null) {
                textBox_address.Text = QuabeVex.registry.getValue("proxyAddress").ToString();
                checkBox_useProxy.Checked = true;
            } else {
                try {
                    // If no default proxy address is available, the dereference throws and the
                    // empty catch leaves the box blank.
                    textBox_address.Text = WebProxy.GetDefaultProxy().Address.Host.ToString();
                } catch {
                }
            }
            if (QuabeVex.registry.getValue("proxyPort") != null) {
                textBox_port.Text = QuabeVex.registry.getValue("proxyPort").ToString();
            } else {
                try {
                    textBox_port.Text = WebProxy.GetDefaultProxy().Address.Port.ToString();
                } catch {
                }
            }
            if (QuabeVex.registry.getValue("userName") != null) {
                textBox_username.Text = QuabeVex.registry.getValue("userName").ToString();
                checkBox_authentication.Checked = true;
                // Only the user name is ever stored, never the password, so focus goes to the
                // empty password box.
                ActiveControl = textBox_password;
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            ResourceManager resources = new ResourceManager(typeof(InternetConnectionError));
            this.label1 = new Label();
            this.panel1 = new Panel();
            this.panel_proxy = new Panel();
            this.textBox_address = new TextBox();
            this.textBox_port = new TextBox();
            this.label_address = new Label();
            this.label2 = new Label();
            this.panel2 = new Panel();
            this.panel_authentication = new Panel();
            this.textBox_password = new TextBox();
            this.label3 = new Label();
            this.label4 = new Label();
            this.textBox_username = new TextBox();
            this.checkBox_authentication = new CheckBox();
            this.checkBox_useProxy = new CheckBox();
            this.button_retry = new Button();
            this.button_cancel = new Button();
            this.label5 = new Label();
            this.panel1.SuspendLayout();
            this.panel_proxy.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel_authentication.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new Point(8, 8);
            this.label1.Name = "label1";
            this.label1.Size = new Size(296, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "Internet Connection Failed or was Denied";
            // 
            // panel1
            // 
            this.panel1.BackColor = Color.White;
            this.panel1.Controls.Add(this.label5);
            this.panel1.Controls.Add(this.panel_proxy);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.checkBox_useProxy);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Location = new Point(8, 8);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(320, 224);
            this.panel1.TabIndex = 1;
            // 
            // panel_proxy
            // 
            this.panel_proxy.Controls.Add(this.textBox_address);
            this.panel_proxy.Controls.Add(this.textBox_port);
            this.panel_proxy.Controls.Add(this.label_address);
            this.panel_proxy.Controls.Add(this.label2);
            this.panel_proxy.Dock = DockStyle.Bottom;
            this.panel_proxy.Enabled = false;
            this.panel_proxy.Location = new Point(0, 88);
            this.panel_proxy.Name = "panel_proxy";
            this.panel_proxy.Size = new Size(320, 40);
            this.panel_proxy.TabIndex = 6;
            // 
            // textBox_address
            // 
            this.textBox_address.Location = new Point(80, 8);
            this.textBox_address.Name = "textBox_address";
            this.textBox_address.Size = new Size(120, 20);
            this.textBox_address.TabIndex = 2;
            this.textBox_address.Text = "";
            // 
            // textBox_port
            // 
            this.textBox_port.Location = new Point(248, 8);
            this.textBox_port.Name = "textBox_port";
            this.textBox_port.Size = new Size(56, 20);
            this.textBox_port.TabIndex = 3;
            this.textBox_port.Text = "";
            // 
            // label_address
            // 
            this.label_address.Location = new Point(16, 8);
            this.label_address.Name = "label_address";
            this.label_address.Size = new Size(56, 20);
            this.label_address.TabIndex = 4;
            this.label_address.Text = "Address:";
            this.label_address.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // label2
            // 
            this.label2.Location = new Point(216, 8);
            this.label2.Name = "label2";
            this.label2.Size = new Size(32, 20);
            this.label2.TabIndex = 5;
            this.label2.Text = "Port:";
            this.label2.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.panel_authentication);
            this.panel2.Controls.Add(this.checkBox_authentication);
            this.panel2.Dock = DockStyle.Bottom;
            this.panel2.Location = new Point(0, 128);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(320, 96);
            this.panel2.TabIndex = 7;
            // 
            // panel_authentication
            // 
            this.panel_authentication.Controls.Add(this.textBox_password);
            this.panel_authentication.Controls.Add(this.label3);
            this.panel_authentication.Controls.Add(this.label4);
            this.panel_authentication.Controls.Add(this.textBox_username);
            this.panel_authentication.Dock = DockStyle.Bottom;
            this.panel_authentication.Enabled = false;
            this.panel_authentication.Location = new Point(0, 32);
            this.panel_authentication.Name = "panel_authentication";
            this.panel_authentication.Size = new Size(320, 64);
            this.panel_authentication.TabIndex = 10;
            // 
            // textBox_password
            // 
            this.textBox_password.Location = new Point(80, 32);
            this.textBox_password.Name = "textBox_password";
            this.textBox_password.PasswordChar = '*';
            this.textBox_password.Size = new Size(224, 20);
            this.textBox_password.TabIndex = 7;
            this.textBox_password.Text = "";
            // 
            // label3
            // 
            this.label3.Location = new Point(16, 8);
            this.label3.Name = "label3";
            this.label3.Size = new Size(64, 20);
            this.label3.TabIndex = 8;
            this.label3.Text = "User Name:";
            this.label3.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // label4
            // 
            this.label4.Location = new Point(16, 32);
            this.label4.Name = "label4";
            this.label4.Size = new Size(64, 20);
            this.label4.TabIndex = 9;
            this.label4.Text = "Password:";
            this.label4.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // textBox_username
            // 
            this.textBox_username.Location = new Point(80, 8);
            this.textBox_username.Name = "textBox_username";
            this.textBox_username.Size = new Size(224, 20);
            this.textBox_username.TabIndex = 6;
            this.textBox_username.Text = "";
            // 
            // checkBox_authentication
            // 
            this.checkBox_authentication.FlatStyle = FlatStyle.System;
            this.checkBox_authentication.Location = new Point(8, 8);
            this.checkBox_authentication.Name = "checkBox_authentication";
            this.checkBox_authentication.Size = new Size(120, 16);
            this.checkBox_authentication.TabIndex = 2;
            this.checkBox_authentication.Text = "Use authentication:";
            this.checkBox_authentication.CheckedChanged += new EventHandler(this.checkBox_authentication_CheckedChanged);
            // 
            // checkBox_useProxy
            // 
            this.checkBox_useProxy.FlatStyle = FlatStyle.System;
            this.checkBox_useProxy.Location = new Point(8, 64);
            this.checkBox_useProxy.Name = "checkBox_useProxy";
            this.checkBox_useProxy.Size = new Size(160, 16);
            this.checkBox_useProxy.TabIndex = 1;
            this.checkBox_useProxy.Text = "Use a proxy server:";
            this.checkBox_useProxy.CheckedChanged += new EventHandler(this.checkBox_useProxy_CheckedChanged);
            // 
            // button_retry
            // 
            this.button_retry.BackColor = Color.White;
            this.button_retry.FlatStyle = FlatStyle.Flat;
            this.button_retry.Location = new Point(256, 240);
            this.button_retry.Name = "button_retry";
            this.button_retry.TabIndex = 2;
            this.button_retry.Text = "Retry";
            this.button_retry.Click += new EventHandler(this.button_retry_Click);
            // 
            // button_cancel
            // 
            this.button_cancel.BackColor = Color.White;
            this.button_cancel.FlatStyle = FlatStyle.Flat;
            this.button_cancel.Location = new Point(176, 240);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.TabIndex = 3;
            this.button_cancel.Text = "Cancel";
            this.button_cancel.Click += new EventHandler(this.button_cancel_Click);
            // 
            // label5
            // 
            this.label5.ForeColor = Color.Red;
            this.label5.Location = new Point(8, 24);
            this.label5.Name = "label5";
            this.label5.Size = new Size(296, 32);
            this.label5.TabIndex = 8;
            this.label5.Text = "If you have a software firewall, please add iAutoArtwork to the exceptions list, then click 'Retry'";
            // 
            // InternetConnectionError
            // 
            this.AutoScaleBaseSize = new Size(5, 13);
            this.ClientSize = new Size(336, 272);
            this.Controls.Add(this.button_cancel);
            this.Controls.Add(this.button_retry);
            this.Controls.Add(this.panel1);
            this.ForeColor = Color.SteelBlue;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InternetConnectionError";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Internet Connection Error";
            this.panel1.ResumeLayout(false);
            this.panel_proxy.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel_authentication.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private void checkBox_useProxy_CheckedChanged(object sender, EventArgs e) {
            panel_proxy.Enabled = checkBox_useProxy.Checked;
        }

        /// <summary>
        /// Any failure in building the proxy lands in the outer catch, and DialogResult stays unset
        /// so the dialog remains open. For example, port "80a" makes int.Parse throw a
        /// FormatException and shows "Invalid address or port".
        /// </summary>
        private void button_retry_Click(object sender, EventArgs e) {
            try {
                if (checkBox_useProxy.Checked) {
                    // The port is parsed before the registry writes, so a bad port saves nothing.
                    myWebRequest._proxy = new WebProxy(textBox_address.Text, int.Parse(textBox_port.Text));
                    QuabeVex.registry.setValue("proxyAddress", textBox_address.Text);
                    QuabeVex.registry.setValue("proxyPort", textBox_port.Text);
                    DialogResult = DialogResult.OK;
                }
                // Credential errors get their own message here instead of the address-or-port
                // message.
                try {
                    if (checkBox_authentication.Checked) {
                        // With a proxy, the credentials go onto the proxy object just created
                        // above; without one, they are kept in myWebRequest._networkCredential.
                        if (checkBox_useProxy.Checked) {
                            myWebRequest._proxy.Credentials = new NetworkCredential(textBox_username.Text, textBox_password.Text);
                        } else {
                            myWebRequest._networkCredential = new NetworkCredential(textBox_username.Text, textBox_password.Text);
                        }
                        QuabeVex.registry.setValue("userName", textBox_username.Text);
                        DialogResult = DialogResult.OK;
                    }
                } catch (Exception exception1) {
                    MessageBox.Show("Invalid authentication information: " + exception1.Message);
                }
                // With neither box ticked, Retry simply tries the connection again.
                if (!checkBox_useProxy.Checked && !checkBox_authentication.Checked) DialogResult = DialogResult.OK;
            } catch (Exception exception2) {
                MessageBox.Show("Invalid address or port: " + exception2.Message);
            }
        }

        private void button_cancel_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.Cancel;
        }

        private void checkBox_authentication_CheckedChanged(object sender, EventArgs e) {
            panel_authentication.Enabled = checkBox_authentication.Checked;
        }
    }
}
