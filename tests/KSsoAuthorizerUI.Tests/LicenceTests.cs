using Xunit;

namespace KSsoAuthorizerUI.Tests {
    /// <summary>
    /// The licence gate that Program.Main runs before any form: no key or value written here lets
    /// it pass.
    /// </summary>
    public class LicenceTests {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test starts with no keys at all.
        /// </summary>
        public LicenceTests() {
            TestRegistry.Clear();
        }

        [Fact]
        public void WithNoKeysTheProgramIsNotApproved() {
            Assert.False(MainForm.VerifyK3SsoAuthorizerAllowed());
        }

        [Fact]
        public void InstallationCheckFailsOnAnEditionOtherThanWebOrAWebLicWithoutClientType() {
            TestRegistry.SetValue(TestRegistry.InstalledKey, "Edition", "standard");
            Assert.False(MainForm.VerifyK3000Installation());

            TestRegistry.Clear();
            TestRegistry.SetValue(TestRegistry.InstalledKey, "Edition", "Web");
            // The edition is Web and the URL is set, but WebLic has no ClientType.
            TestRegistry.SetValue(TestRegistry.WebLicKey, "FFULFTURL", "http://127.0.0.1:1");
            Assert.False(MainForm.VerifyK3000Installation());
        }

        [Fact]
        public void WebLicWithoutUseKSsoAuthorizerOrWithItZeroIsNotApproved() {
            TestRegistry.SetValue(TestRegistry.WebLicKey, "ClientType", "web");
            Assert.False(MainForm.VerifyK3SsoAuthorizerAllowed());

            // An int is written as a DWORD value.
            TestRegistry.SetValue(TestRegistry.WebLicKey, "UseKSsoAuthorizer", 0);
            Assert.False(MainForm.VerifyK3SsoAuthorizerAllowed());
        }
    }
}
