namespace Velvizo.ModelerEngine.Designers.Main {
    /// <summary>
    /// Designer factory client
    /// </summary>
    public interface IDesignFactoryClient {
        /// <summary>
        /// Gets current package id
        /// </summary>
        /// <returns>Package id</returns>
        long GetCurrentPackageId();
    }
}
