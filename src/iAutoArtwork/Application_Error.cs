using System;

namespace iAutoArtwork {
    /// <summary>
    /// Shows the details of an error that stopped the program from starting.
    /// </summary>
    public class Application_Error : errorDialog {
        public Application_Error(string details) : base("iAutoArtwork could not start because of an error.\r\n\r\n" + details) {
            this.Text = "Application Error";
        }
    }
}
