using Velvizo.Database.Interfaces;
using Velvizo.ModelerEngine.Solution;
using Velvizo.ModelerEngine.Transport;

namespace Velvizo.ModelerEngine.Modules
  {
  /// <summary>
  /// Loads a buffer used to hold relevant information about modules during
  /// compilation.
  /// </summary>
  internal sealed class ModuleBufferLoader
    {
    #region Private Fields

    readonly ObjectRecord _record;
    readonly IConnection _db;

    #endregion

    #region Constructor

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="record">Record contructed from Solution RdbObject.</param>
    /// <param name="db">Database connection.</param>
    public ModuleBufferLoader
    (
      ObjectRecord record,
      IConnection db
    )
      {
      _record = record;
      _db = db;
      }

    #endregion

    #region Public Methods

    /// <summary>
    /// Loads a buffer used to hold relevant information about modules during
    /// compilation.
    /// </summary>
    public ModuleCompileBuffer Load()
      {
      // Only the module source is read; the other fields are copied from the already loaded
      // ObjectRecord, so they reflect it at the time it was loaded.
      return new ModuleCompileBuffer
        {
        Code = ModuleRecord.ReadCodeOnly(_db, _record.Id),
        Id = _record.Id,
        Name = _record.Name,
        PackageId = _record.PackageId,
        PackageName = _record.PackageName
        };
      }

    #endregion
    } //Class
  } //Namespace
