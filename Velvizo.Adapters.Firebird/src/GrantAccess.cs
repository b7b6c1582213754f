/*
 * Grants a user access to a database file: Execute resolves the path for the stored name through
 * CodeBuilder.GetDatabasePath, then asks the node to grant file access.
 */
using Velvizo.CommonUI;

namespace Velvizo.Adapters.Firebird
{
  internal sealed class GrantAccess
  {
    private readonly ICommonNode _node;
    private readonly string _name;
    private readonly string _user;

    public GrantAccess(ICommonNode node, string name, string user)
    {
      _node = node;
      _name = name;
      _user = user;
    }

    public void Execute()
    {
      string  databasePath  = CodeBuilder.GetDatabasePath(_name);
      _node.GrantFileAccess(_user, databasePath);
    }
  }
}
