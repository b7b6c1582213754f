/*
 * Describes a foreign key: its id, its name, the id of the referenced table, and an ordered list
 * of field ids in the owning table. Fields are appended one at a time and can be removed by
 * position. Equality compares that list in order, and validation needs both the owning table and
 * the database specs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Velvizo.Database.Structure
{
  [System.Serializable]
  internal sealed class ForeignKeySpecs : IForeignKeySpecs, IDatabaseMember
  {
    /// <summary>
    /// Order matters: IsFunctionallyEqual compares position by position, so [3, 5] and [5, 3] count
    /// as different keys.
    /// </summary>
    private readonly List<int> _fields;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ForeignKeySpecs()
    {
      _fields = new List<int>();
    }

    public long TableTo { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    public int Id { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    public string Name { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public IForeignKeySpecs GetCopy()
    {
      ForeignKeySpecs specs = new ForeignKeySpecs
      {
        TableTo = TableTo,
        Id = Id,
        Name = Name
      };
      // Field ids are re-appended in the same order, so the copy has its own list, and later
      // AppendField calls on either object do not affect the other.
      foreach (var fieldId in _fields)
      {
        specs.AppendField(fieldId);
      }
      return specs;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AppendField(int field)
    {
      _fields.Add(field);
    }

    public IReadOnlyList<int> Fields
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return _fields; }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveAtPosition(int index)
    {
      // The argument is a position in the list, not a field id. An out-of-range position makes
      // List.RemoveAt throw ArgumentOutOfRangeException.
      _fields.RemoveAt(index);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsEqual(IForeignKeySpecs other)
    {
      // IsFunctionallyEqual looks only at the field list, ignoring Id, Name and TableTo, so this
      // method adds the Name and Id checks.
      return Name == other.Name &&
             Id == other.Id &&
             IsFunctionallyEqual(other);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsFunctionallyEqual(IForeignKeySpecs other)
    {
      if (_fields.Count != other.Fields.Count)
      {
        return false;
      }

      for (var i = 0; i < _fields.Count; i++)
      {
        if (_fields.ElementAt(i) != other.Fields.ElementAt(i))
        {
          return false;
        }
      }

      return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsValid(ITableSpecs tableSpecs, IDatabaseSpecs databaseSpecs, out string errorMessage)
    {
      return SpecsValidator.IsValid(this, tableSpecs, databaseSpecs, out errorMessage);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override string ToString()
    {
      return DatabaseSpecs.GetSpecsText("Foreign Key  ", Name);
    }
  }
}
