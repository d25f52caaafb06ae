using System;
using System.Windows.Forms;

namespace iAutoArtwork {
    /// <summary>
    /// Asks for the e-mail address the program was bought with and sends it with the machine
    /// identifier. Only the reply "1" closes the dialog with OK; the caller then re-reads the
    /// purchase type.
    /// </summary>
    public class Activate_By_Email : request_email {
        public Activate_By_Email() {
            this.label1.Text = "Please enter the e-mail address that iAutoArtwork was purchased with.";
            this.button_ok.Text = "Activate";
            this.Text = "Activate iAutoArtwork";
        }

        protected override void button_ok_Click(object sender, EventArgs e) {
            string result = globals.getWebResult("activateByEmail", textBox_email.Text, globals.getMachineIdentifier());
            if (result == "1") {
                this.DialogResult = DialogResult.OK;
            } else {
                MessageBox.Show(this, "Activation failed: no purchase was found for this e-mail address.", "Activate iAutoArtwork", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
