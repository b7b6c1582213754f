using System;

/// <summary>
/// Applies or removes an obfuscation attribute from an assembly or a set of program elements.
/// If you have a licensed <see href="https://help.eziriz.com/eco">Eco Obfuscator</see>, please
/// use <see href="https://help.eziriz.com/eco-attributes/obfuscationattribute">this documentation</see>
/// instead.
/// </summary>
/// <remarks>
/// <para>
/// Use <see cref="T:System.Reflection.ObfuscationAttribute" /> to control the types or
/// members within your code that the obfuscation tool processes.
/// When applied to a type, the obfuscation tool will adjust the visibility of the type
/// (depending on the <see cref="P:System.Reflection.ObfuscationAttribute.Exclude" />
/// property) and then will apply the desired transformation (depending on the
/// <see cref="P:System.Reflection.ObfuscationAttribute.Feature" /> property) to all of the members
/// within the type, if the <see cref="P:System.Reflection.ObfuscationAttribute.ApplyToMembers" />
/// is not set to <see langword="false" />. 
/// </para>
/// <para>
/// Setting the <see cref="P:System.Reflection.ObfuscationAttribute.ApplyToMembers" /> property
/// to <see langword="false" /> in a <see cref="T:System.Reflection.ObfuscationAttribute" /> on a
/// type specifies that the attribute only applies to the type, and should not be applied
/// to any of its members. Setting this property has no affect when applied to methods,
/// properties, or other members.
/// </para>
/// <para>
/// When applied to an assembly, the obfuscation tool will likewise apply the desired transformation
/// to all types and members within the entire assembly, unless those types or members are
/// annotated with an overriding attribute.
/// </para>
/// </remarks>
[AttributeUsage(
     AttributeTargets.Assembly | AttributeTargets.Class |
     AttributeTargets.Struct |
     AttributeTargets.Enum |
     AttributeTargets.Method |
     AttributeTargets.Property |
     AttributeTargets.Field |
     AttributeTargets.Event |
     AttributeTargets.Interface |
     AttributeTargets.Parameter |
     AttributeTargets.Delegate,
     AllowMultiple = true,
     Inherited = false
)]
public sealed class ObfuscationAttribute : Attribute
{
    /// <summary>
    /// Gets or sets a value indicating whether the attribute should apply to
    /// the members within the annotated program element.
    /// </summary>
    /// <value>
    /// <see langword="true" /> if the attribute should apply to members within the
    /// annotated element; otherwise, <see langword="false" />.
    /// The default value is <see langword="true" />.
    /// </value>
    public bool ApplyToMembers { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the obfuscation tool should exclude the program element
    /// from renaming or other transformations.
    /// </summary>
    /// <value>
    /// <see langword="true" /> if the obfuscation tool should exclude the annotated element;
    /// otherwise, <see langword="false" />.
    /// The default valiue is true.
    /// </value>
    public bool Exclude { get; set; }

    /// <summary>
    /// Gets or sets the type of transformations that should be applied to the program element.
    /// </summary>
    /// <value>
    /// Formatted information about obfuscation. The default is <strong>All</strong>.
    /// </value>
    public string Feature { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the obfuscation tool should strip the annotated element
    /// from the assembly after applying the obfuscations.
    /// </summary>
    /// <value>
    /// Formatted information about obfuscation. The default is <strong>True</strong>.
    /// </value>
    public bool StripAfterObfuscation { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="T:System.Reflection.ObfuscationAttribute" />
    /// class with the default values.
    /// </summary>
    public ObfuscationAttribute()
    {
        // By default the settings carry on to the members of the marked element.
        ApplyToMembers = true;
        // By default the marked element is left out of transformations.
        Exclude = true;
        // The default feature value is written in lowercase here, while the summary shows it
        // capitalised.
        Feature = "all";
        // By default the attribute is removed from the output once processing is done.
        StripAfterObfuscation = true;
    }
}
