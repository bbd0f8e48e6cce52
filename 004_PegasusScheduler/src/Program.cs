using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;

namespace Pegasus.Scheduler
{
    /// <summary>
    /// The service runs in three modes - Development (Running from within Visual Studio IDE with debugger attached), Service, and Install/Uninstall (Running from the Console with a single parameter)
    /// </summary>
    static class Program
    {
        private static SchedulerService theService;                   // Our service


        /// <summary>
        /// Managed property filled in if we're in Development or Install mode, blank if we're in Service mode.  Used in the
        /// event log to help distinguish where the entry came from.
        /// </summary>
        private static string Mode { get; set; }


        /// <summary>
        /// Tells the development service to call OnStopDebug();
        /// </summary>
        internal static bool DevModeStop { get; set; }


        /// <summary>
        /// Tells the development service not to exit
        /// </summary>
        internal static bool KeepGoing { get; set; }


        /// <summary>
        /// Three modes of running this module - install/uninstall - debug mode or service mode
        /// </summary>
        /// <param name="args"></param>
        public static void Main(string[] args)
        {
            // Normal operation is with a single param, and one of -r or -u.  Otherwise, we take it we're being run as a service or a service from the IDE
            if (args.Length == 1)
            {
                // We're registering or unregistering the service
                Mode = " ";
                // Any single argument lands here, so an unrecognised one prints the usage text and
                // exits without starting the service. No arguments or several arguments go to
                // debug or service mode. The match is case-insensitive.
                string parm = args[0].ToLower();
                bool doingRegister = parm == "-r" || parm == "-register";
                bool doingUnregister = parm == "-u" || parm == "-unregister";

                if (doingRegister == true)
                {
                    // This is logged before the installer runs, so the entry appears even if
                    // installation fails.
                    WriteToEventLog("Registering service");
                    Console.Out.WriteLine("Registering service");
                    // The whole argument array goes to the installer, which reads it as installer
                    // command-line options.
                    Install(false, args);
                }

                if (doingUnregister == true)
                {
                    WriteToEventLog("Unregistering service");
                    Console.Out.WriteLine("Unregistering service");
                    Install(true, args);
                }

                if (doingRegister == false && doingUnregister == false)
                {
                    Console.Out.WriteLine("You must use -r to register the service, or -u to unregister the service"); 
                }

            }
            else if (RunningInIDEDebugMode())
            {
                // Console mode for testing/debugging
                Mode = " (IDE Debug)";

                theService = new SchedulerService();
                theService.OnStartDebug(args);

                // If initialization failed, Main returns at once and the process ends.
                if (theService.InitPassed == true)
                {
                    // This little loop checking a variable provides a vehicle to check if the IDE has hit the end
                    while (!ConfigurationManager.ServiceStopping)
                    {
                        Thread.Sleep(1000);
                        // DevModeStop is not reset here, so OnStopDebug is called on every pass
                        // until ConfigurationManager.ServiceStopping becomes true.
                        if (DevModeStop == true)
                        {
                            theService.OnStopDebug();
                        }
                    }

                    // Wait here until the flag is cleared so the shutdown can complete
                    while (KeepGoing == true)
                    {       
                        // This keeps the process alive after stopping until KeepGoing is cleared
                        // elsewhere, so shutdown work can finish before Main returns.
                        Thread.Sleep(500);
                    }
                }
            }
            else
            {
                // Options and shutdown processing is deferred to SchedulerService
                theService = new SchedulerService();
                // This blocks until the Service Control Manager stops the service. Start, stop and
                // shutdown arrive through OnStart, OnStop and OnShutdown.
                ServiceBase.Run(theService);
            }
        }


        /// <summary>
        /// Stop the running service
        /// </summary>
        internal static void ServiceStop()
        {
            // theService is set only in debug and service modes, so this must not be called during
            // install or uninstall.
            theService.Stop();
        }


        /// <summary>
        /// Install the service in Services
        /// </summary>
        /// <param name="undo">Tells us if we want to add or remove the service</param>
        /// <param name="args">Necessary parameter for install</param>
        private static void Install(bool undo, string[] args)
        {
            try
            {
                using (AssemblyInstaller inst = new AssemblyInstaller(typeof(Program).Assembly, args))
                {
                    IDictionary state = new Hashtable();
                    inst.UseNewContext = true;
                    try
                    {
                        if (undo)
                        {
                            inst.Uninstall(state);
                        }
                        else
                        {
                            // Commit runs only after Install succeeds. A failure in Install,
                            // Commit or Uninstall triggers Rollback with the same state
                            // dictionary.
                            inst.Install(state);
                            inst.Commit(state);
                        }
                    }
                    catch
                    {
                        try
                        {
                            inst.Rollback(state);
                        }
                        catch 
                        { }
                        // A failing Rollback is ignored, so the original exception is the one
                        // rethrown and printed to stderr by the outer catch.
                        throw;
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
        }


        /// <summary>
        /// Determine if we're running from the IDE with a debugger attached.  We use this as the signal to run the 
        /// service from the console rather than as service
        /// </summary>
        /// <returns></returns>
        internal static bool RunningInIDEDebugMode()
        {
            // This is the same test as in SchedulerService.OnStart. Keep both in step so console
            // mode and exception pass-through switch together.
            return Environment.UserInteractive && Debugger.IsAttached;
        }


        /// <summary>
        /// Access the Windows event log
        /// </summary>
        /// <param name="message"></param>
        internal static void WriteToEventLog(string message)
        {
            WriteToLog(message, EventLogEntryType.Information);
        }

        internal static void WriteToEventLogWarning(string message)
        {
            WriteToLog(message, EventLogEntryType.Warning);
        }


        /// <summary>
        /// Access the Windows event log with an error
        /// </summary>
        /// <param name="message"></param>
        internal static void WriteToEventLogError(string message)
        {
            WriteToLog(message, EventLogEntryType.Error);
        }


        /// <summary>
        /// Access the Windows event log
        /// </summary>
        /// <param name="message"></param>
        private static void WriteToLog(string message, System.Diagnostics.EventLogEntryType eventType)
        {
            try
            {
                // The event source name includes Mode, so service, install and IDE debug runs log
                // under different sources. Install mode adds a trailing space, and in service mode
                // Mode is null and adds nothing. Any write failure, such as lacking rights to
                // create the source, is swallowed so logging never throws.
                EventLog.WriteEntry(string.Format("Pegasus Scheduler Service{0}", Mode), message, eventType);
            }
            catch { }
        }

    }
}
