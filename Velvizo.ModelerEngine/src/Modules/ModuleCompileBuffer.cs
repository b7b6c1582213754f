namespace Velvizo.ModelerEngine.Modules
  {
  /// <summary>
  /// Buffer used to hold relevant information about modules during compilation
  /// </summary>
  public class ModuleCompileBuffer
    {
    /// <summary>
    /// Object id of the module or form in the solution database.
    /// </summary>
    public long Id
      { get; set; }

    /// <summary>
    /// Source text that is compiled; for forms this is the form's source code.
    /// </summary>
    public string Code
      { get; set; }

    public string Name
      { get; set; }

    public long PackageId
      { get; set; }

    public string PackageName
      { get; set; }
    }//Class
  }//Namespace
