/*
 * Contract for an open database. It creates cursors from a table id, index id and row limit,
 * exposes a lock table, and begins or returns the current transaction. It also reads package
 * names, table previews, table specs and compiled binaries by id, and it is disposable as well as
 * having Close.
 */
using System;
using System.Collections.Generic;


using Velvizo.Database.Structure;
using Velvizo.Extensibility.Operation;
using Velvizo.Database.Operation;


namespace Velvizo.Database.Interfaces
{
  public interface IConnection : IDisposable
  {
    IAdapter Parent { get; }
    string Name { get; }
    ICursor CreateCursor(long tableId, int indexId, int maxRows);
    ILockTable LockTable { get; }
    ITransaction BeginTransaction();
    ITransaction GetCurrentTransaction();
    void Close();
    IReadOnlyDictionary<long, string> PackageNames { get; }
    IReadOnlyDictionary<long, TablePreview> TablesPreview { get; }
    bool FindPackage(string packageName, out long packageId);
    ITableSpecs GetTableSpecs(long tableId);
    DateTime GetCurrentTimeStamp();
    bool FindCompiled(long packageId, string name, out long objectId);
    BinarySpecs ReadCompiled(long compileId);
    IReadOnlyList<BinarySpecs> ReadAllCompiled();
    void GrantAccessUser(string user, string password);
  }
}
