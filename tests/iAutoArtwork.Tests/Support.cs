using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace iAutoArtwork.Tests {
    /// <summary>
    /// The environment the start command makes: a copy of stubs/sample, the stub server on this
    /// machine, and the settings that point the program at them. Made once for the test run.
    /// </summary>
    public static class TestEnv {
        public static readonly string Root, Work, Service, Library, Registry;
        public static readonly int Port, ClosedPort;

        /// <summary>
        /// Each test class calls this from its constructor: Mono may set up globals, whose
        /// settings come from the environment, as soon as it compiles a test that names it.
        /// </summary>
        public static void Ensure() {
        }

        static TestEnv() {
            Root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(Root, "iAutoArtwork.slnx"))) {
                Root = Path.GetDirectoryName(Root.TrimEnd('/'));
            }
            cleanUp();
            Work = Path.Combine(Path.GetTempPath(), "iAutoArtwork-tests-" + Process.GetCurrentProcess().Id);
            Service = Path.Combine(Work, "service");
            Library = Path.Combine(Work, "library.txt");
            Registry = Path.Combine(Work, "registry");
            Copy(Path.Combine(Root, "stubs", "sample"), Work);

            Port = freePort();
            ClosedPort = freePort();
            new StubServer.Server(Port, Service, Path.Combine(Work, "web"));

            Environment.SetEnvironmentVariable("ITUNES_LIBRARY", Library);
            Environment.SetEnvironmentVariable("ALBUMART_COVERS", Path.Combine(Work, "covers"));
            Environment.SetEnvironmentVariable("IAUTOARTWORK_BASEURL", "http://127.0.0.1:" + Port + "/dbConn/{0}.aspx?");
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Port + "/");
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Registry);
            Environment.SetEnvironmentVariable("BROWSER_LOG", Path.Combine(Work, "browser.log"));
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Root, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));

            startProgram();
        }

        /// <summary>
        /// Removes what earlier runs left: their copies, and the program's temp files. Under Mono
        /// the program's Cache folder (StartupPath + "\\Cache\\") is a folder of that name, and its
        /// files are plain names beside it, so removing the folder leaves them.
        /// </summary>
        private static void cleanUp() {
            foreach (string dir in Directory.GetDirectories(Path.GetTempPath(), "iAutoArtwork-tests-*")) {
                Directory.Delete(dir, true);
            }
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(Application.StartupPath), Path.GetFileName(Application.StartupPath) + "\\Cache\\*")) {
                File.Delete(file);
            }
        }

        /// <summary>
        /// As startup.Main does before anything else, with the product name the program has. Kept
        /// apart so that Mono meets globals only once the environment is set.
        /// </summary>
        private static void startProgram() {
            new QuabeVex.registry("iAutoArtwork");
            new globals();
            iCom.init();
        }

        private static int freePort() {
            System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public static void Copy(string from, string to) {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from)) {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            }
            foreach (string dir in Directory.GetDirectories(from)) {
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
            }
        }

        /// <summary>
        /// The library and its artwork back as in the sample; the preferences at their defaults
        /// (the error dialog and the update check off, as tests turn them on where they test them).
        /// </summary>
        public static void Reset() {
            iCom.abortAll();
            googleSearch.abortAll();
            if (Directory.Exists(Path.Combine(Work, "artwork"))) {
                Directory.Delete(Path.Combine(Work, "artwork"), true);
            }
            Copy(Path.Combine(Root, "stubs", "sample"), Work);
            iCom.clearAllCache();
            globals._purchaseType = globals.purchaseType.demo;
            globals._prefsSet_SearchTracksThatContainArtwork(false);
            globals._prefsSet_DeleteArtIfContains(false);
            globals._prefsSet_LimitFileSize(true);
            globals._prefsSet_FileSize(40);
            globals._prefsSet_CheckForUpdates(false);
            globals._prefsSet_ShowErrorDialog(false);
            globals._prefsSet_ShowArtworkDisplayOption(false);
            globals._DownloadTimeoutEnabled = true;
            globals._DownloadTimeout = 20;
        }

        /// <summary>
        /// Runs the action while the vendor service can't be reached.
        /// </summary>
        public static void WithoutService(Action action) {
            Ui.Set(typeof(globals), "baseURL", "http://127.0.0.1:" + ClosedPort + "/dbConn/{0}.aspx?");
            try {
                action();
            } finally {
                ConnectService();
            }
        }

        public static void ConnectService() {
            Ui.Set(typeof(globals), "baseURL", Environment.GetEnvironmentVariable("IAUTOARTWORK_BASEURL"));
        }

        /// <summary>
        /// The artwork files the iTunes stand-in holds for a track.
        /// </summary>
        public static string[] Artwork(string trackId) {
            string folder = Path.Combine(Work, "artwork", trackId);
            return Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
        }
    }

    /// <summary>
    /// Waiting on the UI while workers Invoke onto it, and reaching a form's own handlers.
    /// </summary>
    public static class Ui {
        public static void WaitFor(Func<bool> done, int seconds = 30) {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done()) {
                if (watch.Elapsed.TotalSeconds > seconds) {
                    throw new TimeoutException("The UI did not get there in time.");
                }
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Application.DoEvents();
        }

        public static void Pump(int milliseconds) {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds) {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static T Get<T>(object target, string field) {
            Type type = target as Type ?? target.GetType();
            FieldInfo info = null;
            for (; info == null && type != null; type = type.BaseType) {
                info = type.GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            }
            return (T)info.GetValue(target is Type ? null : target);
        }

        public static void Set(object target, string field, object value) {
            Type type = target as Type ?? target.GetType();
            type.GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).SetValue(target is Type ? null : target, value);
        }

        public static object Call(object target, string method, params object[] args) {
            Type type = target as Type ?? target.GetType();
            foreach (MethodInfo info in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)) {
                if (info.Name == method && info.GetParameters().Length == args.Length) {
                    try {
                        return info.Invoke(target is Type ? null : target, args);
                    } catch (TargetInvocationException e) {
                        throw e.InnerException;
                    }
                }
            }
            throw new MissingMethodException(type.Name, method);
        }

        public static void Click(object form, string handler) {
            Call(form, handler, form, EventArgs.Empty);
        }

        /// <summary>
        /// The text a dialog shows: a message box's message, or the texts of its controls.
        /// </summary>
        public static string TextOf(Form form) {
            FieldInfo message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            if (message != null) {
                return form.Text + ": " + message.GetValue(form);
            }
            List<string> texts = new List<string>();
            texts.Add(form.Text + ":");
            collect(form, texts);
            return string.Join(" ", texts.ToArray());
        }

        private static void collect(Control control, List<string> texts) {
            foreach (Control child in control.Controls) {
                if (child is Label || child is TextBoxBase) {
                    texts.Add(child.Text);
                }
                collect(child, texts);
            }
        }
    }

    /// <summary>
    /// Answers the program's modal dialogs as a user would, from another thread, and records the
    /// text of each. The answer is an action done on the dialog's own thread (null: close it as it
    /// is). With mainWindowToo the main window is answered as well, as start-up opens it.
    /// </summary>
    public class Dialogs : IDisposable {
        public readonly List<string> Seen = new List<string>();
        private readonly Func<Form, string, Action> answer;
        private readonly HashSet<Form> busy = new HashSet<Form>();
        private readonly System.Threading.Timer timer;
        private readonly bool mainWindowToo;

        public Dialogs(Func<Form, string, Action> answer, bool mainWindowToo = false) {
            this.answer = answer;
            this.mainWindowToo = mainWindowToo;
            timer = new System.Threading.Timer(tick, null, 100, 100);
        }

        public static Dialogs Answer(DialogResult result) {
            return new Dialogs((form, text) => () => form.DialogResult = result);
        }

        public string All {
            get {
                lock (Seen) {
                    return string.Join("\n", Seen.ToArray());
                }
            }
        }

        private void tick(object state) {
            Form[] forms;
            try {
                forms = new Form[Application.OpenForms.Count];
                ((System.Collections.ICollection)Application.OpenForms).CopyTo(forms, 0);
            } catch (Exception) {
                return;
            }
            foreach (Form form in forms) {
                if (form == null || !form.Visible || !(form.Modal || (mainWindowToo && form is iAutoArtwork_Art_Search))) {
                    continue;
                }
                lock (busy) {
                    if (!busy.Add(form)) {
                        continue;
                    }
                }
                string text = Ui.TextOf(form);
                lock (Seen) {
                    if (Seen.Count == 0 || Seen[Seen.Count - 1] != text) {
                        Seen.Add(text);
                    }
                }
                Action action = answer(form, text) ?? form.Close;
                form.BeginInvoke(new MethodInvoker(() => {
                    try {
                        action();
                    } finally {
                        lock (busy) {
                            busy.Remove(form);
                        }
                    }
                }));
            }
        }

        public void Dispose() {
            timer.Dispose();
        }
    }

    /// <summary>
    /// The main window as startup.Main opens it, shown and loaded with the first source.
    /// </summary>
    public class MainWindow : IDisposable {
        public readonly iAutoArtwork_Art_Search Form;

        public MainWindow(Action prepare = null) {
            TestEnv.Reset();
            if (prepare != null) {
                prepare();
            }
            Form = new iAutoArtwork_Art_Search();
            Form.Show();
            WaitForTracks();
        }

        public ListView Sources { get { return Ui.Get<ListView>(Form, "listView_sources"); } }
        public ListView Tracks { get { return Ui.Get<ListView>(Form, "listView_trackDisplay"); } }
        public ListView Images { get { return Ui.Get<ListView>(Form, "listView_imageDisplay"); } }
        public ListView Status { get { return Ui.Get<ListView>(Form, "label_ItunesStatus"); } }

        public string[] Rows(ListView list, int column = 0) {
            string[] rows = new string[list.Items.Count];
            for (int i = 0; i < rows.Length; i++) {
                rows[i] = column < list.Items[i].SubItems.Count ? list.Items[i].SubItems[column].Text : "";
            }
            return rows;
        }

        public string StatusText {
            get { return string.Join("\n", Rows(Status)); }
        }

        /// <summary>
        /// Lists the tracks by song rather than by album.
        /// </summary>
        public MainWindow BySong() {
            Ui.Get<RadioButton>(Form, "radioButton_BySong").Checked = true;
            WaitForTracks();
            return this;
        }

        /// <summary>
        /// Selects a source and waits until its tracks are listed.
        /// </summary>
        public void SelectSource(string name) {
            foreach (ListViewItem item in Sources.Items) {
                item.Selected = item.Text == name;
            }
            WaitForTracks();
        }

        public void WaitForTracks() {
            Ui.Pump(50);
            Ui.WaitFor(() => {
                System.Threading.Thread loading = Ui.Get<System.Threading.Thread>(typeof(iCom), "_albumThread");
                return Tracks.Items.Count > 0 && (loading == null || !loading.IsAlive);
            });
        }

        /// <summary>
        /// Selects the track row with this text and waits until its art search is done.
        /// </summary>
        public void SelectTrack(string text) {
            foreach (ListViewItem item in Tracks.Items) {
                if (item.Text == text) {
                    item.Selected = true;
                }
            }
            Ui.Pump(50);
            WaitForSearch();
        }

        public void WaitForSearch() {
            Ui.WaitFor(() => googleSearch.isDone() && Images.Items.Count > 0);
        }

        /// <summary>
        /// The picture of the image row is the web folder's file of that name.
        /// </summary>
        public void AssertImageIs(string webFile, int row) {
            Bitmap shown = ((googleSearch.iImage)Images.Items[row].Tag).bmp;
            using (Bitmap file = new Bitmap(Path.Combine(TestEnv.Work, "web", webFile))) {
                Assert.Equal(file.Size, shown.Size);
                for (int x = 0; x < file.Width; x += 10) {
                    Assert.Equal(file.GetPixel(x, x).ToArgb(), shown.GetPixel(x, x).ToArgb());
                }
            }
        }

        public void SelectImage(string source) {
            foreach (ListViewItem item in Images.Items) {
                if (item.SubItems[1].Text.StartsWith(source)) {
                    item.Selected = true;
                    break;
                }
            }
            Application.DoEvents();
        }

        public void Dispose() {
            iCom.abortAll();
            googleSearch.abortAll();
            Form.Hide();
            Form.Dispose();
        }
    }
}
