/*
 * Event argument types for a code replace run. One reports a finished object with its count, one
 * reports an error message, and one reports progress. On the progress type the counters and
 * current object have internal setters, so only this assembly fills them. Abort is the one value a
 * subscriber can write back.
 */
namespace Velvizo.ModelerEngine.Code {

  using System;

  public class ReplaceDoneEventArgs : EventArgs {
    public string ObjectName {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      get;
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      set;
    }

    /// <summary>
    /// The number of replacements made in ObjectName. It is 0 until set.
    /// </summary>
    public int Replacements {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      get;
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      set;
    }
  } // class ReplaceDoneEventArgs

  public class ReplaceErrorEventArgs : EventArgs {
    public string Message {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      get;
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      set;
    }
  } // class ReplaceErrorEventArgs

  public class ReplaceProgressEventArgs : EventArgs {
    /// <summary>
    /// Completed and Total are set only inside the assembly. Nothing here checks that Completed
    /// stays at or below Total.
    /// </summary>
    public int Completed {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      get;
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal set;
    }

    public int Total {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      get;
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal set;
    }

    /// <summary>
    /// The name of the object being processed when the event is raised.
    /// </summary>
    public string CurrentObject {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      get;
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      internal set;
    }

    /// <summary>
    /// Publicly settable and false by default. A handler sets it to true to pass a value back to
    /// the code raising the event.
    /// </summary>
    public bool Abort {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      get;
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      set;
    }
  } // class ReplaceProgressEventArgs

} // namespace Velvizo.ModelerEngine.Code
