/*
 * Declares an empty sealed attribute in the System.Runtime.CompilerServices namespace, so code can
 * apply it by that name.
 */
namespace System.Runtime.CompilerServices
{
	public sealed class SuppressIldasmAttribute: Attribute
	{ 
		public SuppressIldasmAttribute()
		{
		}
	} 
}
