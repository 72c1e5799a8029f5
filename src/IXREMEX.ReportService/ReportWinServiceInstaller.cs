/*
 * Installer, found through RunInstaller, that sets the process to run as LocalSystem and the
 * service to start automatically under the same name the service class uses.
 */
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace IXREMEX.ReportService
{
  [RunInstaller(true)]
  public class ReportWinServiceInstaller : Installer
  {
    public ReportWinServiceInstaller()
    {
      var processInstaller = new ServiceProcessInstaller();
      var serviceInstaller = new ServiceInstaller();

      //set the privileges
      processInstaller.Account = ServiceAccount.LocalSystem;
      // LocalSystem is a built-in account, so no credentials are supplied.
      processInstaller.Username = null;
      processInstaller.Password = null;

      //set the services' name
      serviceInstaller.DisplayName = ReportWinService.Name;
      serviceInstaller.StartType = ServiceStartMode.Automatic;

      //must be the same as what was set in ReportWinService's constructor
      serviceInstaller.ServiceName = ReportWinService.Name;

      // Both installers are needed: the process installer sets the account, and the service
      // installer holds the per-service settings.
      Installers.Add(processInstaller);
      Installers.Add(serviceInstaller);
    }

    protected override void OnCommitted(IDictionary savedState)
    {
    }
  }
}
