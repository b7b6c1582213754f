using System.ServiceProcess;
using Velvizo.ModelerEngine.Node;

namespace Velvizo.Windows
{
    /// <summary>
    /// The service control manager's view of the service, through ServiceController (Windows
    /// only: Mono does not implement it, and a mono-service process is started and stopped from
    /// the shell).
    /// </summary>
    sealed class NodohostController : IServiceController
    {
        readonly ServiceController _controller;

        public NodohostController(string serviceName)
        {
            _controller = new ServiceController(serviceName);
        }

        // ServiceStatus takes the values of ServiceControllerStatus.
        public ServiceStatus Status => (ServiceStatus)_controller.Status;

        public void Refresh() => _controller.Refresh();
        public void Start() => _controller.Start();
        public void Stop() => _controller.Stop();
    }
}
