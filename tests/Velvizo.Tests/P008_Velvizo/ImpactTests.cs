/*
 * Exercises the structure impact on real databases. Specs(false) and Specs(true) describe a before
 * and an after structure that differ by every kind of change. Before creates a uniquely named
 * database, lets ImpactEngine build the before structure, adds rows, and registers a drop that
 * Dispose runs after each test. The calculator test compares the change lists that
 * ImpactCalculator finds; the engine test checks step order, descriptions, progress events, the
 * final structure and that the rows survive. Both run on MemoryDB and Firebird.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velvizo.Database.Impact;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Manager;
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;
using Xunit;
using Node = Velvizo.Windows.WinPlatform;

namespace Velvizo.Tests.P008_Velvizo
{
    /// <summary>
    /// The structure impact as the modeler runs it (install, create/open solution, deploy): a
    /// database built from the "before" specs, then brought to the "after" specs.
    /// </summary>
    public class ImpactTests : IDisposable
    {
        /// <summary>
        /// The cleanup actions queued by Before; Dispose runs them in the order they were added.
        /// </summary>
        readonly List<Action> _drops = new List<Action>();

        public void Dispose() => _drops.ForEach(drop => drop());

        [Fact]
        public void CreateAdapterGivesTheAdapterOfEachTypeAndRefusesOthers()
        {
            var types = new[] { DatabaseAdapterType.SqlServer, DatabaseAdapterType.PostgreSQL, DatabaseAdapterType.Firebird, DatabaseAdapterType.MemoryDB };
            Assert.Equal(new[] { "SQLServer", "PostgreSQL", "Firebird", "MemoryDB" }, types.Select(t => DatabaseManager.CreateAdapter(new Node(), t).Name));
            Assert.Throws<ArgumentException>(() => DatabaseManager.CreateAdapter(new Node(), DatabaseAdapterType.Unknown));
            // A bare 0 is refused as well, like Unknown.
            Assert.Throws<ArgumentException>(() => DatabaseManager.CreateAdapter(new Node(), 0));
            // the long form applies the connection data: PostgreSQL has no integrated login
            Assert.Throws<ArgumentException>(() => DatabaseManager.CreateAdapter(new Node(), DatabaseAdapterType.PostgreSQL, "127.0.0.1", true, null, null));
        }

        /// <summary>
        /// Before: packages 1 Main, 2 Old, 3 Sub; Parent(10) in Main, Child(20) in Main with three
        /// foreign keys to Parent, Gone(30) in Old. After: Old dropped, Sub renamed Sub2, New(4)
        /// added; Parent loses Note(3), widens Qty(4), gains Added(5), its indexes renamed (1),
        /// rebuilt (2), dropped (3), new (4), modified (5); Child renamed Kid and moved to Sub2, its
        /// key widened to (Id, Amount), its foreign keys renamed (1), modified (2), dropped (3),
        /// new (4); Gone dropped; Extra(40) new in New.
        /// </summary>
        static IDatabaseSpecs Specs(bool after)
        {
            var b = StructureFactory.CreateDatabaseSpecsBuilder();
            b.AddPackage(1, "Main");
            b.AddPackage(3, after ? "Sub2" : "Sub");
            // The third package is id 2 Old before and id 4 New after, so one package is dropped
            // and another is created.
            b.AddPackage(after ? 4 : 2, after ? "New" : "Old");
            b.AddTable(10, "Parent", 1);
            b.AddField(10, 1, "Id", DBDataTypes.DBTypeNumeric, 10, 0, false, true, 1);
            b.AddField(10, 2, "Name", DBDataTypes.DBTypeString, 20, 0, false);
            // Qty widens from 5,0 to 12,2; its values 1 and 2 must read back as 1.00 and 2.00.
            b.AddField(10, 4, "Qty", DBDataTypes.DBTypeNumeric, after ? 12 : 5, after ? 2 : 0, true);
            // Field 3 Note exists only before, and field 5 Added exists only after.
            b.AddField(10, after ? 5 : 3, after ? "Added" : "Note", DBDataTypes.DBTypeString, 5, 0, true);
            b.AddPrimaryKeyPosition(10, 1);
            Index(b, 1, after ? "IxName2" : "IxName", true, 2);
            // IxQty is the same on both sides, yet it covers the widened Qty, and the calculator
            // lists it among the rebuilt indexes.
            Index(b, 2, "IxQty", false, 4);
            Index(b, after ? 4 : 3, after ? "IxAdded" : "IxNote", false, after ? new[] { 5, 4 } : new[] { 3 });
            // Index 5 keeps its name but gains Qty, so it is modified.
            Index(b, 5, "IxNameQty", false, after ? new[] { 2, 4 } : new[] { 2 });
            b.AddTable(20, after ? "Kid" : "Child", after ? 3 : 1);
            b.AddField(20, 1, "Id", DBDataTypes.DBTypeNumeric, 10, 0, false);
            b.AddField(20, 2, "ParentId", DBDataTypes.DBTypeNumeric, 10, 0, true);
            b.AddField(20, 3, "Amount", DBDataTypes.DBTypeNumeric, 10, 2, false);
            b.AddField(20, 4, "OtherId", DBDataTypes.DBTypeNumeric, 10, 0, true);
            b.AddPrimaryKeyPosition(20, 1);
            // The key grows from (Id) to (Id, Amount).
            if (after) b.AddPrimaryKeyPosition(20, 3);
            ForeignKey(b, 20, 1, after ? "FkParent2" : "FkParent", 2);
            // FkOther moves from field 4 to field 2, so it is modified.
            ForeignKey(b, 20, 2, "FkOther", after ? 2 : 4);
            ForeignKey(b, 20, after ? 4 : 3, after ? "FkNew" : "FkDrop", 4);
            // Table 30 Gone exists only before, and table 40 Extra only after.
            long t = after ? 40 : 30;
            b.AddTable(t, after ? "Extra" : "Gone", after ? 4 : 2);
            b.AddField(t, 1, "Id", DBDataTypes.DBTypeNumeric, 10, 0, false, true, 1);
            b.AddField(t, 2, "ParentId", DBDataTypes.DBTypeNumeric, 10, 0, true);
            b.AddPrimaryKeyPosition(t, 1);
            // Each table that comes or goes has its own foreign key to Parent, named Fk30 or Fk40.
            ForeignKey(b, t, 1, "Fk" + t, 2);
            return b.Specs;
        }

        /// <summary>
        /// Every index goes on table 10, and all positions are ascending.
        /// </summary>
        static void Index(IDatabaseSpecsBuilder b, int id, string name, bool unique, params int[] fields)
        {
            b.AddIndex(10, id, name, unique);
            foreach (int f in fields) b.AddIndexPosition(10, id, f, false);
        }

        /// <summary>
        /// Every foreign key points at table 10 over a single field.
        /// </summary>
        static void ForeignKey(IDatabaseSpecsBuilder b, long table, int id, string name, int field)
        {
            b.AddForeignKey(table, id, name, 10);
            b.AddForeignKeyPosition(table, id, field);
        }

        /// <summary>A new database given the "before" structure by the engine, as Install and CreateSolution do, and rows.</summary>
        IConnection Before(DatabaseAdapterType type, string name)
        {
            // The adapter is created with no server and the integrated flag set.
            IAdapter adapter = DatabaseManager.CreateAdapter(new Node(), type, null, true, null, null);
            // Eight hex characters of a new GUID make each database name unique across runs.
            name += "_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            IConnection cnx = adapter.CreateDatabase(name, null);
            // The drop is queued before the impact runs, so Dispose removes the database even if a
            // later step throws; the connection is closed first.
            _drops.Add(() => { cnx.Close(); adapter.DropDatabase(name); });
            using (ITransaction tx = cnx.BeginTransaction())
            {
                // The engine, given only specs, builds the before structure in the new database.
                new ImpactEngine().ExecuteImpact(tx, Specs(false));
                tx.Commit();
            }
            using (ITransaction tx = cnx.BeginTransaction())
            {
                // Pairs of field id and value: Ann gets Note "x" and Qty 1.
                Insert(tx, 10, 2, "Ann", 3, "x", 4, 1m);
                Insert(tx, 10, 2, "Bob", 4, 2m);
                // Child 1 points at Parent 1 through ParentId and at Parent 2 through OtherId.
                Insert(tx, 20, 1, 1L, 2, 1L, 3, 1.5m, 4, 2L);
                Insert(tx, 20, 1, 2L, 2, 2L, 3, 2.5m);
                // The Gone row points at Parent 1; the table and its foreign key are dropped
                // later.
                Insert(tx, 30, 2, 1L);
                tx.Commit();
            }
            return cnx;
        }

        static void Insert(ITransaction tx, long table, params object[] pairs)
        {
            var row = new Dictionary<int, Cell>();
            // Pairs alternate a field id and a value; strings and longs are wrapped directly, and
            // any other value is unboxed as decimal, so an int value would throw
            // InvalidCastException.
            for (int i = 0; i < pairs.Length; i += 2)
                row[(int)pairs[i]] = pairs[i + 1] is string s ? (Cell)s : pairs[i + 1] is long l ? (Cell)l : (Cell)(decimal)pairs[i + 1];
            tx.GetTable(table).Editor.Insert(row, out _);
        }

        /// <summary>
        /// Joins with commas to give compact expected strings.
        /// </summary>
        static string Ids<T>(IEnumerable<T> ids) => string.Join(",", ids);

        [Theory]
        [InlineData(DatabaseAdapterType.MemoryDB)]
        [InlineData(DatabaseAdapterType.Firebird)]
        public void CalculatorFindsEveryKindOfChange(DatabaseAdapterType type)
        {
            IConnection cnx = Before(type, "p008calc");
            // Compares the open database against the after specs.
            ImpactSpecs r = new ImpactCalculator().Calculate(cnx, Specs(true));
            // Drop package 2, rename package 3 to Sub2, create package 4.
            Assert.Equal("2|3=Sub2|4", $"{Ids(r.DropPackages)}|{Ids(r.RenamePackages.Select(p => p.Key + "=" + p.Value))}|{Ids(r.NewPackages.Keys)}");
            // Drop 30; create 40; rename 20 to Kid; move 20 to package 3; modify 10 and 20.
            Assert.Equal("30|40|20=Kid|20=3|10,20", $"{Ids(r.DropTables)}|{Ids(r.NewTables.Keys)}|{Ids(r.RenameTables.Select(p => p.Key + "=" + p.Value))}|{Ids(r.MoveTables.Select(p => p.Key + "=" + p.Value))}|{Ids(r.ModifyTables.Keys)}");
            ImpactTableSpecs p10 = r.ModifyTables[10], c20 = r.ModifyTables[20];
            // fields dropped, modified, new; no key change; indexes dropped, renamed, new, modified, rebuilt
            Assert.Equal("3|4|5|True|3|IxName2|4|5|2,4,5", $"{Ids(p10.DropFields.Keys)}|{Ids(p10.ModifyFields.Keys)}|{Ids(p10.NewFields.Keys)}|{p10.PrimaryKeyImpact == null}|{Ids(p10.DropIndexes.Keys)}|{Ids(p10.RenameIndexes.Values)}|{Ids(p10.NewIndexes.Keys)}|{Ids(p10.ModifyIndexes.Keys)}|{Ids(p10.RebuildIndexes.Keys)}");
            // key (Id, Amount); foreign keys dropped, renamed, modified, new
            Assert.Equal("1,3|3|FkParent2|2|4", $"{Ids(c20.PrimaryKeyImpact.Positions.Select(p => p.FieldId))}|{Ids(c20.DropConstraints.Keys)}|{Ids(c20.RenameConstraints.Values)}|{Ids(c20.ModifyConstraints.Keys)}|{Ids(c20.NewConstraints.Keys)}");
        }

        [Theory]
        [InlineData(DatabaseAdapterType.MemoryDB)]
        [InlineData(DatabaseAdapterType.Firebird)]
        public void EngineOrdersAndRunsTheStepsKeepingTheRows(DatabaseAdapterType type)
        {
            IConnection cnx = Before(type, "p008run");
            IDatabaseSpecs after = Specs(true);
            var engine = new ImpactEngine();
            var analysis = new List<ImpactStepEventArgs>();
            var progress = new List<string>();
            var names = new HashSet<string>();
            // Analysis events are kept in order, and the last one gives the final step count.
            engine.AnalysisProgressUpdate += (s, e) => analysis.Add(e);
            engine.ExecuteProgressUpdate += (s, e) =>
            {
                progress.Add(e.CurrentStep + "/" + e.TotalSteps);
                // Takes a snapshot of package and table names at each progress event, so names
                // that exist only between steps can be checked after the run.
                names.UnionWith(cnx.PackageNames.Values.Concat(cnx.TablesPreview.Values.Select(t => t.Name)));
            };
            using (ITransaction tx = cnx.BeginTransaction())
            {
                ImpactSequence seq = engine.CalculateImpact(tx, after);
                Assert.Equal("9/9", analysis.Last().CurrentStep + "/" + analysis.Last().TotalSteps);
                // foreign keys first; packages and tables renamed and moved; per table: indexes,
                // key and fields out, then back in; new tables, then their foreign keys
                var kinds = seq.Steps.Select(s => s.GetType().Name).Where((k, i) => i == 0 || k != seq.Steps[i - 1].GetType().Name);
                Assert.Equal("DropForeignKey DropTable RenamePackage CreatePackage RenameTable MoveTable RenameFK DropPackage " +
                    "DropIndex RenameIndex DropField AlterField CreateField CreateIndex DropPrimaryKey CreatePrimaryKey CreateTable CreateForeignKey", string.Join(" ", kinds));
                // the modeler shows each step before it runs (hidden texts give only their markers)
                var shown = seq.Steps.Select(s => s.GetDescription(tx, after)).ToList();
                Assert.Contains("Main.Parent: drop column Note", shown);
                Assert.Contains("#38", shown);
                engine.ExecuteImpact(tx, seq);
                tx.Commit();
                // Progress fires once before the first step and once after each step, giving 0/N
                // through N/N.
                Assert.Equal(Enumerable.Range(0, seq.Steps.Count + 1).Select(i => i + "/" + seq.Steps.Count), progress);
            }
            // The snapshots caught these interim names during the run; the checks below show the
            // final packages and tables without them.
            Assert.Subset(names, new HashSet<string> { "DrOp_2", "TmP_3", "TmP_20" });
            Assert.Equal(new Dictionary<long, string> { [1] = "Main", [3] = "Sub2", [4] = "New" }, cnx.PackageNames);
            Assert.Equal(new long[] { 10, 20, 40 }, cnx.TablesPreview.Keys.OrderBy(k => k));
            // Each after table matches the specs read back from the database.
            Assert.All(after.Tables.Values, t => Assert.True(t.IsEqualTo(cnx.GetTableSpecs(t.Id)), t.Name));
            using (ITransaction tx = cnx.BeginTransaction())
                Assert.Empty(engine.CalculateImpact(tx, after).Steps);
            // Parent keeps its rows through the dropped Note and the widened Qty.
            Assert.Equal("Ann 1.00,Bob 2.00", string.Join(",", Read(cnx, 10, 2, 4)));
            // Kid keeps its rows and Amounts through the rename, the move and the wider key.
            Assert.Equal("1 1.50,2 2.50", string.Join(",", Read(cnx, 20, 2, 3)));
        }

        static IEnumerable<string> Read(IConnection cnx, long table, int f, int g)
        {
            // A cursor with no conditions. The first field is read as a string and the second as a
            // decimal, formatted with the invariant culture so the separator does not depend on
            // the machine.
            using (ICursor cur = cnx.CreateCursor(table, 0, 0))
            {
                cur.Specs.AddField(f);
                cur.Specs.AddField(g);
                cur.Open();
                var rows = new List<string>();
                while (cur.Next())
                {
                    cur.Read(1, out string a);
                    cur.Read(2, out decimal d);
                    rows.Add(a + " " + d.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
                }
                return rows;
            }
        }
    }
}
