/*
 * Moves objects between solutions. It lists the objects and dependencies of CModel's package,
 * exports Home and Lib to an XML file, and imports that file into a new solution through a second
 * session. The constructor calls CModel.Ensure, so the package and its objects exist before their
 * ids are read. The import is checked per object, with results keyed by package and object name,
 * because one object succeeds while the other fails.
 */
using System.IO;
using System.Linq;
using Velvizo.Database.Manager;
using Velvizo.ModelerEngine.Front;
using Xunit;

namespace Velvizo.Tests.P011_ModelerEngine
{
    [Collection(nameof(ModelerCollection))]
    public class TransportTests
    {
        readonly ModelerFixture _f;
        public TransportTests(ModelerFixture f) { _f = f; CModel.Ensure(f); }

        // A package's objects and a form's dependencies are listed; the form and the module it
        // calls go to an XML file and into another solution, where a folder already named Lib
        // refuses the module (another object type).
        [Fact]
        public void ObjectsListExportAndImportIntoAnotherSolution()
        {
            var objects = _f.Service.CommandFactory.ListPackageObjects();
            objects.Request.PackageId = CModel.PackageId;
            // Subset takes the listed names as the superset, so the package must hold at least
            // Lib, Home and Other and may hold more.
            Assert.Subset(_f.Run(objects).Response.Rows.Select(r => r.ObjectName).ToHashSet(), new[] { "Lib", "Home", "Other" }.ToHashSet());
            var dependencies = _f.Service.CommandFactory.ListDependencies();
            dependencies.Request.Objects.Add(CModel.HomeId);
            // Home must depend on exactly one object, Lib in package Cp, written as
            // package.object.
            Assert.Equal(new[] { "Cp.Lib" }, _f.Run(dependencies).Response.Rows.Select(r => r.PackageName + "." + r.ObjectName));

            string file = Path.Combine(Path.GetTempPath(), _f.Prefix + ".xml");
            var export = _f.Service.CommandFactory.ExportObjects();
            // Home and Lib are exported together, so the file carries the called module along with
            // the form.
            export.Request.Objects.AddRange(new[] { CModel.HomeId, CModel.LibId });
            export.Request.Path = file;
            _f.Run(export);

            // The target is a separate solution, named from the fixture prefix, with a Firebird
            // environment database.
            var solution = _f.Service.CommandFactory.CreateSolution();
            solution.Request.Name = _f.Prefix + "x";
            solution.Request.EnvironmentDatabase = DatabaseAdapterType.Firebird;
            long other = _f.Run(solution).Response.SolutionId;
            // A new session on the same node logs into that solution. Commands from its factory
            // then act there rather than in the fixture's solution.
            using (var session = Factory.OpenSession(_f.Node, out string error))
            {
                Assert.True(session.LoginSolution(other, out error), error);
                // The package is named Cp like the exported one, matching the result keys Cp.Home
                // and Cp.Lib.
                var package = session.CommandFactory.CreatePackage();
                package.Request.Name = "Cp";
                package.Request.Description = "";
                session.ExecuteDebug(package);
                // A folder named Lib is created first, so the imported Lib module meets an
                // existing object of another type.
                var folder = session.CommandFactory.CreateFolder();
                CModel.Place(folder.Request.ObjectInfo, "Lib", package.Response.PackageId);
                session.ExecuteDebug(folder);
                Assert.True(folder.Response.Success, folder.Response.UserErrorMessage);

                var import = session.CommandFactory.ImportObjects();
                import.Request.Path = file;
                session.ExecuteDebug(import);
                // The import as a whole reports success even though one of its objects fails: Home
                // is imported and Lib is not.
                Assert.True(import.Response.Success, import.Response.UserErrorMessage);
                Assert.True(import.Response.Results["Cp.Home"].Success, import.Response.Results["Cp.Home"].ErrorMessage);
                Assert.False(import.Response.Results["Cp.Lib"].Success);
                var imported = session.CommandFactory.ListPackageObjects();
                imported.Request.PackageId = package.Response.PackageId;
                session.ExecuteDebug(imported);
                // The object id that the import reports for Cp.Home must match the one in the new
                // package's listing.
                Assert.Contains(imported.Response.Rows, r => r.ObjectName == "Home" && r.ObjectId == import.Response.Results["Cp.Home"].ObjectId);
            }
            File.Delete(file);
        }
    }
}
