/*
 * Holds the changes computed for one table, grouped by element kind (constraint, index, field) and
 * by action, with each group a dictionary keyed by element id. New, modified and rebuilt entries
 * keep the full new specs, while drop and rename entries keep only a name. The primary key change
 * is a single slot that may be null. Callers fill the groups through the Add methods, read them
 * through read-only dictionary views, and use IsEmpty to tell whether anything at all was
 * recorded.
 */
using System;
using System.Collections.Generic;
using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;

namespace Velvizo.Database.Impact
{
  [Serializable]
  public sealed class ImpactTableSpecs
  {

    /// <summary>
    /// Id of the table the changes apply to; it stays 0 until a caller sets it.
    /// </summary>
    private long _tableId;

    private readonly Dictionary<int, IForeignKeySpecs> _newConstraints;
    private readonly Dictionary<int, IForeignKeySpecs> _modifyConstraints;
    private readonly Dictionary<int, string> _dropConstraints;
    private readonly Dictionary<int, string> _renameConstraints;

    private readonly Dictionary<int, IIndexSpecs> _newIndexes;
    private readonly Dictionary<int, IIndexSpecs> _modifyIndexes;
    private readonly Dictionary<int, string> _dropIndexes;
    private readonly Dictionary<int, string> _renameIndexes;
    private readonly Dictionary<int, IIndexSpecs> _rebuildIndexes;

    private readonly Dictionary<int, IFieldSpecs> _newFields;
    private readonly Dictionary<int, IFieldSpecs> _modifyFields;
    private readonly Dictionary<int, string> _dropFields;

    /// <summary>
    /// Null means the primary key is unchanged; otherwise it holds the new key specs.
    /// </summary>
    private IPrimaryKeySpecs _primaryKeyImpact;

    public long TableId { get => _tableId; set => _tableId = value; }
    public IPrimaryKeySpecs PrimaryKeyImpact { get => _primaryKeyImpact; set => _primaryKeyImpact = value; }

    /// <summary>
    /// The table id is not consulted, so a result with only TableId set still counts as empty.
    /// </summary>
    private bool CheckIsEmpty()
    {
       return _newConstraints.Count == 0
        && _modifyConstraints.Count == 0
        && _dropConstraints.Count == 0
        && _renameConstraints.Count == 0
        && _dropConstraints.Count == 0
        && _renameConstraints.Count == 0
        && _newIndexes.Count == 0
        && _modifyIndexes.Count == 0
        && _dropIndexes.Count == 0
        && _renameIndexes.Count == 0
        && _rebuildIndexes.Count == 0
        && _newFields.Count == 0
        && _modifyFields.Count == 0
        && _dropFields.Count == 0
        && PrimaryKeyImpact == null
        ;
    }

    /// <summary>
    /// The view exposes the live dictionary, so entries added later show up through a reference
    /// obtained earlier.
    /// </summary>
    public IReadOnlyDictionary<int, IForeignKeySpecs> NewConstraints => _newConstraints;

    /// <summary>
    /// Dictionary.Add throws ArgumentException when the id is already present, so each id can be
    /// recorded at most once per group.
    /// </summary>
    public void NewConstraintsAdd(int id, IForeignKeySpecs specs)
    {
      _newConstraints.Add(id, specs);
    }

    public IReadOnlyDictionary<int, IForeignKeySpecs> ModifyConstraints => _modifyConstraints;

    public void ModifyConstraintsAdd(int id, IForeignKeySpecs specs)
    {
      _modifyConstraints.Add(id, specs);
    }

    public IReadOnlyDictionary<int, string> DropConstraints => _dropConstraints;

    public void DropConstraintsAdd(int id, string name)
    {
      _dropConstraints.Add(id, name);
    }

    public IReadOnlyDictionary<int, string> RenameConstraints => _renameConstraints;

    public void RenameConstraintsAdd(int id, string name)
    {
      _renameConstraints.Add(id, name);
    }

    public IReadOnlyDictionary<int, IIndexSpecs> NewIndexes => _newIndexes;

    public void NewIndexesAdd(int id, IIndexSpecs specs)
    {
      _newIndexes.Add(id, specs);
    }

    public IReadOnlyDictionary<int, IIndexSpecs> ModifyIndexes => _modifyIndexes;

    public void ModifyIndexesAdd(int id, IIndexSpecs specs)
    {
      _modifyIndexes.Add(id, specs);
    }

    public IReadOnlyDictionary<int, string> DropIndexes => _dropIndexes;

    public void DropIndexesAdd(int id, string name)
    {
      _dropIndexes.Add(id, name);
    }

    public IReadOnlyDictionary<int, string> RenameIndexes => _renameIndexes;

    public void RenameIndexesAdd(int id, string name)
    {
      _renameIndexes.Add(id, name);
    }

    public IReadOnlyDictionary<int, IIndexSpecs> RebuildIndexes => _rebuildIndexes;

    /// <summary>
    /// Rebuild entries sit in a group of their own, so the same id may also appear in the new or
    /// modified index groups.
    /// </summary>
    public void RebuildIndexAdd(int id, IIndexSpecs specs)
    {
      _rebuildIndexes.Add(id, specs);
    }

    public IReadOnlyDictionary<int, IFieldSpecs> NewFields => _newFields;

    public void NewFieldsAdd(int id, IFieldSpecs specs)
    {
      _newFields.Add(id, specs);
    }

    public IReadOnlyDictionary<int, IFieldSpecs> ModifyFields => _modifyFields;

    public void ModifyFieldsAdd(int id, IFieldSpecs specs)
    {
      _modifyFields.Add(id, specs);
    }

    public IReadOnlyDictionary<int, string> DropFields => _dropFields;

    public void DropFieldsAdd(int id, string name)
    {
      _dropFields.Add(id, name);
    }


    /// <summary>
    /// Recomputed on every read rather than cached, so it reflects Add calls made after an earlier
    /// check.
    /// </summary>
    public bool IsEmpty => CheckIsEmpty();

    /// <summary>
    /// All groups start empty and the primary key slot null, so a fresh instance reports IsEmpty as
    /// true.
    /// </summary>
    public ImpactTableSpecs()
    {
      _newConstraints = new Dictionary<int, IForeignKeySpecs>();
      _modifyConstraints = new Dictionary<int, IForeignKeySpecs>();
      _dropConstraints = new Dictionary<int, string>();
      _renameConstraints = new Dictionary<int, string>();

      _newIndexes = new Dictionary<int, IIndexSpecs>();
      _modifyIndexes = new Dictionary<int, IIndexSpecs>();
      _dropIndexes = new Dictionary<int, string>();
      _renameIndexes = new Dictionary<int, string>();
      _rebuildIndexes = new Dictionary<int, IIndexSpecs>();

      _newFields = new Dictionary<int, IFieldSpecs>();
      _modifyFields = new Dictionary<int, IFieldSpecs>();
      _dropFields = new Dictionary<int, string>();
    }
  }
}
