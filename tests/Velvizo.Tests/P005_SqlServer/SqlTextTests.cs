/*
 * Checks the text that the SQL Server adapter generates without any server, by matching it against
 * expected fragments and parsing it with the ScriptDom T-SQL parser. Specs builds a two-table
 * structure. Open fakes a connection and a transaction around it by creating adapter objects
 * without their constructors and setting private fields by reflection. Parses fails a test with
 * the first parse error it finds. The tests cover named key constraints in create, drop and
 * rename; cursor SELECTs with joins, filters and paging; inserts that return an autonumber; and
 * connection strings read back by SqlClient.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Velvizo.Adapters.SqlServer;
using Velvizo.Database.Operation;
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;
using Xunit;

namespace Velvizo.Tests.P005_SqlServer
{
    /// <summary>No SQL Server here: the text the adapter would send is checked and parsed as T-SQL.</summary>
    public class SqlTextTests
    {
        /// <summary>Sales.Customer (Id autonumber key, Name, unique index on Name DESC) and
        /// Sales.Invoice (Id key, CustomerId, Total), whose fkCustomer points at Customer.</summary>
        private static IDatabaseSpecs Specs()
        {
            IDatabaseSpecsBuilder b = StructureFactory.CreateDatabaseSpecsBuilder();
            b.AddPackage(1, "Sales");
            b.AddTable(10, "Customer", 1);
            // The trailing true, 1 make Id the autonumber field, which is why the insert test sees
            // OUTPUT inserted."Id".
            b.AddField(10, 1, "Id", DBDataTypes.DBTypeNumeric, 10, 0, false, true, 1);
            b.AddField(10, 2, "Name", DBDataTypes.DBTypeString, 50, 0, false);
            b.AddPrimaryKeyPosition(10, 1);
            // A unique index on Name whose position is descending (the true on the next line); the
            // cursor test orders by it as Name DESC.
            b.AddIndex(10, 1, "ixName", true);
            b.AddIndexPosition(10, 1, 2, true);
            b.AddTable(20, "Invoice", 1);
            b.AddField(20, 1, "Id", DBDataTypes.DBTypeNumeric, 10, 0, false);
            b.AddField(20, 2, "CustomerId", DBDataTypes.DBTypeNumeric, 10, 0, true);
            b.AddField(20, 3, "Total", DBDataTypes.DBTypeNumeric, 12, 2, true);
            b.AddPrimaryKeyPosition(20, 1);
            // fkCustomer runs over Invoice field 2 and points at table 10.
            b.AddForeignKey(20, 1, "fkCustomer", 10);
            b.AddForeignKeyPosition(20, 1, 2);
            return b.Specs;
        }

        /// <summary>The adapter's own object without its constructor (which opens a server
        /// connection): only the named fields are set.</summary>
        private static T Without<T>(params (string, object)[] fields)
        {
            // GetUninitializedObject allocates without running any constructor, so every field
            // stays null or zero unless set here; a misspelled field name makes GetField return
            // null, and the SetValue call then throws.
            object o = FormatterServices.GetUninitializedObject(typeof(T));
            foreach (var (name, value) in fields)
                typeof(T).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);
            return (T)o;
        }

        /// <summary>A connection and transaction whose table cache holds Specs(), as OpenDatabase fills it.</summary>
        private static (SQLServerConnection, SQLServerTransaction) Open()
        {
            // The cache is built with no adapter and is filled table by table from Specs.
            var info = new TablesInfo(null, "db");
            foreach (ITableSpecs t in Specs().Tables.Values)
                info.AddTableSpecs(t.Id, t);
            var cn = Without<SQLServerConnection>(("_tablesInfo", info));
            // The transaction shares the connection's TablesInfo and starts with an empty table
            // map.
            return (cn, Without<SQLServerTransaction>(("_parent", cn), ("_tablesInfo", info),
                ("_tables", new Dictionary<long, SQLServerTable>())));
        }

        private static void Parses(string sql)
        {
            // The true argument turns quoted identifiers on, so the double-quoted column names in
            // insert text parse as identifiers rather than strings.
            new TSql160Parser(true).Parse(new StringReader(sql), out IList<ParseError> errors);
            Assert.True(errors.Count == 0, sql + "\n" + (errors.Count > 0 ? errors[0].Message : ""));
        }

        [Fact]
        public void CreateTableNamesTheKeysItsDropsUse()
        {
            var cb = new CodeBuilder();
            // The output begins with CREATE TABLE and continues with more statements, so only the
            // part up to the first ");" is parsed.
            cb.CreateTable(Specs(), 20, true);
            string sql = cb.ToString();
            Parses(sql.Substring(0, sql.IndexOf(");") + 2));
            Assert.StartsWith("CREATE TABLE Sales.Invoice (", sql);
            // Id is not an autonumber in this table, so it gets a named default constraint of 0,
            // dc_<table>_<field>.
            Assert.Contains("Id BIGINT NOT NULL CONSTRAINT dc_20_Id DEFAULT 0,", sql);
            // Length 12 with 2 decimals becomes NUMERIC (12, 2).
            Assert.Contains("Total NUMERIC (12, 2),", sql);
            Assert.Contains("REFERENCES Sales.Customer (", sql);
            var drop = new CodeBuilder();
            drop.DropPrimaryKey(Specs().Tables[20]);
            drop.DropForeignKey(20, 1, "Sales.Invoice", "fkCustomer");
            var rename = new CodeBuilder();
            rename.RenameForeignKey(20, 1, "fkCustomer", "fkClient");
            // The rename works on the prefixed constraint names and then updates the row picked by
            // table and key.
            Assert.Contains("N'fk_20_fkCustomer', N'fk_20_fkClient'", rename.ToString());
            Assert.Contains(" WHERE tableFrom=20 AND key=1;", rename.ToString());
            // Constraint names follow pk_<table> and fk_<table>_<name>, and the drop statements
            // must use exactly the names that the create wrote.
            foreach (string name in new[] { "pk_20", "fk_20_fkCustomer" })
            {
                Assert.Contains("CONSTRAINT " + name + " ", sql);
                Assert.Contains("DROP CONSTRAINT " + name + ";", drop.ToString());
            }
        }

        [Fact]
        public void CursorJoinsFiltersAndPages()
        {
            var (cn, _) = Open();
            // An offset of 10 and a limit of 5 become the OFFSET/FETCH at the end of the
            // statement.
            var specs = new CursorSpecs { TableId = 20, Offset = 10, Limit = 5 };
            specs.AddField(3);
            // The value is sent as parameter @_1, and its operator is >=.
            specs.AddCondition(3, CursorConditionOperator.EqualOrHigher, (Cell)100m);
            // Different with null becomes IS NOT NULL and uses no parameter, which is why the
            // expected text has a double space.
            specs.AddCondition(2, CursorConditionOperator.Different, null);
            // Foreign key 1 joins Customer under the alias C as a LEFT OUTER JOIN on CustomerId =
            // Id.
            CursorView c = specs.BaseView.AddForeignKey("C", 1);
            c.AddField(2);
            // The value "Ac" becomes parameter @_2 with a % appended, which makes it a prefix
            // match.
            c.AddCondition(2, CursorConditionOperator.Like, (Cell)"Ac");
            var cur = new CodeCursorBuilder();
            cur.OpenCursor(specs, cn);
            string sql = cur.ToString();
            Parses(sql);
            Assert.Contains("[BASE].[Total] AS [BASE_3], [C].[Name] AS [C_2]", sql);
            Assert.Contains("FROM Sales.Invoice [BASE]", sql);
            Assert.Contains("LEFT OUTER JOIN Sales.Customer [C] ON [BASE].[CustomerId] = [C].[Id]", sql);
            Assert.Contains("WHERE [BASE].[Total] >=@_1 AND [BASE].[CustomerId]  IS NOT NULL AND [C].[Name] LIKE @_2", sql);
            // With no index chosen, the rows are ordered by the primary key.
            Assert.Contains("ORDER BY [BASE].[Id]", sql);
            // Carriage returns are stripped so that the check does not depend on line endings.
            Assert.EndsWith("OFFSET 10 ROWS\nFETCH NEXT 5 ROWS ONLY", sql.Replace("\r", ""));
            // Parameters follow the order in which the conditions were added, base view first and
            // then the join.
            Assert.Equal(new[] { (Cell)100m, (Cell)"Ac%" }, cur.Parameters.Values);

            // The adapter's own cursor specs: a row limit alone still needs OFFSET; index order.
            var byName = new CursorSpecs { TableId = 10, IndexId = 1, Limit = 5 };
            byName.AddField(1);
            // The same builder is reused, and the assertions below read its text again.
            cur.OpenCursor(byName, cn);
            Parses(cur.ToString());
            Assert.Contains("ORDER BY [BASE].[Name] DESC\n\nOFFSET 0 ROWS\nFETCH NEXT 5 ROWS ONLY", cur.ToString().Replace("\r", ""));
        }

        [Fact]
        public void InsertReturnsTheAutonumber()
        {
            var (_, tx) = Open();
            var cmd = new SqlCommand();
            // Only Name is given; the autonumber Id is left out and returned by OUTPUT, and each
            // parameter is named @p plus its field id.
            new CodeEditBuilder(10).InsertCommand(tx, cmd, new Dictionary<int, Cell> { { 2, "Acme" } });
            Parses(cmd.CommandText);
            Assert.Equal("insert into Sales.Customer (\"Name\")\n output inserted.\"Id\" values (@p2);\n",
                cmd.CommandText.Replace("\r", ""));
            Assert.Equal("Acme", cmd.Parameters["@p2"].Value);

            foreach (long table in new long[] { 10, 20 })
            {
                cmd = new SqlCommand();
                // With an empty row, Customer still outputs its autonumber, while Invoice, which
                // has none, is a plain DEFAULT VALUES insert.
                new CodeEditBuilder(table).InsertCommand(tx, cmd, new Dictionary<int, Cell>());
                Parses(cmd.CommandText);
                Assert.EndsWith(table == 10 ? "Customer output inserted.\"Id\" default values;" : "Invoice default values;",
                    cmd.CommandText.TrimEnd());
            }
        }

        [Fact]
        public void ConnectionStringsAreAcceptedBySqlClient()
        {
            var cb = new CodeBuilder();
            // The integrated flag with no user or password gives integrated security and a
            // ConnectTimeout of 0.
            cb.GetConnectionString("127.0.0.1", true, null, null, "master");
            // Passing the text through SqlConnection proves SqlClient accepts every keyword; the
            // string builder then reads each value back.
            var cs = new SqlConnectionStringBuilder(new SqlConnection(cb.ToString()).ConnectionString);
            Assert.True(cs.IntegratedSecurity);
            Assert.Equal(0, cs.ConnectTimeout);
            Assert.Equal("127.0.0.1", cs.DataSource);
            Assert.Equal("master", cs.InitialCatalog);

            cb = new CodeBuilder();
            cb.GetConnectionString("127.0.0.1", false, "velvizo", "secret", "app");
            cs = new SqlConnectionStringBuilder(new SqlConnection(cb.ToString()).ConnectionString);
            Assert.False(cs.IntegratedSecurity);
            Assert.Equal(("velvizo", "secret", "app"), (cs.UserID, cs.Password, cs.InitialCatalog));
        }
    }
}
