using System;
using System.ServiceProcess;

namespace Intel.SBA.Utils
{
    public static class WindowsServiceAPIs
    {
        public const string TaskSchedulerServiceName = "Schedule";

        /// <summary>
        /// Starts the service and waits until it runs; a timeout throws
        /// System.ServiceProcess.TimeoutException.
        /// </summary>
        public static void StartService(string serviceName, int timeoutInSeconds)
        {
            using (ServiceController service = new ServiceController(serviceName))
            {
                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(timeoutInSeconds));
            }
        }
    }
}
