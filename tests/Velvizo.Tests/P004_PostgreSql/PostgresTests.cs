/*
 * Runs the PostgreSQL adapter against a live server: creating, checking, renaming and dropping a
 * database, refusing bad logins, reading edits back through a cursor, running the generated CREATE
 * TABLE, and granting a login. Every test gets its adapter from NewAdapter, which fills in the
 * configured user and password unless a test passes its own. The data tests share OpenWithTables,
 * which gives a PostgresConnection on the postgres database a table cache built by Table, plus
 * matching temporary tables, so their rows disappear with the session. The database test removes
 * leftovers from earlier runs before it starts and drops its database at the end.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using Npgsql;
using Velvizo.Adapters.PostgreSql;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Operation;
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;
using Velvizo.Windows;
using Xunit;

namespace Velvizo.Tests.P004_PostgreSql
{
    /// <summary>
    /// Against the PostgreSQL server that .ci/run starts; server, user and password from App.config.
    /// </summary>
    public class PostgresTests
    {
        /// <summary>
        /// Read once, when the class is first used; a key missing from App.config leaves null, and
        /// that null is what NewAdapter passes on.
        /// </summary>
        static readonly string Server = ConfigurationManager.AppSettings["PostgresServer"];
        static readonly string User = ConfigurationManager.AppSettings["PostgresUser"];
        static readonly string Password = ConfigurationManager.AppSettings["PostgresPassword"];

        /// <summary>
        /// The ?? fallbacks let a caller replace only one credential, as the wrong-password test
        /// does; the false flag keeps the user/password login, and the other test shows that true
        /// with no user is refused.
        /// </summary>
        static IAdapter NewAdapter(string user = null, string password = null)
        {
            IAdapter adapter = PostgresFactory.CreateAdapter(new WinPlatform());
            adapter.SetConnectionData(Server, false, user ?? User, password ?? Password);
            return adapter;
        }

        [Fact]
        public void DatabaseIsCreatedCheckedRenamedAndDropped_FormatAndOpenStopAtHiddenCatalogue()
        {
            IAdapter adapter = NewAdapter();
            // Drops both names that an earlier failed run may have left, so that CreateDatabase
            // and the rename target start free; calling CheckDatabase first avoids dropping a
            // database that is not there.
            foreach (string db in new[] { "velvizo_p004", "velvizo_p004_renamed" })
                if (adapter.CheckDatabase(db))
                    adapter.DropDatabase(db);

            // The blank database is made; formatting it runs the hidden catalogue script (markers).
            var format = Assert.Throws<PostgresException>(() => adapter.CreateDatabase("velvizo_p004", null));
            // 42601 is PostgreSQL's syntax_error state; the check on the next line shows the
            // database already exists despite the failure, so this test owns its cleanup.
            Assert.Equal("42601", format.SqlState);
            Assert.True(adapter.CheckDatabase("velvizo_p004"));
            // OpenDatabase also throws on this half-formatted database, which is why the data
            // tests below build their connection by hand.
            Assert.Throws<PostgresException>(() => adapter.OpenDatabase("velvizo_p004"));

            // The rename refuses while the server lists a session on the database, and the server
            // ends the pooled sessions a moment after they are closed.
            adapter.ClearConnectionPool("velvizo_p004");
            // A separate unpooled connection to the postgres database, so this watcher never
            // counts as a session on velvizo_p004 and is not kept in a pool afterwards.
            using (var cnx = new NpgsqlConnection(new NpgsqlConnectionStringBuilder { Host = Server, Username = User, Password = Password, Database = "postgres", Pooling = false }.ToString()))
            using (var sessions = new NpgsqlCommand("select count(*) from pg_stat_activity where datname = 'velvizo_p004'", cnx))
            {
                cnx.Open();
                // Polls at most 50 times at 100 ms (about 5 seconds); count(*) comes back as a
                // bigint, hence the cast to long. If sessions outlast the loop, the failure shows
                // up in the rename, not here.
                for (int i = 0; i < 50 && (long)sessions.ExecuteScalar() > 0; i++)
                    System.Threading.Thread.Sleep(100);
            }
            adapter.RenameDatabase("velvizo_p004", "velvizo_p004_renamed");
            Assert.False(adapter.CheckDatabase("velvizo_p004"));
            Assert.True(adapter.CheckDatabase("velvizo_p004_renamed"));

            // A failure before this line leaves the renamed database behind for the next run's
            // opening cleanup.
            adapter.DropDatabase("velvizo_p004_renamed");
            Assert.False(adapter.CheckDatabase("velvizo_p004_renamed"));
        }

        [Fact]
        public void ConnectionNeedsUserAndRightPassword()
        {
            // The adapter is built bare because NewAdapter would already apply credentials; the
            // integrated flag with no user must throw ArgumentException.
            IAdapter adapter = PostgresFactory.CreateAdapter(new WinPlatform());
            Assert.Throws<ArgumentException>(() => adapter.SetConnectionData(Server, true, null, null));
            // Appending one character guarantees a wrong password; CheckDatabase is the first
            // server call, and it fails with 28P01, PostgreSQL's invalid_password state.
            var login = Assert.Throws<PostgresException>(() => NewAdapter(password: Password + "x").CheckDatabase("postgres"));
            Assert.Equal("28P01", login.SqlState);
        }

        /// <summary>
        /// Opening a database reads the hidden catalogue, so the connection is made here with the
        /// table specs given as CreateTable stores them, over temporary tables.
        /// </summary>
        static PostgresConnection OpenWithTables()
        {
            var adapter = (PostgresAdapter)NewAdapter();
            var builder = new CodeBuilder();
            // The builder collects the connection string for the postgres database, and ToString
            // below reads it back.
            builder.GetConnectionString(Server, User, Password, "postgres");
            var info = new TablesInfo(adapter, "postgres");
            info.AddTableSpecs(1, Table(1, "kind", null));
            // Only table 2 gets field 3 and a foreign key to table 1, which the cursor test joins
            // through.
            info.AddTableSpecs(2, Table(2, "item", 1));
            // The connection receives this hand-made cache instead of reading a catalogue from the
            // database.
            var cnx = new PostgresConnection(adapter, "postgres", builder.ToString(), info);
            // Temporary tables exist only for this session, so tests need no cleanup. The quoted
            // "p.kind" and "p.item" are each a single identifier containing a dot, not tables in a
            // schema p. Serial keys start at 1, which the cursor test's key numbers depend on.
            using (var cmd = new NpgsqlCommand("create temp table \"p.kind\" (id serial primary key, name text);" +
                "create temp table \"p.item\" (id serial primary key, name text, kind integer);", cnx.GetConnection()))
                cmd.ExecuteNonQuery();
            return cnx;
        }

        /// <summary>Fields: 1 id (autonumber key), 2 name, 3 kind (a foreign key to table 1 when fkTo is set).</summary>
        static ITableSpecs Table(long id, string name, long? fkTo)
        {
            // The specs for table id, placed in package 1 with "p" as the package name.
            ITableSpecs t = StructureFactory.CreateTableSpecs(id, name, 1, "p");
            string[] names = { "id", "name", "kind" };
            // The loop runs over two fields when there is no foreign key and three when there is
            // one, so the kind column exists only on the referring table; names[f - 1] maps field
            // ids 1 to 3 onto the array.
            for (int f = 1; f <= (fkTo == null ? 2 : 3); f++)
            {
                IFieldSpecs field = StructureFactory.CreateFieldSpecs();
                field.Id = f;
                field.Name = names[f - 1];
                // Field 2 is the only string; the key and kind are numeric.
                field.DataType = f == 2 ? DBDataTypes.DBTypeString : DBDataTypes.DBTypeNumeric;
                field.MaxLength = 9;
                // Only field 1 rejects nulls, and only field 1 is autonumbered.
                field.AllowNulls = f != 1;
                field.AutoNumber = f == 1;
                t.AddFieldSpecs(field);
            }
            t.PrimaryKey = StructureFactory.CreatePrimaryKeySpecs();
            t.PrimaryKey.AppendPosition(1, true);
            if (fkTo != null)
            {
                IForeignKeySpecs fk = StructureFactory.CreateForeignKeySpecs();
                fk.Id = 1;
                fk.Name = "kind";
                fk.TableTo = fkTo.Value;
                // The foreign key runs over field 3, kind, and points at table fkTo.
                fk.AppendField(3);
                t.AddForeignKeySpecs(fk);
            }
            return t;
        }

        [Fact]
        public void EditsAreReadBackThroughCursorWithJoinConditionsOrderAndPaging()
        {
            using (PostgresConnection cnx = OpenWithTables())
            using (ITransaction tx = cnx.BeginTransaction())
            {
                IEditor kinds = tx.GetTable(1).Editor, items = tx.GetTable(2).Editor;
                // Insert returns the new key through out; the first row in the fresh serial gets
                // 1.
                kinds.Insert(new Dictionary<int, Cell> { [2] = "tool" }, out long tool);
                // An empty row still inserts, with every column at its default, and takes the next
                // serial value, tool + 1.
                kinds.Insert(new Dictionary<int, Cell>(), out long blank);   // a row of defaults
                Assert.Equal(tool + 1, blank);
                foreach (string n in new[] { "axe", "awl", "saw" })
                    items.Insert(new Dictionary<int, Cell> { [2] = n, [3] = tool }, out long _);
                // ash gets no kind, so its kind column stays null; as the fourth insert it takes
                // key 4, and adze after it takes 5.
                items.Insert(new Dictionary<int, Cell> { [2] = "ash" }, out long ash);
                Assert.Equal(4, ash);
                items.Insert(new Dictionary<int, Cell> { [2] = "adze", [3] = tool }, out long _);
                // Update finds the row by key field 1 and renames awl (key 2) to auger.
                items.Update(new Dictionary<int, Cell> { [1] = 2L, [2] = "auger" });
                // Deleting saw (key 3) leaves axe 1, auger 2, ash 4 and adze 5.
                items.Delete(new Dictionary<int, Cell> { [1] = 3L });

                // Names starting with "a" by descending key (adze, ash, auger, axe), from the second, two rows.
                ICursor cursor = cnx.CreateCursor(2, 0, 2);
                // An offset of 1 skips adze, the first row in descending key order.
                cursor.Specs.Offset = 1;
                cursor.Specs.AddField(2);
                cursor.Specs.BaseView.AddCondition(2, CursorConditionOperator.Like, "a");
                // Different with null keeps every row, because the serial key is never null.
                cursor.Specs.BaseView.AddCondition(1, CursorConditionOperator.Different, null);
                // Joins table 1 through foreign key 1 under the alias K and adds its name field,
                // which becomes result column 2.
                cursor.Specs.BaseView.AddForeignKey("K", 1).AddField(2);
                cursor.Open();
                var rows = new List<string>();
                while (cursor.Next())
                {
                    cursor.Read(1, out string name);
                    // ash has no kind, yet it is still returned with a null column 2, which shows
                    // the join keeps unmatched rows; the null is written as "-".
                    rows.Add(name + ":" + (cursor.IsNull(2) ? "-" : (string)cursor.Value(1, DBDataTypes.DBTypeString)));
                }
                // With descending keys (adze, ash, auger, axe), offset 1 and limit 2 leave ash and
                // auger.
                Assert.Equal(new[] { "ash:-", "auger:tool" }, rows);
            }
        }

        // The create table statement that CreateTable writes first (the maps after it are hidden).
        [Fact]
        public void CreateTableStatementRunsWithItsKeyAndNotNullColumns()
        {
            IDatabaseSpecsBuilder b = StructureFactory.CreateDatabaseSpecsBuilder();
            b.AddPackage(1, "p");
            b.AddTable(1, "kind", 1);
            // The trailing true, 1 make id the autonumber field, in the same way as the other
            // specs builders in these tests.
            b.AddField(1, 1, "id", DBDataTypes.DBTypeNumeric, 9, 0, false, true, 1);
            b.AddField(1, 2, "name", DBDataTypes.DBTypeString, 9, 0, false);
            // A binary field with length 0, which checks that the statement accepts a column
            // without a size.
            b.AddField(1, 3, "picture", DBDataTypes.DBTypeBinary, 0, 0, false);
            b.AddPrimaryKeyPosition(1, 1);
            var code = new CodeBuilder();
            code.CreateTable(b.Specs, 1, false);
            string script = code.ToString();
            using (PostgresConnection cnx = OpenWithTables())
            using (NpgsqlTransaction tx = cnx.GetConnection().BeginTransaction())
            {
                // Runs only the text up to the first ");" (the CREATE TABLE itself) inside a
                // schema p made in the same transaction. The default-values insert shows the key
                // fills itself. Disposing the transaction without a commit rolls the schema back.
                new NpgsqlCommand("create schema p; " + script.Substring(0, script.IndexOf(");") + 2) +
                    " insert into p.kind default values;", cnx.GetConnection(), tx).ExecuteNonQuery();
                // name was declared with nulls not allowed, so an explicit null fails with 23502,
                // PostgreSQL's not_null_violation state.
                var refused = Assert.Throws<PostgresException>(() => new NpgsqlCommand("insert into p.kind (name) values (null);", cnx.GetConnection(), tx).ExecuteNonQuery());
                Assert.Equal("23502", refused.SqlState);
            }
        }

        [Fact]
        public void GrantAccessCreatesLoginForDatabase()
        {
            using (PostgresConnection cnx = OpenWithTables())
            {
                // The DO block drops the role, and everything it owns, only when the role exists;
                // this lets the same command serve both as setup and as cleanup.
                var drop = new NpgsqlCommand("DO $$BEGIN IF EXISTS (SELECT FROM pg_roles WHERE rolname = 'velvizop004user')" +
                    " THEN DROP OWNED BY velvizop004user; DROP ROLE velvizop004user; END IF; END$$", cnx.GetConnection());
                drop.ExecuteNonQuery();
                // A password containing a single quote is refused with ArgumentException.
                Assert.Throws<ArgumentException>(() => cnx.GrantAccessUser("velvizop004user", "it's"));
                cnx.GrantAccessUser("velvizop004user", "secret");
                // The new login can reach the postgres database with the password it was granted.
                Assert.True(NewAdapter("velvizop004user", "secret").CheckDatabase("postgres"));
                // A failed assertion skips this cleanup, but the same drop runs at the start of
                // the next run.
                drop.ExecuteNonQuery();
            }
        }
    }
}
