/*
 * Serves SOAP calls through HttpListener on a free loopback port. The constructor starts a
 * background loop that parses each request envelope. The loop records the method element and the
 * header's user token under the method name, then replies with a body built by Answer. Sign-in,
 * access level, update id and download status follow fixed rules the tests can predict, and
 * Dispose closes the listener, which ends the loop.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace FW_Upgrade_Tool.Tests
{
    /// <summary>
    /// A printer's SOAP services on 127.0.0.1 for the tests: "admin" with password "secret" signs
    /// in as administrator, any other known user as a plain user. It records each call's body and
    /// the user token in its header.
    /// </summary>
    internal sealed class SoapPeer : IDisposable
    {
        /// <summary>
        /// Login tokens are this value, a hyphen and the user id, e.g. token-42-admin.
        /// </summary>
        public const string Token = "token-42";
        private readonly HttpListener listener = new HttpListener();

        public SoapPeer()
        {
            // Port 0 lets the system pick a free port, which is released so HttpListener can
            // register its prefix on it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            listener.Start();
            // Not awaited; the loop runs until the listener is closed.
            Task.Run(Serve);
        }

        public int Port { get; }

        /// <summary>The calls by method name: the method element and the header's user token.</summary>
        public ConcurrentDictionary<string, (XElement Call, string Token)> Calls { get; } = new ConcurrentDictionary<string, (XElement, string)>();

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // Once Dispose closes the listener, GetContextAsync throws and the loop returns.
                try { context = await listener.GetContextAsync(); } catch (Exception) { return; }
                XElement envelope;
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    envelope = XElement.Parse(reader.ReadToEnd());
                }
                // The method element is the first child of the SOAP Body, e.g. login_system.
                XElement call = envelope.Descendants().First(e => e.Name.LocalName == "Body").Elements().First();
                // Only a usertoken directly under Header counts; a call without one records null.
                string token = envelope.Descendants().FirstOrDefault(e => e.Name.LocalName == "usertoken" && e.Parent.Name.LocalName == "Header")?.Value;
                // A later call to the same method replaces the earlier record.
                Calls[call.Name.LocalName] = (call, token);
                string body = Answer(call.Name.LocalName, call);
                // The reply element is the method name plus Response, in the call's namespace and
                // bound to prefix r, so the r: elements from Answer share that namespace.
                byte[] response = Encoding.UTF8.GetBytes(
                    $"<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><r:{call.Name.LocalName}Response xmlns:r=\"{call.Name.NamespaceName}\">{body}</r:{call.Name.LocalName}Response></soap:Body></soap:Envelope>");
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(response, 0, response.Length);
                context.Response.Close();
            }
        }

        private static string Answer(string method, XElement call)
        {
            // Finds the first descendant with this local name at any depth, or null.
            string Value(string name) => call.Descendants().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
            switch (method)
            {
                case "get_authentication_status":
                    // The tests expect the communicator to turn this DIGEST status into
                    // AUTHENTICATION_TYPE_DIGEST in its login_system call.
                    return "<r:result>RESULT_CODE_TYPE_OK</r:result><r:authentication_method>AUTHENTICATION_STATUS_TYPE_DIGEST</r:authentication_method>";
                case "login_system":
                    // The stand-in's password encoding is Base64 of "user:password".
                    string credentials = Encoding.UTF8.GetString(Convert.FromBase64String(Value("password")));
                    // Only the password secret signs in, whatever the user id: admin:secret
                    // passes, admin:wrong does not.
                    bool known = credentials == Value("userid") + ":secret";
                    return known ? $"<r:result>RESULT_CODE_TYPE_OK</r:result><r:usertoken><r:token>{Token}-{Value("userid")}</r:token></r:usertoken>"
                                 : "<r:result>RESULT_CODE_TYPE_ERROR</r:result>";
                case "get_user_information":
                    // Only the admin token gets administrator level, so user:secret signs in but
                    // ranks as a plain user.
                    string level = Value("token") == Token + "-admin" ? "ACCESS_LEVEL_TYPE_ADMIN" : "ACCESS_LEVEL_TYPE_USER";
                    return $"<r:result>RESULT_CODE_TYPE_OK</r:result><r:user_information><r:access_level>{level}</r:access_level></r:user_information>";
                case "start_firmware_update":
                    return "<r:result>RESULT_CODE_TYPE_OK</r:result><r:id>17</r:id>";
                case "get_download_status":
                    // Only id 17, the one start_firmware_update hands out, is READY.
                    return Value("id") == "17" ? "<r:result>RESULT_CODE_TYPE_OK</r:result><r:status>STATUS_TYPE_READY</r:status>"
                                               : "<r:result>RESULT_CODE_TYPE_ERROR</r:result>";
                default:
                    // Any other method simply succeeds.
                    return "<r:result>RESULT_CODE_TYPE_OK</r:result>";
            }
        }

        public void Dispose()
        {
            // Closing ends Serve and makes later requests to this port fail.
            listener.Close();
        }
    }
}
