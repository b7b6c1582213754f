/*
 * A unit of work on an IConnection with Commit and Rollback. It creates, drops and renames
 * packages and tables, moves tables, and copies or deletes compiled binaries; CreateTable and
 * GetTable return ITable handles.
 */
using System;


using Velvizo.Database.Structure;

namespace Velvizo.Database.Interfaces
{
  public interface ITransaction : IDisposable
  {
    void Commit();
    void Rollback();
    IConnection Parent { get; }
    void CreatePackage(IDatabaseSpecs dbSpecs, long packageId);
    void DropPackage(long packageId);
    void RenamePackage(long packageId, string newName);
    ITable CreateTable(IDatabaseSpecs dbSpecs, long tableId, bool includeFKs);
    ITable GetTable(long tableId);
    void DropTable(long tableId);
    void MoveTable(long tableId, long newPackageId);
    void RenameTable(long tableId, string newName);
    void CopyCompiled(BinarySpecs specs);
    void DeleteCompiled(long compileId);
  }
}
