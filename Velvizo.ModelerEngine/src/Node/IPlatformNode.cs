using System;

namespace Velvizo.ModelerEngine.Node {

    /// <summary>
    /// Server service interface
    /// </summary>
    public interface IPlatformNode : Velvizo.Execution.Node.IExecutionNode, Velvizo.CommonUI.ICommonNode {

        /// <summary>
        /// Creates a proxy to the local execution host.
        /// </summary>
        IHostProxy CreateHostProxy();

        /// <summary>
        /// Creates a controller for the host service.
        /// </summary>
        IServiceController CreateServiceController();

        /// <summary>
        /// Wraps an error text in an exception to throw back to the caller.
        /// </summary>
        Exception BuildFaultException(string error);

        /// <summary>
        /// Validate admin password
        /// </summary>
        /// <param name="error">Error return</param>
        /// <returns>True on success</returns>
        bool ValidateAdmin(out string error);
    }
}
