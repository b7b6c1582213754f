/*
 * Loads the structure of one table into an ITableSpecs by running a series of SQL queries, each
 * produced by the shared CodeBuilder, on the connection and transaction passed to Load. Fields,
 * the primary key, foreign keys and indexes are read first. The column positions of foreign keys
 * and indexes are then attached to the entries already registered under their ids. The builder is
 * cleared before each query so that only one statement's text is executed at a time.
 */
using System.Data.SqlClient;
using System.Text;

using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Adapters.SqlServer {
     internal sealed class TableSpecsLoader {

          /// <summary>
          /// Created once in the constructor, so every call to Load adds into this same specs
          /// object and returns it.
          /// </summary>
          private readonly ITableSpecs _specs;
          private readonly CodeBuilder _builder;

          /// <summary>
          /// Set by Load and used by every query; the loader never opens, commits or disposes them.
          /// </summary>
          private SqlConnection _cnx;
          private SqlTransaction _tx;

          /// <summary>
          /// Constructor.
          /// </summary>
          public TableSpecsLoader (long tableId, string name, long packageId, string packageName) {
               _builder = new CodeBuilder();
               _specs = StructureFactory.CreateTableSpecs(tableId, name, packageId, packageName);
          }

          public ITableSpecs Load(SqlConnection cnx, SqlTransaction tx) {
               _cnx = cnx;
               _tx = tx;
               LoadSpecs();
               return _specs;
          }

          /// <summary>
          /// The position loaders look up entries by id in ForeignKeys and Indexes, so they must
          /// run after the loaders that add those entries.
          /// </summary>
          private void LoadSpecs() {
               LoadFields();
               LoadPrimaryKey();
               LoadForeignKeys();
               LoadForeignKeyPositions();
               LoadIndexes();
               LoadIndexPositions();
          }

          private void LoadFields() {
               // Clearing discards the previous query text, because the builder is reused across
               // all six loads.
               _builder.Clear();
               _builder.ReadFieldMap(_specs.Id);
               using (var c = new SqlCommand(_builder.ToString(), _cnx, _tx))
               using (var r = c.ExecuteReader())
                    if (r.HasRows) 
                         while(r.Read()) 
                              LoadField(r); 
          }

          private IFieldSpecs LoadField(SqlDataReader reader) {
               var fs = StructureFactory.CreateFieldSpecs();
               // Columns are read by ordinal, so the query's select list must return them in this
               // order, from 0 to 7. The data type integer is cast directly to DBDataTypes.
               fs.Id = reader.GetInt32(0);
               fs.Name = reader.GetString(1);
               fs.DataType = (DBDataTypes)reader.GetInt32(2);
               fs.MaxLength = reader.GetInt32(3);
               fs.Decimals = reader.GetInt32(4);
               fs.AllowNulls = reader.GetBoolean(5);
               fs.AutoNumber = reader.GetBoolean(6);
               fs.AutonumberStart = reader.GetInt32(7);
               _specs.AddFieldSpecs(fs);
               return fs;
          }

          private void LoadForeignKeys() {
               _builder.Clear();
               _builder.ReadForeignKeyMap(_specs.Id);
               using (var r = ReadCommand())
                    if (r.HasRows) 
                         while(r.Read()) 
                              LoadForeignKey(r); 
          }

          /// <summary>
          /// The command is disposed on return, but the reader it produced is handed back, and each
          /// caller disposes it in a using block.
          /// </summary>
          private SqlDataReader ReadCommand() {
               using (var c = new SqlCommand(_builder.ToString(), _cnx, _tx))
                    return c.ExecuteReader();
          }

          private void LoadForeignKey(SqlDataReader reader) {
               var fk = StructureFactory.CreateForeignKeySpecs();
               fk.Id = reader.GetInt32(0);
               fk.Name = reader.GetString(1);
               // TableTo holds the referenced table's id, read as an integer from column 2.
               fk.TableTo = reader.GetInt32(2);
               _specs.AddForeignKeySpecs(fk);
          }

          private void LoadForeignKeyPositions() {
               _builder.Clear();
               _builder.ReadForeignKeyPosMap(_specs.Id);
               using (var r = ReadCommand())
                    if (r.HasRows) 
                         while(r.Read()) {
                              // Column 0 is the foreign key id and column 2 the field; column 1 is
                              // not read. Each row appends one field, so fields keep the order in
                              // which the query returns rows.
                              var id = r.GetInt32(0);
                              var fk = _specs.ForeignKeys[id];
                              var field = r.GetInt32(2);
                              fk.AppendField(field);
                         }
          }

          private void LoadIndexes() {
               _builder.Clear();
               _builder.ReadIndexMap(_specs.Id);
               using (var r = ReadCommand())
                    if (r.HasRows) 
                         while(r.Read()) 
                              LoadIndex(r); 
          }

          private void LoadIndex(SqlDataReader reader) {
               var id = reader.GetInt32(0);
               var name = reader.GetString(1);
               var unique = reader.GetBoolean(2);
               var idx = StructureFactory.CreateIndexSpecs();
               idx.Id = id;
               idx.Name = name;
               idx.Unique = unique;
               _specs.AddIndexSpecs(idx);
          }

          private void LoadIndexPositions() {
               _builder.Clear();
               _builder.ReadIndexPosMap(_specs.Id);
               using (var r = ReadCommand())
                    if (r.HasRows) 
                         while(r.Read()) 
                              LoadIndexPosition(r); 
          }

          private void LoadIndexPosition(SqlDataReader reader) {
               var id = reader.GetInt32(0);
               // Uses the same layout as the foreign key position rows: column 0 is the index id,
               // column 2 the field and column 3 the descending flag.
               var field = reader.GetInt32(2);
               var desc = reader.GetBoolean(3);
               _specs.Indexes[id].AppendPosition(field, desc);
          }

          private void LoadPrimaryKey() {
               _builder.Clear();
               _builder.ReadPrimaryKeyMap(_specs.Id);
               using (var r = ReadCommand()) {
                    // The primary key is assigned before any rows are read, so a table whose query
                    // returns no rows still gets an empty primary key rather than none.
                    var pk = StructureFactory.CreatePrimaryKeySpecs();
                    _specs.PrimaryKey = pk;
                    if (r.HasRows) 
                         while(r.Read()) {
                              // Here the field is in column 1 and the descending flag in column 2,
                              // a different layout from the other position queries.
                              var field = r.GetInt32(1);
                              var desc = r.GetBoolean(2);
                              pk.AppendPosition(field, desc);
                         }
               }
          }

     }

}
