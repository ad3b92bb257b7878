/*
 * Runs one service under the Windows service control manager; ServiceBase.Run blocks until the
 * service stops.
 */
#region

using System.ServiceProcess;

#endregion

namespace ZalraVo.Common
{
    public static class WinServiceLauncher
    {
        public static void Launch(string consoleTitle, ServiceBase service)
        {
            ServiceBase[] ServicesToRun;

            ServicesToRun = new ServiceBase[]
                    {
                        service
                    };

            ServiceBase.Run(ServicesToRun);
        }
    }
}
