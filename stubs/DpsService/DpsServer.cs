// STAND-IN for HMRC's PAYE Data Provisioning Service (DPS), which cannot be reached from here.
// A small SOAP service on 127.0.0.1: the authentication service issues a token for the
// credentials in its data file (dps-data.xml); the data service checks the token, converts a
// date to an index, and answers query and retrieve from the coding notices in the data file.
// A notice's index is its position among the notices of the file, counting from 1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Pegasus.Stubs.Dps
{
    /// <summary>
    /// Serves one request at a time on a background thread. Answer reads the SOAP envelope, sends
    /// any path containing dpsauthentication to RequestToken and everything else to DataService,
    /// then wraps the result, or a DpsException as a SOAP Fault with status 500, in a new envelope.
    /// Tokens live only in memory, are shared under a lock and are never removed, so each one stays
    /// valid until the process ends.
    /// </summary>
    public class DpsServer : IDisposable
    {
        static readonly XNamespace Soap = "http://www.w3.org/2003/05/soap-envelope";
        static readonly XNamespace Auth = "http://dpsauthentication.ws.dps.hmrc.gov.uk";
        static readonly XNamespace Data = "http://dps.ws.dps.hmrc.gov.uk";
        static readonly XNamespace Wrapper = "http://www.govtalk.gov.uk/taxation/DPSwrapper/1";

        readonly HttpListener listener = new HttpListener();
        readonly XElement data;
        readonly Dictionary<string, string> tokens = new Dictionary<string, string>();

        public DpsServer(string prefix, string dataFile)
        {
            data = XElement.Load(dataFile);
            listener.Prefixes.Add(prefix);
        }

        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8089/";
            var dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dps-data.xml");
            using (var server = new DpsServer(prefix, dataFile))
            {
                server.Start();
                Console.WriteLine("DPS stand-in listening on " + prefix);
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
            XElement reply;
            try
            {
                XDocument request;
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    request = XDocument.Parse(reader.ReadToEnd());
                var operation = request.Root.Element(Soap + "Body").Elements().First();
                reply = ctx.Request.Url.AbsolutePath.Contains("dpsauthentication")
                    ? RequestToken(operation)
                    : DataService(request, operation);
                ctx.Response.StatusCode = 200;
            }
            catch (DpsException ex)
            {
                reply = new XElement(Soap + "Fault", new XElement(Soap + "Detail",
                    new XElement(Wrapper + "DPSerror", new XAttribute(XNamespace.Xmlns + "dps", Wrapper),
                        new XAttribute("category", ex.Category), new XAttribute("errorCode", ex.ErrorCode),
                        new XAttribute("description", ex.Message))));
                ctx.Response.StatusCode = 500;
            }
            var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", reply));
            var bytes = Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
            ctx.Response.ContentType = "application/soap+xml; charset=utf-8";
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        static string Value(XElement operation, string name)
        {
            return operation.Descendants().FirstOrDefault(e => e.Name.LocalName == name)?.Value ?? string.Empty;
        }

        XElement RequestToken(XElement operation)
        {
            var user = Value(operation, "username");
            var known = data.Elements("User").Any(u => (string)u.Attribute("name") == user && (string)u.Attribute("password") == Value(operation, "password"));
            if (!known)
                throw new DpsException("Authentication", "DPS_ERR_INVALID_CREDENTIALS", "The credentials supplied are not valid");
            var token = Guid.NewGuid().ToString("N");
            lock (tokens)
                tokens[token] = user;
            return new XElement(Auth + "DPSrequestTokenResponse", new XAttribute(XNamespace.Xmlns + "ns", Auth),
                new XElement(Auth + "return", "<![CDATA[" + token + "]]>"));
        }

        XElement DataService(XDocument request, XElement operation)
        {
            var token = request.Descendants(Data + "DPSauthToken").FirstOrDefault()?.Value ?? string.Empty;
            lock (tokens)
                if (!tokens.ContainsKey(token))
                    throw new DpsException("Authentication", "DPS_ERR_INVALID_TOKEN", "The token supplied is not valid");

            // The entity's notices of the data type ("P6" takes P6 and P6B), with their indexes.
            var entity = Value(operation, "entity");
            var dataType = Value(operation, "dataType");
            var notices = data.Elements().Where(e => e.Name.LocalName.StartsWith("CodingNotice"))
                .Select((e, i) => new { Index = i + 1, Notice = e })
                .Where(n => ((string)n.Notice.Attribute("FormType") ?? string.Empty).StartsWith(dataType)
                            && n.Notice.Elements().Any(c => c.Name.LocalName == "EmployerRef" && c.Value == entity))
                .ToList();

            object content;
            switch (operation.Name.LocalName)
            {
                case "DPSdate2index":
                    // The index after which the notices issued on or after the date start.
                    var date = DateTime.Parse(Value(operation, "date"));
                    content = notices.Where(n => (DateTime)n.Notice.Attribute("IssueDate") < date)
                        .Select(n => n.Index).DefaultIfEmpty(0).Max().ToString();
                    break;

                case "DPSquery":
                    var got = int.Parse(Value(operation, "got"));
                    content = notices.Count(n => n.Index > got).ToString();
                    break;

                case "DPSretrieve":
                    got = int.Parse(Value(operation, "got"));
                    var nItems = int.Parse(Value(operation, "nItems"));
                    var newer = notices.Where(n => n.Index > got).ToList();
                    var taken = nItems > 0 ? newer.Take(nItems).ToList() : newer;
                    content = new XElement(Wrapper + "DPSdata",
                        new XElement(Wrapper + "DPSheader",
                            new XElement(Wrapper + "MoreData", taken.Count < newer.Count ? "true" : "false"),
                            new XElement(Wrapper + "HighWaterMark", taken.Count > 0 ? taken.Last().Index : got),
                            new XElement(Wrapper + "NItemsReturned", taken.Count),
                            new XElement(Wrapper + "Timestamp", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"))),
                        taken.Select(n => n.Notice));
                    break;

                default:
                    throw new DpsException("Authorisation", "DPS_ERR_UNAUTHORISED_SERVICE", "Unknown operation " + operation.Name.LocalName);
            }
            var name = operation.Name.LocalName;
            return new XElement(Data + (name + "Response"), new XAttribute(XNamespace.Xmlns + "n1", Data),
                new XElement(Data + (name + "Result"), content));
        }

        class DpsException : Exception
        {
            public string Category { get; }
            public string ErrorCode { get; }

            public DpsException(string category, string errorCode, string description) : base(description)
            {
                Category = category;
                ErrorCode = errorCode;
            }
        }
    }
}
