/*
 * Declares a sealed attribute that can be applied several times to assemblies, types, members and
 * parameters, is not inherited, and carries a Feature string plus three boolean flags.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Enum | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Struct, AllowMultiple=true, Inherited=false)]
public sealed class ObfuscationAttribute : Attribute {
    public ObfuscationAttribute() {
        ApplyToMembers = true;
        Exclude = true;
        Feature = "";
        StripAfterObfuscation = true;
    }
    public string Feature { get; set; }
    public bool Exclude { get; set; }
    public bool ApplyToMembers { get; set; }
    public bool StripAfterObfuscation { get; set; }
}
