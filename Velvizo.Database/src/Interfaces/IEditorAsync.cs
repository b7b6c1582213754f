/*
 * Task-based twins of the inherited IEditor operations; InsertAsync returns the autonumber as its
 * task result, because async methods cannot have out parameters.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;

namespace Velvizo.Database.Interfaces
{
  public interface IEditorAsync : IEditor
  {
    Task<long> InsertAsync(IReadOnlyDictionary<int, Cell> allValues);
    Task UpdateAsync(IReadOnlyDictionary<int, Cell> allValues);
    Task UpdateAsync(IReadOnlyDictionary<int, Cell> assignValues, List<WhereConditionSpecs> conditions);
    Task DeleteAsync(IReadOnlyDictionary<int, Cell> primarykeyValues);
    Task DeleteAsync(IReadOnlyList<WhereConditionSpecs> conditions);
  }
}
