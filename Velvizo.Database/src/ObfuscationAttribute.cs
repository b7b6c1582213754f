/*
 * Declares an attribute that can be placed, more than once, on assemblies, types, members and
 * parameters, and carries three flags and a feature string as read-write properties.
 */
using System;

[AttributeUsage( AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Enum | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Struct, AllowMultiple = true, Inherited = false )]
public sealed class ObfuscationAttribute : Attribute
	{
	bool m_applyToMembers;
	bool m_exclude;
	string m_feature;
	bool m_strip;

	public bool ApplyToMembers
		{
		get { return m_applyToMembers; }
		set { m_applyToMembers = value; }
		}

	public bool Exclude
		{
		get { return m_exclude; }
		set { m_exclude = value; }
		}

	public string Feature
		{
		get { return m_feature; }
		set { m_feature = value; }
		}

	public bool StripAfterObfuscation
		{
		get { return m_strip; }
		set { m_strip = value; }
		}

	/// <summary>
	/// The parameterless constructor sets every flag to true and the feature to "+all", so callers
	/// override only what they change through named property arguments.
	/// </summary>
	public ObfuscationAttribute()
		{
		m_applyToMembers = true;
		m_exclude = true;
		m_feature = "+all";
		m_strip = true;
		}
	}
