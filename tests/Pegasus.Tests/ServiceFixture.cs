using System;
using System.Data.Entity;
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

            service = new SchedulerService();
            service.OnStartDebug(new string[0]);
            Assert.True(service.InitPassed);
        }

        public void Dispose()
        {
            service.OnStopDebug();
        }
    }

    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
