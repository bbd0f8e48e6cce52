using Pegasus.Scheduler.EF;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;

namespace Pegasus.Scheduler
{
    class SchedulerService : ServiceBase
    {
        private IContainer components;

        public SchedulerService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Run Startup() from the console
        /// </summary>
        /// <param name="args"></param>
        internal void OnStartDebug(string[] args)
        {
            // Console runs go through the same OnStart path, so its debugger check lets exceptions
            // reach the IDE.
            OnStart(args);
        }

        /// <summary>
        /// Entry point when running as a service
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args)
        {
            // Depending on my treatment of exceptions outside the normal blocks, this can bomb out silently.
            // We don't want an undiagnosable mystery, so write any unprocessed exception to the szstem log.
            // Normal exceptions in Startup() processing are individually identified and logged separately.
            //
            // However, if running under the Console with the IDE attached, let any exceptions slip through
            // so they can be diagnosed better
            if (Environment.UserInteractive && Debugger.IsAttached)
            {
                Startup();
            }
            else
            {
                try
                {
                    Startup();
                }
                catch (Exception ex)
                {
                    // Any exception escaping Startup is caught here, so a failed start leaves an
                    // event log entry instead of ending silently. The narrative names OnStart as
                    // the origin.
                    Program.WriteToEventLog(FormatException(ex, "While in OnStart"));
                }
            }
        }

        /// <summary>
        /// Launch the service
        /// </summary>
        private void Startup()
        {
            Program.WriteToEventLog(string.Format("Service Starting\n\nVersion: {0}\nBuilt: {1}", 
                ConfigurationManager.FullVersionNumber, 
                ConfigurationManager.BuiltDateTimeFormatted));

            // This is set before initialization so that only a failed FullInitialize clears it.
            // Program's IDE debug loop reads it to decide whether to keep the process running.
            InitPassed = true;

            // Initialize the persistent memory block
            if (ConfigurationManager.FullInitialize())
            {
                // Configuiration is OK so we can start the service
                if (ConfigurationManager.Configured())
                {
                    // When Configured() returns false, nothing is logged and the service keeps
                    // running with InitPassed still true.
                    Program.WriteToEventLog("Service Started");
                }
            }
            else
            {
                InitPassed = false;
                Program.WriteToEventLogError("Service Stopped\n\nUnable to initialize");
                // Stop is requested from inside OnStart, after the failure has been logged as an
                // error.
                this.Stop();
            }
        }

        /// <summary>
        /// Run OnStop() from the console
        /// </summary>
        internal void OnStopDebug()
        {
            OnStop();
        }

        /// <summary>
        /// Entry point when running as a service
        /// </summary>
        protected override void OnStop()
        {
            // Allow 30 seconds for the system transactions to complete
            Finish(30, "OnStop");
        }

        /// <summary>
        /// Entry point when running as a service
        /// </summary>
        protected override void OnShutdown()
        {
            // Allow 5 seconds max for the system to shut down.
            Finish(5, "OnShutdown");
        }

        /// <summary>
        /// Rationalise shutdown code across all entry points
        /// </summary>
        /// <param name="maxDelaySeconds">How long to wait for stuff to gracefully exit before terminating</param>
        /// <param name="processName">Which of the entry points is being run</param>
        private void Finish(int maxDelaySeconds, string processName)
        {
            ConfigurationManager.Shutdown();
            // AutoLog is off, so this line and the messages in Startup are the only start and stop
            // entries written to the event log.
            Program.WriteToEventLog("Service Stopped");
        }

        /// <summary>
        /// Format an exception into a set of hopefully readable strings
        /// </summary>
        public static string FormatException(Exception ex, string narrative)
        {
            // The narrative comes first, then each field on its own line. Carriage returns are
            // removed and line feeds become tabs so the message stays on one line; "a\r\nb"
            // becomes "a\tb".
            return string.Format("{6}{0}Exception:\t{1}{0}Message:\t{2}{0}Source:\t\t{3}{0}TargetSite:\t{4}{0}{0}StackTrace{0}--------------{0}{5}{0}",
                    Environment.NewLine,
                    ex.GetType(),
                    ex.Message.Replace("\r", string.Empty).Replace('\n', '\t'),
                    ex.Source,
                    ex.TargetSite.ToString(),
                    ex.StackTrace,
                    narrative);
        }

        /// <summary>
        /// Stopping is allowed, so say so
        /// </summary>
        /// <returns></returns>
        public bool CanStop()
        {
            return true;
        }

        /// <summary>
        /// Set when OnStart() vs OnStartDebug() is called.
        /// </summary>
        public bool InitPassed { get; private set; }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Set up the service properties
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            this.AutoLog = false;
            this.CanShutdown = true;
            this.ServiceName = "Pegasus Scheduler Service";
        }
    }
}
