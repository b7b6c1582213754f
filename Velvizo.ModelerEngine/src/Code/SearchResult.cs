/*
 * A match found by a search, given as a start Position and a Length, with an inclusive end
 * computed from the two. GlobalSearchResult adds the id of the object where the match was found.
 */
namespace Velvizo.ModelerEngine.Code {
  public class SearchResult {
    public int Position {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      get;
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      set;
    }

    public int Length {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      get;
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      set;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public int GetEndPosition() {
      // The end is inclusive. Position 10 with Length 3 gives 12, and Length 0 gives Position
      // minus 1.
      return Position + Length - 1;
    }
  } // class SearchResult

  /// <summary>
  /// Adds ObjectId so a match can be traced to the object it was found in.
  /// </summary>
  public class GlobalSearchResult : SearchResult {
    public long ObjectId {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      get;
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      set;
    }
  } // class GlobalSearchResult

} // namespace Velvizo.ModelerEngine.Code
