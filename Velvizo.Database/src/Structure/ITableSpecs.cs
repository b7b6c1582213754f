/*
 * Table definition: id, name, owning package id and name, and a full name. Fields, indexes and
 * foreign keys sit in dictionaries keyed by their int ids and are changed through the Add and
 * Remove methods, with the primary key set as one object. Validation needs the database specs, and
 * GetCopy and IsEqualTo support comparing two definitions.
 */
using System.Collections.Generic;


namespace Velvizo.Database.Structure
{
  public interface ITableSpecs
  {
    long Id { get; set; }
    string Name { get; set; }
    long PackageId { get; set; }
    string PackageName { get; set; }
    string FullName { get; }
    IReadOnlyDictionary<int, IFieldSpecs> Fields { get; }
    IReadOnlyDictionary<int, IIndexSpecs> Indexes { get; }
    IReadOnlyDictionary<int, IForeignKeySpecs> ForeignKeys { get; }
    IPrimaryKeySpecs PrimaryKey { get; set; }

    void AddFieldSpecs(IFieldSpecs specs);
    void RemoveFieldSpecs(int fieldId);
    void AddIndexSpecs(IIndexSpecs specs);
    void RemoveIndexSpecs(int indexId);
    void AddForeignKeySpecs(IForeignKeySpecs specs);
    void RemoveForeignKeySpecs(int constId);
    bool IsEqualTo(ITableSpecs other);

    bool IsValid(IDatabaseSpecs databaseSpecs, out string errorMessage);
    ITableSpecs GetCopy();
    void ClearForeignKeys();
  }
}
