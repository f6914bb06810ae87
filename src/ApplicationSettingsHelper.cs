using System;
using System.Configuration;
using System.Linq;

namespace KSsoAuthorizerUI {
    /// <summary>
    /// Provides a set of helpers for settings.
    /// </summary>
    public static class ApplicationSettingsHelper {
        /// <summary>
        /// A helper to retrieve and cast a named setting from the application settings section.
        /// </summary>
        /// <typeparam name="TReturnType">The type used for the casting and return value.</typeparam>
        /// <param name="name">The name of the value to be retrieved from the appSettings section of the app.config file.</param>
        /// <param name="required">The value is required to have a retrieved value (along with possible use of the default).</param>
        /// <param name="defaultValue">The value to be returned if the setting is not found.</param>
        /// <returns>The configured setting value or the default if it does not exist.</returns>
        private static TReturnType LoadAppSetting<TReturnType>(string name, bool required, TReturnType defaultValue)
        {
            // The key test runs first so that a missing optional setting returns the default
            // rather than letting AppSettingsReader throw for an absent key.
            if (!ConfigurationManager.AppSettings.AllKeys.Contains(name)) {
                if (required) {
                    //
                    // since the setting does not exist, and is required, we throw an exception
                    //
                    throw new ConfigurationErrorsException(string.Format("Required setting missing: {0}", name));
                } else {
                    // A missing optional setting never reaches the cast, so the default's type
                    // must already be TReturnType.
                    return defaultValue;
                }
            }

            AppSettingsReader appSettingsReader = new AppSettingsReader();
            // AppSettingsReader converts the stored text to the requested type; a value that does
            // not parse, such as "abc" for an int, throws here instead of falling back to the
            // default.
            return (TReturnType)appSettingsReader.GetValue(name, typeof(TReturnType));
        }

        /// <summary>
        /// The optional location of the debug log file.
        /// </summary>
        public static string DebugLogLocation {
            get { return LoadAppSetting<string>("DebugLogLocation", false, string.Empty); }
        }
        /// <summary>
        /// The number of seconds to wait for a response to the authorization SSO request before timing out.
        /// </summary>
        public static int TimeoutSeconds {
            // The setting is read in seconds; SsoAuthorizer multiplies it by 1000 for the timer,
            // so 180 gives 180000 ms.
            get { return LoadAppSetting<int>("TimeoutSeconds", false, 180); }
        }
        /// <summary>
        /// The number of milliseconds to try and make the pipe connection, to ensure that the 
        /// listening thread is properly established.
        /// </summary>
        public static int ConnectionSemaphoreMs {
            get { return LoadAppSetting<int>("ConnectionSemaphoreMs", false, 10); }
        }
        /// <summary>
        /// The identity/URL of the external federated SSO Identity Provider (IdP).
        /// </summary>
        public static string SsoIdentity {
            // Required, so a missing key throws ConfigurationErrorsException; a key present with
            // an empty value still returns empty, which BuildSsoUrl reports over the pipe.
            get { return LoadAppSetting<string>("SsoIdentity", true, string.Empty); }
        }
    }
}
