extern alias cli;
using System;
using System.Data.Entity;
using System.IO;
using Pegasus.Stubs.Graph;
using Microsoft.Win32;
using Pegasus.Scheduler;
using Pegasus.Scheduler.EF;
using Pegasus.Stubs.SqlServerOnMariaDb;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// The scheduler service brought up as Program does it in console mode, on the SQL Server
    /// stand-in (MariaDB on 127.0.0.1:3307, started by tests/run.sh) with a fresh database.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public const string ServerKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Pegasus\Scheduler Server";
        public const string ClientKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Pegasus\Scheduler";
        readonly SchedulerService service;
        public SmtpSink Smtp { get; } = new SmtpSink();
        public string GraphOutbox { get; } = Path.Combine(Path.GetTempPath(), "graph-outbox-" + Guid.NewGuid().ToString("N"));
        readonly GraphServer graph;

        static ServiceFixture()
        {
            DbConfiguration.SetConfiguration(new MariaDbConfiguration());
        }

        public ServiceFixture()
        {
            Registry.SetValue(ServerKey, "Database Server", "127.0.0.1,3307");
            Registry.SetValue(ServerKey, "Database Name", "pegasus_tests");
            Registry.SetValue(ServerKey, "Database Security", "User ID=pegasus;Password=pegasus");
            var target = $"net.tcp://127.0.0.1:{DpsFixture.FreePort()}/Scheduler";
            Registry.SetValue(ServerKey, "Server Target", target);
            Registry.SetValue(ClientKey, "Client Target", target);
            using (var context = new Context())
                context.Database.Delete();

            // E-mail goes to the SMTP sink and the Graph stand-in; the messenger polls every second.
            SettingsManager.SaveSetting("SMTP", "ServerName", "127.0.0.1");
            SettingsManager.SaveSetting("SMTP", "Port", Smtp.Port.ToString());
            SettingsManager.SaveSetting("Messenger", "IntBusy", "1");
            SettingsManager.SaveSetting("Messenger", "IntIdle", "1");
            var graphRoot = $"http://127.0.0.1:{DpsFixture.FreePort()}/";
            graph = new GraphServer(graphRoot, Path.Combine(Path.GetDirectoryName(typeof(ServiceFixture).Assembly.Location), "graph-data.xml"), GraphOutbox);
            graph.Start();
            SettingsManager.SaveSetting("MSGraph", "LoginEndpoint", graphRoot);
            SettingsManager.SaveSetting("MSGraph", "GraphEndpoint", graphRoot);

            service = new SchedulerService();
            service.OnStartDebug(new string[0]);
            Assert.True(service.InitPassed);
            // One client for all the tests, opened at once: under Mono a client channel that is
            // made and left unopened holds up the service's next connection.
            Client = new cli::Pegasus.Scheduler.Connection();
            Assert.Equal(true, Send(p => p.TestConnection()));
        }

        internal cli::Pegasus.Scheduler.Connection Client { get; }

        public object Send(Func<cli::Pegasus.Scheduler.ISchedulerMessage, object> call) => Client.SendCommand(() => call(Client.Proxy));

        public void Dispose()
        {
            service.OnStopDebug();
            Smtp.Dispose();
            graph.Dispose();
        }
    }

    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
