/*
 * Builds an ITableSpecs for one table by running catalog queries, built with CodeBuilder, over a
 * Firebird connection and transaction that the caller supplies. Load stores the connection and
 * transaction in fields, then runs the steps in a fixed order: fields, primary key, foreign keys,
 * foreign key positions, indexes, index positions. Each step clears the shared builder, writes one
 * query keyed by the table id, and reads its rows into the specs. The two position steps look up
 * entries created by the step before them, so they depend on this order.
 */
using System.Data.Common;
using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;
using FirebirdSql.Data.FirebirdClient;

namespace Velvizo.Adapters.Firebird
{
    internal sealed class TableSpecsLoader
    {
        /// <summary>
        /// Created once in the constructor; Load fills this instance and returns it.
        /// </summary>
        private readonly ITableSpecs _specs;
        private readonly CodeBuilder _builder;
        /// <summary>
        /// Set only by Load and read by every query step; the steps cannot run before Load has set
        /// it.
        /// </summary>
        private FbConnection _cnx;
        private FbTransaction _tx;

        public TableSpecsLoader(long tableId, string name, long packageId, string packageName)
        {
            _builder = new CodeBuilder();
            _specs = StructureFactory.CreateTableSpecs(tableId, name, packageId, packageName);
        }

        /// <summary>
        /// The caller keeps ownership of the connection and transaction, which are not disposed
        /// here; ExecuteReader needs the connection to be open.
        /// </summary>
        public ITableSpecs Load(FbConnection cnx, FbTransaction tx)
        {
            _cnx = cnx;
            _tx = tx;
            LoadSpecs();
            return _specs;
        }

        private void LoadSpecs()
        {
            LoadFields();
            LoadPrimaryKey();
            LoadForeignKeys();
            LoadForeignKeyPositions();
            LoadIndexes();
            LoadIndexPositions();
        }

        private void LoadFields()
        {
            // The builder is shared by all the steps, so clearing it keeps the previous query's
            // text out of this one.
            _builder.Clear();
            _builder.ReadFieldMap(_specs.Id);
            using (var cmd = new FbCommand(_builder.ToString(), _cnx, _tx))
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                        LoadField(reader);
        }

        private IFieldSpecs LoadField(DbDataReader reader)
        {
            var specs = StructureFactory.CreateFieldSpecs();
            specs.Id = reader.GetInt32(0);
            specs.Name = reader.GetString(1);
            // Reads the integer in column 2 and casts it to DBDataTypes, so the query's column
            // order (0 to 7) must match these reads.
            specs.DataType = (DBDataTypes)reader.GetInt32(2);
            specs.MaxLength = reader.GetInt32(3);
            specs.Decimals = reader.GetInt32(4);
            specs.AllowNulls = reader.GetBoolean(5);
            specs.AutoNumber = reader.GetBoolean(6);
            specs.AutonumberStart = reader.GetInt32(7);
            _specs.AddFieldSpecs(specs);

            return specs;
        }

        private void LoadForeignKeys()
        {
            _builder.Clear();
            _builder.ReadForeignKeyMap(_specs.Id);
            using (var cmd = BuildCommand())
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                        LoadForeignKey(reader);
        }

        /// <summary>
        /// Uses whatever text the builder holds at the time, so each caller must build its query
        /// before calling this.
        /// </summary>
        private FbCommand BuildCommand()
        {
            return new FbCommand(_builder.ToString(), _cnx, _tx);
        }

        private void LoadForeignKey(DbDataReader reader)
        {
            var specs = StructureFactory.CreateForeignKeySpecs();
            specs.Id = reader.GetInt32(0);
            specs.Name = reader.GetString(1);
            specs.TableTo = reader.GetInt32(2);
            _specs.AddForeignKeySpecs(specs);
        }

        private void LoadForeignKeyPositions()
        {
            _builder.Clear();
            _builder.ReadForeignKeyPosMap(_specs.Id);

            using (var cmd = BuildCommand())
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                    {
                        var foreignKey = reader.GetInt32(0);
                        // Column 0 is used as the key into ForeignKeys, which only has entries
                        // once LoadForeignKeys has run.
                        var specs = _specs.ForeignKeys[foreignKey];
                        // Column 2 holds the field; column 1 of the position query is not read.
                        var fld = reader.GetInt32(2);
                        specs.AppendField(fld);
                    }
        }

        private void LoadIndexes()
        {
            _builder.Clear();
            _builder.ReadIndexMap(_specs.Id);
            using (var cmd = BuildCommand())
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                        LoadIndex(reader);
        }

        private void LoadIndex(DbDataReader reader)
        {
            var id = reader.GetInt32(0);
            var name = reader.GetString(1);
            var unique = reader.GetBoolean(2);

            var specs = StructureFactory.CreateIndexSpecs();
            specs.Id = id;
            specs.Name = name;
            specs.Unique = unique;
            _specs.AddIndexSpecs(specs);
        }

        private void LoadIndexPositions()
        {
            _builder.Clear();
            _builder.ReadIndexPosMap(_specs.Id);

            using (var cmd = BuildCommand())
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                        LoadIndexPosition(reader);
        }

        private void LoadIndexPosition(DbDataReader reader)
        {
            var index = reader.GetInt32(0);
            var fld = reader.GetInt32(2);
            var descending = reader.GetBoolean(3);
            // Column 0 selects an index that LoadIndexes already added, and column 1 is skipped.
            _specs.Indexes[index].AppendPosition(fld, descending);
        }

        private void LoadPrimaryKey()
        {
            _builder.Clear();
            _builder.ReadPrimaryKeyMap(_specs.Id);
            using (var cmd = BuildCommand())
                using (var reader = cmd.ExecuteReader())
                {
                    // The primary key is assigned before any row is read, so a table whose query
                    // returns no rows still gets an empty primary key.
                    var idx = StructureFactory.CreatePrimaryKeySpecs();
                    _specs.PrimaryKey = idx;
                    while (reader.Read())
                    {
                        // The field is taken from column 1, because this query's column 0 is not
                        // read.
                        var fld = reader.GetInt32(1);
                        var descending = reader.GetBoolean(2);
                        idx.AppendPosition(fld, descending);
                    }
                }
        }
    }
}
