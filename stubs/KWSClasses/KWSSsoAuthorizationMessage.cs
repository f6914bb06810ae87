// Stand-in for the desktop client's shared assembly KWSClasses, which can't be had here.
// It holds only the members that MainForm.SendMessage sets; the desktop client (or a test acting
// as it) deserializes the message with this same assembly.
using System;

namespace KWSClasses {
    /// <summary>
    /// The result of an SSO authorization, written to the desktop client's named pipe.
    /// </summary>
    [Serializable]
    public class KWSSsoAuthorizationMessage {
        /// <summary>
        /// True when a user was authorized.
        /// </summary>
        public bool Success { get; set; }
        /// <summary>
        /// A success text, or an error code and reason.
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// The user's certificate from the desktop login page, or "NONE".
        /// </summary>
        public string Certificate { get; set; }
    }
}
