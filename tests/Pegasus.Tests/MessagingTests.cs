/*
 * Integration tests for the scheduler's message queue, run against the shared "Service" fixture,
 * which runs the background messenger and a local SMTP sink. Each test builds a batch with the
 * static helpers and stores it through the EF Context. It then polls the database until the
 * messenger has sent and recounted the batch, and inspects the MIME messages the sink captured.
 * Failure, purge and test-email paths are reached by changing the SMTP port setting, by calling
 * the private purge through reflection, or by sending test-email requests through the fixture's
 * endpoint. Subjects must be unique across the collection, because Received picks the single
 * captured message with that subject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using iTextSharp.text;
using iTextSharp.text.pdf;
using MimeKit;
using Pegasus.Scheduler;
using Pegasus.Scheduler.EF;
using Pegasus.Scheduler.Messaging;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// The collection attribute shares one ServiceFixture, and so one running service and SMTP
    /// sink, with the other "Service" test classes. It also keeps the tests in those classes from
    /// running in parallel.
    /// </summary>
    [Collection("Service")]
    public class MessagingTests
    {
        readonly ServiceFixture service;

        public MessagingTests(ServiceFixture service)
        {
            this.service = service;
        }

        static MessageContent Content(string usage, string name, byte[] content) => new MessageContent { Usage = usage, Name = name, Content = content };

        /// <summary>
        /// Every batch gets priority "H", which the first test sees as XMessagePriority.Highest on
        /// the sent mail. It also gets an empty batch-content list, so callers can add attachments
        /// shared by all its items.
        /// </summary>
        static MessageBatch Batch(DateTime expiry, params MessageItem[] items) => new MessageBatch
        {
            Origin = "Tests", SenderAddress = "scheduler@pegasus.test", SenderDisplay = "Pegasus Scheduler", Priority = "H",
            ExpiryDate = expiry, MessageItems = items.ToList(), MessageBatchContents = new List<MessageBatchContent>()
        };

        /// <summary>
        /// Items start in status "R" with HoldUntil a minute in the past, so the messenger can pick
        /// them up at once. The first content is always a "B" part whose HTML repeats the subject,
        /// and any extra contents follow it.
        /// </summary>
        static MessageItem Item(string to, string subject, params MessageContent[] contents) => new MessageItem
        {
            RecipientsTo = to, Subject = subject, Status = "R", HoldUntil = DateTime.Now.AddMinutes(-1),
            MessageContents = new[] { Content("B", null, Encoding.UTF8.GetBytes("<p>" + subject + "</p>")) }.Concat(contents).ToList()
        };

        /// <summary>
        /// Returns the key the database assigned during SaveChanges; WaitForBatch and the purge
        /// test look the batch up by it in fresh contexts.
        /// </summary>
        static int Save(MessageBatch batch)
        {
            using (var context = new Context())
            {
                context.MessageBatches.Add(batch);
                context.SaveChanges();
                return batch.MessageBatchId;
            }
        }

        /// <summary>Waits for the running messenger to send the batch's items and recount it.</summary>
        static MessageBatch WaitForBatch(int batchId)
        {
            // Polls every 100 ms for up to 300 tries, about 30 seconds, opening a new Context each
            // time so it reads the messenger's latest writes rather than cached entities.
            for (var tries = 0; tries < 300; tries++)
            {
                using (var context = new Context())
                {
                    var batch = context.MessageBatches.Include("MessageItems").Single(b => b.MessageBatchId == batchId);
                    // Both conditions must hold: no item is left in status "R", and passed plus
                    // failed equals the item count, so the wait also covers the recount. For
                    // example, two sent items need PassedCount 2 and FailedCount 0.
                    if (batch.MessageItems.All(i => i.Status != "R") && batch.PassedCount + batch.FailedCount == batch.MessageItems.Count)
                        return batch;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("The messenger did not send batch " + batchId);
        }

        /// <summary>
        /// Throws unless exactly one captured message has this subject, so each test must use
        /// subjects of its own.
        /// </summary>
        MimeMessage Received(string subject) => service.Smtp.Received.Single(m => m.Subject == subject);

        /// <summary>
        /// Builds a one-page PDF in memory; Close finishes the document, and ToArray still works on
        /// the MemoryStream after the writer has closed it.
        /// </summary>
        static byte[] Pdf()
        {
            var stream = new MemoryStream();
            var document = new Document();
            PdfWriter.GetInstance(document, stream);
            document.Open();
            document.Add(new Paragraph("Payslip"));
            document.Close();
            return stream.ToArray();
        }

        /// <summary>The stored form of a PDF password: what DeCrypt turns back into it.</summary>
        static string StoredPassword(string password)
        {
            // Feeds DeCrypt a string of '0' characters, two per password character, and uses the
            // characters it returns as the keystream.
            var keyStream = BackgroundMessenger.DeCrypt((Math.E * 10000000000).ToString().Substring(0, 6), new string('0', password.Length * 2));
            // Each password character is XORed with the keystream character at the same index,
            // masked to one byte and written as two uppercase hex digits, so the 11-character
            // "open-sesame" becomes a 22-digit string.
            return string.Concat(password.Select((c, i) => ((c ^ keyStream[i]) & 0xFF).ToString("X2")));
        }

        [Fact]
        public void QueuedBatchIsSentWithItsAttachmentsAndRecounted()
        {
            // The messenger looks for inline images in Working/Images beside its own assembly. The
            // body's "cid:logo" reference makes it attach Cid-logo.jpg from there with Content-Id
            // "logo".
            var images = Path.Combine(Path.GetDirectoryName(typeof(BackgroundMessenger).Assembly.Location), "Working", "Images");
            Directory.CreateDirectory(images);
            File.WriteAllBytes(Path.Combine(images, "Cid-logo.jpg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            // Creates a real file on disk for the "file"-format content, whose stored Content is
            // "FILE:" plus this path rather than the data itself.
            var report = Path.GetTempFileName();
            File.WriteAllText(report, "a,b,c");

            // The first item has two To recipients separated by a semicolon, a CC, a plain text
            // attachment, the file reference and a password-protected PDF; the second item has no
            // contents of its own.
            var item = Item("anne@pegasus.test;bob@pegasus.test", "Payslips",
                Content("A", "note.txt", Encoding.UTF8.GetBytes("item note")),
                new MessageContent { Usage = "A", Name = "report.csv", DesiredFormat = "file", Content = Encoding.UTF8.GetBytes("FILE:" + report) },
                new MessageContent { Usage = "A", Name = "payslip.pdf", Password = StoredPassword("open-sesame"), Content = Pdf() });
            item.RecipientsCC = "carol@pegasus.test";
            // Replaces the default body so that it references the inline image.
            item.MessageContents.First().Content = Encoding.UTF8.GetBytes("<p>Hello</p><img src=\"cid:logo\">");
            var batch = Batch(DateTime.Now.AddDays(7), item, Item("dave@pegasus.test", "Second"));
            // Batch-level contents go to every item. The last assertion checks this on the second
            // mail, whose only attachment is terms.txt.
            batch.MessageBatchContents.Add(new MessageBatchContent { Name = "terms.txt", Content = Encoding.UTF8.GetBytes("terms") });

            var sent = WaitForBatch(Save(batch));

            Assert.Equal(new[] { "P", "P" }, sent.MessageItems.Select(i => i.Status));
            // The counts are compared in the order passed, ready, failed, cancelled.
            Assert.Equal(new[] { 2, 0, 0, 0 }, new[] { sent.PassedCount, sent.ReadyCount, sent.FailedCount, sent.CancelledCount });
            var mail = Received("Payslips");
            Assert.Equal(new[] { "anne@pegasus.test", "bob@pegasus.test" }, mail.To.Mailboxes.Select(m => m.Address));
            Assert.Equal("carol@pegasus.test", mail.Cc.Mailboxes.Single().Address);
            Assert.Equal("Pegasus Scheduler", mail.From.Mailboxes.Single().Name);
            Assert.Equal(XMessagePriority.Highest, mail.XPriority);
            Assert.Contains("cid:logo", mail.HtmlBody);
            // Keyed by file name, so a duplicate attachment name would make ToDictionary throw.
            // DecodeTo undoes the transfer encoding and gives back the original bytes.
            var parts = mail.BodyParts.OfType<MimePart>().Where(p => p.FileName != null).ToDictionary(p => p.FileName, p =>
            {
                var content = new MemoryStream();
                p.Content.DecodeTo(content);
                return content.ToArray();
            });
            // Five names are expected: the inline image, the item's two plain attachments, the PDF
            // and the batch content.
            Assert.Equal(new[] { "Cid-logo.jpg", "note.txt", "payslip.pdf", "report.csv", "terms.txt" }, parts.Keys.OrderBy(k => k));
            // The image may be found by its content-type name or by its file name, so both are
            // accepted when reading its Content-Id.
            Assert.Equal("logo", mail.BodyParts.Single(p => p.ContentType.Name == "Cid-logo.jpg" || (p as MimePart)?.FileName == "Cid-logo.jpg").ContentId);
            Assert.Equal("item note", Encoding.UTF8.GetString(parts["note.txt"]));
            // The attachment holds the file's text, which shows the "FILE:" reference was
            // resolved.
            Assert.Equal("a,b,c", Encoding.UTF8.GetString(parts["report.csv"]));
            Assert.Equal("terms", Encoding.UTF8.GetString(parts["terms.txt"]));
            // The PDF opens only with the password given to StoredPassword; no password or a wrong
            // one throws BadPasswordException.
            Assert.Throws<BadPasswordException>(() => new PdfReader(parts["payslip.pdf"]));
            Assert.Throws<BadPasswordException>(() => new PdfReader(parts["payslip.pdf"], Encoding.ASCII.GetBytes("wrong")));
            Assert.Equal(1, new PdfReader(parts["payslip.pdf"], Encoding.ASCII.GetBytes("open-sesame")).NumberOfPages);
            Assert.Equal("terms", Encoding.UTF8.GetString(Received("Second").Attachments.OfType<MimePart>().Select(p =>
            {
                var content = new MemoryStream();
                p.Content.DecodeTo(content);
                return content.ToArray();
            }).Single()));
        }

        [Fact]
        public void RefusedSendMarksTheItemFailedWithTheServersMessage()
        {
            // Keeps the current port so the finally block can restore it for the tests that
            // follow.
            var port = SettingsManager.GetSetting("SMTP", "Port");
            // Nothing is listening on a port from FreePort, so the connection is refused.
            SettingsManager.SaveSetting("SMTP", "Port", DpsFixture.FreePort().ToString());
            try
            {
                var failed = WaitForBatch(Save(Batch(DateTime.Now.AddDays(7), Item("erin@pegasus.test", "Refused"))));

                var item = failed.MessageItems.Single();
                Assert.Equal("F", item.Status);
                // The failure text begins with '*', the same marker the test-email calls below use
                // for a reason.
                Assert.StartsWith("*Message could not be sent. Connection refused", item.StatusText);
                Assert.Equal(1, failed.FailedCount);
                Assert.Equal(0, failed.PassedCount);
            }
            finally
            {
                SettingsManager.SaveSetting("SMTP", "Port", port);
            }
        }

        [Fact]
        public void ExpiredBatchesArePurgedWithTheirItemsAndLiveOnesStay()
        {
            // One batch expired a minute ago and the other expires in a day; both items carry a
            // HoldOther value, and the live item must still be in the database after the purge.
            var held = Item("fred@pegasus.test", "Held");
            held.HoldOther = "Wait";
            var expired = Save(Batch(DateTime.Now.AddMinutes(-1), held));
            var heldToo = Item("fred@pegasus.test", "Held too");
            heldToo.HoldOther = "Wait";
            var live = Save(Batch(DateTime.Now.AddDays(1), heldToo));

            // PurgeOldBatches is private and static, so it is called through reflection with no
            // instance and no arguments.
            typeof(BackgroundMessenger).GetMethod("PurgeOldBatches", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

            using (var context = new Context())
            {
                Assert.False(context.MessageBatches.Any(b => b.MessageBatchId == expired));
                Assert.False(context.MessageItems.Any(i => i.MessageBatch.MessageBatchId == expired));
                // The purged item's id isn't kept, so its contents are found by its subject.
                Assert.False(context.MessageContents.Any(c => c.MessageItem.Subject == "Held"));
                Assert.Equal(1, context.MessageItems.Count(i => i.MessageBatch.MessageBatchId == live));
                Assert.True(context.MessageContents.Any(c => c.MessageItem.Subject == "Held too"));
            }
        }

        [Fact]
        public void SmtpTestEmailAnswersOneOrTheReason()
        {
            // Calls the endpoint's SMTP test against a server on the loopback address at the given
            // port. The reply is an object: "1" on success or a '*'-prefixed reason.
            Func<int, object> test = port => service.Send(p => p.TestEmailSettings("scheduler@pegasus.test", string.Empty, "SMTP test", "gina@pegasus.test", "Testing", "127.0.0.1", port, string.Empty, string.Empty, false));

            // The sink's own port succeeds and the message reaches it; a fresh FreePort is
            // refused.
            Assert.Equal("1", test(service.Smtp.Port));
            Assert.Equal("gina@pegasus.test", Received("SMTP test").To.Mailboxes.Single().Address);
            Assert.StartsWith("*Message could not be sent. Connection refused", (string)test(DpsFixture.FreePort()));
        }

        [Fact]
        public void GraphTestEmailAnswersOneOrTheReason()
        {
            // Sends through TestEmailSettings2 with a settings dictionary that names the
            // transport, tenant id, app id and client secret.
            Func<string, string, object> test = (transport, secret) => service.Send(p => p.TestEmailSettings2("scheduler@pegasus.test", string.Empty, "Graph test", "hana@pegasus.test", "Testing",
                new Dictionary<string, string> { { "Transport", transport }, { "TenantId", "11111111-2222-3333-4444-555555555555" }, { "AppId", "aaaaaaaa-bbbb-cccc-dddd-eeeeeeeeeeee" }, { "ClientSecret", secret } }));

            Assert.Equal("1", test("MSGraph", "s3cret~Value"));
            // The fixture's Graph endpoint writes each accepted message as a JSON file in
            // GraphOutbox; exactly one file must be there after the one successful send.
            var sent = File.ReadAllText(Directory.GetFiles(service.GraphOutbox).Single());
            Assert.Contains("\"subject\":\"Graph test\"", sent);
            Assert.Contains("hana@pegasus.test", sent);
            // A wrong client secret gives the 401 reason, including its trailing space. A
            // transport other than MSGraph is rejected by name.
            Assert.Equal("*Invalid client secret provided. The remote server returned an error: (401) Unauthorized. ", test("MSGraph", "guess"));
            Assert.Equal("*Unknown transport SMTP", test("SMTP", "s3cret~Value"));
        }
    }
}
