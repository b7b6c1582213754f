using System.Collections.Generic;

namespace Velvizo.ModelerEngine.Modules
  {
  /// <summary>
  /// Buffer used to hold relevant information about forms during compilation
  /// </summary>
  public sealed class FormCompileBuffer : ModuleCompileBuffer
    {
    /// <summary>
    /// Form markup that is compiled along with the inherited Code.
    /// </summary>
    public string BodyOuterHtml
      { get; set; }

    public bool Main
      { get; set; }

    public string Title
      { get; set; }

    public string Favicon
      { get; set; }

    /// <summary>
    /// Ids of FormStyle entries, in the order the cursor returns them.
    /// </summary>
    public List<long> Styles
      { get; set; }

    }//Class
  }//Namespace
