/*
 * Declares an attribute that can be applied several times to the same assembly, type, member or
 * parameter and is not passed down to derived types. Its four settings live in private fields,
 * each read and written through a property pair with no checks.
 */
using System;

/// <summary>
/// AllowMultiple = true lets one target carry several instances, for example with different Feature
/// values. Inherited = false keeps a subclass from reporting its base class's instances when
/// attributes are read with inheritance.
/// </summary>
[AttributeUsage(
  AttributeTargets.Assembly |
  AttributeTargets.Class |
  AttributeTargets.Delegate |
  AttributeTargets.Enum |
  AttributeTargets.Event |
  AttributeTargets.Field |
  AttributeTargets.Interface |
  AttributeTargets.Method |
  AttributeTargets.Parameter |
  AttributeTargets.Property |
  AttributeTargets.Struct,
  AllowMultiple = true,
  Inherited = false)]
public sealed class ObfuscationAttribute : Attribute
{
    private bool m_applyToMembers;
    private bool m_exclude;
    private string m_feature;
    private bool m_strip;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public ObfuscationAttribute()
    {
        // These defaults hold when the attribute is written with no named arguments. A named
        // argument at the use site is assigned through its setter after this constructor runs, so
        // it replaces the matching default.
        m_applyToMembers = true;
        m_exclude = true;
        m_feature = "all";
        m_strip = true;
    }
    /// <summary>
    /// Accessors are marked NoInlining, so the JIT keeps each one as a separate call. Nothing stops
    /// Feature from being set to null.
    /// </summary>
    public bool ApplyToMembers { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get => m_applyToMembers; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] set => m_applyToMembers = value; }
    public bool Exclude { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get => m_exclude; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] set => m_exclude = value; }
    public string Feature { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get => m_feature; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] set => m_feature = value; }
    public bool StripAfterObfuscation { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get => m_strip; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] set => m_strip = value; }
}
