/*
 * Describes one table column: its id, name, data type with length and decimals, nullability and
 * auto-numbering settings. It copies itself member by member and compares with another field at
 * two levels, IsSameType for the type part and IsEqual for the whole. Validation is handed to
 * SpecsValidator.
 */
using System.Runtime.CompilerServices;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Database.Structure
{
  [System.Serializable]
  internal sealed class FieldSpecs : IFieldSpecs, IDatabaseMember
  {
    public int Id { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    public string Name { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    public DBDataTypes DataType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    public int MaxLength { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    public int Decimals { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    public bool AllowNulls { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    public bool AutoNumber { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    public int AutonumberStart { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public IFieldSpecs GetCopy()
    {
      return new FieldSpecs
      {
        Id = Id,
        Name = Name,
        DataType = DataType,
        MaxLength = MaxLength,
        Decimals = Decimals,
        AllowNulls = AllowNulls,
        AutoNumber = AutoNumber,
        AutonumberStart = AutonumberStart,
      };
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsEqual(IFieldSpecs other)
    {
      // MaxLength and Decimals are compared through IsSameType, so all eight properties take part,
      // and two otherwise identical fields with different ids are not equal.
      return Id == other.Id &&
             Name == other.Name &&
             IsSameType(other) &&
             AllowNulls == other.AllowNulls &&
             AutonumberStart == other.AutonumberStart &&
             AutoNumber == other.AutoNumber;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsSameType(IFieldSpecs other)
    {
      // Only the three type members count here, so a renamed field, or one with different
      // nullability, still has the same type.
      return DataType == other.DataType &&
             MaxLength == other.MaxLength &&
             Decimals == other.Decimals;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override string ToString()
    {
      // For a field named "Age" this gives "Field  Age", and for a null name just "Field  ".
      return DatabaseSpecs.GetSpecsText("Field  ", Name);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsValid(out string errorMessage)
    {
      return SpecsValidator.IsValid(this, out errorMessage);
    }
  }
}
