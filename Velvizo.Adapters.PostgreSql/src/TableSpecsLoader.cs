/*
 * Builds the structure description of one table by running six catalog queries on the caller's
 * connection and transaction. Each query's text comes from the shared CodeBuilder after a Clear.
 * Load stores the connection and transaction, then LoadSpecs fills the specs in a fixed order:
 * fields, primary key, foreign keys, foreign key columns, indexes, index columns. The column
 * passes look up their parent by id in ForeignKeys or Indexes, so they must follow the passes that
 * add those parents.
 */
using System.Data;
using Velvizo.Extensibility.Operation;
using Velvizo.Database.Structure;
using Velvizo.Extensibility;
using Npgsql;

namespace Velvizo.Adapters.PostgreSql
{ //===================================================================================

sealed class TableSpecsLoader
{
  readonly ITableSpecs _specs;
  readonly CodeBuilder _builder;
  NpgsqlConnection _cnx;
  NpgsqlTransaction _tx;

  /// <summary>
  /// Only creates the empty specs and the builder; nothing touches the database until Load is
  /// called.
  /// </summary>
  public TableSpecsLoader(long tableId, string name, long packageId, string packageName)
  {
    _builder= new CodeBuilder();
    _specs= StructureFactory.CreateTableSpecs(tableId, name, packageId, packageName);
  }

  /// <summary>
  /// The caller keeps ownership of the connection and transaction; both are only held in fields so
  /// the query helpers can use them during this call.
  /// </summary>
  public ITableSpecs Load(NpgsqlConnection cnx, NpgsqlTransaction tx)
  {
    _cnx= cnx;
    _tx= tx;
    LoadSpecs();
    return _specs;
  }

  void LoadSpecs()
  {
    LoadFields();
    LoadPrimaryKey();
    LoadForeignKeys();
    LoadForeignKeyPositions();
    LoadIndexes();
    LoadIndexPositions();
  }

  void LoadFields()
  {
    _builder.Clear();
    _builder.ReadFieldMap(_specs.Id);
    using (var cmd= new NpgsqlCommand(_builder.ToString(), _cnx, _tx))
    { using (var reader= cmd.ExecuteReader())
      { if (reader.HasRows)
        { while (reader.Read())
            LoadField(reader);
         }
      }
    }
  }

  IFieldSpecs LoadField(NpgsqlDataReader reader)
  { var specs= StructureFactory.CreateFieldSpecs();
    specs.Id= reader.GetInt32(0);
    specs.Name= reader.GetString(1);
    // Column 2 holds an integer code that is cast directly to DBDataTypes, so the stored values
    // must match that enum's numbering.
    specs.DataType= (DBDataTypes)reader.GetInt32(2);
    specs.MaxLength= reader.GetInt32(3);
    specs.Decimals= reader.GetInt32(4);
    specs.AllowNulls= reader.GetBoolean(5);
    specs.AutoNumber= reader.GetBoolean(6);
    specs.AutonumberStart= reader.GetInt32(7);
    _specs.AddFieldSpecs(specs);
    return specs;
  }

  void LoadForeignKeys()
  {
    _builder.Clear();
    _builder.ReadForeignKeyMap(_specs.Id);
    using (var reader= ReadCommand())
    { if (reader.HasRows)
      { while (reader.Read())
          LoadForeignKey(reader);
      }
    }
  }

  /// <summary>
  /// The command is disposed on return, but the reader is handed back open; each caller wraps it in
  /// using, so it is closed before the next query runs on the same connection.
  /// </summary>
  NpgsqlDataReader ReadCommand()
  { using (var cmd= new NpgsqlCommand(_builder.ToString(), _cnx, _tx))
    { return cmd.ExecuteReader();
    }
  }

  void LoadForeignKey(NpgsqlDataReader reader)
  { var fkSpecs= StructureFactory.CreateForeignKeySpecs();
    fkSpecs.Id= reader.GetInt32(0);
    fkSpecs.Name= reader.GetString(1);
    fkSpecs.TableTo= reader.GetInt32(2);
    _specs.AddForeignKeySpecs(fkSpecs);
  }

  void LoadForeignKeyPositions()
  {
    _builder.Clear();
    _builder.ReadForeignKeyPosMap(_specs.Id);
    using (var reader= ReadCommand())
    { if (reader.HasRows)
      { while (reader.Read())
        { var fkId= reader.GetInt32(0);
          var fk= _specs.ForeignKeys[fkId];
          var fieldId= reader.GetInt32(2);
          fk.AppendField(fieldId);
        }
      }
    }
  }

  void LoadIndexes()
  {
    _builder.Clear();
    _builder.ReadIndexMap(_specs.Id);
    using (var reader= ReadCommand())
    { if (reader.HasRows)
      { while (reader.Read())
          LoadIndex(reader);
      }
    }
  }

  void LoadIndex(NpgsqlDataReader reader)
  { var id= reader.GetInt32(0);
    var name= reader.GetString(1);
    var unique= reader.GetBoolean(2);
    var indexSpecs= StructureFactory.CreateIndexSpecs();
    indexSpecs.Id= id;
    indexSpecs.Name= name;
    indexSpecs.Unique= unique;
    _specs.AddIndexSpecs(indexSpecs);
  }

  void LoadIndexPositions()
  {
    _builder.Clear();
    _builder.ReadIndexPosMap(_specs.Id);
    using (var reader= ReadCommand())
    { if (reader.HasRows)
      { while (reader.Read())
        { LoadIndexPosition(reader);
        }
      }
    }
  }

  void LoadIndexPosition(NpgsqlDataReader reader)
  { var indexId= reader.GetInt32(0);
    var fieldId= reader.GetInt32(2);
    var ascending= reader.GetBoolean(3);
    _specs.Indexes[indexId].AppendPosition(fieldId, ascending);
  }

  void LoadPrimaryKey()
  {
    _builder.Clear();
    _builder.ReadPrimaryKeyMap(_specs.Id);
    using (var reader= ReadCommand())
    { var pkSpecs= StructureFactory.CreatePrimaryKeySpecs();
      // The primary key object is attached before any row is read, so a table with no key rows
      // still gets an empty primary key rather than none.
      _specs.PrimaryKey= pkSpecs;
      if (reader.HasRows)
      { while (reader.Read())
        { var fieldId= reader.GetInt32(1);
          var ascending= reader.GetBoolean(2);
          pkSpecs.AppendPosition(fieldId, ascending);
        }
      }
    }
  }

}}
