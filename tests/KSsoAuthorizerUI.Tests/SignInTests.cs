using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using KWSClasses;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KSsoAuthorizerUI.Tests {
    /// <summary>
    /// The stand-in sign-in site, started once for the sign-in tests on a free loopback port.
    /// </summary>
    public sealed class SignInSite : IDisposable {
        internal const string User = "alice";
        internal readonly string BaseUrl;
        private readonly Process _server;
        private readonly List<string> _lines = new List<string>();

        public SignInSite() {
            // Port 0 has the operating system pick a free loopback port. It is released again so
            // the server can bind to it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port;
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FileTransferServer.exe");
            // The server is run under mono. The path is quoted so that spaces in it survive.
            _server = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} {2}", exe, port, User)) {
                UseShellExecute = false, RedirectStandardOutput = true
            });
            // This handler runs on another thread than the readers of Lines, hence the lock. Null
            // Data marks the end of the output.
            _server.OutputDataReceived += (sender, e) => { lock (_lines) if (e.Data != null) _lines.Add(e.Data); };
            _server.BeginOutputReadLine();
            // The server prints this line only after listener.Start, so no request can come before
            // it is bound.
            Assert.True(WaitFor(() => Lines.Any(line => line.StartsWith("Listening"))), "The sign-in site did not start.");
        }

        /// <summary>
        /// What the server has printed so far.
        /// </summary>
        internal string[] Lines {
            get { lock (_lines) return _lines.ToArray(); }
        }

        internal static bool WaitFor(Func<bool> condition) {
            // This is up to 100 tries 100 ms apart, about 10 seconds. The condition is checked
            // once more after the last sleep.
            for (int tries = 0; tries < 100 && !condition(); tries++) Thread.Sleep(100);
            return condition();
        }

        public void Dispose() {
            // The server loops forever and never stops on its own.
            _server.Kill();
            _server.Dispose();
        }
    }

    /// <summary>
    /// The main job, through MainForm as Program.Main starts it once the licence check passes; the
    /// test stands for the desktop client at the named pipe.
    /// </summary>
    public class SignInTests : IClassFixture<SignInSite> {
        private readonly SignInSite _site;

        /// <summary>
        /// The site is shared by all tests of the class, but the registry is reset for each test
        /// and pointed back at the site.
        /// </summary>
        public SignInTests(SignInSite site) {
            _site = site;
            TestRegistry.Clear();
            PointAt(site.BaseUrl);
        }

        private static void PointAt(string fileTransferUrl) {
            TestRegistry.SetValue(TestRegistry.WebLicKey, "FFULFTURL", fileTransferUrl);
        }

        [Fact]
        public void SignInSendsTheCertificateThatTheSiteIssuedForTheUserAndIdentity() {
            KWSSsoAuthorizationMessage message = FormRun.Run();

            Assert.True(message.Success);
            Assert.Equal("SSO Login Successful!", message.Message);
            // This reads the tests' unchanged App.config, the same one the form used in this run.
            string issuedLine = string.Format("Certificate for user {0}, app {1}: ", SignInSite.User, ConfigurationManager.AppSettings["SsoIdentity"]);
            // The server's output arrives asynchronously, hence the wait. An exact match shows the
            // pipe carried the very certificate the site issued.
            Assert.True(SignInSite.WaitFor(() => _site.Lines.Contains(issuedLine + message.Certificate)), message.Certificate);
        }

        [Fact]
        public void FailuresAreReportedOnThePipe() {
            // A page without the desktop login title: the wait runs into the timeout.
            PointAt(_site.BaseUrl + "/idp");
            KWSSsoAuthorizationMessage message = FormRun.Run();
            Assert.False(message.Success);
            Assert.Equal("ERROR-TIMEOUT : There was a timeout or other problem.", message.Message);
            Assert.Equal("NONE", message.Certificate);

            // The user closes the form before any result.
            message = FormRun.Run(userCloses: true);
            Assert.False(message.Success);
            Assert.Equal("Form Closing", message.Message);

            // An empty identity in an otherwise unchanged configuration.
            message = FormRun.Run(setting: "SsoIdentity", value: "");
            Assert.False(message.Success);
            Assert.StartsWith("ERROR-MISSING_IDENTITY", message.Message);

            // No web license key: there is no sign-in page to open.
            TestRegistry.Clear();
            message = FormRun.Run();
            Assert.False(message.Success);
            Assert.StartsWith("ERROR-MISSING_URL", message.Message);
        }

        [Fact]
        public void DebugLogIsWrittenIntoAFolderItMakes() {
            string folder = Path.Combine(Path.GetTempPath(), "ksso-tests-log-" + Guid.NewGuid().ToString("N"));
            string logFile = Path.Combine(folder, "debug.log");
            FormRun.Run(setting: "DebugLogLocation", value: logFile);

            string log = File.ReadAllText(logFile);
            Assert.Contains("Authorize() : The timeout is set to 3 seconds.", log);
            // BaseUrl has no trailing slash, so the double slash comes from the form's own URL.
            // The server's TrimStart('/') accepts it, and app has to be the SsoIdentity the form
            // used.
            Assert.Contains("DocumentCompleted event: " + _site.BaseUrl + "//KExternalDesktopLogin.php?app=desktop-tests", log);
            Directory.Delete(folder, true);
        }
    }
}
