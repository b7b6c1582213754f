/*
 * Declares an empty, sealed attribute in System.Runtime.CompilerServices so this assembly can
 * apply it.
 */
namespace System.Runtime.CompilerServices
{
    public sealed class SuppressIldasmAttribute : Attribute { }
}
