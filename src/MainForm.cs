using System;
using System.ComponentModel;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Microsoft.Win32;
using KWSClasses;
using KSsoAuthorizerUI.Properties;

namespace KSsoAuthorizerUI {
    public partial class MainForm : Form {
        private string _k3PipeName = string.Empty;
        /// <summary>
        /// The Form constructor.
        /// </summary>
        /// <param name="pipeName">The name of the pipe to eventually be used for complete the SSO Authorization task.</param>
        public MainForm(string pipeName) {
            _k3PipeName = pipeName;

            InitializeComponent();
        }

        /// <summary>
        /// The registry keys used by this form for verification.
        /// </summary>
        static private string UL20_FILE_TRANSFER_REGKEY = "FFULFTURL";
        static private string DEFAULT_UL20_FILE_TRANSFER_URL = "https://www.filetransfer.example";
        static private string K_SSO_AUTHORIZER_REGKEY = "UseKSsoAuthorizer";

        /// <summary>
        /// Verify the desktop software is properly installed - Web License Edition.
        /// </summary>
        /// <returns>True - If Web Edition is found, else false</returns>
        internal static bool VerifyK3000Installation() {
            // A missing installation key does not fail this check; only a present key whose
            // Edition is not "web" (case ignored) does.
            using (RegistryKey k3InstalledKey = GetK3InstalledKey()) {
                if (k3InstalledKey != null) {
                    object value = k3InstalledKey.GetValue("Edition");
                    if ((value == null) || !value.ToString().Equals("web", StringComparison.OrdinalIgnoreCase)) {
                        return false;
                    }
                }
            }
            //
            // WEB license specific registry key
            //
            using (RegistryKey k3WebLicenseKey = GetK3WebLicenseKey()) {
                // As above, an absent license key passes; only a present key without a ClientType
                // value fails.
                if (k3WebLicenseKey != null) {
                    if (k3WebLicenseKey.GetValue("ClientType") == null) {
                        return false;
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Verify the desktop software has authorized this SSO Authorizer UI to work.
        /// </summary>
        /// <returns>True - If the SSO Authorizer has been approved by the installed desktop software</returns>
        internal static bool VerifyK3SsoAuthorizerAllowed() {
            bool retVal = false;
            using (RegistryKey k3WebLicenseKey = GetK3WebLicenseKey()) {
                if (k3WebLicenseKey != null) {
                    object value = k3WebLicenseKey.GetValue(K_SSO_AUTHORIZER_REGKEY);
                    if (value != null) {
                        // The unboxing cast assumes a DWORD value; a string-typed registry value
                        // throws InvalidCastException here.
                        retVal = ((int)value) == 1;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Event that fires when the form is closing. Used to notify the client attempting to authorize. 
        /// </summary>
        /// <param name="sender">The object 'sending the event' generating this event.</param>
        /// <param name="e">The event object that are providing the event details.</param>
        private void _mainForm_FormClosing(object sender, FormClosingEventArgs e) {
            //
            // If the user closes the form before completing, we let the pipe master/client program know
            // that the authorization did not occur.
            //
            SendMessage(false, "Form Closing", "NONE");
        }

        /// <summary>
        /// Event that fires when this form has be loaded, starts the SSO request.
        /// </summary>
        /// <param name="sender">The object 'sending the event' generating this event.</param>
        /// <param name="e">The event object that are providing the event details.</param>
        private void _mainForm_Load(object sender, EventArgs e) {
            string ssoUrl = BuildSsoUrl();
            //
            // Actually start the authorization with the web browser-based component.
            //
            if (!string.IsNullOrEmpty(ssoUrl) || !string.IsNullOrEmpty(ApplicationSettingsHelper.SsoIdentity)) {
                // A missing identity has already been reported to the pipe by BuildSsoUrl, so
                // Authorize is skipped rather than sending a second failure; it reports any other
                // empty URL.
                Authorize(ssoUrl);
            }
        }


        /// <summary>
        /// Build the SSO URL to kick off the authorization process.
        /// </summary>
        private string BuildSsoUrl() {
            string ssoUrl = string.Empty;
            string ssoIdentity = ApplicationSettingsHelper.SsoIdentity;
            if (string.IsNullOrEmpty(ssoIdentity)) {
                //
                // Since there is no URL for this authorization, we are done with an error reply
                //
                string errorMessageTitle = "ERROR-MISSING_IDENTITY: The SSO Identity is missing from the configuration.";
                SendMessage(false, errorMessageTitle, "NONE");
                return ssoUrl;
            }
            // Example: identity "abc" gives "KExternalDesktopLogin.php?app=abc".
            string uri = string.Format("{0}{1}", SsoAuthorizer.externalDesktopRequest, ssoIdentity);
            try {
                using (RegistryKey k3WebLicenseKey = GetK3WebLicenseKey()) {
                    if (k3WebLicenseKey != null) {

                        string fileTransferUrl = DEFAULT_UL20_FILE_TRANSFER_URL;
                        object value = k3WebLicenseKey.GetValue(UL20_FILE_TRANSFER_REGKEY);
                        if (value != null) {
                            fileTransferUrl = value.ToString();
                        }
                        ssoUrl = string.Format("{0}//{1}", fileTransferUrl, uri);
                    }
                }
            } catch (Exception ex) {
                //
                // we log the exception and ignore it. 
                //
                LogToFile(string.Format("BuildSsoUrl() - Exception: {0}", ex.Message));
            }

            // Stays empty when the license key cannot be opened or an exception occurred; Authorize
            // then reports the missing URL to the pipe.
            return ssoUrl;
        }
        /// <summary>
        /// A helper to retrieve the K3 WEB Registry Key. 
        /// NOTE THAT THIS KEY MUST BE DISPOSED IN USING LOGIC.
        /// </summary>
        /// <returns>The RegistryKey instance or null if we can't success to open it.</returns>
        private static RegistryKey GetK3WebLicenseKey() {
            RegistryKey k3WebLicenseKey = null;
            try {
                // The Wow6432Node path is tried second so a 32-bit registration on 64-bit Windows
                // is still found.
                k3WebLicenseKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\DALNELIO\Welnemex 3000\WebLic");
                if (k3WebLicenseKey == null) {
                    k3WebLicenseKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\DALNELIO\Welnemex 3000\WebLic");
                }
            } catch (Exception ex) {
                LogToFile(string.Format("GetK3WebLicenseKey() - Exception: {0}", ex.Message));
            }

            return k3WebLicenseKey;
        }
        /// <summary>
        /// A helper to retrieve the K3 installation Registry Key. 
        /// NOTE THAT THIS KEY MUST BE DISPOSED IN USING LOGIC.
        /// </summary>
        /// <returns>The RegistryKey instance or null if we can't success to open it.</returns>
        private static RegistryKey GetK3InstalledKey() {
            RegistryKey k3InstalledKey = null;

            try {
                k3InstalledKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\DALNELIO\Welnemex 3000");
                if (k3InstalledKey == null) {
                    k3InstalledKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\DALNELIO\Welnemex 3000");
                }
            } catch (Exception ex) {
                LogToFile(string.Format("GetK3InstalledKey() - Exception: {0}", ex.Message));
            }

            return k3InstalledKey;
        }
        /// <summary>
        /// Management routine to kick-off and monitor the authorizing process using the WebBrowser component (Web Control - IE)
        /// </summary>
        /// <param name="authUrl">The Authorizing URL to use for the sign in, this opens a page from created by the IdP.</param>
        private async void Authorize(string authUrl) {
            // Reports through the pipe before returning so the client is not left waiting for a
            // result.
            if (string.IsNullOrEmpty(authUrl)) {
                Text = "Sorry - the authorization page could not be found.";
                SendMessage(false, "ERROR-MISSING_URL : The authorization page URL was not found.", "NONE");
                return;
            }

            int timeoutSeconds = ApplicationSettingsHelper.TimeoutSeconds;
            LogToFile(string.Format("Authorize() : The timeout is set to {0} seconds.", timeoutSeconds));

            SsoAuthorizer samlAuthSignIn = new SsoAuthorizer(LogToFile, _webBrowser, _timeoutTimer);
            // DoSsoAuthorization only wires events and starts navigation; WaitForDone is what
            // blocks until a page result or the timer sets done.
            await samlAuthSignIn.DoSsoAuthorization(authUrl, timeoutSeconds);
            await samlAuthSignIn.WaitForDone();

            this.Text = "Logging in ... ";
            // Either branch sends one pipe message; closing the form afterwards sends a second
            // "Form Closing" failure, so the client must act on the first message it reads.
            if (samlAuthSignIn.haveUser) {
                SendMessage(true, "SSO Login Successful!", samlAuthSignIn.userCertificate);
            } else {
                //
                // Did not successfully authorize a user - return a message with a reason.
                //
                string errorMessage = "No user to log in";
                string upperCaseErrorCode = "ERROR-MISC";
                if (samlAuthSignIn.timeoutOccurred == true) {
                    errorMessage = "There was a timeout or other problem.";
                    upperCaseErrorCode = "ERROR-TIMEOUT";
                }
                string errorMessageTitle = string.Format("{0} : {1}", upperCaseErrorCode, errorMessage);
                SendMessage(false, errorMessageTitle, "NONE");
            }
        }

        /// <summary>
        /// Make an entry to a local log file. Note that it will only be entered into the log if
        /// the ApplicationSetting.DebugLogLocation field is set to a valid value.
        /// </summary>
        /// <param name="message">The message to be logged.</param>
        private static void LogToFile(string message) {
            string debugLogLocation = ApplicationSettingsHelper.DebugLogLocation;
            // Logging is off unless DebugLogLocation is set; every call rereads the configuration.
            if (string.IsNullOrEmpty(debugLogLocation)) return;

            string debugLogPath = Path.GetDirectoryName(debugLogLocation);
            //
            // create the directory structure if it does not exist
            //
            if (!string.IsNullOrEmpty(debugLogPath) && !Directory.Exists(debugLogPath)) Directory.CreateDirectory(debugLogPath);
            // The date is written into each line; the file name itself is not changed per day.
            string fileDate = DateTime.Now.ToString("yyyyMMdd");
            string timeStamp = DateTime.Now.ToString("HH:mm:ss");
            File.AppendAllText(debugLogLocation, string.Format("{0} {1} : {2}{3}", fileDate, timeStamp, message, Environment.NewLine));
        }
        /// <summary>
        /// Send a message back to the client via the established pipe connection.
        /// </summary>
        /// <param name="success">The complete return state of true-the action succeeded, false otherwise.</param>
        /// <param name="message">The message to be delivered back to the client.</param>
        /// <param name="certificate">The certificate returned from the operation - optional. (defaults to NONE)</param>
        private void SendMessage(bool success, string message, string certificate = "NONE") {
            // Thrown from an event handler this exception is not caught here, so every caller
            // depends on Main having rejected an empty pipe name.
            if (string.IsNullOrEmpty(_k3PipeName)) {
                throw new InvalidOperationException("The K3 pipe must be named before message sending is possible.");
            }
            NamedPipeClientStream namedPipe = new NamedPipeClientStream(
                ".",                            // local machine only
                _k3PipeName,                    // named pipe to terminate on.
                PipeDirection.InOut,
                PipeOptions.WriteThrough);      // set Pipe options to enable WriteThrough so that we flush the pipe automatically to reply.

            try {
                // Connect throws TimeoutException if no server is listening within
                // ConnectionSemaphoreMs (10 ms by default); the catch below only logs it.
                namedPipe.Connect(ApplicationSettingsHelper.ConnectionSemaphoreMs);
                //
                // If the pipe is connected, we are going to transmit the results of our 
                // SSO authorization - even if the result doesn't have a username.
                //
                if (namedPipe.IsConnected) {
                    KWSSsoAuthorizationMessage messageWrapper = new KWSSsoAuthorizationMessage() {
                        Message = message,
                        Success = success,
                        Certificate = certificate
                    };

                    BinaryFormatter serializer = new BinaryFormatter();
                    // The client must deserialize with the same KWSSsoAuthorizationMessage type
                    // from KWSClasses for BinaryFormatter to succeed.
                    serializer.Serialize(namedPipe, messageWrapper);
                    namedPipe.Flush();
                    namedPipe.Close();
                    namedPipe.Dispose();
                    namedPipe = null;
                }
            } catch (Exception ex) {
                //
                // NOTE: THERE IS NO CLEAN WAY TO REPORT THIS ERROR - EXCEPT TO HAVE THE USER LOOK AT THE DEBUG LOG.
                //
                LogToFile(string.Format("SendMessage() - Exception: {1}{0}Message:{0}{2}",
                                        Environment.NewLine, ex.GetType().ToString(), ex.Message));
                namedPipe.Close();
            }
        }
    }
}
