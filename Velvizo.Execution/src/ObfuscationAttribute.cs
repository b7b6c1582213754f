/*
 * Declares an attribute in the global namespace that records three boolean flags and a feature
 * string on whatever it decorates. It has no behavior of its own: each property reads or writes
 * its own backing field, and the constructor sets defaults that named arguments at the use site
 * can override. Every accessor and the constructor are marked so the JIT won't inline them.
 */
using System;
using System.Runtime.CompilerServices;
using Velvizo.Execution.Compiling.Deployment.Common;

/// <summary>
/// Several instances may decorate the same target, and because Inherited is false, reflection on a
/// derived class does not return one placed on its base class.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Enum | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Struct, AllowMultiple = true, Inherited = false)]
public sealed class ObfuscationAttribute : Attribute
{
    private bool m_applyToMembers;
    private bool m_exclude;
    private string m_feature;
    private bool m_strip;

    public bool ApplyToMembers
    {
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

    /// <summary>
    /// By default all three flags are true, and Feature comes from Constants.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ObfuscationAttribute()
    {
        m_applyToMembers = true;
        m_exclude = true;
        // Any instance that doesn't set Feature takes this constant, so changing it changes every
        // such use.
        m_feature = Constants.ObfuscationFeature;
        m_strip = true;
    }
}
