// Stands in for the Windows service manager where there is none: each installed service is a file
// named after the service, holding Stopped or Running, in the folder that SERVICES_DIR names
// ("services" here when it is unset).
using System.IO;
using System.Linq;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4,
    }

    public class ServiceController
    {
        private readonly string path;

        private ServiceController(string path)
        {
            this.path = path;
        }

        public string ServiceName => Path.GetFileName(path);

        public ServiceControllerStatus Status => Enum.Parse<ServiceControllerStatus>(File.ReadAllText(path).Trim());

        public static ServiceController[] GetServices()
        {
            // A missing folder throws, as an unreachable service manager would.
            var folder = Environment.GetEnvironmentVariable("SERVICES_DIR") ?? "services";
            return Directory.GetFiles(folder).Select(f => new ServiceController(f)).ToArray();
        }

        public void Start()
        {
            File.WriteAllText(path, ServiceControllerStatus.Running.ToString());
        }
    }
}
