/*
 * Checks that the installer registers the service under the service's own name, running as
 * LocalSystem and starting automatically.
 */
using System.Linq;
using System.ServiceProcess;
using Xunit;

public class InstallTests
{
	[Fact]
	public void InstallerRegistersTheServiceNameAsLocalSystemWithAutomaticStart()
	{
		var installer = new WindowsService.WindowsServiceInstaller();
		var process = installer.Installers.OfType<ServiceProcessInstaller>().Single();
		var service = installer.Installers.OfType<ServiceInstaller>().Single();
		Assert.Equal(new SysMinStockAutoReq.WindowsService().ServiceName, service.ServiceName);
		Assert.Equal(ServiceAccount.LocalSystem, process.Account);
		Assert.Equal(ServiceStartMode.Automatic, service.StartType);
	}
}
