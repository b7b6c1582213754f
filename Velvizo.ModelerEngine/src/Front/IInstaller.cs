using System.Collections.Generic;

using Velvizo.Standalone;
using Velvizo.Database;
using Velvizo.Database.Structure;
using Velvizo.ModelerEngine.Transport;
using Velvizo.Database.Manager;

namespace Velvizo.ModelerEngine.Front {
    /// <summary>
    /// Installer interface
    /// </summary>
    public interface IInstaller {

        /// <summary>
        /// Gets install info
        /// </summary>
        /// <returns>Setup info</returns>
        SetupInfo GetInstallInfo();

        /// <summary>
        /// Install database
        /// </summary>
        /// <param name="newInstance"> true to create a new database for install, false to upgrade an ald instance</param>
        /// <param name="info">Setup info</param>
        /// <param name="errorMessage">Error return</param>
        /// <returns>True on sucess</returns>
        bool Install(bool newInstance, SetupInfo info, out string errorMessage);

        /// <summary>
        /// Clear settings
        /// </summary>
        void ClearSettings();

        /// <summary>
        /// Uninstall database
        /// </summary>
        /// <param name="errorMessage">Error return</param>
        /// <returns>True on success</returns>
        bool Uninstall(out string errorMessage);

        /// <summary>
        /// List local server names
        /// </summary>
        /// <param name="adapterId">Adapter Id</param>
        /// <returns>Server names</returns>
        List<string> GetLocalServerList(DatabaseAdapterType adapterId);
    }
}
