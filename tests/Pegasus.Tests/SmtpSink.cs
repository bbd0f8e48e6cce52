/*
 * Accepts SMTP connections on a loopback port chosen by the operating system and keeps each
 * message it receives as a parsed MimeMessage. The constructor starts a background accept loop
 * that gives every connection its own background thread running Converse. Dispose stops the
 * listener, which ends that loop. The received list is written by the connection threads and read
 * by tests, so it is guarded by a lock and handed out only as a copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MimeKit;

namespace Pegasus.Tests
{
    /// <summary>
    /// A minimal SMTP server on 127.0.0.1 that keeps every message it accepts. (netDumbster 3.1.1
    /// drops the connection on any message with an attachment that Mono's SmtpClient sends.)
    /// </summary>
    public class SmtpSink : IDisposable
    {
        /// <summary>
        /// Port 0 makes the operating system choose a free port, which Port reads back after Start.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly List<MimeMessage> received = new List<MimeMessage>();

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public SmtpSink()
        {
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    // AcceptTcpClient blocks until a client connects. Once Dispose stops the
                    // listener it throws, and the catches below end the thread quietly.
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        new Thread(() => Converse(client)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
        }

        public List<MimeMessage> Received
        {
            // Returns a snapshot, so callers can enumerate it while new messages arrive.
            get { lock (received) return new List<MimeMessage>(received); }
        }

        void Converse(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                // The server speaks first with a 220 greeting, as SMTP requires.
                writer.WriteLine("220 localhost SMTP sink");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var command = line.Split(' ')[0].ToUpperInvariant();
                    if (command == "DATA")
                    {
                        writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                        var data = new StringBuilder();
                        // Reads until the lone "." line. A line starting ".." loses its first dot,
                        // which undoes the client's dot-stuffing, and CRLF is put back after every
                        // line.
                        while ((line = reader.ReadLine()) != ".")
                            data.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                        lock (received)
                            received.Add(MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(data.ToString()))));
                        writer.WriteLine("250 OK");
                    }
                    else if (command == "QUIT")
                    {
                        writer.WriteLine("221 Bye");
                        return;
                    }
                    else
                    {
                        // EHLO gets a single "250 localhost" line; every other command, such as
                        // MAIL FROM or RCPT TO, is simply accepted.
                        writer.WriteLine(command == "EHLO" ? "250 localhost" : "250 OK");
                    }
                }
            }
        }

        /// <summary>
        /// Stopping the listener ends the accept loop; connections already open carry on until
        /// their client quits or disconnects.
        /// </summary>
        public void Dispose() => listener.Stop();
    }
}
