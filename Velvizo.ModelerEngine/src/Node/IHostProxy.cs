using Velvizo.ModelerEngine.Transport;
using Velvizo.ModelerEngine.Solution;
using Velvizo.Standalone.Settings;

namespace  Velvizo.ModelerEngine.Node {

    /// <summary>
    /// Server service interface
    /// </summary>
    public interface IHostProxy {
        
        /// <summary>
        /// Opened state
        /// </summary>
        bool IsOpen { get; }

        /// <summary>
        /// Gets user name
        /// </summary>
        /// <returns>User name</returns>
        string GetUserName();

        /// <summary>
        /// Abort connection
        /// </summary>
        void Abort();

        /// <summary>
        /// Ping connection
        /// </summary>
        void Ping();

        /// <summary>
        /// Close connection
        /// </summary>
        void Close();

        /// <summary>
        /// Test session settings
        /// </summary>
        /// <param name="site">Session</param>
        /// <param name="error">Error return</param>
        /// <returns>True on success</returns>
        bool TestConnection(SiteRecord site, out string error);

        /// <summary>
        /// Load settings
        /// </summary>
        /// <returns>Settings</returns>
        VelvizoSettings LoadSettings();

        /// <summary>
        /// Add bucket
        /// </summary>
        /// <param name="site">Added bucket</param>
        void AddBucket(BaseBucket site);

        /// <summary>
        /// Modify bucket
        /// </summary>
        /// <param name="name">Name to be changed</param>
        /// <param name="site">New settings</param>
        void ModifyBucket(string name, BaseBucket site);

        /// <summary>
        /// Remove bucket by name
        /// </summary>
        /// <param name="name">Name</param>
        void DeleteBucket(string name);

        /// <summary>
        /// Start running service for bucket
        /// </summary>
        /// <param name="bucketName">Bucket name</param>
        void Start(string bucketName);

        /// <summary>
        /// Stop running service for bucket
        /// </summary>
        /// <param name="bucketName">Bucket name</param>
        void Stop(string bucketName);
    }
}
