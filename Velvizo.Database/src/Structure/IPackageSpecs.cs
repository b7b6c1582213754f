/*
 * A package id with its name, comparable through IsEqualTo.
 */
namespace Velvizo.Database.Structure
{
  public interface IPackageSpecs
  {
    long PackageId { get; set; }
    string PackageName { get; set; }
    bool IsEqualTo(IPackageSpecs other);
  }
}
