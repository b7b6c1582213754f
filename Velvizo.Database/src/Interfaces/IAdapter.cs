/*
 * Contract for a database server adapter: it lists installed instances, holds connection settings,
 * and creates, opens, drops, checks and renames databases by name, returning an IConnection for a
 * created or opened one.
 */
using System.Collections.Generic;


namespace Velvizo.Database.Interfaces
{
  public interface IAdapter
  {
    string Name { get; }
    List<string> GetInstalledInstances();
    void SetConnectionData(string server, bool integrated, string user, string pwd);
    string Server { get; set; }
    IConnection CreateDatabase(string name, string collation);
    IConnection OpenDatabase(string name);
    void DropDatabase(string name);
    bool CheckDatabase(string name);
    void RenameDatabase(string name, string newName);
    IAdapterSpecs Supports { get; }
    void ClearConnectionPool(string dbName);
  }
}
