using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Velvizo.Execution.Server.VirtualDom
{
  /// <summary>
  /// Holds internal information about a style.
  /// </summary>
  [System.Serializable]
  public sealed class VirtualDocumentStyle
  {
    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    /// <value>The identifier.</value>
    public long StyleId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    /// <summary>
    /// Gets or sets the h reference.
    /// </summary>
    /// <value>The h reference.</value>
    public string HRef { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
  }

  /// <summary>
  /// Holds internal information about the styles.
  /// </summary>
  [System.Serializable]
  public sealed class VirtualDocumentStyles : IReadOnlyList<VirtualDocumentStyle>
  {
    /// <summary>
    /// Stores the styles in insertion order, which is the order they are enumerated and linked.
    /// </summary>
    private readonly List<VirtualDocumentStyle> _styles;
    /// <summary>
    /// Mirrors the ids in _styles so that Contains and the duplicate check in Add are set lookups
    /// instead of list scans.
    /// </summary>
    private readonly HashSet<long> _styleIds;

    /// <summary>
    /// Initializes a new instance of the <see cref="VirtualDocumentStyles"/> class.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public VirtualDocumentStyles()
    {
      _styles = new List<VirtualDocumentStyle>();
      _styleIds = new HashSet<long>();
    }

    /// <summary>
    /// Gets the number of elements in the collection.
    /// </summary>
    public int Count
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return _styles.Count;
      }
    }

    /// <summary>
    /// Gets the element at the specified index in the read-only list.
    /// </summary>
    public VirtualDocumentStyle this[int index]
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return _styles[index];
      }
    }

    /// <summary>
    /// Returns an enumerator that iterates through the collection.
    /// </summary>
    /// <returns>
    /// A <see cref="T:System.Collections.Generic.IEnumerator`1"></see> that can be used to iterate through the collection.
    /// </returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IEnumerator<VirtualDocumentStyle> GetEnumerator()
    {
      return _styles.GetEnumerator();
    }

    /// <summary>
    /// Returns an enumerator that iterates through a collection.
    /// </summary>
    /// <returns>
    /// An <see cref="T:System.Collections.IEnumerator"></see> object that can be used to iterate through the collection.
    /// </returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    IEnumerator IEnumerable.GetEnumerator()
    {
      return _styles.GetEnumerator();
    }

    /// <summary>
    /// Checks whether a style id exists.
    /// </summary>
    /// <param name="styleId">The style id to check for.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Contains(long styleId)
    {
      return _styleIds.Contains(styleId);
    }

    /// <summary>
    /// Adds a style to this list.
    /// </summary>
    /// <param name="styleId">The style id.</param>
    /// <param name="href">The href.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Add(long styleId, string href)
    {
      // A repeated id is ignored, and the first href given for it is kept. Both collections are
      // only ever added to together, so they stay in step with each other.
      if(!_styleIds.Contains(styleId))
      {
        _styleIds.Add(styleId);
        _styles.Add(new VirtualDocumentStyle { StyleId = styleId, HRef = href });
      }
    }
  }
}
