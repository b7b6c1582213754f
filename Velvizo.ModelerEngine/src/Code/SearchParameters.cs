/*
 * Settings for a text search with an optional replace. The base class holds the term, three match
 * flags, replace mode and the replacement text. GeneralSearchParameters adds a search scope, and
 * DocumentSearchParameters adds the code to search with a Start and End. All members are plain
 * auto-properties: flags default to false, strings to null and ints to 0. How the flags combine is
 * left to whatever code runs the search.
 */
namespace Velvizo.ModelerEngine.Code {
  
  public class SearchParameters {
    public string Term {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      get;
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      set;
    }

    /// <summary>
    /// With all three flags false, the search is case-insensitive, unanchored and literal, unless
    /// the consuming code treats the defaults differently.
    /// </summary>
    public bool MatchCase {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      get;
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      set;
    }

    public bool MatchWord {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      get;
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      set;
    }

    public bool MatchRegex {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      get;
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      set;
    }

    /// <summary>
    /// Replacement is only meaningful together with ReplaceMode. Both are settable independently,
    /// and nothing here ties them together.
    /// </summary>
    public bool ReplaceMode {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      get;
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      set;
    }

    /// <summary>
    /// Null unless set. Consumers should not assume an empty string.
    /// </summary>
    public string Replacement {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      get;
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      set;
    }
  } // class SearchParameters

  /// <summary>
  /// Adds only a CodeSearchScope. It is sealed, so scope-based searches use this type directly.
  /// </summary>
  public sealed class GeneralSearchParameters : SearchParameters {

    public CodeSearchScope Scope {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      get;
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      set;
    }
  } // class GeneralSearchParameters

  /// <summary>
  /// Carries the text itself instead of referring to a stored object, so a search can run over code
  /// held only in memory.
  /// </summary>
  public sealed class DocumentSearchParameters : SearchParameters {
    public string Code {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      get;
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      set;
    }

    /// <summary>
    /// Start and End are independent ints. Nothing here checks their order or that they lie within
    /// Code.
    /// </summary>
    public int Start {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      get;
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      set;
    }

    public int End {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      get;
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      set;
    }
  } // class DocumentSearchParameters

} // namespace Velvizo.ModelerEngine.Code
