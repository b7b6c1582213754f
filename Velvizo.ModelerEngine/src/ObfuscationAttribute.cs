/*
 * Defines an attribute that carries three true/false settings and one feature string, with
 * defaults set in the constructor and changed through matching properties.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Numerics;

#pragma warning disable 1591

/// <summary>
/// AllowMultiple lets one target carry several instances, each with its own Feature; Inherited =
/// false keeps derived classes from picking it up from a base class.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Enum | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Struct, AllowMultiple = true, Inherited = false)]
public sealed class ObfuscationAttribute: Attribute
{
	private bool m_applyToMembers;
	private bool m_exclude;
	private string m_feature;
	private bool m_strip;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public ObfuscationAttribute()
	{
		// All three flags start true and Feature starts as "all", so a bare use of the attribute
		// has every setting on.
		this.m_applyToMembers = true;
		this.m_exclude = true;
		this.m_feature = "all";
		this.m_strip = true;
	}

	public bool ApplyToMembers { get { return this.m_applyToMembers; } set { this.m_applyToMembers = value; }}
	public bool Exclude { get { return this.m_exclude; } set { this.m_exclude = value; }}
	public string Feature { get { return this.m_feature; } set { this.m_feature = value; }}
	public bool StripAfterObfuscation { get { return this.m_strip; } set { this.m_strip = value; }}
}
