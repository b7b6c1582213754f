/*
 * One column of an index or primary key: its field id and sort direction.
 */
namespace Velvizo.Database.Structure
{
  public interface IIndexPositionSpecs
  {
    int FieldId { get; set; }
    bool Descending { get; set; }
    bool IsEqual(IIndexPositionSpecs other);
    bool IsValid(ITableSpecs tableSpecs, out string errorMessage);
    IIndexPositionSpecs GetCopy();
  }
}
