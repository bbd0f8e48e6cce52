/*
 * Sends email through System.Net.Mail, one HTML message per call. SendMessage builds the message,
 * adds in-memory attachments and any cid: images found in the body, then sends with a client that
 * MakeClient configures from SMTP settings. Test sends a plain message using server values passed
 * in by the caller. Send failures come back as "*" followed by the chained exception messages,
 * while errors raised before the send still propagate to the caller.
 */
using Pegasus.Scheduler.EF;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;

namespace Pegasus.Scheduler.Messaging
{
    public class Transport_SMTP : IDisposable
    {
        private SmtpClient MakeClient()
        {
            string serverName = SettingsManager.GetSetting("SMTP", "ServerName");
            if (String.IsNullOrEmpty(serverName))
            {
                throw new Exception("No email server defined.");
            }
            // The port setting must be numeric; int.Parse throws on an empty or invalid value.
            int serverPort = int.Parse(SettingsManager.GetSetting("SMTP", "Port"));
            string serverUserName = SettingsManager.GetSetting("SMTP", "UserName");
            string serverPassword = SettingsManager.GetSetting("SMTP", "Password");
            // Only the exact value "1" turns SSL on.
            bool serverSSL = SettingsManager.GetSetting("SMTP", "SSL") == "1";
            SmtpClient client = new SmtpClient(serverName, serverPort);
            client.EnableSsl = serverSSL;
            client.UseDefaultCredentials = false;
            // Credentials are set only when a user name exists; otherwise, with default
            // credentials off, the client sends unauthenticated.
            if (!String.IsNullOrEmpty(serverUserName))
            {
                client.Credentials = new NetworkCredential(serverUserName, serverPassword);
            }
            return client;
        }

        internal string SendMessage(string senderAddress, string senderDisplay, string recipientsTo, string recipientsCC, string subject, string body, string priority, List<SMTPAttach> attachments)
        {
            string result = String.Empty;
            MailAddress sender = null;
            if (!String.IsNullOrEmpty(senderDisplay))
            {
                sender = new MailAddress(senderAddress, senderDisplay);
            }
            else
            {
                sender = new MailAddress(senderAddress);
            }
            using (MailMessage message = new MailMessage())
            {
                message.From = sender;
                message.Subject = subject;
                message.IsBodyHtml = true;
                message.Body = body;
                if (!String.IsNullOrEmpty(recipientsTo))
                {
                    message.To.Add(recipientsTo.Replace(';', ','));
                }
                if (!String.IsNullOrEmpty(recipientsCC))
                {
                    message.CC.Add(recipientsCC.Replace(';', ','));
                }
                foreach (var attachMsg in attachments)
                {
                    Attachment attach = new Attachment(new MemoryStream(attachMsg.BinaryContent), attachMsg.DesiredFilename);
                    
                    message.Attachments.Add(attach);
                }
                string imagesPath = Pegasus.Scheduler.Utilities.GetWorkingPath("Images");
                // Parses the HTML body with MSHTML purely to list its img elements.
                mshtml.IHTMLDocument2 messageDoc = (mshtml.IHTMLDocument2)new mshtml.HTMLDocument();
                messageDoc.write(body);
                foreach (mshtml.IHTMLElement image in messageDoc.images)
                {
                    string imagesrc = image.getAttribute("src"); 
                    if (imagesrc.StartsWith("cid:"))
                    {
                        // A src of "cid:logo" loads "Cid-logo.jpg" from the Images working folder
                        // and sets its ContentId to "logo", so the body reference resolves. A
                        // missing file throws out of SendMessage.
                        Attachment imageAttach = new Attachment(Path.Combine(imagesPath, "Cid-"+imagesrc.Substring(4)+".jpg"));
                        imageAttach.ContentId = imagesrc.Substring(4);
                        message.Attachments.Add(imageAttach);
                    }
                }
                switch (priority)
                {
                    case "L": message.Priority = MailPriority.Low; break;
                    case "H": message.Priority = MailPriority.High; break;
                    default: message.Priority = MailPriority.Normal; break;
                }
                try
                {
                    using (SmtpClient client = MakeClient())
                    {
                        client.Send(message);
                    }
                }
                catch (Exception ex)
                {
                    // For example, an outer "Failure sending mail." with an inner "Unable to
                    // connect" gives "*Failure sending mail. Unable to connect. ".
                    result = "*";
                    for (; ex != null; ex = ex.InnerException)
                    {
                        result += ex.Message + (ex.Message.EndsWith(".") ? " " : ". ");
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns "1" on success or "*" plus the chained messages on failure, including a missing
        /// server name. It sends to a single recipient and leaves the body as plain text.
        /// </summary>
        internal string Test(string senderAddress, string senderDisplay, string
subject, string recipient, string body, string serverName, int serverPort, string serverUserName, string serverPassword, bool serverSSL)
        {
            string result = "1";
            try
            {
                if (String.IsNullOrEmpty(serverName))
                {
                    throw new Exception("No email server defined.");
                }
                using (SmtpClient client = new SmtpClient(serverName, serverPort))
                {
                    client.EnableSsl = serverSSL;
                    client.UseDefaultCredentials = false;
                    if (!String.IsNullOrEmpty(serverUserName))
                    {
                        client.Credentials =  new NetworkCredential(serverUserName, serverPassword);
                    }
                    MailAddress sender = null;
                    if (!String.IsNullOrEmpty(senderDisplay))
                    {
                        sender = new MailAddress(senderAddress, senderDisplay);
                    }
                    else
                    {
                        sender = new MailAddress(senderAddress);
                    }
                    using MailMessage message = new MailMessage();
                    message.From = sender;
                    message.Subject = subject;
                    message.Body = body;
                    message.To.Add(recipient);
                    client.Send(message);
                }
            }
            catch (Exception exThrown)
            {
                result = "*";
                for (; exThrown != null; exThrown = exThrown.InnerException)
                {
                    result += exThrown.Message + (exThrown.Message.EndsWith(".") ? " " : ". ");
                }
            }
            return result;
        }

        /// <summary>
        /// Holds no resources. It exists so callers can scope the transport in a using block.
        /// </summary>
        void IDisposable.Dispose()
        {
        }
    }
}
