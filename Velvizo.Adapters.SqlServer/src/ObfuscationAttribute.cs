#pragma warning disable
using System;
using System.Runtime.CompilerServices;

/// <summary>Indicates that an entity is added to the exclusions list.</summary>
[AttributeUsage(
    AttributeTargets.Assembly
    | AttributeTargets.Class
    | AttributeTargets.Delegate
    | AttributeTargets.Enum
    | AttributeTargets.Event
    | AttributeTargets.Field
    | AttributeTargets.Interface
    | AttributeTargets.Method
    | AttributeTargets.Parameter
    | AttributeTargets.Property
    | AttributeTargets.Struct,
    AllowMultiple = true,
    Inherited = false
)]
public sealed class ObfuscationAttribute : Attribute
{
  /// <summary>Indicates whether the attribute applies to the members too.</summary>
  private bool m_applyToMembers = true;

  /// <summary>Indicates whether this entity is excluded.</summary>
  private bool m_exclude = true;

  /// <summary>Specifies the feature to which this attribute is related.</summary>
  private string m_feature = "all";

  /// <summary>Indicates whether the attributed entity should be removed afterward.
  /// </summary>
  private bool m_strip = true;

  /// <summary>
  /// Indicates whether the element to which this attribute is applied should have
  /// its members obfuscated. This property is irrelevant for elements other than
  /// classes and structs.
  /// </summary>
  public bool ApplyToMembers
  {
    // NoInlining on each accessor keeps it a separate method, so tooling that works on the marked
    // entity still finds it as its own member.
    [MethodImpl(MethodImplOptions.NoInlining)]
    get
    {
      return m_applyToMembers;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    set
    {
      m_applyToMembers = value;
    }
  }

  /// <summary>
  /// Indicates whether the element to which this attribute is applied should be
  /// excluded from obfuscation (default), or if it should be specifically
  /// *included* when that would not be the default behavior.
  /// </summary>
  public bool Exclude
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    get
    {
      return m_exclude;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    set
    {
      m_exclude = value;
    }
  }

  /// <summary>
  /// Specifies the feature to which this attribute is related. If
  /// it is not specified then the attribute applies to all features.
  /// </summary>
  public string Feature
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    get
    {
      return m_feature;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    set
    {
      m_feature = value;
    }
  }

  /// <summary>Indicates whether the attributed entity should be removed from the
  /// assembly after obfuscation.</summary>
  public bool StripAfterObfuscation
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    get
    {
      return m_strip;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    set
    {
      m_strip = value;
    }
  }

  /// <summary>Initializes a new instance of the ObfuscationAttribute class.</summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
  public ObfuscationAttribute()
  {
  }
}
