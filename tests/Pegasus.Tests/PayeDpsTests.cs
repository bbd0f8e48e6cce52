/*
 * Tests the PayeDps client against a local DPS server loaded from dps-data.xml. DpsFixture starts
 * that server once per test class on a free port and exposes its root URL. Each test instance sets
 * that URL as the EndpointRoot override on a fresh ApiControl. The test class itself serves as the
 * host's token storage and logger, keeping tokens in a dictionary and log lines in a list; because
 * xUnit builds a new instance for every test, overrides, tokens and log start empty each time.
 * Sign-ins are counted from the log, and results are checked as CSV rows split from the result
 * message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Pegasus.HMRCXml;
using Pegasus.HMRCXmlInterfaces;
using Pegasus.Stubs.Dps;
using Xunit;

namespace Pegasus.Tests
{
    public class DpsFixture : IDisposable
    {
        public string Root { get; }
        readonly DpsServer server;

        public DpsFixture()
        {
            Root = $"http://127.0.0.1:{FreePort()}/";
            // The data file is read from the test assembly's directory, and the server listens on
            // Root until Dispose.
            server = new DpsServer(Root, Path.Combine(Path.GetDirectoryName(typeof(DpsFixture).Assembly.Location), "dps-data.xml"));
            server.Start();
        }

        static readonly HashSet<int> given = new HashSet<int>();

        /// <summary>A free port on 127.0.0.1, never the same one twice in a run.</summary>
        public static int FreePort()
        {
            // The lock makes concurrent callers take turns, because the HashSet is static, shared
            // and not thread-safe.
            lock (given)
            {
                while (true)
                {
                    // Binding to port 0 lets the operating system choose an unused port, which is
                    // read back and released at once.
                    var probe = new TcpListener(IPAddress.Loopback, 0);
                    probe.Start();
                    var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                    probe.Stop();
                    // A port already handed out in this run is skipped, and the loop probes again.
                    if (given.Add(port))
                        return port;
                }
            }
        }

        public void Dispose() => server.Dispose();
    }

    public class PayeDpsTests : IClassFixture<DpsFixture>, IHostStorage, IHostLogging
    {
        const string User = "PEGTEST01", Password = "testing123", EmpRef = "123/AB456";
        /// <summary>
        /// Holds the tokens PayeDps stores through IHostStorage, keyed by identity, which the tests
        /// expect to be the user name.
        /// </summary>
        readonly Dictionary<string, PersistableToken> tokens = new Dictionary<string, PersistableToken>();
        readonly List<string> log = new List<string>();
        readonly ApiControl control = new ApiControl();
        readonly PayeDps dps;

        public PayeDpsTests(DpsFixture fixture)
        {
            control.SetOverride("EndpointRoot", fixture.Root);
            dps = new PayeDps(this, this, control);
        }

        /// <summary>
        /// Gives null for an unknown identity rather than throwing.
        /// </summary>
        PersistableToken IHostStorage.GetToken(string identity) => tokens.TryGetValue(identity, out var t) ? t : null;
        void IHostStorage.SaveToken(PersistableToken token) => tokens[token.Identity] = token;
        void IHostStorage.DeleteToken(string identity) => tokens.Remove(identity);
        /// <summary>
        /// Both log methods store "action: message"; LogError drops the detail.
        /// </summary>
        void IHostLogging.LogInfo(string action, string message) => log.Add(action + ": " + message);
        void IHostLogging.LogError(string action, string message, string detail) => log.Add(action + ": " + message);

        /// <summary>
        /// Counts lines whose action is "Token" and whose message starts with "Requesting", one per
        /// sign-in request.
        /// </summary>
        int SignIns => log.Count(l => l.StartsWith("Token: Requesting"));

        /// <summary>
        /// Splits the message on the platform newline and drops empty entries, so a trailing
        /// newline adds no row.
        /// </summary>
        static string[] Rows(IResult result) => result.Message.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

        [Fact]
        public void RetrieveGivesHeaderAndOneRowPerNotice()
        {
            var result = dps.DpsRetrieve(User, Password, EmpRef, "P6", "0", null);

            Assert.True(result.Success, result.Message);
            var rows = Rows(result);
            // The header's first fields are the more-data flag, the high-water mark and the number
            // of items, here false, 5 and 3, followed by one row per notice.
            Assert.Equal(new[] { "Header", "false", "5", "3" }, rows[0].Split(',').Take(4));
            Assert.Equal(new[] { "P6", "P6B", "P6" }, rows.Skip(1).Select(r => r.Split(',')[0]));
            // A field containing a comma is quoted, and absent fields stay empty between commas.
            Assert.Equal("P6B,2026,2,2026-05-11,2026-05-11,123/AB456,Mrs,Mary,\"Jones, Price\",CD654321A,W002,,UK,BR,GBP,10400.00,GBP,2080.00", rows[2]);
        }

        [Fact]
        public void RetrieveFromDateAndMaxItemsLimitTheRows()
        {
            // The override lives on this instance's ApiControl, so it doesn't carry into other
            // tests.
            control.SetOverride("MaxItems", "1");
            var result = dps.DpsRetrieve(User, Password, EmpRef, "P6", null, "2026-04-01");

            var rows = Rows(result);
            Assert.Equal(2, rows.Length);
            // With only one item allowed, the header flags more data, with high-water mark 2 and
            // one item returned.
            Assert.StartsWith("Header,true,2,1,", rows[0]);
            Assert.Contains(",Mary,", rows[1]);
        }

        [Fact]
        public void QueryCountsTheNoticesAfterTheIndex()
        {
            // From index 1 there are two notices left; the second call counts from a date instead
            // of an index.
            Assert.Equal("2", dps.DpsQuery(User, Password, EmpRef, "P6", "1", null).Message);
            Assert.Equal("1", dps.DpsQuery(User, Password, EmpRef, "P9", null, "2026-01-01").Message);
        }

        [Fact]
        public void TokenIsReusedUntilDeletedOrThePasswordChanges()
        {
            // Two queries with the same credentials sign in once, and the stored token's
            // GGPassword doesn't contain the plain password.
            dps.DpsQuery(User, Password, EmpRef, "P6", "0", null);
            dps.DpsQuery(User, Password, EmpRef, "P6", "0", null);
            Assert.Equal(1, SignIns);
            Assert.DoesNotContain(Password, tokens[User].GGPassword);

            // Deleting the token forces the next query to sign in again.
            var deleted = dps.DeleteToken(User);
            Assert.True(deleted.Success);
            Assert.Equal(ResponseType.OK, deleted.ResponseType);
            dps.DpsQuery(User, Password, EmpRef, "P6", "0", null);
            Assert.Equal(2, SignIns);

            // A changed password signs in again, is refused with 401 and leaves no token stored
            // for the user.
            var refused = dps.DpsQuery(User, "changed", EmpRef, "P6", "0", null);
            Assert.Equal(3, SignIns);
            Assert.False(tokens.ContainsKey(User));
            Assert.Equal(ResponseType.AuthenticationProblem, refused.ResponseType);
            Assert.Equal((int)HttpStatusCode.Unauthorized, refused.ResponseCode);
        }

        [Fact]
        public void RefusedSignInIsAnAuthenticationProblem()
        {
            var result = dps.DpsRetrieve(User, "wrong", EmpRef, "P6", "0", null);

            Assert.False(result.Success);
            Assert.Equal(ResponseType.AuthenticationProblem, result.ResponseType);
            Assert.Equal("The credentials supplied are not valid", result.Message);
        }

        [Theory]
        [InlineData(null, null)]
        [InlineData("0", "2026-01-01")]
        public void NeitherOrBothOfIndexAndDateIsAClientProblem(string fromIndex, string fromDate)
        {
            // Both calls are rejected before any sign-in, as the zero count shows.
            Assert.Equal(ResponseType.ClientProblem, dps.DpsRetrieve(User, Password, EmpRef, "P6", fromIndex, fromDate).ResponseType);
            Assert.Equal(ResponseType.ClientProblem, dps.DpsQuery(User, Password, EmpRef, "P6", fromIndex, fromDate).ResponseType);
            Assert.Equal(0, SignIns);
        }

        [Fact]
        public void ResponseFileConvertsXmlAndPassesOtherFilesAsTheyAre()
        {
            // This file ends in .xml and holds XML, so it is converted; the second file is neither
            // and comes back unchanged.
            var xml = Path.GetTempFileName() + ".xml";
            File.WriteAllText(xml, "<r><DPSdata xmlns=\"http://www.govtalk.gov.uk/taxation/DPSwrapper/1\"><DPSheader><MoreData>false</MoreData><HighWaterMark>7</HighWaterMark><NItemsReturned>1</NItemsReturned></DPSheader>" +
                "<CodingNoticeP9 xmlns=\"http://www.govtalk.gov.uk/taxation/CodingNoticeP9/2\" FormType=\"P9\"><NINO>AB1</NINO></CodingNoticeP9></DPSdata></r>");
            // ResponseFileP9 makes P9 retrievals read this file instead of calling the server, so
            // any credentials work and no sign-in happens.
            control.SetOverride("ResponseFileP9", xml);
            var converted = Rows(dps.DpsRetrieve("nobody", "none", EmpRef, "P9", "0", null));
            // The header takes MoreData, HighWaterMark and NItemsReturned, giving false, 7 and 1.
            // The row puts the NINO in the tenth field and leaves every other field empty.
            Assert.Equal(new[] { "Header,false,7,1,", "P9,,,,,,,,,AB1,,,,,,,," }, converted);

            var csv = Path.GetTempFileName();
            File.WriteAllText(csv, "as,it,is");
            control.SetOverride("ResponseFileP9", csv);
            Assert.Equal("as,it,is", dps.DpsRetrieve("nobody", "none", EmpRef, "P9", "0", null).Message);
            Assert.Equal(0, SignIns);
        }
    }
}
