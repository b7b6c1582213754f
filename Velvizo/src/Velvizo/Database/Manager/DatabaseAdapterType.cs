namespace Velvizo.Database.Manager
{
/// <summary>
/// The type of database adapter.
/// </summary>
public enum DatabaseAdapterType
  {
  /// <summary>
  /// SQL Server database.
  /// </summary>
  SqlServer=1,
  /// <summary>
  /// PostgreSQL database.
  /// </summary>
  PostgreSQL=2,
  /// <summary>
  /// Firebird database.
  /// </summary>
  Firebird=3,
  /// <summary>
  /// A MemoryDB database.
  /// </summary>
  MemoryDB=0x51,
  /// <summary>
  /// The database adapter type is not known.
  /// </summary>
  Unknown=0x63
  }
}
