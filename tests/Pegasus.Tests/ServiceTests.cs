/*
 * Tests the scheduler service's endpoint and its command-line entry point through the shared
 * "Service" fixture. Calls go through the fixture's Send with the client-side ISchedulerMessage,
 * which the cli alias keeps apart from the service assembly's own Pegasus.Scheduler types; results
 * come back as object. Tests that change the registry or the console restore them in finally
 * blocks, so later tests see the usual state.
 */
extern alias cli;
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Pegasus.Scheduler;
using Pegasus.Scheduler.EF;
using Xunit;

namespace Pegasus.Tests
{
    [Collection("Service")]
    public class ServiceTests
    {
        readonly ServiceFixture service;

        public ServiceTests(ServiceFixture service)
        {
            this.service = service;
        }

        object Send(Func<cli::Pegasus.Scheduler.ISchedulerMessage, object> call) => service.Send(call);

        [Fact]
        public void SettingsAreSavedAndReadBackThroughTheEndpoint()
        {
            Assert.Equal(true, Send(p => p.TestConnection()));
            // An unknown setting reads back as an empty string, not null.
            Assert.Equal(string.Empty, Send(p => p.GetSetting("Tests", "Colour")));
            Send(p => p.SaveSetting("Tests", "Colour", "Red"));
            Send(p => p.SaveSetting("Tests", "Size", "Large"));
            // Saving Colour a second time replaces its value; the database check below shows it
            // still has only one row.
            Send(p => p.SaveSetting("Tests", "Colour", "Blue"));

            Assert.Equal("Blue", Send(p => p.GetSetting("Tests", "Colour")));
            Assert.Equal("Large", Send(p => p.GetSetting("Tests", "Size")));
            using (var context = new Context())
                Assert.Equal(1, context.Settings.Count(s => s.Group == "Tests" && s.Item == "Colour"));
        }

        [Fact]
        public void IsConfiguredOnlyWithTheDatabaseSettings()
        {
            Assert.Equal(true, Send(p => p.IsConfigured()));
            // Keeps the old value so the finally block can put it back.
            var name = Registry.GetValue(ServiceFixture.ServerKey, "Database Name", null);
            try
            {
                Registry.SetValue(ServiceFixture.ServerKey, "Database Name", string.Empty);
                Assert.Equal(false, Send(p => p.IsConfigured()));
                // Assert.Throws needs exactly the type Exception, not a subclass of it.
                Assert.Throws<Exception>(() => ContextWrapper.NewContext());
            }
            finally
            {
                Registry.SetValue(ServiceFixture.ServerKey, "Database Name", name);
            }
            Assert.Equal(true, Send(p => p.IsConfigured()));
        }

        [Fact]
        public void SingleArgumentsRegisterUnregisterOrPrintTheUsage()
        {
            var output = new StringWriter();
            var original = Console.Out;
            // Captures everything Program.Main prints; the original writer is restored in finally
            // even if Main throws.
            Console.SetOut(output);
            try
            {
                Program.Main(new[] { "-x" });
                // "-R" in capitals is accepted as register, while "-x" only prints the usage line.
                Program.Main(new[] { "-R" });
            }
            finally
            {
                Console.SetOut(original);
            }
            Assert.Equal(new[] { "You must use -r to register the service, or -u to unregister the service", "Registering service" },
                output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
