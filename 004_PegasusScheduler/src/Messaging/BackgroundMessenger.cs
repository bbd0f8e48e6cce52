/*
 * Runs email sending as a background loop that reschedules itself. EnableMessaging reads the
 * interval and block-size settings and arms a one-shot timer. On each tick, Run disarms the timer
 * and starts a BackgroundWorker. Its DoRunAsync either purges old batches (at most every four
 * hours) or, when an SMTP server is set, calls Execute, then re-arms the timer with intervalNext.
 * Execute sends ready items in batch order, stops at the first failure, saves statuses and asks
 * MessagesManager to recount the batches it touched. All state is static, and the loop relies on
 * the timer being re-armed only after the previous run ends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Threading;

using Pegasus.Scheduler.EF;

using iTextSharp.text.pdf;


namespace Pegasus.Scheduler.Messaging
{
    internal static class BackgroundMessenger
    {
        static Timer workerTimer;
        static BackgroundWorker worker;
        static TimeSpan intervalFirst = TimeSpan.FromSeconds(5);
        static TimeSpan intervalBusy = TimeSpan.FromSeconds(5);
        static TimeSpan intervalIdle = TimeSpan.FromSeconds(30);
        /// <summary>
        /// A negative one millisecond is Timer's infinite value, which disables the due time or the
        /// period it is passed for.
        /// </summary>
        static TimeSpan intervalNever = TimeSpan.FromMilliseconds(-1);
        /// <summary>
        /// Execute writes this and DoRunAsync reads it to choose the delay before the next tick.
        /// </summary>
        static TimeSpan intervalNext;
        /// <summary>
        /// Starts a day in the past, so the first tick always purges. For example, 1440 minutes
        /// exceeds the 240-minute threshold.
        /// </summary>
        static DateTime lastPurgeRun = DateTime.Now.AddDays(-1);

        /// <summary>
        /// Must run once before any tick. A missing SMTP server only logs a warning, because
        /// DoRunAsync keeps polling and begins sending once the setting appears.
        /// </summary>
        internal static void EnableMessaging()
        {
            if (String.IsNullOrEmpty(SettingsManager.GetSetting("SMTP", "ServerName")))
            {
                Program.WriteToEventLogWarning("Scheduler is not yet configured for sending emails");
            }

            string intBusy = SettingsManager.GetSetting("Messenger", "IntBusy");
            string intIdle = SettingsManager.GetSetting("Messenger", "IntIdle");
            string maxBlock = SettingsManager.GetSetting("Messenger", "MaxBlock");

            // An empty setting keeps the built-in default; a non-numeric value makes the parse
            // throw out of this method.
            if (intBusy != String.Empty)
            {
                intervalBusy = TimeSpan.FromSeconds(double.Parse(intBusy));
            }
            if (intIdle != String.Empty)
            {
                intervalIdle = TimeSpan.FromSeconds(double.Parse(intIdle));
            }
            if (maxBlock != String.Empty)
            {
                maxMessagesToGetAtOneTime = int.Parse(maxBlock);
            }

            // Created with no due time, so the timer stays dormant until Change arms it.
            workerTimer = new Timer(Run);
            worker = new BackgroundWorker();
            worker.DoWork += DoRunAsync;
            // One-shot arming with the period disabled; each later tick is armed explicitly by
            // DoRunAsync.
            workerTimer.Change(intervalFirst, intervalNever);
        }

        static void Run(object state)
        {
            //^This runs the BackgroundWorker in the ThreadPool
            workerTimer.Change(intervalNever, intervalNever);
            // The timer is disarmed first, so no tick fires while the worker runs. That matters
            // because RunWorkerAsync throws InvalidOperationException if the worker is still busy.
            worker.RunWorkerAsync();
        }

        static int maxMessagesToGetAtOneTime = 100;

        /// <summary>
        /// A purge uses a whole tick instead of sending, then schedules the busy interval so
        /// sending resumes quickly. With no SMTP server, the loop only polls at the idle interval.
        /// </summary>
        static void DoRunAsync(object sender, DoWorkEventArgs eventArgs)
        {
            try
            {
                if (DateTime.Now.Subtract(lastPurgeRun).TotalMinutes > 4*60)
                {
                    PurgeOldBatches();
                    lastPurgeRun = DateTime.Now;
                    intervalNext = intervalBusy;
                }
                else if (!String.IsNullOrEmpty(SettingsManager.GetSetting("SMTP", "ServerName")))
                {
                    Execute();
                }
                else
                {
                    intervalNext = intervalIdle;
                }
                // Re-arms with whatever Execute or the branches above chose. This is the only
                // place the loop continues after a normal pass.
                workerTimer.Change(intervalNext, intervalNever);
            }
            catch (Exception ex)
            {
                // If the same formatted exception repeats on consecutive failures, it is logged
                // only once. The timer is still re-armed at the idle interval, so the loop never
                // stops.
                string logText = Utilities.FormatException(ex);
                if (logText != lastLoggedError)
                {
                    lastLoggedError = logText;
                    Program.WriteToEventLogError(logText);
                }
                workerTimer.Change(intervalIdle, intervalNever);
            }
        }

        static string lastLoggedError = String.Empty;

        static void PurgeOldBatches()
        {
            // The SQL resource carries an "@@@" placeholder, which is replaced with the current
            // time as a SQL literal. Which batches count as old is decided by the SQL itself.
            string sql = Utilities.GetSQLResource("PurgeOldBatches").Replace("@@@", Utilities.ToSQL(DateTime.Now));
            using (Pegasus.Scheduler.EF.Context context = Pegasus.Scheduler.EF.ContextWrapper.NewContext())
            {
                context.Database.ExecuteSqlCommand(sql);
            }
        }

        /// <summary>
        /// Do an iteration of sending (or trying to send) messages. If nothing to do, quit immediately without logging.
        /// </summary>
        public static string Execute()
        {
            // Defaults to the busy interval. If no item has Status "R" at all, the method returns
            // at once and the next tick still comes after intervalBusy.
            intervalNext = intervalBusy;
            List<int> batchTouched = new List<int>();
            List<SMTPAttach> commonAttachments = new List<SMTPAttach>();
            int lastBatch = -1;
            using Context context = Pegasus.Scheduler.EF.ContextWrapper.NewContext();
            // A cheap existence check guards the heavier eager-loading query, so no save or
            // recount happens on empty passes.
            if (context.MessageItems.Any(x => x.Status == "R"))
            {
                // Ordering by batch id keeps each batch's items next to each other, which lets the
                // shared attachments be built once per batch. Take caps the pass at
                // maxMessagesToGetAtOneTime.
                List<MessageItem> items = context.MessageItems.Include("MessageContents").Include("MessageBatch").Include("MessageBatch.MessageBatchContents").Where(x => x.Status == "R" && x.HoldOther == null && x.HoldUntil < DateTime.Now).OrderBy(o => o.MessageBatch.MessageBatchId).Take(maxMessagesToGetAtOneTime).ToList();
                if (items.Count == 0)
                {
                    // Ready items exist but all are held, so polling slows to the idle interval.
                    intervalNext = intervalIdle;
                }
                else
                {
                    bool ranOutOfTime = false;
                    foreach (var item in items)
                    {
                        // After a failure or a stop request, the remaining items keep Status "R"
                        // and are picked up on a later tick.
                        if (!ranOutOfTime)
                        {
                            if (item.MessageBatch.MessageBatchId != lastBatch)
                            {
                                // A new list is built for each batch, so one batch's shared files
                                // never leak into the next batch's messages.
                                commonAttachments = new List<SMTPAttach>();
                                if (item.MessageBatch.MessageBatchContents != null)
                                {
                                    commonAttachments.AddRange(item.MessageBatch.MessageBatchContents.
                                    Select(x => new SMTPAttach(x.Name, x.Content)));
                                }
                                lastBatch = item.MessageBatch.MessageBatchId;
                            }
                            string result = SendOneItem(item, context, commonAttachments);
                            // A failed send is taken to mean the server is unusable for now, so
                            // the pass stops. A service stop request also ends the pass after the
                            // current item.
                            if (result == "F" || ConfigurationManager.ServiceStopping)
                            {
                                ranOutOfTime = true;
                            }
                            if (result == "F")
                            {
                                intervalNext = intervalIdle;
                            }
                            // Keeps each batch id once, so each batch is recounted only once even
                            // when it has many items.
                            if (!batchTouched.Contains(item.MessageBatch.MessageBatchId)){
                                batchTouched.Add(item.MessageBatch.MessageBatchId);
                            }
                        }
                    }
                }
                // One save writes the status of every processed item; all send attempts happen
                // before it.
                context.SaveChanges();

                if (batchTouched.Count > 0)
                {
                    foreach (var batchId in batchTouched)
                    {
                        // The recount runs after the save, once per distinct batch touched in this
                        // pass.
                        MessagesManager.RecalcMessageBatch(batchId);
                    }
                }
            }
            // Always returns an empty string; the outcome is carried by item statuses and
            // intervalNext.
            return String.Empty;
        }

        /// <summary>
        /// Returns "P" or "F" and always stamps Status, StatusText and LastUpdate on the item.
        /// Every exception, including a missing body row, is caught and recorded as "F" with
        /// StatusText starting "*".
        /// </summary>
        private static string SendOneItem(MessageItem item, Context context, List<SMTPAttach> commonAttachments)
        {
            string result = String.Empty;

            try
            {
                //-----------
                // Messages --
                //-----------
                // We have a message to send
                string senderAddress = item.MessageBatch.SenderAddress;
                string senderDisplay = item.MessageBatch.SenderDisplay;
                string destinationAddressTo = item.RecipientsTo;
                string destinationAddressCC = item.RecipientsCC;
                string messageSubject = item.Subject;
                string messageMethod = item.MessageBatch.Transport;
                string messagePriority = item.MessageBatch.Priority;
                string messageBody = Encoding.UTF8.GetString(item.MessageContents.First(x => x.Usage == "B").Content);
                string exceptionMessage = null;

                //------------
                // Attachments
                //------------
                List<SMTPAttach> messageAttachments = new List<SMTPAttach>();
                // The batch-wide files come first, followed by this item's own "A" rows.
                messageAttachments.AddRange(commonAttachments);
                foreach (var attach in item.MessageContents.Where(x => x.Usage == "A"))
                {
                    SMTPAttach messageAttach = new SMTPAttach();
                    messageAttach.DesiredFilename = attach.Name; // Actual filename, eg. "Letter.pdf"
                    if (attach.DesiredFormat == "file")
                    {
                        string path = Encoding.UTF8.GetString(attach.Content);
                        // The first five characters of the stored text are skipped and the rest is
                        // read as a file path. The PDF check below tests that path, not Name.
                        byte[] content = File.ReadAllBytes(path.Substring(5));
                        if (attach.Password != null && path.EndsWith(".pdf", StringComparison.InvariantCultureIgnoreCase))
                        {
                            content = ApplyPDFPassword(content, attach.Password);
                        }
                        messageAttach.BinaryContent = content;
                    }
                    else if (attach.Password != null && attach.Name.EndsWith(".pdf", StringComparison.InvariantCultureIgnoreCase))
                    {
                        messageAttach.BinaryContent = ApplyPDFPassword(attach.Content, attach.Password);
                    }
                    else
                    {
                        messageAttach.BinaryContent = attach.Content;
                    }
                    messageAttachments.Add(messageAttach);
                }

                // A new transport, and through it a new SmtpClient, is created for every message.
                using (Transport_SMTP method = new Transport_SMTP())
                {
                    exceptionMessage = method.SendMessage(senderAddress, senderDisplay, destinationAddressTo, destinationAddressCC, messageSubject, messageBody, messagePriority, messageAttachments);
                }
                //============================
                // Determine outcome of trying
                //============================
                if (String.IsNullOrEmpty(exceptionMessage))
                {
                    result = "P";
                    exceptionMessage = null;
                }
                else
                {
                    // The error text returned by SendMessage already begins with "*" and lists the
                    // chained exception messages.
                    result = "F"; // Report-back from the SendMessage routine
                }
                item.Status = result;
                item.StatusText = exceptionMessage;
                item.LastUpdate = DateTime.Now;
            }
            catch (Exception ex)
            {
                result = "F";
                item.Status = result;
                item.LastUpdate = DateTime.Now;
                item.StatusText = "*" + ex.Message;
            }
            return result;
        }

        private static byte[] ApplyPDFPassword(byte[] attachContents, string pdfPassword)
        {
            MemoryStream os = new MemoryStream();

            // Decodes the stored password using a key made of the first six characters of a
            // numeric constant's string form. The result becomes the user password, with no owner
            // password supplied. The strength flag is true, and only printing and screen readers
            // are allowed.
            PdfEncryptor.Encrypt(new PdfReader(attachContents), os, true, DeCrypt((Math.E * 10000000000).ToString().Substring(0, 6), pdfPassword), null, PdfWriter.ALLOW_PRINTING | PdfWriter.ALLOW_SCREENREADERS);

            return os.ToArray();
        }

        /// <summary>
        /// Builds a 256-entry permutation scrambled by the key's characters, repeated as needed,
        /// then XORs each pair of hex digits in text with the next keystream byte. Output has one
        /// char per pair, so "4A7F" yields two characters. An empty key makes the modulo divide by
        /// zero, and odd-length text throws at the final Substring.
        /// </summary>
        internal static string DeCrypt(string key, string text)
        {
            int[] sbox = new int[256];
            int[] keyCodes = new int[256];
            int keyLength = key.Length;

            // Initialize sbox and key
            for (int i = 0; i < 256; i++)
            {
                keyCodes[i] = key[i % keyLength];
                sbox[i] = i;
            }

            // Scramble sbox
            int j = 0;
            for (int i = 0; i < 256; i++)
            {
                j = (j + sbox[i] + keyCodes[i]) % 256;
                int temporary = sbox[i];
                sbox[i] = sbox[j];
                sbox[j] = temporary;
            }

            int lastI = 0;
            int lastJ = 0;
            int lastK = 0;
            StringBuilder result = new StringBuilder();

            for (int i = 0; i < text.Length; i += 2)
            {
                lastI = (lastI + 1) % 256;
                lastJ = (lastJ + sbox[lastI]) % 256;
                int temporary = sbox[lastI];
                sbox[lastI] = sbox[lastJ];
                sbox[lastJ] = temporary;
                lastK = sbox[(sbox[lastI] + sbox[lastJ]) % 256];
                // Each two-digit hex pair is parsed to a value from 0 to 255 before the XOR, so
                // every output char falls in that range.
                int cipherby = Convert.ToInt32(text.Substring(i, 2), 16) ^ lastK;
                result.Append(Convert.ToChar(cipherby));
            }

            return result.ToString();
        }
    }
}
