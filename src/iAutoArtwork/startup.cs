/*
 * Starts the application: it quits if another process with the same name is running, shows a
 * splash screen on its own thread, then checks the internet connection, loads iTunes through iCom,
 * checks the iTunes version, works out the license mode and either runs the main search window or
 * shows what went wrong. Main and the splash thread share ss_diag and continue_load, and Main
 * waits on the flag before using the form. Any exception that escapes the sequence closes the
 * splash screen and shows either a connection message or an error dialog.
 */
using System;
using System.Windows.Forms;

namespace iAutoArtwork {
  /// <summary>
  /// Start up module of iAutoArtwork.
  /// </summary>
  public class startup {
    /// <summary>
    /// Variable to track whether app is to continue loading.
    /// </summary>
    private static bool continue_load = false;

    /// <summary>
    /// Splash screen used during program start up.
    /// </summary>
     private static splashScreen ss_diag = null;

    /// <summary>
    /// Threaded function to display start up splash screen during
    /// start up of app.
    /// </summary>
    private static void SplashThread() {
      // The form is created before the flag is set, so once Main sees continue_load it finds
      // ss_diag assigned.
      ss_diag = new splashScreen();
      continue_load = true;
      // Runs the splash form's message loop on this thread until the form is closed.
      Application.Run(ss_diag);
    }

    /// <summary>
    /// Main function of app.
    /// </summary>
    [STAThread]
    private static void Main() {
      try {
        //Check to see if application already started: 
        
        try {
          string modName = System.Diagnostics.Process.GetCurrentProcess().MainModule.ModuleName;
          string procName = System.IO.Path.GetFileNameWithoutExtension(modName);

          // The list includes the current process, so a count above one means another copy is
          // running and startup ends silently; if the check itself fails, startup goes on.
          if (System.Diagnostics.Process.GetProcessesByName(procName).Length > 1) {
            return;
          }
        } catch {}
        
        //Registry
        QuabeVex.registry reg = new QuabeVex.registry(Application.ProductName);

        //Start up splash screen thread
        System.Threading.Thread ThreadWork = new System.Threading.Thread(SplashThread);
        ThreadWork.Start();

        while (!continue_load) System.Threading.Thread.Sleep(10);

        //Clear cache:
        try {
          // Deletes the Cache folder and everything in it; errors such as a missing folder are
          // ignored.
          System.IO.Directory.Delete(Application.StartupPath + @"\Cache\", true);
        } catch {}

        ss_diag.setStatus("Detecting Internet Connection ...");
        // Repeats the "ping" request until it succeeds. Each failure is appended to error.log in
        // the startup folder, and the dialog decides what happens next: OK retries, and any other
        // result closes the splash screen and ends Main.
        while(true) {
          try {
            myWebRequest mr = new myWebRequest();
            string result = globals.getWebResultThrowError("ping");
            break;
          } catch (Exception e) {
            System.IO.StreamWriter sw = new System.IO.StreamWriter(Application.StartupPath + @"\error.log", true);
            sw.WriteLine("Error:");
            sw.WriteLine("     Time: " + DateTime.Now.ToString());
            sw.WriteLine("     Message: " + e.Message);
            sw.WriteLine("     StackTrace: " + e.StackTrace);
            sw.WriteLine("     Source: " + e.Source);
            sw.Close();
            InternetConnectionError ice = new InternetConnectionError();
            if (ice.ShowDialog((IWin32Window) ss_diag) == DialogResult.OK) continue;
            ss_diag.Close();
            return;
          }
        }

        //Global Variables:
        globals gv = new globals();
        System.Threading.Thread.Sleep(250);

        //iTunes Com:
        ss_diag.setStatus("Loading iTunes ...");
        //iTunes
        bool itunes_loaded = true;
        string itunes_error = string.Empty;
        try {
          iCom.init();
        } catch (Exception e) {
          itunes_error = e.Message;
          itunes_loaded = false;
        }
        
        //Check iTunes Version:
        if (itunes_loaded) {
          // Accepts major version 5 or higher, or 4 with minor version at least 8. For example,
          // "4.7.1" fails because 7 < 8, while "4.8" and "6.0" pass; a non-numeric part makes
          // int.Parse throw into the outer catch.
          if (int.Parse(iCom.iTunesVersion.Split(new char[] {'.'})[0]) < 4) itunes_loaded = false;
          else if (int.Parse(iCom.iTunesVersion.Split(new char[] {'.'})[0]) == 4) {
            if (int.Parse(iCom.iTunesVersion.Split(new char[] {'.'})[1]) < 8) itunes_loaded = false;
          }
        }

        //Set Exe Mode
        ss_diag.setStatus("Authenticating Licience ...");
        globals.setPurchaseType();
        switch (globals._purchaseType) {
          case globals.purchaseType.demo:
            ss_diag.setStatus("Program Mode: Demo");
            break;
          case globals.purchaseType.by_track:
            ss_diag.setStatus("Program Mode: Per Track");
            break;
          case globals.purchaseType.full:
            ss_diag.setStatus("Program Mode: Full");
            break;
          case globals.purchaseType.full_oneYear:
            ss_diag.setStatus("Program Mode: Full (One Year)");
            break;
        }

        //Web License
        string license_error = string.Empty;
        bool license_error_show = false;
        // An expired demo only shows the Demo_Expired dialog and the main window still loads; any
        // other license error blocks the main window.
        if (!globals.authenticate(ref license_error)) {
          if (license_error == "Demo Expired.") { //Display Expired Message
            Demo_Expired expired_diag = new Demo_Expired();
            expired_diag.ShowDialog(ss_diag);
          } else {
            license_error_show = true;
            ss_diag.showMessage(license_error, "License Error");
          }
        }
        
        //Display warning if iTunes not loaded:
        if (!itunes_loaded) {
          // If reading iTunesVersion throws, the generic not-found message is shown instead.
          try {
            if (iCom.iTunesVersion.Trim() != string.Empty)
              ss_diag.showMessage("iTunes 4.8 or higher is required to run iAutoArtwork.  Version " + iCom.iTunesVersion + " reported.", "iTunes Loading Error");
            else
              ss_diag.showMessage("iTunes 4.8 or higher is required to run iAutoArtwork.  iTunes was not found on your system or a dialog is opened within iTunes.\r\nDetails:" + itunes_error, "iTunes Loading Error");
          } catch {
            ss_diag.showMessage("iTunes 4.8 or higher is required to run iAutoArtwork.  iTunes was not found on your system or a dialog is opened within iTunes.\r\nDetails:" + itunes_error, "iTunes Loading Error");
          }
        }

        //Load main application
        iAutoArtwork_Art_Search diag = null;
        // The main window is built only when iTunes passed and there was no blocking license
        // error; toolbar button 5 and the buy and activation menu items show only in demo mode.
        if (itunes_loaded && !license_error_show) {
          diag = new iAutoArtwork_Art_Search();
          diag.toolBar.Buttons[5].Visible = (globals._purchaseType == globals.purchaseType.demo);
          diag.menuItem_Buy.Visible = (globals._purchaseType == globals.purchaseType.demo);
          diag.menuItem_BuySeperator.Visible = (globals._purchaseType == globals.purchaseType.demo);
          diag.menuItem_ActivateByEmail.Visible = (globals._purchaseType == globals.purchaseType.demo);
        }
        // Hide and Close go through Invoke so they run on the splash thread; closing the form ends
        // that thread's message loop.
        ss_diag.Invoke(new MethodInvoker(ss_diag.Hide));
        ss_diag.Invoke(new MethodInvoker(ss_diag.Close));

        // Otherwise Main returns once the splash screen is closed.
        if (itunes_loaded && !license_error_show) Application.Run(diag);
      } catch (Exception e) {
        // Guarded, since ss_diag may still be null or already closed depending on where the
        // exception was thrown.
        try {
          ss_diag.Invoke(new MethodInvoker(ss_diag.Hide));
          ss_diag.Invoke(new MethodInvoker(ss_diag.Close));
        } catch {}

        // These two messages are reported as a connection problem; any other exception shows its
        // message, stack trace and source.
        if (e.Message == "Cannot connect to server.  Contact administrator" || e.Message == "Invalid username/password, please try again") {
          MessageBox.Show("Cannot connect to the database server, please check your internet connection.");
        } else {
          Application_Error ae = new Application_Error("Error:\r\n" + e.Message + "\r\n\r\nStack:\r\n" + e.StackTrace + "\r\n\r\nSource\r\n" + e.Source);
          ae.ShowDialog();
        }
      }

      return;
    }
  }
}
