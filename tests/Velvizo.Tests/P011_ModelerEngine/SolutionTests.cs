/*
 * Creates, renames and drops extra solutions next to the fixture's own, checking that the Firebird
 * database file follows each step. It also changes a solution database's structure and checks how
 * the session handles the resulting update prompt. Every name starts with the fixture's Prefix, so
 * the fixture's Dispose also drops any files a failed test leaves behind.
 */
using System.Linq;
using Velvizo.Database.Impact;
using Velvizo.Database.Manager;
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;
using Velvizo.ModelerEngine.Front;
using Xunit;

namespace Velvizo.Tests.P011_ModelerEngine
{
    [Collection(nameof(ModelerCollection))]
    public class SolutionTests
    {
        readonly ModelerFixture _f;
        public SolutionTests(ModelerFixture f) { _f = f; }

        /// <summary>
        /// Unlike the fixture's solution, this one is created without FillDefaults or an
        /// environment database, and its id is returned.
        /// </summary>
        long Create(string name)
        {
            var create = _f.Service.CommandFactory.CreateSolution();
            create.Request.Name = name;
            return _f.Run(create).Response.SolutionId;
        }

        [Fact]
        public void SolutionIsCreatedListedRenamedAndDropped()
        {
            var f = _f.Service.CommandFactory;
            long id = Create(_f.Prefix + "a");
            Assert.Contains(_f.Run(f.ListSolutions()).Response.Results, s => s.Id == id && s.Name == _f.Prefix + "a");
            var again = f.CreateSolution();
            again.Request.Name = _f.Prefix + "a";
            // Creating a second solution with the same name and creating one with an empty name
            // are both refused.
            _f.Refused(again);
            var empty = f.CreateSolution();
            empty.Request.Name = "";
            _f.Refused(empty);

            var rename = f.ModifySolution();
            rename.Request.SolutionId = id;
            rename.Request.NewName = _f.Prefix + "b";
            _f.Run(rename);
            // Renaming the solution renames its database: the "b" file exists and the "a" file no
            // longer does.
            Assert.True(_f.DatabaseExists(_f.Prefix + "b") && !_f.DatabaseExists(_f.Prefix + "a"));
            var taken = f.ModifySolution();
            taken.Request.SolutionId = id;
            // Renaming onto the fixture's solution name is refused.
            taken.Request.NewName = _f.SolutionName;
            _f.Refused(taken);

            // The fixture's solution, created with a test environment, cannot be dropped. The new
            // solution can, after which its database and list entry disappear and a repeated drop
            // is refused.
            var withEnvironment = f.DropSolution();
            withEnvironment.Request.SolutionId = _f.SolutionId;
            _f.Refused(withEnvironment);
            var drop = f.DropSolution();
            drop.Request.SolutionId = id;
            _f.Run(drop);
            Assert.False(_f.DatabaseExists(_f.Prefix + "b"));
            Assert.DoesNotContain(_f.Run(f.ListSolutions()).Response.Results, s => s.Id == id);
            _f.Refused(drop);
        }

        // A solution database whose structure differs from the engine's (here: one table more) is
        // updated when opened, once the session's UpdateSolutionRequest confirms it.
        [Fact]
        public void OpeningAnOlderSolutionAsksToUpdateItThenCloses()
        {
            long id = Create(_f.Prefix + "u");
            var adapter = DatabaseManager.CreateAdapter(_f.Node, DatabaseAdapterType.Firebird);
            // Rebuilds the specs from the database's current packages and tables, then adds table
            // 9999 "Extra" to the first package. The table gets one numeric primary-key field.
            // ImpactEngine applies the specs and the commit makes the database differ from the
            // engine's structure by that one table.
            using (var db = adapter.OpenDatabase(_f.Prefix + "u"))
            using (var tx = db.BeginTransaction())
            {
                var builder = StructureFactory.CreateDatabaseSpecsBuilder();
                foreach (var package in db.PackageNames) builder.AddPackage(package.Key, package.Value);
                foreach (long table in db.TablesPreview.Keys) builder.Specs.AddTable(db.GetTableSpecs(table));
                builder.AddTable(9999, "Extra", db.PackageNames.Keys.First());
                builder.AddField(9999, 1, "Id", DBDataTypes.DBTypeNumeric, 8, 0, false);
                builder.AddPrimaryKeyPosition(9999, 1);
                new ImpactEngine().ExecuteImpact(tx, builder.Specs);
                tx.Commit();
            }
            using (var session = Factory.OpenSession(_f.Node, out string error))
            {
                int asked = 0;
                bool confirm = false;
                // The handler counts each prompt and answers with the current value of confirm.
                // The first login is declined, so it fails and CurrentSolutionId stays 0.
                session.UpdateSolutionRequest += (s, e) => { asked++; e.Confirm = confirm; };
                Assert.False(session.LoginSolution(id, out error));
                Assert.Equal(0, session.CurrentSolutionId);
                confirm = true;
                Assert.True(session.LoginSolution(id, out error), error);
                Assert.Equal(id, session.CurrentSolutionId);
                // A second login to the already open solution fails, and so does id -1 after
                // CloseSolution. The count of 2 shows that neither of them raised the prompt.
                Assert.False(session.LoginSolution(id, out error));
                session.CloseSolution();
                Assert.Equal(0, session.CurrentSolutionId);
                Assert.False(session.LoginSolution(-1, out error));
                Assert.Equal(2, asked);
            }
            // The confirmed update removed table 9999, bringing the database back in line with the
            // engine.
            using (var db = DatabaseManager.CreateAdapter(_f.Node, DatabaseAdapterType.Firebird).OpenDatabase(_f.Prefix + "u"))
                Assert.False(db.TablesPreview.ContainsKey(9999));
        }
    }
}
