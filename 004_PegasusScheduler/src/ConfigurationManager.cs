using Pegasus.Scheduler.Messaging;
using System;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;

namespace Pegasus.Scheduler
{
    /// <summary>
    /// The service's state and start-up: the machine settings, the database connection and the
    /// scheduler endpoint.
    /// </summary>
    static class ConfigurationManager
    {
        private static ServiceHost host;

        /// <summary>
        /// Set by the stop path; the background workers finish when they see it.
        /// </summary>
        internal static bool ServiceStopping { get; set; }

        internal static string FullVersionNumber
        {
            get { return SettingsManager.GetServiceVersion(); }
        }

        internal static string BuiltDateTimeFormatted
        {
            get { return File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location).ToString("dd/MM/yyyy HH:mm"); }
        }

        internal static string DBConnectionString
        {
            get
            {
                return Utilities.GetDbConnection(Utilities.GetSchedulerSetting("Database Server"),
                    Utilities.GetSchedulerSetting("Database Name"),
                    Utilities.GetSchedulerSetting("Database Security"));
            }
        }

        /// <summary>
        /// The database settings are there (server and database name).
        /// </summary>
        internal static bool Configured()
        {
            try
            {
                return Utilities.GetSchedulerSetting("Database Server") != string.Empty
                    && Utilities.GetSchedulerSetting("Database Name") != string.Empty;
            }
            catch
            {
                // The registry cannot be read.
                return false;
            }
        }

        /// <summary>
        /// Open the scheduler endpoint and, when configured, start what the service runs.
        /// </summary>
        internal static bool FullInitialize()
        {
            try
            {
                ServiceStopping = false;
                NetTcpBinding tcpBinding = new NetTcpBinding();
                tcpBinding.MaxReceivedMessageSize = Int32.MaxValue;
                tcpBinding.MaxBufferPoolSize = Int32.MaxValue;
                tcpBinding.MaxBufferSize = Int32.MaxValue;
                tcpBinding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
                tcpBinding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
                tcpBinding.Security.Mode = SecurityMode.Transport;
                tcpBinding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;

                host = new ServiceHost(typeof(SchedulerMessage));
                // The clients keep their sessions open, one for each call the editor makes; Mono's
                // defaults (10 concurrent sessions, 16 calls and instances) would stall the later ones.
                host.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentSessions = 1000, MaxConcurrentCalls = 1000, MaxConcurrentInstances = 1000 });
                // Under Mono each open session also holds a pool thread in a blocking read, and the
                // pool grows past its floor slowly, if at all, while calls keep completing: the task
                // runner's output readers would wait behind the sessions. A thread for each session,
                // and as many again for the rest.
                ThreadPool.SetMaxThreads(2000, 2000);
                ThreadPool.SetMinThreads(2000, 2000);
                host.AddServiceEndpoint(typeof(ISchedulerMessage), tcpBinding, Utilities.GetSchedulerSetting("Server Target"));
                host.Open();

                if (Configured())
                {
                    BackgroundMessenger.EnableMessaging();
                    TaskRunner.Start();
                }
                return true;
            }
            catch (Exception ex)
            {
                Program.WriteToEventLogError(Utilities.FormatException(ex));
                return false;
            }
        }

        /// <summary>
        /// Tell the workers to finish and close the endpoint.
        /// </summary>
        internal static void Shutdown()
        {
            ServiceStopping = true;
            if (host != null)
            {
                host.Abort();
                host = null;
            }
        }
    }
}
