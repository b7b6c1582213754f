/*
 * Declares an attribute that may be placed several times on the same assembly, type, member,
 * parameter or delegate and is not inherited by derived types; its four settings are plain stored
 * values.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = true, Inherited = false)]
public sealed class ObfuscationAttribute : Attribute
{
    public bool ApplyToMembers { get { return m_applyToMembers; } set { m_applyToMembers = value; } }
    public bool Exclude { get { return m_exclude; } set { m_exclude = value; } }
    public string Feature { get { return m_feature; } set { m_feature = value; } }
    public bool StripAfterObfuscation { get { return m_strip; } set { m_strip = value; } }

    private bool m_applyToMembers;
    private bool m_exclude;
    private string m_feature;
    private bool m_strip;

    /// <summary>
    /// Every flag starts as true and the feature as "all", so an attribute written with no named
    /// arguments carries those values.
    /// </summary>
    public ObfuscationAttribute()
    {
        m_applyToMembers = true;
        m_exclude = true;
        m_feature = "all";
        m_strip = true;
    }
}
