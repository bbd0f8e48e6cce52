extern alias cli;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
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
            Assert.Equal(string.Empty, Send(p => p.GetSetting("Tests", "Colour")));
            Send(p => p.SaveSetting("Tests", "Colour", "Red"));
            Send(p => p.SaveSetting("Tests", "Size", "Large"));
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
            var name = Registry.GetValue(ServiceFixture.ServerKey, "Database Name", null);
            try
            {
                Registry.SetValue(ServiceFixture.ServerKey, "Database Name", string.Empty);
                Assert.Equal(false, Send(p => p.IsConfigured()));
                Assert.Throws<Exception>(() => ContextWrapper.NewContext());
            }
            finally
            {
                Registry.SetValue(ServiceFixture.ServerKey, "Database Name", name);
            }
            Assert.Equal(true, Send(p => p.IsConfigured()));
        }

        [Fact]
        public void MessageBatchIsWrittenAndReadBackWithItemsAndContents()
        {
            int id;
            using (var context = new Context())
            {
                var batch = new MessageBatch { Origin = "Tests", SenderAddress = "a@example.com", ExpiryDate = DateTime.Now.AddDays(1) };
                batch.MessageBatchContents = new List<MessageBatchContent> { new MessageBatchContent { Name = "common.txt", Content = Encoding.UTF8.GetBytes("common") } };
                batch.MessageItems = new List<MessageItem>
                {
                    new MessageItem { Reference = "one", RecipientsTo = "b@example.com", Status = "H", HoldUntil = DateTime.Now,
                        MessageContents = new List<MessageContent> { new MessageContent { Usage = "B", Content = Encoding.UTF8.GetBytes("<p>one</p>") } } },
                    new MessageItem { Reference = "two", Status = "H", HoldUntil = DateTime.Now },
                };
                context.MessageBatches.Add(batch);
                context.SaveChanges();
                id = batch.MessageBatchId;
            }

            using (var context = new Context())
            {
                var items = context.MessageItems.Include("MessageContents").Include("MessageBatch").Include("MessageBatch.MessageBatchContents")
                    .Where(x => x.MessageBatch.MessageBatchId == id && x.HoldUntil < DateTime.Now).OrderBy(x => x.Reference).Take(5).ToList();

                Assert.Equal(new[] { "one", "two" }, items.Select(i => i.Reference));
                Assert.Equal("<p>one</p>", Encoding.UTF8.GetString(items[0].MessageContents.Single().Content));
                Assert.Empty(items[1].MessageContents);
                Assert.Equal("common", Encoding.UTF8.GetString(items[0].MessageBatch.MessageBatchContents.Single().Content));
            }
        }

        [Fact]
        public void SingleArgumentsRegisterUnregisterOrPrintTheUsage()
        {
            var output = new StringWriter();
            var original = Console.Out;
            Console.SetOut(output);
            try
            {
                Program.Main(new[] { "-x" });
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
