/*
 * Foreign key: a target table id plus ordered field ids; validation takes both the owning table
 * and the whole database, since the target table lives elsewhere.
 */
using System.Collections.Generic;


namespace Velvizo.Database.Structure
{
  public interface IForeignKeySpecs : IDatabaseMember
  {
    long TableTo { get; set; }
    void AppendField(int field);
    IReadOnlyList<int> Fields { get; }
    void RemoveAtPosition(int index);
    bool IsEqual(IForeignKeySpecs other);
    bool IsFunctionallyEqual(IForeignKeySpecs other);
    bool IsValid(ITableSpecs tableSpecs, IDatabaseSpecs databaseSpecs, out string errorMessage);
    IForeignKeySpecs GetCopy();
  }
}
