namespace Velvizo.ModelerEngine.Node {
    /// <summary>
    /// Service status
    /// </summary>
    public enum ServiceStatus {
        /// <summary>
        /// Stopped
        /// </summary>
        Stopped = 1,
        /// <summary>
        /// Starting
        /// </summary>
        StartPending = 2,
        /// <summary>
        /// Stopping
        /// </summary>
        StopPending = 3,
        /// <summary>
        /// Running
        /// </summary>
        Running = 4,
        /// <summary>
        /// Continuing
        /// </summary>
        ContinuePending = 5,
        /// <summary>
        /// Pausing
        /// </summary>
        PausePending = 6,
        /// <summary>
        /// Paused
        /// </summary>
        Paused = 7
    }

    /// <summary>
    /// Service controller
    /// </summary>
    public interface IServiceController {
        /// <summary>
        /// Gets current service status
        /// </summary>
        ServiceStatus Status { get; }
        /// <summary>
        /// Refresh service controller state
        /// </summary>
        void Refresh();
        /// <summary>
        /// Start the service
        /// </summary>
        void Start();
        /// <summary>
        /// Stop the service
        /// </summary>
        void Stop();
    }
}
