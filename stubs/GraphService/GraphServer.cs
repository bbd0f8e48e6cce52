// STAND-IN for Microsoft Graph and its sign-in (the Microsoft identity platform), which cannot be
// reached from here. On 127.0.0.1: POST /{tenant}/oauth2/v2.0/token issues a client-credentials
// token for an app of that tenant in graph-data.xml; POST /v1.0/users/{mailbox}/sendMail checks the
// bearer token and the tenant's mailbox, and writes the message as a JSON file into the outbox
// folder, where a test or a person can read it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml.Linq;

namespace Pegasus.Stubs.Graph
{
    /// <summary>
    /// Requests are answered one at a time on a background thread. Answer routes each request on
    /// its four path segments and writes the reply as JSON. Each issued token maps to its tenant
    /// element, so SendMail can reach only that tenant's mailboxes.
    /// </summary>
    public class GraphServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly XElement data;
        readonly string outbox;
        readonly Dictionary<string, XElement> tokens = new Dictionary<string, XElement>();
        readonly JavaScriptSerializer json = new JavaScriptSerializer();

        public GraphServer(string prefix, string dataFile, string outbox)
        {
            data = XElement.Load(dataFile);
            this.outbox = outbox;
            Directory.CreateDirectory(outbox);
            listener.Prefixes.Add(prefix);
        }

        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8090/";
            var outbox = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "graph-outbox");
            using (var server = new GraphServer(prefix, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "graph-data.xml"), outbox))
            {
                server.Start();
                Console.WriteLine("Graph stand-in listening on " + prefix + ", messages in " + outbox);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try { Answer(listener.GetContext()); }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        void Answer(HttpListenerContext ctx)
        {
            string body;
            using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            var path = ctx.Request.Url.AbsolutePath.Trim('/').Split('/');
            int status;
            object reply;
            if (path.Length == 4 && path[1] == "oauth2" && path[3] == "token")
                status = Token(path[0], HttpUtility.ParseQueryString(body), out reply);
            else if (path.Length == 4 && path[0] == "v1.0" && path[1] == "users" && path[3] == "sendMail")
                status = SendMail(Uri.UnescapeDataString(path[2]), ctx.Request.Headers["Authorization"], body, out reply);
            else
                status = Error(404, "ResourceNotFound", "Unknown resource " + ctx.Request.Url.AbsolutePath, out reply);

            ctx.Response.StatusCode = status;
            if (reply != null)
            {
                var bytes = Encoding.UTF8.GetBytes(json.Serialize(reply));
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            ctx.Response.Close();
        }

        int Token(string tenantId, System.Collections.Specialized.NameValueCollection form, out object reply)
        {
            var tenant = data.Elements("Tenant").FirstOrDefault(t => (string)t.Attribute("id") == tenantId);
            if (tenant == null)
            {
                reply = new { error = "invalid_request", error_description = "Tenant '" + tenantId + "' not found." };
                return 400;
            }
            var app = tenant.Elements("App").FirstOrDefault(a => (string)a.Attribute("id") == form["client_id"]);
            if (app == null || (string)app.Attribute("secret") != form["client_secret"] || form["grant_type"] != "client_credentials")
            {
                reply = new { error = "invalid_client", error_description = app == null ? "Application '" + form["client_id"] + "' was not found in the tenant." : "Invalid client secret provided." };
                return 401;
            }
            var token = Guid.NewGuid().ToString("N");
            lock (tokens)
                tokens[token] = tenant;
            // expires_in is only reported: this token is accepted until the process ends, unlike
            // identity-platform tokens, which Graph rejects once they expire. No app permission is
            // checked before sending.
            reply = new { token_type = "Bearer", expires_in = 3599, access_token = token };
            return 200;
        }

        int SendMail(string mailbox, string authorization, string body, out object reply)
        {
            XElement tenant = null;
            lock (tokens)
                if (authorization == null || !authorization.StartsWith("Bearer ") || !tokens.TryGetValue(authorization.Substring(7), out tenant))
                    return Error(401, "InvalidAuthenticationToken", "Access token is empty or invalid.", out reply);
            if (!tenant.Elements("Mailbox").Any(m => string.Equals((string)m.Attribute("address"), mailbox, StringComparison.OrdinalIgnoreCase)))
                return Error(404, "ErrorInvalidUser", "The requested user '" + mailbox + "' is invalid.", out reply);
            var message = json.Deserialize<Dictionary<string, object>>(body);
            if (!message.ContainsKey("message"))
                return Error(400, "ErrorInvalidRequest", "The message is missing.", out reply);
            message["sender"] = mailbox;
            File.WriteAllText(Path.Combine(outbox, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".json"), json.Serialize(message));
            reply = null;
            return 202;
        }

        static int Error(int status, string code, string message, out object reply)
        {
            reply = new { error = new { code = code, message = message } };
            return status;
        }
    }
}
