// Stand-in for the sign-in web site (the file-transfer server with its identity provider), which
// this machine lacks. It stands for a user who has already signed in at the identity provider:
// GET .../KExternalDesktopLogin.php?app=ID answers the desktop login page with a certificate that
// it issues for that user and that app; any other path answers a 404 page.
// Start: FileTransferServer.exe PORT USER   (bound to 127.0.0.1:PORT)
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace FileTransferServer {
    static class Program {
        /// <summary>
        /// Serves requests until the process is stopped.
        /// </summary>
        static void Main(string[] args) {
            if (args.Length != 2) {
                Console.Error.WriteLine("Usage: FileTransferServer.exe PORT USER");
                Environment.Exit(2);
            }
            string user = args[1];
            // Signs the certificates of this run; a new key at every start.
            HMACSHA256 signer = new HMACSHA256(Guid.NewGuid().ToByteArray());
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", args[0]));
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:{0}/ for user {1}", args[0], user);
            while (true) {
                HttpListenerContext context = listener.GetContext();
                HttpListenerRequest request = context.Request;
                Console.WriteLine("{0} {1}", request.HttpMethod, request.RawUrl);
                string page;
                // The desktop client's URL has a double slash before the file name.
                if (request.Url.AbsolutePath.TrimStart('/') == "KExternalDesktopLogin.php" && request.QueryString["app"] != null) {
                    string app = request.QueryString["app"];
                    string issued = string.Format("{0}|{1}|{2:o}", user, app, DateTime.UtcNow);
                    string signature = Convert.ToBase64String(signer.ComputeHash(Encoding.UTF8.GetBytes(issued)));
                    string certificate = Convert.ToBase64String(Encoding.UTF8.GetBytes(issued + "|" + signature));
                    Console.WriteLine("Certificate for user {0}, app {1}: {2}", user, app, certificate);
                    page = "<html><head><title>Welnemex 3000 Desktop Login</title></head><body>Signed in as "
                        + WebUtility.HtmlEncode(user) + "<form><input type=\"hidden\" name=\"certificate\" value=\""
                        + certificate + "\"></form></body></html>";
                } else {
                    context.Response.StatusCode = 404;
                    page = "<html><head><title>Not Found</title></head><body>No such page.</body></html>";
                }
                byte[] body = Encoding.UTF8.GetBytes(page);
                context.Response.ContentType = "text/html; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
