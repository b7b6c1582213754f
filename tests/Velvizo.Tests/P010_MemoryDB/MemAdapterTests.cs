/*
 * Exercises the in-memory database adapter through the interfaces the impact engine uses: database
 * lifecycle, structure changes inside a transaction and their rollback, cursors with joins and
 * conditions, row editing with constraint checks, compiled object storage and named locks. Specs
 * builds a two-table schema, and Db creates a named database from it, optionally filling rows, in
 * one committed transaction. Row, Where, Rows and Names are shorthands that build editor field
 * maps and where conditions and read column 1 of a cursor. A database created by one adapter is
 * opened by name from another, so each test uses its own database name.
 */
using System;
using System.Collections.Generic;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;
using Velvizo.MemoryDB.Adapter;
using Xunit;
using Op = Velvizo.Database.Operation.CursorConditionOperator;

namespace Velvizo.Tests.P010_MemoryDB
{
    public class MemAdapterTests
    {
        /// <summary>
        /// Table ids of Parent and Child, used by every builder call, GetTable and cursor below.
        /// </summary>
        const long P = 10, C = 20;

        // Parent(1 Id auto from 100, 2 Name, unique IxName); Child(1 Id auto, 2 ParentId, 3 Amount, FkParent).
        static IDatabaseSpecs Specs()
        {
            var b = StructureFactory.CreateDatabaseSpecsBuilder();
            b.AddPackage(1, "Main");
            b.AddTable(P, "Parent", 1);
            b.AddField(P, 1, "Id", DBDataTypes.DBTypeNumeric, 10, 0, false, true, 100);
            b.AddField(P, 2, "Name", DBDataTypes.DBTypeString, 20, 0, false);
            b.AddPrimaryKeyPosition(P, 1);
            b.AddIndex(P, 1, "IxName", true);
            b.AddIndexPosition(P, 1, 2, false);
            b.AddTable(C, "Child", 1);
            b.AddField(C, 1, "Id", DBDataTypes.DBTypeNumeric, 10, 0, false, true, 1);
            // ParentId is Child's only nullable field, which lets Db insert a child with no parent
            // and still satisfy FkParent.
            b.AddField(C, 2, "ParentId", DBDataTypes.DBTypeNumeric, 10, 0, true);
            b.AddField(C, 3, "Amount", DBDataTypes.DBTypeNumeric, 10, 2, false);
            b.AddPrimaryKeyPosition(C, 1);
            // Foreign key 1 of Child references Parent, and its one position maps Child field 2
            // onto Parent's single-field primary key.
            b.AddForeignKey(C, 1, "FkParent", P);
            b.AddForeignKeyPosition(C, 1, 2);
            return b.Specs;
        }

        // Builds the tables as the impact engine does; rows: Cid 100, Ann 101, Bob 102; children 1..4.
        static IConnection Db(string name, bool rows = true)
        {
            var specs = Specs();
            var cnx = MemFactory.CreateAdapter().CreateDatabase(name, null);
            using (var tx = cnx.BeginTransaction())
            {
                // The package comes first and the foreign key is added only once both tables
                // exist, on the table object CreateTable returns, with Parent's specs as its
                // target.
                tx.CreatePackage(specs, 1);
                tx.CreateTable(specs, P, false);
                tx.CreateTable(specs, C, false).CreateForeignKey(specs.Tables[C].ForeignKeys[1], specs.Tables[P]);
                if (rows)
                {
                    // Each insert gives only field 2 and lets auto-numbering fill the Id;
                    // insertion order differs from alphabetical order, so reading by primary key
                    // and reading by IxName give different sequences.
                    foreach (var n in new[] { "Cid", "Ann", "Bob" }) tx.GetTable(P).Editor.Insert(Row(2, n), out _);
                    var ed = tx.GetTable(C).Editor;
                    // Children 1 and 2 belong to Ann (101) and child 3 to Bob (102); child 4 sets
                    // only Amount, so its ParentId stays null. Amounts are 1.5, 2.5, 3.25 and 4.
                    ed.Insert(Row(2, 101L, 3, 1.5m), out _);
                    ed.Insert(Row(2, 101L, 3, 2.5m), out _);
                    ed.Insert(Row(2, 102L, 3, 3.25m), out _);
                    ed.Insert(Row(3, 4m), out _);
                }
                tx.Commit();
            }
            return cnx;
        }

        /// <summary>
        /// Builds a field-id to value map with one or two entries, using Cell's implicit
        /// conversions from the literals; a g of 0 leaves out the second pair, so Row(2, "Ann")
        /// gives {2: "Ann"} and Row(2, 101L, 3, 1.5m) gives {2: 101, 3: 1.5}.
        /// </summary>
        static Dictionary<int, Cell> Row(int f, Cell v, int g = 0, Cell w = null)
        {
            var d = new Dictionary<int, Cell> { [f] = v };
            if (g > 0) d[g] = w;
            return d;
        }

        /// <summary>
        /// Wraps one condition in the list form that UpdateAsync and DeleteAsync take.
        /// </summary>
        static List<WhereConditionSpecs> Where(int f, Op op, Cell v) =>
            new List<WhereConditionSpecs> { new WhereConditionSpecs { FieldId = f, Operator = op, Value = v } };

        // Column 1 of every row, as text.
        static List<string> Rows(IConnection cnx, long table, int indexId, Action<CursorSpecs> setup)
        {
            var list = new List<string>();
            // A limit of 0 returns every row, as the three-name results below show.
            using (var cur = cnx.CreateCursor(table, indexId, 0))
            {
                // The specs are filled before Open, so fields, joins and conditions are in place
                // when the cursor runs; numeric ids come back as text, for example "1" and "2".
                setup(cur.Specs);
                cur.Open();
                while (cur.Next()) { cur.Read(1, out string s); list.Add(s); }
            }
            return list;
        }

        /// <summary>
        /// Selects Parent's Name as column 1 and then applies any extra conditions; index 0 is the
        /// primary key and index 1 is IxName.
        /// </summary>
        static List<string> Names(IConnection cnx, int indexId, Action<CursorSpecs> more = null) =>
            Rows(cnx, P, indexId, s => { s.AddField(2); more?.Invoke(s); });

        [Fact]
        public void CreateOpenCheckRenameDropDatabase()
        {
            var ad = MemFactory.CreateAdapter();
            // The database outlives the connection that created it: after Close it can still be
            // checked and opened by name.
            ad.CreateDatabase("DbOne", null).Close();
            Assert.True(ad.CheckDatabase("DbOne"));
            Assert.Equal("DbOne", ad.OpenDatabase("DbOne").Name);
            ad.RenameDatabase("DbOne", "DbTwo");
            Assert.False(ad.CheckDatabase("DbOne"));
            // A new adapter finds the renamed database.
            Assert.Equal("DbTwo", MemFactory.CreateAdapter().OpenDatabase("DbTwo").Name);
            ad.DropDatabase("DbTwo");
            Assert.False(ad.CheckDatabase("DbTwo"));
            // Once dropped, the database can no longer be opened, and the exception is an
            // InvalidOperationException or a subtype of it.
            Assert.ThrowsAny<InvalidOperationException>(() => ad.OpenDatabase("DbTwo"));
        }

        [Fact]
        public void StructureChangesApplyAndRollBack()
        {
            var cnx = Db("DbStruct");
            // Copies are taken so the comparison after rollback is made against the old specs and
            // not against objects the changes may alter.
            var before = new[] { cnx.GetTableSpecs(P).GetCopy(), cnx.GetTableSpecs(C).GetCopy() };
            var tx = cnx.BeginTransaction();
            // A fresh specs object gains package 2 so CreatePackage can read it; MoveTable then
            // needs that package to exist.
            var target = Specs();
            target.AddPackage(2, "Other");
            tx.CreatePackage(target, 2);
            tx.RenamePackage(1, "Main2");
            tx.RenameTable(P, "Parent2");
            tx.MoveTable(C, 2);
            var parent = tx.GetTable(P);
            var note = StructureFactory.CreateFieldSpecs();
            note.Id = 3; note.Name = "Note"; note.DataType = DBDataTypes.DBTypeString; note.MaxLength = 9;
            parent.CreateField(note);
            parent.RenameIndex(1, "IxName2");
            var ix = StructureFactory.CreateIndexSpecs(); ix.Id = 2; ix.Name = "IxNote"; ix.AppendPosition(3, true);
            parent.CreateIndex(ix);
            // The foreign key that references Parent's primary key is dropped before that key is
            // replaced with a descending one.
            tx.GetTable(C).DropForeignKey(1);
            var pk = StructureFactory.CreatePrimaryKeySpecs(); pk.AppendPosition(1, true);
            parent.DropPrimaryKey();
            parent.CreatePrimaryKey(pk);
            // Reads go through the connection yet see the open transaction's structure; index 2 is
            // the new IxNote on field 3.
            Assert.Equal(new[] { "", "", "" }, Rows(cnx, P, 2, c => c.AddField(3))); // the new not-null field got its default
            Assert.Equal(new[] { "Bob", "Ann", "Cid" }, Names(cnx, 0));  // descending key
            // TablesPreview and PackageNames reflect the uncommitted rename and drop until the
            // rollback.
            tx.DropTable(C);
            Assert.Equal("Main2", cnx.PackageNames[1]);
            Assert.Equal("Parent2", cnx.TablesPreview[P].Name);
            Assert.False(cnx.TablesPreview.ContainsKey(C));
            // Rollback restores package names, Child's package, both table specs, the key order
            // and the foreign key.
            tx.Rollback();
            Assert.Equal(new Dictionary<long, string> { [1] = "Main" }, cnx.PackageNames);
            Assert.Equal(1, cnx.TablesPreview[C].PackageId);
            Assert.True(before[0].IsEqualTo(cnx.GetTableSpecs(P)));
            Assert.True(before[1].IsEqualTo(cnx.GetTableSpecs(C)));
            Assert.Equal(new[] { "Cid", "Ann", "Bob" }, Names(cnx, 0)); // ascending key again
            var ed = cnx.BeginTransaction().GetTable(C).Editor;        // the foreign key holds again
            // ParentId 999 matches no Parent row, so the restored FkParent refuses the insert and
            // its name appears in the message.
            Assert.Contains("FkParent", Assert.ThrowsAny<Exception>(() => ed.Insert(Row(2, 999L, 3, 1m), out _)).Message);
        }

        [Fact]
        public void CursorReadsFieldsJoinsConditionsOffsetLimit()
        {
            var cnx = Db("DbCursor");
            // Cursor on Child's primary key with a limit of 1.
            using (var cur = cnx.CreateCursor(C, 0, 1))
            {
                cur.Specs.AddFieldRange(1, 3);
                // Joins Parent through foreign key 1 under the view name "P" and adds Parent field
                // 2 (Name) to the row.
                cur.Specs.BaseView.AddForeignKey("P", 1).Fields.Add(2);
                // Amount >= 2 keeps children 2 (2.5), 3 (3.25) and 4 (4); Offset 1 skips child 2,
                // so the single row is child 3, whose parent 102 is Bob.
                cur.Specs.AddCondition(3, Op.EqualOrHigher, 2m);
                cur.Specs.Offset = 1;
                cur.Open();
                Assert.True(cur.Next());
                cur.Read(1, out long id);
                cur.Read(3, out decimal amount);
                Assert.Equal(3L, id);
                Assert.Equal(3.25m, amount);
                // the runtime names a column <view>_<field> and reads it by 0-based ordinal
                Assert.Equal("Bob", (string)cur.Value(cur.GetValueOrdinal("P_2"), DBDataTypes.DBTypeString));
                Assert.False(cur.Next()); // limit 1
            }
            // A condition on the joined view keeps Ann's children, ids 1 and 2; child 4, with a
            // null ParentId, has no joined row to match.
            Assert.Equal(new[] { "1", "2" }, Rows(cnx, C, 0, c => { c.AddField(1); c.BaseView.AddForeignKey("P", 1).AddCondition(2, Op.Equal, "Ann"); }));
            Assert.Equal(new[] { "Ann", "Bob", "Cid" }, Names(cnx, 1)); // secondary index order
            Assert.Equal(new[] { "Bob" }, Names(cnx, 1, s => s.AddCondition(2, Op.Like, "B%")));
            // 100 < Id <= 102 leaves Ann (101) and Bob (102).
            Assert.Equal(new[] { "Ann", "Bob" }, Names(cnx, 0, s => { s.AddCondition(1, Op.Higher, 100); s.AddCondition(1, Op.LowerOrEqual, 102); }));
            Assert.Equal(new[] { "Ann" }, Names(cnx, 0, s => s.AddEqualCondition(1, 101)));
        }

        [Fact]
        public void EditorInsertsUpdatesDeletesAndRefusesViolations()
        {
            // Starts with empty tables, so auto-numbering begins at Parent's start value, 100.
            var cnx = Db("DbEdit", false);
            var tx = cnx.BeginTransaction();
            var ed = tx.GetTable(P).Editor;
            ed.Insert(Row(2, "Ann"), out long first);
            Assert.Equal(100L, first);
            // InsertAsync hands the new id back through its task result.
            Assert.Equal(101L, ed.InsertAsync(Row(2, "Bob")).Result);
            ed.Insert(Row(2, "Cid"), out _);
            tx.GetTable(C).Editor.Insert(Row(2, 101L, 3, 1m), out _);
            tx.GetTable(C).Editor.Insert(Row(3, 2m), out long orphan);    // no parent: an update of the amount leaves it unset
            // Field 1 names the row to update by primary key; only Amount is changed.
            tx.GetTable(C).Editor.Update(Row(1, orphan, 3, 5m));
            // A second "Ann" breaks the unique IxName, and the message names the index.
            Assert.Contains("IxName", Assert.ThrowsAny<Exception>(() => ed.Insert(Row(2, "Ann"), out _)).Message);
            Assert.Contains("FkParent", Assert.ThrowsAny<Exception>(() => tx.GetTable(C).Editor.Insert(Row(2, 7L, 3, 1m), out _)).Message);
            // Bob (101) still has a child row referencing him, so the delete is refused with a
            // message about inbound references.
            Assert.Contains("inbound", Assert.ThrowsAny<Exception>(() => ed.Delete(Row(1, 101L))).Message);
            ed.Update(Row(1, 100L, 2, "Amy"));
            // Updates by where condition rather than by key.
            ed.UpdateAsync(Row(2, "Cy"), Where(2, Op.Equal, "Cid")).Wait();
            // Read by primary key: Amy 100, Bob 101, Cy 102, seen through the connection before
            // the commit.
            Assert.Equal(new[] { "Amy", "Bob", "Cy" }, Names(cnx, 0));
            ed.Delete(Row(1, 100L));
            // Amy was deleted by key and Cy matches "C%", so only Bob remains after the commit.
            ed.DeleteAsync(Where(2, Op.Like, "C%")).Wait();
            tx.Commit();
            Assert.Equal(new[] { "Bob" }, Names(cnx, 0));
        }

        [Fact]
        public void CompiledObjectsStoreFindReadDrop()
        {
            var cnx = Db("DbCompiled", false);
            var tx = cnx.BeginTransaction();
            tx.CopyCompiled(new BinarySpecs { CompiledId = 5, PackageId = 1, CompiledName = "Form1", CompileType = 2, Bytecode = new byte[] { 1, 2, 3 } });
            tx.Commit();
            // FindCompiled looks an object up by package id and name and returns its id for
            // ReadCompiled.
            Assert.True(cnx.FindCompiled(1, "Form1", out long id));
            Assert.Equal(new byte[] { 1, 2, 3 }, cnx.ReadCompiled(id).Bytecode);
            Assert.Single(cnx.ReadAllCompiled());
            tx = cnx.BeginTransaction();   // another id under a taken name is refused and not kept
            // Another id under the name Form1 in the same package is refused; after the rollback a
            // single object remains.
            Assert.ThrowsAny<Exception>(() => tx.CopyCompiled(new BinarySpecs { CompiledId = 6, PackageId = 1, CompiledName = "Form1", CompileType = 2, Bytecode = new byte[0] }));
            tx.Rollback();
            Assert.Single(cnx.ReadAllCompiled());
            // Rollback runs first, so the object is still there to be deleted by the commit pass.
            foreach (var commit in new[] { false, true })
            {
                tx = cnx.BeginTransaction();
                tx.DeleteCompiled(5);
                if (commit) tx.Commit(); else tx.Rollback();
                Assert.Equal(!commit, cnx.FindCompiled(1, "Form1", out _));
            }
            Assert.Empty(cnx.ReadAllCompiled());
        }

        [Fact]
        public void NamedLocksAreHeldPerConnection()
        {
            // Two connections to one database, from separate adapters.
            var one = MemFactory.CreateAdapter().CreateDatabase("DbLocks", null);
            var two = MemFactory.CreateAdapter().OpenDatabase("DbLocks");
            using (var held = one.LockTable.TryLock("P010Lock"))
            {
                Assert.True(held.LockAcquired);
                // The second connection cannot take a lock the first holds.
                Assert.False(two.LockTable.TryLock("P010Lock").LockAcquired);
                // Reading the lock reports the machine and user of its holder.
                Assert.True(two.LockTable.TryReadLock("P010Lock", out var details));
                Assert.Equal(Environment.MachineName, details.Host);
                Assert.Equal(Environment.UserName, details.User);
            }
            // Disposing the held lock released it.
            Assert.True(two.LockTable.TryLock("P010Lock").LockAcquired);
            Assert.True(two.LockTable.TryLock("P010Lock").LockAcquired);   // taken twice, closing still frees it
            two.Close();
            // Closing the connection released its lock, so no holder is found.
            Assert.False(one.LockTable.TryReadLock("P010Lock", out _));
        }
    }
}
