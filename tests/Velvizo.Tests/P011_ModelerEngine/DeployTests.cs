/*
 * Checks the database impact command: CalculateOnly returns steps without changing the
 * environment's Firebird database, CalculateAndExecute creates the new table there and stores the
 * compiled module, and environment id 1 is refused. Orders and Calc are created in a package of
 * their own before the impact is calculated.
 */
using System.Linq;
using Velvizo.Database.Manager;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Commands.Transport;
using Velvizo.ModelerEngine.Tables;
using Xunit;

namespace Velvizo.Tests.P011_ModelerEngine
{
    [Collection(nameof(ModelerCollection))]
    public class DeployTests
    {
        readonly ModelerFixture _f;
        public DeployTests(ModelerFixture f) { _f = f; }

        [Fact]
        public void DeployCalculatesThenExecutesTheImpact()
        {
            var f = _f.Service.CommandFactory;
            long packageId = _f.Package("Deploy");
            var table = f.CreateTable();
            table.BlankValues();
            new TableInfoBuilder(table.Request.TableInfo).AddFieldSelf(2, "Item", DBDataTypes.DBTypeString, 30, 0);
            CModel.Place(table.Request.ObjectInfo, "Orders", packageId);
            _f.Run(table);
            var module = f.CreateModule();
            CModel.Place(module.Request.ObjectInfo, "Calc", packageId);
            _f.Run(module);

            // The adapter opens the environment's database directly, outside the command, to see
            // what was really applied.
            var adapter = DatabaseManager.CreateAdapter(_f.Node, DatabaseAdapterType.Firebird);
            var calculate = f.DatabaseImpact();
            calculate.Request.EnvironmentId = _f.EnvironmentId;
            calculate.Request.Mode = ImpactMode.CalculateOnly;
            Assert.NotEmpty(_f.Run(calculate).Response.Steps);
            using (var db = adapter.OpenDatabase(_f.EnvironmentName))
                Assert.DoesNotContain(db.TablesPreview.Values, t => t.Name == "Orders");

            var execute = f.DatabaseImpact();
            execute.Request.EnvironmentId = _f.EnvironmentId;
            execute.Request.Mode = ImpactMode.CalculateAndExecute;
            _f.Run(execute);
            // A new adapter reads the database after execution.
            using (var db = DatabaseManager.CreateAdapter(_f.Node, DatabaseAdapterType.Firebird).OpenDatabase(_f.EnvironmentName))
            {
                Assert.Contains(db.TablesPreview.Values, t => t.Name == "Orders");
                Assert.Contains(db.ReadAllCompiled(), b => b.CompiledName == "Calc");
            }
            var missing = f.DatabaseImpact();
            // Environment id 1 is refused.
            missing.Request.EnvironmentId = 1;
            _f.Refused(missing);
        }
    }
}
