/*
 * Id and name shared by field, index and foreign key specs.
 */
namespace Velvizo.Database.Structure
{
  public interface IDatabaseMember
  {
    int Id { get; set; }
    string Name { get; set; }
  }
}
