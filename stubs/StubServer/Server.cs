// Small replacement for two servers that can't be had here, in one HTTP server on this machine:
// - the vendor's web service (pages /dbConn/PAGE.aspx?j.t.a.0=..&j.t.a.1=..). It stands in for a
//   licence server, so it always refuses: getMode answers demo ("0"), checkDemoCount and
//   activateByEmail "0". The rest does its work on files in the service folder: machines.txt
//   (machine ids and e-mails it was sent), locked.txt (locked machine ids; isLocked is "0" for any
//   other), uses.txt (the use count), support.txt (the support messages) and release.txt (the
//   latest version: VERSION, URL and TEXT, tab separated).
// - the web image search that googleSearch asks through plain http (routed here with http_proxy):
//   the connection check on any "/", the result page on "/images?...&q=QUERY" listing the images of
//   the web folder whose names hold every word of the query, and those images on "/img/NAME".
// Usage: mono StubServer.exe PORT SERVICE_FOLDER WEB_FOLDER
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace StubServer {
    public class Server {
        private readonly HttpListener listener = new HttpListener();
        private readonly string serviceFolder;
        private readonly string webFolder;
        private readonly string machines;

        public static void Main(string[] args) {
            new Server(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("Stub server listening on port " + args[0]);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        public Server(int port, string serviceFolder, string webFolder) {
            this.serviceFolder = serviceFolder;
            this.webFolder = webFolder;
            machines = Path.Combine(serviceFolder, "machines.txt");
            // Any host name: requests routed through http_proxy keep their original host.
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            listener.BeginGetContext(onRequest, null);
        }

        private void onRequest(IAsyncResult result) {
            HttpListenerContext context;
            try {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(onRequest, null);
            } catch (Exception) {
                return;
            }
            int status = 200;
            byte[] body;
            try {
                lock (this) {
                    body = answer(context.Request.Url, ref status);
                }
            } catch (Exception e) {
                status = 500;
                body = Encoding.UTF8.GetBytes(e.Message);
            }
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private byte[] answer(Uri url, ref int status) {
            string path = url.AbsolutePath;
            NameValueCollection query = HttpUtility.ParseQueryString(url.Query);
            if (path.StartsWith("/dbConn/") && path.EndsWith(".aspx")) {
                string[] args = new string[query.Count];
                for (int i = 0; i < args.Length; i++) {
                    args[i] = query["j.t.a." + i] ?? string.Empty;
                }
                string reply = service(path.Substring(8, path.Length - 13), args);
                if (reply != null) {
                    return Encoding.UTF8.GetBytes(reply);
                }
            } else if (path == "/") {
                return Encoding.UTF8.GetBytes("<html><body>Search</body></html>");
            } else if (path == "/images") {
                return Encoding.UTF8.GetBytes(searchPage(url, query["q"] ?? string.Empty));
            } else if (path.StartsWith("/img/")) {
                string image = Path.Combine(webFolder, Path.GetFileName(Uri.UnescapeDataString(path.Substring(5))));
                if (File.Exists(image)) {
                    return File.ReadAllBytes(image);
                }
            }
            status = 404;
            return Encoding.UTF8.GetBytes("Not found");
        }

        /// <summary>
        /// The vendor's page, or null for a page it doesn't have.
        /// </summary>
        private string service(string page, string[] args) {
            switch (page) {
                case "ping":
                    return "1";
                case "getMode":
                case "checkDemoCount":
                case "activateByEmail":
                    return "0";
                case "isLocked":
                    string locked = Path.Combine(serviceFolder, "locked.txt");
                    return File.Exists(locked) && Array.IndexOf(File.ReadAllLines(locked), args[0]) >= 0 ? "1" : "0";
                case "authenticateNewMachineID":
                    foreach (string id in args) {
                        if (emailOf(id) == null) {
                            File.AppendAllText(machines, id + "\t\r\n");
                        }
                    }
                    return "1";
                case "needEmailAndVersion":
                    return string.IsNullOrEmpty(emailOf(args[0])) ? "1" : "0";
                case "sendEmailAndVersion":
                    File.AppendAllText(machines, args[0] + "\t" + args[1] + "\r\n");
                    return "1";
                case "useCount":
                    File.AppendAllText(Path.Combine(serviceFolder, "uses.txt"), args[0] + "\t" + DateTime.Now + "\r\n");
                    return "1";
                case "sendSupport":
                    File.AppendAllText(Path.Combine(serviceFolder, "support.txt"), "From: " + args[0] + " <" + args[1] + ">\r\nMachine: " + args[2] + "\r\n" + args[3] + "\r\n\r\n");
                    return "1";
                case "checkForUpdates":
                    string[] release = File.ReadAllText(Path.Combine(serviceFolder, "release.txt")).Trim().Split('\t');
                    Version sent = new Version(int.Parse(args[1]), int.Parse(args[2]), int.Parse(args[3]));
                    return new Version(release[0]) > sent ? "1~" + release[1] + "~" + release[2] : "0";
            }
            return null;
        }

        /// <summary>
        /// The last e-mail sent for the machine id ("" when none), or null for an id never sent.
        /// </summary>
        private string emailOf(string id) {
            string email = null;
            if (File.Exists(machines)) {
                foreach (string line in File.ReadAllLines(machines)) {
                    string[] fields = line.Split('\t');
                    if (fields[0] == id && (email == null || fields[1] != string.Empty)) {
                        email = fields[1];
                    }
                }
            }
            return email;
        }

        private static List<string> words(string text) {
            List<string> list = new List<string>();
            foreach (string word in text.ToLower().Split(" \t\"'()[],.-_/\\&+".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)) {
                list.Add(word);
            }
            return list;
        }

        /// <summary>
        /// A result page in the form the program reads: each image an entry of dyn.setResults,
        /// its address in field 3 and "W x H pixels - Nk" in field 9.
        /// </summary>
        private string searchPage(Uri url, string q) {
            List<string> wanted = words(q);
            StringBuilder results = new StringBuilder();
            string[] files = Directory.GetFiles(webFolder);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files) {
                List<string> name = words(Path.GetFileNameWithoutExtension(file));
                if (wanted.Count == 0 || !wanted.TrueForAll(name.Contains)) {
                    continue;
                }
                int width, height;
                using (Image image = Image.FromFile(file)) {
                    width = image.Width;
                    height = image.Height;
                }
                long size = (new FileInfo(file).Length + 1023) / 1024;
                string link = "http://" + url.Host + "/img/" + Uri.EscapeDataString(Path.GetFileName(file));
                results.Append(results.Length == 0 ? "[" : ",[");
                results.AppendFormat("\"\",\"\",\"\",\"{0}\",\"\",\"\",\"\",\"\",\"\",\"{1} x {2} pixels - {3}k\",\"\"]", link, width, height, size);
            }
            return "<html><head><title>" + HttpUtility.HtmlEncode(q) + "</title></head><body><script>dyn.setResults([" + results + "]);</script></body></html>";
        }
    }
}
