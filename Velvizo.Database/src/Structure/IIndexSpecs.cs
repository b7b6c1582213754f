/*
 * Index definition: a unique flag and ordered positions, each a field id and direction, changed by
 * append, or by edit or delete at a list index; validated against its table.
 */
using System.Collections.Generic;


namespace Velvizo.Database.Structure
{
  public interface IIndexSpecs : IDatabaseMember
  {
    bool Unique { get; set; }
    void AppendPosition(int fieldId, bool descending);
    void EditPosition(int index, int fieldId, bool descending);
    void DeletePosition(int index);
    IReadOnlyList<IIndexPositionSpecs> Positions { get; }
    bool IsEqual(IIndexSpecs other);
    bool IsFunctionallyEqual(IIndexSpecs other);
    bool IsValid(ITableSpecs tableSpecs, out string errorMessage);
    IIndexSpecs GetCopy();
  }
}
