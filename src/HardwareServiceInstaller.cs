using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
namespace CydaTro {
    /// <summary>
    /// Registers HardwareService with the service manager when ServicesHelp.Install runs the
    /// assembly's installers. The sensors need LocalSystem.
    /// </summary>
    [RunInstaller(true)]
    public class HardwareServiceInstaller:Installer {
        public HardwareServiceInstaller() {
            Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            Installers.Add(new ServiceInstaller { ServiceName = ServicesHelp.ServiceName, StartType = ServiceStartMode.Automatic });
        }
    }
}
