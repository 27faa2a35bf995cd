// Stands in for the Windows service manager: each installed service is a file named after the
// service, holding Stopped or Running, in the folder that SERVICES_DIR names ("services" when it
// is unset). A read-only file is a disabled service, which fails to start.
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
            if (new FileInfo(path).IsReadOnly)
                throw new InvalidOperationException("Cannot start service " + ServiceName);
            File.WriteAllText(path, ServiceControllerStatus.Running.ToString());
        }
    }
}
