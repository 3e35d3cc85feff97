using System;
using System.ServiceProcess;

namespace Engine.Win
{
    public static class ServiceUtil
    {
        /// <summary>
        /// Whether the service (by default the program's own) is running; a service that isn't installed is not, nor
        /// is any where no service manager answers (Mono's ServiceController throws NotImplementedException).
        /// </summary>
        public static bool IsRunning(string serviceName = null)
        {
            try
            {
                using (var service = new ServiceController(serviceName ?? GlobalIdentifiers.SERVICE_NAME))
                    return service.Status == ServiceControllerStatus.Running;
            }
            catch (Exception e) when (e is InvalidOperationException || e is NotImplementedException)
            {
                return false;
            }
        }
    }
}
