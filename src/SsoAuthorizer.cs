/*
 * Drives the form's embedded browser through an SSO sign-in and extracts a certificate from the
 * final page. DoSsoAuthorization hooks the browser and timer events, starts the timeout and
 * navigates. WaitForDone then polls the shared done flag until the page handler or the timer sets
 * it, and unhooks everything afterwards. Callers read haveUser, userCertificate and
 * timeoutOccurred only after WaitForDone returns.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace KSsoAuthorizerUI {
    class SsoAuthorizer {
        /// <summary>
        /// Appended to the file-transfer base URL and followed by the configured identity to form
        /// the sign-in address.
        /// </summary>
        internal static readonly string externalDesktopRequest = "KExternalDesktopLogin.php?app=";
        public delegate void AddLogEntry(string textToAppend);
        protected AddLogEntry _logOut;
        protected WebBrowser _webBrowser;
        protected Timer _timeoutTimer;

        /// <summary>
        /// Written by the event handlers and read by the WaitForDone polling loop.
        /// </summary>
        public volatile bool haveUser = false;
        public volatile bool done = false;
        public string  userCertificate;
        public bool timeoutOccurred;

        public SsoAuthorizer(AddLogEntry logOut, WebBrowser webBrowser, Timer timeoutTimer) {
            _logOut = logOut;
            _webBrowser = webBrowser;
            _timeoutTimer = timeoutTimer;
        }

        public async Task DoSsoAuthorization(string url, int timeoutSeconds) {
            timeoutOccurred = false;
            _webBrowser.DocumentText = "";
            _webBrowser.Visible = true;

            _webBrowser.DocumentCompleted += _webBrowser_DocumentCompleted;
            _webBrowser.Navigated += _webBrowser_Navigated;
            _timeoutTimer.Tick += _timeoutTimer_Tick;
            // The setting is in seconds, while Interval is in milliseconds; the default of 180
            // becomes 180000.
            _timeoutTimer.Interval = timeoutSeconds * 1000;
            _timeoutTimer.Enabled = true;
            try {
                _webBrowser.Navigate(url);
            } catch (Exception ex) {
                Log("Exception instead of response: " + ex.ToString());
                // After a navigation exception, done stays false, so only the timeout tick ends
                // WaitForDone.
                done = false;
            }
        }
        public async Task WaitForDone() {
            Log("WaitForDone Entry");
            // Checks every 500 ms; the handlers can set done between checks.
            while (done != true) {
                await Task.Delay(500);
            }

            _timeoutTimer.Enabled = false;
            // Unhooking keeps later pages and ticks from reaching this instance once it has
            // finished.
            _timeoutTimer.Tick -= _timeoutTimer_Tick;
            _webBrowser.DocumentCompleted -= _webBrowser_DocumentCompleted;
            _webBrowser.Navigated -= _webBrowser_Navigated;
            _webBrowser.DocumentText = "";
            _webBrowser.Visible = false;
            Log("WaitForDone Exit");
        }

        private void _timeoutTimer_Tick(object sender, EventArgs e) {
            Log("Timeout Occurred! ");
            timeoutOccurred = true;
            _timeoutTimer.Enabled = false;
            haveUser = false;
            done = true;
        }

        private void _webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e) {
            Log("DocumentCompleted event: " + e.Url.ToString());
            Log(_webBrowser.DocumentText);
            // Reset on every page, so only a page carrying the certificate leaves a user set.
            // Other pages, such as the identity provider's login screens, do not set done, so
            // waiting continues.
            haveUser = false;
            string pageText = _webBrowser.DocumentText;
            string certToken = "<input type=\"hidden\" name=\"certificate\" value=";
            try {
                if (pageText.Contains("Welnemex 3000 Desktop Login")) {
                    //
                    // We parse the Certificate text, to be returned along with valid user data.
                    //
                    if(pageText.Contains(certToken)) {
                        int certIndex = pageText.IndexOf(certToken);
                        if (certIndex != -1) {
                            // The +1 skips the opening quote after value=, and the -1 drops the
                            // closing quote. For value="ABC">, certStart is at A, the '>' is 4
                            // characters on, so certCount is 3 and the result is ABC.
                            int certStart = certIndex + certToken.Length + 1;
                            int certCount = pageText.IndexOf(">", certStart) - certStart - 1;
                            userCertificate = pageText.Substring(certStart, certCount);
                            haveUser = true;
                        }
                        done = true;
                    }
                }
            } catch (Exception) {
                // Any parse exception ends the wait without a user.
                done = true;
            }
        }

        private void _webBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e) {
            Log("Navigated event " + e.Url.ToString());
        }

        private void Log(string outputText) {
            if (_logOut != null) _logOut(outputText);
        }
    }
}
