/*
 * Primary key as ordered positions; unlike an index it has no id, name or unique flag, and
 * positions can only be appended.
 */
using System.Collections.Generic;

namespace Velvizo.Database.Structure
{
  public interface IPrimaryKeySpecs
  {
    void AppendPosition(int fieldId, bool descending);
    IReadOnlyList<IIndexPositionSpecs> Positions { get; }
    bool IsEqual(IPrimaryKeySpecs other);
    bool IsValid(ITableSpecs tableSpecs, out string errorMessage);
    IPrimaryKeySpecs GetCopy();
  }
}
