/*
 * A mutable holder that pairs a code string with the object id and package id it belongs to. There
 * is no validation, so unset ids stay 0 and an unset Code stays null.
 */
namespace Velvizo.ModelerEngine.Code {

  public sealed class OpenTabCode {
    public long ObjectId {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      get;
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      set;
    }

    public long PackageId {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      get;
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      set;
    }

    /// <summary>
    /// Plain text with no link to ObjectId. Nothing here checks that the two match.
    /// </summary>
    public string Code {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      get;
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      set;
    }
  } // class OpenTabCode

} // namespace Velvizo.ModelerEngine.Code
