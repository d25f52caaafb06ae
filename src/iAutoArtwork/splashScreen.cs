using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace iAutoArtwork {
    /// <summary>
    /// Start-up splash, run on its own thread by startup.SplashThread. setStatus and showMessage
    /// are called from the main thread, so they go through Invoke onto the splash's thread.
    /// </summary>
    public class splashScreen : Form {
        private Panel panel1;
        private Label label_product;
        private Label label_status;
        private IContainer components;

        public splashScreen() {
            InitializeComponent();
            // The handle is made here, on the splash's own thread, so Invoke can be used as soon
            // as startup sees the form.
            CreateHandle();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.panel1 = new Panel();
            this.label_product = new Label();
            this.label_status = new Label();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = Color.White;
            this.panel1.Controls.Add(this.label_status);
            this.panel1.Controls.Add(this.label_product);
            this.panel1.Location = new Point(8, 8);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(384, 104);
            this.panel1.TabIndex = 0;
            // 
            // label_product
            // 
            this.label_product.Font = new Font("Verdana", 18F, FontStyle.Bold);
            this.label_product.Location = new Point(8, 16);
            this.label_product.Name = "label_product";
            this.label_product.Size = new Size(368, 40);
            this.label_product.TabIndex = 0;
            this.label_product.Text = Application.ProductName;
            this.label_product.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // label_status
            // 
            this.label_status.Location = new Point(8, 72);
            this.label_status.Name = "label_status";
            this.label_status.Size = new Size(368, 20);
            this.label_status.TabIndex = 1;
            this.label_status.Text = "Loading ...";
            this.label_status.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // splashScreen
            // 
            this.AutoScaleBaseSize = new Size(5, 13);
            this.ClientSize = new Size(400, 120);
            this.Controls.Add(this.panel1);
            this.ForeColor = Color.SteelBlue;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "splashScreen";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "iAutoArtwork";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private delegate void setStatusCallback(string text);

        /// <summary>
        /// Shows the current start-up step.
        /// </summary>
        public void setStatus(string text) {
            if (InvokeRequired) {
                Invoke(new setStatusCallback(setStatus), new object[] { text });
                return;
            }
            label_status.Text = text;
            label_status.Refresh();
        }

        private delegate void showMessageCallback(string text, string caption);

        /// <summary>
        /// Shows a message box over the splash and waits until it is closed.
        /// </summary>
        public void showMessage(string text, string caption) {
            if (InvokeRequired) {
                Invoke(new showMessageCallback(showMessage), new object[] { text, caption });
                return;
            }
            MessageBox.Show(this, text, caption);
        }
    }
}
