using System;
using System.Windows.Forms;

namespace iAutoArtwork {
    /// <summary>
    /// Shows the product name and version.
    /// </summary>
    public class About : errorDialog {
        public About() : base(Application.ProductName + "\r\nVersion " + Application.ProductVersion) {
            this.Text = "About " + Application.ProductName;
        }
    }
}
