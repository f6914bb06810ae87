using System;
using System.IO;
using Microsoft.Win32;

namespace KSsoAuthorizerUI.Tests {
    /// <summary>
    /// Moves Mono's file registry into a folder of the tests' own, before the first key is read,
    /// and has Mono's WebBrowser load the stand-in engine.
    /// </summary>
    static class TestRegistry {
        internal const string InstalledKey = @"SOFTWARE\DALNELIO\Welnemex 3000";
        internal const string WebLicKey = InstalledKey + @"\WebLic";

        static TestRegistry() {
            string folder = Path.Combine(Path.GetTempPath(), "ksso-tests-registry-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", folder);
            Environment.SetEnvironmentVariable("MONO_BROWSER_ENGINE", "webkit");
        }

        /// <summary>
        /// Removes every key that the program reads.
        /// </summary>
        internal static void Clear() {
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\DALNELIO", false);
        }

        /// <summary>
        /// Writes one value, making its key where it is missing.
        /// </summary>
        internal static void SetValue(string key, string name, object value) {
            using (RegistryKey opened = Registry.LocalMachine.CreateSubKey(key)) {
                opened.SetValue(name, value);
            }
        }
    }
}
