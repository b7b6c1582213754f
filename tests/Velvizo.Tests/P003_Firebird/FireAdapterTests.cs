/*
 * Runs the Firebird adapter against embedded database files named uniquely for each test. The
 * tests cover database create, check, rename and drop; structure changes read back by a second
 * adapter; row edits with autonumbers; cursor filters and joins; stored compiled objects; and
 * named locks. Build describes a Customer table and an Invoice table that refers to it.
 * CreateWithTables creates the test database with both tables and returns the open connection.
 * Dispose drops the test name and its "b" variant if they exist, which covers the renamed and
 * second databases the tests make.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Velvizo.Adapters.Firebird;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;
using Velvizo.Windows;
using Xunit;

namespace Velvizo.Tests.P003_Firebird
{
    /// <summary>Each test makes its own database file (embedded Firebird) and drops it.</summary>
    public class FireAdapterTests : IDisposable
    {
        private readonly IAdapter _adapter = FireFactory.CreateAdapter(new WinPlatform());
        /// <summary>
        /// Eight hex characters of a GUID keep each test's file name distinct.
        /// </summary>
        private readonly string _name = "vt_" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public void Dispose()
        {
            foreach (string name in new[] { _name, _name + "b" })
                if (_adapter.CheckDatabase(name))
                    _adapter.DropDatabase(name);
        }

        /// <summary>Sales.Customer (Id autonumber, Name) and Sales.Invoice (Id autonumber from
        /// 100, CustomerId indexed and referring to Customer, Total).</summary>
        private static IDatabaseSpecsBuilder Build()
        {
            IDatabaseSpecsBuilder b = StructureFactory.CreateDatabaseSpecsBuilder();
            b.AddPackage(1, "Sales");
            b.AddTable(10, "Customer", 1);
            b.AddField(10, 1, "Id", DBDataTypes.DBTypeNumeric, 10, 0, false, true, 1);
            b.AddField(10, 2, "Name", DBDataTypes.DBTypeString, 50, 0, false);
            b.AddPrimaryKeyPosition(10, 1);
            b.AddTable(20, "Invoice", 1);
            b.AddField(20, 1, "Id", DBDataTypes.DBTypeNumeric, 10, 0, false, true, 100);
            b.AddField(20, 2, "CustomerId", DBDataTypes.DBTypeNumeric, 10, 0, true);
            b.AddField(20, 3, "Total", DBDataTypes.DBTypeNumeric, 12, 2, true);
            b.AddPrimaryKeyPosition(20, 1);
            b.AddIndex(20, 1, "ixCustomer", false);
            b.AddIndexPosition(20, 1, 2, false);
            b.AddForeignKey(20, 1, "fkCustomer", 10);
            b.AddForeignKeyPosition(20, 1, 2);
            return b;
        }

        /// <summary>
        /// The returned connection stays open, and the caller disposes it.
        /// </summary>
        private IConnection CreateWithTables(IDatabaseSpecs specs)
        {
            IConnection cnx = _adapter.CreateDatabase(_name, null);
            using (ITransaction tx = cnx.BeginTransaction())
            {
                tx.CreatePackage(specs, 1);
                tx.CreateTable(specs, 10, true);
                tx.CreateTable(specs, 20, true);
                tx.Commit();
            }
            return cnx;
        }

        /// <summary>
        /// The editor reports the new row's autonumber through its out parameter, and Insert
        /// returns it.
        /// </summary>
        private static long Insert(ITransaction tx, long table, Dictionary<int, Cell> values)
        {
            tx.GetTable(table).Editor.Insert(values, out long id);
            return id;
        }

        [Fact]
        public void DatabasesAreCreatedCheckedRenamedAndDropped()
        {
            // Empty connection data with the flag true is accepted; the same with false and a user
            // and password is refused.
            _adapter.SetConnectionData("", true, null, null);
            Assert.Throws<ArgumentException>(() => _adapter.SetConnectionData("", false, "u", "p"));
            _adapter.CreateDatabase(_name, null).Dispose();
            // Creating a database that already exists throws.
            Assert.ThrowsAny<Exception>(() => _adapter.CreateDatabase(_name, null));
            // After the rename only the new name exists, and opening it shows no tables.
            _adapter.RenameDatabase(_name, _name + "b");
            Assert.False(_adapter.CheckDatabase(_name));
            using (IConnection cnx = _adapter.OpenDatabase(_name + "b"))
                Assert.Empty(cnx.TablesPreview);
            _adapter.DropDatabase(_name + "b");
            Assert.False(_adapter.CheckDatabase(_name + "b"));

            // a dropped name made anew has none of the dropped database's tables
            CreateWithTables(Build().Specs).Dispose();
            _adapter.OpenDatabase(_name).Dispose();
            _adapter.DropDatabase(_name);
            using (IConnection cnx = _adapter.CreateDatabase(_name, null))
                Assert.Empty(cnx.TablesPreview);
        }

        [Fact]
        public void StructureChangesAreReadBackFromTheMaps()
        {
            // The target spec adds field 4 Note, the unique index ixNote on it, and a second
            // foreign key fkPayer on CustomerId. The changes below bring the database to this
            // spec.
            IDatabaseSpecsBuilder target = Build();
            target.AddField(20, 4, "Note", DBDataTypes.DBTypeString, 20, 0, false);
            target.AddIndex(20, 2, "ixNote", true);
            target.AddIndexPosition(20, 2, 4, true);
            target.AddForeignKey(20, 2, "fkPayer", 10);
            target.AddForeignKeyPosition(20, 2, 2);
            using (IConnection cnx = CreateWithTables(Build().Specs))
            using (ITransaction tx = cnx.BeginTransaction())
            {
                ITable invoice = tx.GetTable(20);
                invoice.CreateField(target.Specs.Tables[20].Fields[4]);
                invoice.CreateIndex(target.Specs.Tables[20].Indexes[2]);
                invoice.CreateForeignKey(target.Specs.Tables[20].ForeignKeys[2], target.Specs.Tables[10]);
                // Only key 1 is renamed, so fkPayer keeps its name.
                invoice.RenameForeignKey(1, "fkClient");   // leaves the other key's name
                tx.RenameTable(20, "Bill");
                tx.Commit();
            }
            // The expected Invoice spec is given the names the renames produced.
            ITableSpecs bill = target.Specs.Tables[20];
            bill.Name = "Bill";
            bill.ForeignKeys[1].Name = "fkClient";
            // A new adapter reads the structure from the file itself, not from anything the first
            // adapter still holds.
            IAdapter fresh = FireFactory.CreateAdapter(new WinPlatform());
            using (IConnection cnx = fresh.OpenDatabase(_name))
            {
                Assert.Equal("Sales", cnx.PackageNames[1]);
                Assert.Equal(new long[] { 10, 20 }, cnx.TablesPreview.Keys.OrderBy(k => k));
                Assert.True(cnx.GetTableSpecs(10).IsEqualTo(target.Specs.Tables[10]));
                Assert.True(cnx.GetTableSpecs(20).IsEqualTo(bill));
            }
        }

        [Fact]
        public async Task RowsAreInsertedWithAutonumberUpdatedAndDeleted()
        {
            using (IConnection cnx = CreateWithTables(Build().Specs))
            {
                using (ITransaction tx = cnx.BeginTransaction())
                {
                    long ann = Insert(tx, 10, new Dictionary<int, Cell> { { 2, "Ann" } });
                    long bob = await tx.GetTable(10).Editor.InsertAsync(new Dictionary<int, Cell> { { 2, "Bob" } });
                    // Customer ids start at 1, so Ann gets 1 and Bob gets 2.
                    Assert.Equal(new long[] { 1, 2 }, new[] { ann, bob });
                    long first = Insert(tx, 20, new Dictionary<int, Cell> { { 2, ann }, { 3, 10.5m } });
                    long second = Insert(tx, 20, new Dictionary<int, Cell> { { 2, bob }, { 3, 7m } });
                    // Invoice ids start at the 100 set in Build.
                    Assert.Equal(new long[] { 100, 101 }, new[] { first, second });
                    IEditorAsync invoices = tx.GetTable(20).Editor;
                    // Update and Delete find the row by the key field 1 given in the values.
                    invoices.Update(new Dictionary<int, Cell> { { 1, first }, { 3, 12.25m } });
                    invoices.Delete(new Dictionary<int, Cell> { { 1, second } });
                    // Deleting by condition removes Bob. His invoice was deleted first, so no
                    // invoice refers to him anymore.
                    tx.GetTable(10).Editor.Delete(new List<WhereConditionSpecs> {
                        new WhereConditionSpecs { FieldId = 2, Operator = CursorConditionOperator.EndWith, Value = "%ob" } });
                    tx.Commit();
                }
                // The cursor's Value takes a zero-based column position. With fields 1 to 3
                // selected, position 2 is Total.
                ICursor cursor = cnx.CreateCursor(20, 0, 0);
                cursor.Specs.AddFieldRange(1, 3);
                cursor.Open();
                Assert.True(cursor.Next());
                Assert.Equal((Cell)12.25m, cursor.Value(2, DBDataTypes.DBTypeNumeric));
                Assert.False(cursor.Next());
                cursor = cnx.CreateCursor(10, 0, 0);
                cursor.Specs.AddField(2);
                cursor.Open();
                Assert.True(cursor.Next());
                // Read counts columns from 1, so with only the Name field selected it is column 1.
                cursor.Read(1, out string name);
                Assert.Equal("Ann", name);
                Assert.False(cursor.Next());
            }
        }

        [Fact]
        public void CursorsFilterJoinSkipAndLimit()
        {
            using (IConnection cnx = CreateWithTables(Build().Specs))
            {
                using (ITransaction tx = cnx.BeginTransaction())
                {
                    // Customers get ids 1 to 4 in the order Ann, Bob, Abby, Zara. Each has two
                    // invoices with Totals 1 and 2, so Zara's are 106 and 107.
                    foreach (string name in new[] { "Ann", "Bob", "Abby", "Zara" })
                    {
                        long id = Insert(tx, 10, new Dictionary<int, Cell> { { 2, name } });
                        for (int i = 1; i <= 2; i++)
                            Insert(tx, 20, new Dictionary<int, Cell> { { 2, id }, { 3, i } });
                    }
                    tx.Commit();
                }
                Assert.Equal(new[] { "Abby", "Ann" }, Names(cnx, CursorConditionOperator.BeginWith, "A%"));
                Assert.Equal(new[] { "Zara" }, Names(cnx, CursorConditionOperator.EndWith, "%a"));
                // Contains with "O" finds Bob, so the match ignores case.
                Assert.Equal(new[] { "Bob" }, Names(cnx, CursorConditionOperator.Contains, "O"));
                Assert.Equal(new[] { "Abby", "Ann" }, Names(cnx, CursorConditionOperator.Like, "A"));
                Assert.Equal(new[] { "Zara" }, Names(cnx, CursorConditionOperator.Higher, "Bob"));

                // The filters below leave invoices 100 (Ann), 104 (Abby) and 106 (Zara), since
                // Total ≤ 1 and the customer is not Bob. Offset 2 skips the first two, which
                // leaves 106 Zara.
                ICursor cursor = cnx.CreateCursor(20, 0, 3);
                cursor.Specs.AddField(1);
                cursor.Specs.Offset = 2;
                // Joins Customer through foreign key 1 under the alias "C", so its fields and
                // conditions apply to each invoice's customer.
                CursorView customer = cursor.Specs.BaseView.AddForeignKey("C", 1);
                customer.AddField(2);
                customer.AddCondition(2, CursorConditionOperator.Different, "Bob");
                cursor.Specs.AddCondition(3, CursorConditionOperator.LowerOrEqual, 1m);
                cursor.Open();
                var rows = new List<string>();
                while (cursor.Next())
                {
                    // Column 1 is the invoice Id and column 2 is the joined customer Name, in the
                    // order the fields were added.
                    cursor.Read(1, out long id);
                    cursor.Read(2, out string name);
                    rows.Add(id + name);
                }
                Assert.Equal(new[] { "106Zara" }, rows);
            }
        }

        private static string[] Names(IConnection cnx, CursorConditionOperator op, string value)
        {
            ICursor cursor = cnx.CreateCursor(10, 0, 0);
            cursor.Specs.AddField(2);
            cursor.Specs.AddCondition(2, op, value);
            cursor.Open();
            var names = new List<string>();
            while (cursor.Next())
                names.Add((string)cursor.Value(0, DBDataTypes.DBTypeString));
            // The names are sorted so the result does not depend on the order the database returns
            // rows.
            return names.OrderBy(n => n).ToArray();
        }

        [Fact]
        public void CompiledObjectsAreStoredFoundReadAndCopied()
        {
            // The bytecode includes 0 and 255 to check that the bytes come back unchanged.
            var specs = new BinarySpecs { CompiledId = 7, CompileType = 3, PackageId = 1, CompiledName = "Main", Bytecode = new byte[] { 1, 2, 0, 255 } };
            using (IConnection cnx = CreateWithTables(Build().Specs))
            {
                // Package lookup by name ignores case, while FindCompiled with "main" must fail,
                // so compiled-name lookup does not.
                Assert.True(cnx.FindPackage("SALES", out long package));
                Assert.Equal(1, package);
                Assert.False(cnx.FindPackage("Other", out package));
                using (ITransaction tx = cnx.BeginTransaction())
                {
                    tx.CopyCompiled(specs);
                    tx.CopyCompiled(new BinarySpecs { CompiledId = 8, PackageId = 1, CompiledName = "Gone", Bytecode = new byte[1] });
                    // Object 8 is stored and deleted in the same transaction; reading it
                    // afterwards throws InvalidOperationException.
                    tx.DeleteCompiled(8);
                    tx.Commit();
                }
                Assert.True(cnx.FindCompiled(1, "Main", out long id));
                Assert.Equal(7, id);
                Assert.False(cnx.FindCompiled(1, "main", out id));
                BinarySpecs read = cnx.ReadCompiled(7);
                Assert.Equal(new object[] { 3, 1L, "Main", specs.Bytecode }, new object[] { read.CompileType, read.PackageId, read.CompiledName, read.Bytecode });
                Assert.Throws<InvalidOperationException>(() => cnx.ReadCompiled(8));
                IReadOnlyList<BinarySpecs> all = cnx.ReadAllCompiled();
                Assert.Equal(7, all.Single().CompiledId);
                // The "b" database starts empty, and the object copied from the list must keep its
                // id 7 and its bytes.
                using (IConnection other = _adapter.CreateDatabase(_name + "b", null))
                using (ITransaction tx = other.BeginTransaction())
                {
                    tx.CopyCompiled(all[0]);
                    tx.Commit();
                    Assert.Equal(specs.Bytecode, other.ReadCompiled(7).Bytecode);
                }
            }
        }

        [Fact]
        public void LocksAreHeldPerConnection()
        {
            using (IConnection one = _adapter.CreateDatabase(_name, null))
            using (IConnection two = _adapter.OpenDatabase(_name))
            {
                ILock held = one.LockTable.TryLock("Deploy");
                Assert.True(held.LockAcquired);
                // While connection one holds the lock, connection two cannot take it but can read
                // who holds it.
                Assert.False(two.LockTable.TryLock("Deploy").LockAcquired);
                Assert.True(two.LockTable.TryReadLock("Deploy", out LockDetails details));
                Assert.Equal(Environment.MachineName, details.Host);
                // Disposing the lock releases it, and the other connection can then take it.
                held.Dispose();
                Assert.True(two.LockTable.TryLock("Deploy").LockAcquired);
                // Closing connection two releases the lock it held, so connection one then finds
                // no holder.
                two.Close();
                Assert.False(one.LockTable.TryReadLock("Deploy", out details));
            }
        }
    }
}
