/*
 * Caches the structure of one database for PostgresAdapter. LoadStructure eagerly reads package
 * names and then a name-and-package preview of every table. Full table specs are read lazily
 * through TableSpecsLoader the first time GetTableSpecs asks for a table, and are then kept in
 * _tables. The Drop, Rename and Move methods patch these caches in place after structure changes,
 * and SignalStructureChange forwards to the parent with this database's name.
 */
using System.Collections.Generic;
using System.Text;
using Velvizo.Database.Structure;
using Npgsql;


namespace Velvizo.Adapters.PostgreSql
{ //===================================================================================

sealed class TablesInfo
{
  readonly PostgresAdapter parent;
  readonly string databaseName;
  readonly Dictionary<long, TablePreview> _tablesPreview = new Dictionary<long, TablePreview>();
  readonly Dictionary<long, ITableSpecs> _tables = new Dictionary<long, ITableSpecs>();

  public TablesInfo(PostgresAdapter parent, string databaseName)
  {
    this.parent= parent;
    this.databaseName= databaseName;
  }
    
  public IReadOnlyDictionary<long, TablePreview> TablesPreview
  { get { return _tablesPreview; } }

  /// <summary>
  /// A cache miss needs the table in TablesPreview and its package in PackageNames, so
  /// LoadStructure must have run first; an unknown id throws KeyNotFoundException from the
  /// dictionary indexer.
  /// </summary>
  public ITableSpecs GetTableSpecs(long tableId, PostgresConnection db)
  {
    if (_tables.TryGetValue(tableId, out ITableSpecs specs))
    {
      return specs;
    }

    var preview= _tablesPreview[tableId];
    string packageName= PackageNames[preview.PackageId];
    return LoadTableSpecs(tableId, preview.Name, preview.PackageId, packageName, db);
  }

  readonly Dictionary<long, string> _packageNames= new Dictionary<long, string>();

  public Dictionary<long, string> PackageNames
  { get { return _packageNames; } }

  /// <summary>
  /// Both queries run on the bare connection, without a transaction.
  /// </summary>
  public void LoadStructure(NpgsqlConnection cnx)
  {
    LoadPackages(cnx);
    LoadTables(cnx);
  }

  void LoadTables(NpgsqlConnection cnx)
  { var builder= new CodeBuilder();
    // Previews are cleared first because Dictionary.Add throws on a repeated id, so reloading the
    // structure would otherwise fail.
    ClearNames();
    builder.Clear();
    builder.ReadTableMap();
    using (var cmd= new NpgsqlCommand(builder.ToString(), cnx))
    {
      using (var reader= cmd.ExecuteReader())
      { while (reader.Read())
        { var code= reader.GetInt32(0);
          var name= reader.GetString(1);
          var packageId= reader.GetInt32(2);
          _tablesPreview.Add(code, new TablePreview(name, packageId));
        }
      }
    }
  }

  void LoadPackages(NpgsqlConnection cnx)
  {
    PackageNames.Clear();
    var builder= new CodeBuilder();
    builder.ReadPackageMap();
    using (var cmd= new NpgsqlCommand(builder.ToString(), cnx))
    {
      using (var reader= cmd.ExecuteReader())
      { while (reader.Read())
        { var code= reader.GetInt32(0);
          var name= reader.GetString(1);
          PackageNames.Add(code, name);
        }
      }
    }
  }

  public void AddTableSpecs(long tableId, ITableSpecs specs)
  {
    _tables.Add(tableId, specs);
  }

  public ITableSpecs LoadTableSpecs(long tableId, string tableName, long packageId, string packageName, PostgresConnection db)
  { var loader= new TableSpecsLoader(tableId, tableName, packageId, packageName);
    var specs= loader.Load(db.GetConnection(), db.GetSQLTransaction());
    _tables.Add(tableId, specs);
    return specs;
  }

  public string GetTableFullName(long tableId)
  { var preview= _tablesPreview[tableId];
    // For package name sales and table name orders, this returns sales.orders.
    return PackageNames[preview.PackageId]+'.'+preview.Name;
  }

  internal void SignalStructureChange()
  {
    parent.SignalStructureChange(databaseName);
  }

  public void DropTable(long tableId)
  {
    _tablesPreview.Remove(tableId);
    _tables.Remove(tableId);
  }

  public void DropPackage(long packageId)
  {
    _packageNames.Remove(packageId);
  }

  public void RenameTable(long tableId, string newName)
  {
    // Assigning through the indexer changes the stored preview because TablePreview is a class;
    // the cached specs, if loaded, are renamed as well.
    _tablesPreview[tableId].Name= newName;
    if (_tables.ContainsKey(tableId))
    {
      _tables[tableId].Name= newName;
    }
  }

  public void MoveTable(long tableId, long newPackageId)
  {
    // Cached specs are dropped so the next request reloads them with the new package id and name.
    _tablesPreview[tableId].PackageId= newPackageId;
    _tables.Remove(tableId);
  }

  public void RenamePackage(long packageId, string newName)
  {
    // Remove followed by Add leaves the same end state as setting the indexer: the entry holds
    // newName whether or not it existed before.
    _packageNames.Remove(packageId);
    _packageNames.Add(packageId, newName);
  }

  void ClearNames()
  {
    _tablesPreview.Clear();
  }

}}
