/*
 * In-memory description of a database schema: name, collation, and packages and tables keyed by
 * long id. GetCopy and IsEqualTo let a copy be compared with another spec, and IsValid reports any
 * problem as a message.
 */
using System.Collections.Generic;

namespace Velvizo.Database.Structure
{
  public interface IDatabaseSpecs
  {
    /* DATABASE METADATA */
    string Name { get; set; }
    string CollationName { get; set; }

    /* PACKAGES */
    IReadOnlyDictionary<long, IPackageSpecs> Packages { get; }
    void AddPackage(long id, string name);
    void DropPackage(long packageId);

    /* TABLES */
    IReadOnlyDictionary<long, ITableSpecs> Tables { get; }
    void AddTable(ITableSpecs specs);
    void DropTable(long tableId);

    /* VALIDATION */
    bool IsValid(out string errorMessage);

    /* UTILITIES - SPECS COMPARISON */
    IDatabaseSpecs GetCopy();
    bool IsEqualTo(IDatabaseSpecs other);
  }
}
