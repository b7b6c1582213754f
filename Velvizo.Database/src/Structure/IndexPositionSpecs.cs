/*
 * Describes one column of an index, a field id and its sort direction. It provides a copy, an
 * equality check on both values, and validation against the owning table, which is handed to
 * SpecsValidator.
 */
using System.Runtime.CompilerServices;

namespace Velvizo.Database.Structure
{
  [System.Serializable]
  internal sealed class IndexPositionSpecs : IIndexPositionSpecs
  {
    public int FieldId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    public bool Descending { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public IIndexPositionSpecs GetCopy()
    {
      return new IndexPositionSpecs
      {
        FieldId = FieldId,
        Descending = Descending
      };
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsEqual(IIndexPositionSpecs other)
    {
      // Both the field and the direction must match, so the same field ascending and descending
      // are different positions.
      return FieldId == other.FieldId &&
             Descending == other.Descending;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsValid(ITableSpecs tableSpecs, out string errorMessage)
    {
      return SpecsValidator.IsValid(this, tableSpecs, out errorMessage);
    }
  }
}
