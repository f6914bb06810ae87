using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using KWSClasses;
using Xunit;

namespace KSsoAuthorizerUI.Tests {
    /// <summary>
    /// Runs MainForm as Program.Main does once the licence check passes, with the test as the
    /// desktop client at the named pipe. Each run has an AppDomain of its own: Mono's WinForms posts
    /// every await to the first UI thread of a domain, and Mono reads the configuration only once.
    /// </summary>
    public class FormRun : MarshalByRefObject {
        /// <summary>
        /// Returns the first message that the form sends to the pipe.
        /// </summary>
        /// <param name="userCloses">The user closes the form as soon as it shows.</param>
        /// <param name="setting">An appSetting to change from the tests' App.config, if any.</param>
        /// <param name="value">Its value for this run.</param>
        internal static KWSSsoAuthorizationMessage Run(bool userCloses = false, string setting = null, string value = null) {
            string config = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            if (setting != null) {
                XDocument settings = XDocument.Load(config);
                settings.Descendants("add").Single(add => (string)add.Attribute("key") == setting).SetAttributeValue("value", value);
                config = Path.Combine(Path.GetTempPath(), "ksso-tests-" + Guid.NewGuid().ToString("N") + ".config");
                settings.Save(config);
            }
            AppDomain domain = AppDomain.CreateDomain("MainForm", null, new AppDomainSetup {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config
            });
            try {
                FormRun run = (FormRun)domain.CreateInstanceAndUnwrap(typeof(FormRun).Assembly.FullName, typeof(FormRun).FullName);
                return run.RunHere(userCloses);
            } finally {
                AppDomain.Unload(domain);
                if (setting != null) File.Delete(config);
            }
        }

        /// <summary>
        /// In the run's own domain: the form on a UI thread of its own, the pipe on this one.
        /// </summary>
        public KWSSsoAuthorizationMessage RunHere(bool userCloses) {
            string pipeName = "ksso-tests-" + Guid.NewGuid().ToString("N");
            using (NamedPipeServerStream client = new NamedPipeServerStream(pipeName, PipeDirection.InOut)) {
                MainForm form = null;
                Thread ui = new Thread(() => {
                    form = new MainForm(pipeName);
                    if (userCloses) form.Shown += (sender, e) => form.Close();
                    Application.Run(form);
                });
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                try {
                    Assert.True(client.WaitForConnectionAsync().Wait(TimeSpan.FromSeconds(30)), "No message on the pipe.");
                    return (KWSSsoAuthorizationMessage)new BinaryFormatter().Deserialize(client);
                } finally {
                    // The form is loaded by the time it sends; unless the user closed it, the client does.
                    if (!userCloses) form.Invoke((Action)form.Close);
                    ui.Join();
                }
            }
        }
    }
}
