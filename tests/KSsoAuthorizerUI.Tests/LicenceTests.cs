using Microsoft.Win32;
using Xunit;

namespace KSsoAuthorizerUI.Tests {
    /// <summary>
    /// The licence gate that Program.Main runs before any form: no key or value written here lets
    /// it pass.
    /// </summary>
    public class LicenceTests {
        public LicenceTests() {
            TestRegistry.Clear();
        }

        [Fact]
        public void WithNoKeysTheProgramIsNotApproved() {
            Assert.False(MainForm.VerifyK3SsoAuthorizerAllowed());
        }

        [Fact]
        public void InstallationCheckFailsOnAnEditionOtherThanWebOrAWebLicWithoutClientType() {
            using (RegistryKey installed = Registry.LocalMachine.CreateSubKey(TestRegistry.InstalledKey)) {
                installed.SetValue("Edition", "standard");
            }
            Assert.False(MainForm.VerifyK3000Installation());

            TestRegistry.Clear();
            using (RegistryKey installed = Registry.LocalMachine.CreateSubKey(TestRegistry.InstalledKey)) {
                installed.SetValue("Edition", "Web");
            }
            using (RegistryKey webLic = Registry.LocalMachine.CreateSubKey(TestRegistry.WebLicKey)) {
                webLic.SetValue("FFULFTURL", "http://127.0.0.1:1");
            }
            Assert.False(MainForm.VerifyK3000Installation());
        }

        [Fact]
        public void WebLicWithoutUseKSsoAuthorizerOrWithItZeroIsNotApproved() {
            using (RegistryKey webLic = Registry.LocalMachine.CreateSubKey(TestRegistry.WebLicKey)) {
                webLic.SetValue("ClientType", "web");
            }
            Assert.False(MainForm.VerifyK3SsoAuthorizerAllowed());

            using (RegistryKey webLic = Registry.LocalMachine.CreateSubKey(TestRegistry.WebLicKey)) {
                webLic.SetValue("UseKSsoAuthorizer", 0);
            }
            Assert.False(MainForm.VerifyK3SsoAuthorizerAllowed());
        }
    }
}
