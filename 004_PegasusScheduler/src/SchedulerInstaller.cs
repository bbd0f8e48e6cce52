using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Pegasus.Scheduler
{
    /// <summary>
    /// What -r and -u register and unregister with the Service Control Manager.
    /// </summary>
    [RunInstaller(true)]
    public class SchedulerInstaller : Installer
    {
        public SchedulerInstaller()
        {
            Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            Installers.Add(new ServiceInstaller
            {
                ServiceName = "Pegasus Scheduler Service",
                DisplayName = "Pegasus Scheduler Service",
                StartType = ServiceStartMode.Automatic
            });
        }
    }
}
