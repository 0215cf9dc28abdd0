/*
 * Registers the service with Windows when run by an install tool: it runs under the LocalSystem
 * account, starts automatically, and uses the same service name that WindowsService sets.
 */
using System.ServiceProcess;
using System.ComponentModel;

namespace WindowsService
{
    /// <summary>
    /// RunInstaller(true) lets install tools find this class in the assembly and run it.
    /// </summary>
    [RunInstaller(true)]
    public class WindowsServiceInstaller : System.Configuration.Install.Installer
    {
        public WindowsServiceInstaller()
        {
            ServiceProcessInstaller serviceProcessInstaller = new ServiceProcessInstaller();
            ServiceInstaller serviceInstaller = new ServiceInstaller();

            //# Service Account Information
            serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            // No user name or password is given, since LocalSystem needs none.
            serviceProcessInstaller.Username = null;
            serviceProcessInstaller.Password = null;

            //# Service Information
            serviceInstaller.DisplayName = "Bellavex Service REQUESTITEM";
            serviceInstaller.StartType = ServiceStartMode.Automatic;

            //# This must be identical to the WindowsService.ServiceBase name
            //# set in the constructor of WindowsService.cs
            serviceInstaller.ServiceName = "Bellavex Service REQUESTITEM";

            // The process installer supplies the account and the service installer the name and
            // start type; both must be added.
            this.Installers.Add(serviceProcessInstaller);
            this.Installers.Add(serviceInstaller);
        }
    }
}
