/*
 * Drives the main window's menu, toolbar and activation handlers and checks what they show, save
 * and send. Each test opens a MainWindow and wraps its actions in a Dialogs scope. The scope's
 * callback gets each form that opens and returns the steps to take in it, or null to leave it as
 * it is. Seen and All gather the texts shown. The vendor pages reached here are answered by the
 * stub server from the TestEnv.Service folder, so its fixed refusals and the contents of
 * release.txt and support.txt decide what the tests expect.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace iAutoArtwork.Tests {
    /// <summary>
    /// The menus and toolbar: preferences, about, updates, buy, manual, activation, support,
    /// error reporting and exit.
    /// </summary>
    public class MenuTests {
        public MenuTests() {
            // xUnit builds a new instance for every test, so this setup runs before each one.
            TestEnv.Ensure();
        }

        [Fact]
        public void PreferencesShowEachSettingAndOkSavesThemWhileCancelSavesNothing() {
            using (MainWindow w = new MainWindow()) {
                string shown = null;
                using (new Dialogs((form, text) => () => {
                    // Records the settings the window opened with, before any change: the
                    // checkboxes in this fixed order as 1 or 0, then the file size and the
                    // download timeout.
                    shown = string.Join(",", new[] { "searchTracksThatContainArtwork", "deleteArtIfContains", "limitFileSize", "downloadTimeout", "showArtworkDisplayOption", "showErrorDialog", "checkForUpdates", "updateCount" }
                        .Select(name => Ui.Get<CheckBox>(form, "checkBox_" + name).Checked ? "1" : "0").ToArray())
                        + " " + Ui.Get<NumericUpDown>(form, "numericUpDown_fileSize").Value + " " + Ui.Get<NumericUpDown>(form, "numericUpDown_downloadTimeout").Value;
                    Ui.Get<CheckBox>(form, "checkBox_showArtworkDisplayOption").Checked = true;
                    Ui.Get<CheckBox>(form, "checkBox_deleteArtIfContains").Checked = true;
                    Ui.Get<NumericUpDown>(form, "numericUpDown_fileSize").Value = 55;
                    Ui.Get<NumericUpDown>(form, "numericUpDown_downloadTimeout").Value = 7;
                    // OK is pressed after the edits so they are stored, and the globals getters
                    // below read them back.
                    Ui.Get<Button>(form, "button_ok").PerformClick();
                })) {
                    Ui.Click(w.Form, "menuItem_Preference_Click");
                }
                // This means limitFileSize, downloadTimeout and updateCount open ticked, the other
                // checkboxes unticked, the size at 40 and the timeout at 20.
                Assert.Equal("0,0,1,1,0,0,0,1 40 20", shown);
                Assert.True(globals._prefsGet_ShowArtworkDisplayOption());
                Assert.True(globals._prefsGet_DeleteArtIfContains());
                Assert.Equal(55, globals._prefsGet_FileSize());
                Assert.Equal(7, globals._DownloadTimeout);
                // After OK, the display option also shows its panel in the main window.
                Assert.True(Ui.Get<Panel>(w.Form, "panel_DisplayOptions").Visible);

                using (new Dialogs((form, text) => () => {
                    Ui.Get<CheckBox>(form, "checkBox_showErrorDialog").Checked = true;
                    // Cancel after a change must leave the stored value as it was, so the error
                    // dialog setting stays off.
                    Ui.Get<Button>(form, "button_cancel").PerformClick();
                })) {
                    Ui.Click(w.Form, "menuItem_Preference_Click");
                }
                Assert.False(globals._prefsGet_ShowErrorDialog());
            }
        }

        [Fact]
        public void ASettingUnderAMissingKeyReadsAsNoneWithoutMakingTheKeyAndCannotBeDeleted() {
            // No test creates this key, so none of the three calls may find it or leave it behind.
            string missing = QuabeVex.registry.getRootPath() + "\\Missing";
            Assert.Null(QuabeVex.registry.getValue(missing, "proxyAddress"));
            // Reading a value must not create the missing key as a side effect.
            Assert.Null(Microsoft.Win32.Registry.LocalMachine.OpenSubKey(missing));
            // Deleting under a missing key reports false instead of throwing.
            Assert.False(QuabeVex.registry.deleteValueKey(missing, "proxyAddress"));
        }

        [Fact]
        public void AboutShowsTheProductAndVersion() {
            using (MainWindow w = new MainWindow())
            using (Dialogs dialogs = new Dialogs((form, text) => null)) {
                Ui.Click(w.Form, "menuItem_About_Click");
                // All joins each dialog's title and message with ": ", which is why the title
                // comes first here.
                Assert.Contains("About iAutoArtwork: iAutoArtwork\r\nVersion 2.0.0", dialogs.All);
            }
        }

        // Opening an address goes through Process.Start, which Mono here does not hand on to the
        // browser stand-in (stubs/xdg-open): the program then reports the failure itself.
        private const string browserFailed = "Error Opening Web Browser:: Cannot find the specified file";

        [Fact]
        public void CheckForUpdatesOffersANewerVersionAndOpensItsAddress() {
            using (MainWindow w = new MainWindow())
            using (Dialogs dialogs = Dialogs.Answer(DialogResult.Yes)) {
                // The stub's checkForUpdates compares VERSION in release.txt with the three
                // numbers sent. A newer release makes it answer 1~URL~TEXT, which the program
                // turns into this offer.
                Ui.Click(w.Form, "menuItem2_Click");
                // The offer ends with the stub's TEXT field. Answering Yes then tries to open URL,
                // and that fails as noted above.
                Assert.Equal("Update Available: An update is avaiable, would you like to download it now?\r New Features include:\rFaster searches and larger previews.", dialogs.Seen[0]);
                Assert.Equal(browserFailed, dialogs.Seen[1]);

                // VERSION is now 2.0.0, the same as the running version shown by About. The stub's
                // 2.0.0 > 2.0.0 is false, so it answers 0.
                File.WriteAllText(Path.Combine(TestEnv.Service, "release.txt"), "2.0.0\thttp://www.vendor.example/\tNothing new.");
                // Toolbar button 6 runs the same check as the menu item.
                Ui.Call(w.Form, "toolBar_ButtonClick", w.Form.toolBar, new ToolBarButtonClickEventArgs(w.Form.toolBar.Buttons[6]));
                Assert.Equal("No update available: No updates are available at this time.", dialogs.Seen.Last());
            }
        }

        [Fact]
        public void TheFirstActivationChecksForUpdatesWhenThePreferenceIsOn() {
            using (Dialogs dialogs = Dialogs.Answer(DialogResult.No))
            using (MainWindow w = new MainWindow(() => globals._prefsSet_CheckForUpdates(true))) {
                Ui.Click(w.Form, "iAutoArtwork_Art_Search_Activated");
                Ui.Click(w.Form, "iAutoArtwork_Art_Search_Activated");
                // There are two activations but only one offer, so only the first activation
                // checks. Answering No keeps the browser out of it.
                Assert.Single(dialogs.Seen, text => text.StartsWith("Update Available:"));
            }
        }

        [Fact]
        public void BuyAndTheOnlineManualTryToOpenTheirAddresses() {
            using (MainWindow w = new MainWindow())
            using (Dialogs dialogs = new Dialogs((form, text) => null)) {
                // Each of the two actions reports the browser failure once. Clearing Seen in
                // between makes Single count only the toolbar's report.
                Ui.Click(w.Form, "menuItem_Buy_Click");
                Assert.Equal(browserFailed, dialogs.Seen.Single());
                dialogs.Seen.Clear();
                // Toolbar button 7 opens the online manual.
                Ui.Call(w.Form, "toolBar_ButtonClick", w.Form.toolBar, new ToolBarButtonClickEventArgs(w.Form.toolBar.Buttons[7]));
                Assert.Equal(browserFailed, dialogs.Seen.Single());
            }
        }

        [Fact]
        public void ActivationIsRefusedAndTheProgramStaysInDemoMode() {
            using (MainWindow w = new MainWindow()) {
                int tries = 0;
                using (Dialogs dialogs = new Dialogs((form, text) => {
                    Activate_By_Email activate = form as Activate_By_Email;
                    // tries makes sure only the first activation form is filled in; a form that
                    // opens again is left alone.
                    if (activate == null || tries++ > 0) {
                        return null;
                    }
                    return () => {
                        activate.textBox_email.Text = "buyer@example.com";
                        Ui.Get<Button>(activate, "button_ok").PerformClick();
                    };
                })) {
                    Ui.Click(w.Form, "menuItem_ActivateByEmail_Click");
                    // The stub always answers activateByEmail with 0, so the e-mail is refused
                    // whatever it is.
                    Assert.Contains("Activate iAutoArtwork: Activation failed: no purchase was found for this e-mail address.", dialogs.All);
                }
                Assert.Equal(globals.purchaseType.demo, globals._purchaseType);
                // The demo purchase type also shows in the window title.
                Assert.Equal("iAutoArtwork - Demo Version", w.Form.Text);
            }
        }

        [Fact]
        public void SupportMarksMissingOrBadFieldsAndSendsAGoodMessage() {
            string support = Path.Combine(TestEnv.Service, "support.txt");
            // The stub only ever appends to support.txt. Deleting it first makes the checks at the
            // end see this test's message alone.
            File.Delete(support);
            string marked = null;
            using (MainWindow w = new MainWindow())
            using (Dialogs dialogs = new Dialogs((form, text) => {
                if (!(form is MITETOR_Support)) {
                    return null;
                }
                return () => {
                    ErrorProvider errors = Ui.Get<ErrorProvider>(form, "errorProvider1");
                    TextBox name = Ui.Get<TextBox>(form, "textBox_name"), email = Ui.Get<TextBox>(form, "textBox_email"), message = Ui.Get<TextBox>(form, "textBox_message");
                    Button submit = Ui.Get<Button>(form, "button_submit");
                    // The first submit is made with every field empty, so all three are marked.
                    submit.PerformClick();
                    marked = errors.GetError(name) + "|" + errors.GetError(email) + "|" + errors.GetError(message);
                    name.Text = "Pat";
                    // A doubled @ must still be refused while the filled name and message lose
                    // their marks.
                    email.Text = "pat@@example";
                    message.Text = "The search finds nothing for my live albums.";
                    submit.PerformClick();
                    marked += "/" + errors.GetError(name) + "|" + errors.GetError(email) + "|" + errors.GetError(message);
                    email.Text = "pat@example.com";
                    submit.PerformClick();
                };
            })) {
                Ui.Click(w.Form, "menuItem_contactSupport_Click");
                // An empty GetError means the field passed. After the second submit only the
                // e-mail is still marked.
                Assert.Equal("Please include your name.|Email address is invalid.|Please include a message./|Email address is invalid.|", marked);
                Assert.Contains(": Message has been sent.", dialogs.All);
            }
            // The stub writes each message as From: NAME <EMAIL>, then the machine id, then the
            // text.
            Assert.Contains("From: Pat <pat@example.com>", File.ReadAllText(support));
            Assert.Contains("The search finds nothing for my live albums.", File.ReadAllText(support));
        }

        [Fact]
        public void AFailingVendorPageShowsTheErrorDialogOnlyWhenThatPreferenceIsOnAndErrorsAreLogged() {
            using (MainWindow w = new MainWindow())
            using (Dialogs dialogs = new Dialogs((form, text) => null)) {
                // The stub has no page called noSuchPage, so service returns null and the request
                // gets 404. getWebResult then gives -1, and with the error dialog preference off
                // nothing is shown.
                Assert.Equal("-1", globals.getWebResult("noSuchPage"));
                Assert.Empty(dialogs.Seen);

                globals._prefsSet_ShowErrorDialog(true);
                Assert.Equal("-1", globals.getWebResult("noSuchPage"));
                // With the preference on, the same failure shows once and names the page.
                Assert.Equal("iAutoArtwork Error: noSuchPage: Failed to connect to database.", dialogs.Seen.Single());

                // Copy with no image selected fails: the user is told and the error is logged.
                string errorLog = Application.StartupPath + "\\error.log";
                // This is the log length before the copy, so only the text this copy appends is
                // searched.
                long logged = File.Exists(errorLog) ? new FileInfo(errorLog).Length : 0;
                // Toolbar button 0 copies the selected image, and nothing is selected here.
                Ui.Call(w.Form, "toolBar_ButtonClick", w.Form.toolBar, new ToolBarButtonClickEventArgs(w.Form.toolBar.Buttons[0]));
                Assert.Equal("Copy Error: Copy error, the artwork could not be copied.", dialogs.Seen.Last());
                Assert.Contains("Error:COPY Toolbar", File.ReadAllText(errorLog).Substring((int)logged));
            }
        }

        [Fact]
        public void ExitAsksFirstWhileAnAutomaticSearchRunsThenStopsTheWorkersAndRemovesTheCache() {
            using (MainWindow w = new MainWindow().BySong())
            using (Dialogs dialogs = Dialogs.Answer(DialogResult.No)) {
                w.SelectTrack("Morning Tide");
                string cache = Application.StartupPath + "\\Cache\\";
                // The cache folder exists once a track has been searched.
                Assert.True(Directory.Exists(cache));

                // A thread that is never started, placed in _autoSearch, stands for a running
                // automatic search.
                Ui.Set(w.Form, "_autoSearch", new System.Threading.Thread(() => { }));
                Ui.Click(w.Form, "menuItem_Exit_Click");
                // The answer No to the abort question cancels the exit, so the window and the
                // cache stay.
                Assert.StartsWith("Abort Automatic Search:", dialogs.Seen.Single());
                Assert.True(w.Form.Visible);
                Assert.True(Directory.Exists(cache));

                // With no automatic search set, the exit goes ahead without asking.
                Ui.Set(w.Form, "_autoSearch", null);
                w.Tracks.Items[2].Selected = true;
                Ui.Click(w.Form, "menuItem_Exit_Click");
                // The exit waits for the search workers to finish, then deletes the cache folder
                // and hides the window.
                Assert.True(googleSearch.isDone());
                Assert.False(Directory.Exists(cache));
                Assert.False(w.Form.Visible);
            }
        }
    }
}
