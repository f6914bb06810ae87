using System;
using System.Windows.Forms;

namespace KSsoAuthorizerUI {
    static class Program {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args) {
            string pipeName = string.Empty;
            // Only a single argument is taken as the pipe name; zero or several arguments leave it
            // empty and fail verification.
            if (args.Length == 1) {
                pipeName = args[0];
            }


            // Runs before any form is created, so an unverified install or an empty pipe name
            // shows a message box and exits without contacting the pipe.
            if (!VerifyAllowedToRun(pipeName)) return;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm(pipeName));
        }
        /// <summary>
        /// Verify that this program should proceed. 
        /// Prompt the user with helpful error messages if it should not run.
        /// </summary>
        /// <param name="pipeName">The name of the pipe to use to communicate back to the desktop client running this SSO application.</param>
        /// <returns>True - if the program can run, false otherwise</returns>
        static bool VerifyAllowedToRun(string pipeName) {
            bool retVal = true;
            string errorMessage = string.Empty;
            string errorMessageTitle = "Error";
            //
            // First, and foremost - check to see if you can even have this authorized.
            //
            if (!MainForm.VerifyK3000Installation()) {
                errorMessage = "An installation of Welnemex 3000 Web License Edition is required for this application.";
                errorMessageTitle = "No Welnemex 3000 installation found.";
            } else if (!MainForm.VerifyK3SsoAuthorizerAllowed()) {
                //
                // Is this application authorized to run?
                //
                errorMessage = "This application is not authorized to continue.";
            } else if (string.IsNullOrEmpty(pipeName)) {
                //
                // Is the call from the desktop client application?
                //
                errorMessage = "An invalid invocation of this application has occured.";
            }
            // Any set error message means refusal, so each branch must assign a non-empty message.
            if (!string.IsNullOrEmpty(errorMessage)) {
                MessageBox.Show(errorMessage, errorMessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                retVal = false;
            }
            return retVal;
        }


    }
}
