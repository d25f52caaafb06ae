using System;
using System.Net;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;

namespace iAutoArtwork {
    public class myWebRequest {
        /// <summary>
        /// Static and shared by every call in the process.
        /// </summary>
        public static IWebProxy _proxy = null;
        public static NetworkCredential _networkCredential = null;

        public myWebRequest() {
        }

        /// <summary>
        /// This is a generic routine for doing HTTP and HTTPS GET requests
        /// </summary>
        /// <param name="url">The url we are calling</param>
        /// <param name="timeout">The timeout to apply</param>
        /// <returns>The result of the call</returns>
        public static String getRequest(String url, int timeout) {
            String result = String.Empty;
            WebRequest request = WebRequest.Create(url);

            // Add proxy information if defined
            if (_proxy != null) {
                // The shared proxy object is mutated on every call, so the same credentials also
                // authenticate against the proxy; setting _networkCredential to null clears them
                // from the proxy too.
                _proxy.Credentials = _networkCredential;
                request.Proxy = _proxy;
            }

            // Add login credentials if defined
            if (_networkCredential != null) {
                request.PreAuthenticate = true;
                request.Credentials = _networkCredential;
            }

            // Timeout is in milliseconds and covers obtaining the response; the read loop below is
            // not bounded by it.
            request.Timeout = timeout;
            // Throws WebException on timeout or non-success status; nothing here catches it, and
            // the response and stream are not closed on that path.
            WebResponse response = request.GetResponse();

            Stream stream = response.GetResponseStream();
            StreamReader streamReader = new StreamReader(stream);

            Char[] readbuffer = new Char[256];
            // Reads in 256-char chunks until Read returns 0; each chunk is appended by string
            // concatenation, so large pages are copied repeatedly.
            Int32 count = streamReader.Read(readbuffer, 0, 256);
            while (count > 0) {
                result += new String(readbuffer, 0, count);
                count = streamReader.Read(readbuffer, 0, 256);
            }

            stream.Close();
            streamReader.Close();

            response.Close();
            return result;
        }

        /// <summary>
        /// This method does the HTTP and HTTPS GET requests using a default timeout of 10 seconds
        /// </summary>
        /// <param name="url">The url we are calling</param>
        /// <returns>The result of the call</returns>
        public static String getRequest(String url) {
            // 10000 ms gives the ten-second default.
            return getRequest(url, 10000);
        }


        /// <summary>
        /// Launch the system web browser 
        /// </summary>
        /// <param name="url">Url to be displayed by web browser</param>
        public static void openWebBrowser(String url) {
            try {
                Process.Start(url);
            } catch (Exception e1) {
                // Windows 98 web browser issue:
                if (e1.Message == "Application not found.") {
                    try {
                        ProcessStartInfo startInfo2 = new ProcessStartInfo();
                        startInfo2.FileName = "Explorer.exe";
                        startInfo2.Arguments = url;
                        startInfo2.WindowStyle = System.Diagnostics.ProcessWindowStyle.Maximized;
                        System.Diagnostics.Process.Start(startInfo2);
                    } catch (Exception) {
                        // Reports the original failure, not the fallback's, so the user sees why
                        // the first launch failed.
                        MessageBox.Show(e1.Message, "Error Opening Web Browser:", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                } else {
                    MessageBox.Show(e1.Message, "Error Opening Web Browser:", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

    }
}
