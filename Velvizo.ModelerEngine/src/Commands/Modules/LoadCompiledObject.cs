/*
 * Makes sure a compiled object is present in a CompiledSystem supplied by the caller. The
 * environment record is read from the master database, and then that environment's own database is
 * opened through the adapter for the service's node. If the name is already in the system's
 * package, nothing is loaded. Otherwise the package id and the compiled object id are looked up by
 * name, and the object is loaded into the system. A missing package or object produces Success
 * false with a message naming it.
 */
using Velvizo.Database.Interfaces;
using Velvizo.Execution.Compiling.Deployment.Blocks;
using Velvizo.Execution.Server.Front;
using Velvizo.ModelerEngine.Front;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Commands.Modules;

public sealed class LoadCompiledObject : ICommand {
    private readonly Service _service;
    private EnvironmentRecord _environment;
    public RequestInfo Request { get; }
    public ResponseInfo Response { get; }

    public IResponse GetResponse() => Response;

    internal LoadCompiledObject(Service service) {
        Request = new RequestInfo();
        Response = new ResponseInfo();
        _service = service;
    }

    public void Execute() {
        // The master connection is closed before the environment database is opened; only the
        // environment record is kept from it.
        using (IConnection db = _service.OpenMaster()) {
            _environment = EnvironmentRecord.ReadFromMaster(db, Request.EnvironmentId);
        }

        using (IConnection db = _environment.GetAdapter(_service.Node).OpenDatabase(_environment.Name)) {
            Response.Success = LoadCompiled(db, out string error);
            Response.UserErrorMessage = error;
        }
    }

    /// <summary>
    /// Every return path sets error, with an empty string on success, so UserErrorMessage is
    /// assigned whenever Execute completes.
    /// </summary>
    private bool LoadCompiled(IConnection db, out string error) {
        if (AlreadyLoaded()) {
            error = "";
            return true;
        }

        long packageId;
        if (!GetPackageId(db, out packageId)) {
            error = $"{Request.PackageName} package not found for {Request.ModuleName} module";
            return false;
        }

        long objectId;
        if (!FindObject(db, packageId, out objectId)) {
            error = $"{Request.ModuleName} module not found";
            return false;
        }

        LoadObject(db, objectId);

        error = "";
        return true;
    }

    private bool AlreadyLoaded() {
        string name = Request.ModuleName;
        CompiledPackage? package;
        // When PackageName is not a key of System.Packages, the object counts as not loaded and
        // the database lookup follows.
        return Request.System.Packages.TryGetValue(Request.PackageName, out package) &&
               PackageContainsName(name, package);
    }

    /// <summary>
    /// A name counts as loaded if it matches any image library, module, style or table in the
    /// package, not only a module.
    /// </summary>
    private static bool PackageContainsName(string name, CompiledPackage package) {
        return
            package.ImageLibs.ContainsName(name)
            || package.Modules.ContainsName(name)
            || package.Styles.ContainsName(name)
            || package.ContainsTable(name)
        ;
    }

    private bool GetPackageId(IConnection db, out long packageId) {
        return db.FindPackage(Request.PackageName, out packageId);
    }

    private bool FindObject(IConnection db, long packageId, out long objectId) {
        return db.FindCompiled(packageId, Request.ModuleName, out objectId);
    }

    private void LoadObject(IConnection db, long objectId) {
        CompiledObjectsLoader.LoadCompiledObject(db, objectId, Request.System);
    }

    public class RequestInfo {
        /// <summary>The package in which to look for the module</summary>        
        public string? PackageName { get; set; }

        /// <summary>The name of the module or to lookup</summary>
        public string? ModuleName { get; set; }

        /// <summary> The environment in which to perform the operation </summary>
        public long EnvironmentId { get; set; }

        /// <summary>The system in which to load the object</summary>
        public CompiledSystem? System { get; set; }
    }

    public class ResponseInfo : IResponse {
        public bool   Success          { get; set; }
        public string UserErrorMessage { get; set; }
    }
}
