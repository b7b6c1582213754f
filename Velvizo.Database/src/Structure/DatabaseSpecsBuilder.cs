/*
 * Builds a DatabaseSpecs step by step from ids. Packages come first, then tables inside them, then
 * fields, primary key positions, indexes and foreign keys on tables that already exist. It keeps
 * its own id-to-name map of packages so that each new table can be given its package's name. Every
 * Add method looks up its table or index by id in Specs, so a parent must be added before its
 * children. Clear starts over with empty specs.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Database.Structure
{
  internal sealed class DatabaseSpecsBuilder : IDatabaseSpecsBuilder
  {
    /// <summary>
    /// Mirrors the package ids and names added through AddPackage. It is cleared together with
    /// Specs so that the two stay in step.
    /// </summary>
    private readonly Dictionary<long, string> _packageNames;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public DatabaseSpecsBuilder()
    {
      _packageNames = new Dictionary<long, string>();
      // Clear replaces Specs with a new, empty instance. Package names stored in _packageNames are
      // removed.
      Clear();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Clear()
    {
      Specs = new DatabaseSpecs();
      _packageNames.Clear();
    }

    public IDatabaseSpecs Specs { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddPackage(long id, string name)
    {
      Specs.AddPackage(id, name);
      // Specs.AddPackage runs first, so a duplicate id throws there before this map is touched.
      _packageNames.Add(id, name);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddTable(long id, string name, long packageId)
    {
      // The package must already have been added. An unknown packageId makes the dictionary
      // indexer throw KeyNotFoundException before any table is created.
      ITableSpecs specs = new TableSpecs(id, name, packageId, _packageNames[packageId]);
      Specs.AddTable(specs);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddField(long tableId, int fieldId, string name, DBDataTypes type, int maxLen, int decimals, bool allowNulls)
    {
      // Fields added through this overload are not auto-numbered, and their start value is 0.
      AddField(tableId, fieldId, name, type, maxLen, decimals, allowNulls, false, 0);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddField(long tableId, int fieldId, string name, DBDataTypes type, int maxLen, int decimals, bool allowNulls, bool autoNumber, int autoStart)
    {
      ITableSpecs specs = Specs.Tables[tableId];
      IFieldSpecs fieldSpecs = new FieldSpecs
      {
        Id = fieldId,
        Name= name,
        DataType = type,
        MaxLength = maxLen,
        Decimals = decimals,
        AllowNulls = allowNulls,
        AutoNumber = autoNumber,
        AutonumberStart = autoStart
      };
      specs.AddFieldSpecs(fieldSpecs);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddPrimaryKeyPosition(long tableId, int fieldId)
    {
      // Primary key positions are always ascending, and each call appends, so the order of calls
      // gives the key's column order.
      Specs.Tables[tableId].PrimaryKey.AppendPosition(fieldId, false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddIndex(long tableId, int indexId, string indexName, bool unique)
    {
      IIndexSpecs specs = new IndexSpecs
      {
        Id = indexId,
        Name = indexName,
        Unique = unique
      };
      Specs.Tables[tableId].AddIndexSpecs(specs);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddIndexPosition(long tableId, int indexId, int fieldId, bool desc)
    {
      Specs.Tables[tableId].Indexes[indexId].AppendPosition(fieldId, desc);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddForeignKey(long tableId, int fkId, string name, long tableIdTo)
    {
      IForeignKeySpecs specs = new ForeignKeySpecs
      {
        Id = fkId,
        Name = name,
        TableTo = tableIdTo
      };
      Specs.Tables[tableId].AddForeignKeySpecs(specs);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddForeignKeyPosition(long tableId, int fkId, int fieldId)
    {
      Specs.Tables[tableId].ForeignKeys[fkId].AppendField(fieldId);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void IndexForeignKey(long tableId, int fkId, string indexName, int indexId)
    {
      // Creates a non-unique index named indexName and fills it with the foreign key's fields in
      // their order, all ascending. The foreign key's fields must already be appended, or the
      // index stays empty.
      AddIndex(tableId, indexId, indexName, false);

      foreach (var fieldId in Specs.Tables[tableId].ForeignKeys[fkId].Fields)
      {
        AddIndexPosition(tableId, indexId, fieldId, false);
      }
    }
  }
}
