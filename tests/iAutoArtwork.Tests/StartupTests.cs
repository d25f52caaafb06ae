/*
 * Runs startup.Main end to end against the stub service and the sample library, with a Dialogs
 * answerer on a timer thread playing the user. runMain wraps each run. Its callback records the
 * splash screen's status text whenever a dialog is seen, notes the main window's title and Buy
 * controls and then closes that window, and passes every other dialog to the test's answer. The
 * constructor starts each test from a reset environment with no registered machine and no locked
 * account. The tests then check the dialog texts Dialogs recorded, the noted fields, and the files
 * and registry values a run leaves behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace iAutoArtwork.Tests {
    /// <summary>
    /// startup.Main, run as the program runs it, with a user answering its dialogs.
    /// </summary>
    public class StartupTests {
        /// <summary>
        /// Holds the status text of each open splash screen, taken each time a dialog is seen and
        /// kept in that order; tests read the entries by position.
        /// </summary>
        private readonly List<string> splashSteps = new List<string>();
        /// <summary>
        /// Holds the main window's title when it appeared, and stays null when start-up ends before
        /// opening it.
        /// </summary>
        private string mainWindow;
        /// <summary>
        /// True only when both the toolbar's sixth button and the Buy menu item were visible.
        /// </summary>
        private bool buyVisible;

        public StartupTests() {
            TestEnv.Ensure();
            TestEnv.Reset();
            // Removes the stub service's machine and lock records, so no test sees a machine
            // another test registered or an account another test locked.
            File.Delete(Path.Combine(TestEnv.Service, "machines.txt"));
            File.Delete(Path.Combine(TestEnv.Service, "locked.txt"));
        }

        /// <summary>
        /// Runs startup.Main; the answer is asked for every dialog but the main window, which is
        /// noted and closed.
        /// </summary>
        private Dialogs runMain(Func<Form, string, Action> answer = null) {
            Dialogs dialogs = new Dialogs((form, text) => {
                // Runs on the Dialogs timer thread, and copies the open forms to an array so the
                // collection can change while it is walked.
                foreach (Form open in Application.OpenForms.Cast<Form>().ToArray()) {
                    if (open is splashScreen) {
                        splashSteps.Add(Ui.Get<Label>(open, "label_status").Text);
                    }
                }
                iAutoArtwork_Art_Search main = form as iAutoArtwork_Art_Search;
                if (main != null) {
                    mainWindow = main.Text;
                    buyVisible = main.toolBar.Buttons[5].Visible && main.menuItem_Buy.Visible;
                    // Returning null makes Dialogs close the main window as it is, which lets Main
                    // return.
                    return null;
                }
                return answer == null ? null : answer(form, text);
            }, true);
            // Main is called more than once in one process, so these startup statics are put back
            // before each run.
            Ui.Set(typeof(startup), "continue_load", false);
            Ui.Set(typeof(startup), "ss_diag", null);
            try {
                Ui.Call(typeof(startup), "Main");
            } finally {
                // Disposing stops the timer even when Main throws, so no answerer outlives its
                // test.
                dialogs.Dispose();
            }
            return dialogs;
        }

        [Fact]
        public void StartUpAsksForTheEmailShowsDemoExpiredThenOpensTheDemoVersion() {
            Dialogs dialogs = runMain((form, text) => {
                request_email request = form as request_email;
                if (request == null) {
                    return null;
                }
                return () => {
                    request.textBox_email.Text = "user@example.com";
                    Ui.Get<Button>(request, "button_ok").PerformClick();
                };
            });

            // Seen keeps the dialogs in the order they appeared, with registration first and the
            // demo expiry second.
            Assert.StartsWith("iAutoArtwork Registration:", dialogs.Seen[0]);
            Assert.StartsWith("Demo Expired:", dialogs.Seen[1]);
            Assert.Equal("Program Mode: Demo", splashSteps[1]);
            Assert.Equal("iAutoArtwork - Demo Version", mainWindow);
            Assert.True(buyVisible);
            // The email typed into the dialog reaches the stub service, which records it in
            // machines.txt.
            Assert.Contains("0\tuser@example.com", File.ReadAllText(Path.Combine(TestEnv.Service, "machines.txt")));
        }

        [Fact]
        public void AFailedConnectionIsLoggedAndRetriedWithTheProxyAndLoginTheUserGives() {
            string errorLog = Application.StartupPath + "\\error.log";
            // Only log text written after this length is checked, so entries from earlier runs
            // can't satisfy the final assertion.
            long logged = File.Exists(errorLog) ? new FileInfo(errorLog).Length : 0;
            QuabeVex.registry.deleteValueKey("proxyAddress");
            QuabeVex.registry.deleteValueKey("userName");
            TestEnv.WithoutService(() => {
                runMain((form, text) => {
                    if (!(form is InternetConnectionError)) {
                        return null;
                    }
                    return () => {
                        // The service is reachable again before Retry, so the retried request,
                        // sent through the stub's own port as proxy, succeeds.
                        TestEnv.ConnectService();
                        Ui.Get<CheckBox>(form, "checkBox_useProxy").Checked = true;
                        Ui.Get<TextBox>(form, "textBox_address").Text = "127.0.0.1";
                        Ui.Get<TextBox>(form, "textBox_port").Text = TestEnv.Port.ToString();
                        Ui.Get<CheckBox>(form, "checkBox_authentication").Checked = true;
                        Ui.Get<TextBox>(form, "textBox_username").Text = "alice";
                        Ui.Get<Button>(form, "button_retry").PerformClick();
                    };
                });
            });
            // Clears the static proxy the retry left, so later tests don't send their requests
            // through it.
            myWebRequest._proxy = null;

            Assert.Equal("iAutoArtwork - Demo Version", mainWindow);
            Assert.Equal("127.0.0.1", QuabeVex.registry.getValue("proxyAddress"));
            Assert.Equal(TestEnv.Port.ToString(), QuabeVex.registry.getValue("proxyPort"));
            Assert.Equal("alice", QuabeVex.registry.getValue("userName"));
            Assert.Contains("Error:", File.ReadAllText(errorLog).Substring((int)logged));
        }

        [Fact]
        public void CancelOnTheConnectionErrorEndsTheProgramAndTheDialogShowsTheSavedProxy() {
            QuabeVex.registry.setValue("proxyAddress", "proxy.example");
            QuabeVex.registry.setValue("proxyPort", "3128");
            QuabeVex.registry.setValue("userName", "bob");
            string shown = null;
            try {
                // Every dialog, including the connection error, is answered by reading its fields
                // and pressing Cancel.
                TestEnv.WithoutService(() => runMain((form, text) => () => {
                    shown = Ui.Get<TextBox>(form, "textBox_address").Text + ":" + Ui.Get<TextBox>(form, "textBox_port").Text + " " + Ui.Get<CheckBox>(form, "checkBox_useProxy").Checked
                        + " " + Ui.Get<TextBox>(form, "textBox_username").Text + " " + Ui.Get<CheckBox>(form, "checkBox_authentication").Checked;
                    Ui.Get<Button>(form, "button_cancel").PerformClick();
                }));
            } finally {
                // Removes the saved address and user name even when the run throws.
                QuabeVex.registry.deleteValueKey("proxyAddress");
                QuabeVex.registry.deleteValueKey("userName");
            }
            // Both boxes show as ticked because a proxy and a user name were saved.
            Assert.Equal("proxy.example:3128 True bob True", shown);
            Assert.Null(mainWindow);
        }

        [Fact]
        public void RetryWithNeitherBoxTickedRetries() {
            using (InternetConnectionError dialog = new InternetConnectionError()) {
                Ui.Click(dialog, "button_retry_Click");
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
            }
        }

        [Fact]
        public void WithoutITunesOrWithOneOlderThan48ThereIsNoMainWindow() {
            string library = Environment.GetEnvironmentVariable("ITUNES_LIBRARY");
            Environment.SetEnvironmentVariable("ITUNES_LIBRARY", null);
            // The cached version is cleared so the version check can't reuse a value left by an
            // earlier run.
            iCom.iTunesVersion = null;
            Dialogs missing;
            try {
                missing = runMain();
            } finally {
                Environment.SetEnvironmentVariable("ITUNES_LIBRARY", library);
            }
            Assert.Contains("iTunes Loading Error: iTunes 4.8 or higher is required to run iAutoArtwork.  iTunes was not found on your system", missing.All);
            Assert.Null(mainWindow);

            // Replaces the library's first five characters with 4.7, which the next run reports as
            // the iTunes version.
            File.WriteAllText(TestEnv.Library, "4.7" + File.ReadAllText(TestEnv.Library).Substring(5));
            Dialogs older = runMain();
            Assert.Contains("iTunes Loading Error: iTunes 4.8 or higher is required to run iAutoArtwork.  Version 4.7 reported.", older.All);
            Assert.Null(mainWindow);
        }

        [Fact]
        public void ALockedAccountShowsTheLicenceErrorAndNoMainWindow() {
            // A line holding this machine's identifier in locked.txt makes the stub service report
            // the account as locked.
            File.WriteAllText(Path.Combine(TestEnv.Service, "locked.txt"), globals.getMachineIdentifier() + "\n");
            Dialogs dialogs = runMain();
            Assert.Contains("License Error: Account has been locked out.", dialogs.All);
            Assert.Null(mainWindow);
        }

        [Fact]
        public void AnyOtherFailureShowsApplicationErrorWithItsDetails() {
            // A version that isn't a number matches none of the specific errors, so the general
            // error dialog, with its stack trace, is the last one seen.
            File.WriteAllText(TestEnv.Library, "seven" + File.ReadAllText(TestEnv.Library).Substring(5));
            Dialogs dialogs = runMain();
            Assert.StartsWith("Application Error:", dialogs.Seen.Last());
            Assert.Contains("Stack:", dialogs.Seen.Last());
            Assert.Null(mainWindow);
        }
    }
}
