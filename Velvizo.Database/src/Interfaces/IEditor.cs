/*
 * Row changes with values keyed by field id: Insert reports the generated autonumber through out,
 * while Update and Delete take either key values or where conditions.
 */
using System.Collections.Generic;

using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Database.Interfaces
{
  public interface IEditor
  {
    void Insert(IReadOnlyDictionary<int, Cell> allValues, out long autonumber);
    void Update(IReadOnlyDictionary<int, Cell> allValues);
    void Update(IReadOnlyDictionary<int, Cell> assignValues, List<WhereConditionSpecs> conditions);
    void Delete(IReadOnlyDictionary<int, Cell> primarykeyValues);
    void Delete(IReadOnlyList<WhereConditionSpecs> conditions);
  }
}
