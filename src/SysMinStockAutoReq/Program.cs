/*
 * Hosts a single WindowsService instance in this process; ServiceBase.Run blocks until the service
 * stops.
 */
using System.ServiceProcess;

namespace SysMinStockAutoReq
{
    static class Program
    {
        /// <summary>
        /// Ana giriş noktası.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun = new ServiceBase[] 
			{ 
				new WindowsService() 
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}
