/*
 * Holds one shared isolation level constant, fixed at read committed.
 */
using System.Data;

namespace Velvizo.Database.Operation
{
  public static class DatabaseSettings
  {
    public const IsolationLevel Isolation = IsolationLevel.ReadCommitted;
  }
}
