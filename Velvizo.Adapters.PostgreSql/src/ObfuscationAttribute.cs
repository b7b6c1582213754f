/*
 * Defines an attribute that may be applied repeatedly to almost any code element, the assembly
 * included, and carries four settings: three flags that all start true and a Feature string that
 * starts as a fixed literal. The constructor and every accessor are marked NoInlining, so the JIT
 * keeps them as real calls instead of folding them into their callers.
 */
using System;
using System.Runtime.CompilerServices;

	/// <summary>
	/// AllowMultiple lets one element carry several instances with different settings, and
	/// Inherited = false keeps a base class's instances from applying to derived classes.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly |
	AttributeTargets.Class |
	AttributeTargets.Struct |
	AttributeTargets.Enum |
	AttributeTargets.Method |
	AttributeTargets.Property |
	AttributeTargets.Field |
	AttributeTargets.Event |
	AttributeTargets.Interface |
	AttributeTargets.Delegate |
	AttributeTargets.Parameter,
	AllowMultiple = true, Inherited = false)]
	public sealed class ObfuscationAttribute : Attribute
	{
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public ObfuscationAttribute()
        { m_applyToMembers = true;
          m_exclude        = true;
          m_feature        = "FEATURE";
          m_strip          = true;
        }

        bool m_applyToMembers;
        public bool ApplyToMembers
        { [MethodImplAttribute(MethodImplOptions.NoInlining)] get { return m_applyToMembers; }
          [MethodImplAttribute(MethodImplOptions.NoInlining)] set { m_applyToMembers= value; } 
        }

        bool m_exclude;
        public bool Exclude
        { [MethodImplAttribute(MethodImplOptions.NoInlining)] get { return m_exclude; }
          [MethodImplAttribute(MethodImplOptions.NoInlining)] set { m_exclude= value; } 
        }

        string m_feature;
        public string Feature
        { [MethodImplAttribute(MethodImplOptions.NoInlining)] get { return m_feature; }
          [MethodImplAttribute(MethodImplOptions.NoInlining)] set { m_feature= value; } 
        }

        bool m_strip;
        public bool StripAfterObfuscation
        { [MethodImplAttribute(MethodImplOptions.NoInlining)] get { return m_strip; }
          [MethodImplAttribute(MethodImplOptions.NoInlining)] set { m_strip= value; } 
        }
	}
