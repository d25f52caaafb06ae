using System;

namespace iAutoArtwork {
    /// <summary>
    /// Tells the user that the demo has expired.
    /// </summary>
    public class Demo_Expired : errorDialog {
        public Demo_Expired() : base("Your iAutoArtwork demo has expired.\r\n\r\nArtwork can still be searched for, but transferring it to iTunes requires a purchased copy: choose 'Buy iAutoArtwork' in the Help menu.") {
            this.Text = "Demo Expired";
        }
    }
}
