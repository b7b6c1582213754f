/*
 * Compares a table's current specification with its intended one and records each difference in a
 * new ImpactTableSpecs. CalculateImpact resets the result and then handles fields, primary key,
 * indexes and constraints in that order. Each of these passes sorts elements by id into dropped
 * (only in the old specs), new (only in the new specs), and modified or renamed (in both). Fields
 * must come first because the primary key check and the index rebuild list both read the
 * modified-fields set. Index rebuilds are added last and only when something else changed;
 * otherwise the method returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Velvizo.Database.Interfaces;
using Velvizo.Database.Structure;

namespace Velvizo.Database.Impact
{
  public sealed class ImpactTableCalculator
  {

    /// <summary>
    /// Outcome for an element present in both versions: none when it is equal in function and name,
    /// rename when only the name differs, modify otherwise.
    /// </summary>
    private enum ImpactTypeEnum
    {
      ImpactNone,
      ImpactRename,
      ImpactModify,
    }

    private readonly IAdapter _adapter;
    private readonly ITableSpecs _table;
    /// <summary>
    /// _table holds the specs before the change and _specs the specs after it; both are indexed by
    /// the same element ids.
    /// </summary>
    private readonly ITableSpecs _specs;
    /// <summary>
    /// Replaced on each CalculateImpact call, so repeated calls start from an empty result.
    /// </summary>
    private ImpactTableSpecs _impact;

    public ImpactTableCalculator(IAdapter adapter, ITableSpecs table, ITableSpecs after)
    {
      _adapter = adapter;
      _table = table;
      _specs = after;
    }

    public ImpactTableSpecs CalculateImpact()
    {
      _impact = new ImpactTableSpecs();
      ProcessTable();
      // Returning before collecting rebuilds loses nothing: rebuilds come only from modified
      // fields, and any modified field already makes the result non-empty.
      if(_impact.IsEmpty)
        return null;
      CollectIndexRebuilds();
      return _impact;
    }

    private void CollectIndexRebuilds()
    {
      foreach (int id in GetIndexRebuildList())
      {
        IIndexSpecs specs = _specs.Indexes[id];
        _impact.RebuildIndexAdd(id, specs);
      }
    }

    /// <summary>
    /// Any index of the new specs with a position on a modified field is listed, even one already
    /// recorded as new or modified. For example, with field 5 modified, an index over fields (3, 5)
    /// puts that index's id in the list.
    /// </summary>
    private HashSet<int> GetIndexRebuildList()
    {
      HashSet<int> listRebuild = new HashSet<int>();
      HashSet<int> modifiedFields = new HashSet<int>();
      foreach (IFieldSpecs field in _impact.ModifyFields.Values)
        modifiedFields.Add(field.Id);
      foreach (IIndexSpecs index in _specs.Indexes.Values)
        if (IndexNeedsRebuild(index, modifiedFields))
          listRebuild.Add(index.Id);
      return listRebuild;
    }

    private bool IndexNeedsRebuild(IIndexSpecs index, HashSet<int> modifiedFields)
    {
      foreach (IIndexPositionSpecs pos in index.Positions)
        if (modifiedFields.Contains(pos.FieldId))
          return true;
      return false;
    }

    private void ProcessTable()
    {
      Fields();
      PrimaryKey();
      Indexes();
      Constraints();
      if (_impact != null)
        _impact.TableId = _specs.Id;
    }

    private void Constraints()
    {
      DroppedConstraints();
      NewConstraints();
      ModifiedConstraints();
    }

    private void DroppedConstraints()
    {
      foreach (int id in _table.ForeignKeys.Keys)
        if (!_specs.ForeignKeys.ContainsKey(id))
        {
          string name = _table.ForeignKeys[id].Name;
          _impact.DropConstraintsAdd(id, name);
        }
    }

    private void DroppedIndexes()
    {
      foreach (int id in _table.Indexes.Keys)
        if (!_specs.Indexes.ContainsKey(id))
        {
          string name = _table.Indexes[id].Name;
          _impact.DropIndexesAdd(id, name);
        }

    }

    private void DroppedFields()
    {
      // An id present before but absent after counts as dropped, and only its old name is kept
      // because the element has no new specs.
      foreach (int id in _table.Fields.Keys)
        if (!_specs.Fields.ContainsKey(id))
        {
          string name = _table.Fields[id].Name;
          _impact.DropFieldsAdd(id, name);
        }
    }

    private void NewConstraints()
    {
      foreach(int id in _specs.ForeignKeys.Keys)
        if (!_table.ForeignKeys.ContainsKey(id))
          _impact.NewConstraintsAdd(id, _specs.ForeignKeys[id]);
    }

    private void NewIndexes()
    {
      foreach (int id in _specs.Indexes.Keys)
        if (!_table.Indexes.ContainsKey(id))
          _impact.NewIndexesAdd(id, _specs.Indexes[id]);
    }

    private void NewFields()
    {
      foreach (int id in _specs.Fields.Keys)
        if (!_table.Fields.ContainsKey(id))
          _impact.NewFieldsAdd(id, _specs.Fields[id]);
    }

    private void ModifiedConstraints()
    {
      foreach (int id in _specs.ForeignKeys.Keys)
      {
        IForeignKeySpecs specsAfter = _specs.ForeignKeys[id];
        // Only ids present in both versions are judged here; new and dropped ones were handled by
        // the two earlier passes.
        if (_table.ForeignKeys.ContainsKey(id))
        {
          ImpactTypeEnum impact = ImpactNeededConstraint(id, specsAfter);
          if (impact == ImpactTypeEnum.ImpactModify)
            _impact.ModifyConstraintsAdd(id, specsAfter);
          else if (impact == ImpactTypeEnum.ImpactRename)
            _impact.RenameConstraintsAdd(id, specsAfter.Name);
        }
      }
    }

    private void ModifiedIndexes()
    {
      foreach (int id in _specs.Indexes.Keys)
      {
        if (_table.Indexes.ContainsKey(id))
        {
          IIndexSpecs specsAfter = _specs.Indexes[id];
          ImpactTypeEnum impact = ImpactNeededIndex(id, specsAfter);
          if (impact == ImpactTypeEnum.ImpactModify)
            _impact.ModifyIndexesAdd(id, specsAfter);
          else if (impact == ImpactTypeEnum.ImpactRename)
            _impact.RenameIndexesAdd(id, specsAfter.Name);
        }
      }
    }

    /// <summary>
    /// Functional equality is checked first, so a constraint that both changes and is renamed is
    /// recorded once as a modification, with the new name inside its specs.
    /// </summary>
    private ImpactTypeEnum ImpactNeededConstraint(int constId, IForeignKeySpecs newSpecs)
    {
      IForeignKeySpecs oldSpecs = _table.ForeignKeys[constId];
      if (oldSpecs.IsFunctionallyEqual(newSpecs))
      {
        if (oldSpecs.Name == newSpecs.Name)
          return ImpactTypeEnum.ImpactNone;
        return ImpactTypeEnum.ImpactRename;
      }
      return ImpactTypeEnum.ImpactModify;
    }

    private ImpactTypeEnum ImpactNeededIndex(int indexId, IIndexSpecs newSpecs)
    {
      IIndexSpecs oldSpecs = _table.Indexes[indexId];
      if (oldSpecs.IsFunctionallyEqual(newSpecs))
      {
        if (oldSpecs.Name == newSpecs.Name)
          return ImpactTypeEnum.ImpactNone;
        return ImpactTypeEnum.ImpactRename;
      }
      return ImpactTypeEnum.ImpactModify;
    }

    private void ModifiedFields()
    {
      foreach (int id in _specs.Fields.Keys)
      {
        if (_table.Fields.ContainsKey(id))
        {
          IFieldSpecs fieldAfter = _specs.Fields[id];
          IFieldSpecs fieldBefore = _table.Fields[id];
          // Fields have no separate rename category: any inequality IsEqual reports records the
          // whole new field as modified.
          if (!fieldAfter.IsEqual(fieldBefore))
          {
            _impact.ModifyFieldsAdd(id, fieldAfter);
          }
        }
      }
    }

    private void Indexes()
    {
      DroppedIndexes();
      NewIndexes();
      ModifiedIndexes();
    }

    private void Fields()
    {
      DroppedFields();
      NewFields();
      ModifiedFields();
    }

    private void PrimaryKey()
    {
      if (NeedImpactPrimaryKey())
        AddPrimaryKeyImpact();
    }

    private bool NeedImpactPrimaryKey()
    {
      // The key counts as impacted when its field list changed. It also counts when the adapter
      // cannot alter a field in a primary key and one of the key's fields is in the modified set.
      return PrimaryKeyModified() 
        || (
        AdapterRequiresRebuildingPrimaryKey() && PrimaryKeyFieldModified());
    }

    private bool PrimaryKeyModified()
    {
      // Order matters: before (1, 2) and after (2, 1) have equal counts but differ at position 0,
      // so the key is reported as modified.
      if (_specs.PrimaryKey.Positions.Count != _table.PrimaryKey.Positions.Count)
        return true;
      for (int i = 0; i < _specs.PrimaryKey.Positions.Count; i++)
      {
        int idBefore = _table.PrimaryKey.Positions[i].FieldId;
        int idAfter = _specs.PrimaryKey.Positions[i].FieldId;
        if (idBefore != idAfter)
          return true;
      }
      return false;
    }

    private bool AdapterRequiresRebuildingPrimaryKey()
    {
      return !_adapter.Supports.CanModifyFieldInPrimaryKey;
    }

    private bool PrimaryKeyFieldModified()
    {
      foreach (IIndexPositionSpecs position in _specs.PrimaryKey.Positions)
      {
        int fieldId = position.FieldId;
        if (_impact.ModifyFields.ContainsKey(fieldId))
          return true;
      }
      return false;
    }

    private void AddPrimaryKeyImpact()
    {
      // The whole new primary key is stored, not just the positions that changed.
      _impact.PrimaryKeyImpact = _specs.PrimaryKey;
    }


  }

}
